/*
 * Checks, through xUnit facts, how extension methods behave on VectorDraw figures, layers,
 * documents and template settings. Each fact builds a fresh in-memory document with Doc and places
 * polylines with Pl. It then reads back return values, entity lists, XProperty strings or colours.
 * Fake answers interface calls from a lambda keyed on the called method's name, and Proj uses it
 * to supply origin and unit settings to the facts that attach calculation objects or draw origin
 * axes. The vdCompareExt block cache is static, so that fact clears it before and after use, and
 * the culture change is undone in a finally block.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using VectorDraw.Geometry;
using VectorDraw.Professional.Components;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Render;
using Xunit;

namespace valleNia.Tests
{
    /// <summary>An interface answered by name (get_X → value) for the contracts that callers hand in.</summary>
    public class Fake : RealProxy
    {
        /// <summary>
        /// Maps a called method's bare name, such as "get_UnitsType" for a property getter, to the
        /// value the call returns.
        /// </summary>
        readonly Func<string, object> f;
        /// <summary>
        /// Private, so instances come only through Of; base(t) makes the transparent proxy present
        /// type t.
        /// </summary>
        Fake(Type t, Func<string, object> f) : base(t) { this.f = f; }
        /// <summary>
        /// Every member call on the transparent proxy arrives here. The reply carries no out or ref
        /// arguments (null, count 0), so only plain return values are supplied.
        /// </summary>
        public override IMessage Invoke(IMessage msg)
        {
            var m = (IMethodCallMessage)msg;
            // The return value depends only on the method name, so overloads sharing a name get
            // the same answer.
            return new ReturnMessage(f(m.MethodName), null, 0, m.LogicalCallContext, m);
        }
        /// <summary>
        /// The proxy is returned cast to T, so every member call on the result goes through Invoke.
        /// </summary>
        public static T Of<T>(Func<string, object> f) { return (T)new Fake(typeof(T), f).GetTransparentProxy(); }
        /// <summary>A project whose drawings have decimal units and show the origin at (1, 2).</summary>
        public static IProjectDomainExt Proj()
        {
            // The (object) cast on the innermost branch gives the whole conditional chain the type
            // object; without it, `? 2.0 : null` has no type and does not compile. The answers are
            // boxed as int, bool and double, and any other member yields null.
            var props = Of<IDrawingProperties>(n => n == "get_UnitsType" ? 2 : n == "get_ShowOrigin" ? true : n == "get_OriginX" ? 1.0 : n == "get_OriginY" ? (object)2.0 : null);
            // Only GetDrawingProperties is answered; every other project member returns null.
            return Of<IProjectDomainExt>(n => n == "GetDrawingProperties" ? props : null);
        }
    }

    public class FigureTests
    {
        /// <summary>
        /// Each call creates a new document component and returns its document, so facts share no
        /// drawing state through it.
        /// </summary>
        internal static vdDocument Doc() { return new vdDocumentComponent().Document; }
        /// <summary>A polyline of (x, y, bulge) triples, added to the model on layer lr (or the active one).</summary>
        internal static vdPolyline Pl(vdDocument d, bool closed, params double[] v)
        {
            var pl = new vdPolyline(d);
            // Reads v in steps of three as x, y and bulge, with z fixed at 0; a length not
            // divisible by three throws IndexOutOfRangeException on v[i + 1] or v[i + 2]. The
            // bulge is the tangent of a quarter of the arc's sweep, so 1 gives a half circle and
            // tan(π/8) a quarter circle.
            for (int i = 0; i < v.Length; i += 3) pl.VertexList.Add(v[i], v[i + 1], 0, v[i + 2]);
            pl.Flag = closed ? VdConstPlineFlag.PlFlagCLOSE : VdConstPlineFlag.PlFlagOPEN;
            // The polyline is already in the model's entities when it is returned, so trims,
            // searches and counts over the model see it.
            d.Model.Entities.AddItem(pl);
            return pl;
        }
        /// <summary>
        /// Counter-clockwise corners (0,0), (10,0), (10,5), (0,5), closed and without arcs:
        /// perimeter 30, area 50.
        /// </summary>
        static vdPolyline Rect10x5(vdDocument d) { return Pl(d, true, 0, 0, 0, 10, 0, 0, 10, 5, 0, 0, 5, 0); }

        // ---- J25 polyline data
        [Fact]
        public void PolylineAreaAndInfoComeFromVerticesAndBulges()
        {
            // The first argument of GetPolylineArea matches the digits each expected value is
            // rounded to (2, then 3, then 2). The second argument switches from plan area (0) to
            // area by triangles (1).
            var d = Doc();
            var pl = Rect10x5(d);
            Assert.Equal(50, pl.GetPolylineArea(2, 0));
            var info = pl.GetInfo(2);
            // Twelve info lines are expected, counted as a sum of groups. Indices 0 and 1 end with
            // the perimeter 30 and the area 50, 3 to 6 hold the four side lengths numbered from 1,
            // and index 10 is the third entry of the last group of four.
            Assert.Equal(2 + 1 + 4 + 1 + 4, info.Count);
            Assert.EndsWith(": 30", info[0]);
            Assert.EndsWith(": 50", info[1]);
            Assert.Equal(new[] { "1 : 10", "2 : 5", "3 : 10", "4 : 5" }, info.Skip(3).Take(4));
            Assert.Equal("3 : 10/5", info[10]);
            pl.VertexList[0].Bulge = 1;   // half disc outside the first side
            // Bulge 1 on vertex 0 turns the 10-unit first side into a half circle of radius 5. The
            // area gains π·5²/2 ≈ 39.270, and the side length becomes 5π ≈ 15.708.
            Assert.Equal(Math.Round(50 + Math.PI * 25 / 2, 3), pl.GetPolylineArea(3, 0));
            Assert.Equal(Math.Round(5 * Math.PI, 6), Math.Round(pl.SideLength(pl.VertexList[0], pl.VertexList[1]), 6));
            // tilted: plan area 50, by triangles the true 10 x 5·√2; the helper property goes again
            pl.VertexList[0].Bulge = 0;
            // Raising the two vertices at y = 5 to z = 5 tilts the rectangle about the x axis. The
            // short sides grow to √(5² + 5²) = 5√2, so the area by triangles is 10·5√2 ≈ 70.71
            // while the plan area stays 50.
            pl.VertexList[2].z = 5; pl.VertexList[3].z = 5;
            Assert.Equal(50, pl.GetPolylineArea(2, 0));
            Assert.Equal(Math.Round(50 * Math.Sqrt(2), 2), pl.GetPolylineArea(2, 1));
            Assert.Equal("", pl.GetXPropStr("AnalysisInTriangles"));
            // An open polyline is expected to enclose no area, although its three points span a
            // triangle.
            Assert.Equal(0, Pl(d, false, 0, 0, 0, 10, 0, 0, 10, 5, 0).GetPolylineArea(2, 0));
        }

        [Fact]
        public void SideLengthsAreReadAndSetAlongTheOldDirections()
        {
            var pl = Pl(Doc(), false, 0, 0, 0, 10, 0, 0, 10, 5, 1, 0, 5, 0);
            // The third side, from (10,5) to (0,5), is an arc (bulge 1) and is reported as -1
            // instead of a length.
            Assert.Equal(new double[] { 10, 5, -1 }, pl.GetSideLengths());
            // Worked: 4 along (1,0) moves (10,0) to (4,0), and 2 along (0,1) moves (10,5) to
            // (4,2). The 0 for the arc side leaves the chord alone, so (0,5) shifts by the same
            // (-6,-3) to (-6,2).
            pl.SetSideLengths(new[] { 4.0, 2, 0 });
            // the arc keeps its shape: its end vertex moves with the one before it
            Assert.Equal(new double[] { 0, 0, 4, 0, 4, 2, -6, 2 }, pl.VertexList.SelectMany(v => new[] { Math.Round(v.x, 9), Math.Round(v.y, 9) }));
        }

        [Fact]
        public void FigureDataAndHeightsAreReadPerNodeOrPerSegment()
        {
            // Four vertices give four nodes. The open polyline has three segments and the closed
            // one four, and perNode follows which count the number of slash-separated values
            // matches.
            var d = Doc();
            var pl = Pl(d, false, 0, 0, 0, 10, 0, 0, 10, 5, 0, 0, 5, 0);
            string p = null; bool perNode = false;
            pl.SetXProp("FigData", "Height=1/2/3/4");
            // The values come back as strings, the name before "=" goes to p, and four values for
            // four nodes set perNode.
            Assert.Equal(new[] { "1", "2", "3", "4" }, pl.GetFigureData(ref p, ref perNode));
            Assert.Equal("Height", p); Assert.True(perNode);
            pl.SetXProp("FigData", "Length=1/2/3");
            // Three values match the three segments of the open polyline, so perNode turns false.
            Assert.Equal(3, pl.GetFigureData(ref p, ref perNode).Length);
            Assert.False(perNode);
            pl.Flag = VdConstPlineFlag.PlFlagCLOSE;   // 4 segments now
            // Once closed, nodes and segments both number four, so three values match neither and
            // null comes back.
            Assert.Null(pl.GetFigureData(ref p, ref perNode));
            pl.SetXProp("FigData", "Height=2/3;Width=1");
            // With two heights for four nodes, the last given value, 3, fills the remaining nodes.
            // The Width entry after the semicolon does not change the heights.
            Assert.Equal(new double[] { 2, 3, 3, 3 }, pl.GetNodesHeights("Height=9"));
            pl.DeleteXProp("FigData");
            // Without a FigData XProperty, the argument string supplies the height, 9 at every
            // node. A value that is not a number gives 0 at every node.
            Assert.Equal(new double[] { 9, 9, 9, 9 }, pl.GetNodesHeights("Height=9"));
            Assert.Equal(new double[] { 0, 0, 0, 0 }, pl.GetNodesHeights("Height=?"));
        }

        [Fact]
        public void SlopePolylineRisesFromTheFirstSide()
        {
            var d = Doc();
            // tan(π/8) is the bulge of a 90° sweep, because the bulge is the tangent of a quarter
            // of the sweep.
            double qb = Math.Tan(Math.PI / 8);   // quarter arc from (10,10) round (5,5) to (0,10)
            var pl = Pl(d, false, 0, 0, 0, 10, 0, 0, 10, 10, qb, 0, 10, 0);
            // The slope is 45° and the base height 1. The first side lies on y = 0 and stays at z
            // 1, while the vertices at y = 10 rise 10·tan 45° = 10 to z 11.
            var s = pl.GetPolylineInSlope(45, 1, true);
            Assert.Equal(new double[] { 1, 1, 11, 11 }, s.VertexList.Select(v => Math.Round(v.z, 9)));
            Assert.Equal(VdConstPlineFlag.PlFlagCLOSE, s.Flag);
            Assert.True(s.ExtrusionVector.z > 0);
            // the arc tilts with the plane: the centre (5,5) rises 5, so the arc sweeps acos(1/3)
            Assert.Equal(Math.Tan(Math.Acos(1.0 / 3) / 4), s.VertexList[2].Bulge, 9);
            // With the last argument true, the sloped copy is expected among the active layout's
            // entities.
            Assert.Contains(s, d.ActiveLayOut.Entities.Cast<vdFigure>());
            // a closing arc ends at vertex 0; a major arc (bulge 2) stays major
            Assert.Equal(2, Pl(d, true, 0, 0, 0, 10, 0, 0, 10, 10, 2).GetPolylineInSlope(0, 0, false).VertexList[2].Bulge, 9);
        }

        [Fact]
        public void RectsAndCirclesAreRecognisedAndReversed()
        {
            var d = Doc();
            var pl = Rect10x5(d);
            // The axis-aligned closed rectangle converts to a rect with width 10 along x and
            // height 5 along y.
            var r = pl.PolylineToRect();
            Assert.Equal(10, r.Width); Assert.Equal(5, r.Height);
            Assert.Equal(50, r.Area());
            Assert.Equal(new gPoint(10, 5), r.BoundingBox.Max);
            var inner = Pl(d, true, 1, 1, 0, 2, 1, 0, 2, 2, 0);
            // Containment is checked both ways: the small closed triangle lies inside the
            // rectangle, and each reverse question is expected to be false.
            Assert.True(inner.IsInside(pl) && pl.ContainsClosedPolyline(inner));
            Assert.False(pl.IsInside(inner) || inner.ContainsClosedPolyline(pl));
            // Moving the top corners to (11,5) and (1,5) keeps opposite sides parallel but loses
            // the right angles, so no rect comes back.
            pl.VertexList[2].x = 11; pl.VertexList[3].x = 1;   // a parallelogram
            Assert.Null(pl.PolylineToRect());
            // Two half arcs (bulge 1) from (0,0) to (10,0) and back form a full circle on a
            // 10-unit diameter: centre (5,0), radius 5. Vertex 2 repeats vertex 0 with bulge 0.
            var c = Pl(d, false, 0, 0, 1, 10, 0, 1, 0, 0, 0);
            var circle = c.PolylineToCircle();
            Assert.Equal(5, circle.Radius); Assert.Equal(new gPoint(5, 0), circle.Center);
            // With bulge 0.5, the return arc no longer closes a half circle, so the shape is not a
            // circle.
            c.VertexList[1].Bulge = 0.5;
            Assert.False(c.IsCircle());
            var o = Pl(d, false, 0, 0, 0.5, 10, 0, 0, 10, 5, 0);
            // Each arc's bulge moves to the vertex that now starts its segment and changes sign.
            // The 0.5 on (0,0)→(10,0) becomes -0.5 on (10,0), now index 1.
            o.ReversePolylineVertexes();
            Assert.Equal(new double[] { 10, 5, 10, 0, 0, 0 }, o.VertexList.SelectMany(v => new[] { v.x, v.y }));
            Assert.Equal(new[] { 0, -0.5, 0 }, o.VertexList.Select(v => v.Bulge));
            // Before this reverse, the order is (10,5), then (10,0) with bulge -0.5, then (0,0),
            // whose bulge 1 now marks the closing arc back to (10,5).
            o.Flag = VdConstPlineFlag.PlFlagCLOSE; o.VertexList[2].Bulge = 1;   // closed: the closing arc is kept
            o.ReversePolylineVertexes();
            // Traced: (0,0)→(10,0) was -0.5 in the other direction, so it becomes 0.5.
            // (10,0)→(10,5) stays 0, and the closing (10,5)→(0,0) was 1 from (0,0), so it becomes
            // -1.
            Assert.Equal(new[] { 0.5, 0, -1 }, o.VertexList.Select(v => v.Bulge));
        }

        // ---- J24 figures and XProperties
        [Fact]
        public void FiguresGetPerLayerIdsAndKeepTheirLabels()
        {
            // Ids are numbered per layer from 1 through the lrFigCounter XProperty on the layer. A
            // figure's id is kept in its own lrFigId XProperty, so asking again returns the stored
            // value without advancing the counter.
            var d = Doc();
            var lr = d.Layers.Add("M");
            // Puts the figure on lr and into the model, and returns it so calls can be chained.
            Func<vdFigure, vdFigure> on = f => { f.Layer = lr; d.Model.Entities.AddItem(f); return f; };
            var fig = on(Rect10x5(d));
            var other = on(new vdLine(d));
            Assert.Equal(1ul, fig.LrFigId()); Assert.Equal(2ul, other.LrFigId()); Assert.Equal(1ul, fig.LrFigId());
            Assert.Equal("2", lr.GetXPropStr("lrFigCounter")); Assert.Equal("1", fig.GetXPropStr("lrFigId"));
            Assert.Same(other, lr.GetFigByLrFigId(2));
            // A line with no document or layer gets id 0.
            Assert.Equal(0ul, new vdLine().LrFigId());   // no layer: no id
            // Each label is an insert on lr whose LabelType measurement XProperty holds the detail
            // type. It gets a layer id when LrFigId is first called on it.
            Func<FigDtlType, vdInsert> lbl = t => { var i = (vdInsert)on(new vdInsert(d)); i.SetMsrmntXProp(MsrmntXPropsEnum.LabelType, (int)t); return i; };
            vdInsert l1 = lbl(FigDtlType.amFigData), l2 = lbl(FigDtlType.Undefined), old = lbl(FigDtlType.amFigData);
            Assert.Equal(FigDtlType.amFigData, l1.FigLabelType()); Assert.Equal(FigDtlType.Undefined, fig.FigLabelType());
            // l1 and l2 take ids 3 and 4 here, after fig (1) and other (2).
            fig.SetFigLabelsHandles(l1.LrFigId()); fig.SetFigLabelsHandles(l2.LrFigId());
            // a label stored the old way, by handles, is moved to ids on both sides
            old.SetXProp("LabelFigHandle", fig.HandleId);
            fig.SetXProp("FigLabelsHandles", old.HandleId.ToString());
            // l2 is left out because its type is Undefined. Once the labels have been read, old
            // holds id 5, which is why the id list reads 3;4;5.
            Assert.Equal(new[] { l1, old }, fig.GetFigureLabels(FigDtlType.amFigData));
            Assert.Equal("3;4;5", fig.GetXPropStr("FigLabelsIds"));
            Assert.Equal("", fig.GetXPropStr("FigLabelsHandles")); Assert.Equal("", old.GetXPropStr("LabelFigHandle"));
            Assert.Equal("1", old.GetXPropStr("LabelFigId"));
            // Asking for Undefined returns every label of any type, three here.
            Assert.Equal(3, fig.GetFigureLabels(FigDtlType.Undefined).Count);
            // Clearing one type deletes those labels from the model and drops their ids, leaving 4
            // (l2).
            fig.ClearFigureLabels(FigDtlType.amFigData);
            Assert.Equal("4", fig.GetXPropStr("FigLabelsIds"));
            Assert.DoesNotContain(l1, d.Model.Entities); Assert.Contains(l2, d.Model.Entities);
            fig.ClearFigureLabels(FigDtlType.Undefined);
            // With no labels left, the result is null rather than an empty list.
            Assert.Null(fig.GetFigureLabels(FigDtlType.Undefined));
            Assert.DoesNotContain(l2, d.Model.Entities);
        }

        [Fact]
        public void XPropsAreCopiedSetAndFoundByName()
        {
            var d = Doc();
            var lr = d.Layers.Add("M");
            // Any value under MSRMNTGID marks the layer as a measurement layer, and deleting that
            // XProperty unmarks it.
            lr.SetMsrmntXProp(MsrmntXPropsEnum.MSRMNTGID, Guid.NewGuid());
            Assert.True(lr.IsMeasurementLayer());   // read back by its literal name
            lr.SetMsrmntXProp(MsrmntXPropsEnum.MSRMNTLineWidth, "2.5");
            Assert.Equal(2.5, lr.GetMsrmntXPropDouble(MsrmntXPropsEnum.MSRMNTLineWidth));
            // The stored text "2.5" reads as 2.5 as a double and 2 as an int.
            Assert.Equal(2, lr.GetMsrmntXPropInt(MsrmntXPropsEnum.MSRMNTLineWidth));
            lr.DeleteMsrmntXProp(MsrmntXPropsEnum.MSRMNTGID);
            Assert.False(lr.IsMeasurementLayer());
            var src = new vdLine(d); var dst = new vdLine(d);
            src.SetXProp("A", 5); src.SetXProp("N", null);
            dst.SetXProp("N", "kept");
            // With true, A is copied as the text "5", while src's null N does not overwrite dst's
            // "kept".
            dst.CopyXProps(src, true);
            Assert.Equal("5", dst.XPropVal("A")); Assert.Equal("kept", dst.XPropVal("N"));
            // UpdateXProp with null keeps the existing value, whereas SetXProp with null empties
            // it.
            dst.UpdateXProp("N", null); Assert.Equal("kept", dst.XPropValStr("N"));
            dst.SetXProp("N", null); Assert.Equal("", dst.GetXPropStr("N"));
            // Called on a null figure, the extension returns an empty string.
            Assert.Equal("", ((vdLine)null).XPropValStr("A"));
            // Without the argument no id is created. With true, a Guid is made once and the same
            // one is returned on later calls.
            Assert.Equal(Guid.Empty, src.alcId());
            Guid id = src.alcId(true);
            Assert.Equal(id, src.alcId(true));
            d.Model.Entities.AddItem(dst); d.Model.Entities.AddItem(src);
            // The document finds the figure in its model, the block finds it once it is added
            // there too, and the layer does not find it.
            Assert.Same(src, d.GetFigureByAlcId(id));
            var blk = d.Blocks.Add("B"); blk.Entities.AddItem(src);
            Assert.Same(src, blk.GetFigureByAlcId(id));
            Assert.Null(lr.GetFigureByAlcId(id));
            // Guid.ToString gives lower case, and the search value is upper case, so the match is
            // expected to ignore case.
            Assert.Same(src, d.Model.Entities.GetEntityOnXProp("AlcId", id.ToString().ToUpper()));
            src.Deleted = true;
            // Deleted figures are passed over even when their XProperty matches.
            Assert.Null(d.Model.Entities.GetEntityOnXProp("AlcId", id.ToString()));
            dst.SetXProp("KeepColor", 1); Assert.True(dst.KeepColor());
        }

        [Fact]
        public void TrimKeepsWhatLiesInsideTheRect()
        {
            var d = Doc();
            // The trim boundary is the 10×10 rect at the origin. The expected list at the end
            // shows what each figure below becomes.
            var rect = new vdRect(d, new gPoint(0, 0), 10, 10, 0);
            Func<vdFigure, vdFigure> add = f => { d.Model.Entities.AddItem(f); return f; };
            add(rect);
            // Crosses the left edge, so it is kept from (0,5) to (5,5).
            add(new vdLine(d, new gPoint(-5, 5), new gPoint(5, 5)));
            // Lies wholly outside, so it is absent from the live list.
            add(new vdLine(d, new gPoint(20, 20), new gPoint(30, 20)));
            add(new vdLine(d, new gPoint(1, 1), new gPoint(2, 2)));
            // The circle and both following arcs are centred on the right edge. The circle keeps
            // its left half, 90°–270°, and the upper half arc, 0°–180°, keeps 90°–180°.
            add(new vdCircle(d, new gPoint(10, 5), 2));
            add(new vdArc(d, new gPoint(10, 5), 2, 0, Math.PI));
            // Centred on the left edge, the sweep 300°→120° passes 0°. The inside half runs
            // 270°→90°, so 300°→90° remains.
            add(new vdArc(d, new gPoint(0, 5), 3, Globals.DegreesToRadians(300), Globals.DegreesToRadians(120)));   // through 0°
            // The second segment is a half circle of radius 3 from (0,2) to (0,8) about (0,5),
            // bending to positive x. It stays whole as 270°–90°, while the straight lead-in from x
            // = -5 ends on the edge and is dropped.
            Pl(d, false, -5, 2, 0, 0, 2, 1, 0, 8, 0);   // its half circle touches the rect at both ends
            // Centred on the right edge, the ellipse keeps its left half, 90°–270°.
            add(new vdEllipse(d) { Center = new gPoint(10, 5), MajorLength = 4, MinorLength = 2 });
            // Enters at (0,2), turns at (5,2) and leaves through (5,0), giving two lines in the
            // polyline's direction.
            Pl(d, false, -5, 2, 0, 5, 2, 0, 5, -5, 0);
            // This rect spans (5,4) to (15,6). Three pieces remain in its own direction: the
            // bottom up to x = 10, the top from x = 10 back to 5, and the left side.
            add(new vdRect(d, new gPoint(5, 4), 10, 2, 0));
            var blk = d.Blocks.Add("B");
            blk.Entities.AddItem(new vdLine(d, new gPoint(-1, 1), new gPoint(1, 1)));
            // The block's line (-1,1)–(1,1) shows up cut as a model line from (0,1) to (1,1),
            // while the insert itself ends up deleted.
            var ins = add(new vdInsert(d) { Block = blk, InsertionPoint = new gPoint(0, 0), Xscale = 1, Yscale = 1, Zscale = 1 });
            var hatch = add(new vdPolyhatch(d));
            // The text lies outside yet still appears as vdText, and DoTrim2 on it is expected to
            // return false.
            var txt = add(new vdText(d) { TextString = "t", InsertionPoint = new gPoint(20, 20) });
            add(new vdDimension(d) { DefPoint1 = new gPoint(1, 8), DefPoint2 = new gPoint(3, 8), LinePosition = new gPoint(2, 9) });
            // Of the two dimensions, one lies inside and this one straddles the right edge; only
            // one vdDimension remains afterwards.
            add(new vdDimension(d) { DefPoint1 = new gPoint(8, 8), DefPoint2 = new gPoint(12, 8), LinePosition = new gPoint(10, 9) });
            d.Model.Entities.TrimEntities(rect);
            // Rounds to 6 digits and prints with the invariant culture, so the expected strings do
            // not depend on the thread's culture.
            Func<double, string> r = v => Math.Round(v, 6).ToString(System.Globalization.CultureInfo.InvariantCulture);
            Func<double, string> deg = a => r(Math.Round(Globals.RadiansToDegrees(a), 1));
            // Each live figure becomes a code: L with its end points, A or E with start and end
            // angles in degrees, or else its type name. Sorting makes the comparison independent
            // of entity order.
            var live = d.Model.Entities.Where(f => !f.Deleted).Select(f =>
                f is vdLine ? "L" + r(((vdLine)f).StartPoint.x) + "," + r(((vdLine)f).StartPoint.y) + " " + r(((vdLine)f).EndPoint.x) + "," + r(((vdLine)f).EndPoint.y)
                : f is vdArc ? "A" + deg(((vdArc)f).StartAngle) + "-" + deg(((vdArc)f).EndAngle)
                : f is vdEllipse ? "E" + deg(((vdEllipse)f).StartAngle) + "-" + deg(((vdEllipse)f).EndAngle) : f.GetType().Name).OrderBy(x => x);
            Assert.Equal(new[] { "A270-90", "A300-90", "A90-180", "A90-270", "E90-270", "L0,1 1,1", "L0,2 5,2", "L0,5 5,5", "L1,1 2,2", "L10,6 5,6", "L5,2 5,0", "L5,4 10,4", "L5,6 5,4", "vdDimension", "vdRect", "vdText" }, live);
            Assert.True(ins.Deleted && hatch.Deleted);
            Assert.False(txt.DoTrim2(rect));
            var kept = new vdDimension(d) { DefPoint1 = new gPoint(8, 8), DefPoint2 = new gPoint(12, 8), LinePosition = new gPoint(10, 9) };
            // Trimmed alone with false, a copy of the straddling dimension is not deleted.
            kept.Trim2(rect, false);
            Assert.False(kept.Deleted);
            // an image keeps its pixels and is clipped: pixel y runs down from the top edge
            var def = new vdImageDef(); def.Image.Image = new Bitmap(100, 50);
            var img = new vdImage(d, def, new gPoint(0, 0), 10, 0);
            // Reading 10 as the image width gives 10 pixels per unit for the 100×50 bitmap. The
            // 2×2 clip then reaches pixel x 2·10 = 20, and, counted down from the top of 50 rows,
            // y 50 − 20 = 30.
            Assert.True(img.DoTrim2(new vdRect(d, new gPoint(0, 0), 2, 2, 0)));
            Assert.Contains(img.ClipBoundary, p => Math.Abs(p.x - 20) < 1e-9 && Math.Abs(p.y - 30) < 1e-9);
            Assert.DoesNotContain(img.ClipBoundary, p => p.x > 20 + 1e-9 || p.y < 30 - 1e-9);
        }

        [Fact]
        public void AttachCO2FigPutsTheCalculationObjectBeforeTheFigure()
        {
            var d = Doc();
            var lr = d.Layers.Add("M");
            var pl = Rect10x5(d); pl.Layer = lr;
            // Freezing lr lets the fact check that attaching leaves the layer unfrozen and the
            // active layer as it was.
            lr.SetFrozen(true);
            var act = d.ActiveLayer;
            int cntr = 2;
            // Each side is doubled (10 → 20.00, 5 → 10.00) and the area quadrupled (50 → 200), as
            // with a scale of 2. The object also enters the model ahead of the polyline.
            var alc = pl.AttachCO2Fig(new TemplateParams(), true, 2, 2, "Slab", ref cntr, Fake.Proj());
            Assert.Equal(6, cntr);   // one length text a side, numbered on from 2
            Assert.Same(alc, d.Model.Entities[0]); Assert.Same(pl, d.Model.Entities[1]);
            Assert.Equal(new[] { "3: 20.00", "4: 10.00", "5: 20.00", "6: 10.00", "200", "Slab" }, alc.coEntities.Cast<vdText>().Select(t => t.TextString));
            Assert.Equal(0.15, ((vdText)alc.coEntities[0]).Height, 9);
            // The figure keeps the calculation object's handle in CalcObjHandleId, and the
            // repeated call finds the object through it.
            Assert.Equal(alc.HandleId, pl.XPropVal("CalcObjHandleId"));
            Assert.False(lr.IsFrozen()); Assert.Same(act, d.ActiveLayer);
            cntr = 0;
            Assert.Same(alc, pl.AttachCO2Fig(null, true, 1, 2, "", ref cntr, null));   // found again by its handle
            // The repeated call adds nothing: the model still holds just the object and the
            // polyline.
            Assert.Equal(2, d.Model.Entities.Count);
            var r = new vdRect(d, new gPoint(0, 0), 2, 1, 0); d.Model.Entities.AddItem(r);
            // With the flag false, a 2×1 rect still gets one length text per side, so the counter
            // goes from 0 to 4.
            r.AttachCO2Fig(null, false, 1, 0, "", ref cntr, Fake.Proj());
            Assert.Equal(4, cntr);   // a length a side
        }

        [Fact]
        public void FiguresBecomePolylinesAndJoinOthers()
        {
            var d = Doc();
            var c = new vdCircle(d, new gPoint(1, 1), 2); d.Model.Entities.AddItem(c);
            c.SetXProp("X", 1);
            // With true, the polyline takes the circle's layer and joins the active layout;
            // converting a polyline returns that same object.
            var cp = c.ToPolyline(true);
            // A circle of radius 2 encloses π·2² = 4π.
            Assert.Equal(Math.PI * 4, cp.Area(), 9); Assert.True(cp.IsClosed);
            Assert.Same(c.Layer, cp.Layer); Assert.Contains(cp, d.ActiveLayOut.Entities);
            Assert.Same(cp, cp.ToPolyline(true));
            var e = new vdEllipse(d) { Center = new gPoint(0, 0), MajorLength = 4, MinorLength = 2 };
            e.SetXProp("X", 1);
            // With false, the polyline stays out of the layout. It still carries the ellipse's
            // XProperties, and its length matches to six digits.
            var ep = e.ToPolyline(false);
            Assert.Equal("1", ep.GetXPropStr("X")); Assert.DoesNotContain(ep, d.ActiveLayOut.Entities);
            Assert.Equal(e.Length(), ep.Length(), 6);
            // Side counts: 3 for an open four-vertex polyline, 4 for the closed rect, and 0 for a
            // circle.
            Assert.Equal(new[] { 3, 4, 0 }, new vdFigure[] { Pl(d, false, 0, 0, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0), Rect10x5(d), c }.Select(f => f.SidesNo()));
            // curves joined end to end, before the start too
            vdPolyline pl = null;
            // With pl null, the first figure starts a new polyline.
            new vdLine(d, new gPoint(0, 0), new gPoint(10, 0)).AddToPolyline(d, ref pl);
            Assert.True(new vdLine(d, new gPoint(10, 0), new gPoint(10, 5)).AddToPolyline(d, ref pl));
            // This polyline ends at (0,0), the current start, so its vertices go in front.
            Assert.True(Pl(d, false, -10, 0, 0, -5, 1, 0, 0, 0, 0).AddToPolyline(d, ref pl));
            // Neither end of (50,0)–(60,0) meets the polyline, so it is refused and pl is
            // unchanged.
            Assert.False(new vdLine(d, new gPoint(50, 0), new gPoint(60, 0)).AddToPolyline(d, ref pl));
            Assert.Equal(new double[] { -10, 0, -5, 1, 0, 0, 10, 0, 10, 5 }, pl.VertexList.SelectMany(v => new[] { v.x, v.y }));
            Assert.Contains(pl, d.ActiveLayOut.Entities);
            // arcs keep their sides whichever way a curve is joined
            vdPolyline bp = null;
            new vdLine(d, new gPoint(0, 0), new gPoint(10, 0)).AddToPolyline(d, ref bp);
            Pl(d, false, 10, 0, 1, 10, 10, 0).AddToPolyline(d, ref bp);       // starts at the end
            Pl(d, false, 20, 10, 0.5, 10, 10, 0).AddToPolyline(d, ref bp);    // ends at the end
            Pl(d, false, -10, 0, 0.5, 0, 0, 0).AddToPolyline(d, ref bp);      // ends at the start
            Pl(d, false, -10, 0, 0.25, -20, 0, 0).AddToPolyline(d, ref bp);   // starts at the start
            Assert.Equal("-20,0 -10,0 0,0 10,0 10,10 20,10", Pts(bp.VertexList));
            // Curves reversed to fit change sign and move to the vertex that now begins the arc:
            // the 0.5 arc ending at (10,10) and the 0.25 arc starting at (-10,0). Curves joined in
            // their own direction keep their bulge.
            Assert.Equal(new[] { -0.25, 0.5, 0, 1, -0.5, 0 }, bp.VertexList.Select(v => v.Bulge));
        }

        [Fact]
        public void FiguresAreHighlightedSelectedAndDeleted()
        {
            var d = Doc();
            var lr = d.Layers.Add("L");
            var l = new vdLine(d, new gPoint(0, 0), new gPoint(1, 1)) { Layer = lr };
            d.Model.Entities.AddItem(l);
            l.SetHighlight(true); Assert.True(l.HighLight);
            // A second add returns false, because the figure is already selected.
            Assert.True(l.AddToSelection()); Assert.False(l.AddToSelection());
            Assert.True(l.ShowGrips); Assert.Contains(l, d.GetGripsCollection());
            lr.Lock = true;
            l.Delete();
            // Delete still works on a locked layer and leaves the lock set.
            Assert.True(l.Deleted && lr.Lock);
            // only figures wholly inside the view (800 x 600 pixels, 100 units high, centred on 0,0) count
            Assert.True(new vdLine(d, new gPoint(0, 0), new gPoint(3, 4)).InVisibleArea());
            Assert.False(new vdLine(d, new gPoint(-500, -500), new gPoint(500, 500)).InVisibleArea());
            // a picked point: read from the input, its helper figure removed
            d.InputPoints.Enqueue(new gPoint(3, 4));
            // The queued point is returned for the prompt "pick", and afterwards the tooltip reads
            // empty.
            Assert.Equal(new gPoint(3, 4), d.GetTempPoint("pick"));
            Assert.Equal("", d.ToolTipText);
            // With nothing queued, the call returns null.
            Assert.Null(d.GetTempPoint());
            Assert.True(d.ActiveLayOut.Entities.All(f => f.Deleted || !(f is vdPoint)));
            // Three equal points in a row collapse to one, so four points become two.
            var pts = new gPoints { new gPoint(0, 0), new gPoint(0, 0), new gPoint(0, 0), new gPoint(1, 0) }.RemoveConsecutiveDuplicates();
            Assert.Equal(2, pts.Count);
            // Five values run evenly from 0 to 8 in steps of 8 / 4 = 2.
            Assert.Equal(new double[] { 0, 2, 4, 6, 8 }, vdArcExt.GetArcHeights(5, 0, 8));
            // a closed outline raised on heights: base ring, top ring, one face a side
            var pf = vdPolyfaceExt.AddPolyface(d, lr, new gPoints { new gPoint(0, 0), new gPoint(4, 0), new gPoint(4, 3), new gPoint(0, 0) }, new double[] { 1, 2, 3 }, 10);
            Assert.Equal(new double[] { 10, 10, 10, 11, 12, 13 }, pf.VertexList.Select(p => p.z));
            // Each face takes five entries, the fifth here -1. The first four are 1-based indices
            // base i, top i, top i+1, base i+1, and the last face wraps back to 1 and 4.
            Assert.Equal(new[] { 1, 4, 5, 2, -1, 2, 5, 6, 3, -1, 3, 6, 4, 1, -1 }, pf.FaceList);
        }

        // ---- J16 template parameters
        [Fact]
        public void TemplateParamsAreSavedAndReloadedThroughTheServices()
        {
            // The services are read inside a TestEnv, which is disposed when the using block ends.
            using (new TestEnv())
            {
                var sv = exnServices.ExnAppServices.InstanceServices;
                var p = TemplateParams.GetParams(sv);   // nothing stored yet: the defaults
                Assert.Equal(1.5, p.TextHeight); Assert.Equal("0.5;10.5;1", p.MeasuremntsTableColumnWidths);
                p.TextHeight = 2.5; p.DimensionsColor = Color.Green; p.ShowCount = true; p.XLSImageHeight = 100;
                p.WPsTableColumnWidths = "8; ;2"; p.MeasuremntsTableColumnWidths = "1;2.5;3";
                p.SaveParams(sv);
                var q = TemplateParams.GetParams(sv);
                Assert.Equal(2.5, q.TextHeight); Assert.Equal(Color.Green.ToArgb(), q.DimensionsColor.ToArgb());
                Assert.True(q.ShowCount); Assert.Equal(100, q.XLSImageHeight);
                // The blank middle entry of "8; ;2" is dropped, so two widths come back.
                Assert.Equal("8;2", q.WPsTableColumnWidths); Assert.Equal("1;2.5;3", q.MeasuremntsTableColumnWidths);
                var ci = System.Threading.Thread.CurrentThread.CurrentCulture;
                try
                {   // callers see the widths in the display number format
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                    // The same stored widths print with a decimal comma under de-DE. The culture
                    // is restored in finally, so later facts keep theirs.
                    Assert.Equal("1;2,5;3", q.MeasuremntsTableColumnWidths);
                }
                finally { System.Threading.Thread.CurrentThread.CurrentCulture = ci; }
            }
        }

        [Fact]
        public void TemplateWidthsAreCheckedAndEverySettingCopied()
        {
            var p = new TemplateParams();
            // Measurement widths need three numbers and WPs widths two. A wrong count or a
            // non-number throws ilMessageException, whose message names the count.
            var ex = Assert.Throws<ILVSLib.ilMessageException>(() => p.MeasuremntsTableColumnWidths = "1;2");
            Assert.Contains("three numbers", ex.Message);
            Assert.Contains("two numbers", Assert.Throws<ILVSLib.ilMessageException>(() => p.WPsTableColumnWidths = "9;x").Message);
            Assert.Throws<ILVSLib.ilMessageException>(() => p.WPsTableColumnWidths = "1;2;3");
            // A scale line width of 0 is replaced by 2.
            p.ScaleLineWidth = 0; Assert.Equal(2, p.ScaleLineWidth);
            // n is never changed, so properties of one kind all get the same value: 1.5 for
            // doubles, 1 for ints, ARGB(1,1,1) for colours, and flipped bools.
            int n = 1;
            foreach (var pi in typeof(TemplateParams).GetProperties().Where(x => x.CanWrite))
                pi.SetValue(p, pi.PropertyType == typeof(bool) ? !(bool)pi.GetValue(p) : pi.PropertyType == typeof(double) ? n + 0.5
                    : pi.PropertyType == typeof(int) ? n : pi.PropertyType == typeof(Color) ? (object)Color.FromArgb(n, n, n) : pi.Name[0] == 'W' ? "3;4" : "1;2;3", null);
            var q = new TemplateParams();
            q.CopyFrom(p);
            var all = typeof(TemplateParams).GetProperties();
            // Every public property is compared, read-only ones included, so CopyFrom has to carry
            // whatever feeds them.
            foreach (var pi in all) Assert.Equal(pi.GetValue(p), pi.GetValue(q));
            p.SetDefaults();
            // After SetDefaults, every property equals that of a fresh instance.
            foreach (var pi in all) Assert.Equal(pi.GetValue(new TemplateParams()), pi.GetValue(p));
        }

        [Fact]
        public void TemplateColoursAreKeptByIdAndAppliedAgain()
        {
            var d = Doc();
            var p = new TemplateParams { AreaSegmentsColor = Color.Green };
            var pl = Rect10x5(d); pl.HatchProperties = new vdHatchProperties(VdConstFill.VdFillModeSolid);
            // The first colour id drives the pen and the second the solid fill: blue from the
            // measurements default, green from AreaSegmentsColor.
            p.DefineColor(pl, TemplateColors.clrMeasurements, TemplateColors.clrAreaSegmentsColor);
            Assert.Equal(Color.Blue.ToArgb(), pl.PenColor.SystemColor.ToArgb()); Assert.Equal(Color.Green.ToArgb(), pl.HatchProperties.FillColor.SystemColor.ToArgb());
            // SetColor applies the stored ids again, so the changed MeasurementsColor reaches the
            // pen.
            p.MeasurementsColor = Color.Olive; p.SetColor(pl);
            Assert.Equal(Color.Olive.ToArgb(), pl.PenColor.SystemColor.ToArgb());
            // Once XPROP_COLOR_IS_SET is present, a later SetColor leaves the pen as it is.
            pl.SetXProp(TemplateParams.XPROP_COLOR_IS_SET, "1");
            p.MeasurementsColor = Color.Pink; p.SetColor(pl);
            Assert.Equal(Color.Olive.ToArgb(), pl.PenColor.SystemColor.ToArgb());
            var copy = new vdLine(d);
            // copy takes pl's ids, so it gets the current measurements colour, pink, although pl
            // itself stayed olive.
            p.DefineColor(copy, pl);   // takes the ids of the source
            Assert.Equal(Color.Pink.ToArgb(), copy.PenColor.SystemColor.ToArgb());
            var dim = new vdDimension(d);
            p.DefineColor(dim, TemplateColors.clrDimensionsColor, TemplateColors.clrNone);
            // The dimensions colour id colours the pen, dimension line, extension lines and text
            // alike, red by default.
            Assert.True(new[] { dim.PenColor, dim.DimLineColor, dim.ExtLineColor, dim.TextColor }.All(c => c.SystemColor.ToArgb() == Color.Red.ToArgb()));
            var circle = new vdCircle(d) { HatchProperties = new vdHatchProperties(VdConstFill.VdFillModeSolid) };
            p.DefineColor(circle, TemplateColors.clrByLayer, TemplateColors.clrNone);
            // clrByLayer makes the pen ByLayer, and clrNone as the fill id removes the hatch.
            Assert.True(circle.PenColor.ByLayer); Assert.Null(circle.HatchProperties);
            var blk = d.Blocks.Add("B"); var inner = new vdLine(d); blk.Entities.AddItem(inner);
            p.DefineColor(new vdInsert(d) { Block = blk }, TemplateColors.clrThumbnailBackgroundFigures, TemplateColors.clrNone);
            // For an insert, the colour goes to the block's entities, gray here.
            Assert.Equal(Color.Gray.ToArgb(), inner.PenColor.SystemColor.ToArgb());
            var lr = d.Layers.Add("L");
            p.DefineColor(lr, TemplateColors.clrByLayer, TemplateColors.clrNone);
            // On a layer, clrByLayer stores no pen colour id.
            Assert.Equal("", lr.GetXPropStr(TemplateParams.XPROP_PEN_COLOR_ID));
            p.DefineColor(lr, TemplateColors.clrDimensionsColor, TemplateColors.clrNone);
            Assert.Equal(Color.Red.ToArgb(), lr.PenColor.SystemColor.ToArgb());
        }

        [Fact]
        public void TemplateTextHeightsFollowTheScaleAndChangesOfIt()
        {
            var d = Doc();
            var p = new TemplateParams();   // text 1.5 → 0.15 in the drawing, arrows 3 → 0.3
            var t = new vdText(d) { Height = 9 };
            // Scale 2 halves the drawing height, 0.15 / 2 = 0.075, replacing the 9.
            p.DefineTextHeight(t, 2);
            Assert.Equal(0.075, t.Height);
            var dim = new vdDimension(d);
            p.DefineTextHeight(dim, 1);
            // At scale 1, dimensions take both the text height and the arrow size.
            Assert.Equal(0.15, dim.TextHeight); Assert.Equal(0.3, dim.ArrowSize);
            var blk = d.Blocks.Add("B"); var inner = new vdMText(d); blk.Entities.AddItem(inner);
            p.DefineTextHeight(new vdInsert(d) { Block = blk }, 0);   // no scale counts as 1
            Assert.Equal(0.15, inner.Height);
            var alc = new vdALCObject { ReferenceFigure = Rect10x5(d), prms = p };
            alc.SetUnRegisterDocument(d); alc.SetParams(true);
            // Scale 4 is kept as HeightScale and gives 0.15 / 4 = 0.0375 on every text.
            p.DefineTextHeight(alc, 4);
            Assert.Equal(4, alc.HeightScale);
            Assert.True(alc.coEntities.Cast<vdText>().All(x => x.Height == 0.0375));
            alc.Update();   // texts built again keep the rule
            Assert.Equal(new[] { 0.0375 }, alc.coEntities.Cast<vdText>().Select(x => x.Height).Distinct());
            p.TextHeight = 3;
            // t was given a scaled height, so SetTextHeight applies it again: 3 → 0.3 in the
            // drawing, then / 2 = 0.15. plain never had one and keeps 9.
            p.SetTextHeight(t);
            var plain = new vdText(d) { Height = 9 };
            p.SetTextHeight(plain);
            Assert.Equal(0.15, t.Height); Assert.Equal(9, plain.Height);
        }

        // ---- J28 custom line figures
        class Rec : vdRender
        {
            /// <summary>
            /// Collects each polygon passed to DrawSolidPolygon, so a fact can inspect what a
            /// figure fills.
            /// </summary>
            public System.Collections.Generic.List<gPoints> Polys = new System.Collections.Generic.List<gPoints>();
            public override void DrawSolidPolygon(vdFigure fig, gPoints pts, PolygonType type) { Polys.Add(pts); }
        }
        internal static string Pts(System.Collections.Generic.IEnumerable<gPoint> p)
        {
            // Rounds to four digits and joins "x,y" pairs with spaces, printing doubles in the
            // current culture.
            return string.Join(" ", p.Select(v => Math.Round(v.x, 4) + "," + Math.Round(v.y, 4)));
        }

        [Fact]
        public void CustomLinesDrawTheirOutlinesMoveAndRoundTrip()
        {
            var d = Doc();
            var co = new vdcoLine();
            // The custom line gets its document, properties and defaults before its points are
            // set.
            co.SetUnRegisterDocument(d); co.InitializeProperties(); co.setDocumentDefaults();
            co.StartPoint = new gPoint(0, 0); co.EndPoint = new gPoint(10, 0);
            d.Model.Entities.AddItem(co);
            var rec = new Rec();
            co.Draw(rec);   // one closed strip between the offsets 0.05 and -0.5, filled
            // Distinct drops repeated points, such as a closing copy of the first.
            Assert.Equal("0,0.05 10,0.05 10,-0.5 0,-0.5", Pts(rec.Polys.Single().Distinct()));
            Assert.Equal(-0.5, co.BoundingBox.Bottom, 9); Assert.Equal(0.05, co.BoundingBox.Top, 9);
            var parts = co.Explode().Cast<vdLine>().ToArray();
            // Explode gives three lines: the base line first, then the offsets 0.05 and -0.5. The
            // middle line is blue.
            Assert.Equal("0,0 10,0 0,0.05 10,0.05 0,-0.5 10,-0.5", Pts(parts.SelectMany(l => new[] { l.StartPoint, l.EndPoint })));
            Assert.Equal(Color.Blue.ToArgb(), parts[1].PenColor.SystemColor.ToArgb());
            co.MoveGripPointsAt(new VectorDraw.Generics.Int32Array { 1 }, 0, 5, 0);
            co.MoveGripPointsAt(new VectorDraw.Generics.Int32Array { 0, 1 }, 1, 1, 0);
            // Grip 1, the end, moves by (0,5) to (10,5). Then both grips move by (1,1): the start
            // to (1,1), the end to (11,6).
            Assert.Equal("1,1 11,6", Pts(co.GetGripPoints()));
            // The ends swap, which the reloaded copy later shows as 11,6 then 1,1.
            co.AlterDirection(1);
            co.HatchColor = new vdColor(Color.Red); co.HatchFillMode = VdConstFill.VdFillModeNone;
            var cc = new vdcoLine(); cc.MatchProperties(co, d);
            Assert.Equal((Color.Red.ToArgb(), VdConstFill.VdFillModeNone), (cc.HatchColor.SystemColor.ToArgb(), cc.HatchFillMode));
            co.LinesDistance = "1,-2"; co.LinesColor = new vdColor(Color.Green); co.Update();
            // Worked: the direction (11,6)→(1,1) is (-2,-1)/√5, and its left normal is (1,-2)/√5.
            // An offset of 1 lowers (1,1) to y = 1 − 2/√5 ≈ 0.106, the lowest point.
            Assert.Equal(1 - 2 / Math.Sqrt(5), co.BoundingBox.Bottom, 9);   // offset 1 to the left of (11,6)→(1,1)
            var t = new System.Data.DataTable();
            // The row holds the document bytes, an id and an empty original path. DocToDataRow
            // writes the document into it, and DocFromDataRow builds a new one from it.
            t.Columns.Add("DRNGDoc", typeof(byte[])); t.Columns.Add("DRNGGID"); t.Columns.Add("DRNGOriginalPath");
            var row = t.Rows.Add(null, Guid.NewGuid().ToString(), "");
            vdDocumentExt.DocToDataRow(d, row);
            var back = vdDocumentExt.DocFromDataRow(row).Model.Entities.OfType<vdcoLine>().Single();
            Assert.Equal("11,6 1,1", Pts(back.GetGripPoints()));
            Assert.Equal("1,-2", back.LinesDistance); Assert.Equal(Color.Green.ToArgb(), back.LinesColor.SystemColor.ToArgb());
            // a polyline from the picked points; none picked: cancelled
            foreach (var p in new[] { new gPoint(0, 0), new gPoint(5, 0), new gPoint(5, 5) }) d.InputPoints.Enqueue(p);
            // The three queued points become the vertices, and the second argument is kept as
            // PropObject.
            var cp = vdcoPolyline.CmdPolyline(d, "props");
            Assert.Equal("0,0 5,0 5,5", Pts(cp.VertexList)); Assert.Equal("props", cp.PropObject);
            Assert.Contains(cp, d.ActionLayout.Entities);
            // With the queue now empty, the command returns null.
            Assert.Null(vdcoPolyline.CmdPolyline(d, null));
        }

        [Fact]
        public void OriginAxesAreArrowLinesWithTheirHeads()
        {
            var d = Doc();
            Rect10x5(d);
            d.DrawOriginAxes(Fake.Proj());   // origin (1,2); axes a fifth of the shorter side of the extents
            d.DrawOriginAxes(Fake.Proj());   // drawn again: the old marker goes
            // Only one marker insert remains after the second call.
            var ins = d.Model.Entities.OfType<vdInsert>().Single();
            Assert.Equal(new gPoint(1, 2), ins.InsertionPoint);
            var axes = ins.Block.Entities.Cast<vdcoArrowLine>().ToArray();
            // The extents are 10×5, and 5 / 5 = 1, so the x axis ends at (2,2) and the y axis at
            // (1,3).
            Assert.Equal("1,2 2,2 1,2 1,3", Pts(axes.SelectMany(a => new[] { a.StartPoint, a.EndPoint })));
            var rec = new Rec();
            // A pen is pushed first, so the caller's pen exists to compare against later.
            rec.PushPenstyle(Color.Red, 1, null);
            axes[0].Draw(rec);
            // The head is a triangle with its tip at (2,2), 0.1 long and 0.05 wide at its base.
            Assert.Equal("2,2 1.9,2.025 1.9,1.975", Pts(rec.Polys.Single()));
            var pen = rec.PenStyle;
            axes[0].Deleted = true; axes[0].Draw(rec);   // not drawn: the caller's pen stays
            Assert.Same(pen, rec.PenStyle);
        }

        // ---- J15 drawing editor form
        class Frm : DrawingFrm
        {
            public bool Ok;
            /// <summary>
            /// Saving consults this, so setting Ok decides whether the checks pass.
            /// </summary>
            protected override bool DoChecks() { return Ok; }
        }

        [Fact]
        public void DrawingFormStoresRelationshipsOnlyWhenChecksPass()
        {
            DevExpress.XtraEditors.XtraMessageBox.RecordOnly = true;
            using (var f = new Frm())
            {
                var rels = new DocRelationships();
                rels.Items.Add(new DocRelationship { MasterHandle = 5, DependantHandle = 7 });
                rels.Items[0].Data[RelationshipDataCode.rdcRotation] = "a;b=c\nd";
                // Stored in the form's document before Show; after Show, the form's
                // vdDocRelationships holds them.
                rels.Store(f.vdDoc);
                f.Show();
                var rel = f.vdDocRelationships.Items.Single();
                Assert.Equal(5ul, rel.MasterHandle); Assert.Equal(7ul, rel.DependantHandle);
                // Text containing a semicolon, an equals sign and a line break survives the store
                // and load unchanged.
                Assert.Equal("a;b=c\nd", rel.Data[RelationshipDataCode.rdcRotation]);
                f.vdDocRelationships.Items.Add(new DocRelationship { MasterHandle = 8, DependantHandle = 9 });
                // While the checks fail, the form stays open, its result stays None, and the
                // document still holds only the first relationship.
                f.bbiSave__AndClose.PerformClick();
                Assert.True(f.Visible); Assert.Equal(System.Windows.Forms.DialogResult.None, f.DialogResult);
                Assert.Single(DocRelationships.Load(f.vdDoc).Items);
                f.Ok = true;
                // Once the checks pass, both relationships are stored and the form closes with OK.
                f.bbiSave__AndClose.PerformClick();
                Assert.False(f.Visible); Assert.Equal(System.Windows.Forms.DialogResult.OK, f.DialogResult);
                Assert.Equal(new[] { 5ul, 8ul }, DocRelationships.Load(f.vdDoc).Items.Select(r => r.MasterHandle));
            }
        }

        // ---- J26 comparison
        [Fact]
        public void FigIsSameMatchesWithinTheAccuracyAndCachesBlocks()
        {
            // Two documents, so each side of a comparison has its own blocks.
            vdDocument a = Doc(), b = Doc();
            Func<vdDocument, double, vdLine> line = (d, dx) => { var l = new vdLine(d, new gPoint(dx, 0), new gPoint(10 + dx, 5)); d.Model.Entities.AddItem(l); return l; };
            // The accuracy counts decimal digits: a shift of 0.0004 rounds away at 3 digits but
            // shows at 4.
            Assert.True(line(a, 0).FigIsSame(line(b, 0.0004), 3));
            Assert.False(line(a, 0).FigIsSame(line(b, 0.0004), 4));
            // A polyline along the same two points does not match a line.
            Assert.False(line(a, 0).FigIsSame(Pl(b, false, 0, 0, 0, 10, 5, 0), 3));
            var t1 = new vdText(a) { TextString = "Abc", InsertionPoint = new gPoint(1, 1) };
            var t2 = new vdText(b) { TextString = "aBC", InsertionPoint = new gPoint(1, 1) };
            // Text comparison ignores case, so Abc matches aBC while abd does not.
            Assert.True(t1.FigIsSame(t2, 6));
            t2.TextString = "abd";
            Assert.False(t1.FigIsSame(t2, 6));
            Func<vdDocument, double, vdInsert> ins = (d, dx) =>
            {
                // Each call reuses the block named B and adds its line only while the block is
                // empty, so edits to that line persist between calls.
                var blk = d.Blocks.FindName("B") ?? d.Blocks.Add("B");
                if (blk.Entities.Count == 0) blk.Entities.AddItem(new vdLine(d, new gPoint(0, 0), new gPoint(1, 1)));
                return new vdInsert(d) { Block = blk, InsertionPoint = new gPoint(dx, 0), Xscale = 1, Yscale = 1 };
            };
            // The block cache is static; clearing it first stops earlier facts from deciding this
            // one.
            vdCompareExt.ClearCheckedBlocks();
            Assert.True(ins(a, 0).FigIsSame(ins(b, 0), 6));
            Assert.False(ins(a, 0).FigIsSame(ins(b, 1), 6));   // placed elsewhere
            ((vdLine)b.Blocks.FindName("B").Entities[0]).EndPoint = new gPoint(2, 2);
            Assert.True(ins(a, 0).FigIsSame(ins(b, 0), 6));    // the block was found the same already
            vdCompareExt.ClearCheckedBlocks();
            // After clearing, the edited block is compared anew and differs.
            Assert.False(ins(a, 0).FigIsSame(ins(b, 0), 6));
            ((vdLine)b.Blocks.FindName("B").Entities[0]).EndPoint = new gPoint(1, 1);
            Assert.False(ins(a, 0).FigIsSame(ins(b, 0), 6));   // and now found modified
            // anonymous blocks match by content, each pair of names cached on its own
            Func<vdDocument, string, double, vdInsert> anon = (d, n, x) =>
            {
                var blk = d.Blocks.FindName(n) ?? d.Blocks.Add(n);
                // Blocks named ANONYM_ with equal content match although their names differ. x
                // sets the line's end, 1 on both sides in the first pair and 1 against 3 in the
                // second.
                if (blk.Entities.Count == 0) blk.Entities.AddItem(new vdLine(d, new gPoint(0, 0), new gPoint(x, 1)));
                return new vdInsert(d) { Block = blk, Xscale = 1, Yscale = 1 };
            };
            Assert.True(anon(a, "ANONYM_1", 1).FigIsSame(anon(b, "ANONYM_7", 1), 6));
            Assert.False(anon(a, "ANONYM_1", 1).FigIsSame(anon(b, "ANONYM_8", 3), 6));
            // Cleared last, so later facts start without cached pairs.
            vdCompareExt.ClearCheckedBlocks();
        }
    }
}
