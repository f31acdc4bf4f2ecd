namespace Common
{
    /// <summary>
    /// Holds one direction number for each energy channel.
    /// </summary>
    public struct DirectionMask
    {
        /// <summary>
        /// A+ Active Energy IN
        /// </summary>
        public int DrAPlus;
        /// <summary>
        /// A- Active Energy OUT
        /// </summary>
        public int DrAMinus;
        /// <summary>
        /// R+ Reactive Energy IN
        /// </summary>
        public int DrRPlus;
        /// <summary>
        /// R- Reactive Energy OUT
        /// </summary>
        public int DrRMinus;
    }
}
