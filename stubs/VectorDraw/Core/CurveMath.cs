// Stand-in for the VectorDraw CAD engine (curve arithmetic: bulge segments, intersections, offsets): plain working replacement, written from src/'s callers.
using System;
using System.Collections.Generic;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdPrimaries;

namespace VectorDraw.Geometry
{
    /// <summary>One straight or circular segment from A to B; Bulge = tan(sweep/4), positive counter-clockwise.</summary>
    public partial class Seg
    {
        public gPoint A;
        public gPoint B;
        public double Bulge;

        public Seg(gPoint a, gPoint b, double bulge) { A = new gPoint(a); B = new gPoint(b); Bulge = bulge; }

        public double Chord { get { return A.Distance2D(B); } }
        public bool IsArc { get { return Math.Abs(Bulge) > 1e-12 && Chord > 1e-12; } }
        public double Sweep { get { return 4 * Math.Atan(Bulge); } }
        public double Radius { get { return IsArc ? Math.Abs(Chord / (2 * Math.Sin(Sweep / 2))) : 0; } }
        public gPoint Center
        {
            get
            {
                double c = Chord, h = c / (2 * Math.Tan(Sweep / 2));
                gPoint m = gPoint.MidPoint(A, B);
                return new gPoint(m.x - (B.y - A.y) / c * h, m.y + (B.x - A.x) / c * h, A.z);
            }
        }
        public double StartAngle { get { return Globals.GetAngle(Center, A); } }
        public double Length { get { return IsArc ? Radius * Math.Abs(Sweep) : A.Distance3D(B); } }

        /// <summary>Point at parameter t (0 at A, 1 at B; beyond for extensions).</summary>
        public gPoint PointAt(double t)
        {
            if (!IsArc) return new gPoint(A.x + (B.x - A.x) * t, A.y + (B.y - A.y) * t, A.z + (B.z - A.z) * t);
            gPoint c = Center;
            return gPoint.Polar(c, StartAngle + Sweep * t, Radius);
        }
        /// <summary>Parameter of a point on (or near) the segment's line or circle.</summary>
        public double ParamOf(gPoint p)
        {
            if (!IsArc)
            {
                double dx = B.x - A.x, dy = B.y - A.y, l2 = dx * dx + dy * dy;
                return l2 < 1e-24 ? 0 : ((p.x - A.x) * dx + (p.y - A.y) * dy) / l2;
            }
            double d = Globals.GetAngle(Center, p) - StartAngle;
            double s = Sweep;
            if (s > 0) { d = Globals.FixAngle(d); if (d > s + (2 * Math.PI - s) / 2) d -= 2 * Math.PI; }
            else { d = -Globals.FixAngle(-d); if (d < s - (2 * Math.PI + s) / 2) d += 2 * Math.PI; }
            return d / s;
        }
        public gPoint ClosestPoint(gPoint p)
        {
            double t = Math.Max(0, Math.Min(1, ParamOf(p)));
            gPoint q = PointAt(t);
            if (IsArc)
            {
                if (A.Distance2D(p) < q.Distance2D(p)) q = new gPoint(A);
                if (B.Distance2D(p) < q.Distance2D(p)) q = new gPoint(B);
            }
            return q;
        }
        public bool Contains(gPoint p, double tol)
        {
            return ClosestPoint(p).Distance2D(p) <= tol;
        }
        public void Sample(gPoints pts, int perCircle, bool addFirst)
        {
            if (addFirst) pts.Add(new gPoint(A));
            if (IsArc)
            {
                int n = Math.Max(2, (int)Math.Ceiling(Math.Abs(Sweep) / (2 * Math.PI) * perCircle));
                for (int i = 1; i < n; i++) pts.Add(PointAt((double)i / n));
            }
            pts.Add(new gPoint(B));
        }
        /// <summary>Parallel segment at dist to the left of the direction of travel (null when it vanishes).</summary>
        public Seg Offset(double dist)
        {
            if (!IsArc)
            {
                double c = Chord;
                if (c < 1e-12) return null;
                double nx = -(B.y - A.y) / c * dist, ny = (B.x - A.x) / c * dist;
                return new Seg(new gPoint(A.x + nx, A.y + ny, A.z), new gPoint(B.x + nx, B.y + ny, B.z), 0);
            }
            gPoint ce = Center;
            double r = Radius + (Bulge > 0 ? -dist : dist);
            if (r <= 1e-12) return null;
            return new Seg(gPoint.Polar(ce, Globals.GetAngle(ce, A), r), gPoint.Polar(ce, Globals.GetAngle(ce, B), r), Bulge);
        }
        /// <summary>Moves an end point keeping the circle (for arcs) and the turning direction.</summary>
        public void SetEnds(gPoint a, gPoint b)
        {
            if (IsArc)
            {
                gPoint c = Center;
                double a1 = Globals.GetAngle(c, a), a2 = Globals.GetAngle(c, b);
                double sw = Bulge > 0 ? Globals.FixAngle(a2 - a1) : -Globals.FixAngle(a1 - a2);
                Bulge = Math.Tan(sw / 4);
            }
            A = new gPoint(a); B = new gPoint(b);
        }
    }

