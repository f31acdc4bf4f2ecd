/*
 * Handles error and log output. CatchException and every ToConsole overload end in ToLogFile.
 * ToLogFile appends a timestamped line to a daily log file and sends the same text to the main
 * window through SendMessage. When it creates a log file, it may also purge old archive data. One
 * ToConsole overload also writes to the database log, and ExceptionToFile appends exception
 * details to a separate single file. Both file writers lock on the class type, so their writes
 * from different threads do not interleave.
 */
using System;
using System.Text;
using ARM.Properties;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;

namespace ARM
{
    public sealed class WWErrors
    {
        /// <summary>
        /// Message number sent to the main window with each log line; wParam carries a BSTR made
        /// from the text and lParam is zero.
        /// </summary>
        public static int WM_USER = 2001;

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, Int32 Msg, IntPtr wParam, IntPtr lParam);

        #region .CatchException
        /// <summary>
        /// Logs errorMessage for transport 0 and returns the same exception, so callers can throw
        /// it. exObj becomes the single format argument, so a {0} in errorMessage is replaced by
        /// the exception.
        /// </summary>
        public static Exception CatchException(int inLogLevel, Exception exObj, Boolean add, Boolean noadd, String errorMessage)
        {


            ToConsole(inLogLevel, 0, errorMessage, exObj);

            return (exObj);
        }
        #endregion .CatchException

        #region .ExceptionToFile
        public static void ExceptionToFile(Exception exObj, String userError)
        {
            lock (typeof(WWErrors))
            {
                FileInfo m_FileError;

                try
                {
                    m_FileError = new FileInfo(@".\ExceptionS.txt");
                }
                catch
                {
                    m_FileError = new FileInfo("ExceptionS.txt");
                }
                // Once the file passes 10,240,000 bytes it is deleted, so the next AppendText
                // starts a new file.
                if (m_FileError.Exists && m_FileError.Length > 10240000) { m_FileError.Delete(); }

                StreamWriter m_Writer = null;
                try
                {
                    // AppendText creates the file if it is missing. The finally block closes the
                    // writer even when a write throws, and that exception then leaves the method.
                    m_Writer = m_FileError.AppendText();

                    m_Writer.WriteLine(CommonResource.cErrBeginTime + DateTime.Now);
                    m_Writer.WriteLine(CommonResource.cErrUser + " " + userError);
                    m_Writer.WriteLine(CommonResource.cErrMetodName + " " + exObj.TargetSite.Name);
                    m_Writer.WriteLine("Source : " + exObj.Source);
                    m_Writer.WriteLine("Message : " + exObj.Message);
                    m_Writer.WriteLine("StackTrace : ");
                    m_Writer.WriteLine(exObj.StackTrace);
                    m_Writer.WriteLine(CommonResource.cErrEnd);
                    m_Writer.WriteLine();
                }
                finally
                {
                    if (m_Writer != null) { m_Writer.Close(); }
                }
            }
        }
        #endregion .ExceptionToFile


        /// <summary>
        /// Logs only when areYouSure is true, and passes no format arguments.
        /// </summary>
        public static void ToConsole(int inLogLevel, int inTransport, String message, Boolean areYouSure)
        {
            if (areYouSure)
              ToConsole(inLogLevel, inTransport,message, new object[] {});
        }

        public static void ToConsole(int inLogLevel, int inTransport, String message, params object[] args)
        {
            ToLogFile(inLogLevel, inTransport, true, message, args);
        }
        
        /// <summary>
        /// Also writes the formatted message to the database log as a data-transfer error or info
        /// entry for inSession. Single quotes are turned into double quotes before formatting. The
        /// database write does not depend on inLogLevel.
        /// </summary>
        public static void ToConsole(int inLogLevel, int inSession, int inTransport, Boolean isError, String message, params object[] args)
        {
            ToLogFile(inLogLevel, inTransport, true, message, args);

            MainVar.ToDbLog(MailServer.DB.dbManager.dm.DBCon, isError ? MainVar.DbLogMessageType.DATA_TRANSFER_ERROR : MainVar.DbLogMessageType.DATA_TRANSFER_INFO, ARM.Program.form.GlobalRequestID, string.Format(message.Replace('\'', '\"'), args), inSession, -1);
        }

        public static void ToLogFile(int inLogLevel, int inTransport, Boolean addMessageTime, String message, params object[] args)
        {
            // Messages whose level is above the configured logLevel are dropped; for example, with
            // logLevel 2 a level-3 call returns here.
            if (Config.Instance.logLevel < inLogLevel)            
                return;
            
            

            lock (typeof(WWErrors))
            {
                #region .var
                // A malformed format string, or too few args, makes Format throw. The raw text is
                // then kept, with the log-error resource text appended.
                try
                {
                    message = string.Format(message, args);
                }
                catch (Exception)
                {
                    message = message + " " + CommonResource.cErrLog;
                }

                String data;
                if (addMessageTime)
                {
                    data = "[" + DateTime.Now.ToString("G") + "] " + message + "\r\n";
                }
                else
                {
                    data = message;
                }


                // The path is logDir, a separator, the date as yyyyMMdd, then ".log". When
                // MultiLog is on and inTransport is non-zero, "_" and the transport number go
                // before ".log", as in yyyyMMdd_5.log.
                String filename = String.Format(Config.Instance.logDir + "{0}" + DateTime.Now.ToString("yyyyMMdd") + ((inTransport == 0 || !Config.Instance.MultiLog) ? "" : "_" + inTransport) + ".log", Path.DirectorySeparatorChar);

                String data_new = "";
                #endregion .var

                try
                {
                    if (!Directory.Exists(Config.Instance.logDir)) Directory.CreateDirectory(Config.Instance.logDir);
                    // For a new file, this block prepares a new-log header line and runs the
                    // archive purge if DataStorageDays is positive. It sends the header to the
                    // window ahead of the message.
                    if (!File.Exists(filename))
                    {
                        FileStream fsNew = File.Create(filename);
                        data_new = "[" + DateTime.Now.ToString("G") + "] " + CommonResource.cNewLog + "\r\n";

                        fsNew.Close();

                        //DELETE OLD ARCHIVE INFO!
                        if (Config.Instance.DataStorageDays > 0)
                        {
                            // For example, DataStorageDays 30 purges archive data older than
                            // thirty days before now.
                            DateTime deleteBefore = DateTime.Now.AddDays(-Config.Instance.DataStorageDays);
                            Program.dbManager.CheckNPurgeArchive(false, deleteBefore, false);
                        }

                        SendMessage(ARM.Program.GUIMainWnd, WM_USER, Marshal.StringToBSTR(data_new), IntPtr.Zero);
                    }
                    SendMessage(ARM.Program.GUIMainWnd, WM_USER, Marshal.StringToBSTR(data), IntPtr.Zero);

                    // Appends in code page 1251, writing the header first when the file is new and
                    // then the message.
                    using (StreamWriter sw = new StreamWriter(filename, true, Encoding.GetEncoding(1251)))
                    {
                        if (data_new != String.Empty) sw.Write(data_new);
                        sw.Write(data);
                        sw.Close();
                    }

                    // Pumps pending window messages so the UI keeps updating during logging.
                    Application.DoEvents();
                }
                catch
                {
                    // Every failure in the block is swallowed. The user is told the log file
                    // cannot be reached only outside service mode.
                    if (!MainVar.isService)
                        MessageBox.Show(CommonResource.cLogFileNotAccess, CommonResource.cError);
                }
            }
        }
    }
}
