/*
 * Decides whether the loaded file license fits the meters recorded in the database, returning true
 * on the first matching case and false otherwise.
 */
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
        public static bool CheckDBSerial()
        {
            if (!useFileLic) return false;
            if (_license == null) return false;
            if (CheckLic(_license.FilePath))
            {
                // These three license kinds pass once the file checks out, without any meter
                // lookup.
                if (_license is cLicenseSlave || _license is cLicenseTemp || _license is cLicenseTest)
                {
                    return true;
                }
                else
                {
                    bool S1 = FuncClass.isMeterInDB(_license.Instance.Serial1, "1");
                    bool S2 = FuncClass.isMeterInDB(_license.Instance.Serial2, "1");
                    int i;
                    // Covers two equal serials that are not found under "1" but are found under
                    // "2"; the count check is then made for 2.
                    if (!S1 && !S2 && _license.Instance.Serial1 == _license.Instance.Serial2 && FuncClass.isMeterInDB(_license.Instance.Serial1, "2") && FuncClass.isMeterCountNormal(2, out i)) return true;
                    if (S1 && S2 && FuncClass.isMeterCountNormal(2, out i)) return true;
                    // The count passed to isMeterCountNormal matches how many serials were found;
                    // 0 is the last case tried.
                    if ((S1 || S2) && FuncClass.isMeterCountNormal(1, out i)) return true;
                    if (FuncClass.isMeterCountNormal(0, out i)) return true;
                }
            }
            return false;
        }
    }
}
