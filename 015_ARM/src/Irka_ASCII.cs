using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO.Ports;
using System.Text;

namespace ARM
{
	/// <summary>
	/// Driver for a meter using a serial text protocol. Only current values are read, and the clock
	/// is taken from the local machine.
	/// </summary>
	public class Irka_ASCII : MeterDevice
	{
		private readonly byte slaveId;

		private readonly int Dr = 1;

		public Irka_ASCII(IDataReader myRead, Connect con)
			: base(myRead, con)
		{
			if (MainVar.UseNewChannels)
			{
				Dr = 2501;
			}
			// A CallNum that is not a number from 0 to 255 falls back to address 1.
			if (!byte.TryParse(myRead["CallNum"].ToString(), out slaveId))
			{
				WWErrors.ToConsole("Не вірно вказано логічний номер (" + myRead["CallNum"].ToString() + ")!!! Буде використано номер за замовчуванням (1).", this);
				slaveId = 1;
			}
			useTimeRequest = false;
		}

		private static string SqlNumber(string value)
		{
			return Convert.ToDecimal(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
		}

		private static byte getCrc(byte[] buf, int len)
		{
			int num = 0;
			for (int i = 0; i < len; i++)
			{
				num += buf[i];
			}
			// The checksum is the byte sum modulo 255, so it ranges from 0 to 254. Bytes summing
			// to 300 give 45.
			return (byte)(num % 255);
		}

		private string SendCommand(char command)
		{
			byte[] array = new byte[4];
			array[0] = 42;
			array[1] = slaveId;
			array[2] = (byte)command;
			array[3] = getCrc(array, 3);
			comPort.Write(array, 0, array.Length);
			int num = 0;
			try
			{
				array = new byte[100];
				byte[] array2 = new byte[1];
				comPort.Read(ReadTimeout, array2, 1, false);
				array[0] = array2[0];
				num = 1;
				// A first reply byte of 63 is returned as an empty answer with no further checks.
				if (array2[0] == 63)
				{
					return string.Empty;
				}
				// Bytes are read until 36 arrives or the buffer is one short of full. A timeout
				// ends reading; a partial reply shorter than eight bytes is still validated below,
				// while a longer one passes the error on.
				while (num < array.Length - 1 && array2[0] != 36)
				{
					comPort.Read(ReadTimeout / 2u, array2, 1, false);
					array[num] = array2[0];
					num++;
				}
			}
			catch
			{
				if (num >= 8)
				{
					throw;
				}
			}
			if (useDump)
			{
				WWErrors.ToConsole("R<- " + BitConverter.ToString(array, 0, num));
			}
			if (num == 0)
			{
				throw new Exception("Нема відповіді від лічильника!");
			}
			if (array[0] != 33)
			{
				throw new Exception("Команда не розпізнана!");
			}
			if (array[1] != slaveId)
			{
				throw new Exception("Відповідь іншого лічильника!");
			}
			if (array[2] != (byte)command)
			{
				throw new Exception("Відповідь на іншу команду!");
			}
			if (num < 8)
			{
				throw new Exception("Помилкова довжина відповіді!");
			}
			// The payload starts after the three header bytes and leaves out the last four. The
			// length check above guarantees at least one payload byte.
			return Encoding.ASCII.GetString(array, 3, num - 7).Trim();
		}

		public override void HandShake(int repeat)
		{
			handshake = false;
			ClearInputData();
			// Up to three attempts are made. The first valid reply to command B ends the loop.
			for (int i = 0; i < 3; i++)
			{
				try
				{
					SendCommand('B');
					handshake = true;
				}
				catch (Exception ex)
				{
					WWErrors.ToConsole(ex.Message, this);
					continue;
				}
				break;
			}
		}

		public override void LoadCurrent()
		{
			bool flag = false;
			try
			{
				WWErrors.ToConsole(Properties.CommonResource.logLoadCurrent);
				string text = SqlNumber(SendCommand('C'));
				string text2 = SqlNumber(SendCommand('D'));
				string text3 = SqlNumber(SendCommand('A'));
				List<string> list = new List<string>();
				DateTime now = DateTime.Now;
				list.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,{3},8,0,255,100,0", idFider, now.ToString(MainVar.cDTime), text, Dr)));
				DateTime dateTime = now.RoundToNearest(new TimeSpan(0, meterInterval, 0));
				int num = (dateTime.Hour * 60 + dateTime.Minute) / meterInterval + 1;
				// An interval record is written only when the rounded time is within 5 minutes of
				// now. With interval 30 and a rounded time of 10:00, the index is 600 / 30 + 1 =
				// 21. Index 1 (midnight) also gets a daily record.
				if (Math.Abs((dateTime - now).TotalMinutes) < 5.0)
				{
					list.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2:F5},1,1,{3},30,0,255,100,{4}", idFider, dateTime.ToString(MainVar.cDTime), text, Dr, num)));
					flag = true;
					if (num == 1)
					{
						list.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2:F5},1,1,{3},8,0,255,100,0", idFider, dateTime.ToString(MainVar.cDTime), text, Dr)));
					}
				}
				list.Add(MainVar.MakeExecSQL("AddToQuality", string.Format("{0},'{1}',2035,{2}", idFider, now.ToString(MainVar.cDTime), text)));
				list.Add(MainVar.MakeExecSQL("AddToQuality", string.Format("{0},'{1}',2005,{2}", idFider, now.ToString(MainVar.cDTime), text2)));
				list.Add(MainVar.MakeExecSQL("AddToQuality", string.Format("{0},'{1}',2001,{2:F5}", idFider, now.ToString(MainVar.cDTime), text3)));
				queryResult = list.ToArray();
				ExecSqls();
				GetAuOK = true;
				GetGrPOK = flag;
				OnlyCurrent = flag;
			}
			catch (Exception ex)
			{
				throw WWErrors.CatchException(ex, true, true, Capt + Properties.CommonResource.cLoadCurrentError);
			}
		}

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
