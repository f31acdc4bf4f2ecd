/*
 * Groups the Name and Fider strings with an integer id, which default to null, null and 0.
 */
namespace Common
{
    public struct Objects
    {
        public string Name;
        public int id;
        public string Fider;
    }
}
