/*
 * Maps one XML element named Param to a plain object. XmlSerializer reads and writes each public
 * field as an XML attribute of the same name, parsing numeric fields from attribute text.
 */
using System.Xml.Serialization;


namespace ARM
{
    [XmlRoot(ElementName = "Param")]
    public class ABBXmlParamClass
    {
        [XmlAttribute]
        public int IdParameter;
        [XmlAttribute]
        public string Capt;
        [XmlAttribute]
        public string Desc;
        [XmlAttribute]
        public string Type;
        [XmlAttribute]
        public int Phase;
        [XmlAttribute]
        public byte Num;
        [XmlAttribute]
        public int Offset;
        [XmlAttribute]
        public string Units;
        [XmlAttribute]
        public string Length;
        [XmlAttribute]
        public string TypeOut;
    }
}
