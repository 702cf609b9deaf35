/*
 * Engine settings whose DatabaseType enum is hidden from XML and written by name as dbtype;
 * dbversion defaults to "8.0".
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Rennora.Utility.TaskTalk
{
    public class EngineConfiguration
    {
        [XmlIgnore]
        public DatabaseType DatabaseType;

        [XmlAttribute("dbversion")]
        public string DatabaseVersion = "8.0";

        [XmlAttribute("dbtype")]
        public string DatabaseTypeString
        {
            get { return DatabaseType.ToString(); }
            // Unknown names throw, and matching is case-sensitive.
            set { DatabaseType = (DatabaseType)Enum.Parse(typeof(DatabaseType), value); }
        }
    }
}
