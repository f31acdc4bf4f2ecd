/*
 * Builds the daily graph table: from the selected tree nodes, channels, period and mode controls
 * it composes a database-specific aggregation query, loads the result into ds, and lays it out in
 * gridSut with one frozen time column and one or more columns per node, channel and day. The
 * header grids gridSutHeaders, gridSutHeaders2 and gridSutHeaders3 are filled in the same column
 * order as gridSut, and that order is what the width split at the end relies on. The date filters
 * text1 and text2 feed an inner grouping query, which is wrapped in an outer one that scales
 * values and attaches zone colours; result rows then find their cells through names like
 * idnode_dr_date with optional suffixes. Later passes add a 00:00 readings row, 25th-hour rows,
 * total rows and forecast deviation colouring, each depending on the columns and row Tags set up
 * before it.
 */
using ARM;
using ICSharpCode.SharpZipLib.Zip;
using MWControls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ZedGraph;

namespace ARM
{
    public partial class fViewGr : fBaseViewForm
    {
        /// <summary>
        /// Rebuilds everything from the current form state on each call. All four grids lose their
        /// rows and columns before anything is added, so any return after that clearing leaves them
        /// blank or only partly built. Columns must exist before values are placed, because every
        /// value, total and colour is written by looking a cell up through its column name.
        /// </summary>
        public override void RefreshTextData()
        {
            // Runs before the record count check; selFidersAll, read right after, appears in the
            // IN list of that check and of every query below, and strDr, the comma list of
            // channels, feeds the same IN clauses and is later split with int.Parse for each
            // point.
            getAllFiderStr();
            strDr = GetChannels();
            // A count at or above viewF.globalC asks for confirmation with No as the default
            // button; any answer but Yes returns here, before the grids are cleared, so the
            // previous contents stay on screen.
            if (viewF.getRecCount(selFidersAll, strDr, dtSutBeg.Value, dtSutEnd.Value) >= viewF.globalC)
            {

                if (MessageBox.Show(ARM.Properties.CommonResource.msgGlobalCount, ARM.Properties.CommonResource.mAttention,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                {
                    return;
                }
            }

            showColSN = false;
            // A SelectColSN of -1 means no choice was stored yet: it is derived once from
            // ShowBillSer (1 when set, else 0) and written back, and ShowColSN is switched on when
            // ShowBillSer is. lCode then picks both the gridSutHeaders3 caption and the lookup
            // used per point: 0 GetSchetSerial, 1 GetSchetSerialBilling, 2 GetEIC, any other value
            // falls back to GetSchetSerial.
            int lCode = Config.Instance.SelectColSN;
            if (lCode == -1)
            {
                Config.Instance.ShowColSN = Config.Instance.ShowColSN || Config.Instance.ShowBillSer;
                lCode = Config.Instance.ShowBillSer ? 1 : 0;
                Config.Instance.SelectColSN = lCode;
            }

            // The serial row is shown when at least one t_schet record of the selected points has
            // dt_end in the half-open range from the start date to the day after the end date, or
            // when ShowColSN is on. For a period of day 1 to day 3 the range is day 1 00:00
            // inclusive to day 4 00:00 exclusive.
            if (mz.ExecQryNE("select dt_end from t_schet where idFiders in ({0}) and dt_end >= {1} and dt_end < {2} \r\n ",
                new object[] { selFidersAll, MainVar.DateToDateTimeFormat(this.dtSutBeg.Value), MainVar.DateToDateTimeFormat(this.dtSutEnd.Value.AddDays(1.0)) }).Rows.Count > 0 ||
                Config.Instance.ShowColSN)
            {
                showColSN = true;
            }

            // Captured once here; it later decides whether a node's column list is cut down to
            // channels that actually returned rows or keeps every selected channel the point has.
            showDrOnlyData = Config.Instance.ShowDrOnlyData;
            // Point id to (day to serial text); filled only when showColSN is set, and read when
            // captioning the per-day columns of gridSutHeaders3, where a missing entry shows as a
            // dash.
            Dictionary<int, Dictionary<DateTime, string>> dtDB = new Dictionary<int, Dictionary<DateTime, string>>();

            // The loss choice is offered only when viewF reports points with loss and neither the
            // technical nor the readings mode is on. When hidden, rbWithoutLoss is forced so the
            // value placement below falls through to real_val2; otherwise the stored
            // DailyGrPanLossRb restores 0 without loss, 1 with loss, anything else loss only.
            panLoss.Visible = viewF.IsFidersWithLoss && (!rbTech.Checked) && (!rbPokaz.Checked);
            if (!panLoss.Visible)
            {
                rbWithoutLoss.Checked = true;
            }
            else
            {
                (Config.Instance.DailyGrPanLossRb == 0 ? rbWithoutLoss : (Config.Instance.DailyGrPanLossRb == 1 ? rbWithLoss : rbLoss)).Checked = true;
            }

            // With saveWins the unit radio buttons follow the stored MainVar.useMW setting instead
            // of the last click.
            if (Config.Instance.saveWins)
            {
                (MainVar.useMW ? rbMW : rbKW).Checked = true;
            }

            // Divisor applied to every value in the outer query and to the 00:00 readings: 1000
            // under useMW, so a stored 2500 shows as 2.5. It also raises the forecast rounding
            // from 2 to 5 decimals.
            int precValue = MainVar.useMW ? 1000 : 1;

            // Minutes since midnight of the two time pickers, e.g. 07:30 gives 450. m shifts the
            // period bounds for SutType 5 and for SutType 2 with cbTime, as well as the start of
            // the first grid row; n is the end of the SutType 2 window.
            int m = stmTime.Value.Hours * 60 + stmTime.Value.Minutes;
            int n = stmTime2.Value.Hours * 60 + stmTime2.Value.Minutes;

            Dictionary<int, string> linkPath = selLinks;


            // Reloads the zone list before cbZoneSut.SelectedValue is read into the zone join of
            // the outer query; SelectedIndex 0 later means colouring by status code instead of by
            // zone.
            LoadZone(cbZoneSut.ComboBox,false);
            // usePred adds the difference and percent columns and needs both forecast boxes. preds
            // is the percent threshold for the red highlight pass at the end, or -1 to skip that
            // pass.
            bool usePred = cbUsePred.Checked && cbShowPrognosisAnalysis.Checked;
            double preds = cbPrognosisAnalysisOnlyDiff.Checked ? (double)edPrognosisAnalysisPercent.Value : -1;
            // Mirrors the client-side ordering of node columns chosen from viewF.tsOrder further
            // down, so query rows and columns follow the same order.
            string orderBy = (viewF.tsOrder == ARM.TreeSortOrder.Alphabet) ? "nodename " : "sortnum ";
            // Columns are rebuilt too, since their set depends on the selected points, channels
            // and dates; AutoGenerateColumns is off so gridSut holds only the columns added by
            // name below.
            gridSutHeaders.Rows.Clear();gridSutHeaders.Columns.Clear();
            gridSutHeaders2.Rows.Clear(); gridSutHeaders2.Columns.Clear();
            gridSutHeaders3.Rows.Clear(); gridSutHeaders3.Columns.Clear();
            gridSut.AutoGenerateColumns = false;gridSut.Rows.Clear(); gridSut.Columns.Clear();
            // With a group selected the method stops right after clearing, leaving all grids
            // empty.
            if (this.isGroupSelected())
            {
                return;
            }


            // The date header row is shown only with forecast, where one date spans two or four
            // value columns; its height is pinned to exactly one row.
            if (this.cbUsePred.Checked)
            {
                gridSutHeaders2.Visible = true;
                gridSutHeaders2.Height = gridSutHeaders2.RowTemplate.Height;
            }
            else
            {
                 gridSutHeaders2.Visible = false;
            }

            // The serial row gets the same one-row height when showColSN is set, and is hidden
            // otherwise.
            if (this.showColSN)
            {
                this.gridSutHeaders3.Visible = true;
                this.gridSutHeaders3.Height = this.gridSutHeaders3.RowTemplate.Height;
            }
            else
            {
                this.gridSutHeaders3.Visible = false;
            }

            // gridSutHeaders holds two data rows, point and channel; with ShowFiderPath its column
            // header row carries the path as well, hence three row heights instead of two.
            gridSutHeaders.Height = Config.Instance.ShowFiderPath ? grdHeadersRowHeight * 3 : grdHeadersRowHeight * 2;
            gridSutHeaders.DefaultCellStyle.Alignment = gridSutHeaders.ColumnHeadersDefaultCellStyle.Alignment =
                gridSut.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            gridSutHeaders.DefaultCellStyle.SelectionBackColor = gridSutHeaders.DefaultCellStyle.BackColor = Color.AliceBlue;

            gridSutHeaders2.DefaultCellStyle.Alignment = 
                gridSutHeaders2.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            gridSutHeaders2.DefaultCellStyle.SelectionBackColor = gridSutHeaders2.DefaultCellStyle.BackColor = Color.AliceBlue;

            gridSutHeaders3.DefaultCellStyle.Alignment =
                gridSutHeaders3.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            gridSutHeaders3.DefaultCellStyle.SelectionBackColor = gridSutHeaders3.DefaultCellStyle.BackColor = Color.AliceBlue;

            // Row resizing is off because the header grids have fixed heights sized to their rows.
            this.gridSut.AllowUserToResizeRows = this.gridSutHeaders2.AllowUserToResizeRows = this.gridSutHeaders.AllowUserToResizeRows = false;

            // dsd is the list of days that become column groups per node and channel. Outside
            // SutType 4 it is every calendar day from start to end inclusive, so day 1 to day 3
            // gives three entries; SutType 4 uses dateSet as given.
            List<DateTime> dsd = new List<DateTime>();
            if (SutType != 4)
            {
                for (var d = dtSutBeg.Value.Date; d <= dtSutEnd.Value.Date; d = d.AddDays(1.0))
                {
                   dsd.Add(d);
                }
            }
            else
            {
                dsd = dateSet;
            }

            string sqlText;
            // text1 is the half-open range [start, end + 1 day) used for interval data; text2 is
            // (start, end + 1 day], used by the readings query, so a reading stamped 00:00 after
            // the last day is included and one stamped 00:00 on the first day is not.
            string text1 = "dt>=" + MainVar.DateToDateFormat(dtSutBeg.Value.Date) + " and dt<" + MainVar.DateToDateFormat(dtSutEnd.Value.Date.AddDays(1.0));
                string text2 = "dt>" + MainVar.DateToDateFormat(dtSutBeg.Value.Date) + " and dt<=" + MainVar.DateToDateFormat(dtSutEnd.Value.Date.AddDays(1.0));
            // Number of gridSut columns under each node and channel header: the days in the
            // period, e.g. 3 for day 1 to day 3. It is replaced for SutType 4, multiplied for
            // forecast below, and drives the header widths and the width split at the end.
            this.gridSutColumnCount = (int)dtSutEnd.Value.Date.Subtract(dtSutBeg.Value.Date).TotalDays + 1;
            // SutType 4 uses an OR of one-day ranges, one per dateSet entry; dates D1 and D5 give
            // ((dt>=D1 and dt<D1+1) or (dt>=D5 and dt<D5+1)). sep2 is empty before the first term
            // and " or " before every later one.
            if (SutType == 4)
            {
                text1 = "(";
                text2 = "(";
                string sep2 = "";
                foreach (var dt in dsd)
                {
                    text1 += sep2+"(dt>="+MainVar.DateToDateFormat(dt.Date)+" and dt<"+MainVar.DateToDateFormat(dt.AddDays(1))+")";
                    text2 += sep2 + "(dt>" + MainVar.DateToDateFormat(dt.Date) + " and dt<=" + MainVar.DateToDateFormat(dt.AddDays(1)) + ")";
                    sep2 = " or ";
                }
                text1 += ")";
                text2 += ")";

                gridSutColumnCount = dateSet.Count;
            }
            else if (SutType == 5)
            {
                // SutType 5 shifts each day by m minutes: with m = 480 the text1 range runs from
                // 08:00 on the start date to 08:00 on the day after the end date.
                text1 = string.Format("dt >= {0} AND dt < {1}", MainVar.DateToDateTimeFormat(dtSutBeg.Value.Date.AddMinutes(m)), MainVar.DateToDateTimeFormat(dtSutEnd.Value.Date.AddDays(1.0).AddMinutes(m)));
                text2 = string.Format("dt > {0} AND dt <= {1}", MainVar.DateToDateTimeFormat(dtSutEnd.Value.Date.AddMinutes(m)), MainVar.DateToDateTimeFormat(dtSutEnd.Value.Date.AddDays(1.0).AddMinutes(m)));
            }
            else if (SutType == 2 && cbTime.Checked)
            {
                // An end time of 00:00 (n = 0) means the end of the last day, so the bound moves
                // to the next midnight; e.g. 08:00 to 00:00 on one day gives [that day 08:00, next
                // day 00:00). Any other end time stops on the end date itself.
                if (n > 0)
                {
                    text1 = string.Format("dt >= {0} AND dt < {1}", MainVar.DateToDateTimeFormat(dtSutBeg.Value.Date.AddMinutes(m)), MainVar.DateToDateTimeFormat(dtSutEnd.Value.Date.AddMinutes(n)));
                    text2 = string.Format("dt > {0} AND dt <= {1}", MainVar.DateToDateTimeFormat(dtSutEnd.Value.Date.AddMinutes(m)), MainVar.DateToDateTimeFormat(dtSutEnd.Value.Date.AddMinutes(n)));
                }
                else
                {
                    text1 = string.Format("dt >= {0} AND dt < {1}", MainVar.DateToDateTimeFormat(dtSutBeg.Value.Date.AddMinutes(m)), MainVar.DateToDateTimeFormat(dtSutEnd.Value.Date.AddDays(1.0).AddMinutes(n)));
                    text2 = string.Format("dt > {0} AND dt <= {1}", MainVar.DateToDateTimeFormat(dtSutEnd.Value.Date.AddMinutes(m)), MainVar.DateToDateTimeFormat(dtSutEnd.Value.Date.AddDays(1.0).AddMinutes(n)));
                }
            }


            // With forecast every day gets a value and a forecast column (x2), plus difference and
            // percent columns when usePred (x4); three days with usePred give 12.
            if (this.cbUsePred.Checked)
            {
                if (usePred)
                {
                    gridSutColumnCount *= 4;
                }
                else
                {
                    gridSutColumnCount *= 2;
                }
            }
            // qInterval multiplies real values in the outer query and stays 1 unless power mode
            // sets a factor; gInterval is the row step in minutes and the bucket size of the
            // grouping.
            string qInterval = "1";
            string gInterval = "30";

            // Comma list of the selected tree nodes, each preceded by its link nodes. With nothing
            // selected the string is empty, Substring(1) throws and the catch keeps it empty,
            // which leads to the return below.
            string selNodes = viewF.TreeFider.SelNodes.Values.Cast<object>().Select(x => (MWTreeNodeWrapper)x).Aggregate("", (current, node) => current + ("," + viewF.GetSelectedFiderLinkNodes(node.Node) + "," + (node.Node.Name)));
            try
            {
                selNodes = selNodes.Substring(1);
            }
            catch (Exception e1)
            {

            }

            List<string> selNodesList = new List<string>();
            // Splitting and Distinct drop repeated ids before rejoining, e.g. 5,7,5 becomes 5,7.
            selNodesList = selNodes.Split(',').Select(x => x).Distinct().ToList();
            selNodes = string.Join(",", selNodesList.ToArray());

            // With no node ids nothing could pass the outer filter idnode in (...), so the method
            // stops with the grids cleared.
            if (selNodes == "")
            {
                return;
            }

            // selNodesDop is appended without a separator, so any leading comma has to be part of
            // selNodesDop itself.
            if (showDupl && selNodesDop != "")
            {
                selNodes = selNodes + selNodesDop;
            }

            // For power at 30 minutes, rows whose integration is 0 or 5 are scaled by cnt_koef *
            // 2. With gInterval 30 the inner query gives cnt_koef = (30 / 30) / count(*), so a
            // single half-hour row gets factor 2 and 5 becomes 10; other integration codes keep
            // factor 1.
            if (rbPower.Checked && rb30min.Checked)
            {
                qInterval = @" case WHEN integration IN (0, 5) then cnt_koef * 2 else 1 end ";
            }

            // Hourly rows: gInterval 60 merges two half-hour rows. For power, cnt_koef = (60 / 30)
            // / count(*) is 1 when both halves exist and 2 when only one does, so a lone half-hour
            // value is doubled.
            if (rb60min.Checked)
            {
                gInterval = "60";

                if (rbPower.Checked)
                {
                    qInterval = @" case WHEN integration IN (0, 5) then cnt_koef else 1 end ";
                }
            }
            else if (rbTech.Checked)
            {
                gInterval = GetTechGrafInterval(selFiders, dtSutEnd.Value);

                if (rbPower.Checked)
                {
                    qInterval = " case WHEN integration IN (0, 5) then " + (60 / Int32.Parse(gInterval)).ToString() + " else 1 end ";
                }
                gInterval += ".0";
            }


            string qText;
            // Technical query over v_tech_gr: rows of step grinterval are grouped into buckets of
            // gInterval, bucket = (ind - 1) / (gInterval / grinterval). With grinterval 5 and
            // gInterval 15, ind 1 to 3 fall into bucket 0 and report ind = 1. The channel's
            // integration code picks sum, min, max or avg, and only rows with grinterval not above
            // gInterval are read.
            if (rbTech.Checked)
            {
                qText = 
@"
SELECT {7} dts, {0}fIntervalToStr((max(ind - 1) / (cast({1} as integer) / grinterval) + 1), cast({1} as integer)) as tms, namefider, tg.idfiders, koef,
	case (coalesce(ch.integration,0)) 
                when 0 then sum(val * koef)
                when 1 then min(val * koef)
                when 2 then max(val * koef)
                when 3 then avg(val * koef)
                when 4 then max(val * koef)
                when 5 then sum(val * koef)
            end as real_val2, 
	max(rcode) as rcode, min(dt) as dt, {6}(cast((max(ind - 1) / ({1} / grinterval) + 1)  as integer)) as ind, tg.dr, ({1} / grinterval) / count(*) as cnt_koef,
	grinterval, cast(round(min(val_pokaz), 6) as float) as val_pokaz, max(tf.etype) as etype, 
	case (coalesce(ch.integration,0)) 
                when 0 then sum(val)
                when 1 then min(val)
                when 2 then max(val)
                when 3 then avg(val)
                when 4 then max(val)
                when 5 then sum(val)
            end as val, ch.integration
FROM v_tech_gr tg
LEFT JOIN (SELECT etype, idfiders FROM t_fiders) tf ON (tf.idfiders = tg.idfiders)
{8}channels_get(tg.idfiders) ch on tg.dr = ch.dr
WHERE grinterval <= {1} AND {2}{4}{5}
GROUP BY tg.idfiders, namefider, {7}, tg.dr, koef, grinterval, {6}((ind - 1) / ({1} / grinterval)), ch.integration";

                // Placeholders: {0} function prefix, {1} interval, {2} date filter, {4} point and
                // channel filter, {5} excludes 25th-hour rows when Show25h so they can be added in
                // a separate pass, {6} trunc on Oracle, {7} dt as a date string, {8} CROSS APPLY
                // on SQL Server or a join elsewhere.
                qText = string.Format(qText, new object[]{ MainVar.FuncPrefix, gInterval, text1, "",
                    string.Format(" AND tg.idfiders IN ({0}) AND tg.dr IN ({1})", selFidersAll, strDr),
                    Config.Instance.Show25h ? " AND h25 = 0" : string.Empty,
                    MainVar.cDB_TYPE == "ORA" ? "trunc" : string.Empty,
                    MainVar.DbDateToDbDateStr("dt"),
                    MainVar.cDB_TYPE == "MS" ? "CROSS APPLY dbo." : "join "});
            }
            else
            {
                // Query over the half-hour rows of d_gr30: the bucket is (ind - 1) / (gInterval /
                // 30), so at 30 minutes every row is its own bucket and at 60 two rows merge. It
                // returns real_val, real_val2 and their difference as loss, each aggregated by the
                // channel's integration code.
                qText = 
@"
SELECT {7} dts, {0}fIntervalToStr((max(ind - 1) / (cast({1} as integer) / 30) + 1), cast({1} as integer)) as tms, tf.namefider, 1.0 as koef,
	case (coalesce(ch.integration,0)) 
                when 0 then sum(real_val)
                when 1 then min(real_val)
                when 2 then max(real_val)
                when 3 then avg(real_val)
                when 4 then max(real_val)
                when 5 then sum(real_val)
            end as real_val, 
	case (coalesce(ch.integration,0)) 
                when 0 then sum(real_val2)
                when 1 then min(real_val2)
                when 2 then max(real_val2)
                when 3 then avg(real_val2)
                when 4 then max(real_val2)
                when 5 then sum(real_val2)
            end as real_val2, 
	case (coalesce(ch.integration,0)) 
                when 0 then sum(real_val - real_val2)
                when 1 then min(real_val - real_val2)
                when 2 then max(real_val - real_val2)
                when 3 then avg(real_val - real_val2)
                when 4 then max(real_val - real_val2)
                when 5 then sum(real_val - real_val2)
            end as loss, 
	max(rcode) as rcode, tg.idfiders, min(dt) as dt,
	{6}(cast((max(ind - 1) / ({1} / 30) + 1) as integer)) as ind, tg.dr, ({1:G} / 30) / count(*) as cnt_koef, min(val_pokaz) as val_pokaz, max(tf.etype) as etype, sum(val) as val{8},ch.integration
FROM d_gr30 tg {9}channels_get(tg.idfiders) ch on tg.dr = ch.dr, t_fiders tf
WHERE tg.idfiders = tf.idfiders AND {2}{4}{5}
GROUP BY tg.idfiders, namefider, {7}, tg.dr, {6}((ind - 1) / ({1} / 30)), ch.integration";

                // Placeholder {8} adds the forecast pr_val only when cbUsePred is checked,
                // aggregated by integration code and divided by precValue; SQL Server rounds
                // through str(x, 15, 2), the other databases through round(x, 2).
                qText = string.Format(qText, new object[] {MainVar.FuncPrefix, gInterval, text1, string.Empty, 
                    string.Format(" AND tg.idfiders IN ({0}) AND tg.dr IN ({1})", selFidersAll, strDr), Config.Instance.Show25h ? " AND h25 = 0" : string.Empty, 
            MainVar.cDB_TYPE == "ORA" ? "trunc" : string.Empty, MainVar.DbDateToDbDateStr("dt"), this.cbUsePred.Checked ? (MainVar.cDB_TYPE == "MS" ? string.Format(", cast(str(\r\nCASE (COALESCE(ch.integration, 0))             \r\n            WHEN 0 THEN SUM(tg.pr_val)            \r\n            WHEN 1 THEN MIN(tg.pr_val)            \r\n            WHEN 2 THEN MAX(tg.pr_val)            \r\n            WHEN 3 THEN AVG(tg.pr_val)            \r\n            WHEN 4 THEN MAX(tg.pr_val)             \r\n            WHEN 5 THEN SUM(tg.pr_val)        \r\n        END\r\n, 15, 2) as float)/{0} as pr_val ", precValue) : string.Format(", \r\nCASE (COALESCE(ch.integration, 0))             \r\n            WHEN 0 THEN SUM(cast(round(tg.pr_val, 2) as float))            \r\n            WHEN 1 THEN MIN(cast(round(tg.pr_val, 2) as float))            \r\n            WHEN 2 THEN MAX(cast(round(tg.pr_val, 2) as float))            \r\n            WHEN 3 THEN AVG(cast(round(tg.pr_val, 2) as float))            \r\n            WHEN 4 THEN MAX(cast(round(tg.pr_val, 2) as float))             \r\n            WHEN 5 THEN SUM(cast(round(tg.pr_val, 2) as float))        \r\n        END\r\n/{0} as pr_val ", precValue)) : "", 
                    (MainVar.cDB_TYPE == "MS" ? "CROSS APPLY dbo." : "join ")});
            }
            // Outer query: scales values by qInterval, divides by precValue, shows the node name
            // for LINK nodes, keeps only nodes in selNodes and attaches a zone colour. A zone
            // matches for dt's month when (ind - 1) >= (startw - 1) * 30 / gInterval and (ind - 1)
            // < endw * 30 / gInterval; with gInterval 60, startw 15 and endw 20 that is ind 8 to
            // 10.
            sqlText =
@"
SELECT dts, g.tms, case when (ct.typedenom = 'LINK') then ct.nodename else g.namefider end as namefider, 
{0}/{6} as real_val2, g.idfiders, g.dt, g.ind, g.dr, g.cnt_koef, g.rcode, g.val_pokaz / {6} as val_pokaz, val/{6} as val, z.color,  ct.sortnum, ct.nodename, etype{1}, ct.idnode, z.idstree{9}, g.integration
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
ORDER BY {11}
";
            // SQL Server keeps six decimals through str(x, 15, 6) cast to float, the others
            // through round(x, 6). Technical mode selects grinterval instead of real_val and loss;
            // forecast pr_val keeps 5 decimals under megawatt units and 2 otherwise.
            sqlText = string.Format(sqlText, new object[]{
                MainVar.cDB_TYPE == "MS" ? string.Format("cast(str(g.real_val2 * {0}, 15, 6) as float)", qInterval) : string.Format("cast(round(g.real_val2 * {0} , 6) as float)",qInterval),
                rbTech.Checked ? ", grinterval" : string.Format(", {0} / {1} as real_val, g.loss / {1} as loss", MainVar.cDB_TYPE == "MS" ? string.Format("cast(str(g.real_val * {0}, 15, 6) as float)",qInterval) : string.Format("cast(round(g.real_val * {0} , 6) as float)",qInterval), precValue),
                qText,
                cbZoneSut.SelectedValue,
                gInterval,
                MainVar.cDB_TYPE == "ORA" ? "extract(month from g.dt)" : MainVar.cDB_TYPE == "MS" ? "month(g.dt)" : "DATE_PART('MONTH', g.dt)",
                precValue,
                MainVar.DateToDateFormat(dtSutBeg.Value.Date),
                MainVar.FuncPrefix,
                cbUsePred.Checked ? (MainVar.cDB_TYPE == "MS" ? string.Format(", cast(str(g.pr_val, 15, {0}) as float) as pr_val",(precValue==1000?5:2)) : string.Format(", cast(round(g.pr_val, {0}) as float) as pr_val",(precValue==1000?5:2))) : "",
                selNodes,
                orderBy});

            // A failed query or an empty result returns with the grids cleared and no columns.
            if (!mz.ExecQry(ds, "tblResult", sqlText))
            {
                return;
            }
            if (ds.Tables["tblResult"].Rows.Count == 0)
            {
                return;
            }

            // Technical data has to share one interval: when the minimum and maximum grinterval
            // differ the method stops, and the message appears only when more than one point is
            // selected.
            if (rbTech.Checked)
            {
                object maxInterval = ds.Tables["tblResult"].Compute("Max(grinterval)", String.Empty);
                object minInterval = ds.Tables["tblResult"].Compute("Min(grinterval)", String.Empty);
                if (maxInterval != DBNull.Value && minInterval != DBNull.Value && maxInterval.ToString() != minInterval.ToString())
                {
                    if (selFidersAll.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Length > 1)
                    {
                        Err.ShowError(ARM.Properties.CommonResource.mAttention, ARM.Properties.CommonResource.mDiffIntCountErr);
                    }
                    return;
                }
            }


            // rows gets one entry per tree node; dtDrFiders maps each node to the channels it
            // shows; dtFiders lists every distinct channel in the result.
            List<FiderNameSortNum> rows = new List<FiderNameSortNum>();
            List<int> drFiders = new List<int>();
            Dictionary<int, string> hColumn = new Dictionary<int, string>();
            List<int> dtFiders = new List<int>();
            List<int> dsDrFiders = new List<int>();
            List<int> selDrList = new List<int>();
            Dictionary<int, List<int>> dtDrFiders = new Dictionary<int, List<int>>();


            // Every grid starts with a frozen tms column of equal width so the four grids stay
            // aligned when scrolled sideways; it is wider in power mode.
            this.gridSutHeaders.Columns.Add("tms", ARM.Properties.CommonResource.cPath);
            this.gridSutHeaders.Columns["tms"].SortMode = DataGridViewColumnSortMode.NotSortable;
            this.gridSutHeaders.Columns["tms"].Width = rbPower.Checked ? 125 : 110;
            this.gridSutHeaders.Columns["tms"].Resizable = DataGridViewTriState.False;
            gridSutHeaders.ColumnHeadersVisible = Config.Instance.ShowFiderPath;

            this.gridSutHeaders2.Columns.Add("tms", ARM.Properties.CommonResource.cDate);
            this.gridSutHeaders2.Columns["tms"].SortMode = DataGridViewColumnSortMode.NotSortable;
            this.gridSutHeaders2.Columns["tms"].Width = rbPower.Checked ? 125 : 110;
            this.gridSutHeaders2.Columns["tms"].Resizable = DataGridViewTriState.False;

            // The caption follows lCode: 2 EIC code, 1 billing serial, anything else meter serial.
            this.gridSutHeaders3.Columns.Add("tms", (lCode == 2 ? ARM.Properties.CommonResource.lEICCode : (lCode == 1 ? ARM.Properties.CommonResource.lSerBill : ARM.Properties.CommonResource.LSer)));
            this.gridSutHeaders3.Columns["tms"].SortMode = DataGridViewColumnSortMode.NotSortable;
            this.gridSutHeaders3.Columns["tms"].Width = rbPower.Checked ? 125 : 110;
            this.gridSutHeaders3.Columns["tms"].Resizable = DataGridViewTriState.False;

            // Without forecast the time column caption also refers to the dates in the data column
            // headers; with forecast the dates sit in gridSutHeaders2 instead.
            if (!cbUsePred.Checked)
            {
                this.gridSut.Columns.Add("tms", ARM.Properties.CommonResource.lblTimeSlashData);
            }
            else
            {
                this.gridSut.Columns.Add("tms", ARM.Properties.CommonResource.lblTime);
            }

            this.gridSut.Columns["tms"].Width = this.gridSutHeaders.Columns["tms"].Width;
            this.gridSut.Columns["tms"].Frozen = this.gridSutHeaders.Columns["tms"].Frozen =
                this.gridSutHeaders2.Columns["tms"].Frozen = this.gridSutHeaders3.Columns["tms"].Frozen = true;
            this.gridSut.Columns["tms"].DefaultCellStyle.BackColor = Color.AliceBlue;
            this.gridSut.Columns["tms"].SortMode = DataGridViewColumnSortMode.NotSortable;

            var dtbl1 = ds.Tables["tblResult"].Rows.Cast<DataRow>();

            // Distinct channels: non-negative ones first in ascending order, negative ones after
            // them keyed by absolute value + 4, so {1, 2, -1, 3} sorts by keys 1, 2, 5, 3 into 1,
            // 2, 3, -1.
            dtFiders = dtbl1.Select(r => Convert.ToInt32(r["dr"])).Distinct().OrderBy(dr => dr < 0 ? Math.Abs(dr)+4 : dr).ToList();

            // One entry per idnode, taken from the first result row of that node. If a conversion
            // throws, for instance on a null idnode, the catch groups by idfiders instead, using
            // the point id as idnode and namefider as the name, ordered by sortnum.
            try
            {
                if (viewF.tsOrder == ARM.TreeSortOrder.Alphabet)
                {
                    rows = dtbl1.GroupBy(r => Convert.ToInt32(r["idnode"])).Select(gr => gr.First()).Select(r =>
                    new ARM.fViewGr.FiderNameSortNum(Convert.ToInt32(r["idfiders"]), r["nodename"].ToString(), Convert.ToInt64(r["sortnum"]), Convert.ToByte(r["etype"]), Convert.ToInt32(r["idnode"]))).OrderBy(f => f.name).ToList();
                }
                else
                {
                    rows = dtbl1.GroupBy(r => Convert.ToInt32(r["idnode"])).Select(gr => gr.First()).Select(r =>
                     new ARM.fViewGr.FiderNameSortNum(Convert.ToInt32(r["idfiders"]), r["nodename"].ToString(), Convert.ToInt64(r["sortnum"]), Convert.ToByte(r["etype"]), Convert.ToInt32(r["idnode"]))).OrderBy(f => f.sortNum).ToList();
                }
            }
            catch (Exception es)
            {
                rows = dtbl1.GroupBy(r => Convert.ToInt32(r["idfiders"])).Select(gr => gr.First()).Select(r =>
                    new ARM.fViewGr.FiderNameSortNum(Convert.ToInt32(r["idfiders"]), r["namefider"].ToString(), Convert.ToInt64(r["sortnum"]), Convert.ToByte(r["etype"]), Convert.ToInt32(r["idfiders"]))).OrderBy(f => f.sortNum).ToList();
            }

            // For each node the point's channel list is read from channels_get and passed through
            // GetChannelsFider; drFiders holds the channels with data for this point, ordered like
            // dtFiders.
            string sqlText2 = "select dr from channels_get({0})";

            foreach (var row in rows)
            {
                mz.ExecQry(ds, "drDB", sqlText2, new object[] { row.id });
                dsDrFiders = ds.Tables["drDB"].Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["dr"])).ToList();
                
                List<int> channelFiders = GetChannelsFider(dsDrFiders);

                selDrList = new List<int>();
                selDrList = strDr.Split(',').Select(int.Parse).ToList();

                drFiders = dtbl1.Where(r => Convert.ToInt32(r["idfiders"]) == row.id).Select(r => Convert.ToInt32(r["dr"])).Distinct().OrderBy(dr => dr >= 0 ? dr : Math.Abs(dr)+4).ToList();

                List<int> ds1 = new List<int>();

                
                // With showDrOnlyData a node shows only channels present in the whole result, in
                // the point's list and in its own rows. Otherwise it shows every selected channel
                // on the point's list, even without data; strDr 1,2,3 with point channels {1,2}
                // gives {1,2}.
                if (showDrOnlyData)
                {
                    ds1 = dtFiders.Intersect(channelFiders).ToList().Intersect(drFiders).ToList().OrderBy(dr => dr).ToList();
                }
                else
                {
                    ds1 = selDrList.Intersect(channelFiders).ToList().OrderBy(dr => dr).ToList();
                }

                // Only the first list stored for a node is kept.
                if (!dtDrFiders.ContainsKey(row.idnode))
                {
                    dtDrFiders.Add(row.idnode, ds1);
                }
            }

            // Per point and day the serial text is looked up; sn is the day in MainVar.cDTime
            // format and is passed only to GetSchetSerial, while cases 1 and 2 do not depend on
            // the day. A repeated day or point keeps its first value.
            if (showColSN)
            {
                string sn = "";
                string pu = "";
                foreach (var row in rows)
                {
                    Dictionary<DateTime, string> temp2 = new Dictionary<DateTime, string>();
                    foreach (var dt in dsd)
                    {
                        sn = dt.ToString(MainVar.cDTime);
                        switch (lCode)
                        {
                            case 0:
                                pu = GetSchetSerial(row.id, sn);
                                break;
                            case 1:
                                pu = GetSchetSerialBilling(row.id);
                                break;
                            case 2:
                                pu = GetEIC(row.id);
                                break;
                            default:
                                pu = GetSchetSerial(row.id, sn);
                                break;
                        }
                        if (!temp2.ContainsKey(dt))
                        {
                            temp2.Add(dt, pu);
                        }
                    }
                    if (!dtDB.ContainsKey(row.id))
                    {
                        dtDB.Add(row.id, temp2);
                    }
                }
            }

            // Values of the two gridSutHeaders rows: slot 0 holds the row captions, one slot per
            // displayed node and channel follows, and the last slot stays null for the ForScroll
            // column added at the end. Two nodes with two channels each give 6 slots; ind is
            // pre-incremented so the first channel lands in slot 1.
            object[] o1 = new object[dtDrFiders.Values.Sum(list => list.Count) + 2];
            object[] o2 = new object[o1.Length];
            int ind = 0;
            o1[0] =  ARM.Properties.CommonResource.cPoint;
            o2[0] = ARM.Properties.CommonResource.arm_cChannel;
            o1[o1.Length - 1] = o2[o2.Length - 1] = null;
            // For every node and channel one column goes into gridSutHeaders and, for each day,
            // columns go into gridSutHeaders2, gridSutHeaders3 and gridSut, in the same order in
            // every grid. The width split at the end finds the gridSut columns under header column
            // i purely by position.
            foreach (var r in rows)
            {
                selDrList = dtDrFiders[r.idnode];

                string sSelName;

                // The path caption is the point path when ShowFiderPath is on, replaced by the
                // selLinks text when the point has an entry there.
                sSelName = (Config.Instance.ShowFiderPath ? GetFiderPath(r.id) : string.Empty);

                if (selLinks.ContainsKey(r.id))
                {
                    sSelName = selLinks[r.id];
                }

                string serialNumber = string.Empty;
                // Point-level serial shown next to the name in row o1 as "name (serial)"; case 0
                // passes an empty date string, unlike the per-day lookup above.
                if (showColSN)
                {
                    switch (lCode)
                    {
                        case 0:
                            serialNumber = GetSchetSerial(r.id, "");
                            break;
                        case 1:
                            serialNumber = GetSchetSerialBilling(r.id);
                            break;
                        case 2:
                            serialNumber = GetEIC(r.id);
                            break;
                        default:
                            serialNumber = GetSchetSerial(r.id, "");
                            break;
                    }
                }

                foreach (var dr in selDrList)
                {
                    string str = string.Empty;
                    if (r.eType == 1)
                    {
                        if ((!this.rbPower.Checked) || this.rbPokaz.Checked)
                        {
                            str = "*" + ARM.Properties.CommonResource.lblMultiplyHour;
                        }
                        else
                        {
                            str = string.Empty;
                        }
                    }
                    else
                    {
                        MainVar.DirectionToUnitEType(r.eType, dr, this.rbPower.Checked);
                    }
                    // Header width from gridSutColumnCount: 1 gives 150, 2 gives 200, 4 gives 400,
                    // any other count 85 per column, so three days give 255 and three days with
                    // usePred (12) give 1020.
                    string key = string.Format("{0}_{1}", r.idnode, dr);
                    this.gridSutHeaders.Columns.Add(key, Config.Instance.ShowFiderPath ? sSelName : string.Empty);
                    this.gridSutHeaders.Columns[key].SortMode = DataGridViewColumnSortMode.NotSortable;
                    this.gridSutHeaders.Columns[key].FillWeight = 1.0f;
                    this.gridSutHeaders.Columns[key].Width = gridSutColumnCount == 1 ? 150 :
                        gridSutColumnCount == 2 ? 200 : gridSutColumnCount == 4 ? 400 : 85 * gridSutColumnCount;
                    o1[++ind] = showColSN ? string.Format("{0} ({1})", r.name, serialNumber) : string.Format("{0}", r.name);
                    
                    // Channel caption. For channels 1 to 4 the node's MAINSOURCE parameter with
                    // the latest dateval not after the reference date (end date when dtSutEnd is
                    // visible, else start) selects a TYPESOURCE name that is appended; when that
                    // parameter is 0 or empty and TYPESOURCE entries exist, the meter label is
                    // appended instead.
                    string sourceText = MainVar.DirectionToStr(dr, (int)viewF.EType, isCheckSource);
                    if (dr == 1 || dr == 2 || dr == 3 || dr == 4)
                    {
                        int drId = r.idnode;
                        string first = dtSutEnd.Visible != true ? MainVar.DateToDateFormat(dtSutBeg.Value.Date) : MainVar.DateToDateFormat(dtSutEnd.Value.Date);
                        string typeSource = mz.GetStringNE("select paramval from t_nodeparam where paramdenom = 'MAINSOURCE' \r\nand idnode =  {0}  and dateval = ( select max(dateval) from t_nodeparam where paramdenom = 'MAINSOURCE' \r\nand idnode = {0}  and dateval <= {1})", new object[]{drId, first});
                        if (typeSource!="0" && typeSource != "")
                        {
                            string typeSource1 = "";
                            typeSource1 = mz.GetStringNE("select name_param from sp_list \r\n    where denom = 'TYPESOURCE' and val= (select paramval from t_nodeparam where paramdenom = 'MAINSOURCE' \r\nand idnode = {0} \r\nand dateval = ( select max(dateval) from t_nodeparam where paramdenom = 'MAINSOURCE' \r\nand idnode = {0}  and dateval <= {1}))", new object[] { drId, first });
                            sourceText = typeSource1 == "" ? sourceText : sourceText + " (" + typeSource1 + ") " + ARM.Properties.CommonResource.rbRegular;
                        }
                        else
                        {
                            if (mz.Exists("select 1 from sp_list where denom='TYPESOURCE'"))
                            {
                                sourceText = sourceText + " ("+ARM.Properties.CommonResource.cMeter+") " + ARM.Properties.CommonResource.rbRegular;
                            }
                        }
                    }

                    string column = string.Format("{0}", sourceText);

                    o2[ind] = column;
                    // Without forecast each day adds a date column to gridSutHeaders2 (suffix h),
                    // a serial column to gridSutHeaders3 (suffix s) and a value column
                    // node_dr_date to gridSut. SutType 5 date captions read "day - next day"
                    // because its window crosses midnight.
                    foreach (var dt in dsd)
                    {
                        if (!this.cbUsePred.Checked)
                        {
                            key = string.Format("{0}_{1}_{2}_{3}", r.idnode, dr, dt.ToString(MainVar.cDT), "h");
                            string colName = SutType != 5 ? dt.ToShortDateString() : string.Format("{0} - {1}", dt.ToShortDateString(), dt.AddDays(1.0).ToShortDateString());
                            this.gridSutHeaders2.Columns.Add(key, colName);
                            this.gridSutHeaders2.Columns[key].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                            this.gridSutHeaders2.Columns[key].SortMode = DataGridViewColumnSortMode.NotSortable;
                            this.gridSutHeaders2.Columns[key].FillWeight = 1.0f;
                            this.gridSutHeaders2.Columns[key].Tag = (rbPokaz.Checked ? Config.Instance.PrecisionAutoread : Config.Instance.PrecisionGR);

                            // The caption is the serial recorded for this point and day, or a dash
                            // when there is none.
                            key = string.Format("{0}_{1}_{2}_{3}", r.idnode, dr, dt.ToString(MainVar.cDT), "s");
                            string sNum = dt.ToString(MainVar.cDT);
                            string sSerial = "-";
                            if (dtDB.ContainsKey(r.id) && dtDB[r.id].ContainsKey(dt))
                            {
                                dtDB[r.id].TryGetValue(dt, out sSerial);
                            }
                            this.gridSutHeaders3.Columns.Add(key, sSerial);
                            this.gridSutHeaders3.Columns[key].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                            this.gridSutHeaders3.Columns[key].SortMode = DataGridViewColumnSortMode.NotSortable;
                            this.gridSutHeaders3.Columns[key].FillWeight = 1.0f;

                            key = string.Format("{0}_{1}_{2}", r.idnode, dr, dt.ToString(MainVar.cDT));
                            colName = dt.ToShortDateString();
                            this.gridSut.Columns.Add(key, colName);
                            this.gridSut.Columns[key].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                            this.gridSut.Columns[key].SortMode = DataGridViewColumnSortMode.NotSortable;
                            this.gridSut.Columns[key].FillWeight = 1.0f;

                            // The Tag is a list whose first item is the display precision;
                            // integration codes are appended as values are placed, and the totals
                            // read the first code as tag[1].
                            this.gridSut.Columns[key].Tag = (!this.rbPokaz.Checked ? new List<object>() { Config.Instance.PrecisionGR } : new List<object>() { Config.Instance.PrecisionAutoread } );
                        }
                        else
                        {
                            // With forecast gridSutHeaders2 and gridSutHeaders3 still get one
                            // column per day, while gridSut gets value v and forecast p, plus dif
                            // and dif_p when usePred; the header columns are widened later to
                            // cover two or four gridSut columns.
                            key = string.Format("{0}_{1}_{2}_{3}", r.idnode, dr, dt.ToString(MainVar.cDT), "h");
                            string colName = dt.ToShortDateString();
                            this.gridSutHeaders2.Columns.Add(key, colName);
                            this.gridSutHeaders2.Columns[key].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                            this.gridSutHeaders2.Columns[key].SortMode = DataGridViewColumnSortMode.NotSortable;
                            this.gridSutHeaders2.Columns[key].FillWeight = 1.0f;
                            this.gridSutHeaders2.Columns[key].Tag = (rbPokaz.Checked ? Config.Instance.PrecisionAutoread : Config.Instance.PrecisionGR);

                            key = string.Format("{0}_{1}_{2}_{3}", r.idnode, dr, dt.ToString(MainVar.cDT), "s");
                            string sNum = dt.ToString(MainVar.cDT);
                            string sSerial = "-";
                            if (dtDB.ContainsKey(r.id) && dtDB[r.id].ContainsKey(dt))
                            {
                                dtDB[r.id].TryGetValue(dt, out sSerial);
                            }
                            this.gridSutHeaders3.Columns.Add(key, sSerial);
                            this.gridSutHeaders3.Columns[key].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                            this.gridSutHeaders3.Columns[key].SortMode = DataGridViewColumnSortMode.NotSortable;
                            this.gridSutHeaders3.Columns[key].FillWeight = 1.0f;

                            key = string.Format("{0}_{1}_{2}_{3}", r.idnode, dr, dt.ToString(MainVar.cDT), "v");
                            colName = ARM.Properties.CommonResource.cValue;
                            this.gridSut.Columns.Add(key, colName);
                            this.gridSut.Columns[key].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                            this.gridSut.Columns[key].SortMode = DataGridViewColumnSortMode.NotSortable;
                            this.gridSut.Columns[key].FillWeight = 1.0f;
                            this.gridSut.Columns[key].Tag = (!this.rbPokaz.Checked ? new List<object>() { Config.Instance.PrecisionGR } : new List<object>() { Config.Instance.PrecisionAutoread });
                            
                            key = string.Format("{0}_{1}_{2}_{3}", r.idnode, dr, dt.ToString(MainVar.cDT), "p");
                            colName = ARM.Properties.CommonResource.cForecast;
                            this.gridSut.Columns.Add(key, colName);
                            this.gridSut.Columns[key].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                            this.gridSut.Columns[key].SortMode = DataGridViewColumnSortMode.NotSortable;
                            this.gridSut.Columns[key].FillWeight = 1.0f;
                            this.gridSut.Columns[key].Tag = new List<object>() { Config.Instance.PrecisionGR };

                            if (usePred)
                            {
                                key = string.Format("{0}_{1}_{2}_{3}", r.idnode, dr, dt.ToString(MainVar.cDT), "dif");
                                this.gridSut.Columns.Add(key, ARM.Properties.CommonResource.cDiff);
                                this.gridSut.Columns[key].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                this.gridSut.Columns[key].SortMode = DataGridViewColumnSortMode.NotSortable;
                                this.gridSut.Columns[key].FillWeight = 1.0f;
                                this.gridSut.Columns[key].Tag = new List<object>() { Config.Instance.PrecisionGR };

                                key = string.Format("{0}_{1}_{2}_{3}", r.idnode, dr, dt.ToString(MainVar.cDT), "dif_p");
                                this.gridSut.Columns.Add(key, ARM.Properties.CommonResource.lblConsumptionDif);
                                this.gridSut.Columns[key].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                this.gridSut.Columns[key].SortMode = DataGridViewColumnSortMode.NotSortable;
                                this.gridSut.Columns[key].FillWeight = 1.0f;
                                // The percent column formats two decimals and carries no Tag list,
                                // so no integration codes are collected for it.
                                this.gridSut.Columns[key].DefaultCellStyle.Format = "0.00";
                            }
                        }


                    }
                }
            }

            // Both header rows are added at once from o1 and o2; the first cell is unselected so
            // the grid opens without a highlight.
            this.gridSutHeaders.Rows.Add(o1);
            this.gridSutHeaders.Rows.Add(o2);
            this.gridSutHeaders.Rows[0].Cells[0].Selected = false;

            int rowInd = 0;


            // With a SutType 2 time window the rows still start at 00:00, and rows outside the
            // window are hidden later by their Tag. Other types keep m, e.g. SutType 5 with m =
            // 480 lists 08:00 through 07:30 of the next day.
            if (SutType == 2 && cbTime.Checked)
            {
                m = 0;
            }
            // One row per gInterval over 24 hours: 30 minutes gives 48 rows, 60 gives 24, a
            // technical 15 gives 96. Each Tag is the 1-based slot from clock time, (hour * 60 +
            // minute) / interval + 1, so 08:30 at 30 minutes is 18; with a shift the Tags wrap
            // back to 1 after midnight.
            for (var tm = new DateTime(1, 1, 1, 0, 0, 0).AddMinutes(m); tm < new DateTime(1, 1, 2, 0, 0, 0).AddMinutes(m); tm = tm.AddMinutes(Convert.ToDouble(gInterval)))
            {
                // Readings show a point in time, the other modes a range from slot start to slot
                // end.
                string text = rbPokaz.Checked ? String.Format("{0:HH:mm}", tm) : String.Format("{0:HH:mm}-{1:HH:mm}", tm, tm.AddMinutes(Convert.ToDouble(gInterval)));
                rowInd = this.gridSut.Rows.Add();
                this.gridSut.Rows[rowInd].Cells["tms"].Value = text;
                this.gridSut.Rows[rowInd].Tag = (int)((tm.Hour * 60 + tm.Minute) / Convert.ToDouble(gInterval) + 1);

                // The row that starts one interval before midnight ends at 24:00 instead of 00:00,
                // e.g. 23:30-24:00.
                if (tm == new DateTime(1, 1, 2, 0, 0, 0).AddMinutes(-Convert.ToDouble(gInterval)))
                {
                    this.gridSut.Rows[rowInd].Cells["tms"].Value = string.Format("{0:HH:mm}{1}", tm, rbPokaz.Checked ? string.Empty : "-24:00");
                }
            }

            // Cell references are reused across result rows; dcTemp2 to dcTemp4 are assigned only
            // in forecast mode.
            DataGridViewCell dcTemp = null;
            DataGridViewCell dcTemp2 = null;
            DataGridViewCell dcTemp3 = null;
            DataGridViewCell dcTemp4 = null;
            foreach (DataRow row in ds.Tables["tblResult"].Rows)
            {
                // ind from the query is the slot; values below 1 are treated as 1 and slots beyond
                // the last grid row are dropped.
                int rowIndex = Convert.ToInt32(row["ind"]);
                rowIndex = rowIndex > 0 ? rowIndex : 1;
                if (rowIndex > this.gridSut.Rows.Count)
                {
                    continue;
                }
                // Date part of the column key: dts as returned for most types; for SutType 5 it is
                // dt moved back by m minutes, so with m = 480 a row at 03:00 on day 2 goes to day
                // 1's column.
                string k = SutType != 5 ? row["dts"].ToString() : ((DateTime)row["dt"]).AddMinutes(-m).Date.ToString(MainVar.cDT);
                // A row is placed only when its value column exists, either node_dr_date or the
                // shorter node_date form. In forecast mode it also needs its v or p column or the
                // node_date form, otherwise it is skipped.
                if (cbUsePred.Checked || this.gridSut.Columns.Contains(string.Format("{0}_{1}_{2}", row["idnode"], row["dr"], k)) || this.gridSut.Columns.Contains(string.Format("{0}_{1}", row["idnode"], k)))
                {

                    if (cbUsePred.Checked && !this.gridSut.Columns.Contains(string.Format("{0}_{1}_{2}_{3}", row["idnode"], row["dr"], k, "v")) &&
                        !this.gridSut.Columns.Contains(string.Format("{0}_{1}_{2}_{3}", row["idnode"], row["dr"], k, "p")) &&
                        !this.gridSut.Columns.Contains(string.Format("{0}_{1}", row["idnode"], k))
                        )
                    {
                        continue;
                    }

                    if (!cbUsePred.Checked)
                    {
                        // Points of etype 1 and rows whose node_dr_date column exists use the
                        // per-channel key; other rows fall back to node_date.
                        if (Convert.ToByte(row["etype"]) == 1 || this.gridSut.Columns.Contains(string.Format("{0}_{1}_{2}", row["idnode"], row["dr"], k)))
                        {
                            dcTemp = this.gridSut.RowByInd(rowIndex).Cells[string.Format("{0}_{1}_{2}", row["idnode"], row["dr"], k)];
                        }
                        else
                        {
                            dcTemp = this.gridSut.RowByInd(rowIndex).Cells[string.Format("{0}_{1}", row["idnode"], k)];
                        }
                    }
                    else
                    {
                        // In forecast mode the value goes to v and the forecast to p; the dif and
                        // dif_p cells are fetched only with usePred.
                        if (Convert.ToByte(row["etype"]) == 1 || this.gridSut.Columns.Contains(string.Format("{0}_{1}_{2}_{3}", row["idnode"], row["dr"], k, "v")))
                        {
                            dcTemp = this.gridSut.RowByInd(rowIndex).Cells[string.Format("{0}_{1}_{2}_{3}", row["idnode"], row["dr"], k, "v")];

                            if (Convert.ToByte(row["etype"]) == 1 || this.gridSut.Columns.Contains(string.Format("{0}_{1}_{2}_{3}", row["idnode"], row["dr"], k, "p")))
                            {
                                dcTemp2 = this.gridSut.RowByInd(rowIndex).Cells[string.Format("{0}_{1}_{2}_{3}", row["idnode"], row["dr"], k, "p")];

                                if (usePred)
                                {
                                    dcTemp3 = this.gridSut.RowByInd(rowIndex).Cells[string.Format("{0}_{1}_{2}_{3}", row["idnode"], row["dr"], k, "dif")];
                                    dcTemp4 = this.gridSut.RowByInd(rowIndex).Cells[string.Format("{0}_{1}_{2}_{3}", row["idnode"], row["dr"], k, "dif_p")];
                                }
                            }
                        }
                        else
                        {
                            dcTemp = this.gridSut.RowByInd(rowIndex).Cells[string.Format("{0}_{1}", row["idnode"], k)];
                        }
                    }

                    // Shown value by mode: readings val_pokaz, with loss real_val, loss only loss,
                    // otherwise real_val2, which is also the forced choice when the loss panel is
                    // hidden.
                    if (this.rbPokaz.Checked)
                    {
                        dcTemp.Value = row["val_pokaz"];
                    }
                    else if (this.rbWithLoss.Checked)
                    {
                        dcTemp.Value = row["real_val"];
                    }
                    else if (this.rbLoss.Checked)
                    {
                        dcTemp.Value = row["loss"];
                    }
                    else
                    {
                        dcTemp.Value = row["real_val2"];
                    }
                    // The row's integration code is appended to the column Tag list, with 5 stored
                    // as 0; tag[1], the first code appended, later selects the total operation for
                    // that column.
                    List<object> tag = this.gridSut.Columns[dcTemp.ColumnIndex].Tag as List<object>;
                    if (tag != null)
                    {
                        tag.Add(row["integration"].ToString() == "5" ? 0 : row["integration"]);
                    }

                    if (cbUsePred.Checked && dcTemp2 != null)
                    {
                        dcTemp2.Value = row["pr_val"];
                        tag = this.gridSut.Columns[dcTemp2.ColumnIndex].Tag as List<object>;
                        if (tag != null)
                        {
                            tag.Add(row["integration"].ToString() == "5" ? 0 : row["integration"]);
                        }
                        if (usePred)
                        {
                            // dif = value - forecast; dif_p = value / forecast * 100 - 100 rounded
                            // to 2 decimals, so 110 against 100 gives 10 and 10. A zero forecast
                            // yields 100 when the value is non-zero and 0 when both are zero, so
                            // no division by zero happens.
                            if (dcTemp.Value.ToString() != "" && dcTemp2.Value.ToString() != "")
                            {
                                dcTemp3.Value = double.Parse(dcTemp.Value.ToString()) - double.Parse(dcTemp2.Value.ToString());
                                if (double.Parse(dcTemp2.Value.ToString()) == 0)
                                {
                                    if (double.Parse(dcTemp.Value.ToString()) != 0)
                                    {
                                        dcTemp4.Value = 100;
                                    }
                                    else
                                    {
                                        dcTemp4.Value = 0;
                                    }
                                }
                                else
                                {
                                    dcTemp4.Value = Math.Round((double.Parse(dcTemp.Value.ToString()) / double.Parse(dcTemp2.Value.ToString()) * 100 - 100), 2);
                                }
                            }
                        }
                    }

                    // With a zone selected (index not 0) the cell takes the zone colour returned
                    // with the row when present; otherwise rcode picks the colour through
                    // MainVar.Rcode2Color, and Color.Empty leaves the cell as it was. Forecast
                    // cells copy the zone colour or get Linen.
                    if (cbZoneSut.SelectedIndex != 0)
                    {
                        if (row["color"] != DBNull.Value)
                        {
                            dcTemp.Style.BackColor = Color.FromArgb(Convert.ToInt32(row["color"]));
                        }

                        if (dcTemp2 != null)
                        {
                            dcTemp2.Style.BackColor = dcTemp.Style.BackColor;
                        }
                    }
                    else
                    {
                        Color color = MainVar.Rcode2Color((MainVar.Rcode)Convert.ToInt32(row["rcode"]));
                        if (color != Color.Empty)
                        {
                            dcTemp.Style.BackColor = color;
                        }

                        if (dcTemp2 != null)
                        {
                            dcTemp2.Style.BackColor = color = Color.Linen;
                        }
                    }

                    // In readings mode the cell Tag stores val + val_pokaz for the fill-down pass
                    // below.
                    if (this.rbPokaz.Checked && row["val"] != DBNull.Value && row["val_pokaz"] != DBNull.Value)
                    {
                        dcTemp.Tag = Convert.ToDouble(row["val"]) + Convert.ToDouble(row["val_pokaz"]);
                    }
                    // Limit marking applies only in power mode with cbLim, for channel 1, a
                    // non-null value and a zone tree id. fgetlimit is asked for the node's limit
                    // at the row time; a positive limit turns the text red when the value reaches
                    // it, and zero or less means no limit.
                    if (rbPower.Checked && cbLim.Checked && row["dr"].ToString() == "1" && dcTemp.Value != DBNull.Value && row["idstree"] != DBNull.Value)
                    {
                        double limit = mz.GetDoubleNE("select * from fgetlimit ({0},{1},{2},{3})", new object[] { row["idnode"], row["idstree"], 1, MainVar.DateToDateTimeFormatNoZone(Convert.ToDateTime(row["dt"])) });
                        if (limit > 0)
                        {
                            if (Convert.ToDouble(dcTemp.Value) >= limit)
                            {
                                dcTemp.Style.ForeColor = Color.Red;
                            }
                        }
                    }
                }
            }

            // Each tagged cell copies its Tag into the cell directly below when that cell has no
            // value, so a slot without its own reading shows the figure carried down from the slot
            // above.
            if (this.rbPokaz.Checked)
            {
                foreach (DataGridViewRow rowGrid in this.gridSut.Rows)
                {
                    foreach (DataGridViewCell c in rowGrid.Cells)
                    {
                        if (c.Tag != null && this.gridSut.Rows.Count > rowGrid.Index + 1)
                        {
                            if (this.gridSut.Rows[rowGrid.Index + 1].Cells[c.ColumnIndex].Value == null)
                            {
                                this.gridSut.Rows[rowGrid.Index + 1].Cells[c.ColumnIndex].Value = c.Tag;
                            }
                        }
                    }
                }
            }

            // A trailing 00:00 row of midnight readings is added only in readings mode, when the
            // day is not shifted (SutType 5 needs m <= 0) and no SutType 2 time window is set.
            if (rbPokaz.Checked && (SutType != 5 || m <= 0) && (SutType != 2 || !cbTime.Checked))
            {
                StringBuilder strPoints = new StringBuilder();
                foreach (var row in rows)
                {
                    strPoints.AppendFormat("{0},", row.id);
                }
                // The technical variant prefers zn1_tech and rcode_tech over the plain columns
                // through coalesce; both variants read d_autoread with text2, so readings at 00:00
                // after the last day are included.
                if (this.rbTech.Checked)
                {
                    sqlText = string.Format(@"SELECT idnode, idfiders, dt, coalesce(zn1_tech, zn1) as zn1, dr, coalesce(rcode_tech, rcode) as rcode, ct.sortnum, ct.nodename 
FROM d_autoread g 
LEFT JOIN (  SELECT objref, idnode, typedenom, nodename, sortnum  
FROM t_conftree  
WHERE typedenom = 'FIDER' OR typedenom = 'CALCDATA' OR typedenom = 'LINK' ) ct ON (  g.idfiders = ct.objref ) 
WHERE idnode in ({3}) 
 and  idfiders IN ({0}) AND dr IN ({1}) AND {2}",
                    new object[]{
                    strPoints.ToString().Trim(',').Trim(',').Trim(',').Trim(','),
                    this.strDr,
                    text2,
                    selNodes});
                }
                else
                {
                    sqlText = string.Format(@"SELECT idnode, idfiders, dt, zn1, dr, rcode, ct.sortnum, ct.nodename 
FROM d_autoread g
LEFT JOIN (  SELECT objref, idnode, typedenom, nodename, sortnum  
FROM t_conftree  
WHERE typedenom = 'FIDER' OR typedenom = 'CALCDATA' OR typedenom = 'LINK' ) ct ON (  g.idfiders = ct.objref ) 
WHERE idnode in ({3}) 
 and idfiders IN ({0}) AND dr IN ({1}) AND {2}",
                    new object[]{
                    strPoints.ToString().Trim(','),
                    this.strDr,
                    text2,
                    selNodes});
                }

                // A reading at exactly 00:00 on day D + 1 goes into the 00:00 row under day D's
                // column. A missing column skips the reading and an unparsable zn1 leaves the cell
                // empty. In zone mode the colour is copied from the first row's cell of that
                // column.
                if (mz.ExecQry(ds, "tblAutoread", sqlText))
                {
                    rowInd = this.gridSut.Rows.Add();
                    this.gridSut.Rows[rowInd].Cells["tms"].Value = "00:00";
                    foreach (DataRow row in ds.Tables["tblAutoread"].Rows)
                    {
                        // Readings without a status code are not shown.
                        if (row["rcode"].ToString() == "")
                        {
                            continue;
                        }

                        if (Convert.ToDateTime(row["dt"]).Hour == 0 && Convert.ToDateTime(row["dt"]).Minute == 0)
                        {
                            try
                            {
                                dcTemp = gridSut.Rows[rowInd].Cells[string.Format("{0}_{1}_{2}", row["idnode"], row["dr"], Convert.ToDateTime(row["dt"]).AddDays(-1.0).ToString(MainVar.cDT))];
                            }
                            catch
                            {
                                continue;
                            }
                            try
                            {
                                dcTemp.Value = double.Parse(row["zn1"].ToString()) / precValue;
                            }
                            catch
                            {
                            }

                            if (cbZoneSut.SelectedIndex != 0)
                            {
                                dcTemp.Style.BackColor = this.gridSut.Rows[0].Cells[dcTemp.ColumnIndex].Style.BackColor;
                            }
                            else
                            {
                                Color color = MainVar.Rcode2Color((MainVar.Rcode)Convert.ToInt32(row["rcode"]));
                                if (color != Color.Empty)
                                {
                                    dcTemp.Style.BackColor = color;
                                }
                            }
                        }
                    }
                }
            }

            // With Show25h the main queries excluded rows with h25 set; this pass reads only those
            // rows (h25 <> 0) and shows them in extra rows inserted after the matching slot.
            if (Config.Instance.Show25h)
            {
                if (this.rbTech.Checked)
                {
                    // Same technical grouping as the main query, restricted to h25 <> 0; here {4}
                    // is the point filter and {5} the join syntax.
                    qText =
@"
SELECT dts, {0}fIntervalToStr((max(ind - 1) / (cast({1} as integer) / grinterval) + 1), cast({1} as integer)) as tms, namefider, tg.idfiders, koef,
	case (coalesce(ch.integration,0)) 
                when 0 then sum(val * koef)
                when 1 then min(val * koef)
                when 2 then max(val * koef)
                when 3 then avg(val * koef)
                when 4 then max(val * koef)
                when 5 then sum(val * koef)
            end as real_val2, 
	max(rcode) as rcode, min(dt) as dt, max(ind - 1) / ({1} / grinterval) + 1 as ind, tg.dr,
	({1} / grinterval) / count(*) as cnt_koef, grinterval, cast(round(min(val_pokaz) , 6) as float) as val_pokaz, max(tf.etype) as etype, ch.integration
FROM v_tech_gr tg
LEFT JOIN (SELECT etype, idfiders FROM t_fiders) tf ON (tf.idfiders = tg.idfiders)
{5}channels_get(tg.idfiders) ch on tg.dr = ch.dr
WHERE grinterval <= {1} AND {2} AND h25 <> 0 {4}
GROUP BY tg.idfiders, namefider, dts, tg.dr, koef, grinterval, ((ind - 1) / ({1} / grinterval)), ch.integration";

                    qText = string.Format(qText, new object[] { MainVar.FuncPrefix, gInterval, text1, "", string.Format(" AND tg.idfiders IN ({0}) AND tg.dr IN ({1})", selFidersAll, strDr),
            MainVar.cDB_TYPE == "MS" ? "CROSS APPLY dbo." : "join " });
                }
                else
                {
                    // Half-hour variant for the 25th hour: {5} is the date string, {6} the
                    // optional forecast column, {7} the join syntax.
                    qText =
@"
SELECT {5} dts, {0}fIntervalToStr((max(ind - 1) / (cast({1} as integer) / 30) + 1), cast({1} as integer)) as tms, tf.namefider, 1.0 as koef,
case (coalesce(ch.integration,0)) 
                when 0 then sum(real_val)
                when 1 then min(real_val)
                when 2 then max(real_val)
                when 3 then avg(real_val)
                when 4 then max(real_val)
                when 5 then sum(real_val)
            end as real_val, 
	case (coalesce(ch.integration,0)) 
                when 0 then sum(real_val2)
                when 1 then min(real_val2)
                when 2 then max(real_val2)
                when 3 then avg(real_val2)
                when 4 then max(real_val2)
                when 5 then sum(real_val2)
            end as real_val2, 
	case (coalesce(ch.integration,0)) 
                when 0 then sum(real_val - real_val2)
                when 1 then min(real_val - real_val2)
                when 2 then max(real_val - real_val2)
                when 3 then avg(real_val - real_val2)
                when 4 then max(real_val - real_val2)
                when 5 then sum(real_val - real_val2)
            end as loss, 
	max(rcode) as rcode, tg.idfiders, min(dt) as dt,
	max(ind - 1) / ({1} / 30) + 1 as ind, tg.dr, ({1:G} / 30) / count(*) as cnt_koef, min(val_pokaz) as val_pokaz, max(tf.etype) as etype{6}, ch.integration
FROM d_gr30 tg {7}channels_get(tg.idfiders) ch on tg.dr = ch.dr, t_fiders tf
WHERE tg.idfiders = tf.idfiders AND {2} AND h25 <> 0 {4}
GROUP BY tg.idfiders, namefider, {5}, tg.dr, ((ind - 1) / ({1} / 30)), ch.integration";

                    qText = string.Format(qText, new object[] {MainVar.FuncPrefix, gInterval, text1, string.Empty, 
                        string.Format(" AND tg.idfiders IN ({0}) AND tg.dr IN ({1})", selFidersAll, strDr), 
                        MainVar.DbDateToDbDateStr("dt"), 
                        this.cbUsePred.Checked ? (MainVar.cDB_TYPE == "MS" ? string.Format(", cast(str(\r\n--sum(tg.pr_val)\r\ncase (coalesce(ch.integration,0)) \r\n                when 0 then sum(tg.pr_val)\r\n                when 1 then min(tg.pr_val)\r\n                when 2 then max(tg.pr_val)\r\n                when 3 then avg(tg.pr_val)\r\n                when 4 then max(tg.pr_val)\r\n                when 5 then sum(tg.pr_val)\r\n            end\r\n, 15, 2) as float)/{0} as pr_val ", precValue) : string.Format(", \r\n--sum(cast(round(tg.pr_val, 2) as float))\r\nCASE (COALESCE(ch.integration, 0))             \r\n            WHEN 0 THEN SUM(cast(round(tg.pr_val, 2) as float))            \r\n            WHEN 1 THEN MIN(cast(round(tg.pr_val, 2) as float))            \r\n            WHEN 2 THEN MAX(cast(round(tg.pr_val, 2) as float))            \r\n            WHEN 3 THEN AVG(cast(round(tg.pr_val, 2) as float))            \r\n            WHEN 4 THEN MAX(cast(round(tg.pr_val, 2) as float))             \r\n            WHEN 5 THEN SUM(cast(round(tg.pr_val, 2) as float))        \r\n        END\r\n/{0} as pr_val ", precValue)) : "", 
                        (MainVar.cDB_TYPE == "MS" ? "CROSS APPLY dbo." : "join ")});
                }

                // Outer query for the extra rows; its zone test is (g.ind - 1) >= (StartW - 1) /
                // (gInterval / 30) and g.ind <= EndW / (gInterval / 30), which at 30 minutes means
                // StartW <= ind <= EndW.
                sqlText = @"
SELECT ct.idnode, g.dts, g.tms, case when(ct.typedenom = 'LINK') then ct.nodename else g.namefider end as namefider, 
{0}/{6} as real_val2, g.idfiders, g.dt, g.ind, g.dr, g.cnt_koef, g.rcode, g.val_pokaz / {6} as val_pokaz, z.color, ct.sortnum, ct.nodename, etype{1}{7}, g.integration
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
	WHERE typedenom = 'FIDER' OR typedenom = 'CALCDATA' OR typedenom = 'LINK'
) ct
ON
(
	g.idfiders = ct.objref
)
where idnode in ({8})
ORDER BY {9}
";

                sqlText = string.Format(sqlText, new object[]{MainVar.cDB_TYPE == "MS" ? string.Format("cast(str(g.real_val2 * {0}, 15, 6) as float)", qInterval) : string.Format("cast(round(g.real_val2 * {0} ,6) as float)",qInterval), rbTech.Checked ? ", grinterval" : string.Format(", {0} / {1} as real_val, g.loss / {1} as loss", MainVar.cDB_TYPE == "MS" ? string.Format("cast(str(g.real_val * {0}, 15, 6) as float)",qInterval) : string.Format("cast(round(g.real_val * {0} , 6) as float)",qInterval), precValue), qText, cbZoneSut.SelectedValue, gInterval,
                    MainVar.cDB_TYPE == "ORA" ? "extract(month from g.dt)" : MainVar.cDB_TYPE == "MS" ? "month(g.dt)" : "DATE_PART('MONTH', g.dt)",
                    precValue,
                    cbUsePred.Checked ? (MainVar.cDB_TYPE == "MS" ? string.Format(", cast(str(g.pr_val, 15, {0}) as float) as pr_val",(precValue==1000?5:2)) : string.Format(", cast(round(g.pr_val, {0}) as float) as pr_val",(precValue==1000?5:2))) : "",
                    selNodes,
                    orderBy});


                if (!mz.ExecQry(this.ds, "tblH25", sqlText))
                {
                    return;
                }

                // For each extra row the grid rows tagged with its slot are collected. When only
                // the normal row exists, a lavender row with the same Tag and time caption is
                // inserted after it; when more exist, the last one is reused, so several extra
                // values for one slot share one row.
                int rId = -1;
                foreach (DataRow row in this.ds.Tables["tblH25"].Rows)
                {
                    int rIndex = Convert.ToInt32(row["ind"]);
                    List<DataGridViewRow> dgvr = this.gridSut.Rows.Cast<DataGridViewRow>().Where(r => r.Tag != null && Convert.ToInt32(r.Tag) == rIndex).ToList();
                    if (dgvr.Count == 1)
                    {
                        DateTime tmZero = new DateTime(1, 1, 1, 0, 0, 0);
                        // The caption time is (slot - 1) * interval after midnight, e.g. slot 5 at
                        // 30 minutes gives 02:00-02:30.
                        DateTime time = tmZero.AddMinutes(Convert.ToDouble(gInterval) * rIndex - Convert.ToDouble(gInterval));
                        string text = rbPokaz.Checked ? String.Format("{0:HH:mm}", time) : String.Format("{0:HH:mm}-{1:HH:mm}", time, time.AddMinutes(Convert.ToDouble(gInterval)));
                        rId = (dgvr.First().Index) + 1;
                        this.gridSut.Rows.Insert(rId, 1);
                        this.gridSut.Rows[rId].Cells["tms"].Value = text;
                        this.gridSut.Rows[rId].Tag = rIndex;
                        this.gridSut.Rows[rId].DefaultCellStyle.BackColor = Color.Lavender;
                        dgvr.Add(this.gridSut.Rows[rId]);
                    }

                    // The column is looked up by dts; when no such column exists the indexer
                    // throws and the key is retried with dts one day earlier, parsed as
                    // dd.MM.yyyy, so a value dated the day after a column's day lands in that
                    // column.
                    string format = "dd.MM.yyyy"; CultureInfo provider = CultureInfo.InvariantCulture;
                    if (!cbUsePred.Checked)
                    {
                        try
                        {
                            dcTemp = dgvr.Last().Cells[string.Format("{0}_{1}_{2}", row["idnode"], row["dr"], row["dts"])];
                        }
                        catch (Exception e1)
                        {
                            string ss = row["dts"].ToString();
                            DateTime ds2 = DateTime.ParseExact(ss, format, provider);
                            ds2 = ds2.AddDays(-1);
                            ss = ds2.ToString(format);

                            dcTemp = dgvr.Last().Cells[string.Format("{0}_{1}_{2}", row["idnode"], row["dr"], ss)];
                        }
                    }
                    else
                    {
                        try
                        {
                            dcTemp = dgvr.Last().Cells[string.Format("{0}_{1}_{2}_{3}", row["idnode"], row["dr"], row["dts"], "v")];
                            dcTemp2 = dgvr.Last().Cells[string.Format("{0}_{1}_{2}_{3}", row["idnode"], row["dr"], row["dts"], "p")];
                            if (usePred)
                            {
                                dcTemp3 = dgvr.Last().Cells[string.Format("{0}_{1}_{2}_{3}", row["idnode"], row["dr"], row["dts"], "dif")];
                                dcTemp4 = dgvr.Last().Cells[string.Format("{0}_{1}_{2}_{3}", row["idnode"], row["dr"], row["dts"], "dif_p")];
                            }
                        }
                        catch (Exception e1)
                        {
                            string ss = row["dts"].ToString();
                            DateTime ds2 = DateTime.ParseExact(ss, format, provider);
                            ds2 = ds2.AddDays(-1);
                            ss = ds2.ToString(format);

                            dcTemp = dgvr.Last().Cells[string.Format("{0}_{1}_{2}_{3}", row["idnode"], row["dr"], ss, "v")];
                            dcTemp2 = dgvr.Last().Cells[string.Format("{0}_{1}_{2}_{3}", row["idnode"], row["dr"], ss, "p")];
                            if (usePred)
                            {
                                dcTemp3 = dgvr.Last().Cells[string.Format("{0}_{1}_{2}_{3}", row["idnode"], row["dr"], ss, "dif")];
                                dcTemp4 = dgvr.Last().Cells[string.Format("{0}_{1}_{2}_{3}", row["idnode"], row["dr"], ss, "dif_p")];
                            }
                        }
                    }
                    // Value, Tag and difference handling follow the main rows above.
                    if (rbPokaz.Checked)
                    {
                        dcTemp.Value = row["val_pokaz"];
                    }
                    else if (this.rbWithLoss.Checked)
                    {
                        dcTemp.Value = row["real_val"];
                    }
                    else if (this.rbLoss.Checked)
                    {
                        dcTemp.Value = row["loss"];
                    }
                    else
                    {
                        dcTemp.Value = row["real_val2"];
                    }
                    List<object> tag = this.gridSut.Columns[dcTemp.ColumnIndex].Tag as List<object>;
                    if (tag != null)
                    {
                        tag.Add(row["integration"].ToString() == "5" ? 0 : row["integration"]);
                    }

                    if (this.cbUsePred.Checked && dcTemp2 != null)
                    {
                        dcTemp2.Value = row["pr_val"];
                        tag = this.gridSut.Columns[dcTemp.ColumnIndex].Tag as List<object>;
                        if (tag != null)
                        {
                            tag.Add(row["integration"].ToString() == "5" ? 0 : row["integration"]);
                        }
                        if (usePred)
                        {
                            if (dcTemp.Value.ToString() != "" && dcTemp2.Value.ToString() != "")
                            {
                                dcTemp3.Value = double.Parse(dcTemp.Value.ToString()) - double.Parse(dcTemp2.Value.ToString());
                                if (double.Parse(dcTemp2.Value.ToString()) == 0)
                                {
                                    if (double.Parse(dcTemp.Value.ToString()) != 0)
                                    {
                                        dcTemp4.Value = 100;
                                    }
                                    else
                                    {
                                        dcTemp4.Value = 0;
                                    }
                                }
                                else
                                {
                                    dcTemp4.Value = Math.Round((double.Parse(dcTemp.Value.ToString()) / double.Parse(dcTemp2.Value.ToString()) * 100 - 100), 2);
                                }
                            }
                        }
                    }
                }
            }

