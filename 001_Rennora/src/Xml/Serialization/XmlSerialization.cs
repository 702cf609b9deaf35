using System;
using System.IO;
using System.Xml.Serialization;

namespace Rennora.Xml.Serialization
{
    /// <summary>
    /// Turns an object into XML text and back into an object of a given type.
    /// </summary>
    public static class XmlSerialization
    {
        public static string Serialize(object value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(value.GetType()).Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static object Deserialize(string xml, Type type)
        {
            return Rennora.Rss.Serializer.FromXml(xml, type);
        }
    }
}
