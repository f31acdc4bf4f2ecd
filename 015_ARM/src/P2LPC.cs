using System.Data;

namespace ARM
{
    /// <summary>
    /// The factory's name of the FTP archive reader (types P2LPC and P2LPC-K587): the driver stands
    /// under the name P2LPC_K587.
    /// </summary>
    public class P2LPC : P2LPC_K587
    {
        public P2LPC(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
        }
    }
}
