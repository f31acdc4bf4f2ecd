/*
 * Meter load-profile values in plain form (cProfile, cProfileList) and in a fixed-size binary form
 * (cMeterProfile, cMeterProfileList). Each binary record holds the serial, the time as an OLE
 * Automation date, the index, the kind byte, the value and two status bytes. The list writes a
 * 4-byte record count before the records. Reading steps through the records by Length, so Length
 * must stay in step with GetBytes and FromBytes.
 */
using System;
using System.Collections.Generic;

namespace QualeTo {
	[Serializable]
	public class cProfile {
		public DateTime dt;		//: "2016-06-16T00:00:00",
		public short ind;		//: 1,
		public sbyte dr;		//: 0
		public double? val;		//: 2109.966,
		public byte h25;
		public byte rcode;
	}

	[Serializable]
	public class cProfileList {
		public List<cProfile> prList = new List<cProfile>();
	}

	[Serializable]
	public class cMeterProfile {
		public int serial = 0;           // 4 bytes
		public DateTime dt;               // 8 bytes datetime
		public short ind = 0;            // 2 bytes index 0..191
		public sbyte dr = 0;             // 1 bytes daily (0) or monthly (-1)
		public double val;   // 8 bytes
		public byte h25;
		public byte rcode;     // параметр качества

		/// <summary>
		/// 4 + 8 + 2 + 1 + 8 + 1 + 1 = 25 bytes, the exact size GetBytes writes.
		/// </summary>
		public int Length => sizeof(int) // serial
			+ sizeof(double) // dt as OADate
			+ sizeof(short) // ind
			+ sizeof(sbyte) // dr
			+ sizeof(double) // val
			+ sizeof(byte) // h25
			+ sizeof(byte); // rCode

		public byte[] GetBytes() {
			try {
				var lst = new System.Collections.Generic.List<byte>();
				lst.AddRange(BitConverter.GetBytes(serial));
				lst.AddRange(BitConverter.GetBytes(dt.ToOADate()));
				lst.AddRange(BitConverter.GetBytes(ind));
				// The signed dr is stored as its raw byte: -1 becomes 0xFF, and FromBytes casts it
				// back to -1.
				lst.Add((byte)dr);
				lst.AddRange(BitConverter.GetBytes(val));
				lst.Add(h25);
				lst.Add(rcode);
				return lst.ToArray();
			} catch { }
			return null;
		}

		/// <summary>
		/// Reads fields in the same order and byte order as GetBytes. Fewer than 25 bytes from
		/// start, or an invalid OLE date, returns false.
		/// </summary>
		public bool FromBytes(byte[] arr, int start) {
			try {
				int offset = start;
				this.serial = BitConverter.ToInt32(arr, offset); offset += sizeof(int);
				this.dt = DateTime.FromOADate(BitConverter.ToDouble(arr, offset)); offset += sizeof(double);
				this.ind = BitConverter.ToInt16(arr, offset); offset += sizeof(short);
				this.dr = (sbyte)arr[offset]; offset += sizeof(sbyte);
				this.val = BitConverter.ToDouble(arr, offset); offset += sizeof(double);
				this.h25 = arr[offset]; offset += sizeof(byte);
				this.rcode = arr[offset];
				return true;
			} catch { }
			return false;
		}
	}

	[Serializable]
	public class cMeterProfileList {
		public System.Collections.Generic.List<cMeterProfile> pList = new System.Collections.Generic.List<cMeterProfile>();

		/// <summary>
		/// A failing record returns null, and adding that null throws, so the catch returns null
		/// for the whole list.
		/// </summary>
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

		/// <summary>
		/// Reads the count, then one 25-byte record after another. An exception returns false and
		/// leaves pList holding the records read so far.
		/// </summary>
		public bool FromBytes(byte[] arr, int start) {
			try {
				var cnt = BitConverter.ToInt32(arr, start); start += 4;
				pList = new System.Collections.Generic.List<cMeterProfile>();
				for (int i=0; i<cnt; i++) {
					var cmap = new cMeterProfile();
					cmap.FromBytes(arr, start);
					pList.Add(cmap);
					start += cmap.Length;
				}
				return true;
			} catch { }
			return false;
		}
	}
}
