/*
 * Talks to a serial meter using a short byte-framed command protocol whose reply payload is ASCII
 * text. SendCommand writes a four-byte request, reads the framed reply and returns its text part.
 * HandShake and LoadCurrent are both built on it. LoadCurrent reads three values, commands 'C',
 * 'D' and 'A', and stores them as data and quality records stamped with the local clock. The other
 * loaders do nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO.Ports;
using System.Text;

namespace ARM
{
	public class Irka_ASCII : MeterDevice
	{
		private readonly byte slaveId;

		/// <summary>
		/// Data code used in every AddToData record; it becomes 2501 when MainVar.UseNewChannels is
		/// set.
		/// </summary>
		private readonly int Dr = 1;

		public Irka_ASCII(IDataReader myRead, Connect con)
			: base(myRead, con)
		{
			if (MainVar.UseNewChannels)
			{
				Dr = 2501;
			}
			// The call number must fit in a byte (0–255); otherwise a warning is logged and 1 is
			// used.
			if (!byte.TryParse(myRead["CallNum"].ToString(), out slaveId))
			{
				WWErrors.ToConsole("Не вірно вказано логічний номер (" + myRead["CallNum"].ToString() + ")!!! Буде використано номер за замовчуванням (1).", this);
				slaveId = 1;
			}
			useTimeRequest = false;
		}

		/// <summary>
		/// Converts the meter's reply text to invariant decimal form; an empty reply throws a
		/// FormatException.
		/// </summary>
		private static string SqlNumber(string value)
		{
			return Convert.ToDecimal(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Sums the first len bytes and takes the sum modulo 255, so the result is never 255. For
		/// example, 42+1+67 for command 'C' to slave 1 gives 110.
		/// </summary>
		private static byte getCrc(byte[] buf, int len)
		{
			int sum = 0;
			for (int i = 0; i < len; i++)
			{
				sum += buf[i];
			}
			return (byte)(sum % 255);
		}

		/// <summary>
		/// Requests are four bytes: 42, the slave id, the command character and the checksum of
		/// those three.
		/// </summary>
		private string SendCommand(char command)
		{
			byte[] buf = new byte[4];
			buf[0] = 42;
			buf[1] = slaveId;
			buf[2] = (byte)command;
			buf[3] = getCrc(buf, 3);
			comPort.Write(buf, 0, buf.Length);
			int count = 0;
			try
			{
				buf = new byte[100];
				byte[] oneByte = new byte[1];
				comPort.Read(ReadTimeout, oneByte, 1, false);
				buf[0] = oneByte[0];
				count = 1;
				// A first byte of 63 is taken as a valid empty answer and returned before any
				// frame checks.
				if (oneByte[0] == 63)
				{
					return string.Empty;
				}
				// Bytes are read until 36 arrives or the buffer is one short of full. A timeout
				// ends reading; a partial reply shorter than eight bytes is still validated below,
				// while a longer one passes the error on.
				while (count < buf.Length - 1 && oneByte[0] != 36)
				{
					// Bytes after the first wait only half the timeout each.
					comPort.Read(ReadTimeout / 2u, oneByte, 1, false);
					buf[count] = oneByte[0];
					count++;
				}
			}
			catch
			{
				if (count >= 8)
				{
					throw;
				}
			}
			if (useDump)
			{
				WWErrors.ToConsole("R<- " + BitConverter.ToString(buf, 0, count));
			}
			if (count == 0)
			{
				throw new Exception("Нема відповіді від лічильника!");
			}
			// The checks run in order: any reply at all, a first byte of 33, the same slave id,
			// the same command echoed, then a length of at least eight.
			if (buf[0] != 33)
			{
				throw new Exception("Команда не розпізнана!");
			}
			if (buf[1] != slaveId)
			{
				throw new Exception("Відповідь іншого лічильника!");
			}
			if (buf[2] != (byte)command)
			{
				throw new Exception("Відповідь на іншу команду!");
			}
			if (count < 8)
			{
				throw new Exception("Помилкова довжина відповіді!");
			}
			// The text starts after the three header bytes and leaves off the last four; for
			// example, a 12-byte reply gives the five bytes at positions 3 to 7, trimmed.
			return Encoding.ASCII.GetString(buf, 3, count - 7).Trim();
		}

		public override void HandShake(int repeat)
		{
			handshake = false;
			// Stale input is dropped first so an old reply cannot be taken as the answer to 'B'.
			ClearInputData();
			for (int i = 0; i < 3; i++)
			{
				try
				{
					// Any reply that passes SendCommand's checks counts as success; up to three
					// tries are made.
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
			bool intervalWritten = false;
			try
			{
				WWErrors.ToConsole(Properties.CommonResource.logLoadCurrent);
				string text = SqlNumber(SendCommand('C'));
				string text2 = SqlNumber(SendCommand('D'));
				string text3 = SqlNumber(SendCommand('A'));
				List<string> list = new List<string>();
				DateTime now = DateTime.Now;
				list.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,{3},8,0,255,100,0", idFider, now.ToString(MainVar.cDTime), text, Dr)));
				// For example, with a 30-minute interval, 10:03 rounds to 10:00 and gives interval
				// 600/30+1 = 21.
				DateTime dateTime = now.RoundToNearest(new TimeSpan(0, meterInterval, 0));
				int interval = (dateTime.Hour * 60 + dateTime.Minute) / meterInterval + 1;
				// The interval record is written only when the reading is within five minutes of a
				// boundary.
				if (Math.Abs((dateTime - now).TotalMinutes) < 5.0)
				{
					list.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2:F5},1,1,{3},30,0,255,100,{4}", idFider, dateTime.ToString(MainVar.cDTime), text, Dr, interval)));
					intervalWritten = true;
					// Interval 1 is midnight, so the same value is also stored as the day record.
					if (interval == 1)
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
				// GetGrPOK and OnlyCurrent depend on whether an interval record was written on
				// this poll.
				GetGrPOK = intervalWritten;
				OnlyCurrent = intervalWritten;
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
