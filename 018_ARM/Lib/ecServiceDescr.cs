using System;
using System.ServiceProcess;
using System.Xml.Serialization;

namespace ecServicesManager
{
    /// <summary>
    /// A service of the suite: its name, program and description as the service list holds them,
    /// and its state in the service control manager. Sent through the database by BinaryFormatter.
    /// </summary>
    [Serializable]
    public class ecServiceDescr
    {
        public string ServiceName;
        public string FileName;
        public string Description;
        public bool Active = true;
        [XmlIgnore]
        public bool Installed;
        [XmlIgnore]
        public ServicesFunc.eServiceStartType StartType;
        [XmlIgnore]
        public ServiceControllerStatus Status = ServiceControllerStatus.Stopped;
        [XmlIgnore]
        public string Version;

        public ecServiceDescr()
        {
        }

        /// <summary>The service as the service control manager knows it (Installed false when it does not).</summary>
        public ecServiceDescr(string name)
        {
            ServiceName = name;
            string path, displayName;
            Installed = ServicesFunc.QueryService(name, out Status, out StartType, out path, out displayName);
            if (Installed)
            {
                FileName = path;
                Description = displayName;
            }
        }

        public void UpdateVersion()
        {
            string err;
            Version = ServicesFunc.GetServiceVersion(this, out err);
        }

        public string FullInfo
        {
            get
            {
                return ServiceName + " - " + Description + "\r\n" + FileName + "\r\n"
                    + (Installed ? Status + ", " + StartType : ServicesFunc.ToLang("Сервіс не встановлено", "Not installed", "Служба не установлена"))
                    + (string.IsNullOrEmpty(Version) ? "" : " (v" + Version + ")");
            }
        }

        public override string ToString()
        {
            return ServiceName + " (" + (Installed ? Status.ToString() : ServicesFunc.ToLang("не встановлено", "not installed", "не установлена")) + ")";
        }
    }
}
