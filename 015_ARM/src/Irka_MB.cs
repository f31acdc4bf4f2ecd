/*
 * Reads the same kind of meter over Modbus through the modbus helper, either serial or TCP
 * framing. HandShake asks for a block holding a description and a serial number. LoadCurrent reads
 * four values from one reply and stores them as data and quality records stamped with the local
 * clock. The other loaders do nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace ARM
{
	public class Irka_MB : MeterDevice
	{
		/// <summary>
		/// Created in the constructor with this device and the slave id; all requests and value
		/// decoding go through it.
		/// </summary>
		private readonly modbus mb;

		private readonly byte slaveId;

		private readonly int Dr = 1;

		public Irka_MB(IDataReader myRead, Connect con)
			: base(myRead, con)
		{
			if (MainVar.UseNewChannels)
			{
				Dr = 2501;
			}
			if (!byte.TryParse(myRead["CallNum"].ToString(), out slaveId))
			{
				WWErrors.ToConsole("Не вірно вказано логічний номер (" + myRead["CallNum"].ToString() + ")!!! Буде використано номер за замовчуванням (1).", this);
				slaveId = 1;
			}
			mb = new modbus(this);
			mb.Slave = slaveId;
			byte result;
			// A MODBUS_MODE of 0 selects TCP framing and any other number selects serial framing;
			// without a parsable value the helper keeps its own setting.
			if (MeterParam.ContainsKey("MODBUS_MODE") && byte.TryParse(MeterParam["MODBUS_MODE"].ToString(), out result))
			{
				mb.useModbusTCP = (result == 0);
			}
			useTimeRequest = false;
		}

		public override void HandShake(int repeat)
		{
			handshake = false;
			ClearInputData();
			for (int i = 0; i < 3; i++)
			{
				// A null answer counts as a failed try, and up to three tries are made.
				byte[] answer = mb.sendRequest(slaveId, 1000, 10, 4);
				if (answer != null)
				{
					// The first 16 data bytes hold the description text, with NUL padding removed.
					string text = Encoding.UTF8.GetString(answer, mb.DataOffset, 16).Replace("\0", "").Trim('\0');
					// The 32-bit serial number follows right after the 16 description bytes.
					MeterSerial = modbus.GetValueUInt32(answer, mb.DataOffset + 16);
					if (!string.IsNullOrWhiteSpace(text))
					{
						WWErrors.ToConsole($"Опис лічильника - {text}, серійний номер={MeterSerial}");
					}
					handshake = true;
					break;
				}
			}
		}

		public override void LoadCurrent()
		{
			bool intervalWritten = false;
			try
			{
				WWErrors.ToConsole(Properties.CommonResource.logLoadCurrent);
				byte[] answer = mb.sendRequest(slaveId, 1010, 7, 4);
				// When the answer is null, nothing is written and no flag is changed, so the poll
				// ends quietly.
				if (answer != null)
				{
					// The reply holds two 32-bit integers, then a float, then a 16-bit value, at
					// data offsets 0, 4, 8 and 12.
					uint valueUInt = modbus.GetValueUInt32(answer, mb.DataOffset);
					uint valueUInt2 = modbus.GetValueUInt32(answer, mb.DataOffset + 4);
					float valueFloat = modbus.GetValueFloat32(answer, mb.DataOffset + 8);
					ushort valueUInt3 = modbus.GetValueUInt16(answer, mb.DataOffset + 12);
					List<string> list = new List<string>();
					DateTime now = DateTime.Now;
					list.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,{3},8,0,255,100,0", idFider, now.ToString(MainVar.cDTime), valueUInt, Dr)));
					// The rounding and five-minute window work the same way as in Irka_ASCII; for
					// example, at 00:02 with 30 minutes the interval is 1, and a day record is
					// also written.
					DateTime dateTime = now.RoundToNearest(new TimeSpan(0, meterInterval, 0));
					int interval = (dateTime.Hour * 60 + dateTime.Minute) / meterInterval + 1;
					if (Math.Abs((dateTime - now).TotalMinutes) < 5.0)
					{
						list.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2:F5},1,1,{3},30,0,255,100,{4}", idFider, dateTime.ToString(MainVar.cDTime), valueUInt, Dr, interval)));
						intervalWritten = true;
						if (interval == 1)
						{
							list.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2:F5},1,1,{3},8,0,255,100,0", idFider, dateTime.ToString(MainVar.cDTime), valueUInt, Dr)));
						}
					}
					list.Add(MainVar.MakeExecSQL("AddToQuality", string.Format("{0},'{1}',2035,{2}", idFider, now.ToString(MainVar.cDTime), valueUInt)));
					list.Add(MainVar.MakeExecSQL("AddToQuality", string.Format("{0},'{1}',2005,{2}", idFider, now.ToString(MainVar.cDTime), valueUInt2)));
					list.Add(MainVar.MakeExecSQL("AddToQuality", string.Format("{0},'{1}',2001,{2:F5}", idFider, now.ToString(MainVar.cDTime), valueFloat)));
					list.Add(MainVar.MakeExecSQL("AddToQuality", string.Format("{0},'{1}',2004,{2}", idFider, now.ToString(MainVar.cDTime), valueUInt3)));
					queryResult = list.ToArray();
					ExecSqls();
					GetAuOK = true;
					GetGrPOK = intervalWritten;
					OnlyCurrent = intervalWritten;
				}
			}
			catch (Exception ex)
			{
				throw WWErrors.CatchException(ex, true, true, Capt + Properties.CommonResource.cLoadCurrentError);
			}
		}

		/// <summary>
		/// The meter's clock is never read; the local machine time is returned.
		/// </summary>
		public override DateTime GetTime()
		{
			return DateTime.Now;
		}

		public override void SetTime(DateTime newTime)
		{
		}

		public override void LoadArchiveData()
		{
		}

		public override void LoadEnergyParam()
		{
		}

		public override void LoadLogEventData()
		{
		}

		public override void LoadProfileData()
		{
		}
	}
}
