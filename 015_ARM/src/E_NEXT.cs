/*
 * Polls a single-phase or three-phase meter over Modbus and turns its registers into SQL calls for
 * "AddToData" and "AddToQuality". The constructor looks up the meter type and slave address.
 * HandShake must succeed before LoadProfileData or LoadEnergyParam read energy totals or
 * instantaneous values. Each load method builds its statement list first and runs ExecSqls only
 * once all reads have succeeded. Time reads use the local clock, and archive and event loading do
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ARM {
    /// <summary>
    /// Meter driver whose register layout depends on is3F, which the constructor sets once and
    /// every read consults.
    /// </summary>
    public class E_NEXT : MeterDevice {
        /// <summary>
        /// Modbus channel bound to this device, with Slave set to the logical number from CallNum.
        /// </summary>
        readonly modbus mb;

        /// <summary>
        /// True only when nametype equals "e.control.w08/w09" exactly. Any other value, including a
        /// failed lookup, selects the single-phase layout.
        /// </summary>
        private readonly bool is3F;

        public E_NEXT (IDataReader myRead, Connect con) : base(myRead, con) {
            try { // будет ошибка, если работающая программа обновится
                // Resolves the type name from the meter's subtype. Any exception here, such as a
                // non-numeric idDevice or a failed query, is swallowed, so nametype keeps whatever
                // value it already had.
                nametype = ModuleDB.SelectString("select nametype from sp_usertypeschet where idsubtype = (select idsubtypeschet from t_schet where idschet=" + long.Parse(myRead["idDevice"]?.ToString()) + ")");
            } catch { }
            is3F = nametype == "e.control.w08/w09";

            // CallNum must parse as a byte (0–255). Anything else, such as "300" or an empty
            // string, logs a warning and falls back to slave 1.
            if (!byte.TryParse(myRead ["CallNum"].ToString (), out byte meterAddr)) {
                WWErrors.ToConsole($"Не вірно вказано логічний номер ({myRead ["CallNum"].ToString ()})!!! " +
                    "Буде використано номер за замовчуванням (1).", this);
                meterAddr = 1;
            }
            mb = new modbus (this) { Slave = meterAddr };
            // Time is never requested from the device; GetTime below just returns the PC clock.
            useTimeRequest = false;
        }

        public override void HandShake (int repeat) {
            // Post-decrement loop: a success breaks with repeat at 0 or more, while exhausting all
            // attempts leaves repeat at -1. For example, repeat=2 fails twice and ends at -1;
            // repeat=0 never tries and also ends at -1.
            while (repeat-- > 0) {
                try {
                    // Reads two registers from address 0 only as a link check. The decoded value
                    // is not used, and a null reply counts as a failed attempt.
                    if (mb.sendRequest (0, 2, new[] { typeof(uint) }) == null) continue;
                    // The serial comes from nMeter, not from the reply. A parse failure is caught
                    // below and consumes an attempt.
                    MeterSerial = ulong.Parse(nMeter);
                    handshake = true;
                } catch (Exception e) {
                    WWErrors.ToConsole(Capt + ": " + ARM.Properties.CommonResource.cConnectionError2, e);
                    continue;
                }

                break;
            }

            // -1 can only be reached when no attempt hit the break.
            if (repeat == -1)
                throw new Exception(ARM.Properties.CommonResource.cHandshakeNikError);
        }

        public override DateTime GetTime () {
            return DateTime.Now;
        }

        public override void SetTime (DateTime newTime) {
        }

        /// <summary>
        /// Writes one current reading per energy channel. When the clock is near an interval
        /// boundary, it also writes an interval row for that boundary.
        /// </summary>
        public override void LoadProfileData () {
            WWErrors.ToConsole("Читання показань з лічильника", this);
            var gp = false;
            try {
                // Three-phase meters read 4 uint values from 0x0004; single-phase meters read 2
                // from 0x0008. Each uint spans two registers, so the register count is doubled.
                ushort addrS = (ushort)(is3F ? 0x0004 : 0x0008), regCnt = (ushort)(is3F ? 4 : 2);
                var res = mb.sendRequest (addrS, (ushort)(2 * regCnt), Enumerable.Repeat (typeof(uint), regCnt).ToArray ());
                if (res == null)
                    throw new Exception ("Помилка читання даних з лічильника: " + mb.modbusStatus);
                DateTime current = DateTime.Now;
                DateTime rounded = current.RoundToNearest (new TimeSpan (0, meterInterval, 0));
                // Interval index within the day, starting at 1. With meterInterval=30 and
                // rounded=10:30, (630)/30+1 = 22; with rounded=00:00 it is 1.
                int halfHour = (rounded.Hour * 60 + rounded.Minute) / meterInterval + 1;
                List<string> lq = new List<string> ();
                // Maps the reading's position in the reply to the channel code passed to
                // AddToData. Its length must match regCnt.
                var tCodes = is3F ? new int[] { 3, 4, 2, 1 } : new int[] { 2, 1 };
                // P+, P-, Q+, Q-
                for (var i = 0; i < regCnt; i++) {
                    // Raw counts are scaled by 1/100, so 123456 becomes 1234.56 and is written
                    // with five decimals.
                    var val = (uint)res [i] / 100d;
                    // Current reading at the actual read time, with the code 8 fixed in the
                    // parameter list and interval 0.
                    lq.Add (MainVar.MakeExecSQL ("AddToData", idFider + ", '" + current.ToString (MainVar.cDTime) + "', " + val.ToString ("F5") + ", 1, 1, " + tCodes [i] + ", 8, 0, 255, 100, 0"));
                    // Only within 5 minutes of the rounded time, for example 10:27 or 10:33 when
                    // rounded is 10:30, is the reading also stored as the value for that interval.
                    if (Math.Abs ((rounded - current).TotalMinutes) < 5) {
                        lq.Add (MainVar.MakeExecSQL ("AddToData", idFider + ", '" + rounded.ToString (MainVar.cDTime) + "', " + val.ToString ("F5") + ", 1, 1, " + tCodes [i] + ", 30, 0, 255 ,100," + halfHour));
                        gp = true;

                        // At the first interval of the day, the same value is also stored as a
                        // code-8 reading stamped at the rounded time.
                        if (halfHour == 1)
                            lq.Add (MainVar.MakeExecSQL ("AddToData", idFider + ", '" + rounded.ToString (MainVar.cDTime) + "', " + val.ToString ("F5") + ", 1, 1, " + tCodes [i] + ", 8, 0, 255 ,100,0"));
                    }
                }
                queryResult = lq.ToArray ();
                ExecSqls ();
                // gp records whether any interval row was produced. OnlyCurrent and GetGrPOK
                // follow it, while GetAuOK is set whenever the read succeeded.
                GetAuOK = true;
                GetGrPOK = gp;
                OnlyCurrent = gp;
            } catch (Exception e) {
                string st = Capt + ": Помилка читання показань";
                // Wraps the error with the device caption and rethrows it, so no SQL from this
                // call has run.
                throw WWErrors.CatchException(e, true, true, st);
            }
        }

        public override void LoadArchiveData () {
        }

        public override void LoadEnergyParam () {
            WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadEnergyParam, this);
            try {
                List<string> lq = new List<string> ();
                DateTime current = DateTime.Now;
                // Three-phase meters read one block at 0x0080 plus a separate frequency register.
                // Single-phase meters read 6 registers at 0x000C.
                if (is3F) {
                    ushort addrS = 0x0080, regCnt = 25;
                    // Default decoding is ushort. The entries set below switch individual values
                    // to int, short or uint, so reply indexes follow this types array rather than
                    // raw register offsets.
                    var types = Enumerable.Repeat (typeof(ushort), 22).ToArray ();
                    types[6] = types[10] = typeof (int);
                    types[7] = types[8] = types[9] = types[11] = types[12] = types[13] = typeof (short);
                    types[14] = typeof (uint);
                    var res = mb.sendRequest (addrS, regCnt, types);
                    if (res == null)
                        throw new Exception ("Помилка читання даних з лічильника: " + mb.modbusStatus);
                    // Voltages are scaled by 1/10, so 2301 becomes 230.1.
                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.UA + "," + ((ushort)res [0] / 10d).ToString ()));
                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.UB + "," + ((ushort)res [1] / 10d).ToString ()));
                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.UC + "," + ((ushort)res [2] / 10d).ToString ()));
                    // Currents are scaled by 1/100, so 512 becomes 5.12.
                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.IA + "," + ((ushort)res [3] / 100d).ToString ()));
                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.IB + "," + ((ushort)res [4] / 100d).ToString ()));
                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.IC + "," + ((ushort)res [5] / 100d).ToString ()));
                    // These values are decoded as signed short and scaled by 1/1000, so negative
                    // readings keep their sign.
                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.PhiA + "," + ((short)res [7] / 1000d).ToString ()));
                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.PhiB + "," + ((short)res [8] / 1000d).ToString ()));
                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.PhiC + "," + ((short)res [9] / 1000d).ToString ()));
                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.UAng + "," + ((short)res [11] / 1000d).ToString ()));
                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.VAng + "," + ((short)res [12] / 1000d).ToString ()));
                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.UWAng + "," + ((short)res [13] / 1000d).ToString ()));

                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.P + "," + ((ushort)res [15] / 1000d).ToString ()));
                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.Q + "," + ((ushort)res [16] / 1000d).ToString ()));
                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.S + "," + ((ushort)res [17] / 1000d).ToString ()));
                    // The int and uint values at indexes 6, 10 and 14 are scaled by 1/1000.
                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.Pa + "," + ((int)res [6] / 1000d).ToString ()));
                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.Pr + "," + ((int)res [10] / 1000d).ToString ()));
                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.Pf + "," + ((uint)res [14] / 1000d).ToString ()));
                    // The raw value is divided by 1000, passed through Math.Acos and converted
                    // from radians to degrees, then rounded to 2 decimals. For example, 866 gives
                    // acos(0.866), about 30.00.
                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.PhiSum + "," + (Math.Round (Math.Acos((ushort)res [19] / 1000d) / (Math.PI / 180), 2, MidpointRounding.AwayFromZero)).ToString ()));
                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.Cos + "," + (Math.Round (Math.Acos((ushort)res [20] / 1000d) / (Math.PI / 180), 2, MidpointRounding.AwayFromZero)).ToString ()));
                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.Ksp + "," + (Math.Round (Math.Acos((ushort)res [21] / 1000d) / (Math.PI / 180), 2, MidpointRounding.AwayFromZero)).ToString ()));
                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.kU + "," + ((ushort)res [18] / 1000d).ToString ()));

                    addrS = 0x11;
                    regCnt = 2;
                    // Frequency is read from 0x11 as a single ushort scaled by 1/100, so 5001
                    // becomes 50.01.
                    res = mb.sendRequest (addrS, regCnt, Enumerable.Repeat (typeof(ushort), 1).ToArray ());
                    if (res == null)
                        throw new Exception ("Помилка читання даних з лічильника: " + mb.modbusStatus);
                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.F + "," + ((ushort)res [0] / 100d).ToString ()));
                }
                else
                { // 1Ф счётчик
                    ushort addrS = 0x000C, regCnt = 6;
                    // Six ushort values are read, and their positions 0–5 feed the statements
                    // below. Some positions are written under more than one measurement type.
                    var res = mb.sendRequest (addrS, regCnt, Enumerable.Repeat (typeof(ushort), 6).ToArray ());
                    if (res == null)
                        throw new Exception ("Помилка читання даних з лічильника: " + mb.modbusStatus);
                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.UA + "," + ((ushort)res [0] / 10d).ToString ()));

                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.IA + "," + ((ushort)res [1] / 100d).ToString ()));
                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.PhiA + "," + ((ushort)res [2] / 1000d).ToString ()));
                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.UAng + "," + ((ushort)res [3] / 1000d).ToString ()));

                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.Pa + "," + ((ushort)res [2] / 1000d).ToString ()));
                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.Pr + "," + ((ushort)res [3] / 1000d).ToString ()));

                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.PhiSum + "," + (Math.Round (Math.Acos((ushort)res [4] / 1000d) / (Math.PI / 180), 2, MidpointRounding.AwayFromZero)).ToString ()));
                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.kU + "," + ((ushort)res [4] / 1000d).ToString ()));

                    lq.Add (MainVar.MakeExecSQL ("AddToQuality", idFider + ",'" + current.ToString (MainVar.cDTime) + "'," + (int)MeasType.F + "," + ((ushort)res [5] / 100d).ToString ()));
                }
                // All statements run together only after every read has succeeded. A null reply
                // throws before anything is written.
                queryResult = lq.ToArray ();
                ExecSqls ();
            } catch (Exception e) {
                string st = Capt + ARM.Properties.CommonResource.logLoadEnergyParamError;
                throw WWErrors.CatchException(e, true, true, st);
            }
        }

        public override void LoadLogEventData () {
        }
    }
}
