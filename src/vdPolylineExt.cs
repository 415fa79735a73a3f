using System;
using System.Collections.Generic;
using System.Linq;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Generics;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Render;
using ILVSLib;
using System.Drawing;
using VectorDraw.Actions;
using ILStandardLIB;

namespace valleNia
{
    public static class vdPolylineExt
    {
      /// <summary>
      /// Reads "FigData" as "param=v1/v2/...". The data count must be one per node, or one per
      /// segment when param is "Length" (case-insensitive); otherwise the result is null. The ref
      /// param is reset to null first, so on an early exit it is null or whatever the split
      /// returned.
      /// </summary>
      public static string[] GetFigureData(this vdPolyline sourcePl, ref string param, ref bool dataPerNode)
      {
        if (sourcePl == null)
          return null;

        param = null;
        string data = sourcePl.FigXProp("FigData");
        if (String.IsNullOrEmpty(data))
          return null;

        param = ilStandardLIB.StrUpToToken(ref data, "=");
        if (string.IsNullOrEmpty(param))
          return null;
        // Any param other than "Length" is treated as data per node.
        dataPerNode = String.Compare(param, "Length", true) != 0;
        string[] dataArray = data.Split('/');
        int nNodes = sourcePl.VertexList.Count;
        // Flag 0 means open. An open 4-node polyline has 3 segments, and a closed one has 4.
        int nSegments = (sourcePl.Flag == VdConstPlineFlag.PlFlagOPEN) ? (nNodes - 1) : nNodes;

        if ((dataPerNode && dataArray.Length != nNodes) || (!dataPerNode && dataArray.Length != nSegments))
          return null;

        return dataArray;
      }

      /// <summary>
      /// Obtiene los datos de una polyline que están en sus XProperties, con el nombre del parámetro o fracción propiedad que se pasa en paramName
      /// </summary>
      /// <param name="pl"></param>
      /// <param name="paramName"></param>
      /// <returns></returns>
      public static double[] GetVertexesData(this vdPolyline pl, string paramName)
      {
        if (pl == null)
          return null;

        // Picks the paramName entry out of the ';'-separated FigData and splits its values on '/'.
        // Empty entries are dropped.
        string paramData = ilLIB.ReadToken(paramName, pl.FigXProp("FigData"), ";");
        if (paramData != "")
        {

          string[] data = paramData.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
          double[] vertexesData = new double[data.Length];
          for (int ind = 0; ind < data.Length; ind++)
            vertexesData[ind] = ilLIB.s2d(data[ind]);
          // When there are fewer values than vertices, the last value is repeated to fill the gap.
          // For example, "2/3" on 4 vertices gives 2,3,3,3. Extra values are kept.
          if (vertexesData.Length < pl.VertexList.Count)
          {
            double[] readData = vertexesData;
            vertexesData = new double[pl.VertexList.Count];
            for (int ind = 0; ind < readData.Length; ind++) vertexesData[ind] = readData[ind];
            for (int ind = readData.Length; ind < vertexesData.Length; ind++) vertexesData[ind] = readData[readData.Length - 1];
          }
          return vertexesData;
        }
        return null;
      }

      /// <summary>
      /// Devuelve los datos informativos de la polilínea que aparecen en el diálogo
      /// establecido por la orden PREGUNTA. Estos valores son prioritarios frente a los que 
      /// indique posteriormente el evento OnQueryPointData. En EX-NX cualquier consulta
      /// de información dispone del objeto XML QueryInx que se puede utilizar para comportamientos 
      /// predefinidos ya implementados en la aplicación anfitriona.
      /// </summary>
      public static List<string> GetInfo(this vdPolyline pl, int decNo)
      {
        List<string> info = new List<string>();

        info.Add(string.Format("{0} : {1}", ilStandardLIB.RsrcMngr.rsrcGetMessage("Length"), Math.Round(pl.Length(), decNo)));
        info.Add(string.Format("{0} : {1}", ilStandardLIB.RsrcMngr.rsrcGetMessage("Area"), pl.GetPolylineArea(decNo, 0)));

        // A closed polyline has one more segment than an open one, so the loop below runs over
        // Count segments when closed and Count-1 when open.
        int nNodes = pl.Flag == VdConstPlineFlag.PlFlagOPEN ? pl.VertexList.Count : pl.VertexList.Count + 1;
        info.Add(string.Format("{0} :", ilStandardLIB.RsrcMngr.rsrcGetMessage("SegmentLengths")));
        for (int i = 0; i < nNodes - 1; i++)
        {
          vdCurve segment = pl.GetFigureAtSegmentIndex(i);
          // Segments that return no figure are skipped, so the numbering can have gaps.
          if (segment != null)
            info.Add(string.Format("{0} : {1}", i + 1, Math.Round(segment.Length(), decNo)));
        }


        info.Add(string.Format("{0} :", ilStandardLIB.RsrcMngr.rsrcGetMessage("NodeCoordinates")));

        for (int i = 0; i < pl.VertexList.Count; i++)
        {
          Vertex vtx = pl.VertexList[i];
          info.Add(string.Format("{0} : {1}/{2}", i + 1, Math.Round(vtx.x, 4), Math.Round(vtx.y, 4)));
        }

        return info;
      }

