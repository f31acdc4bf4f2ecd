namespace ARM
{
    /// <summary>The power limiter (overload control) of the meters that the bulk operations read and set.</summary>
    public static class OverClagControl
    {
        /// <summary>The final states a concentrator gives a meter of its task.</summary>
        public enum TaskDoneState { completed, excluded, error }
    }
}
