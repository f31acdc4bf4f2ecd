/*
 * Driver for a meter polled over Modbus through a `modbus` helper bound to the slave address taken
 * from the record's CallNum field. HandShake reads the serial-number register and retries until it
 * succeeds or the attempts run out. LoadProfileData and LoadEnergyParam each read register blocks
 * and scale the raw integers by 1/1000. They turn the values into AddToData or AddToQuality SQL
 * calls, store them in queryResult and hand them to ExecSqls in one batch. The meter clock is
 * never used: GetTime returns the computer's time and SetTime does nothing, while the archive and
 * event loads are empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.Data;


namespace ARM
{
    public class FRER_NANO5H : MeterDevice
    {
        /// <summary>
        /// Created once in the constructor; every request in this class goes through it, so all
        /// reads use the same slave address.
        /// </summary>
        readonly modbus mb;

        public FRER_NANO5H(IDataReader myRead, Connect con) : base(myRead, con)
        {
            // CallNum must fit in a byte, 0 to 255; a value such as "300" or an empty field fails
            // the parse and falls back to slave 1 after a console warning.
            if (!byte.TryParse(myRead["CallNum"].ToString(), out byte tmpSlave))
            {
                WWErrors.ToConsole("Не вірно вказано логічний номер (" + myRead["CallNum"].ToString() + ")!!! Буде використано номер за замовчуванням (1).", this);
                tmpSlave = 1;
            }
            mb = new modbus(this) { Slave = tmpSlave };
            useTimeRequest = false;
        }

        #region Реализация функций


        /// <summary>
        /// Вызов начинающий обмен данными
        /// </summary>
        public override void HandShake(int repeat)
        {
            // The post-decrement leaves repeat at -1 only when every attempt fails: with repeat =
            // 3 and three failures the fourth check sees 0 and leaves repeat at -1, while a
            // success on the third try breaks with repeat = 0; repeat = 0 on entry throws without
            // sending anything.
            while (repeat-- > 0)
            {
                try
                {
                    // Reads 2 registers from address 286 as one uint; a null reply skips the
                    // success lines and goes to the next attempt.
                    if (mb.sendRequest(286, 2, new Type[] { typeof(uint) }) == null) continue;//зчитаємо серійний номер
                    // A parse failure of nMeter lands in the catch below and counts as a failed
                    // attempt, just like a transport error.
                    MeterSerial = ulong.Parse(nMeter);//зчитало успішно
                    handshake = true;
                }
                catch (Exception e)
                {
                    WWErrors.ToConsole(Capt + ": " + Properties.CommonResource.cConnectionError2, e);
                    continue;
                }
                break;
            }
            // Reached with a negative counter only when the loop ran out, so the exception marks
            // that no attempt succeeded.
            if (repeat < 0) throw new Exception(Properties.CommonResource.cHandshakeNikError);
        }

        /// <summary>
        /// Returns the local clock rather than asking the meter, so the time compared with it
        /// always matches the computer.
        /// </summary>
        public override DateTime GetTime()
        {
            return DateTime.Now;
        }

        public override void SetTime(DateTime newTime)
        { }

        /// <summary>
        /// Опрос часового среза
        /// </summary>
        public override void LoadProfileData()
        {
            WWErrors.ToConsole("Читання показань з лічильника", this);
            bool writeGrP = false;
            try
            {
                ArrayList uT = new ArrayList();
                Type[] tmpPTypes = Enumerable.Repeat(typeof(long), 4).ToArray();
                // 16 registers from 428 are decoded as four 64-bit longs, four registers each; a
                // null reply aborts the whole read before anything is queued.
                object[] readData0x04 = mb.sendRequest(428, 16, tmpPTypes);//читаем все показания
                if (readData0x04 == null) throw new Exception("Помилка читання даних з лічильника: " + mb.modbusStatus);
                uT.AddRange(readData0x04);

                DateTime now = DateTime.Now;
                // Rounds to the nearest interval boundary, which can lie ahead of now: with
                // meterInterval = 30, 23:58 rounds to 00:00 of the next day.
                DateTime nTrH = now.RoundToNearest(new TimeSpan(0, meterInterval, 0));
                // Interval number within the day, counted from 1: at 10:00 with a 30-minute
                // interval this gives 600/30 + 1 = 21, and midnight gives 1.
                int DblAtPeriod = (nTrH.Hour * 60 + nTrH.Minute) / meterInterval + 1;
                // Sized for up to three rows per value (12); any unused slots are left null.
                queryResult = new string[4 * 3 + 3];
                int j = 0;
                // Maps the register order to the index written into the row, so the second and
                // third values swap places.
                int[] ki = { 1, 3, 2, 4 };
                for (int i = 0; i < 4; i++)
                {
                    // Negative readings are skipped entirely, with no row for the current time or
                    // the boundary.
                    if ((long)uT[i] >= 0)
                    {
                        double val = (long)uT[i] / 1000d;
                        queryResult[j++] = MainVar.MakeExecSQL("AddToData",
                                               idFider.ToString() + ", '" + now.ToString(MainVar.cDTime) + "', " + val.ToString("F5") + ", 1, 1, " + ki[i] + ", 8, 0, 255, 100, 0");
                        // Boundary rows are added only when the poll is within 5 minutes of the
                        // rounded boundary, so polls in mid-interval store only the code-8 row at
                        // the current time.
                        if (Math.Abs((nTrH - now).TotalMinutes) < 5)
                        {
                            queryResult[j++] = MainVar.MakeExecSQL("AddToData",
                                               idFider.ToString() + ", '" + nTrH.ToString(MainVar.cDTime) + "', " + val.ToString("F5") + ", 1, 1, " + ki[i] + ", 30, 0, 255 ,100," + DblAtPeriod);
                            writeGrP = true;
                            // At period 1 the boundary is midnight, so a code-8 row is also
                            // written stamped exactly at 00:00.
                            if (DblAtPeriod == 1)
                            {
                                queryResult[j++] = MainVar.MakeExecSQL("AddToData",
                                               idFider.ToString() + ", '" + nTrH.ToString(MainVar.cDTime) + "', " + val.ToString("F5") + ", 1, 1, " + ki[i] + ", 8, 0, 255 ,100,0");
                            }
                        }
                    }
                }
                ExecSqls();
                GetAuOK = true;
                // Both flags are true only if at least one non-negative value was near a boundary.
                GetGrPOK = writeGrP;
                OnlyCurrent = writeGrP;
            }
            catch (Exception e)
            {
                string otherMes = Capt + ": Помилка читання показань";
                throw WWErrors.CatchException(e, true, true, otherMes);
            }
        }

        public override void LoadArchiveData()
        {
        }

        public override void LoadEnergyParam()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadEnergyParam, this);  // @"Читання параметрів якості";
            try
            {
                List<string> tmparh = new List<string>();
                DateTime now = DateTime.Now;

                // Each int covers two registers, so the count asked for is always twice the number
                // of values; every block is scaled by 1/1000 like the others.
                object[] res = mb.sendRequest(268, 8, Enumerable.Repeat(typeof(int), 4).ToArray());//напруга
                // All rows share one timestamp, taken before the first read, so one poll forms a
                // single snapshot however long the reads take.
                tmparh.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + now.ToString(MainVar.cDTime) + "'," + 8 + "," + ((int)res[0] / 1000d)));
                tmparh.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + now.ToString(MainVar.cDTime) + "'," + 9 + "," + ((int)res[1] / 1000d)));
                tmparh.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + now.ToString(MainVar.cDTime) + "'," + 10 + "," + ((int)res[2] / 1000d)));
                tmparh.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + now.ToString(MainVar.cDTime) + "'," + 7 + "," + ((int)res[3] / 1000d)));

                res = mb.sendRequest(256, 6, Enumerable.Repeat(typeof(int), 3).ToArray());
                tmparh.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + now.ToString(MainVar.cDTime) + "'," + 11 + "," + ((int)res[0] / 1000d)));
                tmparh.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + now.ToString(MainVar.cDTime) + "'," + 12 + "," + ((int)res[1] / 1000d)));
                tmparh.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + now.ToString(MainVar.cDTime) + "'," + 13 + "," + ((int)res[2] / 1000d)));

                res = mb.sendRequest(324, 18, Enumerable.Repeat(typeof(int), 9).ToArray());//струм
                tmparh.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + now.ToString(MainVar.cDTime) + "'," + 1 + "," + ((int)res[0] / 1000d)));
                tmparh.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + now.ToString(MainVar.cDTime) + "'," + 2 + "," + ((int)res[1] / 1000d)));
                tmparh.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + now.ToString(MainVar.cDTime) + "'," + 3 + "," + ((int)res[2] / 1000d)));
                tmparh.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + now.ToString(MainVar.cDTime) + "'," + 19 + "," + ((int)res[3] / 1000d)));
                tmparh.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + now.ToString(MainVar.cDTime) + "'," + 20 + "," + ((int)res[4] / 1000d)));
                tmparh.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + now.ToString(MainVar.cDTime) + "'," + 21 + "," + ((int)res[5] / 1000d)));
                tmparh.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + now.ToString(MainVar.cDTime) + "'," + 4 + "," + ((int)res[6] / 1000d)));
                tmparh.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + now.ToString(MainVar.cDTime) + "'," + 5 + "," + ((int)res[7] / 1000d)));
                tmparh.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + now.ToString(MainVar.cDTime) + "'," + 6 + "," + ((int)res[8] / 1000d)));

                res = mb.sendRequest(276, 4, Enumerable.Repeat(typeof(int), 2).ToArray());//кут сдвиг
                tmparh.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + now.ToString(MainVar.cDTime) + "'," + 22 + "," + ((int)res[0] / 1000d)));
                tmparh.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + now.ToString(MainVar.cDTime) + "'," + 23 + "," + ((int)res[1] / 1000d)));

                res = mb.sendRequest(322, 2, Enumerable.Repeat(typeof(int), 1).ToArray());//частота
                tmparh.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + now.ToString(MainVar.cDTime) + "'," + 24 + "," + ((int)res[0] / 1000d)));

                res = mb.sendRequest(280, 2, Enumerable.Repeat(typeof(int), 1).ToArray());//Вимірювання температури
                tmparh.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + now.ToString(MainVar.cDTime) + "'," + 25 + "," + ((int)res[0] / 1000d)));

                res = mb.sendRequest(406, 6, Enumerable.Repeat(typeof(int), 3).ToArray());//активная энергия
                tmparh.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + now.ToString(MainVar.cDTime) + "'," + 14 + "," + ((int)res[0] / 1000d)));
                tmparh.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + now.ToString(MainVar.cDTime) + "'," + 15 + "," + ((int)res[1] / 1000d)));
                tmparh.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + now.ToString(MainVar.cDTime) + "'," + 16 + "," + ((int)res[2] / 1000d)));
                // Any failed read before this point throws, so nothing is executed and none of the
                // rows from this poll are written.
                queryResult = tmparh.ToArray();
                ExecSqls();
            }
            catch (Exception e)
            {
                // Wraps any read or SQL failure with the device caption and rethrows it to the
                // caller.
                string otherMes = Capt + Properties.CommonResource.logLoadEnergyParamError; //"Помилка читання параметрів якості";
                throw WWErrors.CatchException(e, true, true, otherMes);
            }
        }

        public override void LoadLogEventData()
        {
        }
        #endregion
    }
}
