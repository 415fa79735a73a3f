// Stand-in for the VectorDraw CAD engine (VectorDraw.Render: GDI+ drawing of figures, picks): plain working replacement, written from src/'s callers.
using System;
using System.Collections.Generic;
using System.Drawing;
using GraphicsState = System.Drawing.Drawing2D.GraphicsState;
using System.Windows.Forms;
using VectorDraw.Generics;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace VectorDraw.Render
{
    public partial class vdGdiPenStyle
    {
        public Color color;
        public float width;
        public vdGdiPenStyle() { color = Color.White; width = 1; }
        public vdGdiPenStyle(Color c, float w) { color = c; width = w; }
        public void CopyFrom(vdGdiPenStyle p) { if (p != null) { color = p.color; width = p.width; } }
    }

    public partial class vdRenderGlobalProperties
    {
        [Flags]
        public enum SelectionPreviewFlags { None = 0, OnMouseOverFigure = 1, OnInsertEntity = 2, UseColor = 4 }
        public SelectionPreviewFlags SelectionPreview { get; set; }
        public Color SelectionPreviewColor { get; set; }
        public int PickSize { get; set; }
        public Color GripColor { get; set; }
        public vdRenderGlobalProperties() { PickSize = 6; GripColor = Color.Blue; SelectionPreviewColor = Color.Red; }
    }

    public partial class ImageBind
    {
        public enum ImageInterpolationMode { Default = 0, NearestNeighbor = 1, Bilinear = 2, Bicubic = 3 }
    }

    // Draws figures with GDI+ on a Graphics: view coordinates (the world seen from the top) are mapped to pixels
    // by ViewCenter/ViewSize and the pixel size; figures push their own object matrices.
    public partial class vdRender
    {
        public enum DrawStatus { Successed = 0, Failed = 1, Cancel = 2 }
        public enum PolygonType { PoliHatch = 0, Solid = 1 }
        public enum ColorDisplay { TrueColor = 0, ByLayer = 1, Monochrome = 2 }
        public enum VdConstPerspectiveMod { Off = 0, Free = 1 }

        readonly Stack<Matrix> mMatrices = new Stack<Matrix>();
        readonly Stack<vdGdiPenStyle> mPens = new Stack<vdGdiPenStyle>();
        Matrix mObject = new Matrix();
        bool mScreenMode;

        public vdRender()
        {
            GlobalProperties = new vdRenderGlobalProperties();
            PenStyle = new vdGdiPenStyle();
            ViewCenter = new gPoint();
            ViewSize = 100;
            Width = 800;
            Height = 600;
            CurveResolution = 48;
            BkColor = Color.Black;
            IsWire2d = true;
        }

        public Graphics Graphics { get; set; }
        public Control control { get; set; }
        public vdRenderGlobalProperties GlobalProperties { get; set; }
        public ColorDisplay ColorPalette { get; set; }
        public VdConstPerspectiveMod PerspectiveMod { get; set; }
        public bool IsWire2d { get; set; }
        public double PerspectiveViewWidth { get { return ViewSize * Width / Height; } }
        public double PerspectiveViewHeight { get { return ViewSize; } }
        public Color BkColor { get; set; }
        public DrawStatus StatusDraw { get; set; }
        public int CurveResolution { get; set; }
        public bool Started { get; private set; }
        public vdGdiPenStyle PenStyle { get; private set; }
        // Centre of the view (view coordinates) and its height in drawing units.
        public gPoint ViewCenter { get; set; }
        public double ViewSize { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public double PixelSize { get { return ViewSize / Math.Max(1, Height); } }

        /// <summary>
        /// This stub always returns the identity matrix, so a view direction set through View3D
        /// never changes how figures are drawn or how picks are mapped. In the library, this matrix
        /// follows the layout's view direction.
        /// </summary>
        public Matrix World2ViewMatrix { get { return new Matrix(); } }
        public Matrix View2PixelMatrix
        {
            get
            {
                double s = 1.0 / PixelSize;
                Matrix m = new Matrix();
                m.TranslateMatrix(-ViewCenter.x, -ViewCenter.y, 0);
                m.ScaleMatrix(s, -s, 1);
                m.TranslateMatrix(Width / 2.0, Height / 2.0, 0);
                return m;
            }
        }
        public Matrix World2Pixelmatrix { get { return View2PixelMatrix * World2ViewMatrix; } }
        public Matrix CurrentMatrix { get { return World2ViewMatrix * mObject; } }

        public gPoint Pixel2View(Point p)
        {
            double ps = PixelSize;
            return new gPoint(ViewCenter.x + (p.X - Width / 2.0) * ps, ViewCenter.y - (p.Y - Height / 2.0) * ps, 0);
        }

        public void SetView(Box viewBox, int w, int h)
        {
            Width = Math.Max(1, w);
            Height = Math.Max(1, h);
            ViewCenter = new gPoint(viewBox.MidPoint);
            double ps = Math.Max(viewBox.Width / Width, viewBox.Height / Height);
            if (ps <= 0) ps = 1;
            ViewSize = ps * Height;
        }

        public bool SetScreenMode(bool on) { bool old = mScreenMode; mScreenMode = on; return old; }
        public void StartDraw(bool clear)
        {
            if (Graphics == null && control != null && control.IsHandleCreated) Graphics = control.CreateGraphics();
            Started = true;
            StatusDraw = DrawStatus.Successed;
            if (clear && Graphics != null) Graphics.Clear(BkColor);
        }
        public void EndDraw() { Started = false; }

        public void PushMatrix(Matrix m) { mMatrices.Push(mObject); mObject = mObject * (m ?? new Matrix()); }
        public void PopMatrix() { if (mMatrices.Count > 0) mObject = mMatrices.Pop(); }

        public void PushPenstyle(vdGdiPenStyle p) { mPens.Push(PenStyle); PenStyle = new vdGdiPenStyle(); PenStyle.CopyFrom(p); }
        /// <summary>
        /// The dash pattern is ignored, and every pen is drawn solid, unlike the library, which
        /// draws line types with their dashes; widths below 1 are also raised to 1 pixel.
        /// </summary>
        public void PushPenstyle(Color c, double width, DoubleArray dashes) { PushPenstyle(new vdGdiPenStyle(c, (float)Math.Max(1, width))); }
        public void PopPenstyle() { if (mPens.Count > 0) PenStyle = mPens.Pop(); }

        public virtual Color DisplayColor(Color c)
        {
            if (ColorPalette == ColorDisplay.Monochrome) return (c.ToArgb() == BkColor.ToArgb()) ? c : (BkColor.GetBrightness() > 0.5f ? Color.Black : Color.White);
            // A figure as light as a light background (or as dark as a dark one) is drawn in the opposite.
            if (c.ToArgb() == BkColor.ToArgb()) return BkColor.GetBrightness() > 0.5f ? Color.Black : Color.White;
            return c;
        }

        protected PointF ToPixel(gPoint p)
        {
            gPoint q = View2PixelMatrix.Transform(CurrentMatrix.Transform(p));
            return new PointF((float)q.x, (float)q.y);
        }
        PointF[] ToPixels(gPoints pts)
        {
            PointF[] r = new PointF[pts.Count];
            for (int i = 0; i < pts.Count; i++) r[i] = ToPixel(pts[i]);
            return r;
        }
        Pen MakePen() { return new Pen(DisplayColor(PenStyle.color), PenStyle.width); }

        public virtual void DrawLine(vdFigure fig, gPoint p1, gPoint p2)
        {
            if (Graphics == null) return;
            using (Pen pen = MakePen()) Graphics.DrawLine(pen, ToPixel(p1), ToPixel(p2));
        }
        public virtual void DrawPLine(vdFigure fig, gPoints pts)
        {
            if (Graphics == null || pts == null || pts.Count < 2) return;
            using (Pen pen = MakePen()) Graphics.DrawLines(pen, ToPixels(pts));
        }
        public virtual void DrawSolidPolygon(vdFigure fig, gPoints pts, PolygonType type)
        {
            if (Graphics == null || pts == null || pts.Count < 3) return;
            using (Brush b = new SolidBrush(DisplayColor(PenStyle.color))) Graphics.FillPolygon(b, ToPixels(pts));
        }
        // Text on its base line at the insertion point, height in drawing units, rotation in radians.
        public virtual void DrawText(vdFigure fig, string text, gPoint ins, double height, double rotation, string fontName, bool bold)
        {
            if (Graphics == null || string.IsNullOrEmpty(text)) return;
            PointF p = ToPixel(ins);
            PointF up = ToPixel(new gPoint(ins.x - height * Math.Sin(rotation), ins.y + height * Math.Cos(rotation), ins.z));
            float hPix = (float)Math.Sqrt((up.X - p.X) * (up.X - p.X) + (up.Y - p.Y) * (up.Y - p.Y));
            if (hPix < 1) return;
            double ang = Globals.RadiansToDegrees(Math.Atan2(-(up.X - p.X), -(up.Y - p.Y)));
            using (Font f = new Font(string.IsNullOrEmpty(fontName) ? "Arial" : fontName, hPix, bold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel))
            using (Brush b = new SolidBrush(DisplayColor(PenStyle.color)))
            {
                GraphicsState st = Graphics.Save();
                Graphics.TranslateTransform(p.X, p.Y);
                Graphics.RotateTransform((float)-ang);
                float ascent = hPix * f.FontFamily.GetCellAscent(f.Style) / f.FontFamily.GetEmHeight(f.Style);
                Graphics.DrawString(text, f, b, 0, -ascent, StringFormat.GenericTypographic);
                Graphics.Restore(st);
            }
        }
        // An image with its lower-left corner at ins, width/height in drawing units.
        public virtual void DrawImage(vdFigure fig, Image img, gPoint ins, double width, double height, double rotation)
        {
            if (Graphics == null || img == null) return;
            gPoint ux = new gPoint(Math.Cos(rotation), Math.Sin(rotation)), uy = new gPoint(-Math.Sin(rotation), Math.Cos(rotation));
            PointF tl = ToPixel(ins + uy * height), tr = ToPixel(ins + ux * width + uy * height), bl = ToPixel(ins);
            Graphics.DrawImage(img, new PointF[] { tl, tr, bl });
        }
    }

    public partial class RenderSelect : vdRender
    {
        public enum SelectingMode { Window = 0, Crossing = 1, WindowPolygon = 2, CrossingWindowPolygon = 3, Fence = 4, Point = 5 }
    }

    public partial class Region
    {
        public gPoints Points { get; private set; }
        public Region(gPoints pts) { Points = new gPoints(pts ?? new gPoints()); }
        public bool IsPointInside(gPoint p) { return Points.IsPointInside(p); }
    }

    public partial class TransformedFigure
    {
        public vdFigure Entity { get; set; }
        public Matrix Matrix { get; set; }
        public TransformedFigure(vdFigure fig, Matrix m) { Entity = fig; Matrix = m ?? new Matrix(); }
    }

    // A picked figure and the inserts that hold it, innermost first.
    public partial class SelectedObject
    {
        public TransformedFigure SelectedEntity { get; set; }
        public List<TransformedFigure> Owners { get; set; }
        public SelectedObject() { Owners = new List<TransformedFigure>(); }
    }

    public partial class SelectedObjectArray : List<SelectedObject> { }
}

namespace VectorDraw.Render.GDIDraw
{
    // Device contexts are a device: the stand-in hands out none (GDI+ works without one).
    public static class GDI
    {
        public static IntPtr IntCreateDC(string driver, string device, string output, IntPtr initData) { return IntPtr.Zero; }
        public static bool DeleteDC(IntPtr hdc) { return true; }
    }
}

namespace VectorDraw.WinMessages
{
    public partial class MessageManager
    {
        public struct MSG
        {
            public IntPtr hwnd;
            public int message;
            public IntPtr wParam;
            public IntPtr lParam;
        }
    }
}
