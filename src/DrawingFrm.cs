/*
 * Hosts a drawing in a form whose steps are supplied by subclass hooks. On load, LoadDrawing fills
 * the drawing and its relationships are then read from the document. Save and close runs DoChecks,
 * writes the relationships back into the document and calls StoreDrawing. It then closes the form
 * and sets DialogResult to OK.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.BandedGrid;
using vdControls;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdFigures;
using ILVSLib;
using Activatar;
using ILVSLib.Notifications;
using ILStandardLIB;

namespace valleNia
{
  public partial class DrawingFrm : ilForm
  {
    
    /// <summary>
    /// Read from the control on every access, so it always follows whichever document is active.
    /// </summary>
    public VectorDraw.Professional.vdObjects.vdDocument vdDoc {get { return vdfcDrawing.BaseControl.ActiveDocument; }
    }
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public DocRelationships vdDocRelationships { get; set; }

    public DrawingFrm()
    {
      InitializeComponent();
    }
    void DrawingFrm_Load(object sender, EventArgs e) {
      LoadDrawing();
      // Runs after LoadDrawing so that the relationships are read from the drawing just loaded.
      vdDocRelationships = DocRelationships.Load(vdDoc);
      vdfcDrawing.HideStyles(false);
      vdDoc.OsnapModePreserve = true;
      vdDoc.OrthoMode= false;
    }
    void bbiSaveAndClose_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
      // A failed check leaves the form open; the relationships are written into the document
      // before StoreDrawing runs.
      if (!DoChecks()) return;
      vdDocRelationships.Store(vdDoc);
      StoreDrawing();
      Close();
      this.DialogResult = DialogResult.OK;
    }
    protected virtual void LoadDrawing() { }
    protected virtual void StoreDrawing() { }
    protected virtual bool DoChecks() { return true; }
  }
}
