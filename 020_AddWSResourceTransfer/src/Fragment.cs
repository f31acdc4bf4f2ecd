/*
 * Defines one WS-ResourceTransfer fragment, serialized under a wsrt root with Mode as an attribute
 * and Expression and Value as child elements.
 */
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Add.WSResourceTransfer
{
    [XmlRoot(Namespace = "http://schemas.xmlsoap.org/ws/2006/08/resourceTransfer")]
    public class Fragment
    {
        [XmlAttribute]
        public FragmentMode Mode { get; set; }
        [XmlElement]
        public string Expression { get; set; }
        [XmlElement]
        public XElement Value { get; set; }
    }
}
