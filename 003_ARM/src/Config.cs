/*
 * Holds the application settings as public fields and keeps one shared copy of them, loaded from
 * BaseUpdate.cfg in the start-up folder by XML serialization. Instance fills that copy under a
 * lock on first use and falls back to a default-constructed Config when the file cannot be read.
 * Reload drops the copy and reads it again, fills in DB_TYPE and ConStr when they come back null,
 * and pushes both into MainVar. Save writes the shared copy back to the same file.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace ARM
{
    /// <summary>
    /// Конфигурация.
    /// </summary>
    [Serializable()]
    public class Config
    {
        public string Password = "";
        /// <summary>
        /// Пользователь для обслуживания системы, который будет иставлен при обновлении
        /// </summary>
        public string ecUser = "ec";

        public string activeLanguage = "uk";

        public string DB_TYPE = "PG";

        /// <summary>
        /// Путь к файлу конфигурации
        /// </summary>
        public string SchemaPath = @"..\..\";
        public string psUser = "psUser";

        static Config instance;
        [System.Xml.Serialization.XmlIgnore]
        public static Config  Instance
        {
            get{
                lock (lockFlag)
                {
                    // Only the first access reads the file. Later accesses return the cached
                    // object until Reload clears it.
                    if (instance == null)
                    {
                        try
			{  
                            using (FileStream fs = new FileStream(Application.StartupPath + "\\BaseUpdate.cfg", FileMode.Open, FileAccess.Read))
                            {
                                XmlSerializer xs = new XmlSerializer(typeof(Config));
                                instance = (Config)xs.Deserialize(fs);
                            }
                        }
                        catch
                        {
                            // Any failure, such as a missing file or malformed XML, yields the
                            // field initializer defaults (for example DB_TYPE "PG" and
                            // activeLanguage "uk"). That object is cached, so the file is not
                            // tried again until Reload.
                            instance = new Config();
                        }
                    }
                }

                return instance;
            }
        }
        static object lockFlag = new object();
        static int seed = 31;

        public static void Reload()
        {
            // Clearing the cache makes the next Instance access reread the file, and the following
            // lines then work on that freshly loaded object.
            instance = null;
            if (Instance.DB_TYPE == null) Instance.DB_TYPE = "PG";
            // ConStr has no initializer, so it is null for a file without it and for the default
            // object; in that case the value from MainVar.GetConStr(null) is stored in the
            // settings.
            if (Instance.ConStr == null) Instance.ConStr = MainVar.GetConStr(null);
            // MainVar receives these two settings only here; reading Instance alone does not
            // update it.
            MainVar.ConStr = Instance.ConStr;
            MainVar.cDB_TYPE = Instance.DB_TYPE;
        }

        public string ConStr;
        public string Provider;
        public string UserName;
        public bool isStorePwd;
        public string Server;
        public string DataBase;
        public string pwdSetup;
        public bool showEBox;
        public bool dntUseLDAP;
        public int WaitDBConnect;
        public bool CheckConnect;

        public void Save()
        {
            using (FileStream fs = new FileStream(Application.StartupPath + "\\BaseUpdate.cfg", FileMode.Create))
            {
                XmlSerializer xs = new XmlSerializer(typeof(Config));
                // Serializes the static instance field, the object Instance returns, and
                // overwrites the file through FileMode.Create. Changes must be made on
                // Config.Instance to be saved.
                xs.Serialize(fs, instance);
            }
        }
    }
}
