/*
 * Serves the example web site through fastcgi-mono-server4 behind nginx on free loopback ports and
 * posts JSON to it, checking that answers are compressed as Accept-Encoding asks only when the
 * request is JSON. Post retries until both servers answer and returns the Content-Encoding with
 * the decoded body. A second test checks that removing an authentication setting goes by its key.
 */
using Rennora.Web.Security;

namespace Tests.Web
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Compression;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using Xunit;

    public class JsonModuleTests
    {
        /// <summary>
        /// The answer echoes the posted {"a":1} under request.
        /// </summary>
        const string Answer = "{\"realm\":\"Rennora Example\",\"cacheTimeout\":30,\"request\":{\"a\":1}}";

        [Fact]
        public void L15_JsonModule_compresses_json_answers_in_the_example_site()
        {
            string site = Path.Combine(SqlServerStandInFixture.Root, "examples", "Web");
            int http = FreePort(), fastCgi = FreePort();
            // A copy of nginx.conf with ports 8080 and 9000 replaced is written under obj, leaving
            // the site's own file unchanged.
            File.WriteAllText(Path.Combine(site, "obj", "nginx-test.conf"), File.ReadAllText(Path.Combine(site, "nginx.conf"))
                .Replace("8080", http.ToString()).Replace("9000", fastCgi.ToString()));
            // Both servers start in the background without a readiness check; Post's retries cover
            // their startup.
            Process mono = Process.Start("fastcgi-mono-server4", "--applications=/:" + site + " --socket=tcp:127.0.0.1:" + fastCgi);
            Process nginx = Process.Start("nginx", "-p " + site + " -e stderr -c obj/nginx-test.conf");
            try
            {
                string url = "http://127.0.0.1:" + http + "/json.ashx";
                Assert.Equal("gzip:" + Answer, Post(url, "application/json", "gzip"));
                // A charset parameter still counts as JSON.
                Assert.Equal("deflate:" + Answer, Post(url, "application/json; charset=utf-8", "deflate"));
                // text/plain is not compressed although gzip is accepted; the missing header
                // becomes an empty prefix before the colon.
                Assert.Equal(":" + Answer, Post(url, "text/plain", "gzip"));
            }
            finally
            {
                nginx.Kill();
                mono.Kill();
            }
        }

        [Fact]
        public void L15_AuthenticationSettings_RemoveTakesTheElementsKey()
        {
            var settings = new AuthenticationSettingsConfigurationElementCollection();
            settings.Add(new AuthenticationSettingConfigurationElement { key = "loginUrl" });
            settings.Add(new AuthenticationSettingConfigurationElement { key = "timeout" });
            // A new element with the same key removes the stored one, taking the count from 2 to
            // 1.
            settings.Remove(new AuthenticationSettingConfigurationElement { key = "timeout" });
            Assert.Equal(1, settings.Count);
        }

        static int FreePort()
        {
            // Port 0 lets the system choose a free port, which is read back and released for the
            // servers to take.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // Returns the answer's Content-Encoding, a colon, and the body decoded by it.
        static string Post(string url, string contentType, string acceptEncoding)
        {
            // The filter catches WebException only while attempt is below 120, so after 121 tries
            // and 120 pauses of 500 ms, about 60 seconds, the last failure propagates.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "POST";
                    request.ContentType = contentType;
                    request.Headers["Accept-Encoding"] = acceptEncoding;
                    byte[] body = Encoding.UTF8.GetBytes("{\"a\":1}");
                    using (Stream stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        string encoding = response.Headers["Content-Encoding"];
                        Stream stream = response.GetResponseStream();
                        // A null Content-Encoding matches neither branch, so the body is read as
                        // sent.
                        if (encoding == "gzip") stream = new GZipStream(stream, CompressionMode.Decompress);
                        if (encoding == "deflate") stream = new DeflateStream(stream, CompressionMode.Decompress);
                        using (StreamReader reader = new StreamReader(stream)) return encoding + ":" + reader.ReadToEnd();
                    }
                }
                catch (WebException) when (attempt < 120)
                {
                    Thread.Sleep(500);
                }
            }
        }
    }
}
