/*
 * Drives one electricity meter over a serial link. A sign-on exchange identifies the meter and may
 * negotiate a new baud rate; framed commands then read or set its clock and pull billing readouts,
 * load-profile records and quality records. Those records become AddToData or AddToQuality SQL
 * calls that ExecSqls writes. Outgoing commands pass through Convert7to8, which adds a parity bit
 * 7, and ReadData strips bit 7 from replies before SendCommand checks their trailing CRC.
 * HandShakeRemoute sets the shared handshake, vers, needSpeed and needSpeedChar state before any
 * command, and SendCloseSession clears handshake. The archive, profile and quality readers each
 * open and close their own session and leave the reply in the shared Buf/bufLen fields for the
 * line, name and bracket parsers.
 */
using System;
using System.Collections;
using System.Data;
using System.Threading;

namespace ARM
{
    /// <summary>
    /// Meter driver whose entry points are the overrides HandShake, SetTime, GetTime and Close,
    /// plus the Load* methods at the end of the class.
    /// </summary>
    public class ProMeter : MeterDevice
    {
        /// <summary>
        /// Control bytes of the framing. SOH opens a command and STX its data. ETX ends the data
        /// and is followed by two check bytes and EOT. ACK and NAK come back as single-byte
        /// replies.
        /// </summary>
        private const char SOH = (char)0x01;
        private const char STX = (char)0x02;
        private const char ETX = (char)0x03;
        private const char EOT = (char)0x04;
        private const char ACK = (char)0x06;
        private const char NAK = (char)0x15;
        private const char CR = (char)0x0d;
        private const char LF = (char)0x0a;

        /// <summary>
        /// Meter model set by the handshake: PRO4343 once a sign-on reply contains "CWI" after
        /// position 0, and NONE again when a reply lacks it.
        /// </summary>
        private enum PRO_Type { NONE = -1, PRO4343 = 0 };

        /// <summary>
        /// True when the last handshake began with the port at 300 baud. It makes the next
        /// handshake drop back to 300, and it makes SendCommand switch to needSpeed after its first
        /// write.
        /// </summary>
        private bool start300;

        /// <summary>
        /// Takes the call address from the CallNum column, falling back to Nmeter when the column
        /// is missing or empty. An empty passw column gives the password "0000", which GetPW pads
        /// to "00000000".
        /// </summary>
        public ProMeter(IDataReader myRead, Connect con) : base(myRead, con)
        {
            try { nCall = myRead["CallNum"].ToString(); }
            catch { nCall = ""; }

            if (nCall == "") { nCall = Nmeter; }

            if (myRead["passw"].ToString() == "") { this.password = "0000"; }
        }

        /// <summary>
        /// Reply buffer and its filled length, shared by the archive, profile and quality readers.
        /// ReadData may hand back a new or larger array through ref.
        /// </summary>
        char[] Buf;
        int bufLen;

        /// <summary>
        /// Set to true only by GetProfileData, when the first point to read is less than five hours
        /// old, and never set back to false in this class. While it is true, profile reading uses
        /// an option-select readout instead of an R5 P.01 request, and both line parsers also stop
        /// at a "!" line.
        /// </summary>
        bool use_5hour;
        /// <summary>
        /// Maps quality-channel codes to idParam. It is loaded from sp_quality on first use and
        /// again whenever it is empty.
        /// </summary>
        Hashtable qParam = null;
        /// <summary>
        /// Counts GetProfileData calls; LoadAutoreadProfile reads the profile only while this is
        /// still 0.
        /// </summary>
        int stepNum = 0;

        #region Низкоуровневые функции

