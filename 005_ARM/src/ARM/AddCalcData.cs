/*
 * Creates or edits one calculated-parameter record, with formType 1 to 4 selecting the kind (4 is
 * stored as TARIFF). When id is nonzero, the constructor reads the stored record, its channel, its
 * formula settings and its NEK node parameters into the controls. When id is zero, it fills in
 * defaults and the next sort number. The channel that the formula integrates is held in chEdit.
 * createChannelEdit, the direction handlers and the channel picker all replace it, and
 * channelChanged tells an edit to rewrite the channel rows. btnOK_Click checks the input and runs
 * one SQL batch per record, wrapped in MainVar.OraBegin and OraEnd. It then saves the extra node
 * parameters, each node in its own transaction, and finally the NEK directions. The scheme radios,
 * cbbTypeCalc and the direction radios form a chain: the scheme shows a panel, the type sets the
 * Tag flags, and the flags pick the channel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using System.Drawing.Drawing2D;

using ComponentFactory.Krypton.Navigator;
using ComponentFactory.Krypton.Toolkit;


namespace ARM
{
    /// <summary>
    /// Форма для добавления расчетного параметра
    /// </summary>
    public partial class AddCalcData : KryptonForm
    {
        /// <summary>
        /// Плагин   
        /// </summary>
        private readonly DM dm = null;

        /// <summary>
        /// Каналы
        /// </summary>
        private ChannelEdit chEdit;

        /// <summary>
        /// Изменен ли каналт по которому строится расчетный параметр
        /// </summary>
        private bool channelChanged = false;

        /// <summary>
        /// Zero means the form is in create mode. During inserts btnOK_Click overwrites it with the
        /// id fetched for each new record, so it is nonzero after the first pass.
        /// </summary>
        public int id = 0;              // ID расчетного параметра.
        /// <summary>
        /// Comes from the stored row in edit mode. During inserts it takes the id fetched for each
        /// new t_conftree row. The NEK parameters saved at the end of btnOK_Click use its last
        /// value.
        /// </summary>
        public int nodeId = 0;          // ID узла дерева, отображающего расчетные параметры
        /// <summary>
        /// Reset to 0 in the constructor when no t_formula row exists. A value of 0 skips the
        /// formula-settings update on save.
        /// </summary>
        public int formulaId = 0;       // ID формулы. Формула создается для интегрирования данных из каналов.
        /// <summary>
        /// The t_conftree parent used as parentref when new records are inserted.
        /// </summary>
        private readonly int parentRef = -1;
        /// <summary>
        /// Value 4 is also handled: it maps to typedenom TARIFF and fixes the graph type.
        /// </summary>
        public int formType = 1;        // 1 - Parametr, 2 - Graphic, 3 - ManUnbal
        /// <summary>
        /// Mirrors the graph type chosen in the constructor, either the fixed tariff value or the
        /// stored idgrcom.
        /// </summary>
        public int graphTypeValue = 0;	// Определяет автоматическое добавление каналов

        /// <summary>
        /// Keys stored in t_fidersparam.paramname. The two NEK keys below are
        /// t_nodeparam.paramdenom keys.
        /// </summary>
        private const string cCALC_SUBTYPE = "CALC_SUBTYPE";
        private const string cIS_FIXED = "IS_FIXED";
        private const string cFIXED_DAY = "FIXED_DAY";
        private const string cNEK_DR_IN = "NEK_IN";
        private const string cNEK_DR_OUT = "NEK_OUT";

        /// <summary>
        /// coalesce returns the default {2} when no row matches, so the read gives a value even for
        /// a parameter that was never saved.
        /// </summary>
        private const string sqlGetParam = "SELECT coalesce ((SELECT val FROM t_fidersparam WHERE idfiders = {0} AND paramname = '{1}'), '{2}')";
        /// <summary>
        /// Ends with "; " so it can be appended to the batch in btnOK_Click or executed alone.
        /// </summary>
        private const string sqlInsertParam = "INSERT INTO t_fidersparam(idfiders, paramname, val) VALUES ({0}, '{1}', '{2}'); ";
        private const string sqlDeleteParam = "DELETE FROM t_fidersparam WHERE idfiders = {0} AND paramname = '{1}'; ";
        /// <summary>
        /// Same coalesce pattern as sqlGetParam, applied to t_nodeparam. The NEK directions are
        /// read through it.
        /// </summary>
        private const string sqlGetNodeParam = "SELECT coalesce ((SELECT paramval FROM t_nodeparam WHERE idnode = {0} AND paramdenom = '{1}'), '{2}')";
        private const string sqlDeleteNodeParam = "DELETE FROM t_nodeparam WHERE idnode = {0} AND paramdenom = '{1}'";

        /// <summary>
        /// An instance field rather than a const, because it calls MainVar.DateToDateFormat when
        /// the form is built. Only {0} to {2} remain to be filled by ExecCommand.
        /// </summary>
        private readonly string sqlInsertNodeParam = @"INSERT INTO t_nodeparam(idnode, paramdenom, paramval, dateval) VALUES ({0}, '{1}', '{2}', " + MainVar.DateToDateFormat(new DateTime(1753, 1, 1)) + ")";
        /// <summary>
        /// Shared tooltip that shows the EIC-code error hint under edEICCode.
        /// </summary>
        private readonly ToolTip tt = new ToolTip();

        /// <summary>
        /// The order matters. LoadGraphType and LoadPeriods fill the combo data sources before any
        /// SelectedValue assignment below, so stored values can match items.
        /// </summary>
        public AddCalcData(DM dm, int id, int parentRef, int formType)
        {
            InitializeComponent();
            this.dm = dm;
            this.parentRef = parentRef;
            this.formType = formType;

            LoadGraphType();
            LoadPeriods();

            switch (formType)
            {
                // The window title depends on formType and on whether an existing id was passed.
                case 1:
                    Text = id == 0 ? ARM.Properties.CommonResource.txtNewCalcPar : ARM.Properties.CommonResource.txtEditCalcPar;
                    break;
                case 2:
                    Text = id == 0 ? ARM.Properties.CommonResource.txtNewCalcGr : ARM.Properties.CommonResource.txtEditCalcGr;
                    break;
                case 3:
                    Text = id == 0 ? ARM.Properties.CommonResource.txtNewManualUnbalance : ARM.Properties.CommonResource.txtEditManualUnbalance;
                    // Manual unbalance hides the graph type, the EIC code, the NEK directions and
                    // the whole scheme selector.
                    lblGraphType.Visible = cbbGraphType.Visible = lEICCode.Visible = edEICCode.Visible = grbNEK.Visible = gbSelector.Visible = false;
                    break;
                case 4:
                    Text = id == 0 ? ARM.Properties.CommonResource.txtNewTarPar : ARM.Properties.CommonResource.txtEditTarPar;
                    lEICCode.Visible = edEICCode.Visible = grbNEK.Visible = false;
                    cbbGraphType.Enabled = false;
                    // The graph type is fixed for tariffs; the combo is disabled so the value
                    // cannot change.
                    cbbGraphType.SelectedValue = graphTypeValue = 50;
                    break;
            }

            // SetLang reads the field id, which is still 0 at this point because it is set only
            // inside the edit branch. btnOK therefore gets the add text, and the edit branch
            // overrides it.
            SetLang();

            // The three scheme panels are stacked on the same spot. rb_CheckedChanged keeps only
            // one of them visible.
            gbChannels.Top = gbDirection.Top;
            gbChannels.Left = gbDirection.Left;
            gbChannels.Width = gbDirection.Width;
            gbAllChannels.Top = gbDirection.Top;
            gbAllChannels.Left = gbDirection.Left;
            gbAllChannels.Width = gbDirection.Width;
            // Shows gbDirection and loads cbbTypeCalc. The (bool) casts of grbDrIn.Tag and
            // grbDrOut.Tag further down rely on cbbTypeCalc_SelectedIndexChanged having set those
            // Tags.
            rb_CheckedChanged(this.rbDirection, null);

            // The data-fixation option exists only for formType 1.
            chbIsFixed.Visible = formType == 1;

            // The typedenom value used for t_conftree rows and passed to addNodeParams: 4 gives
            // TARIFF, 3 gives MANUNBAL, anything else CALCDATA.
            string SqlTable = formType == 4 ? "TARIFF" : (formType == 3 ? "MANUNBAL" : "CALCDATA");
            if (id != 0)
            {
                // Overrides the add caption that SetLang gave btnOK.
                btnOK.Text = ARM.Properties.CommonResource.btApply;

                // параметр можно редактировать, но нельзя изменять схему расчета
                rbChannels.Enabled = false;

                // The field is assigned only here, after SetLang has run.
                this.id = id;
                // Joins the tree node of this typedenom and the t_schet row, with coalesce turning
                // a missing formula into 0. Rows[0] requires the record to exist.
                DataTable dt = dm.ExecQryNE(@"
SELECT coalesce(idformula, 0) as idformula, namefider, eiccode, idtypecalc, idnode, sortnum, s.idgrcom
FROM t_fiders f
LEFT JOIN (SELECT idnode, objref, sortnum FROM t_conftree WHERE typedenom = '{0}') c ON c.objref = f.idfiders
LEFT JOIN (SELECT idgrcom, idfiders FROM t_schet) s ON s.idfiders = f.idfiders
WHERE f.idfiders = {1}", SqlTable, id);
                // Convert.ToInt32 below requires non-null idnode and idgrcom, so a tree node and a
                // t_schet row must exist for the record.
                DataRow row = dt.Rows[0];

                nodeId = Convert.ToInt32(row["idnode"]);
                formulaId = Convert.ToInt32(row["idformula"]);

                txtName.Text = row["namefider"].ToString();
                edEICCode.Text = row["eiccode"].ToString();
                txtSortNum.Text = row["sortnum"].ToString();

                cbbGraphType.SelectedValue = graphTypeValue = Convert.ToInt32(row["idgrcom"]);
                // Assigns the raw column value, which selects a matching item among the loaded
                // types 10, 20 and 60.
                cbbTypeCalc.SelectedValue = row["idtypecalc"];

                // Finds the channel through the record's t_channels_fiders link. Only the first
                // row returned is used.
                dt = dm.ExecQryNE(@"
SELECT c.cname, c.integration, s.txt, u.nameunit, c.paramref, c.unitref
FROM t_channels c, sp_quality s, sp_unit u
WHERE c.paramref = s.idparam AND u.idunit = c.unitref AND noderef IN (SELECT noderef FROM t_channels_fiders WHERE fiderref = {0})", id);
                if (dt.Rows.Count > 0)
                {
                    // A failure here is dropped. The display text and Tags below are rebuilt from
                    // the joined row either way.
                    try
                    {
                        createChannelEdit(dt.Rows[0]["cname"].ToString(), int.Parse(dt.Rows[0]["paramref"].ToString()),
                            (MainVar.Integration)int.Parse(dt.Rows[0]["integration"].ToString()), int.Parse(dt.Rows[0]["unitref"].ToString()));
                    }
                    catch { }

                    // Uses the same "name | quality | integration | unit" layout as
                    // createChannelEdit and btnChooseChannel_Click.
                    txtChannel.Text = string.Format("{0} | {1} | {2} | {3}", dt.Rows[0]["cname"], dt.Rows[0]["txt"], MainVar.Integration2String((MainVar.Integration)dt.Rows[0]["integration"]),
                        dt.Rows[0]["nameunit"]);
                    // txtChannel.Tag keeps the channel name. btnChooseChannel.Tag keeps
                    // "paramref|integration|unitref", which btnChooseChannel_Click splits on '|'
                    // to reopen the picker.
                    txtChannel.Tag = dt.Rows[0]["cname"];
                    btnChooseChannel.Tag = string.Format("{0}|{1}|{2}", dt.Rows[0]["paramref"], dt.Rows[0]["integration"], dt.Rows[0]["unitref"]);
                }

                // схема расчета из формуляра
                if (this.formType == 1)
                {
                    // This form writes 1 for the direction scheme and 0 otherwise. "2" selects
                    // per-channel, and any other value, including 0, selects all channels.
                    string schemType = dm.GetStringNE("SELECT val FROM t_fidersparam where idfiders={0} and paramname='{1}'; ", id, cCALC_SUBTYPE);
                    if (schemType == "1")
                    {
                        // Restores the direction from the stored channel name. For example, a
                        // stored "A- ..." channel with the In group active checks rbtAmIn.
                        rbDirection.Checked = true;
                        if ((bool)grbDrIn.Tag && txtChannel.Text.StartsWith("A-"))
                        {
                            rbtAmIn.Checked = true;
                        }
                        else if ((bool)grbDrOut.Tag && txtChannel.Text.StartsWith("A+"))
                        {
                            rbtApOut.Checked = true;
                        }
                    }
                    else if (schemType == "2")
                    {
                        rbChannels.Checked = true;
                    }
                    else
                    {
                        rbAllChannels.Checked = true;
                    }

                    // IS_FIXED defaults to 0 when no row exists, which leaves the box unchecked.
                    chbIsFixed.Checked = dm.GetNumberNE(sqlGetParam, id, cIS_FIXED, 0) == 1;
                    // FIXED_DAY defaults to DateTime.MinValue, formatted with MainVar.cDT for the
                    // query and shown without seconds.
                    txtFixedDay.Text = dm.GetDateTime(sqlGetParam, id, cFIXED_DAY, DateTime.MinValue.ToString(MainVar.cDT)).ToString(MainVar.cDTimeWithoutSec);
                    lblFixedDay.Visible = txtFixedDay.Visible = chbIsFixed.Checked;
                }
                else
                {
                    // Kinds other than 1 have no saved scheme, so they are locked to the
                    // all-channels panel.
                    rbChannels.Enabled = false;
                    rbDirection.Enabled = false;
                    rbAllChannels.Checked = true;
                }

                // Загрузка параметров для формулы
                if (this.formulaId > 0 && this.formType != 3)
                {
                    // Formula settings load only when a formula exists and the kind is not manual
                    // unbalance. Otherwise the settings tab is removed.
                    dt = this.dm.ExecQryNE("select * from t_formula where idformula={0}", this.formulaId);
                    if (dt.Rows.Count > 0)
                    {
                        this.cbPeriod.SelectedValue = dt.Rows[0]["period"];
                        // The stored roundmode and fmode are used directly as combo indexes, so
                        // they must fall within the item counts.
                        this.cbRoundMode.SelectedIndex = int.Parse(dt.Rows[0]["roundmode"].ToString());
                        this.edRoundKoef.Text = dt.Rows[0]["roundkoef"].ToString();
                        this.cbFMode.SelectedIndex = int.Parse(dt.Rows[0]["fmode"].ToString());
                    }
                    else
                    {
                        // Clearing formulaId makes btnOK_Click skip the formula-settings update
                        // for a formula row that is missing.
                        this.formulaId = 0;
                        this.TC.Pages.Remove(this.tabOptions);
                    }
                }
                else
                {
                    this.TC.Pages.Remove(this.tabOptions);
                }

                if (formType == 1 || formType == 2)
                {
                    // The mirroring handlers are detached so that restoring the stored IN value
                    // does not overwrite OUT, and the reverse. Defaults are IN 2 (A-) and OUT 1
                    // (A+), matching the designer checks.
                    rbtNEKApOut.CheckedChanged -= rbtNEKApOut_CheckedChanged;
                    rbtNEKApIn.CheckedChanged -= rbtNEKApIn_CheckedChanged;
                    (dm.GetStringNE(sqlGetNodeParam, nodeId, cNEK_DR_IN, 2) == "2" ?
                    rbtNEKAmIn : rbtNEKApIn).Checked = true;
                    (dm.GetStringNE(sqlGetNodeParam, nodeId, cNEK_DR_OUT, 1) == "2" ?
                        rbtNEKAmOut : rbtNEKApOut).Checked = true;
                    rbtNEKApOut.CheckedChanged += rbtNEKApOut_CheckedChanged;
                    rbtNEKApIn.CheckedChanged += rbtNEKApIn_CheckedChanged;
                }
            }
            else
            {
                // For a new record the settings tab is removed only for manual unbalance.
                if (formType == 3)
                    this.TC.Pages.Remove(this.tabOptions);

                cbPeriod.SelectedIndex = 0;
                cbRoundMode.SelectedIndex = 0;
                cbFMode.SelectedIndex = 0;

                // A new record starts with the A+ channel, so txtChannel is non-empty for the
                // check in btnOK_Click.
                createChannelEdit("A+", 337, MainVar.Integration.Sum, 7);

                // The next sort number within this typedenom. For example, a current maximum of 7
                // gives 8, and no rows gives 1.
                txtSortNum.Text = dm.GetLongNE(@"SELECT coalesce(max(sortnum), 0) + 1 FROM t_conftree WHERE TypeDenom='{0}'", SqlTable).ToString();
            }
            // addNodeParams needs Dm, NodeId and TypeDenom before LoadParams. NodeId is 0 for a
            // new record and is reassigned per node when saving.
            addNodeParams.Dm = this.dm;
            addNodeParams.NodeId = this.nodeId;
            addNodeParams.TypeDenom = SqlTable;
            addNodeParams.LoadParams();
        }

        /// <summary>
        /// Установка языка локализации элементов
        /// </summary>
        private void SetLang()
        {
            // Replaces the designer texts with resource strings. The cbFMode items are replaced by
            // index, so the three designer items must exist.
            this.tabMain.Text = ARM.Properties.CommonResource.tabScriptErrorMain;
            this.tabParams.Text = ARM.Properties.CommonResource.tsDopParam;
            this.tabOptions.Text = ARM.Properties.CommonResource.txtOptions;

            this.lName.Text = ARM.Properties.CommonResource.lblName;
            this.lEICCode.Text = ARM.Properties.CommonResource.lEICCode;
            this.lblSortNum.Text = ARM.Properties.CommonResource.lblNum;
            this.lblChannel.Text = ARM.Properties.CommonResource.lblCanal;
            this.lblGraphType.Text = ARM.Properties.CommonResource.lblGraph;
            this.lPeriod.Text = ARM.Properties.CommonResource.lblPeriodIntegr;

            this.lRoundMode.Text = ARM.Properties.CommonResource.lblRound;
            this.lRoundKoef.Text = ARM.Properties.CommonResource.lblRoundKoeff;
            this.lFMode.Text = ARM.Properties.CommonResource.lbCalcMode;
            this.cbFMode.Items[0] = ARM.Properties.CommonResource.cbCalcMode0;
            this.cbFMode.Items[1] = ARM.Properties.CommonResource.cbCalcMode1;
            this.cbFMode.Items[2] = ARM.Properties.CommonResource.cbCalcMode2;

            // The field id is still 0 when this runs from the constructor, so the add caption is
            // chosen.
            this.btnOK.Text = id == 0 ? ARM.Properties.CommonResource.lblAdd : ARM.Properties.CommonResource.btOk;
            this.btnCancel.Text = ARM.Properties.CommonResource.btCancel;

            this.rbDirection.Text = ARM.Properties.CommonResource.lblDr;
            this.lblDr.Text = ARM.Properties.CommonResource.lblDr + ":";

            this.grbDrOut.Text = ARM.Properties.CommonResource.grOut;
            this.grbDrIn.Text = ARM.Properties.CommonResource.grIn;

            this.rbChannels.Text = ARM.Properties.CommonResource.lblCanals;
            this.lblChannel.Text = ARM.Properties.CommonResource.lblCanal + ":";

            this.rbAllChannels.Text = ARM.Properties.CommonResource.lblAllChannels;
            this.lblChanells.Text = ARM.Properties.CommonResource.lblCanals + ":";

            chbIsFixed.Text = ARM.Properties.CommonResource.cIsFixedCalcData;
            lblFixedDay.Text = ARM.Properties.CommonResource.lblFixedDay;
            grbNEK.Text = ARM.Properties.CommonResource.cFiderNEK;
        }

        private void LoadPeriods()
        {
            // Values 10 to 40 are the t_formula.period codes. In edit mode the stored period is
            // matched through ValueMember "val".
            DataTable dt = new DataTable();
            dt.Columns.Add("val", typeof(int));
            dt.Columns.Add("txt", typeof(string));
            dt.Rows.Add(10, ARM.Properties.CommonResource.txtDefault);
            dt.Rows.Add(20, ARM.Properties.CommonResource.txt60min);
            dt.Rows.Add(30, ARM.Properties.CommonResource.txt1day);
            dt.Rows.Add(40, ARM.Properties.CommonResource.txt1month);

            this.cbPeriod.ValueMember = "val";
            this.cbPeriod.DisplayMember = "txt";
            this.cbPeriod.DataSource = dt;
        }

        /// <summary>
        /// Экранирование текста для вставки в SQL-строку
        /// </summary>
        private static string SqlText(string text)
        {
            // Doubles single quotes for embedding in SQL literals, so "O'Neil" becomes "O''Neil".
            // Null becomes an empty string.
            return text == null ? string.Empty : text.Replace("'", "''");
        }

        /// <summary>
        /// Разбор коэффициента округления (инвариантный или текущий формат)
        /// </summary>
        private static bool TryParseRoundKoef(string text, out decimal value)
        {
            // Tries invariant format first, then the current culture. "0.5" passes at once, while
            // "0,5" fails invariant parsing (Float allows no group separator) and then parses as
            // 0.5 under a culture that uses a comma for decimals.
            return decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                || decimal.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
        }

        /// <summary>
        /// Builds a ChannelEdit for a fixed channel and mirrors it into txtChannel and both Tags,
        /// in the same formats the constructor and the picker use.
        /// </summary>
        private void createChannelEdit(string channelName, int paramId, MainVar.Integration intergation, int unit)
        {
            try
            {
                // Looks up the quality text and unit name for display. Any exception is caught and
                // dropped, and assignments made before the failing step stay in place.
                string param = this.dm.GetStringNE(
                    "SELECT txt FROM sp_quality WHERE idparam=" + paramId.ToString());
                string integr = MainVar.Integration2String(intergation);
                string unitName = this.dm.GetStringNE(
                    "SELECT nameunit FROM sp_unit WHERE idunit=" + unit.ToString());
                txtChannel.Text = string.Format("{0} | {1} | {2} | {3}", channelName, param, integr, unitName);
                txtChannel.Tag = channelName;
                btnChooseChannel.Tag = string.Format("{0}|{1}|{2}", paramId, (int)intergation, unit);
                this.chEdit = new ChannelEdit(this.dm, channelName, paramId, (int)intergation, unit);
            }
            catch { }
        }

        /// <summary>
        /// Добавление (редактирование) параметра
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            // Checks run in this order: name, channel, sort number, then rounding coefficient. The
            // first failure shows an error and keeps the dialog open.
            if (string.IsNullOrEmpty(this.txtName.Text))
            {
                Err.ShowError(ARM.Properties.CommonResource.cError, ARM.Properties.CommonResource.mEnterName);
                this.txtName.Focus();
                return;
            }

            if (string.IsNullOrEmpty(this.txtChannel.Text))
            {
                Err.ShowError(ARM.Properties.CommonResource.cError, ARM.Properties.CommonResource.mEnterChannle);
                return;
            }

            long i;
            // Only checks the format. The original text, not i, is what gets written into the SQL.
            if (!long.TryParse(this.txtSortNum.Text, out i))
            {
                Err.ShowError(ARM.Properties.CommonResource.cError, ARM.Properties.CommonResource.mWrongNumberFormat);
                return;
            }

            decimal roundKoefValue;
            if (!TryParseRoundKoef(this.edRoundKoef.Text, out roundKoefValue))
            {
                Err.ShowError(ARM.Properties.CommonResource.cError, ARM.Properties.CommonResource.mWrongNumberFormat);
                return;
            }
            // Converted back to invariant text so SQL receives a dot separator. For example, "0,5"
            // is written as 0.5.
            string roundKoef = roundKoefValue.ToString(CultureInfo.InvariantCulture);

            // Collects the tree node of each saved record so its extra parameters can be written
            // afterwards.
            List<int> NodeIds = new List<int>();
            StringBuilder sql = new StringBuilder();
            if (this.id == 0)
            {
                try
                {
                    // In per-channel mode, passes 1 to 4 stand for A+, A-, R+ and R-, and a pass
                    // runs only if its box is checked. With A+ and R+ checked, passes 1 and 3
                    // create records named "name_A+" and "name_R+".
                    int loopCnt = rbChannels.Checked ? 4 : 1;
                    for (int t = 1; t <= loopCnt; t++)
                    {
                        if ((rbChannels.Checked && (((cbAp.Checked && t == 1) || (cbAm.Checked && t == 2)) || ((cbRp.Checked && t == 3) || (cbRm.Checked && t == 4)))) || (!rbChannels.Checked))
                        {
                            // The builder is emptied each pass, so every record gets its own batch
                            // that runs before the next pass.
                            sql.Remove(0, sql.Length);
                            string ext = "";
                            if (rbChannels.Checked)
                            {
                                if (cbAp.Checked && t == 1)
                                    ext = "_A+";
                                else if (cbAm.Checked && t == 2)
                                    ext = "_A-";
                                else if (cbRp.Checked && t == 3)
                                    ext = "_R+";
                                else if (cbRm.Checked && t == 4)
                                    ext = "_R-";
                            }

                            // Ids for all four tables are fetched per pass, after the previous
                            // pass's batch has been executed.
                            this.id = dm.GetMaxInt("idfiders", "t_fiders");
                            this.formulaId = this.dm.GetMaxInt("idformula", "t_formula"); ;
                            int idSchet = this.dm.GetMaxInt("idschet", "t_schet");
                            int idChannelNode = dm.GetMaxInt("idnode", "t_channels_tree");

                            // calcdatadr receives the pass number t, which is 1 outside
                            // per-channel mode. idtypecalc is the selected type for the direction
                            // scheme and 10 otherwise. ismanual is 1 only for manual unbalance.
                            sql.AppendFormat(@"
INSERT INTO t_fiders (idobjects, idfiders, idtypefider, namefider, data_set, modify_date, etype, ismanual, idformula, calcdatadr, idtypecalc, eiccode)
VALUES ( 0, {0}, -2, '{1}', {2}, {2}, 0, {3}, {4}, {5}, {6}, '{7}'); ",
                                            this.id, SqlText(this.txtName.Text + ext), MainVar.DateToDateFormat(DateTime.Now), formType == 3 ? 1 : 0, this.formulaId, t, rbDirection.Checked ? cbbTypeCalc.SelectedValue : 10,
                                            SqlText(this.edEICCode.Text));
                            // nodeId is assigned inside the argument list, so the NEK save and
                            // NodeIds see this pass's node.
                            sql.AppendFormat("INSERT INTO t_conftree (idnode, typedenom, nodename, objref, parentref, sortnum, etype) " +
                                "VALUES ({0}, '{1}', '{2}', {3}, {4}, {5}, 0); ",
                                nodeId = this.dm.GetMaxInt("idnode", "t_conftree"),
                                formType == 4 ? "TARIFF" : ((formType == 3) ? "MANUNBAL" : "CALCDATA"),
                                SqlText(this.txtName.Text + ext),
                                this.id,
                                this.parentRef,
                                this.txtSortNum.Text);

                            // The formula is inserted with period 10. The real settings are
                            // applied by the UPDATE after the batch.
                            sql.AppendFormat("INSERT INTO t_formula (idformula, nameformula, txt, pic, noderef, period) " +
                                "VALUES ({0}, '{1}', '', '', 0, 10); ", this.formulaId, SqlText(this.txtName.Text + ext));
                            sql.AppendFormat("INSERT INTO t_schet VALUES ({0}, {1}, -1, {2}, 0, {3}, null, null, null, {3}, null, '', 0, 5, 600, '', 0, 1, 1, 15, '', -1); ",
                                idSchet, this.id, this.cbbGraphType.SelectedValue, MainVar.DateToDateFormat(new DateTime(2010, 1, 1)));

                            if (this.formType == 1)
                            {
                                // CALC_SUBTYPE is stored as 1 for the direction scheme and 0 for
                                // the others, which is what the constructor reads back.
                                sql.AppendFormat("INSERT INTO t_fidersparam VALUES ({0},'{1}','{2}'); ", this.id, cCALC_SUBTYPE, rbDirection.Checked ? 1 : 0);
                                sql.AppendFormat(sqlInsertParam, this.id, cIS_FIXED, chbIsFixed.Checked ? 1 : 0);
                            }

                            // chEdit is rebuilt from the controls for each pass so the member and
                            // channel rows match this record. For example, pass 3 with R+ checked
                            // yields the R+ channel.
                            if (this.formType != 3)
                            {
                                if (rbDirection.Checked)
                                {
                                    if ((bool)grbDrIn.Tag)
                                    {
                                        if (rbtApIn.Checked)
                                        {
                                            createChannelEdit("A+", 337, MainVar.Integration.Sum, 7);
                                        }
                                        else if (rbtAmIn.Checked)
                                        {
                                            createChannelEdit("A-", 338, MainVar.Integration.Sum, 7);
                                        }
                                    }
                                    else if ((bool)grbDrOut.Tag)
                                    {
                                        if (rbtApOut.Checked)
                                        {
                                            createChannelEdit("A+", 337, MainVar.Integration.Sum, 7);
                                        }
                                        else if (rbtAmOut.Checked)
                                        {
                                            createChannelEdit("A-", 338, MainVar.Integration.Sum, 7);
                                        }
                                    }
                                }
                                else if (rbChannels.Checked)
                                {
                                    if (cbAp.Checked && t == 1)
                                    {
                                        createChannelEdit("A+", 337, MainVar.Integration.Sum, 7);
                                    }
                                    else if (cbAm.Checked && t == 2)
                                    {
                                        createChannelEdit("A-", 338, MainVar.Integration.Sum, 7);
                                    }
                                    else if (cbRp.Checked && t == 3)
                                    {
                                        createChannelEdit("R+", 339, MainVar.Integration.Sum, 7);
                                    }
                                    else if (cbRm.Checked && t == 4)
                                    {
                                        createChannelEdit("R-", 340, MainVar.Integration.Sum, 7);
                                    }
                                }
                            }
                            else //Ручной учет
                            {
                                // Manual unbalance always uses the A+ channel.
                                createChannelEdit("A+", 337, MainVar.Integration.Sum, 7);
                            }

                            // The formula member's dr comes from the channel just chosen.
                            sql.AppendFormat("INSERT INTO t_formula_member (idformula, idfiders, idmission, dr) " +
                                "VALUES ({0}, {1}, 2, {2}); ", this.formulaId, this.id, this.chEdit.CparamDr);

                            // Adds a top-level channel-tree node at the end, using sortnum max+1
                            // among nodes with parentref -1. The node takes the name without the
                            // channel suffix.
                            sql.AppendFormat(@"
INSERT INTO t_channels_tree (idnode, typedenom, nodename, descrnode, parentref, sortnum)
(SELECT {0}, 'CHANNELS', '{1}', '', -1, coalesce(max(sortnum), 0) + 1 FROM t_channels_tree WHERE parentref = -1); ",
                                idChannelNode, SqlText(this.txtName.Text));
                            sql.AppendFormat("INSERT INTO t_channels_fiders (noderef, fiderref) VALUES ({0}, {1}); ", idChannelNode, this.id);

                            sql.AppendFormat("INSERT INTO t_channels (noderef, paramref, cname, integration, unitref) " +
                                "VALUES ({0}, {1}, '{2}', {3}, {4}); ", idChannelNode, this.chEdit.Cparam, this.chEdit.Cname, this.chEdit.Cintegration, this.chEdit.Cunit);

                            // Each pass runs its batch as a single command between OraBegin and
                            // OraEnd.
                            dm.ExecCommand(string.Format("{0}{1}{2}", MainVar.OraBegin, sql, MainVar.OraEnd));
                            // Runs after the batch because the t_formula row exists only once the
                            // batch has been executed.
                            if (this.formulaId > 0 && this.formType != 3)
                            {
                                dm.ExecCommand("UPDATE t_formula SET period = {0}, roundMode = {1}, roundKoef={2}, fmode={3} WHERE idformula = {4}",
                                    this.cbPeriod.SelectedValue, this.cbRoundMode.SelectedIndex, roundKoef, this.cbFMode.SelectedIndex,
                                    this.formulaId);
                            }

                            NodeIds.Add(nodeId);
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Stops at the first failing pass. Batches from earlier passes have already
                    // been executed.
                    Err.ShowError(ARM.Properties.CommonResource.cError + "!", ARM.Properties.CommonResource.txtErrorInsert, exc.StackTrace);
                    return;
                }
            }
            else
            {
                try
                {
                    // calcdatadr is rewritten only when the channel changed. idtypecalc follows
                    // the same rule as in the insert.
                    sql.AppendFormat(@"UPDATE t_fiders SET namefider = '{0}', eiccode='{3}', idtypecalc = {4}{1} WHERE idfiders = {2}; ",
                        SqlText(this.txtName.Text), this.channelChanged ? string.Format(", calcdatadr = {0}", chEdit.CparamDr) : string.Empty, this.id,
                        SqlText(this.edEICCode.Text), rbDirection.Checked ? cbbTypeCalc.SelectedValue : 10);

                    sql.AppendFormat("UPDATE t_conftree SET nodename = '{0}', sortnum = {1} WHERE objref = {2} AND typedenom = '{3}'; ",
                        SqlText(this.txtName.Text), this.txtSortNum.Text, this.id, formType == 4 ? "TARIFF" : (formType == 3 ? "MANUNBAL" : "CALCDATA"));

                    sql.AppendFormat("UPDATE t_formula SET nameformula = '{0}' WHERE idformula = {1}; ",
                        SqlText(this.txtName.Text), this.formulaId);

                    sql.AppendFormat("UPDATE t_schet SET idgrcom = {0} WHERE idfiders = {1}; ",
                        this.cbbGraphType.SelectedValue, this.id);

                    // Each parameter is deleted and then re-inserted, so exactly one row per key
                    // remains after the batch.
                    if (this.formType == 1)
                    {
                        sql.AppendFormat(sqlDeleteParam, id, cCALC_SUBTYPE);
                        sql.AppendFormat("INSERT INTO t_fidersparam VALUES ({0},'{1}','{2}'); ", id, cCALC_SUBTYPE, rbDirection.Checked ? 1 : 0);

                        // фиксация данных
                        sql.AppendFormat(sqlDeleteParam, id, cIS_FIXED);
                        sql.AppendFormat(sqlInsertParam, id, cIS_FIXED, chbIsFixed.Checked ? 1 : 0);
                        if (chbIsFixed.Checked)
                        {
                            // Copies the current values into the _tech columns, only for rows
                            // where rcode_tech is still null.
                            sql.AppendFormat(@"
UPDATE d_autoread SET zn1_tech = zn1, zn2_tech = zn2, zn3_tech = zn3, zn4_tech = zn4, rcode_tech = rcode
WHERE idfiders = {0} AND rcode_tech is null; ", id);
                        }
                        else
                        {
                            // These deletes run at once, outside and before the batch.
                            dm.ExecCommand(sqlDeleteParam, id, cFIXED_DAY);
                            dm.ExecCommand(@"DELETE FROM t_fidersparam WHERE idfiders = {0} AND paramname like 'COMP_DAY_DR_%'", id, cFIXED_DAY);
                        }
                    }

                    if (this.formType != 3)
                    {
                        // A candidate id that is used only when a tree node, channel or link has
                        // to be created.
                        int idNode = dm.GetMaxInt("idnode", "t_channels_tree");

                        // The linked tree node is renamed when it exists and created otherwise.
                        if (dm.Exists(@"SELECT 1 FROM t_channels_tree WHERE idnode = (SELECT noderef FROM t_channels_fiders WHERE fiderref = {0})", id))
                        {
                            sql.AppendFormat("UPDATE t_channels_tree SET nodename = '{0}' WHERE idnode = (SELECT noderef FROM t_channels_fiders WHERE fiderref = {1}); ",
                                SqlText(this.txtName.Text), id);
                        }
                        else
                        {
                            sql.AppendFormat(@"INSERT INTO t_channels_tree (idnode, typedenom, nodename, descrnode, parentref, sortnum)
(SELECT {0}, 'CHANNELS', '{1}', '', -1, coalesce(max(sortnum), 0) + 1 FROM t_channels_tree WHERE parentref = -1); ",
                                idNode, SqlText(this.txtName.Text));
                        }

                        // Channel rows and the formula member are rewritten only after the user or
                        // a direction handler has replaced chEdit.
                        if (this.channelChanged)
                        {
                            sql.AppendFormat("DELETE from t_formula_member WHERE idformula = {0} AND idfiders = {1} AND idmission = 2; ", this.formulaId, id);
                            sql.AppendFormat("INSERT INTO t_formula_member (idformula, idfiders, idmission, dr) " +
                                "VALUES ({0}, {1}, 2, {2}); ", this.formulaId, id, this.chEdit.CparamDr);

                            if (dm.Exists(@"SELECT 1 FROM t_channels WHERE noderef = (SELECT noderef FROM t_channels_fiders WHERE fiderref = {0})", id))
                            {
                                sql.AppendFormat("UPDATE t_channels SET paramref = {0}, cname = '{1}', integration = {2}, unitref = {3} WHERE noderef = (SELECT noderef FROM t_channels_fiders WHERE fiderref = {4}); ",
                                    this.chEdit.Cparam, this.chEdit.Cname, this.chEdit.Cintegration, this.chEdit.Cunit, id);
                            }
                            else
                            {
                                sql.AppendFormat("INSERT INTO t_channels (noderef, paramref, cname, integration, unitref) VALUES ({0}, {1}, '{2}', {3}, {4}); ",
                                    idNode, this.chEdit.Cparam, this.chEdit.Cname, this.chEdit.Cintegration, this.chEdit.Cunit);
                            }

                            // Adds the link to the node when this record has no t_channels_fiders
                            // row pointing at it.
                            if (!dm.Exists(@"SELECT 1 FROM t_channels_fiders WHERE noderef = (SELECT noderef FROM t_channels_fiders WHERE fiderref = {0}) AND fiderref = {0}", id))
                            {
                                sql.AppendFormat("INSERT INTO t_channels_fiders (noderef, fiderref) VALUES ({0}, {1}); ", idNode, id);
                            }
                        }
                    }

                    dm.ExecCommand(string.Format("{0}{1}{2}", MainVar.OraBegin, sql, MainVar.OraEnd));

                    if (this.formType != 3 && this.channelChanged)
                    {
                        // Runs after the batch so channels_make sees the new channel rows. The
                        // first argument passes whether MainVar.cDB_TYPE is "PG".
                        dm.ExecCommand(MainVar.cDB_TYPE == "PG", "SELECT channels_make({0}, null, null, 0){1}; ", id, MainVar.OraDual);
                    }

                    if (this.formulaId > 0 && this.formType != 3)
                    {
                        dm.ExecCommand("UPDATE t_formula SET period = {0}, roundMode = {1}, roundKoef={2}, fmode={3} WHERE idformula = {4}",
                            this.cbPeriod.SelectedValue, this.cbRoundMode.SelectedIndex, roundKoef, this.cbFMode.SelectedIndex, this.formulaId);
                    }
                    // Edit mode saves the extra parameters only for the record's own node.
                    NodeIds.Add(nodeId);

                    // edit calculated data param or manual unbal param log
                    MainVar.ToDbLog(MainVar.DbLogMessageType.EditCalculatedDataParam, id,
                        string.Format(ARM.Properties.CommonResource.logEditCalculatedDataParam, txtName.Text));

                }
                catch (Exception exc)
                {
                    Err.ShowError(ARM.Properties.CommonResource.cError + "!", ARM.Properties.CommonResource.txtErrorEdit, exc.StackTrace);
                    return;
                }
            }

            // запись параметров узла
            try
            {
                // Each node gets its own transaction. When SaveParams returns false, that node
                // rolls back and the dialog stays open, but nodes already committed are kept.
                foreach (int nodeRef in NodeIds)
                {
                    addNodeParams.NodeId = nodeRef;
                    this.dm.StartTransaction();
                    addNodeParams.DeleteParams();

                    if (!addNodeParams.SaveParams())
                    {
                        this.dm.RollbackTransaction();
                        return;
                    }
                    this.dm.CommitTransaction();
                }
            }
            catch (Exception ex)
            {
                this.dm.RollbackTransaction();
                Err.ShowError(ARM.Properties.CommonResource.cError, ARM.Properties.CommonResource.mSavingError, ex.StackTrace);
                return;
            }

            // Параметры НЕК
            try
            {
                // grbNEK is hidden for kinds 3 and 4 by the constructor, so only kinds 1 and 2
                // write directions. 1 means A+ and 2 means A-, matching how the constructor reads
                // them back.
                if (grbNEK.Visible)
                {
                    dm.ExecCommand(sqlDeleteNodeParam, nodeId, cNEK_DR_IN);
                    dm.ExecCommand(sqlInsertNodeParam, nodeId, cNEK_DR_IN, (rbtNEKApIn.Checked ? 1 : 2));

                    dm.ExecCommand(sqlDeleteNodeParam, nodeId, cNEK_DR_OUT);
                    dm.ExecCommand(sqlInsertNodeParam, nodeId, cNEK_DR_OUT, (rbtNEKApOut.Checked ? 1 : 2));
                }
            }
            catch (Exception ex)
            {
                Err.ShowError(ARM.Properties.CommonResource.cError, ARM.Properties.CommonResource.mSavingError, ex.ToString());
                return;
            }
            // OK is returned only after all three save stages have succeeded.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Загружает список графиков в комбобокс
        /// </summary>
        private void LoadGraphType()
        {
            // Загрузка сведений о видах графиков
            DataTable dt = dm.ExecQryNE(@"SELECT idgrcom, namegrcom FROM sp_grcom ORDER BY idgrcom");
            // Selects 40 as the default graph type. The constructor may replace it for tariffs or
            // stored records.
            this.cbbGraphType.DataSource = dt;
            cbbGraphType.ValueMember = "idgrcom";
            cbbGraphType.DisplayMember = "namegrcom";
            cbbGraphType.SelectedValue = 40;
        }

        /// <summary>
        /// Закрыть форму
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Reopens the picker with the current channel parsed from the two Tags, or empty when none
        /// is set. A failure while building it cancels silently.
        /// </summary>
        private void btnChooseChannel_Click(object sender, EventArgs e)
        {
            try
            {
                if (btnChooseChannel.Tag != null)
                {
                    string[] param = btnChooseChannel.Tag.ToString().Split('|');
                    this.chEdit = new ChannelEdit(dm, txtChannel.Tag.ToString(), Convert.ToInt32(param[0]), Convert.ToInt32(param[1]), Convert.ToInt32(param[2]));
                }
                else
                {
                    this.chEdit = new ChannelEdit(dm);
                }
            }
            catch
            {
                return;
            }


            // Only a confirmed choice updates the display, both Tags and channelChanged, so a
            // cancel leaves the old channel in place.
            if (this.chEdit.ShowDialog(this) == DialogResult.OK)
            {
                txtChannel.Text = string.Format("{0} | {1} | {2} | {3}", this.chEdit.Cname, this.chEdit.CparamName,
                    MainVar.Integration2String((MainVar.Integration)this.chEdit.Cintegration), this.chEdit.CunitName);
                txtChannel.Tag = this.chEdit.Cname;
                btnChooseChannel.Tag = string.Format("{0}|{1}|{2}", this.chEdit.Cparam, this.chEdit.Cintegration, this.chEdit.Cunit);
                channelChanged = true;
            }
        }

        /// <summary>
        /// Both the button being unchecked and the one being checked raise this event. Unchecked
        /// senders are ignored, so each switch is handled once. The constructor calls it with e
        /// null.
        /// </summary>
        private void rb_CheckedChanged(object sender, EventArgs e)
        {
            if (sender is KryptonRadioButton && !((KryptonRadioButton)sender).Checked)
                return;

            // All three panels are hidden first, then only the panel for the checked scheme is
            // shown.
            gbDirection.Visible = gbChannels.Visible = gbAllChannels.Visible = false;
            if (rbDirection.Checked)
            {
                gbDirection.Visible = true;
                cbbTypeCalcFilling();
            }
            else if (rbChannels.Checked)
                gbChannels.Visible = true;
            else if (rbAllChannels.Checked)
                gbAllChannels.Visible = true;
        }

        /// <summary>
        /// Необходимо для заполнения cbbTypeCalc, чтобы при рачетах подставлялись нужные значения знаков
        /// </summary>
        private void cbbTypeCalcFilling()
        {
            // Loaded once, on the first switch to the direction scheme, with types 10, 20 and 60
            // only.
            if (cbbTypeCalc.DataSource == null)
            {
                DataSet ds = new DataSet();
                dm.ExecQry(ds, "tblTypeCalc", @"SELECT idtypecalc, nametypecalc FROM sp_typecalc WHERE idtypecalc in (10, 20, 60)");
                this.cbbTypeCalc.ValueMember = "idtypecalc";
                this.cbbTypeCalc.DisplayMember = "nametypecalc";
                this.cbbTypeCalc.DataSource = ds.Tables["tblTypeCalc"];
            }
        }

        private void AddCalcData_Load(object sender, EventArgs e)
        {
            // Reduces the height from the designer size by 50 when the form loads.
            Height = Height - 50;
        }

        private void cbbTypeCalc_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A null value converts to 0 and falls to the default case.
            int cbbValue = Convert.ToInt32(cbbTypeCalc.SelectedValue);
            switch (cbbValue)
            {
                // Tag marks which group box is active, because rbtApIn_CheckedChanged and
                // btnOK_Click read the Tags rather than Visible.
                case 10: //Прием
                    grbDrIn.Visible = true;
                    grbDrIn.Tag = true;

                    // The Out box is moved onto the In box's spot so either one appears in the
                    // same place.
                    grbDrOut.Left = grbDrIn.Left;
                    grbDrOut.Visible = false;
                    grbDrOut.Tag = false;
                    break;
                case 20: // Отпуск
                    grbDrIn.Visible = false;
                    grbDrIn.Tag = false;

                    grbDrOut.Left = grbDrIn.Left;
                    grbDrOut.Visible = true;
                    grbDrOut.Tag = true;
                    break;
                // Any other type, such as 60, hides both groups, marks In as active and checks A+,
                // so the channel becomes A+.
                default:
                    grbDrIn.Visible = grbDrOut.Visible = false;
                    grbDrIn.Tag = true;
                    grbDrOut.Tag = false;
                    rbtApIn.Checked = true;
                    break;
            }
            // Rebuilds the channel for the new type immediately.
            rbtApIn_CheckedChanged(sender, e);
        }

        /// <summary>
        /// Shared by all four direction buttons. It rebuilds chEdit from the active group's checked
        /// button: Out active with A- checked gives the A- channel.
        /// </summary>
        private void rbtApIn_CheckedChanged(object sender, EventArgs e)
        {
            // Visible reads false until the form is shown, so calls made during construction do
            // nothing.
            if (!gbDirection.Visible)
                return;

            if (((bool)grbDrIn.Tag && rbtApIn.Checked) || ((bool)grbDrOut.Tag && rbtApOut.Checked))
            {
                createChannelEdit("A+", 337, MainVar.Integration.Sum, 7);
                channelChanged = true;
            }
            else if (((bool)grbDrIn.Tag && rbtAmIn.Checked) || ((bool)grbDrOut.Tag && rbtAmOut.Checked))
            {
                createChannelEdit("A-", 338, MainVar.Integration.Sum, 7);
                channelChanged = true;
            }
        }

        /// <summary>
        /// Builds the channel for the current direction once the form is visible. In edit mode with
        /// the direction scheme this sets channelChanged, so saving rewrites the channel rows.
        /// </summary>
        private void AddCalcData_Shown(object sender, EventArgs e)
        {
            rbtApIn_CheckedChanged(sender, e);
        }

        private void chbIsFixed_CheckedChanged(object sender, EventArgs e)
        {
            lblFixedDay.Visible = txtFixedDay.Visible = chbIsFixed.Checked;
        }

        private void ShowEICCodeErrorHint()
        {
            tt.Show(ARM.Properties.CommonResource.mEICCodeError, edEICCode, 0, edEICCode.Height);
        }

        private void edEICCode_TextChanged(object sender, EventArgs e)
        {
            // An invalid code paints the border red and disables OK. A valid one copies the
            // border's second color into the first. Setting the text in the constructor also runs
            // this check.
            bool EICIsOK = MainVar.IsEICCodeOK(edEICCode.Text);
            edEICCode.StateCommon.Border.Color1 = EICIsOK ? edEICCode.StateCommon.Border.Color2 : Color.Red;
            btnOK.Enabled = EICIsOK;

            if (EICIsOK)
            {
                tt.Hide(edEICCode);
            }
            else
            {
                ShowEICCodeErrorHint();
            }
        }

        private void edEICCode_Enter(object sender, EventArgs e)
        {
            // Shows the hint again on entry if the code is still invalid, because the hint is
            // hidden on leaving.
            if (!MainVar.IsEICCodeOK(edEICCode.Text))
                ShowEICCodeErrorHint();
        }

        private void edEICCode_Leave(object sender, EventArgs e)
        {
            tt.Hide(edEICCode);
        }

        private void rbtNEKApIn_CheckedChanged(object sender, EventArgs e)
        {
            // Keeps IN and OUT opposite: choosing A+ for IN sets OUT to A-. The other handler is
            // detached so the two do not trigger each other. Checking an A- button unchecks its A+
            // partner, which also runs this handler.
            rbtNEKApOut.CheckedChanged -= rbtNEKApOut_CheckedChanged;
            rbtNEKApOut.Checked = !rbtNEKApIn.Checked;
            rbtNEKAmOut.Checked = !rbtNEKAmIn.Checked;
            rbtNEKApOut.CheckedChanged += rbtNEKApOut_CheckedChanged;
        }

        private void rbtNEKApOut_CheckedChanged(object sender, EventArgs e)
        {
            // Mirror of rbtNEKApIn_CheckedChanged: choosing A+ for OUT sets IN to A-.
            rbtNEKApIn.CheckedChanged -= rbtNEKApIn_CheckedChanged;
            rbtNEKApIn.Checked = !rbtNEKApOut.Checked;
            rbtNEKAmIn.Checked = !rbtNEKAmOut.Checked;
            rbtNEKApIn.CheckedChanged += rbtNEKApIn_CheckedChanged;
        }
    }
}
