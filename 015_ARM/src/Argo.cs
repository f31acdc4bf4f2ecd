/*
 * Drives a meter over a framed request/response protocol and stores what it reads as SQL calls.
 * Each public method builds a Packet subclass holding a one-byte command and passes it to
 * SendPacket. SendPacket writes the frame, reads the reply and retries on failure. A reply frame
 * is address, length, data and CRC; MakeOut checks it, then each subclass's AfterMakeOut decodes
 * the data into properties. GetSqls turns those properties into "AddToData" statements, which are
 * put in queryResult and run by ExecSqls. One 1024-byte buffer is shared by every request and
 * every reply, so only one exchange can be in progress at a time.
 */
namespace ARM
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// Device class for meters of this type. Setting time, load profile, day-start archive and
    /// event log are answered with a log message only.
    /// </summary>
    public class Argo : MeterDevice
    {
        /// <summary>
        /// Default number of write/read attempts per packet in SendPacket.
        /// </summary>
        private const int MAX_WRITEREAD_TRYES = 3;
        /// <summary>
        /// Divisor for raw tariff counters, so a raw value of 12345 is stored as 12.345.
        /// </summary>
        const double ENERGY_COEF = 1000;

        /// <summary>
        /// Device address sent as the first two bytes of every request frame.
        /// </summary>
        private readonly ushort _addr;
        /// <summary>
        /// Scratch buffer for both outgoing and incoming frames, so a reply can hold at most 1018
        /// data bytes.
        /// </summary>
        private readonly byte[] _localBuf = new byte[1024];

        public Argo(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            // nCall must parse as a number from 0 to 65535, or construction throws.
            _addr = ushort.Parse(nCall);
        }

        #region Low-level protocol
        /// <summary>
        /// Reads one reply frame into _localBuf and hands it to the packet to decode; checks fail
        /// by throwing, not by returning false.
        /// </summary>
        private bool Read(Packet p)
        {
            comPort.ReadOffset(ReadTimeout, _localBuf, 0, 4);
            // Bytes 2–3 of the header give the data length, read in host byte order as
            // BitConverter does.
            ushort size = BitConverter.ToUInt16(_localBuf, 2);
            // The frame is size data bytes plus 4 header and 2 CRC bytes. For example, size 83
            // needs 89 bytes, which fits.
            if (size + 6 > _localBuf.Length)
                throw new System.Exception("Packet length error");
            // Reads the data and the trailing CRC right after the 4 header bytes already in the
            // buffer.
            comPort.ReadOffset(ReadTimeout, _localBuf, 4, size + 2);

            return p.MakeOut(_localBuf);
        }

        /// <summary>
        /// Encodes the request into _localBuf and counts it as sent when the port reports more than
        /// zero bytes written.
        /// </summary>
        private bool Write(Packet p)
        {
            int cnt = p.Make(_localBuf);
            return comPort.Write(_localBuf, 0, cnt) > 0;
        }

        /// <summary>
        /// Any stops at the first attempt where both write and read succeed, so a good exchange is
        /// never repeated. A tryCount of 0 sends nothing and returns false.
        /// </summary>
        private bool SendPacket(Packet p, int tryCount = MAX_WRITEREAD_TRYES, bool showErrors = true)
        {
            return Enumerable.Range(0, tryCount).Any(x =>
            {
                try
                {
                    // Each attempt rebuilds and resends the whole frame. A throwing read, such as
                    // a CRC or length error, costs just that attempt.
                    return Write(p) && Read(p);
                }
                catch (Exception ex)
                {
                    // HandShake passes false so that failed probes are not logged as errors.
                    if (showErrors)
                        logger.ToLogError("SendPacket error", ex);
                    return false;
                }
            });
        }

        #endregion

        #region ARM methods

        /// <summary>
        /// Asks for factory settings. Only a decoded reply sets MeterSerial and the handshake flag;
        /// a failure leaves both as they were.
        /// </summary>
        public override void HandShake(int repeat)
        {
            FactorySettingsPacket x = new FactorySettingsPacket(_addr);
            // Uses the caller's repeat count in place of the default three attempts.
            if (SendPacket(x, repeat, false))
            {
                this.logger.ToLog($"Соединение установлено. soft={x.SoftVersion} hard={x.HardVersion} scheme={x.SchemeVersion}");

                MeterSerial = x.Serial;
                handshake = true;
            }
        }

        /// <summary>
        /// Reads the meter clock with up to three attempts.
        /// </summary>
        public override DateTime GetTime()
        {
            logger.ToLog("Чтение времени счетчика");
            CalendarPacket p = new CalendarPacket(_addr);
            if (SendPacket(p))
                return p.Value;

            // Thrown only after every attempt has failed.
            throw new System.Exception(Properties.CommonResource.cReadDateTimeError);
        }

        /// <summary>
        /// Reads tariff counters and stores them with the meter's current time. GetAuOK is set only
        /// after a successful exchange and after the statements have run.
        /// </summary>
        public override void LoadCurrent()
        {
            // данные из прибора только на начало действующих суток!
            logger.ToLog("Чтение текущих показаний");
            TariffReadingsPacket p = new TariffReadingsPacket(_addr);
            if (SendPacket(p))
            {
                // The same packet data is turned into statements more than once below, so the
                // timestamp is fixed as a string first.
                string sdt = GetTimeSmart().ToString(MainVar.cDTime);
                var sqls = p.GetSqls(sdt, this.IdFider);

                // если время на счётчике до 4 утра, то не покрываем почасовку, читаем ещё и за предыдущий день
                if (GetTimeSmart().TimeOfDay.Hours < 4 && GetLastDataBillingV2() < DateTime.Today)
                {
                    // Adds a second copy of the same readings, stamped at midnight of the meter's
                    // date, when the meter clock is before 04:00 and the last billing data
                    // predates today.
                    sdt = GetTimeSmart().Date.ToString(MainVar.cDTime);
                    sqls.AddRange(p.GetSqls(sdt, this.IdFider));
                }

                // The statement list is handed over through queryResult, which ExecSqls then runs.
                queryResult = sqls.ToArray();
                ExecSqls();

                GetAuOK = true;
            }
        }

        /// <summary>
        /// Reads instantaneous network values and stores the 16 rows GetSqls builds, all with one
        /// timestamp.
        /// </summary>
        public override void LoadEnergyParam()
        {
            logger.ToLog("Чтение параметров сети");
            InstantValuesPacket x = new InstantValuesPacket(_addr);
            if (SendPacket(x))
            {
                string sdt = GetTimeSmart().ToString(MainVar.cDTime);
                // Nothing is stored when all three attempts fail.
                queryResult = x.GetSqls(sdt, IdFider).ToArray();
                ExecSqls();
            }
        }

        // Установка времени
        public override void SetTime(DateTime newTime)
        {
            logger.ToLog("Установка времени не поддерживается счетчиком");
        }

        // График нагрузки
        public override void LoadProfileData()
        {
            logger.ToLog("График нагрузки не поддерживается счетчиком");
        }

        // Показания на начало суток
        public override void LoadArchiveData()
        {
            logger.ToLog("Показания на начало суток не поддерживаются счетчиком");
        }

        public override void LoadLogEventData()
        {
            logger.ToLog("Журнал событий не поддерживается счетчиком");
        }

        #endregion

        #region Packets

        /// <summary>
        /// Base for all request/reply pairs. A subclass sets SEND_DATA in its constructor, and Make
        /// must be called before MakeOut because the reply is read only after the request is
        /// written.
        /// </summary>
        protected abstract class Packet
        {
            /// <summary>
            /// Fields decoded from the last reply frame by MakeOut.
            /// </summary>
            protected ushort READ_ADR, READ_LEN;
            protected byte[] READ_DATA;
            protected ushort READ_CRC;

            /// <summary>
            /// Fields of the request frame; SEND_LEN and SEND_CRC are recomputed by each Make call.
            /// </summary>
            protected ushort SEND_ADR, SEND_LEN;
            protected byte[] SEND_DATA;
            protected ushort SEND_CRC;

            /// <summary>
            /// Decodes READ_DATA into the subclass's properties. It runs only after the CRC has
            /// matched.
            /// </summary>
            protected abstract bool AfterMakeOut();

            public Packet(ushort addr)
            {
                SEND_ADR = addr;
                SEND_LEN = 0;
                SEND_CRC = 0;
                SEND_DATA = null;
            }

            /// <summary>
            /// Folds one byte into a CRC-16 bit by bit, least significant bit first, using the
            /// reflected CCITT polynomial 0x8408.
            /// </summary>
            private ushort UpdateCrc(byte Data, ushort CurrentCrc)
            {
                for (byte b = 0; b != 8; b++)
                {
                    // Compares the low bit of the data with the low bit of the CRC before
                    // shifting; when they differ the polynomial is applied.
                    byte saveData = (byte)(Data ^ (byte)CurrentCrc);
                    CurrentCrc >>= 1;
                    if ((saveData & 1) == 1)
                        CurrentCrc ^= (ushort)0x8408;
                    Data >>= 1;
                }

                return CurrentCrc;
            }

            /// <summary>
            /// Writes address, length, data and CRC into buff and returns the frame length. For a
            /// one-byte command that is 2+2+1+2 = 7 bytes.
            /// </summary>
            public int Make(byte[] buff)
            {
                int i = 0;

                // для расчета CRC
                SEND_CRC = 0;
                // The length counts only the data bytes, not the header or CRC.
                SEND_LEN = (ushort)(SEND_DATA.Length);

                // make packet
                BitConverter.GetBytes(SEND_ADR).CopyTo(buff, i);
                i += 2;

                // The length always goes at bytes 2–3, right after the 2-byte address.
                BitConverter.GetBytes(SEND_LEN).CopyTo(buff, 2);
                i += 2;

                SEND_DATA.CopyTo(buff, i);
                i += SEND_DATA.Length;

                // calc crc
                buff.Take(i).ToList().ForEach(x => SEND_CRC = UpdateCrc(x, SEND_CRC));
                // The CRC covers the header and data, starting from zero, and is appended in host
                // byte order.
                BitConverter.GetBytes(SEND_CRC).CopyTo(buff, i);
                i += 2;

                return i;
            }

            /// <summary>
            /// Splits a reply frame already in buf into address, length, data and CRC, checks the
            /// CRC, then lets the subclass decode the data.
            /// </summary>
            public virtual bool MakeOut(byte[] buf)
            {
                int i = 0;

                // make packet
                READ_ADR = BitConverter.ToUInt16(buf, i);
                i += 2;

                READ_LEN = BitConverter.ToUInt16(buf, 2);
                i += 2;

                // Rejects a declared length that would run past the end of buf.
                if (i + READ_LEN + 2 > buf.Length)
                    throw new System.Exception("Packet length error");

                READ_DATA = new byte[READ_LEN];
                // The data always starts at offset 4, right after the header.
                System.Buffer.BlockCopy(buf, 4, READ_DATA, 0, READ_LEN);
                i += READ_LEN;

                // calc crc
                READ_CRC = BitConverter.ToUInt16(buf, i);
                ushort calcCrc = 0;
                // The CRC is recomputed over the same header and data span that Make uses for
                // requests.
                buf.Take(i).ToList().ForEach(x => calcCrc = UpdateCrc(x, calcCrc));
                if (READ_CRC != calcCrc)
                    throw new System.Exception("Crc error");

                return AfterMakeOut();
            }
        }

        /// <summary>
        /// Command 0x10 reply: serial number and three version words. The reply needs at least 14
        /// data bytes, or decoding throws and SendPacket counts it as a failed attempt.
        /// </summary>
        protected class FactorySettingsPacket : Packet
        {
            public uint Serial { get; private set; }
            public ushort SoftVersion { get; private set; }
            public ushort SchemeVersion { get; private set; }
            public ushort HardVersion { get; private set; }

            public FactorySettingsPacket(ushort addr)
                : base(addr)
            {
                base.SEND_DATA = new byte[] { 0x10 };
            }

            /// <summary>
            /// Bytes 0–3 of the data are skipped; the serial is at 4–7 and the versions at 8, 10
            /// and 12.
            /// </summary>
            protected override bool AfterMakeOut()
            {
                Serial = BitConverter.ToUInt32(READ_DATA, 4);
                SoftVersion = BitConverter.ToUInt16(READ_DATA, 8);
                SchemeVersion = BitConverter.ToUInt16(READ_DATA, 10);
                HardVersion = BitConverter.ToUInt16(READ_DATA, 12);

                return true;
            }
        }

        /// <summary>
        /// Command 0x02 reply: the meter's calendar date and time as single bytes.
        /// </summary>
        protected class CalendarPacket : Packet
        {
            public DateTime Value { get; private set; }

            public CalendarPacket(ushort addr)
                : base(addr)
            {
                base.SEND_DATA = new byte[] { 0x02 };
            }

            protected override bool AfterMakeOut()
            {
                // Byte order is day, month, two-digit year added to 2000, hour, minute, second.
                // Values out of range make DateTime throw, which counts as a failed attempt.
                Value = new DateTime(2000 + READ_DATA[2], READ_DATA[1], READ_DATA[0], READ_DATA[3], READ_DATA[4], READ_DATA[5]);
                return true;
            }
        }

        /// <summary>
        /// Command 0x01 reply: two floats followed by three per-phase records, 8 + 3×25 = 83 data
        /// bytes in all.
        /// </summary>
        protected class InstantValuesPacket : Packet
        {
            public float Time { get; private set; }
            public float Freq { get; private set; }
            public List<Pstat> Pstats { get; private set; }

            public InstantValuesPacket(ushort addr)
                : base(addr)
            {
                base.SEND_DATA = new byte[] { 0x01 };
            }

            /// <summary>
            /// offset is passed by ref through each Pstat so that records are read one after
            /// another.
            /// </summary>
            protected override bool AfterMakeOut()
            {
                int offset = 0;
                Time = BitConverter.ToSingle(READ_DATA, offset); offset += 4;
                Freq = BitConverter.ToSingle(READ_DATA, offset); offset += 4;
                Pstats = new List<Pstat>();
                for (ushort i = 0; i < 3; i++)
                    Pstats.Add(new Pstat(READ_DATA, ref offset));

                return true;
            }

            /// <summary>
            /// Builds the frequency row and then per-phase rows for voltage, current, active power,
            /// Fpower and angle; Time, Rpower and the state byte are not written. Call it only
            /// after a successful exchange, because Pstats is null before that.
            /// </summary>
            internal List<string> GetSqls(string dt, int idFider)
            {
                var sqlList = new List<string>();

                // Floats are printed with the invariant culture so the SQL text always uses a dot
                // as the decimal separator.
                sqlList.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt + "'," + Freq.ToString(CultureInfo.InvariantCulture) + ", 0,0," + 14 + ",7,0, 255,100,0"));

                // Within the voltage, current and power groups, the code passed for phases 1, 2
                // and 3 steps by 20.
                sqlList.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt + "', " + Pstats[0].U.ToString(CultureInfo.InvariantCulture) + ",0,0," + 32 + ",7,0, 255,0,0"));
                sqlList.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt + "', " + Pstats[1].U.ToString(CultureInfo.InvariantCulture) + ",0,0," + 52 + ",7,0, 255,0,0"));
                sqlList.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt + "', " + Pstats[2].U.ToString(CultureInfo.InvariantCulture) + ",0,0," + 72 + ",7,0, 255,0,0"));

                sqlList.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt + "', " + Pstats[0].I.ToString(CultureInfo.InvariantCulture) + ",0,0," + 31 + ",7,0, 255,0,0"));
                sqlList.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt + "', " + Pstats[1].I.ToString(CultureInfo.InvariantCulture) + ",0,0," + 51 + ",7,0, 255,0,0"));
                sqlList.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt + "', " + Pstats[2].I.ToString(CultureInfo.InvariantCulture) + ",0,0," + 71 + ",7,0, 255,0,0"));

                sqlList.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt + "', " + Pstats[0].Apower.ToString(CultureInfo.InvariantCulture) + ",0,0," + 21 + ",7,0, 255,0,0"));
                sqlList.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt + "', " + Pstats[1].Apower.ToString(CultureInfo.InvariantCulture) + ",0,0," + 41 + ",7,0, 255,0,0"));
                sqlList.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt + "', " + Pstats[2].Apower.ToString(CultureInfo.InvariantCulture) + ",0,0," + 61 + ",7,0, 255,0,0"));

                sqlList.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt + "', " + Pstats[0].Fpower.ToString(CultureInfo.InvariantCulture) + ",0,0," + 29 + ",7,0, 255,0,0"));
                sqlList.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt + "', " + Pstats[1].Fpower.ToString(CultureInfo.InvariantCulture) + ",0,0," + 49 + ",7,0, 255,0,0"));
                sqlList.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt + "', " + Pstats[2].Fpower.ToString(CultureInfo.InvariantCulture) + ",0,0," + 69 + ",7,0, 255,0,0"));

                // Angle rows keep the same code 81 for every phase and vary the later field
                // instead (40, 51, 62).
                sqlList.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt + "', " + Pstats[0].IUangle.ToString(CultureInfo.InvariantCulture) + ",1,1,81,7,40,255,0,0"));
                sqlList.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt + "', " + Pstats[1].IUangle.ToString(CultureInfo.InvariantCulture) + ",1,1,81,7,51,255,0,0"));
                sqlList.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt + "', " + Pstats[2].IUangle.ToString(CultureInfo.InvariantCulture) + ",1,1,81,7,62,255,0,0"));

                return sqlList;
            }

            /// <summary>
            /// One phase record: a state byte followed by six floats, 25 bytes, consumed from the
            /// caller's offset.
            /// </summary>
            public class Pstat
            {
                public byte PhaseState_s { get; private set; }

                public float Apower { get; private set; }
                public float Rpower { get; private set; }
                public float Fpower { get; private set; }
                public float U { get; private set; }
                public float I { get; private set; }
                public float IUangle { get; private set; }

                public Pstat(byte[] data, ref int offset)
                {
                    PhaseState_s = data[offset++];
                    Apower = BitConverter.ToSingle(data, offset); offset += 4;
                    Rpower = BitConverter.ToSingle(data, offset); offset += 4;
                    Fpower = BitConverter.ToSingle(data, offset); offset += 4;
                    U = BitConverter.ToSingle(data, offset); offset += 4;
                    I = BitConverter.ToSingle(data, offset); offset += 4;
                    IUangle = BitConverter.ToSingle(data, offset); offset += 4;
                }
            }
        }

        /// <summary>
        /// Command 0x0F reply: four records of five 32-bit counters, 80 data bytes.
        /// </summary>
        protected class ReadingsPacket : Packet
        {
            public List<Energy> Energys { get; private set; }

            public ReadingsPacket(ushort addr)
                : base(addr)
            {
                base.SEND_DATA = new byte[] { 0x0F };
            }

            /// <summary>
            /// Records are read back to back from offset 0 with no leading byte, unlike
            /// TariffReadingsPacket.
            /// </summary>
            protected override bool AfterMakeOut()
            {
                int offset = 0;
                Energys = new List<Energy>();
                for (ushort i = 0; i < 4; i++)
                    Energys.Add(new Energy(READ_DATA, ref offset));

                return true;
            }

            public class Energy
            {
                public uint Aplus { get; private set; }
                public uint Aminus { get; private set; }
                public uint Rplus { get; private set; }
                public uint Rminus { get; private set; }
                public uint Fpower { get; private set; }

                public Energy(byte[] data, ref int offset)
                {
                    Aplus = BitConverter.ToUInt32(data, offset);
                    offset += 4;

                    Aminus = BitConverter.ToUInt32(data, offset);
                    offset += 4;

                    Rplus = BitConverter.ToUInt32(data, offset);
                    offset += 4;

                    Rminus = BitConverter.ToUInt32(data, offset);
                    offset += 4;

                    Fpower = BitConverter.ToUInt32(data, offset);
                    offset += 4;
                }
            }
        }

        /// <summary>
        /// Command 0x15 reply: one tariff byte then four records of four 32-bit tariff counters, 65
        /// data bytes.
        /// </summary>
        protected class TariffReadingsPacket : Packet
        {
            public byte Tariff { get; private set; }
            public List<Energy> Energys { get; private set; }

            public TariffReadingsPacket(ushort addr)
                : base(addr)
            {
                base.SEND_DATA = new byte[] { 0x15 };
            }

            /// <summary>
            /// The leading tariff byte is consumed first, so the records start at offset 1.
            /// </summary>
            protected override bool AfterMakeOut()
            {
                int offset = 0;
                Tariff = READ_DATA[offset++];
                Energys = new List<Energy>();
                for (ushort i = 0; i < 4; i++)
                    Energys.Add(new Energy(READ_DATA, ref offset));

                return true;
            }

            /// <summary>
            /// For each of the four records, emits rows for tariffs 1 to 3 and a total row, 16 in
            /// all, with the record number i+1 passed alongside.
            /// </summary>
            internal List<string> GetSqls(string dt, int idFider)
            {
                var sqlList = Energys.SelectMany((v, i) =>
                {
                    var e = new List<string>();
                    // Counters are scaled by ENERGY_COEF, so a raw T1 of 5000 becomes 1.
                    e.Add(MainVar.MakeExecSQL("AddToData", $"{idFider} , '{dt}', {(((double)v.T1)/ENERGY_COEF).ToString(CultureInfo.InvariantCulture)}, 1, 1, {i+1},8, 1 ,255,0,0"));
                    e.Add(MainVar.MakeExecSQL("AddToData", $"{idFider} , '{dt}', {(((double)v.T2) / ENERGY_COEF).ToString(CultureInfo.InvariantCulture)}, 1, 1, {i + 1},8, 2 ,255,0,0"));
                    e.Add(MainVar.MakeExecSQL("AddToData", $"{idFider} , '{dt}', {(((double)v.T3) / ENERGY_COEF).ToString(CultureInfo.InvariantCulture)}, 1, 1, {i + 1},8, 3 ,255,0,0"));
                    // The total row sums all four tariffs, T4 included, before scaling, and is
                    // written with tariff field 0.
                    e.Add(MainVar.MakeExecSQL("AddToData", $"{idFider} , '{dt}', {(((double)(v.T1 + v.T2 + v.T3 + v.T4)) / ENERGY_COEF).ToString(CultureInfo.InvariantCulture)}, 1, 1, {i + 1},8, 0 ,255,0,0"));
                    return e;
                }
                );
                // SelectMany is lazy; ToList builds the statements here, while Energys is already
                // filled.
                return sqlList.ToList();
            }

            /// <summary>
            /// Four consecutive 32-bit tariff counters, 16 bytes, read in host byte order.
            /// </summary>
            public class Energy
            {
                public uint T1 { get; private set; }
                public uint T2 { get; private set; }
                public uint T3 { get; private set; }
                public uint T4 { get; private set; }

                public Energy(byte[] data, ref int offset)
                {
                    T1 = BitConverter.ToUInt32(data, offset);
                    offset += 4;

                    T2 = BitConverter.ToUInt32(data, offset);
                    offset += 4;

                    T3 = BitConverter.ToUInt32(data, offset);
                    offset += 4;

                    T4 = BitConverter.ToUInt32(data, offset);
                    offset += 4;
                }
            }
        }

        #endregion
    }
}
