namespace Rennora.Data.Mapping
{
    using System;
    using System.Data;

    /// <summary>
    /// Provides a way to specify details about a database parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple=false, Inherited=false)]
    public sealed class DBParameterAttribute : System.Attribute
    {
        // member variables
        private string name;
        /// <summary>
        /// DBParameterAttributeMapper finds this attribute by Name on public properties. Because
        /// AllowMultiple is false, each property carries at most one, and Inherited is false.
        /// </summary>
        private DbType type;
        private int size;
        private ParameterDirection direction;

        /// <summary>
        /// Gets the name of the parameter.
        /// </summary>
        public string Name { get { return name; } }

        /// <summary>
        /// Gets the parameter's database type.
        /// </summary>
        public DbType Type { get { return type; } }

        /// <summary>
        /// Gets the parameters size.
        /// </summary>
        public int Size { get { return size; } }

        /// <summary>
        /// Gets the direction of the parameter.
        /// </summary>
        public ParameterDirection Direction { get { return direction; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="DBParameterAttribute"/> class.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="type">The parameter's database type.</param>
        /// <param name="size">The parameter's size.</param>
        /// <param name="direction">The direction of the parameter.</param>
        public DBParameterAttribute(string name, DbType type, int size, ParameterDirection direction)
        {
            // Values are stored unchecked. The mapper copies Size and Direction straight onto the
            // parameter, so they must suit the provider in use.
            this.name = name;
            this.type = type;
            this.size = size;
            this.direction = direction;
        }
    }
}
