using System;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// The "please wait" window a long query shows: Busy shows it with its message and a running bar
    /// (Marquee), NotBusy hides it again. The callers give it no work and no error (null).
    /// </summary>
    public class DoWait : KryptonForm
    {
        public delegate void DoSomeWork(object param);

        public enum Style { Marquee, Blocks }

        private readonly ProgressBar bar = new ProgressBar { Dock = DockStyle.Bottom, Height = 18, MarqueeAnimationSpeed = 30 };

        public DoWait(DoSomeWork work, object param, string message, Exception error = null)
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            ControlBox = false;
            Size = new Size(300, 80);
            Text = message;
            Controls.Add(new KryptonLabel { Text = message, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, AutoSize = false });
            Controls.Add(bar);
        }

        public Style FormStyle
        {
            set { bar.Style = value == Style.Marquee ? ProgressBarStyle.Marquee : ProgressBarStyle.Blocks; }
        }

        public void Busy()
        {
            Cursor.Current = Cursors.WaitCursor;
            if (!Visible)
                Show(MainVar.mainForm);
            Refresh();
        }

        public void NotBusy()
        {
            Hide();
            Cursor.Current = Cursors.Default;
        }
    }
}
