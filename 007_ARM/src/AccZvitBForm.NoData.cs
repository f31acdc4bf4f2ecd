using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using ARM.Properties;
using MWControls;
using Newtonsoft.Json.Linq;

namespace ARM
{
    public partial class AccZvitBForm : Form
    {
        private readonly DM TreeDM;
        private readonly DataSet ds = new DataSet();
        private ConfTreeNode curNode;
        private DoWait waitForm;
        /// <summary>The district's number in the billing (node parameter ACC_RES_NUM of the REM or RES node).</summary>
        private string numRES = "0";
        /// <summary>The node parameters keep their user and end date (database 4.1.4 and later).</summary>
        private readonly bool boolUser = MainVar.CompareVersion(MainVar.DB_VERS, "4.1.4") >= 0;
        /// <summary>The node type of the transformer substations.</summary>
        private readonly string nodeKTP = "KTP";
        private readonly string strTarif = "";

        public AccZvitBForm(DM dm)
        {
            InitializeComponent();
            TreeDM = dm;
            txtDeep.Text = Config.Instance.DeepVal;
            txtDeep2.Text = Config.Instance.DeepVal2;
            dtBeg.Value = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);
            dtEnd.Value = dtBeg.Value.AddMonths(1).AddDays(-1);
            foreach (DataGridViewColumn c in grdZ.Columns) grdZ_ColumnWidthChanged(grdZ, new DataGridViewColumnEventArgs(c));
            foreach (DataGridViewColumn c in grdInput.Columns) grdInput_ColumnWidthChanged(grdInput, new DataGridViewColumnEventArgs(c));
            foreach (DataGridViewColumn c in grdP.Columns) grdP_ColumnWidthChanged(grdP, new DataGridViewColumnEventArgs(c));
            foreach (DataGridViewColumn c in grdND.Columns) grdND_ColumnWidthChanged(grdND, new DataGridViewColumnEventArgs(c));
            foreach (DataGridViewColumn c in grdND2.Columns) grdND2_ColumnWidthChanged(grdND2, new DataGridViewColumnEventArgs(c));
            Load += (s, e) =>
            {
                Tree.TreeDM = TreeDM;
                Tree.Param.showMeters = false;
                Tree.SchemeTree.ImageList = Tree.Param.ilTree = MainVar.ilConfTree;
                Tree.LoadTree("0", true, null);
                TCZ_SelectedPageChanged(TCZ, null);
            };
            FormClosing += (s, e) =>
            {
                Config.Instance.DeepVal = txtDeep.Text;
                Config.Instance.DeepVal2 = txtDeep2.Text;
            };
        }

        /// <summary>
        /// The node itself or the nearest node above it of the type; with no type, the nearest
        /// substation (OBJECT) or district (REM, RES). Null when there is none.
        /// </summary>
        private ConfTreeNode GetResOBJNode(ConfTreeNode node, string type)
        {
            for (ConfTreeNode n = node; n != null; n = n.Parent as ConfTreeNode)
                if (type == "" ? n.TypeDenom == "OBJECT" || n.TypeDenom == "REM" || n.TypeDenom == "RES" : n.TypeDenom == type)
                    return n;
            return null;
        }

        /// <summary>The ids of the node and of all nodes below it in the database (of the type, when given), comma separated.</summary>
        private string GetNodeListDown(ConfTreeNode node, string type)
        {
            if (node == null)
                return "";
            DataTable t = TreeDM.ExecQryNE("select n.id from {0}nodetree({1}, 1) n join t_conftree c on c.idnode = n.id where '{2}' = '' or c.typedenom = '{2}' order by n.id",
                MainVar.FuncPrefix, node.Name, type.Replace("'", "''"));
            return t == null ? "" : string.Join(",", t.Rows.Cast<DataRow>().Select(r => r[0].ToString()));
        }

        /// <summary>The nodes chosen in the tree (the selected one when none is marked).</summary>
        private List<ConfTreeNode> ChosenNodes()
        {
            List<ConfTreeNode> nodes = Tree.SelNodes.Values.Cast<MWTreeNodeWrapper>().Select(w => w.Node as ConfTreeNode).Where(n => n != null).ToList();
            if (nodes.Count == 0 && Tree.SelectedNode is ConfTreeNode)
                nodes.Add((ConfTreeNode)Tree.SelectedNode);
            return nodes;
        }

