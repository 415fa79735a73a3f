// Stand-in for the DevExpress bars (DevExpress.XtraBars): plain working replacement on WinForms ToolStrips, written from src/'s callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.XtraBars
{
    public enum BarItemVisibility { Always, Never, OnlyInCustomizing, OnlyInRuntime }
    public enum BarDockStyle { None, Left, Top, Right, Bottom, Standalone }
    [Flags]
    public enum BarCanDockStyle { None = 0, Floating = 1, Left = 2, Top = 4, Right = 8, Bottom = 16, Standalone = 32, All = 63 }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item, BarItemLink link)
        {
            Item = item;
            Link = link;
        }
        public BarItem Item { get; }
        public BarItemLink Link { get; }
    }

    public class BarManagerCategory
    {
        public BarManagerCategory() { }
        public BarManagerCategory(string name) { Name = name; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Holds the bars and items and shows them on Form: each visible bar is a ToolStrip in the
    /// BarDockControl of its side (made and added to Form when there is none). An item shows
    /// where it is linked (Bar.AddItem, Bar.LinksPersistInfo, BarSubItem.AddItem); an item that
    /// was never linked anywhere shows on the first visible bar that is neither MainMenu nor
    /// StatusBar. Nothing is shown between BeginInit and EndInit or while Form is null.
    /// </summary>
    public class BarManager : Component, ISupportInitialize
    {
        int m_InitCount;
        Control m_Form;

        public BarManager()
        {
            Items = new BarManagerItems(this);
            Bars = new Bars(this);
            DockControls = new BarDockControls();
        }
        public BarManager(IContainer container) : this()
        {
            container?.Add(this);
        }

        public BarManagerItems Items { get; }
        public Bars Bars { get; }
        public BarDockControls DockControls { get; }
        public Bar MainMenu { get; set; }
        public Bar StatusBar { get; set; }
        public int MaxItemId { get; set; }

        public Control Form
        {
            get { return m_Form; }
            set
            {
                m_Form = value;
                UpdateBars();
            }
        }

        public void BeginInit() { m_InitCount++; }
        public void EndInit()
        {
            if (m_InitCount > 0)
                m_InitCount--;
            UpdateBars();
        }

        /// <summary>Rebuilds every bar's ToolStrip from its links.</summary>
        public void UpdateBars()
        {
            if (m_InitCount > 0 || m_Form == null)
                return;
            // Unlike DevExpress, where an item in Items appears only through its links, this stub
            // puts every item that was never linked onto the first visible bar that is neither
            // MainMenu nor StatusBar. When there is no such bar, those items are not shown at all.
            Bar fallback = Bars.FirstOrDefault(b => b.Visible && b != MainMenu && b != StatusBar);
            var unplaced = Items.Where(i => !i.Linked).ToList();
            foreach (Bar bar in Bars)
            {
                ToolStrip strip = bar.Strip;
                BarItem.ClearViews(strip.Items);
                strip.Parent?.Controls.Remove(strip);
                if (!bar.Visible)
                    continue;
                foreach (BarItemLink link in bar.ItemLinks)
                    strip.Items.Add(link.Item.CreateView(link, false));
                if (bar == fallback)
                    foreach (BarItem item in unplaced)
                        strip.Items.Add(item.CreateView(null, false));
                DockStyle side = ToDock(bar.DockStyle);
                strip.Dock = side;
                strip.LayoutStyle = side == DockStyle.Left || side == DockStyle.Right ? ToolStripLayoutStyle.VerticalStackWithOverflow
                    : bar.OptionsBar.MultiLine ? ToolStripLayoutStyle.Flow : ToolStripLayoutStyle.HorizontalStackWithOverflow;
                GetDock(side);
            }
            // Within a side the rows follow DockRow; the control added last docks outermost.
            foreach (BarDockControl dock in DockControls)
            {
                var strips = Bars.Where(b => b.Visible && ToDock(b.DockStyle) == dock.Dock)
                    .OrderByDescending(b => b.DockRow).ThenByDescending(b => b.DockCol).Select(b => b.Strip).ToList();
                dock.SuspendLayout();
                foreach (ToolStrip s in strips)
                    dock.Controls.Add(s);
                if (dock.Dock == DockStyle.Left || dock.Dock == DockStyle.Right)
                    dock.Width = strips.Sum(s => s.Width);
                else
                    dock.Height = strips.Sum(s => s.Height);
                dock.ResumeLayout(true);
            }
        }

        static DockStyle ToDock(BarDockStyle style)
        {
            switch (style)
            {
                case BarDockStyle.Left: return DockStyle.Left;
                case BarDockStyle.Right: return DockStyle.Right;
                case BarDockStyle.Bottom: return DockStyle.Bottom;
                // Left, Right and Bottom keep their sides, and every other style docks at the top
                // here, None and Standalone included. In DevExpress a None bar floats, and a
                // Standalone bar sits in its own standalone dock control.
                default: return DockStyle.Top;
            }
        }

        BarDockControl GetDock(DockStyle side)
        {
            foreach (BarDockControl d in DockControls)
                if (d.Dock == side)
                    return d;
            var dock = new BarDockControl { Dock = side, Manager = this };
            DockControls.Add(dock);
            return dock;
        }

        internal void AttachDock(BarDockControl dock)
        {
            if (dock.Parent == null && m_Form != null)
                m_Form.Controls.Add(dock);
        }
    }

    public class BarManagerItems : IEnumerable<BarItem>
    {
        readonly BarManager m_Manager;
        readonly List<BarItem> m_Items = new List<BarItem>();

        internal BarManagerItems(BarManager manager) { m_Manager = manager; }

        public int Count { get { return m_Items.Count; } }
        public BarItem this[int index] { get { return m_Items[index]; } }
        /// <summary>The item with exactly this Name, or null.</summary>
        public BarItem this[string name] { get { return m_Items.FirstOrDefault(i => i.Name == name); } }

        public void Add(BarItem item)
        {
            if (m_Items.Contains(item))
                return;
            m_Items.Add(item);
            item.Manager = m_Manager;
            m_Manager.UpdateBars();
        }
        public void AddRange(BarItem[] items)
        {
            foreach (BarItem item in items)
                Add(item);
        }

        public IEnumerator<BarItem> GetEnumerator() { return m_Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Bars : IEnumerable<Bar>
    {
        readonly BarManager m_Manager;
        readonly List<Bar> m_Bars = new List<Bar>();

        internal Bars(BarManager manager) { m_Manager = manager; }

        public int Count { get { return m_Bars.Count; } }
        public Bar this[int index] { get { return m_Bars[index]; } }

        public void Add(Bar bar)
        {
            if (m_Bars.Contains(bar))
                return;
            m_Bars.Add(bar);
            bar.Manager = m_Manager;
            m_Manager.UpdateBars();
        }
        public void AddRange(Bar[] bars)
        {
            foreach (Bar bar in bars)
                Add(bar);
        }

        public IEnumerator<Bar> GetEnumerator() { return m_Bars.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class BarDockControls : IEnumerable<BarDockControl>
    {
        readonly List<BarDockControl> m_Docks = new List<BarDockControl>();

        public int Count { get { return m_Docks.Count; } }
        public BarDockControl this[int index] { get { return m_Docks[index]; } }

        public void Add(BarDockControl dock)
        {
            if (!m_Docks.Contains(dock))
                m_Docks.Add(dock);
            dock.Manager?.AttachDock(dock);
        }

        public IEnumerator<BarDockControl> GetEnumerator() { return m_Docks.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>The strip along one side of the manager's form that holds the bars docked there.</summary>
    public class BarDockControl : Control
    {
        public BarManager Manager { get; set; }
    }

    /// <summary>
    /// This stub reads only MultiLine, which makes a top or bottom bar wrap its items; the other
    /// options are stored but change nothing, unlike DevExpress, where they change the bar's look
    /// and customization.
    /// </summary>
    public class BarOptions
    {
        public bool AllowQuickCustomization { get; set; } = true;
        public bool DisableCustomization { get; set; }
        public bool DrawBorder { get; set; } = true;
        public bool DrawDragBorder { get; set; } = true;
        public bool RotateWhenVertical { get; set; } = true;
        public bool UseWholeRow { get; set; }
        public bool MultiLine { get; set; }
    }

    public class Bar
    {
        bool m_Visible = true;
        BarDockStyle m_DockStyle = BarDockStyle.Top;

        public Bar()
        {
            ItemLinks = new BarItemLinks(Changed);
            LinksPersistInfo = new LinkPersistInfoCollection(this);
            Strip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Tag = this };
        }

        public BarManager Manager { get; internal set; }
        public string BarName { get; set; }
        public string Text { get; set; }
        public int DockCol { get; set; }
        public int DockRow { get; set; }
        /// <summary>
        /// This property is stored only: this stub never reads it, and bars cannot be dragged.
        /// DevExpress uses it to limit where a user may dock the bar.
        /// </summary>
        public BarCanDockStyle CanDockStyle { get; set; } = BarCanDockStyle.All;
        public BarOptions OptionsBar { get; } = new BarOptions();
        public BarItemLinks ItemLinks { get; }
        public LinkPersistInfoCollection LinksPersistInfo { get; }
        /// <summary>The ToolStrip that shows this bar on the manager's form.</summary>
        public ToolStrip Strip { get; }

        public BarDockStyle DockStyle
        {
            get { return m_DockStyle; }
            set { m_DockStyle = value; Changed(); }
        }
        public bool Visible
        {
            get { return m_Visible; }
            set { m_Visible = value; Changed(); }
        }

        public BarItemLink AddItem(BarItem item) { return ItemLinks.Add(item); }

        void Changed() { Manager?.UpdateBars(); }
    }

    public class BarItemLink
    {
        internal BarItemLink(BarItem item) { Item = item; }
        public BarItem Item { get; }
    }

    public class BarItemLinks : IEnumerable<BarItemLink>
    {
        readonly Action m_Changed;
        readonly List<BarItemLink> m_Links = new List<BarItemLink>();

        internal BarItemLinks(Action changed) { m_Changed = changed; }

        public int Count { get { return m_Links.Count; } }
        public BarItemLink this[int index] { get { return m_Links[index]; } }

        public BarItemLink Add(BarItem item)
        {
            bool wasLinked = item.Linked;
            item.Linked = true;
            var link = new BarItemLink(item);
            m_Links.Add(link);
            m_Changed?.Invoke();
            // A first link takes the item off the fallback bar.
            if (!wasLinked)
                item.Manager?.UpdateBars();
            return link;
        }
        public void Clear()
        {
            m_Links.Clear();
            m_Changed?.Invoke();
        }

        public IEnumerator<BarItemLink> GetEnumerator() { return m_Links.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item) { Item = item; }
        public BarItem Item { get; }
    }

    public class LinkPersistInfoCollection
    {
        readonly Bar m_Bar;
        internal LinkPersistInfoCollection(Bar bar) { m_Bar = bar; }

        /// <summary>Links each item to the bar.</summary>
        public void AddRange(LinkPersistInfo[] infos)
        {
            foreach (LinkPersistInfo info in infos)
                m_Bar.AddItem(info.Item);
        }
    }

    /// <summary>
    /// A bar command. Each place it shows is a ToolStrip item that follows Caption, Enabled and
    /// Visibility (only Always and OnlyInRuntime show) and raises ItemClick, sender the item.
    /// </summary>
    public class BarItem : Component
    {
        string m_Caption = "";
        bool m_Enabled = true;
        BarItemVisibility m_Visibility = BarItemVisibility.Always;
        readonly List<ToolStripItem> m_Views = new List<ToolStripItem>();

        public string Name { get; set; } = "";
        public int Id { get; set; } = -1;
        public object Tag { get; set; }
        public BarManagerCategory Category { get; set; }
        public BarManager Manager { get; set; }
        internal bool Linked { get; set; }

        public event ItemClickEventHandler ItemClick;

        public string Caption
        {
            get { return m_Caption; }
            set
            {
                m_Caption = value ?? "";
                foreach (ToolStripItem v in m_Views)
                    v.Text = m_Caption;
            }
        }
        public bool Enabled
        {
            get { return m_Enabled; }
            set
            {
                m_Enabled = value;
                foreach (ToolStripItem v in m_Views)
                    v.Enabled = value;
            }
        }
        public BarItemVisibility Visibility
        {
            get { return m_Visibility; }
            set
            {
                m_Visibility = value;
                foreach (ToolStripItem v in m_Views)
                    v.Visible = Shown;
            }
        }
        bool Shown { get { return m_Visibility == BarItemVisibility.Always || m_Visibility == BarItemVisibility.OnlyInRuntime; } }

        /// <summary>Raises ItemClick as a click on the item does; a disabled item does nothing.</summary>
        public void PerformClick() { OnClick(null); }

        void OnClick(BarItemLink link)
        {
            if (m_Enabled)
                ItemClick?.Invoke(this, new ItemClickEventArgs(this, link));
        }

        // A button on a bar, a menu entry in a drop-down.
        protected virtual ToolStripItem NewView(bool inMenu)
        {
            return inMenu ? new ToolStripMenuItem() : new ToolStripButton();
        }

        internal ToolStripItem CreateView(BarItemLink link, bool inMenu)
        {
            ToolStripItem v = NewView(inMenu);
            v.Text = m_Caption;
            v.Enabled = m_Enabled;
            v.Visible = Shown;
            v.Tag = this;
            if (!(this is BarSubItem))
                v.Click += (s, e) => OnClick(link);
            m_Views.Add(v);
            return v;
        }

        // Empties a ToolStrip item list, forgetting the views it held (drop-downs included).
        internal static void ClearViews(ToolStripItemCollection items)
        {
            foreach (ToolStripItem v in items)
            {
                if (v is ToolStripDropDownItem dd)
                    ClearViews(dd.DropDownItems);
                (v.Tag as BarItem)?.m_Views.Remove(v);
            }
            items.Clear();
        }
    }

    public class BarButtonItem : BarItem
    {
        public BarButtonItem() { }
        /// <summary>Makes the item and adds it to the manager's Items.</summary>
        public BarButtonItem(BarManager manager, string caption)
        {
            Caption = caption;
            manager.Items.Add(this);
        }
    }

    /// <summary>
    /// A drop-down of linked items. Opening it raises GetItemData first (handlers may refill
    /// ItemLinks), then shows the links.
    /// </summary>
    public class BarSubItem : BarItem
    {
        public BarSubItem()
        {
            ItemLinks = new BarItemLinks(null);
        }

        public BarItemLinks ItemLinks { get; }
        public event EventHandler GetItemData;

        public BarItemLink AddItem(BarItem item) { return ItemLinks.Add(item); }

        protected override ToolStripItem NewView(bool inMenu)
        {
            ToolStripDropDownItem dd = inMenu ? new ToolStripMenuItem() : new ToolStripDropDownButton();
            Fill(dd);
            dd.DropDownOpening += (s, e) =>
            {
                GetItemData?.Invoke(this, EventArgs.Empty);
                Fill(dd);
            };
            return dd;
        }

        void Fill(ToolStripDropDownItem dd)
        {
            ClearViews(dd.DropDownItems);
            foreach (BarItemLink link in ItemLinks)
                dd.DropDownItems.Add(link.Item.CreateView(link, true));
        }
    }

    /// <summary>
    /// This stub holds only a manager and some settings. It has no item links and no way to show
    /// the menu, unlike the DevExpress PopupMenu, which has ItemLinks and ShowPopup.
    /// </summary>
    public class PopupMenu : Component, ISupportInitialize
    {
        public PopupMenu() { }
        public PopupMenu(IContainer container) { container?.Add(this); }
        public BarManager Manager { get; set; }
        public string Name { get; set; }
        public bool ShowCaption { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }
}
