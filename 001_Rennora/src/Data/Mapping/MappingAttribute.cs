namespace Rennora.Data.Mapping
{
    using System;

    /// <summary>
    /// Provides metadata to the <see cref="Mapper"/> to map a database field to an
    /// an object property or field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class MappingAttribute : MappingBaseAttribute
    {
        /// <summary>
        /// Initializes the <see cref="MappingAttribute"/> class.
        /// </summary>
        /// <param name="fieldName">The name of the database field to map.</param>
        public MappingAttribute(string fieldName) : base(fieldName)
        {
        }

        /// <summary>
        /// Initializes the <see cref="MappingAttribute"/> class.
        /// </summary>
        /// <param name="fieldName">The name of the database field to map.</param>
        /// <param name="required">if set to <c>true</c>, throws an exception if the field is not found.</param>
        public MappingAttribute(string fieldName, bool required) : base(fieldName, required)
        {
        }

        /// <summary>
        /// Mapper acts only on MapPropertyAttribute and its subclasses, so a member that carries
        /// only this attribute is not mapped. Without AllowMultiple, a member can carry just one.
        /// </summary>
        protected override Mapping CreateMapping()
        {
            return new Mapping();
        }
    }
}