      /// <summary>
      /// Obtiene las longitudes de los lados de una polilínea
      /// </summary>
      /// <param name="pl"></param>
      /// <returns></returns>
      public static double[] GetSideLengths(this vdPolyline pl)
      {
        // Covers only the Count-1 open segments; a closing side is not included. Arc segments give
        // -1.
        double[] sides = new double[pl.VertexList.Count - 1];
        for (int ind = 0; ind < pl.VertexList.Count - 1; ind++)
        {
          vdLine segment = pl.GetFigureAtSegmentIndex(ind) as vdLine;
          if (segment != null)
            sides[ind] = segment.Length();
          else
            sides[ind] = -1;
        }

        return sides;
      }

      /// <summary>
      /// Cambia los lados de una polilínea, manteniendo sus vértices
      /// </summary>
      /// <param name="pl"></param>
      /// <param name="sideLengths"></param>
      public static void SetSideLengths(this vdPolyline pl, double[] sideLengths)
      {
        // The first pass stores each line segment's direction angle. Arcs get 999 and are never
        // used, because arc segments only carry the offset forward.
        double[] sideAngles = new double[pl.VertexList.Count - 1];
        for (int ind = 0; ind < pl.VertexList.Count - 1; ind++)
        {
          vdLine segment = pl.GetFigureAtSegmentIndex(ind) as vdLine;
          if (segment != null)
            sideAngles[ind] = segment.StartPoint.GetAngle(segment.EndPoint);
          else
            sideAngles[ind] = 999;
        }

        double dx = 0, dy = 0;
        pl.Invalidate();
        // Each vertex is moved so that its line segment from the previous vertex has the new
        // length along the old direction. After an arc segment, the previous shift is repeated so
        // the arc keeps its shape. sideLengths needs at least Count-1 entries.
        for (int ind = 1; ind < pl.VertexList.Count; ind++)
        {
          vdFigure segment = pl.GetFigureAtSegmentIndex(ind - 1);
          if (segment is vdLine)
          {
            dx = (pl.VertexList[ind - 1].x + sideLengths[ind - 1] * Math.Cos(sideAngles[ind - 1])) - pl.VertexList[ind].x;
            dy = (pl.VertexList[ind - 1].y + sideLengths[ind - 1] * Math.Sin(sideAngles[ind - 1])) - pl.VertexList[ind].y;
            pl.VertexList[ind].x += dx;
            pl.VertexList[ind].y += dy;
          }
          else
          {
            pl.VertexList[ind].x += dx;
            pl.VertexList[ind].y += dy;
          }
        }
        pl.UpdateEx();
      }

      public static double SideLength(this vdPolyline pl, Vertex p1, Vertex p2)
      {
        double sidelen = 0;
        // Non-2D polylines always return 0. The chord length is used for straight sides and r
        // times the swept angle for arcs.
        if (pl.Is2D())
        {
          gPoint cp;
          double r, ang1, ang2;
          bool arc = Globals.Bulge2Arc(p1, p2, out cp, out r, out ang1, out ang2);
          if (!arc)
            sidelen = p1.Distance3D(p2);
          else
            sidelen = r * Globals.FixAngle(ang2 - ang1);
        }

        return sidelen;
      }

