using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace ARM
{
    /// <summary>Extension methods the suite shares: date rounding, the clock-change days, number text, splitting.</summary>
    public static class ClassExtentions
    {
        public static DateTime RoundUp(this DateTime dt, TimeSpan d)
        {
            return new DateTime((dt.Ticks + d.Ticks - 1) / d.Ticks * d.Ticks, dt.Kind);
        }

        public static DateTime RoundDown(this DateTime dt, TimeSpan d)
        {
            return new DateTime(dt.Ticks / d.Ticks * d.Ticks, dt.Kind);
        }

        public static DateTime RoundToNearest(this DateTime dt, TimeSpan d)
        {
            return new DateTime((dt.Ticks + d.Ticks / 2) / d.Ticks * d.Ticks, dt.Kind);
        }

        private static DateTime LastSunday(int year, int month)
        {
            DateTime last = new DateTime(year, month, DateTime.DaysInMonth(year, month));
            return last.AddDays(-(int)last.DayOfWeek);
        }

        /// <summary>The day the clocks go forward (the last Sunday of March): a day of 23 hours.</summary>
        public static bool isWinterToSummer(this DateTime dt)
        {
            return dt.Date == LastSunday(dt.Year, 3);
        }

        /// <summary>The day the clocks go back (the last Sunday of October): a day of 25 hours.</summary>
        public static bool isSummerToWinter(this DateTime dt)
        {
            return dt.Date == LastSunday(dt.Year, 10);
        }

        /// <summary>The number text with the decimal separator of the current culture.</summary>
        public static string ReplaceDecSeparator(this string value)
        {
            string sep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            return value.Replace(".", sep).Replace(",", sep);
        }

        /// <summary>A number text with the current decimal separator; spaces become groupSeparator.</summary>
        public static string ReplaceDecSeparator(this string value, string groupSeparator)
        {
            string sep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            return value.Trim().Replace(" ", groupSeparator).Replace(",", sep).Replace(".", sep);
        }

        public static string[] SplitRemoveEmpty(this string value, params char[] separators)
        {
            return value.Split(separators, StringSplitOptions.RemoveEmptyEntries);
        }

        public static string[] SplitRemoveEmpty(this string value, params string[] separators)
        {
            return value.Split(separators, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>The item stands in the comma separated list.</summary>
        public static bool FindInList(this string list, string item)
        {
            return MainVar.FindInList(list, item);
        }

        /// <summary>The control is marked in its Tag as in use (true, or any tag that is not false).</summary>
        public static bool IsTag(this Control control)
        {
            return control.Tag is bool ? (bool)control.Tag : control.Tag != null;
        }
    }

    /// <summary>A description read from CommonResource by its key, in the language of the strings.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LDescriptionAttribute : DescriptionAttribute
    {
        private readonly string key;

        public LDescriptionAttribute(string key)
        {
            this.key = key;
        }

        public override string Description
        {
            get { return Properties.CommonResource.ResourceManager.GetString(key, Properties.CommonResource.Culture) ?? key; }
        }
    }

    public static class EnumExt
    {
        /// <summary>Each value of the enum with its description (its name when it has none).</summary>
        public static Dictionary<T, string> GetDescriptionsMap<T>() where T : struct
        {
            return Enum.GetValues(typeof(T)).Cast<T>().ToDictionary(v => v, v =>
            {
                var attr = typeof(T).GetField(v.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false).Cast<DescriptionAttribute>().FirstOrDefault();
                return attr == null ? v.ToString() : attr.Description;
            });
        }
    }
}
