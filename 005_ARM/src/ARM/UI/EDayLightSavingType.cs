/*
 * Three cases numbered 0 to 2, so the default is SummerToWinter, and RegularDate comes last.
 */
namespace ARM.UI
{
    public enum EDayLightSavingType { SummerToWinter, WinterToSummer, RegularDate };
}
