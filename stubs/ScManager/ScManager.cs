// Stand-in for the Windows service control manager, answering the command line and output of its
// client sc.exe (create, delete, config start=, query, qc, start, stop), for the hosts that have
// no such manager. A service is a file <name>.svc in the folder EC_SCM_DIR (by default
// <temp>/ScManager) holding its path, start type and display name; start runs the program under
// mono-service with the lock file <name>.lock (which holds its process id), stop sends it SIGTERM.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;

static class ScManager
{
    static readonly string Dir = Environment.GetEnvironmentVariable("EC_SCM_DIR") ?? Path.Combine(Path.GetTempPath(), "ScManager");
    static readonly string[] StartNames = { "BOOT_START", "SYSTEM_START", "AUTO_START", "DEMAND_START", "DISABLED" };

    static int Main(string[] args)
    {
        // Unlike sc.exe, where query without a service name lists all services, any command with
        // fewer than two arguments fails here with code 87.
        if (args.Length < 2)
            return Fail("USAGE", 87, "sc <query|qc|start|stop|create|delete|config> <name> [option= value ...]");
        Directory.CreateDirectory(Dir);
        string cmd = args[0].ToLowerInvariant(), name = args[1];
        var opts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        for (int i = 2; i + 1 < args.Length; i += 2)
            opts[args[i].TrimEnd('=')] = args[i + 1];
        Dictionary<string, string> svc = Load(name);
        if (cmd == "create")
        {
            if (svc != null)
                return Fail("CreateService", 1073, "The specified service already exists.");
            svc = new Dictionary<string, string> { { "binPath", opts["binPath"] }, { "DisplayName", opts.ContainsKey("DisplayName") ? opts["DisplayName"] : name }, { "start", "demand" } };
            return Save(name, svc, opts, "CreateService");
        }
        if (svc == null)
            return Fail("OpenService", 1060, "The specified service does not exist as an installed service.");
        int pid = RunningPid(name);
        switch (cmd)
        {
            case "delete":
                // The .svc file goes at once even while the service runs, whereas sc.exe only
                // marks a running service for deletion until it stops.
                File.Delete(SvcFile(name));
                Console.WriteLine("[SC] DeleteService SUCCESS");
                return 0;
            case "config":
                return Save(name, svc, opts, "ChangeServiceConfig");
            case "query":
                ServiceControllerStatus state = pid > 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
                Console.WriteLine("\r\nSERVICE_NAME: {0}\r\n        TYPE               : 10  WIN32_OWN_PROCESS\r\n        STATE              : {1}  {2}", name, (int)state, state.ToString().ToUpperInvariant());
                return 0;
            case "qc":
                string start = svc["start"];
                // Here boot and system show as 2 AUTO_START, where sc.exe shows 0 BOOT_START and 1
                // SYSTEM_START.
                int code = start == "disabled" ? 4 : start == "demand" ? 3 : 2;
                Console.WriteLine("[SC] QueryServiceConfig SUCCESS\r\n\r\nSERVICE_NAME: {0}\r\n        TYPE               : 10  WIN32_OWN_PROCESS\r\n        START_TYPE         : {1}   {2}{3}\r\n        BINARY_PATH_NAME   : {4}\r\n        DISPLAY_NAME       : {5}",
                    name, code, StartNames[code], start == "delayed-auto" ? "  (DELAYED)" : "", svc["binPath"], svc["DisplayName"]);
                return 0;
            case "start":
                if (svc["start"] == "disabled")
                    return Fail("StartService", 1058, "The service cannot be started, either because it is disabled or because it has no enabled devices associated with it.");
                if (pid > 0)
                    return Fail("StartService", 1056, "An instance of the service is already running.");
                string exe = svc["binPath"].Trim('"');
                Process.Start(new ProcessStartInfo("mono-service", string.Format("-l:\"{0}\" -d:\"{1}\" \"{2}\"", LockFile(name), Path.GetDirectoryName(exe), Path.GetFileName(exe))) { UseShellExecute = false }).WaitForExit();
                for (int i = 0; i < 100 && RunningPid(name) <= 0; i++)
                    Thread.Sleep(100);
                if (RunningPid(name) <= 0)
                    return Fail("StartService", 1053, "The service did not respond to the start or control request in a timely fashion.");
                Console.WriteLine("\r\nSERVICE_NAME: {0}\r\n        STATE              : 2  START_PENDING", name);
                return 0;
            case "stop":
                if (pid <= 0)
                    return Fail("ControlService", 1062, "The service has not been started.");
                Process.Start(new ProcessStartInfo("kill", pid.ToString()) { UseShellExecute = false }).WaitForExit();
                for (int i = 0; i < 300 && RunningPid(name) > 0; i++)
                    Thread.Sleep(100);
                File.Delete(LockFile(name));
                Console.WriteLine("\r\nSERVICE_NAME: {0}\r\n        STATE              : 3  STOP_PENDING", name);
                return 0;
        }
        return Fail(cmd, 87, "The parameter is incorrect.");
    }

    static string SvcFile(string name) { return Path.Combine(Dir, name + ".svc"); }

    static string LockFile(string name) { return Path.Combine(Dir, name + ".lock"); }

    static Dictionary<string, string> Load(string name)
    {
        if (!File.Exists(SvcFile(name)))
            return null;
        return File.ReadAllLines(SvcFile(name)).Where(l => l.Contains('=')).ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
    }

    static int Save(string name, Dictionary<string, string> svc, Dictionary<string, string> opts, string op)
    {
        foreach (var o in opts)
            svc[o.Key] = o.Value;
        File.WriteAllLines(SvcFile(name), svc.Select(p => p.Key + "=" + p.Value));
        Console.WriteLine("[SC] {0} SUCCESS", op);
        return 0;
    }

    /// <summary>The process id of the running service, or 0 when it is not running.</summary>
    static int RunningPid(string name)
    {
        int pid;
        if (File.Exists(LockFile(name)) && int.TryParse(File.ReadAllText(LockFile(name)).Trim(), out pid) && Directory.Exists("/proc/" + pid))
            return pid;
        return 0;
    }

    static int Fail(string op, int code, string text)
    {
        Console.WriteLine("[SC] {0} FAILED {1}:\r\n\r\n{2}", op, code, text);
        return code;
    }
}
