using System.Globalization;

namespace ARM
{
    /// <summary>
    /// ReplaceDecSeparator with the group separator the callers pass (GetDataClass, the mail parsers);
    /// the Requester holds the same in its RequesterExtentions, so this file stays out of its build.
    /// </summary>
    public static class StringExtentions
    {
        /// <summary>A number text with the current decimal separator; spaces become groupSeparator.</summary>
        public static string ReplaceDecSeparator(this string value, string groupSeparator)
        {
            string sep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            return value.Trim().Replace(" ", groupSeparator).Replace(",", sep).Replace(".", sep);
        }
    }
}
