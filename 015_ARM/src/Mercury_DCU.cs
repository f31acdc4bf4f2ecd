/*
 * Polls energy meters reached through a data-collection unit over a serial port, either directly
 * or through a gate that wraps each frame in a block of its own. GetData builds each device frame:
 * a 3-byte CRC24 over a 5-byte header, then the header, the payload and a one-byte additive
 * checksum. When the gate is in use, GetData hands that whole frame to SendGateRequest, which
 * wraps it again the same way with a gate header. HandShake must run first: it sets iCall, which
 * GetData writes into every header, checks that the device answers, and fills Channels from the
 * database through LoadChannels. GetTime depends on the handshake flag. LoadArchiveData walks
 * Channels, turns selected event records into daily readings and stores them as AddToData
 * statements through ExecSqls.
 */
using Npgsql;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace ARM
{
    /// <summary>
    /// State kept between calls: the channel list built at handshake, the logical number iCall and
    /// the running gate packet counter packNum.
    /// </summary>
    public class Mercury_DCU : MeterDevice
    {
        /// <summary>
        /// Holds untyped Channel records, so the loops over it cast each element; rebuilt from
        /// scratch by every LoadChannels call.
        /// </summary>
        private ArrayList Channels;
        /// <summary>
        /// Parsed from nCall in HandShake and written little-endian into bytes 2–3 of every device
        /// header; for example, nCall "258" gives 0x0102, sent as 0x02, 0x01.
        /// </summary>
        private ushort iCall = 0;
        /// <summary>
        /// Written little-endian into bytes 0–1 of each gate header and incremented after use; as a
        /// ushort it wraps from 65535 back to 0.
        /// </summary>
        private ushort packNum = 0;
        /// <summary>
        /// Starting value of the CRC register in Crc_octets, so even an empty input yields a
        /// non-zero CRC.
        /// </summary>
        private const int CRC24_INIT = 0xB704CE;

        // true, если используется прошивка, которая использует шаблоны 211 и 212
        private readonly bool useGate = true;

        /// <summary>
        /// One entry per possible byte value (256 entries), indexed in Crc_octets by the register's
        /// top byte XORed with the next input byte.
        /// </summary>
        private readonly uint[] CRC24tab = new uint[]
        {
            0, 8801531, 9098509, 825846, 9692897, 1419802, 1651692, 10452759,
            10584377, 2608578, 2839604, 11344079, 3303384, 11807523, 12104405, 4128302,
            12930697, 4391538, 5217156, 13227903, 5679208, 13690003, 14450021, 5910942,
            6606768, 14844747, 15604413, 6837830, 16197969, 7431594, 8256604, 16494759,
            840169, 9084178, 8783076, 18463, 10434312, 1670131, 1434117, 9678590,
            11358416, 2825259, 2590173, 10602790, 4109873, 12122826, 11821884, 3289031,
            13213536, 5231515, 4409965, 12912278, 5929345, 14431610, 13675660, 5693559,
            6823513, 15618722, 14863188, 6588335, 16513208, 8238147, 7417269, 16212302,
            1680338, 10481449, 9664223, 1391140, 9061683, 788936, 36926, 8838341,
            12067563, 4091408, 3340262, 11844381, 2868234, 11372785, 10555655, 2579964,
            14478683, 5939616, 5650518, 13661357, 5180346, 13190977, 12967607, 4428364,
            8219746, 16457881, 16234863, 7468436, 15633027, 6866552, 6578062, 14816117,
            1405499, 9649856, 10463030, 1698765, 8819930, 55329, 803287, 9047340,
            11858690, 3325945, 4072975, 12086004, 2561507, 10574104, 11387118, 2853909,
            13647026, 5664841, 5958079, 14460228, 4446803, 12949160, 13176670, 5194661,
            7454091, 16249200, 16476294, 8201341, 14834538, 6559633, 6852199, 15647388,
            3360676, 11864927, 12161705, 4185682, 10527045, 2551230, 2782280, 11286707,
            9619101, 1346150, 1577872, 10379115, 73852, 8875143, 9172337, 899466,
            16124205, 7357910, 8182816, 16421083, 6680524, 14918455, 15678145, 6911546,
            5736468, 13747439, 14507289, 5968354, 12873461, 4334094, 5159928, 13170435,
            4167245, 12180150, 11879232, 3346363, 11301036, 2767959, 2532769, 10545498,
            10360692, 1596303, 1360505, 9604738, 913813, 9157998, 8856728, 92259,
            16439492, 8164415, 7343561, 16138546, 6897189, 15692510, 14936872, 6662099,
            5986813, 14488838, 13733104, 5750795, 13156124, 5174247, 4352529, 12855018,
            2810998, 11315341, 10498427, 2522496, 12124823, 4148844, 3397530, 11901793,
            9135439, 862644, 110658, 8912057, 1606574, 10407765, 9590435, 1317464,
            15706879, 6940164, 6651890, 14889737, 8145950, 16384229, 16161043, 7394792,
            5123014, 13133629, 12910283, 4370992, 14535975, 5997020, 5707818, 13718737,
            2504095, 10516836, 11329682, 2796649, 11916158, 3383173, 4130419, 12143240,
            8893606, 129117, 876971, 9121104, 1331783, 9576124, 10389322, 1625009,
            14908182, 6633453, 6925851, 15721184, 7380471, 16175372, 16402682, 8127489,
            4389423, 12891860, 13119266, 5137369, 13704398, 5722165, 6015427, 14517560
        };

        /// <summary>
        /// The base constructor reads the row first; an empty CallNum forces nCall to "", so that
        /// HandShake refuses to connect, and the gate stays on unless the USE_MERCURY_GATE
        /// parameter is present.
        /// </summary>
        public Mercury_DCU(IDataReader myRead, Connect con) : base(myRead, con)
        {
            if (myRead["CallNum"].ToString() == "")
                nCall = "";
            if (MeterParam.ContainsKey("USE_MERCURY_GATE"))
            {
                // Only the exact text "0" turns the gate off; any other value keeps it on. The
                // readonly field can still be assigned here because this is the constructor.
                if (MeterParam["USE_MERCURY_GATE"].ToString() == "0")
                    useGate = false;
            }
        }

        /// <summary>
        /// Загрузка списка счетчиков
        /// </summary>
        private void LoadChannels()
        {
            // The list is replaced before the try, so after a failure Channels is empty or partly
            // filled but never null, and HandShake's Count check can run safely.
            Channels = new ArrayList();
            try
            {
                // Selects the active meters (dt_end is null) linked under this feeder. The five
                // left joins fetch the per-port flags stored in idtable 1–5, and coalesce defaults
                // each missing flag to 1, so a meter with no extra rows is read for everything.
                // PortID and idFider are concatenated straight into the SQL text.
                string query = "select l.*, " +
                    "m.serial, m.callnum, m.idSchet, m.idTypeSchet, m.drmeter, gr.value as periodgr, " +
                    "coalesce(p1.active, 1) as needAU, " +
                    "coalesce(p2.active, 1) as needGR, " +
                    "coalesce(p3.active, 1) as needSOB, " +
                    "coalesce(p4.active, 1) as needParam , " +
                    "coalesce(p5.active, 1) as readCurDay " +
                    "from t_FiderLink l, sp_grcom gr, t_schet m " +
                    "left join t_schetextparam p1 on m.idschet=p1.idschet and p1.idtable=1 and p1.idport= " + PortID + " " +
                    "left join t_schetextparam p2 on m.idschet=p2.idschet and p2.idtable=2 and p2.idport= " + PortID + " " +
                    "left join t_schetextparam p3 on m.idschet=p3.idschet and p3.idtable=3 and p3.idport= " + PortID + " " +
                    "left join t_schetextparam p4 on m.idschet=p4.idschet and p4.idtable=4 and p4.idport= " + PortID + " " +
                    "left join t_schetextparam p5 on m.idschet=p5.idschet and p5.idtable=5 and p5.idport= " + PortID + " " +
                    "where l.idSlave=m.idFiders and m.dt_end is null and m.idgrcom=gr.idgrcom and l.idMaster=" + idFider;
                // Limits the selection to the listed sub-devices when such a list is given.
                if (SubDevices != null && SubDevices.Count > 0)
                    query += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
                // The ordering means Channels follows channel number, which sets the order of
                // polling in LoadArchiveData.
                query += " order by channel";
                if (useDump)
                    WWErrors.ToConsole(Properties.CommonResource.logCreateMeterList, this);

                IDataReader myRead = null;
                // Opens or reopens the shared connection, storing it back because the toolkit may
                // return a new connection object.
                DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                try
                {
                    myRead = SQLQuery.Select(query, DBToolKit.sqlConn, true);

                    while (myRead.Read())
                    {
                        // A drmeter value of "0" becomes 15. Any value that fails to parse throws
                        // out of the loop; the outer catch logs it, and the records added so far
                        // stay in Channels.
                        Channel rec = new Channel
                        {
                            idSlaveFider = int.Parse(myRead["idSlave"].ToString()),
                            idSlaveMeter = int.Parse(myRead["idSchet"].ToString()),
                            serial = ulong.Parse(myRead["serial"].ToString()),
                            callNum = myRead["callnum"].ToString(),
                            type = byte.Parse(myRead["idTypeSchet"].ToString()),
                            drMeter = myRead["drmeter"].ToString() == "0" ? 15 : int.Parse(myRead["drmeter"].ToString()),
                            period = int.Parse(myRead["periodgr"].ToString()),
                            needAU = myRead["needAU"].ToString() == "1",
                            needGR = myRead["needGR"].ToString() == "1",
                            needSOB = myRead["needSOB"].ToString() == "1",
                            needParam = myRead["needParam"].ToString() == "1",
                            readCurDay = myRead["readCurDay"].ToString() == "1"
                        };
                        Channels.Add(rec);
                    }
                    myRead.Close();
                }
                finally
                {
                    // Closes the reader when the loop threw before the normal Close was reached.
                    if(myRead != null && !myRead.IsClosed)
                    {
                        myRead.Close();
                    }
                }
                if (Config.Instance.useDump_)
                    WWErrors.ToConsole(String.Format(Properties.CommonResource.logMeterSelected, Channels.Count), this);
            }
            catch (Exception ex)
            {
                // Errors are only logged, never rethrown; HandShake then sees whatever count the
                // list reached.
                WWErrors.ToConsole(Properties.CommonResource.logErrorMeterListCreate, ex);
            }
        }
        /// <summary>
        /// crc интерфейсного блока
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private byte[] Crc_octets(byte[] data)
        {
            // Table-driven CRC24: for each byte, the index is the register's bits 16–23 XORed with
            // the byte, the register shifts left by 8, and the table entry is XORed in.
            uint reg = CRC24_INIT;
            int index;
            for (int i = 0; i < data.Length; i++)
            {
                // The & 0xFF drops any bits above bit 23 that earlier shifts left in the uint, so
                // only the low 24-bit register feeds the index.
                index = ((int)(reg >> 16) ^ data[i]) & 0xFF;
                reg <<= 8;
                reg ^= CRC24tab[index];
            }
            // Clears the overflow bits that the shifts carried above bit 23.
            reg &= 0xFFFFFF;
            byte[] res = new byte[3];
            // Takes the first three bytes from BitConverter, which are the low-order bytes on
            // little-endian hosts. For empty input the result is 0xCE, 0x04, 0xB7.
            Array.Copy(BitConverter.GetBytes(reg), 0, res, 0, 3);
            return res;
        }



        /// <summary>
        /// Crc данных
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private byte CheckSum(byte[] data)
        {
            // The byte sum wraps modulo 256 and the result is the sum minus 1. For example, {0x83}
            // gives 0x82 and an empty array gives 0xFF.
            byte res = 0;
            for (int i = 0; i < data.Length; i++)
            {
                res += data[i];
            }
            return (byte)(res - 1);
        }

        /// <summary>
        /// Формирует интерфейсный блок и отправляет запрос через gate
        /// gate взаимодействует с устройствами через RS485
        /// </summary>
        private bool SendGateRequest(byte[] data, byte portNum, ref byte[] answer, ref int len)
        {
            try
            {
                // интерфейсный блок для шлюза
                byte[] inBlank = new byte[5];
                // Gate header: packet number little-endian in bytes 0–1, payload length
                // little-endian in bytes 2–3 (up to 65535), and the gate port in byte 4.
                inBlank[0] = (byte)(packNum & 0xFF); //AdrOut
                inBlank[1] = (byte)((packNum & 0xFF00) >> 8); //AdrOutHi
                inBlank[2] = (byte)(data.Length & 0xFF);
                inBlank[3] = (byte)((data.Length & 0xFF00) >> 8);
                inBlank[4] = portNum;  //001	Номер используемого порта шлюза (1-й порт)
                packNum++;

                // The CRC covers only the 5 header bytes and the checksum covers only the payload;
                // the frame is 3 CRC bytes, 5 header bytes, the payload and 1 checksum byte, which
                // is 9 bytes more than the payload.
                byte[] Crc = Crc_octets(inBlank);
                byte Sum = CheckSum(data);
                byte[] inData = new byte[data.Length + 9];
                Array.Copy(Crc, 0, inData, 0, Crc.Length);
                Array.Copy(inBlank, 0, inData, Crc.Length, inBlank.Length);
                Array.Copy(data, 0, inData, Crc.Length + inBlank.Length, data.Length);
                inData[inData.Length - 1] = Sum;


                comPort.Write(useDump, WriteTimeout, DelayHD, inData);
                // Waits DelayHD milliseconds after the write before reading the reply.
                Thread.Sleep((int)DelayHD);

                byte[] head = new byte[8];
                // The first 8 reply bytes mirror the request prefix, so offsets 5–6 hold the
                // little-endian payload length. One byte is added for the trailing checksum. For
                // example, head[5]=0x0A and head[6]=0 lead to 11 more bytes and a 19-byte answer.
                comPort.Read(ReadTimeout, head, 8);
                byte[] other = new byte[head[5] + (head[6] << 8) + 1];
                comPort.Read(ReadTimeout, other, other.Length);
                answer = new byte[head.Length + other.Length];
                Array.Copy(head, answer, head.Length);
                Array.Copy(other, 0, answer, head.Length, other.Length);
                len = answer.Length;
                return true;
            }
            catch (Exception ex)
            {
                // Timeouts and other read or write errors are logged and reported as false; answer
                // and len are then left untouched.
                WWErrors.ToConsole(Properties.CommonResource.logRequestNoData, ex);
                return false;
            }
        }

        /// <summary>
        /// Формирует блок связи и отправляет запрос электросчетчику
        /// </summary>
        private bool GetData(byte[] data, ref byte[] answer, ref int len)
        {
            try
            {
                byte[] inBlank = new byte[5];
                // Device header: bytes 0–1 fixed at 0xFF, iCall little-endian in bytes 2–3, and a
                // single-byte payload length in byte 4, so a payload longer than 255 bytes would
                // have its length truncated.
                inBlank[0] = 0xFF; //AdrOut
                inBlank[1] = 0xFF; //AdrOutHi
                inBlank[2] = (byte)(iCall & 0xFF);
                inBlank[3] = (byte)((iCall & 0xFF00) >> 8);
                inBlank[4] = (byte)data.Length;
                packNum++;

                byte[] Crc = Crc_octets(inBlank);
                byte Sum = CheckSum(data);
                byte[] inData = new byte[data.Length + 9];
                Array.Copy(Crc, 0, inData, 0, Crc.Length);
                Array.Copy(inBlank, 0, inData, Crc.Length, inBlank.Length);
                Array.Copy(data, 0, inData, Crc.Length + inBlank.Length, data.Length);
                inData[inData.Length - 1] = Sum;

                // In gate mode the complete device frame, CRC and checksum included, becomes the
                // gate payload on port 1.
                if (useGate)
                {
                    byte[] buf = null;
                    if (!SendGateRequest(inData, 1, ref buf, ref len))
                    {
                        return false;
                    }
                    // убираем интерфейсный блок
                    answer = new byte[buf.Length - 9];
                    Array.Copy(buf, 8, answer, 0, answer.Length);
                }
                else
                {
                    comPort.Write(useDump, WriteTimeout, DelayHD, inData);
                    Thread.Sleep((int)DelayHD);

                    byte[] head = new byte[8];
                    comPort.Read(ReadTimeout, head, 8);
                    // Byte 7 of the direct reply is the one-byte payload length, the same position
                    // as in the request frame, plus 1 for the checksum.
                    byte[] other = new byte[head[7] + 1];
                    comPort.Read(ReadTimeout, other, other.Length);
                    answer = new byte[head.Length + other.Length];
                    Array.Copy(head, answer, head.Length);
                    Array.Copy(other, 0, answer, head.Length, other.Length);
                    len = answer.Length;
                }
                return true;
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole(Properties.CommonResource.logRequestNoData, ex);
                return false;
            }
        }


        /// <summary>
        /// Конвертор Octets to Date for hours
        /// </summary>
        private DateTime BufToDate(byte[] inBuffer, int start)
        {
            // Byte layout from start: second, minute, hour, one unused byte, then day, month and
            // year. Day and month are zero-based, so a day byte of 4 means the 5th, and the year
            // is 2000 plus the byte. Out-of-range bytes make the DateTime constructor throw.
            return new DateTime(2000 + inBuffer[start + 6], inBuffer[start + 5] + 1, inBuffer[start + 4] + 1, inBuffer[start + 2], inBuffer[start + 1], inBuffer[start]);
        }

        /// <summary>
        /// Конвертор Octets to Date for days
        /// </summary>
        private DateTime BufToDateShort(byte[] inBuffer, int start)
        {
            // Shorter layout with no seconds: minute, hour, day, month and year at offsets 0–4,
            // with the same zero-based day and month and the same 2000 year base.
            return new DateTime(2000 + inBuffer[start + 4], inBuffer[start + 3] + 1, inBuffer[start + 2] + 1, inBuffer[start + 1], inBuffer[start], 0);
        }

        public override void HandShake(int repeat)
        {
            // Cleared first, so a failed or interrupted handshake always leaves the flag false.
            handshake = false;
            // This check sits outside the try, so a missing number throws to the caller instead of
            // only being logged.
            if (String.IsNullOrEmpty(nCall))
            {
                WWErrors.ToConsole("Не указан логический номер!", this);
                throw new Exception(Properties.CommonResource.logErrorMeterConnect);
            }
            try
            {
                // A non-numeric number or one above 65535 throws here; the catch below logs it,
                // and LoadChannels is then skipped.
                iCall = ushort.Parse(nCall);
                int i = 0;
                // Each failed exchange uses one of the repeat attempts. When repeat is 0 no
                // request is sent and the flag stays false, but LoadChannels still runs.
                while (i < repeat)
                {
                    // если используем шлюз, то делаем запрос 211 шаблона.
                    if (useGate)
                    {
                        // The gate request goes to gate port 0 and its reply is not examined; only
                        // its success decides whether the device request follows.
                        byte[] inBlank1 = new byte[] { 0x01, 0x1A, 0x22, 0x04 };
                        byte[] other = null;
                        int len = 0;
                        if (!SendGateRequest(inBlank1, 0, ref other, ref len))
                        {
                            i++;
                            continue;
                        }
                    }

                    // запрос 212 шаблона
                    byte[] data1 = new byte[] { 0x83 };
                    byte[] answer = null;
                    int len1 = 0;
                    // After a device failure the next attempt sends the gate request again before
                    // retrying.
                    if (!GetData(data1, ref answer, ref len1))
                    {
                        i++;
                    }
                    else
                    {
                        // The version text runs from byte 9 up to, but not including, the last
                        // byte, which is the checksum, and is decoded as code page 1251.
                        string version = System.Text.Encoding.GetEncoding(1251).GetString(answer, 9, answer.Length - 10);
                        if (useDump)
                            WWErrors.ToConsole(Properties.CommonResource.logDeviceVersion + " " + version, this);
                        handshake = true;
                        break;
                    }
                }
                // Runs whether or not the device answered, so Channels is refreshed even when the
                // handshake failed.
                LoadChannels();
                // With no channels to poll, the connection is treated as failed.
                if (Channels.Count == 0)
                {
                    WWErrors.ToConsole(Properties.CommonResource.logNoMeterForReq);
                    handshake = false;
                    return;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown; callers must check the handshake flag.
                WWErrors.ToConsole(Capt + Properties.CommonResource.cConnectionError, ex);
            }
        }

        /// <summary>
        /// The flag ends false on every path; nothing is sent to the device.
        /// </summary>
        public override void Close()
        {
            try
            {
                WWErrors.ToConsole(Properties.CommonResource.logMeterClose.Trim() + " ", this);
                if (handshake)
                {
                    handshake = false;
                }
            }
            catch { }
            finally
            {
                handshake = false;
            }
        }

        public override DateTime GetTime()
        {
            try
            {
                // Without a successful handshake this throws at once, and the catch below wraps
                // the exception with the read-time error text.
                if (!handshake) throw new Exception("");
                // 81H – расширенный запрос на чтение текущего значения календаря
                byte[] data1 = new byte[] { 0x81 };
                byte[] answer = null;
                int len1 = 0;
                // (d4h) 81 III sss tt1 .. ttN CC - стандартный ответ на запроc 81H (00H: дата-время заодно)
                if (!GetData(data1, ref answer, ref len1))
                {
                    throw new Exception("");
                }

                // The calendar value starts at byte 9 of the reply and is decoded with BufToDate.
                return BufToDate(answer, 9);
            }
            catch (Exception ex)
            {
                throw WWErrors.CatchException(ex, true, true, Capt + ": " + Properties.CommonResource.cReadDateTimeError);
            }
        }

        public override void SetTime(DateTime newTime)
        {

        }

        public override void LoadArchiveData()
        {
            try
            {
                // Each channel is handled in its own try, so a failure on one meter is logged and
                // the loop moves on to the next.
                foreach (Channel rec in Channels)
                {
                    if (rec.needAU)
                    {
                        try
                        {
                            // The start point is the last billing date, or the last autoread date
                            // when readCurDay is false. A channel already up to today is skipped.
                            DateTime dt = GetLastDataBillingV2(rec.idSlaveMeter, 0);
                            if (!rec.readCurDay)
                            {
                                dt = GetLastDataAutoread(rec.idSlaveMeter, 0);
                            }
                            if (dt >= DateTime.Today) continue;

                            if (String.IsNullOrEmpty(rec.callNum))
                            {
                                WWErrors.ToConsole(Properties.CommonResource.logCallNumNotEnter + " SN-" + rec.serial, new object[0]);
                                continue;
                            }

                            // начинаем с даты, следующей за последней имеющейся
                            dt = dt.AddDays(1);

                            WWErrors.ToConsole("SN-" + rec.serial + " : " + Properties.CommonResource.logLoadArchiveDataFromDate.Trim() + " " + dt, new object[0]);

                            // The request is the command byte followed by the channel address
                            // little-endian; for example, callNum "300" is sent as 0x2C, 0x01. A
                            // callNum above 65535 throws and only this channel fails.
                            int addr = ushort.Parse(rec.callNum);
                            List<string> sqls = new List<string>();
                            byte ePAram = 0x85;
                            for (int i = 0; i < 1; i++)
                            {
                                byte[] data1 = new byte[] { ePAram, (byte)(addr & 0xFF), (byte)(addr >> 8) };
                                byte[] answer = null;
                                int len1 = 0;
                                if (!GetData(data1, ref answer, ref len1))
                                {
                                    throw new Exception("");
                                }
                                // Replies of 10 bytes or fewer hold no event records.
                                if (answer.Length > 10)
                                {
                                    // Holds the timestamp of the first record dated today or
                                    // later, so that all such records share one timestamp.
                                    DateTime dtMin = DateTime.MinValue;
                                    // Records are 11 bytes each, starting at byte 11. The bound
                                    // uses len1 from GetData; for example, len1 of 45 gives
                                    // records at 11, 22 and 33. In gate mode len1 is the gate
                                    // reply length.
                                    for (int j = 11; j < len1 - 10; j = j + 11)
                                    {
                                        //	Код события активных потоков энергии
                                        //  Код события реактивных потоков энергии
                                        byte eCode = answer[j];
                                        // Only these eight codes produce readings; every other
                                        // record is skipped.
                                        if ((eCode == 0x4F) || (eCode == 0x40) || (eCode == 0x41) || (eCode == 0x42)
                                            || (eCode == 0x0F) || (eCode == 0x00) || (eCode == 0x01) || (eCode == 0x02)
                                            )
                                        {
                                            // The record date sits at offset 6. A record from an
                                            // earlier day is stamped at midnight after that day,
                                            // so an event at 13:40 on some day becomes 00:00 of
                                            // the next day.
                                            DateTime dtCur = BufToDateShort(answer, j + 6);
                                            if (dtCur.Date < DateTime.Today)
                                                dtCur = dtCur.Date.AddDays(1);
                                            else
                                            {
                                                // Records dated today or later keep the first such
                                                // time seen instead of their own.
                                                if (dtMin != DateTime.MinValue)
                                                    dtCur = dtMin;
                                                else
                                                    dtMin = dtCur;
                                            }

                                            // Drops records before the day after the last stored
                                            // one, so data already stored is not written again.
                                            if (dtCur < dt)
                                            {
                                                // еще не все данные попали в АЦП, для них будем дополнительно при следующих запусках получать данные
                                                continue;
                                            }

                                            double d = -1;
                                            int tariff = 0;
                                            // Maps codes 0x4F/0x0F to tariff 0, 0x40/0x00 to
                                            // tariff 1, 0x41/0x01 to tariff 2 and 0x42/0x02 to
                                            // tariff 3.
                                            switch (eCode) // тариф 
                                            {
                                                case 0x4F:
                                                case 0x0F:
                                                    tariff = 0;
                                                    break;
                                                case 0x40:
                                                case 0x00:
                                                    tariff = 1;
                                                    break;
                                                case 0x41:
                                                case 0x01:
                                                    tariff = 2;
                                                    break;
                                                case 0x42:
                                                case 0x02:
                                                    tariff = 3;
                                                    break;
                                                default:
                                                    tariff = 0;
                                                    break;
                                            }
                                            if ((eCode == 0x4F) || (eCode == 0x40) || (eCode == 0x41) || (eCode == 0x42))
                                            {
                                                // A 24-bit little-endian value from bytes 1–3 of the
                                                // record; for example, 0x10, 0x27, 0x00 gives 10000.
                                                d = ((int)(answer[j + 3]) << 16) + ((int)(answer[j + 2] & 0xFF) << 8) + (int)(answer[j + 1] & 0xFF);
                                            }
                                            // 	Код события невосстанавливаемого отказа ЭII и его сброса
                                            // 	Код события восстанавливаемого отказа ЭII и его сброса
                                            // 	Код события параметрирования ЭII
                                            else if ((eCode == 0x0F) || (eCode == 0x00) || (eCode == 0x01) || (eCode == 0x02))
                                            {
                                                // получаем значения только на начало раза (предыдущие сутки)
                                                double dZn1 = MainVar.localDM.GetDoubleNE("select zn1 from d_autoread where idfiders={0} and dt=(" +
                                                    "select max(dt) from d_autoread where idfiders={0} and dt<={1})",
                                                    new object[]{
                                                        rec.idSlaveFider,
                                                        MainVar.DateToDateTimeFormat(dtCur)});
                                                // The record holds only a 16-bit value, which is
                                                // placed within a block of 10000 taken from the
                                                // latest stored zn1 on or before dtCur. For example,
                                                // with zn1 123456, dP1 is 120000 and the remainder
                                                // is 3456; a value of 5000 gives 125000 and a value
                                                // of 2000 gives 132000. With no positive stored zn1,
                                                // d stays -1 and the record is skipped.
                                                if (dZn1 > 0)
                                                {
                                                    int value1 = ((answer[j + 2] & 0xFF) << 8) + (int)(answer[j + 1] & 0xFF);
                                                    int dP1 = ((int)dZn1 / 10000) * 10000;
                                                    if (((int)dZn1 - dP1) <= value1)
                                                    {
                                                        d = dP1 + value1;
                                                    }
                                                    else
                                                    {
                                                        d = dP1 + 10000 + value1;
                                                    }
                                                }
                                            }
                                            // The argument list is built as text: feeder id,
                                            // quoted timestamp, value, the fixed flags and the
                                            // tariff.
                                            if (d != -1)
                                            {
                                                sqls.Add(MainVar.MakeExecSQL("AddToData", rec.idSlaveFider.ToString() + ", '" + dtCur.ToString(MainVar.cDTime) + "', " + d.ToString() + ", 1, 1, 1, 8, " + tariff.ToString() + ", 255, 100, 0"));
                                            }
                                        }
                                    }
                                }
                                ePAram = 0x82;
                            }
                            // Nothing is written and GetAuOK is not set when no record yielded a
                            // value. queryResult must be filled before ExecSqls is called.
                            if (sqls.Count > 0)
                            {
                                queryResult = sqls.ToArray();
                                ExecSqls();
                                GetAuOK = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Logs only the message and serial number, then the loop continues
                            // with the next channel.
                            WWErrors.ToConsole(Properties.CommonResource.logErrDataParse.Trim() + " (" + rec.serial + ") : " + ex.Message, new object[0]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only by errors outside the per-channel try, such as Channels being null;
                // these are wrapped and rethrown.
                string str = Capt + Properties.CommonResource.cReadArchiveError;
                throw WWErrors.CatchException(ex, true, true, str);
            }
        }

        /// <summary>
        /// Чтение данных профиля нагрузки
        /// </summary>
        public override void LoadProfileData()
        {
            try
            {
                foreach (Channel rec in Channels)
                {
                    if (rec.needGR)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are wrapped with the profile-read text and rethrown, as in
                // LoadArchiveData.
                string str = Capt + Properties.CommonResource.cReadProfileError;
                throw WWErrors.CatchException(ex, true, true, str);
            }
        }

        /// <summary>
        /// Чтение данных о потреблении
        /// </summary>
        public override void LoadEnergyParam()
        {

        }

        /// <summary>
        /// Чтение данных о событиях в счетчике
        /// </summary>
        public override void LoadLogEventData()
        {

        }

        #region Вспомогательные классы
        /// <summary>
        /// Описывает канал связи с электросчетчиком
        /// </summary>
        private class Channel
        {
            /// <summary>
            /// код устройства в БД
            /// </summary>
            public int idSlaveFider;
            /// <summary>
            /// код устройства в БД
            /// </summary>
            public int idSlaveMeter;
            /// <summary>
            /// Серийный номер
            /// </summary>
            public ulong serial;
            /// <summary>
            /// Адрес канала
            /// </summary>
            public string callNum;
            /// <summary>
            /// Тип серийного номера
            /// </summary>
            public byte type;
            /// <summary>
            /// Глубина хранения ГР
            /// </summary>
            public int drMeter;
            /// <summary>
            /// Период интегрирования данных
            /// </summary>
            public int period;
            /// <summary>
            /// Необходимо ли читать АУ
            /// </summary>
            public bool needAU;
            /// <summary>
            /// Необходимо ли читать ГР
            /// </summary>
            public bool needGR;
            /// <summary>
            /// Необходимо ли читать СОБ
            /// </summary>
            public bool needSOB;
            /// <summary>
            /// Необходимо ли читать Параметрирование
            /// </summary>
            public bool needParam;
            /// <summary>
            /// Необходимо ли читать текущие сутки
            /// </summary>
            public bool readCurDay;
        }
        #endregion
    }


}
