/*
 * Enumerations for module commands: a command result state, the target module type, and manager
 * command codes, with service control at 1–8, configuration at 9–10 and logs at 11–12.
 */
namespace ARM
{
    public enum eCmdState
    {
        None = 0,
        Success = 1,
        Fail = 2
    }

    public enum eCmdModuleType
    {
        None = 0,
        ServicesManager = 1,
        Requester = 2,
        MailSever = 3
    }


    public enum eCmdManager
    {
        None = 0,
        GetServicesList = 1,
        GetServiceInfo = 2,
        SetServiceStartType = 3,
        InstallService = 4,
        StartService = 5,
        StopService = 6,
        RestartService = 7,
        UninstallService = 8,

        GetServiceConfig = 9,
        SetServiceConfig = 10,

        GetServiceLog = 11,
        GetRequesterLog = 12
    }
}
