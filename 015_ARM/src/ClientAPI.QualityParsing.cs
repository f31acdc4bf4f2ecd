/*
 * Turns JSON quality-measurement records into cQualityParams entries keyed by database parameter
 * codes. json2QualityParam walks the records and resolves each device name to a Channel through
 * findMeter. For each key in qpObis, or qpGrObis when isGr is set, it reads the value with
 * tryConvertVal and maps the key through qpObis2DbCode, which may also rescale the value in place
 * through its ref argument. Some pairs of limit values also produce an extra product entry, and
 * records that yield no codes are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ServiceProcess;
using QualeTo;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using System.Data.Common;
using Npgsql;
using Oracle.DataAccess.Client;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Linq.Expressions;
using System.Xml.Linq;
using System.Web.Script.Serialization;
using JWT;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Management;

namespace ARM
{
	#region API
	public partial class ClientAPI
	{
		#region Расширение
		void json2QualityParam(dynamic data, List<cQualityParams> plist, bool isGr = false)
		{
			// dtStr keeps the last device name looked up, so findMeter runs only when the name
			// changes. An empty name keeps the previous record's channel.
			string dtStr = "";
			Channel chnl = null;
			foreach (dynamic ind in data)
			{
				dynamic serial = Convert.ToString(ind["logical_device_name"]);

				if (serial != dtStr && !string.IsNullOrEmpty(serial))
				{
					dtStr = Convert.ToString(serial);
					chnl = findMeter(serial);
				}
				// Records whose device is not found are skipped entirely.
				if (chnl != null)
				{
					DateTime dt = Convert.ToDateTime(ind["date_time"]);
					double? val = null;
					// qList is keyed by parameter code. When two keys map to the same code, the
					// value processed later replaces the earlier one.
					cQualityParams qp = new cQualityParams { serial = (int)chnl.serial, dt = dt, qList = new Dictionary<short, double>() };
					// min2 holds a MOMENT_LIMIT2, 7 or 12 value only until the next mapped key. If
					// that key is the matching LIMIT3, 8 or 13, the pair is combined. Any other
					// mapped key clears min2, so pairing depends on the order of the key list.
					double? min2 = null;

					foreach (var obis0 in isGr ? qpGrObis : qpObis)
					{
						if (tryConvertVal(ind[obis0] as Newtonsoft.Json.Linq.JValue, ref val))
						{
							short typeParam = qpObis2DbCode(obis0, ref val, isGr);
							if (typeParam > 0)
							{
								if (qp.qList.ContainsKey(typeParam))
									qp.qList.Remove(typeParam);
								qp.qList.Add(typeParam, (double)val);
								if (typeParam == (int)TYPE_Q_REQ.MOMENT_LIMIT2 || typeParam == (int)TYPE_Q_REQ.MOMENT_LIMIT7 || typeParam == (int)TYPE_Q_REQ.MOMENT_LIMIT12)
								{
									min2 = val;
								}
								else
								{
									if (min2.HasValue)
									{
										if (typeParam == (int)TYPE_Q_REQ.MOMENT_LIMIT3 || typeParam == (int)TYPE_Q_REQ.MOMENT_LIMIT8 || typeParam == (int)TYPE_Q_REQ.MOMENT_LIMIT13)
										{
											// Example: held value 10 and current value 5 give 50 /
											// tokW. The result is stored under the code seven
											// below the current one.
											min2 = min2 * val / tokW;
											qp.qList.Add((short)(typeParam - 7), (double)min2);
											min2 = null;
										}
									}
									min2 = null;
								}
							}
						}
					}
					// Only records that produced at least one mapped value reach plist.
					if (qp.qList != null && qp.qList.Count() > 0)
						plist.Add(qp);
				}
			}
		}

		/// <summary>
		/// Returns the database code for a key, or 0 for unknown keys, which the caller skips.
		/// Power-like values are divided by tokW before being returned through val.
		/// </summary>
		short qpObis2DbCode(string obis, ref double? val, bool isGr = false)
		{
			switch (obis)
			{
				case "o_21_7_0": val = val / tokW; return (short)TYPE_Q_REQ.MOMENT_LIMIT1;
				case "o_31_7_0": return (short)TYPE_Q_REQ.MOMENT_LIMIT2;
				case "o_32_7_0": return (short)TYPE_Q_REQ.MOMENT_LIMIT3;
				// Dividing the arc cosine by π/180 turns a cosine into degrees: a value of 0.5
				// becomes 60.
				case "o_33_7_0": val = Math.Acos((double)val.Value) / 0.017453292519943295; return (short)TYPE_Q_REQ.MOMENT_LIMIT4;

				case "o_23_7_0": val = val / tokW; return (short)TYPE_Q_REQ.MOMENT_LIMIT5;
				case "o_41_7_0": val = val / tokW; return (short)TYPE_Q_REQ.MOMENT_LIMIT6;
				case "o_51_7_0": return (short)TYPE_Q_REQ.MOMENT_LIMIT7;
				case "o_52_7_0": return (short)TYPE_Q_REQ.MOMENT_LIMIT8;
				case "o_53_7_0": val = Math.Acos((double)val.Value) / 0.017453292519943295; return (short)TYPE_Q_REQ.MOMENT_LIMIT9;

				case "o_43_7_0": val = val / tokW; return (short)TYPE_Q_REQ.MOMENT_LIMIT10;
				case "o_61_7_0": val = val / tokW; return (short)TYPE_Q_REQ.MOMENT_LIMIT11;
				case "o_71_7_0": return (short)TYPE_Q_REQ.MOMENT_LIMIT12;
				case "o_72_7_0": return (short)TYPE_Q_REQ.MOMENT_LIMIT13;
				case "o_73_7_0": val = Math.Acos((double)val.Value) / 0.017453292519943295; return (short)TYPE_Q_REQ.MOMENT_LIMIT14;

				case "o_63_7_0": val = val / tokW; return (short)TYPE_Q_REQ.MOMENT_LIMIT15;
				case "o_14_7_0": return (short)TYPE_Q_REQ.INDEF;

				case "o_1_7_0": val = val / tokW; return (short)TYPE_Q_REQ.P_MOMENT;
				// Both keys yield P_MOMENT, so only the one handled later survives in qList.
				case "o_15_7_0": val = val / tokW; return (short)TYPE_Q_REQ.P_MOMENT;
				case "o_3_7_0": val = val / tokW; return (short)TYPE_Q_REQ.Q_MOMENT;
				case "o_9_7_0": val = val / tokW; return (short)TYPE_Q_REQ.S_MOMENT;
				case "o_13_7_0": return (short)TYPE_Q_REQ.K_POWER;

				case "o_32_24_0": return (short)TYPE_Q_REQ.U_A;
				case "o_52_24_0": return (short)TYPE_Q_REQ.U_B;
				case "o_72_24_0": return (short)TYPE_Q_REQ.U_C;
				case "o_31_24_0": return (short)TYPE_Q_REQ.I_A;
				case "o_51_24_0": return (short)TYPE_Q_REQ.I_B;
				case "o_71_24_0": return (short)TYPE_Q_REQ.I_C;

				//group data
				case "o_13_25_0": return (short)TYPE_Q_REQ.A_U_FIX_PROFILE;
				case "o_33_25_0": return (short)TYPE_Q_REQ.A_U_COS_PHI;
				case "o_53_25_0": return (short)TYPE_Q_REQ.A_U_SIN_PHI;
				case "o_73_25_0": return (short)TYPE_Q_REQ.A_U_COS_PHI_TEMP;

				// Group keys reuse the per-phase codes, and pairs such as o_12 and o_32 share U_A,
				// so the later key in the list wins.
				case "o_12_25_0": return (short)TYPE_Q_REQ.U_A;
				case "o_32_25_0": return (short)TYPE_Q_REQ.U_A;
				case "o_52_25_0": return (short)TYPE_Q_REQ.U_B;
				case "o_72_25_0": return (short)TYPE_Q_REQ.U_C;

				case "o_11_25_0": return (short)TYPE_Q_REQ.I_A;
				case "o_31_25_0": return (short)TYPE_Q_REQ.I_A;
				case "o_51_25_0": return (short)TYPE_Q_REQ.I_B;
				case "o_71_25_0": return (short)TYPE_Q_REQ.I_C;

				case "o_1_25_0": val = val / tokW; return (short)TYPE_Q_REQ.A_P_MOMENT;
				case "o_2_25_0": val = val / tokW; return (short)TYPE_Q_REQ.A_Q_MOMENT;
				case "o_3_25_0": val = val / tokW; return (short)TYPE_Q_REQ.A_S_MOMENT;
				case "o_4_25_0": val = val / tokW; return (short)TYPE_Q_REQ.A_K_POWER_MOMENT;

				case "o_12_25_124": return (short)TYPE_Q_REQ.U_A_ABS;
				case "o_32_25_124": return (short)TYPE_Q_REQ.U_A_ABS;
				case "o_52_25_124": return (short)TYPE_Q_REQ.U_B_ABS;
				case "o_72_25_124": return (short)TYPE_Q_REQ.U_C_ABS;

				// A return of 0 leaves val unchanged and makes the caller ignore the key.
				default: return 0;
			}
		}
		#endregion
    }
	#endregion
}
