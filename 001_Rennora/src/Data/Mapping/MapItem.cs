namespace Rennora.Data.Mapping
{
    using System.Reflection;

    /// <summary>
    /// Contains field mapping info.
    /// </summary>
	public class MapItem
	{
        /// <summary>
        /// The field.
        /// </summary>
		public MemberInfo Member;

        /// <summary>
        /// Information about how to map a field.
        /// </summary>
		public Mapping Mapping;
	}
}
