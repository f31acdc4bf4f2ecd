/*
 * Polls a device through a modbus object whose slave address comes from the record's CallNum
 * field. HandShake makes up to the given number of attempts to read register 0 and stops at the
 * first reply. LoadEnergyParam reads a block of 37 registers from 8704 and one register at 8448,
 * scales the raw values and queues each as an AddToQuality SQL call before running them with
 * ExecSqls. GetTime returns the local clock, and setting the time and loading archives, profiles
 * or event logs do nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QualeTo;

namespace ARM
{
    public class Hiconics : MeterDevice
    {
        /// <summary>
        /// All reads go through this one object, with Slave fixed in the constructor.
        /// </summary>
        private readonly modbus mb;

        public Hiconics(IDataReader myRead, Connect con) : base(myRead, con)
        {
            // CallNum must parse as a byte (0–255); an empty value or "300" fails, is logged, and
            // address 1 is used instead.
            if (!byte.TryParse(myRead["CallNum"].ToString(), out byte slave))
            {
                WWErrors.ToConsole("Не вірно вказано логічний номер ("+ myRead["CallNum"] + ")!!! Буде використано номер за замовчуванням (1).", this);
                slave = 1;
            };

            mb = new modbus(this) {Slave = slave};

            useTimeRequest = false;
            OnlyCurrent = true;
        }

        public override void HandShake(int repeat)
        {
            // The post-decrement leaves repeat at -1 only when every attempt is spent; with repeat
            // = 3 the loop runs at most three times, and a break leaves repeat at 0 or above.
            while (repeat-- > 0)
            {
                try
                {
                    var r = mb.sendRequest(0, 1, new[] {typeof(ushort)});
                    // A null reply uses up an attempt, because continue goes back to the loop
                    // condition.
                    if (r == null) continue;
                    
                    WWErrors.ToConsole($@"Product model = {(ushort) r[0]:X2}");
                    handshake = true;
                }
                catch (Exception e)
                {
                    WWErrors.ToConsole($@"{Capt}: {Properties.CommonResource.cConnectionError2}", e);
                    // An exception is logged and also uses up an attempt.
                    continue;
                }

                break;
            }

            // Reached with -1 only when no attempt reached the break, so a failed handshake ends
            // in an exception rather than a silent return.
            if (repeat == -1)
                throw new Exception(Properties.CommonResource.cHandshakeNikError);
        }

        public override void LoadEnergyParam()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadEnergyParam, this);
            try
            {
                List<string> p = new List<string>();
                // All rows share this single timestamp, taken before the read.
                DateTime dt = DateTime.Now;
                // Indices into res are offsets from 8704, so res[36] is register 8740 and res[22]
                // is 8726.
                object[] res = mb.sendRequest(8704, 37, Enumerable.Repeat(typeof(ushort), 37).ToArray());
                if (res == null) throw new Exception(@"Помилка читання даних з лічильника: " + mb.modbusStatus);

                // Hundredths scaling: a raw 5000 is stored as 50.
                p.Add(MainVar.MakeExecSQL(@"AddToQuality", idFider + @",'" + dt.ToString(MainVar.cDTime) + @"'," + 709 + @"," +((ushort) res[2]/100.0)));     //sFrequency
                p.Add(MainVar.MakeExecSQL(@"AddToQuality", idFider + @",'" + dt.ToString(MainVar.cDTime) + @"'," + 703 + @"," +((ushort) res[7])));             //sPowerFactorCurr

                // Tenths scaling: a raw 2305 becomes 230.5, written by F3 as "230.500".
                double P = ((ushort) res[0]/10.0);
                double sVoltA = ((ushort)res[3]/10.0);
                double sVoltB = ((ushort)res[4]/10.0);
                double sVoltC = ((ushort)res[5]/10.0);
                p.Add(MainVar.MakeExecSQL(@"AddToQuality", idFider + @",'" + dt.ToString(MainVar.cDTime) + @"'," + 705 + @"," +P.ToString("F3")));             //sAP                 
                p.Add(MainVar.MakeExecSQL(@"AddToQuality", idFider + @",'" + dt.ToString(MainVar.cDTime) + @"'," + 710 + @"," + sVoltA.ToString("F3")));        //sVoltageA                 
                p.Add(MainVar.MakeExecSQL(@"AddToQuality", idFider + @",'" + dt.ToString(MainVar.cDTime) + @"'," + 711 + @"," + sVoltB.ToString("F3")));        //sVoltageB                 
                p.Add(MainVar.MakeExecSQL(@"AddToQuality", idFider + @",'" + dt.ToString(MainVar.cDTime) + @"'," + 712 + @"," + sVoltC.ToString("F2")));        //sVoltageС                 
                p.Add(MainVar.MakeExecSQL(@"AddToQuality", idFider + @",'" + dt.ToString(MainVar.cDTime) + @"'," + 706 + @"," +((ushort) res[6]/10.0)));
                p.Add(MainVar.MakeExecSQL(@"AddToQuality", idFider + @",'" + dt.ToString(MainVar.cDTime) + @"'," + 707 + @"," +((ushort) res[36]/100.0)));     //TempInsideCurrent
                p.Add(MainVar.MakeExecSQL(@"AddToQuality", idFider + @",'" + dt.ToString(MainVar.cDTime) + @"'," + 708 + @"," +((ushort) res[22]/100.0))); //QPactCurrent

                // Reusing res drops the first block, which is no longer needed once its rows are
                // queued.
                res = mb.sendRequest(8448, 1, Enumerable.Repeat(typeof(ushort), 1).ToArray());
                if (res == null) throw new Exception(@"Помилка читання даних з лічильника: " + mb.modbusStatus);

                p.Add(MainVar.MakeExecSQL(@"AddToQuality", idFider + @",'" + dt.ToString(MainVar.cDTime) + @"'," + 732 + @"," +((ushort) res[0])));     //DBTableVer


                queryResult = p.ToArray();
                ExecSqls();
                // Both flags are set only after ExecSqls returns, and ten rows are always queued
                // by this point, so reaching this line sets them true.
                GetGrOK = GetGrPOK = queryResult.Length > 0;
            }
            catch (Exception e)
            {
                string g = Capt + Properties.CommonResource.logLoadEnergyParamError;
                // Every failure here, including a null reply, is rethrown through CatchException
                // with the device caption added.
                throw WWErrors.CatchException(e, true, true, g);
            }
        }

        public override DateTime GetTime()
        {
            // The device clock is never read; the local time is returned.
            return DateTime.Now;
        }

        public override void SetTime(DateTime newTime)
        {
        }

        public override void LoadArchiveData()
        {
        }

        public override void LoadProfileData()
        {
        }

        public override void LoadLogEventData()
        {
        }
    }
}
