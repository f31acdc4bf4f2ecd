/*
 * Drives a meter over a serial port with a text command protocol. HandShake opens a session
 * through a password exchange and reads the meter's channel layout. The load methods then send
 * read commands, parse the hex text or binary packet streams that come back, and turn the values
 * into SQL strings that are placed in queryResult and run by ExecSqls. LoadProfileData walks a
 * stream of tagged profile records, updates the shared channel flags through SetDirectionConfig
 * and collects events into eventLog, which LoadLogEventData later writes out, so profile loading
 * has to come first. LoadArchiveData and LoadCurrent read fixed-layout blocks through StreamRead2,
 * while GetTime and SetTime read and write the clock register.
 */
using Oracle.DataAccess.Client;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Xml.Serialization;


namespace ARM
{
    public class A1700 : AMeters
    {
        /// <summary>
        /// Byte codes a tariff register can be assigned. ReadTarifConfig casts raw configuration
        /// bytes straight to this type, so a byte outside 0..10 becomes an unnamed value rather
        /// than an error.
        /// </summary>
        public enum Tarifs : int
        {
            NO_TARIF = 0,
            ImportWh = 1,
            ExportWh = 2,
            Q1 = 3,
            Q2 = 4,
            Q3 = 5,
            Q4 = 6,
            VA = 7,
            CD1 = 8,
            CD2 = 9,
            CD3 = 10,

        }
        protected List<Tarifs> tarifs;


        /// <summary>
        /// An empty passw column gives the default password of eight zeros. The call address is
        /// left-padded to three characters, so "7" becomes "007".
        /// </summary>
        public A1700(System.Data.IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            if (myRead["passw"].ToString() == "")
                password = "00000000";
            if (nCall.Length == 1)
                nCall = "00" + nCall;
            else if (nCall.Length == 2)
                nCall = "0" + nCall;


        }


        /// <summary>
        /// Reads two bytes from register 777001. The reply text starts with '(', so characters 1..4
        /// are the four hex digits of the channel bitmask. A failed command throws, and HandShake
        /// turns that into a connection error.
        /// </summary>
        private void ReadDirectionConfig()
        {
            byte[] ret = null;
            int r;
            if (SendCommand("R1", "777001(02)", ref ret, out r))
            {
                MFormat mFormat;
                string[] data = DecryptMessage(ret, r, out mFormat);
                ushort conf = ushort.Parse(data[0].Substring(1, 4), NumberStyles.HexNumber);
                SetDirectionConfig(conf);
            }
            else
                throw new Exception(Properties.CommonResource.cReadChannelError);
        }
        /// <summary>
        /// On little-endian hosts BitConverter puts the low byte first, so BitArray index j is bit
        /// j of conf. Bit 15 is cleared so LoadProfileData never reads a value for it, and bits 0,
        /// 1, 8 and 9 drive the four use flags. For example, conf 0x0303 enables channels 0, 1, 8
        /// and 9.
        /// </summary>
        private void SetDirectionConfig(ushort conf)
        {
            grChannels = new System.Collections.BitArray(BitConverter.GetBytes(conf));
            grChannels[15] = false;
            useC3 = grChannels[8];
            useC4 = grChannels[9];
            useC1 = grChannels[0];
            useC2 = grChannels[1];
        }

