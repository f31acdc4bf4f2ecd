namespace ARM
{
    /// <summary>The statements DM.ExecProc runs by number (sqlqry.sql_id, written by the install scripts).</summary>
    public static class ProcName
    {
        /// <summary>Deletes a meter's parameters by name pattern: {0} the meter, {1} the pattern.</summary>
        public const int delete_schet_param = 301;
        /// <summary>Writes a meter parameter: {0} the meter, {1} its name, {2} its value ({3} its caption).</summary>
        public const int insert_schet_param = 302;
    }
}
