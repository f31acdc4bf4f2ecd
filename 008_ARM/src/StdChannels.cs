/*
 * Holds the measurement channel codes, with Standard as the single positive value and every other
 * kind negative.
 */
namespace ARM
{
    // Объект перечисления: Стандартные каналы измерения
    public enum StdChannels
    {
        Standard = 1,
        /// <summary>
        /// Codes descend from -2 to -10 without gaps, and no member uses zero, the enum's default.
        /// </summary>
        Telesignalization = -2,
        Amperage = -3,
        Voltage = -4,
        Frequency = -5,
        APower = -6,
        RPower = -7,               
        Gas = -8,
        Water = -9,
        Heat = -10
    }
}
