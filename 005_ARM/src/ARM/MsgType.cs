/*
 * Message levels are numbered 1 to 5 from ERROR to TRACE, so 0 is not a member.
 */
namespace ARM
{
    public enum MsgType { ERROR = 1, WARNING, MSG, DEBUG, TRACE }
}