            // All four time columns take the width of the gridSutHeaders one.
            DataGridViewColumn dg = this.gridSut.Columns["tms"];
            dg.Width = this.gridSutHeaders3.Columns["tms"].Width = this.gridSutHeaders2.Columns["tms"].Width = this.gridSutHeaders.Columns["tms"].Width;
            if (ds.Tables["tblResult"].Rows.Count > 0)
            {
                // Each gridSutHeaders column i covers the gridSutColumnCount gridSut columns from
                // (i - 1) * count + 1 to i * count; each gets width / count and any remainder goes
                // to the first. With count 3 and a header of 200, columns 1 to 3 get 66 each and
                // column 1 gets 2 more.
                int w = 0;
                if (cbUsePred.Checked)
                {
                    // The width handler is detached while widths are set so it does not fire for
                    // each change, then reattached and called once for the last column.
                    // gridSutHeaders2 and gridSutHeaders3 columns take w from the last header
                    // column, times 2 or 4.
                    gridSutHeaders.ColumnWidthChanged -= new DataGridViewColumnEventHandler(gridSutHeaders_ColumnWidthChanged);
                    for (int i = 1; i < gridSutHeaders.Columns.Count; i++)
                    {
                        w = gridSutHeaders.Columns[i].Width / gridSutColumnCount;
                        for (int changeLast = 0; changeLast < gridSutColumnCount; changeLast++)
                        {
                            gridSut.Columns[i * gridSutColumnCount + changeLast - (gridSutColumnCount - 1)].Width = w;
                        }
                        if (gridSutHeaders.Columns[i].Width > w * gridSutColumnCount)
                        {
                            gridSut.Columns[i * gridSutColumnCount - (gridSutColumnCount - 1)].Width += gridSutHeaders.Columns[i].Width - w * gridSutColumnCount;
                        }
                    }
                    for (int i = 1; i < gridSutHeaders2.Columns.Count; i++)
                    {
                        gridSutHeaders2.Columns[i].Width = w * (usePred ? 4 : 2);
                    }
                    for (int i = 1; i < gridSutHeaders3.Columns.Count; i++)
                    {
                        gridSutHeaders3.Columns[i].Width = w * (usePred ? 4 : 2);
                    }
                    gridSutHeaders.ColumnWidthChanged += new DataGridViewColumnEventHandler(gridSutHeaders_ColumnWidthChanged);
                    gridSutHeaders_ColumnWidthChanged(gridSutHeaders, new DataGridViewColumnEventArgs(gridSutHeaders.Columns[gridSutHeaders.Columns.Count - 1]));
                }
                else
                {
                    // Without forecast gridSutHeaders3 has one column per day like gridSut, so it
                    // receives the same widths by position.
                    for (int i = 1; i < gridSutHeaders.Columns.Count; i++)
                    {
                        w = gridSutHeaders.Columns[i].Width / gridSutColumnCount;
                        for (int changeLast = 0; changeLast < gridSutColumnCount; changeLast++)
                        {
                            gridSut.Columns[i * gridSutColumnCount + changeLast - (gridSutColumnCount - 1)].Width = w;
                            gridSutHeaders3.Columns[i * gridSutColumnCount + changeLast - (gridSutColumnCount - 1)].Width = w;
                        }
                        if (gridSutHeaders.Columns[i].Width > w * gridSutColumnCount)
                        {
                            gridSut.Columns[i * gridSutColumnCount - (gridSutColumnCount - 1)].Width += gridSutHeaders.Columns[i].Width - w * gridSutColumnCount;
                            gridSutHeaders3.Columns[i * gridSutColumnCount - (gridSutColumnCount - 1)].Width += gridSutHeaders.Columns[i].Width - w * gridSutColumnCount;

                        }
                    }
                }
            }
            // A blank column as wide as a vertical scroll bar closes each header grid; it is the
            // column the null last slot of o1 and o2 was reserved for.
            this.gridSutHeaders.Columns.Add("ForScroll", string.Empty);
            this.gridSutHeaders.Columns["ForScroll"].Width = System.Windows.Forms.SystemInformation.VerticalScrollBarWidth;
            if (cbUsePred.Checked)
            {
                this.gridSutHeaders2.Columns.Add("ForScroll", string.Empty);
                this.gridSutHeaders2.Columns["ForScroll"].Width = System.Windows.Forms.SystemInformation.VerticalScrollBarWidth;
                this.gridSutHeaders2.Columns["ForScroll"].Visible = this.gridSutHeaders.Columns["ForScroll"].Visible;
            }

