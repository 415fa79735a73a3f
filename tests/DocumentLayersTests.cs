/*
 * Tests for the layer helpers on vdDocument and vdLayer: creating, thawing and freezing layers,
 * giving special layers their defaults, collecting layers across main drawings and xrefs,
 * measurement layers, copying layers, turning drawings gray or black and white, line weights and
 * per-layer figure ids. Xref and Hatched build the fixtures. Each test starts from fresh documents
 * from NewDoc, so no layer state carries over from one test to the next.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using Xunit;
using static valleNia.Tests.DocumentFilesTests;

namespace valleNia.Tests;

// J20: layers of documents (with xrefs and main drawings) and vdLayerExt.
public class DocumentLayersTests
{
    /// <summary>
    /// Builds a child document with one line on each named layer, so every layer has a figure. It
    /// attaches the child as the external reference of a new block in host and inserts that block
    /// at the origin. It returns the child so a caller can nest further xrefs in it or inspect its
    /// layers.
    /// </summary>
    static vdDocument Xref(vdDocument host, string name, bool main, params string[] layers)
    {
        var x = NewDoc();
        foreach (string l in layers) Line(x, 0, 0, 1, 0, x.Layers.Add(l));
        var blk = host.Blocks.Add(name);
        blk.ExternalReference = x;
        // Only main blocks get XRefIsMain; a later test demotes one by setting it to "0".
        if (main) blk.SetXProp("XRefIsMain", "1");
        host.AddInsert(name, new gPoint());
        return x;
    }
    /// <summary>
    /// A 2 by 1 rectangle with a solid hatch, used where a test checks the fill colour or the line
    /// type of hatched figures.
    /// </summary>
    static vdRect Hatched(vdDocument d, vdLayer lr)
    {
        var r = new vdRect(d, new gPoint(), 2, 1, 0) { Layer = lr, HatchProperties = new vdHatchProperties(VdConstFill.VdFillModeSolid) };
        d.Model.Entities.AddItem(r);
        return r;
    }

    [Fact]
    public void GetLayerCreatesOrThawsAndEmptyLayerIsMadeOnce()
    {
        var doc = NewDoc();
        var a = doc.GetLayer("A");
        Assert.Same(a, doc.Layers.FindName("A"));
        Assert.Equal("CONTINUOUS", a.LineType.Name);
        a.SetFrozen(true);
        // Passing false returns the existing layer and leaves it frozen; the plain call on the
        // next lines thaws it.
        Assert.Same(a, doc.GetLayer("A", false));
        Assert.True(a.IsFrozen());
        doc.GetLayer("A");
        Assert.False(a.IsFrozen());
        Assert.Same(doc.Layers.FindName("0"), doc.Layer0());
        var e = doc.EmptyLayer();
        Assert.Equal(valleNiaExt.EmptyLayerName, e.Name);
        Assert.Same(e, doc.EmptyLayer());
        // Three layers, "0", "A" and the empty layer, so the second EmptyLayer call made nothing
        // new.
        Assert.Equal(3, doc.Layers.Count);
    }

    [Fact]
    public void SpecialLayersGetDefaults()
    {
        var doc = NewDoc();
        var r = doc.GetLayer(SpecialLayers.Regions);
        Assert.Equal("Regions", r.Name);
        Col(Color.Red, r.PenColor.SystemColor);
        Assert.Equal("DASHED0", r.LineType.Name);
        Assert.Equal(VdConstLineWeight.LW_100, r.LineWeight);
        var aux = doc.GetLayer(SpecialLayers.Auxiliary);
        aux.PenColor = new vdColor(Color.Green);
        // The colour set just above is gone after the next GetLayer call, so the test expects
        // fetching a special layer to put its default ByLayer pen back.
        Assert.True(doc.GetLayer(SpecialLayers.Auxiliary).PenColor.ByLayer);
        Assert.Equal("DASHED", doc.GetLayer(SpecialLayers.Grid).LineType.Name);
        Assert.True(r.LayerIsSpecial() && r.LayerIs(SpecialLayers.Regions));
        // A lower-case name still matches LayerIs, but LayerIsSpecial does not accept this layer.
        var low = NewDoc().Layers.Add("regions");
        Assert.True(low.LayerIs(SpecialLayers.Regions));
        Assert.False(low.LayerIsSpecial());
    }

    [Fact]
    public void GetLayersWalksMainDrawingOrXrefs()
    {
        var doc = NewDoc();
        doc.Layers.Add("S");
        var main = Xref(doc, "MAIN", true, "X");
        Xref(main, "NESTED", false, "N");
        Xref(doc, "OTHER", false, "O", "S");
        // With MAIN marked as main, only the host, MAIN and the xref nested in MAIN are walked, so
        // OTHER's "O" is left out. The result is keyed by name, so each child's layer "0" and
        // OTHER's "S" do not add second keys, and the host's own layer objects win, as the next
        // assert and the last one show.
        var lrs = doc.GetLayers(null);
        Assert.Equal(new[] { "0", "S", "X", "N" }, lrs.Keys.ToArray());
        Assert.Same(doc.Layer0(), lrs["0"]);
        doc.Blocks.FindName("MAIN").SetXProp("XRefIsMain", "0");
        // With no main drawing left, every xref is walked and "O" is added after the layers found
        // before it.
        Assert.Equal(new[] { "0", "S", "X", "N", "O" }, doc.GetLayers(new()).Keys.ToArray());
        Assert.Same(doc.Layers.FindName("S"), lrs["S"]);
    }

    [Fact]
    public void MeasurementLayersListedAndShown()
    {
        var doc = NewDoc();
        vdLayer m1 = doc.Layers.Add("M1"), m2 = doc.Layers.Add("M2"), p = doc.Layers.Add("P");
        m1.SetXProp("MSRMNTGID", "1"); m2.SetXProp("MSRMNTGID", "2");
        p.SetFrozen(true); doc.Layer0().SetFrozen(true);
        // Only the layers with MSRMNTGID are returned, in the order they were added.
        Assert.Equal(new[] { m1, m2 }, doc.GetMsrmntLayers());
        // Showing only M1 thaws M1 and layer 0 and freezes M2; the plain frozen layer P stays
        // frozen. Passing null then thaws every measurement layer.
        doc.SetMsrmntLayers(["M1"]);
        Assert.False(m1.IsFrozen() || doc.Layer0().IsFrozen());
        Assert.True(m2.IsFrozen() && p.IsFrozen());
        doc.SetMsrmntLayers(null);
        Assert.False(m2.IsFrozen());
    }

    [Fact]
    public void GetVisibleLayersOncePerXref()
    {
        var doc = NewDoc();
        doc.Layers.Add("A");
        doc.Layers.Add("B").SetFrozen(true);
        Xref(doc, "X", false, "XA");
        var done = "";
        // Each visible layer name is wrapped as ";name;": the host's 0 and A (B is frozen), then
        // the 0 and XA of xref X. The xref's block name is added to done.
        Assert.Equal(";0;;A;;0;;XA;", doc.GetVisibleLayers(ref done));
        Assert.Equal(";X;", done);
        // X is already in done, so the second call lists only the host's layers.
        Assert.Equal(";0;;A;", doc.GetVisibleLayers(ref done));
    }

    [Fact]
    public void CopyLayerMergesOrClones()
    {
        vdDocument src = NewDoc(), dest = NewDoc();
        var s = src.Layers.Add("S");
        Line(src, 0, 0, 1, 0, s); Line(src, 0, 0, 2, 0, s);
        s.Frozen = true;
        // A layer with no figures gives null rather than an empty copy.
        Assert.Null(dest.CopyLayer(src.Layers.Add("EMPTY"), "E", false));
        var d = dest.CopyLayer(s, "D", false);
        Assert.Equal("D", d.Name);
        // Both lines reach the new layer in their original order, lengths 1 then 2, and the source
        // layer keeps its Frozen flag.
        Assert.Equal(new[] { 1.0, 2.0 }, d.GetReferenceObjects().Select(f => ((vdLine)f).Length()));
        Assert.True(s.Frozen);
        var c = src.CopyLayer(s, "C", true);
        // Copying into the same name again returns the layer made before instead of a second one,
        // and both C and the source S hold two figures.
        Assert.Same(c, src.CopyLayer(s, "C", true));
        Assert.Equal(2, c.GetReferenceObjects().Count);
        Assert.Equal(2, s.GetReferenceObjects().Count);
        // An empty target name gives a generated name starting with "__".
        Assert.StartsWith("__", src.CopyLayer(s, "", true).Name);
    }

    [Fact]
    public void CopyLayerActionFindsOrCopies()
    {
        vdDocument src = NewDoc(), dest = NewDoc();
        vdLayer s = src.Layers.Add("S"), plain = src.Layers.Add("P");
        s.SetXProp("MSRMNTGID", "g");
        // A layer without MSRMNTGID is not copied.
        Assert.Null(dest.CopyLayerAction(plain));
        var copy = dest.CopyLayerAction(s);
        Assert.Equal("S", copy.Name);
        Assert.Equal("g", copy.MeasurementGID());
        // Only the layer and its measurement GID are copied, no figures; the source model stays
        // empty too.
        Assert.Empty(copy.GetReferenceObjects());
        Assert.Empty(src.Model.Entities);
        copy.Name = "Renamed";
        // After renaming, the copy is still found, with or without the new name, so the lookup
        // does not depend on the name it was given.
        Assert.Same(copy, dest.CopyLayerAction(s));
        Assert.Same(copy, dest.CopyLayerAction(s, "Renamed"));
    }

    [Fact]
    public void LayerNameAndMeasurementLayer()
    {
        var doc = NewDoc();
        doc.Layers.Add("Wall"); doc.Layers.Add("Wall1"); doc.Layers.Add("Measurement 1");
        // Wall and Wall1 exist, so the first free number is 2. An empty base gives "Measurement "
        // plus the first free number, here 2 because "Measurement 1" exists.
        Assert.Equal("Wall2", doc.GetLayerName("Wall"));
        Assert.Equal("Measurement 2", doc.GetLayerName(""));
        Guid g = Guid.NewGuid();
        var m = doc.Layers.Add("M");
        m.SetXProp("MSRMNTGID", g.ToString());
        // The GID is found inside a key=value list under MeasurementGid, or as a bare GUID; text
        // matching neither gives null.
        Assert.Same(m, doc.GetMeasurementLayer("Other=1;MeasurementGid=" + g + ";"));
        Assert.Same(m, doc.GetMeasurementLayer(g.ToString()));
        Assert.Null(doc.GetMeasurementLayer("x"));
    }

    [Fact]
    public void AllEntitiesToGrayLayer()
    {
        var doc = NewDoc();
        vdLayer a = doc.Layers.Add("A"), b = doc.Layers.Add("B"), k = doc.Layers.Add("K"), e = doc.Layers.Add("E");
        doc.Layers.Add("EMPTY");
        var ln = Line(doc, 0, 0, 1, 0, a);
        ln.PenColor = new vdColor(Color.Red);
        var r = Hatched(doc, b);
        Line(doc, 0, 0, 1, 0, k).SetXProp("KeepColor", "1");
        var excl = new VectorDraw.Professional.vdCollections.vdEntities();
        excl.AddItem(Line(doc, 0, 0, 1, 0, e));
        doc.ActiveLayer = a;
        // Everything goes to a new GRAY layer except the figure marked KeepColor and the excluded
        // entity. A red line loses its own colour and takes ByLayer, and the hatch is filled light
        // gray.
        var gray = doc.AllEntitiesToGray("GRAY", excl);
        Col(Color.Gray, gray.PenColor.SystemColor);
        Assert.Same(gray, ln.Layer);
        Assert.True(ln.PenColor.ByLayer);
        Col(Color.LightGray, r.HatchProperties.FillColor.SystemColor);
        // A, B and the figureless EMPTY are removed; K and E stay because they still hold figures.
        Assert.Equal(new[] { "0", "K", "E", "GRAY" }, doc.Layers.Select(l => l.Name).ToArray());
        // The active layer A was removed, so layer 0 becomes active.
        Assert.Same(doc.Layer0(), doc.ActiveLayer);
    }

    [Fact]
    public void AllEntitiesToGrayColours()
    {
        var doc = NewDoc();
        vdLayer a = doc.Layers.Add("A"), skip = doc.Layers.Add("S");
        var ln = Line(doc, 0, 0, 1, 0, a);
        ln.PenColor = new vdColor(Color.Red);
        Line(doc, 0, 0, 1, 0, skip).PenColor = new vdColor(Color.Red);
        var r = Hatched(doc, a);
        var x = Xref(doc, "X", false, "XA");
        // This overload recolours layers in place: the layer pen takes the first colour, hatch
        // fills take the second, the figures on the listed skip layer keep their own colours, and
        // the xref's layers are recoloured as well.
        doc.AllEntitiesToGray(Color.Blue, Color.Yellow, false, [skip]);
        Col(Color.Blue, a.PenColor.SystemColor);
        Assert.True(ln.PenColor.ByLayer);
        Col(Color.Yellow, r.HatchProperties.FillColor.SystemColor);
        Assert.False(skip.GetReferenceObjects()[0].PenColor.ByLayer);
        Col(Color.Blue, x.Layers.FindName("XA").PenColor.SystemColor);
        Assert.Equal(vdFileProperties.FilePermissionsEnum.ReadWrite, doc.FileProperties.FilePermissions);
    }

    [Fact]
    public void SetToBWVectorAndRaster()
    {
        var doc = NewDoc();
        var x = Xref(doc, "D", true, "L");
        doc.SetToBW();
        // The main drawing's layer turns gray and the background turns white.
        Col(Color.Gray, x.Layers.FindName("L").PenColor.SystemColor);
        Assert.Equal(Color.White, doc.Palette.Background);
        var plain = NewDoc();   // no main drawing: only the background turns white
        plain.SetToBW();
        Assert.Equal(Color.White, plain.Palette.Background);
        // a raster sheet: dark pixels turn black and light ones white
        string png = SlipDocs.Temp(".png");
        using (var bmp = new Bitmap(4, 2))
        {
            // The whole 4 by 2 image is filled with gray 100 and only pixel (3,1) is set to 230,
            // so one pixel of each shade is checked after the conversion.
            using (var g = Graphics.FromImage(bmp)) g.Clear(Color.FromArgb(100, 100, 100));
            bmp.SetPixel(3, 1, Color.FromArgb(230, 230, 230));
            bmp.Save(png);
        }
        var sheet = RasterSheet(png);
        sheet.SetToBW();
        var res = (Bitmap)sheet.GetImageDrawing().ImageDefinition.Image.Image;
        Col(Color.Black, res.GetPixel(0, 0));
        Col(Color.White, res.GetPixel(3, 1));
        System.IO.File.Delete(png);
    }

    [Fact]
    public void GetAlcLayersNamesEachXrefsOwnFile()
    {
        var doc = NewDoc();
        var files = new[] { SlipDocs.Temp(".vdml"), SlipDocs.Temp(".vdml") };
        foreach (string f in files)
        {
            var x = NewDoc();
            x.GetLayer("W");
            Assert.True(x.SaveAs(f));
            doc.AddExternalReference(Path.GetFileNameWithoutExtension(f), f);
        }
        // Both files hold a layer named W, and each description carries the xref's own file name,
        // so the two are told apart.
        var descr = doc.GetAlcLayers(null).Select(l => l.Descr).ToList();
        foreach (string f in files)
        {
            Assert.Contains("W (XREF " + Path.GetFileName(f) + ")", descr);
            File.Delete(f);
        }
    }

    // ---- vdLayerExt

    [Fact]
    public void NonVisibleLineWeight()
    {
        var doc = NewDoc();
        var lr = doc.Layers.Add("L");
        lr.setDocumentDefaults();
        var ln = Line(doc, 0, 0, 1, 0, lr);
        vdRect r = Hatched(doc, lr), r1 = Hatched(doc, lr);
        r1.SetXProp("FigType", "1");
        // For the non-visible setting the layer stores LW_070 while GetLineWeight reports 1000.
        // The plain line keeps the layer's line type, and a hatched rectangle gets INVISIBLE.
        lr.SetLineWeight(vdLayerExt.NonVisibleLineTypeId);
        Assert.Equal((VdConstLineWeight.LW_070, 1000), (lr.LineWeight, lr.GetLineWeight()));
        Assert.Same(lr.LineType, ln.LineType);
        Assert.Equal("INVISIBLE", r.LineType.Name);
        lr.SetLineWeight((int)VdConstLineWeight.LW_50);
        Assert.Equal((int)VdConstLineWeight.LW_50, lr.GetLineWeight());
        // With a visible weight again, the hatched rectangle and the line go back to DASHED0,
        // while the rectangle marked FigType 1 gets SOLID.
        Assert.Equal(("DASHED0", "SOLID", "DASHED0"), (r.LineType.Name, r1.LineType.Name, ln.LineType.Name));
        // A null layer reports the non-visible id instead of throwing.
        Assert.Equal(vdLayerExt.NonVisibleLineTypeId, ((vdLayer)null).GetLineWeight());
    }

    [Fact]
    public void FreezingTheActiveLayer()
    {
        var doc = NewDoc();
        var a = doc.Layers.Add("A");
        doc.ActiveLayer = a;
        doc.Layer0().SetFrozen(true);
        // Freezing the active layer also turns it off, thaws layer 0 and makes layer 0 active.
        a.SetFrozen(true);
        Assert.True(a.Frozen && !a.On && a.IsFrozen() && !doc.Layer0().IsFrozen());
        Assert.Same(doc.Layer0(), doc.ActiveLayer);
        // Freezing layer 0 while it is active has no effect.
        doc.Layer0().SetFrozen(true);
        Assert.False(doc.Layer0().IsFrozen());
        var off = doc.Layers.Add("OFF");
        off.On = false;
        // A layer that is only switched off counts as frozen, but not once it is deleted.
        Assert.True(off.IsFrozen());
        off.Deleted = true;
        Assert.False(off.IsFrozen());
    }

    [Fact]
    public void LayerToGrayKeepsOrDropsHatch()
    {
        var doc = NewDoc();
        var lr = doc.Layers.Add("L");
        var r = Hatched(doc, lr);
        r.PenColor = new vdColor(Color.Red);
        // With true, the hatch keeps a fill in the second colour; with false, its fill mode
        // becomes none.
        lr.AllEntitiesToGray(Color.Gray, Color.Silver, true);
        Assert.True(r.PenColor.ByLayer);
        Col(Color.Silver, r.HatchProperties.FillColor.SystemColor);
        lr.AllEntitiesToGray(Color.Gray, Color.Silver, false);
        Assert.Equal(VdConstFill.VdFillModeNone, r.HatchProperties.FillMode);
    }

    [Fact]
    public void ClearDeleteDuplicate()
    {
        var doc = NewDoc();
        var lr = doc.Layers.Add("L");
        doc.Layers.Add("L_1");
        Line(doc, 0, 0, 3, 0, lr);
        // L_1 is taken, so the duplicate is named L_2 and gets a copy of the 3-long line.
        var dup = lr.Duplicate();
        Assert.Equal("L_2", dup.Name);
        Assert.Equal(3, ((vdLine)Assert.Single(dup.GetReferenceObjects())).Length(), 9);
        doc.ActiveLayer = lr;
        // Clear returns true because it removed figures, and it moves the active layer to 0; on
        // the now empty layer it returns false.
        Assert.True(lr.Clear());
        Assert.Same(doc.Layer0(), doc.ActiveLayer);
        Assert.Empty(lr.GetReferenceObjects());
        Assert.False(lr.Clear());
        // Delete marks the layer, prefixes its name with DELETED_ and takes its copied line out of
        // the model.
        dup.Delete();
        Assert.True(dup.Deleted);
        Assert.StartsWith("DELETED_", dup.Name);
        Assert.Empty(doc.Model.Entities);
    }

    [Fact]
    public void LayerFigureIdsAndResults()
    {
        var doc = NewDoc();
        var lr = doc.Layers.Add("L");
        vdLine a = Line(doc, 0, 0, 1, 0, lr), b = Line(doc, 0, 0, 2, 0, lr);
        b.SetXProp("Tag", "t");
        // Figures are numbered 1, 2 in the order they are added, and the next id is one past the
        // last.
        Assert.Equal((1UL, 2UL, 3UL), (a.LrFigId(), b.LrFigId(), lr.GetNextLrId()));
        Assert.Same(b, lr.GetFigByLrFigId(2));
        Assert.Null(lr.GetFigByLrFigId(0));
        // The property value is matched regardless of case: "T" finds the figure tagged "t".
        Assert.Same(b, lr.GetObjectInLayer("Tag", "T"));
        lr.SetXProp("MSRMNTValue", "12.5");
        // MSRMNTValue shows as a result only on a measurement layer. It is then formatted with the
        // current culture, as 12.5.ToString() does.
        Assert.Equal("", lr.MeasurementRes());
        lr.SetXProp("MSRMNTGID", "g");
        Assert.Equal(12.5.ToString(), lr.MeasurementRes());
        lr.DeleteXProp("MSRMNTGID");
        Assert.False(lr.IsMeasurementLayer());
    }
}
