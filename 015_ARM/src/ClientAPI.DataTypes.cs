/*
 * Holds the data types that ClientAPI passes around for meters, profiles, events, users and device
 * control objects, along with the text format some of them use. GetLimiter and SetLimiter both
 * forward to limiterInternalFunc and differ only in a read/write flag and the limiter they pass.
 * cApiDisconnectControl, cApiLimiter and cApiObis derive from cApiObj and round-trip through
 * "key=value" strings: ';'-separated for the first two and ','-separated for cApiObis. GetValue
 * does the parsing, and a limiter carries its OBIS block nested inside its own string.
 * needDataRead pages through results by advancing the shared cOffset by cLimit.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace ARM
{
    public partial class ClientAPI
    {
        /// <summary>
        /// Read variant: passes false and no limiter object, so the target meters come only from
        /// meterList, dcuId or idOnDCU.
        /// </summary>
        public List<cApiLimiter> GetLimiter(List<string> meterList = null, UpdateIdFuncDelegate UpdateIdFunc = null, cMassTask task = null, int? dcuId = null, int? idOnDCU = null)
        {
            return limiterInternalFunc(false, null, meterList, UpdateIdFunc, task, dcuId, idOnDCU);
        }

        /// <summary>
        /// Write variant: passes true together with the limiter settings in lim; the other
        /// arguments are forwarded unchanged, as in GetLimiter.
        /// </summary>
        public List<cApiLimiter> SetLimiter(cApiLimiter lim, List<string> meterList = null, UpdateIdFuncDelegate UpdateIdFunc = null, cMassTask task = null, int? dcuId = null, int? idOnDCU = null)
        {
            return limiterInternalFunc(true, lim, meterList, UpdateIdFunc, task, dcuId, idOnDCU);
        }

        /// <summary>
        /// Returns true only when the reply's count_before_limit is greater than cOffset + cLimit,
        /// and in that case moves cOffset on by cLimit first. With cLimit=100 and a count of 250,
        /// successive calls from offset 0 return true (offset 100), true (offset 200), then false.
        /// Calling it twice for one page skips a page. A null jObj or a missing count returns false
        /// and leaves cOffset unchanged, and a non-numeric count makes Convert.ToInt32 throw.
        /// </summary>
        private bool needDataRead(dynamic jObj)
        {
            if ((jObj != null) && (jObj["count_before_limit"] != null) && (Convert.ToInt32(jObj["count_before_limit"]) > cOffset + cLimit))
            {
                cOffset += cLimit;
                return true;
            }
            return false;
        }

        public class Channel
        {
            public int idSlaveFider;
            public int idSlaveMeter;
            public ulong serial;
            public string ln;
            public byte type;
            public int drMeter;
            public int period;
            public bool needAU;
            public bool needGR;
            public bool needSOB;
            public bool needParam;
            public bool needGrParam;
            public bool needCurDay;
            public int deepAU;
            public int deepGR;
            public int deepSOB;
            public bool needReread;
            public bool setLastDCU;
        }

        /// <summary>
        /// Holds the user's credentials. Upwd holds text that GetPwd passes through
        /// Cryptor_AES.Dec, and Ulvl is the level name parsed by Level.
        /// </summary>
        public class cUserData
        {
            public string Uname;
            public string Upwd;
            public string Ulvl;
            public string ErrMessage;

            /// <summary>
            /// An empty Ulvl, or one that Enum.Parse rejects, gives None instead of an exception.
            /// Matching ignores case, so "admin" and "Admin" resolve to the same member if one
            /// exists.
            /// </summary>
            public QualeTo.eUserLevel Level
            {
                get
                {
                    if (String.IsNullOrEmpty(Ulvl))
                        return QualeTo.eUserLevel.None;
                    try
                    {
                        return (QualeTo.eUserLevel)Enum.Parse(typeof(QualeTo.eUserLevel), Ulvl, true);
                    }
                    catch { return QualeTo.eUserLevel.None; }
                }
            }
            public string GetPwd()
            {
                // Trailing whitespace is stripped from the decrypted text before it is returned.
                return ARM.Cryptor_AES.Dec(Upwd,false).TrimEnd();
            }
        }

        /// <summary>
        /// Returns ack_ok whatever is passed in; the meters list is not read.
        /// </summary>
        public QualeTo.ResponseType ExecMeters(List<cApiMeter> meters)
        {
            return QualeTo.ResponseType.ack_ok;
        }
        public string SendDCImage(byte[] imData, QualeTo.RequestType tp)
        {
            return null;
        }

        public class DcInfo
        {
            public string name;
            public string logical_device_name;
            public string modification;
            public string software_version;
        }

        public class cApiMeter
        {
            /// <summary>
            /// Static, so a single dictionary is shared by every cApiMeter instance.
            /// </summary>
            public static Dictionary<string, string> ParamKeyList;
            public int Id;
            public Operation Operation;
            public List<QualeTo.cParameter> ParamList;
            public string Info;
            public string FW;
            public DateTime DtStart;
            public short Active;
            public string CallNum;
            public eMeterType2 Type;
            public ulong Serial;
            public string Name;
            public int PortRef;
            public short Interval;
        }
        public class cLoadProfile
        {
            public int serial;
            public DateTime dt;
            public short ind;
            public sbyte dr;
            public double? val;
            public double? valp;
            public byte h25;
            public byte rcode;
            public short interval;

        }
        public class cDailyProfile
        {
            public int serial;
            public DateTime dt;
            public double? tall;
            public double? t1;
            public double? t2;
            public double? t3;
            public double? t4;
            public sbyte dr;
            public byte rcode;
        }
        public class cQualityParams
        {
            public int serial;
            public DateTime dt;
            public Dictionary<short, double> qList;
        }
        public class cApiEvents
        {
            public int serial;
            public DateTime dt;
            public int ev;
            public string evInfo;
        }
        public class cApiGetData
        {
            public ulong mSerial;
            public byte mType;
            public string ln;
            public DateTime dtStart;
            public DateTime dtEnd;
            public sbyte dr;
            public object value;
        }
        /// <summary>
        /// Default implementations do nothing: LoadFromString ignores its input and GetDataString
        /// returns null unless a subclass overrides them.
        /// </summary>
        public abstract class cApiObj
        {
            public virtual void LoadFromString(string data)
            {
            }
            public virtual string GetDataString()
            {
                return null;
            }
        }

        public class cApiDisconnectControl : cApiObj
        {
            public string ln;
            public string state;
            public string error;
            public string output_state;
            public string control_state;
            public string control_mode;

            public string before_output_state;
            public string before_control_state;
            public string before_control_mode;

            /// <summary>
            /// Null or empty data leaves every field as it was. Otherwise every field is
            /// reassigned, so a key missing from data sets that field to null. Any exception is
            /// swallowed, which leaves the fields assigned before the failure in place.
            /// </summary>
            public override void LoadFromString(string data)
            {
                if (string.IsNullOrEmpty(data))
                    return;

                try
                {
                    ln = ClientAPI.GetValue(data, "ln", ';');
                    state = ClientAPI.GetValue(data, "state", ';');
                    error = ClientAPI.GetValue(data, cError, ';');

                    output_state = ClientAPI.GetValue(data, "ostate", ';');
                    control_state = ClientAPI.GetValue(data, "cstate", ';');
                    control_mode = ClientAPI.GetValue(data, "cmode", ';');

                    before_output_state = ClientAPI.GetValue(data, "bostate", ';');
                    before_control_state = ClientAPI.GetValue(data, "bcstate", ';');
                    before_control_mode = ClientAPI.GetValue(data, "bcmode", ';');
                }
                catch
                { }
            }

            public override string GetDataString()
            {
                // Starts with a delimiter and trims both ends at the return, so the result never
                // begins or ends with ';'. Empty fields are left out: ln="a", state="on" gives
                // "ln=a;state=on", and all-empty fields give "".
                string ret = ";";
                if (!string.IsNullOrEmpty(ln) )
                    ret += "ln=" + ln + ";";

                if (!string.IsNullOrEmpty(state))
                    ret += "state=" + state + ";";
                if (!string.IsNullOrEmpty(error))
                    ret += "error=" + error + ";";
                if (!string.IsNullOrEmpty(output_state))
                    ret += "ostate=" + output_state + ";";
                if (!string.IsNullOrEmpty(control_state))
                    ret += "cstate=" + control_state + ";";
                if (!string.IsNullOrEmpty(control_mode))
                    ret += "cmode=" + control_mode + ";";
                if (!string.IsNullOrEmpty(before_output_state))
                    ret += "bostate=" + before_output_state + ";";
                if (!string.IsNullOrEmpty(before_control_state))
                    ret += "bcstate=" + before_control_state + ";";
                if (!string.IsNullOrEmpty(before_control_mode))
                    ret += "bcmode=" + before_control_mode + ";";
                return ret.TrimStart(';').TrimEnd(';');
            }
        }
        public class cApiLimiter : cApiObj
        {
            public string ln;
            public string state;
            public string error;
            public cApiObis monitored_value;
            public int? threshold_active;
            public int? threshold_normal;
            public int? threshold_emergency;
            public int? min_over_threshold_duration;
            public int? min_under_threshold_duration;
            public bool? emergency_profile_active;

            public string output_state;
            public string control_state;
            public string control_mode;

            /// <summary>
            /// There is no try/catch here, so a malformed number or boolean throws out of int.Parse
            /// or bool.Parse. Numeric and boolean fields are assigned only when their key has a
            /// value and otherwise keep their previous contents. The string fields are always
            /// reassigned, and become null when their key is absent.
            /// </summary>
            public override void LoadFromString(string data)
            {
                if (string.IsNullOrEmpty(data))
                    return;

                ln = ClientAPI.GetValue(data, "ln", ';');
                state = ClientAPI.GetValue(data, "state", ';');
                error = ClientAPI.GetValue(data, cError, ';');

                // This works because GetValue splits each entry on the first '=' only. For
                // "ln=x;mval=cid=3,obis=y,atr=2" the value is "cid=3,obis=y,atr=2", which cApiObis
                // then splits on ','. An existing monitored_value object is reused and its fields
                // overwritten.
                if (!string.IsNullOrEmpty(ClientAPI.GetValue(data, "mval", ';')))
                {
                    if (monitored_value == null)
                        monitored_value = new cApiObis();
                    monitored_value.LoadFromString(ClientAPI.GetValue(data, "mval", ';'));
                }

                string rVal = ClientAPI.GetValue(data, "ta", ';');
                if (!string.IsNullOrEmpty(rVal))
                    threshold_active = int.Parse(rVal);

                rVal = ClientAPI.GetValue(data, "tn", ';');
                if (!string.IsNullOrEmpty(rVal))
                    threshold_normal = int.Parse(rVal);

                rVal = ClientAPI.GetValue(data, "te", ';');
                if (!string.IsNullOrEmpty(rVal))
                    threshold_emergency = int.Parse(rVal);

                rVal = ClientAPI.GetValue(data, "otd", ';');
                if (!string.IsNullOrEmpty(rVal))
                    min_over_threshold_duration = int.Parse(rVal);

                rVal = ClientAPI.GetValue(data, "utd", ';');
                if (!string.IsNullOrEmpty(rVal))
                    min_under_threshold_duration = int.Parse(rVal);

                rVal = ClientAPI.GetValue(data, "pa", ';');
                if (!string.IsNullOrEmpty(rVal))
                    emergency_profile_active = bool.Parse(rVal.ToLower());
                
                output_state = ClientAPI.GetValue(data, "ostate", ';');
                control_state = ClientAPI.GetValue(data, "cstate", ';');
                control_mode = ClientAPI.GetValue(data, "cmode", ';');
            }

            public override string GetDataString()
            {
                // Nullable numbers are skipped only when null, so a zero threshold is still
                // written as "ta=0".
                string ret = ";";
                if (!string.IsNullOrEmpty(ln))
                    ret += "ln=" + ln + ";";

                if (!string.IsNullOrEmpty(state))
                    ret += "state=" + state + ";";
                if (!string.IsNullOrEmpty(error))
                    ret += "error=" + error + ";";
                // The nested OBIS text uses ',' so that it stays a single ';'-separated entry. If
                // all its fields are empty it writes "mval=", which LoadFromString reads as empty
                // and skips.
                if (monitored_value != null)
                    ret += "mval=" + monitored_value.GetDataString() + ";";
                if (threshold_active != null)
                    ret += "ta=" + threshold_active + ";";
                if (threshold_normal != null)
                    ret += "tn=" + threshold_normal + ";";
                if (threshold_emergency != null)
                    ret += "te=" + threshold_emergency + ";";
                if (min_over_threshold_duration != null)
                    ret += "otd=" + min_over_threshold_duration + ";";
                if (min_under_threshold_duration != null)
                    ret += "utd=" + min_under_threshold_duration + ";";
                if (emergency_profile_active != null)
                    ret += "pa=" + emergency_profile_active + ";";
                
                if (!string.IsNullOrEmpty(output_state))
                    ret += "ostate=" + output_state + ";";
                if (!string.IsNullOrEmpty(control_state))
                    ret += "cstate=" + control_state + ";";
                if (!string.IsNullOrEmpty(control_mode))
                    ret += "cmode=" + control_mode + ";";


                return ret.TrimStart(';').TrimEnd(';');
            }
        }

        public class cApiObis : cApiObj
        {
            public string class_id;
            public string logical_name;
            public string attribute_index;

            /// <summary>
            /// Produces a display form with quoted names that LoadFromString cannot read back; use
            /// GetDataString for the round-trip format.
            /// </summary>
            public override string ToString()
            {
                return "'class_id': " + class_id + ", 'logical_name': '" + logical_name + "', 'attribute_index': " + attribute_index;
            }

            /// <summary>
            /// Keys are cid, obis and atr, split on ','; a key absent from data sets its field to
            /// null.
            /// </summary>
            public override void LoadFromString(string data)
            {
                if (string.IsNullOrEmpty(data))
                    return;

                class_id = ClientAPI.GetValue(data, "cid", ',');
                logical_name = ClientAPI.GetValue(data, "obis", ',');
                attribute_index = ClientAPI.GetValue(data, "atr", ',');
            }

            public override string GetDataString()
            {   
                string ret = ",";
                if (!string.IsNullOrEmpty(class_id))
                    ret += "cid=" + class_id + ",";
                if (!string.IsNullOrEmpty(logical_name))
                    ret += "obis=" + logical_name + ",";
                if (!string.IsNullOrEmpty(attribute_index))
                    ret += "atr=" + attribute_index + ",";

                // Same trimming pattern as the ';' types: class_id="3", logical_name="y" gives
                // "cid=3,obis=y", and empty fields are omitted.
                return ret.TrimStart(',').TrimEnd(',');
            }
        }
        /// <summary>
        /// Returns null for whitespace-only input, an empty name or no match. Key matching ignores
        /// case, and both key and value are trimmed. Entries without '=' are ignored and the first
        /// matching entry wins, so duplicates after it are never seen. Example: GetValue("ln=a;
        /// State = on", "state") returns "on".
        /// </summary>
        public static string GetValue(string input, string name, char delim = ';')
        {
            if (string.IsNullOrWhiteSpace(input) || string.IsNullOrEmpty(name))
                return null;

            string[] sa = input.Split(new char[] { delim }, StringSplitOptions.RemoveEmptyEntries);
            if (sa != null && sa.Length > 0)
            {
                foreach (string s in sa)
                {
                    // The limit of 2 keeps any further '=' inside the value, which is what lets a
                    // nested "cid=..,obis=.." block pass through intact.
                    string[] kv = s.Split(new char[] { '=' }, 2);
                    if (kv != null && kv.Length == 2 && string.Equals(kv[0].Trim(), name, StringComparison.OrdinalIgnoreCase))
                        return kv[1].Trim();

                }
            }

            return null;
        }

    }
}