      /// <summary>
      /// Indica si una polilínea se encuentra dentro de otra.
      /// </summary>
      /// <param name="pl"></param>
      /// <param name="plReference"></param>
      /// <returns></returns>
      public static bool IsInside(this vdPolyline pl, vdPolyline plReference)
      {
        // Every sample point of pl must lie inside or on the boundary of plReference. This tests
        // points only, so a concave reference can still be crossed between points.
        gPoints verts = plReference.GetSamplePoints(0, 0);
        gPoints vertices = pl.GetSamplePoints(0, 0);

        foreach (gPoint vertice in vertices)
          if (!verts.IsPointInside(vertice) && !verts.PointOnThis2d(vertice))
            return false;
        return true;
      }

      /// <summary>
      /// Obtiene los alturas de los vértices de la polilínea, se obtiene en primer lugar de sus propiedades extendidas
      /// Si no están ahí, se obtienen de Height en el MeasurementXData pasado por parámetro
      /// </summary>
      /// <param name="pl"></param>
      /// <returns></returns>
      public static double[] GetNodesHeights(this vdPolyline pl, string miData)
      {
        double[] hvert = GetVertexesData(pl, "Height");
        // Falls back to one uniform height read from miData. A "?" value means 0.
        if (hvert == null || hvert.Length == 0)
        {
          string sh = Extensions.StringExtensions.ReadToken(miData, "Height", ";");
          double h = sh != "?" ? Extensions.StringExtensions.ToDoubleV2(sh) : 0;
          hvert = new double[pl.VertexList.Count];
          for (int i = 0; i < hvert.Length; i++)
            hvert[i] = h;
        }
        return hvert;
      }

      /// <summary>
      /// Devuelve la polyline en la nueva pendiente indicada por argumento. 
      /// Los nodos intermedios se trasladan paralelamente a la pendiente altimétrica 
      /// de la recta que une los nodos extremos.
      /// </summary>
      /// <param name="slope">PendienteEnGrados</param>
      /// <param name="xyLevelHeight">AltimetriaDelPlano</param>
      /// <param name="addToDoc">AñadirADocumento</param>
      /// <returns></returns>
      public static vdPolyline GetPolylineInSlope(this vdPolyline pl, double slope, double xyLevelHeight, bool addToDoc)
      {
        // The line through the first two vertices is the hinge. Each vertex rises by its distance
        // from that line times tan(slope). For example, at 10° a point 5 units away rises 5·0.176
        // ≈ 0.88 above xyLevelHeight.
        gPoint sIni = pl.VertexList[0].VertexPoint;
        gPoint sFin = pl.VertexList[1].VertexPoint;
        double plSlope = Globals.DegreesToRadians(slope);

        vdPolyline slopedpl = new vdPolyline();
        slopedpl.SetUnRegisterDocument(pl.Document);
        slopedpl.setDocumentDefaults();
        slopedpl.Layer = pl.Layer;

        int cont = 0;
        foreach (Vertex v in pl.VertexList)
        {
          gPoint p = v.VertexPoint;
          double dist = p.DistanceFromLine(sIni, sFin);
          // Vertices on the hinge line stay at xyLevelHeight.
          if (numericExt.IsZero(dist))
            slopedpl.VertexList.Add(v.x, v.y, xyLevelHeight, v.Bulge);
          else
          {
            // Bulged vertices are handled through the else branch. If Bulge2Arc fails there, that
            // vertex is not added.
            if (Equals(v.Bulge, 0.0))
              slopedpl.VertexList.Add(v.x, v.y, xyLevelHeight + dist * Math.Tan(plSlope), v.Bulge);
            else
            {
              // Arc end points are lifted without xyLevelHeight in order to rebuild the tilted
              // arc's bulge. The vertex itself is added with the offset, and a bulge depends only
              // on the arc's shape.
              gPoint sp = new gPoint(v.x, v.y, dist * Math.Tan(plSlope));
              // The last vertex's arc is the closing side, which ends at vertex 0.
              Vertex v2 = pl.VertexList[(cont + 1) % pl.VertexList.Count];
              double disv2 = v2.DistanceFromLine(sIni, sFin);
              Vertex sVert = new Vertex(v2.x, v2.y, disv2 * Math.Tan(plSlope));
              gPoint center; double radius, ang1, ang2;
              bool arc = Globals.Bulge2Arc(v, v2, out center, out radius, out ang1, out ang2);
              if (arc)
              {
                double hmedio = center.DistanceFromLine(sIni, sFin);
                gPoint cmedio = new gPoint(center.x, center.y, hmedio * Math.Tan(plSlope));
                Matrix ecs = new Matrix();
                Vector norm;
                Vector.CalculateNormal3P(sp, cmedio, sVert, out norm);
                ecs.ApplyWCS2ECS(norm);
                gPoint tp1 = ecs.Transform(sp);
                gPoint tpC = ecs.Transform(cmedio);
                gPoint tp2 = ecs.Transform(sVert.VertexPoint);
                double angle = Globals.IncludedAngle(tp2, tpC, tp1);
                // The angle at the centre is the minor one; a major arc (|bulge| > 1) sweeps the rest.
                if (Math.Abs(v.Bulge) > 1)
                  angle = 2 * Math.PI - angle;
                double bulge = Globals.Arc2BulgeChord(cmedio, cmedio.Distance3D(sVert), sp.Distance3D(sVert), angle);
                // A degenerate computation falls back to a half-circle bulge of 1.
                if (double.IsNaN(bulge))
                  bulge = 1.0;
                // Keeps the original arc direction by copying the sign of the source bulge.
                bulge *= Math.Abs(v.Bulge) / v.Bulge;
                slopedpl.VertexList.Add(v.x, v.y, xyLevelHeight + dist * Math.Tan(plSlope), bulge);
              }
            }
          }

          cont++;
        }

        // The result is always closed.
        slopedpl.Flag = VdConstPlineFlag.PlFlagCLOSE;
        Vector normFig = slopedpl.VertexList.GetNormal();
        // The normal is flipped when needed so that the area, measured along it, is positive.
        if ((gPoint)normFig == null)
          normFig = new Vector(0, 0, 1);
        double area = slopedpl.GetSamplePoints(0, 0).Area3D(normFig);
        if (area < 0) normFig *= -1;
        slopedpl.ExtrusionVector = normFig;

        if (addToDoc)
          pl.Document.ActiveLayOut.Entities.AddItem(slopedpl);

        return slopedpl;
      }

