/*
 * Reads a heat or water meter over one of two transports and turns its current, hourly and daily
 * values into database calls. When useRS485 is false, each request is a framed command with a
 * counter and CRC16 sent by ReadData. Replies are paged lists of records, and each record has a
 * 2-byte header holding a type and a parameter code. When useRS485 is true, a Modbus client
 * created in HandShakeRS485 reads fixed registers instead. HandShake must run first: it sets vers,
 * which decides whether the three Convert*Code maps give results for codes 0x49 and 0x65, and on
 * the RS485 path it creates mb. The Load* methods collect per-timestamp snapshots in a Hashtable,
 * map each code to an ARM code, scale it, and queue one AddToData call per value for ExecSqls.
 */
using System;
using System.Collections;
using ARM.Properties;

namespace ARM
{
    /// <summary>
    /// Overrides the base reader's current-value, time, hourly and daily reads, choosing at each
    /// entry point between the ReadData command path and the Modbus register path.
    /// </summary>
    public class Svtu11TRP : HeatSvtu
    {
        /// <summary>
        /// Assigned only in HandShakeRS485. ReadCurrentValRS485, LoadProfileDataRS485 and
        /// LoadArchiveDataRS485 use it without a null check.
        /// </summary>
        private modbus mb;
        /// <summary>
        /// Starts at 1. The non-RS485 HandShake resets it to 1 on each reply and sets it to 2 only
        /// when the configuration variant is 5. HandShakeRS485 leaves it unchanged. A value of 2
        /// turns on codes 0x49 and 0x65 and the derived difference between code 10 and code 0x49.
        /// </summary>
        private byte vers = 1;
        /// <summary>
        /// Maps the 5-bit type taken from a record header to the byte size of its value. Size 0
        /// (type 7) marks a zero-terminated string whose length is found by scanning. A type above
        /// 18 makes the indexer throw KeyNotFoundException.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<byte, byte> DictDataLength = new System.Collections.Generic.Dictionary<byte, byte>()
        {
            { 0, 1 },
            { 1, 2 },
            { 2, 4 },
            { 3, 2 },
            { 4, 4 },
            { 5, 4 },
            { 6, 8 },
            { 7, 0 },
            { 8, 1 },
            { 9, 4 },
            { 10, 8 },
            { 11, 2 },
            { 12, 2 },
            { 13, 8 },
            { 14, 8 },
            { 15, 4 },
            { 16, 2 },
            { 17, 2 },
            { 18, 4 },
        };

        /// <summary>
        /// ARM codes whose values ConvertUnit multiplies by 0.2388459. It contains 4715, 4745 and
        /// 4775, which are the codes the current, hourly and daily maps return for meter codes 0x28
        /// and 0x2D.
        /// </summary>
        private int[] GCalCodes = new int[]
        { 4713,
            4714,
            4715,
            4743,
            4744,
            4745,
            4773,
            4774,
            4775
        };

        /// <summary>
        /// Passes the reader and connection straight to HeatSvtu. vers stays 1 and mb stays null
        /// until a handshake runs.
        /// </summary>
        public Svtu11TRP(System.Data.IDataReader myRead, Connect con) : base(myRead, con) { }

        /// <summary>
        /// Переводить код параметра у АРМ кода
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        protected int ConvertArcCode(ushort code)
        {
            // Maps meter codes to ARM codes for hourly snapshots. LoadProfileData skips any code
            // that returns -1. Codes 0x28 and 0x2D share one target, so either source of the
            // energy value lands under the same ARM code.
            switch (code)
            {
                case 0x02:
                    return 4740;
                case 0x0A:
                    return 4734;
                case 0x14:
                    return 4731;
                case 0x15:
                    return 4732;
                case 0x28:
                case 0x2D:
                    return 4745;
                case 0x46:
                    return 4082;
                case 0x47:
                    return 4083;
                case 0x49:
                    // 0x49 and 0x65 map only after HandShake has seen configuration variant 5.
                    // Otherwise they return -1 and are left out.
                    if (vers == 2)
                        return 4735;
                    return -1;
                case 0x65:
                    if (vers == 2)
                        return 4736;
                    return -1;
            }
            return -1;
        }

        protected int ConvertDayCode(ushort code)
        {
            // Same code set as ConvertArcCode, with daily targets. LoadArchiveData uses it and
            // skips codes that return -1.
            switch (code)
            {
                case 0x02:
                    return 4770;
                case 0x0A:
                    return 4764;
                case 0x14:
                    return 4761;
                case 0x15:
                    return 4762;
                case 0x28:
                case 0x2D:
                    return 4775;
                case 0x46:
                    return 4176;
                case 0x47:
                    return 4177;
                case 0x49:
                    if (vers == 2)
                        return 4765;
                    return -1;
                case 0x65:
                    if (vers == 2)
                        return 4766;
                    return -1;
            }
            return -1;
        }

        protected override int ConvertCurCode(ushort code)
        {
            // Same code set, with current-value targets. It is called outside this file through
            // the override.
            switch (code)
            {
                case 0x02:
                    return 4710;
                case 0x0A:
                    return 4704;
                case 0x14:
                    return 4701;
                case 0x15:
                    return 4702;
                case 0x28:
                case 0x2D:
                    return 4715;
                case 0x46:
                    return 4037;
                case 0x47:
                    return 4038;
                case 0x49:
                    if (vers == 2)
                        return 4705;
                    return -1;
                case 0x65:
                    if (vers == 2)
                        return 4706;
                    return -1;
            }
            return -1;
        }

