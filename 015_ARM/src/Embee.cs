/*
 * Reads an Embee meter over a serial link, using a framed protocol in which each packet starts and
 * ends with 0xC0 and any 0xC0 or 0xDB inside is escaped. Every request goes through SendCommand.
 * It builds the frame with the address, command, zero password and checksum, stuffs it, writes it,
 * unstuffs the reply through ReadData, and checks the status byte and checksum. The reply is left
 * in the shared Buf and Len fields, and GetTime, GetArchiveDataAll and LoadLogEventData parse it
 * at fixed offsets before issuing the next command. Archive and journal loading turn those values
 * into SQL calls collected in queryResult and run by ExecSqls.
 */
using System;
using System.Data;
using System.Collections;
using System.Text;
using ARM.Properties;
using System.Threading;

namespace ARM
{
	public class Embee : MeterDevice
	{
		/// <summary>
		/// One feeder-to-meter link read from the database. Ch picks which 4-byte counter of a
		/// reply is used and only 1 to 8 are read, Koef scales the raw count, and idSlaveFider and
		/// Dr go into the stored SQL call.
		/// </summary>
		struct Channel {
			public int idSlaveFider;
			public int idSlaveMeter;
			public int Ch;
			public int Dr;
			public double Koef;
		};

		private int Len;

		// Commands
		private const byte CMD_END				= 0xC0;
		private const byte CMD_ESC				= 0xDB;
		private const byte CMD_SERNUM			= 0x30;
		private const byte CMD_GET_TIME			= 0x32;
		private const byte CMD_CORRECT_TIME		= 0x42;
		private const byte CMD_READ_CURRENT		= 0x43;
		private const byte CMD_READ_AUTO		= 0x44;
		private const byte CMD_READ_JOURNAL		= 0x45;

		//Error Codes
		private const byte Err_OK				= 0x20;
		private const byte Err_CRC				= 0x21;
		private const byte Err_LengthData		= 0x22;
		private const byte Err_Data				= 0x23;
		private const byte Err_Parametr			= 0x24;
		private const byte Err_LevelAccess		= 0x25;
		private const byte Err_ErrSupport		= 0x26;
		private const byte Err_SerialAbsent		= 0x27;
		private const byte Err_RAM				= 0x28;
		private const byte Err_ROM				= 0x29;
		private const byte Err_IntervalTime		= 0x2A;
		private const byte Err_SN_Exist			= 0x2B;

		/// <summary>
		/// Reply buffer shared by all commands; each SendCommand overwrites it, so a reply must be
		/// parsed before the next command is sent.
		/// </summary>
		byte[] Buf = new byte[1024];

		/// <summary>
		/// 0xFFFF stays as the address whenever the call number does not parse as a ushort.
		/// </summary>
		readonly byte addrHi = 0xFF;
		readonly byte addrLo = 0xFF;
		readonly byte[] emptyByte = new byte[]{};

		public Embee(IDataReader myRead, Connect con) : base(myRead, con)
		{
			capt = "Embee МСИ-" + this.Nmeter;
			deviceType = 1;
			
			try
			{
				nCall = myRead["CallNum"].ToString();
			}
			catch
			{
				nCall = "";
			}

			//if null serial then use nCall as serial
			if (nCall == "")
			{
				nCall = this.Nmeter;
			}
			ushort id;
			// Example: nCall "258" gives id 0x0102, so on a little-endian machine addrLo is 0x02
			// and addrHi is 0x01; "70000" or text fails to parse and keeps 0xFF 0xFF.
			if (ushort.TryParse(nCall, out id))
			{
				byte[] ba = BitConverter.GetBytes(id);
				addrLo = ba[0];
				addrHi = ba[1];
			}
		}

