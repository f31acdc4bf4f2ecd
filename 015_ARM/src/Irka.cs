/*
 * Reads one meter over comPort with a framed request and reply exchange and saves the readings to
 * the database. Rows are AddToData calls built into queryResult and run by ExecSqls. ReadData
 * builds each request and strips the reply; GetValue and the BufToDateTime helpers decode fields
 * at fixed offsets. LoadArchiveData, LoadEnergyParam and LoadProfileData read current totals, a
 * quality value and the hourly or minute profile. Profile reads resume from the last stored dates,
 * so each run asks only for records newer than those already saved.
 */
using System;
using System.Text;
using System.Data;
using System.Windows.Forms;

namespace ARM
{
	/// <summary>
	/// The resource type passed in picks the branches. Pressure meters skip current totals and
	/// store float hourly values; Water meters store unsigned hourly totals.
	/// </summary>
	public class Irka : MeterDevice
	{
		private readonly MainVar.eTYPE resType;
		/// <summary>
		/// Channel number written into AddToData rows; it is 1 unless the constructor changes it.
		/// </summary>
		private readonly int Dr = 1;

		public Irka(IDataReader myRead, Connect con, MainVar.eTYPE type)
			: base(myRead, con)
		{
			resType = type;
			// Only a Water meter with MainVar.UseNewChannels set moves to channel 2501.
			if (MainVar.UseNewChannels && resType == MainVar.eTYPE.Water)
			{
				Dr = 2501;
			}
		}

		/// <summary>
		/// Adds len bytes starting at start with byte wraparound, which gives the sum modulo 256.
		/// Example: 0x25, 0x01, 0x45, 0x00 sum to 0x6B.
		/// </summary>
		private static byte GetCrc8(byte[] buf, int start, int len)
		{
			byte result = 0;
			for (int j = 0; j < len; j++)
			{
				result += buf[j + start];
			}
			return result;
		}

		/// <summary>
		/// Reads six bytes as day, month, year from 2000, hour, minute and second. A zero day or
		/// month gives DateTime.MinValue, which callers treat as an empty record. Other impossible
		/// values, such as month 13, make the constructor throw ArgumentOutOfRangeException.
		/// </summary>
		private DateTime BufToDateTime(byte[] buf, int start)
		{
			int Day = buf[start];
			int Mes = buf[start + 1];
			int Year = buf[start + 2] + 2000;
			int Hour = buf[start + 3];
			int Min = buf[start + 4];
			int Sec = buf[start + 5];
			if (Year == 0 || Mes == 0 || Day == 0) { return DateTime.MinValue; }
			return new DateTime(Year, Mes, Day, Hour, Min, Sec, 0);
		}
		/// <summary>
		/// Four-byte form holding date and hour, used for daily archive records.
		/// </summary>
		private DateTime BufToDateTimeShort(byte[] buf, int start)
		{
			int Day = buf[start];
			int Mes = buf[start + 1];
			int Year = buf[start + 2] + 2000;
			int Hour = buf[start + 3];
			if (Year == 0 || Mes == 0 || Day == 0) { return DateTime.MinValue; }
			return new DateTime(Year, Mes, Day, Hour, 0, 0, 0);
		}

		/// <summary>
		/// Five-byte form with minutes, used for the records of the minute archive.
		/// </summary>
		private DateTime BufToDateTimeMedium(byte[] buf, int start)
		{
			int Day = buf[start];
			int Mes = buf[start + 1];
			int Year = buf[start + 2] + 2000;
			int Hour = buf[start + 3];
			int Min = buf[start + 4];
			if (Year == 0 || Mes == 0 || Day == 0) { return DateTime.MinValue; }
			return new DateTime(Year, Mes, Day, Hour, Min, 0, 0);
		}

		/// <summary>
		/// Inverse of BufToDateTime. The year byte fits only years 2000 to 2255; any other year
		/// wraps in the byte cast.
		/// </summary>
		private byte[] DateTimeToBuf(DateTime dt)
		{
			return new byte[] { (byte)dt.Day, (byte)dt.Month, (byte)(dt.Year - 2000), (byte)dt.Hour, (byte)dt.Minute, (byte)dt.Second };
		}

