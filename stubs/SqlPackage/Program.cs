// A plain stand-in for the sqlpackage command-line tool, which no registry serves. It does
// /Action:Publish only, with the arguments that SqlPackageSchemaApplier.BuildArguments writes:
// /SourceFile (a .dacpac), /TargetConnectionString, /p:Name=Value properties and /DiagnosticsFile.
// It reads the tables, columns and procedures of the package's model.xml (DacModel.cs) and applies
// the differences to the target through System.Data.SqlClient. See the README.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;

namespace SqlPackageStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            StreamWriter diagnostics = null;
            try
            {
                string action = null, sourceFile = null, target = null, diagnosticsFile = null;
                var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var arg in args)
                {
                    int colon = arg.IndexOf(':');
                    if (!arg.StartsWith("/") || colon < 0) throw new ArgumentException("Unrecognized argument: " + arg);
                    string value = arg.Substring(colon + 1);
                    // Only full argument names match; sqlpackage also accepts short forms such as
                    // /a:, /sf: and /tcs:, which fail here.
                    switch (arg.Substring(1, colon - 1).ToLowerInvariant())
                    {
                        case "action": action = value; break;
                        case "sourcefile": sourceFile = value; break;
                        case "targetconnectionstring": target = value; break;
                        case "diagnosticsfile": diagnosticsFile = value; break;
                        case "p":
                            int equals = value.IndexOf('=');
                            if (equals <= 0) throw new ArgumentException("Invalid property: " + arg);
                            properties[value.Substring(0, equals)] = value.Substring(equals + 1);
                            break;
                        default: throw new ArgumentException("Unrecognized argument: " + arg);
                    }
                }
                // sqlpackage also runs Extract, Export, Import and Script; here every action but
                // Publish fails.
                if (!"Publish".Equals(action, StringComparison.OrdinalIgnoreCase)) throw new ArgumentException("Only /Action:Publish is supported.");
                if (string.IsNullOrEmpty(sourceFile) || string.IsNullOrEmpty(target)) throw new ArgumentException("/SourceFile and /TargetConnectionString are required.");
                if (!string.IsNullOrEmpty(diagnosticsFile)) diagnostics = new StreamWriter(diagnosticsFile, false);

                Action<string> report = line =>
                {
                    Console.WriteLine(line);
                    diagnostics?.WriteLine(line);
                };
                string setting;
                // Only these two /p: properties are read; any other is accepted and ignored, where
                // sqlpackage applies it.
                bool drop = properties.TryGetValue("DropObjectsNotInSource", out setting) && bool.Parse(setting);
                int timeout = properties.TryGetValue("CommandTimeout", out setting) ? int.Parse(setting) : 60;

                var model = DacModel.Load(sourceFile);
                using (var connection = new SqlConnection(target))
                {
                    connection.Open();
                    report(string.Format("Publishing to database '{0}' on server '{1}'.", connection.Database, connection.DataSource));
                    new Publisher(connection, timeout, drop, report).Publish(model);
                }
                report("Successfully published database.");
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("*** Could not deploy package.");
                Console.Error.WriteLine(ex.Message);
                diagnostics?.WriteLine("Error: " + ex);
                return 1;
            }
            finally
            {
                diagnostics?.Dispose();
            }
        }
    }
}