      /// <summary>
      /// Añade la polilínea a un documento VectorDraw si no está ya en sus entidades.
      /// </summary>
      /// <param name="pl"></param>
      /// <param name="doc"></param>
      public static void AddToDoc(this vdPolyline pl, VectorDraw.Professional.vdObjects.vdDocument doc)
      {
        if (!doc.ActiveLayOut.Entities.FindItem(pl))
          doc.ActiveLayOut.Entities.AddItem(pl);
      }

      /// <summary>
      /// Devuelve una vdRect a partir de una polyline. Devuelve null si la polyline no es un rectángulo.
      /// </summary>
      /// <param name="pl"></param>
      /// <returns></returns>
      public static vdRect PolylineToRect(this vdPolyline pl)
      {
        if (pl == null) return null;
        if (!pl.IsRect()) return null;
        // Width runs along the first side and height along the second. Height is negated when the
        // first three points turn clockwise (negative area), so the rect covers the polyline.
        double angle = pl.VertexList[0].GetAngle(pl.VertexList[1]);
        double width = pl.VertexList[0].Distance3D(pl.VertexList[1]);
        double height = pl.VertexList[1].Distance3D(pl.VertexList[2]);
        gPoints ptos = new gPoints();
        ptos.Add(pl.VertexList[0]);
        ptos.Add(pl.VertexList[1]);
        ptos.Add(pl.VertexList[2]);
        double area = ptos.Area();
        if (area < 0)
          height *= -1;

        vdRect r = new vdRect(pl.Document, pl.VertexList[0], width, height, angle);
        return r;
      }

