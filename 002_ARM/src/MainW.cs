using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// The main window of the operator's workplace: after the login and the database version check it
    /// opens the view window (the object tree and its views) and, from its menu, the data analysis,
    /// the export and print of the active view, the colour legend and the window layout.
    /// </summary>
    public class MainW : KryptonForm
    {
        private const string MIN_DB_VERSION = "5.0.0";

        private DM dm;
        private readonly MenuStrip menu = new MenuStrip();
        private readonly ToolStripMenuItem mnExport = new ToolStripMenuItem(CommonResource.mnExcelExport);
        private readonly ToolStripMenuItem mnPrint = new ToolStripMenuItem(CommonResource.mnPrintPreview);
        /// <summary>The colour legend of the data's result codes; a view enables it when it is shown.</summary>
        public readonly ToolStripMenuItem mnLegend = new ToolStripMenuItem(CommonResource.btAnalysisColors);

        public MainW()
        {
            Text = "ARM";
            Icon = Resources.ConfIcon;
            Size = new Size(1200, 800);
            StartPosition = FormStartPosition.CenterScreen;
            IsMdiContainer = true;

            var file = new ToolStripMenuItem(CommonResource.mnFile1);
            file.DropDownItems.Add(CommonResource.cObjects, null, (s, e) => ShowView());
            file.DropDownItems.Add(mnExport);
            file.DropDownItems.Add(mnPrint);
            file.DropDownItems.Add(new ToolStripSeparator());
            file.DropDownItems.Add(CommonResource.mnExit, null, (s, e) => Close());
            var tools = new ToolStripMenuItem(CommonResource.mnTools);
            tools.DropDownItems.Add(CommonResource.mnDataAnalysis, null, (s, e) => ShowChild(new DataAnalysis2(dm)));
            tools.DropDownItems.Add(CommonResource.mnMassOperations, null, (s, e) => OpenFunction("21"));
            tools.DropDownItems.Add(mnLegend);
            var windows = new ToolStripMenuItem(CommonResource.mnWindows);
            windows.DropDownItems.Add(CommonResource.mnCascade, null, (s, e) => LayoutMdi(MdiLayout.Cascade));
            windows.DropDownItems.Add(CommonResource.mnTileHorizontal, null, (s, e) => LayoutMdi(MdiLayout.TileHorizontal));
            windows.DropDownItems.Add(CommonResource.mnTileVertical, null, (s, e) => LayoutMdi(MdiLayout.TileVertical));
            windows.DropDownItems.Add(CommonResource.mnCloseAll, null, (s, e) => { foreach (Form f in MdiChildren) f.Close(); });
            var help = new ToolStripMenuItem(CommonResource.mnHelp);
            help.DropDownItems.Add(CommonResource.mnAbout, null, (s, e) => new AboutW().ShowDialog(this));
            menu.Items.AddRange(new ToolStripItem[] { file, tools, windows, help });
            menu.MdiWindowListItem = windows;
            Controls.Add(menu);
            MainMenuStrip = menu;

            mnExport.Click += (s, e) => (ActiveMdiChild as fView)?.ExportActiveView();
            mnPrint.Click += (s, e) => (ActiveMdiChild as fView)?.PrintActiveView();
            mnLegend.Click += (s, e) => new ViewForms.ColorLegend { Owner = this }.Show();
            MdiChildActivate += (s, e) => RefreshMenu();
            // Mono raises no MdiChildActivate for a window chosen from the Windows menu.
            file.DropDownOpening += (s, e) => RefreshMenu();

            Load += MainW_Load;
            FormClosing += MainW_FormClosing;
        }

        private void MainW_Load(object sender, EventArgs e)
        {
            // The numbers the SQL is written with take a decimal point.
            MainVar.SetDecSeparator(".");
            Config.Reload();
            MainVar.SetLanguage(Config.Instance.activeLanguage);
            MainVar.mainForm = this;
            if (Pwd.CheckPwd(CommonResource.cUserIdent, "", true, 5, true) != 0)
            {
                Close();
                return;
            }
            MainVar.localDM = new DM();
            MainVar.localDM.Connect(null);
            dm = MainVar.localDM;
            if (!MainVar.CheckVersion("MIN_VERS_ARM", MIN_DB_VERSION))
            {
                Close();
                return;
            }
            if (MainVar.UserInfo.getAppAccess(AppList.ARM) == AppAccess.NO_ACCESS)
            {
                Err.ShowError(CommonResource.cError, Pwd.GetResultStr(3, MainVar.UserInfo.userName));
                Close();
                return;
            }
            MainVar.useMW = Config.Instance.UseMW;
            Text = "ARM - " + MainVar.UserInfo.userName + " (" + Config.Instance.Server + "/" + Config.Instance.DataBase + ")";
            dm.LoadTreeImg(MainVar.ilConfTree);
            ShowView();
        }

        private void MainW_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (dm == null)
                return;
            foreach (Form f in MdiChildren)
                f.Close();
            Config.Instance.Save();
            MainVar.ToDbLog(MainVar.DbLogMessageType.UserInfo, MainVar.UserInfo.userId,
                string.Format(CommonResource.logUserLogout, MainVar.UserInfo.userName, MainVar.CurrentAppName));
        }

        /// <summary>The view window (one of it).</summary>
        private void ShowView()
        {
            fView view = MdiChildren.OfType<fView>().FirstOrDefault();
            if (view == null)
                ShowChild(new fView(dm, this));
            else
                view.Activate();
        }

        /// <summary>Opens the window of a function of the tree of functions (t_functree): 11 the data analysis, 21 the bulk meter operations.</summary>
        public void OpenFunction(string id)
        {
            if (id == "11")
                ShowChild(new DataAnalysis2(dm));
            else if (id == "21")
                ShowChild(new MassOperationsF(dm));
        }

        private void ShowChild(Form f)
        {
            f.MdiParent = this;
            f.Show();
            RefreshMenu();
        }

        /// <summary>The commands of the active window: the export and print of a view window's view.</summary>
        public void RefreshMenu()
        {
            bool view = ActiveMdiChild is fView;
            mnExport.Enabled = mnPrint.Enabled = view;
        }
    }
}
