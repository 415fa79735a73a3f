/*
 * Tests, one case each, for layer listing and visibility with external references, DXF saving,
 * loading a metafile as an external reference, closing tab pages, and printing with a frozen
 * Regions layer. The static SlipDocs helpers supply the scratch file names and the rectangles the
 * tests use. Every test that writes a file deletes it in a finally block, and the print test
 * removes its pages from the static PrintedPages list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using DevExpress.XtraTab;
using ILVSLib;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using Xunit;

// Issue 9: plain slips, one test a slip, grouped by the job whose path shows them.
namespace valleNia.Tests
{
    static class SlipDocs
    {
        /// <summary>
        /// Builds a fresh path each call from a GUID in its 32-digit "N" form, so tests never share
        /// a scratch file; the file itself is not created here.
        /// </summary>
        public static string Temp(string ext) { return Path.Combine(Path.GetTempPath(), "valleNia-slip-" + Guid.NewGuid().ToString("N") + ext); }

        public static vdRect Rect(vdDocument doc, vdLayer lr, double x, double y, double w, double h)
        {
            // The rectangle is tied to the document before the document's defaults are applied,
            // then placed with its lower corner at (x, y) and sized w by h.
            vdRect r = new vdRect();
            r.SetUnRegisterDocument(doc);
            r.setDocumentDefaults();
            r.InsertionPoint = new gPoint(x, y);
            r.Width = w; r.Height = h;
            r.Layer = lr;
            // Adding to the model's entities is what makes the rectangle part of the drawing that
            // saving and printing walk.
            doc.Model.Entities.AddItem(r);
            return r;
        }
    }

    public class DocumentLayersSlips
    {
        // #3: without a main drawing each external reference's layers are listed once.
        [Fact]
        public void GetLayersListListsXrefLayersOnce()
        {
            string file = SlipDocs.Temp(".vdml");
            try
            {
                vdDocument xDoc = new vdDocument();
                xDoc.GetLayer("XA"); xDoc.GetLayer("XB");
                // The external reference is read from disk, so it must be saved before it is
                // attached.
                Assert.True(xDoc.SaveAs(file));
                vdDocument doc = new vdDocument();
                doc.GetLayer("A");
                Assert.NotNull(doc.AddExternalReference("xref", file));
                // Precondition for the case under test: the document has no main drawing.
                Assert.Null(doc.MainDrawing());
                var layers = new List<vdLayer>();
                doc.GetLayersList(layers);
                // Expected count is the document's own layers plus the reference's layers, so any
                // layer listed twice would raise the total.
                Assert.Equal(doc.Layers.Count + doc.ExternalReferences[0].Layers.Count, layers.Count);
                // XB exists only in the reference, so it must appear exactly once.
                Assert.Single(layers, l => l.Name == "XB");
            }
            finally { File.Delete(file); }
        }

        // #9: a sheet without main drawing keeps its measurement layers as they are when asked to skip them;
        // so does its xref, whose layers go once each through the caller's function (issue 12.5).
        [Fact]
        public void SetLayersVisibilitySkipsMeasurementLayersWithoutMainDrawing()
        {
            vdDocument doc = new vdDocument();
            vdLayer shown = doc.GetLayer("Shown"), hidden = doc.GetLayer("Hidden"), msrmnt = doc.GetLayer("M1");
            // The MSRMNTGID extended property is what marks M1 as a measurement layer.
            msrmnt.SetXProp("MSRMNTGID", Guid.NewGuid().ToString());
            // Only "Shown" is asked to stay visible, so Hidden is frozen while M1 is passed over.
            doc.SetLayersVisibility("Shown", skipMsrmntLayers: true);
            Assert.False(shown.IsFrozen());
            Assert.True(hidden.IsFrozen());
            Assert.False(msrmnt.IsFrozen());
            string file = SlipDocs.Temp(".vdml");
            try
            {
                vdDocument x = new vdDocument();
                x.GetLayer("XA"); x.GetLayer("XM").SetXProp("MSRMNTGID", Guid.NewGuid().ToString());
                Assert.True(x.SaveAs(file));
                doc.AddExternalReference("xref", file);
                var seen = new List<string>();
                // The callback records name plus flag, so XA shown becomes "XATrue"; it must be
                // recorded exactly once.
                doc.SetLayersVisibility("XA", setLrVisFunc: (lr, show) => seen.Add(lr.Name + show), skipMsrmntLayers: true);
                Assert.Single(seen, "XATrue");
                // The reference's measurement layer XM must stay unfrozen.
                Assert.False(doc.ExternalReferences[0].Layers.FindName("XM").IsFrozen());
            }
            finally { File.Delete(file); }
        }
    }

    public class OpenDrawingFilesSlips
    {
        // #4: a good DXF save counts as saved; a metafile that opens (as an xref) counts as opened.
        [Fact]
        public void SaveAsExAndMetafileLoadReportSuccess()
        {
            string dxf = SlipDocs.Temp(".dxf"), emf = SlipDocs.Temp(".emf");
            try
            {
                vdDocument doc = new vdDocument();
                SlipDocs.Rect(doc, doc.GetLayer("Walls"), 0, 0, 40, 20);
                doc.SaveAsEx(dxf);
                // A successful save sets the document's file name to the DXF path.
                Assert.Equal(dxf, doc.FileName);
                // DXF is text, so the layer name can be found in the file.
                Assert.Contains("Walls", File.ReadAllText(dxf));
                // Under Mono metafiles can't be recorded (SaveAsEx's EMF branch): a hand-made EMF (header and EOF).
                using (var w = new BinaryWriter(File.Create(emf)))
                    foreach (int v in new[] { 1, 88, 0, 0, 49, 29, 0, 0, 1300, 770, 0x464D4520, 0x10000, 108, 2, 1, 0, 0, 0, 1024, 768, 320, 240, 14, 20, 0, 16, 20 }) w.Write(v);
                vdDocument host = new vdDocument();
                vdBlock xref = host.AddExternalReference("emf", emf);
                Assert.NotNull(xref.ExternalReference);
                // The loaded metafile appears as a single image entity at the start of the
                // reference's model.
                Assert.IsType<vdImage>(xref.ExternalReference.Model.Entities[0]);
            }
            finally { File.Delete(dxf); File.Delete(emf); }
        }
    }

    public class ViewsContainerSlips
    {
        // #7: closing a page before the selected one keeps the selection on that page.
        [Fact]
        public void ClosingAnEarlierPageKeepsTheSelection()
        {
            using (var tab = new toXtraTab())
            {
                // Three pages, frm0 to frm2, each hosting a new user control.
                XtraTabPage[] p = Enumerable.Range(0, 3).Select(i => tab.AddUserControl(new ilUserControl(), "frm" + i)).ToArray();
                tab.SelectedTabPage = p[1];
                // Closing p[0], which lies before the selected p[1], must leave two pages with
                // p[1] still selected.
                tab.CloseForm(p[0]);
                Assert.Equal(2, tab.TabPages.Count);
                Assert.Same(p[1], tab.SelectedTabPage);
            }
        }
    }

    public class PrintingSlips
    {
        // #8: a frozen Regions layer stays frozen; its rectangles set the pages but their frames don't print.
        [Fact]
        public void PrintKeepsRegionsFrozenAndUnprinted()
        {
            vdDocument doc = new vdDocument();
            vdLayer regions = doc.GetLayer(SpecialLayers.Regions);
            SlipDocs.Rect(doc, regions, 0, 0, 100, 100);
            SlipDocs.Rect(doc, regions, 40, 40, 20, 20);
            regions.SetFrozen(true);
            vdPrint printer = new vdPrint { PaperSize = new Size(200, 200) };
            // The printer is attached to the document whose Regions rectangles set the pages.
            printer.SetUnRegisterDocument(doc);
            try
            {
                doc.Print(printer);
                Assert.True(regions.IsFrozen());
                // One page for each of the two Regions rectangles.
                Assert.Equal(2, printer.Pages.Count);
                // Every pixel must be white, so the rectangles' frames did not print.
                foreach (Bitmap page in printer.Pages)
                    for (int x = 0; x < page.Width; x++)
                        for (int y = 0; y < page.Height; y++)
                            Assert.Equal(Color.White.ToArgb(), page.GetPixel(x, y).ToArgb());
            }
            finally { vdPrint.PrintedPages.RemoveAll(printer.Pages.Contains); }
        }
    }
}
