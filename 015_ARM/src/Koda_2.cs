/*
 * Polls a Modbus slave whose address comes from nCall and records two integer readings. HandShake
 * retries a one-register holding read until a reply arrives. LoadProfileData then reads two 32-bit
 * integers and stores them as quality rows under codes 1002 and 1003. Only when the clock is
 * within three minutes of an interval boundary does it also store them as interval data, first
 * replacing each with the previous interval's stored value when the two differ by less than 50.
 * Statements are collected into the inherited queryResult and run together by ExecSqls, and time
 * is taken from the local clock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ARM.Properties;

namespace ARM
{
    public class Koda_2 : MeterDevice
    {
        /// <summary>
        /// Modbus slave address, set once in the constructor and copied into mb.Slave.
        /// </summary>
        private readonly byte slaveId;
        private readonly modbus mb;

        public Koda_2(IDataReader myRead, Connect con) : base(myRead, con)
        {
            // byte.TryParse rejects non-numeric text and values outside 0 to 255, such as "300" or
            // "abc"; in that case a warning is logged and slaveId becomes 1.
            if (!byte.TryParse(nCall, out slaveId))
            {
                WWErrors.ToConsole(CommonResource.cNoCallWill1, this);
                slaveId = 1;
            }

            mb = new modbus(this) { Slave = slaveId, useExtFunc = true };
            useTimeRequest = false;
        }

        /// <summary>
        /// A reply to reading holding register 1 as one ushort counts as success. The loop ends
        /// with repeat at -1 only when every attempt failed: with repeat 2, failures leave it at 1,
        /// then 0, and the final 0 &gt; 0 test decrements it to -1. A break keeps it at 0 or above.
        /// Passing 0 throws at once.
        /// </summary>
        public override void HandShake(int repeat)
        {
            while (repeat-- > 0)
            {
                try
                {
                    ClearInputDataExt(true, true);
                    object[] res = mb.sendRequest(3, 1, 1, typeof(ushort));

                    if (res == null)
                        continue;

                    ushort val = (ushort)res[0];

                    handshake = true;
                    break;
                }
                catch (Exception ex)
                {
                    // The exception is logged and the loop moves on to the next attempt instead of
                    // ending the handshake.
                    WWErrors.ToConsole(Capt + ": " + CommonResource.cConnectionError2, ex);
                }
            }
            if (repeat == -1)
                throw new Exception(CommonResource.cHandshakeNikError);
        }

        public override DateTime GetTime()
        {
            // Returns the computer's local clock rather than a time read from the device.
            return DateTime.Now;
        }
        public override void SetTime(DateTime newTime)
        {
        }
        public override void LoadProfileData()
        {
            WWErrors.ToConsole(CommonResource.logReadCurrentData, this);
            try
            {
                List<string> queryResult = new List<string>();
                DateTime dtEnergy = DateTime.Now;

                ClearInputDataExt(true, true);
                // Function 3 from register 2, four registers decoded as two ints; result[0] goes
                // to code 1002 and result[1] goes to code 1003.
                object[] result = mb.sendRequest(3, 2, 4, typeof(int), typeof(int));
                if (result == null)
                    throw new Exception(CommonResource.logErrorReadPacket);

                // int.ToString("F2") adds two zero decimals, e.g. 230 becomes 230.00 under a
                // culture that uses a dot separator.
                queryResult.Add(
                    MainVar.MakeExecSQL("AddToQuality",
                                       idFider.ToString() + "," +
                                       "'" + dtEnergy.ToString(MainVar.cDTime) + "'," +
                                       1002 + "," +
                                       ((int)result[0]).ToString("F2")));
                queryResult.Add(
                    MainVar.MakeExecSQL("AddToQuality",
                                       idFider.ToString() + "," +
                                       "'" + dtEnergy.ToString(MainVar.cDTime) + "'," +
                                       1003 + "," +
                                       ((int)result[1]).ToString("F2")));

                // tDt is the interval boundary that RoundToNearest gives for now; interval rows
                // are written only when it lies within three minutes of the current time.
                DateTime tDt = ClassExtentions.RoundToNearest(dtEnergy, new TimeSpan(0, meterInterval, 0));
                if (Math.Abs((tDt - dtEnergy).TotalMinutes) < 3)
                {
                    object resDB = ModuleDB.SelectScalar("select val_pokaz from d_gr where idfiders={0} and dr={1} and dt={2}",
                                                    idFider, 1002, MainVar.DateToDateTimeFormat(tDt.AddMinutes(-meterInterval)));
                    // If the value stored for the previous interval differs from the new reading
                    // by less than 50, the stored value is reused. For example, stored 1200 and
                    // read 1230 give 1200, while read 1260 is kept. The quality rows added above
                    // already hold the raw reading.
                    if (resDB != null && (Math.Abs(int.Parse(resDB.ToString()) - (int)result[0]) < 50))
                        result[0] = int.Parse(resDB.ToString());

                    resDB = ModuleDB.SelectScalar("select val_pokaz from d_gr where idfiders={0} and dr={1} and dt={2}",
                                                    idFider, 1003, MainVar.DateToDateTimeFormat(tDt.AddMinutes(-meterInterval)));
                    if (resDB != null && (Math.Abs(int.Parse(resDB.ToString()) - (int)result[1]) < 50))
                        result[1] = int.Parse(resDB.ToString());

                    // Interval number within the day, counting from 1: with a 30-minute interval
                    // and tDt 10:30, 630 / 30 + 1 = 22, and midnight gives 1.
                    int iHalfHour = (tDt.Hour * 60 + tDt.Minute) / meterInterval + 1;
                    queryResult.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" +
                        tDt.ToString(MainVar.cDTime) + "', " + ((int)result[0]).ToString("F2") + ", 1, 1, " + 1002 + ", 30, 0, 255 ,100," + iHalfHour.ToString()));
                    queryResult.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" +
                        tDt.ToString(MainVar.cDTime) + "', " + ((int)result[1]).ToString("F2") + ", 1, 1, " + 1003 + ", 30, 0, 255 ,100," + iHalfHour.ToString()));

                    GetGrPOK = true;
                }
                // The local list shadows the inherited queryResult field, so this. is what stores
                // the collected statements in the field before ExecSqls runs.
                this.queryResult = queryResult.ToArray();
                ExecSqls();
            }
            catch (Exception ex)
            {
                string msgErr = Capt + CommonResource.logErrorReadParam;
                // Any failure, including the exception thrown for a null reply above, is passed to
                // WWErrors.CatchException with the caption-prefixed message, and its result is
                // thrown.
                throw WWErrors.CatchException(ex, true, true, msgErr);
            }
        }
        public override void LoadArchiveData()
        {
        }
        public override void LoadEnergyParam()
        {
        }
        public override void LoadLogEventData()
        {
        }
    }
}
