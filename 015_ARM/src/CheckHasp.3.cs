using System;
using System.Net.Sockets;

namespace ARM
{
    public static partial class CheckHasp
    {
        public static bool useGuard = true;
        public static bool useOnlyGuard = false;
        public static bool useFileLic = false;
        public static bool useRocket = false;

        private static cLicense _license = null;
        private static bool isTimeDemo = false;
        private static bool isTimeDemo2 = false;
        private static bool isReserv = false;
        private static bool isSlave = false;
        private static bool isDomestic = false;
        private static bool isTestKey = false;
        private static DateTime endDate = new DateTime(0);
        private static bool isl = false;
        private static string mvers = "";


 
        public static bool getKeyParams(out int hid, out int mask, out DateTime dtFlash, out DateTime dtEnd, out DateTime dtTechEnd, out int meterCount)
        {
            hid = -1;
            mask = 0;
            dtFlash = DateTime.MinValue;
            dtEnd = dtFlash;
            dtTechEnd = dtFlash;
            meterCount = -1;

            // A successful network connection returns false here, so no local key data is read.
            // The out values stay at their defaults: hid -1, meterCount -1 and MinValue dates.
            if (CheckHasp.useNetworkHasp && NetConnect())
                return false;

            try
            {
                if (useGuard || useRocket)
                {
                    // The lock keeps the shared grd reader from being switched or logged into from
                    // another thread while this one reads.
                    lock (lockObject)
                    {
                        if (useRocket)
                            grd = RocketReader.getInstance();
                        else
                            grd = GuardReader.getInstance();

                        if (grd.login())
                        {
                            hid = grd.getHaspId();
                            dtTechEnd = grd.getDateTechEnd();
                            meterCount = grd.getLicenseCounters();
                            mask = grd.getHaspMask();
                            dtFlash = grd.getFlashDate();
                            dtEnd = grd.getDateEnd();
                            // Log out right after reading so the key session is not left held.
                            HaspLogout();
                            return true; //ключ есть
                        }
                        else
                        {
                            return false; //ключа нет
                        }
                    }
                }
            }
            catch
            {
                return false;
            }

            return false;
        }

        public static bool CheckMasterInDB(out string err, int maxSec = 0)
        {
            err = "";
            try
            {
                DateTime dbDate;
                // An empty or null decrypted state means there is no master record. In that case
                // the method returns false and err keeps whatever GetMagicNum-free
                // GetMasterKeyState reported.
                string masterKey = Cryptor_AES.Dec(ModuleDB.GetMasterKeyState(out dbDate, out err), false);
                if (String.IsNullOrEmpty(masterKey))
                    return false;

                // Field 1 of the master state must equal this slave's ClientID. The check applies
                // only when running as a file slave.
                if (IsSlave && useFileLicSlave && masterKey.Split('#')[1] != _license.Instance.ClientID.ToString())
                {
                    err = string.Format(MainVar.ToLang(Config.Instance.activeLanguage,
                            "Цей файловий slave ключ {0} не призначений для мастер-ключа {1}",
                            "This file slave key {0} is not intended for master key {1}",
                            "Этот файловый slave ключ {0} не предназначен для мастер-ключа {1}"),
                            _license.Instance.ClientID, masterKey.Split('#')[1]);
                    return false;
                }

                //допуск в секундах
                int maxDiffSec;
                // A positive maxSec overrides the tolerance derived from the configured write
                // interval.
                if (maxSec > 0)
                {
                    maxDiffSec = maxSec;
                }
                else
                {
                    maxDiffSec = Config.Instance.writeStateInterval <= 0 ? 60 : Config.Instance.writeStateInterval;
                    // Allow a tenth more than the write interval, then cap at 300 seconds.
                    // Example: an interval of 60 gives 66, and an interval of 0 or less also
                    // starts from 60. An interval of 280 gives 308, which is capped to 300.
                    maxDiffSec = maxDiffSec + maxDiffSec / 10;
                    if (maxDiffSec > 300)
                        maxDiffSec = 300;
                }

                DateTime keyDate;
                // Field 10 of the '#'-separated master state holds the key timestamp in
                // MainVar.cDTime format. If the string has fewer fields, the index throws and the
                // catch returns false with the exception message.
                if (!DateTime.TryParseExact(masterKey.Split('#')[10], MainVar.cDTime, null, System.Globalization.DateTimeStyles.None, out keyDate))
                {
                    err = "Incorrect key date " + masterKey.Split('#')[10];
                    return false;
                }

                // If the database time is ahead of the key time, the key state has not been
                // rewritten yet. That lag is accepted up to maxDiffSec. The other branch also
                // accepts a key time that is ahead by the same tolerance.
                if (dbDate > keyDate)
                {
                    //дата ключа меньше - это нормально, просто подождем немного
                    bool b = ((int)((dbDate - keyDate).TotalSeconds)) <= maxDiffSec;
                    if (!b)
                        err = string.Format("dbDate={0} keyDate={1} totalSec={2} maxSec={3}", dbDate.ToString(MainVar.cDTime), keyDate.ToString(MainVar.cDTime), (int)((dbDate - keyDate).TotalSeconds), maxDiffSec);
                    return b;
                }
                else
                {
                    bool b = (keyDate - dbDate).TotalSeconds <= maxDiffSec;

                    if (!b)
                        err = string.Format("dbDate={0} keyDate={1} totalSec={2} maxSec={3}", dbDate.ToString(MainVar.cDTime), keyDate.ToString(MainVar.cDTime), (int)((keyDate - dbDate).TotalSeconds), maxDiffSec);

                    return b;
                }
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        public static bool useNetworkHasp = false;
        private static TcpClient client = null;
        public static string ip = "";
        public static int port = 1212;

        static TimeSpan pingDelay = new TimeSpan(0, 0, 30);

        public static IntPtr winPtr = IntPtr.Zero;
        /// <summary>
        /// The window message is raised as 0x0802 when the network key disconnects.
        /// </summary>
        public static int WM_ecHASP_disconnect = 0x0802; //2050

        public static GetMagicNum MagicProc = null;

        private static readonly object lockObject = new object();
        private static readonly object lockObject2 = new object();
    }
}
