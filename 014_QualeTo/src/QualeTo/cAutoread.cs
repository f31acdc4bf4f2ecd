/*
 * Holds tariff readings: cAutoread and cAutoreadList as plain data with nullable values, and
 * cMeterAutoread with cMeterAutoreadList as a flat byte layout written by GetBytes and read by
 * FromBytes. A list is a 4-byte count followed by fixed-length records, and reading relies on each
 * record being exactly Length bytes.
 */
using System;

namespace QualeTo {
	[Serializable]
	public class cAutoread {
		public DateTime dt = new DateTime();		//: "2016-06-16T00:00:00",
		public double? tall = null; //: 15.706,
		public double? t1 = null;   //: 6.877,
		public double? t2 = null;   //: 4.421,
		public double? t3 = null;   //: 4.408,
		public double? t4 = null;     //: null,
		public sbyte dr = 0;             //: 0
		public byte rcode = 0;
	}

	[Serializable]
	public class cAutoreadList {
		public System.Collections.Generic.List<cAutoread> auList = new System.Collections.Generic.List<cAutoread>();
	}

	[Serializable]
	public class cMeterAutoread {
		public int serial = 0;
		public DateTime dt = new DateTime();
		public sbyte dr = 0;
		public double tall = 0;
		public double t1 = 0;
		public double t2 = 0;
		public double t3 = 0;
		public double t4 = 0;
		const int zoneCnt = 3;

		/// <summary>
		/// 4 + 8 + 1 + 4 × 8 = 45 bytes; t4 is not counted, matching GetBytes, which never writes
		/// it.
		/// </summary>
		public int Length => sizeof(int) // serial
													+ sizeof(double) // dt as OADate
													+ sizeof(sbyte) // dr
													+ sizeof(double) // tall
													+ sizeof(double) // t1
													+ sizeof(double) // t2
													+ sizeof(double); // t3

		public byte[] GetBytes() {
			try {
				var lst = new System.Collections.Generic.List<byte>();
				lst.AddRange(BitConverter.GetBytes(serial));
				// The date goes out as an OLE Automation double so FromOADate can restore it;
				// BitConverter uses the machine's byte order.
				lst.AddRange(BitConverter.GetBytes(dt.ToOADate()));
				lst.Add((byte)dr);
				lst.AddRange(BitConverter.GetBytes(tall));
				lst.AddRange(BitConverter.GetBytes(t1));
				lst.AddRange(BitConverter.GetBytes(t2));
				lst.AddRange(BitConverter.GetBytes(t3));
				return lst.ToArray();
			} catch { }
			return null;
		}

		public bool FromBytes(byte[] arr, int start) {
			try {
				int offset = start;
				this.serial = BitConverter.ToInt32(arr, offset); offset += sizeof(int);
				this.dt = DateTime.FromOADate(BitConverter.ToDouble(arr, offset)); offset += sizeof(double);
				this.dr = (sbyte)arr[offset]; offset += sizeof(sbyte);
				this.tall = BitConverter.ToDouble(arr, offset); offset += sizeof(double);
				this.t1 = BitConverter.ToDouble(arr, offset); offset += sizeof(double);
				this.t2 = BitConverter.ToDouble(arr, offset); offset += sizeof(double);
				this.t3 = BitConverter.ToDouble(arr, offset);
				// t4 has no bytes in the record, so every read sets it to NaN.
				this.t4 = double.NaN;
				return true;
			} catch { }
			return false;
		}
	}

	[Serializable]
	public class cMeterAutoreadList {
		public System.Collections.Generic.List<cMeterAutoread> auList = new System.Collections.Generic.List<cMeterAutoread>();

		public byte[] GetBytes() {
			try {
				var lst = new System.Collections.Generic.List<byte>();
				var cnt = auList.Count;
				lst.AddRange(BitConverter.GetBytes(cnt));
				for (int ind = 0; ind < cnt; ind++)
					lst.AddRange(auList[ind].GetBytes());
				return lst.ToArray();
			} catch { }
			return null;
		}

		public bool FromBytes(byte[] arr, int start) {
			try {
				var cnt = BitConverter.ToInt32(arr, start); start += 4;
				auList = new System.Collections.Generic.List<cMeterAutoread>();
				for (int i=0; i<cnt; i++) {
					var cmap = new cMeterAutoread();
					// Record i starts 45 × i bytes after the count: the third record (i = 2) of a
					// list read from offset 0 starts at 4 + 90 = 94. A count of zero or less gives
					// an empty list.
					cmap.FromBytes(arr, i * cmap.Length + start);
					auList.Add(cmap);
				}
				return true;
			} catch { }
			return false;
		}
	}
}
