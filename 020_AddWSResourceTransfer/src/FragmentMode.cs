namespace Add.WSResourceTransfer
{
    /// <summary>
    /// Mode attribute of a wsrt:Fragment: how its Value applies to the part that Expression selects.
    /// </summary>
    public enum FragmentMode
    {
        Modify
    }
}
