namespace Rennora.Web.Security
{
    using System.Configuration;

    /// <summary>
    /// <para>Represents the &lt;authentication&gt; XML element within the &lt;rennora.web.security&gt; configuration section.</para>
    /// </summary>
    /// <remarks>
    ///   <list type="bullet">
    ///     <item>
    ///         <description>
    ///           This class is created during configuration system initialization.
    ///         </description>
    ///     </item>
    /// </list>
    /// </remarks>
    public class AuthenticationConfigurationElement : ConfigurationElement {

        /// <summary>
        /// Gets or sets the realm descriptor.
        /// </summary>
        [ConfigurationPropertyAttribute(RealmPropertyName, IsRequired = true, IsKey = false, IsDefaultCollection = false)]
        public string Realm {
            get {
                // Required. A missing realm attribute raises a configuration error.
                return (string)this[RealmPropertyName];
            }
            set {
                this[RealmPropertyName] = value;
            }
        }
        internal const string RealmPropertyName = "realm";

        /// <summary>
        /// Gets or sets a value that indicates how long to store authentication information.
        /// </summary>
        [ConfigurationPropertyAttribute(CacheTimeoutPropertyName, IsRequired = false, IsKey = false, IsDefaultCollection = false, DefaultValue = 60)]
        public int CacheTimeout {
            get {
                // Defaults to 60 when the attribute is absent.
                return (int)this[CacheTimeoutPropertyName];
            }
            set {
                this[CacheTimeoutPropertyName] = value;
            }
        }
        internal const string CacheTimeoutPropertyName = "cacheTimeout";

        /// <summary>
        /// Gets or sets the <see cref="AuthenticationSettingsConfigurationElementCollection"/> object contained by this <see cref="AuthenticationConfigurationElement"/>.
        /// </summary>
        [ConfigurationPropertyAttribute(SettingsPropertyName, IsRequired = false, IsKey = false, IsDefaultCollection = true)]
        public AuthenticationSettingsConfigurationElementCollection Settings {
            get {
                // Because this is the default collection, its entries sit directly inside
                // <authentication> with no wrapping element.
                return (AuthenticationSettingsConfigurationElementCollection)this[SettingsPropertyName];
            }
            set {
                this[SettingsPropertyName] = value;
            }
        }
        internal const string SettingsPropertyName = "settings";

        /// <summary>
        /// Gets or sets the <see cref="AuthenticatorConfigurationElement"/> object contained by this <see cref="AuthenticationConfigurationElement"/>.
        /// </summary>
        [ConfigurationPropertyAttribute(AuthenticatorPropertyName, IsRequired = true, IsKey = false, IsDefaultCollection = false)]
        public AuthenticatorConfigurationElement Authenticator {
            get {
                // Required. A missing <authenticator> element raises a configuration error.
                return (AuthenticatorConfigurationElement)this[AuthenticatorPropertyName];
            }
            set {
                this[AuthenticatorPropertyName] = value;
            }
        }
        internal const string AuthenticatorPropertyName = "authenticator";
    }
}
