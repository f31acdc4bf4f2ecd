/*
 * Reads an ABB meter over Modbus TCP and turns its readings into AddToData and AddToQuality SQL
 * calls for the feeder idFider. The constructor builds one modbus client, addressed by a slave
 * number parsed from nCall, and every read method uses that same client. HandShake checks the link
 * by reading registers at 0x1000. LoadProfileData and LoadEnergyParam each read register blocks,
 * scale the raw values, fill queryResult with SQL strings and run them through ExecSqls. The time,
 * archive and event methods do no device work, and GetTime returns the PC's local clock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ARM
{
    public class ABB_M2M : MeterDevice
    {
        /// <summary>
        /// The only Modbus client in the class. The constructor creates it with the slave address
        /// and Modbus TCP framing switched on.
        /// </summary>
        readonly modbus mb;
        public ABB_M2M(IDataReader myRead, Connect con) : base(myRead, con)
        {
            byte slaveAddress;
            // nCall has to parse as a byte from 0 to 255. For example, "7" gives slave 7, while
            // "300" or "abc" write a warning to the console and fall back to slave 0.
            if (!byte.TryParse(nCall, out slaveAddress))
            {
                WWErrors.ToConsole($@"Неверный вызывной номер({nCall})!! Будет использован номер по умолчанию(0).", this);
                slaveAddress = 0;
            }
            mb = new modbus(this) { Slave = slaveAddress, useModbusTCP = true };
        }
        public override void HandShake(int repeat)
        {
            // The post-decrement means repeat 3 allows three attempts. A null reply or an
            // exception moves on to the next attempt, and a success reaches the break with repeat
            // still at 0 or above. If every attempt fails, the final test leaves repeat at -1, so
            // the check after the loop throws.
            while (repeat-- > 0)
            {
                try
                {
                    object[] res = mb.sendRequest(0x1000, 0x02, typeof(uint));
                    if (res == null)
                        continue;
                    // The serial number comes from the configured nMeter and not from the reply. A
                    // non-numeric nMeter throws inside the try block, and the next attempt runs.
                    MeterSerial = ulong.Parse(nMeter);
                    handshake = true;
                }
                catch (Exception e)
                {
                    WWErrors.ToConsole($"{Capt}: {Properties.CommonResource.cConnectionError2}", e);
                    continue;
                }
                break;
            }
            if (repeat < 0)
                throw new Exception(Properties.CommonResource.cHandshakeNikError);
        }
        public override DateTime GetTime()
        {
            // The meter clock is never read. SetTime below is empty, so the meter clock is never
            // written either.
            return DateTime.Now;
        }
        public override void SetTime(DateTime newTime)
        {
        }
        public override void LoadProfileData()
        {
            WWErrors.ToConsole("Чтение показаний со счетчика ", this);
            bool isEnergyParamQuery = false;
            try
            {
                // Reads four registers from 0x103E as two uint values. Each value is divided by 10
                // and stored on channel 1 or channel 3.
                object[] res = mb.sendRequest(0x103E, 0x04, Enumerable.Repeat<Type>(typeof(uint), 2).ToArray());
                if (res == null) throw new Exception("Ошибка чтения данных со счетчика: " + mb.modbusStatus);
                DateTime dtNow = DateTime.Now;
                DateTime roundDT = dtNow.RoundToNearest(new TimeSpan(0, meterInterval, 0));
                // Example: if roundDT is 10:00 and meterInterval is 30, then slice = 600 / 30 + 1
                // = 21. If roundDT is 00:00, slice is 1.
                int slice = (roundDT.Hour * 60 + roundDT.Minute) / meterInterval + 1;
                // Each channel writes at most three statements (current value, interval value, and
                // the extra row for slice 1), so two channels need six slots. Slots that are not
                // used stay null.
                queryResult = new string[6];
                int n = 0;
                int[] chanelList = new[] { 1, 3 };
                for (int i = 0; i < 2; i++)
                {
                    double val = (uint)(res[i]) / 10.0;
                    queryResult[n++] = MainVar.MakeExecSQL("AddToData", $"{idFider}, '{dtNow.ToString(MainVar.cDTime)}', {val:F5}, 1, 1, {chanelList[i]}, 8, 0, 255, 100, 0");
                    // The interval row is written only when the current time is within 5 minutes
                    // of the rounded time, for example 10:03 against 10:00.
                    if ((Math.Abs((roundDT - dtNow).TotalMinutes)) < 5)
                    {
                        queryResult[n++] = MainVar.MakeExecSQL("AddToData", $"{idFider}, '{roundDT.ToString(MainVar.cDTime)}', {val:F5}, 1, 1, {chanelList[i]}, 30, 0, 255 ,100,{slice}");
                        isEnergyParamQuery = true;
                        if (slice == 1)
                            queryResult[n++] = MainVar.MakeExecSQL("AddToData", $"{idFider}, '{roundDT.ToString(MainVar.cDTime)}', {val:F5}, 1, 1, {chanelList[i]}, 8, 0, 255 ,100,0");
                    }
                }
                ExecSqls();
                GetAuOK = true;
                // Both flags show whether any interval row was queued in this pass.
                GetGrPOK = isEnergyParamQuery;
                OnlyCurrent = isEnergyParamQuery;
            }
            catch (Exception ex)
            {
                string stError = $"{Capt}: Ошибка чтения показаний";
                throw WWErrors.CatchException(ex, true, true, stError);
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
                List<string> query_list = new List<string>();
                DateTime dtNow = DateTime.Now;
                // Reads 30 registers from 0x1000 as 15 two-register values. The last three values
                // are signed.
                Type[] types = Enumerable.Repeat<Type>(typeof(uint), 15).ToArray();
                types[12] = types[13] = types[14] = typeof(int);
                object[] res = mb.sendRequest(0x1000, 0x001E, types);
                // Values at indices 1–3 are stored without scaling. Values at indices 8–10 are
                // divided by 1000.
                query_list.Add(MainVar.MakeExecSQL("AddToData", $"{idFider}, '{dtNow.ToString(MainVar.cDTime)}', {(uint)(res[1]) / 1.0},0,0,32,7,0, 255,0,0"));
                query_list.Add(MainVar.MakeExecSQL("AddToData", $"{idFider}, '{dtNow.ToString(MainVar.cDTime)}', {(uint)(res[2]) / 1.0},0,0,52,7,0, 255,0,0"));
                query_list.Add(MainVar.MakeExecSQL("AddToData", $"{idFider}, '{dtNow.ToString(MainVar.cDTime)}', {(uint)(res[3]) / 1.0},0,0,72,7,0, 255,0,0"));

                query_list.Add(MainVar.MakeExecSQL("AddToData", $"{idFider}, '{dtNow.ToString(MainVar.cDTime)}', {(uint)(res[8]) / 1000.0},0,0,31,7,0, 255,0,0"));
                query_list.Add(MainVar.MakeExecSQL("AddToData", $"{idFider}, '{dtNow.ToString(MainVar.cDTime)}', {(uint)(res[9]) / 1000.0},0,0,51,7,0, 255,0,0"));
                query_list.Add(MainVar.MakeExecSQL("AddToData", $"{idFider}, '{dtNow.ToString(MainVar.cDTime)}', {(uint)(res[10]) / 1000.0},0,0,71,7,0, 255,0,0"));

                // The signed value is divided by 1000 and passed to Acos, and the result is
                // converted to degrees. A negative raw value negates the angle: 866 gives about
                // 30, and -866 gives about -150. A raw value outside ±1000 makes Acos return NaN,
                // and that row is skipped.
                double b = Math.Acos((int)(res[12]) / 1000.0) * 180 / Math.PI;
                if ((int)(res[12]) < 0) b = -b;
                if (!double.IsNaN(b))
                    query_list.Add(MainVar.MakeExecSQL("AddToData", $"{idFider}, '{dtNow.ToString(MainVar.cDTime)}', {b},0,0,81,7,40, 255,0,0"));
                b = Math.Acos((int)(res[13]) / 1000.0) * 180 / Math.PI;
                if ((int)(res[13]) < 0) b = -b;
                if (!double.IsNaN(b))
                    query_list.Add(MainVar.MakeExecSQL("AddToData", $"{idFider}, '{dtNow.ToString(MainVar.cDTime)}', {b},0,0,81,7,51, 255,0,0"));
                b = Math.Acos((int)(res[14]) / 1000.0) * 180 / Math.PI;
                if ((int)(res[14]) < 0) b = -b;
                if (!double.IsNaN(b))
                    query_list.Add(MainVar.MakeExecSQL("AddToData", $"{idFider}, '{dtNow.ToString(MainVar.cDTime)}', {b},0,0,81,7,62, 255,0,0"));

                // Reads 18 registers from 0x1026 as nine values. Indices 0–3 are unsigned and the
                // rest are signed. Index 0 is not used.
                types = Enumerable.Repeat<Type>(typeof(int), 9).ToArray();
                types[0] = types[1] = types[2] = types[3] = typeof(uint);
                res = mb.sendRequest(0x1026, 0x0012, types);
                query_list.Add(MainVar.MakeExecSQL("AddToData", $"{idFider}, '{dtNow.ToString(MainVar.cDTime)}', {(int)(res[5]) / 1000.0},0,0,21,7,0, 255,0,0"));
                query_list.Add(MainVar.MakeExecSQL("AddToData", $"{idFider}, '{dtNow.ToString(MainVar.cDTime)}', {(int)(res[6]) / 1000.0},0,0,41,7,0, 255,0,0"));
                query_list.Add(MainVar.MakeExecSQL("AddToData", $"{idFider}, '{dtNow.ToString(MainVar.cDTime)}', {(int)(res[7]) / 1000.0},0,0,61,7,0, 255,0,0"));

                query_list.Add(MainVar.MakeExecSQL("AddToData", $"{idFider}, '{dtNow.ToString(MainVar.cDTime)}', {(uint)(res[1]) / 1000.0},0,0,29,7,0, 255,0,0"));
                query_list.Add(MainVar.MakeExecSQL("AddToData", $"{idFider}, '{dtNow.ToString(MainVar.cDTime)}', {(uint)(res[2]) / 1000.0},0,0,49,7,0, 255,0,0"));
                query_list.Add(MainVar.MakeExecSQL("AddToData", $"{idFider}, '{dtNow.ToString(MainVar.cDTime)}', {(uint)(res[3]) / 1000.0},0,0,69,7,0, 255,0,0"));
                // Indices 4 and 8 go to AddToQuality under codes 334 and 335, scaled by 1000.
                query_list.Add(MainVar.MakeExecSQL("AddToQuality", $"{idFider},'{dtNow.ToString(MainVar.cDTime)}',{334},{(int)(res[4]) / 1000.0}"));
                query_list.Add(MainVar.MakeExecSQL("AddToQuality", $"{idFider},'{dtNow.ToString(MainVar.cDTime)}',{335},{(int)(res[8]) / 1000.0}"));

                res = mb.sendRequest(0x1046, 0x0002, typeof(uint));
                // A null reply from any request in this method makes the indexing throw. The catch
                // below then wraps that exception.
                query_list.Add(MainVar.MakeExecSQL("AddToData", $"{idFider}, '{dtNow.ToString(MainVar.cDTime)}', {(uint)(res[0]) / 1000.0},0,0,14,7,0, 255,0,0"));

                queryResult = query_list.ToArray();
                ExecSqls();
            }
            catch (Exception ex)
            {
                // The caught exception is wrapped with the meter caption and rethrown, so the
                // caller still sees the failure.
                string stError = $"{Capt}{Properties.CommonResource.logLoadEnergyParamError}";
                throw WWErrors.CatchException(ex, true, true, stError);
            }
        }
        public override void LoadLogEventData()
        { }
    }
}
