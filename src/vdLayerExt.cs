using System;
using System.Drawing;
using System.Linq;
using ILVSLib;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;


namespace valleNia
{
  public static class vdLayerExt
  {

    public const string LineNonVisible = "LineNonVisible";

    /// <summary>Set the layer LineWeight.</summary>
    /// <param name="lr">The layer.</param>
    /// <param name="lw">The LineWeight value.</param>
    public static void SetLineWeight(this vdLayer lr, int lw)
    {
      // The flag is read before it changes so figure line types are refreshed only when the
      // non-visible state actually flips.
      string lnVs = lr.GetXPropStr(LineNonVisible);
      // NonVisibleLineTypeId is not a real line weight, so it is never cast into the enum; LW_070
      // is stored for that case instead.
      if (lw != NonVisibleLineTypeId) lr.LineWeight = (VdConstLineWeight)lw;
      else
        lr.LineWeight = VdConstLineWeight.LW_070;
      // The flag holds "1" for non-visible and an empty string otherwise; GetLineWeight and
      // SetFigsLineType test only for "1".
      lr.SetXProp(LineNonVisible, lw == NonVisibleLineTypeId ? "1" : "");
      if (lnVs != lr.GetXPropStr(LineNonVisible)) SetFigsLineType(lr);
    }

    /// <summary>Get the layer LineWeight.</summary>
    /// <param name="lr">The layer.</param>
    /// <returns>The LineWeight value.</returns>
    public static int GetLineWeight(this vdLayer lr)
    {
      // A null layer also yields NonVisibleLineTypeId, the same as a layer flagged non-visible.
      if (lr != null && lr.GetXPropStr(LineNonVisible) != "1") return (int)lr.LineWeight;
      return NonVisibleLineTypeId;
    }

    /// <summary>
    /// Visible layers get SOLID for figures of FigType 1 and DASHED0 for the rest; non-visible
    /// layers get the layer line type, or INVISIBLE for hatched figures.
    /// </summary>
    public static void SetFigsLineType(this vdLayer lr)
    {
      var isVisible = lr.GetXPropStr(LineNonVisible) != "1";
      var lineTypePoint = lr.Document.LineTypes.FindName("SOLID");
      var lineTypeLine = lr.Document.LineTypes.FindName("DASHED0");
      var entities = lr.GetReferenceObjects();
      foreach (vdFigure figOrLine in entities)
      {
        var lt = lr.LineType;
        if (!isVisible && figOrLine.HasHatch()) lt = lr.Document.LineTypes.FindName("INVISIBLE");
        // A figure already on its target line type is skipped.
        if (isVisible) lt = figOrLine.FigType() == 1 ? lineTypePoint : lineTypeLine;
        if ((object)figOrLine.LineType == (object)lt) continue;
        figOrLine.LineType = lt;
        figOrLine.UpdateEx();
      }
    }



    /// <summary>
    /// Sets the layer Frozen and On properties according isFrozen value.
    /// </summary>
    /// <param name="lr">The layer.</param>
    /// <param name="isFrozen">If true layer is set as Frozen and Off else its Frozen=false and On=true.</param>
    public static void SetFrozen(this vdLayer lr, bool isFrozen, bool adjustActive = false, bool setButtons = false)
    {
      if (lr == null || lr.Deleted) return;
      // The active layer cannot be frozen, so Layer0 is thawed and made active first; if Layer0
      // itself is the one being frozen, nothing changes.
      if (isFrozen && lr.Document.ActiveLayer == lr)
      {
        if (lr == lr.Document.Layer0()) return;
        lr.Document.Layer0().SetFrozen(false);
        lr.Document.ActiveLayer = lr.Document.Layer0();
      }
      lr.Frozen = isFrozen;
      lr.On = !isFrozen;
      // Non-short-circuit AND, but both operands are plain bools, so the result matches &&.
      if (isFrozen & setButtons) Notify.SetButtons(Guid.Empty);
    }

    /// <summary>Set the layer PenColor color to a given pen color (colorPen) and Make all entities of the layer to gray color
    /// The Figure's properties that are set by this function are
    /// PenColor to ByLayer
    /// HatchProperties FillColor
    /// DimLineColor
    /// ExtLineColor to ByLayer.
    /// Also the HatchProperties FillMode is set to VdConstFill.VdFillModeNone For special buildings hatch figures if keepHatch parameter is false</summary>
    /// <param name="lr">The layer .</param>
    /// <param name="fillColor">Color of the fill.</param>
    public static void AllEntitiesToGray(this vdLayer lr, Color penColor, Color fillColor, bool keepHatch)
    {
      if (lr == null || lr.Deleted) return;
      lr.PenColor = new vdColor(penColor);
      var entities = lr.GetReferenceObjects();
      foreach (vdFigure figOrLine in entities)
      {
        // Figures that keep their color are left with their own pen, hatch and dimension colors.
        if (figOrLine.KeepColor()) continue;
        figOrLine.PenColor.ByLayer = true;
        // Reflection reaches HatchProperties on any figure type that exposes it, without listing
        // those types.
        var pi = figOrLine.GetType().GetProperty("HatchProperties");
        if (pi != null)
        {
          var ht = pi.GetValue(figOrLine, null);
          if (ht != null)
          {
            if (keepHatch) (ht as vdHatchProperties).FillColor = new vdColor(fillColor);
            else
              (ht as vdHatchProperties).FillMode = VdConstFill.VdFillModeNone;
          }
        }
        if (figOrLine is vdDimension)
        {
          (figOrLine as vdDimension).DimLineColor.ByLayer = true;
          (figOrLine as vdDimension).ExtLineColor.ByLayer = true;
        }
      }
    }

