/*
 * Polls a flow meter and turns its readings into SQL statements, which are run through ExecSqls.
 * The meter is reached over plain Modbus, over a second Modbus layout enabled by the EM_MODBUS2
 * parameter, or, for the Ergomera126_09 type, over a text command protocol answered in binary
 * blocks. The constructor takes the address, channel, medium and protocol from the device row.
 * HandShake must run before the other methods, because slaveId is only set there. It may also
 * detect the channel and pulse factor, and for the command protocol it caches the current-data
 * block that GetTime and LoadCurrent reuse. loadProfile walks the hourly or daily archive from the
 * first unstored time up to today, and LoadLogEventData turns journal records into event codes.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Linq;
using System.Text;

namespace ARM
{
  public class Ergomera126G : MeterDevice
  {
    /// <summary>
    /// One journal entry that LoadLogEventData gathers before writing it. It holds the record time
    /// and either the raw 64-bit status mask (plain Modbus) or an event code of 1000 plus a device
    /// byte (EM_MODBUS2). info holds a positive numeric detail or null.
    /// </summary>
    private struct evs
    {
      public System.DateTime dt;
      public ulong ev;
      public string info;
    }

    /// <summary>
    /// Set from the EM_MODBUS2 meter parameter. It switches requests to sendRequest2 and moves
    /// every field in replies one byte further, which is the c offset used throughout.
    /// </summary>
    bool useModbus2 = false;
    modbus mb;
    /// <summary>
    /// Bus address for plain Modbus requests. HandShake parses it from nCall, and it stays 0 until
    /// then.
    /// </summary>
    private byte slaveId = 0;
    /// <summary>
    /// Measuring channel: 1 and 2 select the per-channel register blocks and record fields, and 3
    /// selects the block the console names corrector. Many offsets are computed as 4 * channel, so
    /// the value must stay within 0..3.
    /// </summary>
    private byte channel = 0;
    /// <summary>
    /// Added to the parameter ids that LoadCurrent writes. It is 2100 for Ergomera126P, so 3000 +
    /// 2100 gives 5100, and 0 otherwise.
    /// </summary>
    int dx = 0;
    private MainVar.eTYPE etype = MainVar.eTYPE.Gas;
    /// <summary>
    /// True only for Ergomera126_09, whose requests go through GetData text commands instead of
    /// Modbus.
    /// </summary>
    private bool useManufacturerProtocol = false;

    private const char CR = '\r';
    /// <summary>
    /// Threshold below which LoadCurrent treats a 126_09 flow or volume fraction as zero and writes
    /// nothing for it.
    /// </summary>
    private const double minVal = 0.000001;

    /// <summary>
    /// Multiplier that turns integer pulse counts into volume. HandShake replaces it with the
    /// meter's own factor when that factor reads between 1e-8 and 1000.
    /// </summary>
    double impM3 = 0.01;

    bool is126_09 = false;
    /// <summary>
    /// Last current-data block from a 'C' command. HandShake fills it, and GetTime and LoadCurrent
    /// reuse it, fetching it again only when it is null.
    /// </summary>
    private byte[] curData = null;

    /// <summary>
    /// Reads the address, channel, medium and protocol from the device row and the meter
    /// parameters; nothing is sent to the meter here.
    /// </summary>
    public Ergomera126G(IDataReader myRead, Connect con)
      : base(myRead, con)
    {
      this.mb = new modbus(this);

      try
      {
        // Reading the CallNum column can throw; the catch then leaves nCall empty, and the meter
        // number is used instead.
        this.nCall = myRead["CallNum"].ToString();
        int callnum;
        // A numeric CallNum above 256 is folded into one byte, so 300 becomes 44.
        if (Int32.TryParse(this.nCall, out callnum))
        {
          if (callnum > 256)
          {
            this.nCall = (callnum % 256).ToString();
          }
        }
      }
      catch
      {
        this.nCall = "";
      }

      if (this.nCall == "")
      {
        // int.Parse throws here if nMeter is not a whole number; a meter number of 1025 gives
        // address 1.
        this.nCall = ((int.Parse(nMeter)) % 256).ToString(); //Якщо порожня адреса - испльзуе номер
      }

      // EM_CHANNEL must parse as a byte from 0 to 3. Any other value, or a missing parameter,
      // leaves channel 0, which HandShake resolves later.
      if (this.MeterParam.ContainsKey("EM_CHANNEL"))
      {
        if (Byte.TryParse(this.MeterParam["EM_CHANNEL"].ToString(), out this.channel))
        {
          if (this.channel > 3)
          {
            this.channel = 0;
          }
        }
        else
        {
          this.channel = 0;
        }
      }
      else
      {
        this.channel = 0;
      }
      // The type name picks the medium. Ergomera126P is steam with a 2100 parameter offset,
      // Ergomera126_09 is water on the command protocol, and any other type stays gas on Modbus.
      if (myRead["NameTypeSchet"].ToString() == "Ergomera126P")
      {
        this.etype = MainVar.eTYPE.Steam;
        this.dx = 2100;
      }
      else if (myRead["NameTypeSchet"].ToString() == "Ergomera126_09")
      {
        this.etype = MainVar.eTYPE.Water;
        this.useManufacturerProtocol = true;
        this.is126_09 = true;
        // The command protocol sends nMeter inside every request, left-padded to four digits, so
        // 12 is sent as 0012.
        this.nMeter = this.nMeter.PadLeft(4, '0');
      }



      if (this.MeterParam.ContainsKey("EM_MODBUS2") && this.MeterParam["EM_MODBUS2"].ToString() == "1")
      {
        this.useModbus2 = true;
      }

      // For EM_MODBUS2 the slave number comes from nMeter; if nMeter does not parse, TryParse
      // leaves Slave2 at 0.
      if (this.useModbus2)
      {
        this.mb.useSlave2 = true;
        UInt16.TryParse(this.nMeter, out this.mb.Slave2);
      }
    }



    /// <summary>
    /// Checks the link and learns meter settings, retrying according to repeat. On success
    /// handshake is set, and for plain Modbus the slaveId, channel and impM3 values that later
    /// methods use are ready.
    /// </summary>
    public override void HandShake(int repeat)
    {

      // Plain Modbus needs nCall as a byte address, so a value such as 256 or a non-number fails
      // here before any request is sent.
      if (this.useModbus2 == false && Byte.TryParse(this.nCall, out this.slaveId) == false)
      {
        throw new Exception(ARM.Properties.CommonResource.logCallNumNotEnter);
      }

      if (this.useModbus2)
      {
        this.ClearInputDataExt(true, true);
      }

      // rep counts the attempts left. Each failure decrements it, and another try follows only
      // while the count stays above zero. So repeat 3 gives three attempts, and repeat 1 or less
      // gives one.
      int rep = repeat;
      while (true)
      {
        try
        {
          if (this.useManufacturerProtocol)
          {
            int l;
            // The 126_09 current block is read as exactly 256 bytes. Other meters read until the
            // 1024-byte buffer fills or the port stops answering.
            this.curData = this.GetData('C', null, this.is126_09 ? 256 : 0, out l);
            // A reply of 14 bytes or fewer counts as no answer and is retried. A longer reply
            // whose date does not decode still lets the handshake succeed at the end of the try
            // block.
            if (this.curData != null && l > 14)
            {
              if (Ergomera125.buf2Date(this.curData, 0) > DateTime.MinValue)
              {

                if (this.is126_09)
                {
                  // The serial is the 16-bit value at byte 6 of the block. It is read only when
                  // buf2UShort yields a value at byte 0.
                  if (Ergomera125.buf2UShort(this.curData, 0).HasValue)
                  {
                    this.MeterSerial = (UInt32)Ergomera125.buf2UShort(this.curData, 6);
                    WWErrors.ToConsole(ARM.Properties.CommonResource.logMeterSerial.TrimEnd(new char[] { }) + " " + this.MeterSerial.ToString(), this);
                  }
                }


                this.handshake = true;
              }
            }
            else
            {
              throw new Exception(ARM.Properties.CommonResource.cHandshakeNoAnswer);
            }
          }
          else
          {

            // c is the one-byte shift of every reply field in EM_MODBUS2 frames.
            int c = (this.useModbus2 ? 1 : 0);

            byte[] buf;
            if (this.useModbus2 == false)
            {
              // Plain Modbus reads one register at 285 with function 3 and expects a 7-byte reply;
              // EM_MODBUS2 reads register 1 and expects 8 bytes.
              buf = this.mb.sendRequest(this.slaveId, 285, 1, 3, 7);
            }
            else
            {
              buf = this.mb.sendRequest2(this.mb.Slave2, 1, 1, 3, 7 + c);
            }

            if (buf == null)
            {
              throw new Exception(ARM.Properties.CommonResource.cReadSerialError.TrimEnd(new char[] { }) + " : " + this.mb.modbusStatus);
            }

            // A 6-byte reply from this slave whose third byte has the high bit set is taken as a
            // Modbus exception. rep is zeroed, so the error is raised at once without further
            // attempts.
            if ((this.useModbus2 == false) && (buf.Length == 6) && (buf[0] == this.slaveId) && (buf[1] == 0x03) && ((((byte)(buf[2] & 0x80)) == 0x80)))
            {
              rep = 0;
              throw new Exception("Modbus error 0x" + buf[3].ToString("X2") + " (схоже Modbus протокол не підтримується)");
            }

            // The register value is only compared with Nmeter so a match can be logged.
            // MeterSerial always comes from Nmeter itself and stays 0 when Nmeter does not parse.
            string ss = modbus.GetValueUInt16(buf, 3 + c).ToString();
            if (this.Nmeter == ss)
            {
              WWErrors.ToConsole(ARM.Properties.CommonResource.logMeterSerial.TrimEnd(new char[] { }) + " " + ss, this);
            }
            UInt64.TryParse(this.Nmeter, out this.MeterSerial);

            // With no configured channel, the channel is probed in order. A positive 32-bit value
            // at register 64 selects 3, otherwise one at 8 selects 1, otherwise one at 38 selects
            // 2, and if none is positive, 3 is used. Probe errors are swallowed, so a failed probe
            // just moves on to the next one.
            if ((this.channel == 0) && (this.useModbus2 == false))
            {
              buf = this.mb.sendRequest(this.slaveId, 64, 2, 3, 9);
              try
              {
                if (modbus.GetValueInt32Ext(buf, 3 + c) > 0)
                {
                  this.channel = 3;
                }
              }
              catch
              {
              }

              if (this.channel == 0)
              {
                buf = this.mb.sendRequest(this.slaveId, (UInt16)(8), 2, 3, 9);
                try
                {
                  if (modbus.GetValueInt32Ext(buf, 3 + c) > 0)
                  {
                    this.channel = 1;
                  }
                }
                catch
                {
                }
              }

              if (this.channel == 0)
              {
                buf = this.mb.sendRequest(this.slaveId, 38, 2, 3, 9);
                try
                {
                  if (modbus.GetValueInt32Ext(buf, 3 + c) > 0)
                  {
                    this.channel = 2;
                  }
                }
                catch
                {
                }
              }
              if (this.channel == 0)
              {
                this.channel = 3;
              }
            }
            // EM_MODBUS2 supports only channels 1 and 2, so 0 or 3 becomes 1.
            if (this.useModbus2)
            {
              if (this.channel < 1 || this.channel > 2)
              {
                this.channel = 1;
              }
            }
            // Channels 1 and 2 are named flowmeter on plain Modbus and corrector on EM_MODBUS2;
            // the name is used only in the console line.
            string chan = "-";
            switch (this.channel)
            {
              case 1:
                if (this.useModbus2)
                {
                  chan = MainVar.ToLang(Config.Instance.activeLanguage,
                  "коректор-1",//UK,
                  "corrector-1",//EN,
                  "корректор-1");//RU);
                }
                else
                {
                  chan = MainVar.ToLang(Config.Instance.activeLanguage,
                  "витратомір-1",//UK,
                  "flowmeter-1",//EN,
                  "расходомер-1");//RU);
                }
                break;
              case 2:
                if (this.useModbus2)
                {
                  chan = MainVar.ToLang(Config.Instance.activeLanguage,
                  "коректор-2",//UK,
                  "corrector-2",//EN,
                  "корректор-2");//RU);
                }
                else
                {
                  chan = MainVar.ToLang(Config.Instance.activeLanguage,
                  "витратомір-2",//UK,
                  "flowmeter-2",//EN,
                  "расходомер-2");//RU);
                }
                break;
              case 3:
                chan = MainVar.ToLang(Config.Instance.activeLanguage,
                "коректор",//UK,
                "corrector",//EN,
                "корректор");//RU);
                break;

            }
            WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage,
              "Використовується {0} (канал={1})",//UK,
              "Using {0} (channel={1})",//EN,
              "Используется {0} (канал={1})"),//RU);
              chan, this.channel);

            // The pulse factor is read for channel 3 from register 184, and for EM_MODBUS2 from 92
            // (channel 1) or 113 (channel 2). A value outside 1e-8..1000, such as 0, keeps the
            // previous impM3.
            if (this.channel == 3 || this.useModbus2)
            {
              UInt16 addr = (UInt16)(this.useModbus2 == false ? 184 : (this.channel == 1 ? 92 : 113));
              if (this.useModbus2 == false)
              {
                buf = this.mb.sendRequest(this.slaveId, addr, 2, 3, 9);
              }
              else
              {
                buf = this.mb.sendRequest2(this.mb.Slave2, addr, 2, 3, 9 + c);
              }
              // Parsing the float's ToString text gives the double of its printed form, so 0.01f
              // becomes exactly 0.01 rather than 0.0099999997.
              double d = Double.Parse(modbus.GetValueFloat32Ext(buf, 3 + c).ToString());

              if ((d > 0.00000001) && (d < 1000))
              {
                this.impM3 = d;
                if (Config.Instance.useDump)
                {
                  WWErrors.ToConsole(String.Format("Imp m3 = {0}", this.impM3));
                }
              }
            }
          }
          // Reached after either protocol branch finishes without an exception; the command branch
          // does not require its decoded date to be valid.
          this.handshake = true;
        }
        catch (Exception ex)
        {
          rep--;
          if (rep > 0)
          {
            WWErrors.ToConsole(ex.Message);
            continue;
          }
          string msg = this.Capt + ": " + ARM.Properties.CommonResource.cErrConnect;
          throw WWErrors.CatchException(ex, true, true, msg);
        }
        break;
      }
    }



    /// <summary>
    /// Returns the meter clock; any failure, including an out-of-range field, becomes
    /// cReadDateTimeError. On the command protocol the time is the date at the start of curData, so
    /// it reflects the block cached earlier unless curData was null. Modbus reads the clock
    /// registers on each call.
    /// </summary>
    public override DateTime GetTime()
    {
      int len;
      DateTime res;
      try
      {
        if (this.useManufacturerProtocol)
        {
          if (this.curData == null)
          {
            this.curData = this.GetData('C', null, this.is126_09 ? 256 : 0, out len);
          }
          res = Ergomera125.buf2Date(this.curData, 0);
        }
        else
        {
          byte[] buf;
          if (this.useModbus2 == false)
          {
            if (this.is126_09)
            {
              // The 126_09 path reads 12 registers at 0 with an expected length of 0. The plain
              // path reads 4 registers at 277 and expects 13 bytes. Both decode the same byte
              // positions.
              buf = this.mb.sendRequest(this.slaveId, 0, 12, 3, 0);
            }
            else
            {
              buf = this.mb.sendRequest(this.slaveId, 277, 4, 3, 13);
            }
            // Plain layout: the year is 2000 plus byte 9, then month is byte 10, day byte 7, hour
            // byte 6, minute byte 3 and second byte 4.
            res = new System.DateTime(2000 + buf[9], buf[10], buf[7], buf[6], buf[3], buf[4]);
          }
          else
          {
            // EM_MODBUS2 reads 4 registers at 2 from mb.Slave. It decodes the year from byte 10,
            // month from 9, day from 8, hour from 6, minute from 5 and second from 4.
            buf = this.mb.sendRequest2(this.mb.Slave, 2, 4, 3, 14);
            res = new System.DateTime(2000 + buf[10], buf[9], buf[8], buf[6], buf[5], buf[4]);
          }
        }
      }
      catch
      {
        throw new Exception(ARM.Properties.CommonResource.cReadDateTimeError);
      }
      return res;
    }

    /// <summary>
    /// Never writes to the meter; it only logs that setting the clock is not supported, so callers
    /// see no error.
    /// </summary>
    public override void SetTime(System.DateTime newTime)
    {
      WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage,
        "Встановлення часу не підтримується",//UK,
        "Time setting is not supported",//EN,
        "Установка времени не поддерживается"),//RU);
        this);
    }
    /// <summary>
    /// Decodes an archive record's timestamp. It returns DateTime.MinValue for null, for a record
    /// under 10 bytes, or for an all-0xFF Modbus record. Invalid fields throw from the DateTime
    /// constructor, and the callers handle that.
    /// </summary>
    private DateTime getDateTime(byte[] buf)
    {
      int c = (this.useModbus2 ? 1 : 0);
      System.DateTime res = System.DateTime.MinValue;
      if (buf != null)
        if (buf.Length >= 10)
        {
          if (this.useManufacturerProtocol)
          {
            // Command-protocol records store second, minute, hour, day, month and year in bytes
            // 0..5. The result is moved back one hour, so a record stamped 01:00 is returned as
            // 00:00.
            res = new System.DateTime(2000 + buf[5], buf[4], buf[3], buf[2], buf[1], buf[0]);
            res = res.AddHours(-1);
          }
          else
          {

            if (buf[4 + c] == 255 && buf[5 + c] == 255 && buf[6 + c] == 255 && buf[7 + c] == 255 && buf[8 + c] == 255 && buf[9 + c] == 255)
            {
              return res;
            }
            // A first time byte of 0xAA (170) marks a daily-totals record, which carries only a
            // date.
            if (buf[4 + c] == 170)
            {
              res = new System.DateTime(2000 + buf[9 + c], buf[8 + c], buf[7 + c]);
            }
            else
            {
              // Hour 24 is accepted as midnight of the next day, so day D at 24:mm:ss becomes D+1
              // at 00:mm:ss.
              if (buf[6 + c] == 24)
              {
                res = (new System.DateTime(2000 + buf[9 + c], buf[8 + c], buf[7 + c], 0, buf[5 + c], buf[4 + c])).AddDays(1);
              }
              else
              {
                res = new System.DateTime(2000 + buf[9 + c], buf[8 + c], buf[7 + c], buf[6 + c], buf[5 + c], buf[4 + c]);
              }
            }
          }
          if (this.useDump)
          {
            WWErrors.ToConsole("dt={0}",
                           res.ToString(MainVar.cDTime));
          }
        }
      return res;
    }

    /// <summary>
    /// Reads archive arcNum (0 hourly, 1 daily) from the first unstored time up to today. SQL is
    /// batched and flushed at each 23:00 record and at the end. On plain Modbus, 0xAA daily-total
    /// records in the hourly archive are held until the next hourly record, which writes the day
    /// balances computed from the hourly sums.
    /// </summary>
    private void loadProfile(byte arcNum)
    {
      // meterHD is the last hour whose records count toward the day sums: 7 for steam, 9 for water
      // and 8 for gas. Records stamped from 1:00 through meterHD:00 are summed.
      int meterHD = (this.etype == MainVar.eTYPE.Steam ? 7 : (this.etype == MainVar.eTYPE.Water ? 9 : 8));
      try
      {
        int len;
        DateTime lastDateDB, dtScaner;
        if (arcNum == 1)//добовий
        {
          if (this.is126_09)
          {
            // The 126_09 resumes after the last stored 2501 value, and other meters after the last
            // stored 3202 value; the isMax result is not used.
            dtScaner = MeterDevice.GetLastDateExt(62, this.IdFider, this.idDevice, this.PortID, 2501, out lastDateDB, out bool isMax);
            if (dtScaner > lastDateDB)
            {
              dtScaner = dtScaner.Date.AddDays(1);
            }
          }
          else
          {
            dtScaner = MeterDevice.GetLastDateExt(62, this.IdFider, this.idDevice, this.PortID, 3202, out lastDateDB, out bool isMax);
          }
          // A start day after today means everything is already stored, so nothing is requested.
          if (dtScaner.Date > System.DateTime.Today)
          {
            WWErrors.ToConsole(String.Format("{0} {1}",
              ARM.Properties.CommonResource.logReadnigMonth,
              dtScaner.ToString(MainVar.cDTime)), this);
            WWErrors.ToConsole(ARM.Properties.CommonResource.cReadNotNeeded, this);
            return;
          }
          // If the stored date is newer than the last stored value, reading starts on the next
          // day, so a day already stored is not read again (the 126_09 has moved on above).
          if (!this.is126_09 && dtScaner > lastDateDB)
          {
            dtScaner = dtScaner.Date.AddDays(1);
          }

          WWErrors.ToConsole(String.Format("{0} {1}",
            ARM.Properties.CommonResource.logReadnigMonth,
            dtScaner.ToString(MainVar.cDTime)), this);
        }
        else
        {
          // Hourly reading is skipped while the last stored time plus one interval is still in the
          // future, for example a last time of 10:00 with a 60-minute interval when the clock is
          // before 11:00.
          dtScaner = MeterDevice.GetLastDataQualityGrParam(this.idDevice, this.PortID);
          if (dtScaner.AddMinutes((double)this.meterInterval) > System.DateTime.Now)
          {

            WWErrors.ToConsole(String.Format("{0}. {1}: {2}",
              ARM.Properties.CommonResource.logReadHourGr,
              ARM.Properties.CommonResource.logLastDateofData.TrimEnd(new char[] { }),
              dtScaner.ToString(MainVar.cDTime)), this);
            WWErrors.ToConsole(ARM.Properties.CommonResource.cReadNotNeeded, this);
            return;
          }
          else
          {
            WWErrors.ToConsole(String.Format("{0}. {1}: {2}",
            ARM.Properties.CommonResource.logReadHourGr,
            ARM.Properties.CommonResource.logLastDateofData.TrimEnd(new char[] { }),
            dtScaner.ToString(MainVar.cDTime)), this);
          }
          // Stepping one interval and then truncating to the date changes the start only when the
          // step crosses midnight. A last time of 23:00 with 60 minutes starts the next day, while
          // 10:00 restarts at 00:00 of the same day.
          if (dtScaner > this.startDate)
          {
            if (dtScaner.Hour > 0)
            {
              dtScaner = dtScaner.AddMinutes(this.meterInterval);
            }
          }
        }
        // Reading always starts at midnight, so the already stored part of the day is read again.
        dtScaner = dtScaner.Date;

        // cv_V, cv_Tot_M and ec come from the 0xAA totals record. cv_Tot_V, te_sd and cv_Sum_M sum
        // the hourly values of hours 1..meterHD and are cleared once a balance has been written.
        double? cv_V = null,
                cv_Tot_V = null,
                cv_Tot_M = null,
                ec = null,
                te_sd = null,
                cv_Sum_M = null;
        // tomorrow bounds the loop, and the first backward search may lower it to an earlier
        // record time.
        DateTime tomorrow = DateTime.Today.AddDays(1);
        List<string> sqlSet = new List<string>();
        byte[] dt = null;
        bool firstRead = true;
        bool readUp = false;
        bool totalsRead = false;
        DateTime dtFirst = System.DateTime.MinValue;
        // selckets holds 0xAA records met while walking back, keyed by the time reached at that
        // point. downckets holds walked-back records keyed by their own time, with null for slots
        // the meter skipped.
        Dictionary<DateTime, byte[]> selckets = new Dictionary<DateTime, byte[]>();
        Dictionary<DateTime, byte[]> downckets = new Dictionary<DateTime, byte[]>();

        // firstPacket126 lets a stored 0xAA record be used once for its slot, and taking a
        // downckets entry re-arms it. It also decides whether a null record counts as an error.
        bool firstPacket126 = true;
        DateTime dtRead = dtScaner;
        int c = (this.useModbus2 ? 1 : 0);
        // With EM_MODBUS2, channel 2 fields sit 0x48 bytes after the channel 1 fields in each
        // record.
        int bOff = this.useModbus2 && this.channel == 2 ? 0x48 : 0;

        // The 126_09 command protocol numbers its archives differently, daily as 5 and hourly as
        // 1; other meters use arcNum unchanged.
        byte arcExt = arcNum;
        if (arcNum == 1)
        {
          arcExt = (byte)(this.is126_09 ? 5 : arcNum);
        }
        else if (arcNum == 0)
        {
          arcExt = (byte)(this.is126_09 ? 1 : arcNum);
        }
        while (dtRead < tomorrow)
        {
          if (firstRead)
          {
            if (this.useManufacturerProtocol)
            {
              // Archive 5 is requested with the previous day's date, so reading from day D sends
              // D-1 as dd.MM.yy. The 126_09 record is read as 74 bytes.
              dt = this.GetData('A', String.Format("%{0} {1}", arcExt, (arcExt == 5 ? dtRead.Date.AddDays(-1) : dtRead.Date).ToString("dd.MM.yy")), this.is126_09 ? 74 : 0, out len);
            }
            else
            {
              // Function 0x41 positions on the record for dtRead; if that returns a totals record,
              // 0x43 fetches another record instead.
              dt = this.mb.ReadExraData(this.slaveId, 0x41, arcNum, dtRead, false);
              if (dt[4 + c] == 0xAA)
              {
                dt = this.mb.ReadExraData(this.slaveId, 0x43, arcNum, dtRead, false);
              }

              dtFirst = this.getDateTime(dt);
              // If the meter returned a record other than the one asked for (the exact time for
              // hourly, the same date for daily), readUp makes the next read that goes to the
              // meter restart at dtScaner.
              if (((arcNum == 0) && (dtFirst != dtRead.Date)) || ((arcNum == 1) && (dtFirst.Date != dtRead.Date)))
              {
                readUp = true;
                DateTime dt0 = dtScaner;
                // The meter answered with an older record. The record for DateTime.MinValue is
                // fetched and stored in downckets, and its time becomes the loop's end.
                if (dtFirst < dt0)
                {
                  dt = this.mb.ReadExraData(this.slaveId, 0x41, arcNum, System.DateTime.MinValue, false);
                  if (dt[4 + c] == 0xAA)
                  {
                    dt = this.mb.ReadExraData(this.slaveId, 0x43, arcNum, dtRead, false);
                  }

                  dtFirst = this.getDateTime(dt);
                  downckets.Add(dtFirst, dt);
                  tomorrow = dtFirst;
                }
                // The meter answered with a newer record. 0x43 is called repeatedly, storing
                // records until one at or before dtScaner appears, and each totals record is kept
                // in selckets under the time last reached.
                if (dtFirst > dt0)
                {
                  while (dtFirst > dt0)
                  {
                    DateTime dt2 = dtFirst;
                    dt = this.mb.ReadExraData(this.slaveId, 0x43, arcNum, dtRead, false);
                    try
                    {
                      if (dt[4 + c] == 0xAA)
                      {
                        selckets.Add(dtFirst, dt);
                        continue;
                      }
                      else
                      {
                        dtFirst = this.getDateTime(dt);

                        if (dtFirst >= dt0)
                        {
                          // Gap filling uses dd, the expected step of interval minutes or 1440.
                          // With 60 minutes, a previous record at 10:00 and a new one at 07:00,
                          // dt2 starts at 09:00. Null entries are added for 09:00 and 08:00, and
                          // then the 07:00 record is stored.
                          int dd = arcNum == 0 ? this.meterInterval : 1440;
                          dt2 = dt2.AddMinutes(-dd);

                          if (dtFirst < dt2)
                          {
                            if ((int)((dt2 - dtFirst).TotalMinutes) >= dd)
                            {
                              while (dtFirst < dt2)
                              {
                                downckets.Add(dt2, null);
                                dt2 = dt2.AddMinutes(-dd);
                              }
                            }
                          }
                          downckets.Add(dtFirst, dt);
                        }
                      }
                    }
                    catch
                    {
                      break;
                    }
                  }
                  // When the walk ended below dtScaner, reading starts from the entry that Last()
                  // returns from downckets instead of the record that ended the walk.
                  if ((dtFirst < dt0) && (downckets.Count > 0))
                  {
                    dtFirst = downckets.Last().Key;
                    dt = downckets.Last().Value;
                  }
                }
              }
            }

            firstRead = false;
          }
          else
          {
            // dtRead advances as follows. The 126_09 daily archive (5) steps a month and its
            // hourly archive (1) a day; other meters step a day or one meter interval.
            if (arcNum == 1)
            {
              if (this.is126_09)
              {
                if (arcExt == 5)
                {
                  dtRead = dtRead.AddMonths(1);
                }
                else
                {
                  dtRead = dtRead.Date.AddDays(1);
                }
              }
              else
              {
                dtRead = dtRead.Date.AddDays(1);
              }
            }
            else
            {
              if (this.is126_09)
              {
                if (arcExt == 1)
                {
                  dtRead = dtRead.Date.AddDays(1);
                }
                else
                {
                  dtRead = dtRead.AddMinutes(this.meterInterval);
                }
              }
              else
              {
                dtRead = dtRead.AddMinutes(this.meterInterval);
              }
            }

            // A stored totals record is served first for its slot. For hourly data, dtRead is then
            // stepped back one interval, so the next pass reaches the same slot again and serves
            // its hourly record from downckets.
            if (firstPacket126 && selckets.ContainsKey(dtRead))
            {
              dt = selckets[dtRead];
              firstPacket126 = false;
              if (arcNum == 0)
              {
                dtRead = dtRead.AddMinutes(-this.meterInterval);
              }
            }
            else if (downckets.ContainsKey(dtRead))
            {
              dt = downckets[dtRead];
              firstPacket126 = true;
            }
            else if (this.useManufacturerProtocol)
            {
              // Later command-protocol records come from 'F' commands; only the first 'A' request
              // sets the archive and the date.
              dt = this.GetData('F', "", this.is126_09 ? 74 : 0, out len);
            }
            else
            {
              // After a mismatch at the start, one read restarts at dtScaner with 0x41, and its
              // decoded time is only logged in dump mode. Otherwise 0x42 reads the record for
              // dtRead.
              if (readUp)
              {
                if (this.useDump)
                {
                  WWErrors.ToConsole("Try onece again {0}", dtScaner.ToString(MainVar.cDTime));
                }
                dt = this.mb.ReadExraData(this.slaveId, 0x41, arcNum, dtScaner, false);
                if (dt[4 + c] == 0xAA)
                {
                  dt = this.mb.ReadExraData(this.slaveId, 0x43, arcNum, dtRead, false);
                }
                this.getDateTime(dt);
                readUp = false;
              }
              else
              {
                dt = this.mb.ReadExraData(this.slaveId, 0x42, arcNum, dtRead, false);
              }
            }
          }

          if (dt == null)
          {
            // A null record is an error only for the 126_09 or after a totals record was served. A
            // null gap entry from downckets, or a null reply while firstPacket126 is set, is
            // skipped, and dtRead keeps advancing.
            if (firstPacket126 == false || this.is126_09)
            {
              if (this.useManufacturerProtocol)
              {
                throw new Exception(ARM.Properties.CommonResource.logReadDataError);
              }
              else
              {
                throw new Exception(ARM.Properties.CommonResource.logReadDataError + ": " + this.mb.modbusStatus);
              }
            }
          }
          else
          {
            // A first time byte of 0xFF marks an empty record and ends reading.
            if (dt[4 + c] == 255) break;
            // Totals record: its date is built, and invalid bytes abort loadProfile through the
            // outer catch. The day total, the channel 3 pulse total and the steam energy are kept,
            // and the next hourly record writes them because totalsRead is set.
            if (dt[4 + c] == 170)
            {
              System.DateTime dt1 = new System.DateTime(2000 + dt[9 + c], dt[8 + c], dt[7 + c]);
              if (dtFirst > System.DateTime.MinValue)
              {
                WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage,
                  "Отримано підсумкові добові дані на дату {0}",//UK,
                  "Received total days data for date {0}",//EN,
                  "Получены суммарные данные за сутки на дату {0}"),//RU);
                  dtFirst.AddMinutes(0).ToString(MainVar.cDTime));
              }

              // Fields are read at fixed offsets by channel; for example, channel 2 reads the
              // float at 0x12 + 8 = 0x1A.
              cv_V = (double)BitConverter.ToSingle(dt, 0x12 + 4 * channel);
              cv_V = Math.Round((double)cv_V, 2);

              if (channel == 3)
              {
                cv_Tot_M = BitConverter.ToInt32(dt, 0x32) * this.impM3;
              }
              if (this.etype == MainVar.eTYPE.Steam)
              {
                if (channel == 1 || channel == 2)
                {
                  ec = (double)BitConverter.ToSingle(dt, 0x06 + 4 * channel);
                }
              }
              totalsRead = true;
              continue;
            }
            try
            {
              dtFirst = getDateTime(dt);
              // Modbus records must fall on the full hour, so a record time such as 10:30 stops
              // the whole read.
              if (this.is126_09 == false)
              {
                if (dtFirst.Minute != 0 || dtFirst.Second != 0)
                {
                  WWErrors.ToConsole("Get date={0}, will skip", dtFirst.ToString(MainVar.cDTime));
                  break;
                }
              }
            }
            catch
            {
              WWErrors.ToConsole("Date error y={0} m={1} d={2} h={3} mi={4} s={5}",
                2000 + dt[9 + c], dt[8 + c], dt[7 + c], dt[6 + c], dt[5 + c], dt[4 + c]);
              break;
            }
            // dtRead follows the record's own time, so the next step counts from the data actually
            // received. Records before the start day or after tomorrow end the loop.
            dtRead = dtFirst;
            if ((dtRead < dtScaner.Date) || (dtRead > tomorrow))
            {
              if (this.useDump)
              {
                WWErrors.ToConsole("dtCur={0} break", dtFirst.ToString(MainVar.cDTime));
              }
              break;
            }
            if (arcNum == 0)
            {
              if (this.useManufacturerProtocol)
              {

                // 126_09 hourly: a single float at 0x06 + 4 * channel is stored as parameter 2401.
                if (this.is126_09)
                {
                  float val1 = BitConverter.ToSingle(dt, 0x06 + this.channel * 4);
                  DateTime dtv = dtFirst;
                  sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtv, 2401,
                                                     val1, 1, 0,
                                                     1, 0));
                }


              }
              else if (this.useModbus2)
              {
                //Qavg
                double val1 = BitConverter.ToSingle(dt, 15 + bOff);
                sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtFirst, 3103,
                                                   val1, 1, 0,
                                                   1, 0));
                //Qmax
                sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtFirst, 3102,
                                                   BitConverter.ToSingle(dt, 35 + bOff), 1, 0,
                                                   1, 0));
                //P
                sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtFirst, 3124,
                                                   BitConverter.ToSingle(dt, 31 + bOff), 1, 0,
                                                   1, 0));
                //tg
                sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtFirst, 3126,
                                                   BitConverter.ToSingle(dt, 47 + bOff), 1, 0,
                                                   1, 0));
                //ГС
                sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtFirst, 3106,
                                                   BitConverter.ToSingle(dt, 51 + bOff), 1, 0,
                                                   1, 0));
                //T_Measure/
                sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtFirst, 3101,
                                                   BitConverter.ToSingle(dt, 55 + bOff), 1, 0,
                                                   1, 0));

                //Q_Imp по коректору
                sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtFirst, 3105,
                                                   BitConverter.ToInt32(dt, 75 + bOff), 1, 0,
                                                   1, 0));
              }
              else
              {
                // The hourly value is rounded to two decimals and added to cv_Tot_V for hours
                // 1..meterHD.
                double val1 = BitConverter.ToSingle(dt, useModbus2 ? 15 + bOff : 0x12 + 4 * channel);
                val1 = Math.Round((double)val1, 2);

                if (dtFirst.Hour >= 1 && dtFirst.Hour <= meterHD)
                {
                  if (cv_Tot_V.HasValue)
                  {
                    cv_Tot_V = cv_Tot_V + val1;
                  }
                  else
                  {
                    cv_Tot_V = val1;
                  }
                }

                // Without new channels the value is also written with AddToData to the slot one
                // interval earlier. A 10:00 record with 60 minutes goes to 09:00, t is 540 / 60 +
                // 1 = 10, and t + 1 = 11 is passed.
                if (MainVar.UseNewChannels == false)
                {
                  DateTime dtwr = dtFirst.AddMinutes(-this.meterInterval);
                  int t = (dtwr.Hour * 60 + dtwr.Minute) / this.meterInterval + 1;
                  sqlSet.Add(MainVar.MakeExecSQL("AddToData", this.idFider.ToString() + ", '" + dtwr.ToString(MainVar.cDTime) + "', " + val1.ToString("F5") + ", 1, 1, 1, 29, 0, 255, 100, " + (t + 1).ToString()));
                  sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtFirst, 3103,
                                                             val1, 0, 0,
                                                             1, 0));
                }
                else
                {
                  sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtFirst, 3103,
                                                     val1, 1, 0,
                                                     1, 0));
                }
                double? val2 = null;
                // Steam channels 1 and 2 also carry a second float at 0x06 + 4 * channel. It is
                // stored as 5191 and summed into te_sd in the same way as the hourly value.
                if (this.etype == MainVar.eTYPE.Steam)
                {
                  if (channel == 1 || channel == 2)
                  {
                    val2 = (double)BitConverter.ToSingle(dt, 0x06 + 4 * channel);
                    if (dtFirst.Hour >= 1 && dtFirst.Hour <= meterHD)
                    {
                      if (te_sd.HasValue)
                      {
                        te_sd = te_sd + val2;
                      }
                      else
                      {
                        te_sd = val2;
                      }
                    }

                    sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtFirst, 5191,
                                                       (double)val2, 1, 0,
                                                       1, 0));

                  }
                }

                // Runs only on the record right after a totals record. Balances are dated one
                // interval before that record. With a day total cv_V of 100.0 and hours 1..meterHD
                // summing to 30.5, 69.5 is written for that date, and the sum is cleared for the
                // next day.
                if (cv_V.HasValue)
                {
                  if (totalsRead)
                  {
                    DateTime dt1 = dtFirst.AddMinutes(-this.meterInterval);
                    sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dt1, 3203,
                                                        cv_V, 0, 0,
                                                        1, 0));
                    if (ec.HasValue)
                    {
                      sqlSet.Add(MainVar.GetQualityGrSQL(IdFider, dt1, 5291,
                                                        ec, 0, 0,
                                                        1, 0));
                      sqlSet.Add(MainVar.MakeExecSQL("AddToData",
                                             String.Format("{0},'{1}',{2},1,1,{3},8,0,255,1,0",
                                             IdFider,
                                             dt1.ToString(MainVar.cDTime),
                                             ec,
                                             5191)));
                    }

                    if (cv_Tot_V.HasValue)
                    {
                      if (MainVar.UseNewChannels == false)
                      {
                        sqlSet.Add(MainVar.MakeExecSQL("AddToData",
                                             String.Format("{0},'{1}',{2},1,1,1,8,0,255,1,0",
                                             IdFider,
                                             dt1.Date.ToString(MainVar.cDT),
                                             cv_V - cv_Tot_V)));
                      }
                      else
                      {
                        sqlSet.Add(MainVar.MakeExecSQL("AddToData",
                                             String.Format("{0},'{1}',{2},1,1,{3},8,0,255,1,0",
                                             IdFider,
                                             dt1.Date.ToString(MainVar.cDT),
                                             cv_V - cv_Tot_V,
                                             this.etype == MainVar.eTYPE.Steam ? 5203 : 3203)));
                      }
                      this.GetAuOK = true;
                      cv_Tot_V = null;
                    }


                    // Steam energy balance: ec minus the summed te_sd is written for the same
                    // date, in the same way as the volume balance.
                    if (ec.HasValue && te_sd.HasValue)
                    {
                      sqlSet.Add(MainVar.MakeExecSQL("AddToData",
                                             String.Format("{0},'{1}',{2},1,1,{3},8,0,255,1,0",
                                             IdFider,
                                             dt1.Date.ToString(MainVar.cDT),
                                             ec - te_sd, 5191)));
                      this.GetAuOK = true;
                      te_sd = null;
                    }
                  }
                }

                if (channel == 3)
                {
                  // Channel 3 pulses at 0x32 are scaled by impM3, so 250 pulses at 0.01 give 2.5.
                  // The result is stored as 3102 and summed into cv_Sum_M.
                  double val3 = BitConverter.ToInt32(dt, 0x32) * this.impM3;
                  if (dtFirst.Hour >= 1 && dtFirst.Hour <= meterHD)
                  {
                    if (cv_Sum_M.HasValue)
                    {
                      cv_Sum_M = cv_Sum_M + val3;
                    }
                    else
                    {
                      cv_Sum_M = val3;
                    }
                  }
                  sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtFirst, 3102,
                                                     val3, 1, 0,
                                                     1, 0));

                  // The channel 3 pulse total of the day is balanced against cv_Sum_M in the same
                  // way, under 5202 for steam and 3202 otherwise.
                  if (cv_Tot_M.HasValue)
                  {
                    if (totalsRead)
                    {
                      DateTime dt1 = dtFirst.AddMinutes(-this.meterInterval);
                      sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dt1, 3202,
                                                        cv_Tot_M, 0, 0,
                                                        1, 0));
                      if (cv_Sum_M.HasValue)
                      {
                        sqlSet.Add(MainVar.MakeExecSQL("AddToData",
                                               String.Format("{0},'{1}',{2},1,1,{3},8,0,255,1,0",
                                               IdFider,
                                               dt1.Date.ToString(MainVar.cDT),
                                               cv_Tot_M - cv_Sum_M,
                                               this.etype == MainVar.eTYPE.Steam ? 5202 : 3202)));
                        this.GetAuOK = true;
                        cv_Sum_M = null;
                      }
                    }
                  }
                }

                // The remaining fields use a 4-byte stride by channel: 0x1E, 0x66 and 0x72, plus
                // 0x7E for steam channels 1 and 2. Channel 3 adds one pulse value from 0x36,
                // written as both 3126 and 3123, and a float at 0x12.
                sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtFirst, 3124,
                                                   BitConverter.ToSingle(dt, useModbus2 ? 31 + bOff : 0x1e + 4 * channel), 1, 0,
                                                   1, 0));
                if (channel == 3)
                {
                  sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtFirst, 3126,
                                                     BitConverter.ToInt32(dt, 0x36) * this.impM3, 1, 0,
                                                     1, 0));
                  sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtFirst, 3123,
                                                     BitConverter.ToInt32(dt, 0x36) * this.impM3, 1, 0,
                                                     1, 0));
                }


                sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtFirst, 3106,
                                                   BitConverter.ToSingle(dt, useModbus2 ? 51 + bOff : 0x66 + 4 * channel), 1, 0,
                                                   1, 0));
                sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtFirst, 3101,
                                                   BitConverter.ToSingle(dt, useModbus2 ? 55 + bOff : 0x72 + 4 * channel), 1, 0,
                                                   1, 0));

                if (channel != 3 && this.etype == MainVar.eTYPE.Steam)
                {
                  sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtFirst, 407,
                                                         BitConverter.ToSingle(dt, 0x7e + 4 * channel), 1, 0,
                                                   1, 0));
                }
                if (channel == 3)
                {
                  sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtFirst, 3120,
                                                         BitConverter.ToSingle(dt, 0x12), 1, 0,
                                                   1, 0));
                }
                if (useModbus2)
                {
                  sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtFirst, 3105,
                                                     BitConverter.ToInt32(dt, 67 + bOff), 1, 0,
                                                     1, 0));
                }
              }
            }
            else if (arcNum == 1)
            {
              if (this.useManufacturerProtocol)
              {

                if (this.is126_09)
                {
                  float val1 = BitConverter.ToSingle(dt, 0x06 + this.channel * 4);
                  DateTime dtv = dtFirst;
                  if (this.is126_09 && arcExt == 5 && arcNum == 1)
                  {
                    // Monthly 126_09 values are dated on the first day of the following month, so
                    // a record from any day of month M is stored at day 1 of month M+1.
                    System.DateTime dt1 = new System.DateTime(dtFirst.Year, dtFirst.Month, 1);
                    dtv = dt1.AddMonths(1);
                  }
                  else if (this.is126_09 && arcExt == 1 && arcNum == 1)
                  {
                    dtv = dtFirst.Date;
                  }

                  sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtv, 2501,
                                                     val1, 1, 0,
                                                     1, 0));
                }


              }
              else if (this.useModbus2)
              {
                //Си1-April добов
                double val1 = BitConverter.ToInt32(dt, 15 + bOff) / 10.0;
                // EM_MODBUS2 daily totals are 32-bit integers in tenths, so 1234 becomes 123.4.
                // Each total is written as a quality value, once through AddToData with the 8
                // argument, and once with 30 plus slot t.
                sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtFirst, 3203,
                                                   val1, 0, 0,
                                                   1, 0));
                //Си2-April
                double val2 = BitConverter.ToInt32(dt, 35 + bOff) / 10.0;
                sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtFirst, 3202,
                                                   val2, 0, 0,
                                                   1, 0));
                //Масова витрата - 1
                double val3 = BitConverter.ToInt32(dt, 31 + bOff) / 10.0;
                sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtFirst, 3224,
                                                   val3, 0, 0,
                                                   1, 0));
                //Масова витрата - 2
                double val4 = BitConverter.ToInt32(dt, 47 + bOff) / 10.0;
                sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtFirst, 3226,
                                                   val4, 0, 0,
                                                   1, 0));
                //T_Bad
                sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtFirst, 3206,
                                                   BitConverter.ToSingle(dt, 51 + bOff), 0, 0,
                                                   1, 0));
                //T_Measure
                sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtFirst, 3201,
                                                   BitConverter.ToSingle(dt, 55 + bOff), 0, 0,
                                                   1, 0));

                // в базу их
                sqlSet.Add(MainVar.MakeExecSQL("AddToData",
                                   String.Format("{0},'{1}',{2},1,1,3203,8,0,255,1,0",
                                   this.idFider,
                                   dtFirst.ToString(MainVar.cDTime),
                                   val1)));
                sqlSet.Add(MainVar.MakeExecSQL("AddToData",
                                   String.Format("{0},'{1}',{2},1,1,3202,8,0,255,1,0",
                                   this.idFider,
                                   dtFirst.ToString(MainVar.cDTime),
                                   val2)));
                sqlSet.Add(MainVar.MakeExecSQL("AddToData",
                                   String.Format("{0},'{1}',{2},1,1,3224,8,0,255,1,0",
                                   this.idFider,
                                   dtFirst.ToString(MainVar.cDTime),
                                   val3)));
                sqlSet.Add(MainVar.MakeExecSQL("AddToData",
                                   String.Format("{0},'{1}',{2},1,1,3226,8,0,255,1,0",
                                   this.idFider,
                                   dtFirst.ToString(MainVar.cDTime),
                                   val4)));

                // и в hour

                int t = (dtFirst.Hour * 60 + dtFirst.Minute) / this.meterInterval + 1;
                // t is the 1-based slot of the record time; 00:00 gives 1, and 06:00 with 60
                // minutes gives 7.
                sqlSet.Add(MainVar.MakeExecSQL("AddToData",
                                   String.Format("{0},'{1}',{2},1,1,3203,30,0,255,1,{3}",
                                   this.idFider,
                                   dtFirst.ToString(MainVar.cDTime),
                                   val1,
                                   t)));
                sqlSet.Add(MainVar.MakeExecSQL("AddToData",
                                   String.Format("{0},'{1}',{2},1,1,3202,30,0,255,1,{3}",
                                   this.idFider,
                                   dtFirst.ToString(MainVar.cDTime),
                                   val2,
                                   t)));
                sqlSet.Add(MainVar.MakeExecSQL("AddToData",
                                   String.Format("{0},'{1}',{2},1,1,3224,30,0,255,1,{3}",
                                   this.idFider,
                                   dtFirst.ToString(MainVar.cDTime),
                                   val3,
                                   t)));
                sqlSet.Add(MainVar.MakeExecSQL("AddToData",
                                   String.Format("{0},'{1}',{2},1,1,3226,30,0,255,1,{3}",
                                   this.idFider,
                                   dtFirst.ToString(MainVar.cDTime),
                                   val4,
                                   t)));
              }
            }

            // Cleared after every data record, so totals are written only by the record that
            // directly follows them.
            totalsRead = false;

            // запись часовых дан
            if (sqlSet.Count > 0)
            {
              // Hourly batches are written at each 23:00 record, one day per batch. The 126_09
              // daily archive flushes whenever more than one statement is pending.
              if (dtFirst.Hour == 23 || (this.is126_09 && (arcNum == 1) && sqlSet.Count > 1))
              {
                this.queryResult = sqlSet.ToArray();
                this.ExecSqls();
                sqlSet.Clear();
                this.GetGrOK = true;
              }
            }
          }
        }
        // Whatever remains, such as a partial last day, is written after the loop.
        if (sqlSet.Count > 0)
        {
          this.queryResult = sqlSet.ToArray();
          this.ExecSqls();
          this.GetGrOK = true;
        }
      }
      catch (Exception ex)
      {
        string msg = this.Capt + ": " + ARM.Properties.CommonResource.logReadDataError;
        throw WWErrors.CatchException(ex, true, true, msg);
      }
    }
    /// <summary>
    /// Only the command protocol and EM_MODBUS2 read a daily archive. Plain Modbus returns here,
    /// because its day totals come from the 0xAA records inside loadProfile(0).
    /// </summary>
    public override void LoadArchiveData()
    {
      if (this.useManufacturerProtocol == false)
      {
        if (this.useModbus2 == false)
        {
          return;
        }
      }
      this.loadProfile(1);
    }

    public override void LoadProfileData()
    {
      this.loadProfile(0);
    }
    /// <summary>
    /// Does nothing for this meter.
    /// </summary>
    public override void LoadEnergyParam()
    {
    }
    /// <summary>
    /// Maps any value below -1e10 to 0 and returns all other values unchanged.
    /// </summary>
    private float checFloarError(float val)
    {
      if (val < -1e10)
      {
        return 0;
      }
      return val;
    }

    /// <summary>
    /// Writes a snapshot of current values, all stamped with the same local time. EM_MODBUS2
    /// returns at once, and the command protocol decodes curData. Plain Modbus reads a
    /// channel-dependent block of 32-bit fields and adds fractional parts taken from a second
    /// block.
    /// </summary>
    public override void LoadCurrent()
    {
      if (useModbus2)
        return;
      WWErrors.ToConsole(ARM.Properties.CommonResource.logReadCurrentData, this);
      try
      {
        System.DateTime dtScaner = System.DateTime.Now;
        byte[] buf;
        if (useModbus2)
        {

          buf = mb.sendRequest2(mb.Slave2, (UInt16)(channel == 1 ? 500 : 546), 23 * 2, 3, 23 * 4 + 5);
          return;
        }
        else if (this.useManufacturerProtocol)
        {
          if (this.curData == null)
          {
            int len;
            this.curData = this.GetData('C', null, this.is126_09 ? 256 : 0, out len);
          }
          List<string> sqlSet = new List<string>();
          if (this.is126_09)
          {
            // 126_09 fields use a 4-byte stride per channel, starting from 0x10 (flow), 0x70
            // (integer volume), 0x90 (its fraction) and 0xD0 (operating seconds).
            float flow = BitConverter.ToSingle(this.curData, 0x10 + this.channel * 4);
            if (flow > minVal)
            {
              sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtScaner, 2001,
                                                 Math.Round((double)flow, 5), 0, 0,
                                                 1, 0));
            }
            int volInt = BitConverter.ToInt32(this.curData, 0x70 + this.channel * 4);
            float volFrac = BitConverter.ToSingle(this.curData, 0x90 + this.channel * 4);
            // The volume is the integer part plus the fraction, so 1234 + 0.567 gives 1234.567. It
            // is written only when the fraction exceeds minVal.
            if (volFrac > minVal)
            {
              sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtScaner, 2035,
                                                 Math.Round((double)(volInt + volFrac), 5), 0, 0,
                                                 1, 0));
            }
            // Operating seconds are stored as hours, so 7200 gives 2.00.
            int workSec = BitConverter.ToInt32(this.curData, 0xD0 + this.channel * 4);
            sqlSet.Add(MainVar.GetQualityGrSQL(this.idFider, dtScaner, 2005,
                                               Math.Round(workSec / 3600.0, 2), 0, 0,
                                               1, 0));
          }
          if (sqlSet.Count > 0)
          {
            this.queryResult = sqlSet.ToArray();
            this.ExecSqls();
          }
          return;
        }
        else
        {
          // n is the number of 32-bit fields read: 16 for steam, 11 otherwise, and 13 for any
          // channel other than 1 or 2. p1 is the channel's field block and p2 its fraction block.
          UInt16 n = (UInt16)(this.etype == MainVar.eTYPE.Steam ? 16 : 11);
          UInt16 p1 = 8;
          UInt16 p2 = 908;
          switch (this.channel)
          {
            case 1:
              p1 = (UInt16)(this.etype == MainVar.eTYPE.Steam ? 0 : 8);
              p2 = (UInt16)(this.etype == MainVar.eTYPE.Steam ? 904 : 908);
              break;
            case 2:
              p1 = (UInt16)(this.etype == MainVar.eTYPE.Steam ? 30 : 38);
              p2 = (UInt16)(this.etype == MainVar.eTYPE.Steam ? 934 : 938);
              break;
            default:
              p1 = 60;
              p2 = 964;
              n = 13;
              break;
          }
          int q = 0;
          // n fields need n * 2 registers and a reply of n * 4 + 5 bytes (3 header bytes, the data
          // and 2 trailing bytes). For 11 fields that is 22 registers and 49 bytes. A reply of any
          // other length writes nothing.
          buf = this.mb.sendRequest(this.slaveId, p1, (ushort)(n * 2), 3, n * 4 + 5);
          int p = 3;
          int pp = 3;
          if ((buf != null) && (buf.Length == (n * 4 + 5)))
          {
            // The second block holds 6 registers, read from byte 3 onward (pp) as 4-byte fractions
            // that are added to integer totals from the first block.
            byte[] dt2 = mb.sendRequest(this.slaveId, p2, 6, 3, 17);
            // queryResult has room for n + 2 statements; which entries are filled depends on the
            // channel and the medium.
            queryResult = new string[n + 2];

            double cur;
            // Steam channels 1 and 2 start with a float (5010) and two totals built as integer
            // plus fraction (5011 and 5012), then skip one field. pp then moves past both
            // fractions used.
            if (this.etype == MainVar.eTYPE.Steam)
            {
              if (this.channel == 1 || this.channel == 2)
              {
                float val = modbus.GetValueFloat32Ext(buf, p);
                queryResult[q++] = MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + "," + "'" + dtScaner.ToString(MainVar.cDTime) + "'," + 5010.ToString() + "," + val.ToString());
                p += 4;
                cur = (double)modbus.GetValueInt32Ext(buf, p) + (double)modbus.GetValueFloat32Ext(dt2, pp);
                queryResult[q++] = MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + "," + "'" + dtScaner.ToString(MainVar.cDTime) + "'," + 5011.ToString() + "," + cur.ToString());
                p += 4;
                cur = (double)modbus.GetValueInt32Ext(buf, p) + (double)modbus.GetValueFloat32Ext(dt2, pp + 4);
                queryResult[q++] = MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + "," + "'" + dtScaner.ToString(MainVar.cDTime) + "'," + 5012.ToString() + "," + cur.ToString());
                p += 4;

                p += 4;

                pp += 8;
              }
            }
            // Channel 3 starts with two floats, stored under 3007 and 3008 plus dx.
            if (this.channel == 3)
            {
              float val = modbus.GetValueFloat32Ext(buf, p);
              queryResult[q++] = MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + "," + "'" + dtScaner.ToString(MainVar.cDTime) + "'," + (3007 + dx).ToString() + "," + val.ToString());
              p += 4;
              val = modbus.GetValueFloat32Ext(buf, p);
              queryResult[q++] = MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + "," + "'" + dtScaner.ToString(MainVar.cDTime) + "'," + (3008 + dx).ToString() + "," + val.ToString());
              p += 4;
            }
            // The main total is integer plus fraction, so 5120 + 0.75 gives 5120.75. It is stored
            // as 3000 + dx and as 3203 data, and the two fields after it are skipped.
            cur = (double)modbus.GetValueInt32Ext(buf, p) + (double)modbus.GetValueFloat32Ext(dt2, pp);
            queryResult[q++] = MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + "," + "'" + dtScaner.ToString(MainVar.cDTime) + "'," + (3000 + dx).ToString() + "," + cur.ToString());
            queryResult[q++] = MainVar.MakeExecSQL("AddToData", IdFider.ToString() + "," + "'" + dtScaner.ToString(MainVar.cDTime) + "'," + cur.ToString() + ",1,1," + 3203.ToString() + ",8,0,255,1,0");
            p += 4;
            p += 4;

            // Channel 3 skips one more field and stores a pulse count times impM3 under 3001 + dx
            // and 3202 + dx. It then skips three fields.
            if (this.channel == 3)
            {
              p += 4;
              cur = modbus.GetValueInt32Ext(buf, p) * impM3;
              queryResult[q++] = MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + "," + "'" + dtScaner.ToString(MainVar.cDTime) + "'," + (3001 + dx).ToString() + "," + cur.ToString());
              queryResult[q++] = MainVar.MakeExecSQL("AddToData", IdFider.ToString() + "," + "'" + dtScaner.ToString(MainVar.cDTime) + "'," + cur.ToString() + ",1,1," + (3202 + dx).ToString() + ",8,0,255,1,0");
              p += 4;
              p += 4;
              p += 4;
            }

            p += 4;

            // The float written under 3009 + dx is multiplied by 1000 before storing.
            queryResult[q++] = MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + "," + "'" + dtScaner.ToString(MainVar.cDTime) + "'," + (3009 + dx).ToString() + "," + (modbus.GetValueFloat32Ext(buf, p) * 1000d).ToString());
            p += 4;
            queryResult[q++] = MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + "," + "'" + dtScaner.ToString(MainVar.cDTime) + "'," + (3010 + dx).ToString() + "," + (modbus.GetValueFloat32Ext(buf, p)).ToString());
            p += 4;

            // Channels 1 and 2 store a steam-only float as 402, skip two fields and store 3022 +
            // dx. Channel 3 stores the next two floats as 3022 + dx and 3021 + dx.
            if (this.channel != 3)
            {
              if (this.etype == MainVar.eTYPE.Steam)
              {
                queryResult[q++] = MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + "," + "'" + dtScaner.ToString(MainVar.cDTime) + "'," + 402.ToString() + "," + (modbus.GetValueFloat32Ext(buf, p)).ToString());
              }
              p += 8;
              queryResult[q++] = MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + "," + "'" + dtScaner.ToString(MainVar.cDTime) + "'," + (3022 + dx).ToString() + "," + (modbus.GetValueFloat32Ext(buf, p)).ToString());
            }
            else
            {
              queryResult[q++] = MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + "," + "'" + dtScaner.ToString(MainVar.cDTime) + "'," + (3022 + dx).ToString() + "," + (modbus.GetValueFloat32Ext(buf, p)).ToString());
              p += 4;
              queryResult[q++] = MainVar.MakeExecSQL("AddToQuality", IdFider.ToString() + "," + "'" + dtScaner.ToString(MainVar.cDTime) + "'," + (3021 + dx).ToString() + "," + (modbus.GetValueFloat32Ext(buf, p)).ToString());
            }
            this.ExecSqls();
          }
        }
      }
      catch (Exception ex)
      {
        string msg = this.Capt + ": " + ARM.Properties.CommonResource.logErrorReadCurrData;
        throw WWErrors.CatchException(ex, true, true, msg);
      }
    }

    /// <summary>
    /// Reads the event journal (archive 3) back to the last stored journal time and writes it.
    /// Records come in pages: 0x41 fetches the first page and 0x43 the following ones. Paging
    /// continues until a record falls outside the time window or a page is null.
    /// </summary>
    public override void LoadLogEventData()
    {
      if (this.useManufacturerProtocol)
      {
        return;
      }

      System.DateTime dt = MeterDevice.GetLastDataJurnal(this.IdDevice, this.PortID);
      WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadLogEventDataFromDevice + " " + dt.ToString(MainVar.cDTime), this);
      System.DateTime dtlast = DateTime.Today.AddDays(1);
      bool readUp = false;
      byte[] buf = this.mb.ReadExraData(this.slaveId, (byte)0x41, 3, System.DateTime.MinValue, false, this.useModbus2 ? 187 : 0);
      if (buf == null)
      {
        return;
      }
      System.Collections.ArrayList buffer = new ArrayList();
      int c = (this.useModbus2 ? 1 : 0);
      // gr is the record stride within a reply: 12 bytes for EM_MODBUS2 and 15 otherwise.
      int gr = (this.useModbus2 ? 12 : 15);
      try
      {
        evs ev;
        while (readUp == false)
        {
          // Records per page are (length - 6 - c) / gr, so a 66-byte plain reply holds (66 - 6) /
          // 15 = 4 records.
          int r = (buf.Length - 6 - c) / gr;
          int row = 0;
          System.DateTime dtCur = System.DateTime.MinValue;
          for (int i = 0; i < r; i++)
          {

            try
            {
              // Each record's time is second, minute, hour, day, month and year at bytes 4..9 of
              // its row; a record whose bytes form no valid date is skipped.
              dtCur = new System.DateTime(2000 + buf[9 + row + c], buf[8 + row + c], buf[7 + row + c], buf[6 + row + c], buf[5 + row + c], buf[4 + row + c]);
              // Reading stops at the first record older than the last stored journal time, or
              // newer than the previous page's last record (tomorrow on the first page).
              if (dtCur < dt)
              {
                readUp = true;
                break;
              }
              if (dtCur > dtlast)
              {
                readUp = true;
                break;
              }
            }

            catch
            {
              row += gr;
              continue;
            }

            if (this.useModbus2)
            {
              // EM_MODBUS2 events: the byte at offset 14 of the row plus 1000 is the event code.
              // The 32-bit value at offset 10 becomes info when it is positive and not all 0xFF.
              byte subV = buf[10 + row + c + 4];

              ev.dt = dtCur;
              ev.ev = (ulong)(subV + 1000);

              int offset = 10 + row + c;
              if ((buf[offset] == 0xFF) && (buf[offset + 1] == 0xFF) && (buf[offset + 2] == 0xFF) && (buf[offset + 3] == 0xFF))
              {
                ev.info = null;
              }
              else
              {
                int val = BitConverter.ToInt32(buf, offset);
                if (val > 0)
                {
                  ev.info = val.ToString();
                }
                else
                {
                  ev.info = null;
                }
              }

              buffer.Add(ev);
            }
            else
            {
              // Plain records carry a 64-bit status mask at offset 10, which is later turned into
              // on/off codes by comparing consecutive masks.
              UInt64 ev0 = BitConverter.ToUInt64(buf, 10 + row + c);

              ev.dt = dtCur;
              ev.ev = ev0;
              ev.info = null;

              buffer.Add(ev);
            }

            row += gr;
          }
          dtlast = dtCur;
          if (readUp == false)
          {
            buf = this.mb.ReadExraData(this.slaveId, (byte)0x43, 3, dt, false, this.useModbus2 ? 187 : 0);
            if (buf == null)
            {
              break;
            }
          }
        }

        List<string> sqlSet = new List<string>();
        if (useModbus2)
        {

          foreach (evs evsTmp in buffer)
          {
            sqlSet.Add(MainVar.MakeExecSQL("AddToLog2",
                               String.Format("{0},'{1}',{2},{3}",
                               IdFider,
                               evsTmp.dt.ToString(MainVar.cDTime),
                               evsTmp.ev,
                               string.IsNullOrEmpty(evsTmp.info) ? "null" : "'" + evsTmp.info + "'"
                               )));
          }
        }
        else
        {
          // For the plain journal, the first mask is compared with the state rebuilt from stored
          // events. Then each buffered mask, from the last entry to the first, is compared with
          // the one before it, so only bit changes are written.
          BitArray lastState = getLastMask();

          for (int i = buffer.Count - 1; i >= 0; i--)
          {
            ev = (evs)buffer[i];

            foreach (int sob in getEventList(ev.ev, lastState))
            {
              sqlSet.Add(MainVar.MakeExecSQL("AddToLog",
                                 String.Format("{0},'{1}',{2}",
                                 IdFider,
                                 ev.dt.ToString(MainVar.cDTime),
                                 sob)));
            }

            lastState = new BitArray(BitConverter.GetBytes(ev.ev));
          }
        }
        if (sqlSet.Count > 0)
        {
          this.queryResult = sqlSet.ToArray();
          this.ExecSqls();
        }
      }
      catch (Exception ex)
      {
        string msg = this.Capt + ": " + ARM.Properties.CommonResource.cReadEventsError00D0.TrimEnd(new char[] { '0', 'D', ' ' });
        throw WWErrors.CatchException(ex, true, true, msg);
      }
    }

    /// <summary>
    /// Lists the bits of ev that differ from lastState. A bit that is now set gives i + 101 and a
    /// cleared one gives i + 1, so bit 3 turning on yields 104 and turning off yields 4.
    /// </summary>
    private IEnumerable<int> getEventList(UInt64 ev, BitArray lastState)
    {
      BitArray curState = new BitArray(BitConverter.GetBytes(ev));

      List<int> list = new List<int>();

      for (int i = 0; i < 64; i++)
      {
        if (curState.Get(i) != lastState.Get(i))
        {
          if (curState.Get(i)) list.Add(i + 1 + 100);
          else list.Add(i + 1);
        }
      }

      return list;
    }

    /// <summary>
    /// Rebuilds the last known status mask from the journal: the latest time of each event id is
    /// replayed oldest first, an id above 100 sets bit (id - 101) and an id of 1..64 clears bit
    /// (id - 1), so each bit ends as its newest on or off code left it.
    /// </summary>
    private BitArray getLastMask()
    {
      BitArray lastState = new BitArray(64);
      lastState.SetAll(false);

      IDataReader myRead = SQLQuery.Select(String.Format("select max(dt) as dt,idsob from d_jurnal where idfiders={0} group by idsob order by max(dt) ",
        this.IdFider), DBToolKit.sqlConn, true);
      if (myRead != null)
      {
        while (myRead.Read())
        {
          int sob = (int)myRead[1];
          // The on-codes written by getEventList are i + 101, so sob - 101 gives bit i.
          if (sob > 100) lastState.Set(sob - 101, true);
          else if (sob > 0 && sob <= 64) lastState.Set(sob - 1, false);
        }

        myRead.Close();
      }

      return lastState;
    }

    /// <summary>
    /// Sends one command-protocol request and reads the binary reply into a buffer of extLen bytes,
    /// or 1024 when extLen is 0. It returns the whole buffer with len giving the bytes received. It
    /// returns null when nothing arrived, when the check byte fails or when sending throws.
    /// </summary>
    private byte[] GetData(char x, string cmd, int extLen, out int len)
    {
      try
      {
        string sPass = "";
        // A password is appended as ' *' plus the password, unless it is empty or 0000.
        if (string.IsNullOrEmpty(this.password) == false && this.password != "0000")
        {
          sPass = " *" + password;
        }
        // The request text is EM plus the command letter, ' !126_' plus nMeter, an optional
        // argument, the password part and a carriage return, sent as ASCII.
        string dp = string.Format("EM{0} !126_{1}{2}{3}{4}",
          x, this.nMeter, string.IsNullOrEmpty(cmd) ? "" : " " + cmd, sPass, CR);
        byte[] dx0 = Encoding.ASCII.GetBytes(dp);
        // Dump output replaces the password with ***** and shows the carriage return as <CR>.
        if (this.useDump) WWErrors.ToConsole("S-> " + (string.IsNullOrEmpty(sPass) ? dp : dp.Replace(sPass, " *****")).TrimEnd(new char[] { CR }) + "<CR>");
        this.comPort.Write(false, this.WriteTimeout, 0, dx0);
        byte[] dt;
        if (extLen == 0)
        {
          dt = new byte[1024];
        }
        else
        {
          dt = new byte[extLen];
        }
        len = 0;
        byte[] xx = new byte[1];
        try
        {
          // The first byte waits the full ReadTimeout and later bytes half of it. The loop ends
          // when the buffer is full or a read throws, and a throw after at least one byte is
          // treated as the end of the reply.
          this.comPort.Read(this.ReadTimeout, xx, 1);
          dt[len] = xx[0];
          len++;

          while (len < dt.Length)
          {
            this.comPort.Read(this.ReadTimeout / 2, xx, 1);
            dt[len] = xx[0];
            len++;
          }
        }
        catch (Exception ex)
        {
          if (len == 0)
          {
            WWErrors.ToConsole(ex.Message);
          }
        }

        if (this.useDump) WWErrors.ToConsole("R<- " + BitConverter.ToString(dt, 0, len));

        if (len > 0)
        {
          // The last received byte is passed to Ergomera125.isCorrectBCC along with the buffer and
          // len - 1, and only a reply that passes is returned.
          if (Ergomera125.isCorrectBCC(dt, len - 1, dt[len - 1]))
          {
            return dt;
          }
          else
          {
            WWErrors.ToConsole(ARM.Properties.CommonResource.logCrcError);
          }
        }
        return null;
      }
      catch (Exception ex)
      {
        WWErrors.ToConsole(ex.Message);
        len = 0;
        return null;
      }
    }
  }
}
