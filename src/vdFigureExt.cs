/*
 * Extension helpers for VectorDraw figures: converting curves to polylines, flattening Z
 * coordinates, trimming against a rectangle, deleting on locked layers, highlight and grip
 * display, and tracking label inserts and calculation objects through extended properties. The
 * label methods share two properties on a figure. FigLabelsHandles holds document handles, which
 * ReplaceFigureLabelIds converts into layer ids stored in FigLabelsIds. GetFigureLabels and
 * ClearFigureLabels then read FigLabelsIds, so each of them first calls ReplaceFigureLabelIds.
 * Methods that change a figure usually finish with UpdateEx.
 */
using System;
using System.Collections.Generic;
using ExternalConnector;
using HostServices;
using ILVSLib;
using ILStandardLIB;
using exnHost;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Geometry;
using VectorDraw.Generics;

namespace valleNia {
  public static class vdFigureExt {
    public static void SetLineWeight(this vdFigure fig, vdLayer lr) {
      fig.LineWeight = lr.LineWeight;
      // The weight always follows the layer, but the INVISIBLE line type is set only for hatched
      // figures whose layer's GetLineWeight equals the non-visible id; other figures keep their
      // line type.
      if (fig.HasHatch() && lr.GetLineWeight() == vdLayerExt.NonVisibleLineTypeId)
        fig.LineType = lr.Document.LineTypes.FindName("INVISIBLE");
    }

    public static bool HasHatch(this vdFigure fig) {
      IvdHatchFigure ivdHatchFigure = fig as IvdHatchFigure;
      // Any figure implementing IvdHatchFigure without hatch properties counts as unhatched.
      if (ivdHatchFigure != null && ivdHatchFigure.HatchProperties != null)
        return true;

      return false;
    }

    public static bool KeepColor(this vdFigure fig) {
      // Only the exact string "1" counts, so "true" or " 1" return false.
      return fig.GetXPropStr("KeepColor") == "1";
    }

    public static void UpdateEx(this vdFigure fig) {
      fig.Update();
      fig.Invalidate();
    }

    /// <summary>
    /// Returns a polyline having cord points equal to original vdFigure, or null in case of failure.
    /// </summary>
    /// <param name="addToDoc">should it be put to vdDocument?</param>
    public static vdPolyline ToPolyline(this vdFigure fig, bool addToDoc) {
      // A polyline is returned as it is and is not added to the document again, even when addToDoc
      // is true.
      if (fig == null) return null;
      if (fig is vdPolyline) return fig as vdPolyline;

      vdPolyline pol = null;
      if (fig is vdLine)
        pol = (fig as vdLine).AsPolyline();
      else if (fig is vdArc)
        pol = (fig as vdArc).AsPolyline();
      else if (fig is vdRect)
        pol = (fig as vdRect).AsPolyline();
      else if (fig is vdCircle)
        pol = (fig as vdCircle).AsPolyline();
      else if (fig is vdEllipse) {
        // Ellipse sample points come back in the ellipse's own coordinates and are moved through
        // its ECS to world coordinates before becoming vertices.
        var pts = (fig as vdEllipse).GetSamplePoints(0, 0d);
        // An ellipse yielding no sample points leaves pol null, so the method returns null just as
        // it does for unsupported figure types.
        if (pts.Count > 0) {
          pol = new vdPolyline(fig.Document);
          fig.ECSMatrix.Transform(pts);
          pol.VertexList.AddRange(pts);
          pol.CopyXProps(fig);
        }
      }

      // A new polyline is registered, given document defaults and the source figure's layer, and
      // appended to the active layout rather than to the model.
      if (addToDoc && pol != null) {
        pol.SetUnRegisterDocument(fig.Document);
        pol.setDocumentDefaults();
        pol.Layer = fig.Layer;
        fig.Document.ActiveLayOut.Entities.AddItem(pol);
      }
      return pol;
    }

    public static bool IsLine(this vdFigure fig) {
      return fig is vdLine || fig is vdPolyline || fig is vdArc ||
          fig is vdRect || fig is vdCircle || fig is vdEllipse;
    }

    public static bool HasSides(this vdFigure fig) {
      return fig is vdPolyline || fig is vdRect;
    }

