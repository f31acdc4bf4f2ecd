/*
 * Exposes ClientAPI's totalWaitSec field as a readable and writable integer property.
 */
namespace ARM
{
    public partial class ClientAPI
    {
        public int TotalWaitSec
        {
            get
            {
                return totalWaitSec;
            }
            set
            {
                // Stores any int unchecked, including zero or negative values.
                totalWaitSec = value;
            }
        }
    }
}
