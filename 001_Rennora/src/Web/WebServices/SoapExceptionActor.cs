namespace Rennora.Web.WebServices
{
    /// <summary>
    /// The SOAP exception actor.
    /// </summary>
    public class SoapExceptionActor
    {
        /// <summary>
        /// The authentication.
        /// </summary>
        public const string Authentication = "AUTHENTICATION";
    }
}
