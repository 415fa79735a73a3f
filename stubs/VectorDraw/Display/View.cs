// Stand-in for the VectorDraw CAD engine (display: figure painting, layouts' views and picks, document zoom): plain working replacement, written from src/'s callers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using VectorDraw.Actions;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Render;

namespace VectorDraw.Professional.vdPrimaries
{
    public partial class vdFigure
    {
        public class FigureMouseEventArgs : EventArgs
        {
            public FigureMouseEventArgs(vdFigure figure, gPoint location) { Figure = figure; Location = location; }
            public vdFigure Figure { get; private set; }
            public gPoint Location { get; private set; }
        }

        public virtual vdRender.DrawStatus Draw(vdRender render)
        {
            if (ListStart(render)) return render.StatusDraw;
            vdRender.DrawStatus st = PrepareBeforeDraw(render);
            if (st == vdRender.DrawStatus.Successed) FigurePainter.Paint(this, render);
            AfterDraw(render);
            if (ListEnd(render)) st = render.StatusDraw;
            return st;
        }

        public bool ListStart(vdRender render) { return false; }
        public bool ListEnd(vdRender render) { return false; }

        // Pushes the figure's pen; Failed when the figure is not shown (deleted, invisible, frozen or off layer).
        public vdRender.DrawStatus PrepareBeforeDraw(vdRender render)
        {
            Color c = PenColor == null ? Color.White : PenColor.GetEffective(Layer, render.BlockColor);
            render.PushPenstyle(new vdGdiPenStyle(c, HighLight ? 3 : 1));
            return IsShown() ? vdRender.DrawStatus.Successed : vdRender.DrawStatus.Failed;
        }
        public void AfterDraw(vdRender render) { render.PopPenstyle(); }

        internal bool IsShown()
        {
            return !Deleted && visibility != VisibilityEnum.Invisible && (Layer == null || (!Layer.Frozen && Layer.On));
        }

        public virtual void DrawGrips(vdRender render)
        {
            foreach (gPoint p in GetGripPoints()) render.DrawGrip(p);
        }

        public virtual void Invalidate()
        {
            if (Document != null) Document.Redraw(false);
        }
    }

    public partial class vdLayout
    {
        vdRender mRender;
        List<BaseAction> mActions;

        public vdRender Render { get { return mRender ?? (mRender = new vdRender()); } }
        public vdRender ActiveActionRender { get { return Render; } }
        public gPoint ViewCenter { get { return Render.ViewCenter; } set { Render.ViewCenter = new gPoint(value); } }
        public double ViewSize { get { return Render.ViewSize; } set { Render.ViewSize = value; } }
        public double PixelSize { get { return Render.PixelSize; } }
        public int DisplayWidth { get { return Render.Width; } }
        public int DisplayHeight { get { return Render.Height; } }
        // The paper-space viewport being worked in; none in model space (this engine has no viewports).
        public vdPrimary ActiveViewPort { get; set; }
        public Matrix World2ViewMatrix { get { return Render.World2ViewMatrix; } }

        public List<BaseAction> Actions
        {
            get
            {
                if (mActions == null) mActions = new List<BaseAction> { new BaseAction(this, "Idle") };
                return mActions;
            }
        }
        public BaseAction ActiveAction { get { return Actions[Actions.Count - 1]; } }
        public BaseAction OverAllActiveAction { get { return Actions[0]; } }

        public void RefreshGraphicsControl(Control ctrl)
        {
            if (ctrl != null) ctrl.Invalidate();
        }

        public void RenderToGraphics(Graphics gr, Box viewBox, int w, int h)
        {
            FigurePainter.RenderTo(gr, Entities, Document != null ? Document.Palette.Background : Color.Black, Render.ColorPalette, viewBox, w, h);
        }

        public vdFigure GetEntityFromPoint(Point pixel, int pickSize, bool ignoreLocked, vdDocument.LockLayerMethodEnum lockMethod)
        {
            int half = Math.Max(1, pickSize / 2);
            Box bx = new Box(Render.Pixel2View(new Point(pixel.X - half, pixel.Y - half)), Render.Pixel2View(new Point(pixel.X + half, pixel.Y + half)));
            for (int i = Entities.Count - 1; i >= 0; i--)
            {
                vdFigure f = Entities[i];
                if (!f.IsShown() || (ignoreLocked && f.Layer != null && f.Layer.Lock)) continue;
                if (FigurePainter.Hits(f, bx, false)) return f;
            }
            return null;
        }

