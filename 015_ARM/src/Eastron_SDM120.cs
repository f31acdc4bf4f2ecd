/*
 * Reads meter values over Modbus and turns them into AddToData and AddToQuality SQL calls, which
 * are stored in queryResult and run by ExecSqls. The constructor creates one modbus client from
 * CallNum and, when it parses, MODBUS_MODE. HandShake takes the meter serial from the device
 * reply, LoadProfileData reads four float counters from input registers, and LoadEnergyParam makes
 * one input-register request per quantity. GetTime returns the local clock, while SetTime,
 * LoadArchiveData and LoadLogEventData do nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ARM
{
    public class Eastron_SDM120 : MeterDevice
    {
        private readonly modbus mb;

        public Eastron_SDM120(IDataReader myRead, Connect con) : base(myRead, con)
        {
            // CallNum must parse as a byte; otherwise slave address 1 is used.
            if (!byte.TryParse(myRead["CallNum"].ToString(), out byte addr))
            {
                WWErrors.ToConsole("Не вірно вказано логічний номер (" + myRead["CallNum"].ToString() + ")!!! Буде використано номер за замовчуванням (1).", this);
                addr = 1;
            }
            mb = new modbus(this) { Slave = addr };

            // useModbusTCP is assigned only when MODBUS_MODE exists and parses as a byte: 0
            // selects TCP and any other value turns it off. Without a usable parameter, the client
            // keeps whatever setting it was created with.
            if (MeterParam.ContainsKey("MODBUS_MODE") && byte.TryParse(MeterParam["MODBUS_MODE"].ToString(), out byte MBMode))
                mb.useModbusTCP = MBMode == 0;

            useTimeRequest = false;
        }

        public override void HandShake(int repeat)
        {
            // Each loop pass is one attempt; null replies and exceptions move on to the next pass.
            // repeat ends at -1 only if every attempt failed, or at once when called with 0, and
            // then the handshake error is thrown.
            while (repeat-- > 0)
            {
                try
                {
                    var answ = mb.sendRequest(0xFC00, 2, typeof(uint));
                    if (answ == null) continue;

                    // Two registers give one unsigned 32-bit value, which becomes MeterSerial and
                    // is logged.
                    MeterSerial = (uint)answ[0];

                    WWErrors.ToConsole(Properties.CommonResource.logMeterSerial + MeterSerial, this);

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
                Type[] dType = Enumerable.ToArray(Enumerable.Repeat(typeof(Single), 4));

                // Eight input registers decoded as four floats; answ[i] goes to the row coded
                // tNums[i], that is 1 to 4 in order.
                var answ = mb.sendRequestInput(0x0048, 4 * 2, dType);
                if (answ == null)
                    throw new Exception("Помилка читання даних з лічильника: " + mb.modbusStatus);

                DateTime gen = DateTime.Now;

                DateTime cur = gen.RoundToNearest(new TimeSpan(0, meterInterval, 0));
                // sp numbers the interval slots from 1 at midnight: with meterInterval = 15 and
                // cur = 01:15, it is (75 / 15) + 1 = 6. A zero meterInterval would divide by zero
                // here.
                int sp = ((cur.Hour * 60 + cur.Minute) / meterInterval) + 1;

                List<string> qrs = new List<string>();
                int[] tNums = new[] { 1, 2, 3, 4 };
                for (int i = 0; i < 4; i++)
                {
                    qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + gen.ToString(MainVar.cDTime) + "', " + ((Single)answ[i]).ToString("F5") + ", 1, 1, " + tNums[i] + ", 8, 0, 255, 100, 0"));
                    // Only readings within five minutes of the boundary cur also get slot rows;
                    // otherwise GrP stays false and only the gen-stamped row is written.
                    if (Math.Abs((cur - gen).TotalMinutes) < 5)
                    {
                        qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + cur.ToString(MainVar.cDTime) + "', " + ((Single)answ[i]).ToString("F5") + ", 1, 1, " + tNums[i] + ", 30, 0, 255 ,100," + sp));
                        GrP = true;
                        // In the first slot of the day, an extra row of the same kind as the gen
                        // row is written with the boundary time cur.
                        if (sp == 1)
                        {
                            qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + cur.ToString(MainVar.cDTime) + "', " + ((Single)answ[i]).ToString("F5") + ", 1, 1, " + tNums[i] + ", 8, 0, 255 ,100,0"));

                        }
                    }
                }

                queryResult = qrs.ToArray();
                ExecSqls();
                GetAuOK = true;
                // GetGrPOK and OnlyCurrent are true only when slot rows were produced in this run.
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
                // Seven separate requests of one float each. If any request or cast throws,
                // control goes straight to the catch, so queryResult is not replaced and ExecSqls
                // is not run for this call.
                List<string> qrs = new List<string>();
                DateTime gen = DateTime.Now;

                // Напруга
                var answ = mb.sendRequestInput(0x0000, 2, typeof(Single));
                qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + gen.ToString(MainVar.cDTime) + "'," + 11.ToString() + "," + ((Single)answ[0]).ToString("F3")));

                // Струм
                answ = mb.sendRequestInput(0x0006, 2, typeof(Single));
                qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + gen.ToString(MainVar.cDTime) + "'," + 8.ToString() + "," + ((Single)answ[0]).ToString("F3")));

                // Активна потужність
                answ = mb.sendRequestInput(0x000C, 2, typeof(Single));
                // Power values are divided by 1000 before storage, so a reading of 1500 is written
                // as 1.500.
                qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + gen.ToString(MainVar.cDTime) + "'," + 1.ToString() + "," + (((Single)answ[0]) / 1000).ToString("F3")));

                // Imp
                answ = mb.sendRequestInput(0x0012, 2, typeof(Single));
                qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + gen.ToString(MainVar.cDTime) + "'," + 4.ToString() + "," + (((Single)answ[0]) / 1000).ToString("F3")));

                // Exp
                answ = mb.sendRequestInput(0x0018, 2, typeof(Single));
                qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + gen.ToString(MainVar.cDTime) + "'," + 19.ToString() + "," + (((Single)answ[0]) / 1000).ToString("F3")));

                // cos F
                answ = mb.sendRequestInput(0x001E, 2, typeof(Single));
                // The value is stored as an angle in degrees through Math.Acos, so 0.5 is written
                // as 60.000; values outside -1..1 give NaN.
                qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + gen.ToString(MainVar.cDTime) + "'," + 14.ToString() + "," + (Math.Acos((Single)answ[0]) * 180 / Math.PI).ToString("F3")));

                // Частота
                answ = mb.sendRequestInput(0x0046, 2, typeof(Single));
                qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + gen.ToString(MainVar.cDTime) + "'," + 7.ToString() + "," + ((Single)answ[0]).ToString("F3")));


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
