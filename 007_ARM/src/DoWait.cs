using System;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// The "please wait" window a long query shows: Busy shows it with its message and a running bar
    /// (Marquee) and runs the work it was given, NotBusy hides it again.
    /// </summary>
    public class DoWait : KryptonForm
    {
        public delegate void DoSomeWork(object param);

        public enum Style { Marquee, Blocks }

        private readonly DoSomeWork work;
        private readonly object param;
        private readonly ProgressBar bar = new ProgressBar { Dock = DockStyle.Bottom, Height = 18, MarqueeAnimationSpeed = 30 };

        /// <summary>The error the work ended with (the one given, until Busy runs it).</summary>
        public Exception Error { get; private set; }

        public DoWait(DoSomeWork work, object param, string message, Exception error = null)
        {
            this.work = work;
            this.param = param;
            Error = error;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            ControlBox = false;
            Size = new Size(300, 80);
            Text = message;
            Controls.Add(new KryptonLabel { Text = message, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, AutoSize = false });
            Controls.Add(bar);
            FormStyle = Style.Marquee;
        }

        public Style FormStyle
        {
            get { return bar.Style == ProgressBarStyle.Marquee ? Style.Marquee : Style.Blocks; }
            set { bar.Style = value == Style.Marquee ? ProgressBarStyle.Marquee : ProgressBarStyle.Blocks; }
        }

        public void Busy()
        {
            Cursor.Current = Cursors.WaitCursor;
            if (!Visible)
                Show(MainVar.mainForm);
            Refresh();
            if (work == null)
                return;
            try
            {
                work(param);
            }
            catch (Exception ex)
            {
                Error = ex;
            }
        }

        public void NotBusy()
        {
            Hide();
            Cursor.Current = Cursors.Default;
        }
    }
}