        // Figures in (or, crossing, touching) the box of the view points, looking inside inserts.
        public SelectedObjectArray GetTransformedSelectedObjects(gPoints viewPoints, bool crossing)
        {
            SelectedObjectArray r = new SelectedObjectArray();
            if (viewPoints == null || viewPoints.Count == 0) return r;
            Box bx = new Box();
            bx.AddPoints(viewPoints);
            if (viewPoints.Count == 1) bx.AddWidth(Render.PixelSize * Render.GlobalProperties.PickSize);
            Matrix view2world = World2ViewMatrix.GetInvertion();
            Box wb = new Box(bx);
            wb.TransformBy(view2world);
            for (int i = Entities.Count - 1; i >= 0; i--)
                if (Entities[i].IsShown()) FigurePainter.Select(Entities[i], new Matrix(), new List<TransformedFigure>(), wb, crossing, r);
            return r;
        }
    }
}

namespace VectorDraw.Professional.vdCollections
{
    using VectorDraw.Professional.vdPrimaries;

    public partial class vdSelection
    {
        // Adds the shown figures of the active layout that the view-coordinate points take: Window/WindowPolygon
        // wholly inside, Crossing/CrossingWindowPolygon touching; a Fence of three or more points acts as a crossing polygon.
        public void Select(RenderSelect.SelectingMode mode, gPoints viewPoints)
        {
            if (Document == null || viewPoints == null || viewPoints.Count < 2) return;
            bool inside = mode == RenderSelect.SelectingMode.Window || mode == RenderSelect.SelectingMode.WindowPolygon;
            gPoints poly = new gPoints(viewPoints);
            if (mode == RenderSelect.SelectingMode.Window || mode == RenderSelect.SelectingMode.Crossing) poly = new Box(viewPoints[0], viewPoints[1]).TogPoints();
            Matrix w2v = Document.World2ViewMatrix;
            List<Seg> edges = CurveMath.ToSegs(poly, poly.Count > 2);
            foreach (vdFigure f in Document.ActiveLayOut.Entities.ToArray())
            {
                if (!f.IsShown()) continue;
                gPoints pts = f.GetOutlinePoints();
                w2v.Transform(pts);
                bool all = pts.Count > 0, any = false;
                foreach (gPoint p in pts) { bool inP = poly.Count > 2 && poly.IsPointInside(p); all &= inP; any |= inP; }
                if (!inside && !any) any = FigurePainter.Cross(CurveMath.ToSegs(pts, false), edges);
                if (inside ? all : any) AddItem(f, true, AddItemCheck.Nochecking);
            }
        }


        // Paints the selection's figures (on the graphics, or on the bitmap when no graphics) fitting the view box to the size.
        public void RenderToGraphics(Graphics gr, Bitmap bmp, Color bkColor, vdRender render, Size size, Box viewBox)
        {
            Graphics g = gr ?? Graphics.FromImage(bmp);
            try { FigurePainter.RenderTo(g, this, bkColor, render != null ? render.ColorPalette : vdRender.ColorDisplay.TrueColor, viewBox, size.Width, size.Height); }
            finally { if (gr == null) g.Dispose(); }
        }
    }
}

namespace VectorDraw.Professional.vdObjects
{
    using VectorDraw.Professional.vdPrimaries;

    public partial class vdPalette
    {
        public Color Background { get; set; }
        public vdPalette() { Background = Color.Black; }
    }

    public partial class vdDocument
    {
        vdPalette mPalette;

        public vdPalette Palette { get { return mPalette ?? (mPalette = new vdPalette()); } }
        public vdRenderGlobalProperties GlobalRenderProperties { get { return ActiveLayOut.Render.GlobalProperties; } }
        public vdRender ActiveRender { get { return ActiveLayOut.Render; } }
        public gPoint ViewCenter { get { return ActiveLayOut.ViewCenter; } set { ActiveLayOut.ViewCenter = value; } }
        public double ViewSize { get { return ActiveLayOut.ViewSize; } set { ActiveLayOut.ViewSize = value; } }
        public Matrix World2ViewMatrix { get { return ActiveLayOut.World2ViewMatrix; } }
        public Matrix World2PixelMatrix { get { return ActiveLayOut.Render.World2Pixelmatrix; } }

