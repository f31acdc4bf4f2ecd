/*
 * Drives a meter concentrator over a serial port with a character protocol: a wake-up and
 * "/?address!" handshake, then commands sent either as plain lines ending in CR LF or as
 * SOH/STX/ETX frames closed by a BCC byte. LoadArchiveData runs GetArhiveData, which reads one
 * large text table into the shared Buf, bufLen and MainBufStr. For each slave meter linked to this
 * feeder in the database, GetTable cuts that meter's block out of the table, and GetValByName
 * pulls readings by key. The readings become "AddToData" statements in queryResult, which are
 * executed in one batch; readEventData then turns event stamps from the same block into "AddToLog"
 * statements. The handshake flag gates every exchange: HandShakeRemoute sets it, and
 * SendCloseSession or an empty reply clears it, so each session must begin with a handshake.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Data;
using ARM.Properties;

namespace ARM
{
    public class RNDC : MeterDevice
    {
        /// <summary>
        /// Framing characters: SOH opens a command, STX separates the command from its parameter,
        /// ETX ends the frame and is followed by one BCC byte, and ACK or NAK arrive as single-byte
        /// replies.
        /// </summary>
        private const char SOH = '\x01';
        private const char STX = '\x02';
        private const char ETX = '\x03';
        private const char EOT = '\x04';
        private const char ACK = '\x06';
        private const char NAK = '\x15';
        private const char CR = '\x0D';
        private const char LF = '\x0A';
        /// <summary>
        /// Receive buffer filled through SendCommand by GetArhiveData; ReadData allocates it with
        /// 256000 chars the first time it is null, and it is then reused.
        /// </summary>
        private char[] Buf;
        /// <summary>
        /// Number of valid characters in Buf after the last table read; anything past it is left
        /// over from earlier replies.
        /// </summary>
        int bufLen=0;
        /// <summary>
        /// When true, outgoing bytes may get bit 7 set by Convert7to8 and incoming characters are
        /// masked back to 7 bits; when false, bytes pass through unchanged.
        /// </summary>
        bool use8N1 = true;
        /// <summary>
        /// Event stamps equal to this value are treated as empty slots and are not logged by
        /// readEventData.
        /// </summary>
        DateTime dt_empty = new DateTime(1996, 1, 1, 0, 0, 0, 0);
        /// <summary>
        /// Leading flag character of the strings built by DateTimeToHexStr; only BufToDate sets it,
        /// to '1', and nothing here sets it back to '0'.
        /// </summary>
        char isSummerDate = '0';
        /// <summary>
        /// Whole table as a string, kept so that GetMeterVers and GetMeterReadDate can search the
        /// index entries outside the per-meter block.
        /// </summary>
        string MainBufStr = "";

        public RNDC(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            // If the reader has no CallNum column or reading it fails, the call number falls back
            // to an empty string and then to the meter number.
            try
            {
                nCall = myRead["CallNum"].ToString();
            }
            catch
            {
                nCall = "";
            }
            if (nCall == "") nCall = Nmeter;

            // Caption used as the prefix of every log message and exception text from this device.
            capt = "RNDC SN-" + Nmeter;

            deviceType = 1;
        }

        /// <summary>
        /// Builds a printable dump for logging: every character below 0x15 except CR and LF is
        /// replaced, at all its occurrences, by its hex code in angle brackets, so STX becomes
        /// "&lt;02&gt;". Because Replace changes the whole string at once, the loop re-reads the
        /// growing string and moves on to the characters after each inserted code.
        /// </summary>
        private static string ReplaceNotReadChar(char[] buf, int len)
        {
            string ss = new string(buf, 0, len);
            for (int i = 0; i < ss.Length; i++)
            {
                if (ss[i] < 0x15 && ss[i] != '\n' && ss[i] != '\r')
                    ss = ss.Replace(ss[i].ToString(), string.Format("<{0:X2}>", (int)ss[i]));
            }
            return ss;
        }
        /// <summary>
        /// Reads one reply byte by byte. The first byte waits the full timeout, and a lone ACK or
        /// NAK is returned at once as length 1. Otherwise bytes are read with half the timeout
        /// until ETX arrives or the buffer is nearly full, and then one more byte, the BCC, is
        /// read. Any read exception, such as a timeout, ends the loop silently, so the result is
        /// the count gathered so far, 0 if nothing arrived.
        /// </summary>
        private int ReadData(uint tim, ref char[] buffer)
        {
            if (buffer == null)
                buffer = new char[256000];
            int length = 0;
            byte[] lBuf = new byte[1];
            
            try
            {
                comPort.Read(tim, lBuf, 1);
                buffer[0] = (char)lBuf[0];
                length = 1;
                if ((buffer[0] == ACK) || (buffer[0] == NAK))
                    return 1;

                // Stops one slot short of the end so that the byte read after ETX still fits.
                while ((lBuf[0] != ETX) && length < (buffer.Length - 1))
                {
                    comPort.Read(tim / 2, lBuf, 1);
                    buffer[length] = (char)lBuf[0];
                    length++;
                }
                if (lBuf[0] == ETX)
                {
                    comPort.Read(tim / 2, lBuf, 1);
                    buffer[length] = (char)lBuf[0];
                    length++;
                }
            }
            catch
            {
            }

            // The 7-bit mask is applied to the whole array, not just to the first length
            // characters.
            if (length > 0 && use8N1) ConvertChar8to7(ref buffer);
            if (useDump)
            {
                WWErrors.ToConsole("R<- " + ReplaceNotReadChar(buffer, length));
            }

            return length;
        }

        public override void HandShake(int repeat)
        {
            HandShakeRemoute(repeat);
        }

        public override void SetConnectParameters()
        {
        }

        /// <summary>
        /// For each byte, the table is looked up by the low nibble and by the high nibble and the
        /// two entries are XORed; a result of 1 sets bit 0x80. Example: 0x37 gives m_Par[7]=0 and
        /// m_Par[3]=1, XOR 1, so 0xB7 is sent. The output is a new array of the same length, and
        /// the input is not changed.
        /// </summary>
        private byte[] Convert7to8(params byte[] buf)
        {
            byte[] m_Par = new byte[] { 1, 0, 0, 1, 0, 1, 1, 0, 0, 1, 1, 0, 1, 0, 0, 1 };
            byte[] outbuf = new byte[buf.Length];
            for (int l = 0; l < buf.Length; l++)
                if (use8N1)
                    if ((m_Par[buf[l] & 0xf] ^ m_Par[buf[l] >> 4]) == 1)
                        outbuf[l] = (byte)(buf[l] | 0x80);
                    else
                        outbuf[l] = buf[l];
                else
                    outbuf[l] = buf[l];
            return outbuf;
        }

        /// <summary>
        /// Clears bit 7 of every character in the array in place, only when use8N1 is set.
        /// </summary>
        private void ConvertChar8to7(ref char[] buf)
        {
            if (use8N1)
                for (int i = 0; i < buf.Length; i++)
                    buf[i] = (char)(buf[i] & 0x7f);
        }

        /// <summary>
        /// String form of the 7-bit mask: each character is cast to byte, which keeps only its low
        /// 8 bits, and then masked with 0x7F.
        /// </summary>
        private string ConvertStr8to7(string buf)
        {
            if (!use8N1)
                return buf;

            string s = "";
            for (int i = 0; i < buf.Length; i++)
                if (use8N1)
                    s += ((char)((byte)buf[i] & 0x7f)).ToString();
            return s;
        }

        /// <summary>
        /// Does nothing if a session is already open. Otherwise it sends two wake-up bytes, waits
        /// 400 ms, then makes up to repeat attempts, each sending "/?" plus the call number plus
        /// "!\r\n" and reading with twice handHTimeOut. A reply shorter than 15 characters counts
        /// as a failed attempt. A reply without "RNDC" is still accepted after a warning. Any
        /// failure is rethrown through WWErrors.CatchException with the caption and a
        /// connection-error prefix.
        /// </summary>
        public void HandShakeRemoute(int repeat)
        {
            try
            {
                if (handshake)
                    return;

                int i = 0;
                string rez = "";
                comPort.Write(WriteTimeout, DelayHD, Convert7to8(0x37, 0x37));
                System.Threading.Thread.Sleep(400);
                while (i < repeat)
                {
                    // A one-digit call number becomes two digits, so "5" is sent as "/?05!\r\n";
                    // after the first pass the length is 2, so the padding happens only once.
                    if (nCall.Length == 1) nCall = "0" + nCall;

                    rez = "/?" + nCall + "!\r\n";
                    comPort.Write(WriteTimeout, DelayHD, Convert7to8(Encoding.GetEncoding(Device.CodePage).GetBytes(rez)));
                    System.Threading.Thread.Sleep(200);
                    try
                    {
                        rez = ConvertStr8to7(comPort.Read(handHTimeOut * 2));
                        if (rez.Length < 15)
                            throw new Exception(CommonResource.cHandshakeFail + rez);

                        if (rez.IndexOf("RNDC") < 0)
                        {
                            WWErrors.ToConsole("Счетчик прислал - " + rez);
                            WWErrors.ToConsole(String.Format("Предупреждение. Неизвестный тип счетчика. Будет использован протокол RNDC."));
                        }
                        else
                        {
                            WWErrors.ToConsole(rez);
                        }
                        break;
                    }
                    catch
                    {
                        i++;
                    }
                }
                // All attempts failed; with repeat 0 the loop never runs and this throws as well,
                // since i equals 0.
                if (i == repeat)
                    throw new Exception(CommonResource.cHandshakeNoAnswer + rez);

                handshake = true;
            }
            catch (Exception ex)
            {
                string s = Capt + CommonResource.cConnectionError;
                throw WWErrors.CatchException(ex, true, true, s);
            }
        }

        /// <summary>
        /// XOR of every character from index 1 onward, masked to 7 bits after each step, so the
        /// leading SOH is left out. Example: "\x01R1\x02" gives 0x52^0x31=0x63, then ^0x02=0x61.
        /// </summary>
        private static byte BCC(string s)
        {
            byte crc = 0;
            for (int i = 1; i < s.Length; i++)
            {
                crc = (byte)(crc ^ (byte)s[i]);
                crc = (byte)(crc & 0x7F);
            }
            return crc;
        }

        /// <summary>
        /// Checks a reply by computing BCC over its first len-1 characters and comparing the result
        /// to the last received character; since BCC skips index 0, the reply's first control
        /// character is not counted.
        /// </summary>
        private static bool isCorrectBCC(char[] iBuf, int len, byte CRC)
        {
            return (BCC(new string(iBuf, 0, len - 1)) == CRC);
        }

        /// <summary>
        /// With an empty index, the command is sent as a plain line ending in CR LF; otherwise it
        /// is framed as SOH command STX index ETX plus BCC, so "P1" with "(00001234)" becomes SOH
        /// P1 STX (00001234) ETX BCC. The reply goes into the Buf passed in, and through ref into
        /// the caller's buffer. The method returns true on ACK, on a correct BCC, or on a reply
        /// ending in ETX, and throws in every other case.
        /// </summary>
        private bool SendCommand(string command, string index, ref char[] Buf, ref int len)
        {
            string data = "";
            if (index == "")
                data = command+"\r\n";
            else
            {
                data = SOH + command + STX + index + ETX;
                data += (char)BCC(data);
            }

            string mes = "";
            byte[] buf = Convert7to8(Encoding.GetEncoding(Device.CodePage).GetBytes(data));

            comPort.Write(WriteTimeout, DelayHD, buf);
            len = ReadData(ReadTimeout, ref Buf);
            // No reply at all means the session is lost, so the handshake flag is cleared and the
            // next call must redo the handshake.
            if (len <= 0)
            {
                handshake = false;
                throw new Exception(CommonResource.cNoDataCommand + command + " " + index + ")");
            }

            if (len == 1 && Buf[0] == ACK)
                return true;
            if (len == 1 && Buf[0] == NAK)
                throw new Exception(CommonResource.cErrorCommand + command + " " + index + CommonResource.cNotSupportedOrRejected);
            // A five-character reply carrying 'B','0' after its first character is the device
            // closing the session.
            if (len == 5 && Buf[1] == 'B' && Buf[2] == '0')
                throw new Exception("Ошибка: На команду  " + command + " " + index + " получена команда разрыва связи");
            if (isCorrectBCC(Buf, len, (byte)Buf[len - 1]))
                return true;
            // A reply whose last character is ETX, meaning the BCC byte never arrived, is
            // accepted, and len is raised by one as if the check byte were present.
            if (((byte)Buf[len - 1]) == ETX)
            {
                len = len + 1;
                return true;
            }

            throw new Exception("Ошибка CRC " + mes);
        }

        /// <summary>
        /// Parses YYMMDD at start, adding 2000 to the year, so "240315" gives 15.03.2024. A '1'
        /// just before start sets isSummerDate. Non-digit characters make int.Parse throw.
        /// </summary>
        private DateTime BufToDate(char[] Buf, int start)
        {
            if (start > 0)
            {
                if (Buf[start - 1] == '1') isSummerDate = '1';
            }

            int y = int.Parse(Buf[start].ToString() + Buf[start + 1].ToString()) + 2000;
            int m = int.Parse(Buf[start + 2].ToString() + Buf[start + 3].ToString());
            int d = int.Parse(Buf[start + 4].ToString() + Buf[start + 5].ToString());
            return new DateTime(y, m, d, 0, 0, 0, 0);
        }

        /// <summary>
        /// Parses hhmmss at start and combines it with the date part of dt, dropping dt's own time.
        /// </summary>
        private DateTime BufToTime(char[] Buf, int start, DateTime dt)
        {
            int h = int.Parse(Buf[start].ToString() + Buf[start + 1].ToString());
            int m = int.Parse(Buf[start + 2].ToString() + Buf[start + 3].ToString());
            int s = int.Parse(Buf[start + 4].ToString() + Buf[start + 5].ToString());
            return new DateTime(dt.Year, dt.Month, dt.Day, h, m, s, 0);
        }

        /// <summary>
        /// Parses the 13-char stamp "fYYMMDDhhmmss": a flag char followed by 2000-based date and
        /// time. Flag '2' converts the value with ToLocalTime. Example:
        /// "1240315083000" is 15.03.2024 08:30:00.
        /// </summary>
        private DateTime BufToDateTime(string Buf, int start)
        {
            int y = int.Parse(Buf[start + 1].ToString() + Buf[start + 2].ToString()) + 2000;
            int m = int.Parse(Buf[start + 3].ToString() + Buf[start + 4].ToString());
            int d = int.Parse(Buf[start + 5].ToString() + Buf[start + 6].ToString());
            int h = int.Parse(Buf[start + 7].ToString() + Buf[start + 8].ToString());
            int mm = int.Parse(Buf[start + 9].ToString() + Buf[start + 10].ToString());
            int ss = int.Parse(Buf[start + 11].ToString() + Buf[start + 12].ToString());
            DateTime dt = new DateTime(y, m, d, h, mm, ss, 0);
            // A DateTime built with this constructor has Kind Unspecified, which ToLocalTime
            // treats as UTC, so flag '2' shifts the stamp by the host's local offset.
            if (Buf[start] == '2') dt = dt.ToLocalTime();
            return dt;
        }

        /// <summary>
        /// Returns the host clock, not a value read from the meter.
        /// </summary>
        public override DateTime GetTime()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// Left-pads the password with zeros to 8 characters, so "1234" becomes "00001234". A
        /// longer password is returned unchanged because m is negative and the loop does not run,
        /// and an empty one gives eight zeros.
        /// </summary>
        private string GetPW()
        {
            if (password != "")
            {
                string lpw = password;
                int m = 8 - password.Length;
                for (int k = 0; k < m; k++)
                {
                    lpw = "0" + lpw;
                }
                return lpw;
            }
            else
                return "00000000";
        }

        // Установка текущего времени
        public override void SetTime(DateTime newTime)
        {
            // A session is opened first; if the handshake flag is still not set, the time is left
            // unchanged without error.
            HandShakeRemoute(Repeat);
            if (!handshake) return;

            try
            {
                // Two seconds are added to the requested time before it is used.
                DateTime iNewTime = newTime.AddSeconds(2);
                char[] Buf = null;
                int len = 0;
                bool is2415 = false;

                // Sends ACK, three further bytes and CR LF, then reads whatever reply arrives
                // within 800 ms; that reply is not checked before the password command.
                comPort.Write(WriteTimeout, DelayHD, Convert7to8(0x06, 0x30, 0x35, 0x31, (byte)CR, (byte)LF));

                len = ReadData(800, ref Buf);
                // Sends the password, padded by GetPW, as the parameter of a framed "P1" command.
                if (!SendCommand("P1", "(" + GetPW() + ")", ref Buf, ref len))
                {
                    WWErrors.ToConsole("Ошибка: Пароль не принят!");
                    throw new Exception("");
                }

                string syear = (iNewTime.Year - 2000).ToString(); ;
                if (syear.Length == 1) syear = "0" + syear;

                string smonth = iNewTime.Month.ToString();
                if (smonth.Length == 1) smonth = "0" + smonth;

                string sday = iNewTime.Day.ToString();
                if (sday.Length == 1) sday = "0" + sday;

                string shour = iNewTime.Hour.ToString();
                if (shour.Length == 1) shour = "0" + shour;

                string sminute = iNewTime.Minute.ToString();
                if (sminute.Length == 1) sminute = "0" + sminute;

                string ssecond = iNewTime.Second.ToString();
                if (ssecond.Length == 1) ssecond = "0" + ssecond;

                if (is2415)
                    WWErrors.ToConsole("Новое время установлено - " + iNewTime.ToString(MainVar.cDTime));
                else
                    throw new Exception("");
            }
            catch (Exception ex)
            {
                // The session is closed before the error is rethrown with the time-sync prefix,
                // and on the success path it is closed after the try block.
                SendCloseSession();
                throw WWErrors.CatchException(ex, true, true, Capt + CommonResource.cSyncTimeError + ex.Message);
            }
            SendCloseSession();
        }

        private void GetMeashurement()
        {

        }

        /// <summary>
        /// Only acts while a session is open. It clears the flag before sending the fixed closing
        /// frame, so a repeated call sends nothing, and later commands need a new handshake.
        /// </summary>
        private void SendCloseSession()
        {
            if (handshake)
            {
                handshake = false;
                comPort.Write(WriteTimeout, DelayHD, Convert7to8((byte)SOH, (byte)'B', (byte)'0', (byte)ETX, 0x71));
            }
        }

        /// <summary>
        /// Picks the table letter from tabNum (1 gives 't', 2 gives 'h', anything else 'c') and
        /// reads "_&lt;letter&gt;tblsize" as the entry count. It then scans the entries with
        /// three-digit indexes, where i=7 gives "007", looking for a "tbladdr" value that contains
        /// the serial. A matching entry whose "tblid" contains "ED" after its first character gives
        /// 1, "ITZ" gives 2, and anything else stops the scan. A later match overwrites an earlier
        /// one, and the default is 1. A missing size value makes int.Parse throw.
        /// </summary>
        private static int GetMeterVers(string strBuf, string mSerial, int tabNum)
        {
            int rez = 1;
            string s = "c";
            if (tabNum == 1) s = "t"; else
                if (tabNum == 2) s = "h";

            int size = int.Parse(GetValByName(strBuf, "_" + s + "tblsize"));
            for (int i = 0; i < size; i++)
            {
                string ss = String.Format("{0}", i.ToString());
                while (ss.Length < 3) ss = "0" + ss;
                if (GetValByName(strBuf, "_" + s + "tbladdr" + ss).IndexOf(mSerial) >= 0)
                {
                    string meterType = GetValByName(strBuf, "_" + s + "tblid" + ss);
                    if (meterType.IndexOf("ED") > 0)
                        rez = 1;
                    else
                        if (meterType.IndexOf("ITZ") > 0)
                            rez = 2;
                        else
                            break;
                }
            }
            return rez;
        }

        /// <summary>
        /// Same table scan as GetMeterVers, but the first entry whose address contains the serial
        /// supplies its "tblrdtime" stamp, parsed by BufToDateTime. defDate is returned when
        /// nothing matches.
        /// </summary>
        private DateTime GetMeterReadDate(string strBuf, string mSerial, DateTime defDate, int tabNum)
        {
            DateTime rez = defDate;
            string s = "c";
            if (tabNum == 1) s = "t"; else
                if (tabNum == 2) s = "h";

            int size = int.Parse(GetValByName(strBuf, "_" + s + "tblsize"));
            for (int i = 0; i < size; i++)
            {
                string ss = String.Format("{0}", i.ToString());
                while (ss.Length < 3) ss = "0" + ss;
                if (GetValByName(strBuf, "_" + s + "tbladdr" + ss).IndexOf(mSerial) >= 0)
                {
                    string meterReadTime = GetValByName(strBuf, "_" + s + "tblrdtime" + ss);
                    rez = BufToDateTime(meterReadTime, 0);
                    break;
                }
            }

            return rez;
        }

        /// <summary>
        /// Reads the whole table once, then handles each slave meter in turn. Tariff values for
        /// archived days and for the current readings are queued as SQL and written per meter, and
        /// then that meter's events are logged. The session is closed when all meters are done or
        /// when a read error aborts the run.
        /// </summary>
        private void GetArhiveData()
        {
            HandShakeRemoute(Repeat);
            if (!handshake) return;

            bool isLoadMonthData = false;

            int metervers = 0;
            try
            {
                // ACK plus "052" is sent unframed; the reply lands in the Buf and bufLen fields.
                if (!SendCommand(ACK + "052", "", ref Buf, ref bufLen))
                {
                    SendCloseSession();
                    throw new Exception(Capt + "Ошибка чтения таблицы с архивными и текущими показаниями");
                }
                // A reply of 30 characters or fewer is treated as an empty table, so the session
                // is closed and nothing is written.
                if (bufLen <= 30)
                {
                    WWErrors.ToConsole(Capt + " Таблица с архивными и текущими показаниями пуста");
                    SendCloseSession();
                    return;
                }

                MainBufStr = new string(Buf, 0, bufLen);
            }
            catch (Exception ex)
            {
                throw new Exception(Capt + "Ошибка чтения таблицы с архивными и текущими показаниями - " + ex);
            }

            IDataReader myRead = null;
            // Selects the meters linked to this feeder as slaves, idMaster equal to idFider, whose
            // meter record has no end date, together with their serial numbers.
            string Sql = @"select l.*,m.idSchet,m.serial from t_FiderLink l, t_schet m where l.idSlave=m.idFiders and m.dt_end is null and l.idMaster=" + idFider.ToString();
            DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);

            myRead = SQLQuery.Select(Sql, DBToolKit.sqlConn, true);
            while (myRead.Read())
            {
                string mSerial = myRead["serial"].ToString();
                int IdSlaveFider = int.Parse(myRead["idSlave"].ToString());
                int idSlaveDevice = int.Parse(myRead["idSchet"].ToString());

                if (mSerial == "") continue;

                int tabLen = 0;
                // Table 2, the 'h' table, holds the archive; GetTable returns this meter's data
                // block, and a length of 0 means the serial was not found or the block had no data
                // lines.
                char[] tab = GetTable(Buf, bufLen, mSerial, ref tabLen, 2);
                if (tabLen <= 0)
                {
                    WWErrors.ToConsole(Capt + " Нет данных по счетчику " + mSerial);
                    continue;
                }

                metervers = GetMeterVers(MainBufStr, mSerial, 2);

                try
                {
                    double[] Energy = new double[4];
                    double[] EnergyP = new double[4];
                    double[] EnergyM = new double[4];
                    double[] SigmaEM = new double[4];

                    // d is the number of whole days since the last stored billing value, so 3.6
                    // days gives 3, and a future date gives -1. Only type 2 meters request
                    // archived days; the others keep d at -1 and write current readings only.
                    DateTime lastTime = GetLastDataBilling(idSlaveDevice);
                    int d = 0;
                    TimeSpan ts = DateTime.Now - lastTime;
                    d = (int)ts.TotalDays;
                    if (d < 0) d = -1;
                    if (metervers == 2)
                    {
                        if (d > 0)
                            WWErrors.ToConsole(Capt + " Счетчик " + mSerial + CommonResource.logRequestArchiveForDate + d.ToString() + " дней");
                    }
                    else
                        d = -1;

                    DateTime dt = DateTime.Now;
                    DateTime outLastTime = dt;

                    // The loop below runs d+2 times (i from d down to -1), and each pass queues at
                    // most 20 statements: four tariffs times five, or five plus five for a type 1
                    // meter. So d=3 gives 100 slots. Clamping d to countEv1 afterwards can only
                    // shrink the need.
                    queryResult = new string[(d + 2) * 20];
                    int szQuery = 0;

                    int numTarif = 4;

                    // Type 1 meters have only tariff set 1 read.
                    if (metervers == 1) numTarif = 1;

                    string buf = new string(tab, 0, tabLen);
                    int countEv1 = 0;
                    // Value "0.1.0" is the index of the newest archive record; d is limited to it
                    // so that no older slot than exists is requested.
                    if (metervers == 2)
                        countEv1 = int.Parse(GetValByName(buf, "0.1.0"));
                    if (d > countEv1) d = countEv1;

                    string strBe = "";

                    // Counts down from the oldest requested record to the newest; i = -1 is the
                    // extra pass for the readings currently on the meter.
                    for (int i = d; i >= -1; i--)
                    {
                        // Values are reset on every pass so that a missing key cannot carry over a
                        // number from the previous date.
                        Energy[0] = EnergyP[0] = EnergyM[0] = SigmaEM[0] = 0;
                        Energy[1] = EnergyP[1] = EnergyM[1] = SigmaEM[1] = 0;
                        Energy[2] = EnergyP[2] = EnergyM[2] = SigmaEM[2] = 0;
                        Energy[3] = EnergyP[3] = EnergyM[3] = SigmaEM[3] = 0;

                        if (i == -1)
                        {
                            // Запись показаний индикатора
                            strBe = "";
                            // Дата съема показаний
                            dt = GetMeterReadDate(MainBufStr, mSerial, outLastTime, 2);

                            if (metervers == 1)
                            {
                                DateTime dtm = new DateTime(dt.Year, dt.Month, 1);
                                WWErrors.ToConsole(Capt + " Счетчик " + mSerial + ". Получение показаний на начало месяца " + dtm.ToString(MainVar.cDT));
                                // Запись показаний на начало месяца
                                string[] lw = new string[4];

                                // The month-start values are stored under "1.8.0*" plus a suffix.
                                // The suffix is taken as the text between "1.8.0*" and the next
                                // '(', so "1.8.0*05(" gives "05", and all four keys are then read
                                // with it.
                                int it = buf.IndexOf("1.8.0*");
                                if (it > 0)
                                {
                                    int it1 = buf.IndexOf('(', it + 6);
                                    string stKst = "";
                                    if (it1 > it)
                                        stKst = buf.Substring(it + 6, it1 - it - 6);

                                    lw[0] = RNDC.GetValByName(buf, "1.8.0*" + stKst);
                                    if (lw[0] == "")
                                    {
                                        WWErrors.ToConsole(Capt + " Счетчик " + mSerial + ". Предупреждение: Значение общего тарифа 1.8.0*" + stKst + " не найдено!");
                                        Energy[0] = 0;
                                    }
                                    else
                                        Energy[0] = double.Parse(lw[0]);
                                    lw[1] = RNDC.GetValByName(buf, "1.8.1*" + stKst);
                                    if (lw[1] == "")
                                        EnergyP[0] = EnergyM[0] = SigmaEM[0] = 0;
                                    else
                                        EnergyP[0] = double.Parse(lw[1]);
                                    lw[2] = RNDC.GetValByName(buf, "1.8.2*" + stKst);
                                    if (lw[2] == "")
                                        EnergyM[0] = SigmaEM[0] = 0;
                                    else
                                        EnergyM[0] = double.Parse(lw[2]);
                                    lw[3] = RNDC.GetValByName(buf, "1.8.3*" + stKst);
                                    // When the fourth value is missing it is derived from the
                                    // others: total 100, first 60 and second 30 give 10.
                                    if (lw[3] == "")
                                        SigmaEM[0] = Energy[0] - (EnergyP[0] + EnergyM[0]);
                                    else
                                        SigmaEM[0] = double.Parse(lw[3]);

                                    // Four rows dated the first of the month in date format,
                                    // differing only in the position argument 0 to 3, followed by
                                    // one row in date-time format with the total formatted F5 and
                                    // interval number 1.
                                    queryResult[szQuery++] = MainVar.MakeExecSQL("AddToData", IdSlaveFider.ToString() + ", '" + dtm.ToString(MainVar.cDT) + "', " + Energy[0].ToString() + ", 1, 1, 1, 8, 0, 255,1,0");
                                    queryResult[szQuery++] = MainVar.MakeExecSQL("AddToData", IdSlaveFider.ToString() + ", '" + dtm.ToString(MainVar.cDT) + "', " + EnergyP[0].ToString() + ", 1, 1, 1, 8, 1, 255,1,0");
                                    queryResult[szQuery++] = MainVar.MakeExecSQL("AddToData", IdSlaveFider.ToString() + ", '" + dtm.ToString(MainVar.cDT) + "', " + EnergyM[0].ToString() + ", 1, 1, 1, 8, 2, 255,1,0");
                                    queryResult[szQuery++] = MainVar.MakeExecSQL("AddToData", IdSlaveFider.ToString() + ", '" + dtm.ToString(MainVar.cDT) + "', " + SigmaEM[0].ToString() + ", 1, 1, 1, 8, 3, 255,1,0");

                                    // Пишем обрезанное по времени значенеия
                                    int iKst = 1;
                                    int ss = 1;
                                    queryResult[szQuery++] = MainVar.MakeExecSQL("AddToData", IdSlaveFider.ToString() + ", '" + dtm.ToString(MainVar.cDTime) + "', " + Energy[0].ToString("F5") + ", 1, 1, " + ss.ToString() + ", 30, 0, 255 , 100, " + iKst.ToString());
                                    isLoadMonthData = true;
                                }
                            }
                            WWErrors.ToConsole(Capt + " " + CommonResource.cMeter + " " + mSerial + ". " + CommonResource.logCurrentReadings);
                        }
                        else
                        {
                            // Вычисление порядкового номера индекса запрашиваемого события ?
                            int ij = countEv1 - i;
                            // Archive slot numbers wrap within 0 to 99: with countEv1=2 and i=5,
                            // ij is -3 and becomes 97, so the key suffix is "*97". A single digit
                            // is zero-padded, so 7 gives "*07".
                            if (ij < 0) ij = 100 + ij;

                            string mes = "*";
                            if (ij < 10)
                                strBe = mes + "0" + ij.ToString();
                            else
                                strBe = mes + ij.ToString();

                            // A missing start stamp, or one made entirely of zeros, marks an
                            // unused slot, and that slot is skipped.
                            string DoubleB = GetValByName(buf, "0.1.2" + strBe);
                            if (DoubleB == "" || DoubleB == "0000000000000") continue;

                            // Дата начала события
                            dt = BufToDateTime(DoubleB, 0);

                            // Если есть в базе, то пропускаем
                            if (lastTime >= dt) continue;

                            // A stamp with a nonzero hour or minute is moved to midnight on the
                            // first day of its month, so 15.03.2024 08:30 becomes 01.03.2024,
                            // while a midnight stamp keeps its day; Date then drops any seconds.
                            if (dt.Hour > 0 || dt.Minute > 0)
                            {
                                if (metervers != 1 && metervers != 2)
                                    continue;

                                dt = new DateTime(dt.Year, dt.Month, 1, 0, 0, 0);
                            }
                            dt = dt.Date;
                            WWErrors.ToConsole(Capt + " Счетчик " + mSerial + ". Получение архивных данных за " + dt.ToString(MainVar.cDT));
                        }

                        // Запись значения счетчиков

                        string[] lw1 = new string[4];
                        // Keys are the tariff-set number plus ".8.0" to ".8.3" plus the slot
                        // suffix, such as "2.8.1*05"; for the current readings the suffix is
                        // empty, so plain "2.8.1" is looked up. Missing values fall back to 0 or
                        // to a derived value, as in the month-start block.
                        for (int ikst = 1; ikst <= numTarif; ikst++)
                        {
                            lw1[0] = RNDC.GetValByName(buf, ikst.ToString() + ".8.0" + strBe);
                            if (lw1[0] == "")
                            {
                                WWErrors.ToConsole(Capt + " Счетчик " + mSerial + ". Предупреждение: Значение общего тарифа " + ikst.ToString() + ".8.0" + strBe + " не найдено!");
                                Energy[ikst - 1] = 0;
                            }
                            else
                                Energy[ikst - 1] = double.Parse(lw1[0]);
                            lw1[1] = RNDC.GetValByName(buf, ikst.ToString() + ".8.1" + strBe);
                            if (lw1[1] == "")
                                EnergyP[ikst - 1] = EnergyM[ikst - 1] = SigmaEM[ikst - 1] = 0;
                            else
                                EnergyP[ikst - 1] = double.Parse(lw1[1]);
                            lw1[2] = RNDC.GetValByName(buf, ikst.ToString() + ".8.2" + strBe);
                            if (lw1[2] == "")
                                EnergyM[ikst - 1] = SigmaEM[ikst - 1] = 0;
                            else
                                EnergyM[ikst - 1] = double.Parse(lw1[2]);
                            lw1[3] = RNDC.GetValByName(buf, ikst.ToString() + ".8.3" + strBe);
                            if (lw1[3] == "")
                                SigmaEM[ikst - 1] = Energy[ikst - 1] - (EnergyP[ikst - 1] + EnergyM[ikst - 1]);
                            else
                                SigmaEM[ikst - 1] = double.Parse(lw1[3]);
                            queryResult[szQuery++] = MainVar.MakeExecSQL("AddToData", IdSlaveFider.ToString() + ", '" + dt.ToString(MainVar.cDTime) + "', " + Energy[ikst - 1].ToString() + ", 1, 1, " + ikst.ToString() + ", 8, 0, 255,1,0");
                            queryResult[szQuery++] = MainVar.MakeExecSQL("AddToData", IdSlaveFider.ToString() + ", '" + dt.ToString(MainVar.cDTime) + "', " + EnergyP[ikst - 1].ToString() + ", 1, 1, " + ikst.ToString() + ", 8, 1, 255,1,0");
                            queryResult[szQuery++] = MainVar.MakeExecSQL("AddToData", IdSlaveFider.ToString() + ", '" + dt.ToString(MainVar.cDTime) + "', " + EnergyM[ikst - 1].ToString() + ", 1, 1, " + ikst.ToString() + ", 8, 2, 255,1,0");
                            queryResult[szQuery++] = MainVar.MakeExecSQL("AddToData", IdSlaveFider.ToString() + ", '" + dt.ToString(MainVar.cDTime) + "', " + SigmaEM[ikst - 1].ToString() + ", 1, 1, " + ikst.ToString() + ", 8, 3, 255,1,0");

                            // Пишем обрезанное по времени значение
                            DateTime dtdd = dt.RoundToNearest(new TimeSpan(0, meterInterval, 0));
                            // Interval number within the day, from the adjusted time: with a
                            // 30-minute interval, 00:00 gives 1 and 12:30 gives 26.
                            int iKst = (dtdd.Hour * 60 + dtdd.Minute) / meterInterval + 1;
                            // For the current readings, the interval row is skipped when the
                            // adjusted time is 5 minutes or more from the read time; the four rows
                            // for that tariff are already queued, and the loop moves to the next
                            // tariff.
                            if (i <= -1)
                            {
                                ts = dtdd - dt;
                                if (Math.Abs(ts.TotalMinutes) >= 5)
                                    continue;
                            }
                            queryResult[szQuery++] = MainVar.MakeExecSQL("AddToData", IdSlaveFider.ToString() + ", '" + dtdd.ToString(MainVar.cDTime) + "', " + Energy[ikst - 1].ToString("F5") + ", 1, 1, " + ikst.ToString() + ", 30, 0, 255 , 100, " + iKst.ToString());
                            isLoadMonthData = true;
                        }
                    }
                    // Запись в таблицу
                    try
                    {
                        DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                        // The whole array, including unused trailing slots, is handed to the batch
                        // executor.
                        SQLQuery.ExecNonQueryNoDEMO(DBToolKit.sqlConn, queryResult);

                        if (showSqls)
                        {
                            foreach (string s in queryResult)
                            {
                                if (!string.IsNullOrEmpty(s))
                                    WWErrors.ToConsole(" SQLS << " + s, this);
                            }
                        }

                        // The success flags are set only when something was queued;
                        // isLoadMonthData is true once any interval row was queued.
                        if (szQuery > 0)
                        {
                            GetAuOK = true;
                            if (isLoadMonthData)
                            {
                                GetGrPOK = true;
                                OnlyCurrent = true;
                            }
                        }
                    }
                    catch
                    {
                        // A database failure is only logged, and the loop goes on to the event log
                        // and to the next meter.
                        WWErrors.ToConsole(Capt + ": Ошибка записи архивных данных в БД по счетчику " + mSerial);
                    }
                }
                catch
                {
                    // A read or parse failure for one meter closes the session and aborts all
                    // meters still to be handled.
                    string mes = Capt + ": Ошибка чтения архивных данных по счетчику " + mSerial;
                    WWErrors.ToConsole(mes);
                    SendCloseSession();
                    throw new Exception(mes);
                }
                // Events are read from the same per-meter block, so no further exchange with the
                // device is needed.
                readEventData(mSerial, metervers, idSlaveDevice, tab, tabLen, IdSlaveFider);
            }

            SendCloseSession();
        }

        /// <summary>
        /// Builds isSummerDate followed by two-digit year, month, day, hour and minute, or "0000"
        /// in place of hour and minute when tm is false: 15.03.2024 08:30 with flag '0' gives
        /// "02403150830".
        /// </summary>
        private string DateTimeToHexStr(DateTime dt, bool tm)
        {
            string year = (dt.Year - 2000).ToString();
            if (year.Length == 1) year = "0" + year;

            string month = dt.Month.ToString();
            if (month.Length == 1) month = "0" + month;
            string day = dt.Day.ToString();
            if (day.Length == 1) day = "0" + day;
            if (tm)
            {
                string hour = dt.Hour.ToString();
                if (hour.Length == 1) hour = "0" + hour;
                string minute = dt.Minute.ToString();
                if (minute.Length == 1) minute = "0" + minute;
                return isSummerDate + year + month + day + hour + minute;
            }
            else
                return isSummerDate + year + month + day + "0000";
        }

        // Получить строку заданного номера из буфера
        private string GetLineByNum(char[] buf, int buflen, int n)
        {
            string rez = "";
            int nn = 0;
            int l1 = 1, l2;
            for (l2 = 1; l2 < buflen; l2++)
            {
                if ((l2 + 1) >= buflen) return rez;

                if ((buf[l2] == '\r') && (buf[l2 + 1] == '\n'))
                {
                    nn++;
                    if (nn < n) l1 = l2;
                }
                if (nn == n)
                {
                    if (buf[l1] == '\r') l1 += 2;
                    rez = new string(buf, l1, l2 - l1);
                    return rez;
                }
            }
            return rez;
        }

        // Выдать значение заданного параметра
        private static string GetValByName(string rez, string name)
        {
            if (name == "")
                return "";
            name += "(";
            int nn1 = rez.IndexOf(name);
            if (nn1 > 0)
            {
                string strBuf = "";
                int nn2 = nn1 + name.Length;
                while (((rez[nn2] != ')') && (rez[nn2] != '*')))
                {
                    strBuf += rez[nn2];
                    nn2++;
                    if (nn2 >= rez.Length)
                        return "";
                    if ((rez[nn2] == ')') || (rez[nn2] == '*'))
                    {
                        return strBuf;
                    }
                }
            }
            else
                return "";
            return "";
        }

        // Получить заданную таблицу их буфера
        private char[] GetTable(char[] inbuf, int len, string mSerial, ref int outlen, int TabNum)
        {
            mSerial = mSerial.PadLeft(8, '0');

            char[] buf = new char[Math.Max(len, 32000)];
            int inL1 = 1;
            outlen = 0;

            string s = "c";
            if (TabNum == 1) s = "t"; else
                if (TabNum == 2) s = "h";

            while (true)
            {
                string rez = GetLineByNum(inbuf, len, inL1);
                if ((rez == "") || (rez == "!")) break;
                if ((rez.StartsWith("_" + s + "tbladdr")) && (rez.IndexOf(mSerial + ")") > 0))
                {
                    do
                    {
                        inL1++;
                        rez = GetLineByNum(inbuf, len, inL1);
                        if ((rez == "") || (rez == "!")) return buf;
                    }
                    while ((!(rez.StartsWith("_" + s + "tbldata"))) || ((!(rez.IndexOf("(data start)") > 0))));
                    while (true)
                    {
                        inL1++;
                        rez = GetLineByNum(inbuf, len, inL1);
                        if ((rez == "") || (rez == "!")) return buf;
                        if (rez.StartsWith("(data end)")) break;
                        rez += "\r\n";
                        if (outlen + rez.Length > buf.Length) return buf;
                        for (int i = 0; i < rez.Length; i++)
                        {
                            buf[outlen] = rez[i];
                            outlen++;
                        }
                    }
                    break;
                }
                inL1++;
            }
            return buf;
        }

        private void GetProfileData()
        {
            // The device has no load profile tables, so only a message is logged.
            WWErrors.ToConsole(Capt + " Не хранит таблицы с графиками нагрузок");
        }

        private void GetLogEventData()
        {

        }

        /// <summary>
        /// Scans every line of the meter's block. Only lines with a value of exactly 13 characters
        /// and a known C.51 or C.52 prefix are used; each prefix maps to a fixed event type number,
        /// and its stamp is parsed by BufToDateTime. Stamps later than the newest logged event, and
        /// not equal to dt_empty, are queued as "AddToLog" rows in a fresh queryResult of 1000
        /// slots. A parse error ends the scan, and whatever was queued is still written.
        /// </summary>
        private void readEventData(string mSerial, int metervers, int IdSlaveDevice, char[] buf, int len, int idSlaveFider)
        {
            try
            {
                // Определение даты/времени  последней записи
                DateTime lastDT = GetLastDataJurnal(IdSlaveDevice);
                DateTime dtj = DateTime.Today;
                int iTypEvent = 0;
                int queryCount = 0;
                int i;
                queryResult = new string[1000];

                int l1 = 0;

                string meterLow = DateTimeToHexStr(lastDT, true);
                string meterHigh = DateTimeToHexStr(DateTime.Today.AddDays(1), true);
                bool ss = true;

                if (ss)
                {
                    while (true)
                    {
                        l1++;
                        string st1 = GetLineByNum(buf, len, l1);
                        if (st1 == "") break;
                        try
                        {
                            if (metervers == 1 || metervers == 2)
                            {
                                i = st1.IndexOf('(') + 1;
                                // i points just past '(', so "C.51.1(1240315083000)" has i=7 and
                                // ')' at 20, a width of 13; any other width skips the line.
                                if (st1.IndexOf(')') - i != 13) continue;
                                if (st1.StartsWith("C.51.1") || st1.StartsWith("C.51.2") || st1.StartsWith("C.51.3"))
                                    iTypEvent = 0; //0004
                                else if (st1.StartsWith("C.52.1") || st1.StartsWith("C.52.2") || st1.StartsWith("C.52.3"))
                                    iTypEvent = 1; //0005
                                else if (st1.StartsWith("C.51.5"))
                                    iTypEvent = 317; //земля
                                else if (st1.StartsWith("C.51.6"))
                                    iTypEvent = 318; //сбой фаз
                                else if (st1.StartsWith("C.52.5"))
                                    iTypEvent = 319; //земля
                                else if (st1.StartsWith("C.52.6"))
                                    iTypEvent = 320; //сбой фаз
                                else
                                    continue;
                                dtj = BufToDateTime(st1, i);
                            }
                            else
                                break;

                            if (dtj.CompareTo(dt_empty) != 0 && dtj > lastDT)
                            {
                                // AddToLog
                                queryResult[queryCount++] = MainVar.MakeExecSQL("AddToLog", idSlaveFider.ToString() + ", '" + dtj.ToString(MainVar.cDTimeMiSec) + "'," + iTypEvent.ToString());
                            }
                        }
                        catch
                        {
                            // Any parse failure ends the scan, keeping the events already queued.
                            break;
                        }
                    }
                }
                else
                    throw new Exception("Ошибка: Счетчик " + mSerial + ". Ошибка чтения журнала событий");
            }
            catch
            {
                // Errors while reading events are only logged, and the write below still runs with
                // the events gathered so far.
                WWErrors.ToConsole(Capt + ": Счетчик " + mSerial + ". Ошибка при чтении журнала событий");
            }

            try
            {
                DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                SQLQuery.ExecNonQueryNoDEMO(DBToolKit.sqlConn, queryResult);
            }
            catch
            {
                WWErrors.ToConsole(Capt + ": Счетчик " + mSerial + ".Ошибка записи журнала событий ");
            }
        }

        public override void LoadProfileData()
        {
        }

        /// <summary>
        /// Entry point for archive loading; all the device exchange and database writing happens in
        /// GetArhiveData.
        /// </summary>
        public override void LoadArchiveData()
        {
            WWErrors.ToConsole(CommonResource.logLoadArchiveData, this);
            GetArhiveData();
        }

        public override void LoadEnergyParam()
        {
        }

        public override void LoadLogEventData()
        {
        }
    }
}
