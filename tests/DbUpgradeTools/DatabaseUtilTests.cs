/*
 * Integration tests that run DatabaseUtil against a SQL Server fixture seeded from three scripts.
 * They check catalogue queries, table sizes, a refused login, backups, extended properties, a
 * generated time-zone function and a stored procedure call. Every class marked with the
 * "SeededStandIn" collection, PublicationTests included, shares one SeededStandIn, so changes made
 * by one test are still there for the next. The tests that change data therefore first assert the
 * seeded state they start from. SqlAzureTests gets its own fixture created with the "SQL Azure"
 * edition and uses a DatabaseUtil with no database to check script parsing.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Rennora.TASKMobile.Utilities.DbUpgradeTools;
using Xunit;

namespace Tests.DbUpgradeTools
{
    /// <summary>The stand-in with the old Raldaro and DataMart databases and the published database of tests/Data.</summary>
    public class SeededStandIn : SqlServerStandInFixture
    {
        /// <summary>
        /// The edition argument is null here, unlike SqlAzureStandIn's "SQL Azure", and each Seed
        /// call pairs a database name with a script; the tests below address the databases by these
        /// names.
        /// </summary>
        public SeededStandIn() : base(null, Seed("Raldaro", "raldaro_old.sql"), Seed("DataMart", "datamart_old.sql"), Seed("Published", "published.sql")) { }

        /// <summary>
        /// A null password falls back to the fixture's own, so only a test passing another string,
        /// as the wrong-password test does with "wrong", connects with bad credentials.
        /// </summary>
        public DatabaseUtil Util(string database, string password = null) => new DatabaseUtil(Server, database, User, password ?? Password);
    }

    /// <summary>
    /// xUnit creates one SeededStandIn for every class in this collection and runs those classes
    /// one after another, so the shared databases are never changed by two tests at once.
    /// </summary>
    [CollectionDefinition("SeededStandIn")]
    public class SeededStandInCollection : ICollectionFixture<SeededStandIn> { }

    public class SqlAzureStandIn : SqlServerStandInFixture
    {
        /// <summary>
        /// Passing the edition "SQL Azure" with no seeds is what makes IsSqlAzure report true in
        /// SqlAzureTests.
        /// </summary>
        public SqlAzureStandIn() : base("SQL Azure") { }
    }

    [Collection("SeededStandIn")]
    public class DatabaseUtilTests
    {
        readonly SeededStandIn f;
        public DatabaseUtilTests(SeededStandIn f) { this.f = f; }

        [Fact]
        public void U2_QueriesAnswerFromTheSeededData()
        {
            var raldaro = f.Util("Raldaro");
            // Intersect keeps the order of GetDatabases' result, not the argument's, so the
            // expected alphabetical order relies on the server listing names sorted; filtering
            // through the three names drops system databases.
            Assert.Equal(new[] { "DataMart", "Published", "Raldaro" }, raldaro.GetDatabases().Intersect(new[] { "Raldaro", "Published", "DataMart" }));
            var tables = raldaro.GetTables();
            // The count of 13 is fixed by raldaro_old.sql, so adding a table to that seed changes
            // it.
            Assert.Equal(13, tables.Count);
            Assert.Contains("TM_COMPONENT_VERSION", tables);
            Assert.Equal("5.0.0.0", raldaro.GetCurrentDatabaseVersion());
            Assert.Equal("datetime", raldaro.GetColumnDataType("TM_MESSAGE_QUEUE", "MSG_TIME"));
            // An unknown column yields an empty string rather than null or an exception.
            Assert.Equal("", raldaro.GetColumnDataType("TM_MESSAGE_QUEUE", "NO_SUCH_COLUMN"));
            // Assert.Single checks that DataMart has exactly one custom index and returns it, with
            // its name and full CREATE statement.
            var index = Assert.Single(f.Util("DataMart").GetCustomIndexesScripts());
            Assert.Equal("IX_DM_TASK_STATUS", index.customIndexName);
            Assert.Equal("CREATE NONCLUSTERED INDEX [IX_DM_TASK_STATUS] ON [dbo].[DM_TASK] ([TSK_STATUS] ASC)", index.customIndexQuery);
            Assert.False(raldaro.IsSqlAzure());
            // A script path that does not exist still gives an empty result instead of an
            // exception.
            Assert.Empty(raldaro.ExtractNonCompliantSQLAzureScripts(new List<string> { "no-such-script.sql" }));
        }

        [Fact]
        public void U2_TotalTableSize_InGigabytes_MissingTableCountsAsZero()
        {
            var published = f.Util("Published");
            // A missing table counts as zero, so a list of only missing tables sums to 0.0.
            Assert.Equal(0.0, published.GetTotalTableSize(new List<string> { "NO_SUCH_TABLE" }));
            // The doubles are compared exactly, so the two seeded tables must total exactly 0.01
            // gigabytes, and the missing table between them neither adds to the sum nor stops it.
            Assert.Equal(0.01, published.GetTotalTableSize(new List<string> { "TM_ATTACHMENT", "NO_SUCH_TABLE", "TM_TASK" }));
        }

        [Fact]
        public void U2_WrongPassword_IsRefusedWithLoginFailed()
        {
            // Number is the SQL Server error number, and 18456 is the login-failed error raised
            // for the wrong password.
            Assert.Equal(18456, Assert.Throws<SqlException>(() => f.Util("Raldaro", "wrong").GetCurrentDatabaseVersion()).Number);
        }

        [Fact]
        public void U3_Backup_ToLocation_ThenAgainToTheLastBackupsLocation()
        {
            var dataMart = f.Util("DataMart");
            string file = Path.Combine(f.DataFolder, "DataMart.bak");
            // With no earlier successful backup there is no location to reuse, so the
            // parameterless call returns false instead of throwing.
            Assert.False(dataMart.Backup());
            // A target inside a folder that does not exist also gives false rather than an
            // exception.
            Assert.False(dataMart.Backup(Path.Combine(f.DataFolder, "no-such-folder", "DataMart.bak"), "DataMart full"));
            Assert.True(dataMart.Backup(file, "DataMart full"));
            Assert.True(File.Exists(file));
            // Deleting the file lets the next assertion prove that the parameterless Backup wrote
            // it again to the last successful location.
            File.Delete(file);
            Assert.True(dataMart.Backup());
            Assert.True(File.Exists(file));
            // Both successful backups are recorded under the name "DataMart full", while the
            // failed attempt adds no row, so exactly two backupset rows match.
            Assert.Equal(2, Convert.ToInt32(f.Scalar("master", "SELECT COUNT(*) FROM msdb.dbo.backupset WHERE database_name = 'DataMart' AND name = 'DataMart full'")));
        }

        [Fact]
        public void U4_ExtendedProperty_AddedThenUpdated_ComparedIgnoringCase()
        {
            var published = f.Util("Published");
            // The property starts absent on the seeded Published database.
            Assert.False(published.HasExtendedProperty("UpgradeTest", "One"));
            published.SetExtendedProperty("UpgradeTest", "One");
            Assert.True(published.HasExtendedProperty("UpgradeTest", "ONE"));
            // Setting an existing name replaces its value rather than adding a second one, and
            // HasExtendedProperty ignores case, so "two" matches and the old "One" no longer does.
            published.SetExtendedProperty("UpgradeTest", "Two");
            Assert.True(published.HasExtendedProperty("UpgradeTest", "two"));
            Assert.False(published.HasExtendedProperty("UpgradeTest", "One"));
        }

        [Fact]
        public void U5_GetLocalDateInTimeZone_CreatedForTheTimeZone()
        {
            var raldaro = f.Util("Raldaro");
            // The seeded Raldaro has no such function; the Optimise call creates it with the
            // time-zone name written into its body, which the sys.sql_modules query reads back.
            Assert.False(raldaro.HasGetLocalDateInTimeZoneFunction());
            raldaro.OptimiseGetLocalDateInTimeZoneFunction("AUS Eastern Standard Time");
            Assert.True(raldaro.HasGetLocalDateInTimeZoneFunction());
            Assert.Contains("AT TIME ZONE 'AUS Eastern Standard Time'",
                (string)f.Scalar("Raldaro", "SELECT definition FROM sys.sql_modules WHERE object_id = OBJECT_ID('dbo.GetLocalDateInTimeZone')"));
        }

        [Fact]
        public void U6_ExecuteProcedure_RunsTheDatabasesProcedure()
        {
            // COUNT(*) comes back boxed as an int, which equals 2 under Assert.Equal on objects;
            // running the procedure empties TM_TASK_NOTE.
            Assert.Equal(2, f.Scalar("Published", "SELECT COUNT(*) FROM TM_TASK_NOTE"));
            f.Util("Published").ExecuteProcedure("TK_TM_TASK_NOTE_PURGE");
            Assert.Equal(0, f.Scalar("Published", "SELECT COUNT(*) FROM TM_TASK_NOTE"));
        }
    }

    /// <summary>
    /// IClassFixture rather than the shared collection gives this class its own fixture with the
    /// SQL Azure edition.
    /// </summary>
    public class SqlAzureTests : IClassFixture<SqlAzureStandIn>
    {
        readonly SqlAzureStandIn f;
        public SqlAzureTests(SqlAzureStandIn f) { this.f = f; }

        [Fact]
        public void U2_OnSqlAzure_ScriptsThatDoNotParseAreNonCompliant()
        {
            // good.sql is valid T-SQL, while bad.sql has an unclosed parenthesis and a misspelled
            // SELECT, so it cannot parse.
            string good = Path.Combine(f.DataFolder, "good.sql"), bad = Path.Combine(f.DataFolder, "bad.sql");
            File.WriteAllText(good, "CREATE TABLE T_NEW (A int NOT NULL);\nINSERT INTO T_NEW (A) VALUES (1);");
            File.WriteAllText(bad, "CREATE TABLE T_BAD (A int NOT NULL;\nSELEC A FROM T_BAD;");
            // No database is named, because only the server's edition and script parsing are
            // checked.
            var util = new DatabaseUtil(f.Server, null, f.User, f.Password);
            Assert.True(util.IsSqlAzure());
            // Only the script that fails to parse is returned, and its path comes back exactly as
            // given.
            Assert.Equal(new[] { bad }, util.ExtractNonCompliantSQLAzureScripts(new List<string> { good, bad }));
        }
    }
}
