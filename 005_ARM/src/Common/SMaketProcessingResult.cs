using System;

namespace Common
{
    /// <summary>
    /// The result of building or parsing a layout: its return code, the completeness of its data in
    /// percent and the SQL that stores its values in the data archive (ms_archivedata), run after
    /// the archive row is written.
    /// </summary>
    public struct SMaketProcessingResult
    {
        public eMaketReturnCode ReturnCode;
        public double DataPercentage;
        public string DataArchiveRequest;

        public SMaketProcessingResult(int dataPercentage)
        {
            ReturnCode = eMaketReturnCode.DataOk;
            DataPercentage = dataPercentage;
            DataArchiveRequest = string.Empty;
        }

        /// <summary>
        /// Sets the return code from the completeness: none is DataAbsent, all is DataOk, the rest
        /// DataNotFull. A DataError or DontSend already set stays.
        /// </summary>
        public void ReturnCodeParse()
        {
            if (ReturnCode == eMaketReturnCode.DataError || ReturnCode == eMaketReturnCode.DontSend)
                return;
            if (DataPercentage <= 0)
                ReturnCode = eMaketReturnCode.DataAbsent;
            else if (DataPercentage >= 100)
                ReturnCode = eMaketReturnCode.DataOk;
            else
                ReturnCode = eMaketReturnCode.DataNotFull;
        }
    }
}
