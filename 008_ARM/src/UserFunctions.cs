namespace ARM
{
    /// <summary>The functions of the workplace that a role grants: their ids in t_functree (web_grouplink tp 1000).</summary>
    public enum UserFunctions
    {
        /// <summary>Confirm and run the bulk meter tasks (MassOperationsF).</summary>
        MassTaskConfirm = 22
    }
}
