/*
 * Fits the upgrade provider base to a .dacpac flow. The constructor appends a schema publish step
 * and, when post-scripts are configured and not skipped, a post-scripts step. Script lists run
 * through a fresh ScriptExecutor, and the schema step runs through a SqlPackageSchemaApplier.
 */
using Rennora.TASKMobile.Utilities.DbUpgradeTools;
using Rennora.TASKMobile.Utilities.DbUpgradeTools.DbUpgradeProviders;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace RaldaRo.DbUpgrade.SqlPackage
{
    public class SqlPackageDbUpgradeProvider : DbUpgradeProviderBase
    {
        private readonly SqlPackageSchemaApplier schemaApplier = new SqlPackageSchemaApplier();

        public SqlPackageDbUpgradeProvider(DatabaseConfiguration dbConfig, StringBuilder logger) : base(dbConfig, logger)
        {
            // The base has added the pre-scripts step; the schema publish and the post-scripts follow.
            UpgradeSteps.Add(new KeyValuePair<string, UpgradeStep>("Schema Upgrade", ExecuteSchemaUpgrade));
            // A null or empty PostScripts list leaves this step out, and so does SkipPostScripts.
            if (DbConfig.PostScripts?.Any() == true && !DbConfig.SkipPostScripts)
            {
                UpgradeSteps.Add(new KeyValuePair<string, UpgradeStep>("Post Scripts", () =>
                {
                    ExecuteScripts(DbConfig.PostScripts);
                }));
            }
        }

        public override string SourceFileExtension
        {
            get { return ".dacpac"; }
        }

        public override void ExecuteScripts(List<string> scriptFiles)
        {
            // A null or empty list returns without opening a connection.
            if (scriptFiles == null || scriptFiles.Count == 0) return;

            // A new executor per call, so its log starts empty and its percent starts at zero.
            var executor = new ScriptExecutor(scriptFiles, DbConfig.Connection.Server, DbConfig.Connection.Database,
                DbConfig.Connection.Username, DbConfig.Connection.Password);
            try
            {
                executor.StatusUpdate += HandleComparerStatusUpdate;
                executor.ApplyChanges();
            }
            finally
            {
                // Runs in finally, so the executor's collected messages reach Logger even when a
                // script fails and the exception propagates.
                executor.StatusUpdate -= HandleComparerStatusUpdate;
                Logger.AppendLine(executor.GetLog());
            }
        }

        public override void ExecuteSchemaUpgrade()
        {
            // Passes this provider so the applier can check the source path against
            // SourceFileExtension.
            schemaApplier.Execute(this, DbConfig, Logger, OnUpdateStatus, Options);
        }
    }
}
