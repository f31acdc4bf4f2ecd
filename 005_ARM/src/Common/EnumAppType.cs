/*
 * Exe is 0 and Service is 1, so the default is Exe.
 */
namespace Common
{
    public enum EnumAppType { Exe, Service };
}
