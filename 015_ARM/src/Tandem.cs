/*
 * Polls a meter over a serial or network port with a framed binary protocol and turns its replies
 * into SQL calls through the base device's query list. SendCommand builds each request frame and
 * ReadData reads and checks the reply. Both use the same XOR and additive checksums. HandShake
 * must run first: it retries the time read, caches the reply for GetTime and fills MeterSerial if
 * it is still zero. The profile and archive loaders share a cached archive-information reply from
 * readArcInfo, pick a starting record index from the last stored timestamp, and flush batched
 * queries through ExecSqls.
 */
namespace ARM {
  using System;
  using System.Collections.Generic;
  using System.Data;

  public class Tandem : MeterDevice {

    /// <summary>
    /// Raw reply to the time request (0x54), filled by HandShake and reused by GetTime while not
    /// null.
    /// </summary>
    private byte[] timeData;
    private string wrPwd;
    /// <summary>
    /// Cached reply to the archive-information request (0x9A), holding record indexes and first and
    /// last record dates for the hourly and daily archives.
    /// </summary>
    private byte[] arcInfo;

    /// <summary>
    /// Takes the write password from the "syspassw" column and falls back to a fixed default when
    /// it is empty. When the port is a NetworkPort, its reopen count is set to zero.
    /// </summary>
    public Tandem(IDataReader myRead, Connect con) : base(myRead, con) {
      string s = myRead["syspassw"].ToString();
      this.wrPwd = s == "" ? "22222222" : s;
      var np = comPort as NetworkPort;
      if (np != null) {
        np.SetReopenCount(0);
      }
    }

    /// <summary>
    /// Frame layout is 0x01, data length, 0x00, 0x04, command, data bytes, XOR checksum, additive
    /// checksum, so a command with no data is 7 bytes. For 0x54 with no data, the XOR of 01 00 00
    /// 04 54 is 0x51 and the sum is 0x59. Returns true only for a non-empty reply. Any exception,
    /// including a checksum failure from ReadData, is rethrown with the common error prefix.
    /// </summary>
    private bool SendCommand(byte command, byte[] cdata, ref byte[] answer, uint readTm) {
      try {
        byte[] buf = new byte[7 + (cdata == null ? 0 : cdata.Length)];
        buf[0] = 0x01;
        buf[1] = (byte)(cdata == null ? 0 : cdata.Length);
        buf[2] = 0x00;
        buf[3] = 0x04;
        buf[4] = command;
        if (cdata != null && cdata.Length > 0) {
          for (int i = 0; i < cdata.Length; i++) {
            buf[5 + i] = cdata[i];
          }
        }
        buf[buf.Length - 2] = GetXorCRC(buf);
        buf[buf.Length - 1] = GetAddCRC(buf);
        comPort.Write(buf, 0, buf.Length);
        answer = this.ReadData(readTm);
        return answer != null && answer.Length > 0;
      } catch (Exception ex) {
        throw new Exception(Properties.CommonResource.cError + " " + ex.Message);
      }
    }

    /// <summary>
    /// Reads the 2-byte header first, because its second byte is the data length. It then reads 3 +
    /// length + 2 more bytes, so a reply is 7 + length bytes in all, like a request. Read errors
    /// are swallowed here. The checksum check on whatever was collected then decides whether the
    /// call throws.
    /// </summary>
    private byte[] ReadData(uint tim) {
      List<byte> result = new List<byte>();
      try {
        // читаем заголовок
        byte[] h = new byte[2];
        comPort.Read(tim, h, 2, false);
        // читаем длину пакета
        int len = 3 + h[1] + 2;
        result.AddRange(h); // 00 0F    
        // читаем тело пакета
        h = new byte[len];
        comPort.Read(tim, h, len, false);
        result.AddRange(h);
      } catch {
      }
      byte[] buf = result.ToArray();
      if (this.useDump) {
        WWErrors.ToConsole("R<- " + BitConverter.ToString(buf, 0, buf.Length));
      }
      // Both checksums cover every byte except the last two, the same bytes GetXorCRC and
      // GetAddCRC sum when a frame is built.
      if (GetXorCRC(buf) != buf[buf.Length - 2] || GetAddCRC(buf) != buf[buf.Length - 1]) {
        throw new Exception(Properties.CommonResource.cCrcError);
      }
      return buf;
    }

