// Stand-in for the VectorDraw CAD engine (vdFigures: texts, dimensions, leaders, inserts, images, hatches, points, faces): plain working replacement, written from src/'s callers.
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
    public enum Draw3DFlagEnum { Default = 0, TransformPoints = 1, DrawAsBox = 2 }

    /// <summary>Single-line text; its box is estimated from the height (0.6 of it per character).</summary>
    public partial class vdText : vdFigure
    {
        public string TextString { get; set; }
        public gPoint InsertionPoint { get; set; }
        public gPoint AlignmentPoint { get; set; }
        public double Height { get; set; }
        public double Rotation { get; set; }
        public double WidthFactor { get; set; }
        public vdTextstyle Style { get; set; }
        public VdConstVerJust VerJustify { get; set; }
        public VdConstHorJust HorJustify { get; set; }

        public vdText() { TextString = ""; InsertionPoint = new gPoint(); AlignmentPoint = new gPoint(); Height = 1; WidthFactor = 1; }
        public vdText(vdDocument doc) : this() { SetUnRegisterDocument(doc); setDocumentDefaults(); }

        public override void setDocumentDefaults()
        {
            base.setDocumentDefaults();
            if (Document != null && Document.ActiveTextStyle != null)
            {
                Style = Document.ActiveTextStyle;
                if (Style.Height > 0) Height = Style.Height;
            }
        }
        public override void ImportTables(vdFigure source, vdDocument doc)
        {
            base.ImportTables(source, doc);
            if (doc != null) Style = doc.ImportTextStyle(Style);
        }
        /// <summary>
        /// Width is estimated rather than measured: the character count times the height, times
        /// 0.6, times the width factor (1 when the factor is 0). For example, "ABCDE" at height 2
        /// gives 5 × 2 × 0.6 = 6 units. VectorDraw measures text with the glyphs of the style's
        /// font, so for most fonts the boxes here differ from the library's.
        /// </summary>
        public double TextWidth { get { return (TextString ?? "").Length * Height * 0.6 * (WidthFactor == 0 ? 1 : WidthFactor); } }
        /// <summary>Box corners: base line from the insertion point along the rotation, up by the height.</summary>
        public override gPoints GetOutlinePoints()
        {
            double w = TextWidth, dx = 0, dy = 0;
            if (HorJustify == VdConstHorJust.VdTextHorCenter) dx = -w / 2; else if (HorJustify == VdConstHorJust.VdTextHorRight) dx = -w;
            if (VerJustify == VdConstVerJust.VdTextVerCen) dy = -Height / 2; else if (VerJustify == VdConstVerJust.VdTextVerTop) dy = -Height;
            gPoints p = new gPoints { new gPoint(dx, dy), new gPoint(dx + w, dy), new gPoint(dx + w, dy + Height), new gPoint(dx, dy + Height), new gPoint(dx, dy) };
            Matrix m = new Matrix();
            m.RotateZMatrix(Rotation);
            m.TranslateMatrix(InsertionPoint.x, InsertionPoint.y, InsertionPoint.z);
            m.Transform(p);
            return p;
        }
        public override void Transformby(Matrix mat)
        {
            gPoint dirPt = mat.Transform(gPoint.Polar(InsertionPoint, Rotation, 1));
            InsertionPoint = mat.Transform(new gPoint(InsertionPoint));
            AlignmentPoint = mat.Transform(new gPoint(AlignmentPoint));
            Rotation = Globals.GetAngle(InsertionPoint, dirPt);
            Height *= mat.ScaleFactor2D();
            base.Transformby(mat);
        }
        public override gPoints GetGripPoints() { return new gPoints { new gPoint(InsertionPoint) }; }
        protected override void MoveGrips(Int32Array indexes, double dx, double dy, double dz) { InsertionPoint = InsertionPoint + new gPoint(dx, dy, dz); }
    }

    public partial class vdMText : vdFigure
    {
        public string TextString { get; set; }
        public gPoint InsertionPoint { get; set; }
        public double Height { get; set; }
        public double BoxWidth { get; set; }
        public double Rotation { get; set; }
        public vdTextstyle Style { get; set; }

        public vdMText() { TextString = ""; InsertionPoint = new gPoint(); Height = 1; }
        public vdMText(vdDocument doc) : this() { SetUnRegisterDocument(doc); setDocumentDefaults(); }

        public override void setDocumentDefaults()
        {
            base.setDocumentDefaults();
            if (Document != null) Style = Document.ActiveTextStyle;
        }
        public override void ImportTables(vdFigure source, vdDocument doc)
        {
            base.ImportTables(source, doc);
            if (doc != null) Style = doc.ImportTextStyle(Style);
        }
        /// <summary>Box below the insertion point (top-left): lines split on newlines, 0.6 of the height per character.</summary>
        public override gPoints GetOutlinePoints()
        {
            string[] lines = (TextString ?? "").Replace("\\P", "\n").Split('\n');
            int longest = 0;
            foreach (string l in lines) longest = Math.Max(longest, l.Length);
            // Multiline text uses the same kind of estimate. The width comes from the longest line
            // unless BoxWidth is positive, and each line adds 1.5 × Height to the depth, so two
            // lines at height 1 give a box 3 units deep. The library lays the text out with its
            // font instead.
            double w = BoxWidth > 0 ? BoxWidth : longest * Height * 0.6, h = lines.Length * Height * 1.5;
            gPoints p = new gPoints { new gPoint(0, 0), new gPoint(w, 0), new gPoint(w, -h), new gPoint(0, -h), new gPoint(0, 0) };
            Matrix m = new Matrix();
            m.RotateZMatrix(Rotation);
            m.TranslateMatrix(InsertionPoint.x, InsertionPoint.y, InsertionPoint.z);
            m.Transform(p);
            return p;
        }
        public override void Transformby(Matrix mat)
        {
            gPoint dirPt = mat.Transform(gPoint.Polar(InsertionPoint, Rotation, 1));
            InsertionPoint = mat.Transform(new gPoint(InsertionPoint));
            Rotation = Globals.GetAngle(InsertionPoint, dirPt);
            double s = mat.ScaleFactor2D();
            Height *= s; BoxWidth *= s;
            base.Transformby(mat);
        }
        public override gPoints GetGripPoints() { return new gPoints { new gPoint(InsertionPoint) }; }
        protected override void MoveGrips(Int32Array indexes, double dx, double dy, double dz) { InsertionPoint = InsertionPoint + new gPoint(dx, dy, dz); }
    }

    public partial class vdAttribDef : vdText
    {
        public string TagString { get; set; }
        public string ValueString { get { return TextString; } set { TextString = value; } }
        public vdAttribDef() { }
        public vdAttribDef(vdDocument doc) : base(doc) { }
    }

    public partial class vdAttrib : vdText
    {
        public string TagString { get; set; }
        public string ValueString { get { return TextString; } set { TextString = value; } }
        public vdAttrib() { }
    }

    public partial class vdAttribs : List<vdAttrib>
    {
        public vdAttrib FindTagName(string tag)
        {
            foreach (vdAttrib a in this) if (!a.Deleted && string.Equals(a.TagString, tag, StringComparison.OrdinalIgnoreCase)) return a;
            return null;
        }
        public void AddItem(vdAttrib a) { Add(a); }
    }

    /// <summary>Linear dimension between DefPoint1 and DefPoint2 with its line through LinePosition.</summary>
    public partial class vdDimension : vdFigure
    {
        public vdDimstyle Style { get; set; }
        public VdConstDimType dimType { get; set; }
        public gPoint DefPoint1 { get; set; }
        public gPoint DefPoint2 { get; set; }
        public gPoint DefPoint3 { get; set; }
        public gPoint DefPoint4 { get; set; }
        public gPoint LinePosition { get; set; }
        public gPoint TextPosition { get; set; }
        public double Rotation { get; set; }
        public double ArrowSize { get; set; }
        public double TextHeight { get; set; }
        public double TextDist { get; set; }
        public double ExtLineDist1 { get; set; }
        public double ExtLineDist2 { get; set; }
        public vdColor DimLineColor { get; set; }
        public vdColor ExtLineColor { get; set; }
        public vdColor TextColor { get; set; }
        /// <summary>Text shown instead of the measurement when not empty.</summary>
        public string dimText { get; set; }

        public vdDimension()
        {
            DefPoint1 = new gPoint(); DefPoint2 = new gPoint(); DefPoint3 = new gPoint(); DefPoint4 = new gPoint();
            LinePosition = new gPoint(); TextPosition = new gPoint(); dimText = "";
            DimLineColor = new vdColor(vdColor.ColorType.ctByLayer); ExtLineColor = new vdColor(vdColor.ColorType.ctByLayer); TextColor = new vdColor(vdColor.ColorType.ctByLayer);
            ArrowSize = 0.18; TextHeight = 0.18; TextDist = 0.09;
        }
        public vdDimension(vdDocument doc) : this() { SetUnRegisterDocument(doc); setDocumentDefaults(); }

        public override void setDocumentDefaults()
        {
            base.setDocumentDefaults();
            if (Document != null && Document.ActiveDimStyle != null)
            {
                Style = Document.ActiveDimStyle;
                ArrowSize = Style.ArrowSize; TextHeight = Style.TextHeight; TextDist = Style.TextDist;
                ExtLineDist1 = Style.ExtLineDist1; ExtLineDist2 = Style.ExtLineDist2;
            }
        }
        public override void ImportTables(vdFigure source, vdDocument doc)
        {
            base.ImportTables(source, doc);
            if (doc != null) Style = doc.ImportDimStyle(Style);
        }

        double DirAngle { get { return dimType == VdConstDimType.dimRotated ? Rotation : DefPoint1.GetAngle(DefPoint2); } }
        /// <summary>The measured distance (along the dimension line direction).</summary>
        public double Measurement
        {
            get
            {
                double a = DirAngle;
                return Math.Abs((DefPoint2.x - DefPoint1.x) * Math.Cos(a) + (DefPoint2.y - DefPoint1.y) * Math.Sin(a));
            }
        }
        public string MeasurementText
        {
            get
            {
                if (!string.IsNullOrEmpty(dimText)) return dimText.Replace("<>", Format());
                return Format();
            }
        }
        string Format() { return Math.Round(Measurement, Style == null ? 2 : Math.Max(0, Math.Min(15, Style.DecimalPrecision))).ToString(System.Globalization.CultureInfo.InvariantCulture); }

        /// <summary>Ends of the dimension line (DefPoint1/2 projected onto the line through LinePosition).</summary>
        public void GetDimLine(out gPoint p1, out gPoint p2)
        {
            double a = DirAngle, ux = Math.Cos(a), uy = Math.Sin(a);
            p1 = Project(DefPoint1, ux, uy); p2 = Project(DefPoint2, ux, uy);
        }
        gPoint Project(gPoint p, double ux, double uy)
        {
            double t = (p.x - LinePosition.x) * ux + (p.y - LinePosition.y) * uy;
            return new gPoint(LinePosition.x + ux * t, LinePosition.y + uy * t, LinePosition.z);
        }
        public override List<Seg> GetSegments()
        {
            gPoint p1, p2;
            GetDimLine(out p1, out p2);
            List<Seg> r = new List<Seg>();
            if (DefPoint1.Distance2D(p1) > 1e-12) r.Add(new Seg(DefPoint1, p1, 0));
            if (DefPoint2.Distance2D(p2) > 1e-12) r.Add(new Seg(DefPoint2, p2, 0));
            r.Add(new Seg(p1, p2, 0));
            return r;
        }
        public override gPoints GetOutlinePoints()
        {
            gPoint p1, p2;
            GetDimLine(out p1, out p2);
            gPoints p = new gPoints { new gPoint(DefPoint1), p1, p2, new gPoint(DefPoint2) };
            vdText t = TextFigure();
            p.AddRange(t.GetOutlinePoints());
            return p;
        }
        /// <summary>The measurement text placed at TextPosition or over the middle of the dimension line.</summary>
        public vdText TextFigure()
        {
            gPoint p1, p2;
            GetDimLine(out p1, out p2);
            vdText t = new vdText();
            t.Document = Document;
            t.Layer = Layer;
            t.PenColor = new vdColor(TextColor);
            t.TextString = MeasurementText;
            t.Height = TextHeight;
            t.Style = Style == null ? null : Style.TextStyle;
            t.HorJustify = VdConstHorJust.VdTextHorCenter;
            double ang = p1.GetAngle(p2);
            if (ang > Math.PI / 2 && ang <= 3 * Math.PI / 2) ang = Globals.FixAngle(ang + Math.PI);
            t.Rotation = ang;
            bool useTp = TextPosition != null && !(TextPosition.x == 0 && TextPosition.y == 0 && TextPosition.z == 0);
            t.InsertionPoint = useTp ? new gPoint(TextPosition) : gPoint.Polar(gPoint.MidPoint(p1, p2), ang + Math.PI / 2, TextDist);
            return t;
        }
        public override void Transformby(Matrix mat)
        {
            gPoint dirPt = mat.Transform(gPoint.Polar(DefPoint1, Rotation, 1));
            DefPoint1 = mat.Transform(new gPoint(DefPoint1)); DefPoint2 = mat.Transform(new gPoint(DefPoint2));
            DefPoint3 = mat.Transform(new gPoint(DefPoint3)); DefPoint4 = mat.Transform(new gPoint(DefPoint4));
            LinePosition = mat.Transform(new gPoint(LinePosition)); TextPosition = mat.Transform(new gPoint(TextPosition));
            Rotation = Globals.GetAngle(DefPoint1, dirPt);
            base.Transformby(mat);
        }
        public override gPoints GetGripPoints()
        {
            gPoint p1, p2;
            GetDimLine(out p1, out p2);
            return new gPoints { new gPoint(DefPoint1), new gPoint(DefPoint2), p1, p2, TextFigure().InsertionPoint };
        }
        protected override void MoveGrips(Int32Array indexes, double dx, double dy, double dz)
        {
            gPoint d = new gPoint(dx, dy, dz);
            foreach (int i in indexes)
            {
                if (i == 0) DefPoint1 = DefPoint1 + d;
                else if (i == 1) DefPoint2 = DefPoint2 + d;
                else if (i == 2 || i == 3) LinePosition = LinePosition + d;
                else if (i == 4) TextPosition = TextFigure().InsertionPoint + d;
            }
        }
        /// <summary>Extension lines, dimension line and text as separate figures.</summary>
        public override vdEntities Explode()
        {
            vdEntities r = new vdEntities();
            r.SetUnRegisterDocument(Document);
            List<Seg> segs = GetSegments();
            for (int i = 0; i < segs.Count; i++)
            {
                vdLine l = new vdLine(segs[i].A, segs[i].B);
                l.SetUnRegisterDocument(Document);
                l.MatchProperties(this, Document);
                l.PenColor = new vdColor(i == segs.Count - 1 ? DimLineColor : ExtLineColor);
                r.Add(l);
            }
            vdText t = TextFigure();
            t.Document = null;
            t.SetUnRegisterDocument(Document);
            r.Add(t);
            return r;
        }
    }

    public partial class vdLeader : vdFigure
    {
        public gPoints VertexList { get; set; }
        public vdMText LeaderMText { get; set; }

        public vdLeader() { VertexList = new gPoints(); }
        public vdLeader(vdDocument doc) : this() { SetUnRegisterDocument(doc); setDocumentDefaults(); }

        public override gPoints GetOutlinePoints()
        {
            gPoints p = new gPoints(VertexList);
            if (LeaderMText != null) p.AddRange(LeaderMText.GetOutlinePoints());
            return p;
        }
        public override List<Seg> GetSegments() { return CurveMath.ToSegs(VertexList, false); }
        public override void Transformby(Matrix mat)
        {
            mat.Transform(VertexList);
            if (LeaderMText != null) LeaderMText.Transformby(mat);
            base.Transformby(mat);
        }
        public override gPoints GetGripPoints() { return new gPoints(VertexList); }
        protected override void MoveGrips(Int32Array indexes, double dx, double dy, double dz)
        {
            foreach (int i in indexes) if (i >= 0 && i < VertexList.Count) VertexList[i] = VertexList[i] + new gPoint(dx, dy, dz);
        }
    }

    /// <summary>A block placed at InsertionPoint, scaled and rotated (about the block's Origin).</summary>
    public partial class vdInsert : vdFigure
    {
        public vdBlock Block { get; set; }
        public gPoint InsertionPoint { get; set; }
        public double Xscale { get; set; }
        public double Yscale { get; set; }
        public double Zscale { get; set; }
        public double Rotation { get; set; }
        public vdAttribs Attributes { get; set; }
        public Draw3DFlagEnum Draw3DFlag { get; set; }
        public double AlignToViewSize { get; set; }

        public vdInsert() { InsertionPoint = new gPoint(); Xscale = Yscale = Zscale = 1; Attributes = new vdAttribs(); }
        public vdInsert(vdDocument doc) : this() { SetUnRegisterDocument(doc); setDocumentDefaults(); }

        /// <summary>Block coordinates to the insert's coordinates.</summary>
        public Matrix InsertMatrix
        {
            get
            {
                Matrix m = new Matrix();
                gPoint o = Block == null || Block.Origin == null ? new gPoint() : Block.Origin;
                m.TranslateMatrix(-o.x, -o.y, -o.z);
                m.ScaleMatrix(Xscale, Yscale, Zscale);
                m.RotateZMatrix(Rotation);
                m.TranslateMatrix(InsertionPoint.x, InsertionPoint.y, InsertionPoint.z);
                return m;
            }
        }

        /// <summary>The block figures' outline points placed by the insert matrix (no copies made).</summary>
        public override gPoints GetOutlinePoints()
        {
            gPoints p = new gPoints();
            if (Block != null)
            {
                Matrix m = InsertMatrix;
                foreach (vdFigure f in Block.GetEntitiesToDraw())
                {
                    if (f.Deleted || f is vdAttribDef) continue;
                    gPoints q = f.GetOutlinePoints();
                    m.Transform(q);
                    p.AddRange(q);
                }
            }
            foreach (vdAttrib a in Attributes) if (!a.Deleted) p.AddRange(a.GetOutlinePoints());
            return p;
        }
        public override List<Seg> GetSegments()
        {
            List<Seg> r = new List<Seg>();
            if (Block == null) return r;
            Matrix m = InsertMatrix;
            double flip = m.Determinant2D() < 0 ? -1 : 1;
            foreach (vdFigure f in Block.GetEntitiesToDraw())
            {
                if (f.Deleted || f is vdAttribDef) continue;
                foreach (Seg s in f.GetSegments()) r.Add(new Seg(m.Transform(new gPoint(s.A)), m.Transform(new gPoint(s.B)), s.Bulge * flip));
            }
            return r;
        }
        public override void ImportTables(vdFigure source, vdDocument doc)
        {
            base.ImportTables(source, doc);
            if (doc != null) Block = doc.ImportBlock(Block);
        }
        public override void Transformby(Matrix mat)
        {
            gPoint dirPt = mat.Transform(gPoint.Polar(InsertionPoint, Rotation, 1));
            InsertionPoint = mat.Transform(new gPoint(InsertionPoint));
            Rotation = Globals.GetAngle(InsertionPoint, dirPt);
            double s = mat.ScaleFactor2D();
            Xscale *= s; Yscale *= s; Zscale *= s;
            if (mat.Determinant2D() < 0) Yscale = -Yscale;
            foreach (vdAttrib a in Attributes) a.Transformby(mat);
            base.Transformby(mat);
        }
        public override gPoints GetGripPoints() { return new gPoints { new gPoint(InsertionPoint) }; }
        protected override void MoveGrips(Int32Array indexes, double dx, double dy, double dz) { InsertionPoint = InsertionPoint + new gPoint(dx, dy, dz); }
        public override bool getOsnapPoints(Matrix object2viewcs, OsnapMode mode, gPoint pickPoi, gPoint LastPoi, int SegCount, OsnapPoints osnaps)
        {
            if (osnaps == null || (mode & OsnapMode.INS) == 0) return false;
            osnaps.Add(InsertionPoint, OsnapMode.INS);
            return true;
        }

        /// <summary>The block's figures placed in this insert's document, its attributes as texts; by-block colours take the insert's.</summary>
        public override vdEntities Explode()
        {
            vdEntities r = new vdEntities();
            r.SetUnRegisterDocument(Document);
            if (Block == null) return r;
            Matrix m = InsertMatrix;
            foreach (vdFigure f in Block.GetEntitiesToDraw())
            {
                if (f.Deleted || f is vdAttribDef) continue;
                vdFigure c = Document != null && f.Document != Document ? Document.ImportFigure(f) : (vdFigure)f.Clone(Document);
                c.Transformby(m);
                if (c.PenColor != null && c.PenColor.ByBlock) c.PenColor = new vdColor(PenColor);
                if (c.Layer != null && c.Layer.Name == "0" && Layer != null) c.Layer = Layer;
                r.Add(c);
            }
            foreach (vdAttrib a in Attributes)
            {
                if (a.Deleted) continue;
                vdText t = new vdText();
                t.SetUnRegisterDocument(Document);
                t.MatchProperties(a, Document);
                r.Add(t);
            }
            return r;
        }

        /// <summary>One attribute per attribute definition of the block, at its place, with the default value.</summary>
        public void CreateDefaultAttributes()
        {
            Attributes = new vdAttribs();
            if (Block == null) return;
            Matrix m = InsertMatrix;
            foreach (vdFigure f in Block.Entities)
            {
                vdAttribDef d = f as vdAttribDef;
                if (d == null || d.Deleted) continue;
                vdAttrib a = new vdAttrib();
                a.SetUnRegisterDocument(Document);
                a.MatchProperties(d, Document);
                a.TagString = d.TagString;
                a.Transformby(m);
                Attributes.Add(a);
            }
        }
    }

    /// <summary>A raster image placed at InsertionPoint with Width/Height in drawing units and a rotation.</summary>
    public partial class vdImage : vdFigure
    {
        public vdImageDef ImageDefinition { get; set; }
        public gPoint InsertionPoint { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Rotation { get; set; }
        public VdConstImg Display { get; set; }
        /// <summary>Clip polygon in image pixel coordinates (y down from the top edge); empty shows the whole image.</summary>
        public gPoints ClipBoundary { get; set; }

        public vdImage() { InsertionPoint = new gPoint(); ClipBoundary = new gPoints(); Display = VdConstImg.IMG_SHOW; }
        public vdImage(vdDocument doc) : this() { SetUnRegisterDocument(doc); setDocumentDefaults(); }
        public vdImage(vdDocument doc, vdImageDef def, gPoint insertion, double width, double rotation) : this(doc)
        {
            ImageDefinition = def; InsertionPoint = new gPoint(insertion); Width = width; Rotation = rotation;
            Height = def != null && def.Width > 0 ? width * def.Height / def.Width : width;
        }

        /// <summary>Image coordinates (unrotated, origin at the insertion point) to world.</summary>
        public override Matrix ECSMatrix
        {
            get
            {
                Matrix m = new Matrix();
                m.RotateZMatrix(Rotation);
                m.TranslateMatrix(InsertionPoint.x, InsertionPoint.y, InsertionPoint.z);
                return m;
            }
        }
        /// <summary>Pixel to image coordinates.</summary>
        public Matrix PixelMatrix
        {
            get
            {
                double s = ImageDefinition != null && ImageDefinition.Height > 0 ? Height / ImageDefinition.Height : 1;
                Matrix m = new Matrix();
                m.ScaleMatrix(s, -s, 1);
                m.TranslateMatrix(0, Height, 0);
                return m;
            }
        }
        public override gPoints GetOutlinePoints()
        {
            gPoints p;
            if (ClipBoundary != null && ClipBoundary.Count > 2)
            {
                p = new gPoints(ClipBoundary);
                PixelMatrix.Transform(p);
            }
            else p = new gPoints { new gPoint(0, 0), new gPoint(Width, 0), new gPoint(Width, Height), new gPoint(0, Height) };
            if (!p[0].AreEqual(p[p.Count - 1], 1e-12)) p.Add(new gPoint(p[0]));
            ECSMatrix.Transform(p);
            return p;
        }
        public override void ImportTables(vdFigure source, vdDocument doc)
        {
            base.ImportTables(source, doc);
            if (doc != null) ImageDefinition = doc.ImportImageDef(ImageDefinition);
        }
        public override void Transformby(Matrix mat)
        {
            gPoint dirPt = mat.Transform(gPoint.Polar(InsertionPoint, Rotation, 1));
            InsertionPoint = mat.Transform(new gPoint(InsertionPoint));
            Rotation = Globals.GetAngle(InsertionPoint, dirPt);
            double s = mat.ScaleFactor2D();
            Width *= s; Height *= s;
            base.Transformby(mat);
        }
        public override gPoints GetGripPoints()
        {
            gPoints p = new gPoints { new gPoint(0, 0), new gPoint(Width, 0), new gPoint(Width, Height), new gPoint(0, Height) };
            ECSMatrix.Transform(p);
            return p;
        }
    }

    /// <summary>Filled area bounded by loops of curves.</summary>
    public partial class vdPolyhatch : vdFigure, IvdHatchFigure
    {
        public vdArray<vdCurves> PolyCurves { get; set; }
        public vdHatchProperties HatchProperties { get; set; }

        public vdPolyhatch() { PolyCurves = new vdArray<vdCurves>(); HatchProperties = new vdHatchProperties(VdConstFill.VdFillModeSolid); }
        public vdPolyhatch(vdDocument doc) : this() { SetUnRegisterDocument(doc); setDocumentDefaults(); }

        public override List<Seg> GetSegments()
        {
            List<Seg> r = new List<Seg>();
            foreach (vdCurves cs in PolyCurves) foreach (vdCurve c in cs) r.AddRange(c.GetSegments());
            return r;
        }
        public override gPoints GetOutlinePoints()
        {
            gPoints p = new gPoints();
            foreach (vdCurves cs in PolyCurves) foreach (vdCurve c in cs) p.AddRange(c.GetOutlinePoints());
            return p;
        }
        public override void Transformby(Matrix mat)
        {
            foreach (vdCurves cs in PolyCurves) foreach (vdCurve c in cs) c.Transformby(mat);
            base.Transformby(mat);
        }
        public override gPoints GetGripPoints()
        {
            gPoints p = new gPoints();
            foreach (vdCurves cs in PolyCurves) foreach (vdCurve c in cs) p.AddRange(c.GetGripPoints());
            return p;
        }
    }

    /// <summary>Hatch bounded by one closed polyline outline.</summary>
    public partial class vdHatch : vdFigure, IvdHatchFigure
    {
        public Vertexes VertexList { get; set; }
        public vdHatchProperties HatchProperties { get; set; }
        public vdHatch() { VertexList = new Vertexes(); HatchProperties = new vdHatchProperties(VdConstFill.VdFillModeSolid); }
        public override List<Seg> GetSegments() { return CurveMath.ToSegs(VertexList, true); }
        public override gPoints GetOutlinePoints() { return CurveMath.Sample(GetSegments(), CurveMath.DefaultResolution); }
        public double Area() { return Math.Abs(CurveMath.SignedArea(GetSegments())); }
        public override void Transformby(Matrix mat) { mat.Transform(VertexList); base.Transformby(mat); }
        public override gPoints GetGripPoints() { return VertexList.AsgPoints(); }
    }

    public partial class vdPoint : vdFigure
    {
        public gPoint InsertionPoint { get; set; }
        public vdPoint() { InsertionPoint = new gPoint(); }
        public vdPoint(vdDocument doc) : this() { SetUnRegisterDocument(doc); setDocumentDefaults(); }
        public vdPoint(vdDocument doc, gPoint p) : this(doc) { InsertionPoint = new gPoint(p); }
        public override gPoints GetOutlinePoints() { return new gPoints { new gPoint(InsertionPoint) }; }
        public override List<Seg> GetSegments() { return new List<Seg>(); }
        public override void Transformby(Matrix mat) { InsertionPoint = mat.Transform(new gPoint(InsertionPoint)); base.Transformby(mat); }
        public override gPoints GetGripPoints() { return new gPoints { new gPoint(InsertionPoint) }; }
        protected override void MoveGrips(Int32Array indexes, double dx, double dy, double dz) { InsertionPoint = InsertionPoint + new gPoint(dx, dy, dz); }
    }

    public partial class vd3DFace : vdFigure
    {
        public gPoints VertexList { get; set; }
        public vd3DFace() { VertexList = new gPoints(); }
        public vd3DFace(vdDocument doc) : this() { SetUnRegisterDocument(doc); setDocumentDefaults(); }
        public override gPoints GetOutlinePoints() { gPoints p = new gPoints(VertexList); if (p.Count > 0) p.Add(new gPoint(p[0])); return p; }
        public override void Transformby(Matrix mat) { mat.Transform(VertexList); base.Transformby(mat); }
        public override gPoints GetGripPoints() { return new gPoints(VertexList); }
        protected override void MoveGrips(Int32Array indexes, double dx, double dy, double dz)
        {
            foreach (int i in indexes) if (i >= 0 && i < VertexList.Count) VertexList[i] = VertexList[i] + new gPoint(dx, dy, dz);
        }
    }

    /// <summary>Mesh of faces; FaceList holds five numbers a face: four 1-based vertex indexes (negative: hidden edge) and a colour.</summary>
    public partial class vdPolyface : vdFigure
    {
        public gPoints VertexList { get; set; }
        public Int32Array FaceList { get; set; }
        public vdPolyface() { VertexList = new gPoints(); FaceList = new Int32Array(); }
        public vdPolyface(vdDocument doc) : this() { SetUnRegisterDocument(doc); setDocumentDefaults(); }
        public void AddFaceItem(int v1, int v2, int v3, int v4, int color)
        {
            FaceList.Add(v1); FaceList.Add(v2); FaceList.Add(v3); FaceList.Add(v4); FaceList.Add(color);
        }
        public override gPoints GetOutlinePoints() { return new gPoints(VertexList); }
        public override List<Seg> GetSegments()
        {
            List<Seg> r = new List<Seg>();
            for (int f = 0; f + 3 < FaceList.Count; f += 5)
            {
                List<gPoint> pts = new List<gPoint>();
                for (int k = 0; k < 4; k++)
                {
                    int i = Math.Abs(FaceList[f + k]);
                    if (i > 0 && i <= VertexList.Count) pts.Add(VertexList[i - 1]);
                }
                for (int k = 0; k < pts.Count; k++) if (pts.Count > 1) r.Add(new Seg(pts[k], pts[(k + 1) % pts.Count], 0));
            }
            return r;
        }
        public override void Transformby(Matrix mat) { mat.Transform(VertexList); base.Transformby(mat); }
        public override gPoints GetGripPoints() { return new gPoints(VertexList); }
    }
}
