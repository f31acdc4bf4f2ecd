/*
 * Writes timestamped, level-tagged log lines into one subdirectory per day and can mirror each
 * line to a WinForms window. Every ToLog overload ends in ToLog_Main. Under a lock, it filters by
 * MaxType, intercepts the progress marker and adds the level and time prefixes. It then picks a
 * file through GetLogPath and GetLogName, appends the line, posts it to the window and prunes old
 * day directories when LogsDeep is set. SendMessage and PostMessage deliver messages straight to a
 * control's WindowTarget on its UI thread. The file name is FileName if set, otherwise a per-port
 * name built from PortSort, the port path and Port, otherwise the process-derived SelfName.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using ARM.Properties;

namespace ARM
{
  /// <summary>
  /// A shared queue of window entries. Loggers with a window handle post their lines to the window
  /// as WM_UPDATE_UI messages; nothing adds to this queue.
  /// </summary>
  public static class LogQueue
  {
    public static readonly ConcurrentQueue<LogItem> Queue = new ConcurrentQueue<LogItem>();
  }

  /// <summary>
  /// One element of LogQueue: a port number paired with a line of text.
  /// </summary>
  public class LogItem
  {
    public int Port;
    public string Text;
  }

  /// <summary>
  /// Логгер событий с заданной точностью.
  /// Экземпляр объекта создается так:
  /// ecLogger log = new ecLogger("D:\\log", MsgType.DEBUG, IntPtr.Zero, null);
  /// D:\log - имя директории для сохранения файлов лога
  /// далее все обращения (не обязательные) идут к уже созданному объекту, например:
  /// log.ToLog("Приложение запустилось", MsgType.MSG);
  /// log.ToLog("Программа с ошибками", MsgType.ERROR);
  /// в файле сохранится для данного варианта: 
  /// [yyyy.MM.dd HH:mm:ss] [INFO]    Приложение запустилось
  /// [yyyy.MM.dd HH:mm:ss] [ERROR]   Программа с ошибками
  /// </summary>
  public class ecLogger : ecObject
  {
    /// <summary>
    /// Ids offset from the WM_USER base 0x0400. WM_ecLOGGER is the default WM_UPDATE_UI for log
    /// lines; the progress methods and ThisProgressMessage send the others.
    /// </summary>
    public const Int32 WM_ecLOGGER = 0x0400 + 500;
    public const Int32 WM_ecLOGGER_Progress = 0x0400 + 501;
    public const Int32 WM_ecLOGGER_Progress_char = 0x0400 + 502;
    public const Int32 WM_ecLOGGER_MaxProgress = 0x0400 + 503;
    public const Int32 WM_ecLOGGER_StepProgress = 0x0400 + 504;

    /// <summary>
    /// A message equal to this exact text is never written to the file; ThisProgressMessage turns
    /// it into at most one WM_ecLOGGER_Progress_char message per second.
    /// </summary>
    public const string ecLOGGER_PROGRESS_MESSAGE = "###progress_message";

    /// <summary>
    /// Budget for the full log file path: ToLog_Main subtracts the directory length plus one
    /// separator and gives the rest to GetLogName.
    /// </summary>
    private const int MAX_PATH_LENGTH = 259;

    /// <summary>
    /// Relative default; the base constructor resolves any directory starting with '.' against the
    /// application base directory.
    /// </summary>
    private static string defDir = "." + Path.DirectorySeparatorChar + "log";

    /// <summary>
    /// Hands a message to the WndProc of a window of this process (user32 is not there under Mono):
    /// SendMessage waits for it to be handled, PostMessage does not.
    /// </summary>
    public static IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam)
    {
      // FromHandle only finds controls of this process, so a foreign, zero or stale handle yields
      // null and the call returns zero.
      var win = System.Windows.Forms.Control.FromHandle(hWnd);
      if (win == null || win.IsDisposed)
        return IntPtr.Zero;
      var m = System.Windows.Forms.Message.Create(hWnd, Msg, wParam, lParam);
      // OnMessage must run on the control's thread; Invoke blocks until it has, and because the
      // lambda captures m, m.Result then holds the handler's result.
      if (win.InvokeRequired)
        win.Invoke(new Action(() => win.WindowTarget.OnMessage(ref m)));
      else
        win.WindowTarget.OnMessage(ref m);
      return m.Result;
    }

    /// <summary>
    /// Returns false for an unknown, disposed or handle-less control. Otherwise it queues OnMessage
    /// with BeginInvoke and returns at once, so true means queued, not handled.
    /// </summary>
    public static bool PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam)
    {
      var win = System.Windows.Forms.Control.FromHandle(hWnd);
      if (win == null || win.IsDisposed || !win.IsHandleCreated)
        return false;
      var m = System.Windows.Forms.Message.Create(hWnd, Msg, wParam, lParam);
      win.BeginInvoke(new Action(() => win.WindowTarget.OnMessage(ref m)));
      return true;
    }

    /// <summary>
    /// The message that carries each log line to the window (a BSTR in wParam, the port in lParam).
    /// </summary>
    public int WM_UPDATE_UI { get; set; } = WM_ecLOGGER;

    /// <summary>
    /// Имя общего файла лога
    /// </summary>
    public string SelfName { get; private set; }

    /// <summary>
    /// Объект, для которого пишется лог
    /// </summary>
    public object LoggerObject { get; set; }

    /// <summary>
    /// Максимальный уровень детальности лога
    /// </summary>
    public MsgType MaxType { get; set; }

    /// <summary>
    /// Указатель на окно
    /// </summary>
    public IntPtr WinPtr { get; set; }

    /// <summary>
    /// Путь для записи лога
    /// </summary>
    public string LogDir { get; private set; }

    /// <summary>
    /// When non-empty, this fixes the file name and overrides both the per-port and common names in
    /// GetLogName, and the prefix in GetPortStr.
    /// </summary>
    public string FileName { get; private set; }

    /// <summary>
    /// Inserted between the process-name stem and ".log" by InitSelfName.
    /// </summary>
    public string SelfNameSufix { get; private set; }

    /// <summary>
    /// -1 means no port: GetLogName then returns the common name and GetPortStr writes the
    /// common-log prefix.
    /// </summary>
    public int Port { get; set; }

    /// <summary>
    /// Порядковый номер порта
    /// </summary>
    public long PortSort { get; set; }

    /// <summary>
    /// Время записи в лог
    /// </summary>
    private bool AddTime { get; set; }

    /// <summary>
    /// Добавлять имя порта
    /// </summary>
    public bool AddPort { get; set; }

    /// <summary>
    /// Switches the timestamp to a day-first format with milliseconds.
    /// </summary>
    public bool TimeWithMiSec { get; set; }

    public string PortName
    {
      get { return _portName; }
      // Strips every character that is invalid in a file name or path, so the name can go into
      // GetLogName unchanged.
      set { _portName = RemoveIllegalChars(value); }
    }
    private string _portName = null;

    /// <summary>
    /// When true, GetLogName stores each port's computed name and returns it until CleanCache, so
    /// later changes to PortName or PortSort are not seen.
    /// </summary>
    public bool UsePortPathCache;

    /// <summary>
    /// Receives the port id as text and a separator; GetLogName prepends its result to PortName.
    /// </summary>
    public delegate string GetPortPathDelegate(string portid, string separator);

    private ecLogger.GetPortPathDelegate GetPortPath = null;

    /// <summary>
    /// Сколько дней хранить логи
    /// </summary>
    public int? LogsDeep { get; set; }

    /// <summary>
    /// Maps each listed error code to its localized resource text; any other code falls back to the
    /// enum member's name.
    /// </summary>
    public static string GetErrorMessage(ecErrors pe)
    {
      switch (pe)
      {
        case ecErrors.NO_ERRORS:
          return CommonResource.logNoError;
        case ecErrors.BadBufferPointer:
          return CommonResource.logIncorrectPointer;
        case ecErrors.BadCheckSum:
          return CommonResource.logIncorrectCRC;
        case ecErrors.BadLinkAddres:
          return CommonResource.logIncorrectAddr;
        case ecErrors.BadProtocolConfig:
          return CommonResource.logConfErrInProtocol;
        case ecErrors.BadStartChar:
          return CommonResource.logNoBegChar;
        case ecErrors.BadStopChar:
          return CommonResource.logNoEndChar;
        case ecErrors.BufferTooShort:
          return CommonResource.logBufIsSmall;
        case ecErrors.NotSuported:
          return CommonResource.logOperationNotSupported;
        case ecErrors.PacketTooShort:
          return CommonResource.logPacketNotFull;
        case ecErrors.SizeOutOfRange:
          return CommonResource.logIncorrLength;
        case ecErrors.UnknownType:
          return CommonResource.logUnknownPacketType;
        case ecErrors.WriteError:
          return CommonResource.logErrorPacketWrite;
        case ecErrors.ReadError:
          return CommonResource.logErrorReadPacket;
        case ecErrors.RequestFinished:
          return CommonResource.logOprosFinished;
        case ecErrors.MakePackError:
          return CommonResource.logErrCreatePacket;
        case ecErrors.ProcessDataExcption:
          return CommonResource.logErrDataParse;
        case ecErrors.NoRequests:
          return CommonResource.logUSPDListEmpty;
        case ecErrors.SyncMaxError:
          return CommonResource.logTimeDiffMax;
        case ecErrors.Exception:
          return CommonResource.logExceptCode;
        case ecErrors.ConnectionTimeLimit:
          return CommonResource.logConnectionTimeLimit;
        case ecErrors.WrongCommonAsduAdress:
          return CommonResource.logWrongCommonAsduAdress;
        case ecErrors.FileOperationError:
          return CommonResource.logFileOperationError;
        case ecErrors.CreateConnectionFail_Busy:
          return CommonResource.logCreateConnectionFail_Busy;
        case ecErrors.CreateConnectionFail:
          return CommonResource.logCreateConnectionFail;
        default:
          return pe.ToString();
      }
    }

    /// <summary>
    /// Every tag is padded to ten characters so that messages line up in the file; an unlisted type
    /// gets ten spaces.
    /// </summary>
    private static string MsgTypeToString(MsgType msgType)
    {
      switch (msgType)
      {
        case MsgType.MSG:
          return "[INFO]    ";
        case MsgType.ERROR:
          return "[ERROR]   ";
        case MsgType.WARNING:
          return "[WARNING] ";
        case MsgType.DEBUG:
          return "[DEBUG]   ";
        case MsgType.TRACE:
          return "[TRACE]   ";
        default:
          return "          ";
      }
    }

    public override string ToString()
    {
      return CommonResource.logLogger;
    }

    /// <summary>
    /// The chained constructor ran with an empty suffix, so SelfName is rebuilt here once the
    /// suffix is set; AddPort false drops the prefix in window lines.
    /// </summary>
    public ecLogger(string selfNameSufix)
        : this(defDir, -1, string.Empty, MsgType.TRACE, IntPtr.Zero, null)
    {
      SelfNameSufix = selfNameSufix;
      InitSelfName();
      AddPort = false;
    }

    /// <summary>
    /// Default directory, every level up to TRACE, no window, no object prefix.
    /// </summary>
    public ecLogger()
        : this(defDir, -1, string.Empty, MsgType.TRACE, IntPtr.Zero, null)
    {
      AddPort = false;
    }

    public ecLogger(MsgType max, IntPtr win)
        : this(defDir, -1, string.Empty, max, win, null)
    {
      AddPort = false;
    }

    /// <summary>
    /// GetPortPath is set after the chain, so it only affects later GetLogName calls. With a
    /// non-empty fName it is never consulted.
    /// </summary>
    public ecLogger(GetPortPathDelegate getPortPathDelegate, string dir, string fName, MsgType max, IntPtr win, object obj)
      : this(dir, fName, max, win, obj)
    {
      GetPortPath = getPortPathDelegate;
    }

    /// <summary>
    /// Fixed-name logger: GetLogName returns fName as long as it is non-empty.
    /// </summary>
    public ecLogger(string dir, string fName, MsgType max, IntPtr win, object obj)
        : this(dir, max, win, obj)
    {
      Port = -1;
      FileName = fName;
    }

    /// <summary>
    /// Per-port logger: FileName is empty, so GetLogName builds the name from portName, PortSort
    /// and portId.
    /// </summary>
    public ecLogger(string dir, int portId, string portName, MsgType max, IntPtr win, object obj)
        : this(dir, max, win, obj)
    {
      FileName = string.Empty;
      Port = portId;
      PortName = portName;
    }

    public ecLogger(string dir, MsgType max, IntPtr win)
        : this(dir, max, win, null)
    {
    }

    /// <summary>
    /// Base of every constructor chain; sets AddPort and AddTime to true before the other
    /// constructors adjust them.
    /// </summary>
    public ecLogger(string dir, MsgType max, IntPtr win, object obj)
    {
      SelfNameSufix = string.Empty;
      PortName = string.Empty;
      Port = -1;
      AddPort = true;
      AddTime = true;

      MaxType = max;
      // An empty or dot-prefixed directory is taken relative to the application base, e.g. "./log"
      // becomes base/./log; GetLogPath later normalizes it with GetFullPath.
      if (dir == "" || dir[0] == '.')
        LogDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dir);
      else
        LogDir = dir;
      WinPtr = win;
      LoggerObject = obj;
      InitSelfName();
    }

    /// <summary>
    /// Takes the AppDomain friendly name up to its first dot, e.g. "ARM.exe" with suffix "_x" gives
    /// "ARM_x.log". On any exception it uses "Common" as the stem.
    /// </summary>
    private void InitSelfName()
    {
      try
      {
        SelfName = AppDomain.CurrentDomain.FriendlyName.Split(new char[] { '.' })[0] +
            SelfNameSufix + ".log";
      }
      catch (Exception)
      {
        SelfName = "Common" + SelfNameSufix + ".log";
      }
    }

    /// <summary>
    /// Keyed by Port; only filled when UsePortPathCache is set.
    /// </summary>
    Dictionary<int, string> PortPathCache = new Dictionary<int, string>();

    /// <summary>
    /// Serializes ToLog_Main so concurrent callers neither interleave writes to one file nor race
    /// on PortPathCache.
    /// </summary>
    object _lockObject = new object();

    /// <summary>
    /// Hex-dumps the bytes as dash-separated pairs, e.g. {0x01, 0xAB} appends "01-AB" to the
    /// header.
    /// </summary>
    public void ToLog(string header, byte[] msg, MsgType type, object obj)
    {
      ToLog(header + BitConverter.ToString(msg), type, obj);
    }

    public void ToLog(string header, byte[] msg, MsgType type)
    {
      ToLog(header + BitConverter.ToString(msg), type, LoggerObject);
    }

    /// <summary>
    /// Only the first len bytes are dumped.
    /// </summary>
    public void ToLog(string header, byte[] msg, Int32 len, MsgType type)
    {
      ToLog(header + BitConverter.ToString(msg, 0, len), type, LoggerObject);
    }

    public void ToLog(string header, byte[] msg, Int32 len, MsgType type, object obj)
    {
      ToLog(header + BitConverter.ToString(msg, 0, len), type, obj);
    }

    /// <summary>
    /// Формирует отметку в файле лога
    /// </summary>
    /// <param name="msg">текст сообщения</param>
    public void ToLog(string msg)
    {
      ToLog(msg, MsgType.MSG, LoggerObject);
    }

    /// <summary>
    /// Sent synchronously, so the caller waits for the window to handle it; without a window it
    /// does nothing.
    /// </summary>
    public void ReportProgress(int progress)
    {
      if (WinPtr != IntPtr.Zero)
        SendMessage(WinPtr, WM_ecLOGGER_Progress, (IntPtr)progress, IntPtr.Zero);
    }

    public void SetReportMaxProgress(int maxVal)
    {
      if (WinPtr != IntPtr.Zero)
        SendMessage(WinPtr, WM_ecLOGGER_MaxProgress, (IntPtr)maxVal, IntPtr.Zero);
    }

    public void ReportStepProgress()
    {
      if (WinPtr != IntPtr.Zero)
        SendMessage(WinPtr, WM_ecLOGGER_StepProgress, IntPtr.Zero, IntPtr.Zero);
    }


    /// <summary>
    /// Формирует отметку в файле лога
    /// </summary>
    /// <param name="msg">текст сообщения</param>
    /// <param name="progress">Прогресс, уведомление об окончании копирования</param>
    public void ToLog(string msg, int progress)
    {
      // The line is logged before the progress value is sent.
      ToLog(msg, MsgType.MSG, LoggerObject);
      ReportProgress(progress);
    }

    public void ToLog(string msg, MsgType type)
    {
      ToLog(msg, type, LoggerObject);
    }

    /// <summary>
    /// Сообщение об ошибке
    /// </summary>
    public void ToLog(string msg, Exception e)
    {
      // With a null exception the message still gains a trailing line break.
      ToLog(msg + "\r\n" + (e == null ? null : e.ToString()), MsgType.ERROR, LoggerObject);
    }

    public void ToLog(string msg, Exception e, MsgType type)
    {
      ToLog(msg + "\r\n" + (e == null ? null : e.ToString()), type, LoggerObject);
    }

    /// <summary>
    /// Unlike the overloads above, a null exception logs the message alone, with no line break.
    /// </summary>
    public void ToLog(string msg, Exception e, object o)
    {
      if (e == null)
        ToLog(msg, MsgType.ERROR, o);
      else
        ToLog(msg + "\r\n" + (e == null ? null : e.ToString()), MsgType.ERROR, o);
    }

    /// <summary>
    /// Falls back to the raw format string when string.Format throws, e.g. on unmatched braces or
    /// too few arguments.
    /// </summary>
    public void ToLog(bool addTm, string msg, params object[] args)
    {
      var message = msg;
      try
      {
        message = string.Format(msg, args);
      }
      catch
      {
      }
      ToLog(message, MsgType.MSG, LoggerObject);
    }

    /// <summary>
    /// These helpers skip the LoggerObject prefix, and any string.Format exception reaches the
    /// caller.
    /// </summary>
    public void ToLogDebug(string msg, params object[] args)
    {
      ToLog_Main(string.Format(msg, args), MsgType.DEBUG);
    }

    public void ToLogWarn(string msg, params object[] args)
    {
      ToLog_Main(string.Format(msg, args), MsgType.WARNING);
    }

    public void ToLogError(string msg, params object[] args)
    {
      ToLog_Main(string.Format(msg, args), MsgType.ERROR);
    }

    public void ToLogError(string msg, Exception e)
    {
      // A null exception adds an empty string after the line break.
      ToLog_Main(msg + Environment.NewLine + e?.ToString(), MsgType.ERROR);
    }

    /// <summary>
    /// Формирует отметку в файле лога
    /// </summary>
    /// <param name="msg">текст сообщения</param>
    /// <param name="error">код ошибки</param>
    public void ToLog(string msg, MsgType type, ecErrors error)
    {
      // Logs at the given level with the error text appended, without the LoggerObject prefix.
      ToLog_Main(msg + " - " + ecLogger.GetErrorMessage(error), type);
    }

    /// <summary>
    /// Формирует отметку в файле лога
    /// </summary>
    /// <param name="msg">текст сообщения</param>
    /// <param name="error">код ошибки</param>
    public void ToLog(string msg, ecErrors error, object obj)
    {
      ToLog(msg + " - " + ecLogger.GetErrorMessage(error), MsgType.ERROR, obj);
    }

    /// <summary>
    /// Формирует отметку в файле лога
    /// </summary>
    /// <param name="msg">текст сообщения</param>
    /// <param name="type">тип сообщения (типы сортируются по детальности записей)</param>
    public void ToLog(string msg, MsgType type, object obj)
    {
      // The end point of most overloads: a non-null obj contributes its ToString plus " : " in
      // front of the message.
      if (obj == null)
        ToLog_Main(msg, type);
      else
        ToLog_Main(obj.ToString() + " : " + msg, type);
    }

    private void ToLog_Main(string msg, MsgType type)
    {
      lock (_lockObject)
      {
        // Types are ordered by detail; a type with a larger value than MaxType is dropped before
        // any work is done.
        if (type > MaxType)
          return;

        // The progress marker is consumed here and never reaches the file or the log window.
        if (ThisProgressMessage(msg))
          return;

        // The prefixes are added inside out, giving "[time] [LEVEL] message" as in the class
        // summary.
        msg = MsgTypeToString(type) + msg;

        if (AddTime)
        {
          if (TimeWithMiSec)
            msg = "[" + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff") + "] " + msg;
          else
            msg = "[" + DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss") + "] " + msg;
        }

        // The day directory is computed on every call, so logging after midnight moves to a new
        // folder.
        var path = GetLogPath();
        // The name gets what is left of the budget, e.g. a 60-character directory leaves 259 - 61
        // = 198.
        var name = GetLogName(MAX_PATH_LENGTH - (path.Length + 1));

        var filepath = string.Format("{0}{1}{2}", path, Path.DirectorySeparatorChar, name);

        try
        {
          if (!Directory.Exists(path))
            Directory.CreateDirectory(path);

          // The created file is closed at once so the StreamWriter below can reopen it in append
          // mode.
          if (!File.Exists(filepath))
            File.Create(filepath).Close();

          // Code page 1251. The file is opened and closed for each line, so it stays closed
          // between calls.
          using (StreamWriter file = new StreamWriter(filepath, true, Encoding.GetEncoding(1251)))
          {
            file.Write(msg + "\r\n");
            file.Close();
          }

          var portstr = GetPortStr();

          if (WinPtr != IntPtr.Zero)
          {
            // A new BSTR is allocated for each line and passed in wParam, with the port in lParam.
            // The window line carries the port prefix, which the file never gets.
            PostMessage(WinPtr, WM_UPDATE_UI, Marshal.StringToBSTR(portstr + msg + "\r\n"), (IntPtr)Port);
          }

          // Pruning runs after every written line while LogsDeep has a value.
          if (LogsDeep.HasValue)
            CleanLogs(LogsDeep.Value);
        }
        catch
        {
        }
      }
    }

    /// <summary>
    /// Throttle state for the progress indicator; MinValue makes the first marker show at once.
    /// </summary>
    private DateTime _lastTimeProgressShow = DateTime.MinValue;
    private int _lastProgressChar = 0;
    /// <summary>
    /// ThisProgressMessage uses one entry of this table per shown tick, in order.
    /// </summary>
    static private byte[] _progressChars = new byte[] { 0x2F, 0x2D, 0x5C, 0x7C, 0x2F, 0x2D, 0x5C, 0x7C };

    /// <summary>
    /// Returns true only for the exact marker text. WinPtr is not checked here; with no window,
    /// SendMessage finds no control and returns zero.
    /// </summary>
    private bool ThisProgressMessage(string mes)
    {
      if (mes != ecLOGGER_PROGRESS_MESSAGE)
        return false;

      if ((DateTime.Now - _lastTimeProgressShow).TotalSeconds >= 1d)
      {
        // Post-increment then modulo walks indexes 0 to 7 and wraps, e.g. the ninth tick uses
        // index 0 again.
        var ch = ((char)_progressChars[_lastProgressChar++ % _progressChars.Length]).ToString();
        SendMessage(WinPtr, WM_ecLOGGER_Progress_char, Marshal.StringToBSTR(ch), (IntPtr)Port);
        _lastTimeProgressShow = DateTime.Now;
      }

      return true;
    }

    /// <summary>
    /// FileName takes precedence, then Port -1 gives the common-log text. Otherwise the port is
    /// padded to three digits, e.g. 7 gives "Port id_007  -&gt; ".
    /// </summary>
    string GetPortStr()
    {
      if (!AddPort)
        return string.Empty;

      if (!string.IsNullOrEmpty(FileName))
        return FileName + " -> ";

      if (Port == -1)
        return "Common log -> ";

      return "Port id_" + Port.ToString("000") + "  -> ";
    }

    /// <summary>
    /// Возвращает пути к файлам лога
    /// </summary>
    /// <returns></returns>
    public string[] GetLogsFullNames()
    {
      // Lists only today's directory, not earlier days.
      List<string> list = new List<string>();

      var path = GetLogPath();

      if (Directory.Exists(path))
        list.AddRange(Directory.GetFiles(path, "*.log"));

      return list.ToArray();
    }

    /// <summary>
    /// Возвращает путь к файлу лога
    /// </summary>
    /// <returns></returns>
    public string GetLogPath()
    {
      return GetLogPath(DateTime.Now);
    }

    public string GetLogPath(DateTime dt)
    {
      // One folder per day named yyyyMMdd, so the names sort in date order; GetFullPath resolves
      // any "." segments.
      return Path.GetFullPath(LogDir + Path.DirectorySeparatorChar + dt.ToString("yyyyMMdd"));
    }

    public string GetCommonLogName()
    {
      return SelfName;
    }
    /// <summary>
    /// Возвращает имя лога
    /// </summary>
    /// <returns></returns>
    public string GetLogName(int maxLen = 0)
    {
      if (!string.IsNullOrEmpty(FileName))
        return FileName;

      // 0 means no budget was given, so the whole MAX_PATH_LENGTH is used.
      if (maxLen == 0)
        maxLen = MAX_PATH_LENGTH;

      if (Port != -1)
      {
        if (UsePortPathCache && PortPathCache.ContainsKey(Port))
          return PortPathCache[Port];

        // With a delegate, the name body is the delegate's port path (separator "_") followed by
        // PortName.
        var path = GetPortPath == null ? PortName : GetPortPath(Port.ToString(), "_") + PortName;

        path = RemoveIllegalChars(path);

        // Reserves room for the fixed parts. The measured string has two spaces before "id" and
        // the real name has one space before the path and one before "id", so both lengths match.
        // E.g. PortSort 5 and Port 12 measure 14, leaving 184 of 198.
        maxLen -= ("#" + PortSort.ToString("000") + "  id" + Port.ToString() + ".log").Length;

        // Keeps the tail of an over-long path, dropping its beginning.
        if (path.Length > maxLen)
          path = path.Substring(path.Length - maxLen);

        var res = "#" + PortSort.ToString("000") + " " + path + " id" + Port.ToString() + ".log";

        // Add would throw on a duplicate key, but a cached port has already returned above.
        if (UsePortPathCache)
          PortPathCache.Add(Port, res);

        return res;
      }
      else
        return GetCommonLogName();
    }

    /// <summary>
    /// Forces GetLogName to rebuild the cached port names, e.g. after PortName or PortSort changes.
    /// </summary>
    public void CleanCache()
    {
      PortPathCache.Clear();
    }

    static string RemoveIllegalChars(string value)
    {
      // Both character sets are escaped and joined into one regex character class; every match is
      // deleted.
      string illegal = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
      Regex r = new Regex(string.Format("[{0}]", Regex.Escape(illegal)));

      return r.Replace(value, "");
    }

    public void CleanLogs(int deepDays)
    {
      // Computes the folder name for today minus deepDays, e.g. deepDays 30 gives the folder of 30
      // days ago.
      var deep = Path.GetFileName(GetLogPath(DateTime.Today.AddDays(-deepDays)));
      try
      {
        foreach (var path in Directory.GetDirectories(LogDir))
        {
          // Ordinal comparison of yyyyMMdd names removes every day before the cutoff; any other
          // folder whose name sorts lower is removed too. The first error stops the sweep
          // silently.
          if (string.CompareOrdinal(Path.GetFileName(path), deep) < 0)
            Directory.Delete(path, true);
        }
      }
      catch
      {
      }
    }

    internal void ToLogWrite(string msg, bool useDumb)
    {
      // Logs at MSG level with an "S-> " prefix only when useDumb is true.
      if (useDumb)
        ToLog("S-> " + msg);
    }
  }

  /// <summary>
  /// Класс объекта, основа для создания более конкретных под требования приложений.
  /// </summary>
  public abstract class ecObject
  {
    /// <summary>
    /// Переопределеяет функцию вывода на печать объекта
    /// </summary>
    abstract public override string ToString();

    /// <summary>
    /// Имя объекта, используется для логирования
    /// </summary>
    public string Name
    {
      get { return name; }
      set { name = value; }
    }
    
    private string name;
  }
}
