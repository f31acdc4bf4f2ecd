/*
 * Maps the attributes of one Param XML element onto public fields, so XmlSerializer can read
 * configuration entries.
 */
using System.Xml.Serialization;

namespace ARM
{
    /// <summary>
    /// Для разбора файлов конфигурации
    /// </summary>
    [XmlRoot(ElementName = "Param")]
    public class EPQSXmlParamClass
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create each instance during
        /// deserialization.
        /// </summary>
        public EPQSXmlParamClass()
        {
        }

        /// <summary>
        /// Id параметра
        /// </summary>
        [XmlAttribute]
        public int IdParameter;

        /// <summary>
        /// A string field stays null when its attribute is missing from the element.
        /// </summary>
        [XmlAttribute]
        public string Index;

        [XmlAttribute]
        public string Tag;

        [XmlAttribute]
        public string Desc;

        [XmlAttribute]
        public string Type;

        [XmlAttribute]
        public string TypeOut;
    }
}
