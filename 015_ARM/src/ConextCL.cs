/*
 * Polls an inverter over Modbus for its identity, its clock, its accumulated energy and its
 * electrical and power-quality readings, and turns the readings into stored-procedure calls for
 * the database. The constructor takes the Modbus slave address from the CallNum column and builds
 * one modbus object, which every later register read goes through. HandShake repeats an identity
 * read until the device answers or the attempts run out. LoadArchiveData and LoadEnergyParam read
 * registers and divide each value by ten. They collect AddToData or AddToQuality calls in a list
 * and hand that list over through queryResult before calling ExecSqls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace ARM
{
    public class ConextCL : MeterDevice
    {
        /// <summary>
        /// Modbus client shared by all reads of this device; it is created once in the constructor
        /// with Slave set, so every request goes to the same slave address.
        /// </summary>
        readonly modbus _mb;
        /// <summary>
        /// Modbus slave address, 0–255 because it is a byte; it is filled from CallNum or falls
        /// back to 10.
        /// </summary>
        readonly byte _slaveId;
        public ConextCL(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            // byte.TryParse fails for text that is not a number, for a negative number and for a
            // number above 255. For example "300" fails, is logged, and the address becomes 10.
            if (!byte.TryParse(myRead["CallNum"].ToString(), out _slaveId))
            {
                WWErrors.ToConsole("Не вірно вказано логічний номер (" + myRead["CallNum"].ToString() + ")!!! Буде використано номер за замовчуванням (10).", this);
                _slaveId = 10;
            }
            // _slaveId is final by this point, so it is copied into the client's Slave before any
            // request is made.
            _mb = new modbus(this) { Slave = _slaveId };
        }
        /// <summary>
        /// Each attempt first reads the model string at register 1. Only when that read returns
        /// non-null are the serial number, inverter name and firmware version read and logged,
        /// after which the handshake flag is set.
        /// </summary>
        public override void HandShake(int repeat)
        {
            while (repeat-- > 0)
            {
                // A null result means the device did not answer this attempt, so the loop tries
                // again while repeat lasts.
                object[] types = _mb.sendRequest(1, 9, typeof(string));
                if (types != null)
                {
                    WWErrors.ToConsole("Модель пристрою: " + types[0], this);
                    // The serial number, inverter name and firmware are each read as strings of
                    // 10, 10 and 5 registers starting at 20, 40 and 832.
                    object[] serialNumbers = _mb.sendRequest(20, 10, typeof(string));
                    WWErrors.ToConsole("Серійний номер: " + serialNumbers[0], this);
                    object[] Pnames = _mb.sendRequest(40, 10, typeof(string));
                    WWErrors.ToConsole("Модель інвертора:" + Pnames[0], this);
                    object[] versions = _mb.sendRequest(832, 5, typeof(string));
                    WWErrors.ToConsole("Версія ПЗ:" + versions[0], this);
                    handshake = true;
                    break;
                }
            }
            // The post-decrement leaves repeat at -1 only when the loop ends because its condition
            // failed, which means no attempt succeeded; this includes a starting value of 0. A
            // break on the last attempt leaves repeat at 0, so no exception is thrown.
            if (repeat == -1)
                throw new System.Exception(Properties.CommonResource.cHandshakeNikError);
        }
        /// <summary>
        /// Register 6432 is read as an unsigned 32-bit count of seconds and added to 1970-01-01
        /// 00:00:00. For example 86400 gives 1970-01-02 00:00:00. The resulting DateTime has no
        /// Kind set.
        /// </summary>
        public override System.DateTime GetTime() {
            double val = _mb.readValue_Uint(6432);
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(val);
            return dt;
        }
        public override void SetTime(System.DateTime newTime)
        {
        }

        public override void LoadProfileData()
        {
        }
        public override void LoadArchiveData()
        {
            // Tariff index passed to SaveCurrentAu; only tariff 1 is written by this method.
            int ИндексТекущийТариф = 1;
            //запитуємо поточне значення енергії
            WWErrors.ToConsole(Properties.CommonResource.logLoadCurrent, this);
            // Register 2050 holds total energy in tenths, so a raw 12345 becomes 1234.5. This
            // value also seeds the running total used for the daily rows below.
            double T1EnergyCurrent = _mb.readValue_Uint(2050)/10.0;
            List<string> qrs;
            // The current reading is stored with the device time from GetTimeSmart. SaveCurrentAu
            // on the next line is passed DateTime.Now instead.
            qrs = new List<string>() { MainVar.MakeExecSQL("AddToData", idFider + ", '" + GetTimeSmart().ToString(MainVar.cDTime) + "', " + T1EnergyCurrent + ", 1, 1, 1, 8, 0, 255,1,0") };
            qrs.AddRange(SaveCurrentAu(ИндексТекущийТариф, T1EnergyCurrent, DateTime.Now));
            queryResult = qrs.ToArray();
            ExecSqls();
            // ToArray copied the rows into a new array, so clearing the list here leaves
            // queryResult intact and lets the same list collect the daily rows.
            qrs.Clear();
            //запитуємо добові значення енергії за попередні (до 7) доби
            DateTime idx = GetLastDataBillingV2(idDevice, PortID);
            WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveDataLastData + idx + "]", this);
            // Daily rows are dated at midnight of the device's current day and then stepped back
            // one day per register.
            DateTime curDay = GetTimeSmart().Date;
            // Keeps at most 7 back days, since larger gaps are capped; e.g. a gap of 3 days
            // reads 3 registers, while a gap of 9 is capped at 7 back days.
            int headDays = Math.Min(GetCountDays(idx, GetTimeSmart()), 7);
            // When headDays is zero or negative the loop body never runs, and only an empty batch
            // is sent below.
            for (int i = 0; i < headDays; i++)
            {
                // Daily values are 32-bit, so each one takes two registers. For i = 0, 1, 2 the
                // reads are 2052, 2054 and 2056, each divided by ten.
                double T1EnergyDay = _mb.readValue_Uint((ushort)(2052 + i * 2))/10.0;
                // The running total goes down by each day's value before it is stored. With a
                // total of 1000.0 and day values of 5.0 and 4.0, the row for curDay gets 995.0 and
                // the row for curDay−1 gets 991.0.
                T1EnergyCurrent -= T1EnergyDay;
                qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + curDay.AddDays(-i).ToString(MainVar.cDT) + "', " + T1EnergyCurrent.ToString() + ", 1, 1, 1, 8, 0, 255,1,0"));
            }
            queryResult = qrs.ToArray();
            ExecSqls();
            // Both flags are set only after both batches have been passed to ExecSqls. They are
            // not reached if an earlier call throws.
            OnlyCurrent = true;
            GetAuOK = true;
        }
        public override void LoadEnergyParam()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadEnergyParam, this);
            // All rows are collected here and sent in one batch at the end of the method.
            List<string> qrs = new List<string>();
            double val;
            // A single timestamp is read once and used for every row, so all readings in this
            // batch share one time.
            DateTime dtNow = GetTimeSmart();
            // Voltages, currents, frequency and per-phase power are scaled by ten. They are
            // written through AddToData with the Params code as the parameter id.
            val = _mb.readValue_Short(5897)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtNow.ToString(MainVar.cDTime) + "', " + val + ",0,0," + (int)Params.U_A + ",7,0, 255,0,0"));

            val = _mb.readValue_Short(5898)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtNow.ToString(MainVar.cDTime) + "', " + val + ",0,0," + (int)Params.U_B + ",7,0, 255,0,0"));

            val = _mb.readValue_Short(5899)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtNow.ToString(MainVar.cDTime) + "', " + val + ",0,0," + (int)Params.U_C + ",7,0, 255,0,0"));

            val = _mb.readValue_Short(6139)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtNow.ToString(MainVar.cDTime) + "', " + val + ",0,0," + (int)Params.I_A + ",7,0, 255,0,0"));

            val = _mb.readValue_Short(6140)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtNow.ToString(MainVar.cDTime) + "', " + val + ",0,0," + (int)Params.I_B + ",7,0, 255,0,0"));

            val = _mb.readValue_Short(6141)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtNow.ToString(MainVar.cDTime) + "', " + val + ",0,0," + (int)Params.I_C + ",7,0, 255,0,0"));

            // Frequency is read unsigned. The phase currents and powers around it use
            // readValue_Short, which lets those values come out negative.
            val = _mb.readValue_UShort(6146)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtNow.ToString(MainVar.cDTime) + "', " + val + ",0,0," + (int)Params.F + ",7,0, 255,0,0"));

            val = _mb.readValue_Short(6171)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtNow.ToString(MainVar.cDTime) + "', " + val + ",0,0," + (int)Params.P_A + ",7,0, 255,0,0"));

            val = _mb.readValue_Short(6172)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtNow.ToString(MainVar.cDTime) + "', " + val + ",0,0," + (int)Params.P_B + ",7,0, 255,0,0"));

            val = _mb.readValue_Short(6173)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dtNow.ToString(MainVar.cDTime) + "', " + val + ",0,0," + (int)Params.P_C + ",7,0, 255,0,0"));

            // Якість електроенергії

            val = _mb.readValue_Short(5889)/10.0;
            // Quality rows use a shorter argument list than AddToData: feeder id, time, Params
            // code, then the value.
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.KUabcн + "," + val));
            val = _mb.readValue_UShort(6129)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.KUoн + "," + val));
            val = _mb.readValue_Short(6132)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.KUn2 + "," + val));
            val = _mb.readValue_Short(6136)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.KUn3 + "," + val));
            val = _mb.readValue_Short(6137)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.KUn4 + "," + val));
            val = _mb.readValue_Short(6138)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.KUn5 + "," + val));
            val = _mb.readValue_Short(6142)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.KUn6 + "," + val));
            val = _mb.readValue_Short(6143)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.KUn7 + "," + val));
            val = _mb.readValue_Short(6144)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.KUn8 + "," + val));
            val = _mb.readValue_Short(6145)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.KUn9 + "," + val));

            val = _mb.readValue_UShort(6168)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.KIabcн + "," + val));
            val = _mb.readValue_UShort(6169)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.KIoн + "," + val));
            val = _mb.readValue_UShort(6170)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.KIn2 + "," + val));
            val = _mb.readValue_Short(6185)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.KIn3 + "," + val));
            val = _mb.readValue_Short(6186)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.KIn4 + "," + val));
            val = _mb.readValue_Short(6191)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.KIn5 + "," + val));

            // From register 40072 the reads move to a separate address range. It holds the U2, U0
            // and M0 per-phase values and the unbalance, distortion and interharmonic quantities
            // that follow.
            val = _mb.readValue_UShort(40072)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.U2a + "," + val));
            val = _mb.readValue_UShort(40073)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.U2b + "," + val));
            val = _mb.readValue_UShort(40074)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.U2c + "," + val));

            val = _mb.readValue_UShort(40075)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.U0a + "," + val));
            val = _mb.readValue_UShort(40077)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.U0b + "," + val));
            val = _mb.readValue_UShort(40078)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.U0c + "," + val));

            val = _mb.readValue_UShort(40079)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.M0a + "," + val));
            val = _mb.readValue_UShort(40080)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.M0b + "," + val));
            val = _mb.readValue_UShort(40081)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.M0c + "," + val));

            val = _mb.readValue_UShort(40082)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.U21aбс + "," + val));
            val = _mb.readValue_Short(40084)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.U12bbc + "," + val));
            val = _mb.readValue_UShort(40086)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.U0abс + "," + val));
            val = _mb.readValue_Short(40088)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.U0bбс + "," + val));

            val = _mb.readValue_Short(40090)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.KU2н + "," + val));
            // This is the only 32-bit read in the method; every other register here is read as a
            // single 16-bit value.
            val = _mb.readValue_Uint(40094)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.KU0н + "," + val));

            val = _mb.readValue_UShort(40141)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.Uvpbвп + "," + val));
            val = _mb.readValue_UShort(40142)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.Uvpaвп + "," + val));
            val = _mb.readValue_Short(40143)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.Uvpcвп + "," + val));

            val = _mb.readValue_UShort(40161)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.IvpAвп + "," + val));
            val = _mb.readValue_UShort(40162)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.IvpBвп + "," + val));
            val = _mb.readValue_Short(40163)/10.0;
            qrs.Add(MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dtNow.ToString(MainVar.cDTime) + "'," + (int)Params.IvpCвп + "," + val));

            // The whole batch is sent at once, so nothing from this method reaches ExecSqls unless
            // every read above has completed.
            queryResult = qrs.ToArray();
            ExecSqls();
        }
        public override void LoadLogEventData()
        {
        }
    }
}
