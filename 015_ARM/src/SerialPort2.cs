/*
 * Serial transports for meter exchanges: SerialPort2 wraps a System.IO.Ports.SerialPort configured
 * from a t_ports row, and FilePort replays replies recorded in a log instead of using hardware. In
 * SerialPort2, Open may first queue the port with PoolController and poll until it is free. Close
 * takes it out of that queue again, so every Open needs a matching Close. All SerialPort2 reads go
 * through ReadByte, which polls the driver buffer against an absolute deadline; the Read overloads
 * differ only in how long they wait between bytes and when they stop. FilePort answers each read
 * with the next recorded reply, whatever timeout or length is asked.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace ARM
{
    /// <summary>
    /// RS-232 transport of a Port (t_ports.rsport, speed). A port number n is COMn on Windows and
    /// the device the EC_COM_PATTERN variable names elsewhere ({0} is n - 1, by default /dev/ttyS{0}).
    /// Ports that several points share wait in PoolController's queue of that COM port: rsport 1001
    /// or 1002 takes a free port of the modem pool MODEM_POOL1 or 2 (t_sysparam, "COMn" names).
    /// </summary>
    public class SerialPort2 : Port
    {
        /// <summary>A dropped carrier (CD low) ends a modem session (DeviceModem2).</summary>
        public static bool CdHoldingCheck = true;

        /// <summary>
        /// The underlying port; its PortName can still change through the Name setter while it is
        /// closed.
        /// </summary>
        public readonly SerialPort sp;

        public SerialPort2(IDataReader myRead) : base(myRead)
        {
            int n;
            string rs = myRead["rsport"].ToString();
            string portName = rs;
            // When rsport is not a number, n stays 0, so Number becomes 0 and the raw text is used
            // as the device name.
            if (int.TryParse(rs, out n))
                portName = Common.Rs232Connection.PortName(n);
            int speed = 9600;
            try
            {
                // int.TryParse sets speed to 0 on a non-numeric value, so the 9600 default above
                // does not survive it; the speed > 0 test in the constructor call restores 9600
                // for that case and for zero or negative speeds.
                int.TryParse(myRead["speed"].ToString(), out speed);
            }
            catch { }
            // Framing is always 8 data bits, no parity and one stop bit; only the speed comes from
            // the row.
            sp = new SerialPort(portName, speed > 0 ? speed : 9600, Parity.None, 8, StopBits.One);
            // Assigning Name runs the override below, which on a "COMn" name sets sp.PortName
            // again.
            Name = portName;
            Number = n;
            // The pool numbers are kept as PoolNumber; the real port that serves them is chosen
            // later, when PoolController assigns a "COMn" Name.
            if (rs == "1001" || rs == "1002")
                PoolNumber = n;
        }

        /// <summary>A port of a pool ("COMn", given by PoolController) opens that port's device.</summary>
        public override string Name
        {
            get { return base.Name; }
            set
            {
                base.Name = value;
                int n;
                // Only a COM prefix followed by a number remaps the device, and only while the
                // port is closed, since SerialPort refuses a new PortName on an open port; e.g.
                // "COM3" becomes Rs232Connection.PortName(3), while any other name only changes
                // the displayed Name.
                if (value != null && value.StartsWith("COM") && int.TryParse(value.Substring(3), out n) && !sp.IsOpen)
                    sp.PortName = Common.Rs232Connection.PortName(n);
            }
        }

        /// <summary>Milliseconds since the system started (a tick counter for read timeouts).</summary>
        public static long GetTickCount()
        {
            // Environment.TickCount turns negative after about 24.9 days of uptime; masking the
            // sign bit keeps the result non-negative, e.g. -5 becomes 2147483643.
            return Environment.TickCount & int.MaxValue;
        }

        public bool IsOpen
        {
            get { return sp.IsOpen; }
        }

        public override int BaudRate
        {
            get { return sp.BaudRate; }
            set { sp.BaudRate = value; }
        }

        public override int SetBoudRate(uint rate)
        {
            sp.BaudRate = (int)rate;
            return sp.BaudRate;
        }

        public override string ToString()
        {
            return "RS " + Name + " (" + sp.BaudRate + ")";
        }

        public override void Open()
        {
            // An already open port returns at once without queueing in the pool again.
            if (sp.IsOpen)
                return;
            // dtStart is taken before any pool wait, so the duration that Close computes includes
            // the time spent waiting for the port.
            dtStart = DateTime.Now;
            if (UsePool)
                PoolController.PoolPort(this);
            try
            {
                DateTime waitStart = DateTime.Now;
                // Polls once a second while the pool marks the port busy, reporting the waiting
                // state each time; after NetWaitOpenTime seconds it gives up with the same text as
                // the open log line.
                while (UsePool && PoolController.QueryPortBusy(this))
                {
                    WWErrors.SendState(WWErrors.WM_USER_WAITPORT, IdPorts);
                    if ((DateTime.Now - waitStart).TotalSeconds > Config.Instance.NetWaitOpenTime)
                        throw new Exception(Properties.CommonResource.logComportOpen.TrimEnd() + " " + this);
                    Thread.Sleep(1000);
                }
                WWErrors.ToConsole(Properties.CommonResource.logComportOpen.TrimEnd() + " " + this);
                // Timeouts are applied before Open; readTm and writeTm come from the base Port.
                sp.ReadTimeout = (int)readTm;
                sp.WriteTimeout = (int)writeTm;
                sp.Open();
                IsBusy = false;
            }
            catch (UnauthorizedAccessException)
            {
                // SerialPort.Open raises UnauthorizedAccessException when access is denied, as
                // when another process holds the device, so the port is marked busy before the
                // exception goes on.
                IsBusy = true;
                PoolController.RemovePortFromQuery(this);
                throw;
            }
            catch (Exception)
            {
                // Any failure, including the wait timeout above, removes the port from the pool
                // queue so later requests for the pool are not held behind it.
                PoolController.RemovePortFromQuery(this);
                throw;
            }
            // Opened and LastConnection are set only after a successful open.
            Opened = true;
            LastConnection = DateTime.Now;
        }

        public override void Close()
        {
            try
            {
                // Errors from closing are swallowed so that the pool queue entry is still released
                // and the duration is still recorded.
                if (sp.IsOpen)
                    sp.Close();
            }
            catch { }
            Opened = false;
            PoolController.RemovePortFromQuery(this);
            duration = DateTime.Now - dtStart;
            // A negative span, as after the system clock is set back, is recorded as zero.
            if (duration.Ticks < 0)
                duration = TimeSpan.Zero;
        }

        public override int Write(byte[] buffer, int offset, int len)
        {
            // The other overloads always send a whole array, so the requested slice is copied out
            // first; writeDelay is used as the half-duplex pause.
            byte[] b = new byte[len];
            Array.Copy(buffer, offset, b, 0, len);
            Write(UseDump, writeTm, writeDelay, b);
            return len;
        }

        public override void Write(uint timeOut, uint halfDuplex, params byte[] buffer)
        {
            Write(UseDump, timeOut, halfDuplex, buffer);
        }

        public override void Write(bool useDump, uint timeOut, uint halfDuplex, params byte[] buffer)
        {
            // halfDuplex milliseconds of quiet before sending and half as long after, e.g. 100
            // gives 100 ms before and 50 ms after.
            Thread.Sleep((int)halfDuplex);
            if (useDump)
                WWErrors.ToConsole("S-> " + BitConverter.ToString(buffer));
            // Each call sets the write timeout anew, overriding the one set by Open.
            sp.WriteTimeout = (int)timeOut;
            sp.Write(buffer, 0, buffer.Length);
            outTrafic += buffer.Length;
            ReadEcho(buffer.Length, useDump);
            Thread.Sleep((int)halfDuplex / 2);
        }

        /// <summary>One byte, or -1 when none came within the time.</summary>
        private int ReadByte(DateTime until)
        {
            // until is absolute, so callers that pass one deadline to many calls share a single
            // time budget for the whole read; the buffer is polled every 10 ms instead of blocking
            // on the SerialPort read timeout.
            while (DateTime.Now < until)
            {
                if (sp.BytesToRead > 0)
                {
                    // Every byte taken from the port counts in inTrafic, also those a caller later
                    // discards.
                    inTrafic++;
                    return sp.ReadByte();
                }
                Thread.Sleep(10);
            }
            return -1;
        }

        public override void Read(uint timeOut, byte[] buffer, int count)
        {
            Read(timeOut, buffer, count, UseDump);
        }

        public override void Read(uint timeOut, byte[] buffer, int count, bool useDump)
        {
            // One deadline covers the whole packet, not each byte.
            DateTime until = DateTime.Now.AddMilliseconds(timeOut);
            int recvLen = 0;
            while (recvLen < count)
            {
                int b = ReadByte(until);
                if (b < 0)
                    break;
                buffer[recvLen++] = (byte)b;
            }
            // Nothing at all raises a zero-byte error with the timeout appended; a partial packet
            // is dumped first and then raises the short-packet error, with the received bytes left
            // at the start of buffer.
            if (recvLen == 0)
                throw new Exception(Properties.CommonResource.cZeroBytesError + timeOut);
            if (useDump)
                WWErrors.ToConsole("R<- " + BitConverter.ToString(buffer, 0, recvLen));
            if (recvLen < count)
                throw new Exception(Properties.CommonResource.cShortPacketError);
        }

        public override byte[] Read(uint timeOut, byte firstByte, int length)
        {
            byte[] buf = new byte[length];
            Read(timeOut, buf, firstByte, length);
            return buf;
        }

        public override void Read(uint timeOut, byte[] buffer, byte firstByte, int count)
        {
            Read(timeOut, buffer, firstByte, count, UseDump);
        }

        /// <summary>Bytes before firstByte are skipped; then count bytes starting with it are read.</summary>
        public override void Read(uint timeOut, byte[] buffer, byte firstByte, int count, bool useDump)
        {
            DateTime until = DateTime.Now.AddMilliseconds(timeOut);
            int recvLen = 0;
            while (recvLen < count)
            {
                int b = ReadByte(until);
                if (b < 0)
                    break;
                if (recvLen == 0 && b != firstByte)
                    continue;
                buffer[recvLen++] = (byte)b;
            }
            // Only a read with no firstByte at all raises; fewer than count bytes after it end the
            // read without an exception, and the buffer past recvLen keeps its old content.
            if (recvLen == 0)
                throw new Exception(Properties.CommonResource.cReadTimeoutError + " timeOut=" + timeOut);
            if (useDump)
                WWErrors.ToConsole("R<- " + BitConverter.ToString(buffer, 0, recvLen));
        }

        /// <summary>What comes within the time: the first byte, then all that follows without a pause.</summary>
        public override byte[] Read(uint timeOut, bool useDump)
        {
            List<byte> rec = new List<byte>();
            // The first byte may take up to timeOut; after that a gap of more than 100 ms ends the
            // reply. No byte at all gives an empty array, not an exception.
            int b = ReadByte(DateTime.Now.AddMilliseconds(timeOut));
            while (b >= 0)
            {
                rec.Add((byte)b);
                b = ReadByte(DateTime.Now.AddMilliseconds(100));
            }
            if (useDump)
                WWErrors.ToConsole("R<- " + BitConverter.ToString(rec.ToArray()));
            return rec.ToArray();
        }

        public override int Read(byte[] data, int offset, int size)
        {
            return ReadOffset(readTm, data, offset, size);
        }

        public override int ReadOffset(uint timeOut, byte[] buffer, int offset, int count)
        {
            DateTime until = DateTime.Now.AddMilliseconds(timeOut);
            int n = 0;
            int b;
            // Like the reply read above but with a 50 ms gap between bytes; returns the count
            // stored at offset, 0 when nothing came, and never raises for a short read.
            while (n < count && (b = ReadByte(n == 0 ? until : DateTime.Now.AddMilliseconds(50))) >= 0)
                buffer[offset + n++] = (byte)b;
            if (UseDump && n > 0)
                WWErrors.ToConsole("R<- " + BitConverter.ToString(buffer, offset, n));
            return n;
        }

        public override string Read(uint timeOut)
        {
            return Read(UseDump, timeOut);
        }

        public override string Read(bool useDump, uint timeOut)
        {
            return Read(useDump, timeOut, false);
        }

        public override string Read(bool useDump, uint timeOut, bool allChars)
        {
            // The string overloads default to a 500 ms gap between characters and no terminating
            // byte (lastByte 0 disables that test).
            return Read(useDump, timeOut, allChars, 500);
        }

        public override string Read(bool useDump, uint timeOut, bool allChars, int charTimeOut)
        {
            return Read(useDump, timeOut, allChars, charTimeOut, 0);
        }

        /// <summary>
        /// A line: characters until LF with nothing more waiting, a zero byte, lastByte (kept), or a
        /// pause longer than charTimeOut after the first character. CR and LF are dropped unless allChars.
        /// </summary>
        public override string Read(bool useDump, uint timeOut, bool allChars, int charTimeOut, byte lastByte)
        {
            StringBuilder res = new StringBuilder();
            int len = 0;
            // Only the first character waits timeOut; each later one waits charTimeOut.
            int b = ReadByte(DateTime.Now.AddMilliseconds(timeOut));
            while (b >= 0)
            {
                len++;
                if (allChars || (b != '\r' && b != '\n'))
                    res.Append((char)b);
                // An LF ends the line only when the driver holds nothing more, so a reply of
                // several lines is read whole; a zero byte and lastByte are appended before the
                // loop stops. Example: "OK\r\n" gives "OK" without allChars and "OK\r\n" with it.
                if ((b == '\n' && sp.BytesToRead == 0) || b == 0 || (lastByte != 0 && b == lastByte))
                    break;
                b = ReadByte(DateTime.Now.AddMilliseconds(charTimeOut));
            }
            // A reply of only CR and LF without allChars also leaves res empty and raises the
            // zero-bytes error.
            if (res.Length == 0)
                throw new Exception(Properties.CommonResource.cZeroBytesError + timeOut);
            if (useDump)
                WWErrors.ToConsole("R<- " + res);
            return res.ToString();
        }
    }

    /// <summary>
    /// A port that plays back a session recorded in a log file (t_ports.ipadres is its path): each
    /// "R&lt;- " line is one reply, given whole by the next read (hex "0D-0A-..." dumps as bytes,
    /// other text as it stands); writes are only logged. An empty read means the record is over.
    /// </summary>
    public class FilePort : Port
    {
        /// <summary>
        /// Path of the recorded log, taken from the ipadres column.
        /// </summary>
        private readonly string path;
        /// <summary>
        /// Replies still to be played back; null until Open.
        /// </summary>
        private Queue<byte[]> replies;

        public FilePort(IDataReader myRead) : base(myRead)
        {
            path = myRead["ipadres"].ToString();
            Name = path;
        }

        public override string ToString()
        {
            return "File [" + path + "]";
        }

        public override void Open()
        {
            // Each Open reloads the file, so reopening starts the playback from the first reply.
            replies = new Queue<byte[]>();
            // The log is read in code page 1251, and text replies are encoded back with it.
            foreach (string line in File.ReadAllLines(path, Encoding.GetEncoding(1251)))
            {
                // Text before the marker, such as a time stamp, is ignored; lines without it, like
                // "S-> " writes, are skipped.
                int i = line.IndexOf("R<- ", StringComparison.Ordinal);
                if (i < 0)
                    continue;
                string text = line.Substring(i + 4);
                // Example: "0D-0A" becomes the two bytes 0D 0A, a lone "AB" the single byte AB,
                // and "OK" the two ASCII bytes of the text.
                replies.Enqueue(IsHexDump(text) ? Array.ConvertAll(text.Split('-'), h => Convert.ToByte(h, 16)) : Encoding.GetEncoding(1251).GetBytes(text));
            }
            dtStart = DateTime.Now;
            Opened = true;
        }

        private static bool IsHexDump(string text)
        {
            // Every dash-separated part must be exactly two hex digits; an empty text gives one
            // empty part and so is treated as text.
            string[] parts = text.Split('-');
            foreach (string p in parts)
                if (p.Length != 2 || !Uri.IsHexDigit(p[0]) || !Uri.IsHexDigit(p[1]))
                    return false;
            return true;
        }

        public override void Close()
        {
            Opened = false;
            duration = DateTime.Now - dtStart;
        }

        private byte[] Next()
        {
            // An exhausted or never loaded queue yields an empty array, which the readers below
            // treat as the end of the record.
            byte[] r = replies != null && replies.Count > 0 ? replies.Dequeue() : new byte[0];
            inTrafic += r.Length;
            if (UseDump)
                WWErrors.ToConsole("R<- " + BitConverter.ToString(r));
            return r;
        }

        public override int Write(byte[] buffer, int offset, int len)
        {
            Write(UseDump, writeTm, 0, buffer);
            return len;
        }

        public override void Write(uint timeOut, uint halfDuplex, params byte[] buffer)
        {
            Write(UseDump, timeOut, halfDuplex, buffer);
        }

        public override void Write(bool useDump, uint timeOut, uint halfDuplex, params byte[] buffer)
        {
            // No bytes go anywhere; a write only adds to outTrafic and is dumped when asked.
            outTrafic += buffer.Length;
            if (useDump)
                WWErrors.ToConsole("S-> " + BitConverter.ToString(buffer));
        }

        public override byte[] Read(uint timeOut, bool useDump)
        {
            return Next();
        }

        public override byte[] Read(uint timeOut, byte firstByte, int length)
        {
            byte[] buf = new byte[length];
            Read(timeOut, buf, firstByte, length);
            return buf;
        }

        public override void Read(uint timeOut, byte[] buffer, int count)
        {
            Read(timeOut, buffer, count, UseDump);
        }

        public override void Read(uint timeOut, byte[] buffer, int count, bool useDump)
        {
            // Timeouts are ignored and the next reply is used whatever its length. An empty one
            // raises the zero-bytes error; a shorter one fills only the start of buffer, a longer
            // one is cut to count and the rest of it is dropped.
            byte[] r = Next();
            if (r.Length == 0)
                throw new Exception(Properties.CommonResource.cZeroBytesError + timeOut);
            Array.Copy(r, buffer, Math.Min(count, r.Length));
        }

        public override void Read(uint timeOut, byte[] buffer, byte firstByte, int count)
        {
            // firstByte is not searched for; the reply is copied from its first byte.
            Read(timeOut, buffer, count, UseDump);
        }

        public override void Read(uint timeOut, byte[] buffer, byte firstByte, int count, bool useDump)
        {
            Read(timeOut, buffer, count, useDump);
        }

        public override int Read(byte[] data, int offset, int size)
        {
            return ReadOffset(readTm, data, offset, size);
        }

        public override int ReadOffset(uint timeOut, byte[] buffer, int offset, int count)
        {
            // Returns 0 once the record is over, like a serial read that timed out.
            byte[] r = Next();
            int n = Math.Min(count, r.Length);
            Array.Copy(r, 0, buffer, offset, n);
            return n;
        }

        public override string Read(uint timeOut)
        {
            // All string reads ignore their options and return the next reply as text, an empty
            // string at the end of the record.
            return Encoding.GetEncoding(1251).GetString(Next());
        }

        public override string Read(bool useDump, uint timeOut)
        {
            return Read(timeOut);
        }

        public override string Read(bool useDump, uint timeOut, bool allChars)
        {
            return Read(timeOut);
        }

        public override string Read(bool useDump, uint timeOut, bool allChars, int charTimeOut)
        {
            return Read(timeOut);
        }

        public override string Read(bool useDump, uint timeOut, bool allChars, int charTimeOut, byte lastByte)
        {
            return Read(timeOut);
        }
    }
}
