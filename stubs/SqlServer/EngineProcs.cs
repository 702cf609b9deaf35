// SQL Server stand-in, engine part: system procedures, BACKUP DATABASE, ALTER TABLE and the system views,
// all over the stand-in's own SQLite tables. Part of a plain test stand-in; see Engine.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public partial class Engine
    {
        const string UserTable = " AND m.name NOT LIKE 'sqlite!_%' ESCAPE '!' AND m.name NOT LIKE '!_!_%' ESCAPE '!'";
        static readonly byte[] DefaultSchemaOption = { 0, 0, 0, 0, 0x0C, 0x03, 0x4F, 0xD1 };

        /// <summary>The system views, per connection: {0} is the database's name, {1} the schema holding master's tables.</summary>
        static readonly string Views = @"
CREATE TEMP VIEW ""sys.schemas"" AS SELECT 1 AS schema_id, 'dbo' AS name, 1 AS principal_id;
CREATE TEMP VIEW ""sys.objects"" AS SELECT m.name COLLATE NOCASE AS name, t_objid(m.name) AS object_id, NULL AS principal_id, 1 AS schema_id,
  0 AS parent_object_id, CASE m.type WHEN 'table' THEN 'U' ELSE 'V' END AS type, CASE m.type WHEN 'table' THEN 'USER_TABLE' ELSE 'VIEW' END AS type_desc,
  NULL AS create_date, NULL AS modify_date, 0 AS is_ms_shipped FROM main.sqlite_master m WHERE m.type IN ('table', 'view')" + UserTable + @"
  UNION ALL SELECT d.name, t_objid(d.name), NULL, 1, 0, d.type, CASE d.type WHEN 'P' THEN 'SQL_STORED_PROCEDURE' WHEN 'FN' THEN 'SQL_SCALAR_FUNCTION'
  WHEN 'IF' THEN 'SQL_INLINE_TABLE_VALUED_FUNCTION' ELSE 'SQL_TABLE_VALUED_FUNCTION' END, d.created, d.modified, 0 FROM main.__modules d;
CREATE TEMP VIEW ""sys.tables"" AS SELECT * FROM temp.""sys.objects"" WHERE type = 'U';
CREATE TEMP VIEW ""sys.views"" AS SELECT * FROM temp.""sys.objects"" WHERE type = 'V';
CREATE TEMP VIEW ""sys.procedures"" AS SELECT * FROM temp.""sys.objects"" WHERE type = 'P';
CREATE TEMP VIEW ""sys.sql_modules"" AS SELECT t_objid(name) AS object_id, definition FROM main.__modules;
CREATE TEMP VIEW ""sys.columns"" AS SELECT t_objid(m.name) AS object_id, p.name COLLATE NOCASE AS name, p.cid + 1 AS column_id,
  t_typeinfo(p.type, 'name') AS type_name, CASE WHEN p.""notnull"" OR p.pk OR p.type LIKE '%identity%' THEN 0 ELSE 1 END AS is_nullable,
  CASE WHEN p.type LIKE '%identity%' THEN 1 ELSE 0 END AS is_identity
  FROM main.sqlite_master m, pragma_table_info(m.name, 'main') p WHERE m.type IN ('table', 'view')" + UserTable + @";
CREATE TEMP VIEW ""sys.indexes"" AS SELECT t_objid(m.name) AS object_id, il.name COLLATE NOCASE AS name,
  CASE il.origin WHEN 'pk' THEN 1 ELSE il.seq + 2 END AS index_id, CASE il.origin WHEN 'pk' THEN 1 ELSE 2 END AS type,
  CASE il.origin WHEN 'pk' THEN 'CLUSTERED' ELSE 'NONCLUSTERED' END AS type_desc, il.""unique"" AS is_unique,
  il.origin = 'pk' AS is_primary_key, il.origin = 'u' AS is_unique_constraint, il.partial AS has_filter,
  CASE WHEN il.partial THEN '(' || substr(x.sql, instr(upper(x.sql), ' WHERE ') + 7) || ')' END AS filter_definition,
  0 AS is_hypothetical, 0 AS is_disabled
  FROM main.sqlite_master m JOIN pragma_index_list(m.name, 'main') il LEFT JOIN main.sqlite_master x ON x.type = 'index' AND x.name = il.name
  WHERE m.type = 'table'" + UserTable + @";
CREATE TEMP VIEW ""sys.index_columns"" AS SELECT t_objid(m.name) AS object_id, CASE il.origin WHEN 'pk' THEN 1 ELSE il.seq + 2 END AS index_id,
  ix.seqno + 1 AS index_column_id, ix.cid + 1 AS column_id, ix.seqno + 1 AS key_ordinal, ix.""desc"" AS is_descending_key, 0 AS is_included_column
  FROM main.sqlite_master m JOIN pragma_index_list(m.name, 'main') il JOIN pragma_index_xinfo(il.name, 'main') ix
  WHERE ix.key = 1 AND m.type = 'table'" + UserTable + @";
CREATE TEMP VIEW ""sys.extended_properties"" AS SELECT class, class_desc, major_id, minor_id, name, value FROM main.__extprops;
CREATE TEMP VIEW ""sys.databases"" AS SELECT name, dbid + 0 AS database_id, crdate AS create_date FROM {1}.__databases;
CREATE TEMP VIEW ""sys.sysdatabases"" AS SELECT name, dbid, crdate FROM {1}.__databases;
CREATE TEMP VIEW ""INFORMATION_SCHEMA.TABLES"" AS SELECT {0} AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, m.name COLLATE NOCASE AS TABLE_NAME,
  CASE m.type WHEN 'table' THEN 'BASE TABLE' ELSE 'VIEW' END AS TABLE_TYPE FROM main.sqlite_master m WHERE m.type IN ('table', 'view')" + UserTable + @";
CREATE TEMP VIEW ""INFORMATION_SCHEMA.COLUMNS"" AS SELECT {0} AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, m.name COLLATE NOCASE AS TABLE_NAME,
  p.name COLLATE NOCASE AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION, p.dflt_value AS COLUMN_DEFAULT,
  CASE WHEN p.""notnull"" OR p.pk OR p.type LIKE '%identity%' THEN 'NO' ELSE 'YES' END AS IS_NULLABLE, t_typeinfo(p.type, 'name') AS DATA_TYPE,
  t_typeinfo(p.type, 'len') AS CHARACTER_MAXIMUM_LENGTH, t_typeinfo(p.type, 'prec') AS NUMERIC_PRECISION, t_typeinfo(p.type, 'scale') AS NUMERIC_SCALE,
  t_typeinfo(p.type, 'dtprec') AS DATETIME_PRECISION FROM main.sqlite_master m, pragma_table_info(m.name, 'main') p WHERE m.type IN ('table', 'view')" + UserTable + @";
CREATE TEMP VIEW ""INFORMATION_SCHEMA.ROUTINES"" AS SELECT {0} AS ROUTINE_CATALOG, 'dbo' AS ROUTINE_SCHEMA, name AS ROUTINE_NAME,
  CASE type WHEN 'P' THEN 'PROCEDURE' ELSE 'FUNCTION' END AS ROUTINE_TYPE, definition AS ROUTINE_DEFINITION, created AS CREATED, modified AS LAST_ALTERED
  FROM main.__modules;";

        /// <summary>Arguments by name; positional ones take the names in order.</summary>
        static Dictionary<string, object> Args(string proc, List<Arg> args, params string[] names)
        {
            // A named argument that the procedure does not know is kept here and never rejected,
            // whereas SQL Server fails the call with error 8145 when a name is not a parameter of
            // the procedure.
            var a = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int k = 0; k < args.Count; k++)
            {
                if (args[k].Name == null && k >= names.Length) throw new SqlError(8144, "Procedure or function " + proc + " has too many arguments specified.");
                if (!args[k].Default) a[args[k].Name ?? names[k]] = args[k].Value;
            }
            return a;
        }

        static string S(Dictionary<string, object> a, string name, string proc = null)
        {
            a.TryGetValue(name, out object v);
            string s = Fn.S(v);
            if (s == null && proc != null) throw new SqlError(201, "Procedure or function '" + proc + "' expects parameter '" + name + "', which was not supplied.");
            return s;
        }

        static long N(Dictionary<string, object> a, string name, long dflt)
        {
            a.TryGetValue(name, out object v);
            string s = Fn.S(v);
            return s == null ? dflt : s.Equals("true", StringComparison.OrdinalIgnoreCase) ? 1 : s.Equals("false", StringComparison.OrdinalIgnoreCase) ? 0 : Convert.ToInt64(v, TSql.CI);
        }

        static void Publication(Ctx c, string pub)
        {
            if (c.Scalar("SELECT 1 FROM main.__mergepublications WHERE name = @a0", pub) == null)
                throw new SqlError(20026, "The publication '" + pub + "' does not exist.");
        }

        bool SystemProcedure(Ctx c, string name, List<Arg> args, out int status)
        {
            status = 0;
            string p = name.ToLowerInvariant();
            Dictionary<string, object> a;
            switch (p)
            {
                case "sp_executesql":
                    {
                        a = Args(name, args.Take(2).ToList(), "@stmt", "@params");
                        var vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
                        string decl = S(a, "@params");
                        if (decl != null)
                        {
                            var dt = TSql.Lex(decl);
                            var tr = new Tr(c, dt);
                            var ps = TSql.Split(dt, 0, dt.Count);
                            for (int k = 0; k < ps.Count; k++)
                            {
                                int j = ps[k][0] + 1;
                                string pn = dt[ps[k][0]].T;
                                var type = TSql.MapType(tr.TypeText(ref j, ps[k][1])) ?? SqlType.NVarChar;
                                var arg = args.Skip(2).FirstOrDefault(x => pn.Equals(x.Name, StringComparison.OrdinalIgnoreCase))
                                    ?? (args.Count > 2 + k && args[2 + k].Name == null ? args[2 + k] : null);
                                // A declared parameter that gets no value becomes NULL in this
                                // stub, where SQL Server raises an error saying the parameter was
                                // not supplied unless it is given a value.
                                vars[pn] = new Var { Type = type, Value = TSql.Conv(arg == null ? null : arg.Value, type) };
                            }
                        }
                        // The nested batch gets its own variables, and nothing is copied back
                        // afterwards, so OUTPUT parameters keep their old values in the caller,
                        // unlike SQL Server, which returns them.
                        RunNested(c, S(a, "@stmt", name), vars);
                        return true;
                    }
                case "sp_spaceused":
                    {
                        // @objname is required here, and @updateusage is read but ignored; SQL
                        // Server also accepts a call with no object name and then reports the size
                        // of the whole database.
                        a = Args(name, args, "@objname", "@updateusage");
                        var toks = TSql.Lex(S(a, "@objname", name));
                        string t = toks.Count == 0 ? "" : toks[toks.Count - 1].T;
                        string table = c.Scalar("SELECT name FROM main.sqlite_master m WHERE type = 'table' AND name = @a0 COLLATE NOCASE" + UserTable, t) as string
                            ?? throw new SqlError(15009, "The object '" + S(a, "@objname") + "' does not exist in database '" + c.Db + "' or is invalid for this operation.");
                        long rows = Convert.ToInt64(c.Scalar("SELECT count(*) FROM " + TSql.QI(table)));
                        long data = Convert.ToInt64(c.Scalar("SELECT ifnull(sum(pgsize), 0) FROM dbstat WHERE name = @a0", table)) / 1024;
                        long index = Convert.ToInt64(c.Scalar("SELECT ifnull(sum(pgsize), 0) FROM dbstat WHERE name IN (SELECT name FROM main.sqlite_master WHERE type = 'index' AND tbl_name = @a0)", table)) / 1024;
                        var rs = new ResultSet();
                        foreach (var col in new[] { "name", "rows", "reserved", "data", "index_size", "unused" }) rs.Columns.Add(new Column(col, SqlType.NVarChar));
                        // Reserved is only data plus index, and unused is always "0 KB", whereas
                        // SQL Server counts allocated but unused pages in reserved and reports
                        // them under unused.
                        rs.Rows.Add(new object[] { table, rows.ToString(TSql.CI), (data + index) + " KB", data + " KB", index + " KB", "0 KB" });
                        c.Out.Add(rs);
                        c.Done(1);
                        return true;
                    }
                case "sp_addextendedproperty":
                case "sp_updateextendedproperty":
                case "sp_dropextendedproperty":
                    {
                        var levels = new[] { "@level0type", "@level0name", "@level1type", "@level1name", "@level2type", "@level2name" };
                        a = Args(name, args, p == "sp_dropextendedproperty" ? new[] { "@name" }.Concat(levels).ToArray() : new[] { "@name", "@value" }.Concat(levels).ToArray());
                        // Only @level1name and @level2name are used. The level types and
                        // @level0name are read but never checked, whereas SQL Server validates
                        // each level's type and name, including the schema.
                        string prop = S(a, "@name", name), l1 = S(a, "@level1name"), l2 = S(a, "@level2name");
                        int cls = 0, major = 0, minor = 0;
                        if (l1 != null)
                        {
                            if (c.ObjectId(l1, null) == null) throw new SqlError(15135, "Object is invalid. Extended properties are not permitted on '" + l1 + "', or the object does not exist.");
                            cls = 1;
                            major = TSql.ObjectId(l1);
                            if (l2 != null)
                                minor = Convert.ToInt32(c.Scalar("SELECT cid + 1 FROM pragma_table_info(@a0) WHERE name = @a1 COLLATE NOCASE", l1, l2)
                                    ?? throw new SqlError(15135, "Object is invalid. Extended properties are not permitted on '" + l1 + "." + l2 + "', or the object does not exist."));
                        }
                        var key = new object[] { cls, major, minor, prop };
                        bool exists = c.Scalar("SELECT 1 FROM main.__extprops WHERE class = @a0 AND major_id = @a1 AND minor_id = @a2 AND name = @a3", key) != null;
                        if (p == "sp_addextendedproperty" && exists)
                            throw new SqlError(15233, "Property cannot be added. Property '" + prop + "' already exists for 'object specified'.");
                        if (p != "sp_addextendedproperty" && !exists)
                            throw new SqlError(15217, "Property cannot be updated or deleted. Property '" + prop + "' does not exist for 'object specified'.");
                        a.TryGetValue("@value", out object value);
                        string sql = p == "sp_addextendedproperty" ? "INSERT INTO main.__extprops VALUES (@a0, @a4, @a1, @a2, @a3, @a5)"
                            : p == "sp_updateextendedproperty" ? "UPDATE main.__extprops SET value = @a5 WHERE class = @a0 AND major_id = @a1 AND minor_id = @a2 AND name = @a3"
                            : "DELETE FROM main.__extprops WHERE class = @a0 AND major_id = @a1 AND minor_id = @a2 AND name = @a3";
                        c.Scalar(sql, cls, major, minor, prop, cls == 0 ? "DATABASE" : "OBJECT_OR_COLUMN", value);
                        return true;
                    }
                case "sp_addmergepublication":
                    {
                        a = Args(name, args, "@publication", "@description");
                        string pub = S(a, "@publication", name);
                        if (c.Scalar("SELECT 1 FROM main.__mergepublications WHERE name = @a0", pub) != null)
                            throw new SqlError(20025, "The publication name must be unique. The specified publication name '" + pub + "' has already been used.");
                        c.Scalar("INSERT INTO main.__mergepublications (name, description, status, snapshot_ready, alt_snapshot_folder) VALUES (@a0, @a1, 1, 0, @a2)",
                            pub, S(a, "@description"), S(a, "@alt_snapshot_folder"));
                        return true;
                    }
                case "sp_addmergearticle":
                    {
                        a = Args(name, args, "@publication", "@article", "@source_object");
                        string pub = S(a, "@publication", name), art = S(a, "@article", name), src = S(a, "@source_object") ?? art;
                        Publication(c, pub);
                        if (c.ObjectId(src, null) == null) throw new SqlError(14027, src + " does not exist in the current database.");
                        if (c.Scalar("SELECT 1 FROM main.__mergearticles WHERE publication = @a0 AND name = @a1", pub, art) != null)
                            throw new SqlError(14030, "The article '" + art + "' exists in publication '" + pub + "'.");
                        int range = Array.IndexOf(new[] { "none", "auto", "manual" }, (S(a, "@identityrangemanagementoption") ?? "none").ToLowerInvariant());
                        if (range < 0) throw new SqlError(20644, "Invalid value \"" + S(a, "@identityrangemanagementoption") + "\" specified for the parameter @identityrangemanagementoption. Valid values are \"auto\", \"manual\", or \"none\".");
                        a.TryGetValue("@schema_option", out object option);
                        if (option is long l) option = Enumerable.Reverse(BitConverter.GetBytes(l)).ToArray();
                        c.Scalar("INSERT INTO main.__mergearticles (publication, name, source_owner, source_object, description, status, type, pre_creation_command, schema_option, "
                            + "subset_filterclause, column_tracking, destination_owner, verify_resolver_signature, processing_order, upload_options, identityrangemangementoption) "
                            + "VALUES (@a0, @a1, @a2, @a3, @a4, 1, 10, @a5, @a6, @a7, @a8, @a9, @a10, @a11, @a12, @a13)",
                            pub, art, S(a, "@source_owner") ?? "dbo", src, S(a, "@description"),
                            Math.Max(0, Array.IndexOf(new[] { "none", "drop", "delete", "truncate" }, (S(a, "@pre_creation_cmd") ?? "drop").ToLowerInvariant())),
                            option as byte[] ?? DefaultSchemaOption, S(a, "@subset_filterclause"), N(a, "@column_tracking", 0), S(a, "@destination_owner") ?? "dbo",
                            N(a, "@verify_resolver_signature", 1), N(a, "@processing_order", 0), N(a, "@subscriber_upload_options", 0), range);
                        return true;
                    }
                case "sp_addmergefilter":
                    {
                        a = Args(name, args, "@publication", "@article", "@filtername", "@join_articlename", "@join_filterclause", "@join_unique_key");
                        string pub = S(a, "@publication", name), art = S(a, "@article", name), join = S(a, "@join_articlename", name);
                        Publication(c, pub);
                        foreach (var x in new[] { art, join })
                            if (c.Scalar("SELECT 1 FROM main.__mergearticles WHERE publication = @a0 AND name = @a1", pub, x) == null)
                                throw new SqlError(20027, "The article '" + x + "' does not exist.");
                        c.Scalar("INSERT INTO main.__mergefilters (publication, article, filtername, join_articlename, join_filterclause, join_unique_key, filter_type) "
                            + "VALUES (@a0, @a1, @a2, @a3, @a4, @a5, @a6)", pub, art, S(a, "@filtername", name), join, S(a, "@join_filterclause", name),
                            N(a, "@join_unique_key", 0), N(a, "@filter_type", 1));
                        return true;
                    }
                case "sp_helpmergepublication":
                    a = Args(name, args, "@publication");
                    Query(c, "SELECT pubid AS id, name, description, status, snapshot_ready, alt_snapshot_folder, "
                        + "CASE WHEN alt_snapshot_folder IS NULL THEN 1 ELSE 0 END AS snapshot_in_defaultfolder FROM main.__mergepublications "
                        + "WHERE @a0 = '%' OR name = @a0 ORDER BY pubid", new Dictionary<string, object> { { "@a0", S(a, "@publication") ?? "%" } });
                    return true;
                case "sp_helpmergearticle":
                    a = Args(name, args, "@publication", "@article");
                    Query(c, "SELECT id, name, source_owner, source_object, description, status, subset_filterclause, pre_creation_command, schema_option, type, "
                        + "column_tracking, destination_owner, verify_resolver_signature, processing_order, upload_options, identityrangemangementoption "
                        + "FROM main.__mergearticles WHERE (@a0 = '%' OR publication = @a0) AND (@a1 = '%' OR name = @a1) ORDER BY id",
                        new Dictionary<string, object> { { "@a0", S(a, "@publication") ?? "%" }, { "@a1", S(a, "@article") ?? "%" } });
                    return true;
                case "sp_helpmergefilter":
                    a = Args(name, args, "@publication", "@article", "@filtername");
                    Query(c, "SELECT f.join_filterid, f.filtername, f.join_articlename AS \"join article name\", f.join_filterclause, f.join_unique_key, "
                        + "'dbo' AS \"base table owner\", a.source_object AS \"base table name\", 'dbo' AS \"join table owner\", j.source_object AS \"join table name\", "
                        + "f.article AS \"article name\", f.filter_type FROM main.__mergefilters f "
                        + "LEFT JOIN main.__mergearticles a ON a.publication = f.publication AND a.name = f.article "
                        + "LEFT JOIN main.__mergearticles j ON j.publication = f.publication AND j.name = f.join_articlename "
                        + "WHERE (@a0 = '%' OR f.publication = @a0) AND (@a1 = '%' OR f.article = @a1) AND (@a2 = '%' OR f.filtername = @a2) ORDER BY f.join_filterid",
                        new Dictionary<string, object> { { "@a0", S(a, "@publication") ?? "%" }, { "@a1", S(a, "@article") ?? "%" }, { "@a2", S(a, "@filtername") ?? "%" } });
                    return true;
                case "sp_removedbreplication":
                    a = Args(name, args, "@dbname", "@type");
                    string db = S(a, "@dbname");
                    if (db != null && !db.Equals(c.Db, StringComparison.OrdinalIgnoreCase)) throw new SqlError(18773, "Could not locate the database '" + db + "' in this connection's server.");
                    // Only the merge publication, article and filter rows of the current database
                    // are cleared here; SQL Server removes every replication object from the
                    // database.
                    c.NonQuery("DELETE FROM main.__mergefilters; DELETE FROM main.__mergearticles; DELETE FROM main.__mergepublications;");
                    return true;
                case "sp_startpublication_snapshot":
                    a = Args(name, args, "@publication");
                    Publication(c, S(a, "@publication", name));
                    // The snapshot is marked ready at once and nothing runs, whereas SQL Server
                    // starts the Snapshot Agent job and returns before the snapshot exists.
                    c.Scalar("UPDATE main.__mergepublications SET snapshot_ready = 1 WHERE name = @a0", S(a, "@publication"));
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>BACKUP DATABASE x TO DISK = path [WITH ..., NAME = name]: a real copy of the database
        /// (VACUUM INTO, replacing the file) and a row in the backup history that msdb's tables show.</summary>
        void Backup(Ctx c, int s, int e)
        {
            var t = c.T;
            Func<int, string> value = j => j < e ? (t[j].K == TK.Var ? Fn.S(c.Get(t[j].T).Value) : t[j].T) : throw SqlError.Near(null);
            if (!t[s + 1].W("DATABASE")) throw SqlError.Near(t[s + 1]);
            string db = value(s + 2);
            if (s + 5 >= e || !t[s + 3].W("TO") || !t[s + 4].W("DISK") || !t[s + 5].O("=")) throw SqlError.Near(t[Math.Min(s + 3, e - 1)]);
            string path = value(s + 6), backupName = null, description = null;
            int j = s + 7;
            while (j + 3 < e && t[j].O(",") && t[j + 1].W("DISK")) j += 4;
            if (j < e && !t[j].W("WITH")) throw SqlError.Near(t[j]);
            if (j < e)
                foreach (var r in TSql.Split(t, j + 1, e))
                {
                    // WITH options other than NAME and DESCRIPTION, such as INIT, FORMAT or
                    // COMPRESSION, are accepted and ignored.
                    if (t[r[0]].W("NAME") && r[1] - r[0] == 3) backupName = value(r[0] + 2);
                    if (t[r[0]].W("DESCRIPTION") && r[1] - r[0] == 3) description = value(r[0] + 2);
                }
            string real = DbName(db) ?? throw new SqlError(911, "Database '" + db + "' does not exist. Make sure that the name is entered correctly.");
            string full = null;
            try { full = Path.GetFullPath(path); } catch (Exception) { }
            if (full == null || !Directory.Exists(Path.GetDirectoryName(full)))
            {
                c.Out.Add(new Message { Number = 3201, Class = 16, Text = "Cannot open backup device '" + path + "'. Operating system error 3(The system cannot find the path specified.).", Line = t[s].Line });
                throw new SqlError(3013, "BACKUP DATABASE is terminating abnormally.");
            }
            var start = DateTime.Now;
            long pages;
            // An existing file is deleted and replaced here, whereas SQL Server appends a new
            // backup set to existing media by default (NOINIT). The file written is a SQLite
            // database copy, not a SQL Server backup format.
            if (File.Exists(full)) File.Delete(full);
            using (var src = new SqliteConnection("Data Source=" + DbPath(real)))
            {
                src.Open();
                var sc = new Ctx { C = src };
                pages = Convert.ToInt64(sc.Scalar("PRAGMA page_count"));
                sc.Scalar("VACUUM INTO @a0", full);
            }
            var end = DateTime.Now;
            long media = Convert.ToInt64(c.Scalar("SELECT ifnull(max(media_set_id), 0) + 1 FROM " + c.Srv + ".__backupset"));
            c.Scalar("INSERT INTO " + c.Srv + ".__backupset (media_set_id, name, description, database_name, type, backup_size, backup_start_date, backup_finish_date) "
                + "VALUES (@a0, @a1, @a2, @a3, 'D', @a4, @a5, @a6)", media, backupName, description, real, new FileInfo(full).Length, start, end);
            c.Scalar("INSERT INTO " + c.Srv + ".__backupmediafamily VALUES (@a0, 1, @a1)", media, path);
            double secs = Math.Max(0.001, (end - start).TotalSeconds);
            c.Out.Add(new Message { Number = 4035, Text = "Processed " + pages + " pages for database '" + real + "', file '" + real + "' on file 1.", Line = t[s].Line });
            c.Out.Add(new Message { Number = 3014, Text = string.Format(TSql.CI, "BACKUP DATABASE successfully processed {0} pages in {1:0.000} seconds ({2:0.000} MB/sec).",
                pages, secs, new FileInfo(full).Length / 1048576.0 / secs), Line = t[s].Line });
            c.Done(null);
        }

        static string DefName(string def)
        {
            var t = TSql.Lex(def);
            return t.Count > 0 && t[0].Ident && !Tr.IsConstraint(t[0]) ? t[0].T : null;
        }

        /// <summary>ALTER TABLE: ADD columns or constraints, ALTER COLUMN, DROP COLUMN. SQLite
        /// cannot change a column, so the table is rebuilt with its data, indexes and triggers.</summary>
        void AlterTable(Ctx c, int s, int e)
        {
            var t = c.T;
            if (!t[s + 1].W("TABLE") || s + 2 >= e) throw SqlError.Near(t[Math.Min(s + 1, e - 1)]);
            var tr = new Tr(c, t);
            var parts = tr.Chain(s + 2, e, out int j);
            string table = parts[parts.Count - 1];
            string real = c.Scalar("SELECT name FROM main.sqlite_master m WHERE type = 'table' AND name = @a0 COLLATE NOCASE" + UserTable, table) as string
                ?? throw new SqlError(4902, "Cannot find the object \"" + table + "\" because it does not exist or you do not have permissions.");
            j++;
            // WITH CHECK and WITH NOCHECK are skipped without effect. Added constraints are not
            // checked against existing rows the way SQL Server checks them under WITH CHECK.
            if (j + 1 < e && t[j].W("WITH") && (t[j + 1].W("CHECK") || t[j + 1].W("NOCHECK"))) j += 2;
            if (j >= e) throw SqlError.Near(null);
            if (t[j].W("ADD"))
            {
                var cols = new List<string>();
                var constraints = new List<string>();
                foreach (var r in TSql.Split(t, j + 1, e))
                {
                    if (Tr.IsConstraint(t[r[0]]))
                        constraints.Add(tr.Run(r[0], r[1]));
                    else
                    {
                        string def = tr.ColumnDef(r[0], r[1], out string identity, out bool notNull, out bool hasDefault);
                        // Adding an IDENTITY column is rejected here as a syntax error, while SQL
                        // Server allows it and fills the existing rows with identity values.
                        if (identity != null) throw SqlError.Near(t.Skip(r[0]).First(x => x.W("IDENTITY")));
                        // As in SQL Server, a NOT NULL column without a default can be added only
                        // to an empty table; the row count is taken before the table is rebuilt.
                        if (notNull && !hasDefault && Convert.ToInt64(c.Scalar("SELECT count(*) FROM " + TSql.QI(real))) > 0)
                            throw new SqlError(4901, "ALTER TABLE only allows columns to be added that can contain nulls, or have a DEFAULT definition specified, or the column being added "
                                + "is an identity or timestamp column, or alternatively if none of the previous conditions are satisfied the table must be empty to allow addition of this column. "
                                + "Column '" + t[r[0]].T + "' cannot be added to non-empty table '" + real + "' because it does not satisfy these conditions.");
                        cols.Add(def);
                    }
                }
                Rebuild(c, real, defs =>
                {
                    int at = defs.FindIndex(x => DefName(x) == null);
                    defs.InsertRange(at < 0 ? defs.Count : at, cols);
                    defs.AddRange(constraints);
                });
            }
            else if (t[j].W("ALTER") && j + 2 < e && t[j + 1].W("COLUMN"))
            {
                string col = t[j + 2].T;
                int k = j + 3;
                string type = tr.TypeText(ref k, e);
                bool notNull = false;
                for (; k < e; k++)
                    if (t[k].W("NOT") && k + 1 < e && t[k + 1].W("NULL")) { notNull = true; k++; }
                    else if (t[k].W("COLLATE")) k++;
                    else if (!t[k].W("NULL")) throw SqlError.Near(t[k]);
                Rebuild(c, real, defs =>
                {
                    int i = defs.FindIndex(x => col.Equals(DefName(x), StringComparison.OrdinalIgnoreCase));
                    if (i < 0) throw new SqlError(4924, "ALTER TABLE ALTER COLUMN failed because column '" + col + "' does not exist in table '" + real + "'.");
                    defs[i] = AlterDef(defs[i], type, notNull);
                });
            }
            else if (t[j].W("DROP") && j + 1 < e && t[j + 1].W("COLUMN"))
            {
                // Each column is dropped with SQLite's own DROP COLUMN. Its rules for columns used
                // by indexes or constraints differ from the dependency errors that SQL Server
                // raises.
                foreach (var r in TSql.Split(t, j + 2, e)) c.NonQuery("ALTER TABLE " + TSql.QI(real) + " DROP COLUMN " + TSql.QI(t[r[0]].T));
            }
            else throw SqlError.Near(t[j]);
            c.Done(null);
        }

        /// <summary>A stored column definition with a new type and nullability; its identity, default and
        /// other constraints stay.</summary>
        static string AlterDef(string def, string type, bool notNull)
        {
            var t = TSql.Lex(def);
            int j = 2;
            if (j < t.Count && t[j].O("(")) j = TSql.Match(t, j, t.Count) + 1;
            string identity = null;
            if (j < t.Count && t[j].W("IDENTITY")) { int m = TSql.Match(t, j + 1, t.Count); identity = def.Substring(t[j].P, t[m].E - t[j].P); j = m + 1; }
            var rest = new List<string>();
            for (int d = 0; j < t.Count; j++)
            {
                d += t[j].O("(") ? 1 : t[j].O(")") ? -1 : 0;
                if (d == 0 && t[j].W("NOT") && j + 1 < t.Count && t[j + 1].W("NULL")) j++;
                else if (d == 0 && t[j].W("COLLATE")) j++;
                else if (!(d == 0 && t[j].W("NULL"))) rest.Add(def.Substring(t[j].P, t[j].E - t[j].P));
            }
            return TSql.QI(t[0].T) + " " + type + (identity != null ? " " + identity : "") + (TSql.IsCharType(type) ? " COLLATE NOCASE" : "")
                + (notNull && identity == null ? " NOT NULL" : "") + (rest.Count > 0 ? " " + string.Join(" ", rest) : "");
        }

        static void Rebuild(Ctx c, string table, Action<List<string>> edit)
        {
            string sql = (string)c.Scalar("SELECT sql FROM main.sqlite_master WHERE type = 'table' AND name = @a0", table);
            var t = TSql.Lex(sql);
            int open = t.FindIndex(x => x.O("(")), close = TSql.Match(t, open, t.Count);
            var defs = TSql.Split(t, open + 1, close).Select(r => sql.Substring(t[r[0]].P, t[r[1] - 1].E - t[r[0]].P)).ToList();
            edit(defs);
            var others = new List<string>();
            using (var cmd = c.Cmd("SELECT sql FROM main.sqlite_master WHERE tbl_name = @a0 AND type IN ('index', 'trigger') AND sql IS NOT NULL",
                new Dictionary<string, object> { { "@a0", table } }))
            using (var r = cmd.ExecuteReader()) while (r.Read()) others.Add(r.GetString(0));
            Func<string, List<string>> columns = n =>
            {
                var l = new List<string>();
                using (var cmd = c.Cmd("SELECT name FROM pragma_table_info(@a0, 'main')", new Dictionary<string, object> { { "@a0", n } }))
                using (var r = cmd.ExecuteReader()) while (r.Read()) l.Add(r.GetString(0));
                return l;
            };
            var old = columns(table);
            c.NonQuery("PRAGMA legacy_alter_table = ON; SAVEPOINT rebuild");
            try
            {
                c.NonQuery("CREATE TABLE main.\"__rebuild\" (" + string.Join(", ", defs) + ")");
                string cols = string.Join(", ", columns("__rebuild").Where(x => old.Contains(x, StringComparer.OrdinalIgnoreCase)).Select(TSql.QI));
                c.NonQuery("INSERT INTO main.\"__rebuild\" (" + cols + ") SELECT " + cols + " FROM main." + TSql.QI(table));
                c.NonQuery("DROP TABLE main." + TSql.QI(table) + "; ALTER TABLE main.\"__rebuild\" RENAME TO " + TSql.QI(table));
                foreach (var o in others) c.NonQuery(o);
                c.NonQuery("RELEASE rebuild");
            }
            catch
            {
                c.NonQuery("ROLLBACK TO rebuild; RELEASE rebuild");
                throw;
            }
            finally
            {
                c.NonQuery("PRAGMA legacy_alter_table = OFF");
            }
        }
    }
}
