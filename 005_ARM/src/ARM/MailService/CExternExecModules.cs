using System;
using System.Diagnostics;
using System.IO;
using Common;

namespace ARM.Dispatcher
{
    /// <summary>
    /// The external modules of a transport (Config.IsUseExternConnModules): programs in the folder
    /// "Modules" beside the mail server, named by the transport's id, that open its connection
    /// before a send ("&lt;id&gt;_start"), close it after ("&lt;id&gt;_finish") and make the files
    /// of an object that "Sending" then sends ("&lt;id&gt;_make", given the object's code). A missing
    /// module is nothing to run; a module that ends with a code other than 0 has failed.
    /// </summary>
    public static class CExternExecModules
    {
        private const int ModuleTimeoutMs = 10 * 60 * 1000;

        public static bool ProcessStartConnModule(int transportId)
        {
            return Run(transportId, "start", string.Empty);
        }

        public static bool ProcessFinishConnModule(int transportId)
        {
            return Run(transportId, "finish", string.Empty);
        }

        public static bool ProcessExternalModule(int transportId, string objectId)
        {
            return Run(transportId, "make", objectId);
        }

        private static bool Run(int transportId, string step, string args)
        {
            if (!Config.Instance.IsUseExternConnModules)
                return true;
            string dir = Path.Combine(MainVar.APP_Path, "Modules");
            if (!Directory.Exists(dir))
                return true;
            string[] found = Directory.GetFiles(dir, transportId + "_" + step + ".*");
            if (found.Length == 0)
                return true;
            try
            {
                var psi = new ProcessStartInfo(found[0], args) { UseShellExecute = false, WorkingDirectory = dir };
                if (found[0].EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && Type.GetType("Mono.Runtime") != null)
                    psi = new ProcessStartInfo("mono", "\"" + found[0] + "\" " + args) { UseShellExecute = false, WorkingDirectory = dir };
                using (var p = Process.Start(psi))
                {
                    if (!p.WaitForExit(ModuleTimeoutMs))
                    {
                        p.Kill();
                        WWErrors.ToConsole(1, transportId, "{0}: timeout", found[0]);
                        return false;
                    }
                    WWErrors.ToConsole(2, transportId, "{0} {1}: {2}", found[0], args, p.ExitCode);
                    return p.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole(1, transportId, "{0}: {1}", found[0], ex.Message);
                return false;
            }
        }
    }
}