		/// <summary>
		/// Sends one frame and, when read is true, returns the reply payload. A frame is a start
		/// byte, the address from nCall, cmd, the payload length, the payload, and then the byte
		/// sum of everything before it. The reply is a 4-byte header whose last byte gives the
		/// payload length, then that many bytes plus one trailing byte that is dropped. Null is
		/// returned for write-only frames, empty payloads and any exception.
		/// </summary>
		private byte[] ReadData(byte cmd, byte[] param, bool useDump, bool read)
		{
			byte[] buf_write;
			byte[] buf_read, buf_read1, buf_read2;
			try
			{
				int pl = 0;
				if (param != null) { pl = param.Length; }
				buf_write = new byte[5 + pl];
				// The start byte depends on read: 0x25 when a reply is expected, 0x2b otherwise.
				if (read) { buf_write[0] = 0x25; } else { buf_write[0] = 0x2b; }
				// byte.Parse throws for a non-numeric address or one outside 0 to 255, and the
				// catch below turns that into null.
				buf_write[1] = byte.Parse(nCall);
				buf_write[2] = cmd;
				buf_write[3] = (byte)pl;
				for (int i = 1; i <= pl; i++) { buf_write[3 + i] = param[i - 1]; }
				buf_write[pl + 4] = GetCrc8(buf_write, 0, pl + 4);
				comPort.Write(WriteTimeout, DelayHD, buf_write);

				if (!read) { return null; }
				buf_read = new byte[4];
				comPort.Read(ReadTimeout, buf_read, buf_read.Length, useDump);
				// Header byte 3 sets the payload length, and one extra byte is read after it and
				// discarded below.
				buf_read1 = new byte[buf_read[3] + 1];
				comPort.Read(ReadTimeout, buf_read1, buf_read1.Length, useDump);
				if (buf_read1.Length == 1) { return null; }
				buf_read2 = new byte[buf_read1.Length - 1];
				Array.Copy(buf_read1, 0, buf_read2, 0, buf_read1.Length - 1);
				return buf_read2;
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// Decodes a field by type code in BitConverter's byte order: 0 byte, 1 ushort, 2 uint, 3
		/// short, 4 int, 5 float, 6 double. Code 7 is a float whose first byte is replaced by zero.
		/// The result is boxed, so callers must unbox to the exact type: (uint) for 2, (float) for
		/// 5 and 7. Any other cast throws InvalidCastException.
		/// </summary>
		private static object GetValue(byte type, byte[] data, int start)
		{
			switch (type)
			{
				case 0:
					return data[start];
				case 1:
					return BitConverter.ToUInt16(data, start);
				case 2:
					return BitConverter.ToUInt32(data, start);
				case 3:
					return BitConverter.ToInt16(data, start);
				case 4:
					return BitConverter.ToInt32(data, start);
				case 5:
					return BitConverter.ToSingle(data, start);
				case 6:
					return BitConverter.ToDouble(data, start);
				case 7:
					return BitConverter.ToSingle(new byte[] { 0, data[start + 1], data[start + 2], data[start + 3] }, 0);
				default:
					throw new Exception("Невідомий тип лічильника");
			}
		}

		//---------------------------------

		public override void HandShake(int repeat)
		{
			// The flag is cleared first so that a failed handshake leaves it false. Command 0x41
			// is tried up to three times, stopping at the first non-null reply.
			handshake = false;
			ClearInputData();
			for (int i = 0; i < 3; i++)
			{
				byte[] buf1 = ReadData(0x41, null, true, true);
				if (buf1 != null)
				{
					// The reply is read as code page 1251 text and only logged; any non-null reply
					// counts as success, even a blank one.
					string s = Encoding.GetEncoding(1251).GetString(buf1);
					if (!string.IsNullOrWhiteSpace(s)) { WWErrors.ToConsole("Опис лічильника - " + s); }
					handshake = true;
					return;
				}
			}
		}

		public override DateTime GetTime()
		{
			DateTime DT;
			try
			{
				// Command 0x45 with a reply returns the six-byte clock. A null reply is turned
				// into a plain Exception so it goes through the same CatchException wrapping.
				byte[] buf = ReadData(0x45, null, useDump, true);
				if (buf == null) { throw new Exception(); }
				DT = BufToDateTime(buf, 0);
			}
			catch (Exception ex)
			{
				throw WWErrors.CatchException(ex, true, true, Capt + Properties.CommonResource.cGetTimeError);
			}
			return DT;
		}

		public override void SetTime(DateTime newTime)
		{
			try
			{
				// Sends the new time as a write-only 0x45 frame, then reads the clock back with
				// the same command. The read-back is only logged and is not compared with newTime.
				byte[] buf = DateTimeToBuf(newTime);
				ReadData(0x45, buf, useDump, false);
				buf = ReadData(0x45, null, useDump, true);
				if (buf == null) { throw new Exception(); }
				DateTime DTT = BufToDateTime(buf, 0);
				WWErrors.ToConsole("Новий час встановлено - " + DTT.ToString(MainVar.cDTime));
			}
			catch (Exception ex)
			{
				throw WWErrors.CatchException(ex, true, true, Capt + Properties.CommonResource.cSyncTimeError + ex.Message);
			}
		}

		public override void LoadArchiveData()
		{
			// Pressure meters have no current total and return at once. When meterInterval is 1,
			// the day-start readings are then filled in autoread mode.
			if (resType == MainVar.eTYPE.Pressure) { return; }
			WWErrors.ToConsole("Читання поточних показань", this);
			try
			{
				byte[] buf = ReadData(0x56, null, useDump, true);
				if (buf == null) { throw new Exception(); }
				// Unboxes as uint first because GetValue type 2 boxes a uint; casting straight to
				// float would throw InvalidCastException. The row carries the PC time, not the
				// meter time.
				float Current = (uint)GetValue(2, buf, 0);
				DateTime DT = DateTime.Now;
				queryResult = new string[1];
				queryResult[0] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + DT.ToString(MainVar.cDTime) + "', " + Current.ToString("F5") + ", 1, 1, " + Dr + ", 8, 0, 255, 100, 0");
				ExecSqls();
			}
			catch (Exception ex)
			{
				throw WWErrors.CatchException(ex, true, true, Capt + Properties.CommonResource.cLoadCurrentError);
			}
			if (meterInterval == 1)
			{
				WWErrors.ToConsole("Читання показань на початок доби", this);
				try { GetHourProfile(true); }
				catch (Exception ex)
				{
					throw WWErrors.CatchException(ex, true, true, Capt + ": Помилка читання показань на початок доби");
				}
			}

		}

		public override void LoadEnergyParam()
		{
			WWErrors.ToConsole("Читання параметрів якості", this);
			try
			{
				byte[] buf = ReadData(0x55, null, useDump, true);
				if (buf == null) { throw new Exception(); }
				float Q = (float)GetValue(5, buf, 0);
				DateTime DT = DateTime.Now;
				// Water uses channel 2001 and every other type uses 8001, independent of Dr.
				int dr = resType == MainVar.eTYPE.Water ? 2001 : 8001;
				queryResult = new string[1];
				queryResult[0] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + DT.ToString(MainVar.cDTime) + "', " + Q.ToString("F5") + ", 1, 1, " + dr + ", 7, 0, 255, 1, 0");
				ExecSqls();
			}
			catch (Exception ex)
			{
				throw WWErrors.CatchException(ex, true, true, Capt + ": Помилка читання параметрів якості");
			}
		}

