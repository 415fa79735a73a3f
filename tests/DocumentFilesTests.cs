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

        // The user of the file dialog: types the name into the open dialog and presses its Open/Save button.
        static T WithDialogAnswer<T>(string fileName, Func<T> call)
        {
            const System.Reflection.BindingFlags nf = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            int ticks = 0;
            timer.Tick += (s, e) =>
            {
                // a dialog that does not take the answer is closed rather than left waiting
                var forms = System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToArray();
                if (++ticks > 50) foreach (var f in forms) f.Close();
                var form = forms.LastOrDefault(f => f.GetType().Name == "DialogForm");
                if (form == null) return;
                object dlg = form.GetType().GetField("owner", nf).GetValue(form);
                ((System.Windows.Forms.Control)typeof(System.Windows.Forms.FileDialog).GetField("fileNameComboBox", nf).GetValue(dlg)).Text = fileName;
                ((System.Windows.Forms.Button)typeof(System.Windows.Forms.FileDialog).GetField("openSaveButton", nf).GetValue(dlg)).PerformClick();
            };
            timer.Start();
            try { return call(); }
            finally { timer.Dispose(); }
        }

        [Fact]
        public void GetDocNameReturnsTheChosenFileRemembersItAndRefusesDwg()
        {
            string before = ilAppSettings.AppSettings.LoadDrawingInitialDirectory;
            File.WriteAllText(F("a.dxf"), "");
            File.WriteAllText(F("b.dwg"), "");
            try
            {
                Assert.Equal(F("a.dxf"), WithDialogAnswer(F("a.dxf"), () => valleNiaExt.GetDocName(F("a.dxf"), true, null)));
                Assert.Equal(F("a.dxf"), ilAppSettings.AppSettings.LoadDrawingInitialDirectory);
                Assert.Equal(F("new.png"), WithDialogAnswer(F("new.png"), () => valleNiaExt.GetDocName(F("x.png"), false, null)));
                var ex = Assert.Throws<ilMessageException>(() => WithDialogAnswer(F("b.dwg"), () => valleNiaExt.GetDocName(F("a.dxf"), true, null)));
                Assert.Equal(ilStandardLIB.RsrcMngr.GetStrRsrc("DocNotAvailableInVersion"), ex.Message);
            }
            finally { ilAppSettings.AppSettings.LoadDrawingInitialDirectory = before; ilAppSettings.AppSettings.Save(); }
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
            // ---- J21 blocks, inserts, xrefs, main drawing

        [Fact]
        public void MainDrawingIsTheInsertOfTheLiveBlockMarkedXRefIsMain()
        {
            vdDocument doc = NewDoc();
            doc.Blocks.Add("OTHER").SetXProp("XRefIsMain", "0");
            doc.AddInsert("OTHER", new gPoint());
            Assert.Null(doc.MainDrawing());
            vdBlock blk = doc.Blocks.Add("D");
            blk.SetXProp("XRefIsMain", "1");
            Assert.Null(doc.MainDrawing());
            vdInsert ins = doc.AddInsert("D", new gPoint(5, 5));
            Assert.Same(ins, doc.MainDrawing());
            blk.Deleted = true;
            Assert.Null(doc.MainDrawing());
        }

        [Fact]
        public void AddBlockMovesTheFiguresFromThePointToTheOriginAndRemovesThem()
        {
            vdDocument doc = NewDoc();
            var ents = new VectorDraw.Professional.vdCollections.vdEntities();
            ents.AddItem(Line(doc, 10, 10, 12, 11));
            vdBlock blk = doc.AddBlock("B", new gPoint(1, 1), ents, new gPoint(10, 10), true);
            Assert.Empty(doc.Model.Entities);
            Assert.Same(blk, doc.Blocks.FindName("B"));
            Assert.Equal(1, blk.Origin.x, 9);
            Box(blk.BoundingBox(), 1, 1, 3, 2);
        }

        [Fact]
        public void InsertsAreAddedAtTheBlockOriginOrAPointAndCarryAttributes()
        {
            vdDocument doc = NewDoc();
            Assert.Null(doc.AddInsert("NONE", null));
            vdBlock blk = doc.Blocks.Add("B");
            blk.Origin = new gPoint(1, 1);
            blk.Entities.AddItem(new vdLine(doc, new gPoint(1, 1), new gPoint(3, 2)));
            blk.Entities.AddItem(new vdAttribDef { TagString = "NO", ValueString = "0", InsertionPoint = new gPoint(1, 1), Height = 0.5 });
            vdInsert at0 = doc.AddInsert("B", null);
            vdInsert at10 = doc.AddInsert("B", new gPoint(10, 10));
            Assert.Equal(2, doc.Model.Entities.Count);
            Box(at0.GetBoundingBox(), 1, 1, 3, 2);
            Box(at10.GetBoundingBox(), 10, 10, 12, 11);
            Assert.Equal("0", at10.ReadAttribute("NO"));
            at10.AssignAttribute("NO", 7);
            at10.AssignAttribute("MISSING", 8);
            Assert.Equal("7", at10.ReadAttribute("NO"));
            Assert.Equal("", at10.ReadAttribute("MISSING"));
            // scale 2, 90 degrees; a zero x scale keeps the scale; the layer lock is restored
            at10.Layer.Lock = true;
            at10.Setup(2, 2, 90);
            at10.Setup(0, 5, 0);
            Assert.True(at10.Layer.Lock);
            Assert.Equal(Math.PI / 2, at10.Rotation, 9);
            Assert.Equal(2, at10.Xscale, 9);
            Assert.Equal(2, at10.Yscale, 9);
        }

        [Fact]
        public void InsertSetupRotatesTheImageOfARasterSheetInstead()
        {
            vdDocument doc = valleNiaExt.LoadDocument(null, Png("p.png", 4, 2, Color.Red), 0);
            vdInsert ins = doc.DocToInsert("IMG");
            ins.Block.SetXProp("XRefIsMain", "1");
            ins.Setup(1, 1, 90);
            Assert.Equal(0, ins.Rotation, 9);
            Assert.Equal(Math.PI / 2, doc.GetImageDrawing().Rotation, 9);
        }

        [Fact]
        public void DocToInsertTurnsTheModelIntoOneInsertKeepingHandles()
        {
            vdDocument doc = NewDoc();
            ulong h1 = Line(doc, 0, 0, 4, 0).HandleId, h2 = Line(doc, 0, 0, 0, 3).HandleId;
            vdInsert ins = doc.DocToInsert("ALL");
            Assert.Same(ins, Assert.Single(doc.Model.Entities));
            Assert.Equal(2, ins.Block.Entities.Count);
            Assert.Same(ins.Block.Entities[0], doc.FindFromHandle(h1));
            Assert.Same(ins.Block.Entities[1], doc.FindFromHandle(h2));
            Assert.Equal("", ins.Block.Entities[0].GetXPropStr("objhandle"));
            Box(ins.GetBoundingBox(), 0, 0, 4, 3);
        }

        [Fact]
        public void LoadBlockReadsAFileWithItsOriginAtTheLowerLeft()
        {
            vdDocument src = NewDoc();
            src.Model.Entities.AddItem(new vdRect(src, new gPoint(10, 20), 4, 2, 0));
            src.SaveAsEx(F("r.vdml"));
            File.WriteAllBytes(F("r.dwg"), new byte[] { 1 });
            vdDocument doc = NewDoc();
            Assert.Null(doc.LoadBlock("X", F("missing.vdml")));
            Assert.Null(doc.LoadBlock("X", F("r.dwg")));
            vdBlock blk = doc.LoadBlock("R", F("r.vdml"));
            Assert.Same(blk, doc.Blocks.FindName("R"));
            Assert.Equal(10, blk.Origin.x, 9);
            Assert.Equal(20, blk.Origin.y, 9);
            Box(doc.AddInsert("R", new gPoint()).GetBoundingBox(), 0, 0, 4, 2);
        }

        [Fact]
        public void DeleteInsertsRemovesTheInsertsAndThenTheUnusedBlock()
        {
            vdDocument doc = NewDoc();
            doc.Blocks.Add("B").Entities.AddItem(new vdLine(doc, new gPoint(), new gPoint(1, 0)));
            doc.AddInsert("B", null);
            doc.AddInsert("B", new gPoint(3, 3)).Layer = doc.Layers.Add("L");
            Line(doc, 0, 0, 1, 1);
            doc.DeleteInserts("B", false);
            Assert.IsType<vdLine>(Assert.Single(doc.Model.Entities));
            Assert.NotNull(doc.Blocks.FindName("B"));
            doc.DeleteInserts("B", true);
            Assert.Null(doc.Blocks.FindName("B"));
        }

        [Fact]
        public void AddExternalReferenceLoadsTheFileAsTheBlocksDocument()
        {
            vdDocument x = NewDoc();
            Line(x, 0, 0, 2, 0, x.Layers.Add("XL"));
            x.SaveAsEx(F("x.vdml"));
            vdDocument doc = NewDoc();
            Assert.Null(doc.AddExternalReference("X", F("none.vdml")));
            Assert.False(doc.DocHasXref());
            vdBlock blk = doc.AddExternalReference("X", F("x.vdml"));
            Assert.Same(blk, doc.Blocks.FindName("X"));
            vdDocument xd = blk.ToDocument();
            Assert.Same(xd, Assert.Single(doc.ExternalReferences));
            Assert.NotNull(xd.Layers.FindName("XL"));
            Assert.Equal(2, ((vdLine)Assert.Single(xd.Model.Entities)).Length(), 9);
            Assert.True(doc.DocHasXref());
            Assert.Null(doc.Blocks.Add("PLAIN").ToDocument());
        }

        [Fact]
        public void ExplodeFlattensNestedInsertsAndThawsLayers()
        {
            vdDocument doc = NewDoc();
            doc.Blocks.Add("IN").Entities.AddItem(new vdLine(doc, new gPoint(0, 0), new gPoint(1, 0)));
            vdBlock outer = doc.Blocks.Add("OUT");
            outer.Entities.AddItem(new vdInsert(doc) { Block = doc.Blocks.FindName("IN"), InsertionPoint = new gPoint(5, 0) });
            vdLayer lr = doc.Layers.Add("F");
            doc.AddInsert("OUT", new gPoint(100, 0)).Layer = lr;
            lr.Frozen = true; lr.Lock = true;
            doc.Explode();
            var ln = Assert.IsType<vdLine>(doc.Model.Entities.Single(f => !f.Deleted));
            Box(ln.BoundingBox, 105, 0, 106, 0);
            Assert.False(lr.Frozen || lr.Lock);
        }

        [Fact]
        public void GetBlock4MarkLoadsTheMarkBlockAndScalesItToTheSize()
        {
            vdDocument m = NewDoc();
            m.Model.Entities.AddItem(new vdLine(m, new gPoint(0, 0), new gPoint(2, 1)) { PenColor = new vdColor(Color.Green) });
            string dir = m_Dir + "/";
            m.SaveAsEx(dir + "\\MARK.vdml");   // the file name the code builds from the folder
            vdDocument doc = NewDoc();
            double sx = 0, sy = 0;
            Assert.Null(doc.GetBlock4Mark(null, "", 1, ref sx, ref sy, dir));
            Assert.Throws<ilSNHException>(() => doc.GetBlock4Mark(null, "NONE", 1, ref sx, ref sy, dir));
            vdBlock blk = doc.GetBlock4Mark(null, "MARK", 0.5, ref sx, ref sy, dir);
            Assert.Equal(0.25, sx, 9);
            Assert.Equal(0.25, sy, 9);
            Assert.Equal("1", blk.GetXPropStr("Block4Mark"));
            Assert.True(blk.Entities[0].PenColor.ByBlock);
            // through a measurement layer's mark properties
            vdLayer lr = doc.Layers.Add("M");
            lr.SetXProp("MSRMNTBlock4Count", "MARK");
            lr.SetXProp("MSRMNTBlock4CountSize", "3");
            Assert.Equal("MARK", lr.GetBlock4Mark(null, ref sx, ref sy, dir).Name);
            Assert.Equal(1.5, sx, 9);
        }

        [Fact]
        public void CopyAndDuplicateDocumentCarryTheFigures()
        {
            vdDocument src = NewDoc();
            Line(src, 0, 0, 3, 4);
            src.Layers[0].Frozen = true;
            src.ActiveLayer = src.Layers.Add("A");
            src.Palette.Background = Color.White;
            src.ViewCenter = new gPoint(7, 8);
            vdDocument dest = NewDoc();
            dest.CopyDocument(src, true);
            Assert.False(src.Layers[0].Frozen);
            Assert.Same(src.Layers[0], src.ActiveLayer);
            Assert.Equal(5, ((vdLine)Assert.Single(dest.Model.Entities)).Length(), 9);
            Assert.Equal(Color.White, dest.Palette.Background);
            Assert.Equal(7, dest.ViewCenter.x, 9);
            vdDocument dup = src.DuplicateDocument();
            Assert.Equal(5, ((vdLine)Assert.Single(dup.Model.Entities)).Length(), 9);
            vdDocument into = NewDoc();
            Line(into, 0, 0, 1, 0);
            Assert.Same(into, src.DuplicateDocument(into));
            Assert.Equal(5, ((vdLine)Assert.Single(into.Model.Entities)).Length(), 9);
        }

        [Fact]
        public void GetRegionKeepsAndTrimsWhatIsInsideTheBoxOnACopy()
        {
            vdDocument src = NewDoc();
            Line(src, 1, 1, 2, 2);
            Line(src, -5, 5, 20, 5);
            Line(src, 50, 50, 60, 60);
            vdDocument reg = src.GetRegion(new Box(new gPoint(0, 0), new gPoint(10, 10)));
            Assert.Equal(3, src.Model.Entities.Count);
            var kept = reg.Model.Entities.Where(f => !f.Deleted).OrderBy(f => f.BoundingBox.Width).ToList();
            Assert.Equal(2, kept.Count);
            Box(kept[0].BoundingBox, 1, 1, 2, 2);
            Box(kept[1].BoundingBox, 0, 5, 10, 5);
        }

        [Fact]
        public void BlockUseDecidesWhetherDeleteRemovesIt()
        {
            vdDocument doc = NewDoc();
            foreach (string n in new[] { "MODEL", "NESTED", "HOLDER", "ARROW", "FREE" }) doc.Blocks.Add(n);
            doc.AddInsert("MODEL", null);
            doc.Blocks.FindName("HOLDER").Entities.AddItem(new vdInsert(doc) { Block = doc.Blocks.FindName("NESTED") });
            doc.DimStyles.FindName("Standard").ArrowBlock = doc.Blocks.FindName("ARROW");
            foreach (string n in new[] { "MODEL", "NESTED", "ARROW", "FREE" }) doc.Blocks.FindName(n).Delete();
            Assert.Equal(new[] { "MODEL", "NESTED", "HOLDER", "ARROW" }, doc.Blocks.Select(b => b.Name).ToArray());
            vdBlock holder = doc.Blocks.FindName("HOLDER");
            Assert.True(holder.DeleteBlock(false));
            Assert.NotNull(doc.Blocks.FindName("HOLDER") ?? doc.Blocks.FirstOrDefault(b => b == holder));
            doc.ClearEraseItems();
            Assert.DoesNotContain(holder, doc.Blocks);
        }

        [Fact]
        public void SetKeepColorTagsOnlyUntaggedFigures()
        {
            vdDocument doc = NewDoc();
            vdBlock blk = doc.Blocks.Add("B");
            blk.Entities.AddItem(new vdLine(doc));
            blk.Entities.AddItem(new vdLine(doc));
            blk.Entities[1].SetXProp("KeepColor", "0");
            blk.SetKeepColor();
            Assert.Equal("1", blk.Entities[0].GetXPropStr("KeepColor"));
            Assert.Equal("0", blk.Entities[1].GetXPropStr("KeepColor"));
        }

        // ---- J23 images of regions and printing

        static vdRect Filled(vdDocument d, double x, double y, double w, double h, Color c)
        {
            var r = new vdRect(d, new gPoint(x, y), w, h, 0) { PenColor = new vdColor(c) };
            r.HatchProperties = new vdHatchProperties(VectorDraw.Professional.Constants.VdConstFill.VdFillModeSolid) { FillColor = new vdColor(c) };
            d.Model.Entities.AddItem(r);
            return r;
        }

        [Fact]
        public void GetBMPOfRectRendersTheBoxAtTheFixedHeightWithTheMargin()
        {
            vdDocument doc = NewDoc();
            Filled(doc, 0, 0, 10, 5, Color.Red);
            Color bk = doc.Palette.Background;
            using (Bitmap bmp = doc.GetBMPOfRect(new Box(new gPoint(0, 0), new gPoint(20, 5)), 50, Color.White, 10))
            {
                // 5 units high at 50 pixels: 10 margin pixels add 1 unit on each side, 22 x 7 units -> 157 x 50
                Assert.Equal(new Size(157, 50), bmp.Size);
                Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(43, 25).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(114, 25).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(43, 2).ToArgb());
            }
            Assert.Equal(bk, doc.Palette.Background);
        }

        static vdDocument RasterSheet(vdDocument img)
        {
            vdDocument sheet = NewDoc();
            vdBlock blk = sheet.Blocks.Add("DRNG");
            blk.SetXProp("XRefIsMain", "1");
            blk.ExternalReference = img;
            foreach (vdFigure f in img.Model.Entities) blk.Entities.AddItem(sheet.ImportFigure(f));
            sheet.AddInsert("DRNG", new gPoint());
            return sheet;
        }

        [Fact]
        public void GetRegionImageFromImageClipsACopyOfTheSheetImage()
        {
            vdDocument doc = NewDoc();
            Assert.Null(doc.GetRegionImageFromImage(NewDoc(), "I", new Box(new gPoint(), new gPoint(1, 1))));
            vdDocument sheet = RasterSheet(valleNiaExt.LoadDocument(null, Png("p.png", 100, 50, Color.Blue), 0));
            vdImage img = doc.GetRegionImageFromImage(sheet, "I", new Box(new gPoint(10, 10), new gPoint(30, 20)));
            Assert.Same(img, Assert.Single(doc.Model.Entities));
            Box(img.BoundingBox, 10, 10, 30, 20);
            Box(sheet.GetImageDrawing().BoundingBox, 0, 0, 100, 50);
        }

        [Fact]
        public void GetRegionImageFromVectorMakesAFittedImageBlockHidingFigures()
        {
            vdDocument doc = NewDoc();
            Filled(doc, 0, 0, 100, 50, Color.Black);
            vdBlock blk = doc.GetRegionImageFromVector(null, "RI", new Box(new gPoint(0, 0), new gPoint(100, 50)));
            var img = Assert.IsType<vdImage>(Assert.Single(blk.Entities));
            Assert.Equal(new Size(1024, 512), img.ImageDefinition.Image.Image.Size);
            Box(img.BoundingBox, 0, 0, 100, 50);
            Assert.True(((Bitmap)img.ImageDefinition.Image.Image).GetPixel(512, 256).R < 60);
            // hidden figures are left out of the picture and shown again afterwards
            var def = doc.GetRegionImageDefinitionFromVector(doc.Model.Entities, "H", new Box(new gPoint(0, 0), new gPoint(100, 50)), 200);
            Assert.Equal(new Size(200, 100), def.Image.Image.Size);
            Assert.True(((Bitmap)def.Image.Image).GetPixel(100, 50).R > 200);
            Assert.Equal(vdFigure.VisibilityEnum.Visible, doc.Model.Entities[0].visibility);
        }

        [Fact]
        public void ReplaceImageSwapsTheOnlyImageKeepingItsName()
        {
            vdDocument doc = valleNiaExt.LoadDocument(null, Png("p.png", 40, 25, Color.Blue), 0);
            string name = doc.Images[0].Name;
            using (var bmp = new Bitmap(10, 10))
            {
                using (var g = Graphics.FromImage(bmp)) g.Clear(Color.Lime);
                doc.ReplaceImage(bmp, System.Drawing.Imaging.ImageFormat.Png);
                var def = Assert.Single(doc.Images);
                Assert.Equal(name, def.Name);
                Assert.Same(def, ((vdImage)doc.Model.Entities[0]).ImageDefinition);
                Assert.Equal(Color.Lime.ToArgb(), ((Bitmap)def.Image.Image).GetPixel(5, 5).ToArgb());
                // with a second figure nothing is replaced
                Line(doc, 0, 0, 1, 1);
                doc.ReplaceImage(new Bitmap(3, 3), System.Drawing.Imaging.ImageFormat.Png);
                Assert.Same(def, Assert.Single(doc.Images));
            }
        }

        static int BluePixels(Bitmap b)
        {
            int n = 0;
            for (int x = 0; x < b.Width; x += 2) for (int y = 0; y < b.Height; y += 2) { Color c = b.GetPixel(x, y); if (c.B > 200 && c.R < 80) n++; }
            return n;
        }

        [Fact]
        public void PrintPrintsOnePagePerRegionRectangleOrTheExtents()
        {
            vdDocument doc = NewDoc();
            Filled(doc, 0, 0, 100, 50, Color.Blue);
            vdPrint printer = doc.GetPrinter();
            Assert.Same(doc, printer.Document);
            doc.Print(printer);
            Assert.Equal(25, printer.margins.Top);
            Assert.Equal(20, printer.margins.Left);
            Assert.True(BluePixels(Assert.Single(printer.Pages)) > 1000);
            vdLayer regions = doc.GetLayer(SpecialLayers.Regions);
            doc.Model.Entities.AddItem(new vdRect(doc, new gPoint(0, 0), 50, 50, 0) { Layer = regions });
            doc.Model.Entities.AddItem(new vdRect(doc, new gPoint(500, 500), 50, 50, 0) { Layer = regions });
            printer = doc.GetPrinter();
            doc.Print(printer);
            Assert.Equal(2, printer.Pages.Count);
            Assert.True(BluePixels(printer.Pages[0]) > 1000);
            Assert.Equal(0, BluePixels(printer.Pages[1]));
        }
    }
}
