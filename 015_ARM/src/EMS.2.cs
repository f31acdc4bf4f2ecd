namespace ARM
{
    public partial class EMS
    {
        /// <summary>
        /// The billing archive: the current totals and the monthly archives. The reading stands in
        /// GetArhiveDataEMP, whose sums take the EMP layout only where isEMP is set.
        /// </summary>
        private void GetArhiveData()
        {
            GetArhiveDataEMP();
        }
    }
}
