/*
 * Formats a double with the given pattern, but cuts the fractional digits off instead of rounding
 * them. It keeps as many decimal places as the pattern has after its dot.
 */
using System;
using System.Globalization;

namespace ARM
{
    internal static class ClassExt
    {
        public static String ToStringOur(this double dt, String inFormat)
        {
            String result;
            String formatted;
            String[] formatParts = inFormat.Split('.');

            if (formatParts.Length < 2)
            {
                formatted = dt.ToString(inFormat + ".00");
                result = formatted.Substring(0, formatted.Length - 3);
            }
            else
            {
                formatted = dt.ToString(formatParts[0] + ".00");
                result = formatted.Substring(0, formatted.Length - 3);

                String[] valueParts = dt.ToString("F15", CultureInfo.InvariantCulture).Split('.');
                // Example with 3.456 and "0.00": "3.46" minus its last three chars gives "3". The
                // invariant F15 digits "456…" are cut to two, "45". The result is "3.45".
                result = result + "." + valueParts[1].Substring(0, formatParts[1].Length);
            }

            return result;
        }
    }
}
