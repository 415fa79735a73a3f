// Stand-in for the DevExpress tab control (DevExpress.XtraTab): plain working replacement on WinForms TabControl, written from src/'s callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DevExpress.XtraTab
{
    /// <summary>
    /// Tab control. TabPages holds every page, hidden ones (PageVisible false) too; the WinForms
    /// tabs underneath show only the visible pages, in the same order.
    /// </summary>
    public class XtraTabControl : TabControl
    {
        public XtraTabControl()
        {
            TabPages = new XtraTabPageCollection(this);
        }

        public new XtraTabPageCollection TabPages { get; }
        internal TabPageCollection Shown { get { return base.TabPages; } }

        /// <summary>
        /// Null clears the selection; a hidden page or one of another control is not selected.
        /// </summary>
        public XtraTabPage SelectedTabPage
        {
            get { return SelectedTab as XtraTabPage; }
            set
            {
                if (value == null)
                    SelectedIndex = -1;
                else if (value.TabControl == this && value.PageVisible)
                    SelectedTab = value;
            }
        }

        /// <summary>
        /// Index into TabPages (hidden pages count); an index out of range leaves the selection.
        /// </summary>
        public int SelectedTabPageIndex
        {
            get { return SelectedTabPage == null ? -1 : TabPages.IndexOf(SelectedTabPage); }
            set
            {
                if (value >= 0 && value < TabPages.Count)
                    SelectedTabPage = TabPages[value];
            }
        }

        // Shows or hides a page's tab; a hidden selected page hands the selection to its neighbour.
        internal void SyncPage(XtraTabPage page)
        {
            int shownAt = Shown.IndexOf(page);
            if (page.PageVisible && shownAt < 0)
            {
                int at = 0;
                foreach (XtraTabPage p in TabPages)
                {
                    if (p == page)
                        break;
                    if (p.PageVisible)
                        at++;
                }
                Shown.Insert(at, page);
            }
            else if (!page.PageVisible && shownAt >= 0)
                HideTab(page, shownAt);
        }

        internal void HideTab(XtraTabPage page, int shownAt)
        {
            bool selected = SelectedTab == page;
            Shown.Remove(page);
            if (selected)
                SelectedIndex = Shown.Count == 0 ? -1 : Math.Min(shownAt, Shown.Count - 1);
        }
    }

    public class XtraTabPageCollection : IEnumerable<XtraTabPage>
    {
        readonly XtraTabControl m_Owner;
        readonly List<XtraTabPage> m_Pages = new List<XtraTabPage>();

        internal XtraTabPageCollection(XtraTabControl owner)
        {
            m_Owner = owner;
        }

        public int Count { get { return m_Pages.Count; } }
        public XtraTabPage this[int index] { get { return m_Pages[index]; } }
        public int IndexOf(XtraTabPage page) { return m_Pages.IndexOf(page); }

        public XtraTabPage Add(XtraTabPage page)
        {
            if (page.TabControl != null)
                page.TabControl.TabPages.Remove(page);
            m_Pages.Add(page);
            page.TabControl = m_Owner;
            m_Owner.SyncPage(page);
            return page;
        }

        public void Remove(XtraTabPage page)
        {
            if (page == null || !m_Pages.Remove(page))
                return;
            int shownAt = m_Owner.Shown.IndexOf(page);
            if (shownAt >= 0)
                m_Owner.HideTab(page, shownAt);
            page.TabControl = null;
        }

        public IEnumerator<XtraTabPage> GetEnumerator() { return m_Pages.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class XtraTabPage : TabPage
    {
        bool m_PageVisible = true;

        /// <summary>The owning tab control, null while the page belongs to none.</summary>
        public XtraTabControl TabControl { get; internal set; }

        /// <summary>False hides the page's tab; the page stays in its control's TabPages.</summary>
        public bool PageVisible
        {
            get { return m_PageVisible; }
            set
            {
                if (m_PageVisible == value)
                    return;
                m_PageVisible = value;
                TabControl?.SyncPage(this);
            }
        }
    }

    public class TabPageChangedEventArgs : EventArgs
    {
    }

    public class TabPageChangingEventArgs : TabPageChangedEventArgs
    {
    }
}
