/*
 * Two Krypton control subclasses stop the mouse wheel from changing their value. When a handle is
 * created, each attaches a MouseWheel handler to its inner Windows Forms controls, and that
 * handler marks the wheel event as handled.
 */
using System;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// KryptonNumericUpDown khong phan ung khi scroll chuot
    /// </summary>
    public class KryptonNumericUpDownNoScroll : KryptonNumericUpDown
    {
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Chan MouseWheel tren cac control ben trong
            foreach (Control ctrl in Controls)
            {
                // Only direct children get the handler, so controls nested deeper still react to
                // the wheel.
                ctrl.MouseWheel += Ctrl_MouseWheel;
            }
        }

        private void Ctrl_MouseWheel(object sender, MouseEventArgs e)
        {
            HandledMouseEventArgs handled = e as HandledMouseEventArgs;
            // Wheel arguments of any other type cannot be marked handled and are left as they are.
            if (handled != null)
            {
                handled.Handled = true;
            }
        }
    }

    /// <summary>
    /// KryptonComboBox khong phan ung khi scroll chuot
    /// </summary>
    public class KryptonComboBoxNoScroll : KryptonComboBox
    {
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Tim ComboBox ben trong va chan MouseWheel
            ComboBox inner = FindInnerComboBox(this);
            // If no inner ComboBox exists, the wheel is not blocked.
            if (inner != null)
            {
                inner.MouseWheel += InnerCombo_MouseWheel;
            }
        }

        private ComboBox FindInnerComboBox(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                // Depth-first search: a direct child is checked before its descendants, and the
                // first match wins.
                if (c is ComboBox cb) return cb;
                var found = FindInnerComboBox(c);
                if (found != null) return found;
            }
            return null;
        }

        private void InnerCombo_MouseWheel(object sender, MouseEventArgs e)
        {
            HandledMouseEventArgs handled = e as HandledMouseEventArgs;
            if (handled != null)
            {
                handled.Handled = true;
            }
        }
    }
}
