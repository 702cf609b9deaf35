/*
 * Source and destination attributes system, product and productversion, each starting empty so all
 * three serialize.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Rennora.Utility.TaskTalk
{
    public class SystemBase
    {
        [XmlAttribute("system")]
        public string System = "";

        [XmlAttribute("product")]
        public string Product = "";

        [XmlAttribute("productversion")]
        public string ProductVersion = "";
    }
}
