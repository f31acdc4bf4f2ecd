// Stands in for RocketReader, the reader of the Rockey dongle: this machine has no Rockey key.
// CheckHasp keeps it where it keeps the Guardant reader, and it answers as that one does: login
// always finds no key and every reading gives its "no key" value.
namespace ARM
{
    public class RocketReader : GuardReader
    {
        public static new RocketReader getInstance()
        {
            return new RocketReader();
        }
    }
}