    /// <summary>
    /// Sums every byte except the last two, wrapping modulo 256 through byte arithmetic, so the
    /// last two slots of a frame being built do not count.
    /// </summary>
    private static byte GetAddCRC(byte[] cmd) {
      byte result = 0;
      for (int i = 0; i < cmd.Length - 2; i++) {
        result += cmd[i];
      }
      return result;
    }

    /// <summary>
    /// XOR of every byte except the last two, matching GetAddCRC's range so it works on both
    /// outgoing and incoming frames.
    /// </summary>
    private static byte GetXorCRC(byte[] cmd) {
      byte result = 0;
      for (int i = 0; i < cmd.Length - 2; i++) {
        result = (byte)(result ^ cmd[i]);
      }
      return result;
    }

    /// <summary>
    /// Makes up to repeat attempts. An attempt succeeds when the time read works and, if
    /// MeterSerial is zero, the serial read (0xA9, 16-bit value at offset 6) also works. After a
    /// failed attempt, pending input is cleared with half the read timeout before the next try.
    /// With repeat of zero or less, no attempt runs and the method throws at once.
    /// </summary>
    public override void HandShake(int repeat) {
      int f = 0;
      this.timeData = null;
      while (f < repeat) {
        try {
          // читаем время
          if (!this.SendCommand(0x54, null, ref this.timeData, this.ReadTimeout)) {
            throw new Exception("");
          }
          if (this.MeterSerial == 0) {
            byte[] meterSerial = null;
            if (!this.SendCommand(0xA9, null, ref meterSerial, this.ReadTimeout)) {
              throw new Exception("");
            }
            this.MeterSerial = (UInt16)this.GetInt2(meterSerial, 6);
            WWErrors.ToConsole(Properties.CommonResource.logMeterSerial.Trim() + " " + this.MeterSerial.ToString(), this);
          }
        } catch {
          f++;
          this.ClearInputDataExt(true, true, this.ReadTimeout/2);
          continue;
        }
        break;
      }
      if (f >= repeat) {
        throw new Exception(Properties.CommonResource.cHandshakeNoAnswer);
      }
      this.handshake = true;
    }

    /// <summary>
    /// Uses the time reply cached by HandShake when there is one, so the value is the meter time as
    /// read at handshake. Otherwise it sends 0x54. The date starts at offset 5, right after the
    /// reply header.
    /// </summary>
    public override DateTime GetTime() {
      try {
        if (this.timeData == null && !this.SendCommand(0x54, null, ref this.timeData, this.ReadTimeout)) {
          throw new Exception("");
        }
        return this.GetDate(this.timeData, 5);
      } catch {
        throw new Exception(Properties.CommonResource.cReadDateTimeError);
      }
    }

    /// <summary>
    /// Sends the target time plus 2 seconds in DateToBytes layout. A reply byte 5 of 0x06 or 0xFF
    /// counts as success. Every failure is only logged to the console, so callers never see an
    /// exception from this method.
    /// </summary>
    public override void SetTime(DateTime newTime) {
      try {
        byte[] answ = null;
        if (!this.SendCommand(0x53, DateToBytes(newTime.AddSeconds(2)), ref answ, this.ReadTimeout)) {
          throw new Exception("");
        }
        if (answ != null && (answ[5] == 0x06 || answ[5] == 0xFF)) {
          WWErrors.ToConsole(Properties.CommonResource.cSyncSuccess, this);
        } else {
          throw new Exception("");
        }
      } catch {
        WWErrors.ToConsole(Properties.CommonResource.cSyncError2, this);
      }
    }

    /// <summary>
    /// Byte order is day, month, year since 2000, hour, minute, second. Bytes that make an invalid
    /// date give DateTime.MinValue instead of an exception.
    /// </summary>
    private DateTime GetDate(byte[] tm, int start) {
      try {
        return (new DateTime(2000 + tm[start + 2], tm[start + 1], tm[start], tm[start + 3], tm[start + 4], tm[start + 5]));
      } catch {
        return DateTime.MinValue;
      }
    }

    private int GetLong(byte[] buf, int start) {
      return BitConverter.ToInt32(buf, start);
    }

    private float GetFloat(byte[] buf, int start) {
      return BitConverter.ToSingle(buf, start);
    }

    /// <summary>
    /// Combines an 8-byte field: a 32-bit integer part at start plus a float at start + 4, both in
    /// machine byte order via BitConverter.
    /// </summary>
    private double GetDouble(byte[] buf, int start) {
      int i = this.GetLong(buf, start);
      float f = this.GetFloat(buf, start + 4);
      return i + f;
    }