    public static int SidesNo(this vdFigure fig) {
      if (fig is vdPolyline) {
        // An open polyline with 5 vertices has 4 sides; a closed one with 5 vertices has 5,
        // because the closing segment counts.
        if ((fig as vdPolyline).Flag == VdConstPlineFlag.PlFlagOPEN) return (fig as vdPolyline).VertexList.Count - 1;
        else return (fig as vdPolyline).VertexList.Count;
      }
      else if (fig is vdRect) return 4;
      return 0;
    }

    public static void Delete(this vdFigure fig) {
      if (fig == null || fig.Deleted) return;
      // A locked layer is unlocked only for the duration of the deletion, and the finally block
      // relocks it even if an update throws.
      bool wasLocked = fig.Layer.Lock;
      try {
        if (wasLocked) fig.Layer.Lock = false;
        // Invalidate runs before Deleted is set so the area the figure occupied is marked for
        // repaint while it still draws.
        fig.Invalidate();
        fig.Deleted = true;
        fig.UpdateEx();
      }
      finally {
        if (wasLocked) fig.Layer.Lock = true;
      }
    }

    public static bool InVisibleArea(this vdFigure fig) {
      var drw = fig.Document;
      // The visible area is the display size in pixels times the world size of one pixel, centred
      // on ViewCenter. For example, 800x600 pixels at 0.5 gives a 400x300 box; with centre
      // (100,50) it runs from (-100,-100) to (300,200).
      double height = drw.ActiveLayOut.DisplayHeight * drw.ActiveLayOut.PixelSize;
      double width = drw.ActiveLayOut.DisplayWidth * drw.ActiveLayOut.PixelSize;
      double x = drw.ActiveLayOut.ViewCenter.x - width / 2;
      double y = drw.ActiveLayOut.ViewCenter.y - height / 2;
      Box b = new Box(new gPoint(x,y), new gPoint(x + width, y + height));
      // The result is whatever BoxInBox reports for the figure's bounding box against the view
      // box.
      if (fig.BoundingBox.BoxInBox(b)) return true;
      else return false;
    }

    public static void ZCoordToZero(this vdFigure fig) {
      if (fig is vdPolyline) {
        foreach (var pt in (fig as vdPolyline).VertexList)
          pt.z = 0d;
      }
      else if (fig is vdLine) {
        (fig as vdLine).StartPoint.z = 0d;
        (fig as vdLine).EndPoint.z = 0d;
      }
      else if (fig is vdText) (fig as vdText).InsertionPoint.z = 0d;
      else if (fig is vdInsert) {
        var ins = fig as vdInsert;
        ins.InsertionPoint.z = 0d;
        // For a block reference, the insertion point is flattened and so is every entity in the
        // block's document, by recursion, followed by a regen so the block redraws with the new
        // geometry.
        var insDoc = ins.Block.ToDocument();
        if (insDoc != null) {
          foreach (vdFigure e in insDoc.ActiveLayOut.Entities) ZCoordToZero(e);
          insDoc.CommandAction.RegenAll();
        }
      }
      else if (fig is vdPolyhatch) {
        var ph = fig as vdPolyhatch;
        // A polyhatch is flattened through the curves of each boundary loop, each passed back into
        // this method.
        foreach (vdCurves cvs in ph.PolyCurves) {
          foreach (vdCurve c in cvs.Items) ZCoordToZero(c);
        }
      }
      else if (fig is vdCircle) (fig as vdCircle).Center.z = 0d;
      else if (fig is vdMText) (fig as vdMText).InsertionPoint.z = 0d;
      else if (fig is vdDimension) {
        var dim = fig as vdDimension;
        dim.DefPoint1.z = 0d; dim.DefPoint2.z = 0d; dim.DefPoint3.z = 0d;
        dim.DefPoint4.z = 0d; dim.LinePosition.z = 0d; dim.TextPosition.z = 0d;
      }
      else if (fig is vdAttribDef) {
        (fig as vdAttribDef).AlignmentPoint.z = 0d;
      }
      else if (fig is vdEllipse) (fig as vdEllipse).Center.z = 0d;
      else if (fig is vdLeader) {
        foreach (var pt in (fig as vdLeader).VertexList) pt.z = 0d;
      }
      else if (fig is vdArc) {
        (fig as vdArc).Center.z = 0d;
      }
      else if (fig is vdRect) (fig as vdRect).InsertionPoint.z = 0d;
    }

