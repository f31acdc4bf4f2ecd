/*
 * Reads a meter over Modbus, serial or TCP, using function 3 reads, and turns the register values
 * into SQL calls for AddToData and AddToQuality. The constructor fixes the slave address, the
 * transport and the KT multiplier. HandShake checks the identity register and loads KTA and KTV,
 * which LoadEnergyParam later uses to pick a scale; until HandShake succeeds both stay 0. Every
 * read goes through GetData, which retries null replies and throws with the Modbus status once its
 * count runs out. LoadCurrent and LoadEnergyParam each collect all their statements first and pass
 * them to ExecSqls only after every read has succeeded, so a failed read writes nothing from that
 * call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;

namespace ARM
{
    public class Nemo96HD : MeterDevice
    {
        /// <summary>
        /// Modbus slave address taken from nCall; falls back to 1 when nCall does not parse as a
        /// byte (0 to 255).
        /// </summary>
        private readonly byte slaveId;
        private readonly modbus mb;
        /// <summary>
        /// Read from register 0x100 in HandShake; stays 0 until a handshake succeeds.
        /// </summary>
        private int KTA;
        /// <summary>
        /// Register 0x102 times 100, set in HandShake; the product KTA * KTV picks the scale in
        /// LoadEnergyParam.
        /// </summary>
        private int KTV;
        /// <summary>
        /// Multiplier for the four values in LoadCurrent, taken from NEMO96_AU_KOEF; stays 1 when
        /// that parameter is absent or unparsable.
        /// </summary>
        private readonly double KT = 1d;

        public Nemo96HD(IDataReader myRead, Connect con) : base(myRead, con)
        {
            if (!byte.TryParse(nCall, out slaveId)) { WWErrors.ToConsole(Properties.CommonResource.cNoCallWill1, this); slaveId = 1; }

            mb = new modbus(this) { Slave = slaveId };
            // Over a NetworkPort the frames use Modbus TCP, and the port's reopen count is set to
            // 0.
            if (comPort is NetworkPort) { mb.useModbusTCP = true; (comPort as NetworkPort).SetReopenCount(0); }
            // Both comma and dot are replaced by the current culture's separator before parsing,
            // so "0,5" and "0.5" both give 0.5 on any culture. A failed TryParse writes 0 into KT,
            // hence the reset to 1.
            if (MeterParam.ContainsKey("NEMO96_AU_KOEF") && !double.TryParse(MeterParam["NEMO96_AU_KOEF"].ToString().Replace(",", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator).Replace(".", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator), out KT)) { KT = 1d; }

            OnlyCurrent = true;
            useTimeRequest = false;
        }

        /// <summary>
        /// Sends function 3 reads of count registers starting at register and returns the values
        /// decoded as responseTypes. Each null reply uses up one of repCnt tries; after the last
        /// one, or at once when repCnt is 0 or less, it throws with mb.modbusStatus as the message.
        /// </summary>
        private object[] GetData(ushort register, ushort count, int repCnt, params Type[] responseTypes)
        {
            while (repCnt > 0)
            {
                var data = mb.sendRequest(3, register, count, responseTypes);
                if (data == null) repCnt--; else return data;
            }
            throw new Exception(mb.modbusStatus);
        }

        public override void HandShake(int repeat)
        {
            while (repeat-- > 0)
            {
                try
                {
                    ClearInputDataExt(true, true);
                    var data = GetData(0x300, 1, 3, typeof(ushort));
                    // Only identity values 0x1101 and 0x1111 are accepted; any other value throws,
                    // is logged in decimal and counts as a failed attempt.
                    if ((ushort)data[0] != 0x1101 && (ushort)data[0] != 0x1111)
                        throw new Exception(Properties.CommonResource.logUnknownMeterType + ((ushort)data[0]).ToString());

                    // The coefficient reads get their own retry count from GetRepeat(5), separate
                    // from the three tries used for the identity read.
                    int repeat2 = GetRepeat(5);
                    data = GetData(0x100, 1, repeat2, typeof(ushort)); KTA = (ushort)data[0];
                    // A raw value of 1 gives KTV 100; with KTA 50 the product is 5000, which
                    // selects the extra /100 scaling in LoadEnergyParam.
                    data = GetData(0x102, 1, repeat2, typeof(ushort)); KTV = (ushort)data[0] * 100;
                    WWErrors.ToConsole($"KTA={KTA} KTV={KTV}", this);
                    handshake = true;
                }
                catch (Exception exp)
                {
                    WWErrors.ToConsole(Capt + ": " + Properties.CommonResource.cConnectionError2, exp);
                    // A failed attempt goes back to the while test, so the break below is reached
                    // only after a success.
                    continue;
                }
                break;
            }
            // A successful attempt breaks out with repeat at 0 or more; when every attempt
            // failed the loop condition leaves repeat at -1, so only then is the exception thrown.
            if (repeat < 0)
                throw new Exception(Properties.CommonResource.cHandshakeNikError);
        }
        /// <summary>
        /// No clock is read from the device; the PC's local time is returned, and SetTime does
        /// nothing.
        /// </summary>
        public override DateTime GetTime() { return DateTime.Now; }
        public override void SetTime(DateTime newTime) { }
        /// <summary>
        /// Profile, archive and event loading have empty bodies, so nothing is read or written for
        /// them.
        /// </summary>
        public override void LoadProfileData() { }

        public override void LoadCurrent()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadCurrent, this);
            try
            {
                int repeat = GetRepeat(5);
                var querys = new List<string>();
                var dateTimeSpis = DateTime.Now;
                // Maps the four values read from 0x101C, in order, to perem codes 1, 3, 2 and 4,
                // so the second and third values are swapped.
                int[] perem = new int[] { 1, 3, 2, 4 };
                Type[] types = Enumerable.Repeat(typeof(uint), 4).ToArray();
                // Eight registers decode as four 32-bit unsigned values, two registers each.
                var data = GetData(0x101C, 8, repeat, types);
                for (int i = 0; i < 4; i++)
                {
                    double znach = (uint)data[i] * KT;
                    // Each value is first stored at the read time with field 8 and index 0.
                    querys.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + dateTimeSpis.ToString(MainVar.cDTime) + "', " + znach.ToString("F5") + ",1,1," + perem[i].ToString() + ",8,0,255,100,0"));

                    // dt and indexCp are the same on every pass. With meterInterval 30 and a read
                    // at 10:07, if RoundToNearest gives 10:00, indexCp is 600 / 30 + 1 = 21 and
                    // the 7-minute gap is under 10, so a slot row is added.
                    DateTime dt = dateTimeSpis.RoundToNearest(new TimeSpan(0, meterInterval, 0));
                    int indexCp = (dt.Hour * 60 + dt.Minute) / meterInterval + 1;
                    // Reads more than 10 minutes away from the rounded time add no slot row. A
                    // meterInterval of 0 ends in an exception inside the try, which the catch
                    // rethrows.
                    if (Math.Abs((dt - dateTimeSpis).TotalMinutes) < 10d)
                    {
                        querys.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + dt.ToString(MainVar.cDTime) + "', " + znach.ToString("F5") + ", 1, 1, " + perem[i].ToString() + ",30,0,255,100," + indexCp.ToString()));
                        GetGrPOK = true;
                        // Slot 1 is the period starting at midnight; there the value is also
                        // stored at dt with field 8, and GetAuOK is set.
                        if (indexCp == 1)
                        {
                            querys.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + dt.ToString(MainVar.cDTime) + "', " + znach.ToString("F5") + ",1,1," + perem[i].ToString() + ",8,0,255,100,0"));
                            GetAuOK = true;
                        }
                    }
                }
                queryResult = querys.ToArray(); ExecSqls();
            }
            catch (Exception exp) { string err = Capt + Properties.CommonResource.logErrorReadParam; throw WWErrors.CatchException(exp, true, true, err); }
        }

        public override void LoadArchiveData() { }

        public override void LoadEnergyParam()
        {
            WWErrors.ToConsole(Properties.CommonResource.logReadCurrentData, this);
            try
            {
                var querys = new List<string>();
                var dateTimeSpis = DateTime.Now;
                double result;
                int repeat = GetRepeat(5);
                ClearInputDataExt(true, true);

                Type[] types = Enumerable.Repeat(typeof(uint), 6).ToArray();
                // Six 32-bit values from 0x1000 are divided by 1000 and stored under codes 11, 12,
                // 13, 8, 9 and 10, in that order.
                var data = GetData(0x1000, 12, repeat, types);
                querys.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + ",'" + dateTimeSpis.ToString(MainVar.cDTime) + "'," + 11.ToString() + "," + ((uint)data[0] / 1000d).ToString("F3")));
                querys.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + ",'" + dateTimeSpis.ToString(MainVar.cDTime) + "'," + 12.ToString() + "," + ((uint)data[1] / 1000d).ToString("F3")));
                querys.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + ",'" + dateTimeSpis.ToString(MainVar.cDTime) + "'," + 13.ToString() + "," + ((uint)data[2] / 1000d).ToString("F3")));
                querys.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + ",'" + dateTimeSpis.ToString(MainVar.cDTime) + "'," + 8.ToString() + "," + ((uint)data[3] / 1000d).ToString("F3")));
                querys.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + ",'" + dateTimeSpis.ToString(MainVar.cDTime) + "'," + 9.ToString() + "," + ((uint)data[4] / 1000d).ToString("F3")));
                querys.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + ",'" + dateTimeSpis.ToString(MainVar.cDTime) + "'," + 10.ToString() + "," + ((uint)data[5] / 1000d).ToString("F3")));

                // Three 32-bit values followed by two 16-bit sign flags fill the eight registers
                // at 0x1014.
                types = Enumerable.Repeat(typeof(uint), 5).ToArray(); types[3] = typeof(ushort); types[4] = typeof(ushort);
                data = GetData(0x1014, 8, repeat, types);
                // A flag of 0 keeps the value positive; any other flag negates it.
                int rzn = (ushort)data[3] == 0 ? 1 : -1;
                // rzn times a uint is computed as long, so /100 is integer division that drops the
                // last two digits. With KTA * KTV at 5000 or more, 123456 becomes 1234 and then
                // 1.234; below 5000 it gives 123.456.
                result = KTA * KTV < 5000 ? rzn * (uint)data[0] / 1000d : rzn * (uint)data[0] / 100 / 1000d;
                querys.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + ",'" + dateTimeSpis.ToString(MainVar.cDTime) + "'," + 22.ToString() + "," + result.ToString("F3")));
                rzn = (ushort)data[4] == 0 ? 1 : -1;
                result = KTA * KTV < 5000 ? rzn * (uint)data[1] / 1000d : rzn * (uint)data[1] / 100 / 1000d;
                querys.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + ",'" + dateTimeSpis.ToString(MainVar.cDTime) + "'," + 23.ToString() + "," + result.ToString("F3")));
                // The third value of this block has no sign flag and is always stored as
                // non-negative.
                result = KTA * KTV < 5000 ? (uint)data[2] / 1000d : (uint)data[2] / 100 / 1000d;
                querys.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + ",'" + dateTimeSpis.ToString(MainVar.cDTime) + "'," + 24.ToString() + "," + result.ToString("F3")));

                // Only the signed first register feeds code 25, scaled by 1/100.
                data = GetData(0x1024, 2, repeat, typeof(short), typeof(ushort));
                result = (short)data[0] / 100d;
                querys.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + ",'" + dateTimeSpis.ToString(MainVar.cDTime) + "'," + 25.ToString() + "," + result.ToString("F3")));

                data = GetData(0x1026, 1, repeat, typeof(ushort));
                // One register divided by 10, written with one decimal as code 7.
                querys.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + ",'" + dateTimeSpis.ToString(MainVar.cDTime) + "'," + 7.ToString() + "," + ((ushort)data[0] / 10d).ToString("F1")));

                types = Enumerable.Repeat(typeof(uint), 3).ToArray();
                data = GetData(0x102C, 6, repeat, types);
                types = Enumerable.Repeat(typeof(ushort), 3).ToArray();
                // The three flags at 0x1032 give the signs for the three values just read from
                // 0x102C, matched by index.
                var data2 = GetData(0x1032, 3, repeat, types);

                rzn = (ushort)data2[0] == 0 ? 1 : -1;
                result = KTA * KTV < 5000 ? rzn * (uint)data[0] / 1000d : rzn * (uint)data[0] / 100 / 1000d;
                querys.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + ",'" + dateTimeSpis.ToString(MainVar.cDTime) + "'," + 1.ToString() + "," + result.ToString("F3")));

                rzn = (ushort)data2[1] == 0 ? 1 : -1;
                result = KTA * KTV < 5000 ? rzn * (uint)data[1] / 1000d : rzn * (uint)data[1] / 100 / 1000d;
                querys.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + ",'" + dateTimeSpis.ToString(MainVar.cDTime) + "'," + 2.ToString() + "," + result.ToString("F3")));

                rzn = (ushort)data2[2] == 0 ? 1 : -1;
                result = KTA * KTV < 5000 ? rzn * (uint)data[2] / 1000d : rzn * (uint)data[2] / 100 / 1000d;
                querys.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + ",'" + dateTimeSpis.ToString(MainVar.cDTime) + "'," + 3.ToString() + "," + result.ToString("F3")));

                types = Enumerable.Repeat(typeof(uint), 3).ToArray();
                // Codes 4, 5 and 6 use the same KTA * KTV scaling but have no sign flag.
                data = GetData(0x103E, 6, repeat, types);
                result = KTA * KTV < 5000 ? (uint)data[0] / 1000d : (uint)data[0] / 100 / 1000d;
                querys.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + ",'" + dateTimeSpis.ToString(MainVar.cDTime) + "'," + 4.ToString() + "," + result.ToString("F3")));
                result = KTA * KTV < 5000 ? (uint)data[1] / 1000d : (uint)data[1] / 100 / 1000d;
                querys.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + ",'" + dateTimeSpis.ToString(MainVar.cDTime) + "'," + 5.ToString() + "," + result.ToString("F3")));
                result = KTA * KTV < 5000 ? (uint)data[2] / 1000d : (uint)data[2] / 100 / 1000d;
                querys.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + ",'" + dateTimeSpis.ToString(MainVar.cDTime) + "'," + 6.ToString() + "," + result.ToString("F3")));

                // Three signed values, then three 16-bit flags in registers 0x1047 to 0x1049.
                types = Enumerable.Repeat(typeof(short), 6).ToArray(); types[3] = typeof(ushort); types[4] = typeof(ushort); types[5] = typeof(ushort);
                data = GetData(0x1044, 6, repeat, types);
                // Each signed value is divided by 100 before Cos2Angle; a flag equal to 2 flips
                // the sign of the result, and any other flag leaves it unchanged.
                result = MeterDevice.Cos2Angle((short)data[0] / 100d) * ((ushort)data[3] == 2 ? -1 : 1);
                querys.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + ",'" + dateTimeSpis.ToString(MainVar.cDTime) + "'," + 14.ToString() + "," + result.ToString("F3")));
                result = MeterDevice.Cos2Angle((short)data[1] / 100d) * ((ushort)data[4] == 2 ? -1 : 1);
                querys.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + ",'" + dateTimeSpis.ToString(MainVar.cDTime) + "'," + 15.ToString() + "," + result.ToString("F3")));
                result = MeterDevice.Cos2Angle((short)data[2] / 100d) * ((ushort)data[5] == 2 ? -1 : 1);
                querys.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + ",'" + dateTimeSpis.ToString(MainVar.cDTime) + "'," + 16.ToString() + "," + result.ToString("F3")));

                queryResult = querys.ToArray(); ExecSqls();
            }
            catch (Exception exp) { string err = Capt + Properties.CommonResource.logErrorReadParam; throw WWErrors.CatchException(exp, true, true, err); }
        }

        public override void LoadLogEventData() { }

    }//Nemo96HD
}//namespace
