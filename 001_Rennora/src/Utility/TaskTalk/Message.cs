/*
 * XML message root holding a header, created in the constructor, and a body of any type.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Rennora.Utility.TaskTalk
{
    [XmlRoot("message")]
    public class Message
    {
        private Header _header;
        private object _body;

        public Message()
        {
            _header = new Header();
        }

        [XmlElement("header")]
        public Header Header
        {
            get { return _header; }
            set { _header = value; }
        }

        /// <summary>
        /// XmlSerializer must know Body's runtime type in advance to write it.
        /// </summary>
        [XmlElement("body")]
        public object Body
        {
            get { return _body; }
            set { _body = value; }
        }
    }
}
