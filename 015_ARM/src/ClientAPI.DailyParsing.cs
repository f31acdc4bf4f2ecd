/*
 * Turns a sequence of JSON readings into daily profile records appended to the caller's list. Each
 * row's logical device name selects a meter, looked up only when the name changes, and rows with
 * no matching meter are skipped. Every group of four auObis fields yields one record holding a
 * total and three tariff values, each divided by tokW.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Npgsql;
using QualeTo;
using Oracle.DataAccess.Client;
using TelnoVik; 
using ComponentFactory.Krypton.Toolkit;
using System.Data.SqlClient;

namespace ARM
{
    public partial class ClientAPI
    {
        // Collect Autoread ans write into cDailyProfile table
        private void json2Autoread(dynamic data, List<cDailyProfile> alist)
        {
            string serialNumber = "";
            Channel alm = null;
            foreach (var obj in data)
            {
                // An empty name keeps the previous meter, so such rows go to the last named
                // device; findMeter runs once per consecutive run of equal names.
                if (Convert.ToString(obj["logical_device_name"]) != serialNumber && !String.IsNullOrEmpty(Convert.ToString(obj["logical_device_name"])))
                {
                    serialNumber = Convert.ToString(obj["logical_device_name"]);
                    alm = findMeter(serialNumber);
                }
                if (alm != null)
                {
                    DateTime start = Convert.ToDateTime(obj["date_time"]);
                    double? tmpVal = null;

                    // auObis is read in groups of four (total, then three tariffs), so its length
                    // must be a multiple of four for i + 3 to stay in range.
                    for (int i = 0; i < auObis.Length; i += 4)
                    {
                        if (tryConvertVal(obj[auObis[i]], ref tmpVal))
                        {
                            cDailyProfile rec = new cDailyProfile();
                            rec.serial = (int)alm.serial;
                            rec.dt = start;
                            // The number after the first underscore of the total field's name
                            // becomes dr, with 15 stored as 1; for example a name like x_15_y
                            // gives dr = 1 and x_2_y gives 2.
                            int dr = int.Parse(auObis[i].Split('_')[1]);
                            rec.dr = (sbyte)(dr == 15 ? 1 : dr);
                            rec.tall = tmpVal / tokW;

                            // Each tariff value is set only when its own field converts; otherwise
                            // it keeps the record's default.
                            if (tryConvertVal(obj[auObis[i + 1]], ref tmpVal))
                            {
                                rec.t1 = tmpVal / tokW;
                            }
                            if (tryConvertVal(obj[auObis[i + 2]], ref tmpVal))
                            {
                                rec.t2 = tmpVal / tokW;
                            }
                            if (tryConvertVal(obj[auObis[i + 3]], ref tmpVal))
                            {
                                rec.t3 = tmpVal / tokW;
                            }
                            // A null tmpVal divided by tokW stays null, so records without a
                            // usable total are dropped.
                            if (rec.tall != null)
                                alist.Add(rec);
                        }
                    }
                }
            }
        }
    }
}
