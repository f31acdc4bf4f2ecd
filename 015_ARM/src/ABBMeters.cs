/*
 * Implements the serial protocol for Alpha-family meters and provides a base class for specific
 * meter types. Every request frame starts with 0x02 and ends with a CRC-16 built by AbbCrcBuf, and
 * every reply is checked with CheckCRCABB. HandShake opens a session with encrypted password
 * exchange, optionally through an M2 switching channel, and sets the shared handshake flag.
 * ReadClass uses that flag to decide whether to handshake again, then collects multi-frame class
 * data. Subclasses cache the returned bytes in HTABBClasses, and GetValue decodes individual
 * fields from the cache using XML field descriptions.
 */
using System;
using System.Data;
using System.Xml.Serialization;
using System.Linq;
using System.Collections;
using System.Text;
using ARM.Properties;
using System.Threading;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ARM
{
	public class ABBMeters : MeterDevice
	{
		/// <summary>
		/// Cached raw bytes of one meter class, with the time they were stored and a flag that
		/// GetValue clears when decoding fails.
		/// </summary>
		public class ABBClass
		{
			private byte[] arrayBytes;
			private DateTime dTRead;
			public bool isInitialize;
			public byte[] ArrayBytes
			{
				get
				{
					return arrayBytes;
				}
				set
				{
					arrayBytes = value;
				}
			}
			public DateTime DTRead
			{
				get
				{
					return dTRead;
				}
				set
				{
					dTRead = value;
				}
			}
		}

		/// <summary>
		/// One profile interval with its timestamp, quality byte, h25 byte and channel values.
		/// </summary>
		public struct interval
		{
			public DateTime DTInterval;
			public ushort[] valueInterval;
			public byte Quality;
			public byte h25;
			public interval(DateTime DTInt, byte quality, byte h_25, params ushort[] aBytes)
			{
				DTInterval = DTInt;
				Quality = quality;
				h25 = h_25;
				// The values are copied into a new array so that later changes to the caller's
				// array do not alter the interval.
				valueInterval = new ushort[aBytes.Length];
				Array.Copy(aBytes, valueInterval, aBytes.Length);
			}
			public override string ToString()
			{
				return DTInterval.ToString();
			}
		}

		/// <summary>
		/// Century used to expand two-digit BCD years: the current year minus its remainder modulo
		/// 1000, so 2024 gives 2024 - 24 = 2000.
		/// </summary>
		public static int Scale
		{
			get
			{
				return (DateTime.Today.Year - (DateTime.Today.Year % 1000));
			}
		}

		/// <summary>
		/// Channel currently switched on the M2 unit; 0 means nothing is switched.
		/// </summary>
		protected int M2Commutation;
		/// <summary>
		/// Channel requested from the M2_CHANEL meter parameter; 0 disables switching.
		/// </summary>
		protected byte M2Channel;
		/// <summary>
		/// Number of tariff blocks; HandShakeRemoute replaces it with the TOU_BLOCKS parameter or
		/// with 4.
		/// </summary>
		protected int TouBlocks = 4;
		protected byte MeterType;
		protected DateTime curDTChangeProgramm = new DateTime(1, 1, 1);

		/// <summary>
		/// Maps a class number as a string to its ABBClass cache entry; GetValue and InitABBClass
		/// read from it.
		/// </summary>
		protected Hashtable HTABBClasses;

		public ABBMeters(IDataReader myRead, Connect con)
			: base(myRead, con)
		{

		}

		public override void LoadProfileData()
		{
			GetProfileData();
		}

		public virtual void GetProfileData()
		{
			throw new Exception(CommonResource.cNotSupported);
		}

		public override void LoadCurrent()
		{
			WWErrors.ToConsole(CommonResource.logLoadCurrent, this);
			GetData(111);
		}



		public override void LoadArchiveData()
		{

			WWErrors.ToConsole(CommonResource.logLoadArchiveData, this);
			GetData(112);
		}

		public virtual void GetBillingData(byte typeData)
		{
			throw new Exception(CommonResource.cNotSupported);
		}

		/// <summary>
		/// Copies the non-null SQL strings from queryResult into paramSql; nothing is added when
		/// queryResult is null.
		/// </summary>
		public void AddSql(MeterDevice M, IList paramSql)
		{
			if (queryResult == null)
				return;

			foreach (var item in queryResult)
			{
				if (item != null)
				{
					paramSql.Add(item);
				}
			}
		}

		public override void LoadEnergyParam()
		{
			// The handshake has to complete before GetTimeSmart and the class reads that follow
			// can talk to the meter.
			HandShakeRemoute(Repeat);
			WWErrors.ToConsole(CommonResource.logLoadEnergyParam, this);
			queryResult = new string[1];
			// Meter time as a quoted SQL literal; it replaces every quoted literal in the
			// generated statements.
			string valuesTime = "'" + GetTimeSmart().ToString(MainVar.cDTime) + "'";

			int[] ints = new int[] { (int)ClassesID.Current, (int)ClassesID.DateTime, (int)ClassesID.EnergyDayEvent, (int)ClassesID.LogUsersEvent };
			// GetData overwrites queryResult on each call, so the lambda returns that call's
			// statements. ToArray runs all four reads before the combined list is assigned back to
			// queryResult. The lazy pattern turns each '...' pair into valuesTime.
			this.queryResult = ints.SelectMany(x => { GetData(x); return this.queryResult; }).Where(x => x != null).Select(x => Regex.Replace(x, @"'(.*?)'", valuesTime)).ToArray();

			ExecSqls();
		}

		public override void LoadLogEventData()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		#region Functions

		/// <summary>
		/// Maps a tariff configuration value to a channel code: 128→"1", 64→"2", 32 or 3→"3", 16 or
		/// 12→"4", 8→"-4", 4→"-3", 2→"-2", 1→"-1". Any other value gives an empty string.
		/// </summary>
		public static string Get_C_ParameterTOU(int configTOU)
		{
			WWErrors.ToConsole("ConfTOU=" + configTOU.ToString(), Config.Instance.useDump_);
			string val = "";
			switch (configTOU)
			{
				case 128:
					val = "1";
					break;
				case 64:
					val = "2";
					break;
				case 32:
				case 3:
					val = "3";
					break;
				case 16:
				case 12:
					val = "4";
					break;
				case 8:
					val = "-4";
					break;
				case 4:
					val = "-3";
					break;
				case 2:
					val = "-2";
					break;
				case 1:
					val = "-1";
					break;
				default:
					val = "";
					break;
			}
			return val;
		}

		/// <summary>
		/// Channels 1–4 are returned unchanged and 5–8 become "-4" to "-1"; any other value gives
		/// an empty string.
		/// </summary>
		public static string Get_C_Parameter(int configChannel)
		{
			string val = "";
			switch (configChannel)
			{
				case 1:
				case 2:
				case 3:
				case 4:
					val = configChannel.ToString();
					break;
				case 5:
					val = "-4";
					break;
				case 6:
					val = "-3";
					break;
				case 7:
					val = "-2";
					break;
				case 8:
					val = "-1";
					break;
			}
			return val;
		}

		/// <summary>
		/// The entry for idName must already exist in HTABBClasses. This stores the raw bytes and
		/// the read time, and marks the entry as usable by GetValue.
		/// </summary>
		public void InitABBClass(string idName, byte[] aBytes)
		{
			var curAbbClass = (ABBClass)HTABBClasses[idName];
			curAbbClass.ArrayBytes = aBytes;
			curAbbClass.DTRead = DateTime.Now;
			curAbbClass.isInitialize = true;
		}

		public override DateTime GetTime()
		{
			// Class 9 is read first so that the cached bytes holding the "TD" field are current.
			InitStruct(9, true);
			return Convert.ToDateTime(GetValue("TD", 9));
		}

		/// <summary>
		/// Looks up the cached bytes of the class and the field description for this meter Type,
		/// then decodes Size bytes at Ofset according to the field's Type string. Unknown types
		/// return null.
		/// </summary>
		public object GetValue(string nameFied, int idNameClass)
		{
			object value = null;
			ABBClass curAbbClass = null;
			try
			{
				curAbbClass = (ABBClass)HTABBClasses[idNameClass.ToString()];
				Field field = GetField(nameFied, idNameClass, this.Type);
				int bigValues;
				int diapOfValues;
				int shiftBits;
				byte[] abBytes;
				switch (field.Type)
				{
					case "BCDInt":
						value = Functions.BCDtoInt(field.Ofset, field.Size, curAbbClass.ArrayBytes);
						break;
					case "BCDFloat":
						bigValues = 0;
						// The digit before ':' in Point is passed to BCDtoFloat; bigValues is
						// always 0 here.
						value = Functions.BCDtoFloat(Convert.ToInt32(field.Point.Split(':')[0]) + bigValues, field.Ofset, field.Size, curAbbClass.ArrayBytes);
						break;
					case "BCDDateTime":
						abBytes = new byte[field.Size];
						Array.Copy(curAbbClass.ArrayBytes, field.Ofset, abBytes, 0, field.Size);
						value = DCBToDateTime(abBytes);
						break;
					case "Binary":
						abBytes = new byte[field.Size];
						Array.Copy(curAbbClass.ArrayBytes, field.Ofset, abBytes, 0, field.Size);
						value = Functions.aBToInt(abBytes);
						break;
					case "String":
						value = Encoding.GetEncoding(CodePage).GetString(curAbbClass.ArrayBytes, field.Ofset, field.Size);
						break;
					// A bitmap field packs subfields inside one integer. The named subfield's bits
					// are masked out and shifted down to bit 0.
					case "Bitmap":
						Field selField = null;
						foreach (Field item in field.AFields)
						{
							if (item.IdName == nameFied)
							{
								selField = item;
								break;
							}
						}
						abBytes = new byte[field.Size];
						Array.Copy(curAbbClass.ArrayBytes, field.Ofset, abBytes, 0, field.Size);
						diapOfValues = Functions.aBToInt(abBytes);
						diapOfValues &= Functions.GetLogInt(selField.Ofset, selField.Size, field.Size);
						shiftBits = diapOfValues >> selField.Ofset;
						switch (selField.Type)
						{
							case "Binary":
								value = shiftBits;
								break;
							case "BCDInt":
								// BCD subfields are read by printing the bits as hex and parsing
								// the result as decimal, so 0x25 becomes 25.
								value = Convert.ToInt32(shiftBits.ToString("X"));
								break;
							default:
								break;
						}
						break;
					default:
						break;
				}
			}
			catch (Exception e)
			{
				string msgEx = Capt + ": Ошибка GETValue Value = " + nameFied;
				// Clearing the flag marks the cached bytes as no longer valid before the wrapped
				// exception is rethrown.
				if (curAbbClass != null)
					curAbbClass.isInitialize = false;
				throw WWErrors.CatchException(e, msgEx, ecErrors.ProcessDataExcption);
			}
			return value;
		}

		/// <summary>
		/// Получает Field для работы с данными из указанного класса. type - указывает с каким типом прибора идет работа из-за того, что у одного класса может быть совершенно разный смысл
		/// </summary>
		/// <param name="nameField">Имя поля</param>
		/// <param name="idNameClass">Класс</param>
		/// <param name="type">Тип типа</param>
		/// <returns>Field</returns>
		private static Field GetField(string nameField, int idNameClass, string type)
		{
			ABBXmlClass curClass = null;
			// The XML class table is chosen by the meter Type string, because the same class
			// number has different layouts on different meters.
			if (type == "ABBAlpha")
				curClass = (ABBXmlClass)Lists.HTXmlABBAClass[idNameClass.ToString()];
			if (type == "ABBEAlpha1_1")
				curClass = (ABBXmlClass)Lists.HTXmlABBEA1_1Class[idNameClass.ToString()];
			if (type == "ABBEAlpha1_0")
				curClass = (ABBXmlClass)Lists.HTXmlABBEA1_0Class[idNameClass.ToString()];
			foreach (Field curField in curClass.AFields)
			{
				// Top-level names match case-insensitively. A name found only among bit subfields
				// returns the parent bitmap field, and that match is case-sensitive. The method
				// returns null when nothing matches.
				if (curField.IdName.ToUpper() == nameField.ToUpper())
				{
					return curField;
				}
				if (curField.AFields.Count != 0)
				{
					foreach (object bitField in curField.AFields)
					{
						if (((Field)bitField).IdName == nameField)
							return curField;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Вычисление CRC0 для frame
		/// </summary>
		private static ushort Crc(ushort aCrc, byte newByte)
		{
			// One step of a CRC-16 with polynomial 0x1021, processed most-significant bit first;
			// the next byte is fed into the high byte of the register.
			ushort k = aCrc;

			k ^= (ushort)(newByte << 8);
			for (int i = 1; i <= 8; i++)
			{

				if ((k & 0x8000) == 0)
				{
					k <<= 1;
				}
				else
				{
					k = (ushort)((k & 0x7FFF) << 1);
					k ^= 0x1021;
				}
			}
			return k;
		}

		/// <summary>
		/// Добавление к фрейму байтов CRC
		/// </summary>
		public static byte[] AbbCrcBuf(params byte[] aBuffer)
		{
			// The CRC starts at 0 over all bytes of aBuffer. The result is appended high byte
			// first, so the frame grows by two bytes.
			ushort crc = 0;
			byte[] frame = new byte[aBuffer.Length + 2];
			Array.Copy(aBuffer, frame, aBuffer.Length);
			foreach (byte item in aBuffer)
			{
				crc = Crc(crc, item);
			}
			frame[frame.Length - 2] = (byte)(crc >> 8);
			frame[frame.Length - 1] = (byte)crc;
			return frame;
		}

		/// <summary>
		/// Проверка CRC в пакете
		/// </summary>
		/// <param name="buffer">Пакет</param>
		public static bool CheckCRCABB(params byte[] buffer)
		{
			// Needs at least two bytes. It recomputes the CRC over everything before the last two
			// bytes and compares it with them.
			byte cntrlbyte1 = buffer[buffer.Length - 2];
			byte cntrlbyte2 = buffer[buffer.Length - 1];
			byte[] pkBuf = new byte[buffer.Length - 2];
			for (int i = 0; i < pkBuf.Length; i++)
				pkBuf[i] = buffer[i];
			var pkLenght = AbbCrcBuf(pkBuf);
			if ((cntrlbyte1 == pkLenght[pkLenght.Length - 2]) & (cntrlbyte2 == pkLenght[pkLenght.Length - 1]))
				return true;
			else
				return false;
		}

		public byte[] Password
		{
			get
			{
				// Left-pads the password with zeros to eight digits and packs digit pairs as BCD
				// in reverse byte order. For example, "1234" becomes "00001234" and gives {0x34,
				// 0x12, 0x00, 0x00}. Every character must be a digit.
				string pswd = password;
				for (int i = 0; i < 8 - password.Length; i++)
					pswd = "0" + pswd;
				byte[] bstr = new byte[4];
				bstr[0] = 0;
				bstr[3] = (byte)((Convert.ToInt32(pswd.Substring(0, 1)) << 4) + (Convert.ToInt32(pswd.Substring(1, 1))));
				bstr[2] = (byte)((Convert.ToInt32(pswd.Substring(2, 1)) << 4) + (Convert.ToInt32(pswd.Substring(3, 1))));
				bstr[1] = (byte)((Convert.ToInt32(pswd.Substring(4, 1)) << 4) + (Convert.ToInt32(pswd.Substring(5, 1))));
				bstr[0] = (byte)((Convert.ToInt32(pswd.Substring(6, 1)) << 4) + (Convert.ToInt32(pswd.Substring(7, 1))));
				return bstr;
			}
		}

		/// <summary>
		/// Packs eight decimal digits d7..d0 as BCD in the order [d3d2, d1d0, d7d6, d5d4]. For
		/// example, 12345678 gives {0x56, 0x78, 0x12, 0x34}.
		/// </summary>
		public static byte[] GetPassword(int password)
		{
			byte[] bStrPass = new byte[4];
			int temppassword = password;
			byte tmp1 = (byte)(temppassword / 10000000);
			temppassword %= 10000000;
			bStrPass[2] = (byte)((tmp1 << 4) + temppassword / 1000000);
			temppassword = temppassword % 1000000;
			byte tmp2 = (byte)(temppassword / 100000);
			temppassword = temppassword % 100000;
			bStrPass[3] = (byte)((tmp2 << 4) + temppassword / 10000);
			temppassword = temppassword % 10000;
			byte tmp3 = (byte)(temppassword / 1000);
			temppassword = temppassword % 1000;
			bStrPass[0] = (byte)((tmp3 << 4) + temppassword / 100);
			temppassword = temppassword % 100;
			byte tmp4 = (byte)(temppassword / 10);
			temppassword = temppassword % 10;
			bStrPass[1] = (byte)((tmp4 << 4) + temppassword);
			return bStrPass;
		}
		/// <summary>
		/// Функция шифровании пароли для прибора
		/// </summary>
		/// <param name="pswkey">Ключ в байтах</param>
		public static byte[] EncryptedPassword(params byte[] pswkey)
		{//Шифровка пароля
			// The first four key bytes form the big-endian 32-bit value asd. The next four, plus
			// 0xAB41, form the rotating key.
			byte fprv = 0;
			byte N3, fn3;
			int asd = 0;
			int tmp;

			//Расчет крипто-вектора
			tmp = pswkey[0];
			tmp <<= 24;
			asd += tmp;

			tmp = pswkey[1];
			tmp <<= 16;
			asd += tmp;

			tmp = pswkey[2];
			tmp <<= 8;
			asd += tmp;

			tmp = pswkey[3];
			asd += tmp;
			//Крипто вектор
			long key = 0;
			tmp = pswkey[4];
			tmp <<= 24;
			key += tmp;

			tmp = pswkey[5];
			tmp <<= 16;
			key += tmp;

			tmp = pswkey[6];
			tmp <<= 8;
			key += tmp;

			tmp = pswkey[7];
			key += tmp;
			//Суммирование ключа
			key += 0xAB41;

			// The round count is the low nibble of the sum of the key's four bytes, plus one, so
			// there are 1 to 16 rounds.
			N3 = (byte)((key >> 24) + (key >> 16) + (key >> 8) + key);
			N3 &= 0x0F;
			N3 += 0x01;

			// Each round shifts the key left and feeds the previous round's bit 31 into bit 0. The
			// low 32 bits of the key are then XORed into asd.
			for (; N3 > 0; N3--)
			{
				if ((key & 0x80000000) != 0x0)
				{
					fn3 = 1;
				}
				else
				{
					fn3 = 0;
				}
				key <<= 1;
				key += fprv;
				fprv = fn3;
				asd ^= (int)key;
			}
			// The result is asd in big-endian order.
			return new byte[4] { (byte)(asd >> 24), (byte)(asd >> 16), (byte)(asd >> 8), (byte)(asd) };
		}

		/// <summary>
		/// Преобразование массива байтов представляющей время в DataTime
		/// </summary>
		/// <param name="b">Массив байтов</param>
		/// <returns>DataTime</returns>
		public static DateTime TDToDateTime(byte[] b)
		{
			// Reads five single BCD bytes. All zeros yield DateTime.MinValue; otherwise the first
			// byte is offset by 2000 and the bytes are passed to the DateTime constructor in
			// order.
			int hour = Functions.BCDtoInt(new byte[] { b[0] });
			int day = Functions.BCDtoInt(new byte[] { (byte)(b[1] & 0x7F) });
			int month = Functions.BCDtoInt(new byte[] { b[2] });
			int year = Functions.BCDtoInt(new byte[] { b[3] });
			int second = Functions.BCDtoInt(new byte[] { b[4] });
			if (hour + day + month + year + second == 0)
				return DateTime.MinValue;
			else
				return new DateTime(2000 + hour, day, month, year, second, 0);
		}

		public static DateTime DCBToDateTime(params byte[] DCBbytes)
		{
			//Перевод из упакованного формата BCD в DateTime
			DateTime dtOut;
			try
			{
				// A buffer of all zero bytes is treated as "no date" and returns 1900-01-01.
				int sum = 0;
				foreach (var item in DCBbytes)
				{
					sum += item;
				}
				if (sum == 0)
				{
					dtOut = new DateTime(1900, 1, 1);
					return dtOut;
				}
				switch (DCBbytes.Length)
				{
					case 3://DATA
						// The three bytes are YY MM DD, and the year is expanded with Scale. For
						// example, {0x24, 0x03, 0x15} gives 2024-03-15 in the current century.
						dtOut = new DateTime(Functions.BCDtoInt(new byte[] { DCBbytes[0] }) + Scale, Functions.BCDtoInt(new byte[] { DCBbytes[1] }), Functions.BCDtoInt(new byte[] { DCBbytes[2] }));
						break;
					case 5://DATE-TIME					
						dtOut = new DateTime(Functions.BCDtoInt(new byte[] { DCBbytes[0] }) + Scale, Functions.BCDtoInt(new byte[] { DCBbytes[1] }), Functions.BCDtoInt(new byte[] { DCBbytes[2] }),
							Functions.BCDtoInt(new byte[] { DCBbytes[3] }), Functions.BCDtoInt(new byte[] { DCBbytes[4] }), 0);
						break;
					case 6://DATA-TIME-SEC
						// A zero date part gives 1900-01-01, even when the time bytes are set.
						if (DCBbytes[0] == 0 & DCBbytes[1] == 0 & DCBbytes[2] == 0)
							dtOut = new DateTime(1900, 1, 1);
						else
							dtOut = new DateTime(Functions.BCDtoInt(new byte[] { DCBbytes[0] }) + Scale, Functions.BCDtoInt(new byte[] { DCBbytes[1] }), Functions.BCDtoInt(new byte[] { DCBbytes[2] }),
							Functions.BCDtoInt(new byte[] { DCBbytes[3] }), Functions.BCDtoInt(new byte[] { DCBbytes[4] }), Functions.BCDtoInt(new byte[] { DCBbytes[5] }));
						break;
					default:
						// Lengths other than 3, 5 or 6 are rejected.
						throw new Exception(CommonResource.cDataTranslateFail); ;
				}
			}
			catch (Exception eGeneral)
			{
				throw eGeneral;
			}
			return dtOut;
		}

		/// <summary>
		/// Короткая команда с quit обратно 
		/// </summary>
		/// <param name="command">Команда</param>
		public static byte[] ShortCommand(byte command)
		{
			// Two-byte command plus CRC; Close uses it with 0x85, and ReadClass uses it with 0x81
			// to request the next frame.
			return AbbCrcBuf(0x02, command);
		}

		/// <summary>
		/// Короткая команда без quit обратно и без данных
		/// </summary>
		public static byte[] FunctionWithoutData(byte funk)
		{
			return AbbCrcBuf(0x02, 0x08, funk);
		}

		/// <summary>
		/// Рассширенная команда обратно с данными
		/// </summary>
		public static byte[] FunctionWithData(byte funk, params byte[] data)
		{
			// Layout: 0x02, 0x18, function, 0x00, data length, data, then the CRC. The length byte
			// limits data to 255 bytes.
			byte[] frame = new byte[5 + data.Length]; ;
			frame[0] = 0x02;
			frame[1] = 0x18;
			frame[2] = funk;
			frame[3] = 0x00;
			frame[4] = (byte)data.Length;
			Array.Copy(data, 0, frame, 5, data.Length);
			return AbbCrcBuf(frame);
		}

		public static byte[] ClassRead(int nClass, int lenClass, int ofsetClass)
		{
			// Class read request: 0x02 0x05 0x00, the length and offset as big-endian 16-bit
			// values, then the class number, all followed by the CRC.
			return AbbCrcBuf(0x02, 0x05, 0x00, (byte)(lenClass >> 8), (byte)lenClass, (byte)(ofsetClass >> 8), (byte)ofsetClass, (byte)nClass);
		}

		public static string GetNAK(byte nak)
		{
			// Code 0 means no error and returns an empty string; any other code returns the meter
			// prefix and a description.
			string getnak = CommonResource.cMeter + " - ";
			switch (nak)
			{
				case 0:
					getnak = "";
					break;
				case 1:
					getnak += CommonResource.cAlphaErrorCrc;
					break;
				case 3:
					getnak += CommonResource.cAlphaErrorWrongCommand;
					break;
				case 5:
					getnak += CommonResource.cAlphaErrorTimeout;
					break;
				case 6:
					getnak += CommonResource.cAlphaErrorPass;
					break;
				case 14:
					getnak += CommonResource.cAlphaErrorInterfaceOff;
					break;
				default:
					getnak += CommonResource.cAlphaErrorMeter;
					break;
			}
			return getnak;
		}
		#endregion Functions

		#region Protocol Connection functions

		protected void HandShakeRemoute(int repeat)
		{
			try
			{
				// Does nothing once a session is open; Close clears the flag.
				if (handshake)
					return;
				int m2ch = 0;
				if (MeterParam.ContainsKey("M2_CHANEL") && int.TryParse(MeterParam["M2_CHANEL"].ToString(), out m2ch))
				{
					M2Channel = (byte)m2ch;
				}
				// Close sends nothing while handshake is false and only releases any M2 channel,
				// so the switch is restarted from a known state.
				ClearInputData();
				Close();
				ComutationM2();
				byte[] preread = null;
				int i = 0;
				// Each try sends function 0x06 with the call number. A read error is ignored so
				// the next try can run, and the loop stops on a reply that starts with 0x02 and
				// has a valid CRC.
				for (; i < repeat; i++)
				{
					comPort.Write(WriteTimeout, DelayHD, FunctionWithData(0x06, Convert.ToByte(nCall)));
					try
					{
						preread = comPort.Read(handHTimeOut, 2, 15);
						if ((preread[0] == 0x02) && CheckCRCABB(preread))
							break;
					}
					catch (Exception)
					{

					}
				}
				if (i == repeat)
				{
					throw new Exception(CommonResource.cMeterNoAnswer2);
				}
				byte[] bpkey = Password;
				// The key combines the stored password bytes with the four bytes at positions 9–12
				// of the meter's reply, then EncryptedPassword encrypts it.
				comPort.Write(WriteTimeout, DelayHD, FunctionWithData(0x01, EncryptedPassword(new byte[] { bpkey[2], bpkey[3], bpkey[0], bpkey[1], preread[9], preread[10], preread[11], preread[12] })));
				preread = new byte[6];
				comPort.Read(ReadTimeout, preread, 2, preread.Length);
				if (!CheckCRCABB(preread))
					throw new Exception(CommonResource.cWrongCrc);
				// A non-zero status byte makes GetErrorFromMeters throw, so the handshake stops
				// here.
				if (preread[2] != 0)
					GetErrorFromMeters(preread[2]);

				comPort.Write(WriteTimeout, DelayHD, FunctionWithData(0xF2, 0x3C));
				comPort.Read(ReadTimeout, preread, 2, preread.Length);
				if (!CheckCRCABB(preread))
					throw new Exception(CommonResource.cWrongCrc);
				if (preread[2] != 0)
					GetErrorFromMeters(preread[2]);

				// The flag is set before the serial read, because ReadClass calls HandShake first,
				// and HandShake starts a new session whenever this flag is false.
				handshake = true;

				TouBlocks = GetTouConfig();

				WWErrors.ToConsole(CommonResource.cTOUcount + TouBlocks.ToString() + "'", this);

				InitStruct(2, true);
				// Class 2 holds the serial number that is read into MeterSerial.
				MeterSerial = (ulong)(int)GetValue("UMTRSN", 2);

			}
			catch (Exception e)
			{
				string msgEx = Capt + CommonResource.cConnectionError + e;
				throw WWErrors.CatchException(e, msgEx, ecErrors.HandShakeError);
			}
		}

		private int GetTouConfig()
		{
			int val;
			// The TOU_BLOCKS parameter is used when it parses as an integer; otherwise the value
			// is 4.
			if (MeterParam.ContainsKey("TOU_BLOCKS") && int.TryParse(MeterParam["TOU_BLOCKS"].ToString(), out val))
			{
				return val;
			}

			return 4;
		}

		/// <summary>
		/// Names the meter model for a type code; unlisted codes give "unknown".
		/// </summary>
		private string MeterType2Str(byte meterType)
		{
			switch (meterType)
			{
				case 0x00:
					return "EMF-2400";
				case 0x01:
					return "EMF-2500";
				case 0x02:
					return "EMF-2600";
				case 0x03:
					return "EMF-2160";
				case 0x04:
					return "EMF-2460";
				case 0x05:
					return "EMF-3410";
				case 0x06:
					return "A1T,A1R,A1K Alpha";
				case 0x07:
					return "EMF-3110";
				case 0x08:
					return "A1D Alpha";
				case 0x09:
					return "L Alpha";
				case 0x0A:
					return "A Alpha";
				case 0x0B:
					return "AL Alpha";
				default:
					return "unknown";
			}
		}

		private void HandShakeOptical(int repeat)
		{
			try
			{
				byte[] preread = null;
				int i = 0;
				for (; i < repeat; i++)
				{
					// Waits for an unsolicited frame that starts with 0x02 and has a valid CRC,
					// pausing 500 ms between tries.
					preread = comPort.Read(ReadTimeout, 2, 4);
					if ((preread[0] == 0x02) && CheckCRCABB(preread))
						break;
					Thread.Sleep(500);
				}
				if (i == repeat)
				{
					throw new Exception(CommonResource.cMeterNoAnswer2);
				}
				comPort.Write(WriteTimeout, DelayHD, AbbCrcBuf(0x02, 0x83, 0x00, 0x00));
				preread = new byte[4];
				comPort.Read(ReadTimeout, preread, 2, preread.Length);
				if (!CheckCRCABB(preread))
					throw new Exception(CommonResource.cWrongCrc);
				comPort.Write(WriteTimeout, DelayHD, AbbCrcBuf(0x02, 0x93, 0x00, 0x00));
				Thread.Sleep(150);
				// When WaitTakeControl is set, a reply to the 0x93 command is awaited, but a
				// missing reply or a bad CRC is ignored.
				if (Settings.WaitTakeControl)
				{
					preread = new byte[4];
					try
					{
						comPort.Read(handHTimeOut, preread, 2, preread.Length);
						if (!CheckCRCABB(preread))
							throw new Exception(CommonResource.cWrongCrc);
					}
					catch
					{

					}
				}
				// On this path the password is sent as plain BCD digits; int.Parse throws for a
				// non-numeric password.
				comPort.Write(WriteTimeout, DelayHD, FunctionWithData(0x01, GetPassword(int.Parse(password))));
				preread = new byte[6];
				comPort.Read(ReadTimeout, preread, 2, preread.Length);
				if (!CheckCRCABB(preread))
					throw new Exception(CommonResource.cWrongCrc);
				if (preread[2] != 0)
					GetErrorFromMeters(preread[2]);

				comPort.Write(WriteTimeout, DelayHD, FunctionWithData(0xF2, 0x3C));
				comPort.Read(ReadTimeout, preread, 2, preread.Length);
				if (!CheckCRCABB(preread))
					throw new Exception(CommonResource.cWrongCrc);
				if (preread[2] != 0)
					GetErrorFromMeters(preread[2]);

				handshake = true;
			}
			catch (Exception e)
			{
				string msgEx = Capt + CommonResource.cConnectError2;
				throw WWErrors.CatchException(e, msgEx, ecErrors.HandShakeError);
			}
		}

		public override void HandShake(int repeat)
		{
			// Sessions through a DeviceLink need no meter handshake, so the flag is set directly.
			if (this.unit is DeviceLink)
			{
				handshake = true;
				return;
			}
			if (!handshake)
			{
				HandShakeRemoute(repeat);
				byte[] preread = new byte[6];
				// Sent only on this path after HandShakeRemoute succeeds; the reply is checked
				// like the others.
				comPort.Write(WriteTimeout, DelayHD, FunctionWithData(0xF2, 0xC8));
				comPort.Read(handHTimeOut, preread, 2, preread.Length);
				if (!CheckCRCABB(preread))
					throw new Exception(CommonResource.cWrongCrc);
				if (preread[2] != 0)
					GetErrorFromMeters(preread[2]);
			}
		}

		public override void Close()
		{
			try
			{
				// The end-of-session command 0x85 is sent only for an open session that is not
				// through a DeviceLink. Any M2 channel is always released afterwards.
				if (!(this.unit is DeviceLink) && handshake)
				{
					comPort.Write(WriteTimeout, DelayHD, ShortCommand(0x85));
					handshake = false;
					Thread.Sleep(100);
				}
				UnCommutationM2();
			}
			catch (Exception e)
			{
				string msgEx = Capt + CommonResource.cCloseError;
				throw WWErrors.CatchException(e, msgEx, ecErrors.CreateConnectionFail);
			}
		}


		/// <summary>
		/// Always throws. The message includes the numeric status code so unlisted codes can still
		/// be identified.
		/// </summary>
		protected void GetErrorFromMeters(int error)
		{
			string msg;
			switch (error)
			{
				case 1:
					msg = CommonResource.cAlphaCrc;
					break;
				case 3:
					msg = CommonResource.cAlphaCommand;
					break;
				case 4:
					msg = CommonResource.cAlphaFrame;
					break;
				case 5:
					msg = CommonResource.cAlphaTimeout;
					break;
				case 6:
					msg = CommonResource.cAlphaPass;
					break;
				case 7:
					msg = CommonResource.cAlphaHandshake;
					break;
				default:
					msg = CommonResource.cAlphaUnknown;
					break;
			}
			throw new Exception(msg + "(" + error.ToString() + ")");
		}
		#endregion

		protected virtual void GetLogEvent()
		{
		}

		/// <summary>
		/// Reads a class as a series of frames. Each frame has a 5-byte header: byte 2 is the
		/// status, the low 7 bits of byte 4 give the data length, and bit 7 marks the last frame.
		/// </summary>
		public byte[] ReadClass(int nClass, int lenClass, int ofsetClass, DeviceConverter unit)
		{
			Encoding win1251 = Encoding.GetEncoding(CodePage);
			byte[] preRead = null;
			try
			{
				HandShake(Repeat);
				comPort.Write(WriteTimeout, DelayHD, ClassRead(nClass, lenClass, ofsetClass));
				bool lastFrame = false;
				byte[] prefreadFirstFrame = new byte[5];
				byte[] preReadFrame;
				string buf = "";
				while (!lastFrame)
				{
					try
					{
						comPort.Read(ReadTimeout, prefreadFirstFrame, 2, prefreadFirstFrame.Length);
						// A non-zero status frame carries one more byte after the header, which
						// the CRC check and GetErrorFromMeters then handle.
						if (prefreadFirstFrame[2] == 0)
							preReadFrame = new byte[(prefreadFirstFrame[4] & 0x7F) + 2];
						else
							preReadFrame = new byte[1];
						comPort.Read(ReadTimeout, preReadFrame, preReadFrame.Length);

						preRead = new byte[prefreadFirstFrame.Length + preReadFrame.Length];
						Array.Copy(prefreadFirstFrame, preRead, prefreadFirstFrame.Length);
						Array.Copy(preReadFrame, 0, preRead, prefreadFirstFrame.Length, preReadFrame.Length);
						if (!CheckCRCABB(preRead))
							throw new Exception(CommonResource.cWrongCrc);
						if (preRead[2] != 0)
							GetErrorFromMeters(preRead[2]);
					}
					catch (Exception eex)
					{
						// For class 17 on meters other than ABBAlpha, a failure ends the read and
						// returns the data gathered so far.
						if ((nClass == 17) & (Type != "ABBAlpha")) // verions.
							return win1251.GetBytes(buf);
						throw eex;
					}
					lastFrame = ((prefreadFirstFrame[4] & 0x80) != 0); //if flag for stop operations.
					if (!lastFrame)
					{
						comPort.Write(WriteTimeout, DelayHD, ShortCommand(0x81));
					}
					// Data sits between the 5-byte header and the 2-byte CRC. For example, with
					// byte 4 = 0x8A, 10 bytes follow and this is the last frame.
					buf += win1251.GetString(preRead, 5, preRead.Length - 7);
				}
				return win1251.GetBytes(buf);
			}
			catch (Exception e)
			{
				string msgEx = Capt + CommonResource.cReadClassError + nClass.ToString();
				throw WWErrors.CatchException(e, true, true, msgEx);
			}
		}

		/// <summary>
		/// Through a DeviceLink, the request is wrapped by the unit. Up to three attempts are made,
		/// each failure is logged, and an exception is thrown once all attempts fail.
		/// </summary>
		public byte[] ReadClass(int nClass, int lenClass, int ofsetClass, DeviceLink unit)
		{
			int t = 3;
			while (t-- > 0)
			{
				byte[] preRead = null;
				try
				{
					Encoding win1251 = Encoding.GetEncoding(CodePage);
					byte[] inpByte = AbbCrcBuf(unit.QueryClassLink(nClass, lenClass, ofsetClass, this));
					comPort.Write(WriteTimeout, DelayHD, inpByte);
					unit.InShortFrame_Link();
					bool lastFrame = false;
					byte[] prefreadFirstFrame = new byte[7];
					byte[] buffer5ByteRead = new byte[5];
					byte[] buffer2ByteRead = new byte[2];
					string buf = "";
					byte checkFrameNumber = 0;
					while (!lastFrame)
					{
						try
						{
							comPort.Read(ReadTimeout, buffer5ByteRead, 2, buffer5ByteRead.Length);
							// A header whose second byte is 0xFF is discarded, and the next five
							// bytes are read as a new header.
							if (buffer5ByteRead[1] == 0xFF)
								continue;
							comPort.Read(ReadTimeout, buffer2ByteRead, buffer2ByteRead.Length);
							Array.Copy(buffer5ByteRead, prefreadFirstFrame, buffer5ByteRead.Length);
							Array.Copy(buffer2ByteRead, 0, prefreadFirstFrame, buffer5ByteRead.Length, buffer2ByteRead.Length);
							// On this path the header has 7 bytes, and byte 6 gives the data
							// length; the body holds that many bytes plus 2 CRC bytes.
							byte[] preReadFrame = new byte[prefreadFirstFrame[6] + 2];
							System.Threading.Thread.Sleep(500);
							comPort.Read(ReadTimeout, preReadFrame, preReadFrame.Length);
							preRead = new byte[prefreadFirstFrame.Length + preReadFrame.Length];
							Array.Copy(prefreadFirstFrame, preRead, prefreadFirstFrame.Length);
							Array.Copy(preReadFrame, 0, preRead, prefreadFirstFrame.Length, preReadFrame.Length);
							if (!CheckCRCABB(preRead))
								throw new Exception(CommonResource.cWrongCrc);
							// Frames whose status bits 0–2 equal 2 come from the link itself. If
							// ErrorFromLink throws, the link is released before the exception
							// propagates.
							if ((preRead[2] & 0x07) == 0x02)
							{
								try
								{
									unit.ErrorFromLink(preRead);
								}
								catch (Exception e)
								{
									unit.OutShortFrame_Link();
									throw e;
								}
							}
						}
						catch (Exception eex)
						{
							if ((nClass == 17) & (Type != "ABBAlpha")) // verions.
								return win1251.GetBytes(buf);
							throw eex;
						}
						unit.OutShortFrame_Link();
						lastFrame = ((preRead[4] & 0x80) != 0); //if flag for stop operations.
						// Byte 5 is a frame number, and a frame with the same number as the
						// previous one is not appended again. Data starts after the 9 bytes before
						// it and ends before the 2-byte CRC.
						if (preRead[5] != checkFrameNumber)
						{
							buf += win1251.GetString(preRead, 9, preRead.Length - 11);
							checkFrameNumber = preRead[5];
						}
					}
					return win1251.GetBytes(buf);
				}
				catch (Exception error)
				{
					this.logger.ToLogError("Read class error", error);
				}
			}
			throw new Exception("No try left");
		}

		public override void SetTime(DateTime newTime)
		{
			SincroTime(newTime);
		}

		/// <summary>
		/// Sends only hour, minute and second as BCD with function 0x02; the date is not sent. For
		/// example, 14:05:09 is sent as 0x14, 0x05, 0x09.
		/// </summary>
		public void SincroTime(DateTime newDt)
		{
			try
			{
				byte[] protocol = new byte[6];
				HandShake(Repeat);
				InitStruct(9, true);
				byte hour = Functions.ByteToBCD(newDt.Hour);
				byte minute = Functions.ByteToBCD(newDt.Minute);
				byte second = Functions.ByteToBCD(newDt.Second);
				comPort.Write(WriteTimeout, DelayHD, FunctionWithData(0x02, hour, minute, second));
				comPort.Read(ReadTimeout, protocol, 2, protocol.Length);
				if (!CheckCRCABB(protocol))
					throw new Exception(CommonResource.cWrongCrc);
				if (protocol[2] != 0)
					GetErrorFromMeters(protocol[2]);
			}
			catch (Exception e)
			{
				string msgEx = Capt + CommonResource.cSyncError;
				throw WWErrors.CatchException(e, false, true, msgEx);
			}
		}



		/// <summary>
		/// Subclasses fill the cache for class nClass here; this base version does nothing.
		/// </summary>
		protected virtual void InitStruct(byte nClass, bool read)
		{
		}

		protected string GetSerial()
		{
			InitStruct(10, true);
			return GetValue("MTRSN", 10).ToString();
		}

		#region Commutation with m2

		/// <summary>
		/// Frame: 0x02 0x18 0xFF 0x00 0x03, then the operation, the meter number and the channel.
		/// Reply status 0x00 or 0x10 counts as success.
		/// </summary>
		public void CommandM2(byte operation, byte nChannel)
		{
			try
			{
				comPort.Write(WriteTimeout, DelayHD,
					AbbCrcBuf(0x02, 0x18, 0xFF, 0x00, 0x03, operation, (byte)Number, nChannel));
				byte[] preRead = new byte[6];
				comPort.Read(WriteTimeout, preRead, 2, preRead.Length);
				if (!CheckCRCABB(preRead))
					throw new Exception(CommonResource.cWrongCrc);
				if (preRead[2] != 0x00 & preRead[2] != 0x10)
					throw new Exception(CommonResource.cCommutationError);
			}
			catch (Exception ex)
			{
				WWErrors.ToConsole(CommonResource.cCommutationErrorM2 + ex, this);
				throw ex;
			}
		}

		public void ComutationM2()
		{
			// && binds looser than |, so the channel is switched when M2Channel is set and either
			// nothing is switched or a different channel is.
			if (M2Channel > 0 && M2Commutation == 0 | M2Commutation != M2Channel)
			{
				CommandM2(0x04, M2Channel);
				M2Commutation = M2Channel;
			}
		}

		public void UnCommutationM2()
		{
			// Sends operation 0x01 only while a channel is recorded as switched, and then clears
			// the record.
			if (M2Commutation != 0)
			{
				CommandM2(0x01, M2Channel);
				M2Commutation = 0;
			}
		}

		#endregion Commutation with m2
    }
}
