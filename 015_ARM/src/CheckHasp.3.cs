/*
 * Decides whether the master license key state stored in the database is current. It decrypts that
 * state, checks that a file-based slave license belongs to the key's client ID, and compares the
 * key's embedded timestamp with the database timestamp within a tolerance. Any exception returns
 * false, with its message in err.
 */
using System;
using System.Net.Sockets;

namespace ARM
{
    public static partial class CheckHasp
    {
        public static bool useOnlyGuard = false;
        /// <summary>
        /// True only when the loaded license object is a cLicenseSlave.
        /// </summary>
        public static bool useFileLicSlave { get { return _license is cLicenseSlave; } }

        public static bool CheckMasterInDB(out string err, int maxSec = 0)
        {
            err = "";
            try
            {
                DateTime dbDate;
                // The decrypted key is split on '#': field 1 is compared with a client ID, and
                // field 10 holds the key date.
                string masterKey = Cryptor_AES.Dec(ModuleDB.GetMasterKeyState(out dbDate, out err), false);
                if (String.IsNullOrEmpty(masterKey))
                    return false;

                // The client ID is compared only for a slave that uses a file license; other
                // setups skip this test.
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
                if (maxSec > 0)
                {
                    // A positive maxSec is used as given, without the 10% margin or the 300-second
                    // cap.
                    maxDiffSec = maxSec;
                }
                else
                {
                    // For example, an interval of 120 gives 120 + 12 = 132 seconds, 3000 gives
                    // 3300 and is capped to 300, and zero or less falls back to 60, which gives
                    // 66.
                    maxDiffSec = Config.Instance.writeStateInterval <= 0 ? 60 : Config.Instance.writeStateInterval;
                    maxDiffSec = maxDiffSec + maxDiffSec / 10;
                    if (maxDiffSec > 300)
                        maxDiffSec = 300;
                }

                DateTime keyDate;
                if (!DateTime.TryParseExact(masterKey.Split('#')[10], MainVar.cDTime, null, System.Globalization.DateTimeStyles.None, out keyDate))
                {
                    err = "Incorrect key date " + masterKey.Split('#')[10];
                    return false;
                }

                // The gap is checked in either direction against the same tolerance; equal dates
                // reach the else branch with a gap of 0 and pass.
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
                // Any exception, including a key with fewer than 11 '#' fields, makes the check
                // fail.
                err = ex.Message;
                return false;
            }
        }
    }
}
