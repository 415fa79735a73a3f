/*
 * A line figure draws its own segment and, around it, parallel offset curves joined into one
 * closed, hatched outline, with an optional direction arrow at its middle. The offset distances
 * come from the comma-separated LinesDistance string, one per line up to NumOfLines, and the
 * resulting curves are cached in mOffsetcurves until Update clears them; Draw, BoundingBox and
 * Explode all read that cache. Colours, distances and fill mode live in private fields that
 * Serialize and DeSerialize write and read by name, and InitializeProperties gives them defaults.
 * Grip moves and AlterDirection change the end points and then call Update so the offsets are
 * rebuilt.
 */
using System;
using System.Collections.Generic;

using VectorDraw.Actions;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.Constants;
using VectorDraw.Render;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Serialize;
using VectorDraw.Generics;
using ILStandardLIB;
using ILVSLib;

namespace valleNia
{
    /// <summary>
    /// PropObject is whatever object the constructor received; the shown code only stores it.
    /// </summary>
    public class vdcoLine : vdLine, IvdProxyFigure, coUtils.IcovdObject
    {
        /// <summary>
        /// Comma-separated offset distances, one per parallel line; for example the default
        /// "0.05,-0.5" gives offsets 0.05 and -0.5.
        /// </summary>
        private string mLinesDistance;
        private VdConstFill mHatchFillMode;
        private vdColor mHatchColor;

        /// <summary>
        /// Cache of offset curve sets, one vdCurves for each distance that produced curves; null
        /// marks it stale, and Offsetcurves rebuilds it on next use.
        /// </summary>
        private vdArray<vdCurves> mOffsetcurves = null;
        private vdColor mLinesColor = null;
        /// <summary>
        /// Number of distances Offsetcurves reads from LinesDistance; Draw reverses only the set at
        /// index 1 when it builds the closed outline.
        /// </summary>
        private int mNumOfLines = 2;
        private vdColor mArrowColor = null;

        public vdcoLine()
        {
            PropObject = null;
        }

        public vdcoLine(Object po)
        {
            PropObject = po;
        }

        public object PropObject
        {
            get;
            set;
        }

        private object GetProperty(string PropName)
        {
            return null;
        }

        public int NumOfLines
        {
            get
            {
                return mNumOfLines;
            }
            set
            {
                // The change is recorded in the undo history before the field is overwritten.
                AddHistory("NumOfLines", value);
                mNumOfLines = value;
            }
        }

         public vdColor LinesColor
        {
            get
            {
                // A value from GetProperty, when there is one, replaces the stored colour;
                // otherwise the field is returned as is, which is null until InitializeProperties,
                // MatchProperties, DeSerialize or the setter fills it.
                object po = GetProperty("LinesColor");
                if( po != null )
                    mLinesColor = new vdColor( (System.Drawing.Color) po);
                return mLinesColor;
            }
            set
            {
                AddHistory("LinesColor", value);
                // The field object is created once and then overwritten with CopyFrom, so the
                // caller's vdColor is never kept and the red start colour is replaced at once by
                // the copy.
                if (mLinesColor == null)
                    mLinesColor = new vdColor(System.Drawing.Color.Red);
                mLinesColor.CopyFrom(value);
            }
        }
        public vdColor ArrowColor
        {
            get
            {
                return mArrowColor;
            }
            set
            {
                AddHistory("ArrowColor", value);
                // Same create-then-copy pattern as LinesColor; the black start colour only exists
                // until CopyFrom runs.
                if (mArrowColor == null)
                    mArrowColor = new vdColor(System.Drawing.Color.Black);
                mArrowColor.CopyFrom(value);
            }
        }
        
        public string LinesDistance
        {
            get
            {
                return mLinesDistance;
            }
            set
            {
                AddHistory("LinesDistance", value);
                mLinesDistance = value;
            }
        }

        public vdColor HatchColor
        {
            get
            {
                object po = GetProperty("HatchColor");
                if( po != null)
                    mHatchColor = new vdColor( (System.Drawing.Color) po);
                return mHatchColor;
            }
            set
            {
                AddHistory("HatchColor", value);
                if (mHatchColor == null)
                    mHatchColor = new vdColor(System.Drawing.Color.Black);
                mHatchColor.CopyFrom(value);
            }
        }