    /// <summary>Plain curve arithmetic on lists of bulge segments.</summary>
    public static partial class CurveMath
    {
        public const int DefaultResolution = 64;

        public static bool PointOnSegment(gPoint a, gPoint b, gPoint p, double tol)
        {
            return new Seg(a, b, 0).Contains(p, tol);
        }

        /// <summary>Segments of a vertex list with bulges (closing segment when closed).</summary>
        public static List<Seg> ToSegs(Vertexes v, bool closed)
        {
            List<Seg> r = new List<Seg>();
            if (v == null) return r;
            for (int i = 0; i + 1 < v.Count; i++) r.Add(new Seg(v[i], v[i + 1], v[i].Bulge));
            if (closed && v.Count > 1 && !v[0].AreEqual(v[v.Count - 1], Globals.DefaultPointEquality)) r.Add(new Seg(v[v.Count - 1], v[0], v[v.Count - 1].Bulge));
            return r;
        }
        public static List<Seg> ToSegs(gPoints p, bool closed)
        {
            List<Seg> r = new List<Seg>();
            if (p == null) return r;
            for (int i = 0; i + 1 < p.Count; i++) r.Add(new Seg(p[i], p[i + 1], 0));
            if (closed && p.Count > 2 && !p[0].AreEqual(p[p.Count - 1], Globals.DefaultPointEquality)) r.Add(new Seg(p[p.Count - 1], p[0], 0));
            return r;
        }
        /// <summary>Vertex list of connected segments (last point added when open).</summary>
        public static Vertexes ToVertexes(List<Seg> segs, bool closed)
        {
            Vertexes v = new Vertexes();
            foreach (Seg s in segs) v.Add(new Vertex(s.A.x, s.A.y, s.A.z, s.IsArc ? s.Bulge : 0));
            if (!closed && segs.Count > 0) { Seg l = segs[segs.Count - 1]; v.Add(new Vertex(l.B.x, l.B.y, l.B.z, 0)); }
            return v;
        }

        public static double Length(List<Seg> segs) { double l = 0; foreach (Seg s in segs) l += s.Length; return l; }

        /// <summary>Signed area enclosed by the closed segment chain (shoelace plus circular segments).</summary>
        public static double SignedArea(List<Seg> segs)
        {
            double a = 0;
            foreach (Seg s in segs)
            {
                a += (s.A.x * s.B.y - s.B.x * s.A.y) / 2;
                if (s.IsArc)
                {
                    double th = s.Sweep, r = s.Radius;
                    a += r * r / 2 * (th - Math.Sin(th));
                }
            }
            return a;
        }

