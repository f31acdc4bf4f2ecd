/*
 * Keeps copies of per-channel records whose rcs and val arrays match the length of the TZS array
 * given to the constructor; AddData checks that length, and Clear empties the list and resets the
 * count.
 */
using System;
using System.Collections;

namespace Common
{
    public struct FiderDataEnergy_UPPD
    {
        public ArrayList Data;
        public int TZ_Cnt;
        public byte[] TZS;

        public FiderDataEnergy_UPPD(byte[] InTZS)
        {
            this.TZ_Cnt = InTZS.Length;
            this.TZS = new byte[this.TZ_Cnt];
            this.Data = new ArrayList();
            Array.Copy(InTZS, this.TZS, this.TZ_Cnt);
        }

        /// <summary>
        /// A record whose rcs or val length differs from TZ_Cnt is skipped without any signal.
        /// Others are copied into new arrays, so later edits to InData's arrays do not reach Data.
        /// </summary>
        public void AddData(FiderDataEnergy_UPPDRecord InData)
        {
            if (this.TZ_Cnt != InData.rcs.Length || this.TZ_Cnt != InData.val.Length)
                return;
            FiderDataEnergy_UPPDRecord fiderDataEnergyUppdRecord = new FiderDataEnergy_UPPDRecord(this.TZ_Cnt);
            fiderDataEnergyUppdRecord.Channel = InData.Channel;
            Array.Copy(InData.rcs, fiderDataEnergyUppdRecord.rcs, this.TZ_Cnt);
            Array.Copy(InData.val, fiderDataEnergyUppdRecord.val, this.TZ_Cnt);
            this.Data.Add(fiderDataEnergyUppdRecord);
        }

        /// <summary>
        /// This is a struct, so Clear on a copy resets only that copy's TZ_Cnt and TZS, but the
        /// ArrayList it empties is shared by every copy.
        /// </summary>
        public void Clear()
        {
            if (this.Data != null)
                this.Data.Clear();
            this.TZ_Cnt = 0;
            this.TZS = null;
            GC.Collect();
        }
    }
}
