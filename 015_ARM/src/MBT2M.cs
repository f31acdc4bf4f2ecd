/*
 * Reads a metering device over a Modbus-style serial or network link and stores its readings as
 * SQL commands. ReadData sends each request as slave id, function code, payload and CRC, prefixed
 * by two 0xFF bytes, then checks the CRC of the reply. It returns the whole reply, a single
 * error-code byte for a device error, or null after failed retries. HandShake reads the firmware
 * version and serial. Each data read first sends the parameter list (SetParamsForRead), then
 * selects a data set with function 0x10 and reads it with function 3. Each reply is decoded by the
 * parallel tables paramLen, decLen and paramInDB*.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace ARM
{
	public class MBT2M : MeterDevice
	{
		private byte slaveId;
		/// <summary>
		/// Holds 0 for channel 1 and 1 for channel 2, and stays 0 when CHANNEL_NUM is missing or
		/// invalid. It picks the parameter id list in SetParamsForRead and turns on the serial
		/// fallback in CheckSerial.
		/// </summary>
		private byte ChannelNum;
		private bool paramsWasSet = false;
		/// <summary>
		/// Filled by SetParamsForRead with 16 parameter ids; its length drives every decoding loop,
		/// and all the per-index tables below share its indexes.
		/// </summary>
		private byte[] readParam;
		private String fwVers = "";
		/// <summary>
		/// Byte width of each value in a reply, indexed like readParam; it is also sent in the
		/// parameter list. GetVal only decodes widths 1, 2 and 4.
		/// </summary>
		private byte[] paramLen = new byte[] { 2, 2, 4, 4, 4, 4, 2, 2, 4, 4, 2, 2, 2, 4, 4, 1 };
		/// <summary>
		/// Decimal places per value: a raw 2305 with 2 decimals becomes 23.05.
		/// </summary>
		private byte[] decLen = new byte[] { 2, 2, 2, 2, 2, 2, 2, 2, 2, 3, 2, 0, 0, 3, 3, 0 };
		/// <summary>
		/// Three tables map a readParam index to a database parameter id, with -1 meaning not
		/// stored. LoadCurrent uses table 1 for the first data set and table 3 for the second;
		/// LoadProfileData uses table 2.
		/// </summary>
		private int[] paramInDB1 = new int[] { 4701, 4702, -1, -1, -1, -1, -1, -1, -1, -1, 4703, -1, -1, -1, -1, -1 };
        private int[] paramInDB3 = new int[] { -1, -1, 4710, 4711, 4704, 4705, 4707, 4708, 4706, 4715, -1, -1, -1, -1, -1, -1 };
        private int[] paramInDB2 = new int[] { 4731, 4732, 4740, 4741, 4734, 4735, 4737, 4738, 4736, 4745, 4733, 4084, 4087, -1, -1, 4079 };

		public MBT2M(IDataReader myRead, Connect con) : base(myRead, con)
		{
			// A non-numeric nCall, or one above 255, falls back to slave id 1.
			if (!Byte.TryParse(this.nCall, out this.slaveId))
			{
				WWErrors.ToConsole(Properties.CommonResource.cNoCallWill1, this);
				this.slaveId = 1;
			}
			if (this.MeterParam.Contains("CHANNEL_NUM") && this.MeterParam["CHANNEL_NUM"].ToString().Trim() != string.Empty)
			{
				string sMem = this.MeterParam["CHANNEL_NUM"].ToString().Trim();
				if (sMem == "1")
					this.ChannelNum = (byte) 0;
				else if (sMem == "2")
					this.ChannelNum = (byte)1;
				else
					WWErrors.ToConsole("Помилка вводу номеру канала! Буде використаний '1'", this);
			}
			if (this.comPort is NetworkPort)
				((NetworkPort)this.comPort).SetReopenCount(0);
		}

		/// <summary>
		/// Computes the CRC over every byte but the last two and compares it low byte first. A
		/// buffer too short to index makes the check return false instead of throwing.
		/// </summary>
		private bool CheckCRC(byte[] buf)
		{
			try
			{
				byte[] crc = BitConverter.GetBytes(this.modbus.GetCRC(buf, buf.Length - 2));
				return (crc[0] == buf[buf.Length - 2] && crc[1] == buf[buf.Length - 1]);
			}
			catch { }
			return false;
		}

		/// <summary>
		/// Example: slave 1, cmd 3, 4 payload bytes gives an 8-byte frame [1,3,d0..d3,crcLo,crcHi],
		/// sent as 10 bytes. repeatCnt counts extra attempts after an exception; when they run out,
		/// the error is logged and null is returned.
		/// </summary>
		protected byte[] ReadData(byte cmd, byte[] data, int repeatCnt = 0)
		{
			while (true)
			{
				try
				{
					byte[] sBuf = new byte[4 + data.Length];
					sBuf[0] = this.slaveId;
					sBuf[1] = cmd;
					Array.Copy(data, 0, sBuf, 2, data.Length);
					ushort crc = this.modbus.GetCRC(sBuf, sBuf.Length - 2);
					sBuf[sBuf.Length - 2] = (byte)(crc & 0xff);
					sBuf[sBuf.Length - 1] = (byte)(crc >> 8);
					byte[] sBuf1 = new byte[2 + sBuf.Length];
					sBuf1[0] = 0xff;
					sBuf1[1] = 0xff;
					Array.Copy(sBuf, 0, sBuf1, 2, sBuf.Length);
					this.comPort.Write(this.WriteTimeout, this.DelayHD, sBuf1);
					byte[] rBuf = new byte[3];
					List<byte> resVal = new List<byte>();
					this.comPort.Read(this.ReadTimeout, rBuf, rBuf.Length, false);
					resVal.AddRange(rBuf);
					// A set high bit in the function byte marks an error reply. That reply is 5
					// bytes in total: slave, function, error code and a 2-byte CRC.
					if ((rBuf[1] & 0x80) > 0)
					{
						byte errCode = rBuf[2];
						rBuf = new byte[2];
						this.comPort.Read(this.ReadTimeout, rBuf, rBuf.Length, false);
						resVal.AddRange(rBuf);
						if (this.useDump)
							WWErrors.ToConsole("R<- " + BitConverter.ToString(resVal.ToArray()));
						if (!this.CheckCRC(resVal.ToArray()))
							throw new Exception(Properties.CommonResource.logIncorrectCRC);
						return new byte[] { errCode };
					}
					// For 0x10 the rest of the reply is a fixed 5 bytes. For 3, the third byte is
					// a byte count: count 20 reads 22 more bytes, including the CRC, for 25 in
					// all. Other function codes drain the input and return null without retrying.
					if (cmd == 0x10 || cmd == 3)
					{
						rBuf = new byte[cmd == 0x10 ? 5 : rBuf[2] + 2];
						this.comPort.Read(this.ReadTimeout, rBuf, rBuf.Length, false);
						resVal.AddRange(rBuf);
						if (this.useDump)
							WWErrors.ToConsole("R<- " + BitConverter.ToString(resVal.ToArray()));
						if (!this.CheckCRC(resVal.ToArray()))
							throw new Exception(Properties.CommonResource.logIncorrectCRC);
						return resVal.ToArray();
					}
					else
						this.ClearInputDataExt(true, true);
				}
				catch (Exception ex)
				{
					if (repeatCnt > 0)
					{
						WWErrors.ToConsole(Properties.CommonResource.logReadRepeat);
						repeatCnt--;
						continue;
					}
					WWErrors.ToConsole(Properties.CommonResource.logReadDataError + " : " + ex);
				}
				break;
			}
			return null;
		}

		/// <summary>
		/// For channel 2, if the base check fails, the serial is matched against nMeter without its
		/// last character, so nMeter "123452" matches serial 12345.
		/// </summary>
		public override bool CheckSerial()
		{
			if (this.ChannelNum != 0 && !base.CheckSerial())
			{
				ulong chSerial;
				return (UInt64.TryParse(this.nMeter.Substring(0, this.nMeter.Length - 1), out chSerial) && this.MeterSerial == chSerial);
			}
			return base.CheckSerial();
		}

		/// <summary>
		/// Makes up to `repeat` attempts, each a chain of three requests. A null or error reply at
		/// any step moves on to the next attempt. handshake becomes true only after the third
		/// request succeeds.
		/// </summary>
		public override void HandShake(int repeat)
		{
			this.handshake = false;
			this.ClearInputData();
			for (int i = 0; i < repeat; i++)
			{
				byte[] recBuf = this.ReadData(0x10, new byte[] { 0x3f, 0xff, 0, 0, 0xcc, 0x80, 0, 0, 0 }); //подготовка к чинию пачек
				if (recBuf != null && recBuf.Length != 1)
				{
					recBuf = this.ReadData(3, new byte[] { 0x3f, 0xfe, 0, 0 }); //Установка читаемого параметра
					if (recBuf != null && recBuf.Length != 1)
					{
						recBuf = this.ReadData(3, new byte[] { 0x3f, 0xf9, 0, 0 }, 3); //считать id устройства
						if (recBuf != null && recBuf.Length != 1)
						{
							// The version comes from the two hex digits of reply byte 3, so 0x27
							// gives "2.7". The 8 bytes at offset 8 are text: if numeric they
							// become MeterSerial, otherwise TryParse leaves MeterSerial at 0 and
							// the text is logged as an abonent id.
							string ver = recBuf[3].ToString("X2");
							this.fwVers = ver[0].ToString() + "." + ver[1].ToString();
							WWErrors.ToConsole(Properties.CommonResource.cMeterVersion + " : " + this.fwVers);
							String s = System.Text.Encoding.Default.GetString(recBuf, 8, 8);
							if (UInt64.TryParse(s, out this.MeterSerial))
								WWErrors.ToConsole(Properties.CommonResource.lblCounterSerial + " : " + s);
							else
								WWErrors.ToConsole("Abonent id : " + s);
							this.handshake = true;
							return;
						}
					}
				}
			}
		}

		public override DateTime GetTime()
		{
			try
			{
				// Date fields begin at offset 3 after slave, function and byte count: day, month,
				// year minus 2000, hour, minute, second. Firmware below 2.7 gets zero minutes and
				// seconds, and an empty fwVers (no handshake) uses the full form. A null or short
				// reply throws and is wrapped.
				byte[] cBuf = this.ReadData(3, new byte[] { 0x3f, 0xfb, 0, 0 }, 2);
				if (cBuf != null && cBuf.Length > 8)
				{
					int ind = 3;
					if (this.fwVers != "" && MainVar.CompareVersion(this.fwVers, "2.7") < 0)
						return new DateTime(2000 + cBuf[ind + 2], cBuf[ind + 1], cBuf[ind + 0], cBuf[ind + 3], 0, 0);
					else
						return new DateTime(2000 + cBuf[ind + 2], cBuf[ind + 1], cBuf[ind + 0], cBuf[ind + 3], cBuf[ind + 4], cBuf[ind + 5]);
					
				}
				throw new Exception();
			}
			catch (Exception ex)
			{
				throw WWErrors.CatchException(ex, true, true, Properties.CommonResource.cReadDateTimeError);
			}
		}

		public override void SetTime(DateTime newTime)
		{
			WWErrors.ToConsole(Properties.CommonResource.cNotSupported);
		}

		/// <summary>
		/// The payload is the address bytes, a byte count of 16 × 6 = 96, then 6 bytes per
		/// parameter carrying its id and its paramLen. Returns false on a null or error reply.
		/// </summary>
		private bool SetParamsForRead()
		{
			if (this.ChannelNum == 1)//Канал 2
				this.readParam = new byte[] { 0x16, 0x17, 0x19, 0x1A, 0x1C, 0x1D, 0x1F, 0x20, 0x21, 0x22, 0x24, 0x27, 0x28, 0x29, 0x2A, 0x4E };
			else
				this.readParam = new byte[] { 0x00, 0x01, 0x03, 0x04, 0x06, 0x07, 0x09, 0x0A, 0x0B, 0x0C, 0x0E, 0x11, 0x12, 0x13, 0x14, 0x4D };

			List<byte> val = new List<byte>(new byte[] { 0x3f, 0xff, 0, 0, (byte)(this.readParam.Length * 6) });
			int ind = 0;
			foreach (byte id in this.readParam)
			{
				val.AddRange(new byte[] { id, 0, 0, 0x40, this.paramLen[ind], 0 });
				ind++;
			}
			byte[] cBuf = this.ReadData(0x10, val.ToArray(), 2);
			if (cBuf != null)
			{
				if (cBuf.Length == 1)
					return false;
				this.paramsWasSet = true;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Type 1, 2 or 3 selects a table; any other type gives -1, so nothing is stored.
		/// </summary>
		private int GetParamInDB(int idx, byte type)
		{
			if (type == 1)
				return this.paramInDB1[idx];
			else if (type == 2)
				return this.paramInDB2[idx];
			else if (type == 3)
                return this.paramInDB3[idx];
            return -1;
		}

		/// <summary>
		/// Two- and four-byte values are signed, in BitConverter's machine byte order, and a
		/// one-byte value is unsigned. Any other width gives NaN, which callers skip.
		/// </summary>
		private double GetVal(byte[] buf, int idx, int len, int dec)
		{
			if (len == 2)
				return (Int16)BitConverter.ToInt16(buf, idx) / Math.Pow(10, (double)dec);
			else if (len == 4)
				return BitConverter.ToInt32(buf, idx) / Math.Pow(10, (double)dec);
			else if (len == 1)
				return (float)buf[idx] / Math.Pow(10, (double)dec);
			else return double.NaN;
		}

		/// <summary>
		/// Reads two data sets, re-sending the parameter list before each. Both use one timestamp
		/// taken at the first read. All commands run together at the end, and ReadCurOK is set only
		/// if at least one command was built.
		/// </summary>
		public override void LoadCurrent()
		{
			try
			{
				WWErrors.ToConsole(Properties.CommonResource.logLoadCurrentData, this);
				if (!this.SetParamsForRead())
					throw new Exception();
				DateTime currTime = DateTime.MinValue;
				List<String> sqlCommands = new List<string>();
				byte[] recBuf = this.ReadData(0x10, new byte[] { 0x3f, 0xfd, 0, 0, 2, 4, 0 }, 2); //Мгновенные данные
				if (recBuf != null)
				{
					if (recBuf.Length == 1)
						throw new Exception(Properties.CommonResource.logNoData);
					recBuf = this.ReadData(3, new byte[] { 0x3f, 0xfe, 0, 0 }, 2); //Установка читаемого параметра
					currTime = DateTime.Now;
					int ind = 3;
					for (int i = 0; i < this.readParam.Length; i++)
					{
						double val = this.GetVal(recBuf, ind, this.paramLen[i], this.decLen[i]);
						// Each value is followed by 2 bytes that are skipped: the first 2-byte
						// value sits at offset 3 and the next at 7.
						ind += this.paramLen[i] + 2;
						int idPr = this.GetParamInDB(i, 1);
						if (idPr >= 0 && !Double.IsNaN(val))
							sqlCommands.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" + currTime.ToString(MainVar.cDTime) + "'," + idPr + "," + val));
					}
				}
				else
					throw new Exception();
				if (!this.SetParamsForRead())
					throw new Exception();

				recBuf = this.ReadData(0x10, new byte[] { 0x3f, 0xfd, 0, 0, 2, 5, 0 }, 2); //Максимальные за месяц данные
				if (recBuf != null)
				{
					if (recBuf.Length == 1)
						throw new Exception(Properties.CommonResource.logNoData);
					recBuf = this.ReadData(3, new byte[] { 0x3f, 0xfe, 0, 0 }, 2); //Установка читаемого параметра
					int ind = 3;
					for (int i = 0; i < this.readParam.Length; i++)
					{
						double val = this.GetVal(recBuf, ind, this.paramLen[i], this.decLen[i]);
						ind += this.paramLen[i] + 2;
						int idPr = this.GetParamInDB(i, 3);
						if (idPr >= 0 && !Double.IsNaN(val))
							sqlCommands.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" + currTime.ToString(MainVar.cDTime) + "'," + idPr + "," + val));
					}
					if (sqlCommands.Count > 0)
					{
						this.queryResult = sqlCommands.ToArray();
						this.ExecSqls();
						this.ReadCurOK = true;
					}
				}
				else
					throw new Exception();
			}
			catch (Exception ex)
			{
				throw WWErrors.CatchException(ex, true, true, this.Capt + " : " + Properties.CommonResource.logReadDataError);
			}
		}

		public override void LoadProfileData()
		{
			try
			{
				WWErrors.ToConsole(Properties.CommonResource.logReadHourGr, this);
				if (!this.SetParamsForRead())
					throw new Exception();
				// Resumes from the last stored time, moving one hour past it when that time is
				// after startDate.
				DateTime currTime = MeterDevice.GetLastDataQualityParam(this.IdDevice, this.PortID, 4);
				if (currTime > this.startDate)
					currTime = currTime.AddHours(1);
				WWErrors.ToConsole(Properties.CommonResource.logLastDateofData.TrimEnd() + " " + currTime.ToString(MainVar.cDTime), this);
				byte[] recBuf = this.ReadData(0x10, new byte[] { 0x3f, 0xFD, 0, 0, 2, 0, 0 }, 2); //Макимальные количественные данные за календарный промежуток
				if (recBuf != null)
				{
					if (recBuf.Length == 1)
						throw new Exception(Properties.CommonResource.logNoData);
					List<String> sqlCommands = new List<string>();
					bool writeLine = true;
					// Requests one hour at a time up to now, sending day, month, year minus 2000
					// and hour. Error code 3 on that request ends the loop and keeps what was
					// already read; any other error aborts.
					while (currTime < DateTime.Now)
					{
						if (writeLine || currTime.Hour == 0)
						{
							WWErrors.ToConsole(Properties.CommonResource.logGerHourGrFor.TrimEnd() + " " + (writeLine ? currTime.ToString(MainVar.cDTime) : currTime.ToString(MainVar.cDT)), this);
							writeLine = false;
						}
						DateTime ct = currTime;
						recBuf = this.ReadData(0x10, new byte[] { 0x3f, 0xfb, 0, 0, 4, (byte)ct.Day, (byte)ct.Month, (byte)(ct.Year - 2000), (byte)ct.Hour }, 2);
						if (recBuf == null || recBuf.Length == 1)
						{
							if (recBuf[0] == 3)
								break;
							else
								throw new Exception("Set data error " + recBuf[0]);
						}
						recBuf = this.ReadData(3, new byte[] { 0x3f, 0xfe, 0, 0 }, 2); //Установка читаемого параметра
						if (recBuf == null || recBuf.Length == 1)
							throw new Exception("Data read error " + recBuf[0]); 
						int ind = 3;
						for (int i = 0; i < this.readParam.Length; i++)
						{
							double val = this.GetVal(recBuf, ind, this.paramLen[i], this.decLen[i]);
							ind += this.paramLen[i] + 2;
							int idPr = this.GetParamInDB(i, 2);
							if (idPr >= 0 && !Double.IsNaN(val))
								sqlCommands.Add(MainVar.MakeExecSQL("AddToQuality", this.idFider + ",'" + ct.ToString(MainVar.cDTime) + "'," + idPr + "," + val));
						}
						currTime = currTime.AddHours(1);
						// Flushing at each midnight means a later exception loses only the rows of
						// the current day.
						if (sqlCommands.Count > 0 && currTime.Hour == 0)
						{
							this.queryResult = sqlCommands.ToArray();
							this.ExecSqls();
							sqlCommands.Clear();
						}
					}
					if (sqlCommands.Count > 0)
					{
						this.queryResult = sqlCommands.ToArray();
						this.ExecSqls();
						sqlCommands.Clear();
					}
				}
				else
					throw new Exception();
			}
			catch (Exception ex)
			{
				throw WWErrors.CatchException(ex, true, true, this.Capt + " : " + Properties.CommonResource.logReadDataError);
			}
		}

		/// <summary>
		/// Archive, energy and event loads do nothing for this device, and SetTime only logs that
		/// it is not supported.
		/// </summary>
		public override void LoadArchiveData()
		{
		}

		public override void LoadEnergyParam()
		{ 
		}

		public override void LoadLogEventData()
		{
		}
	}
}
