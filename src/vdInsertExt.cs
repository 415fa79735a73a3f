/*
 * Helpers for block references: reading a bounding box under a temporary draw flag, reading and
 * writing attributes by tag, and applying scale and rotation. Setup unlocks the layer for the
 * change, and its private Rotate step redirects the rotation to the document's image drawing when
 * GetImageDrawing returns one.
 */
using ExternalConnector;
using ILVSLib;
using VectorDraw.Generics;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Render;

namespace valleNia {
  public static class vdInsertExt {
    public static Box GetBoundingBox(this vdInsert ins) {
      var saveDraw3DFlag = ins.Draw3DFlag;
      try {
        // The box is copied while TransformPoints is in effect; the finally block then restores
        // the original flag and updates again.
        ins.Draw3DFlag = Draw3DFlagEnum.TransformPoints;
        ins.Update();
        return new Box(ins.BoundingBox);
      }
      finally {
        ins.Draw3DFlag = saveDraw3DFlag;
        ins.Update();
      }
    }
    public static string ReadAttribute(this vdInsert ins, string tagName) {
      if (ins.Attributes != null) {
        vdAttrib atrb = ins.Attributes.FindTagName(tagName);
        if (atrb != null) return atrb.ValueString;
      }
      // An empty string is returned both when there are no attributes and when the tag is missing.
      return "";
    }

    public static void AssignAttribute(this vdInsert ins, string tagName, object val) {
      if (ins.Attributes != null && val != null) {
        vdAttrib atrb = ins.Attributes.FindTagName(tagName);
        if (atrb != null) {
          atrb.ValueString = val.ToString();
        }
      }
    }

    public static void Setup(this vdInsert ins, double scaleX, double scaleY, double angleInDegrees) {
      var lk = ins.Layer.Lock;
      try {
        ins.Layer.Lock = false;
        // A zero X scale leaves both scales unchanged, so a scale can be skipped by passing 0
        // while only rotating.
        if (!scaleX.IsZero()) {
          ins.Xscale = scaleX;
          ins.Yscale = scaleY;
        }
        ins.Rotate(angleInDegrees);
        ins.Update();
      }
      finally {
        ins.Layer.Lock = lk;
      }
    }

    private static void Rotate(this vdInsert ins, double angleInDegrees) {
      if (angleInDegrees.IsZero()) return;
      try {
        var image = ins.Document.GetImageDrawing();
        // When GetImageDrawing returns a drawing, the rotation goes to that drawing and the insert
        // keeps its own rotation.
        if (image != null) {
          image.Rotation = Globals.DegreesToRadians(angleInDegrees);
          image.Update();
        } else {        
          ins.Rotation = Globals.DegreesToRadians(angleInDegrees);
          ins.Update();
        }
      }
      finally {
        // A regen runs even if the rotation throws.
        ins.Document.CommandAction.RegenAll();
      }
    }
  }
}
