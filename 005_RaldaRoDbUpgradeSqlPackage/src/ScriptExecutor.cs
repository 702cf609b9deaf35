/*
 * Runs a list of SQL script files against one database over a single SqlClient connection.
 * ApplyChanges first asks DatabaseUtil which files to leave out as not SQL Azure compliant. It
 * then packs the remaining files, in list order, into text blocks of whole files, and appends a
 * final block that only PRINTs the skipped names. ExecuteScripts runs the blocks in order, cutting
 * each into batches at its GO lines, while the connection's InfoMessage events feed the inherited
 * log and status updates.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Rennora.TASKMobile.Utilities.DbUpgradeTools;

namespace RaldaRo.DbUpgrade.SqlPackage
{
    public class ScriptExecutor : BaseComparer
    {
        private readonly string username;
        private readonly string password;
        private readonly string serverName;
        private readonly string database;
        private readonly string connectionString;
        private readonly List<string> scriptFiles = new List<string>();

        public ScriptExecutor(List<string> scriptFiles, string serverName, string database, string username, string password)
        {
            // Holds its own copy of the caller's list, so later changes to that list don't alter
            // which files run.
            this.scriptFiles.AddRange(scriptFiles);
            this.serverName = serverName;
            this.database = database;
            this.username = username;
            this.password = password;
            // Must come after the four assignments above, because the builder reads those fields.
            connectionString = CreateConnectionString();
        }

        public override void ApplyChanges()
        {
            BuildScriptBlocks();
            ExecuteScripts(Blocks);
        }

        private void BuildScriptBlocks()
        {
            // Cleared so that a second ApplyChanges doesn't run the earlier blocks again.
            Blocks.Clear();

            // Every file in the returned list is left out of the blocks below and named in the
            // warning block instead.
            var nonCompliantScripts = ExtractNonCompliantSqlAzureScripts(scriptFiles);
            var compliantScriptsStringBuilder = new StringBuilder();

            foreach (var scriptFile in scriptFiles)
            {
                if (nonCompliantScripts.Contains(scriptFile))
                {
                    continue;
                }

                // Checked before a file is added, so a block holds only whole files and can pass
                // 30000 characters. With files of 20000 characters each, the second file still
                // joins the first (about 20040 < 30000), and the third file starts a new block.
                if (compliantScriptsStringBuilder.Length >= 30000)
                {
                    Blocks.Add(compliantScriptsStringBuilder.ToString());
                    compliantScriptsStringBuilder.Remove(0, compliantScriptsStringBuilder.Length);
                }

                // This PRINT reaches HandleStatusUpdate as an info message, which names the file.
                // GO lines end the batches, so each file runs as a batch of its own and a CREATE of a
                // procedure, view, function or trigger comes first in its batch.
                compliantScriptsStringBuilder.AppendLine("PRINT('Running " + new FileInfo(scriptFile).Name.Replace("'", "''") + "');");
                compliantScriptsStringBuilder.AppendLine("GO");
                compliantScriptsStringBuilder.AppendLine(File.ReadAllText(scriptFile));
                compliantScriptsStringBuilder.AppendLine("GO");
            }

            // Adds the last, partly filled block; when every file is skipped, nothing is added
            // here.
            if (compliantScriptsStringBuilder.Length > 0)
            {
                Blocks.Add(compliantScriptsStringBuilder.ToString());
            }

            // The warning block goes last, so its PRINT lines reach the log after the output of
            // every executed file. Single quotes in names are doubled to keep the T-SQL literals
            // valid.
            if (nonCompliantScripts.Any())
            {
                var nonCompliantScriptBuilder = new StringBuilder();
                nonCompliantScriptBuilder.AppendLine("PRINT('');");
                nonCompliantScriptBuilder.AppendLine("PRINT('SQL Azure Warning!');");
                nonCompliantScriptBuilder.AppendLine("PRINT('The following scripts are not SQL Azure compliant and have been skipped:');");                
                foreach (var nonCompliantScript in nonCompliantScripts)
                {
                    nonCompliantScriptBuilder.AppendLine("PRINT('" + new FileInfo(nonCompliantScript).Name.Replace("'", "''") + "');");
                }
                Blocks.Add(nonCompliantScriptBuilder.ToString());
            }
        }

        /// <summary>
        /// No transaction wraps the batches. When ExecuteNonQuery throws, the remaining batches and
        /// blocks don't run, and the batches already run aren't rolled back here.
        /// </summary>
        public override void ExecuteScripts(List<string> scripts)
        {            
            using (var con = new SqlConnection(connectionString))
            {
                con.Open();
                try
                {
                    // Attached only after Open succeeds and removed in finally, so a failing batch
                    // doesn't leave the handler on the connection.
                    con.InfoMessage += HandleStatusUpdate;
                    foreach (var script in scripts)
                    {
                        // Each block adds its share of the percentage, which its messages report.
                        percent += 100 / scripts.Count;
                        // SqlClient sends a command as one batch, so a block runs batch by batch
                        // between its GO lines.
                        foreach (var batch in Regex.Split(script, @"^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Where(b => !string.IsNullOrWhiteSpace(b)))
                        {
                            // Only a line holding GO alone, in any case and with optional spaces
                            // or tabs, separates batches. The \r? lets CRLF files match, and blank
                            // pieces, such as the text after a final GO, have already been
                            // dropped.
                            using (var command = new SqlCommand(batch, con))
                            {
                                // 6000 seconds per batch; the same value is passed to the schema
                                // publish as CommandTimeout.
                                command.CommandTimeout = 6000;
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                }
                finally
                {
                    con.InfoMessage -= HandleStatusUpdate;
                }
            }
        }

        /// <summary>
        /// A blank or whitespace username switches to Windows integrated security; otherwise a SQL
        /// login uses the given user and password.
        /// </summary>
        public string CreateConnectionString()
        {
            var sqlConnectionStringBuilder = new SqlConnectionStringBuilder
            {
                DataSource = serverName,
                InitialCatalog = database,
                UserID = username,
                Password = password,
                IntegratedSecurity = string.IsNullOrWhiteSpace(username),
            };
            return sqlConnectionStringBuilder.ToString();
        }

        /// <summary>
        /// Passes the same server, database and credentials to DatabaseUtil and returns its list
        /// unchanged.
        /// </summary>
        private List<string> ExtractNonCompliantSqlAzureScripts(List<string> scriptsToCheck)
        {
            var databaseUtil = new DatabaseUtil(serverName, database, username, password);
            return databaseUtil.ExtractNonCompliantSQLAzureScripts(scriptsToCheck);
        }
    }
}
