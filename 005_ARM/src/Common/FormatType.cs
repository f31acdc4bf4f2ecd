/*
 * Byte-backed field kinds numbered 0 to 4, from Date through Sum.
 */
namespace Common
{
    public enum FormatType : byte
    {
        Date,
        Time,
        EDRPOU,
        Purpose,
        Sum
    }
}