		/// <summary>
		/// CRC-8 with polynomial 0xB5 and start value 0 over indices 1 to len-3, skipping the
		/// leading 0xC0 and the trailing checksum and 0xC0. It works on unstuffed frames only:
		/// outgoing before stuffing, incoming after ReadData has unescaped them.
		/// </summary>
		static byte BCC(byte[] data, int len)
		{
			byte b;
			byte crc = 0;
			for (int i = 1; i < len - 2; i++)
			{
				crc ^= data[i];
				for (b = 0; b < 8; b++)
				{
					if ((byte)(crc & 0x80) != 0)
					{
						crc = (byte)((byte)(crc << 1) ^ 0xB5);
					}
					else
					{
						crc = (byte)(crc << 1);
					}
				}
			}
			return crc;
		}

		private static bool isCorrectBCC(byte[] buf, int len, byte CRC)
		{
			return BCC(buf, len) == CRC;
		}

		/// <summary>
		/// Maps the reply status byte at index 7 to a message; an unknown code has its hex
		/// appended, e.g. 0x30 gives the unknown-error text followed by "30".
		/// </summary>
		private static string getErrDescription(byte errCode)
		{
			switch (errCode)
			{
				case Err_OK: 
					return CommonResource.cNoError;
				case Err_CRC: 
					return CommonResource.logCrcError;
				case Err_LengthData: 
					return CommonResource.cDataLengthError;
				case Err_Data: 
					return CommonResource.cCommandParamError;
				case Err_Parametr: 
					return CommonResource.cCommandParamCountError;
				case Err_LevelAccess: 
					return CommonResource.cCommandAccesError;
				case Err_ErrSupport: 
					return CommonResource.cCommandNotSupported;
				case Err_SerialAbsent: 
					return CommonResource.cSerialAbsent;
				case Err_RAM: 
					return CommonResource.cRAMError;
				case Err_ROM: 
					return CommonResource.cROMError;
				case Err_IntervalTime: 
					return CommonResource.cIntervalTimeError;
				case Err_SN_Exist: 
					return CommonResource.cSNExistError;
				default: 
					return CommonResource.cUnknownError + errCode.ToString("X2");
			}
		}

		//Password for command execution 0x00 0x00 0x00 0x00 (level 0)
		static void GetPwd(ref byte[] arr, int start)
		{
			arr[start] = 0;
			arr[start + 1] = 0;
			arr[start + 2] = 0;
			arr[start + 3] = 0;
		}

		/// <summary>
		/// The first byte waits the full timeout and every later byte waits half of it. Bytes are
		/// skipped until a 0xC0 opens a frame. Then DB DC becomes C0, DB DD becomes DB, and DB
		/// followed by anything else is kept as both bytes. Reading stops at the closing 0xC0,
		/// which is stored too. A read that throws ends reception, and the count gathered so far is
		/// returned.
		/// </summary>
		private int ReadData(uint tim, ref byte[] buffer)
		{
			if (buffer == null) buffer = new byte[1024];
			int lentmp = 0;
			byte[] recieveBuf = new byte[1];
			try
			{
				comPort.Read(tim, recieveBuf, 1, false);
				while (recieveBuf[0] != CMD_END) comPort.Read(tim / 2, recieveBuf, 1, false);
				{
					// The opening 0xC0 is stored at index 0, so every reply offset used elsewhere
					// counts from the frame start.
					buffer[0] = recieveBuf[0];
					lentmp = 1;
					do
					{
						comPort.Read(tim / 2, recieveBuf, 1, false);
						if (recieveBuf[0] == CMD_ESC)
						{
							comPort.Read(tim / 2, recieveBuf, 1, false);
							if (recieveBuf[0] == 0xDC)
							{
								recieveBuf[0] = CMD_END;
							}
							else if (recieveBuf[0] == 0xDD)
							{
								recieveBuf[0] = CMD_ESC;
							}
							else
							{
								buffer[lentmp] = CMD_ESC;
								lentmp++; // 2-byte sequence: don't convert
							}
						}
						buffer[lentmp++] = recieveBuf[0];
						// Reception stops one slot short of capacity because an escape can write
						// two bytes in one pass; the length drops to 0 so SendCommand reports no
						// data.
						if (lentmp >= buffer.Length - 1)
						{
							WWErrors.ToConsole(CommonResource.logReadDataOverflow, buffer.Length);
							lentmp = 0;
							break;
						}
					}
					while (recieveBuf[0] != CMD_END);
				}
			}
			catch {}

			//dump
			if (useDump)
			{
				WWErrors.ToConsole("R<- " + BitConverter.ToString(buffer, 0, lentmp));
			}

			return (lentmp);
		}

