/*
 * Defines the integer codes that CMaketTypes casts to int for database lookups; five equal the
 * number in their name, and the rest run from 1 to 11.
 */
namespace MailServer.Parser {
    public enum MaketTypes {
        Maket_30817 = 30817,
        Maket_30917 = 30917,
        Maket_30818 = 30818,
        Maket_30900 = 30900,
        Maket_4024 = 4024,
        Paradox = 1,
        Maket_30917T = 2,
        Maket_30818T = 3,
        Maket_30818Z = 4,
        Maket_DES = 5,
        Maket_XML = 6,
        Maket_Excel = 7,
        Maket_EvreVik = 8,
        Maket_30817P = 9,
        Maket_UPPD = 10,
        Maket_Sending = 11
    }
}
