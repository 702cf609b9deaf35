namespace Rennora.Web.Security
{
    using System.Configuration;

    /// <summary>
    /// <para>Represents the &lt;rennora.web.security&gt; configuration section within a configuration file.</para>
    /// </summary>
    /// <remarks>
    ///   <list type="bullet">
    ///     <item>
    ///         <description>
    ///           To create an instance of this configuration element type, use <see cref="Instance"/>.
    ///         </description>
    ///     </item>
    /// </list>
    /// </remarks>
    public class ConfigurationSection : System.Configuration.ConfigurationSection {

        /// <summary>
        /// Gets or sets the <see cref="AuthenticationConfigurationElement"/> object contained by this <see cref="ConfigurationSection"/>.
        /// </summary>
        [ConfigurationPropertyAttribute(AuthenticationPropertyName, IsRequired = true, IsKey = false, IsDefaultCollection = false)]
        public AuthenticationConfigurationElement Authentication {
            get {
                // The element is required. A section without <authentication> raises a
                // configuration error when loaded.
                return (AuthenticationConfigurationElement)this[AuthenticationPropertyName];
            }
            set {
                this[AuthenticationPropertyName] = value;
            }
        }
        /// <summary>
        /// Gets an instance of this <see cref="ConfigurationSection"/> type.
        /// </summary>
        static public ConfigurationSection Instance {
            get {
                // Returns null when the section is absent or registered with another type.
                return System.Configuration.ConfigurationManager.GetSection(ConfigurationSectionSectionName) as ConfigurationSection;
            }
        }
        internal const string AuthenticationPropertyName = "authentication";
        /// <summary>
        /// This must match the section name registered in configSections.
        /// </summary>
        internal const string ConfigurationSectionSectionName = "rennora.web.security";
        /// <summary>
        /// Declared so an xmlns attribute on the section element is accepted instead of rejected as
        /// unrecognized.
        /// </summary>
        internal const string XmlnsPropertyName = "xmlns";

        /// <summary>
        /// Gets the xmlns attribute.
        /// </summary>
        [ConfigurationPropertyAttribute(XmlnsPropertyName, IsRequired = false, IsKey = false, IsDefaultCollection = false)]
        public string Xmlns {
            get {
                return (string)this[XmlnsPropertyName];
            }
        }
    }
}
