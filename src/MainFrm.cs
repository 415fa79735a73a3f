using System;
using System.Collections.Generic;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using ILVSLib;

namespace valleNia
{
    /// <summary>
    /// The main window: hosts the views container and the bars that the rest of the program uses.
    /// </summary>
    public class MainFrm : ilForm, IMainFrm
    {
        private toXtraTab m_ViewsContainer;
        private PictureEdit m_PictureEdit;
        private BarManager m_BarManager;
        private List<BarItem> m_BarItems = new List<BarItem>();

        public MainFrm()
        {
            Text = "valleNia";
            Size = new Size(1000, 700);
            m_ViewsContainer = new toXtraTab() { Dock = DockStyle.Fill };
            m_PictureEdit = new PictureEdit() { Dock = DockStyle.Fill, Visible = false };
            Controls.Add(m_ViewsContainer);
            Controls.Add(m_PictureEdit);
            m_BarManager = new BarManager();
            m_BarManager.Bars.Add(new Bar() { BarName = "Main", Text = "Main", DockStyle = BarDockStyle.Top });
            m_BarManager.Form = this;
        }

        public toXtraTab ViewsContainer { get { return m_ViewsContainer; } }
        public PictureEdit PictureEdit { get { return m_PictureEdit; } }
        public List<BarItem> BarItems { get { return m_BarItems; } }
        public BarManager BarManager { get { return m_BarManager; } }
        public bool LayoutRestoredFromRegistry { get; set; }

        public void SetFormCaption(string caption) { Text = caption; }
        public void SetFormIcon(Icon icon) { Icon = icon; }

        /// <summary>
        /// The picture stands in place of the views while it is visible.
        /// </summary>
        public void SetFormPicture(bool isVisible)
        {
            m_PictureEdit.Visible = isVisible;
            m_ViewsContainer.Visible = !isVisible;
        }

        /// <summary>
        /// Adds a button (a drop-down for the sub-menus) for each bar item (those already there are
        /// kept) and captions them from the program's resource.
        /// </summary>
        public new void PrepareControls(BarManager bm, ResourceManager RsrcManager = null, string rsrcAuxContainers = null,
                                        bool loadLargeImages = false)
        {
            foreach (BarMngrItem item in Enum.GetValues(typeof(BarMngrItem)))
                if (item != BarMngrItem.bbiNone && bm.GetItem(item) == null)
                {
                    BarItem btn = item == BarMngrItem.bbiSubMeasurements || item == BarMngrItem.bbiSubStrcrlElmnt
                        ? new BarSubItem() { Name = item.ToString() } : new BarButtonExn() { Item = item };
                    bm.Items.Add(btn);
                    m_BarItems.Add(btn);
                }
            base.PrepareControls(bm, RsrcManager, rsrcAuxContainers ?? valleNiaExt.RsrcMainFrmName, loadLargeImages);
        }

        public void DoActivate() { Activate(); }
    }
}
