/*
 * Pairs a feeder code with a direction, a type id and a 64-bit serial number; the constructor
 * stores its four arguments in that order.
 */
namespace Common
{
    public struct sWaitingFiderList
    {
        public string FiderCodeInMaket;
        public int Direction;
        public int FiderTypeId;
        public long SerialNum;

        public sWaitingFiderList(string inFiderCodeInMaket, int inDirection, int fiderTypeId, long serialNum)
        {
            this.FiderCodeInMaket = inFiderCodeInMaket;
            this.Direction = inDirection;
            this.FiderTypeId = fiderTypeId;
            this.SerialNum = serialNum;
        }
    }
}
