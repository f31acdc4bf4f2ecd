/*
 * Shows an error dialog with a title, a short message and a collapsible detail pane. Init builds
 * the texts, adds a missing-rights note when the details mention "permission denied", then hides
 * the detail pane and shrinks the form by its height. btDetail toggles the pane, growing or
 * shrinking the form by the same amount, and reruns the resize handler so the layout follows.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace ARM {
  public partial class ErrForm : KryptonForm {
    /// <summary>
    /// Unlike the other constructors, this one skips Init, so the detail pane stays visible and
    /// empty.
    /// </summary>
    public ErrForm() {
      InitializeComponent();
      this.SetLang();
    }

    public ErrForm(string title, string errmsg, string detailmsg, bool showFullStack) {
      this.Init(title, errmsg, detailmsg, showFullStack);
    }

    public ErrForm(string title, string errmsg, string detailmsg) {
      this.Init(title, errmsg, detailmsg, true);
    }

    private void Init(string title, string errmsg, string detailmsg, bool showFullStack) {
      InitializeComponent();
      this.SetLang();
      this.Text = String.Concat((String.IsNullOrEmpty(AboutW.LangTitle) ? AppDomain.CurrentDomain.FriendlyName : AboutW.LangTitle), " : ", title);
      this.errMsg.Text = errmsg;

      // Добавление описания "нет прав" к сообщению об ошибке
      if(detailmsg != null && detailmsg.ToLower().Contains("permission denied"))
        this.errMsg.Text += " " + Properties.CommonResource.mNotEnoughRight;

      // The details start with the application name, product version and DB version, and end with
      // the current stack when showFullStack is true.
      detailmsg = String.Format("{0} v.{1} (DB v.{2})\r\n\r\n{3}\r\n{4}", (String.IsNullOrEmpty(AboutW.LangTitle) ? AppDomain.CurrentDomain.FriendlyName : AboutW.LangTitle), System.Windows.Forms.Application.ProductVersion, MainVar.DB_VERS, detailmsg, showFullStack ? "Full stack: " + Environment.NewLine + Environment.StackTrace : String.Empty);
      this.detailMsg.Text = detailmsg;
      this.detailMsg.Visible = false;
      // Shrinking here pairs with btDetail_Click, which adds the same height back when it shows
      // the pane.
      this.Height -= this.detailMsg.Height;
      this.btDetail.Visible = !String.IsNullOrEmpty(detailmsg);
    }

    private void SetLang() {
      btOk.Text = Properties.CommonResource.btApply2;
    }

    #region Events handling

    private void btDetail_Click(object sender, EventArgs e) {
      if(this.detailMsg.Visible) {
        this.detailMsg.Visible = false;
        this.Height -= this.detailMsg.Height;
      } else {
        this.Height += this.detailMsg.Height;
        this.detailMsg.Visible = true;
      }

      this.ErrForm_Resize(null, null);
    }

    private void btOk_Click(object sender, EventArgs e) {
      this.Close();
    }
    #endregion

    private void ErrForm_Resize(object sender, EventArgs e) {
      ErrPan.Height = panBtn.Top;
      // This centres btOk; with a 400-wide strip and a 110-wide button, Left = 200 - 55 = 145.
      btOk.Left = panBtn.Width / 2 - btOk.Width / 2;
    }

    private void ErrForm_Load(object sender, EventArgs e) {
      var scr = Screen.AllScreens[0];
      // This centres the form on Screen.AllScreens[0], whatever screen the owner is on.
      this.Location = new Point(scr.Bounds.Width / 2 - this.Width / 2, scr.Bounds.Height / 2 - this.Height / 2);
    }
  }
}
