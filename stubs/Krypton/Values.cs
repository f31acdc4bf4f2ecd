// Stands in for the Krypton Toolkit (ComponentFactory.Krypton.Toolkit): the Values objects
// (Text, ExtraText, Image, Heading, ...) mapped onto the WinForms control they belong to, and the button
// specs (small header/page buttons) shown as glyph buttons.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    /// <summary>Values of a control's content. Text and Heading are the control's Text; Image is the
    /// control's Image where it has one.</summary>
    public class ContentValues
    {
        private readonly Control owner;
        private string extraText = "";
        private Image image;
        internal ContentValues(Control owner) { this.owner = owner; }

        public string Text { get { return owner.Text; } set { owner.Text = value; } }
        public string Heading { get { return owner.Text; } set { owner.Text = value; } }
        public string Description { get; set; } = "";
        public string ExtraText { get { return extraText; } set { extraText = value ?? ""; Changed(); } }
        public Color ImageTransparentColor { get; set; } = Color.Empty;
        public ImageStates ImageStates { get; } = new ImageStates();

        public Image Image
        {
            get { return image; }
            set
            {
                image = value;
                if (owner is ButtonBase b) b.Image = value;
                else if (owner is Label l) l.Image = value;
                Changed();
            }
        }

        private void Changed()
        {
            if (owner is KryptonLabel l) l.ContentChanged();
        }
    }

    /// <summary>Images for the checked/pressed states of a button; kept, the plain button shows Image.</summary>
    public class ImageStates
    {
        public Image ImageNormal { get; set; }
        public Image ImageCheckedNormal { get; set; }
        public Image ImageCheckedPressed { get; set; }
        public Image ImageCheckedTracking { get; set; }
    }

    /// <summary>A small button in a header or on a navigator page.</summary>
    public abstract class ButtonSpec
    {
        private PaletteButtonSpecStyle type;
        internal event EventHandler Changed;
        public event EventHandler Click;

        public PaletteButtonSpecStyle Type { get { return type; } set { type = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public string UniqueName { get; set; } = Guid.NewGuid().ToString();
        public object Owner { get; internal set; }

        internal void PerformClick() { Click?.Invoke(this, EventArgs.Empty); }
    }

    public class ButtonSpecAny : ButtonSpec { }

    public class ButtonSpecHeaderGroup : ButtonSpecAny { }

    public class ButtonSpecCollection<T> : Collection<T> where T : ButtonSpec
    {
        private readonly Control owner;
        private readonly Action changed;
        internal ButtonSpecCollection(Control owner, Action changed) { this.owner = owner; this.changed = changed; }

        public void AddRange(T[] specs) { foreach (T s in specs) Add(s); }

        protected override void InsertItem(int index, T item) { item.Owner = owner; base.InsertItem(index, item); changed(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); changed(); }
        protected override void ClearItems() { base.ClearItems(); changed(); }
    }

    /// <summary>Draws a button spec as a flat glyph button (arrow or cross) and raises its Click.</summary>
    internal class ButtonSpecView : Control
    {
        internal readonly ButtonSpec Spec;
        private readonly Action<ButtonSpec> clicking;

        internal ButtonSpecView(ButtonSpec spec, Action<ButtonSpec> clicking)
        {
            Spec = spec;
            this.clicking = clicking;
            Size = new Size(18, 18);
            Cursor = Cursors.Hand;
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
            spec.Changed += (s, e) => Invalidate();
        }

        protected override void OnClick(EventArgs e) { base.OnClick(e); clicking?.Invoke(Spec); Spec.PerformClick(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            int w = Width, h = Height;
            using (var brush = new SolidBrush(ForeColor))
            using (var pen = new Pen(ForeColor, 2))
            {
                switch (Spec.Type)
                {
                    case PaletteButtonSpecStyle.ArrowUp:
                        g.FillPolygon(brush, new[] { new Point(w / 4, h * 2 / 3), new Point(w * 3 / 4, h * 2 / 3), new Point(w / 2, h / 3) });
                        break;
                    case PaletteButtonSpecStyle.ArrowDown:
                        g.FillPolygon(brush, new[] { new Point(w / 4, h / 3), new Point(w * 3 / 4, h / 3), new Point(w / 2, h * 2 / 3) });
                        break;
                    default:
                        g.DrawLine(pen, w / 4, h / 4, w * 3 / 4, h * 3 / 4);
                        g.DrawLine(pen, w * 3 / 4, h / 4, w / 4, h * 3 / 4);
                        break;
                }
            }
        }

        /// <summary>Replaces the views in <paramref name="host"/> by one per spec, laid right to left from
        /// the host's right edge; <paramref name="clicking"/> runs before a spec's Click.</summary>
        internal static void Show(Control host, IEnumerable<ButtonSpec> specs, Action<ButtonSpec> clicking = null)
        {
            for (int i = host.Controls.Count - 1; i >= 0; i--)
                if (host.Controls[i] is ButtonSpecView old) { host.Controls.RemoveAt(i); old.Dispose(); }
            int right = host.ClientSize.Width - 2;
            foreach (ButtonSpec s in specs)
            {
                var v = new ButtonSpecView(s, clicking) { Anchor = AnchorStyles.Top | AnchorStyles.Right };
                right -= v.Width;
                v.Location = new Point(right, Math.Max(0, (host.ClientSize.Height - v.Height) / 2));
                host.Controls.Add(v);
                v.BringToFront();
            }
        }
    }
}
