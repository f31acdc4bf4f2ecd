/*
 * Rebuilds the grdZ balance report for the node selected in Tree. The code first resolves the
 * selection with GetResOBJNode and expands it into a comma-separated list of descendant node ids.
 * It stops early unless at least one feeder is found. Then, for each OBJECT node in that list, it
 * walks the FIDER/LINK nodes under its PL children. For each one it writes a header row, one row
 * per meter direction, then rows for every KTP switched onto the feeder during the period,
 * followed by a totals row. The loss figures go back into the header row. Every query result lands
 * in named tables of the shared ds DataSet, which later queries overwrite.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    public partial class AccZvitBForm : Form
    {
        #region Методы
        // Обновить содержимое таблицы
        private void RefreshGrid()
        {
            // The grid is cleared before any check, so every early return below leaves an empty
            // grid rather than the previous node's report.
            grdZ.Rows.Clear();

            if (Tree.SelectedNode == null) return;

            // A null result from GetResOBJNode ends the refresh before the wait form is shown.
            curNode = GetResOBJNode((ConfTreeNode)Tree.SelectedNode, "");

            if (curNode == null) return;

            // The wait form is built once and reused on later refreshes; Busy shows the marquee
            // until NotBusy is called.
            if (waitForm == null) waitForm = new DoWait(null, null, CommonResource.lbMessage + "...") { FormStyle = DoWait.Style.Marquee };
            waitForm.Busy();

            // An empty descendant list becomes "0" so the split below still yields one id; for
            // example "" gives ["0"].
            string getnode = GetNodeListDown(curNode, "");
            if (getnode == "") getnode = "0";

            string pars = "";
            string pars2 = "";

            List<string> curNodes = getnode.Split(',').ToList();
            List<string> nodelist = new List<string>();
            List<string> oldstrs = new List<string>();

            // Each node id is queried through fgetnodefidersid and merged with Union, so a feeder
            // reached from several nodes is kept once; for example {5,7} merged with {7,9} gives
            // {5,7,9}. A failing query is swallowed, and that node contributes nothing.
            foreach (string node in curNodes)
            {
                pars = string.Format("select id as idfiders from fgetnodefidersid({0})", node);
                try
                {
                    oldstrs.Clear();
                    oldstrs = MainVar.localDM.ExecQryNE(pars).Rows.Cast<DataRow>().Select(r => r["idfiders"].ToString()).ToList();
                    nodelist = nodelist.Union(oldstrs).ToList();
                }
                catch { }
            }

            if (nodelist.Count > 0) pars2 = String.Join(",", nodelist);

            // When no node yields a feeder, the wait form is released and the grid stays empty.
            if (pars2 == "")    // Если не найден ни один фидер
            {
                waitForm.NotBusy();
                return;
            }

            // Параметры запросов
            var resultSet = getnode;
            List<string> items = new List<string>();
            // Duplicate ids are dropped while first-appearance order is kept; for example "3,4,3"
            // becomes "3,4". The result fills the IN (...) lists of the substation and feeder
            // queries.
            items = resultSet.Split(',').Select(x => x).Distinct().ToList();
            resultSet = String.Join(",", items.ToArray());
            if (resultSet == "")
            {
                waitForm.NotBusy();
                return;
            }

            #region set header
            string DB_TYPE = MainVar.cDB_TYPE;
            string DBPLUS = MainVar.DbPlus;

            // dtend is the day after the chosen end date, so conditions with "<" cover the whole
            // end day. edtstart is the day before the end date.
            string dtstart = MainVar.DateToDateFormat(dtBeg.Value.Date);
            string dtend = MainVar.DateToDateFormat(dtEnd.Value.Date.AddDays(1));
            string edtstart = MainVar.DateToDateFormat(dtEnd.Value.Date.AddDays(-1));

            // дни для замера
            int deep_ktp = 0;
            // A blank depth box is normalised to "0". Non-numeric text leaves deep_ktp at 0
            // because TryParse sets its out value to 0 on failure. dt_minus_ktp is the begin date
            // moved back by the depth; for example, begin on the 10th with depth 3 gives the 7th.
            txtDeep.Text = txtDeep.Text.Trim() == "" ? "0" : txtDeep.Text.Trim();
            int.TryParse(txtDeep.Text, out deep_ktp);
            string dt_minus_ktp = MainVar.DateToDateFormat(dtBeg.Value.Date.AddDays(-1 * deep_ktp));

            int deep = 0;
            // The second depth works the same way, and dt_minus becomes the earliest date searched
            // for an end reading.
            txtDeep2.Text = txtDeep2.Text.Trim() == "" ? "0" : txtDeep2.Text.Trim();
            int.TryParse(txtDeep2.Text, out deep);
            string dt_minus = MainVar.DateToDateFormat(dtBeg.Value.Date.AddDays(-1 * deep));

            // datefrm and dateto are the upper bounds for the begin and end readings. In each case
            // the latest d_autoread value at or before the bound is taken, searching back to
            // dt_minus_ktp for the begin reading and to dt_minus for the end reading.
            string datefrm = MainVar.DateToDateTimeFormat(dtBeg.Value.Date);
            string dateto = MainVar.DateToDateTimeFormat(dtEnd.Value.Date.AddDays(1));
            // val is the divisor in real_potr, so real_potr equals potr times koef. In the feeder
            // template, {1} is passed as "1 <> 1", which is never true, so namefider always gets
            // the meter serial appended in parentheses. {2} is the concatenation operator and {3}
            // the rounded eval minus bval expression. {20} is the node type used to find the
            // parent KTP, {21} the parent node, and {22} the date for fgetfiderkoefau.
            // generate_series(1,2) produces two rows per feeder, dr 1 and dr 2.
            const int val = 1;

            // Запрос фидеров в линии
            var tmp_query =
@"
     SELECT {0}fgetfiderpath(objref, 0) as fiderpath,
     CASE WHEN {1} THEN namefider ELSE namefider {2} ' (' {2} (SELECT cast(serial as {10}) FROM t_schet WHERE idschet = {0}fgetidschet(objref,null)) {2} ')' END as namefider, serial,
     dr as drs, bval, eval, {3} as potr, koef, {3} * koef / {4} as real_potr, objref, 1 as zn, dr, '' as vt, '' as nb1, '' as nb2, '' as prim1, '' as prim2,
    idnode, {0}fgetparentnodeid(idnode, 'OBJECT') as parOBJ, {0}fgetparentnodeid(idnode, '{20}') as parKTP, typedenom, parentref
 FROM
 (	select objref, nodename as namefider, s.serial, tdr.dr as dr,
     (select zn1 from d_autoread where idFiders=objref and dt<= {5} and dt >= {23} and dr = tdr.dr order by dt desc limit 1) as bval,
     (select zn1 from d_autoread where idFiders=objref and dt<= {6} and dt >= {24} and dr = tdr.dr order by dt desc limit 1) as eval,
     {0}fgetfiderkoefau(objref, {22}) as koef, idnode, typedenom, parentref
from t_conftree ct join generate_series(1,2) as tdr(dr) on 1=1
 left join t_schet s on ct.objref=s.idfiders and ((s.dt_end is null or s.dt_end >= {5}) and s.dt_start <={6} )
where (typedenom = 'FIDER' OR typedenom = 'LINK') and parentref = {21}
 ) v
 ORDER BY parOBJ, parKTP, dr ";

            // Sums real_val minus real_val2 from d_gr30 for direction 1 of the feeder bound to
            // node {0}, over the range from {1} inclusive to {2} exclusive. The three values are
            // passed as a parameter array to GetDouble.
            var query_sum_power =
@"select sum(real_val - real_val2) from d_gr30
where idfiders = (select objref from t_conftree where idnode = {0} and typedenom in ('FIDER','LINK') )
and dr=1 and dt >= {1} and dt < {2}";

            #endregion

            #region
            // Запрос КТП в фидере
            var query_ktp =
                @"
select ct.idnode, objref as idfiders,
case when np1.paramval='1' then np2.paramval else fp1.val end as DR_IN,
case when np1.paramval='1' then np3.paramval else fp2.val end as DR_OUT
from t_conftree ct
 left join t_nodeparam np1 on ct.idnode=np1.idnode and np1.paramdenom='HP_LINK_SPEC_PARAM'
 left join t_nodeparam np2 on ct.idnode=np2.idnode and np2.paramdenom='HP_CALC_DR_IN'
 left join t_nodeparam np3 on ct.idnode=np3.idnode and np3.paramdenom='HP_CALC_DR_OUT'
 left join t_fidersparam fp1 on ct.objref=fp1.idfiders and fp1.paramname='CALC_DR_IN'
 left join t_fidersparam fp2 on ct.objref=fp2.idfiders and fp2.paramname='CALC_DR_OUT'
where ct.parentref={0} and (typedenom='FIDER' or typedenom='LINK')";
            #endregion


            #region DataGrid style

            // Set header style for DataGrid
            DataGridViewCellStyle HeaderColsStyle = grdZH.ColumnHeadersDefaultCellStyle;
            DataGridViewCellStyle HeaderColsStyle2 = grdZH2.ColumnHeadersDefaultCellStyle;
            DataGridViewContentAlignment curFormat = DataGridViewContentAlignment.MiddleCenter;

            // Both header grids are centred, and the period headers col06 and col07 below show the
            // chosen begin and end dates.
            HeaderColsStyle.Alignment = HeaderColsStyle2.Alignment = curFormat;
            grdZ.DefaultCellStyle.BackColor = grdZ.DefaultCellStyle.SelectionBackColor = Color.AliceBlue;
            grdZH2.Columns["col06"].HeaderText = CommonResource.lblFrom + " " + dtBeg.Value.ToShortDateString();
            grdZH2.Columns["col07"].HeaderText = CommonResource.lblTo + " " + dtEnd.Value.ToShortDateString();

            #endregion

            #region Get Data

            #region substations
            // Substations are the OBJECT nodes within resultSet, ordered by sortnum. If this query
            // fails, the refresh ends here.
            string query = string.Format(@"select idnode, nodename from t_conftree where typedenom = 'OBJECT' and idnode in ({0}) order by sortnum ", resultSet);
            if (String.IsNullOrEmpty(query) || !TreeDM.ExecQry(ds, "dsPS", query)) return;
            foreach (DataRow dataRow in ds.Tables["dsPS"].Rows)
            {
                // Each substation gets a bold, light-blue title row before its feeders.
                int i = grdZ.Rows.Add();
                grdZ["col101", i].Style.Font = new Font(grdZ.Font, FontStyle.Bold);
                grdZ.Rows[i].DefaultCellStyle.BackColor = Color.LightBlue;
                grdZ.Rows[i].Cells["col101"].Value = dataRow["nodename"].ToString();

                #endregion

                // Selects the FIDER and LINK nodes that are in resultSet and whose parent is a PL
                // node directly under this substation. If the query fails, the loop moves on to
                // the next substation.
                string QueryPL =
                string.Format(@"select cn.idnode, cn.nodename, cn.typedenom, cn.objref from t_conftree cn inner join 
(select idnode, nodename from t_conftree where typedenom = 'PL' and parentref = {1} ) pl  on cn.parentref = pl.idnode
where (cn.typedenom = 'FIDER' or cn.typedenom = 'LINK') and cn.idnode in ({0}) 
order by cn.sortnum  ", resultSet, dataRow["idnode"].ToString());

                if (String.IsNullOrEmpty(QueryPL) || !TreeDM.ExecQry(ds, "dsPL", QueryPL))
                    continue;
                foreach (DataRow dr in ds.Tables["dsPL"].Rows)
                {
                    // sum1 and sum2 collect the feeder's own metered energy for the incoming and
                    // outgoing directions. sum3 and sum5 collect KTP consumption for directions 1
                    // and 2, and sum4 collects the d_gr30 totals of the KTPs.
                    double sum1 = 0;
                    double sum2 = 0;
                    double sum3 = 0;
                    double sum4 = 0;
                    double sum5 = 0;
                    double sum6 = 0;

                    #region Выбор подпитывающих и отходящих фидеров
                    // Запросы
                    string query_Fiders = string.Format(tmp_query, MainVar.FuncPrefix, "1 <> 1", DBPLUS,
                            DB_TYPE == "MS" ? "cast(str(eval - bval, 15, 5) as float)" : "cast(round(cast(eval - bval as numeric), 5) as double precision)",
                            val, datefrm, dateto, "", "", "", DB_TYPE == "ORA" ? "varchar2(20)" : "varchar", "", "", "", "", "", "", "", "",
                            "", nodeKTP, dr["idnode"].ToString(), dtstart, dt_minus_ktp, dt_minus);

                    // выбор фидера
                    if (!String.IsNullOrEmpty(query_Fiders) && TreeDM.ExecQry(ds, "dsFider", query_Fiders))
                    {
                        // Входящие и исходящие столбцы фидера
                        TreeDM.ExecQry(ds, "dsInOut", query_ktp, new object[] {dr["idnode"].ToString()});
                    #endregion
                        #region Заполняем таблицу (фидер)
                        // fider keeps the index of the feeder's header row, so the loss columns
                        // col111 and col112 can be filled once all KTP rows are added.
                        i = grdZ.Rows.Add();
                        int fider = i;

                        // The header row shows only the feeder name; its meter rows follow
                        // directly beneath it.
                        grdZ.Rows[i].Cells["col102"].Value = dr["nodename"].ToString();

                        foreach (DataRow row in ds.Tables["dsFider"].Rows)
                        {
                            i = grdZ.Rows.Add();
                            grdZ.Rows[i].Cells["col105"].Value = row["serial"].ToString();
                            grdZ.Rows[i].Cells["col106"].Value = row["bval"].ToString();
                            grdZ.Rows[i].Cells["col107"].Value = row["eval"].ToString();
                            grdZ.Rows[i].Cells["col108"].Value = row["koef"].ToString();
                            // A blank consumption is shown as "0"; otherwise it is rounded to
                            // whole units, so 12.6 is shown as "13".
                            grdZ.Rows[i].Cells["col109"].Value = row["real_potr"].ToString() == "" ? "0" : Convert.ToDouble(row["real_potr"].ToString()).ToString("F0");
                            // dsInOut comes from query_ktp. When the node parameter
                            // HP_LINK_SPEC_PARAM is '1', the node parameters HP_CALC_DR_IN and
                            // HP_CALC_DR_OUT choose the directions; otherwise the feeder
                            // parameters CALC_DR_IN and CALC_DR_OUT do. Only row 0 is read. The
                            // rounded display value is what gets summed.
                            if (row["dr"].ToString() == ds.Tables["dsInOut"].Rows[0]["dr_in"].ToString()) sum1 += Convert.ToDouble(grdZ.Rows[i].Cells["col109"].Value.ToString());
                            if (row["dr"].ToString() == ds.Tables["dsInOut"].Rows[0]["dr_out"].ToString()) sum2 += Convert.ToDouble(grdZ.Rows[i].Cells["col109"].Value.ToString());
                        }
                        #endregion

                        #region Выбор КТП на фидере
                        // Each t_switchktp record gets a dtend equal to the next switch date of
                        // the same KTP, or the period end if there is none. A record is kept when
                        // that interval overlaps the report period. For example, a KTP switched to
                        // this feeder on the 5th and away on the 20th, in a 1st to 31st report,
                        // gives one row from the 5th to the 20th.
                        string query_KTP =
                            string.Format(@"select idktp, idfider, dt, dtend, c.nodename  from
(select *, coalesce((select min(dt) from t_switchktp s2 where s2.idktp=s1.idktp and s2.dt>s1.dt), {2}) as dtend
 from t_switchktp s1) s left join t_conftree c   on s.idktp = c.idnode
   where idfider={0} and dt < {2} and dtend > {1}
    order by idktp, dt, dtend ", dr["objref"].ToString(), dtstart, dtend, edtstart);

                        if (!String.IsNullOrEmpty(query_KTP) && TreeDM.ExecQry(ds, "dsKTP", query_KTP))
                        {
                            // Each row here is one interval during which a KTP was fed from this
                            // feeder, so the same KTP can appear several times.
                            foreach (DataRow rowKtp in ds.Tables["dsKTP"].Rows)
                            {
                                // Маневренный замер КТП
                                string start_ktp = (DateTime)rowKtp["dt"] == getMinDt() || (DateTime)rowKtp["dt"] <= dtBeg.Value.Date
                                                        ? dtstart : MainVar.DateToDateTimeFormat((DateTime)rowKtp["dt"]);
                                // The interval is clipped to the report period. A start on or
                                // before the begin date becomes dtstart, an end on or after the
                                // day after the end date becomes dtend, and the getMinDt() value
                                // maps to the same bounds. For example, with a 1st to 31st report,
                                // dt on the 5th stays the 5th, while dt in the previous month
                                // becomes the 1st.
                                string end_ktp = (DateTime)rowKtp["dtend"] == getMinDt() || (DateTime)rowKtp["dtend"] >= dtEnd.Value.Date.AddDays(1)
                                                        ? dtend : MainVar.DateToDateTimeFormat((DateTime)rowKtp["dtend"]);
                                // The same template is reused with the KTP interval as the reading
                                // window and the KTP node as parent. This replaces dsFider, whose
                                // feeder rows are already in the grid.
                                string querykptg = string.Format(tmp_query, MainVar.FuncPrefix, "1 <> 1", DBPLUS,
                                        DB_TYPE == "MS" ? "cast(str(eval - bval, 15, 5) as float)" : "cast(round(cast(eval - bval as numeric), 5) as double precision)",
                                        val, start_ktp, end_ktp, "", "", "", DB_TYPE == "ORA" ? "varchar2(20)" : "varchar", "", "", "", "", "", "", "", "",
                                        "", nodeKTP, rowKtp["idktp"].ToString(), dtstart, dt_minus_ktp, dt_minus);

                                if (!String.IsNullOrEmpty(querykptg) && TreeDM.ExecQry(ds, "dsFider", querykptg))
                                {
                                    foreach (DataRow row in ds.Tables["dsFider"].Rows)
                                    {
                                        // Direction-2 rows are skipped when potr is "0" or empty,
                                        // so a reverse-flow row appears only when it carries
                                        // energy.
                                        if (row["dr"].ToString() == "2" && !(row["potr"].ToString() != null && row["potr"].ToString() != "0" && row["potr"].ToString() != "")) continue;
                                        i = grdZ.Rows.Add();
                                        // "(A-)" marks the direction-2 row. The cell Tag keeps the
                                        // KTP id for later use.
                                        grdZ.Rows[i].Cells["col103"].Value = row["dr"].ToString() == "1" ? rowKtp["nodename"].ToString() : rowKtp["nodename"].ToString() + " (A-)";
                                        grdZ.Rows[i].Cells["col103"].Tag = rowKtp["idktp"].ToString();
                                        if (row["typedenom"].ToString() == "FIDER")
                                            grdZ.Rows[i].Cells["col104"].Value = TreeDM.GetStringNE(
                                @"select paramval from sp_transparam where paramdenom = 'SH' and idtrans = 
    (select CAST(coalesce(paramval, '0') AS integer) as idT from t_nodeparam where idnode = {0} and paramdenom = 'ACC_TRANS_POWER')", row["idnode"].ToString());
                                        else
                                        {
                                            // Тип трансформатора в зависимости от типа фидер или перемычка
                                            int idFdr = TreeDM.GetNumberNE("select idnode from t_conftree where typedenom = 'FIDER' and objref = {0}", row["objref"].ToString());
                                            // For a LINK row, the transformer value is read from
                                            // the FIDER node that shares the same objref, because
                                            // the ACC_TRANS_POWER parameter is looked up by node
                                            // id.
                                            grdZ.Rows[i].Cells["col104"].Value = TreeDM.GetStringNE(
                                @"select paramval from sp_transparam where paramdenom = 'SH' and idtrans = 
    (select CAST(coalesce(paramval, '0') AS integer) as idT from t_nodeparam where idnode = {0} and paramdenom = 'ACC_TRANS_POWER')", idFdr);
                                        }
                                        grdZ.Rows[i].Cells["col105"].Value = row["serial"].ToString();
                                        grdZ.Rows[i].Cells["col106"].Value = row["bval"].ToString();
                                        // The Tags on col106 and col107 keep the clipped interval
                                        // bounds that the readings were taken for.
                                        grdZ.Rows[i].Cells["col106"].Tag = start_ktp;
                                        grdZ.Rows[i].Cells["col107"].Value = row["eval"].ToString();
                                        grdZ.Rows[i].Cells["col107"].Tag = end_ktp;
                                        grdZ.Rows[i].Cells["col108"].Value = row["koef"].ToString();
                                        grdZ.Rows[i].Cells["col109"].Value = row["real_potr"].ToString() == "" ? "0" : Convert.ToDouble(row["real_potr"].ToString()).ToString("F0");
                                        // Direction-1 rows add to sum3 and to sum4 through
                                        // query_sum_power over the same clipped interval;
                                        // direction-2 rows add only to sum5.
                                        if (row["dr"].ToString() == "1")
                                        {
                                            sum3 += Convert.ToDouble(grdZ.Rows[i].Cells["col109"].Value.ToString());

                                            double powerSumRep =
                                                TreeDM.GetDouble(query_sum_power,
                                                    new object[] { row["idnode"].ToString(), start_ktp, end_ktp });
                                            grdZ.Rows[i].Cells["col110"].Value = powerSumRep.ToString("F0");
                                            sum4 += Convert.ToDouble(grdZ.Rows[i].Cells["col110"].Value.ToString());

                                        }
                                        else sum5 += Convert.ToDouble(grdZ.Rows[i].Cells["col109"].Value.ToString());
                                        // col114 shows the KTP's ACC_PRIM_OWNER parameter on every
                                        // KTP row.
                                        grdZ.Rows[i].Cells["col114"].Value = TreeDM.GetStringNE("select paramval FROM t_nodeparam WHERE idnode = {0} and paramdenom = '{1}' ", rowKtp["idktp"].ToString(), "ACC_PRIM_OWNER");

                                        #region Проверка на смену фидера и его хозяина

                                        // Находим id фидера к которому подключено КТП 
                                        // тепер хозяин фидера если не равен нашему фидеру то выводим сообщение
                                        string ktp_owner = TreeDM.GetStringNE("select parentref from t_conftree where idnode = {0} ", rowKtp["idktp"].ToString());

                                        // Если хозяин присоединения не равен перетоку фидера то хозяин изменился
                                        if (dr["idnode"].ToString() != ktp_owner && row["dr"].ToString() == "1")
                                        {
                                            // Получаем хозяина фидера
                                            grdZ.Rows[i].Cells["col113"].Value = TreeDM.GetStringNE("select paramval FROM t_nodeparam WHERE idnode = {0} and paramdenom = '{1}' and dateval = {2} ", rowKtp["idktp"].ToString(), "ACC_PRIM_WORK", start_ktp);
                                            // Выводим хозяина
                                            ktp_owner = TreeDM.GetStringNE("select nodename from t_conftree where idnode = {0} ", ktp_owner);
                                            // This branch runs when the KTP's current parent in
                                            // t_conftree is not the feeder being reported and the
                                            // row is direction 1. col102 then shows msgSwitchKtp
                                            // with the current owner's name, this feeder's name
                                            // and the switch date. col113 shows the ACC_PRIM_WORK
                                            // note dated at start_ktp, and its Tag "1" flags the
                                            // row.
                                            grdZ.Rows[i].Cells["col102"].Value = string.Format(CommonResource.msgSwitchKtp, ktp_owner, dr["nodename"].ToString(),
                                                    rowKtp["dt"].ToString());
                                            grdZ.Rows[i].Cells["col113"].Tag = "1";
                                        }
                                        else
                                        {
                                            // Проверка переключения фидера
                                            string nodeSwitchStart = TreeDM.GetStringNE(@"select idfider from t_switchktp where idktp = {0} and dt = {1}", rowKtp["idktp"].ToString(), start_ktp);
                                            // Checks for switch records lying exactly on the
                                            // clipped start or end bound. A non-empty result means
                                            // the KTP changed feeder at that moment.
                                            string nodeSwitchEnd = TreeDM.GetStringNE(@"select idfider from t_switchktp where idktp = {0} and dt = {1}", rowKtp["idktp"].ToString(), end_ktp);

                                            // In the start case, the previous feeder is the one
                                            // from the latest switch record before start_ktp, and
                                            // it is named in the message alongside this feeder.
                                            if (nodeSwitchStart != String.Empty) // Начало интервалаподключено
                                            {
                                                grdZ.Rows[i].Cells["col113"].Value = TreeDM.GetStringNE("select paramval FROM t_nodeparam WHERE idnode = {0} and paramdenom = '{1}' and dateval = {2} ", rowKtp["idktp"].ToString(), "ACC_PRIM_WORK", start_ktp);

                                                // Вывод предыдущего фидера
                                                ktp_owner = TreeDM.GetStringNE(@"select namefider from t_fiders
                                    where idfiders = (select idfider from t_switchktp where idktp = {0} and
                                      dt = (select max(dt) from t_switchktp where idktp = {0} and dt<{1}))", rowKtp["idktp"].ToString(), start_ktp);


                                                grdZ.Rows[i].Cells["col102"].Value = string.Format(CommonResource.msgSwitchKtp, ktp_owner, dr["nodename"].ToString(),
                                                    rowKtp["dt"].ToString());
                                                grdZ.Rows[i].Cells["col113"].Tag = "1";
                                            }
                                            else if (nodeSwitchEnd != String.Empty) // Конец интервала подключен
                                            {
                                                grdZ.Rows[i].Cells["col113"].Value = TreeDM.GetStringNE("select paramval FROM t_nodeparam WHERE idnode = {0} and paramdenom = '{1}' and dateval = {2} ", rowKtp["idktp"].ToString(), "ACC_PRIM_WORK", start_ktp);

                                                // Вывод предыдущего фидера
                                                ktp_owner = TreeDM.GetStringNE(@"select namefider from t_fiders
                                    where idfiders = (select idfider from t_switchktp where idktp = {0} and
                                      dt = (select max(dt) from t_switchktp where idktp = {0} and dt<{1}))", rowKtp["idktp"].ToString(), end_ktp);

                                                // In the end case, the message names the feeder
                                                // active before end_ktp and the feeder switched to
                                                // at end_ktp. The date is dtend clipped to the
                                                // report end date; for example, dtend on the 20th
                                                // stays the 20th, while a later dtend shows the
                                                // chosen end date.
                                                string ktp_owner2 = TreeDM.GetStringNE(@"select namefider from t_fiders where idfiders={0}", nodeSwitchEnd);
                                                DateTime dtTmp = (DateTime)rowKtp["dtend"] == getMinDt() || (DateTime)rowKtp["dtend"] >= dtEnd.Value.Date.AddDays(1)
                                                                                                        ? this.dtEnd.Value.Date : (DateTime)rowKtp["dtend"];
                                                grdZ.Rows[i].Cells["col102"].Value = string.Format(CommonResource.msgSwitchKtp, ktp_owner, ktp_owner2, dtTmp.ToString());
                                                grdZ.Rows[i].Cells["col113"].Tag = "1";
                                            }

                                        }

                                        #endregion


                                    }
                                }



                            }
                            // Итоги по фидеру
                            i = grdZ.Rows.Add();
                            // The totals row shows net KTP consumption (sum3 minus sum5) in col109
                            // and the d_gr30 total in col110. It is added only when the KTP query
                            // succeeded.
                            grdZ.Rows[i].DefaultCellStyle.BackColor = Color.GreenYellow;
                            grdZ.Rows[i].Cells["col102"].Value = CommonResource.cSumAll;
                            grdZ.Rows[i].Cells["col109"].Value = (sum3 - sum5).ToString("F0");
                            grdZ.Rows[i].Cells["col110"].Value = sum4.ToString("F0");
                            // Loss is feeder input minus feeder output minus net KTP consumption
                            // minus the d_gr30 total, and the percentage is taken of input, or 0
                            // when input is 0. For example, sum1=1000, sum2=100, sum3=700, sum5=50
                            // and sum4=200 give 50, which is 5%.
                            double sumTmp = sum1 - sum2 - (sum3 - sum5) - sum4;
                            double sumTmp2 = 0.0;
                            if (sum1 != 0.0)
                                sumTmp2 = sumTmp / sum1 * 100.0;
                            // Both loss figures go into the feeder's header row, found through the
                            // index saved in fider.
                            grdZ.Rows[fider].Cells["col111"].Value = sumTmp2.ToString("F0");
                            grdZ.Rows[fider].Cells["col112"].Value = sumTmp.ToString("F0");
                        }
                        #endregion
                    }
                }
            }
            // The wait form is released once every substation has been processed.
            waitForm.NotBusy();

            #endregion
        }
        #endregion
    }
}