        public static gPoints Sample(List<Seg> segs, int perCircle)
        {
            gPoints r = new gPoints();
            if (perCircle <= 2) perCircle = DefaultResolution;
            for (int i = 0; i < segs.Count; i++) segs[i].Sample(r, perCircle, i == 0);
            return r;
        }

        /// <summary>Exact box of the segments (arc extremes included).</summary>
        public static Box SegsBox(List<Seg> segs)
        {
            Box b = new Box();
            foreach (Seg s in segs)
            {
                b.AddPoint(s.A); b.AddPoint(s.B);
                if (!s.IsArc) continue;
                gPoint c = s.Center;
                double r = s.Radius;
                for (int k = 0; k < 4; k++)
                {
                    gPoint q = gPoint.Polar(c, k * Math.PI / 2, r);
                    double t = s.ParamOf(q);
                    if (t > 0 && t < 1) b.AddPoint(q);
                }
            }
            return b;
        }

        public static gPoint ClosestPoint(List<Seg> segs, gPoint p)
        {
            gPoint best = null;
            foreach (Seg s in segs)
            {
                gPoint q = s.ClosestPoint(p);
                if (best == null || q.Distance2D(p) < best.Distance2D(p)) best = q;
            }
            return best;
        }

        /// <summary>
        /// Offset of a chain to the left of its direction (negative: right). Neighbouring pieces are joined where
        /// their lines/circles meet (mitred corners); pieces that cannot meet are bridged by a straight segment.
        /// </summary>
        public static List<Seg> Offset(List<Seg> segs, double dist, bool closed)
        {
            List<Seg> off = new List<Seg>();
            List<gPoint> corners = new List<gPoint>();
            foreach (Seg s in segs)
            {
                Seg o = s.Offset(dist);
                if (o != null) { off.Add(o); corners.Add(s.B); }
            }
            List<Seg> r = new List<Seg>();
            int n = off.Count;
            if (n == 0) return r;
            gPoint[] starts = new gPoint[n], ends = new gPoint[n];
            Seg[] bridgeAfter = new Seg[n];
            for (int i = 0; i < n; i++) { starts[i] = off[i].A; ends[i] = off[i].B; }
            int joins = closed ? n : n - 1;
            for (int i = 0; i < joins; i++)
            {
                int j = (i + 1) % n;
                if (ends[i].Distance2D(starts[j]) < 1e-9) continue;
                gPoint x = NearestJoin(off[i], off[j], corners[i]);
                if (x != null) { ends[i] = x; starts[j] = x; }
                else bridgeAfter[i] = new Seg(ends[i], starts[j], 0);
            }
            for (int i = 0; i < n; i++)
            {
                Seg s = off[i];
                s.SetEnds(starts[i], ends[i]);
                if (s.Chord > 1e-12) r.Add(s);
                if (bridgeAfter[i] != null) r.Add(bridgeAfter[i]);
            }
            return r;
        }

        static gPoint NearestJoin(Seg s1, Seg s2, gPoint corner)
        {
            gPoints pts = new gPoints();
            PrimitiveIntersect(s1, s2, pts);
            gPoint best = null;
            foreach (gPoint p in pts)
                if (best == null || p.Distance2D(corner) < best.Distance2D(corner)) best = p;
            if (best != null) best.z = s1.B.z;
            return best;
        }

        /// <summary>Intersections of the segments' full lines/circles.</summary>
        public static void PrimitiveIntersect(Seg s1, Seg s2, gPoints pts)
        {
            if (!s1.IsArc && !s2.IsArc) LineLine(s1.A, s1.B, s2.A, s2.B, pts);
            else if (s1.IsArc && s2.IsArc) CircleCircle(s1.Center, s1.Radius, s2.Center, s2.Radius, pts);
            else if (s1.IsArc) LineCircle(s2.A, s2.B, s1.Center, s1.Radius, pts);
            else LineCircle(s1.A, s1.B, s2.Center, s2.Radius, pts);
        }

