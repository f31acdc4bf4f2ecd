/*
 * Serializable request payloads: cGetData selects a meter by serial and type over a time range,
 * and cSetData carries a value of any type to write to it.
 */
using System;

namespace TelnoVik
{
    #region getinstant

    [System.Serializable]
    public class cGetData
    {
        public ulong mSerial;
        public byte mType;
        public DateTime dtStart;
        public DateTime dtEnd;
        public sbyte dr = 0;
    }
    #endregion

    #region setinstant

    [System.Serializable]
    public class cSetData
    {
        public ulong mSerial;
        public byte mType;
        public object value;
    }
    #endregion
}
