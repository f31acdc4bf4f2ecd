using System;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using ARM.Properties;

namespace ARM
{
    public static partial class CheckHasp
    {
        /// <summary>
        /// Returns true only for a usable licence file. Slave, temp and test licences pass at once;
        /// any other kind passes when the meter count is acceptable for how many of its two serials
        /// are already in the database.
        /// </summary>
        public static bool CheckDBSerial()
        {
            if (!useFileLic) return false;
            if (_license == null) return false;
            if (CheckLic(_license.FilePath))
            {
                if (_license is cLicenseSlave || _license is cLicenseTemp || _license is cLicenseTest)
                {
                    return true;
                }
                else
                {
                    bool S1 = FuncClass.isMeterInDB(_license.Instance.Serial1, "1");
                    bool S2 = FuncClass.isMeterInDB(_license.Instance.Serial2, "1");
                    int i;
                    // Both serials are the same number and neither is stored under "1" but it is
                    // stored under "2": this is counted as two licensed meters, the same as the
                    // case on the next line.
                    if (!S1 && !S2 && _license.Instance.Serial1 == _license.Instance.Serial2 && FuncClass.isMeterInDB(_license.Instance.Serial1, "2") && FuncClass.isMeterCountNormal(2, out i)) return true;
                    if (S1 && S2 && FuncClass.isMeterCountNormal(2, out i)) return true;
                    // One serial present allows a count check against 1, none present falls
                    // through to a check against 0, so the allowance shrinks with each missing
                    // serial.
                    if ((S1 || S2) && FuncClass.isMeterCountNormal(1, out i)) return true;
                    if (FuncClass.isMeterCountNormal(0, out i)) return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns 0 when a licence file or the network key cannot be read, but -1 when a hardware
        /// key cannot be read, so callers must treat both values as failure.
        /// </summary>
        public static int getLicenseCounters()
        {
            if (useFileLic)
            {
                if (_license == null) return 0;
                if (CheckLic(_license.FilePath))
                {
                    if (_license is cLicenseSlave) return ((cLicenseSlave)_license).getMeterCnt();
                    if (_license is cLicenseTemp) return ((cLicenseTemp)_license).getMeterCnt();
                    if (_license is cLicenseTest) return ((cLicenseTest)_license).getMeterCnt();
                    // Any other file licence that passed CheckLic always allows two meters.
                    if (_license != null) return 2;
                }
                return 0;
            }
            if (useNetworkHasp)
            {
                return GetLicenseCounters_Network();
            }
            // A timed demo has a fixed allowance of ten meters and never touches a key.
            if (isTimeDemo) return 10;

            try
            {
                if (useGuard || useRocket)
                {
                    lock (lockObject)
                    {
                        if (useRocket)
                            grd = RocketReader.getInstance();
                        else
                            grd = GuardReader.getInstance();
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
                                else
                                {
                                    HaspLogout();
                                    if (useRocket)
                                        grd = RocketReader.getInstance();
                                    else
                                        grd = GuardReader.getInstance();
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
            }
            catch { }
            return -1;
        }

        /// <summary>
        /// Sends the one-byte request 0x6a and reads a four-byte count in the machine's byte order.
        /// </summary>
        private static int GetLicenseCounters_Network()
        {
            if (!NetConnect()) return 0;

            try
            {
                UInt32 res = 0;
                Byte[] resBytes = new Byte[1];
                resBytes[0] = 0x6a;
                client.GetStream().Write(resBytes, 0, resBytes.Length);

                Byte[] buf = new Byte[4];
                // A single Read may return fewer than four bytes; the bytes not filled stay zero.
                client.GetStream().Read(buf, 0, buf.Length);
                res = BitConverter.ToUInt32(buf, 0);

                // A count above int.MaxValue becomes negative after the cast.
                return (int)res;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// A file licence always reports mask 0x01. A network key gives the server's mask, and a
        /// hardware key gives its own mask. Every failure gives 0.
        /// </summary>
        public static int getAppMask()
        {
            if (useFileLic) return 0x01;
            if (useNetworkHasp)
            {
                return GetAppMask_Network();
            }

            try
            {
                if (useGuard || useRocket)
                {
                    lock (lockObject)
                    {
                        if (useRocket)
                            grd = RocketReader.getInstance();
                        else
                            grd = GuardReader.getInstance();
                        if (grd.login())
                        {
                            int res = grd.getHaspMask();
                            HaspLogout();
                            return res;
                        }
                    }
                    return 0;
                }
            }
            catch
            {
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// Request byte 0x65 and a four-byte reply, read the same way as the meter count.
        /// </summary>
        private static int GetAppMask_Network()
        {
            if (!NetConnect()) return 0;

            try
            {
                UInt32 res = 0;
                Byte[] resBytes = new Byte[1];
                resBytes[0] = 0x65;
                client.GetStream().Write(resBytes, 0, resBytes.Length);

                Byte[] buf = new Byte[4];
                client.GetStream().Read(buf, 0, buf.Length);
                res = BitConverter.ToUInt32(buf, 0);

                return (int)res;
            }
            catch
            {
                return 0;
            }
        }

        public static string getFirmName()
        {
            if (useNetworkHasp)
            {
                return GetFirmName_Network();
            }

            try
            {
                if (useGuard || useRocket)
                {
                    return "";
                }

                // Guard and Rocket keys have no owner name here, so only the HASP path reads the
                // key file through reflection.
                Type HaspFileType = null;

                if (isl || hsp.Login())
                {
                    HaspFileType = hsp.haspAssembly.GetType("Aladdin.HASP.HaspFile");
                    Type HaspType = hsp.haspAssembly.GetType("Aladdin.HASP.Hasp");
                    MethodInfo mi = HaspType.GetMethod("GetFile", new Type[0]);
                    object file = mi.Invoke(hsp.hasp, null);
                    // The file begins with an eight-byte header. Its second int, at offset 4, is
                    // the length of the name that follows. For example, a length of 12 means 20
                    // bytes are read and bytes 8 to 19 hold the name.
                    Byte[] buf = new Byte[8];
                    int offs = 0;
                    mi = HaspFileType.GetMethod("Read", new Type[] { buf.GetType(), offs.GetType(), offs.GetType() });
                    mi.Invoke(file, new object[] { buf, (int)0, (int)8 });
                    int value1 = BitConverter.ToInt32(buf, 4);
                    buf = new Byte[value1 + 8];
                    mi.Invoke(file, new object[] { buf, (int)0, buf.Length });
                    Byte[] info = new Byte[value1];
                    Buffer.BlockCopy(buf, 8, info, 0, info.Length);
                    HaspLogout();
                    // The name is decoded with the system ANSI code page, so the result depends on
                    // the machine's regional settings.
                    return System.Text.Encoding.Default.GetString(info);
                }
            }
            catch { }
            return "";
        }

        /// <summary>
        /// On connection failure this returns a readable error text, not an empty string, so
        /// callers cannot tell failure apart by an empty result.
        /// </summary>
        private static string GetFirmName_Network()
        {
            if (!NetConnect()) return CommonResource.cNetHaspConnectError;

            try
            {
                Byte[] resBytes = new Byte[1];
                resBytes[0] = 0x67;
                client.GetStream().Write(resBytes, 0, resBytes.Length);

                // The reply is one length byte followed by that many ASCII bytes, so a name can be
                // at most 255 bytes. If the stream has ended, ReadByte returns -1 and creating the
                // array throws, which is caught below and gives "".
                resBytes = new Byte[client.GetStream().ReadByte()];                
                client.GetStream().Read(resBytes, 0, resBytes.Length);
                return Encoding.ASCII.GetString(resBytes);
            }
            catch
            {
                return "";
            }
        }

        public static int getKeyType()
        {
            if (useFileLic)
            {
                if (_license is cLicenseTemp)
                    return 3;
                if (_license is cLicenseTest)
                    return 12;
                // A file licence that ends more than three calendar years after this year reports
                // type 2; others report 3. Only the year parts are compared, so the month and day
                // have no effect.
                if (_license.Instance.EndDate.Year - System.DateTime.Today.Year > 3)
                    return 2;
                return 3;
            }
            if (useNetworkHasp)
            {
                // A successful network connection returns -1 straight away. On a failed one,
                // execution goes on to the hardware-key checks.
                if (NetConnect()) return -1;
            }

            if (useGuard || useRocket)
            {
                lock (lockObject)
                {
                    if (useRocket)
                        grd = RocketReader.getInstance();
                    else
                        grd = GuardReader.getInstance();
                    if (grd.login())
                    {
                        int res = grd.getHaspType();
                        HaspLogout();
                        return res;
                    }
                }
            }
            return -1;
        }

        public static string getKeyId()
        {
            if (useFileLic)
            {
               // This throws if a file licence was selected but never loaded, because _license is
               // used without a null check.
               return  _license.Instance.ClientID.ToString();
            }
            if (useNetworkHasp)
            {
                if (NetConnect()) return "";
            }


            if (useGuard || useRocket)
            {
                lock (lockObject)
                {
                    if (useRocket)
                        grd = RocketReader.getInstance();
                    else
                        grd = GuardReader.getInstance();
                    if (grd.login())
                    {
                        string res = grd.KeyID();
                        HaspLogout();
                        return res;
                    }
                }
            }
            return "";
        }

    }
}
