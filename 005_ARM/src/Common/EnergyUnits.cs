/*
 * kWt is 0 and MWt is 1, so an uninitialised value reads as kWt.
 */
namespace Common
{
    public enum EnergyUnits { kWt, MWt }
}
