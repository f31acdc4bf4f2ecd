/*
 * Keeps the program's settings as one shared object: connection details, window sizes and states,
 * display colours and other options. Instance loads the object lazily from ecScheme.cfg beside the
 * executable, or builds defaults if that fails. Reload rereads the file, decrypts the password and
 * copies the connection string and database type into MainVar. Save encrypts the password, writes
 * the whole object back as XML, then decrypts the password again. Colours travel through the XML
 * as ARGB integers, because the Color fields themselves are skipped.
 */
namespace ARM
{
    using System;
    using System.Collections;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using System.Xml.Serialization;

    // mfWindowsList holds sizes and window states beside strings, ints and bools.
    [XmlInclude(typeof(Size)), XmlInclude(typeof(FormWindowState))]
    public class Config
    {
        /// <summary>
        /// Guards the lazy load in Instance so that two threads cannot both read the file and
        /// replace each other's object.
        /// </summary>
        private static readonly object lockFlag = new object();
        /// <summary>
        /// Reset to null by Reload so that the next Instance access reads the file again.
        /// </summary>
        private static ARM.Config instance;
        /// <summary>
        /// If this is still null after a reload, Reload fills it from MainVar.GetConStr(null).
        /// </summary>
        public string ConStr;
        public string Provider;
        public string UserName;
        public bool isStorePwd;
        /// <summary>
        /// Stored encrypted in the file. After Reload or Save it holds plain text in memory. After
        /// a bare Instance load it still holds the encrypted text.
        /// </summary>
        public string Password;
        public string Server;
        public string DataBase;
        public string pwdSetup;
        public string DB_TYPE;
        public bool dntUseLDAP;
        public int WaitDBConnect;
        public string activeLanguage;
        public string imageCachePath;
        public bool useImageCache;
        public Size sfSize;
        public FormWindowState sfState;
        public int sfSplitter;
        public bool sfShowTree;
        public int sfRefreshInterval;
        public bool sfAutoRefresh;
        public Size mfSize;
        public FormWindowState mfState;
        public ArrayList mfWindowsList;
        public bool useLastDate;
        public string datasFontName;
        public float datasFontSize;
        public int elemAlpha;
        public int selectedWidth;
        public bool useUpdateSignal;
        public bool CheckConnect;
        public string ecUser;
        public bool useUpdateSignalLimit;
        public string soundFile;
        public int zoneGroup;
        public bool ShowSerial;
        public bool ShowBillingNum;
        public bool ShowBillSer;
        public FormWindowState MonfState;
        public bool isDemo;
        public Size DispfSize;
        public FormWindowState DispfState;
        public int DispTreeSplit;
        public int DispsplMultiText;
        public int splControlView;
        public DateTime DispStartDT;
        public DateTime DispEndDT;
        public int MinForA;
        public string SelQualityParamsGr;
        public string SelQualityParams;
        public int ScaleGRView;
        public int SecBetweenWork;
        public int LevelLog;
        public bool chkbLineN;
        public string formatdouble;
        public int PrognozTimer;
        public int UaIaColorR;
        public int UaIaColorG;
        public int UaIaColorB;
        public int UbIbColorR;
        public int UbIbColorG;
        public int UbIbColorB;
        public int UcIcColorR;
        public int UcIcColorG;
        public int UcIcColorB;
        public Size TreeFidersSelectSize;
        public Point TreeFidersSelectPoint;
        public Size FiderSummarySize;
        public Point FiderSummaryPoint;
        /// <summary>
        /// XmlSerializer cannot write Color, so each of these fields is saved and restored through
        /// a matching int property further down.
        /// </summary>
        [XmlIgnore]
        public Color selectedColor;
        [XmlIgnore]
        public Color state0Color;
        [XmlIgnore]
        public Color meterColor;
        [XmlIgnore]
        public Color fiderColor;
        [XmlIgnore]
        public Color switchColor;
        [XmlIgnore]
        public Color groupColor;
        [XmlIgnore]
        public Color stateLimit1Color;
        [XmlIgnore]
        public Color stateMaximumColor;

        /// <summary>
        /// Supplies the defaults used when the file cannot be read. XmlSerializer also calls this
        /// constructor before filling in fields, so any field missing from the file keeps the value
        /// set here.
        /// </summary>
        public Config()
        {
            this.UserName = "postgres";
            this.Server = "127.0.0.1";
            this.DataBase = "RalroLor";
            this.DB_TYPE = "PG";
            this.activeLanguage = "uk";
            this.imageCachePath = Application.StartupPath + Path.DirectorySeparatorChar.ToString() + "cache" + Path.DirectorySeparatorChar.ToString();
            this.sfSize = new Size(0, 0);
            this.sfSplitter = -1;
            this.sfShowTree = true;
            this.sfRefreshInterval = 300;
            this.mfSize = new Size(0, 0);
            this.mfWindowsList = new ArrayList();
            this.useLastDate = true;
            this.datasFontName = "Segoe UI";
            this.datasFontSize = 6f;
            this.elemAlpha = 50;
            this.selectedWidth = 2;
            this.zoneGroup = 0x7d1;
            this.MonfState = FormWindowState.Maximized;
            this.isDemo = true;
            this.DispfSize = new Size(0, 0);
            this.DispTreeSplit = 300;
            this.DispsplMultiText = 200;
            this.splControlView = 400;
            // Both ends default to the moment the object is built, giving an empty range until
            // changed.
            this.DispStartDT = DateTime.Now;
            this.DispEndDT = DateTime.Now;
            this.MinForA = 1;
            this.SelQualityParamsGr = "7";
            this.SelQualityParams = "4,5,6,8,9,10";
            this.ScaleGRView = 0x90;
            this.SecBetweenWork = 30;
            this.LevelLog = 1;
            this.chkbLineN = true;
            this.formatdouble = "0.###";
            this.PrognozTimer = 60;
            this.UaIaColorR = 220;
            this.UaIaColorG = 0xcd;
            // The colour components not set here stay 0. For example, UbIbColor starts as R=0,
            // G=200, B=0.
            this.UbIbColorG = 200;
            this.UcIcColorR = 0xff;
            this.selectedColor = Color.Red;
            this.state0Color = Color.Red;
            this.meterColor = Color.DeepSkyBlue;
            this.fiderColor = Color.Yellow;
            this.switchColor = Color.Lime;
            this.groupColor = Color.DimGray;
            this.stateLimit1Color = Color.HotPink;
            this.stateMaximumColor = Color.Red;
        }

