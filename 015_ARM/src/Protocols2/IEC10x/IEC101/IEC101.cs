using System.IO.Ports;

using Common;
using System.Windows.Forms;
using P32Client;
using ProtoRetransmitter;

using ARM;
using System.Security.Policy;
using static Common.HelpFunction;

using static ProtoRetransmitter.P101;

namespace Protocols2.IEC10x.IEC101
{
    /// <summary>
    /// Variable-length frames carry user data, while fixed-length frames carry only link control.
    /// </summary>
    public enum FrameClass101 : int
    {
        VariableLength = 1,
        FixedLength = 2
    }

    /// <summary>
    /// Функциональный код
    /// </summary>
    public enum FrameType101 : int
    {
        /// <summary>
        /// None (-1) lies outside every real function code, so it can safely mark a frame type that
        /// was not recognised.
        /// </summary>
        None = -1,

        // умMaster - Upward
        // usSlave - Downward
        // umResetRemoteLink        - CU = 0
        // umResetOfUserProcess     - CU = 1
        // umUserData_SendConfirm   - CU = 3
        // umUserData_SendNoReply   - CU = 4
        // umAccessDemand           - CU = 8
        // umRequestStatusOfLink    - CU = 9
        // umRequestUserDataClass1  - CU = 10
        // umRequestUserDataClass2  - CU = 11

        // usPositive                       - CS = 100
        // usNegative                       - CS = 101
        // usUserData                       - CS = 108
        // usDataNotAvailable               - CS = 109
        // usStatusOfLink                   - CS = 111
        // usLinkServiceNotFunctioning      - CS = 114
        // usLinkServiceNotImplemented      - CS = 115

        umResetRemoteLink = 0,
        umResetOfUserProcess = 1,

        umUserData_SendConfirm = 3,
        umUserData_SendNoReply = 4,

        umAccessDemand = 8,
        umRequestStatusOfLink = 9,
        umRequestUserDataClass1 = 10,
        umRequestUserDataClass2 = 11,

        /// <summary>
        /// Values from 100 up are the response codes offset by 100, so that they do not clash with
        /// the request codes, which use the same numbers 0 to 15 on the wire.
        /// </summary>
        usPositive = 100,
        usNegative = 101,
        usUserData = 108,
        usDataNotAvailable = 109,
        usStatusOfLink = 111,
        usLinkServiceNotFunctioning = 114,
        usLinkServiceNotImplemented = 115
    }
}
