/*
 * Request states numbered 0 to 3 in the order Primary, New, Accepted, Rejected, so the default is
 * Primary.
 */
namespace ARM
{
    public enum IBSReqStatus
    {
        Primary = 0,
        New,
        Accepted,
        Rejected
    }
}
