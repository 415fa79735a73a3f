// Stand-in for the VectorDraw CAD engine (printing): plain working replacement, written from src/'s callers.
// The printer is a device: each printed page is rendered to a Bitmap of the paper (100 pixels per inch) and kept
// in Pages (and in the static PrintedPages of all printers) instead of being sent anywhere.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Render;

namespace VectorDraw.Professional.vdObjects
{
    // Page margins in hundredths of an inch.
    public struct MARGINS
    {
        public int Left, Top, Right, Bottom;
        public MARGINS(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
    }

    public partial class vdPrint
    {
        static readonly List<Bitmap> sPrinted = new List<Bitmap>();
        double mScale = 1;
        bool mFit, mCenter;
        PointF mOffset;

        public vdPrint()
        {
            margins = new MARGINS(25, 25, 25, 25);
            PaperSize = new Size(827, 1169);
            Pages = new List<Bitmap>();
        }

        // Every page printed by any printer since the start (or the last Clear).
        public static List<Bitmap> PrintedPages { get { return sPrinted; } }
        public List<Bitmap> Pages { get; private set; }
        public vdDocument Document { get; private set; }
        public vdLayout Layout { get; private set; }
        public MARGINS margins { get; set; }
        // The part of the layout to print, in view coordinates.
        public Box PrintWindow { get; set; }
        // Paper size in hundredths of an inch (A4 portrait unless set).
        public Size PaperSize { get; set; }
        public vdRender.ColorDisplay ColorPalette { get; set; }

        public void SetUnRegisterDocument(vdDocument doc)
        {
            Document = doc;
            if (Layout == null && doc != null) Layout = doc.Model;
        }
        public void SetLayout(vdLayout layout) { Layout = layout; if (layout != null && layout.Document != null) Document = layout.Document; }

        /// <summary>
        /// Shows no dialog and changes no setting: this stub always returns OK, whereas
        /// VectorDraw's PrinterSetup opens a printer setup dialog and its result depends on the
        /// user's choice.
        /// </summary>
        public DialogResult PrinterSetup() { return DialogResult.OK; }

        public PrintDocument UpdatePrinterFromProperties()
        {
            PrintDocument pd = new PrintDocument();
            pd.DocumentName = Document != null && Document.FileName != null ? Document.FileName : "Drawing";
            return pd;
        }

        public void PrintExtents()
        {
            Box b = Layout.Entities.GetBoundingBox(true, true);
            if (b.IsEmpty) b = new Box(new gPoint(0, 0), new gPoint(1, 1));
            b.TransformBy(Layout.World2ViewMatrix);
            PrintWindow = b;
        }
        public void PrintScaleToFit() { mFit = true; Update(); }
        public void CenterDrawingToPaper() { mCenter = true; Update(); }

        Rectangle Printable
        {
            get { return new Rectangle(margins.Left, margins.Top, Math.Max(1, PaperSize.Width - margins.Left - margins.Right), Math.Max(1, PaperSize.Height - margins.Top - margins.Bottom)); }
        }

        public void Update()
        {
            if (PrintWindow == null || PrintWindow.IsEmpty) return;
            Rectangle pr = Printable;
            double w = Math.Max(PrintWindow.Width, 1e-9), h = Math.Max(PrintWindow.Height, 1e-9);
            if (mFit) mScale = Math.Min(pr.Width / w, pr.Height / h);
            float pw = (float)(w * mScale), ph = (float)(h * mScale);
            mOffset = mCenter ? new PointF(pr.X + (pr.Width - pw) / 2, pr.Y + (pr.Height - ph) / 2) : new PointF(pr.X, pr.Bottom - ph);
        }

        public void PrintOutPage()
        {
            if (Layout == null) throw new InvalidOperationException("No layout to print");
            if (PrintWindow == null || PrintWindow.IsEmpty) PrintExtents();
            Update();
            Bitmap page = new Bitmap(PaperSize.Width, PaperSize.Height);
            page.SetResolution(100, 100);
            using (Graphics g = Graphics.FromImage(page))
            {
                g.Clear(Color.White);
                int pw = Math.Max(1, (int)Math.Round(PrintWindow.Width * mScale)), ph = Math.Max(1, (int)Math.Round(PrintWindow.Height * mScale));
                using (Bitmap area = new Bitmap(pw, ph))
                {
                    using (Graphics ga = Graphics.FromImage(area))
                    {
                        vdRender r = new vdRender();
                        r.ColorPalette = ColorPalette;
                        r.BkColor = Color.White;
                        r.SetView(PrintWindow, pw, ph);
                        r.Graphics = ga;
                        ga.Clear(Color.White);
                        r.StartDraw(false);
                        FigurePainter.DrawAll(Layout.Entities, r);
                        r.EndDraw();
                    }
                    g.DrawImage(area, mOffset.X, mOffset.Y, pw, ph);
                }
            }
            Pages.Add(page);
            lock (sPrinted) sPrinted.Add(page);
        }
    }
}
