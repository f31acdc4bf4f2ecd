using System;
using System.IO;
using System.Text;
using System.Threading;
using ARM;

namespace Common
{
    /// <summary>
    /// Base of the byte links (RS-232, modem, TCP): the timeouts, the retry on open and the logging
    /// that every link shares. Times are in milliseconds.
    /// </summary>
    public abstract class Connection : ISimpleConnection
    {
        /// <summary>true: this side dials or connects out; false: it waits for the other side.</summary>
        protected bool active;
        int openTries;

        public int Wtm { get; set; } = 1000;
        public int Rtm { get; set; } = 1000;
        /// <summary>How long ReadAvailable waits for the first byte.</summary>
        public int Htm { get; set; } = 100;
        public int ReadDelay { get; set; }
        public int WriteDelay { get; set; }
        public int ReOpenTm { get; set; } = 5000;
        /// <summary>How long a passive link waits for its peer; -1 waits without limit.</summary>
        public int TTL { get; set; } = -1;
        public int ConnectTryMax { get; set; } = 1;
        public string Name { get; set; }
        public ecLogger Logger { get; set; }
        public bool CloseWhenReopen { get; set; } = true;
        public Exception LastException { get; set; }
        public virtual int BaudRate { get; set; }
        public virtual int State { get { return 0; } }

        public bool Active
        {
            get { return active; }
            set { active = value; }
        }

        public abstract ecErrors Open();
        public abstract ecErrors Close();
        public abstract int Write(byte[] data, int offset, int size);
        /// <summary>Reads up to size bytes, waiting at most Rtm for them; returns how many came.</summary>
        public abstract int Read(byte[] data, int offset, int size);
        /// <summary>Reads what has come, waiting at most Htm for the first byte.</summary>
        public abstract int ReadAvailable(byte[] data, int offset, int size);
        public abstract int CheckAvailable();

        public virtual Stream GetStream()
        {
            return null;
        }

        /// <summary>
        /// Called with the result of an open: on an error the link is opened again after ReOpenTm,
        /// until ConnectTryMax tries in all have failed.
        /// </summary>
        public virtual ecErrors Reopen(ecErrors error)
        {
            if (error == ecErrors.NO_ERRORS || ++openTries >= ConnectTryMax)
            {
                openTries = 0;
                return error;
            }
            Log(ecLogger.GetErrorMessage(error) + ", " + openTries + "/" + ConnectTryMax, MsgType.WARNING);
            if (CloseWhenReopen)
                Close();
            Thread.Sleep(ReOpenTm);
            return Open();
        }

        public void Write(char[] buf, int offset, int size)
        {
            byte[] data = Encoding.GetEncoding(1251).GetBytes(buf, offset, size);
            Write(data, 0, data.Length);
        }

        public void Write(string text)
        {
            Write(text.ToCharArray(), 0, text.Length);
            Log(text, MsgType.TRACE, 0);
        }

        public void WriteLine(string line)
        {
            Write(line + "\r\n");
        }

        /// <summary>Reads up to a line feed or until Rtm passes with no byte; null when nothing came.</summary>
        public string ReadLine_Null()
        {
            StringBuilder sb = new StringBuilder();
            byte[] b = new byte[1];
            while (Read(b, 0, 1) == 1)
            {
                sb.Append((char)b[0]);
                if (b[0] == '\n')
                    break;
            }
            if (sb.Length == 0)
                return null;
            Log(sb.ToString(), MsgType.TRACE, 1);
            return sb.ToString();
        }

        public string ReadLine()
        {
            return ReadLine_Null() ?? "";
        }

        public string ReadLine_trimRN()
        {
            return ReadLine().Trim('\r', '\n');
        }

        public void Log(string message, MsgType type, int direction = 0)
        {
            if (Logger != null)
                Logger.ToLog((direction == 0 ? "<< " : ">> ") + message, type, this);
        }

        public void Log(byte[] message, MsgType type, int direction)
        {
            Log(BitConverter.ToString(message), type, direction);
        }
    }
}
