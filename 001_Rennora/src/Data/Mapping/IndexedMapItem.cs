namespace Rennora.Data.Mapping
{
    using System.Reflection;

    /// <summary>
    /// Contains mapping info with a database index.
    /// </summary>
	public class IndexedMapItem : MapItem
	{
        /// <summary>
        /// The database index.
        /// </summary>
		public int FieldIndex;
		/// <summary>
		/// The member on the outer object that holds the sub-object for sub-property mappings; null
		/// when the value goes straight onto the object.
		/// </summary>
		internal MemberInfo ObjectMember;
	}
}
