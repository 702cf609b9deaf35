/*
 * Checks Rennora utility helpers in memory, without database, files or network: each test builds
 * values, calls the helpers directly and compares exact results, including validator messages read
 * from resources and the SQL and connection strings the library composes. The nested OneTable,
 * Counter and Account types give the SQL generator, singleton provider and validator concrete
 * input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Rennora.Data;
using Rennora.Utility;
using Rennora.Utility.Collections;
using Rennora.Utility.Interop;
using Rennora.Utility.Patterns.Creational;
using Rennora.Utility.TaskTalk;
using Xunit;
using Message = Rennora.Utility.Collections.Message;

namespace Tests.Rennora
{
    public class UtilityTests
    {
        [Fact]
        public void L11_Collections_Messages_Parameters_Settings()
        {
            // Writing index 2 of an empty collection pads the gap with empty strings; the expected
            // array shows b lands second and Add appends c after it.
            var strings = new StringCollection(2);
            strings[2] = "b";
            strings.Add("c");
            Assert.Equal(new object[] { "", "b", "c" }, new List<object>(strings.InternalArray.ToArray()));

            // A message made from an exception takes the exception's text and counts as an error;
            // one made from a string is Information.
            var messages = new MessageCollection { new Message("info"), new Message(new InvalidOperationException("bad")) };
            Assert.Equal(Severity.Information, messages[0].Severity);
            Assert.Equal("bad", messages[1].Text);
            Assert.Equal(1, messages.ErrorCount);
            Assert.True(messages.HasErrors);

            var parameters = new ParameterCollection();
            parameters.Add(Parameter.IntParameter("Count", "n", 3));
            // No value is set, so AsString falls back to DefaultValue.
            parameters.Add(new Parameter("Name", "s", typeof(string)) { DefaultValue = "none" });
            Assert.Equal(3, parameters["Count"].AsInt);
            Assert.Equal("none", parameters[1].AsString);
            Assert.Null(parameters.FindItemByName("Other"));
            // A second parameter named Count is rejected with ArgumentException, and the count
            // stays at 2.
            Assert.Throws<ArgumentException>(() => parameters.Add(Parameter.IntParameter("Count", "n", 4)));
            Assert.Equal(2, parameters.Count);
            Assert.Equal("http://x/", new Parameter("Site", "u", typeof(Uri), new Uri("http://x/")).AsString);
            Assert.Null(new Parameter { AsString = null }.Value);
            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            var stream = new MemoryStream();
            formatter.Serialize(stream, parameters["Count"]);
            stream.Position = 0;
            Assert.Equal(3, ((Parameter)formatter.Deserialize(stream)).AsInt);
        }

        [Fact]
        public void L11_Settings_Rollback_ReturnsToTheCommittedState()
        {
            var settings = new SettingsCollection();
            settings["theme"] = "dark";
            // Commit records the current values as the state Rollback returns to and clears the
            // dirty flag.
            settings.Commit();
            Assert.False(settings.IsDirty);
            settings["theme"] = "light";
            Assert.Single(settings.GetDirtySettingsInCollection());
            settings.Rollback();
            Assert.Equal("dark", ((Setting)settings["theme"]).Value);
            Assert.False(settings.IsDirty);
            Assert.Empty(settings.GetDirtySettingsInCollection());
        }

        class OneTable : SqlGenerator
        {
            protected override string GetJoin() { return ""; }
            protected override string GetWhere()
            {
                var parts = new List<string>();
                // Each criterion becomes Property = 'Value', joined by AND: Status and open give
                // Status = 'open'.
                foreach (Criteria c in QueryToParse.Criteria) parts.Add(c.Property + " = '" + c.Value + "'");
                return string.Join(" AND ", parts);
            }
            public override string QuerySql { get { return "SELECT * FROM " + QueryToParse.System + " WHERE " + GetWhere(); } }
        }

        public class Counter { public int Calls; }

        [Fact]
        public void L12_Round_HalfUp_AlsoWhenTheDigitIsZero()
        {
            // Halves round away from zero: 3.5 to 4, 2.345 to 2.35, -2.345 to -2.35, and 1.05 to
            // 1.1 even though the kept digit is 0; 4.07 and 7.2 are ordinary cases. Results are
            // re-rounded to 9 places so binary residue cannot break equality.
            Assert.Equal(new[] { 8, 4, 1.1, 4.1, 2.35, 7, -2.35 }, new[] { NumericUtils.Round(7.6, 0), NumericUtils.Round(3.5, 0), NumericUtils.Round(1.05, 1),
                NumericUtils.Round(4.07, 1), NumericUtils.Round(2.345, 2), NumericUtils.Round(7.2, 0), NumericUtils.Round(-2.345, 2) }.Select(r => Math.Round(r, 9)));
        }

        [Fact]
        public void L12_Helpers()
        {
            // Fraction is the distance above the floor: -2.3 minus -3 gives 0.7, not -0.3.
            Assert.Equal(0.7, NumericUtils.Fraction(-2.3), 9);
            Assert.Equal(5, NumericUtils.SafeInt("abc", 5));
            Assert.Equal("", StringUtils.SafeString(DBNull.Value));
            // The third argument acts as an inclusive end index, so 1 to 3 gives ell; a negative
            // start and an end past the string clamp to the whole word, while a start past the end
            // or an end before the start gives an empty string.
            Assert.Equal("ell", StringUtils.SubString("hello", 1, 3));
            Assert.Equal("hello", StringUtils.SubString("hello", -4, 99));
            Assert.Equal("", StringUtils.SubString("hello", 7, 9) + StringUtils.SubString("hello", 3, 1));
            Assert.True(StringUtils.GetBoolFromYNString("y"));
            Assert.Equal("&lt;b&gt;", StringUtils.FormatForHTML("<b>"));

            var items = new List<KeyValuePair<int, string>> { new KeyValuePair<int, string>(2, "a"), new KeyValuePair<int, string>(1, "b"), new KeyValuePair<int, string>(2, "c") };
            // Keys 2, 1, 2 sort to b, a, c: the two entries with key 2 keep their order, so the
            // sort is stable.
            SortUtils.MergeSort(items, (x, y) => x.Key.CompareTo(y.Key));
            Assert.Equal("bac", string.Concat(items.ConvertAll(i => i.Value)));

            // StringBuilder is the default type and int is registered to List<int>, so Create(1)
            // builds a list while a string argument gets the default.
            var factory = new RegisteredTypeFactory(typeof(StringBuilder));
            factory.Register(typeof(int), typeof(List<int>));
            Assert.IsType<List<int>>(factory.Create(1));
            Assert.IsType<StringBuilder>(factory.Create("x"));

            Assert.Same(SingletonProvider<Counter>.Instance, SingletonProvider<Counter>.Instance);
            // A plain object is not a COM object, so ReleaseComObject returns false instead of
            // throwing.
            Assert.False(ComUtils.ReleaseComObject(new object()));

            var query = new Query { System = "Orders" };
            query.Criteria.Add(new Criteria("Status", "open"));
            Assert.Equal("SELECT * FROM Orders WHERE Status = 'open'", query.GenerateSQL(new OneTable()));
        }

        public class Account
        {
            [NotNullValidation] public string Name = "ann";
            [MaxStringLengthValidation(3)] public string Code = "ABC";
            [MinStringLengthValidation(2)] public string Pin = "12";
        }

        [Fact]
        public void L13_Validator_MessagesFromResources()
        {
            Assert.True(Validator.Validate(new Account()));
            // A null Code passes the maximum length check, while an empty Name fails
            // NotNullValidation; each message names the field, the limit and the offending value.
            Assert.True(Validator.Validate(new Account { Code = null }));
            Assert.Equal("Name is required.", Assert.Throws<ValidationException>(() => Validator.Validate(new Account { Name = "" })).Message);
            Assert.Equal("Code must be at most 3 characters long: 'ABCD' is too long.", Assert.Throws<ValidationException>(() => Validator.Validate(new Account { Code = "ABCD" })).Message);
            Assert.Equal("Pin must be at least 2 characters long: '1' is too short.", Assert.Throws<ValidationException>(() => Validator.Validate(new Account { Pin = "1" })).Message);
        }

        [Fact]
        public void L14_TaskTalk_Adapter_And_ConfigurationXml()
        {
            string user, password;
            // The factory key selects Oracle, which becomes Provider=MSDAORA.1; the factory entry
            // is dropped, the rest is kept, and user and password are also returned.
            Configuration config = AdoNetTASKTalkAdapter.ToConfiguration("factory=System.Data.OracleClient;User Id=a;Password=b", out user, out password);
            Assert.Equal("Provider=MSDAORA.1;User Id=a;Password=b", config.Database.ConnectionString);
            Assert.Equal(DatabaseType.dbOracle, config.Database.DatabaseType);
            Assert.Equal("a", user);
            Assert.Equal("b", password);
            Assert.Equal(DatabaseType.dbMSSQL, AdoNetTASKTalkAdapter.GetDatabaseType("unknown"));
            // Values are split at their first equals sign only, so uid=a=1 yields a=1; uid and pwd
            // serve as the user and password keys.
            AdoNetTASKTalkAdapter.ToConfiguration("uid=a=1;pwd=b=2", out user, out password);
            Assert.Equal("a=1 b=2", user + " " + password);

            var serializer = new XmlSerializer(typeof(Configuration));
            var writer = new StringWriter();
            serializer.Serialize(writer, config);
            // DatabaseType is written as the dbtype attribute holding the enum member's name, and
            // reads back as dbOracle.
            Assert.Contains("dbtype=\"dbOracle\"", writer.ToString());
            var back = (Configuration)serializer.Deserialize(new StringReader(writer.ToString()));
            Assert.Equal(DatabaseType.dbOracle, back.Database.DatabaseType);

            // BuildConnectionString replaces the connection string with the SQLOLEDB form and
            // switches the engine's type string to dbMSSQL.
            back.Database.BuildConnectionString(DatabaseType.dbMSSQL, "srv", "u", "p", "db");
            Assert.Equal("Provider=SQLOLEDB.1;User ID=u;Password=p;Persist Security Info=True;Data Source=srv;Initial Catalog=db", back.Database.ConnectionString);
            Assert.Equal("dbMSSQL", back.Database.Engine.DatabaseTypeString);
        }
    }
}
