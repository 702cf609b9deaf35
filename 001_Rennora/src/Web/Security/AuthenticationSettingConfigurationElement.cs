/*
 * Maps one configuration entry with a required key attribute and an optional value attribute; the
 * lowercase property names are the attribute names.
 */
namespace Rennora.Web.Security {
    using System.Configuration;

    public class AuthenticationSettingConfigurationElement : ConfigurationElement {

        /// <summary>
        /// IsKey marks this attribute as the element's identity, which the settings collection also
        /// returns from GetElementKey to add and remove entries by key.
        /// </summary>
        [ConfigurationPropertyAttribute(keyPropertyName, IsRequired = true, IsKey = true, IsDefaultCollection = false)]
        public string key {
            get {
                return ((string)(base[keyPropertyName]));
            }
            set {
                base[keyPropertyName] = value;
            }
        }

        internal const string keyPropertyName = "key";

        [ConfigurationPropertyAttribute(valuePropertyName, IsRequired = false, IsKey = false, IsDefaultCollection = false)]
        public string value {
            get {
                return ((string)(base[valuePropertyName]));
            }
            set {
                base[valuePropertyName] = value;
            }
        }
        
        internal const string valuePropertyName = "value";
    }
}
