using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using ARM;

namespace Common
{
    public struct TagInfo
    {
        public String Key;
        public Dictionary<String, String> Options;
        public Common.TemplateWorkingPart Grouping;

        public TagInfo(String key, Dictionary<String, String> options = null)
        {
            Key = key;
            Options = options;
            // Grouping always starts null. Options stays null unless it is passed in.
            Grouping = null;
        }
    }

    public class TemplateWorkingPart
    {
        public String Template;
        public ETemplateType TemplateType;
        public String GroupingType;
        public Common.TemplateWorkingPart Parent;
        public List<TagInfo> ArgList;
        public String Sort;

        public TemplateWorkingPart(ETemplateType templateType, Common.TemplateWorkingPart parent)
        {
            Template = String.Empty;
            TemplateType = templateType;
            GroupingType = String.Empty;
            Parent = parent;
            // Sort is left null and GroupingType empty until they are set.
            ArgList = new List<TagInfo>();
        }
    }

    public struct AddParam
    {
        public String Grouping;
        public String ValueDenom;
        public Object Value;

        public AddParam(String grouping, String valueDenom, Object value)
        {
            Grouping = grouping;
            ValueDenom = valueDenom;
            Value = value;
        }

        /// <summary>A node parameter read from the database (typedenom, paramdenom, paramval, type: INT, FLOAT, DATE or text).</summary>
        public AddParam(System.Data.DataRow row)
        {
            Grouping = row["typedenom"].ToString();
            ValueDenom = row["paramdenom"].ToString();
            string val = row["paramval"] is DBNull ? null : row["paramval"].ToString();
            int i; double d; DateTime dt;
            switch ((row["type"]?.ToString() ?? string.Empty).ToUpper())
            {
                case "INT": Value = int.TryParse(val, out i) ? (object)i : val; break;
                case "FLOAT": Value = double.TryParse((val ?? "").Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d) ? (object)d : val; break;
                case "DATE": Value = DateTime.TryParse(val, out dt) ? (object)dt : val; break;
                default: Value = val; break;
            }
        }
    }

    public class DataElem
    {
        public ElemType Type;
        public String CodeInMaket;
        public int IdFider;
        public int FiderType;
        public int Dr;
        public DateTime Dt;
        public int Ind;
        public Sval Val;
        public double Koef;
        public bool H25;
        public String Object;
        public String FiderName;
        public String SerialNumber;
        public String SerialBilNumber;
        public String MeterType;
        public String FirmaName;
        public String EICcode;
        public SMaketProcessingResult DataIntegrity;
        public bool UseSufix;
        public long SortNum;
        public List<AddParam> AddParams;

        public DataElem(ElemType type)
        {
            Type = type;
            // This constructor sets only CodeInMaket and Object. The other strings stay null.
            CodeInMaket = String.Empty;
            Object = String.Empty;
            AddParams = new List<AddParam>();
        }

        public DataElem(ElemType type, String codeInMaket, int idFider, int dr, DateTime dt, String fiderName, int fiderType, int ind, String serial, String serialBil, String meterType, double koef, long sortNum, String firmaName, String eicCode, bool useSufix)
        {
            Type = type;
            CodeInMaket = codeInMaket;
            IdFider = idFider;
            FiderType = fiderType;
            Dr = dr;
            Dt = dt;
            FiderName = fiderName;
            Ind = ind;
            SerialNumber = serial;
            SerialBilNumber = serialBil;
            Koef = koef;
            SortNum = sortNum;
            UseSufix = useSufix;
            MeterType = meterType;
            FirmaName = firmaName;
            EICcode = eicCode;
            Object = String.Empty;
            AddParams = new List<AddParam>();
        }

