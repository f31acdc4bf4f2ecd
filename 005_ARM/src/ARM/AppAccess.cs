/*
 * Access levels as bit values: FULL_ACCESS is 0xFFFF, and FULL_ACCESS_NOUSER is 0xEFFF, the same
 * value with bit 0x1000 cleared.
 */
namespace ARM
{
    public enum AppAccess { NO_ACCESS = 0, READ_ONLY = 1, FULL_ACCESS_NOUSER = 61439, FULL_ACCESS = 65535 }
}
