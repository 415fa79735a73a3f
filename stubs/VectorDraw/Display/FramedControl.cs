// Stand-in for the VectorDraw CAD engine (vdControls: the framed drawing control; the document component): plain working replacement, written from src/'s callers.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Render;

namespace vdControls
{
    // The drawing surface: paints the active document's active layout; the wheel zooms about the mouse.
    public class vdScrollableControl : UserControl
    {
        vdDocument mDoc;

        public vdScrollableControl()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
            ActiveDocument = new vdDocument();
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public vdDocument ActiveDocument
        {
            get { return mDoc; }
            set
            {
                if (mDoc != null && mDoc.ActiveLayOut.Render.control == this) mDoc.ActiveLayOut.Render.control = null;
                mDoc = value;
                if (mDoc != null) Attach();
                Invalidate();
            }
        }

        public event EventHandler MouseLocationChanged;

        void Attach()
        {
            vdRender r = mDoc.ActiveLayOut.Render;
            r.control = this;
            r.Width = Math.Max(1, ClientSize.Width);
            r.Height = Math.Max(1, ClientSize.Height);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (mDoc != null) Attach();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (mDoc == null) return;
            Attach();
            vdRender r = mDoc.ActiveLayOut.Render;
            r.BkColor = mDoc.Palette.Background;
            r.Graphics = e.Graphics;
            e.Graphics.Clear(r.BkColor);
            r.StartDraw(false);
            FigurePainter.DrawAll(mDoc.ActiveLayOut.Entities, r);
            r.EndDraw();
            r.Graphics = null;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (mDoc == null) return;
            vdRender r = mDoc.ActiveLayOut.Render;
            mDoc.ActiveLayOut.OverAllActiveAction.MouseLocation = mDoc.World2ViewMatrix.GetInvertion().Transform(r.Pixel2View(e.Location));
            if (MouseLocationChanged != null) MouseLocationChanged(this, EventArgs.Empty);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (mDoc == null) return;
            vdRender r = mDoc.ActiveLayOut.Render;
            gPoint before = r.Pixel2View(e.Location);
            double f = e.Delta > 0 ? 0.8 : 1.25;
            mDoc.ViewSize = mDoc.ViewSize * f;
            gPoint after = r.Pixel2View(e.Location);
            mDoc.ViewCenter = new gPoint(mDoc.ViewCenter.x + before.x - after.x, mDoc.ViewCenter.y + before.y - after.y);
            Invalidate();
        }
    }

    // The framed control: the drawing surface with a status bar (mouse coordinates).
    public class vdFramedControl : UserControl
    {
        public enum LayoutStyle { ToolBar = 0, VScrollBar = 1, HScrollBar = 2, StatusBar = 3, Navigator = 4, PropertyGrid = 5, CommandLine = 6, LayoutTab = 7 }

        readonly vdScrollableControl mBase = new vdScrollableControl();
        readonly Label mStatus = new Label();

        public vdFramedControl()
        {
            mBase.Dock = DockStyle.Fill;
            mStatus.Dock = DockStyle.Bottom;
            mStatus.Height = 18;
            mBase.MouseLocationChanged += (s, e) =>
            {
                gPoint p = ActiveDocument.ActiveLayOut.OverAllActiveAction.MouseLocation;
                if (p == null) return;
                if (DisplayPolarCoord) mStatus.Text = string.Format("{0:0.####} < {1:0.##}", Math.Sqrt(p.x * p.x + p.y * p.y), Globals.RadiansToDegrees(Math.Atan2(p.y, p.x)));
                else mStatus.Text = string.Format("{0:0.####}, {1:0.####}", p.x, p.y);
            };
            Controls.Add(mBase);
            Controls.Add(mStatus);
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public vdScrollableControl BaseControl { get { return mBase; } }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public vdDocument ActiveDocument { get { return mBase.ActiveDocument; } }
        public bool DisplayPolarCoord { get; set; }
        /// <summary>
        /// HistoryLines and PropertyGridWidth are only stored in this stub; nothing in this frame
        /// reads them, unlike the library, where they shape parts of the frame that this stub does
        /// not build.
        /// </summary>
        public int HistoryLines { get; set; }
        public uint PropertyGridWidth { get; set; }

        // Shows or hides a part of the frame (the frame has only a status bar).
        public void SetLayoutStyle(LayoutStyle style, bool visible)
        {
            if (style == LayoutStyle.StatusBar) mStatus.Visible = visible;
        }
    }
}

namespace VectorDraw.Professional.Components
{
    public class vdDocumentComponent : Component
    {
        public vdDocumentComponent() { Document = new vdDocument(); }
        public vdDocument Document { get; private set; }
    }
}
