// A plain test stand-in for SQL Server's engine, not SQL Server: it runs the T-SQL that this project
// sends against SQLite (Mono.Data.Sqlite), one file NAME.db per database in the data folder, master
// holding the server's own data. What it cannot run comes back as a SQL Server error. See the README.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    sealed class EngineSession : ISession { public string Database { get; set; } public bool ParseOnly, NoCount; }

    sealed class Var { public SqlType Type; public object Value; }

    sealed class Arg { public string Name; public object Value; public bool Default; }

    enum Flow { Next, Return }

    /// <summary>Where a batch, procedure or sp_executesql runs: its connection, tokens and variables.</summary>
    sealed class Ctx
    {
        public Engine E;
        public EngineSession S;
        public SqliteConnection C;
        public List<Output> Out;
        public List<Tok> T;
        public string Src, Proc = "";
        public int Depth, Ret;
        public Dictionary<string, Var> V = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
        public string Db { get { return S.Database; } }
        public string Srv { get { return Db.Equals("master", StringComparison.OrdinalIgnoreCase) ? "main" : "srv"; } }
        public Var Find(string n) { V.TryGetValue(n, out Var v); return v; }
        public Var Get(string n) { return Find(n) ?? throw new SqlError(137, "Must declare the scalar variable \"" + n + "\"."); }

        public Ctx Child(string src)
        {
            if (Depth >= 32) throw new SqlError(217, "Maximum stored procedure, function, trigger, or view nesting level exceeded (limit 32).");
            return new Ctx { E = E, S = S, C = C, Out = Out, Src = src, T = TSql.Lex(src), Depth = Depth + 1, Proc = Proc };
        }

        public object Global(string name)
        {
            switch (name.ToUpperInvariant())
            {
                // @@ROWCOUNT reads one counter on the engine, so every session shares it, where
                // SQL Server keeps one per session.
                case "@@ROWCOUNT": return E.RowCount;
                case "@@SERVERNAME": return Environment.MachineName;
                // @@ERROR is always 0 here; SQL Server gives the number of the last statement's
                // error, or 0 if it succeeded.
                case "@@ERROR": return 0;
                default: throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".");
            }
        }

        public SqliteCommand Cmd(string sql, IDictionary<string, object> binds = null)
        {
            var cmd = C.CreateCommand();
            cmd.CommandText = sql;
            if (binds != null) foreach (var b in binds) cmd.Parameters.AddWithValue(b.Key, TSql.Db(b.Value));
            return cmd;
        }

        public object Scalar(string sql, params object[] args)
        {
            using (var cmd = Cmd(sql, args.Select((a, k) => new { a, k }).ToDictionary(x => "@a" + x.k, x => x.a)))
                return cmd.ExecuteScalar();
        }

        public object Value(string sql, IDictionary<string, object> binds)
        {
            using (var cmd = Cmd(sql, binds)) return cmd.ExecuteScalar();
        }

        public int NonQuery(string sql, IDictionary<string, object> binds = null)
        {
            using (var cmd = Cmd(sql, binds)) return cmd.ExecuteNonQuery();
        }

        public void Done(int? rows) { Out.Add(new StatementDone(S.NoCount ? null : rows)); }

        /// <summary>The id of a user object of this database or of a system view the stand-in has.</summary>
        public int? ObjectId(string name, string type)
        {
            if (name == null) return null;
            var toks = TSql.Lex(name);
            var parts = new List<string> { "" };
            foreach (var x in toks) if (x.O(".")) parts.Add(""); else parts[parts.Count - 1] += x.T;
            string obj = parts[parts.Count - 1], schema = parts.Count > 1 ? parts[parts.Count - 2] : "dbo", db = parts.Count > 2 ? parts[parts.Count - 3] : Db;
            bool sysDb = db.Equals("master", StringComparison.OrdinalIgnoreCase) || db.Equals("msdb", StringComparison.OrdinalIgnoreCase);
            if (obj.Equals("sysdatabases", StringComparison.OrdinalIgnoreCase) || Tr.SysViews.Any(v => v.Equals(schema + "." + obj, StringComparison.OrdinalIgnoreCase))
                || sysDb && (obj.Equals("backupset", StringComparison.OrdinalIgnoreCase) || obj.Equals("backupmediafamily", StringComparison.OrdinalIgnoreCase)))
                return -TSql.ObjectId(schema + "." + obj);
            // Only the current database and the dbo schema, or none, are looked up; other schemas
            // and databases give null here, though SQL Server resolves them.
            if (!db.Equals(Db, StringComparison.OrdinalIgnoreCase) || schema != "" && !schema.Equals("dbo", StringComparison.OrdinalIgnoreCase)) return null;
            var code = Scalar("SELECT type FROM temp.\"sys.objects\" WHERE name = @a0", obj) as string;
            if (code == null || type != null && !code.Equals(type.Trim(), StringComparison.OrdinalIgnoreCase)) return null;
            return TSql.ObjectId(obj);
        }
    }

    public partial class Engine : IEngine
    {
        readonly string folder, user, password, edition;
        internal int RowCount;
        internal string LoginName { get { return user; } }

        static Engine()
        {
            foreach (var f in typeof(Engine).Assembly.GetTypes().Where(x => x.IsSubclassOf(typeof(SqliteFunction)) && !x.IsAbstract))
                SqliteFunction.RegisterFunction(f);
        }

        public Engine(string dataFolder, string user, string password, string edition)
        {
            folder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(folder);
            this.user = user;
            this.password = password;
            this.edition = edition;
            using (var c = Open("master"))
            {
                new Ctx { C = c }.NonQuery(ServerTables + "DELETE FROM __databases;");
                // Database ids are renumbered at each start, master 1 and the rest from 5 in
                // file-creation order, so an id can change between runs, while SQL Server keeps
                // it.
                foreach (var f in Directory.GetFiles(folder, "*.db").OrderBy(f => Path.GetFileName(f) != "master.db").ThenBy(File.GetCreationTime))
                    Register(c, Path.GetFileNameWithoutExtension(f), File.GetCreationTime(f));
            }
        }

        static void Register(SqliteConnection c, string name, DateTime created)
        {
            new Ctx { C = c }.Scalar("INSERT OR IGNORE INTO __databases VALUES (@a0, (SELECT CASE WHEN @a0 = 'master' THEN 1 ELSE max(5, ifnull(max(dbid), 0) + 1) END FROM __databases), @a1)", name, created);
        }

        string DbPath(string name) { return Path.Combine(folder, name + ".db"); }

        SqliteConnection Open(string db)
        {
            var c = new SqliteConnection("Data Source=" + DbPath(db));
            c.Open();
            using (var cmd = c.CreateCommand()) { cmd.CommandText = "PRAGMA busy_timeout = 10000;" + DbTables; cmd.ExecuteNonQuery(); }
            return c;
        }

        SqliteConnection Connect(string db)
        {
            var c = Open(db);
            bool master = db.Equals("master", StringComparison.OrdinalIgnoreCase);
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = (master ? "" : "ATTACH DATABASE " + TSql.Q(DbPath("master")) + " AS srv;") + string.Format(Views, TSql.Q(db), master ? "main" : "srv");
                cmd.ExecuteNonQuery();
            }
            return c;
        }

        /// <summary>The database's name as registered, or null.</summary>
        internal string DbName(string name)
        {
            if (string.IsNullOrEmpty(name) || !Regex.IsMatch(name, @"^[\w\-. ]+$") || name.Contains("..")) return null;
            using (var c = Open("master"))
            {
                var n = new Ctx { C = c }.Scalar("SELECT name FROM __databases WHERE name = @a0", name) as string;
                return n != null && File.Exists(DbPath(n)) ? n : null;
            }
        }

        internal void AddDatabase(string name)
        {
            if (string.IsNullOrEmpty(name) || !Regex.IsMatch(name, @"^[\w\-. ]+$") || name.Contains(".."))
                throw new SqlError(102, "Incorrect syntax near '" + name + "'.");
            Open(name).Dispose();
            using (var c = Open("master")) Register(c, name, DateTime.Now);
        }

        internal object ServerProperty(string name)
        {
            switch ((name ?? "").ToLowerInvariant())
            {
                case "edition": return edition;
                // Every edition but SQL Azure reports EngineEdition 3, SQL Server's value for
                // Enterprise-class editions; Standard's 2 and Express's 4 never come back.
                case "engineedition": return edition.Equals("SQL Azure", StringComparison.OrdinalIgnoreCase) ? 5 : 3;
                case "machinename": case "servername": return Environment.MachineName;
                // Other properties, ProductVersion among them, give null here, as only unknown
                // names do in SQL Server.
                default: return null;
            }
        }

        public ISession Login(string user, string password, string database)
        {
            lock (this)
            {
                // Only the one login given to the constructor exists; SQL Server checks the name
                // against all its logins.
                if (!string.Equals(user, this.user, StringComparison.OrdinalIgnoreCase) || password != this.password)
                    throw new LoginFailedException(18456, "Login failed for user '" + user + "'.");
                string db = string.IsNullOrEmpty(database) ? "master" : DbName(database);
                if (db == null) throw new LoginFailedException(4060, "Cannot open database \"" + database + "\" requested by the login. The login failed.");
                return new EngineSession { Database = db };
            }
        }

        public IEnumerable<Output> ExecuteBatch(ISession session, string sql, IList<Parameter> parameters)
        {
            return Run((EngineSession)session, sql ?? "", parameters, c =>
            {
                var list = new Parser(c.T, 0, c.T.Count).List(false);
                foreach (var st in list) if (Exec(c, st) == Flow.Return) break;
            });
        }

        public IEnumerable<Output> ExecuteProcedure(ISession session, string name, IList<Parameter> parameters)
        {
            return Run((EngineSession)session, "", null, c =>
                Call(c, name, (parameters ?? new Parameter[0]).Select(p => new Arg { Name = p.Name, Value = p.Value }).ToList()));
        }

        /// <summary>Creates (or overwrites) database NAME from a T-SQL script whose batches are separated
        /// by GO lines, as sqlcmd reads them; an error stops it with an exception.</summary>
        public void CreateDatabase(string name, string scriptPath)
        {
            lock (this)
            {
                if (File.Exists(DbPath(name))) File.Delete(DbPath(name));
                AddDatabase(name);
                var s = new EngineSession { Database = DbName(name) };
                foreach (var batch in Regex.Split(File.ReadAllText(scriptPath), @"^[ \t]*GO[ \t]*(?:--.*)?\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    if (string.IsNullOrWhiteSpace(batch)) continue;
                    var error = ExecuteBatch(s, batch, null).OfType<Message>().FirstOrDefault(m => m.IsError);
                    if (error != null) throw new InvalidOperationException($"{scriptPath}: Msg {error.Number}, Line {error.Line}: {error.Text}");
                }
            }
        }

        IEnumerable<Output> Run(EngineSession s, string sql, IList<Parameter> parameters, Action<Ctx> body)
        {
            var outs = new List<Output>();
            // One lock on the engine covers every batch and procedure call, so sessions run one at
            // a time, unlike SQL Server.
            lock (this)
            {
                var c = new Ctx { E = this, S = s, Out = outs, Src = sql };
                try
                {
                    // Each call opens its own SQLite connection and closes it at the end, so a
                    // transaction left open at the end of a batch is rolled back, where SQL Server
                    // keeps it open on the session.
                    c.C = Connect(s.Database);
                    c.T = TSql.Lex(sql);
                    foreach (var p in parameters ?? new Parameter[0]) c.V[p.Name] = new Var { Type = p.Type, Value = p.Value ?? DBNull.Value };
                    body(c);
                }
                catch (Exception x)
                {
                    // Any error ends the whole batch here; for many errors, such as a duplicate
                    // key or a NULL in a NOT NULL column, SQL Server ends only the statement and
                    // goes on.
                    var e = x as SqlError ?? (x is SqliteException q ? Map(q) : new SqlError(50000, x.Message));
                    outs.Add(new Message { Number = e.Number, Class = e.Class, Text = e.Message, Line = Math.Max(1, e.Line), Procedure = e.Proc ?? "" });
                }
                finally
                {
                    if (c.C != null) c.C.Dispose();
                }
            }
            return outs;
        }

        internal static SqlError Map(SqliteException x)
        {
            string m = x.Message.Substring(x.Message.IndexOf('\n') + 1).Trim();
            Func<string, string> after = p => m.Substring(m.IndexOf(p, StringComparison.Ordinal) + p.Length).Trim();
            Match near = Regex.Match(m, "near \"(.*)\": syntax error");
            if (near.Success) return new SqlError(102, "Incorrect syntax near '" + near.Groups[1].Value + "'.");
            if (m.Contains("incomplete input")) return new SqlError(102, "Incorrect syntax near the end of the statement.");
            if (m.StartsWith("no such table:")) return new SqlError(208, "Invalid object name '" + after("no such table:").Replace("main.", "") + "'.");
            if (m.StartsWith("no such column:")) return new SqlError(207, "Invalid column name '" + after(":").Split('.').Last() + "'.");
            if (m.Contains("has no column named")) return new SqlError(207, "Invalid column name '" + after("has no column named") + "'.");
            if (m.StartsWith("no such function:")) return new SqlError(195, "'" + after(":") + "' is not a recognized built-in function name.");
            // This always says UNIQUE KEY and quotes SQLite's column list, while SQL Server says
            // PRIMARY KEY for a primary key and names the constraint and the duplicate value.
            if (m.StartsWith("UNIQUE constraint failed:")) return new SqlError(2627, "Violation of UNIQUE KEY constraint. Cannot insert duplicate key in object 'dbo." + after(":").Split('.')[0] + "'. (" + after(":") + ")");
            if (m.StartsWith("NOT NULL constraint failed:"))
            {
                var p = after(":").Split('.');
                return new SqlError(515, "Cannot insert the value NULL into column '" + p.Last() + "', table '" + p[0] + "'; column does not allow nulls. INSERT fails.");
            }
            if (m.Contains("already exists")) return new SqlError(2714, "There is already an object named '" + Regex.Match(m, @"\S+ (\S+) already exists").Groups[1].Value.Trim('"') + "' in the database.");
            if (m.StartsWith("duplicate column name:")) return new SqlError(2705, "Column names in each table must be unique. Column name '" + after(":") + "' is specified more than once.");
            if (m.Contains("FOREIGN KEY constraint failed") || m.Contains("CHECK constraint failed")) return new SqlError(547, "The statement conflicted with a constraint. (" + m + ")");
            if (m.Contains("no transaction is active")) return new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            return new SqlError(50000, m);
        }

        internal Flow Exec(Ctx c, St st)
        {
            switch (st.K)
            {
                case 'B':
                    foreach (var x in st.Body) { var f = Exec(c, x); if (f != Flow.Next) return f; }
                    return Flow.Next;
                case 'I':
                    if (c.S.ParseOnly) { Check(c, st.S, st.E, true); Exec(c, st.A); if (st.B != null) Exec(c, st.B); return Flow.Next; }
                    return Cond(c, st.S, st.E) ? Exec(c, st.A) : st.B != null ? Exec(c, st.B) : Flow.Next;
                case 'M': return Guard(c, st.S, () => { Module(c, st.S, st.E); return Flow.Next; });
                default:
                    int before = c.Out.Count;
                    var flow = Guard(c, st.S, () => Leaf(c, st.S, st.E));
                    if (c.Depth == 0 && !c.S.ParseOnly && !c.Out.Skip(before).OfType<StatementDone>().Any()) c.Done(null);
                    return flow;
            }
        }

        static Flow Guard(Ctx c, int s, Func<Flow> run)
        {
            try { return run(); }
            catch (SqliteException x) { var e = Map(x); e.Line = c.T[s].Line; e.Proc = c.Proc; throw e; }
            catch (SqlError e) { if (e.Line == 0) e.Line = c.T[s].Line; if (e.Proc == null) e.Proc = c.Proc; throw; }
        }

        /// <summary>Under SET PARSEONLY ON: SQLite compiles the translated statement without running it;
        /// only a syntax error counts.</summary>
        void Check(Ctx c, int s, int e, bool condition)
        {
            try
            {
                var tr = new Tr(c, c.T);
                string sql = condition ? "SELECT CASE WHEN " + tr.Run(s, e) + " THEN 1 END"
                    : c.T[s].W("CREATE") && c.T[s + 1].W("TABLE") ? tr.CreateTable(s, e, new List<string>()) : tr.Run(s, e);
                using (var cmd = c.Cmd("EXPLAIN " + sql, tr.Binds)) cmd.ExecuteNonQuery();
            }
            catch (SqliteException x) { var m = Map(x); if (m.Number == 102) throw m; }
            catch (SqlError x) { if (x.Number == 102 || x.Number == 156 || x.Number == 105) throw; }
        }

        object Eval(Ctx c, int s, int e)
        {
            var tr = new Tr(c, c.T);
            return c.Value("SELECT " + tr.Run(s, e), tr.Binds);
        }

        bool Cond(Ctx c, int s, int e)
        {
            var tr = new Tr(c, c.T);
            return Convert.ToInt64(c.Value("SELECT CASE WHEN " + tr.Run(s, e) + " THEN 1 ELSE 0 END", tr.Binds)) == 1;
        }

        Flow Leaf(Ctx c, int s, int e)
        {
            var t = c.T;
            string k = t[s].T.ToUpperInvariant();
            if (c.S.ParseOnly)
            {
                if (k == "SET") Set(c, s, e);
                else if (k == "SELECT" || k == "INSERT" || k == "UPDATE" || k == "DELETE" || k == "WITH" || k == "CREATE") Check(c, s, e, false);
                else if (k == "EXEC" || k == "EXECUTE" || !TSql.Starts.Contains(k))
                    try { ExecStatement(c, k == "EXEC" || k == "EXECUTE" ? s + 1 : s, e); } catch (SqlError x) when (x.Number != 102 && x.Number != 156) { }
                return Flow.Next;
            }
            switch (k)
            {
                case "SELECT": case "WITH": Select(c, s, e); break;
                case "INSERT": case "UPDATE": case "DELETE": case "MERGE":
                    {
                        var tr = new Tr(c, t);
                        string sql = k == "INSERT" && !t[s + 1].W("INTO") ? "INSERT INTO" + tr.Run(s + 1, e)
                            : k == "DELETE" && !t[s + 1].W("FROM") ? "DELETE FROM" + tr.Run(s + 1, e) : tr.Run(s, e);
                        int n = c.NonQuery(sql, tr.Binds);
                        RowCount = n;
                        c.Done(n);
                        break;
                    }
                case "TRUNCATE":
                    if (!t[s + 1].W("TABLE")) throw SqlError.Near(t[s + 1]);
                    c.NonQuery("DELETE FROM " + new Tr(c, t).Run(s + 2, e));
                    c.Done(null);
                    break;
                case "PRINT":
                    c.Out.Add(new Message { Text = Fn.S(Eval(c, s + 1, e)) ?? "", Line = t[s].Line, Procedure = c.Proc });
                    break;
                case "SET": Set(c, s, e); break;
                case "DECLARE": Declare(c, s, e); break;
                case "RETURN":
                    if (s + 1 < e) c.Ret = Convert.ToInt32(Eval(c, s + 1, e));
                    return Flow.Return;
                case "EXEC": case "EXECUTE": ExecStatement(c, s + 1, e); break;
                case "CREATE": Create(c, s, e); break;
                case "ALTER": AlterTable(c, s, e); break;
                case "DROP": Drop(c, s, e); break;
                case "BACKUP": Backup(c, s, e); break;
                // Only BEGIN is sent to SQLite, so a transaction name is ignored and a second
                // BEGIN TRANSACTION fails, where SQL Server nests it and raises @@TRANCOUNT.
                case "BEGIN": c.NonQuery("BEGIN"); break;
                case "COMMIT": case "ROLLBACK": c.NonQuery(k); break;
                default:
                    // Any other word is run as a procedure call wherever the statement stands; SQL
                    // Server lets EXEC be left out only for the first statement of a batch.
                    if (t[s].K != TK.Word || TSql.Starts.Contains(t[s].T)) throw SqlError.Near(t[s]);
                    ExecStatement(c, s, e);
                    break;
            }
            return Flow.Next;
        }

        void Select(Ctx c, int s, int e)
        {
            var t = c.T;
            int j = s + 1;
            if (t[s].W("SELECT") && j < e && t[j].K == TK.Var && j + 1 < e && t[j + 1].O("="))
            {
                int from = j, d = 0;
                for (; from < e && !(d == 0 && (t[from].W("FROM") || t[from].W("WHERE") || t[from].W("ORDER"))); from++) d += t[from].O("(") ? 1 : t[from].O(")") ? -1 : 0;
                var tr = new Tr(c, t);
                var items = TSql.Split(t, j, from);
                if (items.Any(r => t[r[0]].K != TK.Var || !t[r[0] + 1].O("="))) throw new SqlError(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
                string sql = "SELECT " + string.Join(", ", items.Select(r => tr.Run(r[0] + 2, r[1]))) + tr.Run(from, e);
                int rows = 0;
                using (var cmd = c.Cmd(sql, tr.Binds))
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        rows++;
                        for (int i = 0; i < items.Count; i++) { var v = c.Get(t[items[i][0]].T); v.Value = TSql.Conv(Raw(r, i), v.Type); }
                    }
                RowCount = rows;
                c.Done(rows);
                return;
            }
            var q = new Tr(c, t);
            Query(c, q.Run(s, e), q.Binds);
        }

        static object Raw(SqliteDataReader r, int i)
        {
            try { return r.GetValue(i); }
            catch (Exception x) when (x is FormatException || x is InvalidCastException || x is OverflowException) { return r.GetString(i); }
        }

        /// <summary>Runs a query and sends its rows; a column's SQL Server type comes from its declared
        /// type, or else from the values it holds (so a COUNT(*) is an int).</summary>
        internal void Query(Ctx c, string sql, IDictionary<string, object> binds)
        {
            var rs = new ResultSet();
            using (var cmd = c.Cmd(sql, binds))
            using (var r = cmd.ExecuteReader())
            {
                int n = r.FieldCount;
                var raw = new List<object[]>();
                while (r.Read())
                {
                    var row = new object[n];
                    for (int i = 0; i < n; i++) row[i] = Raw(r, i);
                    raw.Add(row);
                }
                for (int i = 0; i < n; i++)
                {
                    var vals = raw.Select(x => x[i]).Where(v => !(v is DBNull)).ToList();
                    // The type comes from SQLite's declared type or the values returned, not from
                    // the expressions as in SQL Server, so a computed column with no non-null
                    // value is int.
                    var type = TSql.MapType(r.GetDataTypeName(i)) ?? (vals.Count == 0 ? SqlType.Int : vals.Any(v => v is string) ? SqlType.NVarChar
                        : vals.Any(v => v is byte[]) ? SqlType.VarBinary : vals.Any(v => v is double) ? SqlType.Float : vals.All(v => v is bool) ? SqlType.Bit
                        : vals.All(v => v is DateTime) ? SqlType.DateTime : vals.Any(v => Convert.ToInt64(v) > int.MaxValue || Convert.ToInt64(v) < int.MinValue) ? SqlType.BigInt : SqlType.Int);
                    string name = r.GetName(i);
                    // Names that hold parentheses, quotes, *, +, / or commas, or are numbers or
                    // blank, go out empty; this covers unnamed expressions but also blanks an
                    // alias such as [a+b], which SQL Server keeps.
                    rs.Columns.Add(new Column(Regex.IsMatch(name, @"[()'*+/,]|^[-\d.]+$|^\s*$") ? "" : name, type));
                }
                foreach (var row in raw) rs.Rows.Add(row.Select((v, i) => TSql.Conv(v, rs.Columns[i].Type)).ToArray());
            }
            c.Out.Add(rs);
            RowCount = rs.Rows.Count;
            c.Done(rs.Rows.Count);
        }

        void Set(Ctx c, int s, int e)
        {
            var t = c.T;
            if (s + 1 >= e) throw SqlError.Near(null);
            var x = t[s + 1];
            if (x.K == TK.Var)
            {
                var v = c.Get(x.T);
                // Only =, += and -= are taken; SQL Server's *=, /=, %=, &=, |= and ^= give a
                // syntax error here.
                if (s + 2 >= e || !(t[s + 2].O("=") || t[s + 2].O("+=") || t[s + 2].O("-="))) throw SqlError.Near(s + 2 < e ? t[s + 2] : null);
                if (c.S.ParseOnly) return;
                object val = Eval(c, s + 3, e);
                if (t[s + 2].O("+=")) val = v.Type == SqlType.NVarChar ? (object)(Fn.S(v.Value) + Fn.S(val)) : Convert.ToDouble(v.Value) + Convert.ToDouble(val);
                if (t[s + 2].O("-=")) val = Convert.ToDouble(v.Value) - Convert.ToDouble(val);
                v.Value = TSql.Conv(val, v.Type);
                return;
            }
            string opt = x.T.ToUpperInvariant();
            bool on = t[e - 1].W("ON");
            switch (opt)
            {
                case "PARSEONLY": c.S.ParseOnly = on; break;
                case "NOCOUNT": c.S.NoCount = on; break;
                // These options are accepted and ignored, so XACT_ABORT, IMPLICIT_TRANSACTIONS,
                // IDENTITY_INSERT, LOCK_TIMEOUT and the rest change nothing, unlike SQL Server.
                case "ANSI_NULLS": case "QUOTED_IDENTIFIER": case "ANSI_PADDING": case "ANSI_WARNINGS": case "ARITHABORT": case "CONCAT_NULL_YIELDS_NULL":
                case "NUMERIC_ROUNDABORT": case "XACT_ABORT": case "ANSI_NULL_DFLT_ON": case "IMPLICIT_TRANSACTIONS": case "DEADLOCK_PRIORITY":
                case "LOCK_TIMEOUT": case "TRANSACTION": case "IDENTITY_INSERT": case "STATISTICS": case "TEXTSIZE": case "DATEFORMAT": case "LANGUAGE": case "DATEFIRST":
                    break;
                default: throw new SqlError(195, "'" + x.T + "' is not a recognized SET option.");
            }
        }

        void Declare(Ctx c, int s, int e)
        {
            var t = c.T;
            foreach (var r in TSql.Split(t, s + 1, e))
            {
                if (t[r[0]].K != TK.Var) throw SqlError.Near(t[r[0]]);
                int j = r[0] + 1;
                if (j < r[1] && t[j].W("AS")) j++;
                // Table and cursor variables, which SQL Server allows, give a syntax error here.
                if (j < r[1] && (t[j].W("TABLE") || t[j].W("CURSOR"))) throw SqlError.Near(t[j]);
                string type = new Tr(c, t).TypeText(ref j, r[1]);
                if (c.Find(t[r[0]].T) != null) throw new SqlError(134, "The variable name '" + t[r[0]].T + "' has already been declared. Variable names must be unique within a query batch or stored procedure.");
                // A type name that MapType does not map gives an nvarchar variable, where SQL
                // Server rejects a type it does not know.
                var v = new Var { Type = TSql.MapType(type) ?? SqlType.NVarChar, Value = DBNull.Value };
                if (j < r[1] && t[j].O("=")) v.Value = TSql.Conv(Eval(c, j + 1, r[1]), v.Type);
                else if (j < r[1]) throw SqlError.Near(t[j]);
                c.V[t[r[0]].T] = v;
            }
        }

        /// <summary>EXEC: a procedure with arguments, EXEC (string) or EXEC @status = procedure.</summary>
        void ExecStatement(Ctx c, int s, int e)
        {
            var t = c.T;
            if (s >= e) throw SqlError.Near(null);
            if (t[s].O("("))
            {
                int m = TSql.Match(t, s, e);
                RunNested(c, Fn.S(Eval(c, s + 1, m)) ?? "", new Dictionary<string, Var>());
                return;
            }
            string status = null;
            if (t[s].K == TK.Var && s + 1 < e && t[s + 1].O("=")) { status = t[s].T; s += 2; }
            if (s >= e || !t[s].Ident) throw SqlError.Near(s < e ? t[s] : null);
            var tr = new Tr(c, t);
            var name = tr.Chain(s, e, out int last);
            var args = new List<Arg>();
            foreach (var r in TSql.Split(t, last + 1, e))
            {
                var a = new Arg();
                int j = r[0], end = r[1];
                if (t[j].K == TK.Var && j + 1 < end && t[j + 1].O("=")) { a.Name = t[j].T; j += 2; }
                if (end - 1 > j && (t[end - 1].W("OUTPUT") || t[end - 1].W("OUT"))) end--;
                if (j >= end) throw SqlError.Near(j < t.Count ? t[j] : null);
                var x = t[j];
                if (end - j == 1 && x.W("DEFAULT")) a.Default = true;
                else if (end - j == 1 && x.W("NULL")) a.Value = DBNull.Value;
                else if (end - j == 1 && x.K == TK.Word) a.Value = x.T;
                else if (end - j == 1 && x.K == TK.Hex) a.Value = Enumerable.Range(0, x.T.Length / 2).Select(i => Convert.ToByte(x.T.Substring(x.T.Length % 2 + 2 * i, 2), 16)).ToArray();
                else if (end - j == 1 && x.K == TK.Var) a.Value = x.T.StartsWith("@@") ? c.Global(x.T) : c.Get(x.T).Value;
                else if (end - j == 1 && (x.K == TK.Str || x.K == TK.Num) || end - j == 2 && x.O("-") && t[j + 1].K == TK.Num) a.Value = Eval(c, j, end);
                else throw SqlError.Near(x);
                args.Add(a);
            }
            if (c.S.ParseOnly) return;
            int ret = Call(c, string.Join(".", name), args);
            if (status != null) { var v = c.Get(status); v.Value = TSql.Conv(ret, v.Type); }
        }

        internal void RunNested(Ctx c, string sql, Dictionary<string, Var> vars)
        {
            var n = c.Child(sql);
            n.V = vars;
            foreach (var st in new Parser(n.T, 0, n.T.Count).List(false)) if (Exec(n, st) == Flow.Return) break;
        }

        /// <summary>Runs a system procedure or a procedure of the database; sends and returns its status.</summary>
        internal int Call(Ctx c, string name, List<Arg> args)
        {
            string bare = name.Substring(name.LastIndexOf('.') + 1).Trim('[', ']', '"');
            int status;
            if (!SystemProcedure(c, bare, args, out status))
            {
                string def = c.Scalar("SELECT definition FROM main.__modules WHERE name = @a0 AND type = 'P'", bare) as string;
                if (def == null) throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
                status = RunProcedure(c, bare, def, args);
            }
            if (c.Depth == 0) c.Out.Add(new ReturnStatus(status));
            return status;
        }

        sealed class Header
        {
            public string Name, Type;
            public int Body;
            public List<Tuple<string, string, int[]>> Params = new List<Tuple<string, string, int[]>>();
        }

        /// <summary>Reads CREATE/ALTER PROCEDURE|FUNCTION|VIEW name, its parameters and where its body starts.</summary>
        static Header ReadHeader(Ctx c, List<Tok> t, int s, int e)
        {
            int j = s + 1;
            if (t[j].W("OR")) j += 2;
            string kind = t[j].T.ToUpperInvariant();
            var tr = new Tr(c, t);
            var h = new Header { Type = kind == "VIEW" ? "V" : kind == "FUNCTION" ? "FN" : kind == "TRIGGER" ? "TR" : "P" };
            // CREATE TRIGGER gives a syntax error here, though SQL Server supports triggers.
            if (h.Type == "TR") throw SqlError.Near(t[j]);
            if (++j >= e || !t[j].Ident) throw SqlError.Near(j < e ? t[j] : null);
            var parts = tr.Chain(j, e, out j);
            h.Name = parts[parts.Count - 1];
            j++;
            bool paren = j < e && t[j].O("(") && h.Type != "V";
            if (paren) j++;
            while (j < e && t[j].K == TK.Var)
            {
                string pn = t[j++].T;
                if (j < e && t[j].W("AS")) j++;
                string type = tr.TypeText(ref j, e);
                if (j < e && t[j].W("VARYING")) j++;
                int[] def = null;
                if (j < e && t[j].O("=")) { int k = ++j; if (j < e && t[j].O("-")) j++; j++; def = new[] { k, j }; }
                while (j < e && (t[j].W("OUT") || t[j].W("OUTPUT") || t[j].W("READONLY"))) j++;
                h.Params.Add(Tuple.Create(pn, type, def));
                if (j < e && t[j].O(",")) j++;
            }
            if (paren) { if (j >= e || !t[j].O(")")) throw SqlError.Near(j < e ? t[j] : null); j++; }
            if (h.Type == "V" && j < e && t[j].O("(")) j = TSql.Match(t, j, e) + 1;
            if (h.Type == "FN" && j < e && t[j].W("RETURNS"))
            {
                j++;
                if (j < e && t[j].W("TABLE")) { h.Type = "IF"; j++; }
                else if (j < e && t[j].K == TK.Var) { h.Type = "TF"; j += 2; if (j < e && t[j].O("(")) j = TSql.Match(t, j, e) + 1; }
                else tr.TypeText(ref j, e);
            }
            else if (h.Type == "FN") throw SqlError.Near(j < e ? t[j] : null);
            if (j < e && t[j].W("WITH")) for (j++; j < e && !t[j].W("AS"); j++) { }
            if (j + 1 < e && t[j].W("FOR") && t[j + 1].W("REPLICATION")) j += 2;
            if (j >= e || !t[j].W("AS")) throw SqlError.Near(j < e ? t[j] : null);
            h.Body = j + 1;
            if (h.Body >= e) throw SqlError.Near(null);
            return h;
        }

        /// <summary>CREATE/ALTER PROCEDURE or FUNCTION: kept as text in __modules after its body parses;
        /// CREATE/ALTER VIEW: a SQLite view.</summary>
        void Module(Ctx c, int s, int e)
        {
            var t = c.T;
            bool create = t[s].W("CREATE"), orAlter = create && t[s + 1].W("OR");
            var h = ReadHeader(c, t, s, e);
            if (h.Type == "V")
            {
                var sel = new Tr(c, t).Run(h.Body, e);
                if (c.S.ParseOnly) { Check(c, h.Body, e, false); return; }
                bool viewExists = c.Scalar("SELECT 1 FROM main.sqlite_master WHERE type = 'view' AND name = @a0 COLLATE NOCASE", h.Name) != null;
                if (!create && !viewExists) throw new SqlError(208, "Invalid object name '" + h.Name + "'.");
                if (viewExists && (orAlter || !create)) c.NonQuery("DROP VIEW " + TSql.QI(h.Name));
                c.NonQuery("CREATE VIEW " + TSql.QI(h.Name) + " AS" + sel);
                c.Done(null);
                return;
            }
            new Parser(t, h.Body, e).List(false);
            if (c.S.ParseOnly) return;
            var old = c.Scalar("SELECT type FROM temp.\"sys.objects\" WHERE name = @a0", h.Name) as string;
            if (create && !orAlter && old != null) throw new SqlError(2714, "There is already an object named '" + h.Name + "' in the database.");
            if (!create && old == null) throw new SqlError(208, "Invalid object name '" + h.Name + "'.");
            if (old != null && (old == "P") != (h.Type == "P") || old == "U" || old == "V")
                throw new SqlError(2010, "Cannot perform alter on '" + h.Name + "' because it is an incompatible object type.");
            int from = t[s + 1].W("OR") ? t[s + 3].P : t[s + 1].P;
            string def = "CREATE " + c.Src.Substring(from, t[e - 1].E - from);
            c.NonQuery("INSERT INTO main.__modules VALUES (@n, @t, @d, @now, @now) ON CONFLICT(name) DO UPDATE SET type = @t, definition = @d, modified = @now",
                new Dictionary<string, object> { { "@n", h.Name }, { "@t", h.Type }, { "@d", def }, { "@now", DateTime.Now } });
            c.Done(null);
        }

        int RunProcedure(Ctx c, string name, string def, List<Arg> args)
        {
            var n = c.Child(def);
            n.Proc = name;
            var h = ReadHeader(n, n.T, 0, n.T.Count);
            var used = new bool[args.Count];
            for (int k = 0; k < h.Params.Count; k++)
            {
                var p = h.Params[k];
                int ai = args.FindIndex(a => a.Name != null && a.Name.Equals(p.Item1, StringComparison.OrdinalIgnoreCase));
                if (ai < 0 && k < args.Count && args[k].Name == null) ai = k;
                object value;
                if (ai >= 0 && !args[ai].Default) value = args[ai].Value;
                else if (p.Item3 != null) value = Eval(n, p.Item3[0], p.Item3[1]);
                else throw new SqlError(201, "Procedure or function '" + name + "' expects parameter '" + p.Item1 + "', which was not supplied.") { Proc = name };
                if (ai >= 0) used[ai] = true;
                var type = TSql.MapType(p.Item2) ?? SqlType.NVarChar;
                n.V[p.Item1] = new Var { Type = type, Value = TSql.Conv(value, type) };
            }
            int extra = Array.IndexOf(used, false);
            if (extra >= 0)
                throw args[extra].Name != null ? new SqlError(8145, args[extra].Name + " is not a parameter for procedure " + name + ".") { Proc = name }
                    : new SqlError(8144, "Procedure or function " + name + " has too many arguments specified.") { Proc = name };
            foreach (var st in new Parser(n.T, h.Body, n.T.Count).List(false)) if (Exec(n, st) == Flow.Return) break;
            return n.Ret;
        }

        void Create(Ctx c, int s, int e)
        {
            var t = c.T;
            int j = s + 1;
            while (j < e && (t[j].W("UNIQUE") || t[j].W("CLUSTERED") || t[j].W("NONCLUSTERED"))) j++;
            if (j >= e) throw SqlError.Near(null);
            if (t[j].W("TABLE") && j == s + 1)
            {
                var post = new List<string>();
                c.NonQuery(new Tr(c, t).CreateTable(s, e, post));
                foreach (var p in post) c.NonQuery(p);
            }
            else if (t[j].W("INDEX"))
            {
                var tr = new Tr(c, t);
                string sql = tr.Run(s, e);
                try { c.NonQuery(sql, tr.Binds); }
                catch (SqliteException x) when (x.Message.Contains("already exists"))
                {
                    // SQLite index names are unique in the whole database, so reusing an index
                    // name on another table fails here, while SQL Server allows it.
                    throw new SqlError(1913, "The operation failed because an index or statistics with name '" + t[j + 1].T + "' already exists.");
                }
            }
            else throw SqlError.Near(t[j]);
            c.Done(null);
        }

        void Drop(Ctx c, int s, int e)
        {
            var t = c.T;
            int j = s + 1;
            string kind = t[j].T.ToUpperInvariant();
            bool ifExists = j + 2 < e && t[j + 1].W("IF") && t[j + 2].W("EXISTS");
            if (ifExists) j += 2;
            var tr = new Tr(c, t);
            foreach (var r in TSql.Split(t, j + 1, e))
            {
                var parts = tr.Chain(r[0], r[1], out int last);
                string name = parts[parts.Count - 1], sql;
                string what = kind == "PROC" || kind == "PROCEDURE" ? "procedure" : kind.ToLowerInvariant();
                bool exists;
                switch (kind)
                {
                    case "TABLE": case "VIEW":
                        exists = c.Scalar("SELECT 1 FROM main.sqlite_master WHERE type = @a0 AND name = @a1 COLLATE NOCASE", what, name) != null;
                        sql = "DROP " + kind + " " + TSql.QI(name);
                        break;
                    case "INDEX":
                        if (last + 1 < r[1] && t[last + 1].W("ON")) name = t[last].T;
                        exists = c.Scalar("SELECT 1 FROM main.sqlite_master WHERE type = 'index' AND name = @a0 COLLATE NOCASE", name) != null;
                        sql = "DROP INDEX " + TSql.QI(name);
                        break;
                    case "PROC": case "PROCEDURE": case "FUNCTION":
                        exists = c.Scalar("SELECT 1 FROM main.__modules WHERE name = @a0 AND (type = 'P') = @a1", name, kind != "FUNCTION") != null;
                        sql = "DELETE FROM main.__modules WHERE name = " + TSql.Q(name);
                        break;
                    // Only TABLE, VIEW, INDEX, PROC, PROCEDURE and FUNCTION can be dropped; DROP
                    // SCHEMA, TYPE, TRIGGER and the rest give a syntax error here.
                    default: throw SqlError.Near(t[s + 1]);
                }
                if (!exists && ifExists) continue;
                if (!exists) throw new SqlError(3701, "Cannot drop the " + what + " '" + name + "', because it does not exist or you do not have permission.");
                c.NonQuery(sql);
            }
            c.Done(null);
        }

        const string ServerTables = @"
CREATE TABLE IF NOT EXISTS __databases(name nvarchar(128) COLLATE NOCASE PRIMARY KEY, dbid smallint, crdate datetime);
CREATE TABLE IF NOT EXISTS __backupset(backup_set_id integer PRIMARY KEY, media_set_id int, name nvarchar(128), description nvarchar(255),
  database_name nvarchar(128) COLLATE NOCASE, type char(1), backup_size numeric(20,0), backup_start_date datetime, backup_finish_date datetime);
CREATE TABLE IF NOT EXISTS __backupmediafamily(media_set_id int, family_sequence_number tinyint, physical_device_name nvarchar(260));";

        const string DbTables = @"
CREATE TABLE IF NOT EXISTS __modules(name nvarchar(128) COLLATE NOCASE PRIMARY KEY, type char(2), definition nvarchar(-1), created datetime, modified datetime);
CREATE TABLE IF NOT EXISTS __extprops(class tinyint, class_desc nvarchar(60), major_id int, minor_id int, name nvarchar(128) COLLATE NOCASE, value sql_variant);
CREATE TABLE IF NOT EXISTS __mergepublications(pubid integer PRIMARY KEY, name nvarchar(128) COLLATE NOCASE, description nvarchar(255), status tinyint,
  snapshot_ready tinyint, alt_snapshot_folder nvarchar(255));
CREATE TABLE IF NOT EXISTS __mergearticles(id integer PRIMARY KEY, publication nvarchar(128) COLLATE NOCASE, name nvarchar(128) COLLATE NOCASE,
  source_owner nvarchar(128), source_object nvarchar(128), description nvarchar(255), status tinyint, type smallint, pre_creation_command tinyint,
  schema_option binary(8), subset_filterclause nvarchar(1000), column_tracking int, destination_owner nvarchar(128), verify_resolver_signature int,
  processing_order int, upload_options tinyint, identityrangemangementoption int);
CREATE TABLE IF NOT EXISTS __mergefilters(join_filterid integer PRIMARY KEY, publication nvarchar(128) COLLATE NOCASE, article nvarchar(128),
  filtername nvarchar(128), join_articlename nvarchar(128), join_filterclause nvarchar(1000), join_unique_key int, filter_type tinyint);";
    }
}