        public VdConstFill HatchFillMode
        {
            get
            {
                object po = GetProperty("HatchFillMode");
                // A property value, when present, takes precedence over the stored fill mode.
                return (po == null) ? mHatchFillMode : (VdConstFill) po;
            }
            set
            {
                AddHistory("HatchFillMode", value);
                mHatchFillMode = value;
            }
        }

        public int Direction
        {
            get
            {
                // With no property value the direction is 0, and 0 means no arrow in Draw,
                // BoundingBox and GetDirectionArrow.
                object po = GetProperty("Direction");
                return (po == null) ? 0 : (int) po;
            }
        }

        public override void Serialize(Serializer serializer)
        {
            // Base data is written first; each extra field goes under the key DeSerialize matches
            // on, so renaming a key in one method alone would stop it being read back.
            base.Serialize(serializer);
            serializer.Serialize(mLinesColor, "LinesColor");
            serializer.Serialize(mLinesDistance, "LinesDistance");
            serializer.Serialize(mNumOfLines, "NumOfLines");
            serializer.Serialize(mHatchColor, "HatchColor");
            serializer.Serialize(mHatchFillMode, "HatchFillMode");
            serializer.Serialize(mArrowColor, "ArrowColor");
        }

        public override bool DeSerialize(DeSerializer deserializer, string fieldname, object value)
        {
            // Names the base class knows are consumed there; the rest are matched by name, and
            // false means neither level recognised the field.
            if (base.DeSerialize(deserializer, fieldname, value)) return true;
            else
            {
                if (fieldname == "LinesColor") mLinesColor = (vdColor)value;
                else if (fieldname == "LinesDistance") mLinesDistance = (string)value;
                else if (fieldname == "NumOfLines") mNumOfLines = (int)value;
                else if (fieldname == "HatchFillMode") mHatchFillMode = (VdConstFill)value;
                else if (fieldname == "HatchColor") mHatchColor = (vdColor)value;
                else if (fieldname == "ArrowColor") mArrowColor = (vdColor)value;
                else
                    return false;
                return true;
            }
        }

        public override Box BoundingBox
        {
            get
            {
                // mBoundBox is cached in the base class and is rebuilt here only while it is
                // empty.
                if (!mBoundBox.IsEmpty) return mBoundBox;

                mBoundBox = new Box();
                mBoundBox.AddPoint(StartPoint);
                mBoundBox.AddPoint(EndPoint);
                // The sampled offset curves and the arrow are added, not just the two end points,
                // so the box covers the whole drawn band.
                vdArray<vdCurves> offCurveList = Offsetcurves();
                foreach (vdCurves curves in offCurveList)
                {
                    foreach (vdCurve curve in curves)
                    {
                        gPoints points = curve.GetSamplePoints(0, 0);
                        if (points.Count > 0)
                            mBoundBox.AddPoints(points);
                    }
                }

                gPoints arrGp = GetDirectionArrow();
                if (arrGp != null && arrGp.Count > 0)
                    mBoundBox.AddPoints(arrGp);

                return mBoundBox;
            }
        }

        /// <summary>
        /// The base call moves the end points, so the offset curves and arrow follow the
        /// transformed line once the cache is rebuilt.
        /// </summary>
        public override void Transformby(Matrix mat)
        {
            base.Transformby(mat);
        }

