using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using ILStandardLIB;
using ILVSLib;
using VectorDraw.Geometry;
using VectorDraw.Professional.Components;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using Xunit;

namespace valleNia.Tests
{
    // J18, J19, J21, J23: drawing files, documents in rows, blocks/inserts/xrefs, images and printing.
    public class DocumentFilesTests : IDisposable
    {
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "vn-files-" + Guid.NewGuid().ToString("N"));
        public DocumentFilesTests() { Directory.CreateDirectory(m_Dir); }
        public void Dispose() { try { Directory.Delete(m_Dir, true); } catch (IOException) { } }
        string F(string name) { return Path.Combine(m_Dir, name); }

        internal static vdDocument NewDoc() { return new vdDocumentComponent().Document; }
        internal static vdLine Line(vdDocument d, double x1, double y1, double x2, double y2, vdLayer lr = null)
        {
            var l = new vdLine(d, new gPoint(x1, y1), new gPoint(x2, y2));
            if (lr != null) l.Layer = lr;
            d.Model.Entities.AddItem(l);
            return l;
        }
        static void Box(Box b, double l, double bo, double r, double t)
        {
            Assert.Equal(l, b.Left, 6); Assert.Equal(bo, b.Bottom, 6); Assert.Equal(r, b.Right, 6); Assert.Equal(t, b.Top, 6);
        }
        string Png(string name, int w, int h, Color c)
        {
            using (var bmp = new Bitmap(w, h))
            {
                using (var g = Graphics.FromImage(bmp)) g.Clear(c);
                bmp.Save(F(name), System.Drawing.Imaging.ImageFormat.Png);
            }
            return F(name);
        }

        // ---- J18 open drawing files

        [Fact]
        public void LoadDocumentReadsDxfThawsLayer0AndRestoresOpenFlags()
        {
            // layer 0 frozen (70=1) in the file; a line on layer WALLS (red)
            File.WriteAllText(F("a.dxf"), string.Join("\n", "0", "SECTION", "2", "TABLES", "0", "TABLE", "2", "LAYER",
                "0", "LAYER", "2", "0", "62", "7", "70", "1", "0", "LAYER", "2", "WALLS", "62", "1", "70", "0", "0", "ENDTAB", "0", "ENDSEC",
                "0", "SECTION", "2", "ENTITIES", "0", "LINE", "8", "WALLS", "10", "1", "20", "2", "30", "0", "11", "31", "21", "42", "31", "0",
                "0", "ENDSEC", "0", "EOF"));
            vdDocument doc = NewDoc();
            var other = doc.Layers.Add("OTHER");
            doc.ActiveLayer = other;
            vdDocument rlt = valleNiaExt.LoadDocument(doc, F("a.dxf"), 0);
            Assert.Same(doc, rlt);
            Assert.Equal(vdDocument.OpenFlagsEnum.None, doc.Openflags);
            Assert.False(doc.FreezeActions);
            Assert.Null(doc.Layers.FindName("OTHER"));
            Assert.False(doc.Layers[0].IsFrozen());
            Assert.Same(doc.Layers[0], doc.ActiveLayer);
            var ln = Assert.IsType<vdLine>(Assert.Single(doc.Model.Entities));
            Assert.Equal("WALLS", ln.Layer.Name);
            Assert.Equal(Color.Red.ToArgb(), ln.Layer.PenColor.SystemColor.ToArgb());
            Assert.Equal(50, ln.Length(), 9);
        }

        [Fact]
        public void LoadDocumentOpensAnImageEmbeddedAtItsPixelSize()
        {
            vdDocument doc = valleNiaExt.LoadDocument(null, Png("p.png", 40, 25, Color.Blue), 0);
            var img = Assert.IsType<vdImage>(Assert.Single(doc.Model.Entities));
            Assert.True(img.ImageDefinition.IsEmbedded);
            Assert.Equal(40, img.Width, 9);
            Assert.Equal(25, img.Height, 9);
            Assert.Equal(Color.Blue.ToArgb(), ((Bitmap)img.ImageDefinition.Image.Image).GetPixel(3, 3).ToArgb());
            Assert.Same(doc.Layers[0], doc.ActiveLayer);
        }

