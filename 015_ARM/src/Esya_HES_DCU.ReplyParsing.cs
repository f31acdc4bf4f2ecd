/*
 * Turns one meter's row from a JSON reply into SQL statements appended to the caller's list. For
 * instant and current data it picks the row whose MeterNumber matches the channel serial and skips
 * it if the stored timestamp is not older. Otherwise it queues one statement per measured field
 * and derives reactive power from apparent and active power.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using JWT;
using JWT.Builder;
using JWT.Algorithms;
using JWT.Serializers;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace ARM
{
    public partial class Esya_HES_DCU : MeterDevice
    {
        private bool parseData(Channel ch, jDataType dType, dynamic data, List<string> querys)
        {
            DateTime dt = default;
            switch (dType)
            {
                case jDataType.Instant:
                case jDataType.Cur:
                    {
                        JArray rows = data["rows"] as JArray;
                        // Matching compares strings, so MeterNumber and the serial must format
                        // identically; a missing rows array yields null and nothing is queued.
                        dynamic row = rows?.FirstOrDefault(x => x["MeterNumber"]?.ToString() == ch.serial.ToString());

                        // ActionDate must have exactly six fractional-second digits; any other
                        // format leaves the row unprocessed.
                        if (row != null && DateTime.TryParseExact((string)row["ActionDate"]?.ToString(), "yyyy-MM-dd HH:mm:ss.ffffff", null, System.Globalization.DateTimeStyles.None, out dt))
                        {
                            // Reads the latest stored time for code 22, the code active power is
                            // written under below, so a reply already queued earlier is not queued
                            // again.
                            DateTime lastDate = GetLastDateExt(62, ch.idSlaveFider, ch.idSlaveMeter, 0, 22, out _, out bool res_lastDate);
                            // Equal timestamps also skip: stored 10:00:00 and reply 10:00:00
                            // queues nothing.
                            if (res_lastDate && lastDate >= dt)
                                break;

                            makeSql(row, "ActiveEnergy", dt, ch.idSlaveFider, -1, querys);
                            double? P = makeSql(row, "ActivePower", dt, ch.idSlaveFider, 22, querys);
                            makeSql(row, "ApparentEnergy", dt, ch.idSlaveFider, -1, querys);
                            double? S = makeSql(row, "ApparentPower", dt, ch.idSlaveFider, 24, querys);

                            makeSql(row, "L1Current", dt, ch.idSlaveFider, 8, querys);
                            makeSql(row, "L2Current", dt, ch.idSlaveFider, 9, querys);
                            makeSql(row, "L3Current", dt, ch.idSlaveFider, 10, querys);

                            makeSql(row, "L1Voltage", dt, ch.idSlaveFider, 11, querys, 4);
                            makeSql(row, "L2Voltage", dt, ch.idSlaveFider, 12, querys, 4);
                            makeSql(row, "L3Voltage", dt, ch.idSlaveFider, 13, querys, 4);

                            double? cos = makeSql(row, "SignedPowerFactor", dt, ch.idSlaveFider, 25, querys);

                            // Code 23 is written only when active power, apparent power and power
                            // factor all came back with values.
                            if (P.HasValue && S.HasValue && cos.HasValue)
                            {
                                // Reactive power Q = √(S² − P²), e.g. S=5, P=3 gives 4. If P
                                // exceeds S the result is taken as 0.
                                double val = System.Math.Sqrt(System.Math.Max(0.0, S.Value * S.Value - P.Value * P.Value));

                                querys.Add(MainVar.MakeExecSQL("AddToQuality",
                                    $"{ch.idSlaveFider},'{dt.ToString(MainVar.cDTime)}',23 ,{val}"));
                            }
                        }
                    }
                    break;
                // These data kinds queue nothing.
                case jDataType.Daily:
                case jDataType.Hours:
                case jDataType.Events:
                default: return false;
            }
            return false;
        }
    }
}
