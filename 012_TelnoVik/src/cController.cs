/*
 * Serializable controller record that is either created empty or filled from one database row
 * through an IDataReader. A static table lists the parameter keys a controller understands, and
 * ToString gives a short tag for logs.
 */
using System.Collections.Generic;
using System.Data;

namespace TelnoVik
{
    [System.Serializable]
    public class cController
    {
        public int Id;
        public int PortRef;
        public string Name;
        public ulong Serial;
        public eControllerType Type;
        public string CallNum;
        public System.DateTime DtStart;
        public short Active;
        public List<cParameter> ParamList;
        public Operation Operation = Operation.None;


        #region список параметров

        /// <summary>
        /// Static, so all controllers share it; it maps each key to a readable description, and
        /// PLC_PERIOD is its only entry.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, string> ParamKeyList = new System.Collections.Generic.Dictionary<string, string>()
        {
            { "PLC_PERIOD", "Period of the reading of the PLC configuration (hour)" }
        };

        #endregion список параметров

        /// <summary>
        /// Leaves every field at its default, so ParamList stays null and Operation stays None
        /// until set.
        /// </summary>
        public cController()
        {
        }

        public cController(IDataReader reader)
        {
            Id = System.Convert.ToInt32(reader["idschet"]);
            // A null port column becomes 0; the other columns are converted directly, so a DBNull
            // in any of them throws.
            PortRef = reader["idports"] is System.DBNull ? 0 : System.Convert.ToInt32(reader["idports"]);
            Name = System.Convert.ToString(reader["descr"]);
            Serial = System.Convert.ToUInt64(reader["serial"]);

            // Converting through byte makes values above 255 throw OverflowException; the
            // resulting enum value is not checked against the defined members.
            Type = (eControllerType)System.Convert.ToByte(reader["idtypeschet"]);
            CallNum = System.Convert.ToString(reader["callnum"]);
            DtStart = System.Convert.ToDateTime(reader["dt_start"]);
            Active = System.Convert.ToInt16(reader["isactive"]);
        }

        public override string ToString()
        {
            // Example: Serial 123 and Id 7 give "[SN123 ID7]".
            string str = "SN" + Serial + " ID" + Id;
            return "[" + str + "]";
        }
    }
}
