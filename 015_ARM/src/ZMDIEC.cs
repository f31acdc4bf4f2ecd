/*
 * Reads a meter over a serial or modem link using a text protocol. It sends a sign-on request,
 * then an option-select message, then either command frames or a single readout, and every
 * outgoing byte passes through Convert7to8 while every received byte has bit 7 cleared. Each read
 * operation opens its own session with HandShakeRemoute or HandShakeRemoute050, exchanges frames
 * through SendCommand, parses the reply text, and ends with SendCloseSession. HandShake runs first
 * and sets isZMR, isK52 and speedChar, which later decide date layouts, command addresses, suffix
 * numbering and which profile reader runs. The readout cached in Buf050 is shared by
 * LoadArchiveData and LoadEnergyParam, and stepNum stops LoadAutoreadProfile from repeating a
 * finished profile read. Parsed values become SQL call strings in queryResult, built by
 * MainVar.MakeExecSQL and run by ExecSqls.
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
    /// One instance serves one meter. Port access, MeterParam, timeouts, queryResult and the SQL
    /// helpers come from MeterDevice, and no port I/O takes place until HandShake or one of the
    /// Load methods runs.
    /// </summary>
    public class ZMDIEC : MeterDevice
    {
        /// <summary>
        /// A command frame is SOH, the command, STX, the data and ETX, followed by one block check
        /// character. A reply is either a single ACK or NAK, or a frame that ends with ETX and a
        /// check character.
        /// </summary>
        private const char SOH = (char)0x01;
        private const char STX = (char)0x02;
        private const char ETX = (char)0x03;
        private const char ACK = (char)0x06;
        private const char NAK = (char)0x15;
        /// <summary>
        /// GetLineCount and GetLineByNum split a reply into records at each CR LF pair.
        /// </summary>
        private const char CR = '\r';
        private const char LF = '\n';

        /// <summary>
        /// Holds the readout received by HandShakeRemoute050 and is null until the first load.
        /// LoadArchiveData and LoadEnergyParam both fill it only when it is null, so a single
        /// readout serves both. BufLen050 is the count of valid chars in it.
        /// </summary>
        private char[] Buf050;
        private int BufLen050;

        /// <summary>
        /// Set by HandShake when the identification line contains "ZMR". It then selects the serial
        /// command, the clock address in SetTime, the 1001-based archive suffixes and the 202
        /// profile code.
        /// </summary>
        private bool isZMR;
        /// <summary>
        /// Set by HandShake when the version field equals "K52". LoadProfileData and
        /// LoadAutoreadProfile then use GetProfileDataK52, and GetProfileData does not halve its
        /// window after a CRC error.
        /// </summary>
        private bool isK52;
        /// <summary>
        /// Incremented each time GetProfileData or GetProfileDataK52 finishes its whole period.
        /// LoadAutoreadProfile reads the profile only while this is still zero.
        /// </summary>
        private int stepNum;
        /// <summary>
        /// True when MeterParam ZMDIEC_ANGLE is "1". LoadEnergyParam then keeps the phase angles as
        /// read instead of making them relative to the first phase.
        /// </summary>
        private readonly bool isPhaseAngle;
        /// <summary>
        /// True unless MeterParam ZMDIEC_CRC is "0". When true, a block check mismatch causes one
        /// resend and then an exception. When false, the mismatch is logged and the data is kept.
        /// </summary>
        private readonly bool strongCRC;
        /// <summary>
        /// SendCommand resets this at its start and sets it when a reply fails the block check.
        /// GetProfileData reads it in its catch to tell a check failure apart from other errors.
        /// </summary>
        private bool isCRCError;
        

        /// <summary>
        /// Sizes the rb arrays allocated in the sign-on methods. HandShake lowers it to 19 when it
        /// detects isZMR.
        /// </summary>
        int firstLang = 23;
        /// <summary>
        /// Leading character of every range string built by DateTimeToHexStr. BufToDateTime(char[],
        /// int) sets it to '1' when the time it parses carries the flag '1', and it keeps that
        /// value for every later request from this instance.
        /// </summary>
        char isSummerDate = '0';
        /// <summary>
        /// Length in hours of each profile request window. The default is 24 and ZMD_GR_STEP can
        /// override it. GetProfileData halves it after a CRC error and sets it back to 24 on days
        /// where DateToMeterDate shifts the time. Because it is a field, a halved value stays in
        /// force for later windows and later calls.
        /// </summary>
        private double stepHours = 24.0;

        /// <summary>
        /// Maps a profile channel name to a quality type code. Only channels whose tariff number is
        /// 0 are looked up. A name that is not present gives null from the Hashtable, and that
        /// channel is then skipped.
        /// </summary>
        private readonly Hashtable QualityObisCodes = new Hashtable()
        {
            {"31.7", 110},
            {"51.7", 111},
            {"71.7", 112},
            {"32.7", 101},
            {"52.7", 102},
            {"72.7", 103},
            {"14.7", 125},//Гц
            {"16.7", 334},//МВт!
            {"131.7", 335},//Мвар!
            {"91.7", 336},//Струм нейтралі
        };

        /// <summary>
        /// Gives a multiplier per quality code and unit string that brings the value to the kW or
        /// kvar scale. For example, a channel with code 334 and unit "MW" reading 2.5 is stored as
        /// 2500. Codes or units that are not listed keep a multiplier of 1.
        /// </summary>
        private readonly Dictionary<object, Hashtable> QualityUnits = new Dictionary<object, Hashtable>()
        { 
            {334, new Hashtable //МВт товарний облік
                {
                    {"MW", 1000.0},
                    {"kW", 1.0},
                    {"W", 1.0 / 1000.0},
                }
             },
            {335, new Hashtable //Мвар товарний облік
                {
                    {"Mvar", 1000.0},
                    {"kvar", 1.0},
                    {"var", 1.0 / 1000.0},
                }
             }
        };
        /// <summary>
        /// HandShake first sets this from the port rate and then replaces it with the char the
        /// meter returns at index 4 of its identification. HandShakeRemoute and HandShakeRemoute050
        /// reuse the stored value in their option-select message.
        /// </summary>
        string speedChar = "5";//0-300, 1-600, 2-1200, 3-2400, 4-4800, 5-9600, 6-19200, 7-38400, 8-57600, 9-115200 
        /// <summary>
        /// Takes the meter address from the CallNum column when it exists. It also reads the angle,
        /// CRC and step options from MeterParam, and performs no communication.
        /// </summary>
        public ZMDIEC(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            try
            {
                // Reading a CallNum column that does not exist throws, and the catch falls back to
                // an empty address.
                nCall = myRead["CallNum"].ToString();
            }
            catch
            {
                nCall = "";
            }

            // An empty address falls back to Nmeter, while an explicit "0" leaves the address
            // empty. In that case the sign-on becomes "/?!\r\n" with nothing between '?' and '!'.
            if (nCall == "") nCall = Nmeter;
            if (nCall == "0") nCall = "";

            // Only the exact text "1" turns phase angles on. Any other value, or a missing key,
            // leaves the field at its default of false.
            if (MeterParam.ContainsKey("ZMDIEC_ANGLE") && MeterParam["ZMDIEC_ANGLE"].ToString() == "1")
            {
                isPhaseAngle = true;
            }

            // Strict checking stays on unless the option is present and equals exactly "0".
            strongCRC = true;
            if (MeterParam.ContainsKey("ZMDIEC_CRC") && MeterParam["ZMDIEC_CRC"].ToString() == "0")
            {
                strongCRC = false;
            }

            // TryParse uses the current culture, so a value such as "6" gives six-hour windows. A
            // value that cannot be parsed keeps the 24-hour default.
            if (MeterParam.ContainsKey("ZMD_GR_STEP") && double.TryParse(MeterParam["ZMD_GR_STEP"].ToString(), out double d))
            {
                stepHours = d;
            }
        }

        /// <summary>
        /// Reads one reply byte by byte into buffer and returns the count read, allocating a
        /// 128000-char buffer when none is passed. A lone ACK or NAK returns 1 at once. Otherwise
        /// reading continues up to ETX plus one trailing byte, or until one char before the
        /// buffer's end. Every caller checks the returned count and the frame itself.
        /// </summary>
        private int ReadData(uint tim, ref char[] buffer)
        {
            if (buffer == null)
            {
                buffer = new char[128000];
            }

            int allLen = 0;
            byte[] rb = new byte[1];

            try
            {
                // The first byte waits the full timeout, because the meter may take time to start
                // answering. Each following byte waits half of it.
                comPort.Read(tim, rb, 1, false);
                buffer[0] = (char)rb[0];
                allLen = 1;

                // ACK and NAK replies are complete in one byte, so no ETX is expected after them.
                if (buffer[0] == ACK || buffer[0] == NAK)
                    return 1;

                while (rb[0] != ETX)
                {
                    // There is no per-frame limit other than the buffer size. A meter that stops
                    // sending ends the loop through a read timeout, and that exception is caught
                    // below.
                    comPort.Read(tim / 2, rb, 1, false);
                    buffer[allLen] = (char)rb[0];
                    allLen++;

                    // Stopping at Length - 1 keeps the write after the loop inside the array.
                    if (allLen >= buffer.Length - 1)
                    {
                        break;
                    }
                }

                // The byte after ETX is the block check character that SendCommand and
                // HandShakeRemoute050 compare against BCC.
                if (rb[0] == ETX)
                {
                    comPort.Read(tim / 2, rb, 1, false);
                    buffer[allLen] = (char)rb[0];
                    allLen++;
                }
            }
            catch { }

            // Bit 7 is cleared across the whole array, including old chars past allLen, because
            // ConvertChar8to7 is given no length.
            if (allLen > 0)
                ConvertChar8to7(buffer);

            return allLen;
        }

        /// <summary>
        /// Left empty because every operation already closes its own session through
        /// SendCloseSession.
        /// </summary>
        public override void Close()
        {
        }

        /// <summary>
        /// Maps the port baud rate to the single digit used in the option-select message. For
        /// example, 19200 gives "6".
        /// </summary>
        protected string BoudeRatToStrNumZMD()
        {
            // A modem link, or a port that is not a SerialPort2, always gets "5" without reading
            // BaudRate.
            if (IsModemConnect || ! (comPort is SerialPort2))
            {
                return "5";
            }
            try
            {
                // An unlisted rate, or an exception from reading BaudRate, falls through to the
                // final "5".
                switch (comPort.BaudRate)
                {
                    case 300: return "0";
                    case 600: return "1";
                    case 1200: return "2";
                    case 2400: return "3";
                    case 4800: return "4";
                    case 9600: return "5";
                    case 19200: return "6";
                    case 38400: return "7";
                    case 57600: return "8";
                    case 115200: return "9";
                }
            }
            catch { }
            // 9600 maps to this same digit, so "5" also serves as the default.
            return "5";
        }

        /// <summary>
        /// Reads one text line of at most 100 bytes and returns the bytes before the line end, with
        /// the terminator removed. A timeout returns whatever arrived, so an empty or short array
        /// means no usable answer.
        /// </summary>
        private byte[] ReadLine(uint tm)
        {
            byte[] buffer = new byte[100];
            int i = 0;
            try
            {
                byte[] rb = new byte[1];
                for (i = 0; i < buffer.Length; i++)
                {
                    // Each byte waits the full timeout tm, so a silent meter can delay this method
                    // by up to tm for every byte that does not arrive.
                    comPort.Read(tm, rb, 1, false);
                    // A CR is accepted both plain (13) and with bit 7 set (0x8D), because
                    // Convert7to8 sets bit 7 on some characters, so a line end may come back
                    // either way.
                    if (rb[0] == 0x8D || rb[0] == 13)//end of line
                    {
                        // One more byte is read after the CR and thrown away, on the assumption
                        // that it is the LF.
                        comPort.Read(tm, rb, 1, false);//LF
                        break;
                    }
                    buffer[i] = rb[0];
                }
            }
            catch { }

            // i is the number of bytes stored. It equals 100 when the buffer filled before a line
            // end arrived.
            byte[] line = new byte[i];
            Array.Copy(buffer, line, i);
            return line;
        }

        /// <summary>
        /// Identifies the meter once. Each attempt sends the sign-on and option select, checks the
        /// identification line, takes the version, baud char and model flags from it, probes the
        /// clock, reads the serial number if it is not known, and closes the session. Any exception
        /// inside an attempt only counts as a failed try. After the last failure the error is
        /// wrapped with Capt and rethrown.
        /// </summary>
        public override void HandShake(int repeat = 0)
        {
            try
            {
                // OnlyCurrent makes LoadProfileData and LoadAutoreadProfile return at once, and
                // makes LoadArchiveData read only the current values.
                if (MeterParam.ContainsKey("ZMDIEC_ONLY_CURRENT") && MeterParam["ZMDIEC_ONLY_CURRENT"].ToString() == "1")
                {
                    OnlyCurrent = true;
                }

                // GetRepeat(5) sets the number of attempts, and each one repeats the whole sign-on
                // from the start.
                int retryCount = GetRepeat(5);
                int retry = 0;
                string strAns = "";
                // Before the meter has answered, the baud digit comes from the local port setting.
                speedChar = BoudeRatToStrNumZMD();
                while (retry < retryCount)
                {
                    // Any bytes left over from an earlier attempt are discarded, so that ReadLine
                    // sees only this identification line.
                    ClearInputData();
                    strAns = "/?" + nCall + "!\r\n";

                    byte[] rb = new byte[firstLang];
                    char[] Buf = null;
                    try
                    {
                        comPort.UseDump = true;
                        // The text is encoded with Device.CodePage and then passed through
                        // Convert7to8, which may set bit 7 on each byte. UseDump is switched on
                        // before the write.
                        comPort.Write(false, WriteTimeout, 0, Convert7to8(Encoding.GetEncoding(Device.CodePage).GetBytes(strAns)));

                        if (useDump)
                        {
                            WWErrors.ToConsole("S-> " + PrepareBufToLog(strAns.ToCharArray(), strAns.Length));
                            WWErrors.ToConsole("WriteTimeout=" + WriteTimeout.ToString());
                        }

                        // The option select goes out only after a pause of one third of
                        // WriteTimeout following the sign-on.
                        Thread.Sleep((int)WriteTimeout / 3);

                        // The last char is '1' here and in HandShakeRemoute, which both go on to
                        // send commands through SendCommand. HandShakeRemoute050 sends '0' instead
                        // and receives the full readout.
                        strAns = ACK + "0"+ speedChar + "1\r\n";
                        comPort.Write(false, WriteTimeout, 0, Convert7to8(Encoding.GetEncoding(Device.CodePage).GetBytes(strAns)));

                        if (useDump)
                        {
                            WWErrors.ToConsole("S-> " + PrepareBufToLog(strAns.ToCharArray(), strAns.Length));
                        }

                        // The identification line comes back with bit 7 cleared before it is
                        // examined.
                        strAns = ConvertStr8to7(ReadLine(ReadTimeout));
                        if (useDump)
                        {
                            WWErrors.ToConsole("R<- " + PrepareBufToLog(strAns.ToCharArray(), strAns.Length));
                        }

                        // Fewer than 15 chars counts as a lost connection. The throw is caught by
                        // the inner catch, which starts another attempt.
                        if (strAns.Length < 15)
                        {
                            throw new Exception(Properties.CommonResource.logConnectLost.TrimEnd() + " " + strAns);
                        }

                        // The line must contain one of four model markers. Otherwise the session
                        // is closed and the throw is counted as a failed attempt, so an unknown
                        // meter is also retried until the attempts run out.
                        if (strAns.IndexOf("ZMD") == -1 && strAns.IndexOf("ZMG") == -1 && strAns.IndexOf("ZFD") == -1 && strAns.IndexOf("ZMR") == -1)
                        {
                            SendCloseSession();
                            WWErrors.ToConsole(Properties.CommonResource.logReadResult.TrimEnd() + " " + strAns);
                            WWErrors.ToConsole(Properties.CommonResource.logUnknownMeterType);
                            throw new Exception(Properties.CommonResource.logUnknownMeterType);
                        }

                        // isZMR and the smaller firstLang remain set for the lifetime of this
                        // instance.
                        if (strAns.IndexOf("ZMR") >= 0)
                        {
                            isZMR = true;
                            firstLang = 19;
                        }
                        // The version is the text between the first and second '.' of the
                        // identification line. It is stored as AP_ZMD_MeterSoftVer, and the exact
                        // text "K52" sets isK52.
                        if (strAns.Split(new [] { '.' }).Length >= 2)
                        {
                            string ver = strAns.Split(new [] { '.' })[1];
                            SetMeterParam("AP_ZMD_MeterSoftVer", ver);
                            WWErrors.ToConsole(Properties.CommonResource.cMeterVersion + ver, this);
                            if (ver == "K52") isK52 = true;
                        }

                        // Index 4 of the identification line is taken as the meter's baud digit.
                        // For example, a line starting "/ABC6" sets speedChar to "6", which later
                        // sign-ons send back.
                        speedChar = strAns[4].ToString();

                        // Reads the meter's answer to the option select: an ACK, a NAK or a frame.
                        int countBytes = ReadData(ReadTimeout, ref Buf);//return ACK or NAK
                        if (useDump)
                        {
                            WWErrors.ToConsole("R<- " + PrepareBufToLog(Buf, countBytes));
                        }
                        // PrepareBufToLog returns "" when nothing arrived or the first char is
                        // NUL. At any baud digit other than "5", such an empty answer closes the
                        // session and starts a new attempt.
                        if (speedChar != "5" && PrepareBufToLog(Buf, countBytes) == "")
                        {
                            SendCloseSession();
                            retry++;
                            continue;
                        }

                        // The R2 C003() request checks that commands work in this session. A
                        // failed exchange throws out of SendCommand and ends up in the inner catch
                        // as a failed attempt.
                        if (!SendCommand("R2", "C003()", ref Buf, ref countBytes))
                        {
                            throw new Exception(Properties.CommonResource.cConnectionError2);
                        }

                        // The serial number is read only while MeterSerial is still 0. GetSerial
                        // falls back to the numeric address when the meter's answer cannot be
                        // used.
                        if (MeterSerial == 0) //Читаем заводской номер
                        {
                            MeterSerial = GetSerial();
                            WWErrors.ToConsole(Properties.CommonResource.logMeterSerial + MeterSerial, this);
                        }

                        // The session is closed once identification is complete. Later operations
                        // sign on again with HandShakeRemoute or HandShakeRemoute050.
                        SendCloseSession();
                        handshake = true;
                        break;
                    }
                    catch
                    {
                        // Any exception raised inside the attempt, including the deliberate throws
                        // above, is counted here and the loop goes on.
                        retry++;
                    }
                }

                // A successful attempt breaks out with retry below retryCount, so equality means
                // that every attempt failed.
                if (retry == retryCount)
                {
                    throw new Exception(Properties.CommonResource.cHandshakeNoAnswer + strAns);
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the one after the last attempt, is logged with Capt and
                // rethrown through WWErrors.CatchException.
                string err = Capt + Properties.CommonResource.cConnectionError;
                WWErrors.ToConsole(err, ex);
                throw WWErrors.CatchException(ex, true, true, err);
            }
        }

        public override void SetConnectParameters()
        {
        }

        /// <summary>
        /// Each output byte is the input byte, with bit 7 set when the table entries for its low
        /// nibble and its high nibble differ. For example, '/' (0x2F) looks up key[15]=1 and
        /// key[2]=0, whose XOR is 1, so it is sent as 0xAF. 'A' (0x41) looks up key[1]=0 and
        /// key[4]=0 and is sent unchanged.
        /// </summary>
        private static byte[] Convert7to8(params byte[] buf)
        {
            byte[] key = { 1, 0, 0, 1, 0, 1, 1, 0, 0, 1, 1, 0, 1, 0, 0, 1 };
            byte[] rez = new byte[buf.Length];
            for (int i = 0; i < buf.Length; i++)
            {
                // buf[i] >> 4 is at most 15 for a byte, so both lookups stay inside the 16-entry
                // table.
                if ((key[buf[i] & 0x0F] ^ key[buf[i] >> 4]) == 1)
                {
                    rez[i] = (byte)(buf[i] | 0x80);
                }
                else
                {
                    rez[i] = buf[i];
                }
            }
            return rez;
        }

        /// <summary>
        /// Clears bit 7 in place across the whole array, undoing the high-bit setting on received
        /// chars.
        /// </summary>
        private static void ConvertChar8to7(char[] buf)
        {
            
            for (int i = 0; i < buf.Length; i++)
            {
                buf[i] = (char)(buf[i] & 0x7f);
            }
        }

        /// <summary>
        /// Builds a string from the low seven bits of each byte. ReadLine's output goes through it
        /// before it is checked for the model markers.
        /// </summary>
        private static string ConvertStr8to7(byte[] buf)
        {
            string rstr = "";
            for (int i = 0; i < buf.Length; i++)
            {
                rstr += ((char)(buf[i] & 0x7f)).ToString();
            }
            return rstr;
        }

        /// <summary>
        /// Turns up to len chars into log text, showing control chars as tags such as
        /// "&lt;STX&gt;". It stops at the first NUL, so it returns "" when len is 0 or the first
        /// char is 0, and HandShake relies on that.
        /// </summary>
        private static string PrepareBufToLog(char[] buf, int len)
        {
            string rstr = "";
            for (int i = 0; i < len; i++)
            {
                // Chars after a NUL are never shown, even when len counts them.
                if (buf[i] == 0) break;

                switch (buf[i])
                {
                    case SOH: rstr += "<SOH>"; continue;
                    case STX: rstr += "<STX>"; continue;
                    case ETX: rstr += "<ETX>"; continue;
                    case NAK: rstr += "<NAK>"; continue;
                    case ACK: rstr += "<ACK>"; continue;
                    case '{':
                    case '}': rstr += (buf[i] + buf[i]).ToString(); continue;
                }

                rstr += buf[i].ToString();
            }

            return rstr;
        }

        /// <summary>
        /// Opens a session before each command-based operation. It repeats HandShake's sign-on and
        /// option select in a single attempt, without touching speedChar, isZMR or the serial
        /// number. handshake turns true only after the identification check passes and the
        /// option-select answer has been read. Any failure is rethrown wrapped, so callers do not
        /// reach their own handshake check in that case.
        /// </summary>
        public void HandShakeRemoute()
        {
            try
            {
                ClearInputData();
                // Clearing handshake first means an exception partway through leaves the session
                // marked as not open.
                handshake = false;
                string strAns = "";
                strAns = "/?" + nCall + "!\r\n";

                byte[] rb = new byte[firstLang];
                // The sign-on uses the same nCall address and code page as HandShake.
                comPort.Write(false, WriteTimeout, 0, Convert7to8(Encoding.GetEncoding(Device.CodePage).GetBytes(strAns)));
                
                if (useDump)
                {
                    WWErrors.ToConsole("S-> " + PrepareBufToLog(strAns.ToCharArray(), strAns.Length));
                }

                // The same one-third WriteTimeout pause as in HandShake comes before the option
                // select.
                Thread.Sleep((int)WriteTimeout / 3);
                
                // The speedChar chosen during HandShake is used here, so HandShake should have run
                // first. Before that, the field still holds "5".
                strAns = ACK + "0"+speedChar+"1\r\n";
                comPort.Write(false, WriteTimeout, 0, Convert7to8(Encoding.GetEncoding(Device.CodePage).GetBytes(strAns)));
                
                if (useDump)
                {
                    WWErrors.ToConsole("S-> " + PrepareBufToLog(strAns.ToCharArray(), strAns.Length));
                }
                
                strAns = ConvertStr8to7(ReadLine(ReadTimeout));
                
                if (useDump)
                {
                    WWErrors.ToConsole("R<- " + PrepareBufToLog(strAns.ToCharArray(), strAns.Length));
                }
                
                // A short identification line throws at once, with no retry as there is in
                // HandShake.
                if (strAns.Length < 15)
                {
                    throw new Exception("Розрив зв'язку " + strAns);
                }

                // An unknown model closes the session before throwing, so the meter is not left
                // waiting.
                if (strAns.IndexOf("ZMD") == -1 && strAns.IndexOf("ZMG") == -1 && strAns.IndexOf("ZFD") == -1 && strAns.IndexOf("ZMR") == -1)
                {
                    SendCloseSession();
                    throw new Exception("Розрив зв'язку " + strAns);
                }

                // The answer to the option select is read and logged, but its content is not
                // checked.
                char[] Buf = null;
                int countBytes = ReadData(ReadTimeout, ref Buf);//return ACK or NAK
                if (useDump)
                {
                    WWErrors.ToConsole("R<- " + PrepareBufToLog(Buf, countBytes));
                }

                // Reached only after every step above succeeded.
                handshake = true;
            }
            catch (Exception ex)
            {
                string err = Capt + Properties.CommonResource.cConnectionError;
                throw WWErrors.CatchException(ex, true, true, err);
            }
        }

        // executes a "050" command and reads back the result
        public void HandShakeRemoute050(ref char[] buf, ref int len, bool needRepeat = true)
        {
            // Sends the option select with mode char '0', so the meter replies with its whole
            // readout as one frame in buf. The frame is checked for ACK, NAK, a close frame and
            // its block check. On a check mismatch with strongCRC set, the whole sign-on runs once
            // more with needRepeat false, and a second mismatch throws. When handshake ends up
            // false, callers treat that as "no readout".
            try
            {
                ClearInputData();
                // handshake stays false unless the method reaches its end, and callers read it to
                // decide whether the buffer can be used.
                handshake = false;
                string strAns = "";
                strAns = "/?" + nCall + "!\r\n";

                byte[] rb = new byte[firstLang];
                comPort.Write(false, WriteTimeout, 0, Convert7to8(Encoding.GetEncoding(Device.CodePage).GetBytes(strAns)));
                
                if (useDump)
                {
                    WWErrors.ToConsole("S-> " + PrepareBufToLog(strAns.ToCharArray(), strAns.Length));
                }

                Thread.Sleep((int)WriteTimeout / 3);
                
                // The final '0' differs from HandShakeRemoute's '1', and here the frame that
                // follows carries the data itself.
                strAns = ACK + "0"+speedChar+"0\r\n";
                comPort.Write(false, WriteTimeout, 0, Convert7to8(Encoding.GetEncoding(Device.CodePage).GetBytes(strAns)));
                
                if (useDump)
                {
                    WWErrors.ToConsole("S-> " + PrepareBufToLog(strAns.ToCharArray(), strAns.Length));
                }
                
                strAns = ConvertStr8to7(ReadLine(ReadTimeout));
                
                if (useDump)
                {
                    WWErrors.ToConsole("R<- " + PrepareBufToLog(strAns.ToCharArray(), strAns.Length));
                }
                if (strAns.Length < 15)
                {
                    throw new Exception(Properties.CommonResource.logConnectLost + " " + strAns);
                }

                if (strAns.IndexOf("ZMD") == -1 && strAns.IndexOf("ZMG") == -1 && strAns.IndexOf("ZFD") == -1 && strAns.IndexOf("ZMR") == -1)
                {
                    SendCloseSession();
                    throw new Exception(Properties.CommonResource.logConnectLost + " " + strAns);
                }


                // ReadData allocates buf when the caller passes null, and the field Buf050 then
                // keeps that array.
                len = ReadData(ReadTimeout, ref buf);
                if (useDump)
                {
                    WWErrors.ToConsole("R<- " + PrepareBufToLog(buf, len));
                }

                // A zero count means the meter sent nothing after the identification line.
                if (len <= 0)
                {
                    throw new Exception(Properties.CommonResource.cNoDataCommand.TrimEnd() + " 050)");
                }

                // A lone ACK returns with handshake still false, and LoadArchiveData and
                // LoadEnergyParam then drop the buffer and write nothing.
                if (len == 1 && buf[0] == ACK)
                {
                    return;
                }

                // A lone NAK means the readout was refused.
                if (len == 1 && buf[0] == NAK)
                {
                    throw new Exception(Properties.CommonResource.cErrorCommand + " 050 " + Properties.CommonResource.cNotSupportedOrRejected);
                }

                // A five-char frame with 'B' and '0' at positions 1 and 2 has the same shape as
                // the frame SendCloseSession sends, and is treated as the meter ending the
                // session.
                if (len == 5 && buf[1] == 'B' && buf[2] == '0')
                {
                    throw new Exception(Properties.CommonResource.cErrorCommand + " 050 " + Properties.CommonResource.cmdMeterCloseConnect);
                }

                // The last received char is the block check, and isCorrectBCC recomputes it over
                // every char before it.
                if (!isCorrectBCC(buf, len, (byte)buf[len - 1], useDump))
                {
                    if (strongCRC)
                    {
                        // Setting buf to null makes ReadData allocate a fresh array, so stale
                        // chars from the failed frame are not reused.
                        buf = null;
                        if (needRepeat)
                        {
                            HandShakeRemoute050(ref buf, ref len, false);
                            return;
                        }
                        throw new Exception(Properties.CommonResource.cWrongCrc);
                    }
                    else
                    {
                        // With checking relaxed, the data is kept either way, and the log states
                        // whether the frame reached ETX.
                        if (buf[len - 1] == ETX)
                        {
                            WWErrors.ToConsole("Помилка CRC, дані отримано в повному обсязі!");
                            len++;
                        }
                        else WWErrors.ToConsole("Помилка CRC, дані отримано не в повному обсязі!");
                    }
                }

                handshake = true;
            }
            catch (Exception ex)
            {
                string err = Capt + Properties.CommonResource.cConnectionError;
                throw WWErrors.CatchException(ex, true, true, err);
            }
        }

        /// <summary>
        /// Computes the block check as the XOR of every char after the first, kept to seven bits.
        /// For example, "\x01AB" gives 0x41 XOR 0x42 = 0x03.
        /// </summary>
        static byte BCC(string s)
        {
            byte crc = 0;
            // Starting at index 1 skips the leading SOH or STX, so the check covers the rest of
            // the frame up to and including ETX.
            for (int i = 1; i < s.Length; i++)
            {
                crc ^= (byte)s[i];
                crc &= 0x7F;
            }
            return crc;
        }
        /// <summary>
        /// Rebuilds the frame without its last char and compares that char against BCC of the rest.
        /// For a reply such as STX "...)" ETX followed by a check char, the XOR runs from the char
        /// after STX through ETX. The computed and received values are printed when useDump is on.
        /// </summary>
        static bool isCorrectBCC(char[] Buf, int len, byte CRC, bool useDump)
        {
            string s = "";
            // len - 1 leaves out the received check char itself.
            for (int i = 0; i < len - 1; i++) s += Buf[i];
            int BCCc = BCC(s);
            if (useDump)
            {
                WWErrors.ToConsole("CRC отримано: " + CRC.ToString());
                WWErrors.ToConsole("CRC розраховано: " + BCCc.ToString());
            }

            return BCCc == CRC;
        }

        /// <summary>
        /// Sends one command and classifies the reply. It returns true on every path that does not
        /// throw, so callers learn of failures through exceptions. A lone ACK or a frame with a
        /// correct check returns true. An empty reply, a NAK or a close frame throws. A check
        /// mismatch under strongCRC resends once when needRepeat is set and throws otherwise.
        /// </summary>
        private bool SendCommand(string command, string index, ref char[] buf, ref int len, bool needRepeat = true)
        {
            // The flag is cleared on every call, including the single resend, so after a
            // successful resend it reads false again.
            isCRCError = false;
            // With an index the request is framed. For example, command "R2" with index "C003()"
            // becomes SOH R2 STX C003() ETX. With an empty index it is sent as plain text followed
            // by CR LF.
            string req = (index == "") ? (command + "\r\n") : (SOH + command + STX + index + ETX);
            if (index != "")
            {
                // The check is computed over the whole request, and BCC skips the leading SOH, so
                // it covers the command, STX, index and ETX.
                req += (char)(BCC(req));
            }

            // Like every other outgoing text, the request is encoded with Device.CodePage and
            // passed through Convert7to8 before the write.
            byte[] req8 = Convert7to8(Encoding.GetEncoding(Device.CodePage).GetBytes(req));
            comPort.Write(false, WriteTimeout, 0, req8);
            
            if (useDump)
            {
                WWErrors.ToConsole("S-> " + PrepareBufToLog(req.ToCharArray(), req.Length));
            }

            // A null buf makes ReadData allocate. A buf that is already allocated is reused, and
            // reading stops one char before its end.
            len = ReadData(ReadTimeout, ref buf);

            if (useDump)
            {
                WWErrors.ToConsole("R<- " + PrepareBufToLog(buf, len));
            }
            string str = "";
            for (int i = 0; i < len; i++)
            {
                str += buf[i];
            }
            // Every "\r\nOK\r\n" sequence is removed from the reply. buf is then replaced by an
            // array of exactly the remaining length, so len and buf.Length agree from here on.
            str = str.Replace("\r\nOK\r\n", "");
            buf = str.ToCharArray();
            len = buf.Length;

            // An empty reply also clears handshake, marking the session as lost.
            if (len <= 0)
            {
                handshake = false;
                throw new Exception(Properties.CommonResource.cNoDataCommand + command + " " + index + ")");
            }

            // A lone ACK, for example after a password or a write, counts as success.
            if (len == 1 && buf[0] == ACK)
            {
                return true;
            }

            if (len == 1 && buf[0] == NAK)
            {
                throw new Exception(Properties.CommonResource.cErrorCommand + command + " " + index + Properties.CommonResource.cNotSupportedOrRejected);
            }

            // A five-char reply with 'B' and '0' at positions 1 and 2 has the same shape as the
            // close frame SendCloseSession sends, and is taken as the meter ending the session.
            if (len == 5 && buf[1] == 'B' && buf[2] == '0')
            {
                throw new Exception("Помилка: На команду  " + command + " " + index + " отримана команда розриву зв'язку");
            }

            // The check is the last char of the reply after the OK lines were removed.
            if (!isCorrectBCC(buf, len, (byte)buf[len - 1], useDump))
            {
                isCRCError = true;
                if (strongCRC)
                {
                    // The resend repeats only the command, not the sign-on. Because it runs with
                    // needRepeat false, a second mismatch throws with isCRCError still true.
                    if (needRepeat)
                    {
                        buf = null;
                        return SendCommand(command, index, ref buf, ref len, false);
                    }
                    else
                    {
                        throw new Exception("Помилка CRC!");
                    }
                }
                else
                {
                    // When the checks are relaxed, a mismatched reply is still treated as success,
                    // and the log states whether it ended at ETX.
                    if (buf[len - 1] == ETX)
                    {
                        WWErrors.ToConsole("Помилка CRC, дані отримано в повному обсязі!");
                        len++;
                    }
                    else WWErrors.ToConsole("Помилка CRC, дані отримано не в повному обсязі!");
                    return true;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads six two-digit fields (year, month, day, hour, minute, second) starting at start,
        /// adding 2000 to the year. The char at start + 15 carries the summer-time flag. GetTime
        /// passes 6 because the reply STX "C003(" takes six chars before the digits.
        /// </summary>
        private DateTime BufToDateTime(char[] buf, int start)
        {
            // The Length check guards only this flag update. The summer-time flag, once set to
            // '1', stays set for later range strings.
            if (buf.Length > start + 15 && buf[start + 15] == '1')
                isSummerDate = '1';
            int yy = int.Parse(buf[start] + "" + buf[start + 1]) + 2000;
            int mm = int.Parse(buf[start + 2] + "" + buf[start + 3]);
            int dd = int.Parse(buf[start + 4] + "" + buf[start + 5]);
            int hh = int.Parse(buf[start + 6] + "" + buf[start + 7]);
            int mi = int.Parse(buf[start + 8] + "" + buf[start + 9]);
            int ss = int.Parse(buf[start + 10] + "" + buf[start + 11]);
            // Digits that do not form a valid date or time throw here, and the exception reaches
            // the caller.
            DateTime rez = new DateTime(yy, mm, dd, hh, mi, ss);
            // IsDaylightSavingTime is set from the same flag char, three positions after the last
            // seconds digit.
            IsDaylightSavingTime = (int.Parse(buf[start + 15] + "") == 1);

            return rez;
        }

        /// <summary>
        /// Parses the text inside a "P.01(" or "P.98(" group. The char at start is a flag, the ten
        /// digits that follow give year, month, day, hour and minute, and two more digits give the
        /// seconds. Callers pass 5, so the flag is the first char after the opening parenthesis.
        /// </summary>
        private static DateTime BufToDateTime(string Buf, int start)
        {
            int yy = int.Parse(Buf[start + 1] + "" + Buf[start + 2]) + 2000;
            int mm = int.Parse(Buf[start + 3] + "" + Buf[start + 4]);
            int dd = int.Parse(Buf[start + 5] + "" + Buf[start + 6]);
            int hh = int.Parse(Buf[start + 7] + "" + Buf[start + 8]);

            int mi = int.Parse(Buf[start + 9] + "" + Buf[start + 10]);
            int ss;
            // The seconds field is parsed leniently, so a missing or non-numeric pair gives 0
            // instead of throwing.
            int.TryParse(Buf[start + 11] + "" + Buf[start + 12], out ss);

            // Year, month and day all zero mean an empty stamp and give DateTime.MinValue instead
            // of an invalid date.
            if (yy == 2000 && mm == 0 && dd == 0)
            {
                return DateTime.MinValue;
            }

            DateTime rez = new DateTime(yy, mm, dd, hh, mi, ss);
            // Flag '2' converts the value with ToLocalTime. The new DateTime has an unspecified
            // kind, so it is treated as UTC and shifted to local time.
            if (Buf[start] == '2')
            {
                rez = rez.ToLocalTime();
            }
            return rez;
        }

        /// <summary>
        /// Parses a billing timestamp whose layout is told by its separators. With '-' it is
        /// YY-MM-DD hh:mm with optional :ss. With '.' it is DD.MM.YYYY hh:mm with optional :ss.
        /// Without separators, a string longer than start + 10 is DDMMYYYYhhmm with optional ss,
        /// and a shorter one is YYMMDDhhmm. An all-zero date gives DateTime.MinValue.
        /// </summary>
        private static DateTime BufToDateTimeAR(string buf, int start)
        {
            // In this layout 2000 is added to the two-digit year, so the empty-date test compares
            // against 2000 instead of 0.
            if (buf.Contains("-"))
            {
                int yy = int.Parse(buf[start] + "" + buf[start + 1]) + 2000;
                int mm = int.Parse(buf[start + 3] + "" + buf[start + 4]);
                int dd = int.Parse(buf[start + 6] + "" + buf[start + 7]);
                int hh = int.Parse(buf[start + 9] + "" + buf[start + 10]);
                int mi = int.Parse(buf[start + 12] + "" + buf[start + 13]);
                int ss = 0;
                if (buf.Length > start + 14)
                    ss = int.Parse(buf[start + 15] + "" + buf[start + 16]);
                if (yy == 2000 && mm == 0 && dd == 0)
                {
                    return DateTime.MinValue;
                }
                return new DateTime(yy, mm, dd, hh, mi, ss);
            }
            // The four-digit year sits after the day and month, at offsets 6 to 9.
            if (buf.Contains("."))
            {
                int yy = int.Parse(buf[start + 6] + "" + buf[start + 7] + "" + buf[start + 8] + "" + buf[start + 9]);
                int mm = int.Parse(buf[start + 3] + "" + buf[start + 4]);
                int dd = int.Parse(buf[start] + "" + buf[start + 1]);
                int hh = int.Parse(buf[start + 11] + "" + buf[start + 12]);
                int mi = int.Parse(buf[start + 14] + "" + buf[start + 15]);
                int ss = 0;
                if (buf.Length > start + 16)
                    ss = int.Parse(buf[start + 17] + "" + buf[start + 18]);
                if (yy == 0 && mm == 0 && dd == 0)
                {
                    return DateTime.MinValue;
                }
                return new DateTime(yy, mm, dd, hh, mi, ss);
            }
            // A separator-free string this long is taken as a day-first layout with a four-digit
            // year.
            if (buf.Length > start + 10)
            {
                int yy = int.Parse(buf[start + 4] + "" + buf[start + 5] + "" + buf[start + 6] + "" + buf[start + 7]);
                int mm = int.Parse(buf[start + 2] + "" + buf[start + 3]);
                int dd = int.Parse(buf[start] + "" + buf[start + 1]);
                int hh = int.Parse(buf[start + 8] + "" + buf[start + 9]);
                int mi = int.Parse(buf[start + 10] + "" + buf[start + 11]);
                int ss = 0;
                if (buf.Length > start + 12)
                    ss = int.Parse(buf[start + 12] + "" + buf[start + 13]);
                if (yy == 0 && mm == 0 && dd == 0)
                {
                    return DateTime.MinValue;
                }
                return new DateTime(yy, mm, dd, hh, mi, ss);
            }
            {
                // The short layout has no seconds, and the two year digits get "20" in front of
                // them.
                const string topYY = "20";
                int yy = int.Parse(topYY + "" + buf[start] + "" + buf[start + 1]);
                int mm = int.Parse(buf[start + 2] + "" + buf[start + 3]);
                int dd = int.Parse(buf[start + 4] + "" + buf[start + 5]);
                int hh = int.Parse(buf[start + 6] + "" + buf[start + 7]);
                int mi = int.Parse(buf[start + 8] + "" + buf[start + 9]);
                if (yy == 0 && mm == 0 && dd == 0)
                {
                    return DateTime.MinValue;
                }
                return new DateTime(yy, mm, dd, hh, mi, 0);
            }
        }

        /// <summary>
        /// Reads eight hex digits starting at start. For example, "0000012C" gives 300.
        /// Convert.ToInt32 with base 16 returns a negative number when the top bit is set.
        /// </summary>
        private int BufToIntK52(char[] buf, int start)
        {
            string str = "";
            for (int i = 0; i < 8; i++)
            {
                str += buf[start + i];
            }
            // Non-hex chars or too few chars throw FormatException or IndexOutOfRangeException,
            // and nothing here catches them.
            return Convert.ToInt32(str, 16);
        }

        /// <summary>
        /// The hex value is taken as seconds since 1970 with no local-time conversion. The uint
        /// cast turns a negative result of BufToIntK52 back into its unsigned value.
        /// </summary>
        private DateTime BufToDateTimeK52(char[] buf, int start)
        {
            return Unix2Date((uint)BufToIntK52(buf, start), false);
        }

        /// <summary>
        /// Returns the integer inside the num-th parenthesised group, or 0 on any failure. For
        /// example, in "P.01(a)(08)(15)" num 3 gives 15, which GetProfileData uses as the profile
        /// interval.
        /// </summary>
        private static int BufToInt(string sBuf, int num)
        {
            try
            {
                int istart = 0;
                for (int i = 0; i < num; i++)
                {
                    // The search starts at istart + 1, so a '(' at index 0 is never counted. Lines
                    // passed here start with a name before the first parenthesis.
                    istart = sBuf.IndexOf('(', istart + 1);
                    if (istart < 0) return 0;
                }
                int iend = sBuf.IndexOf(')', istart + 1);
                // A missing ')' gives a negative length and Substring throws, which the catch
                // turns into 0.
                return int.Parse(sBuf.Substring(istart + 1, iend - istart - 1));
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Works like BufToInt but parses the group as hex. For example, a second group "(0004)"
        /// gives 4, and GetProfileData tests its bits.
        /// </summary>
        private static int BufHEXToInt(string sBuf, int num)
        {
            try
            {
                int istart = 0;
                for (int i = 0; i < num; i++)
                {
                    istart = sBuf.IndexOf('(', istart + 1);
                    if (istart < 0) return 0;
                }
                int iend = sBuf.IndexOf(')', istart + 1);
                // NumberStyles.HexNumber accepts only hex digits without a "0x" prefix. Anything
                // else throws and gives 0.
                return int.Parse(sBuf.Substring(istart + 1, iend - istart - 1), System.Globalization.NumberStyles.HexNumber);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Counts the parenthesised groups in a line that starts with a name. For example,
        /// "P.98(a)(b)(c)" splits into "P.98", "a)", "b)" and "c)", and 4 - 1 gives 3.
        /// </summary>
        private static int BufValCount(string sBuf)
        {
            try
            {
                // RemoveEmptyEntries drops the empty piece between adjacent "(" chars, so a line
                // beginning with "(" counts one group fewer.
                return sBuf.Split(new string[] { "(" }, StringSplitOptions.RemoveEmptyEntries).Length - 1;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Завантажити системний час лічильника
        /// </summary>
        /// <returns>Системний час лічильника</returns>
        public override DateTime GetTime()
        {
            // buf starts null so that SendCommand's ReadData allocates a fresh array for the
            // reply.
            char[] buf = null;
            int len = 0;

            // HandShakeRemoute throws when sign-on fails, so the handshake test below covers only
            // a sign-on that returned without success.
            HandShakeRemoute();
            if (!handshake)
            {
                throw new Exception(Properties.CommonResource.cReadDateTimeError);
            }

            DateTime mt = DateTime.MinValue;
            // The R2 C003() reply holds the clock as STX, "C003(" and then the digits, which
            // BufToDateTime reads from offset 6.
            if (SendCommand("R2", "C003()", ref buf, ref len))
            {
                // Parsing also updates IsDaylightSavingTime and, when the flag is '1',
                // isSummerDate.
                mt = BufToDateTime(buf, 6);
            }
            else
            {
                SendCloseSession();
                throw new Exception(Properties.CommonResource.cReadDateTimeError);
            }
            // The gap between the PC clock and the meter clock is measured now and applied again
            // after SendCloseSession. The returned time therefore includes the two seconds the
            // close spends waiting.
            double ms = (DateTime.Now - mt).TotalSeconds;
            SendCloseSession();
            return DateTime.Now.AddSeconds(-ms);
        }

        /// <summary>
        /// Left-pads the password with zeros to eight chars, so "1234" becomes "00001234".
        /// </summary>
        private string GetPW()
        {
            // An empty password becomes eight zeros.
            if (password == "") return "00000000";
            string res = password;
            // For a password longer than eight chars num is negative, the loop does not run, and
            // the password is returned as it is.
            int num = 8 - password.Length;
            for (int i = 0; i < num; i++)
            {
                res = "0" + res;
            }
            return res;
        }

        /// <summary>
        /// Встановити новий системний час лічильника
        /// </summary>
        /// <param name="newTime">Значення системного часу</param>
        public override void SetTime(DateTime newTime)
        {
            // bt records when the call started, so that the time spent on sign-on and the password
            // can be added to newTime before it is written.
            DateTime bt = DateTime.Now;

            char[] buf = null;
            int len = 0;


            HandShakeRemoute();
            // A sign-on that returns without success leaves the clock unchanged and reports no
            // error.
            if (!handshake) return;

            try
            {
                // The password command must be accepted before the clock can be written.
                if (!SendCommand("P1", "(" + GetPW() + ")", ref buf, ref len))
                {
                    WWErrors.ToConsole("Помилка. Пароль не прийнято!");
                    throw new Exception("");
                }
                // For example, if sign-on and the password take three seconds, the written time is
                // newTime plus three seconds.
                bt = newTime + (DateTime.Now - bt);

                // The year becomes two digits by subtracting 2000, and every field is zero-padded
                // to two chars.
                string yy = (bt.Year - 2000).ToString();
                if (yy.Length == 1) yy = "0" + yy;

                string mm = bt.Month.ToString();
                if (mm.Length == 1) mm = "0" + mm;

                string dd = bt.Day.ToString();
                if (dd.Length == 1) dd = "0" + dd;

                string hh = bt.Hour.ToString();
                if (hh.Length == 1) hh = "0" + hh;

                string mi = bt.Minute.ToString();
                if (mi.Length == 1) mi = "0" + mi;

                string se = bt.Second.ToString();
                if (se.Length == 1) se = "0" + se;

                // The summer-time flag comes from the local time zone rules on the PC.
                int dst = bt.IsDaylightSavingTime() ? 1 : 0;

                // The value is twelve digits (YYMMDDhhmmss) plus "000", followed by the
                // summer-time digit only when isZMR is set. That gives 15 or 16 chars, matching
                // the layout BufToDateTime(char[], int) reads.
                string param = yy + mm + dd + hh + mi + se + "000" + (isZMR ? dst.ToString() : "");

                // The clock is written to C001, or to C003 when isZMR is set.
                string Addr = "C001";
                if (isZMR)
                {
                    Addr = "C003";
                }

                // Success requires a single ACK reply. Any other reply throws an empty message,
                // which is wrapped together with cSyncTimeError.
                if (SendCommand("W2", (Addr + "(" + param + ")"), ref buf, ref len) && len == 1 && buf[0] == ACK)
                {
                    WWErrors.ToConsole("Новий час встановлено - " + bt.ToString(MainVar.cDTime));
                }
                else
                {
                    throw new Exception("");
                }
            }
            catch (Exception ex)
            {
                // The session is closed on failure as well, before the wrapped exception
                // propagates.
                SendCloseSession();
                throw WWErrors.CatchException(ex, true, true, Capt + Properties.CommonResource.cSyncTimeError + ex.Message);
            }
            SendCloseSession();
        }

        /// <summary>
        /// Ends a session by sending the close frame SOH 'B' '0' ETX followed by a fixed check
        /// byte, all passed through Convert7to8. It then waits two seconds and marks the session
        /// closed. Every operation calls it when it finishes or fails.
        /// </summary>
        private void SendCloseSession()
        {
            if (useDump)
            {
                WWErrors.ToConsole("Закриття з'єднання з лічильником", this);
            }
            // DelayHD is passed to the write together with the frame bytes.
            comPort.Write(false, WriteTimeout, DelayHD, Convert7to8(new byte[] { (byte)SOH, (byte)'B', (byte)'0', (byte)ETX, 0x71 }));
            if (useDump)
            {
                WWErrors.ToConsole("S-> " + PrepareBufToLog(("\x01" + "B0" + "\x03" + "q").ToCharArray(), 5));
            }
            // The fixed two-second wait lets the meter finish closing before the next sign-on.
            Thread.Sleep(2000);

            // handshake is cleared even when the write threw, because an exception skips this line
            // and leaves it unchanged.
            handshake = false;
        }

        /// <summary>
        /// Renumbers the "*NN" suffix of each readout line, counting from 01 within each run of
        /// lines that share the same name. For example, the lines "1.8.0*85(…)" and "1.8.0*84(…)"
        /// become "1.8.0*01(…)" and "1.8.0*02(…)". LoadArchiveData then reaches the values by
        /// position, using "*0" plus the day index.
        /// </summary>
        private static string PrepareBufToAutoread(string strBuf)
        {
            string[] brk = strBuf.Split(new[] { "\r\n" }, StringSplitOptions.None);
            int valNum = 1;
            string oldName = "";
            for (int i = 0; i < brk.Length; i++)
            {
                string name = GetName(brk[i]);
                // Only lines whose '*' comes before the '(' are renumbered. A line with no '('
                // gets -1 from IndexOf and fails the test.
                if (brk[i].IndexOf('*') >= 0 && brk[i].IndexOf('*') <= brk[i].IndexOf('('))
                {
                    // A different name restarts numbering at 1, so each name gets its own
                    // sequence.
                    if (name != oldName) valNum = 1;

                    string rezNum = valNum.ToString();
                    if (valNum < 10) rezNum = "0" + rezNum;
                    // The number is zero-padded to two digits, and the text from '(' onward is
                    // kept as it is.
                    brk[i] = brk[i].Substring(0, brk[i].IndexOf('*') + 1) + rezNum + brk[i].Substring(brk[i].IndexOf('('));
                    valNum++;
                    oldName = name;
                }
            }
            strBuf = "";
            // Each line, including the last empty piece, gets "\r\n" appended, so the result ends
            // with one more line break than the input had.
            for (int i = 0; i < brk.Length; i++)
            {
                strBuf += brk[i] + "\r\n";
            }
            return strBuf;
        }

        /// <summary>
        /// Renumbers historical suffixes from 1001 upward in order of first appearance. Every later
        /// line with the same suffix receives the same new number. For example, the first suffix
        /// "*85(" becomes "*1001(" wherever it appears, and the next distinct suffix becomes
        /// "*1002(". LoadArchiveData builds "*100" plus the day index for days 1 to 9 and "*10"
        /// plus the index for later days.
        /// </summary>
        private static string PrepareBufToAutoreadZMR(string strBuf)
        {
            string[] brk = strBuf.Split(new[] { "\r\n" }, StringSplitOptions.None);
            // Starting at 1001 keeps new numbers above 1000, so they are not renumbered a second
            // time.
            int valNum = 1001;
            for (int i = 0; i < brk.Length; i++)
            {
                if (brk[i].IndexOf('*') >= 0 && brk[i].IndexOf('*') <= brk[i].IndexOf('('))
                {
                    // tp is the text between '*' and '('. A value that does not parse gives 0 and
                    // is renumbered too.
                    string tp = brk[i].Substring((brk[i].IndexOf('*') + 1), brk[i].IndexOf('(') - brk[i].IndexOf('*') - 1);
                    int num;
                    int.TryParse(tp, out num);
                    // Suffixes already above 1000, including those renumbered earlier, are
                    // skipped.
                    if (num <= 1000)
                    {
                        for (int j = i; j < brk.Length; j++)
                        {
                            // The replacement runs from the current line to the end, so all
                            // channels that share one historical set move together.
                            brk[j] = brk[j].Replace("*" + tp + "(", "*" + valNum + "(");
                        }
                        valNum++;
                    }
                }
            }
            // Join restores the line breaks without adding a trailing one.
            return string.Join("\r\n", brk);
        }

        /// <summary>
        /// Builds an eleven-char range string of decimal digits for the P.01 and P.98 requests:
        /// isSummerDate, two-digit year, month and day, then hour and minute. When tm is false,
        /// "0000" takes the place of the time.
        /// </summary>
        private string DateTimeToHexStr(DateTime dt, bool tm)
        {
            string y = (dt.Year - 2000).ToString();
            if (y.Length == 1) y = "0" + y;

            string m = dt.Month.ToString();
            if (m.Length == 1) m = "0" + m;

            string d = dt.Day.ToString();
            if (d.Length == 1) d = "0" + d;

            if (tm)
            {
                string h = dt.Hour.ToString();
                if (h.Length == 1) h = "0" + h;

                string mi = dt.Minute.ToString();
                if (mi.Length == 1) mi = "0" + mi;

                return isSummerDate + y + m + d + h + mi;
            }
            // Without the time part the string points at midnight of the given day.
            return isSummerDate + y + m + d + "0000";
        }

        /// <summary>
        /// Converts to seconds since 1970. DateTime.MaxValue maps to 0x7FFFFFFF and
        /// DateTime.MinValue maps to 0.
        /// </summary>
        private static uint Date2Unix(DateTime dt, bool toUniversal)
        {
            if (dt == DateTime.MaxValue)
            {
                // These two guards come first, because subtracting 1970 from either extreme would
                // not fit in a uint.
                return 0x7FFFFFFF;
            }
            if (dt == DateTime.MinValue)
            {
                return 0;
            }
            // With toUniversal set, the time is converted with ToUniversalTime first, and the
            // fractional seconds are dropped by the cast.
            return (uint)(toUniversal ? dt.ToUniversalTime() : dt).Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
        }

        /// <summary>
        /// Adds dt seconds to 1970 and converts with ToLocalTime only when toLocaltime is set.
        /// </summary>
        private static DateTime Unix2Date(uint dt, bool toLocaltime)
        {
            DateTime rdt = new DateTime(1970, 1, 1).AddSeconds(dt);
            if (toLocaltime)
            {
                rdt = rdt.ToLocalTime();
            }
            return rdt;
        }

        /// <summary>
        /// Builds the K52 day key: year minus 2000, month and day, each as two uppercase hex
        /// digits. For example, month 12 gives "0C" and day 5 gives "05".
        /// </summary>
        private string DateTimeToHexStrK52(DateTime dt)
        {
            string yy = (dt.Year - 2000).ToString("X2");
            string mm = dt.Month.ToString("X2");
            string dd = dt.Day.ToString("X2");
            return yy + mm + dd;
        }

        /// <summary>
        /// Counts records as the number of CR LF pairs after index 0, plus one. The leading STX is
        /// therefore never counted, and the trailing text after the last pair counts as one record.
        /// </summary>
        private static int GetLineCount(char[] buf, int buflen)
        {
            int ll = 1;
            for (int i = 1; i < buflen; i++)
            {
                // The loop stops one char before the end, so a pair needs both of its chars inside
                // buflen.
                if (i + 1 >= buflen) return ll;

                if ((buf[i] == CR) && (buf[i + 1] == LF))
                {
                    ll++;
                }
            }
            return ll;
        }

        /// <summary>
        /// Returns the n-th record (1-based) as the text before the n-th CR LF, starting after the
        /// STX at index 0. Text after the last CR LF is never returned, so asking past the end
        /// gives "". For example, in STX "A\r\nB\r\n!" n=1 returns "A", n=2 skips from the first CR
        /// to index 4 and returns "B", and n=3 returns "".
        /// </summary>
        private static string GetLineByNum(char[] buf, int buflen, int n)
        {
            StringBuilder rstr = new StringBuilder();
            int cnt = 0;
            int i = 1;
            for (int j = i; j < buflen; j++)
            {
                if (j + 1 >= buflen) return rstr.ToString();

                // Each CR LF ends a record. While the count is still below n, i remembers the CR
                // that starts the next record.
                if ((buf[j] == CR) && (buf[j + 1] == LF))
                {
                    cnt++;
                    if (cnt < n)
                    {
                        i = j;
                    }
                }
                // Once the n-th break is found, i points either at index 1 (for the first record)
                // or at the CR before this record. The two line-break chars are skipped before
                // copying up to j.
                if (cnt == n)
                {
                    // Only records after the first start with the CR of the previous break.
                    if (buf[i] == CR)
                    {
                        i = i + 2;
                    }
                    for (int k = i; k < j; k++)
                    {
                        rstr.Append(buf[k]);
                    }
                    return rstr.ToString();
                }
            }
            return rstr.ToString();
        }

        /// <summary>
        /// Returns the part of a readout line before its first '(' or '*'. The whole string is
        /// returned when neither char appears.
        /// </summary>
        private static string GetName(string str)
        {
            string r = "";
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == '(' || str[i] == '*') return r;
                r += str[i];
            }
            return r;
        }

        /// <summary>
        /// Returns the text inside the valNum-th parenthesised group. An empty group "()" or an
        /// unterminated one gives "", which ends the channel scan in GetProfileData. An index past
        /// the end of the string is caught and returns what was gathered so far.
        /// </summary>
        private static string GetChannelName(string valStr, int valNum)
        {
            string resultString = "";
            int cnt = 0;
            int i = 0;
            try
            {
                while (cnt < valNum)
                {
                    if (valStr[i] == '(') cnt++;
                    i++;
                    // i already points past the '(', so the first char of the group is appended
                    // before the loop tests for ')'.
                    if (cnt == valNum)
                    {
                        while (valStr[i] != ')')
                        {
                            resultString += valStr[i];
                            i++;
                            if (i >= valStr.Length) return "";
                            // A one-char group such as "(x)" returns "x" here, because the check
                            // follows the append.
                            if (valStr[i] == ')') return resultString;
                        }
                    }
                    if (i >= valStr.Length) return resultString;
                }
                return resultString;
            }
            catch (Exception)
            {
                return resultString;
            }
        }

        /// <summary>
        /// Finds name followed by '(' in the buffer, ignoring case, with a "1-1:" prefix as a
        /// fallback. It returns the text up to ')' or '*' with spaces removed. With usePrefix set,
        /// the name must start a line, so "32.7" does not match inside "132.7". For example,
        /// "\n32.7(230.1*V)" gives "230.1".
        /// </summary>
        private static string GetValByName(char[] buf, int buflen, string name, bool usePrefix)
        {
            if (name == "") return "";

            // The '(' appended to the name stops "32.7" from matching "32.7.0(".
            string tmp = (usePrefix ? "\n" : "") + name + "(";
            string rstr = "";
            for (int i = 0; i < buflen; i++)
            {
                rstr += buf[i];
            }
            // The buffer and the pattern are both upper-cased before the search, so "u.A" also
            // matches "U.A".
            int n = rstr.ToUpper().IndexOf(tmp.ToUpper());
            // A match at index 0 counts as a miss, as does -1. With the "\n" prefix, a line can
            // match only after some earlier char.
            if (n <= 0)
            {
                // A second search with "1-1:" in front of the name covers readouts that give names
                // with that prefix.
                tmp = (usePrefix ? "\n" : "") + "1-1:" + name + "(";
                n = rstr.ToUpper().IndexOf(tmp.ToUpper());
            }
            if (n > 0)
            {
                string resultString = "";
                int i = n + tmp.Length;
                while ((rstr[i] != ')') && (rstr[i] != '*'))
                {
                    resultString += rstr[i];
                    i++;
                    if (i >= rstr.Length) return "";

                    if ((rstr[i] == ')') || (rstr[i] == '*'))
                    {
                        // Spaces are removed only from the value that is returned. A value that
                        // runs to the end of the buffer without ')' or '*' gives "".
                        return resultString.Replace(" ", "");
                    }
                }
            }
            else return "";

            return "";
        }

        /// <summary>
        /// A case-sensitive search for name followed by '(' anywhere in the text, returning the
        /// chars up to ')' or '*' with spaces kept. When name contains '*' and is not found, the
        /// search is tried again with '&amp;' in place of '*'. For example, "1.8.0*01" is tried as
        /// "1.8.0*01(" and then as "1.8.0&amp;01(".
        /// </summary>
        private static string GetValByNameS(string rez, string name)
        {
            if (name == "") return "";
            // The '(' is added only when the caller left it off, so names ending in '(' are used
            // as they are.
            if (name[name.Length - 1] != '(') name += "(";

            int n = rez.IndexOf(name);
            if (n > 0)
            {
                string resultString = "";
                int i = n + name.Length;
                while ((rez[i] != ')') && (rez[i] != '*'))
                {
                    resultString += rez[i];
                    i++;
                    if (i >= rez.Length) return "";

                    if ((rez[i] == ')') || (rez[i] == '*'))
                    {
                        return resultString;
                    }
                }
            }
            else
            {
                // The retry with '&' does not itself contain '*', so it cannot recurse again.
                if (name.Contains("*")) return GetValByNameS(rez, name.Replace("*", "&"));
                return "";
            }

            return "";
        }

        /// <summary>
        /// Parses the valNum-th parenthesised group of a profile record as a double. For example,
        /// "(0.123)(4.5)" with valNum 2 gives 4.5. A group containing "-.-" gives 0, and a missing
        /// group, an empty group or an unterminated one throws.
        /// </summary>
        private static double GetVal(string valStr, int valNum)
        {
            string resultString = "";
            int cnt = 0;
            int i = 0;

            while (cnt < valNum)
            {
                if (valStr[i] == '(') cnt++;
                i++;
                if (cnt == valNum)
                {
                    while (valStr[i] != ')')
                    {
                        resultString += valStr[i];
                        i++;

                        if (i >= valStr.Length)
                        {
                            throw new Exception("Помилка пошуку значення, не знайдено закриваючу дужку!");
                        }

                        if (valStr[i] == ')')
                        {
                            // "-.-" marks a value the meter did not record, and it is stored as
                            // zero.
                            if (resultString.Contains("-.-"))
                            {
                                return 0;
                            }
                            return double.Parse(resultString);
                        }
                    }
                }
                if (i >= valStr.Length)
                {
                    throw new Exception("Помилка пошуку значення, не знайдено параметр з потрібним номером!");
                }
            }

            // Reached for an empty group "()", because the inner loop does not run and the outer
            // loop then ends.
            throw new Exception("Помилка пошуку значення, не знайдено параметр з потрібним номером!");
        }

        /// <summary>
        /// Reads the load profile in windows of stepHours, from the last stored point up to
        /// StopPeriodDate or now. Each window signs on, reads the meter clock, requests R5
        /// P.01(start;end), closes the session and walks the records. Header lines ("P.01(") carry
        /// a timestamp, a status, the interval and pairs of channel name and unit. Each following
        /// line holds one record, with one value per channel. Channels with positive tariff numbers
        /// give type 29 rows, negative ones give type 30 rows plus type 8 rows at the first slot of
        /// the day, and tariff 0 channels give quality rows.
        /// </summary>
        private void GetProfileData()
        {
            bool GetGr = false;
            bool GetGrP = false;
            try
            {
                DateTime dt;
                {//Грузим с базы(по умолчанию)
                    // A manual period set by the caller takes priority. Otherwise the read starts
                    // from the last profile point stored for this device and port.
                    if(!CheckManualProfilePeriod(out dt))
                    {
                        dt = GetLastPointProfilSmart(IdDevice, PortID);
                    }
                }
                // On a day for which Functions.SummerToWinter returns true, the start is moved
                // back to midnight, so that day is requested from its start.
                if (Functions.SummerToWinter(dt))
                {
                    dt = dt.Date;
                }

                do
                {
                    // True when DateToMeterDate changes dt. Such windows use 24-hour steps, skip
                    // the halving retry and write no daily type 8 rows.
                    bool goToDST = DateToMeterDate(dt) != dt;
                    if (goToDST)
                    {
                        stepHours = 24.0;
                    }

                    DateTime lastBaseDate = DateTime.MinValue;
                    DateTime dt5 = DateTime.MinValue;
                    // Both ends of the range are in meter time. For example, with stepHours 6 the
                    // end is the start plus 360 minutes.
                    string dtStart = DateTimeToHexStr(DateToMeterDate(dt), true);
                    string dtEnd = DateTimeToHexStr(DateToMeterDate(dt).AddMinutes(stepHours * 60), true);
                    // Without useDST, a SummerToWinter day gets one extra hour added to the end of
                    // its range.
                    if (!useDST && Functions.SummerToWinter(dt))
                    {
                        DateTime mdt = DateToMeterDate(dt);
                        mdt = mdt.AddMinutes(stepHours * 60);
                        dtEnd = DateTimeToHexStr(mdt.AddHours(1), true);
                    }

                    int a = 1;
                    // This local array hides the cached field, so profile replies never replace
                    // the readout that LoadArchiveData and LoadEnergyParam share.
                    char[] Buf050 = null;
                    int bufLen = 0;

                    // The session is opened again for every window. A sign-on that returns without
                    // success ends the whole read and leaves stepNum unchanged.
                    HandShakeRemoute();
                    if (!handshake) return;

                    WWErrors.ToConsole(Capt + ": Запит даних з " + dt.ToString(MainVar.cDTime) + " по " +
                       dt.AddMinutes(stepHours * 60).ToString(MainVar.cDTime));

                    // The meter clock is read before the request, so that a partial interval still
                    // in progress can be recognised and left out below.
                    DateTime meterTime = GetTimeSmart();
                    bool res;
                    try
                    {
                        // needRepeat is false, so a check mismatch throws at once into the catch
                        // below with isCRCError set, instead of resending the same large request.
                        res = SendCommand("R5", "P.01(" + dtStart + ";" + dtEnd + ")", ref Buf050, ref bufLen, false);
                    }
                    catch //23.12.2015 - імовірно в ранньому часі помилка CRC, тому скорочуємо робочий інтервал
                    {
                        // Only a check failure, with stepHours at least 1, outside a time-shift
                        // window and not on a K52 meter, halves the window, for example from 24 to
                        // 12 hours. The shorter request then runs with one resend allowed. The
                        // loop also advances by the halved step, and the field keeps that value
                        // for later windows.
                        if (isCRCError && stepHours >= 1 && goToDST == false && !isK52)
                        {
                            stepHours = stepHours / 2.0;
                            dtEnd = DateTimeToHexStr(DateToMeterDate(dt).AddMinutes(stepHours * 60), true);
                            Buf050 = null;
                            bufLen = 0;
                            res = SendCommand("R5", "P.01(" + dtStart + ";" + dtEnd + ")", ref Buf050, ref bufLen);
                        }
                        else throw;
                    }

                    if (res)
                    {
                        // Parsing works only on the received buffer, so the session is closed
                        // before parsing starts.
                        SendCloseSession();

                        int Profile = 0;
                        bool firstQ = false;
                        // profileInterval starts at meterInterval and is replaced by the interval
                        // field of each header. It must equal meterInterval.
                        int profileInterval = meterInterval;
                        int maxChannel = 0;
                        // tarNums, tarNames and tarUnitCodes are parallel lists by channel
                        // position, filled from each header.
                        List<int> tarNums = new List<int>();
                        ArrayList tarNames = new ArrayList();
                        ArrayList tarUnitCodes = new ArrayList();
                        bool intervalAccepted = false;

                        // timePerHour divides each value of a positive channel, and kPower
                        // multiplies it. kPower is not set back to 1 when the next header arrives.
                        int timePerHour = 1;
                        int kPower = 1;
                        int countRecord;
                        double[] tmpQed = null;
                        // minPrevDate is the slot of the values buffered in tmpQed, and MinValue
                        // means nothing is buffered. dstStep is the summer-time flag stored with
                        // those buffered values.
                        DateTime minPrevDate = DateTime.MinValue;
                        // tDst is the summer-time column for rows written from the current record.
                        // It turns 1 when timestamps go backwards on a SummerToWinter day.
                        int dstStep = 0;
                        int tDst = 0;
                        // Decided by the scan below. It chooses whether hour 3 or hour 4 is
                        // treated as the end of the hour that is repeated.
                        bool repeatedHour = false;
                        // nRecords counts CR LF breaks plus one, so GetLineByNum returns ""
                        // exactly at record nRecords. The end tests below use that.
                        int nRecords = GetLineCount(Buf050, bufLen);
                        int RecordLen = 0;

                        if (useDump)
                        {
                            WWErrors.ToConsole(Capt + ": Отримано рядків - " + nRecords);
                        }

                        // On a SummerToWinter day with useDST set, the whole reply is scanned
                        // first. Header lines give a timestamp and each data line adds one
                        // interval. A header that falls earlier than the expected time at hour 2
                        // sets repeatedHour.
                        if (MainVar.SummerToWinter(dt) && useDST)
                        {
                            int testRecord = 1;
                            DateTime minDate = DateTime.MinValue;
                            while (true)
                            {
                                string tstr = GetLineByNum(Buf050, bufLen, testRecord);

                                if (tstr == "") break;

                                testRecord++;

                                // testRecord was already incremented, so 2 here means the first
                                // line was an error answer.
                                if (testRecord == 2 && tstr.StartsWith("P.01(ERROR)")) break;

                                if (tstr.StartsWith("P.01("))
                                {
                                    // Offset 5 skips "P.01(", so the flag char is the first char
                                    // inside the group.
                                    DateTime testDT = BufToDateTime(tstr, 5);

                                    // A header earlier than the running time at hour 2 shows that
                                    // the meter repeated the 2 o'clock hour.
                                    if (testDT < minDate && testDT.Hour == 2)
                                        repeatedHour = true;
                                    minDate = testDT;
                                }
                                else
                                {
                                    // A data line moves the expected time forward by one interval.
                                    minDate = minDate.AddMinutes(profileInterval);
                                }
                            }
                        }

                        // a is the 1-based record index. tstr2, two records ahead, tells whether
                        // more records follow the first record after a header whose time is not on
                        // an interval boundary.
                        while (true)
                        {
                            string tstr = GetLineByNum(Buf050, bufLen, a);
                            // tstr2 is used only when a header's time is not aligned, to decide
                            // whether that partial record is buffered.
                            string tstr2 = GetLineByNum(Buf050, bufLen, a + 2);

                            // An empty record at or just before the end of the reply ends the
                            // window. An empty record earlier means the reply was cut short, and
                            // that throws.
                            if (tstr == "")//no data
                            {
                                if (a == 1)
                                {
                                    WWErrors.ToConsole(Capt + ": Відсутні дані за " + dt.ToString(MainVar.cDT));
                                }
                                // a + 1 >= nRecords accepts both the trailing piece after the last
                                // CR LF and the record just before it.
                                if (a + 1 >= nRecords) break;
                                throw new Exception("Помилка, дані отримано не в повному обсязі! Рядок " + a);
                            }

                            a++;
                            // The error answer as the first record means the meter holds no data
                            // for this window. That is logged, and the window ends without rows.
                            if (a == 2 && tstr.StartsWith("P.01(ERROR)"))
                            {
                                WWErrors.ToConsole(Capt + ": Відсутні дані за " + dt.ToString(MainVar.cDT));
                                break;
                            }

                            // A header resets the channel lists and the per-header settings before
                            // its fields are read.
                            if (tstr.Contains("P.01("))
                            {
                                tstr = tstr.Substring(tstr.IndexOf("P.01("));
                                tarNums.Clear();
                                tarNames.Clear();
                                tarUnitCodes.Clear();
                                maxChannel = 0;
                                timePerHour = 1;
                                int accCodes = 0;

                                // The second group is the header status in hex. A header whose
                                // status is 30BE hex is skipped. Profile keeps that value, 12478
                                // in decimal, so the records that follow fail the test at the
                                // record step and write nothing until the next header.
                                Profile = BufHEXToInt(tstr, 2);
                                // The lists were already cleared above, so the skipped block has
                                // no channels either.
                                if (Profile == 0x30BE) continue;

                                // Bit 2 of the status sets firstQ. While it is set, zero values of
                                // negative channels are skipped until the first nonzero one.
                                firstQ = (Profile & 4) > 0;

                                {

                                    // After the status bits are read, Profile is replaced by the
                                    // speed code written into each row: 202 for isZMR headers with
                                    // bit 0x40 set, and 100 otherwise.
                                    if (isZMR)
                                    {
                                        if ((Profile & 0x40) > 0)
                                        {
                                            Profile = 202;
                                        }
                                        else
                                        {
                                            Profile = 100;
                                        }
                                    }
                                    else
                                    {
                                        Profile = 100;
                                    }
                                }

                                // The third group is the interval in minutes, and a missing or
                                // zero value is taken as 30.
                                profileInterval = BufToInt(tstr, 3);
                                if (profileInterval <= 0) profileInterval = 30;

                                // An interval that differs from the configured meterInterval stops
                                // the whole read, because slot numbers would not match.
                                if (profileInterval != meterInterval)
                                {
                                    WWErrors.ToConsole(string.Format(Properties.CommonResource.cWrongInterval2, profileInterval, meterInterval), this);
                                    throw new Exception("Помилка параметрів лічильника!");
                                }

                                // For example, with 15-minute records this gives 4, so a value of
                                // 8 is stored as 2. Channels named q.29 are recognised only when
                                // timePerHour stays 1.
                                if (tstr.IndexOf(".5.0)") > 0 || tstr.IndexOf("Last") > 0)
                                {
                                    timePerHour = 60 / profileInterval;
                                }

                                // MW or MWh units in a header set the multiplier to 1000 for
                                // positive channels, and it stays 1000 for the rest of this
                                // window.
                                if (tstr.IndexOf("(MW)") > 0 || tstr.IndexOf("(MWh)") > 0)
                                {
                                    kPower = 1000;
                                }

                                //Ищем конец заголовка шаблона
                                int lastChannelStri = 5;//number of last obtained channel in record (from start of pattern or last P.01 in record)
                                // Channel groups begin at the fifth parenthesised group and come
                                // in name and unit pairs. The scan ends at the first empty group.
                                while (true)
                                {
                                    string chName = GetChannelName(tstr, lastChannelStri);

                                    if (chName == "")//No more channels in template
                                    {
                                        break;
                                    }

                                    lastChannelStri++;
                                    maxChannel++;

                                    #region Define Tariff Num by OBIS Code ti
                                    // ti encodes the channel type. "Last" channels are numbered 1,
                                    // 2 and so on in header order. A q.5.0 channel, or a q.29
                                    // channel when timePerHour is 1, gives +q. A q.8.0 channel
                                    // gives -q. Any other name gives 0. For example, "1-1:2.8.0"
                                    // gives -2 and "3.5.0" gives 3.
                                    int ti = 0;
                                    // accCodes counts "Last" channels within this header only,
                                    // because it is reset for each header.
                                    if (chName == "Last")
                                    {
                                        accCodes++;
                                        ti = accCodes;
                                    }
                                    else
                                    {
                                        // Only q from 1 to 8 is tried, so a channel name with
                                        // another leading number is left at 0.
                                        for (int q = 1; q <= 8; q++)
                                        {
                                            bool found = chName.StartsWith(q + ".5.0") || chName.StartsWith("1-1:" + q + ".5.0");
                                            // The q.29 name is checked only when the header did
                                            // not set timePerHour above 1.
                                            if (!found && timePerHour == 1)
                                            {
                                                found = chName.StartsWith(q + ".29") || chName.StartsWith("1-1:" + q + ".29");
                                            }
                                            if (found)
                                            {
                                                ti = q;
                                                break;
                                            }

                                            // A q.8.0 match gives a negative number, which marks
                                            // the channel as an energy register stored as a type
                                            // 30 row.
                                            found = chName.StartsWith(q + ".8.0") || chName.StartsWith("1-1:" + q + ".8.0");
                                            if (found)
                                            {
                                                ti = -q;
                                                break;
                                            }
                                        }
                                    }
                                    #endregion

                                    tarNums.Add(ti);
                                    tarNames.Add(chName);

                                    // The unit group follows the name. When it is missing the scan
                                    // stops, and tarUnitCodes ends one entry shorter than
                                    // tarNames.
                                    chName = GetChannelName(tstr, lastChannelStri); //get unit code

                                    if (chName == "") break;
                                    tarUnitCodes.Add(chName);
                                    lastChannelStri++;
                                }

                                // A header with no known channels is skipped by moving on to the
                                // next "P.01(" record. The post-increment leaves a one past it,
                                // and a-- makes the main loop read that header again.
                                if (tarNums.All(num => num == 0))
                                {
                                    //ищем следующий блок PO1 или кусок с другим ID
                                    do
                                    {
                                        tstr = GetLineByNum(Buf050, bufLen, a++);
                                    }
                                    while (tstr != "" && !tstr.Contains("P.01("));

                                    if (tstr == "") break;
                                    // Without this step back, the next header would be read as a
                                    // data record.
                                    a--;
                                    continue;
                                }

                                // The header timestamp belongs to the first record of the block,
                                // and lastBaseDate follows that record in meter time.
                                lastBaseDate = BufToDateTime(tstr, 5);//dt2 из базового блока!
                                DateTime validBilingDate = MeterDateToDate(lastBaseDate);

                                // A header dated after today means the meter clock or the data is
                                // wrong, and that stops the read.
                                if (validBilingDate.Date > DateTime.Today)
                                {
                                    SendCloseSession();
                                    throw new Exception("Отримані дані з помилковою датою: " + validBilingDate);
                                }

                                // On a SummerToWinter day a header earlier than the previous one
                                // sets tDst for the records that follow.
                                if (Functions.SummerToWinter(validBilingDate) && validBilingDate < dt5)
                                {
                                    tDst = 1;
                                }

                                dt5 = validBilingDate;

                                // When a header time is not on an interval boundary, it is rounded
                                // up one second at a time. For example, with a 30-minute interval
                                // 10:17:20 becomes 10:30:00. If 10:30 is no more than 10 seconds
                                // past the meter clock, the interval is still running and the
                                // window ends. Otherwise dt5 moves back to 10:00, the start of
                                // that slot.
                                if (dt5.Minute % profileInterval > 0 || dt5.Second > 0)
                                {
                                    // The partial record is buffered only when at least one more
                                    // record follows it, so that the next record can absorb it.
                                    if (tstr2 != "")
                                    {
                                        intervalAccepted = true;
                                    }

                                    WWErrors.ToConsole("Коригування часу інтервалу: " + dt5, this);
                                    TimeSpan ts1 = new TimeSpan(dt5.Ticks);
                                    TimeSpan ts2 = new TimeSpan(0, 0, 1);

                                    // IEEERemainder on the total minutes since 0001-01-01 finds a
                                    // multiple of the interval. Whole days hold an exact number of
                                    // 15, 30 or 60 minute intervals, so this matches boundaries
                                    // within the day.
                                    double minutes = ts1.TotalMinutes;
                                    while (Math.IEEERemainder(minutes, profileInterval) != 0)
                                    {
                                        ts1 = ts1.Add(ts2);
                                        minutes = ts1.TotalMinutes;
                                    }

                                    dt5 = new DateTime(ts1.Ticks);
                                    WWErrors.ToConsole("Після коригування : " + dt5, this);
                                    // A slot that would end at or after the meter's current time
                                    // has not finished, so it is left out.
                                    if (dt5.AddSeconds(10) > meterTime)
                                    {
                                        WWErrors.ToConsole("Час після коригування більший часу на лічильнику, пропуск інтервалу!", this);
                                        break;
                                    }
                                    // dt5 and lastBaseDate now mark the start of the slot that the
                                    // first record closes.
                                    dt5 = dt5.AddMinutes(-profileInterval);
                                    lastBaseDate = lastBaseDate.AddMinutes(-profileInterval);
                                }
                                else
                                {
                                    // For an aligned header, dt5 likewise becomes the start of the
                                    // slot that the header's record ends. For example, 10:00
                                    // becomes 09:30.
                                    intervalAccepted = false;
                                    dt5 = dt5.AddMinutes(-profileInterval);
                                    lastBaseDate = lastBaseDate.AddMinutes(-profileInterval);
                                }

                                // After a header, the current record is the first data line of its
                                // block.
                                tstr = GetLineByNum(Buf050, bufLen, a); //Получить строку базового блока, если она есть
                                if (tstr == "") //базовый блок закончился в ожидании следующего шаблона
                                {
                                    if (a + 1 >= nRecords) break;
                                    throw new Exception("Дані за добу отримано не в повному обсязі! Рядок " + a);
                                }
                                a++;
                            }
                            else
                            {
                                // A plain data line is never partial, so values buffered from an
                                // earlier partial record are added to it.
                                intervalAccepted = false;
                            }

                            // Profile keeps 12478 only after a skipped 30BE header, and the
                            // records under such a header are not written.
                            if (Profile != 12478)
                            {
                                // Every record in the reply must have the length of the first
                                // record. A different length means the reply was damaged, and that
                                // throws.
                                if (RecordLen == 0)
                                {
                                    RecordLen = tstr.Length;
                                }
                                else if (RecordLen != tstr.Length)
                                {
                                     throw new Exception("Дані за добу отримано не в повному обсязі!");
                                }

                                // A fresh batch is built for each record, with room for three rows
                                // per channel, and ExecSqls runs it at the end of the record.
                                queryResult = new string[maxChannel * 3];
                                countRecord = 0;

                                // tmpQed holds a buffered partial value per channel, with -1
                                // meaning empty. It is created once per request and grown when a
                                // block has more channels, so a buffered value can cross into the
                                // next block.
                                if (tmpQed == null)
                                    tmpQed = Enumerable.Repeat(-1d, maxChannel).ToArray();
                                else if (tmpQed.Length < maxChannel)
                                    tmpQed = tmpQed.Concat(Enumerable.Repeat(-1d, maxChannel - tmpQed.Length)).ToArray();

                                for (int i = 1; i <= maxChannel; i++)
                                {
                                    // A tariff number of 0 marks a channel that can only become a
                                    // quality row, which is written when readQualityParams is set.
                                    if (tarNums[i - 1].ToString() == "0")
                                    {
                                        if (readQualityParams)
                                        {
                                            // The channel name is the key. Names that are not in
                                            // QualityObisCodes give null and write nothing.
                                            object qualityTypeCode = QualityObisCodes[tarNames[i - 1]];
                                            if (qualityTypeCode != null)
                                            {
                                                double koef = 1;
                                                double value = GetVal(tstr, i);
                                                // Quality rows are stamped with the end of the slot,
                                                // one interval after dt5.
                                                DateTime status_start = dt5.AddMinutes(profileInterval);
                                                object unit = tarUnitCodes[i - 1];

                                                // The unit read from the header selects the
                                                // multiplier from QualityUnits. Codes or units not
                                                // listed there keep 1.
                                                if (QualityUnits.ContainsKey(qualityTypeCode)
                                                    && QualityUnits[qualityTypeCode].ContainsKey(unit))
                                                {
                                                    koef = (double)QualityUnits[qualityTypeCode][unit];
                                                }

                                                queryResult[countRecord++] = MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + "," +
               "'" + status_start.ToString(MainVar.cDTime) + "'," +
               qualityTypeCode +
               "," + (value * koef).ToString());
                                            }
                                        }

                                        continue;
                                    }

                                    // Positive channels are stored as type 29 rows stamped with
                                    // the start of the slot dt5, when readGr is set.
                                    if (int.Parse(tarNums[i - 1].ToString()) > 0 && readGr)
                                    {
                                        DateTime dt7789 = dt5;

                                        // On a WinterToSummer day, slot starts of 3:00 and 3:30
                                        // are moved to 2:00 and 2:30.
                                        if (Functions.WinterToSummer(dt7789))
                                        {
                                            if (dt7789.Hour == 3 && dt7789.Minute == 0)
                                            {
                                                dt7789 = dt7789.Date.AddHours(2);
                                            }
                                            if (dt7789.Hour == 3 && dt7789.Minute == 30)
                                            {
                                                dt7789 = dt7789.Date.AddHours(2);
                                                dt7789 = dt7789.AddMinutes(30);
                                            }
                                        }

                                        // Buffered partial values are written as their own rows
                                        // (speed code 201) once a record with a different slot
                                        // arrives. After writing, their buffer entries are set
                                        // back to -1.
                                        if (minPrevDate != DateTime.MinValue && minPrevDate != dt7789)
                                        {
                                            // J1 is the 1-based slot number of the buffered slot
                                            // within its day, for example 10:00 with 30 minutes
                                            // gives 21.
                                            int J1 = (minPrevDate.Hour * 60 + minPrevDate.Minute) / profileInterval + 1;
                                            for (int i2 = 1; i2 <= maxChannel; i2++)
                                            {
                                                if (int.Parse(tarNums[i2 - 1].ToString()) <= 0) continue;
                                                if (tmpQed[i2 - 1] == -1) continue;

                                                queryResult[countRecord++] = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + minPrevDate.ToString(MainVar.cDTime) + "', " +
                                                                       tmpQed[i2 - 1] + ", 1, 1, " + tarNums[i2 - 1] + ", 29, " + dstStep + ", 255, " + 201 +
                                                                       " , " + J1);

                                                tmpQed[i2 - 1] = -1;
                                            }
                                        }

                                        // For example, a reading of 8 with timePerHour 4 and
                                        // kPower 1000 gives 2000.
                                        double value2 = GetVal(tstr, i) / timePerHour * kPower;
                                        // A value buffered for the same slot is added, which joins
                                        // a partial record with the record that completes it.
                                        if (tmpQed[i - 1] != -1) value2 += tmpQed[i - 1];

                                        // A partial record only fills the buffer and records its
                                        // slot and summer-time flag, and writes no row for this
                                        // channel.
                                        if (intervalAccepted)
                                        {
                                            tmpQed[i - 1] = value2;
                                            minPrevDate = dt7789;
                                            dstStep = tDst;

                                            continue;
                                        }

                                        // J is the 1-based slot number within the day. For
                                        // example, 10:30 with 30-minute slots gives 630 / 30 + 1 =
                                        // 22.
                                        int J = (dt7789.Hour * 60 + dt7789.Minute) / profileInterval + 1;

                                        // Slots before the start of the window are parsed but not
                                        // written.
                                        if (dt <= dt7789)
                                        {
                                            queryResult[countRecord++] = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + dt7789.ToString(MainVar.cDTime) + "', " + value2 +
                                                ", 1, 1, " + tarNums[i - 1].ToString() + ", 29, " + tDst + ", 255, " + Profile + " , " + J);

                                            GetGr = true;
                                        }

                                        // Once the value is written, the buffer entry and
                                        // minPrevDate are cleared, so nothing is flushed twice.
                                        tmpQed[i - 1] = -1;
                                        minPrevDate = DateTime.MinValue;
                                        dstStep = tDst;
                                    }

                                    if (int.Parse(tarNums[i - 1].ToString()) < 0 && readGrP)
                                    {
                                        // Negative channels under an isZMR header with profile
                                        // code 202 are not written.
                                        if (isZMR && Profile == 202) continue;

                                        // Negative channels are stamped with the end of the slot,
                                        // one interval after dt5.
                                        DateTime dt7789 = dt5.AddMinutes(profileInterval);
                                        int tDst2 = tDst;

                                        // On a WinterToSummer day a slot end of 3:00 moves to
                                        // 4:00, and 3:30 moves to 2:30.
                                        if (Functions.WinterToSummer(dt7789))
                                        {
                                            if (dt7789.Hour == 3 && dt7789.Minute == 0)
                                            {
                                                dt7789 = dt7789.Date.AddHours(4);
                                            }
                                            if (dt7789.Hour == 3 && dt7789.Minute == 30)
                                            {
                                                dt7789 = dt7789.Date.AddHours(2);
                                                dt7789 = dt7789.AddMinutes(30);
                                            }
                                        }

                                        // On a SummerToWinter day the end of the repeated hour is
                                        // 4:00, or 3:00 when repeatedHour is set. The first time
                                        // that end is reached (tDst 0) the row moves back one hour
                                        // and is flagged 1. The second time (tDst 1) it stays
                                        // where it is and is flagged 0.
                                        if (Functions.SummerToWinter(dt7789))
                                        {
                                            // The scan before the main loop decides which of the
                                            // two branches runs for the whole window.
                                            if (!repeatedHour)
                                            {
                                                if (dt7789.Hour == 4 && dt7789.Minute == 0 && tDst == 0)
                                                {
                                                    dt7789 = dt7789.AddHours(-1);
                                                    tDst2 = 1;
                                                }
                                                if (dt7789.Hour == 4 && dt7789.Minute == 0 && tDst == 1)
                                                {
                                                    tDst2 = 0;
                                                }
                                            }
                                            else
                                            {
                                                // With repeatedHour, the same switch happens at 3:00
                                                // and moves the row back to 2:00.
                                                if (dt7789.Hour == 3 && dt7789.Minute == 0 && tDst == 0)
                                                {
                                                    dt7789 = dt7789.AddHours(-1);
                                                    tDst2 = 1;
                                                }
                                                if (dt7789.Hour == 3 && dt7789.Minute == 0 && tDst == 1)
                                                {
                                                    tDst2 = 0;
                                                }
                                            }
                                        }

                                        // Slots that end after StopPeriodDate, or after now when
                                        // no stop date is set, are skipped.
                                        if (dt7789 > (StopPeriodDate != null ? StopPeriodDate.Value : DateTime.Now))//На лічильнику час більший за поточний
                                        {
                                            continue;
                                        } 

                                        int J = (dt7789.Hour * 60 + dt7789.Minute) / profileInterval + 1;
                                        // Registers 1 to 4 keep their number, and 5 to 8 become -1
                                        // to -4. For example, q=5 gives -1, which fails code2 > 0,
                                        // so for such channels only the daily type 8 row at J == 1
                                        // is written.
                                        int code2 = -int.Parse(tarNums[i - 1].ToString());
                                        if (code2 > 4)
                                        {
                                            code2 = 4 - code2;
                                        }
                                        double val2 = GetVal(tstr, i);
                                        // While firstQ is set, zero values are skipped. The first
                                        // nonzero value clears it, and later zeros are then
                                        // stored.
                                        if (!firstQ || val2 != 0)
                                        {
                                            if (firstQ && val2 != 0) firstQ = false;
                                            {
                                                // MWh and Mvarh units are multiplied by 1000,
                                                // applied to the negative channel values only.
                                                if ((string)tarUnitCodes[i - 1] == "MWh" || (string)tarUnitCodes[i - 1] == "Mvarh")
                                                {
                                                    val2 *= 1000;
                                                }
                                            }

                                            if (dt <= dt7789)
                                            {
                                                if (code2 > 0)
                                                {
                                                    queryResult[countRecord++] = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + dt7789.ToString(MainVar.cDTime) + "', " + val2 +
                                                ", 1, 1, " + code2 + ", 30, " + tDst2 + ", 255, " + Profile + " , " + J);
                                                    GetGrP = true;
                                                }

                                                // The first slot of each day also writes a type 8
                                                // row with the same value, except in windows where
                                                // DateToMeterDate shifts the time.
                                                if (J == 1 && !goToDST)
                                                {
                                                    queryResult[countRecord++] = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + dt7789.ToString(MainVar.cDTime) + "'," + val2 +
                                                           ", 1, 1, " + code2 + ", 8, 0, 255, 100, 0");
                                                }
                                            }
                                        }
                                    }
                                }

                                // Unless the record was buffered as partial, dt5 moves on by one
                                // interval. lastBaseDate is rounded up to a boundary and converted
                                // back from meter time. A result earlier than the previous slot
                                // sets tDst, which clears again from 4:00, or from 3:00 with
                                // repeatedHour.
                                if (!intervalAccepted)
                                {
                                    DateTime dt789 = dt5;
                                    // lastBaseDate stays in meter time, so each step is taken in
                                    // the meter's time and only dt5 is converted.
                                    lastBaseDate = lastBaseDate.AddMinutes(profileInterval);
                                    dt5 = lastBaseDate;

                                    if (dt5.Minute % profileInterval > 0 || dt5.Second > 0)
                                    {
                                        TimeSpan ts1 = new TimeSpan(dt5.Ticks);
                                        TimeSpan ts2 = new TimeSpan(0, 0, 1);

                                        double minutes = ts1.TotalMinutes;
                                        while (Math.IEEERemainder(minutes, profileInterval) != 0)
                                        {
                                            ts1 = ts1.Add(ts2);
                                            minutes = ts1.TotalMinutes;
                                        }

                                        dt5 = new DateTime(ts1.Ticks);
                                    }

                                    dt5 = MeterDateToDate(dt5);

                                    // The next slot falling earlier than the current one means the
                                    // meter clock went back an hour.
                                    if (dt5 < dt789)
                                    {
                                        tDst = 1;
                                    }

                                    // The summer-time flag of the repeated hour holds only until
                                    // the hour that ends that repeat.
                                    if (tDst == 1)
                                    {
                                        if (dt5.Hour >= 4 || (repeatedHour && dt5.Hour >= 3))
                                        {
                                            tDst = 0;
                                        }
                                    }
                                }

                                // Rows are written record by record, so a failure later in the
                                // reply still leaves earlier records stored.
                                ExecSqls();
                            }
                        }
                    }
                    else
                    {
                        SendCloseSession();
                        throw new Exception(Properties.CommonResource.cReadComercialError);
                    }

                    // GetGr and GetGrP are declared outside the window loop, so these flags become
                    // true as soon as any window has written a row.
                    GetGrOK = GetGr;
                    GetGrPOK = GetGrP;
                    // The window advances by the current stepHours, which may have been halved
                    // above.
                    dt = dt.AddMinutes(stepHours * 60);
                }
                while (dt <= (StopPeriodDate != null ? StopPeriodDate.Value : DateTime.Now));
                // stepNum is incremented only after every window has finished without an
                // exception.
                stepNum++;
            }
            catch (Exception ex)
            {
                // Any failure closes the session and is rethrown with the load profile message.
                SendCloseSession();
                string err = Capt + ": Помилка читання профілю навантаження!";
                throw WWErrors.CatchException(ex, true, true, err);
            }
        }

        /// <summary>
        /// Reads one day per request from a K52 meter with R2 9040, using the day key as both start
        /// and end. Records are fixed-width hex: an eight-digit Unix timestamp, two chars, and
        /// three eight-digit values in thousandths, stored as registers 1, 3 and 4. Each day's rows
        /// are written as one batch, and GetGrPOK is set.
        /// </summary>
        private void GetProfileDataK52()
        {
            stepHours = 24.0; // Белорусские счетчики читаем по одной выборке за сутки
            try
            {
                DateTime dt;
                
                // As in GetProfileData, a manual period takes priority over the last stored
                // profile point.
                if(!CheckManualProfilePeriod(out dt))
                {
                    dt = GetLastPointProfilSmart(IdDevice, PortID);
                }

                do
                {
                    // Each request covers the whole calendar day of dt in meter time, whatever the
                    // time part of dt.
                    string dtStart = DateTimeToHexStrK52(DateToMeterDate(dt.Date));
                    char[] Buf050 = null;
                    int bufLen = 0;

                    HandShakeRemoute();
                    if (!handshake) return;

                    WWErrors.ToConsole(Capt + ": Запит даних з " + dt.Date.ToString(MainVar.cDTime) + " по " +
                        dt.AddMinutes(stepHours * 60).ToString(MainVar.cDTime));

                    DateTime dt5 = GetTimeSmart();

                    // needRepeat is false, so a check mismatch under strongCRC throws instead of
                    // resending.
                    if (SendCommand("R2", "9040(" + dtStart + dtStart + ")", ref Buf050, ref bufLen, false))
                    {
                        // The reply is complete in Buf050, so the session is closed before
                        // parsing.
                        SendCloseSession();

                        List<string> queryStr = new List<string>();
                        // Offset 6 skips the reply header before the first record. Each record
                        // takes 8 + 2 + 3 * 8 = 34 chars.
                        int pos = 6;
                        int dst = 0;
                        int speed = 100; // природный индекс
                        DateTime prevTime = DateTime.MinValue;
                        // The loop runs only while more than one full record length is left after
                        // pos.
                        while (pos < bufLen - (8 + 2 + 3 * 8))
                        {
                            DateTime dtRec = BufToDateTimeK52(Buf050, pos);
                            // J is the 1-based slot number within the day, using the configured
                            // meterInterval.
                            int J = (dtRec.Hour * 60 + dtRec.Minute) / meterInterval + 1;
                            // A timestamp earlier than the previous one on a SummerToWinter day
                            // sets the summer-time flag, and the flag clears from 4:00.
                            if (prevTime > dtRec && MainVar.SummerToWinter(dtRec))
                            {
                                dst = 1;
                            }
                            if (dtRec.Hour >= 4)
                            {
                                dst = 0;
                            }
                            for (int i = 0; i < 3; i++)
                            {
                                // The three values of each record map to registers 1, 3 and 4, in
                                // that order.
                                int ti = new[] { 1, 3, 4 }[i];
                                // For example, hex "000003E8" is 1000, which is stored as 1.0.
                                double value2 = BufToIntK52(Buf050, pos + 8 + (2 + i * 8));
                                value2 = value2 / 1000;

                                // Records before the requested start time are parsed but not
                                // written.
                                if (dt <= dtRec)
                                {
                                    queryStr.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + dtRec.ToString(MainVar.cDTime) + "', " + value2 +
                                                    ", 1, 1, " + ti + ", 30, " + dst + ", 255, " + speed + " , " + J));

                                    // The first slot of the day also writes a type 8 row with the
                                    // same value.
                                    if (J == 1)
                                    {
                                        queryStr.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + dtRec.ToString(MainVar.cDTime) + "'," + value2 +
                                                        ", 1, 1, " + ti + ", 8, 0, 255, 100, 0"));
                                    }
                                }

                            }
                            // pos moves forward by one record length, 34 chars.
                            pos += 8 + 2 + (3 * 8);
                            prevTime = dtRec;
                        }
                        // The day's rows replace queryResult and are written together.
                        this.queryResult = queryStr.ToArray();
                        ExecSqls();
                        // Set after every accepted reply, even when no record passed the date
                        // filter.
                        GetGrPOK = true;
                    }
                    else
                    {
                        SendCloseSession();
                        throw new Exception(Properties.CommonResource.cReadComercialError);
                    }

                    // dt keeps its time part, and only its date is used when building the next
                    // key.
                    dt = dt.AddMinutes(stepHours * 60);
                }
                while (dt <= (StopPeriodDate != null ? StopPeriodDate.Value : DateTime.Now));
                stepNum++;
            }
            catch (Exception ex)
            {
                SendCloseSession();
                string err = Capt+ ": Помилка читання профілю навантаждення!";
                throw WWErrors.CatchException(ex, true, true, err);
            }
        }

        /// <summary>
        /// Reads the event log from the last stored event to the end of today with R5
        /// P.98(start;end). In each line the timestamp follows "P.98(". The fourth group gives a
        /// value count valNum, and the event code is the group at position valCount - valNum + 1.
        /// For example, with 6 groups and valNum 2 the code is read from group 5.
        /// </summary>
        private void GetLogEventData()
        {
            try
            {
                // The start of the range is the time of the last event already stored for this
                // device and port.
                DateTime dt = MeterDevice.GetLastDataJurnal(IdDevice, PortID);
                DateTime DTime;
                int count = 0;

                // The batch holds at most 1000 rows, and every line that passes the filter adds
                // one.
                queryResult = new string[1000];
                int a = 1;
                // The end of the range is midnight at the start of tomorrow, so all of today is
                // included.
                string dtStart = DateTimeToHexStr(dt, true);
                string dtEnd = DateTimeToHexStr(DateTime.Today.AddDays(1), true);
                char[] Buf = null;
                int len = 0;
                HandShakeRemoute();
                if (!handshake) return;
                // The default needRepeat applies here, so one resend is allowed on a check
                // mismatch.
                if (SendCommand("R5", "P.98(" + dtStart + ";" + dtEnd + ")", ref Buf, ref len))
                {
                    SendCloseSession();
                    while (true)
                    {
                        string tstr = GetLineByNum(Buf, len, a);
                        // The reply ends at an empty line or at a line that is just "!".
                        if (tstr == "" || tstr == "!") break;

                        DTime = BufToDateTime(tstr, 5);
                        // Stamps that are empty or not after the last stored event are skipped,
                        // which avoids storing an event twice.
                        if (DTime.Year > 2000 && DTime > dt)
                        {
                            // BufToInt returns 0 when a group is missing, so a malformed line
                            // gives code 0.
                            int valNum = BufToInt(tstr, 4);
                            int valCount = BufValCount(tstr);
                            int jcode = BufToInt(tstr, valCount - valNum + 1);
                            // Code 0 is not stored.
                            if (jcode != 0)
                            {
                                queryResult[count++] = MainVar.MakeExecSQL("AddToLog", idFider.ToString() + ", '" + DTime.ToString(MainVar.cDTimeMiSec) + "'," + jcode);
                            }
                        }
                        a++;
                    }
                }
                else
                {
                    SendCloseSession();
                    throw new Exception("Помилка читання журналу подій!");
                }
            }
            catch (Exception ex)
            {
                SendCloseSession();
                string err = Capt + Properties.CommonResource.logLoadLogEventDataError;
                throw WWErrors.CatchException(ex, true, true, err);
            }
            // The rows are written only after the session closed without an exception.
            ExecSqls();
        }

        /// <summary>
        /// Reads the meter's serial number from inside an open session, with the numeric address as
        /// the fallback. Any failure is caught and the fallback is returned.
        /// </summary>
        private ulong GetSerial()
        {
            ulong serial;
            // An address that is not numeric leaves the fallback at 0.
            ulong.TryParse(nCall, out serial);
            try
            {
                string mtc = "R5";
                string cmd = "C.1.0";
                // isZMR meters use R2 D110. The others use R5 C.1.0.
                if (isZMR)
                {
                    mtc = "R2";
                    cmd = "D110";
                }
                // The preallocated 30-char array is reused by ReadData, so a reply stops filling
                // it one char before its end.
                char[] Buf = new char[30];
                int BufLen = 0;
                if (SendCommand(mtc, cmd + "()", ref Buf, ref BufLen))
                {
                    // The value is searched without requiring the name at the start of a line, and
                    // it must parse as an unsigned number.
                    serial = ulong.Parse(GetValByName(Buf, BufLen, cmd, false));
                }
            }
            catch
            {
            }
            return serial;
        }

        /// <summary>
        /// Завантажити із лічильника масиви даних (профіль навантаження)
        /// </summary>
        public override void LoadProfileData()
        {
            // OnlyCurrent turns profile reading off completely.
            if (OnlyCurrent) return;

            WWErrors.ToConsole(Properties.CommonResource.logLoadProfileData, this);

            // The profile reader is chosen by isK52, which HandShake sets from the version field.
            if (isK52)
            {
                GetProfileDataK52();
            }
            else
            {
                GetProfileData();
            }
        }

        public override void LoadAutoreadProfile()
        {
            // OnlyCurrent turns this read off as well.
            if (OnlyCurrent) return;

            WWErrors.ToConsole("Читання графіку показань з лічильника" , this);

            // The profile is read only when no profile read has finished yet on this instance, so
            // calling this after LoadProfileData does not read it again.
            if (stepNum == 0)
            {
                if(isK52) this.GetProfileDataK52();
                else this.GetProfileData();
            }
        }

        /// <summary>
        /// Завантажити із лічильника масиви даних ("електричний аналог", нагромаджене навантаження, показання струму)
        /// </summary>
        public override void LoadArchiveData()
        {
            // Only the log text depends on OnlyCurrent here. The effect on how many days are read
            // comes further down.
            if (OnlyCurrent)
            {
                WWErrors.ToConsole(Properties.CommonResource.logLoadCurrent, this);
            }
            else
            {
                WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveData, this);
            }

            try
            {
                bool GetGrP = false;
                // maxDate is the last billing date stored. downloadDays is the number of whole
                // days since then, which is at most the number of past days to read.
                DateTime maxDate = MeterDevice.GetLastDataBillingV2(IdDevice, PortID);
                int downloadDays = (int)(DateTime.Now - maxDate).TotalDays;

                // A future maxDate gives -1, and the day loop then does not run.
                if (downloadDays < 0)
                    downloadDays = -1;
                // With OnlyCurrent, only the current values (day index 0) are read.
                if(OnlyCurrent)
                {
                    downloadDays = 0;
                }

                DateTime billingTime = DateTime.Now;
                // dtNullTime holds the last day processed. It starts at tomorrow, so that day is
                // never written from the archive.
                DateTime dtNullTime = DateTime.Now.Date.AddDays(1);
                DateTime dt5 = billingTime;
                int count = 0;

                WWErrors.ToConsole(Capt + " " + Properties.CommonResource.logGetReadings);

                // The cached readout is reused when it exists. Otherwise a 050 sign-on fetches it,
                // and a reply without data leaves handshake false and ends the method with the
                // cache still empty.
                if (Buf050 == null)
                {
                    this.HandShakeRemoute050(ref Buf050, ref BufLen050);
                    if (!handshake)
                    {
                        Buf050 = null;
                        return;
                    }
                }

                // The chars are copied into a string so they can be renumbered and searched by
                // name.
                string Buf0502 = "";
                for (int i = 0; i < BufLen050; i++)
                {
                    Buf0502 += Buf050[i];
                }
                // The suffix numbering is the same one that the day loop uses to build its names.
                if (!isZMR)
                {
                    Buf0502 = PrepareBufToAutoread(Buf0502);
                }
                else
                {
                    Buf0502 = PrepareBufToAutoreadZMR(Buf0502);
                }

                // A single "*MWh)" anywhere in the readout scales every register value by 1000.
                int kPower = 1;
                if (Buf0502.IndexOf("*MWh)") > 0)
                {
                    kPower = 1000;
                }

                // The number of past billing sets is the number of occurrences of a register name
                // minus one for the current value. For example, four "\n1.8.0" lines split into
                // five pieces, and 5 - 2 gives 3. Other register names are tried in turn when none
                // is found.
                int ValCount = Buf0502.Split(new string[] { "\n1.8.0", }, StringSplitOptions.None).Length - 2;
                if (ValCount <= 0)
                {
                    ValCount = Buf0502.Split(new string[] { "\n1-1:1.8.0", }, StringSplitOptions.None).Length - 2;
                    if (ValCount <= 0)
                    {
                        ValCount = Buf0502.Split(new string[] { "\n1.8.1", }, StringSplitOptions.None).Length - 2;
                        if (ValCount <= 0)
                        {
                            ValCount = Buf0502.Split(new string[] { "\n1-1:1.8.1", }, StringSplitOptions.None).Length - 2;
                        }
                    }
                }
                
                // No past sets leaves only the current values to read.
                if (ValCount <= 0)
                {
                    ValCount = 0;
                }
                // The days read are capped at the number of sets the meter holds.
                if (downloadDays > ValCount)
                {
                    downloadDays = ValCount;
                }
                // The batch is sized at 80 rows for the current values, or 38 rows for each day
                // plus two.
                if (OnlyCurrent)
                {
                    queryResult = new string[80];
                }
                else
                {
                    queryResult = new string[(downloadDays + 2) * 38];
                }



                // Days are read from the oldest set down to index 0, which holds the current
                // values.
                for (int dayn = downloadDays; dayn >= 0; dayn--)
                {
                    string nn;

                    DateTime dtDay;
                    // The current values get no suffix and are stamped with the time the read
                    // started.
                    if (dayn == 0)
                    {
                        WWErrors.ToConsole(Capt + " " + Properties.CommonResource.logCurrentReadings);
                        nn = "";
                        dtDay = billingTime;
                    }
                    else
                    {
                        // For example, day 3 reads "*1003" on isZMR meters and "*03" on the
                        // others, and day 12 reads "*1012" or "*12".
                        if (isZMR)
                        {
                            nn = (dayn < 10)? ("*100"+dayn) : ("*10" + dayn);
                        }
                        else
                        {
                            nn = (dayn < 10) ? ("*0" + dayn) : ("*" + dayn);
                        }
                        // 0.1.0 with the day suffix holds the billing stamp of that set.
                        string strDt = GetValByNameS(Buf0502, "0.1.0" + nn);
                        // A missing, short or all-zero stamp is replaced by today minus (dayn -
                        // 1), so day 1 is taken as today.
                        if (strDt.Length <= 2 || strDt == "0000000000000")
                        {
                            dtDay = DateTime.Today.AddDays(-(dayn - 1));
                        }
                        else
                        {
                            dtDay = BufToDateTimeAR(strDt, 0);
                        }

                        // Days already stored, or equal to the day processed just before, are
                        // skipped. That stops two sets with the same date from being written
                        // twice.
                        if (maxDate >= dtDay || dtDay.Date == dtNullTime.Date) continue;
                        // Stamps more than one day in the future are ignored.
                        if (dtDay.Date > DateTime.Today.AddDays(1)) continue;

                        // Billing rows are stamped at midnight of their day, and that day becomes
                        // the new comparison value.
                        dtDay = dtDay.Date;
                        dtNullTime = dtDay;

                        WWErrors.ToConsole(Capt + " Отримання архівних даних за " + dtDay.ToString(MainVar.cDT));
                    }

                    // The start time is rounded to the meter interval, and J is its 1-based slot.
                    // Both are used only for the extra OnlyCurrent rows below.
                    dt5 = billingTime.RoundToNearest(new TimeSpan(0, meterInterval, 0));
                    // For example, 10:00 with 30-minute slots gives J = 21.
                    int J = (dt5.Hour * 60 + dt5.Minute) / meterInterval + 1;
                        
                    // Registers 1 to 8 are read. Registers 5 to 8 are stored with codes -1 to -4,
                    // and for each one the total (.8.0) and the zones .8.1 to .8.3 are tried.
                    for (int i = 1; i <= 8; i++)
                    {
                        double vl;
                        int tari = i;
                        // For example, register 6 gives 4 - 6 = -2.
                        if (i > 4) tari = 4 - i;

                        // GetValByNameS falls back to '&' in place of '*', which covers readouts
                        // that write the suffix with '&'.
                        string ss = GetValByNameS(Buf0502, i + ".8.0" + nn);
                        if (ss != "")
                        {
                            vl = double.Parse(ss) * kPower;
                            queryResult[count++] = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + dtDay.ToString(MainVar.cDTime) + "', " + vl +
                                ", 1, 1, " + tari + ", 8, 0, 255, 100, 0");

                            // When only current values are read and the start time lies within
                            // five minutes of a slot boundary, an extra type 30 row for that slot
                            // is written, plus a daily row at J == 1. These rows use i instead of
                            // tari.
                            if (OnlyCurrent)
                            {
                                // The five-minute test compares the rounded time with the actual
                                // start time.
                                if (Math.Abs((dt5 - billingTime).TotalMinutes) < 5)
                                {
                                    queryResult[count++] = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + dt5.ToString(MainVar.cDTime) + "', " + vl.ToString("F5") +
                                        ", 1, 1, " + i + ", 30, 0, 255 ,100," + J);
                                    GetGrP = true;

                                    if (J == 1)
                                    {
                                        queryResult[count++] = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + dt5.ToString(MainVar.cDTime) + "', " + vl.ToString("F5") +
                                        ", 1, 1, " + i + ", 8, 0, 255 ,100,0");
                                    }
                                }
                            }
                        }
                        else if (i <= 4)
                        {
                            // A missing total is logged only for registers 1 to 4. Registers 5 to
                            // 8 are optional.
                            WWErrors.ToConsole(Capt + " Попередження, значення загального тарифу " + i + ".8.0" + nn + " не знайдено!");
                        }

                        // Zone registers are stored with the zone number in the column after the
                        // type, and with speed code 1 instead of 100.
                        ss = GetValByNameS(Buf0502, i + ".8.1" + nn);
                        if (ss != "")
                        {
                            vl = double.Parse(ss) * kPower;
                            queryResult[count++] = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + dtDay.ToString(MainVar.cDTime) + "', " + vl
                                      + ", 1, 1, " + tari + ", 8, 1, 255,1,0");

                            // For zones, the extra current rows are written only for registers 1
                            // to 4 and only at J == 1.
                            if (OnlyCurrent && i <= 4)
                            {
                                if (Math.Abs((dt5 - billingTime).TotalMinutes) < 5)
                                {
                                    if (J == 1)
                                    queryResult[count++] = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + dt5.ToString(MainVar.cDTime) + "', " + vl.ToString("F5")
                                                      + ", 1, 1, " + i + ", 8, 1, 255 ,100,0");
                                }
                            }
                        }

                        ss = GetValByNameS(Buf0502, i + ".8.2" + nn);
                        if (ss != "")
                        {
                            vl = double.Parse(ss) * kPower;
                            queryResult[count++] = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + dtDay.ToString(MainVar.cDTime) + "', " + vl
                                      + ", 1, 1, " + tari + ", 8, 2, 255,1,0");

                            if (OnlyCurrent && i <= 4)
                            {
                                if (Math.Abs((dt5 - billingTime).TotalMinutes) < 5)
                                {
                                    if (J == 1)
                                    queryResult[count++] = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + dt5.ToString(MainVar.cDTime) + "', " + vl.ToString("F5")
                                                      + ", 1, 1, " + i + ", 8, 2, 255 ,100,0");
                                }
                            }
                        }

                        ss = GetValByNameS(Buf0502, i + ".8.3" + nn);
                        if (ss != "")
                        {
                            vl = double.Parse(ss) * kPower;
                            queryResult[count++] = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + dtDay.ToString(MainVar.cDTime) + "', " + vl
                                      + ", 1, 1, " + tari + ", 8, 3, 255,1,0");

                            if (OnlyCurrent && i <= 4)
                            {
                                if (Math.Abs((dt5 - billingTime).TotalMinutes) < 5)
                                {
                                    if (J == 1)
                                    queryResult[count++] = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + dt5.ToString(MainVar.cDTime) + "', " + vl.ToString("F5")
                                                      + ", 1, 1, " + i + ", 8, 3, 255 ,100,0");
                                }
                            }
                        }
                    }
                }

                ExecSqls();
                // The status flags are set only when at least one row was built. GetGrPOK follows
                // whether any extra current row was written.
                if (count > 0)
                {
                    GetAuOK = true;
                    GetGrPOK = GetGrP;
                }
            }
            catch (Exception ex)
            {
                // Failures close the session and are rethrown with the archive error message.
                SendCloseSession();
                string err = Capt + Properties.CommonResource.cReadArchiveError;
                throw WWErrors.CatchException(ex, true, true, err);
            }
            // The session is also closed after success. The readout stays cached for
            // LoadEnergyParam.
            SendCloseSession();
        }

        /// <summary>
        /// Завантажити із лічильника масиви даних (ознаки якості електричної енергії)
        /// </summary>
        public override void LoadEnergyParam()
        {
            // Reads instant power, current, voltage, frequency and angles from the cached readout
            // by name. It converts angles and fills in missing powers from current and voltage,
            // then stores each value under the code at the same index in codes, stamped with the
            // current time.
            WWErrors.ToConsole(Properties.CommonResource.logLoadEnergyParam, this);
            try
            {

                queryResult = new string[500];
                int count = 0;
                // codes, the chosen name list and vls are parallel arrays of 18 entries each.
                byte[] codes = new byte[] { 21, 41, 61, 29, 49, 69, 31, 51, 71, 32, 52, 72, 14, 40, 51, 62, 10, 20 };

                // As in LoadArchiveData, the readout is fetched only when the cache is empty, and
                // a reply without data ends the method.
                if (Buf050 == null)
                {
                    this.HandShakeRemoute050(ref Buf050, ref BufLen050);
                    if (!handshake)
                    {
                        Buf050 = null;
                        return;
                    }
                }

                // Every row of this read carries the same time.
                DateTime dt4 = DateTime.Now;

                string[] sz;

                // The name set is chosen by which marker name appears at a line start in the
                // readout: "u.A", then "uA", then "32.7.0". Otherwise the default set is used.
                if (GetValByName(Buf050, BufLen050, "u.A", true) != "")
                {
                    sz = new string[] { "21.7", "41.7", "61.7", "29.7", "49.7", "69.7", "I.A", "I.B", "I.C", "u.A", "u.B", "u.C", "f", "I.a.u.a", "I.b.u.a", "I.c.u.a", "u.b.u.a", "u.c.u.a" };//Номанклатура А+
                }
                else if (GetValByName(Buf050, BufLen050, "uA", true) != "")
                {
                    sz = new string[] { "21.7", "41.7", "61.7", "29.7", "49.7", "69.7", "IA", "IB", "IC", "uA", "uB", "uC", "f", "I.a.u.a", "I.b.u.a", "I.c.u.a", "u.b.u.b", "u.c.u.c" };//Номанклатура А
                }
                else if (GetValByName(Buf050, BufLen050, "32.7.0", true) != "")
                {//зчитування показників якості у зарубіжних лічильників
                    // In this set the first three names are 36.7.0, 56.7.0 and 76.7.0 instead of
                    // the .21, .41 and .61 names.
                    sz = new string[] {
                        "36.7.0", "56.7.0", "76.7.0", "29.7.0", "49.7.0", "69.7.0", "31.7.0", "51.7.0", "71.7.0", "32.7.0", "52.7.0", "72.7.0", "14.7.0", "81.7.4", "81.7.5", "81.7.6", "81.7.1", "81.7.2" };
                }
                else
                {
                    sz = new string[] { "21.7", "41.7", "61.7", "29.7", "49.7", "69.7", "31.7", "51.7", "71.7", "32.7", "52.7", "72.7", "14.7", "81.7.4", "81.7.5", "81.7.6", "81.7.1", "81.7.2" };
                }



                // An entry left null means the value was not found, and no row is written for it.
                double?[] vls = new double?[18];
                for (int i = 0; i < sz.Length; i++)
                {
                    vls[i] = null;
                    // Names must start a line, and a "1-1:" prefix is also accepted.
                    string lmc = GetValByName(Buf050, BufLen050, sz[i], true);
                    if (lmc == "")
                    {
                        // For entries 13 to 15, a missing angle is read from the 33.7, 53.7 or
                        // 73.7 names as a cosine and turned into degrees. For example, 0.5 gives
                        // 60.
                        if (i == 13) // PA
                        {
                            lmc = GetValByName(Buf050, BufLen050, "33.7.0", true);//A
                            if (lmc == "") lmc = GetValByName(Buf050, BufLen050, "33.7", true);
                        }
                        if (i == 14) // QA
                        {
                            lmc = GetValByName(Buf050, BufLen050, "53.7.0", true);//A
                            if (lmc == "") lmc = GetValByName(Buf050, BufLen050, "53.7", true);
                        }
                        if (i == 15) // SA
                        {
                            lmc = GetValByName(Buf050, BufLen050, "73.7.0", true);//A
                            if (lmc == "") lmc = GetValByName(Buf050, BufLen050, "73.7", true);
                        }

                        double cosValue;
                        // Missing names outside 13 to 15, and values that do not parse, leave the
                        // entry null.
                        if (lmc != "" && double.TryParse(lmc, out cosValue))
                        {
                            vls[i] = Math.Acos(cosValue) * 180 / Math.PI;
                        }
                        continue;
                    }
                    // Parsing uses the current culture.
                    double outValue;
                    if (double.TryParse(lmc, out outValue))
                    {
                        vls[i] = outValue;
                    }
                }


                // Unless raw angles were requested, entries 14 and 15 are made relative. Entry 16
                // or 17 is subtracted when present, otherwise 120 or 240. For example, 250 becomes
                // 130.
                if (!isPhaseAngle)
                {
                    // Entry 13 is left as read.
                    if (vls[14] != null)
                    {
                        if (vls[16] != null)
                        {
                            vls[14] = vls[14] - vls[16];
                        }
                        else
                        {
                            vls[14] = vls[14] - 120;
                        }
                    }

                    if (vls[15] != null)
                    {
                        if (vls[17] != null)
                        {
                            vls[15] = vls[15] - vls[17];
                        }
                        else
                        {
                            vls[15] = vls[15] - 240;
                        }
                    }
                }


                // For example, I = 10 and U = 230 with an angle of 0 give 10 * 230 * 1 / 1000 =
                // 2.3. A value is computed only when all three inputs were found.
                if (vls[0] == null && vls[6] != null && vls[9] != null && vls[13] != null)
                {//P = I * U * cos
                    vls[0] = (vls[6] * vls[9] * Math.Cos((double)vls[13] * Math.PI/180))/1000;
                }
                if (vls[1] == null && vls[7] != null && vls[10] != null && vls[14] != null)
                {
                    vls[1] = (vls[7] * vls[10] * Math.Cos((double)vls[14] * Math.PI/180))/1000;
                }
                if (vls[2] == null && vls[8] != null && vls[11] != null && vls[15] != null)
                {
                    vls[2] = (vls[8] * vls[11] * Math.Cos((double)vls[15] * Math.PI/180))/1000;
                }

                // For example, I = 10 and U = 230 give 2.3. Entries the meter reported keep their
                // own values.
                if (vls[3] == null && vls[6] != null && vls[9] != null)
                {//Q = I * U
                    vls[3] = (vls[6] * vls[9])/1000;
                }
                if (vls[4] == null && vls[7] != null && vls[10] != null)
                {
                    vls[4] = (vls[7] * vls[10])/1000;
                }
                if (vls[5] == null && vls[8] != null && vls[11] != null)
                {
                    vls[5] = (vls[8] * vls[11])/1000;
                }

                // Entries 0 to 12 are stored as type codes[i] with column 0. Entries 13 to 17 are
                // stored as type 81 with codes[i] in that column. Values are written with four
                // decimals.
                for (int i = 0; i < codes.Length; i++)
                {
                    if (vls[i] != null)
                    {
                        int ti;
                        int ci;
                        // Up to index 12 the code array gives the type, and from 13 onward it
                        // gives the sub-code.
                        if (i <= 12)
                        {
                            ci = 0;
                            ti = codes[i];
                        }
                        else //Дані про значення кутів
                        {
                            // The last five entries all share type 81 and are told apart by their
                            // sub-code.
                            ci = codes[i];
                            ti = 81;
                        }

                        queryResult[count++] = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + dt4.ToString(MainVar.cDTime) + "', " + vls[i].Value.ToString("F4") +
                                                  ", 1, 1, " + ti + ", 7, " + ci + ", 255,0,0");
                    }
                }
                // The whole array goes to Calculate_PQS_Params, including the empty slots after
                // count, and the list it returns becomes the batch.
                var lst = queryResult.ToList();
                this.Calculate_PQS_Params(lst, dt4, true);
                queryResult = lst.ToArray();

                // Rows are executed before the session is closed.
                ExecSqls();
            }
            catch (Exception ex)
            {
                SendCloseSession();
                string err = Capt + Properties.CommonResource.logLoadEnergyParamError;
                throw WWErrors.CatchException(ex, true, true, err);
            }
            // The session is closed after success as well.
            SendCloseSession();
        }

        /// <summary>
        /// Завантажити із лічильника масиви даних (журнал подій)
        /// </summary>
        public override void LoadLogEventData()
        {
            // All the work, including closing the session and writing the rows, takes place in
            // GetLogEventData.
            WWErrors.ToConsole(Properties.CommonResource.logLoadLogEventData, this);
            GetLogEventData();
        }
    }
}
