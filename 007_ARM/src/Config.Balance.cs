namespace ARM
{
    /// <summary>Config: the settings of the balance meters (Balance).</summary>
    public partial class Config
    {
    }
}
