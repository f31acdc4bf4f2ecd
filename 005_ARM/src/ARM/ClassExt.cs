using System;
using System.Globalization;

namespace ARM
{
    internal static class ClassExt
    {
        /// <summary>
        /// Formats the integer part by the format's part before the dot, then copies fraction
        /// digits by truncation, not rounding, as many as the format has after the dot. Example:
        /// 2.679 with "0.00" gives "2.67".
        /// </summary>
        public static String ToStringOur(this double dt, String inFormat)
        {
            String result;
            String formatted;
            String[] formatParts = inFormat.Split('.');

            if (formatParts.Length < 2)
            {
                formatted = dt.ToString(inFormat + ".00");
                // Cutting 3 characters strips the separator and two decimals; rounding to .00 can
                // still carry into the integer part, so 2.999 with "0" gives "3".
                result = formatted.Substring(0, formatted.Length - 3);
            }
            else
            {
                formatted = Math.Truncate(dt).ToString(formatParts[0] + ".00");
                result = formatted.Substring(0, formatted.Length - 3);

                String[] valueParts = dt.ToString("F15", CultureInfo.InvariantCulture).Split('.');
                String fraction = valueParts[1].Substring(0, formatParts[1].Length);
                // Between -1 and 0 the truncated integer part is -0, which formats without its
                // sign; the sign is put back where the digits shown are not all zero.
                if (dt < 0 && !result.Contains("-") && fraction.Trim('0').Length > 0)
                    result = "-" + result;
                result = result + "." + fraction;
            }

            return result;
        }
    }
}
