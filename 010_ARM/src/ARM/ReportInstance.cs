/*
 * Stores a report run (the report, the parameters passed to it, the xls template and DBVers) as
 * XML through XmlSerializer. Save writes a file that Load reads back into a new object, with null
 * returned on any failure.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;

namespace ARM
{
    /// <summary>
    /// The XmlInclude attributes let the serializer recognise rt_paramlist and rt_object items held
    /// in the untyped ArrayList.
    /// </summary>
    [XmlInclude(typeof(rt_paramlist))]
    [XmlInclude(typeof(rt_object))]
    public class ReportInstance
    {
        // указатель на отчет
        public rt_report report;
        // список ПЕРЕДАВАЕМЫХ отчету параметров
        public ArrayList arr_rt_paramlist;
        // шаблон
        public rt_xls template = new rt_xls();

        public static ReportInstance Load(String FileName)
        {
            ReportInstance instance;

            try
            {
                using (System.IO.FileStream reader = new System.IO.FileStream(FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (XmlReader xmlReader = XmlReader.Create(reader, settings))
                    {
                        XmlSerializer ser = new XmlSerializer(typeof(ReportInstance));
                        instance = (ReportInstance)ser.Deserialize(xmlReader);
                    }
                }
            }
            catch
            {
                // Any exception, such as a missing file or malformed XML, ends up here, so callers
                // must check for null.
                return null;
            }
            return instance;
        }

        public static void Save(ReportInstance instance, String FileName)
        {
            // FileMode.Create overwrites an existing file, and errors here reach the caller,
            // unlike in Load.
            using (System.IO.FileStream writer = new System.IO.FileStream(FileName, System.IO.FileMode.Create))
            {
                XmlSerializer ser = new XmlSerializer(typeof(ReportInstance));
                ser.Serialize(writer, instance);
            }
        }

        /// <summary>
        /// A file without this element still loads with DBVers set to "".
        /// </summary>
        public string DBVers = "";

    }
}
