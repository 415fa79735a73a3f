/*
 * Trims a circle against a rectangle. The intersection points are turned into angles around the
 * center, which split the circle into spans. Each span whose midpoint lies inside the rectangle's
 * bounding box is passed to AddArc, and the circle itself is then marked deleted. Without
 * intersections CanTrimCurve may already have deleted an outside circle; otherwise the circle
 * stays whole.
 */
namespace valleNia
{
  using System;
  using System.Collections.Generic;

  using VectorDraw.Generics;
  using VectorDraw.Geometry;

  using VectorDraw.Professional.Constants;
  using VectorDraw.Professional.vdCollections;
  using VectorDraw.Professional.vdFigures;
  using VectorDraw.Professional.vdObjects;
  using VectorDraw.Professional.vdPrimaries;

  /// <summary>
  /// Extenstion class for vdCircle
  /// </summary>
  public static class vdCircleExt
  {
    public static void Trim2(this vdCircle circle, vdRect rect, bool DeleteIfOutside)
    {
      var gpts = circle.CanTrimCurve(rect, DeleteIfOutside);
      if (gpts.Count == 0)
        return;

      var angles = new List<double>();

      for (var i = 0; i < gpts.Count; ++i)
        angles.Add(new Vector(circle.Center, gpts[i]).Angle2DDirection());
      angles.Sort();

      for (var i = 0; i < angles.Count; ++i)
      {
        var curr_angle = angles[i];
        var next_angle = angles[i < angles.Count - 1 ? i + 1 : 0];
        // The last span wraps from the largest angle through a full turn to the smallest. For
        // example, angles 0.5 and 5.5 give a midpoint of 5.5 + π − 2.5 ≈ 6.14; with a single point
        // the midpoint lies opposite it.
        var mid_angle =
          i < angles.Count - 1
            ? curr_angle + (next_angle - curr_angle) / 2
            : curr_angle + Math.PI - (curr_angle - next_angle) / 2;
        var mid_pt = circle.Center.Polar(mid_angle, circle.Radius);

        if (rect.BoundingBox.PointInBox(mid_pt))
             circle.AddArc(curr_angle, next_angle);
      }

      circle.Deleted = true;
    }
  }
}