        public void SetAddParams(List<AddParam> addParams)
        {
            // These three are stored under the "GROUPING" denomination and replace any earlier
            // values of the same names.
            AddParams.Set("FIDER", IdFider);
            AddParams.Set("Dr", Dr);
            AddParams.Set("Dt", Dt.Date);

            if (Type == ElemType.Gr30 || Type == ElemType.Gr60 || Type == ElemType.Read60 || Type == ElemType.Read30 || Type == ElemType.Val60All || Type == ElemType.GrForecast)
            {
                AddParams.Set("Ind", Ind);

                String groupName = String.Empty;
                switch (Type)
                {
                    case ElemType.Gr30:
                        groupName = "Gr30";
                        break;
                    case ElemType.Gr60:
                        groupName = "Gr60";
                        break;
                    case ElemType.Read30:
                        groupName = "Read30";
                        break;
                    case ElemType.Read60:
                        groupName = "Read60";
                        break;
                    // Val60All and GrForecast share the "Gr60" group, so they group together with
                    // Gr60 records.
                    case ElemType.Val60All:
                        groupName = "Gr60";
                        break;
                    case ElemType.GrForecast:
                        groupName = "Gr60";
                        break;
                }
                AddParams.Set(groupName, Ind);
            }

            // The caller's parameters are appended as they are, not through Set. A name already
            // set above can therefore appear twice, and Get returns the first one, which is the
            // value set here.
            if (addParams != null && addParams.Count > 0)
                AddParams.AddRange(addParams);
        }

        public DataElem CopyFiderData()
        {
            // Copies only the identifying fields and DataIntegrity. Val, H25, Object and AddParams
            // are not carried over, and the copy starts with an empty AddParams.
            return new DataElem(Type, CodeInMaket, IdFider, Dr, Dt, FiderName, FiderType, Ind, SerialNumber, SerialBilNumber, MeterType, Koef, SortNum, FirmaName, EICcode, UseSufix) { DataIntegrity = DataIntegrity };
        }
    }

    public class ArgsCount
    {
        public String Group;
        public int Count;

        public ArgsCount(String group)
        {
            Group = group;
            Count = 0;
        }
    }

    public sealed class WWErrors
    {
        /// <summary>The level of a message of the parsers, as ToConsole's int levels.</summary>
        public enum MessageType { Error = 1, Info = 2, PInfo = 3, Debug = 4 }

        public static void ToConsole(MessageType type, int inTransport, String message, params object[] args)
        {
            ToConsole((int)type, inTransport, message, args);
        }

        public static void ToConsole(MessageType type, int inSession, int inTransport, Boolean isError, String message, params object[] args)
        {
            ToConsole((int)type, inSession, inTransport, isError, message, args);
        }

        /// <summary>
        /// Posts the line to the window and does not wait: ToLogFile holds its lock here, and the
        /// window's thread may itself be waiting for that lock to log.
        /// </summary>
        public static IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam) { ecLogger.PostMessage(hWnd, Msg, wParam, lParam); return IntPtr.Zero; }
        public static int WM_USER = 2001;

        private static Object _lockObject = new Object();//блокировка работы с журналом

        #region Операции с журналом

        /// <summary>
        /// Определение объекта ошибки. Запись сообщения в файл журнала и на консоль
        /// </summary>
        /// <param name="inLogLevel">приоритетность (выводить только при приоритете не выше указанного): 
        /// 0 - при запуске, авторизация, ошибки,
        /// 1 - при ошибках, создание и копирование фидеров, 
        /// 2 - изменение конфигурации</param>
        /// <param name="exObj">объект, что произошло</param>
        /// <param name="add">не используется</param>
        /// <param name="noadd">не используется</param>
        /// <param name="errorMessage">текст сообщения</param>
        /// <returns>объект того, что произошло</returns>
        public static Exception CatchException(int inLogLevel, Exception exObj, bool add, bool noadd, String errorMessage)
        {
            // add and noadd are ignored. The message is logged at transport 0, and the same
            // exception is returned so the caller can throw it.
            ToConsole(inLogLevel, 0, errorMessage, exObj);
            return exObj;
        }

        public static void ExceptionToFile(Exception exObj, String userError)
        {
            // Serialised on the type object rather than _lockObject, so this file and the daily
            // log are locked independently.
            lock (typeof(Common.WWErrors))
            {
                FileInfo fi;
                try
                {
                    fi = new FileInfo(@".\ExceptionS.txt");
                }
                catch
                {
                    fi = new FileInfo(@"ExceptionS.txt");
                }

                // Once the file passes 1024 * 10000 = 10,240,000 bytes it is deleted, and this
                // entry starts a fresh file.
                if (fi.Exists && (fi.Length > 1024 * 10000))
                {
                    fi.Delete();
                }

                StreamWriter sw = null;
                try
                {
                    sw = fi.AppendText();
                    sw.WriteLine(ARM.Properties.CommonResource.cErrBeginTime + DateTime.Now.ToString());
                    sw.WriteLine(ARM.Properties.CommonResource.cErrUser + " " + userError);
                    sw.WriteLine(ARM.Properties.CommonResource.cErrMetodName + " " + exObj.TargetSite.Name);
                    sw.WriteLine("Source : " + exObj.Source);
                    sw.WriteLine("Message : " + exObj.Message);
                    sw.WriteLine("StackTrace : ");
                    sw.WriteLine(exObj.StackTrace);
                    sw.WriteLine(ARM.Properties.CommonResource.cErrEnd);
                    sw.WriteLine();
                }
                finally
                {
                    if (sw != null)
                        sw.Close();
                }
            }
        }


