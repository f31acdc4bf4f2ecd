/*
 * Decides whether the application may run and reports licence parameters. It picks one of three
 * sources: a .lic file next to the executable, a key server reached over TCP, or a local key read
 * through GuardReader or RocketReader (MyHasp only for the firm name). HaspExists should be called
 * first, because it sets useFileLic and, for a local key, the flags and mvers that the other
 * getters read. Most getters check the file licence first, then the network server, then the local
 * key. A local read takes lockObject, gets a reader instance, logs in, reads and calls HaspLogout.
 * All network queries share one TcpClient, which NetConnect opens and a ping thread watches.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    public static partial class CheckHasp
    {
        /// <summary>
        /// When true, local key reads go through GuardReader, and HaspLogout logs out grd rather
        /// than hsp. getFirmName returns an empty name whenever this or useRocket is set.
        /// </summary>
        public static bool useGuard = true;
        /// <summary>
        /// Makes getLicenseCounters, getAppMask, getKeyType, getKeyId and getKeyParams read through
        /// RocketReader.getInstance instead of GuardReader. HaspExists and the date getters check
        /// only useGuard.
        /// </summary>
        public static bool useRocket = false;
        /// <summary>
        /// Overwritten by every HaspExists call with the result of LicExists. While true, most
        /// getters answer from _license without touching any key.
        /// </summary>
        public static bool useFileLic = false;
        /// <summary>
        /// False both before any file has been checked and after LicClose, because _license is null
        /// then.
        /// </summary>
        public static bool useFileLicTmp
        {
            get
            {
                if (_license == null)
                    return false;

                return (_license is cLicenseTemp);
            }
        }
        public static bool useFileLicTest
        {
            get
            {
                if (_license == null)
                    return false;

                return (_license is cLicenseTest);
            }
        }
        /// <summary>
        /// File name without its directory, or an empty string when no licence object exists.
        /// </summary>
        public static string FileLicName
        {
            get
            {
                if (_license == null)
                    return "";

                return Path.GetFileName(_license.FilePath);
            }
        }
        /// <summary>
        /// Created lazily by the first CheckLic call and reused afterwards. Its concrete type is
        /// fixed at creation from that first file name, so a later call with a differently prefixed
        /// name keeps the earlier type. An exception inside CheckLic or a call to LicClose clears
        /// it, so the next CheckLic chooses the type again.
        /// </summary>
        private static cLicense _license = null;
 
        private static MyHasp hsp;
        private static GuardReader grd;
        /// <summary>
        /// isTimeDemo and isTimeDemo2 are set by HaspExists from the key type, and isHaspTime ORs
        /// them. isTimeDemo also makes getLicenseNetworkClients return 0 and getLicenseCounters
        /// return 10 without reading the key.
        /// </summary>
        private static bool isTimeDemo = false;
        private static bool isTimeDemo2 = false;
        /// <summary>
        /// Set by HaspExists for key types 5 and 6. GetDaysCountInReservedMode and StartReservMode
        /// do nothing unless it is true.
        /// </summary>
        private static bool isReserv = false;
        private static bool isSlave = false;
        public static bool IsSlave { get { return isSlave; } }
        private static bool isDomestic = false;
        public static bool IsDomestic { get { return isDomestic; } }
        private static bool isTestKey = false;
        /// <summary>
        /// With a file licence the answer comes from the licence object's type. Otherwise it is the
        /// flag that HaspExists set for key type 11 or 12.
        /// </summary>
        public static bool IsTestKey
        {
            get
            {
                if (useFileLic)
                {
                    if (_license == null)
                        return false;

                    return (_license is cLicenseTest);
                }
                else
                    return isTestKey;
            }
        }
        /// <summary>
        /// Messages are dropped when no Logger has been assigned.
        /// </summary>
        public static void ToLog(string message)
        {
            if (Logger != null) Logger.ToLog(message);
        }

        /// <summary>
        /// The licence type is chosen by a case-insensitive file-name prefix. For example,
        /// "ECTMP_01.lic" lowercases to "ectmp_01.lic" and gives cLicenseTemp, a name starting
        /// "ectest_" gives cLicenseTest, and any other name gives cLicense. Any exception resets
        /// _license and returns false.
        /// </summary>
        public static bool CheckLic(string fname)
        {
            try
            {
                if (_license == null)
                {
                    if (Path.GetFileName(fname).ToLower().StartsWith("ectmp_"))
                        _license = new cLicenseTemp();
                    else
                        if (Path.GetFileName(fname).ToLower().StartsWith("ectest_"))
                        _license = new cLicenseTest();
                    else
                        _license = new cLicense();
                }

                // The result is whatever the licence object's own CheckLic decides for this file.
                // getLicenseCounters and getTechEndDate call back into this method to check the
                // file again.
                return _license.CheckLic(fname);
            }
            catch
            {
                _license = null;
            }

            return false;
        }

        private static bool endingReservCheck = false;
        /// <summary>
        /// Holds the last end date that CheckHaspTimeExpiration read from the key. Its initial
        /// value is tick zero.
        /// </summary>
        private static System.DateTime endDate = new DateTime(0);

        /// <summary>
        /// Login state of the local reader. HaspExists logs in only while it is false, and
        /// HaspLogout clears it. getFirmName skips hsp.Login when it is true.
        /// </summary>
        private static bool isl = false;       
        /// <summary>
        /// Filled by HaspExists from the key. getMaxVers substitutes "99.0" while it is empty.
        /// </summary>
        private static string mvers = "";

        // если используем сетевой ключ
        // ip адрес сервера с sentinel key
        // port адрес порта сервера
        public static bool useNetworkHasp = false;
        /// <summary>
        /// The single shared connection to the key server, where null means not connected.
        /// NetConnect creates it. The ping thread closes it and sets it back to null when a ping
        /// fails, so the next NetConnect reconnects.
        /// </summary>
        private static System.Net.Sockets.TcpClient client = null;
        public static string ip = "";
        public static int port = 1212;
        /// <summary>
        /// Every exchange sends one of these codes as a single byte. During the handshake the
        /// server sends cmdBeginHandshake and cmdMagicNum, and the client answers with cmdOK or
        /// another byte. cmdPing must be answered with cmdPingCon. Codes from 100 up are queries,
        /// and each _Network method documents the shape of its reply.
        /// </summary>
        public enum HaspManCmds : byte
        {
            cmdOK = 0,
            cmdBeginHandshake = 10,
            cmdClientsLimit = 20,
            cmdAlreadyConnected = 30,
            cmdPing = 40,
            cmdPingCon = 41,
            cmdMagicNum = 42,
            cmdHaspExists = 100,
            cmdGetAppMask = 101,
            cmdCheckHaspTimeExpiration = 102,
            cmdGetFirmName = 103,
            cmdGetMaxVers = 104,
            cmdIsHaspTime = 105,
            cmdGetLCounters = 106,
            cmdClose = 107,
            cmdCheckTechEndExpiration = 108
        }
        /// <summary>
        /// Interval the ping thread sleeps before each ping (30 seconds).
        /// </summary>
        private static TimeSpan pingDelay = new TimeSpan(0, 0, 30);
        /// <summary>
        /// winPtr and WM_ecHASP_disconnect are passed to ecLogger.SendMessage when the ping thread
        /// loses the server.
        /// </summary>
        public static IntPtr winPtr = IntPtr.Zero;
        public static int WM_ecHASP_disconnect = 2050;
        private static IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam) { return ecLogger.SendMessage(hWnd, Msg, wParam, lParam); }

        /// <summary>
        /// NetConnect passes the string returned by MagicProc through Cryptor_AES.Dec and compares
        /// the result with the random bytes it sent.
        /// </summary>
        public delegate string GetMagicNum();
        public static GetMagicNum MagicProc = null;

        private static System.Threading.Thread pingThread;

        private const string licExt = ".lic";

        public static ecLogger Logger;

        /// <summary>
        /// Only the first *.lic file that Directory.GetFiles returns from the executable's folder
        /// is checked. Any exception, such as an unreadable folder, gives false.
        /// </summary>
        private static bool LicExists()
        {
            try
            {
                var licFiles = Directory.GetFiles(Path.GetDirectoryName(Application.ExecutablePath), "*" + licExt);
                if (licFiles.Length >= 1)
                    return CheckLic(licFiles[0]);
            }
            catch { }
            return false;
        }

        /// <summary>
        /// проверяет наличие ключа
        /// </summary>
        /// <returns></returns>
        public static bool HaspExists()
        {
            // Reassigned on each call, so a .lic file added or removed between calls changes the
            // source the other getters use.
            useFileLic = LicExists();

            if (useFileLic)
                return true;
            else                
                if (useNetworkHasp)
                    return HaspExists_Network();

            // lockObject serialises whole login/read/logout sessions. grd is also locked because
            // GuardReader.getInstance may return a shared object.
            lock (lockObject)
            {
                try
                {
                    if (useGuard)
                    {
                        grd = GuardReader.getInstance();
                        if (grd != null)
                        {
                            lock (grd)
                            {
                                if (!isl)
                                    isl = grd.login();

                                if (isl)
                                {
                                    isDomestic = false;
                                    isSlave = false;
                                    isReserv = false;
                                    isTestKey = false;

                                    // Accepted key types are 2, 3, 5, 6, 7, 8, 9, 10, 11 and 12.
                                    // The session is closed before a rejected type returns false.
                                    if ((grd.haspType != 2 && grd.haspType != 3 && grd.haspType != 5 && grd.haspType != 6 && grd.haspType != 7 && grd.haspType != 8 && grd.haspType != 9 && grd.haspType != 10 && grd.haspType != 11 && grd.haspType != 12))
                                    {
                                        HaspLogout();
                                        return false;
                                    }
                                    else
                                    {
                                        if (grd.haspType == 0)
                                        {
                                            isTimeDemo = true;
                                            isTimeDemo2 = false;
                                        }
                                        else
                                            if (grd.haspType == 3 || grd.haspType == 6 || grd.haspType == 8 || grd.haspType == 10 || grd.haspType == 12)
                                        {
                                            isTimeDemo = false;
                                            isTimeDemo2 = true;
                                        }

                                        if (grd.haspType == 5 || grd.haspType == 6)
                                            isReserv = true;
                                        if (grd.haspType == 7 || grd.haspType == 8)
                                            isSlave = true;
                                        if (grd.haspType == 9 || grd.haspType == 10)
                                            isDomestic = true;
                                        if (grd.haspType == 11 || grd.haspType == 12)
                                            isTestKey = true;
                                    }

                                    // Read while the session is still open, because the HaspLogout
                                    // below discards grd.
                                    mvers = grd.getMaxVers();
                                }

                                if (isl)
                                {
                                    HaspLogout();
                                    return true;
                                }
                            }
                        }
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    ToLog(ARM.Properties.CommonResource.cException + ex);
                }
            }

            return false;
        }

        /// <summary>
        /// The server replies with one byte, and only the value 1 means the key is present. Any
        /// other byte, -1 at end of stream, or an I/O error gives false.
        /// </summary>
        private static bool HaspExists_Network()
        {
            if (!NetConnect())
                return false;

            try
            {
                byte[] data = new byte[1];
                data[0] = (byte)HaspManCmds.cmdHaspExists;
                client.GetStream().Write(data, 0, 1);
                return client.GetStream().ReadByte() == 1;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Runs on its own thread while the client is connected, sending cmdPing after each
        /// 30-second sleep. A reply other than cmdPingCon or any I/O error closes the client, sets
        /// it to null, notifies winPtr with WM_ecHASP_disconnect and ends the thread.
        /// </summary>
        private static void PingThreadMethod()
        {
            while (client != null && client.Connected)
            {
                try
                {
                    System.Threading.Thread.Sleep(pingDelay);

                    byte[] data = new byte[1];
                    data[0] = (byte)HaspManCmds.cmdPing;
                    client.GetStream().Write(data, 0, 1);

                    if (client.GetStream().ReadByte() != (byte)HaspManCmds.cmdPingCon)
                        throw new Exception();
                }
                catch (Exception)
                {
                    client.Close();
                    client = null;
                    SendMessage(winPtr, WM_ecHASP_disconnect, IntPtr.Zero, IntPtr.Zero);
                    break;
                }
            }
        }

        /// <summary>
        /// Выполняет подключение по протоколу к серверу
        /// в случае успешного подключения подключение сохраняется
        /// </summary>
        /// <returns></returns>
        private static bool NetConnect()
        {
            // First connection: connect to ip:port and wait for cmdBeginHandshake. Send 10 random
            // bytes and wait for cmdMagicNum. Then reply cmdOK (0) when MagicProc's decoded string
            // equals those bytes read as ASCII, or 111 otherwise. Only a match starts the ping
            // thread and returns true. Any exception during this sets client to null.
            if (client == null)
            {
                try
                {
                    client = new System.Net.Sockets.TcpClient(ip, port);                    

                    System.Net.Sockets.NetworkStream ns = client.GetStream();
                    // Blocking reads and writes fail after 20 seconds instead of hanging the
                    // caller.
                    ns.ReadTimeout = 20000;
                    ns.WriteTimeout = 20000;

                    int b = ns.ReadByte();
                    if (b != (int)HaspManCmds.cmdBeginHandshake)
                        throw new Exception(b.ToString());

                    byte[] _data = new byte[100];

                    byte[] rndData = new byte[10];
                    using (var rnd = new System.Security.Cryptography.RNGCryptoServiceProvider())
                        rnd.GetBytes(rndData);

                    ns.Write(rndData, 0, rndData.Length);

                    b = ns.ReadByte();
                    if (b != (int)HaspManCmds.cmdMagicNum)
                        throw new Exception(b.ToString());

                    var magicNum = MagicProc != null ? Cryptor_AES.Dec(MagicProc.Invoke()) : "";
                    // Encoding.ASCII turns each byte above 127 into '?', so the comparison is made
                    // against this decoded text and not the raw bytes. Without MagicProc the empty
                    // string never matches the ten-character text, so 111 is sent.
                    var rndStr = System.Text.Encoding.ASCII.GetString(rndData);
                    _data[0] = magicNum == rndStr ? (byte)HaspManCmds.cmdOK : (byte)111;

                    ns.Write(_data, 0, 1);

                    if (_data[0] == (byte)HaspManCmds.cmdOK)
                    {
                        pingThread = new System.Threading.Thread(PingThreadMethod);
                        pingThread.Start();
                        return true;
                    }
                }
                catch
                {
                    client = null;
                }

                return false;
            }

            // When already connected, each call first checks the link with a ping, and only a
            // cmdPingCon reply counts as success.
            if (client.Connected)
            {
                try
                {
                    byte[] data = new byte[1];
                    data[0] = (byte)HaspManCmds.cmdPing;
                    client.GetStream().Write(data, 0, 1);
                    return client.GetStream().ReadByte() == (byte)HaspManCmds.cmdPingCon;
                }

                catch
                { }
            }

            return false;
        }

        public static bool isHaspTime()
        {
            // A temp or test licence always counts as time-limited. Another file licence counts as
            // time-limited unless its EndDate falls on the same day as DateTime.MaxValue. Local
            // keys use the flags from the last HaspExists.
            if (useFileLic)
            {
                if (_license == null)
                    return false;

                if ((_license is cLicenseTemp) || (_license is cLicenseTest))
                    return true;

                return _license.Instance.EndDate.Date != DateTime.MaxValue.Date;
            }
            else
                if (useNetworkHasp)
                    return IsHaspTime_Network();

            return isTimeDemo | isTimeDemo2;
        }

        public static bool isReservedKey()
        {
            return isReserv;
        }

        /// <summary>
        /// Returns 0 when useGuard or isReserv is false, and -1 when login fails or the key holds
        /// no start date (MinValue). Otherwise it returns whole days since the start date: a start
        /// on the 10th read on the 13th gives 3.
        /// </summary>
        public static int GetDaysCountInReservedMode()
        {
            lock (lockObject)
            {
                if (useGuard)
                {
                    if (isReserv)
                    {

                        lock (lockObject)
                        {
                            grd = GuardReader.getInstance();
                            if (grd.login())
                            {
                                System.DateTime dt = grd.getReservStartDate();
                                HaspLogout();
                                if (dt == DateTime.MinValue)
                                    return -1;
                                else
                                    return (DateTime.Today - dt.Date).Days;
                            }
                            else
                                return -1;
                        }
                    }
                }

                return 0;
            }
        }
        /// <summary>
        /// Writes the reserve start date to the key only for a reserve key under useGuard. It
        /// returns the key's write result, and false in every other case.
        /// </summary>
        public static bool StartReservMode()
        {
            lock (lockObject)
            {
                if (useGuard)
                {
                    if (isReserv)
                    {
                        grd = GuardReader.getInstance();
                        if (grd.login())
                        {
                            bool tmp = grd.wrReservStartDate();
                            HaspLogout();
                            return tmp;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// A one-byte reply of 1 means time-limited. No connection or an error gives false.
        /// </summary>
        private static bool IsHaspTime_Network()
        {
            if (!NetConnect())
                return false;

            try
            {
                byte[] data = new byte[1];
                data[0] = (byte)HaspManCmds.cmdIsHaspTime;
                client.GetStream().Write(data, 0, 1);
                return client.GetStream().ReadByte() == 1;
            }
            catch
            {
                return false;
            }
        }
        
        public static string getMaxVers()
        {
            if (mvers == "")
                return "99.0";
            return mvers;
        }

        /// <summary>
        /// закрывает сессию
        /// </summary>
        public static void HaspLogout()
        {
            lock (lockObject2)
            {
                try
                {
                    if (useGuard)
                    {
                        if (grd != null)
                            grd.logout();

                        grd = null;
                        isl = false;
                    }
                    else
                    {
                        if (hsp != null)
                            hsp.Logout();

                        hsp = null;
                        isl = false;
                    }
                }
                catch (Exception ex)
                {
                    ToLog(ARM.Properties.CommonResource.cException + ex);
                }
            }
        }

        /// <summary>
        /// закрывает соединение с хаспом на сервере
        /// </summary>
        public static void HaspClose()
        {
            if (useNetworkHasp)
                HaspClose_Network();
        }

        /// <summary>
        /// useFileLic is not cleared here, so it stays set until the next HaspExists.
        /// </summary>
        public static void LicClose()
        {
            if (_license != null)
                _license = null;
        }

        /// <summary>
        /// Sends cmdClose after NetConnect's ping check and discards the one-byte reply.
        /// </summary>
        private static void HaspClose_Network()
        {
            if (!NetConnect())
                return;

            try
            {
                byte[] data = new byte[1];
                data[0] = (byte)HaspManCmds.cmdClose;
                client.GetStream().Write(data, 0, 1);
                client.GetStream().ReadByte();
            }
            catch { }
        }

        /// <summary>
        /// Returns days remaining. With a file, temp and test licences count to TechEndDate and
        /// others to EndDate, dates only, so an end today gives 0 and a past end gives a negative
        /// number. The network mode returns the server's integer. Local keys of types 1, 2, 5, 7, 9
        /// and 11 return a fixed 365, and other types, login failure or any exception return -1.
        /// </summary>
        public static int CheckHaspTimeExpiration()
        {
            if (useFileLic)
            {
                if ((_license is cLicenseTemp) || (_license is cLicenseTest))
                {
                    TimeSpan rem = _license.Instance.TechEndDate.Date - DateTime.Today;
                    return (int)rem.TotalDays;
                }
                else
                {
                    TimeSpan rem = _license.Instance.EndDate.Date - DateTime.Today;
                    return (int)rem.TotalDays;
                }
            }

            if (useNetworkHasp)
                return CheckHaspTimeExpiration_Network();
            lock (lockObject)
            {
                try
                {

                    if (useGuard)
                    {
                        grd = GuardReader.getInstance();
                        int res = -1;
                        if (grd.login())
                        {
                            // Only these key types carry an end date that is compared here.
                            if (grd.haspType == 3 || grd.haspType == 6 || grd.haspType == 8 || grd.haspType == 10 || grd.haspType == 12)
                            {
                                endDate = grd.getDateEnd();

                                HaspLogout();

                                // Counting starts from tomorrow. Example: an end date on the 20th
                                // read on the 10th gives currd on the 11th and a result of 9. If
                                // tomorrow is already past the end date, -2 is returned.
                                DateTime currd = DateTime.Today.AddDays(1).Date;

                                if (currd > endDate)
                                    return -2;

                                // A clock set before 1 January 2011 also yields -2.
                                if (currd < new System.DateTime(2011, 1, 1))
                                    return -2;


                                TimeSpan rem = endDate.Subtract(currd);
                                res = (int)rem.TotalDays;
                            }
                            else if (grd.haspType == 2 || grd.haspType == 5 || grd.haspType == 1 || grd.haspType == 7 || grd.haspType == 9 || grd.haspType == 11)
                                return 365;
                            else
                                return -1;
                        }
                        return res;
                    }
                    return -1;
                }
                catch
                {
                }
            }
            return -1;
        }

        /// <summary>
        /// Days from today to getTechEndDate. When that returns MinValue the result is a large
        /// negative number.
        /// </summary>
        public static int CheckTechEndExpiration()
        {
            TimeSpan rem = getTechEndDate().Date - DateTime.Today;
            return (int)rem.TotalDays;
        }
        /// <summary>
        /// The reply is a 4-byte integer decoded with BitConverter in this machine's byte order.
        /// Failure to connect or an I/O error gives 0.
        /// </summary>
        private static int CheckHaspTimeExpiration_Network()
        {
            if (!NetConnect())
                return 0;

            try
            {
                byte[] tmp = new byte[sizeof(Int32)];
                byte[] data = new byte[1];
                data[0] = (byte)HaspManCmds.cmdCheckHaspTimeExpiration;
                client.GetStream().Write(data, 0, 1);

                client.GetStream().Read(tmp, 0, tmp.Length);
                return BitConverter.ToInt32(tmp, 0);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Same reply format as CheckHaspTimeExpiration_Network. An I/O error gives -1000000, but
        /// failure to connect gives 0, which getTechEndDate turns into today.
        /// </summary>
        private static int GetTechEndExpiration_Network()
        {
            if (!NetConnect())
                return 0;

            try
            {
                byte[] tmp = new byte[sizeof(Int32)];
                byte[] data = new byte[1];
                data[0] = (byte)HaspManCmds.cmdCheckTechEndExpiration;
                client.GetStream().Write(data, 0, 1);

                client.GetStream().Read(tmp, 0, tmp.Length);
                return BitConverter.ToInt32(tmp, 0);
            }
            catch
            {
                return -1000000;
            }
        }

        /// <summary>
        /// Returns 0 for isTimeDemo, without useGuard, on failed login, for a key type outside
        /// {2,3,5,6,7,8,9,10,12} or on any exception. Otherwise it returns the key's getNetCount
        /// value cast to UInt16.
        /// </summary>
        public static UInt16 getLicenseNetworkClients()
        {
            if (isTimeDemo)
                return 0;

            try
            {

                if (useGuard)
                {
                    lock (lockObject)
                    {
                        grd = GuardReader.getInstance();
                        if (grd.login())
                        {
                            if ((grd.haspType != 2 && grd.haspType != 3 && grd.haspType != 5 && grd.haspType != 6 && grd.haspType != 7 && grd.haspType != 8 && grd.haspType != 9 && grd.haspType != 10 && grd.haspType != 12))
                            {
                                HaspLogout();
                                return 0;
                            }
                            else
                            {
                                int res = grd.getNetCount();
                                HaspLogout();
                                return (UInt16)res;
                            }
                        }
                    }
                }
                return 0;
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// A file licence is checked again on every call and reports its meter count, with 0 when
        /// that check fails. The network mode returns the server's integer. A local key returns 10
        /// for isTimeDemo; otherwise it reads getLicenseCounters, with -1 when both login attempts
        /// fail, when neither useGuard nor useRocket is set, or on any exception.
        /// </summary>
        public static int getLicenseCounters()
        {
            if (useFileLic)
            {
                if (_license == null)
                    return 0;

                // The file is re-validated on every call. A plain file licence reports 2 meters,
                // and slave, temporary and test licences report their own count.
                if (CheckLic(_license.FilePath))
                {
                    if (_license is cLicenseSlave)
                        return (_license as cLicenseSlave).getMeterCnt();
                    if (_license is cLicenseTemp)
                        return (_license as cLicenseTemp).getMeterCnt();
                    else
                        if (_license is cLicenseTest)
                        return (_license as cLicenseTest).getMeterCnt();
                    else
                        if (_license != null)
                        return 2;

                    return 0;
                }
                else
                    return 0;
            }
            else
                if (useNetworkHasp)
                return GetLicenseCounters_Network();

            if (isTimeDemo)
                return 10;

            try
            {
                if (useGuard || useRocket)
                {
                    lock (lockObject)
                    {
                        grd = useRocket ? RocketReader.getInstance() : GuardReader.getInstance();
                        
                            if (grd != null)
                            {
                                lock (grd)
                                {
                                    if (grd.login())
                                    {
                                        int res = grd.getLicenseCounters();
                                        HaspLogout();
                                        return res;
                                    }


                                    // A failed login gets one more attempt: the session is reset
                                    // and a fresh instance is fetched before trying again.
                                    HaspLogout();

                                    grd = useRocket ? RocketReader.getInstance() : GuardReader.getInstance();
                                    if (grd.login())
                                    {
                                        int res = grd.getLicenseCounters();
                                        HaspLogout();
                                        return res;
                                    }

                                }
                            }
                        
                        return -1;
                    }
                }
                return -1;
            }
            catch
            {
            }
            return -1;
        }

        /// <summary>
        /// 4-byte integer reply as in the other numeric queries. No connection or an error gives 0.
        /// </summary>
        private static int GetLicenseCounters_Network()
        {
            if (!NetConnect())
                return 0;

            try
            {
                byte[] tmp = new byte[sizeof(Int32)];
                byte[] data = new byte[1];
                data[0] = (byte)HaspManCmds.cmdGetLCounters;
                client.GetStream().Write(data, 0, 1);

                client.GetStream().Read(tmp, 0, tmp.Length);
                return BitConverter.ToInt32(tmp, 0);
            }
            catch
            {
                return 0;
            }
        }

        public static int getAppMask()
        {
            // Every file licence reports a fixed mask of 1. A local key reports getHaspMask, and
            // anything that fails yields 0.
            if (useFileLic)
                return 1;
            else
                if (useNetworkHasp)
                    return GetAppMask_Network();


            try
            {

                if (useGuard || useRocket)
                {
                    lock (lockObject)
                    {
                        grd = useRocket ? RocketReader.getInstance() : GuardReader.getInstance();
                        if (grd.login())
                        {
                            int tmp = grd.getHaspMask();
                            HaspLogout();
                            return tmp;
                        }
                    }
                }
                return 0;
            }

            catch
            {
                return 0;
            }
        }


        /// <summary>
        /// 4-byte integer reply. No connection or an error gives 0.
        /// </summary>
        private static int GetAppMask_Network()
        {
            if (!NetConnect())
                return 0;

            try
            {
                byte[] tmp = new byte[sizeof(Int32)];
                byte[] data = new byte[1];
                data[0] = (byte)HaspManCmds.cmdGetAppMask;
                client.GetStream().Write(data, 0, 1);


                client.GetStream().Read(tmp, 0, tmp.Length);
                return BitConverter.ToInt32(tmp, 0);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// The network mode returns the server's string. With useGuard or useRocket the result is
        /// empty. Otherwise MyHasp's assembly is used through reflection: Hasp.GetFile is called,
        /// an 8-byte header is read, and bytes 4 to 7 give the name length as an Int32. The file is
        /// then read again from offset 0 for length+8 bytes. Example: a stored length of 12 reads
        /// 20 bytes and keeps bytes 8 to 19. Any failure, including an unset hsp, gives an empty
        /// string.
        /// </summary>
        public static string getFirmName()
        {
            if (useNetworkHasp)
                return GetFirmName_Network();


            try
            {

                if (useGuard || useRocket)
                {
                    return "";
                }
                Type haspFile = null;
                if (isl || hsp.Login())
                {
                    haspFile = hsp.haspAssembly.GetType("Aladdin.HASP.HaspFile");
                    System.Reflection.MethodInfo MI = hsp.haspAssembly.GetType("Aladdin.HASP.Hasp").GetMethod("GetFile", new System.Type[0]);
                    object hfl = MI.Invoke(hsp.hasp, null);
                    byte[] hdr = new byte[8];
                    int z = 0;
                    MI = haspFile.GetMethod("Read", new Type[] { hdr.GetType(), z.GetType(), z.GetType() });
                    MI.Invoke(hfl, new object[] { hdr, 0, 8 });
                    int nameSize = BitConverter.ToInt32(hdr, 4);
                    hdr = new byte[nameSize + 8];
                    MI.Invoke(hfl, new object[] { hdr, 0, hdr.Length });
                    byte[] name = new byte[nameSize];
                    Buffer.BlockCopy(hdr, 8, name, 0, name.Length);
                    HaspLogout();
                    // Encoding.Default is the system's default code page, so the name bytes are
                    // decoded as that code page.
                    return Encoding.Default.GetString(name);
                }
            }
            catch
            { }
            return "";
        }

        /// <summary>
        /// The reply is one length byte followed by that many ASCII bytes, so a name holds at most
        /// 255 bytes. A -1 end-of-stream length makes the array allocation throw, which gives an
        /// empty string. A failed connection returns the resource text cNetHaspConnectError
        /// instead.
        /// </summary>
        private static string GetFirmName_Network()
        {
            if (!NetConnect())
                return ARM.Properties.CommonResource.cNetHaspConnectError;

            try
            {
                byte[] data = new byte[1];
                data[0] = (byte)HaspManCmds.cmdGetFirmName;
                client.GetStream().Write(data, 0, 1);


                data = new byte[client.GetStream().ReadByte()];
                // An empty name is not read: under Mono a read of no bytes waits for the timeout.
                if (data.Length > 0)
                    client.GetStream().Read(data, 0, data.Length);
                
                return Encoding.ASCII.GetString(data);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// File licences map to fixed codes: temp gives 3, test gives 12, and another licence gives
        /// 2 when its EndDate year is more than 3 years past the current year, else 3. For example,
        /// 4 years ahead gives 2 and 3 years ahead gives 3. A connected network server gives -1,
        /// while a failed connection falls through to the local reader. Exceptions from the reader
        /// are not caught here.
        /// </summary>
        public static int getKeyType()
        {
            if (useFileLic)
            {
                if (_license is cLicenseTemp)
                    return 3;

                if (_license is cLicenseTest)
                    return 12;

                if (_license.Instance.EndDate.Year - System.DateTime.Today.Year > 3)
                    return 2;
                else
                    return 3;
            }
            else
                if (useNetworkHasp)
                if (NetConnect())
                    return -1;

            if (useGuard || useRocket)
            {
                lock (lockObject)
                {
                    grd = useRocket ? RocketReader.getInstance() : GuardReader.getInstance();
                    if (grd.login())
                    {
                        int tmp = grd.getHaspType();
                        HaspLogout();
                        return tmp;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// A file licence returns its ClientID as text. A connected network server gives an empty
        /// string, and a failed connection falls through to the local reader.
        /// </summary>
        public static string getKeyId()
        {
            if (useFileLic)
                return _license.Instance.ClientID.ToString();
            else
                if (useNetworkHasp)
                if (NetConnect())
                    return "";

            if (useGuard || useRocket)
            {
                lock (lockObject)
                {
                    grd = useRocket ? RocketReader.getInstance() : GuardReader.getInstance();
                    if (grd.login())
                    {
                        string tmp = grd.KeyID();
                        HaspLogout();
                        return tmp;
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// A connected network server gives -2, which keeps it apart from the -1 of a failed local
        /// login. Only GuardReader is read here.
        /// </summary>
        public static Int32 getECKeyId()
        {
            if (useFileLic)
                return (int)_license.Instance.ClientID;
            else
                if (useNetworkHasp)
                if (NetConnect())
                    return -2;

            if (useGuard)
            {
                lock (lockObject)
                {
                    grd = GuardReader.getInstance();
                    if (grd.login())
                    {
                        int tmp = grd.getHaspId();
                        HaspLogout();
                        return tmp;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// A file licence returns its StartDate. DateTime.MinValue means no value could be read.
        /// </summary>
        public static DateTime getFlashDate()
        {
            if (useFileLic)
                return _license.Instance.StartDate;
            else
                if (useNetworkHasp)
                if (NetConnect())
                    return DateTime.MinValue;

            if (useGuard)
            {
                lock (lockObject)
                {
                    grd = GuardReader.getInstance();
                    if (grd.login())
                    {
                        DateTime tmp = grd.getFlashDate();
                        HaspLogout();
                        return tmp;
                    }
                }
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// The network mode rebuilds a date from the days remaining: 30 gives today plus 30, and 0
        /// or less, including the 0 of a failed query, gives MinValue. File licences return a date
        /// without time, while a local key returns getDateEnd unchanged.
        /// </summary>
        public static DateTime getEndDate()
        {
            if (useFileLic)
                return _license.Instance.EndDate.Date;
            else
                if (useNetworkHasp)
                if (NetConnect())
                {
                    int val = CheckHaspTimeExpiration_Network();
                    if (val <= 0)
                        return DateTime.MinValue;

                    return DateTime.Today.AddDays(val);
                }

            if (useGuard)
            {
                lock (lockObject)
                {
                    grd = GuardReader.getInstance();
                    if (grd.login())
                    {
                        DateTime tmp = grd.getDateEnd();
                        HaspLogout();
                        return tmp;
                    }
                }
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// A file licence is checked again first, and a failed check gives MinValue. The network
        /// mode adds the server's day count to today.
        /// </summary>
        public static DateTime getTechEndDate()
        {
            if (useFileLic)
            {
                if (_license == null)
                    return DateTime.MinValue;

                if (CheckLic(_license.FilePath))
                    return _license.Instance.TechEndDate.Date;
                else
                    return DateTime.MinValue;
            }
            else
                if (useNetworkHasp)
                if (NetConnect())
                {
                    int val = GetTechEndExpiration_Network();
                    return DateTime.Today.AddDays(val);
                }

            if (useGuard)
            {
                lock (lockObject)
                {
                    grd = GuardReader.getInstance();
                    if (grd.login())
                    {
                        DateTime tmp = grd.getDateTechEnd();
                        HaspLogout();
                        return tmp;
                    }
                }
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// The out values are given defaults first, so they are defined on every return. A
        /// connected network server returns false, and file licences are not consulted. All six
        /// values come from one login session. If an exception occurs partway through, the values
        /// read so far stay in the out parameters and the method returns false.
        /// </summary>
        public static bool getKeyParams(out Int32 hid, out int mask, out DateTime dtFlash, out DateTime dtEnd, out DateTime dtTechEnd, out int meterCount)
        {
            hid = -1;
            mask = 0;
            dtFlash = dtEnd = dtTechEnd = DateTime.MinValue;
            meterCount = -1;
            if (useNetworkHasp)
                if (NetConnect())
                    return false;

            try
            {
                if (useGuard || useRocket)
                {
                    lock (lockObject)
                    {
                        grd = useRocket ? RocketReader.getInstance() : GuardReader.getInstance();
                        if (grd.login())
                        {
                            hid = grd.getHaspId();
                            dtTechEnd = grd.getDateTechEnd();
                            meterCount = grd.getLicenseCounters();
                            mask = grd.getHaspMask();
                            dtFlash = grd.getFlashDate();
                            dtEnd = grd.getDateEnd();
                            HaspLogout();
                            return true;
                        }
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// lockObject guards local key sessions and the grd field. lockObject2 is taken only by
        /// HaspLogout.
        /// </summary>
        private static readonly object lockObject = new object();
        private static readonly object lockObject2 = new object();
    }
}
