/*
 * Serializable records for archived meter data: autoread totals with up to four zone values,
 * profile entries, events and quality parameters. Each record type has a wrapper class that holds
 * one list, so a whole archive can be passed or serialized as a single object. The nullable
 * doubles let a value be left empty rather than set to zero.
 */
using System;
using System.Collections.Generic;

namespace TelnoVik
{
    [System.Serializable]
    public class cAutoread
    {
        /// <summary>
        /// Timestamp for the values in this record; its meaning depends on which archive filled it.
        /// </summary>
        public DateTime dt;
        /// <summary>
        /// A+
        /// </summary>
        public double? tall;
        /// <summary>
        /// A+ зона 1
        /// </summary>
        public double? t1;
        /// <summary>
        /// A+ зона 2
        /// </summary>
        public double? t2;
        /// <summary>
        /// A+ зона 3
        /// </summary>
        public double? t3;
        /// <summary>
        /// A+ зона 4
        /// </summary>
        public double? t4;
        /// <summary>
        /// дроби
        /// </summary>
        public sbyte dr;
        public byte rcode;
    }

    [System.Serializable]
    public class cAutoreadList
    {
        /// <summary>
        /// The list starts empty, so callers can add records straight away without a null check.
        /// </summary>
        public List<cAutoread> auList = new List<cAutoread>();
    }

    [System.Serializable]
    public class cProfile
    {
        public DateTime dt;
        public short ind;
        public sbyte dr;
        /// <summary>
        /// Nullable, so a missing profile value stays null instead of reading as zero.
        /// </summary>
        public double? val;
        public byte h25;
        public byte rcode;
    }

    [System.Serializable]
    public class cProfileList
    {
        public List<cProfile> prList = new List<cProfile>();
    }

    [System.Serializable]
    public class cEvent
    {
        public DateTime dt;
        public int evId;
    }

    [System.Serializable]
    public class cEventsList
    {
        /// <summary>
        /// Starts empty, as in the other wrapper classes.
        /// </summary>
        public List<cEvent> datalist = new List<cEvent>();
    }

    [System.Serializable]
    public class cQualityParam
    {
        public DateTime dt;
        public short idParam;
        /// <summary>
        /// Null means no value was obtained for this parameter at this time.
        /// </summary>
        public double? val;
    }

    [System.Serializable]
    public class cQualityParamsList
    {
        public List<cQualityParam> datalist = new List<cQualityParam>();
    }
}
