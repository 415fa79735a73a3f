/*
 * Base user control for project panels. It owns a DevExpress bar manager with a tools bar, a
 * hidden main menu, a hidden status bar and a popup menu, and gives derived panels virtual hooks
 * to add and reset buttons. When built with a project UI it registers for project notifications,
 * and entering the project level re-runs SetButtons. On load it calls AddButtons, then
 * PrepareControls, then UpdateRepositoryItems, so buttons exist before they are prepared. Helpers
 * find buttons by name to show, hide, enable or disable them, and a flags extension tests whether
 * a panel set contains given panels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using ILVSLib;
using ILStandardLIB;
using System.Reflection;
using System.Resources;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;
using System.Linq;
using Extensions;
using DevExpress.Utils.Menu;
using VectorDraw.Professional.Constants;
using System.Windows.Forms;

namespace valleNia
{
    using System;
    using System.Collections.Generic;

    using ILVSLib;

    using VectorDraw.Render;

    public class MainCtrl : ilUserControl, INotificationClient, IMainCtrl
    {
        /// <summary>
        /// Owns every button of the control; its Items collection drives ButtonsInitialized,
        /// SetButtons and the name lookups below.
        /// </summary>
        protected BarManager bmMain;
        protected Bar bar1;
        private Bar bar2;
        private Bar bar3;
        private BarDockControl barDockControlTop;
        private BarDockControl barDockControlBottom;
        private BarDockControl barDockControlLeft;
        private BarDockControl barDockControlRight;
        protected DevExpress.XtraBars.PopupMenu ppMain;

        // FILDS /////////////////////////////////////////////////////////////
        protected bool IsInitialized = false;

        // P R O P E R T I E S ///////////////////////////////////////////////
        public virtual Guid NtfctnClientId { get { return Guid.Empty; } }
        /// <summary>
        /// Notifications are grouped by the project GID, so this getter needs ProjUI set; with the
        /// parameterless constructor ProjUI stays null until it is assigned.
        /// </summary>
        public Guid NtfctnGroupId { get { return Proj.ProjGID; } }
        public NotificationClientClass NtfctnClass { get { return NotificationClientClass.ProjectUI; } }
        // interface IMainCtrl
        public IProjectUI ProjUI { get; set; }
        /// <summary>
        /// Returns null while no document control is active, without asking ProjUI for a mode.
        /// </summary>
        public IOperationModeBase CurOperationModeBase { get { return ProjUI.ActiveDocumentCtrl == null ? null : ProjUI.CurOperationModeBase; } }
        public IProjectDomainExt Proj { get { return ProjUI.Proj; } }
        protected DevExpress.XtraBars.Docking.DockPanel ParentDock { get { return Parent as DevExpress.XtraBars.Docking.DockPanel; } }
        // end of interface

        public bool IsOnActivePanel { get { return ProjUI.IsOnActivePanel(this); } }
        // true after DocumentManager and other controls are prepared (at least part of ButtonsContainers are initialized)
        protected bool ButtonsInitialized { get { return bmMain.Items.Count > 0; } }

        public MainCtrl()
        {
            InitializeComponent();
        }
        // This one is called only from ProjectFrm ( everyone else has default crt using IProjectUI - ProjFrm has its own delegate )
        public MainCtrl(IProjectUI projUI)
        {
            InitializeComponent();
            this.ProjUI = projUI;
            // Registration happens only in this constructor, so controls made with the
            // parameterless one receive no notifications.
            ILVSLib.Notifications.NotificationsManager.AddNotificationClient ( this );
        }

        // Virtual Methods ///////////////////////////////////////////////////////////////////////
        public virtual void DoActivate()
        {
            // Posts ActivateCtrl to the control's message loop so it runs after the current event
            // finishes; BeginInvoke needs the control's window handle to exist.
            this.BeginInvoke(new MethodInvoker(ActivateCtrl));
        }
        protected virtual void ActivateCtrl()
        {
        }
        protected override void OnLoad(EventArgs e)
        {
            // In the designer nothing runs, not even base.OnLoad, so no buttons are built and
            // ProjUI is not touched.
            if (DesignMode)
                return;
            base.OnLoad(e);
            AddButtons();   // add control buttons
            // Runs after AddButtons so that buttons added by a derived class are included.
            PrepareControls(bmMain, null, valleNiaExt.RsrcMainFrmName, false);
            UpdateRepositoryItems(false);   // Don't load anything
        }
        public virtual void AddButtons()
        {
        }
        protected virtual void UpdateRepositoryItems(bool updateDataSource)
        {   // updateDataSource indicates update source or full reloading
        }
        protected virtual void SetButtonsVisibility()
        {
            // here we change visibility of the 'buttons'
            // to switch to main menu for example - Visibility = false for the buttons on this.bmMain
            // and Visibility = true for some buttons on the main menu bmolMain
        }
        // In overloaded methods the first params are defined but in all the other last one is missing
        protected virtual void SetButtons(object prms=null)     // if prms==null - set buttons to default state 
        {
            // Before any item exists there is nothing to set, so notifications that arrive early
            // are ignored.
            if (!ButtonsInitialized)
                return;
            SetButtonsVisibility();
            // Visibility is settled first, so only items left visible get Enabled set, and they
            // are disabled while ProjUI reports drawing. Hidden items keep their current state.
            foreach (BarItem itm in bmMain.Items)
                if (itm.Visibility == BarItemVisibility.Always)
                    itm.Enabled = !ProjUI.IsDrawing;
        }
        // Notification Handler -> an entrance for processing notification messages that come from all clients registered on clients group.
        public virtual bool HandleNotification(INotificationMessage message)
        {
            if (message is ProjectViewNotificationMessage)
            {
                switch ((message as ProjectViewNotificationMessage).Code)
                {
                    case ProjectViewNotificationCode.ProjectLevelEnter:
                        SetButtons();
                        break;
                }
            }
            // Every message is reported as handled, including ones this control ignores.
            return true;
        }

        protected BarItem GetButton(BarMngrItem item) { return BarMngr.GetItem(this.bmMain, item); }
        /// <summary>
        /// The name match ignores case and returns the first hit. When nothing matches it calls
        /// ilLIB.ThrowExceptionSNH and otherwise returns null, which is why the setters below check
        /// for null.
        /// </summary>
        protected BarItem GetButton(string btnName)
        {
            foreach (BarItem itm in bmMain.Items)
                if (string.Compare(itm.Name, btnName, true) == 0)
                    return itm;
            ilLIB.ThrowExceptionSNH(string.Format("Button {0} not found", btnName));
            return null;
        }

        protected void SetBtnVisibility(BarMngrItem item, bool showButton)
        {
            // Looks the button up by the text of the enum member, not through BarMngr.GetItem, so
            // the item's Name must equal that text apart from case. Hidden buttons get Never and
            // are skipped by SetButtons.
            BarItem btn = GetButton(item.ToString());
            if (btn != null)
                btn.Visibility = showButton ? BarItemVisibility.Always : BarItemVisibility.Never;
        }
        protected void SetBtnVisibility(string btnName, bool showButton)
        {
            BarItem btn = GetButton(btnName);
            if (btn != null)
                btn.Visibility = showButton ? BarItemVisibility.Always : BarItemVisibility.Never;
        }
        protected void SetBtnAbility(BarMngrItem item, bool enableButton)
        {
            // For visible buttons, the Enabled value set here is overwritten by the next
            // SetButtons call.
            BarItem btn = GetButton(item.ToString());
            if (btn != null)
                btn.Enabled = enableButton;
        }
        protected void SetBtnAbility(string btnName, bool enableButton)
        {
            BarItem btn = GetButton(btnName);
            if (btn != null)
                btn.Enabled = enableButton;
        }

        // virtual functions //////////////
        protected virtual Control GetClickedControl(object sender) { return null; }

        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            // Only the designer-owned components container is released here, before base.Dispose
            // runs.
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.bmMain = new DevExpress.XtraBars.BarManager(this.components);
            this.bar1 = new DevExpress.XtraBars.Bar();
            this.bar2 = new DevExpress.XtraBars.Bar();
            this.bar3 = new DevExpress.XtraBars.Bar();
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.ppMain = new DevExpress.XtraBars.PopupMenu(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.bmMain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ppMain)).BeginInit();
            this.SuspendLayout();
            // 
            // ttcCommon
            // 
            this.ttcCommon.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(161)));
            this.ttcCommon.Appearance.Options.UseFont = true;
            // 
            // bmMain
            // 
            this.bmMain.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
            this.bar1,
            this.bar2,
            this.bar3});
            this.bmMain.DockControls.Add(this.barDockControlTop);
            this.bmMain.DockControls.Add(this.barDockControlBottom);
            this.bmMain.DockControls.Add(this.barDockControlLeft);
            this.bmMain.DockControls.Add(this.barDockControlRight);
            this.bmMain.Form = this;
            this.bmMain.MainMenu = this.bar2;
            this.bmMain.MaxItemId = 1;
            this.bmMain.StatusBar = this.bar3;
            // 
            // bar1
            // 
            this.bar1.BarName = "Tools";
            this.bar1.DockCol = 0;
            this.bar1.DockRow = 0;
            this.bar1.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.bar1.OptionsBar.AllowQuickCustomization = false;
            this.bar1.OptionsBar.DrawBorder = false;
            this.bar1.OptionsBar.DrawDragBorder = false;
            this.bar1.OptionsBar.RotateWhenVertical = false;
            this.bar1.OptionsBar.UseWholeRow = true;
            this.bar1.Text = "Tools";
            // 
            // bar2
            // 
            this.bar2.BarName = "Main menu";
            this.bar2.DockCol = 0;
            this.bar2.DockRow = 1;
            this.bar2.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.bar2.OptionsBar.MultiLine = true;
            this.bar2.OptionsBar.UseWholeRow = true;
            this.bar2.Text = "Main menu";
            this.bar2.Visible = false;
            // 
            // bar3
            // 
            this.bar3.BarName = "Status bar";
            this.bar3.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Bottom;
            this.bar3.DockCol = 0;
            this.bar3.DockRow = 0;
            this.bar3.DockStyle = DevExpress.XtraBars.BarDockStyle.Bottom;
            this.bar3.OptionsBar.AllowQuickCustomization = false;
            this.bar3.OptionsBar.DrawDragBorder = false;
            this.bar3.OptionsBar.UseWholeRow = true;
            this.bar3.Text = "Status bar";
            this.bar3.Visible = false;
            // 
            // barDockControlTop
            // 
            this.barDockControlTop.CausesValidation = false;
            this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockControlTop.Location = new System.Drawing.Point(0, 0);
            this.barDockControlTop.Manager = this.bmMain;
            this.barDockControlTop.Size = new System.Drawing.Size(272, 41);
            // 
            // barDockControlBottom
            // 
            this.barDockControlBottom.CausesValidation = false;
            this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockControlBottom.Location = new System.Drawing.Point(0, 308);
            this.barDockControlBottom.Manager = this.bmMain;
            this.barDockControlBottom.Size = new System.Drawing.Size(272, 20);
            // 
            // barDockControlLeft
            // 
            this.barDockControlLeft.CausesValidation = false;
            this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockControlLeft.Location = new System.Drawing.Point(0, 41);
            this.barDockControlLeft.Manager = this.bmMain;
            this.barDockControlLeft.Size = new System.Drawing.Size(0, 267);
            // 
            // barDockControlRight
            // 
            this.barDockControlRight.CausesValidation = false;
            this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockControlRight.Location = new System.Drawing.Point(272, 41);
            this.barDockControlRight.Manager = this.bmMain;
            this.barDockControlRight.Size = new System.Drawing.Size(0, 267);
            // 
            // ppMain
            // 
            this.ppMain.Manager = this.bmMain;
            this.ppMain.Name = "ppMain";
            this.ppMain.ShowCaption = true;
            // 
            // MainCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.Name = "MainCtrl";
            this.Size = new System.Drawing.Size(272, 328);
            ((System.ComponentModel.ISupportInitialize)(this.bmMain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ppMain)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #endregion
    }
    // Extensions ///////////////////////////////////
    public static class ProjectPanelsLib
    {
        /// <summary>
        /// Flags test that is true only when every bit of pnl is also set in projectPanels. With
        /// projectPanels 6 and pnl 2, 6 &amp; 2 = 2 gives true; with pnl 3, 6 &amp; 3 = 2 gives
        /// false. A pnl of zero always gives true.
        /// </summary>
        public static bool PanelExists(this ProjectPanel projectPanels, ProjectPanel pnl)
        {
            return (projectPanels & pnl) == pnl;
        }
    }
}
