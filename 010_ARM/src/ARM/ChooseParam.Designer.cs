namespace ARM
{
  partial class ChooseParam
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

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
      this.panButtons = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
      this.btnOk = new ComponentFactory.Krypton.Toolkit.KryptonButton();
      this.btnCancel = new ComponentFactory.Krypton.Toolkit.KryptonButton();
      this.dlg = new System.Windows.Forms.SaveFileDialog();
      this.panMain = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
      ((System.ComponentModel.ISupportInitialize)(this.panButtons)).BeginInit();
      this.panButtons.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.panMain)).BeginInit();
      this.SuspendLayout();
      // 
      // panButtons
      // 
      this.panButtons.Controls.Add(this.btnOk);
      this.panButtons.Controls.Add(this.btnCancel);
      this.panButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.panButtons.Location = new System.Drawing.Point(0, 156);
      this.panButtons.Name = "panButtons";
      this.panButtons.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
      this.panButtons.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
      this.panButtons.Size = new System.Drawing.Size(394, 40);
      this.panButtons.TabIndex = 1;
      // 
      // btnOk
      // 
      this.btnOk.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
      this.btnOk.Location = new System.Drawing.Point(102, 6);
      this.btnOk.Name = "btnOk";
      this.btnOk.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
      this.btnOk.Size = new System.Drawing.Size(90, 26);
      this.btnOk.TabIndex = 3;
      this.btnOk.Text = "Выбрать";
      this.btnOk.Values.ExtraText = "";
      this.btnOk.Values.Image = null;
      this.btnOk.Values.ImageStates.ImageCheckedNormal = null;
      this.btnOk.Values.ImageStates.ImageCheckedPressed = null;
      this.btnOk.Values.ImageStates.ImageCheckedTracking = null;
      this.btnOk.Values.Text = "Выбрать";
      this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
      this.btnCancel.Location = new System.Drawing.Point(198, 6);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
      this.btnCancel.Size = new System.Drawing.Size(90, 26);
      this.btnCancel.TabIndex = 2;
      this.btnCancel.Text = "Отмена";
      this.btnCancel.Values.ExtraText = "";
      this.btnCancel.Values.Image = null;
      this.btnCancel.Values.ImageStates.ImageCheckedNormal = null;
      this.btnCancel.Values.ImageStates.ImageCheckedPressed = null;
      this.btnCancel.Values.ImageStates.ImageCheckedTracking = null;
      this.btnCancel.Values.Text = "Отмена";
      this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
      // 
      // dlg
      // 
      this.dlg.DefaultExt = "rep";
      this.dlg.Filter = "fensaVel files|*.rep";
      this.dlg.Title = "Укажите файл для экспорта отчета";
      // 
      // panMain
      // 
      this.panMain.AutoScroll = true;
      this.panMain.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panMain.Location = new System.Drawing.Point(0, 0);
      this.panMain.Name = "panMain";
      this.panMain.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
      this.panMain.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
      this.panMain.Size = new System.Drawing.Size(394, 156);
      this.panMain.TabIndex = 2;
      // 
      // ChooseParam
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(394, 196);
      this.Controls.Add(this.panMain);
      this.Controls.Add(this.panButtons);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
      this.Name = "ChooseParam";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Выберите параметр для копирования точек учета";
      ((System.ComponentModel.ISupportInitialize)(this.panButtons)).EndInit();
      this.panButtons.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.panMain)).EndInit();
      this.ResumeLayout(false);

    }

    #endregion

    private ComponentFactory.Krypton.Toolkit.KryptonPanel panButtons;
    private ComponentFactory.Krypton.Toolkit.KryptonButton btnOk;
    private ComponentFactory.Krypton.Toolkit.KryptonButton btnCancel;
        private System.Windows.Forms.SaveFileDialog dlg;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panMain;
  }
}
