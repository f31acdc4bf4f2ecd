/*
 * Polls a device over Modbus and turns its readings, archives and event log into SQL statements
 * that ExecSqls runs. HandShake must run first: it takes the slave id from nCall, reads a header
 * block at 0x8000 and, from its first data byte or the VERS_DETECT setting, chooses one of two
 * register layouts and stores their addresses. ArcInfoBuf caches the archive descriptor block.
 * GetTime always rereads it, ReadArcInfo fills it only when it is empty, and LoadCurrent uses it
 * only if an earlier call has filled it. LoadArchive walks a ring-buffer archive backwards to the
 * start date and then forwards, storing rows as it goes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ARM
{
    public class UVR011 : MeterDevice
    {
        /// <summary>
        /// Modbus helper built around this device; every request, CRC check and status message
        /// passes through it.
        /// </summary>
        readonly modbus mb;
        /// <summary>
        /// Parsed from nCall in HandShake; any value outside 0–255 makes HandShake throw before it
        /// sends anything.
        /// </summary>
        private byte slaveId;
        /// <summary>
        /// Set only in the newer layout, from register 0 of the 0x8000 header block.
        /// </summary>
        private ushort configAdr;
        private ushort output1Adr;
        private ushort output2Adr;
        private ushort outputCAdr;
        /// <summary>
        /// Start of the archive descriptor block. The newer layout takes it from register 6 of the
        /// header; the older one reads it from register 0x803C.
        /// </summary>
        private ushort arcAdr;
        private ushort mode;
        /// <summary>
        /// Cached archive descriptor block of 135 bytes, or null when it has not been read or the
        /// read failed; a null value makes ReadArcInfo try again.
        /// </summary>
        private byte[] ArcInfoBuf;
        /// <summary>
        /// Collects event-log statements across the several LoadArchive calls in LoadLogEventData,
        /// which runs them once and clears the list.
        /// </summary>
        private List<string> EventSqls;
        private bool isOldVers;
        private ushort configAdrOld;
        private ushort workDataAdrOld;

        /// <summary>
        /// Output channel from 1 to 3. It picks which block of registers or which value offset is
        /// read; HandShake rejects any value outside this range.
        /// </summary>
        private readonly int Channel = 1;
        /// <summary>
        /// 0 detects the layout from the header, 1 forces the older layout, and any other value
        /// forces the newer one.
        /// </summary>
        private int versDetect;

        /// <summary>
        /// Reads CHANNEL_NUM and VERS_DETECT from MeterParam; unparsable values fall back to
        /// channel 1 and to auto-detection.
        /// </summary>
        public UVR011(IDataReader myRead, Connect con) : base(myRead, con)
        {
            // An empty call number defaults to "1", which HandShake later parses as the Modbus
            // slave id.
            if (String.IsNullOrEmpty(myRead["CallNum"].ToString()))
                nCall = "1";

            mb = new modbus(this);

            if (MeterParam.ContainsKey("CHANNEL_NUM"))
            {
                if (!int.TryParse(MeterParam["CHANNEL_NUM"].ToString(), out Channel))
                    Channel = 1;
            }

            if (MeterParam.ContainsKey("VERS_DETECT")) {
                if (!int.TryParse(MeterParam["VERS_DETECT"].ToString(), out versDetect))
                    versDetect = 0;
            }
        }

        /// <summary>
        /// Decodes BCD bytes in the order seconds, minutes, hours, one skipped byte, day, month and
        /// two-digit year, starting at start. For example, bytes 0x30 0x15 0x08 give 08:15:30. Any
        /// exception during decoding, such as an impossible day or month, returns
        /// DateTime.MinValue, so callers compare dates instead of catching errors.
        /// </summary>
        private static DateTime DateTimeFromBuf(byte[] buf, int start)
        {
            try
            {
                int sec = Functions.BCDtoInt(start, 1, buf);
                int min = Functions.BCDtoInt(start + 1, 1, buf);
                int hour = Functions.BCDtoInt(start + 2, 1, buf);
                int day = Functions.BCDtoInt(start + 4, 1, buf);
                int month = Functions.BCDtoInt(start + 5, 1, buf);
                // Only two-digit years are stored, so the century is fixed at 2000.
                int year = 2000 + Functions.BCDtoInt(start + 6, 1, buf);
                return new DateTime(year, month, day, hour, min, sec);
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// For channels 2 and 3, if the base check fails, the serial is matched again after
        /// dropping the last character of nMeter. For example, "123452" is compared as 12345
        /// against MeterSerial.
        /// </summary>
        public override bool CheckSerial()
        {
            if (Channel > 1)
            {
                if (base.CheckSerial())
                    return true;
                else
                {
                    ulong newSerial;
                    if (ulong.TryParse(nMeter.Substring(0, nMeter.Length - 1), out newSerial))
                    {
                        if (MeterSerial == newSerial)
                            return true;
                        else
                            return false;
                    }
                }
                return false;
            }
            else
                return base.CheckSerial();
        }

        /// <summary>
        /// Tries up to repeat times. A successful pass sets handshake and returns; a failed pass is
        /// logged, and only the last failure throws. An out-of-range Channel logs an error and
        /// returns at once, without retrying and without setting handshake.
        /// </summary>
        public override void HandShake(int repeat)
        {
            if (!byte.TryParse(nCall, out slaveId))
                throw new Exception(Properties.CommonResource.logCallNumNotEnter);

            for (int i = 0; i < repeat; i++)
            {
                try
                {
                    // Reads 8 registers; the expected 21 bytes are 3 header bytes, 16 data bytes
                    // and 2 CRC bytes, so the first data byte sits at res[3].
                    byte[] res = mb.sendRequest(slaveId, 0x8000, 8, 3, 21);
                    if (res == null)
                        throw new Exception(Properties.CommonResource.cConnectionError2 + ": " + mb.modbusStatus);

                    // In auto mode, a first data byte other than 0xAC selects the older layout,
                    // whose header holds only the config and work-data addresses in registers 1
                    // and 2.
                    if (versDetect == 1 || (versDetect == 0  && res[3] != 0xAC)) {
                        isOldVers = true;
                        configAdrOld = modbus.GetValueUInt16(res, 5);
                        workDataAdrOld = modbus.GetValueUInt16(res, 7);

                        // In the older layout the first register at the config address becomes
                        // mode.
                        res = mb.sendRequest(slaveId, configAdrOld, 1, 3, 7);
                        if (res == null)
                            throw new Exception(Properties.CommonResource.cConnectionError2 + ": " + mb.modbusStatus);

                        mode = modbus.GetValueUInt16(res, 3);

                        if (Channel < 1 || Channel > 3)
                        {
                            WWErrors.ToConsole(Properties.CommonResource.errChannelNotFound, Channel);
                            return;
                        }

                        res = mb.sendRequest(slaveId, 0x803C, 1, 3, 7);
                        if (res == null)
                            throw new Exception(Properties.CommonResource.cConnectionError2 + ": " + mb.modbusStatus);

                        arcAdr = modbus.GetValueUInt16(res, 3);

                        // Nmeter must hold a plain number here; otherwise ulong.Parse throws, and
                        // the pass counts as a failed attempt.
                        MeterSerial = ulong.Parse(Nmeter);
                    }
                    else {
                        // The newer layout takes five addresses from header registers 0, 3, 4, 5
                        // and 6 (byte offsets 3, 9, 11, 13 and 15).
                        configAdr = modbus.GetValueUInt16(res, 3);
                        output1Adr = modbus.GetValueUInt16(res, 9);
                        output2Adr = modbus.GetValueUInt16(res, 11);
                        outputCAdr = modbus.GetValueUInt16(res, 13);
                        arcAdr = modbus.GetValueUInt16(res, 15);

                        // Reads 4 config registers (13 bytes). Mode is the second register, and
                        // bytes 8 to 10 hold the contract hour in seconds, minutes, hours order,
                        // which is printed reversed as hh:mm:ss.
                        res = mb.sendRequest(slaveId, configAdr, 4, 3, 13);
                        if (res == null)
                            throw new Exception(Properties.CommonResource.cConnectionError2 + ": " + mb.modbusStatus);

                        mode = modbus.GetValueUInt16(res, 5);
                        
                        if (Channel < 1 || Channel > 3)
                        {
                            WWErrors.ToConsole(Properties.CommonResource.errChannelNotFound, Channel);
                            return;
                        }
                        MeterSerial = ulong.Parse(Nmeter);

                        string s1 = $"{res[10]:00}:{res[9]:00}:{res[8]:00}";
                        if (Config.Instance.useDump)
                            WWErrors.ToConsole("Contract hour {0}", s1);
                    }

                    handshake = true;
                    return;
                }
                catch (Exception sp)
                {
                    WWErrors.ToConsole(Capt + ": " + Properties.CommonResource.cConnectionError2, sp);
                }

                if (i == repeat - 1)
                    throw new Exception(Properties.CommonResource.cHandshakeNikError);
            }
        }

        public override void Close() { }

        /// <summary>
        /// Sends a hand-built 12-byte request for one archive record that starts at the byte
        /// address idx and spans recLen/2 registers, then waits for needAnswerLen bytes. It returns
        /// the raw reply, or null on any exception, a CRC mismatch or no reply.
        /// </summary>
        private byte[] GetArcData(uint idx, int recLen, int needAnswerLen)
        {
            try
            {
                byte[] buf = new byte[12];
                byte[] bufCRC = new byte[2];
                buf[0] = slaveId;
                buf[1] = 0x08;
                buf[2] = 0x80;
                buf[3] = 0x05;

                // On a little-endian host, reversing the bytes from BitConverter places the
                // address most significant byte first in bytes 4 to 7.
                byte[] idxBuf = BitConverter.GetBytes(idx);
                buf[4] = idxBuf[3];
                buf[5] = idxBuf[2];
                buf[6] = idxBuf[1];
                buf[7] = idxBuf[0];

                buf[8] = 0x00;

                // The length is sent in registers, so an odd recLen loses its last byte; byte 9
                // holds the count, which stays under 256 only while recLen is below 512.
                buf[9] = (byte)(recLen / 2);

                mb.GetCRC(buf, buf.Length, ref bufCRC);
                buf[buf.Length - 2] = bufCRC[0];
                buf[buf.Length - 1] = bufCRC[1];

                mb.modbusStatus = "";
                comPort.Write(WriteTimeout, DelayHD, buf);

                // A short pause after writing, before polling for the reply.
                System.Threading.Thread.Sleep(10);
                byte[] res = mb.waitSlaveAnswer(needAnswerLen);

                if (res != null)
                {
                    // The CRC is checked only on serial links; over Modbus TCP the reply is
                    // accepted as it is.
                    if (!mb.useModbusTCP && !mb.CheckResponse(res, res.Length))
                    {
                        mb.modbusStatus = "CRC Error";
                        return null;
                    }
                    mb.modbusStatus = "Response is OK";
                }

                return res;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Clears the cache so that the clock comes from a fresh descriptor read. The time sits at
        /// the first data byte (offset 3), and a failed read throws.
        /// </summary>
        public override DateTime GetTime()
        {
            ArcInfoBuf = null;
            ReadArcInfo();
            if (ArcInfoBuf != null)
                return DateTimeFromBuf(ArcInfoBuf, 3);
            throw new Exception(Properties.CommonResource.cReadDateTimeError);
        }

        /// <summary>
        /// Setting the clock is not supported; the call does nothing.
        /// </summary>
        public override void SetTime(DateTime newTime)
        { }

        /// <summary>
        /// Writes the current readings with one shared timestamp. The older layout is handed off to
        /// LoadCurrentOld. Any error is wrapped with the device caption and rethrown.
        /// </summary>
        public override void LoadCurrent()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadCurrent, this);

            if (isOldVers) {
                LoadCurrentOld();
                return;
            }

            try
            {
                List<string> queryList = new List<string>();
                DateTime date_time = DateTime.Now;

                if (Channel == 1)
                {
                    // The day-start value comes from the cached descriptor only if GetTime or an
                    // archive load filled it earlier; otherwise it is skipped. Its offset moves 8
                    // bytes per channel: 11, 19 and 27.
                    if (ArcInfoBuf != null)
                    {
                        double tm_daystart1 = modbus.GetValueDouble(ArcInfoBuf, 11);
                        queryList.Add(MainVar.MakeExecSQL("AddToData", idFider + ",'" + date_time.ToString(MainVar.cDTime) + "'," +
                        tm_daystart1.ToString() + ",1,1,2501,8,0,255,1,0"));
                        queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + date_time.ToString(MainVar.cDTime) + "'," + 2035 + "," + tm_daystart1.ToString()));
                    }
                    

                    // Reads 7 registers (19 bytes): a status register at offset 3, then three
                    // floats at offsets 5, 9 and 13.
                    byte[] res = mb.sendRequest(slaveId, output1Adr, 7, 3, 19);
                    if (res == null)
                        throw new NoMessageException();

                    ushort status = modbus.GetValueUInt16(res, 3);

                    float te1 = modbus.GetValueFloat32(res, 5);
                    float te2 = modbus.GetValueFloat32(res, 9);
                    float te3 = modbus.GetValueFloat32(res, 13);

                    // The floats are stored in reverse order: the third goes to 2001 and the first
                    // to 2003.
                    queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + date_time.ToString(MainVar.cDTime) + "'," + 2001 + "," + te3.ToString()));
                    queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + date_time.ToString(MainVar.cDTime) + "'," + 2002 + "," + te2.ToString()));
                    queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + date_time.ToString(MainVar.cDTime) + "'," + 2003 + "," + te1.ToString()));
                    queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + date_time.ToString(MainVar.cDTime) + "'," + 2004 + "," + status.ToString()));
                }
                if (Channel == 2)
                {
                    if (ArcInfoBuf != null)
                    {
                        double tm_daystart2 = modbus.GetValueDouble(ArcInfoBuf, 19);
                        queryList.Add(MainVar.MakeExecSQL("AddToData", idFider + ",'" + date_time.ToString(MainVar.cDTime) + "'," +
                            tm_daystart2.ToString() + ",1,1,2501,8,0,255,1,0"));
                        queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + date_time.ToString(MainVar.cDTime) + "'," + 2035 + "," + tm_daystart2.ToString()));
                    }

                    byte[] res = mb.sendRequest(slaveId, output2Adr, 7, 3, 19);
                    if (res == null)
                        throw new NoMessageException();

                    ushort status = modbus.GetValueUInt16(res, 3);

                    float te1 = modbus.GetValueFloat32(res, 5);
                    float te2 = modbus.GetValueFloat32(res, 9);
                    float te3 = modbus.GetValueFloat32(res, 13);

                    queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + date_time.ToString(MainVar.cDTime) + "'," + 2001 + "," + te3.ToString()));
                    queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + date_time.ToString(MainVar.cDTime) + "'," + 2002 + "," + te2.ToString()));
                    queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + date_time.ToString(MainVar.cDTime) + "'," + 2003 + "," + te1.ToString()));
                    queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + date_time.ToString(MainVar.cDTime) + "'," + 2004 + "," + status.ToString()));
                }
                if (Channel == 3)
                {
                    if (ArcInfoBuf != null)
                    {
                        double tm_daystart3 = modbus.GetValueDouble(ArcInfoBuf, 27);
                        queryList.Add(MainVar.MakeExecSQL("AddToData", idFider + ",'" + date_time.ToString(MainVar.cDTime) + "'," +
                        tm_daystart3.ToString() + ",1,1,2501,8,0,255,1,0"));
                        queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + date_time.ToString(MainVar.cDTime) + "'," + 2035 + "," + tm_daystart3.ToString()));
                    }
                    
                    // Channel 3 uses the third output block and stores only its first float, under
                    // code 2004.
                    byte[] res = mb.sendRequest(slaveId, outputCAdr, 7, 3, 19);

                    if (res == null)
                        throw new NoMessageException();

                    float te1 = modbus.GetValueFloat32(res, 3);

                    queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + date_time.ToString(MainVar.cDTime) + "'," + 2004 + "," + te1.ToString()));
                }
                // Nothing runs when no statement was built.
                if (queryList.Count > 0)
                {
                    queryResult = queryList.ToArray();
                    ExecSqls();
                }
            }
            catch (Exception sp)
            {
                string s = Capt + Properties.CommonResource.cLoadCurrentError;
                throw WWErrors.CatchException(sp, true, true, s);
            }
        }

        /// <summary>
        /// Older-layout counterpart of LoadCurrent. One 26-register read (57 bytes) covers all
        /// channels, and the channel only selects the offsets.
        /// </summary>
        private void LoadCurrentOld() {

            try
            {
                List<string> queryList = new List<string>();
                DateTime date_time = DateTime.Now;

                byte[] res = mb.sendRequest(slaveId, workDataAdrOld, 26, 3, 57);

                if (Channel == 1)
                {
                    // The day-start value is the sum of two floats 4 bytes apart. The pairs are at
                    // 27/31, 35/39 and 47/51 for channels 1, 2 and 3.
                    float tm_daystart1 = modbus.GetValueFloat32(res, 31) + modbus.GetValueFloat32(res, 27);
                    queryList.Add(MainVar.MakeExecSQL("AddToData", idFider + ",'" + date_time.ToString(MainVar.cDTime) + "'," +
                        tm_daystart1.ToString() + ",1,1,2501,8,0,255,1,0"));
                    queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + date_time.ToString(MainVar.cDTime) + "'," + 2035 + "," + tm_daystart1.ToString()));

                    // The second stored value comes from offsets 19, 23 and 43 for channels 1 to
                    // 3, always under code 2001.
                    float q1 = modbus.GetValueFloat32(res, 19);
                    queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + date_time.ToString(MainVar.cDTime) + "'," + 2001 + "," + q1.ToString()));
                }
                if (Channel == 2)
                {
                    float tm_daystart2 = modbus.GetValueFloat32(res, 39) + modbus.GetValueFloat32(res, 35);
                    queryList.Add(MainVar.MakeExecSQL("AddToData", idFider + ",'" + date_time.ToString(MainVar.cDTime) + "'," +
                        tm_daystart2.ToString() + ",1,1,2501,8,0,255,1,0"));
                    queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + date_time.ToString(MainVar.cDTime) + "'," + 2035 + "," + tm_daystart2.ToString()));

                    float q2 = modbus.GetValueFloat32(res, 23);
                    queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + date_time.ToString(MainVar.cDTime) + "'," + 2001 + "," + q2.ToString()));
                }
                if (Channel == 3)
                {
                    float tm_daystart3 = modbus.GetValueFloat32(res, 51) + modbus.GetValueFloat32(res, 47);
                    queryList.Add(MainVar.MakeExecSQL("AddToData", idFider + ",'" + date_time.ToString(MainVar.cDTime) + "'," +
                        tm_daystart3.ToString() + ",1,1,2501,8,0,255,1,0"));
                    queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + date_time.ToString(MainVar.cDTime) + "'," + 2035 + "," + tm_daystart3.ToString()));

                    float q3 = modbus.GetValueFloat32(res, 43);
                    queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + date_time.ToString(MainVar.cDTime) + "'," + 2001 + "," + q3.ToString()));
                }

                if (queryList.Count > 0)
                {
                    queryResult = queryList.ToArray();
                    ExecSqls();
                }
            }
            catch (Exception sp)
            {
                string s = Capt + Properties.CommonResource.cLoadCurrentError;
                throw WWErrors.CatchException(sp, true, true, s);
            }

        }

        /// <summary>
        /// Reads 65 registers (135 bytes: 3 header, 130 data, 2 CRC) only when nothing is cached; a
        /// failed read leaves null, so the next call tries again.
        /// </summary>
        private void ReadArcInfo()
        {
            if (ArcInfoBuf != null)
                return;

            ArcInfoBuf = mb.sendRequest(slaveId, arcAdr, 65, 3, 135);
        }

        /// <summary>
        /// Starts from the later of the last stored billing time and the last stored quality time.
        /// For example, a start of yesterday at 00:00 gives TotalDays = 1 and loads, while any time
        /// from today onward is skipped.
        /// </summary>
        public override void LoadArchiveData()
        {
            try
            {
                WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveData, this);

                DateTime LastDataTime = GetLastDataBillingV2(idDevice, PortID);
                DateTime LastDataTimeQP = GetLastDataQualityParam(idDevice, PortID, 5);

                DateTime dtMin = new DateTime[] 
                {
                    LastDataTime, 
                    LastDataTimeQP
                }.Max();

                if (DateTime.Today.Subtract(dtMin).TotalDays <= 0)
                    return;

                // Archive type 1 stores its values under code 2501.
                LoadArchive(1, dtMin, false);
            }
            catch (Exception sp)
            {
                string s = Capt + Properties.CommonResource.cReadArchiveError;
                throw WWErrors.CatchException(sp, true, true, s);
            }            
        }

        /// <summary>
        /// Profile archive (type 0), counted back in hours from the last stored grouped-parameter
        /// time. Unlike LoadArchiveData, it has no check that the start lies before today.
        /// </summary>
        public override void LoadProfileData()
        {
            try
            {
                WWErrors.ToConsole(Properties.CommonResource.logLoadProfileData, this);

                DateTime QualityGrParamTime = GetLastDataQualityGrParam(idDevice, PortID);
                LoadArchive(0, QualityGrParamTime, false);
            }
            catch (Exception sp)
            {
                string s = Capt + Properties.CommonResource.cReadProfileError;
                throw WWErrors.CatchException(sp, true, true, s);
            }
        }

        public override void LoadEnergyParam()
        { }

        /// <summary>
        /// Channel 1 adds archive 4 and channel 2 adds archive 5, and archive 6 is read for every
        /// channel. All of them fill EventSqls, which is then run once.
        /// </summary>
        public override void LoadLogEventData()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadLogEventData, this);
            try
            {
                DateTime LastDataTime = GetLastDataJurnal(IdDevice, PortID);

                if (Channel == 1)
                    LoadArchive(4, LastDataTime, true);
                 
                if (Channel == 2)
                    LoadArchive(5, LastDataTime, true);

                LoadArchive(6, LastDataTime, true);

                if ((EventSqls != null) && (EventSqls.Count > 0))
                {
                    queryResult = EventSqls.ToArray();
                    EventSqls.Clear();
                    ExecSqls();
                }
            }
            catch (Exception sp)
            {
                string s = Capt + Properties.CommonResource.logLoadLogEventDataError;
                throw WWErrors.CatchException(sp, true, true, s);
            }
        }

        /// <summary>
        /// Turns "n records back from the newest" into a byte address in a ring of recCnt records.
        /// For example, with recCnt = 100 and device pointer lastIdx = 10, curIdx 3 gives slot 6,
        /// and curIdx 20 gives -11, which wraps to 89. The result is arcStartIdx + slot * recLen.
        /// </summary>
        private static uint GetCycleIdx(uint arcStartIdx, int curIdx, ushort recLen, ushort recCnt, ushort lastIdx)
        {
            // Clamping to recCnt stops the wrap from going past a full turn of the ring.
            if (curIdx > recCnt)
                curIdx = recCnt;
            int idx = lastIdx - curIdx - 1;
            // A result of exactly 0 first becomes recCnt and is then reset to 0 below, so slot 0
            // stays 0.
            if (idx <= 0)
                idx = recCnt + idx;
            if (idx >= recCnt)
                idx = 0;

            WWErrors.ToConsole("idx=" + idx.ToString());
            return (uint)(arcStartIdx + (idx * recLen));
        }

        /// <summary>
        /// Reads one archive type, from the newest record back to dtStart and then forward again.
        /// Non-event rows are run day by day; event rows go to EventSqls. The caller must have
        /// completed HandShake so that slaveId and arcAdr are set.
        /// </summary>
        private void LoadArchive(int arcType, DateTime dtStart, bool isEvents)
        {
            ReadArcInfo();
            if (ArcInfoBuf == null)
                throw new NoMessageException();

            // Each archive type has a 10-byte descriptor starting at offset 63: base address
            // (UInt32) at +0, record length at +4, device pointer at +6 and record count at +8.
            // Type 0 is at 63 and type 6 at 123.
            int shift = 63 + (arcType * 10);

            uint lastIdx = modbus.GetValueUInt32(ArcInfoBuf, shift);
            ushort recLen = modbus.GetValueUInt16(ArcInfoBuf, shift + 4);
            ushort recCnt = modbus.GetValueUInt16(ArcInfoBuf, shift + 8);
            ushort curIdx = modbus.GetValueUInt16(ArcInfoBuf, shift + 6);

            // The expected reply is the record plus 7 bytes of framing.
            int needAnsverLen = recLen + 7;

            List<string> queryList = null;
            if (!isEvents)
                queryList = new List<string>();

            // The newest record sits one slot before the device pointer, or at slot 0 when the
            // pointer is 0.
            uint curIdxArc = (uint)(curIdx == 0 ? curIdx : curIdx - 1);
            byte[] arcBuf = GetArcData((uint)(lastIdx + (curIdxArc * recLen)), recLen, needAnsverLen);
            DateTime recDT = DateTimeFromBuf(arcBuf, 5);

            if (Config.Instance.useDump)
                WWErrors.ToConsole("dtStart=" + dtStart.ToString(MainVar.cDTime) + " dtLast=" + recDT.ToString(MainVar.cDTime) + " curIdx=" + curIdxArc.ToString());

            // When the newest record is older than the start date, there is nothing new to load.
            if (recDT < dtStart)
                return;

            // First guess at how far back to go: hours for the profile, days for other types. For
            // example, dtStart 10:00 and newest 15:00 give readCnt = 5.
            int readCnt = (int)((arcType == 0) ? (recDT - dtStart).TotalHours : (recDT - dtStart).TotalDays);

            if (isEvents)
                readCnt = 0;

            // The guess can never exceed the number of records in the ring.
            if (readCnt > recCnt)
                readCnt = recCnt;

            arcBuf = GetArcData(GetCycleIdx(lastIdx, readCnt, recLen, recCnt, curIdx), recLen, needAnsverLen);
            DateTime recDT2 = DateTimeFromBuf(arcBuf, 5);

            // Steps further back until a record is no newer than dtStart, or the ring is used up.
            // Event archives step 5 records at a time. A failed read yields MinValue, which also
            // ends the loop.
            while (recDT2 > dtStart)
            {
                if (isEvents)
                    readCnt += 5;
                else
                    readCnt++;
                if (readCnt > recCnt)
                    break;
                arcBuf = GetArcData(GetCycleIdx(lastIdx, readCnt, recLen, recCnt, curIdx), recLen, needAnsverLen);
                recDT2 = DateTimeFromBuf(arcBuf, 5);
                if(Config.Instance.useDump)
                    WWErrors.ToConsole(recDT2.ToString(MainVar.cDTime));
            }

            // Counts consecutive failed reads in the forward pass.
            int noMessCnt = 0;

            if (arcBuf != null)
            {
                DateTime lastGrParamDate = recDT2.Date;
                bool isFirst = true;

                // Walks from the oldest chosen record toward the newest, at i = 0. The first pass
                // reuses the record already read by the search above.
                for (int i = readCnt; i >= 0; i--)
                {
                    if (isFirst)
                        isFirst = false;
                    else
                    {
                        arcBuf = GetArcData(GetCycleIdx(lastIdx, i, recLen, recCnt, curIdx), recLen, needAnsverLen);
                        recDT2 = DateTimeFromBuf(arcBuf, 5);
                    }

                    if ((arcBuf != null) && (Config.Instance.useDump))
                        if (!isEvents)
                            WWErrors.ToConsole(recDT2.ToString(MainVar.cDTime) + " " + modbus.GetValueDouble(arcBuf, 13).ToString());
                        else
                            WWErrors.ToConsole(recDT2.ToString(MainVar.cDTime));

                    // A failed read retries the same index, because i++ cancels the loop's i--;
                    // after three failures in a row the pass stops.
                    if (arcBuf == null)
                    {
                        noMessCnt++;
                        if (noMessCnt >= 3)
                            break;
                        i++;
                        continue;
                    }

                    noMessCnt = 0;

                    // Records older than dtStart, which the backward search may overshoot, are
                    // read but not stored.
                    if (recDT2 >= dtStart)
                    {
                        // When a record falls on a later day, the rows gathered so far are run and
                        // the list is cleared. GetGrOK or GetAuOK is then set, so a later failure
                        // does not lose days already written.
                        if ((!isEvents) && 
                            (recDT2.Date > lastGrParamDate))
                        {
                            lastGrParamDate = recDT2.Date;
                            if (queryList.Count > 0)
                            {
                                queryResult = queryList.ToArray();
                                ExecSqls();
                                queryList.Clear();

                                if (arcType == 0)
                                    GetGrOK = true;
                                else if (arcType == 1)
                                    GetAuOK = true;
                            }
                        }

                        // The value is a double at offset 13, 21 or 29 for channels 1, 2 and 3;
                        // the profile stores it under 2401 and type 1 under 2501.
                        if (arcType == 0)
                        {
                            if (Channel == 1)
                                queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + recDT2.ToString(MainVar.cDTime) + "'," + 2401 + "," + modbus.GetValueDouble(arcBuf, 13).ToString()));
                            if (Channel == 2)
                                queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + recDT2.ToString(MainVar.cDTime) + "'," + 2401 + "," + modbus.GetValueDouble(arcBuf, 21).ToString()));
                            if (Channel == 3)
                                queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + recDT2.ToString(MainVar.cDTime) + "'," + 2401 + "," + modbus.GetValueDouble(arcBuf, 29).ToString()));
                        }
                        else if (arcType == 1)
                        {
                            if (Channel == 1)
                                queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + recDT2.ToString(MainVar.cDTime) + "'," + 2501 + "," + modbus.GetValueDouble(arcBuf, 13).ToString()));
                            if (Channel == 2)
                                queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + recDT2.ToString(MainVar.cDTime) + "'," + 2501 + "," + modbus.GetValueDouble(arcBuf, 21).ToString()));
                            if (Channel == 3)
                                queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + recDT2.ToString(MainVar.cDTime) + "'," + 2501 + "," + modbus.GetValueDouble(arcBuf, 29).ToString()));
                        }
                        else if (isEvents)
                        {
                            if (EventSqls == null)
                                EventSqls = new List<string>();

                            // The event code is the single byte at offset 12 of the reply.
                            int evType = arcBuf[12];
                            EventSqls.Add(MainVar.MakeExecSQL("AddToLog", idFider + ",'" + recDT2.ToString(MainVar.cDTime) + "'," + evType.ToString()));
                        }
                    }
                }
            }

            // Runs the rows of the last, partial day and sets the matching success flag.
            if ((!isEvents) && (queryList.Count > 0))
            {
                queryResult = queryList.ToArray();
                ExecSqls();

                if (arcType == 0)
                    GetGrOK = true;
                else if (arcType == 1)
                    GetAuOK = true;
            }
        }
    }
}
