using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace ARM
{
    /// <summary>
    /// The counterparty card (a view of the view window for a node of type FIRMA): its state, the
    /// managers, the collapsed managers section and the sites of the counterparty (ibs_platform: a
    /// point with its supplier, network operator, consumer class and group from a date), added and
    /// edited in place and written by Save with the card's parameters.
    /// </summary>
    public partial class fViewVocFirm : fBaseViewForm
    {
        private readonly DM km;
        private readonly DataSet kn = new DataSet();
        /// <summary>The changed parameters of the card (paramdenom, value), written by Save as rows dated from the contract start.</summary>
        private readonly Dictionary<string, string> changeParam = new Dictionary<string, string>();
        /// <summary>The statements of the sites added or edited since the edit began, run by Save.</summary>
        private readonly StringBuilder changePlatform = new StringBuilder();
        /// <summary>The ids of the managers shown (IBS_MANAGER, comma separated in strManag).</summary>
        private List<string> lstManag = new List<string>();
        private string sOld = "";
        private string strManag = "";
        private string nodeId = "0";
        private string sn = "";
        /// <summary>The sites: VIEW, or NEW / EDIT while the site added or edited (in the editors above the grid) waits for the card's Save or Cancel.</summary>
        private string _state = "VIEW";
        /// <summary>The site added or edited in this edit of the card.</summary>
        private DataRow platformRow;
        private bool isEdit;
        /// <summary>The role of the own company (ibs_company.typecomp of COMPANY_ID; 2: the network operator).</summary>
        private int idRole;
        private int idOSR;
        private Color oldColor;

        public fViewVocFirm(DM dm, object mainW, object viewF) : base(dm, mainW, viewF)
        {
            InitializeComponent();
            km = dm;
            SetLang();
        }

        /// <summary>The sites of the counterparty with the lists their point, companies, class and group come from.</summary>
        private void fillPlatform()
        {
            _state = "VIEW";
            platformRow = null;
            changePlatform.Clear();
            km.ExecQry(kn, "tblPlatFider", "select objref as idfiders, nodename from t_conftree where parentref = {0} and typedenom = 'FIDER' order by nodename", nodeId);
            km.ExecQry(kn, "tblPlatPostach", "select idcomp, namecomp from ibs_company where typecomp = 1 order by namecomp");
            km.ExecQry(kn, "tblPlatOSR", "select idcomp, namecomp from ibs_company where typecomp = 2 order by namecomp");
            km.ExecQry(kn, "tblPlatGr", "select idgr, namegr from gr_descr order by namegr");
            km.ExecQry(kn, "tblPlatform", @"select p.idplatform, p.idfiders, p.idpostach, p.idosr, p.idclass, p.idgr, p.dt_start, p.dt_end, u.fio as username
from ibs_platform p left join web_users u on u.id = p.iduser where p.noderef = {0} order by p.dt_start, p.idplatform", nodeId);
            SetLookup(colNameFider, cbPlatFider, "tblPlatFider", "idfiders", "nodename");
            SetLookup(colNamePostach, cbPlatPostach, "tblPlatPostach", "idcomp", "namecomp");
            SetLookup(colNameOSR, cbPlatOSR, "tblPlatOSR", "idcomp", "namecomp");
            SetLookup(colNameClass, cbPlatClass, "tblCAT", "val", "name_param");
            SetLookup(colNameGr, cbPlatGr, "tblPlatGr", "idgr", "namegr");
            grdPlatform.DataSource = kn.Tables["tblPlatform"];
            foreach (Control c in PlatformEditors)
            {
                c.Enabled = false;
                if (c is ComboBox)
                    ((ComboBox)c).SelectedIndex = -1;
            }
        }

        /// <summary>The column shows the names of the list; the editor above it chooses from it (a view of its own).</summary>
        private void SetLookup(DataGridViewComboBoxColumn column, ComboBox editor, string table, string value, string display)
        {
            column.DataSource = kn.Tables[table];
            column.ValueMember = editor.ValueMember = value;
            column.DisplayMember = editor.DisplayMember = display;
            editor.DataSource = new DataView(kn.Tables[table]);
        }

        private Control[] PlatformEditors
        {
            get { return new Control[] { cbPlatFider, cbPlatPostach, cbPlatOSR, cbPlatClass, cbPlatGr, dtPlatBeg, dtPlatEnd }; }
        }

        private void btPPlatform_Click(object sender, EventArgs e)
        {
            DataTable t = kn.Tables["tblPlatform"];
            if (t == null)
                return;
            DataRow row = t.NewRow();
            row["dt_start"] = DateTime.Today;
            t.Rows.Add(row);
            EditPlatform(row, "NEW");
        }

        private void btEPlatform_Click(object sender, EventArgs e)
        {
            if (grdPlatform.CurrentRow != null && grdPlatform.CurrentRow.DataBoundItem is DataRowView)
                EditPlatform(((DataRowView)grdPlatform.CurrentRow.DataBoundItem).Row, "EDIT");
        }

        /// <summary>The site's values go into the editors above the grid, which then change it.</summary>
        private void EditPlatform(DataRow row, string state)
        {
            _state = state;
            platformRow = null;
            cbPlatFider.SelectedValue = row["idfiders"];
            cbPlatPostach.SelectedValue = row["idpostach"];
            cbPlatOSR.SelectedValue = row["idosr"];
            cbPlatClass.SelectedValue = row["idclass"];
            cbPlatGr.SelectedValue = row["idgr"];
            dtPlatBeg.Value = row["dt_start"] is DateTime ? (DateTime)row["dt_start"] : DateTime.Today;
            dtPlatEnd.Checked = row["dt_end"] is DateTime;
            if (dtPlatEnd.Checked)
                dtPlatEnd.Value = (DateTime)row["dt_end"];
            foreach (Control c in PlatformEditors)
                c.Enabled = true;
            platformRow = row;
            PlatformChanged(null, EventArgs.Empty);
            RefreshButtonEn();
        }

        /// <summary>The site takes the values of the editors; its statement for Save is made anew.</summary>
        private void PlatformChanged(object sender, EventArgs e)
        {
            if (platformRow == null)
                return;
            platformRow["idfiders"] = cbPlatFider.SelectedValue ?? DBNull.Value;
            platformRow["idpostach"] = cbPlatPostach.SelectedValue ?? DBNull.Value;
            platformRow["idosr"] = cbPlatOSR.SelectedValue ?? DBNull.Value;
            platformRow["idclass"] = cbPlatClass.SelectedValue ?? DBNull.Value;
            platformRow["idgr"] = cbPlatGr.SelectedValue ?? DBNull.Value;
            platformRow["dt_start"] = dtPlatBeg.Value.Date;
            platformRow["dt_end"] = dtPlatEnd.Checked ? (object)dtPlatEnd.Value.Date : DBNull.Value;
            object[] v = { SqlNumber(platformRow["idfiders"]), SqlNumber(platformRow["idpostach"]), SqlNumber(platformRow["idosr"]),
                platformRow["idclass"] == DBNull.Value ? "NULL" : "'" + SqlLiteral(platformRow["idclass"]) + "'", SqlNumber(platformRow["idgr"]),
                MainVar.DateToDateFormat(dtPlatBeg.Value.Date), dtPlatEnd.Checked ? MainVar.DateToDateFormat(dtPlatEnd.Value.Date) : "NULL",
                MainVar.UserInfo.userId, nodeId, platformRow["idplatform"] };
            changePlatform.Clear();
            if (platformRow["idplatform"] == DBNull.Value)
                changePlatform.AppendFormat("insert into ibs_platform (idplatform, noderef, idfiders, idpostach, idosr, idclass, idgr, dt_start, dt_end, iduser) "
                    + "values ((select coalesce(max(idplatform), 0) + 1 from ibs_platform), {8}, {0}, {1}, {2}, {3}, {4}, {5}, {6}, {7})", v);
            else
                changePlatform.AppendFormat("update ibs_platform set idfiders = {0}, idpostach = {1}, idosr = {2}, idclass = {3}, idgr = {4}, dt_start = {5}, dt_end = {6}, iduser = {7} where idplatform = {9}", v);
        }

        /// <summary>A site's point, companies, class and group show by their names.</summary>
        private void grdPlatform_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            var column = grdPlatform.Columns[e.ColumnIndex] as DataGridViewComboBoxColumn;
            if (e.RowIndex < 0 || column == null || !(column.DataSource is DataTable) || e.Value == null || e.Value == DBNull.Value)
                return;
            DataRow item = ((DataTable)column.DataSource).Rows.Cast<DataRow>().FirstOrDefault(r => r[column.ValueMember].ToString() == e.Value.ToString());
            e.Value = item == null ? "" : item[column.DisplayMember].ToString();
            e.FormattingApplied = true;
        }

        /// <summary>A site whose point, company or group is no longer in the lists shows the cell empty.</summary>
        private void grdPlatform_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            e.ThrowException = false;
        }

        /// <summary>Takes the chosen manager off the card.</summary>
        private void btM_Click(object sender, EventArgs e)
        {
            if (grdManag.CurrentRow == null)
                return;
            lstManag.Remove(Convert.ToString(grdManag.CurrentRow.Cells[0].Value));
            strManag = string.Join(",", lstManag);
            fillGrd(strManag);
            RefreshButtonEn();
        }

        private void hgManag_CollapsedChanged(object sender, EventArgs e)
        {
            hgManag.Height = hgManag.Collapsed ? 22 : 181;
            Config.Instance.hgManagCollaps = hgManag.Collapsed;
            Config.Instance.Save();
        }
    }
}