    public static bool DoTrim2(this vdFigure fig, vdRect rect) {
      bool success = true;
      // Already-deleted figures and the trimming rectangle itself count as handled, so the caller
      // can trim a whole entity list that contains the rectangle.
      if (fig.Deleted || fig == rect) return true;
      if (fig is vdLine) (fig as vdLine).Trim2(rect, true);
      else if (fig is vdArc) (fig as vdArc).Trim2(rect, true);
      else if (fig is vdPolyline) (fig as vdPolyline).Trim2(rect, true);
      else if (fig is vdImage) (fig as vdImage).Trim2(rect, true);
      else if (fig is vdRect) (fig as vdRect).Trim2(rect, true);
      else if (fig is vdCircle) (fig as vdCircle).Trim2(rect, true);
      else if (fig is vdEllipse) (fig as vdEllipse).Trim2(rect, true);
      else if (fig is vdInsert) {
        (fig as vdInsert).Explode().TrimEntitiesFromExplode2(rect, fig);
        // A block reference is replaced by its exploded parts, which are trimmed individually; the
        // insert itself is then marked deleted.
        fig.Deleted = true;
      }
      else if (fig is vdPolyhatch) {
        // Polyhatches are not trimmed at all; they are removed outright and still reported as
        // success.
        fig.Deleted = true;
      }
      else if (fig is vdDimension) (fig as vdDimension).Trim2(rect, true);
      else success = false;
      // False only for figure types not listed above; those are left unchanged.
      return success;
    }

    public static vdArc AddArc(this vdFigure OriginalFig, double StartAngle, double EndAngle) {
      vdArc arc = new vdArc();
      arc.SetUnRegisterDocument(OriginalFig.Document);
      arc.setDocumentDefaults();
      arc.Layer = OriginalFig.Layer;
      // Only arcs and circles pass their properties to the new arc; any other figure contributes
      // just its layer and document defaults.
      if (OriginalFig is vdArc) arc.MatchProperties(OriginalFig, OriginalFig.Document);
      else if (OriginalFig is vdCircle) {
        arc.MatchProperties(OriginalFig, OriginalFig.Document);
        arc.Radius = (OriginalFig as vdCircle).Radius;
        arc.Center = (OriginalFig as vdCircle).Center;
      }
      // The angles are assigned after MatchProperties so they are not overwritten by those copied
      // from an original arc.
      arc.StartAngle = StartAngle;
      arc.EndAngle = EndAngle;
      // The arc goes to the model entities, not to the active layout.
      OriginalFig.Document.Model.Entities.AddItem(arc);
      return arc;
    }

    public static void SetHighlight(this vdFigure fig, bool set2on, bool doRedraw = false) {
      // Returning early when the state is unchanged avoids a needless update and repaint.
      if (fig.HighLight == set2on) return;
      fig.HighLight = set2on;
      fig.UpdateEx();
      if (doRedraw) fig.Document.Redraw(true);
    }

    public static string FigXProp(this vdFigure fig, string token) {
      if (fig == null) return string.Empty;
      // The property is read from the figure AlcMultiline.GetMainFig returns rather than from the
      // figure passed in, and the value is trimmed.
      vdFigure multiLineOrFig = AlcMultiline.GetMainFig(fig);
      return multiLineOrFig.XPropValStr(token).Trim();
    }

