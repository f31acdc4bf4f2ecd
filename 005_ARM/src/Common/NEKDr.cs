namespace Common
{
    /// <summary>
    /// Byte-backed, with None as 0, In as 1 and Out as 2, so the default is None.
    /// </summary>
    public enum NEKDr : byte { None, In, Out }
}
