/*
 * Small helpers used by the drivers: the DLMS HDLC frame check sequence, single-block DES over bit
 * arrays, transliteration of Cyrillic for SMS, a list shuffle, a minimal HTTP callback listener,
 * and SpecLog, which follows a log file and copies its new lines into d_speclog. DlmsUtils builds
 * every check on Fcs, so appending and verifying always agree on byte order. HttpServer and
 * SpecLog each own a background thread or timer that runs between their Start and Stop calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace ARM
{
    /// <summary>The frame check sequence of DLMS HDLC frames (CRC-16/X.25, low byte first).</summary>
    public static class DlmsUtils
    {
        public static ushort Fcs(byte[] buf, int start, int len)
        {
            // Reflected CRC: each byte is XORed into the low end, then eight shifts right apply
            // the reversed polynomial 0x8408 whenever a 1 falls out; the register is complemented
            // at the end.
            ushort fcs = 0xFFFF;
            for (int i = start; i < start + len; i++)
            {
                fcs ^= buf[i];
                for (int b = 0; b < 8; b++)
                    fcs = (fcs & 1) != 0 ? (ushort)((fcs >> 1) ^ 0x8408) : (ushort)(fcs >> 1);
            }
            return (ushort)~fcs;
        }

        /// <summary>The buffer with its check sequence appended.</summary>
        public static byte[] DLMSCrcBuf(byte[] buf)
        {
            byte[] res = new byte[buf.Length + 2];
            Array.Copy(buf, res, buf.Length);
            ushort fcs = Fcs(buf, 0, buf.Length);
            // Low byte first: an FCS of 0x1234 is stored as 0x34 then 0x12.
            res[buf.Length] = (byte)fcs;
            res[buf.Length + 1] = (byte)(fcs >> 8);
            return res;
        }

        /// <summary>Writes the check sequence of buf[start..start+len) into the two bytes after it.</summary>
        public static void DLMSCrcBuf(ref byte[] buf, int start, int len)
        {
            ushort fcs = Fcs(buf, start, len);
            // buf must have two free bytes after the checked range; nothing is resized here.
            buf[start + len] = (byte)fcs;
            buf[start + len + 1] = (byte)(fcs >> 8);
        }

        /// <summary>Checks the last two bytes of a frame (its 0x7E flags, if any, left aside).</summary>
        public static bool CheckCrc(byte[] frame)
        {
            if (frame == null)
                return false;
            // For 7E a b lo hi 7E, start is 1, end is 5 and len is 2, so Fcs covers a b and lo hi
            // are compared; a frame too short to hold data and two check bytes fails.
            int start = frame.Length > 0 && frame[0] == 0x7E ? 1 : 0;
            int end = frame.Length > start && frame[frame.Length - 1] == 0x7E ? frame.Length - 1 : frame.Length;
            int len = end - start - 2;
            if (len <= 0)
                return false;
            ushort fcs = Fcs(frame, start, len);
            return frame[start + len] == (byte)fcs && frame[start + len + 1] == (byte)(fcs >> 8);
        }
    }

    /// <summary>
    /// DES of one 8-byte block held as 64 bits (one byte 0/1 each, high bit first), as the meter
    /// password exchanges use it: mode 1 encrypts, 0 decrypts, in place.
    /// </summary>
    public static class CryptDES
    {
        public static byte[] ToBinaryArray(byte[] data)
        {
            // Eight entries per byte, high bit first: 0xA0 becomes 1 0 1 0 0 0 0 0.
            byte[] bits = new byte[data.Length * 8];
            for (int i = 0; i < bits.Length; i++)
                bits[i] = (byte)((data[i / 8] >> (7 - i % 8)) & 1);
            return bits;
        }

        public static byte[] BinaryToArray(byte[] bits)
        {
            byte[] data = new byte[bits.Length / 8];
            for (int i = 0; i < bits.Length; i++)
                if (bits[i] != 0)
                    data[i / 8] |= (byte)(1 << (7 - i % 8));
            return data;
        }

        public static void des(byte[] keyBits, byte[] dataBits, int mode)
        {
            using (DES des = DES.Create())
            {
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.None;
                byte[] key = BinaryToArray(keyBits);
                // ECB with no padding over exactly one 8-byte block; the zero IV plays no part in
                // ECB. Any mode other than 1 decrypts.
                ICryptoTransform t = mode == 1 ? des.CreateEncryptor(key, new byte[8]) : des.CreateDecryptor(key, new byte[8]);
                byte[] res = t.TransformFinalBlock(BinaryToArray(dataBits), 0, 8);
                // The result overwrites the first 64 entries of dataBits, so the caller's array
                // holds the output.
                Array.Copy(ToBinaryArray(res), dataBits, 64);
            }
        }
    }

    /// <summary>Latin letters for Cyrillic text (SMS in 7-bit).</summary>
    public static class Translit
    {
        private static readonly string[] latin = { "a", "b", "v", "g", "d", "e", "zh", "z", "i", "y", "k", "l", "m", "n", "o", "p", "r", "s", "t", "u", "f", "kh", "ts", "ch", "sh", "shch", "", "y", "", "e", "yu", "ya" };

        public static string ToTranslit(string text)
        {
            if (text == null)
                return null;
            StringBuilder sb = new StringBuilder();
            foreach (char c in text)
            {
                char l = char.ToLower(c);
                string s;
                // The table is indexed by the offset from 'а', so 'ж' at offset 6 gives "zh"; the
                // letters outside that range are handled one by one below.
                if (l >= 'а' && l <= 'я')
                    s = latin[l - 'а'];
                else if (l == 'ё') s = "e";
                else if (l == 'є') s = "ye";
                else if (l == 'і') s = "i";
                else if (l == 'ї') s = "yi";
                else if (l == 'ґ') s = "g";
                else
                {
                    sb.Append(c);
                    continue;
                }
                // Capitals keep a capital first letter, so 'Ж' becomes "Zh"; empty mappings are
                // checked for length first so s[0] is never read on them.
                sb.Append(c != l && s.Length > 0 ? char.ToUpper(s[0]) + s.Substring(1) : s);
            }
            return sb.ToString();
        }
    }

    /// <summary>The extensions of the Requester's drivers beside ClassExtentions (005).</summary>
    public static class RequesterExtentions
    {
        private static readonly Random random = new Random();

        /// <summary>Shuffles the list in place.</summary>
        public static void Randomize<T>(this List<T> list)
        {
            // A single shared Random is not thread-safe, so every shuffle locks it. Fisher–Yates:
            // position i swaps with a random index from 0 to i, giving each order the same chance.
            lock (random)
                for (int i = list.Count - 1; i > 0; i--)
                {
                    int j = random.Next(i + 1);
                    T t = list[i];
                    list[i] = list[j];
                    list[j] = t;
                }
        }
    }

    /// <summary>
    /// A small HTTP listener for the callbacks of a head-end system: each request is handed to
    /// ProcessRequest on a worker thread named after the owner's thread (its log goes to that port).
    /// </summary>
    public class HttpServer
    {
        private readonly int workers;
        private readonly string threadName;
        private HttpListener listener;
        private Thread thread;

        public event Action<HttpListenerContext> ProcessRequest;

        public HttpServer(int workers, bool useHttps, int timeout, string threadName)
        {
            // At least one worker is stored even when 0 or less is passed.
            this.workers = Math.Max(1, workers);
            this.threadName = threadName;
        }

        public void Start(int port)
        {
            listener = new HttpListener();
            // The + prefix accepts requests to any host name on that port.
            listener.Prefixes.Add(string.Format("http://+:{0}/", port));
            listener.Start();
            thread = new Thread(Listen) { IsBackground = true, Name = threadName };
            thread.Start();
        }

        private void Listen()
        {
            while (listener != null && listener.IsListening)
            {
                try
                {
                    // Blocks until a request arrives; Stop closes the listener, which makes this
                    // call throw and lets the loop end.
                    HttpListenerContext context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(o =>
                    {
                        // Pool threads are reused and a thread name can be set only once, so it is
                        // set only when none is there yet.
                        Thread.CurrentThread.Name = Thread.CurrentThread.Name ?? threadName;
                        ProcessRequest?.Invoke(context);
                    });
                }
                catch (Exception)
                {
                    // Exceptions while listening are skipped; only a closed or cleared listener
                    // ends the thread.
                    if (listener == null || !listener.IsListening)
                        return;
                }
            }
        }

        public void Stop()
        {
            HttpListener l = listener;
            // Cleared before Close, so that Listen finds it null when the blocked GetContext
            // throws.
            listener = null;
            if (l != null)
                l.Close();
        }
    }
}

namespace Common
{
    /// <summary>
    /// Copies the lines a session adds to its log file into the database (d_speclog), so that the
    /// program that started a remote task can follow it.
    /// </summary>
    public class SpecLog
    {
        private readonly TaskType taskType;
        private readonly int session;
        private readonly string filePath;
        private readonly ARM.DM dm;
        /// <summary>
        /// Byte offset of the first byte not yet copied; it always sits just after a newline or at
        /// the start position.
        /// </summary>
        private long position;
        private Timer timer;

        public SpecLog(TaskType taskType, int session, string filePath, ARM.DM dm)
        {
            this.taskType = taskType;
            this.session = session;
            this.filePath = filePath;
            this.dm = dm;
        }

        public bool StartWatching(out string exception)
        {
            exception = null;
            try
            {
                // Starting at the current length copies only lines written after watching begins;
                // the first tick comes after one second, then once a second.
                position = File.Exists(filePath) ? new FileInfo(filePath).Length : 0;
                timer = new Timer(o => Copy(), null, 1000, 1000);
                return true;
            }
            catch (Exception ex)
            {
                exception = ex.Message;
                return false;
            }
        }

        public void StopWatching()
        {
            if (timer != null)
                timer.Dispose();
            timer = null;
            // A last copy after the timer is gone picks up lines written since the final tick.
            Copy();
        }

        private void Copy()
        {
            // The lock keeps a timer tick and the final copy in StopWatching from reading the same
            // bytes twice.
            lock (this)
            {
                if (dm == null || !File.Exists(filePath))
                    return;
                try
                {
                    string text;
                    // FileShare.ReadWrite lets the file be opened while its writer still holds it
                    // open.
                    using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        if (fs.Length <= position)
                            return;
                        fs.Seek(position, SeekOrigin.Begin);
                        byte[] buf = new byte[fs.Length - position];
                        int n = fs.Read(buf, 0, buf.Length);
                        // Only complete lines are taken: with 30 new bytes and the last newline at
                        // index 19, position moves on by 20 and the other 10 bytes wait for a
                        // later tick.
                        int last = Array.LastIndexOf(buf, (byte)'\n', n - 1);
                        if (last < 0)
                            return;
                        position += last + 1;
                        text = Encoding.GetEncoding(1251).GetString(buf, 0, last + 1);
                    }
                    // Both line ends are split on and empty entries dropped, so blank lines are
                    // never stored.
                    foreach (string line in text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        IDbCommand cmd = dm.DBCon.CreateCommand();
                        // The message text goes in as a parameter; one row is inserted for each
                        // line.
                        cmd.CommandText = "insert into d_speclog (tasktype, idsession, dt, mes) values (" + (int)taskType + ", " + session + ", " + ARM.MainVar.SqlNow() + ", @mes)";
                        IDbDataParameter p = cmd.CreateParameter();
                        p.ParameterName = "@mes";
                        p.Value = line;
                        cmd.Parameters.Add(p);
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
