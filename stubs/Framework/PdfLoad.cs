// Stand-in for the maker's PdfLoad library: plain working replacement, written from src/'s callers.
// Page count and page sizes come from the NuGet package PdfPig; a page is "rendered" as a blank
// white image of the page's size at the asked resolution and put in the document as a vdImage.
using System;
using System.Drawing;
using System.IO;
using UglyToad.PdfPig;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

public static class PdfLoad
{
    public const int DefaultDpi = 200;

    // Number of pages of the file; a missing or unreadable file throws.
    public static int PagesNo(string pdfName)
    {
        using (PdfDocument pdf = PdfDocument.Open(pdfName))
        {
            return pdf.NumberOfPages;
        }
    }

    // Checks the file opens and returns the resolution (dots per inch) its pages are rendered at.
    public static int PreparePdfPages(string pdfName, int dpi)
    {
        PagesNo(pdfName);
        return (dpi > 0) ? dpi : DefaultDpi;
    }

    // Loads page pageNo (1-based; 0 means the first) into the document's model as one image of
    // the page's size, one drawing unit per pixel.
    public static void PdfLoadPage(vdDocument doc, string pdfName, int dpi, int pageNo)
    {
        if (dpi <= 0) dpi = DefaultDpi;
        double wPt, hPt;
        using (PdfDocument pdf = PdfDocument.Open(pdfName))
        {
            if (pageNo <= 0) pageNo = 1;
            if (pageNo > pdf.NumberOfPages)
                throw new ArgumentOutOfRangeException("pageNo", string.Format("Page {0} does not exist in {1} ({2} pages)", pageNo, pdfName, pdf.NumberOfPages));
            var page = pdf.GetPage(pageNo);
            wPt = page.Width;
            hPt = page.Height;
        }
        int w = Math.Max(1, (int)Math.Round(wPt / 72.0 * dpi));
        int h = Math.Max(1, (int)Math.Round(hPt / 72.0 * dpi));
        byte[] bytes;
        using (Bitmap bmp = new Bitmap(w, h))
        {
            using (Graphics g = Graphics.FromImage(bmp)) g.Clear(Color.White);
            bmp.SetResolution(dpi, dpi);
            using (MemoryStream ms = new MemoryStream())
            {
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                bytes = ms.ToArray();
            }
        }
        doc.ClearAll();
        doc.EnsureDefaults();
        vdImageDef def = new vdImageDef();
        def.SetUnRegisterDocument(doc);
        def.setDocumentDefaults();
        def.Name = Path.GetFileNameWithoutExtension(pdfName) + "_page" + pageNo;
        def.InternalSetBytes(new ByteArray(bytes));
        doc.Images.AddItem(def);
        vdImage img = new vdImage(doc, def, new gPoint(0, 0, 0), w, 0);
        doc.Model.Entities.AddItem(img);
        doc.FileName = pdfName;
        doc.ZoomExtents();
    }
}
