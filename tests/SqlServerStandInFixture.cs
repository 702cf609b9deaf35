using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Tests
{
    /// <summary>Runs the SQL Server stand-in (stubs/SqlServer) with mono on a free loopback port and a fresh
    /// data folder. A subclass may pass an edition and creates ("NAME=script.sql": a database made from a T-SQL script).</summary>
    public class SqlServerStandInFixture : IDisposable
    {
        readonly Process process;
        public string Server { get; }
        public string User { get; } = "sa";
        public string Password { get; } = "Stand1n!";
        public string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "sqlstandin-" + Guid.NewGuid().ToString("N"));

        /// <summary>The repository's folder, above the tests' output.</summary>
        internal static readonly string Root = FindRoot();

        static string FindRoot()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs", "SqlServer")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            return root;
        }

        /// <summary>A create that makes the database from a seed script of tests/Data.</summary>
        protected static string Seed(string database, string file) => database + "=" + Path.Combine(Root, "tests", "Data", file);

        public SqlServerStandInFixture() : this(null) { }

        protected SqlServerStandInFixture(string edition, params string[] creates)
        {
            string exe = Directory.GetFiles(Path.Combine(Root, "stubs", "SqlServer", "bin"), "SqlServerStandIn.exe", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();
            Directory.CreateDirectory(DataFolder);
            string args = $"\"{exe}\" --port 0 --data \"{DataFolder}\" --user {User} --password \"{Password}\""
                + (edition == null ? "" : $" --edition \"{edition}\"") + string.Concat(creates.Select(c => $" --create \"{c}\""));
            process = Process.Start(new ProcessStartInfo("mono", args) { UseShellExecute = false, RedirectStandardOutput = true });
            Task<string> line = process.StandardOutput.ReadLineAsync();
            if (!line.Wait(TimeSpan.FromSeconds(60)) || line.Result == null || !line.Result.StartsWith("listening on "))
            {
                Dispose();
                throw new InvalidOperationException("the SQL Server stand-in did not start: " + (line.IsCompleted ? line.Result : "no answer"));
            }
            Server = line.Result.Substring("listening on ".Length).Replace(':', ',');
        }

        public string ConnectionString(string database) => $"Data Source={Server};Initial Catalog={database};User ID={User};Password={Password}";

        /// <summary>Runs a query on the database and returns its first value; value, when given, is its @value.</summary>
        public object Scalar(string database, string sql, string value = null)
        {
            using (var connection = new SqlConnection(ConnectionString(database)))
            using (var command = new SqlCommand(sql, connection))
            {
                if (value != null) command.Parameters.AddWithValue("@value", value);
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            try { process.Kill(); process.WaitForExit(5000); } catch (InvalidOperationException) { }
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