		/// <summary>
		/// Stuffing packets
		/// </summary>
		/// <param name="buf"></param>
		/// <returns></returns>
		private byte[] CreateBufToSend(byte[] buf)
		{
			// Escapes bytes 1 to Length-2 and re-wraps them in 0xC0. Every char is below 0x100, so
			// the cast back to byte is lossless. When nothing needed escaping the lengths match
			// and the original array is returned; one inner 0xC0 turns a 13-byte frame into 14
			// bytes.
			string buft = "\xC0";
			for (int i = 1; i < buf.Length - 1; i++)
			{
				if (buf[i] == CMD_END)
				{
					buft += "\xDB\xDC";
				}
				else if (buf[i] == CMD_ESC)
				{
					buft += "\xDB\xDD";
				}
				else
				{
					buft += ((char)buf[i]);
				}
			}
			buft += "\xC0";

			if (buft.Length > buf.Length)
			{
				byte[] newBuf = new byte[buft.Length];
				for (int i = 0; i < buft.Length; i++)
				{
					newBuf[i] = (byte)buft[i];
				}
				return newBuf;
			}
			return buf;
		}

		private bool SendCommand(byte command, byte[] command_data, ref byte[] buf, ref int len)
		{
			// Layout: [0] C0, [1] 0, [2..3] address low/high, [4..5] FE FF, [6] command, [7..10]
			// password, [11..] data, then checksum and C0, which makes 13 fixed bytes. An empty
			// command gives 13 bytes with the checksum taken over indices 1 to 10.
			byte[] mm = new byte[13 + command_data.Length];
			mm[0] = CMD_END;
			mm[1] = 0x00;
			mm[2] = addrLo;
			mm[3] = addrHi;
			mm[4] = 0xFE;
			mm[5] = 0xFF;
			mm[6] = command;
			GetPwd(ref mm, 7);
			int i = 0;
			for (i = 0; i < command_data.Length; i++)
			{
				mm[i + 11] = command_data[i];
			}
			mm[mm.Length - 2] = BCC(mm, mm.Length);
			mm[mm.Length - 1] = CMD_END;

			comPort.Write(WriteTimeout, DelayHD, CreateBufToSend(mm));
			len = ReadData(ReadTimeout, ref buf);
			if (len <= 0)
			{
				handshake = false;
				throw new Exception(CommonResource.cNoDataCommand + command.ToString("X2") + ")");
			}
			// Nine bytes is the shortest reply that holds the status at index 7 plus checksum and
			// end byte; reply data begins at index 8.
			if (len < 9)
			{
				handshake = false;
				throw new Exception(CommonResource.cNotFullDataError);
			}
			if (buf[7] != Err_OK) //buf[6] - command
			{
				handshake = false;
				throw new Exception(CommonResource.cError + " - " + getErrDescription(buf[7]));
			}
			// The received checksum sits at len-2, just before the closing 0xC0; unlike the other
			// failures this one leaves handshake unchanged.
			if (isCorrectBCC(buf, len, buf[len - 2]))
			{
				return true;
			}
			throw new Exception(CommonResource.cWrongCrc);
		}

		/// <summary>
		/// Returns at once if already connected, otherwise requests the serial number up to repeat
		/// times with handHTimeOut between tries. SendCommand throws rather than returning false,
		/// so a failed attempt leaves the loop through the catch.
		/// </summary>
		public override void HandShake(int repeat)
		{
			try
			{
				if (handshake)
				{
					return;
				}
				bool first = true;
				int rep = repeat;
				while (!handshake && rep > 0)
				{
					if (!first)
					{
						Thread.Sleep((int)handHTimeOut);
					}
					handshake = SendCommand(CMD_SERNUM, emptyByte, ref Buf, ref Len);
					rep--;
					first = false;
				}
			}
			catch (Exception ex)
			{
				string cptn = Capt + CommonResource.cConnectionError;
				throw WWErrors.CatchException(ex, true, true, cptn);
			}
		}

