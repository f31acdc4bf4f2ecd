using System;
using System.Data;
using System.Text;

namespace ARM
{
	/// <summary>
	/// Meter driver that talks to the device over comPort with framed request/response packets.
	/// Decoded response values are kept in HT, keyed 0,1,2... in the order they appear.
	/// </summary>
	public class ADDAX : MeterDevice
	{
		private byte nSClient;

		//HashTable в котором храняться получаемые значения
		private readonly System.Collections.Hashtable HT = new System.Collections.Hashtable();
		/// <summary>
		/// Request sequence number carried in the low bits of each request frame byte. It only
		/// takes values 0x00..0x0F: setting 0x10 wraps it to 0x00, so NSClient++ from 0x0F yields
		/// 0x00 on the next call.
		/// </summary>
		private byte NSClient
		{
			get { return nSClient; }
			set
			{
				nSClient = value;
				//если значение nsclient выходит за границы сбрасываем его в 0
				if (nSClient == 0x10)
				{
					nSClient = 0x00;
				}
			}
		}

		public ADDAX(IDataReader myRead, Connect con) : base(myRead, con) {}
		#region Обработчики

		/// <summary>
		/// Builds a DateTime from a 12-byte date-time block: year high/low at 0-1, month 2, day 3,
		/// hour 5, minute 6, second 7, byte 8 used as milliseconds. Byte 4 is skipped. 0xFF in
		/// year/month/day falls back to DTCur; 0xFF in a time field becomes 0. Example: 07 E3 03 0A
		/// .. 0E 1E 00 FF gives year 0x07E3 = 2019, 10 March, 14:30:00.000.
		/// </summary>
		private static DateTime GetDT(DateTime DTCur, params byte[] bytesDT)
		{
			#region год
			// Year is big-endian: bytes 0x07,0xE3 give 7*256+227 = 2019. The pair 0xFF,0xFF means
			// "not specified".
			int iYearMounth = (bytesDT[0] * 256) + bytesDT[1];
			if (iYearMounth == 0xFFFF) iYearMounth = DTCur.Year;
			#endregion
			#region месяц
			int iMounth = bytesDT[2];
			if (iMounth == 0xFF) iMounth = DTCur.Month;
			#endregion
			#region день
			int iDay = bytesDT[3];
			if (iDay == 0xFF) iDay = DTCur.Day;
			#endregion
			#region время
			int iHour = bytesDT[5];
			if (iHour == 0xFF) iHour = 0;
			int iMinute = bytesDT[6];
			if (iMinute == 0xFF) iMinute = 0;
			int iSecond = bytesDT[7];
			if (iSecond == 0xFF) iSecond = 0;
			int iSec1 = bytesDT[8];
			if (iSec1 == 0xFF) iSec1 = 0;
			#endregion
			// The eighth argument is milliseconds and must stay in 0..999. The new DateTime throws
			// on any field out of range, such as month 0 with a non-0xFF byte.
			return new DateTime(iYearMounth, iMounth, iDay, iHour, iMinute, iSecond, iSec1);
		}

		/// <summary>
		/// Writes dt as the 12-byte block GetDT reads, at bt[off..off+11]. The caller must supply
		/// at least off+12 bytes.
		/// </summary>
		private static void DateToBytes(byte[] bt, int off, DateTime dt)
		{
			#region Год и месяц
			byte v = (byte)(dt.Year / 256);
			bt[off] = v;
			// Low year byte. For 2019: v = 7, and (byte)(7*256) wraps to 0, so this stores
			// (byte)2019 = 0xE3, which is still the correct low byte.
			bt[off + 1] = (byte)(dt.Year - ((byte)(v * 256)));
			bt[off + 2] = (byte)dt.Month;
			#endregion
			#region число/день
			bt[off + 3] = (byte)dt.Day;
			// DayOfWeek here is Sunday = 0, written as 7; GetDT ignores this byte on the way back.
			bt[off + 4] = (byte)(dt.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)dt.DayOfWeek);
			bt[off + 5] = (byte)dt.Hour;
			bt[off + 6] = (byte)dt.Minute;
			bt[off + 7] = (byte)dt.Second;
			#endregion
			#region не значащие параметры
			bt[off + 8] = 0xFF;
			bt[off + 9] = 0xFF;
			bt[off + 10] = 0xFF;
			#endregion
			#region летнее/зимнее время
			// Bit 0x80 of the last byte marks daylight-saving time, judged by the local time zone
			// of this machine.
			if (dt.IsDaylightSavingTime()) bt[off + 11] = 0x80;
			else bt[off + 11] = 0x00;
			#endregion
		}

		/// <summary>
		/// Turns a raw field into a .NET value by type tag. Multi-byte integers arrive big-endian
		/// and are reversed in place, so the caller's array is changed. An unknown tag returns
		/// null.
		/// </summary>
		private static object GetValue(byte type, params byte[] data)
		{
			object obj = null;
			switch (type)
			{        
				case 0x03:            
                    // BitConverter.ToBoolean is true for any nonzero byte.
                    obj = BitConverter.ToBoolean(data, 0);
                    break;
				case 0x04:
					obj = data;
					break;
				//signed32		    
				case 0x05:					    
                    Array.Reverse(data);					   
                    obj = BitConverter.ToInt32(data, 0);					    
                    break;
				//unsigned32			
				case 0x06:					    
                    Array.Reverse(data);					  
                    obj = BitConverter.ToUInt32(data, 0);					    
                    break;
				case 0x09:
					obj = data;
					break;
				// Packed digits: only the low nibble of each byte is kept, one decimal digit per
				// byte. Example: 0x12,0x34 gives "24".
				case 0x0A:
					string s = "";
					foreach (byte b in data)
					{
						s += (byte)(b & 0x0f);
					  
					}
					  obj = s;
					break;
				//signed8
				case 0x0F:
                    // Reinterprets the byte as two's complement: 0xFF becomes -1 and 0x80 becomes
                    // -128.
                    if (data[0] > 127)                        
                        obj = (sbyte)(data[0] - 256);                   
                    else                        
                        obj = (sbyte)data[0];					    
					break;				
				//signed16				
				case 0x10:					    
                    Array.Reverse(data);					   
                    obj = BitConverter.ToInt16(data, 0);					    
                    break;
				// Enum (0x16) and unsigned8 (0x11) are both returned as a plain byte. Callers test
				// HT values with "is byte".
				case 0x16:
				case 0x11:
					obj = data[0];
					break;
				//unsigned16
				case 0x12:
					Array.Reverse(data);
					obj = BitConverter.ToUInt16(data, 0);
					break;				
				//unsigned64
				case 0x15:
					Array.Reverse(data);
					obj = BitConverter.ToUInt64(data, 0);
					break;
			}
			return obj;
		}

