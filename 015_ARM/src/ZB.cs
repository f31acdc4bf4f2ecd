/*
 * Reads an electricity meter over a serial line using a character protocol. The protocol has a
 * sign-on string, framed SOH/STX/ETX commands closed by an XOR block check, and replies made of
 * name(value) lines. HandShakeRemoute opens a session and sets the shared handshake flag, and
 * SendCloseSession clears it, so each reader opens a new session before talking to the meter
 * again. In the default mode GetTime keeps the whole readout in ArcBuf, and
 * GetInstantaneousReadings and GetArhiveData parse that buffer instead of asking the meter again.
 * Every parsed value becomes an AddToData statement in queryResult, which ExecSqls runs. ZBVers 1
 * changes the sign-on texts, adds a P1/P2 password step, drops the high-bit conversion and reads
 * other registers.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Threading;
using System.Globalization;

namespace ARM
{
    /// <summary>
    /// Fills in the MeterDevice hooks (HandShake, GetTime, SetTime, Close and the Load* readers)
    /// for one meter described by the database row given to the constructor.
    /// </summary>
    public class ZB : MeterDevice
    {
        private int ZBVers = 0; // 0 - общий, 1 - интеп
        private const bool useZBCom = false;
        /// <summary>
        /// Port read only by ReadStrZB and ReadDataZB, which set its ReadTimeout before the first
        /// byte and again before the rest.
        /// </summary>
        private System.IO.Ports.SerialPort comPortZB;

        /// <summary>
        /// When true, Convert7to8 sets the high bit of every outgoing byte from a table lookup, and
        /// incoming bytes and strings are masked back to 7 bits. The constructor clears it for
        /// ZBVers 1.
        /// </summary>
        private bool use8N1 = true; // передавать ли в нечетном режиме

        /// <summary>
        /// Control characters used for request frames and for the one-character ACK and NAK replies
        /// that SendCommand tests.
        /// </summary>
        const char SOH = (char)0x01;
        const char STX = (char)0x02;
        const char ETX = (char)0x03;
        const char EOT = (char)0x04;
        const char ACK = (char)0x06;
        const char NAK = (char)0x15;
        const char CR = (char)0x0d;
        const char LF = (char)0x0a;

        /// <summary>
        /// Copy of the last full readout. GetTime fills it in the default mode, and GetArhiveData
        /// requests its own copy for ZBVers 1. Null means nothing has been captured yet, and both
        /// readers test for that.
        /// </summary>
        char[] ArcBuf = null;
        DateTime dt_empty = new DateTime(1996, 1, 1, 0, 0, 0, 0);
        /// <summary>
        /// Password that CreateP2 combines with the meter's key during the ZBVers 1 handshake.
        /// </summary>
        string syspassw = "";
        /// <summary>
        /// True when the port was at 300 baud on the first handshake. SendCommand then raises the
        /// speed after the two ACK commands, and later handshakes return to 300.
        /// </summary>
        bool start300 = true;
        /// <summary>
        /// Cleared by the first HandShakeRemoute, which is the only call that samples the starting
        /// baud rate.
        /// </summary>
        bool first = true;
        /// <summary>
        /// Makes the first handshake skip SchetRequesterThread.CheckPikParams, which runs on every
        /// later one.
        /// </summary>
        bool firsPik = true;
        public ZB(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            // An empty passw column gets eight zeros, the same shape GetPW pads to.
            if (myRead["passw"].ToString() == "")
                password = "00000000";
            string syspass = myRead["syspassw"].ToString();
            if (syspass == "")
                syspassw = "1234567";
            else
                syspassw = syspass;
            // Without a call number, the meter number is used as the address in the sign-on
            // string.
            if (myRead["callnum"].ToString() == "")
                nCall = nMeter;
            // MeterSerial is checked against register 0 of the ZBVers 1 readout in GetArhiveData.
            // If Nmeter is not an unsigned number, TryParse leaves it at 0.
            ulong.TryParse(Nmeter, out MeterSerial);
            // ZB_INTEP set to 1 selects ZBVers 1. In that mode bytes go out and come in without
            // the high-bit conversion.
            if (MeterParam.ContainsKey("ZB_INTEP") && MeterParam["ZB_INTEP"].ToString() == "1")
            {
                ZBVers = 1;
                use8N1 = false;
            }

            // A FilePort is read through the whole-block paths in ReadStr and ReadData, and its
            // own dumping is turned off.
            if (comPort is FilePort)
                comPort.UseDump = false;
        }

        /// <summary>
        /// Clears bit 7 of every element in place, over the whole array and not just the filled
        /// part. ReadData and ReadDataZB call it only when use8N1 is set.
        /// </summary>
        private static void ConvertChar8to7(ref char[] buf)
        {
            for (int i = 0; i < buf.Length; i++)
                buf[i] = (char)((byte)buf[i] & 0x7F);
        }

        /// <summary>
        /// Builds a log view of the first len characters. Codes up to decimal 20, except CR and LF,
        /// are written as &lt;XX&gt; hex, so 0x02 then A logs as &lt;02&gt;A. A CR directly
        /// followed by another CR skips both, so CR CR LF logs as LF.
        /// </summary>
        private static string ReplaceNotReadChar(char[] buf, int len)
        {
            StringBuilder sb = new StringBuilder(len);
            for (int i = 0; i < len; i++)
            {
                if (buf[i] <= 20 && buf[i] != LF && buf[i] != CR)
                    sb.AppendFormat("<{0:X2}>", (int)buf[i]);
                else if (buf[i] == CR && i < len - 1 && buf[i + 1] == CR)
                    i++;
                else
                    sb.Append(buf[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reads one reply line byte by byte. The first byte may take up to tim and each later byte
        /// up to tim / 5; with tim = 1000 the gap allowed is 200. Reading stops after LF or at
        /// maxlen characters. A timeout or any other read failure ends the loop and returns what
        /// arrived, so an empty string means no answer.
        /// </summary>
        private string ReadStr(uint tim, int maxlen)
        {
            // A FilePort returns its stored text in one call, with no length limit and no line
            // splitting.
            if (comPort is FilePort)
                return comPort.Read(tim);
            string ret = "";
            byte[] bt = new byte[1];
            try
            {
                comPort.Read(tim, bt, 1, false); //начальный таймаут на получение первого символа
                ret += ((char)bt[0]).ToString();
                while (bt[0] != LF) //если разделитель CR LF читаем до получения LF
                {
                    comPort.Read(tim / 5, bt, 1, false); //таймаут между символами
                    ret += ((char)bt[0]).ToString();
                    if (ret.Length >= maxlen)
                        break; // очень длинная строка - выходим
                }
            }
            catch { }
            return ret;
        }
        /// <summary>
        /// The same line reader as ReadStr, but on comPortZB. It switches ReadTimeout from tim for
        /// the first byte to tim / 5 for the rest and swallows the timeout exception that ends
        /// reading.
        /// </summary>
        private string ReadStrZB(uint tim, int maxlen)
        {
            string ret = "";
            comPortZB.ReadTimeout = (int)tim; //таймаут t0
            try
            {
                byte bt = (byte)comPortZB.ReadByte();
                ret += ((char)bt).ToString();
                comPortZB.ReadTimeout = (int)(tim / 5); //таймаут между ответами t1
                while (bt != LF) //если разделитель CR LF читаем до получения LF
                {
                    bt = (byte)comPortZB.ReadByte();
                    ret += ((char)bt).ToString();
                    if (ret.Length >= maxlen)
                        break; // очень длинная строка - выходим
                }
            }
            catch { }
            return ret;
        }

        /// <summary>
        /// Reads one reply block into buffer and returns its length. Bytes are taken until a 0x00
        /// or ETX, and after ETX one more byte, the block check, is read. The first byte waits up
        /// to tim and each later one up to tim / 2. A failure stops reading and keeps what was
        /// read, so 0 means no reply. A caller's buffer is reused as is, so its size caps the
        /// block; a null buffer gets 64000 characters.
        /// </summary>
        private int ReadData(uint tim, ref char[] buffer)
        {
            if (comPort is FilePort)
            {
                // For a FilePort the stored block replaces the caller's array whole. There is no
                // end-of-block scan and no 7-bit masking here.
                byte[] bt = comPort.Read(tim, false);
                buffer = new char[bt.Length];
                for (int i = 0; i < bt.Length; i++)
                    buffer[i] = (char)bt[i];
                return bt.Length;
            }
            if (buffer == null)
                buffer = new char[64000];
            int bufLen = 0;
            byte[] buf = new byte[1];
            try
            {
                comPort.Read(tim, buf, 1, false); //начальный таймаут на получение первого символа
                buffer[0] = (char)buf[0];
                bufLen++;
                while (buf[0] != 0x00 && buf[0] != ETX) //если разделитель идёт конец блока 
                {
                    comPort.Read(tim / 2, buf, 1, false); //таймаут между символами
                    buffer[bufLen] = (char)buf[0];
                    bufLen++;
                    // One slot stays free so the check byte after ETX still fits.
                    if (bufLen >= buffer.Length - 1)
                        break; // очень длинная строка - выходим
                }
                if (buf[0] == ETX && bufLen < buffer.Length - 1)
                {
                    comPort.Read(tim / 2, buf, 1, false); //читаем CRC
                    buffer[bufLen] = (char)buf[0];
                    bufLen++;
                }
            }
            catch { }
            // Masking runs after the check byte is in, so isCorrectBCC later compares 7-bit values
            // on both sides.
            if (bufLen > 0 && use8N1)
                ConvertChar8to7(ref buffer);
            // The dump passes through PrepareBufToLog and then ReplaceNotReadChar. Named control
            // codes show as <SOH>, <ETX> and so on, and other low codes as hex.
            if (useDump)
            {
                string s = PrepareBufToLog(buffer, bufLen);
                WWErrors.ToConsole("R<- " + ReplaceNotReadChar(s.ToCharArray(), s.Length));
            }
            return bufLen;
        }

        /// <summary>
        /// ReadData's block reader on comPortZB. It has the same ETX-then-check-byte rule, the same
        /// 64000-character default buffer and the same 7-bit masking. Its dump goes straight to
        /// ReplaceNotReadChar.
        /// </summary>
        private int ReadDataZB(uint tim, ref char[] buffer)
        {
            if (buffer == null)
                buffer = new char[64000];
            int bufLen = 0;
            comPortZB.ReadTimeout = (int)tim; //таймаут t0
            try
            {
                byte bt = (byte)comPortZB.ReadByte();
                buffer[0] = (char)bt;
                bufLen++;
                comPortZB.ReadTimeout = (int)(tim / 2); //таймаут между ответами t1
                while (bt != 0x00 && bt != ETX) //если разделитель идёт конец блока 
                {
                    bt = (byte)comPortZB.ReadByte();
                    buffer[bufLen] = (char)bt;
                    bufLen++;
                    if (bufLen >= buffer.Length - 1)
                        break; // очень длинная строка - выходим
                }
                if (bt == ETX && bufLen < buffer.Length - 1)
                {
                    bt = (byte)comPortZB.ReadByte(); //читаем CRC
                    buffer[bufLen] = (char)bt;
                    bufLen++;
                }
            }
            catch { }
            if (bufLen > 0 && use8N1)
                ConvertChar8to7(ref buffer);
            if (useDump)
            {
                WWErrors.ToConsole("R<- " + ReplaceNotReadChar(buffer, bufLen));
            }
            return bufLen;
        }

        /// <summary>
        /// Base-class entry point. HandShakeRemoute returns at once when a session is already open.
        /// </summary>
        public override void HandShake(int repeat)
        {
            HandShakeRemoute(repeat);
        }
        /// <summary>
        /// Nothing is prepared here. Speed changes happen inside HandShakeRemoute and SendCommand.
        /// </summary>
        public override void SetConnectParameters()
        {
        }

        /// <summary>
        /// String form of the 7-bit mask, used on handshake lines read by ReadStr. The input is
        /// returned unchanged when use8N1 is off.
        /// </summary>
        private string ConvertStr8to7(string buf)
        {
            if (use8N1)
            {
                string ret = "";
                for (int i = 0; i < buf.Length; i++)
                    ret += ((char)((byte)buf[i] & 0x7F)).ToString();
                return ret;
            }
            else
                return buf;
        }
        /// <summary>
        /// Sets bit 7 of each byte when the ParityTable entries for its low and its high nibble
        /// differ, and leaves it clear when they match. The result is a new array. When use8N1 is
        /// off the input array itself is returned, so SendCommand and SendCloseSession can call it
        /// in every mode.
        /// </summary>
        private byte[] Convert7to8(params byte[] buf)
        {
            if (use8N1)
            {
                byte[] ParityTable = { 0x01, 0x00, 0x00, 0x01, 0x00, 0x01, 0x01, 0x00, 0x00, 0x01, 0x01, 0x00, 0x01, 0x00, 0x00, 0x01 };
                byte[] ret = new byte[buf.Length];
                for (int i = 0; i < buf.Length; i++)
                {
                    if ((ParityTable[(buf[i] & 0xF)] ^ ParityTable[buf[i] >> 4]) == 1)
                        ret[i] = (byte)(buf[i] | 0x80);
                    else
                        ret[i] = buf[i];
                }
                return ret;
            }
            else
                return buf;
        }
        /// <summary>
        /// Opens a session by sending the sign-on string up to repeat times and accepting a reply
        /// line that contains ZFB4 or ZMB4. For ZBVers 1 the meter then sends a key in parentheses,
        /// and CreateP2 turns it into the answer sent as command P2. Only a lone ACK to that answer
        /// opens the session. Every failure is rethrown through WWErrors.CatchException with the
        /// connection-error text and the original message.
        /// </summary>
        public void HandShakeRemoute(int repeat)
        {
            if (handshake)
                return;
            if (!firsPik)
                SchetRequesterThread.CheckPikParams(this, capt, devCon);
            firsPik = false;

            if (first)
            {
                first = false;
                // Only the first call records whether the port started at 300 baud. Later calls
                // rely on that record to undo the 4800 switch made in SendCommand.
                if (comPort is SerialPort2)
                    start300 = ((SerialPort2)comPort).BaudRate == 300;
            }
            else
            {
                // SendCommand may have raised the speed in the previous session, so the port is
                // set back to 300 after a 250 ms pause before signing on again.
                if (start300 && comPort is SerialPort2 && ((SerialPort2)comPort).BaudRate != 300)
                {
                    WWErrors.ToConsole("Переход на скорость 300", this);
                    Thread.Sleep(250);
                    ((SerialPort2)comPort).sp.BaudRate = 300;
                }
            }
            try
            {
                int i = 0;
                string s = "";
                while (i < repeat)
                {
                    // An empty call number falls back to the meter number. A call number of 0
                    // sends the sign-on string with no address at all.
                    if (nCall.Length <= 0)
                        nCall = nMeter;
                    if (nCall == "0")
                        nCall = "";
                    if (ZBVers == 1)
                        s = "ZxBHelloPM/?" + nCall + "!\r\n";
                    else
                        s = "/?" + nCall + "!\r\n";
                    // The text is encoded with CodePage. In the default mode its bytes get their
                    // high bits from Convert7to8 before writing.
                    byte[] bt = Encoding.GetEncoding(CodePage).GetBytes(s);
                    if (use8N1)
                        comPort.Write(false, WriteTimeout, DelayHD, Convert7to8(bt));
                    else
                        comPort.Write(false, WriteTimeout, DelayHD, bt);
                    if (useDump)
                        WWErrors.ToConsole("S-> " + PrepareBufToLog(s.ToCharArray(), s.Length));
                    try
                    {
                        // Up to 50 characters of the reply line, masked back to 7 bits in the
                        // default mode.
                        s = ReadStr(ReadTimeout, 50);
                        if (use8N1)
                            s = ConvertStr8to7(s);
                        if (s.Length > 0)
                        {
                            // A reply with neither marker is logged as line noise, pending input
                            // is cleared, and the attempt counts toward repeat.
                            if (s.Contains("ZFB4") || s.Contains("ZMB4"))  // если получил ответ согласно протоколу
                            {
                                WWErrors.ToConsole("R<- " + PrepareBufToLog(s.ToCharArray(), s.Length));
                                if (ZBVers == 1)
                                {
                                    char[] bufRemote = new char[100];
                                    int len = 0;
                                    // The key block that follows the identification line gets half
                                    // the read timeout.
                                    len = ReadData(ReadTimeout / 2, ref bufRemote);
                                    // A block of one character or none skips the password step.
                                    // The loop then breaks as in the default mode, and handshake
                                    // is set after it.
                                    if (len > 1) //Ожидается запрос пароля P1=(INFO)
                                    {
                                        string info = new string(bufRemote, 0, len);
                                        // The key is the text between the first '(' and the first
                                        // ')' of the block.
                                        int start = info.IndexOf('(');
                                        int stop = info.IndexOf(')');
                                        info = info.Substring(start + 1, stop - start - 1);
                                        // A blank system password falls back to the constructor
                                        // default before the answer is derived.
                                        string p2 = CreateP2(syspassw.Trim() == "" ? "1234567" : syspassw, info);
                                        // SendCommand also returns true for a data block with a
                                        // valid check. The extra len == 1 and ACK test makes such
                                        // a block count as a rejected password.
                                        if (SendCommand("P2", "(" + p2 + ")", ref bufRemote, ref len) && len == 1 && bufRemote[0] == ACK)
                                        {
                                            handshake = true;
                                            return; //Handshake выполнен без ошибок
                                        }
                                        else
                                            throw new Exception(Properties.CommonResource.logHandshakeWrongPass);
                                    }
                                }
                                // break skips the i++ below, so i < repeat after the loop means an
                                // accepted reply.
                                break;
                            }
                            else
                            {
                                WWErrors.ToConsole("Мусор в линии!");
                                WWErrors.ToConsole("R<- " + PrepareBufToLog(s.ToCharArray(), s.Length));
                                ClearInputData();
                            }
                        }
                        // An empty read and a noise reply each use up one attempt. Exceptions
                        // raised in the inner steps, including the wrong-password one, are caught
                        // below and also just cost an attempt.
                        i++;
                    }
                    catch { i++; }
                }
                // s holds the last text read, or the last sign-on string if that read threw. It is
                // appended to the no-answer message.
                if (i >= repeat)
                    throw new Exception(Properties.CommonResource.cHandshakeNoAnswer + s);

                handshake = true; //Если вышли по break не сообщения об ошибки, значит handshake выполнен
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole(Capt + ": " + Properties.CommonResource.logMeterNotAnswer);
                string msg = Capt + ": " + Properties.CommonResource.cConnectionError2 + ". " + ex.Message;
                throw WWErrors.CatchException(ex, true, true, msg);
            }
        }

        /// <summary>
        /// Left-pads password with zeros to eight characters, so 123 becomes 00000123. An empty
        /// password gives eight zeros, and one longer than eight is returned unchanged.
        /// </summary>
        private string GetPW()
        {
            if (password == "")
                return "00000000";
            string ret = password;
            int num = 8 - password.Length;
            for (int i = 0; i < num; i++)
                ret = "0" + ret;
            return ret;
        }

        /// <summary>
        /// XORs every character after the first and keeps the result to 7 bits; the leading SOH or
        /// frame byte is left out. For SOH B0 ETX: 0x42 ^ 0x30 = 0x72, then ^ 0x03 = 0x71, which is
        /// the q appended in SendCloseSession.
        /// </summary>
        private static byte BCC(string s)
        {
            byte ret = 0;
            for (int i = 1; i < s.Length; i++)
            {
                ret ^= (byte)s[i];
                ret &= 0x7F;
            }
            return ret;
        }

        /// <summary>
        /// Treats the last of len characters as the check byte and recomputes BCC over the ones
        /// before it. len must be at least 1.
        /// </summary>
        private static bool isCorrectBCC(char[] Buf, int len, byte CRC)
        {
            string msg = new string(Buf, 0, len - 1);
            return (BCC(msg) == CRC);
        }

        /// <summary>
        /// Builds the dump text for a buffer. It stops at the first 0x00, names SOH, STX, ETX, NAK
        /// and ACK, copies other characters, and turns a final CR LF into &lt;CR&gt;&lt;LF&gt;.
        /// </summary>
        private static string PrepareBufToLog(char[] buf, int len)
        {
            string ret = "";
            for (int i = 0; i < len; i++)
            {
                if (buf[i] == 0x0)
                    break;
                switch (buf[i])
                {
                    case SOH: { ret += "<SOH>"; break; }
                    case STX: { ret += "<STX>"; break; }
                    case ETX: { ret += "<ETX>"; break; }
                    case NAK: { ret += "<NAK>"; break; }
                    case ACK: { ret += "<ACK>"; break; }
                    case '{':
                    case '}':
                        ret += (buf[i] + buf[i]).ToString();
                        break;
                    default:
                        ret += buf[i].ToString();
                        break;
                }
            }
            // A trailing CR LF needs at least two characters; an empty read logs as nothing.
            if ((ret.Length >= 2) && (ret[ret.Length - 1] == LF) && (ret[ret.Length - 2] == CR))
                ret = ret.Substring(0, ret.Length - 2) + "<CR><LF>";
            return ret;
        }
        /// <summary>
        /// Value of one uppercase hex digit. Lowercase letters and any other character give 0.
        /// </summary>
        private static int ToHex(char ch)
        {
            switch (ch)
            {
                case '0':
                case '1':
                case '2':
                case '3':
                case '4':
                case '5':
                case '6':
                case '7':
                case '8':
                case '9': return (ch - '0');
                case 'A':
                case 'B':
                case 'C':
                case 'D':
                case 'E':
                case 'F': return 10 + (ch - 'A');
                default: return 0;
            }
        }

        /// <summary>
        /// Inverse of ToHex for 0 to 15, giving '0' to '9' and 'A' to 'F'. Values above 15 give
        /// '\0'.
        /// </summary>
        private static char ToChar(int bt)
        {
            if (bt <= 9)
                return (char)('0' + (bt));
            if (bt <= 15)
                return (char)('A' + (bt - (10)));
            return '\0';
        }
        /// <summary>
        /// Builds the eight-character P2 answer digit by digit from the hex values of password and
        /// key, both padded with 0 to eight positions. Key digit 7 picks how the first four
        /// combine: 0 or 5 add modulo 16; 1 ORs; 2 XORs; 3 ORs but adds at position 2; 4 XORs but
        /// adds at 0 and 2; anything else gives ????. The last four always XOR. Password 1234567
        /// with key 11111112 uses XOR: 0325 then 4762, giving 03254762.
        /// </summary>
        private static string CreateP2(string psw, string key)
        {
            char[] _psw = new char[8];
            char[] _key = new char[8];
            char[] ret = new char[8];
            int i = 0;
            while (i < psw.Length)	// Конвертируем в HEX символы
                _psw[i] = (char)ToHex(psw[i++]);
            while (i < 8)
                _psw[i++] = '\0';
            i = 0;
            while (i < key.Length)	// Конвертируем в HEX символы
                _key[i] = (char)ToHex(key[i++]);
            while (i < 8)
                _key[i++] = '\0';

            if ((_key[7] == 0) || (_key[7] == 5))
                for (i = 0; i < 4; i++)
                    ret[i] = ToChar(((_psw[i] + _key[i]) & 0x0F));
            else if (_key[7] == 1)
                for (i = 0; i < 4; i++)
                    ret[i] = ToChar(_psw[i] | _key[i]);
            else if (_key[7] == 2)
                for (i = 0; i < 4; i++)
                    ret[i] = ToChar(_psw[i] ^ _key[i]);
            else if (_key[7] == 3)
            {
                for (i = 0; i < 4; i++)
                    ret[i] = ToChar(_psw[i] | _key[i]);
                ret[2] = ToChar((_psw[2] + _key[2]) & 0x0F);
            }
            else if (_key[7] == 4)
            {
                for (i = 0; i < 4; i++)
                    ret[i] = ToChar(_psw[i] ^ _key[i]);
                ret[0] = ToChar((_psw[0] + _key[0]) & 0x0F);
                ret[2] = ToChar((_psw[2] + _key[2]) & 0x0F);
            }
            else
                for (i = 0; i < 4; i++)
                    ret[i] = '?';

            for (i = 4; i < 8; i++)
                ret[i] = ToChar(_psw[i] ^ _key[i]);
            return new string(ret);
        }
        /// <summary>
        /// Sends one command and reads the reply into Buf and len. An empty index sends the command
        /// as a bare line ending in CR LF. Otherwise the frame is SOH command STX index ETX,
        /// followed by its BCC. It returns true for a lone ACK or a valid block. It throws when
        /// nothing arrives, on a lone NAK, or on a check mismatch, so a false return does not
        /// occur.
        /// </summary>
        private bool SendCommand(string command, string index, ref char[] Buf, ref int len)
        {
            string qry;
            if (index == "")
                qry = command + "\r\n";
            else
            {
                qry = "" + SOH + command + STX + index + ETX;
                qry = qry + (char)BCC(qry);
            }
            string msgLog = "";
            // Every request passes Convert7to8, which changes bytes only when use8N1 is set.
            // Unlike the sign-on write, no DelayHD is passed here.
            byte[] sb = Convert7to8(Encoding.GetEncoding(CodePage).GetBytes(qry));
            comPort.Write(false, WriteTimeout, 0, sb);
            if (useDump)
                WWErrors.ToConsole("S-> " + (command == "P2" ? "<SOH>P2<STX>(********)<ETX>" : PrepareBufToLog(qry.ToCharArray(), qry.Length)));
            // On a session that started at 300 baud, sending ACK 0 4 0 or ACK 0 4 1 moves the port
            // to 4800 with RTS and DTR off. This happens 250 ms after the write and before the
            // reply is read.
            if (start300)
            {
                if (command == ("" + ACK + '0' + '4' + '0') || command == ("" + ACK + '0' + '4' + '1'))
                {
                    if (comPort is SerialPort2 && ((SerialPort2)comPort).BaudRate == 300)
                    {
                        Thread.Sleep(250);
                        ((SerialPort2)comPort).sp.BaudRate = 4800;
                        ((SerialPort2)comPort).sp.RtsEnable = false;
                        ((SerialPort2)comPort).sp.DtrEnable = false;
                        WWErrors.ToConsole(Properties.CommonResource.logChangeSpeedX + " 4800", this);
                    }
                }
            }
            // For ZBVers 1 the P1 and P2 replies get half the read timeout. Every other read gets
            // the full one.
            if (ZBVers == 1)
                if (command == "P1" || command == "P2")
                    len = ReadData(ReadTimeout / 2, ref Buf);
                else
                    len = ReadData(ReadTimeout, ref Buf);
            else
                len = ReadData(ReadTimeout, ref Buf);
            if (len <= 0)
                throw new Exception(Properties.CommonResource.cNoDataCommand + command + " " + index +
                               ")");
            if ((len == 1) && (Buf[0] == ACK))
                return true;
            if ((len == 1) && (Buf[0] == NAK))
                throw new Exception(Properties.CommonResource.cErrorCommand + command + " " + index +
                       Properties.CommonResource.cNotSupportedOrRejected);
            // The check byte is the last character read. A lone ACK or NAK never reaches this
            // test.
            if (isCorrectBCC(Buf, len, (byte)Buf[len - 1]))
                return true;
            // A block that ends with ETX and has no check byte after it is still accepted, with
            // len raised by one.
            if ((byte)Buf[len - 1] == ETX)
            {
                len++;
                return true;
            }

            throw new Exception(Properties.CommonResource.logUspdRequestBaseUpdateCrc + " " + msgLog);
        }

        /// <summary>
        /// Reads twelve digits from start as year (plus 2000), month, day, hour, minute and second,
        /// two digits each. Int32.Parse throws on non-digits, and the DateTime constructor throws
        /// on out-of-range parts.
        /// </summary>
        private DateTime BufToDateTime(char[] buf, int start)
        {
            int year = Int32.Parse(buf[start] + "" + buf[start + 1]) + 2000;
            int month = Int32.Parse(buf[start + 2] + "" + buf[start + 3]);
            int day = Int32.Parse(buf[start + 4] + "" + buf[start + 5]);
            int hour = Int32.Parse(buf[start + 6] + "" + buf[start + 7]);
            int min = Int32.Parse(buf[start + 8] + "" + buf[start + 9]);
            int sec = Int32.Parse(buf[start + 10] + "" + buf[start + 11]);
            return new DateTime(year, month, day, hour, min, sec, 0);
        }

        /// <summary>
        /// Takes yy, MM and dd from positions 0, 3 and 6 of strDate and hours, minutes and seconds
        /// from the same positions of strTime. Any single separator character is therefore
        /// accepted, and the year gets 2000 added.
        /// </summary>
        private static DateTime StringsToDateTime(string strDate, string strTime)
        {
            return new DateTime(2000 + Int32.Parse(strDate.Substring(0, 2)),
                                Int32.Parse(strDate.Substring(3, 2)),
                                Int32.Parse(strDate.Substring(6, 2)),
                                Int32.Parse(strTime.Substring(0, 2)),
                                Int32.Parse(strTime.Substring(3, 2)),
                                Int32.Parse(strTime.Substring(6, 2)));
        }

        public override DateTime GetTime()
        {
            char []Buf = null;
            int len = 0;
            bool b;
            try
            {
                if (ZBVers == 1)
                    b = SendCommand("R2", "C003()", ref Buf, ref len);
                else
                    b = SendCommand(("" + ACK + '0' + '4' + '0'), "", ref Buf, ref len);
                if (b)
                {
                    if (ZBVers == 1)
                        return BufToDateTime(Buf, 2);
                    else
                    {
                        // isStart makes each name match only at a line start, so a name that
                        // merely ends in 11 or 12 is not taken.
                        string strTime = GetValByName(Buf, len, "11", true);
                        string strDate = GetValByName(Buf, len, "12", true);
                        if (useDump)
                        {
                            WWErrors.ToConsole("time = " + strTime, this);
                            WWErrors.ToConsole("date = " + strDate, this);
                        }
                        // Both fields must be exactly eight characters, such as hh:mm:ss. Any
                        // other length raises the read-time error before ArcBuf is stored.
                        if (strTime.Length == 8 && strDate.Length == 8)
                        {
                            DateTime dt = StringsToDateTime(strDate, strTime);
                            ArcBuf = new char[len];
                            Array.Copy(Buf, ArcBuf, len);
                            SendCloseSession();
                            return dt;
                        }
                        else
                        {
                            throw new Exception(Properties.CommonResource.cGetTimeError);
                        }
                    }
                }
                else
                    throw new Exception("");
            }
            catch (Exception ex)
            {
                // Any failure closes the session, so the next reader starts with a new handshake.
                // The exception is rethrown with the original exception text appended.
                SendCloseSession();
                throw new Exception(Properties.CommonResource.cReadDateTimeError + " " + ex);
            }
        }
        /// <summary>
        /// Only logs that setting the clock is not available for this type; nothing is sent to the
        /// meter.
        /// </summary>
        public override void SetTime(DateTime newTime)
        {
            try
            {
                WWErrors.ToConsole("Установка времени для типа ZxB не реализована", this);
            }
            catch (Exception ex)
            {
                throw WWErrors.CatchException(ex, true, true, Capt + Properties.CommonResource.cSyncTimeError + ex.Message);
            }
        }

        /// <summary>
        /// Accepts any invariant-culture float, so 12.5 passes and 12,5 does not.
        /// </summary>
        private static bool IsNumber(string s)
        {
            double val;
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out val);
        }

        /// <summary>
        /// Turns the L.1, L.2 and L.3 values of the stored readout into up to three AddToData rows.
        /// Rows are stamped with the readout's own date and time or, if those cannot be parsed, the
        /// current time. Nothing happens while ArcBuf is null, so GetTime must have stored a
        /// readout first. The last line with each name is used, and values that are empty or not
        /// numbers are skipped.
        /// </summary>
        private void GetInstantaneousReadings()
        {
            if (ArcBuf != null)
            {
                string buf = new string(ArcBuf, 0, ArcBuf.Length);
                DateTime dtG = DateTime.Now;
                try
                {
                    string strTime = GetValByName(buf, "11", false);
                    string strDate = GetValByName(buf, "12", false);
                    if (strTime.Length == 8 && strDate.Length == 8)
                        dtG = StringsToDateTime(strDate, strTime);
                }
                catch { }
                // One slot per L value; slots for skipped values stay null.
                queryResult = new string[3];
                int cnt = 0;
                string resP = GetValByName(buf, "L.1", true);
                if (!string.IsNullOrEmpty(resP) && IsNumber(resP))
                    queryResult[cnt++] = MainVar.MakeExecSQL("AddToData", idFider + ",'" + dtG.ToString(MainVar.cDTime) + "'," + resP + ",1,1,32,7,0,255,0,0");
                resP = GetValByName(buf, "L.2", true);
                if (!string.IsNullOrEmpty(resP) && IsNumber(resP))
                    queryResult[cnt++] = MainVar.MakeExecSQL("AddToData", idFider + ",'" + dtG.ToString(MainVar.cDTime) + "'," + resP + ",1,1,52,7,0,255,0,0");
                resP = GetValByName(buf, "L.3", true);
                if (!string.IsNullOrEmpty(resP) && IsNumber(resP))
                    queryResult[cnt++] = MainVar.MakeExecSQL("AddToData", idFider + ",'" + dtG.ToString(MainVar.cDTime) + "'," + resP + ",1,1,72,7,0,255,0,0");
                ExecSqls();
            }
        }

        /// <summary>
        /// Ends the session by sending SOH B0 ETX with its block check. For ZBVers 1 it also sends
        /// a plain closing text after 500 ms, without the high-bit conversion. Clearing handshake
        /// forces the next reader to sign on again.
        /// </summary>
        private void SendCloseSession()
        {
            string txt = "" + SOH + "B0" + ETX + 'q';
            byte[] buf7 = Encoding.GetEncoding(CodePage).GetBytes(txt);
            byte[] buf8 = Convert7to8(buf7);
            comPort.Write(false, WriteTimeout, DelayHD, buf8);
            if (useDump && ZBVers != 1)
                WWErrors.ToConsole("S-> <01>B0<03>q");
            if (ZBVers == 1)
            {
                Thread.Sleep(500);
                string buf = "ZxBBye";
                byte[] bt = Encoding.GetEncoding(CodePage).GetBytes(buf);
                comPort.Write(false, WriteTimeout, DelayHD, bt);
                if (useDump)
                    WWErrors.ToConsole("S-> " + PrepareBufToLog(buf.ToCharArray(), buf.Length));
            }
            handshake = false;
        }

        /// <summary>
        /// Adds archive rows for register pName at suffix d_num. If the register itself is present,
        /// it becomes one row and the method returns. Otherwise the .1, .2 and .3 parts are read, a
        /// missing part counting as 0, and the sum is written followed by the three parts. If none
        /// is found only a log line is written. For pName 8 and suffix *05 the names tried are
        /// 8*05, 8.1*05, 8.2*05 and 8.3*05.
        /// </summary>
        private void getArcValues(string strBuf, string pName,
            string d_num, int dr, string drName, DateTime dti, ref int index)
        {
            double d, d1, d2, d3;
            bool find = false;
            string strVal;
            strVal = GetValByName(strBuf, pName + d_num, false);
            if (strVal != "")
            {
                d = Double.Parse(strVal);
                // The argument after the 8 is 0 for a total here, and 1 to 3 for the parts written
                // below.
                queryResult[index++] =
                    MainVar.MakeExecSQL("AddToData", idFider + ",'" + dti.ToString(MainVar.cDTime) + "'," +
                    d.ToString() + ",1,1," + dr + ",8,0,255,1,0");
                return;
            }
            strVal = GetValByName(strBuf, pName + ".1" + d_num, false);
            if (strVal == "")
                d1 = 0;
            else
            {
                d1 = Double.Parse(strVal);
                find = true;
            }
            strVal = GetValByName(strBuf, pName + ".2" + d_num, false);
            if (strVal == "")
                d2 = 0;
            else
            {
                d2 = Double.Parse(strVal);
                find = true;
            }
            strVal = GetValByName(strBuf, pName + ".3" + d_num, false);
            if (strVal == "")
                d3 = 0;
            else
            {
                d3 = Double.Parse(strVal);
                find = true;
            }
            if (find)
            {
                // Parts 1.5, 2.0 and one missing give a total of 3.5, then rows of 1.5, 2.0 and 0.
                d = d1 + d2 + d3;

                queryResult[index++] =
                    MainVar.MakeExecSQL("AddToData", idFider + ",'" + dti.ToString(MainVar.cDTime) + "'," +
                    d.ToString() + ",1,1," + dr + ",8,0,255,1,0");

                queryResult[index++] =
                    MainVar.MakeExecSQL("AddToData", idFider + ",'" + dti.ToString(MainVar.cDTime) + "'," +
                    d1.ToString() + ",1,1," + dr + ",8,1,255,1,0");

                queryResult[index++] =
                    MainVar.MakeExecSQL("AddToData", idFider + ",'" + dti.ToString(MainVar.cDTime) + "'," +
                    d2.ToString() + ",1,1," + dr + ",8,2,255,1,0");

                queryResult[index++] =
                    MainVar.MakeExecSQL("AddToData", idFider + ",'" + dti.ToString(MainVar.cDTime) + "'," +
                    d3.ToString() + ",1,1," + dr + ",8,3,255,1,0");
            }
            else
                WWErrors.ToConsole("Не найдено архивных данных по " + drName + " за " + dti.ToString(MainVar.cDT), this);
        }
        /// <summary>
        /// Month variant used for ZBVers 1. pName plus last_sbros gives the total, and energy with
        /// .1, .2, .3 and the same suffix gives the parts, each written only if present. Nothing is
        /// written when the total is missing. An empty last_sbros means current values, stamped
        /// with date and time; archive rows use the date-only format.
        /// </summary>
        private void getArcValuesMonth(string strBuf, string pName, string last_sbros,
            int dr, string drName, DateTime dti, ref int index, string energy)
        {
            string strVal = "";
            // For current values in ZBVers 1 the last matching line is used; in every other case
            // the first.
            if (ZBVers == 1 && last_sbros == "")
                strVal = GetValByName(strBuf, pName + last_sbros, true);
            else
                strVal = GetValByName(strBuf, pName + last_sbros, false);
            double d;
            if (strVal != "")
            {
                d = Double.Parse(strVal);
                queryResult[index++] =
                    MainVar.MakeExecSQL("AddToData", idFider + ",'" + dti.ToString(last_sbros == "" ? MainVar.cDTime : MainVar.cDT) + "'," +
                    d.ToString() + ",1,1," + dr + ",8,0,255,1,0");
                strVal = GetValByName(strBuf, energy + ".1" + last_sbros, false);
                if (strVal != "")
                {
                    d = Double.Parse(strVal);
                    queryResult[index++] =
                        MainVar.MakeExecSQL("AddToData", idFider + ",'" + dti.ToString(last_sbros == "" ? MainVar.cDTime : MainVar.cDT) + "'," +
                        d.ToString() + ",1,1," + dr + ",8,1,255,1,0");
                }
                strVal = GetValByName(strBuf, energy + ".2" + last_sbros, false);
                if (strVal != "")
                {
                    d = Double.Parse(strVal);
                    queryResult[index++] =
                        MainVar.MakeExecSQL("AddToData", idFider + ",'" + dti.ToString(last_sbros == "" ? MainVar.cDTime : MainVar.cDT) + "'," +
                        d.ToString() + ",1,1," + dr + ",8,2,255,1,0");
                }
                strVal = GetValByName(strBuf, energy + ".3" + last_sbros, false);
                if (strVal != "")
                {
                    d = Double.Parse(strVal);
                    queryResult[index++] =
                        MainVar.MakeExecSQL("AddToData", idFider + ",'" + dti.ToString(last_sbros == "" ? MainVar.cDTime : MainVar.cDT) + "'," +
                        d.ToString() + ",1,1," + dr + ",8,3,255,1,0");
                }
            }
        }
        /// <summary>
        /// Writes billing values from the stored readout for each day or month since the last
        /// stored billing point, then the current values, and runs the queries. Any failure closes
        /// an open session and is rethrown with the archive-error text.
        /// </summary>
        private void GetArhiveData()
        {
            // Without a stored readout, the default mode stops here. ZBVers 1 closes the session,
            // waits a second, sends its readout request as plain text, waits two seconds, and
            // keeps the single block it receives as ArcBuf.
            if (ArcBuf == null)
            {
                if (ZBVers != 1)
                {
                    WWErrors.ToConsole(Capt + Properties.CommonResource.logReadDataError);
                    return;
                }
                SendCloseSession();
                Thread.Sleep(1000);
                string buf = "ZxBHelloRM/?" + nCall + "!\r\n";
                byte[] bt = Encoding.GetEncoding(CodePage).GetBytes(buf);
                comPort.Write(false, WriteTimeout, DelayHD, bt);
                if (useDump)
                    WWErrors.ToConsole("S-> " + PrepareBufToLog(buf.ToCharArray(), buf.Length));
                Thread.Sleep(2000);
                char[] rez = null;
                int lenRez = ReadData(ReadTimeout, ref rez);
                if ((lenRez <= 0) || ((lenRez == 1) && (rez[0] == NAK)))
                {
                    WWErrors.ToConsole(Capt + Properties.CommonResource.logReadDataError);
                    return;
                }
                ArcBuf = new char[lenRez];
                Array.Copy(rez, ArcBuf, lenRez);
            }

            try
            {
                // For ZBVers 1 the next condition sets autoReadPer whenever the parameter is not
                // 1, and this line already sets it when it is, so that mode always counts in
                // months.
                bool autoReadPer = MeterParam.ContainsKey("ZB_AUTOREAD_PER") && MeterParam["ZB_AUTOREAD_PER"].ToString() == "1";
                if (ZBVers == 1 && (!MeterParam.ContainsKey("ZB_AUTOREAD_PER") || (MeterParam.ContainsKey("ZB_AUTOREAD_PER") && MeterParam["ZB_AUTOREAD_PER"].ToString() != "1")))
                    autoReadPer = true;

                int len = 0;

                DateTime lastDTG = MeterDevice.GetLastDataBilling(IdDevice, PortID);

                int days = 0;
                if (!autoReadPer)
                {
                    // days is the number of whole days since the last billing point. In month mode
                    // it is whole 30-day spans, so 45 days gives 1.
                    TimeSpan span = DateTime.Now - lastDTG;
                    days = (int)span.TotalDays;
                }
                else
                {
                    TimeSpan span = DateTime.Now - lastDTG;
                    days = (int)(span.TotalDays / 30);
                }
                if (days > 0 || (autoReadPer && days == 0))
                {
                    if (!autoReadPer)
                        WWErrors.ToConsole(Capt + " " + Properties.CommonResource.logRequestArchiveForDate + " " + days.ToString() + " " +
                            Properties.CommonResource.cDays);
                    else
                        WWErrors.ToConsole(Capt + " " + Properties.CommonResource.logRequestArchiveForDate + " " + (days + 1).ToString() + " " +
                            Properties.CommonResource.cbMonth);
                }

                // -1 leaves only the current-values pass in the loop below.
                if (days < 0) // а вдруг время часов на компе не то
                    days = -1;

                DateTime today = DateTime.Now;
                DateTime actDate = today;

                // The loop runs for j = days down to -1, which is days + 2 passes. Each pass
                // writes at most 16 rows (four registers with up to four rows each), and days can
                // only shrink after this allocation.
                queryResult = new string[(days + 2) * 16];

                int index = 0;

                bool find = false;

                WWErrors.ToConsole(Capt + " " + Properties.CommonResource.logGetReadings);
                if (ArcBuf != null)
                {
                    len = ArcBuf.Length;
                    find = true;
                }

                if (find)
                {
                    string buf = new string(ArcBuf, 0, len);
                    // The ZBVers 1 readout must carry the configured serial in register 0. A
                    // different number aborts the read, while an unreadable one is ignored.
                    if (ZBVers == 1)
                    {
                        ulong serial = 0;
                        if (ulong.TryParse(GetValByName(buf, "0", false), out serial) && serial != MeterSerial)
                            throw new Exception("The answer is received from other meter " + serial);
                    }
                    int dumps = 0; // кол-во записей
                    try
                    {
                        // Register 1 gives the count of stored archive records. Only ZBVers 1
                        // tolerates its absence and uses 0.
                        dumps = Int32.Parse(GetValByName(buf, "1", false));
                    }
                    catch
                    {
                        if (ZBVers == 1)
                            dumps = 0;
                        else
                            throw new Exception("It wasn't succeeded to receive the number of dumpings");
                    }

                    // No more passes are made than there are records.
                    if (days > dumps)
                        days = dumps;

                    string strN53n10_10 = "";

                    // Runs oldest first: j = days is the earliest archive entry and j = -1 the
                    // current values.
                    for (int j = days; j >= -1; j--)
                    {
                        if (j == -1)
                        {
                            WWErrors.ToConsole(Capt + " " + Properties.CommonResource.logLoadCurrent);
                            strN53n10_10 = "";
                            actDate = today;
                        }
                        else
                        {
                            // In month mode the position is counted from the current month number
                            // minus one instead of register 1.
                            if (autoReadPer)
                                dumps = DateTime.Today.Month - 1;
                            // arch = dumps - j, wrapped into a ring of 100 daily or 12 monthly
                            // entries when negative. dumps 3 and j 5 give -2, which becomes 98 for
                            // days (suffix *98) or 10 for months (suffix *10).
                            int arch = dumps - j;
                            int maxCount = 100;
                            if (autoReadPer)
                                maxCount = 12;
                            if (arch < 0)
                                arch = maxCount + arch;

                            // The suffix always has two digits, so 7 becomes *07.
                            if (arch < 10)
                                strN53n10_10 = "*0" + arch;
                            else
                                strN53n10_10 = "*" + arch;

                            if (autoReadPer)
                            {
                                // Month rows are stamped with the first of the month j months
                                // back, and day rows with the date j days back.
                                actDate = DateTime.Today.AddMonths(-j);
                                actDate = new DateTime(actDate.Year, actDate.Month, 1);
                                WWErrors.ToConsole(Capt + " " + Properties.CommonResource.logReadnigMonth + " " + actDate.ToString(MainVar.cDT));
                            }
                            else
                            {
                                actDate = DateTime.Today.AddDays(-j);
                                WWErrors.ToConsole(Capt + " " + Properties.CommonResource.logRequestArchiveForDate + " " + actDate.ToString(MainVar.cDT));
                            }
                        }
                        if (ZBVers == 1)
                        {
                            if (j == -1)
                            {
                                // Current values come from registers 20, 21, 22 and 24, with parts
                                // from 8, 9, 38 and 48, passed as dr 1 to 4 with labels A+, A-, R+
                                // and R-.
                                getArcValuesMonth(buf, "20", "", 1, "A+", actDate, ref index, "8");
                                getArcValuesMonth(buf, "21", "", 2, "A-", actDate, ref index, "9");
                                getArcValuesMonth(buf, "22", "", 3, "R+", actDate, ref index, "38");
                                getArcValuesMonth(buf, "24", "", 4, "R-", actDate, ref index, "48");
                            }
                            else
                            {
                                // Register 40 gives the date of the last stored record, and
                                // GetNumOfLastSbros gives its suffix. Rows are written only in the
                                // pass whose month and year match that date, so this readout
                                // yields at most one archive month. An unparsable date counts as
                                // the current month.
                                string sDate = GetValByName(buf, "40", true);
                                string sbros = GetNumOfLastSbros(buf, "20");
                                DateTime fDate;
                                if (!DateTime.TryParseExact(sDate, "yy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out fDate))
                                    fDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                                if (sbros != "" && fDate.Year == actDate.Year && fDate.Month == actDate.Month)
                                {
                                    sbros = "*" + sbros;
                                    getArcValuesMonth(buf, "20", sbros, 1, "A+", fDate, ref index, "8");
                                    getArcValuesMonth(buf, "21", sbros, 2, "A-", fDate, ref index, "9");
                                    getArcValuesMonth(buf, "22", sbros, 3, "R+", fDate, ref index, "38");
                                    getArcValuesMonth(buf, "24", sbros, 4, "R-", fDate, ref index, "48");
                                }
                            }
                        }
                        else
                        {
                            // Default mode: registers 8, 9, 38 and 48 with the *NN suffix, or with
                            // no suffix in the current pass.
                            getArcValues(buf, "8", strN53n10_10, 1, "A+", actDate, ref index);
                            getArcValues(buf, "9", strN53n10_10, 2, "A-", actDate, ref index);
                            getArcValues(buf, "38", strN53n10_10, 3, "R+", actDate, ref index);
                            getArcValues(buf, "48", strN53n10_10, 4, "R-", actDate, ref index);
                        }
                    }
                }
                // GetAuOK is set when at least one row was produced.
                ExecSqls();
                foreach (string s in queryResult)
                {
                    if (!String.IsNullOrEmpty(s))
                        GetAuOK = true;
                }
            }
            catch (Exception ex)
            {
                // The session is closed only when one is open.
                if (handshake)
                    SendCloseSession();
                string msg = Capt + Properties.CommonResource.cReadArchiveError;
                throw WWErrors.CatchException(ex, true, true, msg);
            }
        }

        /// <summary>
        /// Returns line n, counting from 1, with lines ending at CR LF. Scanning starts at index 1,
        /// so the leading frame character is skipped. A line is returned only once its CR LF is
        /// found, so a last line without one, or an n past the end, gives an empty string. For STX
        /// 80(x) CR LF (y) CR LF, n = 1 gives 80(x) and n = 2 gives (y).
        /// </summary>
        static string GetLineByNum(char[] buf, int buflen, int n)
        {
            string ret = "";
            int len = 0;
            int begin = 1;
            for (int i = begin; i < buflen; i++)
            {
                if (i + 1 >= buflen)
                    return ret;
                if ((buf[i] == CR) && (buf[i + 1] == LF))
                {
                    len++;
                    // begin keeps the CR position of the line before line n, and the CR LF pair is
                    // skipped when copying.
                    if (len < n)
                        begin = i;
                }
                if (len == n)
                {
                    if (buf[begin] == '\r')
                        begin += 2;
                    for (int j = begin; j < i; j++)
                        ret += buf[j].ToString();
                    return ret;
                }
            }
            return ret;
        }

        /// <summary>
        /// Finds name( within the first buflen characters, or only at a line start when isStart,
        /// and returns the text up to the next ) or *. A match at position 0 counts as not found.
        /// An empty name, an empty value, a value running to the end, or any exception gives an
        /// empty string. For CR LF 11(hh:mm:ss) and name 11 the result is hh:mm:ss.
        /// </summary>
        static string GetValByName(char[] buf, int buflen, string name, bool isStart)
        {
            try
            {
                if (name == "")
                    return "";
                name += '(';
                string strBuf = new string(buf, 0, buflen);
                if (isStart)
                    name = "\n" + name;
                int res = strBuf.IndexOf(name);
                if (res > 0)
                {
                    string ret = "";
                    int i = res + name.Length;
                    while (strBuf[i] != ')' && strBuf[i] != '*')
                    {
                        ret += strBuf[i].ToString();
                        i++;
                        if (i >= strBuf.Length)
                            return "";
                        if (strBuf[i] == ')' || strBuf[i] == '*')
                        {
                            return ret;
                        }
                    }
                }
                else
                    return "";
                return "";
            }
            catch { return ""; }
        }

        /// <summary>
        /// The same search on a string, always requiring a line start. desc picks the last matching
        /// line instead of the first. Not found, a match at position 0, or an empty value gives an
        /// empty string.
        /// </summary>
        private static string GetValByName(string rez, string name, bool desc)
        {
            if (name == "")
                return "";
            name = "\n" + name + '(';
            int res = desc ? rez.LastIndexOf(name) : rez.IndexOf(name);
            if (res > 0)
            {
                string ret = "";
                int i = res + name.Length;
                while (rez[i] != ')' && rez[i] != '*')
                {
                    ret += rez[i].ToString();
                    i++;
                    if (i >= rez.Length)
                        return "";
                    if (rez[i] == ')' || rez[i] == '*')
                        return ret;
                }
            }
            else
                return "";
            return "";
        }
        private static string GetNumOfLastSbros(string rez, string name)
        {
            if (name == "")
                return "";
            name = "\n" + name;
            int res = rez.IndexOf(name + '(');
            if (res > 0)
            {
                res = rez.IndexOf(name + '*', res + 1);
                if (res > 0)
                {
                    int d = rez.IndexOf('(', res);
                    if (d > res)
                        return rez.Substring(res + 1 + name.Length, d - res - 1 - name.Length);
                }
            }
            return "";
        }
        /// <summary>
        /// Reads the four hex digits of channel (counted from 1) and divides by 1000. For 01F4 at
        /// channel 1, 0x01F4 = 500 gives 0.5. A string too short or a non-hex digit returns false
        /// with 0.
        /// </summary>
        private static bool GetChVal(string sv, int channel, out double val)
        {
            try
            {
                int ivalue = Int32.Parse(sv.Substring((channel - 1) * 4, 4), System.Globalization.NumberStyles.HexNumber);
                val = ivalue / 1000.0;
                return true;
            }
            catch
            {
                val = 0;
                return false;
            }
        }
        /// <summary>
        /// Reads the load profile from the last stored profile point up to today, one R2 9040
        /// request per day, or per two days for ZBVers 1. Each interval line becomes an AddToData
        /// row per channel. SendCloseSession follows every reply, so each later request first opens
        /// a new session. Errors are rethrown with the read-error text, and an open session is
        /// closed in finally.
        /// </summary>
        private void GetProfileData()
        {
            HandShakeRemoute(Repeat);
            if (!handshake)
                return;
            try
            {
                DateTime actGr = MeterDevice.GetLastPointProfil(IdDevice, PortID);
                int len = 0;
                char[] Buf = null;
                
                bool isIntep = ZBVers == 1;
                
                // The default mode first sends ACK 0 4 1 unframed. On a 300-baud start this also
                // moves the port to 4800 inside SendCommand.
                if (ZBVers != 1 && !SendCommand("" + ACK + '0' + '4' + '1', "", ref Buf, ref len))
                    return;
                do
                {
                    // SendCloseSession in the previous pass cleared handshake, so every pass after
                    // the first signs on again and repeats ACK 0 4 1.
                    if (!handshake)
                    {
                        HandShakeRemoute(Repeat);
                        if (!handshake)
                            return;
                        if (ZBVers != 1 && !SendCommand("" + ACK + '0' + '4' + '1', "", ref Buf, ref len))
                            return;
                    }
                    queryResult = new string[500];
                    int cnt = 0;
                    DateTime dt = DateTime.MinValue;
                    DateTime oldDt = DateTime.MinValue;
                    // The index holds start and end dates as yyMMdd. ZBVers 1 uses the following
                    // day as the end, while the default mode sends the same day twice.
                    string date = actGr.ToString("yyMMdd");
                    string date1 = isIntep ? actGr.AddDays(1).ToString("yyMMdd") : date;
                    int begStr = 1;

                    WWErrors.ToConsole(Capt + ": " + Properties.CommonResource.logRequestArchiveForDate + " " + actGr.ToString(MainVar.cDT));
                    dt = actGr.Date;
                    if (SendCommand("R2", "9040(" + date + date1 + ")", ref Buf, ref len))
                    {
                        SendCloseSession();
                        int typeG = 0;
                        int intervalP2 = 30; // интервал получения профиля в минутах
                        int HZ = 1; // номер интервала в сутках
                        double[] VP = new double[4];
                        for (int i = 0; i < 4; i++)
                            VP[i] = 0;
                        // vChanal is indexed from 1 by value position and sums values until they
                        // are written. vKanal maps position i to the channel number at i - 1.
                        double[] vChanal = new double[8];
                        int[] vKanal = new int[4];
                        // Each raw value is divided by TM = 60 / interval, so with 30-minute
                        // intervals it is halved.
                        int TM = 2;
                        byte ZON = 0;
                        bool firstZon = true;
                        while (true)
                        {
                            // Lines are walked by number. An empty line, which GetLineByNum also
                            // returns past the end, stops the parse.
                            string strLine = GetLineByNum(Buf, len, begStr);
                            strLine = strLine.Replace("\r", "");
                            strLine = strLine.Replace("\n", "");
                            if (strLine == "")
                                break;
                            if (begStr == 1)// начало итерационного периода
                            {
                                int indexStart = strLine.IndexOf("80(");
                                int indexEnd = strLine.IndexOf(')');
                                if (indexStart < 0 || indexEnd < 0 || indexStart >= indexEnd)
                                    throw new Exception("Не найдена конфигурация каналов");
                                string s = strLine.Substring(indexStart + 3, indexEnd - indexStart - 3);
                                if (s != "")
                                {
                                    intervalP2 = Int32.Parse(s.Substring(s.Length - 2));
                                    if (intervalP2 == 0)
                                        intervalP2 = 30;
                                    // An interval other than the configured meterInterval aborts
                                    // the read, unless only current data is wanted.
                                    if (intervalP2 != meterInterval && !OnlyCurrent)
                                    {
                                        WWErrors.ToConsole(String.Format(Properties.CommonResource.cWrongInterval2, intervalP2, meterInterval), this);
                                        throw new Exception(Properties.CommonResource.logErrorReadParam);
                                    }
                                    TM = 60 / intervalP2;
                                    if ((byte.Parse(s.Substring(0, 2), System.Globalization.NumberStyles.HexNumber) & 0x80) == 0)
                                    {
                                        WWErrors.ToConsole("График нагрузки не поддерживается (отключен в счетчике)", this);
                                        return;
                                    }
                                    // The mask fills vKanal in this order: any of bits 0xE0 gives
                                    // 1, 0x10 gives 3, 0x08 gives 2 and 0x01 gives 4. Mask 0x19
                                    // therefore yields 3, 2, 4.
                                    byte Channels = byte.Parse(s.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                                    int n = 0;
                                    if ((Channels & 0xE0) > 0)
                                        vKanal[n++] = 1;
                                    if ((Channels & 0x10) > 0)
                                        vKanal[n++] = 3;
                                    if ((Channels & 0x8) > 0)
                                        vKanal[n++] = 2;
                                    if ((Channels & 0x1) > 0)
                                        vKanal[n] = 4;
                                }
                            }
                            else
                            {
                                if (strLine[0] != '\r')
                                {
                                    // A whole line in parentheses is a timestamp with year, month,
                                    // day, hour and minute at positions 1, 4, 7, 10 and 13.
                                    // Minutes off an interval boundary are rounded down, so 47
                                    // with a 30-minute interval becomes 30.
                                    if (strLine[0] == '(' && strLine[strLine.Length - 1] == ')')
                                    {
                                        try
                                        {
                                            int mi03 = Int32.Parse(strLine.Substring(13, 2));
                                            int ho03 = Int32.Parse(strLine.Substring(10, 2));
                                            if (ho03 == 0 && mi03 == 0)
                                                dt = new DateTime(2000 + Int32.Parse(strLine.Substring(1, 2)),
                                                            Int32.Parse(strLine.Substring(4, 2)),
                                                            Int32.Parse(strLine.Substring(7, 2)),
                                                            ho03, mi03, 0);
                                            else
                                            {
                                                if (mi03 % intervalP2 != 0) // если минуты не кратны интервалу профиля
                                                    mi03 = (mi03 / intervalP2) * intervalP2;
                                                dt = new DateTime(2000 + Int32.Parse(strLine.Substring(1, 2)),
                                                   Int32.Parse(strLine.Substring(4, 2)),
                                                   Int32.Parse(strLine.Substring(7, 2)),
                                                   ho03, mi03, 0);
                                            }
                                            begStr++;
                                            continue;
                                        }
                                        catch
                                        {
                                            throw new Exception("Ошибка при получении даты начала итерационного периода");
                                        }
                                    }

                                    // A data line before any valid timestamp, or after one with a
                                    // year under this limit, aborts the read.
                                    if (dt.Year < 2011)
                                        throw new Exception("Некорректная дата итерационного периода " + dt);
                                    int indexStart = strLine.IndexOf('(');
                                    int indexEnd = strLine.IndexOf(')');
                                    if (!(indexStart < 0 || indexEnd < 0 || indexStart >= indexEnd))
                                    {
                                        // A data line is a four-character address followed by
                                        // values in parentheses. 6C00 lines are skipped. For the
                                        // rest, the first hex digit sets the quality: bit 0x4
                                        // gives 100, unless bit 0x8 is also set or the address is
                                        // C500, both of which give 201. Without bit 0x4, or with
                                        // an address of another length, the quality is 201.
                                        string addr = strLine.Substring(0, indexStart);
                                        string s = strLine.Substring(indexStart + 1, indexEnd - indexStart - 1);
                                        if (addr.Length == 4)
                                        {
                                            if (addr == "6C00")
                                            {
                                                begStr++;
                                                continue;
                                            }
                                            byte addrB = byte.Parse(addr.Substring(0, 1), System.Globalization.NumberStyles.HexNumber);
                                            if ((addrB & 0x4) == 0x4)
                                            {
                                                typeG = 100; // хорошие данные
                                                if (addr == "C500" || (addrB & 0x8) == 0x8) // часы вернули назад
                                                    typeG = 201; // плохие данные
                                            }
                                            else
                                                typeG = 201; // плохие данные
                                        }
                                        else
                                            typeG = 201; // некорректная строка - присваиваем плохие данные
                                        // HZ numbers the interval within the day from 1. At 01:30
                                        // with 30-minute intervals it is 90 / 30 + 1 = 4.
                                        HZ = (dt.Hour * 60 + dt.Minute) / intervalP2 + 1;
                                        // Each value takes four hex digits, so twelve digits hold
                                        // three values.
                                        int sv1 = s.Length / 4;
                                        for (int i = 1; i <= sv1; i++)
                                        {
                                            double d;
                                            if (!GetChVal(s, i, out d)) // если не удалось получить значение
                                                throw new Exception("Ошибка получения значения");
                                            d = d / TM;
                                            vChanal[i] += d;
                                        }
                                        // Rows are written only for lines that start with quality
                                        // 100. Values of lines rated 201 stay in vChanal and are
                                        // added into the next line that is written.
                                        if (typeG == 100)
                                        {
                                            // A repeated timestamp downgrades the line to 201, but
                                            // its rows are still written, carrying that mark.
                                            if (oldDt == dt) //если время совпадает с временем предыдущей строки (какой-то глюк)
                                                typeG = 201; // присваеваем плохие данные
                                            // After the hour step-back further down, on a day
                                            // Functions.SummerToWinter reports, intervals 7 and 8
                                            // are written with ZON 1.
                                            if (!firstZon && (HZ == 7 || HZ == 8) && Functions.SummerToWinter(dt))
                                                ZON = 1;
                                            else
                                                ZON = 0;
                                            for (int i = 1; i <= sv1; i++)
                                            {
                                                queryResult[cnt++] = MainVar.MakeExecSQL("AddToData", idFider + ",'" + dt.ToString(MainVar.cDTime) + "'," + vChanal[i].ToString() + ",1,1," + (vKanal[i - 1]) + ",29," + ZON + ",255," + typeG + "," + HZ);
                                                vChanal[i] = 0;
                                            }
                                        }
                                        else
                                        {
                                            // если строка имеет дату можно вытащить её
                                            string sNextLine = GetLineByNum(Buf, len, begStr + 1);
                                            // A line rated 201 that is followed by a 16-character
                                            // timestamp line takes its time from that line. Both
                                            // lines are skipped, and dt does not advance by an
                                            // interval.
                                            if ((sNextLine.Length == 16) && (sNextLine[0] == '(') && (sNextLine[sNextLine.Length - 1] == ')'))
                                            {
                                                int mi03 = Int32.Parse(sNextLine.Substring(13, 2));
                                                if (mi03 % intervalP2 != 0) // если минуты не кратны интервалу профиля
                                                    mi03 = (mi03 / intervalP2) * intervalP2;
                                                dt = new DateTime(2000 + Int32.Parse(sNextLine.Substring(1, 2)),
                                                                    Int32.Parse(sNextLine.Substring(4, 2)),
                                                                    Int32.Parse(sNextLine.Substring(7, 2)),
                                                                    Int32.Parse(sNextLine.Substring(10, 2)), mi03, 0);
                                                oldDt = dt;
                                                begStr += 2; // т.к. еще одну строку прочитали
                                                continue;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        begStr++;
                                        continue;
                                    }
                                }
                                // After each data line dt moves one interval ahead. The first time
                                // interval 8 is passed on a SummerToWinter day, dt steps back an
                                // hour so that hour is counted again, and firstZon turns false.
                                dt = dt.AddMinutes(intervalP2);
                                if (firstZon && ZON == 0 && HZ == 8 && Functions.SummerToWinter(dt))
                                {
                                    dt = dt.AddHours(-1);
                                    firstZon = false;
                                }
                            }
                            begStr++;
                        }
                    }
                    else
                        throw new Exception(Properties.CommonResource.logReadProfileError);
                    ExecSqls();
                    if (cnt > 0)
                        GetGrOK = true;
                    // ZBVers 1 asks for two days at once. When the parsed rows reached at least
                    // two days past actGr, the next request starts two days later; otherwise it
                    // starts the next day.
                    if (isIntep && dt.Date > actGr.Date)
                        if ((dt - actGr).TotalDays >= 2)
                            actGr = actGr.AddDays(2).Date;
                        else
                            actGr = actGr.AddDays(1).Date;
                    else
                        actGr = actGr.AddDays(1).Date;
                } while (actGr.Date <= DateTime.Today);
            }
            catch (Exception ex)
            {
                string msg = Capt + Properties.CommonResource.cReadError;
                throw WWErrors.CatchException(ex, true, true, msg);
            }
            finally
            {
                if (handshake)
                    SendCloseSession();
            }
        }

        /// <summary>
        /// Only clears the session flag; nothing is sent to the meter.
        /// </summary>
        public override void Close()
        {
            handshake = false;
        }

        private void GetLogEventData()
        {
            // Only logs that reading the event log is not implemented.
            WWErrors.ToConsole("Чтение журнала событий не реализовано", this);
        }

        /// <summary>
        /// Чтение получасовок
        /// </summary>
        public override void LoadProfileData()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadProfileData, this);
            GetProfileData();
        }

        /// <summary>
        /// Чтение архивных значений 
        /// </summary>
        public override void LoadArchiveData()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveData, this);
            GetArhiveData();
        }

        /// <summary>
        /// Чтение текущих показаний
        /// </summary>
        public override void LoadEnergyParam()
        {
            // Any exception from reading current values is swallowed here and not reported
            // further.
            try
            {
                WWErrors.ToConsole(Properties.CommonResource.logLoadEnergyParam, this);
                GetInstantaneousReadings(); // Получаем текущие показания
            }
            catch { }
        }

        /// <summary>
        /// Чтение журнала событий
        /// </summary>
        public override void LoadLogEventData()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadLogEventData, this);
            GetLogEventData();
        }

    }
}
