/*
 * Runs queries and commands against one SQL Server database whose server, name and credentials are
 * fixed at construction. Backup, procedure and listing calls go to a DatabaseDb built once in the
 * constructor. The other queries each open their own connection through DatabaseDb.GetConnection
 * and dispose it on return. SQL text for custom indexes and the local-date function is read from
 * resources embedded in this assembly. Table sizes come from sp_spaceused as KB strings, are
 * parsed to numbers and are summed in gigabytes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Rennora.TASKMobile.Utilities.DbUpgradeTools.Data;
using System.Data.SqlClient;

namespace Rennora.TASKMobile.Utilities.DbUpgradeTools
{
    public class DatabaseUtil
    {
        string customIndexName;
        string customIndexQuery;

        readonly DatabaseDb db;

        readonly string serverName;
        readonly string databaseName;
        readonly string userName;
        readonly string password;

        public DatabaseUtil(string serverName, string databaseName, string userName, string password)
        {
            this.serverName = serverName;
            this.databaseName = databaseName;
            this.userName = userName;
            this.password = password;
            db = new DatabaseDb(serverName, databaseName, userName, password);
        }

        /// <summary>
        /// Lets the data layer pick the backup name and location for databaseName, then runs the
        /// backup; the result is whatever db.Backup returns.
        /// </summary>
        public bool Backup()
        {
            var backupDetail = db.GetBackupDetails(databaseName);

            return db.Backup(backupDetail);
        }

        /// <summary>
        /// Uses the caller's location and name; MediaSetId is left at 0.
        /// </summary>
        public bool Backup(string backupLocation, string backupName)
        {
            var backupDetail = new BackupDetail();
            backupDetail.DatabaseName = databaseName;
            backupDetail.BackupLocation = backupLocation;
            backupDetail.BackupName = backupName;
            return db.Backup(backupDetail);
        }

        public void ExecuteProcedure(string procedureName)
        {
            // The name goes into the SQL text as is, with no parameters, so any arguments must
            // already be part of procedureName.
            db.ExecuteScript($" exec {procedureName}");
        }

        public List<string> GetDatabases()
        {
            return db.GetDatabases();
        }

        /// <summary>
        /// Static because it needs no database: it asks SqlDataSourceEnumerator for visible
        /// servers, sorts them by ServerName and returns distinct names, dropping rows with an
        /// empty server name.
        /// </summary>
        public static List<string> GetServers()
        {
            var servers = new List<string>();
            
            var dt = SqlDataSourceEnumerator.Instance.GetDataSources();
            dt.DefaultView.Sort = "ServerName";
            // The rows are read in ServerName order by sorting the view and copying it to a new
            // table.
            dt = dt.DefaultView.ToTable();

            foreach (DataRow instance in dt.Rows)
            {
                var serverName = instance[0].ToString();
                // A named instance is reached as SERVER\INSTANCE.
                if (!string.IsNullOrEmpty(instance[1].ToString())) serverName += "\\" + instance[1];
                // Contains removes duplicates, so a host reported twice gives one entry.
                if (!string.IsNullOrEmpty(serverName) && !servers.Contains(serverName)) servers.Add(serverName);
            }

            return servers;
        }

        public List<string> GetTables()
        {
            return db.GetTables();
        }

        /// <summary>
        /// Runs the embedded CustomIndexesQuery.sql and turns each result row into a CustomIndex,
        /// column 0 as name and column 1 as query; both must be non-null strings or GetString
        /// throws. With no rows the list is empty.
        /// </summary>
        public List<CustomIndex> GetCustomIndexesScripts()
        {
            var customIndexScripts = new List<CustomIndex>();
            string query;

            var assembly = Assembly.GetExecutingAssembly();

            const string resourceName = "Rennora.TASKMobile.Utilities.DbUpgradeTools.CustomIndexesQuery.sql";

            // The manifest name must match exactly; a wrong name gives a null stream, and the
            // StreamReader constructor then throws.
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            using (var reader = new StreamReader(stream))
            {
                query = reader.ReadToEnd();
            }

            using var connection = DatabaseDb.GetConnection(serverName, databaseName, userName, password);

            using var command = new SqlCommand();
            command.CommandText = query;
            command.CommandType = CommandType.Text;
            command.Connection = connection;

            connection.Open();
            using var reader1 = command.ExecuteReader();

            if (reader1.HasRows)
            {
                while (reader1.Read())
                {
                    var customIndex = new CustomIndex(customIndexName, customIndexQuery);
                    customIndex.customIndexName = reader1.GetString(0);
                    customIndex.customIndexQuery = reader1.GetString(1);
                    customIndexScripts.Add(customIndex);
                }
            }
            connection.Close();

            return customIndexScripts;
        }

        /// <summary>
        /// Reads the Database row of TM_COMPONENT_VERSION. If several rows match, the last one read
        /// wins; with none the result is an empty string.
        /// </summary>
        public string GetCurrentDatabaseVersion()
        {
            string version = string.Empty;

            using var connection = DatabaseDb.GetConnection(serverName, databaseName, userName, password);

            using var command = new SqlCommand();
            command.CommandText = "SELECT CVE_VERSION_NUMBER FROM TM_COMPONENT_VERSION WHERE CVE_TYPE = 'Database'";
            command.CommandType = CommandType.Text;
            command.Connection = connection;

            connection.Open();
            using var reader = command.ExecuteReader();

            if (reader.HasRows)
            {
                while (reader.Read())
                {
                    version = reader.GetString(0);
                }
            }
            connection.Close();
            
            return version;
        }

        /// <summary>
        /// Returns the scripts that fail to parse on SQL Azure; on any other edition it returns an
        /// empty list without reading a file.
        /// </summary>
        public List<string> ExtractNonCompliantSQLAzureScripts(List<string> scripts)
        {
            List<string> files = new List<string>();

            if (!IsSqlAzure())
            {
                return files;
            }

            using (SqlConnection connection = DatabaseDb.GetConnection(serverName, databaseName, userName, password))
            {
                connection.Open();


                using (SqlCommand command = connection.CreateCommand())
                {
                    try
                    {
                        // With PARSEONLY on, the server only checks each batch's syntax without
                        // compiling or running it, so no data is changed.
                        command.CommandText = "SET PARSEONLY ON";
                        command.ExecuteNonQuery();

                        // The same command and connection are reused because PARSEONLY is a
                        // session setting that a new connection would not have.
                        foreach (string script in scripts)
                        {
                            try
                            {
                                command.CommandText = File.ReadAllText(script);
                                command.ExecuteNonQuery();
                            }
                            catch (Exception)
                            {
                                // Any exception, including a file read error, marks the script as
                                // non-compliant, and the loop moves on to the next script.
                                files.Add(script);
                            }
                        }
                    }
                    finally
                    {
                        // Parsing is turned back off even when the loop throws, before the
                        // connection is disposed.
                        command.CommandText = "SET PARSEONLY OFF";
                        command.ExecuteNonQuery();
                    }
                }
            }

            return files;
        }

        /// <summary>
        /// Looks up DATA_TYPE by table and column name without filtering on schema, so
        /// ExecuteScalar takes the first matching row; with no match it returns an empty string.
        /// </summary>
        public string GetColumnDataType(string tableName, string columnName)
        {
            string dataType = string.Empty;

            using (SqlConnection connection = DatabaseDb.GetConnection(serverName, databaseName, userName, password))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT DATA_TYPE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @tableName AND COLUMN_NAME = @columnName";
                    command.Parameters.Add("tableName", SqlDbType.NVarChar).Value = tableName;
                    command.Parameters.Add("columnName", SqlDbType.NVarChar).Value = columnName;

                    object result = command.ExecuteScalar();

                    if (result != null)
                        dataType = result.ToString();
                }
            }

            return dataType;
        }

        /// <summary>
        /// Sums the data and index size of each listed table in GB, reusing one command for every
        /// lookup; a table that does not exist adds 0. Example: tables of 1,048,576 KB and 524,288
        /// KB give 1.0 + 0.5 = 1.5.
        /// </summary>
        public double GetTotalTableSize(List<string> featureTablesList)
        {
            using (SqlConnection connection = DatabaseDb.GetConnection(serverName, databaseName, userName, password))
            {
                double totalSize = 0.0;

                connection.Open();
                using (SqlCommand command = connection.CreateCommand())
                {
                    foreach (string tableName in featureTablesList)
                    {
                        var tableSize = this.GetTableSize(command, tableName);
                        // A table of 1536 KB adds only about 0.0015 GB, so several small tables
                        // can round to 0.
                        totalSize = totalSize + ConvertToGigabytes(tableSize);
                    }
                }
                return Math.Round(totalSize, 2); //round off upto 2 decimal place
            }            
        }

        #region Extended Properties

        /// <summary>
        /// Compares the database-level (class 0) extended property with expectedValue, ignoring
        /// case. A missing or empty property returns false, even when expectedValue is empty.
        /// </summary>
        public bool HasExtendedProperty(string propertyName, string expectedValue)
        {
            using (SqlConnection connection = DatabaseDb.GetConnection(serverName, databaseName, userName, password))
            {
                using (SqlCommand command = new SqlCommand(@"
        SELECT CAST(ep.value AS NVARCHAR(MAX))
        FROM sys.extended_properties ep
        WHERE ep.name = @propertyName
          AND ep.class = 0
      ", connection))
                {
                    command.Parameters.Add("propertyName", SqlDbType.NVarChar).Value = propertyName;
                    connection.Open();

                    // "as string" gives null both for no row and for a NULL value, so both count
                    // as absent.
                    string currentValue = command.ExecuteScalar() as string;
                    if (string.IsNullOrEmpty(currentValue))
                        return false;

                    return string.Equals(currentValue, expectedValue, StringComparison.OrdinalIgnoreCase);
                }
            }
        }

        /// <summary>
        /// Creates or updates a database-level extended property in one batch:
        /// sp_updateextendedproperty when the name already exists, otherwise
        /// sp_addextendedproperty.
        /// </summary>
        public void SetExtendedProperty(string propertyName, string newValue)
        {
            using (SqlConnection connection = DatabaseDb.GetConnection(serverName, databaseName, userName, password))
            {
                using (SqlCommand command = new SqlCommand(@"
        IF EXISTS (
            SELECT 1
            FROM sys.extended_properties
            WHERE name = @propertyName
              AND class = 0
        )
            EXEC sp_updateextendedproperty 
                @name = @propertyName,
                @value = @value;
        ELSE
            EXEC sp_addextendedproperty 
                @name = @propertyName,
                @value = @value;
      ", connection))
                {
                    command.Parameters.Add("propertyName", SqlDbType.NVarChar).Value = propertyName;
                    command.Parameters.Add("value", SqlDbType.NVarChar).Value = newValue;

                    connection.Open();
                    command.ExecuteNonQuery();
                }
            }
        }

        #endregion

        #region Get Local Date In Timezone

        /// <summary>
        /// Returns true only if dbo.GetLocalDateInTimeZone exists as a scalar function (type FN);
        /// another kind of object with that name gives false.
        /// </summary>
        public bool HasGetLocalDateInTimeZoneFunction()
        {
            using (SqlConnection connection = DatabaseDb.GetConnection(serverName, databaseName, userName, password))
            {
                using (SqlCommand command = new SqlCommand(@"
        SELECT COUNT(*)
        FROM sys.objects 
        WHERE object_id = OBJECT_ID('dbo.GetLocalDateInTimeZone')
          AND type = 'FN'
      ", connection))
                {
                    connection.Open();
                    // COUNT(*) comes back as int, so the cast holds.
                    return ((int)command.ExecuteScalar()) > 0;
                }
            }
        }

        /// <summary>
        /// Sends the whole embedded script as one command on a new connection; the targetTimeZone
        /// text is put in as is, e.g. "GMT Standard Time".
        /// </summary>
        public void OptimiseGetLocalDateInTimeZoneFunction(string targetTimeZone)
        {
            string sql;

            // Read SQL file from embedded resources
            var assembly = Assembly.GetExecutingAssembly();
            const string resourceName = "Rennora.TASKMobile.Utilities.DbUpgradeTools.OptimisedGetLocalDateInTimeZone.sql";

            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream))
            {
                sql = reader.ReadToEnd();
            }

            // Replace the {{TIME_ZONE}} placeholder with the actual time zone
            sql = sql.Replace("{{TIME_ZONE}}", targetTimeZone);


            using (SqlConnection connection = DatabaseDb.GetConnection(serverName, databaseName, userName, password))
            {
                using (SqlCommand command = new SqlCommand(sql, connection))
                {
                    connection.Open();
                    command.ExecuteNonQuery();
                }
            }

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Compares ServerProperty('Edition') with "SQL Azure", ignoring case; a null result counts
        /// as not Azure.
        /// </summary>
        public bool IsSqlAzure()
        {
            using (SqlConnection connection = DatabaseDb.GetConnection(serverName, databaseName, userName, password))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT ServerProperty('Edition')";
                    var serverEdition = command.ExecuteScalar();

                    if (serverEdition != null)
                    {
                        return serverEdition.ToString().ToUpper().Equals("SQL Azure", StringComparison.OrdinalIgnoreCase);
                    }

                    return false;
                }
            }
        }

        private string GetTableSize(SqlCommand command, string tableName)
        {
            command.CommandText = "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @tableName";
            // Clearing matters because GetTotalTableSize reuses this command for every table;
            // without it, parameters from earlier tables would pile up.
            command.Parameters.Clear();
            command.Parameters.Add("tableName", SqlDbType.NVarChar).Value = tableName;

            object result = command.ExecuteScalar();

            if (result == null)
            {
                return "0 KB";
            }

            using (DataSet set = new DataSet())
            {
                command.CommandText = "EXEC sp_spaceused @tableName";
                command.ExecuteNonQuery();

                using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                {
                    adapter.Fill(set);

                    return (ConvertDatabaseKBStringToDouble(set.Tables[0].Rows[0]["data"].ToString()) +
                           ConvertDatabaseKBStringToDouble(set.Tables[0].Rows[0]["index_size"].ToString()))
                           + " KB";
                }
            }
        }

        /// <summary>
        /// Example: "2097152 KB" gives 2097152 / 1024 / 1024 = 2.0.
        /// </summary>
        private double ConvertToGigabytes(string tableSize)
        {
            var fileSizeDouble = ConvertDatabaseKBStringToDouble(tableSize);

            // Convert KB to GB by dividing by 1024 * 1024 because 1 GB equals 1,048,576 KB (2^20).

            return fileSizeDouble / 1024.0 / 1024.0;
        }

        private double ConvertDatabaseKBStringToDouble(string valueStr)
        {
            var valueDbl = 0.0;
            if (valueStr.Contains(' '))
            {
                var arrVal = valueStr.Split(' ');
                valueDbl = Convert.ToDouble(arrVal[0]);
            }
            else
            {
                valueDbl = Convert.ToDouble(valueStr);
            }

            return valueDbl;
        }

        #endregion
    }
}
