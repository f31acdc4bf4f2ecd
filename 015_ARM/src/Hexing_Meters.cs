/*
 * Reads a meter over a DLMS-style link and stores its readings in the database. The link uses one
 * of two framings: HDLC frames with a CRC and 0x7E flags, or, when noHdlc is set, an 8-byte header
 * that carries the payload length. Each public load method calls HandShake and then builds a
 * request with CreateQueryData, FunctionWithData and AddStartStopFlag. It sends the request,
 * rebuilds the reply with GetBuffer and flattens it with CreateHT into the shared HT table, which
 * the caller then reads by index before turning the values into SQL calls run by ExecSqls. HT,
 * querys, the NRClient/NSClient sequence counters and the cached cKoef and billingObis are
 * instance state kept between calls, so each CreateHT result must be read before the next request
 * overwrites it. Values learned from the meter are saved back with SetMeterParam so later runs can
 * skip those reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using QualeTo;
using System.Threading;

namespace ARM
{
	/// <summary>
	/// Meter driver built on MeterDevice. Its overrides run the handshake, clock, profile, billing,
	/// quality and event-log reads, and the private helpers below frame the requests and decode the
	/// replies.
	/// </summary>
	public class Hexing_Meters : MeterDevice
	{
		/// <summary>
		/// Takes the framing mode, call number, password and phase count from the device row and
		/// MeterParam.
		/// </summary>
		public Hexing_Meters(IDataReader myRead, Connect con)
			: base(myRead, con)
		{            
            // noHdlc starts out true, and only a non-empty NO_HDLC value changes it: "1" keeps the
            // 8-byte wrapper framing, and any other text switches to HDLC.
            if (MeterParam.ContainsKey("NO_HDLC") && !string.IsNullOrEmpty(MeterParam["NO_HDLC"].ToString()))
            {
                noHdlc = MeterParam["NO_HDLC"].ToString() == "1";
            }

            // When CallNum is empty and the port is a SerialPort2, the address comes from the last
            // four digits of nMeter plus 16. For example, "123456" gives "3456" and address 3472
            // (0x0D90), and "7" is padded to "0007" and gives 23.
            if (myRead["CallNum"].ToString() == "")
            {
                if (comPort is SerialPort2)
                {
                    var s = nMeter.PadLeft(4, '0');
                    int v;
                    // If the last four characters are not numeric, nothing is set here and
                    // isRS485mode stays false, so AddStartStopFlag uses its default header.
                    if (int.TryParse(s.Substring(s.Length - 4), out v))
                    {
                        // BitConverter gives the ushort in little-endian order, for 3472 the bytes
                        // {0x90, 0x0D}, and AddStartStopFlag writes them back high byte first.
                        rs485logical = BitConverter.GetBytes((ushort)(v + 16));
                        nCall = (v + 16).ToString();
                        isRS485mode = true;
                    }
                }
                else
                {
                    nCall = myRead["CallNum"].ToString();
                }
            }

			// HandShake reads password[0] through password[7], so the password must have at least
			// eight characters; an empty field becomes eight '0' characters.
			if (myRead["passw"].ToString() == "") password = "00000000";
            else password = decryptPassword(myRead["passw"].ToString());
            
            // Only the type name "HXE110" counts as single-phase, and then LoadEnergyParam reads
            // just the first of its three OBIS groups.
            isSinglePhase = myRead["nametypeschet"].ToString() == "HXE110";
        }

        /// <summary>
        /// Address byte passed to CreateHeader, FunctionWithData and the list reads; the code shown
        /// only ever reads its value of 0.
        /// </summary>
        private byte iCall = 0;
        /// <summary>
        /// Keys in MeterParam under which values read from the meter are cached: the energy
        /// divider, the billing and load-profile OBIS lists (space-separated) and the profile
        /// interval in minutes.
        /// </summary>
        public const string cHX_Coef = "AP_HXCoef";
        public const string cHX_BillConfig = "AP_HXBill";
        public const string cHX_ProfileConfig = "AP_HXProfile";
        public const string cHX_ProfileInterval = "AP_HXPI";
        public const string cHX_ProfileNum = "AP_HXPNum";
        /// <summary>
        /// Wrapper framing is the default until the constructor or CopyFrom sets otherwise, and
        /// every framing helper below branches on this flag.
        /// </summary>
        private bool noHdlc = true;
        /// <summary>
        /// Divider applied to raw energy counters, replaced by getProfileKoeff. A scaler of -2
        /// gives 1000*10^2 = 100000, the same as this default.
        /// </summary>
        private double cKoef = 100000.0;

        /// <summary>
        /// Fourth OBIS group of the profile objects queried as 1.0.99.x.0.255: profileNum for the
        /// load profile, billProfileNum for the billing profile.
        /// </summary>
        private byte profileNum = 1;
        private byte billProfileNum = 2;
        private double meterConst = 10000d;
        private string meterType = "";
        /// <summary>
        /// Cleared after a successful handshake and by CopyFrom.
        /// </summary>
        private bool first = true;
        private bool isSinglePhase = false;
        private bool isRS485mode;
        private byte[] rs485logical = null;
		/// <summary>
		/// Set once cKoef is known, so getProfileKoeff runs its lookup only once per instance.
		/// </summary>
		private bool koeffReaded = false;
        /// <summary>
        /// Billing profile capture list as dotted OBIS strings; it stays null until
        /// ReadBillingProfileConfig fills it, and LoadArchiveData indexes it in step with HT.
        /// </summary>
        private string[] billingObis;
        /// <summary>
        /// Set by ReadCurrentAtOnce when it queued an interval record; in OnlyCurrent mode it is
        /// passed on to GetGrPOK.
        /// </summary>
        bool readGRPokaz = false;

        /// <summary>
        /// Client address byte placed into every header built by CreateHeader.
        /// </summary>
        private const byte ClientLVL = 0x21;
		/// <summary>
		/// Backing fields for the NRClient and NSClient properties, whose setters wrap them around.
		/// </summary>
		private byte nRClient;
		private byte nSClient;
		/// <summary>
		/// Next HT key while CreateHT decodes, so entries are numbered 0..n-1 in reply order.
		/// </summary>
		private int index;
		List<string> querys = new System.Collections.Generic.List<string>();

		/// <summary>
		/// GetBuffer collects payload bytes as text in this code page and turns them back with
		/// GetBytes, so the code page must map each byte to one character and back.
		/// </summary>
		private readonly System.Text.Encoding enCode = System.Text.Encoding.GetEncoding(Device.CodePage);
		/// <summary>
		/// Flat list of decoded reply values keyed by position. CreateHT clears and refills it, and
		/// readers cast entries by the type they expect.
		/// </summary>
		private readonly Hashtable HT = new Hashtable();
        
		#region HDLC consts
		/// <summary>
		/// DISC is the command byte Close sends to end an HDLC session.
		/// </summary>
		private const byte DISC = 0x53;
		private const byte UA = 0x73;
		private const byte SNRM = 0x93;
		#endregion

		/// <summary>
		/// Sends a fixed association request with the password and then reads the serial number.
		/// handshake becomes true only when the serial parses as a number, and callers check that
		/// flag rather than relying on an exception.
		/// </summary>
		public override void HandShake(int repeat_)
		{
			try
			{
                // A session already open is reused; Close clears the flag, so the next call
                // handshakes again.
                if (handshake) return;
                // Each of the eight password characters is cast to one byte inside the request.
                // The request goes out through AddStartStopFlag only, without FunctionWithData.
                var DataSend = new byte[] { 0x60, 0x3A, 0x80, 0x02, 0x07, 0x80, 0xA1, 0x09, 0x06, 0x07, 0x60, 0x85, 0x74, 0x05, 0x08, 0x01, 0x01, 0x8A, 0x02, 0x07, 0x80, 0x8B, 0x07, 0x60, 0x85, 0x74, 0x05, 0x08, 0x02, 0x01, 0xAC, 0x0A, 0x80, 0x08, (byte)password[0], (byte)password[1], (byte)password[2], (byte)password[3], (byte)password[4], (byte)password[5], (byte)password[6], (byte)password[7], 0xBE, 0x10, 0x04, 0x0E, 0x01, 0x00, 0x00, 0x00, 0x06, 0x5F, 0x1F, 0x04, 0x00, 0x7E, 0xFF, 0xff, 0xff, 0xff };
                byte[] bytesToSend = AddStartStopFlag(DataSend);
                comPort.Write(bytesToSend, 0, bytesToSend.Length);
                // isHS true makes GetBuffer hand back the reply with only the framing removed, and
                // its first byte is checked below.
                byte[] bytesReceived = GetBuffer(true, ReadTimeout, null);
                // A reply shorter than 30 bytes or not starting with 0x61 ends the method quietly
                // with handshake still false.
                if (bytesReceived == null || bytesReceived.Length < 30 || bytesReceived[0] != 0x61)
                    return;                
                WWErrors.ToConsole(Properties.CommonResource.logGetSerial, this);
                // Reads attribute 2 of class 1 at 0.0.96.1.0.255. The reply should decode to a
                // single octet string at HT[0], which is read as ASCII text.
                bytesToSend = CreateQueryData(0x01, 0x02, "0.0.96.1.0.255"); //серийный номер
                comPort.Write(WriteTimeout, DelayHD, bytesToSend);
                bytesReceived = GetBuffer(false, 0, bytesToSend);
                // Replies of three bytes or fewer count as empty, so handshake stays false.
                if (bytesReceived.Length > 3)
                {
                    CreateHT(bytesReceived, false);
                    if (ulong.TryParse(System.Text.Encoding.ASCII.GetString((byte[])HT[0]), out MeterSerial))
                    {                        
                        handshake = true;
                        WWErrors.ToConsole(Properties.CommonResource.logMeterSerial + System.Text.Encoding.ASCII.GetString((byte[])HT[0]), this);
                    }
                }
                if (handshake) first = false;
			} 
			catch(Exception e) 
			{
				// Any failure, including a cast of HT[0] that does not fit, is wrapped by
				// WWErrors.CatchException and thrown again.
				throw WWErrors.CatchException(e, true, true, Properties.CommonResource.cConnectionError2);
			} 
		}

		/// <summary>Закрытие соединение со счетчиком</summary>
		public override void Close()
		{
			try
			{
				WWErrors.ToConsole(Properties.CommonResource.logMeterClose, this);
				if (handshake) 
				{
                    if (!noHdlc)
                        comPort.Write(WriteTimeout, DelayHD, AddStartStopFlag(CreateHeader((byte)0x00, iCall, DISC)));
                    else
                        comPort.Write(WriteTimeout, DelayHD, AddStartStopFlag(new byte[] { 0x62, 0x03, 0x80, 0x01, 0x00 }));
                    GetBuffer(true, 0, null);
				}
			}
			catch {}
            finally
            {
                handshake = false;
            }
		}

		/// <summary> Считать время из счетчика ЭП после HandShake</summary>
		/// <returns>Время счетчика</returns>
		public override System.DateTime GetTime()
		{
			DateTime time = new DateTime(0);
			try
			{
                HandShake(Repeat);
                
                byte[] bytesToSend = CreateQueryData(0x08, 0x02, "0.0.1.0.0.255");
                comPort.Write(WriteTimeout, DelayHD, bytesToSend);
                byte[] bytesReceived = GetBuffer(false, 0, bytesToSend);
                CreateHT(bytesReceived, false);
                if (HT.Count == 1)
                {                      
                    // The fallback DTCur is DateTime(0), so 0xFF date fields become year 1, month
                    // 1 and day 1 instead of today's values.
                    time = GetDT(time, (byte[])HT[0]);
                }				

				// DateTime(0) is DateTime.MinValue, so this test catches both a missing reply and
				// an unset clock.
				if (time == DateTime.MinValue)
					throw new Exception(Properties.CommonResource.cReadTimeError);
			} 
			catch(Exception e) 
			{
				throw WWErrors.CatchException(e, true, true, Capt + ": " + Properties.CommonResource.cGetTimeError);
			}
			return time;
		}
		/// <summary> Установка нового времени</summary>
		/// <param name="newTime">Время для установки</param>
		public override void SetTime(System.DateTime newTime)
		{
			try
			{
                throw new Exception("Error");
            }
			catch(Exception e)
			{
				throw WWErrors.CatchException(e, true, true, Capt + Properties.CommonResource.cMeterSyncError);
			}
		}

		/// <summary>Загрузить кривые счетчика</summary>
		public override void LoadProfileData()
		{
            WWErrors.ToConsole(Properties.CommonResource.logLoadProfileData, this);
            // interval starts in minutes equal to meterInterval. A failed short.TryParse below
            // sets it to 0 before the meter is asked.
            short interval = (short)meterInterval;
            
            // Without a usable cached value, the method reads attribute 4 of the profile object, a
            // value in seconds. For example, 1800 becomes 30 after dividing by 60 and is saved in
            // MeterParam.
            if (!MeterParam.ContainsKey(cHX_ProfileInterval) || !short.TryParse(MeterParam[cHX_ProfileInterval].ToString(), out interval))
            {
                try
                {
                    WWErrors.ToConsole(Properties.CommonResource.logGetMeterInerval, this);
                    byte[] bytesToSend = CreateQueryData(0x07, 0x04, string.Format("1.0.99.{0}.0.255", profileNum));
                    comPort.Write(WriteTimeout, DelayHD, bytesToSend);
                    byte[] bytesReceived = GetBuffer(false, 0, bytesToSend);
                    CreateHT(bytesReceived, false);
                    // A reply that does not parse is swallowed by the empty catch, and interval
                    // keeps whatever value it had.
                    interval = short.Parse(HT[0].ToString());
                    if (interval > 0)
                    {
                        interval /= 60;
                        SetMeterParam(cHX_ProfileInterval, interval.ToString());
                    }
                }
                catch
                {
                }
            }
            // A meter interval that differs from the configured one stops the read unless
            // OnlyCurrent is set. Interval 0, meaning unknown, lets it go on.
            if (interval != 0 && interval != meterInterval && !OnlyCurrent)
            {
                WWErrors.ToConsole(string.Format(Properties.CommonResource.cWrongInterval2, interval, meterInterval), this);
                return;
            }
            
			// If the last stored point plus one interval is still in the future, there is no new
			// slot to fetch.
			DateTime lastD = GetLastPointProfilV2(IdDevice, PortID);
			if (lastD.AddMinutes(meterInterval) > DateTime.Now) 
			{
                WWErrors.ToConsole(Properties.CommonResource.cReadNotNeeded, this);
				return;
			}
            // This is the first HandShake in this method, and an unsuccessful one ends it without
            // an error.
            HandShake(Repeat);
            if (!handshake) return;
            try
            {
                WWErrors.ToConsole(Properties.CommonResource.cLoadProfileDataFrom.Trim() + " " + lastD.ToString() + ")", this);
		        getProfileKoeff();

                byte[] bytesToSend, bytesReceived;
                string[] obis;
                // Without a cached capture list, the method reads attribute 3 of the profile
                // object. Each byte-array entry in HT becomes one dotted OBIS string, and the list
                // is saved space-separated.
                if (!MeterParam.ContainsKey(cHX_ProfileConfig) || MeterParam[cHX_ProfileConfig].ToString() == "")
                {
                    bytesToSend = CreateQueryData(0x07, 0x03, string.Format("1.0.99.{0}.0.255", profileNum));
                    comPort.Write(WriteTimeout, DelayHD, bytesToSend);
                    bytesReceived = GetBuffer(false, 0, bytesToSend);
                    if (bytesReceived.Length <= 3)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.cReadChannelError, this);
                        throw new NoMessageException();
                    }

                    CreateHT(bytesReceived, false);
                    // The array holds HT.Count / 4 slots and is filled in order from the
                    // byte-array entries only.
                    obis = new string[HT.Count / 4];
                    int j = 0;
                    for (int i = 0; i < HT.Count; i++)
                    {
                        if (HT[i] is byte[])
                        {
                            byte[] res = (byte[])HT[i];
                            obis[j++] = BytesToOBIS(res);
                        }
                    }
                    SetMeterParam(cHX_ProfileConfig, string.Join(" ", obis));
                    if (useDump)
                        WWErrors.ToConsole("Profile config: {0}", string.Join(" ", obis));
                }
                else
                {
                    // A cached list may be separated by spaces or semicolons; empty parts are
                    // dropped.
                    obis = MeterParam[cHX_ProfileConfig].ToString().Split(new char[] { ' ', ';' }, StringSplitOptions.RemoveEmptyEntries);
                    if (useDump)
                        WWErrors.ToConsole("Profile config: {0}", string.Join(" ", obis));
                }

                // Start-time adjustments: on a summer-to-winter day lastD drops to midnight, a
                // daylight-time midnight steps back one hour, and readGrP steps back one more
                // hour.
                if (Functions.SummerToWinter(lastD))
                    lastD = lastD.Date;
                if (lastD.IsDaylightSavingTime() && lastD.Hour == 0 && lastD.Minute == 0)
                    lastD = lastD.AddHours(-1);

                if (readGrP) //начало нуль часов в начале суток
                    lastD = lastD.AddHours(-1);
                // Each pass asks for lastD up to the next midnight and then moves lastD to that
                // midnight. A start at 13:30 reads 13:30 to 00:00, and the next pass reads the
                // whole following day.
                while (lastD < DateTime.Now)
                {
                    byte[] bfrom = new byte[12];
                    DateToBytes(bfrom, 0, lastD);
                    byte[] bTo = new byte[12];
                    DateToBytes(bTo, 0, lastD.Date.AddDays(1));

                    WWErrors.ToConsole(string.Format(Properties.CommonResource.logReadProfileFromTo, lastD, lastD.Date.AddDays(1)), this);
                    // This is a by-range request on the profile object. Only bytes 0 to 6 of each
                    // DateToBytes result (year through minute) are copied; seconds and the rest
                    // are sent as zero.
                    bytesToSend = AddStartStopFlag(FunctionWithData(Convert.ToByte(nCall),
                        IFrameToServer(true),
                        new byte[] { 0xE6, 0xE6, 0, 0xC0, 0x01, 0xC1, 0, 0x07, 1, 0, 0x63, profileNum, 0, 255, 2, 1, 1, 2, 4, 2, 4, 0x12, 0, 8, 0x09, 6, 0, 0, 1, 0, 0, 0xff, 0x0f, 0x02, 0x12, 0, 0, 9, 12, bfrom[0], bfrom[1], bfrom[2], bfrom[3], bfrom[4], bfrom[5], bfrom[6], 0, 0, 0, 0, 0, 9, 12, bTo[0], bTo[1], bTo[2], bTo[3], bTo[4], bTo[5], bTo[6], 0, 0, 0, 0, 0, 0x01, 0 }));
                    comPort.Write(WriteTimeout, DelayHD, bytesToSend);
                    bytesReceived = GetBuffer(false, 0, bytesToSend);
                    // A reply under two bytes throws NoMessageException, which the catch below
                    // turns into Close plus a wrapped error.
                    if (bytesReceived.Length < 2)
                        throw new NoMessageException();
                    CreateHT(bytesReceived, false);

                    // grStatus is set up once per request, while nfStatus is reset for every HT
                    // entry.
                    DateTime dt = lastD;
                    DateTime now = DateTime.Today;
                    double val = 0;
                    string paramID = "29";
                    byte grStatus = 100;
                    // A byte-array entry starts a row as its timestamp; the inner loop then steps
                    // j across the remaining obis.Length - 1 columns of that row.
                    for (int j = 0; j < HT.Count; j++)
                    {
                        byte nfStatus = 0;
                        if (HT[j] is byte[])
                        {
                            dt = GetDT(now, (byte[])HT[j]);
                            for (int i = 1; i < obis.Length; i++)
                            {
                                j++;
                                string[] obis_ = obis[i].Split(new char[] { '.' });
                                // The status column (x.x.96.10.x) sets flags. Bit 3 clear on a
                                // summer-to-winter day at hour 3 gives nfStatus 1, bit 5 gives
                                // grStatus 201 only when nfStatus is 0, and bit 7 always gives
                                // 201.
                                if (obis_[2] == "96" && obis_[3] == "10" && HT[j] is byte)
                                {
                                    byte s = (byte)HT[j];
                                    if ((s & 8) == 0 && MainVar.SummerToWinter(dt) && dt.Hour == 3)
                                        nfStatus = 1;
                                    if ((s & 32) != 0 && nfStatus == 0)
                                        grStatus = 201;
                                    if ((s & 128) != 0)
                                        grStatus = 201;
                                }
                                // Every column, status included, goes through int.Parse here.
                                // Columns whose fourth group is not 8, 5 or 29 are then skipped,
                                // so the status byte is never stored.
                                val = int.Parse(HT[j].ToString()) / cKoef;
                                // Fourth group 8 is stored as parameter 30 unchanged. Group 5
                                // becomes parameter 29 divided by 60/meterInterval, so with a
                                // 30-minute interval a raw 2.0 is stored as 1.0.
                                if (obis_[3] == "8")
                                    paramID = "30";
                                else if (obis_[3] == "5")
                                {
                                    paramID = "29";
                                    val = val/(60d/meterInterval);
                                }
                                else if (obis_[3] == "29")
                                    paramID = "29";
                                else
                                    continue;

                                // 1-based slot number from midnight. 13:30 with a 30-minute
                                // interval gives 810/30+1 = 28, and 00:00 gives 1.
                                int offset = (dt.Hour * 60 + dt.Minute)/meterInterval+1;
                                querys.Add(MainVar.MakeExecSQL("AddToData",
                                    string.Format("{0},'{1}',{2},1,1,{3},{4},{5},255,{6},{7}", idFider,
                                        dt.ToString(MainVar.cDTime), val, obis_[2], paramID, nfStatus, grStatus, offset)));
                            }
                        }
                    }
                    // The day's rows are written together. paramID is whatever the last column
                    // processed left, and it picks GetGrPOK or GetGrOK.
                    if (querys.Count > 0)
                    {
                        queryResult = querys.ToArray();
                        this.ExecSqls();
                        if (paramID == "30")
                            GetGrPOK = true;
                        else
                            GetGrOK = true;
                        querys.Clear();
                    }

                    lastD = lastD.Date.AddDays(1);
                }
            }
            catch(Exception e)
            {
		        // Close drops the session so the next run starts with a fresh handshake.
		        this.Close();
                string s = Capt + Properties.CommonResource.cReadArchiveError;
                throw WWErrors.CatchException(e, true, true, s);
            }
		}

	    /// <summary>
	    /// Turns the first six bytes into a dotted decimal string: {1,0,99,1,0,255} gives
	    /// "1.0.99.1.0.255". Fewer than six bytes throws IndexOutOfRangeException.
	    /// </summary>
	    private static string BytesToOBIS(byte[] bytes)
	    {
	        string res = "";
	        for (int i = 0; i < 5; i++)
	        {
	            res = res + bytes[i].ToString() + ".";
	        }
	        res += bytes[5].ToString();
	        return res;
	    }

		/// <summary>Загрузить архивы</summary>
		public override void LoadArchiveData()
		{            
			// OnlyCurrent runs skip archives entirely.
			if (OnlyCurrent) return;
            WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveData, this);

            try
            {
                DateTime from = GetLastDataBillingV2(idDevice, PortID).AddDays(1);

                // When the last stored day is already yesterday or later, from is past today and
                // nothing is read.
                if (from > DateTime.Today)
                {
                    WWErrors.ToConsole(string.Format(Properties.CommonResource.cDailyReadNotNeed, from.AddDays(-1).ToString(MainVar.cDT), this));
                    return;
                }

                HandShake(Repeat);
                if (!handshake) return;

                getProfileKoeff();

                byte[] bytesToSend, bytesReceived;

                //get billing profile config
                ReadBillingProfileConfig();

                byte[] cFrom = new byte[12];
                byte[] cTo = new byte[12];
                DateToBytes(cFrom, 0, from);
                DateToBytes(cTo, 0, DateTime.Today);
                // By-range request on the billing profile. In both dates, byte 4 (day of week in
                // DateToBytes) and bytes 8 to 10 are sent as 0xFF, and the time bytes come from
                // the DateToBytes layout.
                bytesToSend = CreateDirectRequest(new byte[] { 0xC0, 0x01, 0xC1, 0, 0x07, 0x01, 0x00, 0x63, billProfileNum, 0x00, 0xFF, 0x02, 0x01, 0x01, 0x02, 0x04, 0x02, 0x04, 0x12, 0x00, 0x08, 0x09, 0x06, 0x00, 0x00, 0x01, 0x00, 0x00, 0xFF, 0x0F, 0x02, 0x12, 0x00, 0x00, 0x09, 0x0C, cFrom[0], cFrom[1], cFrom[2], cFrom[3], 0xff, cFrom[5], cFrom[6], cFrom[7], 0xFF, 0xFF, 0xFF, cFrom[11], 0x09, 0x0C, cTo[0], cTo[1], cTo[2], cTo[3], 0xFF, cTo[5], cTo[6], cTo[7], 0xFF, 0xFF, 0xFF, cTo[11], 0x01, 0x00 });
                comPort.Write(WriteTimeout, DelayHD, bytesToSend);
                bytesReceived = GetBuffer(false, 0, bytesToSend);

                // A reply under two bytes ends the method without an error.
                if (bytesReceived.Length < 2)
                {
                    return;
                }

                CreateHT(bytesReceived, false);

                // eImport is true when the capture list has no x.x.1.8.0.255 but does have
                // x.x.15.8.0.255. Only then are the 15.8 columns stored, and they fall under
                // quadrant "1" because only the first character of "15" is taken.
                bool eImport = (Array.Find(billingObis, t => t.EndsWith(".1.8.0.255")) == null &&
                               Array.Find(billingObis, t => t.EndsWith(".15.8.0.255")) != null);

                int channelsCount = billingObis.Length;
                // Each row is taken to add exactly channelsCount HT entries, starting with its
                // timestamp. For example, 12 entries with 4 channels give 3 rows.
                int rCnt = HT.Count / channelsCount;
                for (int j = 0; j < rCnt; j++)
                {
                    DateTime dt = new DateTime(0);
                    // DateTime(0) as the fallback means 0xFF date fields resolve to year 1 rather
                    // than today.
                    dt = GetDT(dt, (byte[])HT[j * channelsCount + 0]);
                    // A timestamp that is not exactly midnight moves to the next midnight, so
                    // 23:59 is stored as 00:00 of the following day.
                    if (dt != dt.Date)
                    {
                        WWErrors.ToConsole(string.Format("Adjusting record date from {0} to {1}", dt, dt.Date.AddDays(1)),this);                        
                        dt = dt.Date.AddDays(1);
                    }
                    // Rows that ended up before from are already stored and are skipped.
                    if (dt < from)
                    {
                        WWErrors.ToConsole(string.Format("Ignore record with date {0}", dt), this);
                        continue;
                    }
                    List<string> qrs = new List<string>();
                    for (int i = 0; i < channelsCount; i++)
                    {
                        if (i >= billingObis.Length)
                            break;

                        if (string.IsNullOrEmpty(billingObis[i])) continue;

                        string[] obis = billingObis[i].Split(new char[] { '.' });
                        if (obis.Length < 6)
                            continue;

                        // Energy columns have fourth group 8 and third group 1 to 8 or 15. The
                        // tariff (fifth group) is written as the register number and the value is
                        // formatted to five decimals.
                        if ((obis[2] == "1" || obis[2] == "15" || obis[2] == "2" || obis[2] == "3" || obis[2] == "4" || obis[2] == "5" || obis[2] == "6" || obis[2] == "7" || obis[2] == "8") && obis[3] == "8")
                        {
                            if (obis[2] == "15" && !eImport) continue;

                            int idx = (j * channelsCount + i);
                            if (idx >= HT.Count)
                                break;
                            // Convert.ToUInt64 accepts the UInt32 and UInt16 entries that CreateHT
                            // produces and throws on byte arrays.
                            double val = (Convert.ToUInt64(HT[idx]) / cKoef);
                            // Third groups 5 to 8 are saved as quadrants -1 to -4; for example,
                            // 1.0.6.8.2.255 becomes quadrant -2, tariff 2.
                            string quadrant = obis[2][0].ToString();
                            if (quadrant == "5") quadrant = "-1";
                            if (quadrant == "6") quadrant = "-2";
                            if (quadrant == "7") quadrant = "-3";
                            if (quadrant == "8") quadrant = "-4";
                            qrs.Add(MainVar.MakeExecSQL("AddToData",
                                string.Format("{0},'{1}',{2},1,1,{3},8,{4},255,100,0", idFider,
                                    dt.ToString(MainVar.cDTime), val.ToString("F5"), quadrant, obis[4])));
                        }
                        else if (billingObis[i] == "1.0.140.129.0.255")
                        {
                            // These two specific OBIS codes are stored raw, without cKoef, as
                            // parameter 398 and 397 below.
                            int idx = (j * channelsCount + i);
                            double val = Convert.ToUInt64(HT[idx]);
                            qrs.Add(MainVar.MakeExecSQL("AddToData",
                                string.Format("{0},'{1}',{2},1,1,398,8,0,255,100,0", idFider,
                                    dt.ToString(MainVar.cDTime), val.ToString("F5"))));
                        }
                        else if (billingObis[i] == "1.0.140.129.2.255")
                        {
                            int idx = (j * channelsCount + i);
                            double val = Convert.ToUInt64(HT[idx]);
                            qrs.Add(MainVar.MakeExecSQL("AddToData",
                                string.Format("{0},'{1}',{2},1,1,397,8,0,255,100,0", idFider,
                                    dt.ToString(MainVar.cDTime), val.ToString("F5"))));
                        }
                    }
                    // GetAuOK is set once any row has been written.
                    if (qrs.Count() > 0)
                    {
                        queryResult = qrs.ToArray();
                        ExecSqls();
                        GetAuOK = true;
                        qrs.Clear();
                    }
                }
            }
			catch(Exception e)
			{
				Close();
                string s = Capt + Properties.CommonResource.cReadArchiveError;
				throw WWErrors.CatchException(e, true, true, s);
			}
		}
		/// <summary>Загрузить параметры</summary>
		public override void LoadEnergyParam()
		{
		    try
		    {
		        WWErrors.ToConsole(Properties.CommonResource.logLoadEnergyParam, this);
		        querys.Clear();
		        // Each key is the parameter number stored, except for the paired keys 101/102,
		        // 191/192 and 401/402, which are combined below; the order of entries matters for
		        // that pairing.
		        var mapTotal = new Dictionary<int, string>
		        {
		            {8, "1.0.31.7.0.255"},
		            {11, "1.0.32.7.0.255"},
		            {14, "1.0.33.7.0.255"},
		            {101, "1.0.21.7.0.255"},
		            {102, "1.0.22.7.0.255"},
		            {191, "1.0.23.7.0.255"},
		            {192, "1.0.24.7.0.255"},
		            {401, "1.0.29.7.0.255"},
		            {402, "1.0.30.7.0.255"},
		            {7, "1.0.14.7.0.255"},
		        };
		        var mapLtotal = new Dictionary<int, string>
		        {
		            {9, "1.0.51.7.0.255"},
		            {12, "1.0.52.7.0.255"},
		            {15, "1.0.53.7.0.255"},
		            {101, "1.0.41.7.0.255"},
		            {102, "1.0.42.7.0.255"},
		            {191, "1.0.43.7.0.255"},
		            {192, "1.0.44.7.0.255"},
		            {401, "1.0.49.7.0.255"},
		            {402, "1.0.50.7.0.255"},
		        };
		        var mapCtotal = new Dictionary<int, string>
		        {
		            {10, "1.0.71.7.0.255"},
		            {13, "1.0.72.7.0.255"},
		            {16, "1.0.73.7.0.255"},
		            {101, "1.0.61.7.0.255"},
		            {102, "1.0.62.7.0.255"},
		            {191, "1.0.63.7.0.255"},
		            {192, "1.0.64.7.0.255"},
		            {401, "1.0.69.7.0.255"},
		            {402, "1.0.70.7.0.255"},
		            {17, "1.0.81.7.10.255"},
		            {18, "1.0.81.7.20.255"}
		        };


		        // tarif here counts OBIS groups (total, then the second and third maps), not
		        // tariffs; a single-phase meter reads only the first group.
		        int phasesCount = 3;
		        if (isSinglePhase)
		            phasesCount = 1;
		        // The timestamp is taken once, at the first successful read, so every group shares
		        // it.
		        DateTime? date = null;
		        for (int tarif = 0; tarif < phasesCount; tarif++)
		        {
		            Dictionary<int, string> obises = null;
		            if (tarif == 0)
		                obises = mapTotal;
		            else if (tarif == 1)
		                obises = mapLtotal;
		            else if (tarif == 2)
		                obises = mapCtotal;
		            // ReadListAtOnce succeeds only when HT has one entry per requested OBIS. Both
		            // Values.ToList() and the foreach below walk the same unchanged dictionary, so
		            // HT[j] lines up with item.
		            if (obises != null)
		                if (ReadListAtOnce(obises.Values.ToList()))
		                {
		                    if (date == null)
		                    {
		                        date = DateTime.Now;
		                    }

		                    int j = 0;
		                    double? valueA = null;
		                    foreach (var item in obises)
		                    {
		                        int paramNum = item.Key;
		                        // Default divider is 1000; keys 8-10 and 7 use 100, and 11-13, 17
		                        // and 18 use 10. For example, key 8 with raw 2305 gives 23.05.
		                        double divider = 1000;
		                        switch (item.Key)
		                        {
		                            case 8:
		                            case 9:
		                            case 10:
		                                divider = 100;
		                                break;
		                            case 11:
		                            case 12:
		                            case 13:
		                                divider = 10;
		                                break;
		                            case 17:
		                            case 18:
		                                divider = 10;
		                                break;
		                            case 7:
		                                divider = 100;
		                                break;
		                        }
		                        double val;
		                        // A 16-bit signed entry is divided directly. Other entries go
		                        // through ToString and int.TryParse, and on failure j still moves
		                        // forward so later items stay aligned.
		                        if (HT[j] is short)
		                            val = (short) HT[j] / divider;
		                        else
		                        {
		                            int v;
		                            if (int.TryParse(HT[j].ToString(), out v))
		                                val = v/divider;
		                            else
		                            {
		                                j++;
		                                continue;
		                            }
		                        }

		                        // The first key of a pair is only held in valueA. Its partner is
		                        // then written as valueA minus its own value.
		                        if (paramNum == 191 || paramNum == 101 || paramNum == 401)
		                        {
		                            valueA = val;
		                            j++;
		                            continue;
		                        }
		                        if (paramNum == 192 || paramNum == 102 || paramNum == 402)
		                        {
		                            // If the first value of a pair was not read, its partner is
		                            // dropped.
		                            if (valueA == null)
		                            {
		                                j++;
		                                continue;
		                            }
		                            val = (double) (valueA - val);
		                            valueA = null;
		                            // The written number depends on the group: 192 becomes
		                            // 19+tarif, 102 becomes 1+tarif and 402 becomes 4+tarif. For
		                            // example, 5.2 - 1.1 = 4.1 is written as parameter 1 in the
		                            // first group.
		                            if (paramNum == 192)
		                                paramNum = 19 + tarif; // 19, 20, 21
		                            else if (paramNum == 102)
		                                paramNum = 1 + tarif; // 1, 2, 3
		                            else if (paramNum == 402)
		                                paramNum = 4 + tarif; //4, 5, 6
		                        }

		                        // These three parameters come in as cosines and are stored in
		                        // degrees, so 0.5 gives 60.
		                        if (paramNum == 14 || paramNum == 15 || paramNum == 16)
		                            val = Math.Acos(val) / (Math.PI / 180);

		                        // Values are written with up to five decimals and trailing zeros
		                        // cut: 23.05 is sent as "23.05" and 50 as "50".
		                        querys.Add(MainVar.MakeExecSQL("AddToQuality",
		                            string.Format("{0},'{1}',{2},{3}", idFider, date.Value.ToString(MainVar.cDTime), paramNum,
		                                val.ToString("F5").TrimEnd('0').TrimEnd('.'))));
		                        j++;
		                    }
		                }
		        }
		        if (querys.Count > 0)
		        {
		            queryResult = querys.ToArray();
		            ExecSqls();
		            querys.Clear();
		        }
		    }
		    catch (Exception e)
		    {
		        Close();
		        string s = Capt + Properties.CommonResource.cLoadEnergyParamError;
		        throw WWErrors.CatchException(e, true, true, s);
		    }
		}
		
        #region лог событий
		/// <summary>Загрузить лог событий</summary>
		public override void LoadLogEventData()
		{
            WWErrors.ToConsole(Properties.CommonResource.logLoadLogEventData, this);
            string[] obiss = new string[]{
				                "0.0.99.98.0.255", // силовые события
                                "0.0.99.98.1.255", // внешние события
                                "0.0.99.98.2.255", // самодиагностика
                                "0.0.99.98.4.255", // другие события Power Quality
                                "0.0.99.98.5.255", // магнито управляемые события
			                };
            try
            {
                HandShake(Repeat);

                // The same starting point is used for all five logs.
                DateTime lastD = GetLastDataJurnal(IdDevice, PortID);
                byte[] from = new byte[12];
                DateToBytes(from, 0, lastD);
                byte[] to = new byte[12];
                DateToBytes(to, 0, DateTime.Today.AddDays(1));
                
                List<string> log = new List<string>();
                for (int i = 0; i < obiss.Length; i++)
                {
                    string[] obis = obiss[i].Split(new char[]{'.'});
                    WWErrors.ToConsole(Properties.CommonResource.logLoadLogEventData + string.Format(" ({0}.{1}.{2})", obis[2], obis[3], obis[4]), this);
                    // By-range request on each log. The OBIS bytes are parsed from the dotted
                    // string, and the from and to dates take bytes 0 to 6 of DateToBytes.
                    byte[] bytesToSend = AddStartStopFlag(FunctionWithData(Convert.ToByte(nCall),
                            IFrameToServer(true),
                            new byte[] { 0xE6, 0xE6, 0x00, 0xC0, 0x01, 0xC1, 0x00, 0x07,
                                    Byte.Parse(obis[0]), Byte.Parse(obis[1]), Byte.Parse(obis[2]),
                                    Byte.Parse(obis[3]), Byte.Parse(obis[4]), Byte.Parse(obis[5]),
                                    2,1,1,2,4,2,4,0x12,0,8,0x09,6,0,0,1,0,0,0xFF,0x0F,2,0x12,0,0,9,12,
                                    from[0], from[1], from[2], from[3], from[4], from[5], from[6],
                                    0, 0,
									0xFF, 0x88,
                                    0,9,12,
                                    to[0], to[1], to[2], to[3], to[4], to[5], to[6],
                                    0, 0, 0, 0, 0, 1, 0
                                }));
                    comPort.Write(WriteTimeout, DelayHD, bytesToSend);
                    byte[] bytesReceived = GetBuffer(false, 0, bytesToSend);
                    // An empty reply skips just this log; the others are still read.
                    if (bytesReceived.Length <= 1) continue;
                    CreateHT(bytesReceived, false);
                    for (int j = 0; j < HT.Count; j++)
                    {
                        if (HT[j] is byte[])
                        {
                            // DateTime.Now as the fallback lets 0xFF date fields take today's
                            // values.
                            DateTime dt = GetDT(DateTime.Now, (byte[])HT[j]);
                            // Events at or before the last stored entry, or dated more than one
                            // year past the current year, are skipped.
                            if (dt <= lastD)
                                continue;
                            if (dt.Year > DateTime.Today.Year+1)
                                continue;
                            // After a kept timestamp, j moves to the event code, and the loop's
                            // own j++ then steps past it. A skipped timestamp leaves its code in
                            // place, and the code is ignored because it is not a byte array.
                            j++;
                            int code;
                            if (int.TryParse(HT[j].ToString(), out code))
                                log.Add(MainVar.MakeExecSQL("AddToLog",
                                        string.Format("{0},'{1}',{2}", idFider, dt.ToString(MainVar.cDTimeMiSec), code)));
                        }
                    }
                }
                if (log.Count > 0)
                {
                    queryResult = log.ToArray();
                    ExecSqls();
                }
            }
            catch(Exception e)
            {
                string s = Capt + Properties.CommonResource.logLoadLogEventDataError;
                throw WWErrors.CatchException(e, true, true, s);
            }
		}

		#endregion

		/// <summary>Загрузить текущие показания</summary>
		public override void LoadCurrent()
		{
            WWErrors.ToConsole(Capt + " " + Properties.CommonResource.logCurrentReadings);
			HandShake(Repeat);
            if (!handshake) return;
            
            ReadCurrentAtOnce();
        }

		/// <summary>
		/// Finds cKoef: first from MeterParam, otherwise from attribute 3 of 1.0.1.8.0.255, whose
		/// first decoded value is a signed power-of-ten scaler.
		/// </summary>
		private void getProfileKoeff()
		{
			if(koeffReaded) return;
            try
            {
                if (MeterParam.ContainsKey(cHX_Coef) && double.TryParse(MeterParam[cHX_Coef].ToString(), out cKoef))
                {
                    WWErrors.ToConsole("Koef=" + cKoef.ToString());
                    koeffReaded = true;
                }
                else
                {
                    byte[] bytesToSend, bytesReceived;
                    bytesToSend = CreateQueryData(0x03, 0x03, "1.0.1.8.0.255");
                    comPort.Write(WriteTimeout, DelayHD, bytesToSend);
                    bytesReceived = GetBuffer(false, 0, bytesToSend); //"84 64 01 ff 49"
                    if (bytesReceived.Length > 3)
                    {
                        CreateHT(bytesReceived, false);
                        if (HT.Count >= 1)
                        {
                            int elA = int.Parse(HT[0].ToString());
                            // cKoef = 1000 * 10^-scaler: scaler -2 gives 100000 and scaler 0 gives
                            // 1000, so a raw 12345 at -2 becomes 0.12345.
                            cKoef = 1000d*Math.Pow(10, -elA);
                            SetMeterParam(cHX_Coef, MainVar.ToDot(cKoef));
                            WWErrors.ToConsole("Koef=" + cKoef.ToString());
                            koeffReaded = true;
                        }
                    }
                }
            }
            catch
            {
            }
		}

        /// <summary>
        /// Fills billingObis once per instance: from the field if already set, then from
        /// MeterParam, and otherwise from attribute 3 of the billing profile object, saving the
        /// result back.
        /// </summary>
        void ReadBillingProfileConfig()
        {
            //get bill profile obis config from settings
            if(billingObis != null)
                return;
            if (MeterParam.Contains(cHX_BillConfig))
            {
                try
                {
                    billingObis = MeterParam[cHX_BillConfig].ToString().Split(new char[] { ' ', ';' }, StringSplitOptions.RemoveEmptyEntries).ToArray();
                    if (billingObis != null)
                    {
                        if (useDump)
                            WWErrors.ToConsole("Billing profile obis: {0}", string.Join(" ", billingObis));
                        return;
                    }
                }
                catch { }
            }
            byte[] bytesToSend = CreateQueryData(0x07, 0x03, "1.0.99." + billProfileNum + ".0.255");
            comPort.Write(WriteTimeout, DelayHD, bytesToSend);
            byte[] bytesReceived = GetBuffer(false, 0, bytesToSend);
            // A reply of three bytes or fewer is reported as a configuration error and throws.
            if (bytesReceived.Length <= 3)
            {
                WWErrors.ToConsole(Properties.CommonResource.cWrongConfiguration, this);
                throw new NoMessageException();
            }

            CreateHT(bytesReceived, false);
            // As in LoadProfileData, the array has HT.Count / 4 slots and is filled in order from
            // byte-array entries only.
            int cnt = HT.Count / 4;
            billingObis = new string[cnt];
            int j = 0;
            for (int i = 0; i < HT.Count; i++)
            {
                if (HT[i] is byte[])
                {
                    byte[] res = (byte[])HT[i];
                    billingObis[j++] = BytesToOBIS(res);
                }
            }

            SetMeterParam(cHX_BillConfig, string.Join(" ", billingObis));
            if (useDump)
                WWErrors.ToConsole("Billing profile obis: {0}", string.Join(" ", billingObis));
        }

        /// <summary>
        /// Requests every suitable energy register in a single list read and writes the values as
        /// current data. In OnlyCurrent mode, a read close to a slot boundary also refreshes that
        /// slot's interval record.
        /// </summary>
        private void ReadCurrentAtOnce()
        {
            WWErrors.ToConsole("ReadCurrentAtOnce: ... ");
            getProfileKoeff();
            ReadBillingProfileConfig();

            try
            {
                querys.Clear();

                var obises = new List<string>();
                // Keeps only "1.0." codes whose fourth group is 8 and third group is at most 15.
                // For example, "1.0.6.8.0.255" stays and "1.0.140.129.0.255" is dropped.
                obises.AddRange(billingObis.Where(obis =>
                {
                    return obis.StartsWith("1.0.") && obis.Split('.')[3] == "8" &&
                           int.Parse(obis.Split('.')[2]) <= 15;
                }));

                var date = DateTime.Now;
                // Success means HT has one entry per element of obises, so HT[j] matches
                // obises[j].
                if (ReadListAtOnce(obises))
                {
                    for (int j = 0; j < HT.Count; j++)
                    {
                        double v;
                        // Only 64-bit and 32-bit unsigned entries are stored, divided by cKoef;
                        // anything else is skipped.
                        if (HT[j] is UInt64)
                            v = Convert.ToUInt64(HT[j]) / cKoef;
                        else if (HT[j] is UInt32)
                            v = Convert.ToUInt32(HT[j])/cKoef;
                        else
                            continue;

                        string[] obis = obises[j].Split(new char[] {'.'});
                        // A 15.8 register is dropped when 1.0.1.8.0.255 is also being read;
                        // otherwise it is relabelled as group 1.
                        if (obis[2] == "15")
                            if (obises.Contains("1.0.1.8.0.255"))
                                continue;
                            else
                                obis[2] = "1";
                        querys.Add(MainVar.MakeExecSQL("AddToData",
                            string.Format("{0},'{1}',{2},{3},1,0", idFider,
                                date.ToString(MainVar.cDTime), v,
                                makeQuadrant("1,1," + obis[2] + "," + obis[3] + "," + obis[4] + ",255"))));

                        //на случай чтения данных в течении часа от текущего периода для перезаписи данных получаса
                        if (OnlyCurrent && obis[3] == "8" && obis[4] == "0")
                        {
                            // date is rounded by RoundToNearest to meterInterval minutes, and only
                            // reads within five minutes of that point go on.
                            var rounded = date.RoundToNearest(new TimeSpan(0, this.meterInterval, 0));
                            var diff = Math.Abs((rounded - date).TotalMinutes);

                            if (diff < 5)
                            {
                                // Slot number of the rounded time: 12:02 with a 30-minute interval
                                // rounds to 12:00, giving 720/30+1 = 25.
                                int offset = (rounded.Hour * 60 + rounded.Minute) / meterInterval + 1;
                                querys.Add(MainVar.MakeExecSQL("AddToData",
                                    string.Format("{0},'{1}',{2},1,1,{3},30,0,255,100,{4}", idFider,
                                        rounded.ToString(MainVar.cDTime), val2str(v), obis[2], offset)));

                                readGRPokaz = true;

                                // The first slot of the day also refreshes the daily record
                                // (parameter 8) for that midnight.
                                if (offset == 1) // обновляение записей на 00:00:00
                                {
                                    querys.Add(MainVar.MakeExecSQL("AddToData",
                                        string.Format("{0},'{1}',{2},1,1,{3},8,0,255,100,0", idFider,
                                            rounded.ToString(MainVar.cDTime), val2str(v), obis[2])));
                                }
                            }
                        }
                    }
                }
                if (querys.Count > 0)
                {
                    // A database error is wrapped with the write-error message and then wrapped
                    // again by the outer catch, which also closes the session.
                    try
                    {
                        queryResult = querys.ToArray();
                        ExecSqls();
                        // In OnlyCurrent mode only GetGrPOK changes, and only to readGRPokaz;
                        // otherwise GetAuOK is set.
                        if(OnlyCurrent)
                            GetGrPOK = readGRPokaz;
                        else GetAuOK = true;
                        querys.Clear();
                    }
                    catch (Exception exc)
                    {
                        string s = Capt + ": " + Properties.CommonResource.cBdWriteError;
                        throw WWErrors.CatchException(exc, false, true, s);
                    }
                }
            }
			catch(Exception e)
			{
				Close();
                string s = Capt + Properties.CommonResource.cReadError;
				throw WWErrors.CatchException(e, true, true, s);
			}
            return;
        }

        /// <summary>
        /// Builds one request of tag C0 03 C1, followed by a count byte and a 10-byte descriptor
        /// per OBIS (class 3, attribute 2). It returns true only when the reply decodes to exactly
        /// one HT entry per requested code. Errors are logged and give false.
        /// </summary>
        bool ReadListAtOnce(List<string> obisToRead)
        {
            try
            {
                // A null or empty list returns false without sending anything.
                if (obisToRead == null || obisToRead.Any() == false) return false;

                // The count is cast to a byte, so lists above 255 entries wrap.
                List<byte> forSend = new List<byte> { 0xC0, 0x03, 0xC1, (byte)obisToRead.Count };
                foreach (string item in obisToRead)
                {
                    if(!string.IsNullOrEmpty(item))
                        forSend.AddRange(ObisToReq(3, item, 2));
                }
                // The E6 E6 00 prefix is what FunctionWithData strips again in wrapper mode, so
                // both framings can share one payload.
                forSend.InsertRange(0, new byte[] { 0xE6, 0xE6, 0 });
                byte[] bytesToSend = AddStartStopFlag(FunctionWithData(iCall, IFrameToServer(true), forSend.ToArray()));
				comPort.Write(WriteTimeout, DelayHD, bytesToSend);
				byte[] bytesReceived = GetBuffer(false, 0, bytesToSend);
				CreateHT(bytesReceived, false);
				return HT.Count == obisToRead.Count;
            }
            catch(Exception e)
            {
				WWErrors.ToConsole("ReadListAtOnce exception: " + e.Message);
			}
			return false;
		}

		/// <summary>
		/// Reads one wrapper-framed message: an 8-byte header, then as many bytes as its big-endian
		/// length in bytes 6-7 (0x00 0x2A means 42). Returns header and payload joined.
		/// </summary>
		private byte[] readBuffer(bool useDump)
		{
			byte[] b1 = new byte[8];
			comPort.Read(ReadTimeout, b1, (byte)0, b1.Length);

			byte[] b2 = new byte[(ushort) ((b1[6] << 8) + b1[7])];
			comPort.Read(ReadTimeout, b2, b2.Length);
			byte[] b = new byte[b1.Length + b2.Length];
			Array.Copy(b1, b, b1.Length);
			Array.Copy(b2, 0, b, b1.Length, b2.Length);
			return b;
		}

	    /// <summary>
	    /// Maps third groups 5 to 8 to -1 to -4 in the comma form used by AddToData; any other
	    /// string comes back unchanged.
	    /// </summary>
	    string makeQuadrant(string obis)
	    {
	        if (obis == "1,1,5,8,0,255")
	            return "1,1,-1,8,0,255";
	        else if (obis == "1,1,6,8,0,255")
	            return "1,1,-2,8,0,255";
	        else if (obis == "1,1,7,8,0,255")
	            return "1,1,-3,8,0,255";
	        else if (obis == "1,1,8,8,0,255")
	            return "1,1,-4,8,0,255";
	        return obis;
	    }

	    /// <summary>
	    /// Descriptor layout: 0x00, the class (cut to one byte), the six OBIS bytes, the attribute
	    /// and 0x00. The string must have six numeric parts, each 0 to 255.
	    /// </summary>
	    private byte[] ObisToReq(ushort cl, string obis, byte attr)
		{
			string[] o = obis.Split(new char[]{'.'});
			return new byte[] {0x00, (byte)cl, byte.Parse(o[0]), byte.Parse(o[1]), byte.Parse(o[2]), byte.Parse(o[3]), byte.Parse(o[4]), byte.Parse(o[5]), attr,0x00 };
		}

		/// <summary>
		/// Rounds to len decimals and cuts trailing zeros and a bare point: 1.25 gives "1.25" and
		/// 3.0 gives "3".
		/// </summary>
		private string val2str(double v, int len = 5)
		{
			return v.ToString(String.Format("F{0}", len)).TrimEnd('0').TrimEnd('.');
		}
				
		/// <summary>
		/// In HDLC mode it adds E6 E6 00 and wraps the data in an I-frame with a CRC. In wrapper
		/// mode only the 8-byte header is added.
		/// </summary>
		private byte[] CreateDirectRequest(byte[] data)
		{
            if (!noHdlc)
            {
                byte[] bb = new byte[data.Length + 3];
                bb[0] = 0xe6; bb[1] = 0xe6; bb[2] = 0x00;
                Array.Copy(data, 0, bb, 3, data.Length);

                return AddStartStopFlag(FunctionWithData(iCall, IFrameToServer(true), bb));
            }
            return AddStartStopFlag(data);
		}

		/// <summary>
		/// Receive sequence counter. It wraps to 0 at 8 in HDLC mode, where SFrame and
		/// IFrameToServer shift it into three bits, and at 100 in wrapper mode, where GetBuffer
		/// sends it as a block number. For example, 7 plus 1 becomes 0 in HDLC mode.
		/// </summary>
		byte NRClient
		{
			set
			{
				nRClient = value;
				if (nRClient >= (noHdlc ? 100 : 8))
					nRClient = 0;
			}
			get { return nRClient; }
		}

		/// <summary>
		/// Send sequence counter; IFrameToServer advances it after each use, and it wraps to 0 at
		/// 8.
		/// </summary>
		byte NSClient
		{
			set
			{
				nSClient = value;
				if (nSClient >= 8)
					nSClient = 0;
			}
			get { return nSClient; }
		}



		/// <summary>
		/// Чтение буфера
		/// </summary>
		/// <param name="isHS">Если true то проверка контрольной суммы и выделение данных из пакета,false- возврат пакета</param>
		/// <param name="ReadTm">Таймут чтения буфера, если 0 то ReadTimeout</param>
		/// <param name="SendBuffer">Буфер для отправки в случае ошибки чтения</param>
		/// <returns></returns>
		byte[] GetBuffer(bool isHS, uint ReadTm, byte[] SendBuffer)
		{
			// A timeout of 0 means the default ReadTimeout.
			if (ReadTm == 0)
				ReadTm = ReadTimeout;
			byte[] hbuff, buff;
			// Last acknowledgement or next-block request sent; it is sent again when a later read
			// times out.
			byte[] sbuff = null;
			int AttemptSend = 0;
			// Block number for next-block requests; it is incremented before use, so the first
			// request asks for block 1.
			byte seg = 0;
			bool last = true;
			bool firstPack = true;
			bool frameDone = false;
			bool isfinish = false;
			// Payload collected across frames and blocks, kept as text in enCode and turned back
			// into bytes at the end.
			string qq = "";
			// The header is read first: 8 bytes in wrapper mode, 3 bytes in HDLC mode, where byte
			// 2 gives the size of the rest of the frame.
			hbuff = noHdlc ? new byte[8] : new byte[3];

			while (!isfinish)
			{
				AttemptSend = 0;
				while (true)
				{
					try
					{
					    byte[] service;
						// Reads one whole frame. Frames whose bytes 8-9 are C2 00 are logged and
						// thrown away, and the loop waits for the next one.
						while (true)
						{
							if (!noHdlc)
								Thread.Sleep((int)DelayHD);
                            
                            if (!noHdlc)
                            {
                                if (comPort is NetworkPort)
                                    comPort.Read(ReadTm, hbuff, hbuff.Length);
                                else comPort.Read(ReadTm, hbuff, (byte)0x7e, hbuff.Length);
                                // The HDLC frame continues for hbuff[2] - 1 more bytes after the
                                // three already read.
                                service = new byte[hbuff[2] - 1];
                            }
                            else
                            {
                                comPort.Read(ReadTm, hbuff, (byte)0x00, hbuff.Length, false);
                                // The wrapper payload length is big-endian in bytes 6-7.
                                service = new byte[(ushort)((hbuff[6] << 8) + hbuff[7])];
                            }
							comPort.Read(ReadTm, service, service.Length, false);

						    
						    buff = new byte[hbuff.Length + service.Length];
							Array.Copy(hbuff, buff, hbuff.Length);
							Array.Copy(service, 0, buff, hbuff.Length, service.Length);

							if (useDump)
								WWErrors.ToConsole("R<- " + BitConverter.ToString(buff));

                            if (buff.Length > 10 &&
                                buff[8] == 0xc2 &&
                                buff[9] == 0x00)
                            {
                                if (useDump)
                                    WWErrors.ToConsole("Get EventNotificationRequest - try continue with next...");
                                continue;
                            }

						    break;
						}
						break;
					}
					catch (Exception ex)
					{
						//не дождались ответа
						if (!noHdlc && AttemptSend < 3 && !isHS)
						{
							if (useDump)
							{
								if (sbuff != null)
									WWErrors.ToConsole(Properties.CommonResource.logPacketReadError, this);
								else
                                    WWErrors.ToConsole(Properties.CommonResource.logReadPacketError, this);
							}
							// Retries happen only in HDLC mode, outside the handshake, with fewer
							// than three resends in this round. The last acknowledgement is resent
							// if there is one; otherwise, the request is re-sent after a
							// successful S-frame exchange, tried up to three times.
							if (sbuff != null)
							{
								comPort.Write(WriteTimeout, DelayHD, sbuff);
								AttemptSend++;
								continue;
							}
							else if (SendBuffer != null)
							{
								//вернемся на начало
								bool resent = false;
								// The nested GetBuffer gets no SendBuffer and there is no sbuff
								// yet, so a timeout inside it throws instead of retrying again.
								for (int i = 0; i < 3; i++)
								{
									comPort.Write(WriteTimeout, DelayHD,
										AddStartStopFlag(CreateHeader((byte) 0x00, iCall, SFrame(0))));
									try
									{
										GetBuffer(false, ReadTm, null);
										comPort.Write(WriteTimeout, DelayHD, SendBuffer);
										resent = true;
										break;
									}
									catch
									{
									}
								}
								if (resent)
									continue;
							}
						}

						// All other failures are thrown again as a new Exception holding the full
						// text of the first one.
						throw new Exception(ex.ToString());
					}
				}
				// Offsets below follow the HDLC layout, where the response tag sits at byte 14
				// after E6 E7 at bytes 11-12. In wrapper mode it is at byte 8, so hd = 6 shifts
				// every offset. ft drops the last three bytes of an HDLC frame.
				int hd = noHdlc ? 6 : 0;
				int ft = noHdlc ? 0 : 3;
				if (!noHdlc)
				{
					// HDLC frames must pass the CRC check. During the handshake, the whole frame
					// without its last three bytes is the result.
					if (!DlmsUtils.CheckCrc(buff))
						throw new Exception(Properties.CommonResource.cWrongCrc);
					if (isHS)
					{
						qq += enCode.GetString(buff, 0, buff.Length - ft);
						break;
					}
				}
				// In wrapper mode, the handshake or a C4/C5 response with byte 9 equal to 1 or 3
				// finishes at once. The payload starts at byte 8, plus four more unless byte 8 is
				// 197, so a C4 01 reply is returned from byte 12.
				if (noHdlc && (isHS || ((buff[8] == 0xc4 || buff[8] == 0xc5) && (buff[9] == 1 || buff[9] == 3))))
				{
					int hdr = isHS ? 0 : buff[8] == 197 ? 0 : 4;
					qq += enCode.GetString(buff, 8 + hdr, buff.Length - 8 - hdr);
					break;
				}
				// Wrapper mode always goes to case 2. HDLC uses the low two bits of the control
				// byte.
				int FSeg = noHdlc ? 2 : buff[8] & 0x03;
				//обработка
				switch (FSeg)
				{
					case 0x00:
					case 0x02:
						// Every data frame moves the receive counter forward, and the next
						// acknowledgement carries the new value.
						NRClient++;
						if (firstPack)
						{
							// The first frame of a C4 response is read by its type byte. Type 1 is
							// a whole answer whose data starts at 18-hd. Type 2 is one block of a
							// larger answer.
							if ((noHdlc && buff[8] == 0xc4) || (!noHdlc && buff[11] == 0xe6 && buff[12] == 0xe7 && buff[14] == 0xc4))
							{
								switch (buff[15 - hd])
								{
									case 0x01:
										{
											int len = 18 - hd;
											qq += enCode.GetString(buff, len, buff.Length - len - ft);
											last = true;
											if (noHdlc)
											{
												frameDone = true;
												isfinish = true;
											}
											break;
										}
									case 0x02:
										// A non-zero byte 17-hd marks the final block.
										if (buff[17 - hd] != 0x00)
											last = true;
										else
											last = false;
										int add = 0;
										// When the length byte is above 0x80, its low two bits
										// count extra length bytes. For example, 0x81 in wrapper
										// mode moves the data start from 18 to 19.
										if (buff[23 - hd] > 0x80)
											add = buff[23 - hd] & 0x03;
										int len2 = 24 - hd + add;
										qq += enCode.GetString(buff, len2, buff.Length - len2 - ft);
										// In wrapper mode the block counter restarts after the
										// final block.
										if (noHdlc && last)
											NRClient = 0;
										break;
									default:
										break;
								}
							}
							else
							{
                                // Other first frames: HDLC data starts at 14 when E6 E7 is present
                                // and at 11 when it is not; wrapper data starts at 8.
                                if (!noHdlc)
                                {
                                    if (buff[11] == 0xe6 & buff[12] == 0xe7)
                                        qq += enCode.GetString(buff, 14, buff.Length - 14 - ft);
                                    else
                                        qq += enCode.GetString(buff, 11, buff.Length - 11 - ft);
                                }
                                else
                                {
                                    qq += enCode.GetString(buff, 8, buff.Length - 8);
                                }
							}
							// Wrapper messages arrive whole, so firstPack stays true there and
							// each message is read again as a first frame.
							if (!noHdlc)
								firstPack = false;
						}
						else if (!noHdlc)
							qq += enCode.GetString(buff, 13 - hd, buff.Length - 13 - hd - ft);
						// An HDLC frame whose byte 1 equals 0xA0 ends the current segment; any
						// other value, such as 0xA8, means more segments follow. In wrapper mode a
						// non-zero byte 11 ends it.
						if (noHdlc && buff[11] != 0 || !noHdlc && buff[1] == 0xa0)
						{
							frameDone = true;
							if (noHdlc && buff[8] == 196 && buff[9] != 0)
								last = true; //появляется после вирт. доступа, что бы загрузить следующий блок
						}

						// While segments remain, an acknowledgement asks for the next one: a fixed
						// block reply with NRClient in wrapper mode, or an S-frame in HDLC mode.
						if (!frameDone | isHS)
						{
							if (noHdlc)
								sbuff = AddStartStopFlag(new byte[] { 0xc0, 0x02, 0x40, 0x00, 0x00, 0x00, NRClient});
							else
								sbuff = AddStartStopFlag(CreateHeader(0x00, iCall, SFrame(0x00)));
							comPort.Write(WriteTimeout, DelayHD, sbuff);
						}
						else if (!last)
						{
							// A finished segment that is not the last block leads to a next-block
							// request with the next seg value, and reading starts again as a first
							// frame.
							frameDone = false;
							firstPack = true;
							sbuff = AddStartStopFlag(FunctionWithData(iCall, IFrameToServer(true),
                                new byte[] { 0xE6, 0xE6, 0, 0xC0, 0x02, 0, 0, 0, 0, ++seg }));
							comPort.Write(WriteTimeout, DelayHD, sbuff);
						}
						else
							isfinish = true;
						
						break;
					// Same next-block logic as above, but this frame's payload is not kept.
					case 0x01:
						if (!last)
						{
							frameDone = false;
							sbuff = AddStartStopFlag(FunctionWithData(iCall, IFrameToServer(true),
                                new byte[] { 0xE6, 0xE6, 0, 0xC0, 0x02, 0, 0, 0, 0, ++seg }));
							comPort.Write(WriteTimeout, DelayHD, sbuff);
						}
						else
							isfinish = true;
						break;
					// Outside the handshake this case tries one fresh read. If that fails too, the
					// result is just byte 8 of this frame.
					case 0x03:
						if (!isHS)
						{
							try
							{
								if (useDump)
                                    WWErrors.ToConsole(Properties.CommonResource.logReadRepeat,this);
								return GetBuffer(false, ReadTm, null);
							}
							catch
							{
							}
						}
						isfinish = true;
						qq = enCode.GetString(buff, 8, 1);
						break;
				}
				if (isfinish)
					break;
			}

			// Converting back with the same code page restores the original payload bytes.
			return enCode.GetBytes(qq);
		}

		/// <summary>
		/// Разбор данных на составляющие
		/// </summary>
		/// <param name="data">Буфер содержимого поля data</param>
		/// <param name="profile">Кривая нагрузки</param>
		void CreateHT(byte[] data, bool profile)
		{
            HT.Clear();
			try
			{
				int sres;
				byte[] res;
				index = 0;
				for (int cnt = 0; cnt < data.Length; )
				{
					switch (data[cnt])
					{
						// Null entries take a position only when profile is true, and then hold
						// -123456789 as their value.
						case 0x00: //null
						case 0xfa:
							if (profile)
								HT.Add(index++, -123456789);
							cnt++;
							break;
						case 0x01://структура
							cnt += 2;
							break;
						case 0x02://вектор
							cnt += 2;
							break;
						case 0x03://bool
							sres = 1;
							res = new byte[sres];
							Array.Copy(data, cnt + 1, res, 0, res.Length);
							HT.Add(index++, GetValue(0x03, res));
							cnt += 2;
							break;
						case 0x04://битовая строка
							// The length byte counts bits, and bits/8+1 bytes are taken, so 16
							// bits read 3 bytes.
							sres = (data[cnt + 1] / 8) + 1;
							res = new byte[sres];
							Array.Copy(data, cnt + 2, res, 0, res.Length);
							HT.Add(index++, GetValue(0x04, res));
							cnt += sres + 2;
							break;
						// Octet strings stay as byte arrays; OBIS codes, timestamps and serial
						// numbers arrive this way.
						case 0x09://строка 1 байт
							sres = data[cnt + 1];
							res = new byte[sres];
							Array.Copy(data, cnt + 2, res, 0, res.Length);
							HT.Add(index++, GetValue(0x09, res));
							cnt += sres + 2;
							break;
						// One length byte, then bytes that GetValue decodes as UTF-16 text.
						case 0x0a://строка 2 байта
							sres = data[cnt + 1];
							res = new byte[sres];
							Array.Copy(data, cnt + 2, res, 0, res.Length);
							HT.Add(index++, GetValue(0x0a, res));
							cnt += sres + 2;
							break;
						case 0x0f://8-bit integer
							sres = 1;
							res = new byte[sres];
							Array.Copy(data, cnt + 1, res, 0, res.Length);
							HT.Add(index++, GetValue(0x0f, res));
							cnt += 2;
							break;
						case 0x10://16-bit integer
							sres = 2;
							res = new byte[sres];
							Array.Copy(data, cnt + 1, res, 0, res.Length);
							HT.Add(index++, GetValue(0x10, res));
							cnt += 3;
							break;
						case 0x11://8-bit unsigned
							sres = 1;
							res = new byte[sres];
							Array.Copy(data, cnt + 1, res, 0, res.Length);
							HT.Add(index++, GetValue(0x11, res));
							cnt += 2;
							break;
						case 0x12://16-bit unsigned
							sres = 2;
							res = new byte[sres];
							Array.Copy(data, cnt + 1, res, 0, res.Length);
							HT.Add(index++, GetValue(0x12, res));
							cnt += 3;
							break;
						case 0x16://8-bit enum
							sres = 1;
							res = new byte[sres];
							Array.Copy(data, cnt + 1, res, 0, res.Length);
							HT.Add(index++, GetValue(0x16, res));
							cnt += 2;
							break;
						case 0x06://32-bit unsigned
							sres = 4;
							res = new byte[sres];
							Array.Copy(data, cnt + 1, res, 0, res.Length);
							HT.Add(index++, GetValue(0x06, res));
							cnt += 5;
							break;
						case 0x05://32-bit integer
							sres = 4;
							res = new byte[sres];
							Array.Copy(data, cnt + 1, res, 0, res.Length);
							HT.Add(index++, GetValue(0x05, res));
							cnt += 5;
							break;
						default:
						    throw new Exception("Create HT error, unknown type " + data[cnt]);
					}
				}
			}
			catch
			{
				// On any decode error HT is emptied and the error is thrown again. A six-byte E6
				// E7 ?? D8 reply is first reported as a wrong user code or password.
				HT.Clear();
				if (data != null && data.Length == 6 && data[0] == 0xE6 && data[1] == 0xE7 && data[3] == 0xD8)
					WWErrors.CatchException(new Exception(), true, true, Capt + ": Задан неверный код пользователя или пароль для счетчика");
				throw;
			}
		}

		/// <summary>
		/// Wrapper mode returns the eight header bytes as they are. HDLC mode passes them through
		/// DlmsUtils.DLMSCrcBuf, and FunctionWithData copies 10 bytes of that result.
		/// </summary>
		byte[] CreateHeader(byte length, byte numMeter, byte func)
		{
			if (noHdlc)
				return new byte[] { 0xa0, length, 0x00, 0x00, 0x00, numMeter, ClientLVL, func };
			byte[] header = new byte[] { 0xa0, length, 0x00, 0x02, 0x00, numMeter, ClientLVL, func };
			return DlmsUtils.DLMSCrcBuf(header);
		}

		/// <summary>
		/// In wrapper mode it drops the first three data bytes, the E6 E6 00 prefix callers add,
		/// and returns the rest. In HDLC mode the frame is data + 10 bytes, the header length field
		/// is that + 2, and the CRC covers the whole frame. For example, 16 data bytes give a
		/// 26-byte frame with length byte 28.
		/// </summary>
		byte[] FunctionWithData(byte numMeter, byte funk, params byte[] data)
		{
			byte[] services;
			if (noHdlc)
			{
				services = new byte[data.Length - 3];
				Array.Copy(data, 3, services, 0, services.Length);
				return services;
			}
            // The byte cast limits data to 245 bytes; longer data wraps the length.
            byte length = (byte) (data.Length + 8 + 2);
			services = new byte[length];
			Array.Copy(CreateHeader((byte)(length + 2), numMeter, funk), services, length - data.Length);
			Array.Copy(data, 0, services, length - data.Length, data.Length);
			return DlmsUtils.DLMSCrcBuf(services);
		}

        /// <summary>
        /// Wrapper mode puts an 8-byte header in front whose last two bytes are the big-endian
        /// payload length, so 13 bytes give 0x00 0x0D. In RS485 mode, bytes 4-5 hold the logical
        /// address high byte first. HDLC mode adds 0x7E at both ends.
        /// </summary>
        byte[] AddStartStopFlag(params byte[] buffer)
        {
            byte[] bb;
            if (noHdlc)
            {
                bb = new byte[buffer.Length + 8];
                byte[] frame;
                if (isRS485mode && rs485logical != null)
                    frame = new byte[] { 0x00, 0x01, 0x00, 0x01, rs485logical[1], rs485logical[0], 0, 0 };
                else 
                    frame = new byte[] { 0, 1, 0, 0x11, 0, 1, 0, 0 };
                
                byte[] len = BitConverter.GetBytes((ushort)buffer.Length);
                frame[6] = len[1];
                frame[7] = len[0];
                Array.Copy(frame, 0, bb, 0, frame.Length);
                Array.Copy(buffer, 0, bb, 8, buffer.Length);
                return bb;
            }
            bb = new byte[buffer.Length + 2];
            bb[0] = (0x7e);
            bb[bb.Length - 1] = 0x7e;
            Array.Copy(buffer, 0, bb, 1, buffer.Length);
            return bb;
        }

        /// <summary>
        /// Builds a single-attribute read request. log_name must be six dot-separated numbers from
        /// 0 to 255.
        /// </summary>
        private byte[] CreateQueryData(byte Class_id, byte Attr_index, string log_name)
        {
            string[] l = log_name.Split(new char[] { '.' });
            return AddStartStopFlag(FunctionWithData(iCall,
        IFrameToServer(true),
               new byte[] { 0xE6, 0xE6, 0, 0xC0, 0x01, 0xC1, 0, Class_id, byte.Parse(l[0]), byte.Parse(l[1]), byte.Parse(l[2]), byte.Parse(l[3]), byte.Parse(l[4]), byte.Parse(l[5]), Attr_index, 0 }));

        }

		/// <summary>Обновить все параметры счетчика из основного устройства</summary>
		public override void CopyFrom(MeterDevice dev)
		{
			if (dev != null && dev is Hexing_Meters)
			{
				first = false;
				nCall = (dev as Hexing_Meters).nCall;
				password = (dev as Hexing_Meters).password;
				noHdlc = (dev as Hexing_Meters).noHdlc;
                isSinglePhase = (dev as Hexing_Meters).isSinglePhase;
			}
		}
		
		/// <summary>
		/// Bytes 0-1 are a big-endian year, 2-3 month and day, and 5-8 hour, minute, second and
		/// hundredths. Byte 4 is ignored. Year, month and day of 0xFF fall back to DTCur, and time
		/// fields of 0xFF become 0. Hundredths are passed as milliseconds, and an invalid
		/// combination throws ArgumentOutOfRangeException.
		/// </summary>
		static DateTime GetDT(DateTime DTCur, params byte[] bytesDT)
		{
			int year = bytesDT[0] * 0x100 + bytesDT[1];
			if (year == 0xffff)
				year = DTCur.Year;
			int month = bytesDT[2];
			if (month == 0xff)
				month = DTCur.Month;
			int day = bytesDT[3];
			if (day == 0xff)
				day = DTCur.Day;
			int hour = bytesDT[5];
			if (hour == 0xff)
				hour = 0;
			int min = bytesDT[6];
			if (min == 0xff)
				min = 0;
			int sec = bytesDT[7];
			if (sec == 0xff)
				sec = 0;
			int hsec = bytesDT[8];
			if (hsec == 0xff)
				hsec = 0;
			return new DateTime(year, month, day, hour, min, sec, hsec);
		}

		/// <summary>
		/// Same decoding as GetDT, and invalidValue is set when the first four bytes are all 0xFF.
		/// </summary>
		static DateTime GetDTFull(DateTime DTCur, ref bool invalidValue, params byte[] bytesDT)
		{
			int year = bytesDT[0] * 0x100 + bytesDT[1];
			if (year == 0xffff)
				year = DTCur.Year;
			int month = bytesDT[2];
			if (month == 0xff)
				month = DTCur.Month;
			int day = bytesDT[3];
			if (day == 0xff)
				day = DTCur.Day;
			int hour = bytesDT[5];
			if (hour == 0xff)
				hour = 0;
			int min = bytesDT[6];
			if (min == 0xff)
				min = 0;
			int sec = bytesDT[7];
			if (sec == 0xff)
				sec = 0;
			int hsec = bytesDT[8];
			if (hsec == 0xff)
				hsec = 0;

			if (bytesDT[0] == 0xFF && bytesDT[1] == 0xFF && bytesDT[2] == 0xFF && bytesDT[3] == 0xFF)
				invalidValue = true;
			else
				invalidValue = false;
			
			return new DateTime(year, month, day, hour, min, sec, hsec);
		}

		/// <summary>
		/// Writes the 12-byte layout that GetDT reads: big-endian year, month, day, weekday, hour,
		/// minute and second, with bytes 8-11 zero. bt needs 12 bytes from off.
		/// </summary>
		static void DateToBytes(byte[] bt, int off, DateTime dt)
		{
			byte yearHiByte = (byte)(dt.Year / 0x100);
			bt[off + 0] = yearHiByte;
            bt[off + 1] = (byte) (dt.Year - yearHiByte*0x100);
			bt[off + 2] = (byte)dt.Month;
			bt[off + 3] = (byte)dt.Day;
			// DayOfWeek is 0 for Sunday here, written as 7.
			bt[off + 4] = (byte)(dt.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)dt.DayOfWeek);
			bt[off + 5] = (byte)dt.Hour;
			bt[off + 6] = (byte)dt.Minute;
			bt[off + 7] = (byte)dt.Second;
			bt[off + 8] = 0x00;
            bt[off + 9] = 0x00;
			bt[off + 10] = 0x00;
			bt[off + 11] = 0x00;
		}

		/// <summary>
		/// Multi-byte values come big-endian on the wire and are reversed in place before
		/// BitConverter reads them in a little-endian host's order. Types not listed here give
		/// null.
		/// </summary>
		static object GetValue(byte type, params byte[] data)
		{
			object res = null;
			switch (type)
			{
                case 0x03:
					res = BitConverter.ToBoolean(data, 0);
					break;
				case 0x04:
					res = data;
					break;
				case 0x05:
					Array.Reverse(data);
					res = BitConverter.ToInt32(data, 0);
					break;
				case 0x06:
					Array.Reverse(data);
					res = BitConverter.ToUInt32(data, 0);
					break;
				case 0x09:
					res = data;
					break;
				case 0x0a:
					res = Encoding.Unicode.GetString(data);
					break;
				case 0x0f:
				    // An 8-bit signed value: bytes above 127 are moved down by 256, so 0xFE gives
				    // -2.
				    if (data[0] > 127)
                        res = (sbyte) (data[0] - 256);
                    else res = (sbyte) data[0];
					break;
				case 0x10:
					Array.Reverse(data);
					res = BitConverter.ToInt16(data, 0);
					break;
				case 0x11:
				case 0x16:
					res = data[0];
					break;
				case 0x12:
					Array.Reverse(data);
					res = BitConverter.ToUInt16(data, 0);
					break;
				case 0x15:
					Array.Reverse(data);
					res = BitConverter.ToUInt64(data, 0);
					break;
			}
			return res;
		}

		/// <summary>
		/// Supervisory control byte: NRClient &lt;&lt; 5, plus 0x10, plus funk &lt;&lt; 1, plus 1.
		/// NRClient 3 with funk 0 gives 0x71.
		/// </summary>
		private byte SFrame(byte funk)
		{
            return (byte) ((NRClient << 5) + 0x10 + (funk << 1) + 1);
		}

        /// <summary>
        /// Information control byte: NRClient &lt;&lt; 5, plus the last flag &lt;&lt; 4, plus
        /// NSClient &lt;&lt; 1, after which NSClient is incremented. NRClient 1, NSClient 2 and
        /// last true give 0x34, leaving NSClient at 3.
        /// </summary>
        private byte IFrameToServer(bool last)
        {
            return (byte) ((NRClient << 5) + (Convert.ToByte(last) << 4) + ((NSClient++) << 1));
        }

        /// <summary>
        /// Date parts as single bytes. dayOfW takes DayOfWeek as it is, so Sunday is 0 here, unlike
        /// DateToBytes.
        /// </summary>
        struct UTC
        {
            public readonly byte yearHiByte;
            public readonly byte yearLoByte;
			public readonly byte month;
			public readonly byte day;
			public readonly byte dayOfW;
			public readonly byte hour;
			public readonly byte minute;

            public UTC(DateTime DT)
			{
                var year = DT.Year;
                yearHiByte = (byte)(year / 0x100);
                yearLoByte = (byte) (DT.Year - yearHiByte*0x100);
				month = (byte)DT.Month;
				day = (byte)DT.Day;
				dayOfW = (byte)DT.DayOfWeek;
				hour = (byte)DT.Hour;
				minute = (byte)DT.Minute;
			}
		}
		
	}
}