        /// <summary>
        /// Произвести запись в файл журнала и на консоль при условии выполнения условия в areYouSure
        /// </summary>
        /// <param name="inLogLevel">приоритетность (выводить только при приоритете не выше указанного): 
        /// 0 - при запуске, авторизация, ошибки,
        /// 1 - при ошибках, создание и копирование фидеров, 
        /// 2 - изменение конфигурации</param>
        /// <param name="areYouSure">условие записи в файл журнала</param>
        /// <param name="message">текст сообщения</param>        
        public static void ToConsole(int inLogLevel, int inTransport, String message, Boolean areYouSure)
        {
            // A bool as the fourth argument selects this overload, not the params one.
            if (areYouSure)
                ToConsole(inLogLevel, inTransport, message);
        }

        /// <summary>
        /// Произвести запись в файл журнала и на консоль
        /// </summary>
        /// <param name="inLogLevel">приоритетность (выводить только при приоритете не выше указанного): 
        /// 0 - при запуске, авторизация, ошибки,
        /// 1 - при ошибках, создание и копирование фидеров, 
        /// 2 - изменение конфигурации</param>
        /// <param name="inTransport">промежуточный код системы передачи данных,
        /// если 0, то должен совпадать с кодом в имени файла лога, иначе создается новый файл</param>
        /// <param name="message">текст сообщения</param>
        /// <param name="args">массив параметров </param>        
        public static void ToConsole(int inLogLevel, int inTransport, String message, params object[] args)
        {
            ToLogFile(inLogLevel, inTransport, true, message, args);
        }

        public static void ToConsole(MailServerLib.Common.WorkLevel inLogLevel, int inTransport, String message, params object[] args)
        {
            ToConsole((int)inLogLevel, inTransport, message, args);
        }

        /// <summary>
        /// Произвести запись в файл журнала, на консоль и в ACTION_ELORG
        /// </summary>
        /// <param name="inLogLevel">приоритетность
        ///  0 - выводить на консоль всегда (запуск, авторизация, ошибка, макеты, опрос БД, опрос ТУ, удаленные задания, передача файлов, пользовательская ошибка),
        /// 1 - выводить на консоль при уровне 1 и выше (при приоритете не выше указанного:
        /// 2 - выводить на консоль при уровне 2 и выше (при приоритете не выше указанного и т.д.
        /// </param>
        /// <param name="inSession"> код сессии для записи в ACTION_ELORG</param>
        /// <param name="inTransport">промежуточный код системы передачи данных,
        /// если 0, то должен совпадать с кодом в имени файла лога, иначе создается новый файл</param>
        /// <param name="isError"> пользовательская ошибка,
        ///  если true - 13 в ACTION_ELORG,                         
        ///  если false - 12 в ACTION_ELORG,</param>
        /// <param name="message">текст сообщения</param>
        /// <param name="args">массив параметров</param>      
        public static void ToConsole(int inLogLevel, int inSession, int inTransport, Boolean isError, String message, params object[] args)
        {
            ToLogFile(inLogLevel, inTransport, true, message, args);
            // The database entry is always written, regardless of LoggerLevel, but only the file
            // entry is filtered. Single quotes are turned into double quotes before formatting.
            MainVar.ToDbLog(dbManager.dm.DBCon, (isError ? MainVar.DbLogMessageType.eltErrorUser : MainVar.DbLogMessageType.eltDebug13), Program.form.GlobalRequestID, FormatDbMessage(message.Replace('\'', '"'), args), inSession, -1);
        }

        private static String FormatDbMessage(String message, Object[] args)
        {
            try
            {
                return String.Format(message, args);
            }
            catch (FormatException)
            {
                return message + @" " + ARM.Properties.CommonResource.cErrLog;
            }
        }

        #endregion

