/*
 * Reads meter values over Modbus and turns them into AddToData and AddToQuality SQL calls, which
 * are placed in queryResult and run by ExecSqls. The constructor creates one modbus client from
 * CallNum and, when it parses, MODBUS_MODE. HandShake probes one input register and takes the
 * serial from configuration, LoadProfileData reads two float counters, and LoadEnergyParam reads
 * two further quantities. GetTime returns the local clock; SetTime, LoadArchiveData and
 * LoadLogEventData do nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ARM
{
    public class Eastron_SDM72DM : MeterDevice
    {
        private readonly modbus mb;

        public Eastron_SDM72DM(IDataReader myRead, Connect con) : base(myRead, con)
        {
            // A CallNum that does not parse as a byte falls back to slave address 1.
            if (!byte.TryParse(myRead["CallNum"].ToString(), out byte addr))
            {
                WWErrors.ToConsole("Не вірно вказано логічний номер (" + myRead["CallNum"].ToString() + ")!!! Буде використано номер за замовчуванням (1).", this);
                addr = 1;
            }
            mb = new modbus(this) { Slave = addr };
            // TCP mode is set only when MODBUS_MODE is present and parses: 0 enables it and any
            // other value disables it.
            if (MeterParam.ContainsKey("MODBUS_MODE") && byte.TryParse(MeterParam["MODBUS_MODE"].ToString(), out byte MBMode))
                mb.useModbusTCP = MBMode == 0;

            useTimeRequest = false;
        }

        public override void HandShake(int repeat)
        {
            // Each loop pass is one attempt. repeat reaches -1 only after every attempt failed, or
            // at once when called with 0, and then the handshake error is thrown.
            while (repeat-- > 0)
            {
                try
                {
                    // The register block that LoadProfileData also reads serves as a probe here;
                    // the value itself is ignored.
                    var answ = mb.sendRequestInput(0x0048, 2, typeof(Single));
                    if (answ == null)
                        continue;

                    // MeterSerial comes from the configured meter number. If that number is not
                    // numeric, Parse throws inside the try and the attempt counts as failed.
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
            return;
        }

        public override void LoadProfileData()
        {
            WWErrors.ToConsole("Читання показань з лічильника", this);

            bool GrP = false;
            try
            {
                Type[] dType = Enumerable.ToArray(Enumerable.Repeat(typeof(Single), 2));

                // Four input registers decoded as two floats, stored under codes 1 and 2.
                var answ = mb.sendRequestInput(0x0048, 2 * 2, dType);

                if (answ == null)
                    throw new Exception("Помилка читання даних з лічильника: " + mb.modbusStatus);

                DateTime gen = DateTime.Now;

                DateTime cur = gen.RoundToNearest(new TimeSpan(0, meterInterval, 0));
                // sp is the 1-based slot of cur within the day; for example, cur = 00:00 gives 1
                // for any nonzero meterInterval, and a zero meterInterval would divide by zero
                // here.
                int sp = ((cur.Hour * 60 + cur.Minute) / meterInterval) + 1;

                List<string> qrs = new List<string>();
                int[] tNums = new[] { 1, 2 };
                for (int i = 0; i < 2; i++)
                {
                    qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + gen.ToString(MainVar.cDTime) + "', " + ((Single)answ[i]).ToString("F5") + ", 1, 1, " + tNums[i] + ", 8, 0, 255, 100, 0"));
                    // Slot rows are added only when the reading lies within five minutes of cur.
                    // This also sets GrP, which feeds GetGrPOK and OnlyCurrent.
                    if (Math.Abs((cur - gen).TotalMinutes) < 5)
                    {
                        qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + cur.ToString(MainVar.cDTime) + "', " + ((Single)answ[i]).ToString("F5") + ", 1, 1, " + tNums[i] + ", 30, 0, 255 ,100," + sp));
                        GrP = true;
                        // For the first slot of the day, a further row stamped with cur is written
                        // with the same codes as the gen row.
                        if (sp == 1)
                        {
                            qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + cur.ToString(MainVar.cDTime) + "', " + ((Single)answ[i]).ToString("F5") + ", 1, 1, " + tNums[i] + ", 8, 0, 255 ,100,0"));
                        }
                    }
                }

                queryResult = qrs.ToArray();
                ExecSqls();
                GetAuOK = true;
                GetGrPOK = GrP;
                OnlyCurrent = GrP;
            }
            catch (Exception e)
            {
                string msg = Capt + ": Помилка читання показань";
                throw WWErrors.CatchException(e, true, true, msg);
            }
        }

        public override void LoadArchiveData()
        {
        }

        public override void LoadEnergyParam()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadEnergyParam, this);
            try
            {
                List<string> qrs = new List<string>();
                DateTime gen = DateTime.Now;

                // Фактор потужності
                var answ = mb.sendRequestInput(0x0034, 2, typeof(Single));
                // The raw float is divided by 1000 before storage.
                qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + gen.ToString(MainVar.cDTime) + "'," + 24.ToString() + "," + (((Single)answ[0]) / 1000).ToString("F3")));

                // Реактивна енергія
                answ = mb.sendRequestInput(0x0500, 4, Enumerable.ToArray(Enumerable.Repeat(typeof(Single), 2)));
                // A null reply here only skips this row and is logged; the row built above is
                // still written.
                if (answ != null)
                {
                    double qval = ((Single)answ[0] - (Single)answ[1]) / 1000;
                    qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + gen.ToString(MainVar.cDTime) + "'," + 22.ToString() + "," + qval.ToString("F3")));
                }
                else
                    WWErrors.ToConsole(Properties.CommonResource.logLoadEnergyParamError + " - " + mb.modbusStatus, this);

                // Rows are handed over only after both reads; an exception in either one skips
                // ExecSqls for this call.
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
