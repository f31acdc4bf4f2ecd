/*
 * Wraps the text of the P32 ResourceURI header, with implicit conversions to and from string.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Add.WSResourceTransfer
{
    public class ResourceURI: IXmlSerializable
    {
        public string Value { get; set; }

        public XmlSchema GetSchema()
        {
            return null;
        }
        public void ReadXml(XmlReader reader)
        {
            Value = reader.ReadElementString("ResourceURI", "http://www.energiened.nl/Content/Publications/dsmr/P32");
        }

        public void WriteXml(XmlWriter writer)
        {
            // The message header supplies the element; this method adds the WS-Addressing
            // IsReferenceParameter marker and then the text.
            writer.WriteAttributeString("IsReferenceParameter", "http://www.w3.org/2005/08/addressing", "true");
            writer.WriteString(Value);
        }

        public static implicit operator string(ResourceURI resourceUri)
        {
            return resourceUri.Value;
        }

        public static implicit operator ResourceURI(string str)
        {
            return new ResourceURI {Value = str};
        }

        /// <summary>
        /// Compares by text: a ResourceURI holding "a" equals the string "a" and any other
        /// ResourceURI holding "a", because obj.Equals ends in string equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj != null && obj.Equals(Value);
        }

        public override int GetHashCode()
        {
            // Requires a non-null Value.
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value;
        }


    }
}