        #region  Файловые операции
        /// <summary>
        /// Получить имя файла журнала для данного промежуточного кода
        /// </summary>
        /// <param name="transportId">код системы передачи информации</param>
        /// <returns>имя файла журнала</returns>
        public static String GetLogFileName(int transportId)
        {
            // One file per day, named from the date as yyyyMMdd. A non-zero transport adds "_" and
            // its id only when MultiLog is on, for example transport 5 gives the day's name plus
            // "_5.log". Otherwise every transport shares the day's file.
            return Path.Combine(ARM.Config.Instance.logDir, DateTime.Now.ToString("yyyyMMdd") + (transportId == 0 || !ARM.Config.Instance.MultiLog ? String.Empty : "_" + transportId.ToString()) + ".log");
        }

        /// <summary>
        /// Произвести запись в файл журнала и на консоль
        /// </summary>
        /// <param name="inLogLevel">приоритетность
        ///  0 - выводить на консоль всегда (запуск, авторизация, ошибка, макеты, опрос БД, опрос ТУ, удаленные задания, передача файлов, пользовательская ошибка),
        /// 1 - выводить на консоль при уровне 1 и выше (при приоритете не выше указанного:
        /// 2 - выводить на консоль при уровне 2 и выше (при приоритете не выше указанного и т.д.
        /// </param>
        /// <param name="inTransport">транспортный код, определяющий имя файла журнала</param>
        /// <param name="addMessageTime">добавить текущее время в начало сообщения</param>
        /// <param name="message">текст сообщения</param>
        /// <param name="args">массив параметров</param>
        public static void ToLogFile(int inLogLevel, int inTransport, bool addMessageTime, String message, params Object[] args)
        {
            // Messages whose level is above the configured LoggerLevel are skipped. For example,
            // LoggerLevel 1 writes levels 0 and 1 and drops level 2.
            if ((int)ARM.Config.Instance.LoggerLevel < inLogLevel)
                return;

            lock (_lockObject)
            {
                try
                {
                    if (args != null && args.Length != 0)
                    {
                        // If the placeholders do not match args, the text is kept unformatted and
                        // the cErrLog note is added, so a bad format never stops the logging.
                        message = String.Format(message, args); //Замена всех {} в message на конкретные значения из массива
                    }
                }
                catch (Exception)
                {
                    message = message + @" " + ARM.Properties.CommonResource.cErrLog;
                }

                String msgToLogFile;
                if (addMessageTime)
                    msgToLogFile = @"[" + DateTime.Now.ToString(MainVar.cDTime) + "] " + message + "\r\n";
                else
                    msgToLogFile = message;

                String curlogfile = GetLogFileName(inTransport);
                String startText = "";
                try
                {
                    if (!Directory.Exists(ARM.Config.Instance.logDir))
                    {
                        Directory.CreateDirectory(ARM.Config.Instance.logDir);
                    }
                    if (!File.Exists(curlogfile))
                    {
                        // The file is created and closed at once so the shared open below can
                        // reach it. startText is set only here, so the header goes to the file
                        // just once, before its first message.
                        File.Create(curlogfile).Close();
                        startText = String.Format("[{0}] {1} ({2} - {3}, {4} - {5})\r\n", DateTime.Now.ToString(MainVar.cDTime), ARM.Properties.CommonResource.cNewLog, ARM.Properties.CommonResource.logVersion, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), ARM.Properties.CommonResource.logVersionDB, MainVar.DB_VERS);
                        // The main window receives the text as a BSTR in wParam and frees it when
                        // it handles the message.
                        SendMessage(Program.GUIMainWnd, WM_USER, Marshal.StringToBSTR(startText), IntPtr.Zero);
                    }

                    SendMessage(Program.GUIMainWnd, WM_USER, Marshal.StringToBSTR(msgToLogFile), IntPtr.Zero);

                    FileStream fs = null;
                    try
                    {
                        DateTime dtStart = DateTime.Now;
                        // Waits up to 10 seconds, retrying every 50 ms, while another writer holds
                        // the log file. If it is still locked after that, fs stays null and the
                        // message is dropped without any error.
                        while (true)
                        {
                            try
                            {
                                // FileShare.ReadWrite lets other processes and viewers keep the
                                // log open. FileMode.Open needs the file to exist, which the
                                // creation step above ensures.
                                fs = new FileStream(curlogfile, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                                break;
                            }
                            catch (IOException)
                            {
                                if ((DateTime.Now - dtStart).TotalSeconds < 10)
                                {
                                    System.Threading.Thread.Sleep(50);
                                    continue;
                                }
                                break;
                            }
                        }

                        if (fs != null)
                        {
                            // FileMode.Open starts at offset 0, so without this seek the text
                            // would overwrite the start of the log.
                            fs.Seek(0, SeekOrigin.End);
                            // The text is written in code page 1251, whatever the system default
                            // is.
                            using (StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.GetEncoding(1251)))
                            {
                                if (startText != String.Empty)
                                    sw.Write(startText);
                                sw.Write(msgToLogFile);
                            }
                        }
                    }
                    finally
                    {
                        if (fs != null)
                        {
                            fs.Close();
                        }
                    }

                    // On the window's own thread this pumps pending window messages while
                    // _lockObject is still held. The lock is re-entrant on the same thread, so a
                    // nested log call from a handler will not block. A worker thread leaves the
                    // window's messages to the window's thread, which may be handling them.
                    if (Control.FromHandle(Program.GUIMainWnd)?.InvokeRequired != true)
                        Application.DoEvents();
                }
                catch (Exception ex)
                {
                    // In service mode, failures to write the log are swallowed with no message
                    // box.
                    if (!MainVar.isService)
                        MessageBox.Show(ARM.Properties.CommonResource.cLogFileNotAccess + " " + ex, ARM.Properties.CommonResource.cError);
                }
            }
        }

        /// <summary>
        /// Определяет, занят ли указанный файл другим процессом
        /// </summary>
        /// <param name="file">файл для проверки</param>
        /// <returns>true - открыт другим процессом</returns>
        public static Boolean IsFileInUse(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }
        #endregion

    }

    public static class MethodExtensions
    {
        public static TemplateWorkingPart GetWorkingElem(this List<Common.TemplateWorkingPart> wp, ETemplateType type, String group)
        {
            if (!String.IsNullOrEmpty(group))
                return wp.LastOrDefault(w => (type != ETemplateType.C_Group && w.TemplateType == type) || (type == ETemplateType.C_Group && w.GroupingType == group));

            // An empty or null group always resolves to the first Body part.
            return wp.GetBody();
        }

        public static TemplateWorkingPart GetHeader(this List<Common.TemplateWorkingPart> wp)
        {
            return wp.FirstOrDefault(w => w.TemplateType == ETemplateType.Header);
        }

        public static TemplateWorkingPart GetBody(this List<Common.TemplateWorkingPart> wp)
        {
            return wp.FirstOrDefault(w => w.TemplateType == ETemplateType.Body);
        }

        public static TemplateWorkingPart GetFooter(this List<Common.TemplateWorkingPart> wp)
        {
            return wp.FirstOrDefault(w => w.TemplateType == ETemplateType.Footer);
        }

        /// <summary>
        /// Returns the count before the increment, or -1 for an unknown group, which is then not
        /// added. For example, a stored 3 with inc 1 returns 3 and leaves 4.
        /// </summary>
        public static int GetCount(this Dictionary<String, int> dic, String group, int inc)
        {
            int res = -1;
            if (dic.ContainsKey(group))
            {
                res = dic[group];
                dic[group] += inc;
            }
            return res;
        }

        public static int GetCount(this List<ArgsCount> list, String group, int inc)
        {
            int res = -1;
            if (list.Any(a => a.Group == group))
            {
                // If several entries share the group, only the last one is read and incremented.
                var tres = list.Last(a => a.Group == group);
                res = tres.Count;
                tres.Count = tres.Count + inc;
            }

            return res;
        }

        public static int GetCount(this Dictionary<String, int> dic, String group)
        {
            return dic.GetCount(group, 0);
        }

        public static int GetCount(this List<ArgsCount> list, String group)
        {
            return list.GetCount(group, 0);
        }

        public static bool GetAttr<T>(this System.Xml.XmlTextReader reader, String attr, out T res)
        {
            res = default(T);
            try
            {
                if (!reader.MoveToAttribute(attr))
                    return false;

                // The reader goes back to the element only on success. A missing attribute leaves
                // it where it was.
                res = (T)Convert.ChangeType(reader.Value, typeof(T));
                reader.MoveToElement();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static T GetAttr<T>(this System.Xml.XmlTextReader reader, String attr, T defaultVal)
        {
            T val;
            if (!reader.GetAttr<T>(attr, out val))
                return defaultVal;

            return val;
        }

        public static void Set(this List<AddParam> addParams, String grouping, String valueDenom, Object val)
        {
            // Keeps at most one entry per grouping and denomination pair. The new value always
            // moves to the end of the list.
            if (addParams.Any(p => p.Grouping == grouping && p.ValueDenom == valueDenom))
                addParams.RemoveAll(p => p.Grouping == grouping && p.ValueDenom == valueDenom);

            addParams.Add(new AddParam(grouping, valueDenom, val));
        }

        public static void Set(this List<AddParam> addParams, String grouping, Object val)
        {
            addParams.Set(grouping, "GROUPING", val);
        }

        public static bool Get<T>(this List<AddParam> pars, String grouping, String valueDenom, out T val)
        {
            val = default(T);

            try
            {
                // An empty grouping matches any grouping, and an empty valueDenom means
                // "GROUPING". The first match is used. A failed conversion returns false with
                // default(T).
                if (pars != null && pars.Any(p => (String.IsNullOrEmpty(grouping) || p.Grouping == grouping) && p.ValueDenom == (String.IsNullOrEmpty(valueDenom) ? "GROUPING" : valueDenom)))
                    val = (T)Convert.ChangeType(pars.First(p => (String.IsNullOrEmpty(grouping) || p.Grouping == grouping) && p.ValueDenom == (String.IsNullOrEmpty(valueDenom) ? "GROUPING" : valueDenom)).Value, typeof(T));
                else
                    return false;

                return true;
            }
            catch
            {
                return false;
            }
        }

        public static T Get<T>(this List<AddParam> pars, String grouping, String valueDenom, T defaultVal)
        {
            T res;
            if (!pars.Get<T>(grouping, valueDenom, out res))
                return defaultVal;

            return res;
        }

        public static bool Get<T>(this Dictionary<String, String> options, String key, out T val)
        {
            val = default(T);

            try
            {
                // A null dictionary or a missing key returns false. A value that cannot be
                // converted to T also returns false.
                if (options != null && options.ContainsKey(key))
                    val = (T)Convert.ChangeType(options[key], typeof(T));
                else
                    return false;

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>Whether the list holds the value, whatever its case.</summary>
        public static bool ContainsEx(this IEnumerable<String> list, String value)
        {
            return list.Any(s => String.Equals(s, value, StringComparison.OrdinalIgnoreCase));
        }

        public static T Get<T>(this Dictionary<String, String> options, String key, T defValue)
        {
            T res;
            if (!options.Get<T>(key, out res))
                return defValue;

            return res;
        }
    }
}

namespace PresentationControls
{
    [System.ComponentModel.ToolboxItem(false)]
    public class CheckBoxComboBoxListControlContainer : UserControl
    {
        public CheckBoxComboBoxListControlContainer()
        {
            this.BackColor = System.Drawing.SystemColors.Window;
            BorderStyle = BorderStyle.FixedSingle;

            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;

            this.ResizeRedraw = true;

            this.MinimumSize = new System.Drawing.Size(1, 1);
            // The drop-down can never grow beyond 500 by 500 pixels.
            this.MaximumSize = new System.Drawing.Size(500, 500);
        }

        protected override void WndProc(ref Message m)
        {
            // Parent must be a Popup. When it handles the resize message, the message is not
            // passed on.
            if (((Popup)this.Parent).ProcessResizing(ref m) == true)
            {
                return;
            }
            base.WndProc(ref m);
        }
    }

    [System.ComponentModel.ToolboxItem(false)]
    public class CheckBoxComboBoxListControl : ScrollableControl
    {
        private CheckBoxComboBox _CheckBoxComboBox;
        private CheckBoxComboBoxItemList _Items;

        public CheckBoxComboBoxListControl(CheckBoxComboBox owner)
        {
            this.DoubleBuffered = true;
            _CheckBoxComboBox = owner;
            _Items = new CheckBoxComboBoxItemList(_CheckBoxComboBox);
            this.BackColor = System.Drawing.SystemColors.Window;
            AutoScroll = true;

            this.ResizeRedraw = true;

            this.MinimumSize = new System.Drawing.Size(1, 1);
            this.MaximumSize = new System.Drawing.Size(500, 500);
        }

        public CheckBoxComboBoxItemList Items
        {
            get { return _Items; }
        }

        protected override void WndProc(ref Message m)
        {
            // The list sits inside the container, so the Popup is two levels up.
            if (((Popup)this.Parent.Parent).ProcessResizing(ref m) == true)
            {
                return;
            }
            base.WndProc(ref m);
        }

        protected override void OnVisibleChanged(System.EventArgs e)
        {
            // Items are rebuilt each time the list is shown or hidden, so changes made to the
            // combo's Items meanwhile appear.
            SynchroniseControlsWithComboBoxItems();
            base.OnVisibleChanged(e);
        }

        public void SynchroniseControlsWithComboBoxItems()
        {
            this.SuspendLayout();

            // add a blank hidden item and select it
            if (_CheckBoxComboBox._MustAddHiddenItem)
            {
                _CheckBoxComboBox.Items.Insert(0, _CheckBoxComboBox.GetCSVText(false));
                _CheckBoxComboBox.SelectedIndex = 0;
                _CheckBoxComboBox._MustAddHiddenItem = false;
            }

            this.Controls.Clear();

            // remove checkboxItems which do not exist in the underlying combo
            for (int index = _Items.Count - 1; index >= 0; index--)
            {
                CheckBoxComboBoxItem item = _Items[index];
                if (_CheckBoxComboBox.Items.Contains(item.ComboBoxItem) == false)
                {
                    _Items.Remove(item);
                    item.Dispose();
                }
            }

            // if this is a DropDownList, ignore the first item
            bool ignoreFirst = (_CheckBoxComboBox.DropDownStyle == ComboBoxStyle.DropDownList &&
                _CheckBoxComboBox.DataSource == null && !DesignMode);
            CheckBoxComboBoxItemList newItems = new CheckBoxComboBoxItemList(_CheckBoxComboBox);

            // walk through the CheckBoxComboBox Items and create any corresponding CheckBoxComboBoxItems which
            // don't already exist (and re-sort them to match)
            for (int i = 0; i <= _CheckBoxComboBox.Items.Count - 1; i++)
            {
                object item = _CheckBoxComboBox.Items[i];
                CheckBoxComboBoxItem controlItem = null;
                // The existing first checkbox item is reused for that slot. If none exists yet, a
                // new one is created below.
                if (i == 0 & ignoreFirst )
                {
                    if (_Items.Count > 0)
                    {
                        // force the hidden CHeckBoxComboBoxItem to 'be' the text/content of the first underlying combo box item
                        // (normally the value of the bound property)
                        controlItem = _Items[0];
                    }                    
                }
                else
                {
                    // Items are matched by reference, so equal but separate objects get new
                    // checkbox items.
                    for (int j = ignoreFirst ? 1 : 0; j <= _Items.Count - 1; j++)
                    {
                        if (_Items[j].ComboBoxItem == item)
                        {
                            controlItem = _Items[j];
                            break;
                        }
                    }
                }
                if (controlItem == null)
                {
                    // add CheckBoxComboBoxItem
                    controlItem = new CheckBoxComboBoxItem(_CheckBoxComboBox, item);
                    controlItem.ApplyProperties(_CheckBoxComboBox.CheckBoxProperties);
                }
                newItems.Add(controlItem);
                controlItem.Dock = DockStyle.Top;
            }

            // empty out _Items and repopulate it from the sorted newItems collection (clearing it out at the same time))
            _Items.Clear();
            // _Items now follows the combo's order and holds exactly one entry per combo item.
            _Items.AddRange(newItems);

            // add back in the newly re-ordered CheckBoxComboBoxItems
            if (newItems.Count > 0)
            {
                // Docked controls are laid out from the end of the Controls collection, so the
                // list is reversed to keep the first item at the top of the drop-down.
                newItems.Reverse();
                this.Controls.AddRange(newItems.ToArray());
            }

            // Hack to hide the 1st item if we're in DropDownList mode
            if (_CheckBoxComboBox.DropDownStyle == ComboBoxStyle.DropDownList &&
                _CheckBoxComboBox.DataSource == null && !DesignMode)
            {
                // Hides the checkbox for the hidden text item. This assumes at least one item
                // exists, which the insertion above ensures once it has run.
                _CheckBoxComboBox.CheckBoxItems[0].Visible = false;
            }

            this.ResumeLayout();
        }
    }
}
