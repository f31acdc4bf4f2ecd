/*
 * Power is set to 1 and Month follows as 2, so 0 is not a member.
 */
namespace ARM
{
    public enum LimitType { Power = 1, Month };
}
