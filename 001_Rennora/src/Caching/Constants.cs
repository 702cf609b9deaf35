/*
 * Holds fixed names for authentication caching; the component name evaluates once to
 * "KeyProvider-Authentication" through GetKeyProviderComponentName.
 */
namespace Rennora.Caching
{
    public class Constants
    {
        public const string AuthenticationCachePrefix = "Core-Auth";
        public static readonly string AuthenticationKeyProviderComponentName = GetKeyProviderComponentName("Authentication");

        public static string GetKeyProviderComponentName(string identifier)
        {
            // For example, "Session" gives "KeyProvider-Session".
            return string.Format("KeyProvider-{0}", identifier);
        }
    }
}