            if (showColSN)
            {
                this.gridSutHeaders3.Columns.Add("ForScroll", string.Empty);
                this.gridSutHeaders3.Columns["ForScroll"].Width = System.Windows.Forms.SystemInformation.VerticalScrollBarWidth;
                this.gridSutHeaders3.Columns["ForScroll"].Visible = this.gridSutHeaders.Columns["ForScroll"].Visible;
            }

            // Without limit marking the maximum search runs now and timMaxRefresh is enabled.
            if (!this.cbLim.Checked)
            {
                this.timMaxRefresh.Enabled = true;
                FindGridMaximum();
            }
            // Slot numbers of the window bounds: at 30 minutes, 08:00 to 12:00 gives 16 and 24, so
            // rows tagged 17 to 24 (08:00-08:30 through 11:30-12:00) stay visible. An end before
            // the start becomes 1500 so nothing after the start is hidden, readings add one to
            // keep the end point, and 00:00 to 00:00 hides nothing. This applies only to one-day
            // SutType 2 periods.
            int iTime1 = (int)((this.stmTime.Hour * 60 + this.stmTime.Minute) / Convert.ToDouble(gInterval));
            int iTime2 = (int)((this.stmTime2.Hour * 60 + this.stmTime2.Minute) / Convert.ToDouble(gInterval));
            if (SutType == 2 && this.cbTime.Checked && this.dtSutBeg.Value.Date == this.dtSutEnd.Value.Date)
            {
                if (!(iTime1 <= 0 && iTime2 <= 0))
                {
                    iTime2 = iTime2 < iTime1 ? 1500 : iTime2;
                    iTime2 = this.rbPokaz.Checked ? iTime2 + 1 : iTime2;
                    foreach (DataGridViewRow rowGrid in this.gridSut.Rows)
                    {
                        if ((int)rowGrid.Tag <= iTime1 || (int)rowGrid.Tag > iTime2)
                        {
                            this.gridSut.Rows[rowGrid.Index].Visible = false;
                        }
                    }
                }
            }

