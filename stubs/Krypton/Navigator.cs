// Stands in for the Krypton Navigator (ComponentFactory.Krypton.Navigator): KryptonNavigator over a
// TabControl and KryptonPage over a TabPage. The navigator keeps all its pages in Pages and shows the
// visible ones as tabs; the selected page's button specs show at the right end of its tab strip.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace ComponentFactory.Krypton.Navigator
{
    public enum ButtonDisplay { Hide, ShowEnabled }
    public enum CloseButtonAction { None }
    public enum ContextButtonAction { None }
    public enum NavigatorMode { BarTabGroup, BarTabOnly, HeaderGroupTab, Group, OutlookFull }

    public class KryptonPageEventArgs : EventArgs { }

    public class KryptonPageCancelEventArgs : KryptonPageEventArgs { }

    public class NavigatorBar
    {
        private readonly TabControl owner;
        internal NavigatorBar(TabControl owner) { this.owner = owner; }
        public VisualOrientation BarOrientation
        {
            get { return (VisualOrientation)owner.Alignment; }
            set { owner.Alignment = value == VisualOrientation.Bottom ? TabAlignment.Bottom : value == VisualOrientation.Left ? TabAlignment.Left : value == VisualOrientation.Right ? TabAlignment.Right : TabAlignment.Top; }
        }
        public bool BarAnimation { get; set; } = true;
        public TabStyle TabStyle { get; set; }
        /// <summary>
        /// Kept only: tab sizes follow the TabControl here, where Krypton limits each bar item to
        /// this size.
        /// </summary>
        public Size ItemMaximumSize { get; set; } = new Size(200, 200);
    }

    public class NavigatorButton
    {
        /// <summary>
        /// These four display values are kept only; this stub draws no close, context, next or
        /// previous button whatever they hold, unlike Krypton's navigator.
        /// </summary>
        public ButtonDisplay CloseButtonDisplay { get; set; }
        public ButtonDisplay ContextButtonDisplay { get; set; }
        public ButtonDisplay NextButtonDisplay { get; set; }
        public ButtonDisplay PreviousButtonDisplay { get; set; }
        public CloseButtonAction CloseButtonAction { get; set; }
        public ContextButtonAction ContextButtonAction { get; set; }
    }

    public class NavigatorHeader
    {
        public VisualOrientation HeaderPositionBar { get; set; }
        public VisualOrientation HeaderPositionPrimary { get; set; }
        public bool HeaderVisibleBar { get; set; } = true;
        public bool HeaderVisiblePrimary { get; set; } = true;
        public bool HeaderVisibleSecondary { get; set; } = true;
    }

    public class KryptonPage : TabPage, ISupportInitialize
    {
        private bool visible = true;
        internal KryptonNavigator Navigator;

        public KryptonPage(string text) : this() { Text = text; }

        public KryptonPage()
        {
            ButtonSpecs = new ButtonSpecCollection<ButtonSpecAny>(this, () => Navigator?.ShowButtonSpecs());
        }

        public string UniqueName { get; set; } = Guid.NewGuid().ToString();
        public string ToolTipTitle { get; set; } = "";
        public int Flags { get; set; }
        public bool LastVisibleSet { get; set; } = true;
        public Size AutoHiddenSlideSize { get; set; } = new Size(200, 200);
        public ButtonSpecCollection<ButtonSpecAny> ButtonSpecs { get; }

        /// <summary>Whether the page has a tab in its navigator.</summary>
        public new bool Visible { get { return visible; } set { visible = value; Navigator?.SyncTabs(); } }

        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>All pages of a navigator, hidden ones included, in order.</summary>
    public class KryptonPageCollection : IEnumerable<KryptonPage>
    {
        private readonly List<KryptonPage> pages = new List<KryptonPage>();
        private readonly KryptonNavigator owner;
        internal KryptonPageCollection(KryptonNavigator owner) { this.owner = owner; }

        public int Count { get { return pages.Count; } }
        public KryptonPage this[int index] { get { return pages[index]; } }
        public bool Contains(KryptonPage page) { return pages.Contains(page); }
        public int IndexOf(KryptonPage page) { return pages.IndexOf(page); }

        public void Add(KryptonPage page) { pages.Add(page); page.Navigator = owner; owner.SyncTabs(); }
        public void AddRange(KryptonPage[] range) { foreach (KryptonPage p in range) Add(p); }
        public void RemoveAt(int index) { Remove(pages[index]); }
        public void Remove(KryptonPage page) { if (pages.Remove(page)) { page.Navigator = null; owner.SyncTabs(); } }
        public void Clear() { foreach (KryptonPage p in pages) p.Navigator = null; pages.Clear(); owner.SyncTabs(); }

        public IEnumerator<KryptonPage> GetEnumerator() { return pages.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>
    /// A TabControl in this stub, so pages show as plain WinForms tabs; the Krypton navigator draws
    /// its own bar, headers and buttons for each NavigatorMode.
    /// </summary>
    public class KryptonNavigator : TabControl, ISupportInitialize
    {
        private NavigatorMode navigatorMode = NavigatorMode.BarTabGroup;
        private readonly Size itemSize;
        private readonly Panel specHost = new Panel { Size = new Size(20, 20), Visible = false };

        public KryptonNavigator()
        {
            Pages = new KryptonPageCollection(this);
            Bar = new NavigatorBar(this);
            itemSize = ItemSize;
            LocationChanged += (s, e) => PlaceButtonSpecs();
            SizeChanged += (s, e) => PlaceButtonSpecs();
            ParentChanged += (s, e) => { specHost.Parent = Parent; PlaceButtonSpecs(); };
            VisibleChanged += (s, e) => ShowButtonSpecs();
        }

        public event EventHandler SelectedPageChanged;
        /// <summary>
        /// Never raised in this stub, so no handler can see or cancel a change of page; Krypton
        /// raises Selecting before the selected page changes and Selected after it.
        /// </summary>
        public new event EventHandler<KryptonPageCancelEventArgs> Selecting;
        public new event EventHandler<KryptonPageEventArgs> Selected;

        public KryptonPageCollection Pages { get; }
        public NavigatorBar Bar { get; }
        public NavigatorButton Button { get; } = new NavigatorButton();
        public NavigatorHeader Header { get; } = new NavigatorHeader();
        /// <summary>
        /// Kept only: tabs cannot be dragged to a new place here, while Krypton lets the user
        /// reorder pages by dragging when this is true.
        /// </summary>
        public bool AllowPageReorder { get; set; } = true;
        public PaletteBackStyle PageBackStyle { get; set; }

        public KryptonPage SelectedPage
        {
            get { return SelectedTab as KryptonPage; }
            set { if (value != null && TabPages.Contains(value)) SelectedTab = value; }
        }

        /// <summary>Index of the selected page in Pages (hidden pages counted).</summary>
        public new int SelectedIndex
        {
            get { return SelectedPage == null ? -1 : Pages.IndexOf(SelectedPage); }
            set { if (value >= 0 && value < Pages.Count) SelectedPage = Pages[value]; }
        }

        /// <summary>Group mode shows the selected page without tabs; the other modes show tabs.</summary>
        public NavigatorMode NavigatorMode
        {
            get { return navigatorMode; }
            set
            {
                bool wasGroup = navigatorMode == NavigatorMode.Group, group = value == NavigatorMode.Group;
                navigatorMode = value;
                if (wasGroup == group) return;
                SizeMode = group ? TabSizeMode.Fixed : TabSizeMode.Normal;
                ItemSize = group ? new Size(0, 1) : itemSize;
                Appearance = group ? TabAppearance.FlatButtons : TabAppearance.Normal;
            }
        }

        /// <summary>Makes the tabs match the visible pages, in their order, keeping the selection.</summary>
        internal void SyncTabs()
        {
            KryptonPage selected = SelectedPage;
            foreach (TabPage t in TabPages.Cast<TabPage>().ToList())
                if (!(t is KryptonPage p) || !Pages.Contains(p) || !p.Visible) TabPages.Remove(t);
            int index = 0;
            foreach (KryptonPage p in Pages)
            {
                if (!p.Visible) continue;
                if (TabPages.IndexOf(p) != index)
                {
                    if (TabPages.Contains(p)) TabPages.Remove(p);
                    TabPages.Insert(index, p);
                }
                index++;
            }
            if (selected != null && TabPages.Contains(selected) && SelectedTab != selected) SelectedTab = selected;
            ShowButtonSpecs();
        }

        internal void ShowButtonSpecs()
        {
            KryptonPage page = SelectedPage;
            IEnumerable<ButtonSpec> specs = page == null ? Enumerable.Empty<ButtonSpec>() : page.ButtonSpecs.Cast<ButtonSpec>();
            specHost.Width = 2 + 18 * specs.Count();
            ButtonSpecView.Show(specHost, specs);
            specHost.Visible = Visible && specs.Any();
            PlaceButtonSpecs();
        }

        private void PlaceButtonSpecs()
        {
            int top = Alignment == TabAlignment.Bottom ? Bottom - ItemSize.Height - 1 : Top + 1;
            specHost.Location = new Point(Right - specHost.Width - 2, top);
            specHost.Height = Math.Max(18, ItemSize.Height);
            specHost.BringToFront();
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            ShowButtonSpecs();
            SelectedPageChanged?.Invoke(this, EventArgs.Empty);
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
