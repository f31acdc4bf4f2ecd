/*
 * Reads a heat meter over a request/response protocol: a handshake that reads the meter serial,
 * the current clock, and the hourly and daily archives, which are turned into "AddToData" SQL
 * calls. Both archive loaders run in the same three phases. First they read the archive's variable
 * descriptors with command 0x1F. Then they fetch records by date with command 0x20 and parse them
 * by those descriptors. Last, they map variable ids to storage codes, scale the values and send
 * the SQL with ExecSqls. The code tables below tie meter variable ids to the codes written in that
 * SQL.
 */
using System;
using System.Collections;
using System.Data;

namespace ARM
{
    public class Svtu10MMXRP : HeatSvtu
    {
        public Svtu10MMXRP(IDataReader myRead, Connect con) : base(myRead, con)
        {
        }
        #region readCoefValues

        /// <summary>
        /// Maps an hourly-archive variable id to its storage code. -1 means the variable is not
        /// stored, whether the id is listed with -1 or not listed at all.
        /// </summary>
        protected int ConvertArcCode(ushort code)
        {
            switch (code)
            {
                case  2: return 4740;
                case  3: return  -1;
                case  4: return 4741;
                case  5: return  -1;
                case 10: return 4734;
                case 11: return  -1;
                case 12: return 4735;
                case 13: return  -1;
                case 20: return 4731;
                case 21: return 4732;
                case 22: return  433;
                case 23: return  434;
                case 24: return  435;
                case 25: return  439;
                case 26: return  440;
                case 27: return  441;
                case 40: return 4745;
                case 41: return 4282;
                case 42: return  444;
                case 43: return 4283;
                case 50: return  463;
                case 51: return  464;
                case 52: return  465;
                case 53: return  466;
                case 60: return 4737;
                case 61: return 4738;
                case 65: return  453;
                case 66: return  454;
                case 67: return  455;
                case 68: return  456;
                case 70: return  451;
                case 72: return  452;
            }
            return -1;
        }
        /// <summary>
        /// Maps a daily-archive variable id to its storage code, with -1 for ids that are not
        /// stored. It covers fewer ids than the hourly table, so daily rows are written only for
        /// these nine ids.
        /// </summary>
        protected int ConvertDayCode(ushort code)
        {
            switch (code)
            {
                case  2: return 4770;
                case  4: return 4771;
                case 10: return 4764;
                case 12: return 4765;
                case 20: return 4761;
                case 21: return 4762;
                case 40: return 4775;
                case 60: return 4767;
                case 61: return 4768;
            }
            return -1;
        }
        /// <summary>
        /// Maps current-value variable ids to storage codes, with -1 for unknown ids. Ids 15 and 16
        /// both map to 4707.
        /// </summary>
        protected override int ConvertCurCode(ushort code)
        {
            switch (code)
            {
                case   2: return 4701;
                case   3: return 4702;
                case   4: return 4103;
                case   5: return 4104;
                case   6: return 4105;
                case  15: return 4707;
                case  16: return 4707;
                case  25: return 4113;
                case  26: return 4114;
                case  27: return 4710;
                case  29: return 4704;
                case  31: return 4117;
                case  32: return 4118;
                case  33: return 4711;
                case  35: return 4705;
                case  50: return 4715;
                case  51: return 4263;
                case  52: return 4134;
                case  53: return 4264;
                case  55: return 4137;
                case  57: return 4138;
                case  60: return 4141;
                case  61: return 4142;
                case  80: return 4145;
                case  81: return 4146;
                case  82: return 4147;
            }
            return -1;
        }
        /// <summary>
        /// Multiplies the value by 0.2388459 only for codes 4745, 4715 and 4775 and returns every
        /// other value unchanged. For example, a raw 100 for code 4745 becomes 23.88459.
        /// </summary>
        protected override double ConvertUnit(int code, double val)
        {
            if ((code == 4745) || (code == 4715) || (code == 4775))
                return val * 0.2388459;
            return val;
        }

        #endregion
        /// <summary>
        /// Sets no connection parameters for this meter.
        /// </summary>
        public override void SetConnectParameters()
        {        
        }

