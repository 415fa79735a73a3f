using System;
using System.Linq;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using Xunit;
using F = valleNia.MsrmntXPropsEnum;

namespace valleNia.Tests
{
    public class MultilineTests
    {
        /// <summary>A measurement layer with its band width and the main line's place in the band (1 left, 2 right, 3 middle).</summary>
        static vdLayer Layer(vdDocument d, double width, int pos)
        {
            var lr = d.Layers.Add("M");
            lr.SetMsrmntXProp(F.MSRMNTGID, Guid.NewGuid());
            lr.SetMsrmntXProp(F.MSRMNTLineWidth, width);
            lr.SetMsrmntXProp(F.MSRMNTLinePosition, pos);
            return lr;
        }
        static vdPolyline[] Aux(vdLayer lr, int type)
        {
            return lr.GetReferenceObjects().Where(f => AlcMultiline.FigIsAux(f) && f.GetMsrmntXPropInt(F.amAuxFigType) == type).Cast<vdPolyline>().ToArray();
        }
        static string Pts(vdPolyline pl) { return FigureTests.Pts(pl.VertexList); }

        [Fact]
        public void ExecuteDrawsTheBandOnItsSideAndAnArrowASegment()
        {
            var d = FigureTests.Doc();
            var lr = Layer(d, 2, 2);   // main line on the band's right: the band lies left of it
            var pl = FigureTests.Pl(d, false, 0, 0, 0, 10, 0, 0, 10, 10, 0);
            pl.Layer = lr;
            Assert.True(new AlcMultiline(null, pl).Execute());
            var band = Aux(lr, 1).Single();
            Assert.Equal("0,0 10,0 10,10 8,10 8,2 0,2", Pts(band));
            Assert.Equal(36, band.Area(), 9);
            Assert.Equal(VdConstFill.VdFillModeSolidFrame, band.HatchProperties.FillMode);
            // arrows at the segments' ends, arms a fifth of the width, 30° either side of the way back
            Assert.Equal(new[] { "9.6536,0.2 10,0 9.6536,-0.2", "9.8,9.6536 10,10 10.2,9.6536" }, Aux(lr, 2).Select(Pts));
            Assert.Equal("2;3;4", pl.GetXPropStr("amAuxFigs"));
            Assert.True(AlcMultiline.FigHasAux(pl) && !AlcMultiline.FigIsAux(pl));
            Assert.Same(pl, AlcMultiline.GetMainFig(band)); Assert.Same(pl, AlcMultiline.GetMainFig(pl));
            Assert.False(new AlcMultiline(null, band).Execute());
            // the offset side of the band, rebuilt from it
            var sides = AlcMultiline.GetAuxPolylines(2, pl);
            Assert.Equal("0,2 8,2 8,10", Pts(sides[0])); Assert.Null(sides[1]);
            // expanded again through the measurement: its width and place go to the layer, old bands go
            var m = Fake.Of<IMsrmnt2d>(n => n == "get_MSRMNTLayer" ? lr : n == "get_MSRMNTLineWidth" ? 4.0 : n == "get_MSRMNTLinePosition" ? (object)3 : null);
            Assert.True(AlcMultilineAction.DoExpand(null, m, pl));
            Assert.Equal(new[] { "0,0 10,0 10,10 8,10 8,2 0,2", "0,0 10,0 10,10 12,10 12,-2 0,-2" }, Aux(lr, 1).Select(Pts));
            Assert.Equal(4, Aux(lr, 1).Length + Aux(lr, 2).Length);
            Assert.Equal(2, AlcMultiline.GetAuxPolylines(3, pl).Count(x => x != null));
            AlcMultiline.ClearLayerAuxFigs(lr);
            Assert.Empty(Aux(lr, 1).Concat(Aux(lr, 2)));
            Assert.Contains(pl, d.Model.Entities);
        }

        [Fact]
        public void ShapesAreBandedThroughATemporaryPolylineAndDeletedWithTheirBands()
        {
            var d = FigureTests.Doc();
            var lr = Layer(d, 1, 1);   // main line on the left: the band lies right of it, outside this loop
            lr.SetMsrmntXProp(F.MSRMNTLineColorTransparency, 40);
            var r = new vdRect(d, new gPoint(0, 0), 10, 5, 0) { Layer = lr };
            d.Model.Entities.AddItem(r);
            r.SetMsrmntXProp(F.FigType, (int)FigType.Filled);
            Assert.True(new AlcMultiline(null, r).Execute());
            Assert.Empty(d.Model.Entities.OfType<vdPolyline>().Where(p => !AlcMultiline.FigIsAux(p)));   // the temporary one is gone
            var band = Aux(lr, 1).Single();
            Assert.Equal("0,0 10,0 10,5 0,5 0,0 -1,-1 11,-1 11,6 -1,6 -1,-1", Pts(band));
            Assert.Equal(VdConstFill.VdFillModeSolid, band.HatchProperties.FillMode);
            Assert.Equal(153, band.HatchProperties.Solid2dTransparency);
            Assert.Equal(4, Aux(lr, 2).Length);   // the closing side gets its arrow too
            Assert.Same(r, AlcMultiline.GetMainFig(band));   // the rect took the temporary polyline's ids
            AlcMultiline.DeleteFig(r);
            Assert.Empty(d.Model.Entities);
            // a circle: the band goes round once, an arrow on each half
            var c = new vdCircle(d, new gPoint(0, 0), 3) { Layer = lr };
            d.Model.Entities.AddItem(c);
            Assert.True(new AlcMultiline(null, c).Execute());
            Assert.Equal("3,0 -3,0 3,0 4,0 -4,0 4,0", Pts(Aux(lr, 1).Single()));
            Assert.Equal(2, Aux(lr, 2).Length);
            // reversing keeps a closed list's start and moves each bulge to the reversed segment
            var vx = FigureTests.Pl(d, false, 0, 0, 0.5, 1, 0, 0, 1, 1, 0, 0, 1, 0).VertexList;
            AlcMultiline.ReversePolylineVertexes(vx, true);
            Assert.Equal("0,0 0,1 1,1 1,0", Pts(new vdPolyline { VertexList = vx }));
            Assert.Equal(new[] { 0, 0, 0, -0.5 }, vx.Select(v => v.Bulge));
        }
    }
}
