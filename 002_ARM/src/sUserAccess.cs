/*
 * Pairs one AppList value with one AppAccess value as a record.
 */
namespace ARM
{
    public struct sUserAccess
    {
        public AppList appId;
        public AppAccess appAccess;
    }
}
