/*
 * Lists template kinds; None is zero, the default for an unset value.
 */
namespace Common
{
    public enum ETemplateType
    {
        None = 0,
        Header = 1,
        Body = 2,
        Footer = 3,
        C_Group = 4
    }
}
