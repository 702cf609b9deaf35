/*
 * Runs the upgrade tools against a database fixture created and disposed in each test:
 * ScriptExecutor applies .sql files and reports progress per file, and SqlPackageSchemaApplier
 * publishes through a sqlpackage executable, turning its output, errors and exit code into status
 * messages or an exception. The Wizard collection keeps these tests serial, which matters because
 * one of them changes the process-wide current directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.CodeDom.Compiler;
using System.Threading.Tasks;
using Microsoft.CSharp;
using RaldaRo.DbUpgrade.SqlPackage;
using Rennora.TASKMobile.Utilities.DbUpgradeTools;
using Tests.DbUpgradeTools;
using Xunit;

namespace Tests.SqlPackage
{
    /// <summary>
    /// The same fixture with the edition "SQL Azure", used where the executor's SQL Azure checks
    /// are under test.
    /// </summary>
    public class AzureStandIn : RaldaroStandIn
    {
        public AzureStandIn() : base("SQL Azure") { }
    }

    [Collection("Wizard")]
    public class ProviderTests
    {
        /// <summary>
        /// Files come as name and content pairs, so ("a.sql", text, "b.sql", text) gives two
        /// scripts, each name at an even index joined to the folder db.Config returns; updates are
        /// collected as message and percentage.
        /// </summary>
        static List<(string, int)> RunScripts(RaldaroStandIn db, params string[] files)
        {
            var config = db.Config(files);
            var scripts = Enumerable.Range(0, files.Length / 2).Select(i => Path.Combine(config.Directory, files[2 * i])).ToList();
            var executor = new ScriptExecutor(scripts, db.Server, "Raldaro", db.User, db.Password);
            var status = new List<(string, int)>();
            executor.StatusUpdate += (s, e) => status.Add((e.Message, e.Percentage));
            executor.ApplyChanges();
            Assert.Contains("Running " + Path.GetFileName(scripts[0]), executor.GetLog());
            return status;
        }

        [Fact]
        public void P1_ScriptExecutor_runs_files_in_blocks_announced_by_PRINT_with_progress()
        {
            using (var db = new RaldaroStandIn())
            {
                // a.sql is far larger than b.sql because of the 30000-dash comment, yet the
                // updates read 50 and 100: progress counts files, one of two then two of two, not
                // bytes.
                var status = RunScripts(db, "a.sql", "CREATE TABLE P1_T (X int NULL);\r\n--" + new string('-', 30000), "b.sql", "INSERT INTO P1_T (X) VALUES (7);");
                Assert.Equal(new[] { 50, 100 }, status.Select(s => s.Item2));
                Assert.StartsWith("Running a.sql", status[0].Item1);
                Assert.StartsWith("Running b.sql", status[1].Item1);
                Assert.Equal(7, db.Scalar("Raldaro", "SELECT X FROM P1_T"));

                // A CREATE PROCEDURE must be the first statement of its batch, after the file's PRINT.
                RunScripts(db, "c.sql", "CREATE PROCEDURE P1_P AS SELECT X FROM P1_T;");
                Assert.Equal(7, db.Scalar("Raldaro", "EXEC P1_P"));
            }
        }

        [Fact]
        public void P1_a_script_that_does_not_parse_on_SQL_Azure_is_skipped_with_a_warning()
        {
            using (var db = new AzureStandIn())
            {
                // SELEC does not parse, so all of bad.sql is skipped, its valid CREATE TABLE P1_U
                // included, while good.sql runs.
                var status = RunScripts(db, "good.sql", "CREATE TABLE P1_T (X int NULL);", "bad.sql", "CREATE TABLE P1_U (X int NULL);\r\nSELEC X FROM P1_T;");
                Assert.StartsWith("Running good.sql", status[0].Item1);
                Assert.Contains("SQL Azure Warning!\nThe following scripts are not SQL Azure compliant and have been skipped:\nbad.sql", string.Join("\n", status.Skip(1).Select(s => s.Item1)));
                Assert.Equal(0, db.Scalar("Raldaro", "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'P1_U'"));
                Assert.Equal(1, db.Scalar("Raldaro", "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'P1_T'"));
            }
        }

        static List<(string, int)> Publish(DatabaseConfiguration config)
        {
            var status = new List<(string, int)>();
            new SqlPackageSchemaApplier().Execute(new SqlPackageDbUpgradeProvider(config, new StringBuilder()), config, new StringBuilder(), (m, p) => status.Add((m, p)));
            return status;
        }

        [Fact]
        public void P2_publishes_the_package_with_default_and_configured_properties()
        {
            using (var db = new RaldaroStandIn())
            {
                var config = db.Config();
                db.Scalar("Raldaro", "CREATE TABLE EXTRA (X int NULL)");
                // EXTRA is not in the package, yet the default publish keeps it; the success
                // message arrives at 50 percent.
                Assert.Contains(("Successfully published database.", 50), Publish(config));
                Assert.Equal("bigint", db.ColumnType("OBQ_ID"));
                Assert.Equal("int", db.ColumnType("X"));

                // Set through CliProperties, DropObjectsNotInSource makes the next publish drop
                // EXTRA, and the drop is also written to upgradeLog.txt in the current directory.
                config.CliProperties["DropObjectsNotInSource"] = "True";
                Assert.Contains(("Dropping Table [dbo].[EXTRA]...", 50), Publish(config));
                Assert.Null(db.ColumnType("X"));
                Assert.Contains("Dropping Table [dbo].[EXTRA]...", File.ReadAllText("upgradeLog.txt"));
            }
        }

        [Fact]
        public void P2_a_non_zero_sqlpackage_exit_is_reported_with_output_and_errors()
        {
            using (var db = new RaldaroStandIn())
            {
                var config = db.Config();
                // A wrong password makes sqlpackage exit with code 1; the exception must carry
                // both its output and its error text.
                config.Connection.Password = "wrong";
                var e = Assert.Throws<Exception>(() => Publish(config));
                Assert.Contains("finished with exit code 1, Output: ", e.Message);
                Assert.Contains("Errors: *** Could not deploy package.", e.Message);
                Assert.Contains("Login failed for user 'sa'", e.Message);

                // A tool that writes more errors than a pipe holds, run from the working directory.
                string cwd = Environment.CurrentDirectory, tool = Path.Combine(db.DataFolder, "SqlPackage.Cli", "sqlpackage.exe");
                Directory.CreateDirectory(Path.GetDirectoryName(tool));
                // The compiled tool writes 100000 characters to standard error and exits with 1;
                // if the applier waited for exit before reading errors, both processes would
                // block.
                new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { GenerateExecutable = true, OutputAssembly = tool },
                    "class P { static int Main() { System.Console.Error.Write(new string('x', 100000)); return 1; } }");
                Environment.CurrentDirectory = db.DataFolder;
                try
                {
                    // Wait throws AggregateException wrapping the publish failure; a hang would
                    // instead make Wait return false after 30 seconds, failing Assert.Throws
                    // rather than stalling the run.
                    var hang = Assert.Throws<AggregateException>(() => Task.Run(() => Publish(config)).Wait(TimeSpan.FromSeconds(30)));
                    Assert.Contains("exit code 1, Output: , Errors: " + new string('x', 100000), hang.InnerException.Message);
                }
                finally
                {
                    // Restored in finally because the current directory is shared by the whole
                    // test process.
                    Environment.CurrentDirectory = cwd;
                }
            }
        }
    }
}
