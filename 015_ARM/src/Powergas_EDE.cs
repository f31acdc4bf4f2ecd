/*
 * Reads an electricity meter over DLMS/COSEM carried in HDLC frames and stores its registers,
 * billing and load profiles, event journals and quality values as database calls. HandShake opens
 * the link with SNRM and then an association request carrying the password, and reads the serial
 * number, model and firmware. Each reading method builds a request with CreateQueryData or a fixed
 * byte template, frames it with FunctionWithData and AddStartStopFlag, writes it to comPort and
 * collects the reply with GetBuffer. GetBuffer reassembles segments and data blocks, and CreateHT
 * flattens the payload into the shared HT table by position, which callers read at once. The frame
 * counters NRClient and NSClient are shared state advanced by every frame sent and received, and
 * are reset on each new link and on Close. Results become MainVar.MakeExecSQL statements placed in
 * queryResult and run by ExecSqls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ARM
{
	/// <summary>
	/// Requests only get answers on an open link: GetTime, LoadArchiveData, LoadCurrent,
	/// LoadProfileData and LoadQualityParams call HandShake themselves, while SetTime,
	/// LoadEnergyParam, LoadLogEventData and the relay methods rely on a link that is already open.
	/// </summary>
	public class Powergas_EDE : MeterDevice
	{
		/// <summary>
		/// Model detected in HandShake from the device identification string; EDE1000 limits
		/// LoadCurrent to two register groups and switches LoadEnergyParam to its shorter code
		/// list.
		/// </summary>
		enum MeterType {
			EDE_UNKNOWN = 0,
			EDE1000 = 1,
			EDE3000 = 2
		}

		/// <summary>
		/// Decoded values of the latest reply, keyed 0, 1, 2, ... in wire order; every CreateHT
		/// call clears and refills it, so a caller must read what it needs before issuing the next
		/// request.
		/// </summary>
		readonly Hashtable HT = new Hashtable();
		/// <summary>
		/// Numeric meter address from which GetMeterAdr derives the four address bytes; stays 0
		/// when the constructor cannot parse it.
		/// </summary>
		readonly int iCall;
		/// <summary>
		/// Code page that GetBuffer uses to collect payload bytes as a string and turn them back
		/// into bytes; HandShake also uses it for the password and the identification strings.
		/// </summary>
		readonly System.Text.Encoding enCode = System.Text.Encoding.GetEncoding(Device.CodePage);

		/// <summary>
		/// Set to 1 only when LoadProfileData walks all its windows to the end, after which
		/// LoadAutoreadProfile skips the profile read.
		/// </summary>
		private int stepNum = 0;
		private MeterType meterType = MeterType.EDE_UNKNOWN;

		/// <summary>
		/// Backing fields for the receive and send sequence counters; Close writes them directly,
		/// and all other code goes through the wrapping properties.
		/// </summary>
		private byte nRClient = 0;
		private byte nSClient = 0;


		/// <summary>
		/// The password comes from decryptPassword, with a fixed default when it is empty. The
		/// address comes from callnum, or from serial when callnum is empty. Any failure (missing
		/// column, non-numeric text) is swallowed, so password and iCall can keep their defaults.
		/// </summary>
		public Powergas_EDE(IDataReader myRead, Connect con) : base(myRead, con)
		{
			try
			{
				password = decryptPassword(myRead["passw"].ToString());
				if (password == "") password = "EDE0123456789";

				if (myRead["callnum"].ToString() != "")
					iCall = int.Parse(myRead["callnum"].ToString());
				else iCall = int.Parse(myRead["serial"].ToString());
			}
			catch { }
		} /// constructor

		#region Private Methods

		/// <summary>
		/// Control byte values for unnumbered frames: SNRM opens the link and DISC closes it.
		/// GetBuffer returns unnumbered replies starting at their control byte, so HandShake can
		/// compare the first byte with UA.
		/// </summary>
		private const byte SNRM = 0x93;
		private const byte DISC = 0x53;
		private const byte UA = 0x73;

		/// <summary>
		/// Receive sequence number expected in the next server I-frame; GetBuffer checks and
		/// increments it, and SFrame and IFrameToServer place it in bits 5-7 of the control byte.
		/// </summary>
		byte NRClient
		{
			get { return nRClient; }
			set
			{
				nRClient = value;
				// Counts modulo 8 by wrapping when exactly 8 is assigned, so NRClient++ from 7
				// gives 0; any other value is stored as is.
				if (nRClient == 8) nRClient = 0;
			}
		} /// NRClient

		/// <summary>
		/// Send sequence number of the next client I-frame, advanced by IFrameToServer each time it
		/// builds a control byte.
		/// </summary>
		byte NSClient
		{
			get { return nSClient; }
			set
			{
				nSClient = value;
				if (nSClient == 8) nSClient = 0;
			}
		} /// NSClient

		#region DateParse

		/// <summary>
		/// Reads a date-time starting at off: big-endian year, month, day, then hour, minute,
		/// second and a sub-second byte, skipping the byte at off+4. A 0xffff year or a 0xff month
		/// or day takes that part from DTCur, and 0xff time parts become 0.
		/// </summary>
		private static DateTime BytesToDate(DateTime DTCur, int off, params byte[] data)
		{
			int Year = data[off] * 256 + data[off + 1];
			if (Year == 0xffff) Year = DTCur.Year;
			int Month = data[off + 2];
			if (Month == 0xff) Month = DTCur.Month;
			int Day = data[off + 3];
			if (Day == 0xff) Day = DTCur.Day;
			int Hour = data[off + 5];
			if (Hour == 0xff) Hour = 0;
			int Minute = data[off + 6];
			if (Minute == 0xff) Minute = 0;
			int Second = data[off + 7];
			if (Second == 0xff) Second = 0;
			int msSecond = data[off + 8];
			if (msSecond == 0xff) msSecond = 0;

			// A zero year, month or day yields DateTime.MinValue, which callers treat as an
			// unusable stamp; impossible values such as month 13 make the DateTime constructor
			// throw.
			if (Year == 0 || Month == 0 || Day == 0) return DateTime.MinValue;
			else return new DateTime(Year, Month, Day, Hour, Minute, Second, msSecond);
		} /// BytesToDate

		/// <summary>
		/// Same as the offset overload with off = 0, used when the date bytes are a whole value
		/// taken from HT.
		/// </summary>
		private static DateTime BytesToDate(DateTime DTCur, params byte[] data)
		{
			return BytesToDate(DTCur, 0, data);
		} /// BytesToDate

		/// <summary>
		/// Writes the 12-byte layout that BytesToDate reads into bt[off..off+11]: big-endian year,
		/// month, day, day of week, hour, minute, second, a zero sub-second byte, 0xFF, and a
		/// two-byte pair chosen by IsDaylightSavingTime. The range request templates reserve two
		/// such slots, at offsets 39 and 53, for the start and end of the range.
		/// </summary>
		private static void DateToBytesBuf(byte[] bt, int off, DateTime dt)
		{
			// The high byte is Year / 256 and the low byte the remainder, so the year is stored
			// big-endian.
			byte year = (byte)(dt.Year / 256);
			bt[off] = year;
			bt[off + 1] = (byte)(dt.Year - year * 256);
			bt[off + 2] = (byte)dt.Month;
			bt[off + 3] = (byte)dt.Day;
			// DayOfWeek numbers Sunday as 0; only Sunday is remapped, so the written values run
			// Monday = 1 through Sunday = 7.
			bt[off + 4] = dt.DayOfWeek == DayOfWeek.Sunday ? (byte)7 : (byte)dt.DayOfWeek;
			bt[off + 5] = (byte)dt.Hour;
			bt[off + 6] = (byte)dt.Minute;
			bt[off + 7] = (byte)dt.Second;
			bt[off + 8] = (byte)0;
			// IsDaylightSavingTime applies the local time zone rules of the machine, so the pair
			// written depends on where the program runs.
			bt[off + 9] = (byte)0xFF;
			if (dt.IsDaylightSavingTime())
			{
				bt[off + 10] = (byte)0x4c;
				bt[off + 11] = (byte)0x80;
			}
			else
			{
				bt[off + 10] = (byte)0x88;
				bt[off + 11] = (byte)0x00;
			};
		} /// DateToBytesBuf

		/// <summary>
		/// Перетворення байтового ідентифікатора логу, в строковий логічниій ім'я
		/// </summary>
		/// <param name="bytes">Байтовий ідентифікатор</param>
		/// <returns></returns>
		private static string BytesToLogName(byte[] bytes)
		{
			// Formats the first six bytes as comma-separated decimals, so {1,0,1,8,0,255} gives
			// "1,0,1,8,0,255". Capture lists are compared in this comma form, while
			// CreateQueryData takes the dotted form. Fewer than six bytes throws.
			string LName = "";
			for (int i = 0; i < 5; i++) LName = LName + bytes[i].ToString() + ",";
			LName = LName + bytes[5].ToString();
			return LName;
		} /// BytesToLogName

		#endregion DateParse

		/// <summary>
		/// Converts one primitive value body by its type tag. Multi-byte integers arrive big-endian
		/// and are reversed in place for BitConverter on a little-endian host, so data must be a
		/// private copy. Octet and bit strings come back as the same byte array, tag 10 as text in
		/// code page 1251, and unknown tags as null.
		/// </summary>
		private static object GetValue(byte type, params byte[] data)
		{
			object result = null;
			switch (type)
			{

				case 3: result = BitConverter.ToBoolean(data, 0); break;
				case 4: result = data; break;
				case 5: Array.Reverse(data); result = BitConverter.ToInt32(data, 0); break; //Int32
				case 6: Array.Reverse(data); result = BitConverter.ToUInt32(data, 0); break; //uInt32
				case 9: result = data; break;
				case 10: result = System.Text.Encoding.GetEncoding(1251).GetString(data); break;
				// Manual two's complement: 0xFD (253) becomes 253 - 256 = -3; LoadEnergyParam
				// reads this sbyte as a power-of-ten scaler.
				case 15: if (data[0] > 127) result = (sbyte)(data[0] - 256); else result = (sbyte)data[0]; break;
				case 0x10: Array.Reverse(data); result = BitConverter.ToInt16(data, 0); break; //sInt16
				case 0x11: result = data[0]; break;//byte
				case 0x12: Array.Reverse(data); result = BitConverter.ToUInt16(data, 0); break; //uInt16
				case 0x16: result = data[0]; break;//enum
			}
			return result;

		} /// GetValue

		/// <summary>
		/// Маска для подстановки в кадр
		/// </summary>
		/// <param name="funk">Четыре младших бита (тип функц.или NR + IS-фрейм)</param>
		/// <returns>Маска (1 байт)</returns>
		private byte SFrame(byte funk)
		{
			// Builds a supervisory control byte: receive number in bits 5-7, 0x10, funk shifted
			// into bits 1-3, and the low bit set. With NRClient 3 and funk 0 this gives 0x60 +
			// 0x10 + 0 + 1 = 0x71; NRClient is read, not changed.
			return (byte)((NRClient << 5) + 0x10 + (funk << 1) + 1);
		} /// SFrame

		private byte IFrameToServer(bool last)
		{
			// NSClient++ puts the current send number into bits 1-3 and stores value + 1 through
			// the wrapping setter. With NRClient 3, NSClient 2 and last true, the result is 0x60 +
			// 0x10 + 0x04 = 0x74 and NSClient becomes 3, so this is called once per I-frame built.
			return (byte)((NRClient << 5) + (Convert.ToByte(last) << 4) + (NSClient++ << 1));
		} /// IFrameToServer

		#region MeterOps

		/// <summary>
		/// Pads iCall to eight digits and splits it into two four-digit decimal halves; each half
		/// is doubled (plus 1 on the low half) and its high byte shifted left once more. For
		/// 12345678: low 5678*2+1 = 0x2C5D gives 0x5D, 0x58; high 1234*2 = 0x09A4 gives 0xA4, 0x12.
		/// The result is {0x5D,0x58,0xA4,0x12}, which callers emit in reverse. If the number is
		/// longer, only its first eight characters are used.
		/// </summary>
		private byte[] GetMeterAdr()
		{
			string addr = iCall.ToString().PadLeft(8, '0');
			ushort lowPart = ushort.Parse(addr.Substring(4, 4));
			ushort highPart = ushort.Parse(addr.Substring(0, 4));
			byte[] buffer1 = BitConverter.GetBytes((ushort)((lowPart * 2) + 0x1));
			buffer1[1] = (byte)(buffer1[1] << 1);
			buffer1[1] = (byte)(buffer1[1] & ~0x01); // Сброс EA
			byte[] buffer2 = BitConverter.GetBytes((ushort)(highPart * 2));
			buffer2[1] = (byte)(buffer2[1] << 1);
			buffer2[1] = (byte)(buffer2[1] & ~0x01); // Сброс EA

			return (new byte[] { buffer1[0], buffer1[1], buffer2[0], buffer2[1] }); // Переворот TAH, TAL
		} /// GetMeterAdr

		/// <summary>
		/// Receives one complete reply and returns its payload. Frames addressed elsewhere are
		/// dropped. I-frames are sequence-checked and their data appended; each non-final segment
		/// is acknowledged with an RR, and when a block response is not the last block, the next
		/// block is requested. On a read error the method resends its own last frame, or else
		/// SendBuffer, up to 10 times before throwing. For an unnumbered frame the result starts at
		/// its control byte.
		/// </summary>
		private byte[] GetBuffer(bool isHS, byte[] SendBuffer)
		{
			byte[] LengthFrame = new byte[3];
			byte[] res;
			// Block counter for follow-up block requests: the first request carries 1 in its last
			// byte, the next 2, and so on.
			byte packetNum = 0;

			bool first = true;
			// haveBefore is taken from byte 17 of a block response (1 means true); it starts true
			// so replies without blocks end after their last segment.
			bool haveBefore = true;
			// readPacket becomes true on the frame whose format byte is 0xa0; until then every
			// segment is acknowledged.
			bool readPacket = false;
			bool readPacketEnd = false;
			string strData = "";
			// Last frame sent from inside this method (RR or next-block request); on a read error
			// it is resent in preference to the caller's SendBuffer.
			byte[] SBuffer = null;

			int Repeat = 10;

			while (!readPacketEnd)
			{
				int nRepeat = 0;
				byte[] ReadBuffer1;

				while (true)
				{
					try
					{
						// DelayHD is slept before every read, including reads after a dropped
						// frame or a resend.
						System.Threading.Thread.Sleep((int)DelayHD);
						// The third header byte is taken as the frame length: ReadBuffer1 gets
						// LengthFrame[2] - 1 bytes, so length 0x1C means 27 more bytes and a
						// 30-byte res. A length byte of 0 makes the array size negative and
						// throws, which leads into the retry path.
						comPort.Read(ReadTimeout, LengthFrame, 0x7E, LengthFrame.Length);
						ReadBuffer1 = new byte[LengthFrame[2] - 1];
						comPort.Read(ReadTimeout, ReadBuffer1, (ReadBuffer1.Length));
						res = new byte[LengthFrame.Length + ReadBuffer1.Length];
						Array.Copy(LengthFrame, res, LengthFrame.Length);
						Array.Copy(ReadBuffer1, 0, res, LengthFrame.Length, ReadBuffer1.Length);

						byte[] data_1 = GetMeterAdr();

						// Bytes 4-7 must equal this meter's address bytes in the reversed order
						// CreateHeader writes them. Any other frame is skipped and the next one
						// read, and this does not count as a retry.
						if (res[4] != data_1[3] || res[5] != data_1[2] || res[6] != data_1[1] || res[7] != data_1[0])
						{
							continue;
						}
					}
					catch (Exception e)
					{
						// Retries only when isHS is false, fewer than 10 resends have been made,
						// and there is a frame to resend; otherwise cReadDataError is thrown in
						// place of the original exception.
						if (!(nRepeat >= Repeat || isHS))
						{
							if (SBuffer != null || SendBuffer != null)
							{
								if (useDump) WWErrors.ToConsole(Properties.CommonResource.logPacketReadError, this);
								nRepeat = nRepeat + 1;
								if (SBuffer != null)
								{
									comPort.Write(WriteTimeout, DelayHD, SBuffer);
									continue;
								}
								else if (SendBuffer != null)
								{
									comPort.Write(WriteTimeout, DelayHD, SendBuffer);
									continue;
								}
							}
						}
						throw new Exception(Properties.CommonResource.cReadDataError);
					}
					break;
				}
				// The CRC is checked outside the retry block, so a bad frame from this meter
				// aborts the whole reply instead of being resent.
				if (!DlmsUtils.CheckCrc(res)) throw new Exception(Properties.CommonResource.cWrongCrc);

				// The low two bits of the control byte pick the frame kind: 0 or 2 is an I-frame,
				// 1 a supervisory frame, 3 an unnumbered frame.
				int frameType = (res[8] & 0x03);
				switch (frameType)
				{
					case 0x00:
					case 0x02:
						{
							// (res[8] & 0x0F) >> 1 is the server's send number, which must equal
							// the receive number expected here; isHS skips the check, but NRClient
							// advances either way.
							if (!isHS && NRClient != ((res[8] & 0x0F) >> 1)) throw new Exception("Помилка черговості пакетів");
							NRClient++;

							// Only the first I-frame of a reply carries the response header. It is
							// recognised by the fixed bytes at 11, 12 and 14, and byte 15 then
							// selects where the data starts. Later segments, and first frames
							// without that header, contribute everything from byte 11 up to the
							// CRC and closing flag.
							if (first)
							{
								if (res[11] == 0xE6 && res[12] == 0xE7 && res[14] == 0xC4)
								{
									switch (res[15])
									{
										// Normal response: data starts at byte 18, and res.Length
										// - 21 bytes leaves out the two CRC bytes and the closing
										// flag.
										case 0x01: strData = strData + enCode.GetString(res, 18, res.Length - 4 - 17); break;
										case 0x02:
											// Block response: byte 17 tells whether this is the
											// last block. If byte 23 exceeds 128, its low two bits
											// count the extra length bytes before the data, so
											// 0x82 makes the data start at 24 + 2 = 26.
											if (res[17] == 1) haveBefore = true;
											else haveBefore = false;
											int off = 0;
											if (res[23] > 128) off = res[23] & 0x03;
											strData = strData + enCode.GetString(res, 24 + off, res.Length - 3 - 24 - off);
											break;
									}
								}
								else strData = strData + enCode.GetString(res, 11, res.Length - 4 - 10);
								first = false;
							}
							else strData = strData + enCode.GetString(res, 11, res.Length - 4 - 10);

							// A format byte of 0xa0 marks the final segment of the current
							// message.
							if (res[1] == 0xa0) readPacket = true;

							// Segments before the last, and every frame in isHS mode, are
							// acknowledged with an RR carrying the updated NRClient; the loop then
							// reads the next frame.
							if (!readPacket || isHS)
							{
								SBuffer = AddStartStopFlag(CreateHeader(0x00, SFrame(0x00)));
								comPort.Write(WriteTimeout, DelayHD, SBuffer);
							}
							else
							{
								// At the last segment of a block that is not the final block, the
								// next block is requested and parsing starts again with a fresh
								// header (first = true).
								if (!haveBefore)
								{
									readPacket = false;
									first = true;
									byte newn = IFrameToServer(true);
									byte[] data_n = new byte[] { 0xE6, 0xE6, 0x00, 0xC0, 0x02, 0x81, 0x00, 0x00, 0x00, 0x00 };
									data_n[9] = packetNum = (byte)(packetNum + 1);
									SBuffer = AddStartStopFlag(FunctionWithData(newn, data_n));
									comPort.Write(WriteTimeout, DelayHD, SBuffer);
								}
								else
								{
									readPacketEnd = true;
								}
							}
							break;
						}
					// A supervisory frame carries no data; it either prompts the next block
					// request or ends the reply.
					case 0x01:
						{
							if (!haveBefore)
							{
								readPacket = false;
								byte newn = IFrameToServer(true);
								byte[] data_n = new byte[] { 0xE6, 0xE6, 0x00, 0xC0, 0x02, 0x81, 0x00, 0x00, 0x00, 0x00 };
								data_n[9] = packetNum = (byte)(packetNum + 1);
								SBuffer = AddStartStopFlag(FunctionWithData(newn, data_n));
								comPort.Write(WriteTimeout, DelayHD, SBuffer);
							}
							else
							{
								readPacketEnd = true;
							}
							break;
						}
					// An unnumbered reply ends reception at once and replaces anything collected
					// with the bytes from the control byte up to the CRC.
					case 0x03:
						{
							readPacketEnd = true;
							strData = enCode.GetString(res, 8, res.Length - 11);
							break;
						}
				}
			}

			// The payload travels as text in enCode, so the bytes come back unchanged only if that
			// code page maps every byte value one to one.
			return enCode.GetBytes(strData);
		} /// GetBuffer

		/// <summary>
		/// Builds the 8-byte header: format 0xa0, length, the meter address reversed, the fixed
		/// byte 0x41 and the control byte. A length of 0 means the fixed 0x0A used by RR and DISC.
		/// Headers other than SNRM pass through DlmsUtils.DLMSCrcBuf, and FunctionWithData copies
		/// 10 bytes of that result; SNRM gets the bare 8 bytes.
		/// </summary>
		private byte[] CreateHeader(byte length, byte funk)
		{

			byte[] data_0 = GetMeterAdr();

			if (length == 0) length = 0x0A;
			byte[] block;

			if (funk == SNRM) block = new byte[] { 0xa0, 0x0a, data_0[3], data_0[2], data_0[1], data_0[0], 0x41, funk };
			else block = DlmsUtils.DLMSCrcBuf(new byte[] { 0xa0, length, data_0[3], data_0[2], data_0[1], data_0[0], 0x41, funk });

			return block;
		} /// CreateHeader

		/// <summary>
		/// Frames an information field: 10 header bytes, the data, then DLMSCrcBuf over everything.
		/// The length field is data.Length + 12, so a 16-byte get request gives length 28 and,
		/// after AddStartStopFlag, a 30-byte frame.
		/// </summary>
		private byte[] FunctionWithData(byte funk, params byte[] data)
		{
			byte lenData = (byte)(data.Length + 10);
			byte[] sdata = new byte[lenData];
			Array.Copy(CreateHeader((byte)(lenData + 2), funk), sdata, lenData - data.Length);
			Array.Copy(data, 0, sdata, lenData - data.Length, data.Length);
			return DlmsUtils.DLMSCrcBuf(sdata);
		} /// FunctionWithData

		/// <summary>
		/// Puts the 0x7E flag byte at both ends; the body is copied unchanged, with no byte
		/// stuffing.
		/// </summary>
		private static byte[] AddStartStopFlag(params byte[] buffer)
		{
			byte[] req = new byte[buffer.Length + 2];
			req[0] = 0x7E;
			req[req.Length - 1] = 0x7E;
			Array.Copy(buffer, 0, req, 1, buffer.Length);
			return req;
		} /// AddStartStopFlag

		#endregion MeterOps

		#region Executor methods

		/// <summary>
		/// Builds a full get request for one attribute: class id big-endian, the six logical-name
		/// numbers parsed from the dotted string, the attribute index and a trailing 0; it uses up
		/// one send number. For class 3, attribute 2 and "1.0.1.8.0.255" the tail is 0x00, 0x03, 1,
		/// 0, 1, 8, 0, 255, 2, 0. A name with fewer than six parts, or a part above 255, throws.
		/// </summary>
		private byte[] CreateQueryData(ushort Class_id, byte Attr_index, string log_name)
		{
			string[] Snumbers = log_name.Split('.');
			return AddStartStopFlag(
				FunctionWithData(IFrameToServer(true), new byte[] {
					0xe6, 0xe6, 0x00, 0xc0, 0x01, 0x81,
					(byte)(Class_id >> 8), (byte)(Class_id & 0xFF), byte.Parse(Snumbers[0]), byte.Parse(Snumbers[1]), byte.Parse(Snumbers[2]), byte.Parse(Snumbers[3]), byte.Parse(Snumbers[4]), byte.Parse(Snumbers[5]),
					Attr_index,
					0x00
			}));
		} /// CreateQueryData

		/// <summary>
		/// Decodes into the instance's shared HT table.
		/// </summary>
		private void CreateHT(byte[] data, bool profile)
		{
			CreateHT(data, profile, HT);
		} /// CreateHT

		/// <summary>
		/// Створення Хеш-таблиці з перетворенням даних в нормальний вигляд
		/// </summary>
		/// <param name="data">Дані</param>
		/// <param name="profile">Тип функції (true -> Load_profile)</param>
		/// <returns>Хеш-таблиця</returns>
		private static void CreateHT(byte[] data, bool profile, Hashtable HT)
		{
			// Walks the reply as tagged values and flattens arrays and structures: container tags
			// and counts are skipped, and only leaf values are stored, numbered in order. An array
			// of two structures, each holding a uInt16 and an octet string, fills keys 0 to 3. An
			// unknown tag or a truncated body throws, and HT is cleared.
			HT.Clear();
			try
			{
				int i = 0, j = 0;

				while (true)
				{
					// Parsing stops once j reaches the last byte, so a lone trailing byte is
					// ignored; an empty or one-byte reply leaves HT empty, which callers treat as
					// no data.
					if (j >= data.Length - 1) return;

					byte[] copyData;
					int length = 0;

					switch (data[j])
					{
						case 0x00:
						case 0xfa:
							{
								// In profile mode a null keeps its slot with the marker -123456789
								// so later columns stay aligned; otherwise it is skipped and later
								// values take lower keys.
								if (profile) HT.Add(i++, -123456789);
								j++;
								break;
							}
						case 0x01:
							{
								// Array count: 0x81 means one more count byte follows and 0x82 two
								// more, so 3 or 4 bytes are skipped instead of 2; the count itself
								// is not used.
								if (data[j + 1] == 0x81)
								{
									j += 3;
									continue;
								}
								else if (data[j + 1] == 0x82)
								{
									j += 4;
									continue;
								}
								else
								{
									j += 2;
									continue;
								}
							}
						// Structure: tag and element count are skipped, and the elements follow as
						// ordinary values.
						case 0x02: { j += 2; continue; }
						case 0x03:
							{
								length = 1;
								copyData = new byte[length];
								Array.Copy(data, j + 1, copyData, 0, copyData.Length);
								HT.Add(i++, GetValue(3, copyData));

								j += 2;
								break;
							}
						case 0x04:
							{
								// The bit-string length is given in bits, rounded up to whole
								// bytes. For example, 16 bits gives 2 bytes read.
								length = (data[j + 1] + 7) / 8;
								copyData = new byte[length];
								Array.Copy(data, j + 2, copyData, 0, copyData.Length);
								HT.Add(i++, GetValue(4, copyData));

								j += length + 2;
								break;
							}
						case 0x09:
							{
								// Octet string with a one-byte length, kept as byte[]; date-times
								// in these replies arrive this way and are what BytesToDate reads.
								length = data[j + 1];
								copyData = new byte[length];
								Array.Copy(data, j + 2, copyData, 0, copyData.Length);
								HT.Add(i++, GetValue(9, copyData));

								j += length + 2;
								break;
							}
						case 0x0a:
							{
								// Visible string, decoded to text by GetValue.
								length = data[j + 1];
								copyData = new byte[length];
								Array.Copy(data, j + 2, copyData, 0, copyData.Length);
								HT.Add(i++, GetValue(10, copyData));

								j += length + 2;
								break;
							}
						case 0x10:
							{
								length = 2;
								copyData = new byte[length];
								Array.Copy(data, j + 1, copyData, 0, copyData.Length);
								HT.Add(i++, GetValue(16, copyData));

								j += length + 1;
								break;
							}
						case 0x11:
							{
								length = 1;
								copyData = new byte[length];
								Array.Copy(data, j + 1, copyData, 0, copyData.Length);
								HT.Add(i++, GetValue(17, copyData));

								j += length + 1;
								break;
							}
						case 0x12:
							{
								length = 2;
								copyData = new byte[length];
								Array.Copy(data, j + 1, copyData, 0, copyData.Length);
								HT.Add(i++, GetValue(18, copyData));

								j += length + 1;
								break;
							}
						case 0x0f:
							{
								length = 1;
								copyData = new byte[length];
								Array.Copy(data, j + 1, copyData, 0, copyData.Length);
								HT.Add(i++, GetValue(15, copyData));

								j += length + 1;
								break;
							}
						case 0x16:
							{
								length = 1;
								copyData = new byte[length];
								Array.Copy(data, j + 1, copyData, 0, copyData.Length);
								HT.Add(i++, GetValue(22, copyData));

								j += length + 1;
								break;
							}
						case 0x06:
							{
								length = 4;
								copyData = new byte[length];
								Array.Copy(data, j + 1, copyData, 0, copyData.Length);
								HT.Add(i++, GetValue(6, copyData));

								j += length + 1;
								break;
							}
						case 0x05:
							{
								length = 4;
								copyData = new byte[length];
								Array.Copy(data, j + 1, copyData, 0, copyData.Length);
								HT.Add(i++, GetValue(5, copyData));

								j += length + 1;
								break;
							}
						// A fixed 12-byte body stored as raw bytes without going through GetValue.
						case 0x0c:
							{
								length = 12;
								copyData = new byte[length];
								Array.Copy(data, j + 1, copyData, 0, copyData.Length);
								HT.Add(i++, copyData);

								j += length + 1;
								break;
							}
						default: throw new Exception("Create HT error, unknown type " + data[j].ToString());
					}
				}
			}
			catch
			{
				// Clearing HT leaves no partial row behind; after the optional report below, the
				// original exception is rethrown to the caller.
				HT.Clear();
				//При помилці даних (наприклад, змінився пароль), повертаємо неправильний пароль
				if (data != null && data.Length == 6 &&
					data[0] == 0xE6 && data[1] == 0xE7 && data[3] == 0xD8)
					WWErrors.CatchException(new Exception(), true, true, Properties.CommonResource.cWrongPassword);
				throw;
			}
		} /// CreateHT

		#endregion Executor methods

		#endregion Private Methods

		#region Virtual override

		/// <summary>
		/// Метод HandShake
		/// </summary>
		/// <remarks>
		/// Відсилаеться SNRM. Має прийти UA.
		/// Після відсилається пароль. Має прийти запит на авторизацію.
		/// Якщо все добре, то зчитується серійний номер, модель та версія лічильника
		/// </remarks>
		public override void HandShake(int repeat)
		{
			// Opens the link unless it is already open. Each attempt resets both counters, sends
			// SNRM and expects a UA with parameters, sends the association request with the
			// password and checks the answer, then reads serial number, model and firmware.
			// Transport failures in the first two exchanges move on to the next attempt; a refused
			// login stops at once. All errors leave through WWErrors.CatchException with
			// cConnectionError.
			try
			{
				if (handshake) return;

				ClearInputData();
				// Echo detection runs only for SerialPort2; other port types keep their UseEcho
				// setting.
				if (comPort is SerialPort2) comPort.UseEcho = CheckEcho();
				byte[] ReadBuffer;

				int i;
				// With repeat at 0 or below no attempt is made, i equals repeat, and the handshake
				// error below is thrown.
				for (i = 0; i < repeat; i++)
				{
					// The frame counters start at 0 for each new link (SNRM). Sequence numbers left
					// over from an older session or a failed attempt would fail the order check.
					NSClient = 0;
					// NSClient and NRClient are set back to 0 before each SNRM.
					NRClient = 0;
					byte[] data_0 = GetMeterAdr();

					// Built directly with DLMSCrcBuf because CreateHeader returns the SNRM header
					// without check bytes.
					byte[] packet_SNRM = AddStartStopFlag(DlmsUtils.DLMSCrcBuf(new byte[] { 0xa0, 0x0a, data_0[3], data_0[2], data_0[1], data_0[0], 0x41, SNRM }));

					byte[] readyBuf;

					try
					{
						comPort.Write(WriteTimeout, DelayHD, packet_SNRM); // Отправка в порт SNRM
						ReadBuffer = GetBuffer(false, null); // Запись ответа в буфер
					}
					catch (Exception ex)
					{
						WWErrors.ToConsole(Properties.CommonResource.cConnectionError2, ex);
						continue;
					}

					// Any reply other than UA starts the next attempt.
					if (ReadBuffer[0] != UA) continue;
					// A UA with nothing after the control byte: handshake is set so Close sends
					// DISC, then the next attempt starts over.
					if (ReadBuffer.Length == 1)
					{
						handshake = true;
						Close();
						continue;
					}

					// The password field is exactly 13 bytes: a 4-byte password is followed by 9
					// zero bytes, and anything past 13 bytes is cut off.
					readyBuf = new byte[13];
					byte[] passwBuf = enCode.GetBytes(password);
					for (int j = 0; j < readyBuf.Length; j++)
						if (passwBuf.Length > j) readyBuf[j] = passwBuf[j];
						else readyBuf[j] = 0x00;
					// packetNum only appears in the authentication error message.
					byte packetNum = 1;

					// The association request puts the 13 password bytes among fixed bytes, and
					// like every other I-frame it uses up one send number.
					packet_SNRM = AddStartStopFlag(FunctionWithData(IFrameToServer(true), new byte[] {
						0xe6, 0xe6, 0x00, 0x60, 0x3b, 0xa1, 0x09, 0x06, 0x07, 0x60, 0x85, 0x74, 0x05, 0x08, 0x01, 0x01, 0x8a, 0x02, 0x07, 0x80, 0x8b, 0x07, 0x60, 0x85, 0x74, 0x05, 0x08, 0x02, 0x01, 0xac,
						0x0f, 0x80, 0x0d, readyBuf[0], readyBuf[1], readyBuf[2], readyBuf[3], readyBuf[4], readyBuf[5], readyBuf[6], readyBuf[7], readyBuf[8], readyBuf[9], readyBuf[10], readyBuf[11], readyBuf[12],
						0xbe, 0x10, 0x04, 0x0e, 0x01, 0x00, 0x00, 0x00, 0x06, 0x5f, 0x1f, 0x04, 0x00, 0x00, 0x18, 0x1d, 0xff, 0xff
					}));

					try
					{
						comPort.Write(WriteTimeout, DelayHD, packet_SNRM);
						ReadBuffer = GetBuffer(false, null);
					}
					catch
					{
						continue;
					}

					// An empty reply, or one starting with 0x97, counts as a failed attempt.
					if (ReadBuffer.Length == 0 || ReadBuffer[0] == 0x97) continue;

					// The answer must have at least 41 bytes, with byte 20 equal to 0 and byte 40
					// non-zero; otherwise the login is treated as refused and no further attempts
					// are made.
					if (ReadBuffer.Length < 41 || ReadBuffer[20] != 0x00 || ReadBuffer[40] == 0x00)
					{
						WWErrors.ToConsole(string.Format(Properties.CommonResource.logAuthErrorShort, packetNum), this);
						// Setting i to repeat and breaking skips the loop increment, so the check
						// after the loop sees i == repeat and throws.
						i = repeat; // завершення запиту з ресейлом
						break;
					}

					// Запрос серийного номера
					packet_SNRM = CreateQueryData(1, 2, "0.0.96.1.0.255");
					comPort.Write(WriteTimeout, DelayHD, packet_SNRM); // Отправка в порт SNRM
					// Passing the request as SendBuffer lets GetBuffer resend it after a read
					// error.
					ReadBuffer = GetBuffer(false, packet_SNRM);
					if (ReadBuffer.Length > 3)
					{
						CreateHT(ReadBuffer, false);
						string strSer = enCode.GetString((byte[])HT[0]);
						// The serial number is parsed from the characters after the eighth, so a
						// 16-character string yields its last eight digits. Non-digits there throw
						// and abort the whole handshake, since failures after login are not caught
						// per attempt.
						MeterSerial = ulong.Parse(strSer.Substring(8, strSer.Length - 8));
						WWErrors.ToConsole(Properties.CommonResource.logMeterSerial + MeterSerial.ToString(), this);
					}

					// Запрос ID устройства
					packet_SNRM = CreateQueryData(1, 2, "0.0.96.1.2.255");
					comPort.Write(WriteTimeout, DelayHD, packet_SNRM); // Отправка в порт SNRM
					ReadBuffer = GetBuffer(false, packet_SNRM);
					if (ReadBuffer.Length > 3)
					{
						CreateHT(ReadBuffer, false);
						string strDev = enCode.GetString((byte[])HT[0]).Trim('\0');
						// The first seven characters, after trimming NUL padding, pick the model;
						// a shorter string makes Substring throw. An unknown model or an empty
						// reply aborts the handshake.
						switch (strDev.Substring(0, 7))
						{
							case "EDE1000": meterType = MeterType.EDE1000; break;
							case "EDE3000": meterType = MeterType.EDE3000; break;
							default: meterType = MeterType.EDE_UNKNOWN; break;
						}
						if (meterType == MeterType.EDE_UNKNOWN)
						{
							WWErrors.ToConsole(Properties.CommonResource.logUnknownMeterType, this);
							throw new Exception(Properties.CommonResource.logUnknownMeterType);
						}
						WWErrors.ToConsole(Properties.CommonResource.logMeterType + strDev, this);
					}
					else
					{
						WWErrors.ToConsole(Properties.CommonResource.logUnknownMeterType, this);
						throw new Exception(Properties.CommonResource.logUnknownMeterType);
					}

					// Запрос версии прошивки
					packet_SNRM = CreateQueryData(1, 2, "0.0.96.1.4.255");
					comPort.Write(WriteTimeout, DelayHD, packet_SNRM); // Отправка в порт SNRM
					ReadBuffer = GetBuffer(false, packet_SNRM);
					if (ReadBuffer.Length > 3)
					{
						CreateHT(ReadBuffer, false);
						string strVer = enCode.GetString((byte[])HT[0]).Trim('\0');
						WWErrors.ToConsole(Properties.CommonResource.logMeterVersion + strVer, this);
					}

					// Success leaves the loop with i below repeat.
					break;
				}

				// Reached when every attempt failed or the login was refused.
				if (repeat == i) throw new Exception(Properties.CommonResource.cHandshakeNikError);

				handshake = true;
			}
			catch (Exception ex)
			{
				string ErrMes = Capt + Properties.CommonResource.cConnectionError;
				throw WWErrors.CatchException(ex, true, true, ErrMes);
			}
		} /// HandShake

		/// <summary>
		/// Метод Close
		/// </summary>
		/// <remarks>
		/// Подтвержденное закрытие соединения с помощью посылки DISC.
		/// </remarks>
		public override void Close()
		{
			// Sends DISC and reads the answer only if a link is open, and ignores any failure. The
			// finally block clears both counters and handshake in every case, so the next
			// HandShake opens a new link.
			try
			{
				WWErrors.ToConsole(Properties.CommonResource.logMeterClose, this);
				if (handshake)
				{
					comPort.Write(WriteTimeout, DelayHD, AddStartStopFlag(CreateHeader(0x00, DISC)));
					GetBuffer(false, null);
					handshake = false;
				}
			}
			catch { }
			finally
			{
				nRClient = 0;
				nSClient = 0;
				handshake = false;
			}
		} /// Close

		public override DateTime GetTime()
		{
			// With OnlyCurrent set, the local clock is returned without contacting the meter.
			if (OnlyCurrent) return DateTime.Now;

			DateTime LoadTime = new DateTime(0);
			try
			{
				HandShake(Repeat);
				// Reads the clock object (class 8, attribute 2); the reply must decode to exactly
				// one value, the date-time byte string.
				byte[] data_0 = CreateQueryData(8, 2, "0.0.1.0.0.255"); //Запрос времени
				comPort.Write(WriteTimeout, DelayHD, data_0); // Отправка в порт
				byte[] ReadBuffer = GetBuffer(false, data_0); //Запись ответа в буфер
				CreateHT(ReadBuffer, false);
				if (HT.Count == 1) //Получили ответ
				{
					// Because LoadTime is DateTime(0), a 0xff date part falls back to 1; a zero
					// date part, or a stamp with nothing specified, yields MinValue and throws.
					LoadTime = BytesToDate(LoadTime, (byte[])HT[0]);
					if (LoadTime == DateTime.MinValue) throw new Exception("01.01.0001 00:00:00");
				}
				else throw new Exception();
			}
			catch (Exception ex)
			{
				throw WWErrors.CatchException(ex, true, true, Capt + Properties.CommonResource.cGetTimeError);
			}
			return LoadTime;
		} /// GetTime

		/// <summary>
		/// Writes newTime to the clock with a set request holding the 12-byte layout from
		/// DateToBytesBuf. It does not call HandShake, so the link must already be open. Reply
		/// bytes 3 to 6 must match a fixed pattern, or cMeterSyncErrorNIK is raised.
		/// </summary>
		public override void SetTime(DateTime newTime)
		{
			try
			{
				byte[] Data = new byte[12];
				DateToBytesBuf(Data, 0, newTime);
				byte[] data_0 = AddStartStopFlag(FunctionWithData(IFrameToServer(true), new byte[] {
					0xe6, 0xe6, 0x00, 0xc1, 0x01, 0x81,
					0x00, 0x08, 0x00, 0x00, 0x01, 0x00, 0x00, 0xff, 0x02, 0x00,
					0x09, 0x0c, Data[0], Data[1], Data[2], Data[3], Data[4], Data[5],
					Data[6], Data[7], Data[8], Data[9], Data[10], Data[11] }));

				comPort.Write(WriteTimeout, DelayHD, data_0);
				byte[] ReadBuffer = GetBuffer(false, data_0);
				if (ReadBuffer.Length > 6 && ReadBuffer[3] == 0xC5 && ReadBuffer[4] == 0x01 && ReadBuffer[5] == 0x81 && ReadBuffer[6] == 0x00)
				{
					return;
				}
				else throw new Exception("Error");
			}
			catch (Exception ex)
			{
				throw WWErrors.CatchException(ex, true, true, Capt + Properties.CommonResource.cMeterSyncErrorNIK);
			}
		} /// SetTime

		/// <summary>
		/// Запрос суточных архивов
		/// </summary>
		public override void LoadArchiveData()
		{
			// Billing data is read from the day after the last stored day up to today. If
			// TotalDays truncates to 0 (0.9 days, say), nothing is read.
			DateTime FinalDate = MeterDevice.GetLastDataBillingV2(idDevice, PortID);
			if ((int)(DateTime.Today.Subtract(FinalDate).TotalDays) == 0) return;
			HandShake(Repeat);
			FinalDate = FinalDate.AddDays(1);
			WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveDataFromDate.Trim() + " " + FinalDate.ToString(MainVar.cDT), this);

			List<string> logic_names = new List<string>();
			// Capture list of the billing profile (class 7, attribute 3). Each captured object
			// decodes to four values, the second being its six-byte name, hence HT[i*4+1]; the
			// list order is the column order of every profile row.
			byte[] packet_sub = CreateQueryData(7, 3, "1.0.99.2.0.255");
			comPort.Write(WriteTimeout, DelayHD, packet_sub);
			byte[] readBuff = GetBuffer(false, packet_sub);
			if (readBuff.Length != 0)
			{
				CreateHT(readBuff, false);
				if (HT.Count > 0)
					for (int i = 0; i < HT.Count / 4; i++)
						logic_names.Add(BytesToLogName((byte[])HT[i * 4 + 1]));
				else throw new Exception();
			}
			else throw new Exception();

			if (useDump) foreach (string i in logic_names) WWErrors.ToConsole(i);

			//Корректировка для тех случаев, когда  почему то не заполняется тамбица Billing Profile
			if (logic_names.Contains("1,0,15,8,0,255") && !logic_names.Contains("1,0,1,8,0,255") && !logic_names.Contains("1,0,1,8,0,0")) logic_names[logic_names.IndexOf("1,0,15,8,0,255")] = "1,0,1,8,0,255";
			// Each rule renames a 15.8.x or 16.8.x column to 1.8.x only when no 1.8.x column with
			// the same fifth number exists. Third numbers 15 and 16 would otherwise fail the
			// at-most-4 test below.
			if (logic_names.Contains("1,0,15,8,1,255") && !logic_names.Contains("1,0,1,8,1,255") && !logic_names.Contains("1,0,1,8,1,0")) logic_names[logic_names.IndexOf("1,0,15,8,1,255")] = "1,0,1,8,1,255";
			if (logic_names.Contains("1,0,15,8,2,255") && !logic_names.Contains("1,0,1,8,2,255") && !logic_names.Contains("1,0,1,8,2,0")) logic_names[logic_names.IndexOf("1,0,15,8,2,255")] = "1,0,1,8,2,255";
			if (logic_names.Contains("1,0,15,8,3,255") && !logic_names.Contains("1,0,1,8,3,255") && !logic_names.Contains("1,0,1,8,3,0")) logic_names[logic_names.IndexOf("1,0,15,8,3,255")] = "1,0,1,8,3,255";
			if (logic_names.Contains("1,0,15,8,4,255") && !logic_names.Contains("1,0,1,8,4,255") && !logic_names.Contains("1,0,1,8,4,0")) logic_names[logic_names.IndexOf("1,0,15,8,4,255")] = "1,0,1,8,4,255";

			if (logic_names.Contains("1,0,16,8,0,255") && !logic_names.Contains("1,0,1,8,0,255") && !logic_names.Contains("1,0,1,8,0,0")) logic_names[logic_names.IndexOf("1,0,16,8,0,255")] = "1,0,1,8,0,255";
			if (logic_names.Contains("1,0,16,8,1,255") && !logic_names.Contains("1,0,1,8,1,255") && !logic_names.Contains("1,0,1,8,1,0")) logic_names[logic_names.IndexOf("1,0,16,8,1,255")] = "1,0,1,8,1,255";
			if (logic_names.Contains("1,0,16,8,2,255") && !logic_names.Contains("1,0,1,8,2,255") && !logic_names.Contains("1,0,1,8,2,0")) logic_names[logic_names.IndexOf("1,0,16,8,2,255")] = "1,0,1,8,2,255";
			if (logic_names.Contains("1,0,16,8,3,255") && !logic_names.Contains("1,0,1,8,3,255") && !logic_names.Contains("1,0,1,8,3,0")) logic_names[logic_names.IndexOf("1,0,16,8,3,255")] = "1,0,1,8,3,255";
			if (logic_names.Contains("1,0,16,8,4,255") && !logic_names.Contains("1,0,1,8,4,255") && !logic_names.Contains("1,0,1,8,4,0")) logic_names[logic_names.IndexOf("1,0,16,8,4,255")] = "1,0,1,8,4,255";

			// Range request template for the billing profile; the date-time slots at offsets 39
			// and 53 are overwritten with FinalDate and today before sending.
			byte[] data_0 = new byte[] {
				   0xE6, 0xE6, 0x00, 0xC0, 0x01, 0xC1, 0x00, 0x07,
				   0x01, 0x00, 0x63, 0x02, 0x00, 0xFF, 0x02, 0x01,
				   0x01, 0x02, 0x04, 0x02, 0x04, 0x12, 0x00, 0x08,
				   0x09, 0x06, 0x00, 0x00, 0x01, 0x00, 0x00, 0xFF,
				   0x0F, 0x02, 0x12, 0x00, 0x00, 0x09, 0x0C, 0x07,
				   0xE7, 0x0C, 0x01, 0x05, 0x00, 0x00, 0x00, 0x00,
				   0xFF, 0x88, 0x00, 0x09, 0x0C, 0x07, 0xE7, 0x0C,
				   0x02, 0x06, 0x00, 0x00, 0x00, 0x00, 0xFF, 0x88,
				   0x00, 0x01, 0x00 };

			DateToBytesBuf(data_0, 39, FinalDate);
			DateToBytesBuf(data_0, 53, DateTime.Today);

			data_0 = AddStartStopFlag(FunctionWithData(IFrameToServer(true), data_0));
			comPort.Write(WriteTimeout, DelayHD, data_0);
			readBuff = GetBuffer(false, data_0);
			// A reply of at most one byte ends the read without error, and an empty HT means there
			// are no rows.
			if (readBuff.Length <= 1) return;
			CreateHT(readBuff, false);
			if (HT.Count == 0) return;
			List<string> queryAdd = new List<string>();
			// Column holding each row's time stamp, found by its name in the capture list.
			int indInTMCL = logic_names.IndexOf("0,0,1,0,0,255");
			// Обработка записей в Хэш-таблице
			for (int i = 0; i < HT.Count / logic_names.Count; i++)
			{
				// Rows are fixed width: with n capture columns, row i occupies HT[i*n] to
				// HT[i*n+n-1], and integer division drops a trailing partial row. ToLocalTime
				// treats a stamp of unspecified kind as UTC.
				DateTime dateStamp = BytesToDate(DateTime.Today, (byte[])HT[i * logic_names.Count + indInTMCL]);
				dateStamp = dateStamp.ToLocalTime();
				for (int j = 0; j < logic_names.Count; j++)
				{
					string[] Snumbers = logic_names[j].Split(',');
					// Stores columns whose third number is at most 4, fourth is 8 and fifth at
					// most 4; the third number is passed as the tariff, and the fifth follows the
					// 8.
					if (int.Parse(Snumbers[2]) <= 4 && int.Parse(Snumbers[3]) == 8 && int.Parse(Snumbers[4]) <= 4)
					{
						int tariff = int.Parse(Snumbers[2]);
						// The column must hold a uInt32 or the cast throws; 123456 becomes
						// 123.456, written as "123.45600".
						double data = (UInt32)HT[i * logic_names.Count + j] / 1000.0;
						queryAdd.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dateStamp.ToString(MainVar.cDTime) + "', " + data.ToString("F5") + ", 1,1," + tariff.ToString() + ",8," + Snumbers[4] + ",255,0,0"));
					}
				}
			}
			// GetAuOK is set only when at least one row produced a statement.
			if (queryAdd.Count > 0)
			{
				queryResult = queryAdd.ToArray();
				ExecSqls();
				GetAuOK = true;
			}
		}

		/// <summary>
		/// Запрос только набора накопленных показаний
		/// </summary>
		public override void LoadCurrent()
		{
			try
			{
				DateTime now = DateTime.Now;
				HandShake(Repeat);
				bool GrPokOnly = false; // Новый спецификатор типа запроса (запрос только групп.показаний)

				List<string> queryAdd = new List<string>();

				WWErrors.ToConsole(Properties.CommonResource.logLoadCurrent, this);

				// EDE1000 reads register groups 1 and 2, other models groups 1 to 8. Groups 1-4
				// are read for tariffs 0 to 4 and groups 5-8 only for tariff 0, so eight groups
				// make 4*5 + 4 = 24 requests.
				int limit = meterType == MeterType.EDE1000 ? 2 : 8;
				// Slots for unread or empty answers stay null and are skipped when writing.
				double?[,] all_data = new double?[limit, 5];

				for (int phase = 1; phase <= limit; phase++)
				{
					for (int tariff = 0; tariff <= (phase <= 4 ? 4 : 0); tariff++)
					{
						// Requests attribute 2 of register 1.0.{group}.8.{tariff}.255, so group 2,
						// tariff 3 gives "1.0.2.8.3.255".
						byte[] packet = CreateQueryData(3, 2, "1.0." + phase.ToString() + ".8." + tariff.ToString() + ".255");
						comPort.Write(WriteTimeout, DelayHD, packet);
						byte[] responseBuffer = GetBuffer(false, packet);
						if (responseBuffer.Length == 0) continue;
						CreateHT(responseBuffer, false);
						if (HT.Count == 0) continue;
						double data = 0.0;

						// The decoded type chooses the conversion; any other type leaves 0.0,
						// which is still stored.
						if (HT[0] is string)
							data = double.Parse(((string)HT[0]).Replace(",", "."));

						if (HT[0] is byte[])
						{
							var tmp = (byte[])HT[0];
							// Six big-endian bytes form the mantissa and byte 6 is a signed power
							// of ten: {0,0,0,0,0x30,0x39,0xFD} gives 12345 * 10^-3 = 12.345.
							data = BitConverter.ToUInt64(new byte[] { tmp[5], tmp[4], tmp[3], tmp[2], tmp[1], tmp[0], 0x00, 0x00 }, 0) * Math.Pow(10, (sbyte)tmp[6]);
						}

						if (HT[0] is UInt32)
						{
							var tmp = (UInt32)HT[0];
							// uInt32 values count thousandths: 123456 gives 123.456.
							data = tmp / 1000.0;
						}

						all_data[phase - 1, tariff] = data;
					}
				}

				for (int phase = 1; phase <= limit; phase++)
				{
					// A group without a tariff-0 value is skipped along with all its tariffs.
					if (all_data[phase - 1, 0] == null) continue;
					// Groups 1-4 keep their number; groups 5-8 are written as 4 - group, that is
					// -1 to -4.
					int phComm = phase <= 4 ? phase : 4 - phase;
					for (int tariff = 0; tariff <= 4; tariff++)
					{
						if (all_data[phase - 1, tariff] == null) continue;
						queryAdd.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + now.ToString(MainVar.cDTime) + "', " + ((double)all_data[phase - 1, tariff]).ToString("F5") + ", 1, 1, " + phComm.ToString() + ", 8, " + tariff.ToString() + ", 255, 100, 0"));
					}
				}
				if (queryAdd.Count > 0)
				{
					queryResult = queryAdd.ToArray();
					ExecSqls();
					GetAuOK = true;
					// GrPokOnly stays false here, so a successful current read clears GetGrPOK.
					GetGrPOK = GrPokOnly;
				}
			}
			catch (Exception ex)
			{
				string ErrMes = Capt + Properties.CommonResource.cReadError2;
				throw WWErrors.CatchException(ex, true, true, ErrMes);
			}
		}

		/// <summary>
		/// Загрузка массива 30-ти минутных профилей
		/// </summary>
		/// <remarks>
		/// В зависимости от установок в соответствующем ини-файле или от настроек BIOS счетчика, возможно, что после очистки профиля на счетчике в нем будут
		/// записаны нулевые наборы ("0;0;0;0;...") с таким же периодом, как и то время, когда велась запись профиля.
		/// 
		/// Так же, в этом случае значение времени может быть записано с ошибкой. Встречались случаи, когда после 30-ти нулевых записей время начинало писаться:
		/// 01.01.2010 09:00; 01.01.2010 09:30;...; 01.01.2010 23:30; 02.01.2010 00:30; 02.01.2010 01:00;...; 02.01.2010 10:00
		/// 
		/// Это нормально и устранить данный недостаток - в человека связанные с эксплуатацией и наладкой для выяснения и устранения причин.
		/// </remarks>
		public override void LoadProfileData()
		{
			// Starts from the last stored profile point, or from the last group-reading date when
			// readGrP is set and readGr is not. Nothing is read if fewer than meterInterval
			// minutes have passed since then.
			DateTime date_end = MeterDevice.GetLastPointProfilV2(IdDevice, PortID);
			if (readGrP && !readGr) date_end = MeterDevice.GetLastDataGrPokazV2(IdDevice, PortID);
			if (DateTime.Now.Subtract(date_end).TotalMinutes < meterInterval) return;
			HandShake(Repeat);
			WWErrors.ToConsole(Properties.CommonResource.logLoadProfileDataFromDate + date_end.ToString(), this);
			byte[] data_0;
			byte[] readBuff;
			{ // Проверка соответствия характеристик массива характеристикам настроек ARM
				// The capture period (attribute 4) in seconds must equal meterInterval minutes, so
				// 1800 s passes for 30. On a mismatch the profile is not read and stepNum stays 0;
				// an empty answer skips the check.
				data_0 = CreateQueryData(7, 4, "1.0.99.1.0.255");
				comPort.Write(WriteTimeout, DelayHD, data_0);
				readBuff = GetBuffer(false, data_0);
				if (readBuff.Length != 0)
				{
					CreateHT(readBuff, false);
					if (HT.Count > 0)
					{
						uint temp = (UInt32)HT[0] / 60;
						if (temp != meterInterval)
						{
							WWErrors.ToConsole(string.Format(Properties.CommonResource.cWrongInterval2, temp, meterInterval), this);
							return;
						}
					}
				}
			}
			List<string> logic_names = new List<string>();
			{ // Запрос списка захватываемых объектов профиля
				data_0 = CreateQueryData(7, 3, "1.0.99.1.0.255");
				comPort.Write(WriteTimeout, DelayHD, data_0);
				readBuff = GetBuffer(false, data_0);
				if (readBuff.Length != 0)
				{
					CreateHT(readBuff, false);
					if (HT.Count > 0)
						for (int i = 0; i < HT.Count / 4; i++) logic_names.Add(BytesToLogName((byte[])HT[i * 4 + 1]));
					else throw new Exception();
				}
				else throw new Exception();

				//Проводим необходимые корректировки по поводу POWEREA TCP960 и некоторых других несоотв с nRule
				if (useDump) foreach (string i in logic_names) WWErrors.ToConsole(i);
				// Same renaming rule as for billing data, here for 15.4 and 16.4 columns, so they
				// pass the third-number test below.
				if (logic_names.Contains("1,0,15,4,0,0") && !logic_names.Contains("1,0,1,4,0,255") && !logic_names.Contains("1,0,1,4,0,0")) logic_names[logic_names.IndexOf("1,0,15,4,0,0")] = "1,0,1,4,0,255";
				if (logic_names.Contains("1,0,16,4,0,0") && !logic_names.Contains("1,0,1,4,0,255") && !logic_names.Contains("1,0,1,4,0,0")) logic_names[logic_names.IndexOf("1,0,16,4,0,0")] = "1,0,1,4,0,255";
				//Корректировка для тех случаев, когда  почему то не заполняется тамбица Profile
				if (logic_names.Contains("1,0,15,8,0,255") && !logic_names.Contains("1,0,1,8,0,255") && !logic_names.Contains("1,0,1,8,0,0")) logic_names[logic_names.IndexOf("1,0,15,8,0,255")] = "1,0,1,8,0,255";
				if (logic_names.Contains("1,0,16,8,0,255") && !logic_names.Contains("1,0,1,8,0,255") && !logic_names.Contains("1,0,1,8,0,0")) logic_names[logic_names.IndexOf("1,0,16,8,0,255")] = "1,0,1,8,0,255";
			}
			// Tell whether any column has fourth number 4 or 8; each kind is stored when its own
			// flag (readGr, readGrP) is on, or when the other kind is absent.
			bool params4 = logic_names.Count(o => o.Split(',')[3] == "4") > 0;
			bool params8 = logic_names.Count(o => o.Split(',')[3] == "8") > 0;
			bool GrMinOK = false;
			bool GrPokOK = false;
			// Запрос записей, формируем запросы и записываем их в массив запросов
			byte[] requestTemplate = new byte[] {
				0xE6, 0xE6, 0x00, 0xC0, 0x01, 0xC1, 0x00, 0x07,
				0x01, 0x00, 0x63, 0x01, 0x00, 0xFF, 0x02, 0x01,
				0x01, 0x02, 0x04, 0x02, 0x04, 0x12, 0x00, 0x08,
				0x09, 0x06, 0x00, 0x00, 0x01, 0x00, 0x00, 0xFF,
				0x0F, 0x02, 0x12, 0x00, 0x00, 0x09, 0x0C, 0x07,
				0xE7, 0x0C, 0x01, 0x05, 0x00, 0x00, 0x00, 0x00,
				0xFF, 0x88, 0x00, 0x09, 0x0C, 0x07, 0xE7, 0x0C,
				0x02, 0x06, 0x00, 0x00, 0x00, 0x00, 0xFF, 0x88,
				0x00, 0x01, 0x00 };

			// Reads in 6-hour windows from date_end until it passes now. An empty window just
			// moves on, but a reply of at most one byte ends the whole read.
			int deltaTime = 6;
			while (date_end <= DateTime.Now)
			{
				// Both range slots are rewritten for every window in the same template array.
				DateToBytesBuf(requestTemplate, 39, date_end);
				DateToBytesBuf(requestTemplate, 53, date_end.AddHours(deltaTime));

				data_0 = AddStartStopFlag(FunctionWithData(IFrameToServer(true), requestTemplate));
				comPort.Write(WriteTimeout, DelayHD, data_0);
				readBuff = GetBuffer(false, data_0);
				if (readBuff.Length <= 1) return;
				CreateHT(readBuff, false);
				if (HT.Count == 0)
				{
					date_end = date_end.AddHours(deltaTime);
					continue;
				}
				List<string> queryAdd = new List<string>();
				List<string> queryQUC = new List<string>();
				byte daylight = 0;
				int indInTMCL = logic_names.IndexOf("0,0,1,0,0,255");
				// Обработка записей в Хэш-таблице
				for (int i = 0; i < HT.Count / logic_names.Count; i++)
				{
					DateTime dateStamp = BytesToDate(DateTime.Today, (byte[])HT[i * logic_names.Count + indInTMCL]);
					// Rows with an unusable stamp are skipped.
					if (dateStamp == DateTime.MinValue) continue;
					dateStamp = dateStamp.ToLocalTime();

					// The row stamp is taken as the end of the interval and lastDateStamp as its
					// start, so 10:30 with 30 minutes gives 10:00.
					DateTime lastDateStamp = dateStamp.AddMinutes(-meterInterval);


					int AbsentInterval = 0;
					int half_max = 0;
					// When MainVar.SummerToWinter holds for a non-summer-time stamp in hour 3,
					// daylight becomes 1. It is not reset per row, so later rows of the same
					// window keep it.
					if (MainVar.SummerToWinter(dateStamp) && !dateStamp.IsDaylightSavingTime() && dateStamp.Hour == 3) daylight = 1; //Полезно для получасовки
					// At exactly 3:00 in that case the start moves an hour later: 4:00 minus the
					// interval, which is 3:30 for 30 minutes.
					if (MainVar.SummerToWinter(dateStamp) && !dateStamp.IsDaylightSavingTime() && dateStamp.Hour == 3 && dateStamp.Minute == 0) lastDateStamp = dateStamp.AddHours(1).AddMinutes(-meterInterval);

					// корректировка на переход со зимнего на летнее
					if (MainVar.SummerToWinter(dateStamp) && !dateStamp.IsDaylightSavingTime())
					{ // если Sum то ищем отсчет времени между 3:01 и 3:59
						// half_max becomes 1 for stamps after 3:00 whose interval starts before
						// 4:00, and it is written with the type 29 records.
						if (dateStamp > dateStamp.Date.AddHours(3) && lastDateStamp.Hour < 4) half_max = 1; //Полезен для минутки и получасовки
					}

					// Interval numbers within the day are 1-based: with 30 minutes, a 10:00 start
					// gives 600/30 + 1 = 21 and the 10:30 stamp gives 22.
					int interval = (lastDateStamp.Hour * 60 + lastDateStamp.Minute) / meterInterval + 1;  //номер получасовки (часовки) в сутках
					int interval30 = (dateStamp.Hour * 60 + dateStamp.Minute) / meterInterval + 1;  //номер получасовки (часовки) в сутках

					//group
					for (int j = 0; j < logic_names.Count; j++)
					{
						string[] Snumbers = logic_names[j].Split(',');
						// Only columns with third number at most 4, fourth 8 or 4 and fifth 0 are
						// stored.
						if (int.Parse(Snumbers[2]) <= 4 && (int.Parse(Snumbers[3]) == 8 || int.Parse(Snumbers[3]) == 4) && int.Parse(Snumbers[4]) == 0)
						{
							int tariff = int.Parse(Snumbers[2]);
							double data = 0;

							// uInt32 and Int32 values count thousandths; any other type leaves 0.
							if (HT[(i * logic_names.Count) + j] is uint)
							{
								UInt32 tmp = (UInt32)HT[(i * logic_names.Count) + j];
								data = tmp / 1000.0;
							}

							if (HT[(i * logic_names.Count) + j] is int)
							{
								int tmp = (int)HT[(i * logic_names.Count) + j];
								data = tmp / 1000.0;
							}

							if (int.Parse(Snumbers[3]) == 8)
							{ // Получасовка для профиля
								// Fourth number 8 is written at the stamp as type 30 with daylight
								// and interval30, when readGrP is set or no fourth-number-4 column
								// exists.
								if (readGrP || !params4)
								{
									queryAdd.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dateStamp.ToString(MainVar.cDTime) + "', " + data.ToString() + ", 1, 1, " + tariff.ToString() + ", 30, " + daylight.ToString() + ", 255, 100, " + interval30.ToString()));
									GrPokOK = true;
								}
							}
							// Fourth number 4 is written at the interval start, and only when that
							// start is not before the window start.
							if (int.Parse(Snumbers[3]) == 4 && lastDateStamp >= date_end)
							{ // Минутки для журнала
								if (readGr || !params8)
								{
									// The value is divided by 60 / meterInterval (by 2 for 30
									// minutes) and written as type 29 with half_max and interval.
									data /= (60.0 / meterInterval);
									queryAdd.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + lastDateStamp.ToString(MainVar.cDTime) + "', " + data.ToString("F5") + ", 1, 1, " + tariff.ToString() + ", 29, " + half_max.ToString() + ", 255, 100, " + interval.ToString()));
									GrMinOK = true;
								}
							}
						}
					}
				}
				if (queryAdd.Count > 0)
				{
					queryResult = queryAdd.ToArray();
					ExecSqls();
					// Each window that produced statements overwrites both flags with what that
					// window stored.
					GetGrPOK = GrPokOK;
					GetGrOK = GrMinOK;
				}

				if (readQualityParams && queryQUC.Count > 0)
				{
					queryResult = queryQUC.ToArray();
					ExecSqls();
					ReadQualityParamsOK = true;
				}

				date_end = date_end.AddHours(deltaTime);
			}
			// Reached only after all windows were read; the early returns leave stepNum at 0.
			stepNum = 1;
		} /// LoadProfileData

		public override void LoadAutoreadProfile()
		{
			WWErrors.ToConsole(Properties.CommonResource.logLoadAutoreadProfile, this);
			// The profile is read here only if no LoadProfileData run has completed on this
			// instance.
			if (stepNum == 0) LoadProfileData();
		} /// LoadAutoreadProfile

		public override void LoadEnergyParam()
		{
			WWErrors.ToConsole(Properties.CommonResource.logLoadEnergyParam2, this);

			// Position in the list fixes the result: entry i is written as quality parameter i+1,
			// and an empty string keeps a position without a request. Entries after index 24 are
			// read only to be combined into earlier ones below.
			List<string> ObisList = new List<string> {
				"1.0.36.7.0.255","1.0.56.7.0.255","1.0.76.7.0.255" , "1.0.29.7.0.255","1.0.49.7.0.255","1.0.69.7.0.255", "1.0.34.7.0.255" ,
				"1.0.31.7.0.255","1.0.51.7.0.255","1.0.71.7.0.255", "1.0.32.7.0.255","1.0.52.7.0.255","1.0.72.7.0.255", "1.0.33.7.0.255","1.0.53.7.0.255","1.0.73.7.0.255",
				"","", "1.0.23.7.0.255","1.0.43.7.0.255","1.0.63.7.0.255",
				"1.0.16.7.0.255",
				"1.0.3.7.0.255","1.0.9.7.0.255","1.0.13.7.0.255","1.0.4.7.0.255","1.0.10.7.0.255","1.0.30.7.0.255","1.0.50.7.0.255","1.0.70.7.0.255","1.0.24.7.0.255","1.0.44.7.0.255","1.0.64.7.0.255",
				"1.0.54.7.0.255","1.0.74.7.0.255" };

			// EDE1000 uses its own 27-entry list, with most positions empty.
			if (meterType == MeterType.EDE1000)
				ObisList = new List<string> {
					"1.0.16.7.0.255","","","","","", "1.0.14.7.0.255" ,
					"1.0.11.7.0.255","","","1.0.12.7.0.255","","","1.0.13.7.0.255","", "", "", "",
					"", "", "",
					"1.0.16.7.0.255",
					"", "", "1.0.13.7.0.255","", ""
					};
			double?[] values = new double?[ObisList.Count];
			// Positions whose values are divided by 1000 after scaling.
			List<int> kwt = new List<int> { 0, 1, 2, 3, 4, 5, 18, 19, 20, 21, 22, 23, 25, 26, 27, 28, 29, 30, 31, 32 };

			for (int i = 0; i < ObisList.Count; i++)
			{
				if (ObisList[i] == "") continue;
				// If attribute 3 returns nothing, the scaler stays 0 and the raw value is used as
				// is.
				int scaler = 0;
				byte[] PackToMeterValueDec = CreateQueryData(3, 3, ObisList[i]);
				comPort.Write(WriteTimeout, DelayHD, PackToMeterValueDec);
				byte[] ReadBufferDec = GetBuffer(false, PackToMeterValueDec);//Запись ответа в буфер

				if (ReadBufferDec.Length > 1)
				{
					CreateHT(ReadBufferDec, false);
					// The first value of attribute 3 is the signed power of ten, decoded from tag
					// 0x0f as an sbyte.
					if (HT.Count > 0) scaler = (sbyte)HT[0];
				}

				PackToMeterValueDec = CreateQueryData(3, 2, ObisList[i]);
				comPort.Write(WriteTimeout, DelayHD, PackToMeterValueDec);
				ReadBufferDec = GetBuffer(false, PackToMeterValueDec); //Запись ответа в буфер
				if (ReadBufferDec.Length > 1)
				{
					CreateHT(ReadBufferDec, false);
					if (HT.Count > 0)
					{
						if (HT[0] is uint)
						{
							uint temp = (uint)HT[0];
							// Raw 2305 with scaler -1 gives 230.5.
							values[i] = temp * Math.Pow(10, scaler);
						}
						else if (HT[0] is int)
						{
							int temp = (int)HT[0];
							values[i] = temp * Math.Pow(10, scaler);
						}
					}
				}

				// Nullable division keeps a missing value null.
				if (kwt.Contains(i)) values[i] = values[i] / 1000.0;
			}

			//общая мощность фаз А, В, С и общая мощность для Р и К.
			if (meterType == MeterType.EDE1000) values[21] = values[0];
			// Position 24 takes the raw value at 13 before positions 13 to 15 become angles in
			// degrees via Acos: 0.5 becomes 60 and 1 becomes 0.
			values[24] = values[13];
			if (ObisList[13] != "" && values[13] != null) values[13] = Math.Acos((double)values[13]) * 180.0 / Math.PI;
			if (ObisList[14] != "" && values[14] != null) values[14] = Math.Acos((double)values[14]) * 180.0 / Math.PI;
			if (ObisList[15] != "" && values[15] != null) values[15] = Math.Acos((double)values[15]) * 180.0 / Math.PI;

			DateTime time_ = DateTime.Now;
			List<string> queryQUC = new List<string>();

			//заполняем массив для записи в базу

			for (int i = 1; i < 26; i++)
			{
				// Only positions 0 to 24 are written, as parameter numbers 1 to 25; null or NaN
				// values are skipped.
				if (values[i - 1] == null || double.IsNaN((double)values[i - 1])) continue;

				//преобразоване реактивной в рассчетную
				if (ObisList[i - 1] == "1.0.3.7.0.255" && values[ObisList.IndexOf("1.0.4.7.0.255")] != null && !double.IsNaN((double)values[ObisList.IndexOf("1.0.4.7.0.255")]))
					values[i - 1] = values[i - 1] - values[ObisList.IndexOf("1.0.4.7.0.255")];

				// Like the test above, each test adjusts one position by a companion value that
				// was read: the 23, 43 and 63 entries subtract 24, 44 and 64, later tests add 10,
				// 30, 50 and 70, and 54 and 74 are added onto 34. A missing companion leaves the
				// value unchanged.
				if (ObisList[i - 1] == "1.0.23.7.0.255" && values[ObisList.IndexOf("1.0.24.7.0.255")] != null && !double.IsNaN((double)values[ObisList.IndexOf("1.0.24.7.0.255")]))
					values[i - 1] = values[i - 1] - values[ObisList.IndexOf("1.0.24.7.0.255")];

				if (ObisList[i - 1] == "1.0.43.7.0.255" && values[ObisList.IndexOf("1.0.44.7.0.255")] != null && !double.IsNaN((double)values[ObisList.IndexOf("1.0.44.7.0.255")]))
					values[i - 1] = values[i - 1] - values[ObisList.IndexOf("1.0.44.7.0.255")];

				if (ObisList[i - 1] == "1.0.63.7.0.255" && values[ObisList.IndexOf("1.0.64.7.0.255")] != null && !double.IsNaN((double)values[ObisList.IndexOf("1.0.64.7.0.255")]))
					values[i - 1] = values[i - 1] - values[ObisList.IndexOf("1.0.64.7.0.255")];


				if (ObisList[i - 1] == "1.0.9.7.0.255" && values[ObisList.IndexOf("1.0.10.7.0.255")] != null && !double.IsNaN((double)values[ObisList.IndexOf("1.0.10.7.0.255")]))
					values[i - 1] = values[i - 1] + values[ObisList.IndexOf("1.0.10.7.0.255")];


				if (ObisList[i - 1] == "1.0.29.7.0.255" && values[ObisList.IndexOf("1.0.30.7.0.255")] != null && !double.IsNaN((double)values[ObisList.IndexOf("1.0.30.7.0.255")]))
					values[i - 1] = values[i - 1] + values[ObisList.IndexOf("1.0.30.7.0.255")];

				if (ObisList[i - 1] == "1.0.49.7.0.255" && values[ObisList.IndexOf("1.0.50.7.0.255")] != null && !double.IsNaN((double)values[ObisList.IndexOf("1.0.50.7.0.255")]))
					values[i - 1] = values[i - 1] + values[ObisList.IndexOf("1.0.50.7.0.255")];

				if (ObisList[i - 1] == "1.0.69.7.0.255" && values[ObisList.IndexOf("1.0.70.7.0.255")] != null && !double.IsNaN((double)values[ObisList.IndexOf("1.0.70.7.0.255")]))
					values[i - 1] = values[i - 1] + values[ObisList.IndexOf("1.0.70.7.0.255")];


				if (ObisList[i - 1] == "1.0.34.7.0.255" && values[ObisList.IndexOf("1.0.54.7.0.255")] != null && !double.IsNaN((double)values[ObisList.IndexOf("1.0.54.7.0.255")]))
					values[i - 1] = values[i - 1] + values[ObisList.IndexOf("1.0.54.7.0.255")];

				if (ObisList[i - 1] == "1.0.34.7.0.255" && values[ObisList.IndexOf("1.0.74.7.0.255")] != null && !double.IsNaN((double)values[ObisList.IndexOf("1.0.74.7.0.255")]))
					values[i - 1] = values[i - 1] + values[ObisList.IndexOf("1.0.74.7.0.255")];


				// The parameter number is the 1-based position, and the value is written with five
				// decimals.
				queryQUC.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + time_.ToString(MainVar.cDTime) + "'," + i.ToString() + "," + ((double)values[i - 1]).ToString("F5")));

			}

			if (queryQUC.Count > 0)
			{
				queryResult = queryQUC.ToArray();
				ExecSqls();
			}
		}

		/// <summary>
		/// Чтение журналов
		/// Должны вызываться в пределах сеанса связи, НО не ранее ЧАСОВКИ
		/// </summary>
		public override void LoadLogEventData()
		{
			WWErrors.ToConsole(Properties.CommonResource.logLoadLogEventData, this);
			// Events are read from the last stored journal date up to now, for each of the five
			// event profiles; prihvatName[k] names the capture column that holds the event code in
			// profile prihvat[k].
			DateTime date_end = MeterDevice.GetLastDataJurnal(IdDevice, PortID);
			string[] prihvat = new string[] { "0.0.99.98.0.255", "0.0.99.98.1.255", "0.0.99.98.2.255", "0.0.99.98.4.255", "0.0.99.98.5.255" };
			string[] prihvatName = new string[] { "0,0,96,11,0,255", "0,0,96,11,1,255", "0,0,96,11,2,255", "0,0,96,11,4,255", "0,0,96,11,5,255" };

			for (int PRecNumber = 0; PRecNumber < prihvat.Length; PRecNumber++)
			{
				string prihvatLine = prihvat[PRecNumber];
				string prihvatNameLine = prihvatName[PRecNumber];
				byte[] data_0;
				byte[] readBuff;
				if (useDump) WWErrors.ToConsole("Read journal " + prihvatLine + " (" + prihvatNameLine + ")");

				List<string> logic_names = new List<string>();

				data_0 = CreateQueryData(7, 3, prihvatLine);
				comPort.Write(WriteTimeout, DelayHD, data_0);
				readBuff = GetBuffer(false, data_0);
				// A profile without a capture list is skipped and the next one is tried.
				if (readBuff.Length == 0) continue;
				CreateHT(readBuff, false);
				if (HT.Count == 0) continue;
				for (int i = 0; i < HT.Count / 4; i++)
					logic_names.Add(BytesToLogName((byte[])HT[i * 4 + 1]));

				if (useDump) foreach (string i in logic_names) WWErrors.ToConsole(i);

				string[] pr = prihvatLine.Split(new char[] { '.' });
				// Same range request layout as the other profiles, with the fourth and fifth
				// numbers of the profile name written into the name bytes at offsets 11 and 12.
				data_0 = new byte[] {
					0xE6, 0xE6, 0x00, 0xC0, 0x01, 0xc1, 0x00, 0x07,
					0x00, 0x00, 0x63, byte.Parse(pr[3]), byte.Parse(pr[4]), 0xFF, 0x02, 0x01,
					0x01, 0x02, 0x04, 0x02, 0x04, 0x12, 0x00, 0x08,
					0x09, 0x06, 0x00, 0x00, 0x01, 0x00, 0x00, 0xFF,
					0x0F, 0x02, 0x12, 0x00, 0x00, 0x09, 0x0C, 0x07,
					0xE7, 0x0C, 0x01, 0x05, 0x00, 0x00, 0x00, 0x00,
					0xFF, 0x88, 0x00, 0x09, 0x0C, 0x07, 0xE7, 0x0C,
					0x02, 0x06, 0x00, 0x00, 0x00, 0x00, 0xFF, 0x88,
					0x00, 0x01, 0x00 };

				DateToBytesBuf(data_0, 39, date_end);
				DateToBytesBuf(data_0, 53, DateTime.Now);
				data_0 = AddStartStopFlag(FunctionWithData(IFrameToServer(true), data_0));
				comPort.Write(WriteTimeout, DelayHD, data_0);
				readBuff = GetBuffer(false, data_0);
				if (readBuff.Length > 1)
				{
					CreateHT(readBuff, false);
					if (HT.Count != 0)
					{
						List<string> queryAdd = new List<string>();
						int indInTMCL = logic_names.IndexOf("0,0,1,0,0,255");
						// Nothing is stored unless the capture list contains the event code
						// column.
						if (logic_names.Contains(prihvatNameLine))
						{
							int indInPHone = logic_names.IndexOf(prihvatNameLine);
							for (int i = 0; i < HT.Count / logic_names.Count; i++)
							{
								// These stamps are not passed through ToLocalTime, and they are
								// written with milliseconds.
								DateTime dateStamp = BytesToDate(DateTime.Today, (byte[])HT[i * logic_names.Count + indInTMCL]);
								// The event code column must decode as a uInt16, or the cast
								// throws.
								int evetnCodeNumber = (UInt16)HT[i * logic_names.Count + indInPHone];
								queryAdd.Add(MainVar.MakeExecSQL("AddToLog", idFider + ", '" + dateStamp.ToString(MainVar.cDTimeMiSec) + "'," + evetnCodeNumber.ToString()));
							}
							if (queryAdd.Count > 0)
							{
								queryResult = queryAdd.ToArray();
								ExecSqls();
							}
						}
					}
				}
			}
		} /// LoadLogEventData

		/// <summary>
		/// Maps a comma-form capture name to a quality parameter number, with 0 meaning the column
		/// is not stored. Several names share a number: "1,0,12,4,0,255" and "1,0,32,4,0,255" both
		/// give 101.
		/// </summary>
		public static int ObisToQCode(string lname)
		{
			switch (lname)
			{
				case "1,0,12,4,0,255":
					return 101;
				case "1,0,32,4,0,255":
					return 101;
				case "1,0,52,4,0,255":
					return 102;
				case "1,0,72,4,0,255":
					return 103;
				case "1,0,11,4,0,255":
					return 110;
				case "1,0,31,4,0,255":
					return 110;
				case "1,0,51,4,0,255":
					return 111;
				case "1,0,71,4,0,255":
					return 112;
				case "1,0,14,4,0,255":
					return 125;
				case "1,0,11,7,0,255":
					return 8;
				case "1,0,12,7,0,255":
					return 11;
				case "1,0,13,7,0,255":
					return 14;
				case "1,0,14,7,0,255":
					return 7; default: return 0;
			}
		} /// ObisToQCode

		/// <summary>
		/// Запрос нормированніх показань контроля показателей качества электроэнергии
		/// (энергонезалежная память лічильника)
		/// </summary>
		public override void LoadQualityParams()
		{
			WWErrors.ToConsole(Properties.CommonResource.logLoadQualityParams, this);
			DateTime date_begin = MeterDevice.GetLastDataQualityParam(IdDevice, PortID, 2);
			HandShake(Repeat);
			byte[] data_0;
			byte[] readBuff;
			List<string> logic_names = new List<string>();

			// Capture list of the quality profile, flattened four values per column as in the
			// other profile reads; an empty list throws.
			data_0 = CreateQueryData(7, 3, "1.0.99.14.0.255");
			comPort.Write(WriteTimeout, DelayHD, data_0);
			readBuff = GetBuffer(false, data_0);
			if (readBuff.Length > 1)
			{
				CreateHT(readBuff, false);
				if (HT.Count > 0)
					for (int i = 0; i < HT.Count / 4; i++)
						logic_names.Add(BytesToLogName((byte[])HT[i * 4 + 1]));
				else throw new Exception();
			}
			else throw new Exception();

			if (useDump) foreach (string i in logic_names) WWErrors.ToConsole(i);

			byte[] packet_EDE = new byte[] {    0xE6, 0xE6, 0x00, 0xC0, 0x01, 0xC1, 0x00, 0x07,
												0x01, 0x00, 0x63, 0x0E, 0x00, 0xFF, 0x02, 0x01,
												0x01, 0x02, 0x04, 0x02, 0x04, 0x12, 0x00, 0x08,
												0x09, 0x06, 0x00, 0x00, 0x01, 0x00, 0x00, 0xFF,
												0x0F, 0x02, 0x12, 0x00, 0x00, 0x09, 0x0C, 0x07,
												0xE7, 0x0C, 0x01, 0x05, 0x00, 0x00, 0x00, 0x00,
												0xFF, 0x88, 0x00, 0x09, 0x0C, 0x07, 0xE7, 0x0C,
												0x02, 0x06, 0x00, 0x00, 0x00, 0x00, 0xFF, 0x88,
												0x00, 0x01, 0x00 };

			while (date_begin <= DateTime.Now)
			{
				DateToBytesBuf(packet_EDE, 39, date_begin);
				// The range runs to the next midnight, so the first day may be partial and later
				// days start at 00:00.
				DateToBytesBuf(packet_EDE, 53, date_begin.Date.AddDays(1));
				data_0 = AddStartStopFlag(FunctionWithData(IFrameToServer(true), packet_EDE));
				comPort.Write(WriteTimeout, DelayHD, data_0);
				readBuff = GetBuffer(false, data_0);
				// A reply of at most one byte ends the read, while an empty HT only moves on to
				// the next day.
				if (readBuff.Length <= 1) return;
				CreateHT(readBuff, false);
				if (HT.Count == 0) date_begin = date_begin.Date.AddDays(1);
				else
				{
					List<string> records = new List<string>();

					int indInTMCL = logic_names.IndexOf("0,0,1,0,0,255");
					// Обработка записей в Хэш-таблице
					for (int i = 0; i < HT.Count / logic_names.Count; i++)
					{
						DateTime dateStamp = BytesToDate(DateTime.Today, (byte[])HT[i * logic_names.Count + indInTMCL]);
						dateStamp = dateStamp.ToLocalTime();

						for (int j = 0; j < logic_names.Count; j++)
						{
							// Only columns known to ObisToQCode are stored, each read as uInt32
							// thousandths.
							int param = ObisToQCode(logic_names[j]);

							if (param > 0)
							{
								double value = (UInt32)HT[i * logic_names.Count + j] / 1000.0;
								records.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dateStamp.ToString(MainVar.cDTime) + "'," + param.ToString() + "," + value.ToString()));
							}
						}
					}
					if (records.Count > 0)
					{
						queryResult = records.ToArray();
						ExecSqls();
					}
					date_begin = date_begin.Date.AddDays(1);
				}
			}
		} /// LoadQualityParams

		public override int GetRelayState()
		{
			try
			{
				// Reads attribute 2 of the class 70 object without calling HandShake, so a link
				// must already be open. Exactly one decoded value is expected, a boolean returned
				// as 1 or 0.
				byte[] data_0 = CreateQueryData(70, 2, "0.0.96.3.10.255");
				comPort.Write(WriteTimeout, DelayHD, data_0);
				byte[] ReadBuffer = GetBuffer(false, data_0);
				CreateHT(ReadBuffer, false);
				if (HT.Count == 1) return (bool)HT[0] != false ? 1 : 0;
				throw new Exception();
			}
			catch (Exception ex)
			{
				throw WWErrors.CatchException(ex, true, true, Capt + " " + Properties.CommonResource.cGetRelayStateError);
			}
		}

		public override void SetRelayState(int state)
		{
			try
			{
				byte newN = IFrameToServer(true);
				byte[] relayBytes = new byte[] { 0xE6, 0xE6, 0x00, 0xC3, 0x01, 0x81, 0x00, 0x46,
												 0x00, 0x00, 0x60, 0x03, 0x0A, 0xFF, 0x00, 0x01,
												 0x0F, 0x00 };
				// A state of 0 selects method index 1, and any other value index 2.
				relayBytes[14] = (byte)(state == 0 ? 1 : 2);
				byte[] data_0 = AddStartStopFlag(FunctionWithData(newN, relayBytes));
				comPort.Write(WriteTimeout, DelayHD, data_0);

				byte[] ReadBuffer = GetBuffer(false, data_0);
				// Success needs the fixed pattern at reply bytes 3 to 6; anything else throws with
				// cSetRelayStateError.
				if (ReadBuffer.Length > 6 && ReadBuffer[3] == 0xC7 && ReadBuffer[4] == 0x01 && ReadBuffer[5] == 0x81 && ReadBuffer[6] == 0x00)
				{
					return;
				}
				throw new Exception();
			}
			catch (Exception ex)
			{
				throw WWErrors.CatchException(ex, true, true, Capt + " " + Properties.CommonResource.cSetRelayStateError);
			}
		}

		#endregion Virtual override
	} /// Powergas_EDE
}
