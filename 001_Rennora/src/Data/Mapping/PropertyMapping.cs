/*
 * MapPropertyAttribute creates this mapping type; its constructors only forward to Mapping, so
 * Required starts true.
 */
namespace Rennora.Data.Mapping
{
    public class PropertyMapping : Mapping
    {
        public PropertyMapping()
        {
        }

        public PropertyMapping(string fieldName) : base(fieldName)
        {
        }

        public PropertyMapping(string fieldName, bool required) : base(fieldName, required)
        {
        }
    }
}
