/*
 * Converts JSON and object values into dates and doubles, and queues SQL calls that store
 * parameter values. JsonToDate parses text in one of two fixed formats chosen by the data type.
 * getValue converts a value and divides it. makeSql reads a named field from a row and parses it
 * as a number. It then adds an AddToQuality call to the caller's list and returns the number, or
 * null.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

using Npgsql;
using NpgsqlTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace ARM
{
    public partial class Esya_HES_DCU : MeterDevice
    {
        private bool JsonToDate(dynamic jdt, jDataType dType, out DateTime dt)
        {
            // An out parameter must be assigned on every path, so it is set before the null check.
            dt = DateTime.MinValue;
            if (jdt == null)
                return false;
            switch (dType)
            {
                case jDataType.jDate:
                case jDataType.jFull:
                    if (DateTime.TryParseExact(jdt.ToString(), "yyyy-MM-dd HH:mm:ss.ffffff", null, System.Globalization.DateTimeStyles.None, out dt))
                        return true;
                    break;
                default:
                    // Any other data type is parsed with the jDTimeAns format.
                    if (DateTime.TryParseExact(jdt.ToString(), jDTimeAns, null, System.Globalization.DateTimeStyles.None, out dt))
                        return true;
                    break;
            }
            return false;
        }
        private bool getValue(object val, out double res, int del = 1)
        {
            if (val == null)
            {
                res = 0;
                return false;
            }
            try
            {
                // For example, val "250" with del 10 gives 25.
                res = Convert.ToDouble(val) / del;
                return true;
            }
            catch
            {
                res = 0;
                return false;
            }
        }
        private double? makeSql(dynamic row, string denom, DateTime dt, int idFider, int idParam, List<string> querys, int precision = 6)
        {
            if (row != null && !string.IsNullOrEmpty(denom) && idParam > 0)
            {
                try
                {
                    // A missing field or non-numeric text throws here, and the empty catch turns
                    // that into a null result.
                    var value = double.Parse((string)(row[denom] ?? null)?.ToString());

                    if (value != null)
                    {
                        // The value is written with a fixed number of decimals, so with precision
                        // 6, 12.5 becomes "12.500000".
                        querys.Add(MainVar.MakeExecSQL("AddToQuality", string.Format("{0},'{1}',{2},{3}", idFider, dt.ToString(MainVar.cDTime), idParam, value.ToString(string.Format("F{0}", precision)))));
                    }
                    return value;
                }
                catch
                {
                }
            }

            return null;
        }
    }
}
