// Stands in for the Krypton Toolkit (ComponentFactory.Krypton.Toolkit): its simple controls, each over
// the plain WinForms control of the same kind, with the Values, palette states and style properties the
// suite sets on them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public class KryptonForm : Form
    {
        public PaletteState StateActive { get; } = new PaletteState(null);
        public PaletteState StateCommon { get; } = new PaletteState(null);
        public PaletteState StateInactive { get; } = new PaletteState(null);
    }

    /// <summary>A label that draws its image, text and extra text in one line, and sizes itself to them.</summary>
    public class KryptonLabel : Label
    {
        private LabelStyle labelStyle;
        internal PaletteRelativeAlign TextH = PaletteRelativeAlign.Near;

        public KryptonLabel()
        {
            Values = new ContentValues(this);
            StateCommon = new PaletteState(this);
            StateNormal = new PaletteState(this);
            StateDisabled = new PaletteState(null);
            AutoSize = true;
        }

        public ContentValues Values { get; }
        public PaletteState StateCommon { get; }
        public PaletteState StateNormal { get; }
        public PaletteState StateDisabled { get; }
        public PaletteMode PaletteMode { get; set; } = PaletteMode.Global;

        public LabelStyle LabelStyle
        {
            get { return labelStyle; }
            set
            {
                labelStyle = value;
                if (value == LabelStyle.BoldControl || value == LabelStyle.TitleControl || value == LabelStyle.TitlePanel)
                    Font = new Font(Font, FontStyle.Bold);
            }
        }

        internal void ContentChanged()
        {
            if (AutoSize) Size = GetPreferredSize(Size.Empty);
            Invalidate();
        }

        protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); ContentChanged(); }
        protected override void OnFontChanged(EventArgs e) { base.OnFontChanged(e); ContentChanged(); }

        public override Size GetPreferredSize(Size proposedSize)
        {
            Size s = ContentSize();
            return new Size(s.Width + Padding.Horizontal, s.Height + Padding.Vertical);
        }

        private Size ContentSize()
        {
            Size text = TextRenderer.MeasureText(Text + ExtraPart, Font);
            if (Image == null) return text;
            return new Size(text.Width + Image.Width + 2, Math.Max(text.Height, Image.Height));
        }

        private string ExtraPart { get { return Values != null && Values.ExtraText.Length > 0 ? " " + Values.ExtraText : ""; } }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle r = new Rectangle(Padding.Left, Padding.Top, ClientSize.Width - Padding.Horizontal, ClientSize.Height - Padding.Vertical);
            int w = ContentSize().Width;
            int x = TextH == PaletteRelativeAlign.Center ? r.Left + (r.Width - w) / 2 : r.Left;
            if (Image != null)
            {
                e.Graphics.DrawImage(Image, x, r.Top + (r.Height - Image.Height) / 2, Image.Width, Image.Height);
                x += Image.Width + 2;
            }
            TextRenderer.DrawText(e.Graphics, Text + ExtraPart, Font, new Rectangle(x, r.Top, Math.Max(0, r.Right - x), r.Height),
                Enabled ? ForeColor : SystemColors.GrayText, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
        }
    }

    public class KryptonWrapLabel : Label
    {
        public KryptonWrapLabel() { AutoSize = true; StateCommon = new PaletteState(this); }
        public LabelStyle LabelStyle { get; set; }
        public PaletteMode PaletteMode { get; set; } = PaletteMode.Global;
        public PaletteState StateCommon { get; }
    }

    public class KryptonButton : Button
    {
        public KryptonButton()
        {
            Values = new ContentValues(this);
            TextImageRelation = TextImageRelation.ImageBeforeText;
            StateCommon = new PaletteState(this);
            StateNormal = new PaletteState(this);
        }

        public ContentValues Values { get; }
        public ButtonStyle ButtonStyle { get; set; }
        public PaletteMode PaletteMode { get; set; } = PaletteMode.Global;
        public PaletteState StateCommon { get; }
        public PaletteState StateNormal { get; }
        public PaletteState StateDisabled { get; } = new PaletteState(null);
        public PaletteState StatePressed { get; } = new PaletteState(null);
        public PaletteState StateTracking { get; } = new PaletteState(null);
        public PaletteState OverrideFocus { get; } = new PaletteState(null);
        public PaletteState OverrideDefault { get; } = new PaletteState(null);
    }

    /// <summary>A button whose drop-down is its ContextMenuStrip, shown below it.</summary>
    public class KryptonDropButton : KryptonButton
    {
        public void PerformDropDown() { ContextMenuStrip?.Show(this, new Point(0, Height)); }
    }

    /// <summary>A button that stays pressed while checked (a check box drawn as a button).</summary>
    public class KryptonCheckButton : CheckBox
    {
        public KryptonCheckButton()
        {
            Values = new ContentValues(this);
            Appearance = Appearance.Button;
            TextAlign = ContentAlignment.MiddleCenter;
            TextImageRelation = TextImageRelation.ImageBeforeText;
            StateNormal = new PaletteState(this);
        }

        public ContentValues Values { get; }
        public ButtonStyle ButtonStyle { get; set; }
        public AutoSizeMode AutoSizeMode { get { return GetAutoSizeMode(); } set { SetAutoSizeMode(value); } }
        public PaletteMode PaletteMode { get; set; } = PaletteMode.Global;
        public PaletteState StateNormal { get; }
        public PaletteState StateTracking { get; } = new PaletteState(null);
        public PaletteState StateCheckedNormal { get; } = new PaletteState(null);
        public PaletteState StateCheckedTracking { get; } = new PaletteState(null);
    }

    /// <summary>Keeps one of its check buttons checked at a time.</summary>
    public class KryptonCheckSet : Component, ISupportInitialize
    {
        private KryptonCheckButton checkedButton;

        public KryptonCheckSet() { CheckButtons = new CheckButtonCollection(this); }
        public KryptonCheckSet(IContainer container) : this() { container?.Add(this); }

        public CheckButtonCollection CheckButtons { get; }

        public KryptonCheckButton CheckedButton
        {
            get { return checkedButton; }
            set
            {
                if (checkedButton == value) return;
                checkedButton = value;
                foreach (KryptonCheckButton b in CheckButtons) b.Checked = b == value;
            }
        }

        /// <summary>Index in CheckButtons of the checked button, -1 for none.</summary>
        public int CheckedIndex
        {
            get { return checkedButton == null ? -1 : CheckButtons.IndexOf(checkedButton); }
            set { CheckedButton = value >= 0 && value < CheckButtons.Count ? CheckButtons[value] : null; }
        }

        public void BeginInit() { }
        public void EndInit() { }

        public class CheckButtonCollection : List<KryptonCheckButton>
        {
            private readonly KryptonCheckSet set;
            internal CheckButtonCollection(KryptonCheckSet set) { this.set = set; }

            public new void Add(KryptonCheckButton b)
            {
                base.Add(b);
                b.CheckedChanged += (s, e) =>
                {
                    if (b.Checked) set.CheckedButton = b;
                    else if (set.CheckedButton == b) b.Checked = true;
                };
                if (b.Checked) set.CheckedButton = b;
            }
        }
    }

    public class ColorEventArgs : EventArgs
    {
        public ColorEventArgs(Color color) { Color = color; }
        public Color Color { get; }
    }

    public class ColorButtonStrings
    {
        public string MoreColors { get; set; } = "More Colors...";
        public string NoColor { get; set; } = "No Color";
        public string RecentColors { get; set; } = "Recent Colors";
        public string StandardColors { get; set; } = "Standard Colors";
        public string ThemeColors { get; set; } = "Theme Colors";
    }

    /// <summary>A button showing its selected colour in a strip; a click picks another colour.</summary>
    public class KryptonColorButton : KryptonButton
    {
        private Color selectedColor = Color.Red;
        public event EventHandler<ColorEventArgs> SelectedColorChanged;

        public Color EmptyBorderColor { get; set; } = Color.DarkGray;
        public bool Splitter { get; set; } = true;
        public ColorButtonStrings Strings { get; } = new ColorButtonStrings();

        public Color SelectedColor
        {
            get { return selectedColor; }
            set
            {
                if (selectedColor == value) return;
                selectedColor = value;
                Invalidate();
                SelectedColorChanged?.Invoke(this, new ColorEventArgs(value));
            }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            using (var dlg = new ColorDialog { Color = SelectedColor })
                if (dlg.ShowDialog(FindForm()) == DialogResult.OK) SelectedColor = dlg.Color;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var strip = new Rectangle(4, Height - 8, Width - 8, 4);
            if (selectedColor.IsEmpty)
                using (var pen = new Pen(EmptyBorderColor)) e.Graphics.DrawRectangle(pen, strip);
            else
                using (var brush = new SolidBrush(selectedColor)) e.Graphics.FillRectangle(brush, strip);
        }
    }

    public class KryptonCheckBox : CheckBox
    {
        public KryptonCheckBox()
        {
            Values = new ContentValues(this);
            AutoSize = true;
            StateCommon = new PaletteState(this);
            StateNormal = new PaletteState(this);
        }

        public ContentValues Values { get; }
        public LabelStyle LabelStyle { get; set; }
        public PaletteMode PaletteMode { get; set; } = PaletteMode.Global;
        public PaletteState StateCommon { get; }
        public PaletteState StateNormal { get; }
        public PaletteState StateDisabled { get; } = new PaletteState(null);
        public PaletteState OverrideFocus { get; } = new PaletteState(null);

        public VisualOrientation CheckPosition
        {
            get { return CheckAlign == ContentAlignment.MiddleRight ? VisualOrientation.Right : VisualOrientation.Left; }
            set { CheckAlign = value == VisualOrientation.Right ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft; }
        }
    }

    public class KryptonRadioButton : RadioButton
    {
        public KryptonRadioButton() { Values = new ContentValues(this); AutoSize = true; }
        public ContentValues Values { get; }
    }

    public class KryptonTextBox : TextBox
    {
        public KryptonTextBox() { StateCommon = new PaletteState(this); StateNormal = new PaletteState(this); }
        /// <summary>The text box itself (the Krypton control wraps one).</summary>
        public TextBox TextBox { get { return this; } }
        public InputControlStyle InputControlStyle { get; set; }
        public PaletteMode PaletteMode { get; set; } = PaletteMode.Global;
        public PaletteState StateCommon { get; }
        public PaletteState StateNormal { get; }
        public PaletteState StateActive { get; } = new PaletteState(null);
        public PaletteState StateDisabled { get; } = new PaletteState(null);
    }

    public class KryptonMaskedTextBox : MaskedTextBox
    {
        /// <summary>The masked text box itself (the Krypton control wraps one).</summary>
        public Control ContainedControl { get { return this; } }
        public InputControlStyle InputControlStyle { get; set; }
        public PaletteMode PaletteMode { get; set; } = PaletteMode.Global;
    }

    public class KryptonRichTextBox : RichTextBox
    {
        public InputControlStyle InputControlStyle { get; set; }
        public PaletteMode PaletteMode { get; set; } = PaletteMode.Global;
    }

    public class KryptonComboBox : ComboBox, ISupportInitialize
    {
        public KryptonComboBox() { StateCommon = new PaletteState(this); StateNormal = new PaletteState(this); }
        /// <summary>The combo box itself (the Krypton control wraps one).</summary>
        public ComboBox ComboBox { get { return this; } }
        public PaletteBackStyle DropBackStyle { get; set; }
        public ButtonStyle DropButtonStyle { get; set; }
        public ButtonStyle ItemStyle { get; set; }
        public InputControlStyle InputControlStyle { get; set; }
        public PaletteMode PaletteMode { get; set; } = PaletteMode.Global;
        public PaletteState StateCommon { get; }
        public PaletteState StateNormal { get; }
        public PaletteState StateActive { get; } = new PaletteState(null);
        public PaletteState StateDisabled { get; } = new PaletteState(null);
        public PaletteState StateTracking { get; } = new PaletteState(null);
        public void BeginInit() { }
        public void EndInit() { }

        /// <summary>As under .NET, a value of another type than the list's (the text "2" among integers)
        /// selects the item whose value reads the same; Mono's list finds only an equal one.</summary>
        public new object SelectedValue
        {
            get { return base.SelectedValue; }
            set
            {
                if (value != null && DataManager != null)
                    foreach (var item in DataManager.List)
                        if (Equals(FilterItemOnProperty(item, ValueMember)?.ToString(), value.ToString()))
                            value = FilterItemOnProperty(item, ValueMember);
                base.SelectedValue = value;
            }
        }
    }

    public class KryptonNumericUpDown : NumericUpDown
    {
        public KryptonNumericUpDown() { StateCommon = new PaletteState(this); }
        public bool AllowButtonSpecToolTips { get; set; }
        public InputControlStyle InputControlStyle { get; set; }
        public ButtonStyle UpDownButtonStyle { get; set; }
        public PaletteMode PaletteMode { get; set; } = PaletteMode.Global;
        public PaletteState StateCommon { get; }
    }

    public class DateTimePickerCloseArgs : EventArgs { }

    public class KryptonDateTimePicker : DateTimePicker
    {
        /// <summary>Raised when the drop-down calendar closes.</summary>
        public new event EventHandler<DateTimePickerCloseArgs> CloseUp;

        protected override void OnCloseUp(EventArgs e)
        {
            base.OnCloseUp(e);
            CloseUp?.Invoke(this, new DateTimePickerCloseArgs());
        }

        public DateTime CalendarTodayDate { get; set; } = DateTime.Today;
        public string CalendarTodayText { get; set; } = "Today:";
        public ButtonStyle CalendarDayOfWeekStyle { get; set; }
        public ButtonStyle CalendarDayStyle { get; set; }
        public HeaderStyle CalendarHeaderStyle { get; set; }
        public ButtonStyle DropButtonStyle { get; set; }
        public ButtonStyle UpDownButtonStyle { get; set; }
        public InputControlStyle InputControlStyle { get; set; }
        public PaletteMode PaletteMode { get; set; } = PaletteMode.Global;

        /// <summary>The value, or DBNull when the check box is shown and unchecked; null or DBNull
        /// clears it.</summary>
        public object ValueNullable
        {
            get { return ShowCheckBox && !Checked ? (object)DBNull.Value : Value; }
            set
            {
                if (value == null || value is DBNull) { if (ShowCheckBox) Checked = false; }
                else { Value = (DateTime)value; if (ShowCheckBox) Checked = true; }
            }
        }
    }

    public class KryptonListBox : ListBox
    {
        public PaletteBackStyle BackStyle { get; set; }
        public new PaletteBorderStyle BorderStyle { get; set; }
        public ButtonStyle ItemStyle { get; set; }
        public PaletteMode PaletteMode { get; set; } = PaletteMode.Global;
    }

    public class KryptonCheckedListBox : CheckedListBox { }

    public class KryptonTreeView : TreeView { }

    /// <summary>A one-pixel separator line.</summary>
    public class KryptonBorderEdge : Control
    {
        public KryptonBorderEdge() { Size = new Size(50, 1); }
        public PaletteBorderStyle BorderStyle { get; set; }
        public PaletteMode PaletteMode { get; set; } = PaletteMode.Global;
        protected override void OnPaint(PaintEventArgs e) { e.Graphics.Clear(SystemColors.ControlDark); }
    }

    public class KryptonDataGridView : DataGridView
    {
        public KryptonDataGridView()
        {
            BackgroundColor = SystemColors.Window;
            StateCommon = new PaletteState(this);
            StateNormal = new PaletteState(this);
        }
        public DataGridViewStyles GridStyles { get; } = new DataGridViewStyles();
        public PaletteMode PaletteMode { get; set; } = PaletteMode.Global;
        public PaletteState StateCommon { get; }
        public PaletteState StateNormal { get; }
    }

    public class KryptonDataGridViewCheckBoxColumn : DataGridViewCheckBoxColumn { }

    public class KryptonContextMenuItems { }
}