		public override void LoadLogEventData() { }

		public override void LoadProfileData()
		{
			try
			{
				// Only intervals of 60 (hourly archive) and 1 (minute archive) are accepted; any
				// other value is logged and rethrown through the catch below.
				if (meterInterval != 60 && meterInterval != 1)
				{
					WWErrors.ToConsole(string.Format(Properties.CommonResource.cWrongInterval2, "60/1", meterInterval), this);
					throw new Exception("Помилка параметрів лічильника");
				}
				if (meterInterval == 60)
				{
					WWErrors.ToConsole("Читання годинного графіка", this);
					GetHourProfile(false);
				}
				else
				{
					WWErrors.ToConsole("Читання хвилинного графіка", this);
					GetMinuteProfile();
				}
			}
			catch (Exception ex)
			{
				throw WWErrors.CatchException(ex, true, true, Capt + ": Помилка зчитування графіка");
			}
		}

		/// <summary>
		/// Reads daily archive records from the first missing day through today. A normal read
		/// starts at the date of the last stored point, so that day is read again. Autoread starts
		/// the day after the last billing date and reads nothing when that date is today. Requests
		/// count back from the newest record: with total 30 and nDay 4 the indexes are 26, 27, 28
		/// and 29.
		/// </summary>
		private void GetHourProfile(bool isAutoread)
		{
			DateTime lastDate = GetLastPointProfilV2(IdDevice, PortID);
			if (isAutoread)
			{
				lastDate = MeterDevice.GetLastDataBillingV2(IdDevice, PortID);
				if (lastDate == DateTime.Today) { return; }
				WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveData, this);
			}
			WWErrors.ToConsole("Дата останніх даних " + lastDate.ToString(MainVar.cDTime), this);
			if (isAutoread) { lastDate = lastDate.AddDays(1); } else { lastDate = lastDate.Date; }

