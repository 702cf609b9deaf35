using System;

namespace Rennora.Xml.Serialization
{
    /// <summary>
    /// Turns XML text back into an object of a given type.
    /// </summary>
    public static class XmlSerialization
    {
        public static object Deserialize(string xml, Type type)
        {
            return Rennora.Rss.Serializer.FromXml(xml, type);
        }
    }
}
