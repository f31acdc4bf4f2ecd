/*
 * Drives a meter over a serial link with a framed binary protocol. ReadData builds each request
 * (start byte 0x55, channel, call number, length, command, parameters, CRC-16) and validates the
 * reply, and all exchanges with the meter go through it. HandShake must run first: it fills
 * InfoBuf, sets the handshake flag and MeterSerial, and may learn the call number; GetTime then
 * decodes the meter clock from that stored reply. SetTime sends a clamped correction.
 * LoadLogEventData turns changes between journal records into log rows, and LoadProfileData turns
 * hourly records into energy, voltage and frequency rows; both page through multi-part replies and
 * collect SQL in queryResult before ExecSqls. getDate, getDatePeriod, GetSf3 and GetSf5 decode and
 * encode the meter's packed time and number formats.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Threading;

namespace ARM
{
    public class OE_VT: MeterDevice
    {
        /// <summary>
        /// Last reply to command 1 from HandShake, which clears it at the start of every attempt.
        /// GetTime reads the meter clock from it, so it holds nothing usable until a handshake has
        /// been answered.
        /// </summary>
        private byte[] InfoBuf = null;
        /// <summary>
        /// Channel byte placed in every frame: 0 for setting "1" or when the setting is unset or
        /// invalid, 1 for setting "2". CheckSerial also branches on it.
        /// </summary>
        readonly byte ChannelNum;
        /// <summary>
        /// Call number sent high byte first in bytes 2 and 3 of each frame. The default 1 also
        /// tells HandShake and ReadData that a 0x82 refusal may be used to learn the real number.
        /// </summary>
        ushort iCall = 1;
        /// <summary>
        /// Epoch of the meter's time format: getDate counts minutes forward from it and
        /// getDatePeriod counts back to it.
        /// </summary>
        public static DateTime StartDt = new DateTime(2000, 1, 1);

        public OE_VT(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            // A missing CallNum column throws here and is treated as an empty setting, which keeps
            // iCall at 1.
            try
            {
                this.nCall = myRead["CallNum"].ToString();
            }
            catch
            {
                this.nCall = "";
            }
            // An empty setting keeps the default 1. A non-numeric or out-of-range value makes
            // TryParse leave iCall at 0, and only the error is logged.
            if (!(this.nCall.Trim() == string.Empty) && !ushort.TryParse(this.nCall, out iCall))
            {
                WWErrors.ToConsole("Помилка введення логічного номера! Номер має бути в діапазоні 0..65535", this);
            }
            // Settings "1" and "2" map to channel bytes 0 and 1. Any other non-empty value is
            // reported, and ChannelNum keeps its default 0, the same byte as "1".
            if (MeterParam.Contains("CHANNEL_NUM") && MeterParam["CHANNEL_NUM"].ToString().Trim() != string.Empty)
            {
                string s = MeterParam["CHANNEL_NUM"].ToString().Trim();
                switch (s)
                {
                    case "1":
                        ChannelNum = (byte)0;
                        break;
                    case "2":
                        ChannelNum = (byte)1;
                        break;
                    default:
                        WWErrors.ToConsole("Помилка введення номера каналу! Буде використано '1'", this);
                        break;
                }
            }
        }

        #region Методы поддерживаемые счётчиком

        /// <summary>
        /// Tries up to repeat times to get the command 1 identification reply. The first usable
        /// reply sets MeterSerial, logs type and version and sets handshake. Failures are logged
        /// and retried rather than thrown, so a caller must check handshake afterwards.
        /// </summary>
        public override void HandShake(int repeat)
        {
            // Reset first so that ReadData passes a 0x82 refusal back to this method while the
            // call number is still unknown.
            this.handshake = false;
            ushort ReadedCall;
            while (repeat > 0)
            {
                try
                {
                    repeat--;
                    this.InfoBuf = null;
                    ClearInputData();
                    // Command 1 with no parameters; a null reply moves on to the next attempt.
                    InfoBuf = ReadData(1, null, useDump, 500, 1, false);
                    if (InfoBuf == null) continue;

                    // An 8-byte 0x82 reply under the default call number means access was refused.
                    // Reply bytes 2 and 3, read high byte first, become the call number for a
                    // second request; for example, bytes 0x00 0x05 give iCall 5. The message also
                    // shows the same bytes read in the opposite order.
                    if (this.iCall == 1 && InfoBuf.Length == 8 && InfoBuf[5] == 0x82)//no access
                    {
                        iCall = BitConverter.ToUInt16(new byte[]{InfoBuf[3], InfoBuf[2]}, 0);
                        InfoBuf = ReadData(1, null, useDump, 500, 1, false);
                        if (InfoBuf == null) continue; 
                        ReadedCall = BitConverter.ToUInt16(new byte[] { InfoBuf[2],InfoBuf[3]}, 0);                        
                        WWErrors.ToConsole(string.Format("Увага! Визначено логічний номер {0:X2} (введіть число {1} у налаштуваннях)", ReadedCall, iCall));
                    }
                    string Typename;
                    // Byte 10 of the identification reply is the device type code; an unknown code
                    // still completes the handshake.
                    switch (InfoBuf[10])
                    {
                        case 0x01: Typename = "OE-VPT"; break;
                        case 0x02: Typename = "OE-VT"; break;
                        case 0x03: Typename = "OE-VPTf"; break;
                        case 0x04: Typename = "OE-22ЛА"; break;
                        case 0x11: Typename = "ОЕ-22ДМ"; break;
                        case 0x12: Typename = "ОЕ-22ДА"; break;
                        case 0x13: Typename = "ОЕ-22ТМ"; break;
                        case 0x14: Typename = "ЩУ-22ТА"; break;
                        default: Typename = "Unknown"; break;
                    }
                    // Version is two ASCII characters, byte 13 before the dot and byte 12 after
                    // it. The serial is the 16-bit value at bytes 14-15, read with BitConverter.
                    string Version = ((char)InfoBuf[13]).ToString() + "." + ((char)InfoBuf[12]).ToString();
                    ushort sn = BitConverter.ToUInt16(InfoBuf, 14);
                    MeterSerial = sn;
                    WWErrors.ToConsole(true, Properties.CommonResource.logMeterInfo + " " + Properties.CommonResource.cMeterVersion.Trim() + " " + Version, Typename, sn);
                    this.handshake = true;
                    break;
                }
                catch (Exception ex)
                {
                    WWErrors.ToConsole(Properties.CommonResource.cErrConnect, ex);
                    this.handshake = false;
                    continue;
                }
            }
        }
        /// <summary>
        /// Returns the meter clock decoded from the stored handshake reply at offset 6, not from a
        /// new request, so it reflects the moment of HandShake. Without a stored reply the decoding
        /// throws, and the error is wrapped and rethrown.
        /// </summary>
        public override DateTime GetTime()
        {
            try
            {
                return getDate(InfoBuf, 6);
            }
            catch (Exception ex)
            {
                throw WWErrors.CatchException(ex, true, true, Capt + ": " + Properties.CommonResource.cGetTimeError);
            }
        }
        /// <summary>
        /// Channel 0 uses the base check only. On channel 1, if the base check fails, the stored
        /// number without its last character is compared with the serial from the handshake; for
        /// example, a stored number 12342 matches serial 1234.
        /// </summary>
        public override bool CheckSerial() {
            if (ChannelNum == (byte)0)
            {
                return base.CheckSerial();
            }
            else
            {
                if (!base.CheckSerial())
                {
                    ulong sn;
                    return ulong.TryParse(nMeter.Substring(0, nMeter.Length - 1), out sn) && this.MeterSerial == sn;
                }
                return true;
            }
        }

        /// <summary>
        /// Sends the time correction as a signed offset limited to maxTimeDx in either direction. A
        /// zero offset, or any reply other than the 0x11 confirmation, ends in a thrown error.
        /// </summary>
        public override void SetTime(DateTime newTime)
        {
            try
            {
                // Clamp TimeDiff: with maxTimeDx 30, a difference of -45 becomes -30, 45 becomes
                // 30, and -7.6 stays -7.6.
                double Differ = maxTimeDx;
                if (Math.Abs(TimeDiff) > maxTimeDx)
                {
                    if (TimeDiff < 0) Differ = -maxTimeDx;
                }
                else Differ = TimeDiff;
                if (Math.Abs(Differ) > 0)
                {
                    // The password fills exactly six bytes: empty becomes 000000, a shorter value
                    // is right-padded with '0', and only the first six characters of a longer one
                    // are sent.
                    if (string.IsNullOrEmpty(this.password)) this.password = "000000";
                    if (this.password.Length < 6) this.password = this.password.PadRight(6, '0');
                    byte[] buf = new byte[10];
                    buf[0] = (byte)this.password[0];
                    buf[1] = (byte)this.password[1];
                    buf[2] = (byte)this.password[2];
                    buf[3] = (byte)this.password[3];
                    buf[4] = (byte)this.password[4];
                    buf[5] = (byte)this.password[5];
                    buf[6] = 0;
                    // Byte 7 is the magnitude truncated to a whole number, and byte 8 is the ASCII
                    // sign '-' or '+'. With -7.6 the bytes are 7 and '-'.
                    buf[7] = (byte)Math.Abs(Differ);
                    buf[8] = Differ < 0 ? (byte)0x2D : (byte)0x2B;
                    buf[9] = 0;
                    byte[] resp_buf = this.ReadData(17, buf, this.useDump, 500, 1, false);
                    // 0x11 is command 17 echoed back; ReadData already turns other short replies
                    // into null.
                    if (resp_buf != null && resp_buf[5] == (byte)0x11)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.logUspdRequestSyncSuccess);
                        return;
                    }
                }
                // Reached when no correction was needed or the meter did not confirm it.
                throw new NoMessageException();            
            }
            catch (Exception ex)
            {
                throw WWErrors.CatchException(ex, true, true, Capt + Properties.CommonResource.cMeterSyncError);
            }
        }

        /// <summary>
        /// Not supported for this meter; these loads return without doing anything.
        /// </summary>
        public override void LoadCurrent() { return; }

        public override void LoadArchiveData() { return; }

        public override void LoadEnergyParam() { return; }
        /// <summary>
        /// Reads the event journal from the last stored journal date up to now and writes a log row
        /// for each change found between consecutive records.
        /// </summary>
        public override void LoadLogEventData()
        {
            try
            {
                DateTime dt1 = MeterDevice.GetLastDataJurnal(this.IdDevice, this.PortID);

                WWErrors.ToConsole(Properties.CommonResource.logLoadLogEventData, this);
                WWErrors.ToConsole(Properties.CommonResource.logLastDateofData.Trim() + " " + dt1.ToString(MainVar.cDTime), this);
               
                
                DateTime dt2 = DateTime.Now;
                byte[] buf = this.getDatePeriod(dt1, dt2);
                // With checkNodata set, an 8-byte 0x84 reply comes back instead of null, which is
                // how an empty period is detected below.
                byte[] buf1 = this.ReadData(11, buf, this.useDump, 1000, 2, true);
                if (buf1 == null) throw new NoMessageException();

                if (buf1.Length == 8 && buf1[5] == 0x84)
                {
                    WWErrors.ToConsole(Properties.CommonResource.logNoData, this);
                    return;
                }
                int idzap = 0;
                // The row array is sized from the requested span: 2000 rows per whole day plus
                // 1000.
                queryResult = new string[((dt2 - dt1).Days * 2000) + 1000];
                byte nodata;
                ushort lastFlag = 0;
                byte lastPovorot = 0;
                byte lastOtkry1 = 0;
                byte lastOtkry2 = 0;
                byte lastOtkry3 = 0;
                bool firstflag = true;
                do
                {
                    // Reply layout: byte 6 is the record count and byte 7 the number of parts
                    // still to fetch. Records of equal length start at byte 8, and the 10 bytes of
                    // header and CRC are left out when the length is split.
                    if (buf1.Length > 10 && buf1[6] != 0)
                    {
                        int lendata = (buf1.Length - 10) / buf1[6];
                        for (byte i = 0; i < buf1[6]; i++)
                        {
                            int istart = lendata * i;

                            // Within a record, the time is at 0, a 16-bit flag word is at 20, and
                            // four state bytes are at 23, 25, 27 and 29. The buffer offsets 28 to
                            // 37 include the 8-byte header.
                            DateTime dtz = getDate(buf1, istart + 8);
                            // The first record only sets the baselines and produces no rows, even
                            // when it lies outside the window.
                            if (firstflag)
                            {
                                lastFlag = BitConverter.ToUInt16(buf1, istart + 28);
                                lastPovorot = buf1[istart + 31];
                                lastOtkry1 = buf1[istart + 33];
                                lastOtkry2 = buf1[istart + 35];
                                lastOtkry3 = buf1[istart + 37];
                                firstflag = false;
                            }
                            else
                            {
                                // Only records strictly after the last stored date and before now
                                // are compared. Records outside the window neither write rows nor
                                // move the baselines.
                                if (dtz > dt1 && dtz < DateTime.Now)
                                {
                                    ushort curflag = BitConverter.ToUInt16(buf1, istart + 28);
                                    byte curPovorot = buf1[istart + 31];
                                    byte curOtkry1 = buf1[istart + 33];
                                    byte curOtkry2 = buf1[istart + 35];
                                    byte curOtkry3 = buf1[istart + 37];
                                    int db;
                                    // When the flag word changes, a row is written for each of
                                    // bits 2, 4, 5 and 10-14 that is set in the new word, with the
                                    // bit number as the event code. A bit that stays set is
                                    // written again on every change of the word, and a bit that
                                    // clears writes nothing.
                                    if (lastFlag != curflag)
                                    {
                                        db = 2;
                                        if ((curflag >> db & 1) == 1)
                                        {
                                            queryResult[idzap++] = MainVar.MakeExecSQL("AddToLog", idFider.ToString() + ",'" + dtz.ToString(MainVar.cDTimeMiSec) + "'," + db.ToString());                                            
                                        }

                                        db = 4;
                                        if ((curflag >> db & 1) == 1)
                                        {
                                            queryResult[idzap++] = MainVar.MakeExecSQL("AddToLog", idFider.ToString() + ",'" + dtz.ToString(MainVar.cDTimeMiSec) + "'," + db.ToString());
                                        }
                                        db = 5;
                                        if ((curflag >> db & 1) == 1)
                                        {
                                            queryResult[idzap++] = MainVar.MakeExecSQL("AddToLog", idFider.ToString() + ",'" + dtz.ToString(MainVar.cDTimeMiSec) + "'," + db.ToString());
                                        }
                                        db = 10;
                                        if ((curflag >> db & 1) == 1)
                                        {
                                            queryResult[idzap++] = MainVar.MakeExecSQL("AddToLog", idFider.ToString() + ",'" + dtz.ToString(MainVar.cDTimeMiSec) + "'," + db.ToString());
                                        }
                                        db = 11;
                                        if ((curflag >> db & 1) == 1)
                                        {
                                            queryResult[idzap++] = MainVar.MakeExecSQL("AddToLog", idFider.ToString() + ",'" + dtz.ToString(MainVar.cDTimeMiSec) + "'," + db.ToString());
                                        }
                                        db = 12;
                                        if ((curflag >> db & 1) == 1)
                                        {
                                            queryResult[idzap++] = MainVar.MakeExecSQL("AddToLog", idFider.ToString() + ",'" + dtz.ToString(MainVar.cDTimeMiSec) + "'," + db.ToString());
                                        }
                                        db = 13;
                                        if ((curflag >> db & 1) == 1)
                                        {
                                            queryResult[idzap++] = MainVar.MakeExecSQL("AddToLog", idFider.ToString() + ",'" + dtz.ToString(MainVar.cDTimeMiSec) + "'," + db.ToString());
                                        }
                                        db = 14;
                                        if ((curflag >> db & 1) == 1)
                                        {
                                            queryResult[idzap++] = MainVar.MakeExecSQL("AddToLog", idFider.ToString() + ",'" + dtz.ToString(MainVar.cDTimeMiSec) + "'," + db.ToString());
                                        }

                                    }
                                    lastFlag = curflag;
                                    // Each state byte writes a row whenever its value changes,
                                    // coded 100, 200, 300 or 400 plus the new value; for example,
                                    // the first state changing to 3 writes code 103.
                                    if (lastPovorot != curPovorot)
                                    {
                                        db = 100 + curPovorot;
                                        queryResult[idzap++] = MainVar.MakeExecSQL("AddToLog", idFider.ToString() + ",'" + dtz.ToString(MainVar.cDTimeMiSec) + "'," + db.ToString());
                                        lastPovorot = curPovorot;
                                    }
                                    if (lastOtkry1 != curOtkry1)
                                    {
                                        db = 200 + curOtkry1;
                                        queryResult[idzap++] = MainVar.MakeExecSQL("AddToLog", idFider.ToString() + ",'" + dtz.ToString(MainVar.cDTimeMiSec) + "'," + db.ToString());
                                        lastOtkry1 = curOtkry1;
                                    }
                                    if (lastOtkry2 != curOtkry2)
                                    {
                                        db = 300 + curOtkry2;
                                        queryResult[idzap++] = MainVar.MakeExecSQL("AddToLog", idFider.ToString() + ",'" + dtz.ToString(MainVar.cDTimeMiSec) + "'," + db.ToString());
                                        lastOtkry2 = curOtkry2;
                                    }
                                    if (lastOtkry3 != curOtkry3)
                                    {
                                        db = 400 + curOtkry3;
                                        queryResult[idzap++] = MainVar.MakeExecSQL("AddToLog", idFider.ToString() + ",'" + dtz.ToString(MainVar.cDTimeMiSec) + "'," + db.ToString());
                                        lastOtkry3 = curOtkry3;
                                    }

                                }
                            }
                        }
                    }
                    // A non-zero byte 7 requests the next part with command 12 and parameters 0
                    // and that count, repeating until a part reports none left.
                    nodata = buf1[7];
                    if (nodata > 0)
                    {
                        buf1 = ReadData(12, new byte[] { 0, nodata }, this.useDump, 1000, 2, false);
                        if (buf1 == null) throw new NoMessageException();
                    }
                } while (nodata > 0);                
                // All collected rows are executed once, after the last part.
                ExecSqls();                
            }
            catch (Exception ex)
            {
                throw WWErrors.CatchException(ex, true, true, Capt + ": " + Properties.CommonResource.errProcessGetData
                    );
            }
        }
        //---Чтение профиля мощности
        public override void LoadProfileData()
        {           
            // Reads hourly records day by day, from the last stored graph date up to now. Only a
            // 60-minute interval is accepted; any other is reported and aborts the load.
            try
            {                
                if (this.meterInterval != 60)
                {
                    WWErrors.ToConsole(string.Format(Properties.CommonResource.cWrongInterval2, 60, this.meterInterval), this);
                    throw new NoMessageException();
                }
                DateTime dt1 = MeterDevice.GetLastDataQualityGrParam(idDevice, PortID);
                DateTime MaxBillingDate = MeterDevice.GetLastDataBilling(IdDevice, PortID);

                WWErrors.ToConsole(Properties.CommonResource.logReadHourGr, this);
                WWErrors.ToConsole(Properties.CommonResource.logLastDateofData.Trim() + " " + dt1.ToString(MainVar.cDTime), this);

                // Except at midnight, the start moves back one hour, for example 14:00 to 13:00,
                // so that an earlier record is available as the baseline for the first new hour.
                if (dt1.Hour > 0 || dt1.Minute > 0) { dt1 = dt1.AddHours(-1); }
               
                DateTime dt2 = DateTime.Now;
                DateTime curDt = dt1, spoint = DateTime.MinValue;

                while (curDt < dt2)
                {
                    WWErrors.ToConsole(Properties.CommonResource.logGerHourGrFor.Trim() + " " + curDt.Date.ToString(MainVar.cDT), this);
                    bool firstdata = true;
                    double pA = 0, pR = 0;
                    long dtV = 0;
                    // Each request covers curDt up to the next midnight; after the first pass
                    // curDt is always a midnight.
                    byte[] buf = this.getDatePeriod(curDt, curDt.Date.AddDays(1));
                    byte[] buf1 = this.ReadData(7, buf, this.useDump, 800, 1, true);
                    if (buf1 == null) throw new NoMessageException();

                    // An empty reply ends the whole load, not just this day, and rows already
                    // executed for earlier days remain.
                    if (buf1.Length == 8 && buf1[5] == 0x84)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.logNoData, this);
                        return;
                    }
                    int idzap = 0;
                    // With the required 60-minute interval this gives 24 * 1 * 12 = 288 slots, and
                    // the array is replaced for each day.
                    queryResult = new string[24 * (60 / this.meterInterval) * 12];
                    byte nodata;
                    do
                    {
                        if (buf1.Length > 10 && buf1[6] != 0)
                        {
                            // Same reply layout as the journal: count at byte 6, parts left at
                            // byte 7, equal-length records from byte 8.
                            int lendata = (buf1.Length - 10) / buf1[6];
                            for (byte i = 0; i < buf1[6]; i++)
                            {
                                int istart = lendata * i;
                                // Record layout: time at 0, active and reactive energy as SF5 at 4
                                // and 10, a second timestamp at 16, and voltage and frequency as
                                // SF3 at 20 and 24.
                                DateTime dtz = getDate(buf1, istart + 8);
                                // Records not newer than the last accepted one are skipped. spoint
                                // carries over between days, so a record repeated in two replies
                                // is used only once.
                                if (firstdata || !(spoint >= dtz))
                                {
                                    spoint = dtz;                        
                                    double curpA = GetSf5(buf1, istart + 12);
                                    double curpR = GetSf5(buf1, istart + 18);
                                    // ToBinary of these unspecified-kind values equals their
                                    // ticks, so the differences divided by 10^7 below are seconds.
                                    long curdtV = getDate(buf1, istart + 24).ToBinary();
                                   
                                    // The first accepted record of each day's reply only seeds pA,
                                    // pR and dtV and writes nothing.
                                    if (firstdata)
                                    {
                                        pA = curpA;
                                        pR = curpR;
                                        dtV = curdtV;
                                        firstdata = false;
                                    }
                                    else
                                    {                                        
                                        if (dtz >= dt1 && dtz < DateTime.Now)
                                        {
                                            float U = GetSf3(buf1, istart + 28);
                                            float Fr = GetSf3(buf1, istart + 32);

                                            if (MainVar.UseNewChannels)
                                            {
                                                queryResult[idzap++] = MainVar.GetQualityGrSQL(IdFider, dtz, 3103, curpA, 1, 2, 0, 1);
                                                // Hour index counted from 1: a 13:00 record gives
                                                // (13*60+0)/60+1 = 14.
                                                int idx = (dtz.Hour * 60 + dtz.Minute) / meterInterval + 1;                                       
                                                queryResult[idzap++] = MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,{3},30,0,255,100,{4}", idFider, dtz.ToString(MainVar.cDTime), curpA, 3214, idx));
                                                queryResult[idzap++] = MainVar.GetQualityGrSQL(IdFider, dtz, 3102, curpR, 1, 2, 0, 1);
                                                queryResult[idzap++] = MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,{3},30,0,255,100,{4}", idFider, dtz.ToString(MainVar.cDTime), curpR, 3213, idx));


                                                // Differences are written only when both readings
                                                // are positive and not decreasing, so a zero or
                                                // reset counter yields no row.
                                                if (curpA > 0 && pA > 0 && curpA >= pA)
                                                    queryResult[idzap++] = MainVar.GetQualityGrSQL(IdFider, dtz, 3114, curpA - pA, 1, 0, 1, 0);
                                                if (curpR > 0 && pR > 0 && curpR >= pR)
                                                    queryResult[idzap++] = MainVar.GetQualityGrSQL(IdFider, dtz, 3113, curpR - pR, 1, 0, 1, 0);

                                                queryResult[idzap++] = MainVar.GetQualityGrSQL(this.IdFider, dtz, 3106, U, 1, 0, 1, 0);
                                                queryResult[idzap++] = MainVar.GetQualityGrSQL(this.IdFider, dtz, 3101, Fr, 1, 0, 1, 0);
                                                if (curdtV > 0 && dtV > 0 && curdtV >= dtV)
                                                {
                                                    // Seconds between the two second-timestamps; for
                                                    // example, 36,000,000,000 ticks give 3600.
                                                    long val = (curdtV - dtV) / 10000000;
                                                    queryResult[idzap++] = MainVar.GetQualityGrSQL(IdFider, dtz, 3105, val, 1, 0, 1, 0);
                                                }
                                            }
                                            else
                                            {
                                                // A midnight record at or after the last billing
                                                // date also stores its cumulative readings as
                                                // billing values for the previous day and sets
                                                // GetAuOK.
                                                if (dtz.Hour == 0 && dtz.Minute == 0 && dtz >= MaxBillingDate)
                                                {
                                                    DateTime billDt = dtz.AddDays(-1);
                                                    queryResult[idzap++] = MainVar.MakeExecSQL("AddToData",string.Format("{0},'{1}',{2},1,1,3214,8,0,255,1,0", idFider, billDt.ToString(MainVar.cDT), curpA));
                                                    queryResult[idzap++] = MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,3213,8,0,255,1,0", idFider, billDt.ToString(MainVar.cDT), curpR));                                                    
                                                    GetAuOK = true;
                                                }
                                                // In this mode differences are written without the
                                                // positivity checks, so they can be negative.
                                                queryResult[idzap++] = MainVar.MakeExecSQL("AddToQuality", string.Format("{0},'{1}',{2},{3:F4}", idFider, dtz.ToString(MainVar.cDTime), 3114, curpA - pA));
                                                queryResult[idzap++] = MainVar.MakeExecSQL("AddToQuality", string.Format("{0},'{1}',{2},{3:F4}", idFider, dtz.ToString(MainVar.cDTime), 3113, curpR - pR));
                                                queryResult[idzap++] = MainVar.MakeExecSQL("AddToQuality", string.Format("{0},'{1}',{2},{3}", idFider, dtz.ToString(MainVar.cDTime), 3105, (curdtV - dtV) / 10000000));
                                                queryResult[idzap++] = MainVar.MakeExecSQL("AddToQuality", string.Format("{0},'{1}',{2},{3}", idFider, dtz.ToString(MainVar.cDTime), 3106, U));
                                                queryResult[idzap++] = MainVar.MakeExecSQL("AddToQuality", string.Format("{0},'{1}',{2},{3}", idFider, dtz.ToString(MainVar.cDTime), 3101, Fr));
                                            }
                                        }
                                        // Baselines move on for every record that passed the
                                        // newness check, whether or not it was inside the window.
                                        pA = curpA;
                                        pR = curpR;
                                        dtV = curdtV;
                                    }
                                }
                            }
                        }
                        nodata = buf1[7];
                        if (nodata > 0)
                        {
                            // Further parts come from command 8, in the same way that the journal
                            // uses command 12.
                            buf1 = ReadData(8, new byte[] { 0, nodata }, this.useDump, 1000, 2, false);
                            if (buf1 == null) throw new NoMessageException();
                        }
                    } while (nodata > 0);
                    ExecSqls();
                    // GetGrOK is set when any day produced rows and is never cleared here.
                    if (idzap > 0)
                    {
                        GetGrOK = true;
                    }                   
                    // The next day starts at midnight, so only the first day can start mid-day.
                    curDt = curDt.Date.AddDays(1);
                }
            }
            catch (Exception ex)
            {
                throw WWErrors.CatchException(ex, true, true, Capt + ": " + Properties.CommonResource.errProcessGetData);
            }
        }
        #endregion
        /// <summary>
        /// CRC-16 with the Modbus parameters (initial 0xFFFF, reflected polynomial 0xA001) over the
        /// first len bytes. ReadData stores it low byte first and compares it with the last two
        /// reply bytes read as a little-endian value.
        /// </summary>
        ushort GetCrc16(byte[] buf, int len)
        {
            ushort crc = 0xFFFF;
            for (int pos = 0; pos < len; pos++)
            {
                crc ^= (ushort)buf[pos];          // XOR byte into least sig. byte of crc
                for (int i = 8; i != 0; i--)
                {    // Loop over each bit
                    if ((crc & 0x0001) != 0)
                    {      // If the LSB is set
                        crc >>= 1;                    // Shift right and XOR 0xA001
                        crc ^= 0xA001;
                    }
                    else                            // Else LSB is not set
                        crc >>= 1;                    // Just shift right
                }
            }
            // Note, this number has low and high bytes swapped, so use it accordingly (or swap bytes)
            return crc;
        }

        /// <summary>
        /// Decodes a 4-byte float. Bit 0 of byte 0 is the sign, bits 1-7 are an exponent biased by
        /// 63, and bytes 3, 2 and 1 form a 24-bit fraction with byte 3 most significant; a zero
        /// first byte means 0. Example: 0x82 with byte 3 = 0x80 gives exponent 2 and fraction 0.5,
        /// so 2.0.
        /// </summary>
        public static float GetSf3(byte[] buf, int start)
        {
            if (buf[start] == 0)
                return 0;
            int sign = 1;
            if (((byte)(buf[start] & 0x01)) == 1)
                sign = -1;
            int Exponent = ((buf[start] & 0xFE) >> 1) - 63;
            double Mantissa = 0;
            for (byte i = 3; i > 0; i--)
            {
                // moveZero is the weight exponent of the top bit of byte i: 2^-1 for byte 3, 2^-9
                // for byte 2 and 2^-17 for byte 1.
                int moveZero = (17 - ((i - 1) * 8));
                for (int j = 0; j < 8; j++)
                {
                    if ((((byte)(buf[i + start] << j)) & 0x80) == 0x80)
                    {
                        Mantissa += Math.Pow(2, -(j + moveZero));
                    }
                }
            }
            return (float)(sign * Mantissa * Math.Pow(2, Exponent));

        }
        /// <summary>
        /// Same scheme as GetSf3 over 6 bytes: bytes 5 down to 1 form a 40-bit fraction with byte 5
        /// most significant, its top bit weighted 2^-1, and the result stays double.
        /// </summary>
        public static double GetSf5(byte[] buf, int start)
        {
            if (buf[start] == 0)
                return 0;
            int sign = 1;
            if (((byte)(buf[start] & 0x01)) == 1)
                sign = -1;
            int Exponent = ((buf[start] & 0xFE) >> 1) - 63;
            double Mantissa = 0;
            for (byte i = 5; i > 0; i--)
            {
                int moveZero = (33 - ((i - 1) * 8));
                for (int j = 0; j < 8; j++)
                {
                    if ((((byte)(buf[i + start] << j)) & 0x80) == 0x80)
                    {
                        Mantissa += Math.Pow(2, -(j + moveZero));
                    }
                }
            }
            return (sign * Mantissa * Math.Pow(2, Exponent));
        }  
       
        /// <summary>
        /// Sends one command frame and returns the validated reply. It returns null when the meter
        /// sent only a 2-byte data part or an unexpected reply. Attempts repeat after read or write
        /// errors, but a CRC mismatch is thrown at once.
        /// </summary>
        private byte[] ReadData(byte cmd, byte[] param, bool useDump_, int tmBeforeRead, int attempt, bool checkNodata)
        {
            // Frame length is 6 header bytes plus the parameters plus 2 CRC bytes; for 8 parameter
            // bytes, len is 16.
            byte len = 8;
            if (param != null) len += (byte)param.Length;
            byte[] buf = new byte[len];
            buf[0] = 0x55;
            buf[1] = ChannelNum;
            byte[] bCall = BitConverter.GetBytes(iCall);
            buf[2]=bCall[1];
            buf[3]=bCall[0];
            buf[4] = len;
            buf[5] = cmd;
            byte[] rbuf;
            byte[] dataBuf;
            byte[] result = null;
            ushort crc, CheckCrc;
            if (param != null)
            {
                for (int i = 0; i < param.Length; i++)
                {
                    buf[6 + i] = param[i];
                }
            }
            // The CRC covers every byte except its own two.
            crc = GetCrc16(buf, len - 2);
            buf[len - 2] = (byte)(crc & 0xFF);
            buf[len - 1] = (byte)(crc >> 8);
            bool iscrcerr = false;
            while (attempt > 0)
            {
                try
                {
                    attempt--;
                    this.comPort.Write(this.WriteTimeout, this.DelayHD, buf);
                    // Waits tmBeforeRead milliseconds after writing before the first read.
                    if (tmBeforeRead > 0) System.Threading.Thread.Sleep(tmBeforeRead);
                    // The reply is read in two steps: 5 header bytes, whose byte 4 is the total
                    // length, then the remaining length minus 5 bytes.
                    rbuf = new byte[5];
                    comPort.Read(ReadTimeout, rbuf, rbuf.Length, useDump_);
                    dataBuf = new byte[rbuf[4] - 5];
                    comPort.Read(ReadTimeout, dataBuf, dataBuf.Length, useDump_); 
                    // A remainder of only 2 bytes (total length 7) returns null at once, without a
                    // CRC check or a retry.
                    if (dataBuf.Length == 2) { result = null; break; }
                    result = new byte[rbuf[4]];
                    System.Array.Copy(rbuf, 0, result, 0, rbuf.Length);
                    System.Array.Copy(dataBuf, 0, result, rbuf.Length, dataBuf.Length);
                    CheckCrc = GetCrc16(result, result.Length - 2);
                    crc = BitConverter.ToUInt16(result, result.Length - 2);
                    if (CheckCrc != crc)
                    {
                        iscrcerr = true;
                        throw new Exception(Properties.CommonResource.logIncorrectCRC);
                    }
                    // An 8-byte reply carrying a different command has an error code in byte 5.
                    // 0x84 is returned when checkNodata is set; 0x82 is returned while no
                    // handshake has succeeded and the call number is 1; any other code is logged
                    // and gives null.
                    if (result.Length == 8 && result[5] != cmd) {
                        if (checkNodata && result[5] == 0x84)
                        {
                            break;
                        }
                        else
                            if(!this.handshake && (this.iCall == 1 && result[5] == 0x82))
                            {//нет доступа при определении лог.номера - пробуем допросить
                                break;
                            }
                            else
                        WWErrors.ToConsole("Помилка пакету " + result[5].ToString("X2"));
                        result = null;
                        break;
                    }
                    // Any other reply must echo the command and both call number bytes.
                    if (result[5] != cmd || result[2] != bCall[1] || result[3] != bCall[0])
                    {
                        WWErrors.ToConsole("Помилка: неправильна відповідь (інша функція або пристрій) " + result[5].ToString("X2"));
                        result = null;
                        break;
                    }
                    break;
                }
                catch
                {
                    // Errors other than a CRC mismatch are retried while attempts remain, and the
                    // last one is rethrown to the caller.
                    if (iscrcerr || attempt <= 0) throw; else continue;
                }
            }
            return result;
        }
        /// <summary>
        /// Decodes a 4-byte meter time: byte 0 is seconds, and bytes 1-3 are a little-endian minute
        /// count from StartDt. Example: 30, 0x3C, 0, 0 give StartDt plus 60 minutes and 30 seconds.
        /// A result that falls in local daylight saving time is moved one hour later.
        /// </summary>
        public static DateTime getDate(byte[] buf, int start)
        {
            byte[] minSec = new byte[4];
            minSec[2] = buf[start + 3];
            minSec[1] = buf[start + 2];
            minSec[0] = buf[start + 1];
            int minutes = BitConverter.ToInt32(minSec, 0);
            DateTime dt = StartDt.AddMinutes(minutes).AddSeconds(buf[start]);
            if (!dt.IsDaylightSavingTime()) return dt;
            return dt.AddHours(1);
        }
        /// <summary>
        /// Encodes a request period in 8 bytes in the getDate layout, the start in bytes 0-3 and
        /// the end in bytes 4-7. Times in daylight saving time are first moved back one hour,
        /// mirroring getDate, and only the low 24 bits of each minute count are sent.
        /// </summary>
        private byte[] getDatePeriod(DateTime dt1, DateTime dt2)
        {
            dt1 = dt1.IsDaylightSavingTime() ? dt1.AddHours(-1) : dt1;
            dt2 = dt2.IsDaylightSavingTime() ? dt2.AddHours(-1) : dt2;
            byte[] buf = new byte[8];
            byte[] tmp = BitConverter.GetBytes((int)((dt1 - StartDt).TotalMinutes));
            buf[3] = tmp[2];
            buf[2] = tmp[1];
            buf[1] = tmp[0];
            buf[0] = (byte)dt1.Second;
            tmp = BitConverter.GetBytes((int)((dt2 - StartDt).TotalMinutes));
            buf[7] = tmp[2];
            buf[6] = tmp[1];
            buf[5] = tmp[0];
            buf[4] = (byte)dt2.Second;
            return buf;
        }    
    }
}
