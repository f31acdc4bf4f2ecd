/*
 * Two meter drivers built on MeterDevice. Micont frames its own requests through a modbus helper
 * and checks each reply's CRC, slave echo and command echo. It then walks a ring-shaped journal of
 * 256-byte hourly records, turning one contour's six averages per record into quality SQL
 * statements that are flushed at records stamped hour 23 and again at the end. ModbusDev fills its
 * channel list from the database in HandShake. LoadQualityParams then reads each configured
 * register, scales it and queues one stored-procedure call per value, so HandShake has to run
 * first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Ports;
using System.Security.Cryptography;
using System.Text;

namespace ARM
{
  /// <summary>
  /// Логика работы устройства по протоколу modbus rtu
  /// </summary>
  public class Micont : MeterDevice
  {
    /// <summary>
    /// Frame builder for this meter; its slave id comes from CallNum when that parses as a byte,
    /// otherwise it is 0x21.
    /// </summary>
    readonly micontbus mb;
    /// <summary>
    /// Contour whose values are read from each journal record: 1..6 pick a fixed group of six
    /// floats, 0 searches the groups for the first usable one.
    /// </summary>
    private byte contur = 3;

    public Micont(System.Data.IDataReader myRead, Connect con) : base(myRead, con)
    {
      // A missing CallNum column is ignored, so nCall keeps whatever the base constructor left in
      // it.
      try
      {
        nCall = myRead["CallNum"].ToString();
      }
      catch
      { }

      byte tb;
      if (byte.TryParse(nCall, out tb))
          mb = new micontbus(this, tb);
      else
          mb = new micontbus(this);

      if (MeterParam.Contains("CHANNEL_NUM") && MeterParam["CHANNEL_NUM"].ToString().Trim() != String.Empty)
      {
          byte res;
        // The else is attached to the range check, so the message appears only for numbers above
        // 6, and a value that is not a number leaves contur at 3 without a message.
        if (byte.TryParse(MeterParam["CHANNEL_NUM"].ToString().Trim(), out res))
          if(res >= 0 && res <= 6)
            contur = res;
        else
            WWErrors.ToConsole("Помилка в номері контура! Буде використаний автопошук' (дозволено 0..6)", this);
      }
    }
    #region API

    /// <summary>
    /// Чтение данных из области памяти
    /// </summary>
    /// <param name="addr"></param>
    /// <param name="byteCnt"></param>
    /// <param name="cmd"></param>
    /// <param name="extdata"></param>
    /// <returns></returns>
    private byte[] ReadData(ushort addr, ushort byteCnt, byte cmd = 0x02, byte[] extdata = null)
    {
      // Sends the frame, then rejects a reply whose CRC fails, whose first byte is not our slave
      // id, or whose second byte is not the command with bit 0x10 set (command 0x03 expects 0x13);
      // a null reply means a timeout.
      byte[] buf = mb.ReadData(cmd,addr, byteCnt, extdata);
      if (buf != null)
      {
        if (!mb.CheckResponse(buf, buf.Length))
            throw new Exception("CRC Error");

        if (buf[0] != mb.slaveId)
            throw new Exception("Answer from another meter");
            
        if ( buf[1] != (0x10 | cmd))
            throw new Exception(String.Format("Error answer {0:X2}", buf[1]));

        return buf;

      }
      throw new Exception("No answer");
    }

    /// <summary>
    /// Возвращает размер области памяти
    /// </summary>
    /// <param name="addr"></param>
    /// <returns></returns>
    int GetSize(ushort addr)
    {
      // A zero byte count with command 1 builds a six-byte request and makes micontbus expect a
      // 10-byte reply; the area size is the 32-bit value at reply bytes 4..7.
      return BitConverter.ToInt32(ReadData(addr, 0,1), 4);
    }
    /// <summary>
    /// Lays out Micont requests (slave, command, little-endian address, optional little-endian
    /// length and extra bytes, CRC) and waits for a reply of a computed length.
    /// </summary>
    protected class micontbus
    {
      readonly modbus mb;
      public byte slaveId = 0x21;  // 33
      private MeterDevice dev;
      public micontbus(MeterDevice _dev, byte _slaveId = 0x21)
      {
        mb = new modbus(_dev);
        slaveId = _slaveId;
        dev = _dev;
      }

      public byte[] ReadData( byte cmd, ushort addr,ushort len, byte[] extdata = null)
      {
        // Length 0 gives slave, cmd, two address bytes and two CRC bytes; otherwise two length
        // bytes and the extra data are added, so a journal read with a four-byte offset is 12
        // bytes.
        byte[] req = (len == 0) ? new byte[6] : new byte[8 + ((extdata != null) ? extdata.Length : 0)];
        req[0] = slaveId;
        req[1] = cmd;
        req[2] = (byte)addr; // low addr
        req[3] = (byte)(addr >> 8);

        if (len > 0)
        {
          req[4] = (byte)len; // low len
          req[5] = (byte)(len >> 8);

          if (extdata != null)
            for (int i = 0; i < extdata.Length; i++)
              req[6 + i] = extdata[i];
        }
        // The CRC fills the last two bytes of the request, after any extra data.
        var crc = new byte[2];
        mb.GetCRC(req, req.Length, ref crc);
        req[req.Length - 2] = crc[0];
        req[req.Length - 1] = crc[1];

        dev.comPort.Write(req, 0, req.Length);
        // A size query (command 1, no length) still returns two data bytes, so the expected reply
        // is 10 bytes.
        if (cmd == 0x01 && len == 0)
            len = 2;
        // Expected reply size is 8 bytes of framing plus the data plus the echoed extra bytes; a
        // 0x100-byte journal read with a 4-byte offset waits for 268 bytes.
        int rlen = 8 + len + ((extdata != null) ? extdata.Length : 0);

        return mb.waitSlaveAnswer(rlen);

      }
      public bool CheckResponse(byte[] buf, int len)
      {
        return mb.CheckResponse(buf, len);
      }
    }
    #endregion

    #region HandleData

    // Чтение Журнала внутренних часов за заданный период
    System.DateTime getJurDate(int offset)
    {
      // Reads only the first 4 bytes of the record at the given byte offset; the packed timestamp
      // is decoded from reply index 10.
      var ret = System.DateTime.MinValue;
      var buf3 = ReadData(0x0b01,4, 0x03, BitConverter.GetBytes(offset));
      ret = bufToDate3(buf3, 10);

      if (useDump)
          WWErrors.ToConsole(String.Format("jurDate={0}", ret));
      return ret;
    }
    byte[] readJurData(int offset, out System.DateTime dt)
    {
      //// Журнал внутренних часов типа INTER_CLOCK_JRN
      var buf = ReadData(0x0b01,0x100, 0x03, BitConverter.GetBytes(offset));
      // Same timestamp position as getJurDate, but the whole 256-byte record is returned for value
      // extraction.
      dt = bufToDate3(buf, 10);
      return buf;
    }

    #endregion

    #region Interface
    /// <summary>
    /// Up to repeat attempts to read the 32-byte version string; every error inside an attempt is
    /// swallowed, and the first success stops the loop.
    /// </summary>
    public override void HandShake(int repeat)
    {
      try
      {
        for (int i = 0; i < repeat; i++)
        {
          try
          {
            int len = 32;
            var buf = ReadData( 0x0b02 , (ushort)len, 0x02);
            // Skips the six header bytes and the two CRC bytes, then strips NUL padding and
            // trailing spaces.
            string str = System.Text.Encoding.ASCII.GetString(buf, 6, buf.Length - 8)
                .TrimEnd('\0')
                .TrimEnd()
            ;
            WWErrors.ToConsole("Версія лічильника "+str, this);

            break;
          }
          catch { }
        }
        // Set after the loop whether or not any attempt succeeded.
        handshake = true;
      }
      catch (Exception ex)
      {
        string str = Capt + ": " + ARM.Properties.CommonResource.cErrConnect;
        throw WWErrors.CatchException(ex, true, true, str);
      }
    }


    public override DateTime GetTime()
    {
      try
      {
        var buf = ReadData(0x0c02 , 8, 0x02);
        return bufToDate(buf,6);
      }
      catch
      {
        // Any failure, including a bad reply, is replaced by a generic date-read error, and the
        // original exception is dropped.
        throw (new Exception(ARM.Properties.CommonResource.cReadDateTimeError));
      }
    }

    public override void SetTime(DateTime newTime)
    {
      // Only logs a localized notice; the meter clock is left unchanged.
      WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage,
                                        "Встановлення часу не підтримується",
                                        "Time setting is not supported",
                                        "Установка времени не поддерживается"), this);
    }


    /// <summary>
    /// Загрузка профиля мощности
    /// </summary>
    public override void LoadProfileData()
    {
      try
      {
        // Date of the newest stored record; loading starts from here.
        var minDT = MeterDevice.GetLastDataQualityGrParam(idDevice, PortID);  // Последняя запись в базе
        WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadProfileDataFromDate.TrimEnd() + " " + minDT.ToString(), this);

        List<String> list = new List<string>();

        DateTime maxDT = DateTime.Now;

        DateTime max = DateTime.MinValue;
        // Journal records are 256 bytes and record numbers are byte offsets, so stepping one
        // record adds 0x100.
        int recordLen = 0x100;

        {
          int size = GetSize(0x0b01);
          int RecordNum = 0;
          // Byte offset of the last record; moving past it wraps to offset 0.
          int MaxRecordNum = size - recordLen;

          // A MinValue date means the first record starts with 0xff, which bufToDate3 treats as
          // empty, so there is nothing to load.
          DateTime firstDate = getJurDate(RecordNum);
          if (firstDate == System.DateTime.MinValue)
              return;  // Не вдалось зчитати дату

          if (firstDate < minDT)
          {
            // если неполная запись - найти полную
            // Найти запись час
            RecordNum = ((int)(minDT - firstDate).TotalHours + 1) * recordLen;
            DateTime firstDate2 = getJurDate(RecordNum);
            int steps = 0;
            if (firstDate2 > DateTime.MinValue)
              while (firstDate2 < minDT)
              {
                // Caps the forward scan at one pass over the journal (size/256 steps), so a
                // journal with no date at or after minDT cannot loop forever.
                if (++steps > size / recordLen)
                  break;
                RecordNum += recordLen;
                if (RecordNum > MaxRecordNum)
                  RecordNum = 0;
                firstDate2 = getJurDate(RecordNum);
                if (firstDate2 == DateTime.MinValue)
                  break;
              }
            max = firstDate2;
          }
          else if (firstDate > minDT)
          {
            // Найти запись час 
            RecordNum = MaxRecordNum - (int)(firstDate - minDT).TotalHours * recordLen;
            DateTime firstDate2 = getJurDate(RecordNum);
            if (firstDate2 > DateTime.MinValue)
              while (firstDate2 < minDT)
              {
                RecordNum += recordLen;
                if (RecordNum > MaxRecordNum)
                  RecordNum = 0;
                firstDate2 = getJurDate(RecordNum);
                if (firstDate2 == DateTime.MinValue)
                  break;
              }
            max = firstDate2;

          }


          // Reads forward while the last seen date is within [minDT, now); an empty record makes
          // dt MinValue and ends the loop.
          while (max >= minDT && max < maxDT)
          {
            {
              byte[] buf = readJurData(RecordNum, out System.DateTime dt);
              if (dt >= minDT && dt <= maxDT)
              {
                const int start = 6;
                // Each contour occupies six consecutive floats, and group starts must stay below
                // float index 52.
                const int stride = 6;
                const int end = 52;


                // Текущее состояние (массив 52 байта) Offset = 0x1a = 26 Ico = {15,16,17,18,19,20}
                //Энергетика по Полным группам 1-12 Ico = {21,22,23,24,25,26}
                //                    Тарификаторы Энергии по месяцам (13-16)(Ico = {27,28,29,30,31,32}/
                //Тарификаторы с начала доPg = { 33, 34, 35, 36, 37, 38 }
                //Журнал трево   Joffset = 88 Jend=152
                int Ico = start;

                double l5201, l5206, l5213;
                // Float index i of the record lies at byte 26 + i*4; contour 3 starts at index
                // 15+2*6 = 27, byte 134.
                int m = 26;
                if (contur == 0)
                {
                  // Auto-search checks the first float of each group starting at index 15 and
                  // moves on by six while it is NaN or negative, giving up once the index reaches
                  // 52.
                  Ico = 15;   // 15xx - комбинированный канал 6 контура
                  double cos = BitConverter.ToSingle(buf, m + (Ico * 4));
                  while (Double.IsNaN(cos) || cos < 0)
                  {
                    Ico += stride;
                    if (Ico >= end)
                      break;
                    cos = BitConverter.ToSingle(buf, m + (Ico * 4));
                  }
                }
                else
                    Ico = 15 + (contur - 1) * 6;

                // Reads six consecutive floats, each stored under its own parameter code unless it
                // is NaN; the last three carry a flag set only for records at 00:00.
                if (Ico < end)
                {
                  l5201 = BitConverter.ToSingle(buf, m + Ico * 4);  // AVG_P
                  if (!Double.IsNaN(l5201))
                      list.Add(MainVar.GetQualityGrSQL(idFider, dt, 5201, l5201, 1, 0, 1, 0));

                  Ico++;
                  l5206 = BitConverter.ToSingle(buf, m + Ico * 4);  // AVG_Q
                  if (!Double.IsNaN(l5206))
                      list.Add(MainVar.GetQualityGrSQL(idFider, dt, 5206, l5206, 1, 0, 1, 0));

                  Ico++;
                  l5213 = BitConverter.ToSingle(buf, m + Ico * 4);  // AVG_S
                  if (!Double.IsNaN(l5213))
                      list.Add(MainVar.GetQualityGrSQL(idFider, dt, 5213, l5213, 1, 0, 1, 0));

                  Ico++;
                  // AVG_COSF
                  l5201 = BitConverter.ToSingle(buf, m + Ico * 4);
                  if (!Double.IsNaN(l5201))
                      list.Add(MainVar.GetQualityGrSQL(idFider, dt, 5202, l5201, 1, 1, 0, (byte)((dt.Hour + dt.Minute) == 0 ? 1 : 0)));

                  Ico++;
                  //  HZDEV Отклонение частоты
                  l5201 = BitConverter.ToSingle(buf, m + Ico * 4);
                  if (!Double.IsNaN(l5201))
                      list.Add(MainVar.GetQualityGrSQL(idFider, dt, 5215, l5201, 1, 1, 0, (byte)((dt.Hour + dt.Minute) == 0 ? 1 : 0)));

                  Ico++;
                  //  ACTV_EGY_PS   Потребленная активная энергия прямого следования
                  l5201 = BitConverter.ToSingle(buf, m + Ico * 4) * 4.1868;
                  if (!Double.IsNaN(l5201))
                      list.Add(MainVar.GetQualityGrSQL(idFider, dt, 5191, l5201, 1, 1, 0, (byte)((dt.Hour + dt.Minute) == 0 ? 1 : 0)));
                }

                // Statements are written in daily batches whenever a record stamped hour 23 is
                // processed, which keeps the list short on long catch-ups.
                if (list.Count > 0 && dt.Hour == 23)
                {
                  queryResult = list.ToArray();
                  ExecSqls();
                  list.Clear();

                  GetGrPOK = true;
                  GetAuOK = true;
                }
              }
              // Advances even when the record was outside the range; wrapping past the last record
              // returns to offset 0.
              max = dt;
              RecordNum += recordLen;
              if (RecordNum > MaxRecordNum)
                RecordNum = 0;
            }
          }
        }

        // Writes whatever the last partial day left in the list.
        if (list.Count > 0)
        {
          queryResult = list.ToArray();
          ExecSqls();
          GetGrPOK = true;
          GetAuOK = true;
        }
      }
      catch (System.Exception e)
      {
        string str = Capt + ": " + ARM.Properties.CommonResource.logReadDataError;
        throw WWErrors.CatchException(e, true, true, str);
      }
    }

    public override void LoadArchiveData()
    {
    }

    public override void LoadEnergyParam()
    {
    }

    public override void LoadLogEventData()
    {
    }


    #endregion

    #region Приватні функції

    /// <summary>
    /// Перетворення байтового масива у дату та час
    /// </summary>
    /// <param name="t">Байтовий масив</param>
    /// <returns></returns>
    System.DateTime bufToDate(byte[] t, int start)
    {
      // Layout at start: second, minute, hour, day, month, then a little-endian 16-bit year at +5
      // and +6.
      return new System.DateTime(
        (t[start + 6] << 8) + t[start + 5],
        t[start + 4],
        t[start + 3],
        t[start + 2],
        t[start + 1],
        t[start]);
    }
    System.DateTime bufToDate2(byte[] t, int start)
    {
      // Big-endian year in the first two bytes, followed by month, day, hour, minute and second.
      return new System.DateTime(
        (t[start] << 8) + t[start + 1],
        t[start + 2],
        t[start + 3],
        t[start + 4],
        t[start + 5],
        t[start + 6]);
    }

    System.DateTime bufToDate3(byte[] t, int start)
    {
      // A leading 0xff marks an unused record and yields MinValue, which the journal scans use as
      // a stop signal.
      if (t[start] == 0xff)
          return System.DateTime.MinValue;
      // Swaps the two 16-bit halves before a little-endian read, so the first byte pair becomes
      // the high word.
      var num = BitConverter.ToInt32(new byte[] { t[start+2], t[start+3], t[start], t[start + 1] }, 0);

      // Bits from 20 up are the year, 16-19 the month, 11-15 the day, 6-10 the hour and 0-5 the
      // minute; 13:30 packs into the low bits as 13<<6|30 = 862. Seconds are zero.
      var year = (num >> 20);
      var month = (num >> 16) & 0x0f;
      var day = (num >> 11) & 0x1f;
      var hour = (num >> 6) & 0x1f;
      var minute = num & 0x3f;
      return new System.DateTime(year, month, day, hour, minute, 0);
    }
    #endregion


  }
  #pragma warning disable 0649
  #region Вторая Енергомера запросы

  /// <summary>
  /// Generic Modbus driver whose registers, types and scaling come from node parameters of the
  /// linked meters.
  /// </summary>
  public class ModbusDev : MeterDevice
  {
    readonly modbus mb;

    byte slaveId;
    /// <summary>
    /// One register mapping: target fider and parameter, register number and kind, value type, byte
    /// length and divisor.
    /// </summary>
    private struct Channel
    {
      public int idSlaveFider;
      public int idSlaveMeter;
      public UInt16 idParam;
      public UInt16 idUnit;
      /// <summary>
      /// 1 reads through sendRequestInput; any other value uses sendRequest.
      /// </summary>
      public byte regType;
      public UInt16 regNum;
      public Type dataType;
      /// <summary>
      /// Length in bytes; requests ask for half of it in 16-bit registers.
      /// </summary>
      public UInt16 dataLen;
      /// <summary>
      /// Divisor applied to raw readings; 0 and 1 leave the value unscaled.
      /// </summary>
      public double koef;
    }
    private System.Collections.ArrayList channels;

    /// <summary>
    /// Set by LoadCurrent so that a later LoadQualityParams call in the same object does not read
    /// the registers again.
    /// </summary>
    private bool curReaded = false;

    #region init

    public ModbusDev(System.Data.IDataReader myRead, Connect con)
        : base(myRead, con)
    {
      mb = new modbus(this);
      try
        {
            nCall = myRead["CallNum"].ToString();
        }
      catch
      {
        nCall = String.Empty;
      }

      // Clears the base class flag useTimeRequest.
      useTimeRequest = false;
      if (!Byte.TryParse(nCall, out this.slaveId))
      {
        WWErrors.ToConsole(ARM.Properties.CommonResource.cNoCallWill1 + " (1-255)",this);
        // Without a numeric CallNum the driver uses slave 1.
        this.slaveId = 1;
      }

      // TCP framing is the default for network ports; MODBUS_MODE 0 forces TCP and any other byte
      // forces RTU, while MODBUS_EXT 1 enables extended functions.
      bool tmpuseTCP = this.comPort is NetworkPort;
      bool tmpuseExt = false;
      if (MeterParam.ContainsKey("MODBUS_MODE"))
      {
        Byte tb;
        if (Byte.TryParse(MeterParam["MODBUS_MODE"].ToString(), out tb))
        {
          tmpuseTCP = tb == 0;
        }
      }
      if (MeterParam.ContainsKey("MODBUS_EXT"))
      {
        Byte tb;
        if (Byte.TryParse(MeterParam["MODBUS_EXT"].ToString(), out tb))
        {
          tmpuseExt = tb == 1;
        }
      }
      // Replaces the helper created at the top of the constructor with one that carries the slave
      // id and the chosen modes.
      this.mb = new modbus(this) { Slave = this.slaveId, useModbusTCP = tmpuseTCP, useExtFunc = tmpuseExt };

    }
    #endregion
    #region HandShake

    public override void HandShake(int repeat)
    {
      try
      {
        #region Загрузка регистров
        // Handshake succeeds only if at least one channel row was accepted.
        this.handshake = loadChannels();
        #endregion
      }
      catch (Exception ex)
      {
        string str = Capt + ": " + ARM.Properties.CommonResource.cErrConnect;
        throw WWErrors.CatchException(ex, true, true, str);
      }

    }
    #endregion
    #region Загрузка текущих данных
    public override void LoadCurrent()
    {
      LoadQualityParams();
      // Set after the read, so this first call still runs the full read before the guard applies.
      curReaded = true;
    }

    public override void LoadQualityParams()
    {
      if (curReaded)
        return;

      WWErrors.ToConsole(ARM.Properties.CommonResource.logReadCurrentData, this);
      DateTime cdt = System.DateTime.Now;
      #region Загрузка текущих значений
      List<String> list = new List<string>();

      foreach (Channel c in this.channels)
      {
        try
        {
          object[] data;
          // A float with length 4 requests 2 registers; a string with an odd length loses its last
          // byte.
          if (c.regType == 1)
            data = mb.sendRequestInput(c.regNum, (UInt16)(c.dataLen / 2), new Type[] { c.dataType });
          else
            data = mb.sendRequest(c.regNum, (UInt16)(c.dataLen / 2), new Type[] { c.dataType });

          // Only a reply that decodes to exactly one value is stored; anything else is skipped
          // without a message.
          if (data != null && data.Length == 1)
          {
            object val = data[0];
            // A raw value of 12345 with koef 100 is stored as 123.45, rounded to five decimals.
            if (c.koef != 0 && c.koef != 1)
              val = System.Math.Round((Convert.ToDouble(val) / (double)c.koef), 5);
            // Запись в таблицу
            list.Add(MainVar.MakeExecSQL(
                          "AddToQuality"
                        , string.Format("{0},'{1}',{2},{3}", c.idSlaveFider, cdt.ToString(MainVar.cDTime), c.idParam, val)
                        ));
          }
        }
        catch (Exception e)
        {
          // A failure on one channel is logged and the remaining channels are still read.
          WWErrors.ToConsole("{0} fider={1} regNum={2} : {3}", ARM.Properties.CommonResource.cReadError, c.idSlaveFider, c.regNum, e.Message);
        }


      }
      if (list.Count > 0)
      {
        queryResult = list.ToArray();
        ExecSqls();
        OnlyCurrent = true;
        // The quality-group flag follows the base class settings readGr and readGrP, and it is set
        // only when at least one value was queued.
        GetGrPOK = (readGr || readGrP);
      }

      #endregion
    }

    #endregion

    #region Загрузка данных

    public override void LoadArchiveData()
    {
      /// не поддерживается
    }

    public override void LoadProfileData()
    {
      /// не поддерживается
    }

    public override void LoadEnergyParam()
    {
      /// не поддерживается
    }

    public override void LoadLogEventData()
    {
      /// не поддерживается
    }

    #endregion

    #region Установка даты-времени
    public override DateTime GetTime()
    {
      // This driver does not read the meter clock.
      throw (new NotImplementedException());
    }

    public override void SetTime(DateTime newTime)
    {
      throw (new NotImplementedException());
    }

    #endregion

    #region Функции
    private Boolean loadChannels()
    {
      #region  Чтение конфигурации каналов
      // Joins each slave link of this fider to its current meter and that meter's MB_* node
      // parameters; when sub-devices are given, only those meters are included.
      string cmd = String.Format("select l.*, m.idSchet, m.serial,m.drmeter,f.namefider,p1.paramval as mreg,p2.paramval as mtype,p3.paramval as idunit, p4.paramval as idparam, p5.paramval as mkoef, p6.paramval as dlen, p7.paramval as mrtype \r\nfrom t_FiderLink l\r\njoin t_fiders f on f.idfiders=l.idslave \r\njoin t_schet m on l.idSlave = m.idFiders and m.dt_end is null\r\njoin t_conftree t on objref = m.idschet and typedenom = 'METER'\r\nleft join t_nodeparam p1 on p1.idnode = t.idnode and p1.paramdenom = 'MB_REG'\r\nleft join t_nodeparam p2 on p2.idnode = t.idnode and p2.paramdenom = 'MB_TYPE'\r\nleft join t_nodeparam p3 on p3.idnode = t.idnode and p3.paramdenom = 'MB_UNIT'\r\nleft join t_nodeparam p4 on p4.idnode = t.idnode and p4.paramdenom = 'MB_PARAM'\r\nleft join t_nodeparam p5 on p5.idnode = t.idnode and p5.paramdenom = 'MB_KOEF'\r\nleft join t_nodeparam p6 on p6.idnode = t.idnode and p6.paramdenom = 'MB_DLEN'\r\nleft join t_nodeparam p7 on p7.idnode = t.idnode and p7.paramdenom = 'MB_RTYPE'\r\nwhere l.idMaster={0}{1}",
                                                idFider, (SubDevices != null && SubDevices.Count > 0 ? " and l.idslave in (select idfiders from t_schet where idschet in ("+SubDevicesString+"))" : "")  );
      if (this.useDump)
        WWErrors.ToConsole(ARM.Properties.CommonResource.logReadChannelConfig, this);
      IDataReader idr = null;
      // Opens the shared connection stored in DBToolKit.sqlConn.
      DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
      try
      {
        idr = SQLQuery.Select(cmd, DBToolKit.sqlConn, true);

        // The list is rebuilt on every handshake, replacing channels from an earlier call.
        this.channels = new System.Collections.ArrayList();
        while (idr.Read())
        {
          try
          {
            Channel c;
            c.idSlaveFider = Convert.ToInt32(idr["idSlave"]);
            c.idSlaveMeter = Convert.ToInt32(idr["idSchet"]);

            // Without MB_PARAM the meter's drmeter value is used as the parameter id.
            if (idr["idparam"] is System.DBNull || idr["idparam"].ToString() == "")
            {
              c.idParam = Convert.ToUInt16(idr["drmeter"]);
            }
            else
            {
              c.idParam = Convert.ToUInt16(idr["idparam"]);
            }
            if (!(idr["idunit"] is System.DBNull) && (idr["idunit"].ToString()) != "")
                c.idUnit = Convert.ToUInt16(idr["idunit"]);
            else
                c.idUnit = 0;
            // A row without MB_REG is rejected; the catch below logs it and moves on to the next
            // row.
            if (idr["mreg"] is System.DBNull || idr["mreg"].ToString() == "")
                throw new Exception("regNum is not defined");

            if (idr["mrtype"] is System.DBNull || idr["mrtype"].ToString() == "")
              c.regType = 0;
            else
              c.regType = Convert.ToByte(idr["mrtype"]);
            c.regNum = Convert.ToUInt16(idr["mreg"]);
            c.dataType = toModbusbDataType(idr["mtype"]);
            c.dataLen = typeToModbusLen(c.dataType, idr["dlen"]);
            if (!(idr["mkoef"] is System.DBNull) && idr["mkoef"].ToString() != "")
                c.koef = Convert.ToDouble(idr["mkoef"]);
            else
                c.koef = 1;
            this.channels.Add(c);
          }
          catch (Exception exp)
          {
            WWErrors.ToConsole("Error add channel for signal {0} {1} : {2}", (idr["idSlave"]), (idr["namefider"]), exp.Message);
          }

        }
      }
      finally
      {
        // The reader is closed even when reading fails partway through.
        if (idr != null && !idr.IsClosed)
        {
          idr.Close();
        }
      }
      #endregion

      if (this.channels == null)
      {
        return false;
      }
      else
        return this.channels.Count > 0;


    }

    private Type toModbusbDataType(object t) // ok
    {
      // Missing, empty or unknown type codes fall back to UInt16.
      if (t == null || t is System.DBNull || t.ToString() == "")
          return typeof(UInt16);
      int technicalType;
      // Codes 1..9 map to signed and unsigned 16-, 32- and 64-bit integers, float, double and
      // string.
      if (Int32.TryParse(t.ToString(), out technicalType))
      {
        switch (technicalType)
        {
          case 1: // DB_INT16 INT16
            return typeof(Int16);
          case 2: // DB_UINT16
            return typeof(UInt16);
          case 3: // DB_INT32
            return typeof(Int32);
          case 4: // DB_UINT32
            return typeof(UInt32);
          case 5: // DB_INT64
            return typeof(Int64);
          case 6: // DB_UINT64
            return typeof(UInt64);
          case 7: // DB_FLOAT
            return typeof(float);
          case 8: // DB_DOUBLE
            return typeof(double);
          case 9: // DB_STRING
            return typeof(string);
        }
      }
      return typeof(UInt16);
    }

    private UInt16 typeToModbusLen(Type t, object slen) // ok
    {
      // Numeric types have fixed byte sizes; a string uses MB_DLEN, so a length of 10 bytes
      // becomes 5 registers.
      if (t == typeof(Int16) || t == typeof(UInt16))
          return 2;
      else if (t == typeof(Int32) || t == typeof(UInt32) || t == typeof(float))
          return 4;
      else if (t == typeof(Int64) || t == typeof(UInt64) || t == typeof(double))
          return 8;
      else
      {
        UInt16 strLen;
        if (t == typeof(string) && slen != null && !(slen is System.DBNull) && UInt16.TryParse(slen.ToString(), out strLen))
            return strLen;

      }
      // A string without a usable MB_DLEN gets the 2-byte default.
      return 2;
    }

    #endregion

  }
  #endregion

}
