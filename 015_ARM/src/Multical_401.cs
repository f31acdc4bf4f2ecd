/*
 * Reads a heat meter over an optical port using short ASCII commands of the form "/#" plus a digit
 * and a carriage return. On a SerialPort2, each command is sent at 300 baud 7E1, after which the
 * line switches to 1200 baud for the reply. ReadData collects the reply byte by byte up to the
 * first carriage return, and the other methods split that text on spaces. Command 2 gives the
 * serial and the date (HandShake, GetTime), command 1 the current values (LoadCurrent), and
 * command 5 one line per month (LoadMonthly). The values are written as AddToData and AddToQuality
 * calls through queryResult and ExecSqls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO.Ports;
using System.Text;
using System.Threading;
using ARM.Properties;

namespace ARM
{
    /// <summary>
    /// Класс объекта счётчика тепловой энергии
    /// с использованием интерфейса оптического
    /// IrDa.
    /// </summary>
    public class Multical_401 : MeterDevice
    {

        /// <summary>
        /// Cached reply to command 2, filled by HandShake and reused by GetTime so that the command
        /// is not sent twice.
        /// </summary>
        string MeterData2;
        /// <summary>
        /// Set after a successful LoadCurrent; when readCurrent is also set, later calls return
        /// without polling again.
        /// </summary>
        bool _currentReaded;

        public Multical_401(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            // For a NetworkPort the reopen count is set to 0 right at construction.
            if (comPort is NetworkPort)
                (comPort as NetworkPort).SetReopenCount(0);
        }

        #region Подготовка соединения с сервером

        public override void SetConnectParameters()
        {
        }
        #endregion

        #region Обмен с сервером

        /// <summary>
        /// Рукопожатие. Считывает серийный номер счетчика
        /// </summary>
        /// <param name="repeat">Количество повторов рукопожатия с последующим выбросом исключения</param>
        public override void HandShake(int repeat)
        {
            int i = 0;

            // Any failure, whether no reply or a first word that is not a number, counts as one
            // attempt. After repeat attempts the loop ends with i equal to repeat and the
            // exception below is thrown.
            while (i < repeat)
            {
                try
                {
                    MeterData2 = SendCommand('2');

                    if (string.IsNullOrEmpty(MeterData2))
                        throw new Exception("");

                    // The serial is the first space-separated word of the command 2 reply.
                    if (ulong.TryParse(MeterData2.Split(' ')[0], out MeterSerial))
                        WWErrors.ToConsole(CommonResource.logMeterSerial.Trim() + " " + MeterSerial.ToString(), this);
                    else
                        throw new Exception("");

                    break;
                }
                catch
                {
                    i++;
                    continue;
                }
            }

            if (i >= repeat)
                throw new Exception(CommonResource.cHandshakeNoAnswer);

            // A serial that parses as 0 leaves handshake false even though no exception was
            // thrown.
            handshake = MeterSerial != 0;
        }

        /// <summary>
        /// Получает дату и время в счетчике.
        /// </summary>
        /// <returns>Возвращает дату.</returns>
        public override DateTime GetTime()
        {
            try
            {
                if (string.IsNullOrEmpty(MeterData2))
                    MeterData2 = SendCommand('2');

                // The tenth space-separated word of the command 2 reply holds the date. Its first
                // character is skipped, and the next six characters are read as a two-digit year
                // (counted from 2000), month and day.
                string meterDate = MeterData2.Split(' ')[9];
                DateTime now = DateTime.Now;
                // Only the date comes from the meter; hour, minute and second are copied from the
                // computer clock.
                return new DateTime(int.Parse(meterDate.Substring(1, 2)) + 2000, int.Parse(meterDate.Substring(3, 2)), int.Parse(meterDate.Substring(5, 2)), now.Hour, now.Minute, now.Second);
            }
            catch
            {
                throw new Exception(CommonResource.cReadDateTimeError);
            }
        }

        /// <summary>
        /// Функция устанавливает дату и время в счетчике
        /// </summary>
        /// <param name="newTime"></param>
        public override void SetTime(DateTime newTime)
        {
        }

        /// <summary>
        /// Reads the date word at position idx in the same layout GetTime uses, adds ind hours and,
        /// when addDay is set, one more day. Any parse failure returns DateTime.MinValue instead of
        /// throwing.
        /// </summary>
        private DateTime GetDate(string line, int idx = 0, int ind = 0, bool addDay = true)
        {
            string d;
            DateTime dt, dt2;

            try
            {
                d = line.Split(' ')[idx];
                dt2 = new DateTime(2000 + int.Parse(d.Substring(1, 2)), int.Parse(d.Substring(3, 2)), int.Parse(d.Substring(5, 2)));

                dt = dt2.AddHours(ind);

                if (addDay)
                    dt = dt.AddDays(1);

                dt2 = dt;
            }
            catch
            {
                dt2 = DateTime.MinValue;
            }

            return dt2;
        }

        private float GetFloat(string line, int wordNum, int divider)
        {
            // The parameterless Split breaks on any whitespace, so the word is the wordNum-th
            // token. For example, "1234" with divider 10 gives 123.4.
            return float.Parse(line.Split()[wordNum]) / divider;
        }

        public override void LoadCurrent()
        {
            // Both flags must be set for the skip; otherwise the meter is read again.
            if (readCurrent && _currentReaded)
            {
                return;
            }

            WWErrors.ToConsole(CommonResource.logReadCurrentData, this);

            try
            {
                // An empty reply gets one retry. If the second reply is empty too, the first
                // GetFloat throws, and the error is reported through the catch below.
                var ans = SendCommand('1');

                if (ans == "")
                    ans = SendCommand('1');

                List<string> sqls = new List<string>();
                DateTime pointTime = DateTime.Now;
                float value;
                // The first two words are divided by 10 and each stored twice: as AddToData on
                // channel 4743 or 4740 (1 or 2 when UseNewChannels is off) and as AddToQuality
                // 4713 or 4710.
                value = GetFloat(ans, 0, 10);
                sqls.Add(MainVar.MakeExecSQL("AddToData", $"{idFider},'{pointTime.ToString(MainVar.cDTime)}',{value},1,1,{(MainVar.UseNewChannels ? 4743 : 1)},8,0,255,1,0"));
                sqls.Add(MainVar.MakeExecSQL("AddToQuality", $"{idFider},'{pointTime.ToString(MainVar.cDTime)}',4713,{value}"));
                value = GetFloat(ans, 1, 10);
                sqls.Add(MainVar.MakeExecSQL("AddToData", $"{idFider},'{pointTime.ToString(MainVar.cDTime)}',{value},1,1,{(MainVar.UseNewChannels ? 4740 : 2)},8,0,255,1,0"));
                sqls.Add(MainVar.MakeExecSQL("AddToQuality", $"{idFider},'{pointTime.ToString(MainVar.cDTime)}',4710,{value}"));
                // The remaining words go only to AddToQuality: word 2 unscaled as 4208, words 3–5
                // divided by 100 as 4701–4703, words 6 and 7 divided by 10 as 4230 and 4207, and
                // word 9 unscaled as 4399.
                value = GetFloat(ans, 2, 1);
                sqls.Add(MainVar.MakeExecSQL("AddToQuality", $"{idFider},'{pointTime.ToString(MainVar.cDTime)}',4208,{value}"));
                value = GetFloat(ans, 3, 100);
                sqls.Add(MainVar.MakeExecSQL("AddToQuality", $"{idFider},'{pointTime.ToString(MainVar.cDTime)}',4701,{value}"));
                value = GetFloat(ans, 4, 100);
                sqls.Add(MainVar.MakeExecSQL("AddToQuality", $"{idFider},'{pointTime.ToString(MainVar.cDTime)}',4702,{value}"));
                value = GetFloat(ans, 5, 100);
                sqls.Add(MainVar.MakeExecSQL("AddToQuality", $"{idFider},'{pointTime.ToString(MainVar.cDTime)}',4703,{value}"));
                value = GetFloat(ans, 6, 10);
                sqls.Add(MainVar.MakeExecSQL("AddToQuality", $"{idFider},'{pointTime.ToString(MainVar.cDTime)}',4230,{value}"));
                value = GetFloat(ans, 7, 10);
                sqls.Add(MainVar.MakeExecSQL("AddToQuality", $"{idFider},'{pointTime.ToString(MainVar.cDTime)}',4207,{value}"));
                value = GetFloat(ans, 8, 10);
                value = GetFloat(ans, 9, 1);
                sqls.Add(MainVar.MakeExecSQL("AddToQuality", $"{idFider},'{pointTime.ToString(MainVar.cDTime)}',4399,{value}"));

                // Every record shares the same timestamp, pointTime, taken before the values were
                // parsed.
                queryResult = sqls.ToArray();
                ExecSqls();

                _currentReaded = true;
            }
            catch (Exception e)
            {
                string err = Capt + CommonResource.logErrorReadCurrData;
                throw WWErrors.CatchException(e, true, true, err);
            }
        }

        public override void LoadArchiveData()
        {
            // Current values are read on every archive call before the OnlyCurrent check, so a
            // current-only poll still stores them.
            LoadCurrent();

            if (OnlyCurrent)
                return;

            try
            {
                LoadMonthly();
            }
            catch (Exception e)
            {
                string err = Capt + CommonResource.cReadArchiveError;
                throw WWErrors.CatchException(e, true, true, err);
            }
        }

        private bool LoadMonthly()
        {
            try
            {
                DateTime dateFrom, tmp;
                bool isNew;

                // The resume date is looked up by quality code 4770, the same code LoadMonthly
                // writes for the second monthly value, so stored rows advance the next start.
                dateFrom = GetLastDateExt(62, idFider, idDevice, PortID, 4770, out tmp, out isNew);

                // Reading is skipped only when the start date lies today or later and isNew is
                // set.
                if (isNew && dateFrom.Date >= DateTime.Today)
                    return false;

                WWErrors.ToConsole(CommonResource.logReadnigMonth, this);

                // The first reply line has a different layout from the lines after it: its date is
                // in word 1 and its values are in words 2 and 3.
                string answer = SendCommand('5');

                if (answer == "")
                    answer = SendCommand('5');

                if (answer == "")
                    throw new Exception("Read error");

                DateTime dateTo = DateTime.Today;
                // The first line's date is taken as it is, with no day added, and it is kept only
                // if it falls between dateFrom and today.
                DateTime readedDate = GetDate(answer, 1, 0, false);

                List<string> ans = new List<string>();

                if (readedDate >= dateFrom.Date && readedDate <= dateTo)
                {
                    ans.Add(answer);
                }

                // After command 5, further lines are read without sending anything. Reading stops
                // at the first line whose date, shifted one day forward by GetDate, falls outside
                // that range. A first date already outside the range means no further lines are
                // read.
                while (readedDate >= dateFrom.Date && readedDate <= dateTo)
                {
                    answer = ReadData(ReadTimeout, false);

                    if (answer == "")
                        throw new Exception("Read error");

                    readedDate = GetDate(answer, 0, 0);

                    // A line that ends the loop by being later than today is still collected; the
                    // second pass below stops at it.
                    if (readedDate >= dateFrom.Date)
                        ans.Add(answer);
                }

                List<string> sqls = new List<string>();

                if (ans.Count > 0)
                {
                    int ind = 0;

                    for (int i = 0; i < ans.Count; i++)
                    {
                        answer = ans[i];
                        // The dates are parsed again the same way as above: word 1 with no shift
                        // for the first line, word 0 plus one day for every later line.
                        readedDate = GetDate(answer, i == 0 ? 1 : 0, ind, i > 0);

                        // This comparison uses dateFrom with its time of day, unlike the Date-only
                        // checks above, so a line dated exactly at midnight before a later time on
                        // the same day is skipped here.
                        if (readedDate < dateFrom)
                            continue;
                        if (readedDate > dateTo)
                            break;

                        // Both values are divided by 10. The first goes to AddToData on channel
                        // 4743 (or 1) and AddToQuality 4773; the second goes to channel 4740 (or
                        // 2) and AddToQuality 4770.
                        float value = GetFloat(answer, i == 0 ? 2 : 1, 10);
                        sqls.Add(MainVar.MakeExecSQL("AddToData", $"{idFider},'{readedDate.ToString(MainVar.cDT)}',{value},1,1,{(MainVar.UseNewChannels ? 4743 : 1)},8,0,255,100,0"));
                        sqls.Add(MainVar.MakeExecSQL("AddToQuality", $"{idFider},'{readedDate.ToString(MainVar.cDTime)}',4773,{value}"));

                        value = GetFloat(answer, i == 0 ? 3 : 2, 10);
                        sqls.Add(MainVar.MakeExecSQL("AddToData", $"{idFider},'{readedDate.ToString(MainVar.cDT)}',{value},1,1,{(MainVar.UseNewChannels ? 4740 : 2)},8,0,255,100,0"));
                        sqls.Add(MainVar.MakeExecSQL("AddToQuality", $"{idFider},'{readedDate.ToString(MainVar.cDTime)}',4770,{value}"));
                    }
                }

                // GetAuOK only changes from false to true here, never back to false.
                if (!GetAuOK)
                    GetAuOK = sqls.Count > 0;

                if (sqls.Count > 0)
                {
                    queryResult = sqls.ToArray();
                    ExecSqls();
                }

                return true;
            }
            catch
            {
                // Any failure, including an empty reply after the retry, makes the method return
                // false; the exception does not propagate.
                return false;
            }
        }

        public override void LoadProfileData()
        {
        }

        /// <summary>
        /// Чтение параметров учета
        /// </summary>
        public override void LoadEnergyParam()
        {
        }

        #endregion

        #region Вспомогательные функции

        public override void LoadQualityParams()
        {
        }
        public override void LoadLogEventData()
        {
        }

        /// <summary>
        /// Отправляет запрос
        /// </summary>
        /// <param name="command">Команда</param>
        /// <returns>Ответ</returns>
        private string SendCommand(char command)
        {
            // A single-character command becomes "/#" plus that character. That prefix is what
            // makes the overload below switch baud rates.
            return SendCommand("/#" + command);
        }

        /// <summary>
        /// Отправляет запрос
        /// </summary>
        /// <param name="command">Команда</param>
        /// <returns>Ответ</returns>
        private string SendCommand(string command)
        {
            try
            {
                // Only commands starting with "/#" use the 300 baud send and the switch to 1200
                // baud afterwards; any other command is sent and received at 1200 baud with 8 data
                // bits.
                bool init = command.StartsWith("/#");

                byte[] com = Encoding.ASCII.GetBytes(command + '\r');

                SerialPort2 p = comPort as SerialPort2;
                if (p != null)
                {
                    if (init)
                    {
                        p.sp.BaudRate = 300;
                        p.sp.RtsEnable = false;
                        p.sp.DtrEnable = true;
                        p.sp.DataBits = 7;
                        p.sp.Parity = Parity.Even;
                        p.sp.StopBits = StopBits.One;
                    }
                    else
                    {
                        p.sp.BaudRate = 1200;
                        p.sp.DataBits = 8;
                        p.sp.RtsEnable = false;
                        p.sp.DtrEnable = true;
                        p.sp.Parity = Parity.Even;
                        p.sp.StopBits = StopBits.One;
                    }
                }

                // On ports other than SerialPort2 the line settings are left alone and only the
                // bytes are written.
                comPort.Write(com, 0, com.Length);

                if (init)
                {
                    p = comPort as SerialPort2;
                    if (p != null)
                    {
                        // The 100 ms pause between the write and switching to 1200 baud 7E1 comes
                        // before any reply byte is read.
                        Thread.Sleep(100);

                        p.sp.BaudRate = 1200;
                        p.sp.RtsEnable = false;
                        p.sp.DtrEnable = true;
                        p.sp.DataBits = 7;
                        p.sp.Parity = Parity.Even;
                        p.sp.StopBits = StopBits.One;
                    }
                }

                return ReadData(ReadTimeout, false);
            }
            catch (Exception e)
            {
                // Errors are rethrown with the cError prefix, and only the message of the original
                // exception is kept.
                throw new Exception(CommonResource.cError + " " + e.Message);
            }
        }

        /// <summary>
        /// Преобразует 7-битные данные в 8-битные
        /// </summary>
        /// <param name="buf">Исходные данные</param>
        /// <returns>Результат</returns>
        private byte[] Convert7to8(params byte[] buf)
        {
            byte[] ff = { 1, 0, 0, 1, 0, 1, 1, 0, 0, 1, 1, 0, 1, 0, 0, 1 };
            byte[] res = new byte[buf.Length];

            for (int i = 0; i < buf.Length; i++)
            {
                if ((ff[buf[i] & 0x0F] ^ ff[buf[i] >> 4]) == 1)
                    res[i] = (byte)(buf[i] | 0x80);
                else
                    res[i] = buf[i];
            }

            return res;
        }

        private string ReadData(uint readTimeout, bool readGarbage)
        {
            List<byte> buf = new List<byte>();
            bool endRead = false;
            string garbageData = string.Empty;

            try
            {
                // A FilePort returns whole chunks. Chunks starting with "Garbage " are passed
                // over, and the first chunk without that prefix, even an empty one, is returned.
                if (comPort is FilePort)
                {
                    garbageData = "-";

                    do
                    {
                        byte[] buf2 = ((FilePort)comPort).Read(readTimeout, false);

                        garbageData = Encoding.ASCII.GetString(buf2);

                        if (!garbageData.StartsWith("Garbage "))
                        {
                            buf.AddRange(buf2);
                            endRead = true;
                            break;
                        }
                    } while (garbageData != "");
                }
                else
                {
                    byte[] data = new byte[1];

                    DateTime start = DateTime.Now;
                    TimeSpan span;

                    // Other ports are read one byte at a time. The carriage return ends the reply
                    // and is not included in it.
                    do
                    {
                        comPort.Read(readTimeout, data, 1, false);

                        if (data[0] == 0x0D)
                        {
                            endRead = true;
                            break;
                        }
                        else
                        {
                            buf.Add(data[0]);
                        }

                        // The timeout covers the whole reply, measured from its first byte
                        // request, not each byte separately.
                        span = DateTime.Now - start;
                    } while (span.TotalMilliseconds < readTimeout);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (useDump)
                {
                    // readGarbage changes only how the dump log labels the bytes, not what is
                    // returned.
                    if (!readGarbage)
                        WWErrors.ToConsole("R<- " + Encoding.ASCII.GetString(buf.ToArray()));
                    else if (buf.Count > 0)
                        WWErrors.ToConsole("R<- Garbage " + Encoding.ASCII.GetString(buf.ToArray()));
                }
            }

            // Text is returned only when a terminator was seen or a FilePort chunk was accepted; a
            // timeout gives "".
            if (endRead)
            {
                return Encoding.ASCII.GetString(buf.ToArray());
            }
            else
            {
                return "";
            }
        }

        private static Hashtable htPo;

        /// <summary>
        /// Filled once on the first call to GetPo and shared by all instances afterwards.
        /// </summary>
        private static void GeneratePo()
        {
            if (htPo == null)
                htPo = new Hashtable();
            else
                return;

            htPo.Add(0, 0.99987);
            htPo.Add(1, 0.99987);
            htPo.Add(2, 1.00000);
            htPo.Add(3, 1.00000);
            htPo.Add(4, 1.00000);
            htPo.Add(5, 1.00000);
            htPo.Add(6, 1.00000);
            htPo.Add(7, 0.99973);
            htPo.Add(8, 0.99973);
            htPo.Add(9, 0.99973);
            htPo.Add(10, 0.99973);
            htPo.Add(20, 0.99823);
            htPo.Add(30, 0.99568);
            htPo.Add(31, 0.99540);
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

        public static float GetPo(float temperature)
        {
            GeneratePo();

            // Math.Round uses round-half-to-even, so 14.5 becomes 14 and 22.6 becomes 23.
            int temp = (int)Math.Round((double)temperature, 0);

            // Temperatures from 10 to 29 are mapped to the keys 10, 20 or 30. For example, 14 maps
            // to 10, 17 and 23 map to 20, and 27 maps to 30.
            if (temp >= 10 && temp < 15)
                temp = 10;
            else if (temp >= 15 && temp < 20)
                temp = 20;
            else if (temp >= 20 && temp < 25)
                temp = 20;
            else if (temp >= 25 && temp < 30)
                temp = 30;

            try
            {
                // Keys missing from the table, such as 100 or negative values, make htPo[temp]
                // null. The ToString call then throws, and 1.0 is returned.
                return float.Parse(htPo[temp].ToString());
            }
            catch
            {
                return 1.0f;
            }
        }

        #endregion

    }
}
