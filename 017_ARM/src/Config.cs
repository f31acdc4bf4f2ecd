/*
 * Holds the program's settings as one shared instance. The instance is loaded from ecReDirect.cfg
 * on first access and written back by Save.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace ARM
{
    /// <summary>
    /// Settings singleton of ecReDirect; its public fields become the XML elements of ecReDirect.cfg
    /// beside the program.
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Guards the first load so that threads racing on Instance deserialize the file only once.
        /// </summary>
        private static object lockFlag = new object();

        static Config instance;

        public string LogDir = @".\log";
        public bool AutoRun;
        public Point MainFormPoint;
        public ecPort PortIn;
        public ecPort PortOut;
        public int maxBufSize = 4096;

        static string FileName
        {
            get { return Path.Combine(Application.StartupPath, "ecReDirect.cfg"); }
        }

        [XmlIgnore]
        public static Config Instance
        {
            get
            {
                lock (lockFlag)
                {
                    // After the first load, later reads return the same object, so changes made in
                    // memory persist until Save writes them.
                    if (instance == null)
                    {
                        try
                        {
                            using (FileStream fs = new FileStream(FileName, FileMode.Open, FileAccess.Read))
                                instance = (Config)new XmlSerializer(typeof(Config)).Deserialize(fs);
                        }
                        catch (Exception)
                        {
                            // A missing or unreadable file yields the field defaults.
                            instance = new Config();
                        }
                    }
                }
                return instance;
            }
        }

        public void Save()
        {
            // FileMode.Create overwrites any earlier file with the current field values.
            using (FileStream fs = new FileStream(FileName, FileMode.Create))
                new XmlSerializer(typeof(Config)).Serialize(fs, this);
        }
    }
}
