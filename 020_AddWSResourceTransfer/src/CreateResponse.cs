/*
 * Defines the unwrapped ResourceCreated reply to a Create and converts it to and from XML by hand.
 * The reply is a WS-Addressing endpoint reference: an Address, then ReferenceParameters holding a
 * P32 ResourceURI and a SelectorSet whose Selector, named ResourceId, holds the new resource's id.
 * ReadXml loads the body into an XElement and picks the three values out by descendant search, so
 * it does not depend on their exact nesting. WriteXml emits them in the order above.
 */
using System;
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
    public class CreateResponse
    {

        [MessageBodyMember(Namespace = "http://schemas.xmlsoap.org/ws/2006/08/resourceTransfer", Name = "ResourceCreated", Order = 0)]
        public CreateResponseBody Body { get; set; }

        /// <summary>
        /// Forwards to Body, so Body must be set first; after the parameterless constructor, Body
        /// stays null until deserialization or a caller assigns it.
        /// </summary>
        public EndpointAddress EndpointAddress
        {
            get { return Body.EndpointAddress; }
            set { Body.EndpointAddress = value; }
        }




        public CreateResponse()
        {
            
        }

        /// <summary>
        /// Creates a response including an endpoint address, a resoure URI and selector set
        /// </summary>
        public CreateResponse(EndpointAddress epa, string resourceUri, string resourceID)
        {
            Body = new CreateResponseBody() { ResourceId = resourceID, ResourceURI = resourceUri, EndpointAddress = epa };
        }
    }

    public class CreateResponseBody : IXmlSerializable
    {
        private EndpointAddress _epa;

        private const string selectorSetNodeName = "SelectorSet";
        private const string selectorNodeName = "Selector";
        private const string resourceUriNodeName = "ResourceURI";

        /// <summary>
        /// Converts on every access: the getter wraps the current address in a new
        /// EndpointAddress10, and the setter replaces the stored address.
        /// </summary>
        public EndpointAddress10 EndpointAddress10
        {
            get { return EndpointAddress10.FromEndpointAddress(_epa); }
            set { _epa = value.ToEndpointAddress(); }
        }

        public EndpointAddress EndpointAddress
        {
            get { return _epa; }
            set { _epa = value; }
        }


        public string ResourceURI { get; set; }
        public string ResourceId { get; set; }


        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            var docSection = XElement.ReadFrom(reader) as XElement;
            XNamespace ns = "http://www.energiened.nl/Content/Publications/dsmr/P32";
            // First throws InvalidOperationException when no ResourceURI element exists; the
            // Selector and Address lookups below behave the same way.
            ResourceURI = docSection.Descendants(ns + resourceUriNodeName).First().Value;
            // Matches the Name attribute case-sensitively, so only Name="ResourceId" counts, and a
            // Selector without a Name attribute makes this throw.
            ResourceId =
                docSection.Descendants(ns + selectorNodeName)
                    .Where(el => el.Attribute("Name").Value == "ResourceId")
                    .Select(el => el.Value)
                    .First();


            var ser = new XmlSerializer(typeof (EndpointAddress10));

            XNamespace ns2 = "http://www.w3.org/2005/08/addressing";
            // Keeps only the Address text; the reference parameters are not folded into the
            // EndpointAddress.
            EndpointAddress = new EndpointAddress(docSection.Descendants(ns2 + "Address").First().Value);
        }

        /// <summary>
        /// WSA AND DSWP XSD COMPLIANCE
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("Address", "http://www.w3.org/2005/08/addressing", EndpointAddress.Uri.ToString());

            writer.WriteStartElement("ReferenceParameters", "http://www.w3.org/2005/08/addressing");

            writer.WriteStartElement(resourceUriNodeName, "http://www.energiened.nl/Content/Publications/dsmr/P32");

            writer.WriteString(ResourceURI);
            writer.WriteEndElement();

            // Declares the P32 prefix on SelectorSet so the Selector child below can reuse it.
            writer.WriteStartElement("P32", selectorSetNodeName, "http://www.energiened.nl/Content/Publications/dsmr/P32");
            writer.WriteAttributeString("xmlns", "P32", null, "http://www.energiened.nl/Content/Publications/dsmr/P32");
         
            writer.WriteStartElement("P32", selectorNodeName, "http://www.energiened.nl/Content/Publications/dsmr/P32");
            writer.WriteAttributeString("Name", "ResourceId");

            writer.WriteString(ResourceId);
            // Closes Selector, then SelectorSet, then ReferenceParameters; Address was already
            // written whole by WriteElementString.
            writer.WriteEndElement();

            writer.WriteEndElement();

            writer.WriteEndElement();
        }
    }
}
