/*
 * XML layout of one meter data class: identity, caption, description, size text and the Field
 * elements that GetField searches.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Xml.Serialization;

namespace ARM
{
	[XmlRoot(ElementName = "Class")]
	public class ABBXmlClass
	{
		[XmlAttribute]
		public string IdName;
		[XmlAttribute]
		public string Capt;
		[XmlAttribute]
		public string Desc;
		[XmlAttribute]
		public string Size;
		[XmlElement(ElementName = "Field", Type = typeof(Field))]
		public ArrayList AFields;


	}
}
