/*
 * Exercises the main window's tabbed views container, a docked panel and the static bar-item
 * helpers. Fake<T> builds interface implementations from a dictionary so IProjectUI and project
 * objects can be handed to panels. PageCtrl and TestPanel are minimal subclasses that expose
 * protected members and count calls. The container tests track pages by id, selection, disposal
 * and notification registration, and the panel tests drive button loading and reset through
 * notifications. The bar tests go through OnMain, which sets ilLIB.MainForm so BarMngr's static
 * lookups reach a prepared main window, and reset it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraTab;
using ILVSLib;
using ILVSLib.Notifications;
using Xunit;

namespace valleNia.Tests
{
    /// <summary>An interface handed in by a caller: members answer from Values, else their default.</summary>
    public class Fake<T> : RealProxy
    {
        /// <summary>
        /// Keys are member names, with property getters listed under the property name without the
        /// get_ prefix.
        /// </summary>
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public Fake() : base(typeof(T)) { }
        public T Obj { get { return (T)GetTransparentProxy(); } }
        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var m = (MethodInfo)call.MethodBase;
            object v;
            // A member missing from Values gets a default instance when it returns a value type,
            // since null cannot stand for one; reference types and void get null. For example a
            // missing bool property reads false and ProjGID reads Guid.Empty unless set.
            if (!Values.TryGetValue(m.Name.Replace("get_", ""), out v) && m.ReturnType.IsValueType && m.ReturnType != typeof(void))
                v = Activator.CreateInstance(m.ReturnType);
            return new ReturnMessage(v, null, 0, call.LogicalCallContext, call);
        }
    }

    /// <summary>
    /// A bare page control that is a notification client, so the container can register and
    /// unregister it; it handles nothing.
    /// </summary>
    public class PageCtrl : ilUserControl, INotificationClient
    {
        public Guid NtfctnClientId { get { return Guid.Empty; } }
        public Guid NtfctnGroupId { get { return Guid.Empty; } }
        public NotificationClientClass NtfctnClass { get { return NotificationClientClass.ProjectUI; } }
        public bool HandleNotification(INotificationMessage message) { return false; }
    }

    public class TestPanel : MainCtrl
    {
        /// <summary>
        /// VisCalls counts SetButtonsVisibility calls and Activated records ActivateCtrl, so tests
        /// can see when the base class invokes them.
        /// </summary>
        public int VisCalls; public bool Activated;
        public TestPanel(IProjectUI ui) : base(ui) { }
        public override void AddButtons()
        {
            foreach (var i in new[] { BarMngrItem.bbiUndo, BarMngrItem.bbiExit, BarMngrItem.bbiAbout })
                bmMain.Items.Add(new BarButtonExn() { Item = i });
        }
        protected override void SetButtonsVisibility() { VisCalls++; }
        protected override void ActivateCtrl() { Activated = true; }
        public BarItem Btn(string n) { return GetButton(n); }
        public BarItem Btn(BarMngrItem i) { return GetButton(i); }
        public void Vis(BarMngrItem i, bool s) { SetBtnVisibility(i, s); }
        public void Vis(string n, bool s) { SetBtnVisibility(n, s); }
        public void Able(BarMngrItem i, bool s) { SetBtnAbility(i, s); }
        public void Able(string n, bool s) { SetBtnAbility(n, s); }
    }

    public class UiTests
    {
        /// <summary>
        /// Pages and panels here report an empty group id, so they are looked up under Guid.Empty.
        /// </summary>
        static bool Registered(object c) { return NotificationsManager.Clients(Guid.Empty).Contains(c); }

        // J12: the views container of the main window
        [Fact]
        public void AddUserControlKeepsOnePagePerId()
        {
            using (var frm = new MainFrm())
            {
                frm.Show();
                toXtraTab vc = frm.ViewsContainer;
                var c1 = new PageCtrl() { Text = "One" };
                XtraTabPage p1 = vc.AddUserControl(c1, "id1");
                XtraTabPage p2 = vc.AddUserControl(new PageCtrl() { Text = "Two" }, "id2");
                Assert.Same(p2, vc.SelectedTabPage);
                var dup = new PageCtrl();
                // The new control for a duplicate id is neither parented nor registered, and no
                // third page appears.
                Assert.Same(p1, vc.AddUserControl(dup, "id1"));   // the open page is only selected
                Assert.Same(p1, vc.SelectedTabPage);
                Assert.Equal(2, vc.TabPages.Count);
                Assert.Null(dup.Parent);
                Assert.False(Registered(dup));
                Assert.Same(c1, vc.FormInTabPage(p1));
                Assert.Equal("One", p1.Text);
                Assert.Equal(DockStyle.Fill, c1.Dock);
                Assert.True(Registered(c1));
                Assert.Same(p2, vc.FormIsOpen("id2"));
                Assert.Null(vc.FormIsOpen("nope"));
                Assert.True(vc.ShowPage("id2"));
                Assert.False(vc.ShowPage("nope"));
                Assert.Same(p2, vc.SelectedTabPage);
                var c3 = new PageCtrl();
                // An empty id falls back to the control's FrmCode, here PageCtrl, and that becomes
                // the page tag.
                XtraTabPage p3 = vc.AddUserControl(c3, "");   // no id: the control's FrmCode
                Assert.Equal("PageCtrl", p3.Tag);
                Assert.Same(c3, vc.FormInTabPage(vc.FormIsOpen("PageCtrl")));
                // The pages are copied to a list first because CloseForm removes them from the
                // collection being walked.
                foreach (XtraTabPage p in vc.TabPages.ToList()) vc.CloseForm(p);
                Assert.Equal(0, vc.TabPages.Count);
            }
        }

        [Fact]
        public void PageWithoutControlStaysAndDisabledContainerStaysDisabled()
        {
            using (var frm = new MainFrm())
            {
                frm.Show();
                toXtraTab vc = frm.ViewsContainer;
                vc.Enabled = false;
                // A null control still gets a selected page with a placeholder caption, and adding
                // it does not re-enable the disabled container.
                XtraTabPage p = vc.AddUserControl(null, "empty");
                Assert.False(vc.Enabled);
                Assert.Same(p, vc.SelectedTabPage);
                Assert.Equal("Temp1", p.Text);
                Assert.Null(vc.FormInTabPage(p));
                // Closing a page with no control leaves it open, so it is still found by id.
                vc.CloseForm(p);
                Assert.Same(p, vc.FormIsOpen("empty"));
                var other = new toXtraTab();   // a page of another container is left alone
                var c = new PageCtrl();
                XtraTabPage op = other.AddUserControl(c, "o");
                // A page from another container is ignored; only its own container can close it.
                vc.CloseForm(op);
                Assert.Same(op, other.FormIsOpen("o"));
                other.CloseForm(op);
                Assert.Null(other.FormIsOpen("o"));
                other.Dispose();
            }
        }

        [Fact]
        public void CloseFormRemovesDisposesAndKeepsSelection()
        {
            using (var frm = new MainFrm())
            {
                frm.Show();
                toXtraTab vc = frm.ViewsContainer;
                var c = new PageCtrl[3];
                var p = new XtraTabPage[3];
                for (int i = 0; i < 3; i++) p[i] = vc.AddUserControl(c[i] = new PageCtrl(), "f" + i);
                vc.ShowPage("f1");
                vc.CloseForm(p[1]);   // the selected page: selection to the previous one
                Assert.Equal(2, vc.TabPages.Count);
                // A null TabControl shows the page was removed from the container; its control is
                // disposed and unregistered as well.
                Assert.Null(p[1].TabControl);
                Assert.True(c[1].IsDisposed);
                Assert.False(Registered(c[1]));
                Assert.Same(p[0], vc.SelectedTabPage);
                vc.CloseForm(p[2]);   // a page after the selected one
                Assert.Same(p[0], vc.SelectedTabPage);
                Assert.True(c[2].IsDisposed);
                vc.CloseForm(p[0]);
                Assert.False(Registered(c[0]));
            }
        }

        [Fact]
        public void ControlToTabTagsAndRegistersAndPagesFoundByName()
        {
            using (var frm = new MainFrm())
            {
                toXtraTab vc = frm.ViewsContainer;
                var tp = new XtraTabPage() { Name = "pg", Tag = "t1" };
                vc.TabPages.Add(tp);
                var c = new PageCtrl() { Text = "Ctl" };
                // ControlToTab copies the page tag to the control and the control's text to the
                // page, fills the page and registers the control.
                vc.ControlToTab(tp, c);
                Assert.Equal("t1", c.Tag);
                Assert.Equal("Ctl", tp.Text);
                Assert.Equal(DockStyle.Fill, c.Dock);
                Assert.Same(c, vc.FormInTabPage(tp));
                Assert.True(Registered(c));
                Assert.Same(tp, vc.GetPageByName("pg"));
                // Pages are found by Name, not by Tag.
                Assert.Null(vc.GetPageByName("t1"));
                vc.CloseForm(tp);
                Assert.False(Registered(c));
            }
        }

        // J13: a docked panel
        static TestPanel Panel(Fake<IProjectUI> ui, Guid g)
        {
            // The fake project carries the given ProjGID, so resets sent for that id reach this
            // panel and resets for other ids are ignored.
            var proj = new Fake<IProjectDomainExt>();
            proj.Values["ProjGID"] = g;
            ui.Values["Proj"] = proj.Obj;
            return new TestPanel(ui.Obj);
        }

        [Fact]
        public void PanelLoadsButtonsAndResetsThemOnProjectLevelEnter()
        {
            var ui = new Fake<IProjectUI>();
            Guid g = Guid.NewGuid();
            TestPanel p = Panel(ui, g);
            // The panel ends up registered as a notification client; the finally removes it so
            // later tests' notifications cannot reach it.
            try
            {
                // Before the panel is shown its buttons are not loaded, so a reset for its project
                // does nothing.
                Notify.SetButtons(g);   // no buttons yet: nothing to set
                Assert.Equal(0, p.VisCalls);
                using (var f = new Form())
                {
                    f.Controls.Add(p);
                    f.Show();
                    // Pumping messages lets the panel's load run; the name lookup that follows
                    // ignores case.
                    Application.DoEvents();
                    Assert.Equal("Undo", p.Btn("BBIUNDO").Caption);   // loaded and captioned from the resource
                    p.Vis(BarMngrItem.bbiAbout, false);
                    // With IsDrawing true, a reset for this project disables the visible buttons
                    // and counts one SetButtonsVisibility call; another project's reset does
                    // nothing.
                    ui.Values["IsDrawing"] = true;
                    Notify.SetButtons(Guid.NewGuid());   // another project's panels
                    Assert.Equal(0, p.VisCalls);
                    Notify.SetButtons(g);
                    Assert.Equal(1, p.VisCalls);
                    Assert.False(p.Btn(BarMngrItem.bbiUndo).Enabled || p.Btn("bbiExit").Enabled);
                    Assert.True(p.Btn("bbiAbout").Enabled);   // hidden: left as it is
                    ui.Values["IsDrawing"] = false;
                    // A RefreshLocked message does not re-enable the buttons, even with IsDrawing
                    // now false; ProjectLevelEnter does, and reports the message handled.
                    p.HandleNotification(new ProjectViewNotificationMessage(ProjectViewNotificationCode.RefreshLocked, g, null));
                    Assert.False(p.Btn("bbiUndo").Enabled);
                    Assert.True(p.HandleNotification(new ProjectViewNotificationMessage(ProjectViewNotificationCode.ProjectLevelEnter, g, null)));
                    Assert.True(p.Btn("bbiUndo").Enabled && p.Btn("bbiExit").Enabled);
                    // Activation only takes effect after pending messages are processed.
                    p.DoActivate();
                    Application.DoEvents();
                    Assert.True(p.Activated);
                }
            }
            finally { NotificationsManager.RemoveNotificationClient(p); }
        }

        [Fact]
        public void PanelButtonsByEnumAndNameAndUnknownThrows()
        {
            var ui = new Fake<IProjectUI>();
            TestPanel p = Panel(ui, Guid.NewGuid());
            try
            {
                using (var f = new Form())
                {
                    f.Controls.Add(p);
                    f.Show();
                    Application.DoEvents();
                    p.Vis(BarMngrItem.bbiExit, false);
                    // Hiding sets Never and showing sets Always.
                    Assert.Equal(BarItemVisibility.Never, p.Btn("bbiExit").Visibility);
                    p.Vis("BBIEXIT", true);
                    Assert.Equal(BarItemVisibility.Always, p.Btn("bbiExit").Visibility);
                    p.Able(BarMngrItem.bbiUndo, false);
                    Assert.False(p.Btn("bbiUndo").Enabled);
                    p.Able("bbiundo", true);
                    Assert.True(p.Btn("bbiUndo").Enabled);
                    // Looking up a missing button gives null, but changing its visibility throws
                    // with the button's name in the message.
                    Assert.Null(p.Btn(BarMngrItem.bbiNewProject));
                    Assert.Equal("Button bbiNewProject not found", Assert.Throws<ilSNHException>(() => p.Vis(BarMngrItem.bbiNewProject, true)).Message);
                    ui.Values["CurOperationModeBase"] = new Fake<IOperationModeBase>().Obj;
                    // CurOperationModeBase stays null until the UI reports an active document
                    // control, even when an operation mode is set.
                    Assert.Null(p.CurOperationModeBase);   // no active document
                    ui.Values["ActiveDocumentCtrl"] = new UserControl();
                    Assert.NotNull(p.CurOperationModeBase);
                }
            }
            finally { NotificationsManager.RemoveNotificationClient(p); }
        }

        [Fact]
        public void PanelExistsNeedsEveryFlag()
        {
            // PanelExists is true only when every flag asked for is set; dpNone asked of dpNone
            // counts as present.
            var pnls = ProjectPanel.dpMsrmnts | ProjectPanel.dpWBS;
            Assert.True(pnls.PanelExists(ProjectPanel.dpWBS));
            Assert.False(pnls.PanelExists(ProjectPanel.dpWBS | ProjectPanel.dpRebars));
            Assert.True(ProjectPanel.dpNone.PanelExists(ProjectPanel.dpNone));
        }

        // J14: bar items of the main window
        static void OnMain(Action<MainFrm> test)
        {
            using (var frm = new MainFrm())
            {
                // PrepareControls fills the bar manager without showing the window; setting
                // ilLIB.MainForm lets BarMngr's static lookups find it, and the finally clears it
                // for the next test.
                frm.PrepareControls(frm.BarManager);
                ilLIB.MainForm = frm;
                try { test(frm); }
                finally { ilLIB.MainForm = null; }
            }
        }

        [Fact]
        public void GetItemFindsTheMainWindowsItemByName() => OnMain(frm =>
        {
            BarItem undo = BarMngr.GetItem(BarMngrItem.bbiUndo);
            Assert.Equal(BarMngrItem.bbiUndo, ((BarButtonExn)undo).Item);
            Assert.Equal("Undo", undo.Caption);
            Assert.Same(undo, frm.BarManager.GetItem(BarMngrItem.bbiUndo));
            Assert.True(undo.IsBarItem(BarMngrItem.bbiUndo));
            Assert.False(undo.IsBarItem(BarMngrItem.bbiExit));
            // After renaming in upper case, the main window's lookup still finds the item, while
            // the bar manager's own lookup needs the exact name.
            undo.Name = "BBIUNDO";   // the main window's list matches any case, the manager exactly
            Assert.Same(undo, BarMngr.GetItem(BarMngrItem.bbiUndo));
            Assert.Null(frm.BarManager.GetItem(BarMngrItem.bbiUndo));
        });

        [Fact]
        public void BarItemSettersAndMissingItems() => OnMain(frm =>
        {
            BarMngr.SetBarItemVisibility(BarMngrItem.bbiExit, false);
            Assert.False(BarMngrItem.bbiExit.IsVisible());
            BarMngr.SetBarItemVisibility(BarMngrItem.bbiExit, true);
            Assert.True(BarMngrItem.bbiExit.IsVisible());
            // Only Always counts as visible; OnlyInRuntime reads as hidden.
            BarMngr.GetItem(BarMngrItem.bbiExit).Visibility = BarItemVisibility.OnlyInRuntime;
            Assert.False(BarMngrItem.bbiExit.IsVisible());
            BarMngr.SetBarItemEnabled(BarMngrItem.bbiExit, false);
            Assert.False(BarMngrItem.bbiExit.IsEnabled());
            Assert.True(BarMngrItem.bbiAbout.IsEnabled());
            BarItem about = BarMngr.GetItem(BarMngrItem.bbiAbout);
            // Once an item is gone from the main window's list, setters skip it and both queries
            // read false.
            frm.BarItems.Remove(about);   // not on the main window: ignored, reads false
            BarMngr.SetBarItemEnabled(BarMngrItem.bbiAbout, false);
            Assert.True(about.Enabled);
            Assert.False(BarMngrItem.bbiAbout.IsEnabled() || BarMngrItem.bbiAbout.IsVisible());
            Assert.Null(BarMngr.GetItem(BarMngrItem.bbiAbout));
        });

        [Fact]
        public void GetDataHandlerRunsWhenTheDropDownOpens() => OnMain(frm =>
        {
            frm.Show();
            var sub = BarMngr.GetItem(BarMngrItem.bbiSubMeasurements);
            int n = 0;
            BarMngr.SetBarItemGetData(BarMngrItem.bbiSubMeasurements, (s, e) => n++);
            // The Undo handler never runs, since a plain button has no drop-down to open; only the
            // sub-item's handler fires, once per opening.
            BarMngr.SetBarItemGetData(BarMngrItem.bbiUndo, (s, e) => n += 100);   // a button has no drop-down
            // The sub-item's drop-down is the strip button whose Tag is that bar item.
            var dd = frm.BarManager.Bars[0].Strip.Items.OfType<ToolStripDropDownButton>().Single(v => v.Tag == sub);
            dd.ShowDropDown();
            dd.HideDropDown();
            Assert.Equal(1, n);
        });

        [Fact]
        public void FillDropDownRefillsWithoutDuplicates() => OnMain(frm =>
        {
            string file = Path.GetTempFileName();
            try
            {
                BarManager bm = frm.BarManager;
                var sub = (BarSubItem)BarMngr.GetItem(BarMngrItem.bbiSubStrcrlElmnt);
                var cat = new BarManagerCategory("docs");
                int clicks = 0;
                ItemClickEventHandler h = (s, e) => clicks++;
                // Three entry forms are used: Caption and Tag pairs, a plain string used as both
                // caption and tag, and an existing file path shown by file name with the full path
                // as tag.
                sub.FillDropDown(new List<string> { "Caption=First;Tag=a", "B", file }, h, cat);
                int count = bm.Items.Count;
                var items = sub.ItemLinks.Select(l => l.Item).ToList();
                Assert.Equal(new[] { "First", "B", Path.GetFileName(file) }, items.Select(i => i.Caption));
                Assert.Equal(new object[] { "a", "B", file }, items.Select(i => i.Tag));
                Assert.Same(cat, items[0].Category);
                // Refilling reuses the item whose tag matches, here a against A, and updates its
                // caption; the manager's item count does not grow, and the dropped third entry
                // loses its link.
                sub.FillDropDown(new List<string> { "Caption=Again;Tag=A", "B" }, h, cat);
                Assert.Equal(count, bm.Items.Count);
                Assert.Equal(2, sub.ItemLinks.Count);
                Assert.Same(items[0], sub.ItemLinks[0].Item);
                Assert.Equal("Again", items[0].Caption);
                // One click after two fills fires the handler once, so refilling does not attach
                // it twice.
                items[0].PerformClick();
                Assert.Equal(1, clicks);
                // A null list empties the drop-down.
                sub.FillDropDown(null, h, cat);
                Assert.Equal(0, sub.ItemLinks.Count);
            }
            finally { File.Delete(file); }
        });
    }
}
