using System;

namespace Common
{
    /// <summary>A quality parameter of a feeder on a date (d_quality with its name from sp_quality).</summary>
    public struct FiderQualityParam
    {
        public DateTime Dt;
        public short IdParam;
        public string Name;
        public double Val;

        public FiderQualityParam(DateTime dt, short idParam, string name, double val)
        {
            Dt = dt;
            IdParam = idParam;
            Name = name;
            Val = val;
        }
    }
}
