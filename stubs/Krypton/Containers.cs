// Stands in for the Krypton Toolkit (ComponentFactory.Krypton.Toolkit): its containers (panel, group,
// group box, header, header group, split container) built from WinForms panels, group boxes, labels
// and a splitter.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public class KryptonPanel : Panel, ISupportInitialize
    {
        public KryptonPanel() { StateCommon = new PaletteState(this); StateNormal = new PaletteState(this); }
        public PaletteBackStyle PanelBackStyle { get; set; } = PaletteBackStyle.PanelClient;
        public PaletteMode PaletteMode { get; set; } = PaletteMode.Global;
        public PaletteState StateCommon { get; }
        public PaletteState StateNormal { get; }
        public PaletteState StateDisabled { get; } = new PaletteState(null);
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>A bordered group whose content goes into <see cref="Panel"/>.</summary>
    public class KryptonGroup : Panel, ISupportInitialize
    {
        public KryptonGroup()
        {
            BorderStyle = BorderStyle.FixedSingle;
            Panel = new KryptonPanel { Dock = DockStyle.Fill };
            Controls.Add(Panel);
        }
        public KryptonPanel Panel { get; }
        public PaletteBackStyle GroupBackStyle { get; set; }
        public PaletteBorderStyle GroupBorderStyle { get; set; }
        public PaletteMode PaletteMode { get; set; } = PaletteMode.Global;
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>A group box whose caption is Values.Heading and whose content goes into <see cref="Panel"/>.</summary>
    public class KryptonGroupBox : GroupBox, ISupportInitialize
    {
        public KryptonGroupBox()
        {
            Values = new ContentValues(this);
            Panel = new KryptonPanel { Dock = DockStyle.Fill };
            Controls.Add(Panel);
        }
        public KryptonPanel Panel { get; }
        public ContentValues Values { get; }
        public LabelStyle CaptionStyle { get; set; } = LabelStyle.GroupBoxCaption;
        public PaletteBackStyle GroupBackStyle { get; set; }
        public PaletteBorderStyle GroupBorderStyle { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>A heading bar: Values.Heading and Values.Image in bold on a tinted background.</summary>
    public class KryptonHeader : KryptonLabel
    {
        private HeaderStyle headerStyle;
        public KryptonHeader()
        {
            AutoSize = false;
            Height = 24;
            Padding = new Padding(3, 0, 3, 0);
            BackColor = Color.FromArgb(191, 219, 255);
            ForeColor = Color.FromArgb(21, 66, 139);
            Font = new Font(Font, FontStyle.Bold);
        }
        public HeaderStyle HeaderStyle
        {
            get { return headerStyle; }
            set { headerStyle = value; Font = new Font(Font, value == HeaderStyle.Secondary ? FontStyle.Regular : FontStyle.Bold); }
        }
    }

    /// <summary>A primary header on top, a secondary one at the bottom and the content in <see cref="Panel"/>;
    /// the arrow button specs collapse it to its headers.</summary>
    public class KryptonHeaderGroup : Panel, ISupportInitialize
    {
        private readonly KryptonHeader primary, secondary;
        private bool collapsed, initializing;
        private int expandedHeight;
        public event EventHandler CollapsedChanged;

        public KryptonHeaderGroup()
        {
            BorderStyle = BorderStyle.FixedSingle;
            Panel = new KryptonPanel { Dock = DockStyle.Fill };
            primary = new KryptonHeader { Dock = DockStyle.Top };
            secondary = new KryptonHeader { Dock = DockStyle.Bottom, HeaderStyle = HeaderStyle.Secondary, Height = 20 };
            Controls.Add(Panel);
            Controls.Add(primary);
            Controls.Add(secondary);
            StateNormal = new PaletteState(this) { HeaderPrimary = new PaletteState(primary) };
            ButtonSpecs = new ButtonSpecCollection<ButtonSpecHeaderGroup>(this,
                () => ButtonSpecView.Show(primary, ButtonSpecs.Cast<ButtonSpec>(), SpecClicking));
        }

        public KryptonPanel Panel { get; }
        /// <summary>The primary heading.</summary>
        public override string Text { get { return primary?.Values.Heading ?? ""; } set { if (primary != null) primary.Values.Heading = value; } }
        public ContentValues ValuesPrimary { get { return primary.Values; } }
        public ContentValues ValuesSecondary { get { return secondary.Values; } }
        public ButtonSpecCollection<ButtonSpecHeaderGroup> ButtonSpecs { get; }
        public PaletteState StateNormal { get; }
        public PaletteBackStyle GroupBackStyle { get; set; }
        public HeaderStyle HeaderStylePrimary { get { return primary.HeaderStyle; } set { primary.HeaderStyle = value; } }
        public bool HeaderVisiblePrimary { get { return primary.Visible; } set { primary.Visible = value; } }
        public bool HeaderVisibleSecondary { get { return secondary.Visible; } set { secondary.Visible = value; } }

        public bool Collapsed
        {
            get { return collapsed; }
            set
            {
                if (collapsed == value) return;
                collapsed = value;
                Panel.Visible = !value;
                if (!initializing) ApplyCollapse();
                CollapsedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void ApplyCollapse()
        {
            if (Dock == DockStyle.Fill || Dock == DockStyle.Left || Dock == DockStyle.Right) return;
            if (collapsed)
            {
                expandedHeight = Height;
                Height = (primary.Visible ? primary.Height : 0) + (secondary.Visible ? secondary.Height : 0) + (Height - ClientSize.Height);
            }
            else if (expandedHeight > 0) Height = expandedHeight;
        }

        private void SpecClicking(ButtonSpec spec)
        {
            if (spec.Type == PaletteButtonSpecStyle.ArrowUp || spec.Type == PaletteButtonSpecStyle.ArrowDown)
            {
                Collapsed = !Collapsed;
                // The arrow points where the section will go on the next click.
                spec.Type = Collapsed ? PaletteButtonSpecStyle.ArrowDown : PaletteButtonSpecStyle.ArrowUp;
            }
        }

        public void BeginInit() { initializing = true; }
        public void EndInit() { initializing = false; if (collapsed) ApplyCollapse(); }
    }

    /// <summary>Two panels with a movable splitter between them (side by side when Orientation is
    /// Vertical, one above the other when Horizontal).</summary>
    public class KryptonSplitContainer : ContainerControl, ISupportInitialize
    {
        private readonly Splitter splitter;
        private Orientation orientation = Orientation.Vertical;
        private bool panel1Collapsed, panel2Collapsed;
        private Size lastSize;

        public KryptonSplitContainer()
        {
            Panel1 = new KryptonPanel();
            Panel2 = new KryptonPanel { Dock = DockStyle.Fill };
            splitter = new Splitter { Width = 5 };
            splitter.SplitterMoved += (s, e) => SplitterMoved?.Invoke(this, e);
            Controls.Add(Panel2);
            Controls.Add(splitter);
            Controls.Add(Panel1);
            Size = new Size(150, 100);
            lastSize = Size;
            Panel1.Width = 72;
            Arrange();
        }

        public event SplitterEventHandler SplitterMoved;

        public KryptonPanel Panel1 { get; }
        public KryptonPanel Panel2 { get; }
        public FixedPanel FixedPanel { get; set; }
        public SeparatorStyle SeparatorStyle { get; set; }
        public PaletteBackStyle ContainerBackStyle { get; set; }
        public PaletteMode PaletteMode { get; set; } = PaletteMode.Global;
        public int Panel1MinSize { get { return splitter.MinSize; } set { splitter.MinSize = value; } }
        public int Panel2MinSize { get { return splitter.MinExtra; } set { splitter.MinExtra = value; } }
        public bool IsSplitterFixed { get { return !splitter.Enabled; } set { splitter.Enabled = !value; } }

        public Orientation Orientation
        {
            get { return orientation; }
            set { int d = SplitterDistance; int w = SplitterWidth; orientation = value; Arrange(); SplitterWidth = w; SplitterDistance = d; }
        }

        public int SplitterDistance
        {
            get { return orientation == Orientation.Vertical ? Panel1.Width : Panel1.Height; }
            set
            {
                int max = (orientation == Orientation.Vertical ? Width : Height) - SplitterWidth - Panel2MinSize;
                value = Math.Max(0, Math.Min(value, max));
                if (orientation == Orientation.Vertical) Panel1.Width = value; else Panel1.Height = value;
            }
        }

        public int SplitterWidth
        {
            get { return orientation == Orientation.Vertical ? splitter.Width : splitter.Height; }
            set { if (orientation == Orientation.Vertical) splitter.Width = value; else splitter.Height = value; }
        }

        public bool Panel1Collapsed { get { return panel1Collapsed; } set { panel1Collapsed = value; Arrange(); } }
        public bool Panel2Collapsed { get { return panel2Collapsed; } set { panel2Collapsed = value; Arrange(); } }

        private void Arrange()
        {
            DockStyle side = orientation == Orientation.Vertical ? DockStyle.Left : DockStyle.Top;
            splitter.Dock = side;
            Panel1.Dock = panel2Collapsed ? DockStyle.Fill : side;
            Panel1.Visible = !panel1Collapsed;
            Panel2.Visible = !panel2Collapsed || panel1Collapsed;
            splitter.Visible = !panel1Collapsed && !panel2Collapsed;
        }

        /// <summary>Keeps the fixed panel's size, or the split ratio when neither panel is fixed.</summary>
        protected override void OnResize(EventArgs e)
        {
            bool vertical = orientation == Orientation.Vertical;
            int before = vertical ? lastSize.Width : lastSize.Height, now = vertical ? Width : Height;
            if (before > 0 && now > 0 && before != now && !panel1Collapsed && !panel2Collapsed)
            {
                if (FixedPanel == FixedPanel.Panel2) SplitterDistance = Math.Max(0, SplitterDistance + now - before);
                else if (FixedPanel == FixedPanel.None) SplitterDistance = SplitterDistance * now / before;
            }
            lastSize = Size;
            base.OnResize(e);
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
