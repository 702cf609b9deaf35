/*
 * Declares the classes and enums that XmlSerializer maps to parts of an RSS 2.0 feed. Each RssItem
 * child element is a public field marked unqualified, so the element is written and read with no
 * namespace. The enums fix the exact text used for channel element choices, cloud protocols and
 * skipped days.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Rennora.Rss.V20 {
    /// <summary>
    /// An RSS 2.0 item; every element is optional, but an item has at least a title or a description.
    /// </summary>
    public class RssItem {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string title;
        
        /// <summary>
        /// DataType anyURI makes XmlSerializer and schema generation treat this string as an
        /// xs:anyURI, while the field itself still holds any string.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="anyURI")]
        public string link;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string description;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string author;
        
        /// <summary>
        /// Because the attribute names "category" on an array field, each entry becomes its own
        /// category element directly inside the item, with no wrapping element, so an item may hold
        /// any number of them.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("category", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Category[] category;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="anyURI")]
        public string comments;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Enclosure enclosure;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Guid guid;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string pubDate;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Source source;
        
        /// <summary>
        /// Child elements that match no field above, such as extension elements from other
        /// namespaces, are collected here on reading and written back on writing.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
        
        /// <summary>
        /// Unmapped attributes are kept in the same way.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
    }

    /// <summary>
    /// Names the element of each RssChannel.Items entry; the value names match the element names.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(IncludeInSchema=false)]
    public enum RssChannelChoiceType {
        category,
        cloud,
        copyright,
        description,
        docs,
        generator,
        image,
        language,
        lastBuildDate,
        link,
        managingEditor,
        pubDate,
        skipDays,
        skipHours,
        textInput,
        title,
        ttl,
        webMaster,
    }

    public enum CloudProtocol {
        
        /// <summary>
        /// XmlEnum supplies the hyphenated text, which is not a legal C# name. soap has no such
        /// attribute, so its member name is the text.
        /// </summary>
        [System.Xml.Serialization.XmlEnumAttribute("xml-rpc")]
        xmlrpc,
        
        soap,
        
        [System.Xml.Serialization.XmlEnumAttribute("http-post")]
        httppost,
    }

    public enum SkipDay {
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday,
        Sunday,
    }
}
