/*
 * Serializes the Metadata element that carries a resource lifetime, nested as Metadata,
 * MetadataSection, wsrt:Metadata, wsrt:Lifetime, then one lifetime element. ReadXml consumes the
 * four opening tags, picks an XmlSerializer from the lifetime element's local name, deserializes
 * it into Lifetime and closes the tags in reverse. WriteXml emits only the inner three levels,
 * since the caller writes the outer element of an IXmlSerializable. Each lifetime class names its
 * root element through its NodeName constant, which the read switch matches on.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Add.WSResourceTransfer
{
    [XmlRoot(Namespace = "http://schemas.xmlsoap.org/ws/2004/09/mex")]
    public class Metadata : IXmlSerializable
    {
        public const string MetadataNamespaceUri = "http://schemas.xmlsoap.org/ws/2004/09/mex";
        public ILifetimeTerminate Lifetime { get; set; }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // ReadXml must consume the wrapper element itself, so the outer Metadata tag is read
            // here even though WriteXml never writes it.
            reader.ReadStartElement("Metadata", MetadataNamespaceUri);
            reader.ReadStartElement("MetadataSection", MetadataNamespaceUri);
            reader.ReadStartElement("Metadata", "http://schemas.xmlsoap.org/ws/2006/08/resourceTransfer");
            reader.ReadStartElement("Lifetime", "http://schemas.xmlsoap.org/ws/2006/08/resourceTransfer");
            XmlSerializer serializer = null;
            // The reader now sits on the node after the Lifetime start tag; its local name, such
            // as TerminateAfter, chooses the concrete lifetime type.
            switch (reader.LocalName)
            {
                case LifetimeTerminateAt.NodeName:
                    serializer = new XmlSerializer(typeof (LifetimeTerminateAt));
                    break;
                case LifetimeTerminateAfter.NodeName:
                    serializer = new XmlSerializer(typeof (LifetimeTerminateAfter));
                    break;
                case LifetimeTerminateAfterIdle.NodeName:
                    serializer = new XmlSerializer(typeof (LifetimeTerminateAfterIdle));
                    break;
            }

            Lifetime = serializer.Deserialize(reader) as ILifetimeTerminate;
            // Closes Lifetime, inner Metadata, MetadataSection and outer Metadata, mirroring the
            // four start tags above.
            reader.ReadEndElement();
            reader.ReadEndElement();
            reader.ReadEndElement();
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("MetadataSection", MetadataNamespaceUri);
            writer.WriteAttributeString("Dialect", "http://schemas.xmlsoap.org/ws/2006/08/resourceTransfer");

            writer.WriteStartElement("Metadata", "http://schemas.xmlsoap.org/ws/2006/08/resourceTransfer");
            writer.WriteStartElement("Lifetime", "http://schemas.xmlsoap.org/ws/2006/08/resourceTransfer");
            // Uses the runtime type, so the lifetime element gets the XmlRoot name of whichever
            // class Lifetime holds.
            var serializer = new XmlSerializer(Lifetime.GetType());
            serializer.Serialize(writer, Lifetime);
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        private static List<Type> GetKnowntypes()
        {
            return new List<Type>
            {
                typeof (LifetimeTerminateAfter),
                typeof (LifetimeTerminateAfterIdle),
                typeof (LifetimeTerminateAt)
            };
        }
    }

    [XmlRoot(ElementName = LifetimeTerminateAfter.NodeName, Namespace = "http://schemas.xmlsoap.org/ws/2006/08/resourceTransfer")]
    public class LifetimeTerminateAfter : ILifetimeTerminate
    {
        public const string NodeName = "TerminateAfter";

        [XmlIgnore]
        public TimeSpan TerminateAfter { get; set; }

        /// <summary>
        /// Exposes the TimeSpan as an xs:duration string, e.g. 90 minutes becomes PT1H30M; since
        /// the root also uses NodeName, a TerminateAfter element wraps an inner TerminateAfter
        /// element.
        /// </summary>
        [XmlElement(ElementName = NodeName, DataType = "duration")]
        public string XmlTerminateAfter
        {
            get { return XmlConvert.ToString(TerminateAfter); }
            set { TerminateAfter = XmlConvert.ToTimeSpan(value); }
        }
    }

    [XmlRoot(ElementName = LifetimeTerminateAfterIdle.NodeName,
         Namespace = "http://schemas.xmlsoap.org/ws/2006/08/resourceTransfer")]
    public class LifetimeTerminateAfterIdle : ILifetimeTerminate
    {
        public const string NodeName = "TerminateAfterIdle";

        [XmlIgnore]
        public TimeSpan TerminateAfterIdle { get; set; }

        /// <summary>
        /// Same duration conversion as LifetimeTerminateAfter, under a nested TerminateAfterIdle
        /// element.
        /// </summary>
        [XmlElement(ElementName = NodeName, DataType = "duration")]
        public string XmlTerminateAfterIdle
        {
            get { return XmlConvert.ToString(TerminateAfterIdle); }
            set { TerminateAfterIdle = XmlConvert.ToTimeSpan(value); }
        }
    }

    [XmlRoot(ElementName = LifetimeTerminateAt.NodeName, Namespace = "http://schemas.xmlsoap.org/ws/2006/08/resourceTransfer")]
    public class LifetimeTerminateAt : ILifetimeTerminate
    {
        public const string NodeName = "TerminateAt";

        public DateTime TerminationTime { get; set; }
        public DateTime CurrentTime { get; set; }

        /// <summary>
        /// XmlSerializer runs this constructor before setting properties, so CurrentTime from the
        /// XML replaces this local-time default.
        /// </summary>
        public LifetimeTerminateAt()
        {
            CurrentTime = DateTime.Now;
        }
    }

}
