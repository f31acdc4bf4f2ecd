/*
 * Serializable port record that is either created empty or filled from one database row. It holds
 * serial, network and modem settings, the polling period, the repeat count and timeouts, plus a
 * static table of parameter keys. ToString prefers the port name and falls back to an id tag.
 */
using System.Collections.Generic;
using System.Data;

namespace TelnoVik
{
    [System.Serializable]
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
        public int TimeOffset; // сдвиг времени последнего опроса
        public int RepeatCnt; // повторений при ошибке чтения
        public int ReadTM; // тайм-аут ожидания отклика
        public int WriteTM; // тайм-аут отправки запроса
        public int WriteDelay; // тайм-аут ожидания после отправки запроса
        public int HandShakeTM; // тайм-аут рукопожатия
        public List<cParameter> ParamList;
        public Operation Operation = Operation.None;

        public cPort()
        {
        }

        public cPort(IDataReader reader)
        {
            Id = System.Convert.ToInt32(reader["idports"]);
            TypePortRef = System.Convert.ToInt32(reader["idtypeport"]);
            Name = System.Convert.ToString(reader["nameports"]);
            // A DBNull in the serial port, speed or IP port column becomes 0; the other numeric
            // columns are converted directly and throw on DBNull.
            RsPort = System.Convert.ToInt32(reader["rsport"] != System.DBNull.Value ? reader["rsport"] : 0);
            RsSpeed = System.Convert.ToInt32(reader["rsspeed"] != System.DBNull.Value ? reader["rsspeed"] : 0);
            // Convert.ToString turns DBNull into an empty string, so a null address or modem
            // string becomes "", not null.
            IpAddress = System.Convert.ToString(reader["ipadres"]);
            IpPort = System.Convert.ToInt32(reader["ipport"] != System.DBNull.Value ? reader["ipport"] : 0);
            ModemString = System.Convert.ToString(reader["modemstr"]);
            Period = System.Convert.ToInt32(reader["period"]);
            Active = System.Convert.ToByte(reader["active"]);
            TimeOffset = System.Convert.ToInt32(reader["TimeOffset"]);
            RepeatCnt = System.Convert.ToInt32(reader["RepeatCnt"]);
            ReadTM = System.Convert.ToInt32(reader["ReadTM"]);
            WriteTM = System.Convert.ToInt32(reader["WriteTM"]);
            WriteDelay = System.Convert.ToInt32(reader["WriteDelay"]);
            // The column name differs from the field name.
            HandShakeTM = System.Convert.ToInt32(reader["HandHTM"]);

        }

        #region список параметров

        /// <summary>
        /// Static and shared by all ports; TIMEOFFSET is its only key.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, string> ParamKeyList = new System.Collections.Generic.Dictionary<string, string>()
                                      {
                                          { "TIMEOFFSET", "Сдвиг опроса (сек)" },
                                      };

        #endregion список параметров

        public string ToStringID()
        {
            string str = "ID" + this.Id;
            return "[" + str + "]";
        }

        public override string ToString()
        {
            // A port loaded from the database always has a non-null Name, even "" for a null
            // column, so the ID fallback applies only when Name was left unset, for example after
            // the parameterless constructor.
            return this.Name != null ? Name : ToStringID();
        }
    }
}
