// Stand-in for the VectorDraw CAD engine (VectorDraw.Geometry): plain working replacement, written from src/'s callers.
using System;
using System.Collections.Generic;

namespace VectorDraw.Geometry
{
    public partial class gPoint
    {
        public double x { get; set; }
        public double y { get; set; }
        public double z { get; set; }

        public gPoint() { }
        public gPoint(double x, double y) { this.x = x; this.y = y; }
        public gPoint(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public gPoint(gPoint p) { if (p != null) { x = p.x; y = p.y; z = p.z; } }

        public void CopyFrom(gPoint p) { x = p.x; y = p.y; z = p.z; }
        public gPoint AsgPoint() { return new gPoint(x, y, z); }
        public double Distance2D(gPoint p) { return Math.Sqrt((x - p.x) * (x - p.x) + (y - p.y) * (y - p.y)); }
        public double Distance3D(gPoint p) { return Math.Sqrt((x - p.x) * (x - p.x) + (y - p.y) * (y - p.y) + (z - p.z) * (z - p.z)); }
        public double GetAngle(gPoint p) { return Globals.GetAngle(this, p); }
        public gPoint Polar(double ang, double dist) { return new gPoint(x + dist * Math.Cos(ang), y + dist * Math.Sin(ang), z); }
        public static gPoint Polar(gPoint p, double ang, double dist) { return p.Polar(ang, dist); }
        public static gPoint MidPoint(gPoint a, gPoint b) { return new gPoint((a.x + b.x) / 2, (a.y + b.y) / 2, (a.z + b.z) / 2); }
        public Vector Direction(gPoint to) { Vector v = new Vector(this, to); v.Normalize(); return v; }
        public void SetOffsetFrom(gPoint from, Vector dir, double dist)
        {
            Vector d = new Vector(dir.x, dir.y, dir.z); d.Normalize();
            x = from.x + d.x * dist; y = from.y + d.y * dist; z = from.z + d.z * dist;
        }
        public bool AreEqual(gPoint p, double eq) { return p != null && Math.Abs(x - p.x) <= eq && Math.Abs(y - p.y) <= eq && Math.Abs(z - p.z) <= eq; }
        public double DistanceFromLine(gPoint a, gPoint b)
        {
            double len = a.Distance2D(b);
            if (len < 1e-12) return Distance2D(a);
            return Math.Abs((b.x - a.x) * (a.y - y) - (a.x - x) * (b.y - a.y)) / len;
        }

        public static gPoint operator +(gPoint a, gPoint b) { return new gPoint(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static gPoint operator -(gPoint a, gPoint b) { return new gPoint(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static gPoint operator *(gPoint a, double d) { return new gPoint(a.x * d, a.y * d, a.z * d); }
        public static bool operator ==(gPoint a, gPoint b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
            return a.AreEqual(b, Globals.DefaultPointEquality);
        }
        public static bool operator !=(gPoint a, gPoint b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is gPoint && this == (gPoint)obj; }
        public override int GetHashCode() { return 0; }
        public override string ToString() { return x.ToString("R") + "," + y.ToString("R") + "," + z.ToString("R"); }
    }

    public partial class Vector : gPoint
    {
        public Vector() { }
        public Vector(double x, double y, double z) : base(x, y, z) { }
        public Vector(gPoint from, gPoint to) : base(to.x - from.x, to.y - from.y, to.z - from.z) { }
        public double Length { get { return Math.Sqrt(x * x + y * y + z * z); } }
        public void Normalize() { double l = Length; if (l > 1e-300) { x /= l; y /= l; z /= l; } }
        public double Angle2DDirection() { return Globals.FixAngle(Math.Atan2(y, x)); }
        public Vector CrossProduct(Vector b) { return new Vector(y * b.z - z * b.y, z * b.x - x * b.z, x * b.y - y * b.x); }
        public double DotProduct(Vector b) { return x * b.x + y * b.y + z * b.z; }
        public static bool CalculateNormal3P(gPoint p1, gPoint p2, gPoint p3, out Vector normal)
        {
            normal = new Vector(p1, p2).CrossProduct(new Vector(p1, p3));
            if (normal.Length < 1e-12) { normal = new Vector(0, 0, 1); return false; }
            normal.Normalize();
            return true;
        }
        public static Vector operator *(Vector v, double d) { return new Vector(v.x * d, v.y * d, v.z * d); }
    }

    public partial class gPoints : List<gPoint>
    {
        public gPoints() { }
        public gPoints(int capacity) : base(capacity) { }
        public gPoints(IEnumerable<gPoint> pts) { foreach (gPoint p in pts) Add(new gPoint(p)); }

        public Generics.Int32Array SegmentPoints { get; set; }
        public void RemoveAll() { Clear(); }
        public void AddRange(Box b) { AddRange(b.TogPoints()); }
        public bool IsClosed() { return Count > 2 && this[0].AreEqual(this[Count - 1], Globals.DefaultPointEquality); }

        /// <summary>Signed area of the polygon in the XY plane (positive for counter-clockwise).</summary>
        public double SignedArea()
        {
            double a = 0;
            for (int i = 0; i < Count; i++)
            {
                gPoint p = this[i], q = this[(i + 1) % Count];
                a += p.x * q.y - q.x * p.y;
            }
            return a / 2;
        }
        /// <summary>Signed area in the XY plane (positive counter-clockwise).</summary>
        public double Area() { return SignedArea(); }
        public double Area3D(Vector normal)
        {
            Vector s = new Vector(0, 0, 0);
            for (int i = 0; i < Count; i++)
            {
                gPoint p = this[i], q = this[(i + 1) % Count];
                s.x += p.y * q.z - p.z * q.y; s.y += p.z * q.x - p.x * q.z; s.z += p.x * q.y - p.y * q.x;
            }
            Vector n = normal == null ? new Vector(0, 0, 1) : new Vector(normal.x, normal.y, normal.z);
            n.Normalize();
            return s.DotProduct(n) / 2;
        }
        public bool IsPointInside(gPoint p)
        {
            bool inside = false;
            for (int i = 0, j = Count - 1; i < Count; j = i++)
            {
                gPoint a = this[i], b = this[j];
                if (((a.y > p.y) != (b.y > p.y)) && (p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x)) inside = !inside;
            }
            return inside;
        }
        public bool PointOnThis2d(gPoint p)
        {
            for (int i = 1; i < Count; i++)
                if (CurveMath.PointOnSegment(this[i - 1], this[i], p, Globals.DefaultPointEquality * 10)) return true;
            return false;
        }
        public void Scale(double sx, double sy, double sz)
        {
            foreach (gPoint p in this) { p.x *= sx; p.y *= sy; p.z *= sz; }
        }
    }

    public partial class Vertex : gPoint
    {
        public double Bulge { get; set; }
        public Vertex() { }
        public Vertex(double x, double y, double z) : base(x, y, z) { }
        public Vertex(double x, double y, double z, double bulge) : base(x, y, z) { Bulge = bulge; }
        public Vertex(gPoint p) : base(p) { Vertex v = p as Vertex; if (v != null) Bulge = v.Bulge; }
        public Vertex(Vertex v) : base(v) { if (v != null) Bulge = v.Bulge; }
        public gPoint VertexPoint { get { return new gPoint(x, y, z); } set { CopyFrom(value); } }
    }

    public partial class Vertexes : List<Vertex>
    {
        public Vertexes() { }
        public Vertexes(int capacity) : base(capacity) { }
        public Vertexes(Vertexes v) { AddRange(v); }
        public Vertexes(gPoints pts) { AddRange(pts); }

        public void Add(gPoint p) { base.Add(new Vertex(p)); }
        public void Add(double x, double y, double z, double bulge) { base.Add(new Vertex(x, y, z, bulge)); }
        public void AddRange(Vertexes v) { if (v != null) foreach (Vertex p in v) base.Add(new Vertex(p)); }
        public void AddRange(gPoints v) { if (v != null) foreach (gPoint p in v) base.Add(new Vertex(p)); }
        public void RemoveAll() { Clear(); }
        public void InsertAt(int i, Vertex v) { Insert(i, v); }
        public gPoints AsgPoints() { gPoints r = new gPoints(); foreach (Vertex v in this) r.Add(new gPoint(v)); return r; }
        public Vector GetNormal()
        {
            Vector n = new Vector(0, 0, 0);
            for (int i = 0; i < Count; i++)
            {
                gPoint p = this[i], q = this[(i + 1) % Count];
                n.x += (p.y - q.y) * (p.z + q.z); n.y += (p.z - q.z) * (p.x + q.x); n.z += (p.x - q.x) * (p.y + q.y);
            }
            if (n.Length < 1e-12) return new Vector(0, 0, 1);
            n.Normalize();
            return n;
        }
    }

    public partial class Box
    {
        public gPoint Min { get; set; }
        public gPoint Max { get; set; }

        public Box() { }
        public Box(gPoint a, gPoint b) { AddPoint(a); AddPoint(b); }
        public Box(Box b) { if (b != null && !b.IsEmpty) { Min = new gPoint(b.Min); Max = new gPoint(b.Max); } }

        public bool IsEmpty { get { return Min == null || Max == null; } }
        public double Left { get { return IsEmpty ? 0 : Min.x; } }
        public double Right { get { return IsEmpty ? 0 : Max.x; } }
        public double Bottom { get { return IsEmpty ? 0 : Min.y; } }
        public double Top { get { return IsEmpty ? 0 : Max.y; } }
        public double Width { get { return Right - Left; } }
        public double Height { get { return Top - Bottom; } }
        public gPoint MidPoint { get { return IsEmpty ? new gPoint() : gPoint.MidPoint(Min, Max); } }

        public void Empty() { Min = null; Max = null; }
        public void AddPoint(gPoint p)
        {
            if (p == null) return;
            if (IsEmpty) { Min = new gPoint(p); Max = new gPoint(p); return; }
            Min = new gPoint(Math.Min(Min.x, p.x), Math.Min(Min.y, p.y), Math.Min(Min.z, p.z));
            Max = new gPoint(Math.Max(Max.x, p.x), Math.Max(Max.y, p.y), Math.Max(Max.z, p.z));
        }
        public void AddPoints(IEnumerable<gPoint> pts) { if (pts != null) foreach (gPoint p in pts) AddPoint(p); }
        public void AddBox(Box b) { if (b != null && !b.IsEmpty) { AddPoint(b.Min); AddPoint(b.Max); } }
        public void AddWidth(double w)
        {
            if (IsEmpty) return;
            Min = new gPoint(Min.x - w, Min.y - w, Min.z - w);
            Max = new gPoint(Max.x + w, Max.y + w, Max.z + w);
        }
        public gPoints TogPoints()
        {
            gPoints r = new gPoints();
            if (IsEmpty) return r;
            r.Add(new gPoint(Left, Bottom, Min.z)); r.Add(new gPoint(Right, Bottom, Min.z));
            r.Add(new gPoint(Right, Top, Min.z)); r.Add(new gPoint(Left, Top, Min.z));
            return r;
        }
        public void TransformBy(Matrix m)
        {
            if (IsEmpty) return;
            gPoints corners = new gPoints();
            foreach (double zz in new[] { Min.z, Max.z })
            {
                corners.Add(new gPoint(Min.x, Min.y, zz)); corners.Add(new gPoint(Max.x, Min.y, zz));
                corners.Add(new gPoint(Max.x, Max.y, zz)); corners.Add(new gPoint(Min.x, Max.y, zz));
            }
            m.Transform(corners);
            Empty();
            AddPoints(corners);
        }
        public bool PointInBox(gPoint p)
        {
            double e = Globals.DefaultPointEquality;
            return !IsEmpty && p.x >= Left - e && p.x <= Right + e && p.y >= Bottom - e && p.y <= Top + e;
        }
        /// <summary>True when this box lies wholly inside the given one.</summary>
        public bool BoxInBox(Box b)
        {
            return !IsEmpty && b != null && !b.IsEmpty && b.PointInBox(Min) && b.PointInBox(Max);
        }
        public bool BoxIntersects(Box b)
        {
            return !IsEmpty && b != null && !b.IsEmpty && b.Left <= Right && b.Right >= Left && b.Bottom <= Top && b.Top >= Bottom;
        }
        public override string ToString() { return IsEmpty ? "empty" : Min + " " + Max; }
    }

    /// <summary>4x4 matrix acting on column points: p' = M * p.</summary>
    public partial class Matrix
    {
        public double[] Values { get; set; }

        public Matrix() { IdentityMatrix(); }
        public Matrix(Matrix m) { Values = (double[])m.Values.Clone(); }

        public double this[int r, int c] { get { return Values[r * 4 + c]; } set { Values[r * 4 + c] = value; } }
        public void IdentityMatrix() { Values = new double[16]; Values[0] = Values[5] = Values[10] = Values[15] = 1; }
        public bool IsIdentity()
        {
            for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) if (Math.Abs(this[r, c] - (r == c ? 1 : 0)) > 1e-12) return false;
            return true;
        }

        static Matrix Mul(Matrix a, Matrix b)
        {
            Matrix m = new Matrix();
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                {
                    double s = 0;
                    for (int k = 0; k < 4; k++) s += a[r, k] * b[k, c];
                    m[r, c] = s;
                }
            return m;
        }
        /// <summary>This matrix becomes m * this (m applied after the current transformation).</summary>
        public void Multiply(Matrix m) { Values = Mul(m, this).Values; }
        public static Matrix operator *(Matrix a, Matrix b) { return Mul(a, b); }

        public void TranslateMatrix(double dx, double dy, double dz)
        {
            Matrix t = new Matrix(); t[0, 3] = dx; t[1, 3] = dy; t[2, 3] = dz; Multiply(t);
        }
        public void TranslateMatrix(gPoint p) { TranslateMatrix(p.x, p.y, p.z); }
        public void ScaleMatrix(double sx, double sy, double sz)
        {
            Matrix t = new Matrix(); t[0, 0] = sx; t[1, 1] = sy; t[2, 2] = sz; Multiply(t);
        }
        public void RotateZMatrix(double ang)
        {
            Matrix t = new Matrix();
            double c = Math.Cos(ang), s = Math.Sin(ang);
            t[0, 0] = c; t[0, 1] = -s; t[1, 0] = s; t[1, 1] = c; Multiply(t);
        }
        public void ApplyWCS2ECS(Vector normal)
        {
            Matrix e = ECSFromNormal(normal);
            Multiply(e.GetInvertion());
        }
        /// <summary>Arbitrary-axis matrix (ECS to world) for the given extrusion normal.</summary>
        public static Matrix ECSFromNormal(Vector normal)
        {
            Matrix m = new Matrix();
            if (normal == null) return m;
            Vector n = new Vector(normal.x, normal.y, normal.z); n.Normalize();
            if (Math.Abs(n.x) < 1e-12 && Math.Abs(n.y) < 1e-12 && n.z > 0) return m;
            Vector ax = (Math.Abs(n.x) < 1.0 / 64 && Math.Abs(n.y) < 1.0 / 64) ? new Vector(0, 1, 0).CrossProduct(n) : new Vector(0, 0, 1).CrossProduct(n);
            ax.Normalize();
            Vector ay = n.CrossProduct(ax); ay.Normalize();
            m[0, 0] = ax.x; m[1, 0] = ax.y; m[2, 0] = ax.z;
            m[0, 1] = ay.x; m[1, 1] = ay.y; m[2, 1] = ay.z;
            m[0, 2] = n.x; m[1, 2] = n.y; m[2, 2] = n.z;
            return m;
        }

        public gPoint Transform(gPoint p)
        {
            double x = this[0, 0] * p.x + this[0, 1] * p.y + this[0, 2] * p.z + this[0, 3];
            double y = this[1, 0] * p.x + this[1, 1] * p.y + this[1, 2] * p.z + this[1, 3];
            double z = this[2, 0] * p.x + this[2, 1] * p.y + this[2, 2] * p.z + this[2, 3];
            double w = this[3, 0] * p.x + this[3, 1] * p.y + this[3, 2] * p.z + this[3, 3];
            if (Math.Abs(w) > 1e-300 && w != 1) { x /= w; y /= w; z /= w; }
            Vertex v = p as Vertex;
            if (v != null) return new Vertex(x, y, z, v.Bulge * (Determinant2D() < 0 ? -1 : 1));
            return new gPoint(x, y, z);
        }
        /// <summary>Transforms the points in place.</summary>
        public void Transform(gPoints pts)
        {
            if (pts == null) return;
            for (int i = 0; i < pts.Count; i++) pts[i] = Transform(pts[i]);
        }
        public void Transform(Vertexes pts)
        {
            if (pts == null) return;
            for (int i = 0; i < pts.Count; i++) pts[i] = (Vertex)Transform(pts[i]);
        }
        public double Determinant2D() { return this[0, 0] * this[1, 1] - this[0, 1] * this[1, 0]; }
        /// <summary>Uniform scale factor of the XY part (square root of the determinant).</summary>
        public double ScaleFactor2D() { return Math.Sqrt(Math.Abs(Determinant2D())); }

        public Matrix GetInvertion()
        {
            double[,] a = new double[4, 8];
            for (int r = 0; r < 4; r++) { for (int c = 0; c < 4; c++) a[r, c] = this[r, c]; a[r, r + 4] = 1; }
            for (int c = 0; c < 4; c++)
            {
                int piv = c;
                for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[piv, c])) piv = r;
                if (Math.Abs(a[piv, c]) < 1e-300) return new Matrix();
                for (int k = 0; k < 8; k++) { double t = a[c, k]; a[c, k] = a[piv, k]; a[piv, k] = t; }
                double d = a[c, c];
                for (int k = 0; k < 8; k++) a[c, k] /= d;
                for (int r = 0; r < 4; r++)
                {
                    if (r == c) continue;
                    double f = a[r, c];
                    if (f == 0) continue;
                    for (int k = 0; k < 8; k++) a[r, k] -= f * a[c, k];
                }
            }
            Matrix m = new Matrix();
            for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) m[r, c] = a[r, c + 4];
            return m;
        }
        public void Invert() { Values = GetInvertion().Values; }
        public Matrix Clone() { return new Matrix(this); }
    }

