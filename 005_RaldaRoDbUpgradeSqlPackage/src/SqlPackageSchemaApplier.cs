/*
 * Publishes a .dacpac to the configured database by running the SqlPackage command-line tool as a
 * child process and waiting for it to finish. The argument string combines three parts: the source
 * file path, checked against the provider's extension; a target connection string built from the
 * configuration; and /p: properties, where configured values override a fixed set of defaults.
 * Output lines are collected and forwarded to the status callback or the console as they arrive. A
 * non-zero exit code becomes an exception carrying the collected output and error text.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Rennora.TASKMobile.Utilities.DbUpgradeTools;
using Rennora.TASKMobile.Utilities.DbUpgradeTools.DbUpgradeProviders;

namespace RaldaRo.DbUpgrade.SqlPackage
{
    public interface ISchemaApplier
    {
        void Execute(IDbUpgradeProvider upgradeProvider, DatabaseConfiguration dbConfig, StringBuilder logger, Action<string, int> updateStatusCallback, params DbUpgradeOptions[] options);
    }

    public class SqlPackageSchemaApplier : ISchemaApplier
    {
        static readonly string sqlPackageExeFilename = System.IO.Path.Combine("SqlPackage.Cli", "sqlpackage.exe");

        /// <summary>
        /// Applied only for keys that the configuration's CliProperties doesn't set.
        /// </summary>
        private readonly IDictionary<string, string> defaultCliProperties = new Dictionary<string, string>
        {
            {"DropDmlTriggersNotInSource", "False"},
            {"DropIndexesNotInSource", "False"},
            {"DropObjectsNotInSource", "False"},
            {"DropPermissionsNotInSource", "False"},
            {"DropExtendedPropertiesNotInSource", "False"},
            {"CommandTimeout", "6000"},
            {"ScriptDatabaseOptions", "False"}
        };

        public void Execute(IDbUpgradeProvider upgradeProvider, DatabaseConfiguration dbConfig, StringBuilder logger, Action<string, int> updateStatusCallback, params DbUpgradeOptions[] options)
        {
            using var process = new Process  
            {
                StartInfo = new ProcessStartInfo  
                {
                    FileName = sqlPackageExeFilename,
                    Arguments = BuildArguments(upgradeProvider, dbConfig),
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                }
            };
            var stdOutput = new StringBuilder();
            var stdError = new StringBuilder();
            process.OutputDataReceived += (sender, args) =>
            {
                // The end of the output arrives as a null line.
                if (args.Data == null) return;
                stdOutput.AppendLine(args.Data);
                if (updateStatusCallback != null)
                {
                    // Each line is sent with a fixed 50 percent, since no progress figure is
                    // parsed from the output.
                    updateStatusCallback(args.Data, 50);
                }
                else
                {
                    Console.WriteLine(args.Data);
                }
            }; 
            process.ErrorDataReceived += (sender, args) =>
            {
                if (args.Data != null) stdError.AppendLine(args.Data);
            };

            try
            {
                process.Start();
                // Both streams are read asynchronously, so the tool never waits on a full pipe;
                // standard error is reported only when the exit code is non-zero.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // With no timeout, this waits until the tool exits. With both streams read
                // asynchronously, this overload also waits for the last output and error events,
                // so both builders are complete before ExitCode is read.
                process.WaitForExit();
            }
            catch (Exception ex)
            {
                // Wraps failures in starting or waiting, such as a missing executable. The inner
                // exception's text goes into the message, not into InnerException.
                throw new Exception(string.Format("Error while executing {0}: {1}", sqlPackageExeFilename, ex));
            }

            if (process.ExitCode != 0)
            {
                // Error text goes to the console only when present; the thrown message always
                // carries it, or "None" when it is blank.
                string stdErr = stdError.ToString();
                if (!string.IsNullOrWhiteSpace(stdErr)) Console.WriteLine("Errors: " + stdErr);
                else stdErr = "None";
                throw new Exception(string.Format("{0} finished with exit code {1}, Output: {2}, Errors: {3}", sqlPackageExeFilename, process.ExitCode, stdOutput, stdErr));
            }
        }

        private string BuildArguments(IDbUpgradeProvider upgradeProvider, DatabaseConfiguration dbConfig)
        {
            // Double quotes in the connection string are escaped as \" because the string sits
            // inside a quoted argument. The diagnostics file name is relative, so it resolves
            // against the child process's working directory.
            return string.Format("/Action:Publish /SourceFile:\"{0}\" /TargetConnectionString:\"{1}\" {2} /DiagnosticsFile:\"upgradeLog.txt\"", 
                BuildSourceFileLocation(upgradeProvider, dbConfig),
                BuildTargetConnectionString(dbConfig).Replace("\"", "\\\""),
                BuildProperties(dbConfig)
            );
        }

        private string BuildSourceFileLocation(IDbUpgradeProvider upgradeProvider, DatabaseConfiguration dbConfig)
        {
            var sourceFilePath = dbConfig.GetSourceFilePath();
            // EndsWith is case-sensitive here, so a path ending in .DACPAC is rejected by a
            // provider whose extension is .dacpac.
            if (sourceFilePath.EndsWith(upgradeProvider.SourceFileExtension)) return sourceFilePath;
            throw new Exception("Snapshot file path " + sourceFilePath + " does not match the provider extension '" + upgradeProvider.SourceFileExtension + "'");
        }

        private string BuildTargetConnectionString(DatabaseConfiguration dbConfig)
        {
            // Uses the same rule as the script executor: a blank username selects integrated
            // security.
            var sqlConnectionStringBuilder = new SqlConnectionStringBuilder
            {
                DataSource = dbConfig.Connection.Server,
                InitialCatalog = dbConfig.Connection.Database,
                UserID = dbConfig.Connection.Username,
                Password = dbConfig.Connection.Password,
                IntegratedSecurity = string.IsNullOrWhiteSpace(dbConfig.Connection.Username),
            };
            return sqlConnectionStringBuilder.ToString();
        }

        private string BuildProperties(DatabaseConfiguration dbConfig)
        {
            // Configured properties come first and all of them are kept. A default is added only
            // when its key is absent, so CliProperties {CommandTimeout=120} yields
            // /p:CommandTimeout=120 followed by the six other defaults, with no second
            // CommandTimeout.
            var properties = dbConfig.CliProperties.Select(kvp => FormatCliProperty(kvp)).ToList();
            properties.AddRange(Enumerable.Where<KeyValuePair<string, string>>(defaultCliProperties, defaultCliProperty => !dbConfig.CliProperties.ContainsKey(defaultCliProperty.Key)).Select(defaultCliProperty => FormatCliProperty(defaultCliProperty)));
            return string.Join(" ", properties);
        }

        internal static string FormatCliProperty(KeyValuePair<string, string> kvp)
        {
            // Inserts key and value as they are, giving for example
            // /p:DropObjectsNotInSource=False.
            return "/p:" + kvp.Key + "=" + kvp.Value;
        }
    }
}
