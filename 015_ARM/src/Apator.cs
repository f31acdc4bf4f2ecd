/*
 * Reads meters whose identification line contains CORAX1 or CORAX3 over a serial link using an
 * ASCII protocol. The protocol has three kinds of message: an identification request /?address!,
 * an option message starting with ACK that picks the baud digit and readout mode, and framed
 * SOH/STX/ETX commands closed by an XOR check byte. Even parity is added in bit 7 on send and
 * stripped on receive. HandShake must run first: it sets Vers from the reply, takes the baud
 * digit, and once per object reads the serial number and a time block that GetTime later reuses.
 * The Load methods pick a readout mode, parse the code(value*unit) text, build AddToData or
 * AddToLog statements in queryResult and pass them to ExecSqls. SendCloseSession ends the meter
 * session and clears handshake, so the next call identifies again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace ARM
{
    public class Apator : MeterDevice
    {
        /// <summary>
        /// Model found in the identification line. It stays NONE until HandShake sees CORAX1 or
        /// CORAX3, and goes back to NONE when a reply names neither. Archive reading and time
        /// setting refuse to work while it is NONE, and profile loading skips CORAX1.
        /// </summary>
        enum Apator_Type : int { NONE = -1, CORAX1, CORAX3 };
        Apator_Type Vers = Apator_Type.NONE;

        /// <summary>
        /// Framing bytes. A command goes out as SOH, command, STX, data, ETX, then the check byte.
        /// A lone ACK or NAK is a complete reply.
        /// </summary>
        const char SOH = (char)0x01;
        const char STX = (char)0x02;
        const char ETX = (char)0x03;
        const char EOT = (char)0x04;
        const char ACK = (char)0x06;
        const char NAK = (char)0x15;
        const char CR = '\r';
        const char LF = '\n';

        /// <summary>
        /// True when the first handshake attempt found the port at 300 baud. HandShake then drops
        /// back to 300 before identifying, and SendCommand raises the port to needSpeed right after
        /// the option message is sent.
        /// </summary>
        bool start300;
        /// <summary>
        /// Set once the serial number has been read, so later handshakes skip the option message
        /// and the R1 00() read.
        /// </summary>
        bool snGot;
        /// <summary>
        /// Lets GetTime reuse SerAndTimeBuf without sending its own option message. It is set
        /// together with snGot and is not cleared afterwards.
        /// </summary>
        bool noSendOnReadTime;

        /// <summary>
        /// Reply to R1 00(), filled by HandShake or GetTime. Serial digits start at index 2 and hex
        /// time fields at index 30, or 49 on CORAX3. It is set to null when the serial read fails,
        /// so GetTime reads it again.
        /// </summary>
        char[] SerAndTimeBuf;
        int stbufLen;

        /// <summary>
        /// Baud digit and rate taken from the identification reply by StrNumToBoudRate. The digit
        /// is echoed in every option message, and the rate is used for the speed change after a 300
        /// baud start.
        /// </summary>
        char needSpeedChar = '5';
        uint needSpeed = 9600;
        bool needDelay = true;
        /// <summary>
        /// Multipliers, either 1 or 1000, chosen by APATOR_GN_MBT and APATOR_GP_MBT. They scale
        /// archive readings and profile values respectively.
        /// </summary>
        int mwGN = 1;
        int mwGP = 1;
        /// <summary>
        /// Set to '1' by BufToDate when the character just before a current-time date is '1'.
        /// </summary>
        char isSummerDate = '0';


/// <summary>
/// The address for the identification request comes from the CallNum column. If reading that column
/// throws or it is empty, Nmeter is used. An empty passw column gives eight zeros.
/// </summary>
public Apator(IDataReader myRead, Connect con)

            : base(myRead, con)
        {
            try { nCall = myRead["CallNum"].ToString(); }
            catch { nCall = ""; }
            if (nCall == "") nCall = Nmeter;
            if (myRead["passw"].ToString() == "") password = "00000000";
        }


        #region Общее

        // читает данные пока не примет все но не больше ReadTimeout
        int ReadData(UInt32 tim, ref char[] buffer)
        {
            // A null buffer gets 512000 chars, and since it is passed by ref the caller keeps that
            // array. A smaller array supplied by the caller limits the reply length instead.
            if (buffer == null) buffer = new char[512000];
            int len = 0;

            byte[] b = new byte[1];
            DateTime stTime = DateTime.Now;
            try
            {
                // The first byte waits the full tim; each later byte waits only half of it.
                comPort.Read(tim, b, 1, false);
                buffer[0] = (char)b[0];
                len = 1;

                // A lone ACK or NAK answers option or write messages and has no ETX, so the read
                // stops here with length 1.
                if (buffer[0] == ACK || buffer[0] == NAK) return 1;  //Для запроса идентификации

                // Bytes are stored until ETX arrives. The overall limit is ReadTimeout * 18 ms,
                // e.g. 18000 ms for a ReadTimeout of 1000. When it runs out, the loop breaks
                // without storing the byte just read.
                while (b[0] != ETX)
                {
                    comPort.Read(tim / 2, b, 1, false);
                    if ((DateTime.Now - stTime).TotalMilliseconds >= ReadTimeout * 6 * 3)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.logPacketReadTimeout);
                        break;
                    }
                    buffer[len] = (char)b[0];      //преобразование байт в тип char
                    len += 1;
                    // A reply that would fill the buffer resets len to 0, so the caller sees no
                    // data rather than a cut-off frame.
                    if (len >= buffer.Length - 1)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.logReadDataOverflow, buffer.Length);
                        len = 0;
                        break;
                    }
                }
                // The byte after ETX is the check byte. It is stored as the last character, which
                // is where isCorrectBCC looks for it.
                if (b[0] == ETX)
                {
                    comPort.Read(tim / 2, b, 1, false);
                    buffer[len] = (char)b[0];
                    len += 1;
                }
            }
            catch { }
            // Any exception during reading, such as a timeout, ends the read with whatever was
            // stored. Parity is then stripped from every element of the array, not only from the
            // len bytes received.
            if (len > 0) ConvertChar8to7(ref buffer);
            if (useDump) WWErrors.ToConsole("R<- " + ReplaceNotReadChar(buffer, len));
            return len;
        }

        /// <summary>
        /// Makes a dump readable. Each character below 21 other than CR and LF becomes its hex code
        /// in angle brackets, e.g. STX becomes &lt;02&gt;. Replace changes every copy of that
        /// character at once.
        /// </summary>
        static string ReplaceNotReadChar(char[] buf, int len)
        {
            string s = new string(buf, 0, len);
            for (int i = 0; i < s.Length; i++)
                if (s[i] < 21 && s[i] != '\n' && s[i] != '\r') s = s.Replace(s[i].ToString(), string.Format("<{0:X2}>", (int)s[i]));
            return s;
        }
        /// <summary>
        /// Same as ReplaceNotReadChar, except that CR and LF also show as &lt;0D&gt; and
        /// &lt;0A&gt;.
        /// </summary>
        static string ReplaceNotReadCharCR(char[] buf, int len)
        {
            string s = new string(buf, 0, len);
            for (int i = 0; i < s.Length; i++)
                if (s[i] < 21) s = s.Replace(s[i].ToString(), string.Format("<{0:X2}>", (int)s[i]));
            return s;
        }

        /// <summary>
        /// Adds even parity in bit 7. The table holds 1 for each 4-bit value with an even number of
        /// set bits, so the two nibble entries differ exactly when the byte has an odd bit count,
        /// and then 0x80 is set. Example: 'R' is 0x52; low nibble 2 gives 0 and high nibble 5 gives
        /// 1, so it goes out as 0xD2 with four set bits. Inputs are expected to have bit 7 clear.
        /// </summary>
        byte[] Convert7to8(params byte[] buf)
        {
            const byte P = 1;
            const byte n = 0;
            byte[] ContrUm7 = new byte[] { P, n, n, P, n, P, P, n, n, P, P, n, P, n, n, P };
            byte[] ret = new byte[buf.Length];
            for (int i = 0; i < buf.Length; i++)
            {
                if ((ContrUm7[buf[i] & 15] ^ ContrUm7[buf[i] >> 4]) == 1)
                    ret[i] = (byte)(buf[i] | 0x80);
                else
                    ret[i] = buf[i];
            }
            return ret;
        }

        /// <summary>
        /// Clears bit 7 of every element, undoing the parity bit the meter adds.
        /// </summary>
        void ConvertChar8to7(ref char[] buf)
        {
            for (int i = 0; i < buf.Length; i++) buf[i] = (char)(buf[i] & 0x7F);
        }

        /// <summary>
        /// String form of the same parity strip, one character at a time.
        /// </summary>
        string ConvertStr8to7(string buf)
        {
            string str = "";
            for (int i = 0; i < buf.Length; i++) str += ((char)((byte)buf[i] & 0x7f));
            return str;
        }

        /// <summary>
        /// Reverses the byte order of an 8-digit hex value, e.g. 10270000 becomes 00002710. Any
        /// other length is returned unchanged.
        /// </summary>
        string ReverseHexStr(string s)
        {
            if (s.Length != 8) return s;
            return s.Substring(6, 2) + s.Substring(4, 2) + s.Substring(2, 2) + s.Substring(0, 2);
        }

        /// <summary>
        /// Counts matches of pod_str scanned left to right without overlap. A finished match is
        /// added only when the next character is examined, so at least one character must follow
        /// it; in the readout each 0.1.2*NN code is followed by its bracketed value. After a
        /// mismatch both counters reset and the mismatching character is not tried as a new start.
        /// </summary>
        static int HowOccurrences(string str, string pod_str)
        {
            int total = 0, lettercount = 0, charcount = 0;

            for (int i = 0; i < str.Length; i++)
            {
                if (charcount == pod_str.Length) charcount = 0;
                if (lettercount == pod_str.Length) { lettercount = 0; total++; }

                if (str[i] == pod_str[charcount]) { lettercount++; charcount++; }
                else { lettercount = 0; charcount = 0; }
            }
            return total;
        }

        /// <summary>
        /// Takes the digit right after /APA in the identification line, e.g. /APA5... gives '5' and
        /// 9600, and stores that digit in needSpeedChar. A missing /APA, a line ending right after
        /// it, or any character other than 0 to 9 falls back to '5' and 9600.
        /// </summary>
        uint StrNumToBoudRate(string strM)
        {
            try
            {
                int n = strM.IndexOf("/APA");
                char nc = '#';
                if (n >= 0) nc = strM[n + 4];
                switch (nc)
                {   // 0,1,2,3,4,5,6,7,8,9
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
                }
            }
            catch
            {
            }
            needSpeedChar = '5';
            return 9600;
        }

        /// <summary>
        /// Reads the identification line byte by byte, at most 30 bytes. 0x8D is CR with the parity
        /// bit set; when it arrives, one more byte (the LF) is read and dropped. A timeout ends the
        /// line early with the bytes read so far, so an empty result means no answer.
        /// </summary>
        string readLine(uint tm)
        {
            byte[] da = new byte[30];
            int i = 0;
            try
            {
                byte[] b = new byte[1];
                for (; i < da.Length; i++)
                {
                    comPort.Read(tm, b, 1, false);
                    if (b[0] == 0x8D)
                    {
                        comPort.Read(tm, b, 1, false);
                        break;
                    }
                    da[i] = b[0];
                }
            }
            catch { }
            // Bytes are decoded with Encoding.UTF7, then bit 7 is cleared on each character.
            return ConvertStr8to7((Encoding.UTF7.GetString(da, 0, i)));
        }


        #endregion

        #region Часть 3 СПОДЭС коды команд протокола доступа

        /// <summary>
        /// XOR of every character after the first, kept to 7 bits; the first character (SOH when
        /// sending) is left out. Example: the close frame B, 0, ETX gives 0x42 ^ 0x30 ^ 0x03 =
        /// 0x71.
        /// </summary>
        byte BCC(string s)
        {
            byte bt = 0;
            for (int i = 1; i < s.Length; i++)
            {
                bt ^= (byte)s[i];
                bt &= 0x7F;
            }
            return bt;
        }


        /// <summary>
        /// Recomputes the check over the first len-1 characters, so the received check byte itself
        /// is excluded, then compares it with CRC. The buffer must already have parity stripped, as
        /// ReadData does.
        /// </summary>
        bool isCorrectBCC(char[] Buf, int len, byte CRC)
        {
            string s = new string(Buf, 0, len - 1);
            byte CRC2 = BCC(s);
            return CRC2 == CRC;
        }

        /// <summary>
        /// Sends one request and reads its reply. With an empty index the command goes out bare
        /// with CR LF, which is how the option messages starting with ACK are sent. Otherwise it is
        /// framed as SOH, command, STX, index, ETX plus BCC, e.g. R1 with 00() for the serial and
        /// time block. Every path returns true or throws, so a failed exchange always shows up as
        /// an exception.
        /// </summary>
        bool SendCommand(string command, string index, ref char[] Buf, ref int len)
        {
            string strSnd = "";
            if (index == "") strSnd = command + "\r\n";
            else
            {
                strSnd = SOH + command + STX + index + ETX;
                strSnd += (char)BCC(strSnd);
            }
            string dbgMsg = "";
            // Text is encoded with CodePage and gets parity before it is written.
            byte[] bSnd = Convert7to8(Encoding.GetEncoding(CodePage).GetBytes(strSnd));
            comPort.Write(false, WriteTimeout, DelayHD, bSnd);
            if (useDump) WWErrors.ToConsole("S-> " + ReplaceNotReadCharCR(strSnd.ToCharArray(), strSnd.Length));

            // After the message is sent at 300 baud, the method waits 250 ms and switches the port
            // to the rate taken from the identification line. The BaudRate == 300 check means this
            // happens once per 300 baud start; later calls find the port already switched.
            if (start300)
                if (comPort is SerialPort2)
                    if ((comPort as SerialPort2).BaudRate == 300)
                    {
                        System.Threading.Thread.Sleep(250);
                        (comPort as SerialPort2).SetBoudRate(needSpeed);
                        WWErrors.ToConsole(Properties.CommonResource.logChangeSpeedX + needSpeed.ToString(), this);
                    }

            // R1 replies get one extra second before reading when ReadTimeout is under 2000 ms.
            if (command == "R1" & ReadTimeout < 2000) System.Threading.Thread.Sleep(1000);          
            
            len = ReadData(ReadTimeout, ref Buf);
            // No reply clears handshake, so the next operation starts with a new identification.
            if (len <= 0) { handshake = false; throw new Exception(Properties.CommonResource.cNoDataCommand + command + " " + index + ")"); }

            if (len == 1 && Buf[0] == ACK) return true;
            if (len == 1 && Buf[0] == NAK) throw new Exception("Ошибка - Команда " + command + " " + index + Properties.CommonResource.cNotSupportedOrRejected);
            // A five-character reply with B0 after its first character is the meter's break frame,
            // the same frame SendCloseSession sends.
            if (len == 5 && Buf[1] == 'B' && Buf[2] == '0') throw new Exception("Ошибка - На команду  " + command + " " + index + " получена команда разрыва связи");

            if (isCorrectBCC(Buf, len, (byte)Buf[len - 1])) return true;

            // On a bad check byte the pending input is cleared so its leftover bytes are not read
            // into the next reply.
            ClearInputData();
            throw new Exception("Ошибка проверки контрольной суммы(CRC) " + dbgMsg);
        }

        #endregion

        #region Time Date
        /// <summary>
        /// Reads a YYMMDD date of two-digit decimal fields starting at start; the year is 2000 plus
        /// YY.
        /// </summary>
        DateTime BufToDate(char[] Buf, int start, bool isCurTime)
        {
            if (isCurTime && start > 0 && Buf[start - 1] == '1') isSummerDate = '1';
            int year, mon, day;
            year = int.Parse(Buf[start].ToString() + Buf[start + 1]) + 2000; start += 2;
            mon = int.Parse(Buf[start].ToString() + Buf[start + 1]); start += 2;
            day = int.Parse(Buf[start].ToString() + Buf[start + 1]); start += 2;
            return new DateTime(year, mon, day, 0, 0, 0, 0);
        }
        /// <summary>
        /// Reads HHMMSS from start and places it on the date of dt.
        /// </summary>
        DateTime BufToTime(char[] Buf, int start, DateTime dt)
        {
            int hour, min, sec;
            hour = int.Parse(Buf[start].ToString() + Buf[start + 1]); start += 2;
            min = int.Parse(Buf[start].ToString() + Buf[start + 1]); start += 2;
            sec = int.Parse(Buf[start].ToString() + Buf[start + 1]);
            return new DateTime(dt.Year, dt.Month, dt.Day, hour, min, sec, 0);
        }
        /// <summary>
        /// Parses the hh:mm:ss,yy-mm-dd layout used by 0.1.2 stamps and P.98 lines, with the time
        /// at offsets 0, 3, 6 and the date at 9, 12, 15. An all-zero date returns DateTime.MinValue
        /// instead of reaching the DateTime constructor.
        /// </summary>
        DateTime BufTDToDateTime(string Buf, int start)
        {
            int year, mon, day, hour, min, sec;
            year = int.Parse(Buf[start + 9].ToString() + Buf[start + 10]) + 2000;
            mon = int.Parse(Buf[start + 12].ToString() + Buf[start + 13]);
            day = int.Parse(Buf[start + 15].ToString() + Buf[start + 16]);
            hour = int.Parse(Buf[start].ToString() + Buf[start + 1]);
            min = int.Parse(Buf[start + 3].ToString() + Buf[start + 4]);
            sec = int.Parse(Buf[start + 6].ToString() + Buf[start + 7]);
            if (year == 2000 && mon == 0 && day == 0) return DateTime.MinValue;
            return new DateTime(year, mon, day, hour, min, sec, 0);
        }
        /// <summary>
        /// Parses the opposite yy-mm-dd,hh:mm:ss layout of the P.2 value, with the same all-zero
        /// rule.
        /// </summary>
        DateTime BufDTToDateTime(string Buf, int start)
        {
            int year, mon, day, hour, min, sec;
            year = int.Parse(Buf[start].ToString() + Buf[start + 1]) + 2000;
            mon = int.Parse(Buf[start + 3].ToString() + Buf[start + 4]);
            day = int.Parse(Buf[start + 6].ToString() + Buf[start + 7]);
            hour = int.Parse(Buf[start + 9].ToString() + Buf[start + 10]);
            min = int.Parse(Buf[start + 12].ToString() + Buf[start + 13]);
            sec = int.Parse(Buf[start + 15].ToString() + Buf[start + 16]);
            if (year == 2000 && mon == 0 && day == 0) return DateTime.MinValue;
            return new DateTime(year, mon, day, hour, min, sec, 0);
        }

        /// <summary>
        /// Builds the DDMMYY part of a profile request, each field as two uppercase hex digits: day
        /// 31 gives 1F, month 12 gives 0C, and the year counts from 2000. The tm flag does not
        /// change the result.
        /// </summary>
        string DateTimeToHexStr(DateTime dt, bool tm)
        {
            string year = (dt.Year - 2000).ToString("X2");
            string mon = dt.Month.ToString("X2");
            string day = dt.Day.ToString("X2");
            string all = day + mon + year + "";
            return all;
        }
        #endregion

        #region Buf and Str Manipulate

        /// <summary>
        /// Returns the text after code( up to the first ) or *, e.g. name 1.8.0 on
        /// 1.8.0(001234.56*kWh) gives 001234.56. The first occurrence anywhere in the text is used,
        /// and a match at index 0 counts as not found. An empty name, a missing code, an empty
        /// value, or a value running to the end without ) or * all give an empty string.
        /// </summary>
        string GetValByName(char[] buf, int buflen, string name)
        {
            if (name == "") return "";
            name += "(";
            string str = new string(buf, 0, buflen);
            int i = str.IndexOf(name);
            if (i > 0)
            {
                string ret = "";
                i += name.Length;
                while (str[i] != ')' && str[i] != '*')
                {
                    ret += str[i];
                    if (++i >= str.Length) { /*у последней строки есть окончание*/  return ""; }
                    if (str[i] == ')' || str[i] == '*') return ret;
                }
            }
            else return ""; // "совсем не найдено";
            return "";
        }

        /// <summary>
        /// String overload of the same lookup, with the same rules.
        /// </summary>
        string GetValByName(string rez, string name)
        {
            if (name == "") return "";
            name += "(";
            int i = rez.IndexOf(name);
            if (i > 0)
            {
                string ret = "";
                i += name.Length;
                while (rez[i] != ')' && rez[i] != '*')
                {
                    ret += rez[i];
                    if (++i >= rez.Length) { /*у последней строки есть окончание*/  return ""; }
                    if (rez[i] == ')' || rez[i] == '*') return ret;
                }
            }
            else return ""; // "совсем не найдено";
            return "";
        }

        /// <summary>
        /// Returns the number inside the valNum-th pair of brackets, e.g. valNum 2 on (1.5)(2.5)
        /// gives 2.5. Fewer pairs, an empty pair, or a valNum of 0 or less give 0. double.Parse
        /// uses the current culture's decimal separator.
        /// </summary>
        double GetVal(string valStr, int valNum)
        {
            double ret = 0;
            string toRet = "";
            int sc = 0;
            int i = 0;
            while (sc < valNum)
            {
                if (valStr[i] == '(') sc++;
                i++;
                if (sc == valNum)
                {
                    while (valStr[i] != ')')
                    {
                        toRet += valStr[i];
                        if (++i >= valStr.Length) /*у последней строки есть окончание*/ return 0;
                        if (valStr[i] == ')') return double.Parse(toRet);
                    }
                }
                if (i >= valStr.Length) return ret; //больше нет
            }
            return ret;
        }

        /// <summary>
        /// Returns the text between the num-th ( and the next ), e.g. num 2 on P.98(a)(b) gives b.
        /// The search starts at index 1, so a ( at index 0 is not counted, and num 0 returns the
        /// text from index 1 up to the first ). A missing bracket gives an empty string.
        /// </summary>
        string BufToStr(string sBuf, int num)
        {
            try
            {
                int v = 0;
                for (int fCount = 0; fCount < num; fCount++)
                {
                    v = sBuf.IndexOf('(', v + 1);
                    if (v < 0) return "";
                }
                int v1 = sBuf.IndexOf(')', v + 1);
                return sBuf.Substring(v + 1, v1 - v - 1);
            }
            catch { return ""; }
        }
        #endregion

        #region CheckCode
        /// <summary>
        /// True while code is not yet in chCfg, so each channel code is given to at most one slot.
        /// </summary>
        bool checkSomeCode(int code, int[] chCfg)
        {
            for (int i = 0; i < chCfg.Length; i++)
                if (chCfg[i] == code) return false;
            return true;
        }
        /// <summary>
        /// Fills chCfg with one channel code for each of ch_count fields, taken from bracket groups
        /// 5, 7, 9 and so on through BufToStr. The 1: prefix is required only when 1: appears
        /// somewhere in str. Patterns are tried in the order written and the first one the field
        /// contains decides; a code already given to another slot leaves this slot unchanged. It
        /// returns false for a missing field or any exception, such as ch_count larger than
        /// chCfg.Length.
        /// </summary>
        bool readChConfig(string str, int ch_count, int[] chCfg)
        {
            try
            {
                string ver = "1:";
                if (!str.Contains(ver)) ver = ""; // корах без стандартного фазового имени

                for (int i = 0; i < ch_count; i++)
                {
                    string s = BufToStr(str, i * 2 + 5);
                    if (s == "") return false;
                    s += ")";
                    if (s.Contains(ver + "1.29)")) { if (checkSomeCode(1, chCfg)) chCfg[i] = 1; } //+A				ActiveFwd	Активная энергия прямого направления	
                    else if (s.Contains(ver + "2.29)")) { if (checkSomeCode(2, chCfg)) chCfg[i] = 2; } //-A				ActiveRvs	Активная энергия обратного направления		
                    else if (s.Contains(ver + "3.29)")) { if (checkSomeCode(3, chCfg)) chCfg[i] = 3; } //+Ri			InductiveFwd	Реактивная энергия прямого направления, инд.		
                    else if (s.Contains(ver + "4.29)")) { if (checkSomeCode(4, chCfg)) chCfg[i] = 4; } //-Rc			CapacitiveRvs	Реактивная энергия обратного направления, емк.	
                    else if (s.Contains(ver + "5.29)")) { if (checkSomeCode(-1, chCfg)) chCfg[i] = -1; } //+R             InductiveRvs    Реактивная энергия обратного направления, инд.
                    else if (s.Contains(ver + "6.29)")) { if (checkSomeCode(-2, chCfg)) chCfg[i] = -2; } //-R	        CapacitiveFwd   Реактивная энергия прямого направления, емк.
                    else if (s.Contains(ver + "7.29)")) { if (checkSomeCode(-3, chCfg)) chCfg[i] = -3; } //+Q				
                    else if (s.Contains(ver + "8.29)")) { if (checkSomeCode(-4, chCfg)) chCfg[i] = -4; } //-Q			
                    else if (s.Contains(ver + "1.5)")) { if (checkSomeCode(1, chCfg)) chCfg[i] = 1; } //Активная энергия прямого направления, код обращения 1.0 (8C – 1.0)
                    else if (s.Contains(ver + "2.5)")) { if (checkSomeCode(2, chCfg)) chCfg[i] = 2; } //Активная энергия обратного направления, код обращения 2.0 (8C – 2.0)
                    else if (s.Contains(ver + "3.5)")) { if (checkSomeCode(3, chCfg)) chCfg[i] = 3; } //Реактивная энергия прямого направления, код обращения 3.0 (8C – 3.0)
                    else if (s.Contains(ver + "4.5)")) { if (checkSomeCode(4, chCfg)) chCfg[i] = 4; } //Реактивная энергия обратного направления, код обращения 4.0 (8C – 4.0)

                    else if (s.Contains(ver + "1.8)")) { if (checkSomeCode(31, chCfg)) chCfg[i] = 31; } //Линия: активная прямого направления
                    else if (s.Contains(ver + "2.8)")) { if (checkSomeCode(32, chCfg)) chCfg[i] = 32; } //Линия: активная обратного направления
                    else if (s.Contains(ver + "3.8)")) { if (checkSomeCode(33, chCfg)) chCfg[i] = 33; } //Линия: реактивная индуктивная
                    else if (s.Contains(ver + "4.8)")) { if (checkSomeCode(34, chCfg)) chCfg[i] = 34; } //Линия: реактивная емкостная

                    else if (s.Contains("2:1.29)")) { if (checkSomeCode(5, chCfg)) chCfg[i] = 5; }
                    else if (s.Contains("3:1.29)")) { if (checkSomeCode(6, chCfg)) chCfg[i] = 6; }
                    else if (s.Contains("4:1.29)")) { if (checkSomeCode(7, chCfg)) chCfg[i] = 7; }
                    else if (s.Contains("5:1.29)")) { if (checkSomeCode(8, chCfg)) chCfg[i] = 8; }
                    else if (s.Contains("6:1.29)")) { if (checkSomeCode(9, chCfg)) chCfg[i] = 9; }
                    else if (s.Contains("7:1.29)")) { if (checkSomeCode(10, chCfg)) chCfg[i] = 10; }
                    else if (s.Contains("8:1.29)")) { if (checkSomeCode(11, chCfg)) chCfg[i] = 11; }
                    else if (s.Contains("9:1.29)")) { if (checkSomeCode(12, chCfg)) chCfg[i] = 12; }
                }
                return true;
            }
            catch { return false; }
        }

        #endregion

        /// <summary>
        /// Nothing to set here; speed changes happen in HandShake and SendCommand.
        /// </summary>
        public override void SetConnectParameters()
        {
        }

        /// <summary>
        /// Identifies the meter, making up to repeat_ attempts, so a repeat_ of 0 fails at once.
        /// Each attempt sends /?address! and reads one line, which is accepted only if it has at
        /// least 15 characters and names CORAX1 or CORAX3. Once per object it then sends the option
        /// message and reads R1 00() for the serial number; a failure there only clears
        /// SerAndTimeBuf. Any other error is wrapped by WWErrors.CatchException and thrown.
        /// </summary>
        public override void HandShake(int repeat_)
        {
            try
            {
                // While a session is open there is nothing to do until SendCloseSession or a read
                // with no reply clears the flag.
                if (handshake) return;

                int reps = repeat_;
                int h = 0;
                string strAnswerMeter = "";
                bool firstTime = true;
                // A session that started at 300 baud is put back to 300, so identification runs at
                // the same rate as in the first attempt.
                if (start300 && comPort is SerialPort2 && (comPort as SerialPort2).BaudRate != 300)
                {
                    (comPort as SerialPort2).SetBoudRate(300);
                    WWErrors.ToConsole(Properties.CommonResource.logChangeSpeed300, this);
                }

                // APATOR_ONLY_CURRENT = 1 makes profile and event loading return early and marks
                // the profile as done after archive reading.
                if (MeterParam.ContainsKey("APATOR_ONLY_CURRENT") && MeterParam["APATOR_ONLY_CURRENT"].ToString() == "1") OnlyCurrent = true;

                while (h < reps)
                {
                    if (MeterParam.ContainsKey("APATOR_GN_MBT") && MeterParam["APATOR_GN_MBT"].ToString() == "1")
                        mwGN = 1000; else mwGN = 1;
                    if (MeterParam.ContainsKey("APATOR_GP_MBT") && MeterParam["APATOR_GP_MBT"].ToString() == "1")
                        mwGP = 1000; else mwGP = 1;

                    if (needDelay)
                    {
                        // On the first attempt the current port rate decides start300; later
                        // attempts keep that value.
                        if (firstTime)
                        {
                            if (comPort is SerialPort2)
                                start300 = (comPort as SerialPort2).BaudRate == 300;
                            // Pending input is flushed before each request so old bytes are not
                            // read as the answer.
                            ClearInputData();
                        }
                        else ClearInputData();
                    }
                    strAnswerMeter = "/?" + nCall + "!\r\n";

                    comPort.Write(false, WriteTimeout, DelayHD, Convert7to8(Encoding.GetEncoding(CodePage).GetBytes(strAnswerMeter)));
                    if (useDump) WWErrors.ToConsole("S-> " + ReplaceNotReadCharCR(strAnswerMeter.ToCharArray(), strAnswerMeter.Length));
                    // Short pause, then the identification line is read with a fifth of
                    // ReadTimeout per byte.
                    System.Threading.Thread.Sleep(100);

                    firstTime = false;
                    try
                    {
                        strAnswerMeter = readLine(ReadTimeout / 5);
                        if (useDump) WWErrors.ToConsole("R<- " + strAnswerMeter);

                        // Empty, short or unrecognised answers throw inside the attempt; the catch
                        // below counts them and the loop tries again.
                        if (String.IsNullOrEmpty(strAnswerMeter)) { WWErrors.ToConsole(Properties.CommonResource.logNoAnswerFromMeter); throw new Exception(Properties.CommonResource.logNoAnswerFromMeter); }
                        if (strAnswerMeter.Length < 15) throw new Exception(Properties.CommonResource.cHandshakeFail + strAnswerMeter);

                        // The model name must not be at index 0, since it follows /APA and the
                        // baud digit. The reply is logged only on the first identification, while
                        // Vers is still NONE.
                        if (strAnswerMeter.IndexOf("CORAX1") > 0) { if (Vers == Apator_Type.NONE) { WWErrors.ToConsole(Properties.CommonResource.logMeterAnswer + " " + strAnswerMeter); WWErrors.ToConsole(Properties.CommonResource.cMeter + " CORAX1"); } Vers = Apator_Type.CORAX1; }
                        else if (strAnswerMeter.IndexOf("CORAX3") > 0) { if (Vers == Apator_Type.NONE) { WWErrors.ToConsole(Properties.CommonResource.logMeterAnswer + " " + strAnswerMeter); WWErrors.ToConsole(Properties.CommonResource.cMeter + " CORAX3"); } Vers = Apator_Type.CORAX3; }
                        else
                        {
                            Vers = Apator_Type.NONE;
                            WWErrors.ToConsole(Properties.CommonResource.logMeterAnswer + " " + strAnswerMeter);
                            WWErrors.ToConsole(Properties.CommonResource.logUnknownMeterType);
                            throw new Exception(Properties.CommonResource.logUnknownMeterType);
                        }
                        needSpeed = StrNumToBoudRate(strAnswerMeter);
                        break;
                    }
                    catch { h++; }
                }

                // When every attempt has failed, the last answer text goes into the error.
                if (h == reps) throw new Exception(Properties.CommonResource.cHandshakeNoAnswer + strAnswerMeter);
                if (!snGot)
                {
                    try
                    {
                        char[] Buf = new char[100];
                        int len = 0;
                        // Option message: ACK, '1', the baud digit and '1'. The R1 read follows in
                        // the same session.
                        if (SendCommand(ACK + "1" + needSpeedChar + "1", "", ref Buf, ref len))
                        {
                            if (SerAndTimeBuf == null) SerAndTimeBuf = new char[100];
                            if (SendCommand("R1", "00()", ref SerAndTimeBuf, ref stbufLen))
                            {
                                // Serial number: eight decimal digits from index 2 of the reply. A
                                // non-digit there throws, and the catch below drops the buffer.
                                MeterSerial = UInt64.Parse(new string(SerAndTimeBuf, 2, 8));
                                WWErrors.ToConsole(Properties.CommonResource.cMeterSerial + " " + MeterSerial.ToString());
                                snGot = true;
                                noSendOnReadTime = true;
                            }
                        }
                    }
                    catch { SerAndTimeBuf = null; }
                }
                // handshake is set even when the serial read failed.
                handshake = true;
            }
            catch (Exception e)
            {
                string msgErr = Capt + ": " + Properties.CommonResource.cConnectionError2 + ": " + e;
                throw WWErrors.CatchException(e, true, true, msgErr);
            }
        }

        /// <summary>
        /// Left-pads the password with zeros to eight characters, e.g. 1234 becomes 00001234.
        /// Longer passwords are sent unchanged, and an empty one becomes eight zeros.
        /// </summary>
        string GetPW()
        {
            if (password == "") return "00000000";
            string pw = password;
            int l = 8 - password.Length;
            for (int i = 0; i < l; i++) pw = "0" + pw;
            return pw;
        }

        /// <summary>
        /// Parses two hex digits at start, e.g. 1F gives 31; the meter's time fields use this form.
        /// </summary>
        int getI(char[] buf, int start)
        {
            return int.Parse(buf[start].ToString() + buf[start + 1], System.Globalization.NumberStyles.HexNumber);
        }

        /// <summary>
        /// Builds the meter time from the R1 00() reply. When HandShake has already cached that
        /// reply it is reused with no exchange, so the result is the time read at handshake, and
        /// repeated calls return it while the buffer is kept. Otherwise it sends the option message
        /// and, if needed, R1 00() itself. It does not call HandShake and always ends with
        /// SendCloseSession when it returns.
        /// </summary>
        public override DateTime GetTime()
        {
            char[] Buf = null;
            int len = 0;
            if (noSendOnReadTime || SendCommand(ACK + "1" + needSpeedChar + "1", "", ref Buf, ref len))
            {
                if (SerAndTimeBuf == null)
                {
                    SerAndTimeBuf = new char[100];
                    if (!SendCommand("R1", "00()", ref SerAndTimeBuf, ref stbufLen))
                        throw new Exception(Properties.CommonResource.cReadDateError);
                }
                DateTime dt;
                // Fields are hex pairs: day, month and year from index 30, then seconds, minutes
                // and hours from 36; on CORAX3 all shift by 19. This is the same order SetTime
                // writes.
                int offset = Vers == Apator_Type.CORAX3 ? 19 : 0;
                dt = new DateTime(2000 + getI(SerAndTimeBuf, 34 + offset), getI(SerAndTimeBuf, 32 + offset), getI(SerAndTimeBuf, 30 + offset),
                    getI(SerAndTimeBuf, 40 + offset), getI(SerAndTimeBuf, 38 + offset), getI(SerAndTimeBuf, 36 + offset));
                SendCloseSession();
                return dt;
            }
            else throw new Exception(Properties.CommonResource.cReadDateTimeError);
        }

        /// <summary>
        /// Writes the meter clock in this order: handshake, then an option message with 0 in its
        /// second place written straight to the port, then the password with P1, then W1 02(...)
        /// holding the new time.
        /// </summary>
        public override void SetTime(DateTime newTime)
        {
            DateTime TmNow = DateTime.Now;
            HandShake(Repeat); if (!handshake) return;
            try
            {
                DateTime NewTime = newTime;
                char[] Buf = null;
                int len = 0;
                comPort.Write(WriteTimeout, DelayHD, Convert7to8((byte)ACK, 0x30, (byte)needSpeedChar, 0x31, (byte)CR, (byte)LF));
                // The reply to that option message is read with an 800 ms first-byte wait and is
                // not checked.
                len = ReadData(800, ref Buf);

                // The password goes out as eight digits in brackets, e.g. (00001234).
                if (Vers != Apator_Type.NONE && !SendCommand("P1", "(" + GetPW() + ")", ref Buf, ref len))
                {
                    WWErrors.ToConsole(Properties.CommonResource.cPasswordNotAccepted);
                    throw new Exception("");
                }
                if (Vers != Apator_Type.NONE)
                {
                    #region Установка времени

                    int d = NewTime.Day;
                    // Time spent since the call began, plus one second, is added so the value sent
                    // matches the moment of writing; 2.4 s elapsed turns 12:00:00 into 12:00:03.4.
                    // If this shift crosses midnight the set is aborted and reported by the catch.
                    double secs = (DateTime.Now - TmNow).TotalSeconds + 1;
                    NewTime = NewTime.AddSeconds(secs);
                    if (NewTime.Day != d) throw new Exception("");   // нельзя переносить на сутки назад!

                    // Payload order is day, month, year, seconds, minutes, hours, each as two hex
                    // digits; 13:45:30 gives 1E2D0D for the time half.
                    string s = NewTime.Day.ToString("X2") + NewTime.Month.ToString("X2") + (NewTime.Year - 2000).ToString("X2") +
                        NewTime.Second.ToString("X2") + NewTime.Minute.ToString("X2") + NewTime.Hour.ToString("X2");
                    // Only a lone ACK reply counts as success.
                    if (SendCommand("W1", "02(" + s + ")", ref Buf, ref len))
                        if (len == 1 && Buf[0] == ACK)
                            WWErrors.ToConsole(Properties.CommonResource.logUspdRequestSyncSuccess + ". " + Properties.CommonResource.logMeterNewTime + " " + NewTime.ToString(MainVar.cDTime));
                        else throw new Exception("");
                    else throw new Exception("");
                    #endregion
                }
                else throw new Exception("");
            }
            catch (Exception e)
            {
                // The session is closed on both paths, here in the catch and after success below.
                SendCloseSession();
                throw WWErrors.CatchException(new Exception(Properties.CommonResource.logUspdRequestSyncError + ": " + e.Message), true, true, Capt + Properties.CommonResource.cSyncTimeError + e.Message);
            }
            SendCloseSession();
        }

        /// <summary>
        /// Loads the interval profile one calendar day per request, from the day of the last stored
        /// point up to today. Each day begins with an identification request that carries the day.
        /// An option message ending in 9 then returns P.2 with the end stamp, followed by bracket
        /// groups of hex values. CORAX1 meters and OnlyCurrent mode skip this.
        /// </summary>
        public override void LoadProfileData()
        {
            HandShake(Repeat); if (!handshake) return;
            if (Vers == Apator_Type.CORAX1) return;
            if (OnlyCurrent) return;

            WWErrors.ToConsole(Properties.CommonResource.logLoadProfileData, this);
            try
            {
                // получим время последней новой записи в профиле на сервере                  
                DateTime lastTime = GetLastPointProfilV2(IdDevice, PortID);

                // Days start at the date of the last stored point, so that day is requested again.
                DateTime today = DateTime.Today;
                for (DateTime ltime = lastTime.Date; ltime <= today; ltime = ltime.AddDays(1))
                {
                    WWErrors.ToConsole(Capt + ": " + Properties.CommonResource.logLoadProfileDataFromDate + " " + ltime.ToString());

                    // An empty answer is retried once; a second empty answer aborts the whole
                    // load.
                    bool repeatOnce = false;                   
                    string strSnd;
                    while (true)
                    {
                        // запрос профиля Р+
                        strSnd = "/?" + nCall + "P" + DateTimeToHexStr(ltime, false) + DateTimeToHexStr(ltime, false) + "!\r\n";
                        // The request is /?address, P, the day twice as DDMMYY hex, then !, so
                        // start and end fall on the same day.
                        comPort.Write(false, WriteTimeout, DelayHD, Convert7to8(Encoding.GetEncoding(CodePage).GetBytes(strSnd)));
                        if (useDump) WWErrors.ToConsole("S-> " + ReplaceNotReadCharCR(strSnd.ToCharArray(), strSnd.Length));

                        // Identification answer to the profile request, read as in HandShake.
                        strSnd = readLine(ReadTimeout / 5);
                        if (useDump) WWErrors.ToConsole("R<- " + ReplaceNotReadCharCR(strSnd.ToCharArray(), strSnd.Length));
                        if (!String.IsNullOrEmpty(strSnd)) break;
                        if (repeatOnce) throw new Exception(Properties.CommonResource.logRequestNoData);
                        repeatOnce = true;
                    }
                    // если от счетчика получили ответ
                    if (!strSnd.Contains("/APA")) throw new Exception(Properties.CommonResource.cMeterTypeNotDefined);

                    #region одну запись профиля надо запросить
                    char[] Buf = null;
                    int len = 0;
                    int count = 0;
                    // The readout that follows this option message is parsed below.
                    if (SendCommand(ACK + "1" + needSpeedChar + "9", "", ref Buf, ref len))
                    {
                        string Data = new string(Buf, 0, len);
                        // P.2(интервал записи)*(часы)+(минуты)+(секунды)*(день)+(месяц)+(год)                        
                        string dt = GetValByName(Data, "P.2");
                        // Without P.2 the whole load stops here, and the finally block still
                        // closes the session.
                        if (dt == "") { WWErrors.ToConsole(Properties.CommonResource.cIdentificationParamError.TrimEnd('.') + " 'P.2'"); return; }
                        // P.2 holds the stamp of the last interval in yy-mm-dd,hh:mm:ss form.
                        // Intervals are written from midnight of the requested day up to that
                        // stamp.
                        DateTime endDT = BufDTToDateTime(dt, 0);
                        DateTime startT = ltime;
                        // дополнительно контроль интервала профиля
                        string sint = GetValByName(Data, "0.8.4");
                        // A 0.8.4 interval that differs from meterInterval stops the load before
                        // anything for this day is written.
                        if (sint != "" && sint != meterInterval.ToString()) { WWErrors.ToConsole(Properties.CommonResource.cError + ": " + Properties.CommonResource.cWrongInterval2, sint, meterInterval); return; }

                        #region  разобрать сообщение
                        int chCount2 = 4;
                        // Room for 384 statements, e.g. 96 quarter-hour intervals times 4
                        // channels; more values than that throw and fail the load.
                        queryResult = new string[48 * chCount2 * 2];
                        // Starts at the first bracket after the one that holds the P.2 value
                        // itself.
                        int p = Data.IndexOf('(', Data.IndexOf("P.2") + 4);
                        while (startT <= endDT)
                        {
                            // Each bracket group holds 8-hex-digit values. Groups are taken in
                            // order until startT passes endDT.
                            int p1 = Data.IndexOf('(', p);
                            int p2 = Data.IndexOf(')', p1);
                            string s = Data.Substring(p1 + 1, p2 - p1 - 1);
                            p = p1 + 1;
                            // Number of whole values in the group; trailing digits short of 8 are
                            // ignored.
                            int len2 = (s.Length) / 8;
                            int stm = 0;
                            int vint = 100;
                            int ttype = 30;

                            // запишем
                            for (int i = 0; i < len2; i++)
                            {
                                // 4 значения в одной дате
                                int chan = i % chCount2 + 1;
                                // Interval number within the day, counted from 1: with a 30-minute
                                // interval, 01:30 gives 90 / 30 + 1 = 4.
                                int time = (startT.Hour * 60 + startT.Minute) / meterInterval + 1;
                                // Each value is little-endian hex in hundredths: 10270000 reverses
                                // to 00002710, which is 10000, stored as 100.00 before mwGP is
                                // applied.
                                double Val = int.Parse(ReverseHexStr(s.Substring(i * 8, 8)), System.Globalization.NumberStyles.HexNumber) / 100.0;
                                queryResult[count++] = MainVar.MakeExecSQL("AddToData", idFider + ",'" + startT.ToString(MainVar.cDTime) + "'," + (Val * mwGP) + ",1,1," + chan + "," + ttype + "," + stm + ",255," + vint + "," + time);
                                // Values cycle through channels 1 to 4, and after the fourth the
                                // time steps forward one interval.
                                if (chan == chCount2) startT = startT.AddMinutes(meterInterval);
                            }
                        }
                        #endregion
                    }
                    #endregion
                    // Statements run once per day, so days already written stay stored if a later
                    // day fails.
                    ExecSqls();
                    if (count > 0) GetGrPOK = true;
                }
            }
            catch (Exception e)
            {
                SendCloseSession();
                string s = Capt + ": " + Properties.CommonResource.cReadGrError;
                throw WWErrors.CatchException(e, true, true, s);
            }
            finally { SendCloseSession(); }
        }


        /// <summary>
        /// Reads the billing readout and stores, for each channel, the total and three part values.
        /// This covers the current moment and every stored period newer than the last stored
        /// reading. It works only after HandShake has set Vers; while Vers is NONE it returns
        /// without reading.
        /// </summary>
        public override void LoadArchiveData()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveData, this);
            bool b = false;
            try
            {
                #region A++, R3+, R3-, R4+, R4-

                double[] p = new double[4] { 0, 0, 0, 0 };
                double[] pp = new double[4] { 0, 0, 0, 0 };
                double[] np = new double[4] { 0, 0, 0, 0 };
                double[] nd = new double[4] { 0, 0, 0, 0 };
                char[] Buf = null;
                int len = 0;

                // 1 - запросить последний показ в БД
                DateTime last = GetLastDataBillingV2(IdDevice, PortID);
                // Whole days since the last stored reading; a future date gives -1.
                int needDays = (int)(DateTime.Now - last).TotalDays;
                if (needDays < 0) needDays = -1;
                //2 - посчитать сколько суток надо запросить
                DateTime TmNow = DateTime.Now;
                DateTime dt = TmNow;
                // 3 - подготовить результат на все запрошенные сутки
                queryResult = new string[(needDays + 2) * 28];
                int count = 0;
                int otherCountChannel = 4;
                #endregion
                if (!(Vers == Apator_Type.NONE))
                {
                    HandShake(Repeat); if (!handshake) return;
                    WWErrors.ToConsole(Capt + " " + Properties.CommonResource.logGetReadings);
                    // An option message ending in 0 returns the full readout into Buf, which is
                    // parsed below.
                    if (SendCommand(ACK + "1" + needSpeedChar + "0", "", ref Buf, ref len)) { }
                    else return;
                }
                else { return; }


                if (Vers != Apator_Type.NONE) // запрос текущих значений A++ R3+ R3- R4+ R4-
                {
                    bool snIsOk = true;
                    string sn = "";
                    try
                    {
                        // The meter's 0.0.0 value is compared with the request address. A
                        // different number means another meter answered, and the load stops. A
                        // non-numeric value or address is not checked.
                        sn = GetValByName(Buf, len, "0.0.0");
                        int ide;
                        if (sn != "" && int.TryParse(sn, out ide))
                            if (ide != int.Parse(nCall)) snIsOk = false;
                    }
                    catch { }
                    if (!snIsOk) { string err = Capt + " " + Properties.CommonResource.cAnotherMeterAns; WWErrors.ToConsole(err); throw new Exception(err); }
                }

                // сколько отсчетов (суток) запрошено (исходим из того что сегодня есть значения)
                int hc = HowOccurrences(new string(Buf, 0, len), "0.1.2*");
                // hc counts 0.1.2*NN stamps, and ii takes the NN of the last such code in the
                // text; a parse failure leaves ii at 0.
                int ii = 0;
                try { ii = int.Parse(new string(Buf, 0, len).Substring(new string(Buf, 0, len).LastIndexOf("0.1.2*") + 6, 2)); } catch { }
                bool singleReading = false;
                // With no 0.1.2 stamps, a 0.1.0 value is taken as the index and one period is
                // read, dated the first of the current month.
                if (hc == 0 && ii == 0 && (new string(Buf, 0, len)).IndexOf("0.1.0(") > 0)
                {
                    // если нет пакетных сообщений - значит 1 отсчет с объекта
                    string res = GetValByName(new string(Buf, 0, len), "0.1.0");
                    if (res != "")
                    {
                        ii = int.Parse(res);
                        hc = 1; // пакетных сообщений в ответе
                        singleReading = true;
                    }
                }
                // Pages run from hc-1 down to 0 for stored periods, then -1 for the current
                // values.
                needDays = hc - 1;
                string v = "";
                for (int page = needDays; page >= -1; page--)
                {
                    // очищаем
                    p[0] = p[1] = p[2] = p[3] = pp[0] = pp[1] = pp[2] = pp[3] = np[0] = np[1] = np[2] = np[3] = nd[0] = nd[1] = nd[2] = nd[3] = 0;

                    if (page == -1)
                    {
                        WWErrors.ToConsole(Capt + " " + Properties.CommonResource.logCurrentReadings);
                        v = "";
                        dt = TmNow;
                    }
                    else
                    {
                        // Suffix for a stored period: NN = (100 - page + ii) mod 100, written with
                        // two digits. With ii 5, page 0 gives *05 and page 2 gives *03, so page 0
                        // is the entry numbered ii.
                        int n = 100 - page + ii;
                        if (n >= 100) n -= 100;
                        if (n < 10) v = "*0" + n; else v = "*" + n;
                        if (singleReading)   // читать последнюю строку запрещено значит записей не было
                        {
                            dt = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                        }
                        else
                        {
                            // Period stamp from 0.1.2*NN; an empty or all-zero stamp skips the
                            // page.
                            string v2 = GetValByName(Buf, len, "0.1.2" + v);
                            if (v2 != "" && v2 != "00:00:00,00-00-00")
                                dt = BufTDToDateTime(v2, 0);
                            else continue;
                        }
                        if (last >= dt) continue;

                        // A stamp with a nonzero hour or minute skips the page on CORAX3, while on
                        // CORAX1 it is moved to the first of its month. Either way only the date
                        // is kept.
                        if (dt.Hour > 0 || dt.Minute > 0)
                            if (Vers != Apator_Type.CORAX1) continue;
                            else dt = new DateTime(dt.Year, dt.Month, 1, 0, 0, 0);
                        dt = dt.Date;
                        WWErrors.ToConsole(Properties.CommonResource.logRequestArchiveForDate.Trim() + " " + dt.ToString(MainVar.cDT), this);
                    }

                    string[] ss = new string[16];
                    string v3 = "";
                    int ntStart = 1;
                    // CORAX1 reads only code 15 as channel 1; other models read codes 1 to 4 as
                    // channels 1 to 4.
                    if (Vers == Apator_Type.CORAX1) { ntStart = 15; otherCountChannel = 15; }
                    int chCount = 0;
                    for (int _nTariff = ntStart; _nTariff <= otherCountChannel; _nTariff++)
                    {
                        chCount++;
                        // x.8.0 is the total and x.8.1 to x.8.3 are the parts, each with the
                        // period suffix; the current page uses no suffix.
                        ss[0] = GetValByName(Buf, len, v3 + _nTariff + ".8.0" + v);
                        // если ответил на запрос с тарифной зоной
                        if (v3 != "" && ss[0] == "")
                        {
                            ss[0] = GetValByName(Buf, len, _nTariff + ".8.0" + v);
                            if (ss[0] != "") v3 = "";
                        }
                        // double.Parse follows the current culture's decimal separator.
                        if (ss[0] != "") p[chCount - 1] = double.Parse(ss[0]);

                        // A channel with neither x.8.0 nor x.8.1 is skipped but chCount still
                        // advances, so channel numbers stay tied to the code number.
                        ss[1] = GetValByName(Buf, len, v3 + _nTariff + ".8.1" + v); if (ss[1] == "") { if (ss[0] == "") continue; pp[chCount - 1] = np[chCount - 1] = nd[chCount - 1] = 0; }
                        else pp[chCount - 1] = double.Parse(ss[1]);
                        ss[2] = GetValByName(Buf, len, v3 + _nTariff + ".8.2" + v); if (ss[2] == "") nd[chCount - 1] = np[chCount - 1] = 0;
                        else np[chCount - 1] = double.Parse(ss[2]);
                        // A missing x.8.3 is derived as total minus parts 1 and 2, e.g. 200 - (120
                        // + 50) = 30.
                        ss[3] = GetValByName(Buf, len, v3 + _nTariff + ".8.3" + v); if (ss[3] == "") nd[chCount - 1] = p[chCount - 1] - (pp[chCount - 1] + np[chCount - 1]);
                        else nd[chCount - 1] = double.Parse(ss[3]);

                        // A zero total with nonzero parts is replaced by their sum.
                        if (p[chCount - 1] == 0 && (pp[chCount - 1] > 0 || np[chCount - 1] > 0 || nd[chCount - 1] > 0))
                            p[chCount - 1] = pp[chCount - 1] + np[chCount - 1] + nd[chCount - 1];

                        // Four statements per channel, for part 0 (the total) through part 3, each
                        // scaled by mwGN.
                        queryResult[count++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt.ToString(MainVar.cDTime) + "', " + (p[chCount - 1] * mwGN) + ", 1, 1, " + chCount + ", 8, 0, 255,1,0");
                        queryResult[count++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt.ToString(MainVar.cDTime) + "', " + (pp[chCount - 1] * mwGN) + ", 1, 1, " + chCount + ", 8, 1, 255,1,0");
                        queryResult[count++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt.ToString(MainVar.cDTime) + "', " + (np[chCount - 1] * mwGN) + ", 1, 1, " + chCount + ", 8, 2, 255,1,0");
                        queryResult[count++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt.ToString(MainVar.cDTime) + "', " + (nd[chCount - 1] * mwGN) + ", 1, 1, " + chCount + ", 8, 3, 255,1,0");
                    }
                } // for(page

                #region Запись на сервер

                try
                {
                    // The database connection is opened before writing. A write failure closes the
                    // meter session and is rethrown through CatchException with its second
                    // argument false, and the meter is not read again.
                    DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                    ExecSqls();
                }
                catch (Exception ex)
                {
                    // если ошибка записи, не повторять запроса 
                    SendCloseSession();
                    string s = Capt + ": " + Properties.CommonResource.cBdWriteError;
                    throw WWErrors.CatchException(ex, false, true, s);
                }
                #endregion
                // GetAuOK marks success; in OnlyCurrent mode GetGrPOK is set as well.
                if (count > 0)
                {
                    GetAuOK = true;
                    if ((Vers == Apator_Type.CORAX1 & b) || OnlyCurrent)
                    {
                        GetGrPOK = true;
                        OnlyCurrent = true;
                    }
                }
            }
            catch (Exception e)
            {
                SendCloseSession();
                string s = Capt + Properties.CommonResource.cReadArchiveError;
                throw WWErrors.CatchException(e, true, true, s);
            }
            SendCloseSession();
        }
        public override void LoadEnergyParam() { }

        /// <summary>
        /// Reads the event log through an option message ending in 6 and stores each P.98 line
        /// newer than the last stored event. The timestamp follows P.98( in hh:mm:ss,yy-mm-dd form.
        /// The second bracket group, read as hex, is the event code.
        /// </summary>
        public override void LoadLogEventData()
        {
            if (OnlyCurrent) return;
           
            WWErrors.ToConsole(Properties.CommonResource.logLoadLogEventData, this);
            try
            {
                HandShake(Repeat); if (!handshake) return;
                // журнал событий
                DateTime last = GetLastDataJurnal(IdDevice, PortID);
                char[] Buf = null;
                int len = 0;
                if (SendCommand(ACK + "1" + needSpeedChar + "6", "", ref Buf, ref len))
                {
                    string[] ss = new string(Buf, 0, len).Split('\n');

                    // дата записи события
                    DateTime dt = new DateTime();
                    List<string> res = new List<string>();
                    foreach (string s in ss)
                        if (s.StartsWith("P.98"))
                        {
                            dt = BufTDToDateTime(s, 5);
                            if (dt > last)
                            {
                                int head = int.Parse(BufToStr(s, 2), System.Globalization.NumberStyles.HexNumber);
                                res.Add(MainVar.MakeExecSQL("AddToLog", idFider + ",'" + dt.ToString(MainVar.cDTime) + "'," + head));
                            }
                            // queryResult is replaced by the list so far after every P.98 line, so
                            // at the end it holds every new event.
                            queryResult = res.ToArray();
                        }
                    ExecSqls();
                }
                else throw new Exception("");
            }
            catch (Exception e)
            {
                SendCloseSession();
                string s = Capt + Properties.CommonResource.logLoadLogEventDataError;
                throw WWErrors.CatchException(e, true, true, s);

            }
            finally { SendCloseSession(); }
        }
        #region Очистка буфера обмена с компьютером

        /// <summary>
        /// Sends the break frame SOH, B0, ETX with its check byte 0x71 (0x42 ^ 0x30 ^ 0x03) and
        /// clears handshake. Nothing is sent without a handshake. The flag is cleared before
        /// writing, so even a failed write leaves the object needing a new identification.
        /// </summary>
        void SendCloseSession()
        {
            if (handshake)
            {
                handshake = false;
                comPort.Write(WriteTimeout, DelayHD, Convert7to8((byte)SOH, 0x42, 0x30, (byte)ETX, 0x71));
            }
        }
        #endregion
    }
}