        #region HandShake
        /// <summary>
        /// Clears the handshake flag and the input buffer, then sends command 17 with a single zero
        /// byte. Any non-null reply counts as a successful handshake.
        /// </summary>
        public override void HandShake(int repeat)
        {
            handshake = false;
            ClearInputData();
            byte[] inbuff = ReadData(17, new byte[] { 0 }, useDump, false);
            if (inbuff != null)
            {
                try
                {
                    // Reads the serial from the reply's first 4 bytes as type 2. If parsing fails,
                    // the exception is swallowed and MeterSerial keeps its earlier value.
                    MeterSerial = (uint)HeatSvtu.GetValue(2, inbuff, 0, 4);
                }
                catch { }
                WWErrors.ToConsole("Номер лічильника - " + MeterSerial.ToString());
                // This is set once any reply arrived, even if the serial could not be parsed.
                handshake = true;
            }
        }
        #endregion
        #region GetTime
        /// <summary>
        /// Reads the current-value block 19 into HTCurent and returns the entry for variable 91
        /// when it holds a DateTime. Anything else, including a missing entry, is raised through
        /// WWErrors.CatchException with the clock error message.
        /// </summary>
        public override DateTime GetTime()
        {
            try
            {
                ReadCurrentVal(19);
                // The key is cast to ushort because a boxed int 91 would not equal a boxed ushort
                // 91 in a Hashtable lookup.
                object val = HTCurent[(ushort)91];
                if (val is DateTime)
                    return (DateTime)val;
                throw new Exception();
            }
            catch (Exception e)
            {
                throw WWErrors.CatchException(e, true, true, Capt + ": Помилка при отримані дати/часу з лічильника!");
            }
        }
        #endregion
        #region LoadProfileData
        // Загрузка данных часового графика (от последнего сохранённого до конца данных в счётчике)
        public override void LoadProfileData()
        {
            try
            {
                // Start point for the hourly read, taken from the database. The first data request
                // is for this hour itself.
                DateTime endData = MeterDevice.GetLastPointProfilV2(IdDevice, PortID);
                WWErrors.ToConsole("Читання годинного графіка", this);

                WWErrors.ToConsole("Дата останніх даних " + endData.AddHours(-1).ToString(MainVar.cDTime), this);
                byte cntVar = 0;
                int cnt = 0;
                ushort vnum = 0;
                GraphTyepRec[] types = null;
                while (true)
                {
                    // Header request: archive selector 1 (hourly), then the next variable number
                    // to describe, low byte first. The loop stops at a null reply or one of 8
                    // bytes or less.
                    byte[] buff = ReadData(0x1F, new byte[] { 1, (byte)(vnum & 0xFF), (byte)(vnum >> 8) }, true, false);
                    if (buff == null || buff.Length <= 8)
                        break;
                    cntVar = buff[3];
                    // The array is sized from byte 3 of the first header reply only. Ids beyond
                    // that count make the loop below throw.
                    if (types == null)
                        types = new GraphTyepRec[cntVar];
                    // Each 4-byte descriptor holds the value length at i, a little-endian id at
                    // i+1..i+2, and the value type at i+3. An id equal to the last one added is
                    // repeated, so it is not added twice.
                    for (int i = 4; i + 3 < buff.Length; i += 4)
                    {
                        ushort scansins = BitConverter.ToUInt16(buff, i + 1);
                        // Before anything has been added, the comparison is against 0, so a first
                        // descriptor with id 0 is not stored.
                        if (scansins != (cnt > 0 ? types[cnt - 1].id : 0))
                        {
                            if (cnt >= types.Length)
                                throw new Exception("Помилка читання заголовку архіва!");
                            types[cnt].id = scansins;
                            types[cnt].len = buff[i];
                            types[cnt].type = buff[i + 3];
                            cnt++;
                        }
                        vnum = scansins;
                    }
                    // The next request starts just after the last id seen. For example,
                    // descriptors for ids 1 and 40 make the next request ask from 41.
                    vnum++;
                }
                // A null array means the very first header reply was empty, so no record layout is
                // known.
                if (types == null)
                    throw new Exception("Помилка читання заголовку архіва!");

                if (useDump)
                {
                    WWErrors.ToConsole("Кількість змінних в архіві " + cntVar.ToString()+"(" + types.Length.ToString()+")", this);
                    string varchars = string.Empty;
                    foreach (GraphTyepRec grtr in types)
                        varchars += " id=" + grtr.id.ToString();
                    WWErrors.ToConsole("Змінні в архіві:" + varchars);
                }
                Hashtable allvals = new Hashtable();
                while (true)
                {
                    // Stops once the hour after endData lies in the future. With endData at 10:00
                    // and the clock at 10:30, 11:00 is still ahead, so nothing more is requested.
                    if (endData.AddHours(1) > DateTime.Now)
                        break;
                    // During daylight saving time, the request date is shifted back one hour
                    // before it is encoded.
                    DateTime hourd = endData.IsDaylightSavingTime() ? endData.AddHours(-1) : endData;
                    byte[] apervalOptim = DateToDateArr(hourd);

                    byte[] hourdata = ReadData(0x20, new byte[]{1, apervalOptim[0], apervalOptim[1], 
                        apervalOptim[2], apervalOptim[3]}, true, false);

                    if (hourdata == null)
                        break;
                    if (hourdata.Length == 2)  // Год, ничего не пришло, идём дальше
                    {
                        endData = endData.AddHours(1);
                        continue;
                    }

                    // A reply may hold several records back to back. Each record is the values of
                    // all descriptors in descriptor order, each types[j].len bytes long.
                    for (int i = 0; i < hourdata.Length; )
                    {
                        Hashtable onerec = new Hashtable();
                        int recStart = i;
                        for (int j = 0; j < types.Length; j++)
                        {
                            if (i + types[j].len > hourdata.Length)
                                throw new Exception("Помилка читання архіва!");
                            onerec.Add(types[j].id, GetValue(types[j].type, hourdata, i, types[j].len));
                            i += types[j].len;
                        }
                        // A record that consumed no bytes means every descriptor length is zero.
                        // Without this check the record loop would never advance.
                        if (i == recStart)
                            throw new Exception("Помилка читання архіва!");
                        object ohd = onerec[(ushort)1];
                        if (!(ohd is DateTime))  // если байты дата не содержат, то это кусок ответа с времени который не записан, пропускаем
                        {
                            // This continue applies to the record loop, so the rest of the same
                            // reply is still parsed while endData moves on one hour.
                            endData = endData.AddHours(1);
                            continue;  
                        }
                        DateTime odt = (DateTime)ohd;
                        // Timestamps in daylight saving time, and those from 03:00 on for the day
                        // isWinterToSummer reports, are moved forward one hour. The key-1 entry is
                        // replaced so the record carries the shifted time.
                        if (odt.IsDaylightSavingTime() || (odt.isWinterToSummer() && (odt.Hour >= 3)))
                        {
                            odt = odt.AddHours(1);
                            onerec.Remove((ushort)1);
                            onerec.Add((ushort)1, odt);
                        }
                        // When two records share a timestamp, the first one read is kept.
                        if (!allvals.ContainsKey(odt))
                            allvals.Add(odt, onerec);
                        // The next request asks for the hour after the record just read, not one
                        // hour after the previous request.
                        endData = odt.AddHours(1);
                        if (useDump)
                            WWErrors.ToConsole("Прочитано інтервал - "+odt.ToString(MainVar.cDTime), this);
                    }
                }


                // Each record gives at most one row from the first loop plus one row per mapped id
                // other than 1, so types.Length + 1 slots per record are enough. Slots not used
                // stay null.
                queryResult = new string[allvals.Count * (types.Length + 1)];
                int nn = 0;
                // Hashtable keys come in no defined order, so rows are not produced in time order.
                foreach (DateTime dt in allvals.Keys)
                {
                    ushort idP = 0;
                    if (((Hashtable)allvals[dt]).ContainsKey((ushort)40))
                        idP = (ushort)40;
                    else if (((Hashtable)allvals[dt]).ContainsKey((ushort)45))
                        idP = (ushort)45;
                    else if (((Hashtable)allvals[dt]).ContainsKey((ushort)41))
                        idP = (ushort)41;
                    // A record with none of ids 40, 45 or 41 ends this whole loop, so the
                    // timestamps after it get no row from it.
                    if (idP == 0)
                        break;
                    // The hour is stored counting from 1. For example, a record stamped 13:00 is
                    // written with hour 14.
                    int hour = dt.Hour + 1;
                    double val = double.Parse(((Hashtable)allvals[dt])[idP].ToString());
                    // The value is always converted as code 4745, whichever of ids 40, 45 or 41
                    // supplied it.
                    val = ConvertUnit(4745, val);
                    queryResult[nn++] = MainVar.MakeExecSQL("AddToData", (idFider) + ", '" + dt.ToString(MainVar.cDTime) + "', " + val.ToString("F5") + ", " +
                        "1, 1, 1, 29, 0, 255, 100, " + hour.ToString() + "");
                }

                foreach (DateTime dt in allvals.Keys)
                {
                    Hashtable onerec = (Hashtable)allvals[dt];
                    foreach (ushort idv in onerec.Keys)
                    {
                        if (idv == 1)
                            continue;
                        // Every variable except the timestamp is written again through the hourly
                        // code table, each with fixed parameter 7.
                        int code = ConvertArcCode(idv);
                        if (code != -1)
                        {
                            double val = double.Parse(onerec[idv].ToString());
                            val = ConvertUnit(code, val);
                            // Ids 20–27 are divided by 100 and ids 60–68 by 1000. For example, id
                            // 22 with a raw 5432 maps to code 433, gets no unit factor, and is
                            // stored as 54.32000.
                            if ((idv >= 20) && (idv <= 27))
                                val /= 100.0;
                            if ((idv >= 60) && (idv <= 68))
                                val /= 1000.0;
                            queryResult[nn++] = MainVar.MakeExecSQL("AddToData", (idFider) + ", '" + dt.ToString(MainVar.cDTime) + "', " + val.ToString("F5") + ", " +
                                "1, 1, " + code.ToString() + ", 7, 0, 255, 100, 0");
                        }
                    }
                }
                ExecSqls();
                // The success flag is set only when at least one row was produced. An empty run
                // leaves it as it was.
                if (nn > 0)
                    GetGrOK = true;
            }
            catch (Exception e)
            {
                throw WWErrors.CatchException(e, true, true, "Помилка читання графіка!");
            }
        }
        #endregion
        #region LoadArchiveData
        // Загрузка сутачного архива
        public override void LoadArchiveData()
        {
            try
            {
                // Date of the last stored daily value, from quality parameter 5.
                DateTime lastDate = MeterDevice.GetLastDataQualityParam(idDevice, PortID, 5);
                // If a value is already stored for today or later, nothing is read.
                if (lastDate.Date >= DateTime.Today)
                {
                    WWErrors.ToConsole(Properties.CommonResource.cDailyReadNotNeed, lastDate.ToString(MainVar.cDTime));
                    return;
                }
                WWErrors.ToConsole(Properties.CommonResource.cReadDailyProfileFor + " "+lastDate.ToString(MainVar.cDT) +
                    " "+Properties.CommonResource.cDateInDB+" "+lastDate.ToString(MainVar.cDTime));

                byte cntVar = 0;
                int cnt = 0;
                ushort vnum = 0;
                GraphTyepRec[] types = null;
                while (true)
                {
                    // The same header exchange as the hourly loader, but with archive selector 2
                    // (daily).
                    byte[] buff = ReadData(0x1F, new byte[] { 2, (byte)(vnum & 0xFF), (byte)(vnum >> 8) }, true, false);
                    if (buff == null || buff.Length <= 8)
                        break;
                    cntVar = buff[3];
                    if (types == null)
                        types = new GraphTyepRec[cntVar];
                    for (int i = 4; i + 3 < buff.Length; i += 4)
                    {
                        ushort scansins = BitConverter.ToUInt16(buff, i + 1);
                        if (scansins != (cnt > 0 ? types[cnt - 1].id : 0))
                        {
                            if (cnt >= types.Length)
                                throw new Exception("Помилка читання заголовку архіва!");
                            types[cnt].id = scansins;
                            types[cnt].len = buff[i];
                            types[cnt].type = buff[i + 3];
                            cnt++;
                        }
                        vnum = scansins;
                    }
                    vnum++;
                }
                if (types == null)
                    throw new Exception("Помилка читання заголовку архіва!");

                if (useDump)
                {
                    WWErrors.ToConsole("Кількість змінних в архіві " + cntVar.ToString() + "(" + types.Length.ToString() + ")", this);
                    string varchars = "";
                    foreach (GraphTyepRec grtr in types)
                        varchars += " id=" + grtr.id.ToString();
                    WWErrors.ToConsole("Змінні в архіві:" + varchars);
                }

                // Steps back one day so that the first request, made for lastDate + 1 day, is for
                // the stored date itself.
                lastDate = lastDate.AddDays(-1);
                Hashtable allvals = new Hashtable();
                while (true)
                {
                    // Stops when the next day to request lies after the current time.
                    if ((lastDate.AddDays(1)) > DateTime.Now)
                        break;
                    // No daylight-saving adjustment is made here, unlike the hourly loader.
                    byte[] dateOptim = DateToDateArr(lastDate.AddDays(1));

                    byte[] daydata = ReadData(0x20, new byte[]{2, dateOptim[0], dateOptim[1], 
                        dateOptim[2], dateOptim[3]}, true, false);

                    if (daydata == null)
                        break;
                    if (daydata.Length == 2)  // Год, ничего не пришло, идём дальше
                    {
                        lastDate = lastDate.AddDays(1);
                        continue;
                    }

                    for (int i = 0; i < daydata.Length; )
                    {
                        Hashtable onerec = new Hashtable();
                        int recStart = i;
                        for (int j = 0; j < types.Length; j++)
                        {
                            if (i + types[j].len > daydata.Length)
                                throw new Exception("Помилка читання архіва!");
                            onerec.Add(types[j].id, GetValue(types[j].type, daydata, i, types[j].len));
                            i += types[j].len;
                        }
                        if (i == recStart)
                            throw new Exception("Помилка читання архіва!");
                        object ohd = onerec[(ushort)1];
                        if (!(ohd is DateTime))  // если байты дата не содержат, то это кусок ответа с времени который не записан, пропускаем
                        {
                            lastDate = lastDate.AddDays(1);
                            continue;  
                        }
                        DateTime odt = (DateTime)ohd;
                        // A record equal to the day just read is skipped. Any other timestamp
                        // already present makes Hashtable.Add throw, which ends the read through
                        // the catch below.
                        if(odt != lastDate)
                            allvals.Add(odt, onerec);
                        // The next request is for the day after this record's timestamp.
                        lastDate = odt;
                        if (useDump)
                            WWErrors.ToConsole("Прочитано інтервал - "+lastDate.ToString(MainVar.cDTime), this);
                    }
                }

                // One slot per descriptor per record is enough, because id 1 is never written.
                queryResult = new string[allvals.Count * types.Length];
                int nn = 0;
                foreach (DateTime dt in allvals.Keys)
                {
                    Hashtable onerec = (Hashtable)allvals[dt];
                    foreach (ushort idv in onerec.Keys)
                    {
                        if (idv == 1)
                            continue;
                        // Only ids in the daily table produce rows. All other ids are dropped.
                        int code = ConvertDayCode(idv);
                        if (code != -1)
                        {
                            double val = double.Parse(onerec[idv].ToString());
                            val = ConvertUnit(code, val);
                            // The same scaling as the hourly archive. For example, id 20 with a
                            // raw 1250 is written under code 4761 as 12.50000.
                            if ((idv >= 20) && (idv <= 27))
                                val /= 100.0;
                            if ((idv >= 60) && (idv <= 68))
                                val /= 1000.0;
                            queryResult[nn++] = MainVar.MakeExecSQL("AddToData", (idFider) + ", '" + dt.ToString(MainVar.cDTime) + "', " + val.ToString("F5") + ", " +
                                "1, 1, " + code.ToString() + ", 7, 0, 255, 100, 0");
                        }
                    }
                }
                ExecSqls();
                if (nn > 0)
                    GetGrOK = true;
            }
            catch (Exception e)
            {
                // Every failure is rethrown through WWErrors.CatchException with the meter caption
                // placed before the message.
                throw WWErrors.CatchException(e, true, true, Capt + "Помилка читання графіка!");
            }
        }
        #endregion
    }
}
