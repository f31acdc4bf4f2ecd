/*
 * Reads a meter over Modbus holding registers through a `modbus` helper bound to this device and
 * turns the values into AddToData SQL strings that `ExecSqls` runs. `HandShake` must run first,
 * because it sets `slaveId`, which every later request uses. `LoadArchiveData` reads two 32-bit
 * counters, and `LoadEnergyParam` reads one block of registers and scales five of them. Clock,
 * profile and event methods do nothing, and `GetTime` returns the local clock.
 */
using System;
using System.Data;

namespace ARM
{
    public class SpiraxSarcoTVA : MeterDevice
    {
        const byte cmdReadHoldingRegisters = 3;

        readonly modbus mb;
        /// <summary>
        /// Set only by `HandShake`, so it is 0 until that call succeeds in parsing.
        /// </summary>
        byte slaveId;

        public SpiraxSarcoTVA(IDataReader myRead, Connect con) : base(myRead, con)
        {
            mb = new modbus(this);
        }

        public override void HandShake(int repeat)
        {
            // The call number must parse as a byte (0–255), otherwise this throws before any
            // request is sent.
            if (!byte.TryParse(nCall, out slaveId))
                throw new Exception("Не введен вызывной номер");

            int kRepeat = 0;
            while (kRepeat < repeat)
            {
                try
                {
                    const ushort IdregOfset = 11;
                    const byte nRegs = 1;
                    // The expected reply length follows the Modbus RTU layout: address, function
                    // and byte count, then 2 bytes per register and a 2-byte CRC, so one register
                    // gives 7 bytes.
                    var response = mb.sendRequest(slaveId, IdregOfset, nRegs, cmdReadHoldingRegisters, (ushort)(2 * nRegs + 5));
                    if (response == null)
                        throw new Exception($"Ошибка чтения версии прошивки: {mb.modbusStatus}");
                    // The raw register at byte offset 3 is divided by 100, so a raw 123 is shown
                    // as 1.23, formatted with the current culture.
                    var version = (modbus.GetValueUInt16(response, 3) / 100d).ToString();
                    WWErrors.ToConsole("Версия прошивки счетчика: " + version, this);

                    handshake = true;
                }
                catch (Exception e)
                {
                    WWErrors.ToConsole($"{Capt}: Ошибка подключения к счетчику", e);
                    // A failed attempt counts and retries, while success falls through to the
                    // break, leaving `kRepeat` below `repeat`.
                    kRepeat++;
                    continue;
                }
                break;
            }

            // Equality means every attempt failed. With `repeat` at 0 the loop never runs and this
            // throws at once.
            if (kRepeat == repeat)
                throw new Exception(Properties.CommonResource.cHandshakeNikError);
        }

        public override DateTime GetTime()
        {  return DateTime.Now;  }

        public override void SetTime(DateTime newTime)
        {  }

        public override void LoadProfileData()
        {  }

