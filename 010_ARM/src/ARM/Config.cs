/*
 * Holds the application's settings as one shared object that is read from and written to an XML
 * file at the path MainVar.GetConfPath gives, with a "_backup.cfg" copy kept beside it. The
 * Instance getter deserializes the file on first use, falling back to the backup and then to
 * defaults. Reload drops the cached object, loads it again, decrypts the stored password, fills in
 * DB_TYPE and ConStr defaults and passes them to MainVar. Instance alone leaves Password as it is
 * stored in the file; Reload turns it into plain text.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// Main Config
    /// </summary>
    public class Config
    {
      /// <summary>
      /// Cached settings object; null until Instance is first read, and set back to null by Reload.
      /// </summary>
      private static Config instance = null;
      /// <summary>
      /// Singelton instance
      /// </summary>
      [XmlIgnore]
      public static Config Instance
      {
        get 
        {
          lock (lockFlag)
          {
            // Loading is tried at most twice. If reading the main file fails, the backup is copied
            // over it (for example C:\x\arm_backup.cfg onto C:\x\arm.cfg) and the loop reads
            // again. A second failure, or an exception while copying, leaves the defaults from new
            // Config().
            if (instance == null)
              for (int i = 0; i < 2; i++)
                try
                {
                  using (FileStream Fstream = new FileStream(MainVar.GetConfPath(null), FileMode.Open, FileAccess.Read))
                  {
                    XmlSerializer ser = new XmlSerializer(typeof(Config));
                    instance = (Config)ser.Deserialize(Fstream);
                    break;
                  }
                }
                catch
                {
                  if (i == 0)
                  {
                    try
                    {
                      string fl = MainVar.GetConfPath(null).Replace(Path.GetFileName(MainVar.GetConfPath(null)),
                        Path.GetFileNameWithoutExtension(MainVar.GetConfPath(null)) + "_backup.cfg");
                      if (File.Exists(fl))
                        File.Copy(fl, MainVar.GetConfPath(null), true);
                    }
                    catch
                    { 
                      instance = new Config();
                      break;
                    }
                  }
                  else
                    instance = new Config();
                }
          }
          return instance;
        }
      }
      /// <summary>
      /// Shared lock, so only one thread runs the load inside the Instance getter at a time.
      /// </summary>
      static object lockFlag = new object();

      public string ecUser = "ec";
      public string activeLanguage = "uk";

      public string makroName;
      public string ConStr;
      public string Provider ;
      public string UserName;
      public bool isStorePwd;
      public int CommandTimeout = 600;
      public string Password;
      public string Server;
      public string DataBase;
      public bool CheckConnect;
      public string pwdSetup;
      public string DB_TYPE;
      public int WaitDBConnect;
      public bool ShowReportSQL;
      public PaletteModeManager treeFormMode = PaletteModeManager.Office2007Blue;
      public FormWindowState treeFormState = FormWindowState.Normal;
      public Size treeFormSize;
      public Point treeFormLoc;
      public int MainSplitterDistanse;
      public string ViewDateFormat = "";
      public bool isNewExcelDLL = false;

      /// <summary>
      /// Thin wrappers over Cryptor_AES; Save and Reload use them so that Password is encrypted
      /// only in the file.
      /// </summary>
      private static string EnCrypt(string pasw)
      {
        return Cryptor_AES.Enc(pasw);
      }
      
      private static string DeCrypt(string encryptpasw)
      {
        return Cryptor_AES.Dec(encryptpasw);  
      }

      public Size paramFormSize = Size.Empty;
      public Point paramFormLoc = Point.Empty;
      public int paramFormMainSplitterDistanse = 0;

      public static void Reload()
      {
        // Clearing the cache makes the next Instance access read the file again. Every later
        // Instance call in this method therefore works on that newly loaded object.
        instance = null;
        // Декодируем пароль
        if (String.IsNullOrEmpty(Instance.Password))
          Instance.Password = "";
        else
          Instance.Password = DeCrypt(Instance.Password);

        // A missing DB_TYPE becomes "MS". ConStr is built by MainVar.GetConStr only when the file
        // had none.
        if (Instance.DB_TYPE == null)
          Instance.DB_TYPE = "MS";
        
        //Если строка подключения не создана
        //То создаем её
        if (Instance.ConStr == null)
          Instance.ConStr = MainVar.GetConStr(null);

        // Copies the final values into MainVar's static fields.
        MainVar.ConStr = Instance.ConStr;
        MainVar.cDB_TYPE = Instance.DB_TYPE;
      } // Reload

      /// <summary>
      /// Serializes the static instance, which need not be the object Save is called on. Password
      /// is encrypted just for the write. The finally block decrypts it again even if writing
      /// throws, so the in-memory value stays plain text.
      /// </summary>
      public void Save()
      {
        Instance.Password = EnCrypt(Instance.Password);
        try
        {
        using (FileStream Fstream = new FileStream(MainVar.GetConfPath(null), FileMode.Create))
        {
          XmlSerializer ser = new XmlSerializer(typeof(Config));
          ser.Serialize(Fstream, instance);
          Fstream.Close();
          // The backup is made only after the main file is written and closed. Errors while
          // copying are ignored, so a failed backup does not make Save fail.
          try
          {
            string fl = MainVar.GetConfPath(null);
            string oldfile = Path.GetFileName(MainVar.GetConfPath(null));
            string newfile = Path.GetFileNameWithoutExtension(MainVar.GetConfPath(null)) + "_backup.cfg";
            fl.Replace(oldfile, newfile);
            string wfl = MainVar.GetConfPath(null).Replace(Path.GetFileName(MainVar.GetConfPath(null)),
                Path.GetFileNameWithoutExtension(MainVar.GetConfPath(null)) + "_backup.cfg");
            File.Copy(MainVar.GetConfPath(null), wfl, true);
          }
          catch { }
        }
        }
        finally
        {
        Instance.Password = DeCrypt(instance.Password);
        }
      } // Save
      /// <summary>
      /// Relative path, so it is resolved against the process's current directory.
      /// </summary>
      public string repDir = ".\\Out";
      public bool treeAutoExpand = false;
      public bool showParams = false;
      public Point adminPageLoc = Point.Empty;
      public Size adminPageSize = Size.Empty;
      public int AdminPageSelectedNodeName = -1;
      public FormWindowState adminPageState = FormWindowState.Normal;
      public int adminSplitCont1Dist;
      public int adminSplitCont2Dist;
      public int adminSplitCont3Dist;
      public int adminSplitCont4Dist;
      public bool treeAutoRefresh = true;
      public int treeMaxLevel = 2;
      public string treeSelected = "-1";
      public bool showParamEditor = true;
      public bool ShowSerial = false;
      public bool ShowBillingNum = false;
      public bool ShowGroup = false;
      public string exportDir = "c:/";
      public string importDir = "c:/";
      public bool useReportCache = false;
      public bool autoLogin = false;
      public byte KeyType;
      public bool dntUseLDAP;
      public string AdminPageSelectedNodeType;
      public int adminPageSelectedReport = -1;
      public int adminPageSelectedParamGroup = -1;
      public Size TreeFidersSelectSize = Size.Empty;
      public Point TreeFidersSelectPoint = Point.Empty;
      public Size FiderSummarySize = Size.Empty;
      public Point FiderSummaryPoint = Point.Empty;
    }
}
