/*
 * Polls a meter over a text protocol: each request is the ASCII text "/#" plus a one-letter
 * command, and each reply row is a CR-terminated line of whitespace-separated fields. HandShake
 * sends 'D' and caches the reply in MeterData, from which GetTime, the serial number and the versD
 * column switch are taken. LoadCurrent ('B'), LoadProfileData ('7'), LoadMonthly ('8') and
 * LoadArchiveData ('6') parse rows with GetDate and GetFloat and turn them into SQL calls built by
 * MainVar.MakeExecSQL. Those calls are stored in queryResult and run by ExecSqls. LoadArchiveData
 * calls LoadCurrent first and then LoadMonthly. A static table read through GetPo supplies the
 * divisors for the derived Q5 and Q6 values.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using System.Data;

namespace ARM
{
    /// <summary>
    /// Счетчик Landis and Gyr multical 66
    /// </summary>
    public class Multical_66 : MeterDevice
    {
        /// <summary>
        /// Raw reply to the 'D' command, set by HandShake or lazily by GetTime; GetTime reuses it
        /// while it is non-empty instead of asking the meter again.
        /// </summary>
        private string MeterData;
        /// <summary>
        /// Set in HandShake when the third token of the 'D' reply starts with "80"; it makes the
        /// profile and archive parsers read column 9 instead of column 10 for the volume value.
        /// </summary>
        private bool versD = false;
        /// <summary>
        /// Lookup table shared by all instances and filled once by GeneratePo; keys are whole
        /// numbers, values are boxed doubles.
        /// </summary>
        private static Hashtable htPo;
        /// <summary>
        /// Set only after LoadCurrent has stored its rows, so later calls on the same instance skip
        /// the 'B' request; a failed read leaves it false and allows a retry.
        /// </summary>
        private bool _currentReaded;

        /// <summary>
        /// The base constructor sets up comPort; for a NetworkPort the reopen count is set to zero
        /// before any command is sent.
        /// </summary>
        public Multical_66(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            if (comPort is NetworkPort)
            {
                (comPort as NetworkPort).SetReopenCount(0);
            }
        }

        /// <summary>
        /// Fills htPo on the first call only; any later call sees a non-null table and returns at
        /// once, so the keys are never added twice.
        /// </summary>
        private static void GeneratePo()
        {
            if (htPo == null)
            {
                htPo = new Hashtable();
            }
            else
                return;
            // Keys 0–10 and 30–99 each have their own entry, but 20 is the only key between 11 and
            // 29; GetPo maps the temperatures in that range onto 10, 20 or 30 so that they hit an
            // existing key.
            htPo.Add(0, 0.99987);
            htPo.Add(1, 0.99987);
            htPo.Add(2, 1.0);
            htPo.Add(3, 1.0);
            htPo.Add(4, 1.0);
            htPo.Add(5, 1.0);
            htPo.Add(6, 1.0);
            htPo.Add(7, 0.99973);
            htPo.Add(8, 0.99973);
            htPo.Add(9, 0.99973);
            htPo.Add(10, 0.99973);
            htPo.Add(20, 0.99823);
            htPo.Add(30, 0.99568);
            htPo.Add(31, 0.9954);
            htPo.Add(32, 0.99509);
            htPo.Add(33, 0.99476);
            htPo.Add(34, 0.99443);
            htPo.Add(35, 0.99412);
            htPo.Add(36, 0.99375);
            htPo.Add(37, 0.99339);
            htPo.Add(38, 0.99303);
            htPo.Add(39, 0.99266);
            htPo.Add(40, 0.99224);
            htPo.Add(41, 0.99186);
            htPo.Add(42, 0.99147);
            htPo.Add(43, 0.99107);
            htPo.Add(44, 0.99066);
            htPo.Add(45, 0.99025);
            htPo.Add(46, 0.98982);
            htPo.Add(47, 0.98940);
            htPo.Add(48, 0.98896);
            htPo.Add(49, 0.98852);
            htPo.Add(50, 0.98807);
            htPo.Add(51, 0.98762);
            htPo.Add(52, 0.98715);
            htPo.Add(53, 0.98669);
            htPo.Add(54, 0.98621);
            htPo.Add(55, 0.98573);
            htPo.Add(56, 0.98525);
            htPo.Add(57, 0.98475);
            htPo.Add(58, 0.98425);
            htPo.Add(59, 0.98375);
            htPo.Add(60, 0.98324);
            htPo.Add(61, 0.98272);
            htPo.Add(62, 0.98220);
            htPo.Add(63, 0.98167);
            htPo.Add(64, 0.98113);
            htPo.Add(65, 0.98059);
            htPo.Add(66, 0.98005);
            htPo.Add(67, 0.97950);
            htPo.Add(68, 0.97894);
            htPo.Add(69, 0.97838);
            htPo.Add(70, 0.97781);
            htPo.Add(71, 0.97723);
            htPo.Add(72, 0.97666);
            htPo.Add(73, 0.97607);
            htPo.Add(74, 0.97548);
            htPo.Add(75, 0.97489);
            htPo.Add(76, 0.97429);
            htPo.Add(77, 0.97368);
            htPo.Add(78, 0.97307);
            htPo.Add(79, 0.97245);
            htPo.Add(80, 0.97183);
            htPo.Add(81, 0.97123);
            htPo.Add(82, 0.97057);
            htPo.Add(83, 0.96994);
            htPo.Add(84, 0.96930);
            htPo.Add(85, 0.96865);
            htPo.Add(86, 0.96800);
            htPo.Add(87, 0.96724);
            htPo.Add(88, 0.96668);
            htPo.Add(89, 0.96601);
            htPo.Add(90, 0.96534);
            htPo.Add(91, 0.96467);
            htPo.Add(92, 0.96399);
            htPo.Add(93, 0.96330);
            htPo.Add(94, 0.96261);
            htPo.Add(95, 0.96192);
            htPo.Add(96, 0.96122);
            htPo.Add(97, 0.96051);
            htPo.Add(98, 0.95981);
            htPo.Add(99, 0.95909);
        }

        /// <summary>
        /// Returns the coefficient for a temperature rounded to a whole number, or 1.0 when the
        /// table has no matching key.
        /// </summary>
        public static float GetPo(Single temperature)
        {
            GeneratePo();
            // Math.Round with zero digits rounds a midpoint to the even neighbour, so 12.5 gives
            // 12 and 13.5 gives 14.
            int k = (int)(Math.Round(temperature, 0));
            // Buckets for 10–29: 10–14 → 10, 15–24 → 20, 25–29 → 30. Example: 17.6 rounds to 18,
            // which maps to 20, so the result is 0.99823.
            if (k >= 10 && k < 15)
            {
                k = 10;
            }
            else
            if (k >= 15 && k < 20)
            {
                k = 20;
            }
            else
            if (k >= 20 && k < 25)
            {
                k = 20;
            }
            else
            if (k >= 25 && k < 30)
            {
                k = 30;
            }
            try
            {
                // A key outside the table (negative, 11–19 never reaches here, 100 and above)
                // returns null from the Hashtable; the ToString call then throws, and the catch
                // returns 1.0f. The double is turned into text and parsed back as a float.
                return Single.Parse(htPo[k].ToString());
            }
            catch
            {
                return 1.0f;
            }
        }

		/// <summary>
		/// Sends one command and returns the reply line, or "" if no CR-terminated line arrived;
		/// any failure is rethrown with the common error prefix.
		/// </summary>
		private string SendCommand(char command)
		{
			// Отправка пакета и чтение ответа
			try
			{
				DateTime t = DateTime.Now;
				// On a live port, bytes left over from earlier traffic are drained first, so that
				// the reply read below belongs to this command; a FilePort skips this step because
				// ReadData already drops its "Garbage " chunks.
				if (!(comPort is FilePort))
					if (ReadData(ReadTimeout / 2, true) != "")
					{
						// Draining goes on while each half-timeout read still ends in CR; after
						// five minutes of non-stop input it gives up with "Garbage", which the
						// catch turns into the wrapped error.
						while (ReadData(ReadTimeout / 2, true) != "")
						{
							if ((DateTime.Now - t).TotalMinutes > 5)
								throw new Exception("Garbage");
						}
					}
				// The request is the two characters "/#" followed by the command letter, with no
				// terminator.
				byte[] buf = Encoding.ASCII.GetBytes("/#" + command);
				comPort.Write(buf, 0, buf.Length);
				return ReadData(ReadTimeout, false);
			}
			catch (Exception e)
			{
				throw new Exception(ARM.Properties.CommonResource.cError + " " + e.Message);
			}
		}

		/// <summary>
		/// Collects one reply. The text is returned only when the end of a message was detected;
		/// otherwise the result is "", which callers treat as a read failure.
		/// </summary>
		private string ReadData(uint readTimeout, bool readGarbage)
		{
			List<Byte> buffer = new List<Byte>();
			bool endOfMessage = false;
			string sDat = string.Empty;
			try
			{
				// With a FilePort, whole chunks are read and any chunk beginning with "Garbage "
				// is skipped; the first other chunk, even an empty one, is the message.
				if (comPort is FilePort)
				{
					sDat = "-";
					while (sDat != "")
					{
						byte[] temp = ((FilePort)comPort).Read(readTimeout, false);
						sDat = Encoding.ASCII.GetString(temp);
						if (!sDat.StartsWith("Garbage "))
						{
							buffer.AddRange(temp);
							endOfMessage = true;
							break;
						}
					}
					
				}
				else
				{
					// On a serial or network port the reply is read one byte at a time until CR
					// (0x0D) or until readTimeout milliseconds have passed since the read began.
					byte[] rarray = new byte[1];
					DateTime sTime = DateTime.Now;
					do
					{
						comPort.Read(readTimeout, rarray, 1, false);
						// The CR ends the message and is not stored, so returned lines carry no
						// terminator.
						if (rarray[0] == 0X0D)
						{
							endOfMessage = true;
							break;
						}
						buffer.Add(rarray[0]);
					}
					while (((DateTime.Now - sTime).TotalMilliseconds) < readTimeout);
				}
				
				
			}
			catch (Exception)
			{
			}
			finally
			{
				// A dump shows every normal read, even an empty one, but a garbage read appears
				// only if some bytes actually arrived.
				if (useDump)
				{
					if (!readGarbage)
						WWErrors.ToConsole("R<- " + Encoding.ASCII.GetString(buffer.ToArray()));
					else if (buffer.Count > 0)
						WWErrors.ToConsole("R<- Garbage " + Encoding.ASCII.GetString(buffer.ToArray()));
				}
			}
			// Exceptions from the port are swallowed above, so a timeout or a read error both end
			// up here with endOfMessage false and give "".
			if (endOfMessage)
				return Encoding.ASCII.GetString(buffer.ToArray());
			else
				return "";
		}

        /// <summary>
        /// Tries up to repeat times to get a non-empty 'D' reply. A repeat of zero or less skips
        /// the loop and throws at once.
        /// </summary>
        public override void HandShake(int repeat)
        {
            int currentRepeat = 0;
            while (currentRepeat < repeat)
            {
                try
                {
                    MeterData = SendCommand('D');
                    // An empty reply is turned into an exception so that it counts as a failed
                    // attempt in the catch below.
                    if (MeterData == "")
                        throw new Exception("");
                    // чтение серийника счетчика
                    if (MeterSerial == 0)
                    {
                        // вызов функции GetTime(), чтобы небыло ошибкы, когда кавычки разделяют слова в токенайзере
                        GetTime();
                        // The first whitespace token of the 'D' reply is the serial number; if it
                        // does not parse, MeterSerial stays 0 and the next handshake tries again.
                        if (ulong.TryParse(MeterData.Split()[0], out MeterSerial))
                        {
                            WWErrors.ToConsole(ARM.Properties.CommonResource.logMeterSerial.Trim() + " " + MeterSerial.ToString(), this);
                        }
                        // A reply with fewer than three tokens throws here; that counts as a
                        // failed attempt, just like a GetTime parse error above.
                        versD = MeterData.Split()[2].StartsWith("80");
                    }
                }
                catch
                {
                    currentRepeat++;
                    continue;
                }
                break;
            }

            // Reached with currentRepeat equal to repeat only when every attempt failed; handshake
            // is then left unset.
            if (currentRepeat >= repeat)
                throw new Exception(ARM.Properties.CommonResource.cHandshakeNoAnswer);

            handshake = true;
        }

        /// <summary>
        /// Builds the meter clock from tokens 3 and 4 of the 'D' reply. Any parse or range error is
        /// reported as cReadDateTimeError.
        /// </summary>
        public override DateTime GetTime()
        {
            // локальные даты
            try
            {
                // A cached reply from HandShake is used as is, so the time returned is the one
                // that reply carried, not a fresh reading.
                if (String.IsNullOrEmpty(MeterData))
                {
                    MeterData = SendCommand('D');
                }
                string[] readLine = MeterData.Split();
                // In each token the first character is skipped and characters 1–6 are read as
                // YYMMDD and hhmmss. Example: tokens "0240315" and "0134510" give 2024-03-15
                // 13:45:10.
                DateTime result = new DateTime(2000 + int.Parse(readLine[3].Substring(1, 2)), int.Parse(readLine[3].Substring(3, 2)), int.Parse(readLine[3].Substring(5, 2)), int.Parse(readLine[4].Substring(1, 2)), int.Parse(readLine[4].Substring(3, 2)), int.Parse(readLine[4].Substring(5, 2)));
                return result;
            }
            catch
            {
                throw new Exception(ARM.Properties.CommonResource.cReadDateTimeError);
            }
        }

        /// <summary>
        /// The meter clock is not written; this override returns without sending anything.
        /// </summary>
        public override void SetTime(DateTime newTime)
        { }

        /// <summary>
        /// Read date from csv row.
        /// </summary>
        /// <param name="line">csv row</param>
        /// <param name="ind">Hour.</param>
        /// <param name="addDay">If true then add day.</param>
        /// <returns></returns>
        private DateTime GetDate(string line, int ind, bool addDay = true)
        {
            DateTime result;
            try
            {
                // Characters 1–6 of the row are read as YYMMDD, then ind hours and, if asked, one
                // more day are added. Example: "0240315 …", ind 5, addDay true → 2024-03-16 05:00.
                // A bad row gives DateTime.MinValue, which fails the callers' "not older than
                // lastDate" checks and so ends their read loops.
                DateTime day = new DateTime(2000 + int.Parse(line.Substring(1, 2)), int.Parse(line.Substring(3, 2)), int.Parse(line.Substring(5, 2)));
                DateTime tt = day.AddHours(ind);
                if (addDay)
                {
                    tt = tt.AddDays(1);
                }
                result = tt;
            }
            catch
            {
                result = DateTime.MinValue;
            }

            return result;
        }

        /// <summary>
        /// Returns a whitespace token divided by divider, for example a token of 1234 with divider
        /// 100 gives 12.34. Split() keeps empty entries, so column numbers assume single
        /// separators; parsing uses the current culture.
        /// </summary>
        private float GetFloat(string line, int wordNum, int divider)
        {
            return float.Parse(line.Split()[wordNum]) / divider;
        }

        /// <summary>
        /// Получить/внести в базу вечерний профиль
        /// </summary>
        public override void LoadProfileData()
        {
            // OnlyCurrent disables all history reads, so nothing is requested.
            if (OnlyCurrent) return;
            try
            {
                WWErrors.ToConsole(ARM.Properties.CommonResource.cGraphicsRequest, this);
                // Point of the last stored profile; rows from its day onward are requested, and
                // finer filtering by hour happens below.
                DateTime lastDate = GetLastPointProfil(idDevice, PortID);
                string line = SendCommand('7');
                if (line == "")
                    throw new Exception("Read error");
                // While rows are being read, only their day matters (no hour, no shift), and the
                // first row older than lastDate's day ends the read without being kept.
                DateTime tt = GetDate(line, 0, false);
                List<string> csvRows = new List<string>();
                if (tt >= lastDate.Date)
                    csvRows.Add(line);
                // Each row is read with the full timeout; an empty read aborts the whole profile
                // load through the catch.
                while (tt >= lastDate.Date)
                {
                    line = ReadData(ReadTimeout, false);
                    if (line == "")
                        throw new Exception("Read error");
                    tt = GetDate(line, 0, false);
                    if (tt >= lastDate.Date)
                        csvRows.Add(line);
                }
                // Rows more than two days ahead of the local date are treated as out of range and
                // stop processing.
                DateTime tomorrow = DateTime.Today.Date.AddDays(2);
                List<String> prof = new List<string>();
                if (csvRows.Count > 0)
                {
                    // Counts how many leading rows share the first row's day; that count minus one
                    // is the hour given to the first row. Example: three rows for the newest day
                    // give hours 2, 1, 0.
                    int index = 0;
                    tt = GetDate(csvRows[index], 0, false);
                    while (GetDate(csvRows[index], 0, false) == tt)
                    {
                        index++;
                        if (index >= csvRows.Count)
                            break;
                    }
                    // The loop leaves index one past the last matching row, so it is moved back
                    // one step; a single matching row gives hour 0.
                    if (index > 0)
                        index--;
                    int hour = index;
                    for (int i = 0; i < csvRows.Count; i++)
                    {
                        line = csvRows[i];
                        // Hours are handed out in falling order, one per row, on the assumption
                        // that rows run from newest to oldest.
                        tt = GetDate(line, hour, false);
                        if (tt < lastDate)
                            continue;
                        if (tt > tomorrow)
                            break;
                        // Column 8 /100, column 9 or 10 /100 (depending on versD), columns 2 and 3
                        // /10 and column 1 /100 each become a quality record at time tt.
                        Single temp = GetFloat(line, 8, 100);
                        Single consMass = temp;
                        prof.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + tt.ToString(MainVar.cDTime) + "'," + (int)QualityItems.mass8 + "," + temp));
                        temp = GetFloat(line, versD ? 9 : 10, 100);
                        Single consVol = temp;
                        prof.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + tt.ToString(MainVar.cDTime) + "'," + (int)QualityItems.volumeflow4 + "," + temp));
                        temp = GetFloat(line, 2, 10);
                        Single tsupout = temp;
                        prof.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + tt.ToString(MainVar.cDTime) + "'," + (int)QualityItems.tsupout + "," + temp));
                        temp = GetFloat(line, 3, 10);
                        Single treturn = temp;
                        prof.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + tt.ToString(MainVar.cDTime) + "'," + (int)QualityItems.treturn + "," + temp));
                        temp = GetFloat(line, 1, 100);
                        prof.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + tt.ToString(MainVar.cDTime) + "'," + (int)QualityItems.nasosimeter1 + "," + temp));	// Время наработки за сутки
                        // q5 and q6 are columns 2 and 3 divided by the GetPo coefficients looked
                        // up with the column 8 and column 9/10 values; keys with no table entry
                        // divide by 1.
                        temp = tsupout / GetPo(consMass);
                        prof.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + tt.ToString(MainVar.cDTime) + "'," + (int)QualityItems.q5 + "," + temp));
                        temp = treturn / GetPo(consVol);
                        prof.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + tt.ToString(MainVar.cDTime) + "'," + (int)QualityItems.q6 + "," + temp));
                        temp = GetFloat(line, 1, 100);
                        // The data record is stamped one hour earlier, and k is that hour plus
                        // one. Example: tt 05:00 → dt 04:00, k 5; tt 00:00 → 23:00 of the day
                        // before, k 24.
                        DateTime dt = tt.AddMinutes(-60);
                        int k = ((dt.Hour * 60 + dt.Minute) / 60 + 1);
                        prof.Add(MainVar.MakeExecSQL("AddToData", idFider + ",'" + dt.ToString(MainVar.cDTime) + "'," + temp + ",1,1,1,29,0,255,100," + k));
                        // Once hour 0 has been used, the next (older) row wraps to hour 23.
                        hour--;
                        if (hour < 0)
                            hour = 23;
                    }
                }
                // GetGrOK is only ever raised here, never cleared, so one successful read keeps it
                // true.
                if (!GetGrOK)
                    GetGrOK = prof.Count > 0;
                if (prof.Count > 0)
                {
                    queryResult = prof.ToArray();
                    ExecSqls();
                }
            }
            catch (Exception ex)
            {
                string s = Capt + ARM.Properties.CommonResource.logReadProfileError;
                // Every failure, including a read error in the middle of a read, is logged under
                // the device caption and rethrown; statements already gathered are then not
                // executed.
                throw WWErrors.CatchException(ex, true, true, s);
            }
        }

        /// <summary>
        /// Чтение мгновенных значений
        /// </summary>
        public override void LoadCurrent()
        {
            // Current values are read at most once per instance.
            if (_currentReaded)
                return;
            WWErrors.ToConsole(ARM.Properties.CommonResource.logReadCurrentData, this);
            try
            {
                string line = SendCommand('B');
                // Fewer than 12 space-separated tokens, including an empty reply, is treated as a
                // bad answer.
                if (line.Split(' ').Length < 12)
                    throw new Exception("Incorrect data length");
                List<string> cur = new List<string>();
                // The meter sends no time with this reply, so all values are stamped with the
                // local time of reading.
                DateTime tt = DateTime.Now;
                // Token 0 /100 is stored both as a data value and as the reletest quality value;
                // tokens 2–5 /10 follow as the four temperature-style quality values.
                float temp = GetFloat(line, 0, 100);
                cur.Add(MainVar.MakeExecSQL("AddToData", idFider + ",'" + tt.ToString(MainVar.cDTime) + "'," + temp + ",1,1,1,8,0,255,1,0"));
                cur.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + tt.ToString(MainVar.cDTime) + "'," + (int)QualityItems.reletest + "," + temp));
                temp = GetFloat(line, 2, 10);
                cur.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + tt.ToString(MainVar.cDTime) + "'," + (int)QualityItems.tsupin1 + "," + temp));
                temp = GetFloat(line, 3, 10);
                cur.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + tt.ToString(MainVar.cDTime) + "'," + (int)QualityItems.treturn1 + "," + temp));
                temp = GetFloat(line, 4, 10);
                cur.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + tt.ToString(MainVar.cDTime) + "'," + (int)QualityItems.tk1 + "," + temp));
                temp = GetFloat(line, 5, 10);
                cur.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + tt.ToString(MainVar.cDTime) + "'," + (int)QualityItems.tx1 + "," + temp));
                queryResult = cur.ToArray();
                ExecSqls();

                _currentReaded = true;
            }
            catch (Exception ex)
            {
                string s = Capt + ARM.Properties.CommonResource.logErrorReadCurrData;
                throw WWErrors.CatchException(ex, true, true, s);
            }
        }

        /// <summary>
        /// Получить/внести в базу месячные значения
        /// </summary>
        /// <returns>Удачно?</returns>
        private bool LoadMonthly()
        {
            try
            {
                DateTime lastTime;
                bool b;
                // Last stored monthly value on the Q5 channel; b comes from GetLastDateExt and
                // changes which dates count as already up to date.
                DateTime lastDate = GetLastDateExt(26, idFider, idDevice, PortID, (int)Channels.Q5, out lastTime, out b);
                // When b is set, any value in the current month means this month is done, so the
                // method returns false without a request.
                if (b)
                {
                    if (DateTime.Today.Year == lastDate.Year)
                    {
                        if (DateTime.Today.Month == lastDate.Month)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    // Otherwise a value dated on the 1st of the current month does not count, and
                    // only a later day in the same month skips the read.
                    if (lastDate.Day > 1)
                    {
                        if (DateTime.Today.Year == lastDate.Year)
                        {
                            if (DateTime.Today.Month == lastDate.Month)
                            {
                                return false;
                            }
                        }
                    }
                }
                WWErrors.ToConsole(ARM.Properties.CommonResource.logReadnigMonth, this);
                string line = SendCommand('8');
                if (line == "")
                    throw new Exception("Read error");
                
                // The newest allowed row date is the 1st of the current month at midnight.
                DateTime nDay = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                // Monthly rows are shifted one day forward, so a row dated on the last day of a
                // month is stored on the 1st of the next month.
                DateTime tt = GetDate(line, 0, true);
                List<string> csvRows = new List<string>();
                if (tt >= lastDate.Date && tt <= nDay)
                    csvRows.Add(line);
                // Rows are read while they fall between lastDate's day and nDay; a row newer than
                // nDay is still stored when it passes the lower bound, then stops the loop below.
                while (tt >= lastDate.Date && tt <= nDay)
                {
                    line = ReadData(ReadTimeout, false);
                    if (line == "")
                        throw new Exception("Read error");
                    tt = GetDate(line, 0, true);
                    if (tt >= lastDate.Date)
                        csvRows.Add(line);
                }
                List<String> prof = new List<string>();
                if (csvRows.Count > 0)
                {
                    // Monthly rows carry no hour, so hour stays 0 and each row is stored at
                    // midnight of its shifted date.
                    int hour = 0;
                    for (int i = 0; i < csvRows.Count; i++)
                    {
                        line = csvRows[i];
                        tt = GetDate(line, hour, true);
                        if (tt < lastDate)
                            continue;
                        if (tt > nDay)
                            break;
                        // Column 1 /100 goes to the Time channel, column 2 /10 to Q5 and column 9
                        // /10 to Q6, all with the cDT format.
                        Single temp = GetFloat(line, 1, 100);
                        int chan = (int)Channels.Time;
                        prof.Add(MainVar.MakeExecSQL("AddToData", String.Format("{0},'{1}',{2},1,1,{3},8,0,255,100,0", idFider, tt.ToString(MainVar.cDT), temp, chan)));
                        temp = GetFloat(line, 2, 10);
                        chan = (int)Channels.Q5;
                        prof.Add(MainVar.MakeExecSQL("AddToData", String.Format("{0},'{1}',{2},1,1,{3},8,0,255,100,0", idFider, tt.ToString(MainVar.cDT), temp, chan)));
                        temp = GetFloat(line, 9, 10);
                        chan = (int)Channels.Q6;
                        prof.Add(MainVar.MakeExecSQL("AddToData", String.Format("{0},'{1}',{2},1,1,{3},8,0,255,100,0", idFider, tt.ToString(MainVar.cDT), temp, chan)));
                    }
                }
                if (!GetAuOK)
                    GetAuOK = prof.Count > 0;
                if (prof.Count > 0)
                {
                    queryResult = prof.ToArray();
                    ExecSqls();
                }
                // True only means the request ran; it is also returned when no row was new.
                return true;
            }
            catch
            {
                // Any error, a read failure included, is swallowed and reported only as false.
                return false;
            }
        }

        /// <summary>
        /// Чтение профиля
        /// </summary>
        public override void LoadArchiveData()
        {
            // Current values are read even when OnlyCurrent is set; only the history reads below
            // are then skipped.
            LoadCurrent();
            if (OnlyCurrent) return;
            // Monthly values are read before the daily archive; their result is ignored, and their
            // failures are already swallowed inside.
            LoadMonthly();
            try
            {
                DateTime tomorrow = DateTime.Today.Date.AddDays(2);
                // Date of the last stored daily archive value; if it is dated today or later the
                // archive is up to date and nothing is sent.
                DateTime lastDate = GetLastDataQualityParam(IdDevice, PortID, 5);
                if (lastDate.Date >= DateTime.Today)
                    return;
                WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadArchiveData, this);
                string line = SendCommand('6');
                if (line == "")
                    throw new Exception("Read error");
                // Daily rows are shifted one day forward like monthly rows, so a row for a day is
                // stored at midnight of the next day.
                DateTime tt = GetDate(line, 0, true);
                List<string> csvRows = new List<string>();
                if (tt >= lastDate.Date)
                    csvRows.Add(line);
                // The loop needs a date strictly newer than lastDate's day, so it stops right
                // after the row for that day, which is still kept.
                while (tt > lastDate.Date)
                {
                    line = ReadData(ReadTimeout, false);
                    if (line == "")
                        throw new Exception("Read error");
                    tt = GetDate(line, 0, true);
                    if (tt >= lastDate.Date)
                        csvRows.Add(line);
                }
                List<String> prof = new List<string>();
                if (csvRows.Count > 0)
                {
                    int hour = 0;
                    for (int i = 0; i < csvRows.Count; i++)
                    {
                        line = csvRows[i];
                        tt = GetDate(line, hour, true);
                        if (tt < lastDate)
                            continue;
                        if (tt > tomorrow)
                            break;
                        // A row with fewer than 10 space-separated tokens holds no values and is
                        // skipped, after its date has already been checked.
                        if (line.Split(' ').Length < 10) 
                            continue; // пустая строка
                        Single temp = GetFloat(line, 8, 100);
                        Single consMass = temp;
                        prof.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + tt.ToString(MainVar.cDTime) + "'," + (int)QualityItems.massOneDay + "," + temp));
                        // When readGr is false and MainVar.UseNewChannels is set, each quality
                        // value is also written as a data value on the matching channel.
                        if (!readGr && MainVar.UseNewChannels) {
                            prof.Add(MainVar.MakeExecSQL("AddToData", String.Format("{0},'{1}',{2},1,1,{3},29,0,255,100,1",
                                idFider, tt.ToString(MainVar.cDT), temp, (int)Channels.QsInOneDay)));
                        }
                        temp = GetFloat(line, versD ? 9 : 10, 100);
                        Single consVol = temp;
                        prof.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + tt.ToString(MainVar.cDTime) + "'," + (int)QualityItems.volFlowMaxOneDay + "," + temp));
                        if (!readGr && MainVar.UseNewChannels) {
                            prof.Add(MainVar.MakeExecSQL("AddToData", String.Format("{0},'{1}',{2},1,1,{3},29,0,255,100,1",
                                idFider, tt.ToString(MainVar.cDT), temp, (int)Channels.QsInOneDayMax)));
                        }
                        temp = GetFloat(line, 2, 10);
                        Single T100 = temp;
                        prof.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + tt.ToString(MainVar.cDTime) + "'," + (int)QualityItems.tsupOneDay + "," + temp));
                        if (!readGr && MainVar.UseNewChannels) {
                            prof.Add(MainVar.MakeExecSQL("AddToData", String.Format("{0},'{1}',{2},1,1,{3},29,0,255,100,1",
                                idFider, tt.ToString(MainVar.cDT), temp, (int)Channels.TsupOneDay)));
                        }
                        temp = GetFloat(line, 3, 10);
                        Single T300 = temp;
                        prof.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + tt.ToString(MainVar.cDTime) + "'," + (int)QualityItems.treturnOneDay + "," + temp));
                        if (!readGr && MainVar.UseNewChannels) {
                            prof.Add(MainVar.MakeExecSQL("AddToData", String.Format("{0},'{1}',{2},1,1,{3},29,0,255,100,1",
                                idFider, tt.ToString(MainVar.cDT), temp, (int)Channels.TreturnOneDay)));
                        }
                        // Column 1 /100 is stored as a quality value and, under the same
                        // condition, on both the Time and the WorkHoursOneDay channels.
                        temp = GetFloat(line, 1, 100);
                        prof.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + tt.ToString(MainVar.cDTime) + "'," + (int)QualityItems.wktOneDay + "," + temp));   // Время наработки за сутки
                        if (!readGr && MainVar.UseNewChannels) {
                            prof.Add(MainVar.MakeExecSQL("AddToData", String.Format("{0},'{1}',{2},1,1,{3},29,0,255,100,1",
                                idFider, tt.ToString(MainVar.cDT), temp, (int)Channels.Time)));
                            prof.Add(MainVar.MakeExecSQL("AddToData", String.Format("{0},'{1}',{2},1,1,{3},29,0,255,100,1",
                                idFider, tt.ToString(MainVar.cDT), temp, (int)Channels.WorkHoursOneDay)));
                        }
                        // Like the profile, the derived values use the GetPo coefficients for the
                        // column 8 and column 9/10 values; missing keys give a divisor of 1.
                        temp = T100 / GetPo(consMass); // Счет Q5
                        prof.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + tt.ToString(MainVar.cDTime) + "'," + (int)QualityItems.qsInOneDayCalc + "," + temp));
                        if (!readGr && MainVar.UseNewChannels) {
                            prof.Add(MainVar.MakeExecSQL("AddToData", String.Format("{0},'{1}',{2},1,1,{3},29,0,255,100,1",
                                idFider, tt.ToString(MainVar.cDT), temp, (int)Channels.Q5)));
                        }
                        temp = T300 / GetPo(consVol); // Счет Q6
                        prof.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + tt.ToString(MainVar.cDTime) + "'," + (int)QualityItems.qsInOneDayMaxCalc + "," + temp));
                        if (!readGr && MainVar.UseNewChannels) {
                            prof.Add(MainVar.MakeExecSQL("AddToData", String.Format("{0},'{1}',{2},1,1,{3},29,0,255,100,1",
                                idFider, tt.ToString(MainVar.cDT), temp, (int)Channels.Q6)));
                        }
                    }
                }
                // Any archive statement at all marks the read as done; it is shared with
                // LoadProfileData and never cleared here.
                if (!GetGrOK)
                    GetGrOK = prof.Count > 0;
                if (prof.Count > 0)
                {
                    queryResult = prof.ToArray();
                    ExecSqls();
                }
            }
            catch (Exception ex)
            {
                string s = Capt + ARM.Properties.CommonResource.cReadArchiveError;
                throw WWErrors.CatchException(ex, true, true, s);
            }
        }

        /// <summary>
        /// This meter exposes no energy parameters; the override does nothing.
        /// </summary>
        public override void LoadEnergyParam()
        { }

        /// <summary>
        /// Quality values come from the archive and current readings, so this override does
        /// nothing.
        /// </summary>
        public override void LoadQualityParams()
        { }

        /// <summary>
        /// No event log is read from this meter; the override does nothing.
        /// </summary>
        public override void LoadLogEventData()
        { }
    }
}