			//Загрузка заголовка архива
			byte[] buf = ReadData(0x4c, null, true, true);
			if (buf == null) { throw new Exception("Помилка читання заголовку архіву"); }

			// Header byte 8 is the number of daily records held, and the start is pulled forward
			// to fit. Example: total 30 and a start 40 days back becomes today minus 29 days.
			int total = (byte)GetValue(0, buf, 8);
			if ((DateTime.Today - lastDate.Date).TotalDays + 1 > total)
			{
				lastDate = DateTime.Today.AddDays(-total + 1);
			}
			// Today is counted as well, so a start three days back gives nDay 4.
			int nDay = (int)(DateTime.Today - lastDate.Date).TotalDays + 1;
			while (nDay > 0)
			{
				queryResult = new string[25];
				int k = 0;
				// The record index is sent as two bytes, low byte first.
				buf = ReadData(0x4b, new byte[] { (byte)((total - nDay) & 0xff), (byte)((total - nDay) >> 8) }, true, true);
				// A failed read stops the loop; days already written stay stored.
				if (buf == null) { break; }
				DateTime DTGet = BufToDateTimeShort(buf, 0);
				// A record with a zero date is skipped but still uses up one index.
				if (DTGet == DateTime.MinValue) { nDay--; continue; }
				DTGet = DTGet.Date;
				switch (resType)
				{
					case MainVar.eTYPE.Water:
						for (int j = 0; j < 24; j++)
						{
							DTGet = DTGet.Date.AddHours(j);
							// The day ends early at hours not yet reached, allowing TimeDiff
							// seconds plus one minute of margin.
							if (DTGet > DateTime.Now.AddSeconds(-TimeDiff - 60)) { break; }
							float val = (uint)GetValue(2, buf, 4 + j * 4);
							byte qual = buf[100 + j];
							// Hourly rows are written only outside autoread, while the midnight
							// row below is written in both modes. This gives at most 25 rows, the
							// size of queryResult.
							if (!isAutoread) { queryResult[k++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + DTGet.ToString(MainVar.cDTime) + "', " + val.ToString("F5") + ", 1, 1, " + Dr + ", 30, 0, 255, 100, " + (j + 1)); }
							if (j == 0)
							{
								queryResult[k++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + DTGet.ToString(MainVar.cDTime) + "'," + val.ToString("F5") + ", 1, 1, " + Dr + ", 8, 0, 255, 100, 0");
							}
						}
						break;
					case MainVar.eTYPE.Pressure:
						for (int j = 0; j < 24; j++)
						{
							DTGet = DTGet.Date.AddHours(j);
							// A Pressure hour is stored only after the whole hour has passed, and
							// its values are floats.
							if (DTGet.AddHours(1) > DateTime.Now.AddSeconds(-TimeDiff - 60)) { break; }
							float val = (float)GetValue(5, buf, 4 + j * 4);
							if (!isAutoread) { queryResult[k++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + DTGet.ToString(MainVar.cDTime) + "', " + val.ToString("F5") + ", 1, 1, " + Dr + ", 29, 0, 255, 100, " + (j + 1)); }
						}
						break;
				}
				ExecSqls();
				if (k > 0)
				{
					// The else belongs to the inner if: outside autoread, Water sets GetGrPOK and
					// other types set GetGrOK. GetAuOK is set in both modes whenever any row was
					// built.
					if (!isAutoread) if (resType == MainVar.eTYPE.Water) { GetGrPOK = true; } else { GetGrOK = true; }
					GetAuOK = true;
				}
				nDay--;
			}
		}

