/*
 * Holds one channel's val and rcs arrays; the int constructor sizes both to TZ_Cnt and zero-fills
 * them, while the struct's default value leaves them null.
 */
namespace Common
{
    public struct FiderDataEnergy_UPPDRecord
    {
        public int Channel;
        public double[] val;
        public byte[] rcs;

        public FiderDataEnergy_UPPDRecord(int TZ_Cnt)
        {
            this.val = new double[TZ_Cnt];
            this.rcs = new byte[TZ_Cnt];
            this.Channel = 0;
            for (int index = 0; index < TZ_Cnt; ++index)
            {
                this.val[index] = 0.0;
                this.rcs[index] = 0;
            }
        }
    }
}
