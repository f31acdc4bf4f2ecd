/*
 * Defines the unwrapped Put message, with P32 ResourceURI and SelectorSet headers, a
 * ResourceTransfer header and a Put body of fragments. PutRequestBody reads the body into an
 * XElement and takes its optional Dialect attribute. It then deserializes each wsrt Fragment child
 * with one shared XmlSerializer. As with Create, a body with neither Dialect nor fragments becomes
 * a single Modify fragment around a MeterAccess element.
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
    public class PutRequest
    {
        [MessageHeader(Namespace = "http://www.energiened.nl/Content/Publications/dsmr/P32")]
        public ResourceURI ResourceURI { get; set; }
        [MessageHeader(Namespace = "http://www.energiened.nl/Content/Publications/dsmr/P32")]
        public SelectorSet SelectorSet { get; set; }
        [MessageHeader(Namespace = "http://schemas.xmlsoap.org/ws/2006/08/resourceTransfer", Name = "ResourceTransfer", Relay = false)]
        public ResourceTransfer ResourceTransfer { get; set; }

        [MessageBodyMember(Name = "Put", Namespace = "http://schemas.xmlsoap.org/ws/2006/08/resourceTransfer")]
        public PutRequestBody Body { get; set; }

        public PutRequest()
        {
            Body = new PutRequestBody();
            ResourceTransfer = new ResourceTransfer();
            SelectorSet = new SelectorSet();
            ResourceURI = new ResourceURI();
        }
    }
    public class PutRequestBody : IXmlSerializable
    {
        /// <summary>
        /// Represents the actual body of the message, which contains a collection of Fragment objects containing metering data.
        /// </summary>
        public List<Fragment> Fragments { get; set; }
        public string Dialect { get; set; }

        public PutRequestBody()
        {
            Fragments = new List<Fragment>();
        }
        public XmlSchema GetSchema()
        {
            return null;
        }
        public void ReadXml(XmlReader reader)
        {
            // Loads the whole Put element so that Dialect and the fragments are read from the same
            // tree.
            var element = XElement.ReadFrom(reader) as XElement;

            // A missing Dialect throws inside the try and leaves Dialect null, which selects the
            // fallback below.
            try
            {
                Dialect = element.Attribute("Dialect").Value;
            }
            catch
            {
            }

            var fragmentNodes = element.Elements(P32Constants.WSRT.wsrt + "Fragment").Select(fragment => fragment);
            var serializer = new XmlSerializer(typeof (Fragment));
            // Appends each fragment to the list the constructor created, using a reader that is
            // disposed after each fragment.
            foreach (var fragmentNode in fragmentNodes)
            {
                fragmentNode.Value.Normalize();
                using (var reader2 = fragmentNode.CreateReader())
                {
                    Fragments.Add(serializer.Deserialize(reader2) as Fragment);
                }

            }

            // With no Dialect and no fragments, the list is rebuilt holding a single Modify
            // fragment; its Value is null if MeterAccess is absent too.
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
            // Writes Dialect before the prefix declaration and the fragment elements, because
            // attributes must come before child content.
            writer.WriteAttributeString("Dialect", Dialect);
            writer.WriteAttributeString("xmlns", "wsrt", null, "http://schemas.xmlsoap.org/ws/2006/08/resourceTransfer");
            var serializer = new XmlSerializer(typeof (Fragment));
            foreach (var f in Fragments)
            {
                serializer.Serialize(writer, f);
            }
        }
    }
}
