using System;
using System.Globalization;

namespace ARM
{
    /// <summary>
    /// MainVar: program updates through the update server (aldaRo).
    /// </summary>
    public static partial class MainVar
    {
        /// <summary>
        /// The update server is working when its heartbeat (t_sysparam UPSERVERSTATE,
        /// "time|autostart|state|version|type") is at most five minutes old and says Running.
        /// </summary>
        public static bool UpServerWorking()
        {
            string[] state = (GetParamStr("UPSERVERSTATE", false) ?? "").Split('|');
            DateTime beat;
            if (state.Length < 3 || state[2] != "0" || !DateTime.TryParseExact(state[0], cDTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out beat))
                return false;
            return (localDM.GetDBDateTime() - beat).TotalMinutes <= 5;
        }
    }
}
