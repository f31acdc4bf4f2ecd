/*
 * Short-backed, with a single member, Payment, as 1, so 0 has no name.
 */
namespace Common
{
    public enum PaymentType : short
    {
        Payment = 1
    }
}