        public static void LineLine(gPoint a, gPoint b, gPoint c, gPoint d, gPoints pts)
        {
            double d1x = b.x - a.x, d1y = b.y - a.y, d2x = d.x - c.x, d2y = d.y - c.y;
            double den = d1x * d2y - d1y * d2x;
            double scale = Math.Sqrt(d1x * d1x + d1y * d1y) * Math.Sqrt(d2x * d2x + d2y * d2y);
            if (scale < 1e-24 || Math.Abs(den) < 1e-12 * scale) return;
            double t = ((c.x - a.x) * d2y - (c.y - a.y) * d2x) / den;
            pts.Add(new gPoint(a.x + d1x * t, a.y + d1y * t, a.z + (b.z - a.z) * t));
        }
        public static void LineCircle(gPoint a, gPoint b, gPoint c, double r, gPoints pts)
        {
            double dx = b.x - a.x, dy = b.y - a.y, l2 = dx * dx + dy * dy;
            if (l2 < 1e-24) return;
            double t0 = ((c.x - a.x) * dx + (c.y - a.y) * dy) / l2;
            double px = a.x + dx * t0, py = a.y + dy * t0;
            double h2 = r * r - ((px - c.x) * (px - c.x) + (py - c.y) * (py - c.y));
            if (h2 < -1e-12 * Math.Max(1, r * r)) return;
            double h = Math.Sqrt(Math.Max(0, h2) / l2);
            pts.Add(new gPoint(px - dx * h, py - dy * h, a.z));
            if (h > 1e-12) pts.Add(new gPoint(px + dx * h, py + dy * h, a.z));
        }
        public static void CircleCircle(gPoint c1, double r1, gPoint c2, double r2, gPoints pts)
        {
            double d = c1.Distance2D(c2);
            if (d < 1e-12 || d > r1 + r2 + 1e-12 || d < Math.Abs(r1 - r2) - 1e-12) return;
            double a = (r1 * r1 - r2 * r2 + d * d) / (2 * d);
            double h = Math.Sqrt(Math.Max(0, r1 * r1 - a * a));
            double mx = c1.x + a * (c2.x - c1.x) / d, my = c1.y + a * (c2.y - c1.y) / d;
            pts.Add(new gPoint(mx + h * (c2.y - c1.y) / d, my - h * (c2.x - c1.x) / d, c1.z));
            if (h > 1e-12) pts.Add(new gPoint(mx - h * (c2.y - c1.y) / d, my + h * (c2.x - c1.x) / d, c1.z));
        }

        /// <summary>Intersection points of two segment chains; extend lets an operand's pieces run on past their ends.</summary>
        public static void Intersect(List<Seg> s1, List<Seg> s2, bool extend1, bool extend2, gPoints result)
        {
            double tol = 1e-7;
            foreach (Seg a in s1)
                foreach (Seg b in s2)
                {
                    gPoints pts = new gPoints();
                    PrimitiveIntersect(a, b, pts);
                    foreach (gPoint p in pts)
                    {
                        if (!extend1 && !a.Contains(p, tol)) continue;
                        if (!extend2 && !b.Contains(p, tol)) continue;
                        bool dup = false;
                        foreach (gPoint q in result) if (q.Distance2D(p) < tol) { dup = true; break; }
                        if (!dup) result.Add(p);
                    }
                }
        }

        public static void Intersect(vdFigure f1, vdFigure f2, VdConstInters mode, gPoints result)
        {
            bool e1 = mode == VdConstInters.VdIntExtendBoth || mode == VdConstInters.VdIntExtendThis;
            bool e2 = mode == VdConstInters.VdIntExtendBoth || mode == VdConstInters.VdIntExtendArg;
            Intersect(f1.GetSegments(), f2.GetSegments(), e1, e2, result);
        }
    }
}
