/*
 * Holds display names for tariff numbers 1 to 4. The names start as resource strings and can be
 * replaced by descriptions stored in the database. GetTarifName returns the database names only
 * after LoadTarifName has run; before that it returns the resource names.
 */
using System.Linq;

namespace ARM
{
    public static class TarifName
    {
        /// <summary>
        /// Defaults taken from resources when the class is first used.
        /// </summary>
        private static string tarif1 = Properties.CommonResource.cTarBase;
        private static string tarif2 = Properties.CommonResource.cTarA;
        private static string tarif3 = Properties.CommonResource.cTarB;
        private static string tarif4 = Properties.CommonResource.cTarC;

        /// <summary>
        /// Загрузка локализованных
        /// названий тарифов из БД
        /// </summary>
        /// <param name="dm">Слой работы с БД</param>
        public static void LoadTarifName(DM dm)
        {//загрузка названий тарифов
            string s;
            // Each query reads the TARIF_NAME parameter row for one number; an empty result keeps
            // the current name, so only the numbers present in the database are overridden.
            s = dm.GetStringNE("select paramdescr from t_sysparam where paramname='TARIF_NAME' and val='1'", new object[0]);
            if (s != "") tarif1 = s;
            s = dm.GetStringNE("select paramdescr from t_sysparam where paramname='TARIF_NAME' and val='2'", new object[0]);
            if (s != "") tarif2 = s;
            s = dm.GetStringNE("select paramdescr from t_sysparam where paramname='TARIF_NAME' and val='3'", new object[0]);
            if (s != "") tarif3 = s;
            s = dm.GetStringNE("select paramdescr from t_sysparam where paramname='TARIF_NAME' and val='4'", new object[0]);
            if (s != "") tarif4 = s;
        }

        /// <summary>
        /// Получить название тарифа по номеру
        /// </summary>
        /// <param name="zn">Номер тарифа</param>
        /// <returns>Название тарифа</returns>
        public static string GetTarifName(int zn)
        {
            switch (zn)
            {
                case 1:
                    return tarif1;
                case 2:
                    return tarif2;
                case 3:
                    return tarif3;
                case 4:
                    return tarif4;
                // Any number outside 1 to 4, e.g. 0 or 5, gives "-".
                default:
                    return "-";
            }
        }
    }
}
