/*
 * Main MDI window of the schemes application. The constructor applies the interface language and a
 * dot decimal separator, and fills the status bar with connection details. It then restores the
 * saved main window size and state, and reopens child Schemes windows from a flat list in Config
 * holding nine values per window. On closing, MainForm_FormClosing rebuilds that list in the same
 * order, and MainForm_FormClosed stores size and state and saves Config. The menu handlers arrange
 * or close child windows and open modal dialogs, and MakeDataHubStruc writes feeder rows for one
 * task into an XML file.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using System.Threading;
using System.Globalization;
using ARM.Properties;
using Npgsql;
using System.Collections;
using System.Linq;
using System.Drawing.Printing;
using ZedGraph;
using System.Collections.Generic;

using System.IO;
using System.Timers;
using ARM.Common;

namespace ARM
{
    public partial class MainForm : KryptonForm
    {
        /// <summary>
        /// Number used for the tag and title of the next new scheme window; restoring saved windows
        /// resets it to the last restored tag plus one.
        /// </summary>
        private int childFormNumber = 1;

        public MainForm()
        {
            InitializeComponent();

            SetLang();
            // Makes number formatting and parsing on this thread use a dot, whatever the system
            // locale says.
            SetDecSeparator(".");
            //+++ Дополнительная информация в строке состояния (*.mdi ф.)          
            statusLab.Text = CommonResource.cUser + "-" + Config.Instance.UserName + "  " + CommonResource.cServer + "-" + Config.Instance.Server + "  " +
                             CommonResource.cDB2 + "-" + Config.Instance.DataBase + " (" + Config.Instance.DB_TYPE + ", " + CommonResource.cDBvers + "-" + MainVar.GetParamStr("DB_VERSION", false) + ")";
            //--- Дополнительная информация в строке состояния (*.mdi ф.)            

            if (Config.Instance.mfSize != new Size(0, 0)) Size = Config.Instance.mfSize;
            WindowState = Config.Instance.mfState;

            ArrayList lst = Config.Instance.mfWindowsList;

            // Each saved window is nine entries: text, size, X, Y, window state, tag, tree-button
            // state, selected node image index, and node name. A list whose length is not a
            // multiple of nine is ignored entirely. For example, 18 entries restore two windows,
            // read at i = 0 and i = 9.
            if (lst.Count % 9 == 0)
            {
                for (int i = 0; i < lst.Count; i += 9)
                {
                    Schemes frmChildRes = new Schemes((bool)lst[i + 6], (int)lst[i + 7], (string)lst[i + 8])
                    {
                        MdiParent = this
                    };
                    frmChildRes.Show();
                    frmChildRes.Text = (string)lst[i];
                    frmChildRes.Size = (Size)lst[i + 1];
                    frmChildRes.WindowState = (FormWindowState)lst[i + 4];
                    frmChildRes.Location = new Point((int)lst[i + 2], (int)lst[i + 3]);                                            
                    frmChildRes.Tag = lst[i + 5];
                    // With restored tags 3 and then 5, the next new window gets number 6.
                    childFormNumber = (int)frmChildRes.Tag + 1;
                }
            }
            //++++ Выбор языка 
            LangMenu LM = new LangMenu(SetLang);
            // Builds the language submenu under tsmiAppLang and passes SetLang as the callback
            // that re-applies the texts.
            LM.CreateLangMenu(tsmiAppLang, LangMenu.LangType.Module);
            //---- Выбор языка
        }

        /// <summary>
        /// Sets the window title and every top-level and submenu caption from CommonResource. The
        /// title text depends on MainVar.isDias.
        /// </summary>
        public void SetLang()
        {
            AboutW.LangTitle = CommonResource.ecScheme;

            if (MainVar.isDias)
                this.Text = CommonResource.ecScheme;
            else
                this.Text = CommonResource.cMainSchemes;

            tsmiFile.Text = CommonResource.mnFile1;
            tsmiClose.Text = CommonResource.mnExit;
            tsmiTools.Text = CommonResource.mnTools;
            tsmiOptions.Text = CommonResource.txtOptions;
            tsmiAppLang.Text = CommonResource.mnAppLang;
            tsmiWindows.Text = CommonResource.mnWindows;
            tsmiNewWindow.Text = CommonResource.mnNewWind;
            tsmiCascade.Text = CommonResource.mnCascade;
            tsmiVertical.Text = CommonResource.mnTileVertical;
            tsmiHorisontal.Text = CommonResource.mnTileHorizontal;
            tsmiMinimize.Text = CommonResource.mnCollapseAll;
            tsmiCloseAll.Text = CommonResource.mnCloseAll;
            tsmiHelp.Text = CommonResource.mnHelp;
            tsmiAbout.Text = CommonResource.mnAbout;
        }

        public static void SetDecSeparator(string separator)
        {
            // The current culture is cloned because the thread's culture object may be read-only;
            // the writable copy is then installed on the thread.
            CultureInfo ci = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            ci.NumberFormat.NumberDecimalSeparator = separator;
            Thread.CurrentThread.CurrentCulture = ci;
        }

        private void ShowNewForm(object sender, EventArgs e)
        {
            // The initializer sets Tag before the post-increment in Text. With childFormNumber =
            // 1, the window gets Tag 1 and title number 1, and the field becomes 2.
            Schemes childForm = new Schemes(-1, "") {MdiParent = this, Tag = childFormNumber, Text = CommonResource.txtScheme + " " + childFormNumber++};
            childForm.Show();
        }

        private void CascadeToolStripMenuItem_Click(object sender, EventArgs e)
        {
                LayoutMdi(MdiLayout.Cascade);
        }

        private void TileVerticalToolStripMenuItem_Click(object sender, EventArgs e)
        {
                LayoutMdi(MdiLayout.TileVertical);
        }

        private void TileHorizontalToolStripMenuItem_Click(object sender, EventArgs e)
        {
                LayoutMdi(MdiLayout.TileHorizontal);
        }

        /// <summary>
        /// Minimizes every child window instead of arranging icons.
        /// </summary>
        private void ArrangeIconsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            foreach (var frm in this.MdiChildren)
                frm.WindowState = FormWindowState.Minimized;
        }

        private void CloseAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // MdiChildren returns an array, so closing windows inside the loop does not disturb
            // the iteration.
            foreach (var frm in this.MdiChildren)
                frm.Close();
        }

        private void оПрограммеToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AboutW about = new AboutW();
            about.ShowDialog();
        }

        private void выходToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void tsmiOptions_Click(object sender, EventArgs e)
        {
            (new OptionsForm()).ShowDialog();
        }
        /// <summary>
        /// Runs after FormClosing, so the window list rebuilt there is included in this Save.
        /// </summary>
        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            Config.Instance.mfSize = Size;
            Config.Instance.mfState = WindowState;
            Config.Instance.Save();
        }

        /// <summary>
        /// The list is rebuilt from scratch. The foreach casts each MDI child to Schemes, so every
        /// child must be a Schemes window.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            Config.Instance.mfWindowsList.Clear();
            
            foreach (Schemes chldFrm in this.MdiChildren)
            {
              Config.Instance.mfWindowsList.Add(chldFrm.Text);
              Config.Instance.mfWindowsList.Add(chldFrm.Size);
              Config.Instance.mfWindowsList.Add(chldFrm.Location.X);
              Config.Instance.mfWindowsList.Add(chldFrm.Location.Y);
              Config.Instance.mfWindowsList.Add(chldFrm.WindowState);
              Config.Instance.mfWindowsList.Add(chldFrm.Tag);
              Config.Instance.mfWindowsList.Add(chldFrm.tsbtnShowTree.Checked);              
              // Without a selected node, -1 and an empty name are written. This keeps each window
              // at exactly nine entries, as the constructor requires.
              if (chldFrm.tvSchems.SelectedNode != null)
              {
                  Config.Instance.mfWindowsList.Add(chldFrm.tvSchems.SelectedNode.ImageIndex);
                  Config.Instance.mfWindowsList.Add(chldFrm.tvSchems.SelectedNode.Name);
              }
              else
              {
                  Config.Instance.mfWindowsList.Add(-1);
                  Config.Instance.mfWindowsList.Add("");                  
              }                                  
            }
        }
        private void menuStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {

        }

        private void mnDispFrm_Click(object sender, EventArgs e)
        {
            DispControlForm F = new DispControlForm();
            F.ShowDialog();
        }

        private void MakeDataHubStruc(int IdTask)
        {
            DM dm = MainVar.localDM;
            DataSet DS = new DataSet();
            List<string> lstXml = new List<string>();
            string Stroka = "";

            lstXml.Add(@"<EnergyAccount_MarketDocument xmlns:xsi = ""http://www.w3.org/2001/XMLSchema-instance"" xmlns:ecl = ""urn:entsoe.eu:wgedi:codelists"" xmlns=""urn:iec62325.351:tc57wg16:451-4:energyaccountdocument:4:0"" xsi:schemaLocation = ""urn:iec62325.351:tc57wg16:451-4:energyaccountdocument:4:0 xsd/iec62325-451-4-settlement_v4_0.xsd"" >");
            // Joins feeders to the mail-feeder table for the given task; each resulting row
            // becomes one TimeSeries element.
            string sqlQ = string.Format("select * from t_fiders a, ms_mailfiders b where a.idfiders = b.subelement_id\r\nand b.idtask = {0}", IdTask);
            dm.ExecQry(DS, "d_Datahub", sqlQ);

            if (DS != null)
            {
                int ifiders = 0;
                bool hasSeries = false;
                foreach (DataRow dr in DS.Tables["d_Datahub"].Rows)
                {
                    int currIfiderc = Convert.ToInt32(dr["idfiders"]);
                    // A closing tag is added before a new opening tag only when this row's feeder
                    // id differs from a previous positive id. For ids 5 and 7, the output is open,
                    // close, open, and then the final close after the loop.
                    if (ifiders != currIfiderc && ifiders > 0)
                        lstXml.Add("</TimeSeries>");
                    lstXml.Add("<TimeSeries>");
                    hasSeries = true;
                    lstXml.Add("<mRID>" + dr["namefider"].ToString() + "</mRID>");
                    lstXml.Add("<businessType> </businessType>");
                    lstXml.Add("<product> </product>");
                    lstXml.Add("<objectAggregation> </objectAggregation>");
                    lstXml.Add("<area_Domain.mRID codingScheme=\"A01\"> </area_Domain.mRID>");
                    lstXml.Add("<product> </product>");
                    lstXml.Add("<measure_Unit.name> </measure_Unit.name>");
                    lstXml.Add("<marketEvaluationPoint.mRID codingScheme=\"A01\"> </marketEvaluationPoint.mRID>");
                    ifiders = currIfiderc;
                }
                // Closes the last series, but only if at least one row was written.
                if (hasSeries)
                    lstXml.Add("</TimeSeries>");
            }

            lstXml.Add("</EnergyAccount_MarketDocument>");
            for (int i = 0; i < lstXml.Count; i++)
                Stroka = Stroka + lstXml[i] + "\n";
            
            // An existing file is deleted first, so the append below writes a fresh file rather
            // than adding to old content.
            if (File.Exists(@"d:\test.xml"))
                File.Delete(@"d:\test.xml");            
            File.AppendAllText(@"d:\test.xml", Stroka);
            
        }

        private void testToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MakeDataHubStruc(742);
            
        }

        /// <summary>
        /// Like mnDispFrm_Click, opens the form modally, so the main window waits until it closes.
        /// </summary>
        private void mnMonControlForm_Click(object sender, EventArgs e)
        {
            MonControlForm F = new MonControlForm();
            F.ShowDialog();
        }
    }
}