        /// <summary>
        /// Returns at once while the handshake flag is set; otherwise it makes up to repeat
        /// attempts, each starting from a closed port. An attempt sends the addressed request,
        /// echoes the identification's baud character in the acknowledgement, answers the password
        /// challenge with P2 and, on acknowledgement, reads the serial number and channel layout. A
        /// failed identification read, a reply other than the challenge, or a rejected password
        /// moves on to the next attempt. Any other exception ends the loop and, like running out of
        /// attempts, is logged and rethrown wrapped as a connection error.
        /// </summary>
        public override void HandShake(int repeat)
        {
            byte[] FromBuf = null;
            string strA;
            try
            {
                if (handshake)
                    return;
                ClearInputData();
                byte[] FromBuf2;
                int Offset = 0;
                if (nCall.Length == 1)
                    nCall = "00" + nCall;
                else if (nCall.Length == 2)
                    nCall = "0" + nCall;
                strA = BoudeRatToStrNum();
                MFormat dataType;
                while (Offset < repeat)
                {
                    Close();
                    // Retries are logged only from Offset 11 on, printed as attempt 12.
                    if (Offset > 10)
                        WWErrors.ToConsole(Properties.CommonResource.logHandshakeTry + (Offset + 1).ToString(), this);
                    FromBuf2 = EncryptMessage(MFormat.Request, nCall);
                    if (useDump)
                        WWErrors.ToConsole("S-> " + IecDecode(FromBuf2, FromBuf2.Length), new object[0]);
                    comPort.Write(false, WriteTimeout, DelayHD, FromBuf2);
                    try
                    {
                        // The identification reply begins with '/' (0x2F), and its character at
                        // index 4 is the baud character sent back in the acknowledgement below. A
                        // timeout or short reply here only counts as a failed attempt.
                        ReadData(ref FromBuf, 0x2F, false, 13);
                        strA = ((char)FromBuf[4]).ToString();
                    }
                    catch
                    {
                        Offset++;
                        continue;
                    }
                    // The payload is '0', the baud character and HANDSHAKE_MODE; a meter offering
                    // '5' gets "05" followed by the mode.
                    FromBuf2 = EncryptMessage(MFormat.Acknowledgement_ToI, "0" + strA + HANDSHAKE_MODE.ToString());
                    if (useDump)
                        WWErrors.ToConsole("S-> " + IecDecode(FromBuf2, FromBuf2.Length), new object[0]);
                    comPort.Write(false, WriteTimeout, DelayHD, FromBuf2);
                    int n = ReadData(ref FromBuf);
                    string[] strArray = DecryptMessage(FromBuf, n, out dataType);
                    // Only a command reply whose first field is "8048" is taken as the password
                    // challenge. Its second field, with the surrounding parentheses stripped, is
                    // passed with the password to EncryptPassword.
                    if (dataType == MFormat.Command && strArray[0] == "8048")
                    {
                        string key = password;
                        string encIn = strArray[1].Substring(1, strArray[1].Length - 2); //(xxxx...)
                        string strPassword_1 = EncryptPassword(key, encIn);
                        byte[] fromBuf = EncryptMessage(MFormat.Command, "P2", '(' + strPassword_1 + ')');
                        if (useDump)
                            WWErrors.ToConsole("S-> " + IecDecode(fromBuf, fromBuf.Length), new object[0]);
                        comPort.Write(false, WriteTimeout, DelayHD, fromBuf);
                        n = ReadData(ref FromBuf);
                        // The session counts as open only if the meter acknowledges P2. The
                        // channel layout is read at once so grChannels is set before any load
                        // runs.
                        handshake = (GetMessageFormat(FromBuf, n) == MFormat.Acknowledgement);
                        if (handshake)
                        {
                            ReadSerial();
                            WWErrors.ToConsole(Properties.CommonResource.logReadChannelConfig, this);
                            ReadDirectionConfig();
                            return;
                        }
                        else
                            WWErrors.ToConsole(Properties.CommonResource.logHandshakeWrongPass, this);
                    }

                    Offset++;
                }
                // Reached after repeat attempts with no success. This exception is caught below
                // and wrapped like any other.
                throw new Exception(Properties.CommonResource.cMeterNoAnswer2);
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole(this.Capt + Properties.CommonResource.cConnectError2 + ex, this);
                throw WWErrors.CatchException(ex, true, true, Capt + Properties.CommonResource.cConnectionError);
            }
        }

