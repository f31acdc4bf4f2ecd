/*
 * Defines a private enumeration inside the partial device class, numbering eight data kinds from 0
 * through 7.
 */
namespace ARM
{
    public partial class Esya_HES_DCU : MeterDevice
    {
        private enum jDataType
        {
            Instant = 0,
            Cur = 1,
            Daily = 2,
            Hours = 3,
            Events = 4,
            Snap = 5,
            jFull = 6,
            jDate = 7
        }
    }
}
