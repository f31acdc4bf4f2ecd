/*
 * Talks to an energy meter over a serial link using 14-byte request frames. Each frame carries a
 * length byte, the meter address in BCD, a rolling request number and a CRC-16. The constructor
 * builds the CRC table and the expected reply address. After that, every command goes through
 * SendCommand, and its reply comes back through ReadData, which checks length, CRC, address and
 * request number. HandShake has to run first, because it resets the request counter and sets
 * grKoef and the echo handling. The profile, archive and event-log loaders then turn the replies
 * into AddToData/AddToLog statements that ExecSqls runs once per batch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace ARM
{
	public partial class EMS : MeterDevice
	{
		#region Var
		/// <summary>
		/// Becomes true the first time a reply turns out to be the request echoed back. From then
		/// on, every SendCommand reads and discards that echo.
		/// </summary>
		bool useEcho = false;
		/// <summary>
		/// Set from the EMP meter parameter, where 1 means true. It shifts reply offsets and block
		/// sizes in the profile, archive and handshake code.
		/// </summary>
		bool isEMP = false;
		byte _adp = 0;
		/// <summary>
		/// Request frame shared by each SendCommand. isEcho also compares incoming bytes against
		/// it, so it must still hold the last frame sent.
		/// </summary>
		byte[] SendStr = new byte[14];
		/// <summary>
		/// Lookup table for GetCRC16, filled once by gen() in the constructor.
		/// </summary>
		readonly ushort[] fcstab = new ushort[256];
		/// <summary>
		/// Sentinel that DecodeIntToDateTime returns for a zero, negative or invalid packed time.
		/// </summary>
		readonly DateTime NullDate = new DateTime(1, 1, 1, 0, 0, 0);
		/// <summary>
		/// The six BCD address bytes that ReadData expects at the start of every reply body.
		/// </summary>
		byte[] callBytes = new byte[6];
		/// <summary>
		/// Scaling factor for profile values. It stays 1 until HandShake computes it.
		/// </summary>
		double grKoef = 1;
		#endregion

		/// <summary>
		/// Hands out the next request number as two BCD digits. The counter counts 1..99 and wraps
		/// from 100 back to 1. Its decimal text is then parsed as hex, so a counter of 42 is sent
		/// as 0x42, and 99 is followed by 0x01.
		/// </summary>
		private byte ADP
		{
			get
			{
				_adp++;
				if (_adp > 99)
					_adp = 0x01;
				return byte.Parse(_adp.ToString(), System.Globalization.NumberStyles.HexNumber);
			}
			set
			{
				_adp = value;
			}
		}

		public EMS(IDataReader myRead, Connect con)
			: base(myRead, con)
		{
			// The CRC table must exist before any frame is built or checked.
			gen();
			byte[] b7 = new byte[7];
			// Pads Nmeter to 14 digits and fills b7[1..6] with the lowest digit pair first. For
			// example, "123456" gives 56 34 12 00 00 00, and callBytes receives exactly those six
			// bytes.
			StrToBCD(Nmeter, b7.Length, ref b7);
			Array.Copy(b7, 1, callBytes, 0, callBytes.Length);
			int x;
			if (MeterParam.ContainsKey("EMP") && int.TryParse(MeterParam["EMP"].ToString(), out x))
				isEMP = x == 1 ? true : false;
			// The configured zone count is raised by one and then clamped to 1..4, so a configured
			// 3 becomes 4 and a configured 0 becomes 1.
			zoneCount++;
			if (zoneCount > 4)
				zoneCount = 4;
			if (zoneCount <= 0)
				zoneCount = 1;
			if (MeterParam.ContainsKey("EMS_ONLY_CURRENT") && MeterParam["EMS_ONLY_CURRENT"].ToString().Trim() == "1")
				OnlyCurrent = true;
		}

		#region Read part

		/// <summary>
		/// Reads and discards up to need_len bytes, one at a time, each with half the read timeout.
		/// The first failing Read ends it silently.
		/// </summary>
		private void ReadEcho(int need_len)
		{

			byte[] tmp = new byte[need_len];

			try
			{
				byte[] bb = new byte[1];
				for (int i = 0; i < need_len; i++)
				{
					comPort.Read(ReadTimeout / 2, bb, 1, false);
					tmp[i] = bb[0];
				}
			}
			catch { }

		}

		/// <summary>
		/// Fills buf byte by byte until a Read throws. It returns how many bytes actually arrived,
		/// which can be fewer than buf.Length.
		/// </summary>
		private int ReadEcho(ref byte[] buf)
		{
			int cnt = 0;

			try
			{
				byte[] bb = new byte[1];
				for (int i = 0; i < buf.Length; i++)
				{
					comPort.Read(ReadTimeout / 2, bb, 1, false);
					buf[i] = bb[0];
					cnt++;
				}
			}
			catch { }

			return cnt;
		}

		/// <summary>
		/// The first frame byte was already consumed as the length, so tmp[0..11] is matched
		/// against SendStr[1..12].
		/// </summary>
		private bool isEcho(byte[] tmp)
		{
			for (int i = 1; i < tmp.Length; i++)
				if (tmp[i - 1] != SendStr[i])
					return false;
			return true;
		}

		/// <summary>
		/// Returns the reply body without its length byte, so buffer[0] holds frame byte 1. The
		/// result is the byte count, 0 on a timeout or a zero length byte, and -2 on a CRC
		/// mismatch. An address or request-number mismatch throws.
		/// </summary>
		private int ReadData(uint tim, ref byte[] buffer, bool checkEcho, byte adp)
		{
			if (buffer == null)
				buffer = new byte[5000];
			int count = 0;
			int need_len = 0;
			byte[] bb = new byte[1];
			int echo_read = 0;
			try
			{
				// The first byte of every frame is its total length, including itself. For
				// example, 14 means 13 more bytes follow.
				comPort.Read(tim, bb, 1, false);
				if (bb[0] == 0) return 0;
				need_len = bb[0];

				// A 14-byte frame of our own coming back looks like a reply of length 14. So the
				// next 13 bytes are compared with the request. On a match they are dropped and the
				// real reply's length byte is read. Otherwise they are kept as the start of the
				// reply.
				if (checkEcho)
				{
					byte[] tmp = new byte[SendStr.Length - 1];
					echo_read = ReadEcho(ref tmp);
					if (echo_read == SendStr.Length - 1 && isEcho(tmp))
					{
						useEcho = true;
						comPort.Read(tim, bb, 1, false);
						if (bb[0] == 0) return 0;
						need_len = bb[0];
					}
					else
					{
						for (int i = 0; i < echo_read; i++)
						{
							buffer[i] = tmp[i];
							count++;
						}
					}
				}

				// Stops one short of need_len because the length byte is not stored. It also stops
				// before overrunning the buffer.
				while (count < need_len - 1)
				{
					comPort.Read(tim / 2, bb, 1, false);
					buffer[count] = bb[0];
					count++;
					if (count >= buffer.Length - 1)
						break;
				}
			}
			catch
			{
				if (useDump)
				{
					WWErrors.ToConsole("R<- " + BitConverter.ToString(buffer, 0, count), new object[] { });
				}

				return 0;
			}

			if (useDump)
			{
				WWErrors.ToConsole("R<- " + BitConverter.ToString(buffer, 0, count), new object[] { });
			}

			if (!CheckCRC(buffer, count, need_len))
			{
				WWErrors.ToConsole(ARM.Properties.CommonResource.cWrongCrc);
				return -2;
			}

			// Body bytes 0..5 must equal the meter's address, so a reply from another meter is
			// rejected.
			if (count > 6)
			{
				for (int i = 0; i < 6; i++)
				{
					if (buffer[i] != callBytes[i])
						throw new Exception(ARM.Properties.CommonResource.cAnotherMeterAns);
				}
			}

			// Body byte 6 echoes the request number. The check is skipped when adp is 0 or when
			// replaying from a FilePort.
			if (adp > 0 && count > 7 && buffer[6] != adp)
			{
				if(!(comPort is FilePort))
					throw new Exception("ADP error (invalid response number)");
			}

			return count;
		}

		#endregion

		#region Common function
		/// <summary>
		/// Builds the table for a reflected CRC-16 with polynomial 0xA001. Each entry is one input
		/// byte shifted through eight rounds.
		/// </summary>
		private void gen()
		{
			for (int i = 0; i <= 255; i++)
			{
				ushort v = (ushort)i;
				for (int j = 8; j >= 1; j--)
				{
					if ((v & 1) == 1)
					{
						v = (ushort)((v >> 1) ^ 0xA001);
					}
					else
					{
						v >>= 1;
					}
				}
				fcstab[i] = (ushort)((v) & 0xFFFF);
			}
		}

		/// <summary>
		/// Pads value with leading zeros to countBCD*2 digits. It then writes digit pairs from the
		/// right end into outStr[1], outStr[2] and onward. The leftmost pair and outStr[0] are
		/// never written, which is why callers can set the length byte at index 0 before or after
		/// calling it.
		/// </summary>
		private static void StrToBCD(string value, int countBCD, ref byte[] outStr)
		{
			string s = value;
			int j = s.Length;
			for (; j < countBCD * 2; j++)
				s = "0" + s;

			j = s.Length;
			int cnt = 1;

			for (; j > 2; j--, j--)
			{
				string tmp = s.Substring(j - 2, 2);
				outStr[cnt] = byte.Parse(tmp, System.Globalization.NumberStyles.HexNumber);
				cnt++;
			}
		}

		/// <summary>
		/// Table-driven CRC over len bytes from start, seeded with fcs. Callers pass 0 as the seed
		/// and store the result low byte first.
		/// </summary>
		private ushort GetCRC16(ref byte[] buf, ushort fcs, int start, int len)
		{
			ushort j = 0;

			for (j = (ushort)start; len > 0; len--)
			{
				byte b = buf[j];
				fcs = (ushort)((fcs >> 8) ^ fcstab[(fcs ^ b) & 0xff]);
				j++;
			}

			return (fcs);
		}

		/// <summary>
		/// Rebuilds the full frame by putting the length byte fb back in front of the body. It then
		/// runs the CRC over everything except the last two bytes and compares the result with
		/// those bytes read as little-endian. For a 14-byte frame, len is 13, the CRC covers frame
		/// bytes 0..11, and it is compared with bytes 12..13.
		/// </summary>
		private bool CheckCRC(byte[] buf, int len, int fb)
		{
			if (len <= 2)
				return false;

			byte[] crcByte = new byte[len + 1];
			crcByte[0] = (byte)fb;
			for (int i = 1; i <= len; i++)
				crcByte[i] = buf[i - 1];

			ushort crc16 = GetCRC16(ref crcByte, 0, 0, len - 1);
			ushort final = BitConverter.ToUInt16(crcByte, len - 1);
			return (crc16 == final);
		}

		/// <summary>
		/// Unpacks a 32-bit time. Bits 25-31 hold the year after 2000, 21-24 the month, 16-20 the
		/// day, 11-15 the hour, 5-10 the minutes and 0-4 the seconds divided by two. For example, a
		/// seconds field of 7 gives 14 s. A value of zero or a negative value, meaning bit 31 is
		/// set, gives NullDate. So does an invalid field such as month 0, because the DateTime
		/// constructor throws.
		/// </summary>
		private DateTime DecodeIntToDateTime(int dt)
		{
			try
			{
				if (dt > 0)
				{
					int day = (dt >> 16) & 0x1f;
					int month = (dt >> 21) & 0x0f;
					int year = (dt >> 25) & 0x7f;
					int hour = (dt >> 11) & 0x1f;
					int minute = (dt >> 5) & 0x3f;
					int second = (dt & 0x1f) << 1;
					year = 2000 + year;
					return new DateTime(year, month, day, hour, minute, second);
				}
				else
					return NullDate;
			}
			catch { return NullDate; }
		}
		#endregion

		#region Send params

		private bool SendCommand(byte prm, byte index0, out byte adp)
		{
			return SendCommand(prm, index0, 0x00, out adp);
		}

		/// <summary>
		/// Sends a request and reads its reply, without echo checking, up to five times. It returns
		/// the first positive length. Address and request-number exceptions from ReadData are not
		/// caught here, so they end the retries immediately.
		/// </summary>
		private int SendCommand_(byte prm, byte index0, byte index1, ref byte[] buf, out byte adp)
		{
			int repeatCall = 5;
			int rc = 0;
			while (rc++ < repeatCall)
			{
				if (SendCommand(prm, index0, index1, out adp))
				{
					int len = ReadData(ReadTimeout, ref buf, false, adp);
					if (len > 0)
						return len;
				}
			}

			throw new Exception(ARM.Properties.CommonResource.cReadError);
		}

		private bool SendCommand(byte prm, byte index0, byte index1, out byte adp)
		{
			// Takes a fresh request number before building the frame, so a failed send still uses
			// up a number.
			adp = ADP;
			try
			{
				//формирование заголовка			 
				StrToBCD(Nmeter, Nmeter.Length, ref SendStr);

				// Frame layout: [0] total length 14, [1..6] address, [7] request number, [8] 0x01,
				// [9] command, [10..11] indexes, [12..13] CRC, low byte first.
				SendStr[0] = 0x0E;
				SendStr[7] = adp;
				SendStr[8] = 0x01;

				SendStr[9] = prm;

				SendStr[10] = index0;
				SendStr[11] = index1;

				ushort tmp = GetCRC16(ref SendStr, 0, 0, 12);
				SendStr[12] = BitConverter.GetBytes(tmp)[0];
				SendStr[13] = BitConverter.GetBytes(tmp)[1];
				comPort.Write(WriteTimeout, DelayHD, SendStr);

			}
			catch { return false; }

			// With an echoing line, the echo is consumed here so that the next ReadData starts at
			// the meter's reply.
			if (useEcho)
			{
				ReadEcho(SendStr.Length);
			}
			return true;
		}

		/// <summary>
		/// Formats the byte as two hex digits and parses them back as hex. The result is
		/// numerically equal to buf[start].
		/// </summary>
		private static byte ByteFromBCD(byte[] buf, int start)
		{
			return byte.Parse(BitConverter.ToString(buf, start, 1), System.Globalization.NumberStyles.HexNumber);
		}

		/// <summary>
		/// Safe clear com-port buffer
		/// </summary>
		private void ClearPort()
		{
			byte[] bb = new byte[1];
			// Each Read waits a fifth of the read timeout. Leftover bytes are drained until a Read
			// throws.
			uint wt = ReadTimeout / 5;
			try
			{

				while (true)
				{
					comPort.Read(wt, bb, 1);
				}
			}
			catch { }
		}
		#endregion

		public override DateTime GetTime()
		{
			// In current-only mode the meter is not asked, and the local clock is returned.
			if (OnlyCurrent)
				return DateTime.Now;

			byte adp;
			if (SendCommand(0, 0, out adp))
			{
				byte[] Inbuf = new byte[70];

				int cnt = ReadData(ReadTimeout, ref Inbuf, true, adp);

				if (cnt <= 0)
					throw new Exception(ARM.Properties.CommonResource.cGetTimeNoData);

				// The packed time starts at body offset 8.
				int dt = BitConverter.ToInt32(Inbuf, 8);
				DateTime NewTime = DecodeIntToDateTime(dt);
				if (NewTime == NullDate)
					throw new Exception(ARM.Properties.CommonResource.cGetTimeDataError);

				return NewTime;
			}
			else
				throw new Exception(ARM.Properties.CommonResource.cGetTimeNoData);
		}

		/// <summary>
		/// Builds an 8-byte key. An empty password or "0000" leaves all eight bytes at 0xFF. A
		/// shorter password is padded on the right with '0' characters, and only the first eight
		/// characters are used. For example, "1234" becomes the codes of "12340000".
		/// </summary>
		private static byte[] PwdToArray(string pwd)
		{
			byte[] outStr = new byte[8];
			for (int i = 0; i < 8; i++)
				outStr[i] = 0xff;
			if (pwd != "" && pwd != "0000")
			{
				if (pwd.Length < 8)
				{
					for (; pwd.Length != 8; )
						pwd = pwd + "0";
				}
				for (int i = 0; i < 8; i++)
				{
					outStr[i] = (byte)pwd[i];
				}
			}
			return outStr;
		}

		public override void SetTime(DateTime newTime)
		{
			WWErrors.ToConsole(ARM.Properties.CommonResource.logSetTime2, this);

			try
			{
				bool makeMTime = false;

				byte[] send;
				byte[] inBuf;
				byte[] parAfter;
				byte[] parBefor = new byte[27];
				ushort crc;

				// The correction is computed from the meter's own clock. GetTime throws if the
				// meter gives no time.
				DateTime curTime = GetTime();

				if (curTime.Year < 2000)
					throw new Exception(ARM.Properties.CommonResource.cReadDateTimeError);

				// The target time is two seconds ahead. The correction is the absolute difference
				// in seconds, capped at 127 and then at 50. For example, a meter at 12:01:00 and a
				// newTime of 12:00:10 give a target of 12:00:12, a difference of 48 s, and cd =
				// 48.
				DateTime plusSec = newTime.AddSeconds(2);
				TimeSpan ts = plusSec - curTime;

				byte cd = (byte)Math.Min(Math.Abs((int)(ts).TotalSeconds), 0x7F);

				if (!makeMTime && cd == 0)
				{
					WWErrors.ToConsole(ARM.Properties.CommonResource.logSetTimeNotNeed, this);
					return;
				}

				if (cd > 50)
				{
					cd = 50;
					if (!makeMTime)
						WWErrors.ToConsole(ARM.Properties.CommonResource.logCannotSync50, this);
				}

				// A negative correction is sent as its two's complement in one byte. With cd = 48,
				// ~(47) gives 0xD0.
				if (plusSec < curTime)
				{
					cd = (byte)(~(cd - 1));
				}

				if (makeMTime)
				{
					send = new byte[37];
					send[0] = 37;
				}
				else
				{
					send = new byte[30];
					send[0] = 30;
				}

				StrToBCD(Nmeter, Nmeter.Length, ref send); // Номер прибора в BCD формате
				send[7] = 0x01;
				send[8] = 0x03;
				send[9] = 0x4d;
				send[10] = 0x2f;
				send[11] = 0x08;
				send[12] = 0x22;
				send[13] = 0x3c;
				send[14] = 0x60;
				send[15] = 0x4d;
				send[16] = 0xfa;
				for (int k = 17; k <= 24; k++)
					send[k] = 0x00;

				if (makeMTime)
				{
					DateTime syncTime = DateTime.Now.AddSeconds(1);
					send[25] = 0x80;
					send[26] = 0x1f;
					send[27] = 0x00;
					send[28] = byte.Parse(syncTime.Second.ToString(), System.Globalization.NumberStyles.AllowHexSpecifier);
					send[29] = byte.Parse(syncTime.Minute.ToString(), System.Globalization.NumberStyles.AllowHexSpecifier);
					send[30] = byte.Parse(syncTime.Hour.ToString(), System.Globalization.NumberStyles.AllowHexSpecifier);
					send[31] = 0x00;
					send[32] = byte.Parse(syncTime.Day.ToString(), System.Globalization.NumberStyles.AllowHexSpecifier);
					send[33] = byte.Parse(syncTime.Month.ToString(), System.Globalization.NumberStyles.AllowHexSpecifier);
					send[34] = byte.Parse(((byte)(syncTime.Year - 2000)).ToString(), System.Globalization.NumberStyles.AllowHexSpecifier);
					crc = GetCRC16(ref send, 0, 0, 35);
					send[35] = BitConverter.GetBytes(crc)[0];
					send[36] = BitConverter.GetBytes(crc)[1];
				}
				else
				{
					// Bytes 25..27 carry the correction. The CRC covers bytes 0..27 and is stored
					// at 28..29.
					send[25] = 0xa0;
					send[26] = 0x00;
					send[27] = cd; // Количество 10 секундных периодов

					crc = GetCRC16(ref send, 0, 0, 28);
					send[28] = BitConverter.GetBytes(crc)[0];
					send[29] = BitConverter.GetBytes(crc)[1];
				}

				comPort.Write(WriteTimeout, DelayHD, send);

				#region Чтение P2

				inBuf = new byte[70];

				// The first reply must have at least 29 bytes. Body bytes 16..23 are used as the
				// 8-byte challenge.
				if (ReadData(ReadTimeout, ref inBuf, false, 0) < 29)
					throw new Exception(ARM.Properties.CommonResource.cReadP2Error);
				parAfter = CryptDES.ToBinaryArray(new byte[8] { inBuf[16], inBuf[17], inBuf[18], inBuf[19], inBuf[20], inBuf[21], inBuf[22], inBuf[23] });

				// CryptDES.des works on bit arrays and writes its result back into parAfter, with
				// the password-derived key. outPar is therefore the converted result.
				CryptDES.des(CryptDES.ToBinaryArray(PwdToArray(password)), parAfter, 1);

				byte[] outPar = CryptDES.BinaryToArray(parAfter);
				#endregion

				#region Отправка комманды Р3
				// The length byte 27 is set first. StrToBCD writes only from index 1, so it is
				// kept.
				parBefor[0] = 27;
				StrToBCD(Nmeter, Nmeter.Length, ref parBefor);

				parBefor[0 + 7] = 0x01;
				parBefor[1 + 7] = 0x05;
				parBefor[2 + 7] = 0x00;
				parBefor[3 + 7] = 0x00;
				parBefor[4 + 7] = 0x00;
				parBefor[5 + 7] = 0x00;
				parBefor[6 + 7] = 0x00;
				parBefor[7 + 7] = 0x00;
				parBefor[8 + 7] = 0x00;
				parBefor[9 + 7] = 0x00;
				// результат выполнения функции DES
				parBefor[10 + 7] = outPar[0];
				parBefor[11 + 7] = outPar[1];
				parBefor[12 + 7] = outPar[2];
				parBefor[13 + 7] = outPar[3];
				parBefor[14 + 7] = outPar[4];
				parBefor[15 + 7] = outPar[5];
				parBefor[16 + 7] = outPar[6];
				parBefor[17 + 7] = outPar[7];

				// The CRC covers bytes 0..24 and is stored at 25..26, which completes the 27-byte
				// frame.
				crc = GetCRC16(ref parBefor, 0, 0, 25);
				parBefor[18 + 7] = BitConverter.GetBytes(crc)[0];
				parBefor[19 + 7] = BitConverter.GetBytes(crc)[1];
				comPort.Write(WriteTimeout, DelayHD, parBefor);
				#endregion

				#region Чтение P4
				if (ReadData(ReadTimeout, ref inBuf, false, 0) < 10)
					throw new Exception(ARM.Properties.CommonResource.cReadP4Error);

				// Body byte 7 of the final reply is a status code. 11 and 10 are reported as wrong
				// password and wrong data, 6 is success, and anything else is an error.
				if (inBuf[7] == 11)
					throw new Exception(ARM.Properties.CommonResource.cSyncWrongPass);

				if (inBuf[7] == 10)
					throw new Exception(ARM.Properties.CommonResource.cSyncWrongData);

				if (inBuf[7] == 6)
				{
					WWErrors.ToConsole(ARM.Properties.CommonResource.cSyncSuccess, this);
				}
				else
					throw new Exception(ARM.Properties.CommonResource.cSyncError2);
				#endregion

			}
			catch (Exception ex)
			{
				// Every failure, including the status codes above, is logged here and not
				// rethrown, so callers cannot tell success from failure.
				WWErrors.ToConsole(ARM.Properties.CommonResource.cSyncError2, ex);
			}
		}

		#region Read profil
		/// <summary>
		/// Reads len packed-BCD bytes, least significant pair first. For example, 0x56 0x34 0x12
		/// gives 56 + 3400 + 120000 = 123456.
		/// </summary>
		static double MakeValueFromBCD(byte[] buf, int start, int len)
		{
			long pow = 1;
			double d = 0;
			for (int i = 1; i <= len; i++)
			{
				byte ll = buf[start + i - 1];
				int value = (byte)(ll & 0xf);
				value = (byte)((((ll & 0xF0) >> 4) * 10) + value);
				d += value * pow;
				pow *= 100;
			}
			return d;
		}

		/// <summary>
		/// Walks from cntDay days back up to today. For each day it reads the four directions block
		/// by block, queues one AddToData row per stored point, and runs them once per day.
		/// </summary>
		public override void LoadProfileData()
		{
			if (OnlyCurrent)
				return;

			int engPerPoint = 8;
			if (isEMP)
				engPerPoint = 9;

			DateTime ld = GetLastPointProfilV2(IdDevice, PortID);
			DateTime cd = DateTime.Now;
			ld = ld.Date;
			int cntDay = GetCountDays(ld, cd);
			// The day number is sent as a single byte, so no more than 255 days back are
			// requested.
			if (cntDay > 255)
				cntDay = 255;

			WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadProfileDataFromDate + ld.ToString(MainVar.cDT), this);

			if ((cd - ld).TotalMinutes < meterInterval)
			{
				WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadProfileDataNotNeed, this);
				return;
			}

			for (short i = (short)cntDay; i >= 0; i--)
			{
				WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadProfileDataDays + cd.AddDays(-i).ToString(MainVar.cDT), this);

				// Sized for every point of one day in four directions. For a 30-minute interval
				// that is 24*2*4 = 192 rows.
				queryResult = new string[24 * (60 / meterInterval) * 4];
				int queryCounter = 0;

				byte[] getp = new byte[250];

				byte drk;

				int count_in_block = 8;
				if (isEMP)
					count_in_block = 48;
				for (byte dr = 1; dr <= 4; dr++)
				{

					byte pg_num = (byte)i;
					DateTime tp = cd.Date.AddDays(-i);
					// Number of blocks to request for the day. Today counts only elapsed minutes,
					// and other days count 1440. For example, with a 30-minute interval and 8
					// points per block, a full day needs 48/8 = 6 blocks, and 10:15 today gives
					// 615/30 = 20 points, which round up to 3 blocks.
					int dnp = (int)Math.Ceiling((i == 0 ? (int)cd.TimeOfDay.TotalMinutes : 1440) / meterInterval / (count_in_block * 1.0));
					int start_num = (i == cntDay ? (int)Math.Ceiling(((ld.TimeOfDay.TotalMinutes / meterInterval) + 0) / count_in_block) - 1 : 0);
					if (start_num < 0) start_num = 0;
					for (byte iblok = (byte)start_num; iblok < dnp; iblok++)
					{
						// A 10-byte reply carries no point data, so the block is skipped.
						if (SendCommand_(Dr2Prm(dr), pg_num, iblok, ref getp, out drk) == 10)
						{
							continue;
						}

						for (int sp = 0; sp < count_in_block; sp++)
						{
							// Each point is a little-endian 16-bit value after the header of
							// engPerPoint bytes. 0xFFFF marks an empty slot.
							ushort v = BitConverter.ToUInt16(getp, engPerPoint + sp * 2);

							if (v == 0xFFFF) continue;

							// Scales by grKoef/20000. For example, v = 5000 with grKoef = 2 gives
							// 0.5.
							double val = (v * grKoef / 1000d) / 10d / 2d;
							// q is the 1-based slot of the day. The slot's start time is the day
							// start plus (q-1) intervals.
							int q = (iblok * count_in_block) + sp + 1;
							if (q > 0)
							{
								tp = tp.Date.AddMinutes((q - 1) * meterInterval);
								// Skips points whose interval has not yet ended and points older
								// than the last stored date.
								if (!((tp.AddMinutes(meterInterval) >= cd) || (tp < ld)))
								{

									queryResult[queryCounter++] =
										MainVar.MakeExecSQL("AddToData",
											idFider + "," +
											"'" + tp.ToString(MainVar.cDTime) + "'," +
											val.ToString() + ",1,1," + dr.ToString() + ",29,0,255,100," + q.ToString());	
								}
							}

						}//цикл по блоку
					}//цикл по архиву
				}

				ExecSqls();

				if (queryCounter > 0)
					GetGrOK = true;
			}//по дням
		}

		/// <summary>
		/// When lastDate differs from SetDate, steps back one interval and truncates to midnight.
		/// It then deletes this feeder's d_gr and d_gr30 rows from that date onward and returns the
		/// adjusted date.
		/// </summary>
		private DateTime DeletePrevDayGr(DateTime lastDate)
		{
			if (lastDate != SetDate)
			{
				lastDate = lastDate.AddMinutes(-meterInterval);
				lastDate = lastDate.Date;
				ModuleDB.ExecNonQuery(string.Format("delete from d_gr where idfiders = {0} and dt >= {1}",
					idFider, MainVar.DateToDateTimeFormat(lastDate)));
				ModuleDB.ExecNonQuery(string.Format("delete from d_gr30 where idfiders = {0} and dt >= {1}",
					idFider, MainVar.DateToDateTimeFormat(lastDate)));
			}
			return lastDate;
		}
		
		/// <summary>
		/// Maps directions 1..4 to commands 2..5. Any other value maps to 2.
		/// </summary>
		byte Dr2Prm(byte dr)
		{
			switch (dr)
			{
				case 1:
					return 2;
				case 2:
					return 3;
				case 3:
					return 4;
				case 4:
					return 5;
				default:
					return 2;
			}
		}
		#endregion

		#region Read Archive random

		/// <summary>
		/// Index 0 reads the current totals with command 8, using 6-byte BCD values. Indexes 1..d
		/// read month-start snapshots with command 7 and page di-1, using 4-byte values. Each
		/// snapshot row stores the difference from the previously read, more recent totals, clamped
		/// at zero.
		/// </summary>
		private void GetArhiveDataEMP()
		{
			double k_0 = 0.001;
			double k_1 = 0.001;
			DateTime lastDate = GetLastDataBilling(IdDevice, PortID);
			DateTime curDate = DateTime.Now;
			DateTime PT = new DateTime(curDate.Year, curDate.Month, 1);
			int d = GetCountFirstDay(lastDate, curDate);
			// Limited to 16 months back.
			if (d > 16)
				d = 16;
			double[,] val = new double[4, 5];
			double[,] dval = new double[4, 5];

			List<byte> dirs = new List<byte> { 0, 1, 2, 3 };
			byte adp;

			for (int di = 0; di <= d; di++)
			{
				int resultCounter = 0;
				queryResult = new string[16];
				DateTime ppp = DateTime.Now;
				if (di == 0)
				{
					ppp = DateTime.Now;
					WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadCurrentData, this);
					byte[] InBuf = new byte[500];

					// Short replies skip the month entirely. dval keeps the last totals that were
					// read, so the next difference spans the gap.
					if (SendCommand_(8, 0, 00, ref InBuf, out adp) <= 10)
						continue;

					foreach (byte direct in dirs)
					{
						TranslateSums(InBuf, val, direct, 6, k_0);
						CopyMassive(val, dval, direct);
					}
				}
				else
				{
					ppp = PT.AddMonths(-di + 1);

					WWErrors.ToConsole(ARM.Properties.CommonResource.logGetArhiveDataForDate + ppp.ToString(), this);

					byte[] InBuf = new byte[500];
					if (SendCommand_(7, (byte)(di - 1), 00, ref InBuf, out adp) <= 10)
						continue;

					foreach (byte direct in dirs)
					{
						TranslateSums(InBuf, val, direct, 4, k_1);
						// The raw totals are kept aside so that the next, older month is
						// subtracted from this month's reading and not from the computed
						// difference.
						double[,] raw = new double[4, 5];
						CopyMassive(val, raw, direct);
						for (int z = 0; z < 4; z++)
						{
							val[direct, z] = dval[direct, z] - val[direct, z];
							if (val[direct, z] < 0)
								val[direct, z] = 0;
						}
						CopyMassive(raw, dval, direct);
					}
				}

				foreach (byte direct in dirs)
				{
					// With one zone, only tariff 1 is stored, under zone 0. Otherwise zones
					// 0..zoneCount-1 take the total followed by the tariffs. At most 4 directions
					// times 4 zones fills the 16 slots.
					if (zoneCount == 1)
					{
						queryResult[resultCounter++] =
							MainVar.MakeExecSQL("AddToData",
								idFider + "," +
								"'" + ppp.ToString(MainVar.cDTime) + "'," +
								val[direct, 1].ToString() + ", 1,1," + (((byte)(direct + 1)).ToString() + ",8,0,255,1,0"));
					}
					else
					{
						for (int i = 0; i < zoneCount; i++)
						{
							queryResult[resultCounter++] =
								MainVar.MakeExecSQL("AddToData",
								idFider + "," +
								"'" + ppp.ToString(MainVar.cDTime) + "'," +
								val[direct,i].ToString() + ",1,1," + (((byte)(direct + 1)).ToString() + ",8," + i.ToString() + ",255,1,0"));
						}
					}
				}

				ExecSqls();

				if (resultCounter > 0)
					GetAuOK = true;
			}
		}

		private void CopyMassive(double[,] m1, double[,] m2, int direct)
		{
			for (int i = 0; i < m1.GetLength(1); i++)
			{
				m2[direct, i] = m1[direct, i];
			}
		}

		/// <summary>
		/// Column 0 becomes the sum of tariffs 1..3, which are read as consecutive BCD values.
		/// Without EMP every direction starts at offset 8. With EMP each direction is shifted by
		/// four values plus one. For example, EMP with vallen 4 and dr 2 starts at 41.
		/// </summary>
		private void TranslateSums(byte[] buf, double[,] curVal, int dr, int vallen, double koef)
		{
			curVal[dr, 0] = 0;
			int f = 8;
			if (isEMP)
				f += dr * (4 * vallen) + 1;
			for (int i = 1; i <= 3; i++)
			{
				curVal[dr, i] = MakeValueFromBCD(buf, f + vallen * (i - 1), vallen) * koef;
				curVal[dr, 0] += curVal[dr, i];
			}
		}
		#endregion

		#region ReadLog

		private void GetLogEventData()
		{
			DateTime lastDate = GetLastDataJurnal(idDevice, PortID);
			queryResult = new string[200];
			int resultCounter = 0;
			byte adp;

			// First log section (index1 0): up to 33 entries, each with two packed times at
			// offsets 8 and 12. Reading ends at a 10-byte reply, at an all-zero entry, or at the
			// first time not newer than the last stored log date.
			for (byte i = 0; i < 33; i++)
			{
				if (SendCommand(10, i, out adp))
				{
					byte[] InBuf = new byte[250];
					int cnt = ReadData(ReadTimeout, ref InBuf, false, adp);

					if (cnt <= 0)
						throw new Exception(ARM.Properties.CommonResource.cGetLogEventDataEmsError1);

					if (cnt == 10)
						break;

					int dt = BitConverter.ToInt32(InBuf, 8);
					DateTime NewTime = DecodeIntToDateTime(dt);
					int dtue = BitConverter.ToInt32(InBuf, 12);
					DateTime tue = DecodeIntToDateTime(dtue);

					if (dt == 0 && dtue == 0)
						break;

					if (tue > lastDate)
					{
						queryResult[resultCounter++] =
						 MainVar.MakeExecSQL("AddToLog",
						  idFider + ", " +
						  "'" + tue.ToString(MainVar.cDTimeMiSec) + "', " +
						  2.ToString());
					}
					else break;

					if (NewTime > lastDate)
					{
						queryResult[resultCounter++] =
						 MainVar.MakeExecSQL("AddToLog",
						  idFider + ", " +
						  "'" + NewTime.ToString(MainVar.cDTimeMiSec) + "', " +
						  1.ToString());
					}
					else break;
				}

			}

			// Second section (index1 1): up to 10 entries with a time and a status byte. The event
			// code is "10" followed by the status, with statuses above 7 mapped to 255. For
			// example, status 3 gives 103.
			for (byte i = 0; i < 10; i++)
			{
				if (SendCommand(10, i, 0x01, out adp))
				{
					byte[] InBuf = new byte[250];
					int cnt = ReadData(ReadTimeout, ref InBuf, false, adp);

					if (cnt <= 0)
						throw new Exception(ARM.Properties.CommonResource.cGetLogEventDataEmsError2);

					int dt = BitConverter.ToInt32(InBuf, 8);
					byte status = InBuf[12];
					DateTime NewTime = DecodeIntToDateTime(dt);

					if (dt == 0)
						break;

					if (NewTime > lastDate)
					{
						if (status > 0x07)
							status = 255;

						queryResult[resultCounter++] =
						 MainVar.MakeExecSQL("AddToLog",
						  idFider + ", " +
						  "'" + NewTime.ToString(MainVar.cDTimeMiSec) + "'," +
						  (10).ToString() + status.ToString());
					}
					else break;

				}

			}

			// Third section (index1 2): a single entry, logged with code 3 when it is newer than
			// lastDate.
			if (SendCommand(10, 0, 2, out adp))
			{
				byte[] InBuf = new byte[250];
				int cnt = ReadData(ReadTimeout, ref InBuf, false, adp);

				if (cnt <= 0)
					throw new Exception(ARM.Properties.CommonResource.cGetLogEventDataEmsError3);

				int dt = BitConverter.ToInt32(InBuf, 8);

				if (dt != 0)
				{
					DateTime NewTime = DecodeIntToDateTime(dt);

					if (NewTime > lastDate)
					{
						queryResult[resultCounter] =
							MainVar.MakeExecSQL("AddToLog",
								idFider + ", " +
								"'" + NewTime.ToString(MainVar.cDTimeMiSec) + "', " +
								(3).ToString());
					}
				}
			}

			ExecSqls();
		}
		#endregion

		#region Base function

		///<exception cref="CommonMasterException"/>
		public override void HandShake(int repeat)
		{
			handshake = false;
			// Stale bytes are drained, and the request counter restarts so the first frame carries
			// number 0x01.
			ClearPort();

			int rntime = 0;
			_adp = 00;

			WWErrors.ToConsole(ARM.Properties.CommonResource.logReadMeterParams, this);

			while ((!handshake) && (rntime++ < repeat))
			{
				byte adp;
				// Index 1 asks for identity data: a type byte at 8, a 16-byte ASCII name at 9 and
				// a 16-byte serial at 25. Both strings are cut at the first NUL.
				if (SendCommand(00, 01, out adp))
				{
					byte[] InBuf = new byte[70];
					int cnt = ReadData(ReadTimeout, ref InBuf, true, adp);

					if (cnt <= 0)
						continue;
					byte tip = InBuf[0x08];
					string name = System.Text.Encoding.ASCII.GetString(InBuf, 9, 16).Trim('\0');
					string snum = System.Text.Encoding.ASCII.GetString(InBuf, 25, 16).Trim('\0');
					if(snum.Contains("\0"))
						snum = snum.Split('\0')[0];
					ulong.TryParse(snum, out MeterSerial);
					string info = string.Format(ARM.Properties.CommonResource.cMeterInfo, tip, name, snum);
					if (isEMP)
						info = ARM.Properties.CommonResource.cMeterInfoEMP;

					WWErrors.ToConsole(info, this);

					int repeatDop = 5;
					int rd = 0;
					while (rd++ < repeatDop)
					{
						// Repeats the time request, up to five tries, to get the pulse factor p
						// and, for non-EMP meters, the interval byte, which CheckInterval must
						// accept.
						if (SendCommand(0, 00, out adp))
						{
							cnt = ReadData(ReadTimeout, ref InBuf, true, adp);

							if (cnt <= 0)
								continue;

							double p = 1;
							if (!isEMP)
							{
								p = ByteFromBCD(InBuf, 13);

								byte meterint = InBuf[12];
								if (!CheckInterval(meterint))
									throw new Exception(ARM.Properties.CommonResource.cWrongInterval);
							}
							else
							{
								p = ByteFromBCD(InBuf, 14);
							}
							// For example, a 30-minute interval with p = 1 gives 60/30*1 = 2.
							grKoef = 60 / meterInterval * p;
							WWErrors.ToConsole(ARM.Properties.CommonResource.logGrKoef.TrimEnd() + " " + grKoef.ToString(), this);
							break;
						}
					}
					// On success the serial is taken from Nmeter and replaces the parsed one. EMP
					// meters get a fixed grKoef of 4 instead of the computed value.
					if (rd < repeatDop)
					{
						if (isEMP)
						{
							grKoef = 4;
						}
						ulong.TryParse(Nmeter, out MeterSerial);
						handshake = true;
					}
					else
					{
						continue;
					}
				}
				else continue;
			}
		}

		/// <exception cref="CommonMasterException"/>
		public override void LoadArchiveData()
		{
			WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadArchiveData, this);
			// Archive reading always uses the month-total path in GetArhiveDataEMP.
			GetArhiveDataEMP();
		}

		public override void LoadEnergyParam()
		{
			WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadEnergyParamNotSupport, this);
		}

		public override void LoadLogEventData()
		{
			WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadLogEventData, this);
			GetLogEventData();
		}		
		#endregion
		public static void Test()
		{
		}
	}
}
