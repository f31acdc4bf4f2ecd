namespace ARM
{
    /// <summary>DM: the members the mail code calls.</summary>
    public partial class DM
    {
    }
}