		/// <summary>
		/// First byte of a request: 0x40 plus the 4-bit sequence number. The counter advances after
		/// each call, so every request built through this gets the next number, 0x40..0x4F.
		/// </summary>
		private byte IFrameToServer()
		{
			//в старщих трех битах - категория фрэйма -> всегда 0x40 то есть Ч3 = 0x40
			//в scs  - 	  Нумерация пакетов запросов текущего уровня
			return (byte)(0x40 + NSClient++);
		}
		#endregion

		/// <summary>
		/// Does the connection setup only once per instance, until handshake is reset elsewhere.
		/// The order is fixed: logical number, then serial check, then firmware version. Only a
		/// failed or empty logical-number read is retried, up to 10 times. A serial or version
		/// failure ends the handshake at once.
		/// </summary>
		public override void HandShake(Int32 repeat_)
		{
			try
			{
				if (handshake) return;
				// Starts the counter at 0x0F, so the first request goes out as 0x4F and the next
				// ones wrap to 0x40.
				NSClient = 0x0f; //если запускать транспорт командой 0x0f то при следующей попытке выполнить 0x0f получаются просто пустые пакеты
				byte[] result;
				//попытка прочитать логический номер счетчика 
				UInt16 iRetr = 0;
				while (iRetr < 10) //Если Busy то connected не акцентируем внимание (по TCPIP это сразу обнаруживается, а вот по GSM может ст. плохо соединение и начнется invalid Net)
				{
					# region logical number
					byte[] cmd = CreateQueryData(1, 0x02, "0.0.129.0.0.0");

					comPort.Write(WriteTimeout, DelayHD, cmd);
					try
					{
						result = GetBuffer(ReadTimeout);
					}
					catch//если не прочтется логический номер то начинаем бодаться дальше 
					{
						iRetr++; 
						continue;
					}
					// An empty reply counts as one failed try, the same as a read exception.
					if (result.Length == 0) {iRetr++; continue;}
					CreateHT(result, false);
					WWErrors.ToConsole(Properties.CommonResource.cLogicalNumRequest,this);
					#endregion
					#region Serial
					cmd = CreateQueryData(1, 0x02, "0.0.42.0.0.255");
					try
					{
						comPort.Write(WriteTimeout, DelayHD, cmd);
						result = GetBuffer(ReadTimeout);
						if (result.Length > 3)
						{
							CreateHT(result, false);
							string sTmp = Encoding.GetEncoding(CodePage).GetString((byte[])HT[0]);
							WWErrors.ToConsole(Properties.CommonResource.cMeter + ": " + sTmp, this);
							// The serial string may carry the prefix "ADX". What remains must
							// parse as an unsigned number, or the catch below turns it into a
							// no-answer error.
							UInt64 iSerial = UInt64.Parse(sTmp.Replace("ADX", ""));
							// A serial that differs from the configured nMeter aborts the session,
							// so data is never written under the wrong meter.
							if (iSerial != UInt64.Parse(nMeter))
							{
								WWErrors.ToConsole(string.Format(Properties.CommonResource.logSerialMismatch, nMeter, iSerial), this);
								throw new Exception(Properties.CommonResource.cConnectionError2);
							}

							MeterSerial = iSerial;
						}
						else throw new Exception(Properties.CommonResource.cConnectionError2);
					}
					catch 
					{
						throw new Exception(Properties.CommonResource.cHandshakeNoAnswer);
					}
					#endregion Serial
					#region Version
					try
					{
						WWErrors.ToConsole(Properties.CommonResource.cSwVerionRequest, this);
						cmd = CreateQueryData(1, 0x02, "1.0.0.2.0.255");

						comPort.Write(WriteTimeout, DelayHD, cmd);
						result = GetBuffer(ReadTimeout);
						if (result.Length > 3)
						{
							CreateHT(result, false);
							WWErrors.ToConsole(Properties.CommonResource.cMeterVersion + Encoding.GetEncoding(CodePage).GetString((byte[])HT[0]).TrimEnd('\0'), this);
						}
						else throw new Exception(Properties.CommonResource.cConnectionError2);
						// The whole sequence has succeeded; leave the retry loop. Reaching 10
						// means every logical-number try failed.
						break;
					}
					catch 
					{
						throw new Exception(Properties.CommonResource.cHandshakeNoAnswer);
					}
					#endregion Version
				}
				if (iRetr == 10) throw new Exception(Properties.CommonResource.cHandshakeNoAnswer);
				handshake = true;
			}
			catch (Exception ex)
			{
				throw WWErrors.CatchException(ex, true, true, Properties.CommonResource.cConnectionError2);
			}
		}
		#region Чтение буфера ответа

