/*
 * Attribute that records a database field name and an array index, and keeps both on the mapping
 * object made for it.
 */
namespace Rennora.Data.Mapping
{
    using System;

    public class MapArrayItemAttribute : MapPropertyAttribute
    {
        public MapArrayItemAttribute(string fieldName, int index) : base(fieldName)
        {
            this.Mapping.Index = index;
        }

        public int Index
        {
            get { return this.Mapping.Index; }
            set { this.Mapping.Index = value; }
        }

        /// <summary>
        /// The base constructor calls this before the derived constructor body runs, so Mapping
        /// already holds this object when Index is assigned.
        /// </summary>
        protected override Mapping CreateMapping()
        {
            return new ArrayItemPropertyMapping();
        }

        public new ArrayItemPropertyMapping Mapping
        {
            get { return base.Mapping as ArrayItemPropertyMapping; }
        }
    }
}
