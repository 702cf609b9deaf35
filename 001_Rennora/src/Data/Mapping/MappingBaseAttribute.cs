namespace Rennora.Data.Mapping
{
    using System;

    /// <summary>
    /// Base class for mapping attributes.
    /// </summary>
    public abstract class MappingBaseAttribute : Attribute
    {
        /// <summary>
        /// Created once per attribute instance by CreateMapping and never replaced; every property
        /// below reads and writes through it.
        /// </summary>
        private Mapping mapping;

        /// <summary>
        /// Initializes the <see cref="MappingBaseAttribute"/> class.
        /// </summary>
        /// <param name="fieldName">The name of the database field to map.</param>
        public MappingBaseAttribute(string fieldName) : this()
        {
            // The parameterless constructor has already run, so the Mapping exists here.
            this.Mapping.FieldName = fieldName;
            // Set explicitly so that required holds whatever defaults the CreateMapping override
            // gives.
            this.Mapping.Required = true;
        }

        /// <summary>
        /// Initializes the <see cref="MappingBaseAttribute"/> class.
        /// </summary>
        /// <param name="fieldName">The name of the database field to map.</param>
        /// <param name="required">if set to <c>true</c>, throws an exception if the field is not found.</param>
        public MappingBaseAttribute(string fieldName, bool required) : this(fieldName)
        {
            // Runs after the one-argument constructor, so it overrides the true set there.
            this.Mapping.Required = required;
        }

        /// <summary>
        /// Initializes the <see cref="MappingBaseAttribute"/> class.
        /// </summary>
        public MappingBaseAttribute()
        {
            // A virtual call from the constructor: the override runs before any derived
            // constructor body, so it must return a new Mapping without using derived instance
            // state.
            this.mapping = CreateMapping();
        }

        protected abstract Mapping CreateMapping();

        /// <summary>
        /// Gets or sets the name of the database field.
        /// </summary>
        /// <value>The name of the database field.</value>
        public string FieldName
        {
            get { return this.Mapping.FieldName; }
            set { this.Mapping.FieldName = value; }
        }

        /// <summary>
        /// Gets or sets if the mapping is required.  Throws <see cref="MappingRequiredException"/>
        /// if the database field is not found.
        /// </summary>
        /// <value><c>true</c> if required; otherwise, <c>false</c>.</value>
        public bool Required
        {
            get { return this.Mapping.Required; }
            set { this.Mapping.Required = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a string property is to be trimmed.
        /// </summary>
        /// <value><c>true</c> if trimmed; otherwise, <c>false</c>.</value>
        public bool Trim
        {
            get { return this.Mapping.Trim; }
            set { this.Mapping.Trim = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a string property is to be converted to upper case.
        /// </summary>
        /// <value><c>true</c> to convert; otherwise, <c>false</c>.</value>
        public bool ForceUpper
        {
            get { return this.Mapping.ForceUpper; }
            set { this.Mapping.ForceUpper = value; }
        }

        /// <summary>
        /// Gets the mapping associated with this attribute.
        /// </summary>
        /// <value>The <see cref="Mapping"/>.</value>
        public Mapping Mapping
        {
            // Returns the live object, so changes made through it alter this attribute's mapping.
            // Mapper stores it in map items and sets its translation callback.
            get { return mapping; }
        }
    }
}
