/*
 * Decides whether two drawing figures match within a tolerance derived from an accuracy value.
 * FigIsSame requires identical runtime types and dispatches to a per-type IsSame; most of these
 * compare grip points in order, and texts and leaders also compare strings ignoring case. Inserts
 * compare their placement and then their block contents, which recurse back through FigIsSame.
 * Results for block-name pairs are cached in two static strings shared by all calls until
 * ClearCheckedBlocks empties them, so results carry over between comparisons unless it is called.
 */
namespace valleNia
{
  using System;

  using VectorDraw.Geometry;
  using VectorDraw.Professional.Constants;
  using VectorDraw.Professional.vdCollections;
  using VectorDraw.Professional.vdFigures;
  using VectorDraw.Professional.vdObjects;
  using VectorDraw.Professional.vdPrimaries;
  
  public static class vdCompareExt
  {
    /// <summary>
    /// Cache of the pairs of block names already compared, each wrapped as ";name/name2;" so IndexOf
    /// finds whole pairs only.
    /// </summary>
    private static String ModifiedBlocks = "";
    /// <summary>
    /// Same encoding for pairs whose contents matched; a pair found in neither string has not been
    /// compared yet.
    /// </summary>
    private static String SameBlocks = "";

    private static bool HaveSameGripPoints(this vdFigure fig, vdFigure fig2, Int32 accuracy)
    {
      var gps = fig.GetGripPoints();
      var gps2 = fig2.GetGripPoints();

      // Points are compared by position in the list, so the same points in another order count as
      // different; the tolerance comes from accuracy.GetAccuracy.
      if (gps.Count != gps2.Count)
        return false;

      var epsilon = accuracy.GetAccuracy();
      
      for (var i = 0; i < gps.Count; ++i)
        if (!gps[i].AreEqual(gps2[i], epsilon))
          return false;

      return true;
    }

    private static Boolean IsSame(this gPoint gp1, gPoint gp2, Int32 accuracy)
    {
      return gp1.AreEqual(gp2, accuracy.GetAccuracy());
    }

    private static Boolean IsSame(this vdPoint fig, vdPoint fig2, Int32 accuracy)
    {
      return HaveSameGripPoints(fig, fig2, accuracy);
    }

    private static Boolean IsSame(this vdLine fig, vdLine fig2, Int32 accuracy)
    {
      return HaveSameGripPoints(fig, fig2, accuracy);
    }

    private static Boolean IsSame(this vdArc fig, vdArc fig2, Int32 accuracy)
    {
      return HaveSameGripPoints(fig, fig2, accuracy);
    }

    private static Boolean IsSame(this vdPolyline fig, vdPolyline fig2, Int32 accuracy)
    {
      return HaveSameGripPoints(fig, fig2, accuracy);
    }

    private static Boolean IsSame(this vdImage fig, vdImage fig2, Int32 accuracy)
    {
      // Only the image definitions are compared, by Equals; position, size and accuracy play no
      // part.
      return fig.ImageDefinition == null ? fig2.ImageDefinition == null : fig.ImageDefinition.Equals(fig2.ImageDefinition);
    }

    private static Boolean IsSame(this vdRect fig, vdRect fig2, Int32 accuracy)
    {
      return HaveSameGripPoints(fig, fig2, accuracy);
    }

    private static Boolean IsSame(this vdCircle fig, vdCircle fig2, Int32 accuracy)
    {
      return HaveSameGripPoints(fig, fig2, accuracy);
    }

    private static Boolean IsSame(this vdEllipse fig, vdEllipse fig2, Int32 accuracy)
    {
      return HaveSameGripPoints(fig, fig2, accuracy);
    }

    public static void ClearCheckedBlocks()
    {
      ModifiedBlocks = "";
      SameBlocks = "";
    }

    public static vdFigure GetFigureByHandle(this vdEntities ents, ulong handleId)
    {
      // Linear scan over the entities; returns null when no entity has the handle.
      foreach (vdFigure fig in ents)
        if (fig.HandleId == handleId)
          return fig;

      return null;
    }

    private static Boolean IsSame(this vdBlock blk, vdBlock blk2, Int32 accuracy)
    {
      if (blk.Entities.Count != blk2.Entities.Count)
        return false;

      for (Int32 i = 0; i < blk.Entities.Count; i++)
      { 
        vdFigure fig = blk.Entities[i];
        vdFigure fig2 = blk2.Entities[i];

        // Entities are paired by index, but when the handles differ the match is looked up by
        // handle. The same entities stored in another order therefore still compare equal, while a
        // handle missing from blk2 fails the comparison.
        if (fig.HandleId != fig2.HandleId)
          fig2 = blk2.Entities.GetFigureByHandle(fig.HandleId);

        if (fig2 == null || !fig.FigIsSame(fig2, accuracy))
          return false;
      }

      return true;
    }

