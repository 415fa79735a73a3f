using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdFigures;


namespace valleNia
{
  public static class vdLineExt
    {
    /// <summary>
    /// Trims the specified line.
    /// </summary>
    /// <param name="ln">The line.</param>
    /// <param name="rect">The rectangle.</param>
    /// <param name="DeleteIfOutside">if set to <c>true</c> [delete if outside].</param>
    public static void Trim2(this vdLine ln, vdRect rect, bool DeleteIfOutside)
    {
      // CanTrimCurve gives the intersection points with the rectangle; an empty list leaves the
      // line untouched.
      gPoints iPoints = vdCurveExt.CanTrimCurve(ln, rect, DeleteIfOutside);
      if (iPoints.Count == 0) return;
      gPoint nwStP = null;
      gPoint nwEdP = null;
      // in case of one point intersection, verify that it is modified, either the starting or the ending one
      if (iPoints.Count == 1)
      {
        // modify the ending point
        if (rect.BoundingBox.PointInBox(ln.StartPoint))
        {
          nwStP = new gPoint(ln.StartPoint);
          nwEdP = new gPoint(iPoints[0]);
        }
        // modify the initial point
        else if (rect.BoundingBox.PointInBox(ln.EndPoint))
        {
          nwStP = new gPoint(iPoints[0]);
          nwEdP = new gPoint(ln.EndPoint);
        }
      }
      // in any other case
      else
      {
        nwStP = new gPoint(iPoints[0]);
        nwEdP = new gPoint(iPoints[1]);
      }
      // is there a new line to create
      if (nwStP != null && nwEdP != null && !gPointExt.IsEqual(nwStP, nwEdP, numericExt.EpsilonDouble))
      {
        vdLine newLine = new vdLine(nwStP, nwEdP);
        newLine.SetUnRegisterDocument(ln.Document);
        newLine.setDocumentDefaults();
        ln.Document.ActionLayout.Entities.AddItem(newLine);
        newLine.Layer = ln.Layer;
        newLine.LineType = ln.LineType;
        newLine.LineWeight = ln.LineWeight;
        newLine.PenColor = ln.PenColor;
      }
      // The original line is always removed once an intersection exists; the trimmed copy replaces
      // it.
      ln.Deleted = true;
    }
    }
  }
