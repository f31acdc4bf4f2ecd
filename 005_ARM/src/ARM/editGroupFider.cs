/*
 * A dialog edits how one object is linked to an accounting group: its direction (dr) and its sign.
 * The constructor keeps the old values and presets the radio buttons. On OK the change is written
 * to gr_sostav and gr_tree through dm. In calcDataMode 1 nothing is written, and the caller reads
 * SelectedDr and SelectedSign. A _dr of -100 marks a node inside the group: the direction box is
 * hidden and only the sign can change.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
	public class editGroupFider : Form
	{
	    private readonly DM dm;
	    private readonly int idGr;
	    private readonly int oldObject;
	    private readonly int oldDr;
	    private readonly int oldZnak;
	    private readonly int calcDataMode;
	    /// <summary>
	    /// True only when the constructor received _dr == -100; it switches btOK_Click to the
	    /// sign-only update of gr_tree.
	    /// </summary>
	    private readonly bool isGroupEdit;

		private IContainer components;
		private KryptonPanel kryptonPanel1;
		private KryptonPanel kryptonPanel2;
		private KryptonButton btOK;
		private KryptonButton btCancel;
		private KryptonLabel kryptonLabel1;
		private KryptonHeaderGroup kryptonHeaderGroup2;
		private KryptonRadioButton rbR_m;
		private KryptonRadioButton rbR_p;
		private KryptonRadioButton rbA_p;
		private KryptonHeaderGroup kryptonHeaderGroup1;
		private KryptonRadioButton rbM;
		private KryptonRadioButton rbP;
		private KryptonRadioButton rbA_m;
		private KryptonComboBox cbObject;

		/// <summary>Как записано в БД (1 = A+.., 2 = A-.., 3 = R+, 4 = R-)/// </summary>
	    public int SelectedDr
	    {
	        get
	        {
	            // The checks run in order, and any state that is not A+, A- or R+ yields 4 (R-).
	            if (rbA_p.Checked) return 1;
	            if (rbA_m.Checked) return 2;
	            if (rbR_p.Checked) return 3;
	            return 4;
	        }
	    }

		/// <summary>Выбранный знак ('+' или '-')/// </summary>
	    public char SelectedSign
	    {
	        get { return rbP.Checked ? '+' : '-'; }
	    }

		public editGroupFider(DM _dm, int _id, int _Fid, int _dr, int _zn, int _eType, int calcDataMode)
		{
			InitializeComponent();
			SetLang();
			dm = _dm;
			idGr = _id;
			oldObject = _Fid;
			oldDr = _dr;
			oldZnak = _zn;
		    this.calcDataMode = calcDataMode;
            isGroupEdit = oldDr == -100;
            kryptonHeaderGroup2.Visible = !isGroupEdit;

			// Any oldDr outside 1..3, including -100, preselects R-. Only oldZnak 1 selects '+';
			// every other value selects '-'.
			if (oldDr == 1) rbA_p.Checked = true;
			else if(oldDr == 2) rbA_m.Checked = true;
			else if (oldDr == 3) rbR_p.Checked = true;
			else rbR_m.Checked = true;

			if (oldZnak == 1) rbP.Checked = true;
			else rbM.Checked = true;
		}

		public void SetLang()
		{
			this.Text = Properties.CommonResource.txtEditObjGr;
            btOK.Text = Properties.CommonResource.btSave;
            btCancel.Text = Properties.CommonResource.btCancel;
            kryptonLabel1.Text = Properties.CommonResource.cNameObj;
            kryptonHeaderGroup1.ValuesPrimary.Heading = Properties.CommonResource.cSign;
			kryptonHeaderGroup2.ValuesPrimary.Heading = Properties.CommonResource.cDr;
		}

		private void btCancel_Click(object sender, EventArgs e)
		{
			Close();
		}


		private void btOK_Click(object sender, EventArgs e)
		{
            // No database writes in this mode; the dialog just reports OK so the caller can use
            // the selected values.
            if (calcDataMode == 1)
            {
                DialogResult = DialogResult.OK;
		        Close();
                return;
            }
		    try
			{
			    var n = rbM.Checked ? -1 : 1;

				int dr = 4;
				if(rbA_p.Checked) dr = 1;
				else if(rbA_m.Checked) dr = 2;
				else if(rbR_p.Checked) dr = 3;

			    if (isGroupEdit)
			    {
			        // If the sign is unchanged, nothing is updated and the dialog stays open.
			        if (n == oldZnak) return;
			        dm.ExecCommand("update gr_tree set znak = {0} where parentref = {1} and sonref = {2}",
			            n, idGr, oldObject);
			        // Every row under this node flips its sign. For example, when the node changes
			        // from +1 to -1, a child row with znak -1 becomes 1.
			        dm.ExecCommand("update gr_sostav set znak = znak*-1 where idgr = {0} and parentref = {1}", idGr, oldObject);
			    }
			    else
			    {
			        // Looks for an existing top-level row (parentref -1) with the new dr and sign.
			        // If the values are unchanged, the row being edited matches itself, so the
			        // error is shown.
			        if (dm.GetNumber("select count(*) from gr_sostav where idgr = {0} and idfiders = {1} and dr = {2} and znak = {3} and parentref = -1",
			            idGr, oldObject, dr,n) > 0)
			        {
			            Err.ShowError(Properties.CommonResource.cError, Properties.CommonResource.txtErrFider, "");
			            return;
			        }

			        // обновляем таблицу составов для выбранного объекта
			        dm.ExecCommand("update gr_sostav SET Dr='{0}', znak='{1}' where idGR = '{2}' and idFiders='{3}' and Dr='{4}' and znak = {5} and parentref = -1", dr,n, idGr, oldObject, oldDr, oldZnak);
			        // обновляем подузлы, если выбранный объект был узлом
			        dm.ExecCommand("update gr_sostav set dr = {0}, znak = (select {1}*t.znak from gr_tree t where t.parentref = idgr and t.sonref = {2}) where parentref = {2} and idfiders = {3} and dr = {4} ", dr,n,idGr, oldObject, oldDr);
			    }
			}
			catch(Exception err)
			{
				// After an error is shown, execution still reaches the lines below, so the dialog
				// closes with OK.
				Err.ShowError(Properties.CommonResource.cError, Properties.CommonResource.txtErrEdit2, err.ToString());
			}
			DialogResult = DialogResult.OK;
			Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// rbA_p and rbP start checked here; the constructor runs after this and overrides them.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(editGroupFider));
			kryptonPanel1 = new KryptonPanel();
			btOK = new KryptonButton();
			btCancel = new KryptonButton();
			kryptonPanel2 = new KryptonPanel();
			cbObject = new KryptonComboBox();
			kryptonHeaderGroup2 = new KryptonHeaderGroup();
			rbA_m = new KryptonRadioButton();
			rbR_m = new KryptonRadioButton();
			rbR_p = new KryptonRadioButton();
			rbA_p = new KryptonRadioButton();
			kryptonHeaderGroup1 = new KryptonHeaderGroup();
			rbM = new KryptonRadioButton();
			rbP = new KryptonRadioButton();
			kryptonLabel1 = new KryptonLabel();
			((ISupportInitialize)kryptonPanel1).BeginInit();
			kryptonPanel1.SuspendLayout();
			((ISupportInitialize)kryptonPanel2).BeginInit();
			kryptonPanel2.SuspendLayout();
			((ISupportInitialize)cbObject).BeginInit();
			((ISupportInitialize)kryptonHeaderGroup2).BeginInit();
			((ISupportInitialize)kryptonHeaderGroup2.Panel).BeginInit();
			kryptonHeaderGroup2.Panel.SuspendLayout();
			kryptonHeaderGroup2.SuspendLayout();
			((ISupportInitialize)kryptonHeaderGroup1).BeginInit();
			((ISupportInitialize)kryptonHeaderGroup1.Panel).BeginInit();
			kryptonHeaderGroup1.Panel.SuspendLayout();
			kryptonHeaderGroup1.SuspendLayout();
			this.SuspendLayout();
			// 
			// kryptonPanel1
			// 
			kryptonPanel1.Controls.Add(btOK);
			kryptonPanel1.Controls.Add(btCancel);
			kryptonPanel1.Controls.Add(kryptonPanel2);
			kryptonPanel1.Dock = DockStyle.Fill;
			kryptonPanel1.Location = new Point(0, 0);
			kryptonPanel1.Name = "kryptonPanel1";
			kryptonPanel1.PanelBackStyle = (PaletteBackStyle)55;
			kryptonPanel1.Size = new Size(310, 173);
			kryptonPanel1.TabIndex = 0;
			// 
			// btOK
			// 
			btOK.Location = new Point(112, 142);
			btOK.Name = "btOK";
			btOK.Size = new Size(90, 25);
			btOK.TabIndex = 2;
			btOK.Values.Image = (Image)resources.GetObject("btOK.Values.Image");
			btOK.Values.Text = "Сохранить";
			btOK.Click += new EventHandler(btOK_Click);
			// 
			// btCancel
			// 
			btCancel.DialogResult = DialogResult.Cancel;
			btCancel.Location = new Point(208, 142);
			btCancel.Name = "btCancel";
			btCancel.Size = new Size(90, 25);
			btCancel.TabIndex = 1;
			btCancel.Values.Image = (Image)resources.GetObject("btCancel.Values.Image");
			btCancel.Values.Text = "Отмена";
			btCancel.Click += new EventHandler(btCancel_Click);
			// 
			// kryptonPanel2
			// 
			kryptonPanel2.Controls.Add(kryptonHeaderGroup2);
			kryptonPanel2.Controls.Add(kryptonHeaderGroup1);
			kryptonPanel2.Controls.Add(kryptonLabel1);
			kryptonPanel2.Controls.Add(cbObject);
			kryptonPanel2.Location = new Point(12, 12);
			kryptonPanel2.Name = "kryptonPanel2";
			kryptonPanel2.PanelBackStyle = (PaletteBackStyle)50;
			kryptonPanel2.Size = new Size(286, 124);
			kryptonPanel2.TabIndex = 0;
			// 
			// cbObject
			// 
			cbObject.DropDownStyle = ComboBoxStyle.DropDownList;
			cbObject.DropDownWidth = 177;
			cbObject.Enabled = false;
			cbObject.Location = new Point(96, 11);
			cbObject.Name = "cbObject";
			cbObject.Size = new Size(177, 21);
			cbObject.TabIndex = 7;
			cbObject.Visible = false;
			// 
			// kryptonHeaderGroup2
			// 
			kryptonHeaderGroup2.HeaderStylePrimary = HeaderStyle.Secondary;
			kryptonHeaderGroup2.HeaderVisibleSecondary = false;
			kryptonHeaderGroup2.Location = new Point(13, 24);
			kryptonHeaderGroup2.Name = "kryptonHeaderGroup2";
			kryptonHeaderGroup2.Panel.Controls.Add(rbA_m);
			kryptonHeaderGroup2.Panel.Controls.Add(rbR_m);
			kryptonHeaderGroup2.Panel.Controls.Add(rbR_p);
			kryptonHeaderGroup2.Panel.Controls.Add(rbA_p);
			kryptonHeaderGroup2.Size = new Size(177, 74);
			kryptonHeaderGroup2.TabIndex = 6;
			kryptonHeaderGroup2.ValuesPrimary.Heading = "Направление";
			kryptonHeaderGroup2.ValuesPrimary.Image = (Image)resources.GetObject("kryptonHeaderGroup2.ValuesPrimary.Image");
			// 
			// rbA_m
			// 
			rbA_m.Location = new Point(26, 28);
			rbA_m.Name = "rbA_m";
			rbA_m.Size = new Size(35, 20);
			rbA_m.TabIndex = 3;
			rbA_m.Values.Text = "A-";
			// 
			// rbR_m
			// 
			rbR_m.Location = new Point(114, 28);
			rbR_m.Name = "rbR_m";
			rbR_m.Size = new Size(35, 20);
			rbR_m.TabIndex = 2;
			rbR_m.Values.Text = "R-";
			// 
			// rbR_p
			// 
			rbR_p.Location = new Point(114, 3);
			rbR_p.Name = "rbR_p";
			rbR_p.Size = new Size(38, 20);
			rbR_p.TabIndex = 1;
			rbR_p.Values.Text = "R+";
			// 
			// rbA_p
			// 
			rbA_p.Checked = true;
			rbA_p.Location = new Point(26, 3);
			rbA_p.Name = "rbA_p";
			rbA_p.Size = new Size(39, 20);
			rbA_p.TabIndex = 0;
			rbA_p.Values.Text = "A+";
			// 
			// kryptonHeaderGroup1
			// 
			kryptonHeaderGroup1.HeaderStylePrimary = HeaderStyle.Secondary;
			kryptonHeaderGroup1.HeaderVisibleSecondary = false;
			kryptonHeaderGroup1.Location = new Point(196, 24);
			kryptonHeaderGroup1.Name = "kryptonHeaderGroup1";
			kryptonHeaderGroup1.Panel.Controls.Add(rbM);
			kryptonHeaderGroup1.Panel.Controls.Add(rbP);
			kryptonHeaderGroup1.Size = new Size(77, 74);
			kryptonHeaderGroup1.TabIndex = 5;
			kryptonHeaderGroup1.ValuesPrimary.Heading = "Знак";
			kryptonHeaderGroup1.ValuesPrimary.Image = (Image)resources.GetObject("kryptonHeaderGroup1.ValuesPrimary.Image");
			// 
			// rbM
			// 
			rbM.Location = new Point(12, 28);
			rbM.Name = "rbM";
			rbM.Size = new Size(37, 20);
			rbM.TabIndex = 1;
			rbM.Values.Text = "\"-\"";
			// 
			// rbP
			// 
			rbP.Checked = true;
			rbP.Location = new Point(12, 3);
			rbP.Name = "rbP";
			rbP.Size = new Size(41, 20);
			rbP.TabIndex = 0;
			rbP.Values.Text = "\"+\"";
			// 
			// kryptonLabel1
			// 
			kryptonLabel1.Location = new Point(13, 14);
			kryptonLabel1.Name = "kryptonLabel1";
			kryptonLabel1.Size = new Size(86, 20);
			kryptonLabel1.TabIndex = 0;
			kryptonLabel1.Values.Text = "Имя объекта:";
			kryptonLabel1.Visible = false;
			// 
			// editGroupFider
			// 
			AcceptButton = btOK;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			CancelButton = btCancel;
			ClientSize = new Size(310, 173);
			this.Controls.Add(kryptonPanel1);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			Icon = Properties.Resources.ConfIcon;
			MaximizeBox = false;
			MinimizeBox = false;
			this.Name = "editGroupFider";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Редактирование связи объекта с группой учёта";
			((ISupportInitialize)kryptonPanel1).EndInit();
			kryptonPanel1.ResumeLayout(false);
			((ISupportInitialize)kryptonPanel2).EndInit();
			kryptonPanel2.ResumeLayout(false);
			kryptonPanel2.PerformLayout();
			((ISupportInitialize)cbObject).EndInit();
			((ISupportInitialize)kryptonHeaderGroup2.Panel).EndInit();
			kryptonHeaderGroup2.Panel.ResumeLayout(false);
			kryptonHeaderGroup2.Panel.PerformLayout();
			((ISupportInitialize)kryptonHeaderGroup2).EndInit();
			kryptonHeaderGroup2.ResumeLayout(false);
			((ISupportInitialize)kryptonHeaderGroup1.Panel).EndInit();
			kryptonHeaderGroup1.Panel.ResumeLayout(false);
			kryptonHeaderGroup1.Panel.PerformLayout();
			((ISupportInitialize)kryptonHeaderGroup1).EndInit();
			kryptonHeaderGroup1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
