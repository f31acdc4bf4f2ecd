using ARM.Properties;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace ARM
{
    /// <summary>
    /// Persisted settings singleton, stored as XML next to the executable with a "_backup.cfg" copy
    /// written on every save.
    /// </summary>
    public class Config
    {
        private static Config instance;
        private static readonly object lockFlag = new object();
        #region Размещение свойств

        public string ConStr;
        public string Provider;
        public string UserName;
        public bool isStorePwd;
        public string Password;
        public string Server;
        public string DataBase;
        public string pwdSetup;                 // пароль входа в меню настройки
        public string DB_TYPE;
        public string ecUser;
        public int WaitDBConnect;
        public string activeLanguage;
        public int sector = 0;
        public string logDir = "." + Path.DirectorySeparatorChar + "log";
        public bool useDump = true;
        public bool useDump_ = true;
        public bool useMsq = true;
        public bool showSqls = true;
        public bool showCalcSqls = true;
        public bool useUSPD = true;
        public bool useMeters = true;
        public bool toTray;
        public bool autoLogin;
        public bool autoStart;
        public int autoStartTimeout;
        public int notStartCalcBeforeRestartMin = 15;
        public bool restart;      // Делать периодическую перезагрузку системы для перезагрузки опросника
        public string timeRestart = "13:25"; // Время перезагрузки
        public DateTime lastRestart = DateTime.MinValue;
        public bool doUpdate = true;        // Делать ли проверки и закачки обновлений
        public int autoLoginTimeout;
        public string requestInterval = "24:0:0";        // Интервал опроса
        public bool groupDevs;    // Опрос приборов по по группам
        public bool serverMode;   // Удаленный доступ к LogStore
        public bool networkHasp;  // Использовать сетевой ключ защиты
        public bool useRemoteRequest = true; // Просить REQUESTER_SERVICE делать опрос
        public double minBalance = 2; // Минимальная сумма на балансе SIM-карты для работы
        public int RSWaitOpenTime = 3300;  // макс.время ожиданя открыти порта, мс
        public int RSReopenTimeout = 30;      // сек.время в течении которого не открываем порт после неудачной попытки
        public bool showExtLogInfo;
        public int selectedFilter; // Для фильтра при выборе городов и улиц
        public int Precision101 = -1;
        public byte KeyType;          // 1-ora,2-pg
        public bool useService;
        public bool showPortState = true;
        public bool useTrayAnimation = true;
        public bool ignoreATE0V1;
        public int networkReopenCount; // Повторить без GPRS после нескольких неудачных для сетиPSTN (ADSL подключение)
        public bool PortPath = true; //Какой путь открывать для org1140  True-V*ТР или False- только Com-порт
        public bool HoldGprs; // Не закрывать GPRS
        public bool SaveStatToFile; // Сохранять из лога статистику по приборам в файл для загрузки в OLAP-куб
        public int SleepBetweenMeters = 5000;// Пауза между приборами при повторном опросе приборов после секунд выполнения (применяется в Requester.ConnectRequest.Run())
        public bool CopyGrPokaz30; //Сделать копию для расчетов за 30 по ГРУППОВОЙ глубине
        public string ZoneCheck = "2001"; // ТО Время которого строго не допускаем рассинхронизации 20:01!!!
        public int MaxTimeDiff = 55; // ТО Максимально допустимая разность по времени (подводить время при меньше Max и сверх Min)
        public int SyncMaxTimeDiff = 30; // ТО Не корректировать приборы при малой расхождении
        public bool SyncIntervalCheck = true;// ТО проверять колебания времени приборов перед коррекцией
        public bool DayTransitionCheck = true;// ТО проверять колебания времени приборов перед коррекцией
        public string DstBlackZoneInterval = "01:30-04:30"; // ТО интервал в который категорически не надо переходить на летнее время
        public bool TraceSql; // Подробный вывод поиска подходящей конфигурации в профилях и построения sql-запроса на получение актуальных параметров в SetGroupDev
        public int PointsLimit; // Ограничение на число записей в одном запросе
        public int PoolPointsLimit; // Ограничение на число записей со всех приборов
        public bool CalcScriptEnable = true; // Грузить ли скрипты для расчетов
        public bool CheckPortsChanges = true; // Периодически проверять изменения Ключей, Модемов для рестарта опросника при необходимости
        public int PortsCheckInterval = 30; // Частота проверки обновления Ключей, Модемов для рестарта опросника при необходимости
        public int PauseRing = 30; // Пауза при занятом комм. порте
        public int PauseNetConnect = 30; // Пауза при невозможности установить GPRS-соединение
        public string NoGetTimeMeters = string.Empty; // список типов счетчиков на котрых не делаем корректировку времени
        public bool Copy30SlavesByOneSql; // Глубину 30 с подчиненных читать одним запросом
        public int CommandTimeout = 600; // таймаут на запросы EC-Script
        public bool DetectUrlInLog = true; // перехватывать диагнозы в информации о приборе
        public int NetWaitOpenTime = 900;// макс.время ожиданя открыти порта, мс
        public int NetReopenTimeout = 30;// сек.время в течении которого не открываем порт после неудачной попытки
        public MsgType LogLevel = MsgType.MSG;// уровень лога опроса
        public int MaxConnectionCnt = 10; // Максимально допустимое число одновременных коннектов с БД
        public int BanPorts;
        public bool Ignore1140SecondAnswer;
        public int writeStateInterval = 55;
        public bool WriteKeyData = false;
        public bool WriteKeyOnlyMode = false;
        public bool dntUseLDAP = true;
        public bool UseDBDataCalculate;
        public string UpdateFWDir = "." + Path.DirectorySeparatorChar + "DCUFWUpdate";
        public bool UseDBManager = true; // Стартовать совместно с DBManager 
        public bool RebootDTR;
        public bool MonoFont; // Пользоваться одноширинным шрифтом в лог-окне>
        public int WaitModemReboot = 60; // макс.время ожидания перезагрузки модема, сек.
        public bool UseGetTimeAfterSetTime = true; // Уточнять коррекцию загрузкой новой даты)>
        public bool UseDebug; // флаг использования консоли для вывода отладоной информации> 
        public DateTime LocalCleanLastTime = DateTime.MinValue; // время послдней зачистки лога (в памяти)
        #region Размехение позиции и размеров окна
        public Size wSize;
        public Point wPoint;
        public FormWindowState wState;
        #endregion
        #region Размещение позиций разделителей

        public int panelLogWidth;
        public int colLogWidth;
        public int colTimeWidth;
        public int colStateWidth;
        public int colConnectWidth;
        public int deviceListSplitter;
        public bool subDevsVisible = true;
        public int LastBreathMode = 2;    // Последний использовавшийся режим BreathMode - 0 Полный, 1 По подчиненным, 2 Отдельные подчиненные
        #endregion

        public bool MSSpecLogOneString = true; // Печатать расчетные параметры по одной за обменом с активной таблицей
        public bool removeGrPokazHoles = true; // Удалять дырки глубины усреднения из t_groupdata
        public bool UseRebootOnlyOnFirstTry = true; // Использовать команду перезагрузки устройства только при первой попытки связи с устройством?
        public bool UseSoapSender = false; // Использовать ли SoapSender при опросе приборов
        #endregion

        #region Доступ к настройкам
        [XmlIgnore()]
        public static Config Instance
        {
            get
            {
                // Loading happens under the lock so concurrent first callers deserialize the file
                // only once.
                lock (lockFlag)
                    if (instance == null)
                    {
                        // Пробуем два раза зачитать файл, если первый раз провалились. В случае ошибки зачитки при втором обращении грузим резервную конфигурацию. Вдруг, действительно, далленькая запись файлика была.
                        for (int i = 0; i < 2; i++)
                            try
                            {
                                using (FileStream conf = new FileStream(getConfName(), FileMode.Open, FileAccess.Read))
                                {
                                    XmlSerializer formatter = new XmlSerializer(typeof(Config));
                                    instance = (Config)formatter.Deserialize(conf);
                                    break;
                                }
                            }
                            catch (Exception)
                            {
                                if (i == 0)
                                {
                                    try
                                    {
                                        // For "Requester.cfg" this gives "Requester_backup.cfg" in
                                        // the same directory.
                                        string FileName = getConfName().Replace(Path.GetFileName(getConfName()), Path.GetFileNameWithoutExtension(getConfName()) + "_backup.cfg");
                                        if (File.Exists(FileName))
                                        {
                                            // If no backup exists, the retry reads the same main
                                            // file again and will most likely fall back to
                                            // defaults.
                                            File.Copy(FileName, getConfName(), true);
                                        }
                                    }
                                    catch
                                    {
                                        instance = new Config(); // и если вы не защитите деда Мазая ...
                                        break;
                                    }
                                }
                                else
                                {
                                    // А это совсем беда... Отдаем дефолтный конфиг...
                                    instance = new Config(); // и если вы не защитите деда Мазая ...
                                }
                            }
                    }
                return instance;
            }
        }
        #region Инкапсуляция

        private static string EnCrypt(string pasw)
        {
            return Cryptor_AES.Enc(pasw);
        }

        private static string DeCrypt(string encryptpasw)
        {
            return Cryptor_AES.Dec(encryptpasw, false).Trim();
        }

        #endregion

        /// <summary>
        /// Forces a fresh read from disk, then decrypts the password in memory; callers see plain
        /// text afterwards.
        /// </summary>
        public static void Reload()
        {
            // Setting instance to null outside the lock; concurrent readers may briefly trigger
            // their own load.
            instance = null;
            Instance.Password = DeCrypt(Instance.Password);
            // Files written before DB_TYPE existed default to PostgreSQL.
            if (Instance.DB_TYPE == null)
                Instance.DB_TYPE = "PG";
            MainVar.cDB_TYPE = Instance.DB_TYPE;
            // For non-PG databases the connection string is always rebuilt, ignoring the stored
            // value.
            if (Instance.ConStr == null || Instance.DB_TYPE != "PG")
                Instance.ConStr = MainVar.GetConStr(Instance.DB_TYPE);

            MainVar.CommandTimeout = instance.CommandTimeout;
        }

        /// <summary>
        /// Password must be plain text on entry; it is encrypted only for the write and decrypted
        /// again afterwards.
        /// </summary>
        public void Save()
        {
            Instance.Password = EnCrypt(Instance.Password);
            try
            {

            // FileMode.Create truncates the main file first, so a crash mid-write leaves a broken
            // file that the backup later repairs.
            using (FileStream conf = new FileStream(getConfName(), FileMode.Create))
            {
                XmlSerializer formatter = new XmlSerializer(typeof(Config));
                formatter.Serialize(conf, instance);
                conf.Close();
                try
                {
                    // Backup copy is refreshed only after the main file is fully written and
                    // closed; copy failures are ignored.
                    string FileName = getConfName().Replace(Path.GetFileName(getConfName()), Path.GetFileNameWithoutExtension(getConfName()) + "_backup.cfg");
                    File.Copy(getConfName(), FileName, true);
                }
                catch { }
            }
            }
            finally
            {
            // Restores the in-memory plain password so the running program keeps working after
            // saving.
            Instance.Password = DeCrypt(instance.Password);
            }
        }

        private static string getConfName()
        {
            return Path.GetDirectoryName(Application.ExecutablePath) + Path.DirectorySeparatorChar + "Requester.cfg";
        }
        #endregion

        /// <summary>
        /// Defaults used when no configuration file can be read.
        /// </summary>
        public Config()
        {
            this.Server = "127.0.0.1";
            this.DataBase = "RalroLor";
            this.DB_TYPE = "PG";
            this.ecUser = "ec";
            this.activeLanguage = "uk";
        }
    }
}