		/// <summary>
		/// Reads hourly records of 60 per-minute values, from the hour holding the last stored
		/// point up to the current hour. Example: a last point at 09:37 and now 11:15 give a start
		/// of 09:00, CurDateTime 12:00, nHour 3 and indexes total-3, total-2 and total-1.
		/// </summary>
		private void GetMinuteProfile()
		{
			DateTime lastDate = GetLastPointProfilV2(IdDevice, PortID);
			WWErrors.ToConsole("Дата останніх даних " + lastDate.ToString(MainVar.cDTime), this);
			//Если последняя запись с текущего времени то заканчиваем
			DateTime now = lastDate.AddMinutes(1);
			// Returns when the minute after the last point has not yet passed, allowing for
			// TimeDiff seconds.
			if (now > DateTime.Now.AddSeconds(-TimeDiff)) { return; }
			lastDate = lastDate.AddMinutes(-lastDate.Minute);
			DateTime Today = DateTime.Today;
			DateTime CurDateTime = Today.AddHours(DateTime.Now.Hour + 1);
			//Загрузка заголовка архива
			byte[] buf = ReadData(0x48, null, true, true);
			if (buf == null) { throw new Exception("Помилка читання заголовку архіву"); }

			// Header bytes 12 and 13 give the number of hourly records held, and the start is
			// clamped so that nHour stays below that count.
			int total = (ushort)GetValue(1, buf, 12);
			if ((CurDateTime - lastDate).TotalHours > total)
			{
				lastDate = CurDateTime.AddHours(-total + 1);
			}
			int nHour = (int)(CurDateTime - lastDate).TotalHours;
			while (nHour > 0)
			{
				queryResult = new string[60];
				int k = 0;
				buf = ReadData(0x47, new byte[] { (byte)((total - nHour) & 0xff), (byte)((total - nHour) >> 8) }, true, true);
				if (buf == null) { break; }
				DateTime DTGet = BufToDateTimeMedium(buf, 0);
				if (DTGet == DateTime.MinValue) { nHour--; continue; }
				// Truncates to the start of the hour, so value j belongs to minute j of that hour.
				DTGet = DTGet.AddMinutes(-DTGet.Minute);
				for (int j = 0; j < 60; j++)
				{
					// Type 7 zeroes the first byte before decoding the float, and each value is
					// divided by 60 before it is stored.
					float val = (float)GetValue(7, buf, 5 + j * 4) / 60;
					// Minute of the day, stored plus one: 09:05 gives 546.
					int Minute = DTGet.Hour * 60 + DTGet.Minute;
					queryResult[k++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + DTGet.ToString(MainVar.cDTime) + "', " + val.ToString("F5") + ", 1, 1, " + Dr + ", 29, 0, 255, 100, " + (Minute + 1));
					DTGet = DTGet.AddMinutes(1);
					DateTime DT1 = DTGet.AddMinutes(1);
					// The loop stops inside the hour once the minute two after the one just
					// written starts later than now minus TimeDiff and 30 seconds.
					if (DT1 > DateTime.Now.AddSeconds(-TimeDiff - 30)) { break; }
				}
				ExecSqls();
				// Only GetGrOK is set here, whatever the resource type.
				if (k > 0) { GetGrOK = true; }
				nHour--;
			}
		}



	}
}