    /// <summary>
    /// Cuts the index to 16 bits and gives its 2 bytes, used as the record-index argument of
    /// archive requests.
    /// </summary>
    private byte[] Int2Bytes(int idx) {
      return BitConverter.GetBytes((UInt16)idx);
    }

    /// <summary>
    /// Unlike GetDate, the order here is year since 2000, month, day, hour, with minutes and
    /// seconds set to zero. Invalid values give DateTime.MinValue.
    /// </summary>
    private DateTime GetDate4(byte[] buf, int start) {
      try {
        return (new DateTime(2000 + buf[start], buf[start + 1], buf[start + 2], buf[start + 3], 0, 0));
      } catch {
        return DateTime.MinValue;
      }
    }

    /// <summary>
    /// Same order as GetDate4 with a fifth byte for minutes.
    /// </summary>
    private DateTime GetDate5(byte[] buf, int start) {
      try {
        return (new DateTime(2000 + buf[start], buf[start + 1], buf[start + 2], buf[start + 3], buf[start + 4], 0));
      } catch {
        return DateTime.MinValue;
      }
    }

    private int GetInt4(byte[] buf, int start) {
      return BitConverter.ToInt32(buf, start);
    }

    private short GetInt2(byte[] buf, int start) {
      return BitConverter.ToInt16(buf, start);
    }

    /// <summary>
    /// Builds the 7-byte SetTime payload in GetDate order (day, month, year − 2000, hour, minute,
    /// second) followed by a constant 1.
    /// </summary>
    private byte[] DateToBytes(DateTime dt) {
      return new byte[] { (byte)dt.Day, (byte)dt.Month, (byte)(dt.Year - 2000), (byte)dt.Hour, (byte)dt.Minute, (byte)dt.Second, 1 };
    }

    /// <summary>
    /// A cached reply of 40 bytes or fewer is dropped and requested again. A longer one is reused
    /// without a new request. Success means the stored reply ends up longer than 40 bytes.
    /// </summary>
    private bool readArcInfo() {
      if (this.arcInfo != null && this.arcInfo.Length <= 40) {
        this.arcInfo = null;
      }
      if (this.arcInfo != null && this.arcInfo.Length > 40) {
        return true;
      }
      if (!this.SendCommand(0x9A, null, ref this.arcInfo, this.ReadTimeout)) {
        return false;
      }
      return this.arcInfo != null && this.arcInfo.Length > 40;
    }

