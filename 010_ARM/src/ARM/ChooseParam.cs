/*
 * Shows one radio button per matching parameter row of a report and lets the user pick one,
 * exposing the picked row's ids through the public plId and param_id fields. The constructor
 * queries the rows through DM, builds and preselects the buttons, each check change rewrites both
 * fields, and OK and Cancel only set DialogResult and close.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
	/// <summary>
	/// Dialog for choosing a report parameter.
	/// </summary>
	public partial class ChooseParam : KryptonForm
	{
        private DM dm;
        public int plId;
        public int param_id;
        DataSet ds = new DataSet();
        public ChooseParam(int reportId, int groupId, DM dm)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            SetLang();
            this.dm = dm;
            // Rows belong to reportId, exclude group groupId, and need at least one rt_object with
            // o_fid > 0; the placeholders line up with the MainVar.FuncPrefix, reportId and
            // groupId arguments passed below.
            string sql = @"SELECT pl_id,pl_gid, voc_txt, {0}fgetdirectionname(pl_edirect) as dr
FROM rt_paramlist, rs_param, rs_vocab
WHERE pl_rid = {1} and p_id = pl_pid and p_gid = voc_id and voc_gid > 0 and voc_gid < 3 AND pl_gid <> {2}
	AND EXISTS(SELECT o_id FROM rt_object o WHERE pl_id = o_plid AND o_fid > 0)
GROUP BY pl_id,pl_gid, voc_txt, pl_edirect";
            dm.ExecQry(ds, "tblParams", sql, MainVar.FuncPrefix, reportId, groupId);
            KryptonRadioButton[] rbs = new KryptonRadioButton[ds.Tables["tblParams"].Rows.Count];
            int i = 0;
            foreach (DataRow r in ds.Tables["tblParams"].Rows)
            {
              rbs[i] = new KryptonRadioButton();
              rbs[i].Text = "{" + r["pl_gid"]?.ToString() + "} -" + r["voc_txt"].ToString() + (r["dr"].ToString() == "-" ? string.Empty : string.Format(" ({0})", r["dr"]));
              // Buttons stack 20 pixels apart, so the third sits at y = 50, and panMain scrolls
              // once they overflow.
              rbs[i].Location = new Point(10, 10 + i * 20);
              // Tag packs "pl_id/pl_gid", so "15/3" gives param_id 15 and plId 3 when split.
              rbs[i].Tag = r["pl_id"].ToString() + "/" + r["pl_gid"].ToString();
              rbs[i].CheckedChanged += new EventHandler(rbCheckedChanged);
              panMain.Controls.Add(rbs[i]);
              i++;
            }
            // Requires at least one row; OK without a new choice returns the first row's ids.
            rbs[0].Checked = true;
            string[] tag = rbs[0].Tag.ToString().Split('/');
            plId = Convert.ToInt32(tag[1]);
            param_id = Convert.ToInt32(tag[0]);
        }

        private void SetLang()
        {
          Text = ARM.Properties.CommonResource.cChooseParamAP;
          btnOk.Text = ARM.Properties.CommonResource.btChoose;
          btnCancel.Text = ARM.Properties.CommonResource.btCancel;
          dlg.Title = ARM.Properties.CommonResource.cDlgExport;
        }

        private void rbCheckedChanged(object sender, EventArgs e)
        {
          string[] tag = ((KryptonRadioButton)sender).Tag.ToString().Split('/');
          plId = Convert.ToInt32(tag[1]);
          param_id = Convert.ToInt32(tag[0]); 
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }
  }
}
