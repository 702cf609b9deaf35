/*
 * XML header element with date and userid attributes and schema, source and destination children.
 * The constructor creates all three children, so a new header serializes each of them even when
 * nothing was set.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Rennora.Utility.TaskTalk
{
    [XmlRoot("header")]
    public class Header
    {
        /// <summary>
        /// Kept as a string; no date format is imposed or checked.
        /// </summary>
        [XmlAttribute("date")]
        public string Date;

        [XmlAttribute("userid")]
        public string UserID;

        private Schema _schema;
        private Source _source;
        private Destination _destination;

        public Header()
        {
            _schema = new Schema();
            _source = new Source();
            _destination = new Destination();
        }

        [XmlElement("schema")]
        public Schema Schema
        {
            get { return _schema; }
            set { _schema = value; }
        }

        [XmlElement("source")]
        public Source Source
        {
            get { return _source; }
            set { _source = value; }
        }

        [XmlElement("destination")]
        public Destination Destination
        {
            get { return _destination; }
            set { _destination = value; }
        }
    }
}