    public static partial class Globals
    {
        public static double DefaultPointEquality = 1e-9;

        public static double DegreesToRadians(double d) { return d * Math.PI / 180.0; }
        public static double RadiansToDegrees(double r) { return r * 180.0 / Math.PI; }
        /// <summary>Angle brought into [0, 2π).</summary>
        public static double FixAngle(double a)
        {
            a = a % (2 * Math.PI);
            if (a < 0) a += 2 * Math.PI;
            if (a >= 2 * Math.PI - 1e-14) a = 0;
            return a;
        }
        public static double GetAngle(gPoint from, gPoint to) { return FixAngle(Math.Atan2(to.y - from.y, to.x - from.x)); }
        /// <summary>Counter-clockwise angle at vertex from the ray vertex→p1 to the ray vertex→p2, in [0, 2π).</summary>
        public static double IncludedAngle(gPoint p1, gPoint vertex, gPoint p2)
        {
            return FixAngle(GetAngle(vertex, p2) - GetAngle(vertex, p1));
        }
        public static bool AreEqual(double a, double b, double eq) { return Math.Abs(a - b) <= eq; }

        /// <summary>
        /// Arc of the segment v1→v2 by v1's bulge (tan of a quarter of the included angle, positive counter-clockwise).
        /// The arc runs counter-clockwise from startAng to endAng. False for a straight segment.
        /// </summary>
        public static bool Bulge2Arc(Vertex v1, gPoint v2, out gPoint center, out double radius, out double startAng, out double endAng)
        {
            center = null; radius = 0; startAng = 0; endAng = 0;
            double b = v1 == null ? 0 : v1.Bulge;
            double chord = v1 == null ? 0 : v1.Distance2D(v2);
            if (Math.Abs(b) < 1e-12 || chord < 1e-12) return false;
            double theta = 4 * Math.Atan(b);
            radius = Math.Abs(chord / (2 * Math.Sin(theta / 2)));
            // distance from chord midpoint to centre, signed towards the left of v1→v2
            double h = chord / (2 * Math.Tan(theta / 2));
            gPoint m = gPoint.MidPoint(v1, v2);
            double ux = -(v2.y - v1.y) / chord, uy = (v2.x - v1.x) / chord;
            center = new gPoint(m.x + ux * h, m.y + uy * h, v1.z);
            double a1 = GetAngle(center, v1), a2 = GetAngle(center, v2);
            if (b > 0) { startAng = a1; endAng = a2; }
            else { startAng = a2; endAng = a1; }
            return true;
        }
        /// <summary>Bulge of an arc (centre, radius, chord length) that sweeps the included angle counter-clockwise.</summary>
        public static double Arc2BulgeChord(gPoint center, double radius, double chord, double includedAngle)
        {
            double sweep = FixAngle(includedAngle);
            if (sweep == 0) sweep = 2 * Math.PI;
            return Math.Tan(sweep / 4);
        }
    }

    [Flags]
    public enum OsnapMode
    {
        NONE = 0, END = 1, MID = 2, CEN = 4, NODE = 8, QUA = 16, INS = 32, PER = 64, TANG = 128, NEA = 256, APPARENTINT = 512,
        INTERS = 1024, EXTENSION = 2048, PARALLEL = 4096, DISABLE = 8192, ALL = 0xFFF
    }

    public partial class OsnapPoint : gPoint
    {
        public OsnapMode Mode { get; set; }
        public OsnapPoint() { }
        public OsnapPoint(gPoint p, OsnapMode mode) : base(p) { Mode = mode; }
    }

    public partial class OsnapPoints : List<OsnapPoint>
    {
        public void Add(gPoint p, OsnapMode mode) { Add(new OsnapPoint(p, mode)); }
    }

    public partial class ByteArray
    {
        public byte[] Bytes { get; set; }
        public ByteArray() { Bytes = new byte[0]; }
        public ByteArray(byte[] bytes) { Bytes = bytes ?? new byte[0]; }
        public int Length { get { return Bytes.Length; } }
    }
}
