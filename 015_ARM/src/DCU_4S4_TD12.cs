/*
 * Drives a data concentrator over DLMS/COSEM and reaches the meters behind it through a gateway
 * action that wraps each meter request. It stores daily billing values, load profiles and quality
 * readings through AddToData and AddToQuality SQL calls. HandShake must run first: it reads the
 * concentrator serial, pulls the concentrator's meter table and matches it by serial against the
 * meters configured in the database, filling MeterList, which every reader walks. Each request is
 * framed by Write_, answered through GetBuffer, which also joins multi-block replies, and decoded
 * by CreateHT into the shared HT table; callers must read HT before the next request overwrites
 * it. Per-meter capture layouts are read once and cached as meter parameters, and a second group
 * of methods adds or links meters in the database and configuration tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ARM
{
	/// <summary>
	/// Uses the inherited comPort, timeouts, useDump, handshake flag, PortID, idFider and the SQL
	/// helpers, so these must be set up by the base constructor before any request is sent.
	/// </summary>
	public class DCU_4S4_TD12 : MeterDevice
	{
		private static byte ClientLVL = (byte)67;

		/// <summary>
		/// Holds the decoded values of the last reply, keyed 0, 1, 2 in wire order. CreateHT clears
		/// it on every call, and GetMeterData refills it with the inner reply, so a caller must
		/// finish reading it before the next request.
		/// </summary>
		private readonly Hashtable HT = new Hashtable();

		/// <summary>
		/// Selects the 8-byte wrapper framing in GetBuffer. When false, frames are read from a 0x7E
		/// flag with a 12-bit length instead.
		/// </summary>
		private bool useNetwork = true;
		/// <summary>
		/// Meters actually polled, filled by HandShake from the concentrator table joined with
		/// BaseMeterList; every Load method iterates it.
		/// </summary>
		List<sMeter> MeterList = new List<sMeter>();
		/// <summary>
		/// Rows read from the database for meters linked to this concentrator; LoadMeterList clears
		/// and refills it on each call.
		/// </summary>
		List<sMeter> BaseMeterList = new List<sMeter>();

		/// <summary>
		/// Destination address placed in every wrapper header by Write. It stays 0 when CallNum is
		/// empty and falls back to 106 when CallNum is not a valid ushort.
		/// </summary>
		private ushort DCUAddress;

		private const byte SNRM = 0x93;

		/// <summary>
		/// Placed in HT for a null data tag when CreateHT runs with useNull, so that positions
		/// inside records keep their index.
		/// </summary>
		private const ulong NO_DATA = 0xffffffffffffffff;

		/// <summary>
		/// Keys under which per-meter settings are cached in meterParam and saved with
		/// SetMeterParam; the capture layouts are stored as OBIS strings joined with '|'.
		/// </summary>
		public const string cMeter_Coef = "AP_4S4_Coef";
		public const string cMeter_BillConfig = "AP_4S4_Bill";
		public const string cMeter_ProfileInterval = "AP_4S4_ProfileInt";
		public const string cMeter_ProfileConfig = "AP_4S4_Profile";
		public const string cMeter_QualityConfig = "AP_4S4_Quality";

		/// <summary>
		/// Used only to print the type name when AddMeter logs a new meter; an idType with no
		/// member prints as its number.
		/// </summary>
		private enum e4S4MeterType
		{
			UNKNOWN = 0,

			// ТАЛ-15е
			TA15E = 164,

			// ТАЛ-25е
			TA25E = 165,
		}

		private byte nRClient = 0;

		/// <summary>
		/// Block number of the multi-block reply being collected. The setter wraps 8 back to 0, so
		/// the value stays in 0..7; GetBuffer resets it at the start of a fresh reply.
		/// </summary>
		private byte NRClient
		{
			get { return nRClient; }
			set
			{
				nRClient = value;
				if (nRClient == 8)
				{
					nRClient = 0;
				}
			}
		}

		private byte nSClient = 0;

		/// <summary>
		/// Wraps at 8 like NRClient, so it stays in 0..7; the TranID setter also writes its field
		/// directly.
		/// </summary>
		private byte NSClient
		{
			get { return nSClient; }
			set
			{
				nSClient = value;
				if (nSClient == 8)
				{
					nSClient = 0;
				}
			}
		}

		/// <summary>
		/// Taken from the network port's Active flag. When set, GetBuffer drops incoming 79-byte
		/// frames that start with 0xE6.
		/// </summary>
		private bool ServerMode;

		private byte tranID = 0;
		/// <summary>
		/// When the counter reaches 0x10, it wraps to 0 and the send counter is reset to 1.
		/// The byte 0x40+TranID therefore keeps the invoke id in its low four bits.
		/// </summary>
		private byte TranID
		{
			get { return tranID; }
			set
			{
				tranID = value;
				if (tranID == 0x10)
				{
					tranID = 0;
					nSClient = 1;
				}
			}
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="myRead">DataRow с описанием</param>
		/// <param name="con">Namespace Connection</param>
		public DCU_4S4_TD12(IDataReader myRead, Connect con)
			: base(myRead, con)
		{
			// The caption is the concentrator label followed by the serial column of the device
			// row.
			deviceType = 1;
			capt = Properties.CommonResource.cUSPD + " " + myRead["serial"];
			// An empty CallNum leaves DCUAddress at its default of 0, while a non-numeric one is
			// replaced by 106.
			if (myRead["CallNum"].ToString() != "")
			{
				if (!ushort.TryParse(myRead["CallNum"].ToString(), out DCUAddress))
				{
					DCUAddress = 106;
				}
			}
			// Reopen count 0 is passed to the network port, and ServerMode follows whether that
			// port is active.
			if (comPort is NetworkPort)
			{
				ServerMode = (comPort as NetworkPort).Active;
				(comPort as NetworkPort).SetReopenCount(0);
			}
		}

		/// <summary>
		/// Builds a fixed association request with the password's first eight characters placed
		/// inside it, each character cast to a byte. A password shorter than eight characters
		/// throws IndexOutOfRangeException, and an empty one is replaced by a fixed numeric
		/// default.
		/// </summary>
		private byte[] makeAssociation_Req(string pwd)
		{
			if (string.IsNullOrEmpty(pwd)) pwd = (88935860).ToString();
			return new byte[] {0x60, 0x36, 0xA1, 0x09, 0x06, 0x07, 0x60, 0x85, 0x74, 0x05, 0x08, 0x01, 0x01, 0x8A, 0x02, 0x07, 0x80, 0x8B, 0x07, 0x60, 0x85, 0x74, 0x05
				, 0x08, 0x02, 0x01, 0xAC, 0x0A, 0x80, 0x08, (byte)pwd[0], (byte)pwd[1], (byte)pwd[2], (byte)pwd[3], (byte)pwd[4], (byte)pwd[5], (byte)pwd[6], (byte)pwd[7], 0xBE
				, 0x10, 0x04, 0x0E, 0x01, 0x00, 0x00, 0x00, 0x06, 0x5F, 0x1F, 0x04, 0x00, 0xB9, 0x58, 0x02, 0x04, 0xB0
			};
		}

		/// <summary>
		/// Tries up to repeat times to read the concentrator serial; a failed or malformed reply
		/// only counts an attempt. If every attempt fails, the method returns with handshake still
		/// false and no exception. After a serial is read, the meter list is built once, and an
		/// empty result clears handshake again.
		/// </summary>
		public override void HandShake(int repeat)
		{
			if (handshake) return;

			int i = 0;
			try
			{
				byte[] buffer = null;
				ClearInputDataExt(true, true);
				// The counters are reset so that the first CreateQueryData call after this point
				// uses invoke id 1, giving the byte 0x41.
				NSClient = 0;
				NRClient = 0;
				TranID = 0;
				while (i < repeat)
				{
					try
					{
						// Reads attribute 2 of a class 1 object on the concentrator itself, sent
						// without the gateway wrapper; a single octet string is expected.
						Write(CreateQueryData(1, 2, "0.1.96.1.10.255"));

						buffer = GetBuffer(false, 0);
						CreateHT(buffer, false);
						if (HT.Count == 1 && HT[0] is byte[])
						{
							// The serial bytes are reversed and printed as hex, then parsed as a
							// decimal number. For example, 56 34 12 becomes "123456" and then
							// 123456; hex letters make TryParse fail, which sets MeterSerial to 0.
							byte[] ba = (byte[])((byte[])HT[0]).Clone();
							Array.Reverse(ba);
							string bs = BitConverter.ToString(ba).Replace("-", "");
							UInt64.TryParse(bs, out MeterSerial);
							WWErrors.ToConsole("{0}{1}", Properties.CommonResource.cMeterSerial, bs);
						}
						else
						{
							i++;
							continue;
						}
					}
					catch
					{
						i++;
						continue;
					}
					// The connection counts as up once the serial is read, even before the meter
					// list is known.
					handshake = true;

					// A later handshake keeps the MeterList built earlier and does not query the
					// concentrator table again.
					if (MeterList.Count != 0)
						break;
					if (GetMetersList() && LoadMeterList())
					{
						// Inner join on Serial: only meters both reported by the concentrator and
						// configured in the database remain. The database row is kept and gains
						// the logical name, rate count and decimals from the concentrator, and a
						// serial repeated in either list yields one entry per pair.
						MeterList = BaseMeterList.Join(MeterList, base_meter => base_meter.Serial, dcu_meter => dcu_meter.Serial,
							(base_meter, dcu_meter) =>
							{
								base_meter.LName = dcu_meter.LName;
								base_meter.NumberOfRates = dcu_meter.NumberOfRates;
								base_meter.Decimals = dcu_meter.Decimals;
								return base_meter;
							}
						).ToList();
						if (useDump)
							WWErrors.ToConsole("Work meters count={0}", MeterList.Count);
					}
					else
						MeterList.Clear();
					// With no matching meter the handshake is undone, so the next call starts
					// over.
					if (MeterList.Count != 0)
						break;
					WWErrors.ToConsole(Properties.CommonResource.logNoMeterForReq);
					handshake = false;
					return;
				}
			}
			catch (Exception ex)
			{
				throw WWErrors.CatchException(ex, true, true, Properties.CommonResource.cConnectionError2);
			}
		}

		/// <summary>
		/// Reads the concentrator's meter table and appends one sMeter per active record to
		/// MeterList without clearing it first. It returns true only if MeterList ends non-empty,
		/// and false on any exception.
		/// </summary>
		private bool GetMetersList()
		{
			if (useDump)
				WWErrors.ToConsole("Get meters list...");
			try
			{
				Write(CreateQueryData(1, 2, "0.1.128.1.1.255"));
				byte[] buffer = GetBuffer(false, 0);
				CreateHT(buffer, true);
				// Each table record flattens to 17 HT slots. Nulls are kept as NO_DATA because
				// CreateHT runs with useNull, so slot offsets stay fixed: slot 5 is the logical
				// name, 6 the rate count, 7 the decimals and 15 the activity flag. Slots 6, 7 and
				// 15 are cast straight to byte, so they must decode as uint8 or enum.
				int rec_size = 17;
				if (HT.Count >= rec_size)
				{
					for (int i = 0; i < HT.Count; i += rec_size)
					{
						// Records whose slot 15 is zero are skipped.
						if ((byte)HT[i + 15] != 0)
						{
							UInt64 num, result;
							// The serial is the logical name printed as hex in wire order and read
							// as decimal, so 00 00 12 34 56 78 gives 12345678. A name that is not
							// all decimal digits gives serial 0, which then matches no database
							// row in the join.
							num = UInt64.TryParse(BitConverter.ToString((byte[])HT[i + 5]).Replace("-", ""), out result) ? result : 0;
							sMeter sm = new sMeter();
							sm.LName = (byte[])HT[i + 5];
							sm.Serial = num;
							sm.NumberOfRates = (byte)HT[i + 6];
							sm.Decimals = (byte)HT[i + 7];
							MeterList.Add(sm);
							if (useDump)
								WWErrors.ToConsole("Get meter, serial={0}", sm.Serial);
						}
					}
					if (useDump)
						WWErrors.ToConsole("Meters count={0}", MeterList.Count);
				}
			}
			catch (Exception e)
			{
				WWErrors.ToConsole("GetMetersList exception: {0}", e.Message);
				return false;
			}
			return MeterList.Count > 0;
		}

		/// <summary>
		/// Loads the meters linked to this concentrator into BaseMeterList and returns true only
		/// when at least one row was read; any exception is logged and gives false.
		/// </summary>
		bool LoadMeterList()
		{
			try
			{
				BaseMeterList.Clear();
				// Each need flag comes from t_schetextparam for this port, keyed by idtable, and
				// defaults to 1 when no row exists; meterInt is the value of the meter's sp_grcom
				// group. Only meters with no dt_end are loaded.
				string strSql = string.Format(@"select l.*,m.idSchet,m.serial,m.idtypeschet,
 coalesce(p1.active,1) as needAu,
 coalesce(p5.active,1) as needCur,
 coalesce(p2.active,1) as needReadGN,
 coalesce(p6.active,1) as needReadGP,
 coalesce(p3.active,1) as needEvent, 
 coalesce(p7.active,1) as needGrParam,
 g.value as meterInt
from t_FiderLink l, sp_grcom g, t_schet m
 left join t_schetextparam p1 on m.idschet=p1.idschet and p1.idtable=1 and p1.idport={0}
 left join t_schetextparam p5 on m.idschet=p5.idschet and p5.idtable=5 and p5.idport={0}
 left join t_schetextparam p2 on m.idschet=p2.idschet and p2.idtable=2 and p2.idport={0}
 left join t_schetextparam p6 on m.idschet=p6.idschet and p6.idtable=6 and p6.idport={0}
 left join t_schetextparam p3 on m.idschet=p3.idschet and p3.idtable=3 and p3.idport={0}
 left join t_schetextparam p7 on m.idschet=p7.idschet and p7.idtable=7 and p7.idport={0}
where l.idMaster={1} and m.idFiders=l.idSlave and m.dt_end is null and g.idgrcom=m.idgrcom",
					PortID, idFider);
				// When SubDevices is set, the list is narrowed to the fiders of the listed meter
				// ids.
				if (SubDevices != null)
					strSql += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
				IDbConnection dbCon = DBToolKit.OpenConnection(DBToolKit.sqlConn);
				IDataReader trd = SQLQuery.Select(strSql, dbCon, true);
				while (trd.Read())
				{
					BaseMeterList.Add(new sMeter()
					{
						Serial = Convert.ToUInt64(trd["serial"]),
						idType = Convert.ToInt32(trd["idtypeschet"]),
						needAu = trd["needAu"].ToString() == "1",
						needCur = trd["needCur"].ToString() == "1",
						needReadGN = trd["needReadGN"].ToString() == "1",
						needReadGP = trd["needReadGP"].ToString() == "1",
						needEvent = trd["needEvent"].ToString() == "1",
						needGrParam = trd["needGrParam"].ToString() == "1",
						idSlave = Convert.ToInt32(trd["idSlave"]),
						idSchet = Convert.ToInt32(trd["idSchet"]),
						meterInt = Convert.ToInt32(trd["meterInt"])
					});
				}
				trd.Close();
				return BaseMeterList.Count > 0;
			}
			catch (Exception ex)
			{
				WWErrors.ToConsole("LoadMeterList exception: " + ex.Message);
				return false;
			}
		}

		/// <summary>Метод, запрашивающий время на УСПД</summary>
		/// <returns>Считанное время.
		/// Если время не считано (произошла ошибка, например), возвращает нулевое время 01.01.0001 00:00</returns>
		public override DateTime GetTime()
		{
			// The zero DateTime is both the result on a missing reply and the base that GetDT uses
			// to fill wildcard year, month and day.
			DateTime dt = new DateTime(0);
			try
			{
				// Reads attribute 2 of the clock object (class 8) directly on the concentrator.
				Write(CreateQueryData(8, 2, "0.0.1.0.0.255"));
				byte[] buffer = GetBuffer(false, 0);
				CreateHT(buffer, false);
				if (HT.Count == 1)
				{
					// A reply that does not decode to exactly one value leaves the zero time in
					// place.
					dt = GetDT(dt, (byte[])HT[0]);
				}
			}
			catch (Exception e)
			{
				throw WWErrors.CatchException(e, true, true, Capt + ": " + Properties.CommonResource.logUspdRequestTimeReadError);
			}
			return dt;
		}

		/// <summary> Метод, устанавливающий время на УСПД</summary>
		/// <param name="newTime">Время для установки</param>
		public override void SetTime(DateTime newTime)
		{
		}

		/// <summary> Чтение архивных данных УСПД</summary>
		public override void LoadArchiveData()
		{
			WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveData, this);
			// Only meters with needAu set are read. A meter with no cached or readable billing
			// layout is logged and skipped.
			foreach (sMeter ms in MeterList)
			{
				if (!ms.needAu)
					continue;
				List<string> meterItems = null;
				// A cached layout is used as stored; it is read from the meter only when the cache
				// is missing or empty.
				if (ms.meterParam.Contains(cMeter_BillConfig) && !string.IsNullOrEmpty(ms.meterParam[cMeter_BillConfig].ToString()))
				{
					meterItems = ms.meterParam[cMeter_BillConfig].ToString().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
				}
				else
				{
					// Attribute 3 of a profile (class 7) lists its capture objects. Every octet
					// string in that reply is taken as a logical name and turned into an OBIS
					// string, and duplicates are dropped in first-seen order.
					if (GetMeterData(7, 3, "0.0.98.2.0.255", ms) && HT.Count > 0)
					{
						meterItems = new List<string>();
						for (int i = 0; i < HT.Count; i++)
						{
							if (HT[i] is byte[])
							{
								string obis = BytesToOBIS((byte[])HT[i]);
								if (!meterItems.Contains(obis))
									meterItems.Add(obis);
							}
						}
						// The layout is saved so later runs skip the gateway request.
						SetMeterParam(cMeter_BillConfig, string.Join("|", meterItems), ms.idSchet);
					}
				}
				if (meterItems == null || meterItems.Count == 0)
				{
					WWErrors.ToConsole("{0} Error: No billing profile config", ms.Serial);
					continue;
				}
				if (useDump)
					WWErrors.ToConsole("{0} Billing profile obis: {1}", ms.Serial, string.Join(" ", meterItems));
				// Reading starts the day after the last stored billing day and stops after today.
				// If the last stored day is today or later, nothing is requested.
				DateTime firstDate = GetLastDataBillingV2(ms.idSchet, PortID);
				firstDate = firstDate.AddDays(1);
				if (firstDate > DateTime.Today)
				{
					if (useDump)
						WWErrors.ToConsole("{0} {1} : {2}", Properties.CommonResource.cMeter, ms.Serial, string.Format(Properties.CommonResource.cDailyReadNotNeed, firstDate.AddDays(-1).ToString(MainVar.cDT)));
					continue;
				}
				List<string> list = new List<string>();
				List<byte> sendData = new List<byte>();
				WWErrors.ToConsole(ms.Serial + " " + string.Format(Properties.CommonResource.logReadAutoreadFrom, ms.Serial, firstDate.ToString(MainVar.cDT)));
				// One request per day. A short or empty reply moves on to the next day, while a
				// reply for another meter stops this meter entirely.
				while (firstDate.Date <= DateTime.Today)
				{
					byte[] arrDT = new byte[12];
					// The date sent is the day before firstDate, while the stored timestamp comes
					// from the reply.
					DateToBytes(arrDT, 0, firstDate.AddDays(-1));
					sendData.Clear();
					// Reads attribute 2 of a concentrator object with selective access: the
					// request carries the date-time and a structure holding the meter's logical
					// name.
					sendData.AddRange(CreateQueryData(1, 2, "0.1.128.1.16.255", 1));
					sendData.AddRange(HexToBytes("01 02 02 19"));
					sendData.AddRange(arrDT);
					sendData.AddRange(HexToBytes("02 01 09 06"));
					sendData.AddRange(ms.LName);
					Write(sendData.ToArray());
					byte[] buffer = GetBuffer(false, 0);
					// Replies of 14 bytes or fewer are treated as carrying no record.
					if (buffer.Length <= 14)
					{
						WWErrors.ToConsole(ms.Serial + " " + Properties.CommonResource.cNoData);
						firstDate = firstDate.AddDays(1);
						continue;
					}
					CreateHT(buffer, true);
					if (HT.Count <= 1)
					{
						WWErrors.ToConsole(ms.Serial + " " + Properties.CommonResource.cNoData);
						firstDate = firstDate.AddDays(1);
						continue;
					}
					// The first value must be the meter's logical name in the same byte order as
					// ms.LName; here, unlike GetMeterData, it is not reversed.
					if (!((byte[])HT[0]).SequenceEqual(ms.LName))
					{
						WWErrors.ToConsole("Error: Get data from another meter: " + BitConverter.ToString((byte[])HT[0]).Replace("-", ""));
						break;
					}
					// Slot 2 holds the record's date-time, and wildcard date fields are filled
					// from firstDate.
					DateTime dt = GetDT(firstDate, (byte[])HT[2]);
					int i = 1000;
					double? sumPe = null, sumPg = null;
					// meterItems[k] lines up with HT[k + 2], so the loop from slot 3 starts at
					// meterItems[1] and stops at whichever runs out first, the reply or the
					// layout.
					for (int hti = 3; hti < HT.Count && hti < meterItems.Count + 2; hti++)
					{
						byte[] bObis = ObisToArray(meterItems[hti - 2], 0, 0);
						// Only items whose fourth OBIS group is 8 and whose third group is at most
						// 8 are stored; all other captured values are ignored.
						if (bObis[3] == 8 && bObis[2] <= 8)
						{
							// Third groups 1 to 4 keep their number, while 5 to 8 become -1 to -4.
							// For example, 1.0.6.8.0.255 is stored with rate -2.
							int rate = bObis[2] > 4 ? 4 - bObis[2] : bObis[2];
							// The raw value is divided by 1000 no matter what Decimals the meter
							// reports. For example, 123456 becomes 123.456. A slot holding
							// NO_DATA, which is a ulong, is skipped.
							if (HT[hti] is ulong && (ulong)HT[hti] == NO_DATA)
								continue;
							double val = Convert.ToInt64((uint)HT[hti]) / (double)i;
							list.Add(MainVar.MakeExecSQL("AddToData", ms.idSlave.ToString() + ", '" + dt.ToString(MainVar.cDTime) + "', " + val.ToString() + ", 1,1," + rate.ToString() + ",8," + bObis[4].ToString() + ",255, 100,0"));
							// Groups 5 and 6 with fifth group 0 are summed into sumPe, and groups
							// 7 and 8 into sumPg. For example, raw 1500 under group 5 and raw 500
							// under group 6 give 1.5 + 0.5 = 2.0.
							if (bObis[2] == 5 || bObis[2] == 6)
							{
								if (bObis[4] == 0)
									sumPe = (sumPe ?? 0) + val;
							}
							if (bObis[2] == 7 || bObis[2] == 8)
							{
								if (bObis[4] == 0)
									sumPg = (sumPg ?? 0) + val;
							}
						}
					}
					// The summed value is written as group 3 or group 4 only when the meter did
					// not capture that total itself, so a captured total is never stored twice.
					if (sumPe.HasValue && !meterItems.Contains("1.0.3.8.0.255"))
					{
						list.Add(MainVar.MakeExecSQL("AddToData", ms.idSlave.ToString() + ", '" + dt.ToString(MainVar.cDTime) + "', " + sumPe.Value.ToString() + ", 1,1,3,8,0,255, 100,0"));
					}
					if (sumPg.HasValue && !meterItems.Contains("1.0.4.8.0.255"))
					{
						list.Add(MainVar.MakeExecSQL("AddToData", ms.idSlave.ToString() + ", '" + dt.ToString(MainVar.cDTime) + "', " + sumPg.Value.ToString() + ", 1,1,4,8,0,255, 100,0"));
					}
					// Rows are written after every day, so a later failure keeps the days already
					// stored.
					if (list.Count > 0)
					{
						queryResult = list.ToArray();
						ExecSqls();
						GetAuOK = true;
						list.Clear();
					}
					firstDate = firstDate.AddDays(1);
				}
			}
		}

		/// <summary> Чтение профиля нагрузки УСПД</summary>
		public override void LoadProfileData()
		{
			WWErrors.ToConsole(Properties.CommonResource.logLoadProfileData, this);
			// Only meters with needReadGN or needReadGP are read, and only when the profile period
			// in minutes matches the meterInt configured in the database.
			foreach (sMeter ms in MeterList)
			{
				if (!ms.needReadGN && !ms.needReadGP)
					continue;
				int interval = 0;
				if (ms.meterParam.Contains(cMeter_ProfileInterval) && !string.IsNullOrEmpty(ms.meterParam[cMeter_ProfileInterval].ToString()))
				{
					// A cached interval is parsed with int.Parse, so a non-numeric cache value
					// throws and ends the whole loop.
					interval = int.Parse(ms.meterParam[cMeter_ProfileInterval].ToString());
				}
				else if (GetMeterData(7, 4, "1.0.99.1.0.255", ms) && HT.Count > 0)
				{
					// Attribute 4 of the profile gives the capture period in seconds, so 1800
					// becomes 30 minutes. If neither the cache nor the meter gives a value, the
					// interval stays 0 and the meter is skipped unless meterInt is also 0.
					interval = (int)((uint)HT[0] / 60);
					SetMeterParam(cMeter_ProfileInterval, interval.ToString(), ms.idSchet);
				}
				if (useDump)
					WWErrors.ToConsole("{0} Load profile interval: {1}", ms.Serial, interval);
				if (ms.meterInt != interval)
				{
					WWErrors.ToConsole("{0} {1}", ms.Serial, string.Format(Properties.CommonResource.cWrongInterval2, interval, ms.meterInt));
					continue;
				}
				List<string> meterItems = null;
				if (ms.meterParam.Contains(cMeter_ProfileConfig) && !string.IsNullOrEmpty(ms.meterParam[cMeter_ProfileConfig].ToString()))
				{
					meterItems = ms.meterParam[cMeter_ProfileConfig].ToString().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
				}
				else
				{
					if (GetMeterData(7, 3, "1.0.99.1.0.255", ms) && HT.Count > 0)
					{
						meterItems = new List<string>();
						for (int i = 0; i < HT.Count; i++)
						{
							if (HT[i] is byte[])
							{
								string obis = BytesToOBIS((byte[])HT[i]);
								if (!meterItems.Contains(obis))
									meterItems.Add(obis);
							}
						}
						SetMeterParam(cMeter_ProfileConfig, string.Join("|", meterItems), ms.idSchet);
					}
				}
				if (meterItems == null || meterItems.Count == 0)
				{
					WWErrors.ToConsole("{0} Error: No billing profile config", ms.Serial);
					continue;
				}
				if (useDump)
					WWErrors.ToConsole("{0} Load profile obis: {1}", ms.Serial, string.Join(" ", meterItems));
				// Reading starts at the last stored profile time and continues in fixed windows
				// until the window start passes the current time.
				DateTime firstDate = GetLastDataGrPokazV2(ms.idSchet, PortID);
				if (firstDate > DateTime.Now)
				{
					if (useDump)
						WWErrors.ToConsole("{0} {1}", ms.Serial, Properties.CommonResource.logLoadProfileDataNotNeed);
					continue;
				}
				List<string> list = new List<string>();
				List<byte> sendData = new List<byte>();
				WWErrors.ToConsole(ms.Serial + " " + string.Format(Properties.CommonResource.logReadProfileDbFrom, ms.Serial, firstDate.ToString(MainVar.cDTime)));
				// Each request covers three hours.
				int hopInterval = 3;
				while (firstDate <= DateTime.Now)
				{
					byte[] arrDTS = new byte[12];
					DateToBytes(arrDTS, 0, firstDate);
					byte[] arrDTE = new byte[12];
					// The window end is one interval before the next window start. For example,
					// with meterInt 30 and a start of 00:00, the end is 02:30, which covers six
					// records, and the next window starts at 03:00.
					DateToBytes(arrDTE, 0, firstDate.AddHours(hopInterval).AddMinutes(-ms.meterInt));
					sendData.Clear();
					// Reads the profile buffer with range selective access: a fixed range header,
					// then the two 12-byte bounds and the meter's logical name.
					sendData.AddRange(CreateQueryData(7, 2, "1.0.99.1.0.255", 1));
					sendData.AddRange(HexToBytes("01 02 04 02 04 10 00 08 09 06 00 00 01 00 00 FF 0F 02 12 00 00 09 18"));
					sendData.AddRange(arrDTS);
					sendData.AddRange(arrDTE);
					sendData.AddRange(HexToBytes("02 01 09 06"));
					sendData.AddRange(ms.LName);
					Write(sendData.ToArray());
					byte[] buffer = GetBuffer(false, 0);
					if (buffer.Length <= 14)
					{
						WWErrors.ToConsole(ms.Serial + " " + Properties.CommonResource.cNoData);
						firstDate = firstDate.AddHours(hopInterval);
						continue;
					}
					CreateHT(buffer, true);
					if (HT.Count <= 1)
					{
						WWErrors.ToConsole(ms.Serial + " " + Properties.CommonResource.cNoData);
						firstDate = firstDate.AddHours(hopInterval);
						continue;
					}
					if (!((byte[])HT[0]).SequenceEqual(ms.LName))
					{
						WWErrors.ToConsole("Error: Get data from another meter: " + BitConverter.ToString((byte[])HT[0]).Replace("-", ""));
						break;
					}
					double i = 1000;
					// After the logical name in HT[0], records follow back to back with
					// meterItems.Count slots each, record j starting at 1 + j * Count. A partial
					// record at the end is dropped by the integer division.
					for (int j = 0; j < (HT.Count - 1) / meterItems.Count; j++)
					{
						DateTime dt = GetDT(firstDate, (byte[])HT[1 + j * meterItems.Count]);
						// The period number within the day counts from 1. For example, 14:30 with
						// 30-minute periods gives (14 * 60 + 30) / 30 + 1 = 30.
						int lp_num = (dt.Hour * 60 + dt.Minute) / ms.meterInt + 1;
						// The second slot of each record is cast straight to byte, so it must
						// decode as uint8 or enum.
						byte state = (byte)HT[2 + j * meterItems.Count];
						double? sumPe = null, sumPg = null;
						// Values start at layout index 2, after the date-time and status slots,
						// and sit at record offset hti.
						for (int hti = 2; hti < meterItems.Count; hti++)
						{
							byte[] bObis = ObisToArray(meterItems[hti], 0, 0);
							if (bObis[3] == 8 && bObis[2] <= 8)
							{
								int rate = bObis[2] > 4 ? 4 - bObis[2] : bObis[2];
								double val = Convert.ToInt64((uint)HT[1 + j * meterItems.Count + hti]) / i;
								// Profile rows use 30 in place of the billing 8, always pass 0 for
								// the fifth group, and pass the period number as the last
								// argument.
								list.Add(MainVar.MakeExecSQL("AddToData", ms.idSlave.ToString() + ", '" + dt.ToString(MainVar.cDTime) + "', " + val.ToString() + ", 1,1," + rate.ToString() + ",30,0,255,100," + lp_num.ToString()));
								if (bObis[2] == 5 || bObis[2] == 6)
								{
									if (bObis[4] == 0)
										sumPe = (sumPe ?? 0) + val;
								}
								if (bObis[2] == 7 || bObis[2] == 8)
								{
									if (bObis[4] == 0)
										sumPg = (sumPg ?? 0) + val;
								}
							}
						}
						if (sumPe.HasValue && !meterItems.Contains("1.0.3.8.0.255"))
						{
							list.Add(MainVar.MakeExecSQL("AddToData", ms.idSlave.ToString() + ", '" + dt.ToString(MainVar.cDTime) + "', " + sumPe.Value.ToString() + ", 1,1,3,30,0,255,100," + lp_num.ToString()));
						}
						if (sumPg.HasValue && !meterItems.Contains("1.0.4.8.0.255"))
						{
							list.Add(MainVar.MakeExecSQL("AddToData", ms.idSlave.ToString() + ", '" + dt.ToString(MainVar.cDTime) + "', " + sumPg.Value.ToString() + ", 1,1,4,30,0,255,100," + lp_num.ToString()));
						}
					}
					if (list.Count > 0)
					{
						queryResult = list.ToArray();
						ExecSqls();
						GetGrPOK = true;
						list.Clear();
					}
					firstDate = firstDate.AddHours(hopInterval);
				}
			}
		}

		public override void LoadEnergyParam()
		{
		}

		public override void LoadQualityParams()
		{
			WWErrors.ToConsole(Properties.CommonResource.cQualityRequest);
			// Only meters with needGrParam are read, through the same three-hour window loop as
			// the load profile but from profile 1.0.99.2.0.255.
			foreach (sMeter ms in MeterList)
			{
				if (!ms.needGrParam)
					continue;
				List<string> meterItems = null;
				if (ms.meterParam.Contains(cMeter_QualityConfig) && !string.IsNullOrEmpty(ms.meterParam[cMeter_QualityConfig].ToString()))
				{
					meterItems = ms.meterParam[cMeter_QualityConfig].ToString().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
				}
				else
				{
					if (GetMeterData(7, 3, "1.0.99.2.0.255", ms) && HT.Count > 0)
					{
						meterItems = new List<string>();
						for (int i = 0; i < HT.Count; i++)
						{
							if (HT[i] is byte[])
							{
								string obis = BytesToOBIS((byte[])HT[i]);
								if (!meterItems.Contains(obis))
									meterItems.Add(obis);
							}
						}
						SetMeterParam(cMeter_QualityConfig, string.Join("|", meterItems), ms.idSchet);
					}
				}
				if (meterItems == null || meterItems.Count == 0)
				{
					WWErrors.ToConsole("{0} Error: No quality profile config", ms.Serial);
					continue;
				}
				if (useDump)
					WWErrors.ToConsole("{0} Quality profile obis: {1}", ms.Serial, string.Join(" ", meterItems));
				DateTime firstDate = GetLastDataQualityParam(ms.idSchet, PortID);
				List<string> list = new List<string>();
				List<byte> sendData = new List<byte>();
				WWErrors.ToConsole(ms.Serial + " " + string.Format(Properties.CommonResource.logGetQualityParamsFromDb, ms.Serial, firstDate.ToString(MainVar.cDTime)));
				int hopInterval = 3;
				while (firstDate <= DateTime.Now)
				{
					byte[] arrDTS = new byte[12];
					DateToBytes(arrDTS, 0, firstDate);
					byte[] arrDTE = new byte[12];
					// The window end is fixed at ten minutes before the next window start,
					// whatever the meter's interval.
					DateToBytes(arrDTE, 0, firstDate.AddHours(hopInterval).AddMinutes(-10));
					sendData.Clear();
					sendData.AddRange(CreateQueryData(7, 2, "1.0.99.2.0.255", 1));
					sendData.AddRange(HexToBytes("01 02 04 02 04 10 00 08 09 06 00 00 01 00 00 FF 0F 02 12 00 00 09 18"));
					sendData.AddRange(arrDTS);
					sendData.AddRange(arrDTE);
					sendData.AddRange(HexToBytes("02 01 09 06"));
					sendData.AddRange(ms.LName);
					Write(sendData.ToArray());
					byte[] buffer = GetBuffer(false, 0);
					if (buffer.Length <= 14)
					{
						WWErrors.ToConsole(ms.Serial + " " + Properties.CommonResource.cNoData);
						firstDate = firstDate.AddHours(hopInterval);
						continue;
					}
					CreateHT(buffer, true);
					if (HT.Count <= 1)
					{
						WWErrors.ToConsole(ms.Serial + " " + Properties.CommonResource.cNoData);
						firstDate = firstDate.AddHours(hopInterval);
						continue;
					}
					if (!((byte[])HT[0]).SequenceEqual(ms.LName))
					{
						WWErrors.ToConsole("Error: Get data from another meter: " + BitConverter.ToString((byte[])HT[0]).Replace("-", ""));
						break;
					}
					// Records are laid out as in LoadProfileData, with the same handling of a
					// partial record at the end.
					for (int j = 0; j < (HT.Count - 1) / meterItems.Count; j++)
					{
						DateTime dt = GetDT(firstDate, (byte[])HT[1 + j * meterItems.Count]);
						byte state = (byte)HT[2 + j * meterItems.Count];
						for (int hti = 2; hti < meterItems.Count; hti++)
						{
							// Only OBIS strings known to getParamCode are stored. The raw value is
							// scaled by a power of ten, so 1.0.32.24.0.255 with raw 23015 gives
							// 23015 * 10^-2 = 230.15 under code 101.
							int paramCode = getParamCode(meterItems[hti]);
							if (paramCode > 0)
							{
								double val = (uint)HT[1 + j * meterItems.Count + hti] * Math.Pow(10, getParamScaler(meterItems[hti]));
								list.Add(MainVar.MakeExecSQL("AddToQuality", ms.idSlave.ToString() + ", '" + dt.ToString(MainVar.cDTime) + "', " + paramCode.ToString() + ", " + val.ToString()));
							}
						}
					}
					if (list.Count > 0)
					{
						queryResult = list.ToArray();
						ExecSqls();
						list.Clear();
					}
					firstDate = firstDate.AddHours(hopInterval);
				}
			}
		}

		public override void LoadLogEventData()
		{
		}

		/// <summary>
		/// Reports the relay state of the first meter in MeterList only. It returns 1 or 0 from a
		/// boolean reply, and -1 when there is no meter, no usable reply or an exception.
		/// </summary>
		public override int GetRelayState()
		{
			try
			{
				sMeter ms = MeterList.FirstOrDefault();
				if (ms == null)
					return -1;
				ms.relayState = null;
				// Reads attribute 2 of the class 70 object 0.0.96.3.10.255 on the meter through
				// the gateway.
				if (GetMeterData(70, 2, "0.0.96.3.10.255", ms) && HT.Count > 0)
				{
					// The state is also kept on the meter entry; it was cleared to null above so a
					// failed read does not leave an old value.
					ms.relayState = (bool)HT[0] ? 1 : 0;
					return ms.relayState.Value;
				}
				return -1;
			}
			catch (Exception e)
			{
				WWErrors.ToConsole(e.Message);
				return -1;
			}
		}

		/// <summary>
		/// Sends a relay action to the first meter in MeterList through the gateway. The reply is
		/// read and discarded, and exceptions are only logged, so the caller never learns whether
		/// the action succeeded.
		/// </summary>
		public override void SetRelayState(int state)
		{
			try
			{
				sMeter ms = MeterList.FirstOrDefault();
				if (ms == null)
					return;
				List<byte> sendData = new List<byte>();
				sendData.AddRange(CreateQueryData(1, 0x87, "0.0.96.50.0.255", 1, true));
				sendData.AddRange(HexToBytes("02 02 09 06"));
				sendData.AddRange(ms.LName);
				// 0x0F is 15: the inner action is 13 bytes from CreateQueryData plus the two bytes
				// "0F 00", an int8 zero used as its parameter.
				sendData.AddRange(HexToBytes("09 0F"));
				// State 1 selects method 2 of the class 70 object; any other value selects method
				// 1.
				sendData.AddRange(CreateQueryData(70, (byte)(state == 1 ? 2 : 1), "0.0.96.3.10.255", 1, true));
				sendData.AddRange(HexToBytes("0F 00"));
				Write(sendData.ToArray());
				// A timeout under 30000 is raised to 30000 for gateway replies.
				GetBuffer(false, ReadTimeout < 30000 ? 30000 : ReadTimeout, null, 0, ms);
			}
			catch (Exception e)
			{
				WWErrors.ToConsole(e.Message);
			}
		}

		#region Private functions

		/// <summary>
		/// Maps an OBIS string to a quality parameter code by exact string match and returns -1 for
		/// anything not listed. The 24 and 29 forms of each group share a code.
		/// </summary>
		private int getParamCode(string obis)
		{
			switch (obis)
			{
				case "32.7": return 11;
				case "52.7": return 12;
				case "72.7": return 13;
				case "31.7": return 8;
				case "51.7": return 9;
				case "71.7": return 10;
				case "33.7": return 14;
				case "53.7": return 15;
				case "73.7": return 16;
				case "91.7": return 336;

				case "1.0.32.24.0.255": return 101;
				case "1.0.52.24.0.255": return 102;
				case "1.0.72.24.0.255": return 103;
				case "1.0.31.24.0.255": return 110;
				case "1.0.51.24.0.255": return 111;
				case "1.0.71.24.0.255": return 112;

				case "1.0.32.29.0.255": return 101;
				case "1.0.52.29.0.255": return 102;
				case "1.0.72.29.0.255": return 103;
				case "1.0.31.29.0.255": return 110;
				case "1.0.51.29.0.255": return 111;
				case "1.0.71.29.0.255": return 112;

				case "32.3": return 104;
				case "52.3": return 105;
				case "72.3": return 106;
				case "31.6": return 113;
				case "51.6": return 114;
				case "71.6": return 115;
				case "32.6": return 107;
				case "52.6": return 108;
				case "72.6": return 109;
			}
			return -1;
		}

		/// <summary>
		/// Gives the decimal exponent applied to raw quality values; anything not listed also gets
		/// -2.
		/// </summary>
		private int getParamScaler(string obis)
		{
			switch (obis)
			{
				case "32.7": return -2;
				case "52.7": return -2;
				case "72.7": return -2;
				case "31.7": return -3;
				case "51.7": return -3;
				case "71.7": return -3;
				case "33.7": return -2;
				case "53.7": return -2;
				case "73.7": return -2;
				case "91.7": return -2;

				case "1.0.32.24.0.255": return -2;
				case "1.0.52.24.0.255": return -2;
				case "1.0.72.24.0.255": return -2;
				case "1.0.31.24.0.255": return -3;
				case "1.0.51.24.0.255": return -3;
				case "1.0.71.24.0.255": return -3;

				case "1.0.32.29.0.255": return -2;
				case "1.0.52.29.0.255": return -2;
				case "1.0.72.29.0.255": return -2;
				case "1.0.31.29.0.255": return -3;
				case "1.0.51.29.0.255": return -3;
				case "1.0.71.29.0.255": return -3;

				case "32.3": return -2;
				case "52.3": return -2;
				case "72.3": return -2;
				case "31.6": return -3;
				case "51.6": return -3;
				case "71.6": return -3;
				case "32.6": return -2;
				case "52.6": return -2;
				case "72.6": return -2;
			}
			return -2;
		}

		/// <summary>
		/// Splits a dotted OBIS string into bytes; the string must have at least six parts, each
		/// 0..255. With class and attribute both 0 it returns the six groups; otherwise it returns
		/// nine bytes with the class after a leading 0 and the attribute last.
		/// </summary>
		private byte[] ObisToArray(string obis, byte cl_id, byte attr)
		{
			string[] arr = obis.Split('.');
			if (cl_id == 0 && attr == 0)
				return new byte[] { byte.Parse(arr[0]), byte.Parse(arr[1]), byte.Parse(arr[2]), byte.Parse(arr[3]), byte.Parse(arr[4]), byte.Parse(arr[5]) };
			return new byte[] { 0, cl_id, byte.Parse(arr[0]), byte.Parse(arr[1]), byte.Parse(arr[2]), byte.Parse(arr[3]), byte.Parse(arr[4]), byte.Parse(arr[5]), attr };
		}

		/// <summary>
		/// Builds a 13-byte DLMS get request (0xC0) or action request (0xC3). It consumes a new
		/// invoke id on every call, so the two calls inside CreateGatewayQueryData use two ids.
		/// </summary>
		private byte[] CreateQueryData(byte Class_id, byte Attr_index, string log_name, byte last_byte = 0, bool isAction = false)
		{
			string[] strOBIS = log_name.Split('.');
			// The counter is advanced before use and wraps after 15, so the byte below runs from
			// 0x41 to 0x4F and then 0x40.
			TranID = (byte)(TranID + 1);

			byte btran = (byte)((byte)0x40 + TranID);

			List<byte> SelectedQuery = new List<byte>();
			
			SelectedQuery.Add(isAction ? (byte)0xC3 : (byte)0xC0);
			SelectedQuery.Add(0x01);
			SelectedQuery.Add(btran);
			// The class id is sent as 16 bits, and this zero is its high byte, so classes above
			// 255 cannot be expressed.
			SelectedQuery.Add(0x00);
			SelectedQuery.Add(Class_id); //class_id
			SelectedQuery.Add(Convert.ToByte(strOBIS[0]));
			SelectedQuery.Add(Convert.ToByte(strOBIS[1]));
			SelectedQuery.Add(Convert.ToByte(strOBIS[2]));
			SelectedQuery.Add(Convert.ToByte(strOBIS[3]));
			SelectedQuery.Add(Convert.ToByte(strOBIS[4]));
			SelectedQuery.Add(Convert.ToByte(strOBIS[5]));
			SelectedQuery.Add(Attr_index); //attribute_index

			// This byte is 0 when nothing follows and 1 when the caller appends selective-access
			// or action parameters after it.
			SelectedQuery.Add(last_byte);
			return SelectedQuery.ToArray();
		}

		/// <summary>
		/// Wraps a meter get request in an action on the concentrator object 0.0.96.50.0.255. Its
		/// parameter is a two-element structure holding the meter's 6-byte logical name and the
		/// inner request as an octet string.
		/// </summary>
		private byte[] CreateGatewayQueryData(byte Class_id, byte Attr_index, string log_name, byte[] LName)
		{
			List<byte> list = new List<byte>();
			list.AddRange(CreateQueryData(1, 0x87, "0.0.96.50.0.255", 1, true));
			list.AddRange(HexToBytes("02 02 09 06"));
			list.AddRange(LName);
			// 0x0D is 13, the exact length of the inner request that CreateQueryData returns
			// without parameters.
			list.AddRange(HexToBytes("09 0D"));
			list.AddRange(CreateQueryData(Class_id, Attr_index, log_name));
			return list.ToArray();
		}

		/// <summary>
		/// Sends a gateway request to one meter. It returns true only when the reply names that
		/// meter and carries an inner get response, and in that case HT holds the decoded inner
		/// values; otherwise HT may hold the outer reply or be empty.
		/// </summary>
		private bool GetMeterData(byte Class_id, byte Attr_index, string log_name, sMeter meter)
		{
			byte[] data = CreateGatewayQueryData(Class_id, Attr_index, log_name, meter.LName);
			Write(data);
			// A timeout under 30000 is raised to 30000 for gateway replies.
			byte[] buffer = GetBuffer(false, ReadTimeout < 30000 ? 30000 : ReadTimeout, null, 0, meter);
			if (buffer.Length > 5) //создавать HT нужно только если есть данные
			{
				CreateHT(buffer, false);
				if (HT.Count >= 2) //проверка по результатам
				{
					// In gateway replies the logical name comes back reversed, so it is reversed
					// again before the comparison.
					if (!Enumerable.Reverse((byte[])HT[0]).ToArray().SequenceEqual(meter.LName))
					{
						WWErrors.ToConsole("Error: Get data from another meter: " + BitConverter.ToString((byte[])HT[0]).Replace("-", ""));
						return false;
					}
					// Only an inner reply that starts with 0xC4 is decoded.
					if (HT[1] is byte[] && ((byte[])HT[1])[0] == 0xc4)
					{
						CreateHT((byte[])HT[1], false);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Skips the response header: 4 bytes for a 0xC4 0x01 reply and 5 for a 0xC7 0x01 reply;
		/// any other data is decoded from byte 0.
		/// </summary>
		private int parceStartIdx(byte[] data)
		{
			int startIdx = 0; //для нестандартного ответа нужно менять
			if (data.Length > 4 && data[0] == 0xC4 && data[1] == 0x01) //общий случай
			{
				startIdx = 4;
			}
			else if (data.Length > 5 && data[0] == 0xC7 && data[1] == 0x01) //ошибка на ReadListOfLogNames
			{
				startIdx = 5;
			}
			return startIdx;
		}

		/// <summary>
		/// Flattens A-XDR encoded data into HT, one entry per simple value in wire order. Arrays
		/// and structures only have their headers skipped, so nesting is lost and callers find
		/// values by position. An unknown tag throws after HT is cleared.
		/// </summary>
		private void CreateHT(byte[] data, bool useNull, int startIdx = -1)
		{
			if (startIdx == -1)
				startIdx = parceStartIdx(data);
			HT.Clear();
			int curIndex = startIdx;
			try
			{
				int i = 0;
				int size;
				while (curIndex < data.Length)
				{
					switch (data[curIndex])
					{
						// A null tag fills a slot only with useNull; otherwise it is skipped and
						// later values move down one index.
						case 0x00:
							if (useNull)
								HT.Add(i++, NO_DATA);
							curIndex++;
							break;
						case 0x03: //boolean
							size = 1;
							byte[] fb = new byte[size];
							Array.Copy(data, curIndex + 1, fb, 0, fb.Length);
							HT.Add(i++, GetValue(0x03, fb));
							curIndex += 1 + size;
							break;
						// Array headers are skipped with their element count, which may be one
						// byte or carry a 0x81 or 0x82 length prefix. Input shorter than 5 bytes
						// stops decoding and leaves what was read so far.
						case 0x01:
							if (data.Length < 5)
							{
								return;
							}
							if (data[curIndex + 1] == 0x81)
							{
								curIndex += 2 + 1;
							}
							else if (data[curIndex + 1] == 0x82)
							{
								curIndex += 2 + 2;
							}
							else
							{
								curIndex += 2;
							}
							break;
						// Structure headers are skipped as tag plus element count.
						case 0x02:
							curIndex += 2;
							break;
						case 0x04: // bit-string
							// The bit-string length is given in bits, rounded up to whole bytes.
							// For example, 16 bits gives 2 bytes copied.
							size = (data[curIndex + 1] + 7) / 8;
							byte[] bsData = new byte[size];
							Array.Copy(data, curIndex + 2, bsData, 0, bsData.Length);
							HT.Add(i++, GetValue(0x04, bsData));
							curIndex += 2 + size;
							break;
						// Long forms move the cursor so that the copy below starts after the
						// length bytes. For example, 09 81 90 gives size 0x90 = 144, copies from
						// offset 3, and puts the next tag at offset 147.
						case 0x09: // Octet string
							if (data[curIndex + 1] == 0x81)
							{
								size = data[curIndex + 2];
								curIndex += 1;
							}
							else if (data[curIndex + 1] == 0x82)
							{
								size = data[curIndex + 2] * 256 + data[curIndex + 3];
								curIndex += 2;
							}
							else
							{
								size = data[curIndex + 1];
							}
							byte[] osData = new byte[size];
							Array.Copy(data, curIndex + 2, osData, 0, osData.Length);
							HT.Add(i++, GetValue(0x09, osData));
							curIndex += 2 + size;
							break;
						// Visible strings take a one-byte length only.
						case 0x0a:
							size = data[curIndex + 1];
							byte[] vsData = new byte[size];
							Array.Copy(data, curIndex + 2, vsData, 0, vsData.Length);
							HT.Add(i++, GetValue(0x0a, vsData));
							curIndex += 2 + size;
							break;
						case 0x10:
							size = 2;
							byte[] i16 = new byte[size];
							Array.Copy(data, curIndex + 1, i16, 0, i16.Length);
							HT.Add(i++, GetValue(0x10, i16));
							curIndex += 3;
							break;
						case 0x11:
							size = 1;
							byte[] i8 = new byte[size];
							Array.Copy(data, curIndex + 1, i8, 0, i8.Length);
							HT.Add(i++, GetValue(0x11, i8));
							curIndex += 2;
							break;
						case 0x12:
							size = 2;
							byte[] u16 = new byte[size];
							Array.Copy(data, curIndex + 1, u16, 0, u16.Length);
							HT.Add(i++, GetValue(0x12, u16));
							curIndex += 3;
							break;
						case 0x0f:
							size = 1;
							byte[] si8 = new byte[size];
							Array.Copy(data, curIndex + 1, si8, 0, si8.Length);
							HT.Add(i++, GetValue(0x0f, si8));
							curIndex += 2;
							break;
						case 0x16:
							size = 1;
							byte[] e8 = new byte[size];
							Array.Copy(data, curIndex + 1, e8, 0, e8.Length);
							HT.Add(i++, GetValue(0x16, e8));
							curIndex += 2;
							break;
						case 0x06:
							size = 4;
							byte[] b32 = new byte[size];
							Array.Copy(data, curIndex + 1, b32, 0, b32.Length);
							HT.Add(i++, GetValue(0x06, b32));
							curIndex += 1 + size;
							break;
						case 0x05:
							size = 4;
							byte[] s32 = new byte[size];
							Array.Copy(data, curIndex + 1, s32, 0, s32.Length);
							HT.Add(i++, GetValue(0x05, s32));
							curIndex += 1 + size;
							break;
						case 0x07:
							size = 4;
							byte[] f32 = new byte[size];
							Array.Copy(data, curIndex + 1, f32, 0, f32.Length);
							HT.Add(i++, GetValue(0x07, f32));
							curIndex += 1 + size;
							break;
						case 0x14:
							size = 8;
							byte[] b64 = new byte[size];
							Array.Copy(data, curIndex + 1, b64, 0, b64.Length);
							HT.Add(i++, GetValue(0x14, b64));
							curIndex += 1 + size;
							break;
						case 0x15:
							size = 8;
							byte[] u64 = new byte[size];
							Array.Copy(data, curIndex + 1, u64, 0, u64.Length);
							HT.Add(i++, GetValue(0x15, u64));
							curIndex += 1 + size;
							break;
						// The 12 date-time bytes are kept raw for GetDT to decode.
						case 0x19: // DateTime
							size = 12;
							byte[] dtData = new byte[size];
							Array.Copy(data, curIndex + 1, dtData, 0, dtData.Length);
							HT.Add(i++, GetValue(0x09, dtData)); //as byte[]
							curIndex += 1 + size;
							break;
						case 0xFF:
							curIndex++;
							break;

						default :
							throw new Exception(string.Format("Error - unknown tag {0:X2}, curIndex={1}", data[curIndex], curIndex));
					}
				}
			}
			catch
			{
				HT.Clear(); //если что-то пошло не так, то хэшлист почистим
				throw;
			}
		}

		/// <summary>Метод, преобразующий данные из бинарного вида в переменные с.Net-типами</summary>
		/// <param name="type">Тип входных данных</param>
		/// <param name="data">Массив входных данных</param>
		/// <returns>Преобразованная переменная, имеющая тип object, но, в зависимости от входного типа, будут возвращены переменные типов: Int64,UInt64,Byte[],String</returns>
		private static object GetValue(byte type, params byte[] data)
		{
			// Multi-byte integers arrive big-endian and are reversed for BitConverter, which reads
			// the machine's order, little-endian on the usual platforms. The reversal changes the
			// array passed in, which in CreateHT is always a fresh copy. Array and structure tags,
			// and any tag not listed, return null.
			object returnValue = null;
			switch (type)
			{
				case 0x03:
					returnValue = BitConverter.ToBoolean(data, 0);
					break;
				case 0x04:  //bitstring
					returnValue = data;
					break;
				case 0x05:  //int32
					Array.Reverse(data);
					returnValue = BitConverter.ToInt32(data, 0);
					break;
				case 0x06:  //uint32
					Array.Reverse(data);
					returnValue = BitConverter.ToUInt32(data, 0);
					break;
				case 0x09:  //OctetString,DateTime,TimeSpan,SByteArray
					returnValue = data;
					break;
				case 0x0A:  //VisibleString,String
					returnValue = System.Text.Encoding.GetEncoding(1251).GetString(data);
					break;
				case 0x0F:  //int8
					// Casting a byte above 127 to sbyte after subtracting 256 gives the
					// two's-complement value; for example, 0xFE gives -2.
					if (data[0] > 127)
						returnValue = (sbyte)(data[0] - 256);
					else returnValue = (sbyte)data[0];
					break;
				case 0x10:  //int16
					Array.Reverse(data);
					returnValue = BitConverter.ToInt16(data, 0);
					break;
				case 0x11:  //uint8
				case 0x16:  //enum
					returnValue = data[0];
					break;
				case 0x12:  //uint16
					Array.Reverse(data);
					returnValue = BitConverter.ToUInt16(data, 0);
					break;
				case 0x14:  //int64
					Array.Reverse(data);
					returnValue = BitConverter.ToInt64(data, 0);
					break;
				case 0x15:  //uint64
					Array.Reverse(data);
					returnValue = BitConverter.ToUInt64(data, 0);
					break;
				case 0x01:  //Array of data
				case 0x02:  //Structure of data
					break;
			}
			return returnValue;
		}
		public static DateTime GetDT(DateTime DTCur, params byte[] bytesDT)
		{
			// Year is the first two bytes, big-endian; 0xFFFF, like 0xFF in month or day, takes
			// that field from DTCur.
			int year = bytesDT[0] * 256 + bytesDT[1];
			if (year == 0xFFFF)
				year = DTCur.Year;
			int month = bytesDT[2];
			if (month == 0xFF)
				month = DTCur.Month;
			int day = bytesDT[3];
			if (day == 0xFF)
				day = DTCur.Day;
			// Byte 4, the weekday, is not read. Wildcard hour, minute and second become 0.
			int hour = bytesDT[5];
			if (hour == 0xFF)
				hour = 0;
			int minute = bytesDT[6];
			if (minute == 0xFF)
				minute = 0;
			int second = bytesDT[7];
			if (second == 0xFF)
				second = 0;
			// Byte 8 is passed as the millisecond argument, 0xFF becoming 0. Bytes 9 to 11 are not
			// read.
			int msecond = bytesDT[8];
			if (msecond == 0xFF)
				msecond = 0;
			return new DateTime(year, month, day, hour, minute, second, msecond);
		}
		/// <summary>
		/// Writes the 12-byte date-time with the day of week set from .NET, where Sunday is written as 7.
		/// Hundredths and deviation-high are 0xFF. Bytes 10..11 carry fixed deviation or status
		/// values picked by the local daylight-saving state.
		/// </summary>
		public static void DateToBytes(byte[] bt, int off, DateTime dt)
		{
			// The year is written big-endian as Year / 256 and the remainder.
			byte help = (byte)(dt.Year / 256);
			bt[off] = help;
			bt[off + 1] = (byte)(dt.Year - help * 256);
			bt[off + 2] = (byte)dt.Month;
			bt[off + 3] = (byte)dt.Day;
			bt[off + 4] = (byte)(dt.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)dt.DayOfWeek);
			bt[off + 5] = (byte)dt.Hour;
			bt[off + 6] = (byte)dt.Minute;
			bt[off + 7] = (byte)dt.Second;
			bt[off + 8] = 0xFF;
			bt[off + 9] = 0xFF;
			if (dt.IsDaylightSavingTime())
			{
				bt[off + 10] = 0x4C;
				bt[off + 11] = 0x00;
			}
			else
			{
				bt[off + 10] = 0x88;
				bt[off + 11] = 0x00;
			}

		}

		/// <summary>
		/// Joins the first six bytes as dotted decimals, so {1, 0, 99, 1, 0, 255} gives
		/// "1.0.99.1.0.255"; fewer than six bytes throws.
		/// </summary>
		private static string BytesToOBIS(byte[] bytes)
		{
			string obis = "";
			for (int i = 0; i < 5; i++)
				obis += bytes[i] + ".";
			obis += bytes[5];
			return obis;
		}

		#endregion

		#region PortActions

		/// <summary>
		/// Reads one reply frame and returns its payload without the header. It loops past frames
		/// it ignores and, for multi-block replies, requests and joins the following blocks before
		/// returning. isHS is not read, and a ReadTm of 0 means ReadTimeout.
		/// </summary>
		private byte[] GetBuffer(bool isHS, uint ReadTm, byte[] SendBuffer = null, byte blockNum = 0, sMeter meter = null)
		{
			List<byte> fullMessage = null;
			byte[] result;

			while (true)
			{
				// A fresh reply restarts block counting; the later passes for the following blocks
				// keep it.
				if (blockNum == 0)
				{
					NRClient = 0;
				}

				byte[] listenBytes = null;
				byte[] readBytes = null;
				byte[] all = null;
				try
				{
					//Сбор данных.
					if (ReadTm == 0)
						ReadTm = ReadTimeout;
					// Network frames start with an 8-byte wrapper header, while serial frames are
					// read from a 0x7E flag as 3 header bytes.
					if (useNetwork)
					{
						listenBytes = new byte[8];
					}
					else
					{
						listenBytes = new byte[3];
					}
					if (!useNetwork)
					{
						comPort.Read(ReadTm, listenBytes, (byte)0x7E, listenBytes.Length);
						// The length is the low 12 bits of bytes 1 and 2, minus 1. For example, 7E
						// A0 20 gives (0 << 8) + 32 - 1 = 31 bytes still to read.
						readBytes = new byte[((listenBytes[1] & 15) << 8) + listenBytes[2] - 1];
					}
					else
					{
						comPort.Read(ReadTm, listenBytes, listenBytes.Length, false);
						// The payload length is the last two header bytes, big-endian.
						readBytes = new byte[(int)(ushort)((listenBytes[6] << 8) + listenBytes[7])];
					}
					try
					{
						comPort.Read(ReadTm, readBytes, readBytes.Length, false);
					}
					catch (Exception ex)
					{
						if (useDump)
						{
							WWErrors.ToConsole("R<- " + BitConverter.ToString(listenBytes));
						}
						throw ex;
					}
					all = new byte[listenBytes.Length + readBytes.Length];
					Array.Copy(listenBytes, all, listenBytes.Length);
					Array.Copy(readBytes, 0, all, listenBytes.Length, readBytes.Length);
					if (useDump)
					{
						WWErrors.ToConsole("R<- " + BitConverter.ToString(all));
					}
					//Обработка и проверка данных.

					if (useNetwork && readBytes.Length > 22 && readBytes[0] == 0xE6 && readBytes[15] == 0xC2 && readBytes[16] == 0x00)
					{
						continue;
					}
					if (useNetwork)
					{
						// Gateway replies carry a 15-byte prefix before the inner response, so
						// block fields are read 15 bytes further in when a meter is given.
						int offset = (meter == null) ? 0 : 15;
						if ((meter != null && readBytes.Length > 22 && readBytes[0] == 0xE7 && readBytes[15] == 0xC4 && readBytes[16] == 0x02) || 
							(meter == null && readBytes.Length > 11 && readBytes[0] == 0xC4 && readBytes[1] == 0x02 ))
						{
							// This byte is the last-block flag of a block reply; zero means more
							// blocks follow.
							if (readBytes[offset + 3] == 0x00)
							{
								//Get next block
								NRClient++;
								List<byte> sendAsso = new List<byte>();
								// Asks for the next block, carrying the block number just
								// acknowledged as its last byte.
								sendAsso.AddRange(new byte[] { 0xC0, 0x02, 0xC1, 0x00, 0x00, 0x00, NRClient });

								Write(sendAsso.ToArray());

								if (blockNum == 0)
								{
									fullMessage = new List<byte>();
									fullMessage.AddRange(readBytes);
								}
								else
								{
									// Following blocks skip their header and the raw-data length:
									// the data starts at offset + 12 after an 0x82 length, offset
									// + 11 after 0x81, and offset + 10 after a one-byte length.
									int startIdx = 12;
									if (readBytes[offset + 9] == 0x82)
									{
										startIdx = 12;
									}
									else if (readBytes[offset + 9] == 0x81)
									{
										startIdx = 11;
									}
									else
									{
										startIdx = 10;
									}
									if (fullMessage != null)
										fullMessage.AddRange(readBytes.Skip(offset + startIdx));
								}

								// The next block is read by the next loop pass with NRClient as
								// blockNum, so a nonzero blockNum keeps NRClient from being reset
								// at the top of the loop. The final assembled frame is the one
								// built in the else branch below.
								blockNum = NRClient;
								continue;
							}
							else
							{
								// The last block is appended the same way, and the joined frame,
								// whose first block kept its own header, becomes the result.
								int startIdx = 12;
								if (readBytes[offset + 9] == 0x82)
								{
									startIdx = 12;
								}
								else if (readBytes[offset + 9] == 0x81)
								{
									startIdx = 11;
								}
								else
								{
									startIdx = 10;
								}
								fullMessage.AddRange(readBytes.Skip(offset + startIdx));
								result = fullMessage.ToArray();
								break;
							}
						}
					}
					// Frames of exactly 79 bytes starting with 0xE6 in server mode are dropped,
					// and the loop reads the next frame.
					if (ServerMode && readBytes != null && readBytes.Length == 79 && readBytes[0] == 0xE6)
					{ //handshake request
						continue;
					}

					result = readBytes;
				}
				catch (Exception ex)
				{
					if (useDump && all == null)
						WWErrors.ToConsole("R<- " );
					throw ex;
				}
				break;
			}
			return result;
		}

		/// <summary>
		/// Network frames go out unchanged; only serial framing gets a checksum from DlmsUtils.
		/// </summary>
		public byte[] DLMSCrcBuf(params byte[] aBuffer)
		{
			return useNetwork ? aBuffer : DlmsUtils.DLMSCrcBuf(aBuffer);
		}

		/// <summary>
		/// Frames go from source address 1 to the concentrator address.
		/// </summary>
		private void Write(byte[] data)
		{
			Write_(data, 1, DCUAddress);
		}

		/// <summary>
		/// Uses fixed addresses, source 4 and destination 1.
		/// </summary>
		private void Write2(byte[] data)
		{
			Write_(data, 4, 1);
		}

		/// <summary>
		/// Prefixes data with the wrapper header and sends it, straight to the TCP stream for a
		/// network port or through comPort.Write otherwise; on a network write failure the frame is
		/// logged and the exception rethrown.
		/// </summary>
		private void Write_(byte[] data, ushort Src_addr, ushort Dst_addr)
		{
			// Two fixed bytes, then source, destination and payload length, each as a big-endian
			// 16-bit value. For example, a 13-byte payload ends the header with 00 0D and gives a
			// 21-byte frame.
			byte[] telegrammHead = new byte[] { 0x00, 0x01, (byte)(Src_addr >> 8), (byte)Src_addr, (byte)(Dst_addr >> 8), (byte)Dst_addr, (byte)(data.Length >> 8), (byte)data.Length };

			byte[] dataToSend = new byte[data.Length + 8];

			Array.Copy(telegrammHead, dataToSend, 8);
			Array.Copy(data, 0, dataToSend, 8, data.Length);

			if (comPort is NetworkPort)
			{
				try
				{
					(comPort as NetworkPort).tcpClient.GetStream().Write(dataToSend, 0, dataToSend.Length);
					if (useDump)
					{
						WWErrors.ToConsole("S-> " + BitConverter.ToString(dataToSend, 0, dataToSend.Length));
					}
				}
				catch
				{
					if (useDump)
					{
						WWErrors.ToConsole("S-> " + BitConverter.ToString(dataToSend, 0, dataToSend.Length));
					}
					throw;
				}
			}
			else
				comPort.Write(this.WriteTimeout, 0, dataToSend);
		}

		/// <summary>
		/// Pushes one byte through a reflected CRC register with polynomial 0x8408, feeding each
		/// data bit into the top bit as the register shifts right. Because of this feeding, a
		/// caller must append two zero bytes to flush the register.
		/// </summary>
		private static ushort Crc16(byte octet, ushort crc)
		{
			for (int i = 8; i > 0; i--)
			{
				if ((crc & 0x0001) != 0)
				{
					crc >>= 1;
					if ((octet & 0x0001) != 0)
					{
						crc |= 0x8000;
					}
					crc ^= 0x8408;
					octet >>= 1;
				}
				else
				{
					crc >>= 1;
					if ((octet & 0x0001) != 0)
					{
						crc |= 0x8000;
					}
					octet >>= 1;
				}
			}
			return crc;
		}

		/// <summary>
		/// Computes the CRC-16/X.25 of length bytes starting at start; length must be at least 2.
		/// </summary>
		private static ushort GetCRC16_X25(byte[] packet, int start, int length)
		{
			int srcindex;
			// Loading the first two bytes inverted has the same effect as starting from 0xFFFF and
			// feeding them.
			ushort fcs = (ushort)(((~packet[start + 1]) << 8) | ((~packet[start]) & 0xFF));

			for (srcindex = 2; srcindex < length; srcindex++)
			{
				fcs = Crc16(packet[srcindex + start], fcs);
			}
			// The two zero bytes flush the last 16 data bits out of the register.
			fcs = Crc16((byte)0, fcs);
			fcs = Crc16((byte)0, fcs);
			fcs = (ushort)~fcs;
			// The result is complemented and its bytes swapped.
			fcs = (ushort)((fcs >> 8) | (fcs << 8));

			return fcs;
		}
		#endregion

		/// <summary>
		/// For each meter, finds an active database meter with the same serial and type; it links
		/// an existing one to this concentrator or creates a new one under the root node. A failure
		/// on one meter is logged and the loop goes on, and nothing happens without a root node.
		/// </summary>
		private void HandleMeterList(List<sMeter> mList)
		{
			if (mList == null || mList.Count <= 0)
				return;

			// Знаходимо кореневу ноду ДЦУ у дереві конфігурації
			int rootNode = GetRootNodeForDCUMeters();
			if (rootNode < 0)
			{
				WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage,
					"Не знайдено кореневої ноди DCU для додавання лічильників",
					"No DCU root node found to add meters to",
					"Не найдено корневой ноды DCU для добавления счетчиков"));
				return;
			}

			WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage,
				"Отримано {0} лічильників, обробка...",
				"Received {0} meters, processing...",
				"Получено {0} счетчиков, обработка..."), mList.Count);

			foreach (var ms in mList)
			{
				try
				{
					int idTypeSchet = ms.idType;

					// A null reader skips the meter without logging.
					IDataReader rd = ModuleDB.Select(
						$"select idfiders,idschet from t_schet where serial={ms.Serial} and idtypeschet={idTypeSchet} and dt_end is null", true);
					if (rd != null)
					{
						if (rd.Read()) // такий счетчик уже є в БД
						{
							object foundSlaveFiderId = rd[0];
							object foundMeterId = rd[1];
							rd.Close();
							// The reader is closed before the follow-up queries run.
							CheckMeterLink(ms, IdFider, foundSlaveFiderId, foundMeterId);
						}
						else
						{
							rd.Close();
							AddMeter(ms, IdFider, idTypeSchet, rootNode);
						}
					}
				}
				catch (Exception e)
				{
					WWErrors.ToConsole(Properties.CommonResource.cError + " " +
						Properties.CommonResource.cbAutoRefresh + " " + ms.Serial + " :" + e.Message);
				}
			}
		}

		/// <summary>Переводит интервал профиля (15/30/60мин) в ID интервала в БД</summary>
		private int meterInterval2Id(int interval)
		{
			// Maps the profile interval to a database id: 15 gives 30, 30 gives 40, and 60 or any
			// other value gives 50.
			switch (interval)
			{
				case 15: return 30;
				case 30: return 40;
				case 60: return 50;
				default: return 50;
			}
		}

		/// <summary>Добавление нового счетчика ТАЛ-15 или ТАЛ-25 в БД</summary>
		private int AddMeter(sMeter meter, int masterId, int idTypeSchet, int confTreeNodeId)
		{
			// Inserts a fider and a meter with ids of max + 1, adds a fider node under the given
			// tree node and a meter node under the fider, then links the fider to masterId. It
			// returns the new meter id, and the idTypeSchet argument is used for both the type and
			// the subtype columns.
			int meterTypeId = meter.idType;
			string meterSerial = meter.Serial.ToString();

			WWErrors.ToConsole($"{Properties.CommonResource.mnAddMeter} {meterTypeId}='{(e4S4MeterType)meterTypeId}' {meterSerial}");

			object newFiderId = ModuleDB.SelectScalar(sqlSelMaxId, "idfiders", "t_fiders");
			object newSchetId = ModuleDB.SelectScalar(sqlSelMaxId, "idschet", "t_schet");
			string namefider = "AUTO_" + meterSerial;

			int idInterval = meterInterval2Id(meter.meterInt);

			// Start date is the first day of the current month: on day 17, Today minus 16 days.
			string tm = MainVar.DateToDateTimeFormat(DateTime.Today.AddDays(-DateTime.Today.Day + 1));

			ModuleDB.ExecNonQuery(string.Format(sqlInsertFider, newFiderId, namefider, tm));
			// The interval id goes into idgrcom, isactive is 1, callnum is SQL null and the
			// description and password are empty.
			ModuleDB.ExecNonQuery(string.Format(sqlInsertMeter, newSchetId, newFiderId, idTypeSchet, meterSerial, tm, 1, "", "null", idInterval, ""));

			// Вставляем ноду в дерево конфигурации
			int newTreeNodeId = ModuleDB.GetNextIdFromSequence("t_conftree");
			// Each tree node uses its own id as its sort number.
			ModuleDB.ExecNonQuery(string.Format(sqlInsertConfTree, newTreeNodeId, confTreeNodeId, "FIDER", namefider, newFiderId, newTreeNodeId));
			// вставляем счетчик в дерево
			int meterNodeId = ModuleDB.GetNextIdFromSequence("t_conftree");
			ModuleDB.ExecNonQuery(string.Format(sqlInsertConfTree, meterNodeId, newTreeNodeId, "METER", meterSerial, newSchetId, meterNodeId));

			ModuleDB.ExecNonQuery(string.Format(sqlInsertPortLink, masterId, (int)newFiderId));

			InsertMeterExtParam((int)newSchetId);

			return (int)newSchetId;
		}

		/// <summary>Подключение счетчика к DCU</summary>
		private bool CheckMeterLink(sMeter meter, int masterId, object slaveFiderId, object meterId)
		{
			// A fider id that parses as zero or below is refused; one that does not parse as an
			// int is let through.
			if (int.TryParse(slaveFiderId.ToString(), out int id) && id <= 0)
				return false;
			try
			{
				// The meter is marked active before the link check, so this happens even when the
				// link already exists.
				int idTypeSchet = meter.idType;
				string meterSerial = meter.Serial.ToString();

				// Актуалізуємо isactive до 1
				ModuleDB.ExecNonQuery($"update t_schet set isactive={1} where idschet={meterId} and isactive!={1}");

				// Перевіряємо чи є зв'язок з ДЦУ
				object scalar = ModuleDB.SelectScalar("select idslave from t_fiderlink where idmaster={0} and idslave={1}",
					masterId, slaveFiderId);
				// Returns true only when a new link row was inserted; an existing link or any
				// exception gives false.
				if (scalar == null || scalar is DBNull)
				{
					ModuleDB.ExecNonQuery(string.Format(sqlInsertPortLink, masterId, slaveFiderId));
					WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage,
						"Лічильник {0} вже існує в БД, прив'язуємо до ДЦУ",
						"Meter {0} already exists in DB, link to DCU",
						"Счетчик {0} уже существует в БД, привязываем к ДЦУ"), meterSerial);
					return true;
				}
			}
			catch { }
			return false;
		}

		private void InsertMeterExtParam(int meterId)
		{
		}

		/// <summary>
		/// One meter entry, shared between the concentrator table, through LName, rates and
		/// decimals, and the database, through ids, flags and meterInt.
		/// </summary>
		class sMeter
		{
			public byte[] LName;
			public UInt64 Serial;
			public int NumberOfRates;
			public int Decimals;
			public int idType;

			public bool needAu;
			public bool needCur;
			public bool needReadGN;
			public bool needReadGP;
			public bool needEvent;

			public bool needGrParam;
			public int idSlave;
			public int idSchet;
			public int? relayState;

			public int meterInt; //значение интервала регистрации

			private Hashtable _meterParam;
			/// <summary>
			/// Loaded on first read. It stays null when idSchet is 0 or below, because
			/// LoadMeterParams then returns before creating the table.
			/// </summary>
			public Hashtable meterParam
			{
				get
				{
					if (_meterParam == null)
						LoadMeterParams();
					return _meterParam;
				}
			}

			/// <summary>
			/// Rebuilds the table from t_schetParam, then adds node parameters for any name not
			/// already present, so table values win. Errors are swallowed, which can leave the
			/// table partly filled.
			/// </summary>
			public void LoadMeterParams()
			{
				if (idSchet <= 0)
					return;
				try
				{
					if (_meterParam == null)
						_meterParam = new Hashtable();
					else
						_meterParam.Clear();
					IDataReader rdr = ModuleDB.Select($"select paramname, val from t_schetParam where idschet={idSchet}", true);
					while (rdr.Read())
					{
						// A parameter name repeated in the table makes Add throw, which ends
						// loading at that point.
						_meterParam.Add(rdr["paramname"].ToString(), rdr["val"].ToString());
					}
					rdr.Close();
					Dictionary<string, string> nodeSet = GetNodeParamSet(this.idSchet, "METER");
					foreach (string paramName in nodeSet.Keys)
					{
						if (!_meterParam.ContainsKey(paramName))
							_meterParam.Add(paramName, nodeSet[paramName]);
					}
				}
				catch
				{

				}
			}
		}
		#region consts

		/// <summary>
		/// Gives max + 1 of a column, or 1 when the table is empty; {0} is the column and {1} the
		/// table.
		/// </summary>
		private const string sqlSelMaxId = "select coalesce( (select max({0}) + 1 from {1}), 1)";
		private const string sqlInsertConfTree = "insert into t_conftree (idnode, parentref, typedenom, nodename, objref, sortnum, etype) values ({0},{1},'{2}','{3}',{4},{5},1)";
		private const string sqlInsertFider = "insert into t_fiders (idobjects, idtypefider, idfiders, namefider, data_set, etype) values(0,10, {0},'{1}',{2}, 1)";
		/// <summary>
		/// Placeholder {2} fills both idtypeschet and idsubtypeschet, and {8} fills idgrcom.
		/// </summary>
		private const string sqlInsertMeter = "insert into t_schet (idschet, idfiders, idtypeschet, idgrcom, serial, dt_start, drmeter, isactive, descr,callnum,idsubtypeschet,passw) values({0},{1},{2},{8},{3},{4},15,{5},'{6}',{7},{2},'{9}')";
		private const string sqlInsertPortLink = "insert into t_fiderlink (idmaster,idslave,channel,dr,koef) values ({0},{1},1,1,1)";

		#endregion
	}
}
