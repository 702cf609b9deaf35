namespace Rennora.Data.Mapping
{
    /// <summary>
    /// Encapsulates mapping information.
    /// </summary>
    public class Mapping
    {
        private string fieldName;
        /// <summary>
        /// Defaults to true, so a Mapping built with only a field name is required.
        /// </summary>
        private bool required = true;
        private bool trim;
        private bool forceUpper;
        /// <summary>
        /// Mapper reassigns this for every item it adds to a map, from the callbacks registered by
        /// member type, so a value set here beforehand is lost.
        /// </summary>
        private MappingTranslationCallback setTranslationCallback;

        /// <summary>
        /// Initializes the <see cref="Mapping"/> class.
        /// </summary>
        public Mapping()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Mapping"/> class.
        /// </summary>
        /// <param name="fieldName">Name of the database field.</param>
        public Mapping(string fieldName)
        {
            // Stored as given; lookups by field name compare it with ==, so case must match
            // exactly.
            this.fieldName = fieldName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Mapping"/> class.
        /// </summary>
        /// <param name="fieldName">Name of the database field.</param>
        /// <param name="required">if set to<c>true</c>, throws a <see cref="MappingRequiredException"/> if the field is not found.</param>
        public Mapping(string fieldName, bool required) : this(fieldName)
        {
            this.required = required;
        }

        /// <summary>
        /// Gets or sets the name of the database field.
        /// </summary>
        /// <value>The name of the database field.</value>
        public string FieldName
        {
            get { return fieldName; }
            set { fieldName = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to throws a <see cref="MappingRequiredException"/> if the field is not found.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if required; otherwise, <c>false</c>.
        /// </value>
        public bool Required
        {
            get { return required; }
            set { required = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a string property is to be trimmed.
        /// </summary>
        /// <value><c>true</c> if trimmed; otherwise, <c>false</c>.</value>
        public bool Trim
        {
            // Mapper applies this only to string members, both when setting and when reading
            // values, and before ForceUpper.
            get { return trim; }
            set { trim = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a string property is to be converted to upper case.
        /// </summary>
        /// <value><c>true</c> to convert; otherwise, <c>false</c>.</value>
        public bool ForceUpper
        {
            // Uses the culture-sensitive ToUpper.
            get { return forceUpper; }
            set { forceUpper = value; }
        }

        /// <summary>
        /// Gets or sets a callback that is executed to translate a value as it is mapped
        /// from a database to a type.
        /// </summary>
        /// <value>The <see cref="MappingTranslationCallback"/>.</value>
        public MappingTranslationCallback SetTranslationCallback
        {
            get { return setTranslationCallback; }
            set { setTranslationCallback = value; }
        }

    }
}
