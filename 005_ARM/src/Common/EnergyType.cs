/*
 * Active is 1 and Reactive is 2, and None is 0, so None is also the default.
 */
namespace Common
{
    public enum EnergyType { Active = 1, Reactive = 2, None = 0 }
}
