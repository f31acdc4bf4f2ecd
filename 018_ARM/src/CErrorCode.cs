namespace ARM
{
    /// <summary>Result codes of Pwd.CheckPwd (see Pwd.GetResultStr): 0 is a successful login.</summary>
    public static class CErrorCode
    {
        public const int NoError = 0;
    }
}
