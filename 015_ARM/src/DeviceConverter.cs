/*
 * Device connection that exposes the base intUnit as a SerialPort2; the cast throws if intUnit is
 * another type.
 */
using System.Data.Common;

namespace ARM
{
    public class DeviceConverter : DeviceConnection
    {
        public SerialPort2 comPort
        {
            get
            {
                return (SerialPort2)intUnit;
            }
        }

        public DeviceConverter(DbDataReader myRead, Connect con) : base(myRead, con)
        {
        }
    }
}
