namespace ARM
{
    /// <summary>
    /// Window messages of the progress window: the ids ecLogger sends to its window.
    /// </summary>
    public static class ecWinEvents
    {
        public const int WM_DEBUGSTRING = ecLogger.WM_ecLOGGER;
        public const int WM_SET_PROGRESS = ecLogger.WM_ecLOGGER_Progress;
        public const int WM_MAX_PROGRESS = ecLogger.WM_ecLOGGER_MaxProgress;
        public const int WM_INC_PROGRESS = ecLogger.WM_ecLOGGER_StepProgress;
    }
}
