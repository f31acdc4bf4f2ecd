/*
 * Draws and controls the daily power view. Query rows become a half-hour power curve, and limit
 * lines and coloured work-zone boxes are drawn behind it. The toolbar buttons, date pickers and
 * zone list redraw the view through CreateGraph, DrawZoneWork and cbZoneSutRecalc. The methods
 * share form state: the gn query helper, the ds DataSet, SutType and dateSet for the period, the
 * selected zone, the line width kept as a string in btLineIncreaseSut.Tag, and
 * LeftGraphBound/RightGraphBound for clipping. Settings are restored from Config.Instance on load,
 * with noRefresh raised, and written back on close.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;
using ZedGraph;

namespace ARM
{
    public partial class fViewDailyGr : fBaseViewForm
    {
        /* Методы */
        private void AddPowerGroupGraf(GraphPane myPane, ref double inNewMax, ref double inNewMin)
        {
            // Fills table "grM" of ds from Sql1. If the query fails, no curve is added and the
            // caller's min/max stay as they were.
            if (!gn.ExecQry(ds, "grM", Sql1)) return;

            var listPowGr = new PointPairList();
            // DateTime.MinValue marks "no previous row", so the first row never triggers the gap
            // check below.
            var oldDate = DateTime.MinValue;
            foreach (DataRow row in ds.Tables["grM"].Rows)
            {
                var curDate = DateTime.Parse(row["dt"].ToString());
                // Rows are expected exactly 30 minutes apart. For example, rows at 10:00 and 11:00
                // fail 10:00+30 == 11:00, so a break point is inserted between them.
                if (oldDate != DateTime.MinValue &&
                    oldDate.AddMinutes(30) != curDate)
                {
                    // ZedGraph treats double.MaxValue as a missing point, so the line is
                    // interrupted here instead of joining across the gap.
                    listPowGr.Add(double.MaxValue, double.MaxValue);
                }

                string pk;
                // Without-loss mode reads real_val2 and with-loss mode reads real_val. The third
                // mode plots their difference, real_val - real_val2, and becomes empty if either
                // is DBNull.
                if (rbWithoutLoss.Checked)
                    pk = row["real_val2"].ToString();
                else if (rbWithLoss.Checked)
                    pk = row["real_val"].ToString();
                else
                {
                    if (row["real_val"] == DBNull.Value || row["real_val2"] == DBNull.Value)
                        pk = string.Empty;
                    else
                        pk = (Convert.ToDouble(row["real_val"]) - Convert.ToDouble(row["real_val2"])).ToString();
                }
                // Empty or null values are plotted as 0, not skipped, so they still take part in
                // the min/max tracking.
                if (string.IsNullOrEmpty(pk))
                {
                    pk = "0";
                }
                // A stored value of 1.5 is plotted as 3.
                var y = double.Parse(pk)*2; //Также как и в DaylyViewGr, умножаем на 2, чтобы посчитать получас мощность
                if (inNewMax < y) inNewMax = y;
                if (inNewMin > y) inNewMin = y;
                // X is the end of the half hour: a row stamped 10:00 is plotted at 10:30.
                listPowGr.Add(new XDate(curDate.AddMinutes(30)), y);
                oldDate = curDate;
            }
            // In histogram mode curves use RearwardStep (see GraphSettingsRechecking), so each
            // point draws the step to its left. A copy of the first Y is placed 30 minutes earlier
            // so the first step has a left edge. The first entry is never a break point, because
            // gaps are only added from the second row on.
            if (listPowGr.Count > 0 && mnGraphLineHisto.Checked)
                listPowGr.Insert(0,
                    new XDate(new XDate(listPowGr[0].X).DateTime.AddMinutes(-30)),
                    listPowGr[0].Y);
            var pname = "";
            // The label is built from the first existing curve plus the half-hour suffix. With no
            // curves yet the label stays empty.
            if (myPane.CurveList.Count > 0) pname = myPane.CurveList[0].Label.Text + CommonResource.lbl30Min;
            myPane.AddCurve(pname, listPowGr, GetColor(1), SymbolType.UserDefined);
        }

        /// <summary>
        /// Maps the three toggle buttons to a graph type. The first checked one wins, and
        /// GraphType.None comes back when none is checked.
        /// </summary>
        protected override GraphType GetGraphType()
        {
            var gType = GraphType.None;
            if (btGr1.Checked) gType = GraphType.Lines;
            else if (btGr2.Checked) gType = GraphType.Bars;
            else if (btGr3.Checked) gType = GraphType.Pie;

            return gType;
        }

        /// <summary>
        /// Type 4 takes the first date of dateSet. Type 5 combines the picker's date with the time
        /// picker: 13:30 gives 13*60+30 = 810 minutes after midnight, and seconds are dropped. Any
        /// other type returns dtSutBeg.Value with its time part.
        /// </summary>
        protected override DateTime GetDtBeg()
        {
            switch (SutType)
            {
                case 4:
                    return dateSet[0];
                case 5:
                    return dtSutBeg.Value.Date.AddMinutes(stmTime.Value.Hours * 60 + stmTime.Value.Minutes);
            }
            return dtSutBeg.Value;
        }

        protected override DateTime GetDtEnd()
        {
            switch (SutType)
            {
                case 4:
                    return dateSet.Last();
                case 5:
                    // For type 5 the end equals the begin computed in GetDtBeg, so the period is a
                    // single instant.
                    return dtSutBeg.Value.Date.AddMinutes(stmTime.Value.Hours * 60 + stmTime.Value.Minutes);
            }
            return dtSutEnd.Value;
        }

        /// <summary>
        /// The zone type applies only on the graph tab. On other tabs, or when SelectedValue is
        /// null or not an integer (caught below), -1 is returned, which DrawZoneWork treats as
        /// "draw nothing".
        /// </summary>
        protected override int GetZoneType()
        {
            try
            {
                if (TCSut.SelectedTab == tabSutGr) return int.Parse(cbZoneSut.SelectedValue.ToString());
                return -1;
            }
            catch
            {
                return -1;
            }
        }

        //Отрисовка разметки периодов работы и отдыха
        protected override void DrawZoneWork(ZedGraphControl zgc, DateTime begDate, DateTime endDate, int zonetype)
        {
            // With -1 even the existing boxes are left in place, because the return comes before
            // the Clear.
            if (zonetype == -1) return;
            zgc.GraphPane.GraphObjList.Clear();
            // The clear above runs first, so switching to pie removes any boxes and draws none.
            if (btGr3.Checked) return;
            var pane = zgc.GraphPane;
            // The end is pushed one day ahead so the whole last day is covered. For 1st–3rd the
            // loop visits days 1 through 4, and RightGraphBound, the 4th at 00:00, clips the extra
            // day.
            endDate = endDate.AddDays(1);

            var curM = begDate.Month;
            //Использовать вспомогательную переменную-календарь для цикла вместо прибавления в цикле
            var workDate = begDate;
            var zwds = getZoneWorkDataSet(workDate, zonetype, false); //запрос графиков на 1-й месяц
            // When the user has zoomed, the bounds from the last unzoomed draw are kept, so boxes
            // are still clipped to the full period.
            if (!pane.IsZoomed)
            {
                LeftGraphBound = begDate.ToOADate();
                RightGraphBound = endDate.ToOADate();
            }
            while (workDate <= endDate)
            {
                // curM holds the previous day's month, so the work schedule is re-queried only on
                // the first day of a new month.
                if (curM != workDate.Month) //запрос графиков на новый месяц (т. к. в году может быть более 1-го графика)
                    zwds = getZoneWorkDataSet(workDate, zonetype, false);
                // An empty schedule for the zone stops the whole loop, not just the current day.
                if (zwds.Tables["t_ZonesWork"].Rows.Count <= 0) break; //если для зоны в графиках нет режимов выходим
                foreach (DataRow dr in zwds.Tables["t_ZonesWork"].Rows)
                {
                    var zoneBe = int.Parse(dr["StartW"].ToString());
                    var zoneEn = int.Parse(dr["EndW"].ToString());
                    // The box starts at the beginning of interval StartW (hence StartW-1) and ends
                    // at the end of interval EndW. Both values are OLE automation dates, so the
                    // width is in days.
                    var dX = IntervalToDateTime(workDate, zoneBe - 1).ToOADate();
                    var intW = IntervalToDateTime(workDate, zoneEn).ToOADate() - dX;
                    var cZone = Color.FromArgb(
                        gn.GetNumber("SELECT Color FROM sp_ZoneNames WHERE idZone ={0}", Convert.ToInt32(dr[0])));
                    // Boxes wholly outside the bounds are skipped. Partly outside ones are trimmed
                    // on the left, then on the right.
                    if (dX + intW < LeftGraphBound || dX > RightGraphBound) continue;
                    if (dX < LeftGraphBound) dX = LeftGraphBound;
                    if (dX + intW > RightGraphBound) intW = RightGraphBound - dX;

                    // The box is anchored at the Y scale maximum and spans down to the minimum,
                    // with no border colour. It is placed behind the chart border and clipped to
                    // the chart rectangle, so it stays a background band.
                    var box = new BoxObj(dX,
                        pane.YAxis.Scale.Max, intW, pane.YAxis.Scale.Max - pane.YAxis.Scale.Min,
                        Color.Empty,
                        cZone)
                    {
                        ZOrder = ZOrder.C_BehindChartBorder,
                        IsClippedToChartRect = true
                    };
                    pane.GraphObjList.Add(box);
                }
                curM = workDate.Month;
                workDate = workDate.AddDays(1); //прибавляем по 1 дню к циклу
            }
            zgc.Refresh();
        }

        //Событие переключения вкладок графика и таблицы
        private void TCSut_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The second assignment to rbPercent.Visible takes effect: it ends up visible only in
            // text mode with a group selected. Text mode also forces rbPotr.
            needRedrawGraph = false;
            rbPercent.Visible = isTxtMode();
            if (isTxtMode())
                rbPotr.Checked = true;
            rbBeginInt.Visible = !isGroupSelected();
            rbPercent.Visible = isGroupSelected() && isTxtMode();
            AdjustControls();
            RefreshData();
        }

        //Отрисовка графика в виде линий
        private void btGr1_Click(object sender, EventArgs e)
        {
            // Summing is offered only with more than one feeder id, as a comma in selFiders shows,
            // outside begin-interval mode and with no group selected.
            btnSum.Visible = selFiders.Contains(",") && !rbBeginInt.Checked && !isGroupSelected();
            btGr1.Checked = true;
            btGr2.Checked = false;
            btGr3.Checked = false;

            needRedrawGraph = true;
            CreateGraph(zedGrSut);
            refreshZoneMarks(zedGrSut);
        }

        //Отрисовка графика в виде столбцов
        private void btGr2_Click(object sender, EventArgs e)
        {
            // Bar and pie modes both hide and uncheck the sum button before redrawing.
            btnSum.Visible = btnSum.Checked = false;
            btGr1.Checked = false;
            btGr2.Checked = true;
            btGr3.Checked = false;

            needRedrawGraph = true;
            CreateGraph(zedGrSut);
            refreshZoneMarks(zedGrSut);
        }

        //Отрисовка графика в виде пирога
        private void btGr3_Click(object sender, EventArgs e)
        {
            btnSum.Visible = btnSum.Checked = false;
            btGr1.Checked = false;
            btGr2.Checked = false;
            btGr3.Checked = true;

            needRedrawGraph = true;
            CreateGraph(zedGrSut);
            // The pie chart has no time axis, so zone boxes are removed instead of refreshed.
            zedGrSut.GraphPane.GraphObjList.Clear();
            zedGrSut.Refresh();
        }

        //Кнопка УвеличитьЛинии
        private void btLineIncreaseSut_Click(object sender, EventArgs e)
        {
            // The resulting width is kept as a string in btLineIncreaseSut.Tag, which
            // GraphSettingsRechecking and FormClosed parse with float.Parse in the current
            // culture.
            float width;
            LineIncreaseDecrease(zedGrSut, true, true, out width);
            btLineIncreaseSut.Tag = width.ToString();
        }

        //Кнопка УменьшитьЛинии
        private void btLineDecreaseSut_Click(object sender, EventArgs e)
        {
            float width;
            LineIncreaseDecrease(zedGrSut, false, true, out width);
            // Both buttons write to the increase button's Tag, because that Tag is the single
            // place the width is read from.
            btLineIncreaseSut.Tag = width.ToString();
        }

        //Кнопка ТриггерШТрихов
        private void btCharsTriggerSut_Click(object sender, EventArgs e)
        {
            CharsTrigger(zedGrSut, (ToolStripButton) sender, true);
        }

        //Выбор ширины графика
        private void cbbGraphWidth_SelectedIndexChanged(object sender, EventArgs e)
        {
            ScaleRecalculation(zedGrSut, true, (ToolStripComboBox) sender, GetDtBeg(), GetDtEnd());
        }

        //Автоматически растянем график по оси Х
        private void tabSutGr_Resize(object sender, EventArgs e)
        {
            zedGrSut.Top = 0;
            zedGrSut.Left = 0;
            zedGrSut.Width = ((TabPage) sender).ClientSize.Width;
            // Fills the tab page and leaves room for the toolGr toolbar plus a 6-pixel margin.
            zedGrSut.Height = ((TabPage) sender).ClientSize.Height - toolGr.Height - 6;
        }

        //Перерисовка зон
        private void refreshZoneMarks(ZedGraphControl zgc)
        {
            // Zone boxes exist only in graph mode. Type 4 takes its range from the first and last
            // entries of dateSet instead of the pickers. Both ends are truncated to whole days.
            if (!isTxtMode())
            {
                var begDate = dtSutBeg.Value;
                var endDate = dtSutEnd.Value;
                if (SutType == 4)
                {
                    begDate = dateSet[0];
                    endDate = dateSet[dateSet.Count - 1];
                }
                DrawZoneWork(zgc, begDate.Date, endDate.Date, GetZoneType());
            }
        }

        //выбор таблицы интервала графика для технологического графика
        private string GetTechGrafInterval(string listF, DateTime dt)
        {
            // An empty id list, and an empty query result below, both fall back to "30".
            if (listF.Length == 0) return "30";

            // listF goes straight into IN (...) as a comma-separated id list. The first subquery
            // takes records still open (dt_end null) that started before dt; only if it yields
            // NULL does coalesce use records whose range strictly contains dt. The largest value
            // wins.
            var temp = gn.GetString("SELECT coalesce(\r\n" +
                                    "(SELECT max(value) FROM t_schet t, sp_grcom g WHERE idfiders in ({0}) AND dt_start < {1} AND dt_end is null AND t.idgrcom = g.idgrcom),\r\n" +
                                    "(SELECT max(value) FROM t_schet t, sp_grcom g WHERE idfiders in ({0}) AND dt_start < {1} AND dt_end > {1} AND t.idgrcom = g.idgrcom)\r\n" +
                                    ")"
                , listF, MainVar.DateToDateTimeFormat(dt));
            return temp.Length == 0 ? "30" : temp;
        }

        /// <summary>
        /// Group variant: it looks at the feeders listed in gr_sostav for the group and only at
        /// open records, with no date filter. An empty id or result gives "30".
        /// </summary>
        private string GetTechGrafIntervalGr(string idGr)
        {
            if (string.IsNullOrEmpty(idGr)) return "30";
            var temp = gn.GetStringNE(
                "select max(value) from t_schet t, sp_grCom g where idfiders in (select idFiders from gr_sostav where idGr={0}) and dt_end is null and t.idgrcom=g.idgrcom",
                idGr);
            return string.IsNullOrEmpty(temp) ? "30" : temp;
        }

        //Выбор типа потребления
        private void rbM_CheckedChanged(object sender, EventArgs e)
        {
        }

        //Выбор зон в списке
        private void cbZoneSut_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Zone boxes and colour arrays are rebuilt first. Then the graph data is refreshed, or
            // in text mode the channel-selection handler is re-run with rbM as sender.
            cbZoneSutRecalc(zedGrSut);
            if (!isTxtMode())
                RefreshGraphData();
            else
                clcDr_SelectChanged(rbM, null);
        }

        //Выбор даты
        private void DtSut1Changed()
        {
            // Types 0, 3 and 5 cover a single day, so the end follows the begin. Type 1 is a whole
            // month: 17 March becomes 1 March to 31 March.
            if (SutType == 0 || SutType == 3 || SutType == 5)
                dtSutEnd.Value = dtSutBeg.Value;
            else if (SutType == 1)
            {
                dtSutBeg.Value = new DateTime(dtSutBeg.Value.Year, dtSutBeg.Value.Month, 1);
                dtSutEnd.Value = dtSutBeg.Value.AddMonths(1).AddDays(-1);
            }
            SaveDTValue();
        }

        //Выбор типа даты
        private void cbTypeSutDt_SelectedIndexChanged(object sender, EventArgs e)
        {
            SaveDTValue();
            AdjustControls();
            RefreshData();
        }

        //Выбор даты
        private void dtSut1_ValueChanged(object sender, EventArgs e)
        {
            if (sender == dtSutBeg) DtSut1Changed();
            // A span over 366 days shows a warning and skips the refresh. For example, 1 January
            // to 3 January of the next year is 367 days.
            if ((dtSutEnd.Value.Date - dtSutBeg.Value.Date).TotalDays > 366)
            {
                Err.ShowError( ARM.Properties.CommonResource.cWarning,  ARM.Properties.CommonResource.mToLongPeriod);
                return;
            }
            RefreshData();
        }

        //Кнопка [Дата/Сутки 2] 
        private void btDt2Ch_Click(object sender, EventArgs e)
        {
            // Leaving type 3 resets the period type to the first entry before the dates are saved.
            if (SutType == 3) cbTypeSutDt.SelectedIndex = 0;
            SaveDTValue();
        }

        //Перемещение разметки зон на графике и обновление таблиц
        private void cbZoneSutRecalc(ZedGraphControl zgc)
        {
            // Any exception here is caught and ignored, so a failed recalculation leaves the graph
            // and table as they were.
            try
            {
                if (!isTxtMode())
                {
                    // Index 0 of the zone list means "no zone": the boxes are cleared instead of
                    // drawn.
                    if (cbZoneSut.SelectedIndex != 0)
                    {
                        var begDate = dtSutBeg.Value;
                        var endDate = dtSutEnd.Value;
                        if (SutType == 4)
                        {
                            begDate = dateSet[0];
                            endDate = dateSet[dateSet.Count - 1];
                        }
                        DrawZoneWork(zgc, begDate.Date, endDate.Date, GetZoneType());
                        fillZoneColorArray(
                            getZoneWorkDataSet(curSutDate, int.Parse(cbZoneSut.SelectedValue.ToString()), true)
                                .Tables[
                                    "t_ZonesWork"], rb60min.Checked); //заполняем массив цветов лимитов для закрашивания
                    }
                    else
                    {
                        zgc.GraphPane.GraphObjList.Clear(); //Убираем зоны вообще
                        zgc.Refresh();
                    }
                }
                else
                {
                    // In text mode curSutDate is raised to the period start if it lies before it,
                    // so the colour array is built for a day inside the period.
                    var begDate = dtSutBeg.Value;
                    if (SutType == 4) begDate = dateSet[0];
                    if (curSutDate < begDate.Date) curSutDate = begDate.Date;
                    // zoneDS is reset before the colour array is refilled and the data refreshed.
                    zoneDS = null;
                    if (cbZoneSut.SelectedIndex != 0)
                        fillZoneColorArray(
                            getZoneWorkDataSet(curSutDate, int.Parse(cbZoneSut.SelectedValue.ToString()), true)
                                .Tables[
                                    "t_ZonesWork"], rb60min.Checked); //заполняем массив цветов лимитов для закрашивания
                    RefreshData();
                }
            }
            catch (Exception)
            {
            }
        }

        //Очень полезная функция. Именно она отвечает за "разрыв" между точками: если между
        // 2 точками пропущен интервал, то она выводит максимально возможное значение, чтобы линия прерывалась.
        // Функция должна вызываться для каждой точки
        private static void FillingHoles(ref XDate prevx, int dxGrInt, XDate x, IPointListEdit list, double y_min)
        {
            // The first call, with prevx not yet set (0), adds nothing and only stores x. Call it
            // once per point, in order, passing the same prevx variable.
            if ((float) prevx > 0)
            {
                var add0 = false;
                // prevx is mutated in place (XDate is a struct passed by ref) and steps forward
                // dxGrInt minutes at a time.
                prevx.AddMinutes(dxGrInt);
                while (prevx.DateTime < x.DateTime)
                {
                    // A remaining distance shorter than one step is not a gap. A point 30 minutes
                    // after prevx with a step of 30 leaves the loop unentered.
                    if ((x.DateTime - prevx.DateTime).TotalMinutes < dxGrInt) break;
                    // On the first missing step a missing-value point (double.MaxValue) is added,
                    // whichever the sign of y_min. The surrounding subtract/add keeps prevx on the
                    // same step.
                    if (!add0)
                    {
                        prevx.AddMinutes(-dxGrInt);
                        if (y_min >= 0)
                        {
                            list.Add(double.MaxValue, double.MaxValue);
                        }
                        else
                        {
                            list.Add(double.MaxValue, double.MaxValue);
                        }
                        prevx.AddMinutes(dxGrInt);
                        add0 = true;
                    }
                    prevx.AddMinutes(dxGrInt);
                }
                // Trace with a step of 30, prev 10:00 and x 11:00: the loop adds one break and
                // leaves prevx at 11:00, then this adds a second break. Two missing points go in
                // before the caller adds x.
                if (add0)
                {
                    if (y_min >= 0)
                    {
                        list.Add(double.MaxValue, double.MaxValue);
                    }
                    else
                    {
                        list.Add(double.MaxValue, double.MaxValue);
                    }
                }
            }
            // prevx always ends at x, ready for the next call.
            prevx = x;
        }

        //Рисуем линию лимита для учетной группы или для фидера на графике мощности
        private bool CheckLastPower30Value(bool inIsGroup, int inFiderGroupID, DateTime inDate, ref GraphPane inPane,
            ref double inNewMax, ref double inNewMin)
        {
            // A zone value of "-1" means no zone, and nothing is drawn.
            var idZone = cbZoneSut.SelectedValue.ToString();
            if (idZone == "-1") return false;
            var powerlimit = string.Format(CommonResource.lblPowerLimit, MainVar.GetM_or_k());
            var powerlimit2 = string.Format(CommonResource.lblMaximum, MainVar.GetM_or_k());
            var color1 = Color.Red;
            var color2 = Color.Green;
            var aDate = inDate.Date;
            var fv = false;

            // Finds the season for the month under the selected zone tree, then its work intervals
            // ordered by start.
            var idseason = gn.GetNumber(
                "select idseason from t_seasonsmonth where idmonth={0} and idseason in (select idseason from t_seasons where idstree = {1})",
                aDate.Month, idZone);
            var dt =
                gn.ExecQryNE(
                    "select * from t_zoneswork where idseason = {0} order by startw",
                    idseason);
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    var idZon = (int) dr["idzone"];
                    // Intervals are numbered from 1 in half hours. startw 17 and endw 22 give
                    // 08:00 to 11:00 of the day.
                    var dt1 = aDate + new TimeSpan(0, ((int) dr["startw"] - 1) * 30, 0);
                    var dt2 = aDate + new TimeSpan(0, (int) dr["endw"] * 30, 0);

                    double power;
                    if (inIsGroup)
                        power = GetPowerLimit("idgr = " + inFiderGroupID, inDate, idZon);
                    else
                    {
                        // For a feeder the int overload, which calls the database function, is
                        // used when CompareVersion reports DB_VERS above 3.0.6. Otherwise the
                        // t_limits query overload is used.
                        power = MainVar.CompareVersion(MainVar.DB_VERS, "3.0.6") > 0
                            ? GetPowerLimit(inFiderGroupID, inDate, idZon)
                            : GetPowerLimit("idfiders = " + inFiderGroupID, inDate, idZon);
                    }

                    // NaN means no limit for that interval, and it is skipped.
                    if (!double.IsNaN(power))
                    {
                        DrawHorisontalLine(inPane, powerlimit, color1, dt1, dt2, power);

                        if (power > inNewMax) inNewMax = power;
                        if (power < inNewMin) inNewMin = power;

                        double power80 = double.NaN;
                        // The green line sits at 80% of the limit: a limit of 500 gives 400. Both
                        // lines widen the caller's min/max.
                        power80 = (power*80)/100;

                        if (!double.IsNaN(power80))
                        {
                            DrawHorisontalLine(inPane, powerlimit2, color2, dt1, dt2, power80);

                            if (power80 > inNewMax) inNewMax = power80;
                            if (power80 < inNewMin) inNewMin = power80;
                        }

                        fv = true;
                    }
                }
            }
            // True when at least one interval produced a limit line.
            return fv;
        }

        /// <summary>
        /// Builds a dashed two-point line from startDt to endDt at height val.
        /// </summary>
        private static void DrawHorisontalLine(GraphPane inPane, string name, Color color, DateTime startDt,
            DateTime endDt, double val)
        {
            var dataPointlist = new PointPairList();
            var xDate = default(XDate);
            DateTimeToXDate(startDt, ref xDate);
            dataPointlist.Add(xDate, val);
            DateTimeToXDate(endDt, ref xDate);
            dataPointlist.Add(xDate, val);

            // Repeated labels are blanked so the legend shows each limit label once, however many
            // intervals are drawn.
            if (inPane.CurveList.Exists(x => x.Label.Text == name)) name = string.Empty;

            var curve = inPane.AddCurve(name, dataPointlist, color, SymbolType.Default);
            curve.Line.Style = System.Drawing.Drawing2D.DashStyle.Dash;
        }

        /// <summary>
        /// whereStr is a ready SQL condition such as "idgr = 5" or "idfiders = 7". The limit is
        /// matched by month, day of month, zone, the season under the selected zone tree, and pm=1.
        /// </summary>
        private double GetPowerLimit(string whereStr, DateTime lastDt, int idZone)
        {
            var mon = lastDt.Month;
            var day = lastDt.Day;
            var id = cbZoneSut.SelectedValue.ToString();
            return gn.GetDoubleNEv2(
                "select val from t_limits l, t_seasonsmonth sm, t_zoneswork z " +
                " where l.idseason = sm.idseason and l.idseason = z.idseason and l.idzone = z.idzone " +
                " and {0} and idmonth = {1} and dayofmonth = {2} and z.idzone = {3} and z.idseason in (select idseason from t_seasons where idstree = {4}) and pm=1",
                whereStr,
                mon, day, idZone, id);
        }

        //Рисуем только для фидеров версии 3.0.6 и выше
        private double GetPowerLimit(int fiderId, DateTime lastDt, int zoneId)
        {
            // The feeder's tree node is found through v_view_tree (type FIDER or CALCDATA).
            // MainVar.FuncPrefix and MainVar.OraDual adapt the SELECT to the database in use.
            return gn.GetDoubleNEv2(
                "SELECT {0}fgetzonelimit((SELECT idnode FROM v_view_tree WHERE objref = {1} AND typedenom in ('FIDER', 'CALCDATA')), {2}, {3}, 1, {4}){5}",
                MainVar.FuncPrefix, fiderId, cbZoneSut.SelectedValue, zoneId,
                MainVar.StrToDateTimeFormatNoZone(lastDt.ToString("dd.MM.yyyy HH:mm:ss")),
                MainVar.OraDual);
        }
        
        /// <summary>
        /// Copies date and time down to whole seconds, so milliseconds are lost.
        /// </summary>
        private static void DateTimeToXDate(DateTime inDateTime, ref XDate outDate)
        {
            outDate.SetDate(inDateTime.Year, inDateTime.Month, inDateTime.Day, inDateTime.Hour, inDateTime.Minute,
                inDateTime.Second);
        }

        /// <summary>
        /// Applies the saved line options to every curve of the first pane, and only in Lines mode,
        /// where the curves are LineItems.
        /// </summary>
        private void GraphSettingsRechecking(ZedGraphControl zgc)
        {
            if (GetGraphType() != GraphType.Lines) return;
            if (zgc.MasterPane.PaneList.Count > 0)
            {
                foreach (LineItem li in zgc.MasterPane.PaneList[0].CurveList)
                {
                    li.Line.Width = float.Parse((string) btLineIncreaseSut.Tag);
                    li.Line.IsSmooth = mnGraphLineSmoothing.Checked;
                    // RearwardStep makes each point draw the step to its left, which is why
                    // AddPowerGroupGraf adds a leading point in histogram mode.
                    li.Line.StepType = mnGraphLineHisto.Checked ? StepType.RearwardStep : StepType.NonStep;
                    li.Symbol.IsVisible = !btnNodes.Checked;
                    // The scale is recalculated inside the loop, once per curve.
                    ScaleRecalculation(zgc, false, cbbGraphWidth, GetDtBeg(), GetDtEnd());
                }
            }
        }

        /* События формы */
        private void fViewDailyGr_Load(object sender, EventArgs e)
        {
            toolGr.Visible = true;
            // The channel handler is detached while the channels load and the saved selection is
            // applied, so these steps don't fire a refresh. It is re-attached afterwards.
            clcDr.ChannelsSelect -= clcDr_SelectChanged;

            //Загрузка зон
            LoadZone(cbZoneSut.ComboBox);

            clcDr.LoadChannels(gn, viewF.EType, false);
            clcDr.SetChannelsStr = viewF.IsCalcData ? Config.Instance.drCalcDataDailyDR : Config.Instance.drDailyDR;
            strDr = clcDr.GetChannelsStr;
            var buffer = clcDr.GetChannelsList;
            // With ShowQuadrant on, channel 3 adds -1,-2 and channel 4 adds -3,-4 to the channel
            // string.
            if (buffer.Contains(3) && Config.Instance.ShowQuadrant)
            {
                strDr += ",-1,-2";
            }
            if (buffer.Contains(4) && Config.Instance.ShowQuadrant)
            {
                strDr += ",-3,-4";
            }

            clcDr.ChannelsSelect += clcDr_SelectChanged;

            try
            {
                // noRefresh is raised while controls are restored. The finally block lowers it
                // even if restoring throws.
                noRefresh = true;
                //Восстановление состояния программы 
                if (Config.Instance.saveWins)
                {
                    if (Config.Instance.Gr0LineWidth != 0)
                        btLineIncreaseSut.Tag = Config.Instance.Gr0LineWidth.ToString();
                    mnGraphLineStandart.Checked = Config.Instance.DailyGrLineType == "standart";
                    mnGraphLineSmoothing.Checked = Config.Instance.DailyGrLineType == "smoothing";
                    mnGraphLineHisto.Checked = Config.Instance.DailyGrLineType == "histo";
                    btnNodes.Checked = Config.Instance.Gr0SymbolIsVisible;
                    cbbGraphWidth.SelectedIndex = Config.Instance.Gr0ScrViewWindowType > -1
                        ? Config.Instance.Gr0ScrViewWindowType
                        : 0;
                    cbAllDS.Checked = Config.Instance.CbAllDs;
                }
                else
                {
                    cbbGraphWidth.SelectedIndex = 0;
                }
                if (Config.Instance.saveWins)
                {
                    // A saved zone index is used only if it is within the list. Otherwise index 0
                    // (no zone) is selected.
                    cbZoneSut.SelectedIndex = (cbZoneSut.Items.Count > Config.Instance.DailyGrCbZoneSutSelIndex)
                                              && (Config.Instance.DailyGrCbZoneSutSelIndex > -1)
                        ? Config.Instance.DailyGrCbZoneSutSelIndex
                        : 0;
                    (Config.Instance.DailyGrPanTimeRb == 0 ? rb30min : Config.Instance.DailyGrPanTimeRb == 1 ? rb60min : rbTech).Checked
                    = true;
                    (Config.Instance.DailyGrPanEdRb == 0 ? rbPotr : Config.Instance.DailyGrPanEdRb == 1 ? rbM : Config.Instance.DailyGrPanEdRb == 2 ? rbBeginInt : rbPercent).Checked
                    = true;
                    rbMW.Checked = Config.Instance.UseMW;
                    (Config.Instance.DailyGrPanLossRb == 0 ? rbWithoutLoss : Config.Instance.DailyGrPanLossRb == 1 ? rbWithLoss : rbLoss).Checked
                    = true;
                    TCSut.SelectedIndex = Config.Instance.ViewFTCSutSelectedIndex;
                    cbUsePred.Checked = Config.Instance.DailyGrCbPrognozChecked;
                    SetDTValue();
                }
                else
                {
                    cbZoneSut.SelectedIndex = 0;
                    cbTypeSutDt.SelectedIndex = 0;
                }
                dtSutBeg.CalendarTodayDate = DateTime.Today;
                dtSutEnd.CalendarTodayDate = DateTime.Today;
            }
            finally
            {
                noRefresh = false;
            }

            AdjustControls();
            // The MW/kW choice made here from MainVar.useMW replaces the one restored from
            // Config.UseMW above.
            if (Config.Instance.saveWins)
            {
                (MainVar.useMW ? rbMW : rbKW).Checked = true;
            }

            var toolTip = new ToolTip();
            toolTip.SetToolTip(rbPercent, CommonResource.lblOnlyGroupPosValues);
        }

        /// <summary>
        /// Mirrors the load mapping: 0, 1, or any other for the time and unit radio groups, then
        /// saves Config.
        /// </summary>
        private void fViewDailyGr_FormClosed(object sender, FormClosedEventArgs e)
        {
            Config.Instance.DailyGrCbZoneSutSelIndex = cbZoneSut.SelectedIndex;
            Config.Instance.DailyGrCbTypeSutSelIndex = SutType;
            Config.Instance.DailyGrPanTimeRb = (byte)(rb30min.Checked ? 0 : rb60min.Checked ? 1 : 2);
            Config.Instance.DailyGrPanEdRb = (byte)(rbPotr.Checked ? 0 : rbM.Checked ? 1 : rbBeginInt.Checked ? 2 : 3);
            Config.Instance.UseMW = rbMW.Checked;
            Config.Instance.DailyGrCbPrognozChecked = cbUsePred.Checked;
            Config.Instance.Gr0LineWidth = float.Parse((string) btLineIncreaseSut.Tag);
            // If no line-type menu item is checked, the previously stored line type is kept.
            if (mnGraphLineStandart.Checked) Config.Instance.DailyGrLineType = "standart";
            if (mnGraphLineSmoothing.Checked) Config.Instance.DailyGrLineType = "smoothing";
            if (mnGraphLineHisto.Checked) Config.Instance.DailyGrLineType = "histo";
            Config.Instance.Gr0SymbolIsVisible = btnNodes.Checked;
            Config.Instance.Gr0ScrViewWindowType = cbbGraphWidth.SelectedIndex;
            Config.Instance.CbAllDs = cbAllDS.Checked;
            Config.Instance.ViewFTCSutSelectedIndex = TCSut.SelectedIndex;
            Config.Instance.Save();
        }

        private double GetCellValue(DataGridViewCell cell)
        {
            if (cell.Value != null && cell.Value != DBNull.Value)
                return Convert.ToDouble(cell.Value.ToString().Trim('%', ' '));
            return double.NaN;
        }

        /// <summary>
        /// Marks in red the largest value in each column (from column 1) within every run of
        /// consecutive rows that share a back colour.
        /// </summary>
        private void FindGridMaximum()
        {
            if (gridSut.Rows.Count == 0 || cbZoneSut.SelectedIndex == 0) return;
            int temp;
            // Only rows whose Tag parses as an integer take part.
            var rowList =
                gridSut.Rows.Cast<DataGridViewRow>().Where(r => (r.Tag != null) && (int.TryParse(r.Tag.ToString(), out temp)))
                    .ToList();
            for (var i = 1; i < gridSut.Columns.Count; i++)
            {
                var maxCell = rowList.First().Cells[i];
                var max = GetCellValue(maxCell);
                foreach (var row in rowList.Skip(1))
                {
                    // The colour is compared with the row just before this one. On a change, the
                    // finished run's maximum is marked and a new run starts at this row.
                    if (row.Cells[i].Style.BackColor !=
                        rowList.TakeWhile(r => r != row).Last().Cells[i].Style.BackColor)
                    {
                        maxCell.Style.ForeColor = Color.Red;
                        maxCell = row.Cells[i];
                        max = GetCellValue(maxCell);
                    }
                    else if (max <= GetCellValue(row.Cells[i]))
                    {
                        maxCell = row.Cells[i];
                        max = GetCellValue(maxCell);
                    }
                }
                // Equal values move the mark to the later row because of <=. A run starting with
                // an empty cell (NaN) keeps that cell, since no comparison with NaN is true.
                maxCell.Style.ForeColor = Color.Red;
            }
        }

        /// <summary>
        /// One-shot timer: it disables itself before marking maxima, so the scan runs once per
        /// start.
        /// </summary>
        private void timMaxRefresh_Tick(object sender, EventArgs e)
        {
            timMaxRefresh.Enabled = false;
            if (cbZoneSut.SelectedIndex != 0)
            {
                FindGridMaximum();
                gridSut.Refresh();
            }
        }

        //Кнопка включить-выключить легенду
        private void tsbLegend_Click(object sender, EventArgs e)
        {
            // The legend takes the button's checked state as it is on entry. The button is then
            // flipped, and Tag records "show" or "hide" from the legend.
            if (zedGrSut.GraphPane != null)
            {
                zedGrSut.GraphPane.Legend.IsVisible = tsbLegend.Checked;
                tsbLegend.Checked = !tsbLegend.Checked;
                tsbLegend.Tag = (zedGrSut.GraphPane.Legend.IsVisible ? "show" : "hide");
                zedGrSut.Refresh();
            }
        }
    }
}
