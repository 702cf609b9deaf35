/*
 * Mapping made by MapSubPropertiesAttribute that adds the member name Mapper looks up on the
 * object held in the annotated field or property.
 */
namespace Rennora.Data.Mapping
{
    public class SubPropertyMapping : PropertyMapping
    {
        private string propertyName;

        public SubPropertyMapping()
        {
        }

        public SubPropertyMapping(string propertyName, string fieldName) : base(fieldName)
        {
            this.propertyName = propertyName;
        }

        public string PropertyName
        {
            get { return propertyName; }
            set { propertyName = value; }
        }
    }
}
