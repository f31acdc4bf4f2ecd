/*
 * Runs a TCP server that answers HASP key queries from remote clients. Start runs Do on its own
 * thread. Do opens a listener, publishes the address and port in t_SysParam, then accepts callers
 * through WaitForConnect and OnConnect. OnConnect turns callers away or runs Handshake. On success
 * it appends the TcpClient to the shared clients list and starts a thread running NetworkDo, which
 * takes the last entry of that list. NetworkDo answers one-byte commands from CheckHasp until the
 * client closes, fails or stays silent. Stop aborts the main thread and closes the connection.
 */
using Common;
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ARM.Properties;

namespace ARM
{
	/// <summary>
	/// Класс сервера проверки ключей HASP
	/// </summary>
	internal class ecHaspManager : ecObject
	{
		public override string ToString()
		{
			return CommonResource.cHASPManag;
		}

		/// <summary>
		/// Upper bound on entries in clients, checked in OnConnect before the handshake.
		/// </summary>
		private ushort maxClients;
		private int    ipPort;
		private string ipAddress;
		/// <summary>
		/// Write timeout, handed to the connection in CreateConnection.
		/// </summary>
		private int    wTm;
		/// <summary>
		/// Read timeout, used on the connection and for the rest of each command once its first
		/// byte has arrived.
		/// </summary>
		private int    rTm;
		/// <summary>
		/// Longest wait for a client's next command byte; the constructor replaces the one-minute
		/// default.
		/// </summary>
		TimeSpan silenceTimeout = new TimeSpan(0, 1, 0);
		/// <summary>
		/// Shared by the main thread, which adds clients, and each client thread, which removes its
		/// own.
		/// </summary>
		private ArrayList clients = new ArrayList();
		private ecLogger logger;
		private Connection connect;
		protected Thread mainThread;

		/// <summary>
		/// Конструктор класса
		/// </summary>
		/// <param name="parent"></param>
		public ecHaspManager(ecLogger parent, string ip, int port, ushort max, int rtm, int wtm, int pingtm)
		{
			ipPort = port;
			ipAddress = ip;
			maxClients = max;
			wTm = wtm;
			rTm = rtm;
			// pingtm is in minutes, e.g. pingtm = 2 gives a 120000 ms wait for the next command.
			silenceTimeout = new TimeSpan(0,pingtm,0);

			// Own logger built from the parent's log directory, level and window handle.
			logger = new ecLogger(parent.LogDir, parent.MaxType, parent.WinPtr, this);
		}

		// запуск сервера
		public void Start()
		{
			// Stopping first means a restart never leaves two main threads running.
			Stop();
			mainThread = new Thread(ThreadFunction);
			mainThread.Start(this);
		}

		// остановка сервера
		public void Stop()
		{
			// If the thread has already ended, Do has already called CloseConnection itself.
			if (IsRuning())
			{
				mainThread.Abort();
				mainThread = null;
				CloseConnection();
			}
		}

		// жив ли сервер
		public bool IsRuning()
		{
			return ((mainThread != null) && (mainThread.IsAlive));
		}

		// для вызова главной нити сервера через Thread
		private static void ThreadFunction(Object param)
		{
			((ecHaspManager)param).Do();
		}

		// для вызова новых клиентских нитей через Thread
		private static void NetworkThreadFunction(Object param)
		{
			((ecHaspManager)param).NetworkDo();
		}

