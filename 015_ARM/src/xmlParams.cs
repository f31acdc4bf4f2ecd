using System.Xml.Serialization;
using System;

namespace ARM
{
    /// <summary>
    /// Class_id and Attr_index are bytes, so attribute values outside 0 to 255 fail
    /// deserialization.
    /// </summary>
    [XmlRoot(ElementName="Param")]
    public class ZMDXmlParamClass
    {
        /// <summary>
        /// Id параметра
        /// </summary>
        [XmlAttribute]
        public Int32 IdParameter;
        /// <summary>
        /// Тег параметра
        /// </summary>
        [XmlAttribute]
        public string Log_name;
        /// <summary>
        /// Идентификатор класса
        /// </summary>
        [XmlAttribute]
        public Byte Class_id;
        /// <summary>
        /// Индекс атрибута
        /// </summary>
        [XmlAttribute]
        public Byte Attr_index;
        /// <summary>
        /// Тип параметра
        /// </summary>
        [XmlAttribute]
        public string Type;
        /// <summary>
        /// Длина в байтах для типа string
        /// </summary>
        [XmlAttribute]
        public Int32 Length;
        /// <summary>
        /// Заголовок
        /// </summary>
        [XmlAttribute]
        public string Capt;
        /// <summary>
        /// Пояснение к параметру
        /// </summary>
        [XmlAttribute]
        public string Desc;
    }

    /// <summary>
    /// Same attribute layout as the EPQS record, kept as a separate type for this meter family.
    /// </summary>
    [XmlRoot(ElementName = "Param")]
    public class ElvinXmlParamClass
    {
        /// <summary>
        /// Id параметра
        /// </summary>
        [XmlAttribute]
        public int IdParameter;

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
