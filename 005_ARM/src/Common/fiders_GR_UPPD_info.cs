/*
 * Holds one channel's per-slot values and rcs codes together with their totals. One constructor
 * starts summ_rcs and every rcs entry at 100, the other at 0. SummCalculation then folds the
 * arrays into summ_val and summ_rcs.
 */
namespace Common
{
    public struct fiders_GR_UPPD_info
    {
        public int Channel;
        public string ChannelStr;
        public int IdFiders;
        public int Dr;
        public double summ_val;
        public byte summ_rcs;
        public double[] val;
        public byte[] rcs;
        public SMaketProcessingResult DataIntegrity;
        private int lArrSize;

        /// <summary>
        /// IsFider does not change the result: both branches give 100, so summ_rcs and every rcs
        /// entry start at 100.
        /// </summary>
        public fiders_GR_UPPD_info(int ArrSize, bool IsFider)
        {
            this.lArrSize = ArrSize;
            this.val = new double[ArrSize];
            this.rcs = new byte[ArrSize];
            this.Channel = 0;
            this.ChannelStr = "";
            this.IdFiders = 0;
            this.Dr = -1;
            this.summ_val = 0.0;
            this.summ_rcs = !IsFider ? (byte)100 : (byte)100;
            this.DataIntegrity = new SMaketProcessingResult(0);
            for (int a = 0; a < ArrSize; a++)
            {
                this.val[a] = 0.0;
                this.rcs[a] = this.summ_rcs;
            }
        }
        public fiders_GR_UPPD_info(int ArrSize)
        {
            this.lArrSize = ArrSize;
            this.val = new double[ArrSize];
            this.rcs = new byte[ArrSize];
            this.Channel = 0;
            this.ChannelStr = "";
            this.IdFiders = 0;
            this.Dr = -1;
            this.summ_val = 0.0;
            this.summ_rcs = 0;
            this.DataIntegrity = new SMaketProcessingResult(0);
            for (int a = 0; a < ArrSize; a++)
            {
                this.val[a] = 0.0;
                this.rcs[a] = 0;
            }
        }

        /// <summary>
        /// Adds each val into summ_val and raises summ_rcs to the largest rcs, starting from the
        /// current totals, so a second call doubles summ_val. Example: val {1.5, 2.0} and rcs {0,
        /// 3} after the ArrSize constructor give 3.5 and 3. After the 100-based constructor,
        /// summ_rcs stays 100.
        /// </summary>
        public void SummCalculation()
        {
            for (int a = 0; a < this.lArrSize; a++)
            {
                this.summ_val += this.val[a];
                if (this.summ_rcs < this.rcs[a])
                    this.summ_rcs = this.rcs[a];
            }
        }
    }
}
