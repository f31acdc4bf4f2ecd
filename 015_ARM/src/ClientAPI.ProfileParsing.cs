/*
 * Turns a sequence of JSON load-profile records into cLoadProfile entries appended to the caller's
 * list. Consecutive records share a meter looked up by device name, and each lpObis field with a
 * convertible value yields one entry whose register, scaling and timestamp come from the
 * underscore-separated parts of that field name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Security.Cryptography;

namespace ARM
{
    public partial class ClientAPI
    {
        void json2Profile(dynamic data, List<cLoadProfile> plist)
        {
            string dev = "";//сюда будет сохранено "имя устройства"
            Channel cn = null;

            foreach (dynamic d in data)
            {
                string name = Convert.ToString(d["logical_device_name"]);
                // The meter is looked up again only when the name changes; an empty name keeps the
                // previous meter, and records without a found meter are skipped.
                if (dev != name && !string.IsNullOrEmpty(name))
                {
                    dev = name;
                    cn = this.findMeter(dev);
                }
                if (cn != null)
                {
                    DateTime dt = Convert.ToDateTime(d["date_time"]);
                    // Seconds become whole minutes, e.g. 1800 gives 30; anything under 60 seconds
                    // gives 0 and falls back to 60.
                    int period = Convert.ToInt32(Convert.ToInt32(d["period"]) / 60);
                    if (period == 0) period = 60;
                    foreach (string obis in lpObis)
                    {
                        double? val = null;
                        if (this.tryConvertVal(d[obis] as JValue, ref val))
                        {
                            cLoadProfile clp = new cLoadProfile();
                            clp.serial = (int)cn.serial;
                            clp.interval = (short)period;
                            string[] codes = obis.Split('_');
                            int codeC = int.Parse(codes[1]);
                            int codeA = int.Parse(codes[2]);
                            clp.dr = (sbyte)(codeC == 15 ? 1 : codeC);
                            DateTime time = dt;

                            // Values with code 8 keep the record's time and are only divided by
                            // tokW.
                            if (codeA == 8)
                            {
                                clp.valp = (double?)(val / tokW);
                            }
                            else
                            {
                                int k = 1;
                                // Here k is 60/period, e.g. 2 for a 30-minute period; a period
                                // above 60 gives 0, which is forced to 1.
                                if (codeA == 4 || codeA == 5)
                                {
                                    k = 60 / period; //неправильно считает импорт/экспорт для 7.5-минутных профилей.
                                    if (k <= 0) k = 1;
                                }
                                clp.val = (double?)(val / k / tokW);
                                time = dt.AddMinutes(-period);
                            }
                            clp.dt = time;
                            // This gives a 1-based slot within the day, e.g. 00:30 with a
                            // 30-minute period gives slot 2.
                            clp.ind = (short)(((time.Hour * 60) + time.Minute) / (period) + 1);
                            clp.rcode = cLimit;
                            plist.Add(clp);
                        }
                    }
                }
            }
        }
    }
}
