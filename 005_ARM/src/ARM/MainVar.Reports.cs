using System;

namespace ARM
{
    /// <summary>
    /// MainVar: the report generator (the time boxes of the report periods, the values of the report
    /// definitions it exports).
    /// </summary>
    public static partial class MainVar
    {
        /// <summary>The user sees groups of points (his list of groups is not empty).</summary>
        public static bool GetShowGroup()
        {
            return !string.IsNullOrEmpty(UserInfo.GrpList);
        }

        /// <summary>A database value as text, "" for NULL.</summary>
        public static string FormatValue(object value)
        {
            return value == null || value == DBNull.Value ? "" : value.ToString();
        }

        /// <summary>Minutes of the day as "HH:mm" (1440 as "24:00").</summary>
        public static string MinToTxt(int minutes)
        {
            return string.Format("{0:00}:{1:00}", minutes / 60, minutes % 60);
        }

        /// <summary>"HH:mm" as minutes of the day, 0 when it is not a time.</summary>
        public static int TxtToMin(string text)
        {
            string[] parts = (text ?? "").Split(':');
            int hours, minutes;
            if (parts.Length < 2 || !int.TryParse(parts[0].Trim(), out hours) || !int.TryParse(parts[1].Trim(), out minutes))
                return 0;
            return hours * 60 + minutes;
        }
    }
}
