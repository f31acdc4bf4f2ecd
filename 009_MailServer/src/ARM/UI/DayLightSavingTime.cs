/*
 * Classifies a date as a summer-to-winter, winter-to-summer or regular day using MainVar checks,
 * and supplies shift cell counts.
 */
using System;

namespace ARM.UI
{
    public static class DayLightSavingTime
    {
        public const int WTSShiftHourCell = 3, WTSShiftHalfHourCell = 6, WTSShift15MinCell = 12;
        public const int STWShiftHourCell = 24, STWShiftHalfHourCell = 48, STWShift15MinCell = 96;
        /// <summary>
        /// Integration 60, 30 or 15 gives 3, 6 or 12, matching the WTS constants; zero throws
        /// DivideByZeroException.
        /// </summary>
        public static int GetWTSShiftCell(int integration)
        {
            return 180 / integration;
        }
        public static EDayLightSavingType GetDayLightSavingTime(DateTime dt, bool UseDaylightSaving)
        {
            if (!UseDaylightSaving)
                return EDayLightSavingType.RegularDate;
            // Summer-to-winter is tested first, so it wins if both checks match.
            if (MainVar.SummerToWinter(dt))
                return EDayLightSavingType.SummerToWinter;
            if (MainVar.WinterToSummer(dt))
                return EDayLightSavingType.WinterToSummer;
            return EDayLightSavingType.RegularDate;
        }
    }
}
