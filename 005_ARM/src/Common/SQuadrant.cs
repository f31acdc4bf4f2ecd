/*
 * Holds four integer fields, ROne through RFour, which are all zero by default.
 */
namespace Common
{
    public struct SQuadrant
    {
        public int ROne;
        public int RTwo;
        public int RThree;
        public int RFour;
    }
}