        public override vdRender.DrawStatus Draw(vdRender render)
        {
            // ListStart and ListEnd bracket the drawing; when ListStart returns true the render
            // status is returned without drawing anything.
            if (ListStart(render)) return render.StatusDraw;

            vdRender.DrawStatus status = PrepareBeforeDraw(render);
            if (status == vdRender.DrawStatus.Successed)
            {

                // The centre line uses the current pen, before the lines colour is pushed.
                render.DrawLine(this, StartPoint, EndPoint);

                vdGdiPenStyle penStyle = new vdGdiPenStyle();
                penStyle.CopyFrom(render.PenStyle);
                penStyle.color = mLinesColor.SystemColor;
                render.PushPenstyle(penStyle);

                // A temporary polyline, not registered in the document, collects the offset
                // curves' sample points into one ring and carries the hatch.
                vdPolyline outline = new vdPolyline();
                outline.MatchProperties(this, this.Document);
                outline.VertexList.RemoveAll();
                outline.SetUnRegisterDocument(Document);

                vdArray<vdCurves> offCurveList = Offsetcurves();
                for (int i = 0; i < offCurveList.Count; ++i)
                {
                    vdCurves curves = offCurveList[i];
                    foreach (vdCurve curve in curves)
                    {
                        gPoints points = curve.GetSamplePoints(0, 0);
                        if (points.Count > 0)
                        {
                            // The second set is reversed so its points run back from end to start;
                            // appended after the first set, the two sides form one loop. Example:
                            // for a line (0,0)-(10,0) the first side runs from x=0 to x=10 and the
                            // reversed second side from x=10 back to x=0.
                            if (i == 1) points.Reverse();
                            outline.VertexList.AddRange(points);
                        }
                    }
                }
                // The closed flag joins the last point to the first, and the hatch takes this
                // line's fill mode and hatch colour.
                outline.Flag = VdConstPlineFlag.PlFlagCLOSE;
                outline.HatchProperties = new vdHatchProperties();
                outline.HatchProperties.FillMode = HatchFillMode;
                outline.HatchProperties.FillColor.CopyFrom(HatchColor);

                // For selection rendering the outline is sampled and sent with this figure as
                // owner, inside its ECSMatrix, instead of drawing the temporary polyline itself.
                if (render is RenderSelect)
                {
                    render.PushMatrix(ECSMatrix);
                    gPoints points = outline.GetSamplePoints(render.CurveResolution, render.PixelSize);
                    points.SegmentPoints = new Int32Array();
                    foreach (var v in points) points.SegmentPoints.AddItem(-1);
                    render.DrawPLine(this, points);

                    // The filled polygon is only sent when there is a fill, so an unfilled band is
                    // hit only along its outline.
                    if (outline.HatchProperties.FillMode != VdConstFill.VdFillModeNone)
                        render.DrawSolidPolygon(this, points, vdRender.PolygonType.PoliHatch);

                    render.PopMatrix();
                }
                else
                {
                    outline.Draw(render);
                }

                // Each PushPenstyle is matched by a PopPenstyle before the next colour is pushed,
                // so the render's pen is back to its prior state when Draw ends.
                render.PopPenstyle();

                penStyle = new vdGdiPenStyle();
                penStyle.CopyFrom(render.PenStyle);
                penStyle.color = mArrowColor.SystemColor;
                render.PushPenstyle(penStyle);

                // With no braces the else pairs with the inner if: with Direction 0 nothing is
                // drawn; otherwise the arrow is filled when the band has a fill mode, and outlined
                // when it does not.
                if (Direction != 0)
                    if (HatchFillMode != VdConstFill.VdFillModeNone)
                        render.DrawSolidPolygon(this, GetDirectionArrow(), vdRender.PolygonType.PoliHatch);
                    else
                        render.DrawPLine(this, GetDirectionArrow());
                render.PopPenstyle();
            }

            // AfterDraw and ListEnd run even when PrepareBeforeDraw did not succeed, and status
            // becomes the render status when ListEnd returns true.
            AfterDraw(render);
            if (ListEnd(render))
                status = render.StatusDraw;
            return status;
        }

        public override gPoints GetGripPoints()
        {
            // Only the two end points are grips; the offset curves and arrow follow from them.
            gPoints rv = new gPoints();
            rv.Add(StartPoint);
            rv.Add(EndPoint);

            return rv;
        }