		/// <summary>
		/// Returns the payload of a reply, with transport and service headers removed. If byte 9 is
		/// 0x01 the reply fits in one frame and the data starts at 12. Otherwise it is sent in
		/// blocks: byte 0x11 is the block length, data starts at 18, and byte 11 == 1 marks the
		/// last block. Each further block is asked for with the same service byte and the last
		/// block number taken from byte 15.
		/// </summary>
		private byte[] GetBuffer(uint ReadTm)
		{
			byte[] result = ReadBuffer(ReadTm);



			//если ответ без сегментов, просто отдаем ответ
			if (result[0x09] == 0x01)
			{
				byte[] izm = new byte[result.Length - 12];
				Array.Copy(result, 12, izm, 0, result.Length - 12);
				return izm;
			}
			//иначе формируем ответ из сегментов
			byte[] BUFF = new byte[0];
			while (true)
			{
				//создаем ответ с сегментом
				int st = BUFF.Length;
				// Appends this block to BUFF. A block length of 0 adds nothing, but the loop keeps
				// asking until the last-block flag is set.
				Array.Resize(ref BUFF, st + result[0x11]);
				Array.Copy(result, 18, BUFF, st, result[0x11]);
				//берем последнюю посылку Invoke Id and Priority
				byte last = result[15];
				if (result[11] == 1) return BUFF;
				//и запрашиваем след. сегмент						
				byte[] cmd = FunctionWithData(result[10], false, true, new byte[] { 0, 0, 0, last });
				//запрашиваем посылку
				comPort.Write(WriteTimeout, DelayHD, cmd);
				result = ReadBuffer(ReadTm);
			}
		}

		/// <summary>
		/// Reads one complete frame. Byte 6 plus 8 is the whole frame length; if the first read is
		/// short, the rest is read exactly. Up to 10 short 8-byte acknowledgement frames are
		/// skipped. After that, or on "+++", a null read or a frame under 12 bytes, it throws.
		/// Every error is rethrown with logReadDataError in front.
		/// </summary>
		private byte[] ReadBuffer(uint ReadTm)
		{
			try
			{
				for (int i = 0; i < 10; i++)
				{

					byte[] buffer = comPort.Read(ReadTm, useDump);
					if (buffer == null) throw new Exception(Properties.CommonResource.logRequestNoData);
					// (01 A1 BB A1? 00 00 02 00 08 01 00
					if (buffer.Length == 8 && buffer[0x02] == 0x00 && buffer[0x06] == 0x00) continue;
					// 2B 2B 2B
					if ((buffer.Length == 3) && (buffer[0] == 0x2B) && (buffer[1] == 0x2B) && (buffer[2] == 0x2B)) 
						throw new Exception(Properties.CommonResource.logRequestNoData);
					if (buffer.Length < 12)
					{
						throw new Exception(Properties.CommonResource.logRequestNoData);
					}
					//если известна длинна отдаем ответ, если меньше до доуправляемся
					int len = buffer[6] + 8;

					if (len == buffer.Length)
					{
						return buffer;
					}

					//иначе дочитываем
					byte[] bufferDouble;
					// Assumes the first read holds no more than len bytes; a longer buffer would
					// give a negative size here.
					bufferDouble = new byte[len - buffer.Length];
					comPort.Read(ReadTm, bufferDouble, bufferDouble.Length);
					byte[] res = new byte[buffer.Length + bufferDouble.Length];
					Array.Copy(buffer, res, buffer.Length);
					Array.Copy(bufferDouble, 0, res, buffer.Length, bufferDouble.Length);
					return res;
					

				}
				throw new Exception(Properties.CommonResource.logRequestNoData);
			}
			catch (Exception ex)
			{
				throw new Exception(Properties.CommonResource.logReadDataError + ": " + ex.Message);
			}
		}
		#endregion

		#region Создание запросов на основе классов

		//на основании функции
		private byte[] CreateHeader(byte length, byte funk, bool isWrite, bool isNext)
		{
			// Byte 8 is 0xC1 for a write and 0xC0 for a read; byte 9 is 2 to ask for the next
			// block, otherwise 1.
			byte FC = isWrite ? (byte)0xC1 : (byte)0xC0;
			byte S = isNext ? (byte)2 : (byte)1;
			// Fixed 8-byte wrapper with the payload length at byte 6, followed by the service
			// bytes. The length is one byte, so a payload over 255 bytes does not fit.
			return new byte[11] { 01, 00, 16, 00, 01, 00, length, 00, FC, S, funk };
		}

		private byte[] FunctionWithData(byte funk, bool isWrite, bool isNext, params byte[] data)
		{
			// The payload length counts the 3 service bytes plus the data. The frame adds the
			// 8-byte wrapper, so a 10-byte query gives 13 + 8 = 21 bytes.
			byte lenAPDU = (byte)(data.Length + 3);
			byte[] cmd = new byte[lenAPDU + 8];
			Array.Copy(CreateHeader(lenAPDU, funk, isWrite, isNext), cmd, 11);
			Array.Copy(data, 0, cmd, 11, data.Length);
			return cmd;
		}

		/// <summary>
		/// Builds a read of attribute Attr_index of object Class_id with a six-part dotted name
		/// such as "0.0.42.0.0.255". Each part must parse as a byte, and fewer than six parts
		/// throws IndexOutOfRange.
		/// </summary>
		private byte[] CreateQueryData(byte Class_id, byte Attr_index, string log_name)
		{
			string[] log = log_name.Split('.');
			return FunctionWithData(IFrameToServer(), false, false, new byte[10] { 00, Class_id, byte.Parse(log[0]), byte.Parse(log[1]), byte.Parse(log[2]), byte.Parse(log[3]), byte.Parse(log[4]), byte.Parse(log[5]), Attr_index, 00 });
		}
		#endregion

		#region Расшифровщики
		//создает хэширует ответ на запрос
		//Формат хранения данных в ХТ: Первоначально некоторое число в int (так указано) потом некоторое число n в значений HT до n+1 

