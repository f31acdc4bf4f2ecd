/*
 * Keeps the application settings in one shared Config object. Instance builds it lazily under a
 * lock by deserializing the XML file next to the executable, and falls back to the field defaults
 * when reading fails. Reload discards the cached object, reads the file again, decrypts Password
 * in place, fills in DB_TYPE and ConStr when they are missing, and copies both into MainVar. Save
 * encrypts Password, writes the shared object, then decrypts it again. Instance alone does not
 * decrypt, so the stored password is plain text only after Reload.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using ARM;
using System.Drawing;
using System.Windows.Forms;

namespace ARM
{
	public class  Config
	{

		public bool autoLogin = false;
     
		public int autoLoginTimeout = 20000;


        public bool autoUpdate = false;

        public int autoPeriod = 10;

        public DateTime lastAutoUpdate = System.DateTime.Now;

		//Имя пользователя которое используем для автодозвона
		public string ecUser = "ec";  

		public bool minimizeOnStart = false;

		public string ConStr;

		public string Provider;

		public string UserName;
  
		public bool isStorePwd;

		public string Password;                    
		public string Server;

        public string DataBase;

        public string DB_TYPE;

        public string pwdSetup;

		public bool CheckConnect=true;

        public string EtalonPath;

        public string activeLanguage = "uk";

        public int WaitDBConnect = 0;

        public int WriteStateInterval = 10;

        public string LogDir = ".\\log";

        public MsgType LoggerLevel = MsgType.MSG;

        public int TCPPort = 2200;

        public bool dntUseLDAP = true;

        public Point MainFormLocation;

        public string oldFiles = "AdmIBS.exe,ecBalance_04.exe";

		private static readonly object lockFlag = new Object();
		private static Config instance=null;

		[XmlIgnore()]
		public static Config Instance
		{
			get
			{
				// The lock makes concurrent first callers share one deserialized object instead of
				// each reading the file.
				lock (lockFlag)
				{
					if (instance==null)
					{
						try
						{
							string fileName = GetConfigName();
							string currPath = Path.Combine(Application.StartupPath, GetConfigName());

							// GetConfigName returns an absolute path under the application base
							// directory, so the current working directory does not matter.
							using(FileStream fs=new FileStream (GetConfigName(),
								FileMode.Open,FileAccess.Read))
							{
								XmlSerializer xmlReader=new XmlSerializer(typeof(Config));
								instance=(Config)xmlReader.Deserialize(fs);
							}
						}
						catch
						{
							// Any failure, such as a missing file or malformed XML, yields a
							// Config with the initializer defaults, and nothing is written back to
							// disk.
							instance=new Config();
						}
					}
				}
				return instance;
			}
		}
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
			// Clearing the cache forces a fresh read, so the decrypt below always works on the
			// encrypted value from the file, even when Reload is called more than once.
			instance=null;
			Instance.Password=DeCrypt(Instance.Password);
            if (Instance.DB_TYPE == null)
                Instance.DB_TYPE = "PG";

            if (Instance.ConStr == null)
                Instance.ConStr = MainVar.GetConStr();

            MainVar.ConStr = Instance.ConStr;
            MainVar.cDB_TYPE = Instance.DB_TYPE;
		}

		public void Save()
		{
			// XmlSerializer writes the public Password field, so it is encrypted in place just for
			// the write. It is always decrypted again afterwards, even if writing fails and the
			// exception is swallowed.
			Instance.Password=EnCrypt(Instance.Password);
			try
			{
                // FileMode.Create truncates an existing file. The shared instance is written,
                // whichever object Save was called on.
                using (FileStream fs = new FileStream(GetConfigName(), FileMode.Create))
				{
					XmlSerializer ser=new XmlSerializer(typeof(Config));
					ser.Serialize(fs,instance);
				}
			}
			catch(Exception) {}
			Instance.Password=DeCrypt(instance.Password);
		}

		private static string GetConfigName()  
		{   
			// The file always sits next to the executable, whatever the working directory (under
			// mono-service Application.ExecutablePath is mono-service's).
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "aldaRo.cfg");
		} 

	}


}
