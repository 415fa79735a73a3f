/*
 * Clips an image to a rectangle by expressing the rectangle's outline in the image's pixel
 * coordinates. The outline moves from world space into the image's own space, then through the
 * inverse of the scale-and-flip pixel map.
 */
using VectorDraw.Geometry;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;

namespace valleNia {
  public static class vdImageExt {
    public static void Trim2(this vdImage img,vdRect rect, bool DeleteIfOutside) {
      vdPolyline plr = rect.AsPolyline();
      double orh = img.Height;
      double scl = orh / img.ImageDefinition.Height;
      var Pts = plr.GetSamplePoints(0, 0d);
      plr.ECSMatrix.Transform(Pts);
      img.ECSMatrix.GetInvertion().Transform(Pts);
      Matrix m = new Matrix();
      // With height 10 over 200 pixels, scl is 0.05; inverting maps local (0,10) to pixel (0,0)
      // and (0,0) to (0,200), flipping Y.
      m.ScaleMatrix(scl, -scl, 1);
      m.TranslateMatrix(0, orh, 0 );
      m.Invert();
      m.Transform(Pts);
      img.ClipBoundary = Pts;
      img.Update();
    }
  }
}
