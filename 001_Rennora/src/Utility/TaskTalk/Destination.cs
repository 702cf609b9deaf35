/*
 * XML destination element with the SystemBase attributes and nothing of its own.
 */
namespace Rennora.Utility.TaskTalk
{
    [System.Xml.Serialization.XmlRootAttribute(ElementName="destination", IsNullable=true)]
    public class Destination : SystemBase
    {
    }
}