        protected override double ConvertUnit(int code, double val)
        {
            // Array.IndexOf gives -1 when the code is absent, so only codes in GCalCodes are
            // scaled. For example, ARM code 4745 with value 10 becomes 2.388459, while 4740 with
            // value 10 stays 10.
            if (Array.IndexOf(GCalCodes, code) >= 0)
                return val * 0.2388459;
            return val;
        }

        /// <summary>
        /// Читання даних
        /// </summary>
        /// <param name="cmd">команда</param>
        /// <param name="param">параметри</param>
        /// <returns>МАС з результатом або null якщо без відповіді</returns>
        protected override byte[] ReadData(byte cmd, byte[] param, bool useDump_, bool isHT)
        {
            try
            {
                // With RS485, a 13-byte wrapper comes before the meter frame, and every frame
                // index below is offset by this amount.
                int sizeWIPH = 0;
                if (useRS485)
                    sizeWIPH = 13;
                int paramLen = 1; //Лічильник команди
                if (param != null) paramLen += param.Length;
                // Frame size is 4 header bytes, the counter, the command plus its parameters
                // (paramLen), and 2 CRC bytes. For cmd 0x11 with param {0x01}, paramLen is 2 and
                // the frame is 9 bytes, or 22 bytes with the wrapper.
                byte[] b = new byte[sizeWIPH + 7 + paramLen];
                //Заголовок
                b[sizeWIPH] = 0x44;
                b[sizeWIPH + 1] = (byte)(paramLen & 0xFF); //Довжина даних після цього
                b[sizeWIPH + 2] = (byte)((paramLen & 0xFF) >> 8);
                b[sizeWIPH + 3] = 0; //Номер відповіді
                //Запит
                PCnt++;
                // PCnt is incremented before each send so every request has a new counter. The
                // wrapper copies the same value at index 5.
                b[sizeWIPH + 4] = PCnt;
                b[sizeWIPH + 5] = cmd;
                for (int j = 1; j < paramLen; j++)
                    b[sizeWIPH + 5 + j] = param[j - 1];
                //Контрольна сума
                ushort CS = GetCRC16(b, sizeWIPH, paramLen + 5);
                b[sizeWIPH + paramLen + 5] = (byte)(CS & 0xFF);
                b[sizeWIPH + paramLen + 6] = (byte)(CS >> 8);
                // The wrapper is filled after the inner CRC, so that CRC is unaffected. Only the
                // 11 wrapper bytes go into the second CRC.
                if (useRS485)
                {
                    // A non-numeric nCall makes int.Parse throw. The catch below logs it, and
                    // ReadData returns null.
                    int nC = int.Parse(nCall);
                    b[0] = 0x52;
                    b[1] = 0x34;
                    b[2] = 0x38;
                    b[3] = 0x35;
                    // Inner frame length: 7 + paramLen, which is 9 in the example above.
                    b[4] = (byte)(7 + paramLen);
                    b[5] = PCnt;
                    b[6] = 0x21; //17 команда
                    // Only the low 16 bits of the number are sent, low byte first.
                    b[7] = (byte)(nC & 0xFF);
                    b[8] = (byte)((nC & 0xFF00) >> 8);
                    b[9] = 0;
                    b[10] = 0;

                    // CRC over wrapper bytes 0 to 10 (sizeWIPH - 2 = 11 bytes), stored in the last
                    // two wrapper bytes.
                    CS = GetCRC16(b, 0, sizeWIPH - 2);
                    b[11] = (byte)(CS & 0xFF);
                    b[12] = (byte)(CS >> 8);
                }
                comPort.Write(WriteTimeout, DelayHD, b);
                // Sends the same buffer three more times. Before each send, PCnt is incremented
                // and written at index 7.
                if (isHT)
                {
                    //Додаткові пакети щоб виконати команду поки на інших портах працюють
                    PCnt++;
                    b[7] = PCnt;
                    comPort.Write(WriteTimeout, DelayHD, b);
                    PCnt++;
                    b[7] = PCnt;
                    comPort.Write(WriteTimeout, DelayHD, b);
                    PCnt++;
                    b[7] = PCnt;
                    comPort.Write(WriteTimeout, DelayHD, b);
                }
                // A fixed 400 ms pause after writing, before the reply is read.
                System.Threading.Thread.Sleep(400);
                //Відповідь
                byte[] rH = new byte[5];
                comPort.Read(ReadTimeout, rH, rH.Length, useDump_);
                // The 5-byte reply header holds the body length little-endian in bytes 1 and 2,
                // and 2 more bytes are read after the body. For rH[1] = 0x10 and rH[2] = 0, 18
                // bytes are read and 16 are returned.
                byte[] r = new byte[rH[1] + (rH[2] << 8) + 2];
                comPort.Read(ReadTimeout, r, r.Length, useDump_);
                // A body of length zero means no data. Callers treat null as the end of a paging
                // loop.
                if (r.Length == 2)
                    return null;
                else
                {
                    byte[] bRes = new byte[r.Length - 2];
                    Array.Copy(r, 0, bRes, 0, r.Length - 2);
                    return bRes;
                }
            }
            catch (Exception e)
            {
                // Any failure, from the port, from parsing or from a bad length, is logged and
                // becomes null. A paging caller therefore stops as if the data had ended.
                WWErrors.ToConsole($"{CommonResource.logReadDataError.TrimEnd()} {e}");
            }
            return null;
        }

