namespace Rennora.Data.Mapping
{
    /// <summary>
    /// A property mapping to one item of an array, at Index.
    /// </summary>
    public class ArrayItemPropertyMapping : PropertyMapping
    {
        private int index;

        public int Index
        {
            get { return index; }
            set { index = value; }
        }
    }
}
