/*
 * Prints the results of a series of Rennora library calls: string and number helpers, a generated
 * key used to encrypt and decrypt a string, an XML round trip of a SerializableDictionary, and a
 * cache entry that is set, read and removed.
 */
namespace LibraryExample
{
    using System;
    using System.IO;
    using System.Xml.Serialization;
    using Rennora.Caching;
    using Rennora.Collections.Generic;
    using Rennora.Cryptography;
    using Rennora.Utility;

    /// <summary>
    /// Calls a few jobs of the Rennora library and prints what they return.
    /// </summary>
    class Program
    {
        static void Main()
        {
            Console.WriteLine("StringUtils.SubString(\"Rennora library\", 0, 6): " + StringUtils.SubString("Rennora library", 0, 6));
            Console.WriteLine("StringUtils.GetBoolAsYNString(true): " + StringUtils.GetBoolAsYNString(true));
            Console.WriteLine("StringUtils.FormatForHTML(\"<b>x</b>\"): " + StringUtils.FormatForHTML("<b>x</b>"));
            Console.WriteLine("NumericUtils.Round(2.345, 2): " + NumericUtils.Round(2.345, 2));
            Console.WriteLine("NumericUtils.SafeInt(\"abc\", -1): " + NumericUtils.SafeInt("abc", -1));

            // DecryptString is given the same key that EncryptString used.
            string key = KeyGenerator.CreateKey(8);
            string secret = Cryptography.EncryptString("Rennora secret", key);
            Console.WriteLine("KeyGenerator.CreateKey(8): " + key);
            Console.WriteLine("Cryptography.EncryptString: " + secret);
            Console.WriteLine("Cryptography.DecryptString: " + Cryptography.DecryptString(secret, key));

            SerializableDictionary<string, int> sizes = new SerializableDictionary<string, int>();
            sizes.Add("small", 1);
            sizes.Add("large", 100);
            // One serializer, built for the closed generic type, writes the dictionary and then
            // reads it back from the text it wrote.
            XmlSerializer serializer = new XmlSerializer(typeof(SerializableDictionary<string, int>));
            StringWriter xml = new StringWriter();
            serializer.Serialize(xml, sizes);
            Console.WriteLine("SerializableDictionary as XML:" + Environment.NewLine + xml);
            SerializableDictionary<string, int> read = (SerializableDictionary<string, int>)serializer.Deserialize(new StringReader(xml.ToString()));
            Console.WriteLine("read back: small=" + read["small"] + ", large=" + read["large"]);

            // This is ICache's TimeSpan overload, so the entry gets a one-minute sliding
            // expiration.
            CacheManager.Cache.Set("greeting", "hello from the cache", TimeSpan.FromMinutes(1));
            Console.WriteLine("CacheManager.Cache.Get(\"greeting\"): " + CacheManager.Cache.Get("greeting"));
            CacheManager.Cache.Remove("greeting");
            // Get returns object, and concatenating null would print nothing, so ?? substitutes
            // "(null)" to make a null result visible.
            Console.WriteLine("after Remove: " + (CacheManager.Cache.Get("greeting") ?? "(null)"));
        }
    }
}
