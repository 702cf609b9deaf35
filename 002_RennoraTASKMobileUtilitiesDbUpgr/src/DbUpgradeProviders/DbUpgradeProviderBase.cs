/*
 * Base for upgrade providers. It runs an ordered list of named steps, reports progress through the
 * Status event and an append-only log, and can record the new version afterwards. The constructor
 * builds a DatabaseUtil from the configuration's connection and queues a "Pre Scripts" step first.
 * Derived classes, whose constructor bodies run after this, can then add further steps. Execute
 * runs the steps in order, stops at the first exception and turns it into a logged error and a
 * false result. Derived classes supply script execution, the schema upgrade and the source file
 * extension.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Rennora.TASKMobile.Utilities.DbUpgradeTools.DbUpgradeProviders
{
    public abstract class DbUpgradeProviderBase : IDbUpgradeProvider
    {
        protected readonly DbUpgradeOptions[] Options;

        protected readonly DatabaseConfiguration DbConfig;

        protected readonly StringBuilder Logger;

        protected readonly DatabaseUtil dbUtil;

        /// <summary>
        /// Steps run in the order they were added; the key is the name shown in status messages.
        /// </summary>
        protected readonly List<KeyValuePair<string, UpgradeStep>> UpgradeSteps = new List<KeyValuePair<string, UpgradeStep>>();

        protected DbUpgradeProviderBase(DatabaseConfiguration dbConfig, StringBuilder logger, params DbUpgradeOptions[] options)
        {
            Logger = logger;
            DbConfig = dbConfig;
            Options = options;
            dbUtil = new DatabaseUtil(dbConfig.Connection.Server, dbConfig.Connection.Database, dbConfig.Connection.Username, dbConfig.Connection.Password);

            Init();
        }

        /// <summary>
        /// Runs inside the base constructor, so reading PreScripts here already scans the
        /// PreScripts folder. The step is left out when that folder holds no .sql files or
        /// SkipPreScripts is set.
        /// </summary>
        void Init()
        {
            if (DbConfig.PreScripts?.Any() == true && !DbConfig.SkipPreScripts)
            {
                UpgradeSteps.Add(new KeyValuePair<string, UpgradeStep>("Pre Scripts", () =>
                {
                    ExecuteScripts(DbConfig.PreScripts);
                }));
            }
        }

        protected delegate void UpgradeStep();
        public string Database
        {
            get { return DbConfig == null ? "" : DbConfig.DatabaseName; }
        }

        /// <summary>
        /// Each step is announced at 0% and marked complete at 100%. The version row is written
        /// only after every step succeeds and only when WriteVersion is set. Any exception ends the
        /// run, is logged in full and returns false; changes from earlier steps stay in place.
        /// </summary>
        public bool Execute()
        {
            OnUpdateStatus(string.Format("Start {0} database upgrade.", Database));

            try
            {
                foreach (var step in UpgradeSteps)
                {
                    OnUpdateStatus(string.Format("Starting {0}", step.Key));
                    step.Value();
                    OnUpdateStatus(string.Format("Complete {0}", step.Key), 100);
                }
                if (DbConfig.WriteVersion)
                    UpdateVersionInfo();
                OnUpdateStatus(string.Format("Complete {0} database upgrade.", Database), 100);
                
                return true;
            }
            catch (SqlException se)
            {
                OnUpdateStatus(string.Format("Error {0} database upgrade.", Database), 100);
                Logger.AppendLine(string.Format("Error: {0}", se));
                
                return false;
            }
            catch (Exception e)
            {
                OnUpdateStatus(string.Format("Error {0} database upgrade.", Database), 100);
                Logger.AppendLine(string.Format("Error: {0}", e));

                return false;
            }
        }

        public abstract void ExecuteScripts(List<string> scriptFiles);

        public abstract void ExecuteSchemaUpgrade();

        public abstract string SourceFileExtension { get; }

        public event EventHandler<UpgradeStatusEventArgs> Status;

        /// <summary>
        /// Blank messages skip the log but still reach Status subscribers; message must not be
        /// null.
        /// </summary>
        protected void OnUpdateStatus(string message, int percentage = 0)
        {
            //some child providers pass a string.empty to the event to keep the progress bar going 
            //so as to not mistake these events for actual database upgrade information we would not write them to the log
            if (message.StartsWith("Running")) return;

            if (!string.IsNullOrWhiteSpace(message))
            {
                Logger.AppendLine(message);
            }

            Status?.Invoke(this, new UpgradeStatusEventArgs
            {
                Message = message,
                Percentage = percentage
            });
        }

        /// <summary>
        /// Calls the component-version insert procedure on its own connection, marking the row
        /// active with history recorded; the description is the configured database name plus "
        /// Database".
        /// </summary>
        void UpdateVersionInfo()
        {
            var connectionStringBuilder = new SqlConnectionStringBuilder
            {
                ["Data Source"] = this.DbConfig.Connection.Server,
                ["Initial Catalog"] = this.DbConfig.Connection.Database,
                ["User Id"] = this.DbConfig.Connection.Username,
                ["Password"] = this.DbConfig.Connection.Password,
                ["Application Name"] = @"RaldaRoDbUpgrader"
            };
            // The configured Version takes priority over the entry assembly version.
            // GetEntryAssembly is null when called from unmanaged code; the configured Version
            // then still applies.
            var version = Assembly.GetEntryAssembly()?.GetName().Version.ToString();

            if (!string.IsNullOrWhiteSpace(this.DbConfig.Version))
            {
                version = this.DbConfig.Version;
            }

            using (var connection = new SqlConnection(connectionStringBuilder.ConnectionString))
            {
                using (var command = new SqlCommand("TK_TM_COMPONENT_VERSION_INS", connection))
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;

                    command.Parameters.Add("@SERVER", System.Data.SqlDbType.NVarChar).Value = this.DbConfig.Connection.Server;
                    command.Parameters.Add("@IDENTIFIER", System.Data.SqlDbType.NVarChar).Value = this.DbConfig.Connection.Database;
                    command.Parameters.Add("@TYPE", System.Data.SqlDbType.NVarChar).Value = "Database";
                    command.Parameters.Add("@DESCRIPTION", System.Data.SqlDbType.NVarChar).Value = this.Database + " Database";
                    command.Parameters.Add("@VERSION_NO", System.Data.SqlDbType.NVarChar).Value = version;
                    command.Parameters.Add("@ACTIVE", System.Data.SqlDbType.NVarChar).Value = "Y";
                    command.Parameters.Add("@RECORD_HISTORY", System.Data.SqlDbType.NVarChar).Value = "Y";

                    connection.Open();
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Forwards comparer StatusUpdate events, so their messages go through the same filtering
        /// and logging as the provider's own.
        /// </summary>
        protected void HandleComparerStatusUpdate(object sender, StatusUpdateEventArgs e)
        {
            OnUpdateStatus(e.Message, e.Percentage);
        }
    }
}
