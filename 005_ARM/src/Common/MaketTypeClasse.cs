/*
 * Base is 1 and Templated is 4, which leaves the values 0, 2 and 3 unnamed.
 */
namespace Common
{
    public enum MaketTypeClasse { Base=1, Templated=4 }
}
