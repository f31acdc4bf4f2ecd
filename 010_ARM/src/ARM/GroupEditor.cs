/*
 * A modal dialog that adds a report group or renames one in rs_vocab, where groups are the rows
 * with voc_gid 0. The constructor chosen sets the mode: the parent constructor leaves groupId at
 * -1 and inserts, while the id constructor keeps the id and pre-fills the current name. Apply
 * checks the name and runs one SQL command. The dialog closes with OK only when that command
 * reports success.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// A report group (rs_vocab, voc_gid 0): a new one inside the group parentId (null the root), or the
    /// name of the group id.
    /// </summary>
    public class GroupEditor : KryptonForm
    {
        private readonly int? parentId;
        /// <summary>
        /// -1 marks insert mode. Any other value is the voc_id whose text is updated.
        /// </summary>
        private readonly int groupId = -1;
        private readonly KryptonTextBox tbName = new KryptonTextBox { Location = new Point(10, 30), Width = 330 };
        private readonly KryptonButton btnOk = new KryptonButton { Text = CommonResource.btApply, Location = new Point(160, 65) };
        private readonly KryptonButton btnClose = new KryptonButton { Text = CommonResource.btnClose, Location = new Point(250, 65), DialogResult = DialogResult.Cancel };

        public GroupEditor(int? parent)
        {
            parentId = parent;
            Init();
        }

        public GroupEditor(int id, string name)
        {
            groupId = id;
            Init();
            tbName.Text = name;
        }

        private void Init()
        {
            Text = CommonResource.cVocGrRep;
            ClientSize = new Size(350, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            var panel = new KryptonPanel { Dock = DockStyle.Fill };
            panel.Controls.Add(new KryptonLabel { Text = CommonResource.lblNameGrRep, Location = new Point(10, 5), AutoSize = true });
            panel.Controls.Add(tbName);
            panel.Controls.Add(btnOk);
            panel.Controls.Add(btnClose);
            Controls.Add(panel);
            AcceptButton = btnOk;
            CancelButton = btnClose;
            btnOk.Click += btnOk_Click;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Single quotes are doubled because the name is placed inside a quoted SQL string
            // literal. For example, O'Neil becomes O''Neil.
            string name = tbName.Text.Trim().Replace("'", "''");
            if (name.Length == 0)
            {
                Err.ShowError(CommonResource.cError, CommonResource.mEnterName);
                return;
            }
            // A new group takes max(voc_id)+1 among the groups, or 1 when there are none, and
            // stores its parent in voc_param, with -1 for the root. For example, groups 1 to 3
            // give the new one id 4.
            bool ok = groupId == -1
                ? DataModule.localDM.ExecCommand("insert into rs_vocab (voc_gid, voc_id, voc_txt, voc_param) select 0, coalesce(max(voc_id), 0) + 1, '{0}', {1} " +
                    "from rs_vocab where voc_gid = 0", name, parentId ?? -1)
                : DataModule.localDM.ExecCommand("update rs_vocab set voc_txt = '{0}' where voc_gid = 0 and voc_id = {1}", name, groupId);
            // On failure the dialog stays open so the name can be changed or the dialog cancelled.
            if (ok)
                DialogResult = DialogResult.OK;
        }
    }
}