		/// <summary>
		/// Six BCD bytes in order sec, min, hour, day, month, two-digit year. Example 30 15 10 05
		/// 03 24 gives 2024-03-05 10:15:30; impossible values make the DateTime constructor throw.
		/// </summary>
		private static DateTime DateTimeFromBuf(byte[] buf, int start)
		{
			int s = Functions.BCDtoInt(start, 1, buf);
			int m = Functions.BCDtoInt(start + 1, 1, buf);
			int h = Functions.BCDtoInt(start + 2, 1, buf);
			int d = Functions.BCDtoInt(start + 3, 1, buf);
			int n = Functions.BCDtoInt(start + 4, 1, buf);
			int y = Functions.BCDtoInt(start + 5, 1, buf) + 2000;
			return new DateTime(y, n, d, h, m, s);
		}
		//sec, min, hour, day, month, year
		private static byte[] DateTimeToBCD(DateTime dt)
		{
			byte[] buf = new byte[]{
									Functions.ByteToBCD(dt.Second),
									Functions.ByteToBCD(dt.Minute),
									Functions.ByteToBCD(dt.Hour),
									Functions.ByteToBCD(dt.Day),
									Functions.ByteToBCD(dt.Month),
									Functions.ByteToBCD(dt.Year - 2000)
							};
			return buf;
		}
		//day, month, year
		private static byte[] DateToBCD(DateTime dt)
		{
			byte[] buf = new byte[]{
									Functions.ByteToBCD(dt.Day),
									Functions.ByteToBCD(dt.Month),
									Functions.ByteToBCD(dt.Year - 2000)
							};
			return buf;
		}
		
		//sec, min, hour
		private static byte[] TimeToBCD(DateTime dt)
		{
			byte[] buf = new byte[]{
									Functions.ByteToBCD(dt.Second),
									Functions.ByteToBCD(dt.Minute),
									Functions.ByteToBCD(dt.Hour)
							};
			return buf;
		}

		/// <summary>
		/// Reading time from device
		/// </summary>
		/// <returns></returns>
		public override DateTime GetTime()
		{
			try
			{
				if (SendCommand(CMD_GET_TIME, emptyByte, ref Buf, ref Len))
				{
					//second, minute, hour, day, month, year
					return DateTimeFromBuf(Buf, 8);
				}
				throw new Exception("");
			}
			catch (Exception ex)
			{
				throw WWErrors.CatchException(ex, true, true, Capt + CommonResource.cReadDateTimeError2);
			}
		}

		/// <summary>
		/// Setting time for device
		/// </summary>
		/// <param name="newTime"></param>
		public override void SetTime(DateTime newTime)
		{
			DateTime dt = newTime;
			// A time that is not in daylight saving but was two hours earlier falls just after the
			// switch back, and the sync is skipped without error.
			if (!dt.IsDaylightSavingTime())
			{
				if (dt.AddHours(-2).IsDaylightSavingTime())
				{
					return;
				}
			}
			try
			{
				// Only seconds, minutes and hours are sent, so the meter date is untouched. On
				// success the time is read back with a second command just for the log line.
				if (SendCommand(CMD_CORRECT_TIME, TimeToBCD(newTime), ref Buf, ref Len))
				{
					WWErrors.ToConsole(Capt + CommonResource.logMeterSyncNewTime + GetTime().ToString(MainVar.cDTime));
				}
			}
			catch (Exception ex)
			{
				throw WWErrors.CatchException(ex, true, true, Capt + CommonResource.cMeterSyncError);
			}
		}

		public override void LoadProfileData()
		{
		}

		/// <summary>
		/// Big-endian 4-byte counter reversed for BitConverter on a little-endian machine; 00 00 01
		/// 02 gives 258.
		/// </summary>
		private uint BufToInt(byte[] buf, int start)
		{
			byte[] ba = new byte[4];
			ba[3] = buf[start++];
			ba[2] = buf[start++];
			ba[1] = buf[start++];
			ba[0] = buf[start++];
			return BitConverter.ToUInt32(ba, 0);
		}
		
