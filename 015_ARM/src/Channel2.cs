/*
 * Plain holder for one channel's settings in public fields, plus a list of meter channels and a
 * string-keyed parameter map.
 */
using System.Collections.Generic;

namespace ARM
{
    public class Channel2
    {
        public int idSlaveFider;
        public int idSlaveMeter;
        public ulong  serial;
        public int type;
        public int channel;
        public int channelDr;
        public double koef;
        public int drMeter;
        public int period;
        public string callnum;
        public double meterkoef;
        public int etype;
        public bool needCur;
        public bool needAU;
        public bool needGR;
        public bool needGRPok;
        public bool needSOB;
        public bool needParam;

        public List<MeterChannel> MChannels {get; set; }
        /// <summary>
        /// Starts as an empty dictionary so entries can be added at once, whereas MChannels stays
        /// null until assigned.
        /// </summary>
        public Dictionary<string, string> MParams { get; set; } = new Dictionary<string, string>();

        public Channel2()
        {

        }
    }
}
