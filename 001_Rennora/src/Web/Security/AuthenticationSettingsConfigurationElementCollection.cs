namespace Rennora.Web.Security
{
    using System.Configuration;

    /// <summary>
    /// <para>A collection of <see cref="AuthenticationSettingConfigurationElement"/> objects.</para>
    /// </summary>
    [ConfigurationCollectionAttribute(typeof(AuthenticationSettingConfigurationElement), CollectionType = ConfigurationElementCollectionType.AddRemoveClearMap)]
    public class AuthenticationSettingsConfigurationElementCollection : ConfigurationElementCollection {

        /// <summary>
        /// <para> Gets the collection type.</para>
        /// </summary>
        /// <value>
        ///   <para>The collection type.</para>
        /// </value>
        public override ConfigurationElementCollectionType CollectionType {
            get {
                // Entries are merged by key with those inherited from parent configuration files.
                // <clear/> and <remove/> are honoured.
                return ConfigurationElementCollectionType.AddRemoveClearMap;
            }
        }
        /// <summary>
        /// <para>Returns a value that indicates whether an element name is recognized.</para>
        /// </summary>
        /// <param name="elementName">
        ///   <para>The element name expected.</para>
        /// </param>
        /// <returns>
        ///   <para><see langword="true"/> if the element name is recognized.</para>
        /// </returns>
        protected override bool IsElementName(string elementName) {
            // The comparison is case-sensitive and accepts only this exact name.
            return (elementName == AuthenticationSettingConfigurationElementPropertyName);
        }

        /// <summary>
        /// <para>Gets the key of a <see cref="AuthenticationSettingConfigurationElement"/>.</para>
        /// </summary>
        /// <param name="element">
        ///   <para>The object with the key.</para>
        /// </param>
        /// <returns>
        ///   <para>The key for this AuthenticationSettingConfigurationElement.</para>
        /// </returns>
        protected override object GetElementKey(ConfigurationElement element) {
            // The key attribute is the map key. Two entries with the same key in one file raise a
            // configuration error.
            return ((AuthenticationSettingConfigurationElement)(element)).key;
        }

        /// <summary>
        /// <para>Creates a new <see cref="ConfigurationElement"/>.</para>
        /// </summary>
        /// <returns>
        ///   <para>The new AuthenticationSettingConfigurationElement.</para>
        /// </returns>
        protected override ConfigurationElement CreateNewElement() {
            // Called by the configuration system once for each entry it reads.
            return new AuthenticationSettingConfigurationElement();
        }
        internal const string AuthenticationSettingConfigurationElementPropertyName = "configurationElement1";

        /// <summary>
        /// <para>Gets the <see cref="AuthenticationSettingConfigurationElement"/> at the specified index.</para>
        /// </summary>
        /// <param name="index">
        ///   <para>The index of the element.</para>
        /// </param>
        /// <value>
        ///   <para>The AuthenticationSettingConfigurationElement.</para>
        /// </value>
        new public AuthenticationSettingConfigurationElement this[int index] {
            get {
                return (AuthenticationSettingConfigurationElement)BaseGet(index);
            }
        }

        /// <summary>
        /// <para>Adds an <see cref="ConfigurationElement"/> to the configuration file.</para>
        /// </summary>
        /// <param name="configurationElement1">
        ///   <para>The new AuthenticationSettingConfigurationElement.</para>
        /// </param>
        new public void Add(AuthenticationSettingConfigurationElement configurationElement1) {
            BaseAdd(configurationElement1);
        }
        /// <summary>
        /// <para>Removes a <see cref="ConfigurationElement"/> from the configuration file.</para>
        /// </summary>
        /// <param name="configurationElement1">
        ///   <para>The AuthenticationSettingConfigurationElement to remove.</para>
        /// </param>
        new public void Remove(AuthenticationSettingConfigurationElement configurationElement1) {
            BaseRemove(GetElementKey(configurationElement1));
        }
    }
}
