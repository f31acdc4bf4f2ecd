// Stands in for MyHasp, the reader of the HASP (Aladdin) dongle: this machine has no HASP key and
// no HASP runtime, so Login always answers that no key is present.
using System.Reflection;

namespace ARM
{
    public class MyHasp
    {
        /// <summary>The HASP runtime's session object (none here).</summary>
        public object hasp;
        /// <summary>The HASP runtime assembly (none here).</summary>
        public Assembly haspAssembly;

        public bool Login()
        {
            return false;
        }

        public void Logout()
        {
        }
    }
}
