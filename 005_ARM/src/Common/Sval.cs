namespace Common
{
    /// <summary>
    /// Measured value and real value, with a result code and a flag for whether data is present.
    /// </summary>
    public struct Sval
    {
        public double val;
        public double real_val;
        public int rcode;
        public bool DataPresent;
        public string str_val;
    }
}
