/*
 * Converts an ADO.NET connection string into a Configuration holding an OLE DB style string. Each
 * ';' part is split at its first '='. A factory entry chooses the database type and is dropped,
 * user and password entries are copied to the out parameters and kept, and all other parts pass
 * through. GetDatabaseType maps provider names through two parallel arrays, with dbMSSQL as the
 * fallback.
 */
namespace Rennora.Utility.TaskTalk
{
    public class AdoNetTASKTalkAdapter
    {
        private AdoNetTASKTalkAdapter()
        {
        }

        private static string[] AdoNetProvidersNames = { "System.Data.SqlClient", "System.Data.OracleClient" };
        private static DatabaseType[] DatabaseTypes = { DatabaseType.dbMSSQL, DatabaseType.dbOracle };

        public static Configuration ToConfiguration(string connectionString, out string username, out string password)
        {
            username = "";
            password = "";
            string tempFactoryVal = "System.Data.SqlClient";
            string[] tempArr;
            string tempVal;
            string tempConnString = "";
            char splitChar = '=';
            string[] splitString = connectionString.Split(new char[] { ';' });

            foreach (string s in splitString)
            {
                // Split at the first '=' only, so a value that holds '=' stays whole.
                tempArr = s.Split(new char[] { splitChar }, 2);
                // Keys match case-insensitively after trimming; values are taken as written.
                tempVal = tempArr[0].ToLower().Trim();

                switch (tempVal)
                {
                    case "factory":
                        tempFactoryVal = tempArr[1];
                        // continue leaves the factory entry out of the rebuilt string; break keeps
                        // credentials in it.
                        continue;
                    case "uid":
                    case "user id":
                        username = tempArr[1];
                        break;
                    case "pwd":
                    case "password":
                        password = tempArr[1];
                        break;
                }

                tempConnString += ";" + s;
            }

            DatabaseType tempType = GetDatabaseType(tempFactoryVal);
            Configuration connSettings = new Configuration();
            connSettings.Database.DatabaseType = tempType;
            // Example: "Server=a;uid=u;factory=System.Data.OracleClient" gives username "u", the
            // Oracle type, and "Provider=" plus its provider name plus ";Server=a;uid=u".
            connSettings.Database.ConnectionString = "Provider=" + DatabaseConfiguration.GetProviderName(tempType) + tempConnString;

            return connSettings;
        }

        public static DatabaseType GetDatabaseType(string factory)
        {
            DatabaseType tempResult = DatabaseType.dbMSSQL;

            int counter = 0;
            foreach (string s in AdoNetProvidersNames)
            {
                // Exact, case-sensitive match; a factory value with extra spaces falls back to
                // dbMSSQL.
                if (factory == s)
                {
                    tempResult = DatabaseTypes[counter];
                    break;
                }
                counter++;
            }

            return tempResult;
        }
    }
}
