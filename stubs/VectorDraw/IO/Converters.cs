// Stand-in for the VectorDraw CAD engine's converters (OpenVDF metafiles and previews; vdxFcnv DWG/DGN/DWF; vdIFC): plain working replacement, written from src/'s callers.
// Metafiles open as one image; DWG/DGN/DWF and IFC have no converter here: they refuse with a message.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace OpenVDF
{
    public static class ConversionUtilities
    {
        // Opens a .wmf/.emf file as one embedded image (its pixel size in drawing units).
        public static bool OpenMetafile(string fileName, vdDocument doc)
        {
            byte[] png;
            try
            {
                using (Metafile mf = new Metafile(fileName))
                {
                    int w = Math.Max(1, mf.Width), h = Math.Max(1, mf.Height);
                    using (Bitmap bmp = new Bitmap(w, h))
                    {
                        using (Graphics g = Graphics.FromImage(bmp))
                        {
                            g.Clear(Color.White);
                            g.DrawImage(mf, 0, 0, w, h);
                        }
                        using (MemoryStream ms = new MemoryStream())
                        {
                            bmp.Save(ms, ImageFormat.Png);
                            png = ms.ToArray();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                doc.RaiseGenericError("OpenMetafile", ex.Message);
                return false;
            }
            doc.ClearAll();
            doc.AddImage(png, fileName);
            doc.FileName = fileName;
            doc.ZoomExtents();
            return true;
        }

        // A small picture of a drawing or image file; null when the file cannot be opened.
        public static Image OpenVdf_FilePreview(string fileName)
        {
            vdDocument doc = new vdDocument();
            string ext = Path.GetExtension(fileName).ToLowerInvariant();
            bool ok = (ext == ".wmf" || ext == ".emf") ? OpenMetafile(fileName, doc) : doc.Open(fileName);
            if (!ok) return null;
            Box b = doc.Model.Entities.GetBoundingBox(true, true);
            if (b.IsEmpty) return null;
            Bitmap bmp = new Bitmap(200, 150);
            using (Graphics g = Graphics.FromImage(bmp)) doc.Model.RenderToGraphics(g, b, bmp.Width, bmp.Height);
            return bmp;
        }
    }
}

namespace vdxFcnv
{
    // DWG, DGN and DWF need the licensed converter, which this build does not have: every call refuses.
    public static class ConversionUtilities
    {
        public const string NotAvailable = "DWG/DGN/DWF conversion is not available in this version";

        public static bool OpenDwg(vdDocument doc, string fileName)
        {
            if (doc != null) doc.RaiseGenericError("OpenDwg", NotAvailable + ": " + fileName);
            return false;
        }
        public static bool SaveDwg(vdDocument doc, string fileName)
        {
            if (doc != null) doc.RaiseGenericError("SaveDwg", NotAvailable + ": " + fileName);
            return false;
        }
        public static bool ExportSVG_DWF(string fileName, vdDocument doc, object options)
        {
            if (doc != null) doc.RaiseGenericError("ExportSVG_DWF", NotAvailable + ": " + fileName);
            return false;
        }
    }
}

namespace vdIFC
{
    public partial class vdIFCDocument : vdFigure { }

    // IFC import: recognises the extensions and refuses to load (no IFC reader in this build).
    public partial class vdIFCComponent
    {
        public static string DefaultOpenDialogFilter { get { return "IFC files (*.ifc;*.ifczip;*.ifcxml)|*.ifc;*.ifczip;*.ifcxml|"; } }

        public static bool IsIFCExtension(string fileNameOrExtension)
        {
            string e = (fileNameOrExtension ?? "").ToLowerInvariant();
            return e.EndsWith(".ifc") || e.EndsWith(".ifczip") || e.EndsWith(".ifcxml");
        }

        public string LastError { get; private set; }

        public vdIFCDocument Open(string fileName)
        {
            LastError = "IFC files cannot be opened in this version: " + fileName;
            return null;
        }
    }
}
