/*
 * Helpers that cut curves against a rectangle and chain curves into polylines. CanTrimCurve
 * gathers intersection points for trimming code such as the circle trim. ToPolyline copies a
 * curve's vertices into a new polyline added to the active layout, or onto an existing one.
 * AddToPolyline joins a curve to whichever end of a growing polyline it touches, reversing it when
 * needed and carrying bulges across.
 */
namespace valleNia
{
  using System;
  using System.Collections.Generic;

  using VectorDraw.Geometry;

  using VectorDraw.Professional.Constants;
  using VectorDraw.Professional.vdCollections;
  using VectorDraw.Professional.vdFigures;
  using VectorDraw.Professional.vdObjects;
  using VectorDraw.Professional.vdPrimaries;

  /// <summary>
  /// Extenstion class for vdCurve
  /// </summary>
  public static class vdCurveExt
  {
    public static gPoints CanTrimCurve(this vdCurve curve, vdRect rect, Boolean DeleteIfOutside)
    {
      gPoints gpts = new gPoints();

      if (rect != null)
      {
        // A curve with no crossing whose bounding-box midpoint lies outside the rectangle's box is
        // taken as wholly outside; with no crossing but the midpoint inside, it is kept. A null
        // rectangle gives an empty list and deletes nothing.
        if (!curve.IntersectWith(rect, VdConstInters.VdIntOnBothOperands, gpts))
          if (!rect.BoundingBox.PointInBox(curve.BoundingBox.MidPoint))
            if (DeleteIfOutside)
              curve.Deleted = true;
      }

      return gpts;
    }

    public static vdPolyline ToPolyline(this vdCurve crv, vdDocument doc, vdPolyline appendToPolyline = null)
    {
      vdPolyline pl = appendToPolyline;
      if (pl == null)
      { 
        pl = new vdPolyline();

        pl.SetUnRegisterDocument(doc);
        pl.setDocumentDefaults();

        pl.Layer     = crv.Layer;
        pl.LineType  = crv.LineType;
        pl.LineWeight= crv.LineWeight;
        pl.PenColor  = crv.PenColor;
      }

      var pl2 = crv.ToPolyline(false); 
      
      foreach (Vertex gp in pl2.VertexList)
        pl.VertexList.Add(new Vertex(gp));

      // A polyline appended to keeps its own flag.
      if (appendToPolyline == null) pl.Flag = pl2.Flag;
      // With more than two vertices and first and last within vdEpsilonDouble, the polyline is
      // closed, overriding any flag set above.
      if (pl.VertexList.Count > 2 &&
          pl.VertexList[0].IsEqual(pl.VertexList[pl.VertexList.Count - 1], numericExt.vdEpsilonDouble))
        pl.Flag = VdConstPlineFlag.PlFlagCLOSE; 

      if (appendToPolyline == null)
      {
        pl.CopyXProps(crv, false);
        doc.ActiveLayOut.Entities.Add(pl);
      }

      return pl;
    }

    public static bool AddToPolyline(this vdCurve crv, vdDocument doc, ref vdPolyline pl)
    {
      // A new polyline is created and added to the active layout.
      if (pl == null)
          pl = crv.ToPolyline(doc);
      else
      {
        var pl2 = crv.ToPolyline(false);
        // A curve with at most one vertex adds nothing yet still counts as joined.
        if (pl2.VertexList.Count <= 1)
          return true;

        Vertexes vlist = new Vertexes();

        foreach (Vertex v in pl2.VertexList) 
          vlist.Add(new Vertex(v));

        // Joins are tried at the polyline's end first, then at its start. If no curve endpoint
        // lies within vdEpsilonDouble of either, pl stays unchanged and false is returned.
        if (vlist[0].IsEqual(pl.VertexList[pl.VertexList.Count - 1], numericExt.vdEpsilonDouble))
        {
          // The shared vertex is dropped so it is not doubled; its bulge goes to the polyline's
          // last vertex.
          pl.VertexList[pl.VertexList.Count - 1].Bulge = vlist[0].Bulge;
          vlist.RemoveAt(0);
          pl.VertexList.AddRange(vlist);
        }
        else if (vlist[vlist.Count - 1].IsEqual(pl.VertexList[pl.VertexList.Count - 1], numericExt.vdEpsilonDouble))
        {
          // Reversed so the curve starts at the polyline's end, then appended as in the first
          // case.
          AlcMultiline.ReversePolylineVertexes(vlist, false);
          pl.VertexList[pl.VertexList.Count - 1].Bulge = vlist[0].Bulge;
          vlist.RemoveAt(0);
          pl.VertexList.AddRange(vlist);
        }
        else if (vlist[0].IsEqual(pl.VertexList[0], numericExt.vdEpsilonDouble) ||
                 vlist[vlist.Count - 1].IsEqual(pl.VertexList[0], numericExt.vdEpsilonDouble))
        {
          if (vlist[vlist.Count - 1].IsEqual(pl.VertexList[0], numericExt.vdEpsilonDouble)) AlcMultiline.ReversePolylineVertexes(vlist, false);

          // The shared vertex's side is the first one inserted, walked the other way.
          var bulge = -vlist[0].Bulge;
          vlist.RemoveAt(0);

          foreach (Vertex v in vlist)
          {
            var sbulge = v.Bulge;
            v.Bulge = bulge;
            bulge = -sbulge;
            pl.VertexList.InsertAt(0, new Vertex(v));
          }
        }
        else
          return false;
      }

      return true;
    }
  }
}
