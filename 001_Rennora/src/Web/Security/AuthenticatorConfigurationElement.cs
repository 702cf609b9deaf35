namespace Rennora.Web.Security
{
    using System.Configuration;

    /// <summary>
    /// <para>Represents the &lt;authenticator&gt; XML element within the &lt;authentication&gt; element.</para>
    /// </summary>
    public class AuthenticatorConfigurationElement : ConfigurationElement {

        /// <summary>
        /// Gets or sets the type name of the authenticator.
        /// </summary>
        [ConfigurationPropertyAttribute(TypePropertyName, IsRequired = true, IsKey = false, IsDefaultCollection = false)]
        public string Type {
            get {
                return (string)this[TypePropertyName];
            }
            set {
                this[TypePropertyName] = value;
            }
        }
        internal const string TypePropertyName = "type";
    }
}
