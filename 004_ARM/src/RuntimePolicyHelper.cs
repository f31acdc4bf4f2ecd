namespace ARM
{
    /// <summary>
    /// Stands in for the binding of the process as the legacy v2 runtime (mscoree's
    /// ICLRRuntimeInfo.BindAsLegacyV2Runtime), a host feature of .NET Framework on Windows.
    /// Mono has no such host, so the binding never succeeds.
    /// </summary>
    public static class RuntimePolicyHelper
    {
        public static bool LegacyV2RuntimeEnabledSuccessfully { get; private set; }
    }
}
