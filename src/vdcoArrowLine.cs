using System;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Render;

namespace valleNia
{
    /// <summary>
    /// A line drawn with a filled arrow head at its end point (the origin axes).
    /// </summary>
    public class vdcoArrowLine : vdLine
    {
        public vdcoArrowLine() { }

        public vdcoArrowLine(vdDocument doc) : base(doc) { }

        /// <summary>
        /// The head is a tenth of the line long and half as wide, its tip on EndPoint.
        /// </summary>
        public gPoints GetArrowHead()
        {
            double len = StartPoint.Distance3D(EndPoint) / 10;
            double ang = StartPoint.GetAngle(EndPoint);
            gPoint bas = gPoint.Polar(EndPoint, ang + Math.PI, len);
            return new gPoints { new gPoint(EndPoint), gPoint.Polar(bas, ang + Math.PI / 2, len / 4), gPoint.Polar(bas, ang - Math.PI / 2, len / 4) };
        }

        public override vdRender.DrawStatus Draw(vdRender render)
        {
            vdRender.DrawStatus status = base.Draw(render);
            // The head's pen is pushed only for a drawn line, so it is popped only then.
            if (status != vdRender.DrawStatus.Successed) return status;
            if (PrepareBeforeDraw(render) == vdRender.DrawStatus.Successed)
                render.DrawSolidPolygon(this, GetArrowHead(), vdRender.PolygonType.Solid);
            AfterDraw(render);
            return status;
        }
    }
}