		private void CreateHT(byte[] data, bool profile)
		{
			HT.Clear();
			try
			{				
				int iCount = 0;

				int iPosReq;

				for (int i = 0; i < data.Length; i = iPosReq)
				{
					switch (data[i])
					{
						case 0x00: //null
							if ((profile) && (i != 0))
							{
								HT.Add(iCount++, -123456789);
							}
							iPosReq = i + 1;
							break;
						case 0x01:
							//array
							iPosReq = i + 2;
							break;
						case 0x02:
							//structure
							iPosReq = i + 2;
							break;
						// bool
						case 0x03:
							{
								int bl = 1;
								var by = new byte[bl];
								Array.Copy(data, i + 1, by, 0, by.Length);
								HT.Add(iCount++, GetValue(0x03, by));
								iPosReq = i + 2;
							}
							break;
						// bit-string
						case 0x04:
							{
								// Bit-string length is in bits, rounded up to whole bytes.
								// Example: 16 bits gives 2 bytes.
								int bl = (data[i + 1] + 7) / 8;
								var by = new byte[bl];
								Array.Copy(data, i + 2, by, 0, by.Length);
								HT.Add(iCount++, GetValue(0x04, by));
								iPosReq = i + bl + 2;
							}
							break;
						//string
						case 0x09:
							{
								int bl = data[i + 1];
								var by = new byte[bl];
								Array.Copy(data, i + 2, by, 0, by.Length);
								HT.Add(iCount++, GetValue(0x09, by));
								iPosReq = i + bl + 2;
							}
							break;
						//bcd
						case 0x0A:
							{
								int bl = data[i + 1];
								var by = new byte[bl];
								Array.Copy(data, i + 2, by, 0, by.Length);

								HT.Add(iCount++, GetValue(0x0A, by));
								iPosReq = i + bl + 2;
							}
							break;
						//signed 16
						case 0x10:
							{
								int bl = 2;
								var by = new byte[bl];
								Array.Copy(data, i + 1, by, 0, by.Length);
								HT.Add(iCount++, GetValue(0x10, by));

								iPosReq = i + 3;
							}
							break;
						// unsigned 8
						case 0x11:
							{
								int bl = 1;
								var by = new byte[bl];
								Array.Copy(data, i + 1, by, 0, by.Length);
								HT.Add(iCount++, GetValue(0x11, by));
								iPosReq = i + 2;
							}
							break;
						//unsigned16
						case 0x12:
							{
								int bl = 2;
								var by = new byte[bl];
								Array.Copy(data, i + 1, by, 0, by.Length);
								HT.Add(iCount++, GetValue(0x12, by));
								iPosReq = i + 3;
							}
							break;
						//signed 8
						case 0x0F:
							{
								int bl = 1;
								var by = new byte[bl];
								Array.Copy(data, i + 1, by, 0, by.Length);
								HT.Add(iCount++, GetValue(0x0F, by));

								iPosReq = i + 2;
							}
							break;
						//enum
						case 0x16:
							{
								int bl = 1;
								var by = new byte[bl];
								Array.Copy(data, i + 1, by, 0, by.Length);
								HT.Add(iCount++, GetValue(0x16, by));
								iPosReq = i + 2;
							}
							break;
						//32
						case 0x06:
							{
								int bl = 4;
								var by = new byte[bl];
								Array.Copy(data, i + 1, by, 0, by.Length);
								HT.Add(iCount++, GetValue(0x06, by));
								iPosReq = i + 5;
							}
							break;
						//64
						case 0x15:
							{
								int bl = 8;
								var by = new byte[bl];
								Array.Copy(data, i + 1, by, 0, by.Length);
								HT.Add(iCount++, GetValue(0x15, by));
								iPosReq = i + 9;
							}
							break;
						// datetime
						case 0x19:
							{
								int bl = 12;
								var by = new byte[bl];
								Array.Copy(data, i + 1, by, 0, by.Length);
								// Date-time values are kept as raw 12-byte arrays (string
								// handling), for GetDT to decode later.
								HT.Add(iCount++, GetValue(0x09, by));
								iPosReq = i + bl + 1;
							}
							break;
						//32
						case 0x05:
							{
								int bl = 4;
								var by = new byte[bl];
								Array.Copy(data, i + 1, by, 0, by.Length);
								HT.Add(iCount++, GetValue(0x05, by));
								iPosReq = i + 5;
							}
							break;
							default:
							throw new Exception("Error");
						}
				}

			}
			catch
			{
				// HT is left empty on failure, so callers never see half-decoded values.
				HT.Clear();
				//Перехватываем общий пароль при старте
				if ((data != null) && (data.Length == 6) && (data[0] == 0xE6) && (data[1] == 0xE7) && (data[3] == 0xD8))
					WWErrors.CatchException(new System.Exception(), true, true, Capt + Properties.CommonResource.cWrongUserCode);
				//отдаем ошибку
				throw new Exception("Error");
			}
		}
		/// <summary>
		/// Formats six name bytes as "a,b,c,d,e,f". This comma form is both the map key and a
		/// direct part of the SQL argument list.
		/// </summary>
		private static string BytesToLogName(byte[] bytes)
		{
			string result = "";
			for (int i = 0; i < 5; i++)
				result = result + bytes[i] + ",";
			result = result + bytes[5];
			return result;
		}
		#endregion
		public override DateTime GetTime()
		{
			DateTime result = new DateTime(0);
			try
			{
				HandShake(Repeat);
				byte[] cmd = CreateQueryData(0x08, 0x02, "0.0.1.0.0.255");

				comPort.Write(WriteTimeout, DelayHD, cmd);
				byte[] buff = GetBuffer(ReadTimeout);
				// A reply with no payload leaves the result at DateTime(0).
				if (buff.Length != 0) // обработка ошибки возникшей при разработке метода GetBuffer

				{
					// Drops the first payload byte, the length byte in front of the 12-byte
					// date-time, before decoding.
					byte[] bt = new byte[buff.Length - 1];
					Array.Copy(buff, 1, bt, 0, buff.Length - 1);
					result = GetDT(result, bt);
				}
			}
			catch (Exception ex)
			{
				throw WWErrors.CatchException(ex, true, true, Capt + Properties.CommonResource.cGetTimeError);
			}
			return result;
		}
		public override void SetTime(DateTime newTime)
		{
			try
			{
				byte[] dt_ = new byte[12];
				DateToBytes(dt_, 0, newTime);
				// Writes attribute 2 of the class-8 clock object 0.0.1.0.0.255 as a tagged
				// date-time (0x19).
				byte[] cmd = FunctionWithData(IFrameToServer(), true, false,
					new byte[]{0x00,0x08,0x00,0x00,0x01,0x00,0x00,0xff,
						  0x02,0x00,0x19, //dt
						  dt_[0],dt_[1],dt_[2],dt_[3],dt_[4],dt_[5],dt_[6],dt_[7],dt_[8],dt_[9],dt_[10],dt_[11]

							
					});
				comPort.Write(WriteTimeout, DelayHD, cmd);
				byte[] buff = ReadBuffer(ReadTimeout);
				// Success is result code 0 at byte 11 of the reply; any other code is treated as a refusal.
				if(buff[11] != 0) // обработка ошибки возникшей при разработке метода GetBuffer
					throw new Exception("Error");
			}
			catch (Exception ex)
			{
				throw WWErrors.CatchException(ex, true, true, Capt + Properties.CommonResource.cSyncTimeError); //Ошибка при синхронизации часов
			}
		}
		/// <summary>
		/// Reads the interval load profile day by day, from the last stored point up to now. It
		/// first finds the profile slot 1..3 whose capture period equals meterInterval minutes.
		/// Then it reads the column list and converts it into database channel names. Each day is
		/// read as a range from dtLast to 23:59:59.
		/// </summary>
		public override void LoadProfileData()
		{
			if (OnlyCurrent) return;
			bool _in = false;
			bool _ex = false;
			DateTime dtLast = MeterDevice.GetLastPointProfilV2(idDevice, PortID);
			// если опрашивать грани или предел то читаем с самого смального времени последнего значения, по лимитам или по грани
			if (readGrP)
			{
				DateTime dtGr = MeterDevice.GetLastDataGrPokaz(IdDevice, PortID);
				if (readGr)
				{
					if (dtGr < dtLast)
						dtLast = dtGr;
				}
				else
					dtLast = dtGr;
			}
			// Nothing to do until at least one more interval has passed since the last stored
			// point.
			if (dtLast.AddMinutes(meterInterval) > DateTime.Now) return;

			WWErrors.ToConsole(Properties.CommonResource.cLoadProfileDataFrom + dtLast.ToString() + ")", this);

			//коррекция на летнее время
			if (Functions.SummerToWinter(dtLast))
				dtLast = dtLast.Date;
			if (dtLast.IsDaylightSavingTime() && (dtLast.Hour == 0 && dtLast.Minute == 0))
				dtLast = dtLast.AddHours(-1);


			//с обновлением отнимаем час от последнего значения.
			if (readGrP)
				dtLast = dtLast.AddHours(-1);
			//Находим слот куда у нас грани и пределы		

			try
			{
				int slot = 0;
				for (int i = 1; i < 4; i++) // четвертый слот чтоб все чики нашли	
				{			
					//находим слот, совпадающий с периодом интегрирования
					byte[] cmd = CreateQueryData(0x07, 0x04, "1.0.99." + i + ".0.255");
					comPort.Write(WriteTimeout, DelayHD, cmd);
					byte[] result = GetBuffer(ReadTimeout);
					if (result.Length > 3)
					{	
						CreateHT(result, false);
						// The capture period is in seconds: a 30-minute interval matches 1800.
						if ((UInt32)HT[0] == meterInterval*60)
						{
							slot = i;
							break;
						}
					}
				}
				if (slot == 0)
				{
					WWErrors.ToConsole(String.Format(Properties.CommonResource.cMeterNoProfile, meterInterval), this);
					return;
				}
				//получение записей по конкретному слоту			
				byte[] cmd1 = CreateQueryData(0x07, 0x03, "1.0.99." + slot + ".0.255");
				comPort.Write(WriteTimeout, DelayHD, cmd1);
				byte[] result1 = GetBuffer(ReadTimeout);
				if (result1.Length <= 3)
					throw new Exception(Properties.CommonResource.cWrongConfiguration);
				CreateHT(result1, false);
				//разворачиваем получаемую структуру в map "obis->obis","obis->obis".... и находим канал часового времени
	
				int _qw = HT.Count / 4;
				string[] map = new string[_qw]; // карта соответствий читаемых данных в формат pgBase
				int iCountMap = 0;
				int iDIndex = 0;

				for (int i = 0; i < HT.Count; i++) //А так же убираем немерянные величины С2 и преобразуем C
				{
					if (HT[i] is byte[])
					{
						byte[] bts=(byte[])HT[i];
						string str = BytesToLogName(bts);
						// Forces the second name field to 1 and maps field 3 = 8 to 30. The stored
						// channel names rely on this; the filters below expect "1" and 29/30.
						bts[1] = 1;// не комильфо отсекать С2 на енергомере так что делаем прикол
						if (bts[3] == 8)
							bts[3] = 30; //приводим могучку к каналам как этого требует АРМ
						map[iCountMap++] = BytesToLogName(bts);
						if (map[iCountMap - 1] == "0,1,1,0,0,255")
							iDIndex = iCountMap - 1;
						if (useDump) WWErrors.ToConsole("obis = " + str + " -> " + map[iCountMap - 1], this);
					}
				}


				//читаем собственно весь пик получая 2 массива 
				//в первом - массив дат на каждый день
				//во втором - посуточные данные, всех объявленых в первом запросе каналов.

				while (dtLast < DateTime.Now)
				{
					WWErrors.ToConsole(string.Format(Properties.CommonResource.logReadProfileFromTo, dtLast, dtLast.Date.AddDays(1)), this);
					byte[] time = new byte[12];
					DateToBytes(time, 0, dtLast);

					byte[] cmd2 = FunctionWithData(IFrameToServer(), false, false, new byte[]{00,07,				//класс профиля
						//логическое имя профиля и атрибут
						0x01,00,99, (byte)slot,00,255,02,
						0xff,
						//selector
						0x01,
						0x02,
						0x04,02,
						0x04,
						0x12,00,08,		//класс часов
						0x09,06,
						0x00,00,01,00,00,255,	//логическое имя часов
						0x0f,0x02,			//атрибут 2
						0x12,00,00,			//индекс данных 0
						//начало интервала
						0x19,							//datetime
						time[0], time[1], time[2], time[3], time[4], time[5], time[6], //дата, часы и минуты
						00,00,						//секунды и сотые
						0x00,0x78,0x00,						//отклонение и статус
						//конец интервала
						0x19,							//datetime
						time[0], time[1], time[2], time[3], time[4], //дата
						23,59,59,		//время 23:59:59
						0x00,0x00,0x78,0x00,
						0x01,00,


						});
					comPort.Write(WriteTimeout, DelayHD, cmd2);
					byte[] result2 = GetBuffer(ReadTimeout);
					if (result2.Length < 3) //чтение пустых записей из профиля нагрузки
					{
						WWErrors.ToConsole(Properties.CommonResource.cNoData, this);
						dtLast = dtLast.Date.AddDays(1);
						continue;
					}
					// profile=true keeps placeholders for null cells, so that row*_qw+column
					// indexing stays aligned.
					CreateHT(result2, true);

					int iCountQueryDB = 0;
					queryResult = new string[HT.Count];
					//Парсим парсим парсим
					for (int huy = 0; huy < HT.Count / _qw; huy++)
					{
						//получили код часового времени и формируем из него дату
						DateTime Ddata = GetDT(new DateTime(0), (byte[])HT[huy * _qw + iDIndex]);
						for (int buj = 0; buj < _qw; buj++)
						{
							if (buj == iDIndex) continue;
							//извлекаем имя из маппа
							string[] dataFormat = map[buj].Split(',');
							//первоначально убираем не энергию
							if (dataFormat[0] != "1")
								continue;
							//убираем мусорную фазу.
							if (dataFormat[1] != "1")
								continue;
							// working with energy Exp Imp
							if (dataFormat[3] != "29" && dataFormat[3] != "30") continue;
							
							//проверка на вшивость -> ЧИСТО критерий сделан чтоб не читало значения 3 и 4 тарифа
							if (int.Parse(dataFormat[2]) > 4)
							{
								continue;
							}

							//для данного счетчика этот call только за 4 квадранты CUrrent A+						
							double value = (ulong)(HT[huy * _qw + buj] is ulong ? (long)(ulong)HT[huy * _qw + buj] : (int)HT[huy * _qw + buj]);
							// Skips the null placeholder. The int -123456789 comes through (ulong)
							// as the same bit pattern as this constant.
							if (value == unchecked((ulong)-123456789))
								continue;
							value = value / 1000;
							DateTime currentDataTime=Ddata;
	

							if (dataFormat[3] == "29")
							{
								// если получаем Cумму тариф, то отнимаем получасовку от времени, так как логи сделаны на получасовку раньше. 
								currentDataTime = currentDataTime.AddMinutes(-30);
								_ex = true;
							}
							else
								_in = true;


							
							// Slot number in the day, starting at 1. Example: 14:30 with 30-minute
							// intervals gives (870/30)+1 = 30.
							int timeSlot = ((currentDataTime.Hour * 60 + currentDataTime.Minute) / meterInterval) + 1;

							queryResult[iCountQueryDB++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + currentDataTime.ToString(MainVar.cDTime) + "', " + value.ToString("F5") + ", " + map[buj] + ",100," + timeSlot);

						}
					}
					ExecSqls();


					if (iCountQueryDB > 0)
					{
						
						GetGrOK = _ex;
						GetGrPOK = _in;

					}
					dtLast = dtLast.Date.AddDays(1);

				}
			}
			catch (Exception ex)
			{
				string addStr = Capt + Properties.CommonResource.cReadProfileError;
				throw WWErrors.CatchException(ex, true, true, addStr);
			}
		}
		public override void LoadArchiveData()
		{
			DateTime dtLast = MeterDevice.GetLastDataBillingV2(idDevice, PortID);
			//выравнивание дат
			dtLast = dtLast.AddDays(1);
			if (dtLast > DateTime.Now)
				return;
			//какие будем данные читать
			WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveData, this);


