namespace Rennora.Data.Mapping
{
    /// <summary>
    /// Provides metadata to the <see cref="Mapper"/> to map a property inside of an
    /// instantiated object to the field or property of an object itself.
    /// </summary>
    public class MapSubPropertiesAttribute : MapPropertyAttribute
    {
        /// <summary>
        /// Initializes the <see cref="MapSubPropertiesAttribute"/> class.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="fieldName">Name of the database field.</param>
        public MapSubPropertiesAttribute(string propertyName, string fieldName) : base(fieldName)
        {
            // Mapping is already the SubPropertyMapping that CreateMapping returned when the base
            // constructor ran.
            this.Mapping.PropertyName = propertyName;
        }

        /// <summary>
        /// Gets the name of the property containing the instantiated object.
        /// </summary>
        /// <value>The name of the property.</value>
        public string PropertyName
        {
            get { return this.Mapping.PropertyName; }
        }

        /// <summary>
        /// Mapper needs the containing member to hold a non-null object when it builds the map from
        /// a reader. It rejects this attribute when the map is built from a type alone.
        /// </summary>
        protected override Mapping CreateMapping()
        {
            return new SubPropertyMapping();
        }

        public new SubPropertyMapping Mapping
        {
            get { return base.Mapping as SubPropertyMapping; }
        }
    }
}
