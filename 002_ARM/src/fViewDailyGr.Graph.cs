/*
 * Builds the daily load chart on a ZedGraph control from the tree selection and the form's date,
 * interval, channel and value options. The selected node ids become one comma list, and the method
 * returns early when nothing is selected or when a drawn chart only needs arming for its next
 * call. It then clears the main pane, builds a SQL date filter for the chosen SutType and queries
 * one row per series: a group, a feeder, or a feeder paired with a forecast copy. For each series
 * it runs a data query and turns rows into time points, kept per channel or in one list for
 * groups. These points become lines, bars or pie slices. Last it sets the Y scale from the tracked
 * minimum and maximum, sets colours and the legend, may widen the scale for a single selection,
 * and refreshes the control.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using ARM;
using ZedGraph;
using ARM.Properties;
using System.Drawing.Imaging;
namespace ARM
{
    public partial class fViewDailyGr : fBaseViewForm
    {
        /// <summary>
        /// Reads and writes needRedrawGraph, viewF.TreeAffectedNeedRedrawFlag, Sql, Sql1 and the
        /// named tables tt, tblDRall and grD, so other methods that use them see the values left by
        /// the last call.
        /// </summary>
        public override void CreateGraph(ZedGraphControl zgc)
        {
            // Collected with a leading comma on every piece; for a node A whose link list is "5,6"
            // the string becomes ",5,6,A".
            string idLinks = "";
          
            // Each selected tree node adds its link nodes first and then its own name.
            foreach (MWControls.MWTreeNodeWrapper nd in viewF.TreeFider.SelNodes.Values)
            {
                TreeNode n = nd.Node;
                idLinks = idLinks + "," + viewF.GetSelectedFiderLinkNodes(n) + "," + n.Name;
            }
            try
            {
                // Drops the leading comma; when no node is selected the string is empty,
                // Substring(1) throws ArgumentOutOfRangeException, and the catch leaves it empty.
                idLinks = idLinks.Substring(1);
            }
            catch (Exception)
            { }
            List<string> idLinksNotDuple = new List<string>();
            // Removes repeated ids, since a node can appear both on its own and as a link of
            // another node.
            idLinksNotDuple = idLinks.Split(',').Select(x => x).Distinct().ToList();
            // Rejoined without repeats, so ",5,6,A,5" ends as "5,6,A".
            idLinks = string.Join(",", idLinksNotDuple.ToArray());
            // With no selected ids the method stops before touching the chart.
            if (idLinks == "") return;
            // Redraw gate: when a chart with curves already exists and neither needRedrawGraph nor
            // the tree flag is set, this call only sets needRedrawGraph and returns, so the next
            // call does the redraw.
            if (zgc.MasterPane.PaneList.Count > 0)
            {
                if (needRedrawGraph == false && (viewF.TreeAffectedNeedRedrawFlag == false && zgc.GraphPane.CurveList.Count > 0))
                {
                    needRedrawGraph = true;
                    viewF.TreeAffectedNeedRedrawFlag = false;
                    return;
                }
                else
                {
                    // Any path that goes on to draw clears the tree flag, so a later call has to
                    // set it again to force a redraw.
                    viewF.TreeAffectedNeedRedrawFlag = false;
                }
            }
            // Only the first pane is kept, so stale second panes do not stay in the layout.
            if (zgc.MasterPane.PaneList.Count > 1)
            {
                zgc.MasterPane.PaneList.RemoveAt(1);
            }
            GraphPane myPane = zgc.GraphPane;
            myPane.Tag = "MainPane";
            // SetLayout needs a Graphics object; the using block disposes it right after the
            // layout is set.
            using (Graphics graphics = this.CreateGraphics())
            {
                zgc.MasterPane.SetLayout(graphics, PaneLayout.SquareRowPreferred);
            }
            // Curves and text objects are cleared here, before the early returns below, so an
            // empty selection leaves a blank chart and not the old one.
            myPane.CurveList.Clear();
            myPane.GraphObjList.Clear();
            myPane.XAxis.IsVisible = true;
            myPane.YAxis.IsVisible = true;
            myPane.XAxis.Scale.Min = 0;
            myPane.YAxis.Scale.Min = 0;
            myPane.XAxis.Type = AxisType.Linear;
            // Start values that any real point will overwrite. If no point is read, minY stays at
            // its extreme and the Y-scale code below gives the empty axis from 0 to 1.
            double maxY = Double.MinValue;
            // minY of Double.MaxValue marks "no point read"; the Y-scale switch at the end tests
            // for exactly this value.
            double minY = Double.MaxValue;
            // Horizontal scroll, pan and zoom only; the vertical scale is set by this method and
            // should not be moved by the user.
            zgc.IsShowHScrollBar = true;
            zgc.IsAutoScrollRange = true;
            zgc.ScrollGrace = 0.01;
            zgc.IsEnableHPan = true;
            zgc.IsEnableHZoom = true;
            zgc.IsEnableVPan = false;
            zgc.IsEnableVZoom = false;
            // Maps feeder id to a path label that replaces the path from the database when
            // ShowFiderPath is on.
            Dictionary<int, string> selLinks = this.selLinks;
            // Line-width, line-type, node and step buttons apply only to line charts, so they are
            // hidden for bars and pie.
            bool graphVisible = GetGraphType() == GraphType.Lines;
            btLineIncreaseSut.Visible = graphVisible;
            btLineDecreaseSut.Visible = graphVisible;
            toolStripSeparator2.Visible = graphVisible;
            btGraphLineType.Visible = graphVisible;
            btnNodes.Visible = graphVisible;
            toolStripSeparator3.Visible = graphVisible;
            cbbGraphWidth.Visible = graphVisible;
            // Called by hand with null arguments so the tab lays itself out again after the
            // toolbar items change visibility.
            tabSutGr_Resize(tabSutGr, null);
            string sqlDtPrefix = "dt>=";
            // Default filter covers whole days with an exclusive upper bound: begin 1 March and
            // end 3 March give dt>=1 March and dt<4 March.
            string sqlDt = sqlDtPrefix + MainVar.DateToDateFormat(dtSutBeg.Value.Date) + " and dt<" + MainVar.DateToDateFormat(dtSutEnd.Value.Date.AddDays(1));

            DateTime DTBeg = dtSutBeg.Value;
            DateTime DTEnd = dtSutEnd.Value;
            // SutType 4 builds an OR of one-day ranges, one per date in dateSet; the axis bounds
            // take the first and last entries, so dateSet needs at least one date and should be in
            // order.
            if (SutType == 4)
            {
                sqlDt = "(";
                string OR = "";
                foreach (DateTime dt in dateSet)
                {
                    // The first pass appends with an empty OR, and later passes add " or ", so no
                    // operator comes before the first range.
                    sqlDt = sqlDt + OR + "(dt>=" + MainVar.DateToDateFormat(dt.Date) + " and dt<" + MainVar.DateToDateFormat(dt.AddDays(1)) + ")";
                    OR = " or ";
                }
                sqlDt += ")";
                DTBeg = dateSet[0];
                DTEnd = dateSet[dateSet.Count - 1];
            }
            if (SutType == 5)
            {
                // Пересчет границы выборки на след сутки при заданном времени выборки
                int momentTime = stmTime.Value.Hours * 60 + stmTime.Value.Minutes;
                // For 07:30, momentTime is 450 and the window runs from 07:30 on the begin date to
                // 07:30 the next day; these bounds use the date-time format, not the date format.
                DTBeg = dtSutBeg.Value.Date.AddMinutes(momentTime);
                DTEnd = dtSutBeg.Value.Date.AddDays(1).AddMinutes(momentTime);
                sqlDt = string.Format("dt >= {0} AND dt < {1}", MainVar.DateToDateTimeFormat(DTBeg), MainVar.DateToDateTimeFormat(DTEnd));
            }
            // A value of "-1" for the active kind of selection ends the method, leaving the chart
            // cleared above.
            if (isGroupSelected())
            {
                if (selGroups == "-1") return;
            }
            else
            {
                if (selFiders == "-1") return;
            }
            string point_label = "";
            string label_Y = "";
            String dt1 = "";
            // dt1 becomes the title suffix, and label_Y becomes the X-axis title.
            switch (SutType)
            {
                case 1:
                    dt1 = MainVar.GetMonthName(dtSutBeg.Value.Month) + " " + dtSutBeg.Value.Year.ToString() + CommonResource.cYear0;
                    label_Y = dt1;
                    break;
                case 2: dt1 = CommonResource.lblPeriodFrom.TrimEnd() + " " + dtSutBeg.Value.Date.ToString(MainVar.cDT) + " " + CommonResource.lblTo.TrimEnd() + " " + dtSutEnd.Value.Date.ToString(MainVar.cDT);
                    label_Y = CommonResource.lblDateDay;
                    break;
                case 0: case 3: case 5: dt1 = dtSutBeg.Value.Date.ToString(MainVar.cDT); label_Y = CommonResource.lblTimeHours; break;
                case 4: dt1 = CommonResource.lblChosenDates; label_Y = CommonResource.lblTimeHours; break;
            }
            // The begin-interval option plots meter readings, so the Y title differs from the
            // energy label used otherwise.
            if (rbBeginInt.Checked)
            {
                myPane.YAxis.Title.Text = CommonResource.lblMetrages;
            }
            else
            {     
                myPane.YAxis.Title.Text = MainVar.DirectionToLabelEType(eType, rbM.Checked);
            }
            MainVar.DirectionToUnitEType(eType, 1, rbM.Checked);

            String title = CommonResource.lblGraphDay;
            myPane.Title.Text = title + dt1;
            myPane.XAxis.Title.Text = label_Y;
            // The X range runs from midnight of the first day to midnight after the last; for
            // SutType 5 the 07:30 window therefore spans two whole days on the axis.
            myPane.XAxis.Scale.Min = DTBeg.Date.ToOADate();
            myPane.XAxis.Scale.Max = DTEnd.Date.AddDays(1).ToOADate();
            myPane.XAxis.Type = AxisType.Date;
            // Called after the titles are set, since it is passed the pane whose titles now hold
            // text.
            SetGraphFonts(ref myPane);

            {
                /****** Graph ******/
                string idGr = "";
                point_label = "";
                // Picks the series list: groups come from gr_descr, while feeders come from
                // t_fiders joined to the tree so that LINK nodes show their node name.
                if (isGroupSelected() && (GetGraphType() == GraphType.Pie || GetGraphType() == GraphType.Bars))
                {
                    // Both group branches build the same query text except for the case of the
                    // idgr column name.
                    Sql = string.Format("SELECT idgr, namegr FROM gr_descr WHERE idgr IN ({0})", selGroups);
                }
                else
                    if (isGroupSelected())
                    {
                        Sql = string.Format("SELECT idGr, namegr FROM gr_descr WHERE idGr IN ({0})", selGroups);
                    }
                    else if (!cbUsePred.Checked)
                    {
                        Sql = string.Format(@"
SELECT idnode, idfiders, {0}fgetfiderpath(idfiders, 0) as fiderpath, case when (ct.typedenom = 'LINK') then ct.nodename else f.namefider end as namefider 
FROM t_fiders f 
LEFT JOIN (  SELECT sortnum, objref, idnode, typedenom, nodename  
FROM t_conftree  
WHERE typedenom = 'FIDER' OR typedenom = 'CALCDATA' OR typedenom = 'LINK' ) ct ON ( f.idfiders = ct.objref )
WHERE idnode in ({2}) 
 and idfiders IN ({1}) ORDER BY idfiders, idnode", MainVar.FuncPrefix, selFidersAll, idLinks);
                    }
                    else
                    { //прогнозы
                        // With forecasts on, the same feeder rows are listed twice, tagged prognoz
                        // 0 and 1, so each feeder gives an actual series and a forecast series.
                        Sql = string.Format(@"SELECT idnode, idfiders, {0}fgetfiderpath(idfiders, 0) as fiderpath, 
case when (ct.typedenom = 'LINK') then ct.nodename else f.namefider end as namefider, 0 as prognoz 
FROM t_fiders f 
LEFT JOIN (  SELECT sortnum, objref, idnode, typedenom, nodename  
FROM t_conftree  
WHERE typedenom = 'FIDER' OR typedenom = 'CALCDATA' OR typedenom = 'LINK' ) ct ON ( f.idfiders = ct.objref )
WHERE idnode in ({2}) and idfiders IN ({1})
union
 SELECT idnode, idfiders, {0}fgetfiderpath(idfiders, 0) as fiderpath, 
case when (ct.typedenom = 'LINK') then ct.nodename else f.namefider end as namefider, 1 as prognoz  
FROM t_fiders f 
LEFT JOIN (  SELECT sortnum, objref, idnode, typedenom, nodename  
FROM t_conftree  
WHERE typedenom = 'FIDER' OR typedenom = 'CALCDATA' OR typedenom = 'LINK' ) ct ON ( f.idfiders = ct.objref )
WHERE idnode in ({2})  and idfiders IN ({1})
ORDER BY idfiders, idnode, prognoz", MainVar.FuncPrefix, selFidersAll, idLinks);
                    }

                // The old tt table is removed first so rows from the previous draw are not mixed
                // into this one.
                if (ds.Tables["tt"] != null) ds.Tables.Remove("tt");
                if (gn.ExecQry(ds, "tt", Sql))
                {
                    // k picks series colours, and pwrSumm collects one series' total for its pie
                    // slice.
                    int k = 0;
                    double pwrSumm = 0;
                    // maxY restarts at 0, so it never ends below zero; with all-negative data the
                    // Y maximum is clamped to 0 further down.
                    maxY = 0;
                    if (isGroupSelected())
                    {
                        // Overwritten per group row below, so after the loop idGr holds the last
                        // group's id.
                        idGr = selGroups;
                        noRefresh = false;
                    }
                    myPane.CurveList.Clear();
                    myPane.GraphObjList.Clear();
                    string minute = "30";

                    // One point list per entry in this channel list is made for every series.
                    List<int> LDr = clcDr.GetChannelsList;
                    // With all data sources on, each TYPESOURCE value is added to each channel:
                    // channels 1 and 2 with a source value of 10000 give 10001 and 10002.
                    if (this.cbAllDS.Checked)
                    {
                        List<int> LDrAll = new List<int>();

                        // LDrAll and LDr are the same list, so additions go into LDr at once;
                        // iterating LDr.ToArray() avoids changing the collection while enumerating
                        // it.
                        LDrAll = LDr;
                        gn.ExecQry(ds, "tblDRall", "select val, name_param from sp_list where denom = 'TYPESOURCE' ");

                        foreach (DataRow rw in ds.Tables["tblDRall"].Rows)
                        {
                            // The snapshot is taken again for each source row, so later rows also
                            // combine with sums added by earlier rows; Contains keeps every
                            // channel unique.
                            foreach (int source in LDr.ToArray())
                            {
                                int newDr = int.Parse(rw[0].ToString()) + source;

                                if (!LDrAll.Contains(newDr)) LDrAll.Add(newDr);
                            }
                        }

                        if (LDrAll.Any()) LDr = LDrAll;
                    }

                    // Sum mode appends one fake row per channel to tt, with idnode and idfiders 0,
                    // the channel number in the fiderpath column and a "sum" name; this depends on
                    // the column order of the feeder query.
                    if (this.btnSum.Checked && !isGroupSelected() && GetGraphType() == GraphType.Lines)
                    {
                        foreach (int dr in LDr)
                        {
                            // In forecast mode the prognoz column of these rows stays empty, so
                            // the prognoz lookup below throws and falls back to an actual series.
                            ds.Tables["tt"].Rows.Add(new object[] { 0, 0, dr.ToString(), CommonResource.lblSum + " " });
                        }
                    }
                    foreach (DataRow r in ds.Tables["tt"].Rows)
                    {
                        double koef = 1;
                        // koef 2 applies to the 30-minute option with rbM; in tech mode minute is
                        // 60 for eType 3 or 4 and 30 otherwise.
                        if (rbM.Checked && rb30min.Checked) koef = 2;
                        if (rb60min.Checked) minute = "60";
                        else if (rbTech.Checked)
                        {
                            minute = "30";
                            if (eType == 3 || eType == 4) minute = "60";
                        }
                        // Begin-interval mode: the readings query groups 30-minute indexes into
                        // minute/30 buckets; with minute 60, ind 1 and 2 give (0/2)+1 and (1/2)+1,
                        // both bucket 1, while ind 3 and 4 give bucket 2.
                        if (rbBeginInt.Checked)
                        {
                            String idFider = r["idfiders"].ToString();
                            string fiderPath = "";
                            if (!Config.Instance.ShowFiderPath)
                            {
                                dt1 = r["namefider"].ToString();
                            }
                            else
                            {
                                fiderPath = r["FiderPath"].ToString();
                                // A path stored in selLinks for this feeder id takes priority over
                                // the path returned by the database.
                                if (selLinks.ContainsKey(int.Parse(r["idfiders"].ToString())))
                                {
                                    fiderPath = selLinks[int.Parse(r["idfiders"].ToString())];
                                }
                                dt1 = fiderPath + "/" + r["namefider"];
                                point_label = r["idfiders"].ToString();
                            }
                            // Rows are joined to tariff zones by the bucket range and month of the
                            // data date, and val_pokaz is summed per bucket.
                            Sql = string.Format(@"
SELECT g.dts, g.dt, g.tms, g.namefider, g.idfiders, g.dr, g.koef, g.ind, z.color, g.rcode as rcode, ct.sortnum, sum(val_pokaz) as val_pokaz
FROM
(
	SELECT {8} dts, {0}fIntervalToStr((max(ind - 1) / (cast({1} as integer) / 30) + 1), cast({1} as integer)) as tms, tf.namefider, 1.0 as koef, sum(real_val) as real_val, max(rcode) as rcode,  tg.idfiders, min(dt) as dt, max(ind - 1) / ({1} / 30) + 1 as ind, dr, ({1} / 30) / count(*) as cnt_koef, min(val_pokaz) as val_pokaz
	FROM d_gr30 tg, t_fiders tf
	WHERE tg.idfiders = tf.idfiders AND {2} AND tg.idfiders IN ({4}) AND dr IN ({5})
	GROUP BY tg.idfiders, namefider, {8}, dr, ((ind - 1) / ({1} / 30))
) g
LEFT JOIN
(
	SELECT v.*, m.idmonth
	FROM v_zones v, t_seasonsmonth m
	WHERE v.idsTree = {6} AND v.idseason = m.idseason
) z
ON
(
	(g.ind - 1) >= (z.StartW - 1) / ({1} / 30) AND g.ind <= z.EndW / ({1} / 30) AND z.idmonth = {7}
)
LEFT JOIN
(
	SELECT sortnum, objref
	FROM t_conftree
	WHERE typedenom = 'FIDER'
) ct
ON
(
	g.idfiders = ct.objref
)
GROUP BY dts, dt, tms, idfiders, namefider, dr, koef, ind, color, rcode, sortnum
ORDER BY dt
", MainVar.FuncPrefix, minute, sqlDt, "", idFider, strDr, cbZoneSut.SelectedValue, MainVar.cDB_TYPE == "ORA" ? "extract(month from g.dt)" : MainVar.cDB_TYPE == "MS" ? "month(g.dt)" : "DATE_PART('MONTH', g.dt)", MainVar.DbDateToDbDateStr("dt"));
                        }
                        else
                            if (!isGroupSelected())
                            {
                                bool isPrognoz = false;
                                string fiderPath = "";
                                // Without forecasts, or when the prognoz column is missing or
                                // empty, the series is treated as actual data.
                                try
                                {
                                    if (cbUsePred.Checked)
                                        isPrognoz = Convert.ToInt32(r["prognoz"].ToString()) == 1;
                                }
                                catch (Exception)
                                {
                                    isPrognoz = false;
                                }

                                point_label = r["idfiders"].ToString();
                                // Sum rows (id "0") never get a path prefix, even when paths are
                                // shown.
                                if (!Config.Instance.ShowFiderPath || (this.btnSum.Checked && point_label == "0"))
                                {
                                    dt1 = isPrognoz ? r["namefider"].ToString() + " (" + CommonResource.cForecast + ")" : r["namefider"].ToString();
                                }
                                else
                                {
                                    fiderPath = r["FiderPath"].ToString();
                                    if (selLinks.ContainsKey(int.Parse(point_label)))
                                    {
                                        fiderPath = selLinks[int.Parse(point_label)];
                                    }
                                    dt1 = isPrognoz ? fiderPath + "/" + r["namefider"] + " (" + CommonResource.cForecast + ")" : fiderPath + "/" + r["namefider"];
                                }
                                // In tech mode the interval comes from the feeder's tech schedule;
                                // a sum row borrows it from the first real feeder in tt, so First
                                // needs at least one non-zero feeder row there.
                                if (!rb60min.Checked && rbTech.Checked)
                                {
                                    minute = point_label == "0" ? GetTechGrafInterval(ds.Tables["tt"].Rows.Cast<DataRow>().First(row => Convert.ToInt32(row["idfiders"]) != 0)["idfiders"].ToString(), dtSutEnd.Value) : GetTechGrafInterval(point_label, dtSutEnd.Value);
                                }
                                string idFiders = point_label;
                                // The template from getSQLMaska is filled with the interval, an
                                // extra WHERE fragment for date, feeder and channels, and the
                                // database prefix.
                                string line = string.Format(getSQLMaska(rbTech.Checked, isPrognoz), minute,
                                    "and " + sqlDt + " and tg.idFiders in (" + point_label + ") and tg.dr in (" + strDr + ")", MainVar.GetDbPrefix());
                                string where = "";
                                where = isPrognoz ? " WHERE (g.val IS NOT NULL or g.pr_val IS NOT NULL) order by dt,dr,ind" : " WHERE (g.val IS NOT NULL) order by dt,dr,ind";
                                // val1 is val times koef, for example doubled for 30-minute rbM
                                // data.
                                Sql = "select g.*,g.val*koef as real_val, g.real_val2 as real_val2, g.val*" + koef.ToString() + " as val1 from (" + line + ") g " + where;

                                // For a sum row, all selected feeders are queried and the outer
                                // WHERE keeps only the channel stored in this row's fiderpath
                                // column, grouping so that values add up across feeders.
                                if (this.btnSum.Checked && point_label == "0")
                                {
                                    line = string.Format(getSQLMaska(rbTech.Checked, isPrognoz), minute, "AND " + sqlDt + " AND tg.idFiders IN (" + selFidersAll + ") AND tg.dr IN (" + strDr + ")", MainVar.GetDbPrefix());
                                    where = this.cbUsePred.Checked ? string.Format(@"
WHERE idfiders IN ({0}) AND dr = {1} AND (g.val IS NOT NULL or g.pr_val IS NOT NULL)
GROUP BY dts, tms, drs, g.rcode, g.dt, g.ind, g.dr, g.cnt_koef, g.dts, g.drs
ORDER BY dt, dr, ind", selFidersAll, r["fiderpath"]) : string.Format(@"
WHERE idfiders IN ({0}) AND dr = {1} AND g.val IS NOT NULL
GROUP BY dts, tms, drs, g.rcode, g.dt, g.ind, g.dr, g.cnt_koef, g.dts, g.drs
ORDER BY dt, dr, ind", selFidersAll, r["fiderpath"]);

                                    // Channels 1 to 4 get a main-source suffix looked up from the
                                    // latest MAINSOURCE parameter dated on or before the end date,
                                    // or the begin date when the end picker is hidden.
                                    int fiderPathInt = Convert.ToInt32(r["fiderpath"]);
                                    string directionName = MainVar.DirectionToStr(fiderPathInt, (int)viewF.EType, this.cbAllDS.Checked);

                                    if (fiderPathInt == 1 || fiderPathInt == 2 || fiderPathInt == 3 || fiderPathInt == 4)
                                    {
                                        string mainSource = "";

                                        string date = this.dtSutEnd.Visible ? MainVar.DateToDateFormat(dtSutEnd.Value.Date) : MainVar.DateToDateFormat(dtSutBeg.Value.Date);
                                        string dt = date;
                                        // это не наш метод, чур не трогать ) Меркурию решили просто прописать какой счетчик смотреть
                                        string countNumStr = gn.GetStringNE(@"select val from sp_list 
    where denom = 'TYPESOURCE' and val= (select paramval from t_nodeparam where paramdenom = 'MAINSOURCE' 
and idnode = (select idnode from t_conftree where objref = {0} and typedenom = 'FIDER')
and dateval = ( select max(dateval) from t_nodeparam where paramdenom = 'MAINSOURCE' 
and idnode = (select idnode from t_conftree where objref = {0} and typedenom = 'FIDER') and dateval <= {1}))", point_label, dt);
                                        int countNum = 0;

                                        try
                                        {
                                            // An empty or non-numeric result leaves countNum at 0,
                                            // and the name lookup is skipped.
                                            countNum = int.Parse(countNumStr);
                                        }
                                        catch (Exception)
                                        {
                                        }

                                        if (countNum != 0)
                                        {
                                            mainSource = gn.GetStringNE(@"select name_param from sp_list 
    where denom = 'TYPESOURCE' and val= (select paramval from t_nodeparam where paramdenom = 'MAINSOURCE' 
and idnode = (select idnode from t_conftree where objref = {0} and typedenom = 'FIDER')
and dateval = ( select max(dateval) from t_nodeparam where paramdenom = 'MAINSOURCE' 
and idnode = (select idnode from t_conftree where objref = {0} and typedenom = 'FIDER') and dateval <= {1}))", point_label, dt);
                                            directionName = mainSource == "" ? directionName : directionName + " (" + mainSource + ") " + CommonResource.rbRegular;
                                        }

                                        // When source types exist but no main source name was
                                        // found, the label names the meter instead.
                                        if (gn.GetNumberNE("select count(*) from sp_list  where denom = 'TYPESOURCE' ") > 0 && mainSource == "") directionName = directionName + " (" + CommonResource.cMeter + ") " + CommonResource.rbRegular;
                                    }

                                    // Single quotes are doubled because the name is placed inside
                                    // a SQL string literal: A'B becomes A''B.
                                    Sql = string.Format("SELECT 'Сумма {0}' as namefider, 0 as idfiders, g.dts, g.tms, g.drs, sum(g.val) as val, g.rcode, g.dt, g.ind, g.dr, g.cnt_koef, sum(g.val * koef) as real_val, sum(g.real_val2) as real_val2, sum(g.val * {1}) as val1 FROM ({2}) g {3}", (directionName ?? "").Replace("'", "''"), koef, line, where);
                                }
                            }
                            else
                            {
                                // Group branch: each group becomes one series whose values sum the
                                // member feeders' values times their znak sign from gr_sostav.
                                dt1 = r["namegr"].ToString();
                                idGr = r["idgr"].ToString();
                                string line = string.Format(getSQLMaska(rbTech.Checked, false), minute,
                                    "and " + sqlDt + " and tg.idFiders in (select idFiders from gr_sostav where idgr in (" + idGr + "))", MainVar.GetDbPrefix());
                                string eachLineSQL = "";
                                eachLineSQL = @"select g.dts,g.tms, g.ind, d.NameGR as namefider,sum(g.real_val*znak*1) as real_val,sum(g.val*s.znak*1)*{0} as val1,sum(g.real_val2 * znak * 1) as real_val2,g.dt from ({1}) g, gr_sostav s, gr_descr d WHERE d.idGr=s.idGr and s.idGr in ({2}) and g.idFiders=s.idFiders and g.dr=s.dr and g.val IS NOT NULL group by s.idGr, g.dts,g.tms,d.NameGR,g.dt,g.ind order by dt, g.ind";
                                // Cleared on every group row, so only the last group's tech query,
                                // if built, stays for AddPowerGroupGraf.
                                Sql1 = "";
                                if (!rb60min.Checked && rbTech.Checked)
                                {
                                    minute = GetTechGrafIntervalGr(idGr);
                                    // For rbM with a tech interval other than 30 or 60, a second
                                    // query at 30 minutes with factor 2 is kept in Sql1 for the
                                    // extra power curve; the main query still uses the tech
                                    // interval.
                                    if (rbM.Checked && minute != "30" && minute != "60")
                                    {
                                        line = string.Format(getSQLMaska(false, this.cbUsePred.Checked), "30", "and " + sqlDt + " and tg.idFiders in (select idFiders from gr_sostav where idgr in (" + idGr + "))", MainVar.GetDbPrefix());
                                        Sql1 = string.Format(eachLineSQL, 2, line, idGr);
                                    }
                                    line = string.Format(getSQLMaska(rbTech.Checked, this.cbUsePred.Checked), minute, "and " + sqlDt + " and tg.idFiders in (select idFiders from gr_sostav where idgr in (" + idGr + "))", MainVar.GetDbPrefix());
                                }
                                Sql = string.Format(eachLineSQL, koef, line, idGr);
                                // Pie with a zone chosen: the group query is wrapped to sum values
                                // per zone, so rows become zone slices with their stored colour.
                                if (GetGraphType() == GraphType.Pie && cbZoneSut.SelectedIndex != 0)
                                {
                                    // The month expression depends on the database type: extract
                                    // for ORA, month() for MS, DATE_PART otherwise.
                                    Sql = string.Format("select g.NameFider,z.NameZone,z.color,sum(real_val) as real_val, sum(real_val2) as real_val2, min(g.dt) as dt, min(g.ind) as ind from (" + Sql + ") g, (select v.*,m.idmonth from v_zones v, t_seasonsmonth m where v.idsTree={0} and v.idseason=m.idseason) z where z.idStree={0} and g.ind>=z.StartW and ind<=z.EndW and z.idmonth={1} group by g.NameFider,z.NameZone,z.color", cbZoneSut.SelectedValue, MainVar.cDB_TYPE == "ORA" ? "extract(month from g.dt)" : MainVar.cDB_TYPE == "MS" ? "month(g.dt)" : "DATE_PART('MONTH',g.dt)");
                                }
                            }

                        PointPairList list = new PointPairList();
                        // Point lists are keyed by channel, so every Dr returned by the data query
                        // must be in LDr or the lookup at the add fails.
                        Dictionary<int, PointPairList> dataset = new Dictionary<int, PointPairList>();

                        for (int i = 0; i < LDr.Count; i++)
                        {
                            int dr = LDr[i];
                            dataset.Add(dr, new PointPairList());
                        }
                        int tseans = 0;

                        // An empty Sql skips reading, and the series adds nothing but may still
                        // reach the chart switch below.
                        if (Sql != "" && gn.ExecQry(ds, "grD", Sql))
                        {
                            String dt = "";
                            XDate date0 = 0;
                            // ttt is the interval length in minutes handed to FillingHoles; date0
                            // is shared by reference across all rows of this series.
                            int ttt = int.Parse(minute);
                            foreach (DataRow rr in ds.Tables["grD"].Rows)
                            {
                                // tseans is the number of intervals per hour: 2 by default, 1 for
                                // 60 minutes, 60/t in tech mode; with t 15 it is 4, and power30 is
                                // also 4 under rbM.
                                tseans = 2;
                                int power30 = 1;
                                if (rb30min.Checked && rbM.Checked) power30 = 2;
                                if (rb60min.Checked) tseans = 1;
                               
                                if (rbTech.Checked)
                                {
                                    int t = int.Parse(minute);
                                    if (rbM.Checked)
                                    {
                                        power30 = 60 / t;
                                    }
                                    else
                                    {
                                        power30 = 1;
                                    }
                                    tseans = 60 / t;
                                }
                                // Index to hours: ind 3 with tseans 2 gives 1.5 hours, which
                                // becomes 01:30 below; ind 1 gives 00:30, so points sit at
                                // interval ends.
                                double date1 = double.Parse(rr["ind"].ToString()) / tseans;
                                
                                string val = "";
                                // Value column by option: readings, then values without loss (also
                                // used for tech), then with loss, else the loss itself as real_val
                                // minus real_val2, or empty when either is null.
                                if (rbBeginInt.Checked)
                                {
                                    val = rr["val_pokaz"].ToString();
                                }
                                else if (rbWithoutLoss.Checked || rbTech.Checked)
                                {
                                    val = rr["real_val2"].ToString();
                                }
                                else if (rbWithLoss.Checked)
                                {
                                    val = rr["real_val"].ToString();
                                }
                                else if (rr["real_val"] != DBNull.Value && rr["real_val2"] != DBNull.Value)
                                {
                                    double x = Convert.ToDouble(rr["real_val"]) - Convert.ToDouble(rr["real_val2"]);
                                    val = x.ToString();
                                }
                                else
                                {
                                    val = String.Empty;
                                }

                                // Missing values are plotted as zero and therefore also take part
                                // in the min and max.
                                if (String.IsNullOrEmpty(val))
                                {
                                    val = "0";
                                }

                                // Multiplying by power30 turns an interval amount into an hourly
                                // rate for rbM, and the division below turns kW into thousands
                                // when kW is not chosen.
                                double yVal = double.Parse(val) * power30;
                                if (!rbKW.Checked) yVal = yVal / 1000;

                                if (isGroupSelected() && GetGraphType() == GraphType.Pie && cbZoneSut.SelectedIndex != 0)
                                {
                                    // Zone slices take their colour from the stored ARGB integer
                                    // in the zone row.
                                    Color color = System.Drawing.Color.FromArgb((int)rr["color"]);
                                    color = Lerp(color, Color.Black,0.25f);
                                    myPane.AddPieSlice(yVal, color, Color.WhiteSmoke, 45f, 0, rr["NameZone"].ToString()).LabelType = PieLabelType.Name_Value_Percent;
                                }
                                else
                                {
                                    // Min and max are tracked for every non-slice point, even when
                                    // the graph tab is not shown.
                                    if (maxY < yVal) maxY = yVal;            
                                    if (minY > yVal) minY = yVal;              
                                    if (rr["dt"].ToString() != dt) dt = rr["dt"].ToString();
                                    date1 = date1 * 60;  // Перевод времени к минутам
                                    DateTime d1 = DateTime.Parse(dt);                                       //Инициализация даты
                                    // 90 minutes gives 1 hour and 30 minutes, combined with the
                                    // row's calendar date.
                                    int date1h = (int)(date1 / 60);                                         // Получение кол-ва часов
                                    int date1m = (int)(date1 % 60);                                         // Получение кол-ва минут
                                    date1 = new XDate(d1.Year, d1.Month, d1.Day, date1h, date1m, 0.0d);     // Создание даты-времени для записи в сетку

                                    pwrSumm = pwrSumm + yVal;
                                    // Points are only stored while the graph tab is selected;
                                    // otherwise the lists stay empty and no curve passes the Count
                                    // checks.
                                    if (this.TCSut.SelectedTab == this.tabSutGr)
                                    {
                                        if (isGroupSelected())
                                        {
                                            // Groups fill the single list, and feeders fill the
                                            // list for the row's channel; FillingHoles runs before
                                            // each add with the interval and the current minimum.
                                            FillingHoles(ref date0, ttt, date1, list, minY);
                                            list.Add(date1, yVal);
                                        }
                                        else
                                        {
                                            int id = int.Parse(rr["Dr"].ToString());
                                            FillingHoles(ref date0, ttt, date1, dataset[id], minY);
                                            dataset[id].Add(date1, yVal);
                                        }
                                    }
                                }
                            }
                        }
                        // For zone pies all slices were already added while reading rows, so the
                        // series loop ends after the first group.
                        if (isGroupSelected() && GetGraphType() == GraphType.Pie && cbZoneSut.SelectedIndex != 0)
                        {
                            break;
                        }
                        switch (GetGraphType())
                        {
                            case GraphType.Lines:
                                foreach (PointPairList ppl in dataset.Values)
                                {
                                    // Step mode adds a point one interval before the first with
                                    // the same Y, so the first step starts at its interval start:
                                    // with tseans 2 it is 30 minutes earlier.
                                    if (ppl.Count > 0 && mnGraphLineHisto.Checked)
                                    {
                                        int index = 0;
                                        double x1 = new XDate(new XDate(ppl[0].X).DateTime.AddMinutes(-60 / tseans));
                                        ppl.Insert(index, x1, ppl[0].Y);
                                    }
                                }
                                // For EType 1 with groups, the one group list becomes the curve.
                                if (viewF.EType == 1 && isGroupSelected())
                                {
                                    myPane.AddCurve(dt1, list, GetColor(k), SymbolType.UserDefined);
                                }
                                else
                                {
                                    foreach (var key in dataset.Keys)
                                    {
                                        if (dataset[key].Count > 0)
                                        {
                                            string chItem = "";
                                            // Channels 1 to 4 get the same main-source suffix as
                                            // the sum label above, looked up for point_label as of
                                            // the end or begin date.
                                            if (key > 10000 && this.cbAllDS.Checked)
                                            {
                                                chItem = MainVar.DirectionToStr(key, (int)viewF.EType, this.cbAllDS.Checked);
                                            }
                                            else
                                            {
                                                chItem = MainVar.DirectionToStr(key, (int)viewF.EType, this.cbAllDS.Checked);
                                                if (key == 1 || key == 2 || key == 3 || key == 4)
                                                {
                                                    string date = this.dtSutEnd.Visible ? MainVar.DateToDateFormat(dtSutEnd.Value.Date) : MainVar.DateToDateFormat(dtSutBeg.Value.Date);
                                                    string dt = date;
                                                    // это не наш метод, чур не трогать ) Меркурию решили просто прописать какой счетчик смотреть
                                                    string countNumStr = gn.GetStringNE(@"select val from sp_list 
    where denom = 'TYPESOURCE' and val= (select paramval from t_nodeparam where paramdenom = 'MAINSOURCE' 
and idnode = (select idnode from t_conftree where objref = {0} and typedenom = 'FIDER')
and dateval = ( select max(dateval) from t_nodeparam where paramdenom = 'MAINSOURCE' 
and idnode = (select idnode from t_conftree where objref = {0} and typedenom = 'FIDER') and dateval <= {1}))", point_label, dt);
                                                    int countNum = 0;

                                                    try
                                                    {
                                                        countNum = int.Parse(countNumStr);
                                                    }
                                                    catch (Exception)
                                                    {
                                                    }

                                                    if (countNum != 0)
                                                    {
                                                        string mainSource = "";
                                                        mainSource = gn.GetStringNE(@"select name_param from sp_list 
    where denom = 'TYPESOURCE' and val= (select paramval from t_nodeparam where paramdenom = 'MAINSOURCE' 
and idnode = (select idnode from t_conftree where objref = {0} and typedenom = 'FIDER')
and dateval = ( select max(dateval) from t_nodeparam where paramdenom = 'MAINSOURCE' 
and idnode = (select idnode from t_conftree where objref = {0} and typedenom = 'FIDER') and dateval <= {1}))", point_label, dt);
                                                        chItem = mainSource == "" ? chItem : chItem + " " + mainSource + " " + CommonResource.rbRegular;
                                                    }
                                                }
                                            }

                                            // Curves are named "series (channel)"; all channels of
                                            // one series get colour k here, and the curves are
                                            // coloured again by position further down when there
                                            // are at most 12.
                                            myPane.AddCurve(dt1 + " (" + chItem + ")", dataset[key], GetColor(k), SymbolType.UserDefined);
                                        }
                                    }
                                }
                                break;
                            // Bars increment k for each bar added, which is why the k++ after the
                            // switch is skipped for bars.
                            case GraphType.Bars:
                                if (isGroupSelected())
                                    myPane.AddBar(dt1, list, GetColor(k));
                                else
                                {
                                    foreach (var key in dataset.Keys)
                                    {
                                        if (dataset[key].Count > 0)
                                        {
                                            string chItem = "";
                                            if (key > 10000 && this.cbAllDS.Checked)
                                            {
                                                chItem = MainVar.DirectionToStr(key, (int)viewF.EType, this.cbAllDS.Checked);
                                            }
                                            else
                                            {
                                                chItem = MainVar.DirectionToStr(key, (int)viewF.EType, this.cbAllDS.Checked);
                                                string date = this.dtSutEnd.Visible ? MainVar.DateToDateFormat(dtSutEnd.Value.Date) : MainVar.DateToDateFormat(dtSutBeg.Value.Date);
                                                string dt = date;
                                                if (key == 1 || key == 2 || key == 3 || key == 4)
                                                {
                                                    date = this.dtSutEnd.Visible ? MainVar.DateToDateFormat(dtSutEnd.Value.Date) : MainVar.DateToDateFormat(dtSutBeg.Value.Date);
                                                    dt = date;
                                                    // это не наш метод, чур не трогать ) Меркурию решили просто прописать какой счетчик смотреть
                                                    string countNumStr = gn.GetStringNE(@"select val from sp_list 
    where denom = 'TYPESOURCE' and val= (select paramval from t_nodeparam where paramdenom = 'MAINSOURCE' 
and idnode = (select idnode from t_conftree where objref = {0} and typedenom = 'FIDER')
and dateval = ( select max(dateval) from t_nodeparam where paramdenom = 'MAINSOURCE' 
and idnode = (select idnode from t_conftree where objref = {0} and typedenom = 'FIDER') and dateval <= {1}))", point_label, dt);
                                                    int countNum = 0;

                                                    try
                                                    {
                                                        countNum = int.Parse(countNumStr);
                                                    }
                                                    catch (Exception)
                                                    {
                                                    }

                                                    if (countNum != 0)
                                                    {
                                                        string mainSource = "";
                                                        mainSource = gn.GetStringNE(@"select name_param from sp_list 
    where denom = 'TYPESOURCE' and val= (select paramval from t_nodeparam where paramdenom = 'MAINSOURCE' 
and idnode = (select idnode from t_conftree where objref = {0} and typedenom = 'FIDER')
and dateval = ( select max(dateval) from t_nodeparam where paramdenom = 'MAINSOURCE' 
and idnode = (select idnode from t_conftree where objref = {0} and typedenom = 'FIDER') and dateval <= {1}))", point_label, dt);
                                                        chItem = mainSource == "" ? chItem : chItem + " " + mainSource + " " + CommonResource.rbRegular;
                                                    }
                                                }                                            
                                            }

                                            // GetColor(k++) gives each channel bar of a series its
                                            // own colour.
                                            myPane.AddBar(dt1 + " (" + chItem + ")", dataset[key], GetColor(k++));
                                        }
                                    }
                                }
                                break;
                            case GraphType.Pie:
                                // One slice per series, with the total summed while reading rows;
                                // reset so the next series starts from zero.
                                myPane.AddPieSlice(pwrSumm, GetColor(k), Color.WhiteSmoke, 45f, 0, dt1).LabelType = PieLabelType.Name_Value_Percent;
                                pwrSumm = 0;
                                break;
                        }
                        if (GetGraphType() != GraphType.Bars)
                            k++;
                    }
                }
                // Y scale from tracked points: min=max=50 gives 45 to 55; min 0, max 100 gives 0
                // to 110; min 20, max 120 gives 10 to 130; no points leaves minY at MaxValue and
                // gives 0 to 1.
                switch (GetGraphType())
                {
                    case GraphType.Lines:
                        if (minY == maxY && minY != 0)
                        {
                            myPane.YAxis.Scale.Min = maxY > 0 ? maxY - maxY / 10 : maxY + maxY / 10;
                            myPane.YAxis.Scale.Max = maxY > 0 ? maxY + maxY / 10 : maxY - maxY / 10;
                        }
                        else
                            if (minY == 0 && maxY == 0 || minY == Double.MaxValue)
                        {
                            myPane.YAxis.Scale.Max = 1;
                        }
                        else
                        {
                            myPane.YAxis.Scale.Min = (minY == 0 && maxY > 0 ? 0 : minY - (maxY - minY) / 10);
                            myPane.YAxis.Scale.Max = (maxY == 0 && minY < 0 ? 0 : maxY + (maxY - minY) / 10);
                        }
                        myPane.YAxis.MajorGrid.IsVisible = true;
                        myPane.YAxis.MinorGrid.IsVisible = true;
                        // Up to 12 curves are coloured in order and the legend follows the "show"
                        // tag of tsbLegend; above 12 the legend is hidden, and the button's
                        // checked state always mirrors the legend's hidden state.
                        if (myPane.CurveList.Count <= 12)
                        {
                            int i = 0;
                            foreach (LineItem cur in myPane.CurveList)
                            {
                                cur.Color = GetColor(i++);
                                if (cur.Points.Count != 1)
                                {
                                    cur.Symbol.Type = SymbolType.UserDefined;
                                }
                            }
                            if (tsbLegend.Tag != null)
                            {
                                zedGrSut.GraphPane.Legend.IsVisible = tsbLegend.Tag.ToString() == "show";
                                tsbLegend.Checked = !zedGrSut.GraphPane.Legend.IsVisible;
                            }
                        }
                        else
                        {
                            zedGrSut.GraphPane.Legend.IsVisible = false;
                            tsbLegend.Checked = !zedGrSut.GraphPane.Legend.IsVisible;
                        }
                        // Считывается инфа по зонами из верхнего выпадающего списка, чтобы вывести только те диапазоны в которых растет и падает мощность энергии
                        String point = cbZoneSut.SelectedValue.ToString();
                        // Если есть группы и всего 1 шт. были выбраны ИЛИ есть счетчики и всего 1 шт. был выбран, то запускается расчет мощности за каждый день выборки
                        if (isGroupSelected() && selGroups != "-1" && !selGroups.Contains(",") || !isGroupSelected() && selFiders != "-1" && !selFiders.Contains(","))
                        {
                            // For rbM with a zone chosen, each day in the range may widen eMax and
                            // eMin, and the axis then gets a 20% margin: eMax 200 gives a maximum
                            // of 240.
                            if (rbM.Checked && point != "-1")
                            {
                                double eMax = myPane.YAxis.Scale.Max;
                                double eMin = myPane.YAxis.Scale.Min;
                                // For a group the id is the last group row read; for a feeder it
                                // is the last point_label set in the loop.
                                int pointID = isGroupSelected() ? int.Parse(idGr) : int.Parse(point_label);
                                for (DateTime currentDate = GetDtBeg().Date; currentDate <= GetDtEnd().Date; currentDate = currentDate.AddDays(1))
                                {
                                    if (CheckLastPower30Value(isGroupSelected(), pointID, currentDate.Date,ref myPane, ref eMax, ref eMin) && eMax + eMin > 0)
                                    {
                                        if (myPane.YAxis.Scale.Max <= eMax) myPane.YAxis.Scale.Max = eMax + eMax / 5;
                                        if (myPane.YAxis.Scale.Min > eMin) myPane.YAxis.Scale.Min = eMin - eMin / 5;
                                    }
                                }
                                // The extra group power curve is drawn only when the tech branch
                                // built Sql1 for a non-standard interval.
                                if (rbTech.Checked
                                    && Sql1 != "")
                                {
                                    AddPowerGroupGraf(myPane, ref eMax, ref eMin);
                                    if (myPane.YAxis.Scale.Max <= eMax) myPane.YAxis.Scale.Max = eMax + eMax / 5;
                                    if (myPane.YAxis.Scale.Min > eMin) myPane.YAxis.Scale.Min = eMin - eMin / 5;
                                }
                            }
                        }
                        break;
                    case GraphType.Bars:
                        if (minY == maxY && minY != 0)
                        {
                            myPane.YAxis.Scale.Min = maxY > 0 ? maxY - maxY / 10 : maxY + maxY / 10;
                            myPane.YAxis.Scale.Max = maxY > 0 ? maxY + maxY / 10 : maxY - maxY / 10;
                        }
                        else
                            if (minY == 0 && maxY == 0 || minY == Double.MaxValue)
                        {
                            myPane.YAxis.Scale.Max = 1;
                        }
                        else
                        {
                            myPane.YAxis.Scale.Min = (minY == 0 && maxY > 0 ? 0 : minY - (maxY - minY) / 10);
                            myPane.YAxis.Scale.Max = (maxY == 0 && minY < 0 ? 0 : maxY + (maxY - minY) / 10);
                        }
                        myPane.YAxis.MajorGrid.IsVisible = true;
                        myPane.YAxis.MinorGrid.IsVisible = true;
                        break;
                    case GraphType.Pie:
                        myPane.YAxis.MajorGrid.IsVisible = false;
                        myPane.YAxis.MinorGrid.IsVisible = false;
                        break;
                }
                // Chart area and outer pane get diagonal gradient fills.
                myPane.Chart.Fill = new Fill(Color.White, Color.LightGoldenrodYellow, 45.0f);
                myPane.Fill = new Fill(Color.White, Color.FromArgb(220, 220, 255), 45.0f);

                ScaleFromZero(zgc, btFromZero, false, false);

                // AxisChange follows all scale changes so the control recomputes axes before the
                // zone recalculation, the settings check and the final Refresh.
                zgc.AxisChange();
                cbZoneSutRecalc(zedGrSut);
                GraphSettingsRechecking(zgc);

                zgc.Refresh();
            }
        }
    }
}
