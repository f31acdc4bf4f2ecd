/*
 * Plain value types for per-object readings and listings. fiders_GR_info holds an array of Sval
 * entries plus descriptive, grouping and quality data. fiders_GR_UPPD_info holds parallel val and
 * rcs arrays and folds them into summ_val and summ_rcs. All are structs, so assigning one copies
 * the scalar fields, while the arrays, lists and dictionary are still shared by both copies.
 */
using ARM;
using ComponentFactory.Krypton.Toolkit;
using Oracle.DataAccess.Client;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

namespace Common
{
	public struct fiders_GR_info
	{
		/// <summary>
		/// Fills val with arrLength entries that are marked absent, with zero values and code 0,
		/// and leaves Sval.str_val null. i goes through MainVar.ToFiderAccTypes to set FiderType,
		/// and FiderTypeCalc starts as NotDefined. A value made with default() instead has a null
		/// val and null collections.
		/// </summary>
		public fiders_GR_info(int i, int arrLength = 50)
		{
			this.valLength = arrLength;
			this.val = new Sval[this.valLength];
			for (int j = 0; j < this.valLength; j++)
			{
				// Writing through the array element changes each Sval struct in place rather than
				// a copy.
				this.val[j].DataPresent = false;
				this.val[j].val = 0.0;
				this.val[j].real_val = 0.0;
				this.val[j].rcode = 0;
			}
			this.CodeInMaket = "0";
			this.IdFiders = 0;
			this.dr = 0;
			this.val_summ = 0.0;
			this.zn1 = 0.0;
			this.zn2 = 0.0;
			this.zn3 = 0.0;
			this.zn4 = 0.0;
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
			this.FiderType = MainVar.ToFiderAccTypes(i);
			this.FiderTypeCalc = MainVar.FiderAccCalcTypes.NotDefined;
			this.Grouping = new Dictionary<string, int>();
			this.AddParams = new List<AddParam>();
			this.QualityParamsList = new List<FiderQualityParam>();
		}

		public string CodeInMaket;

		public int IdFiders;

		public int dr;

		public double val_summ;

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
		/// Set to val.Length by the constructor; nothing here updates it if val is replaced.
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
    }

    public struct fiders_GR_UPPD_info
	{
		/// <summary>
		/// Seeds every rcs entry and summ_rcs with 100. SummCalculation then reports at least 100
		/// unless a larger code is stored.
		/// </summary>
		public fiders_GR_UPPD_info(int ArrSize, bool IsFider)
		{
			this.lArrSize = ArrSize;
			this.val = new double[ArrSize];
			this.rcs = new byte[ArrSize];
			this.Channel = 0;
			this.ChannelStr = "";
			this.IdFiders = 0;
			this.Dr = -1;
			this.summ_val = 0.0;
			this.summ_rcs = (byte)((!IsFider) ? 100 : 100);
			this.DataIntegrity = new SMaketProcessingResult(0);
			for (int i = 0; i < ArrSize; i++)
			{
				this.val[i] = 0.0;
				this.rcs[i] = this.summ_rcs;
			}
		}

		/// <summary>
		/// Zeroes the codes, so the summed code becomes the largest code found in rcs.
		/// </summary>
		public fiders_GR_UPPD_info(int ArrSize)
		{
			this.lArrSize = ArrSize;
			this.val = new double[ArrSize];
			this.rcs = new byte[ArrSize];
			this.Channel = 0;
			this.ChannelStr = "";
			this.IdFiders = 0;
			this.Dr = -1;
			this.summ_val = 0.0;
			this.summ_rcs = 0;
			this.DataIntegrity = new SMaketProcessingResult(0);
			for (int i = 0; i < ArrSize; i++)
			{
				this.val[i] = 0.0;
				this.rcs[i] = 0;
			}
		}

		/// <summary>
		/// Adds each value onto the current summ_val without resetting it, so a second call counts
		/// the values again. It also raises summ_rcs to the largest code. Example from the zeroing
		/// constructor with val {1.5, 2.0} and rcs {0, 3}: summ_val 3.5, summ_rcs 3.
		/// </summary>
		public void SummCalculation()
		{
			for (int i = 0; i < this.lArrSize; i++)
			{
				this.summ_val += this.val[i];
				if (this.summ_rcs < this.rcs[i])
				{
					this.summ_rcs = this.rcs[i];
				}
			}
		}

		public int Channel;

		public string ChannelStr;

		public int IdFiders;

		public int Dr;

		public double summ_val;

		public byte summ_rcs;

		public double[] val;

		public byte[] rcs;

		/// <summary>
		/// Loop bound for SummCalculation, set only in the constructors, so val and rcs must not be
		/// swapped for shorter arrays.
		/// </summary>
		private int lArrSize;

		public SMaketProcessingResult DataIntegrity;
	}

	public struct sWaitingFiderList
	{
		public sWaitingFiderList(string inFiderCodeInMaket, int inDirection, int fiderTypeId, long serialNum)
		{
			this.FiderCodeInMaket = inFiderCodeInMaket;
			this.Direction = inDirection;
			this.FiderTypeId = fiderTypeId;
			this.SerialNum = serialNum;
		}

		public string FiderCodeInMaket;

		public int Direction;

		public int FiderTypeId;

		public long SerialNum;
	}

    public struct SQuadrant
    {
        public int ROne;

        public int RTwo;

        public int RThree;

        public int RFour;
    }

    public struct Sval
    {
        public double val;

        public double real_val;

        public int rcode;

        public bool DataPresent;

        public string str_val;
    }

    public struct fiders_info
    {
        public string FiderObject;

        public int FiderCode;

        public string FiderCodeInMaket;

        public string FiderName;

        public string Direction;

        public bool IsCalcData;

        public string FiderPath;

        public string SerialNumber;

        public string SortNum;

        public string EIC;

        public string CallNum;
    }

    public enum ETemplateType
    {
        None,
        Header,
        Body,
        Footer,
        C_Group
    }
}
