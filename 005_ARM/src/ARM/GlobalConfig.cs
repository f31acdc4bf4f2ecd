using System;
using System.IO;
using System.Xml.Serialization;

namespace ARM
{
    /// <summary>
    /// Settings shared by all programs of one installation, in GlobalConfig.cfg beside them.
    /// MultiUser keeps each user's settings and connection list in the user profile.
    /// </summary>
    public class GlobalConfig
    {
        public bool MultiUser;

        static GlobalConfig instance;

        [XmlIgnore]
        public static GlobalConfig Instance
        {
            get
            {
                if (instance == null)
                {
                    try
                    {
                        using (FileStream fs = new FileStream(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GlobalConfig.cfg"), FileMode.Open, FileAccess.Read))
                            instance = (GlobalConfig)new XmlSerializer(typeof(GlobalConfig)).Deserialize(fs);
                    }
                    catch (Exception)
                    {
                        instance = new GlobalConfig();
                    }
                }
                return instance;
            }
        }
    }
}