        public void ZoomWindow(gPoint p1, gPoint p2)
        {
            Box b = new Box(p1, p2);
            b.TransformBy(World2ViewMatrix);
            FitView(b, 1.0);
            Redraw(true);
        }

        public void ZoomExtents()
        {
            Box b = ActiveLayOut.Entities.GetBoundingBox(true, true);
            if (b.IsEmpty) return;
            b.TransformBy(World2ViewMatrix);
            FitView(b, 1.05);
            Redraw(true);
        }

        void FitView(Box b, double margin)
        {
            vdRender r = ActiveLayOut.Render;
            double aspect = (double)r.Width / Math.Max(1, r.Height);
            double size = Math.Max(b.Height, b.Width / aspect) * margin;
            ViewCenter = new gPoint(b.MidPoint);
            ViewSize = size > 1e-12 ? size : 1;
        }

        public void Redraw(bool regen)
        {
            if (regen) foreach (vdFigure f in ActiveLayOut.Entities) f.Update();
            Control c = ActiveLayOut.Render.control;
            if (c != null && !c.IsDisposed) c.Invalidate();
        }

        public void ActionDrawFigure(vdFigure fig)
        {
            if (fig != null) Redraw(false);
        }
    }
}

namespace VectorDraw.Render
{
    using VectorDraw.Professional.vdPrimaries;

    public partial class vdRender
    {
        public vdColor BlockColor { get; set; }

        internal void DrawGrip(gPoint p)
        {
            if (Graphics == null) return;
            PointF c = ToPixel(p);
            using (Pen pen = new Pen(GlobalProperties.GripColor)) Graphics.DrawRectangle(pen, c.X - 3, c.Y - 3, 6, 6);
        }
    }

    internal static class FigurePainter
    {
        public static void RenderTo(Graphics gr, vdEntities ents, Color bk, vdRender.ColorDisplay palette, Box viewBox, int w, int h)
        {
            vdRender r = new vdRender();
            r.ColorPalette = palette;
            r.BkColor = bk;
            r.SetView(viewBox, w, h);
            r.Graphics = gr;
            gr.Clear(bk);
            r.StartDraw(false);
            DrawAll(ents, r);
            r.EndDraw();
        }

        public static void DrawAll(vdEntities ents, vdRender r)
        {
            foreach (vdFigure f in ents.ToArray()) if (f != null && f.IsShown()) f.Draw(r);
        }

        public static void Paint(vdFigure f, vdRender r)
        {
            vdText t = f as vdText;
            if (t != null)
            {
                gPoints o = t.GetOutlinePoints();
                r.DrawText(f, t.TextString, o.Count > 0 ? o[0] : t.InsertionPoint, t.Height, t.Rotation, Font(t.Style), Bold(t.Style));
                return;
            }
            vdMText mt = f as vdMText;
            if (mt != null)
            {
                gPoints o = mt.GetOutlinePoints();
                r.DrawText(f, mt.TextString, o.Count > 0 ? o[0] : mt.InsertionPoint, mt.Height, mt.Rotation, Font(mt.Style), Bold(mt.Style));
                return;
            }
            vdImage img = f as vdImage;
            if (img != null)
            {
                if ((img.Display & VdConstImg.IMG_SHOW) != 0 && img.ImageDefinition != null && img.ImageDefinition.Image != null)
                    r.DrawImage(f, img.ImageDefinition.Image.Image, img.InsertionPoint, img.Width, img.Height, img.Rotation);
                return;
            }
            vdInsert ins = f as vdInsert;
            if (ins != null)
            {
                if (ins.Block == null) return;
                vdColor old = r.BlockColor;
                r.BlockColor = new vdColor(r.PenStyle.color);
                r.PushMatrix(ins.InsertMatrix);
                DrawAll(ins.Block.GetEntitiesToDraw(), r);
                r.PopMatrix();
                r.BlockColor = old;
                foreach (vdAttrib a in ins.Attributes) if (a.IsShown()) a.Draw(r);
                return;
            }
            vdPoint pt = f as vdPoint;
            if (pt != null)
            {
                double d = r.PixelSize * 3;
                gPoint c = pt.InsertionPoint;
                r.DrawLine(f, new gPoint(c.x - d, c.y, c.z), new gPoint(c.x + d, c.y, c.z));
                r.DrawLine(f, new gPoint(c.x, c.y - d, c.z), new gPoint(c.x, c.y + d, c.z));
                return;
            }
            List<Seg> segs = f.GetSegments();
            IvdHatchFigure h = f as IvdHatchFigure;
            if (h != null && h.HatchProperties != null && h.HatchProperties.FillMode != VdConstFill.VdFillModeNone && segs.Count > 0)
            {
                Color fc = h.HatchProperties.FillColor == null ? r.PenStyle.color : h.HatchProperties.FillColor.GetEffective(f.Layer, r.BlockColor);
                int alpha = Math.Max(0, 255 - h.HatchProperties.Solid2dTransparency);
                r.PushPenstyle(new vdGdiPenStyle(Color.FromArgb(alpha, fc), 1));
                r.DrawSolidPolygon(f, CurveMath.Sample(segs, r.CurveResolution), vdRender.PolygonType.PoliHatch);
                r.PopPenstyle();
            }
            gPoints chain = new gPoints();
            foreach (Seg s in segs)
            {
                if (chain.Count > 0 && !chain[chain.Count - 1].AreEqual(s.A, Globals.DefaultPointEquality))
                {
                    r.DrawPLine(f, chain);
                    chain = new gPoints();
                }
                s.Sample(chain, r.CurveResolution, chain.Count == 0);
            }
            r.DrawPLine(f, chain);
            vdDimension dim = f as vdDimension;
            if (dim != null) { vdText dt = dim.TextFigure(); if (dt != null) Paint(dt, r); }
            vdLeader ld = f as vdLeader;
            if (ld != null && ld.LeaderMText != null) Paint(ld.LeaderMText, r);
        }

