/*
 * Tests for the data passes and project-domain operations, run against a datastore file from
 * TestEnv. The constructor registers a ProjectsControl as a notification client and opens the
 * datastore, and Dispose closes, unregisters and removes them. Each test seeds alcPMDrawings and
 * alcPMMeasurements rows under project P with uncompressed documents, runs one pass or operation,
 * and reads the rows back. A first byte of 0x1f shows which documents the code wrote back.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using DevExpress.XtraEditors;
using HostServices;
using ILVSLib.Datastores;
using ILVSLib.Notifications;
using VectorDraw.Geometry;
using VectorDraw.Professional.Components;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using Xunit;

namespace valleNia.Tests
{
    /// <summary>
    /// The data passes and the project's domain (J7–J10, J17, J22, J27) on a datastore file, with the
    /// projects control registered as the start does.
    /// </summary>
    public class DomainTests : IDisposable
    {
        /// <summary>
        /// Gives the datastore file name and the Spec that the passes and Proj() use.
        /// </summary>
        readonly TestEnv m_Env = new TestEnv();
        readonly ProjectsControl m_Ctrl = new ProjectsControl();
        readonly Datastore m_Ds;
        /// <summary>
        /// Project GID for every seeded row and for the project lookup in Proj().
        /// </summary>
        readonly Guid P = Guid.NewGuid();

        public DomainTests()
        {
            NotificationsManager.AddNotificationClient(m_Ctrl);
            m_Ds = new Datastore(m_Env.FileName);
            // Recorded collects the message boxes shown, so tests asserting it is empty see only
            // messages from their own run.
            XtraMessageBox.Recorded.Clear();
        }

        public void Dispose()
        {
            // Asks the control to close before it is unregistered and the environment is disposed.
            NotificationsManager.GetData(new ApplicationNotificationMessage(ApplicationNotificationCode.ProjectsControlClose, null));
            NotificationsManager.RemoveNotificationClient(m_Ctrl);
            m_Env.Dispose();
        }

        #region Data
        static vdDocument NewDoc() { return new vdDocumentComponent().Document; }

        static vdPolyline Pl(vdDocument doc, vdLayer lr, bool closed, params double[] xyz)
        {
            vdPolyline pl = new vdPolyline(doc);
            // Reads coordinates in x, y, z triples; a length not divisible by three makes the last
            // read run past the array and throw.
            for (int i = 0; i < xyz.Length; i += 3) pl.VertexList.Add(new Vertex(xyz[i], xyz[i + 1], xyz[i + 2]));
            pl.Flag = closed ? VdConstPlineFlag.PlFlagCLOSE : VdConstPlineFlag.PlFlagOPEN;
            pl.Layer = lr;
            doc.Model.Entities.AddItem(pl);
            return pl;
        }

        static vdLine Ln(vdDocument doc, vdLayer lr, double x1, double y1, double x2, double y2)
        {
            vdLine ln = new vdLine(doc, new gPoint(x1, y1), new gPoint(x2, y2));
            ln.Layer = lr;
            doc.Model.Entities.AddItem(ln);
            return ln;
        }

        static vdLayer Layer(vdDocument doc, string name, string key, string value)
        {
            vdLayer lr = doc.GetLayer(name);
            // A null key only creates or fetches the layer.
            if (key != null) lr.SetXProp(key, value);
            return lr;
        }

        /// <summary>
        /// The main drawing of a sheet: block of the drawing drngId inserted at (x, y).
        /// </summary>
        static vdInsert Main(vdDocument doc, Guid drngId, double x, double y)
        {
            vdBlock blk = doc.Blocks.Add("Drawing");
            // Marks the block as the sheet's main drawing and links it to the drawing's GID.
            blk.SetXProp("XRefIsMain", "1");
            blk.SetXProp("SheetDrawingGID", drngId.ToString());
            vdLine ln = new vdLine(doc, new gPoint(0, 0), new gPoint(100, 50));
            blk.Entities.AddItem(ln);
            return doc.AddInsert("Drawing", new gPoint(x, y));
        }

        /// <summary>
        /// Stored uncompressed, so a blob the program has written back (gzip) is told apart.
        /// </summary>
        static byte[] Plain(vdDocument doc)
        {
            // Without compression the stored blob does not start with the gzip magic byte 0x1f
            // that Saved looks for.
            doc.FileProperties.CompressionMethod = vdFileProperties.Compression.None;
            return doc.ToStream(true).ToArray();
        }

        /// <summary>
        /// 0x1f is the first gzip magic byte, so true means the program rewrote the blob after the
        /// test stored it with Plain.
        /// </summary>
        static bool Saved(DataRow dr) { return ((byte[])dr["DRNGDoc"])[0] == 0x1f; }

        void AddDrawing(Guid id, Guid drawingOf, vdDocument doc)
        {
            // A null doc stores null in DRNGDoc, giving a drawing row with no document.
            m_Ds.Execute("Insert Into alcPMDrawings (DRNGProjGID, DRNGGID, DRNGDrawingGID, DRNGDoc) Values (@p0, @p1, @p2, @p3)", P, id, drawingOf, doc == null ? null : Plain(doc));
        }

        void AddMsrmnt(Guid gid, string lrgid, string descr, double value = 0)
        {
            // Line width and line position are fixed at 1 for every seeded measurement.
            m_Ds.Execute("Insert Into alcPMMeasurements (MSRMNTProjGID, MSRMNTGID, MSRMNTLRGID, MSRMNTDescr, MSRMNTValue, MSRMNTLineWidth, MSRMNTLinePosition) Values (@p0, @p1, @p2, @p3, @p4, 1, 1)",
                P, gid, lrgid, descr, value);
        }

        DataRow Row(string table, string key, object id)
        {
            DataTable dt = m_Ds.CreateAndLoadDatatable(table, "Select * From " + table + " Where " + key + " = @p0", id);
            // Gives the first matching row, or null when none matches.
            return dt.Rows.Count == 0 ? null : dt.Rows[0];
        }

        vdDocument Stored(Guid id) { return vdDocumentExt.DocFromDataRow(Row("alcPMDrawings", "DRNGGID", id)); }

        IProjectDomainExt Proj()
        {
            // Finds the project through the notification clients; the as cast gives null if the
            // reply is not an IProjectDomainExt.
            return NotificationsManager.GetData(new ApplicationNotificationMessage(ApplicationNotificationCode.ProjectsControlFindProject, new GetProjectInfo() { DsSpec = m_Env.Spec, ProjId = P })) as IProjectDomainExt;
        }

        static double D(DataRow r, string c) { return Convert.ToDouble(r[c]); }
        #endregion

        [Fact]
        public void PassDataFromLayerToMeasurementMakesTheLayerDataMeasurementData()
        {
            Guid sheet = Guid.NewGuid(), m = Guid.NewGuid();
            vdDocument doc = NewDoc();
            vdLayer lr = Layer(doc, "Walls", "MSRMNTLRGID", "LR-1");
            // Instance properties are numbered 1 up to MeasurementInstancesCntr; the rest describe
            // the measurement itself.
            foreach (var kv in new[] { "MeasurementInstancesCntr=2", "MIJobType1=3", "MISign1=1", "MIData1=d1", "MIParams1=p1", "MIJobType2=4", "MISign2=-1", "MIData2=d2", "MIParams2=p2",
                "MSRMNTParamsDef=H;W", "MSRMNTCoef=2", "AnalysisInTriangles=true", "MSRMNTCustomGID=C1", "MSRMNTUnit=m2" })
                lr.SetXProp(kv.Split('=')[0], kv.Split('=')[1]);
            Pl(doc, lr, true, 0, 0, 0, 10, 0, 0, 10, 5, 0, 0, 5, 0);   // length 30, area 50
            Ln(doc, lr, 0, 0, 4, 0);                                   // length 4
            Pl(doc, lr, false, 0, 0, 0, 100, 0, 0).SetMsrmntXProp(MsrmntXPropsEnum.amMainPl, 1); // a band: left out
            // LR-none matches no measurement row, so this layer has no row to pass its data to.
            Ln(doc, Layer(doc, "Orphan", "MSRMNTLRGID", "LR-none"), 0, 0, 1, 1);
            AddDrawing(sheet, Guid.NewGuid(), doc);
            AddMsrmnt(m, "LR-1", "Walls");

            // The same spec is given as the project, library and application-management store.
            exnServices.ExnAppServices.PassDataFromLayerToMeasurement(new ExnDataStores() { Proj = m_Env.Spec, Lib = m_Env.Spec, AppMngmnt = m_Env.Spec });

            Assert.Equal("", string.Join("|", XtraMessageBox.Recorded));
            Assert.True(Saved(Row("alcPMDrawings", "DRNGGID", sheet)));
            vdDocument back = Stored(sheet);
            vdLayer walls = back.Layers.FindName("Walls");
            // The layer is re-keyed from the old MSRMNTLRGID to the measurement's GID, and the
            // instance and parameter properties are removed from it.
            Assert.Equal(m.ToString(), walls.GetXPropStr("MSRMNTGID"));
            Assert.Equal("", walls.GetXPropStr("MSRMNTLRGID") + walls.GetXPropStr("MIData1") + walls.GetXPropStr("MSRMNTCoef") + walls.GetXPropStr("MeasurementInstancesCntr"));
            Assert.Null(back.Layers.FindName("Orphan"));
            Assert.Equal(100, ILVSLib.ilLIB.s2d(walls.GetXPropStr("MSRMNTValue")), 6);

            DataRow r = Row("alcPMMeasurements", "MSRMNTGID", m);
            Assert.Equal(new object[] { "H;W", 2.0, 1L, "C1" }, new[] { r["MSRMNTParamsDef"], r["MSRMNTCoef"], r["MSRMNTAnalysisInTriangles"], r["MSRMNTCustomMeasurementGID"] });
            // The coefficient 2 scales each total: 2 figures give count 4, lengths 30 + 4 give 68,
            // and area 50 gives 100. The band polyline is not counted. The value is 100, the
            // scaled area.
            Assert.Equal(new[] { 4.0, 68, 100, 100 }, new[] { D(r, "MSRMNTCount"), D(r, "MSRMNTLength"), D(r, "MSRMNTArea"), D(r, "MSRMNTValue") });
            DataTable inst = m_Ds.CreateAndLoadDatatable("i", "Select * From alcPMMeasurementInstances Where MIMsrmntGID = @p0 Order By MINo", m);
            // Each instance becomes a row numbered by MINo. The first takes the layer name as
            // description, and the second gets " - 2" added.
            Assert.Equal(new[] { "1 3 1 d1 p1 Walls", "2 4 -1 d2 p2 Walls - 2" },
                inst.Rows.Cast<DataRow>().Select(i => string.Join(" ", new[] { "MINo", "MIJobType", "MISign", "MIData", "MIParams", "MIDescr" }.Select(c => i[c].ToString()))));
        }

        [Fact]
        public void PassDataKeepsOneMeasurementParamsForType1AndSkipsLayersWithoutInstances()
        {
            Guid sheet = Guid.NewGuid(), m = Guid.NewGuid(), m2 = Guid.NewGuid();
            vdDocument doc = NewDoc();
            vdLayer lr = Layer(doc, "A", "MSRMNTLRGID", "LR-A");
            foreach (var kv in new[] { "MeasurementInstancesCntr=2", "MIParams1=shared", "MIParams2=own", "MSRMNTCoef=1" }) lr.SetXProp(kv.Split('=')[0], kv.Split('=')[1]);
            Ln(doc, lr, 0, 0, 3, 0);
            Ln(doc, Layer(doc, "B", "MSRMNTLRGID", "LR-B"), 0, 0, 7, 0);
            AddDrawing(sheet, Guid.NewGuid(), doc);
            AddMsrmnt(m, "LR-A", "A");
            AddMsrmnt(m2, "LR-B", "B");
            // Type 1 is set on measurement m only, not on m2.
            m_Ds.Execute("Update alcPMMeasurements Set MSRMNTType = @p1 Where MSRMNTGID = @p0", m, 1);

            exnServices.ExnAppServices.PassDataFromLayerToMeasurement(new ExnDataStores() { Proj = m_Env.Spec, Lib = m_Env.Spec, AppMngmnt = m_Env.Spec });

            Assert.Equal("", string.Join("|", XtraMessageBox.Recorded));
            DataTable inst = m_Ds.CreateAndLoadDatatable("i", "Select MIParams From alcPMMeasurementInstances Where MIMsrmntGID = @p0 Order By MINo", m);
            // Under type 1 both instances take the first instance's parameters, not their own.
            Assert.Equal(new[] { "shared", "shared" }, inst.Rows.Cast<DataRow>().Select(i => i[0].ToString()));
            // a layer without instance data is re-keyed and calculated, without instance rows
            Assert.Equal(0L, m_Ds.CreateAndLoadDatatable("n", "Select Count(*) From alcPMMeasurementInstances Where MIMsrmntGID = @p0", m2).Rows[0][0]);
            // Layer B has no MSRMNTCoef, and its value is the plain 7 length of its line.
            Assert.Equal(7, D(Row("alcPMMeasurements", "MSRMNTGID", m2), "MSRMNTValue"), 6);
            Assert.Equal(m2.ToString(), Stored(sheet).Layers.FindName("B").GetXPropStr("MSRMNTGID"));
        }

        [Fact]
        public void UpdateSheetsFlattensAndSavesOnlyTheChangedSheets()
        {
            Guid a = Guid.NewGuid(), b = Guid.NewGuid(), ma = Guid.NewGuid(), mb = Guid.NewGuid();
            vdDocument docA = NewDoc();
            // Measurement layer whose polyline rises in z.
            Pl(docA, Layer(docA, "MA", "MSRMNTGID", ma.ToString()), false, 0, 0, 0, 3, 0, 4);   // 5 long in 3D, 3 flat
            Ln(docA, Layer(docA, "Orphan", "MSRMNTGID", Guid.NewGuid().ToString()), 0, 0, 1, 0);
            vdDocument docB = NewDoc();
            Pl(docB, Layer(docB, "MB", "MSRMNTGID", mb.ToString()), false, 0, 0, 0, 3, 0, 0);
            AddDrawing(a, Guid.NewGuid(), docA);
            AddDrawing(b, Guid.NewGuid(), docB);
            AddMsrmnt(ma, "", "A", 99);
            // Both rows start at 99 so a recalculation shows up.
            AddMsrmnt(mb, "", "B", 99);

            new UpdateSheets().Execute(m_Env.Spec);

            Assert.Equal("", string.Join("|", XtraMessageBox.Recorded));
            Assert.True(Saved(Row("alcPMDrawings", "DRNGGID", a)));
            // Sheet B's polyline is already flat, so it is not rewritten and its measurement keeps
            // 99.
            Assert.False(Saved(Row("alcPMDrawings", "DRNGGID", b)));
            vdDocument back = Stored(a);
            Assert.Null(back.Layers.FindName("Orphan"));
            // Every vertex of sheet A is flattened to z 0, and its measurement is recalculated
            // from the flat length 3, replacing 99.
            Assert.All(back.Layers.FindName("MA").GetReferenceObjects().Cast<vdPolyline>().SelectMany(p => p.VertexList), v => Assert.Equal(0, v.z));
            Assert.Equal(3, D(Row("alcPMMeasurements", "MSRMNTGID", ma), "MSRMNTValue"), 6);
            Assert.Equal(99, D(Row("alcPMMeasurements", "MSRMNTGID", mb), "MSRMNTValue"));
        }

        [Fact]
        public void AdjustSheetFiguresMovesMeasurementAndSpecialLayersToTheOrigin()
        {
            Guid sheet = Guid.NewGuid(), drawing = Guid.NewGuid();
            vdDocument doc = NewDoc();
            // The main drawing sits at (5, 3), and the measurement and Plain lines start at the
            // same point.
            Main(doc, drawing, 5, 3);
            Ln(doc, Layer(doc, "M", "MSRMNTGID", Guid.NewGuid().ToString()), 5, 3, 15, 3);
            Ln(doc, doc.GetLayer(SpecialLayers.Notes), 6, 4, 7, 4);
            Ln(doc, Layer(doc, "Plain", null, null), 5, 3, 6, 3);
            AddDrawing(sheet, drawing, doc);
            // The drawing the sheet refers to, stored with no drawing of its own.
            AddDrawing(drawing, Guid.Empty, NewDoc());

            Func<string> where = () =>
            {
                vdDocument d = Stored(sheet);
                Func<string, gPoint> start = n => ((vdLine)d.Layers.FindName(n).GetReferenceObjects()[0]).StartPoint;
                return string.Join(" ", new[] { d.MainDrawing().InsertionPoint, start("M"), start("Notes"), start("Plain") }.Select(p => p.x + "," + p.y));
            };
            exnServices.ExnAppServices.AdjustSheetFigures_AceERP(m_Ds);
            // The main insert goes to the origin, and the measurement and Notes lines move with it
            // by (-5, -3): (6, 4) becomes (1, 1). The Plain layer stays at (5, 3).
            Assert.Equal("0,0 0,0 1,1 5,3", where());
            exnServices.ExnAppServices.AdjustSheetFigures_AceERP(m_Ds);
            // A second run finds the main drawing at the origin already and changes nothing.
            Assert.Equal("0,0 0,0 1,1 5,3", where());
            Assert.False(Saved(Row("alcPMDrawings", "DRNGGID", drawing)));   // a drawing, not a sheet
        }

        [Fact]
        public void SetDrawingsTypesMarksImagesAndVectors()
        {
            Guid img = Guid.NewGuid(), vec = Guid.NewGuid(), none = Guid.NewGuid();
            vdDocument docI = NewDoc();
            docI.Model.Entities.AddItem(new vdImage(docI));
            vdDocument docV = NewDoc();
            Ln(docV, docV.GetLayer("0"), 0, 0, 1, 1);
            AddDrawing(img, Guid.Empty, docI);
            AddDrawing(vec, Guid.Empty, docV);
            AddDrawing(none, Guid.Empty, null);

            exnServices.ExnAppServices.SetDrawingsTypes(m_Env.Spec);

            // The image document is typed as an image, the line document as a vector, and a row
            // without a document also as a vector.
            Assert.Equal(new[] { (long)DrawingType.dtImage, (long)DrawingType.dtVector, (long)DrawingType.dtVector },
                new[] { img, vec, none }.Select(id => (long)Row("alcPMDrawings", "DRNGGID", id)["DRNGType"]));
        }

        [Fact]
        public void SheetFlagsAreKeptPerSheetAndBlackAndWhiteRecolours()
        {
            Guid sheet = Guid.NewGuid(), other = Guid.NewGuid();
            vdDocument doc = NewDoc();
            Main(doc, Guid.NewGuid(), 0, 0);
            vdLayer walls = Layer(doc, "Walls", null, null);
            walls.PenColor = new vdColor(Color.Red);
            vdLayer msr = Layer(doc, "M", "MSRMNTGID", Guid.NewGuid().ToString());
            msr.PenColor = new vdColor(Color.Blue);
            IProjectDomainExt proj = Proj();

            SheetFlags flags = SheetFlags.Load(proj, sheet, doc);
            Assert.False(flags.IsBW);
            bool? prepared = null;
            // Switching to black and white calls the callback with true. Plain layers take
            // BWLayerColor, while the measurement layer keeps its blue.
            flags.SetDocBackgroundColor(true, bw => prepared = bw);

            Assert.True(prepared);
            Assert.Equal(DrngLayerProps.BWLayerColor.ToArgb(), walls.PenColor.SystemColor.ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), msr.PenColor.SystemColor.ToArgb());
            SheetFlags back = SheetFlags.Load(proj, sheet, doc);
            Assert.True(back.IsBW);
            // Reloading shows the flag was stored for this sheet, with Walls' red kept in its
            // layer props; the measurement layer has none.
            Assert.Equal(Color.Red.ToArgb(), back.GetLayerProps("Walls").Color);
            Assert.Null(back.GetLayerProps("M"));
            // The flag belongs to the sheet GID, so another sheet on the same document is not
            // black and white.
            Assert.False(SheetFlags.Load(proj, other, doc).IsBW);
        }

        [Fact]
        public void DrawScaleAndFormatDimUseTheDrawingsProperties()
        {
            Guid drawing = Guid.NewGuid();
            AddDrawing(drawing, Guid.Empty, NewDoc());
            // The scale spec is a key=value list; DecimalsNo 3 drives FormatDim below.
            m_Ds.Execute("Update alcPMDrawings Set DRNGScaleSpec = @p1, DRNGUnit = @p2, DRNGDecimalsNo = @p3 Where DRNGGID = @p0", drawing, "GlobalScale=1:50;XDimLen=10", "m", 3);
            vdDocument doc = NewDoc();
            Main(doc, drawing, 0, 0);
            IProjectDomainExt proj = Proj();

            doc.DrawScale(proj);

            vdText txt = doc.GetLayer(SpecialLayers.Notes).GetReferenceObjects().OfType<vdText>().Single();
            // The label is written to the Notes layer with two spaces before the unit in brackets.
            Assert.Equal("Scale 1:50  (m)", txt.TextString);
            // 1.23456 rounded to the drawing's 3 decimals gives 1.235; without a main drawing, the
            // default gives 1.23.
            Assert.Equal("1.235", doc.FormatDim(1.23456, proj));
            Assert.True(doc.ScaleSpecItemExists(ScaleSpecItems.XDimLen, proj));
            // a sheet without a main drawing takes the default properties
            Assert.Equal("1.23", NewDoc().FormatDim(1.23456, proj));
        }

        /// <summary>
        /// A measurement layer of width 1 on the left, with one figure expanded by the multiline.
        /// </summary>
        vdFigure Banded(vdDocument doc, Guid m, vdFigure fig)
        {
            AddMsrmnt(m, "", "Band");
            vdLayer lr = Layer(doc, "M", "MSRMNTGID", m.ToString());
            // Band width 1 and line position 1 are set on the layer to match the seeded
            // measurement row.
            lr.SetMsrmntXProp(MsrmntXPropsEnum.MSRMNTLineWidth, 1);
            lr.SetMsrmntXProp(MsrmntXPropsEnum.MSRMNTLinePosition, 1);
            fig.Layer = lr;
            // Adds the band polyline for fig that BandSide then finds by amAuxFigType 1.
            AlcMultiline.AddFigure(Proj(), doc, fig);
            return fig;
        }

        /// <summary>
        /// The far side of the band polyline from the main line along x: its y of largest size.
        /// </summary>
        static double BandSide(vdDocument doc)
        {
            var bands = doc.Layers.FindName("M").GetReferenceObjects().Cast<vdFigure>()
                .Where(f => f.GetMsrmntXPropInt(MsrmntXPropsEnum.amAuxFigType) == 1).Cast<vdPolyline>().ToList();
            Assert.Single(bands);
            // The main line lies on y = 0, so the vertex y farthest from it is the band's far
            // edge, and its sign gives the side.
            return bands[0].VertexList.Select(v => v.y).OrderBy(y => -Math.Abs(y)).First();
        }

        [Fact]
        public void ChangeDirectionSwapsTheSideAndKeepsTheBandWhereItWas()
        {
            Guid m = Guid.NewGuid();
            vdDocument doc = NewDoc();
            vdPolyline pl = (vdPolyline)Banded(doc, m, new vdPolyline(doc, new Vertexes { new Vertex(0, 0, 0), new Vertex(10, 0, 0) }));
            double side = BandSide(doc);
            // The band lies at the layer's width, 1, from the line.
            Assert.Equal(1, Math.Abs(side), 6);

            AlcMultiline.ChangeDirection(Proj(), pl);

            // The polyline is reversed and its line position goes from 1 to 2 on the layer and in
            // the row. The band stays on the same side, so BandSide is unchanged.
            Assert.Equal(new[] { 10.0, 0 }, pl.VertexList.Select(v => v.x));
            Assert.Equal(2, pl.Layer.GetMsrmntXPropInt(MsrmntXPropsEnum.MSRMNTLinePosition));
            Assert.Equal(side, BandSide(doc), 6);
            DataRow r = Row("alcPMMeasurements", "MSRMNTGID", m);
            Assert.Equal(2L, r["MSRMNTLinePosition"]);
            // The row's length is recalculated as the 10 of the polyline.
            Assert.Equal(10, D(r, "MSRMNTLength"), 6);
            // a line and a rect are reversed themselves; a text on the layer is passed over
            vdDocument doc2 = NewDoc();
            vdLine ln = (vdLine)Banded(doc2, Guid.NewGuid(), new vdLine(doc2, new gPoint(0, 0), new gPoint(10, 0)));
            doc2.Model.Entities.AddItem(new vdText(doc2) { TextString = "t", Layer = ln.Layer });
            AlcMultiline.ChangeDirection(Proj(), ln);
            Assert.Equal("10,0 0,0", FigureTests.Pts(new[] { ln.StartPoint, ln.EndPoint }));
            Assert.Equal(side, BandSide(doc2), 6);
            vdDocument doc3 = NewDoc();
            vdRect rc = (vdRect)Banded(doc3, Guid.NewGuid(), new vdRect(doc3, new gPoint(0, 0), 10, 5, 0));
            AlcMultiline.ChangeDirection(Proj(), rc);
            // After the change the rectangle's outline runs the other way round, from (0, 0) up to
            // (0, 5) first.
            Assert.Equal("0,0 0,5 10,5 10,0", FigureTests.Pts(rc.ToPolyline(false).VertexList));
        }

        [Fact]
        public void ChangeOffsetSideOfALineRedrawsItsBandAtFullWidthOnTheOtherSide()
        {
            Guid m = Guid.NewGuid();
            vdDocument doc = NewDoc();
            vdFigure ln = Banded(doc, m, new vdLine(doc, new gPoint(0, 0), new gPoint(10, 0)));
            double side = BandSide(doc);

            AlcMultiline.ChangeOffsetSide(Proj(), ln);

            // The band moves to the other side of the line at full width, and the row's line
            // position becomes 2.
            Assert.Equal(-side, BandSide(doc), 6);
            Assert.Equal(2L, Row("alcPMMeasurements", "MSRMNTGID", m)["MSRMNTLinePosition"]);
        }
    }
}
