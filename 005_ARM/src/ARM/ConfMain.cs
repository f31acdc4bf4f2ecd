using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ARM.Common;
using ARM.Properties;
using ComponentFactory.Krypton.Navigator;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// The configurator's main window: after the login and the database version check it shows the
    /// configuration tree (ports, meters, feeders, calculated data) and the tree of groups, and opens
    /// the editors of their nodes from their menus.
    /// </summary>
    public class ConfMain : KryptonForm
    {
        private const string MIN_DB_VERSION = "5.0.0";

        /// <summary>The id the mail log rows of this run are written under (d_log.val).</summary>
        public int GlobalRequestID = -1;

        private DM dm;
        private readonly MenuStrip menu = new MenuStrip();
        private readonly KryptonNavigator tabs = new KryptonNavigator { Dock = DockStyle.Fill };
        private readonly KryptonPage pageTree = new KryptonPage { Text = CommonResource.cObjects };
        private readonly KryptonPage pageGroups = new KryptonPage { Text = CommonResource.tabTreeGroup };
        private readonly TreeControl Tree = new TreeControl { Dock = DockStyle.Fill, Type = TreeControl.eTreeType.ConfTree };
        private readonly TreeFinder finder = new TreeFinder { Dock = DockStyle.Fill };
        private readonly SortButton sortBtn = new SortButton { Dock = DockStyle.Right };
        private readonly KryptonTreeView TreeGroups = new KryptonTreeView { Dock = DockStyle.Fill, HideSelection = false };
        private readonly ContextMenuStrip pmConf = new ContextMenuStrip();
        private readonly ContextMenuStrip pmGroups = new ContextMenuStrip();
        private readonly StatusStrip status = new StatusStrip();
        private readonly ToolStripStatusLabel lblStatus = new ToolStripStatusLabel();

        public ConfMain()
        {
            Text = "Conf";
            Icon = Resources.ConfIcon;
            Size = new Size(900, 700);
            StartPosition = FormStartPosition.CenterScreen;

            var file = new ToolStripMenuItem(CommonResource.mnFile1);
            file.DropDownItems.Add(CommonResource.btRefresh, null, (s, e) => LoadTrees());
            file.DropDownItems.Add(new ToolStripSeparator());
            file.DropDownItems.Add(CommonResource.mnImportConf, null, (s, e) => ImportConf(false));
            file.DropDownItems.Add(CommonResource.mnImportCalcData, null, (s, e) => ImportConf(true));
            file.DropDownItems.Add(new ToolStripSeparator());
            file.DropDownItems.Add(CommonResource.mnExit, null, (s, e) => Close());
            var settings = new ToolStripMenuItem(CommonResource.mnConfig);
            settings.DropDownItems.Add(CommonResource.mScriptVocab + "...", null, (s, e) => new ScriptVocab(MainVar.ConfReadOnly) { Icon = Icon }.ShowDialog(this));
            settings.DropDownItems.Add(CommonResource.cNodeParamJournal, null, (s, e) => new VocTypeNodeParam(MainVar.ConfReadOnly, false) { Icon = Icon }.ShowDialog(this));
            settings.DropDownItems.Add(CommonResource.cMakets + "...", null, (s, e) => new Mailer.Makets(dm).Show(this));
            settings.DropDownItems.Add(CommonResource.txtSendingData, null, (s, e) => ShowSendedAnalysis());
            settings.DropDownItems.Add(CommonResource.btAnalysisColors, null, (s, e) => new ViewForms.ColorLegend { Owner = this }.Show());
            var help = new ToolStripMenuItem(CommonResource.mnHelp);
            help.DropDownItems.Add(CommonResource.mnAbout, null, (s, e) => new AboutW().ShowDialog(this));
            menu.Items.AddRange(new ToolStripItem[] { file, settings, help });

            var finderPanel = new Panel { Dock = DockStyle.Top, Height = 24 };
            finderPanel.Controls.Add(finder);
            finderPanel.Controls.Add(sortBtn);
            pageTree.Controls.Add(Tree);
            pageTree.Controls.Add(finderPanel);
            pageGroups.Controls.Add(TreeGroups);
            tabs.Pages.AddRange(new[] { pageTree, pageGroups });
            status.Items.Add(lblStatus);
            Controls.Add(tabs);
            Controls.Add(menu);
            Controls.Add(status);
            MainMenuStrip = menu;

            finder.Tree = Tree.SchemeTree;
            Tree.sortBtn = sortBtn;
            Tree.Param.pMenu = pmConf;
            Tree.Param.useDel = true;
            sortBtn.BtnSortClickEvent += (s, e) => Tree.LoadTree("0", true, null);
            Tree.SchemeTree.ContextMenuStrip = pmConf;
            Tree.SchemeTree.MouseDown += (s, e) => { if (e.Button == MouseButtons.Right) Tree.SchemeTree.SelectedNode = Tree.SchemeTree.GetNodeAt(e.Location); };
            Tree.SchemeTree.NodeMouseDoubleClick += (s, e) => EditNode();
            Tree.AfterSelect += (s, e) => ShowStatus();
            pmConf.Opening += pmConf_Opening;
            TreeGroups.ContextMenuStrip = pmGroups;
            TreeGroups.MouseDown += (s, e) => { if (e.Button == MouseButtons.Right) TreeGroups.SelectedNode = TreeGroups.GetNodeAt(e.Location); };
            pmGroups.Opening += pmGroups_Opening;

            Load += ConfMain_Load;
            FormClosing += ConfMain_FormClosing;
        }

        private void ConfMain_Load(object sender, EventArgs e)
        {
            // The numbers the SQL is written with take a decimal point.
            MainVar.SetDecSeparator(".");
            Config.Reload();
            MainVar.SetLanguage(Config.Instance.activeLanguage);
            MainVar.mainForm = this;
            if (!Config.Instance.MainConfSize.IsEmpty)
            {
                Location = Config.Instance.MainConfPoint;
                Size = Config.Instance.MainConfSize;
                WindowState = Config.Instance.MainConfFormState;
            }
            if (Pwd.CheckPwd(CommonResource.cUserIdent, "", true, 5, true) != 0)
            {
                Close();
                return;
            }
            MainVar.localDM = new DM();
            MainVar.localDM.Connect(null);
            dm = MainVar.localDM;
            if (!MainVar.CheckVersion("MIN_VERS_CONF", MIN_DB_VERSION))
            {
                Close();
                return;
            }
            AppAccess access = MainVar.UserInfo.getAppAccess(AppList.CONF);
            if (access == AppAccess.NO_ACCESS)
            {
                Err.ShowError(CommonResource.cError, Pwd.GetResultStr(3, MainVar.UserInfo.userName));
                Close();
                return;
            }
            MainVar.ConfReadOnly = access == AppAccess.READ_ONLY;
            Text = "Conf - " + MainVar.UserInfo.userName + " (" + Config.Instance.Server + "/" + Config.Instance.DataBase + ")";
            dm.LoadTreeImg(MainVar.ilConfTree);
            Tree.TreeDM = dm;
            Tree.SchemeTree.ImageList = Tree.Param.ilTree = MainVar.ilConfTree;
            sortBtn.SortOrder = (TreeSortOrder)Config.Instance.ConfTreeSortOrder;
            LoadTrees();
        }

        private void ConfMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (dm == null)
                return;
            Rectangle bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
            Config.Instance.MainConfSize = bounds.Size;
            Config.Instance.MainConfPoint = bounds.Location;
            Config.Instance.MainConfFormState = WindowState == FormWindowState.Minimized ? FormWindowState.Normal : WindowState;
            Config.Instance.ConfTreeSortOrder = (int)sortBtn.SortOrder;
            Config.Instance.Save();
            MainVar.ToDbLog(MainVar.DbLogMessageType.UserInfo, MainVar.UserInfo.userId,
                string.Format(CommonResource.logUserLogout, MainVar.UserInfo.userName, MainVar.CurrentAppName));
        }

        /// <summary>Reloads both trees and selects the node (by default the one selected before).</summary>
        public void LoadTrees(string idNode = null)
        {
            idNode = idNode ?? Tree.SelectedNode?.Name;
            Tree.LoadTree("0", true, null);
            TreeNode[] found = string.IsNullOrEmpty(idNode) ? new TreeNode[0] : Tree.Nodes.Find(idNode, true);
            if (found.Length > 0)
            {
                Tree.SelectedNode = found[0];
                found[0].EnsureVisible();
            }
            ReloadGroupsAt("0");
        }

        private ConfTreeNode SelNode { get { return Tree.SelectedNode as ConfTreeNode; } }

        private void ShowStatus()
        {
            ConfTreeNode node = SelNode;
            lblStatus.Text = node == null ? "" : string.Format("{0} {1} ({2})", node.TypeName, node.IdReal, node.Name);
        }

        private static bool IsFolder(ConfTreeNode node)
        {
            return node == null || Array.IndexOf(new[] { "FIDER", "METER", "CALCDATA", "LINK", "TARIFF", "MANUNBAL", "PORT" }, node.TypeDenom) < 0;
        }

        /// <summary>The commands of the configuration tree that fit the selected node's type.</summary>
        private void pmConf_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            pmConf.Items.Clear();
            ConfTreeNode node = SelNode;
            bool edit = !MainVar.ConfReadOnly && (node == null || !node.ReadOnly);
            var items = new List<ToolStripItem>();
            if (IsFolder(node))
            {
                items.Add(Item(CommonResource.cObject + "...", edit, AddFolder));
                items.Add(Item(CommonResource.cAddElement + "...", edit, () => EditFider(addMode.addNew)));
                items.Add(Item(CommonResource.txtNewCalcPar + "...", edit, () => EditCalcData(0)));
                if (node != null && node.Nodes.Count == 0)
                    items.Add(Item(CommonResource.cDelete, edit, DeleteFolder));
                if (node != null)
                {
                    items.Add(new ToolStripSeparator());
                    items.Add(Item(CommonResource.mnUnbalance, true, () => new UnbalanceForm(dm, node) { Icon = Icon }.ShowDialog(this)));
                }
            }
            else if (node.TypeDenom == "FIDER" || node.TypeDenom == "LINK")
            {
                items.Add(Item(CommonResource.cEditElem + "...", true, () => EditFider(edit ? addMode.changeCur : addMode.viewInfo)));
                items.Add(Item(CommonResource.cFiderSummary + "...", true, () => new global::Common.FiderSummary(dm, node.IdReal) { Icon = Icon }.ShowDialog(this)));
                items.Add(Item(CommonResource.cDelElem, edit, DeleteFider));
                items.Add(new ToolStripSeparator());
                items.Add(Item(CommonResource.mnRecalcFider, edit, RecalcFider));
                items.Add(Item(CommonResource.mnFillMeterData, edit, FillMeterData));
                items.Add(Item(CommonResource.mnCompensation, edit, Compensation));
                items.Add(Item(CommonResource.mnRunScripts, edit, RunScripts));
            }
            else if (node.TypeDenom == "METER")
            {
                items.Add(Item(CommonResource.mnStartDate + "...", edit, () => SetMeterValues(true)));
                items.Add(Item(CommonResource.mnEndDate + "...", edit, () => SetMeterValues(false)));
                items.Add(Item(CommonResource.btDelDataMeter + "...", edit, DeleteMeterData));
                items.Add(Item(CommonResource.cReadParam + "...", edit, ShowReadOptions));
            }
            else if (node.TypeDenom == "CALCDATA")
            {
                items.Add(Item(CommonResource.txtEditCalcPar + "...", true, () => EditCalcData(node.IdReal)));
                items.Add(Item(CommonResource.msgConfDelDataCalc, edit, () => new delCalcDataF(dm, node.IdReal) { Icon = Icon }.ShowDialog(this)));
                items.Add(Item(CommonResource.cDelElem, edit, DeleteFider));
                items.Add(new ToolStripSeparator());
                items.Add(Item(CommonResource.mnRecalcFider, edit, RecalcFider));
                items.Add(Item(CommonResource.mnRunScripts, edit, RunScripts));
            }
            items.Add(new ToolStripSeparator());
            items.Add(Item(CommonResource.mnExportConf, true, ExportConf));
            items.Add(Item(CommonResource.btRefresh, true, () => LoadTrees()));
            pmConf.Items.AddRange(items.ToArray());
            e.Cancel = false;
        }

        private static ToolStripMenuItem Item(string text, bool enabled, Action action)
        {
            var item = new ToolStripMenuItem(text) { Enabled = enabled };
            item.Click += (s, e) => action();
            return item;
        }

        private void EditNode()
        {
            ConfTreeNode node = SelNode;
            if (node == null)
                return;
            if (node.TypeDenom == "FIDER" || node.TypeDenom == "LINK")
                EditFider(MainVar.ConfReadOnly ? addMode.viewInfo : addMode.changeCur);
            else if (node.TypeDenom == "CALCDATA")
                EditCalcData(node.IdReal);
        }

        private int ParentId(ConfTreeNode node)
        {
            return node == null ? 0 : int.Parse(node.Name);
        }

        private void AddFolder()
        {
            string name = Prompt(CommonResource.lblNameObj, "");
            if (string.IsNullOrEmpty(name))
                return;
            ConfTreeNode node = SelNode;
            int idNode = dm.GetMaxInt("idNode", "t_ConfTree");
            if (dm.ExecCommand("INSERT INTO t_conftree (idnode, typedenom, nodename, objref, parentref, sortnum, etype) VALUES ({0}, 'OBJECT', '{1}', 0, {2}, {3}, 0)",
                    idNode, name.Replace("'", "''"), ParentId(node), dm.GetNumberNE("select coalesce(max(sortnum), 0) + 1 from t_conftree where parentref = {0}", ParentId(node))))
            {
                MainVar.ToDbLog(MainVar.DbLogMessageType.AddConfTreeNode, idNode, name);
                LoadTrees(idNode.ToString());
            }
        }

        private void DeleteFolder()
        {
            ConfTreeNode node = SelNode;
            if (MessageBox.Show(this, node.Text, CommonResource.cDelAccept, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            dm.ExecCommand("DELETE FROM t_nodeparam WHERE idnode = {0}", node.Name);
            dm.ExecCommand("DELETE FROM t_conftree WHERE idnode = {0}", node.Name);
            LoadTrees();
        }

        private void EditFider(addMode mode)
        {
            ConfTreeNode node = SelNode;
            int eType = node == null || node.EType == 0 ? 1 : node.EType;
            using (var frm = new addFider(dm, mode, mode == addMode.addNew ? 0 : node.IdReal, mode == addMode.addNew ? ParentId(node) : 0, eType) { Icon = Icon })
                if (frm.ShowDialog(this) == DialogResult.OK)
                    LoadTrees(dm.GetStringNE("select idnode from t_conftree where typedenom = 'FIDER' and objref = {0}", frm.FiderId));
        }

        private void EditCalcData(int id)
        {
            ConfTreeNode node = SelNode;
            using (var frm = new AddCalcData(dm, id, id == 0 ? ParentId(node) : int.Parse(node.Parent == null ? "0" : node.Parent.Name), 1) { Icon = Icon })
                if (frm.ShowDialog(this) == DialogResult.OK)
                    LoadTrees(frm.nodeId.ToString());
        }

        /// <summary>Deletes a feeder (or calculated data) with its node, parameters, ratios and group rows.</summary>
        private void DeleteFider()
        {
            ConfTreeNode node = SelNode;
            if (MessageBox.Show(this, node.Text, CommonResource.cDelAccept, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            // Calculated data's own meter (made by AddCalcData) is deleted with it.
            if (node.TypeDenom != "CALCDATA" && dm.Exists("select 1 from t_schet where idfiders = {0}", node.IdReal))
            {
                Err.ShowError(CommonResource.cError, string.Format(CommonResource.cErrDelFiderMet, node.Text));
                return;
            }
            try
            {
                dm.StartTransaction();
                foreach (string sql in new[] { "DELETE FROM gr_sostav WHERE idfiders = {0}", "DELETE FROM t_fidersparam WHERE idfiders = {0}",
                    "DELETE FROM t_fiderskoef WHERE idfiders = {0}", "DELETE FROM t_bypassjournal WHERE idfider = {0}", "DELETE FROM t_schet WHERE idfiders = {0}", "DELETE FROM t_fiders WHERE idfiders = {0}" })
                    dm.ExecCommand(sql, node.IdReal);
                dm.ExecCommand("DELETE FROM t_nodeparam WHERE idnode = {0}", node.Name);
                dm.ExecCommand("DELETE FROM t_conftree WHERE idnode = {0}", node.Name);
                dm.CommitTransaction();
                MainVar.ToDbLog(MainVar.DbLogMessageType.DeleteData, node.IdReal, node.Text);
            }
            catch (Exception ex)
            {
                dm.RollbackTransaction();
                Err.ShowError(CommonResource.cError, CommonResource.mSavingError, ex.ToString());
            }
            LoadTrees();
        }

        private int MeterFider(ConfTreeNode meter)
        {
            return dm.GetNumberNE("select idfiders from t_schet where idschet = {0}", meter.IdReal);
        }

        /// <summary>The start (or end) readings of a meter, the four directions at a date (DBMeter).</summary>
        private void SetMeterValues(bool start)
        {
            ConfTreeNode node = SelNode;
            var meter = new DBMeter(dm, node.IdReal, MeterFider(node));
            string prefix = start ? "VAL_POKAZ_START" : "VAL_POKAZ_END";
            var old = new double[4];
            for (int dr = 1; dr <= 4; dr++)
                double.TryParse(dm.GetStringNE("select val from t_schetparam where idschet = {0} and paramname = '{1}{2}'", node.IdReal, prefix, dr), out old[dr - 1]);
            DateTime oldDt = dm.GetDateTimeNE("select max(dt) from d_autoread where idfiders = {0} and rcode = {1}", MeterFider(node), (int)(start ? MainVar.Rcode.StartVal : MainVar.Rcode.EndVal));
            using (var frm = new InputRest(oldDt == DateTime.MinValue ? DateTime.Today : oldDt, old[0], old[1], old[2], old[3], false) { Text = start ? CommonResource.mnStartDate : CommonResource.mnEndDate, Icon = Icon })
            {
                if (frm.ShowDialog(this) != DialogResult.OK)
                    return;
                var values = new List<Autoread>();
                double[] now = { frm.Dr1, frm.Dr2, frm.Dr3, frm.Dr4 };
                for (int dr = 1; dr <= 4; dr++)
                    values.Add(new Autoread { dr = dr, zn = 0, val = now[dr - 1].ToString(), rcode = 0 });
                if (start)
                    meter.SetStartValue(frm.Date, oldDt, values);
                else
                    meter.SetEndValue(frm.Date, oldDt, values);
            }
        }

        private void DeleteMeterData()
        {
            ConfTreeNode node = SelNode;
            new delMeterDataF(dm, MeterFider(node), node.IdReal) { Icon = Icon }.ShowDialog(this);
        }

        private void ShowReadOptions()
        {
            ConfTreeNode node = SelNode;
            int port = dm.GetNumberNE("select coalesce(min(idports), 0) from t_portdescr where idfiders = {0}", MeterFider(node));
            using (var frm = new ReadOptions(dm, port, node.IdReal) { Icon = Icon })
                if (frm.ShowDialog(this) == DialogResult.OK)
                    frm.CommitNewParams();
        }

        #region Recalculation, scripts, import and export
        /// <summary>A period chosen by the user (its end day included), or null.</summary>
        private Tuple<DateTime, DateTime> AskPeriod()
        {
            using (var frm = new SelectPeriod(DateTime.Today.AddDays(-7), DateTime.Today) { Icon = Icon })
                return frm.ShowDialog(this) == DialogResult.OK ? Tuple.Create(frm.BeginDate.Date, frm.EndDate.Date.AddDays(1)) : null;
        }

        /// <summary>Opens the log window of a job and runs the job with its logger.</summary>
        private void RunLogged(string title, Action<ecLogger> job)
        {
            var log = new ConfLog(title, this) { Icon = Icon };
            log.Show();
            Cursor = Cursors.WaitCursor;
            try
            {
                job(log.Logger);
            }
            catch (Exception ex)
            {
                log.Logger.ToLog(ex.Message, ex);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>Recalculates the selected feeder's archive (its 30-minute table, readings, forecasts, the calculated data it is in, its scripts) for a period.</summary>
        private void RecalcFider()
        {
            ConfTreeNode node = SelNode;
            var period = AskPeriod();
            if (period != null)
                RunLogged(CommonResource.mnRecalcFider.TrimEnd('.') + " - " + node.Text, logger =>
                    logger.ToLog(Recalc.RecalcFider(dm, node.IdReal, period.Item1, period.Item2, Recalc.RecalcFormulaMode.Manual, logger, false)
                        ? CommonResource.mRecalcComplete : CommonResource.logRecalcError, MsgType.MSG));
        }

        /// <summary>Fills the missing intervals of each channel of the feeder's meter for a period by the feeder's fill method, then its readings.</summary>
        private void FillMeterData()
        {
            ConfTreeNode node = SelNode;
            int idMeter = dm.GetNumberNE("select {0}fgetidschet({1}, null)", MainVar.FuncPrefix, node.IdReal);
            var period = AskPeriod();
            if (period == null || idMeter <= 0)
                return;
            RunLogged(CommonResource.mnFillMeterData.TrimEnd('.') + " - " + node.Text, logger =>
            {
                foreach (MeterChannel ch in MeterChannel.LoadChannels(dm, node.IdReal))
                {
                    logger.ToLog(string.Format(CommonResource.cFillMeterData, node.Text, idMeter, ch.dr), MsgType.MSG);
                    object res = Recalc.FillMeterData(dm, node.IdReal, idMeter, ch.dr, -1, "", period.Item1, period.Item2, -1, MainVar.Rcode.FillData, false, false);
                    if (res is string)
                        logger.ToLog((string)res, MsgType.MSG);
                    else if (res != null && ((System.Collections.ArrayList)res).Count > 0)
                        dm.ExecCommand(false, MainVar.OraBegin + string.Join(";", (string[])((System.Collections.ArrayList)res).ToArray(typeof(string))) + MainVar.OraEnd);
                }
                Recalc.CopyGrToGr30(false, dm, node.IdReal, period.Item1, period.Item2);
                Recalc.RecalcArchiveData(dm, idMeter, node.IdReal, 0, period.Item1, (int)MainVar.Rcode.FillData, logger, false);
                logger.ToLog(CommonResource.mRecalcComplete, MsgType.MSG);
            });
        }

        /// <summary>Carries the difference of the feeder's fixed data over to its fixed day (CompensationMeterData).</summary>
        private void Compensation()
        {
            ConfTreeNode node = SelNode;
            RunLogged(CommonResource.mnCompensation + " - " + node.Text, logger => Recalc.CompensationMeterData(dm, node.IdReal, logger, false));
        }

        /// <summary>Runs the scripts of the feeder over a period and shows their result rows.</summary>
        private void RunScripts()
        {
            ConfTreeNode node = SelNode;
            var period = AskPeriod();
            if (period == null)
                return;
            RunLogged(CommonResource.mnRunScripts.TrimEnd('.') + " - " + node.Text, logger =>
            {
                Exception ex = ScriptFunc.ExecuteScripts(node.IdReal.ToString(), period.Item1, period.Item2, logger);
                if (ex != null)
                    logger.ToLog(CommonResource.logScriptCalcError + ex.Message, MsgType.ERROR);
            });
            using (var res = new Vocab(true, false)
            {
                SelectStr = string.Format("select r.s_ref, s.s_name, r.dt, r.res from t_script_result r join t_script s on s.s_id = r.s_ref where r.fider_ref = {0} and r.dt >= {1} and r.dt < {2} order by r.dt, s.s_name",
                    node.IdReal, MainVar.DateToDateFormat(period.Item1), MainVar.DateToDateFormat(period.Item2)),
                TblName = "t_script_result", KeyField = "s_ref", Fields = new[] { CommonResource.fScript, CommonResource.cDate, CommonResource.colResult },
                Text = CommonResource.mScriptResults + " - " + node.Text, Icon = Icon
            })
                res.ShowDialog(this);
        }

        /// <summary>Exports the feeders under the selected node (all without one) to a spreadsheet from the template.</summary>
        private void ExportConf()
        {
            ConfTreeNode node = SelNode;
            DataTable ids = dm.ExecQryNE(node == null ? "select objref as id from t_conftree where typedenom in ('FIDER', 'LINK')" : "select id from {0}fgetnodefidersid({1})", MainVar.FuncPrefix, node == null ? "0" : node.Name);
            var list = new List<string>();
            foreach (DataRow r in ids.Rows)
                list.Add(r["id"].ToString());
            if (list.Count > 0)
                IEConf.ExportConfToExcel(dm, string.Join(",", list));
        }

        /// <summary>Imports feeders, meters and ports (or calculated feeders) from a spreadsheet, then reloads the trees.</summary>
        private void ImportConf(bool calcData)
        {
            using (var dlg = new OpenFileDialog { Title = CommonResource.cChooseFileImp, Filter = "Excel|*.xls;*.xlsx" })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                Office.ATableDocument doc = Office.ATableDocument.GetInstance();
                RunLogged((calcData ? CommonResource.mnImportCalcData : CommonResource.mnImportConf).TrimEnd('.'), logger =>
                {
                    bool ok = calcData ? IEConf.ImportCalcFidersFromExcel(dm, dlg.FileName, logger, doc, false)
                        : IEConf.ImportConfFromExcel(dm, dlg.FileName, DateTime.Today, dm.GetNumberNE("select coalesce(min(idgrcom), 1) from sp_grcom where value = 30"), logger, doc, false);
                    logger.ToLog(ok ? CommonResource.cImportFinish : CommonResource.cError, MsgType.MSG);
                });
                LoadTrees();
            }
        }
        #endregion

        #region Groups
        private GroupTreeNode SelGroupNode { get { return TreeGroups.SelectedNode as GroupTreeNode; } }

        private void pmGroups_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            pmGroups.Items.Clear();
            GroupTreeNode node = SelGroupNode;
            bool edit = !MainVar.ConfReadOnly;
            pmGroups.Items.Add(Item(CommonResource.mnAddGroup + "...", edit, AddGroup));
            if (node != null && node.NodeType == "GROUP")
            {
                pmGroups.Items.Add(Item(CommonResource.mnEditGroup + "...", edit, RenameGroup));
                pmGroups.Items.Add(Item(CommonResource.cAddElement + "...", edit, AddGroupMembers));
                pmGroups.Items.Add(Item(CommonResource.mnDelGroup, edit, DeleteGroup));
            }
            else if (node != null)
            {
                pmGroups.Items.Add(Item(CommonResource.cEditElem + "...", edit, EditGroupMember));
                pmGroups.Items.Add(Item(CommonResource.cDelElem, edit, DeleteGroupMember));
            }
            e.Cancel = false;
        }

        private void AddGroup()
        {
            string name = Prompt(CommonResource.mnAddGroup, "");
            if (string.IsNullOrEmpty(name))
                return;
            int id = dm.GetMaxInt("idgr", "gr_descr");
            dm.ExecCommand("INSERT INTO gr_descr (idgr, namegr) VALUES ({0}, '{1}')", id, name.Replace("'", "''"));
            ReloadGroupsAt(id.ToString());
        }

        private void RenameGroup()
        {
            GroupTreeNode node = SelGroupNode;
            string name = Prompt(CommonResource.mnEditGroup, node.Text);
            if (string.IsNullOrEmpty(name))
                return;
            dm.ExecCommand("UPDATE gr_descr SET namegr = '{1}' WHERE idgr = {0}", node.idGroup, name.Replace("'", "''"));
            ReloadGroupsAt(node.Name);
        }

        private void AddGroupMembers()
        {
            GroupTreeNode node = SelGroupNode;
            using (var frm = new addGroupFider(dm, node.idGroup, 0, 0) { Icon = Icon })
                if (frm.ShowDialog(this) == DialogResult.OK)
                    ReloadGroupsAt(node.Name);
        }

        private void EditGroupMember()
        {
            GroupTreeNode node = SelGroupNode;
            int group = int.Parse(node.Parent.Name);
            DataTable row = dm.ExecQryNE("select dr, znak from gr_sostav where idgr = {0} and idfiders = {1} and parentref = -1", group, node.idFider);
            if (row == null || row.Rows.Count == 0)
                return;
            using (var frm = new editGroupFider(dm, group, node.idFider, Convert.ToInt32(row.Rows[0]["dr"]), Convert.ToInt32(row.Rows[0]["znak"]), 0, 0) { Icon = Icon })
                if (frm.ShowDialog(this) == DialogResult.OK)
                    ReloadGroupsAt(node.Parent.Name);
        }

        private void DeleteGroupMember()
        {
            GroupTreeNode node = SelGroupNode;
            int group = int.Parse(node.Parent.Name);
            if (MessageBox.Show(this, node.Text, CommonResource.cDelAccept, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            dm.ExecCommand("DELETE FROM gr_sostav WHERE idfiders = {0} AND ((idgr = {1} AND parentref = -1) OR parentref = {1})", node.idFider, group);
            ReloadGroupsAt(group.ToString());
        }

        private void DeleteGroup()
        {
            GroupTreeNode node = SelGroupNode;
            if (MessageBox.Show(this, string.Format(CommonResource.txtDelNode, node.Text), CommonResource.cDelAccept, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            dm.ExecCommand("DELETE FROM gr_sostav WHERE idgr = {0} OR parentref = {0}", node.idGroup);
            dm.ExecCommand("DELETE FROM gr_tree WHERE parentref = {0} OR sonref = {0}", node.idGroup);
            dm.ExecCommand("DELETE FROM gr_descr WHERE idgr = {0}", node.idGroup);
            ReloadGroupsAt("0");
        }

        private void ReloadGroupsAt(string id)
        {
            LoadGroupTree.LoadTree(TreeGroups, dm, MainVar.ilConfTree, pmGroups, true, id, "");
            TreeGroups.ExpandAll();
        }
        #endregion

        /// <summary>The results of a mail task's layouts on a day (SendedAnalisysInfo): the task is chosen from ms_tasks.</summary>
        private void ShowSendedAnalysis()
        {
            using (var tasks = new Vocab(true, true) { SelectStr = "select idtask, taskname from ms_tasks order by idtask", TblName = "ms_tasks", KeyField = "idtask", Fields = new[] { CommonResource.lblName }, Text = CommonResource.txtSendingData, Icon = Icon })
            {
                if (tasks.ShowDialog(this) != DialogResult.OK || tasks.CurRow == null)
                    return;
                using (var date = new SelectDate())
                    if (date.ShowDialog(this) == DialogResult.OK)
                        new SendedAnalisysInfo(Convert.ToInt32(tasks.CurRow["idtask"]), date.Date, TrDirs.SENDING, dm, false) { Icon = Icon }.ShowDialog(this);
            }
        }

        /// <summary>Asks for a name; null when cancelled.</summary>
        private string Prompt(string title, string value)
        {
            using (var frm = new KryptonForm { Text = title, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(360, 80), MinimizeBox = false, MaximizeBox = false })
            {
                var tb = new KryptonTextBox { Text = value, Location = new Point(10, 10), Width = 340 };
                var ok = new KryptonButton { Text = CommonResource.cOk, DialogResult = DialogResult.OK, Location = new Point(170, 44) };
                var cancel = new KryptonButton { Text = CommonResource.btCancel, DialogResult = DialogResult.Cancel, Location = new Point(260, 44) };
                frm.Controls.AddRange(new Control[] { tb, ok, cancel });
                frm.AcceptButton = ok;
                frm.CancelButton = cancel;
                return frm.ShowDialog(this) == DialogResult.OK && tb.Text.Trim() != "" ? tb.Text.Trim() : null;
            }
        }
    }
}
