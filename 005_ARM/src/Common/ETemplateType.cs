/*
 * EnergyGroupType is an alias of C_Group, and both equal 4.
 */
namespace Common
{
    public enum ETemplateType{
        None,
        Header,
        Body,
        Footer,
        C_Group,
        EnergyGroupType = C_Group
    }
}
