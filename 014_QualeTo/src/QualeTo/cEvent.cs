/*
 * Meter events in plain form (cEvent, cEventsList) and in a binary form that cMeterEvent and
 * cMeterEventsList write and read back. Each binary event holds the serial, the time as an OLE
 * Automation date, the event code and length-prefixed ASCII text. The list writes a 4-byte count
 * and then the records back to back. Reading the list relies on each record's Length matching what
 * GetBytes wrote.
 */
using System;
using System.Collections.Generic;

namespace QualeTo {
	[Serializable]
	public class cEvent {
		public DateTime dt;		//: "2017-11-15T07:59:30",
		public int evId;		//: 13,
		public string evInfo;
	}

	[Serializable]
	public class cEventsList {
		public List<cEvent> datalist = new List<cEvent>();
	}

	[Serializable]
	public class cMeterEvent {
		public int serial = 0;           // 4 bytes
		public DateTime dt;               // 8 bytes datetime
		public int ev = 0;            // 4 bytes
		public string evInfo = null;          // 1 + n bytes

		/// <summary>
		/// Must equal the size GetBytes emits: text "abc" gives 4 + 8 + 4 + 3 + 1 = 20. Text longer
		/// than 255 characters counts as 255, as written.
		/// </summary>
		public int Length => sizeof(int) // serial
			+ sizeof(double) // dt as OADate
			+ sizeof(int) // ev
			+ (string.IsNullOrEmpty(evInfo) ? 0
				: (evInfo.Length > 255 ? 255 : evInfo.Length)) // info
			+ sizeof(byte); // len info

		public byte[] GetBytes() {
			try {
				var lst = new System.Collections.Generic.List<byte>();
				lst.AddRange(BitConverter.GetBytes(serial));
				lst.AddRange(BitConverter.GetBytes(dt.ToOADate()));
				lst.AddRange(BitConverter.GetBytes(ev));
				// Null and empty text both write a zero length byte, which FromBytes reads back as
				// null.
				if (string.IsNullOrEmpty(evInfo))
					lst.Add(0);
				else {
					// ASCII gives one byte per character, so the length byte equals the text byte
					// count. Non-ASCII characters become '?'.
					if (evInfo.Length <= 255) {
						lst.Add((byte)evInfo.Length);
						lst.AddRange(System.Text.Encoding.ASCII.GetBytes(evInfo));
					} else {
						lst.Add(255);
						lst.AddRange(System.Text.Encoding.ASCII.GetBytes(evInfo.Substring(0, 255)));
					}
				}
				return lst.ToArray();
			} catch { }
			return null;
		}

		/// <summary>
		/// Reads fields in GetBytes order and in BitConverter's machine byte order. Returns false
		/// if arr is too short or the date is not a valid OLE date.
		/// </summary>
		public bool FromBytes(byte[] arr, int start) {
			try {
				int offset = start;
				this.serial = BitConverter.ToInt32(arr, offset); offset += sizeof(int);
				this.dt = DateTime.FromOADate(BitConverter.ToDouble(arr, offset)); offset += sizeof(double);
				this.ev = BitConverter.ToInt32(arr, offset); offset += sizeof(int);
				byte evLen = arr[offset]; offset += sizeof(byte);
				this.evInfo = (evLen > 0) ? System.Text.Encoding.ASCII.GetString(arr, offset, evLen) : null;
				return true;
			} catch { }
			return false;
		}
	}

	[Serializable]
	public class cMeterEventsList {
		public System.Collections.Generic.List<cMeterEvent> pList = new System.Collections.Generic.List<cMeterEvent>();

		/// <summary>
		/// Any exception, including a null record array from an item, makes the whole result null.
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
		/// start moves forward by each decoded record's Length, so the length byte of a record
		/// decides where the next one begins.
		/// </summary>
		public bool FromBytes(byte[] arr, int start) {
			try {
				var cnt = BitConverter.ToInt32(arr, start); start += 4;
				pList = new System.Collections.Generic.List<cMeterEvent>();
				for (int i=0; i<cnt; i++) {
					var cmap = new cMeterEvent();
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
