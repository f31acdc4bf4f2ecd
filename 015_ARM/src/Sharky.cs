/*
 * Reads a heat meter over one of two links chosen at construction: M-Bus frames through an MBus
 * helper, or a text protocol whose replies are ASCII frames between 0x02 and 0x03 followed by a
 * byte-sum checksum. HandShake must run before the other calls. In text mode it caches the full
 * readout in CurrData. In M-Bus mode it selects the meter and fills curBuf and CurentParams
 * through ReadCurrentVal. GetTime, LoadCurrent and LoadArchiveData then read from that cached
 * state, scale energy to Gcal with koef2GCal, and turn the values into SQL command strings that
 * ExecSqls runs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Data;
using System.Globalization;

namespace ARM
{
	/// <summary>
	/// Счетчик Sharky-774 с интерфейсом M-BUS и поддержкой текстового протокола WZU (см. таблицу устройства).
	/// </summary>
	public class Sharky : MeterDevice
	{
		/// <summary>
		/// Created only in M-Bus mode; in text mode it stays null.
		/// </summary>
		MBus mBus;
		/// <summary>
		/// True only when SHARKY_PROT parses as a byte equal to 1; it then selects the text
		/// protocol for every operation.
		/// </summary>
		bool useWZU;
		const double koefMW2GCal = 0.8598452278589854; // МВт*ч -> Гкал
		const double koefGJ2GCal = 0.23885; // ГДж -> Гкал
		/// <summary>
		/// Overwritten with the energy record's ParamDescr.koef whenever ReadCurrentVal parses an
		/// energy value.
		/// </summary>
		double koefE = 1e-3; // 1 кВт*ч = 0.001 МВт*ч
		/// <summary>
		/// Used only by ConvertUnit, for records whose database id is 4231.
		/// </summary>
		double koefTE = 1e-3; // 1 кВт*ч = 0.001 МВт*ч
		/// <summary>
		/// Overwritten with the volume record's ParamDescr.koef whenever ReadCurrentVal parses a
		/// volume record.
		/// </summary>
		double koefV = 1e-2;
		double koefT = 1e-1;
		/// <summary>
		/// Cleared and rebuilt only when ReadCurrentVal parses a new frame; otherwise it keeps the
		/// records from the last parse.
		/// </summary>
		readonly List<ParamDescr> CurentParams = new List<ParamDescr>();
		/// <summary>
		/// Readout of the L0 command, cached by HandShake; GetTime and LoadCurrent take fields from
		/// it, and an empty value counts as a failed read.
		/// </summary>
		string CurrData;
		/// <summary>
		/// Last accepted M-Bus data frame. While it is set, ReadCurrentVal and HandShake reuse it
		/// instead of querying the meter again; it is cleared only after a checksum or length
		/// failure.
		/// </summary>
		byte[] curBuf;

		/// <summary>
		/// Starts as the MWh factor. ReadCurrentVal replaces it using the unit of the energy
		/// record, and both archive paths multiply energy by it; text mode never changes it.
		/// </summary>
		double koef2GCal = koefMW2GCal;
		/// <summary>
		/// Parsed from the Serial column and sent as four BCD bytes when the meter is selected by
		/// serial number; stays 0 if parsing fails.
		/// </summary>
		int iCall;
		/// <summary>
		/// Limits the MASTER_ID exchange in HandShake to the first M-Bus handshake of this
		/// instance.
		/// </summary>
		bool isFirst = true;
		/// <summary>
		/// When true, frame length is not checked and parameter ids come from unitToIdParam rather
		/// than from the record's position.
		/// </summary>
		bool autoCh = false; // автоматический поиск utc каналов

		/// <summary>
		/// Each switch read from MeterParam turns on only when its value parses as a byte equal to
		/// 1, so empty or non-numeric values keep the defaults.
		/// </summary>
		public Sharky(IDataReader myRead, Connect con) : base(myRead, con)
		{	
			byte byProt;
			if (MeterParam.Contains("SHARKY_PROT") && MeterParam["SHARKY_PROT"].ToString().Trim() != string.Empty && byte.TryParse(MeterParam["SHARKY_PROT"].ToString().Trim(), out byProt))
			{
				useWZU = (byProt == 1);
			}

			if (!useWZU)
			{
				mBus = new MBus(this);
				// A CallNum that is not a valid byte leaves Slave at 0, because byte.TryParse
				// writes 0 on failure; an empty CallNum gives 254.
				if (!string.IsNullOrEmpty(myRead["CallNum"].ToString()))
				{
					byte.TryParse(myRead["CallNum"].ToString(), out mBus.Slave);
				}
				else
				{
					mBus.Slave = 254;
				}

				int.TryParse(myRead["Serial"].ToString(), out iCall);
			}

			byte byAutoCh;
			if (MeterParam.Contains("SHARKY_AUTOCH") && MeterParam["SHARKY_AUTOCH"].ToString().Trim() != string.Empty && byte.TryParse(MeterParam["SHARKY_AUTOCH"].ToString().Trim(), out byAutoCh))
			{
				autoCh = (byAutoCh == 1);
			}

			if (comPort is NetworkPort)
			{
				(comPort as NetworkPort).SetReopenCount(0);
			}
		}

		/// <summary>
		/// handshake is reset first, so any early return or exception leaves it false.
		/// </summary>
		public override void HandShake(int repeat)
		{
			handshake = false;
			// The text branch counts down repeat, while the M-Bus branch counts down this copy of
			// it.
			int saveRepeat = repeat;
			ClearInputData();

			if (useWZU)
			{
				string strTmp = "";
				// Sends /V? up to repeat times and stops at the first non-empty reply; if every
				// reply is empty, the method returns with handshake false.
				for (; repeat > 0; repeat--)
				{
					strTmp = readStringWZU("/V?");
					if (strTmp != "") break;
				}
				if (strTmp == "") return;
				WWErrors.ToConsole(Properties.CommonResource.cMeterVersion + strTmp, this);

				// Success depends only on the L0 readout being non-empty; a serial in field 9.20
				// that fails to parse is simply not logged.
				CurrData = readStringWZU("L0");

				if (!string.IsNullOrEmpty(CurrData))
				{
					if (ulong.TryParse(getByObis(CurrData, "9.20"), out MeterSerial))
					{
						WWErrors.ToConsole(Properties.CommonResource.logMeterSerial + MeterSerial.ToString(), this);
					}
				}
				handshake = !string.IsNullOrEmpty(CurrData);
			}
			else
			{
				// M-Bus mode refuses to connect and throws when no call number is set.
				if (string.IsNullOrEmpty(nCall))
				{
					WWErrors.ToConsole(Properties.CommonResource.logCallNumNotEnter, this);
					throw new Exception(Properties.CommonResource.logErrorMeterConnect);
				}

				byte[] buf = null; // буфер полученных данных

				byte saveSlave = mBus.Slave;
				List<byte> sendbuf = new List<byte>();

				// Runs only on the first handshake and only when MASTER_ID parses as a byte. Slave
				// is switched to that id for one fixed control frame, and a single 0xE5
				// acknowledgement is followed by a 3 s pause.
				if (isFirst && MeterParam.ContainsKey("MASTER_ID") && MeterParam["MASTER_ID"].ToString() != "")
				{
					byte masterId = 2;
					if (byte.TryParse(MeterParam["MASTER_ID"].ToString(), out masterId))
					{
						mBus.Slave = masterId;
						sendbuf.AddRange(new byte[] { 0x51, 0x01, 0x7C, 0x08, 0x52, 0x57, 0x50, 0x20, 0x53, 0x55, 0x42, 0x4d, 0x01 });
						buf = mBus.ReadData(104, 0x53, sendbuf.ToArray(), true); 
						if (buf != null && buf[0] == 0xe5)
						{
							Thread.Sleep(3000);
						}
					}

				}
				// The configured address is restored whether or not the exchange took place.
				mBus.Slave = saveSlave;
				isFirst = false;

				// Each pass makes one selection attempt and waits handHTimeOut after a failure. A
				// failure on the last pass throws; for example, with saveRepeat = 3, attempts 1
				// and 2 fail with a pause after each, and a third failure throws.
				while (saveRepeat > 0)
				{
					bool bOk = false;

					// A primary address other than 0xFE is addressed directly. With 0xFE, the
					// meter is selected by serial number: iCall in BCD plus four 0xFF bytes is
					// sent to address 253, and Slave stays 253 afterwards.
					if (saveSlave != 0xFE)
					{
						bOk = mBus.ReadOk(16, 0x40); // Обращение к счетчику после повторной ввод сетевого адреса
					}
					else
					{
						mBus.Slave = 253; // адрес счетчика в конфигурации
						sendbuf.Clear();
						sendbuf.Add(0x52);
						sendbuf.AddRange(MBus.IntToBCD(iCall, 4)); // адрес B 
						sendbuf.AddRange(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF });

						bOk = mBus.ReadOk(104, 0x73, sendbuf.ToArray(), true); // Обращение к счетчику  > Передача серийного номера (изготовителя)  (Выбор счетчика по серийному номеру)
					}
					if (saveRepeat <= 1 && !bOk)
					{
						WWErrors.ToConsole(Properties.CommonResource.logMeterNotAnswer, this);
						throw new Exception(Properties.CommonResource.logErrorMeterConnect);
					}

					if (bOk) break;

					saveRepeat--;
					if (saveRepeat > 0)
					{
						Thread.Sleep((int)handHTimeOut);
					}
				}

				// Data is requested only while no frame is cached. A fixed frame is sent, followed
				// by a 1 s wait before ReadCurrentVal. The two firmware bytes are printed as hex
				// pairs, so 0x01 and 0x23 print as "01.23".
				if (curBuf == null)
				{
					if (mBus.ReadOk(104, 0x53, new byte[] { 0x51, 0x0F, 0xA0 }, true))
					{
						Thread.Sleep(1000);
						if (ReadCurrentVal())
						{
							MeterSerial = (ulong)getSerial();
							string strVersion = "unknown";
							byte[] bts = getFwData();
							if (bts != null)
							{
								strVersion = bts[0].ToString("X2") + "." + bts[1].ToString("X2");
							}
							WWErrors.ToConsole(Properties.CommonResource.logMeterSerial + MeterSerial.ToString() + " " + Properties.CommonResource.cMeterVersion + strVersion, this);
							handshake = true;
						}
					}
				}
				else
				{
					// A later handshake that finds a cached frame succeeds without reading data.
					handshake = (curBuf != null);
				}
			}
		}


		/// <summary>
		/// Returns the cached frame when one exists. Otherwise it sends a data request: a 0xE5
		/// reply costs a 1 s wait, and a reply longer than 10 bytes is taken as the data frame.
		/// Failing that, it makes up to three short-frame reads, and any reply that fails the
		/// checksum is discarded.
		/// </summary>
		bool ReadCurrentVal() // Запрос на выполнение прибором определенной функции
		{
			if (curBuf == null)
			{
				CurentParams.Clear();

				int tryCount = 3;
				byte[] bts = mBus.ReadData(104, 0x53, new byte[] { 0x50 });
				if (bts != null && bts.Length > 0 && bts[0] == 0xE5)
				{
					// Первый байт кадра = E5 - не успели пробуферизировать значения
					Thread.Sleep(1000);
				}
				else if (bts != null && bts.Length > 10)
				{
					curBuf = bts;
				}

				while (curBuf == null && tryCount-- > 0)
				{
					curBuf = mBus.ReadData(16, 0x7B, null, true);
					bool crcOK = mBus.CheckCRC(curBuf);
					if (curBuf != null && !crcOK)
					{
						if (useDump) WWErrors.ToConsole(Properties.CommonResource.cCrcError);
						curBuf = null;
					}
				}


				if (curBuf != null)
				{
					// The fixed, position-based layout accepts only frames of exactly 0x44 (68)
					// bytes.
					if (!autoCh && curBuf.Length != 0x44)
					{
						WWErrors.ToConsole(Properties.CommonResource.cDataLengthError);
						curBuf = null;
						return false;
					}
					// Records start at byte 19, and parsing stops three bytes before the end. n
					// counts records: in fixed mode, positions 1 and 3 to 9 get fixed ids, while
					// position 2 and any past 9 get 0.
					int index = 19 /* начало пар. */;
					int n = 0;
					while (index < curBuf.Length-3)
					{
						n++;
						int idParam = 0;
						if (!autoCh)
						{
							switch (n)
							{
								case 1: idParam = 4713; break; // тепл. энергия
								case 3: idParam = 4710; break; // объем воды
								case 4: idParam = 4230; break; // мощность P
								case 5: idParam = 4113; break; // мощность Gm
								case 6: idParam = 4701; break; // Температура в подающем трубопроводе
								case 7: idParam = 4702; break; // Температура в обратном трубопроводе
								case 8: idParam = 4703; break; // Разность температур в подающем и обратном
								case 9: idParam = 4208; break; // I
							}
						}
						ParamDescr par = new ParamDescr(curBuf, index, idParam);
						if (par != null)
						{
							// In auto mode the id comes from the record's type and unit; 0 means
							// unmapped and -1 marks energy that is not stored.
							if (par.idParamInDB == 0 && autoCh)
							{
								par.idParamInDB = unitToIdParam(par.tp, par.unit);
							}

							// Energy is scaled to Gcal with the factor for its unit code. For
							// example, unit 0x07 with a raw value of 12.5 gives 12.5 × 0.8598452…
							// = 10.748065 after rounding to 6 places. The factor is also kept for
							// the archive paths.
							if (par.idParamInDB == 4713) // Тепл. энергия
							{
								koef2GCal = getKoef2GCal(par);
								if (par.value != null)
								{
									par.value = System.Math.Round(Convert.ToDouble(par.value) * koef2GCal, 6);
									koefE = par.koef;
								}
							}
							else if (par.idParamInDB == 4710) // Объем V
							{
								koefV = par.koef;
							}

							// The index moves past the record before it is stored.
							index += par.Length;
							ConvertUnit(par);
							CurentParams.Add(par);
							if (autoCh && useDump)
							{
								WWErrors.ToConsole(string.Format("DIF={0} VIF={1} isValid={2}  DBParam:{3} = {4}", par.tp.ToString("X2"), par.unit.ToString("X2"), par.isValid, par.idParamInDB,
									par.value == null ? "null" : par.value.ToString()));
							}
						}
					}
				}
			}

			return curBuf != null;
		}

		/// <summary>
		/// Picks the multiplier to Gcal from the energy record's unit code. For example, 0x0F gives
		/// 0.23885, and any unlisted code falls back to the MWh factor.
		/// </summary>
		public double getKoef2GCal(ParamDescr p)
		{
			switch (p.unit)
			{
				case 0x06: return (1e-3 * koefMW2GCal); // Wh
				case 0x07: return koefMW2GCal; // kWh
				case 0x09: return koefGJ2GCal; // kJ
				case 0x0E: return (1e-3 * koefGJ2GCal); // MJ
				case 0x0F: return koefGJ2GCal; // GJ
				case 0xFB: return koefMW2GCal; // * 10^FF unit
				default: return koefMW2GCal; // Wh
			}
		}

		/// <summary>
		/// Maps a unit code to a database id only when the record type tp also matches: 12 for
		/// energy and volume, 11 for power and flow, 10 for temperatures. A mismatch falls through
		/// to 0. Date and time codes also give 0, so they are never stored, but they stay in
		/// CurentParams, where GetTime searches for them.
		/// </summary>
		int unitToIdParam(int tp, int u)
		{
			switch (u)
			{
				case 0x04:
				case 0x06: 
				case 0x07:
				case 0x09:
				case 0x0E:
				case 0x0F:
				case 0xFB:
					{
						if (tp == 12) return 4713; // Тепл. энергия
					} break;

				case 0x14: // (m3)
				case 0x15: // (m3 * 10-2)
				case 0x16: // (m3 * 10-3)
					{
						if (tp == 12) return 4710; // Объем
					} break;

				case 0x2B: // [ kW ]
				case 0x2D: // [ MJ/h ]
				case 0x2E: // [ GJ/h ]
					{
						if (tp == 11) return 4230; // Мощность P
					} break;

				case 0x3B:// [ m3/h ]  Gm
				case 0x3C:// [ m3/h ]*10-3
					{
						if (tp == 11) return 4113; // Мощность G
					} break;

				case 0x5A: // [ °C ]
				case 0x5B: // [ °C*10-2 ]
					{
						if (tp == 10) return 4701; // Температура в подающем трубопроводе
					} break;

				case 0x5E: // [ °C ]
				case 0x5F: // [ °C*10-2 ]
					{
						if (tp == 10) return 4702; // Температура в обратном трубопроводе
					} break;

				case 0x62: // [ K ]
					{
						if (tp == 10) return 4703; // Разность температур в подающем и обратном
					} break;
				case 0x63: // Дата
					{
						return 0;
					}

				// -1 keeps this energy record out of LoadCurrent, which saves only ids greater
				// than 0.
				case 0x78:
					{
						if (tp == 12) return -1; // Тепл. энергия - не наша
					} break;

				case 0x22: // Время счетчика
					{
						return 0;
					}

				case 0x6D: // Время устройства
					{
						return 0;
					}

				case 0x71: // Время устройства
					{
						return 0;
					}

				case 0x72: // Время квар.
					{
						return 0;
					}
			}
			return 0;
		}

		/// <summary>
		/// Scales only records with id 4231 by koefTE. The value may be a boxed int or a boxed
		/// double, so each is unboxed separately; other records are left unchanged.
		/// </summary>
		void ConvertUnit(ParamDescr param)
		{
			if (param.idParamInDB == 4231) // V, Vt - m3
			{
				if (param.value is int)
				{
					param.value = (int)param.value * koefTE; // m3
				}
				else if (param.value is double)
				{
					param.value = (double)param.value * koefTE; // m3
				}
			}
		}

		/// <summary>
		/// Decodes the serial from four BCD bytes starting at offset 7 of the cached frame; an
		/// index or format error gives -1.
		/// </summary>
		int getSerial()
		{
			if ((curBuf != null && autoCh) || (!autoCh && curBuf.Length == 0x44))
			{
				try
				{
					return MBus.IntFromBCD(curBuf, 1 + 6, 4);
				}
				catch { }
			}
			return -1;
		}
		/// <summary>
		/// Firmware version is taken from bytes 13 and 14 of the cached frame; an out-of-range
		/// index gives null.
		/// </summary>
		byte[] getFwData()
		{
			if ((curBuf != null && autoCh) || (!autoCh && curBuf.Length == 0x44))
			{
				try
				{
					return new byte[] { curBuf[13], curBuf[14] };
				}
				catch { }
			}
			return null;
		}

		/// <summary>
		/// Text mode parses field 9.36 in the form yyyy-MM-dd&amp;HH:mm:ss. M-Bus mode returns the
		/// first record of type dtF that holds a DateTime, and then clears useTimeRequest. Every
		/// failure, including the explicit throw below, is rewrapped by CatchException.
		/// </summary>
		public override DateTime GetTime()
		{
			try
			{
				if (useWZU)
				{
					DateTime dt;
					if (!string.IsNullOrEmpty(CurrData))
					{
						if (DateTime.TryParseExact(getByObis(CurrData, "9.36"), @"yyyy-MM-dd&HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out dt))
						{
							return dt;
						}
					}
				}
				else
				{
					if (ReadCurrentVal())
					{
						ParamDescr par = CurentParams.Find(x => x.type == MBus.DataType.dtF);
						if (par != null)
						{
							if (par.value is DateTime)
							{
								this.useTimeRequest = false;
								return (DateTime)par.value;
							}
						}
					}
				}
				throw new Exception(Properties.CommonResource.cReadDateTimeError);
			}
			catch (Exception e)
			{
				throw WWErrors.CatchException(e, true, true, (this.Capt + ": " + Properties.CommonResource.cReadDateTimeError));
			}
		}

		public override void SetTime(DateTime newTime)
		{
			// The text protocol has no clock setting, so it is reported as not supported.
			if (useWZU)
			{
				base.SetTime(newTime);
				return;
			}
			try
			{

				// Address 253 assumes the meter was already selected by serial number during the
				// handshake.
				mBus.Slave = 253;
				// The frame is a fixed header followed by the time encoded by DateTimeToDtF; no
				// confirmation raises NoMessageException.
				DateTime curTime = newTime;

				List<byte> sendBuf = new List<byte>();
				sendBuf.AddRange(new byte[] { 0x51, 0x04, 0xED, 0x00 });
				sendBuf.AddRange(MBus.DateTimeToDtF(curTime)); // дата + время

				if (!mBus.ReadOk(104, 0x53, sendBuf.ToArray(), true))
				{
					throw new NoMessageException();
				}
			}
			catch (Exception e)
			{
				throw WWErrors.CatchException(e, true, true, (this.Capt + Properties.CommonResource.cMeterSyncError));
			}
		}

		/// <summary>
		/// Загрузка архивов за дни
		/// </summary>
		public override void LoadArchiveData()
		{
			// Text mode reads a ring of daily records. Reading is skipped when the last stored
			// date is today and the requested start is earlier. Field 5.1 of L50 holds
			// "slot;count", for example "0058;0060", which gives the current slot 0058 and a ring
			// of 60 records.
			WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveDataFromDevice, this);
			try
			{
				if (useWZU)
				{
					DateTime maxDate = GetLastDataQualityParam(idDevice, PortID, 5); // Последняя дата по ТИПу ИД=5
					DateTime nowDate = DateTime.Today;
					if (nowDate == maxDate && startDate.Date < nowDate)
					{
						WWErrors.ToConsole(Properties.CommonResource.cReadNotNeeded);
						return;
					}

					string info = readStringWZU("L50");
					if (!string.IsNullOrEmpty(info))
					{
						string[] arrstr = getByObis(info, "5.1").Split(new char[] { ';' });
						string currentDay = arrstr[0];
						int dayCount = int.Parse(arrstr[1]);

						DateTime readTime = maxDate;
						List<string> sqlComList = new List<string>();
						int iRead = 1;
						// If the current slot is no newer than the stored date, reading stops.
						// Otherwise the pointer moves forward by the number of missing days and
						// wraps around the ring. For example, slot 58 of 60 with 3 missing days
						// gives 61, which is above 59, so the pointer becomes "0001".
						string outInfo = readStringWZU("L51" + currentDay);
						if (!string.IsNullOrEmpty(outInfo) && outInfo.StartsWith("L51" + currentDay))
						{
							if (DateTime.TryParseExact(getByObis(outInfo, "9.36"), @"yyyy-MM-dd&HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out readTime))
							{
								if (readTime <= maxDate) // не нужно читать более старые данные - расчет дней
								{
									WWErrors.ToConsole(Properties.CommonResource.cReadNotNeeded);
									return;
								}
								else
								{
									int needDay = (int)(readTime - maxDate).TotalDays;
									if (needDay > dayCount)
									{
										needDay = dayCount;
									}

									int iCurDay = int.Parse(currentDay) + needDay;
									if (iCurDay > (dayCount - 1))
									{
										currentDay = (iCurDay - dayCount).ToString().PadLeft(4, '0');
									}
									else
									{
										currentDay = iCurDay.ToString().PadLeft(4, '0');
									}
								}
							}
						}
						else
						{
							return;
						}


                        // Walks the ring backwards one slot per read, wrapping from 0000 to
                        // dayCount-1. It keeps records dated between the stored date and today and
                        // stops at the first older or future record, a reply that does not echo
                        // the command, or after dayCount reads.
                        while (readTime <= nowDate) // новых данных нет - нет смысла переходить по кругу
						{
							outInfo = readStringWZU("L51" + currentDay);
							if (!string.IsNullOrEmpty(outInfo) && outInfo.StartsWith("L51" + currentDay))
							{
								if (DateTime.TryParseExact(getByObis(outInfo, "9.36"), @"yyyy-MM-dd&HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out readTime))
								{
									if (readTime >= maxDate && readTime <= nowDate) // только заполняем пропуски
									{
										if (useDump) WWErrors.ToConsole(Properties.CommonResource.logCalcAutoread + " " + readTime.ToString(MainVar.cDT));
										double dVal;
										// Each field is saved only when its value parses as a
										// number, and any unit after '*' is ignored. Energy is
										// scaled to Gcal and written both as a quality record and
										// as an AddToData row.
										if (getDoubleByObis(outInfo, "6.8", out dVal) != null) // Energy
										{
											dVal = Math.Round(dVal * koef2GCal, 6) ;

											sqlComList.Add(MainVar.GetQualityGrSQL(IdFider, readTime, 4773, dVal, 0, 0, 1));
											sqlComList.Add(MainVar.MakeExecSQL("AddToData", (string.Format("{0},'{1}',{2},1,1,8,4743,0,255,1,0", IdFider, readTime.ToString(MainVar.cDT), dVal))));
										}
										if (getDoubleByObis(outInfo, "6.26", out dVal) != null) // Volume
										{
											sqlComList.Add(MainVar.GetQualityGrSQL(IdFider, readTime, 4770, dVal, 0, 0, 1));
											sqlComList.Add(MainVar.MakeExecSQL("AddToData", (string.Format("{0},'{1}',{2},1,1,8,4740,0,255,1,0", IdFider, readTime.ToString(MainVar.cDT), dVal))));
										}
										if (getDoubleByObis(outInfo, "6.29", out dVal) != null) // Tub1
										{
											sqlComList.Add(MainVar.GetQualityGrSQL(IdFider, readTime, 4761, dVal, 0, 0, 1));
										}
										if (getDoubleByObis(outInfo, "6.28", out dVal) != null) // Tub2
										{
											sqlComList.Add(MainVar.GetQualityGrSQL(IdFider, readTime, 4762, dVal, 0, 0, 1));
										}
										if (getDoubleByObis(outInfo, "6.30", out dVal) != null) // Tdif
										{
											sqlComList.Add(MainVar.GetQualityGrSQL(IdFider, readTime, 4763, dVal, 0, 0, 1));
										}
										if (getDoubleByObis(outInfo, "6.4", out dVal) != null) // T
										{
											sqlComList.Add(MainVar.GetQualityGrSQL(IdFider, readTime, 4246, dVal, 1, 0, 1));
										}
										if (getDoubleByObis(outInfo, "6.27", out dVal) != null) // Interval in Vol_max 
										{
											sqlComList.Add(MainVar.GetQualityGrSQL(IdFider, readTime, 4154, dVal, 1, 0, 1));
										}
									}
									else
									{
										break;
									}
								}

								if (int.Parse(currentDay) <= 0)
								{
									currentDay = (dayCount - 1).ToString().PadLeft(4, '0');
								}
								else
								{
									currentDay = (int.Parse(currentDay) - 1).ToString().PadLeft(4, '0');
								}
								iRead++;

								if (iRead > dayCount) break; // прочитали все по кругу - выходим
							}
							else
							{
								break;
							}
						}

						// SQL runs, and the success flags are set, only when at least one record
						// was collected.
						if (sqlComList.Count > 0)
						{
							queryResult = sqlComList.ToArray();
							ExecSqls();
							base.ReadAuOK = true;
							GetAuOK = true;
						}
					}
					else
					{
						throw new NoMessageException();
					}
				}
				else
				{
					// M-Bus mode allows three tries per exchange and reports an empty archive as
					// NoMessageException.
					if (!loadArchive(3))
					{
						throw new NoMessageException();
					}
				}
			}
			catch (Exception e)
			{
				string s = Capt + ": " + Properties.CommonResource.logReadDataError + " "; ;
				throw WWErrors.CatchException(e, true, true, s);
			}
		}
		public override void LoadProfileData()
		{
			
		}

		/// <summary>
		/// Reading starts on the day after the last stored date when that date is later than
		/// startDate. Reading is skipped when the start date is today or later, or falls within the
		/// current month.
		/// </summary>
		bool loadArchive(int tryCnt = 1)
		{
			DateTime maxDate = GetLastDataQualityParam(this.idDevice, this.PortID, 5); // Последняя дата по ТИПу ИД=5

			if (maxDate > startDate)
			{
				maxDate = maxDate.Date.AddDays(1); // начинаем читать с след. дня - не потребуется заполнять перескоки при больших объемах
			}

			DateTime nowDate = DateTime.Today;
			if (maxDate >= nowDate || maxDate >= new DateTime(nowDate.Year,nowDate.Month,1)) // Нет смысла проверять
			{
				WWErrors.ToConsole(Properties.CommonResource.cReadNotNeeded);
				return true;
			}

			WWErrors.ToConsole(Properties.CommonResource.logReadnigMonth + " " + maxDate.ToString(MainVar.cDT), this);
			bool foundData = false;

			// Forces a fresh handshake at address 254, which selects the meter by serial number
			// and leaves Slave at 253.
			mBus.Slave = 254;

			handshake = false; // Принудительно устанавливает handshake = false Повтор handshake
			HandShake(Repeat);
			if (!handshake)
			{
				return false;
			}

			mBus.Slave = 253; // После подключения выбирается мастером  на медном кабеле!!!
			bool withCRC = true;
			if (!mBus.ReadOk(104, 0x53, new byte[] {0x50, 0xC0}, withCRC,tryCnt))
			{
				return false;
			}

			// Walks from 0x1880 to 0x1E40 in 128-byte steps, two 64-byte records per step, which
			// makes 12 block requests. Each block address is sent in BitConverter byte order.
			int startAddr = 6272;  // 0x1880
			ushort stopAddr = 7744;// 0x1E40; // 368 дней 

			int recordLenBytes = 0x40;
			int recordsCount = 2;

			List<string> sqlComList = new List<string>();

			int cntReadBlock = 1;
			for (ushort i = (ushort)startAddr; i <= stopAddr; i += (ushort)(recordLenBytes * recordsCount))
			{
				byte[] arrAddr = BitConverter.GetBytes(i);
				if (useDump) WWErrors.ToConsole(string.Format("Set read pointer {0:X4} cnt={1}",i,cntReadBlock));
				cntReadBlock++;

				// Records in the reply start at byte 0x18. Any reply that is not 154 bytes long
				// ends the whole walk.
				int readBytesCnt = 0x18;
				if (mBus.ReadOk(104, 0x53, new byte[] { 0x51, 0x03, 0xFD, 0x1F, arrAddr[0], arrAddr[1], (byte)(recordLenBytes * recordsCount) }, withCRC,tryCnt))
				{
					Thread.Sleep((int)this.ReadTimeout / 20);

					byte[] buf = mBus.ReadData(16, 0x7B,null,withCRC,tryCnt);
					// A lone 0xE5 means the block is not ready yet, so the read is repeated once
					// after ReadTimeout/10.
					if (buf != null && buf.Length == 1 && buf[0] == 0xE5)
					{
						Thread.Sleep((int)this.ReadTimeout / 10);
						buf = mBus.ReadData(16, 0x7B, null, withCRC, tryCnt);
					}

					if (buf == null || buf.Length != 154)
					{
						break;
					}

					foundData = true;
					int numRec = 1; // счетчик записей
					while (true)
					{
						// The record's date is moved one day forward. Only records from maxDate
						// through tomorrow are stored, with energy scaled to Gcal and volume
						// stored as read.
						DateTime d1 = MBus.DtG2Date(buf, readBytesCnt, false);
						d1 = d1.Date.AddDays(1);
						if (useDump) WWErrors.ToConsole("Get date " + d1.ToString(MainVar.cDT));

						// день в котором читаем
						if (d1 >= maxDate && d1 <= DateTime.Today.AddDays(1))
						{
							double a4713 = MBus.IntFromBCD(buf, readBytesCnt + 2, 4); //Energy
							int v1 = MBus.IntFromBCD(buf, readBytesCnt + 2 + 4, 4); // Volume (16 разрядов)
							int v2 = MBus.IntFromBCD(buf, readBytesCnt + 2 + 8, 4); // Volume (16 разрядов)
							int a4770 = MBus.IntFromBCD(buf, readBytesCnt + 2 + 12, 4); //Volume
							int t1 = MBus.IntFromBCD(buf, readBytesCnt + 2 + 16, 4);
							int t2 = MBus.IntFromBCD(buf, readBytesCnt + 2 + 20, 4);
							int hourCng = MBus.IntFromBCD(buf, readBytesCnt + 49, 2);

							a4713 = Math.Round(a4713 * koef2GCal, 6);
							
							sqlComList.Add(MainVar.GetQualityGrSQL(idFider, d1.Date, 4773, a4713, 0, 0, 1));
							sqlComList.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,8,4743,0,255,1,0", IdFider, d1.ToString(MainVar.cDT), a4713)));

							sqlComList.Add(MainVar.GetQualityGrSQL(idFider, d1.Date, 4770, a4770, 0, 0, 1));
							sqlComList.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,8,4740,0,255,1,0", IdFider, d1.ToString(MainVar.cDT), a4770)));

							if (numRec >= recordsCount) // если только 1 Запись за блок
							{
								break; // к следующей группе записей
							}
							else
							{
								numRec++;
								readBytesCnt += recordLenBytes;
							}
						}
						else
						{
							// A skipped record moves the offset 64 bytes. Starting from 24, it
							// becomes 88 and then 152, which exceeds 128 and moves the walk to the
							// next block.
							readBytesCnt += recordLenBytes;
							if (readBytesCnt > (recordLenBytes * recordsCount))
							{
								break; // к следующей группе записей
							}
							else
							{
								numRec++;
								continue;
							}
						}
					}
				}
			}

			if (sqlComList.Count > 0)
			{
				queryResult = sqlComList.ToArray();
				ExecSqls();
				GetAuOK = true;
			}
		
			return foundData;
		}

		/// <summary>
		/// Concatenates the low hex digit of each byte and parses the result as hex. For example,
		/// bytes 31 32 33 34 35 give "12345", which is 0x12345.
		/// </summary>
		int bcdAddrToInt(byte[] buf, int start, int len = 5)
		{
			string str = string.Empty;
			for (int i = 0; i < len; i++)
			{
				str += buf[start + i].ToString("X2").Substring(1, 1);
			}
			return int.Parse(str, System.Globalization.NumberStyles.HexNumber);
		}

		/// <summary>
		/// Addition binds tighter than the shift, so the result is (value + offset) &lt;&lt; 4 as
		/// four bytes; for example, 0x12 with offset 1 gives 0x130.
		/// </summary>
		byte[] AddrAdd(byte[] buf, int start, int offset)
		{
			return BitConverter.GetBytes(bcdAddrToInt(buf, start) + offset << 4);
		}

		/// <summary>
		/// Загрузка текущих значений
		/// </summary>
		public override void LoadCurrent()
		{
			// Text mode turns each numeric field into an AddToData row stamped with the current
			// time, with energy scaled to Gcal. M-Bus mode writes a quality record for each valid
			// parameter with a positive id. ExecSqls runs even when the list is empty.
			WWErrors.ToConsole((Properties.CommonResource.logReadCurrentData), this);
			try
			{
				List<string> list = new List<string>();

				if (useWZU)
				{
					if(string.IsNullOrEmpty(CurrData))
					{
						throw new Exception(Properties.CommonResource.logErrorReadCurrData);
					}

					double dVal;
					DateTime curTime = DateTime.Now;
					if (getDoubleByObis(CurrData, "6.8", out dVal) != null) // Energy
					{
						list.Add(MainVar.MakeExecSQL("AddToData",
							idFider.ToString() + ",'" +
							curTime.ToString(MainVar.cDTime) + "'," +
							Math.Round((dVal * koef2GCal),6).ToString() + ",1,1," +
							4713.ToString() + ",7,0,255,100,0")); // MODE
					}

					if (getDoubleByObis(CurrData, "6.26", out dVal) != null) // Volume
					{
						list.Add(MainVar.MakeExecSQL("AddToData",
							idFider.ToString() + ",'" +
							curTime.ToString(MainVar.cDTime) + "'," +
							dVal.ToString() + ",1,1," +
							4710.ToString() + ",7,0,255,100,0")); // MODE
					}

					if (getDoubleByObis(CurrData, "6.29", out dVal) != null) // Tub1
					{
						list.Add(MainVar.MakeExecSQL("AddToData",
							idFider.ToString() + ",'" +
							curTime.ToString(MainVar.cDTime) + "'," +
							dVal.ToString() + ",1,1," +
							4701.ToString() + ",7,0,255,100,0")); // MODE
					}

					if (getDoubleByObis(CurrData, "6.28", out dVal) != null) // Tub2
					{
						list.Add(MainVar.MakeExecSQL("AddToData",
							idFider.ToString() + ",'" +
							curTime.ToString(MainVar.cDTime) + "'," +
							dVal.ToString() + ",1,1," +
							4702.ToString() + ",7,0,255,100,0")); // MODE
					}

					if (getDoubleByObis(CurrData, "6.30", out dVal) != null) // Tdif
					{
						list.Add(MainVar.MakeExecSQL("AddToData",
							idFider.ToString() + ",'" +
							curTime.ToString(MainVar.cDTime) + "'," +
							dVal.ToString() + ",1,1," +
							4703.ToString() + ",7,0,255,100,0")); // MODE
					}

					if (getDoubleByObis(CurrData, "6.31", out dVal) != null) // I
					{
						list.Add(MainVar.MakeExecSQL("AddToData",
						idFider.ToString() + ",'" +
						curTime.ToString(MainVar.cDTime) + "'," +
						dVal.ToString() + ",1,1," +
						4208.ToString() + ",7,0,255,100,0")); // MODE
					}

					if (getDoubleByObis(CurrData, "6.4", out dVal) != null) // T
					{
						list.Add(MainVar.MakeExecSQL("AddToData",
						idFider.ToString() + ",'" +
						curTime.ToString(MainVar.cDTime) + "'," +
						dVal.ToString() + ",1,1," +
						4230.ToString() + ",7,0,255,100,0")); // MODE
					}

					if (getDoubleByObis(CurrData, "6.27", out dVal) != null) // Интервал
					{
						list.Add(MainVar.MakeExecSQL("AddToData",
						idFider.ToString() + ",'" +
						curTime.ToString(MainVar.cDTime) + "'," +
						dVal.ToString() + ",1,1," +
						4022.ToString() + ",7,0,255,100,0")); // MODE
					}
				}
				else
				{
					if (!ReadCurrentVal())
					{
						throw new Exception(Properties.CommonResource.logErrorReadCurrData);
					}

					DateTime curTime = DateTime.Now;
					foreach (ParamDescr curPar in CurentParams)
					{
						if (curPar.isValid && curPar.idParamInDB > 0)
						{
							list.Add(MainVar.GetQualityGrSQL(idFider, curTime, curPar.idParamInDB, curPar.value, 0, 0, 1));
						}
					}
				}
				queryResult = list.ToArray();
				ExecSqls();
			}
			catch (Exception ex)
			{
				String s = Capt + ": " + Properties.CommonResource.logErrorReadCurrData;
				throw WWErrors.CatchException(ex, true, true, s);
			}
		}

		public override void LoadEnergyParam()
		{
		}

		public override void LoadLogEventData()
		{
		}

		public override void SetConnectParameters()
		{
		}

		#region служебные функции

		/// <summary>
		/// The byte sum wraps modulo 256; for example, 0xF0 + 0x20 gives 0x10.
		/// </summary>
		byte getCrc(byte[] buf,  int start, int len)
		{
			if (buf == null) return 0;
			byte result = 0;

			for (int i = start; i < (start+len); i++)
			{
				result += buf[i];
			}

			return result;
		}

		/// <summary>
		/// A frame must start with 0x02 and have 0x03 as its second-to-last byte. Its last byte
		/// must equal the sum of the bytes from index 1 through that 0x03.
		/// </summary>
		bool checkCRC(byte[] a)
		{
			return a.Length > 3 && a[0] == 0x02 && (a[a.Length - 2] == 0x03 && a[a.Length - 1] == getCrc(a, 1, a.Length - 2));
		}

		/// <summary>
		/// Returns the text between the first "obis(" and the next ')', so "6.8" in
		/// "6.8(123.4*MWh)" gives "123.4*MWh". The result is empty when the field is missing or its
		/// parentheses are empty.
		/// </summary>
		string getByObis(string data, string obis)
		{
			if (string.IsNullOrEmpty(data) || string.IsNullOrEmpty(obis)) return "";

			int i = data.IndexOf(obis + "(");
			if (i >= 0)
			{
				int j = i + obis.Length + 1;
				int endIndex = data.IndexOf(')', j);

				if (endIndex > j)
				{
					return data.Substring(j, endIndex - j);
				}
			}

			return "";
		}


		/// <summary>
		/// Splits at the last '*' when one follows the first character and swaps '.' for the
		/// current culture's decimal separator. "123.4*MWh" gives d = 123.4 and returns "mwh". A
		/// failed parse gives d = 0 and returns null, which callers test for.
		/// </summary>
		string getDoubleByObis(string data, string obis,out double d)
		{
			try
			{
				string val = getByObis(data, obis);
				
				string unitStr = "";
				int astrPos = val.LastIndexOf('*');
				if (astrPos > 0)
				{
					unitStr = val.Substring(astrPos + 1).ToLower();
					val = val.Substring(0, astrPos);
				}

				if ((System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator != "."))
				{
					val = val.Replace(".", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
				}

				if (double.TryParse(val, out d))
				{
					return unitStr;
				}
			}
			catch { }

			d = 0;
			return null;
		}

		/// <summary>
		/// Sends the command with CRLF. The first byte is read with the full timeout, then single
		/// bytes with a fifth of it until 0x03, then one checksum byte. A read exception stops
		/// collection, and the partial bytes are checked as they are.
		/// </summary>
		string readStringWZU(string cmd)
		{
			List<byte> bufInfo = new List<byte>();
			byte[] b = System.Text.Encoding.UTF8.GetBytes(cmd + "\r\n");
			byte[] buffer = new byte[1];
			this.comPort.Write(this.WriteTimeout, 0, b);
			if (this.useDump) WWErrors.ToConsole("S-> " + cmd);

			try
			{
				this.comPort.Read(this.ReadTimeout, buffer, 1, false);
				bufInfo.Add(buffer[0]);
				do
				{
					this.comPort.Read(this.ReadTimeout / 5, buffer, 1, false);
					bufInfo.Add(buffer[0]);
				}
				while (buffer[0] != 0x03);
				this.comPort.Read(this.ReadTimeout / 5, buffer, 1, false);
				bufInfo.Add(buffer[0]);
			}
			catch { }

			if (this.useDump) WWErrors.ToConsole("R<- " + BitConverter.ToString(bufInfo.ToArray()));

			byte[] answer = bufInfo.ToArray();

			if (answer.Length == 0)
			{
				WWErrors.ToConsole(Properties.CommonResource.cNoDataCommand + cmd.TrimEnd('\r', '\n') + ")");
				return "";
			}
			if (checkCRC(answer))
			{
				// The payload excludes the leading 0x02, the 0x03 and the checksum byte, and
				// trailing CR, LF and '!' characters are trimmed.
				string res = System.Text.Encoding.ASCII.GetString(
					answer, 1, answer.Length - 3).TrimEnd('\r', '\n', '!');
				if (this.useDump) WWErrors.ToConsole("R<- " + res);
				return res;
			}
			else
			{
				WWErrors.ToConsole(Properties.CommonResource.cCrcError);
			}

			return "";
		}

		#endregion
	}
}