            // Readings and eType 0 or 8 get no total rows.
            if (rbPokaz.Checked || eType == 0 || eType == 8)
            {
                return;
            }
            // Totals use 2 rows for consumption (per column, then overall) and 6 otherwise (min,
            // avg, max per column, then overall min, avg, max), placed at the top when
            // ShowTotalInTop and at the bottom otherwise; every index below picks the matching
            // position.
            bool showAllOnTop = Config.Instance.ShowTotalInTop;
            if (!showAllOnTop)
            {
                this.gridSut.Rows.Add(rbPotr.Checked ? 2 : 6);
            }
            else
            {
                this.gridSut.Rows.Insert(0, rbPotr.Checked ? 2 : 6);
            }
            if (rbPotr.Checked)
            {
                this.gridSut.Rows[showAllOnTop ? 0 : this.gridSut.Rows.Count - 2].Cells[0].Value = ARM.Properties.CommonResource.cOverall;
                this.gridSut.Rows[showAllOnTop ? 0 : this.gridSut.Rows.Count - 2].DefaultCellStyle.BackColor = Color.Khaki;
                this.gridSut.Rows[showAllOnTop ? 1 : this.gridSut.Rows.Count - 1].Cells[0].Value = ARM.Properties.CommonResource.mAllOverall;
                this.gridSut.Rows[showAllOnTop ? 1 : this.gridSut.Rows.Count - 1].DefaultCellStyle.BackColor = Color.SandyBrown;
            }
            else
            {
                this.gridSut.Rows[showAllOnTop ? 0 : this.gridSut.Rows.Count - 6].Cells[0].Value = ARM.Properties.CommonResource.mGridMin;
                this.gridSut.Rows[showAllOnTop ? 1 : this.gridSut.Rows.Count - 5].Cells[0].Value = ARM.Properties.CommonResource.mGridAvg;
                this.gridSut.Rows[showAllOnTop ? 2 : this.gridSut.Rows.Count - 4].Cells[0].Value = ARM.Properties.CommonResource.mGridMax;
                this.gridSut.Rows[showAllOnTop ? 0 : this.gridSut.Rows.Count - 6].DefaultCellStyle.BackColor =
                    this.gridSut.Rows[showAllOnTop ? 1 : this.gridSut.Rows.Count - 5].DefaultCellStyle.BackColor =
                    this.gridSut.Rows[showAllOnTop ? 2 : this.gridSut.Rows.Count - 4].DefaultCellStyle.BackColor = Color.Khaki;

                this.gridSut.Rows[showAllOnTop ? 3 : this.gridSut.Rows.Count - 3].Cells[0].Value = ARM.Properties.CommonResource.cOverall + " " + ARM.Properties.CommonResource.mGridMin;
                this.gridSut.Rows[showAllOnTop ? 4 : this.gridSut.Rows.Count - 2].Cells[0].Value = ARM.Properties.CommonResource.cOverall + " " + ARM.Properties.CommonResource.mGridAvg;
                this.gridSut.Rows[showAllOnTop ? 5 : this.gridSut.Rows.Count - 1].Cells[0].Value = ARM.Properties.CommonResource.cOverall + " " + ARM.Properties.CommonResource.mGridMax;
                this.gridSut.Rows[showAllOnTop ? 3 : this.gridSut.Rows.Count - 3].DefaultCellStyle.BackColor =
                    this.gridSut.Rows[showAllOnTop ? 4 : this.gridSut.Rows.Count - 2].DefaultCellStyle.BackColor =
                    this.gridSut.Rows[showAllOnTop ? 5 : this.gridSut.Rows.Count - 1].DefaultCellStyle.BackColor = Color.SandyBrown;
            }

