/*
 * Drives an electricity meter over a serial, TCP or file port with a character protocol: a sign-on
 * line, an option-select ACK message, SOH/STX/ETX framed commands closed by an XOR block check,
 * and a fixed break frame that ends the session. HandShakeRemoute sets the shared handshake flag
 * and the password state that GetTime, SetTime and the Load* overrides rely on. Each reader then
 * asks either for a full data readout, parsed by register names such as 1.8.0 through
 * GetValByName, or for a P.0x profile or log, parsed line by line with GetLineByNum, BufToStr and
 * GetVal. Parsed values become SQL strings from MainVar.MakeExecSQL, collected in lists, copied to
 * queryResult and written by ExecSqls. Unless GM_8BIT is "1", outgoing bytes may get bit 7 set by
 * a nibble lookup and incoming characters have bit 7 cleared. Most paths end with
 * SendCloseSession, which sends only while handshake is still set, so repeated calls send at most
 * one break.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using ARM.Properties;

namespace ARM
{
    /// <summary>
    /// Meter driver built on MeterDevice; one object serves one meter record and keeps session,
    /// password, speed and reply-buffer state across its Load* calls.
    /// </summary>
    public class MetCom : MeterDevice
    {
        /// <summary>
        /// Framing characters: SOH opens a command, STX starts its data, ETX ends it and is
        /// followed by one block-check character; ACK and NAK come back as single-character
        /// replies, which ReadData returns at once and SendCommand checks first.
        /// </summary>
        const char SOH = (char)0x01;
        const char STX = (char)0x02;
        const char ETX = (char)0x03;
        const char EOT = (char)0x04;
        const char ACK = (char)0x06;
        const char NAK = (char)0x15;
        const char CR = (char)0x0D;
        const char LF = (char)0x0A;

        /// <summary>
        /// Set by every successful handshake and cleared by SendPwd once the meter answers the
        /// password with a single ACK; while it is false, SendPwd sends nothing and reports
        /// success.
        /// </summary>
        private bool _need_pwd;
        /// <summary>
        /// Reply buffer and length shared by the programming-mode commands (P1, R5, W2) in SetTime,
        /// GetP0xProfile, GetProfileData and GetLogEventData; it starts null and ReadData allocates
        /// it on first use.
        /// </summary>
        private char[] Buf;
        private int bufLen;
        /// <summary>
        /// Holds the last data readout requested with mode digit 0. LoadCurrent parses it again
        /// without asking the meter whenever bufLenT1 is above zero, and nothing here resets
        /// bufLenT1, so a readout fetched earlier by GetArhiveData or GetMeashurement is reused.
        /// </summary>
        private char[] BufT1;
        private int bufLenT1;
        /// <summary>
        /// True when the meter parameter GM_8BIT is "1"; it turns off the bit-7 conversions in both
        /// directions and makes plain CR the line end for readLine.
        /// </summary>
        private bool useNetwork;
        /// <summary>
        /// Set by GetArhiveData in mode 0 when a total for register 1 or 2 is missing;
        /// LoadArchiveData then reads profile P.02 as well.
        /// </summary>
        private bool _needReadP02;
        /// <summary>
        /// When true, HandShakeRemoute skips the option-select exchange after sign-on; GetTime sets
        /// it after a full date and time read, while SetTime and SetConnectParameters clear it.
        /// </summary>
        private bool _timeReaded;
        /// <summary>
        /// Map from quality register names to parameter ids, filled by readQualityChConfig the
        /// first time it is empty.
        /// </summary>
        private Hashtable qParam;
        /// <summary>
        /// Counts GetProfileData calls; LoadAutoreadProfile only reads while it is still zero.
        /// </summary>
        private int stepNum;
        /// <summary>
        /// SQL strings queued by the archive, current-value and P.0x readers before they are copied
        /// to queryResult and written.
        /// </summary>
        private List<string> arcQuery;
        /// <summary>
        /// Character that ends an identification line in readLine. 0x8D is 0x0D with bit 7 set, the
        /// form a CR takes before any stripping; in network mode it is replaced by plain CR.
        /// </summary>
        private char ENDLINE = '\u008D';
        private DateTime dt_empty = new DateTime(1996, 1, 1, 0, 0, 0, 0);
        /// <summary>
        /// Baud rate and its one-digit code chosen from the identification by StrNumToBoudRate; the
        /// digit is placed in every option-select ACK message.
        /// </summary>
        private uint needSpeed = 9600u;
        private char needSpeedChar = '5';
        /// <summary>
        /// SendCloseSession writes the break frame only while this is true.
        /// </summary>
        private bool needclose = true;
        /// <summary>
        /// Archive mode from GM_P02: 2 reads profile P.02 directly, 0 reads the readout archive and
        /// adds P.02 when totals are missing, and any other value reads the readout archive only.
        /// </summary>
        private byte gm_p02mode = 2;
        /// <summary>
        /// Password offered by SetTime; taken from the syspassw column, or from the ordinary
        /// password when that column is empty or absent.
        /// </summary>
        private readonly string syspassw = "";
        private bool isfirst = true;

        /// <summary>
        /// Reads connection settings from the device record and meter parameters. Missing CallNum
        /// or syspassw columns are caught and replaced by fallbacks, but nametypeschet is read
        /// without a guard, so a record lacking it makes construction throw.
        /// </summary>
        public MetCom(IDataReader myRead, Connect con) : base(myRead, con)
        {
            // A missing or empty CallNum falls back to Nmeter, and the address "0" then becomes
            // empty, so the sign-on line is sent as "/?!" with no address.
            try
            {
                nCall = myRead["CallNum"].ToString();
            }
            catch 
            { nCall = ""; }

            if (nCall == "") 
            {
                nCall = Nmeter;
            }

            if (nCall == "0")
            {
                nCall = "";
            }

            // "0000" counts as no password, so P1 is then sent with empty parentheses.
            if (password == "0000") password = "";

            try
            {
                string s = myRead["syspassw"].ToString();
                if (s == "")
                    syspassw = password;
                else syspassw = s;
            }
            catch
            {
                syspassw = password;
            }
            if (comPort is NetworkPort) //TCP not need to reopen
            {
                ((NetworkPort)comPort).SetReopenCount(0);
            }
            if (MeterParam.ContainsKey("GM_8BIT"))
            {
                useNetwork = MeterParam["GM_8BIT"].ToString() == "1";
            }
            else useNetwork = false;
            // byte.TryParse writes 0 to gm_p02mode when the text is not a number from 0 to 255, so
            // such a value selects mode 0 rather than the default 2.
            if (MeterParam.ContainsKey("GM_P02") && MeterParam["GM_P02"].ToString() != "")
            {
                byte.TryParse(MeterParam["GM_P02"].ToString(), out gm_p02mode);
            }
            else
                gm_p02mode = 2;
            if (useNetwork)
            {
                ENDLINE = '\r';
            }
            type = myRead["nametypeschet"].ToString();
        }

        /// <summary>
        /// Reads one reply into buffer and returns its length, or 0. On a file port the whole
        /// content replaces buffer. Otherwise it reads byte by byte: the first byte may wait tim,
        /// later bytes tim/2. A lone ACK or NAK returns 1 at once; any other reply is read up to
        /// ETX plus exactly one more byte, the block check. Read errors and timeouts are swallowed,
        /// so a cut-off reply returns the bytes gathered so far.
        /// </summary>
        int ReadData(uint tim, ref char[] buffer)
        {
            // A null buffer gets 128000 chars; a caller that passes its own array is limited to
            // that array's size.
            if (buffer == null)
            {
                buffer = new char[128000];
            }
            int count = 0;
            if (comPort is FilePort)
            {
                byte[] buf = comPort.Read(tim, false);
                buffer = System.Text.Encoding.ASCII.GetString(buf).ToCharArray();
                count = buffer.Length;
            }
            else
            {
                byte[] buf = new byte[1];
                try
                {
                    comPort.Read(tim, buf, 1, false);
                    buffer[0] = (char)(buf[0]);
                    count = 1;
                    // A single-character reply carries no ETX or check byte, so reading stops
                    // here.
                    if ((buffer[0] == ACK) || (buffer[0] == NAK))
                    {
                        return 1;
                    }
                    while (buf[0] != ETX)
                    {
                        comPort.Read(tim / 2, buf, 1, false);
                        buffer[count] = (char)(buf[0]);
                        count++;
                        // One slot is always left free. On overflow the reply is discarded by
                        // reporting length 0 and flushing the input, which SendCommand then
                        // reports as a command with no data.
                        if ((count >= buffer.Length - 1))
                        {
                            WWErrors.ToConsole(CommonResource.logReadDataOverflow, buffer.Length);
                            count = 0;
                            ClearInputDataExt(true, true);
                            break;
                        }
                    }
                    // The byte after ETX is the block check that SendCommand verifies with
                    // isCorrectBCC.
                    if (buf[0] == ETX)
                    {
                        comPort.Read(tim / 2, buf, 1, false);
                        buffer[count] = (char)(buf[0]);
                        count++;
                    }
                }
                catch
                { }
            }
            if (count > 0)
            {
                // Bit 7 is stripped over the whole buffer, not only the first count chars. Stale
                // chars left past count are therefore also 7-bit.
                ConvertChar8to7(ref buffer);
            }

            return count;
        }

        /// <summary>
        /// Delegates to HandShakeRemoute, which returns at once when a session is already open.
        /// </summary>
        public override void HandShake(int repeat)
        {
            HandShakeRemoute(repeat);
        }

        //положить настройки соединения на счетчик
        public override void SetConnectParameters()
        {
            // Sends nothing to the meter; clearing _timeReaded only makes the next handshake
            // perform the option-select exchange again.
            _timeReaded = false;

        }

        /// <summary>
        /// Returns a new array in which a byte gets bit 7 set when the lookups of its low and high
        /// nibble in Table differ, and keeps it when they match; the input array is not changed.
        /// Worked example: 0x01 looks up Table[1]=0 and Table[0]=1, the XOR is 1, so it goes out as
        /// 0x81; 0x03 looks up Table[3]=1 and Table[0]=1, so ETX goes out unchanged. In network
        /// mode the input array itself is returned.
        /// </summary>
        private byte[] Convert7to8(params byte[] buf)
        {
            if (useNetwork) return buf;

            byte[] Table = 
            {
                1,0,0,1,0,1,1,0,
	    		0,1,1,0,1,0,0,1
            };
            byte[] rezBuf = new byte[buf.Length];
            for (int i = 0; i < buf.Length; i++)
            {
                if ((Table[buf[i] & 0x0F] ^ Table[buf[i] >> 4]) == 1)
                {
                    rezBuf[i] = (byte)(buf[i] | 0x80);
                }
                else
                    rezBuf[i] = buf[i];
            }

            return rezBuf;
        }

        /// <summary>
        /// Clears bit 7 of every char in the array in place, over its full length.
        /// </summary>
        private void ConvertChar8to7(ref char[] buf)
        {
            if (useNetwork) return;

            for (int i = 0; i < buf.Length; i++)
            {
                buf[i] = (char)(buf[i] & 0x7F);
            }
        }

        /// <summary>
        /// Builds a new string with bit 7 cleared in each char; the cast to byte first drops
        /// anything above 0xFF.
        /// </summary>
        private string ConvertStr8to7(string buf)
        {
            if (useNetwork) return buf;

            string rez = "";
            for (int i = 0; i < buf.Length; i++)
            {
                rez += ((char)(((byte)buf[i]) & 0x7F)).ToString();
            }
            return rez;
        }

        /// <summary>
        /// Reads one identification line of at most 100 bytes. A LF ends it; an ENDLINE char ends
        /// it after one more byte is read and dropped, which takes the LF after a CR. Neither
        /// terminator is stored. Timeouts are swallowed, so a silent meter yields an empty string,
        /// which HandShakeRemoute then rejects as too short. On a file port one bulk read replaces
        /// the loop.
        /// </summary>
        string readLine(uint tm)
        {
            const int BUFSIZE = 100;

            byte[] buf = new byte[BUFSIZE];
            int idx = 0;

            try
            {
                if (comPort is FilePort)
                {
                    idx = comPort.Read(buf, 0, buf.Length);
                }
                else
                {
                    while (idx < buf.Length)
                    {
                        byte[] ch = new byte[1];
                        comPort.Read(tm, ch, 1, false);

                        if (ch[0] == ENDLINE || ch[0] == '\n')
                        {
                            if (ch[0] == '\n')
                                break;
                            else
                            {
                                comPort.Read(tm, ch, 1, false);
                                break;
                            }
                        }
                        buf[idx] = ch[0];
                        idx++;
                    }
                }
            }
            catch { }

            return ConvertStr8to7(Encoding.UTF7.GetString(buf, 0, idx).Trim(new char[] { '\r' }));
        }

        /// <summary>
        /// Reads the meter's answer to the option-select message: bytes up to and including ETX,
        /// plus the one check byte after it, capped at 100 bytes. The check byte is not verified;
        /// HandShakeRemoute only tests whether anything arrived.
        /// </summary>
        string readP0(uint tm)
        {
            const int BUFSIZE = 100;

            byte[] buf = new byte[BUFSIZE];
            int idx = 0;
            try
            {
                while (idx < buf.Length)
                {
                    byte[] ch = new byte[1];
                    comPort.Read(tm, ch, 1, false);

                    if (ch[0] == ETX)
                    {
                        buf[idx] = ch[0];
                        idx++;                        
                        comPort.Read(tm, ch, 1, false);                        
                        buf[idx] = ch[0];
                        idx++;
                        break;
                    }
                    buf[idx] = ch[0];
                    idx++;
                }
            }
            catch { }

            return ConvertStr8to7(Encoding.UTF7.GetString(buf, 0, idx));
        }

        /// <summary>
        /// Opens a session unless handshake is already set. Each attempt sends the sign-on line and
        /// needs an identification of at least 15 chars starting with /MCS in any case; it then
        /// picks the speed code, marks the password as needed, records the serial and, unless
        /// _timeReaded is set, sends the option select with mode digit 1. Failed attempts flush
        /// input and count toward repeat; running out throws, and every error is rewrapped by
        /// WWErrors.CatchException with the device caption.
        /// </summary>
        public void HandShakeRemoute(int repeat)
        {
            try
            {
                if (handshake) return;
                int rept = 0;
                string cmd = "";
                ClearInputDataExt(true, true, 2000);
                while (rept < repeat)
                {
                    // Sent afresh on each attempt, encoded with Device.CodePage and passed through
                    // Convert7to8.
                    cmd = "/?" + nCall + "!\r\n";

                    if (useDump)
                        WWErrors.ToConsole("S-> " + PrepareBufToLog(cmd.ToCharArray(), cmd.Length));
                    comPort.Write(false, WriteTimeout, 0, Convert7to8(Encoding.GetEncoding(Device.CodePage).GetBytes(cmd)));
                    isfirst = false;

                    try
                    {
                        cmd = readLine(ReadTimeout);

                        if (useDump)
                            WWErrors.ToConsole("R<- " + PrepareBufToLog(cmd.ToCharArray(), cmd.Length));
                        // 15 chars is the minimum accepted; getSerial then takes the last 10 chars
                        // of this same line as the serial number.
                        if (cmd.Length < 15)
                        {
                            throw new Exception(CommonResource.logConnectLost + " " + cmd);
                        }

                        // A reply that does not begin with /MCS throws, and the catch below turns
                        // that into another attempt rather than an immediate failure.
                        if (!cmd.ToUpper().StartsWith("/MCS"))
                        {
                            throw new Exception(CommonResource.logUnknownMeterType + " " + cmd);
                        }
                        else
                        {
                            // _need_pwd is raised for every new session, so the next SendPwd sends
                            // P1 again even if an earlier session had cleared it.
                            needSpeed = StrNumToBoudRate(cmd);
                            _need_pwd = true;
                        }

                        getSerial(cmd);

                        // _need_pwd was just set, so only _timeReaded decides this. Mode digit 1
                        // here matches the message GetP0xProfile, GetProfileData and
                        // GetLogEventData send before P1 and R5. It is sent at most twice; a
                        // second empty answer throws NoMessageException, which the inner catch
                        // turns into another attempt.
                        if (!_timeReaded && _need_pwd)
                        {
                            for (int i = 0; i <= 1; i++)
                            {
                                string ackCmd = ACK + "0" + needSpeedChar.ToString() + "1\r\n";
                                comPort.Write(false, WriteTimeout, 0, Convert7to8(Encoding.GetEncoding(Device.CodePage).GetBytes(ackCmd)));
                                if (useDump)
                                    WWErrors.ToConsole("S-> " + PrepareBufToLog(ackCmd.ToCharArray(), ackCmd.Length));
                                string ans = readP0(ReadTimeout);
                                if (useDump)
                                    WWErrors.ToConsole("R<- " + PrepareBufToLog(ans.ToCharArray(), ans.Length));
                                if (ans.Length > 0)
                                    break;
                                else if (i == 1)
                                    throw new NoMessageException();
                            }
                        }
                        // A valid identification ends the retries even when the option select was
                        // skipped.
                        break;
                    }
                    catch
                    {
                        // Every exception from the attempt lands here and is dropped, so the final
                        // error below only carries the text last held in cmd.
                        rept++;
                        ClearInputDataExt(true, true, 2000);
                    }
                }

                // rept reaches repeat only when every attempt failed; a repeat of 0 or less sends
                // nothing and throws here.
                if (rept >= repeat)
                    throw new Exception(CommonResource.logMeterNotAnswer + " " + cmd);

                // Set only after success; SendCommand clears it when a reply is empty and
                // SendCloseSession clears it when it sends the break.
                handshake = true;
            }
            catch (Exception e)
            {
                string line = Capt + CommonResource.cConnectionError;

                throw WWErrors.CatchException(e, true, true, line);
            }

        }


        /// <summary>
        /// XOR of every char from index 1 to the end, so a leading SOH or STX is left out while ETX
        /// is included, masked to 7 bits. Worked example: for SOH 'A' 'B' the check is 0x41 XOR
        /// 0x42 = 0x03. A string of one char or less gives 0.
        /// </summary>
        byte BCC(string s)
        {
            byte crc = 0;

            for (int i = 1; i < s.Length; i++)
            {
                crc ^= (byte)s[i];
                crc &= 0x7F;
            }

            return crc;
        }

        /// <summary>
        /// Checks a received frame whose last char is its block check: the BCC of the first len-1
        /// chars, which skips the leading STX, must equal CRC.
        /// </summary>
        bool isCorrectBCC(char[] Buf, int len, byte CRC)
        {
            string s = new string(Buf, 0, len - 1);
            return BCC(s) == CRC;
        }

        /// <summary>
        /// Sends the password with P1 only while _need_pwd is set and returns whether the command
        /// went through. pwd replaces password when given. Only a reply of exactly one ACK clears
        /// _need_pwd; any other accepted reply leaves it set, so P1 is sent again next time.
        /// Exceptions from SendCommand, including NAK and break replies, are swallowed and give
        /// false.
        /// </summary>
        bool SendPwd(string pwd = null)
        {
            if (!_need_pwd)
                return true;

            try
            {
                int len = 0;
                char[] _buf = new char[100];

                bool ok = SendCommand("P1", "(" + (pwd == null ? password : pwd) + ")", ref _buf, ref len);

                if (ok && len == 1 && _buf[0] == ACK)
                {
                    _need_pwd = false;
                }

                return ok;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Builds a readable dump for the console: it stops at the first NUL, writes SOH, STX, ETX,
        /// NAK and ACK as names in angle brackets, and turns a final CR LF pair into
        /// "&lt;CR&gt;&lt;LF&gt;". Chars other than these and the two braces are copied as they
        /// are.
        /// </summary>
        private static string PrepareBufToLog(char[] buf, int len)
        {
            string rez = "";

            for (int i = 0; i < len; i++)
            {
                if (buf[i] == '\0')
                    break;
                switch (buf[i])
                {
                    case SOH: rez += ("<SOH>"); break;
                    case STX: rez += ("<STX>"); break;
                    case ETX: rez += ("<ETX>"); break;
                    case NAK: rez += ("<NAK>"); break;
                    case ACK: rez += ("<ACK>"); break;
                    case '{':
                    case '}':
                        rez += (buf[i] + buf[i]).ToString();
                        break;
                    default:
                        rez += (buf[i]).ToString(); break;
                }
            }

            if (rez.Length >= 2 && rez[rez.Length - 1] == '\n' && rez[rez.Length - 2] == '\r')
            {
                rez = rez.Substring(0, rez.Length - 2) + "<CR><LF>";
            }

            return rez;
        }

        /// <summary>
        /// Посылка команды на счетчик
        /// </summary>
        bool SendCommand(string command, string index, ref char[] Buf, ref int len)
        {
            // An empty index sends command as a plain line ending in CR LF, which is how the
            // option-select ACK messages go out; otherwise the frame is SOH command STX index ETX
            // followed by its BCC. It returns true for an ACK, for a reply that passes the block
            // check, or for one whose last char is ETX, and throws for no reply, NAK, a break
            // reply or a failed check.
            string cmd = "";

            if (index == "")
            {
                cmd = command + "\r\n";
            }
            else
            {
                cmd = SOH + command + STX + index + ETX;
                // BCC is given the whole frame including SOH and skips that first char itself.
                cmd += ((char)(BCC(cmd))).ToString(); ;
            }

            string dbgMsg = "";

            byte[] writeBuf = Convert7to8(Encoding.GetEncoding(Device.CodePage).GetBytes(cmd));

            if (useDump)
                WWErrors.ToConsole("S-> " + PrepareBufToLog(cmd.ToCharArray(), cmd.Length));
            comPort.Write(false, WriteTimeout, DelayHD, writeBuf);

            if (command == "R1" && ReadTimeout < 2000)
            {
                Thread.Sleep(1000);
            }

            len = ReadData(ReadTimeout, ref Buf);

            // An empty reply also marks the session as closed, so the next reader performs a new
            // handshake.
            if (len <= 0)
            {
                handshake = false;
                throw new Exception(System.Text.RegularExpressions.Regex.Replace(CommonResource.cNoDataCommand, @"\s+$", "") + " " + command + " " + index + ")");
            }

            if (useDump)
                WWErrors.ToConsole("R<- " + PrepareBufToLog(Buf, len));
            if ((len == 1) && (Buf[0] == ACK))
            {
                return true;
            }
            else if ((len == 1) && (Buf[0] == NAK))
            {
                throw new Exception(System.Text.RegularExpressions.Regex.Replace(CommonResource.cErrorCommand, @"\s+$", "") + " " + command + " " + index + CommonResource.cNotSupportedOrRejected);
            }
            else if (len == 5) //userID error
            {
                // A five-char reply with "B0" at positions 1 and 2 has the same layout as the
                // break frame SendCloseSession writes, so the meter has ended the session and the
                // command fails.
                if (Buf[1] == 'B' && Buf[2] == '0')
                {
                    throw new Exception(System.Text.RegularExpressions.Regex.Replace(CommonResource.cErrorCommand, @"\s+$", "") + " " + command + " " + index + " " + CommonResource.cmdMeterCloseConnect);
                }
            }
            // When the check fails and the last char is not ETX, a network port first switches
            // garbageToBuf on and the input is flushed; any bytes then held in garbageBuf are
            // appended to Buf and the check runs again. When nothing is appended the loop exits to
            // the CRC error below.
            while (true)
            {
                if (isCorrectBCC(Buf, len, (byte)(Buf[len - 1])))
                {
                    return true;
                }
                else if ((byte)Buf[len - 1] == ETX)
                {
                    len++;
                    return true;
                }
                else
                {
                    if (!garbageToBuf && comPort is NetworkPort)
                    {
                        garbageToBuf = true;
                    }

                    ClearInputDataExt(true, true);

                    if (garbageToBuf && garbageBuf != null && garbageBuf.Count > 0)
                    {
                        foreach (byte b in garbageBuf)
                        {
                            Buf[len] = (char)b;
                            len++;
                        }

                        garbageBuf.Clear();
                    }
                    else
                        break;
                }
            }

            throw new Exception(System.Text.RegularExpressions.Regex.Replace(CommonResource.logUspdRequestBaseUpdateCrc, @"\s+$", "") + " " + dbgMsg);
        }

        /// <summary>
        /// Parses YYMMDD from six chars starting at start, adding 2000 to the two-digit year.
        /// Non-digits or an impossible date throw, and GetTime does not catch that.
        /// </summary>
        private DateTime BufToDate(char[] Buf, int start)
        {
            int Year, Month, Day = 0;
            char ch;
            string str;

            ch = Buf[start];
            str = ch.ToString();
            ch = Buf[start + 1];
            Year = int.Parse(str + ch.ToString()) + 2000;

            ch = Buf[start + 2];
            str = ch.ToString();
            ch = Buf[start + 3];
            Month = int.Parse(str + ch.ToString());

            ch = Buf[start + 4];
            str = ch.ToString();
            ch = Buf[start + 5];
            Day = int.Parse(str + ch.ToString());

            return new DateTime(Year, Month, Day);
        }

        /// <summary>
        /// Parses hhmmss at start and joins it to the date part of dt.
        /// </summary>
        private DateTime BufToTime(char[] Buf, int start, DateTime dt)
        {
            int Hour, Minute, Second = 0;
            char ch;
            string str;

            ch = Buf[start];
            str = ch.ToString();
            ch = Buf[start + 1];
            Hour = int.Parse(str + ch.ToString());
            ch = Buf[start + 2];
            str = ch.ToString();
            ch = Buf[start + 3];
            Minute = int.Parse(str + ch.ToString());

            ch = Buf[start + 4];
            str = ch.ToString();
            ch = Buf[start + 5];
            Second = int.Parse(str + ch.ToString());

            return new DateTime(dt.Year, dt.Month, dt.Day, Hour, Minute, Second);
        }

        /// <summary>
        /// Parses YYMMDDhhmm from Buf at start, plus two seconds digits at start+10 when the whole
        /// string is at least 12 chars long. An all-zero year, month and day returns
        /// DateTime.MinValue instead of throwing, which callers use to skip empty entries.
        /// </summary>
        private DateTime BufToDateTime(string Buf, int start = 0)
        {
            int Year = int.Parse(Buf[start].ToString() + Buf[start + 1].ToString()) + 2000;


            int Month = int.Parse(Buf[start + 2].ToString() + Buf[start + 3].ToString());


            int Day = int.Parse(Buf[start + 4].ToString() + Buf[start + 5].ToString());


            int Hour = int.Parse(Buf[start + 6].ToString() + Buf[start + 7].ToString());


            int Minute = int.Parse(Buf[start + 8].ToString() + Buf[start + 9].ToString());


            int Second = 0;

            if (Buf.Length >= 12)
            {
                Second = int.Parse(Buf[start + 10].ToString() + Buf[start + 11].ToString());
            }
            if (Year == 2000 && Month == 0 && Day == 0)
                return DateTime.MinValue;

            return new DateTime(Year, Month, Day, Hour, Minute, Second);
        }

        /// <summary>
        /// Parses a profile header time with seconds fixed at 0. Text of 11 or more chars is read
        /// from index 1, skipping its first char, the same position where DateTimeToHexStr writes
        /// its flag. A shorter text whose first char is '2' has Unspecified kind, so ToLocalTime
        /// treats it as UTC and shifts it to local time.
        /// </summary>
        private DateTime StrToDateTime(string Buf)
        {
            int start = 0;

            if (Buf.Length >= 11)
            {
                start = 1;
            }

            int Year = int.Parse(Buf[start].ToString() + Buf[start + 1].ToString()) + 2000;


            int Month = int.Parse(Buf[start + 2].ToString() + Buf[start + 3].ToString());


            int Day = int.Parse(Buf[start + 4].ToString() + Buf[start + 5].ToString());


            int Hour = int.Parse(Buf[start + 6].ToString() + Buf[start + 7].ToString());


            int Minute = int.Parse(Buf[start + 8].ToString() + Buf[start + 9].ToString());


            int Second = 0;

            if (Year == 2000 && Month == 0 && Day == 0)
                return DateTime.MinValue;

            DateTime dt = new DateTime(Year, Month, Day, Hour, Minute, Second);

            if (start == 0 && Buf[0] == '2')
                dt = dt.ToLocalTime();

            return dt;
        }

        /// <summary>
        /// Returns the integer inside the num-th parenthesized value, counted from 1, or -1 when
        /// there are fewer values, the closing parenthesis is missing or the text is not an
        /// integer. Example: "(a)(b)(30)" with num 3 gives 30.
        /// </summary>
        private int BufToInt(string sBuf, int num)
        {
            try
            {
                int idx = -1;

                for (int i = 0; i < num; i++)
                {
                    idx = sBuf.IndexOf('(', idx + 1);

                    if (idx < 0)
                        return -1;
                }

                int idxE = sBuf.IndexOf(')', idx + 1);

                return int.Parse(sBuf.Substring(idx + 1, (idxE - idx - 1)));
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Same search as BufToInt but parses hexadecimal and returns 0 on any failure, so a
        /// missing value reads the same as zero. Example: "(x)(20)" with num 2 gives 32.
        /// </summary>
        private int BufHexToInt(string sBuf, int num)
        {
            try
            {
                int idx = -1;

                for (int i = 0; i < num; i++)
                {
                    idx = sBuf.IndexOf('(', idx + 1);

                    if (idx < 0)
                        return 0;
                }

                int idxE = sBuf.IndexOf(')', idx + 1);

                return int.Parse(sBuf.Substring(idx + 1, (idxE - idx - 1)), System.Globalization.NumberStyles.HexNumber);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Takes the last 10 chars of the identification as a decimal serial, but only while
        /// MeterSerial is still 0. Example: a line ending in "0000012345" stores 12345. A
        /// non-numeric tail makes TryParse write 0, leaving the serial unset for the next handshake
        /// to try.
        /// </summary>
        void getSerial(string ms)
        {
            try
            {
                if (MeterSerial > 0) return;

                string _ser = ms.Substring(ms.Length - 10);

                if (ulong.TryParse(_ser, out MeterSerial))
                {
                    WWErrors.ToConsole(CommonResource.logMeterSerial + _ser, this);
                }
            }
            catch { }
        }

        /// <summary>
        /// Opens a session if needed, sends the password, then reads the date with R5 0.9.2() and
        /// the time with R5 0.9.1(), each expected at offset 11 of its reply, and ends the session.
        /// With UseRemoteCommand a fresh handshake first clears _timeReaded so the option select is
        /// sent. Success sets _timeReaded, so later handshakes skip the option select until SetTime
        /// or SetConnectParameters clears it.
        /// </summary>
        public override System.DateTime GetTime()
        {
            if (!handshake)
            {
                if (UseRemoteCommand)
                    _timeReaded = false;

                HandShakeRemoute(1);
                if (!handshake)
                    throw new Exception(CommonResource.cReadTimeError);
            }

            // This local Buf hides the shared field of the same name, so time reads leave the
            // field's contents alone.
            char[] Buf = new char[8192];
            int len = 0;

            if (SendPwd())
            {
                DateTime dt;
                if (SendCommand("R5", "0.9.2()", ref Buf, ref len))
                {
                    dt = BufToDate(Buf, 11);
                }
                else
                    throw new Exception(CommonResource.cReadDateError);

                if (SendCommand("R5", "0.9.1()", ref Buf, ref len))
                {
                    dt = BufToTime(Buf, 11, dt);
                }
                else
                    throw new Exception(CommonResource.cReadTimeError);

                SendCloseSession();

                _timeReaded = true;

                return dt;
            }
            else
                throw new Exception(CommonResource.cReadDateTimeError);

        }

        /// <summary>
        /// Handshakes with the configured repeat count and writes the time with W2 C003 as
        /// yyMMddHHmmss; success needs a reply of exactly one ACK. If the open session already
        /// cleared _need_pwd, SendPwd sends nothing and syspassw is not used. Every failure ends
        /// the session and is rethrown with the caption and the sync error text.
        /// </summary>
        public override void SetTime(DateTime newTime)
        {
            _timeReaded = false;
            HandShakeRemoute(Repeat);

            if (!handshake)
                return;
            try
            {
                if (SendPwd(string.IsNullOrEmpty(syspassw) ? password : syspassw) &&
                    SendCommand("W2", "C003(" + newTime.ToString("yyMMddHHmmss") + ")", ref Buf, ref bufLen) && bufLen == 1 && Buf[0] == ACK)
                {
                    WWErrors.ToConsole(CommonResource.logUspdRequestSyncSuccess + ". " + CommonResource.logMeterNewTime + " " + newTime.ToString(MainVar.cDTime));
                    SendCloseSession();
                }
                else
                    throw new Exception("");
            }
            catch (Exception e)
            {
                SendCloseSession();
                throw WWErrors.CatchException(e, true, true, Capt + CommonResource.cSyncTimeError + e.Message);
            }
        }

        //загрузить срез
        public override void LoadCurrent()
        {
            // Reads totals for registers 1 to 4 (register 1 falls back to 15.8.0) and tariffs 1 to
            // 3 from the data readout, writing four AddToData rows per register that has a total,
            // all stamped with the current time. A missing tariff is stored as 0, except that a
            // missing tariff 3 is derived as total minus tariffs 1 and 2 when all three are
            // non-zero, e.g. 100 - (60 + 30) = 10.
            try
            {
                HandShakeRemoute(Repeat);

                if (!handshake)
                    return;

                WWErrors.ToConsole(Capt + " " + CommonResource.logCurrentReadings);
                // A readout still cached in BufT1 is parsed without asking the meter; otherwise
                // the ACK message with mode digit 0 goes out as a plain line and the reply is kept
                // in BufT1.
                if (bufLenT1 > 0 || SendCommand(ACK + "0" + needSpeedChar.ToString() + "0", "", ref BufT1, ref bufLenT1))
                {
                    double[] p = new double[4];
                    double[] pwr1 = new double[4];
                    double[] pwr2 = new double[4];
                    double[] pwr3 = new double[4];
                    DateTime dt = DateTime.Now;
                    arcQuery = new List<string>();

                    string str = new string(BufT1, 0, bufLenT1);

                    p[0] = pwr1[0] = pwr2[0] = pwr3[0] = 0;
                    p[1] = pwr1[1] = pwr2[1] = pwr3[1] = 0;
                    p[2] = pwr1[2] = pwr2[2] = pwr3[2] = 0;
                    p[3] = pwr1[3] = pwr2[3] = pwr3[3] = 0;
                    string[] regs = new string[12];

                    // i is both the register prefix in the name and a field of the SQL row; e.g.
                    // register 2 tariff 1 ends its row with "1,1,2,8,1,255,1,0".
                    for (int i = 1; i <= 4; i++)
                    {
                        regs[0] = GetValByName(str, i.ToString() + ".8.0", 1);
                        if (i == 1 && regs[0] == "")
                        {
                            regs[0] = GetValByName(str, "15.8.0", 1);
                        }
                        if (regs[0] != "")
                        {
                            p[i - 1] = double.Parse(regs[0]);

                            regs[1] = GetValByName(str, i.ToString() + ".8.1", 1);
                            if (regs[1] == "")
                            {
                                pwr1[i - 1] = 0;
                                pwr2[i - 1] = 0;
                                pwr3[i - 1] = 0;
                            }
                            else
                                pwr1[i - 1] = double.Parse(regs[1]);

                            regs[2] = GetValByName(str, i.ToString() + ".8.2", 1);
                            if (regs[2] == "")
                            {
                                pwr2[i - 1] = 0;
                                pwr3[i - 1] = 0;
                            }
                            else
                                pwr2[i - 1] = double.Parse(regs[2]);

                            regs[3] = GetValByName(str, i.ToString() + ".8.3", 1);
                            if (regs[3] == "")
                            {
                                if ((p[i - 1] != 0) && (pwr1[i - 1] != 0) && (pwr2[i - 1] != 0))
                                {
                                    pwr3[i - 1] = p[i - 1] - (pwr1[i - 1] + pwr2[i - 1]);
                                }
                                else
                                    pwr3[i - 1] = 0;
                            }
                            else
                                pwr3[i - 1] = double.Parse(regs[3]);

                            arcQuery.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + "," + "'" + dt.ToString(MainVar.cDTime) + "'" + "," + p[i - 1].ToString() + "," + "1,1," + i.ToString() + "," + "8,0,255,1,0"));
                            arcQuery.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + "," + "'" + dt.ToString(MainVar.cDTime) + "'" + "," + pwr1[i - 1].ToString() + "," + "1,1," + i.ToString() + "," + "8,1,255,1,0"));
                            arcQuery.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + "," + "'" + dt.ToString(MainVar.cDTime) + "'" + "," + pwr2[i - 1].ToString() + "," + "1,1," + i.ToString() + "," + "8,2,255,1,0"));
                            arcQuery.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + "," + "'" + dt.ToString(MainVar.cDTime) + "'" + "," + pwr3[i - 1].ToString() + "," + "1,1," + i.ToString() + "," + "8,3,255,1,0"));
                        }
                    }
                    // A database failure ends the session and is rethrown with the write-error
                    // text; the outer catch then wraps it again with the current-readings error
                    // text.
                    try
                    {
                        queryResult = arcQuery.ToArray();

                        ExecSqls();
                    }
                    catch (Exception ex)
                    {
                        SendCloseSession();
                        string line = Capt + ": " + CommonResource.cBdWriteError;

                        throw WWErrors.CatchException(ex, false, true, line);
                    }
                }
            }
            catch (Exception ex)
            {
                SendCloseSession();
                string line = Capt + CommonResource.cLoadCurrentError;

                throw WWErrors.CatchException(ex, true, true, line);
            }

            // closing session
            SendCloseSession();
        }

        /// <summary>
        /// Reads the daily archive from the readout. days is the number of days since the last
        /// stored billing, limited by the counter in 0.1.0 and by 99. Day records are addressed by
        /// the suffix "*NN", read from oldest to newest, and stamped one day after the date in
        /// 2.6.0*NN. In mode 0 a missing total for register 1 or 2 sets _needReadP02, which blocks
        /// the database write so LoadArchiveData can read P.02 instead.
        /// </summary>
        void GetArhiveData()
        {
            try
            {
                double[] p = new double[4];
                double[] pwr1 = new double[4];
                double[] pwr2 = new double[4];
                double[] pwr3 = new double[4];
                // dtArcP02 receives the stored billing date before any meter traffic, so a P.02
                // read that LoadArchiveData starts afterwards begins from the same point.
                DateTime dtArc = MeterDevice.GetLastDataBilling(IdDevice, PortID);
                dtArcP02 = dtArc;

                // Whole days elapsed, truncated: 36 hours gives 1, and less than a day returns
                // without opening a session.
                int days = (int)(DateTime.Now - dtArc).TotalDays;
                if (days <= 0) return;

                DateTime dtAuGrp = DateTime.Now;
                DateTime dt;
                dt = dtAuGrp;
                arcQuery = new List<string>();
                int regbaseN = 4;

                HandShakeRemoute(Repeat);

                if (!handshake)
                    return;

                WWErrors.ToConsole(this.Capt + " " + CommonResource.logLoadArchiveDataFromDevice);

                // The readout reply stays in BufT1, where a later LoadCurrent can reuse it.
                if (SendCommand(ACK + "0" + needSpeedChar.ToString() + "0", "", ref BufT1, ref bufLenT1))
                {
                    string str = new string(BufT1, 0, bufLenT1);
                    int billingCount;

                    // A missing or non-numeric 0.1.0 counts as 0 records, so only record *00 is
                    // examined.
                    if (!int.TryParse(GetValByName(str, "0.1.0", 1), out billingCount))
                        billingCount = 0;

                    int maxDays = 99;

                    if (days > billingCount)
                        days = billingCount;
                    if (days > maxDays)
                        days = maxDays;

                    string Numdata = "";
                    // Example: days = 3 visits suffixes *03, *02, *01 and *00, in that order.
                    for (int numzp = days; numzp >= 0; numzp--)
                    {
                        p[0] = pwr1[0] = pwr2[0] = pwr3[0] = 0;
                        p[1] = pwr1[1] = pwr2[1] = pwr3[1] = 0;
                        p[2] = pwr1[2] = pwr2[2] = pwr3[2] = 0;
                        p[3] = pwr1[3] = pwr2[3] = pwr3[3] = 0;

                        if (numzp < 0)
                        {
                            if (days > 0 && arcQuery.Count == 0)
                            {
                                _needReadP02 = (gm_p02mode == 0);
                            }
                            WWErrors.ToConsole(Capt + " " + CommonResource.logCurrentReadings);
                            Numdata = "";
                            dtAuGrp = dt;
                        }
                        else
                        {
                            Numdata = "*" + numzp.ToString().PadLeft(2, '0');
                            // The record date is the second parenthesized value after the 2.6.0*NN
                            // name; a record without one is skipped. It is moved one day forward,
                            // records older than the stored billing date are skipped, and the time
                            // is then dropped.
                            string sdt = GetValByName(str, "2.6.0" + Numdata, 2);
                            if (sdt == "")
                            {
                                continue;
                            }

                            dtAuGrp = BufToDateTime(sdt).AddDays(1);
                            if (dtArc > dtAuGrp)
                                continue;

                            dtAuGrp = dtAuGrp.Date;

                            WWErrors.ToConsole(Capt + " " + CommonResource.logRequestArchiveForDate.Trim() + " " + dtAuGrp.ToString(MainVar.cDT));
                        }

                        // Registers are parsed as in LoadCurrent, but each name carries the record
                        // suffix and rows are stamped with the record date formatted by
                        // MainVar.cDT.
                        string[] regsAu = new string[12];
                        for (int i = 1; i <= regbaseN; i++)
                        {
                            regsAu[0] = GetValByName(str, i.ToString() + ".8.0" + Numdata, 1);
                            if (i == 1 && regsAu[0] == "")
                            {
                                regsAu[0] = GetValByName(str, "15.8.0" + Numdata, 1);
                            }
                            // For registers 1 and 2, a missing total sets _needReadP02 to whether
                            // gm_p02mode is 0.
                            if (regsAu[0] == "")
                            {
                                if (i <= 4 && i <= 2)
                                {
                                    _needReadP02 = (gm_p02mode == 0);
                                }
                            }
                            else
                            {
                                p[i - 1] = double.Parse(regsAu[0]);

                                regsAu[1] = GetValByName(str, i.ToString() + ".8.1" + Numdata, 1);
                                if (regsAu[1] == "")
                                {
                                    pwr1[i - 1] = 0;
                                    pwr2[i - 1] = 0;
                                    pwr3[i - 1] = 0;
                                }
                                else
                                    pwr1[i - 1] = double.Parse(regsAu[1]);

                                regsAu[2] = GetValByName(str, i.ToString() + ".8.2" + Numdata, 1);
                                if (regsAu[2] == "")
                                {
                                    pwr2[i - 1] = 0;
                                    pwr3[i - 1] = 0;
                                }
                                else
                                    pwr2[i - 1] = double.Parse(regsAu[2]);

                                regsAu[3] = GetValByName(str, i.ToString() + ".8.3" + Numdata, 1);
                                if (regsAu[3] == "")
                                {
                                    if ((p[i - 1] != 0) && (pwr1[i - 1] != 0) && (pwr2[i - 1] != 0))
                                    {
                                        pwr3[i - 1] = p[i - 1] - (pwr1[i - 1] + pwr2[i - 1]);
                                    }
                                    else
                                        pwr3[i - 1] = 0;
                                }
                                else
                                    pwr3[i - 1] = double.Parse(regsAu[3]);

                                arcQuery.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + "," + "'" + dtAuGrp.ToString(MainVar.cDT) + "'" + "," + p[i - 1].ToString() + "," + "1,1," + i.ToString() + "," + "8,0,255,1,0"));
                                arcQuery.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + "," + "'" + dtAuGrp.ToString(MainVar.cDT) + "'" + "," + pwr1[i - 1].ToString() + "," + "1,1," + i.ToString() + "," + "8,1,255,1,0"));
                                arcQuery.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + "," + "'" + dtAuGrp.ToString(MainVar.cDT) + "'" + "," + pwr2[i - 1].ToString() + "," + "1,1," + i.ToString() + "," + "8,2,255,1,0"));
                                arcQuery.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + "," + "'" + dtAuGrp.ToString(MainVar.cDT) + "'" + "," + pwr3[i - 1].ToString() + "," + "1,1," + i.ToString() + "," + "8,3,255,1,0"));
                            }
                        }
                    }
                }
                try
                {
                    if (!_needReadP02)
                    {
                        queryResult = arcQuery.ToArray();
                        ExecSqls();

                        // GetAuOK is set only when at least one row was queued and written.
                        if (arcQuery.Count > 0)
                            GetAuOK = true;
                    }
                }
                catch (Exception ex)
                {
                    SendCloseSession();
                    string line = Capt + ": " + CommonResource.cBdWriteError;

                    throw WWErrors.CatchException(ex, false, true, line);
                }

                if (!_needReadP02 && arcQuery.Count > 0)
                    GetAuOK = true;
            }
            catch (Exception ex)
            {
                SendCloseSession();
                string line = Capt + CommonResource.cReadArchiveError;

                throw WWErrors.CatchException(ex, true, true, line);
            }

            // closing session
            SendCloseSession();
        }

        /// <summary>
        /// Reads load profile P.02 or quality profile P.03 and queues AddToData or AddToQuality
        /// rows; other profile numbers return at once. A MinValue start is replaced by the last
        /// stored billing (P.02) or quality (P.03) time. P.02 is requested once from dtArc up to
        /// today's midnight, P.03 one day at a time up to today, each request on a fresh session.
        /// Rows are written after each request; on any exception the queued rows are still written
        /// and the method returns without throwing, and finally always sends the break.
        /// </summary>
        private void GetP0xProfile(System.DateTime dtArc, byte profileNum)
        {
            if (profileNum != 2 && profileNum != 3)
                return;
            try
            {
                if (dtArc == DateTime.MinValue)
                {
                    if (profileNum == 2)
                        dtArc = MeterDevice.GetLastDataBilling(IdDevice, PortID);
                    else
                        dtArc = MeterDevice.GetLastDataQualityParam(IdDevice, PortID, 2);
                }

                if (profileNum == 2 && dtArc.Date >= DateTime.Today && startDate.Date < dtArc.Date)
                {
                    WWErrors.ToConsole(CommonResource.cReadNotNeeded);
                    return;
                }

                // Both early exits log cReadNotNeeded without sending anything; e.g. a P.03 point
                // stored at 10:00 is not read again before 10:15.
                if (profileNum == 3 && dtArc.AddMinutes(15) > DateTime.Now)
                {
                    WWErrors.ToConsole(CommonResource.cReadNotNeeded);
                    return;
                }

                DateTime dt = DateTime.MinValue;
                while (dtArc <= DateTime.Today)
                {
                    HandShakeRemoute(Repeat);

                    if (!handshake)
                        return;

                    // Sent as a plain line before P1 and R5; HandShakeRemoute may already have
                    // sent the same message when _timeReaded was clear.
                    if (!SendCommand(ACK + "0" + needSpeedChar.ToString() + "1", "", ref Buf, ref bufLen))
                    {
                        WWErrors.ToConsole(this.Capt + ": Command error 0" + needSpeedChar.ToString() + "1");
                        return;
                    }

                    if (!SendPwd())
                    {
                        WWErrors.ToConsole(this.Capt + ": " + CommonResource.logHandshakeWrongPass);
                        return;
                    }

                    // The start carries hours and minutes only for P.03; for P.02 it is the date
                    // with 0000. P.03's stop is 23:59 of the start day, so a 14:30 start requests
                    // 14:30 to 23:59.
                    string start = DateTimeToHexStr(dtArc, profileNum == 3);

                    string stop;
                    if (profileNum == 2)
                        stop = DateTimeToHexStr(System.DateTime.Today, false);
                    else
                    {
                        stop = DateTimeToHexStr(dtArc.Date.AddDays(1).AddMinutes(-1), true);
                    }
                    WWErrors.ToConsole(this.Capt + ": " + CommonResource.cGetDataWith + " " + dtArc.ToString(MainVar.cDT));

                    // Caps the channel count at 16, the size of chCfgChars.
                    int baseN = 16;
                    if (SendCommand("R5", string.Format("P.0{0}({1};{2})", profileNum, start, stop), ref Buf, ref bufLen))//период
                    {
                        // The session is ended as soon as the reply is in Buf; parsing and
                        // database work need no meter, and the next pass handshakes again.
                        SendCloseSession();

                        int amountParams = 4;

                        string[] chCfgChars = new string[16];

                        if (arcQuery == null)
                            arcQuery = new List<string>();

                        int intv = 0;

                        // profNum is the 1-based number of the next line to take from Buf; each
                        // branch that consumes a line advances it.
                        int profNum = 1;
                        while (true)
                        {
                            string strM = GetLineByNum(this.Buf, this.bufLen, profNum);

                            if (strM == "")
                            {
                                // A P.03 reply of exactly 12 chars has no CR LF line, so its text
                                // after STX is used as the first line.
                                if (profileNum == 3 && profNum == 1 && this.bufLen == 12)
                                {
                                    strM = new string(Buf, 0, bufLen).TrimStart(new char[] { '\u0002' });
                                }
                                else
                                {
                                    break;
                                }
                            }

                            profNum++;

                            // An error reply on the first line means no data for this range; it is
                            // logged and parsing stops.
                            if (profNum == 2 && (strM.StartsWith(string.Format("P.0{0}(ERR", profileNum)) || strM.StartsWith("(ERROR")))
                            {
                                WWErrors.ToConsole(this.Capt + ": " + CommonResource.cNoDataFor + " " + dtArc.ToString(MainVar.cDT));
                                break;
                            }

                            // A header line holds the start time in value 1, the interval in value
                            // 3, the channel count in value 4, and one pair per channel whose
                            // first member, at values 5, 7, 9 and on, is the channel id.
                            if (strM.StartsWith(string.Format("P.0{0}(", profileNum)))
                            {
                                amountParams = BufToInt(strM, 4);

                                if (profileNum == 2)
                                {
                                    //проверить где накладка заголовков
                                    for (int i = 1; i <= amountParams; i++)
                                    {
                                        // amountParams is cut to the last channel whose id is
                                        // present: with 4 declared but ids only at values 5 and 7,
                                        // it becomes 2.
                                        if (BufToStr(strM, i * 2 + 3) == "")
                                        {
                                            amountParams = i - 1;
                                            break;
                                        }
                                    }

                                    //если строка не полная, то объединяем ее со следующей
                                    while (BufToStr(strM, amountParams * 2 + 4) == "" && strM.Split(new char[] { ')' }).Length - 1 < amountParams * 2 + 4)
                                    {
                                        // The header needs amountParams*2+4 closing parentheses,
                                        // 12 for 4 channels, through the last pair's second member
                                        // at value 12. Following lines are appended until value 12
                                        // exists or enough ')' are counted, and each appended line
                                        // advances profNum.
                                        string nextLine = GetLineByNum(this.Buf, this.bufLen, profNum);
                                        if (nextLine == "")
                                            break;
                                        strM += nextLine;
                                        profNum++;
                                    }
                                }

                                if (amountParams > baseN)
                                {
                                    amountParams = baseN;
                                }

                                // P.02 ids map to register triples and P.03 ids to quality ids. An
                                // id with no match leaves its entry as it was, null for the first
                                // header of a request, and a null entry is skipped when values are
                                // stored.
                                if (profileNum == 2 && !readP02Config(strM, amountParams, chCfgChars))
                                {
                                    throw new Exception(CommonResource.cReadProfileConfigError + ": " + strM);
                                }

                                if (profileNum == 3 && !readQualityChConfig(strM, amountParams, chCfgChars))
                                {
                                    throw new Exception(CommonResource.cReadProfileConfigError + ": " + strM);
                                }
                                intv = BufToInt(strM, 3);

                                // P.02 accepts only daily data (1440) or the device's
                                // meterInterval; anything else throws, which the outer catch turns
                                // into a write of what was queued and a silent return.
                                if (profileNum == 2 && intv != 1440 && intv != meterInterval)
                                {
                                    throw new Exception("Interval error");
                                }

                                // The header time stamps the data line that follows the header.
                                dt = StrToDateTime(BufToStr(strM, 1));

                                strM = GetLineByNum(this.Buf, this.bufLen, profNum);
                                if (strM == "")
                                {
                                    break;
                                }

                                profNum++;
                            }
                            else if (profileNum == 3)
                            {
                                // Later P.03 lines are stamped by adding the interval, e.g. a
                                // 14:30 header with interval 15 gives 14:45 for its second line;
                                // P.02 lines without a header keep the previous dt.
                                dt = dt.AddMinutes(intv);
                            }

                            for (int i = 1; i <= amountParams; i++)
                            {
                                if (!string.IsNullOrEmpty(chCfgChars[i - 1]))
                                {
                                    string ch = chCfgChars[i - 1];

                                    // GetVal takes the i-th parenthesized value of the data line
                                    // and gives 0 when it is missing or empty; rows stamped before
                                    // dtArc are not queued.
                                    double rez = GetVal(strM, i);
                                    #region for P02
                                    if (dtArc <= dt)
                                    {
                                        if (profileNum == 2)
                                        {
                                            // The new query's comma-split fields are compared with
                                            // each queued query's, ignoring field index 2 and
                                            // anything past index 7; if one matches, the new row
                                            // is dropped and the first one queued is kept.
                                            string __query = MainVar.MakeExecSQL("AddToData", idFider.ToString() + "," + "'" + dt.ToString(MainVar.cDTime) + "'" + "," + rez.ToString() + "," + "1,1," + ch + "," + "255,1,0");

                                            string[] __sp = __query.Split(new char[] { ',' });
                                            bool addIt = true;
                                            if (arcQuery != null && arcQuery.Count > 0)
                                            {
                                                foreach (string item in arcQuery)
                                                {
                                                    string[] __i = item.Split(new char[] { ',' });
                                                    if ((__sp[0] == __i[0]) && (__sp[1] == __i[1]) && (__sp[3] == __i[3]) && (__sp[4] == __i[4]) && (__sp[5] == __i[5]) && (__sp[6] == __i[6]) && (__sp[7] == __i[7]))
                                                    {
                                                        addIt = false;
                                                        break;
                                                    }
                                                }
                                            }
                                            if (addIt)
                                                arcQuery.Add(__query);
                                        }
                                        else if (profileNum == 3)
                                        {
                                            // P.03 rows are queued without a duplicate check, with
                                            // the quality id from loadQualityParamVocab as the
                                            // parameter.
                                            arcQuery.Add(MainVar.MakeExecSQL("AddToQuality", string.Format("{0},'{1}',{2},{3}", this.idFider, dt.ToString(MainVar.cDTime), chCfgChars[i - 1], rez)));
                                        }
                                    }
                                    #endregion
                                }
                            }
                            if (profileNum == 2)
                            {
                                //здесь комманды только для 1440 11 часть
                                if (intv != 1440)
                                {
                                    // For intervals other than 1440, lines are passed over until
                                    // one starts with the header prefix or lines run out; running
                                    // out ends parsing.
                                    while (!strM.StartsWith(string.Format("P.0{0}(", profileNum)))
                                    {
                                        profNum++;
                                        strM = GetLineByNum(this.Buf, this.bufLen, profNum);

                                        if (strM == "")
                                        {
                                            break;
                                        }
                                    }
                                    if (strM == "")
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        SendCloseSession();
                        throw new Exception(CommonResource.cReadArchiveError);
                    }
                    // A database error here is only logged, and the queue is cleared only after a
                    // successful write, so rows that failed are sent again with the next pass's
                    // batch.
                    try
                    {
                        if (arcQuery != null && arcQuery.Count > 0)
                        {
                            DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                            queryResult = arcQuery.ToArray();

                            ExecSqls();
                            arcQuery.Clear();
                        }
                    }
                    catch (Exception exp)
                    {
                        WWErrors.ToConsole(Capt + ": " + CommonResource.cBdWriteError, exp);
                    }

                    // P.02 covered the whole range in one request, so its loop ends after one
                    // pass; P.03 moves to midnight of the next day.
                    if (profileNum == 2)
                        break;

                    dtArc = dtArc.Date.AddDays(1);
                }
                return;
            }
            catch (Exception)
            {
                // Any exception, such as a failed handshake or a rejected interval, ends the read
                // quietly after writing whatever is queued; an error during that write is
                // swallowed too.
                try
                {
                    if (arcQuery.Count > 0)
                    {
                        DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                        queryResult = arcQuery.ToArray();

                        ExecSqls();
                    }
                }
                catch{}
                return;
            }
            finally
            {
                SendCloseSession();
            }
        }

        /// <summary>
        /// Reads instantaneous values from a fresh data readout and writes them as AddToData and
        /// AddToQuality rows stamped with the current time. It sends its own sign-on line beginning
        /// "/2" instead of "/?", needs a reply starting with /MCS (case-sensitive here), and
        /// requests the readout with mode digit 0. If any of entries 0 to 15 yields a value,
        /// missing entries 0 to 5 are derived from products of others and quality rows are added.
        /// </summary>
        void GetMeashurement()
        {
            // A session left open by another reader is ended first, since this method sends its
            // own sign-on.
            if (handshake)
                SendCloseSession();

            ClearInputDataExt(true, true, 2000);
            string cmd = "/2" + this.nCall + "!" + '\r' + '\n';

            if (useDump)
                WWErrors.ToConsole("S-> " + PrepareBufToLog(cmd.ToCharArray(), cmd.Length));
            comPort.Write(false, WriteTimeout, 0, Convert7to8(Encoding.GetEncoding(Device.CodePage).GetBytes(cmd)));
            cmd = readLine(ReadTimeout);
            if (useDump)
                WWErrors.ToConsole("R<- " + PrepareBufToLog(cmd.ToCharArray(), cmd.Length));
            if (!cmd.StartsWith("/MCS"))
            {
                return;
            }

            // The reply stays in BufT1, replacing any readout that LoadCurrent would otherwise
            // reuse.
            bool bNN = SendCommand(ACK + "0" + needSpeedChar.ToString() + "0", "", ref BufT1, ref bufLenT1);

            SendCloseSession();

            bool bPowerOK = false;
            if (bNN)
            {
                // Entries 0 to 12 are register codes read as "<code>.7.0"; entries 13 to 15 are
                // the fallback codes for the three angle readings; entries 16 and 17 are only
                // checked for being non-zero. ToString renders each byte in decimal, not hex, and
                // p[i] receives the value found for entry i.
                byte[] regs = { 0x15, 0x29, 0x3D, 0x1D, 0x31, 0x45, 0x1F, 0x33, 0x47, 0x20, 0x34, 0x48, 0x0E, 0x21, 0x35, 0x49, 0x0A, 0x14 };

                double[] p = new double[18];

                DateTime dt = DateTime.Now;
                int ta = 0;

                int tm = 0;

                List<string> zarr = new List<string>();
                // The factors default to 1, so a missing angle leaves its derived product
                // unscaled.
                double ksinFa = 1, ksinFr1 = 1, ksinFr2 = 1;

                for (int i = 0; i < regs.Length; i++)
                {
                    if (regs[i] != (byte)0)
                    {
                        string strM = "";
                        if (i <= 12)
                        {
                            byte regcode = regs[i];
                            strM = GetValByName(this.BufT1, this.bufLenT1, regcode.ToString() + ".7.0");
                            if (strM != "")
                                bPowerOK = true;

                            ta = 0;
                            tm = regs[i];
                        }
                        else if (i >= 13 && i <= 15)
                        {
                            byte tmp = regs[i];

                            if (i == 13)
                                strM = GetValByName(this.BufT1, bufLenT1, "81.7.4");
                            else if (i == 14)
                                strM = GetValByName(this.BufT1, bufLenT1, "81.7.15");
                            else if (i == 15)
                                strM = GetValByName(this.BufT1, bufLenT1, "81.7.26");

                            // An angle is read in degrees and stored as read, while its cosine
                            // becomes the factor, e.g. 60 gives 0.5. Without an angle, the entry's
                            // own .7.0 register is taken as the factor and converted back to
                            // degrees for storage, e.g. 0.5 stores 60.
                            if (strM != "")
                            {
                                double fi;
                                if (double.TryParse(strM, out fi))
                                {
                                    bPowerOK = true;
                                    if (i == 13)
                                    {
                                        ksinFa = Math.Cos(fi * Math.PI / 180);
                                    }
                                    else if (i == 14)
                                    {
                                        ksinFr1 = Math.Cos(fi * Math.PI / 180);
                                    }
                                    else if (i == 15)
                                    {
                                        ksinFr2 = Math.Cos(fi * Math.PI / 180);
                                    }
                                }
                            }
                            else
                            {
                                strM = GetValByName(this.BufT1, bufLenT1, tmp.ToString() + ".7.0");

                                double kf;
                                if (strM != "" && double.TryParse(strM, out kf))
                                {
                                    bPowerOK = true;
                                    if (i == 13)
                                    {
                                        ksinFa = kf;
                                    }
                                    else if (i == 14)
                                    {
                                        ksinFr1 = kf;
                                    }
                                    else if (i == 15)
                                    {
                                        ksinFr2 = kf;
                                    }

                                    strM = (Math.Acos(kf) * 180 / Math.PI).ToString();
                                }
                            }
                            if (i == 13)
                            {
                                ta = 40;
                            }
                            else if (i == 14)
                            {
                                ta = 51;
                            }
                            else if (i == 15)
                            {
                                ta = 62;
                            }

                            tm = 81;
                        }
                        else
                        {
                            strM = "";
                            tm = 81;
                            if (i == 16)
                            {
                                ta = 10;
                                strM = GetValByName(this.BufT1, bufLenT1, "81.7.1");
                            }
                            else if (i == 17)
                            {
                                ta = 20;
                                strM = GetValByName(this.BufT1, bufLenT1, "81.7.2");
                            }
                        }

                        // Values not found are skipped and stay 0 in p, which is what triggers the
                        // derived values below.
                        if (strM == "")
                            continue;


                        // A text that is not a number throws here; LoadEnergyParam swallows it, so
                        // nothing from this reading is written.
                        double valRet = double.Parse(strM);
                        p[i] = valRet;
                        zarr.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + "," + "'" + dt.ToString(MainVar.cDTime) + "'" + "," + val2str(valRet) + "," + "1,1," + tm.ToString() + ",7," + ta.ToString() + ",255,0,0"));
                    }
                }
                // Each zero among p[0] to p[2] is replaced by the product of entries 6 and 9 (7
                // and 10, 8 and 11) times its factor over 1000, e.g. 230 * 5 * 0.9 / 1000 = 1.035;
                // p[3] to p[5] use the same products without the factor, giving 1.15. Their
                // register numbers are fixed in the SQL text.
                if (bPowerOK && p[0] == 0)
                {
                    p[0] = p[6] * p[9] * ksinFa / 1000;
                    zarr.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + "," + "'" + dt.ToString(MainVar.cDTime) + "'" + "," + val2str(p[0]) + "," + "1,1,21,7,0,255,0,0"));
                }
                if (bPowerOK && p[1] == 0)
                {
                    p[1] = p[7] * p[10] * ksinFr1 / 1000;
                    zarr.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + "," + "'" + dt.ToString(MainVar.cDTime) + "'" + "," + val2str(p[1]) + "," + "1,1,41,7,0,255,0,0"));
                }
                if (bPowerOK && p[2] == 0)
                {
                    p[2] = p[8] * p[11] * ksinFr2 / 1000;
                    zarr.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + "," + "'" + dt.ToString(MainVar.cDTime) + "'" + "," + val2str(p[2]) + "," + "1,1,61,7,0,255,0,0"));
                }
                if (bPowerOK && p[3] == 0)
                {
                    p[3] = p[6] * p[9] / 1000;
                    zarr.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + "," + "'" + dt.ToString(MainVar.cDTime) + "'" + "," + val2str(p[3]) + "," + "1,1,29,7,0,255,0,0"));
                }
                if (bPowerOK && p[4] == 0)
                {
                    p[4] = p[7] * p[10] / 1000;
                    zarr.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + "," + "'" + dt.ToString(MainVar.cDTime) + "'" + "," + val2str(p[4]) + "," + "1,1,49,7,0,255,0,0"));
                }
                if (bPowerOK && p[5] == 0)
                {
                    p[5] = p[8] * p[11] / 1000;
                    zarr.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + "," + "'" + dt.ToString(MainVar.cDTime) + "'" + "," + val2str(p[5]) + "," + "1,1,69,7,0,255,0,0"));
                }
                // Quality ids 19 to 21 use sqrt(1 - f * f) in place of the factor f: with f = 0.8
                // and the product 230 * 5, that is 1150 * 0.6 / 1000 = 0.69.
                if (bPowerOK)
                {
                    double val = p[6] * p[9] * Math.Sqrt(1 - ksinFa * ksinFa) / 1000;

                    zarr.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + "," + "'" + dt.ToString(MainVar.cDTime) + "'" + ",19," +
                        val2str(val)));

                    val = p[7] * p[10] * Math.Sqrt(1 - ksinFr1 * ksinFr1) / 1000;
                    zarr.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + "," + "'" + dt.ToString(MainVar.cDTime) + "'" + ",20," +
                        val2str(val)));

                    val = p[8] * p[11] * Math.Sqrt(1 - ksinFr2 * ksinFr2) / 1000;
                    zarr.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + "," + "'" + dt.ToString(MainVar.cDTime) + "'" + ",21," +
                        val2str(val)));
                    //Достаем параметры качества электроэнергии
                    double U = double.NaN, I = double.NaN, Iabs = double.NaN, F = double.NaN;


                    // Values from 16.7.0, 3.7.0 and 13.7.0 become quality ids 22, 23 and 25 when
                    // they parse; id 24 is the square root of the sum of the squares of the first
                    // two and is written only when both parse, e.g. 3 and 4 give 5.
                    string qVal = GetValByName(this.BufT1, bufLenT1, "16.7.0");
                    if (!string.IsNullOrEmpty(qVal) && double.TryParse(qVal, out U))
                    {
                        zarr.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + "," + "'" + dt.ToString(MainVar.cDTime) + "'" + ",22," +
                          val2str(U)));
                    }

                    qVal = GetValByName(this.BufT1, bufLenT1, "3.7.0");
                    if (!string.IsNullOrEmpty(qVal) && double.TryParse(qVal, out I))
                    {
                        zarr.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + "," + "'" + dt.ToString(MainVar.cDTime) + "'" + ",23," +
                          val2str(I)));
                    }

                    if (!double.IsNaN(U) && !double.IsNaN(I))
                    {
                        Iabs = Math.Sqrt(U * U + I * I);
                        zarr.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + "," + "'" + dt.ToString(MainVar.cDTime) + "'" + ",24," +
                          val2str(Iabs)));
                    }

                    qVal = GetValByName(this.BufT1, bufLenT1, "13.7.0");
                    if (!string.IsNullOrEmpty(qVal) && double.TryParse(qVal, out F))
                    {
                        zarr.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + "," + "'" + dt.ToString(MainVar.cDTime) + "'" + ",25," +
                          val2str(F)));
                    }
                }
                // Rows are written even when bPowerOK is false; in that case they can only be the
                // 81.7.1 and 81.7.2 rows.
                queryResult = zarr.ToArray();

                ExecSqls();
            }
        }

        /// <summary>
        /// Formats with len decimals, then trims trailing zeros and a trailing point: with a
        /// culture that uses '.', 1.5 gives "1.5", 2 gives "2" and 0.000001 gives "0".
        /// </summary>
        private string val2str(double v, int len = 5)
        {
            return v.ToString(string.Format("F{0}", len)).TrimEnd('0').TrimEnd('.');
        }

        /// <summary>
        /// Only ends an open meter session; the port itself is left as it is.
        /// </summary>
        public override void Close()
        {
            SendCloseSession();
        }

        /// <summary>
        /// Writes the break frame SOH 'B' '0' ETX and a fixed check byte through Convert7to8,
        /// without reading a reply. handshake is cleared before the write, so even a failed write
        /// marks the session as closed and later calls send nothing until the next handshake.
        /// </summary>
        void SendCloseSession()
        {
            if (handshake && needclose)
            {
                handshake = false;
                try
                {
                    comPort.Write(useDump, WriteTimeout, DelayHD, Convert7to8((byte)SOH, (byte)'B', (byte)'0', (byte)ETX, (byte)113));
                }
                catch { }
            }
        }

        /// <summary>
        /// Finds "/ISK" in the identification and maps the next char '0' to '9' to 300 up to 115200
        /// baud, storing the same digit in needSpeedChar; e.g. "/ISK6" gives 19200 and '6'. No
        /// "/ISK", any other char, or a line ending right after it gives 9600 with '5'.
        /// </summary>
        uint StrNumToBoudRate(string strM)
        {
            try
            {
                int idx = strM.IndexOf("/ISK");
                char speed = '#';
                if (idx >= 0)
                {
                    speed = strM[idx + 4];
                }

                switch (speed)
                {
                    case '0':
                        needSpeedChar = '0';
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
                        return 38400u;

                    case '8':
                        needSpeedChar = '8';
                        return 57600u;

                    case '9':
                        needSpeedChar = '9';
                        return 115200u;
                }
            }
            catch 
            { }

            needSpeedChar = '5';
            return 9600u;
        }

        /// <summary>
        /// Builds a request time: one flag char, '1' when dt falls in daylight saving time for the
        /// local zone and '0' otherwise, then decimal YYMMDD and either hhmm or "0000". Example: a
        /// standard-time stamp at 09:05 gives '0', six date digits and "0905", 11 chars, the length
        /// StrToDateTime reads from index 1.
        /// </summary>
        private string DateTimeToHexStr(DateTime dt, bool tm)
        {
            char vl = (dt.IsDaylightSavingTime()) ? '1' : '0';

            string res = (dt.Year - 2000).ToString();
            if (res.Length == 1)
                res = "0" + res;

            string res1 = dt.Month.ToString();
            if (res1.Length == 1)
                res1 = "0" + res1;

            string res2 = dt.Day.ToString();
            if (res2.Length == 1)
                res2 = "0" + res2;


            if (tm)
            {
                string res3 = dt.Hour.ToString();
                if (res3.Length == 1)
                    res3 = "0" + res3;

                string res4 = dt.Minute.ToString();
                if (res4.Length == 1)
                    res4 = "0" + res4;

                return vl + (res) + (res1) + (res2) + (res3) + (res4);
            }
            else
                return vl + (res) + (res1) + (res2) + "0000";
        }

        /// <summary>
        /// Returns line n, counted from 1, without its CR LF, scanning from index 1 so the leading
        /// STX is skipped. Line n ends at the n-th CR LF, so a trailing part with no CR LF after
        /// it, such as the text before ETX, is never returned, and fewer than n lines give "".
        /// Example: STX "A" CR LF "B" CR LF ETX gives "A" for 1, "B" for 2 and "" for 3.
        /// </summary>
        string GetLineByNum(char[] buf, int buflen, int n)
        {
            string strRet = "";
            int c = 0;
            int j = 1; //индекс начала строки
            for (int i = j; i < buflen; i++)
            {
                if (buf[i] == '\r' && buf[i + 1] == '\n')
                {
                    c++;
                    if (c < n)
                        j = i;
                }

                if (c == n)
                {
                    if (buf[j] == '\r')
                        j += 2;
                    strRet = new string(buf, j, i - j);
                    return strRet;
                }
            }

            return strRet;
        }

        /// <summary>
        /// Returns the first value after "name(" in buf, up to the first ')', '*' or space; "" when
        /// the name is absent, the value is empty or the buffer ends first. With startLine the name
        /// must follow CR LF, or else STX. Example: "21.7.0(12.5*kW)" gives "12.5".
        /// </summary>
        string GetValByName(char[] buf, int buflen, string name, bool startLine = false)
        {
            if (name == "") return "";
            name += "(";
            string _start = null;
            if (startLine)
            {
                _start = STX + name;
                name = CR + LF + name;
            }

            string _buf = new string(buf, 0, buflen);

            int idx = _buf.IndexOf(name);

            if (idx < 0 && !string.IsNullOrEmpty(_start))
            {
                name = _start;
                idx = _buf.IndexOf(name);
            }

            if (idx >= 0)
            {
                string retStr = "";
                int z = idx + name.Length;
                while (_buf[z].ToString() != ")" && _buf[z].ToString() != "*")
                {
                    retStr += _buf[z].ToString();
                    z++;

                    if (z >= _buf.Length)
                        return "";

                    if (_buf[z].ToString() == ")" || _buf[z].ToString() == "*" || _buf[z].ToString() == " ")
                    {
                        return retStr;
                    }
                }
            }
            else
                return "";

            return "";
        }

        /// <summary>
        /// return value <param name="name"></param> from data buf <param name="rez"></param>
        /// </summary>
        /// <param name="rez">date buffer (rez)</param>
        /// <param name="name">value name</param>
        private string GetValByName(string rez, string name, int vNum = 1)
        {
            // vNum picks a value counted from the one right after the name: "2.6.0*03(A)(B)" gives
            // "A" for 1 and "B" for 2. A name found at index 0 counts as absent because the tests
            // use i > 0.
            if (name == "") return "";
            name += "(";
            int i = rez.IndexOf(name);
            int j = 0;

            if (i > 0 && vNum > 1)
            {
                while (i > 0 && vNum-- > 0)
                {
                    i = rez.IndexOf('(', i + 1);
                }

                j = i + 1;
            }

            if (i > 0)
            {
                string retStr = "";
                if (j == 0)
                    j = i + name.Length;

                while (rez[j] != ')' && rez[j] != '*')
                {
                    retStr += rez[j];
                    j++;

                    if (j >= rez.Length)
                        return "";

                    if (rez[j] == ')' || rez[j] == '*' || rez[j] == ' ')
                    {
                        return retStr;
                    }
                }
            }
            else
                return "";

            return "";
        }

        /// <summary>
        /// Returns the valNum-th parenthesized value of valStr as a double; empty parentheses, too
        /// few values or a value with no closing ')' give 0, and a non-numeric value throws.
        /// Example: "(1.5)(2)" with valNum 2 gives 2.
        /// </summary>
        private double GetVal(string valStr, int valNum)
        {
            double rez = 0;
            string v = "";
            int c = 0; int n = 0;

            while (c < valNum)
            {
                if (valStr[n] == '(') c++;
                n++;
                if (c == valNum)
                {
                    while (valStr[n] != ')')
                    {
                        v += valStr[n];
                        n++;
                        if (n >= valStr.Length)
                            return 0;
                        if (valStr[n] == ')')
                        {
                            return double.Parse(v);
                        }
                    }
                }
                if (n >= valStr.Length)
                {
                    return rez;
                }
            }
            return rez;
        }

        /// <summary>
        /// Копирование данных из <param name="sBuf"/>
        /// в скобках значения нумеруются с 1
        /// </summary>
        /// <param name="num"></param>
        private string BufToStr(string sBuf, int num)
        {
            // A missing value, or one with no ')' after it, gives "": the negative Substring
            // length throws and is caught. Example: "(a)(bc)" with num 2 gives "bc".
            try
            {
                int idx = -1;

                for (int i = 0; i < num; i++)
                {
                    idx = sBuf.IndexOf('(', idx + 1);
                    if (idx < 0)
                        return "";
                }

                int idxE = sBuf.IndexOf(')', idx + 1);

                return sBuf.Substring(idx + 1, (idxE - idx - 1));
            }
            catch { return ""; }
        }

        /// <summary>
        /// Maps each channel id of a P.01 header (values 5, 7, 9 and on) to a register number in
        /// chCfg: 1 to 4 for ids ending .29.0 or .5.0, and -1 to -4 for .8.0 ids, with 15.x counted
        /// as 1; e.g. "(1-0:2.5.0)" gives 2. It stops at the first missing id and returns true, and
        /// ids matching none of these leave their entry unchanged; only an exception returns false.
        /// </summary>
        bool readChConfig(string str, int ch_count, int[] chCfg)
        {
            try
            {
                for (int i = 0; i < ch_count; i++)
                {
                    string _ch = BufToStr(str, i * 2 + 5);
                    if (_ch == "")
                        return true;

                    _ch = "(" + _ch + ")";

                    if (_ch.Contains("(1-0:1.29.0)") || _ch.Contains("(1-0:15.29.0)"))
                        chCfg[i] = 1;
                    else if (_ch.Contains("(1-0:2.29.0)"))
                        chCfg[i] = 2;
                    else if (_ch.Contains("(1-0:3.29.0)"))
                        chCfg[i] = 3;
                    else if (_ch.Contains("(1-0:4.29.0)"))
                        chCfg[i] = 4;
                    else if (_ch.Contains("(1-0:1.5.0)"))
                        chCfg[i] = 1;
                    else if (_ch.Contains("(1-0:2.5.0)"))
                        chCfg[i] = 2;
                    else if (_ch.Contains("(1-0:3.5.0)"))
                        chCfg[i] = 3;
                    else if (_ch.Contains("(1-0:4.5.0)"))
                        chCfg[i] = 4;
                    else if (_ch.Contains("(1-0:1.8.0)") || _ch.Contains("(1-0:15.8.0)"))
                        chCfg[i] = -1;
                    else if (_ch.Contains("(1-0:2.8.0)"))
                        chCfg[i] = -2;
                    else if (_ch.Contains("(1-0:3.8.0)"))
                        chCfg[i] = -3;
                    else if (_ch.Contains("(1-0:4.8.0)"))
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
        /// Same walk as readChConfig, but maps ids 1.8.x to 4.8.x, x from 0 to 4, to the text
        /// "a,8,x" that is spliced into the P.02 SQL, with 15.8.x counted as 1.8.x; e.g.
        /// "(1-0:3.8.2)" becomes "3,8,2". Unmatched ids leave their entry as it was.
        /// </summary>
        bool readP02Config(string str, int ch_count, string[] chCfg)
        {
            try
            {
                for (int i = 0; i < ch_count; i++)
                {
                    string _ch = BufToStr(str, i * 2 + 5);
                    if (_ch == "")
                        return true;

                    _ch = "(" + _ch + ")";

                    if (_ch.Contains("(1-0:1.8.0)") || _ch.Contains("(1-0:15.8.0)"))
                        chCfg[i] = "1,8,0";
                    else if (_ch.Contains("(1-0:1.8.1)") || _ch.Contains("(1-0:15.8.1)"))
                        chCfg[i] = "1,8,1";
                    else if (_ch.Contains("(1-0:1.8.2)") || _ch.Contains("(1-0:15.8.2)"))
                        chCfg[i] = "1,8,2";
                    else if (_ch.Contains("(1-0:1.8.3)") || _ch.Contains("(1-0:15.8.3)"))
                        chCfg[i] = "1,8,3";
                    else if (_ch.Contains("(1-0:1.8.4)") || _ch.Contains("(1-0:15.8.4)"))
                        chCfg[i] = "1,8,4";
                    else if (_ch.Contains("(1-0:2.8.0)"))
                        chCfg[i] = "2,8,0";
                    else if (_ch.Contains("(1-0:2.8.1)"))
                        chCfg[i] = "2,8,1";
                    else if (_ch.Contains("(1-0:2.8.2)"))
                        chCfg[i] = "2,8,2";
                    else if (_ch.Contains("(1-0:2.8.3)"))
                        chCfg[i] = "2,8,3";
                    else if (_ch.Contains("(1-0:2.8.4)"))
                        chCfg[i] = "2,8,4";
                    else if (_ch.Contains("(1-0:3.8.0)"))
                        chCfg[i] = "3,8,0";
                    else if (_ch.Contains("(1-0:3.8.1)"))
                        chCfg[i] = "3,8,1";
                    else if (_ch.Contains("(1-0:3.8.2)"))
                        chCfg[i] = "3,8,2";
                    else if (_ch.Contains("(1-0:3.8.3)"))
                        chCfg[i] = "3,8,3";
                    else if (_ch.Contains("(1-0:3.8.4)"))
                        chCfg[i] = "3,8,4";
                    else if (_ch.Contains("(1-0:4.8.0)"))
                        chCfg[i] = "4,8,0";
                    else if (_ch.Contains("(1-0:4.8.1)"))
                        chCfg[i] = "4,8,1";
                    else if (_ch.Contains("(1-0:4.8.2)"))
                        chCfg[i] = "4,8,2";
                    else if (_ch.Contains("(1-0:4.8.3)"))
                        chCfg[i] = "4,8,3";
                    else if (_ch.Contains("(1-0:4.8.4)"))
                        chCfg[i] = "4,8,4";
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the table from quality register names to the parameter ids that P.03 rows pass to
        /// AddToQuality.
        /// </summary>
        private Hashtable loadQualityParamVocab()
        {
            return new Hashtable()
            {
                { "31.25.0", 110} //	Среднеквадратическое значение напряжения фазы L1,
                ,{ "51.25.0", 111 } //Среднеквадратическое значение напряжения фазы L2,
                ,{ "71.25.0", 112 } //Среднеквадратическое значение напряжения фазы L3,
                ,{ "32.25.0", 101 } //	Фазный угол напряжения фазы L1,
                ,{ "52.25.0", 102 } //Фазный угол напряжения фазы L2,
                ,{ "72.25.0", 103} //Фазный угол напряжения фазы L3,
                ,{ "33.25.0", 392} //Коэффициент мощности фазы L1,
                ,{ "53.25.0", 393} //Коэффициент мощности фазы L2,
                ,{ "73.25.0", 394} //Коэффициент мощности фазы L3,
                ,{ "13.25.0", 395} //Суммарный коэффициент мощности,
                ,{ "14.25.0", 125} //Частота
            };
        }

        /// <summary>
        /// For each P.03 channel id, stores the parameter id of the vocabulary name it contains.
        /// All names have the same length, so no name contains another and the Hashtable's order
        /// does not change the result. Missing or unmatched ids leave the entry unchanged, and
        /// GetP0xProfile skips entries that are null. Returns false only if something outside the
        /// inner try throws.
        /// </summary>
        bool readQualityChConfig(string str, int ch_count, string[] chCfg)
        {
            try
            {
                if (qParam == null || qParam.Count <= 0)
                {
                    qParam = loadQualityParamVocab();
                }

                for (int i = 0; i < ch_count; i++)
                {
                    string _ch = BufToStr(str, i * 2 + 5);

                    try
                    {
                        foreach (DictionaryEntry item in qParam)
                        {
                            if (_ch.Contains(item.Key.ToString()))
                            {
                                chCfg[i] = item.Value.ToString();
                                break;
                            }
                        }
                    }
                    catch { chCfg[i] = ""; }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads load profile P.01 one day per request, from the last stored profile point through
        /// today, and writes AddToData rows per channel and interval. Each day reopens the session
        /// with option select and password, requests from dtArc up to the next midnight, ends the
        /// session once the reply is in Buf and parses it offline. Header flags, interval and
        /// channel map decide how values are scaled, carried and stamped. Each day's rows are
        /// written before the next request; any exception ends the session and is rethrown with the
        /// profile error text.
        /// </summary>
        private void GetProfileData()
        {
            stepNum++;
            bool fAu = false;
            bool fGrP = false;
            try
            {
                DateTime dtArc = MeterDevice.GetLastPointProfilV2(IdDevice, PortID);

                // No request is made while the last stored point is less than one meterInterval
                // old, e.g. a point 20 minutes old with a 30-minute interval.
                if (dtArc.AddMinutes(this.meterInterval) > System.DateTime.Now)
                {
                    WWErrors.ToConsole(CommonResource.cReadNotNeeded);
                    return;
                }

                do
                {
                    List<string> arcQueryProfile = new List<string>();

                    DateTime _dt_intval20 = DateTime.MinValue;
                    double rez;
                    // T1 keeps the time of the last stored point, T2 is midnight of the next day,
                    // so one request covers the rest of that day.
                    string T1 = DateTimeToHexStr(dtArc, true);
                    string T2 = DateTimeToHexStr(dtArc.AddDays(1), false);
                    int profNum = 1;

                    HandShakeRemoute(Repeat);

                    if (!handshake)
                        return;

                    if (!SendCommand(ACK + "0" + needSpeedChar.ToString() + "1", "", ref Buf, ref bufLen))
                    {
                        WWErrors.ToConsole(this.Capt + ": Command error 0" + needSpeedChar.ToString() + "1");
                        return;
                    }

                    if (!SendPwd())
                    {
                        WWErrors.ToConsole(this.Capt + ": " + CommonResource.logHandshakeWrongPass);
                        return;
                    }

                    WWErrors.ToConsole(this.Capt + ": " + CommonResource.cGetDataWith + " " +
                        dtArc.ToString(MainVar.cDT + " " + MainVar.cTime));

                    bool Res = SendCommand("R5", "P.01(" + T1 + ";" + T2 + ")", ref Buf, ref bufLen);
                    bool pwrRev = false;
                    if (Res)//период
                    {
                        SendCloseSession();

                        int flagDS200 = 0;

                        int interval = 30;

                        int _point = 1;

                        int amountParams = 4;

                        bool accumulate = false;

                        int idxD = 1;

                        double[] regVals = new double[16];
                        int[] chCfgNums = new int[16];
                        int daySM = 0;

                        while (true)
                        {
                            string strM = GetLineByNum(this.Buf, this.bufLen, profNum);
                            if (strM == "")
                            {
                                break;
                            }
                            profNum++;

                            // An error reply on the first line ends parsing for the day; the empty
                            // batch is still written and the loop moves to the next day.
                            if (profNum == 2 && strM.StartsWith("P.01(ERR"))
                            {
                                WWErrors.ToConsole(Capt + ": " + CommonResource.cNoDataFor + " " + dtArc.ToString(MainVar.cDT));
                                break;
                            }

                            if (strM.StartsWith("P.01("))
                            {
                                amountParams = BufToInt(strM, 4);

                                //проверить где накладка заголовков
                                for (int i = 1; i <= amountParams; i++)
                                {
                                    if (BufToStr(strM, i * 2 + 3) == "")
                                    {
                                        amountParams = i - 1;
                                        break;
                                    }
                                }

                                //если строка не полная, то объединяем ее со следующей
                                while (BufToStr(strM, amountParams * 2 + 4) == "" && strM.Split(new char[] { ')' }).Length - 1 < amountParams * 2 + 4)
                                {
                                    // Same completeness rule as for P.02: 4 channels need 12
                                    // closing parentheses.
                                    string nextLine = GetLineByNum(this.Buf, this.bufLen, profNum);
                                    if (nextLine == "")
                                        break;
                                    strM += nextLine;
                                    profNum++;
                                }

                                if (amountParams > 16)
                                {
                                    amountParams = 16;
                                }

                                if (!readChConfig(strM, amountParams, chCfgNums))
                                {
                                    throw new Exception(CommonResource.cReadProfileConfigError + ": " + strM);
                                }

                                // Value 2 is read as hex status flags. Exactly 0, 8 or 32 give
                                // flagDS200 100 and take daylight saving time from the 0x08 bit; a
                                // missing or unparsable value reads as 0 and also gives 100. Any
                                // other value gives 201. flagDS200 goes into every row.
                                flagDS200 = BufHexToInt(strM, 2);
                                switch (flagDS200)
                                {
                                    case 0:
                                    case 8:
                                    case 32:
                                        IsDaylightSavingTime = (flagDS200 & 8) == 8;
                                        flagDS200 = 100;
                                        break;
                                    default:
                                        flagDS200 = 201;
                                        break;
                                }

                                // A missing or non-positive interval defaults to 30 minutes before
                                // CheckInterval judges it.
                                interval = BufToInt(strM, 3);
                                if (interval <= 0)
                                    interval = 30;

                                if (!CheckInterval(interval))
                                {
                                    throw new Exception("Interval error");
                                }

                                // When the channels include 1.5.0 but not 1.29.0, values of
                                // positive channels are divided by idxD = 60 / interval, e.g. 2
                                // for 30 minutes and 4 for 15. IndexOf > 0 is enough because the
                                // line starts with "P.01(".
                                if (strM.IndexOf("(1-0:1.5.0)") > 0 && strM.IndexOf("(1-0:1.29.0)") <= 0)
                                {
                                    idxD = 60 / interval;
                                }

                                // With a 1.8.0 or 15.8.0 channel present, channels mapped to 0 are
                                // skipped and negative ones become ds200 30 rows.
                                if (strM.IndexOf("(1-0:1.8.0)") > 0 || strM.IndexOf("(1-0:15.8.0)") > 0)
                                {
                                    pwrRev = true;
                                }

                                _dt_intval20 = StrToDateTime(BufToStr(strM, 1));

                                // accumulate holds when flagDS200 is 201 and the header time is
                                // off the interval grid, e.g. 10:07 with interval 30, since 7 % 30
                                // = 7; values are then kept in regVals instead of written. It is
                                // only recomputed when a header is parsed.
                                accumulate = flagDS200 != 100 && (_dt_intval20.Minute % interval > 0 || _dt_intval20.Second > 0);

                                strM = GetLineByNum(this.Buf, this.bufLen, profNum);
                                if (strM == "")
                                {
                                    break;
                                }
                                profNum++;
                            }

                            daySM = 0;
                            DateTime timeMinus1 = _dt_intval20.AddMinutes(-interval);

                            if (MainVar.SummerToWinter(_dt_intval20) && !IsDaylightSavingTime && _dt_intval20.Hour == 3)
                            {
                                daySM = 1;
                            }

                            // In that case at exactly 03:00, the interval start is taken from one
                            // hour later: 03:00 with interval 30 gives 03:30 instead of 02:30.
                            if (MainVar.SummerToWinter(_dt_intval20) && (!this.IsDaylightSavingTime) && _dt_intval20.Hour == 3 &&
                                _dt_intval20.Minute == 0)
                            {
                                timeMinus1 = _dt_intval20.AddHours(1).AddMinutes(-interval);
                            }

                            // _point numbers the interval that ends at the stamp within its day,
                            // from 1: a 10:30 stamp with interval 30 gives timeMinus1 10:00 and
                            // 600 / 30 + 1 = 21, while _pnt numbers the stamp itself, 22. A 00:00
                            // stamp gives timeMinus1 23:30 of the day before and _point 48.
                            _point = ((timeMinus1.Hour * 60) + timeMinus1.Minute) / interval + 1;

                            int _pnt = ((_dt_intval20.Hour * 60) + _dt_intval20.Minute) / interval + 1;


                            int regNum = 0;
                            int ds200 = 29;

                            // Positive channels (ds200 29) are scaled by idxD, added to any
                            // carried value and stored at timeMinus1 with _point, only when readGr
                            // is set. Negative channels (ds200 30) are stored as read at the stamp
                            // with _pnt, only when readGrP is set. Rows earlier than dtArc are
                            // dropped, but the carry for a ds200 29 channel is still cleared.
                            for (int i = 1; i <= amountParams; i++)
                            {
                                if (!pwrRev || chCfgNums[i - 1] != 0)
                                {
                                    ds200 = 29;
                                    regNum = chCfgNums[i - 1];
                                    if (pwrRev && regNum < 0)
                                    {
                                        if (!readGrP)
                                            continue;

                                        regNum = -regNum;
                                        ds200 = 30;
                                    }

                                    if (regNum != 0)
                                    {
                                        if (ds200 == 29)
                                            rez = GetVal(strM, i) / idxD + regVals[regNum - 1];
                                        else
                                            rez = GetVal(strM, i);

                                        if (accumulate)
                                        {
                                            regVals[regNum - 1] = rez;
                                        }
                                        else
                                        {
                                            if (dtArc <= _dt_intval20)
                                            {
                                                if (ds200 == 30)
                                                {
                                                    if (!readGrP)
                                                        continue;
                                                }
                                                else if (!readGr)
                                                    continue;

                                                if (ds200 == 30)
                                                {
                                                    arcQueryProfile.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,{3},{4},{5},255,{6},{7}", this.idFider, _dt_intval20.ToString(MainVar.cDTime), rez, regNum, ds200, daySM, flagDS200, _pnt)));
                                                    fGrP = true;
                                                }
                                                else
                                                {
                                                    arcQueryProfile.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,{3},{4},{5},255,{6},{7}", this.idFider, timeMinus1.ToString(MainVar.cDTime), rez, regNum, ds200, daySM, flagDS200, _point)));
                                                    fAu = true;
                                                }
                                            }
                                            regVals[regNum - 1] = 0;
                                        }
                                    }
                                }
                            }
                            // Each data line moves the stamp on by one interval; the next header
                            // resets it.
                            _dt_intval20 = _dt_intval20.AddMinutes(interval);
                        }

                    }
                    else
                    {
                        SendCloseSession();
                        throw new Exception(CommonResource.cReadComercialError);
                    }

                    // A write error closes the session and is rethrown, which stops the remaining
                    // days. fAu and fGrP are not reset per day, so GetGrOK and GetGrPOK report
                    // whether any day so far queued rows of each kind.
                    try
                    {
                        DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                        queryResult = arcQueryProfile.ToArray();

                        ExecSqls();

                        GetGrOK = fAu;
                        GetGrPOK = fGrP;
                    }
                    catch (Exception ex)
                    {
                        SendCloseSession();
                        string line = Capt + ": " + CommonResource.cBdWriteError;

                        throw WWErrors.CatchException(ex, false, true, line);
                    }

                    // Later days start at midnight; the loop ends once dtArc passes today.
                    dtArc = dtArc.AddDays(1).Date;
                }
                while (dtArc.Date <= DateTime.Today)
                    ;
                return;
            }
            catch (Exception ex)
            {
                SendCloseSession();
                string line = Capt + ": " + CommonResource.logReadProfileError;

                throw WWErrors.CatchException(ex, true, true, line);
            }
            finally
            {
                SendCloseSession();
            }
        }

        /// <summary>
        /// Logs requested by GetLogEventData, in the dictionary's enumeration order; the text is
        /// used only in the dump message.
        /// </summary>
        private static Dictionary<string, string> journals = new Dictionary<string, string>()
        {
            {"P.98", "standard"},
            {"P.51", "comunication"},
            {"P.52", "power outage"},
            {"P.53", "power quality"}
        };

        /// <summary>
        /// Decides whether a log line is stored and which parenthesized value holds its event code.
        /// A line starting with P.98 returns 0 with the code at value 9. Lines starting with P.51,
        /// P.52 or P.53 return the number in chars 2 and 3, e.g. "P.52(" gives 52; 51 and 52 put
        /// the code at value 7, 53 at value 9. Any other line returns -1 and is not stored.
        /// </summary>
        private int GetJournalIdx(string line, out int valIdx)
        {
            valIdx = 9;//по умолчанию

            if (line.StartsWith("P.98"))
            { return 0; }

            for (int i = 0; i < journals.Count; i++)
            {
                string lin = line;
                KeyValuePair<string, string> ke = journals.ElementAt(i);

                if (lin.StartsWith(ke.Key))
                {
                    int val;
                    if (int.TryParse(line.Substring(2, 2), out val))
                    {
                        if (val == 51 || val == 52)
                        {
                            valIdx = 7;
                        }
                        return val;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Reads each log from the last stored event time up to tomorrow's midnight and writes all
        /// of them in one batch. Each log gets its own session: handshake, option select with mode
        /// 1, password, one R5 request, break. A failed request for any log throws before anything
        /// is written, so nothing from the earlier logs is kept either.
        /// </summary>
        private void GetLogEventData()
        {
            try
            {
                DateTime dtArc = MeterDevice.GetLastDataJurnal(IdDevice, PortID);
                DateTime _dt_intval21 = DateTime.Today;

                int value = 0;
                int valueIdx = 0;
                List<string> arcQueryJurnal = new List<string>();

                int profNum = 1;

                string T1 = DateTimeToHexStr(dtArc, true);
                string T2 = DateTimeToHexStr(System.DateTime.Today.AddDays(1), true);


                HandShakeRemoute(Repeat);

                if (!handshake)
                    return;

                foreach (KeyValuePair<string, string> item in journals)
                {
                    if (useDump)
                        WWErrors.ToConsole("Try to read events '" + item.Value + "' from " + dtArc.ToString(MainVar.cDT));

                    HandShakeRemoute(Repeat);

                    if (!handshake) return;

                    if (!SendCommand(ACK + "0" + needSpeedChar.ToString() + "1", "", ref Buf, ref bufLen))
                    {
                        throw new Exception(this.Capt + ": Command error 0" + needSpeedChar.ToString() + "1");
                    }

                    if (!SendPwd())
                    {
                        throw new Exception(this.Capt + ": " + CommonResource.logHandshakeWrongPass);
                    }

                    bool bb = SendCommand("R5", item.Key + "(" + T1 + ";" + T2 + ")", ref Buf, ref bufLen);

                    if (bb)
                    {
                        profNum = 1;
                        string strM;
                        while (true)
                        {
                            strM = GetLineByNum(this.Buf, this.bufLen, profNum);
                            // Parsing stops at the first empty line, a "!" line or a line
                            // containing "(ERR".
                            if (!(strM != "" && strM != "!" && !strM.Contains("(ERR")))
                            {
                                break;
                            }

                            // The time is value 1 read from its second char, past the flag char.
                            // Events at or before dtArc, all-zero stamps and unknown lines are
                            // skipped, so the last stored event is not written twice.
                            _dt_intval21 = BufToDateTime(BufToStr(strM, 1), 1);

                            if ((_dt_intval21.Year > 2000) && (_dt_intval21 > dtArc) && GetJournalIdx(strM, out valueIdx) >= 0)
                            {
                                // A negative or unreadable code drops the event; the value after
                                // it is the event text, written as SQL null when blank or "0",
                                // otherwise quoted with single quotes doubled.
                                value = BufToInt(strM, valueIdx);
                                if (value >= 0)
                                {
                                    string jName = BufToStr(strM, valueIdx + 1);

                                    arcQueryJurnal.Add(MainVar.MakeExecSQL("AddToLog2", string.Format("{0},'{1}',{2},{3}", this.idFider, _dt_intval21.ToString(MainVar.cDTimeMiSec), value, (string.IsNullOrWhiteSpace(jName) || jName == "0") ? "null" : ("'" + jName.Replace("'", "''") + "'"))));
                                }
                            }
                            profNum++;
                        }
                    }
                    else
                    {
                        throw new Exception(CommonResource.logLoadLogEventDataError);
                    }
                    SendCloseSession();
                }
                try
                {
                    DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                    queryResult = arcQueryJurnal.ToArray();

                    ExecSqls();
                }
                catch (Exception ex)
                {
                    SendCloseSession();
                    string line = Capt + ": " + CommonResource.cReadEventsError;

                    throw WWErrors.CatchException(ex, false, true, line);
                }

                // closing session
                SendCloseSession();
            }
            catch (Exception ex)
            {
                SendCloseSession();
                string line = Capt + CommonResource.logLoadLogEventDataError;

                throw WWErrors.CatchException(ex, true, true, line);
            }
        }

        void GetQualityParams()
        {
            // dtArcP03 is never assigned in this class, so GetP0xProfile always looks up the last
            // stored quality time.
            GetP0xProfile(dtArcP03, 3);
        }

        //загрузка суточных, получасовых и срезов
        public override void LoadProfileData()
        {
            // Reads P.01 on every call; it also raises stepNum, which keeps LoadAutoreadProfile
            // from reading afterwards.
            WWErrors.ToConsole(CommonResource.logLoadProfileData, this);
            GetProfileData();
        }

        public override void LoadAutoreadProfile()
        {
            WWErrors.ToConsole(CommonResource.logLoadAutoreadProfile, this);
            // Reads only if no profile read has run on this object yet.
            if (stepNum == 0)
            {
                GetProfileData();
            }
        }

        /// <summary>
        /// Start points for the profile reads. GetArhiveData sets dtArcP02 to the stored billing
        /// date, so a following P.02 read starts from there.
        /// </summary>
        DateTime dtArcP02 = DateTime.MinValue;
        DateTime dtArcP03 = DateTime.MinValue;

        public override void LoadArchiveData()
        {
            WWErrors.ToConsole(CommonResource.logLoadArchiveData, this);
            // Mode 2 reads P.02 directly; any other mode reads the readout archive and then P.02
            // only if GetArhiveData asked for it. In mode 2, dtArcP02 is looked up once and then
            // kept for the life of the object.
            if (gm_p02mode == 2)
            {
                if (dtArcP02 == DateTime.MinValue)
                {
                    dtArcP02 = MeterDevice.GetLastDataBilling(IdDevice, PortID);
                }

                GetP0xProfile(dtArcP02, 2);
            }
            else
            {
                GetArhiveData();
                if (_needReadP02)
                {
                    GetP0xProfile(dtArcP02, 2);
                }
            }
        }

        //чтение мгновенных значений
        public override void LoadEnergyParam()
        {
            // Any error in the instantaneous read is swallowed without logging, and rows not yet
            // written are lost.
            try
            {
                WWErrors.ToConsole(CommonResource.logLoadEnergyParam, this);
                GetMeashurement();
            }
            catch { }
        }

        //журналы
        public override void LoadLogEventData()
        {
            WWErrors.ToConsole(CommonResource.logLoadLogEventData, this);
            GetLogEventData();
        }

        //журнал качества энергии
        public override void LoadQualityParams()
        {
            WWErrors.ToConsole(CommonResource.logLoadQualityParams, this);

            GetQualityParams();
        }
    }
}
