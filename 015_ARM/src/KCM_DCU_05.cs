using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ARM
{
    /// <summary>
    /// Uses members inherited from MeterDevice for the connection and shared state without
    /// declaring them here: handshake, password, Nmeter, MeterSerial, comPort, ReadTimeout,
    /// useDump, queryResult, ExecSqls, and the GetGrOK, GetGrPOK and GetAuOK flags that the load
    /// methods raise after storing rows.
    /// </summary>
    public class KCM_DCU_05 : MeterDevice
    {
        /// <summary>
        /// Byte that CreateHeader places after the four address bytes in every serial-line frame
        /// header.
        /// </summary>
        private static byte ClientLVL = 0x43;
        /// <summary>
        /// All-ones marker that CreateHT stores for a null item when called with useNull, so rows
        /// keep their column positions; the load-profile loop compares ulong items with it to skip
        /// empty quality cells.
        /// </summary>
        private readonly ulong NO_DATA = 0xffffffffffffffff;
        /// <summary>
        /// Function byte for which CreateHeader returns a header without a checksum; any other
        /// function byte gets DLMSCrcBuf applied.
        /// </summary>
        private const byte SNRM = 0x93;
        /// <summary>
        /// Parse result shared by every request: CreateHT clears it and refills it with keys 0, 1,
        /// 2 and so on in the order values appear, so each caller must take what it needs before
        /// the next CreateHT call; a missing key reads as null.
        /// </summary>
        private readonly Hashtable HT = new Hashtable();
        /// <summary>
        /// Set only by the constructor from the AUTO_METER_LIST parameter; when true, the first
        /// successful HandShake imports the concentrator's meter list into the database, and an
        /// empty list no longer cancels the handshake.
        /// </summary>
        private readonly bool AutoAddMeters = false;

        /// <summary>
        /// Chosen at declaration: true makes GetBuffer expect the 8-byte header that Write_ also
        /// sends, and makes DLMSCrcBuf and AddStartStopFlag return their input unchanged.
        /// </summary>
        private bool useNetwork = true;
        /// <summary>
        /// Stays true until HandShake finishes a run with meters available, so the serial query and
        /// meter-list setup happen once per object unless that run gives up for lack of meters.
        /// </summary>
        private bool first = true;
        /// <summary>
        /// Passed as frozenData to the profile, billing and event loaders and read directly by
        /// LoadQualityParams; true sends requests to the concentrator without a gateway prefix and
        /// picks the meter by logical name, false forwards each request to the meter itself.
        /// </summary>
        private bool readFrozenData = true;
        /// <summary>
        /// Filled through a ref argument by KCM_MIPA.getParamCode while quality columns are parsed;
        /// LoadQualityParams reads the per-phase P and Q entries from it and then empties it.
        /// </summary>
        private Dictionary<string, double> paramVals = new Dictionary<string, double>();

        /// <summary>
        /// Block counter for the current reply: GetBuffer sets it to zero through NRClient_ when a
        /// new reply starts and raises it for each further block it asks for.
        /// </summary>
        private byte NRClient = 0;
        private byte NSClient = 0;
        /// <summary>
        /// True when the port is a NetworkPort; GetBuffer then reads again instead of returning
        /// when a 79-byte reply starting with 230 arrives.
        /// </summary>
        private bool ServerMode = false;

        /// <summary>
        /// Same layout as sMeter.GatewayReq, built from the device's own Nmeter: two fixed bytes,
        /// the name length and the ASCII name, so a name "123" gives E6 04 03 31 32 33.
        /// </summary>
        private byte[] DcuGatewayReq
        {
            get
            {
                List<byte> res = new List<byte>();
                byte[] buf = Encoding.ASCII.GetBytes(Nmeter);
                res.AddRange(new byte[] { 0xe6, 0x04, (byte)buf.Length });
                res.AddRange(buf);
                return res.ToArray();
            }
        }

        /// <summary>
        /// Three-bit counter view of NRClient: the setter turns exactly 8 into 0, so 7 followed by
        /// an increment gives 0; increments made directly on NRClient skip this wrap.
        /// </summary>
        private byte NRClient_
        {
            get { return NRClient; }
            set
            {
                NRClient = value;
                if (NRClient == 8)
                    NRClient = 0;
            }
        }

        /// <summary>
        /// Same wrap as NRClient_ for the send counter; IFrameToServer post-increments through this
        /// property, so the counter cycles from 0 to 7.
        /// </summary>
        private byte NSClient_
        {
            get { return NSClient; }
            set
            {
                NSClient = value;
                if (NSClient == 8)
                    NSClient = 0;
            }
        }
        
        /// <summary>
        /// The numeric values are the meter type ids that GetMetersList stores in idType and
        /// HandleMeterList matches against idtypeschet; AddMeter also prints the enum name for the
        /// id.
        /// </summary>
        private enum eKCM05MeterType
        {
            UNKNOWN = 0,
            MIPA_1 = 157,
            MIPA_3 = 158,
        }

        /// <summary>
        /// Meters this object serves; HandShake refills it from the database on its first run, and
        /// every Load method and both relay methods iterate it in order.
        /// </summary>
        private readonly List<sMeter> MeterList = new List<sMeter>();

        /// <summary>
        /// One meter behind the concentrator, built either from a database row by UpdateMeterList
        /// or from the concentrator's list by GetMetersList; being a reference type, changes made
        /// while iterating MeterList stay on the listed object.
        /// </summary>
        private class sMeter
        {
            /// <summary>
            /// Meter serial as a number; a value of 0 makes every loader skip the meter, and
            /// GetMetersList produces 0 when a serial cannot be parsed.
            /// </summary>
            public ulong Serial;
            /// <summary>
            /// Optional logical name from the LN meter parameter; empty means the serial is used
            /// instead, see LogicalName.
            /// </summary>
            public string LN = null;
            /// <summary>
            /// Association password for gateway requests; neither UpdateMeterList nor GetMetersList
            /// gives it a value, so makeAssociation_Req falls back to its default for those meters.
            /// </summary>
            public string pwd = null;
            /// <summary>
            /// Set true by GetMetersList; CheckMeterLink and AddMeter write it to the isactive
            /// column.
            /// </summary>
            public bool activeOnDCU;
            public int idType;

            /// <summary>
            /// Read flags from UpdateMeterList, each true unless the port has a t_schetextparam row
            /// switching it off: needAu and needCur gate billing, needReadGN and needReadGP gate
            /// which profile value kinds are stored, needEvent gates event logs and needGrParam
            /// gates quality values.
            /// </summary>
            public bool needAu;
            public bool needCur;
            public bool needReadGN;
            public bool needReadGP;
            public bool needEvent;
            public bool needGrParam;
            /// <summary>
            /// Set by the profile loader once it handles quality cells taken from the load profile,
            /// and by LoadQualityParams after a write; LoadQualityParams skips a meter while it is
            /// true, and the profile loader clears it at the start of each pass.
            /// </summary>
            public bool qpLoaded;

            /// <summary>
            /// idSlave is the feeder id written into every stored row; idSchet keys the meter
            /// parameters and last-read lookups, and a value of zero or less keeps meterParam null.
            /// </summary>
            public int idSlave;
            public int idSchet;
            /// <summary>
            /// Last relay reading: null until GetRelayState parses a boolean reply, and reset to
            /// null before each relay request.
            /// </summary>
            public bool? relayState = null;
            /// <summary>
            /// Profile interval in minutes; it sizes the read-needed check, the interval number and
            /// the scaling of per-hour values in the profile loader.
            /// </summary>
            public int meterInt;
            public DateTime dtStart;

            /// <summary>
            /// Lazily filled cache; it stays null while idSchet is zero or less, because
            /// LoadMeterParams returns before creating it.
            /// </summary>
            private Hashtable _meterParam = null;
            /// <summary>
            /// Calls LoadMeterParams on each access while the cache is null, so a meter without a
            /// database id retries the load every time and callers get null.
            /// </summary>
            public Hashtable meterParam
            {
                get
                {
                    if (_meterParam == null)
                    {
                        LoadMeterParams();
                    }
                    return _meterParam;
                }
            }
            /// <summary>
            /// Falls back to the decimal serial, so serial 1234 with no LN gives "1234".
            /// </summary>
            public string LogicalName
            {
                get
                {
                    return string.IsNullOrEmpty(LN) ? string.Format("{0}", Serial) : LN;
                }
            }
            public byte[] LogicalName2Bytes
            {
                get
                {
                    return Encoding.ASCII.GetBytes(LogicalName);
                }
            }

            /// <summary>
            /// Octet-string encoding of the ASCII logical name, as tag 0x09, length and bytes, in
            /// the same form CreateHT reads back; the frozen event-log request uses it. The length
            /// byte is the character count, which equals the byte count for ASCII.
            /// </summary>
            public byte[] LogicalName2BytesReq
            {
                get
                {
                    var res = new List<byte> { 0x09, (byte)LogicalName.Length };
                    res.AddRange(Encoding.ASCII.GetBytes(LogicalName));
                    return res.ToArray();
                }
            }

            /// <summary>
            /// Same tag and length form, but the name is packed two digits per byte by StringToBCD,
            /// so "12345678" becomes 09 04 12 34 56 78; frozen profile, billing and quality
            /// requests carry this to select the meter.
            /// </summary>
            public byte[] LogicalToBCDBytes
            {
                get
                {
                    byte[] buf = KCM_DCU_05.StringToBCD(LogicalName);
                    var r = new List<byte> { 0x09, (byte)buf.Length };
                    r.AddRange(buf);
                    return r.ToArray();
                }
            }

            /// <summary>
            /// Prefix put before every request forwarded to this meter; the reply checks read an
            /// ASCII number at index 3, with its length at index 2, and compare it with Serial.
            /// </summary>
            public byte[] GatewayReq
            {
                get
                {
                    byte[] buf = LogicalName2Bytes;
                    var r = new List<byte> { 0xe6, 0x04, (byte)buf.Length };
                    r.AddRange(buf);
                    return r.ToArray();
                }
            }
            
            /// <summary>
            /// Rebuilds the parameter cache. Rows from t_schetParam go in first, then node
            /// parameters of type METER fill only keys not already present, so database rows win on
            /// a clash. Any exception is swallowed, so a duplicate paramname row or a failed query
            /// leaves a partly filled cache.
            /// </summary>
            public void LoadMeterParams()
            {
                if (idSchet <= 0) return;
                try
                {
                    if (_meterParam == null)
                    {
                        _meterParam = new Hashtable();
                    }
                    else
                    {
                        _meterParam.Clear();
                    }

                    var read = ModuleDB.Select(string.Format("select paramname, val from t_schetParam where idschet={0}", this.idSchet), true);
                    while (read.Read())
                    {
                        _meterParam.Add(read["paramname"].ToString(), read["val"].ToString());
                    }
                    read.Close();

                    var meterNodeParams = GetNodeParamSet(idSchet, "METER");
                    foreach (var m in meterNodeParams.Keys)
                    {
                        if (!_meterParam.ContainsKey(m))
                        {
                            _meterParam.Add(m, meterNodeParams[m]);
                        }
                    }
                }
                catch { }
            }
        }


        /// <summary>
        /// Takes device settings from the reader row and the base constructor, brings the password
        /// to at least eight characters and reads the auto-list switch; no traffic happens here.
        /// </summary>
        public KCM_DCU_05(System.Data.IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            this.deviceType = 1;

            capt = Properties.CommonResource.cUSPD + " " + myRead["serial"]?.ToString();

            // An empty passw selects the built-in default. Otherwise the value is trimmed and
            // left-padded with '0' to eight characters, so "1234" becomes "00001234"; longer
            // values stay as they are, and only their first eight characters reach
            // makeAssociation_Req.
            var myPasswod = myRead["passw"].ToString();
            if (myPasswod == "")
            {
                this.password = "88935860";
            }
            else
            {
                this.password = myPasswod.Trim().PadLeft(8, '0');
            }

            try
            {
                var ln = "STC" + this.Nmeter.PadLeft(12, '0');
            }
            catch
            { }

            // For a network port, ServerMode is set and the port's reopen count is set to 0; a
            // file port passes the outer test but changes nothing.
            if (this.comPort is NetworkPort ||
                this.comPort is FilePort)
            {
                if(this.comPort is NetworkPort)
                {
                    ServerMode = true;
                    (this.comPort as NetworkPort).SetReopenCount(0);
                }
            }

            // Only the exact string "1" turns automatic meter import on.
            if (MeterParam.ContainsKey("AUTO_METER_LIST") &&
                MeterParam["AUTO_METER_LIST"].ToString() == "1")
            {
                AutoAddMeters = true;
            }
        }

        /// <summary>
        /// Builds the association request for the concentrator or for a meter from a fixed byte
        /// sequence, with the first eight password characters spliced in as single bytes; callers
        /// check the result byte of the reply. A password shorter than eight characters throws
        /// IndexOutOfRangeException while the array is built.
        /// </summary>
        private byte[] makeAssociation_Req(string pwd)
        {
            // Null or empty falls back to the same default the constructor uses.
            if (string.IsNullOrEmpty(pwd))
            {
                pwd = 88935860.ToString();
            }
            return new byte[] {
                0x60, 0x36, 0xA1, 0x09, 0x06, 0x07, 0x60, 0x85, 0x74, 0x05, 0x08, 0x01, 0x01, 0x8A, 0x02, 0x07,
                0x80, 0x8B, 0x07, 0x60, 0x85, 0x74, 0x05, 0x08, 0x02, 0x01, 0xAC, 0x0A, 0x80, 0x08,
                (byte)pwd[0], (byte)pwd[1], (byte)pwd[2], (byte)pwd[3], (byte)pwd[4], (byte)pwd[5], (byte)pwd[6], (byte)pwd[7],
                0xBE, 0x10, 0x04, 0x0E, 0x01, 0x00, 0x00, 0x00, 0x06, 0x5F, 0x1F, 0x04, 0x00, 0xB9, 0x58, 0x02, 0x04, 0xB0
            };
        }
            
		/// <summary>
		/// Associates with the concentrator up to repeat times and leaves the base handshake flag
		/// true on success; a call while the flag is already set does nothing. The first success
		/// also reads the concentrator serial and version and loads MeterList. Every exception is
		/// swallowed, so callers learn of failure only from handshake staying false.
		/// </summary>
		public override void HandShake(int repeat)
		{
            int i = 0;
			try
			{
                if (handshake) return;

                // Old input is cleared and both frame counters are reset before a new association,
                // so stale bytes or counters from an earlier session do not mix into the reply.
                ClearInputDataExt(true, true);
                NSClient_ = 0x00;
                NRClient_ = 0x00;

                byte[] buf = null;
                while (i < repeat)
                {
                    // Any failed attempt, whether no reply, a short reply or a nonzero result
                    // byte, counts one try and sends the request again; after repeat failures the
                    // loop ends with handshake false.
                    Write(makeAssociation_Req(password));
                    try
                    {
                        buf = GetBuffer(false, 0, null);
                        // GetBuffer returns the payload without its 8-byte header, so index 0 is
                        // the first byte of the association reply and index 17 is the result byte
                        // tested next.
                        if (buf.Length < 40 || buf[0] != 0x61)
                            throw new NoMessageException();

                        if (buf[17] != 0)
                            throw new Exception("Rejected (maybe incorrect password)");
                    }
                    catch (Exception)
                    {
                        ++i;
                        continue;
                    }

                    //QuerySerial 
                    try
                    {
                        // Runs only on the first association and only while the base MeterSerial
                        // is 0; its exceptions are swallowed, so a failed serial read does not
                        // undo the association.
                        if (first && MeterSerial == 0)
                        {
                            Write(CreateQueryData(1, 2, "0.0.96.1.0.255"));
                            buf = GetBuffer(false, 0, null);
                            CreateHT(buf, false);

                            // The serial reply must parse to exactly one octet-string item, whose
                            // ASCII text is parsed as the serial; text that is not a number leaves
                            // MeterSerial at 0.
                            if (HT.Count == 1 && HT[0] is byte[])
                            {
                                var serial = Encoding.ASCII.GetString((byte[])HT[0]);
                                ulong.TryParse(serial, out MeterSerial);

                                var deviceVersion = "";
                                // The version string is read only after a usable serial reply, and
                                // trailing NUL characters are removed before it is printed.
                                Write(CreateQueryData(1, 2, "0.0.0.2.1.255"));
                                buf = GetBuffer(false, 0, null);
                                CreateHT(buf, false);
                                if (HT.Count == 1 && HT[0] is byte[])
                                {
                                    deviceVersion = Encoding.ASCII.GetString((byte[])HT[0]).TrimEnd('\u0000');
                                }

                                WWErrors.ToConsole(Properties.CommonResource.cMeterSerial + " " + serial + ", " + Properties.CommonResource.logDeviceVersion + " " + deviceVersion);
                            }
                        }
                    }
                    catch { }
                    // The flag is set before the meter-list work, because GetMetersList and
                    // UpdateMeterList send and read over the established association.
                    handshake = true;

                    //Get meter list on homenet
                    if (first & handshake)
                    {
                        // With auto import on, the concentrator's list is read and written into
                        // the database before the list is loaded.
                        if (AutoAddMeters)
                        {
                            WWErrors.ToConsole(Properties.CommonResource.logAutoMeterListUpdate);

                            if (GetMetersList())
                            {
                                HandleMeterList(MeterList);
                            }
                        }
                        
                        // MeterList is cleared and reloaded from the database whether or not the
                        // concentrator list was imported, so the database, not the concentrator
                        // reply, decides which meters are read.
                        UpdateMeterList(true);
                        // Without meters and without auto import, the association is marked
                        // unusable and first stays true, so the next HandShake call repeats the
                        // whole setup; with auto import an empty list is accepted.
                        if (MeterList.Count == 0 && !AutoAddMeters)
                        {
                            WWErrors.ToConsole(Properties.CommonResource.logNoMeterForReq);
                            handshake = false;
                            return;
                        }
                    }
                    // Reaching here means a successful association, so the loop ends without more
                    // attempts.
                    first = false;
                    break;
                }
			}
			catch (Exception)
			{
			}
			
		}

        /// <summary>
        /// Asks the concentrator for its meter list only when MeterList is empty, turns each record
        /// into an sMeter with defaults, and returns whether MeterList has any entries afterwards;
        /// read or parse errors are logged and give false.
        /// </summary>
        private bool GetMetersList()
        {
            if (MeterList.Count <= 0)
            {
                if (useDump) { WWErrors.ToConsole("Get meters list..."); }
                Write(CreateQueryData(1, 2, "1.0.96.128.6.255"));
                byte[] buf;
                // CreateHT is called with useNull so that null fields still take a slot, keeping
                // every record exactly step_len items long; the serial is the first item of each
                // record.
                int step_len = 11;

                try
                {
                    buf = GetBuffer(false, 0, null);

                    CreateHT(buf, true);
                    // Fewer than step_len items means there is no complete record, and MeterList
                    // is left untouched.
                    if (HT.Count >= step_len)
                    {
                        MeterList.Clear();
                        for (int i = 0; i < HT.Count; i += step_len)
                        {
                            ulong parsedSerial;
                            // The serial bytes are printed as hex and the digits parsed as a
                            // decimal number, so bytes 00 00 12 34 56 78 give 12345678. A byte
                            // with a hex letter makes the parse fail and the serial 0, and an item
                            // that is not an octet string throws, which is caught and returns
                            // false.
                            ulong serial_ = ulong.TryParse(BitConverter.ToString((byte[])HT[i + 0]).Replace("-", ""), out parsedSerial) ? parsedSerial : 0;
                            // The first decimal digit picks the type: serial 12345678 gives
                            // MIPA_1, and any other leading digit gives MIPA_3. The interval is
                            // fixed at 30 minutes and pwd is left null.
                            sMeter newMeter = new sMeter()
                            {
                                Serial = serial_,
                                LN = "",
                                idType = serial_.ToString().StartsWith("1") ? (int)eKCM05MeterType.MIPA_1 : (int)eKCM05MeterType.MIPA_3,
                                meterInt = 30,
                                pwd = null,
                                activeOnDCU = true
                            };
                            MeterList.Add(newMeter);
                        }
                        if (useDump) { WWErrors.ToConsole("Meters count={0}", MeterList.Count); }
                    }
                }
                catch (Exception e)
                {
                    WWErrors.ToConsole("GetMetersList exception: {0}", e.Message);
                    return false;
                }
            }

            // Also true when MeterList already had entries on entry, since no request is sent
            // then.
            return (MeterList.Count > 0);
        }

        /// <summary>
        /// Loads the meters linked to this device's feeder from the database when MeterList is
        /// empty, or always when reRead clears it first. Returns false only on an exception, which
        /// can leave a partly filled list; an empty result still returns true.
        /// </summary>
        private bool UpdateMeterList(bool reRead = false)
        {
            try
            {
                if (reRead)
                {
                    MeterList.Clear();
                }
                if (MeterList.Count <= 0)
                {
                    // Each coalesce defaults a flag to 1, so a meter with no t_schetextparam row
                    // for this port and table is read for that kind of data, and only a row with
                    // active 0 switches it off. Meters with dt_end set are left out.
                    string curSql = string.Format("select l.*,m.idSchet,m.serial,m.idtypeschet,m.dt_start,\r\n" +
                        " coalesce(p1.active,1) as needAu,\r\n" +
                        " coalesce(p5.active,1) as needCur,\r\n" +
                        " coalesce(p2.active,1) as needReadGN,\r\n" +
                        " coalesce(p6.active,1) as needReadGP,\r\n" +
                        " coalesce(p3.active,1) as needEvent, \r\n" +
                        " coalesce(p7.active,1) as needGrParam,\r\n" +
                        " g.value as meterInt, mp.val as ln \r\n" +
                        "from t_FiderLink l, sp_grcom g, t_schet m\r\n" +
                        " left join t_schetparam mp on mp.idschet=m.idschet and mp.paramname='LN'\r\n" +
                        " left join t_schetextparam p1 on m.idschet=p1.idschet and p1.idtable=1 and p1.idport={0}\r\n" +
                        " left join t_schetextparam p5 on m.idschet=p5.idschet and p5.idtable=5 and p5.idport={0}\r\n" +
                        " left join t_schetextparam p2 on m.idschet=p2.idschet and p2.idtable=2 and p2.idport={0}\r\n" +
                        " left join t_schetextparam p6 on m.idschet=p6.idschet and p6.idtable=6 and p6.idport={0}\r\n" +
                        " left join t_schetextparam p3 on m.idschet=p3.idschet and p3.idtable=3 and p3.idport={0}\r\n" +
                        " left join t_schetextparam p7 on m.idschet=p7.idschet and p7.idtable=7 and p7.idport={0}\r\n" +
                        "where l.idMaster={1} and m.idFiders=l.idSlave and m.dt_end is null and g.idgrcom=m.idgrcom",
                        PortID, idFider);
                    // With a sub-device selection, the list is narrowed to feeders whose meters
                    // are in SubDevicesString.
                    if (SubDevices != null)
                    {
                        curSql += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
                    }
                    var conn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                    var read = SQLQuery.Select(curSql, conn, true);
                    // A missing LN parameter comes back as DBNull, whose ToString is an empty
                    // string, so LogicalName then falls back to the serial. Meters from this query
                    // keep pwd null.
                    while (read.Read())
                    {
                        MeterList.Add(new sMeter()
                        {
                            Serial = Convert.ToUInt64(read["serial"]),
                            LN = read["ln"].ToString(),
                            idType = Convert.ToInt32(read["idtypeschet"]),
                            needAu = (read["needAu"].ToString() == "1" ? true : false),
                            needCur = (read["needCur"].ToString() == "1" ? true : false),
                            needReadGN = (read["needReadGN"].ToString() == "1" ? true : false),
                            needReadGP = (read["needReadGP"].ToString() == "1" ? true : false),
                            needEvent = (read["needEvent"].ToString() == "1" ? true : false),
                            needGrParam = (read["needGrParam"].ToString() == "1" ? true : false),
                            idSlave = Convert.ToInt32(read["idSlave"]),
                            idSchet = Convert.ToInt32(read["idSchet"]),
                            meterInt = Convert.ToInt32(read["meterInt"]),
                            dtStart = Convert.ToDateTime(read["dt_start"]),
                        });
                    }
                    read.Close();
                }
                return true;
            }
            catch (Exception e)
            {
                WWErrors.ToConsole("UpdateMeterList exception: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Associates if needed and reads the object at 0.0.1.0.0.255 with class id 8. Returns
        /// default(DateTime) when the reply does not hold exactly one item; errors are wrapped by
        /// WWErrors.CatchException and thrown.
        /// </summary>
        public override DateTime GetTime()
		{
			DateTime dt = new DateTime();
			try
			{
				HandShake(Repeat);

				Write(CreateQueryData(8, 2, "0.0.1.0.0.255")); // 0.0.1.0.0.FF
				byte[] buf = GetBuffer(false, 0, null);

				CreateHT(buf, false);

                // The default DateTime passed as the base supplies year 1, month 1 and day 1 for
                // any wildcard field in the reply.
                if (HT.Count == 1)
                    dt = GetDT(dt, (byte[])HT[0]);
			}
			catch(Exception e)
			{
                throw WWErrors.CatchException(e, true, true, Capt + ": "+Properties.CommonResource.logUspdRequestTimeReadError);
			}

			return dt;
		}

		public override void SetTime(DateTime newTime)
		{
		}

		/// <summary>
		/// Reads profile data through the concentrator or directly, depending on readFrozenData.
		/// </summary>
		public override void LoadProfileData()
		{
			LoadProfileDataFromDCUOrDirectly(readFrozenData);
		}

        //read GR
        private void LoadProfileDataFromDCUOrDirectly(bool frozenData, byte profileNum = 0)
        {
            // Reads each meter's interval profile in 12-hour windows from its last stored point to
            // now and stores energy values, plus quality values when they share the profile, as
            // AddToData and AddToQuality calls. Before the window loop it settles which profile
            // number and column list to use, from meter parameters or by asking the meter. A
            // missing or short reply throws out of the whole method; a rejected association while
            // learning the profile skips only that meter, but inside the window loop it throws.
            HandShake(Repeat);
            if (!handshake) return;

            DateTime now = DateTime.Now;
            // Flush period for collected rows; with the 12-hour window below, rows are written
            // after every window.
            TimeSpan step = new TimeSpan(12, 0, 0);

            foreach (var meter in MeterList)
            {
                bool addGR = false, addGP = false;

                // Cleared on each pass, so LoadQualityParams reads quality values separately
                // unless this pass handles them from the profile.
                meter.qpLoaded = false;
                if (meter.needReadGN || meter.needReadGP)
                {
                    string MeterSerial = meter.Serial.ToString();
                    if (MeterSerial == "" || MeterSerial == "0") continue;
                    WWErrors.ToConsole("=== {0} {1} ===", new object[] { Properties.CommonResource.cMeter, MeterSerial });
                    int idFider = meter.idSlave;
                    int idSchet = meter.idSchet;

                    // The two last-point sources are compared by calendar date only, and the
                    // quality-group date replaces the profile date only when it falls on a later
                    // day.
                    DateTime LastPointProfile = MeterDevice.GetLastPointProfilV2(idSchet, PortID);
                    DateTime LastPointProfileGr = MeterDevice.GetLastDataGrPokazV2(idSchet, PortID);
                    if (LastPointProfileGr.Date > LastPointProfile.Date)
                        LastPointProfile = LastPointProfileGr;

                    DateTime dtStart = LastPointProfile;
                    DateTime newProfileTime = dtStart;
                    // Nothing is read until at least one interval has passed since the start
                    // point; with meterInt 30 and a last point 20 minutes ago, the meter is
                    // skipped.
                    if (dtStart.AddMinutes(meter.meterInt) > DateTime.Now)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.logLoadProfileDataNotNeed);
                        continue;
                    }
                    else
                    {
                        WWErrors.ToConsole(Properties.CommonResource.cMeter + " " + MeterSerial + ". " + Properties.CommonResource.cLoadProfileDataFrom +
                            dtStart.ToString() + ")");
                    }

                    int meterInt = meter.meterInt;
                    int qualityInt = 12;
                    var sqls_ = new List<string>();
                    var profileConfig = new List<string>();
                    bool loginDone = true;
                    byte[] buf;

                    var cmdParams = new List<byte>();
                    int gpn = 1;

                    // loginDone is true here, so profile discovery always runs; the variable is
                    // reused below to decide whether the window loop associates first.
                    if (loginDone)
                    {
                        string parName = "AP_MipaPNum";
                        // A cached AP_MipaPNum is used only when it parses to 1 or 2. A failed
                        // TryParse sets profileNum to 0, and then profiles 1 and 2 are asked for
                        // their period.
                        if (!meter.meterParam.Contains(parName) ||
                            !byte.TryParse(meter.meterParam[parName].ToString(), out profileNum) ||
                            profileNum <= 0 || profileNum > 2)
                        {
                            //try to get it
                            cmdParams.Clear();
                            cmdParams.AddRange(meter.GatewayReq);
                            cmdParams.AddRange(makeAssociation_Req(meter.pwd));
                            Write(cmdParams.ToArray());
                            buf = GetBuffer(false, 0, null);

                            // Replies under 40 bytes count as missing and throw. The association
                            // result byte is then read 17 bytes past the gateway lead of 3 plus
                            // the serial length, so a 12-character serial puts it at index 32.
                            if (buf.Length < 40 || (buf[0] != 0xe7 && buf[2 + buf[2]] != 0x61))
                                throw new NoMessageException();

                            if (buf[3 + buf[2] + 17] != 0)
                            {
                                WWErrors.ToConsole("Rejected (maybe incorrect password)");
                                continue;
                            }

                            // Profiles 1 and 2 are tried in order, and the first whose first reply
                            // item equals the interval in seconds wins; with meterInt 30 the match
                            // value is 1800. The match is saved as AP_MipaPNum, so later passes
                            // skip this search.
                            for (byte n = 0x01; n <= 0x02; n++)
                            {
                                cmdParams.Clear();
                                cmdParams.AddRange(meter.GatewayReq);
                                cmdParams.AddRange(MeterDevice.HexToBytes(String.Format("C0 01 C1 00 07 00 00 63 {0:X2} 00 FF 04 00", n)));
                                Write(cmdParams.ToArray());
                                buf = GetBuffer(false, 0, null, 0, meter);
                                if (buf.Length > 3)
                                {
                                    CreateHT(buf, false);
                                    if ((uint)HT[0] == meterInt * 60)
                                    {
                                        profileNum = n;
                                        SetMeterParam(parName, profileNum.ToString(), meter.idSchet);
                                        if (useDump)
                                            WWErrors.ToConsole(String.Format("Using profile {0}", profileNum));
                                        break;
                                    }
                                }
                            }
                        }

                        // A profile number of 0 here means none was cached or found, and the meter
                        // is skipped for this pass.
                        if (profileNum == 0)
                        {
                            WWErrors.ToConsole(String.Format(Properties.CommonResource.cMeterNoProfile, meter.meterInt), this);
                            continue;
                        }

                        // MIPA_GPN names the profile that holds quality columns; only 1 or 2 is
                        // accepted, and otherwise gpn stays 1.
                        if (meter.meterParam.ContainsKey("MIPA_GPN"))
                        {
                            int profileNum_;
                            var vl = meter.meterParam["MIPA_GPN"]?.ToString();
                            if (int.TryParse(vl, out profileNum_))
                            {
                                if (profileNum_ == 1 || profileNum_ == 2)
                                {
                                    gpn = profileNum_;
                                }
                            }
                        }

                        // A cached AP_MipaProfile list of dotted OBIS strings, separated by spaces
                        // or semicolons, avoids asking the meter for its columns.
                        bool needLoadCfg = false;
                        string cfgName = "AP_MipaProfile";
                        if (meter.meterParam.Contains(cfgName))
                        {
                            try
                            {
                                profileConfig = meter.meterParam[cfgName].ToString().Split(new char[] { ' ', ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                                if (profileConfig != null && profileConfig.Count > 0)
                                {
                                    needLoadCfg = true;
                                    if (useDump)
                                    {
                                        WWErrors.ToConsole("Load profile obis: {0}", string.Join(" ", profileConfig));
                                    }
                                }
                            }
                            catch { }
                        }

                        // Without a cached column list, the meter is associated and asked for the
                        // chosen profile's column descriptions.
                        if (!needLoadCfg)
                        {
                            //try to get it
                            cmdParams.Clear();
                            cmdParams.AddRange(meter.GatewayReq);
                            cmdParams.AddRange(makeAssociation_Req(meter.pwd));
                            Write(cmdParams.ToArray());
                            buf = GetBuffer(false, 0, null);

                            if (buf.Length < 40 || (buf[0] != 0xe7 && buf[2 + buf[2]] != 0x61))
                                throw new NoMessageException();

                            if (buf[3 + buf[2] + 17] != 0)
                            {
                                WWErrors.ToConsole("Rejected (maybe incorrect password)");
                                continue;
                            }

                            cmdParams.Clear();
                            cmdParams.AddRange(meter.GatewayReq);
                            cmdParams.AddRange(MeterDevice.HexToBytes(String.Format("C0 01 C1 00 07 00 00 63 {0:X2} 00 FF 03 00", profileNum)));
                            Write(cmdParams.ToArray());
                            buf = GetBuffer(false, 0, null, 0, meter);

                            if (buf.Length <= 14)
                            {
                                WWErrors.ToConsole(MeterSerial + " " + Properties.CommonResource.cNoData);
                                continue;
                            }

                            CreateHT(buf, false);
                            if (HT.Count <= 0)
                            {
                                WWErrors.ToConsole("Error: No Load profile config");
                                continue;
                            }

                            // The ASCII number after the reply's gateway lead must match this
                            // meter's serial, so a reply from another meter is not taken as this
                            // meter's layout.
                            if (getGatewaySerial(buf, 3, buf[2]) != meter.Serial)
                            {
                                WWErrors.ToConsole("Error: Get Load profile from another meter: " + HT[0].ToString());
                                continue;
                            }

                            if (profileConfig == null)
                            {
                                profileConfig = new List<string>();
                            }
                            else
                            {
                                profileConfig.Clear();
                            }

                            // Only octet-string items of the column reply are kept, each becoming
                            // one dotted OBIS string; the row loop later treats column 0 as the
                            // timestamp and reads values from column 1 on. The dotted list is
                            // saved as AP_MipaProfile.
                            for (int i = 0; i < HT.Count; i++)
                            {
                                if (HT[i] is byte[])
                                {
                                    byte[] bufbuf = (byte[])HT[i];
                                    profileConfig.Add(BytesToOBIS(bufbuf));
                                }
                            }
                            if (useDump)
                            {
                                WWErrors.ToConsole("Load profile config: {0}", string.Join(" ", profileConfig));
                            }
                            SetMeterParam(cfgName, string.Join(" ", profileConfig), meter.idSchet);
                        }
                    }

                    // Frozen reads go to the concentrator, so no meter association is needed in
                    // the window loop; direct reads associate once before the first window.
                    loginDone = !frozenData;

                    while (dtStart < now)
                    {
                        if (loginDone)
                        {
                            cmdParams.Clear();

                            cmdParams.AddRange(meter.GatewayReq);
                            cmdParams.AddRange(makeAssociation_Req(meter.pwd));
                            Write(cmdParams.ToArray());
                            buf = GetBuffer(false, 0, null);

                            if (buf.Length < 40 || (buf[0] != 0xe7 && buf[2 + buf[2]] != 0x61))
                                throw new NoMessageException();

                            if (buf[3 + buf[2] + 17] != 0)
                                throw new Exception("Rejected (maybe incorrect password)");

                            loginDone = false;
                        }

                        // Windows are 12 hours long and end one second early, so a start of 00:00
                        // gives a request from 00:00:00 to 11:59:59, and the next window starts at
                        // 12:00.
                        DateTime dtEnd = dtStart.AddHours(qualityInt);
                        WWErrors.ToConsole(MeterSerial + " " + string.Format(Properties.CommonResource.logReadProfileFromTo,
                            dtStart.ToString(MainVar.cDTime), dtEnd.ToString(MainVar.cDTime)));
                        dtEnd = dtEnd.AddSeconds(-1);

                        byte[] from = new byte[12];
                        DateToBytes(from, 0, dtStart);
                        byte[] to = new byte[12];
                        DateToBytes(to, 0, dtEnd);

                        // The frozen request goes without a gateway prefix and carries 7-byte
                        // dates, the meter's BCD logical name as selector and the profile number.
                        // The direct request adds the gateway prefix and a range with 12-byte
                        // dates from DateToBytes.
                        if (frozenData)
                        {
                            cmdParams.Clear();
                            cmdParams.AddRange(HexToBytes(String.Format("C0 01 C1 00 07 01 00 63 01 00 FF 04 01 01 01 03 02 04 02 04 12 00 08 09 06 00 00 01 00 00 FF 0F 02 12 00 00")));

                            cmdParams.AddRange(new byte[] { 0x09, 0x07 });
                            cmdParams.AddRange(DateToBytes7(dtStart));
                            cmdParams.AddRange(new byte[] { 0x09, 0x07 });
                            cmdParams.AddRange(DateToBytes7(dtEnd));

                            cmdParams.AddRange(HexToBytes(String.Format("01 00 02 04 02 04 12 00 01 09 06 00 00 60 01 00 FF 0F 02 12 00 00")));

                            cmdParams.AddRange(HexToBytes(String.Format("09 06 00 00 00 00 00 00")));
                            cmdParams.AddRange(HexToBytes(String.Format("09 06 99 99 99 99 99 99")));

                            cmdParams.AddRange(HexToBytes(String.Format("01 01")));
                            cmdParams.AddRange(meter.LogicalToBCDBytes);

                            cmdParams.AddRange(HexToBytes(String.Format("02 04 02 04 12 00 07 09 06 00 00 63 {0:X2} 00 FF 0F 02 12 00 00 01 00 01 00 01 00", profileNum)));
                        }
                        else
                        {
                            cmdParams.Clear();
                            cmdParams.AddRange(meter.GatewayReq);
                            cmdParams.AddRange(HexToBytes(String.Format("C0 01 C1 00 07 00 00 63 {0:X2} 00 FF 02 01 01 02 04 02 04 12 00 08 09 06 00 00 01 00 00 FF 0F 02 12 00 00", profileNum)));
                            cmdParams.AddRange(new byte[] { 0x09, 0x0c });
                            cmdParams.AddRange(from);
                            cmdParams.AddRange(new byte[] { 0x09, 0x0c });
                            cmdParams.AddRange(to);
                            cmdParams.AddRange(new byte[] { 0x01 /*Null*/, 0x00 });
                        }
                        Write(cmdParams.ToArray());

                        // Only direct replies are read with the meter, which makes GetBuffer apply
                        // its 15-byte offset for block handling.
                        if (frozenData)
                        {
                            buf = GetBuffer(false, 0, null);
                        }
                        else
                        {
                            buf = GetBuffer(false, 0, null, 0, meter);
                        }

                        // A reply of 14 bytes or less holds no rows; the window is skipped and the
                        // next one is requested.
                        if (buf.Length <= 14)
                        {
                            WWErrors.ToConsole(MeterSerial + " " + Properties.CommonResource.cNoData);
                            dtStart = dtStart.AddHours(qualityInt);
                            continue;
                        }

                        // Nulls are kept as NO_DATA items, so every row stays profileConfig.Count
                        // items wide.
                        CreateHT(buf, true);

                        if (HT.Count <= 0)
                        {
                            WWErrors.ToConsole(MeterSerial + " No data");
                            dtStart = dtStart.AddHours(qualityInt);
                            continue;
                        }

                        // Frozen replies start with one extra item, the meter's BCD logical name,
                        // which is checked below and skipped by starting rows after it.
                        int header = frozenData ? 1 : 0;

                        // The item count after the header must be a whole number of rows; with 5
                        // columns, 23 items fail the check. A failure, or a reply for another
                        // meter, ends this meter's windows, and rows already collected are still
                        // written after the loop.
                        if ((HT.Count - header) % profileConfig.Count != 0)
                        {
                            WWErrors.ToConsole(string.Format("{0} Incorrect data length={1} expected to be a multiple of {2}", MeterSerial, HT.Count - header, profileConfig.Count));
                            break;
                        }

                        if (frozenData && BcdToString(HT[0] as byte[]) != meter.LogicalName)
                        {
                            WWErrors.ToConsole("Answer from another meter (" + BcdToString(HT[0] as byte[]) + " expected " + meter.LogicalName + ")");
                            break;
                        }

                        // Rows are found by skipping to the next octet-string item, the timestamp,
                        // and stepping a full row width after each one; a row stamped after the
                        // start of this pass ends the window.
                        int t = header;
                        while (t < HT.Count)
                        {
                            while (t < HT.Count && !(HT[t] is byte[]))
                                t++;
                            if (t >= HT.Count)
                                break;

                            DateTime tmpdt = GetDT(dtStart, (byte[])HT[t]);
                            if (tmpdt > now)
                                break;

                            // Column OBIS strings are rewritten in place to comma form, with group
                            // B 0 turned into 1, so "1.0.1.29.0.255" becomes "1,1,1,29,0,255";
                            // later rows see the rewritten string and it changes no further.
                            for (int i = 1; i < profileConfig.Count; i++)
                            {
                                profileConfig[i] = profileConfig[i].Replace('.', ',');
                                if (profileConfig[i].StartsWith("1,0,"))
                                    profileConfig[i] = "1,1," + profileConfig[i].Substring(4);

                                string[] ObisParts = profileConfig[i].Split(',');

                                // When the quality columns live in this same profile, they are
                                // stored from here. The meter's qpLoaded then makes LoadQualityParams
                                // skip its separate read for this meter in this cycle.
                                if (meter.needGrParam && gpn == profileNum)
                                {
                                    // Null cells carry NO_DATA and are skipped; other cells are
                                    // parsed as whole numbers from their text.
                                    if (HT[i + t] is ulong && (ulong)HT[i + t] == NO_DATA)
                                        continue;
                                    double qualityVal = Int32.Parse(HT[i + t].ToString());
                                    int actualSqlQualityCode = KCM_MIPA.getParamCode(ObisParts, ref qualityVal, ref addVal, ref paramVals);
                                    if (actualSqlQualityCode > 0)
                                    {
                                        sqls_.Add(MainVar.MakeExecSQL("AddToQuality", string.Format("{0},'{1}',{2},{3}", 
                                            idFider, tmpdt.ToString(MainVar.cDTime), actualSqlQualityCode, qualityVal.ToString("F5").TrimEnd('0').TrimEnd('.'))));
                                    }
                                    meter.qpLoaded = true;
                                    if (actualSqlQualityCode > 0)
                                        continue;
                                }

                                // Energy columns are those with group A 1, channel C up to 8 and D
                                // 8, 5, 29 or 30. D 5 and 29 need needReadGN, D 8 and 30 need
                                // needReadGP, and only unsigned 32- or 16-bit values are stored,
                                // scaled by 1/1000.
                                if (ObisParts[0] == "1" && int.Parse(ObisParts[2]) <= 8)
                                {
                                    if (ObisParts[3] == "8" || ObisParts[3] == "5" || ObisParts[3] == "29" || ObisParts[3] == "30")
                                    {
                                        if ((meter.needReadGN || (ObisParts[3] != "5" && ObisParts[3] != "29")) &&
                                            (meter.needReadGP || (ObisParts[3] != "8" && ObisParts[3] != "30")))
                                        {
                                            double val;
                                            if (HT[i + t] is uint)
                                                val = (uint)HT[i + t] / 1000d;
                                            else if (HT[i + t] is ushort)
                                                val = (ushort)HT[i + t] / 1000d;
                                            else
                                                continue;

                                            DateTime valDt = tmpdt;
                                            // D 29 values are dated one interval earlier. D 5
                                            // values are also dated back, divided by the number of
                                            // intervals per hour and stored as D 29, so 2.0 with
                                            // meterInt 15 becomes 0.5. D 8 values keep the row
                                            // time and are stored as D 30.
                                            if (ObisParts[3] == "29")
                                            {
                                                valDt = valDt.AddMinutes(-meterInt);
                                                addGR = true;
                                            }
                                            else if (ObisParts[3] == "5")
                                            {
                                                val /= 60 / meterInt;
                                                valDt = valDt.AddMinutes(-meterInt);
                                                ObisParts[3] = "29";
                                                addGR = true;
                                            }
                                            else if (ObisParts[3] == "30")
                                            {
                                                addGP = true;
                                            }
                                            else if (ObisParts[3] == "8")
                                            {
                                                ObisParts[3] = "30";
                                                addGP = true;
                                            }

                                            // Interval number within the day, counted from 1: a
                                            // dated time of 10:30 with meterInt 30 gives 630 / 30
                                            // + 1 = 22.
                                            int intervalNum = (valDt.Hour * 60 + valDt.Minute) / meterInt + 1;

                                            // Channels 5 to 8 are stored as -1 to -4; channels 1
                                            // to 4 keep their number.
                                            string channel = ObisParts[2];
                                            if (channel == "5")
                                                channel = "-1";
                                            else if (channel == "6")
                                                channel = "-2";
                                            else if (channel == "7")
                                                channel = "-3";
                                            else if (channel == "8")
                                                channel = "-4";

                                            // Each stored value becomes one AddToData call with
                                            // the feeder id, dated time, value, channel, the
                                            // rewritten D group and the interval number, plus
                                            // fixed fields.
                                            sqls_.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,{3},{4},0,255,100,{5}",
                                                idFider, valDt.ToString(MainVar.cDTime), val, channel, ObisParts[3], intervalNum)));
                                        }
                                    }
                                }
                            }
                            // The next row starts a full row width after this timestamp; the skip
                            // loop at the top realigns on the next octet string if needed.
                            t += profileConfig.Count;
                        }

                        dtStart = dtStart.AddHours(qualityInt);
                        // Rows are written once the start has moved a full step past the last
                        // flush; the success flags are raised only when something was written.
                        if (dtStart - newProfileTime >= step)
                        {
                            if (sqls_.Count > 0)
                            {
                                queryResult = sqls_.ToArray();
                                ExecSqls();
                                GetGrOK |= addGR;
                                GetGrPOK |= addGP;
                            }
                            newProfileTime = dtStart;
                            sqls_.Clear();
                        }
                    }

                    // Rows left over, for example after a break on a bad reply, are written here.
                    if (sqls_.Count > 0)
                    {
                        queryResult = sqls_.ToArray();
                        ExecSqls();
                        GetGrOK |= addGR;
                        GetGrPOK |= addGP;
                    }
                }
            }
        }


        /// <summary>
        /// Builds an object reference. With class and attribute both 0 it is only the six OBIS
        /// bytes; otherwise it is nine bytes of 0, class, the six OBIS bytes and the attribute, so
        /// ("0.0.99.98.0.255", 7, 2) gives 00 07 00 00 63 62 00 FF 02. Non-numeric parts or fewer
        /// than six parts throw.
        /// </summary>
        private byte[] ObisToArray(string obis, byte cl_id, byte attr)
        {
            string[] parts = obis.Split('.');
            if (cl_id == 0 && attr == 0)
            {
                return new byte[] {
                    byte.Parse(parts[0]), byte.Parse(parts[1]), byte.Parse(parts[2]), byte.Parse(parts[3]), byte.Parse(parts[4]), byte.Parse(parts[5])
                };
            }
            return new byte[] { 
                0x00, cl_id, byte.Parse(parts[0]), byte.Parse(parts[1]), byte.Parse(parts[2]), byte.Parse(parts[3]), byte.Parse(parts[4]), byte.Parse(parts[5]), attr
            };
        }

        /// <summary>
        /// Parses len ASCII characters from start as a serial number; text that is not a number
        /// gives 0.
        /// </summary>
        private ulong getGatewaySerial(byte[] buf, int start, int len)
        {
            ulong serialNum;
            if (ulong.TryParse(System.Text.Encoding.ASCII.GetString(buf, start, len), out serialNum))
            {
                return serialNum;
            }
            return 0;
        }

        /// <summary>
        /// Reads daily billing values through the concentrator or directly, depending on
        /// readFrozenData.
        /// </summary>
        public override void LoadArchiveData()
        {
            LoadArchiveDataFromDCUOrDirectly(readFrozenData);
        }

        /// <summary>
        /// For each meter needing billing data, reads the billing profile from the day after the
        /// last stored billing day through today in 20-day windows and stores kWh register values
        /// by day. The column list comes from AP_MipaBill or is asked from the meter and saved. As
        /// in the profile loader, a missing reply throws out of the method, while a rejected
        /// association during column discovery skips only that meter.
        /// </summary>
        private void LoadArchiveDataFromDCUOrDirectly(bool frozenData)
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveData + " (Frozen Data)", this);

            HandShake(Repeat);
            if (!handshake) return;

            DateTime currDay = DateTime.Today;
            // Declared outside the meter loop, so each meter reuses the list object and either
            // replaces it from AP_MipaBill or clears and refills it.
            List<string> profileConfig = null;

            bool loginDone = true;
            foreach (var meter in MeterList)
            {
                if ((!meter.needAu && !meter.needCur)) continue;
                string MeterSerial = meter.Serial.ToString();
                if (MeterSerial == "" || MeterSerial == "0") continue;

                loginDone = true;

                WWErrors.ToConsole("=== {0} {1} ===", new object[] { Properties.CommonResource.cMeter, MeterSerial });
                int idFider = meter.idSlave;

                // Reading starts the day after the last stored billing value; when that day is
                // after today, the meter is up to date.
                DateTime dtStart = MeterDevice.GetLastDataBillingV2(meter.idSchet, PortID);
                DateTime dtStart_ = dtStart.AddDays(1);
                if (dtStart_ > DateTime.Today)
                {
                    if (useDump)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.cDailyReadNotNeed, dtStart_.AddDays(-1).ToString(MainVar.cDT));
                    }
                    continue;
                }

                var sqls_ = new List<string>();
                var cmdParams = new List<byte>();

                byte[] buf;
                bool hasEnergyObis = false;
                if (loginDone)
                {
                    bool toReadFromCfg = false;

                    if (meter.meterParam.Contains("AP_MipaBill"))
                    {
                        try
                        {
                            profileConfig = meter.meterParam["AP_MipaBill"].ToString().Split(new char[] { ' ', ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                            if (profileConfig != null && profileConfig.Count > 0)
                            {
                                toReadFromCfg = true;

                                if (useDump)
                                {
                                    WWErrors.ToConsole("Billing profile obis: {0}", string.Join(" ", profileConfig));
                                }
                            }
                        }
                        catch { }
                    }

                    if (!toReadFromCfg)
                    {
                        //try to get it
                        cmdParams.Clear();
                        cmdParams.AddRange(meter.GatewayReq);
                        cmdParams.AddRange(makeAssociation_Req(meter.pwd));
                        Write(cmdParams.ToArray());
                        buf = GetBuffer(false, 0, null);

                        if (buf.Length < 40 || (buf[0] != 0xe7 && buf[2 + buf[2]] != 0x61))
                            throw new NoMessageException();

                        if (buf[3 + buf[2] + 17] != 0)
                        {
                            WWErrors.ToConsole("Rejected (maybe incorrect password)");
                            continue;
                        }

                        // Asks the meter for the billing profile's column descriptions through the
                        // gateway; as in the profile loader, only octet-string items are kept as
                        // columns.
                        cmdParams.Clear();
                        cmdParams.AddRange(meter.GatewayReq);
                        cmdParams.AddRange(HexToBytes(String.Format("C0 01 C1 00 07 00 00 62 02 00 FF 03 00")));
                        Write(cmdParams.ToArray());
                        buf = GetBuffer(false, 0, null, 0, meter);

                        if (buf.Length <= 14)
                        {
                            WWErrors.ToConsole(MeterSerial + " " + Properties.CommonResource.cNoData);
                            continue;
                        }

                        CreateHT(buf, false);
                        if (HT.Count <= 0)
                        {
                            WWErrors.ToConsole("Error: No billing profile config");
                            continue;
                        }

                        if (getGatewaySerial(buf, 3, buf[2]) != meter.Serial)
                        {
                            WWErrors.ToConsole("Error: Get billing profile from another meter: " + HT[0].ToString());
                            continue;
                        }

                        if (profileConfig == null)
                        {
                            profileConfig = new List<string>();
                        }
                        else
                        {
                            profileConfig.Clear();
                        }

                        for (int i = 0; i < HT.Count; i++)
                        {
                            if (HT[i] is byte[])
                            {
                                byte[] buf_tmp = (byte[])HT[i];
                                profileConfig.Add(BytesToOBIS(buf_tmp));
                            }
                        }
                        if (useDump)
                        {
                            WWErrors.ToConsole("Billing "+ ( frozenData ? "DCU " : "") + "profile config: " + string.Join(" ", profileConfig));
                        }
                        SetMeterParam("AP_MipaBill", string.Join(" ", profileConfig), meter.idSchet);
                    }
                    // Records whether any column ends in .1.8.0.255; the test runs on the dotted
                    // strings, before the loop below rewrites them.
                    hasEnergyObis = profileConfig.Find((t) =>
                    {
                        return t.EndsWith(".1.8.0.255");
                    }) != null;
                }

                // Window length in days for billing requests.
                int qualityInt = 20;

                loginDone = !frozenData;

                while (dtStart_.Date <= currDay.Date)
                {
                    WWErrors.ToConsole(string.Format(Properties.CommonResource.logReadAutoreadFrom, MeterSerial, dtStart_.ToString(MainVar.cDT)));
                    if (loginDone)
                    {
                        cmdParams.Clear();

                        cmdParams.AddRange(meter.GatewayReq);
                        cmdParams.AddRange(makeAssociation_Req(meter.pwd));
                        Write(cmdParams.ToArray());
                        buf = GetBuffer(false, 0, null);

                        if (buf.Length < 40 || (buf[0] != 0xe7 && buf[2 + buf[2]] != 0x61))
                            throw new NoMessageException();

                        if (buf[3 + buf[2] + 17] != 0)
                            throw new Exception("Rejected (maybe incorrect password)");

                        loginDone = false;
                    }

                    cmdParams.Clear();

                    byte[] from = new byte[12];
                    DateToBytes(from, 0, dtStart_);
                    // Each window spans 20 days and stops at today: a start on day 1 asks up to
                    // day 20, and the next window starts on day 21.
                    DateTime dt_ = dtStart_.AddDays(qualityInt - 1);
                    if (dt_ > currDay)
                        dt_ = currDay;

                    byte[] to = new byte[12];
                    DateToBytes(to, 0, dt_);
                    // Same request shapes as the profile loader, addressed to the billing profile
                    // instead of a numbered load profile.
                    if (frozenData)
                    {
                        cmdParams.AddRange(HexToBytes(String.Format("C0 01 C1 00 07 01 00 63 01 00 FF 04 01 01 01 03 02 04 02 04 12 00 08 09 06 00 00 01 00 00 FF 0F 02 12 00 00")));
                        cmdParams.AddRange(new byte[] { 0x09, 0x07 });
                        cmdParams.AddRange(DateToBytes7(dtStart_));
                        cmdParams.AddRange(new byte[] { 0x09, 0x07 });
                        cmdParams.AddRange(DateToBytes7(dt_));
                        cmdParams.AddRange(HexToBytes(String.Format("01 00 02 04 02 04 12 00 01 09 06 00 00 60 01 00 FF 0F 02 12 00 00")));
                        cmdParams.AddRange(HexToBytes(String.Format("09 06 00 00 00 00 00 00")));
                        cmdParams.AddRange(HexToBytes(String.Format("09 06 99 99 99 99 99 99")));
                        cmdParams.AddRange(HexToBytes(String.Format("01 01")));
                        cmdParams.AddRange(meter.LogicalToBCDBytes);
                        cmdParams.AddRange(HexToBytes(String.Format("02 04 02 04 12 00 07 09 06 00 00 62 02 00 FF 0F 02 12 00 00 01 00 01 00 01 00")));
                    }
                    else
                    {
                        cmdParams.AddRange(meter.GatewayReq);
                        cmdParams.AddRange(HexToBytes("C0 01 C1 00 07 00 00 62 02 00 FF 02 01 01 02 04 02 04 12 00 08 09 06 00 00 01 00 00 FF 0F 02 12 00 00"));
                        cmdParams.AddRange(new byte[] { 0x09, 0x0c });
                        cmdParams.AddRange(from);
                        cmdParams.AddRange(new byte[] { 0x09, 0x0c });
                        cmdParams.AddRange(to);
                        cmdParams.AddRange(new byte[] { 0x01, 0x00 });
                    }

                    Write(cmdParams.ToArray());
                    if (frozenData)
                    {
                        buf = GetBuffer(false, 0, null);
                    }
                    else
                    {
                        buf = GetBuffer(false, 0, null, 0, meter);
                    }

                    // A short reply still advances the window at the bottom of the loop; an empty
                    // parse advances it here and continues.
                    if (buf.Length <= 14)
                    {
                        WWErrors.ToConsole(MeterSerial + " " + Properties.CommonResource.cNoData);
                    }
                    else
                    {
                        // Nulls are kept as NO_DATA items so that column positions hold across
                        // rows.
                        CreateHT(buf, true);

                        if (HT.Count <= 0)
                        {
                            WWErrors.ToConsole(MeterSerial + " No data");
                            dtStart_ = dtStart_.AddDays(qualityInt);
                            continue;
                        }

                        int header = frozenData ? 1 : 0;
                        if ((HT.Count - header) % profileConfig.Count != 0)
                        {
                            WWErrors.ToConsole(string.Format("{0} Incorrect data length={1} expected to be a multiple of {2}", MeterSerial, HT.Count - header, profileConfig.Count));
                            break;
                        }

                        if (frozenData && BcdToString(HT[0] as byte[]) != meter.LogicalName)
                        {
                            WWErrors.ToConsole("Answer from another meter (" + BcdToString(HT[0] as byte[]) + " expected " + meter.LogicalName + ")");
                            break;
                        }
                        // Rows step a full column width from the header, and only rows dated from
                        // the window start through today are used.
                        for (int t = header; t < HT.Count; t += profileConfig.Count)
                        {
                            DateTime tmpdt = GetDT(dtStart_, (byte[])HT[t]);
                            if (tmpdt <= currDay.Date && tmpdt >= dtStart_)
                            {
                                for (int i = 1; i < profileConfig.Count; i++)
                                {
                                    profileConfig[i] = profileConfig[i].Replace('.', ',');
                                    if (profileConfig[i].StartsWith("1,0,"))
                                        profileConfig[i] = "1,1," + profileConfig[i].Substring(4);

                                    string[] ObisParts = profileConfig[i].Split(',');
                                    // Channel 15 columns are dropped when a .1.8.0.255 column
                                    // exists; otherwise they are stored as channel 1, with the
                                    // column string rewritten so later rows use the same name.
                                    if (ObisParts[2] == "15")
                                    {
                                        if (hasEnergyObis)
                                            continue;
                                        else
                                        {
                                            ObisParts[2] = "1";
                                            profileConfig[i] = profileConfig[i].Replace("1,1,15,8", "1,1,1,8");
                                        }
                                    }

                                    // Only group A 1, D 8 and channel up to 4 values of unsigned
                                    // 32-bit type are stored, scaled by 1/1000, so 123456 becomes
                                    // 123.456.
                                    if ((ObisParts[0] == "1") && ObisParts[3] == "8" && (int.Parse(ObisParts[2]) <= 4))  // kWh
                                    {
                                        UInt32 val = 0;
                                        if (HT[i + t] is UInt32)
                                        {
                                            val = (UInt32)HT[i + t];
                                            double valD = val;

                                            double divval = 1000;
                                            valD = valD / divval;

                                            // The comma-form OBIS string is spliced in as six
                                            // separate arguments, so a column "1,1,1,8,0,255"
                                            // supplies those six values to AddToData between the
                                            // value and the trailing fixed fields.
                                            sqls_.Add(MainVar.MakeExecSQL("AddToData", "" + idFider.ToString() +
                                                ",'" + tmpdt.ToString(MainVar.cDTime) + "'," +
                                                valD.ToString() + "," + profileConfig[i] + ",100,0"));
                                        }
                                    }
                                }
                            }
                        }

                        // Rows are written per window, and any write sets GetAuOK.
                        if (sqls_.Count > 0)
                        {
                            queryResult = sqls_.ToArray();
                            ExecSqls();
                            GetAuOK = true;
                            sqls_.Clear();
                        }
                    }
                    dtStart_ = dtStart_.AddDays(qualityInt);
                }
            }
        }

        public override void LoadEnergyParam()
		{
        }

        /// <summary>
        /// Second running value passed by ref to KCM_MIPA.getParamCode together with paramVals; it
        /// persists across rows and meters.
        /// </summary>
        private double? addVal = null;
        /// <summary>
        /// Joined multi-block reply built by GetBuffer: the first block is stored whole, and later
        /// blocks are appended without their block headers.
        /// </summary>
        private List<byte> tmpBuf = null;

        /// <summary>
        /// Reads quality values for each meter that wants them and did not already get them from
        /// its load profile, one day per request, from the last stored whole-minute value to now,
        /// and stores them with AddToQuality together with per-phase apparent power. It does not
        /// call HandShake and works on MeterList as earlier calls left it. Any exception is wrapped
        /// and thrown, which ends the loop over the remaining meters.
        /// </summary>
        public override void LoadQualityParams()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadQualityParams, this);
            foreach (var meter in MeterList)
            {
                try
                {
                    if (!meter.needGrParam || meter.qpLoaded) continue;
                    string MeterSerial = meter.Serial.ToString();
                    if (MeterSerial == "" || MeterSerial == "0") continue;

                    WWErrors.ToConsole("=== {0} {1} ===", new object[] { Properties.CommonResource.cMeter, MeterSerial });

                    int idFider = meter.idSlave;
                    int idSchet = meter.idSchet;

                    DateTime lastTimeD;
                    // Only rows whose seconds are zero count toward the last stored time; the
                    // seconds test is written for the MS dialect, or in EXTRACT form otherwise.
                    var objectValue = SQLQuery.SelectScalar(
                        string.Format("SELECT MAX(dt) FROM d_quality WHERE idfiders={0} and {1}",
                        idFider, MainVar.cDB_TYPE == "MS" ? "DATEPART(second, dt) = 0" : "EXTRACT(SECOND FROM dt) = 0"), DBToolKit.sqlConn);
                    DateTime meterStartDT = meter.dtStart;
                    // A positive depth limit in days moves the start forward, so a limit of 30
                    // means nothing older than 30 days before today is requested.
                    int meterQLimit = MeterDevice.GetDeep((int)MainVar.EnergyParameters.ldsl, idSchet, PortID);
                    if (meterQLimit > 0)
                    {
                        if (DateTime.Today.AddDays(-meterQLimit) > meterStartDT)
                        {
                            meterStartDT = DateTime.Today.AddDays(-meterQLimit);
                        }
                    }

                    if (objectValue is DBNull)
                    {
                        lastTimeD = meterStartDT;
                    }
                    else
                    {
                        lastTimeD = (DateTime)objectValue;
                    }

                    // The start is clamped to the meter start; a stored time after it moves on by
                    // one minute, so 10:00 gives a next request from 10:01 and the stored row is
                    // not read again.
                    if (lastTimeD < meterStartDT)
                        lastTimeD = meterStartDT;

                    if (lastTimeD > meterStartDT)
                    {
                        lastTimeD = lastTimeD.AddMinutes(1);
                    }
                    // No read when the next start is less than 15 minutes old; this is a return,
                    // so the call ends here rather than moving to the next meter.
                    if (lastTimeD.AddMinutes(15) > DateTime.Now)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.cReadNotNeeded);
                        return;
                    }

                    // The profile number defaults to 1 from AP_MipaPNum, and a failed parse leaves
                    // 0; MIPA_GPN, when 1 or 2, replaces it as the quality profile.
                    byte profileNum = 1;
                    if (meter.meterParam.ContainsKey("AP_MipaPNum"))
                    {
                        byte.TryParse(meter.meterParam["AP_MipaPNum"].ToString(), out profileNum);
                    }
                    int profileNum_ = profileNum;
                    if (meter.meterParam.ContainsKey("MIPA_GPN"))
                    {

                        byte profileNum_tmp;
                        var vl = meter.meterParam["MIPA_GPN"]?.ToString();
                        if (byte.TryParse(vl, out profileNum_tmp))
                        {
                            if (profileNum_tmp == 1 || profileNum_tmp == 2)
                            {
                                profileNum_ = profileNum_tmp;
                            }
                        }
                    }

                    WWErrors.ToConsole(string.Format("Using quality profile {0}", profileNum_), this);

                    List<string> profileConfig = null;

                    // When quality sits in the same profile as the load profile, the cached
                    // AP_MipaProfile columns are used; otherwise a separate AP_MipaQPConfig list
                    // is used.
                    string cfgName = "AP_MipaQPConfig";
                    if (profileNum_ == profileNum)
                    {
                        cfgName = "AP_MipaProfile";
                    }

                    List<byte> cmdParams = new List<byte>();
                    byte[] buf;

                    bool loginDone = false;
                    if (meter.meterParam.ContainsKey(cfgName) && meter.meterParam[cfgName].ToString() != "")
                    {
                        profileConfig = meter.meterParam[cfgName].ToString().Split(new char[] { ' ', ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        if (useDump)
                        {
                            WWErrors.ToConsole("Quality Profile config: {0}", string.Join(" ", profileConfig));
                        }
                    }
                    else
                    {
                        //try to get it
                        cmdParams.Clear();
                        cmdParams.AddRange(meter.GatewayReq);
                        cmdParams.AddRange(makeAssociation_Req(meter.pwd));
                        Write(cmdParams.ToArray());
                        buf = GetBuffer(false, 0, null);

                        if (buf.Length < 40 || (buf[0] != 0xe7 && buf[2 + buf[2]] != 0x61))
                            throw new NoMessageException();

                        if (buf[3 + buf[2] + 17] != 0)
                        {
                            WWErrors.ToConsole("Rejected (maybe incorrect password)");
                            continue;
                        }
                        // An association made for column discovery is remembered, so the day loop
                        // does not associate again.
                        loginDone = true;

                        cmdParams.Clear();
                        cmdParams.AddRange(meter.GatewayReq);
                        cmdParams.AddRange(MeterDevice.HexToBytes(String.Format("C0 01 C1 00 07 00 00 63 {0:X2} 00 FF 03 00", profileNum_)));
                        Write(cmdParams.ToArray());
                        buf = GetBuffer(false, 0, null, 0, meter);

                        if (buf.Length <= 14)
                        {
                            WWErrors.ToConsole(MeterSerial + " " + Properties.CommonResource.cNoData);
                            continue;
                        }

                        CreateHT(buf, false);
                        if (HT.Count <= 0)
                        {
                            WWErrors.ToConsole(string.Format("Error: No quality profile config (num={0})", profileNum_));
                            continue;
                        }

                        if (getGatewaySerial(buf, 3, buf[2]) != meter.Serial)
                        {
                            WWErrors.ToConsole("Error: Get quality profile from another meter: " + HT[0].ToString());
                            continue;
                        }

                        if (profileConfig == null)
                        {
                            profileConfig = new List<string>();
                        }
                        else
                        {
                            profileConfig.Clear();
                        }

                        for (int i = 0; i < HT.Count; i++)
                        {
                            if (HT[i] is byte[])
                            {
                                byte[] buf_tmp = (byte[])HT[i];
                                profileConfig.Add(BytesToOBIS(buf_tmp));
                            }
                        }
                        SetMeterParam(cfgName, string.Join(" ", profileConfig), meter.idSchet);

                        if (useDump)
                        {
                            WWErrors.ToConsole("Quality profile {0} config: {1}", profileNum_, string.Join(" ", profileConfig));
                        }
                    }
                    // Frozen reads need no meter association; direct reads associate once before
                    // the first day unless discovery already did.
                    bool needLogin = !readFrozenData;

                    while (lastTimeD < DateTime.Now)
                    {
                        if (needLogin)
                        {
                            cmdParams.Clear();

                            if (!loginDone)
                            {
                                cmdParams.AddRange(meter.GatewayReq);
                                cmdParams.AddRange(makeAssociation_Req(meter.pwd));
                                Write(cmdParams.ToArray());
                                buf = GetBuffer(false, 0, null);

                                if (buf.Length < 40 || (buf[0] != 0xe7 && buf[2 + buf[2]] != 0x61))
                                    throw new NoMessageException();

                                if (buf[3 + buf[2] + 17] != 0)
                                    throw new Exception("Rejected (maybe incorrect password)");

                                loginDone = true;

                            }

                            needLogin = false;
                        }

                        cmdParams.Clear();

                        byte[] from = new byte[12];
                        DateToBytes(from, 0, lastTimeD);

                        byte[] to = new byte[12];
                        // Each request runs from lastTimeD to the end of that day, so a start at
                        // 08:15 reads through 23:59:59, and the next request starts at the
                        // following midnight.
                        DateToBytes(to, 0, lastTimeD.Date.AddDays(1).AddSeconds(-1));

                        WWErrors.ToConsole(ARM.Properties.CommonResource.cQualityRequest + " " + ARM.Properties.CommonResource.lblFrom + " " + lastTimeD.ToString(MainVar.cDTime), this);

                        if (readFrozenData)
                        {
                            cmdParams.Clear();
                            cmdParams.AddRange(HexToBytes(String.Format("C0 01 C1 00 07 01 00 63 01 00 FF 04 01 01 01 03 02 04 02 04 12 00 08 09 06 00 00 01 00 00 FF 0F 02 12 00 00")));

                            cmdParams.AddRange(new byte[] { 0x09, 0x07 });
                            cmdParams.AddRange(DateToBytes7(lastTimeD));
                            cmdParams.AddRange(new byte[] { 0x09, 0x07 });
                            cmdParams.AddRange(DateToBytes7(lastTimeD.Date.AddDays(1).AddSeconds(-1)));

                            cmdParams.AddRange(HexToBytes(String.Format("01 00 02 04 02 04 12 00 01 09 06 00 00 60 01 00 FF 0F 02 12 00 00")));

                            cmdParams.AddRange(HexToBytes(String.Format("09 06 00 00 00 00 00 00")));
                            cmdParams.AddRange(HexToBytes(String.Format("09 06 99 99 99 99 99 99")));

                            cmdParams.AddRange(HexToBytes(String.Format("01 01")));
                            cmdParams.AddRange(meter.LogicalToBCDBytes);

                            cmdParams.AddRange(HexToBytes(String.Format("02 04 02 04 12 00 07 09 06 00 00 63 {0:X2} 00 FF 0F 02 12 00 00 01 00 01 00 01 00", profileNum_)));
                        }
                        else
                        {
                            cmdParams.AddRange(meter.GatewayReq);
                            cmdParams.AddRange(HexToBytes(String.Format("C0 01 C1 00 07 00 00 63 {0:X2} 00 FF 02 01 01 02 04 02 04 12 00 08 09 06 00 00 01 00 00 FF 0F 02 12 00 00", profileNum_)));
                            cmdParams.AddRange(new byte[] { 0x09, 0x0c });
                            cmdParams.AddRange(from);
                            cmdParams.AddRange(new byte[] { 0x09, 0x0c });
                            cmdParams.AddRange(to);
                            cmdParams.AddRange(new byte[] { 0x01 /*Null*/, 0x00 });
                        }
                        Write(cmdParams.ToArray());

                        if (readFrozenData)
                        {
                            buf = GetBuffer(false, 0, null);
                        }
                        else
                        {
                            buf = GetBuffer(false, 0, null, 0, meter);
                        }

                        // A short reply skips to the next day without storing anything.
                        if (buf.Length <= 14)
                        {
                            WWErrors.ToConsole(MeterSerial + " " + Properties.CommonResource.cNoData);
                            lastTimeD = lastTimeD.Date.AddDays(1);
                        }
                        else
                        {
                            // Nulls are dropped here, so a row with a missing cell is shorter than
                            // the column count; the check below then switches to realigning row by
                            // row.
                            CreateHT(buf, false);
                            int header = readFrozenData ? 1 : 0;

                            bool skipCurrDay = false;

                            if ((HT.Count - header) % profileConfig.Count != 0)
                            {
                                WWErrors.ToConsole(string.Format("{0} Incorrect data length={1} expected to be a multiple of {2}", MeterSerial, HT.Count - header, profileConfig.Count));
                                skipCurrDay = true;
                            }

                            DateTime tmpdt = lastTimeD;
                            DateTime now_date = DateTime.Today;

                            List<string> sqls_ = new List<string>();
                            double addVal_tmp = 0;
                            // t walks the items; inside a row it is advanced once per column, and
                            // the loop increment then moves past the last column.
                            for (int t = header; t < HT.Count; t++)
                            {
                                //поиск следующей записи в пакете после поврежденной
                                if (skipCurrDay)
                                {
                                    bool endOfData = false;
                                    while (true)
                                    {
                                        while (t < HT.Count - 1)
                                        {
                                            if (HT[t] is byte[])
                                                break;
                                            t++;
                                        }

                                        // A candidate timestamp is accepted when the item one row
                                        // width later is another octet string or lies at the end
                                        // of the table; otherwise the search moves one item on,
                                        // and reaching the end stops the day.
                                        if (t + profileConfig.Count < HT.Count - 1 && !(HT[t + profileConfig.Count] is byte[]))
                                        {
                                            t++;
                                            if (t < HT.Count - 1)
                                            {
                                                continue;
                                            }
                                            endOfData = true;
                                        }
                                        break;
                                    }
                                    if (endOfData)
                                        break;
                                }

                                if (HT[t] is byte[])
                                {
                                    // Wildcard date fields fall back to today, not to the
                                    // requested day.
                                    tmpdt = GetDT(now_date, (byte[])HT[t]);
                                    for (int i = 1; i < profileConfig.Count; i++)
                                    {
                                        t++;
                                        // Columns are split on dots, as stored in the meter
                                        // parameter, and each cell is parsed as a whole number
                                        // from its text before getParamCode maps it to a quality
                                        // code and adjusts the value.
                                        string[] ObisParts = profileConfig[i].Split('.');

                                        addVal_tmp = int.Parse(HT[t].ToString());
                                        int addQualityCode = KCM_MIPA.getParamCode(ObisParts, ref addVal_tmp, ref addVal, ref paramVals);
                                        if (addQualityCode > 0)
                                        {
                                            sqls_.Add(MainVar.MakeExecSQL("AddToQuality", string.Format("{0},'{1}',{2},{3}", 
                                                idFider, tmpdt.ToString(MainVar.cDTime), addQualityCode,addVal_tmp.ToString("F5").TrimEnd('0').TrimEnd('.'))));
                                        }
                                    }
                                }

                                if (paramVals != null && paramVals.Count > 0)
                                {
                                    // Рассчитываем значения полной мощности по фазам и добавляем их в AddToQuality
                                    for (int i = 0; i < 3; i++)
                                    {
                                        // Once both are known, apparent power per phase is the
                                        // square root of P squared plus Q squared, so P 3 and Q 4
                                        // give 5; it is stored with the PowerSfase code at the row
                                        // time, and paramVals is then cleared so values do not
                                        // carry into the next row.
                                        char ind = 'x';
                                        if (i == 0)
                                            ind = 'a';
                                        else if (i == 1)
                                            ind = 'b';
                                        else
                                            ind = 'c';

                                        string PparamKey = string.Format("P{0}", ind);
                                        string QparamKey = string.Format("Q{0}", ind);
                                        // Проверяем наличие необходимых параметров
                                        if (paramVals.ContainsKey(PparamKey) && paramVals.ContainsKey(QparamKey))
                                        {
                                            // Рассчитываем полную мощность
                                            addVal_tmp = Math.Sqrt(Math.Pow(paramVals[PparamKey], 2) + Math.Pow(paramVals[QparamKey], 2));

                                            sqls_.Add(MainVar.MakeExecSQL("AddToQuality", string.Format("{0},'{1}',{2},{3}", 
                                                idFider, tmpdt.ToString(MainVar.cDTime), (int)MainVar.QualityCode.PowerSfase, addVal_tmp.ToString("F5").TrimEnd('0').TrimEnd('.'))));
                                        }
                                    }
                                    paramVals.Clear();
                                }
                            }
                            // Rows are written per day, and a write marks the meter as loaded for
                            // this cycle.
                            if (sqls_.Count > 0)
                            {
                                queryResult = sqls_.ToArray();
                                ExecSqls();
                                sqls_.Clear();
                                meter.qpLoaded = true;
                            }

                            lastTimeD = lastTimeD.Date.AddDays(1);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The meter loop sits around this try, so a failure on one meter is rethrown
                    // and the remaining meters are not read.
                    string strErr = Capt + Properties.CommonResource.logLoadQualityParams;
                    throw WWErrors.CatchException(ex, true, true, strErr);
                }
            }
        }


        /// <summary>
        /// Reads event logs through the concentrator or directly, depending on readFrozenData.
        /// </summary>
        public override void LoadLogEventData()
        {
            LoadLogEventDataFromDCUOrDirectly(readFrozenData);
        }

        /// <summary>
        /// Reads each selected event log for every meter with needEvent, from one second after its
        /// last stored event through the end of today, and stores events as AddToLog calls with
        /// millisecond time. Direct mode associates with each meter and reads four logs through the
        /// gateway; frozen mode reads one log from the concentrator, filtered by the meter's ASCII
        /// logical name.
        /// </summary>
        private void LoadLogEventDataFromDCUOrDirectly(bool frozenData)
        {
            HandShake(Repeat);
            if (!handshake) return;
            WWErrors.ToConsole(Properties.CommonResource.logLoadLogEventData, this);

            var logicalNames = new List<string>();

            if (!frozenData)
            {
                logicalNames = new List<string>() {
                    "0.0.99.98.0.255",
                    "0.0.99.98.1.255",
                    "0.0.99.98.2.255",
                    "0.0.99.98.4.255",
                };
            }
            else
            {
                logicalNames = new List<string>() {
                    "0.0.99.98.15.255",
                };
            }

            DateTime now = DateTime.Now;

            foreach (var meter in MeterList)
            {
                if (!meter.needEvent) continue;
                string MeterSerial = meter.Serial.ToString();
                if (MeterSerial == "" || MeterSerial == "0") continue;

                WWErrors.ToConsole("=== {0} {1} ===", new object[] { Properties.CommonResource.cMeter, MeterSerial });
                int idFider = meter.idSlave;

                DateTime dtStart;
                // All logs of a meter start from the same point, and only events later than that
                // point and not later than the start of this call are kept.
                DateTime dtStart_ = MeterDevice.GetLastDataJurnal(meter.idSchet, PortID).AddSeconds(1);
                DateTime dt_ = DateTime.Today.AddDays(1).AddSeconds(-1);

                var sqls_ = new List<string>();

                var cmdParams = new List<byte>();
                // Only direct mode needs the meter association; a short reply or a rejection
                // throws out of the method.
                if (!frozenData)
                {
                    cmdParams.AddRange(meter.GatewayReq);
                    cmdParams.AddRange(makeAssociation_Req(meter.pwd));
                    Write(cmdParams.ToArray());
                    var buf = GetBuffer(false, 0, null);

                    if (buf.Length < 40 || (buf[0] != 0xe7 && buf[2 + buf[2]] != 0x61))
                        throw new NoMessageException();

                    if (buf[3 + buf[2] + 17] != 0)
                        throw new Exception("Rejected (maybe incorrect password)");
                }

                foreach (var logicalName in logicalNames)
                {
                    cmdParams.Clear();

                    dtStart = dtStart_;

                    byte[] from = new byte[12];
                    DateToBytes(from, 0, dtStart);

                    byte[] to = new byte[12];
                    DateToBytes(to, 0, dt_);

                    var reverseOrder = false;
                    byte[] buf;

                    if (frozenData)
                    {
                        cmdParams.Clear();
                        cmdParams.AddRange(HexToBytes("C0 01 81"));
                        // Frozen log requests use attribute 1 of the log object and are sent with
                        // Write2, which puts source address 4 in the transport header; direct
                        // requests use attribute 2 behind the gateway prefix.
                        cmdParams.AddRange(ObisToArray(logicalName, 7, 1));
                        cmdParams.AddRange(HexToBytes("01 04 02 03"));

                        cmdParams.AddRange(new byte[] { 0x09, 0x0c });
                        cmdParams.AddRange(from);

                        cmdParams.AddRange(new byte[] { 0x09, 0x0c });
                        cmdParams.AddRange(to);

                        if (reverseOrder)
                        {
                            cmdParams.AddRange(new byte[] { 0x01, 0x00 });
                        }
                        else
                        {
                            cmdParams.AddRange(new byte[] { 0x01, 0x01 });
                            // The frozen filter names the meter by its ASCII logical name,
                            // matching the ASCII name each returned record starts with.
                            cmdParams.AddRange(meter.LogicalName2BytesReq);
                        }
                    }
                    else
                    {
                        cmdParams.Clear();
                        cmdParams.AddRange(meter.GatewayReq);
                        cmdParams.AddRange(HexToBytes("C0 01 C1"));
                        cmdParams.AddRange(ObisToArray(logicalName, 7, 2));
                        cmdParams.AddRange(HexToBytes("01 01 02 04 02 04 12 00 08 09 06 00 00 01 00 00 FF 0F 02 12 00 00"));

                        cmdParams.AddRange(new byte[] { 0x09, 0x0c });
                        cmdParams.AddRange(from);

                        cmdParams.AddRange(new byte[] { 0x09, 0x0c });
                        cmdParams.AddRange(to);

                        cmdParams.AddRange(new byte[] { 0x01 /*Null*/, 0x00 });
                    }


                    if (frozenData)
                    {
                        Write2(cmdParams.ToArray());
                        buf = GetBuffer(false, 0, null);
                    }
                    else
                    {
                        Write(cmdParams.ToArray());
                        buf = GetBuffer(false, 0, null, 0, meter);
                    }

                    // Event replies need more than 20 bytes to hold a record.
                    if (buf.Length <= 20)
                    {
                        WWErrors.ToConsole(MeterSerial + " " + Properties.CommonResource.cNoData);
                    }
                    else
                    {
                        CreateHT(buf, false);
                        if (HT.Count > 0)
                        {
                            int i = 0;

                            if (frozenData)
                            {
                                // Frozen records start with the meter name, the timestamp sits
                                // four items later and the event code directly after it. A name
                                // for another meter ends this log; otherwise the scan moves on to
                                // the next octet-string item, the next record's name.
                                while (i < HT.Count)
                                {
                                    var meterSerialN = Encoding.ASCII.GetString(HT[i] as byte[]);
                                    if (meterSerialN != meter.LogicalName)
                                    {
                                        WWErrors.ToConsole("Answer from another meter (" + meterSerialN + " expected " + meter.LogicalName + ")");
                                        break;
                                    }
                                    i += 4;
                                    DateTime tmpdt = GetDT(dtStart_, (byte[])HT[i]);
                                    if (tmpdt > now)
                                        break;

                                    int eventCodeN;
                                    i++;
                                    if (tmpdt > dtStart_)
                                    {
                                        if (int.TryParse(HT[i].ToString(), out eventCodeN))
                                        {
                                            sqls_.Add(MainVar.MakeExecSQL("AddToLog", "" + idFider.ToString() +
                                                ",'" + tmpdt.ToString(MainVar.cDTimeMiSec) + "'," + eventCodeN.ToString()));
                                        }
                                    }
                                    while (i < HT.Count)
                                    {
                                        if (HT[i] is byte[])
                                            break;
                                        i++;
                                    }
                                }
                            }
                            else
                            {
                                // Direct records are timestamp and event-code pairs; after a pair
                                // the scan moves on to the next octet-string item.
                                while (i < HT.Count)
                                {
                                    DateTime tmpdt = GetDT(dtStart_, (byte[])HT[i]);
                                    if (tmpdt > now)
                                        break;

                                    int eventCodeN;
                                    if (tmpdt > dtStart_)
                                    {
                                        if (int.TryParse(HT[i + 1].ToString(), out eventCodeN))
                                        {
                                            sqls_.Add(MainVar.MakeExecSQL("AddToLog", "" + idFider.ToString() +
                                                ",'" + tmpdt.ToString(MainVar.cDTimeMiSec) + "'," + eventCodeN.ToString()));
                                        }
                                    }
                                    i += 2;
                                    while (i < HT.Count)
                                    {
                                        if (HT[i] is byte[])
                                            break;
                                        i++;
                                    }
                                }
                            }

                        }
                    }
                }

                // Events from all logs of one meter are written in one batch.
                if (sqls_.Count > 0)
                {
                    queryResult = sqls_.ToArray();
                    ExecSqls();
                }
            }

        }

        /// <summary>
        /// Associates with a meter, reads its relay state and returns 1 for true, 0 for false and
        /// -1 when no state was read or an error occurred. The loop returns on the first meter that
        /// is not passed over for a reply carrying another serial, so a single meter's state is
        /// reported.
        /// </summary>
        public override int GetRelayState()
        {
            try
            {
                for (int i = 0; i < MeterList.Count; i++)
                {
                    sMeter meter = MeterList[i];
                    meter.relayState = null;

                    // Association failures throw here and are turned into -1 by the catch below.
                    gatewayMeterHandShake(meter);

                    List<byte> cmdParams = new List<byte>();

                    cmdParams.AddRange(meter.GatewayReq);
                    cmdParams.AddRange(HexToBytes("C0 01 C1 00 46 00 00 60 03 0A FF 02 00"));
                    Write(cmdParams.ToArray());
                    // The wait is 30000, or ReadTimeout when that is larger.
                    byte[] buf = GetBuffer(false, (ReadTimeout < 30000 ? 30000 : ReadTimeout), null, 0, meter);

                    // A reply must begin with 0xE7 and carry this meter's serial after the gateway
                    // lead; a matching reply whose first item is a boolean sets relayState.
                    if (buf.Length >= 10 && buf[0] == 0xe7)
                    {
                        ulong serialNum;
                        if (!ulong.TryParse(System.Text.Encoding.ASCII.GetString(buf, 3, buf[2]), out serialNum) ||
                            serialNum != meter.Serial)
                            continue;

                        CreateHT(buf, false);
                        if (HT.Count > 0 && (HT[0] is bool))
                        {
                            meter.relayState = (bool)HT[0];
                            MeterList[i] = meter;
                        }
                    }
                    if (!meter.relayState.HasValue)
                        return -1;

                    return (meter.relayState.Value == true ? 1 : 0);
                }
                return -1;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Sends the relay request to meters in list order and stops after the first meter that
        /// gives a short or non-0xE7 reply or answers with its own serial; a reply carrying another
        /// serial moves on to the next meter. Errors are logged and not thrown.
        /// </summary>
        public override void SetRelayState(int state)
        {
            try
            {
                for (int i = 0; i < MeterList.Count; i++)
                {
                    sMeter meter = MeterList[i];
                    meter.relayState = null;

                    gatewayMeterHandShake(meter);

                    List<byte> cmdParams = new List<byte>();

                    cmdParams.AddRange(meter.GatewayReq);
                    // state 0 puts byte 01 into the request, and any other state puts 02.
                    cmdParams.AddRange(HexToBytes("C3 01 C1 00 46 00 00 60 03 0A FF " + (state == 0 ? "01" : "02") + " 01 0F 04"));
                    Write(cmdParams.ToArray());
                    byte[] buf = GetBuffer(false, (ReadTimeout < 30000 ? 30000 : ReadTimeout), null, 0, meter);

                    if (buf.Length < 10 || buf[0] != 0xe7) break;

                    ulong serialNum;
                    if (ulong.TryParse(System.Text.Encoding.ASCII.GetString(buf, 3, buf[2]), out serialNum) && serialNum == meter.Serial)
                    {
                        // Success needs a 20-byte reply with 0xC7 and 1 at indexes 15 and 16 and 0
                        // at index 19; only then does the method wait 500 ms before stopping.
                        if (buf.Length != 20 || buf[15] != 0xc7 || buf[16] != 1 || buf[19] != 0)
                            break;

                        System.Threading.Thread.Sleep(500);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole(ex.Message);
            }
        }

        /// <summary>
        /// Associates with one meter through the concentrator; a short reply throws
        /// NoMessageException and a nonzero result byte throws, so callers must catch.
        /// </summary>
        private void gatewayMeterHandShake(sMeter meter)
        {
            var cmdParams = new List<byte>();
            cmdParams.AddRange(meter.GatewayReq);
            cmdParams.AddRange(makeAssociation_Req(meter.pwd));
            Write(cmdParams.ToArray());
            var buf = GetBuffer(false, 0, null);

            if (buf.Length < 40 || (buf[0] != 0xe7 && buf[2 + buf[2]] != 0x61))
                throw new NoMessageException();

            if (buf[3 + buf[2] + 17] != 0)
                throw new Exception("Rejected (maybe incorrect password)");
        }

        #region lowLevelFunctions

        /// <summary>
        /// Reads one reply and returns it without its transport header. With blockNum 0 a new reply
        /// starts; when the reply is one block of several, the next block is requested and this
        /// method calls itself with the block number, collecting blocks in tmpBuf and returning the
        /// joined buffer. A non-null meter marks a reply carrying the gateway lead, which shifts
        /// the block fields by 15 bytes. Exceptions are rethrown after optional dump output.
        /// </summary>
        private byte[] GetBuffer(bool isHS, uint ReadTm, byte[] SendBuffer, byte blockNum = 0, sMeter meter = null)
        {
            if (blockNum == 0)
                NRClient_ = 0x00;

            byte[] header = null;
            byte[] buf = null;

            try
            {
                // A zero timeout means the device's ReadTimeout.
                if (ReadTm == 0)
                    ReadTm = ReadTimeout;

                if (useNetwork)
                    header = new byte[8];
                else
                    header = new byte[3];

                if (!useNetwork)
                {
                    comPort.Read(ReadTm, header, 0x7e, header.Length);
                    // Serial mode reads a 3-byte header and takes the remaining length from the
                    // low four bits of byte 1 and from byte 2, less one: 0xA0 0x1E gives 29 bytes.
                    buf = new byte[((header[1] & 0x0F) << 8) + header[2] - 1];
                }
                else
                {
                    comPort.Read(ReadTm, header, header.Length, false);
                    // Network mode reads the 8-byte header that Write_ also produces and takes the
                    // payload length from its last two bytes, high byte first: 0x01 0x2C gives
                    // 300.
                    buf = new byte[(ushort)((header[6] << 8) + header[7])];
                }

                try
                {
                    comPort.Read(ReadTm, buf, buf.Length, false);
                }
                catch(Exception e)
                {
                    if (useDump)
                    {
                        WWErrors.ToConsole("R<- " + BitConverter.ToString(header));
                    }
                    throw e;
                }

                // Header and payload are joined only for the dump; the returned buffer starts at
                // the payload.
                byte[] resp = new byte[header.Length + buf.Length];
                Array.Copy(header, resp, header.Length);
                Array.Copy(buf, 0, resp, header.Length, buf.Length);

                if (useDump)
                {
                    WWErrors.ToConsole("R<- " + BitConverter.ToString(resp));
                }

                // This kind of reply is answered by reading again with the same arguments, so the
                // call waits for the next reply.
                if (useNetwork && buf.Length >22 && (buf[0] == 0xe6 && buf[15] == 0xc2 && buf[16] == 0x00))
                {
                    //ack, repeat again
                    return GetBuffer(isHS, ReadTm, SendBuffer, blockNum, meter);
                }
                else if (useNetwork)
                {
                    // Replies read with a meter carry a 15-byte gateway lead before the block
                    // fields, so every block index below is shifted by 15.
                    var offset = meter == null ? 0 : 15;

                    if (meter != null && buf.Length > 22 && (buf[0] == 0xe7 && buf[15] == 0xc4 && buf[16] == 0x02)
                        ||
                        meter == null && buf.Length > 11 && (buf[0] == 0xc4 && buf[1] == 0x02)
                        )
                    {
                        // A zero at offset + 3 leads to a request for the next block; any other
                        // value ends the chain, and the collected blocks are returned.
                        if (buf[offset + 3] == 0x00)
                        {
                            //block last
                            NRClient++;

                            List<byte> cmdParams = new List<byte>();

                            if (meter != null)
                            {
                                cmdParams.AddRange(meter.GatewayReq);
                            }

                            // This is the next-block request. NRClient has just been incremented,
                            // so it carries the number of the block being acknowledged. It is
                            // counted without the 3-bit wrap, so numbers past 7 stay distinct.
                            cmdParams.AddRange(new byte[] { 0xc0, 0x02, 0xc1, 0x00, 0x00, 0x00, NRClient });
                            Write(cmdParams.ToArray());

                            // The first block is kept whole, headers included, so the joined reply
                            // parses with the same start index as a single block; later blocks
                            // lose their headers.
                            if (blockNum == 0)
                            {
                                tmpBuf = new List<byte>();
                                tmpBuf.AddRange(buf);
                            }
                            else if (tmpBuf != null)
                            {
                                // Block data starts after a length field whose size is marked at
                                // offset + 9: 0x82 means two length bytes and data at offset + 12,
                                // 0x81 means one byte and offset + 11, and anything else a single
                                // length byte and offset + 10.
                                int startOffset = 12;
                                if(buf[offset + 9] == 0x82)
                                {
                                    startOffset = 12;
                                }
                                else if (buf[offset + 9] == 0x81)
                                {
                                    startOffset = 11;
                                }
                                else
                                {
                                    startOffset = 10;
                                }

                                tmpBuf.AddRange(buf.Skip(offset + startOffset));
                            }
                            // The block number passed is nonzero, so NRClient is not reset and
                            // keeps counting across the chain; the deepest call's joined buffer is
                            // what comes back.
                            buf = GetBuffer(isHS, ReadTm, null, NRClient, meter);
                        }
                        else
                        {
                            int startOffset = 12;
                            if (buf[offset + 9] == 0x82)
                            {
                                startOffset = 12;
                            }
                            else if (buf[offset + 9] == 0x81)
                            {
                                startOffset = 11;
                            }
                            else
                            {
                                startOffset = 10;
                            }

                            // The final block is appended the same way, and tmpBuf then holds the
                            // whole reply.
                            tmpBuf.AddRange(buf.Skip(offset + startOffset));

                            return tmpBuf.ToArray();
                        }
                    }
                }


                //gw handshake without reconnect
                if (ServerMode && buf != null && buf.Length == 79 && buf[0] == 230)
                {
                    //ack, fixed for now (ACseAssociateRequestAPDU) 30 00 00
                    return GetBuffer(isHS, ReadTm, SendBuffer, blockNum, meter);
                }

                return buf;
            }
            catch (Exception e)
            {
                if (useDump && buf == null)
                {
                    WWErrors.ToConsole("R<- ");
                }
                throw e;
            }
        }

        /// <summary>
        /// In network mode, frames go out unchanged; on a serial line, the DLMS checksum is added
        /// by DlmsUtils.
        /// </summary>
        public byte[] DLMSCrcBuf(params byte[] aBuffer)
        {
            if (useNetwork)
                return aBuffer;
            else
                return DlmsUtils.DLMSCrcBuf(aBuffer);
        }

        /// <summary>
        /// Builds a supervisory control byte from the receive counter and a function code: NRClient
        /// 2 with function 0 gives 0x40 + 0x10 + 0 + 1 = 0x51.
        /// </summary>
        private byte SFrame(byte funk)
        {
            return (byte)((NRClient << 5) + 0x10 + (funk << 1) + 1);
        }

        /// <summary>
        /// Builds an information control byte and advances the send counter: NRClient 1, last true
        /// and send counter 3 give 0x20 + 0x10 + 6 = 0x36, and the counter becomes 4.
        /// </summary>
        private byte IFrameToServer(bool last)
        {
            return (byte)((NRClient << 5) + (Convert.ToByte(last) << 4) + (NSClient_++ << 1));
        }

        /// <summary>
        /// BitConverter uses the machine's byte order, which is why CreateHeader reads the four
        /// bytes from index 3 down to 0, writing the most significant first on little-endian
        /// hardware.
        /// </summary>
        private byte[] GetMeterAdr(int nMeter)
        {
            return BitConverter.GetBytes(nMeter);
        }

        /// <summary>
        /// Builds an 8-byte frame header of a fixed start byte, length, four address bytes,
        /// ClientLVL and the function byte; a length of 0 means 0x0A.
        /// </summary>
        private byte[] CreateHeader(byte length, int iMeter, byte funk)
        {
            byte[] buf = GetMeterAdr(iMeter);

            if (length == 0x00)
                length = 0x0A;

            if (funk == SNRM)
                return new byte[]{ 0xA0, 0x0A, buf[3], buf[2], buf[1], buf[0], ClientLVL, funk };
            else
                return DLMSCrcBuf(0xA0, length, buf[3], buf[2], buf[1], buf[0], ClientLVL, funk);
        }

        private byte[] FunctionWithData(int nMeter, byte funk, params byte[] data)
        {
            byte length = (byte)(data.Length + 10);
            byte[] buf = new byte[length];
            
            // The header is made with a length two larger than the array, so the length byte also
            // covers the closing checksum, and the first ten bytes of the header result go ahead
            // of the data. With 5 data bytes, the array is 15 long and the length byte is 17.
            Array.Copy(CreateHeader((byte)(length + 2), nMeter, funk), buf, length - data.Length);
            Array.Copy(data, 0, buf, length - data.Length, data.Length);
            return DLMSCrcBuf(buf);
        }

        /// <summary>
        /// Serial frames are wrapped in 0x7E flags at both ends; network frames pass through
        /// unchanged.
        /// </summary>
        private byte[] AddStartStopFlag(params byte[] buffer)
        {
            if (useNetwork)
                return buffer;

            byte[] ret = new byte[buffer.Length + 2];
            ret[0] = 0x7E;
            ret[ret.Length - 1] = 0x7E;
            Array.Copy(buffer, 0, ret, 1, buffer.Length);

            return ret;
        }

        /// <summary>
        /// Builds a 13-byte read request for one attribute: three fixed bytes, a 0, the class id,
        /// the six parts of the dotted name as bytes, the attribute index and a final 0. A name
        /// with fewer than six numeric parts throws.
        /// </summary>
        private byte[] CreateQueryData(byte Class_id, byte Attr_index, string log_name)
        {
            string[] parts = log_name.Split('.');

            return new byte[]{ 0xC0, 0x01, 0x81, 0x00, Class_id, byte.Parse(parts[0]), byte.Parse(parts[1]),
                byte.Parse(parts[2]), byte.Parse(parts[3]), byte.Parse(parts[4]), byte.Parse(parts[5]), Attr_index, 0x00 };
        }

        /// <summary>
        /// Turns the first byte of a data-access result into its text, with Undefined(n) for codes
        /// not listed.
        /// </summary>
        private string GetDataAccessResult(byte[] data)
        {
            string ret;

            switch (data[0])
            {
                case 0:
                    ret = "error-success(0)";
                    break;
                case 1:
                    ret = "hardware-fault(1) ";
                    break;
                case 2:
                    ret = "temporary-failure(2) ";
                    break;
                case 3:
                    ret = "read-write-denied(3) ";
                    break;
                case 4:
                    ret = "object-undefined(4) ";
                    break;
                case 9:
                    ret = "object-class-inconsistent(9) ";
                    break;
                case 11:
                    ret = "object-unavailable(11) ";
                    break;
                case 12:
                    ret = "type-unmatched(12)  ";
                    break;
                case 13:
                    ret = "scope-of-access-violated(13) ";
                    break;
                case 14:
                    ret = "data-block-unavailable(14) ";
                    break;
                case 15:
                    ret = "long-get-aborted(15) ";
                    break;
                case 16:
                    ret = "no-long-get-in-progress(16) ";
                    break;
                case 17:
                    ret = "long-set-aborted(17) ";
                    break;
                case 18:
                    ret = "no-long-set-in-progress(18) ";
                    break;
                case 19:
                    ret = "data-block-number-invalid(19)  ";
                    break;
                case 250:
                    ret = "other-reason(250) ";
                    break;
                default:
                    ret = string.Format("Undefined({0})", data[0]);
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Finds where the first value starts in a reply by recognising its lead bytes; the
        /// branches are tested in order, each matching one reply shape.
        /// </summary>
        private int parceStartIdx(byte[] data)
        {
            int startIdx = 0;

            //for PP 0.0.96.1.0.255 GetRequestNormal
            if (data.Length > 4 && data[0] == 0xc4 && data[1] == 0x01)   //PP 0.0.96.1.0.255
            {
                // A plain normal reply without a gateway lead: values start at index 4.
                startIdx = 4;
            }
            else if (data.Length > 18 && data[0] == 0xe7 && data[15] == 0xc4 && data[16] == 0x01)    //За даними від ДЦУ з профілю
            {
                // A normal reply behind the 15-byte gateway lead: values start at 19, which is 4
                // bytes past the lead.
                startIdx = 19;
            }
            else if (data.Length > 25 && data[0] == 0xe7 && data[15] == 0xc4 && data[16] == 0x02)    //За даними від ДЦУ з вікна
            {
                // A block reply behind the gateway lead: the length marker at index 24 sets the
                // start to 27, 26 or 25, the same rule GetBuffer applies at offset + 9.
                if (data[24] == 0x82)
                {
                    startIdx = 27;
                }
                else if (data[24] == 0x81)
                {
                    startIdx = 26;
                }
                else
                {
                    startIdx = 25;
                }
            }
            else if (data.Length > 25 && data[0] == 0xc4 && data[1] == 0x02)
            {
                // A block reply without a lead uses the marker at index 9 for a start of 12, 11 or
                // 10.
                if (data[9] == 0x82)
                {
                    startIdx = 12;
                }
                else if (data[9] == 0x81)
                {
                    startIdx = 11;
                }
                else
                {
                    startIdx = 10;
                }
            }
            else
            {
                // Any other reply starts 6 bytes past the value of byte 2, so byte 2 equal to 12
                // gives 18.
                startIdx = 6 + data[2];
            }

            return startIdx;
        }

        /// <summary>
        /// Parses values from startIdx, or from parceStartIdx when none is given, into HT with
        /// consecutive keys. Array and structure headers are skipped without an entry, so nesting
        /// is lost and callers regroup items by known counts. An unknown tag throws, and HT is
        /// cleared before the exception leaves, so no partial parse is left behind.
        /// </summary>
        private void CreateHT(byte[] data, bool useNull, int startIdx = -1)
        {
            if (startIdx == -1)
                startIdx = parceStartIdx(data);

            HT.Clear();

            int index = startIdx;
            try
            {
                for (int i = 0; ; )
                {
                    if (index >= data.Length)
                        return;

                    int len;
                    byte[] buf;

                    // Each case reads a tag, copies the value bytes that follow, adds one HT entry
                    // through GetValue and moves index past tag, length and value. Listed tags
                    // without a handler fall through to the default and throw.
                    switch (data[index])
                    {
                        case 0x08:
                        case 0x0B:
                        case 0x0C:
                        case 0x0D:
                        case 0x0E:
                        case 0x13:
                        case 0x17:
                        case 0x18:
                        default:
                            throw new Exception(String.Format("Error - unknown tag {0:X2}, curIndex={1}", data[index], index));
                        // A 0xFF byte is stepped over without an entry.
                        case 0xFF:
                            index++;
                            break;
                        case 0x00:
                            if (useNull)
                                HT.Add(i++, NO_DATA);
                            index++;
                            break;
                        case 0x01:
                            // Array headers carry a count whose size depends on the byte after the
                            // tag: 0x81 means one more byte, 0x82 two more, otherwise the count is
                            // that byte itself; the count is not used. A whole buffer under five
                            // bytes ends parsing here.
                            if (data.Length < 5)
                                return;

                            if (data[index + 1] == 0x81)
                                index += 3;
                            else if (data[index + 1] == 0x82)
                                index += 4;
                            else
                                index += 2;
                            break;
                        case 0x02:
                            // Structure headers are a tag and a count, skipped as two bytes.
                            index += 2;
                            break;
                        case 0x03:
                            len = 1;
                            buf = new byte[len];
                            Array.Copy(data, index + 1, buf, 0, buf.Length);
                            HT.Add(i++, GetValue(0x03, buf));
                            index += 2;
                            break;
                        case 0x04:
                            // A bit string's length is given in bits. The byte count computed here
                            // is rounded up to whole bytes, so 16 bits reads 2 bytes.
                            len = (data[index + 1] + 7) / 8;
                            buf = new byte[len];
                            Array.Copy(data, index + 2, buf, 0, buf.Length);
                            HT.Add(i++, GetValue(0x04, buf));
                            index += len + 2;
                            break;
                        case 0x09:
                            // An octet string's length byte gives its size, so 09 0C followed by
                            // twelve bytes becomes one 12-byte array, and index moves by 14.
                            len = data[index + 1];
                            buf = new byte[len];
                            Array.Copy(data, index + 2, buf, 0, buf.Length);
                            HT.Add(i++, GetValue(0x09, buf));
                            index += len + 2;
                            break;
                        case 0x0A:
                            len = data[index + 1];
                            buf = new byte[len];
                            Array.Copy(data, index + 2, buf, 0, buf.Length);
                            HT.Add(i++, GetValue(0x0A, buf));
                            index += len + 2;
                            break;
                        case 0x10:
                            len = 2;
                            buf = new byte[len];
                            Array.Copy(data, index + 1, buf, 0, buf.Length);
                            HT.Add(i++, GetValue(0x10, buf));
                            index += 3;
                            break;
                        case 0x11:
                            len = 1;
                            buf = new byte[len];
                            Array.Copy(data, index + 1, buf, 0, buf.Length);
                            HT.Add(i++, GetValue(0x11, buf));
                            index += 2;
                            break;
                        case 0x12:
                            len = 2;
                            buf = new byte[len];
                            Array.Copy(data, index + 1, buf, 0, buf.Length);
                            HT.Add(i++, GetValue(0x12, buf));
                            index += 3;
                            break;
                        case 0x0F:
                            len = 1;
                            buf = new byte[len];
                            Array.Copy(data, index + 1, buf, 0, buf.Length);
                            HT.Add(i++, GetValue(0x0F, buf));
                            index += 2;
                            break;
                        case 0x16:
                            len = 1;
                            buf = new byte[len];
                            Array.Copy(data, index + 1, buf, 0, buf.Length);
                            HT.Add(i++, GetValue(0x16, buf));
                            index += 2;
                            break;
                        case 0x06:
                            len = 4;
                            buf = new byte[len];
                            Array.Copy(data, index + 1, buf, 0, buf.Length);
                            HT.Add(i++, GetValue(0x06, buf));
                            index += len + 1;
                            break;
                        case 0x05:
                            len = 4;
                            buf = new byte[len];
                            Array.Copy(data, index + 1, buf, 0, buf.Length);
                            HT.Add(i++, GetValue(0x05, buf));
                            index += len + 1;
                            break;
                        case 0x07:
                            len = 4;
                            buf = new byte[len];
                            Array.Copy(data, index + 1, buf, 0, buf.Length);
                            HT.Add(i++, GetValue(0x07, buf));
                            index += len + 1;
                            break;
                        case 0x14:
                            len = 8;
                            buf = new byte[len];
                            Array.Copy(data, index + 1, buf, 0, buf.Length);
                            HT.Add(i++, GetValue(0x14, buf));
                            index += 9;
                            break;
                        case 0x15:
                            len = 8;
                            buf = new byte[len];
                            Array.Copy(data, index + 1, buf, 0, buf.Length);
                            HT.Add(i++, GetValue(0x15, buf));
                            index += len + 1;
                            break;
                        case 0x19:
                            // Twelve-byte date-time values are stored as plain byte arrays, the
                            // same type as octet strings, so GetDT can read either form.
                            len = 12;
                            buf = new byte[len];
                            Array.Copy(data, index + 1, buf, 0, buf.Length);
                            HT.Add(i++, GetValue(0x09, buf));
                            index += len + 1;
                            break;
                    }
                }
            }
            catch
            {
                HT.Clear();
                throw;
            }
        }

        /// <summary>
        /// Converts value bytes by tag into a .NET type that callers test for: bool, byte[], int,
        /// uint, string, sbyte, short, byte, ushort, long or ulong; an unknown tag gives null.
        /// Multi-byte values arrive high byte first and are reversed for BitConverter, which reads
        /// in machine order, so 00 00 07 08 becomes 1800 on little-endian hardware.
        /// </summary>
        private static Object GetValue(byte type, params byte[] data)
        {
            Object value = null;
            switch (type)
            {
                case 0x03:
                    value = BitConverter.ToBoolean(data, 0);
                    break;
                case 0x04:
                    value = data;
                    break;
                case 0x05:
                    // Array.Reverse changes data in place; CreateHT passes a fresh copy each time,
                    // so the reply buffer is not altered.
                    Array.Reverse(data);
                    value = BitConverter.ToInt32(data, 0);
                    break;
                case 0x06:
                    Array.Reverse(data);
                    value = BitConverter.ToUInt32(data, 0);
                    break;
                case 0x09:
                    value = data;
                    break;
                case 0x0A:
                    // Visible strings are decoded with code page 1251.
                    value = Encoding.GetEncoding(1251).GetString(data);
                    break;
                case 0x0F:
                    // Bytes above 127 map to negative values, so 0xFE becomes -2.
                    if (data[0] > 127)
                        value = (sbyte)(data[0] - 256);
                    else
                        value = (sbyte)data[0];
                    break;
                case 0x10:
                    Array.Reverse(data);
                    value = BitConverter.ToInt16(data, 0);
                    break;
                case 0x11:
                case 0x16:
                    value = data[0];
                    break;
                case 0x12:
                    Array.Reverse(data);
                    value = BitConverter.ToUInt16(data, 0);
                    break;
                case 0x14:
                    Array.Reverse(data);
                    value = BitConverter.ToInt64(data, 0);
                    break;
                case 0x15:
                    Array.Reverse(data);
                    value = BitConverter.ToUInt64(data, 0);
                    break;
            }
            return value;
        }

        /// <summary>
        /// Reads a 12-byte date-time: the year from bytes 0 and 1, high byte first, then month,
        /// day, hour, minute and second from bytes 2, 3, 5, 6 and 7, and byte 8 as the millisecond
        /// argument; byte 4 is not used. Year 0xFFFF and month or day 0xFF take the field from
        /// DTCur, and 0xFF time fields become 0. Values that form no valid date make the DateTime
        /// constructor throw.
        /// </summary>
        public static DateTime GetDT(DateTime DTCur, params byte[] bytesDT)
        {
            int year = bytesDT[0] * 256 + bytesDT[1];
            if (year == 0xFFFF)
                year = DTCur.Year;
            int month = bytesDT[2];
            if (month == 0xFF)
                month = DTCur.Month;
            int day = bytesDT[3];
            if (day == 0xFF)
                day = DTCur.Day;
            int hour = bytesDT[5];
            if (hour == 0xFF)
                hour = 0;
            int min = bytesDT[6];
            if (min == 0xFF)
                min = 0;
            int sec = bytesDT[7];
            if (sec == 0xFF)
                sec = 0;
            int ms = bytesDT[8];
            if (ms == 0xFF)
                ms = 0;
            return new DateTime(year, month, day, hour, min, sec, ms);
        }

        /// <summary>
        /// Writes the 12-byte date-time layout: year high and low, month, day, day of week, hour,
        /// minute, second, two 0xFF bytes, then a two-byte deviation. The deviation pair depends
        /// only on whether dt falls in daylight saving time in the local zone. DayOfWeek makes
        /// Sunday 0, written as 7.
        /// </summary>
        public static void DateToBytes(byte[] bt, int off, DateTime dt)
        {
            // The year is split into high and low bytes, so 2000 gives 7 and 208.
            byte yearH = (byte)(dt.Year / 256);
            bt[off + 0] = yearH;
            bt[off + 1] = (byte)(dt.Year - yearH * 256);
            bt[off + 2] = (byte)dt.Month;
            bt[off + 3] = (byte)dt.Day;
            bt[off + 4] = (byte)(dt.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)dt.DayOfWeek);
            bt[off + 5] = (byte)dt.Hour;
            bt[off + 6] = (byte)dt.Minute;
            bt[off + 7] = (byte)dt.Second;
            bt[off + 8] = 255;
            bt[off + 9] = 255;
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
        /// Seven-byte form with year high and low, month, day, hour, minute and second, and no day
        /// of week or deviation; the frozen requests use it for their date range.
        /// </summary>
        public static byte[] DateToBytes7(DateTime dt)
        {
            return new byte[] {
                (byte)((dt.Year >> 8) & 0xFF),
                (byte)((dt.Year >> 0) & 0xFF),
                (byte)dt.Month,
                (byte)dt.Day,
                (byte)dt.Hour,
                (byte)dt.Minute,
                (byte)dt.Second
            };
        }

        /// <summary>
        /// Joins the first six bytes with commas, so 1 0 1 8 0 255 gives "1,0,1,8,0,255"; fewer
        /// than six bytes throw.
        /// </summary>
        private static string BytesToLogName(byte[] bytes)
        {
            string log_name = "";

            for (int i = 0; i < 5; ++i)
                log_name += bytes[i] + ",";
            log_name += bytes[5];

            return log_name;
        }

        /// <summary>
        /// Sends with source and destination address 1.
        /// </summary>
        private void Write(byte[] data)
        {
            Write_(data, 1, 1);
        }
        /// <summary>
        /// Sends with source address 4; the frozen event-log requests use it.
        /// </summary>
        private void Write2(byte[] data)
        {
            Write_(data, 4, 1);
        }

        /// <summary>
        /// Prefixes the payload with an 8-byte header of 00 01, source address, destination address
        /// and payload length, each two bytes with the high byte first, so 13 bytes sent through
        /// Write give 00 01 00 01 00 01 00 0D. Network ports write to the TCP stream directly, and
        /// other ports use comPort.Write.
        /// </summary>
        private void Write_(byte[] data, ushort Src_addr, ushort Dst_addr)
        {
            byte[] header = new byte[]{ 0, 1,
                (byte)(Src_addr >> 8), (byte)Src_addr,
                (byte)(Dst_addr >> 8), (byte)Dst_addr,
                (byte)(data.Length >> 8), (byte)data.Length };
            
            byte[] query = new byte[data.Length + 8];

            System.Array.Copy(header, query, 8);
            System.Array.Copy(data, 0, query, 8, data.Length);

            // On a network port, the query is dumped after the write, or before rethrowing when
            // the write fails.
            if (comPort is NetworkPort)
            {
                try
                {
                    (comPort as NetworkPort).tcpClient.GetStream().Write(query, 0, query.Length);
                    if (useDump)
                    {
                        WWErrors.ToConsole("S-> " + BitConverter.ToString(query, 0, query.Length));
                    }
                }
                catch
                {
                    if (useDump)
                    {
                        WWErrors.ToConsole("S-> " + BitConverter.ToString(query, 0, query.Length));
                    }
                    throw;
                }
            }
            else
            {
                comPort.Write(WriteTimeout, 0, query);
            }
        }

        #endregion lowLevelFunctions


        /// <summary>
        /// Shifts one byte through a 16-bit register, lowest bit first: each step moves the
        /// register right, puts the next data bit in at the top and applies 0x8408 when a 1 bit
        /// falls out of the bottom.
        /// </summary>
        private static ushort Crc16(byte octet, ushort crc)
        {
            for (int i = 8; i > 0; --i)
            {
                if ((crc & 0x0001) != 0)
                {
                    crc >>= 1;

                    if ((octet & 0x01) != 0)
                        crc |= 0x8000;

                    crc ^= 0x8408;
                    octet >>= 1;
                }
                else
                {
                    crc >>= 1;

                    if ((octet & 0x01) != 0)
                        crc |= 0x8000;

                    octet >>= 1;
                }
            }

            return crc;
        }

        /// <summary>
        /// Computes the CRC of length bytes from start: the first two bytes are loaded inverted
        /// into the register instead of being shifted in, the rest pass through Crc16, and two zero
        /// bytes push the last data bits out. The register is then inverted and its two bytes are
        /// swapped. length must be at least 2.
        /// </summary>
        public static ushort GetCRC16_X25(byte[] packet, int start, int length)
        {
            int i;
            ushort crc = (ushort)((~packet[(1 + start) ] << 8) | (~packet[start] & 0xFF));

            for (i = 2; i < length; ++i)
                crc = Crc16(packet[i + start], crc);

            crc = Crc16(0x00, crc);
            crc = Crc16(0x00, crc);

            crc = (ushort)(~crc);

            crc = (ushort)((crc >> 8) | (crc << 8));

            return crc;
        }


        /// <summary>
        /// Adds or links each meter of the concentrator's list in the database under the DCU root
        /// node: a current meter with the same serial and type goes to CheckMeterLink, and
        /// otherwise AddMeter creates it. A failure on one meter is logged, and the next meter is
        /// tried.
        /// </summary>
        void HandleMeterList(List<sMeter> mList)
        {
            if(mList == null || mList.Count <= 0)
            {
                return;
            }

            // A negative root node id means there is nowhere to attach new meters, so nothing is
            // imported.
            var rootNode = GetRootNodeForDCUMeters();
            if(rootNode < 0)
            {
                WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage,
                    "Не знайдено кореневої ноди DCU для додавання лічильників",
                    "No DCU root node found to add meters to",
                    "Не найдено корневой ноды DCU для добавления счетчиков"
                    ));
                return;
            }

            WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage,
                    "Отримано {0} лічильників, обробка...",
                    "Received {0} meters, processing...",
                    "Получено {0} счетчиков, обработка..."
                    ), mList.Count);

            foreach (var meter in mList)
            {
                try
                {
                    var idMeterType = meter.idType;
                    // The lookup matches serial and type among meters without an end date; a null
                    // reader skips the meter silently.
                    var mReader = ModuleDB.Select(string.Format("select idfiders,idschet from t_schet where serial={0} and idtypeschet={1} and dt_end is null",
                                            meter.Serial, idMeterType), true);

                    if (mReader!=null)
                    {
                        if (mReader.Read())
                        {
                            var idmeterfider = mReader[0];
                            var idschet = mReader[1];

                            mReader.Close();

                            CheckMeterLink(meter, IdFider, idmeterfider, idschet);
                        }
                        else
                        {                            
                            mReader.Close();
                            AddMeter(meter, IdFider, idMeterType, rootNode);
                        }
                    }
                }
                catch (Exception ex)
                {
                    WWErrors.ToConsole(ARM.Properties.CommonResource.cError + " " +
                        ARM.Properties.CommonResource.cbAutoRefresh + " " + meter.Serial.ToString() + " :" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Maps a profile interval in minutes to the value AddMeter writes as idgrcom: 15 gives 30,
        /// 30 gives 40, and 60 or any other value gives 50.
        /// </summary>
        private int meterInterval2Id(int interval)
        {
            switch (interval)
            {
                case 15:
                    return 30;
                case 30:
                    return 40;
                case 60:
                    return 50;
                default:
                    return 50;
            }
        }

        /// <summary>
        /// Next-id query: one more than the column's maximum, or 1 for an empty table.
        /// </summary>
        private const string sqlSelMaxId = "select coalesce( (select max({0}) + 1 from {1}), 1)";
        private const string sqlInsertConfTree = "insert into t_conftree (idnode, parentref, typedenom, nodename, objref, sortnum, etype) values ({0},{1},'{2}','{3}',{4},{5},1)";
        private const string sqlInsertFider = "insert into t_fiders (idobjects, idtypefider, idfiders, namefider, data_set, etype) values(0,10, {0},'{1}',{2}, 1)";
        /// <summary>
        /// Placeholders are used out of order: {2} fills both idtypeschet and idsubtypeschet, {8}
        /// is idgrcom, {9} is the password, and drmeter is fixed at 15.
        /// </summary>
        private const string sqlInsertMeter = "insert into t_schet (idschet, idfiders, idtypeschet, idgrcom, serial, dt_start, drmeter, isactive, descr,callnum,idsubtypeschet,passw) values({0},{1},{2},{8},{3},{4},15,{5},'{6}',{7},{2},'{9}')";
        private const string sqlInsertPortLink = "insert into t_fiderlink (idmaster,idslave,channel,dr,koef) values ({0},{1},1,1,1)";

        /// <summary>
        /// Brings an existing meter row in line with the concentrator list: isactive and the LN
        /// parameter are updated only when they differ, an empty LN deletes the parameter, and a
        /// missing link to masterId is added. Returns true only when a link was added; a numeric
        /// feeder id of zero or less, an existing link or any exception gives false.
        /// </summary>
        private bool CheckMeterLink(sMeter meter, int masterId, object slaveFiderId, object meterId)
        {
            int valueId;
            if (int.TryParse(slaveFiderId.ToString(), out valueId) && valueId <= 0)
            {
                return false;
            }
            try
            {
                string serial = meter.Serial.ToString();

                ModuleDB.ExecNonQuery(string.Format("update t_schet set isactive={0} where idschet={1} and isactive!={0}", meter.activeOnDCU == true ? 1 : 0, meterId));

                // Only an existing LN row is updated; none is created here.
                if(!string.IsNullOrEmpty(meter.LN))
                {
                    string safeLN = meter.LN.Replace("'", "''");
                    ModuleDB.ExecNonQuery(string.Format("update t_schetparam set val='{0}' where idschet={1} and paramname='LN' and val!='{2}'", safeLN, meterId, safeLN));
                }
                else
                {
                    ModuleDB.ExecNonQuery(string.Format("delete from t_schetparam where idschet={0} and paramname='LN'", meterId));
                }

                var linkVal = ModuleDB.SelectScalar("select idslave from t_fiderlink where idmaster={0} and idslave={1}", 
                    new object[] { masterId, slaveFiderId });

                // A null or DBNull result means there is no link between this device and the
                // meter's feeder yet.
                if (linkVal == null || linkVal is DBNull)
                {
                    ModuleDB.ExecNonQuery(string.Format(sqlInsertPortLink, masterId, slaveFiderId));
                    WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage, "Лічильник {0} вже існує в БД, прив'язуємо до ДЦУ", "Meter {0} already exists in DB, link to DCU", "Счетчик {0} уже существует в БД, привязываем к ДЦУ"), serial);
                    return true;
                }
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// Creates a feeder, a meter row, an optional LN parameter, a feeder node under
        /// confTreeNodeId with a meter node under it, and the link to masterId, then returns the
        /// new meter id. Feeder and meter ids come from the maximum plus one, and tree node ids
        /// come from the t_conftree sequence, which also supplies the node's sort number.
        /// </summary>
        private int AddMeter(sMeter meter, int masterId, int idTypeSchet, int confTreeNodeId)
        {
            int idMeterType = meter.idType;
            string serial = meter.Serial.ToString();
            WWErrors.ToConsole(string.Format("{0} {1}='{2}' {3}", Properties.CommonResource.mnAddMeter, idMeterType, (eKCM05MeterType)idMeterType, serial));

            var max_id_fider = ModuleDB.SelectScalar(sqlSelMaxId, new object[] { "idfiders", "t_fiders" });
            var max_id_schet = ModuleDB.SelectScalar(sqlSelMaxId, new object[] { "idschet", "t_schet" });
            var fider_name = "AUTO_" + serial;
            var meterInt = meterInterval2Id(meter.meterInt);

            string dtd;
            DateTime today_d = DateTime.Today;
            // The meter start is the first day of the current month: on day 17, the date moves
            // back 16 days.
            dtd = MainVar.DateToDateTimeFormat(today_d.AddDays(-DateTime.Today.Day + 1));

            ModuleDB.ExecNonQuery(string.Format(sqlInsertFider, max_id_fider, fider_name, dtd));
            // Meters from the concentrator list get an empty description, a null call number, and
            // the pwd text with quotes doubled, or an empty string when there is none.
            ModuleDB.ExecNonQuery(string.Format(sqlInsertMeter, max_id_schet, max_id_fider, idTypeSchet,
                serial /*Serial*/, dtd, meter.activeOnDCU ? 1 : 0, "", "null" /*Call Num*/, meterInt, string.IsNullOrEmpty(meter.pwd) ? "" : meter.pwd.Replace("'", "''")));

            if (!string.IsNullOrEmpty(meter.LN))
            {
                ModuleDB.ExecNonQuery(string.Format("insert into t_schetparam (idschet,paramname,val) values ({0},'LN','{1}')", max_id_schet, meter.LN.Replace("'", "''")));
            }

            var newConfTreeNodeFiderId = ModuleDB.GetNextIdFromSequence("t_conftree");
            ModuleDB.ExecNonQuery(string.Format(sqlInsertConfTree, newConfTreeNodeFiderId,
                    confTreeNodeId,
                    "FIDER", fider_name, max_id_fider, newConfTreeNodeFiderId));

            var newConfTreeNodeMeterId = ModuleDB.GetNextIdFromSequence("t_conftree");
            ModuleDB.ExecNonQuery(string.Format(sqlInsertConfTree, newConfTreeNodeMeterId,
                newConfTreeNodeFiderId,
                "METER", serial, max_id_schet, newConfTreeNodeMeterId));

            // The link row uses fixed channel, dr and koef values of 1.
            ModuleDB.ExecNonQuery(string.Format(sqlInsertPortLink, masterId, (int)max_id_fider));

            InsertMeterExtParam((int)max_id_schet);
            return (int)max_id_schet;
        }

        /// <summary>
        /// Joins the first six bytes with dots, so 1 0 1 8 0 255 gives "1.0.1.8.0.255"; fewer than
        /// six bytes throw.
        /// </summary>
        private static string BytesToOBIS(byte[] bytes)
        {
            string log_name = "";

            for (int i = 0; i < 5; ++i)
                log_name += bytes[i] + ".";
            log_name += bytes[5];

            return log_name;
        }

        void InsertMeterExtParam(int meterId)
        {
        }

        /// <summary>
        /// Packs decimal digits two per byte, high digit first, after padding an odd-length string
        /// with a leading zero, so "12345" becomes 01 23 45.
        /// </summary>
        public static byte[] StringToBCD(string bcdString)
        {
            // BCD должен быть четной длины, при необходимости дополняем нулем
            if (bcdString.Length % 2 != 0)
            {
                bcdString = "0" + bcdString;
            }

            byte[] bcdBytes = new byte[bcdString.Length / 2];
            for (int i = 0; i < bcdBytes.Length; i++)
            {
                int high = bcdString[i * 2] - '0';
                int low = bcdString[i * 2 + 1] - '0';
                bcdBytes[i] = (byte)((high << 4) | low);
            }
            return bcdBytes;
        }

        /// <summary>
        /// Unpacks two digits per byte, high nibble first, keeping leading zeros, so 01 23 45
        /// becomes "012345"; null or empty input gives an empty string.
        /// </summary>
        public static string BcdToString(byte[] bcdBytes)
        {
            if (bcdBytes == null || bcdBytes.Length == 0)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder(bcdBytes.Length * 2);

            foreach (byte bcdByte in bcdBytes)
            {
                int highNibble = (bcdByte >> 4) & 0x0F;
                int lowNibble = bcdByte & 0x0F;

                sb.Append(highNibble);
                sb.Append(lowNibble);
            }

            return sb.ToString();
        }
    }
}