    /// <summary>
    /// Determines whether the layer is frozen.
    /// </summary>
    /// <param name="lr">The layer.</param>
    /// <returns>true if the layer is frozen or is not On.</returns>
    public static bool IsFrozen(this vdLayer lr)
    {
      if (lr == null || lr.Deleted) return false;
      // A layer that is only switched Off also counts as frozen.
      return lr.Frozen || !lr.On;
    }

    /// <summary>
    /// Deletes the XPROP associate with a document primary.
    /// </summary>
    /// <param name="lr">The layer.</param>
    /// <param name="XPropName">Name of the XPROP.</param>
    public static void DeleteXProp(this vdLayer lr, string XPropName)
    {
      if (lr == null || lr.Deleted) return;
      var vx = lr.XProperties.FindName(XPropName);
      if (vx != null) lr.XProperties.RemoveItem(vx);
    }

    /// <summary>
    /// Gets the GUID associated to a measurement layer.
    /// </summary>
    /// <param name="lr">The layer.</param>
    public static string MeasurementGID(this vdLayer lr)
    {
      if (lr == null || lr.Deleted) return string.Empty;
      return lr.GetXPropStr("MSRMNTGID");
    }

    /// <summary>
    /// Gets the result associated to a measurement layer.
    /// </summary>
    /// <param name="lr">The layer.</param>
    public static string MeasurementRes(this vdLayer lr)
    {
      if (!lr.IsMeasurementLayer()) return "";
      var mV = lr.XPropVal("MSRMNTValue");
      if (mV == null) return "";
      // The stored value goes through s2d, so the text comes back in the number format that
      // ToString produces.
      return ilLIB.s2d(mV.ToString()).ToString();
    }


    /// <summary>
    ///  Check if the specific layer is an special layer defined by exndb.
    /// </summary>
    /// <param name="lr">The layer.</param>
    /// <returns></returns>
    public static bool LayerIsSpecial(this vdLayer lr)
    {
      if (lr == null || lr.Deleted) return false;
      // A layer is special when its name exactly matches one of the SpecialLayers enum member
      // names.
      foreach (SpecialLayers name in Enum.GetValues(typeof(SpecialLayers)))
      {
        if (lr.Name == name.ToString()) return true;
      }
      return false;
    }

    /// <summary>
    /// Check if the specified layer is a special layer type
    /// </summary>

    /// <param name="typeLayer">Name of the type to check</param>
    /// <returns>boolean true if the layer</returns>
    public static bool LayerIs(this vdLayer lr, SpecialLayers lrType)
    {
      if (lr == null || lr.Deleted) return false;
      return lr.Name.IsEqual(lrType.ToString());
    }

    /// <summary>Erase all the figurtes in the layer.</summary>
    /// <param name="lr">The layer.</param>
    /// <returns><c>true</c> if the layer is not empty.</returns>
    public static bool Clear(this vdLayer lr)
    {
      // The active layer is switched to Layer0 before erasing; unlike SetFrozen, this also runs
      // when the layer being cleared is Layer0.
      if (lr.Document.ActiveLayer == lr)
      { 
         lr.Document.Layer0().SetFrozen(false);
         lr.Document.ActiveLayer = lr.Document.Layer0();
      }
      var entities = lr.GetReferenceObjects();
      // An empty layer returns false without calling ClearEraseItems.
      if (entities.Count == 0) return false;
      foreach (vdFigure fig in entities) fig.Deleted = true;
      lr.Document.ClearEraseItems();
      return true;
    }

    /// <summary>
    /// Delete a layer.
    /// </summary>
    /// <param name="lr">The layer.</param>
    public static void Delete(this vdLayer lr)
    {
      if (lr == null || lr.Deleted) return;
      Clear(lr);
      // The name gets a unique suffix so it no longer blocks FindName lookups or a new layer with
      // the original name.
      lr.Name = "DELETED_" + Guid.NewGuid().ToString();
      lr.Deleted = true;
    }