		/// <summary>
		/// обмен командами с последним подключенным клиентом
		/// </summary>
		public void NetworkDo()
		{
			NetworkStream netStream = null;
			TcpClient    client = null;
			Byte[] data = new byte[512];
			string remoteEP = "";

			try
			{
				// Relies on OnConnect having added this client just before starting the thread, so
				// the last entry is this client.
				client = (TcpClient) clients[clients.Count-1];
				netStream = client.GetStream();
				remoteEP = client.Client.RemoteEndPoint.ToString();
			}
			catch (Exception e)
			{
				logger.ToLog("NetworkDo error: ", e, MsgType.ERROR);
				try
				{
					// отключаемся....
					if (client!=null)	client.Close();
				}
				catch {}
				try
				{
					if (client!=null)	clients.Remove(client);
				}
				catch {}
				return;
			}

			while (true)
			{
				try
				{
					// A silent client makes Read throw after silenceTimeout, and a closed stream
					// returns 0; both end up in the catch below and disconnect the client.
					netStream.ReadTimeout = (int)silenceTimeout.TotalMilliseconds;
					if (netStream.Read(data,0,1)!=1) throw new Exception(CommonResource.cPingErr);
					netStream.ReadTimeout = rTm;
					// The single byte read is taken as the command code.
					switch ((CheckHasp.HaspManCmds)data[0])
					{
						case CheckHasp.HaspManCmds.cmdPing					://check connection
							// A ping is answered with cmdPingCon only while the key is present;
							// otherwise HASP is closed and the client is dropped.
							if (CheckHasp.HaspExists())
								netStream.Write(new byte[] { (byte)CheckHasp.HaspManCmds.cmdPingCon },0,1);
							else
							{
								CheckHasp.HaspClose();
								throw new Exception(CommonResource.cNoKeyServer);
							}
							break;
						case CheckHasp.HaspManCmds.cmdHaspExists:			// HaspExists
							// Booleans go out as one byte, 1 or 0.
							netStream.Write(new byte[] { (byte)(CheckHasp.HaspExists()==true?1:0) },0,1);
							break;
						case CheckHasp.HaspManCmds.cmdGetAppMask:			// getAppMask
							// Sends the first 4 bytes of BitConverter's array, in the machine's
							// byte order.
							netStream.Write(BitConverter.GetBytes(CheckHasp.getAppMask()),0,4);
							break;
						case CheckHasp.HaspManCmds.cmdCheckHaspTimeExpiration:		//CheckHaspTimeExpiration
							netStream.Write(BitConverter.GetBytes(CheckHasp.CheckHaspTimeExpiration()),0,4);
							break;
						case CheckHasp.HaspManCmds.cmdCheckTechEndExpiration:		//CheckTechEndExpiration
							netStream.Write(BitConverter.GetBytes(CheckHasp.CheckTechEndExpiration()),0,4);
							break;
						case CheckHasp.HaspManCmds.cmdGetLCounters:			//getLicenseCounters
							netStream.Write(BitConverter.GetBytes(CheckHasp.getLicenseCounters()),0,4);
							break;
						case CheckHasp.HaspManCmds.cmdGetFirmName:			// getFirmName
							string company = CheckHasp.getFirmName();
							// The string is sent with a length prefix: one byte holding Length
							// cast to byte, then the ASCII bytes, e.g. "ABC" goes out as 3, 'A',
							// 'B', 'C'.
							netStream.Write(new byte[]{ (byte) company.Length},0,1);
							netStream.Write(Encoding.ASCII.GetBytes(company), 0, company.Length);
							break;
						case CheckHasp.HaspManCmds.cmdGetMaxVers:			// getMaxVers
							string maxVers = CheckHasp.getMaxVers();
							netStream.Write(new byte[]{ (byte) maxVers.Length},0,1);
							netStream.Write(Encoding.ASCII.GetBytes(maxVers), 0, maxVers.Length);
							break;
						case CheckHasp.HaspManCmds.cmdIsHaspTime:			// isHaspTime
							netStream.Write(new byte[] { (byte)(CheckHasp.isHaspTime()==true?1:0) },0,1);
							break;
						case CheckHasp.HaspManCmds.cmdClose:				// connection is closed
							// Before closing, the client still gets one byte with the isHaspTime
							// result.
							netStream.Write(new byte[] { (byte)(CheckHasp.isHaspTime()==true?1:0) },0,1);
							logger.ToLog(string.Format(CommonResource.cClientDisconnect,remoteEP), MsgType.MSG);
							try
							{
								client.Close();
								clients.Remove(client);
							}
							catch {}
							return;
						// These codes are read and ignored, and the loop waits for the next
						// command.
						case CheckHasp.HaspManCmds.cmdOK:
						case CheckHasp.HaspManCmds.cmdBeginHandshake:
						case CheckHasp.HaspManCmds.cmdClientsLimit:
						case CheckHasp.HaspManCmds.cmdAlreadyConnected:
						case CheckHasp.HaspManCmds.cmdPingCon:
							break;
						default:
							// An unknown code raises an exception that the catch below turns into
							// a disconnect.
							throw new ArgumentOutOfRangeException();
					}
				}
				catch (Exception e)
				{
					// Every failure logs the client's endpoint, closes the client, removes it from
					// the list and ends the thread.
					logger.ToLog(string.Format(CommonResource.cClientDisconnectErr, remoteEP)+" ", e, MsgType.ERROR);
					try
					{
						client.Close();
					}
					catch {}
					try
					{
						clients.Remove(client);
					}
					catch {}
					return;      // клиентский поток коммуникации прерван
				}
			}
		}