        /// <summary>
        /// Parses 14 hex digits laid out as seconds, minutes, hours, day, month, one skipped byte
        /// and year, two digits each. Seconds, minutes, hours and year are read as decimal. Day and
        /// month are read as a byte and masked, keeping two tens bits for day and one for month.
        /// Example: "30451295080324" gives day 0x95 -&gt; 1*10+5 = 15, month 8, year 2024, time
        /// 12:45:30. A shorter string gives DateTime.MinValue.
        /// </summary>
        private DateTime StrToDateTime(string str)
        {
            if (str.Length < 14)
                return DateTime.MinValue;
            string strYerar = str.Substring(12, 2);
            byte bt2 = byte.Parse(str.Substring(8, 2), NumberStyles.HexNumber);
            int month = ((bt2 >> 4) & 1) * 10 + (bt2 & 15);
            byte bt = byte.Parse(str.Substring(6, 2), NumberStyles.HexNumber);
            int day = ((bt >> 4) & 3) * 10 + (bt & 15);
            string strH = str.Substring(4, 2);
            string strM = str.Substring(2, 2);
            string strS = str.Substring(0, 2);
            return new DateTime(2000 + int.Parse(strYerar), month, day, int.Parse(strH), int.Parse(strM), int.Parse(strS));
        }
        /// <summary>
        /// Reads seven bytes of register 861001, which are the 14 hex digits StrToDateTime expects
        /// once the parentheses are trimmed. A failed command throws.
        /// </summary>
        public override DateTime GetTime()
        {
            byte[] ret = null;
            int r;
            if (SendCommand("R1", "861001(07)", ref ret, out r, 2))
            {
                MFormat dFormat;
                string[] data = DecryptMessage(ret, r, out dFormat);
                return StrToDateTime(data[0].Trim(new char[] { ')', '(' }));
            }
            else
                throw new Exception(Properties.CommonResource.cReadDateTimeError);
        }
        /// <summary>
        /// The meter is written a time two seconds later than newTime, formatted by DateTimeToStr
        /// into register 861001. A refused write and any other exception are rethrown wrapped with
        /// the sync-time error text.
        /// </summary>
        public override void SetTime(DateTime newTime)
        {
            try
            {
                byte[] ret = null;
                int r;

                DateTime dtMeter = newTime.AddSeconds(2);

                string dt = DateTimeToStr(dtMeter);
                if (SendCommand("W1", "861001(" + dt + ")", ref ret, out r))
                    return;
                else
                    throw new Exception(Properties.CommonResource.cConnectionError2);
            }
            catch (Exception ex) { throw WWErrors.CatchException(ex, true, true, Capt + Properties.CommonResource.cSyncTimeError + ex.Message); }
        }
        /// <summary>
        /// Takes four values through GetAutoreadVal at offset, +8, +56 and +64, and stores them as
        /// parameters 1 to 4 in that order, all stamped dt.
        /// </summary>
        private void ReadAutoreadData(List<string> sqls, byte[] Buf, int offset, DateTime dt)
        {
            double absA = GetAutoreadVal(Buf, offset);
            double repA = GetAutoreadVal(Buf, offset + 8);
            double absR = GetAutoreadVal(Buf, offset + 56);
            double repR = GetAutoreadVal(Buf, offset + 64);
            sqls.Add(MakeSql_AddToData(dt, absA, 1));
            sqls.Add(MakeSql_AddToData(dt, repA, 2));
            sqls.Add(MakeSql_AddToData(dt, absR, 3));
            sqls.Add(MakeSql_AddToData(dt, repR, 4));
        }
        /// <summary>
        /// Casts the 16 bytes starting at offset, one per tariff register, to Tarifs. data must
        /// hold at least offset+16 bytes.
        /// </summary>
        protected List<Tarifs> ReadTarifConfig(byte[] data, int offset)
        {
            List<Tarifs> l = new List<Tarifs>();
            for (int i = offset; i < offset + 16; i++)
            {
                l.Add((Tarifs)data[i]);
            }
            return l;
        }
        /// <summary>
        /// Reads 0x10 bytes from register 667001 and turns each pair of hex digits after the
        /// opening parenthesis into a byte, so "(0102..." gives 1, 2. When the command fails,
        /// nothing is thrown and nothing is parsed.
        /// </summary>
        private void ReadCurentTarifConfig()
        {
            int r;
            byte[] data = null;

            if (SendCommand("R1", "667001(10)", ref data, out r))
            {
                MFormat m;
                string[] s = DecryptMessage(data, r, out m);
                byte[] resa = new byte[16];
                for (int i = 0; i < 16; i++)
                    resa[i] = byte.Parse(s[0].Substring(1 + i * 2, 2), NumberStyles.HexNumber);
                ReadTarifConfig(resa, 0);
            }
        }
        /// <summary>
        /// Each packet is read as 263 bytes beginning with 0x02. The 256 bytes after its 4-byte
        /// header land at i*256 in fullBuf, and the 3 trailing bytes are dropped, so fullBuf needs
        /// room for nReadPacks*256 bytes.
        /// </summary>
        private void StreamRead(ref byte[] fullBuf, int nReadPacks)
        {
            for (int i = 0; i < nReadPacks; i++)
            {
                byte[] b = comPort.Read(ReadTimeout, 0x02, 263);
                for (int j = 0; j < 256; j++)
                    fullBuf[i * 256 + j] = b[j + 4];
            }
        }
        /// <summary>
        /// Each packet has a 4-byte header beginning with 0x02 whose last byte is a length,
        /// followed by length+3 bytes, of which the first length+1 are appended to fullBuf. A
        /// length byte of 0xF7 (247) reads 250 bytes and appends 248. Packets are packed back to
        /// back, and tmpBuf's 259 bytes cover the largest length, 255.
        /// </summary>
        private void StreamRead2(ref byte[] fullBuf, int nReadPacks)
        {
            int idx = 0;
            byte[] tmpBuf = new byte[259];
            for (int i = 0; i < nReadPacks; i++)
            {
                int l = comPort.Read(ReadTimeout, 0x02, 4)[3] + 3;
                comPort.Read(ReadTimeout, tmpBuf, l);
                for (int j = 0; j <= l - 3; j++)
                    fullBuf[idx++] = tmpBuf[j];
            }
        }
        /// <summary>
        /// Asks the meter to prepare nDays of profile, reads back the packet count and downloads
        /// that many 256-byte packets, then walks the buffer. Tag bytes 0xE2 to 0xED set the
        /// current time, channel layout or pending correction, or add log events. Any other byte
        /// starts a data record holding one 3-byte value per enabled channel. Values at or after
        /// the last stored point become AddToData SQL. The walk stops at a 0xFF byte, at an
        /// unfinished slot, or at the buffer's end.
        /// </summary>
        public override void LoadProfileData()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadProfileData, this);
            try
            {
                // A fresh list on each call; LoadLogEventData reads it, so events from an earlier
                // run are not written again.
                eventLog = new ArrayList();
                byte[] buffer = null;
                int r;
                MFormat m;
                DateTime dtCur = DateTime.Now.Date;
                int nMarker = 0;
                DateTime dtLastDev = MeterDevice.GetLastPointProfilV2(this.IdDevice, this.PortID);
                int nDays = Device.GetCountDays(dtLastDev, dtCur) + 1;
                WWErrors.ToConsole(Properties.CommonResource.logLoadProfileDataDays + nDays.ToString() + " дней", this);
                // The day count is written as two hex digits followed by "00", so 3 days gives
                // "551001(0300)".
                if (!this.SendCommand("W1", "551001(" + nDays.ToString("x2") + "00)", ref buffer, out r))
                    throw new Exception(Properties.CommonResource.cWriteParamError);
                //Запросим кол-во пакетов
                this.SendCommand("R1", "551001(04)", ref buffer, out r);
                // Register 551001 is read back as four bytes. After the '(' at index 0, characters
                // 5..8 are its last two bytes, parsed as the hex packet count.
                ushort nPacks = ushort.Parse(DecryptMessage(buffer, r, out m)[0].Substring(5, 4), NumberStyles.HexNumber);
                List<string> strings = new List<string>();
                byte[] fullBuf = new byte[256 * nPacks + 1];
                // The RD command asks for nPacks packets as two hex digits, and StreamRead then
                // collects them.
                this.comPort.Write(WriteTimeout, DelayHD, EncryptMessage(MFormat.Command, "RD", "550001(" + nPacks.ToString("x2") + ")"));
                StreamRead(ref fullBuf, nPacks);
                // p30Idx is the slot number within the day held by dtCur. When increased is set,
                // the next data record is written into the previous slot and its values are added
                // to the running totals instead of replacing them.
                int p30Idx = 1;
                bool increased = false;
                // Running values for channels 0, 1, 8 and 9, kept across records so a split slot
                // can be summed.
                double impVal = 0;
                double expVal = 0;
                double impValRet = 0;
                double expValRet = 0;
                {
                    int i = 0;
                    while (i < 256 * nPacks)
                    {

                        switch (fullBuf[i])
                        {
                            // Carries a 4-byte time at i+1 and a big-endian channel mask at i+5, 8
                            // bytes in all. The time is rounded down to its interval, so 10:47
                            // with a 30-minute interval gives slot 21 and 10:30.
                            case 0xE4: //Новый профиль
                                dtCur = AMeters.BytesToDateTime1970(fullBuf, i + 1);
                                p30Idx = (dtCur.Hour * 60 + dtCur.Minute) / this.meterInterval;
                                dtCur = dtCur.Date.AddMinutes(p30Idx * this.meterInterval);
                                UInt16 gr = (UInt16)(fullBuf[i + 5] * 256 + fullBuf[i + 6]);
                                SetDirectionConfig(gr);
                                i += 8;
                                break;
                            // Rounded as for 0xE4, and the rounded time is what goes to the event
                            // log; 5 bytes.
                            case 0xE5:  //Выключение фазы A
                                dtCur = AMeters.BytesToDateTime1970(fullBuf, i + 1);
                                p30Idx = (dtCur.Hour * 60 + dtCur.Minute) / this.meterInterval;
                                dtCur = dtCur.Date.AddMinutes(p30Idx * this.meterInterval);
                                eventLog.Add(0xE5);
                                eventLog.Add(dtCur);
                                i += 5;
                                break;
                            // Logged with the unrounded time; 5 bytes, as is 0xE7.
                            case 0xE6: //Включение фазы A
                                eventLog.Add(0xE6);
                                eventLog.Add(AMeters.BytesToDateTime1970(fullBuf, i + 1));
                                i += 5;
                                break;
                            case 0xE7:  //Выключение фазы
                                eventLog.Add(0xE7);
                                eventLog.Add(AMeters.BytesToDateTime1970(fullBuf, i + 1));
                                i += 5;
                                break;
                            // Changes the channel layout mid-stream and makes the next record be
                            // summed into the current slot; 8 bytes, as for 0xE4.
                            case 0xE8: //Показания групп
                                eventLog.Add(0xE8);
                                eventLog.Add(AMeters.BytesToDateTime1970(fullBuf, i + 1));
                                UInt16 gr8 = (UInt16)(fullBuf[i + 5] * 256 + fullBuf[i + 6]);
                                SetDirectionConfig(gr8);
                                increased = true;

                                i += 8;
                                break;
                            // Skipped without logging.
                            case 0xE9: //Показания второго тарифа
                                i += 5;
                                break;
                            // Logged and, like 0xE8, makes the next record be summed into the
                            // current slot.
                            case 0xEA: //Коррекция времени
                                eventLog.Add(0xEA);
                                DateTime dtPrev = AMeters.BytesToDateTime1970(fullBuf, i + 1);
                                eventLog.Add(dtPrev);
                                i += 5;
                                increased = true;
                                break;
                            case 0xEB: //Коррекция времени в прошлое
                                eventLog.Add(0xEB);
                                eventLog.Add(AMeters.BytesToDateTime1970(fullBuf, i + 1));
                                i += 5;
                                break;
                            // Shifts by one hour of slots, which is 2 for a 30-minute interval.
                            // Before May the index moves forward; otherwise it moves back, and the
                            // next nMarker data records are flagged with z = "1".
                            case 0xED:
                                eventLog.Add(0xED);
                                DateTime dtTz = AMeters.BytesToDateTime1970(fullBuf, i + 1); //Переход на другой часовой пояс
                                eventLog.Add(dtTz);
                                if (dtTz.Month < 5)
                                    p30Idx += 60 / this.meterInterval;
                                else
                                {
                                    nMarker = 60 / this.meterInterval;
                                    p30Idx -= 60 / this.meterInterval;
                                }
                                i += 5;
                                break;
                            // A variable-length block whose big-endian length at i+1 is counted
                            // from the tag byte, so i jumps past the whole block.
                            case 0xE2:
                                UInt16 len = (UInt16)(fullBuf[i + 1] * 256 + fullBuf[i + 2]);
                                i += len;
                                break;
                            default:
                                string z;
                                // nMarker drops once per data record and goes negative after zero,
                                // which still gives "0".
                                if (nMarker-- > 0)
                                    z = "1";
                                else
                                    z = "0";
                                if (increased)
                                    p30Idx--;
                                // Stops at the 0xFF fill byte or at a slot whose 30-minute end has
                                // not yet passed, so an incomplete slot is never stored. Setting i
                                // to the buffer size ends the while loop.
                                if ((fullBuf[i] == 0xFF) | (dtCur.Date.AddMinutes((p30Idx + 1) * 30) >= DateTime.Now))
                                    i = 256 * nPacks;
                                else
                                {
                                    // Past index 47, the day's 48 half-hour slots are used up, so
                                    // the record starts the next day at slot 0.
                                    if (p30Idx > 47)
                                    {
                                        dtCur = dtCur.AddDays(1);
                                        p30Idx = 0;
                                    }
                                    // Skips the record's lead byte; each enabled channel then
                                    // takes 3 bytes.
                                    i++;
                                    DateTime dt = dtCur.Date.AddMinutes(p30Idx * 30);
                                    for (var j = 0; j < grChannels.Length; j++)
                                    {
                                        // Bit 7 is never read and bit 15 was cleared, so a record
                                        // holds 3 bytes per other set bit. The offset advances
                                        // even for records older than dtLastDev, which keeps later
                                        // records aligned.
                                        if (grChannels[j] && j != 7)
                                        {
                                            i += 3;
                                            if (dtLastDev <= dt)
                                            {
                                                double val1 = GetBcd8Value(fullBuf, i - 3);
                                                // Divided by the number of intervals per hour, so
                                                // with a 30-minute interval 1.5 becomes 0.75.
                                                val1 = val1 / (60d / this.meterInterval);

                                                int iP = 0;
                                                // Channels 0, 1, 8 and 9 map to parameters 1 to 4.
                                                // Any other enabled channel is read only to keep the
                                                // offset right; it yields NaN and is not stored.
                                                switch (j)
                                                {
                                                    case 0:
                                                        impVal = increased ? impVal + val1 : val1;
                                                        val1 = impVal;
                                                        iP = 1;
                                                        break;
                                                    case 1:
                                                        expVal = increased ? expVal + val1 : val1;
                                                        val1 = expVal;
                                                        iP = 2;
                                                        break;
                                                    case 8:
                                                        impValRet = increased ? impValRet + val1 : val1;
                                                        val1 = impValRet;
                                                        iP = 3;
                                                        break;
                                                    case 9:
                                                        expValRet = increased ? expValRet + val1 : val1;
                                                        val1 = expValRet;
                                                        iP = 4;
                                                        break;
                                                    default:
                                                        val1 = double.NaN;
                                                        break;

                                                }
                                                if (!double.IsNaN(val1))
                                                {
                                                    // The stored slot number is p30Idx+1, so slots are
                                                    // numbered from 1.
                                                    strings.Add(MainVar.MakeExecSQL("AddToData", string.Format(addGrSql, idFider, dt.ToString(MainVar.cDTime), val1, iP, p30Idx + 1, z)));
                                                }
                                            }
                                        }
                                    }
                                    increased = false;
                                    p30Idx++;
                                }
                                break;
                        }
                    }
                    queryResult = strings.ToArray();
                    ExecSqls();
                    // True only when at least one row was produced.
                    GetGrOK = strings.Count > 0;
                    WWErrors.ToConsole(Properties.CommonResource.logEntriesAdded + strings.Count.ToString(), this);
                }
            }
            catch (Exception ex)
            {
                string strError = this.Capt + Properties.CommonResource.cReadError;
                // The wrapped exception from CatchException is only used for logging; the original
                // is rethrown with its stack.
                WWErrors.CatchException(ex, true, true, strError);
                throw;
            }

        }



        /// <summary>
        /// The 3 bytes form 6 hex digits: the first five are a decimal mantissa and the sixth an
        /// exponent, giving mantissa * 10^(exponent-6). Bytes 00 15 04 give 150 * 10^-2 = 1.5, and
        /// 12 34 56 give 12345. A digit a-f makes int.Parse throw. Nonzero strings are logged.
        /// </summary>
        private double GetBcd8Value(byte[] data, int offset)
        {
            string strBcd = data[offset].ToString("x2") + data[offset + 1].ToString("x2") + data[offset + 2].ToString("x2");
            if (strBcd != "000000")
                WWErrors.ToConsole("bcdStr=" + strBcd, useDump);
            int v = int.Parse(strBcd.Substring(0, 5));
            int e = int.Parse(strBcd.Substring(5, 1));
            return v * Math.Pow(10, e - 6);
        }
        /// <summary>
        /// Compares the last stored billing date with the meter's latest autoread time, after
        /// reading the tariff configuration. If the meter is ahead, it downloads up to 12 autoread
        /// blocks of 743 bytes (three packets each). Blocks dated on or after the stored date
        /// become energy and tariff SQL.
        /// </summary>
        public override void LoadArchiveData()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveData, this);

            byte[] buffer = null;
            int r;
            List<string> grArchSQL = new List<string>();
            DateTime dtLastDev = MeterDevice.GetLastDataBilling(idDevice, this.PortID);

            WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveDataLastData + dtLastDev.ToString() + "]", this);
            DateTime dtTime = new DateTime();

            //Чтение текущей конфигурации тарифов
            ReadCurentTarifConfig();
            //Запрос времени последнего авточтения
            if (this.SendCommand("R1", "54300c(27)", ref buffer, out r))
            {
                MFormat m;
                string[] tmp = DecryptMessage(buffer, r, out m);
                // The last 9 characters of the reply end with ')', so the 8 before it are the four
                // bytes of the latest autoread time. If the command fails, dtTime keeps DateTime's
                // default, the test below is false and nothing is read.
                dtTime = StrToDateTime1970(tmp[0].Substring(tmp[0].Length - 9, 8));
                WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveDataLastDataMeter + dtTime.Date.ToString() + "]", this);
            }
            if (dtLastDev < dtTime.Date)
            {
                // Three packets per whole day of difference, capped at 36, which is 12 blocks. A
                // gap of 4.5 days gives 12 packets; a gap under one day gives none, and the loop
                // below does nothing.
                int nPacks = (int)((dtTime - dtLastDev).TotalDays / 1d) * 3;
                if (nPacks > 36)
                    nPacks = 36;
                byte[] fullBuf = new byte[256 * nPacks + 1];
                WWErrors.ToConsole("Запрос [" + (nPacks / 3).ToString() + "] авточтений", this);
                this.comPort.Write(WriteTimeout, DelayHD, EncryptMessage(MFormat.Command,
                    "RD", "543001(" + nPacks.ToString("x2") + ")"));
                StreamRead2(ref fullBuf, nPacks);
                for (int i = 0; i < nPacks / 3; i++)
                {
                    // Each 743-byte block ends with its 4-byte time stamp. A block whose time
                    // equals dt_empty is skipped.
                    DateTime d = AMeters.BytesToDateTime1970(fullBuf, (i + 1) * 743 - 4);
                    if (d == dt_empty)
                        continue;
                    WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveDataGetFor + d.ToString() + "]", this);
                    if (d >= dtLastDev)
                    {
                        // Energy values start at the block's beginning and tariff values 80 bytes
                        // in.
                        ReadAutoreadData(grArchSQL, fullBuf, i * 743, d.Date);
                        ReadTarifs(grArchSQL, fullBuf, i * 743 + 80, d.Date);
                    }
                }
                queryResult = grArchSQL.ToArray();
                ExecSqls();
                // Set once the download finishes, even if no block was new enough.
                GetAuOK = true;
            }
            else
            {
                WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveDataNoData, this);
            }
        }
        /// <summary>
        /// Requests three packets of register 500001 into a 1000-byte buffer, enough for three
        /// packets of at most 256 bytes. It stores the four energy values, and the tariff values
        /// starting 81 bytes in, stamped with the current time. Exceptions are not caught here.
        /// </summary>
        public override void LoadCurrent()
        {
            byte[] Buf = new byte[1000];
            DateTime dtCurr = DateTime.Now;
            List<string> sqls = new List<string>();
            this.comPort.Write(WriteTimeout, DelayHD, EncryptMessage(MFormat.Command,
                "RD", "500001(03)"));
            StreamRead2(ref Buf, 3);
            ReadAutoreadData(sqls, Buf, 0, dtCurr);
            ReadTarifs(sqls, Buf, 81, dtCurr);
            queryResult = sqls.ToArray();
            ExecSqls();
        }
        /// <summary>
        /// Only logs; no energy parameters are read for this meter.
        /// </summary>
        public override void LoadEnergyParam()
        {
            try
            {
                WWErrors.ToConsole(Properties.CommonResource.logLoadEnergyParam, this);
                return;
            }
            catch
            {
            }
        }
        /// <summary>
        /// Turns each (code, time) pair in eventLog into an AddToLog call, with the time formatted
        /// to milliseconds. eventLog is created by LoadProfileData, which has to run first. The
        /// array is one longer than the number of pairs, so its last entry stays null when ExecSqls
        /// runs.
        /// </summary>
        public override void LoadLogEventData()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadLogEventData, this);
            queryResult = new string[eventLog.Count / 2 + 1];
            try
            {
                for (int i = 0; i < eventLog.Count / 2; i += 1)
                {
                    queryResult[i] = MainVar.MakeExecSQL("AddToLog", this.idFider.ToString()
                        + ", '" +
                        ((DateTime)eventLog[i * 2 + 1]).ToString(MainVar.cDTimeMiSec) + "'," + eventLog[i * 2]);
                }
            }
            catch (Exception ex)
            {
                // An error while building the SQL is thrown before ExecSqls, so none of the events
                // are written.
                throw WWErrors.CatchException(ex, true, true, Capt + Properties.CommonResource.logLoadLogEventDataError);
            }

            ExecSqls();
        }
    }
}
