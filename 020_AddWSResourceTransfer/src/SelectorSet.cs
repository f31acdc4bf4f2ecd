/*
 * Carries a resource identifier as one P32 Selector element, named ResourceID, inside the
 * SelectorSet header, with implicit conversions to and from string.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Add.WSResourceTransfer
{
    public class SelectorSet: IXmlSerializable
    {
        public string ResourceId { get; set; }

        public XmlSchema GetSchema()
        {
            return null;
        }
        public void ReadXml(XmlReader reader)
        {
            // Steps past the SelectorSet start tag; the Selector must be the first child element,
            // otherwise ReadElementString throws.
            reader.Read();
            ResourceId = reader.ReadElementString("Selector", "http://www.energiened.nl/Content/Publications/dsmr/P32");
            while (reader.MoveToContent() == XmlNodeType.Element) reader.Skip();
            // Further child elements were skipped above, so this consumes the SelectorSet closing
            // tag.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("xmlns", "P32", null, "http://www.energiened.nl/Content/Publications/dsmr/P32");
            writer.WriteStartElement("P32", "Selector", "http://www.energiened.nl/Content/Publications/dsmr/P32");
            writer.WriteAttributeString("Name", "ResourceID");
            // A null ResourceId still writes the Selector element, just empty.
            if (ResourceId != null) writer.WriteValue(ResourceId);
            writer.WriteEndElement();
        }

        public static implicit operator string(SelectorSet selector)
        {
            return selector.ResourceId;
        }

        public static implicit operator SelectorSet(string str)
        {
            return new SelectorSet() { ResourceId = str };
        }



    }
}
