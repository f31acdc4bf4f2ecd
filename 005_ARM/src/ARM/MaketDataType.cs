/*
 * Six data kinds numbered 0 to 5, so default(MaketDataType) is Hours, not None.
 */
namespace ARM
{
    public enum MaketDataType { Hours, HalfHours, Metrages, Month, Period, None };
}