        /// <summary>
        /// Читання поточного значення
        /// </summary>
        /// <param name="cmd"></param>
        protected override void ReadCurrentVal(byte cmd)
        {
            // Fills HTCurent with one value per parameter code by asking for pages. Each request
            // passes the code to start from, so the loop stops only when ReadData returns null.
            HTCurent.Clear();
            LoadCurTime = DateTime.Now;
            ushort page = 0;
            for (; ; )
            {
                // Sub-command 0x02 plus the start code little-endian. The first request starts at
                // code 0.
                byte[] b = ReadData(cmd, new byte[] { 0x02, (byte)(page & 0xFF), (byte)(page >> 8) }, true, false);
                if (b != null)
                {
                    int pos = 0;
                    while (pos < b.Length)
                    {
                        // Header example: h = 0x100A gives type 2 (0x100A >> 11) and code 10
                        // (0x100A & 0x7FF), so the value is 4 bytes per DictDataLength.
                        UInt16 h = (UInt16)GetValue(1, b, pos, 2);//t=5, ofst=11, num=16
                        byte t = (byte)(h >> 11);
                        ushort t_ofst = (ushort)(h & 0x7FF);
                        //Визначення кількості байт для введеного типу
                        byte dl = DictDataLength[t];
                        // The string length is counted up to the zero byte. The terminator itself
                        // is skipped when pos advances.
                        if (dl == 0)
                        {//Для строкових типів
                            while (b[pos + 2 + dl] != 0)
                                dl++;
                        }
                        // GetValue reads the value for type t starting after the 2-byte header.
                        object val = GetValue(t, b, pos + 2, dl);
                        // Duplicates already stored are skipped.
                        if (!HTCurent.Contains(t_ofst))
                        {
                            // Codes 0x46 and 0x47 are cast to double and rounded to 2 decimals, so
                            // for these types GetValue must return a boxed double.
                            if (t_ofst == 0x46 || t_ofst == 0x47)
                                val = Math.Round((double)val, 2);
                            HTCurent.Add(t_ofst, val);
                        }
                        // Advances past header and value, plus 1 for a string terminator. For type
                        // 2 that is 6 bytes, and for a 5-character string it is 8.
                        pos += dl + 2 + (DictDataLength[t] == 0 ? 1 : 0);
                        // The next page starts one past the last code seen, after the increment
                        // below the loop.
                        page = t_ofst;
                    }
                    page++;
                }
                else
                    break;
            }
            // For variant 5 meters without a reported 0x65, 0x65 is derived as value(10) minus
            // value(0x49). Both are parsed from their string forms, so each must be numeric.
            if (vers == 2 && HTCurent.ContainsKey((ushort)10) && HTCurent.ContainsKey((ushort)0x49) && !HTCurent.ContainsKey((ushort)0x65))
                HTCurent.Add((ushort)0x65, double.Parse(HTCurent[(ushort)0x0A].ToString()) - double.Parse(HTCurent[(ushort)0x49].ToString()));
        }

        /// <summary>
        /// Читання поточного значення
        /// </summary>
        private void ReadCurrentValRS485()
        {
            // Modbus version of current reading. Each register read that returns null leaves its
            // code out of HTCurent.
            HTCurent.Clear();
            LoadCurTime = DateTime.Now;

            //Виконання поточного замірювання
            mb.writeRequest10(mb.Slave, 45000, 2, new ushort[] { 0, 0 }, 8);
            // Gives the meter 1 s to finish the measurement before the registers are read.
            System.Threading.Thread.Sleep(1000);

            var resp = mb.sendRequest(40004, 2, new Type[] { typeof(uint) });
            if (resp != null)
            {
                // Register 40004 holds seconds since 2000-01-01. It is stored as a DateTime under
                // 0x82, which GetTime reads.
                HTCurent.Add((ushort)0x82, new DateTime(2000, 1, 1).AddSeconds((uint)resp[0]));
                if (useDump) WWErrors.ToConsole($"Прочитано поточний параметр: id=130 val={((uint)resp[0]).ToString()}");
            }

            resp = mb.sendRequest(40006, 1, new Type[] { typeof(Int16) });
            if (resp != null)
            {
                // Registers 40006 and 40007 hold hundredths, so they are divided by 100 here. The
                // archive paths divide codes 20 and 21 later, when building SQL.
                HTCurent.Add((ushort)(0x14), (Int16)resp[0] / 100.0);
                if (useDump) WWErrors.ToConsole($"Прочитано поточний параметр: id=20 val={((Int16)resp[0]).ToString()}");
            }

            resp = mb.sendRequest(40007, 1, new Type[] { typeof(Int16) });
            if (resp != null)
            {
                HTCurent.Add((ushort)0x15, (Int16)resp[0] / 100.0);
                if (useDump) WWErrors.ToConsole($"Прочитано поточний параметр: id=21 val={((Int16)resp[0]).ToString()}");
            }

            resp = mb.sendRequest(40010, 4, new Type[] { typeof(double) });
            if (resp != null)
            {
                HTCurent.Add((ushort)0x02, (double)resp[0]);
                if (useDump) WWErrors.ToConsole($"Прочитано поточний параметр: id=2 val={((double)resp[0]).ToString()}");
            }

            resp = mb.sendRequest(40014, 4, new Type[] { typeof(double) });
            if (resp != null)
            {
                HTCurent.Add((ushort)0x0A, (double)resp[0]);
                if (useDump) WWErrors.ToConsole($"Прочитано поточний параметр: id=10 val={((double)resp[0]).ToString()}");
            }

            resp = mb.sendRequest(40018, 4, new Type[] { typeof(double) });
            // pwr stays 0 when 40018 can't be read, which triggers the fallback below.
            double pwr = 0;
            if (resp != null)
            {
                pwr = (double)resp[0];
                HTCurent.Add((ushort)0x28, (double)resp[0]);
                if (useDump) WWErrors.ToConsole($"Прочитано поточний параметр: id=40 val={((double)resp[0]).ToString()}");
            }

            // Register 40038 (code 0x2D) is read only when 0x28 is missing or zero. The two map to
            // the same ARM code, so only one of them is stored.
            if (pwr == 0)
            {
                resp = mb.sendRequest(40038, 4, new Type[] { typeof(double) });
                if (resp != null)
                {
                    HTCurent.Add((ushort)0x2D, (double)resp[0]);
                    if (useDump) WWErrors.ToConsole($"Прочитано поточний параметр: id=45 val={((double)resp[0]).ToString()}");
                }
            }
        }

