/*
 * Pairs a code with a description and keeps such pairs in a BaseCollection subclass. The subclass
 * starts empty and offers a zero-based typed indexer and a typed Add that runs the base hooks.
 */
namespace Rennora.Utility.Collections
{
    public class CodeLookup
    {
        string code;
        string description;

        public CodeLookup()
        {
        }

        public CodeLookup(string code, string description)
        {
            this.Code = code;
            this.Description = description;
        }

        public string Code
        {
            get { return code; }
            set { code = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }
    }

	public class CodeLookupCollection:BaseCollection
	{
		public CodeLookup this[int index]
		{
			get
			{
                // Zero-based, unlike the one-based value collections.
                return (CodeLookup)InternalArray[index];
			}			
		}
        public void Add(CodeLookup codeLookup)
        {
            base.Add(codeLookup);
        }
	}
}
