/*
 * Meter record filled from one database row, then tuned by SetExtParam from a second set of rows
 * that switch individual archive reads on or off and set how deep each read goes. The constructor
 * must run before SetExtParam, and the option defaults apply to any archive for which no row is
 * found. ToString gives a short tag for logs.
 */
using System.Collections.Generic;
using System.Data;

namespace TelnoVik
{
    [System.Serializable]
    public class cMeter
    {
        public int Id;
        public int PortRef;
        public string Name;
        public ulong Serial;
        public eMeterType Type;
        public string CallNum;
        public System.DateTime DtStart;
        public short Active;
        public System.DateTime DtLast;
        public System.DateTime DtReq;
        public List<cParameter> ParamList;


        /// <summary>
        /// Defaults used when SetExtParam gets no row for the matching table id, or a null reader.
        /// </summary>
        public bool ReadAutoread = true;
        public int AutoreadDepth = 32;
        public bool ReadGR = false;
        public int GRDepth = 32;
        public bool ReadJurnal = true;
        public int JurnalDepth = 10;
        public bool ReadMultim = false;
        public bool JurnalOneTime = false;
        public Operation Operation = Operation.None;

        #region список параметров

        /// <summary>
        /// Static and empty, so meters declare no parameter keys of their own.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, string> ParamKeyList = new System.Collections.Generic.Dictionary<string, string>();

        #endregion список параметров

        public cMeter()
        {
        }

        public cMeter(IDataReader reader)
        {
            Id = System.Convert.ToInt32(reader["idschet"]);
            PortRef = reader["idports"] is System.DBNull ? 0 : System.Convert.ToInt32(reader["idports"]);
            Name = System.Convert.ToString(reader["namefider"]);
            Serial = System.Convert.ToUInt64(reader["serial"]);
            Type = (eMeterType)System.Convert.ToByte(reader["idtypeschet"]);
            CallNum = System.Convert.ToString(reader["callnum"]);
            DtStart = System.Convert.ToDateTime(reader["dt_start"]);
            Active = System.Convert.ToInt16(reader["isactive"]);
            // A missing column or a null value leaves DtLast at DateTime.MinValue, because every
            // exception is swallowed here; DtReq below is handled the same way.
            try
            {
                DtLast = System.Convert.ToDateTime(reader["dt_last"]);
            }
            catch {  }
            try
            {
                DtReq = System.Convert.ToDateTime(reader["dt_req"]);
            }
            catch { }
        }

        public void SetExtParam(IDataReader reader)
        {
            // With no reader, every option keeps its default.
            if (reader == null)
                return;
            // Reads the reader to its end, so the caller cannot read those rows again afterwards.
            while (reader.Read())
            {
                // The table id is matched as text, and unknown ids are skipped; if two rows share
                // an id, the later row overwrites the earlier one.
                switch (reader["idtable"].ToString())
                {
                    case ("1"):
                        // Only the exact text "1" enables the read; "0", "true" or an empty value
                        // all disable it.
                        ReadAutoread = reader["active"].ToString() == "1" ? true : false;
                        // int.Parse throws FormatException on an empty or non-numeric depth, which
                        // escapes this method and leaves the rows already applied in place.
                        AutoreadDepth = int.Parse(reader["deep"].ToString());
                        break;
                    case ("2"):
                        ReadGR = reader["active"].ToString() == "1" ? true : false;
                        GRDepth = int.Parse(reader["deep"].ToString());
                        break;
                    case ("3"):
                        ReadJurnal = reader["active"].ToString() == "1" ? true : false;
                        JurnalDepth = int.Parse(reader["deep"].ToString());
                        break;
                    // This option has an on/off flag only; its depth column is ignored.
                    case ("4"):
                        ReadMultim = reader["active"].ToString() == "1" ? true : false;
                        break;
                    case ("8"):
                        JurnalOneTime = reader["active"].ToString() == "1" ? true : false;
                        break;
                }
            }
        }

        public override string ToString()
        {
            var str = "SN" + Serial + " ID" + Id;
            return "[" + str + "]";
        }
    }
}
