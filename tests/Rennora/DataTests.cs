/*
 * Tests for Rennora.Data. ConnectionManager's connection name is checked for different principals,
 * and DataException is checked for taking messages from resources by key. Most of the file checks
 * how Mapper copies reader columns into members marked with MapProperty or MapSubProperties, and
 * how DBParameterAttributeMapper fills a SqlParameter. Read builds a one-row table from fixed
 * values, and Reader.Wrap puts it behind a RealProxy so that an unknown column raises
 * IndexOutOfRangeException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Security.Principal;
using System.Threading;
using Rennora.Data;
using Rennora.Data.Mapping;
using Rennora.Security;
using Xunit;
using DataException = Rennora.Data.DataException;

namespace Tests.Rennora
{
    public class DataTests
    {
        [Fact]
        public void L4_ConnectionName_PerUser_DataExceptionFromResources()
        {
            // The test replaces the thread principal, so it is saved and restored in finally.
            IPrincipal saved = Thread.CurrentPrincipal;
            try
            {
                Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("anon"), null);
                ConnectionManager.CurrentConnectionName = "ignored";
                // For a plain GenericPrincipal the setter is ignored and the default name
                // solnovexDB comes back.
                Assert.Equal("solnovexDB", ConnectionManager.CurrentConnectionName);
                Thread.CurrentPrincipal = new ProfilePrincipal(new GenericIdentity("bob"), null);
                Assert.Equal("solnovexDB", ConnectionManager.CurrentConnectionName);
                ConnectionManager.CurrentConnectionName = "bobDB";
                // A ProfilePrincipal also starts with the default, but for it the setter takes
                // effect.
                Assert.Equal("bobDB", ConnectionManager.CurrentConnectionName);
            }
            finally
            {
                Thread.CurrentPrincipal = saved;
            }
            Assert.Equal("No data found.", new DataException(new object[0], DataException.NoDataFound).Message);
            // A key missing from the resources makes the constructor throw ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => new DataException(new object[0], "NO_SUCH_KEY"));
        }

        public class Address { public string City; public string Zip { get; set; } }

        public class Person
        {
            /// <summary>
            /// Trim and ForceUpper together turn " ann " into "ANN".
            /// </summary>
            [MapProperty("NAME", Trim = true, ForceUpper = true)] public string Name;
            [MapProperty("AGE")] public int Age { get; set; }
            [MapProperty("ACTIVE")] public bool Active;
            /// <summary>
            /// The false argument makes the column optional: NOTE is in no reader here and Note
            /// stays null, whereas Strict's required MISSING column throws
            /// MappingRequiredException.
            /// </summary>
            [MapProperty("SITE", false)] public Uri Site;
            [MapProperty("NOTE", false)] public string Note;
        }

        public class Customer
        {
            /// <summary>
            /// Each MapSubProperties maps a column into a member of an Address object that the
            /// initializer already created; Home takes only ZIP.
            /// </summary>
            [MapSubProperties("City", "CITY"), MapSubProperties("Zip", "ZIP")] public Address Address = new Address();
            [MapSubProperties("Zip", "ZIP")] public Address Home { get; set; } = new Address();
            [MapProperty("NAME")] public string Name;
        }

        public class Flags
        {
            [MapProperty("OPEN")] public bool Open { get; set; }
            [MapProperty("SHUT")] public bool Shut;
        }

        public class Strict { [MapProperty("MISSING")] public string Value; }

        public class Lookup
        {
            /// <summary>
            /// Supplies the name, type, size and direction for a parameter built from Code.
            /// </summary>
            [DBParameter("Code", DbType.String, 10, ParameterDirection.Input)] public string Code { get; set; }
        }

        static IDataReader Read(params string[] columns)
        {
            // Every column a test may ask for, with fixed values; any other name makes values[c]
            // throw KeyNotFoundException. Column types follow the values, so ACTIVE is the string
            // "Y".
            var values = new Dictionary<string, object> { { "NAME", " ann " }, { "AGE", 42 }, { "ACTIVE", "Y" }, { "SITE", "http://x.org/" }, { "CITY", "Oslo" }, { "ZIP", "0150" } };
            var table = new DataTable();
            foreach (string c in columns) table.Columns.Add(c, values[c].GetType());
            table.Rows.Add(columns.Select(c => values[c]).ToArray());
            return Reader.Wrap(table);
        }

        /// <summary>
        /// Gives IDataReader's IndexOutOfRangeException for an unknown column, as SqlDataReader does;
        /// DataTableReader throws ArgumentException instead.
        /// </summary>
        class Reader : RealProxy
        {
            readonly IDataReader inner;
            Reader(IDataReader inner) : base(typeof(IDataReader)) { this.inner = inner; }
            public static IDataReader Wrap(DataTable table) { return (IDataReader)new Reader(table.CreateDataReader()).GetTransparentProxy(); }
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                // Each IDataReader call is forwarded to the DataTableReader by reflection; the
                // TargetInvocationException is unwrapped, and an ArgumentException becomes an
                // IndexOutOfRangeException with the same message.
                try { return new ReturnMessage(call.MethodBase.Invoke(inner, call.Args), null, 0, null, call); }
                catch (TargetInvocationException e) { return new ReturnMessage(e.InnerException is ArgumentException ? new IndexOutOfRangeException(e.InnerException.Message) : e.InnerException, call); }
            }
        }

        [Fact]
        public void L5_Mapper_ReaderToObject_Callbacks_SubProperties_Values_Parameters()
        {
            // The callback builds a Uri from SITE's string, which gives Host x.org.
            Mapper.RegisterSetterTranslationCallback(typeof(Uri), v => new Uri((string)v));
            var person = new Person();
            // ACTIVE holds the string "Y", and Active still ends up true.
            Assert.True(Mapper.MapDataReaderToObject(Read("NAME", "AGE", "ACTIVE", "SITE"), person));
            Assert.Equal("ANN", person.Name);
            Assert.Equal(42, person.Age);
            Assert.True(person.Active);
            Assert.Equal("x.org", person.Site.Host);
            Assert.Null(person.Note);

            var customer = new Customer();
            // ZIP fills both Address.Zip and Home.Zip, so one column can feed several members.
            Assert.True(Mapper.MapDataReaderToObject(Read("NAME", "AGE", "ACTIVE", "SITE", "CITY", "ZIP"), customer));
            Assert.Equal("Oslo", customer.Address.City);
            Assert.Equal("0150", customer.Address.Zip);
            Assert.Equal("0150", customer.Home.Zip);

            // The single-value calls find members by column name, not member name: "AGE" reaches
            // Age, and an unknown column gives false.
            Assert.True(Mapper.MapValueToObjectProperty(person, "AGE", 7));
            object value;
            Assert.True(Mapper.MapValueFromObjectProperty(person, "AGE", out value));
            Assert.Equal(7, value);
            Assert.False(Mapper.MapValueToObjectProperty(person, "NOPE", 1));
            Assert.Throws<MappingRequiredException>(() => Mapper.MapDataReaderToObject(Read("NAME"), new Strict()));

            var parameter = new SqlParameter();
            // The prefix "@" is put before the attribute's name to give @Code, and the size 10
            // comes from the attribute.
            Assert.True(DBParameterAttributeMapper.MapAttributeToParameter(new Lookup { Code = "A1" }, "Code", parameter, "@"));
            Assert.Equal("@Code", parameter.ParameterName);
            Assert.Equal("A1", parameter.Value);
            Assert.Equal(10, parameter.Size);
        }

        [Fact]
        public void L5_Mapper_BoolValuesAreTakenAsTheyAre()
        {
            object open, shut;
            Assert.True(Mapper.MapValueFromObjectProperty(new Flags { Open = true, Shut = true }, "OPEN", out open));
            Assert.True(Mapper.MapValueFromObjectProperty(new Flags { Open = true, Shut = true }, "SHUT", out shut));
            // Read back from the object, both members come out as the bool true.
            Assert.Equal(new object[] { true, true }, new[] { open, shut });

            var table = new DataTable();
            table.Columns.Add("OPEN", typeof(bool));
            table.Columns.Add("SHUT", typeof(string));
            table.Rows.Add(true, "Y");
            var flags = new Flags();
            // OPEN is a bool column and SHUT a string column holding "Y", yet both bool members
            // end up true.
            Assert.True(Mapper.MapDataReaderToObject(Reader.Wrap(table), flags));
            Assert.True(flags.Open);
            Assert.True(flags.Shut);
        }
    }
}