		/// <summary>
		/// главная логика сервера
		/// </summary>
		public virtual void Do()
		{
			ecErrors error;
			bool     firstTime = true;

			// Nothing is accepted unless the listener was created.
			if ((error = CreateConnection()) == ecErrors.NO_ERRORS)
			// установка соединения
				do
				{
					// A failed Open ends the loop, so the server stops.
					if ((error = WaitForConnect(firstTime)) != ecErrors.NO_ERRORS)
						break;		// отменить или ошибка открытия соединения

					// установлено соединение
					try
					{
						error = OnConnect();
					}
					catch (Exception e)
					{
						logger.ToLog("OnConnect error: ", e, MsgType.ERROR);
						// An exception in OnConnect is only logged; whether the loop goes on
						// depends on the while condition alone.
						error = ecErrors.Exception;
					}

					// Keeps the "waiting" log lines to the first pass.
					firstTime = false;
				}
				while ((connect != null) && (!connect.Active));
			// закрыть соединение
			CloseConnection();
			// Returns the error unchanged.
			BeforeEnd(error);
		}

		#region Соединение

		/// <summary>
		/// закрытие соединения
		/// </summary>
		private ecErrors CloseConnection()
		{
			ecErrors r;

			// With no connection, the result is CloseConnectionFail and is logged as an error.
			if (connect != null)
			{
				logger.ToLog(CommonResource.logCloseConnect + " " + connect?.ToString() + ")...", MsgType.MSG);
				r = connect.Close();
			}
			else
				r = ecErrors.CloseConnectionFail;

			if (r == ecErrors.NO_ERRORS)
				logger.ToLog(CommonResource.logConnectIsClose,  MsgType.MSG);
			else
				logger.ToLog(CommonResource.logErrCloseConnect, MsgType.ERROR, r);

			try
			{
				// Removes the published address and port rows; failures here are ignored.
				DataBaseConnection.ExecNonQuery("delete from t_sysparam where idparam in (2000,2001)");
			}
			catch { }
			return r;
		}

		/// <summary>
		/// создание соединения
		/// </summary>
		private ecErrors CreateConnection()
		{
			ecErrors r = ecErrors.NO_ERRORS;

			// Listens on every interface at ipPort; ipAddress is only written to the database.
			connect = new NetworkConnection(new TcpListener(IPAddress.Any, ipPort));

			if (connect != null)
			{
				connect.ReOpenTm         = 5000;		// 5 сек. между попытками открыть
				connect.TTL              = -1;			// ждать соединения бесконечно
				connect.Logger           = logger;
				// Keeps connected clients alive while Open waits for the next caller.
				connect.CloseWhenReopen  = false;		// не разрываем соединение при открытии нового!
				connect.Rtm              = rTm;
				connect.Wtm              = wTm;

				logger.ToLog(CommonResource.logInitConnectOk + " '" + connect?.ToString() + "'", MsgType.MSG);

				// процедура записи IP в базу. синхронно с клиентом.
				DataBaseConnection.ExecNonQuery("delete from t_sysparam where idparam in (2000,2001)");
				DataBaseConnection.ExecNonQuery("insert into t_SysParam (idParam, ParamType, ParamName, Val, ParamDescr)  values (2000, 0, 'HASPMAN_IP', '" + (ipAddress ?? "").Replace("'", "''") + "', '" + CommonResource.cHaspIP + "')");
				DataBaseConnection.ExecNonQuery("insert into t_SysParam (idParam, ParamType, ParamName, Val, ParamDescr)  values (2001, 0, 'HASPMAN_PORT', '" + ipPort.ToString() + "', '" + CommonResource.cHaspPort + "')");
			}
			else
			{
				r = ecErrors.CreateConnectionFail;
				logger.ToLog(CommonResource.logInitConnectBad + " - " + ecLogger.GetErrorMessage(r), MsgType.ERROR);
			}
			return r;
		}

		/// <summary>
		/// ожидание открытия соединения
		/// </summary>
		/// <param name="firstTime">первый вызов?</param>
		/// <returns></returns>
		private ecErrors WaitForConnect(bool firstTime)
		{
			// Stays CreateConnectionFail when there is no connection.
			ecErrors result = ecErrors.CreateConnectionFail;

			if (connect != null)
			{
				if (firstTime == true)
				{
					logger.ToLog(CommonResource.logWaitConnect + " (" + connect?.ToString() + ")... ", MsgType.MSG);
					logger.ToLog(CommonResource.cUseIP + " " + Config.Instance.ipAddr, MsgType.MSG);
				}
				// The result decides whether Do's loop continues.
				result = connect.Open();

				if (result == ecErrors.NO_ERRORS)
					logger.ToLog(CommonResource.cClConnect + " (" + connect?.ToString() + ")", MsgType.MSG);
				else
					logger.ToLog(CommonResource.cErrConnect + " (" + connect?.ToString() + ")", MsgType.ERROR);
			}
			return result;
		}
		#endregion
		#region Жизнь сервера