        /// <summary>The meters (current ones) of the feeders below a node with their last reading (direction 1); only those without a reading today when noDataOnly.</summary>
        private DataTable NoDataMeters(ConfTreeNode node, bool noDataOnly)
        {
            return TreeDM.ExecQryNE(@"select f.namefider, s.serial, a.dt, a.zn1, current_date - a.dt as days
from {0}fgetnodefidersid({1}) n join t_fiders f on f.idfiders = n.id join t_schet s on s.idschet = {0}fgetidschet(f.idfiders, null)
left join lateral (select r.dt, r.zn1 from d_autoread r where r.idfiders = f.idfiders and r.dr = 1 order by r.dt desc limit 1) a on true
where {2} order by f.namefider", MainVar.FuncPrefix, node.Name, noDataOnly ? "a.dt is null or a.dt < current_date" : "1 = 1");
        }

        /// <summary>No data, in detail: under a row for each chosen node, its meters without a reading today, with the last reading and the days since.</summary>
        private void RefreshGridNoDataDetail()
        {
            grdND.Rows.Clear();
            foreach (ConfTreeNode node in ChosenNodes())
            {
                int i = grdND.Rows.Add();
                grdND.Rows[i].DefaultCellStyle.BackColor = Color.LightBlue;
                grdND.Rows[i].Cells["col1001"].Value = node.Text;
                DataTable t = NoDataMeters(node, true);
                if (t == null)
                    continue;
                foreach (DataRow r in t.Rows)
                {
                    i = grdND.Rows.Add();
                    grdND.Rows[i].Cells["col1001"].Value = r["namefider"].ToString();
                    grdND.Rows[i].Cells["col1002"].Value = r["serial"].ToString();
                    grdND.Rows[i].Cells["col1003"].Value = r["dt"] is DBNull ? "" : ((DateTime)r["dt"]).ToShortDateString();
                    grdND.Rows[i].Cells["col1004"].Value = r["zn1"].ToString();
                    grdND.Rows[i].Cells["col1005"].Value = r["days"].ToString();
                }
            }
        }

        /// <summary>No data, in totals: for each chosen node its meters, those without a reading today and their share; the sum of all last.</summary>
        private void RefreshGridNoData()
        {
            grdND2.Rows.Clear();
            int all = 0, noData = 0;
            foreach (ConfTreeNode node in ChosenNodes())
            {
                DataTable t = NoDataMeters(node, false);
                if (t == null)
                    continue;
                int cnt = t.Rows.Count, nd = t.Rows.Cast<DataRow>().Count(r => r["dt"] is DBNull || (DateTime)r["dt"] < DateTime.Today);
                AddNoDataRow(node.Text, cnt, nd);
                all += cnt;
                noData += nd;
            }
            int last = AddNoDataRow(CommonResource.cSumAll, all, noData);
            grdND2.Rows[last].DefaultCellStyle.BackColor = Color.GreenYellow;
        }

        private int AddNoDataRow(string name, int cnt, int noData)
        {
            return grdND2.Rows.Add(name, cnt, noData, cnt == 0 ? "0" : (noData * 100.0 / cnt).ToString("F0"));
        }

        /// <summary>
        /// The export is there for the tabs that have one (input, list, no data) once their grid has
        /// rows; the readings history for a feeder. The header grids show the period's texts the
        /// report set.
        /// </summary>
        private void RefreshMenu()
        {
            grdZH2.Invalidate();
            grdInputH2.Invalidate();
            if (TCZ.SelectedPage == tabZvitI)
                btExcel.Enabled = grdInput.Rows.Count > 0;
            else if (TCZ.SelectedPage == tabZvitP)
                btExcel.Enabled = grdP.Rows.Count > 0 && (cbAct.Checked || cbFoto.Checked || cbPlomb.Checked);
            else if (TCZ.SelectedPage == tabZvitND)
                btExcel.Enabled = (cbDetail.Checked ? grdND : grdND2).Rows.Count > 0;
            else
                btExcel.Enabled = false;
            ConfTreeNode node = Tree.SelectedNode as ConfTreeNode;
            pmnDataHistory.Enabled = node != null && (node.TypeDenom == "FIDER" || node.TypeDenom == "LINK");
        }

        private void btExcel_Click(object sender, EventArgs e)
        {
            if (TCZ.SelectedPage == tabZvitI)
                ToExcelLocal2(grdInput, grdInputH, grdInputH2, grdInputH3, "AccZvitInput");
            else if (TCZ.SelectedPage == tabZvitP)
                ToExcelLocal3(grdPH, grdPH2, grdP, "AccZvitDocs");
            else if (TCZ.SelectedPage == tabZvitND && cbDetail.Checked)
                ToExcelLocal4(grdND, "AccZvitNoData");
            else if (TCZ.SelectedPage == tabZvitND)
                ToExcelLocal4_Itog(grdND2, "AccZvitNoDataItog");
        }

        /// <summary>
        /// The consumption of a node (KTP) for a month from the billing server's web API
        /// (Config BillingServerRequestUrl, parameters BillingServerRequestParam: district, 0 households
        /// or 1 legal entities, node name, yyyyMM); it answers {"consumption": value}.
        /// </summary>
        private double GetValFromBilling(string renId, string selJur, string nodeName, string yearMonth)
        {
            string url = Config.Instance.BillingServerRequestUrl + "?" + string.Format(Config.Instance.BillingServerRequestParam,
                Uri.EscapeDataString(renId), Uri.EscapeDataString(selJur), Uri.EscapeDataString(nodeName), Uri.EscapeDataString(yearMonth));
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
                return (double)JObject.Parse(client.DownloadString(url))["consumption"];
        }
    }
}
