/*
 * One field of a class layout: decoding Type, byte Size and Ofset, decimals in Point, and nested
 * bits entries whose Ofset and Size count bits.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Xml.Serialization;

namespace ARM
{
	public class Field
	{
		[XmlAttribute]
		public string IdName;
		[XmlAttribute]
		public string Capt;
		[XmlAttribute]
		public string Desc;
		[XmlAttribute]
		public string Type;
		[XmlAttribute]
		public int Size;
		[XmlAttribute]
		public int Ofset;
		[XmlAttribute]
		public string Point;
		[XmlElement(ElementName = "bits", Type = typeof(Field))]
		public ArrayList AFields;

	}
}
