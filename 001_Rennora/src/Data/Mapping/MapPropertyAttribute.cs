namespace Rennora.Data.Mapping
{
    using System;

    /// <summary>
    /// Provides metadata to the <see cref="Mapper"/> to map an to an
    /// an object property or field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class MapPropertyAttribute : MappingAttribute
    {      
        /// <summary>
        /// Initializes a new instance of the <see cref="MapPropertyAttribute"/> class.
        /// </summary>
        /// <param name="fieldName">The name of the database field to map.</param>
        public MapPropertyAttribute(string fieldName) : base(fieldName)
        {
        }

        /// <summary>
        /// Initializes new instance of the <see cref="MapPropertyAttribute"/> class.
        /// </summary>
        /// <param name="fieldName">The name of the database field to map.</param>
        /// <param name="required">if set to<c>true</c> throws an exception if the field is not found.</param>
        public MapPropertyAttribute(string fieldName, bool required) : base(fieldName, required)
        {
        }

        /// <summary>
        /// Called from the base constructor before this class's constructor body runs, so it must
        /// not rely on instance state. Because AllowMultiple is true, each attribute on a member
        /// yields its own mapping, letting one member take several database fields.
        /// </summary>
        protected override Mapping CreateMapping()
        {
            return new PropertyMapping();
        }
    }
}
