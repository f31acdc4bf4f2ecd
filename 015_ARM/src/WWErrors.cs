/*
 * Static logging front end that sends text to per-port ecLogger instances, writes event rows to
 * the database and posts port-state window messages to MainForm.Tmpp. The current thread's name
 * selects the port. Its fields are separated by the character with code 2 and hold session, port,
 * port name and sort number. Threads without such a name, and callers that ask for the common
 * logger, share the port -1 logger. Loggers are created lazily and cached by port under a lock, so
 * later calls from the same port reuse one instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ARM.Properties;

namespace ARM
{
	public sealed class WWErrors
	{
		public static IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam) { return ecLogger.SendMessage(hWnd, Msg, wParam, lParam); }

		public static int WM_USER = 2000;
		/// <summary>
		/// Custom message codes run from 2060 to 2063, one each for start, stop, error and wait.
		/// </summary>
		public static int WM_USER_STARTPORT = WM_USER + 60;
		public static int WM_USER_STOPPORT = WM_USER + 61;
		public static int WM_USER_ERRORPORT = WM_USER + 62;
		public static int WM_USER_WAITPORT = WM_USER + 63;

		/// <summary>
		/// Keyed by port only, so threads with different sessions on the same port share a logger.
		/// </summary>
		private static Dictionary<int, ecLogger> LoggersCache = new Dictionary<int, ecLogger>();
		private static string ld = Config.Instance.logDir;
		static WWErrors()
		{
			// A relative path such as ".\logs" becomes the executable's directory followed by
			// "\logs".
			if (ld.StartsWith("."))
				ld = Path.GetDirectoryName(Application.ExecutablePath) + ld.TrimStart('.');
		}

		public static ecLogger Logger
		{
			get
			{
				return GetLogger(false);
			}
		}

		/// <summary>
		/// Logs the message only when it is non-empty and returns the same exception so the caller
		/// can rethrow it.
		/// </summary>
		public static Exception CatchException(Exception exObj, string errorMessage, ecErrors errorType)
		{
			if (errorMessage != "")
			{
				ToConsole(errorMessage);
			}
			return exObj;
		}

		public static Exception CatchException(Exception exObj, bool isWrire, bool isForm, string logMsg)
		{
			if (logMsg != "")
			{
				ToConsole(logMsg);
			}
			return exObj;
		}

		public static void SendState(int state, int port, int error)
		{
			SendMessage(MainForm.Tmpp, state, (IntPtr)port, (IntPtr)error);
		}

		public static void SendState(int state, int port)
		{
			SendMessage(MainForm.Tmpp, state, (IntPtr)port, IntPtr.Zero);
		}


		public static void ToDbLog(string mes, int session, int port, MainVar.DbLogMessageType type, int value)
		{
			try
			{
				System.Data.IDbConnection con = DBToolKit.OpenConnection(DBToolKit.sqlConn);
				// Locking the connection object stops two threads from writing through one shared
				// connection at the same time.
				lock (con)
					MainVar.ToDbLog(con, type, value, mes, session, port);
				// After the row is written, start, end and error types are also posted to the main
				// window as port states, with the value as the message's lParam.
				if (type == MainVar.DbLogMessageType.StartRequestPort || type == MainVar.DbLogMessageType.StartRequestUsdp)
					SendState(WM_USER_STARTPORT, port, value);
				if (type == MainVar.DbLogMessageType.EndRequestPort || type == MainVar.DbLogMessageType.EndRequestUspd)
					SendState(WM_USER_STOPPORT, port, value);
				if (type == MainVar.DbLogMessageType.Error)
					SendState(WM_USER_ERRORPORT, port, value);
			}
			catch (Exception ex)
			{
				// Failures are printed to the console and not rethrown, so logging can never break
				// the caller.
				ToConsole("Ошибка ToDbLog " + ex.ToString());
			}
		}

		public static void ToConsole(string mes, int session, int port, MainVar.DbLogMessageType type, int value)
		{
			ToDbLog(mes, session, port, type, value);
			if (mes != "")
				ToConsole(mes);
		}

		public static void ToConsole(ArrayList mess, string name)
		{
			foreach (string message in mess)
			{
				ToConsole(CommonResource.cUSPD + " '" + name + "': " + message);
			}
		}

		public static void ToConsole(string message, bool areYouSure)
		{
			if (areYouSure)
			{
				ToConsole(message);
			}
		}

		public static void ToConsole(string message, Exception e, ecErrors type)
		{
			// NoMessageException skips both the database row and the full stack trace, but the
			// plain message is still printed.
			if ((!(e is NoMessageException)))
			{
				int session = -1;
				int port = -1;
				string portname = string.Empty;
				long sortNum = 0;

				GetPortAndSession(ref port, ref session, ref portname, ref sortNum);
				// Single quotes are doubled so the text is escaped as an SQL string literal, and
				// the exception message is added after " -> ".
				ToDbLog(message.Replace("'", "''") + " -> " + e.Message, session, port,
					MainVar.DbLogMessageType.Error, (int)type);
			}
			if (message.Length != 0)
			{
				ToConsole(message);
			}
			if ((Config.Instance.useMsq && (!(e is NoMessageException))))
			{
				ToConsole(e.ToString());
			}
		}

		private static bool GetPortAndSession(ref int port, ref int session, ref string portname, ref long sortNum)
		{
			try
			{
				// A thread with no name is treated as the common, port -1 context.
				if ((string.IsNullOrEmpty(Thread.CurrentThread.Name)))
				{
					return false;
				}
				// A name with fewer than two fields throws here, and the catch returns false. The
				// session may already have been set by then.
				int.TryParse(Thread.CurrentThread.Name.Split('\x02')[0], out session);
				int.TryParse(Thread.CurrentThread.Name.Split('\x02')[1], out port);
				// The port name and sort number are read only when the port parsed to a value
				// other than -1.
				if ((port != -1))
				{
					portname = Thread.CurrentThread.Name.Split((char)2)[2];
					long.TryParse(Thread.CurrentThread.Name.Split((char)2)[3], out sortNum);
				}

				return true;
			}
			catch { }

			return false;
		}

		public static void ToConsole(string message, Exception e)
		{
			ToConsole(message, e, ecErrors.NO_ERRORS);
		}

		public static void ToConsole(string message, Device device)
		{
			ToConsole(device.Capt + ": " + message);
		}

		public static void ToConsole(string message, params object[] args)
		{
			ToConsole(true, message, false, args);
		}

		public static void ToConsole(MsgType type, string message, params object[] args)
		{
			GetLogger(false).ToLog(String.Format(message, args), type);
		}

		public static void ToConsole(bool addMessageTime, string message, params object[] args)
		{
			ToConsole(addMessageTime, message, false, args);
		}

		public static void ToConsole(string message, bool usecommon, params object[] args)
		{
			ToConsole(true, message, usecommon, args);
		}

		public static void ToConsole(bool addMessageTime, string message, bool usecommon, params object[] args)
		{
			GetLogger(usecommon).ToLog(addMessageTime, message, args);
		}

		public static void Pause()
		{
			ToConsole(CommonResource.logPause);
		}

		public static void SetLoggerWindow(IntPtr ptr)
		{
			// The port -1 logger must already be in the cache, created through GetLogger(true) or
			// from an unnamed thread.
			LoggersCache.Values.Where(x => x.Port == -1).FirstOrDefault().WinPtr = ptr;
		}

		public static ecLogger GetLogger(bool usecommon)
		{
			int session = -1;
			int port = -1;
			string portname = string.Empty;
			long sortNum = 0;

			if (!usecommon)
			{
				GetPortAndSession(ref port, ref session, ref portname, ref sortNum);
			}

			lock (LoggersCache)
			{
				if (LoggersCache.ContainsKey(port))
					return LoggersCache[port];

				// The port name and sort number come from the thread that first asks for this
				// port, and later callers reuse them.
				ecLogger logger = new ecLogger(FuncClass.GetPortPath, ld, "", Config.Instance.LogLevel, MainForm.Tmpp, null) { AddPort = false, UsePortPathCache = true, Port = port, PortSort = sortNum, PortName = portname };

				LoggersCache[port] = logger;
				return logger;
			}
		}
	}
}