		/// <summary>
		/// Loading archive data and put them to database
		/// </summary>
		/// <param name="channels"></param>
		private void GetArchiveDataAll(ArrayList channels)
		{
			//"последняя запись в базе" минимальная из последних записей по каждому из каналов
			DateTime lastDataBase = DateTime.Now;
			// 744 slots fit 8 current rows plus 92 days of 8 channels (8 + 736); a longer gap
			// grows the array.
			queryResult = new string[744];
			int i = 0;
			try
			{
				DateTime endDr = DateTime.Now;
				WWErrors.ToConsole(Capt + CommonResource.logLoadCurrentData);
				//ТЕКУЩИЕ
				if (SendCommand(CMD_READ_CURRENT, emptyByte, ref Buf, ref Len))
				{
					// In the current-values reply, channel n occupies offsets 8+4(n-1) to
					// 11+4(n-1), so channel 1 is at 8..11 and channel 8 at 36..39.
					foreach (Channel ch in channels)
					{
						//чтение 8-ми активных каналов
						if (ch.Ch >= 1 && ch.Ch <= 8)
						{
							//четыре байта данных  
							uint bPower = BufToInt(Buf, (ch.Ch - 1) * 4 + 8);
							queryResult[i++] = MainVar.MakeExecSQL("AddToData", ch.idSlaveFider + ", '" + endDr.ToString(MainVar.cDTime) + "', " + ((bPower) * ch.Koef).ToString("F6") + ", 1, 1, " + ch.Dr + ", 8, 0, 255,1,0");
						}
					}
				}

				// The start date is the earliest last-billing date over all channels, so no
				// channel misses a day; it starts at Now, so if every channel is current no day is
				// requested.
				for (int j = 0; j < channels.Count; j++)
				{
					DateTime lastDataBase1 = MeterDevice.GetLastDataBilling(((Channel)channels[j]).idSlaveMeter, 0);
					if (lastDataBase1 < lastDataBase)
					{
						lastDataBase = lastDataBase1;
					}
				}
				// Runs only when that date is before today, and the loop includes today.
				if (lastDataBase.Date < endDr.Date)
				{
					while (lastDataBase.Date <= endDr.Date)
					{
						WWErrors.ToConsole(Capt + CommonResource.cGetArchiveDataForDate + lastDataBase.ToString(MainVar.cDT));
						//АВТОМАТИЧЕСКИЕ daily data
						//It is necessary to subtract 1 day for corrent result
						if (!SendCommand(CMD_READ_AUTO, DateToBCD(lastDataBase.AddDays(-1)), ref Buf, ref Len))
						{
							break;
						}
						// The daily reply has a mode byte at offset 8, so counters start at 9, one
						// byte later than in the current reply. Mode 0 is stored with flag 100,
						// mode 1 with flag 201, and other modes store nothing for that day.
						byte mode = Buf[8];
						foreach (Channel ch in channels)
						{
							//чтение 8-ми активных каналов
							if (ch.Ch >= 1 && ch.Ch <= 8)
							{
								if (mode == 0 || mode == 1) //only daily markers & shift marker
								{
									int flags = 100;
									if (mode == 1)
									{
										flags = 201;
									}
	
									uint bPower = BufToInt(Buf, (ch.Ch - 1) * 4 + 9);
									// Doubles the array when the 744 slots run out, keeping the
									// statements already built.
									if (i >= queryResult.Length)
									{
										string[] grown = new string[queryResult.Length * 2];
										queryResult.CopyTo(grown, 0);
										queryResult = grown;
									}
									queryResult[i++] = MainVar.MakeExecSQL("AddToData", ch.idSlaveFider + ", '" + lastDataBase.ToString(MainVar.cDT) + "', " + ((bPower) * ch.Koef).ToString("F6") + ", 1, 1, " + ch.Dr + ", 8, 0, 255," + flags + ",0");
								}
							}
						}
						lastDataBase = lastDataBase.AddDays(1);
					}
				}
				ExecSqls();
				// Success is flagged only when at least one statement was built in either phase.
				if (i > 0)
				{
					GetAuOK = true;
				}
			}
			catch (Exception ex)
			{
				string cptn = Capt + CommonResource.cReadError;
				throw WWErrors.CatchException(ex, true, true, cptn);
			}
		}

