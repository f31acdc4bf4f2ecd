using System;
using System.Globalization;

namespace ARM
{
    /// <summary>MainVar: the members of the recalculation (Recalc, ScriptFunc) that the Conf and the Requester share.</summary>
    public static partial class MainVar
    {
        /// <summary>
        /// The result codes of data rows (rcode): read from the meter, completed from readings, taken
        /// from a received layout or a bypass feeder, entered by hand (fixed or not), calculated,
        /// filled, compensated, forecast, the bypass and the start and end readings of a meter.
        /// </summary>
        public enum Rcode
        {
            NoData = 0, AutoData = 100, NotFull = 101, FillData = 102, FromMaketData = 105, BypassFiderData = 106,
            Manual = 107, ManualFixed = 108, CalculatedData = 109, CalculatedDataNotFull = 110, Prognosis = 111,
            CompensationData = 112, PrognosisCalc = 113, BypassIn = 201, BypassOut = 202, StartVal = 211, EndVal = 212
        }

        /// <summary>A date-time as the suite's stored procedures take it: text in dd.MM.yyyy HH:mm:ss.</summary>
        public static string DateTimeToStoredProc(DateTime dt)
        {
            return "'" + dt.ToString(cDTime, CultureInfo.InvariantCulture) + "'";
        }

        /// <summary>
        /// The alerts of script results keep the mail and SMS tasks that sent them (t_sysparam
        /// USE_SILENT_MODE = 1): the results are written with those columns.
        /// </summary>
        public static bool UseSilentModeInAlert()
        {
            return localDM != null && GetParamStr("USE_SILENT_MODE", false) == "1";
        }
    }
}
