/*
 * Lists known meter models with type ids and firmware strings, and builds a logical device name
 * from firmware and serial.
 */
using System.Collections.Generic;

namespace QualeTo
{
	public struct eMeterSubtype
	{
		public string mName;
		public int typeId;
		public string fw;

		public static List<eMeterSubtype> GetMeterSubtypes() => new List<eMeterSubtype>()
		{
			new eMeterSubtype{ mName="UNKNOWN", typeId=0, fw=""},

			new eMeterSubtype{ mName="GAMA 100", typeId=57, fw=""},
			new eMeterSubtype{ mName="GAMA 300", typeId=55, fw=""},

			new eMeterSubtype{ mName="GAMA 100", typeId=57, fw="G1Y.163"},
			new eMeterSubtype{ mName="GAMA 300", typeId=55, fw="G3Y.144"},
			new eMeterSubtype{ mName="GAMA 300", typeId=55, fw="G3Y.547"},
		};

		/// <summary>
		/// Joins "EGM", a five-digit code picked by firmware ignoring case, and the serial padded
		/// to eight digits: ("g3y.144", "1234") gives "EGM1010700001234".
		/// </summary>
		public static string MakeLogicalDeviceName(string fw, string serial) {
			string ldn = "EGM";
			switch(fw.ToUpper()) {
				case "G3Y.547": ldn += "10407"; break;
				case "G3Y.144": ldn += "10107"; break;
				case "G1Y.163": ldn += "10007"; break;
				default: ldn += "00000"; break;
			}
			return ldn + serial.PadLeft(8, '0');
		}
	}
}
