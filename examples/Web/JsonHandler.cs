/*
 * Reads the whole request body and replies with JSON that holds the realm and cache timeout from
 * the configured authentication element, plus the body parsed as JSON.
 */
namespace Rennora.Examples.Web
{
    using System.IO;
    using System.Web;
    using System.Web.Script.Serialization;
    using Rennora.Web.Security;

    /// <summary>
    /// Answers a JSON request with the realm of the rennora.web.security section and the request it got.
    /// </summary>
    public class JsonHandler : IHttpHandler
    {
        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            JavaScriptSerializer json = new JavaScriptSerializer();
            AuthenticationConfigurationElement authentication = ConfigurationSection.Instance.Authentication;
            context.Response.ContentType = "application/json";
            // An empty body gives a null request member without being parsed. Any other body must
            // be valid JSON, or DeserializeObject throws.
            context.Response.Write(json.Serialize(new {
                realm = authentication.Realm,
                cacheTimeout = authentication.CacheTimeout,
                request = body.Length == 0 ? null : json.DeserializeObject(body)
            }));
        }
    }
}
