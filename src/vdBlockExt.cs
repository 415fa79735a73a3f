/*
 * Extension methods for VectorDraw blocks. They provide a guarded delete that removes a block only
 * when no other block, dimension style or referencing object uses it, and an unguarded delete. Two
 * further passes tag or recolor a block's entities through extended properties. Delete relies on
 * BlockIsUsed, and both delete paths set Deleted before calling ClearEraseItems on the block's
 * document.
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

  using ILVSLib;
  
  public static class vdBlockExt
  {
    public static void Delete(this vdBlock blk)
    {
      if (blk == null) return;

      try
      {
        var doc = blk.Document;

        // A used block is silently kept, and any exception leaves it as it was, with nothing
        // reported to the caller.
        if (!blk.BlockIsUsed())
        {
          blk.Deleted = true;
          doc.ClearEraseItems();
        }
      }
      catch { }
    }

    public static bool BlockIsUsed(this vdBlock blk)
    {
      if (blk == null) return false;

      blk.Document.ClearEraseItems();

      // A block's own entities are skipped, so a block that inserts itself does not count as used.
      // The scan stops at the first matching insert; after that, dimension-style arrow blocks and
      // finally GetReferenceObjects are consulted.
      foreach (vdBlock block in blk.Document.Blocks)
        if (block != blk)
          foreach (vdFigure ent in block.Entities)
            if (ent is vdInsert && ilLIB.IsEqual((ent as vdInsert).Block.Name, blk.Name))
              return true;

      foreach (vdDimstyle dimstyle in blk.Document.DimStyles)
        if (dimstyle.ArrowBlock != null &&
            ilLIB.IsEqual(dimstyle.ArrowBlock.Name, blk.Name))
          return true;

      return blk.GetReferenceObjects() != null &&
             blk.GetReferenceObjects().Length != 0;
    }

    public static void SetKeepColor(this vdBlock blk)
    {
      bool needUp = false;

      foreach (vdFigure fig in blk.Entities)
        if (String.IsNullOrEmpty(fig.GetXPropStr("KeepColor")))
        {
          fig.SetXProp("KeepColor", "1");
          needUp = true;
        }

      // Update runs only when at least one entity lacked KeepColor; entities already carrying a
      // non-empty value keep it.
      if (needUp)
        blk.Update();
    }

    public static void SetBlock4MarkEntitiesColor(this vdBlock blk)
    {
      if (blk == null) return;

      if (blk.XPropValStr("Block4Mark") == "1")
      {
        foreach (vdFigure fig in blk.Entities)
          fig.PenColor.ColorFlag = vdColor.ColorType.ctByBlock;

        blk.Update();   
      }
    }

    public static bool DeleteBlock(this vdBlock blk, bool clearItems = true)
    {
      try
      {
        // Unlike Delete, no usage check is made; a null block throws inside the try, so the result
        // is false.
        blk.Deleted = true;

        if (clearItems)
          blk.Document.ClearEraseItems();
      }
      catch { return false; }

      return true;
    }

    /// <summary>
    /// The document of an external-reference block; null for a plain block.
    /// </summary>
    public static vdDocument ToDocument(this vdBlock blk)
    {
      return blk == null ? null : blk.ExternalReference;
    }
  }
}