        private static string DeCrypt(string encryptpasw) => Cryptor_AES.Dec(encryptpasw);

        private static string EnCrypt(string pasw) => Cryptor_AES.Enc(pasw);

        public static void Reload()
        {
            // Clearing the cached object makes the next Instance access deserialize the file again
            // instead of returning the old object.
            instance = null;
            Instance.Password = DeCrypt(Instance.Password);
            // Applies "MS" only when the loaded object has no type at all. A file that omits the
            // element keeps the constructor's "PG".
            if (Instance.DB_TYPE == null)
            {
                Instance.DB_TYPE = "MS";
            }
            if (Instance.ConStr == null)
            {
                Instance.ConStr = MainVar.GetConStr(null);
            }
            // Copies the settings into MainVar's own fields, which other code reads. Later changes
            // here are not reflected there until Reload runs again.
            MainVar.ConStr = Instance.ConStr;
            MainVar.cDB_TYPE = Instance.DB_TYPE;
            // A path saved as blank or whitespace falls back to the cache folder under the startup
            // path.
            if (Instance.imageCachePath.Trim().Length == 0)
            {
                Instance.imageCachePath = Application.StartupPath + Path.DirectorySeparatorChar.ToString() + "cache" + Path.DirectorySeparatorChar.ToString();
            }
        }

        public void Save()
        {
            // Encrypts in place so that the serialized file never holds the plain password.
            Instance.Password = EnCrypt(Instance.Password);
            try
            {
                // FileMode.Create replaces any existing file, so the XML is rewritten in full each
                // time.
                using (FileStream stream = new FileStream(Application.StartupPath + @"\ecScheme.cfg", FileMode.Create))
                {
                    // Writes the shared static object, not necessarily the one Save was called on.
                    new XmlSerializer(typeof(ARM.Config)).Serialize(stream, instance);
                }
            }
            finally
            {
                // Runs even when writing fails, so the in-memory password is returned to plain
                // text either way.
                Instance.Password = DeCrypt(instance.Password);
            }
        }

        [XmlIgnore]
        public static ARM.Config Instance
        {
            get
            {
                // The null check and the load both happen inside the lock, so at most one object
                // is created per reset.
                lock (lockFlag)
                {
                    if (instance == null)
                    {
                        try
                        {
                            // Read-only access lets the file be loaded even when it cannot be
                            // written.
                            using (FileStream stream = new FileStream(Application.StartupPath + @"\ecScheme.cfg", FileMode.Open, FileAccess.Read))
                            {
                                XmlSerializer serializer = new XmlSerializer(typeof(ARM.Config));
                                instance = (ARM.Config) serializer.Deserialize(stream);
                            }
                        }
                        catch
                        {
                            // Any failure, such as a missing file or malformed XML, silently falls
                            // back to defaults. The next Save then creates the file.
                            instance = new ARM.Config();
                        }
                    }
                }
                return instance;
            }
        }

        public int StateLimit1Color
        {
            get => 
                this.stateLimit1Color.ToArgb();
            set
            {
                this.stateLimit1Color = Color.FromArgb(value);
            }
        }

        public int StateMaximumColor
        {
            get => 
                this.stateMaximumColor.ToArgb();
            set
            {
                this.stateMaximumColor = Color.FromArgb(value);
            }
        }

        /// <summary>
        /// Carries selectedColor through XML. Alpha is kept in the integer, so a translucent colour
        /// round-trips with its alpha intact.
        /// </summary>
        public int SelectedColor
        {
            get => 
                this.selectedColor.ToArgb();
            set
            {
                this.selectedColor = Color.FromArgb(value);
            }
        }

        public int State0Color
        {
            get => 
                this.state0Color.ToArgb();
            set
            {
                this.state0Color = Color.FromArgb(value);
            }
        }

        public int MeterColor
        {
            get => 
                this.meterColor.ToArgb();
            set
            {
                this.meterColor = Color.FromArgb(value);
            }
        }

        public int FiderColor
        {
            get => 
                this.fiderColor.ToArgb();
            set
            {
                this.fiderColor = Color.FromArgb(value);
            }
        }

        public int SwitchColor
        {
            get => 
                this.switchColor.ToArgb();
            set
            {
                this.switchColor = Color.FromArgb(value);
            }
        }

        /// <summary>
        /// Last of the colour wrappers. A new Color field needs both [XmlIgnore] and a property
        /// like this one, or it will not be saved.
        /// </summary>
        public int GroupColor
        {
            get => 
                this.groupColor.ToArgb();
            set
            {
                this.groupColor = Color.FromArgb(value);
            }
        }
    }
}