        static string Font(vdTextstyle st) { return st == null ? "Arial" : st.FontFile; }
        static bool Bold(vdTextstyle st) { return st != null && st.Extra != null && st.Extra.Bold; }

        // Whether the figure (world coordinates) touches the box, or lies in it when wholeInside.
        public static bool Hits(vdFigure f, Box bx, bool wholeInside)
        {
            Box fb = f.BoundingBox;
            if (fb == null || fb.IsEmpty) return false;
            if (wholeInside) return fb.BoxInBox(bx);
            if (!bx.BoxIntersects(fb)) return false;
            if (f is vdText || f is vdMText || f is vdImage || f is vdPoint) return true;
            IvdHatchFigure h = f as IvdHatchFigure;
            List<Seg> segs = f.GetSegments();
            if (h != null && h.HatchProperties != null && h.HatchProperties.FillMode != VdConstFill.VdFillModeNone
                && CurveMath.Sample(segs, CurveMath.DefaultResolution).IsPointInside(bx.MidPoint)) return true;
            foreach (Seg s in segs) if (bx.PointInBox(s.A) || bx.PointInBox(s.B)) return true;
            return Cross(segs, CurveMath.ToSegs(bx.TogPoints(), true));
        }

        public static bool Cross(List<Seg> a, List<Seg> b)
        {
            foreach (Seg s in a)
                foreach (Seg e in b)
                {
                    gPoints ip = new gPoints();
                    CurveMath.PrimitiveIntersect(s, e, ip);
                    double tol = 1e-9 * (1 + s.Length + e.Length);
                    foreach (gPoint p in ip) if (s.Contains(p, tol) && e.Contains(p, tol)) return true;
                }
            return false;
        }

        // Adds the figure (or, for inserts, the figures inside it that the box takes) with their owners.
        public static void Select(vdFigure f, Matrix toWorld, List<TransformedFigure> owners, Box worldBox, bool crossing, SelectedObjectArray result)
        {
            vdInsert ins = f as vdInsert;
            if (ins != null && ins.Block != null)
            {
                Matrix m = toWorld * ins.InsertMatrix;
                List<TransformedFigure> inner = new List<TransformedFigure> { new TransformedFigure(ins, toWorld) };
                inner.AddRange(owners);
                vdEntities ents = ins.Block.GetEntitiesToDraw();
                for (int i = ents.Count - 1; i >= 0; i--)
                    if (ents[i].IsShown()) Select(ents[i], m, inner, worldBox, crossing, result);
                return;
            }
            vdFigure w = f;
            if (!toWorld.IsIdentity())
            {
                w = (vdFigure)f.Clone(null);
                w.Transformby(toWorld);
            }
            if (!Hits(w, worldBox, !crossing)) return;
            SelectedObject so = new SelectedObject();
            so.SelectedEntity = new TransformedFigure(f, toWorld);
            so.Owners.AddRange(owners);
            result.Add(so);
        }
    }
}
