namespace valleNia
{
  using VectorDraw.Geometry;
  using VectorDraw.Professional.Constants;

  using VectorDraw.Professional.vdCollections;
  using VectorDraw.Professional.vdFigures;
  using VectorDraw.Professional.vdPrimaries;

  using VectorDraw.Professional.vdObjects;


  public static class vdDimensionExt
  {
    /// <summary>
    /// With DeleteIfOutside, deletes the dimension if it crosses the rectangle or if any grip point
    /// lies outside it, so only wholly inside dimensions survive; without it, nothing is deleted.
    /// </summary>
    public static void Trim2(this vdDimension dim, vdRect rect, bool DeleteIfOutside)
    {
      if (!DeleteIfOutside) return;
      var gpts = new gPoints();

      if (dim.IntersectWith(rect, VdConstInters.VdIntOnBothOperands, gpts))
      {
        dim.Deleted = true;
        return;
      }

      gpts = dim.GetGripPoints();
      foreach (gPoint gp in gpts)
        if (!rect.BoundingBox.PointInBox(gp))
        {
          dim.Deleted = true;
          break;
        }
    }
  }
}