		public override void LoadArchiveData()
		{
			WWErrors.ToConsole(CommonResource.logLoadArchiveDataFromDevice, this);
			// Selects links whose master is this feeder and whose meter has no end date, narrowed
			// to SubDevices when any are set.
			string sql = "select l.*,m.idSchet " +
				"from t_FiderLink l, t_schet m " +
				"where l.idSlave=m.idFiders " + 
				"and m.dt_end is null " +
				"and l.idMaster=" + idFider;
				if (SubDevices != null && SubDevices.Count > 0)
				{
					sql += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
				}
				
				IDataReader myReadCh = null;
			DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
			try
			{
				myReadCh = SQLQuery.Select(sql, DBToolKit.sqlConn, true);
				ArrayList channels = new ArrayList();
				// int.Parse and double.Parse throw on an empty or malformed column, and the
				// finally block still closes the reader.
				while (myReadCh.Read())
				{
					Channel ch;
						ch = new Channel();
						ch.idSlaveFider = int.Parse(myReadCh["idSlave"].ToString());
						ch.idSlaveMeter = int.Parse(myReadCh["idSchet"].ToString());
						ch.Ch = int.Parse(myReadCh["Channel"].ToString());
						ch.Dr = int.Parse(myReadCh["Dr"].ToString());
						ch.Koef = double.Parse(myReadCh["Koef"].ToString());
					channels.Add(ch);
				}
				// The reader is closed before the slow device traffic; finally closes it only if
				// an exception came first.
				myReadCh.Close();
				GetArchiveDataAll(channels);
			}
			finally
			{
				if (myReadCh != null && !myReadCh.IsClosed)
				{
					myReadCh.Close();
				}
			}
		}

		public override void LoadEnergyParam()
		{
		}

		/// <summary>
		/// Reading log event from device and put them to database
		/// </summary>
		public override void LoadLogEventData()
		{
			WWErrors.ToConsole(CommonResource.logLoadLogEventDataFromDevice, this);
			int i = 0;
			DateTime ct = DateTime.Now;
			queryResult = new string[1000];
			try
			{
				// Reading resumes from the time of the last stored event for this device and port.
				DateTime lastjurnal = MeterDevice.GetLastDataJurnal(IdDevice, PortID);
				DateTime curjurnal = lastjurnal;

				while (curjurnal < ct)
				{

					if (!SendCommand(CMD_READ_JOURNAL, DateTimeToBCD(curjurnal), ref Buf, ref Len))
					{
						break;
					}

					// Each event takes 8 bytes after the 8 header bytes, and the division drops
					// the checksum and end byte. Example: Len 26 gives (26-9)/8 = 2 events, at
					// offsets 8 and 16.
					int evnum = (Len - 9)/8;
					int indx = 8;

					while (evnum > 0)
					{
						curjurnal = DateTimeFromBuf(Buf, indx);
						// Only events newer than the last stored one and not later than now are
						// stored, so earlier rows are not duplicated.
						if (curjurnal > lastjurnal && curjurnal <= ct)
						{
							// The byte at offset 7 of each record is stored as the event code;
							// offsets 0 to 5 hold the BCD time.
							byte SubCode = Buf[indx + 7];
							queryResult[i++] = MainVar.MakeExecSQL("AddToLog", idFider + ", '" + curjurnal.ToString(MainVar.cDTimeMiSec) + "'," + SubCode);
						}

						evnum--;
						indx += 8;
					}
					curjurnal = curjurnal.AddSeconds(1);
					break;
				}
				ExecSqls();
			}
			catch (Exception ex)
			{
				string cptn = Capt + CommonResource.logLoadLogEventDataError;
				throw WWErrors.CatchException(ex, true, true, cptn);
			}
		}
	}
}
