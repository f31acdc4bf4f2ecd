/*
 * Drives a meter over Modbus. The constructor derives the slave address. HandShake validates that
 * address, reads the serial number and three presence flags into useRash1, useRash2 and useKorr,
 * and every later read uses the address and flags to decide which channels to store. The load
 * methods read registers or archive records, build SQL calls with MainVar.MakeExecSQL into
 * queryResult or a list, and pass them to ExecSqls or ExecSqlsDesc. HandShake must run first:
 * until it succeeds, slaveId stays 0 and the flags keep their defaults (flowmeter 1 only).
 * Failures inside the load methods' try blocks are wrapped by WWErrors.CatchException with the
 * device caption and rethrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace ARM
{
	public class Ergomera126 : MeterDevice
	{
		/// <summary>
		/// Modbus transport bound to this device; every request below goes through it with slaveId.
		/// </summary>
		modbus mb;
		/// <summary>
		/// Address of the meter on the bus, parsed from nCall in HandShake; as a byte it only
		/// accepts 0 to 255.
		/// </summary>
		byte slaveId;

		/// <summary>
		/// Which channels are present; these defaults hold until HandShake overwrites them from
		/// registers 8, 0x26 and 0x40.
		/// </summary>
		bool useRash1 = true;
		bool useRash2 = false;
		bool useKorr = false;

		/// <summary>
		/// The call number comes from the CallNum column, and values above 256 are reduced modulo
		/// 256, e.g. 300 becomes 44. If reading the column throws, nCall is empty. An empty value
		/// falls back to the meter number modulo 256, e.g. meter 1027 gives 3.
		/// </summary>
		public Ergomera126(IDataReader myRead, Connect con) : base(myRead, con)
		{
			mb = new modbus(this);
			try
			{
				nCall = myRead["CallNum"].ToString();
				int num;
				if (int.TryParse(nCall, out num) && num > 256)
					nCall = (num % 256).ToString();
			}
			catch
			{
				nCall = "";
			}

			if (nCall == "")
				nCall = ((int.Parse(nMeter) % 256)).ToString();
		}

		/// <summary>
		/// Must succeed before the load methods, since it sets slaveId and the channel flags.
		/// handshake is set only after every read has passed, and any failure is rethrown with the
		/// caption and the connect error text.
		/// </summary>
		public override void HandShake(int repeat)
		{
			// A non-numeric call number, or one outside byte range, fails here before any bus
			// traffic.
			if (!byte.TryParse(nCall, out slaveId))
				throw new Exception(Properties.CommonResource.logCallNumNotEnter);
			try
			{
				// Arguments are address, start register, register count, function code 3 and
				// expected reply length. The length is 2 bytes per register plus 5 frame bytes, so
				// one register expects 7 bytes and two expect 9; register data starts at offset 3.
				var rd = mb.sendRequest(slaveId, 285, 1, 3, 2 * 1 + 5);
				if (rd == null)
					throw new Exception(Properties.CommonResource.cReadSerialError.TrimEnd() + " : " + mb.modbusStatus);
				string s = modbus.GetValueUInt16(rd, 3).ToString();
				WWErrors.ToConsole(Properties.CommonResource.logMeterSerial.TrimEnd() + " " + s, this);
				// A positive two-register value at each of 8, 0x26 and 0x40 marks flowmeter 1,
				// flowmeter 2 and the corrector as present; zero or a negative value disables that
				// channel in every later load.
				rd = mb.sendRequest(slaveId, 8, 2, 3, 4 * 1 + 5);
				useRash1 = modbus.GetValueInt32Ext(rd, 3) > 0;
				rd = mb.sendRequest(slaveId, 0x26, 2, 3, 4 * 1 + 5);
				useRash2 = modbus.GetValueInt32Ext(rd, 3) > 0;
				rd = mb.sendRequest(slaveId, 0x40, 2, 3, 4 * 1 + 5);
				useKorr = modbus.GetValueInt32Ext(rd, 3) > 0;
				// Logs V for a present channel and x for an absent one.
				WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage,
				                                  "Конфігурація: витратомір1 - {0}, витратомір2 - {1}, коректор - {2}",
				                                  "Configuration: flowmeter1 - {0}, flowmeter2 - {1}, corrector - {2}",
				                                  "Конфигурация: расходомер1 - {0}, расходомер2 - {1}, корректор - {2}"),
				                   useRash1 ? "V" : "x", useRash2 ? "V" : "x", useKorr ? "V" : "x");
				handshake = true;
			}
			catch (Exception e)
			{
				string s = Capt + ": " + Properties.CommonResource.cErrConnect;
				throw WWErrors.CatchException(e, true, true, s);
			}
		}


		/// <summary>
		/// Reads four registers from 277 (285 - 8) and builds the clock from single reply bytes:
		/// year from byte 9 plus 2000, month 10, day 7, hour 6, minute 3, second 4. A null reply
		/// and an invalid date both end in the same read-time exception.
		/// </summary>
		public override DateTime GetTime()
		{
			try
			{
				var rd = mb.sendRequest(slaveId, 285 - 8, 4, 3, 2 * 4 + 5);
				return new DateTime(2000 + rd[9], rd[10], rd[7], rd[6], rd[3], rd[4]);
			}
			catch{}
			
			throw new Exception(Properties.CommonResource.cReadDateTimeError);
		}


		/// <summary>
		/// Only logs that setting is unsupported; the device clock is left unchanged.
		/// </summary>
		public override void SetTime(DateTime newTime)
		{
			WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage,
			                                  "Встановлення часу не підтримується",
			                                  "Time setting is not supported",
			                                  "Установка времени не поддерживается"), this);
		}


		#region Load Profile Data
		/// <summary>
		/// The loop expects archive records newest first: the first call uses 0x41, and each later
		/// call uses 0x43 with the current nextDay. Byte 4 of a record is 0xff at the end of the
		/// archive and 0xaa for a daily total; otherwise it is the seconds of an hourly record. All
		/// queued SQL is executed after the loop, also after an early break.
		/// </summary>
		public override void LoadProfileData()
		{
			try
			{
				// Records at or before lastdt end the loop; start-of-day readings are written only
				// for days after lastbill.
				DateTime lastdt = GetLastPointProfil(IdDevice, PortID);
				DateTime lastbill = GetLastDataBilling(IdDevice, PortID);
				WWErrors.ToConsole($"{Properties.CommonResource.logReadHourGr}. {Properties.CommonResource.logLastDateofData.TrimEnd()}: {lastdt.ToString(MainVar.cDTime)}", this);
				// Starts one day ahead so the first record passes the loop test; afterwards
				// nextDay holds the start of the last hourly record read.
				DateTime nextDay = DateTime.Today.AddDays(1);
				// Profile step in minutes, used to number the point within the day.
				int min = 60;
				List<string> queryList = new List<string>();

				byte[] rd;
				bool flagFirst = true;
				bool data = false;
				// Running start-of-day readings: set from a daily total record, then reduced by
				// each hourly value read after it.
				double tot1 = 0, tot2 = 0, totk = 0;
				// Start of the last hourly record; it stays MinValue until one is read, which
				// suppresses the daily-total log for the first total.
				DateTime dtLastTot = DateTime.MinValue;
				// Date of the current daily total, used as the timestamp of the derived
				// start-of-day readings.
				DateTime dtcurtotcountot = DateTime.MinValue;
				while (lastdt < nextDay)
				{
					if (flagFirst)
					{
						rd = mb.ReadExraData(slaveId, 0x41, 0, DateTime.MinValue, false);
						flagFirst = false;
					}
					else
						rd = mb.ReadExraData(slaveId, 0x43, 0, nextDay, false);
					if (rd == null)
						throw new Exception(Properties.CommonResource.logReadDataError + ": " + mb.modbusStatus);
					if (rd[4] == 0xff)
						break;
					// A daily total resets the running values to the floats at offsets 22, 26 and
					// 30 for the enabled channels and sets data, so the following hourly records
					// are subtracted from them.
					if (rd[4] == 0xaa)
					{
						tot1 = tot2 = totk = 0;
						dtcurtotcountot = new DateTime(2000 + rd[9], rd[8], rd[7]);
						if (dtLastTot > DateTime.MinValue)
						   WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage,
					                                      "Отримані підсумкові добові дані на дату {0}",
					                                      "Received total days data for date {0}",
					                                      "Получены суммарные данные за сутки на дату {0}"), dtLastTot.ToString(MainVar.cDTime));
						if (useRash1)
							tot1 = BitConverter.ToSingle(rd, 22);
						if (useRash2)
							tot2 = BitConverter.ToSingle(rd, 26);
						if (useKorr)
							totk = BitConverter.ToSingle(rd, 30);
						data = true;
						continue;
					}
					
					try{
					// The device stamps the end of the interval, so one hour is subtracted to
					// store the start of the hour. An hour byte of 0 gives 23:00 of the previous
					// day.
					dtLastTot = new DateTime(2000 + rd[9], rd[8], rd[7], rd[6], rd[5], rd[4]).AddHours(-1);
					} catch{
						// Logs the raw date fields; an impossible date ends the read, and what is
						// queued so far is still written after the loop.
						WWErrors.ToConsole("Date error y={0} m={1} d={2} h={3} mi={4} s={5}", 2000 + rd[9], rd[8], rd[7], rd[6] - 1, rd[5], rd[4]);
						break;
					}
					// A time at or before the newest stored point means everything older is
					// already stored.
					nextDay = dtLastTot;
					if (nextDay <= lastdt)
					{
						WWErrors.ToConsole("dti={0}", nextDay.ToString(MainVar.cDTime));
						break;
					}
					var val1 = BitConverter.ToSingle(rd, 22);
					var val2 = BitConverter.ToSingle(rd, 26);
					var val3 = BitConverter.ToSingle(rd, 30);
					
					if (useRash1) {
					    WWErrors.ToConsole("dti={0} val1={1}", nextDay.ToString(MainVar.cDTime), val1);
					}
					if (useRash2) {
					    WWErrors.ToConsole("dti={0} val2={1}", nextDay.ToString(MainVar.cDTime), val2);
					}
					if (useKorr) {
					    WWErrors.ToConsole("dti={0} val1={1}", nextDay.ToString(MainVar.cDTime), val3);
					}
					// While a daily total is active, each hourly value is subtracted, including
					// the hour starting at midnight, before the midnight check below.
					if (data)
					{
						if (useRash1)
							tot1 -= BitConverter.ToSingle(rd, 22);
						if (useRash2)
							tot2 -= BitConverter.ToSingle(rd, 26);
						if (useKorr)
							totk -= BitConverter.ToSingle(rd, 30);
					}
					// The hour starting at midnight closes the day. With a total active, what
					// remains is the total minus that day's hourly values, e.g. a total of 500 and
					// hourly values summing to 120 leave 380. It is stored at the total's date on
					// channel 1, 2 or 3 (7150, 7350 or 7450 with new channels), only if that date
					// is newer than lastbill. data is then cleared, so no more hours are
					// subtracted until the next total.
					if (nextDay.Hour == 0 && nextDay.Minute == 0 && nextDay.Second == 0)
					{
						WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage,
						                                  "Отримано графік за {0}",
						                                  "Received profile for {0}",
						                                  "Получен график за {0}"), nextDay.ToString(MainVar.cDT));
						if (data)
						{
							if (lastbill < dtcurtotcountot)
							{
								WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage,
								                                  "Отримані показання на початок доби {0}",
								                                  "Readings received at the beginning of the day {0}",
								                                  "Получены показания на начало суток {0}"),
								                   dtcurtotcountot.ToString(MainVar.cDT));
								if (useRash1)
									queryList.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" +
									                                  dtcurtotcountot.ToString(MainVar.cDT) + "', " + tot1 +
									                                  ", 1, 1, " + (MainVar.UseNewChannels ? 7150 : 1) + ", 8, 0, 255, 100, 0"));
								if (useRash2)
									queryList.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" +
									                                  dtcurtotcountot.ToString(MainVar.cDT) + "', " + tot2 +
									                                  ", 1, 1, " + (MainVar.UseNewChannels ? 7350 : 2) + ", 8, 0, 255, 100, 0"));
								if (useKorr)
									queryList.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" +
									                                  dtcurtotcountot.ToString(MainVar.cDT) + "', " + totk +
									                                  ", 1, 1, " + (MainVar.UseNewChannels ? 7450 : 3) + ", 8, 0, 255, 100, 0"));
							}
							data = false;
						}
					}
					// Point number within the day, 1 to 24: 00:00 gives 1, and 13:00 gives 780 /
					// 60 + 1 = 14.
					var pointNumInDay = (nextDay.Hour * 60 + nextDay.Minute) / min + 1;
					// Hourly values go to AddToData only in the old channel scheme; the quality
					// rows below are written in both schemes.
					if (!MainVar.UseNewChannels)
					{
						if (useRash1)
							queryList.Add(MainVar.MakeExecSQL("AddToData", idFider + ",'" + nextDay.ToString(MainVar.cDTime) + "'," +
							                                  val1 + ",1,1," + (MainVar.UseNewChannels ? 7150 : 1) + ",29,0,255,100," + pointNumInDay));
						if (useRash2)
							queryList.Add(MainVar.MakeExecSQL("AddToData", idFider + ",'" + nextDay.ToString(MainVar.cDTime) + "'," +
							                                  val2 + ",1,1," + (MainVar.UseNewChannels ? 7350 : 2) + ",29,0,255,100," + pointNumInDay));
						if (useKorr)
							queryList.Add(MainVar.MakeExecSQL("AddToData", idFider + ",'" + nextDay.ToString(MainVar.cDTime) + "'," +
							                                  val3 + ",1,1," + (MainVar.UseNewChannels ? 7450 : 3) + ",29,0,255,100," + pointNumInDay));
					}
					// Each quality row pairs a fixed code with a float at a fixed record offset
					// per channel: offsets 22, 26 and 30 hold the hourly values, and offsets 34 to
					// 46 and 106 to 134 hold further per-channel values.
					if (useRash1)
						queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + nextDay.ToString(MainVar.cDTime) + "'," + (7050) +
						                                  "," + BitConverter.ToSingle(rd, 22)));
					if (useRash2)
						queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + nextDay.ToString(MainVar.cDTime) + "'," + (7250) +
						                                  "," + BitConverter.ToSingle(rd, 26)));
					if (useKorr)
						queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + nextDay.ToString(MainVar.cDTime) + "'," + (7350) +
						                                  "," + BitConverter.ToSingle(rd, 30)));
					if (useRash1)
						queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + nextDay.ToString(MainVar.cDTime) + "'," + (7052) +
						                                  "," + BitConverter.ToSingle(rd, 34)));
					if (useRash2)
						queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + nextDay.ToString(MainVar.cDTime) + "'," + (7252) +
						                                  "," + BitConverter.ToSingle(rd, 38)));
					if (useKorr)
						queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + nextDay.ToString(MainVar.cDTime) + "'," + (7352) +
						                                  "," + BitConverter.ToSingle(rd, 42)));
					if (useKorr)
						queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + nextDay.ToString(MainVar.cDTime) + "'," + (7351) +
						                                  "," + BitConverter.ToSingle(rd, 46)));
					if (useRash1)
						queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + nextDay.ToString(MainVar.cDTime) + "'," + (7060) +
						                                  "," + BitConverter.ToSingle(rd, 106)));
					if (useRash2)
						queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + nextDay.ToString(MainVar.cDTime) + "'," + (7260) +
						                                  "," + BitConverter.ToSingle(rd, 110)));
					if (useKorr)
						queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + nextDay.ToString(MainVar.cDTime) + "'," + (7360) +
						                                  "," + BitConverter.ToSingle(rd, 114)));
					if (useRash1)
						queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + nextDay.ToString(MainVar.cDTime) + "'," + (7061) +
						                                  "," + BitConverter.ToSingle(rd, 118)));
					if (useRash2)
						queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + nextDay.ToString(MainVar.cDTime) + "'," + (7261) +
						                                  "," + BitConverter.ToSingle(rd, 122)));
					if (useKorr)
						queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + nextDay.ToString(MainVar.cDTime) + "'," + (7361) +
						                                  "," + BitConverter.ToSingle(rd, 126)));
					if (useRash1)
						queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + nextDay.ToString(MainVar.cDTime) + "'," + (7062) +
						                                  "," + BitConverter.ToSingle(rd, 130)));
					if (useRash2)
						queryList.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + nextDay.ToString(MainVar.cDTime) + "'," + (7262) +
						                                  "," + BitConverter.ToSingle(rd, 134)));
				}
				// Nothing is executed when no record was new.
				if (queryList.Count > 0)
				{
					queryResult = queryList.ToArray();
					ExecSqlsDesc(queryResult.Length - 1);
				}
				// Marks profile reading as completed.
				GetGrOK = true;
			}
			catch (Exception e)
			{
				string s = Capt + ": " + Properties.CommonResource.logReadDataError;
				throw WWErrors.CatchException(e, true, true, s);
			}
		}
		#endregion


		/// <summary>
		/// Skipped when new channels are in use, unless the port is a FilePort. Each stored reading
		/// is the integer at an offset in the register-8 reply plus the float at the same offset in
		/// the register-908 reply, e.g. 1234 and 0.5 give 1234.5.
		/// </summary>
		public override void LoadArchiveData()
		{
			if (MainVar.UseNewChannels && !(comPort is FilePort))
				return;
			WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage,
			                                  "Читання поточного накопиченого обсягу",
			                                  "Reading the current accumulated volume",
			                                  "Чтение текущего накопленного объема"), this);
			try
			{
				DateTime dt = DateTime.Now;
				byte[] rd = mb.sendRequest(slaveId, 8, 6, 3, 2 * 6 + 5);
				int n = 0;
				// One slot per possible channel; n counts the filled ones, and a reply of the
				// wrong length leaves n at 0, so nothing is executed.
				queryResult = new string[3];
				if (rd != null && rd.Length == 2 * 6 + 5)
				{
					var rdi = mb.sendRequest(slaveId, 908, 6, 3, 2 * 6 + 5);
					queryResult = new string[3];
					if (useRash1)
						queryResult[n++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt.ToString(MainVar.cDTime) + "', " +
						                                       ((double)modbus.GetValueInt32Ext(rd, 3) + modbus.GetValueFloat32Ext(rdi, 3)) +
						                                       ",1,1," + (MainVar.UseNewChannels ? 7150 : 1) + ",8,0,255,1,0");
					if (useRash2)
						queryResult[n++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt.ToString(MainVar.cDTime) + "', " +
						                                       ((double)modbus.GetValueInt32Ext(rd, 7) + modbus.GetValueFloat32Ext(rdi, 7)) +
						                                       ",1,1," + (MainVar.UseNewChannels ? 7350 : 2) + ",8,0,255,1,0");
					if (useKorr)
						queryResult[n++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt.ToString(MainVar.cDTime) + "', " +
						                                       ((double)modbus.GetValueInt32Ext(rd, 11) + modbus.GetValueFloat32Ext(rdi, 11)) +
						                                       ",1,1," + (MainVar.UseNewChannels ? 7450 : 3) + ",8,0,255,1,0");
				}
				if (n > 0)
					ExecSqls();
			}
			catch (Exception e)
			{
				string s = Capt + ": " + Properties.CommonResource.logReadDataError;
				throw WWErrors.CatchException(e, true, true, s);
			}
		}

		public override void LoadEnergyParam()
		{
			
		}

		/// <summary>
		/// Maps any value below -1e10 to 0 and returns the rest unchanged.
		/// </summary>
		private float checFloarError(float val)
		{
			if(val < -1e+10f)
				return 0;
			return val;
		}

		/// <summary>
		/// Reads 22 registers from 8 (44 data bytes, a 49-byte reply) in one request; a reply of
		/// any other length writes nothing.
		/// </summary>
		public override void LoadQualityParams()
		{
			WWErrors.ToConsole(Properties.CommonResource.logReadCurrentData, this);
			try
			{
				int n = 0;

				DateTime dt = DateTime.Now;
				byte[] rd = mb.sendRequest(slaveId, 8, 22, 3, 2 * 22 + 5);
				// Byte offset of the current 4-byte value, starting after the 3 header bytes.
				int it = 3;
				if (rd != null && rd.Length == 2 * 22 + 5)
				{
					var rdi = mb.sendRequest(slaveId, 908, 6, 3, 2 * 6 + 5);
					queryResult = new string[11];
					// Codes 7000 to 7002 add the integer at offsets 3, 7 and 11 to the float at
					// the same offset of the 908 block, as in LoadArchiveData.
					queryResult[n++] = MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "'," +
					                                       (7000) + "," + ((double)modbus.GetValueInt32Ext(rd, it) + modbus.GetValueFloat32Ext(rdi, it)));
					it += 4;
					queryResult[n++] = MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "'," +
					                                       (7001) + "," + ((double)modbus.GetValueInt32Ext(rd, it) + modbus.GetValueFloat32Ext(rdi, it)));
					it += 4;
					queryResult[n++] = MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "'," +
					                                       (7002) + "," + ((double)modbus.GetValueInt32Ext(rd, it) + modbus.GetValueFloat32Ext(rdi, it)));
					it += 4;
					// Codes 7010 to 7012 are plain floats at offsets 15, 19 and 23.
					queryResult[n++] = MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "'," +
					                                       (7010) + "," + modbus.GetValueFloat32Ext(rd, it));
					it += 4;
					queryResult[n++] = MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "'," +
					                                       (7011) + "," + modbus.GetValueFloat32Ext(rd, it));
					it += 4;
					queryResult[n++] = MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "'," +
					                                       (7012) + "," + modbus.GetValueFloat32Ext(rd, it));
					// Steps 8 bytes, skipping the value at offset 27, so code 7013 comes from
					// offset 31.
					it += 8;
					queryResult[n++] = MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "'," +
					                                       (7013) + "," + modbus.GetValueFloat32Ext(rd, it));
					// Seven queries are built; queryResult has spare slots.
					ExecSqlsDesc(n);
				}
			}
			catch (Exception e)
			{
				string s = Capt + ": " + Properties.CommonResource.logErrorReadCurrData;
				throw WWErrors.CatchException(e, true, true, s);
			}
		}

		/// <summary>
		/// One journal record: its timestamp and the 64-bit state mask read with it.
		/// </summary>
		private struct evs
		{
			public DateTime dt;
			public ulong ev;

		}

		/// <summary>
		/// Collects journal records newest first, then replays them oldest first, turning each
		/// change of a mask bit into a log event. The reads before the try block are not wrapped,
		/// and a null first reply returns without writing anything.
		/// </summary>
		public override void LoadLogEventData()
		{
			DateTime lastdt = GetLastDataJurnal(IdDevice, PortID);
			WWErrors.ToConsole(Properties.CommonResource.logLoadLogEventDataFromDevice + " " + lastdt.ToString(MainVar.cDTime), this);
			DateTime dtend = DateTime.Today.AddDays(1);
			bool newStartDT = false;
			var rd = mb.ReadExraData(slaveId, 0x41, 3, DateTime.MinValue, false);
			if (rd == null)
				return;
			ArrayList list = new ArrayList();
			int rc=0;
			try
			{
				while (!newStartDT)
				{
					const int size = 15;
					// Records are 15 bytes after 6 bytes of frame overhead, e.g. a 66-byte reply
					// holds 4 records.
					int num = (rd.Length - 6) / size;
					int offs = 0;

					DateTime curdt = DateTime.MinValue;
					for (int k = 0; k < num; k++)
					{
						try
						{
							// Per record: second at byte 4, minute 5, hour 6, day 7, month 8, and
							// year at byte 9 plus 2000.
							curdt = new DateTime(2000 + rd[9 + offs], rd[8 + offs], rd[7 + offs], rd[6 + offs], rd[5 + offs], rd[4 + offs]);
							// A record older than the newest stored event, or newer than the
							// current upper bound, stops collection after this batch.
							if (curdt < lastdt)
							{
								newStartDT = true;
								break;
							}
							if (curdt > dtend)
							{
								newStartDT = true;
								break;
							}
						}
						catch{
							continue;
						}
						// The 8-byte state mask follows the timestamp at offset 10.
						ulong id = BitConverter.ToUInt64(rd, 10 + offs);
						evs evs;
						evs.dt = curdt;
						evs.ev = id;
						list.Add(evs);
						offs += size;
					}
					// Each batch sets the upper bound for the next, so a later batch that jumps
					// forward in time ends the read.
					dtend = curdt;
					if (!newStartDT)
					{
						// Later batches use 0x43 with lastdt; a null reply ends collection, and
						// the gathered records are still written.
						rd = mb.ReadExraData(slaveId, 0x43, 3, lastdt, false);
						if (rd == null)
							break;
					}
					
				}
				queryResult = new string[3000];
				// Baseline mask from the database, so the first new record reports only bits that
				// differ from the stored state.
				BitArray lastState = getLastMask();

				// The list is newest first, so iterating from its end replays records in time
				// order, and each record is compared with its predecessor.
				for (int k = list.Count - 1; k >= 0; k--)
				{
					evs evs = (evs)list[k];
					foreach (int i in getEventList(evs.ev, lastState))
					{
						queryResult[rc++] = MainVar.MakeExecSQL("AddToLog", idFider + ", '" + evs.dt.ToString(MainVar.cDTime) +
						                                        "'," + i);
					}
					lastState = new BitArray(BitConverter.GetBytes(evs.ev));
				}
				ExecSqls();
			}
			catch (Exception e)
			{
				// Trailing '0', 'D' and space characters are trimmed from the resource text before
				// it becomes part of the message.
				string s = Capt + ": " + Properties.CommonResource.cReadEventsError00D0.TrimEnd(new []{'0', 'D', ' '});
				throw WWErrors.CatchException(e, true, true, s);
			}
		}

		/// <summary>
		/// Compares all 64 bits with the previous mask. A bit that turned on yields n + 101 and one
		/// that turned off yields n + 1, e.g. bit 2 set gives 103 and bit 2 cleared gives 3;
		/// unchanged bits yield nothing.
		/// </summary>
		private IEnumerable<int> getEventList(ulong ev, BitArray lastState){
		    BitArray bitArray = new BitArray(BitConverter.GetBytes(ev));
		    List<int> res = new List<int>();
		    for (int n=0; n<64; n++){
		        if (bitArray.Get(n)!=lastState.Get(n)){
		            if (bitArray.Get(n)){
		                res.Add(n+1+100);
		            }
		            else{
		                res.Add(n+1);
		            }
		        }
		    }
		    return res;
		}
		/// <summary>
		/// Rebuilds the last known mask from the newest stored code of each event, applied in time
		/// order, giving the baseline for the first new record.
		/// </summary>
		private BitArray getLastMask(){
		    // Starts all clear, which is also the result when the query returns no reader. Codes
		    // 101 and up set bit code - 101 and codes 1 to 64 clear bit code - 1, the inverse of
		    // getEventList.
		    BitArray mask = new BitArray(64);
		    mask.SetAll(false);
		    var reader = SQLQuery.Select(string.Format
		                                 ("select max(dt) as dt,idsob from d_jurnal where idfiders={0} group by idsob order by max(dt) ",
		                                  IdFider), DBToolKit.sqlConn, true);
            if (reader!=null){
		       while(reader.Read()){
		          int id = (int)((IDataRecord)reader)[1];
                  if (id>=101)
                    mask.Set(id-101, true);
                  else if (id>=1 && id<=64)
                    mask.Set(id-1, false);
		       }
    		   reader.Close();
            }
            return mask;
		}
	}

}