            int precVal = rbPokaz.Checked ? Config.Instance.PrecisionAutoread : Config.Instance.PrecisionGR;

                // Copies the 25th-hour rows into tblResult column by column by name, so that table
                // holds both sets from here on.
                if (ds.Tables["tblH25"] != null)
                {
                    DataColumnCollection dctemp = ds.Tables["tblH25"].Columns;
                    foreach (DataRow row in ds.Tables["tblH25"].Rows)
                    {
                        DataRow r = ds.Tables["tblResult"].NewRow();
                        foreach (DataColumn dc2 in dctemp)
                        {
                            r[dc2.ColumnName] = row[dc2.ColumnName];
                        }
                        ds.Tables["tblResult"].Rows.Add(r);
                    }
                }

                // Overall totals go into the first day's column: the start date, or the first
                // dateSet entry for SutType 4.
                var pdate = dtSutBeg.Value;

            if (this.SutType == 4)
            {
                pdate = dateSet[0];
            }
            // The aggregate starts as Plus and is replaced by the integration code stored as
            // tag[1] of the target column, cast to MainVar.Operations; the variable keeps its last
            // value for channels whose column has no code.
            if (this.rbPotr.Checked)
            {
                var operationForGrid1 = MainVar.Operations.Plus;
                var operationForGrid2 = MainVar.Operations.Plus;
                
                foreach (var drId in dtFiders)
                {
                    if (!cbUsePred.Checked)
                    {
                        int nId = -1;
                        // dtDrFiders is searched for the first node whose list holds drId; the
                        // overall total goes into that node's column.
                        var nodeIdPair = dtDrFiders.FirstOrDefault(pair => pair.Value.Contains(drId));
                        nId = nodeIdPair.Key;
                        if (nId != -1)
                        {
                            // The overall total of channel drId is computed by MainVar.Compute
                            // over the columns matched by the pattern _drId_ and written to the
                            // last total row.
                            if (gridSut.Columns.Contains(string.Format("{0}_{1}_{2}", nId, drId, pdate.ToString(MainVar.cDT))))
                            {
                                List<object> tag = this.gridSut.Columns[string.Format("{0}_{1}_{2}", nId, drId, pdate.ToString(MainVar.cDT))].Tag as List<object>;
                                if (tag != null && tag.Count > 1)
                                {
                                    operationForGrid1 = (MainVar.Operations)tag[1];
                                }
                                gridSut.Rows[showAllOnTop ? 1 : gridSut.Rows.Count - 1].Cells[string.Format("{0}_{1}_{2}", nId, drId, pdate.ToString(MainVar.cDT))].Value =
                                    (object)MainVar.Compute(this.gridSut.GetColumns(false, "_{0}_", new object[] { drId }), operationForGrid1, precVal);
                            }
                        }
                    }
                    else
                    {
                        // Forecast totals are built day by day: the per-day results over the
                        // channel's v columns and over its p columns are summed, a null day
                        // counting as 0, so days with 10 and 12 give 22.
                        double? valSumm = 0;
                        double? predSumm = 0;
                        double? valTemp = 0;
                        // The totals go into the columns of the first point that has the channel.
                        int nId = dtDrFiders.FirstOrDefault(pair => pair.Value.Contains(drId)).Key;

                        DataGridViewColumn sumColumn = this.gridSut.Columns[string.Format("{0}_{1}_{2}_{3}", nId, drId, pdate.ToString(MainVar.cDT), "v")];
                        List<object> tag = sumColumn != null ? sumColumn.Tag as List<object> : null;
                        if (tag != null && tag.Count > 1)
                        {
                            operationForGrid1 = (MainVar.Operations)tag[1];
                        }

                        sumColumn = this.gridSut.Columns[string.Format("{0}_{1}_{2}_{3}", nId, drId, pdate.ToString(MainVar.cDT), "p")];
                        tag = sumColumn != null ? sumColumn.Tag as List<object> : null;
                        if (tag != null && tag.Count > 1)
                        {
                            operationForGrid2 = (MainVar.Operations)tag[1];
                        }

                        for (var d = dtSutBeg.Value.Date; d <= dtSutEnd.Value.Date; d = d.AddDays(1.0))
                        {
                            valTemp = MainVar.Compute(this.gridSut.GetColumns(false, "_{0}_{1}_{2}", new object[] { drId, d.ToString(MainVar.cDT), "v" }), operationForGrid1, precVal);
                            
                            valTemp = !valTemp.HasValue ? 0 : valTemp;
                            valSumm += valTemp;

                            valTemp = MainVar.Compute(this.gridSut.GetColumns(false, "_{0}_{1}_{2}", new object[] { drId, d.ToString(MainVar.cDT), "p" }), operationForGrid2, precVal);
                            
                            valTemp = !valTemp.HasValue ? 0 : valTemp;
                            predSumm += valTemp;
                        }

                        gridSut.Rows[showAllOnTop ? 1 : gridSut.Rows.Count - 1].Cells[string.Format("{0}_{1}_{2}_{3}", nId, drId, pdate.ToString(MainVar.cDT), "v")].Value = 
                                    valSumm;
                        gridSut.Rows[showAllOnTop ? 1 : gridSut.Rows.Count - 1].Cells[string.Format("{0}_{1}_{2}_{3}", nId, drId, pdate.ToString(MainVar.cDT), "p")].Value = 
                                    predSumm;

                        // Difference and percent for the summed totals use the same zero-forecast
                        // rule as single cells: 100 when only the forecast is zero, 0 when both
                        // are.
                        if (usePred && valSumm != null && predSumm != null)
                        {
                            var dcTemp5 = this.gridSut.Rows[showAllOnTop ? 1 : gridSut.Rows.Count - 1].Cells[string.Format("{0}_{1}_{2}_{3}", nId, drId, pdate.ToString(MainVar.cDT), "dif")];
                            dcTemp5.Value = valSumm - predSumm;

                            if (predSumm == 0)
                            {
                                if (valSumm != 0)
                                {
                                    gridSut.Rows[showAllOnTop ? 1 : gridSut.Rows.Count - 1].Cells[string.Format("{0}_{1}_{2}_{3}", nId, drId, pdate.ToString(MainVar.cDT), "dif_p")].Value = 100;
                                }
                                else
                                {
                                    gridSut.Rows[showAllOnTop ? 1 : gridSut.Rows.Count - 1].Cells[string.Format("{0}_{1}_{2}_{3}", nId, drId, pdate.ToString(MainVar.cDT), "dif_p")].Value = 0;
                                }
                            }
                            else
                            {
                                gridSut.Rows[showAllOnTop ? 1 : gridSut.Rows.Count - 1].Cells[string.Format("{0}_{1}_{2}_{3}", nId, drId, pdate.ToString(MainVar.cDT), "dif_p")].Value = Math.Round((double)valSumm / (double)predSumm * 100 - 100, 2);
                            }
                        }
                    }

                   
                }

                // Per-column totals in the first total row: each node, channel and day column is
                // reduced with its own integration code, or the last one used when its Tag has
                // none.
                foreach (var r in rows)
                {
                    selDrList = dtDrFiders[r.idnode];
                    foreach (var dr in selDrList)
                    {
                        foreach (DateTime dt in dsd)
                        {
                            if (!this.cbUsePred.Checked)
                            {
                                List<object> tag = this.gridSut.Columns[string.Format("{0}_{1}_{2}", r.idnode, dr, dt.ToString(MainVar.cDT))].Tag as List<object>;
                                if (tag != null && tag.Count > 1)
                                {
                                    operationForGrid1 = (MainVar.Operations)tag[1];
                                }
                                gridSut.Rows[showAllOnTop ? 0 : gridSut.Rows.Count - 2].Cells[string.Format("{0}_{1}_{2}", r.idnode, dr, dt.ToString(MainVar.cDT))].Value =
                                    MainVar.Compute(this.gridSut.GetColumns(true, "{0}_{1}_{2}", new object[] { r.idnode, dr, dt.ToString(MainVar.cDT) }), operationForGrid1, precVal);
                            }
                            else
                            {
                                List<object> tag = this.gridSut.Columns[string.Format("{0}_{1}_{2}_{3}", r.idnode, dr, dt.ToString(MainVar.cDT), "v")].Tag as List<object>;
                                if (tag != null && tag.Count > 1)
                                {
                                    operationForGrid1 = (MainVar.Operations)tag[1];
                                }
                                double? valSumm = MainVar.Compute(this.gridSut.GetColumns(true, "{0}_{1}_{2}_{3}", new object[] { r.idnode, dr, dt.ToString(MainVar.cDT), "v" }), operationForGrid1, precVal);
                                gridSut.Rows[showAllOnTop ? 0 : gridSut.Rows.Count - 2].Cells[string.Format("{0}_{1}_{2}_{3}", r.idnode, dr, dt.ToString(MainVar.cDT), "v")].Value = valSumm;

                                tag = this.gridSut.Columns[string.Format("{0}_{1}_{2}_{3}", r.idnode, dr, dt.ToString(MainVar.cDT), "p")].Tag as List<object>;
                                if (tag != null && tag.Count > 1)
                                {
                                    operationForGrid1 = (MainVar.Operations)tag[1];
                                }
                                double? predSumm = MainVar.Compute(this.gridSut.GetColumns(true, "{0}_{1}_{2}_{3}", new object[] { r.idnode, dr, dt.ToString(MainVar.cDT), "p" }), operationForGrid1, precVal);
                                gridSut.Rows[showAllOnTop ? 0 : gridSut.Rows.Count - 2].Cells[string.Format("{0}_{1}_{2}_{3}", r.idnode, dr, dt.ToString(MainVar.cDT), "p")].Value = predSumm;

                                if (usePred && valSumm != null && predSumm != null)
                                {
                                    var dcTemp5 = this.gridSut.Rows[showAllOnTop ? 0 : gridSut.Rows.Count - 2].Cells[string.Format("{0}_{1}_{2}_{3}", r.idnode, dr, dt.ToString(MainVar.cDT), "dif")];
                                    dcTemp5.Value = valSumm - predSumm;

                                    if (predSumm == 0)
                                    {
                                        if (valSumm != 0)
                                        {
                                            gridSut.Rows[showAllOnTop ? 0 : gridSut.Rows.Count - 2].Cells[string.Format("{0}_{1}_{2}_{3}", r.idnode, dr, dt.ToString(MainVar.cDT), "dif_p")].Value = 100;
                                        }
                                        else
                                        {
                                            gridSut.Rows[showAllOnTop ? 0 : gridSut.Rows.Count - 2].Cells[string.Format("{0}_{1}_{2}_{3}", r.idnode, dr, dt.ToString(MainVar.cDT), "dif_p")].Value = 0;
                                        }
                                    }
                                    else
                                    {
                                        gridSut.Rows[showAllOnTop ? 0 : gridSut.Rows.Count - 2].Cells[string.Format("{0}_{1}_{2}_{3}", r.idnode, dr, dt.ToString(MainVar.cDT), "dif_p")].Value = Math.Round((double)valSumm / (double)predSumm * 100 - 100, 2);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Overall min, avg and max per channel over every column whose name contains
                // _drId_ (only _v columns with forecast), written under the first day's column of
                // the first node showing the channel.
                foreach (var drId in dtFiders)
                {
                    int nId = -1;
                    var nodeIdPair = dtDrFiders.FirstOrDefault(pair => pair.Value.Contains(drId));

                    
                    nId = nodeIdPair.Key;
                    if (nId != -1)
                    {
                        string first = cbUsePred.Checked ? string.Format("{0}_{1}_{2}_{3}", nId, drId, pdate.ToString(MainVar.cDT), "v") : string.Format("{0}_{1}_{2}", nId, drId, pdate.ToString(MainVar.cDT));
                        string second = string.Format("_{0}_", drId);
                        List<DataGridViewColumn> dto = cbUsePred.Checked ? this.gridSut.Columns.Cast<DataGridViewColumn>().Where(c => c.Name.Contains(second) && c.Name.EndsWith("_v")).ToList() : this.gridSut.Columns.Cast<DataGridViewColumn>().Where(c => c.Name.Contains(second)).ToList();
                        gridSut.Rows[showAllOnTop ? 3 : gridSut.Rows.Count - 3].Cells[first].Value = MainVar.Compute(dto, MainVar.Operations.Min, precVal);
                        gridSut.Rows[showAllOnTop ? 4 : gridSut.Rows.Count - 2].Cells[first].Value = MainVar.Compute(dto, MainVar.Operations.Avg, precVal);
                        gridSut.Rows[showAllOnTop ? 5 : gridSut.Rows.Count - 1].Cells[first].Value = MainVar.Compute(dto, MainVar.Operations.Max, precVal);
                    }
                }

                // Per-column min, avg and max over the rows of each value column, and with
                // forecast over each forecast column as well.
                foreach (var r in rows)
                {
                    selDrList = dtDrFiders[r.idnode];
                    foreach (var dr in selDrList)
                    {
                        string dcName = "";
                        foreach (DateTime dt in dsd)
                        {
                            if (!cbUsePred.Checked)
                            {
                                dcName = string.Format("{0}_{1}_{2}", r.idnode, dr, dt.ToString(MainVar.cDT));
                            }
                            else
                            {
                                dcName = string.Format("{0}_{1}_{2}_{3}", r.idnode, dr, dt.ToString(MainVar.cDT), "v");
                            }
                            gridSut.Rows[showAllOnTop ? 0 : gridSut.Rows.Count - 6].Cells[dcName].Value
                                = MainVar.Compute(this.gridSut.GetColumns(true, dcName), MainVar.Operations.Min, precVal);
                            gridSut.Rows[showAllOnTop ? 1 : gridSut.Rows.Count - 5].Cells[dcName].Value
                                = MainVar.Compute(this.gridSut.GetColumns(true, dcName), MainVar.Operations.Avg, precVal);
                            gridSut.Rows[showAllOnTop ? 2 : gridSut.Rows.Count - 4].Cells[dcName].Value
                                = MainVar.Compute(this.gridSut.GetColumns(true, dcName), MainVar.Operations.Max, precVal);

                            if (cbUsePred.Checked)
                            {
                                dcName = string.Format("{0}_{1}_{2}_{3}", r.idnode, dr, dt.ToString(MainVar.cDT), "p");
                                gridSut.Rows[showAllOnTop ? 0 : gridSut.Rows.Count - 6].Cells[dcName].Value
                                    = MainVar.Compute(gridSut.GetColumns(true, dcName), MainVar.Operations.Min, precVal);
                                gridSut.Rows[showAllOnTop ? 1 : gridSut.Rows.Count - 5].Cells[dcName].Value
                                    = MainVar.Compute(gridSut.GetColumns(true, dcName), MainVar.Operations.Avg, precVal);
                                gridSut.Rows[showAllOnTop ? 2 : gridSut.Rows.Count - 4].Cells[dcName].Value
                                    = MainVar.Compute(gridSut.GetColumns(true, dcName), MainVar.Operations.Max, precVal);
                            }
                        }
                    }
                }
            }

            // With a percent threshold the total rows are hidden and every dif_p cell whose
            // absolute value exceeds preds turns red; with 5, -7.3 is marked and 4.9 is not.
            if (usePred && preds >= 0)
            {
                if (rbPotr.Checked)
                {
                    this.gridSut.Rows[showAllOnTop ? 0 : this.gridSut.Rows.Count - 2].Visible = false;
                    this.gridSut.Rows[showAllOnTop ? 1 : this.gridSut.Rows.Count - 1].Visible = false;
                }
                else
                {
                    this.gridSut.Rows[showAllOnTop ? 0 : this.gridSut.Rows.Count - 6].Visible = false;
                    this.gridSut.Rows[showAllOnTop ? 1 : this.gridSut.Rows.Count - 5].Visible = false;
                    this.gridSut.Rows[showAllOnTop ? 2 : this.gridSut.Rows.Count - 4].Visible = false;
                    this.gridSut.Rows[showAllOnTop ? 3 : this.gridSut.Rows.Count - 3].Visible = false;
                    this.gridSut.Rows[showAllOnTop ? 4 : this.gridSut.Rows.Count - 2].Visible = false;
                    this.gridSut.Rows[showAllOnTop ? 5 : this.gridSut.Rows.Count - 1].Visible = false;
                }
                foreach (var drId in dtFiders)
                {
                    // Only nodes that show the channel are checked, and every grid row is scanned
                    // for its dif_p cell.
                    foreach (var r in rows.Where(x => dtDrFiders[x.idnode].Contains(drId)))
                    {
                        foreach (DateTime dt in dsd)
                        {
                            string key1 = string.Format("{0}_{1}_{2}_{3}", r.idnode, drId, dt.ToString(MainVar.cDT), "v");
                            string key2 = string.Format("{0}_{1}_{2}_{3}", r.idnode, drId, dt.ToString(MainVar.cDT), "p");
                            string key3 = string.Format("{0}_{1}_{2}_{3}", r.idnode, drId, dt.ToString(MainVar.cDT), "dif");
                            string key4 = string.Format("{0}_{1}_{2}_{3}", r.idnode, drId, dt.ToString(MainVar.cDT), "dif_p");
                            bool isBad = false;

                            foreach (DataGridViewRow dgvr in this.gridSut.Rows)
                            {
                                if (dgvr.Cells[key4].Value != null && dgvr.Cells[key4].Value.ToString() != "" && Math.Abs(double.Parse(dgvr.Cells[key4].Value.ToString())) > preds)
                                {
                                    isBad = true;
                                    dgvr.Cells[key4].Style.BackColor = Color.Red;
                                }
                            }

                        }
                    }
                }
            }

            // When path headers show, row 0 gets the context menu and a hidden third row keeps
            // each column's full header text before SetTreePathShortByLevel applies
            // PathLevelVisible to gridSutHeaders.
            if (this.gridSutHeaders.ColumnHeadersVisible)
            {
                this.gridSutHeaders.Rows[0].ContextMenuStrip = this.cntMenu;
                int i = this.gridSutHeaders.Rows.Add();
                this.gridSutHeaders.Rows[i].Visible = false;
                for (int j = 1; j < this.gridSutHeaders.Columns.Count; j++)
                {
                    this.gridSutHeaders.Rows[i].Cells[j].Value = this.gridSutHeaders.Columns[j].HeaderText;
                }
                this.SetTreePathShortByLevel(this.gridSutHeaders, PathLevelVisible);
            }
        }
    }

}
