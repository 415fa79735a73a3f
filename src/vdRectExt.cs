using System;
using System.Collections.Generic;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using ILVSLib;
using VectorDraw.Render;
using VectorDraw.Serialize;


namespace valleNia
{
  public static class vdRectExt
  {
    /// <summary>
    /// Trimea un rect con otro rect de manera que la parte dentro del rect se queda trimeada y la parte fuera se mantiene,
    /// esto último sólo en el caso de que el parámetro DeleteIfOutside esté a false.
    /// Cuando esté a true eliminará la parte que quede fuera del rect.
    /// En el caso de que quede completamente fuera del rect y DeleteIfOutside esté a true, entonces
    /// será eliminado
    /// </summary>
    /// <param name="r"></param>
    /// <param name="rect"></param>
    /// <param name="DeleteIfOutside"></param>
    public static void Trim2(this vdRect r, vdRect rect, bool DeleteIfOutside)
    {
      // Exits when nothing can be trimmed. Otherwise the pieces from the exploded rect replace the
      // original, which is marked deleted.
      if (r.CanTrimCurve(rect, DeleteIfOutside).Count == 0)
        return;
      r.Explode().TrimEntitiesFromExplode2(rect, r);
      r.Deleted = true;
    }
  }

  public static class vdSelectionExt
  {
    #region Extension methods for VectorDraw Professional Selections

    /// <summary>
    /// Remove all elements in a selection
    /// </summary>
    /// <param name="gripset">the target selection list</param>
    public static void RemoveAllElements(this vdSelection gripset)
    {
      // Events are frozen while clearing so that no per-item notifications fire. The earlier state
      // is restored even if RemoveAll throws.
      if (gripset.Count > 0)
      {
        bool bck = gripset.FreezeEvents;
        try
        {
          gripset.FreezeEvents = true;
          gripset.RemoveAll();
        }
        finally
        {
          gripset.FreezeEvents = bck;
        }
      }
    }

    /// <summary>
    /// Crea una colección de entidades, en el documento de la selección, con las figuras de la selección
    /// </summary>
    /// <param name="sel"></param>
    /// <returns></returns>
    public static vdEntities ToEntities(this vdSelection sel)
    {
      // Returns null when the selection has no document. The figures are added to the new
      // collection, not copied.
      if (sel.Document == null) return null;
      vdEntities ents = new vdEntities();
      ents.SetUnRegisterDocument(sel.Document);
      foreach (vdFigure fig in sel)
        ents.Add(fig);
      return ents;
    }

    /// <summary>
    /// Trimea todas las entidades de la selección, eliminando las que queden fuera del trimrect
    /// </summary>
    /// <param name="sel"></param>
    /// <param name="rect"></param>
    public static void TrimEntities(this vdSelection sel, vdRect rect)
    {
      foreach (vdFigure fig in sel)
        fig.DoTrim2(rect);
    }

    #endregion
  }

  public static class vdTextExt
  {
    /// <summary>
    /// Ajusta la altura de todos los textos de una entidad dada, al valor especificado en parámetros
    /// </summary>
    /// <param name="ents"></param>
    /// <param name="txtHeight"></param>
    public static void AdjustTexts(vdEntities ents, double txtHeight)
    {
      foreach (vdFigure ent in ents)
        if (ent is vdText)
        {
          (ent as vdText).Height = txtHeight;
          ent.Update();
        }
    }

    public static void FitText(this vdText txt, double width)
    {
      width = Math.Abs(width);
      if (numericExt.IsZero(width)) return;
      while (true)
      {
        if (txt.TextString == string.Empty) return;
        // Removes the last character one at a time until the text fits the width or becomes empty.
        // A zero width leaves the text unchanged.
        if (Math.Abs(txt.BoundingBox.Width) < width || numericExt.IsZero(txt.BoundingBox.Width - width)) return;
        txt.TextString = txt.TextString.Remove(txt.TextString.Length - 1, 1);
        txt.Update();
      }
    }
  }
}
