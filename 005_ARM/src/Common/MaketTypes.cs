/*
 * Mixes large numbers such as 30817 and 4024 with small ids 1 to 23. Meket_IBS_Unbalance_MMS is
 * 16, while 14 and 15 are unused. Every value is distinct.
 */
namespace Common
{
    public enum MaketTypes { Maket_30817 = 30817, Maket_30917 = 30917, Maket_30818=30818, Maket_4024=4024, Maket_30900=30900, Paradox=1, Maket_30917T=2, Maket_30818T=3, Maket_30818Z=4, Maket_DES=5, Maket_XML=6, Maket_Excel=7, Maket_EvreVik=8, Maket_30817P = 9, Maket_UPPD=10, Maket_Sending=11, Maket_IBS_Payments=12, Maket_IBS_Tariffs=13,
                          Meket_IBS_Unbalance_MMS=16, Maket_IBS_SupplierData_MMS=17, BillingParadox = 18, Maket_GarPok = 19, Maket_EastEnergy=20, Maket_Heat_KTE=21, Maket_DataHub=22, Maket_MonthConsumption=23 };
}