      /// <summary>
      /// Indica si una polilínea es un rectángulo
      /// </summary>
      /// <param name="pl"></param>
      /// <returns></returns>
      public static bool IsRect(this vdPolyline pl)
      {
        if (pl == null) return false;
        gPoints sample = new gPoints();
        // Needs exactly 4 distinct corners plus the repeated closing point, equal opposite sides
        // and equal diagonals.
        sample.AddRange(pl.GetSamplePoints(0, 0));
        if (!sample.IsClosed()) return false;
        sample = sample.RemoveConsecutiveDuplicates();
        if (sample.Count != 5)
          return false;
        if (!Globals.AreEqual(sample[0].Distance3D(sample[1]), sample[2].Distance3D(sample[3]), Globals.DefaultPointEquality))
          return false;
        if (!Globals.AreEqual(sample[1].Distance3D(sample[2]), sample[3].Distance3D(sample[0]), Globals.DefaultPointEquality))
          return false;
        if (!Globals.AreEqual(sample[0].Distance3D(sample[2]), sample[3].Distance3D(sample[1]), Globals.DefaultPointEquality))
          return false;
        return true;
      }

      /// <summary>
      /// Indica si la polilínea es un círculo
      /// </summary>
      /// <param name="pl"></param>
      /// <returns></returns>
      public static bool IsCircle(this vdPolyline pl)
      {
        if (pl == null) return false;
        // A circle is expected as two equal, non-zero-bulge arcs whose first and third vertices
        // coincide, with a square bounding box.
        if (pl.VertexList.Count != 3) return false;
        if (!pl.VertexList[0].IsEqual(pl.VertexList[2])) return false;
        if (numericExt.IsZero(pl.VertexList[0].Bulge) || !numericExt.IsZero(pl.VertexList[0].Bulge - pl.VertexList[1].Bulge)) return false;
        Box bb = pl.BoundingBox;
        if (!numericExt.IsZero(bb.Width - bb.Height)) return false;
        return true;
      }

      /// <summary>
      /// Devuelve una vdCircle a partir de una polyline. Devuelve null si la polyline no es una circunferencia.
      /// </summary>
      /// <param name="pl"></param>
      /// <returns></returns>
      public static vdCircle PolylineToCircle(this vdPolyline pl)
      {
        if (!pl.IsCircle()) return null;
        Box bb = pl.BoundingBox;
        double radius = bb.Width / 2;
        // The center and radius come from the bounding box, and the center is placed at z 0.
        vdCircle c = new vdCircle(pl.Document, new gPoint(bb.Left + radius, bb.Bottom + radius), radius);
        return c;
      }

      /// <summary>
      /// Trimea una polilínea con un rect de manera que la parte dentro del rect se queda trimeada y la parte fuera se mantiene,
      /// esto último sólo en el caso de que el parámetro DeleteIfOutside esté a false.
      /// Cuando esté a true eliminará la parte de la polilínea que quede fuera del rect.
      /// En el caso de que la polilínea quede completamente fuera del rect y DeleteIfOutside esté a true, entonces
      /// la polilínea será eliminada
      /// </summary>
      /// <param name="pl"></param>
      /// <param name="rect"></param>
      /// <param name="DeleteIfOutside"></param>
      public static void Trim2(this VectorDraw.Professional.vdFigures.vdPolyline pl, vdRect rect, bool DeleteIfOutside)
      {
        // Z is flattened before trimming. If nothing can be trimmed, the polyline is left as it
        // is.
        pl.ZCoordToZero();
        if (pl.CanTrimCurve(rect, DeleteIfOutside).Count == 0)
          return;
        // The hatch is dropped before exploding. The original is then only marked deleted, and the
        // trimmed pieces replace it.
        if (pl.HatchProperties != null) { pl.HatchProperties = null; }
        pl.Explode().TrimEntitiesFromExplode2(rect, pl);
        pl.Deleted = true;
      }

      /// <summary>
      /// Si la polilínea está cerrada, obtiene la selección de elementos que están dentro de ella.
      /// </summary>
      /// <param name="pl"></param>
      /// <returns></returns>
      public static vdSelection GetFiguresEnclosed(this vdPolyline pl)
      {
        vdSelection selList = new vdSelection("temp");
        selList.SetUnRegisterDocument(pl.Document);
        if (pl.Flag == VdConstPlineFlag.PlFlagCLOSE)
        {
          // The outline is moved from object coordinates to world and then to view coordinates,
          // because the crossing polygon selection works in view space. A polyline that is not
          // closed returns an empty selection.
          gPoints pts = pl.GetSamplePoints(0, 0);
          pl.ECSMatrix.Transform(pts);
          pl.Document.World2ViewMatrix.Transform(pts);
          selList.Select(RenderSelect.SelectingMode.CrossingWindowPolygon, pts);
        }
        return selList;
      }

