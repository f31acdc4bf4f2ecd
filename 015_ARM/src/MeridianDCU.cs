/*
 * Reads a data concentrator and the meters behind it over DLMS, framed either with an 8-byte
 * wrapper header or as HDLC frames; the ModemStr setting picks the framing. Every Load* method
 * first calls HandShake, which sets up the link, sends the association request, learns the unit's
 * serial and fills Channels (database meters linked to this unit) and MeterList (meters the unit
 * knows). Each request goes out through Write, and GetBuffer joins multi-frame and multi-block
 * replies. CreateHT flattens each reply into HT by position, and the decoded values become
 * stored-procedure calls run through ExecSqls. HT, the sequence counters, MeterList and Channels
 * are shared by all methods, so requests must run one after another.
 */
#region Using Directives

using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Text;

#endregion

namespace ARM
{
	/// <summary>
	/// One instance serves one concentrator row. All its per-connection state lives in the fields
	/// below and is reused across calls.
	/// </summary>
	public class MeridianDCU : MeterDevice
	{
		/// <summary>
		/// Receive sequence counter N(R) for HDLC framing. GetBuffer raises it for every
		/// information frame received, and SFrame and IFrameToServer shift it into their control
		/// bytes.
		/// </summary>
		private byte nRClient;
		/// <summary>
		/// Send sequence counter N(S). IFrameToServer reads it and advances it for every
		/// information frame sent.
		/// </summary>
		private byte nSClient;
		/// <summary>
		/// Sent as a single byte through Write by Close.
		/// </summary>
		const byte DISC = 0x53;
		/// <summary>
		/// Client address byte written after the four server address bytes in every HDLC header.
		/// </summary>
		byte ClientLVL = 0x43;

		/// <summary>
		/// HandShake compares this with the single control byte that GetBuffer returns for an
		/// unnumbered frame.
		/// </summary>
		const byte UA = 0x73;
		const byte SNRM = 0x93;

		/// <summary>
		/// The setter keeps the counter in 0..7: incrementing from 7 stores 8, which is reset to 0.
		/// SFrame reads the backing field directly.
		/// </summary>
		byte NRClient
		{
			get { return nRClient; }
			set
			{
				nRClient = value;
                if (nRClient == 8)
                    nRClient = 0;
            }
		}

		/// <summary>
		/// Wraps at 8 like NRClient. IFrameToServer uses NSClient++, so the getter value goes into
		/// the frame and the wrapped value is stored.
		/// </summary>
		byte NSClient
		{
			get { return nSClient; }
			set
			{
				nSClient = value;
                if (nSClient == 8)
                    nSClient = 0;
            }
		}

		/// <summary>
		/// Filled by the constructor once the password is known. HandShake sends it after the link
		/// is set up.
		/// </summary>
		byte[] Association_Req = new byte[] {};

		/// <summary>
		/// Decoded reply values keyed 0, 1, 2… in stream order. CreateHT clears and refills it on
		/// every reply, so each caller reads what it needs before sending the next request.
		/// </summary>
		readonly Hashtable HT = new Hashtable();
		/// <summary>
		/// Stays true until a handshake finds at least one channel. It gates the software-version
		/// query and the one-time loading of channels and meter list.
		/// </summary>
		bool first = true;
		/// <summary>
		/// Starts true. ModemStr tokens can switch it, and it then selects the framing in Write_,
		/// GetBuffer, AddStartStopFlag and DLMSCrcBuf.
		/// </summary>
		private bool NoHdlc = true;

		/// <summary>
		/// Server address placed, high byte first, into every HDLC header built by HandShake and
		/// CreateHeader.
		/// </summary>
		int iCall;
		/// <summary>
		/// Addresses written into the wrapper header by Write. Both start at 0x10.
		/// </summary>
		ushort SourceAddr = 0x10;
		ushort DestinationAddr = 0x10;
		/// <summary>
		/// Set from the AUTO_METER_LIST parameter. When true, HandShake reads the unit's meter list
		/// and adds unknown meters to the database.
		/// </summary>
		readonly bool AutoAddMeters;

		/// <summary>
		/// Meters reported by the unit or built from Channels. The profile, archive, quality and
		/// event readers skip any channel whose serial is not a suffix of some entry's Serial.
		/// </summary>
		readonly System.Collections.Generic.List<sMeter> MeterList = new System.Collections.Generic.List<sMeter>();
		/// <summary>
		/// A value type: reading an element of MeterList yields a copy. Changes persist only when
		/// written back with MeterList[i] = meter, as GetRelayState and HandleMeterList do.
		/// </summary>
		struct sMeter
		{
			public string Serial;
			public eMeridianMeterType mType;
			/// <summary>
			/// Intervals taken from positions i+3..i+6 of a meter-list record. When built from a
			/// channel, all four get the channel period.
			/// </summary>
			public ushort intP, intPr, intQ, intQr;
			public DateTime DtStart;

			public int Id;
			/// <summary>
			/// Null means the relay state is unknown; GetRelayState sets it from a reply.
			/// </summary>
			public bool? relayState;

			/// <summary>
			/// Used by AddNewMeter to find the matching sp_grcom row.
			/// </summary>
			public int Interval
			{
				get { return intP; }
			}

			public string Name
			{
				get { return Serial; }
			}
		}

		/// <summary>
		/// Null until loadChannels first runs. Later calls clear and refill the same list.
		/// </summary>
		ArrayList Channels;
		/// <summary>
		/// One database meter linked to this concentrator, as read by loadChannels.
		/// </summary>
		class Channel
		{
			public int idSlaveFider;
			public int idSlaveMeter;
			public ulong serial;
			public byte type;
			/// <summary>
			/// Holds 15 when the database column is "0".
			/// </summary>
			public int drMeter;
			public int period;
			/// <summary>
			/// The need* flags decide which Load* methods read this meter. Each is true when no
			/// extra-parameter row exists or that row is active.
			/// </summary>
			public bool needAU;
			public bool needGR;
			public bool needSOB;
			public bool needParam;
			public bool needCurDay;
		}

