using System;
using System.Globalization;

namespace ARM
{
    /// <summary>
    /// MainVar: program updates through the update server (aldaRo).
    /// </summary>
    public static partial class MainVar
    {
        /// <summary>Kinds of the requests in t_update_b (u_type) that aldaRo serves.</summary>
        public enum TypeReq
        {
            /// <summary>A changed program file, by its path in t_update (005's Updater).</summary>
            GetUpdateAll = 0,
            /// <summary>A folder of the etalon as a JSON tree.</summary>
            GetDirInfo = 1,
            /// <summary>One file of the etalon, zipped.</summary>
            GetFileContent = 2,
            /// <summary>A file the client puts into the etalon.</summary>
            PutFile = 3
        }

        /// <summary>aldaRo sends the program files zipped: 005's Updater unzips every file it receives.</summary>
        public static bool UseZipUpdate = true;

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
