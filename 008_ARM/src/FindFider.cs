/*
 * Declares just two enums, FindFiderFilter and FindFiderType, with four values each.
 */
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    public enum FindFiderFilter {CalcDataFirst, FidersFirst, CalcDataOnly, FidersOnly };

    public enum FindFiderType { BySerial, ByEIC, BySerialBill, ByDenom };
}
