/*
 * Direction sign: SENDING is -1, RECEIVING is +1, and UNKNOWN is 0, which is also the default
 * value.
 */
namespace ARM
{
    public enum TrDirs { SENDING = -1, RECEIVING = 1, UNKNOWN = 0 };
}
