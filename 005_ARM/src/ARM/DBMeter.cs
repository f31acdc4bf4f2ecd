/*
 * Writes and reads the readings of one meter and its feeder: start and end readings, bypass start
 * and stop readings, and general autoread values. Each setter first removes the rows stored under
 * the earlier date for its codes. Then, for every reading whose text parses as a double, it builds
 * an "AddToData" call through MainVar.MakeExecSQL and runs it through dm. Start and end readings
 * are also kept as meter parameters through the delete_schet_param and insert_schet_param
 * procedures. GetAutoreadVal reads d_autoread rows for one date back into Autoread items, and
 * every method shares the feeder id fixed in the constructor.
 */
using System;
using System.Collections.Generic;
using ARM.Properties;

namespace ARM
{
    /// ************************************************************************
    /// <summary>
    /// Класс БД для работы с расчетными параметрами 
    /// </summary>
    public class DBMeter
    {
        /// ************************************************************************
        /// <summary>
        /// Ссылка на объект модуля данных
        /// </summary>
        private readonly DM dm;

        /// <summary>
        /// Meter id, the key passed to the parameter procedures and used to look up the feeder.
        /// </summary>
        private readonly int idMeter;
        /// <summary>
        /// Feeder id that keys every d_Autoread delete and query and every AddToData call.
        /// </summary>
        private readonly int idFider;

        /// ************************************************************************
        /// <summary>
        /// Конструктор 
        /// </summary>
        /// <param name="dm_">Модуль данных</param>
        public DBMeter(DM dm_, int idMeter_, int idFider_)
        {
            dm = dm_;
            idMeter = idMeter_;
            idFider = idFider_;

            // A feeder id of zero is taken as unknown and read from t_schet by the meter id, so a
            // caller that knows only the meter may pass 0.
            if (idFider == 0)
                idFider = dm.GetNumber("select idFiders from t_schet where idSchet={0}", idMeter);
        }

        /// ************************************************************************
        public bool SetStartValue(DateTime newDT, DateTime oldDT, List<Autoread> lAutoriad)
        {
            MainVar.Rcode rcode = MainVar.Rcode.StartVal;

            // DateTime.MinValue as oldDT means there is no earlier start reading, so nothing is
            // deleted. Otherwise the old autoread rows and the start parameters are cleared before
            // the new ones are written.
            if (oldDT != DateTime.MinValue)
            {
                dm.ExecCommand("delete from d_Autoread where idFiders={0} and dt={1} and rcode={2}",
                    idFider, MainVar.DateToDateTimeFormat(oldDT), (int)rcode);

                // The name passed ends in % instead of naming one parameter, so it covers the
                // names built below for every zone.
                dm.ExecProc(ProcName.delete_schet_param, idMeter, "VAL_POKAZ_START%");
            }

            foreach (Autoread ar in lAutoriad)
            {
                // The name is built from dr plus "_T" and the zone when the zone is nonzero. For
                // example, dr 1 and zn 2 give VAL_POKAZ_START1_T2, while dr 1 and zn 0 give
                // VAL_POKAZ_START1.
                string par = "VAL_POKAZ_START" + ar.dr.ToString();
                if (ar.zn != 0)
                    par += "_T" + ar.zn;

                // Zones 1, 2 and 3 pick the peak, half-peak and night captions; zone 0 or any
                // other zone keeps the general caption.
                string szn = CommonResource.mnData;
                switch (ar.zn)
                {
                    case 1:
                        szn = CommonResource.mnDataPeak;
                        break;
                    case 2:
                        szn = CommonResource.mnDataHalfpeak;
                        break;
                    case 3:
                        szn = CommonResource.mnDataNight;
                        break;
                }
                // The parameter is stored with the raw text even when it does not parse; only
                // values that parse go on to AddToData.
                dm.ExecProc(ProcName.insert_schet_param, idMeter, par, ar.val, szn);
                double val;
                if (double.TryParse(ar.val, out val))
                {
                    // The value is formatted with the invariant culture, so the decimal separator
                    // is a dot on any locale. The arguments follow in this order: feeder, date in
                    // MainVar.cDTime, value, 1, 1, dr, 8, zone, 255, rcode, 0.
                    string sql = MainVar.MakeExecSQL("AddToData", string.Concat(
                        idFider, ", '", newDT.ToString(MainVar.cDTime), "', ", val.ToString(System.Globalization.CultureInfo.InvariantCulture), ", 1, 1, ", ar.dr,
                        ", 8, ", ar.zn, ", 255, ", (int)rcode, ", 0"));

                    dm.ExecCommand(sql);
                }
            }
            // Returns true on every path that completes; nothing here reports a failure any other
            // way.
            return (true);
        }


