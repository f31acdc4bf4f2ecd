using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// A group of schemes (sh_groups): its name, under a parent group ("-1": the top). A new group
    /// is added under the parent (gid, its name shown); an existing one keeps its place.
    /// </summary>
    public class GroupEditor : KryptonForm
    {
        private readonly int id = -1;
        private readonly string gid;
        protected readonly KryptonTextBox edName = new KryptonTextBox { Dock = DockStyle.Top };
        protected readonly KryptonButton btOk = new KryptonButton { Text = CommonResource.btOk };

        /// <summary>A new group under the group gid named parentName.</summary>
        public GroupEditor(string gid, string parentName)
        {
            this.gid = gid;
            Build(CommonResource.mnAddGroup, parentName);
        }

        /// <summary>The group id, under the group gid, named name.</summary>
        public GroupEditor(int id, string gid, string name)
        {
            this.id = id;
            this.gid = gid;
            Build(CommonResource.mnEditGroup, "");
            edName.Text = name;
        }

        private void Build(string title, string parentName)
        {
            Text = title;
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            Size = new Size(380, 150);
            var panel = new KryptonPanel { Dock = DockStyle.Fill, Padding = new Padding(8) };
            panel.Controls.Add(edName);
            panel.Controls.Add(new KryptonLabel { Dock = DockStyle.Top, Text = CommonResource.cName });
            if (!string.IsNullOrEmpty(parentName))
                panel.Controls.Add(new KryptonLabel { Dock = DockStyle.Top, Text = CommonResource.cGroup + ": " + parentName });
            var bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            bar.Controls.Add(new KryptonButton { Text = CommonResource.btCancel, DialogResult = DialogResult.Cancel });
            bar.Controls.Add(btOk);
            Controls.Add(panel);
            Controls.Add(bar);
            AcceptButton = btOk;
            btOk.Click += (s, e) => Save();
        }

        /// <summary>Writes the group; the dialog closes with OK when it was written.</summary>
        public bool Save()
        {
            if (edName.Text.Trim() == "")
            {
                edName.Focus();
                return false;
            }
            bool ok = id == -1 ? SchemeDataModule.InsertGroup(gid, edName.Text.Trim()) != -1 : SchemeDataModule.UpdateGroup(id, gid, edName.Text.Trim());
            if (ok)
                DialogResult = DialogResult.OK;
            return ok;
        }
    }

    /// <summary>
    /// A scheme (sh_schema): its name, group and image. The image file is stored in the database
    /// (s_image, with its file name s_imgname); a new scheme needs one.
    /// </summary>
    public class SchemeEditor : KryptonForm
    {
        private readonly string id;
        protected readonly KryptonTextBox edName = new KryptonTextBox { Dock = DockStyle.Top };
        protected readonly KryptonComboBox cbGroup = new KryptonComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        protected readonly KryptonTextBox edImage = new KryptonTextBox { Dock = DockStyle.Fill, ReadOnly = true };
        protected readonly KryptonButton btOk = new KryptonButton { Text = CommonResource.btOk };
        /// <summary>The image file chosen for the scheme (null: the image stays).</summary>
        public string ImagePath;

        /// <summary>The scheme id.</summary>
        public SchemeEditor(string id)
        {
            this.id = id;
            Build(CommonResource.cEditScheme);
            DataTable scheme = SchemeDataModule.GetScheme(id);
            if (scheme != null && scheme.Rows.Count > 0)
            {
                edName.Text = scheme.Rows[0]["s_name"].ToString();
                cbGroup.SelectedValue = Convert.ToInt32(scheme.Rows[0]["s_gid"]);
                edImage.Text = scheme.Rows[0]["s_imgname"].ToString();
            }
        }

        /// <summary>A new scheme in the group gid (named groupName).</summary>
        public SchemeEditor(string gid, string groupName)
        {
            Build(CommonResource.cAddSchNew);
            cbGroup.SelectedValue = int.Parse(gid);
        }

        private void Build(string title)
        {
            Text = title;
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            Size = new Size(440, 230);
            var panel = new KryptonPanel { Dock = DockStyle.Fill, Padding = new Padding(8) };
            var imageRow = new Panel { Dock = DockStyle.Top, Height = 26 };
            var btImage = new KryptonButton { Dock = DockStyle.Right, Width = 120, Text = CommonResource.btChooseNewImg };
            imageRow.Controls.Add(edImage);
            imageRow.Controls.Add(btImage);
            panel.Controls.Add(imageRow);
            panel.Controls.Add(new KryptonLabel { Dock = DockStyle.Top, Text = CommonResource.txtScheme });
            panel.Controls.Add(cbGroup);
            panel.Controls.Add(new KryptonLabel { Dock = DockStyle.Top, Text = CommonResource.cGroup });
            panel.Controls.Add(edName);
            panel.Controls.Add(new KryptonLabel { Dock = DockStyle.Top, Text = CommonResource.cName });
            var bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            bar.Controls.Add(new KryptonButton { Text = CommonResource.btCancel, DialogResult = DialogResult.Cancel });
            bar.Controls.Add(btOk);
            Controls.Add(panel);
            Controls.Add(bar);
            AcceptButton = btOk;
            cbGroup.DisplayMember = "gr_name";
            cbGroup.ValueMember = "gr_id";
            cbGroup.DataSource = SchemeDataModule.GetGroups();
            btImage.Click += (s, e) =>
            {
                using (var dlg = new OpenFileDialog { Filter = CommonResource.strFilterImg })
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                    {
                        ImagePath = dlg.FileName;
                        edImage.Text = Path.GetFileName(dlg.FileName);
                    }
            };
            btOk.Click += (s, e) => Save();
        }

        /// <summary>Writes the scheme; the dialog closes with OK when it was written.</summary>
        public bool Save()
        {
            if (edName.Text.Trim() == "" || cbGroup.SelectedValue == null || (id == null && ImagePath == null))
                return false;
            string gid = cbGroup.SelectedValue.ToString();
            bool ok;
            if (id == null)
            {
                string newId = "";
                ok = SchemeDataModule.InsertScheme(edName.Text.Trim(), gid, ImagePath, ref newId);
            }
            else
            {
                // UpdateScheme writes the name and group, then the image (which fails with none chosen).
                ok = SchemeDataModule.UpdateScheme(id, edName.Text.Trim(), gid, ImagePath) || ImagePath == null;
            }
            if (ok)
                DialogResult = DialogResult.OK;
            return ok;
        }
    }
}

namespace ARM.Forms
{
    /// <summary>The state of a switch on a scheme: on (the switch colour) or off (the colour of the off state).</summary>
    public class SwitchState : KryptonForm
    {
        /// <summary>The colour of the chosen state.</summary>
        public Color SelectedColor = Color.Empty;

        public SwitchState()
        {
            Text = CommonResource.cSwitch;
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            Size = new Size(260, 110);
            var bar = new FlowLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(8) };
            bar.Controls.Add(StateButton(CommonResource.cOn1, Config.Instance.switchColor));
            bar.Controls.Add(StateButton(CommonResource.cOff1, Config.Instance.state0Color));
            bar.Controls.Add(new KryptonButton { Text = CommonResource.btCancel, DialogResult = DialogResult.Cancel });
            Controls.Add(bar);
        }

        private KryptonButton StateButton(string text, Color color)
        {
            var bt = new KryptonButton { Text = text, BackColor = color, DialogResult = DialogResult.OK };
            bt.Click += (s, e) => SelectedColor = color;
            return bt;
        }
    }
}
