/*
 * Tests for Rennora's core helpers. It covers the shared cache behind CacheManager with
 * dependencies and expirations, and XmlSerializer round trips of SerializableDictionary. It also
 * covers UniqueList dropping duplicates, NameValuePairCollection matching keys without regard to
 * case, and ReflectionUtils reading and setting properties. The last test also has two threads
 * make first property lookups across many types at once.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Rennora.Caching;
using Rennora.Collections;
using Rennora.Collections.Generic;
using Rennora.Reflection;
using Xunit;

namespace Tests.Rennora
{
    public class CoreTests
    {
        [Fact]
        public void L1_Cache_SetGetRemove_ExpirationAndDependency()
        {
            // Under Mono, HttpRuntime hands the process's configuration to ASP.NET's, whose appSettings
            // are not the test assembly's; the wizard tests read those, so the client one is put back.
            FieldInfo configSystem = typeof(System.Configuration.ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            // Saved before touching the cache and put back in finally, whatever the assertions do.
            object clientConfiguration = configSystem.GetValue(null);
            try
            {
                // The same cache instance is returned each time, so its entries sit beside other
                // tests' entries; the L1. prefix keeps these keys apart.
                ICache cache = CacheManager.Cache;
                cache["L1.parent"] = "p";
                // L1.child depends on L1.parent, so removing the parent also evicts the child.
                cache.Set("L1.child", "c", new[] { "L1.parent" });
                cache.Set("L1.sliding", 5, TimeSpan.FromMinutes(5));
                // An absolute expiry already in the past makes the entry unreadable at once, while
                // the five-minute sliding entry outlives the test.
                cache.Set("L1.expired", 6, DateTime.Now.AddSeconds(-1));
                Assert.Same(cache, CacheManager.Cache);
                Assert.Equal("c", cache.Get("L1.child"));
                Assert.Equal(5, cache["L1.sliding"]);
                Assert.Null(cache.Get("L1.expired"));
                // Remove returns the value it removed.
                Assert.Equal("p", cache.Remove("L1.parent"));
                Assert.Null(cache.Get("L1.child"));
                // GetKey yields "Core-Auth" for AuthenticationCachePrefix, and an empty prefix is
                // refused with ArgumentNullException.
                Assert.Equal("Core-Auth", new DefaultKeyProvider(Constants.AuthenticationCachePrefix).GetKey());
                Assert.Throws<ArgumentNullException>(() => new DefaultKeyProvider(""));
            }
            finally { configSystem.SetValue(null, clientConfiguration); }
        }

        [Fact]
        public void L2_SerializableDictionary_XmlRoundTrip_UniqueList_NameValuePairs()
        {
            var dict = new SerializableDictionary<string, int> { { "a", 1 }, { "b", 2 } };
            var serializer = new XmlSerializer(typeof(SerializableDictionary<string, int>));
            var writer = new StringWriter();
            serializer.Serialize(writer, dict);
            var back = (SerializableDictionary<string, int>)serializer.Deserialize(new StringReader(writer.ToString()));
            Assert.Equal(2, back["b"]);
            Assert.Equal(2, back.Count);

            var list = new UniqueList<int>();
            // Duplicates are dropped within AddRange and by Add, keeping first-insertion order: 1,
            // 2, 1 followed by 2 leaves 1, 2.
            list.AddRange(new[] { 1, 2, 1 });
            list.Add(2);
            Assert.Equal(new[] { 1, 2 }, list);

            var pairs = new NameValuePairCollection();
            pairs.Add("Key", "1");
            // "KEY" overwrites the value of "Key" but keeps the original spelling, as GetKeys
            // shows, and a missing key reads as an empty string.
            pairs["KEY"] = "2";
            pairs["other"] = "3";
            Assert.Equal("2", pairs["key"]);
            Assert.Equal(string.Empty, pairs["missing"]);
            Assert.Equal(new[] { "Key", "other" }, pairs.GetKeys());
        }

        /// <summary>
        /// Name can be set, but Id has only a getter, so setting Id through ReflectionUtils fails.
        /// </summary>
        class Item
        {
            public string Name { get; set; }
            public int Id { get { return 7; } }
        }

        [Fact]
        public async Task L8_ReflectionUtils_SetAndGetProperty()
        {
            var item = new Item();
            object value;
            Assert.True(ReflectionUtils.SetPropertyValue(item, "Name", "x"));
            Assert.True(ReflectionUtils.GetPropertyValue(item, "Name", out value));
            Assert.Equal("x", value);
            // A read-only property gives false rather than throwing, and an unknown name gives
            // false with value left null.
            Assert.False(ReflectionUtils.SetPropertyValue(item, "Id", 1));
            Assert.False(ReflectionUtils.GetPropertyValue(item, "Missing", out value));
            Assert.Null(value);

            // Two threads make the first lookups on the same fresh types at once.
            Type[] types = new[] { typeof(Uri), typeof(System.Xml.XmlDocument), typeof(System.Data.DataSet), typeof(System.Web.HttpContext) }.SelectMany(t => t.Assembly.GetTypes()).ToArray();
            // LongRunning gives each task its own thread so the two loops overlap; "Length" is
            // looked up whether or not each type has it, the results are discarded, and the test
            // passes if neither task throws.
            Task[] lookups = Enumerable.Range(0, 2).Select(_ => Task.Factory.StartNew(() => { PropertyInfo p; foreach (Type t in types) ReflectionUtils.TryGetTypeProperty(t, "Length", out p); }, TaskCreationOptions.LongRunning)).ToArray();
            await Task.WhenAll(lookups);
        }
    }
}
