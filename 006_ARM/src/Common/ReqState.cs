/*
 * Turns a pipe-separated status record from t_sysparam into display values for the request and
 * mailer processes. Each class either reads its own record through MainVar.localDM or takes a
 * string already read, and sends it through a private Init. Init fills the properties and reduces
 * State to -2 when the record is missing or malformed, or to -1 when its timestamp is too old. The
 * Get* methods map that State, plus a few flags, to colours from StateColor and to localized text.
 * Parsing happens once in the constructor, so an instance is a snapshot and is never refreshed.
 */
using System;
using System.Drawing;

using ARM;

namespace Common
{
    /// <summary>
    /// Status snapshot of one request process. State is -2 for an unreadable record, -1 for a stale
    /// one, or otherwise the numeric code stored in the record (0, 1 and 2 have display text).
    /// </summary>
    public class ReqState
    {
        /// <summary>
        /// Kept as set by the constructor; Init never changes it.
        /// </summary>
        private int _sector;

        public DateTime Dt { get; set; }

        public bool Autostart { get; set; }

        public short State { get; set; }

        public string Version { get; set; }

        public bool IsService { get; set; }

        public string IP { get; set; }

        public int Sector
        {
            get { return _sector; }
        }

        /// <summary>
        /// Sector 0 reads the unsuffixed parameter. Any other value is appended to the name, so
        /// sector 3 reads "REQSTATE3".
        /// </summary>
        public ReqState(int sector = 0)
        {
            _sector = sector;
            var sql = string.Format("SELECT val FROM t_sysparam WHERE paramtype = 15 AND paramname = '{0}'",
                "REQSTATE" + (sector == 0 ? string.Empty : sector.ToString()));

            var stateStr = MainVar.localDM.GetStringNE(sql);

            // The GetDBDateTime value is the reference time for the staleness check in Init,
            // rather than this machine's clock.
            Init(stateStr, MainVar.localDM.GetDBDateTime());
        }

        /// <summary>
        /// A sector string that fails to parse leaves _sector at 0 and does not stop Init from
        /// running.
        /// </summary>
        public ReqState(string stateStr, DateTime dtBase, string sector = "0")
        {
            int.TryParse(sector, out _sector);

            Init(stateStr, dtBase);
        }

        /// <summary>
        /// Record layout is time|autostart|state|version|isService[|ip]. The flags count as true
        /// only when exactly "1".
        /// </summary>
        private void Init(string stateStr, DateTime dtBase)
        {
            try
            {
                if (string.IsNullOrEmpty(stateStr))
                {
                    State = -2;
                    return;
                }

                string[] states = stateStr.Split('|');
                // At least five fields are required, and the sixth (IP) is optional. For example,
                // "…|1|0|v|0" parses with IP empty.
                if (states.Length < 5)
                {
                    State = -2;
                    return;
                }

                DateTime res;
                // The timestamp must match MainVar.cDTime exactly; any other form marks the record
                // unreadable.
                if (DateTime.TryParseExact(states[0], MainVar.cDTime, null, System.Globalization.DateTimeStyles.None, out res))
                {
                    Dt = res;
                    Autostart = states[1] == "1";
                    // A non-numeric or out-of-range state code throws here, and the catch turns
                    // that into State -2. Dt and Autostart stay set from the earlier lines.
                    State = Convert.ToInt16(states[2]);
                    Version = states[3];
                    IsService = states[4] == "1";
                    IP = states.Length >= 6 ? states[5] : string.Empty;
                }
                else
                {
                    State = -2;
                    return;
                }

                var deadTimeout = 65;
                // Staleness overrides the parsed code. With Dt 12:00:00 and dtBase 12:01:10 the
                // gap is 70 s, which is more than 65, so State becomes -1. A Dt ahead of dtBase
                // gives a negative gap and is never stale.
                if ((dtBase - Dt).TotalSeconds > deadTimeout)
                    State = -1;
            }
            catch
            {
                State = -2;
            }
        }

        /// <summary>
        /// -2 and -1 are shown as not running, 0 as stopped, and 1 or 2 as automatic. Any other
        /// code also falls back to the not-running colour.
        /// </summary>
        public Color GetColor()
        {
            switch (State)
            {
                case -2:
                case -1:
                    return StateColor.ColorNotRun;

                case 0:
                    return StateColor.ColorStop;

                case 1:
                case 2:
                    return StateColor.ColorAuto;
            }

            return StateColor.ColorNotRun;
        }

        /// <summary>
        /// Every State other than -2 and -1 counts as running, including codes with no colour or
        /// state text. A stale record adds its last timestamp to the not-running text.
        /// </summary>
        public string GetStatus()
        {
            switch (State)
            {
                case -2:
                    return ARM.Properties.CommonResource.cNotRun;

                case -1:
                    return ARM.Properties.CommonResource.cNotRun + " (" + Dt.ToString(MainVar.cDTime) + ")";

                default:
                    return ARM.Properties.CommonResource.cRun +
                           (Autostart ? string.Format(" ({0})", ARM.Properties.CommonResource.lblRequestAutostart.ToLower()) : string.Empty);
            }
        }

        /// <summary>
        /// Only an unreadable record gives an empty type. A stale one still reports service or exe
        /// from the fields it parsed.
        /// </summary>
        public string GetType()
        {
            switch (State)
            {
                case -2:
                    return string.Empty;

                default:
                    return IsService ? ARM.Properties.CommonResource.cService : "exe";
            }
        }

