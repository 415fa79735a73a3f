/*
 * Trims an ellipse or elliptical arc against a rectangle. The ellipse is split into angular spans
 * bounded by the trim intersections and, for an arc, its start and end points. For each span, a
 * ray from the center at the span's middle angle finds a point on the curve. When that point lies
 * outside the rectangle's bounding box, that piece is trimmed using a selection holding the
 * rectangle. For arcs, the piece handed back by the trim is trimmed again by recursion.
 */
using System;
using System.Collections.Generic;
using ILVSLib;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;

namespace valleNia
{
    public static class vdElipseExt   
    {
        /// <summary>
        /// Returns early when the ellipse is already deleted or the rectangle gives no
        /// intersections.
        /// </summary>
        public static void Trim2(this vdEllipse ellipse , vdRect rect, bool DeleteIfOutside)
        {
            if (ellipse.Deleted)
                return;
            gPoints inters = ellipse.CanTrimCurve(rect,DeleteIfOutside);
            if (inters.Count == 0)
                return;

            List<double> angles = new List<double>();
            bool isArc = false;
            // Equal start and end angles mean a full ellipse; otherwise the arc endpoints also
            // bound spans, so no span runs past the arc.
            if (ellipse.StartAngle != ellipse.EndAngle)
            {
                isArc = true;
                angles.Add(new Vector(ellipse.Center, ellipse.getStartPoint()).Angle2DDirection());
                angles.Add(new Vector(ellipse.Center, ellipse.getEndPoint()).Angle2DDirection());
            }
            for (int i = 0; i < inters.Count; i++)
            {
                angles.Add(new Vector(ellipse.Center,inters[i]).Angle2DDirection());
            }


            // After sorting, each neighbouring pair bounds one span, and the last angle pairs with
            // the first to close the loop.
            angles.Sort();

            vdSelection temp = new vdSelection();
            temp.AddItem(rect, false, vdSelection.AddItemCheck.Nochecking);

            

            for (int i = 0; i < angles.Count; i ++)
            {
                double angle1 = angles[i];
                double angle2 = angles[i < angles.Count  - 1 ? i + 1 :0];

                double midAngle;

                // midAngle is the angle midway along the span. For the wrapping span with angle1 = 5.5
                // and angle2 = 0.5, midAngle = 5.5 + π - 2.5 ≈ 6.14.
                if (i < angles.Count -1 )
                    midAngle = angle1 + (angle2 - angle1) / 2.0;
                else
                    midAngle = angle1 + Math.PI - (angle1 - angle2) / 2.0;

                // Brings the wrapping span's middle back below 2π; with angle1 = 6.0 and angle2 =
                // 0.4, 6.0 + π − 2.8 ≈ 6.342 becomes ≈ 0.058.
                if (midAngle >= Math.PI * 2)
                    midAngle -= Math.PI * 2;

                // The ray is 10000 units long, so it finds no point on an ellipse that does not
                // reach that far, and that span is then skipped.
                vdLine ln = new vdLine(ellipse.Center, ellipse.Center.Polar(midAngle, 10000));
                gPoints rayPoints = new gPoints();
                ln.IntersectWith(ellipse, VectorDraw.Professional.Constants.VdConstInters.VdIntOnBothOperands, rayPoints);

                if (rayPoints.Count > 0)
                    if (!rect.BoundingBox.PointInBox(rayPoints[0]))
                    {
                        vdCurve TrimOut;
                        ellipse.Trim(temp, rayPoints[0],out TrimOut );

                        // The loop stops once the trim has deleted the ellipse itself.
                        if (isArc && TrimOut !=null )
                            Trim2(TrimOut as vdEllipse, rect, DeleteIfOutside);
                        if (ellipse.Deleted)
                            return;

                    }
            }

        }

    }
}
