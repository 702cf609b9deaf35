// Part of the plain sqlpackage stand-in (see Program.cs): the plain subset of a .dacpac's model.xml
// (SqlTable with SqlSimpleColumn children and their SqlTypeSpecifier, SqlProcedure with its
// SqlSubroutineParameter children and BodyScript), and the publish of its differences.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace SqlPackageStandIn
{
    sealed class DacColumn
    {
        public string Name, Type, Size;
        public bool Nullable;

        public string Sql { get { return Size == null ? Type : Type + "(" + Size + ")"; } }

        public string Definition { get { return Bracket(Name) + " " + Sql + (Nullable ? " NULL" : " NOT NULL"); } }

        /// <summary>The size that the server reports when the model leaves it out.</summary>
        public string CanonicalSize
        {
            get
            {
                if (Size != null) return Size.ToLowerInvariant();
                switch (Type)
                {
                    case "decimal": case "numeric": return "18,0";
                    case "datetime2": case "time": case "datetimeoffset": return "7";
                    case "char": case "varchar": case "nchar": case "nvarchar": case "binary": case "varbinary": return "1";
                }
                return null;
            }
        }

        internal static string Bracket(string name) { return "[" + name.Replace("]", "]]") + "]"; }
    }

    sealed class DacTable
    {
        public string Schema, Name;
        public List<DacColumn> Columns = new List<DacColumn>();
        public string FullName { get { return DacColumn.Bracket(Schema) + "." + DacColumn.Bracket(Name); } }
    }

    sealed class DacProcedure
    {
        public string Schema, Name, Parameters, Body;
        public string FullName { get { return DacColumn.Bracket(Schema) + "." + DacColumn.Bracket(Name); } }
        public string Script(string verb) { return verb + " PROCEDURE " + FullName + Parameters + "\r\nAS\r\n" + Body; }
    }

    sealed class DacModel
    {
        public List<DacTable> Tables = new List<DacTable>();
        public List<DacProcedure> Procedures = new List<DacProcedure>();

        public static DacModel Load(string path)
        {
            if (!File.Exists(path)) throw new FileNotFoundException("The package file was not found: " + path, path);
            XDocument document;
            using (var zip = new ZipArchive(File.OpenRead(path), ZipArchiveMode.Read))
            {
                // Only model.xml is read from the package. The real SqlPackage also runs the pre-
                // and post-deployment scripts that a .dacpac may carry, and this code ignores
                // them.
                var entry = zip.Entries.FirstOrDefault(e => e.FullName.Equals("model.xml", StringComparison.OrdinalIgnoreCase));
                if (entry == null) throw new InvalidDataException("The package holds no model.xml: " + path);
                using (var stream = entry.Open()) document = XDocument.Load(stream);
            }
            var ns = document.Root.Name.Namespace;
            var model = new DacModel();
            foreach (var element in document.Root.Elements(ns + "Model").Elements(ns + "Element"))
            {
                var name = NameParts(element);
                // Element types other than SqlTable and SqlProcedure fall through and are never
                // published. The real SqlPackage also deploys the views, functions, indexes,
                // constraints and other objects in the model.
                switch ((string)element.Attribute("Type"))
                {
                    case "SqlTable":
                        var table = new DacTable { Schema = name[0], Name = name[1] };
                        foreach (var column in Children(element, "Columns"))
                        {
                            // Computed and other non-simple columns throw here, whereas the real
                            // SqlPackage deploys them.
                            if ((string)column.Attribute("Type") != "SqlSimpleColumn") throw new NotSupportedException("Only plain columns are supported: " + (string)column.Attribute("Name"));
                            var type = TypeOf(column);
                            table.Columns.Add(new DacColumn { Name = NameParts(column).Last(), Type = type.Key, Size = type.Value, Nullable = Property(column, "IsNullable") != "False" });
                        }
                        model.Tables.Add(table);
                        break;
                    case "SqlProcedure":
                        var parameters = Children(element, "Parameters").Select(p =>
                        {
                            var type = TypeOf(p);
                            return NameParts(p).Last() + " " + (type.Value == null ? type.Key : type.Key + "(" + type.Value + ")") + (Property(p, "IsOutput") == "True" ? " OUTPUT" : "");
                        }).ToList();
                        var body = element.Elements(ns + "Property").FirstOrDefault(p => (string)p.Attribute("Name") == "BodyScript");
                        if (body == null) throw new InvalidDataException("Procedure without BodyScript: " + (string)element.Attribute("Name"));
                        model.Procedures.Add(new DacProcedure
                        {
                            Schema = name[0],
                            Name = name[1],
                            Parameters = parameters.Count == 0 ? "" : "\r\n    " + string.Join(",\r\n    ", parameters),
                            Body = ((string)body.Element(ns + "Value") ?? (string)body.Attribute("Value")).Trim()
                        });
                        break;
                }
            }
            return model;
        }

        static string[] NameParts(XElement element)
        {
            return Regex.Matches((string)element.Attribute("Name") ?? "", @"\[((?:[^\]]|\]\])*)\]").Cast<Match>().Select(m => m.Groups[1].Value.Replace("]]", "]")).ToArray();
        }

        static IEnumerable<XElement> Children(XElement element, string relationship)
        {
            var ns = element.Name.Namespace;
            return element.Elements(ns + "Relationship").Where(r => (string)r.Attribute("Name") == relationship).Elements(ns + "Entry").Elements(ns + "Element");
        }

        static string Property(XElement element, string name)
        {
            return element.Elements(element.Name.Namespace + "Property").Where(p => (string)p.Attribute("Name") == name).Select(p => (string)p.Attribute("Value")).FirstOrDefault();
        }

        /// <summary>The built-in type's name and its size ("50", "max", "18,2", "3"), or null.</summary>
        static KeyValuePair<string, string> TypeOf(XElement owner)
        {
            var ns = owner.Name.Namespace;
            var specifier = owner.Descendants(ns + "Element").FirstOrDefault(e => (string)e.Attribute("Type") == "SqlTypeSpecifier");
            var reference = specifier?.Descendants(ns + "References").FirstOrDefault();
            if (reference == null) throw new InvalidDataException("No type for " + (string)owner.Attribute("Name"));
            string type = NameParts(reference).Last().ToLowerInvariant(), length = Property(specifier, "Length"), precision = Property(specifier, "Precision"), scale = Property(specifier, "Scale");
            string size = Property(specifier, "IsMax") == "True" ? "max" : length ?? (precision != null ? precision + "," + (scale ?? "0") : scale);
            return new KeyValuePair<string, string>(type, size);
        }
    }

    /// <summary>Reads the target through INFORMATION_SCHEMA and brings it to the model.</summary>
    sealed class Publisher
    {
        readonly SqlConnection connection;
        readonly int timeout;
        readonly bool drop;
        readonly Action<string> report;

        public Publisher(SqlConnection connection, int timeout, bool drop, Action<string> report)
        {
            this.connection = connection;
            this.timeout = timeout;
            this.drop = drop;
            this.report = report;
        }

        /// <summary>
        /// By default the real SqlPackage stops a publish that could lose data. Here, ALTER COLUMN
        /// and DROP statements run with no such check.
        /// </summary>
        public void Publish(DacModel model)
        {
            var tables = new Dictionary<string, Dictionary<string, object[]>>(StringComparer.OrdinalIgnoreCase);
            foreach (var row in Query("SELECT TABLE_SCHEMA, TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'BASE TABLE'"))
                tables[Key(row[0], row[1])] = new Dictionary<string, object[]>(StringComparer.OrdinalIgnoreCase);
            foreach (var row in Query("SELECT TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE, DATETIME_PRECISION, IS_NULLABLE FROM INFORMATION_SCHEMA.COLUMNS"))
            {
                Dictionary<string, object[]> columns;
                if (tables.TryGetValue(Key(row[0], row[1]), out columns)) columns[(string)row[2]] = row;
            }
            var procedures = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var row in Query("SELECT ROUTINE_SCHEMA, ROUTINE_NAME, ROUTINE_DEFINITION FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_TYPE = 'PROCEDURE'"))
                procedures[Key(row[0], row[1])] = row[2];

            foreach (var table in model.Tables)
            {
                Dictionary<string, object[]> columns;
                if (!tables.TryGetValue(table.FullName, out columns))
                {
                    Execute("Creating Table " + table.FullName + "...",
                        "CREATE TABLE " + table.FullName + " (\r\n    " + string.Join(",\r\n    ", table.Columns.Select(c => c.Definition)) + "\r\n)");
                    continue;
                }
                foreach (var column in table.Columns)
                {
                    object[] current;
                    if (!columns.TryGetValue(column.Name, out current))
                        Execute("Adding Column " + table.FullName + "." + DacColumn.Bracket(column.Name) + "...",
                            "ALTER TABLE " + table.FullName + " ADD " + column.Definition);
                    else if (Differs(column, current))
                        Execute(string.Format("Altering Column {0}.{1} ({2} to {3})...", table.FullName, DacColumn.Bracket(column.Name), TargetType(current), column.Sql + (column.Nullable ? " NULL" : " NOT NULL")),
                            "ALTER TABLE " + table.FullName + " ALTER COLUMN " + column.Definition);
                }
                if (drop)
                    foreach (var name in columns.Keys.Where(n => !table.Columns.Any(c => c.Name.Equals(n, StringComparison.OrdinalIgnoreCase))).ToList())
                        Execute("Dropping Column " + table.FullName + "." + DacColumn.Bracket(name) + "...",
                            "ALTER TABLE " + table.FullName + " DROP COLUMN " + DacColumn.Bracket(name));
            }

            foreach (var procedure in model.Procedures)
            {
                object definition;
                if (!procedures.TryGetValue(procedure.FullName, out definition))
                    Execute("Creating Procedure " + procedure.FullName + "...", procedure.Script("CREATE"));
                else if (!(definition is string) || Normalize((string)definition) != Normalize(procedure.Script("CREATE")))
                    Execute("Altering Procedure " + procedure.FullName + "...", procedure.Script("ALTER"));
            }

            if (!drop) return;
            foreach (var name in procedures.Keys.Where(n => !model.Procedures.Any(p => p.FullName.Equals(n, StringComparison.OrdinalIgnoreCase))).ToList())
                Execute("Dropping Procedure " + name + "...", "DROP PROCEDURE " + name);
            foreach (var name in tables.Keys.Where(n => !model.Tables.Any(t => t.FullName.Equals(n, StringComparison.OrdinalIgnoreCase))).ToList())
                Execute("Dropping Table " + name + "...", "DROP TABLE " + name);
        }

        static string Key(object schema, object name)
        {
            return DacColumn.Bracket((string)schema) + "." + DacColumn.Bracket((string)name);
        }

        /// <summary>Columns: schema, table, column, type, length, precision, scale, datetime precision, nullable.</summary>
        static string TargetSize(object[] row)
        {
            Func<int, string> number = i => row[i] is DBNull || row[i] == null ? null : Convert.ToInt32(row[i]).ToString();
            switch (((string)row[3]).ToLowerInvariant())
            {
                case "char": case "varchar": case "nchar": case "nvarchar": case "binary": case "varbinary":
                    return number(4) == "-1" ? "max" : number(4);
                case "decimal": case "numeric":
                    return number(5) == null ? null : number(5) + "," + (number(6) ?? "0");
                case "datetime2": case "time": case "datetimeoffset":
                    return number(7);
            }
            return null;
        }

        static string TargetType(object[] row)
        {
            var size = TargetSize(row);
            return ((string)row[3]).ToLowerInvariant() + (size == null ? "" : "(" + size + ")") + ("NO".Equals(row[8] as string, StringComparison.OrdinalIgnoreCase) ? " NOT NULL" : " NULL");
        }

        /// <summary>A size that the server does not report counts as equal.</summary>
        static bool Differs(DacColumn column, object[] row)
        {
            var size = TargetSize(row);
            return !column.Type.Equals((string)row[3], StringComparison.OrdinalIgnoreCase)
                || (size != null && column.CanonicalSize != null && size != column.CanonicalSize)
                || column.Nullable == "NO".Equals(row[8] as string, StringComparison.OrdinalIgnoreCase);
        }

        static string Normalize(string script)
        {
            return Regex.Replace(Regex.Replace(script, @"^\s*(CREATE|ALTER)(\s+OR\s+ALTER)?\s+PROC(EDURE)?\s+", "", RegexOptions.IgnoreCase), @"\s+", " ").Trim().ToLowerInvariant();
        }

        List<object[]> Query(string sql)
        {
            var rows = new List<object[]>();
            using (var command = new SqlCommand(sql, connection) { CommandTimeout = timeout })
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
            return rows;
        }

        void Execute(string change, string sql)
        {
            report(change);
            using (var command = new SqlCommand(sql, connection) { CommandTimeout = timeout })
                command.ExecuteNonQuery();
        }
    }
}
