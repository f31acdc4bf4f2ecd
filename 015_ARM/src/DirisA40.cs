/*
 * Polls a meter over Modbus and turns its register values into AddToData and AddToQuality SQL
 * calls, which are stored in queryResult and run by ExecSqls. The constructor builds one modbus
 * client from the call number and the optional MODBUS_MODE parameter. HandShake checks that the
 * device answers, LoadArchiveData reads five 32-bit counters and LoadEnergyParam reads 28
 * instantaneous values. Nothing is read from the device clock: GetTime returns local time, and
 * SetTime, LoadProfileData and LoadLogEventData do nothing. Failures in the two load methods are
 * wrapped by WWErrors.CatchException and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ARM
{
    public class DirisA40 : MeterDevice
    {
        /// <summary>
        /// The single Modbus client for this device, created once in the constructor and used by
        /// every request method.
        /// </summary>
        private readonly modbus mb;

        public DirisA40(IDataReader myRead, Connect con) : base(myRead, con)
        {
            // The call number must parse as a byte (0–255); anything non-numeric or above 255
            // falls back to slave address 255.
            if (!byte.TryParse(nCall, out byte addr))
            {
                WWErrors.ToConsole($"Неверный вызывной номер({nCall})!! Будет использован номер по умолчанию(255).", this);
                addr = 255;
            }

            // MBMode starts at 0 and an unparsable MODBUS_MODE also resets it to 0, so TCP mode is
            // used unless the parameter parses to a nonzero byte.
            byte MBMode = 0;
            if (MeterParam.ContainsKey("MODBUS_MODE"))
            {
                if (!byte.TryParse(MeterParam["MODBUS_MODE"].ToString(), out MBMode))
                    MBMode = 0;
            }

            mb = new modbus(this) { Slave = addr, useModbusTCP = MBMode == 0 };
        }

        /// <summary>
        /// Each pass of the loop is one attempt: a null reply or an exception moves on to the next
        /// pass, and success breaks out. With repeat = 2 and two failures, the checks are 2&gt;0,
        /// 1&gt;0 and 0&gt;0, leaving repeat at -1 and throwing. With repeat = 0 the method throws
        /// without sending anything.
        /// </summary>
        public override void HandShake(int repeat)
        {
            while (repeat-- > 0)
            {
                try
                {
                    // The reply only shows that the device answers; its value is not used.
                    var answ = mb.sendRequest(0xC55E, 2, typeof(UInt32));
                    if (answ == null)
                        continue;
                    // The serial comes from the configured meter number, not from the device. A
                    // non-numeric nMeter throws inside the try, so it counts as a failed attempt.
                    MeterSerial = ulong.Parse(nMeter);
                    handshake = true;
                }
                catch (Exception e)
                {
                    WWErrors.ToConsole(Capt + ": " + Properties.CommonResource.cConnectionError2, e);
                    continue;
                }
                break;
            }

            if (repeat < 0) throw new Exception(Properties.CommonResource.cHandshakeNikError);
        }

        public override DateTime GetTime()
        {
            return DateTime.Now;
        }

        public override void SetTime(DateTime newTime)
        {
        }

        public override void LoadProfileData()
        {
   
        }

        public override void LoadArchiveData()
        {
            WWErrors.ToConsole("Чтение показаний со счетчика ", this);

            bool GrP = false;
            try
            {
                // Ten registers decoded as five unsigned 32-bit values, so answ[0]..answ[4] line
                // up with the five entries of tNums below.
                Type[] dType = Enumerable.ToArray(Enumerable.Repeat<Type>(typeof(UInt32), 5));

                var answ = mb.sendRequest(0xC65C, 10, dType);
                if (answ == null)
                    throw new Exception("Ошибка чтения данных со счетчика: " + mb.modbusStatus);

                DateTime gen = DateTime.Now;

                // cur is gen passed through RoundToNearest with a step of meterInterval minutes;
                // it stamps the slot rows.
                DateTime cur = gen.RoundToNearest(new TimeSpan(0, meterInterval, 0));
                // sp is the 1-based slot of cur within the day: with meterInterval = 30 and cur =
                // 14:30 it is (870 / 30) + 1 = 30, and at midnight it is 1. meterInterval must be
                // nonzero, since it is a divisor here.
                int sp = ((cur.Hour * 60 + cur.Minute) / meterInterval) + 1;

                // Four stored values times at most three rows each gives the 12 entries; entries
                // that are not reached stay null.
                queryResult = new string[12];
                int q_count = 0;

                // The entry for reply position 2 is 0 and is skipped, so answ[2] produces no row.
                // The other positions map to the codes 1, 3, 2 and 4 written into each row.
                int[] tNums = new[] { 1, 3, 0, 2, 4 };
                for (int i = 0; i < 5; i++)
                {
                    if (tNums[i] == 0) continue;

                    double dataVal = (UInt32)answ[i];
                    queryResult[q_count++] = MainVar.MakeExecSQL("AddToData", $"{idFider}, '{gen.ToString(MainVar.cDTime)}', {dataVal.ToString("F5")}, 1, 1, {tNums[i]}, 8, 0, 255, 100, 0");
                    // Slot rows are added only when the reading was taken within five minutes of
                    // the boundary cur. Outside that window, only the gen-stamped row is written
                    // and GrP stays false.
                    if (Math.Abs((cur - gen).TotalMinutes) < 5)
                    {
                        queryResult[q_count++] = MainVar.MakeExecSQL("AddToData", $"{idFider}, '{cur.ToString(MainVar.cDTime)}', {dataVal.ToString("F5")}, 1, 1, {tNums[i]}, 30, 0, 255 ,100,{sp}");
                        GrP = true;
                        // The first slot of the day gets an extra row of the same kind as the gen
                        // row, but stamped with the boundary time cur.
                        if (sp == 1)
                        {
                            queryResult[q_count++] = MainVar.MakeExecSQL("AddToData", $"{idFider}, '{cur.ToString(MainVar.cDTime)}', {dataVal.ToString("F5")}, 1, 1, {tNums[i]}, 8, 0, 255 ,100,0");
                        }
                    }
                }

                ExecSqls();
                GetAuOK = true;
                // Both flags report whether slot rows were produced in this run.
                GetGrPOK = GrP;
                OnlyCurrent = GrP;
            }
            catch (Exception e)
            {
                string msg = Capt + ": Ошибка чтения показаний";
                throw WWErrors.CatchException(e, true, true, msg);
            }
        }
        /// <summary>
        /// One request of 56 registers fetches every value, and all rows share the timestamp gen.
        /// </summary>
        public override void LoadEnergyParam()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadEnergyParam, this);
            try
            {
                List<string> qrs = new List<string>();
                DateTime gen = DateTime.Now;

                Type[] dType = Enumerable.ToArray<Type>(Enumerable.Repeat(typeof(UInt32), 28));
                // Positions 12–14, 16–18 and 25–27 are decoded as signed; the casts below use the
                // same type for each position.
                dType[12] = dType[13] = dType[14] = dType[16] = dType[17] = dType[18] = dType[25] = dType[26] = dType[27] = typeof(Int32);


                var answ = mb.sendRequest(0xC550, 28 * 2, dType);

                // Each row divides the raw integer by a fixed scale of 100 or 1000, depending on
                // the position. For example, a raw 23015 divided by 100 is stored as 230.15.
                qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + gen.ToString(MainVar.cDTime) + "', " + ((UInt32)answ[4] / 100.0).ToString() + ",0,0,32,7,0, 255,0,0"));
                qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + gen.ToString(MainVar.cDTime) + "', " + ((UInt32)answ[5] / 100.0).ToString() + ",0,0,52,7,0, 255,0,0"));
                qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + gen.ToString(MainVar.cDTime) + "', " + ((UInt32)answ[6] / 100.0).ToString() + ",0,0,72,7,0, 255,0,0"));
                qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + gen.ToString(MainVar.cDTime) + "', " + ((UInt32)answ[8] / 1000.0).ToString() + ",0,0,31,7,0, 255,0,0"));
                qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + gen.ToString(MainVar.cDTime) + "', " + ((UInt32)answ[9] / 1000.0).ToString() + ",0,0,51,7,0, 255,0,0"));
                qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + gen.ToString(MainVar.cDTime) + "', " + ((UInt32)answ[10] / 1000.0).ToString() + ",0,0,71,7,0, 255,0,0"));
                qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + gen.ToString(MainVar.cDTime) + "', " + ((UInt32)answ[7] / 100.0).ToString() + ",0,0,14,7,0, 255,0,0"));
                qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + gen.ToString(MainVar.cDTime) + "', " + ((Int32)answ[16] / 100.0).ToString() + ",0,0,21,7,0, 255,0,0"));
                qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + gen.ToString(MainVar.cDTime) + "', " + ((Int32)answ[17] / 100.0).ToString() + ",0,0,41,7,0, 255,0,0"));
                qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + gen.ToString(MainVar.cDTime) + "', " + ((Int32)answ[18] / 100.0).ToString() + ",0,0,61,7,0, 255,0,0"));
                qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + gen.ToString(MainVar.cDTime) + "', " + ((UInt32)answ[22] / 100.0).ToString() + ",0,0,29,7,0, 255,0,0"));
                qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + gen.ToString(MainVar.cDTime) + "', " + ((UInt32)answ[23] / 100.0).ToString() + ",0,0,49,7,0, 255,0,0"));
                qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + gen.ToString(MainVar.cDTime) + "', " + ((UInt32)answ[24] / 100.0).ToString() + ",0,0,69,7,0, 255,0,0"));

                // Positions 12 and 13 go to AddToQuality under 334 and 335 rather than to
                // AddToData.
                qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + gen.ToString(MainVar.cDTime) + "'," + 334.ToString() + "," + ((Int32)answ[12] / 100.0).ToString()));
                qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + gen.ToString(MainVar.cDTime) + "'," + 335.ToString() + "," + ((Int32)answ[13] / 100.0).ToString()));

                // Positions 25–27 hold a signed value scaled by 1000. Its magnitude becomes an
                // angle in degrees and the sign is restored, so a raw -866 gives acos(0.866) ≈ 30
                // and is stored as -30. A magnitude above 1000 makes Math.Acos return NaN.
                double angleVal = Math.Acos(Math.Abs((Int32)answ[25]) / 1000.0) * 180 / Math.PI;
                angleVal = (Int32)answ[25] >= 0 ? angleVal : -angleVal;
                qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + gen.ToString(MainVar.cDTime) + "', " + angleVal.ToString() + ",0,0,81,7,40, 255,0,0"));
                angleVal = Math.Acos(Math.Abs((Int32)answ[26]) / 1000.0) * 180 / Math.PI;
                angleVal = (Int32)answ[26] >= 0 ? angleVal : -angleVal;
                qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + gen.ToString(MainVar.cDTime) + "', " + angleVal.ToString() + ",0,0,81,7,51, 255,0,0"));
                angleVal = Math.Acos(Math.Abs((Int32)answ[27]) / 1000.0) * 180 / Math.PI;
                angleVal = (Int32)answ[27] >= 0 ? angleVal : -angleVal;
                qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + gen.ToString(MainVar.cDTime) + "', " + angleVal.ToString() + ",0,0,81,7,62, 255,0,0"));


                // The 18 rows reach ExecSqls only after all of them are built, so an exception
                // while building them writes nothing.
                queryResult = qrs.ToArray();
                ExecSqls();
            }
            catch (Exception e)
            {
                string msg = Capt + Properties.CommonResource.logLoadEnergyParamError;
                throw WWErrors.CatchException(e, true, true, msg);
            }
        }

        public override void LoadLogEventData()
        {

        }
    }
}
