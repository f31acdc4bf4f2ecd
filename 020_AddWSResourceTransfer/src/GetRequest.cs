/*
 * Models a WS-ResourceTransfer Get request as an unwrapped WCF message. It has three SOAP headers
 * (ResourceURI, SelectorSet and the ResourceTransfer header) and a body element named Get.
 * GetRequestBody reads and writes the Get body itself, carrying its Dialect attribute and the text
 * of each Expression child element.
 */
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using ClientWCF.ProxyClasses;

namespace Add.WSResourceTransfer
{
    [MessageContract(IsWrapped = false)]
    public class GetRequest
    {
        [MessageHeader(Namespace = "http://www.energiened.nl/Content/Publications/dsmr/P32")]
        public ResourceURI ResourceURI { get; set; }
        [MessageHeader(Namespace = "http://www.energiened.nl/Content/Publications/dsmr/P32")]
        public SelectorSet SelectorSet { get; set; }
        [MessageHeader(Namespace = "http://schemas.xmlsoap.org/ws/2006/08/resourceTransfer", Name = "ResourceTransfer", Relay = false)]
        public ResourceTransfer ResourceTransfer { get; set; }

        [MessageBodyMember(Name = "Get", Namespace = "http://schemas.xmlsoap.org/ws/2006/08/resourceTransfer")]
        public GetRequestBody Body { get; set; }

        /// <summary>
        /// Every header and body property starts as a new empty object, so none is null after
        /// construction.
        /// </summary>
        public GetRequest()
        {
            Body = new GetRequestBody();
            ResourceURI = new ResourceURI();
            SelectorSet = new SelectorSet();
            ResourceTransfer = new ResourceTransfer();
        }
    }

    public class GetRequestBody : IXmlSerializable
    {
        public List<string> Expressions { get; set; }
        public string Dialect { get; set; }
        public GetRequestBody()
        {
            Expressions = new List<string>();
        }
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Reads the whole Get element, children included; the as cast yields null if the node
            // read is not an element.
            var element = XElement.ReadFrom(reader) as XElement;

            // When Dialect is missing, Dialect is left null and the Expressions are still read.
            try
            {
                // Any exception in this block is swallowed by the empty catch, so a malformed body
                // keeps whatever values were set before the failing step.
                Dialect = (string)element.Attribute("Dialect");
                Expressions =
                    element.Elements(P32Constants.WSRT.wsrt + "Expression")
                        .Select(expression => expression.Value)
                        .ToList();
            }
            catch
            {
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // Declares the wsrt prefix on the enclosing Get element so each Expression below is
            // written as wsrt:Expression without repeating the namespace.
            writer.WriteAttributeString("xmlns", "wsrt", null, "http://schemas.xmlsoap.org/ws/2006/08/resourceTransfer");
            writer.WriteAttributeString("Dialect", Dialect);
            Expressions.ForEach(expr =>
            {
                writer.WriteElementString("wsrt", "Expression", "http://schemas.xmlsoap.org/ws/2006/08/resourceTransfer",
                    expr);
            });
        }

    }

}
