namespace valleNia
{
  partial class DrawingFrm
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    
    public DevExpress.XtraBars.BarManager bmDrawing;
    public DevExpress.XtraBars.Bar bar1;
    public DevExpress.XtraBars.Bar bar2;
    public DevExpress.XtraBars.Bar bar3;
    private DevExpress.XtraBars.BarDockControl barDockControlTop;
    private DevExpress.XtraBars.BarDockControl barDockControlBottom;
    private DevExpress.XtraBars.BarDockControl barDockControlLeft;
    private DevExpress.XtraBars.BarDockControl barDockControlRight;

    public DevExpress.XtraBars.BarButtonItem bbiSave__AndClose;
    
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
        if (components != null)
        {
          components.Dispose();
        }
      }
			base.Dispose(disposing);
		}

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.bmDrawing = new DevExpress.XtraBars.BarManager(this.components);
      this.bar1 = new DevExpress.XtraBars.Bar();
      this.bbiSave__AndClose = new DevExpress.XtraBars.BarButtonItem();
      this.bar2 = new DevExpress.XtraBars.Bar();
      this.bar3 = new DevExpress.XtraBars.Bar();
      this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
      this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
      this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
      this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
      this.sccDrawing = new DevExpress.XtraEditors.SplitContainerControl();
      this.vdfcDrawing = new vdControls.vdFramedControl();
      ((System.ComponentModel.ISupportInitialize)(this.bmDrawing)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.sccDrawing)).BeginInit();
      this.sccDrawing.SuspendLayout();
      this.SuspendLayout();
      // 
      // ttcCommon
      // 
      this.ttcCommon.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(161)));
      this.ttcCommon.Appearance.Options.UseFont = true;
      // 
      // bmDrawing
      // 
      this.bmDrawing.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
            this.bar1,
            this.bar2,
            this.bar3});
      this.bmDrawing.DockControls.Add(this.barDockControlTop);
      this.bmDrawing.DockControls.Add(this.barDockControlBottom);
      this.bmDrawing.DockControls.Add(this.barDockControlLeft);
      this.bmDrawing.DockControls.Add(this.barDockControlRight);
      this.bmDrawing.Form = this;
      this.bmDrawing.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.bbiSave__AndClose});
      this.bmDrawing.MainMenu = this.bar2;
      this.bmDrawing.MaxItemId = 14;
      this.bmDrawing.StatusBar = this.bar3;
      // 
      // bar1
      // 
      this.bar1.BarName = "Tools";
      this.bar1.DockCol = 0;
      this.bar1.DockRow = 0;
      this.bar1.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
      this.bar1.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.bbiSave__AndClose)});
      this.bar1.OptionsBar.AllowQuickCustomization = false;
      this.bar1.OptionsBar.DisableCustomization = true;
      this.bar1.OptionsBar.DrawDragBorder = false;
      this.bar1.OptionsBar.UseWholeRow = true;
      this.bar1.Text = "Tools";
      // 
      // bbiSave__AndClose
      // 
      this.bbiSave__AndClose.Caption = "Save and close";
      this.bbiSave__AndClose.Id = 6;
      this.bbiSave__AndClose.Name = "bbiSave__AndClose";
      this.bbiSave__AndClose.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbiSaveAndClose_ItemClick);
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
      this.barDockControlTop.Manager = this.bmDrawing;
      this.barDockControlTop.Size = new System.Drawing.Size(946, 49);
      // 
      // barDockControlBottom
      // 
      this.barDockControlBottom.CausesValidation = false;
      this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.barDockControlBottom.Location = new System.Drawing.Point(0, 543);
      this.barDockControlBottom.Manager = this.bmDrawing;
      this.barDockControlBottom.Size = new System.Drawing.Size(946, 23);
      // 
      // barDockControlLeft
      // 
      this.barDockControlLeft.CausesValidation = false;
      this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
      this.barDockControlLeft.Location = new System.Drawing.Point(0, 49);
      this.barDockControlLeft.Manager = this.bmDrawing;
      this.barDockControlLeft.Size = new System.Drawing.Size(0, 494);
      // 
      // barDockControlRight
      // 
      this.barDockControlRight.CausesValidation = false;
      this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
      this.barDockControlRight.Location = new System.Drawing.Point(946, 49);
      this.barDockControlRight.Manager = this.bmDrawing;
      this.barDockControlRight.Size = new System.Drawing.Size(0, 494);
      // 
      // sccDrawing
      // 
      this.sccDrawing.Dock = System.Windows.Forms.DockStyle.Fill;
      this.sccDrawing.Location = new System.Drawing.Point(0, 49);
      this.sccDrawing.Name = "sccDrawing";
      this.sccDrawing.Panel1.Text = "Panel1";
      this.sccDrawing.Panel2.Controls.Add(this.vdfcDrawing);
      this.sccDrawing.Panel2.Text = "Panel2";
      this.sccDrawing.Size = new System.Drawing.Size(946, 494);
      this.sccDrawing.TabIndex = 10;
      this.sccDrawing.Text = "splitContainerControl1";
      // 
      // vdfcDrawing
      // 
      this.vdfcDrawing.AccessibleRole = System.Windows.Forms.AccessibleRole.Pane;
      this.vdfcDrawing.DisplayPolarCoord = false;
      this.vdfcDrawing.Dock = System.Windows.Forms.DockStyle.Fill;
      this.vdfcDrawing.HistoryLines = 2;
      this.vdfcDrawing.Location = new System.Drawing.Point(0, 0);
      this.vdfcDrawing.Name = "vdfcDrawing";
      this.vdfcDrawing.PropertyGridWidth = ((uint)(300u));
      this.vdfcDrawing.Size = new System.Drawing.Size(841, 494);
      this.vdfcDrawing.TabIndex = 6;
      // 
      // DrawingFrm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.ClientSize = new System.Drawing.Size(946, 566);
      this.Controls.Add(this.sccDrawing);
      this.Controls.Add(this.barDockControlLeft);
      this.Controls.Add(this.barDockControlRight);
      this.Controls.Add(this.barDockControlBottom);
      this.Controls.Add(this.barDockControlTop);
      this.Name = "DrawingFrm";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Load += new System.EventHandler(this.DrawingFrm_Load);
      ((System.ComponentModel.ISupportInitialize)(this.bmDrawing)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.sccDrawing)).EndInit();
      this.sccDrawing.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    public vdControls.vdFramedControl vdfcDrawing;
    public DevExpress.XtraEditors.SplitContainerControl sccDrawing;
    }
}
