using System;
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

        public SqlServerStandInFixture() : this(null) { }

        protected SqlServerStandInFixture(string edition, params string[] creates)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs", "SqlServer")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            string exe = Directory.GetFiles(Path.Combine(root, "stubs", "SqlServer", "bin"), "SqlServerStandIn.exe", SearchOption.AllDirectories)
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

        public void Dispose()
        {
            try { process.Kill(); process.WaitForExit(5000); } catch (InvalidOperationException) { }
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
