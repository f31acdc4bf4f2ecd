/*
 * Reads and writes the ResourceTransfer SOAP header, whose only state is the SOAP 1.2
 * mustUnderstand flag.
 */
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Add.WSResourceTransfer
{
    public class ResourceTransfer: IXmlSerializable
    {
        public bool MustUnderstand { get; set; }

        public XmlSchema GetSchema()
        {
            return null;
        }
        public void ReadXml(XmlReader reader)
        {
            var element = XElement.ReadFrom(reader) as XElement;
            XNamespace ns = "http://www.w3.org/2003/05/soap-envelope";

            try
            {
                // Only "1", "true" or "True" set the flag; when the attribute is absent, reading
                // Value throws, the empty catch swallows it, and MustUnderstand is left unchanged.
                var value = element.Attribute(ns + "mustUnderstand").Value;
                if (value == "1" || value == "true" || value == "True")
                {
                    MustUnderstand = true;
                }



            }
            catch
            {}
        }
        public void WriteXml(XmlWriter writer)
        {
            // Writes XmlConvert.ToString(), so the value comes out as "true" or "false".
            writer.WriteAttributeString("mustUnderstand", "http://www.w3.org/2003/05/soap-envelope", XmlConvert.ToString(MustUnderstand));
        }

    }
}