    public static vdALCObject AttachCO2Fig(this vdFigure fig, ITemplateParams prms,
      bool IsArea, double Scale, short Precision, string Description, ref int StartingCounter,
      IProjectDomainExt proj)
    {
      // The active layer is saved and restored in the finally block, because the figure's layer is
      // made active while the object is created.
      vdLayer oldAct = fig.Document.ActiveLayer;
      vdALCObject alc = null;
      try {
        if (fig.Layer.IsFrozen()) fig.Layer.SetFrozen(false, false, false);
        fig.Document.ActiveLayer = fig.Layer;
        // The counter is written to the figure before any reuse check, so it is recorded even when
        // an existing object is returned.
        fig.UpdateXProp("StartingCntr", StartingCounter.ToString());
        string hndlPropName = "CalcObjHandleId";
        var hndlProp = fig.XProperties.FindName(hndlPropName);
        // A previously attached object is found through the handle stored as a ulong in
        // CalcObjHandleId. If it still exists and is not deleted, it is updated and returned, and
        // StartingCounter is left unchanged.
        if (hndlProp != null && hndlProp.PropValue != null && hndlProp.PropValue is ulong) {
          alc = fig.Document.FindFromHandle(new vdHandle(Convert.ToUInt64(hndlProp.PropValue)), typeof(vdALCObject)) as vdALCObject;
          if (alc != null && !alc.Deleted) {
            alc.Update();
            return alc;
          }
        }
        alc = new vdALCObject();
        alc.ReferenceFigure = fig;
        alc.ReferenceFigureGID = Guid.NewGuid();
        alc.prms = prms;
        alc.SetUnRegisterDocument(fig.Document);
        alc.setDocumentDefaults();
        alc.ShowAreaCalculation = IsArea;
        alc.LengthTextsLinearUnits.Precision = Precision;
        alc.LengthTextsLinearUnits.UType = fig.Document.UnitType(proj);
        alc.ScaleLengths = Scale;
        alc.Description = Description;
        alc.AddDescriptionBox = true;
        alc.SetParams(true);
        // The new object is inserted at the figure's position in the model list and is inserted
        // only when that position is found (index 0 or higher).
        int refIdx = fig.Document.Model.Entities.GetObjectRealPosition(fig);
        if (refIdx >= 0) fig.Document.Model.Entities.InsertAt(refIdx, alc);
        // The handle is stored so a later call reuses this object instead of creating another.
        if (hndlProp == null) hndlProp = fig.XProperties.Add(hndlPropName);
        hndlProp.PropValue = alc.HandleId;
        // StartingCounter is passed back by ref so the next figure continues numbering after this
        // object's segments.
        StartingCounter = alc.SegmentCounter;
      }
      finally {
        fig.Document.ActiveLayer = oldAct;
      }
      return alc;
    }

    public static bool AddToSelection(this vdFigure fig, vdSelection gripEntities = null) {
      if (fig == null) return false;
      // Without an explicit selection, the document's grips collection is used.
      if (gripEntities == null) gripEntities = fig.Document.GetGripsCollection();
      if (gripEntities.AddItem(fig, true, vdSelection.AddItemCheck.RemoveInVisibleEntities)) {
        var drw = fig.Document;
        // The screen mode and drawing state are saved and restored so grips can be drawn
        // immediately without disturbing a drawing pass already in progress.
        bool tmpScreenMode = drw.ActiveLayOut.ActiveActionRender.SetScreenMode(true);
        bool wasDrawingStarted = drw.ActiveLayOut.ActiveActionRender.Started;
        if (!wasDrawingStarted) drw.ActiveLayOut.ActiveActionRender.StartDraw(true);
        fig.ShowGrips = true;
        drw.ActiveLayOut.ActiveActionRender.PushPenstyle(drw.ActiveLayOut.ActiveActionRender.GlobalProperties.GripColor, 0d, null);
        fig.DrawGrips(drw.ActiveLayOut.ActiveActionRender);
        drw.ActiveLayOut.ActiveActionRender.PopPenstyle();
        if (!wasDrawingStarted) drw.ActiveLayOut.ActiveActionRender.EndDraw();
        drw.ActiveLayOut.ActiveActionRender.SetScreenMode(tmpScreenMode);
        return true;
      }
      return false;
    }

    public static FigDtlType FigLabelType(this vdFigure fig) {
      if (fig == null) return FigDtlType.Undefined;
      // Only block references can be labels; for an insert, the LabelType property is converted to
      // an int and cast to FigDtlType.
      if (!(fig is vdInsert)) return FigDtlType.Undefined;
      int lt = ilLIB.ToInt(fig.GetMsrmntXPropStr(MsrmntXPropsEnum.LabelType));
      return (FigDtlType)lt;
    }
    
