using System.ComponentModel;
using System.Windows.Forms;

namespace ARM
{
	partial class addGroupFider
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(addGroupFider));
            this.kryptonPanel1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kryptonPanel19 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPageFiders = new System.Windows.Forms.TabPage();
            this.kryptonPanel4 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.tabPageGroups = new System.Windows.Forms.TabPage();
            this.kryptonPanel5 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.TreeGroups = new System.Windows.Forms.TreeView();
            this.hgrFidersSelect = new ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup();
            this.trfFinder = new ARM.Common.TreeFinder();
            this.sortBtn = new ARM.Common.SortButton();
            this.kryptonPanel3 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btOK = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btCancel = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.panDrSign = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.cbTypeCalc = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.hrgDr = new ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup();
            this.rbA_m = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.rbR_m = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.rbR_p = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.rbA_p = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.hgrSign = new ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup();
            this.rbM = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.rbP = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.Tree = new TreeControl();
            this.split = new System.Windows.Forms.Splitter();
            this.paramFilter = new ARM.Common.ParamFilter();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).BeginInit();
            this.kryptonPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel19)).BeginInit();
            this.kryptonPanel19.SuspendLayout();
            this.tabControl.SuspendLayout();
            this.tabPageFiders.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel4)).BeginInit();
            this.kryptonPanel4.SuspendLayout();
            this.tabPageGroups.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel5)).BeginInit();
            this.kryptonPanel5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.hgrFidersSelect)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hgrFidersSelect.Panel)).BeginInit();
            this.hgrFidersSelect.Panel.SuspendLayout();
            this.hgrFidersSelect.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel3)).BeginInit();
            this.kryptonPanel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panDrSign)).BeginInit();
            this.panDrSign.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbTypeCalc)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hrgDr)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hrgDr.Panel)).BeginInit();
            this.hrgDr.Panel.SuspendLayout();
            this.hrgDr.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.hgrSign)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hgrSign.Panel)).BeginInit();
            this.hgrSign.Panel.SuspendLayout();
            this.hgrSign.SuspendLayout();
            this.SuspendLayout();
            // 
            // kryptonPanel1
            // 
            this.kryptonPanel1.Controls.Add(this.kryptonPanel19);
            this.kryptonPanel1.Controls.Add(this.kryptonPanel3);
            this.kryptonPanel1.Controls.Add(this.panDrSign);
            this.kryptonPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel1.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel1.Name = "kryptonPanel1";
            this.kryptonPanel1.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.kryptonPanel1.Size = new System.Drawing.Size(384, 501);
            this.kryptonPanel1.TabIndex = 0;
            // 
            // kryptonPanel19
            // 
            this.kryptonPanel19.Controls.Add(this.tabControl);
            this.kryptonPanel19.Controls.Add(this.split);
            this.kryptonPanel19.Controls.Add(this.paramFilter);
            this.kryptonPanel19.Controls.Add(this.hgrFidersSelect);
            this.kryptonPanel19.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel19.Location = new System.Drawing.Point(0, 87);
            this.kryptonPanel19.Name = "kryptonPanel19";
            this.kryptonPanel19.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.FormMain;
            this.kryptonPanel19.Size = new System.Drawing.Size(384, 373);
            this.kryptonPanel19.TabIndex = 18;
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPageFiders);
            this.tabControl.Controls.Add(this.tabPageGroups);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 51);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(384, 322);
            this.tabControl.TabIndex = 39;
            this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
            // 
            // tabPageFiders
            // 
            this.tabPageFiders.Controls.Add(this.kryptonPanel4);
            this.tabPageFiders.Location = new System.Drawing.Point(4, 22);
            this.tabPageFiders.Name = "tabPageFiders";
            this.tabPageFiders.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageFiders.Size = new System.Drawing.Size(376, 296);
            this.tabPageFiders.TabIndex = 0;
            this.tabPageFiders.Text = "Точки учета";
            this.tabPageFiders.UseVisualStyleBackColor = true;
            // 
            // kryptonPanel4
            // 
            this.kryptonPanel4.Controls.Add(this.Tree);
            this.kryptonPanel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel4.Location = new System.Drawing.Point(3, 3);
            this.kryptonPanel4.Name = "kryptonPanel4";
            this.kryptonPanel4.Size = new System.Drawing.Size(370, 290);
            this.kryptonPanel4.TabIndex = 0;
            // 
            // tabPageGroups
            // 
            this.tabPageGroups.Controls.Add(this.kryptonPanel5);
            this.tabPageGroups.Location = new System.Drawing.Point(4, 22);
            this.tabPageGroups.Name = "tabPageGroups";
            this.tabPageGroups.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageGroups.Size = new System.Drawing.Size(376, 322);
            this.tabPageGroups.TabIndex = 1;
            this.tabPageGroups.Text = "Группы";
            this.tabPageGroups.UseVisualStyleBackColor = true;
            // 
            // kryptonPanel5
            // 
            this.kryptonPanel5.Controls.Add(this.TreeGroups);
            this.kryptonPanel5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel5.Location = new System.Drawing.Point(3, 3);
            this.kryptonPanel5.Name = "kryptonPanel5";
            this.kryptonPanel5.Size = new System.Drawing.Size(370, 316);
            this.kryptonPanel5.TabIndex = 1;
            // 
            // TreeGroups
            // 
            this.TreeGroups.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TreeGroups.HideSelection = false;
            this.TreeGroups.Indent = 27;
            this.TreeGroups.Location = new System.Drawing.Point(0, 0);
            this.TreeGroups.Name = "TreeGroups";
            this.TreeGroups.Size = new System.Drawing.Size(370, 316);
            this.TreeGroups.TabIndex = 10;
            // 
            // hgrFidersSelect
            // 
            this.hgrFidersSelect.AutoSize = true;
            this.hgrFidersSelect.Dock = System.Windows.Forms.DockStyle.Top;
            this.hgrFidersSelect.GroupBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.hgrFidersSelect.HeaderVisiblePrimary = false;
            this.hgrFidersSelect.HeaderVisibleSecondary = false;
            this.hgrFidersSelect.Location = new System.Drawing.Point(0, 0);
            this.hgrFidersSelect.Margin = new System.Windows.Forms.Padding(0);
            this.hgrFidersSelect.Name = "hgrFidersSelect";
            // 
            // hgrFidersSelect.Panel
            // 
            this.hgrFidersSelect.Panel.Controls.Add(this.trfFinder);
            this.hgrFidersSelect.Panel.Controls.Add(this.sortBtn);
            this.hgrFidersSelect.Size = new System.Drawing.Size(384, 25);
            this.hgrFidersSelect.TabIndex = 38;
            this.hgrFidersSelect.ValuesPrimary.Heading = " ";
            this.hgrFidersSelect.ValuesSecondary.Heading = " ";
            // 
            // trfFinder
            // 
            this.trfFinder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.trfFinder.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.trfFinder.Collapsed = true;
            this.trfFinder.Location = new System.Drawing.Point(-1, -1);
            this.trfFinder.Name = "trfFinder";
            this.trfFinder.Size = new System.Drawing.Size(358, 23);
            this.trfFinder.TabIndex = 31;
            // 
            // sortBtn
            // 
            this.sortBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.sortBtn.Location = new System.Drawing.Point(357, 0);
            this.sortBtn.Margin = new System.Windows.Forms.Padding(0);
            this.sortBtn.Name = "sortBtn";
            this.sortBtn.Size = new System.Drawing.Size(26, 22);
            this.sortBtn.SortOrder = ARM.TreeSortOrder.Number;
            this.sortBtn.TabIndex = 30;
            this.sortBtn.BtnSortClickEvent += new System.EventHandler(this.sortBtn_BtnSortClickEvent);
            // 
            // kryptonPanel3
            // 
            this.kryptonPanel3.Controls.Add(this.btOK);
            this.kryptonPanel3.Controls.Add(this.btCancel);
            this.kryptonPanel3.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.kryptonPanel3.Location = new System.Drawing.Point(0, 460);
            this.kryptonPanel3.Name = "kryptonPanel3";
            this.kryptonPanel3.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.FormMain;
            this.kryptonPanel3.Size = new System.Drawing.Size(384, 41);
            this.kryptonPanel3.TabIndex = 5;
            // 
            // btOK
            // 
            this.btOK.Location = new System.Drawing.Point(74, 8);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(99, 25);
            this.btOK.TabIndex = 2;
            this.btOK.Values.Image = ((System.Drawing.Image)(resources.GetObject("btOK.Values.Image")));
            this.btOK.Values.Text = "Добавить";
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // btCancel
            // 
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(202, 8);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(99, 25);
            this.btCancel.TabIndex = 1;
            this.btCancel.Values.Image = ((System.Drawing.Image)(resources.GetObject("btCancel.Values.Image")));
            this.btCancel.Values.Text = "Отмена";
            this.btCancel.Click += new System.EventHandler(this.btClose_Click);
            // 
            // panDrSign
            // 
            this.panDrSign.Controls.Add(this.cbTypeCalc);
            this.panDrSign.Controls.Add(this.hrgDr);
            this.panDrSign.Controls.Add(this.hgrSign);
            this.panDrSign.Dock = System.Windows.Forms.DockStyle.Top;
            this.panDrSign.Location = new System.Drawing.Point(0, 0);
            this.panDrSign.Name = "panDrSign";
            this.panDrSign.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.FormMain;
            this.panDrSign.Size = new System.Drawing.Size(384, 87);
            this.panDrSign.TabIndex = 0;
            // 
            // cbTypeCalc
            // 
            this.cbTypeCalc.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTypeCalc.DropDownWidth = 177;
            this.cbTypeCalc.Location = new System.Drawing.Point(63, 6);
            this.cbTypeCalc.Name = "cbTypeCalc";
            this.cbTypeCalc.Size = new System.Drawing.Size(177, 21);
            this.cbTypeCalc.TabIndex = 7;
            // 
            // hrgDr
            // 
            this.hrgDr.HeaderStylePrimary = ComponentFactory.Krypton.Toolkit.HeaderStyle.Secondary;
            this.hrgDr.HeaderVisibleSecondary = false;
            this.hrgDr.Location = new System.Drawing.Point(63, 31);
            this.hrgDr.Name = "hrgDr";
            // 
            // hrgDr.Panel
            // 
            this.hrgDr.Panel.Controls.Add(this.rbA_m);
            this.hrgDr.Panel.Controls.Add(this.rbR_m);
            this.hrgDr.Panel.Controls.Add(this.rbR_p);
            this.hrgDr.Panel.Controls.Add(this.rbA_p);
            this.hrgDr.Size = new System.Drawing.Size(177, 49);
            this.hrgDr.TabIndex = 6;
            this.hrgDr.ValuesPrimary.Heading = "Направление";
            this.hrgDr.ValuesPrimary.Image = ((System.Drawing.Image)(resources.GetObject("hrgDr.ValuesPrimary.Image")));
            // 
            // rbA_m
            // 
            this.rbA_m.Location = new System.Drawing.Point(48, 3);
            this.rbA_m.Name = "rbA_m";
            this.rbA_m.Size = new System.Drawing.Size(35, 20);
            this.rbA_m.TabIndex = 3;
            this.rbA_m.Values.Text = "A-";
            // 
            // rbR_m
            // 
            this.rbR_m.Location = new System.Drawing.Point(133, 3);
            this.rbR_m.Name = "rbR_m";
            this.rbR_m.Size = new System.Drawing.Size(35, 20);
            this.rbR_m.TabIndex = 2;
            this.rbR_m.Values.Text = "R-";
            // 
            // rbR_p
            // 
            this.rbR_p.Location = new System.Drawing.Point(89, 3);
            this.rbR_p.Name = "rbR_p";
            this.rbR_p.Size = new System.Drawing.Size(38, 20);
            this.rbR_p.TabIndex = 1;
            this.rbR_p.Values.Text = "R+";
            // 
            // rbA_p
            // 
            this.rbA_p.Checked = true;
            this.rbA_p.Location = new System.Drawing.Point(3, 3);
            this.rbA_p.Name = "rbA_p";
            this.rbA_p.Size = new System.Drawing.Size(39, 20);
            this.rbA_p.TabIndex = 0;
            this.rbA_p.Values.Text = "A+";
            // 
            // hgrSign
            // 
            this.hgrSign.HeaderStylePrimary = ComponentFactory.Krypton.Toolkit.HeaderStyle.Secondary;
            this.hgrSign.HeaderVisibleSecondary = false;
            this.hgrSign.Location = new System.Drawing.Point(246, 6);
            this.hgrSign.Name = "hgrSign";
            // 
            // hgrSign.Panel
            // 
            this.hgrSign.Panel.Controls.Add(this.rbM);
            this.hgrSign.Panel.Controls.Add(this.rbP);
            this.hgrSign.Size = new System.Drawing.Size(77, 75);
            this.hgrSign.TabIndex = 5;
            this.hgrSign.ValuesPrimary.Heading = "Знак";
            this.hgrSign.ValuesPrimary.Image = ((System.Drawing.Image)(resources.GetObject("hgrSign.ValuesPrimary.Image")));
            // 
            // rbM
            // 
            this.rbM.Location = new System.Drawing.Point(12, 28);
            this.rbM.Name = "rbM";
            this.rbM.Size = new System.Drawing.Size(37, 20);
            this.rbM.TabIndex = 1;
            this.rbM.Values.Text = "\"-\"";
            // 
            // rbP
            // 
            this.rbP.Checked = true;
            this.rbP.Location = new System.Drawing.Point(12, 3);
            this.rbP.Name = "rbP";
            this.rbP.Size = new System.Drawing.Size(41, 20);
            this.rbP.TabIndex = 0;
            this.rbP.Values.Text = "\"+\"";
            // 
            // Tree
            // 
            this.Tree.AllowNodeDragDrop = false;
            this.Tree.BackColor = System.Drawing.Color.Transparent;
            this.Tree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Tree.Location = new System.Drawing.Point(0, 0);
            this.Tree.Name = "Tree";
            this.Tree.SelectedNode = null;
            this.Tree.SelectType = TreeControl.eSelectType.None;
            this.Tree.Size = new System.Drawing.Size(370, 290);
            this.Tree.sortBtn = null;
            this.Tree.TabIndex = 48;
            this.Tree.TreeDM = null;
            this.Tree.Type = ARM.TreeControl.eTreeType.ConfTree;
            // 
            // split
            // 
            this.split.Dock = System.Windows.Forms.DockStyle.Top;
            this.split.Location = new System.Drawing.Point(0, 49);
            this.split.Name = "split";
            this.split.Size = new System.Drawing.Size(384, 2);
            this.split.TabIndex = 48;
            this.split.TabStop = false;
            // 
            // paramFilter
            // 
            this.paramFilter.BackColor = System.Drawing.Color.Transparent;
            this.paramFilter.Collapsed = true;
            this.paramFilter.Dock = System.Windows.Forms.DockStyle.Top;
            this.paramFilter.Location = new System.Drawing.Point(0, 25);
            this.paramFilter.Name = "paramFilter";
            this.paramFilter.ShowSortButton = true;
            this.paramFilter.Size = new System.Drawing.Size(384, 24);
            this.paramFilter.TabIndex = 47;
            // 
            // addGroupFider
            // 
            this.AcceptButton = this.btOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(384, 501);
            this.Controls.Add(this.kryptonPanel1);
            this.Icon = ARM.Properties.Resources.ConfIcon;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "addGroupFider";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Добавление элементов в группу";
            this.Load += new System.EventHandler(this.addGroupFider_Load);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).EndInit();
            this.kryptonPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel19)).EndInit();
            this.kryptonPanel19.ResumeLayout(false);
            this.kryptonPanel19.PerformLayout();
            this.tabControl.ResumeLayout(false);
            this.tabPageFiders.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel4)).EndInit();
            this.kryptonPanel4.ResumeLayout(false);
            this.tabPageGroups.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel5)).EndInit();
            this.kryptonPanel5.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.hgrFidersSelect.Panel)).EndInit();
            this.hgrFidersSelect.Panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.hgrFidersSelect)).EndInit();
            this.hgrFidersSelect.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel3)).EndInit();
            this.kryptonPanel3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panDrSign)).EndInit();
            this.panDrSign.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cbTypeCalc)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hrgDr.Panel)).EndInit();
            this.hrgDr.Panel.ResumeLayout(false);
            this.hrgDr.Panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.hrgDr)).EndInit();
            this.hrgDr.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.hgrSign.Panel)).EndInit();
            this.hgrSign.Panel.ResumeLayout(false);
            this.hgrSign.Panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.hgrSign)).EndInit();
            this.hgrSign.ResumeLayout(false);
            this.ResumeLayout(false);

		}

		#endregion

		private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel1;
		private ComponentFactory.Krypton.Toolkit.KryptonPanel panDrSign;
		private ComponentFactory.Krypton.Toolkit.KryptonButton btOK;
		private ComponentFactory.Krypton.Toolkit.KryptonButton btCancel;
		private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel3;
		private ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup hrgDr;
		private ComponentFactory.Krypton.Toolkit.KryptonRadioButton rbR_m;
		private ComponentFactory.Krypton.Toolkit.KryptonRadioButton rbR_p;
		private ComponentFactory.Krypton.Toolkit.KryptonRadioButton rbA_p;
		private ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup hgrSign;

		private ComponentFactory.Krypton.Toolkit.KryptonRadioButton rbP;
		private ComponentFactory.Krypton.Toolkit.KryptonRadioButton rbM;

		private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel19;
		private ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup hgrFidersSelect;
		private ComponentFactory.Krypton.Toolkit.KryptonRadioButton rbA_m;
		private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbTypeCalc;
		private ARM.Common.TreeFinder trfFinder;
		private ARM.Common.SortButton sortBtn;
		private TabControl tabControl;
		private TabPage tabPageFiders;
		private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel4;
		private TabPage tabPageGroups;
		private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel5;
		private TreeView TreeGroups;
		public TreeControl Tree;
		private Splitter split;
		private Common.ParamFilter paramFilter;
	}
}
