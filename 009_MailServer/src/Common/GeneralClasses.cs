/*
 * Plain data holders with public fields and no methods. Being structs, they are copied on
 * assignment, and unset string fields default to null.
 */
using System.IO.Ports;

namespace Common
{
    #region CheckConnection

    public struct sWaitingFiderList
    {
        public string FiderCodeInMaket;
        public int Direction, FiderTypeId;
        public long SerialNum;

        /// <summary>
        /// Sets every field from its argument; without this constructor, the fields keep zero and
        /// null defaults.
        /// </summary>
        public sWaitingFiderList(string inFiderCodeInMaket, int inDirection, int fiderTypeId, long serialNum)
        {
            FiderCodeInMaket = inFiderCodeInMaket;
            Direction = inDirection;
            FiderTypeId = fiderTypeId;
            SerialNum = serialNum;
        }
    }

    #endregion

    public struct SQuadrant
    {
        public int ROne;
        public int RTwo;
        public int RThree;
        public int RFour;
    }

    /// <summary>
    /// Direction and SerialNumber are strings here but int and long in sWaitingFiderList, so moving
    /// values between them needs conversion.
    /// </summary>
    public struct fiders_info
    {
        public string FiderObject;
        public int FiderCode;
        public string FiderCodeInMaket;
        public string FiderName;
        public string Direction;
        public bool IsCalcData;
        public string FiderPath;
        public string SerialNumber;
        public string SortNum;
        public string EIC;
        public string CallNum;
    }
}