    private static Boolean IsSame(this vdInsert fig, vdInsert fig2, Int32 accuracy)
    {
      // Anonymous blocks may match under other names, so the pair of names is the cache key.
      String blockNames = fig.Block.Name + "/" + fig2.Block.Name;

      // IndexOf equal to 0 means the name starts with ANONYM_ in any case. Only for such names may
      // the two blocks differ in name, e.g. ANONYM_3 against ANONYM_9.
      if (fig.Block.Name.IndexOf("ANONYM_", StringComparison.OrdinalIgnoreCase) != 0)
        if (fig.Block.Name != fig2.Block.Name)
          return false;

      // A pair already found different fails before the placement check, while a pair found the
      // same still needs matching insertion point, scales and rotation below. The key is ordered,
      // so A/B and B/A are cached separately.
      if (ModifiedBlocks.IndexOf(";" + blockNames + ";") >= 0)
        return false;

      Double epsilon = accuracy.GetAccuracy();
      if (!fig.InsertionPoint.AreEqual(fig2.InsertionPoint, epsilon)
          || !fig.Xscale.IsEqual(fig2.Xscale, epsilon)
          || !fig.Yscale.IsEqual(fig2.Yscale, epsilon)
          || !fig.Rotation.IsEqual(fig2.Rotation, epsilon))
        return false;

      if (SameBlocks.IndexOf(";" + blockNames + ";") >= 0)
        return true;

      Boolean same = false;

      // Equal non-zero counts lead to a comparison of contents; two empty blocks match; an empty
      // block against a non-empty one stays false.
      if (fig.Block.Entities.Count > 0 && 
          fig.Block.Entities.Count == fig2.Block.Entities.Count)
           same = fig.Block.IsSame(fig2.Block, accuracy);
      else if (fig.Block.Entities.Count == 0 && fig2.Block.Entities.Count == 0)
           same = true;

      // The result is cached by the pair of block names.
      if (same) SameBlocks = SameBlocks + ";" + blockNames + ";";
      else ModifiedBlocks = ModifiedBlocks + ";" + blockNames + ";";

      return same;
    }

    private static Boolean IsSame(this vdPolyhatch fig, vdPolyhatch fig2, Int32 accuracy)
    {
      // Any two hatches count as the same; accuracy is ignored.
      return true;
    }

    private static Boolean IsSame(this vdDimension fig, vdDimension fig2, Int32 accuracy)
    {
      return HaveSameGripPoints(fig, fig2, accuracy);
    }

    private static Boolean IsSame(this vdText fig, vdText fig2, Int32 accuracy)
    {
      // The text must match ignoring case under the invariant culture, and the grip points must
      // match as well.
      return
        String.Compare(fig.TextString, fig2.TextString, StringComparison.InvariantCultureIgnoreCase) == 0 &&
        HaveSameGripPoints(fig, fig2, accuracy);
    }

    private static Boolean IsSame(this vdMText fig, vdMText fig2, Int32 accuracy)
    {
      return
        String.Compare(fig.TextString, fig2.TextString, StringComparison.InvariantCultureIgnoreCase) == 0 &&
        HaveSameGripPoints(fig, fig2, accuracy);
    }

    private static Boolean IsSame(this vd3DFace fig, vd3DFace fig2, Int32 accuracy)
    {
      return HaveSameGripPoints(fig, fig2, accuracy);
    }

    private static Boolean IsSame(this vdLeader fig, vdLeader fig2, Int32 accuracy)
    {
      // Both leaders must lack text, or both must carry text that is equal ignoring case, before
      // their grip points are compared.
      if (fig.LeaderMText != null && fig2.LeaderMText != null)
      {
        if (String.Compare(fig.LeaderMText.TextString, fig2.LeaderMText.TextString, StringComparison.InvariantCultureIgnoreCase) != 0)
          return false;
      }
      else if (fig.LeaderMText != null || fig2.LeaderMText != null)
        return false;

      return HaveSameGripPoints(fig, fig2, accuracy);
    }

    public static Boolean FigIsSame(this vdFigure fig, vdFigure fig2, Int32 accuracy)
    {
      // Types must match exactly, so an instance of a subclass never matches one of its base type.
      if (fig2.GetType() != fig.GetType())
        return false;

      // Because is also matches derived types and the first hit returns, the order of these tests
      // decides which overload a type reaches.
      if (fig is vdPoint)           return IsSame(fig as vdPoint, fig2 as vdPoint, accuracy);
      if (fig is vdLine)            return IsSame(fig as vdLine, fig2 as vdLine, accuracy);
      if (fig is vdArc)             return IsSame(fig as vdArc, fig2 as vdArc, accuracy);
      if (fig is vdPolyline)        return IsSame(fig as vdPolyline, fig2 as vdPolyline, accuracy);
      if (fig is vdImage)           return IsSame(fig as vdImage, fig2 as vdImage, accuracy);
      if (fig is vdRect)            return IsSame(fig as vdRect, fig2 as vdRect, accuracy);
      if (fig is vdCircle)          return IsSame(fig as vdCircle, fig2 as vdCircle, accuracy);
      if (fig is vdEllipse)         return IsSame(fig as vdEllipse, fig2 as vdEllipse, accuracy);
      if (fig is vdInsert)          return IsSame(fig as vdInsert, fig2 as vdInsert, accuracy);
      if (fig is vdPolyhatch)       return IsSame(fig as vdPolyhatch, fig2 as vdPolyhatch, accuracy);
      if (fig is vdDimension)       return IsSame(fig as vdDimension, fig2 as vdDimension, accuracy);
      if (fig is vdText)            return IsSame(fig as vdText, fig2 as vdText, accuracy);
      if (fig is vdMText)           return IsSame(fig as vdMText, fig2 as vdMText, accuracy);
      if (fig is vd3DFace)          return IsSame(fig as vd3DFace, fig2 as vd3DFace, accuracy);
      if (fig is vdLeader)          return IsSame(fig as vdLeader, fig2 as vdLeader, accuracy);
      // Polyfaces always match; any type not listed here returns false.
      if (fig is vdPolyface)        return true;
      
      return false;
    }
  }
}
