// A plain test stand-in for SQL Server, not SQL Server: a TDS server on 127.0.0.1 whose engine keeps
// each database as a SQLite file in the data folder. Usage:
//   mono SqlServerStandIn.exe --port 14330 --data ./data --user sa --password Secret1
//        [--edition "Developer Edition"] [--create NAME=script.sql ...]
// --port 0 takes a free port; the line "listening on 127.0.0.1:PORT" says when it is ready.
using System;
using System.Collections.Generic;

namespace SqlServerStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            var options = new Dictionary<string, string> { { "--port", "1433" }, { "--edition", "Developer Edition" } };
            var creates = new List<string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--create")
                    creates.Add(args[i + 1]);
                else
                    options[args[i]] = args[i + 1];
            }
            if (!options.ContainsKey("--data") || !options.ContainsKey("--user") || !options.ContainsKey("--password"))
            {
                Console.Error.WriteLine("usage: SqlServerStandIn.exe --port PORT --data FOLDER --user USER --password PASSWORD [--edition EDITION] [--create NAME=SCRIPT ...]");
                return 2;
            }
            var engine = new Engine(options["--data"], options["--user"], options["--password"], options["--edition"]);
            foreach (string create in creates)
            {
                int eq = create.IndexOf('=');
                engine.CreateDatabase(create.Substring(0, eq), create.Substring(eq + 1));
            }
            var server = new TdsServer(engine, int.Parse(options["--port"]));
            server.Start();
            Console.WriteLine("listening on 127.0.0.1:" + server.Port);
            server.Serve();
            return 0;
        }
    }
}
