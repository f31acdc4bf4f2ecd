/*
 * Carries one fider's read-out values (Zn1 to Zn4, DT, RCode and DataIntegrity) together with its
 * identifying and naming strings, Koef, sortNum and the Grouping and AddParams collections.
 */
using System;
using System.Collections.Generic;
using ARM;

namespace Common
{
    public struct fiders_AUTOREAD_info
    {
        public string idFider;
        public int idFid;
        public int dr;
        public DateTime DT;
        public double Zn1;
        public double Zn2;
        public double Zn3;
        public double Zn4;
        public string SerialNumber;
        public string SerialBilNumber;
        public bool UseSufix;
        public string FiderName;
        public string FirmaName;
        public string EICcode;
        public string MeterTypeName;
        public double Koef;
        public Dictionary<string, int> Grouping;
        public List<AddParam> AddParams;
        public int sortNum;
        public int RCode;
        public SMaketProcessingResult DataIntegrity;

        /// <summary>
        /// The int argument seeds Zn1 to Zn4. For example, new fiders_AUTOREAD_info(0) gives four
        /// 0.0 values, DT = DateTime.MinValue, Koef 1.0, sortNum 1, UseSufix true, and empty but
        /// non-null strings and collections. The struct's default value instead leaves the strings,
        /// Grouping and AddParams null and sets Koef to 0.
        /// </summary>
        public fiders_AUTOREAD_info(int ii)
        {
            this.DataIntegrity = new SMaketProcessingResult(0);
            this.idFider = string.Empty;
            this.idFid = 0;
            this.dr = 0;
            this.DT = DateTime.MinValue;
            this.Zn1 = ii;
            this.Zn2 = ii;
            this.Zn3 = ii;
            this.Zn4 = ii;
            this.SerialNumber = string.Empty;
            this.SerialBilNumber = string.Empty;
            this.sortNum = 1;
            this.RCode = 0;
            this.UseSufix = true;
            this.FiderName = string.Empty;
            this.FirmaName = string.Empty;
            this.EICcode = string.Empty;
            this.MeterTypeName = string.Empty;
            this.Koef = 1.0;

            this.Grouping = new Dictionary<string, int>();
            this.AddParams = new List<AddParam>();
        }
    }
}