        public override void MoveGripPointsAt(Int32Array Indexes, double dx, double dy, double dz)
        {
            // No selected grips or a zero move leaves the line and its caches untouched.
            if ((Indexes == null) || (Indexes.Count == 0) || ((dx == 0) && (dy == 0) && (dz == 0)))
                return;

            gPoints gPs = GetGripPoints();
            // When every grip is selected the whole line is translated through Transformby;
            // otherwise index 0 moves the start, index 1 the end, and any other index is ignored.
            if (Indexes.Count == gPs.Count)
            {
                Matrix mat = new Matrix();
                mat.TranslateMatrix(dx, dy, dz);
                Transformby(mat);
            }
            else
                foreach (int f in Indexes)
                    switch (f)
                    {
                        case 0: StartPoint += new gPoint(dx, dy, dz); break;
                        case 1: EndPoint += new gPoint(dx, dy, dz); break;
                    }

            // Update drops the cached offset curves so they are rebuilt from the new end points.
            Update();
        }

        public override void MatchProperties(vdPrimary _from, vdDocument thisdocument)
        {
            base.MatchProperties(_from, thisdocument);

            // The base class copies the common properties; the line-specific fields are copied
            // only when the source is a vdcoLine.
            vdcoLine line = _from as vdcoLine;
            if (line == null) return;
            StartPoint = line.StartPoint;
            EndPoint = line.EndPoint;

            // New vdColor objects are created so the two lines never share colour instances, and a
            // later change to one does not reach the other.
            mLinesColor = new vdColor();
            mLinesColor.CopyFrom(line.LinesColor);

            mLinesDistance = line.LinesDistance;
            mNumOfLines = line.NumOfLines;

            mHatchColor = new vdColor();
            mHatchColor.CopyFrom(line.HatchColor);
            mHatchFillMode = line.HatchFillMode;

            mArrowColor = new vdColor();
            mArrowColor.CopyFrom(line.ArrowColor);
        }

        gPoints GetDirectionArrow()
        {

            // null tells callers there is no arrow; an empty list comes back when the curve offset
            // at -0.2 is not a vdLine.
            if (Direction == 0)
                return null;

            gPoints points = new gPoints();
            vdCurves curves = getOffsetCurve(-0.2);
            if (curves.Count > 0 && curves[0] is vdLine)
            {
                // The apex is the middle of the line offset by -0.2, and the base points sit 0.2
                // either side of the line's midpoint along its direction. Example: for
                // (0,0)-(10,0) the base points are (5.2,0) and (4.8,0), and the apex lies 0.2 off
                // the line at x=5.
                gPoint apex = new gPoint(gPoint.MidPoint((curves[0] as vdLine).StartPoint, (curves[0] as vdLine).EndPoint));

                gPoint midPt = new gPoint(gPoint.MidPoint(StartPoint, EndPoint));
                Vector vct = StartPoint.Direction(EndPoint);

                points.Add(new gPoint(apex));
                gPoint pt = new gPoint();
                pt.SetOffsetFrom(midPt, vct, 0.2);
                points.Add(new gPoint(pt));
                pt.SetOffsetFrom(midPt, vct, -0.2);
                points.Add(new gPoint(pt));
                // Repeating the apex closes the triangle for both DrawPLine and DrawSolidPolygon.
                points.Add(new gPoint(apex));
            }
            return points;
        }

