/*
 * XML schema element with name and version attributes, both defaulting to empty strings.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Rennora.Utility.TaskTalk
{
    [XmlRoot("schema")]
    public class Schema
    {
        [XmlAttribute("name")]
        public string Name = "";

        [XmlAttribute("version")]
        public string Version = "";
    }
}
