using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PresentationControls
{
    /// <summary>How the check boxes of a CheckBoxComboBox look.</summary>
    public class CheckBoxProperties
    {
        public Appearance Appearance { get; set; } = Appearance.Normal;
        public ContentAlignment CheckAlign { get; set; } = ContentAlignment.MiddleLeft;
        public FlatStyle FlatStyle { get; set; } = FlatStyle.Standard;
        public ContentAlignment TextAlign { get; set; } = ContentAlignment.MiddleLeft;
    }

    /// <summary>
    /// A combo box whose drop-down lists its items with a check box each (the list controls in
    /// Common/WWServiceFunctions.cs); its text is the checked items, comma separated, kept in a hidden
    /// first item when it is a DropDownList.
    /// </summary>
    public class CheckBoxComboBox : ComboBox
    {
        internal bool _MustAddHiddenItem;
        private readonly CheckBoxComboBoxListControl listControl;
        private readonly Popup popup;

        public CheckBoxComboBox()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            _MustAddHiddenItem = true;
            var container = new CheckBoxComboBoxListControlContainer();
            listControl = new CheckBoxComboBoxListControl(this) { Dock = DockStyle.Fill };
            container.Controls.Add(listControl);
            popup = new Popup(container);
        }

        public CheckBoxProperties CheckBoxProperties { get; set; } = new CheckBoxProperties();

        /// <summary>The check box of each item (after the drop-down has been shown, or Synchronise).</summary>
        public CheckBoxComboBoxItemList CheckBoxItems
        {
            get { return listControl.Items; }
        }

        public event EventHandler CheckBoxCheckedChanged;

        /// <summary>The checked items' texts, comma separated (leaving out the hidden first item when asked).</summary>
        public string GetCSVText(bool skipFirstItem)
        {
            return string.Join(", ", CheckBoxItems.Where((item, i) => item.Checked && (!skipFirstItem || i > 0)).Select(item => item.Text).ToArray());
        }

        internal void OnCheckBoxCheckedChanged(CheckBoxComboBoxItem item)
        {
            if (DropDownStyle == ComboBoxStyle.DropDownList && DataSource == null && Items.Count > 0)
            {
                bool first = SelectedIndex == 0;
                Items[0] = GetCSVText(true);
                if (first)
                    SelectedIndex = 0;
            }
            CheckBoxCheckedChanged?.Invoke(item, EventArgs.Empty);
        }

        protected override void OnDropDown(EventArgs e)
        {
            base.OnDropDown(e);
            BeginInvoke((MethodInvoker)(() =>
            {
                DroppedDown = false;
                listControl.SynchroniseControlsWithComboBoxItems();
                popup.Show(this, Math.Max(Width, 120), Math.Min(24 * Math.Max(1, Items.Count) + 4, 300));
            }));
        }
    }

    public class CheckBoxComboBoxItemList : List<CheckBoxComboBoxItem>
    {
        public CheckBoxComboBoxItemList(CheckBoxComboBox owner)
        {
        }
    }

    /// <summary>The check box of one item of a CheckBoxComboBox.</summary>
    [System.ComponentModel.ToolboxItem(false)]
    public class CheckBoxComboBoxItem : CheckBox
    {
        private readonly CheckBoxComboBox owner;

        public CheckBoxComboBoxItem(CheckBoxComboBox owner, object comboBoxItem)
        {
            this.owner = owner;
            ComboBoxItem = comboBoxItem;
            Text = owner.GetItemText(comboBoxItem);
            AutoSize = false;
            Height = 22;
        }

        /// <summary>The combo box's item this check box stands for.</summary>
        public object ComboBoxItem { get; }

        public void ApplyProperties(CheckBoxProperties properties)
        {
            Appearance = properties.Appearance;
            CheckAlign = properties.CheckAlign;
            FlatStyle = properties.FlatStyle;
            TextAlign = properties.TextAlign;
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);
            owner.OnCheckBoxCheckedChanged(this);
        }
    }

    /// <summary>The drop-down window of a CheckBoxComboBox, holding its list.</summary>
    [System.ComponentModel.ToolboxItem(false)]
    public class Popup : ToolStripDropDown
    {
        private readonly Control content;

        public Popup(Control content)
        {
            this.content = content;
            Padding = Padding.Empty;
            Items.Add(new ToolStripControlHost(content) { Padding = Padding.Empty, Margin = Padding.Empty, AutoSize = false });
        }

        public void Show(Control owner, int width, int height)
        {
            Items[0].Size = new Size(width, height);
            Show(owner, 0, owner.Height);
        }

        /// <summary>The list is sized by its owner: a resize message is left to the control itself.</summary>
        public bool ProcessResizing(ref Message m)
        {
            return false;
        }
    }
}
