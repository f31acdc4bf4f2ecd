/*
 * Keeps the program's settings in one shared Config object, which XmlSerializer reads from and
 * writes to calriVex.cfg in the assembly's folder. The Instance property loads this object lazily
 * under a lock and falls back to default values when loading fails. Reload drops the cached
 * object, reads it again and decrypts the stored password. It also fills in the database type and
 * connection string when they are absent, then copies them and the command timeout into MainVar.
 * Save writes the object with the password encrypted, then puts the plaintext back in memory.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace ARM
{
    // The class must be XmlSerializable
    public class Config
    {
        /// <summary>
        /// Cached shared object, null until Instance is first read or after Reload clears it.
        /// </summary>
        static Config instance;

        [XmlIgnore()]
        public static Config Instance
        {
            get
            {
                // The lock covers the null check and the load together, so threads that find the
                // cache empty at the same moment read the file only once.
                lock (lockFlag)
                {
                    if (instance == null) // Try to load
                    {
                        try
                        {
                            // The file sits beside the program, not in the current directory (under
                            // mono-service Application.StartupPath is the folder of mono-service).
                            using (FileStream fs = new FileStream(Path.GetDirectoryName(typeof(Config).Assembly.Location) + "\\calriVex.cfg", FileMode.Open, FileAccess.Read))
                            {
                                XmlSerializer xmlizer = new XmlSerializer(typeof(Config));
                                instance = (Config)xmlizer.Deserialize(fs);
                            }
                        }
                        catch // Failed to deserialize, create new
                        {
                            // Any exception, such as a missing file or malformed XML, leaves an
                            // object holding the field initializers below.
                            instance = new Config();
                        }
                    }
                }

                return instance;
            }
        }

        public string UserName="postgres";
        public string Server = "127.0.0.1";
        public string DataBase = "RalroLor";
        public string DB_TYPE = "PG";

        public string arcUserName = "postgres";
        public string arcServer = "";
        public string arcDataBase = "";
        public string arcServerDir = @"C:\Backup";

        public string ConStr;
        public string Provider;

        public string activeLanguage = "uk";


        public bool isStorePwd;
        /// <summary>
        /// After Reload or Save this holds plaintext in memory, while the file holds Cryptor_AES
        /// output; an object loaded through Instance alone still holds the stored encrypted text.
        /// </summary>
        public string Password;
        public string ecUser;
        public string pwdSetup;

        public bool arcCopy;

        public string backupPath = @"c:\backup";

        public int autoPeriod = 1;
        public DateTime lastAutoBackup = DateTime.Now;
        public int minutesBackupTime = -1;
        public int WaitDBConnect = 0;
        public string alternatePath;
        public bool autoBackup;
        public bool autoRun;
        public int autoLoginTimeout = 20 * 1000;
        public bool autoLogin;
        public bool minimizeOnStart;

        public int OutProcessing = 0;

        public int backupsCount = 1;
        public int altBackupsCount = 1;
        public int AutoBackupMinutesWindow = 30;

        public bool chbDataChecked = true;
        public bool chbConfChecked = true;

        public bool weAre;
        public Point MainFormLocation;

        public bool autoServ = false;
        public int autoPeriodServ = 30;
        public DateTime lastAutoServ = DateTime.Now;
        public int minutesServTime = -1;

        public bool backupReindex = false;
        public bool backupVacuum = false;
        public bool backupVacuumFull = false;
        public bool backupAnalyze = false;

        public bool UsePgDumpFromEC = false;
        public int CommandTimeout = 300;
        public bool dntUseLDAP=false;

        public string LogDir=".\\log";
        public MsgType LoggerLevel=MsgType.MSG;
        
        static object lockFlag=new object();

        private static string EnCrypt(string pasw)
        {
            return Cryptor_AES.Enc(pasw);
        }

        private static string DeCrypt(string encryptpasw)
        {
            return Cryptor_AES.Dec(encryptpasw);
        }
        public static void Reload()
        {
            // Clearing the cache makes the next Instance access read the file again, so unsaved
            // in-memory changes are lost.
            instance = null;
            // Every Instance call after this first one returns the same freshly loaded object.
            Instance.Password = DeCrypt(Instance.Password);
            if (Instance.DB_TYPE == null)
                Instance.DB_TYPE = "MS";
            if (Instance.ConStr == null)// Без этого не будет работать с настройками, сделанными при ОБС 3.2
                Instance.ConStr = MainVar.GetConStr(null);

            // Copies the loaded values into MainVar, so later database code uses them without
            // going through Config.
            MainVar.ConStr = Instance.ConStr;
            MainVar.cDB_TYPE = Instance.DB_TYPE;
            MainVar.CommandTimeout = Instance.CommandTimeout;
        }
        public void Save()
        {
            // The password is encrypted in place so XmlSerializer writes ciphertext; Save always
            // acts on the shared instance, whichever object it is called on.
            Instance.Password = EnCrypt(Instance.Password);
            try
            {
            // FileMode.Create truncates an existing file or creates a new one.
            using (FileStream fs = new FileStream(Path.GetDirectoryName(typeof(Config).Assembly.Location) + "\\calriVex.cfg", FileMode.Create))
            {
                XmlSerializer xmlizer = new XmlSerializer(typeof(Config));
                xmlizer.Serialize(fs, instance);
            }
            }
            finally
            {
            // This runs even when writing throws, so the in-memory password becomes plaintext
            // again in every case.
            Instance.Password = DeCrypt(instance.Password);
            }
        }
    }

}