      /// <summary>
      /// Indica si una polyline cerrada contiene a otra polyline cerrada
      /// </summary>
      /// <param name="pl"></param>
      /// <param name="plIn"></param>
      /// <returns></returns>
      public static bool ContainsClosedPolyline(this vdPolyline pl, vdPolyline plIn)
      {
        // Only other closed, non-deleted polylines are tested, and only their vertices, so a bulge
        // can still reach outside.
        if (plIn == null || plIn.Deleted || pl == plIn || plIn.Flag != VdConstPlineFlag.PlFlagCLOSE) return false;

        VectorDraw.Render.Region plReg = new VectorDraw.Render.Region(pl.GetSamplePoints(0, 0.0));
        foreach (gPoint p in plIn.VertexList)
        {
          if (!plReg.IsPointInside(p))
            return false;
        }
        return true;
      }

      /// <summary>
      /// Devuelve el área de una polyline cerrada, en caso de actuar sobre polyline abierta devolvería 0
      /// En el caso de que la polyline sea una polifila doble con anchos de inicio y fin el área se calcula
      /// con los vértices del centro de la polifila doble
      /// <param name="decimalPlaces">Precisión</param>
      /// <param name="analysisInTriangles">Tipo de análisis, por triángulos siempre en 3D</param>
      /// </summary>
      public static double GetPolylineArea(this vdPolyline pl, int decimalPlaces, int analysisInTriangles)
      {
        double area = 0;

        // alc1 is not added to the document. The "AnalysisInTriangles" property is only needed
        // while it measures, so finally removes it and detaches pl on any path.
        vdALCObject alc1 = new vdALCObject(); // No se la paso al documento para que se descarte tras poner el área en el XInfo
        try
        {
          pl.SetXProp("AnalysisInTriangles", analysisInTriangles);
          alc1.ReferenceFigure = pl;
          alc1.SetUnRegisterDocument(pl.Document);
          alc1.setDocumentDefaults();
          alc1.LengthTextsLinearUnits.Precision = (short)decimalPlaces;
          alc1.ScaleLengths = 1.0;        // Esto porque si no el TextLenght, que afecta a los AdjustText, queda incorrecto si ScaleLengths <> 1
          alc1.AdjustTextPosition = false;
          area = alc1.GetArea2(-1);
        }
        finally
        {
          pl.DeleteXProp("AnalysisInTriangles");
          alc1.ReferenceFigure = null;

          alc1.Dispose();
        }

        return area;
      }

      /// <summary>
      /// Invierte el orden de los vértices de una polyline dada
      /// </summary>
      /// <param name="pl"></param>
      public static void ReversePolylineVertexes(this vdPolyline pl)
      {
        gPoint[] newVerts = new gPoint[pl.VertexList.Count];
        double[] newVertsBulges = new double[pl.VertexList.Count];
        for (int n = 0; n < newVerts.Length; n++)
        {
          newVerts[newVerts.Length - 1 - n] = new gPoint(pl.VertexList[n]);
          newVertsBulges[newVerts.Length - 1 - n] = pl.VertexList[n].Bulge;
        }

        // Bulges are copied after every vertex has been replaced. Each new vertex takes the
        // negated bulge of the original vertex that follows it, because reversing swaps each arc's
        // start and end. New vertices start with no bulge.
        for (int n = 0; n < newVerts.Length; n++) // Apuntamos aquí los newVertsBulges, en vez de en el for de arriba, porque vertexList[i+1].Bulge puede machacar vertexList[i].Bulge anterior
        {
          pl.VertexList[n] = new Vertex(new gPoint(newVerts[n]));
          if (n < newVerts.Length - 1 && !numericExt.IsZero(newVertsBulges[n + 1]))
            pl.VertexList[n].Bulge = -newVertsBulges[n + 1];
          // A closed polyline's closing side now starts at the last vertex.
          else if (n == newVerts.Length - 1 && pl.Flag == VdConstPlineFlag.PlFlagCLOSE)
            pl.VertexList[n].Bulge = -newVertsBulges[0];
        }
        pl.Update();
      }
    }
  }
