/*
 * Drives one electricity meter through the inherited comPort using an IEC 62056-21 style ASCII
 * exchange, and turns what it reads into stored-procedure calls for the database. A read normally
 * starts with HandShakeRemoute. It sends the sign-on request and accepts only a G1M or G3M reply.
 * Until the clock has been read, it also selects a mode, sends the password and fetches the
 * serial. SendCommand then frames each request with a block check character and gets the answer
 * through ReadData, and the GetValByName, GetLineByNum, BufToStr and GetVal helpers pick values
 * out of it. Each reading routine collects "AddToData", "AddToQuality" or "AddToLog" calls in a
 * list, copies them into queryResult and runs ExecSqls. The handshake flag, the version and
 * password state and the shared Buf and BufT1 buffers carry state between calls, and
 * SendCloseSession sends the break frame and clears handshake so the next read signs on again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;

namespace ARM
{
    /// <summary>
    /// Meter driver built on MeterDevice; the port, timeouts, repeat count, result flags and the
    /// queryResult/ExecSqls pair used by the reading routines here come from the base class.
    /// </summary>
    public class Gama_M: MeterDevice
    {

        #region константы передачи
        /// <summary>
        /// A framed request is SOH, command, STX, data, ETX and one check byte; ACK and NAK arrive
        /// as single-byte answers, which ReadData returns without waiting for ETX.
        /// </summary>
        private const char SOH = (char)0x01; //Start of Header
        private const char STX = (char)0x02; //Start text
        private const char ETX = (char)0x03; //End of text
        private const char EOT = (char)0x04; //End of Transmission
        private const char ACK = (char)0x06; //Acknowledgement
        private const char NAK = (char)0x15; //Negative Acknowledgement 
        private const char CR = (char)0x0D; //возврат каретки
        private const char LF = (char)0x0A; //Перевод стpоки
        #endregion

        #region константы
        /// <summary>
        /// readLine compares raw bytes with this before bit 7 is cleared; 0x8D is what Convert7to8
        /// turns CR into (the table entries for 0xD and 0x0 differ, so bit 7 is set), while LF
        /// passes through unchanged. With GM_8BIT the constructor sets it to plain CR.
        /// </summary>
        private char ENDLINE = (char)0x8D;
        /// <summary>
        /// Set by HandShakeRemoute when the meter answers as G1M or G3M, and cleared by SendPwd
        /// once the password gets a lone ACK; while false, SendPwd returns true without sending
        /// anything.
        /// </summary>
        private bool needPwd;
        private DateTime dt_empty = new DateTime(1996, 1, 1, 0, 0, 0, 0);
        /// <summary>
        /// NONE until the first recognized sign-on reply. HandShakeRemoute treats any other value
        /// as proof of an earlier exchange and pauses first, and GetMeashurement and
        /// GetLogEventData change the codes they ask for on G1M.
        /// </summary>
        private GamaMVers vers = GamaMVers.NONE;
        /// <summary>
        /// Set from the sign-on reply by StrNumToBoudRate, together with needSpeedChar.
        /// </summary>
        private uint needSpeed = 9600;//gama Remote 9600
        /// <summary>
        /// Starts as '5' and is then whatever StrNumToBoudRate picks. It is the second option
        /// character of every mode-select message, whose last character differs per caller: '0' for
        /// LoadCurrent's readout, 'A' for the archive, '6' for measurements, '3' for all journals
        /// and '1' before password commands.
        /// </summary>
        private char needSpeedChar = (char)0x35;
        /// <summary>
        /// SendCloseSession sends the break frame only while this is true; nothing here sets it
        /// false.
        /// </summary>
        private bool needclose = true;
        /// <summary>
        /// Leading character of every string DateTimeToHexStr builds, so the profile request bounds
        /// start with '0'.
        /// </summary>
        private char isSummerDate = (char)0x30;//0 - isSummer==false; 1 - isSummer==true;
        #endregion

        /// <summary>
        /// Reply buffer shared by SetTime, LoadCurrent, GetProfileData and GetLogEventData. It
        /// stays null until ReadData allocates 128000 chars, and every SendCommand that is handed
        /// it overwrites it, so a reply has to be parsed before the next command goes out.
        /// </summary>
        private char[] Buf;
        private int bufLen;
        /// <summary>
        /// Second reply buffer, for the archive and measurement readouts, so those never reuse the
        /// contents of Buf.
        /// </summary>
        private char[] BufT1;
        private int bufLenT1;
        /// <summary>
        /// From meter parameter GM_8BIT; when true, bytes go out and come in as they are with no
        /// bit 7 handling, and lines end with plain CR.
        /// </summary>
        private bool useNetwork;
        /// <summary>
        /// From GM_15. When true, LoadCurrent and GetArhiveData read only channel 1 and ask for
        /// "15.8.x" codes instead of "1.8.x", and readChConfig maps only the 15.x channel codes.
        /// </summary>
        private bool needReadOnly15;
        /// <summary>
        /// Cleared by SetConnectParameters and set by GetTime. While it is false, a successful
        /// sign-on also sends the mode-select message, the password and the serial request; once
        /// true, HandShakeRemoute stops after recognizing the meter.
        /// </summary>
        private bool isTimeReaded;
        private bool isfirst = true;
        /// <summary>
        /// Cache filled by loadQualityParamVocab on first use in readQualityChConfig, and reloaded
        /// whenever it is empty.
        /// </summary>
        private Hashtable qParam;
        /// <summary>
        /// Chooses in GetLogEventData between one mode '3' readout of every journal and a separate
        /// R5 query per journal.
        /// </summary>
        private bool ReadAllEvents;
        /// <summary>
        /// SQL call strings from LoadCurrent, GetArhiveData or GetProfileData; each routine
        /// replaces the list before filling it, and its contents reach ExecSqls through
        /// queryResult.
        /// </summary>
        private List<string> arcQuery;

        /// <summary>
        /// Sets up the meter address and password used by the sign-on and P1 messages. The address
        /// falls back to Nmeter when the CallNum column is absent or empty, and "0" then becomes
        /// empty, so the request goes out as "/?!" plus CR LF. A password of "0000" likewise
        /// becomes empty, and SendPwd then sends "()".
        /// </summary>
        public Gama_M(IDataReader myRead, Connect con) : base(myRead, con)
        {
            // Reading a column the reader doesn't have throws, so the catch treats a missing
            // CallNum like an empty one.
            try
            {
                nCall = myRead["CallNum"].ToString();
            }
            catch
            {
                nCall = "";
            }
            // The order matters: an empty CallNum takes Nmeter first, and only then is "0"
            // cleared, so a meter number of "0" also ends up with no address.
            if (nCall == "")
                nCall = Nmeter;
            if (nCall == "0")
                nCall = "";

            if (password == "0000")
                password = "";

            if (comPort is NetworkPort)
                (comPort as NetworkPort).SetReopenCount(0);
            // A missing GM_8BIT means 7-bit mode; GM_15 is read only when present and otherwise
            // keeps its default of false.
            if (MeterParam.ContainsKey("GM_8BIT"))
                useNetwork = MeterParam["GM_8BIT"].ToString() == "1";
            else
                useNetwork = false;
            if (MeterParam.ContainsKey("GM_15"))
                needReadOnly15 = MeterParam["GM_15"].ToString() == "1";
            // In 8-bit mode received bytes keep bit 7, so readLine must look for a plain CR.
            if (useNetwork)
                ENDLINE = CR;
            this.type = myRead["nametypeschet"].ToString();
            // With OnlyCurrent, GetTime returns the local clock without asking the meter, the
            // profile, archive, journal and quality loads return at once, and LoadCurrent may add
            // an interval value.
            if (MeterParam.ContainsKey("GAMA_ONLY_CURRENT") && MeterParam["GAMA_ONLY_CURRENT"].ToString().Trim() == "1")
                this.OnlyCurrent = true;

        }

        /// <summary>
        /// Reads one reply into buffer and returns how many characters it holds. On a serial or
        /// network port it reads one byte at a time: a first byte of ACK or NAK ends the read at
        /// length 1; otherwise bytes are collected until ETX and the single check byte after it. A
        /// read that throws ends the reply with whatever arrived so far, so a partial frame or 0
        /// can come back. A FilePort is read in one call, and the buffer is replaced by its
        /// contents.
        /// </summary>
        private int ReadData(uint tim, ref char[] buffer)//uint tim - миллисекунды паузы между передачей и приемом
        {
            // Callers may pass smaller arrays (100 chars in SendPwd, 32 in GetSerial); the
            // overflow check below then caps the reply at that length.
            if (buffer == null)
                buffer = new char[128000];

            int buflen = 0;
            if (comPort is FilePort)
            {
                byte[] tempbuf = comPort.Read(tim, false);
                buffer = Encoding.ASCII.GetString(tempbuf).ToCharArray();
                buflen = buffer.Length;
            }
            else
            {
                byte[] cc = new byte[1];
                try
                {
                    // The first byte gets the whole timeout and each later byte half of it: with a
                    // ReadTimeout of 3000 ms that is 3000 ms, then 1500 ms per byte.
                    comPort.Read(tim, cc, 1, false);
                    buffer[0] = (char)cc[0];
                    buflen = 1;
                    if (buffer[0] == ACK || buffer[0] == NAK)//если получен сигнал подтверждения, то заканчиваем прием
                        return buflen;
                    while (cc[0] != ETX)
                    {
                        comPort.Read(tim / 2, cc, 1, false);
                        buffer[buflen] = (char)cc[0];
                        buflen++;
                        // On overflow the whole reply is dropped, the length is reset to 0 and the
                        // port input is cleared, so the tail of the oversized answer isn't
                        // mistaken for the next reply; SendCommand then reports no data.
                        if (buflen >= buffer.Length - 1)
                        {
                            WWErrors.ToConsole(Properties.CommonResource.logReadDataOverflow, buffer.Length);
                            buflen = 0;
                            ClearInputDataExt(true, true);
                            break;
                        }
                    }
                    // Taken when ETX ended the loop; the byte after ETX is the block check
                    // character that SendCommand verifies.
                    if (cc[0] == ETX)
                    {
                        comPort.Read(tim / 2, cc, 1, false);//читаем CRC
                        buffer[buflen] = (char)cc[0];
                        buflen++;
                    }
                }
                catch { }
            }
            // The mask runs over the whole array, including characters past buflen that are left
            // over from earlier replies.
            if (buflen > 0)
                ConvertChar8to7(ref buffer);

            return buflen;
        }

        /// <summary>
        /// Public entry point; the repeat count goes straight to HandShakeRemoute.
        /// </summary>
        public override void HandShake(int repeat)
        {
            HandShakeRemoute(repeat);
        }
        /// <summary>
        /// Clearing the flag makes the next successful sign-on go through mode select, password and
        /// serial again.
        /// </summary>
        public override void SetConnectParameters()
        {
            isTimeReaded = false;
        }

        /// <summary>
        /// нет изменения скорости и разные биты
        /// </summary>
        private byte[] Convert7to8(params byte[] buf)
        {
            // Network mode returns the same array untouched. Otherwise each byte is copied, and
            // bit 7 is set when the table entries for its low and high nibble differ. For example,
            // 'B' (0x42) looks up m[2]=0 and m[4]=0 and stays 0x42, while 'C' (0x43) looks up
            // m[3]=1 and m[4]=0 and becomes 0xC3.
            if (this.useNetwork)
                return buf;
            byte[] m = { 1, 0, 0, 1, 0, 1, 1, 0, 0, 1, 1, 0, 1, 0, 0, 1 };
            byte[] outBuf = new byte[buf.Length];
            for (int i = 0; i < buf.Length; i++)
            {
                if ((m[buf[i] & 0x0F] ^ m[(buf[i] >> 4) & 0x0F]) == 1)
                    outBuf[i] = (byte)(buf[i] | 0x80);
                else
                    outBuf[i] = buf[i];
            }
            return outBuf;
        }
        /// <summary>
        /// Works in place: every element of the array, used or not, loses bit 7; nothing happens in
        /// network mode.
        /// </summary>
        private void ConvertChar8to7(ref char[] buf)
        {
            if (this.useNetwork)
                return;
            for (int i = 0; i < buf.Length; i++)
                buf[i] = (char)(buf[i] & 0x7F);
        }
        /// <summary>
        /// Casting each char to byte keeps its low 8 bits before bit 7 is cleared; the result is
        /// built as a new string one character at a time.
        /// </summary>
        private string ConvertStr8to7(string buf)
        {
            if (this.useNetwork)
                return buf;
            string outBuf = "";
            for (int i = 0; i < buf.Length; i++)
                outBuf += ((char)((byte)buf[i] & 0x7F)).ToString();
            return outBuf;
        }

        /// <summary>
        /// Reads the sign-on reply one byte at a time, up to 100 bytes, or in one call from a
        /// FilePort. A read that throws ends the line with what has arrived, so a timeout yields a
        /// short string that HandShakeRemoute rejects by its length.
        /// </summary>
        private string readLine(uint tm)
        {
            byte[] buf = new byte[100];
            int l = 0;
            try
            {
                if (comPort is FilePort)
                {
                    l = comPort.Read(buf, 0, buf.Length);
                }
                else
                {
                    byte[] c = new byte[1];
                    while (l < buf.Length)
                    {
                        comPort.Read(tm, c, 1, false);

                        // After ENDLINE one more byte, expected to be LF, is read and dropped; a
                        // bare LF ends the line at once. A plain CR received in 7-bit mode does
                        // not equal ENDLINE, so it is stored and then removed by the trim below.
                        if (c[0] == (byte)ENDLINE || c[0] == LF)
                        {
                            if (c[0] == LF)
                                break;
                            comPort.Read(tm, c, 1, false);//читаем LF после RF
                            break;
                        }
                        buf[l] = c[0];
                        l++;
                    }
                }
            }
            catch { }
            // Only CR is trimmed; bit 7 is cleared after decoding.
            return ConvertStr8to7(System.Text.Encoding.UTF7.GetString(buf, 0, l).Trim(new char[] { '\r' }));
        }
        /// <summary>
        /// Collects the frame the meter sends after the mode-select message: bytes up to ETX plus
        /// the following check byte, at most 100 in all. HandShakeRemoute only checks that the
        /// result is not empty; the check byte is not verified here.
        /// </summary>
        private string readP0(uint tm)
        {
            byte[] buf = new byte[100];
            int l = 0;
            try
            {
                byte[] c = new byte[1];
                while (l < buf.Length)
                {
                    comPort.Read(tm, c, 1, false);

                    if (c[0] == ETX)
                    {
                        buf[l] = c[0];
                        l++;
                        comPort.Read(tm, c, 1, false);//читаем CRC
                        buf[l] = c[0];
                        l++;
                        break;
                    }
                    buf[l] = c[0];
                    l++;
                }
            }
            catch { }
            return ConvertStr8to7(System.Text.Encoding.UTF7.GetString(buf, 0, l));
        }

        /// <summary>
        /// Signs on to the meter unless handshake is already set. Each attempt writes "/?" + nCall
        /// + "!" CR LF, e.g. "/?12345!" for address 12345, then reads the reply line. The reply is
        /// accepted only if it has at least 15 characters, starts with "/EGM" in any case and
        /// contains G3M or G1M. A failure while reading or checking a reply clears the input and
        /// tries again, up to repeat attempts. A write error, or failure on the last attempt, is
        /// rethrown wrapped with the device caption.
        /// </summary>
        public void HandShakeRemoute(int repeat)
        {
            try
            {
                if (handshake)
                {//уже прошли успешно handshake
                    return;
                }
                int rr = 0;
                string s = "";
                // A version other than NONE shows the meter has answered before on this instance,
                // so the 2 s pause lets the previous exchange finish.
                if (vers != GamaMVers.NONE)
                {//бывал на связи с прибором, а значит и флаги инициализированы
                    Thread.Sleep(2000);//дать возможность завершиться обмену по предыдущей точке учета
                }

                // Pending input is discarded so an old answer isn't read as the sign-on reply.
                ClearInputDataExt(true, true, 2000);

                while (rr < repeat)
                {
                    {
                        s = "/?" + nCall + "!\r\n"; //пытаемся достучаться до электросчётчика
                        if (useDump)
                            WWErrors.ToConsole("S-> " + PrepareBufToLog(s.ToCharArray(), s.Length));
                        comPort.Write(false, WriteTimeout, 0, Convert7to8(Encoding.GetEncoding(Device.CodePage).GetBytes(s)));
                        isfirst = false;
                    }
                    try
                    {
                        s = readLine(ReadTimeout);
                        if (useDump)
                            WWErrors.ToConsole("R<- " + PrepareBufToLog(s.ToCharArray(), s.Length));

                        // A short or empty line, as left by a timeout, counts as a lost connection
                        // and triggers the next attempt.
                        if (s.Length < 15)
                            throw new Exception(Properties.CommonResource.logConnectLost + " " + s);

                        if (!s.ToUpper().StartsWith("/EGM"))
                            throw new Exception(Properties.CommonResource.logUnknownMeterType + " " + s);

                        // Must run before the mode-select message below, which embeds
                        // needSpeedChar.
                        needSpeed = StrNumToBoudRate(s);
                        // G3M is checked before G1M; an unrecognized reply resets vers to NONE, so
                        // the next sign-on skips the pause.
                        if (s.IndexOf("G3M") > 0)
                        {
                            if (vers == GamaMVers.NONE)
                                WWErrors.ToConsole(Properties.CommonResource.logMeterAnswer + " " + s);
                            vers = GamaMVers.G3M;
                            needPwd = true;
                        }
                        else if (s.IndexOf("G1M") > 0)
                        {
                            if (vers == GamaMVers.NONE)
                                WWErrors.ToConsole(Properties.CommonResource.logMeterAnswer + " " + s);
                            vers = GamaMVers.G1M;
                            needPwd = true;
                        }
                        else
                        {
                            vers = GamaMVers.NONE;
                            WWErrors.ToConsole(Properties.CommonResource.logMeterAnswer + " " + s);
                            WWErrors.ToConsole(Properties.CommonResource.logUnknownMeterType);
                            throw new Exception(Properties.CommonResource.logUnknownMeterType);
                        }

                        // Sent only while the clock has not been read and the password is still
                        // needed. There are up to two tries: the first non-empty answer ends them,
                        // and two empty answers throw NoMessageException, which the catch below
                        // counts as a failed attempt.
                        if (!isTimeReaded && needPwd)
                        {
                            for (int jj = 0; jj <= 1; jj++)
                            {
                                string cs = ACK + "0" + needSpeedChar + "1\r\n";
                                comPort.Write(false, WriteTimeout, 0, Convert7to8(Encoding.GetEncoding(Device.CodePage).GetBytes(cs)));
                                if (useDump)
                                    WWErrors.ToConsole("S-> " + PrepareBufToLog(cs.ToCharArray(), cs.Length));
                                string answer = readP0(ReadTimeout);
                                if (useDump)
                                    WWErrors.ToConsole("R<- " + PrepareBufToLog(answer.ToCharArray(), answer.Length));
                                if (answer.Length > 0)
                                    break;
                                else if (jj == 1)
                                    throw new NoMessageException();
                            }
                        }

                        // SendPwd turns every error into false, and false only skips the serial
                        // read; the attempt still breaks out as a success.
                        if (isTimeReaded == false && SendPwd()){
                            GetSerial();
                        }

                        break;//OK
                    }
                    catch
                    {
                        // rr counts failed attempts; input is cleared before the next one.
                        rr++;
                        ClearInputDataExt(true, true, 2000);
                    }

                }

                // With repeat 0 the loop never runs, and this throws at once.
                if (rr >= repeat)//нет повторений
                    throw new Exception(Properties.CommonResource.logMeterNotAnswer + " " + s);
                // Later calls return at the top until SendCloseSession, or an empty reply in
                // SendCommand, clears the flag.
                handshake = true;
            }
            catch (Exception ex)
            {

                string msg = Capt + Properties.CommonResource.cConnectionError;
                throw WWErrors.CatchException(ex, true, true, msg);
            }
        }

        /// <summary>
        /// XOR of every character after the first, kept to 7 bits, so the leading SOH or STX is
        /// left out. For the empty-password frame SOH "P1" STX "()" ETX: 0x50 ^ 0x31 = 0x61, ^ 0x02
        /// = 0x63, ^ 0x28 = 0x4B, ^ 0x29 = 0x62, ^ 0x03 = 0x61, which is 'a'.
        /// </summary>
        private byte BCC(string s)
        {
            byte sum = 0;
            for (int i = 1; i < s.Length; i++)
            {
                sum ^= (byte)s[i];
                sum &= 0x7F;
            }
            return sum;
        }
        /// <summary>
        /// The check covers the first len-1 characters, leaving out the received check byte itself.
        /// </summary>
        private bool isCorrectBCC(char[] Buf, int len, byte CRC)
        {
            string s = new string(Buf, 0, len - 1);
            return (BCC(s) == CRC);
        }
        /// <summary>
        /// Sends the password as P1, with the password in parentheses. needPwd is cleared only when
        /// the answer is a lone ACK. A NAK, an empty reply or a bad checksum throws in SendCommand
        /// and comes back as false. Any other answer with a valid checksum returns true but leaves
        /// needPwd set, so the next call sends the password again.
        /// </summary>
        private bool SendPwd()
        {
            if (!needPwd) return true;
            try
            {
                int l = 0;
                char[] bufL = new char[100];
                bool ret = SendCommand("P1", "(" + password + ")", ref bufL, ref l);
                if (ret && l == 1 && bufL[0] == ACK)
                {
                    needPwd = false;
                }
                return ret;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Makes a reply readable for the dump log. SOH, STX, ETX, NAK and ACK become names in
        /// angle brackets, braces are doubled, and output stops at the first NUL. Other characters,
        /// EOT among them, are copied as they are.
        /// </summary>
        private static string PrepareBufToLog(char[] buf, int len)
        {
            string s = "";
            for (int i = 0; i < len; i++)
            {
                if (buf[i] == 0)
                    break;
                switch (buf[i])
                { 
                    case SOH:
                        s +="<SOH>";
                        break;
                    case STX:
                        s +="<STX>";
                        break;
                    case ETX:
                        s += "<ETX>";
                        break;
                    case NAK:
                        s += "<NAK>";
                        break;
                    case ACK:
                        s += "<ACK>";
                        break;
                    case '{':
                    case '}':
                        s += buf[i].ToString() + buf[i].ToString();
                        break;
                    default:
                        s += buf[i].ToString();
                        break;
                }
            }
            // A trailing CR LF needs at least two characters; an empty answer logs as nothing.
            if(s.Length>=2 && s[s.Length-1]=='\n' && s[s.Length-2]=='\r')
                s=s.Substring(0,s.Length-2)+"<CR><LF>";
            return s;
        }

        /// <summary>
        /// Sends one request and reads its answer into Buf. An empty index sends the command itself
        /// plus CR LF, which the callers use for the ACK mode-select messages. Otherwise the frame
        /// is SOH, command, STX, index, ETX and BCC: ("R5", "0.9.1()") goes out as SOH "R5" STX
        /// "0.9.1()" ETX and its check byte. Each path that returns gives true; an empty reply, a
        /// NAK, a close frame or a bad checksum throws instead.
        /// </summary>
        private bool SendCommand(string command, string index, ref Char[] Buf, ref int len)
        {
            string s = "";
            if (index == "")
            {
                s = command + "\r\n";
            }
            else
            {
                s = SOH + command + STX + index + ETX;
                s += ((char)BCC(s)).ToString();
            }
            String sErr = "";
            byte[] bt1 = Convert7to8(Encoding.GetEncoding(Device.CodePage).GetBytes(s));

            if (useDump)
                WWErrors.ToConsole("S-> " + PrepareBufToLog(s.ToCharArray(), s.Length));
            comPort.Write(false, WriteTimeout, DelayHD, bt1);
            // Only R1 waits an extra second, and only when the read timeout is under 2000 ms.
            if (command == "R1" && ReadTimeout < 2000)
                Thread.Sleep(1000);
            len = ReadData(ReadTimeout, ref Buf);
            // handshake is cleared so the next operation signs on again instead of talking into a
            // dead session.
            if (len <= 0)
            {
                handshake = false;
                throw new Exception((Properties.CommonResource.cNoDataCommand).TrimEnd() + " " + command + " " + index + ")");
            }
            if (useDump)
                WWErrors.ToConsole("R<- " + PrepareBufToLog(Buf, len));
            // A lone ACK has no check byte to verify.
            if (len == 1 && Buf[0] == ACK)
                return true;

            if (len == 1 && Buf[0] == NAK)
                throw new Exception((Properties.CommonResource.cErrorCommand).TrimEnd() + " " + command + " " + index + Properties.CommonResource.cNotSupportedOrRejected);
            // Five characters with 'B' and '0' at positions 1 and 2 have the shape of the break
            // frame SendCloseSession sends, so the meter has ended the session.
            if (len == 5 && Buf[1] == 'B' && Buf[2] == '0')
                throw new Exception((Properties.CommonResource.cErrorCommand).TrimEnd() + " " + command + " " + index + " " + Properties.CommonResource.cmdMeterCloseConnect);

            // Loops until the answer is accepted. A matching check byte ends it, and an ETX as the
            // last character makes len cover one more character. Otherwise, on a network port,
            // garbageToBuf is switched on, the input is cleared, and any bytes left in garbageBuf
            // are appended before checking again. With nothing to append, the checksum error is
            // thrown.
            while (true)
            {
                if (isCorrectBCC(Buf, len, (byte)Buf[len - 1]))
                    break;
                if ((byte)Buf[len - 1] == ETX)
                {//костыль - на EOF есть символ CRC, необходимо читать на один больше
                    len++;
                    break;
                }
                if (!garbageToBuf && comPort is NetworkPort)
                {
                    garbageToBuf = true;
                }
                ClearInputDataExt(true, true);
                if (garbageToBuf && garbageBuf != null && garbageBuf.Count > 0)
                {
                    foreach (byte g in garbageBuf)
                    {
                        Buf[len] = (char)g; ;
                        len++;
                    }
                    garbageBuf.Clear();
                    continue;
                }

                throw new Exception((Properties.CommonResource.logUspdRequestBaseUpdateCrc).TrimEnd() + " " + sErr);//контрольная сумма плохая. 
            }
            return true;
        }
        /// <summary>
        /// Reads a two-digit year, month and day at start, start+3 and start+6, skipping one
        /// separator between each; the year gets 2000 added. GetTime passes 7, assuming the reply
        /// starts with STX and the six characters "0.9.2(".
        /// </summary>
        private DateTime BufToDate(char[] Buf, int start)
        {
            int year;
            int month;
            int day;

            year = int.Parse(Buf[start].ToString() + Buf[start + 1].ToString()) + 2000;
            month = int.Parse(Buf[start + 3].ToString() + Buf[start + 4].ToString());
            day = int.Parse(Buf[start + 6].ToString() + Buf[start + 7].ToString());
            return new DateTime(year, month, day, 0, 0, 0, 0);
        }
        /// <summary>
        /// Same layout for hour, minute and second, combined with the date of dt: "13:45:30" at
        /// start gives 13, 45 and 30.
        /// </summary>
        private DateTime BufToTime(char[] Buf, int start, DateTime dt)
        {
            int hour;
            int min;
            int sec;

            hour = int.Parse(Buf[start].ToString() + Buf[start + 1].ToString());
            min = int.Parse(Buf[start + 3].ToString() + Buf[start + 4].ToString());
            sec = int.Parse(Buf[start + 6].ToString() + Buf[start + 7].ToString());
            return new DateTime(dt.Year, dt.Month, dt.Day, hour, min, sec, 0);
        }
        /// <summary>
        /// Parses a time stamp of the form X-YY-MM-DD,hh:mm, where X is any single character.
        /// Without the '-' at start+1, start moves back by 2, so the same offsets read
        /// YY-MM-DD,hh:mm. Seconds are always 0. An all-zero stamp such as "0-00-00-00,00:00" gives
        /// year 2000, month 0 and day 0, and returns DateTime.MinValue instead of throwing.
        /// </summary>
        private DateTime BufToDateTime(string Buf, int start = 0)
        {
            int year;
            int month;
            int day;
            int hour;
            int min;
            int sec;

            if (Buf[start + 1] != '-')
            {// no sign or zero
                start -= 2;
            }
            year = int.Parse(Buf[start + 2].ToString() + Buf[start + 3].ToString()) + 2000;
            month = int.Parse(Buf[start + 5].ToString() + Buf[start + 6].ToString());
            day = int.Parse(Buf[start + 8].ToString() + Buf[start + 9].ToString());
            hour = int.Parse(Buf[start + 11].ToString() + Buf[start + 12].ToString());
            min = int.Parse(Buf[start + 14].ToString() + Buf[start + 15].ToString());
            sec = 0;
            if (year == 2000 && month == 0 && day == 0)
                return DateTime.MinValue;
            return new DateTime(year, month, day, hour, min, sec, 0);
        }
        /// <summary>
        /// Parses the compact form YYMMDDhhmm; at 11 characters or more the first one is skipped as
        /// a prefix, matching the shape DateTimeToHexStr builds. Seconds are 0, and an all-zero
        /// date gives MinValue. With no prefix and '2' as the first character, the value is taken
        /// as UTC: the DateTime is Unspecified, which ToLocalTime treats as UTC.
        /// </summary>
        private DateTime StrToDateTime(string Buf)
        {
            int start = 0;
            if (Buf.Length >= 11)
                start = 1;
            int year;
            int month;
            int day;
            int hour;
            int min;
            int sec;

            year = int.Parse(Buf[start].ToString() + Buf[start + 1].ToString()) + 2000;
            month = int.Parse(Buf[start + 2].ToString() + Buf[start + 3].ToString());
            day = int.Parse(Buf[start + 4].ToString() + Buf[start + 5].ToString());
            hour = int.Parse(Buf[start + 6].ToString() + Buf[start + 7].ToString());
            min = int.Parse(Buf[start + 8].ToString() + Buf[start + 9].ToString());
            sec = 0;
            if (year == 2000 && month == 0 && day == 0)
                return DateTime.MinValue;
            DateTime dt=new DateTime(year, month, day, hour, min, sec, 0);
            if(start == 0 && Buf[0] == '2')
                dt = dt.ToLocalTime();
            return dt;
        }
        /// <summary>
        /// Returns the integer inside the num-th pair of parentheses, counting from 1: for
        /// "A(1)(2)(3)(15)" and num 4, the text "15" gives 15. Too few '(' or text that doesn't
        /// parse gives 0, so a failure can't be told apart from a real zero.
        /// </summary>
        private int BufToInt(string sBuf, int num)
        {
            try
            {
                int nn = -1;
                for (int i = 0; i < num; i++)
                {
                    nn = sBuf.IndexOf('(', nn + 1);
                    if (nn < 0)
                        return 0;
                }
                // A missing ')' makes the length negative, Substring throws, and the catch returns
                // 0.
                int kk = sBuf.IndexOf(')', nn + 1);
                return Int32.Parse(sBuf.Substring(nn + 1, kk - nn - 1));
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Same search as BufToInt, but the text is parsed as hexadecimal: "(1A)" gives 26. Failure
        /// also returns 0.
        /// </summary>
        private int BufHexToInt(string sBuf, int num)//num - число в шестнадцатиричной системе счисления
        {
            try
            {
                int nn = -1;
                for (int i = 0; i < num; i++)
                {
                    nn = sBuf.IndexOf('(', nn + 1);
                    if (nn < 0)
                        return 0;
                }
                int kk = sBuf.IndexOf(')', nn + 1);
                return Int32.Parse(sBuf.Substring(nn + 1, kk - nn - 1), System.Globalization.NumberStyles.HexNumber);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Reads the serial number once per instance: a non-zero MeterSerial returns at once. It
        /// sends R5 "0.0.0()" and parses the text between the first '(' and ')'. Every error is
        /// swallowed, and a failed TryParse sets MeterSerial to 0, so a later handshake tries
        /// again.
        /// </summary>
        private void GetSerial()
        {
            try
            {
                if (MeterSerial > 0)
                    return;
                WWErrors.ToConsole(Properties.CommonResource.logGetSerial, this);
                int l = 0;
                // 32 characters cap the reply; a longer answer overflows in ReadData, SendCommand
                // throws, and no serial is stored.
                char[] bufl = new char[32];
                if (SendCommand("R5", "0.0.0()", ref bufl, ref l))
                {
                    string s = new string(bufl, 0, l);
                    int n1=s.IndexOf('(');
                    int n2 = s.IndexOf(')');
                    s = s.Substring(n1 + 1, n2 - n1 - 1);
                    if(UInt64.TryParse(s, out MeterSerial))
                        WWErrors.ToConsole(Properties.CommonResource.logMeterSerial + s, this);
                }
            }
            catch { }
        }
        /// <summary>
        /// Reads the meter clock, date first and then time, closes the session and sets
        /// isTimeReaded, so later sign-ons on this instance skip mode select, password and serial.
        /// </summary>
        public override DateTime GetTime()
        {
            // With OnlyCurrent the local clock is returned, and the only meter traffic is closing
            // a session that is still open.
            if(this.OnlyCurrent == true)
            {
                SendCloseSession();
                isTimeReaded = true;
                return DateTime.Now;
            }
            if (!handshake)
            {
                // UseRemoteCommand forces the full sign-on with password, which the date and time
                // requests below need.
                if (this.UseRemoteCommand)
                    isTimeReaded = false;//если это первое чтение, то переинициализируем DLM_Device
                // Only one attempt is made here.
                HandShakeRemoute(1);//связь по своим протоколам не была прервана запросом времени
                if (!handshake)
                    throw new Exception(Properties.CommonResource.cReadTimeError);
            }
            char[] buff = new char[8192];
            int len = 0;

            // True at once when the password was already accepted.
            if (SendPwd())
            {
                DateTime dt;
                // Both requests share buff, so the date is parsed before the time request
                // overwrites it.
                if (SendCommand("R5", "0.9.2()", ref buff, ref len))
                {
                    dt = BufToDate(buff, 7);
                }
                else
                {
                    throw new Exception(Properties.CommonResource.cReadDateError);
                }
                if (SendCommand("R5", "0.9.1()", ref buff, ref len))
                {
                    dt = BufToTime(buff, 7, dt);
                }
                else
                {
                    throw new Exception(Properties.CommonResource.cReadTimeError);
                }

                // Closing clears handshake, so the next operation signs on again.
                SendCloseSession();
                isTimeReaded = true;
                return dt;
            }
            else
            {
                throw new Exception(Properties.CommonResource.cReadDateTimeError);
            }
        }
        /// <summary>
        /// Writes a new clock value to the meter. After sign-on it sends mode select '1' and the
        /// password, then two W5 writes and the time write, each of which must be answered by a
        /// lone ACK, then C.136.3(). Any missing ACK throws an empty exception; the catch closes
        /// the session and rethrows with the sync error text. If handshake is still false after
        /// sign-on, nothing is written.
        /// </summary>
        public override void SetTime(DateTime newTime)
        {
            DateTime now = DateTime.Now;

            HandShakeRemoute(this.Repeat);
            if (!handshake)
                return;

            try
            {
                if (!SendCommand(ACK + "0" + needSpeedChar + "1", "", ref Buf, ref bufLen))
                {
                    WWErrors.ToConsole(Capt + Properties.CommonResource.cNoDataCommand.Trim() + " 0" + needSpeedChar + "1");
                    throw new Exception("");
                }

                if (!SendPwd())
                {
                    WWErrors.ToConsole(Capt + Properties.CommonResource.cPasswordNotAccepted);
                    throw new Exception("");
                }
                //разрешаем синхронизацию минут с УСПД
                if (SendCommand("W5", "96.70.1(000000249668)", ref Buf, ref bufLen) && (bufLen == 1) && (Buf[0] == ACK)
                    && SendCommand("W5", "C.136.1()", ref Buf, ref bufLen) && (bufLen == 1) && (Buf[0] == ACK))
                {
                    // The value written is newTime plus 6 seconds in yyyyMMddHHmmss form: 12:00:00
                    // becomes a string ending in "120006", and the same shifted time is logged.
                    DateTime newDT = newTime.AddSeconds(6);
                    if (SendCommand("W5", "1.0.0(" + newDT.ToString("yyyyMMddHHmmss") + ")", ref Buf, ref bufLen) && (bufLen == 1) && (Buf[0] == ACK))
                    {
                        bool retWrite = SendCommand("W5", "C.136.3()", ref Buf, ref bufLen);
                        if (!retWrite || bufLen != 1 || Buf[0] != ACK)
                        {
                            throw new Exception("");
                        }
                        if (retWrite)
                        {
                            WWErrors.ToConsole(Properties.CommonResource.logUspdRequestSyncSuccess + ". " + Properties.CommonResource.logMeterNewTime + " " + newDT.ToString(MainVar.cDTime));
                            SendCloseSession();
                            return;
                        }
                        else
                        {
                            throw new Exception("");
                        }
                    }                    
                }
                throw new Exception("");
            }
            catch (Exception ex)
            {
                // The session is closed before rethrowing, so the meter session isn't left open.
                SendCloseSession();
                throw WWErrors.CatchException(ex, true, true, Capt + Properties.CommonResource.cSyncTimeError + ex.Message);
            }
        }
        /// <summary>
        /// Reads the current register values with a mode '0' readout. For each channel (1 to 4, or
        /// just 1 with GM_15), x.8.0 is required and x.8.1, x.8.2 and x.8.3 are optional. Each
        /// present channel adds four AddToData rows stamped with the read time.
        /// </summary>
        public override void LoadCurrent()// - класс устройства 
        {
            try
            {
                HandShakeRemoute(this.Repeat);
                if (!handshake)
                    return;
                WWErrors.ToConsole(Capt + " " + Properties.CommonResource.logCurrentReadings);

                // The whole readout arrives in one answer into Buf.
                if (SendCommand(ACK + "0" + needSpeedChar + "0", "", ref Buf, ref bufLen))
                {
                    double[] d = new double[4];
                    double[] p = new double[4];
                    double[] pm = new double[4];
                    double[] pp = new double[4];

                    DateTime ParTime = DateTime.Now;
                    this.arcQuery = new List<string>();
                    string Buffer = new string(Buf, 0, bufLen);

                    d[0] = p[0] = pm[0] = pp[0] = 0;
                    d[1] = p[1] = pm[1] = pp[1] = 0;
                    d[2] = p[2] = pm[2] = pp[2] = 0;
                    d[3] = p[3] = pm[3] = pp[3] = 0;
                    string[] str = new string[12];
                    DateTime now = DateTime.Now;
                    bool wrMeasurement = false;

                    for (int i = 1; i <= (needReadOnly15 ? 1 : 4); i++)
                    {
                        string p5 = needReadOnly15 && i == 1 ? "5" : "";
                        // For channel 2 the codes are "2.8.0" to "2.8.3"; with GM_15, channel 1
                        // becomes "15.8.0" to "15.8.3". Without GM_15, a missing "1.8.0" is
                        // replaced by "15.8.0", but the other registers are still looked up as
                        // "1.8.x".
                        str[0] = GetValByName(Buffer, i + p5 + ".8.0");
                        if (i == 1 && str[0] == "" && p5 == "")//если нет 1.8.0 пробуем 15.8.0
                            str[0] = GetValByName(Buffer, "15.8.0");
                        // A channel without its total is skipped, so no rows at all are written
                        // for it.
                        if (str[0] == "")
                        {
                            if (i <= 4)
                                continue;
                            else
                                break;
                        }
                        d[i - 1] = double.Parse(str[0]);

                        str[1] = GetValByName(Buffer, i + p5 + ".8.1");
                        if (str[1] == "")
                        {
                            pp[i - 1] = 0;
                            pm[i - 1] = 0;
                            p[i - 1] = 0;
                        }
                        else
                        {
                            pp[i - 1] = double.Parse(str[1]);
                        }

                        str[2] = GetValByName(Buffer, i + p5 + ".8.2");
                        if (str[2] == "")
                        {
                            pm[i - 1] = 0;
                            p[i - 1] = 0;
                        }
                        else
                        {
                            pm[i - 1] = double.Parse(str[2]);
                        }

                        str[3] = GetValByName(Buffer, i + p5 + ".8.3");
                        if (str[3] == "")
                        {
                            // A missing x.8.3 is derived only when the total and both other values
                            // are non-zero: 100, 60 and 30 give 100 - (60 + 30) = 10. Otherwise it
                            // is 0.
                            if (d[i - 1] != 0 && pp[i - 1] != 0 && pm[i - 1] != 0)
                                p[i - 1] = d[i - 1] - (pp[i - 1] + pm[i - 1]);
                            else
                                p[i - 1] = 0;
                        }
                        else
                        {
                            p[i - 1] = double.Parse(str[3]);
                        }

                        // The trailing fields differ only in the register number, 8,0 to 8,3,
                        // matching d, pp, pm and p.
                        arcQuery.Add(MainVar.MakeExecSQL("AddToData",
                            idFider + ",'" + ParTime.ToString(MainVar.cDTime) + "'," + d[i - 1].ToString() + ",1,1," + i.ToString() + ",8,0,255,1,0"));
                        arcQuery.Add(MainVar.MakeExecSQL("AddToData",
                            idFider + ",'" + ParTime.ToString(MainVar.cDTime) + "'," + pp[i - 1].ToString() + ",1,1," + i.ToString() + ",8,1,255,1,0"));
                        arcQuery.Add(MainVar.MakeExecSQL("AddToData",
                            idFider + ",'" + ParTime.ToString(MainVar.cDTime) + "'," + pm[i - 1].ToString() + ",1,1," + i.ToString() + ",8,2,255,1,0"));
                        arcQuery.Add(MainVar.MakeExecSQL("AddToData",
                            idFider + ",'" + ParTime.ToString(MainVar.cDTime) + "'," + p[i - 1].ToString() + ",1,1," + i.ToString() + ",8,3,255,1,0"));
                        if (this.OnlyCurrent)
                        {//запись 30 минутной энергии, если с начала получаса прошло не более 5-ти минут
                            // now is passed to the RoundToNearest extension with a TimeSpan of
                            // meterInterval minutes, and a row is written only if the result is
                            // within 5 minutes of now. With meterInterval 30 and a result of
                            // 14:00, idx = (14*60 + 0)/30 + 1 = 29. A result of 00:00 gives idx 1,
                            // which also writes a register 8,0 row for the same time.
                            DateTime getrozDT = now.RoundToNearest(new TimeSpan(0, this.meterInterval, 0));
                            if (Math.Abs((getrozDT - now).TotalMinutes) < 5)
                            {//попали в интервал времени, когда необходимо записать получасовку
                                int idx = (getrozDT.Hour * 60 + getrozDT.Minute) / this.meterInterval + 1;
                                arcQuery.Add(MainVar.MakeExecSQL("AddToData", $"{idFider},'{getrozDT.ToString(MainVar.cDTime)}',{val2str(d[i-1])}" +
                                                $",1,1,{i},30,0,255,100,{idx}"));
                                wrMeasurement = true;
                                if (idx == 1)
                                    arcQuery.Add(MainVar.MakeExecSQL("AddToData", $"{idFider},'{getrozDT.ToString(MainVar.cDTime)}',{val2str(d[i - 1])}" +
                                                    $",1,1,{i},8,0,255,100,0"));
                            }
                            else
                            {//инача ничего писать не будем
                            }
                        }
                    }


                    try
                    {

                        // queryResult is what ExecSqls runs; it is filled from the list just
                        // before.
                        this.queryResult = arcQuery.ToArray();
                        ExecSqls();
                        // GetGrPOK reports whether an interval row was written on this pass.
                        if (OnlyCurrent)
                            GetGrPOK = wrMeasurement;
                    }
                    catch (Exception ex)
                    {//ошибка записи базы
                        SendCloseSession();
                        string msg = Capt + ": " + Properties.CommonResource.cBdWriteError;
                        throw WWErrors.CatchException(ex, false, true, msg);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from reading or parsing close the session and rethrow with the
                // current-readings text; a database error arrives here already wrapped and is
                // wrapped once more.
                SendCloseSession();
                string msg = Capt + Properties.CommonResource.cLoadCurrentError;
                throw WWErrors.CatchException(ex, true, true, msg);
            }
            SendCloseSession();
        }
        /// <summary>
        /// считывание срезов
        /// </summary>
        private void GetArhiveData()
        {
            // Reads the daily archive with a mode 'A' readout into BufT1. daysBack is the number
            // of whole days since the last stored billing value; 0 or less returns before any
            // meter traffic. The readout gives daysSaved (0.1.3), daysAvaliable (0.1.4) and, for
            // each day n, a time stamp (0.1.5.n) and registers with the suffix ".1nn".
            try
            {
                double[] d = new double[4];
                double[] p = new double[4];
                double[] pm = new double[4];
                double[] pp = new double[4];

                DateTime lastDate = MeterDevice.GetLastDataBilling(this.IdDevice, this.PortID);
                // The cast truncates: 2 days and 20 hours since the last value gives 2.
                int daysBack = (int)(DateTime.Now - lastDate).TotalDays;
                if (daysBack <= 0)
                    return;
                DateTime now = DateTime.Now;
                DateTime dt = now;
                this.arcQuery = new List<string>();

                int chCount = 4;
                HandShakeRemoute(this.Repeat);
                if (!handshake)
                    return;

                WWErrors.ToConsole(Capt + " " + Properties.CommonResource.logLoadArchiveDataFromDevice);
                if (SendCommand(ACK + "0" + needSpeedChar + "A", "", ref BufT1, ref bufLenT1))
                {
                    string strArh1 = new string(BufT1, 0, bufLenT1);
                    int daysSaved;
                    // A missing 0.1.3 gives 0 and so limits the read to day 0; a missing 0.1.4
                    // allows 72 days.
                    if (!int.TryParse(GetValByName(strArh1, "0.1.3"), out daysSaved))
                        daysSaved = 0;
                    int daysAvaliable;
                    if (!int.TryParse(GetValByName(strArh1, "0.1.4"), out daysAvaliable))
                        daysAvaliable = 72;
                    // daysBack ends at the smallest of the three: 2 since the last value, 10 saved
                    // and 72 available gives 2, so days 2, 1 and 0 are read.
                    if (daysBack > daysSaved)
                        daysBack = daysSaved;
                    if (daysBack > daysAvaliable)
                        daysBack = daysAvaliable;


                    string tmpStr = "";

                    #region all days
                    // Runs from the oldest day down to day 0.
                    for (int iDaysHead = daysBack; iDaysHead >= 0; iDaysHead--)
                    {



                        d[0] = p[0] = pm[0] = pp[0] = 0;
                        d[1] = p[1] = pm[1] = pp[1] = 0;
                        d[2] = p[2] = pm[2] = pp[2] = 0;
                        d[3] = p[3] = pm[3] = pp[3] = 0;
                        string[] str = new string[12];
                        if (iDaysHead < 0)
                        {
                            WWErrors.ToConsole(Capt + " " + Properties.CommonResource.logCurrentReadings);
                            tmpStr = "";
                            dt = now;
                        }
                        else
                        {
                            string strAddres = "0.1.5.";
                            tmpStr = "." + (100 + iDaysHead).ToString();

                            string txt = GetValByName(strArh1, strAddres + (iDaysHead).ToString());
                            if (txt == "" || txt == "0-00-00-00,00:00")//нет данных для считывания среза
                                continue;
                            dt = BufToDateTime(txt);

                            // Days stamped before the last stored value are skipped; the
                            // comparison uses the full stamp, before it is cut to the date.
                            if (lastDate > dt)
                                continue;

                            // Rows are written with the date only, in the MainVar.cDT format,
                            // unlike current readings, which carry the time.
                            dt = dt.Date;
                            WWErrors.ToConsole(Capt + " " + Properties.CommonResource.logRequestArchiveForDate.Trim() + " " + dt.ToString(MainVar.cDT));
                        }



                        #region halfs
                        // Same channel rules as LoadCurrent, including the 15.8.0 fallback and the
                        // derived x.8.3.
                        for (int i = 1; i <= (needReadOnly15 ? 1 : chCount); i++)
                        {
                            string p5 = needReadOnly15 && i == 1 ? "5" : "";
                            str[0] = GetValByName(strArh1, i + p5 + ".8.0" + tmpStr);
                            if (i == 1 && str[0] == "" && p5 == "")//если нет 1.8.0 пробуем 15.8.0
                                str[0] = GetValByName(strArh1, "15.8.0" + tmpStr);

                            if (str[0] == "")
                            {
                                if (i <= 4)
                                    continue;
                                else
                                    break;
                            }

                            d[i - 1] = double.Parse(str[0]);

                            str[1] = GetValByName(strArh1, i + p5 + ".8.1" + tmpStr);
                            if (str[1] == "")
                            {
                                pp[i - 1] = 0;
                                pm[i - 1] = 0;
                                p[i - 1] = 0;
                            }
                            else
                            {
                                pp[i - 1] = double.Parse(str[1]);
                            }

                            str[2] = GetValByName(strArh1, i + p5 + ".8.2" + tmpStr);
                            if (str[2] == "")
                            {
                                pm[i - 1] = 0;
                                p[i - 1] = 0;
                            }
                            else
                            {
                                pm[i - 1] = double.Parse(str[2]);
                            }

                            str[3] = GetValByName(strArh1, i + p5 + ".8.3" + tmpStr);
                            if (str[3] == "")
                            {
                                if (d[i - 1] != 0 && pp[i - 1] != 0 && pm[i - 1] != 0)
                                    p[i - 1] = d[i - 1] - (pp[i - 1] + pm[i - 1]);
                                else
                                    p[i - 1] = 0;
                            }
                            else
                            {
                                p[i - 1] = double.Parse(str[3]);
                            }


                            arcQuery.Add(MainVar.MakeExecSQL("AddToData",
                                idFider + ",'" + dt.ToString(MainVar.cDT) + "'," + d[i - 1].ToString() + ",1,1," + i.ToString() + ",8,0,255,1,0"));
                            arcQuery.Add(MainVar.MakeExecSQL("AddToData",
                                idFider + ",'" + dt.ToString(MainVar.cDT) + "'," + pp[i - 1].ToString() + ",1,1," + i.ToString() + ",8,1,255,1,0"));
                            arcQuery.Add(MainVar.MakeExecSQL("AddToData",
                                idFider + ",'" + dt.ToString(MainVar.cDT) + "'," + pm[i - 1].ToString() + ",1,1," + i.ToString() + ",8,2,255,1,0"));
                            arcQuery.Add(MainVar.MakeExecSQL("AddToData",
                                idFider + ",'" + dt.ToString(MainVar.cDT) + "'," + p[i - 1].ToString() + ",1,1," + i.ToString() + ",8,3,255,1,0"));

                        }
                        #endregion halfs
                    }
                    #endregion all days
                }
                try
                {
                    // All days go to the database in one batch; GetAuOK is set only if at least
                    // one row was built.
                    queryResult = arcQuery.ToArray();
                    ExecSqls();
                    if (arcQuery.Count > 0)
                        GetAuOK = true;
                }
                catch (Exception ex)
                {//ошибка записи базы
                    SendCloseSession();
                    string msg = Capt + ": " + Properties.CommonResource.cBdWriteError;
                    throw WWErrors.CatchException(ex, false, true, msg);
                }
                if (arcQuery.Count > 0)
                    GetAuOK = true;

            }
            catch (Exception ex)
            {
                // A failure at any stage closes the session and rethrows with the archive error
                // text.
                SendCloseSession();
                string msg = Capt + Properties.CommonResource.cReadArchiveError;
                throw WWErrors.CatchException(ex, true, true, msg);
            }
            SendCloseSession();
        }

        /// <summary>
        /// Считывание мгновенных параметров
        /// </summary>
        private void GetMeashurement()
        {
            // Reads instantaneous values with a mode '6' readout into BufT1 and writes them as
            // AddToData rows with register 7. It then derives missing phase powers and reactive
            // values from them. All rows share one time stamp.
            HandShakeRemoute(this.Repeat);
            if (!handshake)
                return;

            bool retAseMng = SendCommand(ACK + "0" + needSpeedChar + "6", "", ref BufT1, ref bufLenT1);
            // The session is closed right after the readout, since parsing needs no more traffic.
            SendCloseSession();
            bool wrManiTermo = false;
            if (retAseMng)
            {
                // Codes are turned into decimal text: 0x15 asks for "21.7.0", 0x1F for "31.7.0".
                // Entries 0 to 12 are written under their own code, entries 13 to 15 are the cos
                // values, and the two zeros are skipped.
                byte[] codesHistory = {
                    //мгновенных значений
                    0x15, 0x29, 0x3D, 0x1D, 0x31, 0x45, 0x1F, 0x33, 0x47, 0x20, 0x34, 0x48, 0x0E,
                    //cos
                    0x21, 0x35, 0x49, 
                    //dummy
                    0, 0 };
                // The index matches the position in codesHistory: 0–2 hold codes 21, 41 and 61;
                // 3–5 hold 29, 49 and 69; 6–8 hold 31, 51 and 71; 9–11 hold 32, 52 and 72; 12
                // holds 14. A missing value stays 0.
                double[] valsAll = new double[18];

                DateTime ParTime = DateTime.Now;

                int idxAllVal = 0;
                int parIdx = 0;

                List<string> qqq = new List<string>();

                // If a cos is missing, its factor stays 1.0: the phase power below is then not
                // reduced, and the reactive value comes out 0.
                double c1 = 1.0d;
                double c2 = 1.0d;
                double c3 = 1.0d;
                for (int i = 0; i < codesHistory.Length; i++)
                {
                    if (codesHistory[i] == 0)
                        continue;
                    string s = "";
                    if (i <= 12)
                    {
                        byte b = codesHistory[i];
                        // G1M is asked under other codes (31 as 11, 32 as 12), but the row keeps
                        // the original code in parIdx.
                        if (this.vers == GamaMVers.G1M)
                        {
                            if (b == 0x1F)//активная энергия
                                b = 0x0B;
                            else if (b == 0x20)//реактивная энергия
                                b = 0x0C;
                        }
                        // Any value found sets wrManiTermo, which gates every derived row below.
                        s = GetValByName(BufT1, bufLenT1, b + ".7.0", true);
                        if (s != "")
                            wrManiTermo = true;
                        idxAllVal = 0;
                        parIdx = codesHistory[i];
                    }

                    else
                    {
                        byte b = codesHistory[i];
                        if (this.vers == GamaMVers.G1M)
                        {
                            if (b == 0x21)//cos
                                b = 0x0D;
                        }

                        s = GetValByName(BufT1, bufLenT1, b + ".7.0", true);//cos
                        if (s != "")
                        {
                            wrManiTermo = true;
                            double dd;
                            // The raw cos is kept in c1–c3, and the stored value becomes the angle
                            // in degrees: 0.5 gives acos(0.5) = 60. If TryParse fails, s keeps the
                            // raw text, and double.Parse below throws.
                            if (double.TryParse(s, out dd))
                            {
                                if (i == 13)
                                    c1 = dd;
                                else if (i == 14)
                                    c2 = dd;
                                else if (i == 15)
                                    c3 = dd;

                                s = (Math.Acos(dd) / (Math.PI / 180.0d)).ToString();
                            }
                        }

                        // Entries 13, 14 and 15 are written under parameter 81 with index 40, 51
                        // and 62.
                        if (i == 13)
                        {
                            idxAllVal = 40;
                        }
                        else if (i == 14)
                        {
                            idxAllVal = 51;
                        }
                        else if (i == 15)
                        {
                            idxAllVal = 62;
                        }
                        parIdx = 81;
                    }

                    // A missing value writes no row and leaves valsAll at 0.
                    if (s == "")
                        continue;

                    double d = double.Parse(s);


                    //6,6+9 - это активные мгновенные P1*U1//      активная мощность (фаза 1)    +   ток (фаза 1)
                    //7,7+10 - это активные мгновенные P2*U2//     активная мощность(фаза 2)    +   ток(фаза 2)
                    //8,8+11 - это активные мгновенные P3*U3//     активная мощность(фаза 3)    +   ток(фаза 3)
                    //13,14,15 - cos//      cos
                    valsAll[i] = d;

                    qqq.Add(MainVar.MakeExecSQL("AddToData",
                            idFider + ",'" + ParTime.ToString(MainVar.cDTime) + "'," + val2str(d) + ",1,1," + parIdx.ToString() + ",7," + idxAllVal.ToString() + ",255,0,0"));
                }

                //PhaseA
                if (wrManiTermo == true)
                {
                    #region ActiveInstantPowerA
                    // Phase A power is filled in only when code 21 is missing or 0. It is
                    // valsAll[6] * valsAll[9] * c1 / 1000, so 230 and 5 with cos 0.9 give 1.035.
                    if (valsAll[0] == 0)//дополняем мощность фазы A, при ее отсутствии, она рассчитывается по формуле P=U*I
                    {
                        double val;
                        val = valsAll[6] * valsAll[9] * c1/ 1000;
                        qqq.Add(MainVar.MakeExecSQL("AddToData",
                                idFider + ",'" + ParTime.ToString(MainVar.cDTime) + "'," + val2str(val) + ",1,1,21,7,0,255,0,0"));//21 фаза A (или 14.7, но при считывании других приборов не так)
                    }
                    #endregion ActiveInstantPowerA
                    #region ActiveInstantPowerBC
                    // The second and third entries are derived only for G3M.
                    if (vers == GamaMVers.G3M)
                    {
                        if (valsAll[1] == 0)
                        {
                            double val;
                            val = valsAll[7] * valsAll[10] * c2 / 1000;
                            qqq.Add(MainVar.MakeExecSQL("AddToData",
                                        idFider + ",'" + ParTime.ToString(MainVar.cDTime) + "'," + val2str(val) + ",1,1,41,7,0,255,0,0"));//41 фаза B (или 24.7, см. выше)
                        }

                        if (valsAll[2] == 0)
                        {
                            double val;
                            val = valsAll[8] * valsAll[11] * c3 / 1000;
                            qqq.Add(MainVar.MakeExecSQL("AddToData",
                                        idFider + ",'" + ParTime.ToString(MainVar.cDTime) + "'," + val2str(val) + ",1,1,61,7,0,255,0,0"));//61 фаза C (или 34.7, см. выше)
                        }
                    }
                    #endregion ActiveInstantPowerBC

                    #region ActiveInstantPower
                    // The sums under 29, 49 and 69 use the same product without the cos: 230 * 5 /
                    // 1000 = 1.15.
                    if (valsAll[3] == 0)
                    {
                        double val;
                        val = valsAll[6] * valsAll[9];
                        val = val / 1000;
                        qqq.Add(MainVar.MakeExecSQL("AddToData",
                                        idFider + ",'" + ParTime.ToString(MainVar.cDTime) + "'," + val2str(val) + ",1,1,29,7,0,255,0,0"));//29 сумма по фазам (или 14.7, см. выше)
                    }
                    if (vers == GamaMVers.G3M)
                    {
                        if (valsAll[4] == 0)
                        {
                            double val;
                            val = valsAll[7] * valsAll[10];
                            val = val / 1000;
                            qqq.Add(MainVar.MakeExecSQL("AddToData",
                                            idFider + ",'" + ParTime.ToString(MainVar.cDTime) + "'," + val2str(val) + ",1,1,49,7,0,255,0,0"));//49 сумма по фазм (или 24.7, см. выше)
                        }

                        if (valsAll[5] == 0)
                        {
                            double val;
                            val = valsAll[8] * valsAll[11];
                            val = val / 1000;
                            qqq.Add(MainVar.MakeExecSQL("AddToData",
                                            idFider + ",'" + ParTime.ToString(MainVar.cDTime) + "'," + val2str(val) + ",1,1,69,7,0,255,0,0"));//69 сумма по фазам (или 34.7, см. выше)
                        }
                    }
                    #endregion ActiveInstantPower

                    #region ReactiveInstantPower
                    {//общая реактивная мощность
                        double val;
                        // Reactive values go to AddToQuality with parameters 19, 20 and 21,
                        // computed as product * sqrt(1 - c²) / 1000: 230 and 5 with cos 0.6 give
                        // 1150 * 0.8 / 1000 = 0.92. They are written even when computed from
                        // zeros.
                        val = valsAll[6] * valsAll[9] * Math.Sqrt(1 - c1*c1);
                        val = val / 1000;
                        qqq.Add(MainVar.MakeExecSQL("AddToQuality",
                                        idFider + ",'" + ParTime.ToString(MainVar.cDTime) + "',19," + val2str(val)));
                        if (vers == GamaMVers.G3M)
                        {
                            val = valsAll[7] * valsAll[10] * Math.Sqrt(1 - c2 * c2);
                            val = val / 1000;
                            qqq.Add(MainVar.MakeExecSQL("AddToQuality",
                                            idFider + ",'" + ParTime.ToString(MainVar.cDTime) + "',20," + val2str(val)));
                            val = valsAll[8] * valsAll[11] * Math.Sqrt(1 - c3 * c3);
                            val = val / 1000;
                            qqq.Add(MainVar.MakeExecSQL("AddToQuality",
                                            idFider + ",'" + ParTime.ToString(MainVar.cDTime) + "',21," + val2str(val)));

                        }
                        // NaN marks a value not read, so parameter 24 is written only when both 22
                        // and 23 were.
                        double wa = double.NaN;
                        double wr = double.NaN;
                        double wt = double.NaN;
                        double wp = double.NaN;
                        string s = GetValByName(BufT1, bufLenT1, "16.7.0", true);
                        if (!string.IsNullOrEmpty(s) && double.TryParse(s, out wa))
                        {
                            qqq.Add(MainVar.MakeExecSQL("AddToQuality", $"{idFider },'{ParTime.ToString(MainVar.cDTime)}',22,{val2str(wa)}"));
                        }
                        s = GetValByName(BufT1, bufLenT1, "3.7.0", true);
                        if (!string.IsNullOrEmpty(s) && double.TryParse(s, out wr))
                        {
                            qqq.Add(MainVar.MakeExecSQL("AddToQuality", $"{idFider },'{ParTime.ToString(MainVar.cDTime)}',23,{val2str(wr)}"));
                        }
                        // The root of the squares: 3 and 4 give sqrt(9 + 16) = 5.
                        if (!double.IsNaN(wa) && !double.IsNaN(wr))
                        {
                            wt = Math.Sqrt(wa * wa + wr * wr);
                            qqq.Add(MainVar.MakeExecSQL("AddToQuality", $"{idFider },'{ParTime.ToString(MainVar.cDTime)}',24,{val2str(wt)}"));
                        }
                        // double.TryParse fails on an empty string, so a missing 13.7.0 writes
                        // nothing.
                        s = GetValByName(BufT1, bufLenT1, "13.7.0", true);//отношение активной к полной
                        if (double.TryParse(s, out wp))
                        {
                            qqq.Add(MainVar.MakeExecSQL("AddToQuality", $"{idFider },'{ParTime.ToString(MainVar.cDTime)}',25,{val2str(wp)}"));
                        }

                    }
                    #endregion ReactiveInstantPower
                }
                // Runs even when nothing was found, with an empty or partial list.
                queryResult = qqq.ToArray();
                ExecSqls();

            }
        }
        /// <summary>
        /// Formats with len decimals, then drops trailing zeros and a trailing '.': 1.035 gives
        /// "1.03500" and then "1.035", and 2 gives "2".
        /// </summary>
        private string val2str(double v, int len = 5)
        {
            return (v.ToString(string.Format("F{0}", len)).TrimEnd(new char[] { '0' }).TrimEnd(new char[] { '.' }));
        }
        /// <summary>
        /// OnConnectClose
        /// </summary>
        public override void Close()
        {
            // Closing the connection ends any open meter session first.
            SendCloseSession();
        }
        /// <summary>
        /// Sends the break frame only while a session is open. handshake is cleared before writing,
        /// so repeated calls send nothing more. Write errors are ignored.
        /// </summary>
        private void SendCloseSession()
        {
            if (handshake && needclose)
            {
                handshake = false;
                try
                {
                    // 'q' is the check byte of this frame: 'B' (0x42) ^ '0' (0x30) ^ ETX (0x03) =
                    // 0x71.
                    comPort.Write(useDump, WriteTimeout, DelayHD, Convert7to8(0x01, (byte)'B', (byte)'0', (byte)ETX, (byte)'q')); //Закрываем сессию
                }
                catch{}
            }
        }

        /// <summary>
        /// Builds isSummerDate followed by a two-digit year, month and day and then hhmm, or "0000"
        /// when tm is false: 09:05 gives a string ending in "0905". The result has 11 characters,
        /// which StrToDateTime reads as prefixed.
        /// </summary>
        private string DateTimeToHexStr(DateTime dt, bool tm)
        {
            string year = (dt.Year - 2000).ToString().PadLeft(2, '0');
            string month = dt.Month.ToString().PadLeft(2, '0');
            string day = dt.Day.ToString().PadLeft(2, '0');
            if (tm)
            {
                string hour = dt.Hour.ToString().PadLeft(2, '0');
                string minute = dt.Minute.ToString().PadLeft(2, '0');
                return isSummerDate + year + month + day + hour + minute;
            }
            else
            {
                return isSummerDate + year + month + day + "0000";
            }
        }

        //парсинг строк
        /// <summary>
        /// Извлекаем нужную строку буфера, отделенную с двух сторон переводом каретки
        /// </summary>
        /// <param name="buf">буфер, в котором производим поиск</param>
        /// <param name="n">номер нужной строки</param>
        /// <returns>возвращаем нужную строку, иначе возвращаем пустую строку</returns>
        private string GetLineByNum(char[] buf, int buflen, int n)
        {
            string s = "";
            int num = 0;
            int ll1 = 1;
            for (int i = ll1; i < buflen; i++)
            {
                if (i + 1 >= buflen)
                    return s;
                if (buf[i] == '\r' && buf[i + 1] == '\n') //читаем переносим в num
                {
                    num++;
                    if (num < n)
                        ll1 = i;
                }
                if (num == n)
                {
                    {
                        if (buf[ll1] == '\r')
                            ll1 += 2;
                        s = new string(buf, ll1, i - ll1);
                        return s;
                    }
                }
            }
            return s;
        }
        /// <summary>
        /// Finds name followed by '(' and returns the text up to ')', '*' or a space. With
        /// startLine, the name must follow CR LF or STX, so "1.8.0" doesn't match inside "21.8.0".
        /// For "\r\n1.8.0(001234.5*kWh)" it returns "001234.5"; a missing name or an empty "()"
        /// returns "".
        /// </summary>
        private string GetValByName(char[] buf, int buflen, string name, bool startLine = true)
        {
            if(name == "")
                return "";
            name += "(";
            string addName = null;
            if (startLine)
            {
                addName = STX + name;
                name = "\r\n" + name;
            }
            string s = new string(buf, 0, buflen);
            int k = s.IndexOf(name);
            if(k < 0 && !string.IsNullOrEmpty(addName))
            {
                name = addName;
                k = s.IndexOf(name);
            }
            if (k >= 0)
            {
                string s1 = "";
                int ll = k + name.Length;
                while (s[ll] != ')' && s[ll] != '*')
                {
                    s1 += s[ll];
                    ll++;
                    if (ll >= s.Length)
                        return "";
                    if (s[ll] == ')' || s[ll] == '*' || s[ll] == ' ')
                        return s1;
                }
            }
            else
                return "";
            return "";
        }
        /// <summary>
        /// Unanchored version: it takes the first occurrence anywhere, ignores a match at index 0,
        /// and uses the same stop characters. It is used on readouts turned into strings.
        /// </summary>
        private string GetValByName(string rez, string name)
        {
            if (name == "")
                return "";
            name += "(";
            int k = rez.IndexOf(name);
            if (k > 0)
            {
                string s = "";
                int ll = k + name.Length;
                while (rez[ll] != ')' && rez[ll] != '*')
                {
                    s += rez[ll];
                    ll++;
                    if (ll >= rez.Length)
                        return "";
                    if (rez[ll] == ')' || rez[ll] == '*' || rez[ll] == ' ')
                        return s;
                }
            }
            else
                return "";
            return "";
        }
        /// <summary>
        /// Returns the number in the valNum-th pair of parentheses, counting from 1:
        /// "(0.5)(1.25)(0)" with valNum 2 gives 1.25. Empty parentheses or too few groups give 0.
        /// </summary>
        private double GetVal(string valStr, int valNum)
        {
            double v = 0;
            string vStr = "";
            int kol = 0;
            int ll = 0;
            while (kol < valNum)
            {
                if (valStr[ll] == '(')
                    kol++;
                ll++;
                if (kol == valNum)
                {
                    while (valStr[ll] != ')')
                    {
                        vStr += valStr[ll];
                        ll++;
                        if (ll >= valStr.Length)
                            return 0;
                        if (valStr[ll] == ')')
                            return Double.Parse(vStr);
                    }
                }
                if (ll >= valStr.Length)
                    return v;
            }
            return v;
        }
        /// <summary>
        /// Text form of BufToInt: "P.01(a)(b)" with num 2 gives "b"; a missing group or ')' gives
        /// "".
        /// </summary>
        private string BufToStr(string sBuf, int num)
        {
            try
            {
                int nn = -1;
                for (int i = 0; i < num; i++)
                {
                    nn = sBuf.IndexOf('(', nn + 1);
                    if (nn < 0)
                        return "";
                }
                int kk = sBuf.IndexOf(')', nn + 1);
                return sBuf.Substring(nn + 1, kk - nn - 1);
            }
            catch
            {
                return "";
            }
        }
        //выделение списка каналов
        private bool readChConfig(string str, int ch_count, int[] chCfg)
        {
            // Maps each channel's code in a profile header to a channel number in chCfg. Channel i
            // is taken from group 2*i+5, i.e. groups 5, 7, 9 and so on. x.9 and x.5 give +x, x.8
            // gives -x, and anything else leaves the entry as it was. The first empty group ends
            // the scan with true; an exception gives false.
            try
            {
                for (int i = 0; i < ch_count; i++)
                {
                    string s = BufToStr(str, 2 * i + 5);
                    if (s == "")
                        return true;
                    // Wrapping in parentheses makes "(1.9)" match only the whole code, not
                    // "(11.9)".
                    s = "(" + s + ")";
                    // With GM_15 only the 15.x codes count, and all of them map to channel 1.
                    if (this.needReadOnly15)

                    {
                        if (s.Contains("(15.9)") || s.Contains("(15.9.0)"))
                            chCfg[i] = 1;
                        else if (s.Contains("(15.5)"))
                            chCfg[i] = 1;
                        else if (s.Contains("(15.8)") || s.Contains("(15.8.0)"))
                            chCfg[i] = -1;
                    }
                    else
                    if (s.Contains("(1.9)") || s.Contains("(15.9)") || s.Contains("(15.9.0)"))
                        chCfg[i] = 1;
                    else if (s.Contains("(2.9)"))
                        chCfg[i] = 2;
                    else if (s.Contains("(3.9)"))
                        chCfg[i] = 3;
                    else if (s.Contains("(4.9)"))
                        chCfg[i] = 4;

                    else if (s.Contains("(1.5)"))
                        chCfg[i] = 1;
                    else if (s.Contains("(2.5)"))
                        chCfg[i] = 2;
                    else if (s.Contains("(3.5)"))
                        chCfg[i] = 3;
                    else if (s.Contains("(4.5)"))
                        chCfg[i] = 4;
                    else if (s.Contains("(1.8)") || s.Contains("(15.8)") || s.Contains("(15.8.0)"))
                        chCfg[i] = -1;
                    else if (s.Contains("(2.8)"))
                        chCfg[i] = -2;
                    else if (s.Contains("(3.8)"))
                        chCfg[i] = -3;
                    else if (s.Contains("(4.8)"))
                        chCfg[i] = -4;


                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Загрузка словаря каналов
        /// </summary>
        /// <returns></returns>
        private Hashtable loadQualityParamVocab()
        {
            // Builds a map from the text in the first parentheses of each sp_quality txt to its
            // idParam, opening the shared connection first. Rows without parentheses are skipped.
            // A duplicate key makes Hashtable.Add throw, which readQualityChConfig turns into
            // false.
            Hashtable ht = new Hashtable();
            DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            IDataReader oread1 = SQLQuery.Select("select idParam,txt from sp_quality", DBToolKit.sqlConn, true);
            if(oread1!=null)
            {
                while (oread1.Read())
                {
                    string s = BufToStr(oread1["txt"].ToString(), 1);
                    if (s != "")
                    {
                        ht.Add(s, int.Parse(oread1["idParam"].ToString()));
                    }
                }
                oread1.Close();
            }
            return ht;
        }
        //выделение списка каналов
        private bool readQualityChConfig(string str, int ch_count, int[] chCfg)
        {
            try
            {
                if (qParam == null || qParam.Count <= 0)
                    qParam = loadQualityParamVocab();
                for (int i = 0; i < ch_count; i++)
                {
                    string s = BufToStr(str, 2 * i + 5);
                    try
                    {
                        // An unknown code gives null, the cast to int throws, and the channel gets
                        // 0.
                        chCfg[i] = (int)qParam[s];
                    }
                    catch
                    {
                        chCfg[i] = 0;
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
        /// Counts GetProfileData calls on this instance; LoadAutoreadProfile reads the profile only
        /// while it is 0, so at most once, and not at all after LoadProfileData.
        /// </summary>
        private int stepNum = 0;
        


        private void GetProfileData()
        {
            // Reads the load profile one day per pass, from the last stored point up to today.
            // Each pass signs on, selects mode '1', sends the password, requests P.01 from the
            // start to the next midnight, closes the session and parses the answer. Header lines
            // starting "P.01(" set the channel count, status, interval, channel codes and start
            // time. Each following line holds one value per channel and moves the time on by one
            // interval. Rows are written per day, before the next pass.
            stepNum++;
            bool ggr = false;
            bool ggrP = false;
            try
            {
                {
                    DateTime MinDateStart = MeterDevice.GetLastPointProfilV2(IdDevice, PortID);
                    // With a 30-minute interval and a last point at 13:45, nothing is read before
                    // 14:15.
                    if (MinDateStart.AddMinutes(this.meterInterval) > DateTime.Now)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.cReadNotNeeded);
                        return;
                    }
                    do
                    {
                        this.arcQuery = new List<string>();
                        DateTime MinDateEnd = DateTime.MinValue;
                        double resDub;
                        // Both bounds use the 11-character form: the start keeps its hour and
                        // minute, and the end is the next day at "0000".
                        string strStart = DateTimeToHexStr(MinDateStart, true);
                        string strEnd = DateTimeToHexStr(MinDateStart.AddDays(1d), false);
                        int iOffset = 1;
                        HandShakeRemoute(this.Repeat);
                        if (!handshake)
                            return;
                        if (!SendCommand(ACK + "0" + needSpeedChar + "1", "", ref Buf, ref bufLen))
                        {
                            WWErrors.ToConsole(Capt + ": Command error 0" + needSpeedChar + "1");
                            return;
                        }
                        if (!SendPwd())
                        {
                            WWErrors.ToConsole(Capt + ": " + Properties.CommonResource.logHandshakeWrongPass);
                            return;
                        }
                        WWErrors.ToConsole(Capt + ": " + Properties.CommonResource.cGetDataWith + " " + MinDateStart.ToString(MainVar.cDT + " " + MainVar.cTime));
                        bool retRT = SendCommand("R5", "P.01(" + strStart + ";" + strEnd + ")", ref Buf, ref bufLen);

                        if (retRT)
                        {
                            // The answer is complete, so the session is closed before parsing; the
                            // next pass signs on again because closing cleared handshake.
                            SendCloseSession();
                            int ParVal = 0;//свойство канала
                            int cnt = 30;//профиль интервал
                            int ch = 1;
                            int chCount = 4;
                            bool enPlus = false;
                            bool err = false;
                            int devider = 1;
                            int sync180 = 0;
                            double[] avals = new double[4 * 4];
                            int[] cfgs = new int[16];
                            while (true)
                            {
                                string line = GetLineByNum(Buf, bufLen, iOffset);
                                if (line == "")
                                    break;
                                iOffset++;
                                // iOffset is 2 here only for the first line of the answer.
                                if (iOffset == 2 && line.StartsWith("P.01(ERR_NoData)"))
                                {
                                    WWErrors.ToConsole(Capt + ": " + Properties.CommonResource.cNoDataFor + " " + MinDateStart.ToString(MainVar.cDT));
                                    break;
                                }
                                if (line.StartsWith("P.01("))
                                {//заголовок
                                    // Group 4 is the declared channel count. If group count*2+4 is
                                    // missing and the line has fewer ')' than that, the following
                                    // lines are joined to the header until it is complete or the
                                    // answer ends.
                                    chCount = BufToInt(line, 4);
                                    while (BufToStr(line, chCount * 2 + 4) == "" && line.Split(')').Length - 1 < chCount * 2 + 4)
                                    {
                                        string nextLine = GetLineByNum(Buf, bufLen, iOffset);
                                        if (nextLine == "")
                                            break;
                                        line += nextLine;
                                        iOffset++;
                                    }
                                    // The count then shrinks to the last channel whose code group
                                    // (5, 7, 9 and so on) is present.
                                    for(int ii = 1; ii <= chCount; ii ++)
                                    {
                                        if(BufToStr(line,ii*2 + 3) == "")
                                        {
                                            chCount = ii - 1;
                                            break;
                                        }
                                    }
                                    
                                    // cfgs and avals hold 16 entries each.
                                    if (chCount > 16)
                                        chCount = 16;
                                    if (!readChConfig(line, chCount, cfgs))
                                        throw new Exception(Properties.CommonResource.cReadProfileConfigError + ": " + line);
                                    //послечтения
                                    ParVal = BufHexToInt(line, 2);
                                    // Group 2 is read as hex: 0x00, 0x08 and 0x20 give parameter
                                    // 100, and anything else gives 201. An unreadable group gives
                                    // 0, and so 100.
                                    switch (ParVal)
                                    {
                                        case 0x00:
                                        case 0x08:
                                        case 0x20:
                                            ParVal = 100;
                                            //БПиП
                                            break;
                                        default:
                                            ParVal = 201;
                                            //ПМ
                                            break;
                                    }
                                    // Group 3 is the interval in minutes, 30 when missing or not
                                    // positive; CheckInterval must accept it, or the pass fails.
                                    cnt = BufToInt(line, 3);
                                    if (cnt <= 0) cnt = 30;
                                    if (!CheckInterval(cnt))
                                        throw new Exception("Interval error");
                                    // A 1.5 channel (15.5 with GM_15) sets the divisor to 60/cnt:
                                    // 2 for 30-minute and 4 for 15-minute intervals. It then
                                    // applies to every code-29 value for the rest of the day.
                                    if(line.IndexOf("(1.5)") > 0 || (needReadOnly15 && line.IndexOf("(15.5)") > 0))
                                        devider = 60 / cnt;
                                    // When an x.8 code is present, channels without a mapped code
                                    // are skipped and negative codes become code-30 rows.
                                    if (line.IndexOf("(1.8)") > 0 || line.IndexOf("(15.8)") > 0 || line.IndexOf("(15.8.0)") > 0)
                                        enPlus = true;

                                    // Group 1 holds the start time. When Functions.SummerToWinter
                                    // is true for it, 03:00 is moved to 04:00, while 03:30 sets
                                    // sync180, which is written in each row until the time reaches
                                    // 04:00.
                                    MinDateEnd = StrToDateTime(BufToStr(line, 1));
                                    if (Functions.SummerToWinter(MinDateEnd) && MinDateEnd.Hour == 3 && MinDateEnd.Minute == 0)
                                        MinDateEnd = MinDateEnd.AddHours(1);
                                    else if (Functions.SummerToWinter(MinDateEnd) && MinDateEnd.Hour == 3 && MinDateEnd.Minute == 30)
                                        sync180 = 1;
                                    // With parameter 100, or a start on an interval boundary, the
                                    // time goes back one interval. With a 14:30 start and cnt 30,
                                    // the first line's code-29 rows are stamped 14:00 with index
                                    // 14*60/30 + 1 = 29, and its code-30 rows 14:30 with index 30.
                                    // Otherwise err is set: values are only summed into avals, and
                                    // no rows are written until a header on a boundary.
                                    if (ParVal != 100 && (MinDateEnd.Minute % cnt > 0 || MinDateEnd.Second > 0))
                                    {//УСПД записывает свою дату в профиль, а не дату считывания профиля
                                        err = true;
                                    }
                                    else
                                    {
                                        err = false;
                                        MinDateEnd = MinDateEnd.AddMinutes(-cnt);
                                    }
                                    // The header itself holds no values, so the next line is
                                    // parsed as data; an answer that ends here ends the pass.
                                    line = GetLineByNum(Buf, bufLen, iOffset);
                                    if (line == "")
                                        break;
                                    iOffset++;
                                }
                                #region Парсинг сырой строки
                                // Index of the interval within the day: 00:00 with cnt 30 gives 1.
                                int parIdx = (MinDateEnd.Hour * 60 + MinDateEnd.Minute) / cnt + 1;
                                int sp = 0;
                                int pkm = 29;//П+ или П-
                                for (int i = 1; i <= chCount; i++)
                                {
                                    if (enPlus && cfgs[i - 1] == 0)
                                        continue;
                                    pkm = 29;
                                    if (enPlus)
                                    {
                                        sp = cfgs[i - 1];
                                        if (sp == 0)
                                            continue;
                                        // Negative codes are skipped unless readGrP is on;
                                        // otherwise their value is read as a code-30 row for
                                        // channel -sp.
                                        if (sp < 0)
                                        {
                                            if (this.readGrP == false)
                                                continue;
                                            sp = -sp;
                                            pkm = 30;//П-
                                        }
                                    }
                                    else
                                        sp = cfgs[i - 1];
                                    if (sp == 0)
                                        continue;
                                    // Code-29 values are divided by the divisor and added to what
                                    // avals carries from skipped lines: 0.8 with divisor 2 and 0.3
                                    // carried gives 0.7. Code-30 values are taken raw.
                                    if(pkm == 29)
                                        resDub = (GetVal(line, i) / devider) + avals[sp - 1];
                                    else
                                        resDub = (GetVal(line, i) );
                                    if (err)
                                    {//сохраняем получасовки, 
                                        avals[sp - 1] = resDub; 
                                    }
                                    else
                                    {//высчитываем полчасовки
                                        // Times before the start of the pass are not written
                                        // again, but avals is still cleared.
                                        if (MinDateStart <= MinDateEnd)
                                        {
                                            DateTime k1= MinDateEnd;
                                            // readGr off skips code-29 rows and readGrP off skips
                                            // code-30 rows; a skipped row leaves avals unchanged.
                                            if (pkm == 30)
                                            {
                                                if (!this.readGrP)
                                                    continue;
                                                k1 = k1.AddMinutes(cnt);
                                                parIdx = (k1.Hour * 60 + k1.Minute) / cnt + 1;
                                            }
                                            else if (!this.readGr)
                                                continue;
                                            
                                            this.arcQuery.Add(MainVar.MakeExecSQL("AddToData",
                                                idFider + ",'" + k1.ToString(MainVar.cDTime) + "'," + resDub.ToString() + ",1,1," + sp.ToString() + "," + pkm.ToString() + "," + sync180.ToString() + ",255," + ParVal.ToString() + "," + parIdx.ToString()
                                                ));
                                            if (pkm == 30)
                                                ggrP = true;
                                            else
                                                ggr = true;
                                            // A code-30 row at index 1 also gets a register 8,0
                                            // row with parameter 100 for the same time.
                                            if (parIdx == 1 && pkm == 30)
                                                this.arcQuery.Add(MainVar.MakeExecSQL("AddToData",
                                                    idFider + ",'" + k1.ToString(MainVar.cDTime) + "'," + resDub.ToString() + ",1,1," + sp.ToString() + ",8,0,255,100,0"
                                                    ));
                                        }
                                        avals[sp - 1] = 0;
                                    }
                                    #endregion Парсинг сырой строки

                                }
                                // Each data line is one interval later than the one before.
                                MinDateEnd = MinDateEnd.AddMinutes(cnt);
                                if (sync180 == 1)
                                {
                                    if (MinDateEnd.Hour >= 4)
                                        sync180 = 0;
                                }
                            }
                        }
                        else
                        {
                            SendCloseSession();
                            throw new Exception(Properties.CommonResource.cReadComercialError);
                        }
                        try
                        {
                            DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                            //Запись в базу
                            this.queryResult = this.arcQuery.ToArray();
                            ExecSqls();
                            // ggr and ggrP are never reset between passes, so once any day has
                            // written rows, the flag stays true.
                            GetGrOK = ggr;
                            GetGrPOK = ggrP;
                        }
                        catch (Exception ex)
                        {//ошибка записи базы
                            SendCloseSession();
                            string msg = Capt + ": " + Properties.CommonResource.cBdWriteError;
                            throw WWErrors.CatchException(ex, false, true, msg);
                        }
                        // The next pass starts at midnight of the following day; the loop ends
                        // after today's pass.
                        MinDateStart = MinDateStart.AddDays(1).Date;
                    }
                    while (MinDateStart.Date <= DateTime.Today);
                    return;
                }
            }
            catch (Exception ex)
            {
                SendCloseSession();
                string msg = Capt + ": " + Properties.CommonResource.logReadProfileError;
                throw WWErrors.CatchException(ex, true, true, msg);
            }
            finally {
                // Runs on every exit path; a second close does nothing, because handshake is
                // already cleared.
                SendCloseSession();
            }
        }

        /// <summary>
        /// Journal codes and descriptions. A code's position in this dictionary is multiplied by
        /// 100 and added to the event status; the description is used only in the dump log.
        /// </summary>
        static Dictionary<string, string> journals = new Dictionary<string, string>  {
            { "P.97.0",     "power outages" },
            { "P.98.11",    "changes in number of available phase voltages" },
            { "P.98.30",    "magnetic field influence" },
            { "P.98.31",    "openings of main cover" },
            { "P.98.32",    "openings of terminal cover" },
            { "P.98.41",    "parameterization events" },
            { "P.98.50",    "internal meter errors" }
        };

        /// <summary>
        /// Returns the position of the first code the line starts with, or -1.
        /// </summary>
        private int GetJournalIdx(string line)
        {
            for(int i = 0; i < journals.Count; i++)
            {
                if (line.StartsWith(journals.ElementAt(i).Key))
                    return i;
            }
            return -1;
        }

        private void GetLogEventData()
        {
            // Reads meter event journals from the last stored event on. Each line gives its time
            // from group 1 and its status from group 2 as hex. The stored code is status + 100 *
            // journal position: status "0A" in P.98.30, position 2, gives 210. Only events after
            // the last stored one and later than the year 2000 are kept, which also drops all-zero
            // stamps.
            try
            {
                DateTime Dt_Start = MeterDevice.GetLastDataJurnal(this.IdDevice, this.PortID);
                DateTime Dt_End = DateTime.Today;
                DateTime dt = DateTime.MinValue;
                int ppp = 0;
                List<string> qqq = new List<string>();

                int iErr = 1;
                string hs = "";
                string he = "";
                HandShakeRemoute(this.Repeat);
                if (!handshake)
                    return;
                // One mode '3' readout holds every journal, so a single answer is parsed.
                if(this.ReadAllEvents)
                {
                    if (!SendCommand(ACK + "0" + needSpeedChar + "3", "", ref Buf, ref bufLen))
                    {
                        throw new Exception(Properties.CommonResource.logLoadLogEventDataError);
                    }
                    while (true)
                    {
                        string line = GetLineByNum(Buf, bufLen, iErr);
                        // Empty or "!" lines, and ERR_NoData, end the parsing.
                        if (line == "" || line == "!" || line.Contains("(ERR_NoData)"))
                            break;
                        dt = BufToDateTime(BufToStr(line, 1));
                        if (dt.Year > 2000 && dt > Dt_Start)
                        {
                            int js = this.GetJournalIdx(line);
                            if (js >= 0)
                            {
                                ppp = BufHexToInt(line, 2) + 100 * js;
                                qqq.Add(MainVar.MakeExecSQL("AddToLog", idFider + ",'" + dt.ToString(MainVar.cDTimeMiSec) + "'," + ppp.ToString()));
                            }
                        }
                        iErr++;
                    }
                }
                else
                {
                    foreach (KeyValuePair<string, string> i in journals)
                    {
                        // G1M is not asked for P.98.11.
                        if (this.vers == GamaMVers.G1M && i.Key == "P.98.11")
                            continue;
                        if (this.useDump)
                            WWErrors.ToConsole("Try to read events '" + i.Value + "' from " + Dt_Start.ToString(MainVar.cDT));
                        HandShakeRemoute(this.Repeat);
                        if (!handshake)
                            return;
                        if (!SendCommand(ACK + "0" + needSpeedChar + "1", "", ref Buf, ref bufLen))
                        {
                            throw new Exception(Capt + ": Command error 0" + needSpeedChar + "1");
                        }
                        if (!SendPwd())
                        {
                            throw new Exception(Capt + ": " + Properties.CommonResource.logHandshakeWrongPass);
                        }
                        // hs and he stay empty, so the request carries empty bounds, e.g.
                        // "P.97.0(;)"; filtering by time happens after reading.
                        if (SendCommand("R5", i.Key + "(" + hs + ";" + he + ")", ref Buf, ref bufLen))
                        {
                            iErr = 1;
                            while (true)
                            {
                                string line = GetLineByNum(Buf, bufLen, iErr);
                                if (line == "" || line == "!" || line.Contains("(ERR_NoData)"))
                                    break;
                                dt = BufToDateTime(BufToStr(line, 1));
                                if (dt.Year > 2000 && dt > Dt_Start)
                                {
                                    int js = this.GetJournalIdx(line);
                                    if (js >= 0)
                                    {
                                        ppp = BufHexToInt(line, 2) + 100 * js;
                                        qqq.Add(MainVar.MakeExecSQL("AddToLog", idFider + ",'" + dt.ToString(MainVar.cDTimeMiSec) + "'," + ppp.ToString()));
                                    }
                                }
                                iErr++;
                            }
                        }
                        else
                        {
                            throw new Exception(Properties.CommonResource.logLoadLogEventDataError);
                        }
                        // Each journal gets its own session: sign-on, mode select, password,
                        // request and close.
                        SendCloseSession();
                    }
                }
                // Events from all journals are written in one batch at the end.
                try
                {
                    DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                    //Запись в базу
                    queryResult = qqq.ToArray();
                    ExecSqls();
                }
                catch (Exception ex)
                {//ошибка записи базы
                    SendCloseSession();
                    string msg = Capt + ": " + Properties.CommonResource.cReadEventsError;
                    throw WWErrors.CatchException(ex, false, true, msg);
                }
                SendCloseSession();
                return;
            }
            catch (Exception ex)
            {
                SendCloseSession();
                string msg = Capt + Properties.CommonResource.logLoadLogEventDataError;
                throw WWErrors.CatchException(ex, true, true, msg);
            }
        }
        /// <summary>
        /// Has no body, so LoadQualityParams only logs.
        /// </summary>
        private void GetQualityParams()
        {
        }
        #region CommonDeviceType realization
        /// <summary>
        /// OnlyCurrent turns the profile read into a no-op.
        /// </summary>
        public override void LoadProfileData()
        {
            if(this.OnlyCurrent == true)
                return;
            WWErrors.ToConsole(Properties.CommonResource.logLoadProfileData, this);
            GetProfileData();
        }
        public override void LoadAutoreadProfile()
        {
            if (this.OnlyCurrent == true)
                return;
            WWErrors.ToConsole(Properties.CommonResource.logLoadAutoreadProfile, this);
            // See stepNum: this reads the profile only if no profile read has run on this
            // instance.
            if (this.stepNum == 0)
                GetProfileData();
        }
        /// <summary>
        /// GetArhiveData checks the last billing value itself and may return without contacting the
        /// meter.
        /// </summary>
        public override void LoadArchiveData()
        {
            if (this.OnlyCurrent == true)
                return;
            WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveData, this);
            GetArhiveData();
        }
        /// <summary>
        /// Any exception from the measurement read is discarded, so the caller never learns of a
        /// failure; OnlyCurrent does not stop this read.
        /// </summary>
        public override void LoadEnergyParam()
        {
            try
            {
                WWErrors.ToConsole(Properties.CommonResource.logLoadEnergyParam, this);
                GetMeashurement();
            }
            catch { }
        }
        public override void LoadLogEventData()
        {
            if (this.OnlyCurrent == true)
                return;
            WWErrors.ToConsole(Properties.CommonResource.logLoadLogEventData, this);
            GetLogEventData();
        }
        public override void LoadQualityParams()
        {
            if (this.OnlyCurrent == true)
                return;
            WWErrors.ToConsole(Properties.CommonResource.logLoadQualityParams, this);
            GetQualityParams();
        }
        #endregion CommonDeviceType realization
        /// <summary>
        /// Takes the character right after "/ISK" in the reply. '0' to '9' set needSpeedChar to
        /// that digit and return 300 up to 115200, e.g. '6' gives 19200. Without "/ISK", with
        /// nothing after it, or with any other character, the default '5' and 9600 are used.
        /// </summary>
        private uint StrNumToBoudRate(string strM)
        {
            try
            {
                int ii = strM.IndexOf("/ISK");
                char ch = '#';
                if(ii >= 0)
                {
                    ch =strM[ii+4];
                }
                switch(ch)
                {
                    case '0':
                        needSpeedChar= '0';
                        return 300;
                    case '1':
                        needSpeedChar = '1';
                        return 600;
                    case '2':
                        needSpeedChar = '2';
                        return 1200;
                    case '3':
                        needSpeedChar = '3';
                        return 2400;
                    case '4':
                        needSpeedChar = '4';
                        return 4800;
                    case '5':
                        needSpeedChar = '5';
                        return 9600;
                    case '6':
                        needSpeedChar = '6';
                        return 19200;
                    case '7':
                        needSpeedChar = '7';
                        return 38400;
                    case '8':
                        needSpeedChar = '8';
                        return 57600;
                    case '9':
                        needSpeedChar = '9';
                        return 115200;
                }                
            }
            catch { }
            needSpeedChar = '5';
            return 9600;
            
        }
    }
}
