/*
 * Holds the application's settings as one shared object that is read from and written to an XML
 * file. Instance builds it lazily from the file at MainVar.GetConfPath(null), and falls back to
 * field defaults when loading fails. XmlSerializer maps the public fields to and from that file.
 * The three secret fields pwdSetup, Password and smtpPass are stored encrypted. Reload must run
 * before they are read as plain text, because Instance alone leaves them as stored. Save encrypts
 * those fields in place, writes the file, then decrypts them again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;

namespace ARM
{
    public partial class Config
    {
        /// <summary>
        /// Serializes the lazy creation in the Instance getter, so two threads hitting a null
        /// instance still deserialize the file once.
        /// </summary>
        private static readonly object lockFlag = new object();
        /// <summary>
        /// Stays null until the first Instance access; Reload sets it back to null so the next
        /// access re-reads the file.
        /// </summary>
        private static Config instance;

        public string Provider;
        public string UserName;
        public bool isStorePwd;
        /// <summary>
        /// Encrypted in the file. Right after Instance loads it holds ciphertext, and Reload turns
        /// it into plain text (or "" when absent).
        /// </summary>
        public string Password;
        public string Server;
        public string DataBase;
        /// <summary>
        /// When the file has no element for this, it stays null and Reload defaults it to "PG". An
        /// empty element stays empty.
        /// </summary>
        public string DB_TYPE;
        public bool CheckConnect;
        /// <summary>
        /// Handled like Password: encrypted on disk, decrypted by Reload, re-encrypted only for the
        /// duration of Save.
        /// </summary>
        public string pwdSetup;
        public bool ConfTreeShowCallNum;
        public bool ConfTreeShowCbbFilterColumns;
        public bool ConfTreeFilterByAllVisibleColumns;

        public bool MaketsShowCallNum;
        public bool MaketsFilterByAllVisibleColumns;
        public bool MaketsObjectsShowCbbFilter;
        public bool MaketsObjectsFilterByAllVisibleColumns;

        public int SecSMTPDelay;
        public int DataStorageDays;

        public bool DataAnalysisOnlyActive;
        public bool ShowGrInAnalysis;

        public bool DataAnalysisIsOpened;
        public bool DataAnalysisCbGridChecked;
        public int DataAnalysisCbFltIndex;
        public int DataAnalysisCbFltEventIndex;
        public bool DataAnalysisMonthly;
        public bool DataAnalysisCbCriticalChecked;
        public bool DataAnalysisCbScriptChecked;
        public bool DataAnalysisRcodes;
        public bool DataAnalysisRcodesAu;
        public bool DataAnalysisRecalcScripts;
    


        /*		AddDevice			*/

        public string ecUser = "ec";

        public bool AskExit;
    
        public bool subDevsVisible;

        public int allMetersIndex;

        /// <summary>
        /// The initializer applies only when the file lacks this element, because XmlSerializer
        /// overwrites fields it finds.
        /// </summary>
        public string activeLanguage = "uk";        // Текущий язык

        public int ConfTreeSplitterDist;

        /// <summary>Текст для буфера обмена для Тестирования</summary>
        public string MaketsAddressesBuffer;
  
        public bool IsUseDaylightSavingTime;

        /// <summary>
        /// As a const it is static and not serialized. It only seeds logDir's default.
        /// </summary>
        private const string DefaultLogDir = ".\\LogMail";
  
        public bool IsPressedBt_StartAuto;

        /// <summary>Режим передачи отчетов - ручной или автомат</summary>
        public bool autoStart;

        public bool smtpDomainTrue;
        public string smtpDomain;
        public string smtpServer;
        public string smtpLogin;
        /// <summary>
        /// Third secret field with the same encrypt-on-Save and decrypt-on-Reload cycle as Password
        /// and pwdSetup.
        /// </summary>
        public string smtpPass;

        public bool IsUseExternConnModules;

        public string ExpDir = "\\Export";
        public string ImpDir = "\\Import";
        public string LogDir = "\\log";


        public string PlombaServerRequestUrl = "http://203.0.113.25/sap/swagger/index.html";
        /// <summary>
        /// Query template with two placeholders: {0} takes a department code and {1} a number.
        /// </summary>
        public string PlombaServerRequestParam = "departmentCode={0}&number={1}";

        /// <summary>The billing server's web API the consumption of the nodes is loaded from (by default the stand-in stubs/BillingServer on this machine).</summary>
        public string BillingServerRequestUrl = "http://127.0.0.1:18090/promcalccab/api/NodeConsumption";
        /// <summary>
        /// Query template with four placeholders, in order: renid, seljur, nodename and yearmonth.
        /// </summary>
        public string BillingServerRequestParam = "renid={0}&seljur={1}&nodename={2}&yearmonth={3}";

        /// <summary>
        /// Максимальный порядок округления десятичной дроби при расчете
        /// </summary>
        public int MaxDecimalPrecision = 6;

        public bool PrecisionLimitCheck = true;

        /// <summary>
        /// Флаг подробного журнала
        /// </summary>
        public bool MultiLog = true;

        /// <summary>
        /// Автомат добавления элнмента : Переключатель Отчетов
        /// </summary>
        public int AddFiderTypeFider = 10;

        /// <summary>
        /// Автомат добавления элнмента : Переключатель Расчетов
        /// </summary>
        public int AddFiderTypeCalc = 10;

        // Автомат добавления элнмента:
        // 1 - Подключение панелей и выбо фидеров
        // 2 - Реактивная энергия
        // 3 - Тариф
        public int AddFiderSelectRes = 1;

        // Автомат добавления элнмента:
        // 0 - Трансформатор
        // 2 - FIVE+
        // 3 - E Plus
        public int AddFiderMeterType = 2;

        // Автомат добавления элнмента:
        // 40 - Отчет
        // 50 - Расчет
        public int AddFiderGraphType = 40;

        public bool RemotePortPath = true;

        //		Config from File Save
        public int deviceListSplitter = 200;
        public int taskListSplitter = 355;
        public int logSplitter = 400;

        //		Тревожные сигналы:
        public int SelectedResource = 1;

        /// <summary>
        /// Pattern in .NET custom date format syntax. It gives six digits: two each for year, month
        /// and day.
        /// </summary>
        public string CommonMaket_dm = "yyMMdd";
        /// <summary>
        /// Six fixed decimals in .NET numeric format syntax, so 1.5 would render as "1.500000".
        /// </summary>
        public string CommonMaket_nm = "0.000000";
        /// <summary>
        /// Stored as a single char, so the XML holds one separator character.
        /// </summary>
        public char CommonMaket_ds = ',';
        public string CommonMaket_0 = "0";
        public bool CommonMaket_CR = true;
        public bool CommonMaket_ld = true;

        /// <summary>Путь для Создания файлов и записи лога</summary>
        public string logDir = DefaultLogDir;
        /// <summary>
        /// Default level used when the file has no LoggerLevel element.
        /// </summary>
        public MsgType LoggerLevel = MsgType.MSG;
    
        /// <summary>Учет и применение УКД</summary>
        public bool UseZipPacking = true;

        /// <summary> Порт SMTP сервера (по умолчанию 25)</summary>
        public int smtpPort = 25;

        /// <summary>Таймаут виджета сессии в минутах (по умолчанию 7)</summary>
        public int UPPDSessionTimeout = 7;

        /// <summary>ИСО кодировка для Base64 тела cообщения</summary>
        public bool IsMailbodyISO = true;

        /// <summary>Выбранный режим дерева формирования макетов</summary>
        public int MaketsTreeModeIndex = 3;             // Полный список

        public bool MaketsRunShowMaketBodyChecked;

        /// <summary>Признак использования цифровой справки при отправке макета</summary>
        public bool MaketsRunUseTransportChecked = true;

        /// <summary>Признак применения Статуса КРАС/СИНИЙ/АПТУ сумм за расчетн. перод при отправке макета</summary>
        public bool DataSummCheck = true;

        /// <summary>Признак отображения серийный номер счетчика в статусе "Подключение к порту"</summary>
        public bool ShowSerial = true;

        public int LastAddMeterID = 2;                  // Последние добавленный счетчик
        public string LastSelectedFider = "";           // Последний выбранный фидер    

        /// <summary>General Version Grid Filter</summary>
        public string GridFilterCheckedColumns = string.Empty;  // Битовая маска алгоритм реализован в объекте TN_DataGridView

        /// <summary>Флаг строить панорамную форму</summary>
        public bool ShowPanForm = true;

        public bool UseOldTreeFinder = true;

        public int ConfTreeSortOrder;      // режим сортировки на дереве объектов формы "Настройка связи" 0-by ID_BILLING; 1-by FULLPATH;

        /// <summary>Количество знаков до запятой для типа double</summary>
        public int PrecisionTAR = 5;
        public string DeepVal = "0";
        public string DeepVal2 = "0";


        /// <summary>
        /// Время в секундах до ошибки доступности БД
        /// </summary>
        public int WaitDBConnect;

        public bool ShowBillingNum;
        public bool ShowGroup;
        public bool ShowQuadrant;

        /// <summary>Загружать нижнюю часть дерева по требованию</summary>
        public bool UseSpeedTree = true;

        /// <summary>Показывать панель с синхропроцедурами для отбора узлов дерева объектов</summary>
        public bool UseFilterTree;

        #region  Внешнее размещение (некоторые параметры могут дублировать Портл)
        public bool dntUseLDAP;
        #endregion

        public bool UseNewUnbal;

        #region Размеры секций для формы MainConf
        /// <summary>
        /// These window-geometry fields have no initializer. On first run they are Size.Empty,
        /// Point (0,0) and FormWindowState.Normal, the zero value of that enum.
        /// </summary>
        public Size MainConfSize;
        public Point MainConfPoint;
        public FormWindowState MainConfFormState;
        #endregion

        #region Размеры секций для формы FidersKoefList
        public Size FidersKoefListSize;
        public Point FidersKoefListPoint;
        public FormWindowState FidersKoefListFormState;
        #endregion

        #region Размеры секций для формы countersForm
        public Size cfSize;
        public Point cfPoint;
        public FormWindowState cfFormState;
        #endregion
        public int confPageIndex = 0;

        #region LogForm
        public Size LogFormSize;
        public Point LogFormPoint;
        public FormWindowState LogFormFormState;
        public bool LogFormIsOpened;
        public bool LogFormUpdateButton;
        public int LogFormSpliterDist;
        #endregion

        #region Форма связки счетчик-точка учета
        public Size SchetLinkSize;
        public Point SchetLinkPoint;
        public FormWindowState SchetLinkFormState;
        public int SchetLinkSpliter;
        #endregion

        #region Форма автоматического заполнения
        public Size AutoFillSize;
        public Point AutoFillPoint;
        public FormWindowState AutoFillFormState;
        #endregion

        #region ТУ (передача данных)
        public Size LossesFormSize;
        public Point LossesFormLocation;
        public int LossesRightSpliterDist;
        public int LossesSpliterDist;
        public int LossesBottomSpliterDist;
        public int LossesBottomestSpliterDist;

        /// <summary> Отображаемое состояние формы</summary>
        public FormWindowState LossesFormState;
        #endregion

        #region Передача данных
        public int MaketsSpliterDist;
        public int MaketsRightMaketsSpliterDist;
        #endregion

        #region Форма анализа данных
        public int DataAnalysisSpliterDist;
        /// <summary>
        /// One of the few splitter distances with a non-zero default. Most others start at 0 until
        /// the file supplies them.
        /// </summary>
        public int DataAnalysisEventSpliterDist = 300;
        public Size DataAnalysisSize;
        public Point DataAnalysisPoint;
        public FormWindowState DataAnalysisFormState;
        #endregion

        #region Форма анализа графика порта
        public Size PortScheduleAnalyseSize;
        public Point PortScheduleAnalysePoint;
        public FormWindowState PortScheduleAnalyseFormState;
        public bool PortScheduleAnalysisIsOpened;
        /// <summary>
        /// Defaults to 100 unless the file supplies another value.
        /// </summary>
        public int PortScheduleAnalyseScale = 100;
        #endregion


        #region MailerLogForm
        public int MailerLogMainSpliterDist;
        public int MailerLogDataSpliterDist;
        public bool MailerLogIsOpened;
        public FormWindowState MailerLogFormState;
        public Size MailerLogFormSize;
        public Point MailerLogFormLocation;
        public int TypeFTP = 1;
        #endregion

        #region Форма анализа разницы времени
        public bool TimeAnalysisIsOpened;
        public Size TimeAnalysisSize;
        public Point TimeAnalysisLocation;
        public FormWindowState TimeAnalysisFormState;
        public int TimeAnalysisMainSpliterDist = 220;
        #endregion

        #region Формирование формул
        public Size FormulaTemplateSize;
        public Point FormulaTemplatePoint;
        public FormWindowState FormulaTemplateFormState;
        #endregion

        #region ДеревоФидеровConnections
        public Size TreeFidersSelectSize;
        public Point TreeFidersSelectPoint;
        #endregion

        #region ReplaceHistory
        public bool ReplaceHistoryIsOpened;
        #endregion

        #region ViewDailyGr
        public Size ViewDailyGrLiteSize;
        public Point ViewDailyGrLiteLocation;
        #endregion

        #region ViewEventLog
        public Size ViewEventLogLiteSize;
        public Point ViewEventLogLiteLocation;
        #endregion

        #region EditMaketTemplateForm
        public Size EditMaketTemplateFormSize;
        public Point EditMaketTemplateFormLocation;
        #endregion

        #region FiderSummary
        public Size FiderSummarySize;
        public Point FiderSummaryPoint;
        #endregion

        #region TypeNodeParam
        public Size TypeNodeParamSize;
        public Point TypeNodeParamPoint;
        public FormWindowState TypeNodeParamFormState;
        #endregion

        #region HistoryDataF
        public Size HistoryDataFSize;
        public Point HistoryDataFPoint;
        public FormWindowState HistoryDataFFormState;
        #endregion

        #region VocTrans
        public Size VocTransSize;
        public Point VocTransPoint;
        public FormWindowState VocTransFormState;
        #endregion

        #region Setup
        public Size SetupSize;
        public Point SetupPoint;
        public FormWindowState SetupFormState;
        #endregion

        /// <summary>
        /// Static, so XmlSerializer would skip it anyway. The attribute only makes that explicit
        /// for this property.
        /// </summary>
        [XmlIgnore]
        public static Config Instance
        {
            get
            {
                // Everything inside the lock runs only when no object is cached yet. Later calls
                // take the lock, find instance set and return it.
                lock (lockFlag)
                {
                    if (instance == null)
                    {
                        try
                        {
                            // FileMode.Open throws when the file does not exist, which sends the
                            // first run to the catch below.
                            using (FileStream fs = new FileStream(MainVar.GetConfPath(null), FileMode.Open, FileAccess.Read))
                            {
                                XmlSerializer serializer = new XmlSerializer(typeof(Config));
                                // XmlSerializer builds the object through the parameterless
                                // constructor first. Field initializers therefore supply defaults
                                // for every element missing from the file.
                                instance = (Config)serializer.Deserialize(fs);
                            }
                        }
                        catch (Exception)
                        {
                            // Any failure, such as a missing file, malformed XML or a read error,
                            // silently yields a default object. Its secret fields are then null,
                            // and Reload turns them into "".
                            instance = new Config();
                        }
                    }
                }
                // Returned outside the lock. The reference is set once per load and replaced only
                // by Reload.
                return instance;
            }
        }

        /// <summary>
        /// Thin wrapper over Cryptor_AES.Enc, used by Save for the three secret fields.
        /// </summary>
        public static string EnCrypt(string pasw)
        {
            return Cryptor_AES.Enc(pasw);
        }

        public static string DeCrypt(string encryptpasw)
        {
            // The decrypted text is trimmed, so surrounding whitespace does not survive a round
            // trip through the file.
            return Cryptor_AES.Dec(encryptpasw).Trim();
        }

        /// <summary>
        /// Re-reads the file and leaves the secret fields in plain text. Each Instance access below
        /// goes to the freshly loaded object, since the first one recreates it.
        /// </summary>
        public static void Reload() // ReLoadConfig
        {
            // Discards the cached object, so any changes not yet saved are lost, and forces the
            // next Instance access to deserialize again.
            instance = null;
            // Null and empty both become "". This spares DeCrypt an empty input and gives Save a
            // non-null string to encrypt.
            if (string.IsNullOrEmpty(Instance.pwdSetup))
            {
                Instance.pwdSetup = "";
            }
            else
            {
                Instance.pwdSetup = DeCrypt(Instance.pwdSetup);
            }

            // Same normalize-or-decrypt step as pwdSetup. It runs once per Reload, since each
            // Reload starts again from the ciphertext in the file.
            if (string.IsNullOrEmpty(Instance.Password))
            {
                Instance.Password = "";
            }
            else
            {
                Instance.Password = DeCrypt(Instance.Password);
            }

            // Same step for the SMTP password. Adding another secret field needs matching steps
            // here and in Save's encrypt and decrypt blocks.
            if (string.IsNullOrEmpty(Instance.smtpPass))
            {
                Instance.smtpPass = "";
            }
            else
            {
                Instance.smtpPass = DeCrypt(Instance.smtpPass);
            }

            // Only null is defaulted. A file that omits DB_TYPE therefore gets "PG".
            if (Instance.DB_TYPE == null)
            {
                Instance.DB_TYPE = "PG";
            }
            // MainVar.cDB_TYPE is updated only here. Later changes to Instance.DB_TYPE do not
            // reach it until the next Reload.
            MainVar.cDB_TYPE = Instance.DB_TYPE;
        }

        /// <summary>
        /// Writes only the singleton, whatever object Save is called on. The passwords are
        /// encrypted in place, serialized, then decrypted back so callers keep plain text in
        /// memory. The decrypt steps run even if serialization throws.
        /// </summary>
        public void Save()
        {
            // Encrypts in place on the shared object. Until the finally block runs, any reader of
            // these three fields sees ciphertext.
            Instance.pwdSetup = EnCrypt(Instance.pwdSetup);
            Instance.Password = EnCrypt(Instance.Password);
            Instance.smtpPass = EnCrypt(Instance.smtpPass);
            // The finally block pairs with the three encrypt calls above. Removing it would leave
            // the fields encrypted in memory after a failed write.
            try
            {
            // FileMode.Create truncates an existing file or creates a new one. If serialization
            // throws midway, the file keeps whatever was written before the failure.
            using (FileStream fs = new FileStream(MainVar.GetConfPath(null), FileMode.Create))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Config));
                // Uses the field instance directly. The Instance accesses just above have already
                // ensured it is loaded.
                serializer.Serialize(fs, instance);
            }
            }
            finally
            {
            // Restores plain text. This relies on DeCrypt reversing EnCrypt for every value the
            // three fields can hold.
            Instance.pwdSetup = DeCrypt(Instance.pwdSetup);
            Instance.Password = DeCrypt(Instance.Password);
            Instance.smtpPass = DeCrypt(Instance.smtpPass);
            }
        }
    }
}
