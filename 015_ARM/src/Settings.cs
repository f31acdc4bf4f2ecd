/*
 * Loads the program's main settings once, in the static constructor, from Data/MainSetting.xml
 * beside the executable, and exposes them as static fields. Each recognised element overwrites its
 * fields from its attributes. If the file is missing or a value fails to convert, the error passes
 * through WWErrors.CatchException and is thrown, which surfaces as a TypeInitializationException
 * on first use of the class. Path returns the trace folder, creating it on demand with a fallback
 * under the current directory.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using ARM.Properties;

namespace ARM
{
    public class Settings
    {
        #region Основные настройки


        private static string filename;
        public static bool AutoStart;
        public static string NameServer;
        public static string NameCatalog;
        public static string NameUser;
        private static string password;
        public static bool IsTrase;
        /// <summary>
        /// The trace folder stays .\ only until a Settings element supplies PathTrase.
        /// </summary>
        private static string path = @".\";
        public static int MetersPerThread;
        public static bool IsExit;
        public static int HourExit;
        public static int MinuteExit;        
        public static bool CheckSerial;
        public static bool IsVoise;     
        public static int DeepProfileDays = 0;
        public static int DMin;
        public static int DMax;
        public static bool WriteConfig;
        public static bool WaitTakeControl = true;
        public static uint ReadIntervalTimeout;
        #endregion

        static Settings()
        {
            
            // Built from the executable's folder, not the current directory: with {0} as the
            // separator, an executable in folder F gives F/Data/MainSetting.xml.
            filename = string.Format(System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + @"{0}Data{0}MainSetting.xml", System.IO.Path.DirectorySeparatorChar);
            XmlReader xmlread = null; 
            try
            {
                xmlread = new XmlTextReader(filename);
                while (xmlread.Read())
                {
                    // Only the element names Settings, Additional and Time are read, matched
                    // case-sensitively; a repeated element overwrites the values from the earlier
                    // one.
                    if (xmlread.NodeType == XmlNodeType.Element)
                        switch (xmlread.Name)
                        {
                            #region Настройки
                            case "Settings":
                                // Convert.ToBoolean, Convert.ToInt32 and Convert.ToUInt32 turn a
                                // missing attribute into false or 0, so absent values quietly take
                                // those defaults instead of failing.
                                AutoStart = Convert.ToBoolean(xmlread.GetAttribute("AutoStart"));
                                NameServer = xmlread.GetAttribute("NameServer");
                                NameCatalog = xmlread.GetAttribute("NameCatalog");
                                NameUser = xmlread.GetAttribute("NameUser");
                                password = xmlread.GetAttribute("Password");
								IsTrase = Convert.ToBoolean(xmlread.GetAttribute("IsTrase"));
                                MetersPerThread = Convert.ToInt32(xmlread.GetAttribute("MetersPerThread"));
                                IsExit = Convert.ToBoolean(xmlread.GetAttribute("AutoExit"));
                                HourExit = Convert.ToInt32(xmlread.GetAttribute("HourExit"));
                                MinuteExit = Convert.ToInt32(xmlread.GetAttribute("MinuteExit"));                                
                                CheckSerial = Convert.ToBoolean(xmlread.GetAttribute("CheckSerial"));
                                IsVoise = Convert.ToBoolean(xmlread.GetAttribute("IsVoise"));
                                WriteConfig = Convert.ToBoolean(xmlread.GetAttribute("WriteConfig"));
                                // PathTrase is required. Trailing backslashes are trimmed and
                                // exactly one is added back, so D:\Log\\ becomes D:\Log\. A
                                // missing attribute makes TrimEnd throw and aborts loading.
                                path = xmlread.GetAttribute("PathTrase").TrimEnd('\\') + @"\";
                                break;
                            case "Additional":
                                DeepProfileDays = Convert.ToInt32(xmlread.GetAttribute("DeepProfileDays"));
                                WaitTakeControl = Convert.ToBoolean(xmlread.GetAttribute("WaitTakeControl"));
                                ReadIntervalTimeout = Convert.ToUInt32(xmlread.GetAttribute("ReadIntervalTimeout"));
                                break;
                            case "Time":
                                DMin = Convert.ToInt32(xmlread.GetAttribute("DMin"));
                                DMax = Convert.ToInt32(xmlread.GetAttribute("DMax"));
                                break;
                            #endregion
                        }
                }
            }
            catch (Exception e)
            {
                string cap = CommonResource.cInitConfigError;
                throw WWErrors.CatchException(e, false, true, cap);
            }
            finally
            {
                // Runs on success and on failure, so the file is released even when loading
                // throws.
                if (xmlread != null)
                    xmlread.Close();
            }
        }


        public static string Path
        {
            get
            {
                // The folder is created on first access. If creation fails, the getter falls back
                // to a Trace folder under the current directory and keeps it for later calls.
                if (!Directory.Exists(path))
                {
                    try
                    {
                        Directory.CreateDirectory(path);
                    }
                    catch
                    {
                        Directory.CreateDirectory(string.Format(Directory.GetCurrentDirectory() + @"{0}Trace", System.IO.Path.DirectorySeparatorChar));
                        path = string.Format(Directory.GetCurrentDirectory() + @"{0}Trace{0}", System.IO.Path.DirectorySeparatorChar);
                    }
                }

                // A PathTrase made only of backslashes leaves path as a lone backslash, the
                // current drive's root, which exists and so passes the check above. It is
                // redirected here to a Trace folder under the current directory.
                if (path == @"\")
                {
                    Directory.CreateDirectory(Directory.GetCurrentDirectory() + @"\Trace");
                    path = Directory.GetCurrentDirectory() + @"\Trace\";
                }
                return path;
            }
        }


    }
}
