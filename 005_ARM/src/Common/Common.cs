using Npgsql;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Media;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Common {
	public struct fiders_info {
		public string FiderObject;
		public int FiderCode;
		public string FiderCodeInMaket;
		public string FiderName;
		/// <summary>
		/// Stores the direction as text, so comparisons depend on the exact wording of these
		/// values.
		/// </summary>
		public string Direction; // "приемный", "передающий"
		/// <summary>
		/// True marks a calculated value and false a measured one, matching the "1"/"0" flag in the
		/// source data.
		/// </summary>
		public bool IsCalcData; //"1" - рассчетный, "0" - измер.
		public string FiderPath;
		public string SerialNumber;
		public string SortNum;
		public string EIC;
		public string CallNum;
	}

	/// <summary>
	/// The values are -1 and 1, so a direction can act as a sign in arithmetic.
	/// </summary>
	public enum TransferDirections {
		SENDING = -1,
		RECEIVING = 1
	}

	/// <summary>
	/// Numeric values are fixed, so renumbering would change the meaning of codes already stored or
	/// exchanged.
	/// </summary>
	public enum eMaketReturnCode {
		/// <summary>Maket was accepted. All data calculated, checked and saved.</summary>
		DataOk = 0,

		/// <summary>File contains some data, you need to ask for more. Or some results.</summary>
		DataNotFull = 1,

		/// <summary>File contains no blocks we need to work.</summary>
		DataAbsent = 2,

		/// <summary>Fields in file not corresponds to our db. Dictionaries different on db server and on client.</summary>
		DataError = 3,

		/// <summary>Дата в макете старше текущей - нужно игнорировать.</summary>
		DontSend = 4,
	};

	public enum TransportType {
		ByEmail = 0,
		ByUPPD = 1,
		ByFTP = 2,
		ByFile = 3,
		ByWebAPI = 4,
		GarPok = 5,
		/// <summary>
		/// Keep this as the last member so existing numeric values stay unchanged.
		/// </summary>
		NotDeiined = 6
	}

	/// <summary>
	/// Backed by a byte, so any added member must stay within 0..255.
	/// </summary>
	public enum WebAuthorizationType : byte {
		None = 0,
		Basic = 1,
	}

	/// <summary>
	/// Values are ordered in sequence, with NONE = 0 meaning no manual step is active.
	/// </summary>
	public enum UPPDManualStep {
		NONE = 0,
		UPPD_DATA_ASKING = 1,
		UPPD_DATA_SENDING = 2,
		READY_MAKET_ASKING = 3,
		READY_MAKET_SENDING = 4,
	}
}
