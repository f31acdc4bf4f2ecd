/*
 * Turns a sequence of dynamic JSON event records into cApiEvents entries by matching each record's
 * device name to a Channel and taking that channel's serial, and converts a JValue to a nullable
 * double without throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ARM
{
    public partial class ClientAPI
    {
        private void json2Events(dynamic data, List<cApiEvents> evlist, string mln = null)
        {
            string aln = "";
            Channel mch = null;
            foreach (dynamic df in data)
            {
                // When mln is given, it overrides every record's own logical_device_name.
                dynamic md = !String.IsNullOrEmpty(mln) ? (object)mln : Convert.ToString(df["logical_device_name"]);
                // The lookup reruns only when the name changes, and an empty name keeps the
                // previous channel.
                if (aln != md && !String.IsNullOrEmpty(md))
                {
                    aln = md;
                    mch = findMeter(md);
                }

                // Records with no matching channel are dropped.
                if (mch != null)
                {
                    cApiEvents ev = new cApiEvents();
                    ev.dt = Convert.ToDateTime(df["date_time"]);
                    // Event codes are offset by 1000, so code 5 becomes 1005.
                    ev.ev = Convert.ToInt32(1000 + Convert.ToInt32(df["event_code"]));
                    ev.serial = (int)mch.serial;
                    evlist.Add(ev);
                }
            }
        }

        private Channel findMeter(String ln)
        {
            if (Channels == null) return null;
            return Channels.Where(x => x.ln == ln).FirstOrDefault();
        }

        bool tryConvertVal(JValue val, ref double? t)
        {
            if (val == null) return false;
            if (val.Value == null) return false;
            // On a null or unconvertible value, t is left unchanged and false is returned.
            try
            {
                t = Convert.ToDouble(val.Value);
                return true;
            }
            catch { }
            return false;
        }
    }
}
