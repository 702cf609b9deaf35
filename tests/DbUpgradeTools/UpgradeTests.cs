/*
 * Tests the upgrade configuration classes and SqlPackageDbUpgradeProvider. RaldaroStandIn seeds
 * only Raldaro in its old form and builds throwaway package folders that hold Raldaro.dacpac plus
 * the scripts a test supplies. Config points a DatabaseConfiguration at such a folder and at the
 * fixture's server. U1 parses an XML UpgradeConfiguration and checks how the source file and
 * script lists are resolved from a package folder. The U8 tests run a whole upgrade through Run,
 * which collects the Status messages and log, and then query the database. Each U8 test creates
 * and disposes its own fixture, so one upgrade never affects another.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using RaldaRo.DbUpgrade.SqlPackage;
using Rennora.TASKMobile.Utilities.DbUpgradeTools;
using Xunit;

namespace Tests.DbUpgradeTools
{
    /// <summary>The stand-in holding Raldaro in its old form, with helpers for package folders and queries.</summary>
    public class RaldaroStandIn : SqlServerStandInFixture
    {
        /// <summary>
        /// The default edition.
        /// </summary>
        public RaldaroStandIn() : this(null) { }

        /// <summary>
        /// Protected so that a subclass can choose another edition while keeping the Raldaro seed.
        /// </summary>
        protected RaldaroStandIn(string edition) : base(edition, Seed("Raldaro", "raldaro_old.sql")) { }

        /// <summary>A folder holding a copy of Raldaro.dacpac and the given files (relative path, text pairs).</summary>
        public static string Package(string parent, params string[] files)
        {
            // A new GUID-named folder for each call, so repeated packages in one parent do not
            // collide.
            string folder = Path.Combine(parent, "pkg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The dacpac comes from the Raldaro folder under the test output directory, the same
            // place a relative Directory of "Raldaro" resolves to in U1.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Raldaro", "Raldaro.dacpac"), Path.Combine(folder, "Raldaro.dacpac"));
            // files must alternate relative path and content, so its length must be even; the
            // subfolder of each path, such as PreScripts, is created before the file is written.
            for (int i = 0; i < files.Length; i += 2)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, files[i])));
                File.WriteAllText(Path.Combine(folder, files[i]), files[i + 1]);
            }
            return folder;
        }

        public DatabaseConfiguration Config(params string[] files)
        {
            // Directory is an absolute path under DataFolder, so GetSourceFilePath combines it
            // directly with SourceFile.
            var config = new DatabaseConfiguration { DatabaseName = "Raldaro", Directory = Package(DataFolder, files), SourceFile = "Raldaro.dacpac" };
            config.Connection.Server = Server;
            config.Connection.Database = "Raldaro";
            config.Connection.Username = User;
            config.Connection.Password = Password;
            return config;
        }

        public string ColumnType(string column) => (string)Scalar("Raldaro", "SELECT DATA_TYPE FROM INFORMATION_SCHEMA.COLUMNS WHERE COLUMN_NAME = @value", column);
    }

    /// <summary>
    /// Tests in the "Wizard" collection never run in parallel with one another.
    /// </summary>
    [Collection("Wizard")]
    public class UpgradeTests
    {
        [Fact]
        public void U1_configuration_from_xml_and_package_paths()
        {
            // The converter parses the XML. The first database sets KeyTable, SourceFile,
            // Directory and WriteVersion, while the second sets only SupportsCustomIndexes and
            // leaves the rest at their defaults.
            var upgrade = (UpgradeConfiguration)TypeDescriptor.GetConverter(typeof(UpgradeConfiguration)).ConvertFrom(
                "<UpgradeConfiguration><Databases><Database><DatabaseName>Raldaro</DatabaseName><KeyTable>TM_COMPONENT_VERSION</KeyTable>"
                + "<SourceFile>Raldaro.bak</SourceFile><Directory>Raldaro</Directory><WriteVersion>true</WriteVersion></Database>"
                + "<Database><DatabaseName>DataMart</DatabaseName><SupportsCustomIndexes>true</SupportsCustomIndexes></Database></Databases></UpgradeConfiguration>");
            Assert.Equal(new[] { "Raldaro", "DataMart" }, upgrade.Databases.Select(d => d.DatabaseName));
            var converter = TypeDescriptor.GetConverter(typeof(UpgradeConfiguration));
            // Converting to a string and back keeps the databases in their order.
            var stored = (UpgradeConfiguration)converter.ConvertFrom(converter.ConvertToString(upgrade));
            Assert.Equal(new[] { "Raldaro", "DataMart" }, stored.Databases.Select(d => d.DatabaseName));
            var db = upgrade.Databases[0];
            // IsFromBackup follows SourceFile: it is true for Raldaro.bak here and false once
            // SourceFile names the dacpac at the end.
            Assert.True(db.WriteVersion && db.IsFromBackup && !db.SupportsCustomIndexes && upgrade.Databases[1].SupportsCustomIndexes);
            Assert.Equal("TM_COMPONENT_VERSION", db.KeyTable);
            // Although SourceFile is Raldaro.bak, the default dynamic source swaps the extension
            // to .dacpac and resolves the relative Directory under the test output folder.
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Raldaro", "Raldaro.dacpac"), db.GetSourceFilePath());
            // XML with the wrong root makes the converter throw; Assert.Throws demands the exact
            // type Exception, not a subclass.
            Assert.Throws<Exception>(() => TypeDescriptor.GetConverter(typeof(UpgradeConfiguration)).ConvertFrom("<Nope/>"));

            // A temp folder is used because this test has no fixture, and finally removes it.
            string temp = Path.Combine(Path.GetTempPath(), "u1-" + Guid.NewGuid().ToString("N"));
            try
            {
                // PreScripts lists only the two .sql files, with full paths in the PreScripts
                // folder, and skips notes.txt; with no PostScripts folder, PostScripts is empty.
                db.Directory = RaldaroStandIn.Package(temp, "PreScripts/a.sql", "", "PreScripts/b.sql", "", "PreScripts/notes.txt", "");
                Assert.Equal(Path.Combine(db.Directory, "Raldaro.dacpac"), db.GetSourceFilePath());
                Assert.Equal(new[] { "a.sql", "b.sql" }, db.PreScripts.Select(Path.GetFileName).OrderBy(n => n));
                Assert.Equal(Path.Combine(db.Directory, "PreScripts"), Path.GetDirectoryName(db.PreScripts[0]));
                Assert.Empty(db.PostScripts);
                db.SourceFile = "Missing.bak";
                // With the dynamic source, Missing.bak maps to Missing.dacpac, and because that
                // file is absent the call throws DbUpgradeException naming the path.
                Assert.Contains(".dacpac file not found at " + Path.Combine(db.Directory, "Missing.dacpac"), Assert.Throws<DbUpgradeException>(() => db.GetSourceFilePath()).Message);
                db.UseDynamicSource = false;
                // Without the dynamic source, the configured name is returned as given, and its
                // absence is not checked.
                Assert.Equal(Path.Combine(db.Directory, "Missing.bak"), db.GetSourceFilePath());
                db.SourceFile = "Raldaro.dacpac";
                Assert.False(db.IsFromBackup);
            }
            finally { Directory.Delete(temp, true); }
        }

        /// <summary>
        /// Returns whether Execute succeeded, every Status message in the order raised, and the log
        /// text; the handler is attached before Execute because the messages are raised during it.
        /// </summary>
        static (bool, List<string>, string) Run(DatabaseConfiguration config)
        {
            var log = new StringBuilder();
            var provider = new SqlPackageDbUpgradeProvider(config, log);
            var status = new List<string>();
            provider.Status += (s, e) => status.Add(e.Message);
            return (provider.Execute(), status, log.ToString());
        }

        [Fact]
        public void U8_Execute_runs_pre_scripts_schema_and_post_scripts_then_writes_the_version()
        {
            using (var db = new RaldaroStandIn())
            {
                var config = db.Config("PreScripts/pre.sql", "CREATE TABLE UPGRADE_MARK (STEP nvarchar(10) NULL);",
                    "PostScripts/post.sql", "INSERT INTO UPGRADE_MARK (STEP) VALUES ('post');");
                config.WriteVersion = true;
                config.Version = "6.1.0.0";
                // The status list opens with the overall start and pre-script steps and ends with
                // the post-script and completion steps; the publish messages in between are only
                // checked for the success line.
                var (ok, status, log) = Run(config);
                Assert.True(ok, log);
                Assert.Equal(new[] { "Start Raldaro database upgrade.", "Starting Pre Scripts", "Complete Pre Scripts", "Starting Schema Upgrade" }, status.Take(4));
                Assert.Equal(new[] { "Complete Schema Upgrade", "Starting Post Scripts", "Complete Post Scripts", "Complete Raldaro database upgrade." }, status.Skip(status.Count - 4));
                Assert.Contains("Successfully published database.", status);
                // The log names each pre-script as it runs.
                Assert.Contains("Running pre.sql", log);
                Assert.Contains("Altering Column [dbo].[SY_OUTBOUND_QUEUE].[OBQ_ID]", log);
                // The post-script inserted into the table the pre-script created, so both ran, and
                // in that order.
                Assert.Equal("post", db.Scalar("Raldaro", "SELECT STEP FROM UPGRADE_MARK"));
                Assert.Equal("Raldaro Database", db.Scalar("Raldaro", "SELECT CVE_DESCRIPTION FROM TM_COMPONENT_VERSION WHERE CVE_VERSION_NUMBER = '6.1.0.0' AND CVE_IDENTIFIER = 'Raldaro'"));
                // The dacpac turns OBQ_ID from int into bigint and MSG_TIME from datetime into
                // datetime2; the failure test and DatabaseUtilTests show the seeded types.
                Assert.Equal("bigint", db.ColumnType("OBQ_ID"));
                Assert.Equal("datetime2", db.ColumnType("MSG_TIME"));
            }
        }

        [Fact]
        public void U8_a_failing_pre_script_stops_the_run_before_the_schema_and_the_version()
        {
            using (var db = new RaldaroStandIn())
            {
                // The pre-script refers to a table that does not exist, so it fails on the server.
                var config = db.Config("PreScripts/bad.sql", "SELECT NOPE FROM NO_SUCH_TABLE;");
                config.WriteVersion = true;
                var (ok, status, log) = Run(config);
                Assert.False(ok);
                // The final status reports the error, and the schema step never starts.
                Assert.Equal("Error Raldaro database upgrade.", status.Last());
                Assert.DoesNotContain("Starting Schema Upgrade", status);
                Assert.Contains("Error: System.Data.SqlClient.SqlException", log);
                Assert.Contains("NO_SUCH_TABLE", log);
                // OBQ_ID is still int and only the seeded version row exists, so even with
                // WriteVersion set neither the schema nor the version was written.
                Assert.Equal("int", db.ColumnType("OBQ_ID"));
                Assert.Equal(1, Convert.ToInt32(db.Scalar("Raldaro", "SELECT COUNT(*) FROM TM_COMPONENT_VERSION")));
            }
        }
    }
}
