/*
 * Builds the daily table of this form for the selected fiders or groups. It composes SQL that
 * merges interval records into rows of a chosen length per day, runs it, and spreads the result
 * over three DataGridViews: gridSutHeaders and gridSutHeaders2 are stacked header strips above
 * gridSut, which holds one row per interval and one column per node, channel and date. Column
 * names are keys such as idnode_dr_date, with optional "_v", "_p" or "_h" suffixes, and the fill,
 * 25th-hour and totals steps find cells by rebuilding the same keys from result rows. Results pass
 * through the ds tables "tblResult", "tblSumPlus", "tblAutoread" and "tblH25". Columns must exist
 * before any cell is addressed, and the totals rows come last.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace ARM
{
  public partial class fViewDailyGr : fBaseViewForm
  {
      /// <summary>
      /// Several early returns come after the grids are cleared and leave them empty: an empty node
      /// list, a "-1" group selection, a failed or empty result query, and mixed grinterval values
      /// in tech mode. Declining the record-count warning returns before anything is cleared.
      /// </summary>
      public override void RefreshTextData()
        {
            // strDr is a comma list of channel numbers that goes into SQL as the "dr IN (...)"
            // list. When cbAllDS is checked every piece goes through Int32.Parse, so each piece
            // must then be an integer.
            strDr = clcDr.GetChannelsStr;
            getAllFiderStr();
            int multiplier;
            int interval;
            List<FiderNameSortNum> fiders = new List<FiderNameSortNum>();
            List<int> drs = new List<int>();
            Dictionary<int, string> selLks;

            // With cbAllDS, each TYPESOURCE val from sp_list is added as an offset to each
            // requested channel and the sums are appended. Example: strDr "1,2" with vals 100 and
            // 200 gives "1,2,101,102,201,202". The string Contains check stops a sum that is
            // already in the list from being added twice.
            if (cbAllDS.Checked)
            {
                List<int> lsDrs = new List<int>();
                List<string> lsStrDrs = new List<string>();

                lsDrs = strDr.Split(',').Select(x => Int32.Parse(x)).ToList();
                // lsStrDrs starts with the original pieces, so the requested channels stay first
                // and in their order in the rebuilt list.
                lsStrDrs = strDr.Split(',').Select(x => x).ToList();

                // The offsets come from the TYPESOURCE rows of sp_list, read back from ds as
                // "tblDRall".
                gn.ExecQry(ds, "tblDRall", "select val, name_param from sp_list where denom = 'TYPESOURCE' ");

                foreach (DataRow d in ds.Tables["tblDRall"].Rows)
                {
                    foreach (int dr in lsDrs)
                    {
                        // d[0] is val, the first selected column. It is read as text and parsed,
                        // so a val that is not a number throws here.
                        int newDr = Int32.Parse(d[0].ToString()) + dr;
                        if (!lsStrDrs.Contains(newDr.ToString()))
                        {
                            lsStrDrs.Add(newDr.ToString());
                        }
                    }
                }

                // The rebuilt list replaces strDr, so the record-count check and every later "dr
                // IN" filter see the widened set.
                if (lsStrDrs.Any())
                    strDr = String.Join(",", lsStrDrs.ToArray());
            }

            // When viewF.getRecCount reaches viewF.globalC the user must confirm. No is the
            // default button, and any answer other than Yes returns before the grids are touched,
            // so the previous table stays on screen.
            if (viewF.getRecCount(selFidersAll, strDr, dtSutBeg.Value, dtSutEnd.Value) >= viewF.globalC) {
                if (MessageBox.Show(ARM.Properties.CommonResource.msgGlobalCount, ARM.Properties.CommonResource.mAttention,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
            }

            // panLoss is hidden in tech and rbBeginInt modes. panPred and panLegend are laid out
            // in a chain: each sits 3 pixels right of the panel before it, or takes that panel's
            // left edge when the panel is hidden.
            panLoss.Visible = viewF.IsFidersWithLoss && (!rbTech.Checked && !rbBeginInt.Checked);
            panPred.Left = panLoss.Visible ? panLoss.Left + panLoss.Width + 3 : panLoss.Left;
            panLegend.Left = panPred.Visible ? panPred.Left + panPred.Width + 3 : panPred.Left;

            // When panLoss is hidden, rbWithoutLoss is forced, so the fill step reads real_val2.
            // That is the only value column the tech query yields; it has no real_val or loss.
            // Otherwise Config.Instance.DailyGrPanLossRb picks the button: 0 gives rbWithoutLoss,
            // 1 gives rbWithLoss, and any other value gives rbLoss.
            if (!panLoss.Visible)
                rbWithoutLoss.Checked = true;
            else
                (Config.Instance.DailyGrPanLossRb == 0 ? rbWithoutLoss : Config.Instance.DailyGrPanLossRb == 1 ? rbWithLoss : rbLoss).Checked = true;

            if (Config.Instance.saveWins)
            {
                // The handlers are detached while MainVar.useMW checks rbMW or rbKW, so this
                // programmatic change does not raise rbM_CheckedChanged. They are attached again
                // right after.
                rbKW.CheckedChanged -= new EventHandler(rbM_CheckedChanged);
                rbMW.CheckedChanged -= new EventHandler(rbM_CheckedChanged);
                (MainVar.useMW ? rbMW : rbKW).Checked = true;
                rbKW.CheckedChanged += new System.EventHandler(rbM_CheckedChanged);
                rbMW.CheckedChanged += new System.EventHandler(rbM_CheckedChanged);
            }
            // The SQL divides values by multiplier, so with MainVar.useMW a sum of 2500 shows as
            // 2.5. The percent step later multiplies by it again.
            multiplier = (MainVar.useMW ? 1000 : 1);
            // interval is stmTime in minutes, e.g. 01:30 gives 90. It shifts the SutType 5 window
            // and the start time of the first table row.
            interval = stmTime.Value.Hours * 60 + stmTime.Value.Minutes;
            // selLks maps a fider id to a text that replaces the GetFiderPath result in that
            // fider's header column.
            selLks = selLinks;
            LoadZone(cbZoneSut.ComboBox, false);

            // All columns are rebuilt from scratch on each refresh. With AutoGenerateColumns off,
            // gridSut gets only the columns added below, and the fill step looks cells up by those
            // column names.
            gridSutHeaders.Rows.Clear();
            gridSutHeaders.Columns.Clear();

            gridSutHeaders2.Rows.Clear();
            gridSutHeaders2.Columns.Clear();
            gridSut.AutoGenerateColumns = false;
            gridSut.Rows.Clear();
            gridSut.Columns.Clear();

            // gridSutHeaders2 is shown one row high only with cbUsePred. Its date columns are
            // still created when it is hidden, and it is hidden again for groups.
            if (cbUsePred.Checked)
            {
                gridSutHeaders2.Visible = true;
                gridSutHeaders2.Height = gridSutHeaders2.RowTemplate.Height;
            }
            else
            {
                gridSutHeaders2.Visible = false;
            }

            // For fiders the strip height is grdHeadersRowHeight times 1 in IsCalcData mode or 2
            // otherwise, plus one more row when ShowFiderPath is on, because the path texts appear
            // in its column header row.
            if (isGroupSelected())
            {
                gridSutHeaders.Height = grdHeadersRowHeight;
            }
            else
            {
                gridSutHeaders.Height = Config.Instance.ShowFiderPath ? grdHeadersRowHeight * (viewF.IsCalcData ? 2 : 3) : grdHeadersRowHeight * (viewF.IsCalcData ? 1 : 2);
            }

            gridSutHeaders.DefaultCellStyle.Alignment = gridSutHeaders.ColumnHeadersDefaultCellStyle.Alignment = gridSut.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            gridSutHeaders.DefaultCellStyle.BackColor = gridSutHeaders.DefaultCellStyle.SelectionBackColor = Color.AliceBlue;
            gridSutHeaders2.DefaultCellStyle.Alignment = gridSutHeaders2.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            gridSutHeaders2.DefaultCellStyle.BackColor = gridSutHeaders2.DefaultCellStyle.SelectionBackColor = Color.AliceBlue;

            gridSut.AllowUserToResizeRows = gridSutHeaders.AllowUserToResizeRows = gridSutHeaders2.AllowUserToResizeRows = false; 
            string str, str_postfix, fiderStr;
            // Two date filters on dt: str is open at the end and str_postfix is open at the start.
            // For 1 March alone, str keeps dt>=1 Mar and dt<2 Mar, while str_postfix keeps dt>1
            // Mar and dt<=2 Mar. The autoread step below uses str_postfix to take in the reading
            // at the closing midnight.
            str = "dt>=" + MainVar.DateToDateFormat(dtSutBeg.Value.Date) + (" and dt<") + MainVar.DateToDateFormat(dtSutEnd.Value.Date.AddDays(1.0));
            str_postfix = "dt>" + MainVar.DateToDateFormat(dtSutBeg.Value.Date) + (" and dt<=") + MainVar.DateToDateFormat(dtSutEnd.Value.Date.AddDays(1.0));
            // Days are counted inclusively, so 1 to 3 March gives 3. With cbUsePred for fiders,
            // each date has a value column and a cForecast column, hence the doubling. The width
            // split below shares each header column among datesCount gridSut columns.
            datesCount = (dtSutEnd.Value.Date - dtSutBeg.Value.Date).Days + 1;
            
            if (cbUsePred.Checked && !isGroupSelected())
            {
                datesCount *= 2;
            }

            // SutType 4 takes an arbitrary set of days: each day becomes its own bracketed range
            // joined by "or". The column count becomes the set size, doubled with a forecast as above.
            if (SutType == 4)
            {
                str = "(";
                str_postfix = "(";
                // sep is empty before the first day, so the condition opens without " or ".
                string sep = string.Empty;
                foreach (DateTime d in dateSet)
                {
                    str += sep + "(" + "dt>=" + MainVar.DateToDateFormat(d.Date) + (" and dt<") + MainVar.DateToDateFormat(d.AddDays(1.0)) + ")";
                    str_postfix += sep + "(" + "dt>" + MainVar.DateToDateFormat(d.Date) + (" and dt<=") + MainVar.DateToDateFormat(d.AddDays(1.0)) + ")";
                    sep = " or ";
                }
                str += ")";
                str_postfix += ")";
                datesCount = cbUsePred.Checked && !isGroupSelected() ? dateSet.Count * 2 : dateSet.Count;
            }
            else if (SutType == 5)
            {
                // SutType 5 uses one 24-hour window that starts interval minutes into dtSutBeg.
                // With interval 90 it runs from 01:30 to 01:30 the next day. dtSutEnd plays no
                // part in these filters.
                str = String.Format("dt >= {0} AND dt < {1}", MainVar.DateToDateTimeFormat(dtSutBeg.Value.Date.AddMinutes(interval)), MainVar.DateToDateTimeFormat(dtSutBeg.Value.Date.AddDays(1).AddMinutes(interval)));
                str_postfix = String.Format("dt > {0} AND dt <= {1}", MainVar.DateToDateTimeFormat(dtSutBeg.Value.Date.AddMinutes(interval)), MainVar.DateToDateTimeFormat(dtSutBeg.Value.Date.AddDays(1).AddMinutes(interval)));
            }

            // These are the defaults for 30-minute rows. interval24_str is the factor applied to
            // real_val2 in the outer query, and interval24_SetTime is the row length in minutes.
            // Both are spliced into the SQL as text.
            string interval24_str = "1";
            string interval24_SetTime = "30";

            fiderStr = "";
            // For each selected tree node, its list from viewF.GetSelectedFiderLinkNodes and then
            // its own Name are appended, each preceded by a comma.
            foreach (MWControls.MWTreeNodeWrapper w in viewF.TreeFider.SelNodes.Values)
            {
                TreeNode n = w.Node;
                fiderStr += "," + viewF.GetSelectedFiderLinkNodes(n) + "," + n.Name;
            }
            try
            {
                // Substring(1) drops the leading comma. On an empty string it throws, and the
                // catch leaves fiderStr empty; the check below turns that into a return.
                fiderStr = fiderStr.Substring(1);
            }
            catch (Exception)
            {
            }

            List<string> lsFiders = new List<string>();
            // Distinct removes node ids repeated across selections. The joined list fills the
            // "idnode in (...)" filters of the outer queries.
            lsFiders = fiderStr.Split(',').Select(x => x).Distinct().ToList();
            fiderStr = String.Join(",", lsFiders.ToArray());
                
            // Returning here leaves the grids cleared above without columns or rows.
            if (fiderStr == "")
            {
                return;
            }

            // With rbM and 30-minute rows, real_val2 is multiplied by cnt_koef * 2. cnt_koef is
            // (row minutes / 30) divided by the bucket's record count, so a bucket with its one
            // 30-minute record gets (30/30)/1 = 1 and a factor of 2.
            if (rbM.Checked && rb30min.Checked) {
                interval24_str = "cnt_koef * 2";
            }

            // For 60-minute rows with rbM the factor is cnt_koef alone. A bucket with both
            // 30-minute records gives (60/30)/2 = 1; a bucket with only one record gives 2.
            if (rb60min.Checked)
            {
                interval24_SetTime = "60";
                if (rbM.Checked)
                    interval24_str = "cnt_koef";
            }
            else if (rbTech.Checked)
            {
                if (!isGroupSelected())
                {
                    // GetTechGrafInterval, or GetTechGrafIntervalGr for groups, supplies the tech
                    // row length. It must be an integer string, because int.Parse and the per-hour
                    // division use it; with 15, perHour is 60 / 15 = 4.
                    interval24_SetTime = GetTechGrafInterval(selFiders, dtSutEnd.Value);
                }
                else
                {
                    interval24_SetTime = GetTechGrafIntervalGr(selGroups);
                }

                if (rbM.Checked)
                {
                    int perHour = 60 / int.Parse(interval24_SetTime);
                    interval24_str = perHour.ToString();
                }
                interval24_SetTime = interval24_SetTime + ".0";
            }

            // sql24h merges source records into buckets of interval24_SetTime minutes per fider,
            // channel and date. In tech mode, grinterval-minute records come from v_tech_gr.
            // Otherwise 30-minute records come from d_gr30: with 60-minute rows, ind 3 and 4 share
            // key (ind-1)/2 = 1 and yield bucket ind 3/2 + 1 = 2. {4} restricts to the selection,
            // {5} drops h25 rows when Show25h is on, {6} adds trunc on Oracle, and {7} supplies
            // dts.
            string sql24h = rbTech.Checked ? string.Format(@"
SELECT {7} dts, {0}fIntervalToStr((max(ind - 1) / (cast({1} as integer) / grinterval) + 1), cast({1} as integer)) as tms, namefider, tg.idfiders, koef,
	sum(val * koef) as real_val2, max(rcode) as rcode, min(dt) as dt, {6}(cast((max(ind - 1) / ({1} / grinterval) + 1)  as integer)) as ind, dr, ({1} / grinterval) / count(*) as cnt_koef,
	grinterval, cast(round(min(val_pokaz), 6) as float) as val_pokaz, max(tf.etype) as etype, sum(val) as val
FROM v_tech_gr tg
LEFT JOIN (SELECT etype, idfiders FROM t_fiders) tf ON (tf.idfiders = tg.idfiders)
WHERE grinterval <= {1} AND {2}{4}{5}
GROUP BY tg.idfiders, namefider, {7}, dr, koef, grinterval, {6}((ind - 1) / ({1} / grinterval))", MainVar.FuncPrefix, interval24_SetTime, str, "",
                !isGroupSelected() ? string.Format(" AND tg.idfiders IN ({0}) AND dr IN ({1})", selFidersAll, strDr): string.Format(" AND tg.idfiders IN (select idFiders from gr_sostav where idgr IN ({0}))", selGroups),
                Config.Instance.Show25h ? " AND h25 = 0" : String.Empty,
                MainVar.cDB_TYPE == "ORA" ? "trunc" : string.Empty,
                MainVar.DbDateToDbDateStr("dt")) :
                string.Format(@"
SELECT {7} dts, {0}fIntervalToStr((max(ind - 1) / (cast({1} as integer) / 30) + 1), cast({1} as integer)) as tms, tf.namefider, 1.0 as koef,
	sum(real_val) as real_val, sum(real_val2) as real_val2, sum(real_val - real_val2) as loss, max(rcode) as rcode, tg.idfiders, min(dt) as dt,
	{6}(cast((max(ind - 1) / ({1} / 30) + 1) as integer))  as ind, dr, ({1:G} / 30) / count(*) as cnt_koef, min(val_pokaz) as val_pokaz, max(tf.etype) as etype, sum(val) as val{8}
FROM d_gr30 tg, t_fiders tf
WHERE tg.idfiders = tf.idfiders AND {2}{4}{5}
GROUP BY tg.idfiders, namefider, {7}, dr, {6}((ind - 1) / ({1} / 30))", MainVar.FuncPrefix, interval24_SetTime, str, "",
     !isGroupSelected() ? string.Format(" AND tg.idfiders IN ({0}) AND dr IN ({1})", selFidersAll, strDr) : string.Format(" AND tg.idfiders IN (SELECT idfiders FROM gr_sostav WHERE idgr IN ({0}))", selGroups),
     Config.Instance.Show25h ? " AND h25 = 0" : string.Empty,
     MainVar.cDB_TYPE == "ORA" ? "trunc" : string.Empty,
     MainVar.DbDateToDbDateStr("dt"),
     cbUsePred.Checked ? (MainVar.cDB_TYPE == "MS" ? string.Format(", sum(tg.pr_val)/{0} as pr_val ", multiplier) : string.Format(", sum(tg.pr_val)/{0} as pr_val ", multiplier)) : "" );

            // res receives the outer query, which wraps sql24h for fiders or for groups.
            string res = string.Empty;

            if (!isGroupSelected())
            {
                // The fider query multiplies real_val2 (and, outside tech mode, real_val) by
                // interval24_str, rounds to 6 places and divides by multiplier; loss is only
                // divided. LINK nodes take their nodename. A v_zones row for tree
                // cbZoneSut.SelectedValue and g.dt's month adds its color. With 60-minute rows,
                // startw 3 and endw 4 give (3-1)*30/60 = 1 and 4*30/60 = 2, so only ind 2 matches.
                res =
String.Format(@"
SELECT dts, g.tms, case when (ct.typedenom = 'LINK') then ct.nodename else g.namefider end as namefider, 
{0}/{6} as real_val2, g.idfiders, g.dt, g.ind, g.dr, g.cnt_koef, g.rcode, g.val_pokaz / {6} as val_pokaz, val/{6} as val, z.color,  ct.sortnum, etype{1}, ct.idnode, z.idstree{9}
FROM
(
{2}
) g
LEFT JOIN
(
    SELECT v.*, m.idmonth
    FROM v_zones v, t_seasonsmonth m
    WHERE v.idsTree = {3} AND v.idseason = m.idseason
) z
ON
(
    (g.ind - 1) >= (z.startw - 1) * 30 / {4} AND (g.ind-1) < z.endw *30/{4} AND z.idmonth = {5}
)
LEFT JOIN
(
	SELECT sortnum, objref, idnode, typedenom, nodename
	FROM t_conftree
	WHERE typedenom = 'FIDER' OR typedenom = 'CALCDATA' OR typedenom = 'LINK'
) ct
ON
(
	g.idfiders = ct.objref
)
where idnode in ({10})
ORDER BY tms
",
 MainVar.cDB_TYPE == "MS" ? string.Format("cast(str(g.real_val2 * {0}, 15, 6) as float)", interval24_str) : string.Format("cast(round(g.real_val2 * {0} , 6) as float)", interval24_str),
 rbTech.Checked ? string.Format(", grinterval") : string.Format(", {0} / {1} as real_val, g.loss / {1} as loss", MainVar.cDB_TYPE == "MS" ? string.Format("cast(str(g.real_val * {0}, 15, 6) as float)", interval24_str) : string.Format("cast(round(g.real_val * {0} , 6) as float)", interval24_str), multiplier),
 sql24h,
 cbZoneSut.SelectedValue,
 interval24_SetTime,
 MainVar.cDB_TYPE == "ORA" ? "extract(month from g.dt)" : (MainVar.cDB_TYPE == "MS" ? "month(g.dt)" : "DATE_PART('MONTH', g.dt)"),
 multiplier,
 MainVar.DateToDateFormat(dtSutBeg.Value.Date),
 MainVar.FuncPrefix,
 cbUsePred.Checked ? ", g.pr_val " : "",
 fiderStr);
            }
            else
            {
                // A group selection of "-1" unbinds gridSut and returns, leaving the grids
                // cleared.
                if (selGroups == "-1")
                {
                    gridSut.DataMember = "";
                    gridSut.DataSource = null;
                    return;
                }

                string grStr = selGroups;

                // For groups, each member's bucket is multiplied by its znak from gr_sostav,
                // matched on both idfiders and dr, and summed per group, date and ind. The zone
                // window is written another way but scales the same: with 60-minute rows, startw 3
                // and endw 4 give (g.ind - 1) >= 1 and g.ind <= 2, again ind 2.
                res = String.Format(@"
SELECT g.dts, g.tms, g.ind, {0} / {8} as real_val2, min(g.dt) as dt, d.idgr, d.namegr, z.color{1}, max(rcode) as rcode
FROM
(
	{2}
) g
LEFT JOIN
(
	SELECT v.*, m.idmonth
	FROM v_zones v, t_seasonsmonth m
	WHERE v.idsTree = {3} AND v.idseason = m.idseason
) z
ON ((g.ind - 1) >= (z.startw - 1) / ({4} / 30) AND g.ind <= z.endw / ({4} / 30) AND z.idmonth = {5}
), gr_sostav s, gr_descr d
WHERE d.idgr = s.idgr AND s.idgr IN ({6}) AND g.idfiders = s.idfiders AND g.dr = s.dr
GROUP BY g.dts, g.tms, d.idgr, d.namegr, g.ind, z.color{7}",
                MainVar.cDB_TYPE == "MS" ? string.Format("cast(str(sum(g.real_val2 * znak * 1 * {0}), 15, 6) as float)", interval24_str) : string.Format("cast(round(sum(g.real_val2 * znak * 1 * {0}) , 6) as float)", interval24_str),
                rbTech.Checked ? ", grinterval" : string.Format(", sum(g.real_val * znak * 1 * {0}) / {1} as real_val, sum(g.loss) / {1} as loss", interval24_str, multiplier),
                sql24h,
                cbZoneSut.SelectedValue,
                interval24_SetTime,
                MainVar.cDB_TYPE == "ORA" ? "extract(month from g.dt)" : (MainVar.cDB_TYPE == "MS" ? "month(g.dt)" : "DATE_PART('MONTH', g.dt)"),
                grStr,
                rbTech.Checked ? ", grinterval" : string.Empty,
                multiplier);

                // выборка плюса для получения  процентов
                if (rbPercent.Checked)
                {
                    // tblSumPlus holds, per group, date and bucket, the sum of real_val over
                    // members with znak = 1. It uses the same bucket formula as sql24h, so the
                    // percent step can match rows by idgr, dts and ind. These sums are not divided
                    // by multiplier.
                    string resSumPlus = string.Format(@"
SELECT idgr, sum(real_val) as sumplus, {3} as dts, max(ind - 1) / ({0} / 30) + 1 as ind
FROM d_gr30 tg, gr_sostav s
WHERE {1} AND tg.idfiders IN (SELECT idfiders FROM gr_sostav WHERE idgr = s.idgr) AND s.idgr IN ({2}) AND s.idfiders = tg.idfiders AND s.dr = tg.dr AND znak = 1
GROUP BY idgr, {3}, ((ind - 1) / ({0} / 30))",
                                              interval24_SetTime,
                                              str,
                                              selGroups,
                                              MainVar.DbDateToDbDateStr("dt")
                                             );
                    gn.ExecQry(ds, "tblSumPlus", resSumPlus);

                }
            }

            // If ExecQry returns false, or tblResult has no rows, the refresh ends with empty
            // grids.
            if (gn.ExecQry(ds, "tblResult", res))
            {
                if (ds.Tables["tblResult"].Rows.Count == 0)
                    return;
                // In tech mode every row must share one grinterval. When Max and Min differ the
                // refresh stops, and the mDiffIntCountErr message appears only when selFidersAll
                // lists more than one fider.
                if (rbTech.Checked) {
                    object max = ds.Tables["tblResult"].Compute("Max(grinterval)", string.Empty);// как правило MAX и MIN одинаковы, т.к. выводится один фидер (прибор)
                    object min = ds.Tables["tblResult"].Compute("Min(grinterval)", string.Empty);
                    if (max!=DBNull.Value && min != DBNull.Value && max.ToString()!=min.ToString())
                    {
                        if (selFidersAll.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Length>1)
                        {
                            Err.ShowError(ARM.Properties.CommonResource.mAttention,
                                ARM.Properties.CommonResource.mDiffIntCountErr);
                        }
                        return;
                    }
                }


                // fiders and drs are rebuilt from this result; groupsDict is filled only for
                // groups.
                fiders = new List<FiderNameSortNum>();
                drs = new List<int>();
                Dictionary<int, string> groupsDict = new Dictionary<int, string>();

                // The frozen "tms" column is created on all three grids so the time labels line up
                // while data columns scroll. gridSutHeaders shows its column header row only for
                // fiders with ShowFiderPath, because that row holds the paths.
                gridSutHeaders.Columns.Add("tms", ARM.Properties.CommonResource.cPath);
                gridSutHeaders.Columns["tms"].SortMode = DataGridViewColumnSortMode.NotSortable;
                gridSutHeaders.Columns["tms"].Width = rbM.Checked ? 125 : 105;
                gridSutHeaders.Columns["tms"].Resizable = DataGridViewTriState.False;
                gridSutHeaders.ColumnHeadersVisible = !isGroupSelected() && Config.Instance.ShowFiderPath;
                gridSutHeaders2.Columns.Add("tms", ARM.Properties.CommonResource.cDate);
                gridSutHeaders2.Columns["tms"].SortMode = DataGridViewColumnSortMode.NotSortable;
                gridSutHeaders2.Columns["tms"].Width = rbM.Checked ? 125 : 105;
                gridSutHeaders2.Columns["tms"].Resizable = DataGridViewTriState.False;
                // gridSut's "tms" title is lblTime with cbUsePred, where gridSutHeaders2 carries
                // the dates, and lblTimeSlashData without it.
                if (!cbUsePred.Checked)
                {
                    gridSut.Columns.Add("tms", ARM.Properties.CommonResource.lblTimeSlashData);
                }
                else
                {
                    gridSut.Columns.Add("tms", ARM.Properties.CommonResource.lblTime);
                }
                
                gridSut.Columns["tms"].Width = gridSutHeaders.Columns["tms"].Width;
                gridSut.Columns["tms"].Frozen = gridSutHeaders.Columns["tms"].Frozen = gridSutHeaders2.Columns["tms"].Frozen = true;
                gridSut.Columns["tms"].DefaultCellStyle.BackColor = Color.AliceBlue;
                gridSut.Columns["tms"].SortMode = DataGridViewColumnSortMode.NotSortable;

                if (!isGroupSelected())
                {
                    // drs lists the channels present in the result, distinct and ascending, not
                    // the requested ones. A channel with no data therefore gets no columns.
                    var kvp = ds.Tables["tblResult"].Rows.Cast<DataRow>();

                    drs =
                        (from r in kvp
                         select Convert.ToInt32(r["dr"])).Distinct().OrderBy(dr => dr).ToList();

                    try
                    {
                        // One entry is made per idnode, from the first row of each, sorted by
                        // sortnum. If any conversion throws, the catch rebuilds the list grouped
                        // by idfiders and passes idfiders as the idnode, so column keys then carry
                        // fider ids.
                        fiders = 
                            (from r in (from r1 in kvp
                                        group r1 by Convert.ToInt32(r1["idnode"]) into gr select gr.First())
                             select new FiderNameSortNum(Convert.ToInt32(r["idfiders"]), r["namefider"].ToString(), Convert.ToInt64(r["sortnum"]), Convert.ToByte(r["etype"]), Convert.ToInt32(r["idnode"])) into fs  
                             orderby fs.sortNum
                             select fs).ToList();
                    }
                    catch (Exception)
                    {
                        fiders =
                            (from r in (from r1 in kvp
                                        group r1 by Convert.ToInt32(r1["idfiders"]) into gr select gr.First())
                             select new FiderNameSortNum(Convert.ToInt32(r["idfiders"]), r["namefider"].ToString(), Convert.ToInt64(r["sortnum"]), Convert.ToByte(r["etype"]), Convert.ToInt32(r["idfiders"])) into fs  
                             orderby fs.sortNum
                             select fs).ToList();

                    }

                    // The header rows need a label slot, one slot per fider and channel, and a
                    // trailing null, so 2 fiders with 2 channels give 6 slots. In IsCalcData mode
                    // count advances at most once per fider, so the extra slots stay null.
                    object[] header = new object[fiders.Count * drs.Count + 2];
                    object[] headerD = new object[header.Length];

                    int count = 0;
                    header[0] = ARM.Properties.CommonResource.cPoint;
                    headerD[0] = ARM.Properties.CommonResource.arm_cChannel;
                    header[header.Length - 1] = headerD[headerD.Length - 1] = null;

                    foreach (FiderNameSortNum f in fiders)
                    {
                        // The path, serial and EIC texts are looked up only when their Config
                        // switch is on. A selected link's text in selLks replaces the path.
                        string fiderPath = Config.Instance.ShowFiderPath ? GetFiderPath(f.id) : string.Empty;

                        if (selLks.ContainsKey(f.id))
                            fiderPath = selLks[f.id];

                        string schetSerial = Config.Instance.ShowSerial ? GetSchetSerial(f.id) : string.Empty;

                        string schetEIC = Config.Instance.ShowEIC ? GetEIC(f.id) : string.Empty;

                        if (!viewF.IsCalcData)
                        {
                            foreach (int dr in drs)
                            {
                                // The gridSutHeaders column for one fider and channel spans all
                                // its dates. Its width is 150 for one date, 200 for two, and
                                // otherwise 85 per date, so 4 gives 340.
                                string id = String.Format("{0}_{1}", f.idnode, dr);
                                gridSutHeaders.Columns.Add(id, Config.Instance.ShowFiderPath ? fiderPath : String.Empty);
                                gridSutHeaders.Columns[id].SortMode = DataGridViewColumnSortMode.NotSortable;
                                gridSutHeaders.Columns[id].FillWeight = 1f;

                                gridSutHeaders.Columns[id].Width = datesCount == 1 ? 150 : datesCount == 2 ? 200 : 85 * datesCount;
                                // The four conditions exclude each other. Exactly one fills the
                                // next header slot, so count advances once per fider and channel,
                                // and headerD[count] lands on the same slot.
                                if (Config.Instance.ShowSerial && Config.Instance.ShowEIC)
                                    header[++count] = String.Format("{0} ({1}, {2})", f.name, schetSerial, schetEIC);
                                if (Config.Instance.ShowSerial && !Config.Instance.ShowEIC)
                                    header[++count] = String.Format("{0} ({1})", f.name, schetSerial);
                                if (!Config.Instance.ShowSerial && Config.Instance.ShowEIC)
                                    header[++count] = String.Format("{0} ({1})", f.name, schetEIC);
                                if (!Config.Instance.ShowSerial && !Config.Instance.ShowEIC)
                                    header[++count] = String.Format("{0}", f.name);

                                // For channels 1 to 4 the text gains a source note. The note comes
                                // from the TYPESOURCE val of the node's latest MAINSOURCE
                                // parameter dated on or before the end date, or the begin date
                                // when dtSutEnd is hidden. A val other than "0" or empty adds its
                                // name_param in brackets plus rbRegular; otherwise, if any
                                // TYPESOURCE entry exists, cMeter is added.
                                string tmpStr = MainVar.DirectionToStr(dr, (int)viewF.EType, cbAllDS.Checked);
                                if (dr == 1 || dr == 2 || dr == 3 || dr == 4)
                                {
                                    string to = "";
                                    to = dtSutEnd.Visible ? MainVar.DateToDateFormat(dtSutEnd.Value.Date) : MainVar.DateToDateFormat(dtSutBeg.Value.Date);
                                    string mainS = gn.GetStringNE(String.Format("select val from sp_list " + 
    "where denom = 'TYPESOURCE' and val= (select paramval from t_nodeparam where paramdenom = 'MAINSOURCE' " + 
    "and idnode = (select idnode from t_conftree where objref = {0} and typedenom = 'FIDER') " +
    "and dateval = ( select max(dateval) from t_nodeparam where paramdenom = 'MAINSOURCE' " + 
    "and idnode = (select idnode from t_conftree where objref = {0} and typedenom = 'FIDER') and dateval <= {1}))", f.idnode, to));
                                    if (mainS != "0" && mainS != "")
                                    {
                                        string s = "";
                                        s = gn.GetStringNE(String.Format("select name_param from sp_list " +
    "where denom = 'TYPESOURCE' and val= (select paramval from t_nodeparam where paramdenom = 'MAINSOURCE' " +
    "and idnode = (select idnode from t_conftree where objref = {0} and typedenom = 'FIDER') " +
    "and dateval = ( select max(dateval) from t_nodeparam where paramdenom = 'MAINSOURCE' " +
    "and idnode = (select idnode from t_conftree where objref = {0} and typedenom = 'FIDER') and dateval <= {1}))", f.idnode, to));
                                        tmpStr = s == ""? tmpStr : tmpStr + " (" + s + ") " + ARM.Properties.CommonResource.rbRegular;
                                    }
                                    else if (gn.GetNumber("select count(*) from sp_list where denom = 'TYPESOURCE'") > 0)
                                        tmpStr = tmpStr + " ("+ARM.Properties.CommonResource.cMeter+") "+ARM.Properties.CommonResource.rbRegular;
                                }

                                headerD[count] = String.Format("{0}", tmpStr);

                                // For each date, gridSutHeaders2 gets an "idnode_dr_date_h"
                                // column, and gridSut gets either "idnode_dr_date" or a pair
                                // ending in "_v" and "_p". The date part uses MainVar.cDT, while
                                // the fill step takes it from the dts column, so both must print a
                                // date the same way.
                                if (SutType == 4)
                                {
                                    foreach (DateTime d in dateSet)
                                    {
                                        if (!cbUsePred.Checked)
                                        {
                                            id = String.Format("{0}_{1}_{2}_{3}", f.idnode, dr, d.ToString(MainVar.cDT), "h");

                                            gridSutHeaders2.Columns.Add(id, d.ToShortDateString());
                                            gridSutHeaders2.Columns[id].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                            gridSutHeaders2.Columns[id].SortMode = DataGridViewColumnSortMode.NotSortable;
                                            gridSutHeaders2.Columns[id].FillWeight = 1f;
                                            // Tag stores the column's precision from Config:
                                            // PrecisionAutoread for rbBeginInt, PrecisionGR
                                            // otherwise.
                                            gridSutHeaders2.Columns[id].Tag = (rbBeginInt.Checked ? Config.Instance.PrecisionAutoread : Config.Instance.PrecisionGR);

                                            id = String.Format("{0}_{1}_{2}", f.idnode, dr, d.ToString(MainVar.cDT));

                                            gridSut.Columns.Add(id, d.ToShortDateString());
                                            gridSut.Columns[id].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                            gridSut.Columns[id].SortMode = DataGridViewColumnSortMode.NotSortable;
                                            gridSut.Columns[id].FillWeight = 1f;
                                            gridSut.Columns[id].Tag = (rbBeginInt.Checked ? Config.Instance.PrecisionAutoread : Config.Instance.PrecisionGR);
                                        }
                                        else
                                        {
                                            id = String.Format("{0}_{1}_{2}_{3}", f.idnode, dr, d.ToString(MainVar.cDT), "h");
                                            gridSutHeaders2.Columns.Add(id, d.ToShortDateString());
                                            gridSutHeaders2.Columns[id].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                            gridSutHeaders2.Columns[id].SortMode = DataGridViewColumnSortMode.NotSortable;
                                            gridSutHeaders2.Columns[id].FillWeight = 1f;
                                            gridSutHeaders2.Columns[id].Tag = (rbBeginInt.Checked ? Config.Instance.PrecisionAutoread : Config.Instance.PrecisionGR);

                                            id = String.Format("{0}_{1}_{2}_{3}", f.idnode, dr, d.ToString(MainVar.cDT), "v");
                                            gridSut.Columns.Add(id, ARM.Properties.CommonResource.cValue);
                                            gridSut.Columns[id].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                            gridSut.Columns[id].SortMode = DataGridViewColumnSortMode.NotSortable;
                                            gridSut.Columns[id].FillWeight = 1f;
                                            gridSut.Columns[id].Tag = (rbBeginInt.Checked ? Config.Instance.PrecisionAutoread : Config.Instance.PrecisionGR);

                                            id = String.Format("{0}_{1}_{2}_{3}", f.idnode, dr, d.ToString(MainVar.cDT), "p");
                                            gridSut.Columns.Add(id, ARM.Properties.CommonResource.cForecast);
                                            gridSut.Columns[id].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                            gridSut.Columns[id].SortMode = DataGridViewColumnSortMode.NotSortable;
                                            gridSut.Columns[id].FillWeight = 1f;
                                            gridSut.Columns[id].Tag = (rbBeginInt.Checked ? Config.Instance.PrecisionAutoread : Config.Instance.PrecisionGR);

                                        }

                                    }
                                }
                                else
                                {
                                    // Outside SutType 4, one column set is made for each day from
                                    // dtSutBeg to dtSutEnd. SutType 5 titles read "day - next day"
                                    // because its window crosses midnight.
                                    for (DateTime d = dtSutBeg.Value.Date; d <= dtSutEnd.Value.Date; d = d.AddDays(1))
                                    {
                                        if (!cbUsePred.Checked)
                                        {
                                            id = String.Format("{0}_{1}_{2}_{3}", f.idnode, dr, d.ToString(MainVar.cDT), "h");

                                            string s;
                                            if (SutType != 5)
                                                s = d.ToShortDateString();
                                            else
                                                s = String.Format("{0} - {1}", d.ToShortDateString(), d.AddDays(1).ToShortDateString());

                                            gridSutHeaders2.Columns.Add(id, s);
                                            gridSutHeaders2.Columns[id].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                            gridSutHeaders2.Columns[id].SortMode = DataGridViewColumnSortMode.NotSortable;
                                            gridSutHeaders2.Columns[id].FillWeight = 1f;
                                            gridSutHeaders2.Columns[id].Tag = (rbBeginInt.Checked ? Config.Instance.PrecisionAutoread : Config.Instance.PrecisionGR);

                                            id = String.Format("{0}_{1}_{2}", f.idnode, dr, d.ToString(MainVar.cDT));

                                            if (SutType != 5)
                                                s = d.ToShortDateString();
                                            else
                                                s = String.Format("{0} - {1}", d.ToShortDateString(), d.AddDays(1).ToShortDateString());

                                            gridSut.Columns.Add(id, s);
                                            gridSut.Columns[id].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                            gridSut.Columns[id].SortMode = DataGridViewColumnSortMode.NotSortable;
                                            gridSut.Columns[id].FillWeight = 1f;
                                            gridSut.Columns[id].Tag = (rbBeginInt.Checked ? Config.Instance.PrecisionAutoread : Config.Instance.PrecisionGR);
                                        }
                                        else
                                        {
                                            id = String.Format("{0}_{1}_{2}_{3}", f.idnode, dr, d.ToString(MainVar.cDT), "h");

                                            string s;
                                            if (SutType != 5)
                                                s = d.ToShortDateString();
                                            else
                                                s = String.Format("{0} - {1}", d.ToShortDateString(), d.AddDays(1).ToShortDateString());

                                            gridSutHeaders2.Columns.Add(id, s);
                                            gridSutHeaders2.Columns[id].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                            gridSutHeaders2.Columns[id].SortMode = DataGridViewColumnSortMode.NotSortable;
                                            gridSutHeaders2.Columns[id].FillWeight = 1f;
                                            gridSutHeaders2.Columns[id].Tag = (rbBeginInt.Checked ? Config.Instance.PrecisionAutoread : Config.Instance.PrecisionGR);

                                            id = String.Format("{0}_{1}_{2}_{3}", f.idnode, dr, d.ToString(MainVar.cDT), "v");

                                            s = ARM.Properties.CommonResource.cValue;
                                            gridSut.Columns.Add(id, s);
                                            gridSut.Columns[id].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                            gridSut.Columns[id].SortMode = DataGridViewColumnSortMode.NotSortable;
                                            gridSut.Columns[id].FillWeight = 1f;
                                            gridSut.Columns[id].Tag = (rbBeginInt.Checked ? Config.Instance.PrecisionAutoread : Config.Instance.PrecisionGR);

                                            id = String.Format("{0}_{1}_{2}_{3}", f.idnode, dr, d.ToString(MainVar.cDT), "p");

                                            s = ARM.Properties.CommonResource.cForecast;
                                            gridSut.Columns.Add(id, s);
                                            gridSut.Columns[id].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                            gridSut.Columns[id].SortMode = DataGridViewColumnSortMode.NotSortable;
                                            gridSut.Columns[id].FillWeight = 1f;
                                            gridSut.Columns[id].Tag = (rbBeginInt.Checked ? Config.Instance.PrecisionAutoread : Config.Instance.PrecisionGR);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // In IsCalcData mode the keys leave out the channel. gridSutHeaders
                            // gets "idnode", and gridSut gets "idnode_date", or "idnode_date_v"
                            // and "idnode_date_p" with cbUsePred.
                            if (!cbUsePred.Checked)
                            {
                                string id = String.Format("{0}", f.idnode);
                                gridSutHeaders.Columns.Add(id, Config.Instance.ShowFiderPath ? fiderPath : String.Empty);
                                gridSutHeaders.Columns[id].SortMode = DataGridViewColumnSortMode.NotSortable;
                                gridSutHeaders.Columns[id].FillWeight = 1f;

                                gridSutHeaders.Columns[id].Width = datesCount == 1 ? 150 : datesCount == 2 ? 200 : 85 * datesCount;
                                if (Config.Instance.ShowSerial && Config.Instance.ShowEIC)
                                    header[++count] = String.Format("{0} ({1}, {2})", f.name, schetSerial, schetEIC);
                                if (Config.Instance.ShowSerial && !Config.Instance.ShowEIC)
                                    header[++count] = String.Format("{0} ({1})", f.name, schetSerial);
                                if (!Config.Instance.ShowSerial && Config.Instance.ShowEIC)
                                    header[++count] = String.Format("{0} ({1})", f.name, schetEIC);
                                if (!Config.Instance.ShowSerial && !Config.Instance.ShowEIC)
                                    header[++count] = String.Format("{0}", f.name);

                                if (SutType == 4)
                                {
                                    foreach (DateTime d in dateSet)
                                    {
                                        id = String.Format("{0}_{1}_{2}", f.idnode, d.ToString(MainVar.cDT), "h");

                                        gridSutHeaders2.Columns.Add(id, d.ToShortDateString());
                                        gridSutHeaders2.Columns[id].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                        gridSutHeaders2.Columns[id].SortMode = DataGridViewColumnSortMode.NotSortable;
                                        gridSutHeaders2.Columns[id].FillWeight = 1f;

                                        id = String.Format("{0}_{1}", f.idnode, d.ToString(MainVar.cDT));

                                        gridSut.Columns.Add(id, d.ToShortDateString());
                                        gridSut.Columns[id].Tag = (rbBeginInt.Checked ? Config.Instance.PrecisionAutoread : Config.Instance.PrecisionGR);
                                        gridSut.Columns[id].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                        gridSut.Columns[id].SortMode = DataGridViewColumnSortMode.NotSortable;
                                        gridSut.Columns[id].FillWeight = 1f;
                                    }
                                }
                                else
                                {
                                    for (DateTime d = dtSutBeg.Value.Date; d <= dtSutEnd.Value.Date; d = d.AddDays(1))
                                    {
                                        id = String.Format("{0}_{1}_{2}", f.idnode, d.ToString(MainVar.cDT), "h");

                                        gridSutHeaders2.Columns.Add(id, d.ToShortDateString());
                                        gridSutHeaders2.Columns[id].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                        gridSutHeaders2.Columns[id].SortMode = DataGridViewColumnSortMode.NotSortable;
                                        gridSutHeaders2.Columns[id].FillWeight = 1f;

                                        id = String.Format("{0}_{1}", f.idnode, d.ToString(MainVar.cDT));

                                        string s;
                                        if (SutType != 5)
                                            s = d.ToShortDateString();
                                        else
                                            s = String.Format("{0} - {1}", d.ToShortDateString(), d.AddDays(1).ToShortDateString());

                                        gridSut.Columns.Add(id, s);
                                        gridSut.Columns[id].Tag = (rbBeginInt.Checked ? Config.Instance.PrecisionAutoread : Config.Instance.PrecisionGR);
                                        gridSut.Columns[id].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                        gridSut.Columns[id].SortMode = DataGridViewColumnSortMode.NotSortable;
                                        gridSut.Columns[id].FillWeight = 1f;
                                    }
                                }
                            }
                            else
                            {
                                if (SutType == 4)
                                {
                                    foreach (DateTime d in dateSet)
                                    {
                                        string id = String.Format("{0}_{1}_{2}", f.idnode, d.ToString(MainVar.cDT), "h");

                                        gridSutHeaders2.Columns.Add(id, d.ToShortDateString());
                                        gridSutHeaders2.Columns[id].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                        gridSutHeaders2.Columns[id].SortMode = DataGridViewColumnSortMode.NotSortable;
                                        gridSutHeaders2.Columns[id].FillWeight = 1f;

                                        id = String.Format("{0}_{1}_{2}", f.idnode, d.ToString(MainVar.cDT), "v");

                                        gridSut.Columns.Add(id, ARM.Properties.CommonResource.cValue);
                                        gridSut.Columns[id].Tag = (rbBeginInt.Checked ? Config.Instance.PrecisionAutoread : Config.Instance.PrecisionGR);
                                        gridSut.Columns[id].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                        gridSut.Columns[id].SortMode = DataGridViewColumnSortMode.NotSortable;
                                        gridSut.Columns[id].FillWeight = 1f;

                                        id = String.Format("{0}_{1}_{2}", f.idnode, d.ToString(MainVar.cDT), "p");

                                        gridSut.Columns.Add(id, ARM.Properties.CommonResource.cForecast);
                                        gridSut.Columns[id].Tag = (rbBeginInt.Checked ? Config.Instance.PrecisionAutoread : Config.Instance.PrecisionGR);
                                        gridSut.Columns[id].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                        gridSut.Columns[id].SortMode = DataGridViewColumnSortMode.NotSortable;
                                        gridSut.Columns[id].FillWeight = 1f;
                                    }
                                }
                                else
                                {
                                    string id = String.Format("{0}", f.idnode);
                                    gridSutHeaders.Columns.Add(id, Config.Instance.ShowFiderPath ? fiderPath : String.Empty);
                                    gridSutHeaders.Columns[id].SortMode = DataGridViewColumnSortMode.NotSortable;
                                    gridSutHeaders.Columns[id].FillWeight = 1f;

                                    gridSutHeaders.Columns[id].Width = datesCount == 1 ? 150 : datesCount == 2 ? 200 : 85 * datesCount;
                                    if (Config.Instance.ShowSerial && Config.Instance.ShowEIC)
                                        header[++count] = String.Format("{0} ({1}, {2})", f.name, schetSerial, schetEIC);
                                    if (Config.Instance.ShowSerial && !Config.Instance.ShowEIC)
                                        header[++count] = String.Format("{0} ({1})", f.name, schetSerial);
                                    if (!Config.Instance.ShowSerial && Config.Instance.ShowEIC)
                                        header[++count] = String.Format("{0} ({1})", f.name, schetEIC);
                                    if (!Config.Instance.ShowSerial && !Config.Instance.ShowEIC)
                                        header[++count] = String.Format("{0}", f.name);

                                    for (DateTime d = dtSutBeg.Value.Date; d <= dtSutEnd.Value.Date; d = d.AddDays(1.0))
                                    {
                                        id = String.Format("{0}_{1}_{2}", f.idnode, d.ToString(MainVar.cDT), "h");

                                        gridSutHeaders2.Columns.Add(id, d.ToShortDateString());
                                        gridSutHeaders2.Columns[id].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                        gridSutHeaders2.Columns[id].SortMode = DataGridViewColumnSortMode.NotSortable;
                                        gridSutHeaders2.Columns[id].FillWeight = 1f;

                                        id = String.Format("{0}_{1}_{2}", f.idnode, d.ToString(MainVar.cDT), "v");

                                        gridSut.Columns.Add(id, ARM.Properties.CommonResource.cValue);
                                        gridSut.Columns[id].Tag = (rbBeginInt.Checked ? Config.Instance.PrecisionAutoread : Config.Instance.PrecisionGR);
                                        gridSut.Columns[id].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                        gridSut.Columns[id].SortMode = DataGridViewColumnSortMode.NotSortable;
                                        gridSut.Columns[id].FillWeight = 1f;

                                        id = String.Format("{0}_{1}_{2}", f.idnode, d.ToString(MainVar.cDT), "p");

                                        gridSut.Columns.Add(id, ARM.Properties.CommonResource.cForecast);
                                        gridSut.Columns[id].Tag = (rbBeginInt.Checked ? Config.Instance.PrecisionAutoread : Config.Instance.PrecisionGR);
                                        gridSut.Columns[id].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                        gridSut.Columns[id].SortMode = DataGridViewColumnSortMode.NotSortable;
                                        gridSut.Columns[id].FillWeight = 1f;
                                    }
                                }
                            }
                        }
                    }

                    // gridSutHeaders gets two rows, the fider texts and then the channel texts.
                    // Clearing the first cell's selection keeps it from being drawn as selected.
                    gridSutHeaders.Rows.Add(header);
                    gridSutHeaders.Rows.Add(headerD);
                    gridSutHeaders.Rows[0].Cells[0].Selected = false;

                    
                }
                else
                {
                    // For groups, dates are titled in gridSut's own column header, so
                    // gridSutHeaders2 is hidden.
                    gridSutHeaders2.Visible = false;
                    gridSut.ColumnHeadersVisible = true;

                    // groupsDict maps each idgr in the result to its namegr, one entry per group.
                    groupsDict = ds.Tables["tblResult"].Rows.Cast<DataRow>().GroupBy(r => Convert.ToInt32(r["idgr"])).Select(gr => gr.First()).ToDictionary(key => Convert.ToInt32(key["idgr"]), val => val["namegr"].ToString());

                    object[] header = new object[groupsDict.Count + 1];
                    header[0] = ARM.Properties.CommonResource.cGroup;

                    int count = 0;
                    foreach (int id in groupsDict.Keys)
                    {
                        gridSutHeaders.Columns.Add(id.ToString(), groupsDict[id]);
                        gridSutHeaders.Columns[id.ToString()].SortMode = DataGridViewColumnSortMode.NotSortable;
                        // Group header widths are 150 for one date, 200 for two, and otherwise 90
                        // per date.
                        gridSutHeaders.Columns[id.ToString()].Width = datesCount == 1 ? 150 : datesCount == 2 ? 200 : 90 * datesCount;
                        header[++count] = groupsDict[id];

                        if (SutType == 4)
                        {
                            foreach (DateTime d in dateSet)
                            {
                                string idStr = String.Format("{0}_{1}", id, d.ToString(MainVar.cDT));

                                gridSut.Columns.Add(idStr, d.ToShortDateString());
                                gridSut.Columns[idStr].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                gridSut.Columns[idStr].SortMode = DataGridViewColumnSortMode.NotSortable;
                                // With rbPercent, Tag is -1 instead of a precision; those cells
                                // later receive text such as "25.00 %".
                                gridSut.Columns[idStr].Tag = (rbPercent.Checked ? -1 : (rbBeginInt.Checked ? Config.Instance.PrecisionAutoread : Config.Instance.PrecisionGR));
                            }
                        }
                        else
                        {
                            for (DateTime d = dtSutBeg.Value.Date; d <= dtSutEnd.Value.Date; d = d.AddDays(1.0))
                            {
                                string idStr = String.Format("{0}_{1}", id, d.ToString(MainVar.cDT));
                                gridSut.Columns.Add(idStr, SutType != 5 ? d.ToShortDateString() : String.Format("{0} - {1}", d.ToShortDateString(), d.AddDays(1).ToShortDateString()));
                                gridSut.Columns[idStr].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                gridSut.Columns[idStr].SortMode = DataGridViewColumnSortMode.NotSortable;
                                gridSut.Columns[idStr].Tag = (rbPercent.Checked ? -1 : (rbBeginInt.Checked ? Config.Instance.PrecisionAutoread : Config.Instance.PrecisionGR));
                            }
                        }
                    }

                    gridSutHeaders.Rows.Add(header);
                }

                int rowInd;
                // One row is made per bucket, from interval minutes past midnight of a fixed day
                // until the same time the next day, stepping interval24_SetTime minutes. With
                // interval 0 and 60-minute rows that gives 24 rows. The Tag is minutes divided by
                // row length plus 1, here 1 to 24, matching ind from the SQL. The 23:00 row's end
                // would print as 00:00, so its label is rewritten to "-24:00".
                for (DateTime d = new DateTime(1, 1, 1, 0, 0, 0).AddMinutes(interval); d < new DateTime(1, 1, 2, 0, 0, 0).AddMinutes(interval); d = d.AddMinutes(Convert.ToDouble(interval24_SetTime)))
                {
                    // For rbBeginInt, labels show only the start time; otherwise they show start
                    // and end.
                    string tms = rbBeginInt.Checked ? String.Format("{0:HH:mm}", d) : String.Format("{0:HH:mm}-{1:HH:mm}", d, d.AddMinutes(Convert.ToDouble(interval24_SetTime)));
                    rowInd = gridSut.Rows.Add();
                    gridSut.Rows[rowInd].Cells["tms"].Value = tms;
                    gridSut.Rows[rowInd].Tag = (int)(((d.Hour * 60 + d.Minute) / Convert.ToDouble(interval24_SetTime)) + 1);
                    if (d == (new DateTime(1, 1, 2, 0, 0, 0).AddMinutes(- Convert.ToDouble(interval24_SetTime))))
                        gridSut.Rows[rowInd].Cells["tms"].Value = d.ToString("HH:mm") + (rbBeginInt.Checked ? string.Empty : "-24:00");
                }
                
                if (!isGroupSelected())
                {
                    DataGridViewCell cell = null;
                    DataGridViewCell cellPred = null;
                    foreach (DataRow r in ds.Tables["tblResult"].Rows)
                    {
                        // ind values below 1 go to the first row, and values beyond the row count
                        // are skipped.
                        int rInd = Convert.ToInt32(r["ind"]);
                        rInd = rInd > 0 ? rInd : 1;
                        if (rInd <= gridSut.Rows.Count)
                        {
                            // SutType 5 puts every row under dtSutBeg's column, because rows after
                            // midnight carry the next day in dts.
                            string keyS = SutType != 5 ? r["dts"].ToString() : dtSutBeg.Value.Date.ToString(MainVar.cDT);
                            if (!cbUsePred.Checked)
                            {
                                // The channel key "idnode_dr_date" is used when etype is 1 or that
                                // column exists. Otherwise the IsCalcData key "idnode_date" is
                                // used; the forecast branch below follows the same rule with "_v"
                                // and "_p".
                                if (Convert.ToByte(r["etype"]) == 1 || gridSut.Columns.Contains(String.Format("{0}_{1}_{2}", r["idnode"], r["dr"], keyS)))
                                {
                                    cell = gridSut.RowByInd(rInd).Cells[String.Format("{0}_{1}_{2}", r["idnode"], r["dr"], keyS)];
                                }
                                else
                                {
                                    cell = gridSut.RowByInd(rInd).Cells[String.Format("{0}_{1}", r["idnode"], keyS)];
                                }
                            }
                            else
                            {
                                if (!viewF.IsCalcData)
                                {
                                    if (Convert.ToByte(r["etype"]) == 1 || gridSut.Columns.Contains(String.Format("{0}_{1}_{2}_{3}", r["idnode"], r["dr"], keyS, "v")))
                                    {
                                        cell = gridSut.RowByInd(rInd).Cells[String.Format("{0}_{1}_{2}_{3}", r["idnode"], r["dr"], keyS, "v")];
                                        if (Convert.ToByte(r["etype"]) == 1 || gridSut.Columns.Contains(String.Format("{0}_{1}_{2}_{3}", r["idnode"], r["dr"], keyS, "p")))
                                        {
                                            cellPred = gridSut.RowByInd(rInd).Cells[String.Format("{0}_{1}_{2}_{3}", r["idnode"], r["dr"], keyS, "p")];
                                        }
                                    }
                                    else
                                    {
                                        cell = gridSut.RowByInd(rInd).Cells[String.Format("{0}_{1}", r["idnode"], keyS)];
                                    }
                                }
                                else
                                {
                                    if (Convert.ToByte(r["etype"]) == 1 || gridSut.Columns.Contains(String.Format("{0}_{1}_{2}", r["idnode"],  keyS, "v")))
                                    {
                                        cell = gridSut.RowByInd(rInd).Cells[String.Format("{0}_{1}_{2}", r["idnode"],  keyS, "v")];
                                        if (Convert.ToByte(r["etype"]) == 1 || gridSut.Columns.Contains(String.Format("{0}_{1}_{2}", r["idnode"], keyS, "p")))
                                        {
                                            cellPred = gridSut.RowByInd(rInd).Cells[String.Format("{0}_{1}_{2}", r["idnode"], keyS, "p")];
                                        }
                                    }
                                    else
                                    {
                                        cell = gridSut.RowByInd(rInd).Cells[String.Format("{0}_{1}", r["idnode"], keyS)];
                                    }
                                }

                            }

                            // The radio buttons pick the value column: val_pokaz for rbBeginInt,
                            // real_val for rbWithLoss, loss for rbLoss, and real_val2 otherwise.
                            if (rbBeginInt.Checked)
                            {
                                cell.Value = r["val_pokaz"];
                            }
                            else if (rbWithLoss.Checked)
                            {
                                cell.Value = r["real_val"];
                            }
                            else if (rbLoss.Checked)
                            {
                                cell.Value = r["loss"];
                            }
                            else
                            {
                                cell.Value = r["real_val2"];
                            }

                           
                            if (cbUsePred.Checked && cellPred != null)
                            {
                                cellPred.Value = r["pr_val"];
                            }
                            
                            // With a zone chosen (any index but 0), the zone color, stored as an
                            // ARGB integer, paints the cell and its cForecast cell. Otherwise the
                            // rcode color from MainVar.Rcode2Color is used, with Color.Empty
                            // leaving the default, and the cForecast cell is painted Linen.
                            if (cbZoneSut.SelectedIndex != 0)
                            {
                                if (r["color"] != DBNull.Value)
                                    cell.Style.BackColor = Color.FromArgb(Convert.ToInt32(r["color"]));

                                if (cellPred != null)
                                {
                                    cellPred.Style.BackColor = cell.Style.BackColor;
                                }
                            }
                            else
                            {
                                Color tmpColor = MainVar.Rcode2Color((MainVar.Rcode)Convert.ToInt32(r["rcode"]));

                                if (tmpColor != Color.Empty)
                                    cell.Style.BackColor = tmpColor;

                                if (cellPred != null)
                                {
                                    cellPred.Style.BackColor = tmpColor = Color.Linen;
                                }
                            }

                            // Tag holds val plus val_pokaz, so 100 plus 5 gives 105. The pass
                            // below carries this into the next row.
                            if (rbBeginInt.Checked)
                            {
                                //value val, tag val + val_pokaz
                                if (r["val"] != DBNull.Value && r["val_pokaz"] != DBNull.Value)
                                    cell.Tag = Convert.ToDouble(r["val"]) + Convert.ToDouble(r["val_pokaz"]);
                            }

                            
                            // With rbM and cbLim, channel "1" values are checked against fgetlimit
                            // for the node, zone tree and row time, at one query per cell. A
                            // positive limit that is reached or exceeded turns the text red.
                            if (rbM.Checked && cbLim.Checked && r["dr"].ToString() == "1" && cell.Value != DBNull.Value && r["idstree"] != DBNull.Value)
                            {
                                double lim = gn.GetDoubleNE("select * from fgetlimit ({0},{1},{2},{3})", r["idnode"], r["idstree"], 1, MainVar.DateToDateTimeFormatNoZone(Convert.ToDateTime(r["dt"])));
                                if (lim > 0 && (Convert.ToDouble(cell.Value) >= lim))
                                    cell.Style.ForeColor = Color.Red;
                            }
                            
                        }
                    }

                    // When a cell has a Tag and the same column in the next row is still null,
                    // that next cell receives the Tag. For example, a 03:00 row with Tag 105 fills
                    // an empty 04:00 cell with 105. The filled cell gets no Tag, so the carry
                    // reaches one row only.
                    if (rbBeginInt.Checked)
                    {
                        foreach (DataGridViewRow r in gridSut.Rows)
                        {
                            foreach (DataGridViewCell c in r.Cells)
                            {
                                if (c.Tag != null && gridSut.Rows.Count > r.Index + 1 && gridSut.Rows[r.Index + 1].Cells[c.ColumnIndex].Value == null)
                                {
                                    gridSut.Rows[r.Index + 1].Cells[c.ColumnIndex].Value = c.Tag;
                                }
                            }
                        }
                    }

                    // For start-of-interval readings, except in a shifted SutType 5 window, the
                    // midnight readings come from d_autoread using str_postfix, which includes the
                    // closing midnight. The tech variant prefers zn1_tech and rcode_tech through
                    // coalesce.
                    if (rbBeginInt.Checked && (SutType != 5 || interval <= 0))
                    {
                        StringBuilder sbFiders = new StringBuilder();
                        foreach (FiderNameSortNum id in fiders)
                        {
                            sbFiders.AppendFormat("{0},", id.id);
                        }

                        if (rbTech.Checked)
                        {
                            sql24h = String.Format(@"SELECT idnode, idfiders, dt, coalesce(zn1_tech, zn1) as zn1, dr, coalesce(rcode_tech, rcode) as rcode 
FROM d_autoread g 
LEFT JOIN (  SELECT objref, idnode, typedenom, nodename  
FROM t_conftree  
WHERE typedenom = 'FIDER' OR typedenom = 'CALCDATA' OR typedenom = 'LINK' ) ct ON (  g.idfiders = ct.objref ) 
WHERE idnode in ({3}) 
 and  idfiders IN ({0}) AND dr IN ({1}) AND {2}", sbFiders.ToString().Trim(new char[] { ',' }), strDr, str_postfix, fiderStr);
                        }
                        else
                        {
                            sql24h = String.Format(@"SELECT idnode, idfiders, dt, zn1, dr, rcode 
FROM d_autoread g
LEFT JOIN (  SELECT objref, idnode, typedenom, nodename  
FROM t_conftree  
WHERE typedenom = 'FIDER' OR typedenom = 'CALCDATA' OR typedenom = 'LINK' ) ct ON (  g.idfiders = ct.objref ) 
WHERE idnode in ({3}) 
 and idfiders IN ({0}) AND dr IN ({1}) AND {2}", sbFiders.ToString().Trim(new char[] { ',' }), strDr, str_postfix, fiderStr);
                        }

                        if (gn.ExecQry(ds, "tblAutoread", sql24h))
                        {
                            // These readings go into one extra "00:00" row added at the bottom.
                            rowInd = gridSut.Rows.Add();
                            gridSut.Rows[rowInd].Cells["tms"].Value = "00:00";
                            foreach (DataRow r in ds.Tables["tblAutoread"].Rows)
                            { 
                                // Only rows with a non-empty rcode and a time of exactly 00:00 are
                                // used. dt is moved back one day to build the key, so a reading at
                                // 2 March 00:00 lands in the 1 March column. When no column
                                // matches, the indexer throws and the catch skips the row.
                                if (String.Compare(r["rcode"].ToString(), String.Empty) != 0)
                                {
                                    if (Convert.ToDateTime(r["dt"]).Hour == 0 && Convert.ToDateTime(r["dt"]).Minute == 0)
                                    {
                                        try
                                        {
                                            cell = gridSut.Rows[rowInd].Cells[String.Format("{0}_{1}_{2}", r["idnode"], r["dr"], Convert.ToDateTime(r["dt"]).AddDays(-1).ToString(MainVar.cDT))];
                                        }
                                        catch
                                        {
                                            continue;
                                        }
                                        // zn1 is divided by multiplier like the SQL values;
                                        // double.Parse needs numeric text here.
                                        cell.Value = double.Parse(r["zn1"].ToString()) / multiplier;

                                        if (cbZoneSut.SelectedIndex != 0)
                                        {
                                            // In zone mode the reading takes the back color of the
                                            // first row in its column.
                                            cell.Style.BackColor = gridSut.Rows[0].Cells[cell.ColumnIndex].Style.BackColor;
                                        }
                                        else
                                        {
                                            Color tmpColor = MainVar.Rcode2Color((MainVar.Rcode)Convert.ToInt32(r["rcode"]));
                                            if (tmpColor != Color.Empty)
                                                cell.Style.BackColor = tmpColor;
                                        }
                                    }
                                        
                                }
                        }
                    }
                   }
                }
                else
                {
                    foreach (DataRow r in ds.Tables["tblResult"].Rows)
                    {
                        // Group cells are keyed "idgr_date". ind is used as it stands, without the
                        // clamp applied to fiders.
                        DataGridViewCell cell = gridSut.RowByInd(Convert.ToInt32(r["ind"])).Cells[String.Format("{0}_{1}", r["idgr"], SutType != 5 ? r["dts"].ToString() : dtSutBeg.Value.Date.ToString(MainVar.cDT))];

                        if (rbWithLoss.Checked)
                        {
                            cell.Value = r["real_val"];
                        }
                        else if (rbLoss.Checked)
                        {
                            cell.Value = r["loss"];
                        }
                        else
                        {
                            cell.Value = r["real_val2"];
                        }

                        // The percent is the group's real_val2 over its positive-member sum,
                        // matched by idgr, ind and dts against dt printed with MainVar.cDT.
                        // real_val2 is multiplied back by multiplier because tblSumPlus was not
                        // divided by it: 0.25 with multiplier 1000 over a sum of 1000 gives 25.00
                        // %. A missing sum, or a zero or null real_val2, leaves the cell empty.
                        if (rbPercent.Checked)
                        {
                            var tmpSum = ds.Tables["tblSumPlus"].Compute("sum(sumplus)",
                                                  string.Format("idgr = {0} AND dts = '{1}' AND ind = {2}",                                                               
                                                                r["idgr"], Convert.ToDateTime(r["dt"]).ToString(MainVar.cDT), r["ind"]));
                            if (tmpSum != null && tmpSum != DBNull.Value && r["real_val2"] != null && r["real_val2"] != DBNull.Value && Convert.ToDouble(r["real_val2"]) != 0)
                            {
                                cell.Value = String.Format("{0} %", (Convert.ToDouble(r["real_val2"]) * multiplier / Convert.ToDouble(tmpSum) * 100).ToString("#0.00"));
                            }
                            else
                            {
                                cell.Value = null;
                            }

                        }

                        // Group cells take the zone color only when a zone is chosen and the row
                        // has a color; otherwise they take the rcode color.
                        if (cbZoneSut.SelectedIndex != 0 && r["color"] != DBNull.Value)
                            cell.Style.BackColor = Color.FromArgb(Convert.ToInt32(r["color"]));
                        else
                        {
                            Color tmpColor = MainVar.Rcode2Color((MainVar.Rcode)Convert.ToInt32(r["rcode"]));
                            if (tmpColor != Color.Empty)
                                cell.Style.BackColor = tmpColor;
                        }
                    }
                }

                if (Config.Instance.Show25h)
                {
                   

                    // With Show25h the main queries dropped h25 rows. These queries fetch only
                    // rows with h25 <> 0, in the same shape, into tblH25. Their placeholder
                    // numbers differ from the main queries, and the fider wrapper joins only FIDER
                    // nodes of t_conftree.
                    sql24h = rbTech.Checked ? string.Format(@"
SELECT dts, {0}fIntervalToStr((max(ind - 1) / (cast({1} as integer) / grinterval) + 1), cast({1} as integer)) as tms, namefider, tg.idfiders, koef,
	sum(val * koef) as real_val2, max(rcode) as rcode, min(dt) as dt, max(ind - 1) / ({1} / grinterval) + 1 as ind, dr,
	({1} / grinterval) / count(*) as cnt_koef, grinterval, cast(round(min(val_pokaz) , 6) as float) as val_pokaz, max(tf.etype) as etype
FROM v_tech_gr tg
LEFT JOIN (SELECT etype, idfiders FROM t_fiders) tf ON (tf.idfiders = tg.idfiders)
WHERE grinterval <= {1} AND {2} AND h25 <> 0 {4}
GROUP BY tg.idfiders, namefider, dts, dr, koef, grinterval, ((ind - 1) / ({1} / grinterval))", MainVar.FuncPrefix, interval24_SetTime, str, "",
     !isGroupSelected() ? string.Format(" AND tg.idfiders IN ({0}) AND dr IN ({1})", selFidersAll, strDr) : string.Format(" AND tg.idfiders IN (select idFiders from gr_sostav where idgr IN ({0}))", selGroups)) :
     string.Format(@"
SELECT {5} dts, {0}fIntervalToStr((max(ind - 1) / (cast({1} as integer) / 30) + 1), cast({1} as integer)) as tms, tf.namefider, 1.0 as koef,
	sum(real_val) as real_val, sum(real_val2) as real_val2, sum(real_val - real_val2) as loss, max(rcode) as rcode, tg.idfiders, min(dt) as dt,
	max(ind - 1) / ({1} / 30) + 1 as ind, dr, ({1:G} / 30) / count(*) as cnt_koef, min(val_pokaz) as val_pokaz, max(tf.etype) as etype{6}
FROM d_gr30 tg, t_fiders tf
WHERE tg.idfiders = tf.idfiders AND {2} AND h25 <> 0 {4}
GROUP BY tg.idfiders, namefider, {5}, dr, ((ind - 1) / ({1} / 30))", 
                     MainVar.FuncPrefix, 
                     interval24_SetTime, 
                     str, "", 
                     !isGroupSelected() ? string.Format(" AND tg.idfiders IN ({0}) AND dr IN ({1})", 
                     selFidersAll, strDr) : string.Format(" and tg.idfiders IN (select idFiders from gr_sostav where idgr IN ({0}))", selGroups),  
                     MainVar.DbDateToDbDateStr("dt"),
                     cbUsePred.Checked ? (MainVar.cDB_TYPE == "MS" ? string.Format(", sum(tg.pr_val)/{0} as pr_val ", multiplier) : string.Format(", sum(tg.pr_val)/{0} as pr_val ", multiplier)) : "" );
                    if (!isGroupSelected())
                    {
                        res =
                            String.Format(@"
SELECT ct.idnode, g.dts, g.tms, case when(ct.typedenom = 'LINK') then ct.nodename else g.namefider end as namefider, 
{0}/{6} as real_val2, g.idfiders, g.dt, g.ind, g.dr, g.cnt_koef, g.rcode, g.val_pokaz / {6} as val_pokaz, z.color, ct.sortnum, etype{1}{7}
FROM
(
{2}
) g
LEFT JOIN
(
	SELECT v.*, m.idmonth
	FROM v_zones v, t_seasonsmonth m
	WHERE v.idsTree = {3} AND v.idseason = m.idseason
) z
ON
(
	(g.ind - 1) >= (z.StartW - 1) / ({4} / 30) AND g.ind <= z.EndW / ({4} / 30) AND z.idmonth = {5}
)
LEFT JOIN
(
	SELECT sortnum, objref, idnode, typedenom, nodename 
	FROM t_conftree
	WHERE typedenom = 'FIDER'
) ct
ON
(
	g.idfiders = ct.objref
)
where idnode in ({8})
ORDER BY tms
",
                             MainVar.cDB_TYPE == "MS" ? string.Format("cast(str(g.real_val2 * {0}, 15, 6) as float)", interval24_str) : string.Format("cast(round(g.real_val2 * {0} ,6) as float)", interval24_str),
                             rbTech.Checked ? string.Format(", grinterval") : string.Format(", {0} / {1} as real_val, g.loss / {1} as loss", MainVar.cDB_TYPE == "MS" ? string.Format("cast(str(g.real_val * {0}, 15, 6) as float)", interval24_str) : string.Format("cast(round(g.real_val * {0} , 6) as float)", interval24_str), multiplier),
                             sql24h,
                             cbZoneSut.SelectedValue,
                             interval24_SetTime,
                             MainVar.cDB_TYPE == "ORA" ? "extract(month from g.dt)" : (MainVar.cDB_TYPE == "MS" ? "month(g.dt)" : "DATE_PART('MONTH', g.dt)"),
                             multiplier,
                             cbUsePred.Checked ? ", g.pr_val" : "",
                             fiderStr);
                    }
                    else
                    {
                        if (selGroups == "-1")
                        {
                            gridSut.DataMember = "";
                            gridSut.DataSource = null;
                            return;
                        }

                        string grStr = selGroups;
                        res = String.Format(@"
SELECT g.dts, g.tms, g.ind, {0} / {8} as real_val2, min(g.dt) as dt, d.idgr, d.namegr, z.color{1}
FROM
(
	{2}
) g
LEFT JOIN
(
	SELECT v.*, m.idmonth
	FROM v_zones v, t_seasonsmonth m
	WHERE v.idsTree = {3} AND v.idseason = m.idseason
) z
ON ((g.ind - 1) >= (z.startw - 1) / ({4} / 30) AND g.ind <= z.endw / ({4} / 30) AND z.idmonth = {5}
), gr_sostav s, gr_descr d
WHERE d.idgr = s.idgr AND s.idgr IN ({6}) AND g.idfiders = s.idfiders AND g.dr = s.dr
GROUP BY g.dts, g.tms, d.idgr, d.namegr, g.ind, z.color{7}",
                        MainVar.cDB_TYPE == "MS" ? string.Format("cast(str(sum(g.real_val2 * znak * 1 * {0}), 15, 6) as float)", interval24_str) : string.Format("cast(round(sum(g.real_val2 * znak * 1 * {0}), 6) as float)", interval24_str),
                        rbTech.Checked ? string.Format(", grinterval") : string.Format(", sum(g.real_val * znak * 1 * {0}) / {1} as real_val, sum(g.loss) / {1} as loss", interval24_str, multiplier),
                        sql24h,
                        cbZoneSut.SelectedValue,
                        interval24_SetTime,
                        MainVar.cDB_TYPE == "ORA" ? "extract(month from g.dt)" : (MainVar.cDB_TYPE == "MS" ? "month(g.dt)" : "DATE_PART('MONTH', g.dt)"),
                        grStr,
                        rbTech.Checked ? ", grinterval" : string.Empty,
                        multiplier);

                    }

                    // If the 25th-hour query fails, the method returns before widths and totals
                    // are set.
                    if (!gn.ExecQry(ds, "tblH25", res)) { return; }
                    if (!isGroupSelected())
                    {
                        DataGridViewCell cell2 = null;
                        int rc1 = -1;
                        foreach (DataRow r in ds.Tables["tblH25"].Rows)
                        {
                            int ind = Convert.ToInt32(r["ind"]);
                            // All rows whose Tag equals the bucket ind are found. When there is
                            // exactly one, a Lavender copy with the same Tag is inserted just
                            // below it. Its label comes from ind: with 60-minute rows, ind 3
                            // starts at 60*3 - 60 = 120 minutes, giving 02:00-03:00. Later
                            // 25th-hour rows for that ind find both rows and write into the last
                            // one.
                            List<DataGridViewRow> rows = gridSut.Rows.Cast<DataGridViewRow>().Where(r1 => r1.Tag != null && Convert.ToInt32(r1.Tag) == ind).ToList();
                            if (rows.Count == 1)
                            {
                                DateTime d = new DateTime(1, 1, 1, 0, 0, 0).AddMinutes(Convert.ToDouble(interval24_SetTime) * ind - Convert.ToDouble(interval24_SetTime));
                                string tms = rbBeginInt.Checked ? String.Format("{0:HH:mm}", d) : String.Format("{0:HH:mm}-{1:HH:mm}", d, d.AddMinutes(Convert.ToDouble(interval24_SetTime)));
                                rc1 = rows.First().Index + 1;
                                gridSut.Rows.Insert(rc1, 1);
                                gridSut.Rows[rc1].Cells["tms"].Value = tms;
                                gridSut.Rows[rc1].Tag = ind;
                                gridSut.Rows[rc1].DefaultCellStyle.BackColor = Color.Lavender;
                                rows.Add(gridSut.Rows[rc1]);
                            }

                            // The cell key follows the same rules as the main fill. With
                            // cbUsePred, the "_p" cell is given pr_val directly.
                            if (!viewF.IsCalcData)
                            {
                                if (!cbUsePred.Checked)
                                {
                                    cell2 = rows.Last().Cells[String.Format("{0}_{1}_{2}", r["idnode"], r["dr"], r["dts"])];
                                }
                                else 
                                {
                                    cell2 = rows.Last().Cells[String.Format("{0}_{1}_{2}_{3}", r["idnode"], r["dr"], r["dts"], "v")];
                                    rows.Last().Cells[String.Format("{0}_{1}_{2}_{3}", r["idnode"], r["dr"], r["dts"], "p")].Value = r["pr_val"];
                                }
                            }
                            else
                                cell2 = rows.Last().Cells[String.Format("{0}_{1}", r["idnode"], r["dts"])];

                            if (rbBeginInt.Checked)
                            {
                                cell2.Value = r["val_pokaz"];
                            }
                            else if (rbWithLoss.Checked)
                            {
                                cell2.Value = r["real_val"];
                            }
                            else if (rbLoss.Checked)
                            {
                                cell2.Value = r["loss"];
                            }
                            else
                            {
                                cell2.Value = r["real_val2"];
                            }
                        }
                    }
                    else
                    {
                        int rc1 = -1;
                        foreach (DataRow r in ds.Tables["tblH25"].Rows)
                        {
                            int ind = Convert.ToInt32(r["ind"]);
                            // Groups repeat the row insertion above and write into "idgr_date"
                            // cells of the inserted row.
                            List<DataGridViewRow> rows = gridSut.Rows.Cast<DataGridViewRow>().Where(r1 => r1.Tag != null && Convert.ToInt32(r1.Tag) == ind).ToList();
                            if (rows.Count == 1)
                            {
                                DateTime d = new DateTime(1, 1, 1, 0, 0, 0).AddMinutes(Convert.ToDouble(interval24_SetTime) * ind - Convert.ToDouble(interval24_SetTime));
                                string tms = rbBeginInt.Checked ? String.Format("{0:HH:mm}", d) : String.Format("{0:HH:mm}-{1:HH:mm}", d, d.AddMinutes(Convert.ToDouble(interval24_SetTime)));
                                rc1 = rows.First().Index + 1;
                                gridSut.Rows.Insert(rc1, 1);
                                gridSut.Rows[rc1].Cells["tms"].Value = tms;
                                gridSut.Rows[rc1].Tag = ind;
                                gridSut.Rows[rc1].DefaultCellStyle.BackColor = Color.Lavender;
                                rows.Add(gridSut.Rows[rc1]);
                            }

                            DataGridViewCell cell2 = rows.Last().Cells[String.Format("{0}_{1}", r["idgr"], r["dts"])];

                            if (rbWithLoss.Checked)
                            {
                                cell2.Value = r["real_val"];
                            }
                            else if (rbLoss.Checked)
                            {
                                cell2.Value = r["loss"];
                            }
                            else
                            {
                                cell2.Value = r["real_val2"];
                            }
                       }
                   }

                }

                // The three "tms" columns take the gridSutHeaders width so the strips stay
                // aligned.
                DataGridViewColumn mtwt = gridSutHeaders2.Columns["tms"];
                DataGridViewColumn mtot = gridSut.Columns["tms"];
                DataGridViewColumn mttt = gridSutHeaders.Columns["tms"];
                mtwt.Width = mtot.Width = mttt.Width;

                if (ds.Tables["tblResult"].Rows.Count > 0)
                {
                    int colWidth = 0;

                    if (cbUsePred.Checked)
                    {
                        // The width handler is detached while widths are set, attached again, and
                        // then called once by hand for the last header column.
                        gridSutHeaders.ColumnWidthChanged -= new DataGridViewColumnEventHandler(gridSutHeaders_ColumnWidthChanged);
                        for (int i = 1; i < gridSutHeaders.Columns.Count; i++)
                        {
                            // Header column i (counting from 1) spans gridSut columns i*n - (n-1)
                            // to i*n, where n is datesCount, so with n = 3 header 2 covers columns
                            // 4, 5 and 6. Its width is split evenly, and the integer remainder
                            // goes to the first column: 200 over 3 gives 66 each plus 2.
                            colWidth = gridSutHeaders.Columns[i].Width / datesCount;
                            for (int j = 0; j < datesCount; j++)
                            {
                                gridSut.Columns[i * datesCount + j - (datesCount - 1)].Width = colWidth;
                            }
                            if (gridSutHeaders.Columns[i].Width > colWidth * datesCount)
                            {
                                gridSut.Columns[i * datesCount - (datesCount - 1)].Width += gridSutHeaders.Columns[i].Width - colWidth * datesCount;
                            }
                        }

                        // Each gridSutHeaders2 date column spans a "_v" and "_p" pair, so it takes
                        // two shares. colWidth here is the share from the last header column.
                        for (int i = 1; i < gridSutHeaders2.Columns.Count; i++)
                            gridSutHeaders2.Columns[i].Width = colWidth * 2;

                        
                        gridSutHeaders.ColumnWidthChanged += new DataGridViewColumnEventHandler(gridSutHeaders_ColumnWidthChanged);
                        gridSutHeaders_ColumnWidthChanged(gridSutHeaders, new DataGridViewColumnEventArgs(gridSutHeaders.Columns[gridSutHeaders.Columns.Count - 1]));
                    }
                    else
                    {
                        for (int i = 1; i < gridSutHeaders.Columns.Count; i++)
                        {
                            colWidth = gridSutHeaders.Columns[i].Width / datesCount;
                            for (int j = 0; j < datesCount; j++)
                            {
                                gridSut.Columns[i * datesCount + j - (datesCount - 1)].Width = colWidth;
                            }
                            if (gridSutHeaders.Columns[i].Width > colWidth * datesCount)
                            {
                                gridSut.Columns[i * datesCount - (datesCount - 1)].Width += gridSutHeaders.Columns[i].Width - colWidth * datesCount;
                            }
                        }
                    }
                }

                
                // ForScroll pads the header strip by the width of a vertical scroll bar.
                // gridSutHeaders2 gets the same padding with matching visibility.
                gridSutHeaders.Columns.Add("ForScroll", String.Empty);
                gridSutHeaders.Columns["ForScroll"].Width = SystemInformation.VerticalScrollBarWidth;
                
                if (cbUsePred.Checked)
                {
                    gridSutHeaders2.Columns.Add("ForScroll", String.Empty);
                    gridSutHeaders2.Columns["ForScroll"].Width = SystemInformation.VerticalScrollBarWidth;
                    gridSutHeaders2.Columns["ForScroll"].Visible = gridSutHeaders.Columns["ForScroll"].Visible;
                }

                // FindGridMaximum runs, and timMaxRefresh is enabled, only when cbLim is off.
                if (!cbLim.Checked)
                {
                    timMaxRefresh.Enabled = true;
                    FindGridMaximum();
                }

                // No totals rows are added for rbBeginInt, rbPercent, or eType 0 or 8.
                if (rbBeginInt.Checked || rbPercent.Checked || eType == 0 || eType == 8) return;

                bool showTopTotal = Config.Instance.ShowTotalInTop;

                // rbPotr adds two rows, the per-column overall and then the grand overall. Other
                // modes add six: per-column min, avg and max, then overall min, avg and max. The
                // rows go at the bottom, or at the top with ShowTotalInTop, and each index below
                // picks the top offset or the matching offset from Rows.Count.
                if (!showTopTotal)
                    gridSut.Rows.Add(rbPotr.Checked ? 2 : 6);
                else
                    gridSut.Rows.Insert(0, rbPotr.Checked ? 2 : 6);

                if (rbPotr.Checked)
                {
                    gridSut.Rows[showTopTotal ? 0 : gridSut.Rows.Count - 2].Cells[0].Value = ARM.Properties.CommonResource.cOverall;
                    gridSut.Rows[showTopTotal ? 0 : gridSut.Rows.Count - 2].DefaultCellStyle.BackColor = Color.Khaki;

                    gridSut.Rows[showTopTotal ? 1 : gridSut.Rows.Count - 1].Cells[0].Value = ARM.Properties.CommonResource.mAllOverall;
                    gridSut.Rows[showTopTotal ? 1 : gridSut.Rows.Count - 1].DefaultCellStyle.BackColor = Color.SandyBrown;
                }
                else
                {
                    gridSut.Rows[showTopTotal ? 0 : gridSut.Rows.Count - 6].Cells[0].Value = ARM.Properties.CommonResource.mGridMin;
                    gridSut.Rows[showTopTotal ? 1 : gridSut.Rows.Count - 5].Cells[0].Value = ARM.Properties.CommonResource.mGridAvg;
                    gridSut.Rows[showTopTotal ? 2 : gridSut.Rows.Count - 4].Cells[0].Value = ARM.Properties.CommonResource.mGridMax;

                    gridSut.Rows[showTopTotal ? 0 : gridSut.Rows.Count - 6].DefaultCellStyle.BackColor = gridSut.Rows[showTopTotal ? 1 : gridSut.Rows.Count - 5].DefaultCellStyle.BackColor = gridSut.Rows[showTopTotal ? 2 : gridSut.Rows.Count - 4].DefaultCellStyle.BackColor = Color.Khaki;

                    gridSut.Rows[showTopTotal ? 3 : gridSut.Rows.Count - 3].Cells[0].Value = ARM.Properties.CommonResource.cOverall + " " + ARM.Properties.CommonResource.mGridMin;
                    gridSut.Rows[showTopTotal ? 4 : gridSut.Rows.Count - 2].Cells[0].Value = ARM.Properties.CommonResource.cOverall + " " + ARM.Properties.CommonResource.mGridAvg;
                    gridSut.Rows[showTopTotal ? 5 : gridSut.Rows.Count - 1].Cells[0].Value = ARM.Properties.CommonResource.cOverall + " " + ARM.Properties.CommonResource.mGridMax;
                    gridSut.Rows[showTopTotal ? 3 : gridSut.Rows.Count - 3].DefaultCellStyle.BackColor = gridSut.Rows[showTopTotal ? 4 : gridSut.Rows.Count - 2].DefaultCellStyle.BackColor = gridSut.Rows[showTopTotal ? 5 : gridSut.Rows.Count - 1].DefaultCellStyle.BackColor = Color.SandyBrown;
                }

                // rbBeginInt has already returned above, so deltaInd is always PrecisionGR here.
                int deltaInd = rbBeginInt.Checked ? Config.Instance.PrecisionAutoread : Config.Instance.PrecisionGR;
                // Each tblH25 row is copied column by column, by name, into tblResult, so
                // tblResult must have every column tblH25 has.
                if (ds.Tables["tblH25"] != null)
                {
                    DataColumnCollection dcc = ds.Tables["tblH25"].Columns;
                    foreach (DataRow r in ds.Tables["tblH25"].Rows)
                    {
                        DataRow rw = ds.Tables["tblResult"].NewRow();
                        foreach (DataColumn d in dcc)
                        {
                            rw[d.ColumnName] = r[d.ColumnName];
                        }
                        ds.Tables["tblResult"].Rows.Add(rw);
                    }
                }

                // startDate names the column that receives the grand totals: the first dateSet
                // entry for SutType 4, otherwise dtSutBeg.
                DateTime startDate = dtSutBeg.Value;
                if (SutType == 4)
                    startDate = dateSet[0];

                // totalDates holds the dates whose columns get per-column totals, in the same
                // order the columns were made.
                List<DateTime> totalDates = new List<DateTime>();
                if (SutType == 4)
                    totalDates.AddRange(dateSet);
                else
                    for (DateTime d = dtSutBeg.Value.Date; d <= dtSutEnd.Value.Date; d = d.AddDays(1.0))
                        totalDates.Add(d);

                // columnKey rebuilds the gridSut keys made above: "idnode_date[_suffix]" in
                // IsCalcData mode, otherwise "idnode_dr_date[_suffix]". For example, node 57,
                // channel 1 and suffix "v" give "57_1_" plus the date and "_v". cellKeys returns
                // the "v" and "p" keys with cbUsePred, otherwise the plain key.
                Func<int, int, DateTime, string, string> columnKey = (nodeId, channel, day, suffix) =>
                {
                    string dayStr = day.ToString(MainVar.cDT);
                    if (viewF.IsCalcData)
                        return suffix == null ? String.Format("{0}_{1}", nodeId, dayStr) : String.Format("{0}_{1}_{2}", nodeId, dayStr, suffix);
                    return suffix == null ? String.Format("{0}_{1}_{2}", nodeId, channel, dayStr) : String.Format("{0}_{1}_{2}_{3}", nodeId, channel, dayStr, suffix);
                };

                Func<int, int, DateTime, List<string>> cellKeys = (nodeId, channel, day) => cbUsePred.Checked
                    ? new List<string> { columnKey(nodeId, channel, day, "v"), columnKey(nodeId, channel, day, "p") }
                    : new List<string> { columnKey(nodeId, channel, day, null) };

                if (!isGroupSelected())
                {
                    if (rbPotr.Checked)
                    {
                        foreach (int dr in drs)
                        {

                            if (!viewF.IsCalcData)
                            {
                                if (!cbUsePred.Checked)
                                {
                                    // A channel's grand total is MainVar.Compute with Plus over
                                    // the columns GetColumns returns for "_dr_", such as "_1_". It
                                    // is placed in the first fider's startDate column.
                                    gridSut.Rows[showTopTotal ? 1 : gridSut.Rows.Count - 1].Cells[String.Format("{0}_{1}_{2}", fiders[0].idnode, dr, startDate.ToString(MainVar.cDT))].Value = MainVar.Compute(gridSut.GetColumns(false, "_{0}_", dr), MainVar.Operations.Plus, deltaInd);
                                }
                                else
                                {
                                    // With cbUsePred, the value and cForecast sums are built for
                                    // each day from dtSutBeg to dtSutEnd and added up. A null day
                                    // result counts as 0.0, and the unboxing casts require Compute
                                    // to return a boxed double or null.
                                    object sumV = 0.0;
                                    object sumP = 0.0;
                                    object temp = 0.0;
                                    for (DateTime date = dtSutBeg.Value.Date; date <= dtSutEnd.Value.Date; date = date.AddDays(1))
                                    {
                                        temp = MainVar.Compute(gridSut.GetColumns(false, "_{0}_{1}_{2}", dr, date.ToString(MainVar.cDT), "v"), MainVar.Operations.Plus, deltaInd);
                                        temp = temp == null ? 0.0 : temp;
                                        sumV = (double)sumV + (double)temp;

                                        temp = MainVar.Compute(gridSut.GetColumns(false, "_{0}_{1}_{2}", dr, date.ToString(MainVar.cDT), "p"), MainVar.Operations.Plus, deltaInd);
                                        temp = temp == null ? 0.0 : temp;
                                        sumP = (double)sumP + (double)temp;
                                    }

                                    gridSut.Rows[showTopTotal ? 1 : gridSut.Rows.Count - 1].Cells[String.Format("{0}_{1}_{2}_{3}", fiders[0].idnode, dr, startDate.ToString(MainVar.cDT), "v")].Value = sumV;
                                    gridSut.Rows[showTopTotal ? 1 : gridSut.Rows.Count - 1].Cells[String.Format("{0}_{1}_{2}_{3}", fiders[0].idnode, dr, startDate.ToString(MainVar.cDT), "p")].Value = sumP;
                                }
                            }
                            else
                            {
                                if (!cbUsePred.Checked)
                                {
                                    gridSut.Rows[showTopTotal ? 1 : gridSut.Rows.Count - 1].Cells[String.Format("{0}_{1}", fiders[0].idnode, startDate.ToString(MainVar.cDT))].Value = MainVar.Compute(gridSut.GetColumns(false, "_"), MainVar.Operations.Plus, deltaInd);
                                }
                                else
                                {
                                    gridSut.Rows[showTopTotal ? 1 : gridSut.Rows.Count - 1].Cells[String.Format("{0}_{1}_{2}", fiders[0].idnode, startDate.ToString(MainVar.cDT), "v")].Value = MainVar.Compute(gridSut.GetColumns(false, "_v"), MainVar.Operations.Plus, deltaInd);
                                }
                            }

                            // Each fider, date and key gets its own column total in the per-column
                            // overall row.
                            foreach (FiderNameSortNum f in fiders)
                            {
                                foreach (DateTime d in totalDates)
                                {
                                    foreach (string key in cellKeys(f.idnode, dr, d))
                                    {
                                        gridSut.Rows[showTopTotal ? 0 : gridSut.Rows.Count - 2].Cells[key].Value = MainVar.Compute(gridSut.GetColumns(true, key), MainVar.Operations.Plus, deltaInd);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (int dr in drs)
                        {
                            // The overall min, avg and max per channel use the "_dr_" pattern, or
                            // "_" in IsCalcData mode. They land in the first fider's startDate
                            // column, in its "_v" cell with cbUsePred.
                            string firstKey = columnKey(fiders[0].idnode, dr, startDate, cbUsePred.Checked ? "v" : null);
                            string pattern = viewF.IsCalcData ? "_" : String.Format("_{0}_", dr);
                            gridSut.Rows[showTopTotal ? 3 : gridSut.Rows.Count - 3].Cells[firstKey].Value = MainVar.Compute(gridSut.GetColumns(false, pattern), MainVar.Operations.Min, deltaInd);
                            gridSut.Rows[showTopTotal ? 4 : gridSut.Rows.Count - 2].Cells[firstKey].Value = MainVar.Compute(gridSut.GetColumns(false, pattern), MainVar.Operations.Avg, deltaInd);
                            gridSut.Rows[showTopTotal ? 5 : gridSut.Rows.Count - 1].Cells[firstKey].Value = MainVar.Compute(gridSut.GetColumns(false, pattern), MainVar.Operations.Max, deltaInd);

                            foreach (FiderNameSortNum f in fiders)
                            {
                                foreach (DateTime d in totalDates)
                                {
                                    // Each fider, date and key gets its own min, avg and max in
                                    // the three per-column rows.
                                    foreach (string key in cellKeys(f.idnode, dr, d))
                                    {
                                        gridSut.Rows[showTopTotal ? 0 : gridSut.Rows.Count - 6].Cells[key].Value = MainVar.Compute(gridSut.GetColumns(true, key), MainVar.Operations.Min, deltaInd);
                                        gridSut.Rows[showTopTotal ? 1 : gridSut.Rows.Count - 5].Cells[key].Value = MainVar.Compute(gridSut.GetColumns(true, key), MainVar.Operations.Avg, deltaInd);
                                        gridSut.Rows[showTopTotal ? 2 : gridSut.Rows.Count - 4].Cells[key].Value = MainVar.Compute(gridSut.GetColumns(true, key), MainVar.Operations.Max, deltaInd);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (rbPotr.Checked)
                    {
                        // For groups, the grand total goes into Cells[1], the first data column,
                        // over every column matched by "_".
                        gridSut.Rows[showTopTotal ? 1 : gridSut.Rows.Count - 1].Cells[1].Value = MainVar.Compute(gridSut.GetColumns(false, "_"), MainVar.Operations.Plus, deltaInd);
                        foreach (int grId in groupsDict.Keys)
                        {
                            if (SutType == 4)
                            {
                                foreach (DateTime d in dateSet)
                                {
                                    string s = String.Format("{0}_{1}", grId, d.ToString(MainVar.cDT));
                                    // Each group and date column gets its own sum in the
                                    // per-column overall row.
                                    gridSut.Rows[showTopTotal ? 0 : gridSut.Rows.Count - 2].Cells[s].Value = MainVar.Compute(gridSut.GetColumns(true, s), MainVar.Operations.Plus, deltaInd);
                                }
                            }
                            else
                            {
                                for (DateTime d = dtSutBeg.Value.Date; d <= dtSutEnd.Value.Date; d = d.AddDays(1.0))
                                {
                                    string s = String.Format("{0}_{1}", grId, d.ToString(MainVar.cDT));
                                    gridSut.Rows[showTopTotal ? 0 : gridSut.Rows.Count - 2].Cells[s].Value = MainVar.Compute(gridSut.GetColumns(true, s), MainVar.Operations.Plus, deltaInd);
                                }
                            }

                        }
                    }
                    else
                    {
                        // The overall min, avg and max for groups also go into the first data
                        // column.
                        gridSut.Rows[showTopTotal ? 3 : gridSut.Rows.Count - 3].Cells[1].Value = MainVar.Compute(gridSut.GetColumns(false, "_"), MainVar.Operations.Min, deltaInd);
                        gridSut.Rows[showTopTotal ? 4 : gridSut.Rows.Count - 2].Cells[1].Value = MainVar.Compute(gridSut.GetColumns(false, "_"), MainVar.Operations.Avg, deltaInd);
                        gridSut.Rows[showTopTotal ? 5 : gridSut.Rows.Count - 1].Cells[1].Value = MainVar.Compute(gridSut.GetColumns(false, "_"), MainVar.Operations.Max, deltaInd);
                        foreach (int grId in groupsDict.Keys)
                        {
                            if (SutType == 4)
                            {
                                foreach (DateTime d in dateSet)
                                {
                                    string s = String.Format("{0}_{1}", grId, d.ToString(MainVar.cDT));
                                    // Each group and date column gets its own min, avg and max in
                                    // the three per-column rows.
                                    gridSut.Rows[showTopTotal ? 0 : gridSut.Rows.Count - 6].Cells[s].Value = MainVar.Compute(gridSut.GetColumns(true, s), MainVar.Operations.Min, deltaInd);
                                    gridSut.Rows[showTopTotal ? 1 : gridSut.Rows.Count - 5].Cells[s].Value = MainVar.Compute(gridSut.GetColumns(true, s), MainVar.Operations.Avg, deltaInd);
                                    gridSut.Rows[showTopTotal ? 2 : gridSut.Rows.Count - 4].Cells[s].Value = MainVar.Compute(gridSut.GetColumns(true, s), MainVar.Operations.Max, deltaInd);
                                }
                            }
                            else
                            {
                                for (DateTime d = dtSutBeg.Value.Date; d <= dtSutEnd.Value.Date; d = d.AddDays(1.0))
                                {
                                    string s = String.Format("{0}_{1}", grId, d.ToString(MainVar.cDT));
                                    gridSut.Rows[showTopTotal ? 0 : gridSut.Rows.Count - 6].Cells[s].Value = MainVar.Compute(gridSut.GetColumns(true, s), MainVar.Operations.Min, deltaInd);
                                    gridSut.Rows[showTopTotal ? 1 : gridSut.Rows.Count - 5].Cells[s].Value = MainVar.Compute(gridSut.GetColumns(true, s), MainVar.Operations.Avg, deltaInd);
                                    gridSut.Rows[showTopTotal ? 2 : gridSut.Rows.Count - 4].Cells[s].Value = MainVar.Compute(gridSut.GetColumns(true, s), MainVar.Operations.Max, deltaInd);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
