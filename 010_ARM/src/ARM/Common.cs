namespace Common
{
    /// <summary>
    /// The mode an editor opens in: a new record (fmAdd, fmNew), an existing one (fmEdit), or a report run
    /// without windows (fmExec, from the command line).
    /// </summary>
    public enum FormMode { fmAdd, fmEdit, fmNew, fmExec }
}

namespace ARM
{
    /// <summary>
    /// The stored statements (sqlqry.sql_id, 80_reports.sql) the dictionaries of the reports run through
    /// DM.ExecProc.
    /// </summary>
    public enum ActionsEnum
    {
        /// <summary>rs_vocab: {0} the dictionary (voc_gid), {1} the key, {2} the text.</summary>
        VocabInsert = 801,
        /// <summary>rs_vocab: {0} the text, {1} the dictionary, {2} the key.</summary>
        VocabModify = 802,
        /// <summary>rs_vocab: {0} the dictionary, {1} the key.</summary>
        VocabDelete = 803,
        /// <summary>rs_param: {0} the parameter group, {1} the key, {2} the name.</summary>
        rsParamInsert = 804,
        /// <summary>rs_param: {0} the name, {1} the parameter group, {2} the key.</summary>
        rsParamUpdate = 805,
        /// <summary>rs_param: {0} the parameter group, {1} the key.</summary>
        rsParamDelete = 806
    }

    /// <summary>The dictionaries kept in rs_vocab, by voc_gid.</summary>
    public static class CommonLink
    {
        public enum VocType
        {
            /// <summary>The user folders of the report parameters (rt_paramlist.pl_folder).</summary>
            voc_section = 3
        }
    }

    /// <summary>The period a report is run for (the -period key of the command line).</summary>
    public enum ReportPeriodType { Day = 0, Month = 1, Hour = 2, Period = 3, dateFromTo = 4 }
}
