// Stands in for GuardReader, the reader of the Guardant dongle: this machine has no Guardant key,
// so login always answers that no key is present and every reading gives its "no key" value.
using System;

namespace ARM
{
    public class GuardReader
    {
        /// <summary>The key type read at login (-1: no key).</summary>
        public int haspType = -1;

        public static GuardReader getInstance()
        {
            return new GuardReader();
        }

        public bool login()
        {
            return false;
        }

        public void logout()
        {
        }

        public int getHaspType() { return haspType; }
        public int getHaspId() { return -1; }
        public string KeyID() { return ""; }
        public int getHaspMask() { return 0; }
        public string getMaxVers() { return ""; }
        public int getLicenseCounters() { return -1; }
        public int getNetCount() { return 0; }
        public DateTime getFlashDate() { return DateTime.MinValue; }
        public DateTime getDateEnd() { return DateTime.MinValue; }
        public DateTime getDateTechEnd() { return DateTime.MinValue; }
        public DateTime getReservStartDate() { return DateTime.MinValue; }
        public bool wrReservStartDate() { return false; }
    }
}