        string Pdf()
        {
            var b = new UglyToad.PdfPig.Writer.PdfDocumentBuilder();
            b.AddPage(144, 72);
            b.AddPage(216, 360);
            File.WriteAllBytes(F("d.pdf"), b.Build());
            return F("d.pdf");
        }

        [Fact]
        public void LoadDocumentOpensTheAskedPdfPageAtTheAskedResolution()
        {
            string pdf = Pdf();
            Assert.Equal(2, valleNiaExt.PagesInPDF(pdf));
            vdDocument doc = valleNiaExt.LoadDocument(null, pdf, 2, 100);
            var img = Assert.IsType<vdImage>(Assert.Single(doc.Model.Entities));
            // 216 x 360 points at 100 dpi: 300 x 500 pixels, one unit a pixel
            Assert.Equal(300, img.Width, 9);
            Assert.Equal(500, img.Height, 9);
            // a page past the end: the page loader's message follows "ErrorOpeningDrawing"
            var ex = Assert.ThrowsAny<Exception>(() => valleNiaExt.LoadDocument(null, pdf, 3, 100));
            Assert.StartsWith(ilStandardLIB.RsrcMngr.GetStrRsrc("ErrorOpeningDrawing") + " " + pdf, ex.Message);
            Assert.Contains("Page 3", ex.Message);
        }

        [Fact]
        public void SaveAsExWritesVdmlAndVdclThatLoadDocumentReadsBack()
        {
            vdDocument doc = NewDoc();
            Line(doc, 0, 0, 3, 4, doc.Layers.Add("L1"));
            doc.SaveAsEx(F("a.vdml"));
            doc.SaveAsEx(F("a.vdcl"));
            Assert.Contains("<Begin", File.ReadAllText(F("a.vdml")));
            byte[] cl = File.ReadAllBytes(F("a.vdcl"));
            Assert.Equal(new byte[] { 0x1f, 0x8b }, cl.Take(2).ToArray());
            foreach (string f in new[] { "a.vdml", "a.vdcl" })
            {
                vdDocument back = valleNiaExt.LoadDocument(null, F(f), 0);
                var ln = Assert.IsType<vdLine>(Assert.Single(back.Model.Entities));
                Assert.Equal("L1", ln.Layer.Name);
                Assert.Equal(5, ln.Length(), 9);
            }
        }

        [Fact]
        public void UnknownOrBrokenFilesThrowErrorOpeningDrawing()
        {
            string err = ilStandardLIB.RsrcMngr.GetStrRsrc("ErrorOpeningDrawing");
            File.WriteAllText(F("x.xyz"), "nothing");
            File.WriteAllText(F("bad.dxf"), "zero\nSECTION\n");
            File.WriteAllText(F("bad.vdml"), "<NotBegin/>");
            foreach (string f in new[] { "x.xyz", "bad.dxf", "bad.vdml", "missing.vdcl" })
            {
                vdDocument doc = NewDoc();
                var ex = Assert.Throws<ilException>(() => valleNiaExt.LoadDocument(doc, F(f), 0));
                Assert.StartsWith(err + " " + F(f), ex.Message);
                Assert.Equal(vdDocument.OpenFlagsEnum.None, doc.Openflags);
            }
        }

