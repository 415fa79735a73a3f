/*
 * Builds a wall-like polyface along a polyline: AddPolyface adds a base ring of vertices at
 * xyLevelHeight, then a top ring raised by per-vertex heights, and AddFace joins the rings with
 * one quad per segment, plus a closing quad when the first and last points match.
 */
using System;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace valleNia
{
  public static class vdPolyfaceExt
  {

    private static void AddVertexes(gPoints pts, vdPolyface pf, double[] vertexHeights, double width, bool isClosed, double xyLevelHeight)
    {
      // A closed input repeats its first point at the end, so that copy is skipped; vertexHeights
      // then needs at least nodesNo entries.
      var nodesNo = pts.Count - (isClosed ? 1 : 0);
      for (int i = 0; i < nodesNo; i++)
      {
        pf.VertexList.Add(new gPoint(pts[i].x, pts[i].y, xyLevelHeight + (vertexHeights == null ? 0 : vertexHeights[i])));
        if (width > 0 && (isClosed || (i > 0 && i < nodesNo - 1)))
        {
          // The last node has no next point, so it uses its incoming segment's direction; the
          // extra vertex is placed width away at that angle plus 90 degrees.
          var angle = i < pts.Count - 1 ? pts[i].GetAngle(pts[i + 1]) : pts[i - 1].GetAngle(pts[i]);
          var pt = pts[i].Polar(angle + Math.PI * 0.5, width);
          pf.VertexList.Add(new gPoint(pt.x, pt.y, xyLevelHeight + (vertexHeights == null ? 0 : vertexHeights[i])));
        }
      }
    }

    private static void AddFace(vdPolyface pf, int nodesNo, bool isClosed)
    {
      // Indices are 1-based, and bottom vertex i pairs with top vertex i+nodesNo; for example, 4
      // open points give (1,5,6,2), (2,6,7,3) and (3,7,8,4).
      for (int i = 1; i < nodesNo; i++) pf.AddFaceItem(i, i + nodesNo, i + nodesNo + 1, i + 1, -1);
      if (isClosed) pf.AddFaceItem(nodesNo, 2 * nodesNo, nodesNo + 1, 1, -1);
    }

    public static vdPolyface AddPolyface(vdDocument doc, vdLayer lr, gPoints pts, double[] vertexHeights, double xyLevelHeight)
    {
      var pf = new vdPolyface();
      pf.SetUnRegisterDocument(doc);
      pf.setDocumentDefaults();
      pf.Layer = lr;
      // Point vertexes
      var isClosed = pts[0] == pts[pts.Count - 1];
      var nodesNo = isClosed ? pts.Count - 1 : pts.Count;
      AddVertexes(pts, pf, null, 0, isClosed, xyLevelHeight);
      // Both calls pass width 0, so each ring holds exactly nodesNo vertices, which is the layout
      // AddFace indexes.
      AddVertexes(pts, pf, vertexHeights, 0, isClosed, xyLevelHeight);
      AddFace(pf, nodesNo, isClosed);
      doc.ActiveLayOut.Entities.AddItem(pf);
      return pf;
    }
  }
}
