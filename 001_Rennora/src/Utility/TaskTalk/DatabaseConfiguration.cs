/*
 * Database settings: a connectionstring attribute and an engine element. DatabaseType forwards to
 * the engine, so it serializes only as the engine's dbtype. Provider names and connection string
 * templates sit in static arrays indexed by the DatabaseType's integer value.
 */
using System;
using System.Data.Common;
using System.Xml;
using System.Xml.Serialization;

namespace Rennora.Utility.TaskTalk
{
    public class DatabaseConfiguration
    {
        [XmlAttribute("connectionstring")]
        public string ConnectionString = "";

        [XmlElement("engine")]
        public EngineConfiguration Engine = new EngineConfiguration();

        [XmlIgnore]
        public DatabaseType DatabaseType
        {
            get { return Engine.DatabaseType; }
            set { Engine.DatabaseType = value; }
        }

        [XmlIgnore]
        static private string[] ProviderNames = 
		{
			"SQLOLEDB.1",
			"MSDAORA.1"
		};

        [XmlIgnore]
        static private string[] ConnectionStringTemplate =
		{
            "Provider={0};User ID={1};Password={2};Persist Security Info=True;Data Source={3};Initial Catalog={4}",
            "Provider={0};User ID={1};Password={2};Persist Security Info=True;Data Source={3}{4}"
		};

        public static string GetProviderName(DatabaseType databaseType)
        {
            // A DatabaseType whose integer value falls outside the array makes this throw.
            return ProviderNames[(int)databaseType];
        }

        public void BuildConnectionString(DatabaseType databaseType, string server, string username, string password, string database)
        {
            this.DatabaseType = databaseType;

            string ProviderName = GetProviderName(databaseType);
            string ConnectionStringTemplate = DatabaseConfiguration.ConnectionStringTemplate[(int)databaseType];
            // Slots: {0} provider, {1} user, {2} password, {3} server, {4} database; the second
            // template puts the database straight after the server.
            this.ConnectionString = String.Format(ConnectionStringTemplate, ProviderName, username, password, server, database);
        }
    }
}