        [Fact]
        public void DwgIsRefusedWithoutLicenceAndTheDocumentIsRestored()
        {
            File.WriteAllBytes(F("a.dwg"), new byte[] { 1, 2, 3 });
            vdDocument doc = NewDoc();
            doc.SupportPath = "/support";
            Assert.False(valleNiaExt.OpenDwg(doc, F("a.dwg")));
            Assert.Null(vdDocumentExt.dwgLoad(F("a.dwg")));
            var ex = Assert.Throws<ilException>(() => valleNiaExt.LoadDocument(doc, F("a.dwg"), 0));
            Assert.Contains("not available", ex.Message);
            Assert.Equal("/support", doc.SupportPath);
            Assert.True(doc.UndoHistory.Enable);
            Assert.False(doc.FreezeActions);
        }

        [Fact]
        public void GetFileTypeSortsImagesPdfAndVectorFiles()
        {
            Assert.Equal(DrawingFilesTypes.None, valleNiaExt.GetFileType(""));
            Assert.Equal(DrawingFilesTypes.None, valleNiaExt.GetFileType("noext"));
            Assert.Equal(DrawingFilesTypes.Image, valleNiaExt.GetFileType("a.TIF"));
            Assert.Equal(DrawingFilesTypes.PDF, valleNiaExt.GetFileType("a.pdf"));
            Assert.Equal(DrawingFilesTypes.Vector, valleNiaExt.GetFileType("a.vdcl"));
            Assert.Equal(DrawingFilesTypes.None, valleNiaExt.GetFileType("a.doc"));
            Assert.True(valleNiaExt.FileIsDWF("a.DWF"));
            Assert.False(valleNiaExt.FileIsDWF("a.dwg"));
            Assert.False(valleNiaExt.FileIsImage(""));
        }

        [Fact]
        public void AdjustDrawingPropsAppliesTheRomanStaHeightOnceAndDeletesTheFile()
        {
            string ops = ilStandardLIB.ApplicationFolder + "\\AdjustOperations.txt";
            vdDocument doc = NewDoc();
            doc.TextStyles.Add("RomanSTA").Height = 1;
            try
            {
                File.WriteAllText(ops, "TextStyles.RomanSTA.Height=0.35\nTextStyles.RomanSTA.Height=9");
                doc.AdjustDrawingProps();
                Assert.Equal(0.35, doc.TextStyles.FindName("RomanSTA").Height, 9);
                Assert.False(File.Exists(ops));
                // without the file nothing changes
                doc.TextStyles.FindName("RomanSTA").Height = 2;
                doc.AdjustDrawingProps();
                Assert.Equal(2, doc.TextStyles.FindName("RomanSTA").Height, 9);
            }
            finally { File.Delete(ops); }
        }

        // ---- J19 documents in database rows

        static DataTable DrawingsTable()
        {
            var dt = new DataTable("alcPMDrawings");
            dt.Columns.Add("DRNGGID", typeof(string));
            dt.Columns.Add("DRNGOriginalPath", typeof(string));
            dt.Columns.Add("DRNGDoc", typeof(byte[]));
            dt.Columns.Add("OtherDoc", typeof(byte[]));
            dt.Rows.Add(Guid.NewGuid().ToString(), "", null, null);
            return dt;
        }

        [Fact]
        public void DocumentRoundTripsThroughARowBlob()
        {
            vdDocument doc = NewDoc();
            vdLayer lr = doc.Layers.Add("M1");
            lr.SetXProp("MSRMNTGID", "g-1");
            vdLine ln = Line(doc, 1, 1, 11, 1, lr);
            ln.SetXProp("AlcId", "a-1");
            var co = new vdcoLine();
            co.SetUnRegisterDocument(doc);
            co.setDocumentDefaults();
            co.StartPoint = new gPoint(0, 0);
            co.EndPoint = new gPoint(0, 10);
            co.LinesDistance = "0.5,-0.25";
            doc.Model.Entities.AddItem(co);
            DataRow dr = DrawingsTable().Rows[0];
            vdDocumentExt.DocToDataRow(doc, dr);
            Assert.Equal(vdFileProperties.FilePermissionsEnum.ReadOnly, doc.FileProperties.FilePermissions);
            vdDocument back = vdDocumentExt.DocFromDataRow(dr);
            Assert.Equal(vdFileProperties.FilePermissionsEnum.ReadOnly, back.FileProperties.FilePermissions);
            Assert.Equal("g-1", back.Layers.FindName("M1").MeasurementGID());
            Assert.Equal(2, back.Model.Entities.Count);
            var bl = Assert.IsType<vdLine>(back.Model.Entities[0]);
            Assert.Equal("a-1", bl.GetXPropStr("AlcId"));
            Assert.Same(back.Layers.FindName("M1"), bl.Layer);
            var bc = Assert.IsType<vdcoLine>(back.Model.Entities[1]);
            Assert.Equal("0.5,-0.25", bc.LinesDistance);
            Box(bc.BoundingBox, co.BoundingBox.Left, co.BoundingBox.Bottom, co.BoundingBox.Right, co.BoundingBox.Top);
            Assert.Equal(0.75, bc.BoundingBox.Width, 6);
        }

