/*
 * Keeps application settings (database connection, window placement, logging, network endpoint,
 * language) in one lazily created shared instance that is read from an XML file under the startup
 * directory. Public fields are what XmlSerializer reads and writes, and their initializers supply
 * defaults for values the file lacks. Reload rereads the file, decrypts the stored password in
 * memory and copies the database type into MainVar. Save writes the shared instance with the
 * password encrypted, then restores the plaintext.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace ARM
{
    public class Config
    {
        /// <summary>
        /// Serializes first access so that concurrent callers create and share one instance.
        /// </summary>
        private static object lockFlag = new object();

        static Config instance;

        public string DB_TYPE = "PG";
        public string Provider;
        public string UserName;
        public bool isStorePwd;
        public string Password;
        public string Server;
        public string DataBase;
        public string pwdSetup;
        public Size MainFormSize;
        public Point MainFormPoint;
        public FormWindowState MainFormFormState;
        public bool AutoLogin;
        public string LogDir = @".\log";
        public MsgType LoggerLevel = MsgType.MSG;
        public int ipPort = 1212;
        public string ipAddr = "127.0.0.1";
        public int ipRtm = 5000;
        public int ipWtm = 2000;
        public int ipPing = 2;
        public bool ToTray;
        public bool AutoStart;
        public byte KeyType;
        public int Precision101 = -1;
        public bool CheckConnect = true;
        public bool IgnoreLocal;
        public string activeLanguage = "uk";
        public string ecUser;
        public bool dntUseLDAP;
        public int WaitDBConnect;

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
                            // Path is built by plain concatenation, so MainVar.cConfFileName must
                            // carry its own leading separator.
                            using (FileStream fs = new FileStream(Application.StartupPath + MainVar.cConfFileName, FileMode.Open, FileAccess.Read))
                            {
                                var ser = new XmlSerializer(typeof(Config));
                                instance = (Config)ser.Deserialize(fs);
                            }
                        }
                        catch (Exception)
                        {
                            // Any failure, such as a missing file or malformed XML, silently falls
                            // back to an all-defaults instance.
                            instance = new Config();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Зашифровать пароль в каталоге
        /// </summary>
        public static string EnCrypt(string pasw)
        {
            return Cryptor_AES.Enc(pasw);
        }
        /// <summary>
        /// расшифровать
        /// </summary>
        public static string DeCrypt(string encryptpasw)
        {
            return Cryptor_AES.Dec(encryptpasw, false);
        }

        /// <summary>
        /// Перезагрузить из каталога
        /// </summary>
        public static void Reload()
        {
            // Clearing the cache makes the next Instance access reread the file.
            instance = null;
            // The file holds the password encrypted, so after Reload memory holds plaintext;
            // Instance alone does not decrypt it.
            Instance.Password = DeCrypt(Instance.Password);
            if (Instance.DB_TYPE == null)
            {
                // A null database type falls back to "MS", unlike the "PG" field default.
                Instance.DB_TYPE = "MS";
            }
            MainVar.cDB_TYPE = Instance.DB_TYPE;
        }

        public void Save()
        {
            // The password is encrypted only while writing and is decrypted again afterward, even
            // if writing throws.
            Instance.Password = EnCrypt(Instance.Password);
            try
            {
            // FileMode.Create replaces any existing file.
            using (FileStream fs = new FileStream(Application.StartupPath + MainVar.cConfFileName, FileMode.Create))
            {
                var ser = new XmlSerializer(typeof(Config));
                // Writes the shared instance, not necessarily this object.
                ser.Serialize(fs, instance);
            }
            }
            finally
            {
            Instance.Password = Config.DeCrypt(instance.Password);
            }
        }
    }
}
