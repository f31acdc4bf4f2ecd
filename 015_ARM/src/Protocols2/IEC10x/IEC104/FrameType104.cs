/*
 * Maps IEC 104 frame kinds to control-field byte values: TESTFR and STARTDT activation and confirm
 * codes, plus 0x01 for confirms.
 */
namespace Protocols2.IEC10x.IEC104
{
    /// <summary>
    /// Типы фреймов 104
    /// </summary>
    public enum FrameType104 : int
    {
        ft104TestFrActivation = 0x43,
        ft104TestFrConfirm = 0x83,
        ft104StartDtActivation = 0x07,
        ft104StartDtConfirm = 0x0B,
        ft104Confirm = 0x01,
        ft104ASDU = 0xFF
    }
}
