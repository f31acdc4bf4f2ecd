/*
 * Reads a Modbus meter's four energy registers and its electrical parameters and stores them
 * through AddToData and AddToQuality statements. HandShake retries a two-register holding read
 * and, on success, records the configured meter number as MeterSerial. LoadProfileData reads four
 * floats starting at input register 72, writes the non-negative ones as current readings, and adds
 * interval readings near an interval boundary. LoadEnergyParam reads seven blocks of
 * input-register floats and maps each value to a quality code, scaling some by 1/1000. Statements
 * go through the inherited queryResult and ExecSqls, and time comes from the local clock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ARM.Properties;

namespace ARM
{
    public class LE03MQ : MeterDevice
    {
        private readonly modbus mb;

        public LE03MQ(IDataReader myRead, Connect con) : base(myRead, con)
        {
            byte id;
            // An nCall that does not parse as a byte is logged, and slave address 0 is used
            // instead.
            if (!byte.TryParse(nCall, out id))
            {
                WWErrors.ToConsole(CommonResource.cNoCallWill1, this);
                id = 0;
            }

            mb = new modbus(this) { Slave = id };
        }

        public override void HandShake(int repeat)
        {
            // repeat ends at -1 only after every attempt failed; for example, two attempts that
            // both fail leave it at -1, while a success breaks out at 0 or above.
            while (repeat-- > 0)
            {
                try
                {
                    // Function 3, register 42, two registers read as one uint; a non-null reply
                    // counts as contact.
                    object[] res = mb.sendRequest(3, 42, 2, typeof(uint));

                    if (res == null)
                        continue;

                    // MeterSerial is parsed from the configured nMeter. A non-numeric value
                    // throws, is logged by the catch below and counts as a failed attempt.
                    MeterSerial = ulong.Parse(nMeter);
                    WWErrors.ToConsole(CommonResource.logMeterSerial + MeterSerial.ToString(), this);
                    handshake = true;
                    break;
                }
                catch (Exception ex)
                {
                    WWErrors.ToConsole(Capt + ": " + CommonResource.cConnectionError2, ex);
                }
            }
            // Passing 0 throws without any exchange with the device.
            if (repeat == -1)
                throw new Exception(CommonResource.cHandshakeNikError);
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
            WWErrors.ToConsole("Чтение показаний со счетчика ", this);

            bool grExist = false;
            try
            {
                // code[i] is the data code stored for vals[i].
                int[] code = new int[] { 1, 2, 3, 4 };

                Type[] types = Enumerable.Repeat(typeof(float), 4).ToArray();
                // Function 4 from input register 72, eight registers decoded as four floats of two
                // registers each.
                object[] vals = mb.sendRequest(4, 72, 8, types);
                if (vals == null)
                    throw new Exception("Ошибка чтения данных со счетчика: " + mb.modbusStatus);

                // dt is taken after the read, so current rows carry the time the values arrived.
                DateTime dt = DateTime.Now;
                DateTime tDt = dt.RoundToNearest(new TimeSpan(0, meterInterval, 0));
                int iHalfHour = (tDt.Hour * 60 + tDt.Minute) / meterInterval + 1;

                // Each value yields at most three rows (current, interval and the extra
                // first-interval current row), so 4 × 3 = 12 slots; when fewer are built, the
                // remaining slots stay null.
                this.queryResult = new string[12];
                int queryCount = 0;
                for (int i = 0; i < 4; i++)
                {
                    // A negative reading is skipped entirely, so neither a current nor an interval
                    // row is written for that code.
                    if ((float)vals[i] < 0)
                        continue;

                    // The float is widened to double and formatted with F5, e.g. 1234.5 becomes
                    // 1234.50000.
                    double tEnergy = (float)vals[i];

                    this.queryResult[queryCount++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" +
                        dt.ToString(MainVar.cDTime) + "', " + tEnergy.ToString("F5") + ", 1, 1, " + code[i] + ", 8, 0, 255, 100, 0");

                    // The check is against the rounded boundary tDt. With a 30-minute interval and
                    // tDt 00:00, iHalfHour is 0 / 30 + 1 = 1, which adds the extra current row at
                    // tDt.
                    if (Math.Abs((tDt - dt).TotalMinutes) < 5)
                    {
                        this.queryResult[queryCount++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" +
                            tDt.ToString(MainVar.cDTime) + "', " + tEnergy.ToString("F5") + ", 1, 1, " + code[i] + ", 30, 0, 255 ,100," + iHalfHour);

                        grExist = true;

                        if (iHalfHour == 1)
                            this.queryResult[queryCount++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" +
                                tDt.ToString(MainVar.cDTime) + "', " + tEnergy.ToString("F5") + ", 1, 1, " + code[i] + ", 8, 0, 255 ,100,0");
                    }
                }

                ExecSqls();

                // grExist is true if at least one non-negative value fell near the boundary, and
                // it sets both GetGrPOK and OnlyCurrent.
                GetAuOK = true;
                GetGrPOK = grExist;
                OnlyCurrent = grExist;
            }
            catch (Exception ex)
            {
                string msgErr = Capt + ": Ошибка чтения показаний";
                throw WWErrors.CatchException(ex, true, true, msgErr);
            }
        }
        public override void LoadArchiveData()
        {
        }
        /// <summary>
        /// Every row shares one timestamp, taken before the first read. Nothing is written until
        /// all seven reads succeed: a read that yields no values makes the vals indexing throw, the
        /// catch rethrows through WWErrors.CatchException, and ExecSqls is never reached.
        /// </summary>
        public override void LoadEnergyParam()
        {
            WWErrors.ToConsole(CommonResource.logLoadEnergyParam, this);
            try
            {
                List<string> queryResult = new List<string>();

                DateTime dtEnergy = DateTime.Now;

                Type[] types = Enumerable.Repeat(typeof(float), 1).ToArray();
                // Input register 70, one float, stored unscaled as code 7 with two decimals.
                object[] vals = mb.sendRequest(4, 70, 2, types);
                queryResult.Add(MainVar.MakeExecSQL("AddToQuality",
                                   idFider.ToString() + "," +
                                   "'" + dtEnergy.ToString(MainVar.cDTime) + "'," +
                                   7 + "," +
                                   ((float)vals[0]).ToString("F2")));

                types = Enumerable.Repeat(typeof(float), 3).ToArray();
                // Registers 6 to 11 give three floats stored as codes 8, 9 and 10 in that order.
                vals = mb.sendRequest(4, 6, 6, types);
                queryResult.Add(MainVar.MakeExecSQL("AddToQuality",
                                   idFider.ToString() + "," +
                                   "'" + dtEnergy.ToString(MainVar.cDTime) + "'," +
                                   8 + "," +
                                   ((float)vals[0]).ToString("F5")));
                queryResult.Add(MainVar.MakeExecSQL("AddToQuality",
                                   idFider.ToString() + "," +
                                   "'" + dtEnergy.ToString(MainVar.cDTime) + "'," +
                                   9 + "," +
                                   ((float)vals[1]).ToString("F5")));

                queryResult.Add(MainVar.MakeExecSQL("AddToQuality",
                                   idFider.ToString() + "," +
                                   "'" + dtEnergy.ToString(MainVar.cDTime) + "'," +
                                   10 + "," +
                                   ((float)vals[2]).ToString("F5")));

                // Registers 0 to 5 give codes 11, 12 and 13.
                vals = mb.sendRequest(4, 0, 6, types);
                queryResult.Add(MainVar.MakeExecSQL("AddToQuality",
                                   idFider.ToString() + "," +
                                   "'" + dtEnergy.ToString(MainVar.cDTime) + "'," +
                                   11 + "," +
                                   ((float)vals[0]).ToString("F5")));
                queryResult.Add(MainVar.MakeExecSQL("AddToQuality",
                                   idFider.ToString() + "," +
                                   "'" + dtEnergy.ToString(MainVar.cDTime) + "'," +
                                   12 + "," +
                                   ((float)vals[1]).ToString("F5")));
                queryResult.Add(MainVar.MakeExecSQL("AddToQuality",
                                   idFider.ToString() + "," +
                                   "'" + dtEnergy.ToString(MainVar.cDTime) + "'," +
                                   13 + "," +
                                   ((float)vals[2]).ToString("F5")));

                // Registers 12 to 17 give codes 1, 2 and 3, each divided by 1000, e.g. 2300 is
                // stored as 2.30000.
                vals = mb.sendRequest(4, 12, 6, types);
                queryResult.Add(MainVar.MakeExecSQL("AddToQuality",
                                   idFider.ToString() + "," +
                                   "'" + dtEnergy.ToString(MainVar.cDTime) + "'," +
                                   1 + "," +
                                   (((float)vals[0]) / 1000f).ToString("F5")));
                queryResult.Add(MainVar.MakeExecSQL("AddToQuality",
                                   idFider.ToString() + "," +
                                   "'" + dtEnergy.ToString(MainVar.cDTime) + "'," +
                                   2 + "," +
                                   (((float)vals[1]) / 1000f).ToString("F5")));
                queryResult.Add(MainVar.MakeExecSQL("AddToQuality",
                                   idFider.ToString() + "," +
                                   "'" + dtEnergy.ToString(MainVar.cDTime) + "'," +
                                   3 + "," +
                                   (((float)vals[2]) / 1000f).ToString("F5")));

                // Потребление
                vals = mb.sendRequest(4, 24, 6, types);
                // Values from registers 24 to 29, scaled by 1/1000, are stored as codes 19, 20 and
                // 21.
                queryResult.Add(MainVar.MakeExecSQL("AddToQuality",
                                   idFider.ToString() + "," +
                                   "'" + dtEnergy.ToString(MainVar.cDTime) + "'," +
                                   19 + "," +
                                   (((float)vals[0]) / 1000f).ToString("F5")));
                queryResult.Add(MainVar.MakeExecSQL("AddToQuality",
                                   idFider.ToString() + "," +
                                   "'" + dtEnergy.ToString(MainVar.cDTime) + "'," +
                                   20 + "," +
                                   (((float)vals[1]) / 1000f).ToString("F5")));
                queryResult.Add(MainVar.MakeExecSQL("AddToQuality",
                                   idFider.ToString() + "," +
                                   "'" + dtEnergy.ToString(MainVar.cDTime) + "'," +
                                   21 + "," +
                                   (((float)vals[2]) / 1000f).ToString("F5")));
                // Предельная мощность
                vals = mb.sendRequest(4, 18, 6, types);
                // Registers 18 to 23, scaled by 1/1000, become codes 4, 5 and 6; row order follows
                // the reads, not the code numbers.
                queryResult.Add(MainVar.MakeExecSQL("AddToQuality",
                                   idFider.ToString() + "," +
                                   "'" + dtEnergy.ToString(MainVar.cDTime) + "'," +
                                   4 + "," +
                                   (((float)vals[0]) / 1000f).ToString("F5")));
                queryResult.Add(MainVar.MakeExecSQL("AddToQuality",
                                   idFider.ToString() + "," +
                                   "'" + dtEnergy.ToString(MainVar.cDTime) + "'," +
                                   5 + "," +
                                   (((float)vals[1]) / 1000f).ToString("F5")));
                queryResult.Add(MainVar.MakeExecSQL("AddToQuality",
                                   idFider.ToString() + "," +
                                   "'" + dtEnergy.ToString(MainVar.cDTime) + "'," +
                                   6 + "," +
                                   (((float)vals[2]) / 1000f).ToString("F5")));

                // Угол cos
                vals = mb.sendRequest(4, 36, 6, types);
                // Registers 36 to 41 are stored unscaled with two decimals as codes 14, 15 and 16.
                queryResult.Add(MainVar.MakeExecSQL("AddToQuality",
                                   idFider.ToString() + "," +
                                   "'" + dtEnergy.ToString(MainVar.cDTime) + "'," +
                                   14 + "," +
                                   ((float)vals[0]).ToString("F2")));
                queryResult.Add(MainVar.MakeExecSQL("AddToQuality",
                                   idFider.ToString() + "," +
                                   "'" + dtEnergy.ToString(MainVar.cDTime) + "'," +
                                   15 + "," +
                                   ((float)vals[1]).ToString("F2")));
                queryResult.Add(MainVar.MakeExecSQL("AddToQuality",
                                   idFider.ToString() + "," +
                                   "'" + dtEnergy.ToString(MainVar.cDTime) + "'," +
                                   16 + "," +
                                   ((float)vals[2]).ToString("F2")));

                // The local list shadows the inherited field, so this. stores the rows in the
                // field that ExecSqls runs after.
                this.queryResult = queryResult.ToArray();
                ExecSqls();
            }
            catch (Exception ex)
            {
                string msgErr = Capt + CommonResource.logLoadEnergyParamError;
                throw WWErrors.CatchException(ex, true, true, msgErr);
            }
        }
        public override void LoadLogEventData()
        {
        }
    }
}