        /// <summary>
        /// Встановлення зв'язку
        /// </summary>
        /// <param name="repeat"></param>
        public override void HandShake(int repeat)
        {
            // handshake stays false if all repeat attempts fail or repeat is 0 or less.
            handshake = false;
            ClearInputData();

            if (useRS485)
            {
                HandShakeRS485(repeat);
                return;
            }

            for (int i = 0; i < repeat; i++)
            {
                // Command 0x11 with 0x01. The first non-null reply ends the loop.
                byte[] ans = ReadData(0x11, new byte[] { 0x01 }, useDump, false);
                if (ans != null)
                {
                    string info = "";
                    // Reset for every reply, so a meter that is not variant 5 drops back to
                    // version 1.
                    vers = 1;
                    try
                    {
                        MeterSerial = (uint)GetValue(2, ans, 0, 4);
                        ushort conf = (ushort)GetValue(1, ans, 6, 2);
                        // conf bits 0 to 2 are the modification and bits 3 to 5 the variant. For
                        // conf = 0x2A, mod = 2 and confVar = 5, so vers becomes 2.
                        byte mod = (byte)(conf & 0x07);
                        byte confVar = (byte)((conf >> 3) & 0x07);

                        switch (confVar)
                        {
                            case 1:
                                info = mod == 0 ? "водолічильник з вимірюванням температури води (маса розраховується)" : "водолічильник без ТСП маса не розраховується, максимальна температура до 70°С.";
                                break;
                            case 2:
                                info = mod == 0 ? "теплолічильник на подачі з двома ТСП" : "теплолічильник на обратці з двома ТСП";
                                break;
                            case 4:
                                info = "двопоточний теплолічильник для відкритих систем";
                                break;
                            case 5:
                                info = "теплолічильник з контрольним водолічильником у зворотному напрямку";
                                // Only variant 5 switches on the 0x49 and 0x65 handling in the
                                // code maps.
                                vers = 2;
                                break;
                            default:
                                info = $"ConfigVar={confVar} ConfigMod={mod}";
                                break;
                        }
                    }
                    catch { }
                    // A parse error inside the try is swallowed. The serial is logged as it
                    // stands, without a description, and the handshake still counts as done.
                    WWErrors.ToConsole($"{CommonResource.logMeterSerial.TrimEnd()} {MeterSerial}{(info == "" ? "" : " (" + info + ")")}");
                    handshake = true;
                    return;
                }
            }
        }