		/// <summary>
		/// Reads settings from the configuration row. Any exception inside the try block is
		/// swallowed, leaving later fields at their defaults.
		/// </summary>
		public MeridianDCU(IDataReader myRead, Connect con)
			: base(myRead, con)
		{
			deviceType = 1;

			capt = ARM.Properties.CommonResource.cUSPD  + " " + myRead["serial"];

			try
			{
				// An empty password falls back to a default. Otherwise the value is trimmed and
				// left-padded with '0' to eight characters, so "123" becomes "00000123".
				string passwd = myRead["passw"].ToString();
				if (passwd == "")
				{
					password = "12345678";
				}
				else
				{
					password = passwd.Trim().PadLeft(8, '0');
				}
				// The first eight password characters are cast to bytes and placed at fixed
				// positions inside the request. A longer password only contributes its first eight
				// characters.
				Association_Req = new byte[] {
						0x60, 0x36,
						0xA1, 0x09,
				        0x06, 0x07, 0x60, 0x85, 0x74, 0x05, 0x08, 0x01, 0x01,
						0x8A, 0x02, 0x07, 0x80,
						0x8B, 0x07, 0x60, 0x85, 0x74, 0x05, 0x08, 0x02,
						0x01,
						0xAC, 0x0A, 0x80, 0x08,
						(byte)password[0],
						(byte)password[1],
						(byte)password[2],
						(byte)password[3],
						(byte)password[4],
						(byte)password[5],
						(byte)password[6],
						(byte)password[7],
						0xBE, 0x10, 0x04, 0x0E, 0x01, 0x00, 0x00, 0x00, 0x06, 0x5F, 0x1F, 0x04,
						0x00, 0x00, 0x7E, 0x1F, 0x04, 0xB0};
				// Without a call number, the meter serial serves as nCall.
				if (myRead["callnum"].ToString() == "")
				{
					nCall = myRead["serial"].ToString();
					int ic;
					int.TryParse(nCall.Substring(nCall.Length - 4), out ic);
				}
				else
				{
					nCall = myRead["callnum"].ToString();
					int ic;
					int.TryParse(nCall, out ic);
				}
				// On a little-endian host BitConverter reads these bytes as 0x00000117. HandShake
				// and CreateHeader then emit them high byte first: 00 00 01 17.
				byte[] b = new byte[] { 0x17, 0x01, 0x00, 0x00 }; //23 /1
				iCall = BitConverter.ToInt32(b, 0);
				Capt = "DCU " + myRead["serial"];
				// A serial that fails to parse leaves MeterSerial at 0, which makes HandShake
				// derive it from the unit.
				UInt64.TryParse(myRead["serial"].ToString(), out MeterSerial);

                // A network port gets a reopen count of 0. HandShake closes and reopens it itself
                // between attempts.
                if (this.comPort is NetworkPort || this.comPort is FilePort)
                {
                    if (this.comPort is NetworkPort)
                        (comPort as NetworkPort).SetReopenCount(0);
                }

                // Tokens are compared case-insensitively and later tokens override earlier ones,
                // so "hdlc nohdlc" ends with NoHdlc true. "notime" clears useTimeRequest.
                string[] flags = myRead["ModemStr"].ToString().Split(" ".ToCharArray(),
                    StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < flags.Length; i++)
                {
                    if (flags[i].ToLower() == "nohdlc")
                        NoHdlc = true;
                    if (flags[i].ToLower() == "hdlc")
                        NoHdlc = false;
                    if (flags[i].ToLower() == "notime")
                        useTimeRequest = false;
                }

				if (MeterParam.ContainsKey("AUTO_METER_LIST") && MeterParam["AUTO_METER_LIST"].ToString() == "1")
					AutoAddMeters = true;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Marker that CreateHT stores for null-typed items when asked to, so positions in HT stay
		/// aligned.
		/// </summary>
		ulong NO_DATA = ulong.MaxValue;

		/// <summary>
		/// Sends a payload with the default wrapper addresses.
		/// </summary>
		void Write(byte[] data)
		{
			Write_(data, SourceAddr, DestinationAddr);
		}

		/// <summary>
		/// Wrapper mode prepends an 8-byte header and writes at once. HDLC mode wraps the payload
		/// in an information frame with checksum and flags.
		/// </summary>
		void Write_(byte[] data, ushort sourceAddr, ushort destinationAddr)
		{
			byte[] bufferNoHDLC;
			byte[] buffer;
			if (NoHdlc)
			{
				// Version bytes 00 01, then source, destination and payload length, each as two
				// bytes high first. A 13-byte payload with both addresses 0x10 gives 00 01 00 10
				// 00 10 00 0D, and 21 bytes are written.
				byte[] header = new byte[]
				{
					0x00, 0x01,
					(byte)(sourceAddr >> 8), (byte)sourceAddr,
					(byte)(destinationAddr >> 8), (byte)destinationAddr,
					(byte)(data.Length >> 8), (byte)data.Length,
				};
				bufferNoHDLC = new byte[data.Length + header.Length];
				Array.Copy(header, bufferNoHDLC, header.Length);
				Array.Copy(data, 0, bufferNoHDLC, header.Length, data.Length);
				comPort.Write(WriteTimeout, DelayHD, bufferNoHDLC);
				return;
			}

			// The three leading bytes go before the payload. FunctionWithData then adds the header
			// with the next send sequence number and a checksum, and AddStartStopFlag adds the
			// 0x7E flags.
			System.Collections.Generic.List<byte> _buffer = new System.Collections.Generic.List<byte>();
			_buffer.AddRange(new byte[]
				    {
				        0xE6, 0xE6, 0x00
				    });
			_buffer.AddRange(data);
			buffer = AddStartStopFlag(FunctionWithData(iCall, IFrameToServer(true), _buffer.ToArray()));
			comPort.Write(WriteTimeout, DelayHD, buffer);
		}

		/// <summary>
		/// Shift-register step for one byte. Its bits enter the top of the register
		/// least-significant first, and the register is XORed with 0x8408 whenever a 1 bit is
		/// shifted out of the bottom.
		/// </summary>
		static ushort Crc16(byte octet, ushort crc)
		{
			for (int iCntTmp = 8; iCntTmp > 0; iCntTmp--)
			{
				if ((crc & 0x0001) != 0)
				{
					crc >>= 1;
					if ((octet & 0x0001) != 0)
						crc |= unchecked((ushort)0x8000);
					crc ^= unchecked((ushort)0x8408);
					octet >>= 1;
				}
				else
				{
					crc >>= 1;
					if ((octet & 0x0001) > 0)
						crc |= unchecked((ushort)0x8000);
					octet >>= 1;
				}
			}
			return crc;
		}

		/// <summary>
		/// X.25-style CRC over length bytes starting at start. It uses the register form: seed from
		/// the first two bytes, feed the rest, then flush.
		/// </summary>
		public static ushort GetCRC16_X25(byte[] packet, int start, int length)
		{
			ushort uiCrc;
			int i;

			// Seeds the register with the complements of the first two bytes, the second in the
			// high half, instead of feeding them through Crc16. The loop therefore starts at index
			// 2.
			uiCrc = (ushort)(((~(packet[1 + start])) << 8) | ((~(packet[0 + start])) & 0xff));
			for (i = 2; i < length; i++)
			{
				uiCrc = Crc16(packet[i + start], uiCrc);
			}

			// Two zero bytes push the last data bits through the register before the result is
			// complemented.
			uiCrc = Crc16(0x00, uiCrc);
			uiCrc = Crc16(0x00, uiCrc);
			uiCrc = (ushort)~uiCrc;

			// Swaps the two bytes of the result, so 0x1234 becomes 0x3412.
			Int16 tempByte = (Int16)((uiCrc & 0xff00) >> 8);
			uiCrc = (UInt16)((uiCrc << 8) | tempByte);
			return uiCrc;
		}

		/// <summary>
		/// Tries up to repeat times to open a session. On success it sets the base handshake flag
		/// and loads channels and meters once. Every Load* method calls it first.
		/// </summary>
		public override void HandShake(int repeat)
		{
			int num = 0;
			try
			{
				// Returns at once when the session is already open, so consecutive Load* calls
				// share one session.
				if (handshake) return;

				while (num < repeat)
				{
					// A new link starts both sequence counters at zero, so they are reset on every
					// attempt.
					NSClient = 0;
					NRClient = 0;
					// Retries on a network port reconnect the socket before sending again.
					if (num > 0 && comPort is NetworkPort)
					{
						comPort.Close();
						System.Threading.Thread.Sleep(100);
						comPort.Open();
					}

					byte[] CallData = BitConverter.GetBytes(iCall);
					// SNRM frame: A0 0A format bytes, the four address bytes high first, the
					// client byte and the SNRM control byte. In HDLC mode a checksum and flags are
					// added below.
					byte[] buffer2, buffer = new byte[] { 0xA0, 0x0A, CallData[3], CallData[2], CallData[1], CallData[0], ClientLVL, SNRM };

					// Only HDLC mode sets up a link first. Wrapper mode goes straight to the
					// association request.
					if (!NoHdlc)
					{
						buffer = AddStartStopFlag(DlmsUtils.DLMSCrcBuf(buffer));

						comPort.Write(WriteTimeout, DelayHD, buffer);

						try
						{
							// With isHS true, GetBuffer does not resend on a read failure, and an
							// unnumbered reply comes back as its one control byte.
							buffer2 = GetBuffer(true, 0, null);
						}
						catch
						{
							num++;
							continue;
						}

						// Any control byte other than UA counts as a failed attempt.
						if (buffer2[0] != UA)
						{
							num++;
							continue;
						}
					}

					// Association request built in the constructor, sent through Write with the
					// current framing.
					Write(Association_Req);

					try
					{
						buffer2 = GetBuffer(false, 0, null);
						// A reply shorter than 40 bytes is treated like a read failure.
						if (buffer2.Length < 40)
							throw new NoMessageException();
					}
					catch (Exception ex)
					{
						// In remote-command mode a failed association ends HandShake at once, with
						// handshake still false and no retry.
						if (UseRemoteCommand)
							return;

						num++;
						continue;
					}

					// Remote-command mode builds MeterList straight from the database channels and
					// skips the serial, version and meter-list queries. A channel type of 104 is
					// kept; any other type becomes 105.
					if (UseRemoteCommand)
					{
						loadChannels();
						foreach (Channel channel in Channels)
						{
							MeterList.Add(new sMeter()
							{
								Id = -1,
								Serial = channel.serial.ToString(),
								intP = (UInt16)channel.period,
								intPr = (UInt16)channel.period,
								intQ = (UInt16)channel.period,
								intQr = (UInt16)channel.period,
								DtStart = DateTime.Today,
								mType = (eMeridianMeterType)((channel.type == 104) ? 104 : 105)
							});
						}

						handshake = true;
						return;
					}

					// Derives the unit serial: the part of the version text after its first ten
					// characters is parsed as a number, joined in hex with the MAC attribute
					// value, and the result is parsed as decimal. For example, 4660 and 0x5678
					// give "1234"+"5678" = 12345678. Any failure leaves MeterSerial at 0.
					if (MeterSerial == 0)
					{
						try
						{
							Write(CreateQueryData(1, 2, "0.0.42.0.0.255")); //Version DCU
							buffer2 = GetBuffer(false, 0, null);
							CreateHT(buffer2, false);
							if (HT.Count > 0)
							{
								string st = Encoding.ASCII.GetString((byte[])HT[0]);

								Write(CreateQueryData(23, 9, "0.0.22.0.0.255")); //Ethernet Plate Ethernet MAC Address
								buffer2 = GetBuffer(false, 0, null);
								CreateHT(buffer2, false);
								if (HT.Count > 0)
								{
									ushort st1 = UInt16.Parse(st.Substring(10));
									ushort st2 = (ushort)HT[0];
									MeterSerial = UInt64.Parse(st1.ToString("X4") + st2.ToString("X4"));
									WWErrors.ToConsole(ARM.Properties.CommonResource.logMeterSerial.Trim() + " " + MeterSerial.ToString(), this);
								}
							}
						}
						catch
						{
						}
					}

					// Logs the software version on the first session only.
					if (first)
					{
						Write(CreateQueryData(1, 2, "0.0.96.1.9.255"));
						buffer2 = GetBuffer(false, 0, null);
						CreateHT(buffer2, false);
						if (HT.Count > 0)
						{
							string st = Encoding.ASCII.GetString((byte[])HT[0]);
							WWErrors.ToConsole("DCU SW version = " + st, new object[0]);
						}
					}

					// Set before channels are loaded; cleared again below when no channel is
					// found.
					handshake = true;
					if (first && handshake)
					{
						try
						{

							// Reads the unit's meter list, writes unknown meters to the database,
							// then loads channels so the new rows are included.
							if (AutoAddMeters)
							{
								WWErrors.ToConsole(ARM.Properties.CommonResource.logAutoMeterListUpdate, new object[] { });
								if (GetMetersList())
								{
									HandleMeterList();
									loadChannels();
								}
							}
							else
							{
								// Without auto-add, MeterList is built from the channels only when
								// the unit's list was never filled.
								loadChannels();
								if (MeterList.Count == 0)
								{
									foreach (Channel channel in Channels)
									{
										MeterList.Add(new sMeter()
										{
											Id = -1,
											Serial = channel.serial.ToString(),
											intP = (UInt16)channel.period,
											intPr = (UInt16)channel.period,
											intQ = (UInt16)channel.period,
											intQr = (UInt16)channel.period,
											DtStart = DateTime.Today,
											mType = (eMeridianMeterType)((channel.type == 104) ? 104 : 105)
										});
									}
								}
							}
						}
						catch (Exception)
						{
						}
					}

					// With no channels, handshake is cleared, so the Load* methods return without
					// sending requests.
					if (Channels == null || Channels.Count == 0)
					{
						WWErrors.ToConsole(ARM.Properties.CommonResource.logNoMeterForReq, new object[] { });
						handshake = false;
						break;
					}

					// Only a session that found channels clears first. Until then the one-time
					// steps repeat on each handshake.
					first = false;
					break;
				}
			}
			catch (Exception ex)
			{
				// An exception escaping the steps above ends HandShake. The loop is not
				// re-entered, and handshake keeps its last value.
				num++;
			}
		}

		/// <summary>
		/// Bits 9 and 10 of the type word select the kind: t = 0x0400 gives (0x0400 &amp; 0x0600)
		/// &gt;&gt; 9 = 2, which is LTE. A value of 1 is SOE; 0 and 3 are UNKNOWN.
		/// </summary>
		eMeridianMeterType getmType(UInt16 t)
		{
			int h = (t & (3 << 9)) >> 9;
			if (h == 1)
				return eMeridianMeterType.SOE;
			if (h == 2)
				return eMeridianMeterType.LTE;
			return eMeridianMeterType.UNKNOWN;
		}

		/// <summary>
		/// Queries the unit only when MeterList is empty. Each meter record spans ten HT entries:
		/// serial bytes, a byte, the type word and four intervals at offsets 3..6.
		/// </summary>
		bool GetMetersList()
		{
			if (MeterList.Count <= 0)
			{
				if (useDump)
				{
					WWErrors.ToConsole("Get meters list...", new object[] { });
				}

				Write(CreateQueryData(1, 2, "0.0.96.54.1.255"));
				try
				{
					byte[] buffer2 = GetBuffer(false, 0, null);
					CreateHT(buffer2, false);
					// Fewer than ten decoded values cannot hold one record, so the list stays
					// empty.
					if (HT.Count >= 10)
					{
						MeterList.Clear();
						for (int i = 0; i < HT.Count; i += 10)
						{
							// A record is taken only if its first entry is a byte array and its
							// second a byte; otherwise that 10-entry block is skipped.
							if (HT[i] is byte[] && HT[i + 1] is byte)
							{
								string serial = Encoding.ASCII.GetString((byte[])HT[i]);
								if (!string.IsNullOrEmpty(serial))
								{
									// HT[i+2] must be a UInt16 for this cast; a mismatch throws,
									// is logged below and makes the method return false.
									eMeridianMeterType mType = getmType((UInt16)HT[i + 2]);
									MeterList.Add(new sMeter()
									{
										Id = -1,
										Serial = serial,
										mType = mType,
										intP = (UInt16)HT[i + 3],
										intPr = (UInt16)HT[i + 4],
										intQ = (UInt16)HT[i + 5],
										intQr = (UInt16)HT[i + 6],
										DtStart = DateTime.Today,
									});
								}
							}
						}
						if (useDump)
						{
							WWErrors.ToConsole("Meters count={0}", new object[] { MeterList.Count });
						}
					}
				}
				catch (Exception ex)
				{
					WWErrors.ToConsole("GetMetersList exception: {0}", new object[] { ex.Message });
					return false;
				}
			}
			// Also returns true without any query when the list was filled earlier.
			return MeterList.Count > 0;
		}

		/// <summary>
		/// Rebuilds Channels from the database for this concentrator's fider, ordered by channel.
		/// On error the list keeps whatever rows were read before the failure.
		/// </summary>
		void loadChannels()
		{
			if (Channels == null)
				Channels = new ArrayList();
			else
				Channels.Clear();

			try
			{
				// Each left join reads one extra-parameter table for this port. coalesce(...,1)
				// turns a missing row into 1, so reading is on unless explicitly disabled.
				// needParam is set when table 4 or table 7 is active.
				string cmd = @"select l.*, m.serial, m.idSchet, m.idTypeSchet, m.drmeter, gr.value as periodgr, "
                    + @"coalesce(p1.active, 1) as needAU, coalesce(p2.active, 1) as needGR, coalesce(p3.active, 1) as needSOB, coalesce(p4.active, 1) as needParam, "
                    + @"coalesce(p7.active, 1) as needParam2, coalesce(p5.active, 1) as needCurDay from t_FiderLink l, sp_grcom gr, t_schet m "
                    + @"left join t_schetextparam p1 on m.idschet=p1.idschet and p1.idtable=1 and p1.idport= " + PortID.ToString()
                    + @" left join t_schetextparam p2 on m.idschet=p2.idschet and p2.idtable=2 and p2.idport= " + PortID.ToString()
                    + @" left join t_schetextparam p3 on m.idschet=p3.idschet and p3.idtable=3 and p3.idport= " + PortID.ToString()
                    + @" left join t_schetextparam p4 on m.idschet=p4.idschet and p4.idtable=4 and p4.idport= " + PortID.ToString()
                    + @" left join t_schetextparam p5 on m.idschet=p5.idschet and p5.idtable=5 and p5.idport= " + PortID.ToString()
                    + @" left join t_schetextparam p7 on m.idschet=p7.idschet and p7.idtable=7 and p7.idport= " + PortID.ToString()
                    + @" where l.idSlave=m.idFiders and m.dt_end is null and m.idgrcom=gr.idgrcom and l.idMaster=" + idFider.ToString();

				// With sub-devices configured, only meters in SubDevicesString are linked.
				if (SubDevices != null && SubDevices.Count > 0)
					cmd += @" and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";

				cmd += @" order by channel";

				if (useDump) WWErrors.ToConsole(ARM.Properties.CommonResource.logCreateMeterList, this);
				IDataReader myRead = null;
				DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
				try
				{
					myRead = SQLQuery.Select(cmd, DBToolKit.sqlConn, true);
					while (myRead.Read())
					{
						Channel ch = new Channel()
						{
							idSlaveFider = Convert.ToInt32(myRead["idSlave"]),
							idSlaveMeter = Convert.ToInt32(myRead["idSchet"]),
							serial = ulong.Parse(myRead["serial"].ToString()),
							type = byte.Parse(myRead["idTypeSchet"].ToString()),
							drMeter = myRead["drmeter"].ToString() == "0" ? 15 : int.Parse(myRead["drmeter"].ToString()),
							period = int.Parse(myRead["periodgr"].ToString()),
							needAU = myRead["needAU"].ToString() == "1",
							needGR = myRead["needGR"].ToString() == "1",
							needSOB = myRead["needSOB"].ToString() == "1",
							needParam = myRead["needParam"].ToString() == "1" || myRead["needParam2"].ToString() == "1",
							needCurDay = myRead["needCurDay"].ToString() == "1"
						};
						Channels.Add(ch);
					}
					myRead.Close();
				}
				finally
				{
					// Closes the reader even when a row conversion throws.
					if (myRead != null && myRead.IsClosed == false) myRead.Close();
				}
				if (Config.Instance.useDump_)
				{
					WWErrors.ToConsole(string.Format(ARM.Properties.CommonResource.logMeterSelected, Channels.Count), this);
				}
			}
			catch (Exception Ex)
			{

				// Errors are logged, not rethrown, so HandShake then sees Channels as loaded so
				// far, possibly empty.
				WWErrors.ToConsole(ARM.Properties.CommonResource.logErrorMeterListCreate, Ex);
			}
		}

		/// <summary>
		/// Returns the device clock, or DateTime.MinValue when the reply has an unexpected shape.
		/// In remote mode the request is addressed through a meter's serial.
		/// </summary>
		public override DateTime GetTime()
		{
			DateTime retval = DateTime.MinValue;
			// The reply for the first listed meter decides the result. An empty MeterList returns
			// MinValue without sending anything.
			if (UseRemoteCommand)
			{
				for (int i = 0; i < MeterList.Count; i++)
				{
					sMeter meter = MeterList[i];
					System.Collections.Generic.List<byte> _buf = new System.Collections.Generic.List<byte>();
					_buf.AddRange(new byte[]
					{
						0xC3, 0x01, 0x81, 0x00, 0x01, 0x00, 0x00, 0x60, 0x32, 0x00, 0xFF, 0x87, 0x01, 0x09, 0x19, 
					});
					// Serials are padded to twelve ASCII digits, so "123" is sent as
					// "000000000123".
					byte[] serialBytes = Encoding.ASCII.GetBytes(meter.Serial.PadLeft(12, '0'));
					_buf.AddRange(serialBytes);
					_buf.AddRange(new byte[]
					{
						0xC0, 0x01, 0x81, 0x00, 0x08, 0x00, 0x00, 0x01, 0x00, 0x00, 0xFF, 0x02, 0x00
					});
					Write(_buf.ToArray());
					byte[] buffer = GetBuffer(false, 30000, null);
					// Only a 34-byte reply is decoded, with the date-time read from offset 22.
					if (buffer.Length == 34)
					{
						retval = GetDT(retval, 22, buffer);
					}
					return retval;
				}
				return retval;
			}

			try
			{
				HandShake(Repeat);

				// Reads attribute 2 of class 8 at 0.0.1.0.0.255.
				byte[] cmd = CreateQueryData(8, 2, "0.0.1.0.0.255");
				Write(cmd);
				// Passing cmd lets GetBuffer resend the request once if the first read fails.
				byte[] buffer = GetBuffer(false, 0, cmd);

				CreateHT(buffer, false);

				// The reply must decode to exactly one value, the 12-byte date-time.
				if (HT.Count == 1)
				{
					retval = GetDT(retval, (byte[])HT[0]);
				}
			}
			catch (Exception Ex)
			{
				throw WWErrors.CatchException(Ex, true, true, Capt + ": " + ARM.Properties.CommonResource.logUspdRequestTimeReadError);
			}

			return retval;
		}

		/// <summary>
		/// Writes newTime to the device clock and throws when no success code comes back.
		/// </summary>
		public override void SetTime(DateTime newTime)
		{
			try
			{
				DateTime currDT = newTime;
				byte[] dt = new byte[12];
				WWErrors.ToConsole("SetTime: newtime=" + currDT.ToString(), new object[0]);
				// DateToBytes fills twelve bytes, but only the first eight (date, weekday, time)
				// go into the command. The last four bytes are fixed.
				DateToBytes(dt, 0, currDT);
				byte[] cmd = new byte[] {
					0xC1, 0x01, 0x81, 0x00, 0x08, 0x00, 0x00, 0x01, 0x00, 0x00, 0xFF, 0x02, 0x00, 0x09, 0x0C,
					 dt[0],
					 dt[1],
					 dt[2],
					 dt[3],
					 dt[4],
					 dt[5],
					 dt[6],
					 dt[7],
					0x00,0x80,0x00,0x00
				};
				// Remote mode tries the meters in list order and stops at the first one that
				// reports success.
				if (UseRemoteCommand)
				{
					for (int i = 0; i < MeterList.Count; i++)
					{
						sMeter meter = MeterList[i];
						System.Collections.Generic.List<byte> _buf = new System.Collections.Generic.List<byte>();
						_buf.AddRange(new byte[]
						{
							0xC3, 0x01, 0x81, 0x00, 0x01, 0x00, 0x00, 0x60, 0x32, 0x00, 0xFF, 0x87, 0x01, 0x09, 0x19, 
						});
						byte[] serialBytes = Encoding.ASCII.GetBytes(meter.Serial.PadLeft(12, '0'));
						_buf.AddRange(serialBytes);
						_buf.AddRange(cmd);
						Write(_buf.ToArray());
						byte[] buffer = GetBuffer(false, 30000, null);
						// Success is a 20-byte reply whose last byte is 0.
						if (buffer.Length == 20)
						{
							byte res = buffer[19];
							if (res == 0)  // success(0)
							{
								return;
							}
						}
					}
				}
				else
				{
					// Direct mode expects a one-byte reply of 0.
					Write(cmd);
					byte[] buffer = GetBuffer(false, 0, null);
					if (buffer.Length == 1)
					{
						byte res = buffer[0];
						if (res == 0)  // success(0)
						{
							return;
						}
					}
				}
				// Every path that did not return reaches this throw; it is wrapped with the sync
				// error text below.
				throw new Exception("Error");
			}
			catch (Exception Ex)
			{
				throw WWErrors.CatchException(Ex, true, true, Capt + " " + ARM.Properties.CommonResource.logUspdRequestSyncError.Trim());
			}
		}

		/// <summary>
		/// For each channel with needGR, reads load-profile records from the newer of the last
		/// stored profile point and the last interval data up to now. Records become AddToData
		/// calls, stored every six hours of progress and at the end.
		/// </summary>
		public override void LoadProfileData()
		{
			HandShake(Repeat);
			if (!handshake) return;

			DateTime currDateTime = DateTime.Now;
			bool first = true;
			// Gathered rows are written once the window start has moved six hours past the last
			// flush point.
			TimeSpan MaxHoldPeriod = new TimeSpan(6, 0, 0);
			string[] readList = null;
			int period = 30;
			// disperse is never cleared here, so each request spans the whole window computed
			// below.
			bool disperse = true;

			try
			{
				foreach (Channel current in Channels)
				{
					if (current.needGR)
					{
						bool useDispersed = false; // признак того, что использовались расчетные данные (для ополнения параметров мощности)
						bool useIntervals = false; // признак того, что используются данные интервалов (для дополнения параметров мощности)

                        string MeterSerial = current.serial.ToString();
                        if (MeterSerial != "")
                        {
							WWErrors.ToConsole("=== {0} {1} ===", new object[] { ARM.Properties.CommonResource.cMeter, MeterSerial });
                            int idMasterFider = current.idSlaveFider;
                            int idSlaveMeter = current.idSlaveMeter;
                            // FirstOrDefault on a struct list yields a default entry whose Serial
                            // is null when nothing matches. Matching by suffix allows serials
                            // stored with leading zeros.
                            if (string.IsNullOrEmpty(MeterList.FirstOrDefault(t => t.Serial.EndsWith(MeterSerial)).Serial))
                            {
                                WWErrors.ToConsole("Попередження, лічильник з серійним номером {0} не зарегований", MeterSerial);
                                continue;
                            }

                            // The later of the two stored points wins, but only when its calendar
                            // date is later.
                            DateTime tmpDateTimeR = GetLastPointProfilV2(idSlaveMeter, PortID);
                            DateTime tmpDateTimeGr = GetLastDataGrPokazV2(idSlaveMeter, PortID);
                            if (tmpDateTimeGr.Date > tmpDateTimeR.Date)
                                tmpDateTimeR = tmpDateTimeGr;

                            DateTime DTtorequest = tmpDateTimeR;
                            DateTime DTCur = DTtorequest;

                            WWErrors.ToConsole(ARM.Properties.CommonResource.cMeter + " " + MeterSerial + ". " + ARM.Properties.CommonResource.cLoadProfileDataFrom + DTtorequest.ToString() + ")", new object[] { });

                            byte[] ns = Encoding.ASCII.GetBytes(MeterSerial.PadLeft(12, '0'));

                            byte[] DT;
                            byte[] buf;

                            System.Collections.Generic.List<string> data = new System.Collections.Generic.List<string>();

                            // One request per window until the window start reaches the time the
                            // method began.
                            while (DTCur < currDateTime)
                            {
                                // readList is built once per call. Positions 2 to 5 tell which
                                // quantity each value in a record holds.
                                if (first)
                                {
                                    readList = new string[6];
                                    readList[0] = "0.0.96.1.0.255"; // serial number
                                    readList[1] = "0.0.1.0.0.255"; // time meter
                                    readList[2] = "1.0.1.5.0.255"; // pok G
                                    readList[3] = "1.0.2.5.0.255"; // pok P
                                    readList[4] = "1.0.3.5.0.255"; // pok Pr
                                    readList[5] = "1.0.4.5.0.255"; // pok Qr
                                    first = false;
                                }

                                if (disperse)
                                {
                                    // Channels with a period under 3 get 120-minute windows; the
                                    // rest get 360-minute windows.
                                    if (current.period < 3)
                                        period = 120;
                                    else
                                        period = 360;
                                }

                                WWErrors.ToConsole(MeterSerial + " " + string.Format(ARM.Properties.CommonResource.logReadProfileFromTo, DTCur, DTCur.AddMinutes(period)), new object[] { });

                                DT = new byte[12];
                                DateToBytes(DT, 0, DTCur);
                                byte[] DT2 = new byte[12];
                                // End of the requested range: the window start plus the window
                                // length.
                                DateToBytes(DT2, 0, disperse ? DTCur.AddMinutes(period) : DTCur);

                                // Fixed request prefix. Each following 0x09 0x18 pair introduces a
                                // 24-byte octet string: twelve serial digits plus a twelve-byte
                                // date-time, once for the range start and once for the end.
                                System.Collections.Generic.List<byte> _read = new System.Collections.Generic.List<byte>()
                                                                         {
                                                                             0xC0, 0x01, 0x81, 0x00, 0x07, 0x00, 0x00,
                                                                             0x63, 0x01, 0x0B, 0xFF, 0x02, 0x01, 0x01, 0x02,
                                                                             0x04, 0x02, 0x04, 0x12, 0x00, 0x07, 0x09,
                                                                             0x06, 0x00, 0x00, 0x63, 0x01, 0x0B, 0xFF,
                                                                             0x0F, 0x02, 0x12, 0x00, 0x00,
                                                                             0x09, 0x18
                                                                         };

                                _read.AddRange(ns);
                                _read.AddRange(DT);

                                _read.AddRange(new byte[] { 0x09, 0x18 });
                                _read.AddRange(ns);
                                _read.AddRange(DT2);
                                _read.AddRange(new byte[] { 0x01, 0x00 });

                                Write(_read.ToArray());
                                buf = GetBuffer(false, 0, null);

                                // Replies of three bytes or fewer mean no data. The window is
                                // skipped and the next one requested.
                                if (buf.Length <= 3)
                                {
                                    WWErrors.ToConsole(MeterSerial + " " + ARM.Properties.CommonResource.cNoData, new object[] { });
                                    DTCur = DTCur.AddMinutes(period);
                                    continue;
                                }

                                try
                                {
                                    byte[] _res = new byte[buf.Length];
                                    // A leading zero byte is dropped before decoding; other
                                    // replies are decoded as they are.
                                    if (buf[0] == 0)
                                        Array.Copy(buf, 1, _res, 0, buf.Length - 1);
                                    else
                                        Array.Copy(buf, 0, _res, 0, buf.Length);
                                    // useNull keeps null items as NO_DATA entries, so each record
                                    // still spans six positions.
                                    CreateHT(_res, true);

                                    // The first twelve bytes of the first value must end with this
                                    // serial. Otherwise the rest of this channel is abandoned, and
                                    // rows gathered so far are still stored below.
                                    String _s = Encoding.ASCII.GetString((byte[])HT[0], 0, 12);
                                    if (!_s.EndsWith(MeterSerial))
                                    {
                                        WWErrors.ToConsole("Answer from another meter - {0}", new object[] { _s });
                                        break;
                                    }

                                    // Records are six entries long: serial, time, then the four
                                    // values. Starting at i = 2 puts the time at HT[1] and the
                                    // values at HT[2..5].
                                    int i = 2;
                                    while (HT.Count > i)
                                    {
                                        // Wildcard date fields in the record take their values
                                        // from the window start.
                                        DateTime rDT = GetDT(DTCur, (byte[])HT[i - 1]);

                                        // if current readed time greater current time
                                        if (rDT > currDateTime)
                                        {
                                            break;
                                        }

                                        // Turns "1.0.1.5.0.255" into "1,1,1,5,0,255". Repeating
                                        // the conversion on later passes changes nothing.
                                        for (int k = 2; k < readList.Length; k++)
                                        {
                                            readList[k] = readList[k].Replace('.', ',');
                                            if (readList[k].StartsWith("1,0,")) readList[k] = "1,1," + readList[k].Substring(4);
                                            readList[k] = readList[k].Replace(",15,", ",1,");

                                            var parts = readList[k].Split(new char[] { ',' });

                                            if (parts[0] != "1")
                                                continue;

                                            // Only quantity numbers up to 4 and kinds 5, 8, 29 and
                                            // 30 are stored. readGr and readGrP can further
                                            // exclude the interval and averaged kinds.
                                            if (int.Parse(parts[2]) > 4)
                                                continue;

                                            if (parts[3] != "8" && parts[3] != "5" && parts[3] != "29" && parts[3] != "30")
                                                continue;

                                            if (!readGr && (parts[3] == "5" || parts[3] == "29"))
                                                continue;

                                            if (!readGrP && (parts[3] == "8" || parts[3] == "30"))
                                                continue;

                                            double d = 0;
                                            // Maps readList position k to the value in the current
                                            // record: k = 2 with i = 8 reads HT[8].
                                            int idx = k + i - 2;

                                            // Values arrive in hundredths. UInt32 and UInt16
                                            // values are scaled; other types are skipped.
                                            if (HT[idx] is UInt32)
                                                d = (UInt32)HT[idx] / 100.0;
                                            else if (HT[idx] is UInt16)
                                                d = (UInt16)HT[idx] / 100.0;
                                            else
                                                continue;

                                            DateTime pDTCur = rDT;

                                            // Kind 29 values belong to the interval ending at the
                                            // record time, so they are stamped one period earlier.
                                            if (parts[3] == "29")        // Pr
                                            {
                                                pDTCur = pDTCur.AddMinutes(-1 * current.period);
                                                useIntervals = true;
                                            }
                                            else if (parts[3] == "5")   // G frontier interval -> dispersed mean -> frontier period for 30 min
                                            {
                                                // Kind 5 becomes kind 29, divided by the number of
                                                // periods per hour: with a 30-minute period, 60/30 =
                                                // 2 halves the value, and the stamp moves back 30
                                                // minutes.
                                                d = d / (60 / current.period);
                                                pDTCur = pDTCur.AddMinutes(-1 * current.period);
                                                parts[3] = "29";
                                                useIntervals = true;
                                            }
                                            else if (parts[3] == "30")   // P dispersed mean
                                                useDispersed = true;
                                            else if (parts[3] == "8")   // P dispersed mean -> P frontier period
                                            {
                                                parts[3] = "30";
                                                useDispersed = true;
                                            }

                                            // Interval number within the day, counted from 1:
                                            // 01:30 with a 30-minute period gives 90/30 + 1 = 4.
                                            int nChInd = (pDTCur.Hour * 60 + pDTCur.Minute) / current.period + 1;
                                            // Arguments: fider, time, value, two constant 1s,
                                            // quantity, kind, 0, 255, 100 and the interval number.
                                            data.Add(MainVar.MakeExecSQL("AddToData", idMasterFider + ",'" + pDTCur.ToString(MainVar.cDTime) + "'," + d.ToString() + ",1,1," + int.Parse(parts[2]).ToString() + "," + parts[3] + ",0,255,100," + nChInd.ToString()));
                                        }

                                        // Moves to the next six-entry record.
                                        i += readList.Length;
                                    }
                                }
                                catch (Exception exRead)
                                {
                                    WWErrors.ToConsole(MeterSerial + " " + exRead.Message, new object[] { });
                                }
                                DTCur = DTCur.AddMinutes(period);

                                // Stores what has been gathered every six hours of progress, so a
                                // later failure keeps earlier rows. The GetGr flags report which
                                // kinds were written.
                                if (DTCur - DTtorequest >= MaxHoldPeriod)
                                {
                                    if (data.Count > 0)
                                    {
                                        queryResult = data.ToArray();
                                        ExecSqls();
                                        GetGrOK = useIntervals;
                                        GetGrPOK = useDispersed;
                                    }
                                    DTtorequest = DTCur;
                                    data.Clear();
                                }
                            }

                            // Stores the rows of the last partial stretch.
                            if (data.Count > 0)
                            {
                                queryResult = data.ToArray();
                                ExecSqls();
                                GetGrOK = useIntervals;
                                GetGrPOK = useDispersed;
                            }
                        }
					}
				}
			}
			catch (Exception ex)
			{
				string _s = Capt + ARM.Properties.CommonResource.cReadProfileError;
				throw WWErrors.CatchException(ex, true, true, _s);
			}
		}

		/// <summary>
		/// For each channel with needAU, reads daily readings from the day after the last stored
		/// billing record through today. Each day is stored as soon as it is read.
		/// </summary>
		public override void LoadArchiveData()
		{
			WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadArchiveData, this);

			HandShake(Repeat);
			if (!handshake) return;

			// Date only, so the loop includes today.
			DateTime currDateTime = DateTime.Today;
			bool first = true;

			string[] readList = null;

			try
			{
				foreach (Channel current in Channels)
				{
					if (current.needAU)
					{
						string MeterSerial = current.serial.ToString();
						if (MeterSerial != "")
						{
							WWErrors.ToConsole("=== {0} {1} ===", ARM.Properties.CommonResource.cMeter, MeterSerial);
							int idMasterFider = current.idSlaveFider;
							int idSlaveMeter = current.idSlaveMeter;

                            // Channels without a matching meter on the unit are skipped with a
                            // warning.
                            if (string.IsNullOrEmpty(MeterList.FirstOrDefault(t => t.Serial.EndsWith(MeterSerial)).Serial))
                            {
                                WWErrors.ToConsole(ARM.Properties.CommonResource.cMeterNotFoundIntera.Replace("БД", "DCU"), MeterSerial);
                                continue;
                            }

                            // Reading resumes on the day after the last stored record.
                            DateTime lastDateTime = GetLastDataBillingV2(idSlaveMeter, PortID);

							DateTime DTCur = lastDateTime.AddDays(1);

							System.Collections.Generic.List<string> data = new System.Collections.Generic.List<string>();

							for (; DTCur.Date <= currDateTime.Date; DTCur = DTCur.AddDays(1))
							{
								if (first)
								{
									readList = new string[22];
									readList[0] = "0.0.96.1.0.255"; // serial number
									readList[1] = "0.0.1.0.0.255"; // time meter

									readList[2] = "1.0.1.8.0.255"; // energy A+ total
									readList[3] = "1.0.1.8.1.255"; // energy A+ t1
									readList[4] = "1.0.1.8.2.255"; // energy A+ t2
									readList[5] = "1.0.1.8.3.255"; // energy A+ t3
									readList[6] = "1.0.1.8.4.255"; // energy A+ t4

									readList[7] = "1.0.2.8.0.255"; // energy A- total
									readList[8] = "1.0.2.8.1.255"; // energy A- t1
									readList[9] = "1.0.2.8.2.255"; // energy A- t2
									readList[10] = "1.0.2.8.3.255"; // energy A- t3
									readList[11] = "1.0.2.8.4.255"; // energy A- t4

									readList[12] = "1.0.3.8.0.255"; // energy R+ total
									readList[13] = "1.0.3.8.1.255"; // energy R+ t1
									readList[14] = "1.0.3.8.2.255"; // energy R+ t2
									readList[15] = "1.0.3.8.3.255"; // energy R+ t3
									readList[16] = "1.0.3.8.4.255"; // energy R+ t4

									readList[17] = "1.0.4.8.0.255"; // energy R- total
									readList[18] = "1.0.4.8.1.255"; // energy R- t1
									readList[19] = "1.0.4.8.2.255"; // energy R- t2
									readList[20] = "1.0.4.8.3.255"; // energy R- t3
									readList[21] = "1.0.4.8.4.255"; // energy R- t4

									first = false;
								}

								WWErrors.ToConsole( string.Format(ARM.Properties.CommonResource.logReadAutoreadFrom, MeterSerial, DTCur.ToString(MainVar.cDT)), new object[] { });

								byte[] DT = new byte[12];
								// Start and end of the range are the same moment, so one day's
								// record is requested.
								DateToBytes(DT, 0, DTCur);

								byte[] DT2 = new byte[12];
								DateToBytes(DT2, 0, DTCur);
								byte[] ns = Encoding.ASCII.GetBytes(MeterSerial.PadLeft(12, '0'));

								// Same request layout as the profile read, addressed to a
								// different object in the two places that differ.
								System.Collections.Generic.List<byte> _read = new System.Collections.Generic.List<byte>()
                                                                         {
                                                                             0xC0, 0x01, 0x81, 0x00, 0x07, 0x00, 0x00,
                                                                             0x63, 0x01, 0x02, 0xFF, 0x02, 0x01, 0x01, 0x02,
                                                                             0x04, 0x02, 0x04, 0x12, 0x00, 0x07, 0x09,
                                                                             0x06, 0x00, 0x00, 0x63, 0x01, 0x02, 0xFF,
                                                                             0x0F, 0x02, 0x12, 0x00, 0x00,
                                                                             0x09, 0x18
                                                                         };

								_read.AddRange(ns);
								_read.AddRange(DT);

								_read.AddRange(new byte[] { 0x09, 0x18 });
								_read.AddRange(ns);
								_read.AddRange(DT2);
								_read.AddRange(new byte[] { 0x01, 0x00 });

								Write(_read.ToArray());

								byte[] buf = GetBuffer(false, 0, null);

								// No data for this day: the loop moves to the next day.
								if (buf.Length <= 3)
								{
									WWErrors.ToConsole(MeterSerial + " " + ARM.Properties.CommonResource.cNoData, new object[] { });
									continue;
								}
								try
								{
									// Nulls are dropped here, so the value positions rely on a
									// complete record.
									CreateHT(buf, false);

									// The record time must fall between the requested day and
									// today, or the day is ignored.
									DateTime rDT = GetDT(DTCur, (byte[])HT[1]);

									// if current readed time greater current time
									if (rDT <= currDateTime && rDT >= DTCur)
									{
										for (int i = 2; i < HT.Count; i++)
										{
											// HT may hold more values than readList names; any
											// extra ones are ignored.
											if (i >= readList.Length) break;

											readList[i] = readList[i].Replace('.', ',');
											if (readList[i].StartsWith("1,0,")) readList[i] = "1,1," + readList[i].Substring(4);
											readList[i] = readList[i].Replace(",15,", ",1,");

											var parts = readList[i].Split(new char[] { ',' });

											if (parts[0] != "1")
												continue;

											// Only kind 8 entries are stored; readList holds
											// nothing else at these positions.
											if (parts[3] != "8")
												continue;

											if (int.Parse(parts[2]) > 4)
												continue;

											// Only UInt32 values are stored, scaled from
											// hundredths.
											if (!(HT[i] is UInt32))
												continue;

											double d = (UInt32)HT[i];
											double difr = 100;
											d = d / difr;

											// The converted readList text, for example
											// "1,1,1,8,0,255", is passed as six procedure
											// arguments followed by 100 and 0.
											data.Add(MainVar.MakeExecSQL("AddToData", idMasterFider + ",'" + rDT.ToString(MainVar.cDTime) + "'," + d.ToString() + "," + readList[i] + ",100,0"));
										}
									}
								}
								catch (Exception exRead)
								{
									WWErrors.ToConsole(MeterSerial + " " + exRead.Message, new object[] { });
								}

								// Each day's rows are written right away, and GetAuOK marks that
								// billing data was stored.
								if (data.Count > 0)
								{
									queryResult = data.ToArray();
									ExecSqls();
									GetAuOK = true;
									data.Clear();
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				string _s = Capt + ARM.Properties.CommonResource.cReadArchiveError;
				throw WWErrors.CatchException(ex, true, true, _s);
			}
		}

		/// <summary>
		/// Energy parameters are read by the quality-parameter routine.
		/// </summary>
		public override void LoadEnergyParam()
		{
			LoadQualityParams();
		}

		/// <summary>
		/// Set only after every channel has been read without an escaping exception. Later calls
		/// then return at once.
		/// </summary>
		bool qualityParamWasReaded = false;
		/// <summary>
		/// For each channel with needParam, reads quality parameters from the last stored time up
		/// to tomorrow midnight, six hours per request, stored every six hours of progress.
		/// </summary>
		public override void LoadQualityParams()
		{
			if (qualityParamWasReaded)
				return;

			HandShake(Repeat);
			if (!handshake) return;
			WWErrors.ToConsole(ARM.Properties.CommonResource.cQualityRequest, new object[] { });

			DateTime currDT = DateTime.Now;
			// Window length in minutes, and the step the loop advances by.
			int iCnt = 360;
			TimeSpan MaxHoldPeriod = new TimeSpan(6, 0, 0);
			bool first = true;
			try
			{
				foreach (Channel current in Channels)
				{
                    string MeterSerial = current.serial.ToString();
                    if (MeterSerial != "" && current.needParam)
                    {
                        int idMasterFider = current.idSlaveFider;
                        int idSlaveMeter = current.idSlaveMeter;

                        sMeter met = MeterList.FirstOrDefault(t => t.Serial.EndsWith(MeterSerial));
                        if (string.IsNullOrEmpty(met.Serial))
                        {
                            if (Config.Instance.useDump)
                                WWErrors.ToConsole("Попередження, лічильник з серійним номером {0} не зарегований", MeterSerial);
                            continue;
                        }
                        int[] readedParams = null;
                        int[] delimiters = null;
                        // SOE meters report a shorter record than other types. readedParams[i] is
                        // the parameter id stored for value i, and delimiters[i] its divisor;
                        // entry 0 is never stored.
                        if (met.mType == eMeridianMeterType.SOE)
                        {
                            readedParams = new[] { 0, 22, 23, 24, 11, 7, 14, 8, 336 };
                            delimiters = new[] { 1, 1000, 1000, 1000, 100, 100, 100, 1000, 1000 };
                        }
                        else
                        {
                            readedParams = new[] { 0, 1, 2, 3, 19, 20, 21, 4, 5, 6, 11, 12, 13, 14, 15, 16, 17, 18, 7, 8, 9, 10, 336 };
                            delimiters = new[] { 1, 1000, 1000, 1000, 1000, 1000, 1000, 1000, 1000, 1000, 100, 100, 100, 100, 100, 100, 100, 100, 100, 1000, 1000, 1000, 1000 };
                        }
                        // tmp walks from the last stored time in iCnt steps until it reaches
                        // tomorrow midnight.
                        DateTime tmp = GetLastDataQualityParam(idSlaveMeter, PortID);
                        DateTime DTCur = DateTime.Today.AddDays(1);
                        DateTime DTtorequest = tmp;
                        System.Collections.Generic.List<string> data = new System.Collections.Generic.List<string>();

                        while (tmp < DTCur)
                        {
                            WWErrors.ToConsole(string.Format(ARM.Properties.CommonResource.logGetQualityParamsFromDb.TrimStart(':', ' '), MeterSerial, tmp), new object[] { });

                            byte[] ns = Encoding.ASCII.GetBytes(MeterSerial.PadLeft(12, '0'));

                            byte[] buf;
                            byte[] DT = new byte[12];
                            DateToBytes(DT, 0, tmp);
                            byte[] DT2 = new byte[12];
                            // first stays true in this method, so each request ends iCnt minutes
                            // after tmp.
                            DateToBytes(DT2, 0, first ? tmp.AddMinutes(iCnt) : tmp);

                            System.Collections.Generic.List<byte> _read = new System.Collections.Generic.List<byte>()
                                                                         {
                                                                             0xC0, 0x01, 0x81, 0x00, 0x07, 0x00, 0x00,
                                                                             0x63, 0x01, 0x10, 0xFF, 0x02, 0x01, 0x01, 0x02,
                                                                             0x04, 0x02, 0x04, 0x12, 0x00, 0x07, 0x09,
                                                                             0x06, 0x00, 0x00, 0x63, 0x01, 0x10, 0xFF,
                                                                             0x0F, 0x02, 0x12, 0x00, 0x00,
                                                                             0x09, 0x18
                                                                         };
                            _read.AddRange(ns);
                            _read.AddRange(DT);

                            _read.AddRange(new byte[] { 0x09, 0x18 });
                            _read.AddRange(ns);
                            _read.AddRange(DT2);
                            _read.AddRange(new byte[] { 0x01, 0x00 });

                            Write(_read.ToArray());
                            buf = GetBuffer(false, 0, null);
                            // With no data the window still advances, so an empty stretch is
                            // passed over.
                            if (buf.Length <= 3)
                            {
                                tmp = tmp.AddMinutes(iCnt);
                                WWErrors.ToConsole(MeterSerial + " " + ARM.Properties.CommonResource.cNoData, new object[] { });
                                continue;
                            }

                            try
                            {
                                byte[] _res = new byte[buf.Length];
                                if (buf[0] == 0)
                                    Array.Copy(buf, 1, _res, 0, buf.Length - 1);
                                else
                                    Array.Copy(buf, 0, _res, 0, buf.Length);
                                CreateHT(_res, true);
                                String _s = Encoding.ASCII.GetString((byte[])HT[0], 0, 12);
                                if (!_s.EndsWith(MeterSerial))
                                {
                                    WWErrors.ToConsole("Answer from another meter - {0}", new object[] { _s });
                                    break;
                                }

                                // Records start with the time at HT[1] and are readedParams.Length
                                // + 1 entries long: 10 for SOE, 24 otherwise. The value for
                                // parameter i sits at HT[k + i].
                                int k = 1;
                                while (k < HT.Count)
                                {
                                    DateTime curTime = GetDT(tmp, (byte[])HT[k]);
                                    // Stops at records newer than the time the method began.
                                    if (curTime > currDT)
                                        break;

                                    // Only records strictly after the window start are stored, so
                                    // the last stored point is not written twice.
                                    if (curTime > tmp)
                                    {
                                        for (int i = 1; i < readedParams.Length; i++)
                                        {
                                            // Byte-array values such as nested octet strings are
                                            // skipped.
                                            if (readedParams[i] > 0 && !(HT[k + i] is byte[]))
                                            {
                                                double d = Convert.ToDouble(HT[k + i]);
                                                // With a divisor of 1000, a raw 230500 is stored as
                                                // 230.5.
                                                d = d / delimiters[i];
                                                data.Add(MainVar.MakeExecSQL("AddToQuality", idMasterFider + ",'" + curTime.ToString(MainVar.cDTime) + "'," + readedParams[i].ToString() + "," + d.ToString()));
                                            }
                                        }
                                    }
                                    k += readedParams.Length + 1;
                                }
                            }
                            catch (Exception exRead)
                            {
                                WWErrors.ToConsole(MeterSerial + " " + exRead.Message, new object[] { });
                            }
                            tmp = tmp.AddMinutes(iCnt);

                            // Writes every six hours of progress, as in the profile reader.
                            if (tmp - DTtorequest >= MaxHoldPeriod)
                            {
                                if (data.Count > 0)
                                {
                                    queryResult = data.ToArray();
                                    ExecSqls();
                                }
                                DTtorequest = tmp;
                                data.Clear();
                            }
                        }
                        if (data.Count > 0)
                        {
                            queryResult = data.ToArray();
                            ExecSqls();
                        }
                        data.Clear();
                    }
				}

				// Reached only when no exception escaped the channel loop.
				qualityParamWasReaded = true;
			}
			catch (Exception ex)
			{
				string _s = Capt + ARM.Properties.CommonResource.cQPReadError;
				throw WWErrors.CatchException(ex, true, true, _s);
			}
		}

		/// <summary>
		/// For each channel with needSOB, reads the event journal from just after the last stored
		/// event up to now in one request, and stores each event as an AddToLog call.
		/// </summary>
		public override void LoadLogEventData()
		{
			HandShake(Repeat);
			if (!handshake) return;
			WWErrors.ToConsole(ARM.Properties.CommonResource.cEventsRequest, new object[] { });
			DateTime currDT = DateTime.Now;
			try
			{
				foreach (Channel current in Channels)
				{
					if (current.needSOB)
					{
						string MeterSerial = current.serial.ToString();
						if (MeterSerial != "")
						{
							int idMasterFider = current.idSlaveFider;
							int idSlaveMeter = current.idSlaveMeter;

                            if (string.IsNullOrEmpty(MeterList.FirstOrDefault(t => t.Serial.EndsWith(MeterSerial)).Serial))
                            {
                                if (Config.Instance.useDump)
                                    WWErrors.ToConsole("Предупреждение, счетчик с серийным номером {0} не зарегистрирован", MeterSerial);
                                continue;
                            }

                            DateTime tmp = GetLastDataJurnal(idSlaveMeter, PortID);
                            // A stored time other than midnight gets one second added so that
                            // event is not read again; a midnight value is used as is.
                            if (tmp.Hour != 0 || tmp.Minute != 0 || tmp.Second != 0)
                                tmp = tmp.AddSeconds(1);
                            DateTime DTtorequest = tmp;
                            DateTime DTCur = DateTime.Today.AddDays(1);

                            WWErrors.ToConsole(string.Format(ARM.Properties.CommonResource.logReadEventsAcFrom.TrimStart(':', ' '), MeterSerial, DTtorequest), new object[] { });

                            byte[] ns = Encoding.ASCII.GetBytes(MeterSerial.PadLeft(12, '0'));

                            byte[] buf;
                            System.Collections.Generic.List<string> data = new System.Collections.Generic.List<string>();

                            byte[] DT = new byte[12];
                            DateToBytes(DT, 0, tmp);
                            byte[] DT2 = new byte[12];
                            // The single request runs up to the time the method began.
                            DateToBytes(DT2, 0, currDT);

                            System.Collections.Generic.List<byte> _read = new System.Collections.Generic.List<byte>()
                                                                         {
                                                                             0xC0, 0x01, 0x81, 0x00, 0x07, 0x00, 0x00,
                                                                             0x63, 0x01, 0x04, 0xFF, 0x02, 0x01, 0x01, 0x02,
                                                                             0x04, 0x02, 0x04, 0x12, 0x00, 0x07, 0x09,
                                                                             0x06, 0x00, 0x00, 0x63, 0x01, 0x04, 0xFF,
                                                                             0x0F, 0x02, 0x12, 0x00, 0x00,
                                                                             0x09, 0x18
                                                                         };
							_read.AddRange(ns);
							_read.AddRange(DT);

							_read.AddRange(new byte[] { 0x09, 0x18 });
							_read.AddRange(ns);
							_read.AddRange(DT2);
							_read.AddRange(new byte[] { 0x01, 0x00 });

							Write(_read.ToArray());

							buf = GetBuffer(false, 0, null);
							if (buf.Length <= 3)
							{
								WWErrors.ToConsole(MeterSerial + " " + ARM.Properties.CommonResource.cNoData, new object[] { });
							}
							else
							{
								try
								{
									byte[] _res = new byte[buf.Length];
									if (buf[0] == 0)
										Array.Copy(buf, 1, _res, 0, buf.Length - 1);
									else
										Array.Copy(buf, 0, _res, 0, buf.Length);
									CreateHT(_res, true);
									// Events are five entries long, with the serial at k-2, the
									// time at k and the code at k+1. Starting at k = 3 makes the
									// serial HT[1].
									int k = 3;
									while (k < HT.Count)
									{
										String _s = Encoding.ASCII.GetString((byte[])HT[k - 2]);
										// Events from another meter are stepped over, not treated
										// as the end of the reply.
										if (!_s.EndsWith(MeterSerial))
										{
											WWErrors.ToConsole("Answer from another meter - {0}", new object[] { _s });
											k += 5;
											continue;
										}
										DateTime LD = GetDT(tmp, (byte[])HT[k]);
										if (LD > currDT)
											break;
										// Only events after the start point are stored.
										if (LD > tmp)
										{
											ushort dcode = (ushort)HT[k + 1]; //eventCode
											// Event times keep their sub-second part through the
											// MainVar.cDTimeMiSec format.
											data.Add(MainVar.MakeExecSQL("AddToLog", idMasterFider.ToString() + ",'" + LD.ToString(MainVar.cDTimeMiSec) + "'," + dcode.ToString()));
										}
										k += 5;
									}
								}
								catch (Exception exRead)
								{
									WWErrors.ToConsole(MeterSerial + " " + exRead.Message, new object[] { });
								}
								if (data.Count > 0)
								{
									queryResult = data.ToArray();
									ExecSqls();
								}
								data.Clear();
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				string _s = Capt + ARM.Properties.CommonResource.cReadEventError;
				throw WWErrors.CatchException(ex, true, true, _s);
			}
		}

		/// <summary>
		/// Returns 1 or 0 from the first listed meter's relay reply, or -1 when the list is empty,
		/// the reply has an unexpected length, or an exception occurs.
		/// </summary>
		public override int GetRelayState()
		{
			try
			{
				for (int i = 0; i < MeterList.Count; i++)
				{
					sMeter meter = MeterList[i];
					meter.relayState = null;

					System.Collections.Generic.List<byte> _buf = new System.Collections.Generic.List<byte>();
					_buf.AddRange(new byte[]
					                              {
					                                  0xC3, 0x01, 0x81, 0x00, 0x01, 0x00, 0x00, 0x60, 0x32, 0x00, 		0xFF, 
                                                      0x87, 0x01, 0x09, 0x19, 
					                              });
					byte[] serialBytes = Encoding.ASCII.GetBytes(meter.Serial.PadLeft(12, '0'));
					_buf.AddRange(serialBytes);
					_buf.AddRange(new byte[]
					                              {
						                              0xC0, 0x01, 0x81, 0x00, 0x46, 0x00, 0x00, 0x60, 0x03, 0x0A, 0xFF,
						                              0x02, 0x00								
					                              });
					Write(_buf.ToArray());

					byte[] buffer = GetBuffer(false, 30000, null);
					// A 22-byte reply carries the state in its last byte; 1 is stored as true and
					// written back to MeterList.
					if (buffer.Length == 22)
					{
						meter.relayState = buffer[21] == 1;
						MeterList[i] = meter;
					}

					if (!meter.relayState.HasValue) return -1;
					return meter.relayState.Value ? 1 : 0;
				}
				return -1;
			}
			catch
			{
			}
			return -1;
		}

		/// <summary>
		/// Sends a relay command to each listed meter in turn. Exceptions are logged and end the
		/// loop.
		/// </summary>
		public override void SetRelayState(int state)
		{
			try
			{
				for (int i = 0; i < MeterList.Count; i++)
				{
					sMeter meter = MeterList[i];
					meter.relayState = null;

					System.Collections.Generic.List<byte> _buf = new System.Collections.Generic.List<byte>();
					_buf.AddRange(new byte[]
					                              {
					                                  0xC3, 0x01, 0x81, 0x00, 0x01, 0x00, 0x00, 0x60, 0x32, 0x00, 
                                                      0xFF, 0x87, 0x01, 0x09, 0x1B, 
					                              });
					byte[] serialBytes = Encoding.ASCII.GetBytes(meter.Serial.PadLeft(12, '0'));
					_buf.AddRange(serialBytes);
					_buf.AddRange(new byte[]
					                              {
					                                  0xC3, 0x01, 0x81, 0x00, 0x46, 0x00, 0x00, 0x60, 0x03, 0x0A, 							0xFF, 
					                              });
					// state 1 appends the command marked disconnected and state 0 the one marked
					// connected. Any other value skips the meter without sending.
					if (state == 1)
					{
						_buf.AddRange(new byte[]
					                              {
					                                  0x02, 0x01, 0x11, 0x04	// disconected   
					                              });
					}
					else if (state == 0)
					{
						_buf.AddRange(new byte[]
					                              {
					                                  0x01, 0x01, 0x11, 0x01	// connected   
					                              });
					}
					else continue;

					Write(_buf.ToArray());

					// Waits up to 30 seconds for each meter's reply before moving on.
					byte[] buffer = GetBuffer(false, 30000, null);
					
					if (buffer.Length == 21)
					{
						byte res = buffer[19];
					}
				}
			}
			catch (Exception Ex)
			{
				WWErrors.ToConsole(Ex.Message, new object[] { });
			}
		}

		/// <summary>
		/// Drops pending input, sends the disconnect byte and waits half the read timeout for a
		/// reply. Every error is ignored.
		/// </summary>
		public override void Close()
		{
			try
			{
				ClearInputDataExt(false, true);
				Write(new byte[] { DISC });
				GetBuffer(false, ReadTimeout / 2, null);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Checks only that the packet is longer than three bytes.
		/// </summary>
		private bool CheckCrc(byte[] packet)
		{
			return packet.Length > 3;
		}

		/// <summary>
		/// Appends count bytes of buf, starting at start, to resList.
		/// </summary>
		private void AddToResult(System.Collections.Generic.List<byte> resList, byte[] buf, int start, int count)
		{
			byte[] subBuf = new byte[count];
			Array.Copy(buf, start, subBuf, 0, count);
			resList.AddRange(subBuf);
		}

		/// <summary>
		/// Reads one reply, however many frames or blocks it takes. In HDLC mode it acknowledges
		/// frames and requests further blocks itself. The result is the payload with framing
		/// removed, or the single control byte of an unnumbered frame.
		/// </summary>
		private byte[] GetBuffer(bool isHS, uint ReadTm, byte[] SendBuffer)
		{
			// Zero selects the port's configured read timeout.
			if (ReadTm == 0) ReadTm = ReadTimeout;
			byte[] preAmble;
			// The wrapper header is 8 bytes. In HDLC mode the first three bytes are the flag and
			// the two format bytes.
			if (NoHdlc)
				preAmble = new byte[8];
			else
				preAmble = new byte[3];

			byte[] allBuffer = null;
			byte[] bufTmp = null;
			byte[] c_;
			int countRetry = 0;
			System.Collections.Generic.List<byte> resList = new System.Collections.Generic.List<byte>();

			// s numbers the follow-up requests. lastPacket tracks block transfer, lastFrame HDLC
			// segmentation, first and firstBlock choose payload offsets, and getAll ends the outer
			// loop.
			byte s = 0;
			bool lastPacket = true;
			bool lastFrame = false;
			bool first = true;
			bool firstBlock = true;
			bool getAll = false;
			do
			{
				countRetry = 0;
				while (true)
				{
					try
					{
						// Pauses DelayHD before every read, including reads of follow-up frames.
						System.Threading.Thread.Sleep((int)DelayHD);

						if (!NoHdlc)
						{
							// The length in the format bytes counts from the format bytes, already
							// read, through the checksum; minus one leaves the closing flag to
							// read. A field of 0x20 reads 31 more bytes.
							comPort.Read(ReadTm, preAmble, 0x7E, preAmble.Length);
							allBuffer = new byte[((preAmble[1] & 0xF) << 8) + preAmble[2] - 1];
						}
						else
						{
							comPort.Read(ReadTm, preAmble, 0, preAmble.Length);
							// The payload length is bytes 6 and 7 of the wrapper header, high byte
							// first, as Write_ builds them.
							allBuffer = new byte[(ushort)((preAmble[6] << 8) + preAmble[7])];
						}

						comPort.Read(ReadTm, allBuffer, allBuffer.Length);

						bufTmp = new byte[preAmble.Length + allBuffer.Length];

						Array.Copy(preAmble, bufTmp, preAmble.Length);
						Array.Copy(allBuffer, 0, bufTmp, preAmble.Length, allBuffer.Length);
						break;
					}
					catch (Exception Ex)
					{
						// Outside the handshake, a failed read resends SendBuffer once and reads
						// again. Without SendBuffer, or on a second failure, the error propagates.
						if (countRetry < 1 && !isHS)
						{
							if (useDump && SendBuffer != null)
								WWErrors.ToConsole(ARM.Properties.CommonResource.logPacketReadError, this);

							if (SendBuffer != null)
							{
								comPort.Write(WriteTimeout,
											  DelayHD,
											  SendBuffer);
								countRetry++;
								continue;
							}
						}

						throw new Exception(Ex.ToString());
					}
				}

				if (!NoHdlc)
				{
					// Frames that fail DlmsUtils.CheckCrc raise an exception that ends the whole
					// read.
					if (!DlmsUtils.CheckCrc(bufTmp))
					{
						throw new Exception(ARM.Properties.CommonResource.logIncorrectCRC);
					}
				}
				{
					byte[] buffer = bufTmp;
					if (NoHdlc)
					{
						// In wrapper mode only a 0xC4 reply with byte 9 other than 1 goes on to
						// block handling. Any other reply is returned at once, keeping bytes from
						// 11 for 0xC5 and from 12 otherwise.
						if (buffer[8] == 0xC4 && buffer[9] != 1)
						{
							lastPacket = (buffer[11] == 1);
						}
						else
						{
							if (buffer[8] == 0xC5)
								AddToResult(resList, buffer, 11, buffer.Length - 11);
							else
								AddToResult(resList, buffer, 12, buffer.Length - 12);
							return resList.ToArray();
						}
					}
					else
					{
						if (buffer[14] == 0xC4 && buffer[15] != 1)
						{
							lastPacket = (buffer[17] == 1);
						}
					}

					// offset moves HDLC byte positions back to wrapper positions, and offset1 is
					// the number of trailing bytes left out of each copy.
					int offset = 0, offset1 = 4;

					if (NoHdlc)
					{
						offset = 6;
						offset1 = 1;
					}

                    // Wrapper mode always takes the information-frame path. In HDLC mode the low
                    // two bits of the control byte select information frames (0 or 2),
                    // receive-ready frames (1) or unnumbered frames (3).
                    int tByteOfFrame = NoHdlc ? 2 : buffer[8] & 3;
					switch (tByteOfFrame)
					{
						case 0:
						case 2:
							{
								// Each received information frame advances N(R), which the next
								// acknowledgement or request carries.
								NRClient++;
								if (first)
								{
									// The first frame of a block is parsed as a response header,
									// recognised by 0xC4 after the E6 E7 bytes in HDLC mode or at
									// byte 8 in wrapper mode.
									if ((NoHdlc && buffer[8] == 0xC4) || (!NoHdlc && buffer[11] == 0xe6 && buffer[12] == 0xe7 && buffer[14] == 0xC4))
									{
										switch (buffer[15 - offset])
										{
											// A normal response: data starts right after the
											// header and no more blocks follow.
											case 0x01:
												AddToResult(resList, buffer, 18 - offset, (buffer.Length - offset1) - (17 - offset));
												lastPacket = true;
												break;
											// A block response: a last-block byte, then a length
											// prefix. A prefix byte of 0x81 means a start one
											// earlier, a byte under 0x80 two earlier, and the last
											// block three earlier. Later blocks start two bytes
											// before the first.
											case 0x02:
												lastPacket = (buffer[17 - offset] == 1);
												byte res = buffer[23 - offset];
												int start = (firstBlock ? 28 : 26);
												if (lastPacket)
													start -= 3; // remove count byte
												else
													if (res == 0x81)
														start -= 1;
													else
														if (res < 0x80)
															start -= 2;
												AddToResult(resList, buffer, start - offset, (buffer.Length - offset1) - (start - 1 - offset));
												break;
										}
									}
									else
									{
										// Without a recognised header, HDLC data starts after the
										// E6 E7 prefix when present, otherwise at byte 11.
										if (!NoHdlc)
										{
											if (buffer[11] == 0xe6 & buffer[12] == 0xe7)
												AddToResult(resList, buffer, 17, buffer.Length - offset1 - 16);
											else
												AddToResult(resList, buffer, 11, buffer.Length - offset1 - 10);
										}
										else
										{
											AddToResult(resList, buffer, 12, buffer.Length - 12);
											lastPacket = true;
											break;
										}
									}
									first = false;
								}
								else
								{
									// Continuation frames of a segmented block add their data,
									// using the same length-prefix rule.
									if (buffer.Length > ((!NoHdlc) ? 11 : (26 - offset)))
									{
										byte res = buffer[23 - offset];
										int start = (NoHdlc ? 26 : 11);
										if (res == 0x81)
											start -= 1;
										else
											if (res < 0x80)
												start -= 2;
										AddToResult(resList, buffer, start - offset, (buffer.Length - offset1) - (start - 1 - offset));
									}
								}
								// In wrapper mode byte 11 equal to 1 ends the block. In HDLC mode
								// the frame is the last segment when its segmentation bit, 0x08 of
								// the first format byte, is clear.
								if ((NoHdlc && buffer[11] == 0x01) ||
									(!NoHdlc)
										&&
										((buffer[1] & 0xA8) == 0xA0))
								{
									lastFrame = true;
								}

								// More segments follow, or this is a handshake read: acknowledge
								// with a receive-ready frame, or in wrapper mode send the next
								// request numbered by s.
								if (!lastFrame || isHS)
								{
									if (NoHdlc)
									{
										byte[] ba = new byte[] { 0xC0, 2, 0x81, 0, 0, 0, 0 };
										ba[6] = ++s;
										c_ = AddStartStopFlag(ba);
										Write(c_);
									}
									else
									{
										c_ = AddStartStopFlag(CreateHeader(0, iCall,
																		   SFrame(0)));
										comPort.Write(WriteTimeout, DelayHD, c_);
									}
								}
								else
								{
									// Block complete but not the last: reset the per-block state
									// and request block ++s.
									if (!lastPacket)
									{
										lastFrame = false;
										first = true;
										firstBlock = false;

										if (!NoHdlc)
										{
											byte[] ba = new byte[]
				{
					0xe6, 0xe6, 0x00, 0xC0, 0x02, (byte)(NoHdlc ? 0x40 : 0x81), 0x00, 0x00, 0x00, 
					0x00,
				};
											ba[9] = ++s;

											c_ = AddStartStopFlag(FunctionWithData(iCall, IFrameToServer(true),
																		   ba));
											comPort.Write(WriteTimeout, DelayHD, c_);
										}
										else
										{
											byte[] ba = new byte[] { 0xC0, 2, 0x40, 0, 0, 0, 0 };
											ba[6] = ++s;
											c_ = AddStartStopFlag(ba);
											Write(c_);
										}
									}
									else
									{
										// Last segment of the last block: the payload is complete.
										getAll = true;
									}
								}

								break;
							}
						// A receive-ready frame from the device: request the next block if one is
						// pending, otherwise finish.
						case 1:
							if (!lastPacket)
							{
								lastFrame = false;

								if (!NoHdlc)
								{
									c_ = AddStartStopFlag(FunctionWithData(iCall, IFrameToServer(true),
																		   new byte[]
						                                   			{
						                                   				0xe6, 0xe6, 0x00,0xC0, 0x02, (byte)(NoHdlc ? 0x00 : 0x81), 0x00, 0x00, 0x00, 
						                                   				++s,
						                                   			}));
									comPort.Write(WriteTimeout, DelayHD, c_);
								}
								else
								{
									byte[] ba = new byte[] { 0xC0, 2, 0x40, 0, 0, 0, 0 };
									ba[6] = ++s;
									c_ = AddStartStopFlag(ba);
									Write(c_);
								}
							}
							else
							{
								getAll = true;
							}
							break;
						// Unnumbered frame: the result is just its control byte, which HandShake
						// compares with UA.
						case 3:
							getAll = true;
							resList.Clear();
							AddToResult(resList, buffer, 8, 1);
							break;
						default:
							break;
					}
				}

				if (getAll)
				{
					break;
				}
			}
			while (true);
			return resList.ToArray();
		}

		/// <summary>
		/// In wrapper mode no checksum is added; in HDLC mode DlmsUtils adds it.
		/// </summary>
		public byte[] DLMSCrcBuf(params byte[] aBuffer)
		{
			if (NoHdlc)
				return aBuffer;
			return DlmsUtils.DLMSCrcBuf(aBuffer);
		}

		/// <summary>
		/// Receive-ready control byte: N(R) in bits 5-7, the poll bit 0x10 and the low bit set.
		/// With N(R) = 3 and funk 0 it is 0x60 + 0x10 + 0x01 = 0x71.
		/// </summary>
		private byte SFrame(byte funk)
		{
			return (byte)((nRClient << 5) + 0x10 + (funk << 1) + 0x01);
		}

		/// <summary>
		/// Information control byte: N(R) in bits 5-7, the final bit in bit 4 and N(S) in bits 1-3.
		/// With N(R) = 1, N(S) = 2 and last true it is 0x20 + 0x10 + 0x04 = 0x34, and N(S) becomes
		/// 3.
		/// </summary>
		private byte IFrameToServer(bool last)
		{
			byte retval = (byte)((nRClient << 5) + (Convert.ToByte(last) << 4) + (NSClient++ << 1));
			return retval;
		}

		/// <summary>
		/// Bytes are in BitConverter order; CreateHeader reads them from index 3 down to emit the
		/// address high byte first.
		/// </summary>
		private byte[] GetMeterAdr(int nMeter)
		{
			return BitConverter.GetBytes(nMeter);
		}

		/// <summary>
		/// A zero length defaults to 0x0A. SNRM headers go out without a checksum; every other
		/// header gets one from DLMSCrcBuf.
		/// </summary>
		private byte[] CreateHeader(byte length, int iMeter, byte funk)
		{
			byte[] bMeter = GetMeterAdr(iMeter);
			if (length == 0) length = 0x0A;
			if (funk == SNRM)
				return new byte[] { 0xA0, 0x0A, bMeter[3], bMeter[2], bMeter[1], bMeter[0], ClientLVL, funk };
			else
				return DLMSCrcBuf(new byte[] { 0xA0, length, bMeter[3], bMeter[2], bMeter[1], bMeter[0], ClientLVL, funk });
		}

		/// <summary>
		/// Builds an information frame: length = payload + 10, and the header's length field is two
		/// more. With 13 payload bytes the buffer is 23 bytes, its field says 25, and the first ten
		/// header bytes (eight plus what DLMSCrcBuf added) precede the payload before the whole
		/// buffer gets its own checksum.
		/// </summary>
		private byte[] FunctionWithData(int nMeter, byte funk, params byte[] data)
		{
			byte length = (byte)(data.Length + 10);
			byte[] b = new byte[length];
			Array.Copy(CreateHeader((byte)(length + 2), nMeter, funk), b, length - data.Length);
			Array.Copy(data, 0, b, length - data.Length, data.Length);
			return DLMSCrcBuf(b);
		}

		/// <summary>
		/// HDLC frames get 0x7E at both ends; wrapper mode passes the buffer through.
		/// </summary>
		private byte[] AddStartStopFlag(params byte[] buffer)
		{
			if (NoHdlc)
				return buffer;

			byte[] b = new byte[buffer.Length + 2];
			b[0] = b[b.Length - 1] = 0x7E;
			Array.Copy(buffer, 0, b, 1, buffer.Length);
			return b;
		}

		/// <summary>
		/// Builds a single-attribute read for a class, logical name and attribute. "0.0.1.0.0.255"
		/// yields the six bytes 0,0,1,0,0,255. A name with fewer than six parts or a non-numeric
		/// part throws.
		/// </summary>
		private byte[] CreateQueryData(byte Class_id, byte Attr_index, string log_name)
		{
			string[] ln = log_name.Split('.');
			return new byte[] { 0xC0, 0x01, 0x81, 0x00, Class_id, byte.Parse(ln[0]), byte.Parse(ln[1]), byte.Parse(ln[2]), byte.Parse(ln[3]), byte.Parse(ln[4]), byte.Parse(ln[5]), Attr_index, 0x00 };
		}

		/// <summary>
		/// Maps a result code in data[0] to its text name, or to "Undefined(n)" for unknown codes.
		/// </summary>
		string GetDataAccessResult(byte[] data)
		{
			switch (data[0])
			{
				case 0x00: return "error-success(0)";
				case 0x01: return "hardware-fault(1) ";
				case 0x02: return "temporary-failure(2) ";
				case 0x03: return "read-write-denied(3) ";
				case 0x04: return "object-undefined(4) ";
				case 0x09: return "object-class-inconsistent(9) ";
				case 0x0B: return "object-unavailable(11) ";
				case 0x0C: return "type-unmatched(12)  ";
				case 0x0D: return "scope-of-access-violated(13) ";
				case 0x0E: return "data-block-unavailable(14) ";
				case 0x0F: return "long-get-aborted(15) ";
				case 0x10: return "no-long-get-in-progress(16) ";
				case 0x11: return "long-set-aborted(17) ";
				case 0x12: return "no-long-set-in-progress(18) ";
				case 0x13: return "data-block-number-invalid(19)  ";
				case 0xFA: return "other-reason(250) ";
				default:
					return string.Format("Undefined({0})", data[0]);
			}
		}

		/// <summary>
		/// Walks the tagged data and stores each simple value in HT under the next index. Arrays
		/// and structures only skip their tag and count, so nested records come out flat and in
		/// order.
		/// </summary>
		private void CreateHT(byte[] data, bool useNull)
		{
			HT.Clear();
			int curIndex = 0;
			try
			{
				int inc = 0;
				while (curIndex < data.Length)
				{
					switch (data[curIndex])
					{
						// Null items take a position only when useNull is true; otherwise later
						// values shift down.
						case 0x00: // NullData
						case 0x46:
							if (useNull)
								HT.Add(inc++, NO_DATA);
							curIndex++;
							break;
						// An array tag in a reply shorter than five bytes ends decoding with HT
						// holding whatever was already added.
						case 0x01: // Array
							if (data.Length < 5)
							{
								return;
							}
							curIndex += 2;
							break;
						case 0x02: // Structure
							curIndex += 2;
							break;
						// GetValue has no conversion for this tag, so the entry is stored as null.
						case 0x03: // Bool
							{
								int length = 1;
								byte[] val = new byte[length];
								Array.Copy(data, curIndex + 1, val, 0, val.Length);
								HT.Add(inc++, GetValue(0x03, val));
								curIndex += 2;
								break;
							}
						case 0x04: // BitString
							{
								// The length byte counts bits: 10 bits need (10 + 7) / 8 = 2
								// bytes.
								int length = (data[curIndex + 1] + 7) / 8;
								byte[] val = new byte[length];
								Array.Copy(data, curIndex + 2, val, 0, val.Length);
								HT.Add(inc++, GetValue(0x04, val));
								curIndex += length + 2;
								break;
							}
						case 0x09:  // OctetString
							{
								int length = data[curIndex + 1];
								byte[] val = new byte[length];
								Array.Copy(data, curIndex + 2, val, 0, val.Length);
								HT.Add(inc++, GetValue(0x09, val));
								curIndex += length + 2;
								break;
							}
						case 0x0A:  // String
							{
								int length = data[curIndex + 1];
								byte[] val = new byte[length];
								Array.Copy(data, curIndex + 2, val, 0, val.Length);
								HT.Add(inc++, GetValue(0x0A, val));
								curIndex += length + 2;
								break;
							}
						case 0x10: // Int16
							{
								int length = 2;
								byte[] val = new byte[length];
								Array.Copy(data, curIndex + 1, val, 0, val.Length);
								HT.Add(inc++, GetValue(0x010, val));
								curIndex += 3;
								break;
							}
						case 0x11: // Int8
							{
								int length = 1;
								byte[] val = new byte[length];
								Array.Copy(data, curIndex + 1, val, 0, val.Length);
								HT.Add(inc++, GetValue(0x011, val));
								curIndex += 2;
								break;
							}
						case 0x12: // UInt16
							{
								int length = 2;
								byte[] val = new byte[length];
								Array.Copy(data, curIndex + 1, val, 0, val.Length);
								HT.Add(inc++, GetValue(0x012, val));
								curIndex += 3;
								break;
							}
						case 0x0F: // Int8
							{
								int length = 1;
								byte[] val = new byte[length];
								Array.Copy(data, curIndex + 1, val, 0, val.Length);
								HT.Add(inc++, GetValue(0x0F, val));
								curIndex += 2;
								break;
							}
						case 0x16: // Enum
							{
								int length = 1;
								byte[] val = new byte[length];
								Array.Copy(data, curIndex + 1, val, 0, val.Length);
								HT.Add(inc++, GetValue(0x16, val));
								curIndex += 2;
								break;
							}
						case 0x06:  // UInt32
							{
								int length = 4;
								byte[] val = new byte[length];
								Array.Copy(data, curIndex + 1, val, 0, val.Length);
								HT.Add(inc++, GetValue(0x06, val));
								curIndex += 5;
								break;
							}
						case 0x05:  // Int32
							{
								int length = 4;
								byte[] val = new byte[length];
								Array.Copy(data, curIndex + 1, val, 0, val.Length);
								HT.Add(inc++, GetValue(0x05, val));
								curIndex += 5;
								break;
							}
						case 0x07:  // EnumData
							{
								int length = 4;
								byte[] val = new byte[length];
								Array.Copy(data, curIndex + 1, val, 0, val.Length);
								HT.Add(inc++, GetValue(0x07, val));
								curIndex += 5;
								break;
							}
						case 0x14:  // Int64
							{
								int length = 8;
								byte[] val = new byte[length];
								Array.Copy(data, curIndex + 1, val, 0, val.Length);
								HT.Add(inc++, GetValue(0x14, val));
								curIndex += 9;
								break;
							}
						case 0x15:  // UInt64
							{
								int length = 8;
								byte[] val = new byte[length];
								Array.Copy(data, curIndex + 1, val, 0, val.Length);
								HT.Add(inc++, GetValue(0x15, val));
								curIndex += 9;
								break;
							}
						// Date-times are stored as their raw 12 bytes, the same as an octet
						// string, for GetDT to decode.
						case 0x19: // Date Time
							{
								int length = 12;
								byte[] val = new byte[length];
								Array.Copy(data, curIndex + 1, val, 0, val.Length);
								HT.Add(inc++, (GetValue(0x09, val)));
								curIndex += length + 1;
								break;
							}

						// 0xFF bytes between items are skipped.
						case 0xff:
							curIndex++;
							break;
						default:
							// Any other tag stops decoding; the catch below clears HT before
							// rethrowing.
							throw new Exception(string.Format("Error - unknown tag {0:X2}, curIndex={1}", data[curIndex], curIndex));
					}
				}
			}
			catch
			{
				// Clearing HT means a caller never reads a partly decoded reply after the
				// exception.
				HT.Clear();
				throw;
			}
		}

		/// <summary>
		/// Converts the bytes of one item. Numbers arrive high byte first and are reversed for
		/// BitConverter, which reverses the array passed in.
		/// </summary>
		private static object GetValue(byte type, params byte[] data)
		{
			object retval = null;
			switch (type)
			{
				case 0x04:  // BitString
					retval = data;
					break;
				case 0x05:  // Int32
					Array.Reverse(data);
					retval = BitConverter.ToInt32(data, 0);
					break;
				case 0x06:  // UInt32
					Array.Reverse(data);
					retval = BitConverter.ToUInt32(data, 0);
					break;
				case 0x09:  // OctetString
					retval = data;
					break;
				case 0x0A:  // String
					// Strings are decoded with code page 1251.
					retval = Encoding.GetEncoding(1251).GetString(data);
					break;
				case 0x0F:
					// Signed byte: 0xFE gives 254 - 256 = -2.
					if (data[0] > 0x7F)
						retval = (sbyte)(data[0] - 256);
					else
						retval = (sbyte)data[0];
					break;
				case 0x10: // Int16
					Array.Reverse(data);
					retval = BitConverter.ToInt16(data, 0);
					break;
				case 0x11: // Int8
				case 0x16: // Enum
					retval = data[0];
					break;
				case 0x12: // UInt16
					Array.Reverse(data);
					retval = BitConverter.ToUInt16(data, 0);
					break;
				case 0x14: // Int64
					Array.Reverse(data);
					retval = BitConverter.ToInt64(data, 0);
					break;
				case 0x15: // UInt64
					Array.Reverse(data);
					retval = BitConverter.ToUInt64(data, 0);
					break;
				case 0x01:
					break;
				case 0x02:
					break;
				case 0x03:
					break;
				default:
					break;
			}
			return retval;
		}

		/// <summary>
		/// Decodes a date-time starting at index 0.
		/// </summary>
		public static DateTime GetDT(DateTime DTCur, params byte[] bytesDT)
		{
			return GetDT(DTCur, 0, bytesDT);
		}

		/// <summary>
		/// Bytes 0-1 hold the year high byte first, then month, day, hour, minute, second and
		/// hundredths; byte 4 and bytes 9-11 are not read. A 0xFFFF year or 0xFF month or day comes
		/// from DTCur; 0xFF time fields become 0.
		/// </summary>
		public static DateTime GetDT(DateTime DTCur, int start, params byte[] bytesDT)
		{
			int year = bytesDT[start] * 256 + bytesDT[start + 1];
			if (year == 0xFFFF) year = DTCur.Year;
			int month = bytesDT[start + 2];
			if (month == 0xFF) month = DTCur.Month;
			int day = bytesDT[start + 3];
			if (day == 0xFF) day = DTCur.Day;
			int hour = bytesDT[start + 5];
			if (hour == 0xFF) hour = 0;
			int minute = bytesDT[start + 6];
			if (minute == 0xFF) minute = 0;
			int second = bytesDT[start + 7];
			if (second == 0xFF) second = 0;
			// The hundredths byte is passed to DateTime as milliseconds.
			int msec = bytesDT[start + 8]; // 0xFF - not specifed
			if (msec == 0xFF) msec = 0;
			return new DateTime(year, month, day,
				hour, minute, second, msec);
		}

		/// <summary>
		/// Writes the 12-byte date-time that GetDT reads. Hundredths and the last two bytes are
		/// always 0.
		/// </summary>
		public static void DateToBytes(byte[] bt, int off, DateTime dt)
		{
			byte b = (byte)(dt.Year / 256);
			bt[off + 0] = b;
			bt[off + 1] = (byte)(dt.Year - b * 256);
			bt[off + 2] = (byte)dt.Month;
			bt[off + 3] = (byte)dt.Day;
			// Monday through Saturday keep 1 to 6, and Sunday, which DayOfWeek numbers 0, becomes
			// 7.
			bt[off + 4] = (byte)(dt.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)dt.DayOfWeek);
			bt[off + 5] = (byte)dt.Hour;
			bt[off + 6] = (byte)dt.Minute;
			bt[off + 7] = (byte)dt.Second;
			bt[off + 8] = 0; // 1/100
			// Byte 9 is 0x80 when the local clock is in daylight saving time, otherwise 0.
			if (dt.IsDaylightSavingTime())
				bt[off + 9] = 0x80;
			else
				bt[off + 9] = 0x00;
			bt[off + 10] = 0;
			bt[off + 11] = 0;
		}

		/// <summary>
		/// Joins the first six bytes with commas: {1,0,1,8,0,255} gives "1,0,1,8,0,255".
		/// </summary>
		private static string BytesToLogName(byte[] bytes)
		{
			string res = "";
			for (int i = 0; i < 5; i++)
			{
				res += bytes[i].ToString() + ",";
			}
			res += bytes[5].ToString();
			return res;
		}

		/// <summary>
		/// Next free id: the column maximum plus one, or 1 for an empty table.
		/// </summary>
		private const string sqlSelMaxId = "select coalesce( (select max({0}) + 1 from {1}), 1)";
		private const string sqlInsertConfTree = "insert into t_conftree (idnode, parentref, typedenom, nodename, objref, sortnum, etype) values ({0},{1},'{2}','{3}',{4},{5},1)";
		private const string sqlInsertFider = "insert into t_fiders (idobjects, idtypefider, idfiders, namefider, data_set) values(0,10, {0},'{1}',{2})";
		/// <summary>
		/// Placeholder {2} fills both the meter type and the subtype. drmeter is fixed at 15.
		/// </summary>
		private const string sqlInsertMeter = "insert into t_schet (idschet, idfiders, idtypeschet, idgrcom, serial, dt_start, drmeter, isactive, descr,callnum,idsubtypeschet) values({0},{1},{2},{8},{3},{4},15,{5},'{6}',{7},{2})";
		/// <summary>
		/// Links a new meter's fider to the concentrator as channel 1 with factor 1.
		/// </summary>
		private const string sqlInsertPortLink = "insert into t_fiderlink (idmaster,idslave,channel,dr,koef) values ({0},{1},1,1,1)";
		private const string sqlInsertFiderParam = @"insert into t_fidersparam(idfiders, paramname, val) values ({0},'{1}','{2}')";

		/// <summary>
		/// Puts each listed meter into the database. Unknown types and zero or non-numeric serials
		/// are logged and skipped, and an error on one meter does not stop the rest.
		/// </summary>
		private void HandleMeterList()
		{
			if (MeterList == null || MeterList.Count == 0) return;
			// Tree node under which new meters are added.
			int connectionId = GetRootNodeForDCUMeters();
			for (int i = 0; i < MeterList.Count; i++)
			{
				var meter = MeterList[i];
				try
				{
					if (meter.mType == eMeridianMeterType.UNKNOWN)
					{
						WWErrors.ToConsole(ARM.Properties.CommonResource.logUnknownMeterType.Trim() + " " + meter.Serial, new object[0]);
						continue;
					}
					ulong serial;
					if (!UInt64.TryParse(meter.Serial, out serial) || serial == 0)
					{
						WWErrors.ToConsole("Incorrect meter serial number = " + meter.Serial, new object[0]);
						continue;
					}
					// Matches an active meter by serial and type. A miss creates the meter; a hit
					// stores its id back into the list.
					object idSchetVal = ModuleDB.SelectScalarNE("select idschet from t_schet where serial={0} and idtypeschet={1} and dt_end is null", meter.Serial, (int)meter.mType);
					if (idSchetVal == null)
					{
						AddNewMeter(meter, IdFider, connectionId);
					}
					else
					{
						// The struct copy is changed and then written back so the id persists.
						meter.Id = (int)idSchetVal;
						MeterList[i] = meter;
					}
				}
				catch (Exception x)
				{
					WWErrors.ToConsole(ARM.Properties.CommonResource.cError + " " + ARM.Properties.CommonResource.cbAutoRefresh + " " + meter.Serial + " :" + x.Message, new object[0]);
				}
			}
		}

		/// <summary>
		/// Creates the fider, the meter, two tree nodes and the link to the concentrator, using
		/// next ids from max + 1, and returns the new meter id.
		/// </summary>
		private int AddNewMeter(sMeter meter, int masterId, int confTreeNodeId)
		{
			WWErrors.ToConsole(ARM.Properties.CommonResource.mnAddMeter + meter.Name, new object[0]);
			object fiderId = ModuleDB.SelectScalar(sqlSelMaxId, "idfiders", "t_fiders");
			object schetId = ModuleDB.SelectScalar(sqlSelMaxId, "idschet", "t_schet");
			// The meter interval selects the sp_grcom row; 40 is used when none matches.
			object igrcom = ModuleDB.SelectScalarNE("select idgrcom from sp_grcom where value={0}", meter.Interval) ?? 40;
			ModuleDB.ExecNonQuery(string.Format(sqlInsertFider, fiderId, meter.Name, MainVar.DateToDateTimeFormat(meter.DtStart)));
			ModuleDB.ExecNonQuery(string.Format(sqlInsertMeter, schetId, fiderId, (int)meter.mType, meter.Serial, MainVar.DateToDateTimeFormat(meter.DtStart), 1, meter.Name, "null", igrcom));
			//CONFTREE
			object newConfTreeId = ModuleDB.SelectScalar(sqlSelMaxId, "idnode", "t_conftree");
			// The fider node goes under the root node. The meter node takes the next id from a
			// subquery and goes under the fider node with sort number newConfTreeId + 1.
			ModuleDB.ExecNonQuery(string.Format(sqlInsertConfTree, newConfTreeId, confTreeNodeId, "FIDER", meter.Name, fiderId, newConfTreeId));
			ModuleDB.ExecNonQuery(string.Format(sqlInsertConfTree, "(select max(idnode) + 1 from t_conftree)", newConfTreeId, "METER", meter.Serial.ToString(), schetId, (int)newConfTreeId + 1));
			//masterId, slaveId
			ModuleDB.ExecNonQuery(string.Format(sqlInsertPortLink, masterId, (int)fiderId));
			// SOE meters also get a PHASE_CNT parameter of 1.
			if (meter.mType == eMeridianMeterType.SOE)
			{
				ModuleDB.ExecNonQuery(string.Format(sqlInsertFiderParam, fiderId, "PHASE_CNT", 1));
			}
			// Only the local copy gets the new id; the caller's list entry is unchanged.
			meter.Id = (int)schetId;
			return meter.Id;
		}

		#region HT handling

		/// <summary>
		/// Text encoding taken from the device code page.
		/// </summary>
		private readonly System.Text.Encoding enCode = System.Text.Encoding.GetEncoding(Device.CodePage);

		#endregion

	}
}
