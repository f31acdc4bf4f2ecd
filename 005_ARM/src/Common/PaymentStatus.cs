/*
 * Short-backed states numbered 0 to 3, with OK as 0, which is also the default.
 */
namespace Common
{
    public enum PaymentStatus : short
    {
        OK,
        NotSaved,
        EmptyBill,
        Duplicate
    }
}
