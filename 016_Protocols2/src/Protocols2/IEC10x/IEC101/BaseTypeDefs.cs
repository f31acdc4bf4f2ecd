/*
 * Lists link-layer frame kinds and the two frame shapes; primary kinds keep their raw function
 * code as the value.
 */
namespace Protocols2.IEC10x.IEC101
{
    public enum FrameType101
    {
        None = -1,

        umResetRemoteLink = 0,
        umResetOfUserProcess = 1,
        umUserData_SendConfirm = 3,
        umUserData_SendNoReply = 4,
        umAccessDemand = 8,
        umRequestStatusOfLink = 9,
        umRequestUserDataClass1 = 10,
        umRequestUserDataClass2 = 11,

        /// <summary>
        /// Secondary codes reuse primary numbers such as 0, 1, 9 and 11, so 100 is added:
        /// usPositive is 100 and usStatusOfLink is 111.
        /// </summary>
        usPositive = 0 + 100,
        usNegative = 1 + 100,
        usUserData = 8 + 100,
        usDataNotAvailable = 9 + 100,
        usStatusOfLink = 11 + 100,
        usLinkServiceNotFunctioning = 14 + 100,
        usLinkServiceNotImplemented = 15 + 100,
    }

    public enum FrameClass101
    { 
        VariableLength = 1,

        FixedLength = 2,
    }
}
