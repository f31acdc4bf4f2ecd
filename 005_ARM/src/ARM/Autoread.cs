/*
 * Autoread holds one reading in integer fields dr, zn and rcode, plus a string val.
 */
namespace ARM
{
    public struct Autoread { public int dr, zn; public string val; public int rcode; } 
}
