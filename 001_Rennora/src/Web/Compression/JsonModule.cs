namespace Rennora.Web.Compression
{
    using System;
    using System.Web;
    using System.IO.Compression;
    using System.Globalization;
    using System.Text.RegularExpressions;

    /// <summary>
    /// JSON Compression
    /// </summary>
    public class JsonModule : IHttpModule {

        /// <summary>
        /// Dispose Http Module.
        /// </summary>
        public void Dispose() {
        }

        /// <summary>
        /// Initialize Http Module.
        /// </summary>
        /// <param name="app">Http Application.</param>
        public void Init(HttpApplication app) {
            // This runs before the handler writes output, so the filter wraps the whole response
            // body.
            app.PreRequestHandlerExecute += new EventHandler(Compress);
        }

        // Compression
        /// <summary>
        /// Compress content.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Arguments</param>
        private void Compress(Object sender, EventArgs e) {

            // The test below reads the request's content type. Only requests posted as JSON get a
            // compressed response.
            HttpApplication app = (HttpApplication)sender;
            HttpRequest request = app.Request;
            HttpResponse response = app.Response;

            // Check for JSON requests
            if (request.ContentType.ToLower(CultureInfo.InvariantCulture).StartsWith("application/json")) {
                // Check the browser
                if (!request.Browser.IsBrowser("IE") || request.Browser.MajorVersion > 6) {
                    // Check the compression coding
                    string acceptEncoding = request.Headers["Accept-Encoding"];
                    if (!string.IsNullOrEmpty(acceptEncoding)) {
                        acceptEncoding = acceptEncoding.ToLower(CultureInfo.InvariantCulture);
                        // gzip wins when both codings are listed. A coding listed with a zero
                        // quality value, such as "gzip;q=0", is refused and not used.
                        if (acceptEncoding.Contains("gzip") && !Refused(acceptEncoding, "gzip")) {
                            // The filter and the Content-Encoding header must be set together, or
                            // the client gets bytes it cannot decode.
                            response.Filter = new GZipStream(response.Filter, CompressionMode.Compress);
                            response.AddHeader("Content-Encoding", "gzip");
                        }
                        else if (acceptEncoding.Contains("deflate") && !Refused(acceptEncoding, "deflate")) {
                            response.Filter = new DeflateStream(response.Filter, CompressionMode.Compress);
                            response.AddHeader("Content-Encoding", "deflate");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when the lower-cased Accept-Encoding header lists the coding with quality zero.
        /// </summary>
        private static bool Refused(string acceptEncoding, string coding) {
            return Regex.IsMatch(acceptEncoding, @"(^|,)\s*" + coding + @"\s*;\s*q\s*=\s*0(\.0*)?\s*(,|$)");
        }
    }
}
