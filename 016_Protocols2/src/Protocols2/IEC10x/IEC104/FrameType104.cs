namespace Protocols2.IEC10x.IEC104
{
    /// <summary>
    /// The U-format entries match the first control octet of the IEC 60870-5-104 APCI, and 1 is the
    /// S-format pattern.
    /// </summary>
    public enum FrameType104
    {
        /// <summary>
        /// TESTFR act
        /// </summary>
        ft104TestFrActivation = 0x43,

        /// <summary>
        /// TESTFR con
        /// </summary>
        ft104TestFrConfirm = 0x83,

        /// <summary>
        /// STARTDT act
        /// </summary>
        ft104StartDtActivation = 0x7,

        /// <summary>
        /// STARTDT con
        /// </summary>
        ft104StartDtConfirm = 0xB,

        /// <summary>
        /// Конфирм
        /// </summary>
        ft104Confirm = 1,

        /// <summary>
        /// Само ASDU
        /// </summary>
        ft104ASDU = 0xFF,
    }
}
