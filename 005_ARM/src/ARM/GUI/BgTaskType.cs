/*
 * Three task kinds with explicit values 0 to 2, so the default is ByTransportId.
 */
namespace ARM.GUI
{
    public enum BgTaskType
    {
        ByTransportId = 0,
        ByTaskId = 1,
        Automatic = 2
    }
}
