/*
 * Load-profile and database settings, each starting at -1 until assigned.
 */
namespace ARM
{
    public class MeterConfig
    {
        public int LpLen = -1;
        public double KoefTransLP = -1;
        public int UnitLP = -1;
        public double KoefTransBD = -1;
        public int UnitBD = -1;
    }
}