    public static List<vdFigure> GetFigureLabels(this vdFigure fig, FigDtlType lt) {
      fig.ReplaceFigureLabelIds();
      string labelIds = fig.GetMsrmntXPropStr(MsrmntXPropsEnum.FigLabelsIds);
      // Null means the figure has no label ids at all; a list, possibly empty, means ids existed.
      if (string.IsNullOrEmpty(labelIds)) return null;
      var lbls = new List<vdFigure>();
      while (labelIds != "") {
        // StrUpToToken takes the next ";"-separated id from labelIds by reference, and the loop
        // relies on it shrinking labelIds to empty. Each id is looked up on the figure's layer.
        ulong lblId = ilLIB.ToULong(ilStandardLIB.StrUpToToken(ref labelIds, ";"), 0ul);
        vdInsert lbl = fig.Layer.GetFigByLrFigId(lblId) as vdInsert;
        // Undefined acts as a wildcard and accepts labels of any type.
        if (lbl != null && (lt == FigDtlType.Undefined || lbl.FigLabelType() == lt)) lbls.Add(lbl);
      }
      return lbls;
    }

    public static void SetFigLabelsHandles(this vdFigure fig, ulong id) {
      string labelIds = fig.GetMsrmntXPropStr(MsrmntXPropsEnum.FigLabelsIds);
      // The id is appended to FigLabelsIds, not to the handles list; for example "5" plus 7
      // becomes "5;7".
      fig.SetMsrmntXProp(MsrmntXPropsEnum.FigLabelsIds, string.IsNullOrEmpty(labelIds)?
        id.ToString(): labelIds + ";" + id.ToString());
    }

    public static void ReplaceFigureLabelIds(this vdFigure fig) {
      string labelHndls = fig.GetMsrmntXPropStr(MsrmntXPropsEnum.FigLabelsHandles);
      // Each label handle is resolved in the document. A label still holding LabelFigHandle has it
      // replaced by the figure's layer id, and the label's own layer id is appended to the
      // figure's FigLabelsIds.
      if (string.IsNullOrEmpty(labelHndls)) return;
      ulong figId = fig.LrFigId();
      while (labelHndls != "") {
        ulong lblId = ilLIB.ToULong(ilStandardLIB.StrUpToToken(ref labelHndls, ";"), 0ul);
        var lbl = fig.Document.FindFromHandle(new vdHandle(lblId), typeof(vdInsert)) as vdInsert;
        if (lbl != null && !string.IsNullOrEmpty(lbl.GetMsrmntXPropStr(MsrmntXPropsEnum.LabelFigHandle))) {
          lbl.DeleteMsrmntXProp(MsrmntXPropsEnum.LabelFigHandle);
          lbl.SetMsrmntXProp(MsrmntXPropsEnum.LabelFigId, figId);
          lbl.Update();
          fig.SetFigLabelsHandles(lbl.LrFigId());
        }
      }
      // The handles property is removed afterwards, so later calls, including the one inside
      // GetFigureLabels, return immediately.
      fig.DeleteMsrmntXProp(MsrmntXPropsEnum.FigLabelsHandles);
    }

    public static void ClearFigureLabels(this vdFigure fig, FigDtlType lt) {
      fig.ReplaceFigureLabelIds();
      var lbls = fig.GetFigureLabels(lt);
      if (lbls == null || lbls.Count == 0) return;
      // With Undefined every label is removed, so the id list is simply dropped. Otherwise it is
      // wrapped in semicolons so each id can be matched as a whole token.
      string ids = lt == FigDtlType.Undefined? "" : ";" + fig.GetMsrmntXPropStr(MsrmntXPropsEnum.FigLabelsIds).Trim() + ";";
      foreach (var lbl in lbls) {
        if (ids != "") {
          string tokenToDelete = ";" + lbl.LrFigId().ToString() + ";";
          if (ids.IndexOf(tokenToDelete) >= 0)
            ids = ids.Remove(ids.IndexOf(tokenToDelete), tokenToDelete.Length-1).Trim();
        }
        lbl.Deleted = true;
      }
      if (ids == "" || ids == ";") fig.DeleteMsrmntXProp(MsrmntXPropsEnum.FigLabelsIds);
      else {
        // The outer semicolons are stripped before saving, so ";7;" is stored as "7".
        ids = ids.Remove(ids.Length - 1, 1).Remove(0,1);
        fig.SetMsrmntXProp(MsrmntXPropsEnum.FigLabelsIds, ids);
      }
      fig.UpdateEx();
      fig.Document.ClearEraseItems();
    }
  }
}
