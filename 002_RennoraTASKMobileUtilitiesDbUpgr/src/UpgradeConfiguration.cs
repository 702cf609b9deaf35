/*
 * Holds the list of database configurations and lets it be stored as text: the attached
 * TypeConverter turns an XML string into an UpgradeConfiguration and serializes one back. Each
 * database is written as a Database element inside a Databases element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;
using Rennora.Xml.Serialization;

namespace Rennora.TASKMobile.Utilities.DbUpgradeTools
{
    [TypeConverter(typeof(UpgradeConfigurationTypeConvertor))]
    public class UpgradeConfiguration
    {
        /// <summary>
        /// A new object starts with an empty list, so Databases is not null.
        /// </summary>
        public UpgradeConfiguration()
        {
            Databases = new List<DatabaseConfiguration>();
        }

        [XmlArray("Databases")]
        [XmlArrayItem("Database")]
        public List<DatabaseConfiguration> Databases { get; set; }
    }

    public class UpgradeConfigurationTypeConvertor : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// A deserialization failure is rethrown with the input text, its type and the original
        /// message, keeping the original as the inner exception; non-string values go to the base
        /// converter.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string stringValue = value as string;

            if (stringValue != null)
            {
                try
                {
                    return XmlSerialization.Deserialize(stringValue, typeof(UpgradeConfiguration));
                }
                catch (Exception e)
                {
                    throw new Exception(string.Format("Cannot convert '{0}' ({1}) because {2}", value, value.GetType(), e.Message), e);
                }
            }
            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// A null destinationType throws first; only an UpgradeConfiguration converted to string is
        /// handled here, and everything else goes to the base converter.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == null)
            {
                throw new ArgumentNullException("destinationType");
            }

            var configurationValue = value as UpgradeConfiguration;

            if (configurationValue != null && CanConvertTo(context, destinationType))
            {
                // The XML that ConvertFrom reads back.
                return XmlSerialization.Serialize(configurationValue);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
