namespace ARM
{
    /// <summary>
    /// The key the manager reads (Config.KeyType): HASP, Guardant, or both (the Guardant path).
    /// </summary>
    public enum Key
    {
        HASP = 0,
        Guardant = 1,
        All = 2
    }
}

namespace ecHaspManager.Languages
{
    // The language list is ARM.Languages (005), which Program's Languages.List resolves to.
}