        public override vdEntities Explode()
        {
            vdEntities entities = new vdEntities();
            entities.SetUnRegisterDocument(Document);

            // Undo recording is switched off while the pieces are built and restored before
            // returning; both calls are skipped when there is no document.
            if (Document != null)
                Document.UndoHistory.PushEnable(false);
            // The result holds the centre line and a clone of each offset curve; the hatch and the
            // arrow are not part of it.
            vdLine line = new vdLine();
            line.StartPoint = StartPoint;
            line.EndPoint = EndPoint;
            line.MatchProperties(this, Document);
            entities.AddItem(line);
            vdArray<vdCurves> offCurveList = Offsetcurves();
            foreach (vdCurves curves in offCurveList)
                foreach (vdCurve curve in curves)
                {
                    // The cached curve takes the lines colour before it is cloned, so every clone
                    // carries that colour.
                    curve.PenColor = mLinesColor;
                    entities.AddItem(curve.Clone(Document) as vdFigure);
                }

            if (Document != null)
                Document.UndoHistory.PopEnable();
            return entities;
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();
            
            // When GetProperty gives nothing the defaults are blue lines, distances "0.05,-0.5", a
            // solid fill, a black hatch and a red arrow.
            object val = GetProperty("LinesColor");
            mLinesColor = new vdColor();
            mLinesColor.SetUnRegisterDocument(Document);
            mLinesColor.SystemColor = (val == null) ? System.Drawing.Color.Blue : (System.Drawing.Color) val;

            val = GetProperty("LinesDistance");
            mLinesDistance = (val == null) ? "0.05,-0.5" : (string) val;
                
            val = GetProperty("HatchFillMode");
            mHatchFillMode = (val == null) ? VdConstFill.VdFillModeSolid : (VdConstFill) val;
                
            val = GetProperty("HatchColor");
            var co = (val == null) ? System.Drawing.Color.Black : (System.Drawing.Color) val;
            mHatchColor = new vdColor(co);
                
            // The line count is set to 2 with no property lookup.
            mNumOfLines = 2;

            val = GetProperty("ArrowColor");
            mArrowColor = new vdColor();
            mArrowColor.SetUnRegisterDocument(Document);
            mArrowColor.SystemColor = (val == null) ? System.Drawing.Color.Red : (System.Drawing.Color)val;
        }

        public override void Update()
        {
            base.Update();
            // Clearing the cache after the base update makes the next Draw, BoundingBox or Explode
            // rebuild the offsets.
            mOffsetcurves = null;
        }

        vdArray<vdCurves> Offsetcurves()
        {
            if (mOffsetcurves != null)
                return mOffsetcurves;
            mOffsetcurves = new vdArray<vdCurves>();
            // s is a local copy of LinesDistance and is passed by ref, so the token call can
            // advance through it one pass at a time.
            string s = LinesDistance;
            for (int i = 0; i < mNumOfLines; i++)
            {
                vdCurves curves;

                string t = ILStandardLIB.ilStandardLIB.StrUpToToken(ref s, ",");
                double dist = ilLIB.s2d(t);
                // Distances that give no curves are skipped, so the cache can hold fewer sets than
                // mNumOfLines, and Draw's reversal applies to whichever set ends up at index 1.
                curves = getOffsetCurve(dist);

                if (curves != null && curves.Count > 0)
                    mOffsetcurves.AddItem(curves);
            }
            return mOffsetcurves;
        }

        public override bool IsTableObjectDependOn(vdPrimary table)
        {
            // A deleted line reports no dependency; otherwise the base check and then the lines
            // colour decide.
            if (Deleted) return false;
            if (base.IsTableObjectDependOn(table)) return true;
            if (LinesColor != null)
            {
                if (LinesColor.IsTableObjectDependOn(table)) return true;
            }
            return false;
        }

        public override void GetTableDependecies(vdTableDependeciesArgs args)
        {
            // Returns early once a dependency has been found or the line is deleted; only the
            // lines colour is added to the base walk.
            if (args.IsObjectFound) return;
            if (Deleted) return;
            base.GetTableDependecies(args);
            if (mLinesColor != null)
                mLinesColor.GetTableDependecies(args);
        }

        public override bool getOsnapPoints(VectorDraw.Geometry.Matrix object2viewcs, VectorDraw.Geometry.OsnapMode mode, VectorDraw.Geometry.gPoint pickPoi, VectorDraw.Geometry.gPoint LastPoi, int SegCount, VectorDraw.Geometry.OsnapPoints osnaps)
        {
	        double dist1 = Math.Abs(pickPoi.Distance3D(StartPoint));
	        double dis2 = Math.Abs(pickPoi.Distance3D(EndPoint));

            // Snap points come from the base line alone; the offset curves and the arrow offer
            // none.
            return base.getOsnapPoints(object2viewcs, mode, pickPoi, LastPoi, SegCount, osnaps);

        }

        public void AlterDirection(int MultiplyBy )
        {
            // The end points are swapped through a copy, and Update then makes the offsets and
            // arrow be rebuilt from the reversed line.
            gPoint old = new gPoint(StartPoint );
            StartPoint = new gPoint(EndPoint);
            EndPoint = new gPoint(old);
            Update();
        }

    }
}
