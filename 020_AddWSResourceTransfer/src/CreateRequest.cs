/*
 * Defines the unwrapped SOAP message for a WS-ResourceTransfer Create, with P32 ResourceURI and
 * ResourceTransfer headers and a Create body. CreateRequestBody reads the body into an XElement.
 * It then deserializes an optional mex Metadata child and each wsrt Fragment with XmlSerializer,
 * and takes the Dialect attribute if one is present. When neither Dialect nor fragments arrive, it
 * builds one Modify fragment around a MeterAccess element. Unlike the Get, Put and Delete
 * requests, it has no SelectorSet header.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using ClientWCF.ProxyClasses;

namespace Add.WSResourceTransfer
{
    [MessageContract(IsWrapped = false)]
    public class CreateRequest
    {
        [MessageHeader(Namespace = "http://www.energiened.nl/Content/Publications/dsmr/P32")]
        public ResourceURI ResourceURI { get; set; }

        [MessageHeader(Namespace = "http://schemas.xmlsoap.org/ws/2006/08/resourceTransfer", Name = "ResourceTransfer",
            Relay = false)]
        public ResourceTransfer ResourceTransfer { get; set; }

        [MessageBodyMember(Namespace = "http://schemas.xmlsoap.org/ws/2006/08/resourceTransfer", Name = "Create")]
        public CreateRequestBody Body { get; set; }

        private CreateRequestBody _createBody = new CreateRequestBody();

        /// <summary>
        /// Creates the three headers and the body up front, so callers can set values such as
        /// ResourceURI.Value without null checks.
        /// </summary>
        public CreateRequest()
        {
            Body = new CreateRequestBody();
            ResourceTransfer = new ResourceTransfer();
            ResourceURI = new ResourceURI();

        }
    }

    public class CreateRequestBody : IXmlSerializable
    {
        private string _dialect;

        public List<Fragment> Fragments { get; set; }

        [XmlElement(Namespace = "http://schemas.xmlsoap.org/ws/2004/09/mex")]
        public Metadata Metadata { get; set; }

        [XmlAttribute]
        public string Dialect
        {
            get { return _dialect; }
            set { _dialect = value; }
        }

        public CreateRequestBody()
        {
            Fragments = new List<Fragment>();
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Reads the whole Create element and leaves the reader past it, so the lookups below
            // work on the in-memory tree.
            var element = XElement.ReadFrom(reader) as XElement;

            XNamespace ns = "http://schemas.xmlsoap.org/ws/2004/09/mex";
            var metadataSection = element.Element(ns + "Metadata");
            XmlSerializer xSerializer;
            if (metadataSection != null)
            {
                xSerializer = new XmlSerializer(typeof (Metadata));
                Metadata = xSerializer.Deserialize(metadataSection.CreateReader()) as Metadata;
            }

            // A missing Dialect attribute makes Attribute return null and the Value access throw.
            // The empty catch then leaves Dialect null, which the fallback below relies on.
            try
            {
                Dialect = element.Attribute("Dialect").Value;
            }
            catch
            {
            }
            var fragmentNodes = element.Elements(P32Constants.WSRT.wsrt + "Fragment");
            Fragments = new List<Fragment>();
            foreach (var fragmentNode in fragmentNodes)
            {

                xSerializer = new XmlSerializer(typeof (Fragment));
                Fragments.Add(xSerializer.Deserialize(fragmentNode.CreateReader()) as Fragment);

            }

            // Handles bodies that carry a bare MeterAccess element by wrapping it as a single
            // Modify fragment; that fragment's Value is null if MeterAccess is absent too.
            if (Dialect == null && Fragments.Count == 0)
            {
                Fragments = new List<Fragment>();
                var newFrag = new Fragment();
                newFrag.Mode = FragmentMode.Modify;
                newFrag.Value = element.Element(P32Constants.P32Ex.p32ex + "MeterAccess");
                Fragments.Add(newFrag);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // Metadata and fragments follow the attribute; XmlSerializer writes their root
            // elements from each type's XmlRoot.
            writer.WriteAttributeString("Dialect", Dialect);
            if (Metadata != null)
            {
                var ser = new XmlSerializer(typeof (Metadata));
                ser.Serialize(writer, Metadata);
            }
            foreach (var f in Fragments)
            {
                var xSerializer = new XmlSerializer(typeof (Fragment));
                xSerializer.Serialize(writer, f);
            }
        }
    }

}
