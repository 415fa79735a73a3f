// Stand-in for the VectorDraw CAD engine (vdFigures curves: line, polyline, arc, circle, ellipse, rect): plain working replacement, written from src/'s callers.
using System;
using System.Collections.Generic;
using VectorDraw.Generics;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace VectorDraw.Professional.vdFigures
{
    /// <summary>Base of the curves: everything is computed from the curve's bulge segments.</summary>
    public partial class vdCurve : vdFigure
    {
        /// <summary>Segments in the figure's own (ECS) coordinates.</summary>
        public virtual List<Seg> GetLocalSegments() { return new List<Seg>(); }
        public virtual bool IsClosed { get { return false; } }

        public override List<Seg> GetSegments()
        {
            List<Seg> segs = GetLocalSegments();
            Matrix m = ECSMatrix;
            if (m.IsIdentity()) return segs;
            List<Seg> r = new List<Seg>();
            foreach (Seg s in segs) r.Add(new Seg(m.Transform(s.A), m.Transform(s.B), s.Bulge));
            return r;
        }
        public override gPoints GetOutlinePoints()
        {
            gPoints p = CurveMath.Sample(GetLocalSegments(), CurveMath.DefaultResolution);
            ECSMatrix.Transform(p);
            return p;
        }

        public override Box BoundingBox
        {
            get
            {
                if (!ECSMatrix.IsIdentity()) return base.BoundingBox;
                return CurveMath.SegsBox(GetLocalSegments());
            }
        }
        public virtual double Length() { return CurveMath.Length(GetLocalSegments()); }
        /// <summary>Enclosed area of a closed curve (0 for an open one).</summary>
        public virtual double Area() { return IsClosed ? Math.Abs(CurveMath.SignedArea(GetLocalSegments())) : 0; }
        /// <summary>Points along the curve in its own coordinates (arcs sampled by curveResolution points per circle).</summary>
        public virtual gPoints GetSamplePoints(int curveResolution, double pixelSize)
        {
            return CurveMath.Sample(GetLocalSegments(), curveResolution);
        }
        public virtual gPoint getStartPoint() { List<Seg> s = GetSegments(); return s.Count == 0 ? null : new gPoint(s[0].A); }
        public virtual gPoint getEndPoint() { List<Seg> s = GetSegments(); return s.Count == 0 ? null : new gPoint(s[s.Count - 1].B); }
        public virtual gPoint getClosestPointTo(gPoint p) { return CurveMath.ClosestPoint(GetSegments(), p); }
        public virtual bool PointOnCurve(gPoint p, bool inWorld)
        {
            if (p == null) return false;
            gPoint q = getClosestPointTo(p);
            return q != null && q.Distance2D(p) <= 1e-6;
        }
        public virtual double getDistAtPoint(gPoint p)
        {
            double d = 0, best = double.MaxValue, at = 0;
            foreach (Seg s in GetSegments())
            {
                gPoint q = s.ClosestPoint(p);
                double dd = q.Distance2D(p);
                if (dd < best) { best = dd; at = d + new Seg(s.A, q, s.IsArc ? Math.Tan(s.Sweep * Math.Max(0, Math.Min(1, s.ParamOf(q))) / 4) : 0).Length; }
                d += s.Length;
            }
            return at;
        }
        public virtual gPoint getPointAtDist(double dist)
        {
            foreach (Seg s in GetSegments())
            {
                if (dist <= s.Length + 1e-12) return s.PointAt(s.Length < 1e-12 ? 0 : dist / s.Length);
                dist -= s.Length;
            }
            return getEndPoint();
        }

        /// <summary>The curve as a polyline with bulges (not added to the document).</summary>
        public virtual vdPolyline AsPolyline()
        {
            vdPolyline pl = new vdPolyline();
            pl.SetUnRegisterDocument(Document);
            pl.MatchProperties(this, Document);
            List<Seg> segs = GetSegments();
            pl.VertexList = CurveMath.ToVertexes(segs, IsClosed);
            pl.Flag = IsClosed ? VdConstPlineFlag.PlFlagCLOSE : VdConstPlineFlag.PlFlagOPEN;
            return pl;
        }

        /// <summary>Parallel curve at dist (positive: to the left of the direction of travel; negative: right).</summary>
        public virtual vdCurves getOffsetCurve(double dist)
        {
            vdCurves r = new vdCurves();
            List<Seg> off = CurveMath.Offset(GetSegments(), dist, IsClosed);
            if (off.Count == 0) return r;
            vdPolyline pl = new vdPolyline();
            pl.SetUnRegisterDocument(Document);
            pl.MatchProperties(this, Document);
            pl.VertexList = CurveMath.ToVertexes(off, IsClosed);
            pl.Flag = IsClosed ? VdConstPlineFlag.PlFlagCLOSE : VdConstPlineFlag.PlFlagOPEN;
            r.Add(pl);
            return r;
        }

        /// <summary>A new figure of this kind sharing this one's properties (for pieces of trims and explodes).</summary>
        protected T NewPiece<T>() where T : vdFigure, new()
        {
            T f = new T();
            f.SetUnRegisterDocument(Document);
            f.MatchProperties(this, Document);
            return f;
        }

        /// <summary>
        /// Removes the piece of the curve around pickPoint between the nearest crossings with the cutting figures.
        /// The curve keeps the first remaining piece; a second remaining piece comes back in trimOut (added beside it).
        /// </summary>
        public virtual bool Trim(vdSelection cutters, gPoint pickPoint, out vdCurve trimOut)
        {
            trimOut = null;
            List<double> cuts = new List<double>();
            double total = Length();
            if (total < 1e-12 || cutters == null) return false;
            foreach (vdFigure c in cutters)
            {
                if (c == this || c.Deleted) continue;
                gPoints pts = new gPoints();
                CurveMath.Intersect(GetSegments(), c.GetSegments(), false, false, pts);
                foreach (gPoint p in pts) cuts.Add(getDistAtPoint(p));
            }
            double pick = getDistAtPoint(pickPoint);
            return TrimByDistances(cuts, pick, total, out trimOut);
        }

        protected bool TrimByDistances(List<double> cuts, double pick, double total, out vdCurve trimOut)
        {
            trimOut = null;
            cuts.Sort();
            double eps = 1e-9 * Math.Max(1, total);
            if (IsClosed)
            {
                if (cuts.Count < 2) return false;
                double lo = cuts[cuts.Count - 1] - total, hi = cuts[0];
                for (int i = 0; i + 1 < cuts.Count; i++) if (pick >= cuts[i] && pick <= cuts[i + 1]) { lo = cuts[i]; hi = cuts[i + 1]; }
                if (pick > cuts[cuts.Count - 1]) { lo = cuts[cuts.Count - 1]; hi = cuts[0] + total; }
                return KeepPiece(hi, lo + total, total);
            }
            double a = 0, b = total;
            foreach (double c in cuts)
            {
                if (c <= eps || c >= total - eps) continue;
                if (c < pick) a = Math.Max(a, c); else b = Math.Min(b, c);
            }
            if (a <= eps && b >= total - eps) { Deleted = true; return true; }
            if (a <= eps) return KeepPiece(b, total, total);
            if (b >= total - eps) return KeepPiece(0, a, total);
            vdCurve second = PieceBetween(b, total, total);
            KeepPiece(0, a, total);
            if (second != null)
            {
                trimOut = second;
                if (Document != null) Document.ActiveLayOut.Entities.AddItem(second);
            }
            return true;
        }
        /// <summary>Makes this curve the piece between the two distances along it.</summary>
        protected virtual bool KeepPiece(double from, double to, double total) { return false; }
        protected virtual vdCurve PieceBetween(double from, double to, double total) { return null; }
    }

    public partial class vdLine : vdCurve
    {
        public gPoint StartPoint { get; set; }
        public gPoint EndPoint { get; set; }

        public vdLine() { StartPoint = new gPoint(); EndPoint = new gPoint(); }
        public vdLine(gPoint start, gPoint end) { StartPoint = new gPoint(start); EndPoint = new gPoint(end); }
        public vdLine(vdDocument doc) : this() { SetUnRegisterDocument(doc); setDocumentDefaults(); }
        public vdLine(vdDocument doc, gPoint start, gPoint end) : this(start, end) { SetUnRegisterDocument(doc); setDocumentDefaults(); }

        public override List<Seg> GetLocalSegments() { return new List<Seg> { new Seg(StartPoint, EndPoint, 0) }; }
        public override List<Seg> GetSegments() { return GetLocalSegments(); }
        public override gPoints GetOutlinePoints() { return new gPoints { new gPoint(StartPoint), new gPoint(EndPoint) }; }
        public override Matrix ECSMatrix { get { return new Matrix(); } }
        public override double Length() { return StartPoint.Distance3D(EndPoint); }
        public double Angle { get { return StartPoint.GetAngle(EndPoint); } }
        public gPoint MidPoint { get { return gPoint.MidPoint(StartPoint, EndPoint); } }

        public override void Transformby(Matrix mat)
        {
            StartPoint = mat.Transform(new gPoint(StartPoint));
            EndPoint = mat.Transform(new gPoint(EndPoint));
            base.Transformby(mat);
        }
        public override gPoints GetGripPoints() { return new gPoints { new gPoint(StartPoint), new gPoint(EndPoint), MidPoint }; }
        protected override void MoveGrips(Int32Array indexes, double dx, double dy, double dz)
        {
            gPoint d = new gPoint(dx, dy, dz);
            foreach (int i in indexes)
            {
                if (i == 0) StartPoint = StartPoint + d;
                else if (i == 1) EndPoint = EndPoint + d;
                else if (i == 2) { StartPoint = StartPoint + d; EndPoint = EndPoint + d; }
            }
        }
        public override bool getOsnapPoints(Matrix object2viewcs, OsnapMode mode, gPoint pickPoi, gPoint LastPoi, int SegCount, OsnapPoints osnaps)
        {
            if (osnaps == null) return false;
            int n = osnaps.Count;
            if ((mode & OsnapMode.END) != 0) { osnaps.Add(StartPoint, OsnapMode.END); osnaps.Add(EndPoint, OsnapMode.END); }
            if ((mode & OsnapMode.MID) != 0) osnaps.Add(MidPoint, OsnapMode.MID);
            if ((mode & OsnapMode.NEA) != 0 && pickPoi != null) osnaps.Add(getClosestPointTo(pickPoi), OsnapMode.NEA);
            return osnaps.Count > n;
        }
        public override vdCurves getOffsetCurve(double dist)
        {
            vdCurves r = new vdCurves();
            Seg o = new Seg(StartPoint, EndPoint, 0).Offset(dist);
            if (o == null) return r;
            vdLine l = NewPiece<vdLine>();
            l.StartPoint = o.A; l.EndPoint = o.B;
            r.Add(l);
            return r;
        }
        public override vdEntities Explode() { return null; }
        protected override bool KeepPiece(double from, double to, double total)
        {
            gPoint a = getPointAtDist(from), b = getPointAtDist(to);
            StartPoint = a; EndPoint = b; Update();
            return true;
        }
        protected override vdCurve PieceBetween(double from, double to, double total)
        {
            vdLine l = NewPiece<vdLine>();
            l.StartPoint = getPointAtDist(from); l.EndPoint = getPointAtDist(to);
            return l;
        }
    }

    public partial class vdPolyline : vdCurve, IvdHatchFigure
    {
        public Vertexes VertexList { get; set; }
        public VdConstPlineFlag Flag { get; set; }
        public vdHatchProperties HatchProperties { get; set; }

        public vdPolyline() { VertexList = new Vertexes(); }
        public vdPolyline(vdDocument doc) : this() { SetUnRegisterDocument(doc); setDocumentDefaults(); }
        public vdPolyline(vdDocument doc, Vertexes verts) : this(doc) { VertexList = new Vertexes(verts); }

        public override bool IsClosed { get { return Flag == VdConstPlineFlag.PlFlagCLOSE; } }
        /// <summary>Vertices are world points.</summary>
        public override Matrix ECSMatrix { get { return new Matrix(); } }
        public override List<Seg> GetLocalSegments() { return CurveMath.ToSegs(VertexList, IsClosed); }

        public override gPoints GetSamplePoints(int curveResolution, double pixelSize)
        {
            gPoints p = CurveMath.Sample(GetLocalSegments(), curveResolution);
            if (p.Count == 0 && VertexList.Count == 1) p.Add(new gPoint(VertexList[0]));
            return p;
        }
        /// <summary>True when every vertex lies in one plane parallel to XY.</summary>
        public bool Is2D()
        {
            for (int i = 1; i < VertexList.Count; i++) if (Math.Abs(VertexList[i].z - VertexList[0].z) > 1e-9) return false;
            return true;
        }
        public override double Area()
        {
            if (Is2D()) return base.Area();
            if (!IsClosed) return 0;
            Vector n = ExtrusionVector ?? VertexList.GetNormal();
            return Math.Abs(GetSamplePoints(0, 0).Area3D(n));
        }

        public override void Transformby(Matrix mat)
        {
            mat.Transform(VertexList);
            base.Transformby(mat);
        }
        public override gPoints GetGripPoints() { return VertexList.AsgPoints(); }
        protected override void MoveGrips(Int32Array indexes, double dx, double dy, double dz)
        {
            foreach (int i in indexes)
                if (i >= 0 && i < VertexList.Count) { VertexList[i].x += dx; VertexList[i].y += dy; VertexList[i].z += dz; }
        }
        public override bool getOsnapPoints(Matrix object2viewcs, OsnapMode mode, gPoint pickPoi, gPoint LastPoi, int SegCount, OsnapPoints osnaps)
        {
            if (osnaps == null) return false;
            int n = osnaps.Count;
            foreach (Seg s in GetSegments())
            {
                if ((mode & OsnapMode.END) != 0) { osnaps.Add(s.A, OsnapMode.END); osnaps.Add(s.B, OsnapMode.END); }
                if ((mode & OsnapMode.MID) != 0) osnaps.Add(s.PointAt(0.5), OsnapMode.MID);
                if ((mode & OsnapMode.CEN) != 0 && s.IsArc) osnaps.Add(s.Center, OsnapMode.CEN);
            }
            return osnaps.Count > n;
        }

        /// <summary>The segment at index as a vdLine or vdArc (null past the end).</summary>
        public vdCurve GetFigureAtSegmentIndex(int index)
        {
            List<Seg> segs = GetLocalSegments();
            if (index < 0 || index >= segs.Count) return null;
            return SegToFigure(segs[index]);
        }
        vdCurve SegToFigure(Seg s)
        {
            if (!s.IsArc)
            {
                vdLine l = NewPiece<vdLine>();
                l.StartPoint = new gPoint(s.A); l.EndPoint = new gPoint(s.B);
                return l;
            }
            vdArc a = NewPiece<vdArc>();
            a.Center = s.Center; a.Radius = s.Radius;
            double a1 = Globals.GetAngle(a.Center, s.A), a2 = Globals.GetAngle(a.Center, s.B);
            if (s.Bulge > 0) { a.StartAngle = a1; a.EndAngle = a2; } else { a.StartAngle = a2; a.EndAngle = a1; }
            return a;
        }
        /// <summary>Lines and arcs of the segments.</summary>
        public override vdEntities Explode()
        {
            vdEntities r = new vdEntities();
            r.SetUnRegisterDocument(Document);
            foreach (Seg s in GetLocalSegments()) if (s.Chord > 1e-12) r.Add(SegToFigure(s));
            return r;
        }
        public override vdPolyline AsPolyline()
        {
            vdPolyline p = NewPiece<vdPolyline>();
            p.VertexList = new Vertexes(VertexList);
            p.Flag = Flag;
            return p;
        }
        protected override bool KeepPiece(double from, double to, double total)
        {
            Vertexes v = SubChain(from, to, total);
            if (v.Count < 2) return false;
            VertexList = v; Flag = VdConstPlineFlag.PlFlagOPEN; Update();
            return true;
        }
        protected override vdCurve PieceBetween(double from, double to, double total)
        {
            vdPolyline p = NewPiece<vdPolyline>();
            p.VertexList = SubChain(from, to, total);
            return p;
        }
        /// <summary>Vertices of the part between two distances along the polyline (to may pass the end of a closed one).</summary>
        Vertexes SubChain(double from, double to, double total)
        {
            List<Seg> segs = GetLocalSegments();
            if (IsClosed && to > total) segs.AddRange(GetLocalSegments());
            List<Seg> r = new List<Seg>();
            double d = 0;
            foreach (Seg s in segs)
            {
                double l = s.Length, s0 = d, s1 = d + l;
                d = s1;
                if (l < 1e-12 || s1 <= from + 1e-12 || s0 >= to - 1e-12) continue;
                double t0 = Math.Max(0, (from - s0) / l), t1 = Math.Min(1, (to - s0) / l);
                Seg piece = new Seg(s.PointAt(t0), s.PointAt(t1), s.IsArc ? Math.Tan(s.Sweep * (t1 - t0) / 4) : 0);
                r.Add(piece);
            }
            return CurveMath.ToVertexes(r, false);
        }
    }

    public partial class vdArc : vdCurve
    {
        public gPoint Center { get; set; }
        public double Radius { get; set; }
        /// <summary>Start and end angles in radians; the arc runs counter-clockwise from StartAngle to EndAngle.</summary>
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }

        public vdArc() { Center = new gPoint(); }
        public vdArc(vdDocument doc) : this() { SetUnRegisterDocument(doc); setDocumentDefaults(); }
        public vdArc(vdDocument doc, gPoint center, double radius, double startAngle, double endAngle) : this(doc)
        {
            Center = new gPoint(center); Radius = radius; StartAngle = startAngle; EndAngle = endAngle;
        }

        public double SweepAngle { get { double s = Globals.FixAngle(EndAngle - StartAngle); return s < 1e-12 ? 2 * Math.PI : s; } }
        public override List<Seg> GetLocalSegments()
        {
            List<Seg> r = new List<Seg>();
            if (Radius <= 0) return r;
            double sw = SweepAngle;
            int n = sw > Math.PI * 1.5 ? 2 : 1;
            for (int i = 0; i < n; i++)
            {
                double a1 = StartAngle + sw * i / n, a2 = StartAngle + sw * (i + 1) / n;
                r.Add(new Seg(gPoint.Polar(Center, a1, Radius), gPoint.Polar(Center, a2, Radius), Math.Tan(sw / n / 4)));
            }
            return r;
        }
        public override double Length() { return Radius * SweepAngle; }
        public override void Transformby(Matrix mat)
        {
            gPoint c = mat.Transform(new gPoint(Center));
            gPoint s = mat.Transform(gPoint.Polar(Center, StartAngle, Radius));
            gPoint e = mat.Transform(gPoint.Polar(Center, EndAngle, Radius));
            Center = c; Radius = c.Distance2D(s);
            if (mat.Determinant2D() < 0) { StartAngle = Globals.GetAngle(c, e); EndAngle = Globals.GetAngle(c, s); }
            else { StartAngle = Globals.GetAngle(c, s); EndAngle = Globals.GetAngle(c, e); }
            base.Transformby(mat);
        }
        public override gPoints GetGripPoints()
        {
            return new gPoints { new gPoint(Center), gPoint.Polar(Center, StartAngle, Radius), gPoint.Polar(Center, EndAngle, Radius), gPoint.Polar(Center, StartAngle + SweepAngle / 2, Radius) };
        }
        protected override void MoveGrips(Int32Array indexes, double dx, double dy, double dz)
        {
            foreach (int i in indexes)
            {
                if (i == 0) Center = Center + new gPoint(dx, dy, dz);
                else if (i == 1) StartAngle = Globals.GetAngle(Center, gPoint.Polar(Center, StartAngle, Radius) + new gPoint(dx, dy, 0));
                else if (i == 2) EndAngle = Globals.GetAngle(Center, gPoint.Polar(Center, EndAngle, Radius) + new gPoint(dx, dy, 0));
                else if (i == 3) Radius = Center.Distance2D(gPoint.Polar(Center, StartAngle + SweepAngle / 2, Radius) + new gPoint(dx, dy, 0));
            }
        }
        public override bool getOsnapPoints(Matrix object2viewcs, OsnapMode mode, gPoint pickPoi, gPoint LastPoi, int SegCount, OsnapPoints osnaps)
        {
            bool r = base.getOsnapPoints(object2viewcs, mode & ~OsnapMode.CEN, pickPoi, LastPoi, SegCount, osnaps);
            if ((mode & OsnapMode.CEN) != 0 && osnaps != null) { osnaps.Add(Center, OsnapMode.CEN); r = true; }
            return r;
        }
        public override vdCurves getOffsetCurve(double dist)
        {
            vdCurves r = new vdCurves();
            if (Radius - dist <= 1e-12) return r;
            vdArc a = NewPiece<vdArc>();
            a.Center = new gPoint(Center); a.Radius = Radius - dist; a.StartAngle = StartAngle; a.EndAngle = EndAngle;
            r.Add(a);
            return r;
        }
        protected override bool KeepPiece(double from, double to, double total)
        {
            double s = StartAngle;
            StartAngle = Globals.FixAngle(s + from / Radius); EndAngle = Globals.FixAngle(s + to / Radius); Update();
            return true;
        }
        protected override vdCurve PieceBetween(double from, double to, double total)
        {
            vdArc a = NewPiece<vdArc>();
            a.Center = new gPoint(Center); a.Radius = Radius;
            a.StartAngle = Globals.FixAngle(StartAngle + from / Radius); a.EndAngle = Globals.FixAngle(StartAngle + to / Radius);
            return a;
        }
    }

    public partial class vdCircle : vdCurve, IvdHatchFigure
    {
        public gPoint Center { get; set; }
        public double Radius { get; set; }
        public vdHatchProperties HatchProperties { get; set; }

        public vdCircle() { Center = new gPoint(); }
        public vdCircle(vdDocument doc) : this() { SetUnRegisterDocument(doc); setDocumentDefaults(); }
        public vdCircle(vdDocument doc, gPoint center, double radius) : this(doc) { Center = new gPoint(center); Radius = radius; }

        public override bool IsClosed { get { return true; } }
        public override List<Seg> GetLocalSegments()
        {
            if (Radius <= 0) return new List<Seg>();
            gPoint a = gPoint.Polar(Center, 0, Radius), b = gPoint.Polar(Center, Math.PI, Radius);
            return new List<Seg> { new Seg(a, b, 1), new Seg(b, a, 1) };
        }
        public override double Length() { return 2 * Math.PI * Radius; }
        public override double Area() { return Math.PI * Radius * Radius; }
        public override void Transformby(Matrix mat)
        {
            gPoint c = mat.Transform(new gPoint(Center));
            Radius = c.Distance2D(mat.Transform(gPoint.Polar(Center, 0, Radius)));
            Center = c;
            base.Transformby(mat);
        }
        public override gPoints GetGripPoints()
        {
            gPoints g = new gPoints { new gPoint(Center) };
            for (int i = 0; i < 4; i++) g.Add(gPoint.Polar(Center, i * Math.PI / 2, Radius));
            return g;
        }
        protected override void MoveGrips(Int32Array indexes, double dx, double dy, double dz)
        {
            foreach (int i in indexes)
            {
                if (i == 0) Center = Center + new gPoint(dx, dy, dz);
                else if (i > 0 && i < 5) Radius = Center.Distance2D(gPoint.Polar(Center, (i - 1) * Math.PI / 2, Radius) + new gPoint(dx, dy, 0));
            }
        }
        public override bool getOsnapPoints(Matrix object2viewcs, OsnapMode mode, gPoint pickPoi, gPoint LastPoi, int SegCount, OsnapPoints osnaps)
        {
            if (osnaps == null) return false;
            int n = osnaps.Count;
            if ((mode & OsnapMode.CEN) != 0) osnaps.Add(Center, OsnapMode.CEN);
            if ((mode & OsnapMode.QUA) != 0) for (int i = 0; i < 4; i++) osnaps.Add(gPoint.Polar(Center, i * Math.PI / 2, Radius), OsnapMode.QUA);
            return osnaps.Count > n;
        }
        public override vdCurves getOffsetCurve(double dist)
        {
            vdCurves r = new vdCurves();
            if (Radius - dist <= 1e-12) return r;
            vdCircle c = NewPiece<vdCircle>();
            c.Center = new gPoint(Center); c.Radius = Radius - dist;
            r.Add(c);
            return r;
        }
        /// <summary>A closed circle is not cut in place: the remaining arc is added beside it and the circle deleted.</summary>
        protected override bool KeepPiece(double from, double to, double total)
        {
            vdArc a = NewPiece<vdArc>();
            a.Center = new gPoint(Center); a.Radius = Radius;
            a.StartAngle = Globals.FixAngle(from / Radius); a.EndAngle = Globals.FixAngle(to / Radius);
            if (Document != null) Document.ActiveLayOut.Entities.AddItem(a);
            Deleted = true;
            return true;
        }
    }

    public partial class vdEllipse : vdCurve, IvdHatchFigure
    {
        public gPoint Center { get; set; }
        /// <summary>Semi-axis lengths (centre to the curve).</summary>
        public double MajorLength { get; set; }
        public double MinorLength { get; set; }
        public double MajorAngle { get; set; }
        /// <summary>Parametric start and end angles (counter-clockwise); equal angles make the full ellipse.</summary>
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
        public vdHatchProperties HatchProperties { get; set; }

        public vdEllipse() { Center = new gPoint(); }
        public vdEllipse(vdDocument doc) : this() { SetUnRegisterDocument(doc); setDocumentDefaults(); }

        public bool IsFull { get { double s = Globals.FixAngle(EndAngle - StartAngle); return s < 1e-12; } }
        public override bool IsClosed { get { return IsFull; } }
        double Sweep { get { return IsFull ? 2 * Math.PI : Globals.FixAngle(EndAngle - StartAngle); } }
        public gPoint PointAtParam(double t)
        {
            double ca = Math.Cos(MajorAngle), sa = Math.Sin(MajorAngle);
            double x = MajorLength * Math.Cos(t), y = MinorLength * Math.Sin(t);
            return new gPoint(Center.x + x * ca - y * sa, Center.y + x * sa + y * ca, Center.z);
        }
        public double ParamOfPoint(gPoint p)
        {
            double ca = Math.Cos(-MajorAngle), sa = Math.Sin(-MajorAngle);
            double x = (p.x - Center.x) * ca - (p.y - Center.y) * sa, y = (p.x - Center.x) * sa + (p.y - Center.y) * ca;
            return Globals.FixAngle(Math.Atan2(MinorLength < 1e-12 ? 0 : y / MinorLength, MajorLength < 1e-12 ? 0 : x / MajorLength));
        }
        public override List<Seg> GetLocalSegments()
        {
            List<Seg> r = new List<Seg>();
            int n = Math.Max(8, (int)Math.Ceiling(Sweep / (2 * Math.PI) * 128));
            gPoint prev = PointAtParam(StartAngle);
            for (int i = 1; i <= n; i++)
            {
                gPoint p = PointAtParam(StartAngle + Sweep * i / n);
                r.Add(new Seg(prev, p, 0));
                prev = p;
            }
            return r;
        }
        public override double Area() { return IsFull ? Math.PI * MajorLength * MinorLength : 0; }
        public override gPoint getStartPoint() { return PointAtParam(StartAngle); }
        public override gPoint getEndPoint() { return PointAtParam(IsFull ? StartAngle + 2 * Math.PI : EndAngle); }
        public override void Transformby(Matrix mat)
        {
            gPoint c = mat.Transform(new gPoint(Center));
            gPoint ma = mat.Transform(PointAtParam(0)), mi = mat.Transform(PointAtParam(Math.PI / 2));
            bool full = IsFull;
            Center = c;
            MajorLength = c.Distance2D(ma); MinorLength = c.Distance2D(mi); MajorAngle = Globals.GetAngle(c, ma);
            if (mat.Determinant2D() < 0 && !full) { double s = StartAngle; StartAngle = Globals.FixAngle(-EndAngle); EndAngle = Globals.FixAngle(-s); }
            base.Transformby(mat);
        }
        public override gPoints GetGripPoints()
        {
            return new gPoints { new gPoint(Center), PointAtParam(0), PointAtParam(Math.PI / 2), PointAtParam(Math.PI), PointAtParam(3 * Math.PI / 2) };
        }
        public override bool Trim(vdSelection cutters, gPoint pickPoint, out vdCurve trimOut)
        {
            trimOut = null;
            if (cutters == null) return false;
            List<double> cuts = new List<double>();
            foreach (vdFigure c in cutters)
            {
                if (c == this || c.Deleted) continue;
                gPoints pts = new gPoints();
                CurveMath.Intersect(GetSegments(), c.GetSegments(), false, false, pts);
                foreach (gPoint p in pts) cuts.Add(Globals.FixAngle(ParamOfPoint(p) - StartAngle));
            }
            double total = Sweep;
            return TrimByDistances(cuts, Globals.FixAngle(ParamOfPoint(pickPoint) - StartAngle), total, out trimOut);
        }
        protected override bool KeepPiece(double from, double to, double total)
        {
            double s = StartAngle;
            StartAngle = Globals.FixAngle(s + from); EndAngle = Globals.FixAngle(s + to);
            if (Math.Abs(to - from) < 1e-12) Deleted = true;
            Update();
            return true;
        }
        protected override vdCurve PieceBetween(double from, double to, double total)
        {
            vdEllipse e = NewPiece<vdEllipse>();
            e.Center = new gPoint(Center); e.MajorLength = MajorLength; e.MinorLength = MinorLength; e.MajorAngle = MajorAngle;
            e.StartAngle = Globals.FixAngle(StartAngle + from); e.EndAngle = Globals.FixAngle(StartAngle + to);
            return e;
        }
    }

    public partial class vdRect : vdCurve, IvdHatchFigure
    {
        public gPoint InsertionPoint { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Rotation { get; set; }
        public vdHatchProperties HatchProperties { get; set; }

        public vdRect() { InsertionPoint = new gPoint(); }
        public vdRect(vdDocument doc) : this() { SetUnRegisterDocument(doc); setDocumentDefaults(); }
        public vdRect(vdDocument doc, gPoint insertion, double width, double height, double rotation) : this(doc)
        {
            InsertionPoint = new gPoint(insertion); Width = width; Height = height; Rotation = rotation;
        }

        public override bool IsClosed { get { return true; } }
        public gPoints Corners()
        {
            gPoint p0 = new gPoint(InsertionPoint);
            gPoint p1 = gPoint.Polar(p0, Rotation, Width);
            gPoint p2 = gPoint.Polar(p1, Rotation + Math.PI / 2, Height);
            gPoint p3 = gPoint.Polar(p0, Rotation + Math.PI / 2, Height);
            return new gPoints { p0, p1, p2, p3 };
        }
        public override List<Seg> GetLocalSegments() { return CurveMath.ToSegs(Corners(), true); }
        public override double Area() { return Math.Abs(Width * Height); }
        public override void Transformby(Matrix mat)
        {
            gPoints c = Corners();
            mat.Transform(c);
            InsertionPoint = c[0];
            Rotation = Globals.GetAngle(c[0], c[1]);
            Width = c[0].Distance2D(c[1]);
            double h = c[1].Distance2D(c[2]);
            double cross = (c[1].x - c[0].x) * (c[2].y - c[1].y) - (c[1].y - c[0].y) * (c[2].x - c[1].x);
            Height = cross >= 0 ? h : -h;
            base.Transformby(mat);
        }
        public override gPoints GetGripPoints() { return Corners(); }
        public override vdEntities Explode()
        {
            vdEntities r = new vdEntities();
            r.SetUnRegisterDocument(Document);
            foreach (Seg s in GetLocalSegments())
            {
                vdLine l = NewPiece<vdLine>();
                l.StartPoint = s.A; l.EndPoint = s.B;
                r.Add(l);
            }
            return r;
        }
    }
}
