using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ARM;
using ARM.Properties;
using Office;
using System.IO;
using System.Windows.Forms;


namespace Common
{
    /// <summary>
    /// Класс технологических методов для расчетчиков
    /// </summary>
    public static partial class GetDataClass
    {
#if GETDATACLASS_001_REPEATS // 005's GetDataClass holds the loadVolume that is built
        /// <summary>
        /// Перезагружает объемы 
        /// </summary>
        /// <param name="dm">DM</param>
        /// <param name="lstNode">Список точек поставки</param>
        /// <param name="dtLoad">Период</param>
        public static void loadVolume(DM dm, List<string> lstNode, DateTime dtLoad)
        {
            string sql, strNode;


            string dt1 = MainVar.DateToDateTimeFormat(dtLoad);
            string dt2 = MainVar.DateToDateTimeFormat(dtLoad.AddMonths(1));
            string dtO = MainVar.DateToDateFormat(dtLoad);

            foreach (string s in lstNode)
            {
                if (s != "-1")
                {

                    sql = string.Format(@"select t.idnode, t.paramdenom, last_val.paramval
from(
select idnode, paramdenom, max(dateval) last_date
from t_nodeparam
group by idnode, paramdenom
) t
left join t_nodeparam last_val on last_val.idnode = t.idnode and last_val.paramdenom = t.paramdenom  and last_val.dateval = last_date
where t.paramdenom in ('IBS_GZA1', 'IBS_GZA2', 'IBS_GZB1', 'IBS_GZB2')
and t.idnode in ({0})
order by idnode, paramdenom ", s);

                    dm.ExecQry(ds, "tblParams", sql);

                    string node;
                    string strOldNode = "";
                    string MGId, MGName;
                    double idd;
                    bool isMGId = false;
                    
                    string insVolText = @"select sum({0}) from d_gr30 where dr = 1 and idfiders in ({1}) and dt >= {2} and dt < {3}";

                    foreach (DataRow r in ds.Tables["tblParams"].Rows)
                    {
                        MGId = r["paramval"].ToString();
                        isMGId = isMGId || (MGId != "" && MGId != "0" && MGId != "-1");
                    }
                    double real_val;
                    if (isMGId)
                    {
                        foreach (DataRow r in ds.Tables["tblParams"].Rows)
                        {
                            node = r["idnode"].ToString();
                            MGId = r["paramval"].ToString();
                            MGName = r["paramdenom"].ToString();
                            if (node != strOldNode)
                            {
                                strOldNode = node;                                
                            }
                            string vol_type = "IBS_VOLUME_F1A";
                            if (MGName == "IBS_GZA1")
                                vol_type = "IBS_VOLUME_F1A";
                            else if (MGName == "IBS_GZA2")
                                vol_type = "IBS_VOLUME_F2A";
                            else if (MGName == "IBS_GZB2")
                                vol_type = "IBS_VOLUME_F2B";
                            else if (MGName == "IBS_GZB1")
                                vol_type = "IBS_VOLUME_F1B";

                            idd = -1;
                            strNode = @"select paramval from t_nodeparam where idnode={0} and paramdenom ='{2}' AND dateval = {1} ";
                            sql = string.Format(strNode, node, dt1, vol_type);
                            try
                            {
                                idd = dm.GetDoubleNE(sql);
                            }
                            catch (Exception )
                            {
                                idd = -1;
                            }

                            if (idd <= 0)
                            {
                                try
                                {
                                    real_val = dm.GetDoubleNE(insVolText, "real_val", MGId, dt1, dt2);
                                }
                                catch (Exception)
                                {
                                    real_val = 0;
                                }

                                real_val = (double)Math.Round(real_val, 0, MidpointRounding.AwayFromZero);
                                real_val = real_val < 0 ? 0 : real_val;
                                if (real_val >=0 )
                                {
                                    strNode = @"delete from t_nodeparam where idnode={0} and paramdenom ='{1}' AND dateval = {2} ";
                                    sql = string.Format(strNode, node, vol_type, dt1);
                                    try
                                    {
                                        dm.ExecCommand(sql);
                                    }
                                    catch (Exception)
                                    {
                                    }

                                    strNode = @"insert into t_nodeparam (idnode, paramdenom, paramval, dateval) 
                                           values({0},'{1}','{2}',{3})";
                                    sql = string.Format(strNode, node,vol_type, real_val, dt1);
                                    try
                                    {
                                        dm.ExecCommand(sql);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                        }

                        continue;
                    }

                    string sel_fiders = @"
select t.idfiders from t_conftree c join (select id as idfiders from {6}fgetnodefidersid({0})) t on c.objref=t.idfiders
join t_fiders f on f.idfiders = c.objref
where {6}nodeparam(c.idnode,'METER_GROUP', {4}) = '{5}'
and t.idfiders in (select idd from(select idd, {6}fgetfiderkoefuh(idd, {4}) UH   
from(select {6}fgetnodefidersid({0}) idd)  p1 ) p2 where UH >= {1} and UH < {2} AND f.idtypefider in (10,30) ) ";

                    List<int> lN;
                    List<int> rangeA = new List<int>() { 0, 35000, 0 };
                    List<int> rangeB = new List<int>() { 35000, 99999, 35000 };
                    node = s;
                    double fider_sum = 0;
                    for (int i = 1; i <= 2; i++)
                    {
                        for (int j = 1; j <= 2; j++)
                        {
                            string volume_type = "IBS_VOLUME_F" + j.ToString() + (i == 1 ? "A" : "B");

                            strNode = @"select paramval from t_nodeparam where idnode={0} and paramdenom ='{2}' AND dateval = {1} ";
                            sql = string.Format(strNode, node, dt1, volume_type);
                            try
                            {
                                fider_sum = dm.GetDoubleNE(sql);
                            }
                            catch (Exception)
                            {
                                fider_sum = 0;
                            }

                            if (fider_sum <= 0)
                            {
                                sql = string.Format(sel_fiders, node, rangeA[j], rangeB[j], dt1, dtO, i, MainVar.FuncPrefix);


                                lN = MainVar.localDM.ExecQryNE(sql).Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["idfiders"])).ToList();
                                MGId = string.Join<int>(",", lN);

                                try
                                {
                                    real_val = dm.GetDoubleNE(insVolText, "real_val", MGId, dt1, dt2);
                                }
                                catch (Exception)
                                {
                                    real_val = 0;
                                }

                                real_val = real_val < 0 ? 0 : (double)Math.Round(real_val, 0, MidpointRounding.AwayFromZero);

                                strNode = @"delete from t_nodeparam where idnode={0} and paramdenom ='{2}' AND dateval = {1} ";
                                sql = string.Format(strNode, node, dt1, volume_type);
                                try
                                {
                                    dm.ExecCommand(sql);
                                }
                                catch (Exception)
                                {
                                }

                                strNode = @"insert into t_nodeparam (idnode, paramdenom, paramval, dateval) 
                                   values({0},'{3}','{1}',{2})";
                                sql = string.Format(strNode, node, real_val, dt1, volume_type);
                                try
                                {
                                    dm.ExecCommand(sql);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }
            }
        }
#endif

        public static void loadVolumeP(DM dm, List<string> lstNode, DateTime dtLoad)
        {            
            string sql, strNode;


            string dt1 = MainVar.DateToDateTimeFormat(dtLoad);
            string dt2 = MainVar.DateToDateTimeFormat(dtLoad.AddMonths(1));
            string dtO = MainVar.DateToDateFormat(dtLoad);
            string dtc = MainVar.DateToDateTimeFormat(DateTime.Now);

            foreach (string s in lstNode)
            {
                if (s != "-1")
                {

                    string node;
                    string strOldNode = "";
                    string id_fider, vol_fact;
                    double idd;

                    string insVolText = @"select sum({0}) from d_gr30 where dr = 1 and idfiders in ({1}) and dt >= {2} and dt < {3}";

                    sql = string.Format(@"select noderef, idfiders from ibs_platform where noderef = {0} and (d2 is null or d2 > {1})  ", s, dtO);

                    dm.ExecQry(ds, "tblPlatforms", sql);
                    if (ds.Tables["tblPlatforms"].Rows.Count > 0)
                    {
                        double real_val;
                        foreach (DataRow r in ds.Tables["tblPlatforms"].Rows)
                        {
                            node = r["noderef"].ToString();
                            id_fider = r["idfiders"].ToString();
                            if (node != strOldNode)
                            {
                                strOldNode = node;
                            }
                            vol_fact = "vol_fact";

                            idd = -1;
                            strNode = @"select {0} from ibs_volumes where noderef = {1} and idfiders = {2} and dt_period = {3} ";
                            sql = string.Format(strNode, vol_fact, node, id_fider, dtO);
                            try
                            {
                                idd = dm.GetDoubleNE(sql);
                            }
                            catch (Exception)
                            {
                                idd = -1;
                            }

                            if (idd <= 0)
                            {
                                try
                                {
                                    real_val = dm.GetDoubleNE(insVolText, "real_val", id_fider, dt1, dt2);
                                }
                                catch (Exception)
                                {
                                    real_val = 0;
                                }

                                real_val = (double)Math.Round(real_val, 0, MidpointRounding.AwayFromZero);
                                real_val = real_val < 0 ? 0 : real_val;
                                if (real_val >=0 )
                                {
                                    if (dm.GetNumberNE(string.Format(@"select count (idfiders) from ibs_volumes where noderef={0} and idfiders = {1} AND dt_period = {2} ", node, id_fider, dtO)) < 1)
                                    {
                                        strNode = @"insert into ibs_volumes (noderef, idfiders, dt_period, vol_decl, vol_corr_prev, vol_corr_cur, vol_fact, edit_user, dateedit, id_zn)
                        values({0},{1},{2},0,0,0,0,{3},{4}, 1001) ";

                                        sql = string.Format(strNode, node, id_fider, dtO, MainVar.UserInfo.userId, dtc);
                                        try
                                        {
                                            dm.ExecCommand(sql);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }


                                    strNode = @"update ibs_volumes set {0} = {4}, edit_user = {5}, dateedit = {6}, id_zn = 1001 where noderef = {1} and idfiders = {2} and dt_period = {3} ";
                                    sql = string.Format(strNode, vol_fact, node, id_fider, dtO, real_val, MainVar.UserInfo.userId, dtc);
                                    try
                                    {
                                        dm.ExecCommand(sql);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

#if GETDATACLASS_001_REPEATS // 005's GetDataClass holds the GetFine that is built
        public static DataTable GetFine(DM dm, string nodeId, DateTime dtBegB, DateTime dtEndB, 
            DateTime dtFine, DataTable dataT)
        {
            
            DataTable dt = dataT.Copy();
                        
            string dt1 = MainVar.DateToDateFormat(dtBegB.Date);
            string dt2 = MainVar.DateToDateFormat(dtEndB.Date);            

            string sql = @"
select b1.id
from(ibs_bill b1 inner join ibs_bill_sub b2 on  b1.id = b2.id)
left join
(select noderef, dt, suma, month_index
  from ibs_pay   where noderef= {0} and dt >= {1} and dt < {2} 
) as p on b1.noderef = p.noderef and b_num = p.month_index
where b1.noderef = {0}  and par = 'ALLPAY'   and b_type in ('1','2','3','4','5','1П','1Р','2Р','3Р','4Р','5Р','1РП')  and b_d1 > {1}  and b_d1 < {2} and p.dt > d_pay
and(cast(val as float)) > 0 
order by b_date, dt";



            sql = string.Format(sql, nodeId, dt1, dt2);

            List<int> lN = new List<int>();

            if (dm.ExecQry(ds, "tBill", sql) && ds.Tables["tBill"].Rows.Count > 0)
            {
                lN = dm.ExecQryNE(sql).Rows.Cast<DataRow>().Select(q => Convert.ToInt32(q["id"])).ToList();
            }
            else
            {
                return dt;
            }
            string id_lst = string.Join<int>(",", lN);

            sql = @"
select b_num, val, cast (val as float) as vval, d_pay, p.dt, p.suma
from(ibs_bill b1 inner join ibs_bill_sub b2 on  b1.id = b2.id)
left join
(select noderef, dt, suma, month_index
  from ibs_pay   where noderef= {0} and dt >= {1} and dt < {2} 
) as p on b1.noderef = p.noderef and b_num = p.month_index
where b1.noderef = {0}  and par = 'ALLPAY'   and b_type in ('1','2','3','4','5','1П','1Р','2Р','3Р','4Р','5Р','1РП')  and b_d1 > {1}  and b_d1 < {2} 
and(cast(val as float)) > 0   and b1.id in ({3})
order by b_date, dt";

            sql = string.Format(sql, nodeId, dt1, dt2, id_lst);

            int koefNBU = dm.GetNumberNE("select val from t_sysparam where paramname = 'KOEF_NBU' and paramtype = 17 ");

            if (dm.ExecQry(ds, "tBillPay", sql) && ds.Tables["tBillPay"].Rows.Count > 0)
            {
                int days = 0;
                double fine = 0;
                double pays_sum1 = 0;
                double v_rate = 0;
                double v_deltaFine = 0;
                double v_fine_cur = 0;
                double v_pays_sum = 0;
                string b_num = "";
                string b_num_old = "";
                DateTime d_pay = DateTime.Now;
                DateTime d_rate = DateTime.Now;

                foreach (DataRow r in ds.Tables["tBillPay"].Rows)
                {
                    DataRow newR = dt.NewRow();
                    b_num = r["b_num"].ToString();

                    pays_sum1 = (b_num != b_num_old) ? 0 : pays_sum1;

                    d_pay = Convert.ToDateTime(r["d_pay"]);
                    d_rate = Convert.ToDateTime(r["dt"]);

                    newR["colNR"] = (b_num != b_num_old) ? r["b_num"].ToString() : "";
                    newR["colSR"] = (b_num != b_num_old) ? Convert.ToDouble(r["vval"]).ToString("F2") : "";
                    newR["colDP"] = (b_num != b_num_old) ? Convert.ToDateTime(r["d_pay"]).ToString("dd.MM.yyyy") : "";
                    newR["colSP"] = Convert.ToDouble(r["suma"]).ToString("F2");
                    newR["colDF"] = Convert.ToDateTime(r["dt"]).ToString("dd.MM.yyyy");

                    days = (d_rate.Date - d_pay.Date).Days;
                    newR["colDay"] = (days > 0) ? days.ToString() : "0";

                    if (days <= 0)
                    {
                        v_pays_sum = 0;
                    }
                    else
                    {
                        v_pays_sum = (b_num != b_num_old) ? Convert.ToDouble(r["vval"].ToString()) : (Convert.ToDouble(r["vval"].ToString()) - pays_sum1);
                    }
                    pays_sum1 = (v_pays_sum > 0 || days <= 0) ? pays_sum1 + Convert.ToDouble(r["suma"].ToString()) : pays_sum1;

                    newR["colSD"] = (v_pays_sum > 0) ? v_pays_sum.ToString("F2") : "0.00";

                    string v_date = MainVar.DateToDateTimeFormat(d_rate);

                    string sql1 = @"
select val from ibs_tarif where comp_ref=-1 and class_ref=0 
and dt = (select max(dt) from ibs_tarif where comp_ref=-1 and class_ref=0 and dt <= {0})";

                    sql1 = string.Format(sql1, v_date);

                    v_rate = dm.GetDoubleNE(sql1);

                    newR["colRate"] = v_rate.ToString();

                    fine = (v_pays_sum > 0) ? (v_pays_sum * v_rate / 100.0 * koefNBU / 365.0 * days) : 0;

                    fine = (double)Math.Round((decimal)fine, 2, MidpointRounding.AwayFromZero);

                    newR["colFine"] = fine.ToString("F2");

                    v_fine_cur += fine;
                    v_deltaFine += v_pays_sum;

                    b_num_old = b_num;

                    if (v_pays_sum > 0)
                        dt.Rows.Add(newR);
                }

                DataRow rAll = dt.NewRow();

                rAll["colNR"] = CommonResource.cSumAll;
                rAll["colSD"] = v_deltaFine.ToString("F2");
                rAll["colFine"] = v_fine_cur.ToString("F2");

                dt.Rows.Add(rAll);

                string strSum = ARM.NumByWords.UkrPhrase(Convert.ToDecimal(v_fine_cur));

                sql = string.Format(@"delete from t_nodeparam where idnode = {0} and paramdenom = '{1}' ", nodeId, "IBS_FINE_VAL");
                try
                {
                    dm.ExecCommand(sql);
                }
                catch (Exception)
                {
                }

                sql = string.Format(@"insert into t_nodeparam (idnode, paramdenom, paramval, dateval) 
                                   values({0}, '{1}','{2}',{3})", nodeId, "IBS_FINE_VAL", v_fine_cur.ToString("F2"), dt2);
                try
                {
                    dm.ExecCommand(sql);
                }
                catch (Exception)
                {
                }

                sql = string.Format(@"delete from t_nodeparam where idnode = {0} and paramdenom = '{1}' ", nodeId, "IBS_FINE_VAL_WORDS");
                try
                {
                    dm.ExecCommand(sql);
                }
                catch (Exception)
                {
                }

                strSum = strSum.Replace("'", "''");

                sql = string.Format(@"insert into t_nodeparam (idnode, paramdenom, paramval, dateval) 
                                   values({0}, '{1}','{2}',{3})", nodeId, "IBS_FINE_VAL_WORDS", strSum, dt2);
                try
                {
                    dm.ExecCommand(sql);
                }
                catch (Exception)
                {
                }


                sql = string.Format(@"delete from t_nodeparam where idnode = {0} and paramdenom = '{1}' ", nodeId, "IBS_FINE_DTBEG");
                try
                {
                    dm.ExecCommand(sql);
                }
                catch (Exception)
                {
                }

                sql = string.Format(@"insert into t_nodeparam (idnode, paramdenom, paramval, dateval) 
                                   values({0}, '{1}','{2}',{3})", nodeId, "IBS_FINE_DTBEG", dtBegB.ToShortDateString(), dt2);
                try
                {
                    dm.ExecCommand(sql);
                }
                catch (Exception)
                {
                }

                sql = string.Format(@"delete from t_nodeparam where idnode = {0} and paramdenom = '{1}' ", nodeId, "IBS_FINE_DTEND");
                try
                {
                    dm.ExecCommand(sql);
                }
                catch (Exception)
                {
                }

                sql = string.Format(@"insert into t_nodeparam (idnode, paramdenom, paramval, dateval) 
                                   values({0}, '{1}','{2}',{3})", nodeId, "IBS_FINE_DTEND", dtEndB.ToShortDateString(), dt2);
                try
                {
                    dm.ExecCommand(sql);
                }
                catch (Exception)
                {
                }

                sql = string.Format(@"delete from t_nodeparam where idnode = {0} and paramdenom = '{1}' ", nodeId, "IBS_FINE_DTFINE");
                try
                {
                    dm.ExecCommand(sql);
                }
                catch (Exception)
                {
                }

                sql = string.Format(@"insert into t_nodeparam (idnode, paramdenom, paramval, dateval) 
                                   values({0}, '{1}','{2}',{3})", nodeId, "IBS_FINE_DTFINE", dtFine.ToShortDateString(), dt2);
                try
                {
                    dm.ExecCommand(sql);
                }
                catch (Exception)
                {
                }
            }

            return dt;
        }
#endif
        public static string ExportToExcell(DM dm, DataTable tbE, string pName, DateTime dPeriod)
        {
            string result = "1";
            if (tbE.Rows.Count == 0) return result;

            ATableDocument doc = ATableDocument.GetInstance();
            try
            {                
                if (doc == null)
                {
                    return result;
                }
                
                doc.Create();
               
                string strDogovor = "";
                int columnsCount = 2;
                int indx = 0;
                object[,] arrExcel = new object[tbE.Rows.Count, columnsCount];

                foreach (DataRow r in tbE.Rows)
                {
                    arrExcel[indx, 0] = r["nameparam"].ToString();
                    arrExcel[indx, 1] = r["paramval"].ToString();
                    doc.SetCellTextFormat(1 + indx, 1);
                    doc.SetCellTextFormat(1 + indx, 2);
                    indx++;

                    if (r["paramdenom"].ToString() == "IBS_NDOG")
                        strDogovor = r["paramval"].ToString().Trim();
                }

                doc.SetRangeValue(1, 1, 1 + tbE.Rows.Count - 1, 1 + columnsCount - 1, arrExcel);

                string strSaveTo = "";

                if (pName == "XLS_ITOG_SAVE_R" || pName == "XLS_ITOG_SAVE")
                {
                    strSaveTo = Config.Instance.pathXLS_ITOG;
                }
                
                if (pName == "XLS_FIRMA_SAVE")
                {
                    strSaveTo = Config.Instance.pathXLS_FIRMA;
                }

                if (strSaveTo != "" && strSaveTo != null 
                    && strSaveTo.StartsWith("."))
                    strSaveTo = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), strSaveTo));

                if (strSaveTo == string.Empty || strSaveTo == null)
                {
                    strSaveTo = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(
                        Application.ExecutablePath), "XLS"));
                }

                strSaveTo = (pName == "XLS_FIRMA_SAVE") ? 
                    Path.Combine(strSaveTo, strDogovor + ".xls") : 
                    (pName == "XLS_ITOG_SAVE" ? Path.Combine(strSaveTo, strDogovor + "_" + ((dPeriod.Month > 9) ? dPeriod.Month.ToString() : "0" + dPeriod.Month.ToString()) + dPeriod.Year.ToString() + ".xls") : Path.Combine(strSaveTo, strDogovor + "_" + ((dPeriod.Month > 9) ? dPeriod.Month.ToString() : "0" + dPeriod.Month.ToString()) + dPeriod.Year.ToString() + "_Р.xls"));

                if (doc.Save(strSaveTo))
                {
                    doc.Quit();
                    doc.Release();
                    return strSaveTo;
                }
                else
                {
                    doc.Release();
                    return result;
                }
            }
            catch (Exception)
            {
                result = "1";
            }
            doc.Release();
            return result;
        }
    }

}