    /// <summary>
    /// Reads hourly records from the last stored timestamp (quality parameter 4) up to the newest
    /// archive index and writes energy, power, power factor, frequency and related values per
    /// record. Queries are batched and flushed at each midnight record and at the end. GetGrPOK is
    /// set once anything is flushed.
    /// </summary>
    public override void LoadProfileData() {
      if (OnlyCurrent) {
        return;
      }
      try {
        DateTime startDt = GetLastDataQualityParam(idDevice, PortID, 4);
        WWErrors.ToConsole(Properties.CommonResource.logReadHourGr + " " + startDt.ToString(MainVar.cDTime));
        if (!this.readArcInfo()) {
          throw new Exception("Read arc info error!");
        }
        int step = GetInt2(arcInfo, 9); // Минимальный шаг в часах
        int idxEnd = GetInt2(arcInfo, 11);
        DateTime dt0 = GetDate4(arcInfo, 25); // Самая первая запись в архиве
        DateTime dt1 = GetDate4(arcInfo, 29); // Самая последняя запись в архиве
        // Estimates the index of the start hour by counting back from the last index. With idxEnd
        // 1000 and the last record 10 hours after startDt, n is 1000 − 10 − 1 = 989. A negative
        // result is clamped to 0.
        int n = idxEnd - (int)(dt1 - startDt).TotalHours - 1;
        if (n < 0) {
          n = 0;
        }
        DateTime dt = startDt;
        List<string> queries = new List<string>();
        double dtd = double.NaN;
        double eplus = double.NaN;
        double elucheff = double.NaN;
        double eluceff = double.NaN;
        while (n < idxEnd) {
          byte[] answ = null;
          byte[] req = Int2Bytes(n);
          if (this.SendCommand(158, req, ref answ, this.ReadTimeout)) {
            // A reply whose bytes 5 and 6 are both 0xFF is taken as a bad index and aborts the
            // whole load.
            if (answ[5] == 255 && answ[6] == 255) {
              throw new Exception("Incorrect index " + n);
            }
            dt = this.GetDate4(answ, 9);
            if (this.useDump) {
              WWErrors.ToConsole("Dt=" + dt.ToString(MainVar.cDTime));
            }
            // Records older than the stored start are skipped. The estimated index may land before
            // it.
            if (dt < startDt) {
              n++;
              continue;
            }
            // At a midnight record, the previous day's batch is written before this record's
            // queries are added.
            if (dt.Hour == 0 && dt.Minute == 0) {
              WWErrors.ToConsole(Properties.CommonResource.logReadHourGr + " " + dt.ToString(MainVar.cDT));
              if(!this.GetGrPOK) this.GetGrPOK = queries.Count > 0;
              if (queries.Count > 0) {
                this.queryResult = queries.ToArray();
                this.ExecSqls();
                queries.Clear();
              }
            }
            int l = GetInt4(answ, 27); // Ai
            if (!double.IsNaN(eplus)) {
              // Hourly increment is this reading minus the previous one, clamped at zero. The
              // first record read has no previous value and gets no 3114 row.
              dtd = l / 10d - eplus;
              if (dtd < 0) {
                dtd = 0;
              }
            }
            eplus = l / 10d;
            queries.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" +
              dt.ToString(MainVar.cDTime) + "',3103," + eplus.ToString()));
            // Tariff number is the hour plus one, since (hour·60 + minute)/60 is the hour. For
            // example, 13:30 gives 14.
            int tar = ((dt.Hour * 60 + dt.Minute) / 60) + 1;
            queries.Add(MainVar.MakeExecSQL("AddToData", this.idFider + ",'" + dt.ToString(MainVar.cDTime) + "'," +
              (l / 10d) + ",1,1,1,30,0,255,100," + tar.ToString()));
            if (dt.Hour == 0 && dt.Minute == 0) {
              queries.Add(MainVar.MakeExecSQL("AddToData", this.idFider + ",'" + dt.ToString(MainVar.cDTime) + "'," +
                (l / 10d) + ",1,1,1,8,0,255,1,0"));
              this.GetAuOK = true;
            }
            l = GetInt2(answ, 19); // Pi
            // Raw 16-bit value times 4, divided by 100 and then 1000. For example, 2500 gives
            // 10000/100/1000 = 0.1.
            double pmax = (uint)(l*4)/100.0/1000.0;
            queries.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" +
              dt.ToString(MainVar.cDTime) + "',3106," + pmax.ToString()));
            l = GetInt2(answ, 21); // Cos f
            queries.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" +
              dt.ToString(MainVar.cDTime) + "',3101," + (l / 100d).ToString()));
            l = GetInt4(answ, 23); // Ri
            if (!double.IsNaN(eplus)) {
              elucheff = l / 10d - eluceff;
              if (elucheff < 0) {
                elucheff = 0;
              }
            }
            eluceff = l / 10d;
            queries.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" +
              dt.ToString(MainVar.cDTime) + "',3102," + eluceff.ToString()));
            if (!double.IsNaN(elucheff)) {
              queries.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" +
                dt.ToString(MainVar.cDTime) + "',3113," + elucheff.ToString()));
            }
            if (!double.IsNaN(dtd)) {
              queries.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" +
                dt.ToString(MainVar.cDTime) + "',3114," + dtd.ToString()));
            }
            float f = GetFloat(answ, 31); // F
            queries.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" +
              dt.ToString(MainVar.cDTime) + "',3120," + f.ToString()));
            l = GetInt4(answ, 47); // Up
            queries.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" +
              dt.ToString(MainVar.cDTime) + "',3124," + (l / 10d).ToString()));
            l = GetInt4(answ, 51); // Color
            queries.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" +
              dt.ToString(MainVar.cDTime) + "',3125," + l.ToString()));
            n++;
          }
        }
        if (!this.GetGrPOK) this.GetGrPOK = queries.Count > 0;
        if (queries.Count > 0) {
          this.queryResult = queries.ToArray();
          this.ExecSqls();
        }
      } catch (Exception ex) {
        string s = this.Capt + Properties.CommonResource.logReadProfileError;
        throw WWErrors.CatchException(ex, true, true, s);
      }
    }

    /// <summary>
    /// Sends 0x81 and reads fields one after another from offset 5, moving start by the field size.
    /// The doubles sit at 5 and 13, the floats at 21, 25 and 29, then 8 bytes are skipped. Doubles
    /// follow at 41, 49 and 57, and floats at 65 and 69. Every row is stamped with the local
    /// current time. When the request returns false, nothing is written.
    /// </summary>
    public override void LoadCurrent() {
      WWErrors.ToConsole(Properties.CommonResource.logReadCurrentData, this);
      try {
        byte[] answ = null;
        int start = 5;
        if (this.SendCommand(0x81, null, ref answ, this.ReadTimeout)) {
          List<string> queries = new List<string>();
          DateTime curDt = DateTime.Now;
          Object v = GetDouble(answ, start);
          start += 8;
          queries.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" +
            curDt.ToString(MainVar.cDTime) + "',3001," + (v != null ? v.ToString() : null)));
          v = GetDouble(answ, start);
          start += 8;
          queries.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" +
            curDt.ToString(MainVar.cDTime) + "',3000," + (v != null ? v.ToString() : null)));
          // The second double is also stored as a data row with the same fixed argument tail that
          // the daily rows use.
          queries.Add(MainVar.MakeExecSQL("AddToData", this.idFider + ",'" +
            curDt.ToString(MainVar.cDTime) + "'," + (v != null ? v.ToString() : null) + ",1,1,1,8,0,255,1,0"));
          v = GetFloat(answ, start);
          start += 4;
          queries.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" +
            curDt.ToString(MainVar.cDTime) + "',3009," + (v != null ? v.ToString() : null)));
          v = GetFloat(answ, start);
          start += 4;
          queries.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" +
            curDt.ToString(MainVar.cDTime) + "',3010," + (v != null ? v.ToString() : null)));
          v = GetFloat(answ, start);
          start += 4;
          queries.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" +
            curDt.ToString(MainVar.cDTime) + "',3013," + (v != null ? v.ToString() : null)));
          start += 4; // Up(4)
          start += 4; // Color(4)
          v = GetDouble(answ, start);
          start += 8;
          queries.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" +
            curDt.ToString(MainVar.cDTime) + "',3003," + (v != null ? v.ToString() : null)));
          v = GetDouble(answ, start);
          start += 8;
          queries.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" +
            curDt.ToString(MainVar.cDTime) + "',3002," + (v != null ? v.ToString() : null)));
          v = GetDouble(answ, start);
          start += 8;
          queries.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" +
            curDt.ToString(MainVar.cDTime) + "',3006," + (v != null ? v.ToString() : null)));
          v = GetFloat(answ, start);
          start += 4;
          queries.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" +
            curDt.ToString(MainVar.cDTime) + "',3016," + (v != null ? v.ToString() : null)));
          v = GetFloat(answ, start);
          start += 4;
          queries.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" +
            curDt.ToString(MainVar.cDTime) + "',3014," + (v != null ? v.ToString() : null)));
          this.queryResult = queries.ToArray();
          this.ExecSqls();
        }
      } catch (Exception ex) {
        string s = this.Capt + Properties.CommonResource.logErrorReadCurrData;
        throw WWErrors.CatchException(ex, true, true, s);
      }
    }

    /// <summary>
    /// Reads daily records from the last stored timestamp (quality parameter 5). It returns at once
    /// when that date is today or later. Otherwise it follows the hourly loader's steps with the
    /// daily fields of the archive information and request 159 (0x9F).
    /// </summary>
    public override void LoadArchiveData() {
      if (OnlyCurrent) {
        return;
      }
      try {
        DateTime startDt = GetLastDataQualityParam(idDevice, PortID, 5);
        if (startDt.Date >= DateTime.Today) {
          WWErrors.ToConsole(Properties.CommonResource.cDailyReadNotNeed, startDt.ToString(MainVar.cDTime));
          return;
        }
        WWErrors.ToConsole(Properties.CommonResource.cReadDailyProfileFor + " " + startDt.ToString(MainVar.cDT) + " " + Properties.CommonResource.cDateInDB
          + " " + startDt.ToString(MainVar.cDTime));
        if (!this.readArcInfo()) {
          throw new Exception("Read arc info error!");
        }
        int step = GetInt2(arcInfo, 13);
        int idxEnd = GetInt2(arcInfo, 15); // Последняя запись в посуточном графики
        DateTime dt0 = GetDate4(arcInfo, 33); // Самая первая запись в архиве
        DateTime dt1 = GetDate4(arcInfo, 37); // Самая последняя запись в архиве
        // Counts back whole days instead of hours. With idxEnd 50 and the last record 3 days after
        // startDt, n is 50 − 3 − 1 = 46.
        int n = idxEnd - (int)(dt1 - startDt).TotalDays - 1;
        if (n < 0) {
          n = 0;
        }
        DateTime dt = startDt;
        List<string> queries = new List<string>();
        double dtd = double.NaN;
        double eplus = double.NaN;
        double elucheff = double.NaN;
        double eluceff = double.NaN;
        while (n < idxEnd) {
          byte[] answ = null;
          byte[] req = Int2Bytes(n);
          if (this.SendCommand(159, req, ref answ, this.ReadTimeout)) {
            if (answ[5] == 255 && answ[6] == 255) {
              throw new Exception("Incorrect index " + n);
            }
            dt = GetDate4(answ, 9);
            if (dt < startDt) {
              n++;
              continue;
            }
            WWErrors.ToConsole("Чтение посуточного графика за {0}", dt.ToString(MainVar.cDT));
            // Any pending batch is flushed before each daily record is added, so each day's
            // queries are written when the next day is reached or at the end.
            if (queries.Count > 0) {
              this.queryResult = queries.ToArray();
              this.ExecSqls();
              queries.Clear();
            }
            int l = GetInt4(answ, 27); // Ai
            // Only records stamped exactly at midnight also get a data row, with the value of the
            // energy reading.
            if (dt.Hour == 0 && dt.Minute == 0) {
              queries.Add(MainVar.MakeExecSQL("AddToData", this.idFider + ",'" +
                dt.ToString(MainVar.cDTime) + "'," +
                (l / 10d) + ",1,1,1,8,0,255,1,0"));
            }
            if (!double.IsNaN(eplus)) {
              dtd = l / 10d - eplus;
              if (dtd < 0) {
                dtd = 0;
              }
            }
            eplus = l / 10d;
            queries.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" +
              dt.ToString(MainVar.cDTime) + "',3203," + eplus.ToString()));
            l = GetInt2(answ, 19); // Pi
            double pmax = (uint)(l * 4) / 100.0 / 1000.0;
            queries.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" +
              dt.ToString(MainVar.cDTime) + "',3206," + pmax.ToString()));
            l = GetInt2(answ, 21); // Cos f
            queries.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" +
              dt.ToString(MainVar.cDTime) + "',3201," + (l / 100d).ToString()));
            l = GetInt4(answ, 23); // Ri
            if (!double.IsNaN(eluceff)) {
              elucheff = l / 10d - eluceff;
              if (elucheff < 0) {
                elucheff = 0;
              }
            }
            eluceff = l / 10d;
            queries.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" +
              dt.ToString(MainVar.cDTime) + "',3202," + eluceff.ToString()));
            if (!double.IsNaN(elucheff)) {
              queries.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" +
                dt.ToString(MainVar.cDTime) + "',3213," + elucheff.ToString()));
            }
            if (!double.IsNaN(dtd)) {
              queries.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" +
                dt.ToString(MainVar.cDTime) + "',3214," + dtd.ToString()));
            }
            float f = GetFloat(answ, 31); // F
            queries.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" +
              dt.ToString(MainVar.cDTime) + "',3220," + f.ToString()));
            l = GetInt4(answ, 47); // Up
            queries.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" +
              dt.ToString(MainVar.cDTime) + "',3224," + (l / 10d).ToString()));
            // Unlike the hourly loader, the daily value at offset 51 is doubled before it is
            // stored.
            l = GetInt4(answ, 51) * 2; // Color
            queries.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" +
              dt.ToString(MainVar.cDTime) + "',3225," + l.ToString()));
            n++;
          }
        }
        if (queries.Count > 0) {
          this.queryResult = queries.ToArray();
          this.ExecSqls();
        }
      } catch (Exception ex) {
        string s = this.Capt + Properties.CommonResource.logReadProfileError;
        throw WWErrors.CatchException(ex, true, true, s);
      }
    }

    public override void LoadEnergyParam() {
		}

    public override void LoadQualityParams() {
    }

    public override void LoadLogEventData() {
		}
	}
}
