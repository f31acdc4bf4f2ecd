/*
 * Abstract base for connection ports. It loads timeouts and repeat settings from a data row,
 * reports traffic and run status looked up in the shared point list, and answers ISimpleConnection
 * mostly with fixed placeholder values. Subclasses supply the Read and Write overloads, and
 * helpers such as ReadEcho, ReadLine_Null and WriteLine call them. A static pair of lists counts
 * which port ids use each named dial-up connection, so that rasdial disconnects only after the
 * last user releases it.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Common;
using AR = ARM.Properties.CommonResource;
namespace ARM
{
	public abstract class Port : Device, ISimpleConnection
	{
		/// <summary>
		/// Loaded from the writetm column; WriteLine passes it to Write as the timeout.
		/// </summary>
		public uint writeTm;
		/// <summary>
		/// Loaded from the readtm column; ReadEcho and ReadLine_Null pass it to Read as the
		/// timeout.
		/// </summary>
		public uint readTm;
		public uint writeDelay;
		protected long inTrafic;
		protected long outTrafic;
		protected TimeSpan duration;
		protected DateTime dtStart;
		public abstract void Write(uint timeOut, uint halfDuplex, params byte[] buffer);
		public abstract int Write(byte[] buffer, int offset, int len);
		public abstract void Write(bool useDump, uint timeOut, uint halfDuplex, params byte[] buffer);
		public abstract byte[] Read(uint timeOut, byte firstByte, int length);
		public abstract byte[] Read(uint timeOut, bool useDump);
		public abstract void Read(uint timeOut, byte[] buffer, int count);
		public abstract void Read(uint timeOut, byte[] buffer, int count, bool useDump);
		public abstract string Read(uint timeOut);
		public abstract string Read(bool useDump, uint timeOut);
		public abstract string Read(bool useDump, uint timeOut, bool allChars);
		public abstract string Read(bool useDump, uint timeOut, bool allChars, int charTimeOut);
		public abstract string Read(bool useDump, uint timeOut, bool allChars, int charTimeOut, byte lastByte);
		public abstract void Read(uint timeOut, byte[] buffer, byte firstByte, int count);
		public abstract void Read(uint timeOut, byte[] buffer, byte firstByte, int count, bool useDump);
		public virtual int ReadOffset(uint timeOut, byte[] buffer, int offset, int count) { return 0; }
		public bool UsePool
		{
			get
			{
				return PoolNumber.HasValue;
			}
		}
		public bool IsRemote
		{
			get
			{
				// First throws if no RPoint has an ID equal to IdPorts, and the same holds for
				// IsReserv, IsAutomatic and LastConnectionFromRpoint.
				return FuncClass.rPointList.First((RPoint x) => x.ID == IdPorts).RunType == RPoint.PointRunType.Remote;
			}
		}
		public bool IsReserv
		{
			get
			{
				return FuncClass.rPointList.First((RPoint x) => x.ID == IdPorts).IsReserv;
			}
		}
		public bool IsAutomatic
		{
			get
			{
				return FuncClass.rPointList.First((RPoint x) => x.ID == IdPorts).RunType == RPoint.PointRunType.Automatic;
			}
		}
		public DateTime LastConnectionFromRpoint
		{
			get
			{
				return FuncClass.rPointList.First((RPoint x) => x.ID == IdPorts).LastConnection;
			}
		}
		public DateTime LastConnection
		{
			get;
			protected set;
		}
		public virtual string Name
		{
			get;
			set;
		}
		public long? PoolNumber
		{
			get;
			set;
		}
		public bool UseEcho
		{
			get;
			set;
		}
		public bool UseDump
		{
			get;
			set;
		}
		public long InTrafic
		{
			get
			{
				return this.inTrafic;
			}
		}
		public long OutTrafic
		{
			get
			{
				return this.outTrafic;
			}
		}
		public TimeSpan Duration
		{
			get
			{
				return this.duration;
			}
		}
		public int IdPorts
		{
			get;
			set;
		}
		public byte Repeat
		{
			get;
			private set;
		}
		public int RepeatPause
		{
			get;
			private set;
		}
		public bool IsBusy
		{
			get;
			protected set;
		}
		public bool Opened
		{
			get;
			set;
		}
		public bool NeedCheckEcho = true;
		/// <summary>
		/// With a null row, IdPorts, the three timeouts and Repeat stay 0.
		/// </summary>
		public Port(IDataReader myRead) : base(myRead)
		{
			this.UseEcho = false;
			this.IsBusy = false;
			this.UseDump = false;
			this.Opened = false;
			if (myRead != null)
			{
				try
				{
					this.IdPorts = Convert.ToInt32(myRead["idports"]);
				}
				catch
				{
					// Any conversion failure is rethrown as a plain Exception with the resource
					// message, and the original exception is not kept.
					throw new Exception(AR.cWrongAttributeIdPorts);
				}
				// These parses are not guarded, so a missing or non-numeric column throws out of
				// the constructor.
				this.writeTm = uint.Parse(myRead["writetm"].ToString());
				this.readTm = uint.Parse(myRead["readtm"].ToString());
				this.writeDelay = uint.Parse(myRead["writedelay"].ToString());
				try
				{
					// A missing or failing name column is ignored.
					this.capt = myRead["nameports"].ToString();
				}
				catch
				{
				}
				byte b;
				// A non-numeric value or one outside 0–255 gives 0, for example "300" becomes 0.
				this.Repeat = (byte.TryParse(myRead["repeatCnt"].ToString(), out b) ? b : (byte)0);
			}
			// The configured pause is multiplied by 1000, so 5 becomes 5000.
			this.RepeatPause = Config.Instance.PauseNetConnect * 1000;
			this.duration = new TimeSpan(0L);
		}
		/// <summary>
		/// When echo is on, reads len bytes back and discards them. A read error is only logged, so
		/// the caller carries on.
		/// </summary>
		protected void ReadEcho(int len, bool useDump)
		{
			if (!this.UseEcho)
			{
				return;
			}
			byte[] buffer = new byte[len];
			try
			{
				this.Read(this.readTm, buffer, buffer.Length, useDump);
			}
			catch (Exception ex)
			{
				WWErrors.ToConsole(AR.logReadEchoError, ex);
			}
		}
		public virtual int SetBoudRate(uint rate)
		{
			return 0;
		}
		public virtual int BaudRate
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		public override string ToString()
		{
			return AR.cConnect;
		}
		public virtual int Read(byte[] data, int offset, int size)
		{
			return 0;
		}
		/// <summary>
		/// Always reports NO_ERRORS, so a failure in Open reaches the caller only as an exception.
		/// </summary>
		ecErrors ISimpleConnection.Open()
		{
			this.Open();
			return ecErrors.NO_ERRORS;
		}
		ecErrors ISimpleConnection.Close()
		{
			this.Close();
			return ecErrors.NO_ERRORS;
		}
		public string ReadLine()
		{
			return null;
		}
		public string ReadLine_trimRN()
		{
			return null;
		}
		public string ReadLine_Null()
		{
			string result;
			try
			{
				// Strips CR and LF at both ends, so "OK\r\n" becomes "OK". Any exception,
				// including one from a null result, yields null.
				result = this.Read(this.readTm).Trim(new char[] { '\r', '\n' });
			}
			catch (Exception ex)
			{
				ex.ToString();
				result = null;
			}
			return result;
		}
		public Stream GetStream()
		{
			return null;
		}
		public int Wtm
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		public int Rtm
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		public int Htm
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		public int ReadDelay
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		public int WriteDelay
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		public int ReOpenTm
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		public int TTL
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		public int State
		{
			get
			{
				return 0;
			}
		}
		public bool Active
		{
			get;
			set;
		}
		public int ConnectTryMax
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		public ecLogger Logger
		{
			get
			{
				return null;
			}
			set
			{
			}
		}
		public bool CloseWhenReopen
		{
			get
			{
				return false;
			}
			set
			{
			}
		}
		public void Log(byte[] message, MsgType type, int direction)
		{
			throw new NotImplementedException();
		}
		public void Log(string message, MsgType type, int direction)
		{
			throw new NotImplementedException();
		}
		public ecErrors Reopen(ecErrors error)
		{
			return ecErrors.NO_ERRORS;
		}
		public void Write(char[] buf, int offset, int size)
		{
			throw new NotImplementedException();
		}
		public void WriteLine(string line)
		{
			// Appends a carriage return only, encodes the text with Device.CodePage and passes 0
			// for halfDuplex.
			this.Write(this.writeTm, 0u, System.Text.Encoding.GetEncoding(Device.CodePage).GetBytes(line + "\r"));
		}
		/// <summary>
		/// An empty name means no dial-up is needed, so it returns true. Connect requests run
		/// rasdial every time, while disconnect requests run it only when no port id is still
		/// listed.
		/// </summary>
		public static bool OpenNetworkConnection(string conname, bool needConnect, int waitTime, int idports, object o)
		{
			if (string.IsNullOrEmpty(conname))
			{
				return true;
			}
			lock (Port.ConNames)
			{
				// ConNames and ConStates are parallel lists: ConStates at the same index holds the
				// port ids using that name.
				if (!Port.ConNames.Contains(conname))
				{
					Port.ConNames.Add(conname);
					Port.ConStates.Add(new System.Collections.Generic.List<int>());
				}
				System.Collections.Generic.List<int> list = Port.ConStates[Port.ConNames.IndexOf(conname)];
				// The default argument asks rasdial to disconnect. Connecting clears it, so
				// rasdial gets the name alone.
				string text = " /DISCONNECT";
				if (needConnect)
				{
					text = string.Empty;
					if (!list.Contains(idports))
					{
						list.Add(idports);
					}
				}
				else if (list.Contains(idports))
				{
					list.Remove(idports);
				}
				WWErrors.ToConsole(AR.logPPPStart, new object[]
				{
					conname,
					needConnect,
					list.Count,
					idports
				});
				// Example: ports 3 and 7 use the connection and port 3 disconnects. The list
				// becomes {7} with count 1, so rasdial is skipped and the call returns true.
				if (!needConnect && list.Count > 0)
				{
					WWErrors.ToConsole(AR.logPPPNotClose, new object[]
					{
						conname,
						needConnect,
						list.Count,
						idports
					});
					return true;
				}
				// The call blocks under the lock until rasdial exits. Exit code 0 returns true,
				// and any other code falls through to false.
				System.Diagnostics.Process process = System.Diagnostics.Process.Start("rasdial.exe", conname + text);
				process.WaitForExit();
				if (process.ExitCode == 0)
				{
					WWErrors.ToConsole(AR.logPPPFinished, new object[]
					{
						conname,
						needConnect,
						list.Count,
						idports
					});
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Takes the same lock, which is re-entrant for the inner call. Any exception, for example
		/// a failure to start rasdial, is logged and turned into false.
		/// </summary>
		public static bool OpenNetworkConnection(string conname, bool needConnect, int waitTime, int idports)
		{
			bool result;
			try
			{
				lock (Port.ConNames)
				{
					result = Port.OpenNetworkConnection(conname, needConnect, waitTime, idports, null);
				}
			}
			catch (Exception ex)
			{
				WWErrors.ToConsole(AR.logPPPOpenError + ((ex == null) ? null : ex.ToString()), new object[0]);
				result = false;
			}
			return result;
		}
		/// <summary>
		/// Forgets all names and port ids without running a disconnect, so the next call starts
		/// from empty lists.
		/// </summary>
		public static void OnRequestStop()
		{
			Port.ConNames.Clear();
			Port.ConStates.Clear();
		}
		/// <summary>
		/// Also serves as the lock object for both lists.
		/// </summary>
		private static readonly System.Collections.Generic.List<string> ConNames = new System.Collections.Generic.List<string>();
		private static readonly System.Collections.Generic.List<System.Collections.Generic.List<int>> ConStates = new System.Collections.Generic.List<System.Collections.Generic.List<int>>();
	}
}
