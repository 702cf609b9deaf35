/*
 * Object model for RSS 2.0 documents, mapped to XML by XmlSerializer attributes: RssFeed is the
 * root holding one RssChannel, and the other classes describe the channel's items and optional
 * parts. Elements and attributes no member maps are kept in Any and AnyAttr arrays, so they
 * survive a read and write round trip. Channel child elements share one Items array whose element
 * names come from the parallel ItemsElementName array. Both arrays must stay the same length and
 * aligned by index.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Rennora.Rss.V20 {
    /// <summary>
    /// Maps to an rss root element in no namespace; IsNullable false means a null instance is not
    /// written as a nil element.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("rss", Namespace="", IsNullable=false)]
    public class RssFeed {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public RssChannel channel;
        
        /// <summary>
        /// Collects any child element of rss that no other member maps and writes it back on
        /// serialization.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
        
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// XmlSerializer omits the attribute only when the value equals the declared default of
        /// 1.0. The initializer of 2.0 differs, so a new feed writes version, and a feed read
        /// without the attribute keeps 2.0.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(typeof(decimal), "1.0")]
        public decimal version = 2.0M;
    }

    /// <summary>
    /// Channel child elements of many kinds share the Items array, and the element name used for
    /// Items[i] is ItemsElementName[i].
    /// </summary>
    public class RssChannel {
        
        /// <summary>
        /// Each Items entry must have the type listed with its element name. For example, a string
        /// whose name entry is title is written as a title element, and a Cloud must pair with
        /// cloud. The anyURI, language and nonNegativeInteger values are plain strings.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("link", typeof(string), Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="anyURI")]
        [System.Xml.Serialization.XmlElementAttribute("lastBuildDate", typeof(string), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlElementAttribute("docs", typeof(string), Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="anyURI")]
        [System.Xml.Serialization.XmlElementAttribute("pubDate", typeof(string), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlElementAttribute("copyright", typeof(string), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlElementAttribute("skipDays", typeof(SkipDay[]), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlElementAttribute("title", typeof(string), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlElementAttribute("cloud", typeof(Cloud), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlElementAttribute("language", typeof(string), Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="language")]
        [System.Xml.Serialization.XmlElementAttribute("managingEditor", typeof(string), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlElementAttribute("textInput", typeof(TextInput), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlElementAttribute("generator", typeof(string), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlElementAttribute("description", typeof(string), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlElementAttribute("webMaster", typeof(string), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlElementAttribute("image", typeof(Image), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlElementAttribute("ttl", typeof(string), Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="nonNegativeInteger")]
        [System.Xml.Serialization.XmlElementAttribute("skipHours", typeof(string[]), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlElementAttribute("category", typeof(Category), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemsElementName")]
        public object[] Items;
        
        /// <summary>
        /// XmlIgnore keeps this array out of the XML itself; it only serves as the choice
        /// identifier that names each Items entry.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ItemsElementName")]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public RssChannelChoiceType[] ItemsElementName;
        
        [System.Xml.Serialization.XmlElementAttribute("item", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public RssItem[] item;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
        
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;

		/// <summary>
		/// Both arrays must already be allocated with room for index, and writing the value and its
		/// name at one index keeps the pair aligned. A null array throws ArgumentNullException. An
		/// index outside either array throws IndexOutOfRangeException, possibly after Items has
		/// already been written.
		/// </summary>
		public void Add(int index, RssChannelChoiceType choiceType, object value) {
			if (Items == null) throw new ArgumentNullException("Items");
			if (ItemsElementName == null) throw new ArgumentNullException("ItemsElementName");
			Items[index] = value;
			ItemsElementName[index] = choiceType;
		}
    }

    public class Category {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string domain;
        
        /// <summary>
        /// XmlText writes this string as the element's content rather than as a child element.
        /// </summary>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value;
    }

    public class Image {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="anyURI")]
        public string url;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string title;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="anyURI")]
        public string link;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string description;
        
        /// <summary>
        /// Because the value equals the declared default of 88, width is left out of the output
        /// until it changes; height behaves the same with 31. Both are strings typed as
        /// positiveInteger.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="positiveInteger")]
        [System.ComponentModel.DefaultValueAttribute("88")]
        public string width = "88";
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="positiveInteger")]
        [System.ComponentModel.DefaultValueAttribute("31")]
        public string height = "31";
    }

    /// <summary>
    /// Every Cloud member is written as an attribute of the cloud element; protocol is written
    /// using the CloudProtocol enum names.
    /// </summary>
    public class Cloud {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string domain;
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="positiveInteger")]
        public string port;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string path;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string registerProcedure;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public CloudProtocol protocol;
    }

    public class TextInput {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string title;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string description;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string name;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="anyURI")]
        public string link;
    }

    public class Source {
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="anyURI")]
        public string url;
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value;
    }

    /// <summary>
    /// Enclosure attributes carry the URL, a nonNegativeInteger length string and the type.
    /// </summary>
    public class Enclosure {
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="anyURI")]
        public string url;
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="nonNegativeInteger")]
        public string length;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string type;
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value;
    }

    /// <summary>
    /// Inside this namespace the simple name Guid resolves to this class, so code here that needs
    /// System.Guid must qualify it.
    /// </summary>
    public class Guid {
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value;
        
        /// <summary>
        /// True is the declared default, so isPermaLink is written only when false, and a read
        /// without the attribute keeps true.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool isPermaLink = true;
    }
}
