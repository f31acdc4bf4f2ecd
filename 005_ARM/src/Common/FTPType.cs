/*
 * Active aliases Unix as 0 and Passive aliases Windows as 1, so each pair compares equal.
 */
namespace Common
{
    public enum FTPType { Unix, Windows, Active = Unix, Passive = Windows }
}
