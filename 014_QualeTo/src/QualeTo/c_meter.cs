/*
 * Keeps calendar settings for an energy meter and turns them into type-tagged hex strings and an
 * XML parameter template. The template also carries a date, a meter type and a checksum.
 * cMeterTariffs holds an active set of season, week and day profiles, a passive set with the same
 * layout, and a passive activation time. TariffToXmlStr converts each non-null field with the
 * ToOctetStr methods of the profile table classes and writes it as a record under one calendar
 * OBIS code. The file also defines plain meter, port and controller objects filled from
 * IDataReader rows, and concentrator settings that Save writes to an XML file with XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using ARM;
using System.Data;
using System.Text;

namespace QualeTo
{
    /// <summary>
    /// Клас для зберігання параметрів для встановлення у пристрої
    /// </summary>
    [Serializable]
    public class cMeterTariffs
    {
        #region public variables

        /// <summary>
        /// Fields without the p_ prefix are the active calendar and are written as attributes 2 to
        /// 5 of 0.0.13.0.0*255. The p_ fields are the passive copy, written as attributes 6 to 9.
        /// Any field left null is skipped in the XML.
        /// </summary>
        public byte[] calendar_name;
        /*          Name
                TYPE     OCTET-STRING
                FORMAT     ASCII
            A logical name of the calendar
        */

        public season_profile_table seasonProfile;
        /*   Season_profile table
                 TYPE  array season_profile_record
                 FORMAT        season_profile_record
         *   season_profile_record ::= structure
                 {
                    Season_profile_name
                    Season_start
                    Week_name
        */

        public week_profile_table weekProfile;
        /*            Week_profile_table
                TYPE array week_profile
                FORMAT  week_profile_record
         * 
         *   week_profile_record ::= structure
                {
                    Week_profile_name
                    Day_id
                }
        */

        public day_profile_table dayProfile;
        /*      Dayprofile_name
                TYPE array Day_profile
                FORMAT Day_profile_record
         * Day_profile_record ::= structure {
                Day_id
                Day_schedule
                Day_schedule ::= array Day_profile_action
                Day_profile_action ::= structure
                    }
        */


        public byte[] p_calendar_name;//same as calendar_name - data type is calendar_name
        public season_profile_table p_seasonProfile;// same as seasonProfile - data type is seasonProfile
        public week_profile_table p_weekProfile;//same as weekProfile - data type is weekProfile
        public day_profile_table p_dayProfile;//same as dayProfile - data type is dayProfile

        /// <summary>
        /// UsePassive is true only when this array is non-null, exactly 12 bytes long and its first
        /// byte is not 0xFF. A null array, a shorter one or a leading 0xFF byte all count as no
        /// activation.
        /// </summary>
        public byte[] activate_passive_calendar_time;
        /*  Activate_passive_calendar_time
            Format  date_time
            The time of the activation of passive calendar, NULL_DATE not set automatic activation.
        */
        public special_days_table special_days;
        /*
         special_days_table
         LogicalName – 0.0.11.0.0.255
         Type  Classic - array
         Element description    Special_days_table_entry element ::= structure
                {
                    Index
                    Special_day_date
                    Day_id
                }
        */

        public bool UsePassive { get { return (activate_passive_calendar_time != null) && (activate_passive_calendar_time.Length == 12) && (activate_passive_calendar_time[0] != 0xFF); } }
        #endregion

        #region Utils
        /// <summary>
        /// Encodes bytes as tag "09", then the length as at least two hex digits, then the bytes as
        /// uppercase hex. For example {0x41,0x42} gives "09024142". X2 only sets a minimum width,
        /// so a length of 256 or more gives three or more length digits.
        /// </summary>
        public static string ByteArr2OctetStr(byte[] d)
        {
            // A null array gives the same text as an empty array, a zero-length octet string.
            if (d == null) return "0900";
            // BitConverter.ToString gives "41-42", so the dashes are removed to leave plain hex.
            string s = String.Format("09{0:X2}{1}", d.Length, BitConverter.ToString(d).Replace("-", "").ToUpper());
            return s;
        }
        #endregion

        #region Параметри серіалізуємо у xml


        /// <summary>
        /// Returns true with the whole XML text in xmlStr, or false with a message in xmlStr. False
        /// comes when tariffs is not a cMeterTariffs or when any step throws. The meter argument is
        /// read only for its FW and FW version parameters.
        /// </summary>
        public static bool TariffToXmlStr(cMeter meter, object tariffs, out string xmlStr) {
            // The is test is already false for null, so both checks reject a null argument.
            if ((tariffs == null) || !(tariffs is cMeterTariffs)) {
                xmlStr = "tariffs is null";
                return false;
            }

            try {
                cMeterTariffs mt = (cMeterTariffs)tariffs;
                // Исходый документ
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                // The template has three sections: ParamTemplate receives the records, meterType
                // receives the object list, and obisCodes stays empty. Every element sits in the
                // default gamaLink namespace.
                xmlDoc.LoadXml(
    @"<?xml version=""1.0"" encoding=""utf-8""?>
<gamaLink xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns=""uri:schemas-welbero-eu:gamaLinkSchema"">
    <ParamTemplateSet>
        <ParamTemplate />
    </ParamTemplateSet>
    <meterTypesSet>
        <meterType />
    </meterTypesSet>
    <obisCodes />
</gamaLink>
");
                // New elements are created in the root's namespace, so they serialise without an
                // xmlns="" override. The XPath below matches on local-name() because the default
                // namespace would stop plain names from matching without a namespace manager.
                string namespaceUri = xmlDoc.DocumentElement.NamespaceURI;
                // Параметры
                System.Xml.XmlNode xmlNode = xmlDoc.DocumentElement.SelectSingleNode(@"/*[local-name()='gamaLink']/*[local-name()='ParamTemplateSet']/*[local-name()='ParamTemplate']");
                if (xmlNode != null) {
                    // Records are appended in attribute order 2 to 10, and each one appears only
                    // when its source field is non-null. special_days has its own ToOctetStr, but
                    // no record is written for it here.
                    if (mt.calendar_name != null) {// 0.0.13.0.0*255,  2(OCTET_STRING), "0900"
                        System.Xml.XmlElement xmlElement = xmlDoc.CreateElement("paramTemplateRecord", namespaceUri);
                        xmlElement.SetAttribute("obis", "0.0.13.0.0*255");
                        xmlElement.SetAttribute("attribNr", "2");
                        xmlElement.SetAttribute("value", Utils.ByteArr2OctetStr(mt.calendar_name));
                        xmlNode.AppendChild(xmlElement);
                    }
                    // A non-null table whose inner list is null still produces a record, with
                    // value "0100", an empty array.
                    if (mt.seasonProfile != null) {// 0.0.13.0.0*255,  3(SEQ_OF), "0100"
                        System.Xml.XmlElement xmlElement = xmlDoc.CreateElement("paramTemplateRecord", namespaceUri);
                        xmlElement.SetAttribute("obis", "0.0.13.0.0*255");
                        xmlElement.SetAttribute("attribNr", "3");
                        xmlElement.SetAttribute("value", mt.seasonProfile.ToOctetStr());
                        xmlNode.AppendChild(xmlElement);
                    }
                    if (mt.weekProfile != null) {// 0.0.13.0.0*255,  4(SEQ_OF), "0100"
                        System.Xml.XmlElement xmlElement = xmlDoc.CreateElement("paramTemplateRecord", namespaceUri);
                        xmlElement.SetAttribute("obis", "0.0.13.0.0*255");
                        xmlElement.SetAttribute("attribNr", "4");
                        xmlElement.SetAttribute("value", mt.weekProfile.ToOctetStr());
                        xmlNode.AppendChild(xmlElement);
                    }
                    if (mt.dayProfile != null) {// 0.0.13.0.0*255,  5(SEQ_OF), "0100"
                        System.Xml.XmlElement xmlElement = xmlDoc.CreateElement("paramTemplateRecord", namespaceUri);
                        xmlElement.SetAttribute("obis", "0.0.13.0.0*255");
                        xmlElement.SetAttribute("attribNr", "5");
                        xmlElement.SetAttribute("value", mt.dayProfile.ToOctetStr());
                        xmlNode.AppendChild(xmlElement);
                    }
                    // The passive name goes through the same octet string encoding as the active
                    // name in attribute 2.
                    if (mt.p_calendar_name != null) {// 0.0.13.0.0*255,  6(OCTET_STRING), "0900"
                        System.Xml.XmlElement xmlElement = xmlDoc.CreateElement("paramTemplateRecord", namespaceUri);
                        xmlElement.SetAttribute("obis", "0.0.13.0.0*255");
                        xmlElement.SetAttribute("attribNr", "6");
                        xmlElement.SetAttribute("value", Utils.ByteArr2OctetStr(mt.p_calendar_name));
                        xmlNode.AppendChild(xmlElement);
                    }
                    if (mt.p_seasonProfile != null) {// 0.0.13.0.0*255,  7(SEQ_OF), "0100"
                        System.Xml.XmlElement xmlElement = xmlDoc.CreateElement("paramTemplateRecord", namespaceUri);
                        xmlElement.SetAttribute("obis", "0.0.13.0.0*255");
                        xmlElement.SetAttribute("attribNr", "7");
                        xmlElement.SetAttribute("value", mt.p_seasonProfile.ToOctetStr());
                        xmlNode.AppendChild(xmlElement);
                    }
                    if (mt.p_weekProfile != null) {// 0.0.13.0.0*255,  8(SEQ_OF), "0100"
                        System.Xml.XmlElement xmlElement = xmlDoc.CreateElement("paramTemplateRecord", namespaceUri);
                        xmlElement.SetAttribute("obis", "0.0.13.0.0*255");
                        xmlElement.SetAttribute("attribNr", "8");
                        xmlElement.SetAttribute("value", mt.p_weekProfile.ToOctetStr());
                        xmlNode.AppendChild(xmlElement);
                    }
                    if (mt.p_dayProfile != null) {// 0.0.13.0.0*255,  9(SEQ_OF), "0100"
                        System.Xml.XmlElement xmlElement = xmlDoc.CreateElement("paramTemplateRecord", namespaceUri);
                        xmlElement.SetAttribute("obis", "0.0.13.0.0*255");
                        xmlElement.SetAttribute("attribNr", "9");
                        xmlElement.SetAttribute("value", mt.p_dayProfile.ToOctetStr());
                        xmlNode.AppendChild(xmlElement);
                    }
                    // The activation time is written whenever it is non-null, whatever UsePassive
                    // reports.
                    if (mt.activate_passive_calendar_time != null) {// 0.0.13.0.0*255, 10(OCTET_STRING), "0900"
                        System.Xml.XmlElement xmlElement = xmlDoc.CreateElement("paramTemplateRecord", namespaceUri);
                        xmlElement.SetAttribute("obis", "0.0.13.0.0*255");
                        xmlElement.SetAttribute("attribNr", "10");
                        xmlElement.SetAttribute("value", Utils.ByteArr2OctetStr(mt.activate_passive_calendar_time));
                        xmlNode.AppendChild(xmlElement);
                    }

                    // Добавим Date
                    System.Xml.XmlAttribute xmlAttribute = xmlDoc.CreateAttribute("Date");
                    // The "o" format gives round-trip ISO 8601 local time with its offset.
                    xmlAttribute.Value = DateTime.Now.ToString("o");
                    xmlNode.Attributes.SetNamedItem(xmlAttribute);

                    // Добавим meterType
                    if (meter.ParamList.Find(x => x.ParamKey == Consts.cMeterFW) != null) {
                        // The meterType text is "EGM", the FW value with its dots removed, and the
                        // first whitespace-separated token of the FW version. For example, FW
                        // "1.2" and version "3.4 rc" give "EGM 12 3.4".
                        xmlAttribute = xmlDoc.CreateAttribute("meterType");
                        xmlAttribute.Value = String.Format("EGM {0} {1}", meter.ParamList.Find(x => x.ParamKey == Consts.cMeterFW).ParamValue.Replace(".", ""), meter.ParamList.Find(x => x.ParamKey == Consts.cMeterFWVers).ParamValue.Split()[0]);
                        xmlNode.Attributes.SetNamedItem(xmlAttribute);
                    }
                    // Добавим CheckSum
                    xmlAttribute = xmlDoc.CreateAttribute("checksum");
                    // The checksum is computed after all records, Date and meterType are in place.
                    // Anything added to the node after this line is not reflected in it.
                    xmlAttribute.Value = Utils.GetXmlMd5(xmlNode, System.Text.Encoding.ASCII);
                    xmlNode.Attributes.SetNamedItem(xmlAttribute);
                }

                // Добавляем классы и объекты календаря для корректной сериализации
                xmlNode = xmlDoc.DocumentElement.SelectSingleNode(@"/*[local-name()='gamaLink']/*[local-name()='meterTypesSet']/*[local-name()='meterType']");
                // Declares the two DLMS objects the calendar data refers to. They are class 20,
                // activity calendar, at 0.0.13.0.0*255, and class 11, special days table, at
                // 0.0.11.0.0*255, both at class version 0 and short name 0.
                if (xmlNode != null) {
                    System.Xml.XmlElement xmlElement = xmlDoc.CreateElement("dlmsObjectList", namespaceUri);
                    xmlElement.SetAttribute("classVersion", "0");
                    xmlElement.SetAttribute("dlmsClass", "20");
                    xmlElement.SetAttribute("shortName", "0");
                    xmlElement.SetAttribute("obis", "0.0.13.0.0*255");
                    xmlNode.AppendChild(xmlElement);

                    xmlElement = xmlDoc.CreateElement("dlmsObjectList", namespaceUri);
                    xmlElement.SetAttribute("classVersion", "0");
                    xmlElement.SetAttribute("dlmsClass", "11");
                    xmlElement.SetAttribute("shortName", "0");
                    xmlElement.SetAttribute("obis", "0.0.11.0.0*255");
                    xmlNode.AppendChild(xmlElement);
                }

                // InnerXml of the document includes the XML declaration and has no indentation.
                xmlStr = xmlDoc.InnerXml;
                return true;

            } catch (Exception e) {
                // Any exception, including one from a missing meter parameter, ends here, and its
                // message becomes the output text.
                xmlStr = e.Message;
                return false;
            }
        }
        #endregion
    }

    /// <summary>
    /// Wraps the season list so it can encode itself as one array value for attribute 3 or
    /// attribute 7.
    /// </summary>
    [Serializable]
    public class season_profile_table
    {
        public List<season> seasons;

        /// <summary>
        /// Writes "01" and the count in two hex digits. Each season then adds "0203" (a structure
        /// of three) followed by three octet strings. For example, one season with name {0x01}, a
        /// 12-byte start and week {0x02} gives "0101" "0203" "090101" "090C…" "090102". A null list
        /// gives "0100".
        /// </summary>
        public string ToOctetStr()
        {
            if (seasons == null) return "0100";
            string s = String.Format("01{0:X2}", seasons.Count);
            foreach (season ss in seasons)
            {
                s += "0203";                                                 // 2(STRUCT) 3(LEN)
                s += cMeterTariffs.ByteArr2OctetStr(ss.season_profile_name); // 9(BYTE_ARR)
                s += cMeterTariffs.ByteArr2OctetStr(ss.season_start);        // 9(BYTE_ARR)
                s += cMeterTariffs.ByteArr2OctetStr(ss.week_name);          // 9(BYTE_ARR)
            }
            return s;
        }
    }

    [Serializable]
    public class week_profile_table
    {
        /// <summary>
        /// One entry per week profile, each naming a day id for every weekday.
        /// </summary>
        public List<week_profile> week_profile;

        /// <summary>
        /// Each week adds "0208", a structure of eight: the name as an octet string, then Monday
        /// through Sunday as tag "11" and two hex digits each. For example, name {0x01} with every
        /// day set to 1 gives "0208090101" followed by "1101" seven times.
        /// </summary>
        public string ToOctetStr()
        {
            if (week_profile == null) return "0100";
            string s = String.Format("01{0:X2}", week_profile.Count);
            foreach (week_profile wp in week_profile)
            {
                s += "0208";                                         // 2(STRUCT) 8(LEN)
                s += cMeterTariffs.ByteArr2OctetStr(wp.week_profile_name);// 9(BYTE_ARR)
                s += String.Format("11{0:X2}", wp.monday);           // 11(BYTE) 0
                s += String.Format("11{0:X2}", wp.tuesday);            // 11(BYTE) 0
                s += String.Format("11{0:X2}", wp.wednesday);          // 11(BYTE) 0
                s += String.Format("11{0:X2}", wp.thursday);           // 11(BYTE) 0
                s += String.Format("11{0:X2}", wp.friday);             // 11(BYTE) 0
                s += String.Format("11{0:X2}", wp.saturday);           // 11(BYTE) 0
                s += String.Format("11{0:X2}", wp.sunday);             // 11(BYTE) 0
            }
            return s;
        }
    }

    [Serializable]
    public class day_profile_table
    {
        public List<day_profile> day_profiles;

        /// <summary>
        /// Each day adds "0202", a structure of two. Then comes "11" and the day id, then "01" and
        /// the number of actions, then one "0203" structure per action. An action holds its start
        /// time and script name as octet strings, plus "12" and four hex digits for the selector.
        /// For example, day 1 with one action of selector 1 gives "020211010101" "0203" "09…" "09…"
        /// "120001".
        /// </summary>
        public string ToOctetStr()
        {
            // A null profile list gives an empty array. A day whose day_schedule is null gets no
            // such check, so its Count call throws.
            if (day_profiles == null) return "0100";

            string s = String.Format("01{0:X2}", day_profiles.Count); // 1(SEQ_OF) LEN
            foreach (day_profile dp in day_profiles) {
                s += String.Format("020211{0:X2}01{1:X2}", dp.day_id, dp.day_schedule.Count); // 2(STRUCT) 2(LEN) 11(BYTE) day_id - 1(SEQ_OF) LEN
                foreach (day_profile_action da in dp.day_schedule) {
                    // day_profile_action ::= structure {
                    //   start_time       OCTET_STRING,(9)
                    //   script_logical_name OCTET_STRING,(9)
                    //   script_selector     LONG_UNSIGNED(18)};
                    s += "0203"; // 2(STRUCT) 03 (LEN)
                    s += cMeterTariffs.ByteArr2OctetStr(da.start_time);          // (9)
                    s += cMeterTariffs.ByteArr2OctetStr(da.script_logical_name); // (9)
                    s += String.Format("12{0:X4}", da.script_selector);          // (18)
                }
            }
            return s;
        }
    }

    [Serializable]
    public class special_days_table
    {
        public List<spec_day> special_days;

        /// <summary>
        /// Each entry adds a structure of three. For example, num 1, a 5-byte date and day_id 2
        /// give "0203" "120001" "0905…" "1102". A null list gives "0100".
        /// </summary>
        public string ToOctetStr()
        {
            if (special_days == null) return "0100";

            string s = String.Format("01{0:X2}", special_days.Count); // 1 (SEQ_OF) LEN
            foreach (spec_day sd in special_days)
            {
                s += "0203";//{2 (STRUCT) 3 (LEN)
                // Index uses four hex digits under tag 0x12 and day id two hex digits under tag
                // 0x11, while the date between them is an octet string.
                s += String.Format("12{0:X4}", sd.num);   // (18)
                s += cMeterTariffs.ByteArr2OctetStr(sd.day_date);   // (9)
                s += String.Format("11{0:X2}", sd.day_id);   // (17)
            }
            return s;
        }
    }

    #region Объекты 
    /// <summary>
    /// Объект Счетчик
    /// </summary>
    [Serializable]
    public class cMeter
    {
        /// <summary>
        /// Id, PortRef and Type come from database columns in the reader constructor. ParamList is
        /// searched by TariffToXmlStr for the FW keys.
        /// </summary>
        public int Id;
        public int PortRef;
        public string Name;
        public ulong Serial;
        public eMeterType Type;
        public string CallNum;
        public short Interval;
        public DateTime DtStart;
        public short Active;
        public string FW;
        public string Info;
        public List<cParameter> ParamList;
        public Operation Operation;

        public cMeter()
        {
        }

        /// <summary>
        /// Maps one row to a meter. A null idports becomes 0 and a null fw becomes "". Info is set
        /// to null, and ParamList and Operation are not assigned, so they stay null until a caller
        /// fills them.
        /// </summary>
        public cMeter(IDataReader reader)
        {
            this.Id = Convert.ToInt32(reader["idschet"]);
            this.PortRef = (reader["idports"] is DBNull) ? 0 : Convert.ToInt32(reader["idports"]);
            this.Name = Convert.ToString(reader["namefider"]);
            this.Serial = Convert.ToUInt64(reader["serial"]);
            // The byte is cast to eMeterType even when no enum member has that value.
            this.Type = (eMeterType)Convert.ToByte(reader["idtypeschet"]);
            this.CallNum = Convert.ToString(reader["callnum"]);
            this.Interval = Convert.ToInt16(reader["interval"]);
            this.DtStart = Convert.ToDateTime(reader["dt_start"]);
            this.Active = Convert.ToInt16(reader["isactive"]);
            this.FW = (reader["fw"] is DBNull) ? "" : reader["fw"].ToString();
            this.Info = null;
        }

        /// <summary>
        /// The meter is shown by serial number alone, so two meters with the same serial display
        /// alike.
        /// </summary>
        public override string ToString()
        {
            return this.Serial.ToString();
        }

        /// <summary>
        /// Maps parameter keys to display labels. The cMeterFW and cMeterFWVers entries in
        /// ParamList feed the meterType attribute in TariffToXmlStr.
        /// </summary>
        public static Dictionary<string, string> ParamKeyList = new Dictionary<string, string>
        {
            { Consts.cLogicalName, "Meter logical name"},
            { Consts.cMeterFW, "Meter type"},
            { Consts.cMeterFWVers, "Meter FW version"},
            { Consts.cMeterCoef, "Billing profile coefficient"},
            { Consts.cMeterLoadCoef, "Load profile coefficient"},
        };
    }

    [Serializable]
    public class cPort
    {
        public int Id;
        public int TypePortRef;
        public string Name;
        public int RsPort;
        public int RsSpeed;
        public string IpAddress;
        public int IpPort;
        public string ModemString;
        public int Period;
        public byte Active;
        public byte PortMode;
        public List<cParameter> ParamList;
        public Operation Operation;

        public cPort()
        {
        }

        /// <summary>
        /// Null rsport, rsspeed and ipport become 0. Convert.ToString turns a null ipadres or
        /// modemstr into "". Period, active and portmode have no null check.
        /// </summary>
        public cPort(IDataReader reader)
        {
            this.Id = Convert.ToInt32(reader["idports"]);
            this.TypePortRef = Convert.ToInt32(reader["idtypeport"]);
            this.Name = Convert.ToString(reader["nameports"]);
            this.RsPort = Convert.ToInt32((reader["rsport"] != DBNull.Value) ? reader["rsport"] : 0);
            this.RsSpeed = Convert.ToInt32((reader["rsspeed"] != DBNull.Value) ? reader["rsspeed"] : 0);
            this.IpAddress = Convert.ToString(reader["ipadres"]);
            this.IpPort = Convert.ToInt32((reader["ipport"] != DBNull.Value) ? reader["ipport"] : 0);
            this.ModemString = Convert.ToString(reader["modemstr"]);
            this.Period = Convert.ToInt32(reader["period"]);
            this.Active = Convert.ToByte(reader["active"]);
            this.PortMode = Convert.ToByte(reader["portmode"]);

            // Three columns of the row are kept as string parameters under the same keys that
            // ParamKeyList below labels. A null column gives an empty value.
            this.ParamList = new List<cParameter>()
            {
                new cParameter(){ParamKey="TIMEOFFSET", ParamValue=reader["timeoffset"].ToString()}, //из timeoffset 
                new cParameter(){ParamKey="IDLETIME", ParamValue=reader["handhtm"].ToString()}, //из handhtm 
                new cParameter(){ParamKey="READTIMEOUT", ParamValue=reader["readtm"].ToString()}, //из readtm 
            };
        }

        /// <summary>
        /// Gives for example "[ID5]" for Id 5.
        /// </summary>
        public string ToStringID()
        {
            string s = "ID" + this.Id.ToString();
            return "[" + s + "]";
        }

        public override string ToString()
        {
            // The ID form is used only when Name is null. A row read from the database gives ""
            // instead of null, so the fallback mostly applies to objects made with the
            // parameterless constructor.
            return this.Name ?? this.ToStringID();
        }

        /// <summary>
        /// Display labels for the three keys that the reader constructor stores in ParamList, with
        /// their units.
        /// </summary>
        public static Dictionary<string, string> ParamKeyList = new Dictionary<string, string>
        {
            { "TIMEOFFSET", "Shift of the request (sec)"},
            { "IDLETIME", "Direct port idle time (sec)"},
            { "READTIMEOUT", "Read timeout (msec)"},
        };
    }

    /// <summary>
    /// Объект Контроллер
    /// </summary>
    [Serializable]
    public class cController
    {
        public int Id;
        public int PortRef;
        public string Name;
        public ulong Serial;
        public eControllerType Type;
        public string CallNum;
        public DateTime DtStart;
        public short Active;
        public List<cParameter> ParamList;
        public Operation Operation;

        public cController()
        {
        }

        /// <summary>
        /// Reads the same idschet and idtypeschet columns as cMeter, but takes the name from descr.
        /// No column is read for ParamList or Operation.
        /// </summary>
        public cController(IDataReader reader)
        {
            this.Id = Convert.ToInt32(reader["idschet"]);
            this.PortRef = (reader["idports"] is DBNull) ? 0 : Convert.ToInt32(reader["idports"]);
            this.Name = Convert.ToString(reader["descr"]);
            this.Serial = Convert.ToUInt64(reader["serial"]);
            this.Type = (eControllerType)Convert.ToByte(reader["idtypeschet"]);
            this.CallNum = Convert.ToString(reader["callnum"]);
            this.DtStart = Convert.ToDateTime(reader["dt_start"]);
            this.Active = Convert.ToInt16(reader["isactive"]);
        }

        /// <summary>
        /// Gives for example "[SN123 ID5]" for serial 123 and Id 5.
        /// </summary>
        public override string ToString()
        {
            string s = "SN" + this.Serial.ToString() + " ID" + this.Id.ToString();
            return "[" + s + "]";
        }

        /// <summary>
        /// Only one controller parameter key is labelled, with its value in hours.
        /// </summary>
        public static Dictionary<string, string> ParamKeyList = new Dictionary<string, string>
        {
            { "PLC_PERIOD", "Period of the reading of the PLC configuration (hour)"},
        };
    }
    #endregion

    #region get_dc_param
    /// <summary>
    /// Holds a single host name, empty by default.
    /// </summary>
    [Serializable]
    public class cSysInfo
    {
        public string Hostname = "";
    }
    
    /// <summary>
    /// Time sync settings, disabled by default, with two empty server addresses and the poll bounds
    /// preset to 6 and 10.
    /// </summary>
    [Serializable]
    public class cNTPSettings
    {
        public bool Enable;
        public string IP1 = "";
        public string IP2 = "";
        public int MinPoll = 6;
        public int MaxPoll = 10;
    }
    
    /// <summary>
    /// The APN, user name and password start with placeholder text, and the other fields start
    /// empty.
    /// </summary>
    [Serializable]
    public class cGSMSettings
    {
        public string PIN = "";
        public string APN = "apn";
        public string Username = "user";
        public string Password = "pwd";
        public string PreferNetwork = "";
        public string SewingType = "";
    }
    
    /// <summary>
    /// Address, mask and gateway are kept as plain strings with no format check.
    /// </summary>
    [Serializable]
    public class cNetworkSettings
    {
        public string IP = "";
        public string Mask = "";
        public string GW = "";
    }
    #endregion

    #region Конфигурация ДЦ
    /// <summary>
    /// Groups the concentrator settings that Save writes as one XML document.
    /// </summary>
    [Serializable]
    public class cDCSettings
    {
        public bool Alarm;
        /// <summary>
        /// Сохраняет параметры в указанный файл..
        /// </summary>
        /// <param name="fName">Полное имя файла с параметрами.</param>
        public void Save(string fName) {
            // XmlSerializer writes public fields and honours XmlIgnore rather than NonSerialized,
            // so the status and error fields below are written as well.
            System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(typeof(QualeTo.cDCSettings));
            System.Xml.Serialization.XmlSerializerNamespaces n = new System.Xml.Serialization.XmlSerializerNamespaces();
            // Registering an empty prefix with an empty namespace stops the xsi and xsd
            // declarations from appearing on the root element.
            n.Add("", "");
            // StreamWriter creates or overwrites the file and uses UTF-8 without a byte order
            // mark.
            using (var stream = new System.IO.StreamWriter(fName)) {
                // Output is indented with tabs, lines end with "\r" only, and there is no XML
                // declaration.
                using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(stream, new System.Xml.XmlWriterSettings() {
                    Indent = true, IndentChars = "\t", NewLineChars = "\r", NewLineHandling = System.Xml.NewLineHandling.Replace, OmitXmlDeclaration = true })) {
                    s.Serialize(writer, this, n);
                }
            }
        }

        /// <summary>
        /// The nested settings objects are created at construction, so they are never null when
        /// serialised or when a caller sets their fields.
        /// </summary>
        public string Hostname = "";
        public cNTPSettings NTP = new cNTPSettings();
        public cGSMSettings GSM = new cGSMSettings();
        public cNetworkSettings ETH0 = new cNetworkSettings();
        public cNetworkSettings ETH1 = new cNetworkSettings();

        // Локальные переменные
        [NonSerialized]
        public string SettingsSaveStatus = "0";
        /// <summary>
        /// Starts empty and is meant to hold the message for a failed save.
        /// </summary>
        [NonSerialized]
        public string SettingsSaveError = "";

        /// <summary>
        /// Read status starts at "0", like the save status.
        /// </summary>
        [NonSerialized]
        public string SettingsReadStatus = "0";
        [NonSerialized]
        public string SettingsReadError = "";
    }
    #endregion
}