        [Fact]
        public void DocFromDataRowLoadsANamedFieldIntoAGivenDocument()
        {
            vdDocument doc = NewDoc();
            vdBlock mark = doc.Blocks.Add("MARK");
            mark.Entities.AddItem(new vdLine(doc, new gPoint(0, 0), new gPoint(1, 0)) { PenColor = new vdColor(Color.Green) });
            mark.SetXProp("Block4Mark", "1");
            DataTable dt = DrawingsTable();
            DataRow dr = dt.Rows[0];
            vdDocumentExt.DocToDataRow(doc, dr, "OtherDoc");
            Assert.Equal(DBNull.Value, dr["DRNGDoc"]);
            dr["DRNGOriginalPath"] = "/orig/dir/a.dwg";
            vdDocument target = NewDoc();
            target.SupportPath = "/s";
            Line(target, 0, 0, 1, 1);
            new Drawings(null, Guid.Empty).DocFromDataRow(dr, target, dr["DRNGGID"].ToString(), "OtherDoc");
            Assert.Empty(target.Model.Entities);
            Assert.Equal("/s", target.SupportPath);
            // the mark block's figures take the insert's colour
            Assert.True(target.Blocks.FindName("MARK").Entities[0].PenColor.ByBlock);
        }

        [Fact]
        public void BadBlobsThrow()
        {
            DataRow dr = DrawingsTable().Rows[0];
            Assert.Throws<ilSNHException>(() => vdDocumentExt.DocFromDataRow(dr));
            dr["DRNGDoc"] = new byte[] { 1, 2, 3, 4 };
            var ex = Assert.Throws<ilException>(() => new Drawings(null, Guid.Empty).DocFromDataRow(dr));
            Assert.StartsWith(ilStandardLIB.RsrcMngr.GetStrRsrc("DocCannotBeLoaded") + "\r\nLoadFromMemory", ex.Message);
        }

        [Fact]
        public void DrawingsStoreAndReadTheDocumentInTheDatastore()
        {
            string file = F("ds.db");
            Program.OpenDatastore(file);
            var ds = new ILVSLib.Datastores.Datastore(file);
            Guid proj = Guid.NewGuid(), drng = Guid.NewGuid();
            ds.Execute("Insert Into alcPMDrawings (DRNGProjGID, DRNGGID) Values (@p0, @p1)", proj.ToString(), drng.ToString());
            var drawings = new Drawings(ds, proj);
            vdDocument doc = NewDoc();
            Line(doc, 0, 0, 6, 8);
            drawings.DocToDB(drng, doc);
            DataTable dt = ds.CreateAndLoadDatatable("alcPMDrawings", "Select * From alcPMDrawings Where DRNGGID = @p0", drng.ToString());
            vdDocument back = drawings.DocFromDataRow(dt.Rows[0]);
            Assert.Equal(10, ((vdLine)Assert.Single(back.Model.Entities)).Length(), 9);
        }
    }
}