        public override void LoadArchiveData()
        {
            WWErrors.ToConsole("Чтение показаний со счетчика ", this);

            bool ok = false;
            try
            {
                DateTime dtExec = DateTime.Now;
                DateTime factTime = ClassExtentions.RoundToNearest(dtExec, new TimeSpan(0, meterInterval, 0));
                // `kVal` is the 1-based slot of the rounded time within the day. With a 30-minute
                // interval, 10:30 gives 630/30+1 = 22, and midnight gives 1.
                int kVal = (factTime.Hour * 60 + factTime.Minute) / meterInterval + 1;

                // Room for two counters times at most three rows each.
                queryResult = new string[6];
                int kSql = 0;

                // Each start offset is read as two registers combined into one 32-bit value and
                // stored as phase 1 or 2.
                var IdregOfsets = new ushort[] { 0, 7 };

                const ushort nRegs = 2;
                const byte InputData = 2 * nRegs + 5;
                for (int i = 0; i < 2; i++)
                {
                    int phase = i;

                    var response = mb.sendRequest(slaveId, IdregOfsets[i], nRegs, cmdReadHoldingRegisters, InputData);
                    if (response == null)
                        throw new Exception($"Ошибка чтения данных со счетчика: {mb.modbusStatus}");

                    double value = modbus.GetValueUInt32Ext(response, 3);

                    queryResult[kSql++] = MainVar.MakeExecSQL("AddToData", $"{idFider}, '{dtExec.ToString(MainVar.cDTime)}', {value:F5}, 1, 1, {phase + 1}, 8, 0, 255, 100, 0");
                    // Interval rows are written only when the current time is within 5 minutes of
                    // the rounded slot time. That also sets `ok`, which drives `GetGrPOK` and
                    // `OnlyCurrent`.
                    if (Math.Abs((factTime - dtExec).TotalMinutes) < 5d)
                    {
                        queryResult[kSql++] = MainVar.MakeExecSQL("AddToData", $"{idFider}, '{factTime.ToString(MainVar.cDTime)}', {value:F5}, 1, 1, {phase + 1}, 30, 0, 255 ,100,{kVal}");
                        ok = true;
                        // At slot 1, the rounded midnight reading is also stored as a code-8 row
                        // stamped with `factTime`.
                        if (kVal == 1)
                            queryResult[kSql++] = MainVar.MakeExecSQL("AddToData", $"{idFider}, '{factTime.ToString(MainVar.cDTime)}', {value:F5}, 1, 1, {phase + 1}, 8, 0, 255 ,100,0");
                    }
                }

                ExecSqls();
                GetAuOK = true;
                GetGrPOK = ok;
                OnlyCurrent = ok;
            }
            catch (Exception ex)
            {
                string suffics = Capt + ": Ошибка чтения показаний";
                // The error is wrapped with the device caption and rethrown, so a partial
                // `queryResult` is never executed.
                throw WWErrors.CatchException(ex, true, true, suffics);
            }
        }

        public override void LoadEnergyParam()
        {
            WWErrors.ToConsole("Чтение параметров качества со счетчика ", this);

            try
            {
                var values = new double[5];
                const ushort IdregOfset = 2;
                const ushort nRegs = 6;
                const byte InputData = 2 * nRegs + 5;

                var response = mb.sendRequest(slaveId, IdregOfset, nRegs, cmdReadHoldingRegisters, InputData);
                if (response == null)
                    throw new Exception($"Ошибка чтения данных со счетчика: {mb.modbusStatus}");

                // The block holds six registers, but only the first five are used, each with its
                // own scale. For example, a raw 2305 at offset 7 becomes 230.5.
                values[0] = modbus.GetValueUInt16(response, 3);
                values[1] = modbus.GetValueUInt16(response, 5) * 0.01;
                values[2] = modbus.GetValueUInt16(response, 7) * 0.1;
                values[3] = modbus.GetValueUInt16(response, 9) * 0.1;
                values[4] = modbus.GetValueUInt16(response, 11);

                // Each entry gives the fixed trailing fields for `values[i]`, with codes 5001–5005
                // in the same order.
                var eqArray = new string[] { "1, 0, 5001, 7, 0, 0", "1, 0, 5002, 7, 0, 0", "1, 0, 5003, 7, 0, 0", "1, 0, 5004, 7, 0, 0", "1, 0, 5005, 7, 0, 0" };
                DateTime dtExec = DateTime.Now;
                queryResult = new string[5];
                for (int i = 0; i < 5; i++)
                    queryResult[i] = MainVar.MakeExecSQL("AddToData", $"{idFider}, '{dtExec.ToString(MainVar.cDTime)}', {values[i]:F5}, {eqArray[i]},100,0");
                ExecSqls();
            }
            catch (Exception ex)
            {
                string suffics = Capt + ": Ошибка чтения параметров качества";
                throw WWErrors.CatchException(ex, true, true, suffics);
            }
        }
        public override void LoadLogEventData()
        {  }
    }
}