        public bool SetEndValue(DateTime newDT, DateTime oldDT, List<Autoread> lAutoriad)
        {
            MainVar.Rcode rcode = MainVar.Rcode.EndVal;

            // Unlike SetStartValue, the delete runs even when oldDT is DateTime.MinValue.
            dm.ExecCommand("delete from d_Autoread where idFiders={0} and dt={1} and rcode={2}",
                idFider, MainVar.DateToDateTimeFormat(oldDT), (int)rcode);

            dm.ExecProc(ProcName.delete_schet_param, idMeter, "VAL_POKAZ_END%");

            foreach (Autoread ar in lAutoriad)
            {
                string par = "VAL_POKAZ_END" + ar.dr.ToString();
                if (ar.zn != 0)
                    par += "_T" + ar.zn;

                // Zones 1 to 3 use the "2" variants of the captions; any other zone gets
                // mRemoveDateData.
                string szn = CommonResource.mRemoveDateData;
                switch (ar.zn)
                {
                    case 1:
                        szn = CommonResource.mnDataPeak2;
                        break;
                    case 2:
                        szn = CommonResource.mnDataHalfpeak2;
                        break;
                    case 3:
                        szn = CommonResource.mnDataNight2;
                        break;
                }

                dm.ExecProc(ProcName.insert_schet_param, idMeter, par, ar.val, szn);
                double val;
                if (double.TryParse(ar.val, out val))
                {
                    string sql = MainVar.MakeExecSQL("AddToData", string.Concat(
                        idFider, ", '", newDT.ToString(MainVar.cDTime), "', ", val.ToString(System.Globalization.CultureInfo.InvariantCulture), ", 1, 1, ", ar.dr,
                        ", 8, ", ar.zn, ", 255, ", (int)rcode, ", 0"));

                    dm.ExecCommand(sql);
                }
            }
            return (true);
        }


        public bool SetBypassStart(DateTime newDT, DateTime oldDT,
            List<Autoread> valMeter, List<Autoread> valBypass)
        {
            // Clears both kinds of row for the old date: meter rows with rcode BypassIn and bypass
            // rows with rcode_tech BypassIn + 2.
            if (oldDT != DateTime.MinValue)
                dm.ExecCommand("delete from d_Autoread where idFiders={0} and dt={1} and (rcode={2} or rcode_tech={3})",
                    idFider, MainVar.DateToDateTimeFormat(oldDT), (int)MainVar.Rcode.BypassIn, (int)MainVar.Rcode.BypassIn + 2);

            // Bypass readings are sent with flag 1 and code BypassIn + 2, and meter readings below
            // with flag 2 and code BypassIn. This is the same pairing the delete above matches.
            foreach (Autoread ar in valBypass)
            {
                double val;
                if (double.TryParse(ar.val, out val))
                {
                    string sql = MainVar.MakeExecSQL("AddToData", string.Concat(
                        idFider, ", '", newDT.ToString(MainVar.cDTime), "', ", val.ToString(System.Globalization.CultureInfo.InvariantCulture), ", 1, 1, ", ar.dr,
                        ", 8, ", ar.zn, ", 1, ", (int)MainVar.Rcode.BypassIn + 2, ", 0"));

                    dm.ExecCommand(sql);
                }
            }

            foreach (Autoread ar in valMeter)
            {
                double val;
                if (double.TryParse(ar.val, out val))
                {
                    string sql = MainVar.MakeExecSQL("AddToData", string.Concat(
                        idFider, ", '", newDT.ToString(MainVar.cDTime), "', ", val.ToString(System.Globalization.CultureInfo.InvariantCulture), ", 1, 1, ", ar.dr,
                        ", 8, ", ar.zn, ", 2, ", (int)MainVar.Rcode.BypassIn, ", 0"));

                    dm.ExecCommand(sql);
                }
            }
            return (true);
        }


