/*
 * Drives the feeder form's EIC code hint and its NEK In/Out radio-button pairs. Entering the EIC
 * box shows an error hint when MainVar.IsEICCodeOK rejects the text, and leaving the box hides it
 * again. Each NEK handler sets the Out buttons opposite to the In buttons, or the reverse.
 */
using ComponentFactory.Krypton.Toolkit;
using System;
using System.Windows.Forms;

namespace ARM
{
    public partial class addFider : KryptonForm
    {      
        private void edEICCode_Leave(object sender, EventArgs e)
        {
            tt.Hide(edEICCode);
        }

        private void edEICCode_Enter(object sender, EventArgs e)
        {
            if (!MainVar.IsEICCodeOK(edEICCode.Text))
                ShowEICCodeErrorHint();
        }

        private void rbtNEKApIn_CheckedChanged(object sender, EventArgs e)
        {
            // ApOut's handler is unhooked while ApOut is set here, so it cannot fire and re-enter
            // this handler; AmOut likewise follows AmIn.
            rbtNEKApOut.CheckedChanged -= rbtNEKApOut_CheckedChanged;
            rbtNEKApOut.Checked = !rbtNEKApIn.Checked;
            rbtNEKAmOut.Checked = !rbtNEKAmIn.Checked;
            rbtNEKApOut.CheckedChanged += rbtNEKApOut_CheckedChanged;
        }

        private void rbtNEKApOut_CheckedChanged(object sender, EventArgs e)
        {
            // This mirrors the In handler: ApIn's handler is detached during the update and
            // reattached afterwards.
            rbtNEKApIn.CheckedChanged -= rbtNEKApIn_CheckedChanged;
            rbtNEKApIn.Checked = !rbtNEKApOut.Checked;
            rbtNEKAmIn.Checked = !rbtNEKAmOut.Checked;
            rbtNEKApIn.CheckedChanged += rbtNEKApIn_CheckedChanged;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
