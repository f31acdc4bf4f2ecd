/*
 * Holds one value with its result code, a second copy in real_val, a text form, and presence and
 * correction flags.
 */
namespace Common
{
    public struct Sval
    {
        public double val;
        public double real_val;
        public int rcode;
        public bool DataPresent;
        public string str_val;
        public bool wasCorrected;

        /// <summary>A value that is there, with its result code.</summary>
        public Sval(int rcode, double val)
        {
            this.rcode = rcode;
            // Both val and real_val start as the given value. DataPresent becomes true here,
            // whereas in default(Sval) it stays false.
            this.val = real_val = val;
            DataPresent = true;
            str_val = null;
            wasCorrected = false;
        }
    }
}
