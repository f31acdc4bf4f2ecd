using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using ecServicesManager;

namespace ARM
{
    /// <summary>
    /// Settings singleton of ecServicesManager; its public fields become the XML elements of
    /// ecServicesManager.cfg beside the program. The password is kept encrypted in the file.
    /// </summary>
    public class Config
    {
        private static object lockFlag = new object();

        static Config instance;

        /// <summary>The services the manager offers (the suite's own ones when the list is empty).</summary>
        public List<ecServiceDescr> SList = new List<ecServiceDescr>();
        /// <summary>Log in to the database and run the command manager.</summary>
        public bool UseDataBase;
        public bool AutoLogin;
        public int AutoLoginTimeout = 1000;
        public string DB_TYPE = "PG";
        public string UserName;
        public bool isStorePwd;
        public string Password;
        public string Server;
        public string DataBase;
        public string LogDir = @".\log";
        public MsgType LoggerLevel = MsgType.MSG;
        public string activeLanguage = "uk";
        public Size MainFSize;
        public Point MainFPoint;
        public FormWindowState MainFFormState;

        /// <summary>Beside the program (its base folder: under mono-service Application.StartupPath is mono's).</summary>
        static string FileName
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, MainVar.cConfFileName); }
        }

        [XmlIgnore]
        public static Config Instance
        {
            get
            {
                lock (lockFlag)
                {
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

        /// <summary>Reads the file afresh; the password stays plain in memory.</summary>
        public static void Reload()
        {
            instance = null;
            Instance.Password = Cryptor_AES.Dec(Instance.Password, true);
            if (Instance.SList.Count == 0)
                Instance.SList = ecServicesList.GetList();
            MainVar.cDB_TYPE = Instance.DB_TYPE ?? "PG";
        }

        public void Save()
        {
            string password = Instance.Password;
            Instance.Password = Cryptor_AES.Enc(password ?? "");
            try
            {
                using (FileStream fs = new FileStream(FileName, FileMode.Create))
                    new XmlSerializer(typeof(Config)).Serialize(fs, instance);
            }
            finally
            {
                Instance.Password = password;
            }
        }
    }
}
