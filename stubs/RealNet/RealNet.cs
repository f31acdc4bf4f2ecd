// Stand-in for RealNet.dll (not served): the reader of the RealNet system's database that the
// Requester's DB_RealNet importer calls for a meter's daily readings and load profile. The layout of
// that database lives only in the library (no caller shows a table or a query of it), so the reader
// cannot be had: each call reports so in its error, and DB_RealNet logs it and goes on with the
// next meter.
using System;
using System.Collections.Generic;
using System.Data;
using ARM.ServerXML;

namespace ARM.ServerXML
{
    /// <summary>One value read: its time, value, direction (dr), tariff zone, daylight-saving hour flag and quality code.</summary>
    public class cTransferData
    {
        public DateTime dt;
        public double val;
        public int dr;
        public int tar;
        public byte is25;
        public int rcode;
    }
}

namespace ARM.Meters.Schetchic
{
    public class RealNet
    {
        private const string NotAvailable = "RealNet.dll is not installed: the RealNet database cannot be read";

        /// <summary>The daily readings of the meter (serial, RealNet type) from its database, from and to the given days.</summary>
        public List<cTransferData> GetArchiveData(IDbConnection con, string serial, int meterType, DateTime from, DateTime to, ref string error)
        {
            error = NotAvailable;
            return new List<cTransferData>();
        }

        /// <summary>The load profile of the meter from its database, from and to the given moments.</summary>
        public List<cTransferData> GetProfileData(IDbConnection con, string serial, int meterType, DateTime from, DateTime to, ref string error)
        {
            error = NotAvailable;
            return new List<cTransferData>();
        }
    }
}
