/*
 * XML source element reusing the SystemBase attributes unchanged.
 */
using System.Xml.Serialization;

namespace Rennora.Utility.TaskTalk
{
    [XmlRoot("source")]
    public class Source : SystemBase
    {
    }
}