        /// <summary>
        /// Reads one reply into buffer and returns its length. A lone ACK or NAK as the first byte
        /// ends the read at length 1. Otherwise bytes are taken until ETX, then three more. The
        /// first byte waits up to tim ms and each later byte tim/2. A timeout or port error is
        /// swallowed, so the result is whatever arrived, or 0 if nothing did.
        /// </summary>
        private int ReadData(uint tim, ref char[] buffer)
        {
            // A null buffer gets 1024 chars; the caller keeps the new array through ref.
            if (buffer == null) { buffer = new char[1024]; }
            int i = 0;
            byte[] b = new byte[1];
            try
            {
                comPort.Read(tim, b, 1);
                buffer[0] = (char)b[0];//читаем первый символ
                i = 1;
                if (buffer[0] == ACK || buffer[0] == NAK) { return 1; }
                while (b[0] != ETX)
                {
                    comPort.Read(tim / 2, b, 1);
                    buffer[i] = (char)b[0];
                    i++;
                    // Grows the array before fewer than four free slots remain, so the ETX and the
                    // three bytes read after it fit without another check.
                    if (i >= buffer.Length - 4)
                    {
                        Array.Resize(ref buffer, buffer.Length * 2);
                    }
                }
                // isCorrectCRC16 later reads the first two of these three bytes as the CRC16 low
                // and high bytes, and SendCommand expects the last one to be EOT.
                if (b[0] == ETX)
                {
                    comPort.Read(tim / 2, b, 1);
                    buffer[i] = (char)b[0]; i++;//читаем BCC
                    comPort.Read(tim / 2, b, 1);
                    buffer[i] = (char)b[0]; i++;//читаем CRC
                    comPort.Read(tim / 2, b, 1);
                    buffer[i] = (char)b[0]; i++;//читаем EOT
                }
            }
            catch { }
            // Bit 7 is cleared over the whole array, not only the i bytes read, so parsing and the
            // CRC check never see it.
            if (i > 0) ConvertChar8to7(ref buffer);
            if (useDump)
            {
                WWErrors.ToConsole("R<- " + ReplaceNotReadChar(buffer, i));
            }
            // A framed reply that ends in EOT is acknowledged with one ACK. Lone ACK/NAK replies
            // returned earlier, so they skip the bit-7 strip, the dump and this ACK.
            if (i > 0 && buffer[i - 1] == EOT)
            {
                comPort.Write(WriteTimeout, DelayHD, new byte[] { (byte)ACK });
            }
            return i;
        }
        /// <summary>
        /// Builds the dump text for the first len chars. Control chars below decimal 21, other than
        /// CR and LF, become "&lt;XX&gt;" in hex, so STX 0x02 shows as "&lt;02&gt;". Replace swaps
        /// every copy of that char at once, and the index then walks on through the lengthened
        /// string.
        /// </summary>
        private static string ReplaceNotReadChar(char[] buf, int len)
        {
            string s = new string(buf, 0, len);
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] < 21 && s[i] != '\n' && s[i] != '\r')
                    s = s.Replace(s[i].ToString(), string.Format("<{0:X2}>", (int)s[i]));
            }
            return s;
        }

        /// <summary>
        /// Delegates to HandShakeRemoute; repeat is the number of sign-on attempts.
        /// </summary>
        public override void HandShake(int repeat)
        {
            HandShakeRemoute(repeat);
        }

        /// <summary>
        /// Nothing to set here; speed changes happen inside HandShakeRemoute and SendCommand.
        /// </summary>
        public override void SetConnectParameters() { }

		/// <summary>
		/// Sets bit 7 so each byte carries an even number of 1 bits. tab holds 1 for nibbles with
		/// an even bit count, so tab[low]^tab[high] is 1 exactly when the byte has an odd count.
		/// For example, 0x37 has five 1 bits: tab[7]=0 and tab[3]=1 give 1, so it goes out as 0xB7.
		/// </summary>
		private byte[] Convert7to8(params byte[] buf) //переводим 7разрядные байты в 8разрядные
        {
            //Список в котором мы определим какие позиции
            //битов в результирующем байте
            //будут использоваться для вычисления контрольной суммы (xor),
            //для определения необходимости установки нового бита
            byte[] tab=new byte[]{
                1, 0, 0, 1, 0, 1, 1, 0, 0, 1, 1, 0, 1, 0, 0, 1
            };
            byte[] outBuf = new byte[buf.Length];
            for(int i=0;i<buf.Length;i++)
            {
                if((tab[buf[i]&0x0f]^tab[buf[i]>>4])==1) /*вернет 1 (true) или 0 (false)*/ 
                    //старший бит для данного байта равен 1 если xor вернул 1 (true).
                    outBuf[i] = (byte)(buf[i] | 0x80); //старший бит равен 1
                else
                    outBuf[i] = buf[i]; //старший бит равен 0
            }
            return outBuf;
        }

        /// <summary>
        /// Clears bit 7 of every char in buf across its full length, unused slots included.
        /// </summary>
        private void ConvertChar8to7(ref char[] buf)
        {
            for (int i = 0; i < buf.Length; i++)
            {
                buf[i] = (char)(buf[i] & 0x7f);
            }
        }

        /// <summary>
        /// String form of the same bit-7 strip, used on the sign-on reply, which is built up one
        /// char at a time.
        /// </summary>
        private string ConvertStr8to7(string buf)
        {
            string s = "";
            for (int i = 0; i < buf.Length; i++)
            {
                s += ((char)((byte)buf[i] & 0x7f)).ToString();
            }
            return s;
        }

        /// <summary>
        /// Takes the digit right after "/CWI" in the sign-on reply as a speed code, sets
        /// needSpeedChar to it and returns the baud rate; "/CWI5" gives '5' and 9600. If "/CWI" is
        /// absent or followed by a non-digit, or the reply ends right after it (the index error is
        /// caught), the result falls back to '3' and 2400.
        /// </summary>
        private uint StrNumToBoudRate(string strM)
        {
            try
            {
                int numba = strM.IndexOf("/CWI");
                char ls = '#';
                if (numba >= 0)
                    ls = strM[numba + 4];

                switch (ls)
                {
                    case '0': needSpeedChar = '0'; return 300;
                    case '1': needSpeedChar = '1'; return 600;
                    case '2': needSpeedChar = '2'; return 1200;
                    case '3': needSpeedChar = '3'; return 2400;
                    case '4': needSpeedChar = '4'; return 4800;
                    case '5': needSpeedChar = '5'; return 9600;
                    case '6': needSpeedChar = '6'; return 19200;
                    case '7': needSpeedChar = '7'; return 38400;
                    case '8': needSpeedChar = '8'; return 57600;
                    case '9': needSpeedChar = '9'; return 115200;
                    default: break;
                }
            }
            catch { }
            needSpeedChar = '3';
            return 2400;
        }

        #endregion //низкоуровневые функции

        #region Сетевые команды

        /// <summary>
        /// Negotiated speed and its code digit. The digit goes into every option-select command
        /// (ACK, '0', needSpeedChar, mode), and the speed is what SendCommand switches to when
        /// leaving 300 baud. Both stay at 2400 and '3' unless a 300-baud handshake reads another
        /// code.
        /// </summary>
        uint needSpeed = 2400; char needSpeedChar = '3';
        DateTime dt_empty = new DateTime(1996, 1, 1, 0, 0, 0, 0);
        PRO_Type vers = PRO_Type.NONE;
        /// <summary>
        /// Daylight flag, '0' or '1', put in front of every date or time sent to the meter. Only
        /// BufToDate changes it, and only to '1'.
        /// </summary>
        char isSummerDate = '0';

        /// <summary>
        /// Signs on unless handshake is already set. Each of up to repeat attempts sends "/?" +
        /// address + "!" CRLF and accepts a reply of at least 10 chars with "CWI" after position 0;
        /// a failed attempt is just counted. Success sets vers, handshake and, after a 300-baud
        /// start, needSpeed. Running out of attempts, including repeat 0, throws a wrapped
        /// connection error.
        /// </summary>
        public void HandShakeRemoute(int repeat)
        {
            try
            {
                if (handshake)
                {
                    return;
                }
                int i = 0;
                string s = "";
                // Waits 2 s before signing on again to a meter already identified in an earlier
                // session.
                if(vers != PRO_Type.NONE) Thread.Sleep(2000);
                bool f = true;
                // A session that began at 300 baud left the port at needSpeed, so it is put back
                // to 300 and this sign-on goes out at the same rate as the last one.
                if (start300 && comPort is SerialPort2 && ((SerialPort2)comPort).BaudRate != 300)
                {
                    WWErrors.ToConsole("Переход на скорость 300", this);
                    ((SerialPort2)comPort).SetBoudRate(300);
                }
                while (i < repeat)
                {
                    // Only the first attempt records whether the port is at 300 and sends the two
                    // lead-in bytes followed by a 400 ms pause; retries send only the sign-on.
                    if (f)
                    {
                        if (comPort is SerialPort2) start300 = ((SerialPort2)comPort).BaudRate == 300;
                        comPort.Write(WriteTimeout, DelayHD, Convert7to8(0x37, 0x37));
                        Thread.Sleep(400);
                    }

                  

                    // One-digit addresses are zero-padded ("7" becomes "07"), and nCall keeps the
                    // padded value.
                    if (nCall.Length == 1) nCall = "0" + nCall;

                    s = "/?" + nCall + "!\r\n";
                    // The text is encoded with Device.CodePage and then given the parity bit like
                    // every command.
                    comPort.Write(WriteTimeout, DelayHD, Convert7to8(System.Text.Encoding.GetEncoding(Device.CodePage).GetBytes(s)));
                    Thread.Sleep(200);
                    f = false;
                    try
                    {
                        // Bit 7 is stripped before the checks. An empty reply, one shorter than 10
                        // chars, or one without "CWI" after position 0 throws, and the catch below
                        // turns that into one more attempt.
                        s = ConvertStr8to7(comPort.Read(ReadTimeout));
                        if (string.IsNullOrEmpty(s))
                        {
                            WWErrors.ToConsole(ARM.Properties.CommonResource.logNoAnswerFromMeter);
                            throw new Exception(ARM.Properties.CommonResource.logNoAnswerFromMeter);
                        }

                        if (s.Length < 10) throw new Exception(ARM.Properties.CommonResource.cHandshakeFail + s);


                        
                     if (s.IndexOf("CWI") > 0){	
                    	if (vers == PRO_Type.NONE) WWErrors.ToConsole("Счетчик прислал - " + s);

                   		vers = PRO_Type.PRO4343;
                   	}  
                    else
                    {
                        vers = PRO_Type.NONE;
                        WWErrors.ToConsole("Счетчик прислал - " + s);
                        WWErrors.ToConsole("Ошибка: Неизвестный тип счетчика.");
                        throw new Exception("Ошибка: Неизвестный тип счетчика");
                    }

                        // The speed code is read only when the session started at 300 baud;
                        // otherwise needSpeed keeps its previous value.
                        if (start300) needSpeed = StrNumToBoudRate(s);

                        break;
                    }
                    catch
                    {
                        i++;
                    }
                }
                // i reaches repeat only when no attempt broke out of the loop, and with repeat 0
                // that happens at once.
                if (i == repeat) { throw new Exception(ARM.Properties.CommonResource.cHandshakeNoAnswer + s); }
                handshake = true;
            }
            catch (Exception e)
            {
                string s = Capt + ARM.Properties.CommonResource.cConnectionError;
                throw WWErrors.CatchException(e, true, true, s);
            }
        }

        /// <summary>
        /// Copies len chars into bytes and runs Functions.CRC16 over them; isCorrectCRC16 calls it
        /// with start 0.
        /// </summary>
        private ushort CRC16(char[] buf, int start, int len)
        {
            byte[] b = new byte[len];
            for (int i = start; i < len + start; i++)
                b[i] = (byte)buf[i];
            return Functions.CRC16(b, 0, len);
        }

        /// <summary>
        /// Returns the CRC16 of s as two chars in BitConverter byte order, low byte first on
        /// little-endian hosts. SendCommand appends them after ETX, so they pass through
        /// Device.CodePage and Convert7to8 with the rest of the frame.
        /// </summary>
        private string CRC16Str(string s)
        {
            byte[] b = new byte[s.Length];
            for (int i = 0; i < s.Length; i++)
                b[i] = (byte)s[i];
            byte[] crc = BitConverter.GetBytes(Functions.CRC16(b, 0, b.Length)); //calculate and convert CRC to bytes
            return ((char)crc[0]).ToString()+((char)crc[1]).ToString(); //return CRC as string
        }

        /// <summary>
        /// Expects a frame that runs from Buf[0] through ETX, then two CRC bytes, then EOT at
        /// len-1. The CRC is recomputed over the first len-3 chars and compared with bit 7 masked
        /// off each byte, so a computed 0x9AC3 is compared as 0x1A43. Frames shorter than 3 fail.
        /// </summary>
        private bool isCorrectCRC16(char[] Buf, int len)
        {
            if (len < 3) return false;
            ushort crcInFrame = System.BitConverter.ToUInt16(new byte[] { (byte)Buf[len - 3], (byte)Buf[len - 2] }, 0);
            ushort crcIsFrame = CRC16(Buf, 0, len - 3);
            // ReadData strips bit 7 of every byte, the CRC bytes too
            return crcInFrame == (crcIsFrame & 0x7F7F);
        }

        /// <summary>
        /// Sends one command and reads its reply into Buf and len. With an empty index it goes out
        /// as plain text plus CRLF, as option selects do. Otherwise it is framed, so ("R5",
        /// "0.9.1()") becomes SOH "R5" STX "0.9.1()" ETX, CRC16, EOT. It returns true for a lone
        /// ACK or an EOT-ended reply with a matching CRC. No reply, a NAK or a bad frame throws, so
        /// it never returns false.
        /// </summary>
        private bool SendCommand(string command, string index, ref char[] Buf, ref int len)
        {
            string s = "";
            if (index == "") s = command + "\r\n";
            else
            {
                s = SOH + command + STX + index + ETX;
                s += CRC16Str(s) + EOT;

            }

            string tmp = "";
            byte[] b = Convert7to8(System.Text.Encoding.GetEncoding(Device.CodePage).GetBytes(s));
            comPort.Write(WriteTimeout, DelayHD, b);
            // For the first command after a 300-baud sign-on, the port moves to needSpeed after a
            // 250 ms pause. Later commands find it already switched.
            if (start300 && comPort is SerialPort2 && ((SerialPort2)comPort).BaudRate == 300)
            {
                Thread.Sleep(250);
                ((SerialPort2)comPort).SetBoudRate(needSpeed);
                WWErrors.ToConsole(ARM.Properties.CommonResource.logChangeSpeedX + needSpeed.ToString(), this);
            }

            // R5 requests get an extra second before the read when ReadTimeout is under 2000 ms.
            if (command == "R5")
            {
                if (ReadTimeout < 2000) Thread.Sleep(1000);
            }

            len = ReadData(ReadTimeout, ref Buf);
            // With nothing read, handshake is cleared so that the next call signs on again.
            if (len <= 0)
            {
                handshake = false;
                throw new Exception(ARM.Properties.CommonResource.cNoDataCommand + command + " " + index + ")");
            }
            if (len == 1 && Buf[0] == ACK) { return true; }
            if (len == 1 && Buf[0] == NAK) { throw new Exception("Ошибка - Команда " + command + " " + index + ARM.Properties.CommonResource.cNotSupportedOrRejected); }
            if (Buf[len - 1] == EOT && isCorrectCRC16(Buf, len)) { return true; }
            // Leftover input is discarded before the CRC error is raised.
            ClearInputData();
            throw new Exception("Ошибка проверки контрольной суммы(CRC) " + tmp);
        }

        /// <summary>
        /// Same exchange as the overload above, but the two check bytes after ETX are crc1 and crc2
        /// from the caller instead of a computed CRC16. GetTime uses it with fixed bytes.
        /// </summary>
        bool SendCommand(string command, string index, ref char[] Buf, ref int len, byte crc1, byte crc2)
        {
            string s = "";
            s = SOH + command + STX + index + ETX;
            s += ((char)crc1).ToString() + ((char)crc2).ToString();
            s += EOT;

            string tmp = "";
            byte[] b = Convert7to8(System.Text.Encoding.GetEncoding(Device.CodePage).GetBytes(s));
            comPort.Write(WriteTimeout, DelayHD, b);
            if (start300 && comPort is SerialPort2 && ((SerialPort2)comPort).BaudRate == 300)
            {
                Thread.Sleep(250);
                ((SerialPort2)comPort).SetBoudRate(needSpeed);
                WWErrors.ToConsole(ARM.Properties.CommonResource.logChangeSpeedX + needSpeed.ToString(), this);
            }

            if (command == "R5")
            {
                if (ReadTimeout < 2000) Thread.Sleep(1000);
            }

            len = ReadData(ReadTimeout, ref Buf);
            if (len <= 0)
            {
                handshake = false;
                throw new Exception(ARM.Properties.CommonResource.cNoDataCommand + command + " " + index + ")");
            }
            if (len == 1 && Buf[0] == ACK) { return true; }
            if (len == 1 && Buf[0] == NAK) { throw new Exception("Ошибка - Команда " + command + " " + index + ARM.Properties.CommonResource.cNotSupportedOrRejected); }
            if (Buf[len - 1] == EOT && isCorrectCRC16(Buf, len)) { return true; }
            ClearInputData();
            throw new Exception("Ошибка проверки контрольной суммы(CRC) " + tmp);
        }

        #endregion Сетевые команды

        #region Функции работы со строками

        /// <summary>
        /// Parses YYMMDD at Buf[start..start+5] as a 20xx date. The char just before start is the
        /// meter's daylight flag: '1' sets isSummerDate, and '0' leaves it unchanged. Thus
        /// "1240315" beginning at start-1 gives 2024-03-15 and isSummerDate '1'.
        /// </summary>
        DateTime BufToDate(char[] Buf, int start)
        {
            if (start > 0 && Buf[start - 1] == '1') isSummerDate = '1';
            int y, m, d;
            y = int.Parse(Buf[start].ToString() + Buf[start + 1].ToString()) + 2000;
            m = int.Parse(Buf[start + 2].ToString() + Buf[start + 3].ToString());
            d = int.Parse(Buf[start + 4].ToString() + Buf[start + 5].ToString());
            return new DateTime(y, m, d, 0, 0, 0);
        }

        /// <summary>
        /// Parses hhmmss at start onto the date part of dt, so "143005" on 2024-03-15 gives
        /// 14:30:05.
        /// </summary>
        DateTime BufToTime(char[] Buf, int start, DateTime dt)
        {
            int h, m, s;
            h = int.Parse(Buf[start].ToString() + Buf[start + 1].ToString());
            m = int.Parse(Buf[start + 2].ToString() + Buf[start + 3].ToString());
            s = int.Parse(Buf[start + 4].ToString() + Buf[start + 5].ToString());
            return new DateTime(dt.Year, dt.Month, dt.Day, h, m, s);
        }

        /// <summary>
        /// Reads a 13-char stamp: a flag char, then YYMMDDhhmmss; "0240315143000" gives 2024-03-15
        /// 14:30:00. An all-zero date returns DateTime.MinValue. Flag '2' applies ToLocalTime,
        /// which treats the unspecified-kind value as UTC.
        /// </summary>
        DateTime BufToDateTime(string Buf, int start)
        {
            int yy, mm, dd, hh, min, ss;
            yy = int.Parse(Buf[start + 1].ToString() + Buf[start + 2].ToString()) + 2000;
            mm = int.Parse(Buf[start + 3].ToString() + Buf[start + 4].ToString());
            dd = int.Parse(Buf[start + 5].ToString() + Buf[start + 6].ToString());
            hh = int.Parse(Buf[start + 7].ToString() + Buf[start + 8].ToString());
            min = int.Parse(Buf[start + 9].ToString() + Buf[start + 10].ToString());
            ss = int.Parse(Buf[start + 11].ToString() + Buf[start + 12].ToString());
            if (yy == 2000 && mm == 0 && dd == 0) return DateTime.MinValue;
            DateTime res = new DateTime(yy, mm, dd, hh, min, ss);
            if (Buf[start] == '2') res = res.ToLocalTime();
            return res;
        }

        /// <summary>
        /// Returns the integer inside the num-th "(...)" group, so num 3 of "P.01(a)(b)(30)" gives
        /// 30. The search starts at index 1. A missing group, a bounds error or a parse error
        /// returns 0.
        /// </summary>
        private int BufToInt(string sBuf, int num)
        {
            try
            {
                int i = 0;
                for (int j = 0; j < num; j++)
                {
                    i = sBuf.IndexOf('(', i + 1);
                    if (i < 0) { return 0; }

                }
                int h = sBuf.IndexOf(')', i + 1);
                return int.Parse(sBuf.Substring(i + 1, h - i - 1));
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Parses len chars from start as hex, so "00000028" gives 40. It throws on non-hex text or
        /// a string that is too short.
        /// </summary>
        private int BufHexToInt(string Buf, int start, int len)
        {
            string s = "";
            for (int i = 0; i < len; i++)
            {
                s += Buf[start + i].ToString();
            }
            return int.Parse(s, System.Globalization.NumberStyles.HexNumber);
        }

        #endregion Функции работы со строками

        /// <summary>
        /// Reads the meter clock without signing on, so a session must already be open. It sends
        /// option select mode '2', then a date request with fixed check bytes, then R5 0.9.1() for
        /// the time. Both replies are read at Buf[8], with Buf[7] as the daylight flag. The session
        /// is closed only when everything succeeds; errors propagate with it still open.
        /// </summary>
        public override DateTime GetTime()
        {
            char[] Buf = null;
            int len = 0;
            if (SendCommand(ACK + "0" + needSpeedChar + "2", "", ref Buf, ref len))
            {
                DateTime dt;
                if (SendCommand("0$a0,0245", "", ref Buf, ref len, 0x45, 0x32))
                {
                    dt = BufToDate(Buf, 8);
                }
                else
                {
                    throw new Exception(ARM.Properties.CommonResource.cReadDateError);
                }
                if (SendCommand("R5", "0.9.1()", ref Buf, ref len))
                {
                    dt = BufToTime(Buf, 8, dt);
                }
                else
                {
                    throw new Exception(ARM.Properties.CommonResource.cReadTimeError);
                }
                SendCloseSession();
                return dt;
            }
            else
            {
                throw new Exception(ARM.Properties.CommonResource.cReadDateTimeError);
            }
        }

        /// <summary>
        /// Left-pads password with zeros to eight chars, so "1234" gives "00001234". Empty gives
        /// eight zeros, and longer passwords are sent unchanged.
        /// </summary>
        string GetPW()
        {
            if (password == "") return "00000000";
            string pw = this.password;
            for (int i = 0, countNull = (8 - password.Length); i < countNull; i++)
            {
                pw = "0" + pw;
            }
            return pw;
        }

        /// <summary>
        /// Writes the meter clock in one session: sign-on, a fixed byte sequence, P1 with the
        /// padded password, W5 0.9.2 with the date, then W5 0.9.1 with the time. Each W5 must be
        /// answered by a lone ACK. Any other outcome throws, closes the session and rethrows as a
        /// sync error.
        /// </summary>
        public override void SetTime(DateTime newTime)
        {
            HandShakeRemoute(Repeat);
            if (!handshake) return;

            try
            {
                // The meter is given newTime + 8 s, and the same value is logged on success.
                DateTime d = newTime.AddSeconds(8);
                char[] Buf = null;
                int len = 0;
                bool f = false;
                // Written directly with parity. The reply is read within 800 ms but never checked.
                comPort.Write(WriteTimeout, DelayHD, Convert7to8(0x06, 0x30, 0x35, 0x31, 0x0d, 0x0a));
                len = ReadData(800, ref Buf);
                if (vers == PRO_Type.PRO4343)
                    if (!SendCommand("P1", "(" + GetPW() + ")", ref Buf, ref len))
                    {
                        WWErrors.ToConsole("Ошибка. Пароль не принят!");
                        throw new Exception("");
                    }


                // Builds two-digit fields, so 2024-03-05 09:07:02 becomes "240305" and "090702".
                // Each string is prefixed with isSummerDate, which only GetTime may have changed.
                string yy = (d.Year - 2000).ToString(); if (yy.Length == 1) yy = "0" + yy;
                string mm = d.Month.ToString(); if (mm.Length == 1) mm = "0" + mm;
                string dd = d.Day.ToString(); if (dd.Length == 1) dd = "0" + dd;
                string hh = d.Hour.ToString(); if (hh.Length == 1) hh = "0" + hh;
                string mn = d.Minute.ToString(); if (mn.Length == 1) mn = "0" + mn;
                string ss = d.Second.ToString(); if (ss.Length == 1) ss = "0" + ss;
                if (vers == PRO_Type.PRO4343)
                {
                    string s1 = isSummerDate + yy + mm + dd;
                    string s2 = isSummerDate + hh + mn + ss;
                    f = SendCommand("W5", "0.9.2(" + s1 + ")(" + GetPW() + ")", ref Buf, ref len);
                    // The time is written only after the date write was answered by exactly one
                    // ACK byte.
                    if (f && len == 1 && Buf[0] == ACK)
                    {
                        f = SendCommand("W5", "0.9.1(" + s2 + ")(" + GetPW() + ")", ref Buf, ref len);
                        if (!f || len != 1 || Buf[0] != ACK)
                        { throw new Exception(""); }
                    }
                    else
                    { throw new Exception(""); }
                }
                if (f)
                {
                    WWErrors.ToConsole("Новое время установлено - " + d.ToString(MainVar.cDTime));
                }
                else { throw new Exception(""); }
            }
            catch (Exception e)
            {
                SendCloseSession();
                throw WWErrors.CatchException(e, true, true, Capt + ARM.Properties.CommonResource.cSyncTimeError + e.Message);
            }
            SendCloseSession();
        }

        /// <summary>
        /// Only signs on; nothing is measured and the session stays open.
        /// </summary>
        void GetMeashurement()
        {
            HandShakeRemoute(Repeat);
        }


        public override void Close()
        {
            SendCloseSession();
        }

        /// <summary>
        /// Sends the end-of-session frame only while handshake is set. The flag is cleared first,
        /// so a catch followed by a finally sends it once. The frame is a fixed byte sequence in
        /// the SOH, STX, ETX, two check bytes, EOT layout. Write and read errors are ignored.
        /// </summary>
        void SendCloseSession()
        {
            if (handshake)
            {
                handshake = false;
                try
                {
                    comPort.Write(WriteTimeout, DelayHD, Convert7to8(0x01, 0x30, 0x24, 0x74, 0x30, 0x2c, 0x30, 0x32, 0x32, 0x35, 0x02, 0x03, 0x46, 0x33, 0x04));
                    byte[] b = new byte[1];
                    // One reply byte is awaited and discarded.
                    comPort.Read(ReadTimeout, b, 1, true);
                }
                catch { }
            }
        }

        /// <summary>
        /// Counts matches of pod_str in str with a running match counter. A match is counted when
        /// the char after it is examined, and a mismatch restarts matching at the next char.
        /// GetArhiveData uses it to count "0.1.2*" stamps, which are followed by an index and a
        /// bracket in the readout.
        /// </summary>
        private static int HowOccurrences(string str, string pod_str)
        {
            int result = 0;
            int res = 0;
            int index = 0;
            for (int i = 0; i < str.Length; i++)
            {
                if (index == pod_str.Length) index = 0;
                if (res == pod_str.Length)
                {
                    res = 0;
                    result++;
                }
                if (str[i] == pod_str[index])
                {
                    res++;
                    index++;
                }
                else
                {
                    res = 0;
                    index = 0;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads billing values from one full readout and queues AddToData rows. Each stored
        /// billing period newer than the last saved date gets a block, and current values, stamped
        /// now, get a final block. For each of tariffs 1 to 4, the total comes from "T.8.0" and the
        /// parts from "T.8.1" to "T.8.3", each with the period suffix. GetAuOK is set when any row
        /// was queued, and the session is closed afterwards and on errors.
        /// </summary>
        void GetArhiveData()
        {
            try
            {
                double[] A = new double[4], Aplus = new double[4], Aminus = new double[4], R = new double[4];

                // countDays here only sizes queryResult, at 28 slots per day plus two; the loop
                // count below comes from the readout instead.
                DateTime startTime = GetLastDataBilling(IdDevice, PortID);
                int countDays = (int)(DateTime.Now - startTime).TotalDays;
                if (countDays < 0) countDays = -1;

                DateTime dt = DateTime.Now;
                DateTime d = dt;

                queryResult = new string[(countDays + 2) * 28];
                int sqlResultIndex = 0;


                bool send; int tarifCount = 4;
                // vers is tested before HandShakeRemoute sets it. On a first session it is still
                // NONE, so readout mode '3' is asked instead of mode '0'.
                if (vers == PRO_Type.PRO4343)
                {
                    HandShakeRemoute(Repeat);
                    if (!handshake) return;
                    WWErrors.ToConsole(Capt + " " + ARM.Properties.CommonResource.logGetReadings);
                    send = SendCommand(ACK + "0" + needSpeedChar + "0", "", ref Buf, ref bufLen);
                }
                else
                {
                    HandShakeRemoute(Repeat);
                    if (!handshake) return;
                    send = SendCommand(ACK + "0" + needSpeedChar + "3", "", ref Buf, ref bufLen);
                }


                if (send)
                {
                    string rez = new string(Buf, 0, bufLen);
                    // depth is the number of "0.1.2*NN" stamps and index is the NN of the first
                    // one. A missing or non-numeric index leaves 0.
                    int depth = HowOccurrences(rez, "0.1.2*");
                    int index = 0;
                    try
                    {
                        index = int.Parse(rez.Substring(rez.IndexOf("0.1.2*") + 6, 2));
                    }
                    catch { }
                    bool ecatMeterVal = false;
                    // A readout with no stamps but a "0.1.0(" counter is handled as a single
                    // period, indexed by that counter and dated the first of the current month.
                    if (depth == 0 && index == 0 && (rez.IndexOf("0.1.0(") > 0))
                    {
                        string res = GetValByName(rez, "0.1.0");
                        if (res != "")
                        {
                            index = int.Parse(res);
                            depth = 1;
                            ecatMeterVal = true;
                        }
                    }
                    // countDays now drives the loop: periods depth-1 down to 0, then -1 for
                    // current values.
                    countDays = depth - 1;
                    string ind = "";
                    for (int i = countDays; i >= -1; i--)
                    {
                        A[0] = Aplus[0] = Aminus[0] = R[0] = 0;
                        A[1] = Aplus[1] = Aminus[1] = R[1] = 0;
                        A[2] = Aplus[2] = Aminus[2] = R[2] = 0;
                        A[3] = Aplus[3] = Aminus[3] = R[3] = 0;
                        if (i == -1)
                        {
                            WWErrors.ToConsole(Capt + " " + ARM.Properties.CommonResource.logCurrentReadings);
                            ind = "";
                            d = dt;
                        }
                        else
                        {
                            // Period suffixes count back modulo 100 from index, oldest first. With
                            // index 5 and depth 3, i = 2, 1, 0 give "*03", "*04", "*05"; index 1
                            // with i 2 wraps to "*99".
                            int pos = 100 - i + index;
                            if (pos >= 100) pos -= 100;
                            if (pos < 10)
                            {
                                ind = "*0" + pos.ToString();
                            }
                            else
                            {
                                ind = "*" + pos.ToString();
                            }
                            if (ecatMeterVal)
                            {
                                d = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                            }
                            else
                            {
                                // A missing or all-zero stamp skips the period.
                                string s = GetValByName(rez, "0.1.2" + ind);
                                if (s == "" || s == "0000000000000")
                                    continue;
                                d = BufToDateTime(s, 0);
                            }
                            // A period is kept only if it is later than the last saved billing
                            // date and its hour and minute are zero. The row date drops the time
                            // part.
                            if (startTime >= d || d.Hour > 0 || d.Minute > 0)
                                continue;
                            d = d.Date;
                            WWErrors.ToConsole(Capt + " Получение архивных данных за " + d.ToString(MainVar.cDT));
                        }
                        string[] s1 = new string[12];
                        string q = "1:";
                        for (int tarif = 1; tarif <= tarifCount; tarif++)
                        {
                            if (tarif > 4) q = (tarif - 3).ToString() + ":";
                            // q ends up empty on every pass, so names are plain "T.8.x" plus the
                            // suffix.
                            q = "";
                            if (tarif <= 4)
                            { s1[0] = GetValByName(rez, q + tarif.ToString() + ".8.0" + ind); }
                            else { s1[0] = GetValByName(rez, q + "1.8.0" + ind); }
                            // If the tariff has no total, a warning is logged and no row is queued
                            // for it, even when its parts exist.
                            if (s1[0] == "")
                            {
                                if (tarif <= 4)
                                    WWErrors.ToConsole(Capt + " Предупреждение: Значение общего тарифа " + q + tarif.ToString() + ".8.0" + ind + " не найдено!");
                                continue;
                            }
                            if (tarif > 4)
                            {
                                double di = double.Parse(s1[0]);
                                queryResult[sqlResultIndex++] = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + d.ToString(MainVar.cDTime) + "', " + di.ToString() + ", 1, 1, " + tarif.ToString() + ", 8, 0, 255,1,0");
                                continue;
                            }
                            A[tarif - 1] = double.Parse(s1[0]);
                            s1[1] = GetValByName(rez, q + "" + tarif.ToString() + ".8.1" + ind); if (s1[1] == "")
                            {
                                Aplus[tarif - 1] = 0; Aminus[tarif - 1] = 0; R[tarif - 1] = 0;
                            }
                            else { Aplus[tarif - 1] = double.Parse(s1[1]); }
                            s1[2] = GetValByName(rez, q + "" + tarif.ToString() + ".8.2" + ind); if (s1[2] == "")
                            {
                                Aminus[tarif - 1] = 0; R[tarif - 1] = 0;
                            }
                            else { Aminus[tarif - 1] = double.Parse(s1[2]); }
                            // Missing parts count as 0. Without T.8.3, R is derived as A - (Aplus
                            // + Aminus), so A 100, Aplus 60 and Aminus 30 give R 10. Values go
                            // through double.Parse with the current culture.
                            s1[3] = GetValByName(rez, q + "" + tarif.ToString() + ".8.3" + ind); if (s1[3] == "")
                            {
                                R[tarif - 1] = A[tarif - 1] - (Aplus[tarif - 1] + Aminus[tarif - 1]);
                            }
                            else { R[tarif - 1] = double.Parse(s1[3]); }

                            // Four rows per tariff, differing in the value and in the 8,0 / 8,1 /
                            // 8,2 / 8,3 codes after the tariff number.
                            queryResult[sqlResultIndex++] = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + d.ToString(MainVar.cDTime) + "', " + A[tarif - 1].ToString() + ", 1, 1, " + tarif.ToString() + ", 8, 0, 255,1,0");
                            queryResult[sqlResultIndex++] = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + d.ToString(MainVar.cDTime) + "', " + Aplus[tarif - 1].ToString() + ", 1, 1, " + tarif.ToString() + ", 8, 1, 255,1,0");
                            queryResult[sqlResultIndex++] = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + d.ToString(MainVar.cDTime) + "', " + Aminus[tarif - 1].ToString() + ", 1, 1, " + tarif.ToString() + ", 8, 2, 255,1,0");
                            queryResult[sqlResultIndex++] = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + d.ToString(MainVar.cDTime) + "', " + R[tarif - 1].ToString() + ", 1, 1, " + tarif.ToString() + ", 8, 3, 255,1,0");
                        }
                    }
                }
                // A write error is rethrown inside the outer try, so the outer catch also receives
                // it. That catch calls SendCloseSession, which does nothing by then, and hands the
                // exception to WWErrors.CatchException a second time.
                try
                {
                    ExecSqls();
                }
                catch (Exception e1)
                {
                    SendCloseSession();
                    string s = Capt + ": Ошибка записи архивных данных в БД";
                    throw WWErrors.CatchException(e1, false, true, s);
                }
                if (sqlResultIndex > 0) GetAuOK = true;
            }

            catch (Exception e)
            {
                SendCloseSession();
                string s = Capt + ARM.Properties.CommonResource.cReadArchiveError;
                throw WWErrors.CatchException(e, true, true, s);
            }
            SendCloseSession();

        }

        /// <summary>
        /// Formats a range bound as isSummerDate + YYMMDDhhmm, or with "0000" as the time when tm
        /// is false, dropping seconds. With flag '0', 2024-03-15 14:30 gives "02403151430".
        /// </summary>
        private string DateTimeToHexStr(DateTime dt, bool tm)
        {
            string sd = (dt.Year - 2000).ToString(); if (sd.Length == 1) sd = "0" + sd;
            string sm = dt.Month.ToString(); if (sm.Length == 1) sm = "0" + sm;
            string sdd = dt.Day.ToString(); if (sdd.Length == 1) sdd = "0" + sdd;
            if (tm)
            {
                string sh = dt.Hour.ToString(); if (sh.Length == 1) sh = "0" + sh;
                string sn = dt.Minute.ToString(); if (sn.Length == 1) sn = "0" + sn;
                return (isSummerDate + sd + sm + sdd + sh + sn);
            }
            return (isSummerDate + sd + sm + sdd + "0000");

        }

        private string GetLineByNum(char[] buf, int buflen, int n)
        {
            string rez = "";
            int count = 0;
            int index = 1;
            for (int i = index; i < buflen; i++)
            {

                if (i + 1 >= buflen) { return rez; }
                if ((buf[i] == CR) && (buf[i + 1] == LF))
                {
                    count++;
                    if (count < n)
                    {
                        index = i;
                    }
                }
                if (count == n)
                {
                    if (buf[index] == CR)
                    {
                        index += 2;
                    }
                    rez = new string(buf, index, i - index);
                    return rez;
                }
            }
            return rez;
        }

        /// <summary>
        /// Same lookup as the string overload below, run over the first buflen chars of buf.
        /// </summary>
        private string GetValByName(char[] buf, int buflen, string name)
        {
            if (name == "") { return ""; }
            name += "(";
            string s = new string(buf, 0, buflen);
            int i = s.IndexOf(name);
            if (i > 0)
            {
                string s1 = "";
                int startIndex = (i + name.Length);
                while (s[startIndex] != ')' && s[startIndex] != '*')
                {
                    s1 += s[startIndex];
                    startIndex++;
                    if (startIndex >= s.Length) return "";
                    if (s[startIndex] == ')' || s[startIndex] == '*') { return s1; }
                }
            }
            else { return ""; }
            return "";
        }

        /// <summary>
        /// Returns the value after name + "(" up to the first ')' or '*', so "1.8.0" in
        /// "...1.8.0(001234.5*kWh)" gives "001234.5". A match at position 0, a missing name, an
        /// empty value or a value running to the end of the text gives "".
        /// </summary>
        private string GetValByName(string rez, string name)
        {
            if (name == "") { return ""; }
            name += "(";
            int i = rez.IndexOf(name);
            if (i > 0)
            {
                string s = "";
                int startIndex = (i + name.Length);
                while (rez[startIndex] != ')' && rez[startIndex] != '*')
                {
                    s += rez[startIndex];
                    startIndex++;
                    if (startIndex >= rez.Length) return "";
                    if (rez[startIndex] == ')' || rez[startIndex] == '*') { return s; }
                }
            }
            else { return ""; }
            return "";
        }

        /// <summary>
        /// Parses the valNum-th "(...)" group of valStr as a double with the current culture, so
        /// valNum 2 of "(1.5)(2.25)" gives 2.25. Too few groups, an empty group or an unclosed
        /// group gives 0, while non-numeric text throws.
        /// </summary>
        double GetVal(string valStr, int valNum)
        {
            double res = 0;
            string s = "";
            int brCount = 0;
            int index = 0;
            while (brCount < valNum)
            {
                if (valStr[index] == '(') brCount++;
                index++;
                if (brCount == valNum)
                {
                    while (valStr[index] != ')')
                    {
                        s += valStr[index];
                        index++;
                        if (index >= valStr.Length) return 0;
                        if (valStr[index] == ')') { return double.Parse(s); }
                    }
                }
                if (index >= valStr.Length) { return res; }

            }
            return res;
        }

        /// <summary>
        /// String form of BufToInt: returns the text of the num-th "(...)" group, or "" when the
        /// group is missing or anything fails. num 2 of "P.01(x)(y)" gives "y".
        /// </summary>
        private string BufToStr(string sBuf, int num)
        {
            try
            {
                int i = 0;
                for (int j = 0; j < num; j++)
                {
                    i = sBuf.IndexOf('(', i + 1);
                    if (i < 0) return "";
                }
                int h = sBuf.IndexOf(')', i + 1);
                return sBuf.Substring(i + 1, h - i - 1);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// True when code is not yet in chCfg, so each channel number goes only to the first
        /// channel that carries it.
        /// </summary>
        bool checkSomeCode(int code, int[] chCfg)
        {
            for (int i = 0; i < chCfg.Length; i++)
            {
                if (chCfg[i] == code) return false;
            }
            return true;
        }

        /// <summary>
        /// Maps the first ch_count channel codes of a P.01 header into chCfg. The codes sit in
        /// every second group from the fifth (groups 5, 7, 9 and on), and the appended ")" keeps
        /// ":1.29)" from matching inside ":1.290". ":N.29" (N 1-8) and ":N.5" (N 1-4) give N, and
        /// ":1.8" to ":4.8" give -1 to -4. Any other code or a repeat leaves the slot unchanged,
        /// and the slots are not cleared between headers of one day. An empty code or an exception
        /// returns false.
        /// </summary>
        private bool readChConfig(string str, int ch_count, int[] chCfg)
        {
            try
            {
                for (int i = 0; i < ch_count; i++)
                {
                    string chCode = BufToStr(str, i * 2 + 5);
                    if (chCode == "") return false;
                    else
                        chCode += ")";
                    if (chCode.Contains(":1.29)"))
                    {//активная энергия + по каналу 1
                        if (checkSomeCode(1, chCfg))
                        {
                            chCfg[i] = 1;
                        }
                    }
                    else if (chCode.Contains(":2.29)"))
                    {//активная энергия + по каналу 2
                        if (checkSomeCode(2, chCfg))
                        {
                            chCfg[i] = 2;
                        }
                    }
                    else if (chCode.Contains(":3.29)"))
                    {//активная энергия + по каналу 3
                        if (checkSomeCode(3, chCfg))
                        {
                            chCfg[i] = 3;
                        }
                    }
                    else if (chCode.Contains(":4.29)"))
                    {//активная энергия + по каналу 4
                        if (checkSomeCode(4, chCfg))
                        {
                            chCfg[i] = 4;
                        }
                    }
                    else if (chCode.Contains(":5.29)"))
                    {//активная энергия + по каналу 5
                        if (checkSomeCode(5, chCfg))
                        {
                            chCfg[i] = 5;
                        }
                    }
                    else if (chCode.Contains(":6.29)"))
                    {//активная энергия + по каналу 6
                        if (checkSomeCode(6, chCfg))
                        {
                            chCfg[i] = 6;
                        }
                    }
                    else if (chCode.Contains(":7.29)"))
                    {//активная энергия + по каналу 7
                        if (checkSomeCode(7, chCfg))
                        {
                            chCfg[i] = 7;
                        }
                    }
                    else if (chCode.Contains(":8.29)"))
                    {//активная энергия + по каналу 8
                        if (checkSomeCode(8, chCfg))
                        {
                            chCfg[i] = 8;
                        }
                    }
                    else if (chCode.Contains(":1.5)"))
                    {
                        if (checkSomeCode(1, chCfg))
                        {
                            chCfg[i] = 1;
                        }
                    }
                    else if (chCode.Contains(":2.5)"))
                    {
                        if (checkSomeCode(2, chCfg))
                        {
                            chCfg[i] = 2;
                        }
                    }
                    else if (chCode.Contains(":3.5)"))
                    {
                        if (checkSomeCode(3, chCfg))
                        {
                            chCfg[i] = 3;
                        }
                    }
                    else if (chCode.Contains(":4.5)"))
                    {
                        if (checkSomeCode(4, chCfg))
                        {
                            chCfg[i] = 4;
                        }
                    }
                    else if (chCode.Contains(":1.8)"))
                    {//активная энергия +  
                        if (checkSomeCode(-1, chCfg))
                        {
                            chCfg[i] = -1;
                        }
                    }
                    else if (chCode.Contains(":2.8)"))
                    {//активная энергия -  
                        if (checkSomeCode(-2, chCfg))
                        {
                            chCfg[i] = -2;
                        }
                    }
                    else if (chCode.Contains(":3.8)"))
                    {//реактивная энергия +  
                        if (checkSomeCode(-3, chCfg))
                        {
                            chCfg[i] = -3;
                        }
                    }
                    else if (chCode.Contains(":4.8)"))
                    {//реактивная энергия -  
                        if (checkSomeCode(-4, chCfg))
                        {
                            chCfg[i] = -4;
                        }
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the quality vocabulary from sp_quality rows with idParam &gt;= 100, in idParam
        /// order. The first bracketed part of txt maps to idParam when it contains '.'. A repeated
        /// code makes Add throw, which is swallowed, so the lowest idParam wins. A null reader
        /// gives an empty table.
        /// </summary>
        private Hashtable loadQualityParamVocab()
        {
            Hashtable res = new Hashtable();
            DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            IDataReader myRead = SQLQuery.Select("select idParam,txt from sp_quality where idParam>=100 order by idParam", DBToolKit.sqlConn, true);
            if (myRead != null)
            {
                while (myRead.Read())
                {
                    string c = BufToStr(myRead[1].ToString(), 1);
                    if (c != "" && c.Contains("."))
                        try { res.Add(c, int.Parse(myRead[0].ToString())); }
                        catch { }
                }
                myRead.Close();
            }
            return res;
        }

        /// <summary>
        /// Fills chCfg with the idParam of each channel code in groups 5, 7, 9 and on of a P.02
        /// header. For an unknown code the Hashtable returns null and the unboxing cast throws, so
        /// that channel gets 0 and is skipped when storing.
        /// </summary>
        private bool readQualityChConfig(string str, int ch_count, int[] chCfg)
        {
            try
            {
                if (qParam == null || qParam.Count <= 0)
                {
                    qParam = loadQualityParamVocab();
                }
                for (int i = 0; i < ch_count; i++)
                {
                    string chCode = BufToStr(str, i * 2 + 5);
                    try
                    {
                        chCfg[i] = (int)qParam[chCode];
                    }
                    catch
                    {
                        chCfg[i] = 0;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads load-profile data one day per pass, from the last saved point up to today. Each
        /// pass signs on and requests P.01 from scanTime to 25 hours later, or a readout in
        /// use_5hour mode, then closes the session. It then walks the reply lines. A P.01 header
        /// sets status, interval, start time and channel map, and each data line adds AddToData
        /// rows stamped with a running time d1. Rows are written per day, and GetGrOK and GetGrPOK
        /// record which kinds were stored.
        /// </summary>
        void GetProfileData()
        {
            stepNum += 1;
            bool graphsOk = false, graphsPOk = false;
            try
            {
                DateTime scanTime = GetLastPointProfil(IdDevice, PortID);
                DateTime startTime = scanTime;
                // Both steps move the first requested point back an hour: one for a midnight point
                // during daylight saving time, and another when flag-30 values are read (readGrP).
                if (scanTime.IsDaylightSavingTime() && scanTime.Hour == 0 && scanTime.Minute == 0)
                    scanTime = scanTime.AddHours(-1);
                if (readGrP) { scanTime = scanTime.AddHours(-1); }
                DateTime dt = DateTime.Now;
                do
                {
                    // Sets the row capacity per day: fixed for PRO4343, otherwise 200 when
                    // scanTime is less than five hours old and 16640 if not. On a first session
                    // vers is still NONE here, because the sign-on comes later in the pass.
                    if (vers == PRO_Type.PRO4343) queryResult = new string[7690];
                    else
                    {
                        TimeSpan d;
                        if (dt.AddHours(23).AddMinutes(59) > scanTime)
                        {
                            d = DateTime.Now.Subtract(scanTime);
                        }
                        else d = DateTime.Now.Subtract(dt);
                        if (d.Days < 1 && d.Hours < 5)
                        {
                            use_5hour = true;
                            queryResult = new string[200];
                        }
                        else queryResult = new string[16640];
                    }
                    int queryResultIndex = 0;
                    int[] chCfg = new int[16];
                    DateTime d1 = DateTime.MinValue;
                    double vh;
                    // The request range is scanTime to scanTime + 1 day + 1 hour, so 2024-03-15
                    // 00:00 with flag '0' gives "02403150000" and "02403160100".
                    string beg = DateTimeToHexStr(scanTime, true), end = DateTimeToHexStr(scanTime.AddDays(1).AddHours(1), true);
                    int cr_el = 1;
                    HandShakeRemoute(Repeat);
                    if (!handshake) return;
                    // Outside use_5hour mode, an option select with mode '1' comes before the R5
                    // request.
                    if (!use_5hour)
                        if (!SendCommand(ACK + "0" + needSpeedChar + "1", "", ref Buf, ref bufLen))
                        {
                            WWErrors.ToConsole(Capt + ": Ошибка команды 05" + needSpeedChar);
                            return;
                        }

                    WWErrors.ToConsole(Capt + ": Запрос данных за " + scanTime.ToString(MainVar.cDT));



                    bool send1 = false, send2 = false;
                    if (use_5hour)
                    {
                        send1 = SendCommand(ACK + "0" + needSpeedChar + "3", "", ref Buf, ref bufLen);
                    }
                    else send1 = SendCommand("R5", "P.01(" + beg + ";" + end + ")", ref Buf, ref bufLen);
                    if (send1)
                    {
                        // The whole reply is already in Buf, so the session is closed before
                        // parsing and the next pass signs on again.
                        SendCloseSession();

                        // Parser state carried from line to line: status class, interval in
                        // minutes, point number, channel count, carry flag, divisor,
                        // daylight-change marker and per-channel carried values.
                        int sCode = 0, interval = 30, countOfPoint = 1, countCh = 4;
                        bool first = false; int summerCount = 1;
                        int wtp = 0;
                        double[] valueOnBreakPoint = new double[16];

                        while (true)
                        {
                            string curSTR = GetLineByNum(Buf, bufLen, cr_el);
                            // cr_el is the next line to read. A first line of "P.01(ERROR)" means
                            // the meter has nothing for this range.
                            if (curSTR == "" || (use_5hour && curSTR == "!")) { break; }
                            cr_el++;
                            if (cr_el == 2 && curSTR.StartsWith("P.01(ERROR)"))
                            {
                                WWErrors.ToConsole(Capt + ": Нет данных за " + scanTime.ToString(MainVar.cDT));
                                break;
                            }
                            else if (curSTR.StartsWith("P.01("))
                            {
                                #region region2
                                // The status word is read as hex from chars 20-27 of the header,
                                // just after the 13-char stamp in group 1. The four listed values
                                // give sCode 100 and all others give 201.
                                sCode = BufHexToInt(curSTR, 20, 8);
                                switch (sCode)
                                {
                                    case 0x00000000:
                                    case 0x00000002:
                                    case 0x00000028:
                                    case 0x00000010:
                                        sCode = 100;
                                        break;//активная энергия +
                                    default://активная энергия -
                                        sCode = 201;
                                        break;
                                }
                                // Interval comes from group 3, defaulting to 30 minutes when
                                // absent or zero, and CheckInterval must accept it.
                                interval = BufToInt(curSTR, 3); if (interval <= 0) interval = 30;
                                if (!CheckInterval(interval)) throw new Exception("Interval error");
                                // When "1.5)" appears and "1.29)" is absent or comes later, every
                                // flag-29 value is divided by 60/interval, which is 4 for
                                // 15-minute intervals.
                                int indBuf3 = curSTR.IndexOf("1.5)");
                                int indBuf4 = curSTR.IndexOf("1.29)");
                                if (indBuf3 > 0)
                                {
                                    if (indBuf4 < 0 || ((indBuf4 > 0) && (indBuf4 > indBuf3)))
                                        summerCount = 60 / interval;
                                }
                                // The header stamp starts after "P.01(" at char 5. A 03:30 stamp
                                // on a summer-to-winter change day sets wtp, which is cleared once
                                // d1 reaches 04:00.
                                d1 = BufToDateTime(curSTR, 5);
                                if (Functions.SummerToWinter(d1) && d1.Hour == 3 && d1.Minute == 30) wtp = 1;
                                // A status other than 100 with a stamp off the interval grid
                                // starts a carry block: its lines are not stored but held in
                                // valueOnBreakPoint, summed for flag 29. Otherwise d1 steps back
                                // one interval, so the first data line is stamped with its
                                // interval start; a 00:30 header with 30 minutes gives 00:00.
                                if (sCode != 100 && (d1.Minute % interval > 0 || d1.Second > 0))
                                {
                                    first = true;
                                }
                                else
                                {
                                    first = false;                                    
                                    d1 = d1.AddMinutes(-interval);
                                }
                                // Channel count comes from group 4, capped at the 16 slots of
                                // chCfg.
                                countCh = BufToInt(curSTR, 4);
                                if (countCh > 16) countCh = 16;

                                if (!readChConfig(curSTR, countCh, chCfg)) throw new Exception("Ошибка чтения конфигурации каналов: " + curSTR);

                                // The line after the header is the first data line and is parsed
                                // in this same pass.
                                curSTR = GetLineByNum(Buf, bufLen, cr_el);
                                if (curSTR == "") { break; }
                                cr_el++;

                                send2 = true;
                                #endregion
                            }
                            // In use_5hour mode, lines before the first P.01 header are skipped,
                            // two line numbers at a time.
                            if (use_5hour && !send2)
                            {
                                ++cr_el;
                                continue;
                            }
                            // 1-based point number within the day: minutes since midnight divided
                            // by interval, plus 1. So 00:30 with 30 minutes gives 2.
                            countOfPoint = (d1.Hour * 60 + d1.Minute) / interval + 1;
                            int tar = 0, FlagInProfil = 29;
                            for (int i = 1; i <= countCh; i++)
                            {
                                #region код канала
                                if (chCfg[i - 1] != 0)
                                {
                                    FlagInProfil = 29;
                                    tar = chCfg[i - 1];
                                    // Negative map values mark flag-30 channels. They are stored
                                    // only when readGrP is set, and the sign is dropped.
                                    if (tar < 0)
                                    {
                                        if (!readGrP)
                                            continue;
                                        tar = -tar;
                                        FlagInProfil = 30;
                                    }
                                    #region флаг в профиль
                                    if (FlagInProfil == 29)
                                    {
                                        // Channel numbers 5 and 7 fold into 3 and 4 by adding this
                                        // channel and the next, which is then skipped. For
                                        // example, 0.6 and 0.4 with summerCount 2 and no carry
                                        // give 0.5 on channel 3.
                                        if (tar == 5)
                                        {
                                            tar = 3;
                                            vh = GetVal(curSTR, i) / summerCount + GetVal(curSTR, i + 1) / summerCount + valueOnBreakPoint[tar - 1];
                                            ++i;
                                        }
                                        else if (tar == 7)
                                        {
                                            tar = 4;
                                            vh = GetVal(curSTR, i) / summerCount + GetVal(curSTR, i + 1) / summerCount + valueOnBreakPoint[tar - 1];
                                            ++i;
                                        }

                                        else vh = GetVal(curSTR, i) / summerCount + valueOnBreakPoint[tar - 1];
                                    }
                                    else vh = GetVal(curSTR, i);
                                    #endregion
                                    // Inside a carry block the value is only held, not stored.
                                    if (first)
                                    {
                                        valueOnBreakPoint[tar - 1] = vh;
                                    }
                                    else
                                    {
                                        // Only points at or after the last saved point are stored,
                                        // judged by d1 even when et is shifted.
                                        if (startTime <= d1)
                                        {
                                            DateTime et = d1;
                                            // Flag-30 rows are stamped at the end of their
                                            // interval, with a 03:00 end on the winter-to-summer
                                            // day moved to 04:00. Their point number follows that
                                            // stamp.
                                            if (FlagInProfil == 30)
                                            {
                                                et = et.AddMinutes(interval);
                                                if (Functions.WinterToSummer(et) && et.Hour == 3 && et.Minute == 0)
                                                    et = et.Date.AddHours(4);
                                                countOfPoint = (et.Hour * 60 + et.Minute) / interval + 1;
                                                graphsPOk = true;
                                            }
                                            else
                                            {
                                                // Flag-29 rows need readGr; when it is off, the
                                                // carried value is not cleared either.
                                                if (!readGr)
                                                    continue;
                                                graphsOk = true;
                                            }

                                            queryResult[queryResultIndex++] = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" + et.ToString(MainVar.cDTime) + "'," + vh.ToString() + ",1,1," + tar.ToString() + "," + FlagInProfil.ToString() + "," + wtp.ToString() + ",255," + sCode.ToString() + "," + countOfPoint.ToString());
                                            // The first flag-30 point of the day also gets an
                                            // extra 8,0 row with the same value.
                                            if (countOfPoint == 1 && FlagInProfil == 30)
                                            {
                                                queryResult[queryResultIndex++] =
                                                    MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" + et.ToString(MainVar.cDTime) + "'," + vh.ToString() +
                                                    ",1,1," + tar.ToString() + ",8,0,255 ,100,0");
                                            }
                                        }
                                        // A stored point consumes the carried value.
                                        valueOnBreakPoint[tar - 1] = 0;
                                    }
                                }
                                #endregion
                            }
                            d1 = d1.AddMinutes(interval);
                            if (wtp == 1)
                                if (d1.Hour >= 4) wtp = 0;
                        }
                    }
                    else
                    {
                        SendCloseSession();
                        throw new Exception(ARM.Properties.CommonResource.cReadComercialError);
                    }
                    try
                    {
                        DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                        ExecSqls();
                    }
                    catch (Exception e1)
                    {
                        SendCloseSession();
                        string s = Capt + ": Ошибка записи коммерческих данных в БД";
                        throw WWErrors.CatchException(e1, false, true, s);
                    }
                    if (graphsOk) GetGrOK = true;
                    if (graphsPOk) GetGrPOK = true;
                    // The next pass starts at midnight of the following day, and the loop ends
                    // after today.
                    scanTime = scanTime.AddDays(1).Date;
                } while (scanTime.Date <= DateTime.Today);
                return;
            }

            catch (Exception e)
            {
                SendCloseSession();
                string s = Capt + ": Ошибка чтения профиля нагрузки";
                throw WWErrors.CatchException(e, true, true, s);
            }
            finally
            {
                // Also runs after the catch; SendCloseSession does nothing once handshake is
                // cleared.
                SendCloseSession();
            }
        }

        void GetLogEventData()
        {

        }

        /// <summary>
        /// Reads quality records from the last saved one onward with an open-ended R5 P.02(start;)
        /// request. Each header's channels are mapped through the sp_quality vocabulary, and each
        /// data line queues one AddToQuality row per mapped channel. Unlike the profile, the header
        /// stamp is used unchanged and advances by interval, 1 minute if absent, and up to 32
        /// channels are read. After the write, ReadQualityParamsOK is set.
        /// </summary>
        void GetQualityParams()
        {
            try
            {
                DateTime startTime = GetLastDataQualityParam(IdDevice, PortID);
                if (startTime.IsDaylightSavingTime() && startTime.Hour == 0 && startTime.Minute == 0)
                    startTime = startTime.AddHours(-1);
                queryResult = new string[15370];//записей парам качества за год                   
                int queryResultIndex = 0;
                DateTime tCurRead = DateTime.MinValue;
                double val_h;
                string beg = DateTimeToHexStr(startTime, true);
                int line_num = 1;
                HandShakeRemoute(Repeat);
                if (!handshake) { return; }
                if (!SendCommand(ACK + "0" + needSpeedChar + "1", "", ref Buf, ref bufLen))
                {
                    WWErrors.ToConsole(Capt + ": Ошибка команды 051");
                    return;
                }

                WWErrors.ToConsole(Capt + ": Запрос параметров качества начиная с " + startTime.ToString(MainVar.cDTime));

                if (SendCommand("R5", "P.02(" + beg + ";)", ref Buf, ref bufLen))
                {
                    SendCloseSession();
                    int interval = 1;
                    int countCh = 32;
                    int[] chCfg = new int[0];
                    while (true)
                    {
                        string curStr = GetLineByNum(Buf, bufLen, line_num);
                        // use_5hour is the field GetProfileData sets, so once it is true a "!"
                        // line also ends this parse.
                        if (curStr == "" || (use_5hour && curStr == "!")) { break; }
                        line_num++;
                        if (line_num == 2 && curStr.StartsWith("P.02(ERROR)"))
                        {
                            WWErrors.ToConsole(Capt + ": Нет данных начиная с " + startTime.ToString(MainVar.cDTime));
                            break;
                        }
                        else if (curStr.StartsWith("P.02("))
                        {
                            BufHexToInt(curStr, 20, 8);
                            interval = BufToInt(curStr, 3); if (interval <= 0) interval = 1;
                            countCh = BufToInt(curStr, 4); if (countCh > 32) countCh = 32;
                            tCurRead = BufToDateTime(curStr, 5);
                            // Each header gets a fresh map; channels with idParam 0 are skipped
                            // below.
                            chCfg = new int[countCh];
                            if (!readQualityChConfig(curStr, countCh, chCfg)) throw new Exception("Ошибка чтения конфигурации каналов: " + curStr);
                            curStr = GetLineByNum(Buf, bufLen, line_num);
                            if (curStr == "") { break; }
                            line_num++;
                        }
                        for (int i = 0; i < countCh; i++)
                        {
                            if (chCfg[i] == 0) continue;
                            val_h = GetVal(curStr, i + 1);
                            // Only records at or after the last saved point are queued.
                            if (startTime <= tCurRead)
                                queryResult[queryResultIndex++] = MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + ",'" + tCurRead.ToString(MainVar.cDTime) + "'," + chCfg[i].ToString() + "," + val_h.ToString());

                        }

                        tCurRead = tCurRead.AddMinutes(interval);
                    }
                }
                else
                {
                    SendCloseSession();
                    throw new Exception("Ошибка чтения параметров качества");
                }
                try
                {
                    DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                    ExecSqls();
                }
                catch (Exception e1)
                {
                    SendCloseSession();
                    string s = Capt + ": Ошибка записи парамеров качества в БД";
                    throw WWErrors.CatchException(e1, false, true, s);
                }
                ReadQualityParamsOK = true;
                return;
            }

            catch (Exception e)
            {
                SendCloseSession();
                string s = Capt + ": Ошибка чтения парамеров качества";
                throw WWErrors.CatchException(e, true, true, s);
            }
            finally
            {
                SendCloseSession();
            }
        }

        void GetAdditionalEvents(DateTime DTLPP)
        {

        }

        /// <summary>
        /// Returns the configured Nmeter; the meter is not asked.
        /// </summary>
        string GetSerial()
        {
            try
            {
                return Nmeter;
            }
            catch (Exception e) { string s = Capt + ": Ошибка получения серийного номера"; throw WWErrors.CatchException(e, true, true, s); }

        }

        #region Общий интерфейс

        public override void LoadProfileData()
        {
            WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadProfileData, this);
            GetProfileData();
        }
        public override void LoadAutoreadProfile()
        {
            WWErrors.ToConsole("Чтение данных графика показаний со счетчика ", this);
            // Reads the profile only if GetProfileData has not yet run on this object.
            if (stepNum == 0) GetProfileData();
        }
        public override void LoadArchiveData()
        {
            WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadArchiveData, this);
            GetArhiveData();
        }
        public override void LoadEnergyParam()
        {
            // Sign-on errors are swallowed here.
            try
            {
                WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadEnergyParam, this);
                GetMeashurement();
            }
            catch { }
        }
        public override void LoadLogEventData()
        {
            WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadLogEventData, this);
            GetLogEventData();
        }
        public override void LoadQualityParams()
        {
            WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadQualityParams, this);
            GetQualityParams();
        }


        #endregion Общий интерфейс
    }
}
