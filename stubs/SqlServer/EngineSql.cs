// SQL Server stand-in, engine part: T-SQL tokens, statement splitting and the translation of T-SQL
// expressions and statements into SQLite SQL. Part of a plain test stand-in; see Engine.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    enum TK { Word, Name, Str, Num, Hex, Var, Op }

    sealed class Tok
    {
        public TK K;
        public string T;
        public int P, E, Line;
        public bool W(string w) { return K == TK.Word && string.Equals(T, w, StringComparison.OrdinalIgnoreCase); }
        public bool O(string o) { return K == TK.Op && T == o; }
        public bool Ident { get { return K == TK.Word || K == TK.Name; } }
    }

    /// <summary>A SQL Server error (or, with a class of 10 or less, a message).</summary>
    sealed class SqlError : Exception
    {
        public int Number, Line;
        public byte Class;
        public string Proc;
        public SqlError(int number, string text, byte cls = 16) : base(text) { Number = number; Class = cls; }
        public static SqlError Near(Tok t)
        {
            return new SqlError(t != null && t.K == TK.Word && TSql.Starts.Contains(t.T) ? 156 : 102,
                "Incorrect syntax near " + (t == null ? "the end of the batch" : t.K == TK.Word && TSql.Starts.Contains(t.T) ? "the keyword '" + t.T + "'" : "'" + t.T + "'") + ".");
        }
    }

    /// <summary>A statement: 'S' simple, 'B' BEGIN...END, 'I' IF, 'M' CREATE/ALTER of a module.</summary>
    sealed class St
    {
        public char K;
        public int S, E;
        public St A, B;
        public List<St> Body;
    }

    static class TSql
    {
        internal static readonly HashSet<string> Starts = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "SELECT", "INSERT", "UPDATE", "DELETE", "MERGE", "CREATE", "ALTER", "DROP", "EXEC", "EXECUTE", "PRINT", "SET", "IF", "ELSE",
            "BEGIN", "END", "DECLARE", "RETURN", "BACKUP", "TRUNCATE", "WHILE", "COMMIT", "ROLLBACK", "USE", "RAISERROR", "THROW",
            "BREAK", "CONTINUE", "WITH", "GRANT", "DENY", "REVOKE" };
        static readonly string[] Ops2 = { "<>", "<=", ">=", "!=", "!<", "!>", "+=", "-=" };
        public static readonly CultureInfo CI = CultureInfo.InvariantCulture;

        public static List<Tok> Lex(string s)
        {
            var r = new List<Tok>();
            int i = 0, line = 1, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                if (c == '\n') { line++; i++; continue; }
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < n && s[i + 1] == '*')
                {
                    int d = 0;
                    while (i < n)
                    {
                        if (s[i] == '/' && i + 1 < n && s[i + 1] == '*') { d++; i += 2; }
                        else if (s[i] == '*' && i + 1 < n && s[i + 1] == '/') { i += 2; if (--d == 0) break; }
                        else { if (s[i] == '\n') line++; i++; }
                    }
                    if (d > 0) throw new SqlError(113, "Missing end comment mark '*/'.");
                    continue;
                }
                var t = new Tok { P = i, Line = line };
                if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
                if (c == '\'' || c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : c;
                    var sb = new StringBuilder();
                    for (i++; ; )
                    {
                        if (i >= n) throw new SqlError(105, "Unclosed quotation mark after the character string '" + sb + "'.");
                        if (s[i] == close) { if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; }
                        if (s[i] == '\n') line++;
                        sb.Append(s[i++]);
                    }
                    t.K = c == '\'' ? TK.Str : TK.Name;
                    t.T = sb.ToString();
                }
                else if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
                {
                    int st = i += 2;
                    while (i < n && Uri.IsHexDigit(s[i])) i++;
                    t.K = TK.Hex;
                    t.T = s.Substring(st, i - st);
                }
                else if (char.IsDigit(c) || c == '.' && i + 1 < n && char.IsDigit(s[i + 1]))
                {
                    int st = i;
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i + 1 < n && (s[i] == 'e' || s[i] == 'E') && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
                        for (i += 2; i < n && char.IsDigit(s[i]); ) i++;
                    t.K = TK.Num;
                    t.T = s.Substring(st, i - st);
                }
                else if (c == '@' || c == '_' || c == '#' || char.IsLetter(c))
                {
                    int st = i++;
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                    t.K = c == '@' ? TK.Var : TK.Word;
                    t.T = s.Substring(st, i - st);
                }
                else
                {
                    string two = i + 1 < n ? s.Substring(i, 2) : "";
                    t.K = TK.Op;
                    t.T = Array.IndexOf(Ops2, two) >= 0 ? two : c.ToString();
                    i += t.T.Length;
                }
                t.E = i;
                r.Add(t);
            }
            return r;
        }

        public static int Match(List<Tok> t, int open, int end)
        {
            for (int d = 0, j = open; j < end; j++)
                if (t[j].O("(")) d++;
                else if (t[j].O(")") && --d == 0) return j;
            throw SqlError.Near(end > 0 ? t[end - 1] : null);
        }

        /// <summary>Splits (open, close) at the commas outside parentheses into [start, end) ranges.</summary>
        public static List<int[]> Split(List<Tok> t, int s, int e)
        {
            var r = new List<int[]>();
            int d = 0, st = s;
            for (int j = s; j < e; j++)
            {
                if (t[j].O("(")) d++;
                else if (t[j].O(")")) d--;
                else if (d == 0 && t[j].O(",")) { r.Add(new[] { st, j }); st = j + 1; }
            }
            if (e > s) r.Add(new[] { st, e });
            return r;
        }

        public static string Q(string s) { return "'" + s.Replace("'", "''") + "'"; }
        public static string QI(string s) { return "\"" + s.Replace("\"", "\"\"") + "\""; }

        /// <summary>The base name of a declared type ("nvarchar(50)" gives "nvarchar"), lower case.</summary>
        public static string BaseType(string type)
        {
            if (string.IsNullOrEmpty(type)) return "";
            type = type.Trim().Trim('"', '[', ']');
            int k = type.IndexOfAny(new[] { '(', ' ' });
            return (k < 0 ? type : type.Substring(0, k)).Trim('"', '[', ']').ToLowerInvariant();
        }

        public static SqlType? MapType(string type)
        {
            switch (BaseType(type))
            {
                case "int": case "integer": return SqlType.Int;
                case "bigint": return SqlType.BigInt;
                case "smallint": return SqlType.SmallInt;
                case "tinyint": return SqlType.TinyInt;
                case "bit": case "boolean": return SqlType.Bit;
                case "float": case "real": case "double": return SqlType.Float;
                case "decimal": case "numeric": case "money": case "smallmoney": return SqlType.Decimal;
                case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext": case "sysname": case "xml": case "sql_variant": case "time":
                    return SqlType.NVarChar;
                case "binary": case "varbinary": case "image": case "timestamp": case "rowversion": case "blob": return SqlType.VarBinary;
                case "datetime": case "smalldatetime": case "date": return SqlType.DateTime;
                case "datetime2": case "datetimeoffset": return SqlType.DateTime2;
                case "uniqueidentifier": return SqlType.UniqueIdentifier;
                default: return null;
            }
        }

        public static bool IsCharType(string type) { return MapType(type) == SqlType.NVarChar && BaseType(type) != "time"; }

        /// <summary>INFORMATION_SCHEMA facts of a declared type: name, len, prec, scale or dtprec.</summary>
        public static object TypeInfo(string type, string what)
        {
            string b = BaseType(type);
            int o = type.IndexOf('('), c = o < 0 ? -1 : type.IndexOf(')', o);
            var a = o < 0 || c < 0 ? new string[0] : type.Substring(o + 1, c - o - 1).Split(',');
            Func<int, long?> arg = k => a.Length > k && long.TryParse(a[k].Trim(), NumberStyles.Integer, CI, out long v) ? v : (long?)null;
            switch (what)
            {
                case "name": return b;
                case "len":
                    if (b == "text") return 2147483647L;
                    if (b == "ntext") return 1073741823L;
                    if (b == "sysname") return 128L;
                    return b.EndsWith("char") || b.EndsWith("binary") ? (object)(arg(0) ?? 1) : DBNull.Value;
                case "prec":
                    switch (b) { case "tinyint": return 3L; case "smallint": return 5L; case "int": return 10L; case "bigint": return 19L; case "money": return 19L; case "float": return 53L; case "real": return 24L; }
                    return b == "decimal" || b == "numeric" ? (object)(arg(0) ?? 18) : DBNull.Value;
                case "dtprec":
                    if (b == "datetime2" || b == "time" || b == "datetimeoffset") return arg(0) ?? 7;
                    return b == "datetime" ? 3L : b == "smalldatetime" || b == "date" ? (object)0L : DBNull.Value;
                default:
                    if (b.EndsWith("int")) return 0L;
                    if (b == "money") return 4L;
                    return b == "decimal" || b == "numeric" ? (object)(arg(1) ?? 0) : DBNull.Value;
            }
        }

        /// <summary>The SQLite affinity that CAST and CONVERT use for a T-SQL type.</summary>
        public static string Affinity(string type)
        {
            var m = MapType(type);
            if (m == SqlType.Float) return "REAL";
            if (m == SqlType.Decimal) return "NUMERIC";
            if (m == SqlType.VarBinary) return "BLOB";
            return m == SqlType.Int || m == SqlType.BigInt || m == SqlType.SmallInt || m == SqlType.TinyInt || m == SqlType.Bit ? "INTEGER" : "TEXT";
        }

        public static int ObjectId(string name)
        {
            // Object IDs are an FNV-1a hash of the lower-cased name, moved into a fixed positive
            // range, so the same name always gives the same ID, unlike SQL Server, which assigns
            // IDs as objects are created.
            uint h = 2166136261;
            foreach (char ch in name.ToLowerInvariant()) h = (h ^ ch) * 16777619;
            return (int)(h & 0x3FFFFFFF) + 1000;
        }

        /// <summary>A value as SQLite stores it: datetimes as ISO text, bits as 0/1, GUIDs as text.</summary>
        public static object Db(object v)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            if (v is DateTime d) return d.ToString(d.Ticks % 10000 == 0 ? "yyyy-MM-dd HH:mm:ss.fff" : "yyyy-MM-dd HH:mm:ss.fffffff", CI);
            if (v is bool b) return b ? 1L : 0L;
            if (v is Guid g) return g.ToString().ToUpperInvariant();
            // Decimals are stored as double here, so they keep only double precision, unlike SQL
            // Server's exact decimal and money values.
            if (v is decimal m) return (double)m;
            if (v is int || v is short || v is byte) return Convert.ToInt64(v, CI);
            return v;
        }

        /// <summary>A value in the CLR type that the contract gives for a SQL Server type.</summary>
        public static object Conv(object v, SqlType t)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            string s = v as string;
            try
            {
                switch (t)
                {
                    case SqlType.Int: return s != null ? int.Parse(s.Trim(), CI) : Convert.ToInt32(v, CI);
                    case SqlType.BigInt: return s != null ? long.Parse(s.Trim(), CI) : Convert.ToInt64(v, CI);
                    case SqlType.SmallInt: return s != null ? short.Parse(s.Trim(), CI) : Convert.ToInt16(v, CI);
                    case SqlType.TinyInt: return s != null ? byte.Parse(s.Trim(), CI) : Convert.ToByte(v, CI);
                    // Only '1' or 'true' give true, and any other string gives false rather than
                    // an error, unlike SQL Server, which accepts 'true', 'false' and numbers but
                    // fails with error 245 on text such as 'abc'.
                    case SqlType.Bit: return s != null ? s.Trim() == "1" || s.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToDouble(v, CI) != 0;
                    case SqlType.Float: return Convert.ToDouble(v, CI);
                    case SqlType.Decimal: return Convert.ToDecimal(v, CI);
                    case SqlType.VarBinary: return v is byte[] ? v : Encoding.Unicode.GetBytes(Convert.ToString(v, CI));
                    case SqlType.DateTime: case SqlType.DateTime2: return v is DateTime ? v : DateTime.Parse(Convert.ToString(v, CI), CI);
                    case SqlType.UniqueIdentifier: return v is Guid ? v : v is byte[] g ? new Guid(g) : Guid.Parse(Convert.ToString(v, CI));
                    default:
                        if (v is byte[] bytes) return Encoding.Unicode.GetString(bytes);
                        if (v is DateTime d) return d.ToString("yyyy-MM-dd HH:mm:ss.fff", CI);
                        if (v is bool b) return b ? "1" : "0";
                        return v is double f ? f.ToString("R", CI) : Convert.ToString(v, CI);
                }
            }
            catch (OverflowException)
            {
                throw new SqlError(8115, "Arithmetic overflow error converting expression to data type " + t.ToString().ToLowerInvariant() + ".");
            }
            catch (Exception x) when (x is FormatException || x is InvalidCastException || x is ArgumentException)
            {
                if (t == SqlType.DateTime || t == SqlType.DateTime2) throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
                throw new SqlError(245, "Conversion failed when converting the value '" + v + "' to data type " + t.ToString().ToLowerInvariant() + ".");
            }
        }

        public static string Lit(object v)
        {
            if (v == null || v is DBNull) return "NULL";
            v = Db(v);
            if (v is string s) return Q(s);
            if (v is byte[] b) return "X'" + BitConverter.ToString(b).Replace("-", "") + "'";
            return Convert.ToString(v, CI);
        }
    }

    sealed class Parser
    {
        readonly List<Tok> t;
        readonly int n, first;
        int i;

        public Parser(List<Tok> t, int s, int e) { this.t = t; i = first = s; n = e; }

        Tok At(int j) { return j < n ? t[j] : null; }
        SqlError Err(int j) { return SqlError.Near(j < n ? t[j] : null); }

        public List<St> List(bool block)
        {
            var r = new List<St>();
            for (; ; )
            {
                while (i < n && t[i].O(";")) i++;
                if (i >= n) { if (block) throw Err(i); return r; }
                if (block && t[i].W("END")) { i++; return r; }
                r.Add(One());
            }
        }

        St One()
        {
            while (i < n && t[i].O(";")) i++;
            if (i >= n) throw Err(i);
            var f = t[i];
            if (f.W("IF"))
            {
                var st = new St { K = 'I', S = ++i };
                i = Scan("IF", i);
                st.E = i;
                if (st.E == st.S) throw Err(i);
                st.A = One();
                int j = i;
                while (j < n && t[j].O(";")) j++;
                if (j < n && t[j].W("ELSE")) { i = j + 1; st.B = One(); }
                return st;
            }
            var nx = At(i + 1);
            if (f.W("BEGIN") && !(nx != null && (nx.W("TRAN") || nx.W("TRANSACTION") || nx.W("DISTRIBUTED"))))
            {
                // BEGIN TRY and BEGIN CATCH are refused as syntax errors, unlike SQL Server, which
                // supports TRY...CATCH blocks.
                if (nx != null && (nx.W("TRY") || nx.W("CATCH"))) throw Err(i + 1);
                i++;
                return new St { K = 'B', Body = List(true) };
            }
            if (IsModule(i))
            {
                // As on SQL Server, a CREATE or ALTER of a module must be the first statement of its batch.
                if (i != first) throw new SqlError(111, "'" + f.T.ToUpperInvariant() + " " + t[t[i + 1].W("OR") ? i + 3 : i + 1].T.ToUpperInvariant() + "' must be the first statement in a query batch.") { Line = f.Line };
                var m = new St { K = 'M', S = i, E = n }; i = n; return m;
            }
            if (f.K != TK.Word || f.W("ELSE") || f.W("END") || !TSql.Starts.Contains(f.T) && i != first) throw Err(i);
            int s = i;
            i = Scan(f.T.ToUpperInvariant(), i + 1);
            return new St { K = 'S', S = s, E = i };
        }

        bool IsModule(int j)
        {
            if (!t[j].W("CREATE") && !t[j].W("ALTER")) return false;
            if (At(j + 1) != null && At(j + 1).W("OR") && At(j + 2) != null && At(j + 2).W("ALTER")) j += 2;
            var k = At(j + 1);
            return k != null && (k.W("PROC") || k.W("PROCEDURE") || k.W("FUNCTION") || k.W("VIEW") || k.W("TRIGGER"));
        }

        /// <summary>The end of a statement of the given kind that starts before j: a ';' or the next
        /// statement keyword outside parentheses and CASE, keywords that belong to the statement aside.</summary>
        int Scan(string kind, int j)
        {
            int depth = 0, cas = 0;
            bool seenSet = false, seenSel = false;
            for (; j < n; j++)
            {
                var x = t[j];
                if (x.O("(")) { depth++; continue; }
                if (x.O(")")) { if (--depth < 0) throw Err(j); continue; }
                if (x.K != TK.Word) { if (depth == 0 && x.O(";")) return j; continue; }
                if (x.W("CASE")) { cas++; continue; }
                if (x.W("END") && cas > 0) { cas--; continue; }
                if (x.W("VALUES")) seenSel = true;
                if (depth > 0 || cas > 0 || !TSql.Starts.Contains(x.T)) continue;
                Tok prev = t[j - 1], next = At(j + 1), next2 = At(j + 2);
                if (x.W("WITH") && !(next != null && next.Ident && next2 != null && (next2.W("AS") || next2.O("(")))) continue;
                if (x.W("SELECT") && (prev.W("UNION") || prev.W("ALL") || prev.W("EXCEPT") || prev.W("INTERSECT"))) continue;
                if ((kind == "INSERT" || kind == "WITH") && !seenSel && (x.W("SELECT") || x.W("EXEC") || x.W("EXECUTE")
                    || kind == "WITH" && (x.W("INSERT") || x.W("UPDATE") || x.W("DELETE") || x.W("MERGE")))) { seenSel = true; continue; }
                if (kind == "UPDATE" && !seenSet && x.W("SET")) { seenSet = true; continue; }
                if ((x.W("ALTER") || x.W("DROP")) && next != null && (next.W("COLUMN") || next.W("CONSTRAINT"))) continue;
                if ((x.W("DELETE") || x.W("UPDATE")) && prev.W("ON")) continue;
                if (x.W("SET") && (prev.W("DELETE") || prev.W("UPDATE"))) continue;
                if (x.W("IF") && kind == "DROP" && next != null && next.W("EXISTS")) continue;
                return j;
            }
            if (depth > 0) throw Err(j);
            return j;
        }
    }

    /// <summary>Translates a range of T-SQL tokens into SQLite SQL; variables become bound parameters.</summary>
    sealed class Tr
    {
        static readonly HashSet<string> StrFuncs = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "QUOTENAME", "STUFF", "REPLACE", "LTRIM", "RTRIM", "TRIM", "UPPER", "LOWER", "SUBSTRING", "LEFT", "RIGHT", "DB_NAME",
            "OBJECT_NAME", "SCHEMA_NAME", "CONCAT", "REPLICATE", "REVERSE", "SPACE", "CHAR", "NCHAR", "STR", "SUSER_SNAME", "USER_NAME", "ISNULL", "COALESCE" };
        internal static readonly string[] SysViews = { "sys.objects", "sys.tables", "sys.views", "sys.procedures", "sys.columns", "sys.indexes",
            "sys.index_columns", "sys.extended_properties", "sys.schemas", "sys.sql_modules", "sys.databases", "sys.sysdatabases",
            "INFORMATION_SCHEMA.TABLES", "INFORMATION_SCHEMA.COLUMNS", "INFORMATION_SCHEMA.ROUTINES" };
        const string Now = " strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')", UtcNow = " strftime('%Y-%m-%d %H:%M:%f', 'now')";

        readonly Ctx c;
        readonly List<Tok> t;
        public readonly Dictionary<string, object> Binds = new Dictionary<string, object>();

        public Tr(Ctx c, List<Tok> t) { this.c = c; this.t = t; }

        public string Run(int s, int e) { var o = new StringBuilder(); Emit(o, s, e); return o.ToString(); }

        void Emit(StringBuilder o, int s, int e)
        {
            var limits = new List<KeyValuePair<int, string>>();
            int depth = 0;
            for (int j = s; j < e; j++)
            {
                Tok x = t[j], nx = j + 1 < e ? t[j + 1] : null;
                switch (x.K)
                {
                    case TK.Str: o.Append(' ').Append(TSql.Q(x.T)); continue;
                    case TK.Hex: o.Append(" X'").Append(x.T.Length % 2 == 1 ? "0" + x.T : x.T).Append('\''); continue;
                    case TK.Num: o.Append(' ').Append(x.T); continue;
                    case TK.Var: o.Append(' ').Append(Var(x)); continue;
                    case TK.Op:
                        if (x.O("("))
                        {
                            int m = TSql.Match(t, j, e);
                            if (nx.W("SELECT") && m - 6 > j + 2 && t[m - 6].W("FOR") && t[m - 5].W("XML") && t[m - 4].W("PATH")) { ForXml(o, j, m); j = m; continue; }
                            depth++;
                        }
                        else if (x.O(")")) { Flush(o, limits, depth); depth--; }
                        else if (x.O("+") && (Stringy(j - 1, s, true) || Stringy(j + 1, e, false))) { o.Append(" ||"); continue; }
                        else if (x.O("!<") || x.O("!>")) { o.Append(x.O("!<") ? " >=" : " <="); continue; }
                        o.Append(' ').Append(x.T);
                        continue;
                }
                if (x.K == TK.Word)
                {
                    if (x.W("TOP") && j > s && (t[j - 1].W("SELECT") || t[j - 1].W("DISTINCT") || t[j - 1].W("ALL")))
                    {
                        string lim;
                        if (nx != null && nx.O("(")) { int m = TSql.Match(t, j + 1, e); lim = Run(j + 2, m); j = m; }
                        else if (nx != null && (nx.K == TK.Num || nx.K == TK.Var)) { lim = Run(j + 1, j + 2); j++; }
                        else throw SqlError.Near(nx);
                        // TOP n PERCENT is refused as a syntax error, unlike SQL Server, which
                        // supports it; a plain TOP becomes a LIMIT appended when the enclosing
                        // parenthesis level closes.
                        if (j + 1 < e && t[j + 1].W("PERCENT")) throw SqlError.Near(t[j + 1]);
                        limits.Add(new KeyValuePair<int, string>(depth, lim));
                        continue;
                    }
                    if (x.W("CLUSTERED") || x.W("NONCLUSTERED")) continue;
                    // A COLLATE clause and its collation name are dropped from the output, so
                    // comparisons use the column's own collation, unlike SQL Server, which applies
                    // the stated collation.
                    if (x.W("COLLATE")) { j++; continue; }
                    // Table hints and index options in WITH (...), and INCLUDE column lists, are
                    // skipped without effect, unlike SQL Server, where they change locking or
                    // index contents.
                    if ((x.W("WITH") || x.W("INCLUDE")) && nx != null && nx.O("(") && !(j > s && t[j - 1].W("AS"))) { j = TSql.Match(t, j + 1, e); continue; }
                    // A filegroup clause such as ON PRIMARY is dropped, because SQLite has no
                    // filegroups.
                    if ((x.W("ON") || x.W("TEXTIMAGE_ON")) && nx != null && nx.Ident && nx.T.Equals("PRIMARY", StringComparison.OrdinalIgnoreCase)
                        && !(j + 2 < e && t[j + 2].W("KEY"))) { j++; continue; }
                    if (x.W("CURRENT_TIMESTAMP")) { o.Append(Now); continue; }
                    if (nx != null && nx.O("(") && !(j > s && t[j - 1].O(".")))
                    {
                        int k = Func(o, j, e);
                        if (k >= 0) { j = k; continue; }
                    }
                }
                if (nx != null && nx.O(".") || x.K == TK.Word && x.T.Equals("sysdatabases", StringComparison.OrdinalIgnoreCase))
                {
                    var parts = Chain(j, e, out int last);
                    o.Append(' ').Append(Name(parts));
                    j = last;
                    continue;
                }
                o.Append(' ').Append(x.K == TK.Name || x.T.StartsWith("#") ? TSql.QI(x.T) : x.T);
            }
            Flush(o, limits, 0);
        }

        static void Flush(StringBuilder o, List<KeyValuePair<int, string>> limits, int depth)
        {
            for (int k = limits.Count - 1; k >= 0; k--)
                if (limits[k].Key == depth) { o.Append(" LIMIT ").Append(limits[k].Value); limits.RemoveAt(k); }
        }

        /// <summary>(SELECT expr FROM ... FOR XML PATH('')) becomes a group_concat over the ordered rows.</summary>
        void ForXml(StringBuilder o, int open, int close)
        {
            int from = -1;
            for (int j = open + 2, d = 0; j < close - 6 && from < 0; j++)
                if (t[j].O("(")) d++;
                else if (t[j].O(")")) d--;
                else if (d == 0 && t[j].W("FROM")) from = j;
            if (from < 0) throw SqlError.Near(t[open + 1]);
            // The selected values are joined exactly as they are, unlike SQL Server's FOR XML
            // PATH(''), which replaces characters such as & and < with XML entities; any TYPE
            // directive or element name is ignored.
            o.Append(" (SELECT group_concat(__x, '') FROM (SELECT");
            Emit(o, open + 2, from);
            o.Append(" AS __x");
            Emit(o, from, close - 6);
            o.Append("))");
        }

        public List<string> Chain(int j, int e, out int last)
        {
            var parts = new List<string> { t[j].T };
            last = j;
            while (last + 1 < e && t[last + 1].O("."))
            {
                var y = last + 2 < e ? t[last + 2] : null;
                if (y != null && y.Ident) { parts.Add(y.T); last += 2; }
                else if (y != null && y.O("*")) { parts.Add("*"); last += 2; break; }
                else if (y != null && y.O(".")) { parts.Add(""); last++; }
                else break;
            }
            return parts;
        }

        static bool Eq(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }

        /// <summary>A dotted name: a system view, a server table (msdb), an object of this database or alias.column.</summary>
        string Name(List<string> p)
        {
            string obj = p[p.Count - 1];
            if (p.Count == 1) return "temp.\"sys.sysdatabases\"";
            if (p.Count > 4) throw new SqlError(117, "The object name '" + string.Join(".", p) + "' contains more than the maximum number of prefixes.");
            string schema = p[p.Count - 2], db = p.Count >= 3 ? p[p.Count - 3] : null;
            bool objSchema = schema == "" || Eq(schema, "dbo") || Eq(schema, "sys") || Eq(schema, "INFORMATION_SCHEMA");
            if (p.Count == 2 && !objSchema || p.Count == 3 && !objSchema && !Eq(p[0], c.Db))
                return string.Join(".", p.Skip(p.Count - 2).Select(x => x == "*" ? x : TSql.QI(x)));
            if (p.Count == 3 && !objSchema) return TSql.QI(schema) + "." + TSql.QI(obj);
            if (Eq(db, "msdb") && (Eq(obj, "backupset") || Eq(obj, "backupmediafamily")))
                return c.Srv + "." + TSql.QI("__" + obj.ToLowerInvariant());
            string view = Eq(obj, "sysdatabases") ? "sys.sysdatabases" : SysViews.FirstOrDefault(v => Eq(v, (schema == "" ? "dbo" : schema) + "." + obj));
            if (view != null) return "temp." + TSql.QI(view);
            if (Eq(schema, "sys") || Eq(schema, "INFORMATION_SCHEMA") || db != null && !Eq(db, c.Db))
                throw new SqlError(208, "Invalid object name '" + string.Join(".", p) + "'.");
            return TSql.QI(obj);
        }

        string Var(Tok x)
        {
            object v;
            if (x.T.StartsWith("@@")) v = c.Global(x.T);
            else v = c.Get(x.T).Value;
            string p = "@p" + Binds.Count;
            Binds[p] = TSql.Db(v);
            return p;
        }

        /// <summary>Whether the operand that ends (left) or starts (right) at j is a string, so + joins strings.</summary>
        bool Stringy(int j, int bound, bool left)
        {
            if (left ? j < bound : j >= bound) return false;
            var x = t[j];
            if (x.K == TK.Str) return true;
            if (x.K == TK.Var) { var v = x.T.StartsWith("@@") ? null : c.Find(x.T); return v != null && (v.Type == SqlType.NVarChar || v.Value is string); }
            if (left && x.O(")"))
            {
                int d = 0, k = j;
                for (; k >= bound; k--) if (t[k].O(")")) d++; else if (t[k].O("(") && --d == 0) break;
                return k > bound && t[k - 1].K == TK.Word ? StrCall(k - 1, k) : k >= bound && k + 1 < j && t[k + 1].K == TK.Str;
            }
            if (!left && x.K == TK.Word && j + 1 < t.Count && t[j + 1].O("(")) return StrCall(j, j + 1);
            if (left && x.W("END") || !left && x.W("CASE"))
            {
                int d = 0, k = j, step = left ? -1 : 1;
                for (; k >= 0 && k < t.Count; k += step)
                {
                    if (t[k].W(left ? "END" : "CASE")) d++;
                    else if (t[k].W(left ? "CASE" : "END") && --d == 0) break;
                    else if (d == 1 && (t[k].W("THEN") || t[k].W("ELSE")) && k + 1 < t.Count && t[k + 1].K == TK.Str) return true;
                }
            }
            return false;
        }

        bool StrCall(int name, int open)
        {
            if (name < 0 || t[name].K != TK.Word) return false;
            if (t[name].W("CAST") || t[name].W("CONVERT"))
            {
                int close = TSql.Match(t, open, t.Count);
                for (int k = open + 1; k < close; k++)
                    if ((t[name].W("CONVERT") ? k == open + 1 : t[k - 1].W("AS")) && t[k].Ident) return TSql.IsCharType(t[k].T);
                return false;
            }
            if (!StrFuncs.Contains(t[name].T)) return false;
            if (!t[name].W("ISNULL") && !t[name].W("COALESCE")) return true;
            return open + 1 < t.Count && t[open + 1].K == TK.Str || Stringy(open + 1, open + 1, false);
        }

        int Func(StringBuilder o, int j, int e)
        {
            int open = j + 1, close = TSql.Match(t, open, e);
            var a = TSql.Split(t, open + 1, close);
            string f = t[j].T.ToUpperInvariant(), to = null;
            switch (f)
            {
                // SYSDATETIME and SYSUTCDATETIME give the same millisecond text as GETDATE,
                // because strftime's %f has three decimals, unlike SQL Server, where they return
                // datetime2 values with seven decimal places.
                case "GETDATE": case "SYSDATETIME": o.Append(Now); return close;
                case "GETUTCDATE": case "SYSUTCDATETIME": o.Append(UtcNow); return close;
                case "ISNULL": to = "ifnull"; break;
                case "QUOTENAME": case "STUFF": case "NEWID": to = "t_" + f.ToLowerInvariant(); break;
                case "LEN": to = "length(rtrim"; break;
                case "LEFT": to = "substr"; a.Insert(1, new[] { -1, 0 }); break;
                case "RIGHT": to = "substr"; a[1] = new[] { -2, a[1][0], a[1][1] }; break;
                case "CHARINDEX": to = "instr"; a.Reverse(0, 2); break;
                case "SUBSTRING": to = "substr"; break;
                case "COUNT_BIG": to = "count"; break;
                case "CAST":
                case "CONVERT":
                    {
                        int[] expr, type;
                        // A third CONVERT argument, the style, is never read, so styles that
                        // format dates or numbers have no effect, unlike SQL Server.
                        if (f == "CONVERT") { type = a[0]; expr = a[1]; }
                        else
                        {
                            int k = a[0][0];
                            for (int d = 0; k < a[0][1] && !(d == 0 && t[k].W("AS")); k++) d += t[k].O("(") ? 1 : t[k].O(")") ? -1 : 0;
                            expr = new[] { a[0][0], k };
                            type = new[] { k + 1, a[0][1] };
                        }
                        if (type[0] >= type[1]) throw SqlError.Near(t[close]);
                        o.Append(" CAST(");
                        Emit(o, expr[0], expr[1]);
                        // Only the SQLite affinity of the target type is kept, so CAST('abcd' AS
                        // varchar(2)) keeps all four characters, unlike SQL Server, which
                        // truncates the result to 'ab'.
                        o.Append(" AS ").Append(TSql.Affinity(t[type[0]].T)).Append(')');
                        return close;
                    }
                case "OBJECT_ID": o.Append(' ').Append(TSql.Lit(c.ObjectId(Const(a[0]), a.Count > 1 ? Const(a[1]) : null))); return close;
                case "OBJECT_DEFINITION": o.Append(" (SELECT definition FROM temp.\"sys.sql_modules\" WHERE object_id ="); Emit(o, a[0][0], a[0][1]); o.Append(')'); return close;
                case "OBJECT_NAME": o.Append(" (SELECT name FROM temp.\"sys.objects\" WHERE object_id ="); Emit(o, a[0][0], a[0][1]); o.Append(')'); return close;
                case "SCHEMA_NAME":
                    o.Append(" (SELECT name FROM temp.\"sys.schemas\" WHERE schema_id =");
                    if (a.Count > 0) Emit(o, a[0][0], a[0][1]); else o.Append(" 1");
                    o.Append(')');
                    return close;
                case "DB_NAME":
                case "DB_ID":
                    o.Append(f == "DB_NAME" ? " (SELECT name FROM temp.\"sys.databases\" WHERE database_id =" : " (SELECT database_id FROM temp.\"sys.databases\" WHERE name =");
                    if (a.Count > 0) Emit(o, a[0][0], a[0][1]); else o.Append(f == "DB_NAME" ? " (SELECT database_id FROM temp.\"sys.databases\" WHERE name = " + TSql.Q(c.Db) + ")" : " " + TSql.Q(c.Db));
                    o.Append(')');
                    return close;
                case "SERVERPROPERTY": o.Append(' ').Append(TSql.Lit(c.E.ServerProperty(Const(a[0])))); return close;
                case "SUSER_SNAME": case "SUSER_NAME": o.Append(' ').Append(TSql.Q(c.E.LoginName)); return close;
                // USER_NAME always gives 'dbo' and ignores its argument, unlike SQL Server, which
                // looks up the user for the ID it is given.
                case "USER_NAME": o.Append(" 'dbo'"); return close;
                default: return -1;
            }
            o.Append(' ').Append(to).Append('(');
            for (int k = 0; k < a.Count; k++)
            {
                if (k > 0) o.Append(',');
                if (a[k][0] == -1) o.Append(" 1");
                else if (a[k][0] == -2) { o.Append(" -("); Emit(o, a[k][1], a[k][2]); o.Append(')'); }
                else Emit(o, a[k][0], a[k][1]);
            }
            o.Append(f == "LEN" ? "))" : ")");
            return close;
        }

        /// <summary>A constant argument: a literal or a variable's value.</summary>
        public string Const(int[] r)
        {
            if (r[1] - r[0] != 1) throw SqlError.Near(t[r[0]]);
            var x = t[r[0]];
            if (x.K == TK.Var) { var v = c.Get(x.T).Value; return v is DBNull ? null : Convert.ToString(v, TSql.CI); }
            return x.W("NULL") ? null : x.T;
        }

        /// <summary>A declared type as written ([nvarchar](max) gives nvarchar(-1)); j moves past it.</summary>
        public string TypeText(ref int j, int e)
        {
            if (j >= e || !t[j].Ident) throw SqlError.Near(j < e ? t[j] : null);
            var sb = new StringBuilder(t[j].T);
            if (t[j].W("double") && j + 1 < e && t[j + 1].W("precision")) { j++; sb.Append(" precision"); }
            j++;
            if (j < e && t[j].O("("))
            {
                int m = TSql.Match(t, j, e);
                sb.Append('(');
                for (int k = j + 1; k < m; k++) sb.Append(t[k].W("MAX") ? "-1" : t[k].T);
                sb.Append(')');
                j = m + 1;
            }
            return sb.ToString();
        }

        public static bool IsConstraint(Tok x)
        {
            return x.W("CONSTRAINT") || x.W("PRIMARY") || x.W("UNIQUE") || x.W("FOREIGN") || x.W("CHECK") || x.W("INDEX");
        }

        /// <summary>A column definition in SQLite form: the type as declared (IDENTITY kept in it), character
        /// columns compare without case as SQL Server's default collation does.</summary>
        public string ColumnDef(int s, int e, out string identity, out bool notNull, out bool hasDefault)
        {
            int j = s + 1;
            string type = TypeText(ref j, e);
            identity = null;
            notNull = hasDefault = false;
            bool cs = false;
            var rest = new StringBuilder();
            int st = j, d = 0;
            for (; j < e; j++)
            {
                var x = t[j];
                if (x.O("(")) d++;
                else if (x.O(")")) d--;
                if (d > 0) continue;
                if (x.W("DEFAULT")) hasDefault = true;
                int skip = 0;
                if (x.W("IDENTITY"))
                {
                    skip = 1;
                    identity = "1,1";
                    if (j + 1 < e && t[j + 1].O("(")) { int m = TSql.Match(t, j + 1, e); identity = string.Join(",", TSql.Split(t, j + 2, m).Select(r => Tok(r))); skip = m - j + 1; }
                }
                else if (x.W("NOT") && j + 1 < e && t[j + 1].W("NULL")) { notNull = true; skip = 2; }
                else if (x.W("NOT") && j + 2 < e && t[j + 1].W("FOR") && t[j + 2].W("REPLICATION")) skip = 3;
                else if (x.W("NULL") || x.W("ROWGUIDCOL") || x.W("SPARSE")) skip = 1;
                else if (x.W("COLLATE") && j + 1 < e) { cs = t[j + 1].T.IndexOf("_CS", StringComparison.OrdinalIgnoreCase) >= 0 || t[j + 1].T.IndexOf("BIN", StringComparison.OrdinalIgnoreCase) >= 0; skip = 2; }
                if (skip == 0) continue;
                Emit(rest, st, j);
                j += skip - 1;
                st = j + 1;
            }
            Emit(rest, st, e);
            var o = new StringBuilder(TSql.QI(t[s].T)).Append(' ').Append(type);
            if (identity != null) o.Append(" IDENTITY(").Append(identity).Append(')');
            if (TSql.IsCharType(type) && !cs) o.Append(" COLLATE NOCASE");
            // NOT NULL is left off identity columns so that a row can first be inserted with NULL
            // and then filled in by the trigger from IdentityTrigger, unlike SQL Server, where
            // identity columns are always NOT NULL.
            if (notNull && identity == null) o.Append(" NOT NULL");
            return o.Append(rest).ToString();
        }

        string Tok(int[] r) { return string.Concat(Enumerable.Range(r[0], r[1] - r[0]).Select(k => t[k].T)); }

        public static string IdentityTrigger(string table, string column, string identity)
        {
            var p = identity.Split(',');
            string tq = TSql.QI(table), cq = TSql.QI(column);
            // The next value is the current maximum plus the increment, or seed minus increment
            // plus increment on an empty table. With IDENTITY(1,1) the first row gets 0 + 1 = 1.
            // If rows 1 to 5 exist and 5 is deleted, the next row gets 4 + 1 = 5 again, unlike SQL
            // Server, which gives 6 and never reuses a value. A value given explicitly is kept,
            // because the trigger fires only when the column is NULL.
            return "CREATE TRIGGER " + TSql.QI("__identity_" + table) + " AFTER INSERT ON " + tq + " FOR EACH ROW WHEN NEW." + cq + " IS NULL BEGIN UPDATE " + tq
                + " SET " + cq + " = (SELECT ifnull(max(" + cq + "), " + p[0] + " - " + p[1] + ") + " + p[1] + " FROM " + tq + ") WHERE rowid = NEW.rowid; END";
        }

        /// <summary>CREATE TABLE: the SQL for SQLite, plus in post the identity triggers to create after it.</summary>
        public string CreateTable(int s, int e, List<string> post)
        {
            int j = s + 2;
            if (j >= e || !t[j].Ident) throw SqlError.Near(j < e ? t[j] : null);
            var parts = Chain(j, e, out int last);
            string name = parts[parts.Count - 1];
            j = last + 1;
            if (j >= e || !t[j].O("(")) throw SqlError.Near(j < e ? t[j] : null);
            int m = TSql.Match(t, j, e);
            var o = new StringBuilder(name.StartsWith("#") ? "CREATE TEMP TABLE " : "CREATE TABLE ").Append(TSql.QI(name)).Append(" (");
            string sep = "";
            foreach (var d in TSql.Split(t, j + 1, m))
            {
                if (d[0] >= d[1]) throw SqlError.Near(t[d[0]]);
                o.Append(sep);
                sep = ", ";
                if (IsConstraint(t[d[0]])) { Emit(o, d[0], d[1]); continue; }
                o.Append(ColumnDef(d[0], d[1], out string identity, out bool nn, out bool df));
                if (identity != null) post.Add(IdentityTrigger(name, t[d[0]].T, identity));
            }
            for (j = m + 1; j < e; j++)
                if ((t[j].W("ON") || t[j].W("TEXTIMAGE_ON")) && j + 1 < e && t[j + 1].Ident) j++;
                else if (t[j].W("WITH") && j + 1 < e && t[j + 1].O("(")) j = TSql.Match(t, j + 1, e);
                else throw SqlError.Near(t[j]);
            return o.Append(')').ToString();
        }
    }

    // Scalar functions with T-SQL semantics, registered on every SQLite connection.
    static class Fn
    {
        public static string S(object v) { return v == null || v is DBNull ? null : v is byte[] b ? Encoding.UTF8.GetString(b) : Convert.ToString(v, TSql.CI); }
        public static long L(object v) { return Convert.ToInt64(v, TSql.CI); }
    }

    abstract class TFunc : SqliteFunction
    {
        public override object Invoke(object[] a)
        {
            if (a.Length > 0 && (a[0] == null || a[0] is DBNull) && !(this is FNewId)) return DBNull.Value;
            return Call(a) ?? DBNull.Value;
        }
        protected abstract object Call(object[] a);
    }

    [SqliteFunction(Name = "t_quotename", Arguments = -1, FuncType = FunctionType.Scalar)]
    sealed class FQuoteName : TFunc
    {
        protected override object Call(object[] a)
        {
            string s = Fn.S(a[0]), q = a.Length > 1 ? Fn.S(a[1]) : "[", close = q == "[" || q == "]" ? "]" : q;
            return s.Length > 128 || q == null ? null : (close == "]" ? "[" : q) + s.Replace(close, close + close) + close;
        }
    }

    [SqliteFunction(Name = "t_stuff", Arguments = 4, FuncType = FunctionType.Scalar)]
    sealed class FStuff : TFunc
    {
        protected override object Call(object[] a)
        {
            string s = Fn.S(a[0]);
            long start = Fn.L(a[1]), len = Fn.L(a[2]);
            if (start < 1 || start > s.Length || len < 0) return null;
            return s.Remove((int)start - 1, (int)Math.Min(len, s.Length - start + 1)).Insert((int)start - 1, Fn.S(a[3]) ?? "");
        }
    }

    [SqliteFunction(Name = "t_newid", Arguments = 0, FuncType = FunctionType.Scalar)]
    sealed class FNewId : TFunc { protected override object Call(object[] a) { return Guid.NewGuid().ToString().ToUpperInvariant(); } }

    [SqliteFunction(Name = "t_objid", Arguments = 1, FuncType = FunctionType.Scalar)]
    sealed class FObjId : TFunc { protected override object Call(object[] a) { return (long)TSql.ObjectId(Fn.S(a[0])); } }

    [SqliteFunction(Name = "t_typeinfo", Arguments = 2, FuncType = FunctionType.Scalar)]
    sealed class FTypeInfo : TFunc { protected override object Call(object[] a) { return TSql.TypeInfo(Fn.S(a[0]), Fn.S(a[1])); } }
}
