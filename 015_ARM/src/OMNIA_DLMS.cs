/*
 * Receives DLMS data that a meter pushes over CoAP/UDP and decrypts it for logging. The
 * constructor reads the MKEYS parameter into a numbered key table and builds the client system
 * title from the meter serial. On the first HandShake over a UDP port, ReadAndHandleCoapMessage
 * waits for pushed packets and stores Block1 fragments in the static blockCache until the last one
 * arrives. It acknowledges each packet and passes the assembled payload through
 * ProcessDlmsPayload, GetKeys and DecodeDlmsApduWithGurux. IsCoAPData classifies raw packets and
 * reads the same cache. The polling overrides return early, because workMode is fixed to
 * MeterPushData.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using Gurux.DLMS;
using Gurux.DLMS.Objects.Enums;
using Gurux.DLMS.Secure;

using System.Collections.Concurrent;
using Gurux.DLMS.Enums;

using ARM.Properties;
using Newtonsoft.Json;
using System.Net;
using System.Net.Sockets;

using System.Text.RegularExpressions;
using System.Threading;
using System.Runtime.Remoting.Messaging;


namespace ARM
{
	/// <summary>
	/// Meter driver built on MeterDevice; per-instance state covers keys, system titles and HDLC
	/// sequence counters, while the block cache and message counters are static and shared by all
	/// instances.
	/// </summary>
	public class OMNIA_DLMS : MeterDevice
	{

		// ======================================================================
		// === КОНСТАНТЫ ========================================================
		// ======================================================================

		const byte SNRM = 0x93;
		/// <summary>
		/// Placed in HT for a null-data tag when CreateHT is called with useNull, so the value
		/// keeps its position in the sequence.
		/// </summary>
		const ulong NO_DATA = ulong.MaxValue;
		/// <summary>
		/// Content-format number set on outgoing CoAP payloads in CreateCoAP_DLMS_Message.
		/// </summary>
		private const int ContentType = 10001;

		/// <summary>
		/// The default value 0 is MeterPushData, so workMode keeps that value even if the
		/// constructor fails before assigning it; every polling override returns early unless the
		/// mode is ReadMeterData.
		/// </summary>
		private enum eWorkMode
		{
			MeterPushData = 0, // Чтение счетчиком! (в первом байте 0xDB=219)
			ReadMeterData = 1,
		}

		public string LogicalDeviceName;

		/// <summary>
		/// Backing fields for the HDLC receive and send sequence numbers; the properties below keep
		/// them within 0..7.
		/// </summary>
		private byte nRClient = 0;
		private byte nSClient = 0;

		/// <summary>
		/// Assigning 8 stores 0, so incrementing from 7 wraps to 0 as a 3-bit counter does;
		/// GetBuffer resets it for block 0 and SFrame places it in bits 7-5 of the control byte.
		/// </summary>
		private byte NRClient
		{
			get { return nRClient; }
			set
			{
				nRClient = value;
				if (nRClient == 8) nRClient = 0;
			}
		}

		/// <summary>
		/// Send sequence counter with the same wrap at 8 as NRClient.
		/// </summary>
		private byte NSClient
		{
			get { return nSClient; }
			set
			{
				nSClient = value;
				if (nSClient == 8) nSClient = 0;
			}
		}

		// _HT
		readonly Hashtable HT = new Hashtable();

		/// <summary>
		/// Client address byte written into every header built by CreateHeader.
		/// </summary>
		private static byte ClientLVL = 0x43;

		private bool useNetwork = true;

		private string mVers = "";          // OMNIA VERSION
		private byte[] mKey;
		private byte[] aKey;
		/// <summary>
		/// Starts as the 8-byte title built from the meter serial; DecodeDlmsApduWithGurux replaces
		/// it with the title from the last decrypted APDU, and CreateCoAP_DLMS_Message uses it as
		/// the ciphering title.
		/// </summary>
		private byte[] SystemTitle;          // like 4B 41 4D 45 12 34 56 78
		private uint InvocationCounter;
		private uint mFrameCounter = 1;      // from 0001
		private string meterSystemTitle = ""; // 

		private eWorkMode workMode;// Чтение счетчиком! (в первом байте 0xDB=219)

		private GXDLMSSecureClient client;

		/// <summary>
		/// Maps a key number taken from MKEYS to the key bytes; GetKeys reads fixed pairs of
		/// numbers from it.
		/// </summary>
		private Dictionary<int, byte[]> Keys = new Dictionary<int, byte[]>();

		// Local Private
		private string serverSystemTitle = "";
		/// <summary>
		/// Ensures the UDP handshake body runs once per instance; later calls clear handshake
		/// instead.
		/// </summary>
		private bool first = true;

		/// <summary>
		/// Shared by all instances and keyed by GetBlockKey; each list holds block payloads at
		/// their Block1 NUM index until the last block arrives and the entry is removed.
		/// </summary>
		static ConcurrentDictionary<string, List<byte[]>> blockCache = new ConcurrentDictionary<string, List<byte[]>>();
		/// <summary>
		/// Static counters that getMID and getInc return and then advance, so the first call
		/// returns 1.
		/// </summary>
		static int _mid = 1;
		static uint _inc = 1;

		

		/// <summary>
		/// Fills the key table and the system title; any exception, such as a non-numeric serial,
		/// is swallowed, and fields not yet set keep their defaults.
		/// </summary>
		public OMNIA_DLMS(IDataReader myRead, Connect con) : base(myRead, con)
		{
			try
			{

				// MKEYS entries are separated by ';', ',' or line breaks, and each one is split on
				// ':' or '='. A lone value with no separator becomes both key 29 and key 30;
				// otherwise the digits of the left part give the key number, so an entry such as
				// K29=… is stored under 29.
				if (MeterParam.ContainsKey("MKEYS") && !string.IsNullOrEmpty(MeterParam["MKEYS"].ToString()))
				{
					this.Keys.Clear();
					var mkeys = MeterParam["MKEYS"].ToString().Split(new[] { ';', ',', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
					if (mkeys.Length == 1)
					{
						var arr = mkeys[0].Split(new[] { ':', '=' }, StringSplitOptions.RemoveEmptyEntries);
						if (arr.Length == 1)
						{
							// A duplicate key number makes Dictionary.Add throw, which reaches the
							// outer catch and skips the serial step, leaving SystemTitle null.
							this.Keys.Add(29, Hex(arr[0]));
							this.Keys.Add(30, Hex(arr[0]));
						}
						else this.Keys.Add(int.Parse(Regex.Replace(arr[0], "[^0-9]", "")), Hex(arr[1]));
					}
					else
						foreach (var mk in mkeys)
						{
							var arr = mk.Trim().Split(new[] { ':', '=' }, StringSplitOptions.RemoveEmptyEntries);
							// With several entries, an entry is stored only when it splits into
							// exactly two parts; any other entry is ignored.
							if (arr.Length == 2) this.Keys.Add(int.Parse(Regex.Replace(arr[0], "[^0-9]", "")), Hex(arr[1]));
						}
				}
				{
					string Serial = "";
					// The serial is formatted as 8 uppercase hex digits, so 12345 becomes
					// 00003039. The fixed prefix is then added in front and the result is
					// converted into an 8-byte title.
					int Sn = int.Parse(myRead["serial"].ToString());
					Serial = Sn.ToString("X8");

					meterSystemTitle = "4B414D45" + Serial;
					SystemTitle = Hex(meterSystemTitle);

					workMode = eWorkMode.MeterPushData;       // Чтение счетчиком! (в первом байте 0xDB=219)
					// In push mode the base class must not request the meter clock.
					if (workMode != eWorkMode.ReadMeterData) useTimeRequest = false;
				}

			}
			catch { }
		}

		/// <summary>
		/// Runs only on a UDP port and only on the first call; it either waits for a pushed message
		/// or sends one fixed request and decodes the reply.
		/// </summary>
		public override void HandShake(int repeat)
		{

				// A completed handshake is not repeated.
				if (handshake)
				{ return; }

			if (comPort is NetworkPortUdp && first)
			{
				first = false;
				// The request branch is taken only when the UDP port has an address, is active and
				// uses port 5683, the standard CoAP port.
				bool localhost =  (!string.IsNullOrEmpty((comPort as NetworkPortUdp).Address) && (comPort as NetworkPortUdp).Port == 5683 && (comPort as NetworkPortUdp).Active);

				// Otherwise it waits for a pushed message, and the loop below runs only if that
				// wait returned true.
				if (!localhost)
					handshake = ReadAndHandleCoapMessage(repeat);
				while (localhost || handshake)
				{
					try
					{
						// Each pass clears handshake, and the break below ends the loop after the
						// first pass without an exception, so no pass in this method sets
						// handshake back to true.
						handshake = false;
						var newBuffer = Hex("4202000A3031C22711E1FCD00121102101FFC001C1000100022B0101FF0200");
						
						comPort.Write(newBuffer, 0, newBuffer.Length);
						// Gives the device 500 ms to answer before the read.
						System.Threading.Thread.Sleep(500);
						var data = comPort.Read(ReadTimeout, useDump);

						uint mSerial;
						bool waitNext;
						CoAP.Message msgInc;
						// The reply is decoded without keys, and only when it is a complete CoAP
						// message, not one that announces more blocks.
						if (IsCoAPData(data, null, out mSerial, out waitNext, out msgInc) && msgInc != null)
						{
							if (!waitNext)
							{
								byte[] pdu;
								string xml;
								DecodeDlmsApduWithGurux(
									msgInc.Payload,
									null,
									null,
									out pdu,
									out xml);
							}
						}


					}
					catch (Exception ex)
					{
						// On failure one attempt is used up; the port is closed and reopened for
						// another pass while attempts remain, otherwise the break ends the loop.
						ToLog("Exception: " + ex.Message);
						handshake = false;
						repeat--;
						comPort.Close();
						if (repeat > 0)
						{
							comPort.Open();
							continue;
						}

					}
					break;
				}
			}
			else
				handshake = false;

		}

		/// <summary>
		/// Проверяет, что пакет содержит данные счётчика (0xDB 0x08 + serial),
		/// И определяет, есть ли в нём CoAP Block1 (More Blocks).
		/// </summary>
		/// <param name="packet">Полный UDP-пакет</param>
		/// <param name="mSerial">Серийный номер (если найден)</param>
		/// <param name="waitNext">true, если есть Block1 с More=true</param>
		/// <returns>true, если пакет разобран как CoAP с данными</returns>
		public static bool IsCoAPData(byte[] packet, IPEndPoint ep, out uint mSerial, out bool waitNext, out CoAP.Message msg)
		{
			// The out values default to "not ours": no serial, no further blocks and no message.
			mSerial = 0;
			waitNext = false;
			msg = null;

			try
			{
				// 1. Парсим CoAP
				var decoder = CoAP.Spec.RFC7252.NewMessageDecoder(packet);
				msg = decoder.Decode();
				if (msg != null)
				{

					// 2. Token (0-8 байт)
					var token = msg.Token ?? new byte[0];

					// 3. Payload
					var payload = msg.Payload ?? new byte[0];

					// At least 11 payload bytes are needed, because the serial is read from
					// payload bytes 6 to 9.
					if (token.Length == 0  || payload.Length <= 10)
						return false;

					// A first block, or a packet without Block1, that starts with 0xDB 0x08
					// carries the serial. The four bytes are reversed and then read with
					// BitConverter, so they are taken big-endian: 00 00 30 39 gives 12345.
					if ( (msg.Block1 == null || (msg.Block1 != null && msg.Block1.NUM == 0)) && (payload[0] == 0xDB && (payload[1] == 0x08)))
					{
						mSerial = BitConverter.ToUInt32(payload.Skip(6).Take(4).Reverse().ToArray(), 0);
						// 5. Проверка Block1 (More Blocks)
						waitNext = msg.Block1 != null && msg.Block1.M; // More = 1
						return true;
					}
					// A later block holds no header of its own, so its serial is looked up in the
					// first cached block that has the same address, port and SAP key.
					mSerial = 0;
					// Without an endpoint the cache cannot be searched, and mSerial stays 0.
					if (ep != null)
					{
						var key = GetBlockKey(ep.Address.ToString(), ep.Port, msg);
						List<byte[]> existing;
						if (blockCache.TryGetValue(key, out existing))
						{
							foreach (var p in existing)
							{
								if (p != null && p.Length > 10 && p[0] == 0xDB && p[1] == 8)
								{
									mSerial = BitConverter.ToUInt32(p.Skip(6).Take(4).Reverse().ToArray(), 0);
									break;
								}
							}
						}
					}
					// More blocks are reported only when the serial was found.
					if (mSerial != 0)
					{
						waitNext = msg.Block1 != null && msg.Block1.M; // More = 1
					}
					// Any decoded CoAP message with a token and a long enough payload counts as
					// data, even when mSerial is 0.
					return true;
				}
			}
			catch (System.Exception)
			{
				// Не нашли – это не наш пакет
			}
			// Reached when decoding returns null or throws.
			return false;
		}
		
		/// <summary>
		/// Reads and decodes CoAP packets until one complete message has been processed and
		/// acknowledged. It returns false only when decoding throws, and true in every other case,
		/// including when repeat runs out with nothing processed.
		/// </summary>
		private bool ReadAndHandleCoapMessage(int repeat)
        {
           
            // If repeat is 0 or less, the loop never runs and the method returns true at once.
            var again = true;
            while (again && repeat>0)
            {
                ToLog("Waiting for CoAP packet...");
                // Читаем ответ
                byte[] rcvData = new byte[0];
                try
                {
                    rcvData = comPort.Read(ReadTimeout, useDump);
                }
                catch 
                { 
					// A read timeout or error uses up one attempt.
					repeat--;
					continue; 

				}
				{
                    // Декодируем ответ
                    try
                    {
                        var response = CoAP.Spec.RFC7252.NewMessageDecoder(rcvData).Decode();
                        if (response == null)
                        {
                            ToLog("Failed to decode CoAP message.");
                            repeat--;
                            continue;
                        }

                                // Token (0-8 байт)
                                string token = BitConverter.ToString(response.Token??new byte[0]);

						var blockInfo = response.Block1;

						// 3. Payload
						var payload = response.Payload??new byte[0];
						// BitConverter.ToString of an empty token gives an empty string, so a
						// message with no token or no payload is rejected here and uses up an
						// attempt.
						if (payload.Length == 0 || string.IsNullOrEmpty(token))
						{
							ToLog($@"Get incorrect message, payload or token = null, Type = {response.Type }");
							repeat--;
							continue;
						}

                        ToLog($@"Type={response.Type }, Code={response.Code}, MID={response.ID}, Token={token}, Payload={
							payload.Length} bytes");

                        // Telecontrol options
                        int Client_SAP = 0;
                        int Server_SAP = 0;
                        foreach (CoAP.Option option in response.GetOptions())
                        {
                            if ((int)option.Type == 65005)
                                Server_SAP = option.IntValue;
                            else if ((int)option.Type == 65003)
                                Client_SAP = option.IntValue;

                        }
                        // 2. Проверяем Block1
                        if (blockInfo != null)
                        {
                            ToLog($@"Block1: Num={response.Block1.NUM}, More={blockInfo.M}, Size={blockInfo.Size }");

                            // Генерируем уникальный ключ для сборки блоков (без MID!)
                            var netPort = comPort as NetworkPortUdp;
                            // The key leaves out the message ID, so blocks sent with different
                            // MIDs still collect in one list; a port that is not UDP uses a fixed
                            // host and port 0.
                            var key = GetBlockKey(netPort == null ? "127.0.0.1" : netPort.Address, 
								netPort == null ? 0 : netPort.Port, response);

							// Получаем или создаем список блоков
							var blocks = blockCache.GetOrAdd(key, _ => new List<byte[]>());

                            // Убедимся, что в списке достаточно мест для текущего NUM
                            while (blocks.Count <= response.Block1.NUM)
                                blocks.Add(null);

                            // Сохраняем данные текущего блока
                            blocks[(int)response.Block1.NUM] = payload;

                            // An intermediate block is acknowledged with Continue and does not use
                            // up an attempt, so a long transfer is not limited by repeat.
                            if (blockInfo.M)
                            {
                                // Это не последний блок — отправляем ACK с 2.31
								SendAck(response, CoAP.StatusCode.Continue);
                                continue; // Ждем следующий блок
                            }
                            else
                            {
                                // Последний блок — собираем все данные
                                var fullPayload = blocks
                                    .Where(b => b != null)
                                    .SelectMany(b => b)
                                    .ToArray();
                                // Удаляем собранные блоки
                                List<byte[]> outs;
                                // Non-null blocks are joined in NUM order, so a missing block is
                                // skipped and the payload comes out shorter. The entry is removed
                                // so the next transfer from the same source starts empty.
                                blockCache.TryRemove(key, out outs);

                                ToLog($@"Assembled full payload ({fullPayload.Length} bytes)");
								// The message is decrypted before the final ACK is sent.
								ProcessDlmsPayload(fullPayload, Client_SAP, Server_SAP);


								// Отправляем финальный ACK (2.01 Created)
								SendAck(response, CoAP.StatusCode.Created);
								again = false;
                            }
                        }
                        else
                        {
                            // Одиночный CoAP без Block1
                            ToLog($@"Single CoAP payload ({payload.Length} bytes)");
							// A message without Block1 is processed as a single payload.
							ProcessDlmsPayload(payload, Client_SAP, Server_SAP);

							// Отправляем ACK
							SendAck(response, CoAP.StatusCode.Created);
							again = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any decoding or processing exception ends the wait with false.
                        ToLog($@"Exception while decoding: {ex}");
                        return false;
                    }
                }

            }
            return true;
        }

		// Вспомогательная функция для обработки DLMS-данных
		private void ProcessDlmsPayload(byte[] data, int clientSAP, int serverSAP)
		{
			// The result of decoding is used only for logging inside DecodeDlmsApduWithGurux; the
			// method does not return it.
			LogRaw(data, " --FULL-- ");
			byte[] encKey, authKey;
			// Keys are chosen by the SAP pair from the message options and are null when no
			// configured pair matches.
			GetKeys(clientSAP, serverSAP, out encKey, out authKey);

			byte[] pdu;
			string xml;
			var ok = DecodeDlmsApduWithGurux(data, encKey, authKey, out pdu, out xml);
		}

		// ACK / ER
		private bool SendAck(CoAP.Message req, CoAP.StatusCode code)
		{
			try
			{
				// Builds a piggybacked ACK by hand: a 4-byte header, then the token echoed, then a
				// Block1 option when the request had one; nothing follows the options.
				ToLog($@"Try to send ACK {code} (MID={req.ID})");

				// ----- 1-й байт: Ver(2b)=1 | Type(2b)=ACK | TKL ------
				byte tokenLength = (byte)(req.Token?.Length ?? 0);
				// CoAP allows at most 8 token bytes, because the length must fit the low nibble of
				// the first byte.
				if (tokenLength > 8)
					throw new ArgumentException("Token length > 8 not supported.");

				const int VER1 = 1;                 // версия 1 → биты 7‑6 = 01 → 0x40
				const byte ACK_TYPE = 2;             // тип ACK = 10b → биты 5‑4 = 10 → 0x20
				// Version 1 and type ACK give 0x60, and the token length is OR-ed in, so a 1-byte
				// token gives 0x61.
				byte firstByte = (byte)(0x40 | 0x20 | tokenLength);

				// ----- 2-й байт: код ------------------------------------
				byte codeByte = (byte)code;          //  код

				// ----- 3-й и 4-й байты: Message ID ------------------------
				ushort mid = (ushort)req.ID;
				// The message ID is copied from the request in big-endian order, so 0x1234 is sent
				// as 12 34; the peer matches the ACK by this ID.
				byte midHi = (byte)((mid >> 8) & 0xFF);  // старший
				byte midLo = (byte)(mid & 0xFF);   // младший

				// ----- Очищаем буфер и кладём заголовок -------------------
				var packet = new List<byte>();
				packet.Add(firstByte);
				packet.Add(codeByte);
				packet.Add(midHi);
				packet.Add(midLo);

				// ----- Копируем token --------------------------------------
				if (tokenLength > 0)
					packet.AddRange(req.Token);

				// ----- Кодируем Block1 в подтверждении -------------------
				if (req.Block1 != null)
				{
					// Block1 is the only option in the packet, so its delta from 0 equals its
					// number, 27.
					int CODE_OPTION = 27; // Block1, uint

					// szx – Size exponent
					// 2^(szx+4) = Size   →   szx = log2(Size) – 4
					int szx = SzxFromBlockSize(req.Block1.Size);
					// value = NUM:4 | 0:4  (this.SZX)
					byte[] valBytes = UIntToMinimalBigEndian(((ulong)req.Block1.NUM << 4) | (ulong)
						(szx & 7));
					// The value is NUM<<4 | SZX with the More bit clear. For NUM 3 and size 64,
					// SZX is 2 and the value is 0x32; since 27 is 13 or more, the option is
					// encoded as D1 0E 32.
					byte[] optionEncoded = EncodeOption(CODE_OPTION, valBytes);

					// добавляем опцию как часть заголовка
					packet.AddRange(optionEncoded);
				}

				// ----- Отправляем ----------------------------------------
				byte[] fullPacket = packet.ToArray();
				comPort.Write(fullPacket, 0, fullPacket.Length);

				return true;
			}
			catch (Exception ex)
			{
				// A failed send is logged and reported as false, and the callers ignore the
				// result.
				ToLog("SendAck error: " + ex);
				return false;
			}
		}

		/// ---------- 2. SZX ↔ размер блока ----------
		private static int SzxFromBlockSize(int size)
		{
			// 2^(SZX+4) = size
			int bits = 0, value = size;
			// Counts the bits of floor(log2(size)), so 1024 gives 10 and 100 gives 6.
			while (value > 1) { value >>= 1; bits++; }   // log2(size)
			// SZX is limited to 0..6, so 1024 gives 6 and 16 gives 0; a size below 16 or not a
			// power of two maps to the next smaller block size, so 100 gives 2, meaning 64.
			int szx = bits - 4; if (szx < 0) szx = 0;
			if (szx > 6) szx = 6;
			return szx;
		}

		/// ---------- 3. UINT minimal encoding ----------
		private static byte[] UIntToMinimalBigEndian(ulong v)       // UINT-only helper
		{
			if (v == 0UL) return new byte[1];            // 0 -> [00]
			List<byte> bytes = new List<byte>();
			// Bytes are collected low first and then reversed, so 0x0132 becomes 01 32 with no
			// leading zero bytes.
			while (v > 0) { bytes.Add((byte)(v & 0xFF)); v >>= 8; }
			bytes.Reverse();
			return bytes.ToArray();
		}

		/// ---------- 4. CoAP option encoder ----------

		private static byte[] EncodeOption(int delta, byte[] value)
		{
			List<byte> buf = new List<byte>();

			int deltaNib; byte[] deltaExt = null;
			// A delta below 13 fits in the nibble. From 13 to 268 the nibble is 13 and one extra
			// byte holds delta-13. Above that the nibble is 14 and two big-endian bytes hold
			// delta-269, so 300 gives extra bytes 00 1F.
			if (delta < 13)
			{ deltaNib = delta; deltaExt = new byte[0]; }
			else if (delta < 269)
			{ deltaNib = 13; deltaExt = new byte[] { (byte)(delta - 13) }; }
			else
			{ deltaNib = 14; int ext = delta - 269; deltaExt = new byte[] { (byte)((ext >> 8) & 0xFF), (byte)(ext & 0xFF) }; }

			// The length uses the same nibble and extra-byte scheme as the delta, and a null value
			// counts as length 0.
			int vlen = value?.Length ?? 0;
			int lenNib; byte[] lenExt = null;
			if (vlen < 13)
			{ lenNib = vlen; lenExt = new byte[0]; }
			else if (vlen < 269)
			{ lenNib = 13; lenExt = new byte[] { (byte)(vlen - 13) }; }
			else
			{ lenNib = 14; int ext = vlen - 269; lenExt = new byte[] { (byte)((ext >> 8) & 0xFF), (byte)(ext & 0xFF) }; }

			// Delta nibble in the high half and length nibble in the low half; the extra delta
			// bytes go before the extra length bytes, as the header format requires.
			byte first = (byte)((deltaNib << 4) | (lenNib & 0x0F));
			buf.Add(first);
			if (deltaExt != null && deltaExt.Length != 0) buf.AddRange(deltaExt);
			if (lenExt != null && lenExt.Length != 0) buf.AddRange(lenExt);

			if (value != null && value.Length != 0) buf.AddRange(value);

			return buf.ToArray();
		}

		#region METERBASE

		public override DateTime GetTime()
		{
			// In push mode the local clock stands in for meter time; in read mode the method
			// returns DateTime(0).
			return workMode != eWorkMode.ReadMeterData ? DateTime.Now: new DateTime(0);
		}

		public override void SetTime(DateTime newTime)
		{
			// In push mode the clock is never set.
			if (workMode != eWorkMode.ReadMeterData) return;
			try
			{
				var tm = newTime.AddSeconds(1);
				WWErrors.ToConsole(@"SetTime: newtime=" + tm.ToString(MainVar.cDTime));
				// In read mode no request is built: after logging the target time plus one second,
				// the method raises an error wrapped by WWErrors.CatchException.
				throw new Exception("Error");
			}
			catch (Exception ex)
			{
				throw WWErrors.CatchException(ex, true, true, this.Capt + " " + CommonResource.logUspdRequestSyncError.Trim());
			}
		}

		// COSEM_PROFILE
		public override void LoadProfileData()
		{
			if (workMode != eWorkMode.ReadMeterData) return;

			// In read mode only the handshake is performed here.
			HandShake(Repeat);
			if (!handshake) return;
		}

		// COSEM_REGISTER
		public override void LoadCurrent()
		{
			if (workMode != eWorkMode.ReadMeterData) return;
			WWErrors.ToConsole($@"{Capt} {CommonResource.logCurrentReadings}");
		}

		// ARCHIVES:COSEM_PROFILE,COSEM_REGISTER
		public override void LoadArchiveData()
		{
			if (workMode != eWorkMode.ReadMeterData) return;
			HandShake(Repeat);
			if (!handshake) return;
		}

		// EVENTLOG:COSEM_PROFILE,COSEM_REGISTER
		public override void LoadLogEventData()
		{
			if (workMode != eWorkMode.ReadMeterData) return;
			WWErrors.ToConsole(CommonResource.logReqEventLog, this);
			HandShake(Repeat);
			if (!handshake) return;
			try
			{
				// The journal resumes one second after the last stored record when that record is
				// later than startDate.
				var lastDT = GetLastDataJurnal(IdDevice, PortID);
				if (lastDT > startDate)
					lastDT = lastDT.AddSeconds(1);
				var res = new List<string>();

				if (res.Count > 0)
				{
					queryResult = res.ToArray();
					ExecSqls();
				}
			}
			catch (Exception ex)
			{
				var mess = Capt + CommonResource.logLoadLogEventDataError;
				throw WWErrors.CatchException(ex, true, true, mess);
			}
		}

		public override void LoadEnergyParam()
		{
			if (workMode != eWorkMode.ReadMeterData) return;
		}

		public override int GetRelayState()
		{
			int res = -1;
			// -1 stands for an unknown state and is also what push mode returns.
			if (workMode != eWorkMode.ReadMeterData) return res;
			try
			{
				// Attribute 2 of the disconnector object is read, and a boolean false maps to 1,
				// logged as OPEN, while true maps to 0.
				var reply = ReadObis("0.0.96.3.10.255", ObjectType.Disconnector, 2);
				if (reply != null && reply.Value != null && reply.DataType == DataType.Boolean)
				{
					res = ((bool)reply.Value == false ? 1 : 0);

					if (Config.Instance.useDump)
						WWErrors.ToConsole(@"Curent valve state=" + (res == 1 ? @"OPEN" : @"CLOSE"));
				}
			}
			catch (Exception ex)
			{
				throw WWErrors.CatchException(ex, true, true, this.Capt + " " + CommonResource.cGetRelayStateError);
			}
			return res;
		}

		public override void SetRelayState(int needState)
		{
			if (workMode != eWorkMode.ReadMeterData) return;
			try
			{
				WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage,
					"Встановлення стану реле = ",
					"Relay status setting = ",
					"Установка состояния реле = ")
					+ (needState == 1 ? "ON" : "OFF"));
				// If the relay is already in the wanted state the method returns; in every other
				// case, including an unknown state (-1), it raises the relay error.
				var res = GetRelayState();
				if (res != -1)
				{
					if (needState == res) return;
				}
				throw new Exception();
			}
			catch (Exception ex)
			{
				throw WWErrors.CatchException(ex, true, true,
											this.Capt + " " + CommonResource.cSetRelayStateError);
			}
		}

		public override void CopyFrom(MeterDevice dev)
		{
			// Copies session state only from another OMNIA_DLMS; the client object is shared by
			// reference, not duplicated.
			if (dev == null || !(dev is OMNIA_DLMS)) return;
			mFrameCounter = ((OMNIA_DLMS)dev).mFrameCounter;
			meterSystemTitle = ((OMNIA_DLMS)dev).meterSystemTitle;
			client = ((OMNIA_DLMS)dev).client;

			LogicalDeviceName = ((OMNIA_DLMS)dev).LogicalDeviceName;
		}

		private static bool GetBit(ushort b, int bitNumber)
		{
			// Tests one bit, so for 0x0005 bit 2 is true and bit 1 is false.
			return (b & (1 << bitNumber)) != 0;
		}

		private enum eSetType
		{
			None = 0,
			Time = 1,
		}

		private static byte[] ObisToArray(string obis, byte cl_id, byte attr)
		{
			// The OBIS string must have six dot-separated decimal fields from 0 to 255, otherwise
			// parsing throws. The result is 00, the class id, the six OBIS bytes and the
			// attribute, so 0.0.96.3.10.255 with class 70 and attribute 2 gives 00 46 00 00 60 03
			// 0A FF 02.
			var a_obis = obis.Split(new[] { '.' });
			return new[] {
				(byte)0x00,
				cl_id,
				byte.Parse(a_obis[0]),byte.Parse(a_obis[1]),byte.Parse(a_obis[2]),
				byte.Parse(a_obis[3]), byte.Parse(a_obis[4]),byte.Parse(a_obis[5]),
				attr};
		}

		public static string ObisToHexStr(string obis, byte cl_id, byte attr)
		{
			// Uppercase hex without dashes, as in 0046000060030AFF02.
			return System.BitConverter.ToString(ObisToArray(obis, cl_id, attr)).Replace("-", string.Empty);
		}
		#endregion METERBASE

		/// <summary>
		/// Reads one frame as a fixed header followed by a body whose size comes from that header,
		/// and returns only the body; the full frame is assembled only for the dump.
		/// </summary>
		private byte[] GetBuffer(bool isHS, uint ReadTm, byte[] SendBuffer, byte blockNum = 0)
		{
			// A read of the first block restarts the receive sequence counter.
			if (blockNum == 0) NRClient = 0;
			byte[] data = null;
			byte[] data1 = null;
			try
			{
				if (ReadTm == 0) ReadTm = ReadTimeout;

				if (useNetwork)
					data = new byte[8];
				else data = new byte[3];
				byte[] data2;
							  // Проверка байта начала и длины
				if (!useNetwork)
				{
					// Serial HDLC: 3 bytes are read with the 0x7E flag value passed in. The 11-bit
					// frame length in bytes 1-2 counts the two format bytes, so the remaining part
					// is length-1, and A0 1E leaves 29 bytes to read.
					comPort.Read(ReadTm, data, 0x7E, data.Length);
					data2 = new byte[(((data[1] & 0x0f) << 8) + data[2]) - 1];
				}
				else
				{
					comPort.Read(ReadTm, data, data.Length);
					// Network wrapper: 8 header bytes, with the body length big-endian in bytes
					// 6-7, so 00 2A means 42 more bytes.
					data2 = new byte[(UInt16)((data[6] << 8) + data[7])];
				}

				// Считываем остальную часть для того чтобы получить
				// кадр придеться сложить
				try
				{
					comPort.Read(ReadTm, data2, data2.Length);
				}
				catch (Exception ex)
				{
					if (useDump)
						WWErrors.ToConsole(@"R<- " + BitConverter.ToString(data));
					throw ex;
				}

				data1 = new byte[data.Length + data2.Length];
				Array.Copy(data, data1, data.Length);
				Array.Copy(data2, 0, data1, data.Length, data2.Length);

				if (useDump)
					WWErrors.ToConsole(@"R<- " + BitConverter.ToString(data1));

				// Callers parse offsets from the start of the body, since the header is not
				// included.
				return data2;
			}
			catch (Exception ex)
			{
				if (useDump && data1 == null)
					WWErrors.ToConsole(@"R<- ");
				throw ex;
			}
		}

		public byte[] DLMSCrcBuf(params byte[] aBuffer)
		{
			// Network frames are sent unchanged; only serial framing is passed to DlmsUtils.
			return useNetwork ? aBuffer : DlmsUtils.DLMSCrcBuf(aBuffer);
		}

		private byte SFrame(byte funk)
		{
			// Control byte: N(R) in bits 7-5, 0x10 for the poll/final bit, funk in bits 3-1 and
			// bit 0 set; NRClient 2 with funk 0 gives 0x51.
			return (byte)((NRClient << 5) + 0x10 + (funk << 1) + 0x01);
		}

		private byte[] GetMeterAdr(int nMeter)
		{
			// BitConverter gives the address low byte first on little-endian hosts, and
			// CreateHeader reads the bytes in reverse to send them big-endian: 0x00010203 goes out
			// as 00 01 02 03.
			return System.BitConverter.GetBytes(nMeter);
		}

		private byte[] CreateHeader(byte length, int iMeter, byte funk)
		{
			var BytesMeterAdr = GetMeterAdr(iMeter);
			// A length of 0 stands for the default of 10.
			if (length == 0)
				length = 10;
			if (funk == SNRM)
			{
				// The SNRM header always uses length 10 and is returned without passing through
				// DLMSCrcBuf.
				return new byte[] { 0xA0, 10, BytesMeterAdr[3], BytesMeterAdr[2], BytesMeterAdr[1], BytesMeterAdr[0], ClientLVL, funk };
			}
			return DLMSCrcBuf(new byte[] { 0xA0, length, BytesMeterAdr[3], BytesMeterAdr[2], BytesMeterAdr[1], BytesMeterAdr[0], ClientLVL, funk });
		}


		/// <summary>
		/// Создаем пакет запроса
		/// </summary>
		/// <param name="Class_id">Тип класса</param>
		/// <param name="Attr_index">Атрибут класса</param>
		/// <param name="log_name">OBIS-код объекта</param>
		/// <returns>Массив байт -  буфер</returns>
		private byte[] CreateQueryData(byte Class_id, byte Attr_index, string log_name)
		{
			// GET-Request-Normal body: tag, invoke byte, a class id high byte of 00 and then
			// Class_id, the six OBIS bytes, the attribute, and a final 00 meaning no selective
			// access.
			var obisS = log_name.Split(new[] { '.' });
			return new byte[] {
			0xC0, 0x01,0xC1, 0x00, // GET-REQ-NORMAL Добавляем
			Class_id, byte.Parse(obisS[0]),byte.Parse(obisS[1]),byte.Parse(obisS[2]),
			byte.Parse(obisS[3]),byte.Parse(obisS[4]),byte.Parse(obisS[5]),	Attr_index, 0x00
		};
		}

		/// <summary>
		/// Создаем Hashtable, заполняем переданными данными
		/// </summary>
		/// <param name="data">Буфер с переданными данными</param>
		private void CreateHT(byte[] data, bool useNull, int startIdx = 0)
		{
			// HT receives the scalar values in the order they appear, keyed 0, 1, 2 and so on;
			// array and structure headers are skipped, so nested values come out as one flat list.
			HT.Clear();
			var i = startIdx;
			try
			{
				var pos = 0;
				while (true)
				{
					if (i >= data.Length)
					{
						return;
					}
					int LengthByte;
					byte[] Bytes;
					switch (data[i])
					{
						// boolean
						case 0x03:
							LengthByte = 1;
							Bytes = new byte[LengthByte];
							Array.Copy(data, i + 1, Bytes, 0, Bytes.Length);
							HT.Add(pos++, GetValue(3, Bytes));
							i += (LengthByte + 1);
							break;
						// bit-string
						case 0x04:
							// The bit-string length is given in bits and rounded up to whole
							// bytes, so 10 bits take 2 bytes.
							LengthByte = (data[i + 1] + 7) / 8;
							Bytes = new byte[LengthByte];
							Array.Copy(data, i + 2, Bytes, 0, Bytes.Length);
							HT.Add(pos++, GetValue(4, Bytes));
							i += (LengthByte + 2);
							break;

						// octet-string, date-time
						case 0x09:
							// The length is taken from the single byte after the tag.
							LengthByte = data[i + 1];
							Bytes = new byte[LengthByte];
							Array.Copy(data, i + 2, Bytes, 0, Bytes.Length);
							HT.Add(pos++, GetValue(0x09, Bytes));
							i += (LengthByte + 2);
							break;

						// visible-string
						case 0x0A:
							LengthByte = data[i + 1];
							Bytes = new byte[LengthByte];
							Array.Copy(data, i + 2, Bytes, 0, Bytes.Length);
							HT.Add(pos++, GetValue(0x0A, Bytes));
							i += (LengthByte + 2);
							break;
						// long
						case 0x10:
							LengthByte = 2;
							Bytes = new byte[LengthByte];
							Array.Copy(data, i + 1, Bytes, 0, Bytes.Length);
							HT.Add(pos++, GetValue(0x10, Bytes));
							i += (LengthByte + 1);
							break;
						// unsigned
						case 0x11:
							LengthByte = 1;
							Bytes = new byte[LengthByte];
							Array.Copy(data, i + 1, Bytes, 0, Bytes.Length);
							HT.Add(pos++, GetValue(0x11, Bytes));
							i += (LengthByte + 1);
							break;
						// long/ uint
						case 0x12:
							LengthByte = 2;
							Bytes = new byte[LengthByte];
							Array.Copy(data, i + 1, Bytes, 0, Bytes.Length);
							HT.Add(pos++, GetValue(0x12, Bytes));
							i += (LengthByte + 1);
							break;
						// integer
						case 0x0F:
							LengthByte = 1;
							Bytes = new byte[LengthByte];
							Array.Copy(data, i + 1, Bytes, 0, Bytes.Length);
							HT.Add(pos++, GetValue(0x0F, Bytes));
							i += (LengthByte + 1);
							break;
						// enum
						case 0x16:
							LengthByte = 1;
							Bytes = new byte[LengthByte];
							Array.Copy(data, i + 1, Bytes, 0, Bytes.Length);
							HT.Add(pos++, GetValue(0x16, Bytes));
							i += (LengthByte + 1);
							break;
						// double-long
						case 0x05:
							LengthByte = 4;
							Bytes = new byte[LengthByte];
							Array.Copy(data, i + 1, Bytes, 0, Bytes.Length);
							HT.Add(pos++, GetValue(5, Bytes));
							i += (LengthByte + 1);
							break;
						// double-long-unsigned
						case 0x06:
							LengthByte = 4;
							Bytes = new byte[LengthByte];
							Array.Copy(data, i + 1, Bytes, 0, Bytes.Length);
							HT.Add(pos++, GetValue(6, Bytes));
							i += (LengthByte + 1);
							break;
						// floating-point
						case 0x07:
							LengthByte = 4;
							Bytes = new byte[LengthByte];
							Array.Copy(data, i + 1, Bytes, 0, Bytes.Length);
							HT.Add(pos++, GetValue(7, Bytes));
							i += (LengthByte + 1);
							break;
						// long64
						case 0x14:
							LengthByte = 8;
							Bytes = new byte[LengthByte];
							Array.Copy(data, i + 1, Bytes, 0, Bytes.Length);
							HT.Add(pos++, GetValue(0x14, Bytes));
							i += (LengthByte + 1);
							break;
						// long64-unsigned
						case 0x15:
							LengthByte = 8;
							Bytes = new byte[LengthByte];
							Array.Copy(data, i + 1, Bytes, 0, Bytes.Length);
							HT.Add(pos++, GetValue(0x15, Bytes));
							i += (LengthByte + 1);
							break;
						// date-time/octet-string
						case 0x19:
							// Date-time is a fixed 12 bytes with no length byte and is stored as
							// an octet-string byte array.
							LengthByte = 12;
							Bytes = new byte[LengthByte];
							Array.Copy(data, i + 1, Bytes, 0, Bytes.Length);
							HT.Add(pos++, GetValue(9, Bytes));
							i += (LengthByte + 1);
							break;
						case 0x00: // null-data
							// Without useNull, a null value adds no entry, so later values move up
							// one position.
							if (useNull)
								HT.Add(pos++, NO_DATA);
							i++;
							break;
						case 0x01:
							// Array: a buffer shorter than 5 bytes ends parsing. Length forms 0x81
							// and 0x82 skip one or two extra count bytes, and the element count
							// itself is not used.
							if (data.Length < 5) { return; }
							if (data[i + 1] == 0x81)
								i += 3;
							else if (data[i + 1] == 0x82)
								i += 4;
							else i += 2;
							break;
						// Structure: the tag and a one-byte count are skipped.
						case 0x02:
							i += 2;
							break;
						case 0xFF:
							i++;
							break;
						default:
							// An unknown tag aborts the parse, and the catch below empties HT so
							// that no partial result is left; reading past the end of the buffer
							// takes the same path.
							throw new Exception(string.Format("Error - unknown tag {0:X2}, curIndex={1}", data[i], i));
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
		/// Функция переводит из буфера в тип data согласно переданному типу Type
		/// подробнее смотри таблицу в DLMS
		/// </summary>
		/// <param name="Type"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		private static object GetValue(byte type, params byte[] data)
		{
			object value = null;
			switch (type)
			{
				// boolean
				case 0x03:
					// Any nonzero byte gives true.
					value = (System.BitConverter.ToBoolean(data, 0));
					break;
				// bit-string
				case 0x04:
					value = (data);
					break;
				// интерпретация данных в десятичном виде
				case 0x05:
					// DLMS sends integers big-endian, so the bytes are reversed before
					// BitConverter reads them; this changes the caller's array in place.
					Array.Reverse(data);
					value = (System.BitConverter.ToInt32(data, 0));
					break;
				case 0x06:
					Array.Reverse(data);
					value = (System.BitConverter.ToUInt32(data, 0));
					break;
				// octet-string, date-time
				case 0x09:
					value = (data);
					break;
				// visible-string
				case 0x0A:
					value = (Encoding.GetEncoding(1251).GetString(data));
					break;
				case 0x0F:
					// Two's complement conversion: 0xFF gives -1 and 0x7F gives 127.
					value = (data[0] > 0x7F) ? ((sbyte)(data[0] - 0x100)) : (sbyte)data[0];
					break;
				// long
				case 0x10:
					Array.Reverse(data);
					value = (System.BitConverter.ToInt16(data, 0));
					break;
				// unsigned, enum
				case 0x11:
				case 0x16:
					value = (data[0]);
					break;
				// UInt
				case 0x12:
					Array.Reverse(data);
					value = (System.BitConverter.ToUInt16(data, 0));
					break;
				// long64
				case 0x14:
					Array.Reverse(data);
					value = (System.BitConverter.ToInt64(data, 0));
					break;
				// long64-unsigned
				case 0x15:
					Array.Reverse(data);
					value = (System.BitConverter.ToUInt64(data, 0));
					break;
			}
			// A type code not listed here gives null.
			return value;
		}

		/// <summary>
		/// Формат даты стандарта DLMS (12 байт)
		/// </summary>
		/// <param name="DT_Cur"></param>
		/// <param name="bytesDT"></param>
		/// <returns></returns>
		public static DateTime GetDT(DateTime DTCur, params byte[] bytesDT)
		{
			// The year is read big-endian from bytes 0-1. The value 0xFFFF (not specified) and
			// 0xFF in month or day are replaced by the current date, and wildcard time fields
			// become 0.
			var year = bytesDT[0] * 256 + bytesDT[1];
			if (year == 0xFFFF) year = DTCur.Year;
			int month = bytesDT[2];
			if (month == 0xFF) month = DTCur.Month;
			int day = bytesDT[3];
			if (day == 0xFF) day = DTCur.Day;
			var hour = bytesDT[5];
			if (hour == 0xFF) hour = 0x00;
			var minute = bytesDT[6];
			if (minute == 0xFF) minute = 0x00;
			var second = bytesDT[7];
			if (second == 0xFF) second = 0x00;
			// Byte 4 (day of week) and bytes 9-11 are not read; byte 8 is passed as the
			// millisecond argument.
			var millisecond = bytesDT[8];
			if (millisecond == 0xFF) millisecond = 0x00;
			var res = new DateTime(year, month, day, hour, minute, second, millisecond);
			return res;
		}

		public static string DateToHexStr(DateTime dt)
		{
			byte year1 = (byte)(dt.Year / 256);
			// Year high and low byte, month, day, day of week (.NET numbering, Sunday = 0), hour,
			// minute and second, followed by a fixed literal tail; a year of 0x07E8 is written as
			// 07E8.
			return string.Format("{0:X2}{1:X2}{2:X2}{3:X2} {4:X2} {5:X2}{6:X2}{7:X2} 12800000",
				year1, dt.Year - year1 * 256, dt.Month, dt.Day, (byte)dt.DayOfWeek, dt.Hour, dt.Minute, dt.Second);
		}
		public static string Date5ToHexStr(DateTime dt, byte hour = 0xFF)
		{
			byte year1 = (byte)(dt.Year / 256);
			// Five bytes: year, month, day and an hour that defaults to 0xFF, the DLMS value for
			// not specified.
			return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}",
				year1, dt.Year - year1 * 256, dt.Month, dt.Day, hour);
		}

		private uint Date2Unix(DateTime dt, bool toUniversal)
		{
			// The extreme DateTime values map to the limits of the uint range, so they can serve
			// as open interval bounds.
			if (dt == DateTime.MaxValue) return uint.MaxValue;
			if (dt == DateTime.MinValue) return 0;
			// With toUniversal the local time is converted to UTC before the epoch is subtracted.
			return (uint)(toUniversal ? dt.ToUniversalTime() : dt).Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
		}

		private DateTime Unix2Date(uint dt, bool toLocaltime)
		{
			var res = new DateTime(1970, 1, 1).AddSeconds(dt);
			if (toLocaltime)
				res = res.ToLocalTime();
			return res;
		}

		private byte[] dateToDlms(uint _dt)
		{
			// The Unix seconds are converted to local time before encoding.
			var dt = Unix2Date(_dt, true);
			var buf = new byte[12];
			byte yearHi = (byte)(dt.Year / 256);
			buf[0] = yearHi;
			buf[1] = (byte)(dt.Year - yearHi * 256);
			buf[2] = (byte)dt.Month;
			buf[3] = (byte)dt.Day;
			buf[4] = (byte)dt.DayOfWeek;
			buf[5] = (byte)dt.Hour;
			buf[6] = (byte)dt.Minute;
			buf[7] = (byte)dt.Second;
			buf[8] = 0;
			// Hundredths are set to 0, the deviation to 0x8000 (not specified) and the clock
			// status to 0.
			buf[9] = 0x80;
			buf[10] = 0;
			buf[11] = 0;
			return buf;
		}

		private string dateToDlmsStr(uint _dt)
		{
			return BitConverter.ToString(dateToDlms(_dt)).Replace("-", "");
		}

		private DateTime buf2Date(byte[] b)
		{
			// Reads the year big-endian and skips byte 4; a wildcard 0xFF field makes the DateTime
			// constructor throw.
			return new DateTime(b[0] * 0x100 + b[1], b[2], b[3], b[5], b[6], b[7]);
		}

		// ЗАПИСЬ
		private void WriteWithAnswer(byte[] data, byte[] startHead = null)
		{
			// Sends with source 16 and destination 1, then parses the reply body from offset 3
			// without recording null values.
			Write_(data, 16, 0x01, startHead);
			var res = GetBuffer(false, 0, null);
			CreateHT(res, false, 3);
		}

		private void Write(byte[] data, byte[] startHead = null)
		{
			Write_(data, 16, 0x01, startHead);
		}

		private void Write_(byte[] data, ushort Src_addr, ushort Dst_addr, byte[] startHead = null)
		{
			// Wrapper header: version 00 01, then source, destination and payload length, each as
			// 2 big-endian bytes. For source 16, destination 1 and 13 payload bytes this gives 00
			// 01 00 10 00 01 00 0D.
			byte[] array = new byte[]
			{
			0x00,
			0x01,
			(byte)(Src_addr >> 8),   (byte) Src_addr,
			(byte)(Dst_addr >> 8),  (byte)  Dst_addr,
			(byte)(data.Length >> 8),(byte) data.Length
			};

			// An optional startHead is placed before the wrapper header.
			var l = startHead != null ? startHead.Length : 0;
			byte[] r = new byte[l + 8 + data.Length];
			if (l > 0) Array.Copy(startHead, r, l);
			Array.Copy(array, 0, r, l, 8);
			Array.Copy(data, 0, r, l + 8, data.Length);

			// A TCP port is written through its stream directly; the frame is dumped before a
			// write error is rethrown.
			if (comPort is NetworkPort)
			{
				try
				{
					(comPort as NetworkPort).tcpClient.GetStream().Write(r, 0, r.Length);
					if (useDump)
						WWErrors.ToConsole(@"S-> " + BitConverter.ToString(r, 0, r.Length));
				}
				catch
				{
					if (useDump)
						WWErrors.ToConsole(@"S-> " + BitConverter.ToString(r, 0, r.Length));
					throw;
				}
			}
			else
			{
				comPort.Write(
				WriteTimeout, 0, r);
			}
		}

		private static ushort Crc16(byte octet, ushort crc)
		{
			// Bit-reflected CRC step with polynomial 0x8408: each input bit is shifted into the
			// top of crc as the low bit drops out, and the polynomial is XOR-ed in when that low
			// bit was 1.
			for (int i = 8; i > 0; i--)
			{
				if (((crc & 0x0001) != 0))
				{
					crc >>= 1;
					if (((octet & 0x01) != 0))
						crc |= 0x8000;
					crc ^= 0x8408;
					octet >>= 1;
				}
				else
				{
					crc >>= 1;
					if (((octet & 0x01) != 0))
						crc |= 0x8000;
					octet >>= 1;
				}
			}
			return crc;
		}

		public static ushort GetCRC16_X25(byte[] packet, int start, int length)
		{
			int i;
			// The start value is the first two bytes inverted, which has the same effect as an
			// initial value of 0xFFFF; length must be at least 2.
			var crc = (ushort)((~packet[1 + start] << 8) | (~packet[0 + start] & 0xFF));

			for (i = 2; i < length; i++)
				crc = Crc16(packet[i + start], crc);

			// Two zero bytes push the last data bits through the register; the result is then
			// inverted and its bytes swapped so the high byte comes first.
			crc = Crc16(0, crc);
			crc = Crc16(0, crc);
			crc = (ushort)(~crc);

			crc = (ushort)((crc >> 8) | (crc << 8));

			return crc;
		}

		/// <summary>
		/// Выбор ключей по SAP
		/// </summary>
		/// <param name="clientSAP"></param>
		/// <param name="serverSAP"></param>
		/// <param name="encKey"></param>
		/// <param name="authKey"></param>
		/// <returns></returns>
		private void GetKeys(int clientSAP, int serverSAP, out byte[] encKey, out byte[] authKey)
		{
			// 18=0x12
			// 16=0x10 Managment (OMNIA)
			if (clientSAP == 0x12 && serverSAP == 1 && Keys.ContainsKey(29) && Keys.ContainsKey(30))
			{
				// Each SAP pair uses a fixed pair of key numbers, and both numbers must be present
				// in Keys; a single MKEYS value fills only 29 and 30, so only client 0x12 with
				// server 1 gets keys.
				encKey = Keys[29];
				authKey = Keys[30];
				return;
			}
			if (clientSAP == 0x12 && serverSAP == 0x10 && Keys.ContainsKey(26) && Keys.ContainsKey(27))
			{
				encKey = Keys[26];
				authKey = Keys[27];
				return;
			}

			// 17=0x11 (OMNIA)
			if (clientSAP == 0x11 && serverSAP == 1 && Keys.ContainsKey(32) && Keys.ContainsKey(33))
			{
				encKey = Keys[32];
				authKey = Keys[33];
				return;
			}

			// Клиент | Сервер
			if (clientSAP == 0x1D && serverSAP == 1 && Keys.ContainsKey(56) && Keys.ContainsKey(57))
			{
				encKey = Keys[56];
				authKey = Keys[57];
				return;
			}

			// Client SAP=19(d)0x13 server SAP=1
			if (clientSAP == 0x13 && serverSAP == 1 && Keys.ContainsKey(44) && Keys.ContainsKey(45))
			{
				encKey = Keys[44];
				authKey = Keys[45];
				return;
			}

			// With no matching pair both keys are null, and decryption in DecodeDlmsApduWithGurux
			// cannot succeed.
			encKey = null;
			authKey = null;
		}

		/// <summary>
		/// Finds the system title and invocation counter, then has the Gurux translator decrypt the
		/// whole APDU and reads the plaintext back out of its XML comment. It returns true and sets
		/// pdu only when decrypted data was found; short input, layout errors and translator
		/// exceptions give false.
		/// </summary>
		private bool DecodeDlmsApduWithGurux(byte[] dlmsApdu,
			byte[] encKey, byte[] authKey,
			out byte[] pdu, out string xml)
		{
			xml = null;
			pdu = null;
			//--- Защищённый APDU (стартует сразу после SystemTitle) ---
			if (dlmsApdu == null || dlmsApdu.Length < 0x28) // 40
			{
				ToLog("APDU too short");
				return false;
			}

			Int32 offset = 0;
			// A leading 0xDB tag is followed by one length byte, so the 8-byte system title starts
			// at offset 2.
			if (dlmsApdu[0] == 0xDB)
				offset = 2;
			var sysTitleLen = 8;
			if (offset + sysTitleLen > dlmsApdu.Length)
			{
				ToLog("No room for SystemTitle");
				return false;
			}

			var systemTitle = dlmsApdu.Skip(offset).Take(sysTitleLen).ToArray();
			offset += sysTitleLen;

			// --- 1. Поиск байта Security Control (0x30) в окне 16 байт ---
			int scOffset = -1;
			// Security control 0x30 means authentication and encryption. It is searched for in the
			// next 16 bytes so that a length field of any size between the title and that byte is
			// skipped.
			for (int i = offset; i < Math.Min(dlmsApdu.Length, offset + 16); i++)
			{
				if (dlmsApdu[i] == 0x30)
				{
					scOffset = i;
					break;
				}
			}
			if (scOffset < 0)
			{
				ToLog("Security control 0x30 not found");
				return false;
			}

			var securityControl = dlmsApdu[scOffset];
			var icPos = scOffset + 1;
			if (icPos + 4 > dlmsApdu.Length)
			{
				ToLog("Not enough bytes for IC");
				return false;
			}

			var invocationCounter = dlmsApdu.Skip(icPos).Take(4).ToArray();
			var cipherStart = icPos + 4;
			// A 12-byte authentication tag is expected at the end, after at least one byte of
			// ciphertext.
			int authTagLen = 12;
			if (cipherStart + 1 + authTagLen > dlmsApdu.Length)
			{
				ToLog("Not enough bytes for cipher+tag");
				return false;
			}

			var cipherTextLen = dlmsApdu.Length - cipherStart - authTagLen;
			var cipherText = dlmsApdu.Skip(cipherStart).Take(cipherTextLen).ToArray();
			var authTag = dlmsApdu.Skip(cipherStart + cipherTextLen).Take(authTagLen).ToArray();

			// --- 2. Формирование IV (12 байт) = System Title + IC ---
			var initVector = new byte[12];
			Buffer.BlockCopy(systemTitle, 0, initVector, 0, 8);
			Buffer.BlockCopy(invocationCounter, 0, initVector, 8, 4);

			ToLog($@"SystemTitle={BitConverter.ToString(systemTitle)}, secCtrl=0x{
				securityControl:X2}, IC={BitConverter.ToString(invocationCounter)}");

			// --- Парсинг XML через GXDLMSTranslator ---
			try
			{
				// The translator is given the same title as client and server title, because the
				// pushed APDU carries only the meter's own title.
				var translator = new GXDLMSTranslator(Gurux.DLMS.Enums.TranslatorOutputType.SimpleXml);
				translator.SecuritySuite = SecuritySuite.Suite0;
				translator.Security = Gurux.DLMS.Enums.Security.AuthenticationEncryption;
				translator.SystemTitle = systemTitle;
				translator.ServerSystemTitle = systemTitle;
				translator.BlockCipherKey = encKey;
				translator.AuthenticationKey = authKey;


				var invBytes = BitConverter.ToUInt32(Enumerable.Reverse(invocationCounter).ToArray(), 0);
				translator.InvocationCounter = invBytes;
				translator.InvocationCounter = 0;
				translator.Comments = true;
				translator.Hex = false;

				// Превращаем весь APDU 
				xml = translator.PduToXml(dlmsApdu); // требует для корректной расшифровки ServerSystemTitle => SerialNubmer
				// The translator writes the plaintext as hex inside a comment; the 19 characters
				// of the marker are skipped, and the text up to the next '<' is taken.
				var dataPos = xml.IndexOf("<!-- Decrypt data: ");
				if (dataPos > 0)
				{
					dataPos += 19;
					var epos = xml.IndexOf("<", dataPos);
					if (epos > dataPos)
					{
						var sdata = xml.Substring(dataPos, epos - dataPos).TrimEnd(' ', '\r', '\n', '\t');
						pdu = Hex(sdata);

						ToLog("", false);
						LogRaw(pdu, " -- DECRYPTED DATA --");
						// The plaintext is translated a second time so that the log shows readable
						// XML.
						xml = translator.PduToXml(pdu);
						ToLog(xml, false, "\n");
						ToLog("***************************", false);

						ToLog("", false);

						// The title is stored so that later outgoing messages are encrypted under
						// it.
						SystemTitle = systemTitle;
						return true;
					}
				}
			}
			catch (ArgumentException) { }
			catch (Exception ex)
			{
				ToLog("Gurux exception: " + ex.Message);
			}
			return false;
		}

		private static string GetBlockKey(string addr, int port, CoAP.Message msg)
		{
			// Telecontrol options
			int Client_SAP = 0;
			int Server_SAP = 0;
			foreach (CoAP.Option option in msg.GetOptions())
			{
				if ((int)option.Type == 65005)
					Server_SAP = option.IntValue;
				else if ((int)option.Type == 65003)
					Client_SAP = option.IntValue;

			}

			// The key has the form host:port_server_client, so blocks from one source and SAP pair
			// land in one list; a missing SAP option is written as 0.
			return $"{addr}:{port}_{Server_SAP}_{Client_SAP}";
		}

		/// <summary>
		/// Упаковывает DLMS NPDU в CoAP UDP-пакет.
		/// </summary>
		/// <param name="mid">Message ID (двубайтовый)</param>
		/// <param name="token">1-байтовый Token</param>
		/// <param name="inc">Invocation counter</param>
		/// <param name="clientSAP"></param>
		/// <param name="serverSAP"></param>
		/// <param name="pdu">Данные DLMS</param>
		/// <returns></returns>
		private byte[] CreateCoAP_DLMS_Message(int mid, byte token, uint inc, int clientSAP, int serverSAP,  byte[] pdu)
		{
			
			try
			{
				// 
				if (pdu == null || pdu.Length < 3)
					return null;

				// The message always has one token byte and four private options: the two SAP
				// options and two constant options, 65001 set to 1 and 65007 set to 0.
				var requestND = new CoAP.Request(CoAP.Method.POST);
				{
					requestND.ID = mid;
					requestND.Token = new byte[] { token };
					requestND.AddOption(CoAP.Option.Create((CoAP.OptionType)(65000 + 1), 1));
					// 123 = 0x7b
					requestND.AddOption(CoAP.Option.Create((CoAP.OptionType)(65000 + 3), (byte)(clientSAP)));
					// 125 = 0x7D
					requestND.AddOption(CoAP.Option.Create((CoAP.OptionType)(65000 + 5), (byte)(serverSAP)));

					requestND.AddOption(CoAP.Option.Create((CoAP.OptionType)(65000 + 7), 0));
				}

				// The pdu layout is: byte 0 is the command, byte 1 is the command type, bits 7-6
				// of byte 2 both set mean high priority, and the body starts at byte 3.
				var command = (Gurux.DLMS.Command)pdu[0];
				byte info = pdu[1];
				var priority = (pdu[2] & 0xC0) == 0xC0 ? Priority.High : Priority.Normal;

				// A new WRAPPER-interface client is built for each message, so keys, title and
				// invocation counter are taken from the current state.
				var _gxClient = new Gurux.DLMS.Secure.GXDLMSSecureClient(true, clientSAP, serverSAP,
					Gurux.DLMS.Enums.Authentication.HighGMAC, null, Gurux.DLMS.Enums.InterfaceType.WRAPPER)
				{
					Ciphering =
					{
						SecuritySuite = SecuritySuite.Suite0,
						Security = Gurux.DLMS.Enums.Security.AuthenticationEncryption
					}
				};
				byte[] encKey, authKey;
				GetKeys(clientSAP, serverSAP, out encKey, out authKey);

				_gxClient.Ciphering.BlockCipherKey = encKey;
				_gxClient.Ciphering.AuthenticationKey = authKey;
				// A fixed fallback title is used when SystemTitle is null.
				_gxClient.Ciphering.SystemTitle = SystemTitle ?? Hex("4B 41 4D 45 02 2E 74 8A");
				_gxClient.Ciphering.InvocationCounter = inc;

				_gxClient.Settings.CommandType = info;
				_gxClient.Settings.Priority = priority;
				_gxClient.InterfaceType = Gurux.DLMS.Enums.InterfaceType.WRAPPER;
				_gxClient.ServerSystemTitle = _gxClient.Ciphering.SystemTitle;
				var data = _gxClient.CustomFrameRequest(command, new GXByteBuffer(pdu.Skip(3).ToArray()));
				// Only the first frame is used, and its 8-byte wrapper header is removed because
				// CoAP carries the APDU itself.
				var data1 = data?[0].Skip(8).ToArray();
				requestND.SetPayload(data1, ContentType);
				var encoderND = CoAP.Spec.RFC7252.NewMessageEncoder();

				var result = encoderND.Encode(requestND);
				return result;
			}
			catch (Exception ex)
			{

			}
			// Returns null on a pdu shorter than 3 bytes or on any exception.
			return null;
		}

		private static int getMID()
		{
			return _mid++;
		}

		private static uint getInc()
		{
			return _inc++;
		}

		private static byte[] Hex(string s)
		{
			return HexToBytes(s);
		}

		private void ToLog(string msg, bool toConsole = true, string direction = null, bool tolog = true)
		{
			// Log output goes to the console only when both tolog and useDump are set, with
			// direction placed as a prefix.
			if (tolog && useDump)
			{
				msg = (direction ?? "") + msg;
				WWErrors.ToConsole(msg);
			}
		}

		private void LogRaw(byte[] data, string dir = null)
		{
			// Bytes are written as dash-separated hex.
			ToLog(BitConverter.ToString(data), false, dir);
		}

		private GXReplyData ReadObis(string obis, ObjectType classId, int attr, bool delSystemTitle = true,
			uint dtFrom = 0, uint dtTo = 0, eSetType tp = eSetType.None, object param = null)
		{
			return new GXReplyData();
		}


	}
}