		/// <summary>
		/// перед концом
		/// </summary>
		private ecErrors BeforeEnd(ecErrors error)
		{
			return error;
		}

		// найти клиента
		private TcpClient FindClient(TcpClient client)
		{
			foreach (Object tClient in clients)
			{
				if (((TcpClient)tClient).Client.RemoteEndPoint.ToString().Split(new char[] { ':' })[0] == client.Client.RemoteEndPoint.ToString().Split(new char[] { ':' })[0])
					return ((TcpClient)tClient);
			}
			return null;
		}

		// это наше собственное соединение?
		private bool IsSelfIp(EndPoint ep)
		{
			// Same host split, compared with the configured own IP string.
			string ipClient = ep.ToString().Split(new char[] { ':' })[0];
			string ipMine = Config.Instance.ipAddr;
			return (ipClient == ipMine);
		}

		/// <summary>
		/// логика работы
		/// </summary>
		private ecErrors OnConnect()
		{
			// была попытка соединения! установим соединение
			NetworkConnection networkConnect = (NetworkConnection) connect;

			// что за IP мы имеем?
			EndPoint ipPoint = networkConnect.TcpClient.Client.RemoteEndPoint;

			// проверим сначала на локальный IP клиент
			if (Config.Instance.IgnoreLocal && IsSelfIp(ipPoint))
			{
				// A caller from our own IP gets cmdAlreadyConnected and is closed. NO_ERRORS keeps
				// Do accepting.
				logger.ToLog(CommonResource.cIgnorOn, MsgType.WARNING);
				connect.Write(new[] { (byte)CheckHasp.HaspManCmds.cmdAlreadyConnected }, 0, 1);
				networkConnect.TcpClient.Close();
				return ecErrors.NO_ERRORS;
			}
			// проверим лимит клиентов
			else if (clients.Count >= maxClients)
			{
				// At the limit, e.g. maxClients = 3 with 3 listed, the caller gets cmdClientsLimit
				// and is closed.
				logger.ToLog(string.Format(CommonResource.cMaxCl, ipPoint), MsgType.WARNING);
				connect.Write(new[] { (byte)CheckHasp.HaspManCmds.cmdClientsLimit }, 0, 1);
				networkConnect.TcpClient.Close();
				return ecErrors.NO_ERRORS;
			}
			// рукопожатие
            else if (Handshake())
			{
				// The client must be added before the thread starts, because NetworkDo reads the
				// last list entry.
				clients.Add(networkConnect.TcpClient);
                new Thread(NetworkThreadFunction).Start(this);
            }
			else
			{
				// A failed handshake closes the caller without any reply.
				networkConnect.TcpClient.Close();
 			}
			return ecErrors.NO_ERRORS;
		}

		/// <summary>
		/// Процедура рукопожатия
		/// </summary>
		/// <returns></returns>
		private bool Handshake()
		{
			logger.ToLog("start Handshake()");
			try
			{
				byte[] data = new Byte[100];
				// Sends cmdBeginHandshake and reads 10 bytes from the client. Those bytes are
				// AES-encrypted as ASCII text and stored as row 2002.
				connect.Write(new byte[] { (byte)CheckHasp.HaspManCmds.cmdBeginHandshake }, 0, 1);
				connect.Read(data, 0, 10);
				string encStr = Cryptor_AES.Enc(Encoding.ASCII.GetString(data, 0, 10));

				// запишем строку 2002 с шифрованной строкой в t_SysParam
				DataBaseConnection.ExecNonQuery("delete from t_sysparam where idparam in (2002)");
				DataBaseConnection.ExecNonQuery("insert into t_SysParam (idParam, ParamType, ParamName, Val, ParamDescr) values (2002, 0, 'HASPMAN_MAGIC', '" + (encStr ?? "").Replace("'", "''") + "', '')");

				// получаем ответ
				connect.Write(new[] { (byte)CheckHasp.HaspManCmds.cmdMagicNum }, 0, 1);
				// After cmdMagicNum the client answers with one byte; 0 means the handshake
				// passed.
				connect.Read(data, 0, 1);

				bool result = data[0] == 0;
				logger.ToLog("Handshake=" + result);
				return result;
			}
			catch (Exception e)
			{
				// On any exception, row 2002 is deleted and the handshake counts as failed; a
				// handshake that ends without an exception leaves the row in place.
				logger.ToLog("Handshake error: ", e, MsgType.ERROR);
				try
				{
					DataBaseConnection.ExecNonQuery("delete from t_sysparam where idparam in (2002)");
				}
				catch { }
			}
			return false;
		}
		#endregion
	}
}
