/*
 * Drives a meter over a serial port using one frame layout for both requests and replies: an
 * address byte, a payload length byte, the payload, a 0xF0 byte and a two-byte additive checksum.
 * SendCommand builds and sends requests, and ReadData collects and checks replies. HandShake,
 * GetTime, LoadEnergyParam, LoadLogEventData and LoadProfileData send commands 0x00, 0x02, 0x01
 * and 0x0B and decode fields at fixed byte offsets. Reply buffers are kept in fields, so later
 * calls reuse the current-values and archive-info replies. Decoded values become SQL statements,
 * which are run through ExecSqls.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Windows.Forms;
#endregion
namespace ARM
{
    // B25 METER CODE
    public class B25 : MeterDevice
    {
        /* definition of instance variables */

        private byte[] InfoBuf;
        /// <summary>
        /// Handshake and each profile hour both write their replies into InfoBuf and this count, so
        /// each overwrites the other's data.
        /// </summary>
        private int InfoLen;

        /// <summary>
        /// Holds the reply to command 0x02. LoadEnergyParam reuses it without a new request
        /// whenever CurrentLen is above 118, so a reply left by GetTime is used as it is.
        /// </summary>
        private byte[] CurrentBuf;
        private int CurrentLen;

        /// <summary>
        /// Holds the archive-info reply. Once ArcInfoReadLen reaches 0x67, ReadArcDataInfo treats
        /// it as valid and never asks again.
        /// </summary>
        private byte[] ArcInfoBuf;
        private int ArcInfoLen;

        /// <summary>
        /// When true, SendCommand drops the first reply frame and keeps the one read after it.
        /// HandShake sets it to true on its first run.
        /// </summary>
        private Boolean UseAutoRead = false;
        /// <summary>
        /// Backing counter for PacketID.
        /// </summary>
        private UInt16 _packetId = 0;


         /// <summary>
         /// Takes the device address from the CallNum column. A read error or a blank value falls
         /// back to "201". The value must later parse as a byte, or SendCommand and SendCommand2
         /// return false.
         /// </summary>
         public B25(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            try
            {
                nCall = myRead["CallNum"].ToString();
            }
            catch
            {
                nCall = "";
            }
            if (nCall.Trim() == string.Empty)
                nCall = "201";

        }

        /// <summary>
        /// Sums every byte except the last two, which hold the checksum itself, in a 16-bit total
        /// that wraps on overflow. For example, bytes 01 02 03 followed by two checksum bytes give
        /// 6. It is used both to sign outgoing frames and to check replies.
        /// </summary>
        private UInt16 GetCRC(byte[] buf)
        {
            UInt16 res = 0;
            for (int i = 0; i < buf.Length - 2; i++)
            {
                res += buf[i];
            }
            return res;
        }
        /// <summary>
        /// Makes the echo check and auto-read setup in HandShake run only once per instance.
        /// </summary>
        bool first = true;


        /// <summary>
        /// Returns a new id on each read, counting 1, 2, ... up to 0xFFFF and then back to 1, so 0
        /// is never sent.
        /// </summary>
        private UInt16 PacketID
        {
            get
            {
                if (_packetId >= 0xFFFF)
                    _packetId = 0;
                _packetId++;
                return _packetId;
            }
        }
        /// <summary>
        /// Sends a fixed 15-byte request: address, length 0x0A, byte 0x8E, the command, two zero
        /// bytes, the packet id and cNum as little-endian values, 0xF0 and the checksum. Attempts
        /// run in a do-while, so repeatCnt 0 or 1 both give one attempt and 3 gives three. It
        /// returns true when a reply passes ReadData's checksum; any exception, such as an address
        /// that does not fit in a byte, gives false.
        /// </summary>
        private Boolean SendCommand(byte cmd, UInt32 cNum,
                                    ref byte[] answer, ref int len, int needLen, int repeatCnt)
        {
            try
            {
                byte[] buf = new byte[15];
                buf[0] = Byte.Parse(nCall);
                buf[1] = (byte)0x0A;
                buf[2] = (byte)0x8E;
                buf[3] = cmd;
                buf[4] = 0;
                buf[5] = 0;
                UInt16 pid = PacketID;
                buf[6] = (byte)(pid & 0xFF);
                buf[7] = (byte)(pid >> 8);
                buf[8] = (byte)(cNum & 0xFF);
                buf[9] = (byte)((cNum >> 8) & 0xFF);
                buf[10] = (byte)((cNum >> 16) & 0xFF);
                buf[11] = (byte)((cNum >> 24) & 0xFF);
                buf[12] = (byte)(0xF0);
                // GetCRC stops before buf[13] and buf[14], so the checksum covers bytes 0 to 12.
                UInt16 CRC = GetCRC(buf);

                buf[13] = (byte)(CRC & 0xFF);
                buf[14] = (byte)(CRC >> 8);


                
                    do
                    {
                        comPort.Write(useDump, WriteTimeout, 0, buf);
                        Thread.Sleep(100);
                        len = ReadData(ReadTimeout, ref answer);
                        // With auto-read on, the first frame read is replaced by the next one. If
                        // that second read fails, len is 0 and the attempt counts as failed.
                        if (UseAutoRead)
                            if (len > 0)
                            {
                                Thread.Sleep(100);
                                len = ReadData(ReadTimeout, ref answer);
                            }
                        if (len > 0)
                            break;
                        WWErrors.ToConsole(Properties.CommonResource.cNoDataCommand + cmd.ToString("X2") + ")");
                        repeatCnt--;
                    } while (repeatCnt > 0);
                

                return len > 0;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Wraps an arbitrary payload in the same layout and checksum as SendCommand and tries once
        /// more if the first read returns nothing. A payload of 10 bytes gives a 15-byte frame.
        /// </summary>
        private Boolean SendCommand2(byte[] data, ref byte[] answer, ref int len)
        {
            try
            {
                byte[] buf = new byte[2 + data.Length + 3];
                buf[0] = Byte.Parse(nCall);
                buf[1] = (byte)(data.Length);
                for (int i = 0; i < data.Length; i++)
                {
                    buf[i + 2] = data[i];
                }
                buf[buf.Length - 3] = (byte)(0xF0);
                UInt16 CRC = GetCRC(buf);

                buf[buf.Length - 2] = (byte)(CRC & 0xFF);
                buf[buf.Length - 1] = (byte)(CRC >> 8);


                comPort.Write(useDump, WriteTimeout, DelayHD, buf);
                    len = ReadData(ReadTimeout, ref answer);
                    if (len <= 0)
                    {
                        comPort.Write(useDump, WriteTimeout, DelayHD, buf);
                        len = ReadData(ReadTimeout, ref answer);
                        if (len <= 0)
                        {
                            WWErrors.ToConsole(Properties.CommonResource.cNoDataCommand + data[1].ToString("X2") + ")");
                        }
                    }

                return len > 0;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Reads one frame: two header bytes, then the length byte's value plus three more bytes
        /// (0xF0 and the checksum), one byte at a time. A length of 0x0A means 13 more bytes, 15 in
        /// all. A read error after the header resumes the byte loop up to twice more without
        /// rereading the header, while an error on the header ends the read. It returns the byte
        /// count, or 0 when nothing arrived or the checksum fails.
        /// </summary>
        int ReadData(UInt32 tim, ref byte[] buffer)
        {
            List<byte> lst = new List<byte>();
            byte[] ReadBuf = new byte[2];
            int n = 0;
            int need = 0;
            int errcnt = 0;
            while (true)
            {
                try
                {
                    if (errcnt == 0)
                    {
                        comPort.Read(tim, ReadBuf, 2, false);
                        lst.Add(ReadBuf[0]);
                        lst.Add(ReadBuf[1]);
                        need = ReadBuf[1] + 3;
                    }
                    while (n < need)
                    {
                        comPort.Read(tim, ReadBuf, 1, false);
                        lst.Add(ReadBuf[0]);
                        n++;
                    }
                    break;
                }
                catch
                {
                    errcnt++;
                    if ((errcnt < 3) && (n < need))
                        continue;
                    break;
                }
            }
            try
            {
                buffer = lst.ToArray();
                if (useDump)
                    WWErrors.ToConsole("R<- " + BitConverter.ToString(buffer, 0, buffer.Length));
                // The checksum is stored little-endian in the last two bytes, hence last * 256 +
                // second to last. On a mismatch buffer still holds the bytes, so callers must go
                // by the returned count.
                if (buffer.Length != 0)
                    if (GetCRC(buffer) != (UInt16)(buffer[buffer.Length - 1] * 256 + buffer[buffer.Length - 2]))
                    {
                        WWErrors.ToConsole(Properties.CommonResource.cWrongCrc);
                        lst.Clear();
                    }
            }
            catch
            { }
            return lst.Count;
        }
        #region function for HandShake
        // only read and print version and serial number
        public override void HandShake(int repeat)
        {
            // at first check ECHO and set useEcho
            handshake = false;
            // On the first call only, the input is cleared and echo is probed up to twice.
            // Whatever the probe finds, the port ends with echo off and auto-read on.
            if (first)
            {
                ClearInputDataExt(true, true);
                comPort.UseEcho = CheckEcho();
                
                if (!comPort.UseEcho)
                {
                    comPort.UseEcho = CheckEcho();
                    
                }
                UseAutoRead = comPort.UseEcho;
                comPort.UseEcho = false;
                first = false;
                UseAutoRead = true;
            }
            //////////////////////
            while (repeat > 0)
            {
                // Each pass sends command 0x00 once. A failed pass retries while repeat lasts and
                // throws on the last one, and the catch below wraps that throw. If repeat starts
                // at 0 or less, nothing is sent and handshake stays false.
                try
                {
                    repeat--;
                    InfoBuf = null;
                    ClearInputDataExt(true, true);
                    if (SendCommand(0x00, 0, ref InfoBuf, ref InfoLen, 20,0))
                    {
                        // Offsets count from the frame's first (address) byte. The version is a
                        // 16-bit value in hundredths, so 310 is logged as 3.1.
                        UInt32 ver = Buf2UInt16(InfoBuf, 10);
                        WWErrors.ToConsole(true, Properties.CommonResource.cMeterVersion.TrimEnd() + " " + (ver / 100.0).ToString());
                        UInt32 sn = Buf2UInt32(InfoBuf, 16);
                        // The serial number at offset 16 is stored in MeterSerial as well as
                        // logged.
                        MeterSerial = sn;
                        WWErrors.ToConsole(true, Properties.CommonResource.cCorrector, sn);
                        WWErrors.ToConsole(Properties.CommonResource.logMeterSerial.Trim() + " " + sn, this);
                    }
                    else
                    {
                        if (repeat <= 0)
                            throw new Exception(Properties.CommonResource.cHandshakeNoAnswer);
                        else
                            continue;
                    }
                    handshake = true;

                }
                catch (Exception e)
                {
                    string message = Capt + Properties.CommonResource.cConnectionError;
                    throw WWErrors.CatchException(e, true, true, message);
                }
                break;
            }
        }


        #endregion



        /// <summary>
        /// Sends command 0x01 only until a reply of exactly 0x67 bytes (2 header, 98 payload, 3
        /// trailer) is held. After that the cached ArcInfoBuf is reused; any other length returns
        /// false.
        /// </summary>
        private Boolean ReadArcDataInfo()
        {
            if (ArcInfoLen == 0x67) return true;
            SendCommand(0x01, 0, ref ArcInfoBuf, ref ArcInfoLen, 98,0);
            return (ArcInfoLen == 0x67);
        }
        /// <summary>
        /// Decodes a 32-bit count of seconds since 2000-01-01 at start, so 3600 gives 2000-01-01
        /// 01:00. A buffer too short for four bytes gives DateTime.MinValue, which GetTime treats
        /// as no date.
        /// </summary>
        private static DateTime Buf2Date(byte[] buf, int start)
        {
            DateTime dt;
            try
            {
                UInt32 temp = BitConverter.ToUInt32(buf, start);
                dt = new DateTime(2000, 1, 1);
                dt = dt.AddSeconds((double)temp);
            }
            catch
            {
                dt = DateTime.MinValue;
            }
            return dt;
        }
        /// <summary>
        /// Inverse of Buf2Date: whole seconds since 2000-01-01, with any fraction dropped.
        /// </summary>
        private static UInt32 Date2Uint(DateTime dt)
        {
            try
            {
                TimeSpan i = dt.Subtract(new DateTime(2000, 1, 1));
                return (UInt32)(i.TotalSeconds);
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// These helpers read with BitConverter, which follows the host byte order. On
        /// little-endian hosts this matches the little-endian layout that SendCommand writes.
        /// </summary>
        private static UInt32 Buf2UInt32(byte[] buf, int start)
        {
            return BitConverter.ToUInt32(buf, start);
        }
        private static UInt32 Buf2UInt16(byte[] buf, int start)
        {
            return BitConverter.ToUInt16(buf, start);
        }
        private static Single Buf2Float(byte[] buf, int start)
        {
            return BitConverter.ToSingle(buf, start);
        }
        private static Double Buf2Double(byte[] buf, int start)
        {
            return BitConverter.ToDouble(buf, start);
        }



        /// <summary>
        /// Sends command 0x02 once and takes the meter time at offset 10, if the reply is over 118
        /// bytes and starts with 0xF0. Any failure, including no date, becomes an exception with
        /// the date-time read error text. The reply stays in CurrentBuf for LoadEnergyParam.
        /// </summary>
        public override DateTime GetTime()
        {
            DateTime dt = DateTime.MinValue;
            try
            {
                if (SendCommand(0x02, 0, ref CurrentBuf, ref CurrentLen, 126,0))
                {
                    if ((CurrentLen > 118) && (CurrentBuf[0] == 0xF0))
                    {
                        dt = Buf2Date(CurrentBuf, 10);
                    }
                }
                if (dt == DateTime.MinValue)
                    throw new NoMessageException();
            }
            catch
            {
                throw new Exception(Properties.CommonResource.cReadDateTimeError);
            }
            return dt;
        }
        /// <summary>
        /// Setting the time is not supported: every call throws the NotSupportedException wrapped
        /// with the sync error text.
        /// </summary>
        public override void SetTime(DateTime newTime)
        {
            try
            {
                throw new NotSupportedException();
            }
            catch (Exception e)
            {
                throw WWErrors.CatchException(e, true, true, Capt + Properties.CommonResource.cSyncTimeError + e.Message);
            }
        }
        /// <summary>
        /// Current and archive loads do nothing here; values come from LoadEnergyParam and
        /// LoadProfileData.
        /// </summary>
        public override void LoadCurrent()
        { }
        public override void LoadArchiveData()
        { }
        /// <summary>
        /// Uses the 0x02 reply already held when it is over 118 bytes, and otherwise requests it
        /// once. With no usable reply, nothing is written and no error is raised.
        /// </summary>
        public override void LoadEnergyParam()
        {
            try
            {
                WWErrors.ToConsole(Properties.CommonResource.eCurrentValues, this);
                
                if ((CurrentLen > 118) || (SendCommand(0x02, 0, ref CurrentBuf, ref CurrentLen, 126,0) && (CurrentLen > 118)))
                {
                    // All five values get the local time of reading, not a time from the meter.
                    DateTime dt = DateTime.Now;

                    List<string> lst = new List<string>();
                    double val = Buf2Double(CurrentBuf,18);
                    lst.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + ",'" + dt.ToString(MainVar.cDTime) + "'," + 3001.ToString() + "," + val.ToString("F5")));
                    val = Buf2Double(CurrentBuf, 34);
                    lst.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + ",'" + dt.ToString(MainVar.cDTime) + "'," + 3000.ToString() + "," + val.ToString("F5")));
                    // A 32-bit value in thousandths, so 12500 is stored as 12.5.
                    val = Buf2UInt32(CurrentBuf, 58) / 1000.0;
                    lst.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + ",'" + dt.ToString(MainVar.cDTime) + "'," + 404.ToString() + "," + val.ToString("F5")));
                    // A float in kelvin converted to Celsius, so 293.15 becomes 20.
                    double t = Buf2Float(CurrentBuf, 62) - 273.15;
                    lst.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + ",'" + dt.ToString(MainVar.cDTime) + "'," + 3010.ToString() + "," + t.ToString("F5")));
                    val = Buf2Float(CurrentBuf,66);
                    lst.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + ",'" + dt.ToString(MainVar.cDTime) + "'," + 3020.ToString() + "," + val.ToString("F5")));
                    queryResult = lst.ToArray();
                    ExecSqls();
                }
            }
            catch (Exception e)
            {
                string message = Capt + Properties.CommonResource.logLoadEnergyParamError;
                throw WWErrors.CatchException(e, true, true, message);
            }
        }

        /// <summary>
        /// Only checks that the archive info can be read. No events are stored, and a failure is
        /// reported as a log-event error.
        /// </summary>
        public override void LoadLogEventData()
        {
            try
            {
                WWErrors.ToConsole(Properties.CommonResource.logLoadLogEventData, this);

                if (!ReadArcDataInfo()) throw new NoMessageException();
            }
            catch (Exception e)
            {
                string message = Capt + Properties.CommonResource.logLoadLogEventDataError;
                throw WWErrors.CatchException(e, true, true, message);
            }
        }

        /// <summary>
        /// Reads hourly records from the last hour already stored for this device, one hour per
        /// request. It stops when a request fails, when the returned hour differs from the one
        /// asked for, or when the next hour lies in the future.
        /// </summary>
        public override void LoadProfileData()
        {
            if (OnlyCurrent) return;
            try
            {
                WWErrors.ToConsole(Properties.CommonResource.cGraphicsRequest, this);

                if (!ReadArcDataInfo()) 
                    throw new NoMessageException();

                // compute number of hourses between last date and dtCur 

                DateTime dtLast = Buf2Date(ArcInfoBuf, 8);
                // howHour is the index sent with command 0x0B; the code expects index n to hold
                // the record n hours after the archive date dtLast. For example, dtLast 10:00 and
                // dtCur 13:00 give index 3, checked against 13:00, and the next request uses index
                // 4 for 14:00.
                DateTime dtCur = MeterDevice.GetLastDataQualityGrParam(idDevice, PortID);
                UInt32 howHour = (UInt32)(dtCur - dtLast).TotalHours;
                DateTime dtReq = dtCur;

                List<string> SQLs = new List<string>();

                while (true)
                {
                    
                    WWErrors.ToConsole(Properties.CommonResource.logReadHourGr + " " + dtReq.ToString(MainVar.cDTime));
                    // Up to three attempts per hour. A final failure ends the loop and flushes
                    // what is pending.
                    if (!SendCommand(0x0B, howHour, ref InfoBuf,ref InfoLen, 74,3)) break;

                    DateTime gDate = Buf2Date(InfoBuf, 8);
                    // A mismatch is accepted only when dtReq is a seasonal clock-change hour;
                    // otherwise reading stops. Earlier hours' statements were already executed, so
                    // nothing pending is lost.
                    if (dtReq != gDate)
                    {
                        if (!MainVar.WinterToSummer(dtReq) && !MainVar.SummerToWinter(dtReq))
                        {
                            WWErrors.ToConsole("Need dtCur=" + dtReq.ToString() + " but read dti=" + gDate.ToString());
                            return;
                        }
                    }
                    double val;
                    // Energy counters are stored in tenths. Tariff 2 comes from offset 16 and
                    // tariff 1 from offset 20.
                    val = Buf2UInt32(InfoBuf, 12) / 10.0;
                    double valTarif2 =  Buf2UInt32(InfoBuf, 16)  / 10.0;
                    double valTarif1 = Buf2UInt32(InfoBuf, 20) / 10.0;
                    double valNet1 = Buf2UInt32(InfoBuf, 24) / 10.0;
                    double valNet2 = Buf2UInt32(InfoBuf, 28) / 10.0;
                    double voltage = Buf2UInt32(InfoBuf, 32) / 10000.0;
                    float val_temper = Buf2Float(InfoBuf, 36);
                    // A 16-bit value in hundredths of a kelvin converted to Celsius, so 29315
                    // gives 20.
                    double ibat = Buf2UInt16(InfoBuf, 40)/100.0 - 273.15;
                    // Gives the record's index within the day. With meterInterval 30, a 13:00
                    // record gives 780 / 30 + 1 = 27.
                    int indRec = (gDate.Hour * 60 + gDate.Minute) / meterInterval + 1;

                    // In the old channel layout only, one interval row goes to channel 1 for every
                    // hour.
                    if (!MainVar.UseNewChannels)
                        SQLs.Add(MainVar.MakeExecSQL("AddToData",
                            idFider.ToString() + ",'" + gDate.ToString(MainVar.cDTime) + "'," + val.ToString("F6") + ",1,1," + (MainVar.UseNewChannels ? 3102 : 1).ToString() + ",30,0,255,100," + indRec.ToString()));

                    // At midnight a daily row is added as well. With new channels, the tariff and
                    // net values are also added on their own channels.
                    if ((gDate.Hour == 0) && (gDate.Minute == 0))
                    {
                        SQLs.Add(MainVar.MakeExecSQL("AddToData",
                            idFider.ToString() + ", '" + gDate.ToString(MainVar.cDT) + "'," + val.ToString("F6") + ",1,1," + (MainVar.UseNewChannels ? 3102 : 1).ToString() + ",8,0,255,1,0"));
                        if (MainVar.UseNewChannels)
                        {
                            SQLs.Add(MainVar.MakeExecSQL("AddToData",
                           idFider.ToString() + ", '" + gDate.ToString(MainVar.cDT) + "'," + valTarif1.ToString("F6") + ",1,1" + $",{3103},8,0,255,1,0"));
                            SQLs.Add(MainVar.MakeExecSQL("AddToData",
                           idFider.ToString() + ", '" + gDate.ToString(MainVar.cDT) + "'," + valTarif2.ToString("F6") + ",1,1" + $",{3104},8,0,255,1,0"));
                            SQLs.Add(MainVar.MakeExecSQL("AddToData",
                            idFider.ToString() + ", '" + gDate.ToString(MainVar.cDT) + "'," + valNet2.ToString("F6") + ",1,1" + $",{3124},8,0,255,1,0"));
                            SQLs.Add(MainVar.MakeExecSQL("AddToData",
                           idFider.ToString() + ", '" + gDate.ToString(MainVar.cDT) + "'," + valNet1.ToString("F6") + ",1,1" + $",{3126},8,0,255,1,0"));
                        }
                    }

                    
                    // Eight quality rows are written every hour, whichever channel layout is in
                    // use.
                    SQLs.Add(MainVar.GetQualityGrSQL(idFider, gDate, 3102, val, 1, 1, 0, 0));
                    SQLs.Add(MainVar.GetQualityGrSQL(idFider, gDate, 3103, valTarif1, 1, 1, 0, 0));
                    SQLs.Add(MainVar.GetQualityGrSQL(idFider, gDate, 3104, valTarif2, 1, 1, 0, 0));
                    SQLs.Add(MainVar.GetQualityGrSQL(idFider, gDate,3124, valNet2, 1, 1, 0, 0));
                    SQLs.Add(MainVar.GetQualityGrSQL(idFider, gDate, 3126, valNet1, 1, 1, 0, 0));
                    SQLs.Add(MainVar.GetQualityGrSQL(idFider, gDate, 3106, voltage, 1, 0, 1, 0));
                    SQLs.Add(MainVar.GetQualityGrSQL(idFider, gDate, 3101, ibat, 1, 0, 1, 0));
                    SQLs.Add(MainVar.GetQualityGrSQL(idFider, gDate, 3127, val_temper, 1, 0, 1, 0));

                    howHour++;
                    // Stops once the next hour would be later than now, leaving this hour's
                    // statements for the flush after the loop.
                    if (gDate.AddHours(1) > DateTime.Now)
                        break;
                    dtReq = dtReq.AddHours(1);
                    // Statements run hour by hour, so a later failure or early return keeps the
                    // hours already read. GetGrPOK becomes true once any batch is produced.
                    if (!GetGrPOK) GetGrPOK = (SQLs.Count > 0);
                    if (SQLs.Count > 0)
                    {
                        queryResult = SQLs.ToArray();
                        ExecSqls();
                        SQLs.Clear();
                    }
                    
                    

                }
                // Flushes the statements of the last hour read when the loop ends by the time
                // check.
                if (!GetGrPOK) GetGrPOK = (SQLs.Count > 0);
                if (SQLs.Count > 0)
                {
                    queryResult = SQLs.ToArray();
                    ExecSqls();
                    SQLs.Clear();
                }
            }
            catch (Exception e)
            {
                string message = Capt + Properties.CommonResource.logReadProfileError;
                throw WWErrors.CatchException(e, true, true, message);
            }
        }
    }// end B25 class
}//end namespace ARM
