using System;
using System.Collections;
using System.Data;

namespace ARM
{
    public class Svtu10M5MXRP: HeatSvtu
    {
        int chnlCnt = 1;

        public Svtu10M5MXRP(IDataReader myRead, Connect con) : base(myRead, con)
        {
        }

        /// <summary>
        /// Maps an archive variable code to a program code, or -1 when unknown or when the meter
        /// has too few channels for it. Result depends on chnlCnt set by HandShake.
        /// </summary>
        protected int ConvertArcCode(ushort code)
        {
            switch (code)
            {
                case 2:     // Измеренные параметры Ti
                    return 4740;
                case 3:     // Измеренные параметры То
                    return 4741;
                case 4:     // Измеренные параметры P1
                    if (chnlCnt >= 2)
                        return 427;
                    else
                        return -1;
                case 5:     // Измеренные параметры P2
                    if (chnlCnt >= 2)
                        return 4268;
                    else
                        return -1;
                case 6:     // Измеренные параметры P31
                    if (chnlCnt >= 3)
                        return 428;
                    else
                        return -1;
                case 7:     // Измеренные параметры P32
                    if (chnlCnt >= 3)
                        return 4269;
                    else
                        return -1;
                case 8:     // Измеренные параметры P41
                    if (chnlCnt >= 4)
                        return 429;
                    else
                        return -1;
                case 9:     // Измеренные параметры P42
                    if (chnlCnt >= 4)
                        return 4270;
                    else
                        return -1;
                case 10:    // Измеренные параметры P51
                    if (chnlCnt >= 5)
                        return 430;
                    else
                        return -1;
                case 11:    // Измеренные параметры P52
                    if (chnlCnt >= 5)
                        return 4271;
                    else
                        return -1;
                case 15:    // Измеренные параметры T1
                    return 4734;
                case 16:    // Измеренные параметры T2
                    return 4735;
                case 17:    // Измеренные параметры T21
                    if (chnlCnt >= 2)
                        return 4274;
                    else
                        return -1;
                case 18:    // Измеренные параметры T22
                    if (chnlCnt >= 2)
                        return 4275;
                    else
                        return -1;
                case 19:    // Измеренные параметры T31
                    if (chnlCnt >= 3)
                        return 4276;
                    else
                        return -1;
                case 20:    // Измеренные параметры T32
                    if (chnlCnt >= 3)
                        return 4277;
                    else
                        return -1;
                case 21:    // Измеренные параметры T41
                    if (chnlCnt >= 4)
                        return 4278;
                    else
                        return -1;
                case 22:    // Измеренные параметры T42
                    if (chnlCnt >= 4)
                        return 4279;
                    else
                        return -1;
                case 23:    // Измеренные параметры T51
                    if (chnlCnt >= 5)
                        return 4280;
                    else
                        return -1;
                case 24:    // Измеренные параметры T52
                    if (chnlCnt >= 5)
                        return 4281;
                    else
                        return -1;
                case 30:    // Измеренные параметры Pi
                    return 4731;
                case 31:    // Измеренные параметры Po
                    return 4732;
                case 32:    // Измеренные параметры P3
                    return 433;
                case 33:    // Измеренные параметры P4
                    return 434;
                case 34:    // Измеренные параметры P5
                    return 435;
                case 35:    // Измеренные параметры P6
                    return 436;
                case 36:    // Измеренные параметры P7
                    return 437;
                case 37:    // Измеренные параметры P8
                    return 438;
                case 40:    // Измеренные параметры Pair
                    return 439;
                case 41:    // Измеренные параметры Pair8
                    return 440;
                case 45:    // Измеренные параметры tH1
                    return 441;
                case 46:    // Измеренные параметры tH2
                    return 442;
                case 50:    // Измеренные параметры ti
                    return 4745;
                case 51:    // Измеренные параметры to
                    return 4282;
                case 52:    // Измеренные параметры tГВС1
                    return 444;
                case 53:    // Измеренные параметры tГВС1х
                    return 4283;
                case 54:    // Измеренные параметры tГВС2
                    return 445;
                case 55:    // Измеренные параметры tГВС2х
                    return 4284;
                case 56:    // Измеренные параметры tГВС3
                    return 446;
                case 57:    // Измеренные параметры tГВС3х
                    return 4285;
                case 60:    // Измеренные параметры t1
                    return 463;
                case 61:    // Измеренные параметры t2
                    return 464;
                case 62:    // Измеренные параметры t3
                    return 465;
                case 63:    // Измеренные параметры t4
                    return 466;
                case 64:    // Измеренные параметры tвл1
                    return 467;
                case 65:    // Измеренные параметры tвл2
                    return 468;
                case 70:    // Измеренные параметры V1
                    return 447;
                case 71:    // Измеренные параметры V2
                    return 448;
                case 72:    // Измеренные параметры Mi,V3
                    return 449;
                case 73:    // Измеренные параметры Mo,V4
                    return 450;
                case 80:    // Измеренные параметры G1
                    return 453;
                case 81:    // Измеренные параметры G2
                    return 454;
                case 82:    // Измеренные параметры Gвл
                    return 455;
                case 83:    // Измеренные параметры Mвл
                    return 456;
                case 84:    // Измеренные параметры Mrейт
                    return 457;
                case 85:    // Измеренные параметры G3
                    return 458;
                case 86:    // Измеренные параметры G4
                    return 459;
                case 87:    // Измеренные параметры G5
                    return 460;
                case 88:    // Измеренные параметры Pпк
                    return 4286;
                case 90:    // Измеренные параметры Q1
                    return 451;
                case 91:    // Измеренные параметры Q2
                    return 452;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Maps a current-reading code to a program code or -1; these codes differ from the archive
        /// codes for the same parameter names.
        /// </summary>
        protected override int ConvertCurCode(ushort code)
        {
            switch (code)
            {
                case 2:     // Измеренные параметры Ti
                    return 4701;
                case 3:     // Измеренные параметры То
                    return 4702;
                case 4:     // Измеренные параметры P1
                    return 4103;
                case 5:     // Измеренные параметры P2
                    return 4104;
                case 6:     // Измеренные параметры P31
                    return 4105;
                case 7:     // Измеренные параметры P32
                    return 4106;
                case 8:     // Измеренные параметры P41
                    return 4107;
                case 9:     // Измеренные параметры P42
                    return 4108;
                case 15:    // Измеренные параметры T1
                    return 4707;
                case 16:    // Измеренные параметры T2
                    return 4708;
                case 17:    // Измеренные параметры T21
                    return 4111;
                case 18:    // Измеренные параметры T22
                    return 4112;
                case 25:    // Измеренные параметры T31
                    return 4113;
                case 26:    // Измеренные параметры T32
                    return 4114;
                case 27:    // Измеренные параметры T41
                    return 4710;
                case 28:    // Измеренные параметры T42
                    return 4711;
                case 29:    // Измеренные параметры T51
                    return 4704;
                case 30:    // Измеренные параметры T52
                    return 4705;
                case 35:    // Измеренные параметры V1
                    if (chnlCnt >= 2)
                        return 4117;
                    else
                        return -1;
                case 36:    // Измеренные параметры V2
                    if (chnlCnt >= 2)
                        return 4118;
                    else
                        return -1;
                case 37:    // Измеренные параметры M1 G1 Gвл
                    if (chnlCnt >= 2)
                        return 4119;
                    else
                        return -1;
                case 38:    // Измеренные параметры Q1 Pпк Gпк
                    if (chnlCnt >= 2)
                        return 4255;
                    else
                        return -1;
                case 39:    // Измеренные параметры M2 G2 Gотоп
                    if (chnlCnt >= 2)
                        return 4120;
                    else
                        return -1;
                case 40:    // Измеренные параметры Q2 Qотоп
                    if (chnlCnt >= 2)
                        return 4256;
                    else
                        return -1;
                case 45:    // Измеренные параметры V21
                    if (chnlCnt >= 3)
                        return 4121;
                    else
                        return -1;
                case 46:    // Измеренные параметры V22
                    if (chnlCnt >= 3)
                        return 4122;
                    else
                        return -1;
                case 47:    // Измеренные параметры M21 G21 Gвл1
                    if (chnlCnt >= 3)
                        return 4123;
                    else
                        return -1;
                case 48:    // Измеренные параметры Q21 Pпк1 Gпк1
                    if (chnlCnt >= 3)
                        return 4257;
                    else
                        return -1;
                case 49:    // Измеренные параметры M22 G22 Gотоп1
                    if (chnlCnt >= 3)
                        return 4124;
                    else
                        return -1;
                case 50:    // Измеренные параметры Q22 Qотоп1
                    if (chnlCnt >= 3)
                        return 4258;
                    else
                        return -1;
                case 55:    // Измеренные параметры V31
                    if (chnlCnt >= 4)
                        return 4125;
                    else
                        return -1;
                case 56:    // Измеренные параметры V32
                    if (chnlCnt >= 4)
                        return 4126;
                    else
                        return -1;
                case 57:    // Измеренные параметры M31 G31 Gвл2
                    if (chnlCnt >= 4)
                        return 4127;
                    else
                        return -1;
                case 58:    // Измеренные параметры Q31 Pпк2 Gпк2
                    if (chnlCnt >= 4)
                        return 4259;
                    else
                        return -1;
                case 59:    // Измеренные параметры M32 G32 Gотоп2
                    if (chnlCnt >= 4)
                        return 4128;
                    else
                        return -1;
                case 60:    // Измеренные параметры Q32 Qотоп2
                    if (chnlCnt >= 4)
                        return 4260;
                    else
                        return -1;
                case 65:    // Измеренные параметры V41
                    if (chnlCnt >= 5)
                        return 4129;
                    else
                        return -1;
                case 66:    // Измеренные параметры V42
                    if (chnlCnt >= 5)
                        return 4130;
                    else
                        return -1;
                case 67:    // Измеренные параметры M41 G41 Gвл3
                    if (chnlCnt >= 5)
                        return 4131;
                    else
                        return -1;
                case 68:    // Измеренные параметры Q41 Pпк3 Gпк3
                    if (chnlCnt >= 5)
                        return 4261;
                    else
                        return -1;
                case 69:    // Измеренные параметры M42 G42 Gотоп3
                    if (chnlCnt >= 5)
                        return 4132;
                    else
                        return -1;
                case 70:    // Измеренные параметры Q42 Qотоп3
                    if (chnlCnt >= 5)
                        return 4262;
                    else
                        return -1;
                case 80:    // Измеренные параметры ti
                    return 4715;
                case 81:    // Измеренные параметры Tвл
                    return 4263;
                case 82:    // Измеренные параметры to
                    return 4134;
                case 83:    // Измеренные параметры tГВС1
                    return 4264;
                case 84:    // Измеренные параметры tГВС1
                    return 4135;
                case 85:    // Измеренные параметры tГВС2
                    return 4265;
                case 86:    // Измеренные параметры tГВС1
                    return 4136;
                case 87:    // Измеренные параметры tГВС2
                    return 4266;
                case 90:    // Измеренные параметры Gi
                    return 4137;
                case 91:    // Измеренные параметры Go
                    return 4138;
                case 92:    // Измеренные параметры Gвл
                    return 4139;
                case 93:    // Измеренные параметры Gвл2
                    return 4140;
                case 100:   // Измеренные параметры Mi
                    return 4141;
                case 101:   // Измеренные параметры Mo
                    return 4142;
                case 102:   // Измеренные параметры Mвл
                    return 4143;
                case 103:   // Измеренные параметры Mвл2
                    return 4144;
                case 120:   // Измеренные параметры V1
                    return 4145;
                case 121:   // Измеренные параметры V2
                    return 4146;
                case 122:   // Измеренные параметры V3
                    return 4147;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Пересчет из единиц измерения прибора в единицы измерения программы
        /// </summary>
        /// <param name="code">Код параметра</param>
        /// <param name="val">Значение</param>
        /// <returns>Пересчитанное значение</returns>
        protected override double ConvertUnit(int code, double val)
        {
            // Codes 4745 and 4715 are the ti values of the archive and the current readings; only
            // they are rescaled, so 10 becomes 2.388459.
            if (code == 4745 || code == 4715)
                return val * 0.2388459;
            return val;
        }

        public override void SetConnectParameters()
        {
        }

        public override void HandShake(int repeat)
        {
            // Reset first so a missing reply leaves the handshake marked failed.
            handshake = false;
            ClearInputData();
            byte[] res = ReadData(17, new byte[1] { 0 }, useDump, false);

            if (res != null)
            {
                // A failed serial parse is ignored and the handshake still succeeds with the old
                // serial.
                try
                {
                    MeterSerial = (uint)GetValue(2, res, 0, 4);
                }
                catch
                {
                }

                // The channel count is byte 12 of the reply; zero is taken as one channel, so the
                // channel-gated codes stay off.
                chnlCnt = res[12] != 0 ? res[12] : 1;                

                WWErrors.ToConsole("Номер счетчика - " + MeterSerial.ToString());
                WWErrors.ToConsole("Количество каналов - " + chnlCnt.ToString());
                handshake = true;
            }
        }


        public override DateTime GetTime()
        {
            DateTime ret;

            try
            {
                // Request 19 is expected to fill HTCurent with the meter clock under code 126; any
                // other value type is reported as a read error.
                ReadCurrentVal(19);
                object objTime = HTCurent[(ushort)126];
                if (objTime is DateTime)
                    ret = (DateTime)objTime;
                else
                    throw new Exception();
            }
            catch (Exception e)
            {
                throw WWErrors.CatchException(e, true, true, this.Capt + ": Ошибка при считывании даты/времени счетчика");
            }

            return ret;
        }


        public override void LoadProfileData()
        {
            try
            {
                DateTime dt = MeterDevice.GetLastPointProfilV2(this.IdDevice, this.PortID);
                WWErrors.ToConsole("Чтение часового графика", this);
                WWErrors.ToConsole("Дата последних данных " + dt.ToString(MainVar.cDTime), this);

                // Starting one hour before the last stored point makes the loop ask again for that
                // hour first, because each request is for dt plus one hour.
                dt = dt.AddHours(-1);

                byte vars = 0;          // Кол-во переменных в архиве
                int i = 0;              // Текущий счетчик переменных
                ushort nextcode = 0;    // Код следующей переменной
                ushort lastcode = 0;    // Код последней прочитанной переменной
                GraphTyepRec[] vartype = null;  // Типы переменных

                // Чтение заголовка архива
                while (true)
                {
                    // Header request: the second and third bytes are the variable code to start
                    // from, low byte first.
                    byte[] data = ReadData((byte)31, new byte[] { 1, (byte)(nextcode & 0xff), (byte)(nextcode >> 8) }, true, false);
                    // A reply of eight bytes or less holds no variable descriptors and ends the
                    // header read.
                    if (data == null || data.Length <= 8)
                        break;

                    vars = data[3];

                    // The array is sized from the count in the first header reply only; a later
                    // reply with more descriptors than that would overrun it.
                    if (vartype == null)
                        vartype = new GraphTyepRec[vars];

                    // Each descriptor is four bytes: length, a two-byte code in little-endian
                    // order, then the type.
                    for (int j = 4; j < data.Length; j += 4)
                    {
                        ushort code = BitConverter.ToUInt16(data, j + 1); // Код cледующей переменной
                        // A code equal to the one before is a repeat and is skipped, so no
                        // variable is listed twice.
                        if (code != lastcode)
                        {
                            vartype[i].id = code;
                            vartype[i].len = data[j]; // Длина значения в байтах
                            vartype[i].type = data[j + 3]; // Тип значения
                            ++i;
                        }
                        nextcode = code;
                        lastcode = code;
                    }
                    // The next request starts one past the last code seen, so pages follow on
                    // without overlap.
                    nextcode++;
                }

                // Without at least one header reply the record layout is unknown and the archive
                // cannot be parsed.
                if (vartype == null)
                    throw new Exception("Ошибка чтения заголовка архива");

                if (useDump)
                    WWErrors.ToConsole("Количество переменных в архиве " + vars.ToString() + "(" + vartype.Length.ToString() + ")", this);

                Hashtable htInt = new Hashtable();

                while (true)
                {
                    // Stops before asking for an hour that has not yet ended.
                    if (dt.AddHours(1) > DateTime.Now)   // Нет новых данных
                        break;

                    byte[] dts = DateToDateArr(dt.AddHours(1));    // Дата и время на начало часа

                    // Archive request for records starting at the hour encoded in dts.
                    byte[] data = ReadData((byte)32, new byte[] { 1, 0x00, 0xFF, 0xFF, 0xFF, 0xFF, dts[0], dts[1], dts[2], dts[3] }, true, false);

                    if (data == null)   //Нет ответа счетчика или ошибка обмена
                        break;

                    // A two-byte reply means an empty interval; the hour is skipped so the loop
                    // still moves forward.
                    if (data.Length == 2)   // Нет данных за интервал
                    {
                        dt = dt.AddHours(1);
                        continue;
                    }

                    // One reply may hold several records back to back; each is read as vars fields
                    // in header order from offset 2.
                    DateTime prevDt = dt;
                    for (i = 2; i < data.Length;)
                    {
                        Hashtable ht = new Hashtable();

                        for (int j = 0; j < vars; ++j)
                        {
                            // Hashtable.Add throws if the header listed the same code twice in a
                            // record, which aborts the whole read.
                            ht.Add(vartype[j].id, GetValue(vartype[j].type, data, i, vartype[j].len));
                            i += vartype[j].len;
                        }

                        object obj = ht[(ushort)1];
                        DateTime lastDT;
                        if (obj is DateTime)
                        {
                            lastDT = (DateTime)obj;
                        }
                        else
                        {
                            // Without a valid time stamp the record is dropped and the cursor
                            // moves forward an hour so the loop cannot stall.
                            dt = dt.AddHours(1);
                            continue;
                        }

                        // A record stamped with the current cursor is the already stored hour and
                        // is skipped; a second record with the same later stamp makes Add throw.
                        if (lastDT != dt)
                            htInt.Add(lastDT, ht);

                        // The cursor jumps to the last record's time so the next request follows
                        // on from the newest interval read.
                        dt = lastDT;

                        if (useDump)
                            WWErrors.ToConsole("Прочитан интервал - " + dt.ToString(MainVar.cDTime), this);
                    }
                    // A reply that moves the cursor no further (a repeated record) ends the read.
                    if (dt <= prevDt)
                        break;
                }


                // The array holds one row per interval for each archive variable, which covers the
                // code-50 rows plus the converted codes; the code-1 time field takes a slot but
                // never fills one, so some slots stay null.
                queryResult = new string[htInt.Count * vars];
                i = 0;

                foreach (DateTime key in htInt.Keys)
                {
                    // Stops the whole code-50 pass at the first interval that lacks it, so
                    // intervals after it get no such row even if they hold the value.
                    if (!((Hashtable)htInt[key]).ContainsKey((ushort)50))
                        break;

                    // Hour is written one-based: an interval keyed 13:00 goes in as hour 14.
                    int hour = key.Hour + 1;

                    // Values are parsed back from their string form, so they depend on the
                    // formatting of whatever GetValue returned and on the current culture.
                    double value = double.Parse(((Hashtable)htInt[key])[(ushort)50].ToString());
                    // The code-50 archive value is converted with the factor of program code 4745,
                    // the code ConvertArcCode gives for 50; for example 100 becomes 23.88459.
                    value = ConvertUnit(4745, value);

                    queryResult[i++] = MainVar.MakeExecSQL("AddToData", idFider.ToString()
                                                   + ", '" + key.ToString(MainVar.cDTime) + "'"
                                                   + ", " + value.ToString("F5")
                                                   + ", 1"
                                                   + ", 1"
                                                   + ", 1"
                                                   + ", 29"
                                                   + ", 0"
                                                   + ", 255"
                                                   + ", 100"
                                                   + ", " + hour.ToString());
                }

                foreach (DateTime key in htInt.Keys)
                {
                    Hashtable h = (Hashtable)htInt[key];

                    foreach (ushort c in h.Keys)
                    {
                        // Code 1 is the interval time stamp used as the table key, not a reading.
                        if (c == 1)
                            continue;

                        // Codes that map to -1, including channel-gated codes beyond chnlCnt, are
                        // not stored.
                        int code = ConvertArcCode(c);
                        if (code != -1)
                        {
                            double val = double.Parse(h[c].ToString());

                            val = ConvertUnit(code, val);

                            // Archive codes 30 to 46 come in hundredths: a raw 1234 is stored as
                            // 12.34. The division follows ConvertUnit, which leaves these codes
                            // unchanged.
                            if ((c >= 30) && (c <= 46))
                                val = val / 100;

                            // Archive codes 70 to 88 come in thousandths: a raw 5000 is stored as
                            // 5.
                            if ((c >= 70) && (c <= 88))
                                val = val / 1000;

                            queryResult[i++] = MainVar.MakeExecSQL("AddToData", idFider.ToString()
                                                           + ", '" + key.ToString(MainVar.cDTime) + "'"
                                                           + ", " + val.ToString("F5")
                                                           + ", 1"
                                                           + ", 1"
                                                           + ", " + code.ToString()
                                                           + ", 7"
                                                           + ", 0"
                                                           + ", 255"
                                                           + ", 100"
                                                           + ", 0");
                        }
                    }
                }

                ExecSqls();

                // i counts every row built, including code-50 rows, so any read interval marks the
                // graph as read.
                if (i > 0)
                    GetGrOK = true;
            }
            catch (Exception e)
            {
                throw WWErrors.CatchException(e, true, true, this.Capt + ": Ошибка при считывании графика");
            }
        }
    }
}