        private void HandShakeRS485(int repeat)
        {
            byte mbCall;
            // If nCall isn't a valid byte, a message is logged and Modbus slave 1 is used.
            if (!byte.TryParse(nCall, out mbCall))
            {
                WWErrors.ToConsole(CommonResource.cNoCallWill1);
                mbCall = 1;
            }
            // A new client is created on every RS485 handshake, and every later RS485 read depends
            // on it.
            mb = new modbus(this)
            {
                Slave = mbCall
            };
            for (int i = 0; i < repeat; i++)
            {
                Type[] param = { typeof(uint), typeof(uint), typeof(ushort), typeof(ushort), typeof(ushort) };
                // Function 0x11-style request for 0x0007, decoded into five fields. The serial is
                // the second field.
                var resp = mb.SendFc11(0x0007, param);
                if (resp != null)
                {
                    try
                    {
                        // A cast failure is ignored, and the handshake is still marked done
                        // because a reply arrived.
                        MeterSerial = (uint)resp[1];
                        WWErrors.ToConsole(CommonResource.logMeterSerial + MeterSerial.ToString(), this);
                    }
                    catch { }
                    handshake = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Читання дати та часу на лічильнику
        /// </summary>
        /// <returns></returns>
        public override DateTime GetTime()
        {
            DateTime dTime;
            try
            {
                // Refreshes HTCurent through the matching transport. Command 0x13 is used on the
                // framed path.
                if (useRS485)
                    ReadCurrentValRS485();
                else
                    ReadCurrentVal(0x13);

                // The time must be a DateTime under code 0x82. A missing or differently typed
                // entry ends in the catch.
                object dTimeObj = HTCurent[(ushort)0x82];
                if (dTimeObj is DateTime)
                {
                    dTime = (DateTime)dTimeObj;
                }
                else
                {
                    throw new Exception();
                }
            }
            catch (Exception e)
            {
                // All failures, including the empty throw above, are wrapped with the device
                // caption and rethrown.
                throw WWErrors.CatchException(e, true, true, Capt + CommonResource.cGetTimeError);
            }
            return dTime;
        }

        /// <summary>
        /// Читання почасових даних
        /// </summary>
        public override void LoadProfileData()
        {
            try
            {
                // Last hour stored in the database for this device and port.
                DateTime LastDT = MeterDevice.GetLastPointProfilV2(IdDevice, PortID);
                WWErrors.ToConsole(CommonResource.logReadHourGr, this);
                WWErrors.ToConsole(CommonResource.logLastDateofData.TrimEnd() + " " + LastDT.ToString(MainVar.cDTime), this);
                // Steps back one hour so the stored hour is asked for again. Records equal to
                // LastDT are not added again.
                LastDT = LastDT.AddHours(-1);
                Hashtable HTArc = new Hashtable();
                byte countGapiv = 0;
                if (useRS485)
                {
                    LoadProfileDataRS485(LastDT, HTArc);
                    // The RS485 snapshot holds 6 values besides the time, so each hour needs at
                    // most 7 SQL slots.
                    countGapiv = 6;
                }
                else
                { //Опитування лічильника
                    int indOfst = 0;
                    ushort page = 0;
                    GraphTyepRec[] GTR = null;
                    //Читання номерів архівних змінних
                    for (; ; )
                    {
                        // Sub-command 0x01 with a start code pages through the list of archive
                        // variables. The loop ends on a null or short reply.
                        byte[] b = ReadData(0x1F, new byte[] { 0x01, (byte)(page & 0xFF), (byte)(page >> 8) }, true, false);
                        if (b != null && b.Length > 7)
                        {
                            // b[3] is the number of variables per archive record. GTR is sized
                            // from the first page only.
                            countGapiv = b[3];
                            if (GTR == null)
                                GTR = new GraphTyepRec[countGapiv];
                            // Records start after a 4-byte page header and are headers only, so
                            // each step is 2 bytes.
                            int pos = 4;
                            while (pos < b.Length)
                            {
                                UInt16 h = (UInt16)GetValue(1, b, pos, 2);//t=5, ofst=11, num=16
                                byte t = (byte)(h >> 11);
                                ushort t_ofst = (ushort)(h & 0x7FF);
                                //Визначення кількості байт для введеного типу
                                byte dl = DictDataLength[t];
                                if (dl == 0)
                                {//Для строкових типів
                                    while (b[pos + 2 + dl] != 0)
                                        dl++;
                                }
                                // An id equal to the previous entry's id is not stored again.
                                // Before the first entry, the comparison is against 0.
                                if (t_ofst != (indOfst > 0 ? GTR[indOfst - 1].id : 0))
                                {
                                    GTR[indOfst].id = t_ofst;
                                    GTR[indOfst].len = dl;
                                    GTR[indOfst].type = t;
                                    indOfst++;
                                }
                                pos += 2;
                                page = t_ofst;
                            }
                            page++;
                        }
                        else
                            break;
                    }

                    // No usable configuration page means records can't be parsed.
                    if (GTR == null)
                        throw new Exception(CommonResource.cReadProfileConfigError);

                    if (useDump)
                    {
                        WWErrors.ToConsole("Кількість змінних в архіві " + countGapiv.ToString() + "(" + GTR.Length.ToString() + ")", this);
                        string GrV = string.Empty;
                        foreach (var s in GTR)
                            GrV += " id=" + s.id.ToString();
                        WWErrors.ToConsole("Змінні в архіві:" + GrV);
                    }

                    //Цикл опитування лічильника
                    while (true)
                    {
                        // Stops once the next hour is in the future. For example, with LastDT
                        // 09:00 and now 09:40, nothing is requested.
                        if (LastDT.AddHours(1) > DateTime.Now)
                            break;
                        // Command 0x20 with 0x31 and the next hour as a 4-byte date requests
                        // archive records from that hour onward.
                        byte[] DA = DateToDateArr(LastDT.AddHours(1));
                        byte[] b = ReadData(0x20, new byte[] { 0x31, DA[0], DA[1], DA[2], DA[3] }, true, false);
                        // A null or short reply ends the loop, and whatever HTArc holds is still
                        // written.
                        if (b == null || b.Length <= 7)
                            break;
                        else
                        {
                            int pos = 0;
                            while (pos < b.Length)
                            {
                                // Each record is countGapiv values in GTR order, with sizes and
                                // types taken from the configuration read above.
                                Hashtable snap = new Hashtable();
                                for (int i = 0; i < countGapiv; i++)
                                {
                                    snap.Add(GTR[i].id, GetValue(GTR[i].type, b, pos, GTR[i].len));
                                    pos += GTR[i].len;
                                }
                                // Code 1 holds the record time. A record without a DateTime there
                                // is read but not stored.
                                object tObj = snap[(ushort)1];
                                if (tObj is DateTime)
                                {
                                    DateTime t = (DateTime)tObj;
                                    // The record equal to LastDT, which is the hour asked for
                                    // again, is skipped. LastDT moves forward so the next request
                                    // starts after this record.
                                    if (t != LastDT) HTArc.Add(t, snap);
                                    LastDT = t;
                                    if (useDump)
                                    {
                                        WWErrors.ToConsole("Отримано інтервал - " + LastDT.ToString(MainVar.cDTime), this);
                                    }
                                }
                            }
                        }
                    }
                }
                // One energy row plus up to countGapiv value rows per hour.
                queryResult = new string[(HTArc.Count) * (countGapiv + 1)];
                int ind = 0;
                foreach (DateTime key in HTArc.Keys)
                {
                    // For example, the 13:00 hour is written with zone 14.
                    int zone = key.Hour + 1; //Перехідемо на нумерацію зон з 1
                    double energ = 0;
                    // Energy is taken from code 40 (0x28). If that is missing or zero, code 45
                    // (0x2D) is used instead.
                    if (((Hashtable)HTArc[key]).ContainsKey((ushort)40))
                        energ = double.Parse(((Hashtable)HTArc[key])[(ushort)40].ToString());

                    if (energ == 0 && ((Hashtable)HTArc[key]).ContainsKey((ushort)45))
                        energ = double.Parse(((Hashtable)HTArc[key])[(ushort)45].ToString());
                    // ConvertArcCode(40) gives 4745, which is in GCalCodes, so ConvertUnit scales
                    // the energy.
                    int obisCode = ConvertArcCode(40);
                    energ = ConvertUnit(obisCode, energ);
                    queryResult[ind++] = MainVar.MakeExecSQL("AddToData", idFider +
                        ", '" + key.ToString(MainVar.cDTime) + "', " + energ.ToString("F5") +
                        ", 1, 1, 1, 29, 0, 255, 100, " + zone);
                }

                foreach (DateTime key in HTArc.Keys)
                {
                    Hashtable snap = (Hashtable)HTArc[key];
                    foreach (ushort code in snap.Keys)
                    {
                        if (code != 1)
                        {
                            // Codes the hourly map doesn't know, and 0x49 or 0x65 on version 1
                            // meters, return -1 and are skipped.
                            int obisCode = ConvertArcCode(code);
                            if (obisCode != -1)
                            {
                                double val = double.Parse(snap[code].ToString());
                                val = ConvertUnit(obisCode, val);
                                // Codes 20 and 21 are stored in hundredths. The RS485 snapshots
                                // keep them raw, so they are divided here.
                                if (code == 20 || code == 21)
                                    val /= 100;
                                if (code == 70 || code == 71)
                                    val = Math.Round(val, 2);
                                // Code 45 is written only when code 40 is absent or zero, matching
                                // the current-value fallback.
                                if (code != 45 || (!snap.ContainsKey((ushort)40) || double.Parse(snap[(ushort)40].ToString()) == 0))
                                {
                                    queryResult[ind++] = MainVar.MakeExecSQL("AddToData", idFider +
                                        ", '" + key.ToString(MainVar.cDTime) + "', " + val.ToString("F5") +
                                        ", 1, 1, " + obisCode + ", 7, 0, 255, 100, 0");
                                    // For variant 5 meters, a row for code 101 (0x65) is added,
                                    // computed as code 10 minus code 0x49.
                                    if (vers == 2 && code == (ushort)0x49 && snap.ContainsKey((ushort)10))
                                    {
                                        val = double.Parse(snap[(ushort)10].ToString()) - double.Parse(snap[(ushort)0x49].ToString());
                                        obisCode = ConvertArcCode(101);
                                        queryResult[ind++] = MainVar.MakeExecSQL("AddToData", idFider +
                                            ", '" + key.ToString(MainVar.cDTime) + "', " + val.ToString("F6") +
                                            ", 1, 1, " + obisCode + ", 7, 0, 255, 100, 0");
                                    }
                                }
                            }
                        }
                    }
                }
                // Runs the queued statements. GetGrOK is set only when at least one row was
                // queued.
                ExecSqls();
                if (ind > 0)
                    GetGrOK = true;
            }
            catch (Exception e)
            {
                throw WWErrors.CatchException(e, true, true, Capt + " : " + CommonResource.logReadDataError);
            }
        }

        /// <summary>
        /// LastDT is passed by value, so only HTArc carries results back. Each step writes the
        /// wanted time to register 45002 and reads back the record time the meter selected.
        /// </summary>
        private void LoadProfileDataRS485(DateTime LastDT, Hashtable HTArc)
        {
            for (; ; )
            {
                if (LastDT.AddHours(1) > DateTime.Now)
                    break;

                DateTime dZ = new DateTime(2000, 1, 1);
                // Seconds since 2000-01-01 are split into high and low 16-bit words for the two
                // registers.
                int secs = (int)((LastDT) - dZ).TotalSeconds;
                mb.writeRequest10(mb.Slave, 45002, 2, new ushort[] { (ushort)(secs >> 16), (ushort)(secs & 0xFFFF) }, 8);
                System.Threading.Thread.Sleep(1000);
                // If the read fails, dZ stays 2000-01-01, which is earlier than LastDT, so the
                // loop ends below.
                var resp = mb.sendRequest(45002, 2, new Type[] { typeof(uint) });
                if (resp != null)
                {
                    dZ = dZ.AddSeconds((uint)resp[0]);
                    if (useDump) WWErrors.ToConsole("Отримано інтервал - " + dZ.ToString(MainVar.cDTime), this);
                }
                // A record earlier than the requested time means there is nothing newer, so
                // reading stops.
                if (dZ < LastDT)
                    break;
                //Читання самого архіва
                Type[] rTypes = { typeof(ushort), typeof(float), typeof(float), typeof(ushort), typeof(ushort), typeof(float), typeof(float), typeof(float), typeof(float), typeof(float), typeof(float) };
                // 19 registers: one ushort, two floats, two ushorts and six floats (1 + 4 + 2 +
                // 12). Entries 0 and 6 to 9 are not used.
                resp = mb.sendRequest(41000, 19, rTypes);
                if (resp != null)
                {
                    // Entries 3 and 4 (codes 0x14 and 0x15) stay raw here. LoadProfileData divides
                    // them by 100.
                    Hashtable snap = new Hashtable()
                    {
                        { (ushort)1, dZ },
                        { (ushort)(0x02), (float)resp[1] },
                        { (ushort)(0x0A), (float)resp[2] },
                        { (ushort)(0x14), (ushort)resp[3] },
                        { (ushort)(0x15), (ushort)resp[4] },
                        { (ushort)(0x28), (float)resp[5] },
                        { (ushort)(0x2D), (float)resp[10] },
                    };
                    HTArc.Add(dZ, snap);
                }
                // The next request asks for the hour after the record actually returned.
                LastDT = dZ.AddHours(1);
            }
        }

        /// <summary>
        /// Читання добових значень
        /// </summary>
        public override void LoadArchiveData()
        {
            try
            {
                // Last stored daily date for this device and port.
                DateTime LastDT = MeterDevice.GetLastDataQualityParam(idDevice, PortID, 5);
                // Nothing is read if today's day is already stored.
                if (LastDT.Date >= DateTime.Today)
                {
                    WWErrors.ToConsole(CommonResource.cDailyReadNotNeed, LastDT.ToString(MainVar.cDTime));
                    return;
                }
                WWErrors.ToConsole($"{CommonResource.cReadDailyProfileFor} {LastDT.ToString(MainVar.cDT)} {CommonResource.cDateInDB} {LastDT.ToString(MainVar.cDTime)}");
                // Steps back one day so the stored day is asked for again. It is skipped when it
                // equals LastDT.
                LastDT = LastDT.AddDays(-1);
                Hashtable HTArc = new Hashtable();
                byte countGapiv = 0;
                if (useRS485)
                {
                    LoadArchiveDataRS485(LastDT, HTArc);
                    countGapiv = 6;
                }
                else
                { //Опитування лічильника
                    int indOfst = 0;
                    ushort page = 0;
                    GraphTyepRec[] GTR = null;
                    //Читання номерів архівних змінних
                    for (; ; )
                    {
                        // Same paging as in LoadProfileData but with sub-command 0x02. The loop
                        // continues only while the reply is longer than 6 bytes.
                        byte[] b = ReadData(0x1F, new byte[] { 0x02, (byte)(page & 0xFF), (byte)(page >> 8) }, true, false);
                        if (b != null && b.Length > 6)
                        {
                            countGapiv = b[3];
                            if (GTR == null)
                                GTR = new GraphTyepRec[countGapiv];
                            int pos = 4;
                            while (pos < b.Length)
                            {
                                UInt16 h = (UInt16)GetValue(1, b, pos, 2);//t=5, ofst=11, num=16
                                byte t = (byte)(h >> 11);
                                ushort t_ofst = (ushort)(h & 0x7FF);
                                //Визначення кількості байт для введеного типу
                                byte dl = DictDataLength[t];
                                if (dl == 0)
                                {//Для строкових типів
                                    while (b[pos + 2 + dl] != 0)
                                        dl++;
                                }
                                if (t_ofst != (indOfst > 0 ? GTR[indOfst - 1].id : 0))
                                {
                                    GTR[indOfst].id = t_ofst;
                                    GTR[indOfst].len = dl;
                                    GTR[indOfst].type = t;
                                    indOfst++;
                                }
                                pos += 2;
                                page = t_ofst;
                            }
                            page++;
                        }
                        else
                            break;
                    }

                    if (GTR == null)
                        throw new Exception(CommonResource.cReadProfileConfigError);

                    if (useDump)
                    {
                        WWErrors.ToConsole("Кількість змінних в архіві " + countGapiv.ToString() + "(" + GTR.Length.ToString() + ")", this);
                        string GrV = string.Empty;
                        foreach (var s in GTR)
                            GrV += " id=" + s.id.ToString();
                        WWErrors.ToConsole("Змінні в архіві:" + GrV);
                    }

                    //Цикл опитування лічильника
                    while (true)
                    {
                        // Stops once the next day would be in the future.
                        if (LastDT.AddDays(1) > DateTime.Now)
                            break;
                        byte[] DA = DateToDateArr(LastDT.AddDays(1));
                        // Sub-command 0x32 selects the daily archive, starting at the next day.
                        byte[] b = ReadData(0x20, new byte[] { 0x32, DA[0], DA[1], DA[2], DA[3] }, true, false);
                        // Only a null reply ends this loop. A short non-null reply is parsed like
                        // any other.
                        if (b == null)
                            break;
                        else
                        {
                            int pos = 0;
                            while (pos < b.Length)
                            {
                                Hashtable snap = new Hashtable();
                                for (int i = 0; i < countGapiv; i++)
                                {
                                    snap.Add(GTR[i].id, GetValue(GTR[i].type, b, pos, GTR[i].len));
                                    pos += GTR[i].len;
                                }
                                object tObj = snap[(ushort)1];
                                if (tObj is DateTime)
                                {
                                    DateTime t = (DateTime)tObj;
                                    if (t != LastDT) HTArc.Add(t, snap);
                                    LastDT = t;
                                    if (useDump)
                                    {
                                        WWErrors.ToConsole("Отримано інтервал - " + LastDT.ToString(MainVar.cDTime), this);
                                    }
                                }
                            }
                        }
                    }
                }
                // No separate energy row here. Energy goes out as codes 40 or 45 through
                // ConvertDayCode.
                queryResult = new string[(HTArc.Count) * (countGapiv + 1)];
                int ind = 0;
                foreach (DateTime key in HTArc.Keys)
                {
                    Hashtable snap = (Hashtable)HTArc[key];
                    foreach (ushort code in snap.Keys)
                    {
                        if (code != 1)
                        {
                            int obisCode = ConvertDayCode(code);
                            if (obisCode != -1)
                            {
                                double val = double.Parse(snap[code].ToString());
                                val = ConvertUnit(obisCode, val);
                                if (code == 20 || code == 21)
                                    val /= 100;
                                if (code == 70 || code == 71)
                                    val = Math.Round(val, 2);
                                // Code 45 is written only when code 40 is absent or zero.
                                if (code != 45 || (!snap.ContainsKey((ushort)40) || double.Parse(snap[(ushort)40].ToString()) == 0))
                                {
                                    queryResult[ind++] = MainVar.MakeExecSQL("AddToData", idFider +
                                        ", '" + key.ToString(MainVar.cDTime) + "', " + val.ToString("F5") +
                                        ", 1, 1, " + obisCode + ", 7, 0, 255, 100, 0");
                                    // For variant 5 meters, a derived daily row for code 101 is
                                    // added, computed as code 10 minus code 0x49.
                                    if (vers == 2 && code == (ushort)0x49 && snap.ContainsKey((ushort)10))
                                    {
                                        val = double.Parse(snap[(ushort)10].ToString()) - double.Parse(snap[(ushort)0x49].ToString());
                                        obisCode = ConvertDayCode(101);
                                        queryResult[ind++] = MainVar.MakeExecSQL("AddToData", idFider +
                                            ", '" + key.ToString(MainVar.cDTime) + "', " + val.ToString("F6") +
                                            ", 1, 1, " + obisCode + ", 7, 0, 255, 100, 0");
                                    }
                                }
                            }
                        }
                    }
                }
                ExecSqls();
                if (ind > 0)
                    GetGrOK = true;
            }
            catch (Exception e)
            {
                throw WWErrors.CatchException(e, true, true, Capt + " : " + CommonResource.logReadDataError);
            }
        }

        /// <summary>
        /// Daily version of the RS485 archive loop. It uses register 45004 and steps by whole days.
        /// </summary>
        private void LoadArchiveDataRS485(DateTime LastDT, Hashtable HTArc)
        {
            for (; ; )
            {
                if (LastDT.AddDays(1) > DateTime.Now)
                    break;

                DateTime dZ = new DateTime(2000, 1, 1);
                // LastDT.Date truncates to midnight before converting to seconds since 2000-01-01.
                int secs = (int)((LastDT.Date) - dZ).TotalSeconds;
                mb.writeRequest10(mb.Slave, 45004, 2, new ushort[] { (ushort)(secs >> 16), (ushort)(secs & 0xFFFF) }, 8);
                System.Threading.Thread.Sleep(1000);
                var resp = mb.sendRequest(45004, 2, new Type[] { typeof(uint) });
                if (resp != null)
                {
                    dZ = dZ.AddSeconds((uint)resp[0]);
                    if (useDump) WWErrors.ToConsole("Отримано інтервал - " + dZ.ToString(MainVar.cDTime), this);
                }
                // A returned day earlier than the requested one ends the loop.
                if (dZ < LastDT)
                    break;
                //Читання самого архіва
                Type[] rTypes = { typeof(ushort), typeof(float), typeof(float), typeof(ushort), typeof(ushort), typeof(float), typeof(float), typeof(float), typeof(float), typeof(float), typeof(float) };
                // Same 19-register layout and code mapping as the hourly RS485 archive.
                resp = mb.sendRequest(41000, 19, rTypes);
                if (resp != null)
                {
                    Hashtable snap = new Hashtable()
                    {
                        { (ushort)1, dZ },
                        { (ushort)(0x02), (float)resp[1] },
                        { (ushort)(0x0A), (float)resp[2] },
                        { (ushort)(0x14), (ushort)resp[3] },
                        { (ushort)(0x15), (ushort)resp[4] },
                        { (ushort)(0x28), (float)resp[5] },
                        { (ushort)(0x2D), (float)resp[10] },
                    };
                    HTArc.Add(dZ, snap);
                }
                // The next request asks for the day after the record actually returned.
                LastDT = dZ.AddDays(1);
            }
        }
    }
}
