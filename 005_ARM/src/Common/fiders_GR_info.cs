/*
 * Holds one feeder's row for a direction: a fixed number of value slots with their codes, meter
 * and owner strings, a calculation type, grouping keys, extra and quality parameters, and fields
 * for script and event results. The constructor sizes the slots (50 by default), clears them, and
 * picks FiderType from its int argument through MainVar.ToFiderAccTypes. SetValue then fills one
 * slot at a time.
 */
using System;
using System.Collections.Generic;
using ARM;

namespace Common
{
    public struct fiders_GR_info
    {
        public string CodeInMaket;
        public int IdFiders;
        public int dr;
        public double val_summ;
        /// <summary>
        /// Value slots; a slot counts as filled once its DataPresent flag is set, as SetValue does.
        /// </summary>
        public Sval[] val;
        public string Object;
        public string FiderName;
        public string SerialNumber;
        public string SerialBilNumber;
        public string FirmaName;
        public string EICcode;
        public string MeterTypeName;
        public MainVar.FiderAccTypes FiderType;
        public MainVar.FiderAccCalcTypes FiderTypeCalc;
        /// <summary>
        /// Equals val.Length after the constructor; SetValue checks against val.Length itself.
        /// </summary>
        public int valLength;
        public SMaketProcessingResult DataIntegrity;

        public double zn1;
        public double zn2;
        public double zn3;
        public double zn4;
        public bool DonDr;
        public Dictionary<string, int> Grouping;
        public List<AddParam> AddParams;
        public List<FiderQualityParam> QualityParamsList;
        public int sortNum;
        public bool UseSufix;
        public double Koef;

        // The results of scripts and the events of a feeder (GetScriptResults, GetFiderEventsInfo).
        public int RcodeType;
        public int MeterModelID;
        public int num32_1;
        public int num32_2;
        public string str1;
        public string str2;
        public string str3;
        public string str4;
        public DateTime MaxPowerRecordDt;
        public double MaxPower;
        public double SumImp;
        public double SumExp;
        /// <summary>The feeder a row belongs to, whose rows of all directions a template groups together.</summary>
        public int sortFiderNum => IdFiders;

        /// <summary>The interval (or zone) a row of an interval grouping stands for.</summary>
        public int zones;
        public int forGUID;
        public int event_ind;
        public int? event_val;
        public Dictionary<int, int> event_info;
        public int[] event_info_f;
        public string EventType;
        public string val_descr;
        public ARM.UI.SettingsObject ObjectSettings;

        /// <summary>Sets the value of a slot; an index outside the slots is no slot and changes nothing.</summary>
        public void SetValue(int index, double value, int rcode)
        {
            // The null check covers a struct made with default instead of the constructor, whose
            // val is null.
            if (val == null || index < 0 || index >= val.Length)
                return;
            // val and real_val receive the same number, so the two are equal for any slot set
            // here.
            val[index].val = val[index].real_val = value;
            val[index].rcode = rcode;
            val[index].DataPresent = true;
        }

        public fiders_GR_info(int i, int arrLength = 50)
        {
            this.valLength = arrLength;
            this.val = new Sval[valLength];

            // Each slot starts empty: DataPresent false, both values 0.0 and code 0.
            for (int a = 0; a < valLength; a++)
            {
                this.val[a].DataPresent = false;
                this.val[a].val = 0.0;
                this.val[a].real_val = 0.0;
                this.val[a].rcode = 0;
            }
            // CodeInMaket starts as the text "0", not as an empty string.
            this.CodeInMaket = "0";
            this.IdFiders = 0;
            this.dr = 0;
            this.val_summ = 0.0;
            this.zn1 = 0.0;
            this.zn2 = 0.0;
            this.zn3 = 0.0;
            this.zn4 = 0.0;
            // DonDr and UseSufix start true and Koef at 1.0, while the four zn values start at
            // 0.0.
            this.DonDr = true;
            this.Object = "";
            this.FiderName = "";
            this.FirmaName = "";
            this.EICcode = "";
            this.MeterTypeName = string.Empty;
            this.SerialNumber = "";
            this.SerialBilNumber = "";
            this.sortNum = 1;
            this.UseSufix = true;
            this.Koef = 1.0;
            this.DataIntegrity = new SMaketProcessingResult(0);
            // The int argument is read only here, to pick FiderType; FiderTypeCalc starts as
            // NotDefined.
            this.FiderType = MainVar.ToFiderAccTypes(i);
            this.FiderTypeCalc = MainVar.FiderAccCalcTypes.NotDefined;
            // The three collections start empty rather than null; the script and event fields,
            // such as event_info and ObjectSettings, are not set here and keep their default
            // values.
            this.Grouping = new Dictionary<string, int>();
            this.AddParams = new List<AddParam>();
            this.QualityParamsList = new List<FiderQualityParam>();
        }
    }
}