			try
			{
				int slot = 0;
				//находим слот профиля соответствующий суточному профилю
				for (int i = 1; i < 4; i++)
				{
					
					byte[] cmd = CreateQueryData(0x07, 0x04, "1.0.99." + i + ".0.255");
					comPort.Write(WriteTimeout, DelayHD, cmd);
					byte[] result = GetBuffer(ReadTimeout);
					if (result.Length > 3)
					{
						CreateHT(result, false);
						// The daily profile is the slot with an 86400-second (one day) capture
						// period.
						if ((UInt32)HT[0] == 86400) 
						{
							slot = i;
							break;
						}
					}
				}
				if (slot == 0)
				{
					
					WWErrors.ToConsole(Properties.CommonResource.logNoProfile, this);
					return;
				}
				//получение записей по конкретному слоту			
				byte[] cmd1 = CreateQueryData(0x07, 0x03, "1.0.99." + slot + ".0.255");
				comPort.Write(WriteTimeout, DelayHD, cmd1);
				byte[] result1 = GetBuffer(ReadTimeout);
				if (result1.Length <= 3)
					throw new Exception(Properties.CommonResource.cWrongConfiguration);
				CreateHT(result1, false);
				//разворачиваем получаемую структуру в map "obis->obis","obis->obis".... и находим канал часового времени		
				int _qw = HT.Count / 4;
				string[] map = new string[_qw]; // карта соответствий читаемых данных в формат pgBase
				int iCountMap = 0;
				int iDIndex = 0;

				for (int i = 0; i < HT.Count; i++) //А так же убираем немерянные величины С2
				{
					if (HT[i] is byte[])
					{
						byte[] bts = (byte[])HT[i];
						string str = BytesToLogName(bts);
						bts[1] = 1;// не комильфо отсекать С2 на енергомере так что делаем прикол					
						map[iCountMap++] = BytesToLogName(bts);
						if (map[iCountMap - 1] == "0,1,1,0,0,255")
							iDIndex = iCountMap - 1;
						if (useDump) WWErrors.ToConsole("obis = " + str + " -> " + map[iCountMap - 1], this);
					}
				}


				//читаем собственно весь пик получая 2 массива 
				//в первом - массив дат на каждый день
				//во втором - посуточные данные, всех объявленых в первом запросе каналов.

				while (dtLast < DateTime.Now)
				{
					WWErrors.ToConsole(String.Format(Properties.CommonResource.logLoadArchiveFromTo , dtLast, dtLast.AddDays(1)), this);
					byte[] time = new byte[12];
					DateToBytes(time, 0, dtLast);
					byte[] cmd2 = FunctionWithData(IFrameToServer(), false, false, new byte[]{00,07,				//класс профиля
						//логическое имя профиля и атрибут
						0x01,00,99, (byte)slot,00,255,02,
						0xff,
						//selector
						0x01,
						0x02,
						0x04,02,
						0x04,
						0x12,00,08,		//класс часов
						0x09,06,
						0x00,00,01,00,00,255,	//логическое имя часов
						0x0f,0x02,			//атрибут 2
						0x12,00,00,			//индекс данных 0
						//начало суток
						0x19,							//datetime
						time[0],time[1],time[2],time[3], time[4],//дата
						00,00,00,00,						//время 00:00:00
						0x00,0x78,0x00,						//отклонение и статус
						//конец суток
						0x19,							//datetime
						time[0],time[1],time[2],time[3], time[4],//дата
						23,59,59,						//время 23:59:59
						0x00,0x00,0x78,0x00,
						0x01,00,


					});
					comPort.Write(WriteTimeout, DelayHD, cmd2);
					byte[] result_ = GetBuffer(ReadTimeout);
					if (result_.Length < 3) //чтение пустых записей из профиля нагрузки
					{
						WWErrors.ToConsole(Properties.CommonResource.cNoData, this);
						dtLast = dtLast.AddDays(1);
						continue;
					}
					CreateHT(result_, true);

					int iCountQueryDB = 0;
					queryResult = new string[HT.Count];
					//Парсим парсим парсим
					for (int huy = 0; huy < HT.Count / _qw; huy++)
					{
						//получили код часового времени и формируем из него дату
						DateTime Ddata = GetDT(new DateTime(0), (byte[])HT[huy * _qw + iDIndex]);
						for (int buj = 0; buj < _qw; buj++)
						{
							//извлекаем имя из маппа
							string[] dataFormat = map[buj].Split(',');
							//первоначально убираем не энергию
							if (dataFormat[0] != "1")
								continue;
							//убираем мусорную фазу.
							if (dataFormat[1] != "1")
								continue;

							// c/c						
							if ((dataFormat[3]) != "8") continue;
							
							//проверка на вшивость -> ЧИСТО критерий сделан чтоб не читало значения 3 и 4 тарифа
							if (int.Parse(dataFormat[2]) > 4)
							{
								continue;
							}
						
							// Only unsigned 64 cells are stored; other types in these columns are
							// skipped.
							if (HT[huy * _qw + buj] is UInt64)
							{
								double val1 = (ulong)HT[huy * _qw + buj];
								val1 = val1 / 1000;
								queryResult[iCountQueryDB++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + Ddata.ToString(MainVar.cDTime) + "', " + val1.ToString("F5") + ", " + map[buj] + ",100,0");								

							}
						}
					}
					ExecSqls();


					if (iCountQueryDB > 0)
					{
						
						GetAuOK = true;
					}
					dtLast = dtLast.AddDays(1);

				}


			}
			catch (Exception ex)
			{
				
				string addStr = Capt + Properties.CommonResource.cLoadAcrhiveError;
				throw WWErrors.CatchException(ex, true, true, addStr); //Ошибка при чтении завершенных периодов
			}
		}

		/// <summary>
		/// Reads 18 instantaneous values one request at a time. A failed or empty reply leaves
		/// -123456789, so that value is not stored. The scale depends on the returned type: int
		/// /1000, byte /100, and for UInt16 only indexes 6-8 are divided by 10. The index order of
		/// obis1 must match markEnergyParam.
		/// </summary>
		public override void LoadEnergyParam()
		{
			try
			{
				HandShake(Repeat);
				WWErrors.ToConsole(Properties.CommonResource.logLoadEnergyParam2, this);
				string[] obis1 = new string[]
				{	"1.0.36.7.0.255","1.0.56.7.0.255","1.0.76.7.0.255", // Мощность фаза A B C
					"1.0.29.7.0.255","1.0.49.7.0.255","1.0.69.7.0.255", // Активная мощность Положительная фаза A B C
					"1.0.31.7.0.255","1.0.51.7.0.255","1.0.71.7.0.255", // Реактивная мощность Положительная алгебраически фаза A B C
					"1.0.32.7.0.255","1.0.52.7.0.255","1.0.72.7.0.255", // Действующее напряжение фаза A B C
					"1.0.14.7.0.255","1.0.33.7.0.255","1.0.53.7.0.255","1.0.73.7.0.255", // Коефициент мощности
					"1.0.81.7.1.255","1.0.81.7.2.255" }; // Углы

				double[] ves = new double[18];

				for (int i = 0; i < 18; i++)
				{
					ves[i] = -123456789;
					comPort.Write(WriteTimeout, DelayHD, CreateQueryData(0x03, 0x02, obis1[i]));
					byte[] buff = GetBuffer(ReadTimeout);
                    if (buff.Length <= 1 ) continue;

                    CreateHT(buff, false);
                    if (HT[0] is int)
                    {
                        ves[i] = (int)HT[0];
                        ves[i] = ves[i] / 1000;
                    }

                    if (HT[0] is UInt16)
                    {
                        ves[i] = (UInt16) HT[0];
                        if (i == 6 || i == 7 || i == 8)
                        {
                            ves[i] = ves[i] / 10;
                        }
                    }
                    if (HT[0] is byte)
                    {
                        ves[i] = (byte)HT[0];
                        ves[i] = ves[i] / 100;
                    } 

				}

				// Turns the power factor of each phase into an angle in degrees (radians /
				// (pi/180)). A factor outside -1..1 gives NaN, which is not stored.
				ves[13] = Math.Acos(ves[13]) / 0.017453292519943295;
				ves[14] = Math.Acos(ves[14]) / 0.017453292519943295;
				ves[15] = Math.Acos(ves[15]) / 0.017453292519943295;


				string[] markEnergyParam = new string[]  {"1, 0, 21, 7, 0, 0", "1, 0, 41, 7, 0, 0", "1, 0, 61, 7, 0, 0",	
															"1, 0, 29, 7, 0, 0", "1, 0, 49, 7, 0, 0", "1, 0, 69, 7, 0, 0",	
															"1, 0, 31, 7, 0, 0", "1, 0, 51, 7, 0, 0", "1, 0, 71, 7, 0, 0", 
															"1, 0, 32, 7, 0, 0", "1, 0, 52, 7, 0, 0", "1, 0, 72, 7, 0, 0", 
															"1, 0, 14, 7, 0, 0", "1, 0, 81, 7, 40, 0", "1, 0, 81, 7, 51, 0", "1, 0, 81, 7, 62, 0", "1, 0, 81, 7, 10, 1", "1, 0, 81, 7, 20, 1" }; 
				DateTime Data = DateTime.Now;
				queryResult = new string[18];
				for (int i = 0; i < 18; i++)
					if (ves[i] != -123456789 && !double.IsNaN(ves[i]))
						queryResult[i] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + Data.ToString(MainVar.cDTime) + "', "
							+ ves[i].ToString("F5") + ", " + markEnergyParam[i] + ",100,0");
				ExecSqls();



			}
			catch (Exception ex)
			{
				string addStr = Capt + Properties.CommonResource.cLoadEnergyParamError;
				throw WWErrors.CatchException(ex, true, true, addStr); //Ошибка при чтении параметров
			}
		}

		/// <summary>
		/// Reads the event log as pairs of (date-time, event code) and stores only entries newer
		/// than the last stored log time. The event code must come back as a single byte, otherwise
		/// the cast throws.
		/// </summary>
		public override void LoadLogEventData()
		{
			try
			{
				HandShake(Repeat);
				WWErrors.ToConsole(Properties.CommonResource.logLoadLogEventData, this);

				DateTime dtLast = MeterDevice.GetLastDataJurnal(IdDevice, PortID);
                comPort.Write(WriteTimeout, DelayHD, CreateQueryData(0x07, 0x02, "0.0.99.98.0.255"));
                byte[] buff = GetBuffer(ReadTimeout);
				if (buff.Length > 1)
				{
					CreateHT(buff, false);
					queryResult = new string[HT.Count / 2];
					int iCount9 = 0;

					for (int i = 0; i < (HT.Count / 2); i++)
					{
						// Date fields the meter leaves as 0xFF are filled from today's date.
						DateTime Ddata = GetDT(DateTime.Now, (byte[])HT[i * 2]);
						if (Ddata<=dtLast)continue;
						int event_ = (byte)HT[i * 2 + 1];
						queryResult[iCount9++] = MainVar.MakeExecSQL("AddToLog", idFider + ", '" + Ddata.ToString(MainVar.cDTimeMiSec) + "'," + event_);
					}
					ExecSqls();
				}
			}
			catch (Exception ex)
			{
				string addStr = Capt + Properties.CommonResource.logLoadLogEventDataError;
				throw WWErrors.CatchException(ex, true, true, addStr); //Ошибка при чтении Журнала событий
			}
		}
		/// <summary>
		/// Reads the total values 1.0.i.8.q.255 for i = 1..4 and q = 0..3: 16 requests, with 16
		/// result slots. Empty replies are skipped. The value must come back as an unsigned 64,
		/// otherwise the cast throws.
		/// </summary>
		public override void LoadCurrent()
		{
			try
			{
				WWErrors.ToConsole(Properties.CommonResource.logLoadCurrent, this);

				DateTime now = DateTime.Now;
				queryResult = new string[16];
				int resultCount = 0;				
				for (int i = 1; i <= 4; i++)
				{
					for (int quadrant = 0; quadrant < 4; quadrant++)
					{
						byte[] cmd = CreateQueryData(0x03, 0x02, "1.0." + i + ".8." + quadrant + ".255");
                        comPort.Write(WriteTimeout, DelayHD, cmd);
                        byte[] buff = GetBuffer(ReadTimeout);
						if (buff.Length <= 1) continue;
						CreateHT(buff, false);
						if (HT.Count == 0) continue;
						double meashure = (ulong)HT[0];
						meashure = meashure / 1000;
						queryResult[resultCount++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + now.ToString(MainVar.cDTime) + "', "
							+ meashure.ToString() + ", 1, 1, " + i + ", 8, " + quadrant + ", 255, 1, 0");
						
					}
				}
				ExecSqls();

			}
			catch (Exception ex)
			{
				string addStr = Capt + Properties.CommonResource.cLoadCurrentError;
				throw WWErrors.CatchException(ex, false, true, addStr); //Ошибка при чтении текущих величин
			}
		}
	}
}