        /// <summary>
        /// Works like SetBypassStart, but with BypassOut and BypassOut + 2 in place of the BypassIn
        /// codes.
        /// </summary>
        public bool SetBypassStop(DateTime newDT, DateTime oldDT,
            List<Autoread> valMeter, List<Autoread> valBypass)
        {
            if (oldDT != DateTime.MinValue)
                dm.ExecCommand("delete from d_Autoread where idFiders={0} and dt={1} and (rcode={2} or rcode_tech={3})",
                idFider, MainVar.DateToDateTimeFormat(oldDT), (int)MainVar.Rcode.BypassOut, (int)MainVar.Rcode.BypassOut + 2);

            foreach (Autoread ar in valBypass)
            {
                double val;
                if (double.TryParse(ar.val, out val))
                {
                    string sql = MainVar.MakeExecSQL("AddToData", string.Concat(
                        idFider, ", '", newDT.ToString(MainVar.cDTime), "', ", val.ToString(System.Globalization.CultureInfo.InvariantCulture), ", 1, 1, ", ar.dr,
                        ", 8, ", ar.zn, ", 1, ", (int)MainVar.Rcode.BypassOut + 2, ", 0"));

                    dm.ExecCommand(sql);
                }
            }
            foreach (Autoread ar in valMeter)
            {
                double val;
                if (double.TryParse(ar.val, out val))
                {
                    string sql = MainVar.MakeExecSQL("AddToData", string.Concat(
                        idFider, ", '", newDT.ToString(MainVar.cDTime), "', ", val.ToString(System.Globalization.CultureInfo.InvariantCulture), ", 1, 1, ", ar.dr,
                        ", 8, ", ar.zn, ", 2, ", (int)MainVar.Rcode.BypassOut, ", 0"));

                    dm.ExecCommand(sql);
                }
            }
            return (true);
        }


        public List<Autoread> GetAutoreadVal(DateTime dt)
        {
            List<Autoread> listAutoread = new List<Autoread>();

            // One row can give up to two items: one from rcode and zn1, and one from rcode_tech
            // and zn1_tech. A database null converts to an empty string, so that half of the row
            // is skipped.
            foreach (System.Data.DataRow dr in dm.ExecQry("select * from d_autoread " +
                "where idFiders={0} and dt={1}", idFider, MainVar.DateToDateTimeFormat(dt)).Rows)
            {
                if (dr["rcode"].ToString() != "")
                    listAutoread.Add(new Autoread()
                    {
                        dr = int.Parse(dr["dr"].ToString()),
                        rcode = int.Parse(dr["rcode"].ToString()),
                        val = dr["zn1"].ToString()
                    });
                if (dr["rcode_tech"].ToString() != "")
                    listAutoread.Add(new Autoread()
                    {
                        dr = int.Parse(dr["dr"].ToString()),
                        rcode = int.Parse(dr["rcode_tech"].ToString()),
                        val = dr["zn1_tech"].ToString()
                    });
            }

            return (listAutoread);
        }


        public bool SetAutoreadVal(DateTime newDT, DateTime oldDT,
            List<Autoread> lAutoriad, MainVar.Rcode rcode)
        {

            // DateTime.MinValue as oldDT skips the delete. DateTime.MinValue as newDT skips the
            // insert, so calling with only oldDT set just removes that rcode's rows.
            if (oldDT != DateTime.MinValue)
                dm.ExecCommand("delete from d_Autoread where idFiders={0} and dt={1} and rcode={2}",
                    idFider, MainVar.DateToDateTimeFormat(oldDT), (int)rcode);

            if (newDT != DateTime.MinValue)
                foreach (Autoread ar in lAutoriad)
                {
                    double val;
                    if (double.TryParse(ar.val, out val))
                    {
                        string sql = MainVar.MakeExecSQL("AddToData", string.Concat(
                            idFider, ", '", newDT.ToString(MainVar.cDTime), "', ", val.ToString(System.Globalization.CultureInfo.InvariantCulture), ", 1, 1, ", ar.dr,
                            ", 8, ", ar.zn, ", 255, ", (int)rcode, ", 0"));

                        dm.ExecCommand(sql);
                    }
                }
            return (true);
        }

    }
}
