namespace Add.WSResourceTransfer
{
    /// <summary>
    /// Lifetime of a created resource (wsrt:Lifetime): TerminateAt, TerminateAfter or TerminateAfterIdle.
    /// </summary>
    public interface ILifetimeTerminate
    {
    }
}