    /// <summary>
    /// Deletes entitites inside a given layer
    /// </summary>
    /// <param name="lr">The layer</param>
    /// <param name="xPropName">The Name of the XPROP</param>
    /// <param name="xPropVal">The Value of the XPROP</param>
    [Obsolete("Use the Clear() function")]
    public static void DeleteObjectsInLayer(this vdLayer lr, string xPropName, string xPropVal)
    {
      if (lr == null || lr.Deleted) return;
      var entities = lr.GetReferenceObjects();
      foreach (vdFigure fig in entities)
        if (fig.GetXPropStr(xPropName).IsEqual(xPropVal)) fig.Deleted = true;
      lr.Document.CommandAction.RegenAll();
    }

    /// <summary>
    /// Gets the object in a given layer
    /// </summary>
    /// <param name="lr">The layer</param>
    /// <param name="xPropName">The Name of the XPROP</param>
    /// <param name="xPropVal">The Value of the XPROP</param>
    /// <returns> the object in a given layer</returns>
    public static vdFigure GetObjectInLayer(this vdLayer lr, string xPropName, string xPropVal)
    {
      if (lr == null || lr.Deleted) return null;
      var entities = lr.GetReferenceObjects();
      foreach (vdFigure fig in entities)
        if (fig.GetXPropStr(xPropName).IsEqual(xPropVal)) return fig;
      return null;
    }


    /// <summary>
    /// Create a duplicated layer.
    /// </summary>
    /// <param name="lrSource">The original layer.</param>
    /// <returns>The duplicated layer.</returns>
    public static vdLayer Duplicate(this vdLayer lrSource)
    {
      if (lrSource == null || lrSource.Deleted) return null;
      var doc = lrSource.Document;
      // The clone keeps the source name until a free suffix is found below.
      var lr = (vdLayer)lrSource.Clone(doc);
      var cnt = 1;
      // The first free "_n" suffix is taken; if "L_1" exists the copy becomes "L_2".
      while (true)
      {
        var lrName = lr.Name + "_" + cnt.ToString();
        if (doc.Layers.FindName(lrName) == null)
        {
          lr.Name = lrName;
          break;
        }
        cnt += 1;
      }
      doc.Layers.AddItem(lr);
      var entities = lrSource.GetReferenceObjects();
      foreach (vdFigure fig in entities)
      {
        var newFig = (vdFigure)fig.Clone(doc);
        newFig.Layer = lr;
        // Copies go to the active layout whatever layout held the source figures.
        doc.ActiveLayOut.Entities.AddItem(newFig);
      }
      return lr;
    }



    /// <summary>
    /// Gets the block for mark (inserted in the 4 corners of a measuremet layer)
    /// </summary>
    /// <param name="lr">The layer </param>
    /// <param name="proj">The dome's project</param>
    /// <param name="ScaleX">The insertion Scale on x axis</param>
    /// <param name="ScaleY">The insertion Scale on y axis</param>
    /// <returns></returns>
    public static vdBlock GetBlock4Mark(this vdLayer lr, IProjectDomainExt proj, ref double ScaleX, ref double ScaleY, string blocksPath = "")
    {
      if (lr == null || lr.Deleted) return null;
      return lr.Document.GetBlock4Mark(proj, lr.XPropValStr("MSRMNTBlock4Count"), lr.XPropValStr("MSRMNTBlock4CountSize").s2d(), ref ScaleX, ref ScaleY, blocksPath);
    }

    ///<summary>Get an entity by figID in layer reference objects.
    ///</summary>
    ///<param name="lr">Document layer</param>
    ///<param name="id">Current measuring line id</param>
    ///<returns>The The vdFigure</returns>
    public static vdFigure GetFigByLrFigId(this vdLayer lr, ulong id)
    {
      // An id of 0 is never a valid figure id, since GetNextLrId always returns at least 1.
      if (lr == null || id == ulong.MinValue) return null;
      var entities = lr.GetReferenceObjects();
      foreach (vdFigure fig in entities)
        if (fig.LrFigId() == id) return fig;
      return null;
    }

    /// <summary>
    /// Compute a new msrmnt id from the layer after having increased the layer figure counter.
    /// </summary>
    /// <param name="lr">The layer.</param>
    /// <returns>The generated msrmnt id.</returns>
    public static ulong GetNextLrId(this vdLayer lr)
    {
      // The counter is raised and stored before it is returned, so each call gives a new id; a
      // fresh layer's first id is 1.
      var lrCnt = MsrmntXProps.GetMsrmntXPropLong(lr, MsrmntXPropsEnum.lrFigCounter) + 1;
      MsrmntXProps.SetMsrmntXProp(lr, MsrmntXPropsEnum.lrFigCounter, lrCnt);
      return lrCnt;
    }

    /// <summary>
    /// line type reserved for entities or layer that ae not visible
    /// </summary>
    public static int NonVisibleLineTypeId = 1000;
  }
}
