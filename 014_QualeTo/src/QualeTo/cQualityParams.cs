/*
 * Power-quality parameter readings in plain form (cQualityParam, cQualityParamsList) and in a
 * binary form. cMeterQualityParams writes the serial, the time as an OLE Automation date and a
 * 4-byte pair count, then each parameter id with its value. cMeterQualityParamsList writes a
 * 4-byte record count and then the records back to back. The list reader finds the next record
 * from the Length of the one just read.
 */
using System;
using System.Collections.Generic;

namespace QualeTo {
	[Serializable]
	public class cQualityParam {
		public DateTime dt;		//: "2018-05-04T14:00:00",
		public short idParam;	//: 1,
		public double? val;
	}

	[Serializable]
	public class cQualityParamsList {
		public List<cQualityParam> datalist = new List<cQualityParam>();
	}

	[Serializable]
	public class cMeterQualityParams {
		public int serial = 0;           // 4 bytes
		public DateTime dt;               // 8 bytes datetime
		public System.Collections.Generic.Dictionary<short, double> qList = null; // 2+8 bytes / k-v
		/// <summary>
		/// 4 + 8 + 4 fixed bytes plus 2 + 8 bytes per pair, so three parameters give 16 + 30 = 46
		/// bytes.
		/// </summary>
		public int Length => 16 + (qList == null ? 0 : qList.Count * 10);

		public byte[] GetBytes() {
			try {
				var lst = new System.Collections.Generic.List<byte>();
				lst.AddRange(BitConverter.GetBytes(serial));
				lst.AddRange(BitConverter.GetBytes(dt.ToOADate()));
				// A null qList is written with count 0, and FromBytes then builds an empty
				// dictionary rather than null.
				lst.AddRange(BitConverter.GetBytes(qList == null ? 0 : qList.Count));
				if (qList != null)
				foreach (var kvp in qList) {
					lst.AddRange(BitConverter.GetBytes(kvp.Key));
					lst.AddRange(BitConverter.GetBytes(kvp.Value));
				}
				return lst.ToArray();
			} catch { }
			return null;
		}

		public bool FromBytes(byte[] arr, int start) {
			try {
				int offset = start;
				this.serial = BitConverter.ToInt32(arr, offset); offset += sizeof(int);
				this.dt = DateTime.FromOADate(BitConverter.ToDouble(arr, offset)); offset += sizeof(double);
				var dicLen = BitConverter.ToInt32(arr, offset); offset += sizeof(int);
				this.qList = new Dictionary<short, double>();
				for (; dicLen>0; dicLen--) {
					var key = BitConverter.ToInt16(arr, offset); offset += sizeof(short);
					var val = BitConverter.ToDouble(arr, offset); offset += sizeof(double);
					// A repeated key makes Add throw, so FromBytes returns false.
					qList.Add(key, val);
				}
				return true;
			} catch { }
			return false;
		}
	}

	[Serializable]
	public class cMeterQualityParamsList {
		public System.Collections.Generic.List<cMeterQualityParams> pList = new System.Collections.Generic.List<cMeterQualityParams>();

		public byte[] GetBytes() {
			try {
				var lst = new System.Collections.Generic.List<byte>();
				var cnt = pList.Count;
				lst.AddRange(BitConverter.GetBytes(cnt));
				for (int ind = 0; ind < cnt; ind++)
					lst.AddRange(pList[ind].GetBytes());
				return lst.ToArray();
			} catch { }
			return null;
		}

		public bool FromBytes(byte[] arr, int start) {
			try {
				var cnt = BitConverter.ToInt32(arr, start); start += 4;
				pList = new System.Collections.Generic.List<cMeterQualityParams>();
				for (int i=0; i<cnt; i++) {
					var cmap = new cMeterQualityParams();
					cmap.FromBytes(arr, start);
					pList.Add(cmap);
					// The step comes from the decoded pair count, so the count stored in each
					// record decides where the next record starts.
					start += cmap.Length;
				}
				return true;
			} catch { }
			return false;
		}
	}

}
