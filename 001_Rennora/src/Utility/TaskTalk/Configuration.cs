/*
 * XML root ttkconfiguration with a debugmode flag, a version attribute defaulting to "1", and a
 * database element created up front.
 */
using System;
using System.Xml.Serialization;

namespace Rennora.Utility.TaskTalk
{
    [XmlRoot("ttkconfiguration")]
    public class Configuration
    {
        [XmlAttribute("debugmode")]
        public bool DebugMode;

        [XmlAttribute("version")]
        public string Version = "1";

        [XmlElement("database")]
        public DatabaseConfiguration Database = new DatabaseConfiguration();
    }
}