        /// <summary>
        /// Codes outside 0–2, including -1 and -2, give an empty string.
        /// </summary>
        public string GetState()
        {
            switch (State)
            {
                case 0:
                    return ARM.Properties.CommonResource.cReqStop;

                case 1:
                    return ARM.Properties.CommonResource.cReqAuto;

                case 2:
                    return ARM.Properties.CommonResource.lblManualRequest.ToLower();
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// Status snapshot of one mailer process. Its record holds no state code, so State stays at the
    /// default 0 for a live record, and Init can only lower it to -2 or -1.
    /// </summary>
    public class MailerState
    {
        public DateTime Dt { get; set; }

        public short State { get; set; }

        public bool IsAutostart { get; set; }

        public bool IsAutosend { get; set; }

        public string Version { get; set; }

        public bool IsService { get; set; }

        public DateTime LastSendDt { get; set; }

        public string LastSendInfo { get; set; }

        public string IP { get; set; }

        public MailerState(int sector = 0)
        {
            // Unlike ReqState, both sector 0 and sector 1 map to the unsuffixed "MAILERSTATE", and
            // sector 2 reads "MAILERSTATE2".
            string prefix = "MAILERSTATE" + (sector <= 1 ? string.Empty : sector.ToString());
            var sql = string.Format("SELECT val FROM t_sysparam WHERE paramtype = 15 AND paramname = '{0}'", prefix);

            var stateStr = MainVar.localDM.GetStringNE(sql);

            Init(stateStr, MainVar.localDM.GetDBDateTime());
        }

        public MailerState(string stateStr, DateTime dtBase)
        {
            Init(stateStr, dtBase);
        }

        /// <summary>
        /// Record layout is
        /// time|autostart|autosend|version|isService|lastSendTime|lastSendInfo[|ip]. Seven fields
        /// are required.
        /// </summary>
        private void Init(string stateStr, DateTime dtBase)
        {
            try
            {
                if (string.IsNullOrEmpty(stateStr))
                {
                    State = -2;
                    return;
                }

                string[] states = stateStr.Split('|');
                if (states.Length < 7)
                {
                    State = -2;
                    return;
                }

                DateTime res;
                if (DateTime.TryParseExact(states[0], MainVar.cDTime, null, System.Globalization.DateTimeStyles.None, out res))
                {
                    Dt = res;
                    IsAutostart = states[1] == "1";
                    IsAutosend = states[2] == "1";
                    Version = states[3];
                    IsService = states[4] == "1";
                    // The last-send time is optional. An empty or badly formatted field becomes
                    // DateTime.MinValue, which GetLastSend reads as "no date".
                    if (!string.IsNullOrEmpty(states[5]) &&
                        DateTime.TryParseExact(states[5], MainVar.cDTime, null, System.Globalization.DateTimeStyles.None, out res))
                        LastSendDt = res;
                    else
                        LastSendDt = DateTime.MinValue;

                    LastSendInfo = states[6];
                    IP = states.Length >= 8 ? states[7] : string.Empty;
                }
                else
                {
                    State = -2;
                    return;
                }

                // Same 65-second staleness rule as ReqState, measured against dtBase.
                var deadTimeout = 65;
                if ((dtBase - Dt).TotalSeconds > deadTimeout)
                    State = -1;
            }
            catch
            {
                State = -2;
            }
        }

        /// <summary>
        /// A live mailer (State 0) is shown as automatic when autosend is on and as stopped
        /// otherwise.
        /// </summary>
        public Color GetColor()
        {
            switch (State)
            {
                case -2:
                case -1:
                    return StateColor.ColorNotRun;

                case 0:
                    if (!IsAutosend)
                        return StateColor.ColorStop;
                    else
                        return StateColor.ColorAuto;
            }

            return StateColor.ColorNotRun;
        }

        public string GetStatus()
        {
            switch (State)
            {
                case -2:
                    return ARM.Properties.CommonResource.cNotRun;

                case -1:
                    return ARM.Properties.CommonResource.cNotRun + " (" + Dt.ToString(MainVar.cDTime) + ")";

                default:
                    // The appended label is chosen by IsAutostart, not IsAutosend.
                    return ARM.Properties.CommonResource.cRun + (IsAutostart ? string.Format(" ({0})", ARM.Properties.CommonResource.cAutoSend) : string.Empty);
            }
        }

        public string GetType()
        {
            switch (State)
            {
                case -2:
                    return string.Empty;

                default:
                    return IsService ? ARM.Properties.CommonResource.cService : "exe";
            }
        }

        public string GetState()
        {
            switch (State)
            {
                case 0:
                    return IsAutosend ? ARM.Properties.CommonResource.cAutoR : ARM.Properties.CommonResource.cManualR;
            }

            return string.Empty;
        }

        /// <summary>
        /// Only a live mailer with non-empty send info shows anything. The date, when known, goes
        /// on its own line above the info.
        /// </summary>
        public string GetLastSend()
        {
            return State == 0 && !string.IsNullOrEmpty(LastSendInfo)
                ? string.Format("{0}{1}", LastSendDt == DateTime.MinValue ? string.Empty : LastSendDt.ToString(MainVar.cDTime) + Environment.NewLine,
                    LastSendInfo)
                : string.Empty;
        }
    }

    /// <summary>
    /// Shared palette so the request and mailer displays colour the same states alike.
    /// </summary>
    public static class StateColor
    {
        public static readonly Color ColorNotRun = Color.Coral;
        public static readonly Color ColorAuto = Color.LimeGreen;
        public static readonly Color ColorStop = Color.Yellow;
    }
}
