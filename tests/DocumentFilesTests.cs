/*
 * Runs xUnit checks on drawing files through the vector-drawing library and the valleNiaExt and
 * vdDocumentExt helpers. The checks cover loading DXF, image, PDF and the library's own files,
 * storing documents in data rows and a datastore, building blocks, inserts and xrefs, and
 * rendering regions to bitmaps and printed pages. Each test instance gets its own temporary
 * folder: the constructor creates it, Dispose deletes it, and helper F places every written file
 * there. Small static helpers build documents, lines, points and boxes, and compare colours by
 * ARGB and boxes to six decimals. WithDialogAnswer answers a modal file dialog from a timer, so
 * the dialog-based calls run unattended.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using ILStandardLIB;
using ILVSLib;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.Components;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using Xunit;
using SWF = System.Windows.Forms;

namespace valleNia.Tests;

// J18, J19, J21, J23: drawing files, documents in rows, blocks/inserts/xrefs, images and printing.
public class DocumentFilesTests : IDisposable
{
    /// <summary>
    /// A fresh GUID in the name gives each test its own folder, because xUnit makes a new instance
    /// for every test.
    /// </summary>
    readonly string m_Dir = Path.Combine(Path.GetTempPath(), "vn-files-" + Guid.NewGuid().ToString("N"));
    public DocumentFilesTests() { Directory.CreateDirectory(m_Dir); }
    /// <summary>
    /// Deletion is recursive, and an IOException such as a file still held open is swallowed, so
    /// cleanup does not turn a passing test into a failure.
    /// </summary>
    public void Dispose() { try { Directory.Delete(m_Dir, true); } catch (IOException) { } }
    string F(string name) => Path.Combine(m_Dir, name);
    /// <summary>
    /// Expected messages are built from resource strings looked up by key rather than from literal
    /// text.
    /// </summary>
    static string Rsrc(string key) => ilStandardLIB.RsrcMngr.GetStrRsrc(key);

    /// <summary>
    /// The tests rely on this document having a layer at index 0 and a dimension style named
    /// Standard.
    /// </summary>
    internal static vdDocument NewDoc() => new vdDocumentComponent().Document;
    /// <summary>
    /// Adds a line to model space, on lr when given and otherwise on the layer the constructor
    /// assigned. It returns the line so tests can read its handle or set extended properties.
    /// </summary>
    internal static vdLine Line(vdDocument d, double x1, double y1, double x2, double y2, vdLayer lr = null)
    {
        var l = new vdLine(d, P(x1, y1), P(x2, y2));
        if (lr != null) l.Layer = lr;
        d.Model.Entities.AddItem(l);
        return l;
    }
    internal static gPoint P(double x, double y) => new gPoint(x, y);
    /// <summary>
    /// Colours are compared by ARGB value because Color equality also compares the known-colour
    /// name, so Color.Red would not equal a pixel read back from a bitmap.
    /// </summary>
    internal static void Col(Color e, Color a) => Assert.Equal(e.ToArgb(), a.ToArgb());
    static Box Bx(double l, double b, double r, double t) => new Box(P(l, b), P(r, t));
    /// <summary>
    /// Checks all four sides to six decimal places, which absorbs floating error from transforms
    /// and rotations.
    /// </summary>
    static void Box(Box b, double l, double bo, double r, double t)
    {
        Assert.Equal(l, b.Left, 6); Assert.Equal(bo, b.Bottom, 6); Assert.Equal(r, b.Right, 6); Assert.Equal(t, b.Top, 6);
    }
    /// <summary>
    /// Writes a solid w by h PNG into the test folder and returns its path. The Graphics is
    /// disposed before the save, so the clear is applied to the bitmap first.
    /// </summary>
    string Png(string name, int w, int h, Color c)
    {
        using (var bmp = new Bitmap(w, h))
        {
            using (var g = Graphics.FromImage(bmp)) g.Clear(c);
            bmp.Save(F(name), ImageFormat.Png);
        }
        return F(name);
    }
    /// <summary>
    /// Fails unless the model holds exactly one figure and that figure is a line, then returns its
    /// length. It therefore also checks that loading or copying left nothing extra behind.
    /// </summary>
    static double Len(vdDocument d) => ((vdLine)Assert.Single(d.Model.Entities)).Length();
    /// <summary>
    /// Reaches the bitmap inside an image figure's definition; the cast assumes the stored image is
    /// a Bitmap.
    /// </summary>
    static Bitmap Bmp(vdImage img) => (Bitmap)img.ImageDefinition.Image.Image;

    // ---- J18 open drawing files

    [Fact]
    public void LoadDocumentReadsDxfAndThawsLayer0()
    {
        // layer 0 frozen (70=1) in the file; a line on layer WALLS (red)
        File.WriteAllText(F("a.dxf"), "0\nSECTION\n2\nTABLES\n0\nTABLE\n2\nLAYER\n0\nLAYER\n2\n0\n62\n7\n70\n1\n0\nLAYER\n2\nWALLS\n62\n1\n70\n0\n0\n"
            + "ENDTAB\n0\nENDSEC\n0\nSECTION\n2\nENTITIES\n0\nLINE\n8\nWALLS\n10\n1\n20\n2\n11\n31\n21\n42\n0\nENDSEC\n0\nEOF");
        // An active layer other than 0 lets the test see that loading replaces the layer table and
        // resets the active layer.
        var doc = NewDoc();
        doc.ActiveLayer = doc.Layers.Add("OTHER");
        // Loading into a given document returns that same instance; 0 is passed as the page
        // because the file is not a PDF.
        Assert.Same(doc, valleNiaExt.LoadDocument(doc, F("a.dxf"), 0));
        // After the load, the open flags and frozen-actions state must be back to normal, so the
        // document stays editable.
        Assert.Equal(vdDocument.OpenFlagsEnum.None, doc.Openflags);
        Assert.False(doc.FreezeActions);
        Assert.Null(doc.Layers.FindName("OTHER"));
        // The loader thaws layer 0 and makes it the active layer, even though the file froze it.
        Assert.False(doc.Layers[0].IsFrozen());
        Assert.Same(doc.Layers[0], doc.ActiveLayer);
        var ln = Assert.IsType<vdLine>(Assert.Single(doc.Model.Entities));
        Assert.Equal("WALLS", ln.Layer.Name);
        Col(Color.Red, ln.Layer.PenColor.SystemColor);
        // Worked numbers: from (1,2) to (31,42) is dx 30 and dy 40, so the length is 50.
        Assert.Equal(50, ln.Length(), 9);
    }

    [Fact]
    public void LoadDocumentEmbedsAnImage()
    {
        // A null document makes LoadDocument create one. The image file becomes a single embedded
        // image figure, one unit per pixel, here 40 by 25.
        var doc = valleNiaExt.LoadDocument(null, Png("p.png", 40, 25, Color.Blue), 0);
        var img = Assert.IsType<vdImage>(Assert.Single(doc.Model.Entities));
        Assert.True(img.ImageDefinition.IsEmbedded);
        Assert.Equal((40d, 25d), (img.Width, img.Height));
        Col(Color.Blue, Bmp(img).GetPixel(3, 3));
    }

    [Fact]
    public void LoadDocumentOpensTheAskedPdfPage()
    {
        // PdfPig's builder makes a two-page PDF with page sizes in points; only the second page's
        // size is checked.
        var b = new UglyToad.PdfPig.Writer.PdfDocumentBuilder();
        b.AddPage(144, 72);
        b.AddPage(216, 360);
        var pdf = F("d.pdf");
        File.WriteAllBytes(pdf, b.Build());
        Assert.Equal(2, valleNiaExt.PagesInPDF(pdf));
        // The fourth argument is the resolution in dpi, and page numbers start at 1, so 2 picks
        // the 216 by 360 point page.
        var img = Assert.IsType<vdImage>(Assert.Single(valleNiaExt.LoadDocument(null, pdf, 2, 100).Model.Entities));
        // 216 x 360 points at 100 dpi: 300 x 500 pixels, one unit a pixel
        Assert.Equal((300d, 500d), (img.Width, img.Height));
        // a page past the end: the page loader's message follows "ErrorOpeningDrawing"
        var ex = Assert.Throws<ilException>(() => valleNiaExt.LoadDocument(null, pdf, 3, 100));
        // The message starts with the resource text and the file path; the page loader's own
        // detail follows.
        Assert.StartsWith(Rsrc("ErrorOpeningDrawing") + " " + pdf, ex.Message);
        Assert.Contains("Page 3", ex.Message);
    }

    [Fact]
    public void SaveAsExWritesVdmlAndVdcl()
    {
        var doc = NewDoc();
        // The line is a 3-4-5 triangle side, so a reloaded length of 5 and the layer name show
        // that both geometry and layers survive each format.
        Line(doc, 0, 0, 3, 4, doc.Layers.Add("L1"));
        doc.SaveAsEx(F("a.vdml"));
        doc.SaveAsEx(F("a.vdcl"));
        // Each extension selects its own writer: the .vdml output is text containing a Begin tag,
        // and the .vdcl output is binary with a fixed two-byte start.
        Assert.Contains("<Begin", File.ReadAllText(F("a.vdml")));
        Assert.Equal([0x1f, 0x8b], File.ReadAllBytes(F("a.vdcl")).Take(2));
        foreach (string f in new[] { "a.vdml", "a.vdcl" })
        {
            // Both files are reopened through the same loader used for DXF, so the extension picks
            // the reader.
            var back = valleNiaExt.LoadDocument(null, F(f), 0);
            Assert.Equal(5, Len(back), 9);
            Assert.Equal("L1", back.Model.Entities[0].Layer.Name);
        }
    }

    [Fact]
    public void BadFilesThrowErrorOpeningDrawing()
    {
        File.WriteAllText(F("x.xyz"), "nothing");
        File.WriteAllText(F("bad.dxf"), "zero\nSECTION\n");
        File.WriteAllText(F("bad.vdml"), "<NotBegin/>");
        // numbers are read culture-invariant, so "1,5" cannot be read either
        string[] nums = { "LWPOLYLINE\n10\nabc", "LWPOLYLINE\n10\n1,5", "LINE\n10\nabc" };
        // Each broken DXF is a normal ENTITIES section whose group 10 value is not a number under
        // invariant culture: it holds letters or uses a comma as the decimal mark.
        for (int i = 0; i < nums.Length; i++) File.WriteAllText(F("n" + i + ".dxf"), "0\nSECTION\n2\nENTITIES\n0\n" + nums[i] + "\n20\n0\n0\nENDSEC\n");
        // An unknown extension, a bad DXF, a bad vdml, a missing file and unreadable numbers must
        // all raise ilException with the same prefix, not some other exception type.
        foreach (string f in new[] { "x.xyz", "bad.dxf", "bad.vdml", "missing.vdcl", "n0.dxf", "n1.dxf", "n2.dxf" })
        {
            var doc = NewDoc();
            var ex = Assert.Throws<ilException>(() => valleNiaExt.LoadDocument(doc, F(f), 0));
            Assert.StartsWith(Rsrc("ErrorOpeningDrawing") + " " + F(f), ex.Message);
            // Open flags are reset even when the load fails, so a failed load does not leave the
            // document marked as opening.
            Assert.Equal(vdDocument.OpenFlagsEnum.None, doc.Openflags);
        }
    }

    [Fact]
    public void DwgIsRefusedUnlicensed()
    {
        // The bytes do not matter; the test only follows the refusal path taken without a licence.
        File.WriteAllBytes(F("a.dwg"), [1, 2, 3]);
        var doc = NewDoc();
        doc.SupportPath = "/support";
        // OpenDwg returns false and dwgLoad returns null, while LoadDocument turns the refusal
        // into an ilException that says it is not available.
        Assert.False(valleNiaExt.OpenDwg(doc, F("a.dwg")));
        Assert.Null(vdDocumentExt.dwgLoad(F("a.dwg")));
        Assert.Contains("not available", Assert.Throws<ilException>(() => valleNiaExt.LoadDocument(doc, F("a.dwg"), 0)).Message);
        // The refusal must leave the support path, undo and frozen-actions state as they were.
        Assert.Equal("/support", doc.SupportPath);
        Assert.True(doc.UndoHistory.Enable);
        Assert.False(doc.FreezeActions);
    }

    [Fact]
    public void GetFileTypeSortsFiles()
    {
        // Sorting is by extension and ignores case: empty names, names without an extension and
        // unknown extensions give None.
        Assert.Equal(DrawingFilesTypes.None, valleNiaExt.GetFileType(""));
        Assert.Equal(DrawingFilesTypes.None, valleNiaExt.GetFileType("noext"));
        Assert.Equal(DrawingFilesTypes.Image, valleNiaExt.GetFileType("a.TIF"));
        Assert.Equal(DrawingFilesTypes.PDF, valleNiaExt.GetFileType("a.pdf"));
        Assert.Equal(DrawingFilesTypes.Vector, valleNiaExt.GetFileType("a.vdcl"));
        Assert.Equal(DrawingFilesTypes.None, valleNiaExt.GetFileType("a.doc"));
        // DWF is checked on its own, apart from GetFileType.
        Assert.True(valleNiaExt.FileIsDWF("a.DWF"));
        Assert.False(valleNiaExt.FileIsDWF("a.dwg"));
    }

    [Fact]
    public void AdjustDrawingPropsAppliesTheFileOnce()
    {
        // The file lives in the application folder, not in the test folder, so the finally block
        // deletes it even if an assert fails.
        var ops = ilStandardLIB.ApplicationFolder + "\\AdjustOperations.txt";
        var st = NewDoc().TextStyles.Add("RomanSTA");
        try
        {
            // Both lines set the same key; the expected 0.35 is the value of the first line.
            File.WriteAllText(ops, "TextStyles.RomanSTA.Height=0.35\nTextStyles.RomanSTA.Height=9");
            st.Document.AdjustDrawingProps();
            Assert.Equal(0.35, st.Height, 9);
            // The file is consumed and deleted once applied, so the second call finds nothing and
            // leaves the height at 2.
            Assert.False(File.Exists(ops));
            st.Height = 2;
            st.Document.AdjustDrawingProps();
            Assert.Equal(2, st.Height, 9);
        }
        finally { File.Delete(ops); }
    }

    // The user of the file dialog: types the name into the dialog and presses its Open/Save button.
    static T WithDialogAnswer<T>(string fileName, Func<T> call)
    {
        // The dialog's name box and Open/Save button are private WinForms fields, so they are
        // reached by reflection on non-public instance fields.
        const BindingFlags nf = BindingFlags.NonPublic | BindingFlags.Instance;
        // A Forms timer fires on the UI thread through the modal dialog's message loop, which lets
        // it act while call() is waiting in the dialog.
        var timer = new SWF.Timer { Interval = 200 };
        int ticks = 0;
        timer.Tick += (s, e) =>
        {
            // a dialog that does not take the answer is closed rather than left waiting
            var forms = SWF.Application.OpenForms.Cast<SWF.Form>().ToArray();
            // After 50 ticks of 200 ms, about 10 seconds, every open form is closed, so a dialog
            // that ignores the answer cannot hang the run.
            if (++ticks > 50) foreach (var f in forms) f.Close();
            // The last open form whose type is named DialogForm is taken as the file dialog's
            // window; ticks before it appears do nothing.
            var form = forms.LastOrDefault(f => f.GetType().Name == "DialogForm");
            if (form == null) return;
            // The form's owner field holds the FileDialog object, and that object's fields hold
            // the name box and the button.
            object dlg = form.GetType().GetField("owner", nf).GetValue(form);
            object Fld(string n) => typeof(SWF.FileDialog).GetField(n, nf).GetValue(dlg);
            ((SWF.Control)Fld("fileNameComboBox")).Text = fileName;
            ((SWF.Button)Fld("openSaveButton")).PerformClick();
        };
        timer.Start();
        // The timer is disposed in finally, whether the call returns or throws, so it cannot fire
        // into later tests.
        try { return call(); }
        finally { timer.Dispose(); }
    }

    [Fact]
    public void GetDocNameRemembersTheFileAndRefusesDwg()
    {
        // The remembered-directory setting is saved first and restored afterwards, because the
        // call changes persisted application settings.
        var before = ilAppSettings.AppSettings.LoadDrawingInitialDirectory;
        File.WriteAllText(F("a.dxf"), "");
        File.WriteAllText(F("b.dwg"), "");
        try
        {
            Assert.Equal(F("a.dxf"), WithDialogAnswer(F("a.dxf"), () => valleNiaExt.GetDocName(F("a.dxf"), true, null)));
            // After an open, the whole chosen path is stored as the initial directory.
            Assert.Equal(F("a.dxf"), ilAppSettings.AppSettings.LoadDrawingInitialDirectory);
            // With false the dialog saves, so a name not yet on disk is accepted and returned as
            // typed.
            Assert.Equal(F("new.png"), WithDialogAnswer(F("new.png"), () => valleNiaExt.GetDocName(F("x.png"), false, null)));
            // Choosing a DWG to open raises ilMessageException with the not-available text instead
            // of returning the name.
            var ex = Assert.Throws<ilMessageException>(() => WithDialogAnswer(F("b.dwg"), () => valleNiaExt.GetDocName(F("a.dxf"), true, null)));
            Assert.Equal(Rsrc("DocNotAvailableInVersion"), ex.Message);
        }
        finally { ilAppSettings.AppSettings.LoadDrawingInitialDirectory = before; ilAppSettings.AppSettings.Save(); }
    }

    // ---- J19 documents in database rows

    static DataRow DrawingRow()
    {
        // The table is shaped like the drawings table plus one extra blob column, so tests can
        // store a document in a field other than the default.
        var dt = new DataTable("alcPMDrawings");
        dt.Columns.Add("DRNGGID");
        dt.Columns.Add("DRNGOriginalPath");
        dt.Columns.Add("DRNGDoc", typeof(byte[]));
        dt.Columns.Add("OtherDoc", typeof(byte[]));
        // Nulls in the blob columns are stored as DBNull, which the default-field load later fails
        // on.
        return dt.Rows.Add(Guid.NewGuid().ToString(), "", null, null);
    }

    [Fact]
    public void DocumentRoundTripsThroughTheDatastore()
    {
        var file = F("ds.db");
        // The datastore is opened on a fresh file before use; the insert below relies on it having
        // the alcPMDrawings table.
        Program.OpenDatastore(file);
        var ds = new ILVSLib.Datastores.Datastore(file);
        Guid proj = Guid.NewGuid(), drng = Guid.NewGuid();
        ds.Execute("Insert Into alcPMDrawings (DRNGProjGID, DRNGGID) Values (@p0, @p1)", proj, drng);
        var doc = NewDoc();
        var lr = doc.Layers.Add("M1");
        // Extended properties on a layer and on a line check that custom data survives the
        // database round trip.
        lr.SetXProp("MSRMNTGID", "g-1");
        Line(doc, 1, 1, 11, 1, lr).SetXProp("AlcId", "a-1");
        // The custom line gets its document and defaults before its properties are set; its two
        // offsets are stored as a comma-separated string.
        var co = new vdcoLine();
        co.SetUnRegisterDocument(doc);
        co.setDocumentDefaults();
        co.EndPoint = P(0, 10);
        co.LinesDistance = "0.5,-0.25";
        doc.Model.Entities.AddItem(co);
        var drawings = new Drawings(ds, proj);
        // Storing the document sets its file permissions to read-only, on the caller's document as
        // well as on the stored copy.
        drawings.DocToDB(drng, doc);
        var ro = vdFileProperties.FilePermissionsEnum.ReadOnly;
        Assert.Equal(ro, doc.FileProperties.FilePermissions);
        var back = drawings.DocFromDataRow(ds.CreateAndLoadDatatable("D", "Select * From alcPMDrawings Where DRNGGID = @p0", drng).Rows[0]);
        Assert.Equal(ro, back.FileProperties.FilePermissions);
        Assert.Equal("g-1", back.Layers.FindName("M1").MeasurementGID());
        Assert.Equal(2, back.Model.Entities.Count);
        // Figure order is kept: the line comes first and the custom line second.
        var bl = Assert.IsType<vdLine>(back.Model.Entities[0]);
        Assert.Equal("a-1", bl.GetXPropStr("AlcId"));
        // The line refers to the same layer object held in the document's table, not to a copy.
        Assert.Same(back.Layers.FindName("M1"), bl.Layer);
        Assert.Equal(10, bl.Length(), 9);
        var bc = Assert.IsType<vdcoLine>(back.Model.Entities[1]);
        Assert.Equal("0.5,-0.25", bc.LinesDistance);
        // the offset lines are made again: 0.5 to the left and 0.25 to the right
        Box(bc.BoundingBox, -0.5, 0, 0.25, 10);
    }

    [Fact]
    public void DocFromDataRowLoadsAFieldOrThrows()
    {
        var doc = NewDoc();
        var mark = doc.Blocks.Add("MARK");
        // The block is marked with Block4Mark and holds a figure with an explicit green pen.
        mark.Entities.AddItem(new vdLine(doc) { PenColor = new vdColor(Color.Green) });
        mark.SetXProp("Block4Mark", "1");
        var dr = DrawingRow();
        // Only the named field is written, so DRNGDoc stays DBNull.
        vdDocumentExt.DocToDataRow(doc, dr, "OtherDoc");
        Assert.Equal(DBNull.Value, dr["DRNGDoc"]);
        // An original DWG path is set, yet the load below still reads the OtherDoc blob.
        dr["DRNGOriginalPath"] = "/orig/dir/a.dwg";
        var target = NewDoc();
        target.SupportPath = "/s";
        Line(target, 0, 0, 1, 1);
        // Loading into an existing document replaces its figures, so the target's line is gone,
        // but its support path is kept.
        vdDocumentExt.DocFromDataRow(dr, target, "", "OtherDoc");
        Assert.True(target.Model.Entities.Count == 0 && target.SupportPath == "/s");
        // the mark block's figures take the insert's colour
        Assert.True(target.Blocks.FindName("MARK").Entities[0].PenColor.ByBlock);
        // bad blobs throw
        Assert.Throws<ilSNHException>(() => vdDocumentExt.DocFromDataRow(dr));
        // Four bytes that are no drawing get past the null check and fail inside the loader; the
        // loader's step name follows the resource text after a line break.
        dr["DRNGDoc"] = new byte[4];
        var ex = Assert.Throws<ilException>(() => vdDocumentExt.DocFromDataRow(dr));
        Assert.StartsWith(Rsrc("DocCannotBeLoaded") + "\r\nLoadFromMemory", ex.Message);
    }

    // ---- J21 blocks, inserts, xrefs, main drawing

    [Fact]
    public void MainDrawingIsTheInsertOfTheMainBlock()
    {
        var doc = NewDoc();
        // A block flagged as not main is not the main drawing, even when inserted.
        doc.Blocks.Add("OTHER").SetXProp("XRefIsMain", "0");
        doc.AddInsert("OTHER", new gPoint());
        Assert.Null(doc.MainDrawing());
        var blk = doc.Blocks.Add("D");
        blk.SetXProp("XRefIsMain", "1");
        // The main flag alone is not enough: without an insert of the block there is no main
        // drawing.
        Assert.Null(doc.MainDrawing());
        // MainDrawing returns the insert itself, not the block.
        Assert.Same(doc.AddInsert("D", P(5, 5)), doc.MainDrawing());
        // Marking the block deleted makes MainDrawing return null again.
        blk.Deleted = true;
        Assert.Null(doc.MainDrawing());
    }

    [Fact]
    public void AddBlockMovesAndRemovesTheFigures()
    {
        var doc = NewDoc();
        var ents = new vdEntities();
        // The line is made in model space first, so the test can see AddBlock take it out.
        ents.AddItem(Line(doc, 10, 10, 12, 11));
        // Base point (10,10) is moved onto origin (1,1), so the line from (10,10) to (12,11)
        // becomes (1,1) to (3,2), and the model is left empty.
        var blk = doc.AddBlock("B", P(1, 1), ents, P(10, 10), true);
        Assert.Empty(doc.Model.Entities);
        Box(blk.BoundingBox(), 1, 1, 3, 2);
        Assert.Equal(1, blk.Origin.x, 9);
    }

    [Fact]
    public void InsertsAreAddedAndSetUp()
    {
        var doc = NewDoc();
        // An unknown block name returns null instead of throwing.
        Assert.Null(doc.AddInsert("NONE", null));
        var blk = doc.Blocks.Add("B");
        blk.Origin = P(1, 1);
        blk.Entities.AddItem(new vdLine(doc, P(1, 1), P(3, 2)));
        blk.Entities.AddItem(new vdAttribDef { TagString = "NO", ValueString = "0", InsertionPoint = P(1, 1), Height = 0.5 });
        // A null point gives the block's own coordinates, which is consistent with inserting at
        // the block origin (1,1). At (10,10) the block origin lands on that point, so everything
        // shifts by 9.
        var at0 = doc.AddInsert("B", null);
        var at10 = doc.AddInsert("B", P(10, 10));
        Assert.Equal(2, doc.Model.Entities.Count);
        Box(at0.GetBoundingBox(), 1, 1, 3, 2);
        Box(at10.GetBoundingBox(), 10, 10, 12, 11);
        // The attribute definition's default value is copied into the insert.
        Assert.Equal("0", at10.ReadAttribute("NO"));
        at10.AssignAttribute("NO", 7);
        // Assigning an unknown tag has no effect, and reading one gives an empty string.
        at10.AssignAttribute("MISSING", 8);
        Assert.Equal(("7", ""), (at10.ReadAttribute("NO"), at10.ReadAttribute("MISSING")));
        // scale 2, 90 degrees; a zero x scale keeps the scale; the layer lock is restored
        at10.Layer.Lock = true;
        // Setup takes degrees and Rotation holds radians, so 90 gives PI/2.
        at10.Setup(2, 2, 90);
        // With a zero x scale the whole call leaves the insert as it was: rotation stays PI/2 and
        // the y scale stays 2, not 5.
        at10.Setup(0, 5, 0);
        Assert.True(at10.Layer.Lock);
        Assert.Equal(Math.PI / 2, at10.Rotation, 9);
        Assert.Equal((2d, 2d), (at10.Xscale, at10.Yscale));
    }

    [Fact]
    public void InsertSetupRotatesARasterImage()
    {
        var doc = valleNiaExt.LoadDocument(null, Png("p.png", 4, 2, Color.Red), 0);
        // The loaded image becomes a single insert of block IMG.
        var ins = doc.DocToInsert("IMG");
        ins.Block.SetXProp("XRefIsMain", "1");
        // With an image as the main drawing, the rotation goes to the image figure and the insert
        // stays at 0.
        ins.Setup(1, 1, 90);
        Assert.Equal(0, ins.Rotation, 9);
        Assert.Equal(Math.PI / 2, doc.GetImageDrawing().Rotation, 9);
    }

    [Fact]
    public void DocToInsertKeepsHandles()
    {
        var doc = NewDoc();
        // The handles are recorded before the figures move into the block.
        ulong h1 = Line(doc, 0, 0, 4, 0).HandleId, h2 = Line(doc, 0, 0, 0, 3).HandleId;
        var ins = doc.DocToInsert("ALL");
        Assert.Same(ins, Assert.Single(doc.Model.Entities));
        Assert.Equal(2, ins.Block.Entities.Count);
        // Moving into the block keeps each figure's handle, so lookups by handle still find the
        // figures.
        Assert.Same(ins.Block.Entities[0], doc.FindFromHandle(h1));
        Assert.Same(ins.Block.Entities[1], doc.FindFromHandle(h2));
        // No objhandle extended property is left on the moved figures.
        Assert.Equal("", ins.Block.Entities[0].GetXPropStr("objhandle"));
        Box(ins.GetBoundingBox(), 0, 0, 4, 3);
    }

    [Fact]
    public void LoadBlockSetsTheLowerLeftOrigin()
    {
        var src = NewDoc();
        // The rectangle is 4 by 2 at (10,20); a missing file and a one-byte DWG both give null
        // below.
        src.Model.Entities.AddItem(new vdRect(src, P(10, 20), 4, 2, 0));
        src.SaveAsEx(F("r.vdml"));
        File.WriteAllBytes(F("r.dwg"), [1]);
        var doc = NewDoc();
        Assert.Null(doc.LoadBlock("X", F("missing.vdml")));
        Assert.Null(doc.LoadBlock("X", F("r.dwg")));
        var blk = doc.LoadBlock("R", F("r.vdml"));
        // The block origin is the lower-left corner of the loaded figures, so an insert at (0,0)
        // places the rectangle at (0,0) to (4,2).
        Assert.Equal((10d, 20d), (blk.Origin.x, blk.Origin.y));
        Box(doc.AddInsert("R", new gPoint()).GetBoundingBox(), 0, 0, 4, 2);
    }

    [Fact]
    public void DeleteInsertsThenTheUnusedBlock()
    {
        var doc = NewDoc();
        doc.Blocks.Add("B").Entities.AddItem(new vdLine(doc, new gPoint(), P(1, 0)));
        doc.AddInsert("B", null);
        // This insert is on another layer, and it is deleted all the same.
        doc.AddInsert("B", P(3, 3)).Layer = doc.Layers.Add("L");
        Line(doc, 0, 0, 1, 1);
        // With false the inserts go but the block definition stays; with true the now unused block
        // is removed as well.
        doc.DeleteInserts("B", false);
        Assert.IsType<vdLine>(Assert.Single(doc.Model.Entities));
        Assert.NotNull(doc.Blocks.FindName("B"));
        doc.DeleteInserts("B", true);
        Assert.Null(doc.Blocks.FindName("B"));
    }

    [Fact]
    public void AddExternalReferenceLoadsTheFile()
    {
        var x = NewDoc();
        Line(x, 0, 0, 2, 0);
        x.SaveAsEx(F("x.vdml"));
        var doc = NewDoc();
        // A missing file returns null and adds no xref.
        Assert.Null(doc.AddExternalReference("X", F("none.vdml")));
        Assert.False(doc.DocHasXref());
        var blk = doc.AddExternalReference("X", F("x.vdml"));
        Assert.Same(blk, doc.Blocks.FindName("X"));
        var xd = blk.ToDocument();
        Assert.Same(xd, Assert.Single(doc.ExternalReferences));
        Assert.Equal(2, Len(xd), 9);
        Assert.True(doc.DocHasXref() && doc.Blocks.Add("PLAIN").ToDocument() == null);
    }

    [Fact]
    public void ExplodeFlattensNestedInserts()
    {
        var doc = NewDoc();
        doc.Blocks.Add("IN").Entities.AddItem(new vdLine(doc, new gPoint(), P(1, 0)));
        // OUT holds an insert of IN at (5,0), so the line is nested two levels deep.
        doc.Blocks.Add("OUT").Entities.AddItem(new vdInsert(doc) { Block = doc.Blocks.FindName("IN"), InsertionPoint = P(5, 0) });
        var lr = doc.Layers.Add("F");
        // The outer insert sits on a layer that is then frozen and locked.
        doc.AddInsert("OUT", P(100, 0)).Layer = lr;
        lr.Frozen = true; lr.Lock = true;
        // Explode flattens both levels: the line from (0,0) to (1,0) moves by 5 and then by 100,
        // ending at (105,0) to (106,0), and the layer is thawed and unlocked.
        doc.Explode();
        var ln = Assert.IsType<vdLine>(doc.Model.Entities.Single(f => !f.Deleted));
        Box(ln.BoundingBox, 105, 0, 106, 0);
        Assert.False(lr.Frozen || lr.Lock);
        // an insert that explodes to nothing is tried once, not for ever
        doc.Blocks.Add("GONE").Entities.AddItem(new vdLine(doc, new gPoint(), P(1, 0)) { Deleted = true });
        var gone = doc.AddInsert("GONE", P(0, 0));
        // The call runs on a worker with a 10-second limit, so endless retrying fails the test
        // instead of hanging it; the empty insert is left in place.
        Assert.True(System.Threading.Tasks.Task.Run(() => doc.Explode()).Wait(10000));
        Assert.False(gone.Deleted);
    }

    [Fact]
    public void GetBlock4MarkLoadsAndScales()
    {
        var m = NewDoc();
        m.Model.Entities.AddItem(new vdLine(m, new gPoint(), P(2, 1)) { PenColor = new vdColor(Color.Green) });
        var dir = m_Dir + "/";
        m.SaveAsEx(dir + "\\MARK.vdml");   // the file name the code builds from the folder
        var doc = NewDoc();
        double sx = 0, sy = 0;
        // An empty name gives null, and an unknown name with no file throws ilSNHException.
        Assert.Null(doc.GetBlock4Mark(null, "", 1, ref sx, ref sy, dir));
        Assert.Throws<ilSNHException>(() => doc.GetBlock4Mark(null, "NONE", 1, ref sx, ref sy, dir));
        // Size 0.5 against the saved line's 2-unit x extent gives scale 0.25 in both directions.
        // The loaded block is flagged as a mark, and its figures are switched to ByBlock colour.
        var blk = doc.GetBlock4Mark(null, "MARK", 0.5, ref sx, ref sy, dir);
        Assert.Equal((0.25, 0.25), (sx, sy));
        Assert.Equal("1", blk.GetXPropStr("Block4Mark"));
        Assert.True(blk.Entities[0].PenColor.ByBlock);
        // through a measurement layer's mark properties
        var lr = doc.Layers.Add("M");
        lr.SetXProp("MSRMNTBlock4Count", "MARK");
        lr.SetXProp("MSRMNTBlock4CountSize", "3");
        // The layer version reads the block name and size from the layer's properties: size 3 over
        // 2 gives 1.5.
        Assert.Equal("MARK", lr.GetBlock4Mark(null, ref sx, ref sy, dir).Name);
        Assert.Equal(1.5, sx, 9);
    }

    [Fact]
    public void CopyAndDuplicateDocument()
    {
        var src = NewDoc();
        Line(src, 0, 0, 3, 4);
        src.Layers[0].Frozen = true;
        src.ActiveLayer = src.Layers.Add("A");
        src.Palette.Background = Color.White;
        src.ViewCenter = P(7, 8);
        var dest = NewDoc();
        // CopyDocument also changes the source: its layer 0 is thawed and made active.
        dest.CopyDocument(src, true);
        Assert.False(src.Layers[0].Frozen);
        Assert.Same(src.Layers[0], src.ActiveLayer);
        Assert.Equal(5, Len(dest), 9);
        // The palette background and the view centre are copied along with the figures.
        Assert.Equal(Color.White, dest.Palette.Background);
        Assert.Equal(7, dest.ViewCenter.x, 9);
        var dup = src.DuplicateDocument();
        Assert.Equal(5, Len(dup), 9);
        var into = NewDoc();
        Line(into, 0, 0, 1, 0);
        // Duplicating into an existing document returns that document, with its own line replaced
        // by the copy.
        Assert.Same(into, src.DuplicateDocument(into));
        Assert.Equal(5, Len(into), 9);
        var made = src.DuplicateDocument(null);
        // A null target makes a new document with undo on and actions not frozen.
        Assert.Equal((5.0, true, false), (Len(made), made.UndoHistory.Enable, made.FreezeActions));
        // a sheet's xref comes along, its image not copied into it twice
        Assert.NotNull(RasterSheet(Png("p.png", 4, 2, Color.Red)).DuplicateDocument().GetImageDrawing());
    }

    [Fact]
    public void GetRegionTrimsACopy()
    {
        var src = valleNiaExt.LoadDocument(null, Png("p.png", 40, 25, Color.Blue), 0);   // an image that covers the box is kept
        Line(src, 1, 1, 2, 2);
        Line(src, -5, 5, 20, 5);
        Line(src, 50, 50, 60, 60);
        // The line inside is kept, the crossing line is trimmed to the box edges at x 0.5 and
        // 10.5, the line at (50,50) is dropped, and the 40 by 25 image is clipped to the box.
        var reg = src.GetRegion(Bx(0.5, 0.5, 10.5, 10.5));
        // The source keeps all four figures because the region is cut from a copy.
        Assert.Equal(4, src.Model.Entities.Count);
        // Sorting by top gives 2, 5 and 10.5, so the list runs: inner line, trimmed line, image.
        var kept = reg.Model.Entities.Where(f => !f.Deleted).OrderBy(f => f.BoundingBox.Top).ToList();
        Assert.Equal(3, kept.Count);
        Box(kept[0].BoundingBox, 1, 1, 2, 2);
        Box(kept[1].BoundingBox, 0.5, 5, 10.5, 5);
        Box(Assert.IsType<vdImage>(kept[2]).BoundingBox, 0.5, 0.5, 10.5, 10.5);
    }

    [Fact]
    public void BlockUseAndKeepColor()
    {
        var doc = NewDoc();
        // Five empty blocks set up four kinds of use: inserted in the model, nested in another
        // block, used as a dimension arrow, and free.
        foreach (string n in new[] { "MODEL", "NESTED", "HOLDER", "ARROW", "FREE" }) doc.Blocks.Add(n);
        doc.AddInsert("MODEL", null);
        doc.Blocks.FindName("HOLDER").Entities.AddItem(new vdInsert(doc) { Block = doc.Blocks.FindName("NESTED") });
        doc.DimStyles.FindName("Standard").ArrowBlock = doc.Blocks.FindName("ARROW");
        // Only the unused FREE block goes; the three that are in use stay in the collection.
        foreach (string n in new[] { "MODEL", "NESTED", "ARROW", "FREE" }) doc.Blocks.FindName(n).Delete();
        Assert.Equal(["MODEL", "NESTED", "HOLDER", "ARROW"], doc.Blocks.Select(b => b.Name).ToArray());
        var holder = doc.Blocks.FindName("HOLDER");
        // DeleteBlock returns true, but the block stays listed until erased items are cleared.
        Assert.True(holder.DeleteBlock(false));
        Assert.Contains(holder, doc.Blocks);
        doc.ClearEraseItems();
        Assert.DoesNotContain(holder, doc.Blocks);
        var blk = doc.Blocks.Add("K");
        blk.Entities.AddItem(new vdLine(doc));
        blk.Entities.AddItem(new vdLine(doc));
        blk.Entities[1].SetXProp("KeepColor", "0");
        // SetKeepColor gives "1" to a figure without the property and leaves an existing "0" as it
        // is.
        blk.SetKeepColor();
        Assert.Equal(["1", "0"], blk.Entities.Select(f => f.GetXPropStr("KeepColor")));
    }

    // ---- J23 images of regions and printing

    static void Filled(vdDocument d, double x, double y, double w, double h, Color c)
    {
        // Pen and solid fill share the colour, so the rectangle renders as one area of that
        // colour.
        d.Model.Entities.AddItem(new vdRect(d, P(x, y), w, h, 0)
            { PenColor = new vdColor(c), HatchProperties = new(VdConstFill.VdFillModeSolid) { FillColor = new vdColor(c) } });
    }

    [Fact]
    public void GetBMPOfRectRendersTheBox()
    {
        var doc = NewDoc();
        Filled(doc, 0, 0, 10, 5, Color.Red);
        Color bk = doc.Palette.Background;
        // The background passed is used only for this render; the document palette is restored
        // afterwards.
        using (Bitmap bmp = doc.GetBMPOfRect(Bx(0, 0, 20, 5), 50, Color.White, 10))
        {
            // 5 units high at 50 pixels: 10 margin pixels add 1 unit on each side, 22 x 7 units -> 157 x 50
            Assert.Equal(new Size(157, 50), bmp.Size);
            // Worked numbers: 157 px over 22 units is about 7.14 px per unit. Pixel 43 is about 6
            // units in, which after the 1-unit margin lies inside the red 0 to 10 rectangle. Pixel
            // 114 is about 15 drawing units in, past the rectangle.
            Col(Color.Red, bmp.GetPixel(43, 25));
            Col(Color.White, bmp.GetPixel(114, 25));
        }
        Assert.Equal(bk, doc.Palette.Background);
    }

    // A sheet whose main drawing is the image file, attached as an xref.
    internal static vdDocument RasterSheet(string png)
    {
        var sheet = NewDoc();
        // The image file becomes an xref block flagged as the main drawing, which is then inserted
        // at the origin.
        sheet.AddExternalReference("DRNG", png).SetXProp("XRefIsMain", "1");
        sheet.AddInsert("DRNG", new gPoint());
        return sheet;
    }

    [Fact]
    public void GetRegionImageFromImageClips()
    {
        var doc = NewDoc();
        // A sheet without an image drawing gives null.
        Assert.Null(doc.GetRegionImageFromImage(NewDoc(), "I", Bx(0, 0, 1, 1)));
        var sheet = RasterSheet(Png("p.png", 100, 50, Color.Blue));
        // The box (10,10) to (30,20) is cut from the 100 by 50 image into a new image figure in
        // doc, and the sheet's image keeps its full extent.
        var img = doc.GetRegionImageFromImage(sheet, "I", Bx(10, 10, 30, 20));
        Assert.Same(img, Assert.Single(doc.Model.Entities));
        Box(img.BoundingBox, 10, 10, 30, 20);
        Box(sheet.GetImageDrawing().BoundingBox, 0, 0, 100, 50);
    }

    [Fact]
    public void GetRegionImageFromVector()
    {
        var doc = NewDoc();
        Filled(doc, 0, 0, 100, 50, Color.Black);
        // Without a pixel width the picture is 1024 wide, and its height follows the 2:1 box,
        // giving 512.
        var blk = doc.GetRegionImageFromVector(null, "RI", Bx(0, 0, 100, 50));
        var img = Assert.IsType<vdImage>(Assert.Single(blk.Entities));
        Assert.Equal(new Size(1024, 512), img.ImageDefinition.Image.Image.Size);
        Box(img.BoundingBox, 0, 0, 100, 50);
        // The centre pixel lies inside the black rectangle, so its red stays low.
        Assert.True(Bmp(img).GetPixel(512, 256).R < 60);
        // hidden figures are left out of the picture and shown again afterwards
        var def = doc.GetRegionImageDefinitionFromVector(doc.Model.Entities, "H", Bx(0, 0, 100, 50), 200);
        Assert.Equal(new Size(200, 100), def.Image.Image.Size);
        Assert.True(((Bitmap)def.Image.Image).GetPixel(100, 50).R > 200);
        Assert.Equal(vdFigure.VisibilityEnum.Visible, doc.Model.Entities[0].visibility);
    }

    [Fact]
    public void ReplaceImageKeepsTheName()
    {
        var doc = valleNiaExt.LoadDocument(null, Png("p.png", 40, 25, Color.Blue), 0);
        var name = doc.Images[0].Name;
        using (var bmp = new Bitmap(10, 10))
        {
            using (var g = Graphics.FromImage(bmp)) g.Clear(Color.Lime);
            // With a single image figure, ReplaceImage swaps the pixels in the existing
            // definition, keeping its name and the figure's reference to it.
            doc.ReplaceImage(bmp, ImageFormat.Png);
            var def = Assert.Single(doc.Images);
            Assert.Equal(name, def.Name);
            Assert.Same(def, ((vdImage)doc.Model.Entities[0]).ImageDefinition);
            Col(Color.Lime, ((Bitmap)def.Image.Image).GetPixel(5, 5));
            // with a second figure nothing is replaced
            Line(doc, 0, 0, 1, 1);
            // With two figures the call changes nothing: the same single definition remains.
            doc.ReplaceImage(new Bitmap(3, 3), ImageFormat.Png);
            Assert.Same(def, Assert.Single(doc.Images));
        }
    }

    /// <summary>
    /// Samples every second pixel in each direction, counting strong blue with low red, so the
    /// count is about a quarter of the blue area in pixels.
    /// </summary>
    static int BluePixels(Bitmap b)
    {
        int n = 0;
        for (int x = 0; x < b.Width; x += 2) for (int y = 0; y < b.Height; y += 2) { Color c = b.GetPixel(x, y); if (c.B > 200 && c.R < 80) n++; }
        return n;
    }

    [Fact]
    public void PrintsAPagePerRegion()
    {
        var doc = NewDoc();
        Filled(doc, 0, 0, 100, 50, Color.Blue);
        var printer = doc.GetPrinter();
        Assert.Same(doc, printer.Document);
        // Without region rectangles one page is printed, with margins of 25 at the top and 20 at
        // the left.
        doc.Print(printer);
        Assert.Equal((25, 20), (printer.margins.Top, printer.margins.Left));
        Assert.True(BluePixels(Assert.Single(printer.Pages)) > 1000);
        // Each rectangle on the Regions layer becomes its own page. The second lies far from the
        // blue fill, so its page has no blue.
        var regions = doc.GetLayer(SpecialLayers.Regions);
        doc.Model.Entities.AddItem(new vdRect(doc, new gPoint(), 50, 50, 0) { Layer = regions });
        doc.Model.Entities.AddItem(new vdRect(doc, P(500, 500), 50, 50, 0) { Layer = regions });
        printer = doc.GetPrinter();
        doc.Print(printer);
        Assert.Equal(2, printer.Pages.Count);
        Assert.True(BluePixels(printer.Pages[0]) > 1000);
        Assert.Equal(0, BluePixels(printer.Pages[1]));
    }
}
