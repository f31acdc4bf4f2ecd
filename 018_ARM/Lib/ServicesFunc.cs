using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Xml;

namespace ecServicesManager
{
    /// <summary>
    /// Service control through the service control manager's client sc.exe (create, delete, config,
    /// query, qc, start, stop); where Windows is missing, through its stand-in ScManager.exe beside
    /// this assembly. Also the programs' files beside a service: version, config and log.
    /// </summary>
    public static class ServicesFunc
    {
        /// <summary>Sent as int between the managers: the values stay.</summary>
        public enum eServiceStartType { Unknown, AutomaticDelayed, Automatic, Manual, Disabled }

        /// <summary>sc's start= names of the start types.</summary>
        private static readonly string[] scStartNames = { "", "delayed-auto", "auto", "demand", "disabled" };

        /// <summary>The text of the interface language (the current UI culture): uk, en, else ru.</summary>
        public static string ToLang(string ua, string en, string ru)
        {
            switch (Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName)
            {
                case "uk": return ua;
                case "en": return en;
                default: return ru;
            }
        }

        public static bool IsAdmin()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static bool IsFileExist(string fileName)
        {
            return !string.IsNullOrEmpty(fileName) && File.Exists(GetFullPath(fileName));
        }

        /// <summary>A path relative to the program folder made full.</summary>
        public static string GetFullPath(string fileName)
        {
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName));
        }

        /// <summary>The config beside a program: its name with the extension .cfg.</summary>
        public static string GetConfName(string fileName)
        {
            return Path.ChangeExtension(GetFullPath(fileName), ".cfg");
        }

        #region Service control manager
        /// <summary>Runs sc with the arguments; returns its exit code (0 on success).</summary>
        private static int Sc(string args, out string output)
        {
            ProcessStartInfo psi = Environment.OSVersion.Platform == PlatformID.Win32NT ? new ProcessStartInfo("sc.exe", args)
                : new ProcessStartInfo("mono", "\"" + Path.Combine(Path.GetDirectoryName(typeof(ServicesFunc).Assembly.Location), "ScManager.exe") + "\" " + args);
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            psi.RedirectStandardOutput = true;
            using (Process p = Process.Start(psi))
            {
                output = p.StandardOutput.ReadToEnd().Trim();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        /// <summary>The value of a field of sc's answer ("        STATE              : 4  RUNNING").</summary>
        private static string ScValue(string output, string field)
        {
            string line = output.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith(field + " "));
            return line == null ? "" : line.Substring(line.IndexOf(':') + 1).Trim();
        }

        /// <summary>Asks the manager for a service; false when it is not installed.</summary>
        internal static bool QueryService(string name, out ServiceControllerStatus status, out eServiceStartType startType, out string path, out string displayName)
        {
            string output;
            status = ServiceControllerStatus.Stopped;
            startType = eServiceStartType.Unknown;
            path = displayName = null;
            if (string.IsNullOrEmpty(name) || Sc("query \"" + name + "\"", out output) != 0)
                return false;
            status = (ServiceControllerStatus)int.Parse(ScValue(output, "STATE").Split(' ')[0]);
            if (Sc("qc \"" + name + "\"", out output) == 0)
            {
                string type = ScValue(output, "START_TYPE");
                startType = type.StartsWith("2") ? (type.Contains("DELAYED") ? eServiceStartType.AutomaticDelayed : eServiceStartType.Automatic)
                    : type.StartsWith("3") ? eServiceStartType.Manual : type.StartsWith("4") ? eServiceStartType.Disabled : eServiceStartType.Unknown;
                path = ScValue(output, "BINARY_PATH_NAME").Trim('"');
                displayName = ScValue(output, "DISPLAY_NAME");
            }
            return true;
        }

        public static bool IsServiceInstall(ecServiceDescr serv)
        {
            string output;
            return serv != null && !string.IsNullOrEmpty(serv.ServiceName) && Sc("query \"" + serv.ServiceName + "\"", out output) == 0;
        }

        public static ServiceControllerStatus GetServiceStatus(ecServiceDescr serv, out string err)
        {
            ecServiceDescr s = new ecServiceDescr(serv.ServiceName);
            err = s.Installed ? null : ToLang("Сервіс не встановлено", "Not installed", "Служба не установлена");
            return s.Status;
        }

        public static eServiceStartType GetServiceStartType(ecServiceDescr serv, out string err)
        {
            ecServiceDescr s = new ecServiceDescr(serv.ServiceName);
            err = s.Installed ? null : ToLang("Сервіс не встановлено", "Not installed", "Служба не установлена");
            return s.StartType;
        }

        /// <summary>Whether the installed service runs the program the description names.</summary>
        public static bool CheckPath(ecServiceDescr serv, out string err)
        {
            ecServiceDescr s = new ecServiceDescr(serv.ServiceName);
            err = null;
            if (s.Installed && string.Equals(GetFullPath(s.FileName), GetFullPath(serv.FileName), StringComparison.OrdinalIgnoreCase))
                return true;
            err = s.FileName;
            return false;
        }

        /// <summary>Starts (Running) or stops (Stopped) the service and waits for that state.</summary>
        public static bool SetServiceStatus(ecServiceDescr serv, ServiceControllerStatus status, out string err)
        {
            string output;
            if (Sc((status == ServiceControllerStatus.Running ? "start \"" : "stop \"") + serv.ServiceName + "\"", out output) != 0)
            {
                err = output;
                return false;
            }
            for (int i = 0; i < 60; i++)
            {
                if (GetServiceStatus(serv, out err) == status)
                    return true;
                Thread.Sleep(500);
            }
            err = output;
            return false;
        }

        public static bool SetServiceStartType(ecServiceDescr serv, eServiceStartType type, out string err)
        {
            return SetServiceStartType(serv.ServiceName, type, out err);
        }

        public static bool SetServiceStartType(string serviceName, eServiceStartType type, out string err)
        {
            if (type == eServiceStartType.Unknown)
            {
                err = "Unknown start type";
                return false;
            }
            return Sc("config \"" + serviceName + "\" start= " + scStartNames[(int)type], out err) == 0;
        }

        /// <summary>Registers the program as a service; err holds the manager's answer either way.</summary>
        public static bool Install(string serviceName, string fileName, string description, string startType, out string err)
        {
            return Sc(string.Format("create \"{0}\" binPath= \"{1}\" start= {2} DisplayName= \"{3}\"", serviceName, GetFullPath(fileName), startType, description), out err) == 0;
        }

        /// <summary>Stops the service when it runs and removes it from the manager.</summary>
        public static bool Uninstall(ecServiceDescr serv, out string err)
        {
            if (GetServiceStatus(serv, out err) != ServiceControllerStatus.Stopped)
                SetServiceStatus(serv, ServiceControllerStatus.Stopped, out err);
            return Sc("delete \"" + serv.ServiceName + "\"", out err) == 0;
        }
        #endregion

        /// <summary>
        /// Writes the database connection into the config of the service's program (the XML of its
        /// Config: UserName, isStorePwd, Password (encrypted), Server, DataBase, DB_TYPE).
        /// </summary>
        public static bool SetConfDBParams(ecServiceDescr serv, string userName, bool isStorePwd, string encPassword, string server, string dataBase, string dbType, out string err)
        {
            try
            {
                string confName = GetConfName(serv.FileName);
                XmlDocument doc = new XmlDocument();
                if (File.Exists(confName))
                    doc.Load(confName);
                else
                    doc.AppendChild(doc.CreateElement("Config"));
                string[,] values = { { "UserName", userName }, { "isStorePwd", isStorePwd ? "true" : "false" }, { "Password", encPassword }, { "Server", server }, { "DataBase", dataBase }, { "DB_TYPE", dbType } };
                for (int i = 0; i < values.GetLength(0); i++)
                {
                    XmlNode node = doc.DocumentElement[values[i, 0]] ?? doc.DocumentElement.AppendChild(doc.CreateElement(values[i, 0]));
                    node.InnerText = values[i, 1] ?? "";
                }
                doc.Save(confName);
                err = null;
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        public static bool RunApplication(string fileName, string args, out string err)
        {
            try
            {
                string path = GetFullPath(fileName);
                Process.Start(new ProcessStartInfo(path, args) { WorkingDirectory = Path.GetDirectoryName(path), UseShellExecute = false });
                err = null;
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        /// <summary>The text of the config beside a program.</summary>
        public static string GetConfByExeName(string fileName, out string err)
        {
            try
            {
                err = null;
                return File.ReadAllText(GetConfName(fileName));
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Today's log of a program: the folder LogDir of its config (relative to the program), in it
        /// the day's folder yyyyMMdd, and the program's log (port -1) or the log of a port
        /// ("... id{port}.log"); the last lines only when lines > 0.
        /// </summary>
        public static string GetLogByExeName(string fileName, out string err, int port = -1, int lines = -1)
        {
            try
            {
                string exe = GetFullPath(fileName);
                XmlDocument doc = new XmlDocument();
                string logDir = ".\\log";
                if (File.Exists(GetConfName(exe)))
                {
                    doc.Load(GetConfName(exe));
                    logDir = doc.DocumentElement["LogDir"]?.InnerText ?? logDir;
                }
                if (logDir == "" || logDir[0] == '.')
                    logDir = Path.Combine(Path.GetDirectoryName(exe), logDir);
                string dayDir = Path.Combine(logDir, DateTime.Now.ToString("yyyyMMdd"));
                string log = port == -1 ? Path.Combine(dayDir, Path.GetFileNameWithoutExtension(exe) + ".log")
                    : Directory.GetFiles(dayDir, "*id" + port + ".log").FirstOrDefault();
                if (log == null || !File.Exists(log))
                {
                    err = "Log not found: " + (log ?? dayDir);
                    return null;
                }
                string[] text;
                using (StreamReader sr = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    text = sr.ReadToEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                err = null;
                return string.Join("\r\n", lines > 0 ? text.Skip(Math.Max(0, text.Length - lines)) : text);
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return null;
            }
        }

        /// <summary>The polling log of a Requester port: "portId[;lines]".</summary>
        public static string GetRequesterLog(object param, out string err)
        {
            string[] ps = param.ToString().Split(';');
            return GetLogByExeName("Requester.exe", out err, Convert.ToInt32(ps[0]), ps.Length > 1 ? Convert.ToInt32(ps[1]) : -1);
        }

        /// <summary>The file version of the program.</summary>
        public static string GetServiceVersion(ecServiceDescr serv, out string err)
        {
            try
            {
                err = null;
                return FileVersionInfo.GetVersionInfo(GetFullPath(serv.FileName)).FileVersion;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return "";
            }
        }
    }
}
