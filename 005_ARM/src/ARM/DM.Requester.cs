namespace ARM
{
    /// <summary>The DM members of the polling programs (Requester).</summary>
    public partial class DM
    {
        /// <summary>
        /// The next id of a table from its sequence seq_&lt;table&gt; (the first column of the
        /// table where there is none).
        /// </summary>
        public int GetNextIdFromSequence(string tabName)
        {
            string field = GetStringNE("select column_name from information_schema.columns where lower(table_name)=lower('{0}') order by ordinal_position limit 1", tabName);
            return GetNextIdFromSequence("seq_" + tabName, tabName, field);
        }
    }
}
