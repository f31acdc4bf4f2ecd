// Stands in for the Krypton Toolkit (ComponentFactory.Krypton.Toolkit): the palette state objects
// (StateCommon, StateNormal, ...) that the Designers fill. They keep what is set; the states that hold for
// the control's normal look pass back colour, text colour, font and text alignment on to the control.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public class PaletteBack
    {
        private readonly Action<Color> apply;
        private Color color1 = Color.Empty;
        internal PaletteBack(Action<Color> apply) { this.apply = apply; }
        /// <summary>
        /// An empty colour is stored but not passed on, so the control keeps its last colour; in
        /// Krypton an empty colour means the value is inherited again.
        /// </summary>
        public Color Color1 { get { return color1; } set { color1 = value; if (apply != null && !value.IsEmpty) apply(value); } }
        public Color Color2 { get; set; } = Color.Empty;
        public Image Image { get; set; }
        public PaletteImageStyle ImageStyle { get; set; } = PaletteImageStyle.Inherit;
    }

    /// <summary>
    /// Border colours, width and DrawBorders are kept only: made with no owner, nothing reaches the
    /// control and no border is drawn.
    /// </summary>
    public class PaletteBorder : PaletteBack
    {
        internal PaletteBorder() : base(null) { }
        public PaletteDrawBorders DrawBorders { get; set; } = PaletteDrawBorders.Inherit;
        public int Width { get; set; } = -1;
    }

    public class PaletteText
    {
        private readonly Control owner;
        private Font font;
        private PaletteRelativeAlign textH;
        internal PaletteText(Control owner) { this.owner = owner; }
        public Font Font { get { return font; } set { font = value; if (owner != null) owner.Font = value; } }
        public PaletteRelativeAlign TextH
        {
            get { return textH; }
            set { textH = value; if (owner != null) KryptonPaint.SetTextAlign(owner, value); }
        }
        public PaletteTextTrim Trim { get; set; } = PaletteTextTrim.Inherit;
        public PaletteImageStyle ImageStyle { get; set; } = PaletteImageStyle.Inherit;
    }

    public class PaletteImage
    {
        public PaletteImageEffect Effect { get; set; } = PaletteImageEffect.Inherit;
    }

    public class PaletteContent
    {
        protected readonly Control owner;
        private Font font;
        private Padding padding = new Padding(-1);
        internal PaletteContent(Control owner)
        {
            this.owner = owner;
            ShortText = new PaletteText(owner);
            // Made without an owner, so the long text's font and alignment are kept but never
            // reach the control.
            LongText = new PaletteText(null);
        }
        public PaletteText ShortText { get; }
        public PaletteText LongText { get; }
        public PaletteImage Image { get; } = new PaletteImage();
        public Font Font { get { return font; } set { font = value; if (owner != null) owner.Font = value; } }
        public Padding Padding { get { return padding; } set { padding = value; if (owner != null && value.All != -1) owner.Padding = value; } }
    }

    /// <summary>One palette state of a control: back, border, content and the parts (header, item, cell)
    /// that the Designers reach through it. Only a state made with an owner passes values to it.</summary>
    public class PaletteState : PaletteContent
    {
        private PaletteState item, comboBox, header, headerPrimary, dataCell;
        private Color color1 = Color.Empty;

        internal PaletteState(Control owner) : base(owner)
        {
            Back = new PaletteBack(owner == null ? (Action<Color>)null : c => owner.BackColor = c);
            Background = new PaletteBack(owner == null ? (Action<Color>)null : c =>
            {
                if (owner is DataGridView grid) grid.BackgroundColor = c; else owner.BackColor = c;
            });
            Content = new PaletteContent(owner);
        }

        public PaletteBack Back { get; }
        public PaletteBack Background { get; }
        public PaletteBack DropBack { get; } = new PaletteBack(null);
        public PaletteBorder Border { get; } = new PaletteBorder();
        public PaletteContent Content { get; }
        public Color Color1 { get { return color1; } set { color1 = value; if (owner != null && !value.IsEmpty) owner.BackColor = value; } }
        public Color Color2 { get; set; } = Color.Empty;
        public PaletteImageStyle ImageStyle { get; set; } = PaletteImageStyle.Inherit;
        public PaletteBackStyle BackStyle { get; set; }
        public PaletteState Item { get { return item ?? (item = new PaletteState(null)); } }
        public PaletteState ComboBox { get { return comboBox ?? (comboBox = new PaletteState(null)); } }
        public PaletteState Header { get { return header ?? (header = new PaletteState(null)); } }
        public PaletteState HeaderPrimary { get { return headerPrimary ?? (headerPrimary = new PaletteState(null)); } internal set { headerPrimary = value; } }
        public PaletteState DataCell { get { return dataCell ?? (dataCell = new PaletteState(owner)); } }
    }

    /// <summary>The grid's style choice (Designer GridStyles.*).</summary>
    public class DataGridViewStyles
    {
        public DataGridViewStyle Style { get; set; }
        public PaletteBackStyle StyleBackground { get; set; }
        public GridStyle StyleColumn { get; set; }
        public GridStyle StyleDataCells { get; set; }
        public GridStyle StyleRow { get; set; }
    }

    /// <summary>Holds the global palette choice; the plain WinForms look is used whatever it is.</summary>
    public class KryptonManager : Component
    {
        public KryptonManager() { }
        public KryptonManager(IContainer container) { container?.Add(this); }
        /// <summary>
        /// Kept only: no control changes its look when this is set, unlike Krypton, where the
        /// global palette restyles every control that uses it.
        /// </summary>
        public PaletteModeManager GlobalPaletteMode { get; set; } = PaletteModeManager.Office2007Blue;
    }

    internal static class KryptonPaint
    {
        internal static void SetTextAlign(Control c, PaletteRelativeAlign h)
        {
            if (c is KryptonLabel l) { l.TextH = h; l.Invalidate(); }
            else if (c is ButtonBase b) b.TextAlign = h == PaletteRelativeAlign.Center ? ContentAlignment.MiddleCenter : ContentAlignment.MiddleLeft;
        }
    }
}
