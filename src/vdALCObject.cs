using System;
using System.Collections.Generic;
using System.Linq;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Render;
using ILVSLib;

namespace valleNia
{
  /// <summary>
  /// The calculation object put beside a measured figure: a length text on each segment of the
  /// reference figure, numbered from its "StartingCntr", an area text when ShowAreaCalculation, and
  /// the description. The texts are kept in coEntities.
  /// </summary>
  public class vdALCObject : vdFigure, IDisposable
  {
    public vdALCObject()
    {
      coEntities = new vdEntities();
      LengthTextsLinearUnits = new LUnits();
      ScaleLengths = 1.0;
      HeightScale = 1.0;
      AdjustTextPosition = true;
    }

    public ITemplateParams prms;
    public vdFigure ReferenceFigure { get; set; }
    public Guid ReferenceFigureGID { get; set; }
    public bool ShowAreaCalculation { get; set; }
    public LUnits LengthTextsLinearUnits { get; private set; }
    /// <summary>
    /// Lengths are multiplied by it, areas by its square.
    /// </summary>
    public double ScaleLengths { get; set; }
    public double HeightScale { get; set; }
    public string Description { get; set; }
    public bool AddDescriptionBox { get; set; }
    /// <summary>
    /// When set, each length text sits beside its segment instead of on it.
    /// </summary>
    public bool AdjustTextPosition { get; set; }
    /// <summary>
    /// The number after the last segment numbered.
    /// </summary>
    public int SegmentCounter { get; set; }
    public vdEntities coEntities { get; set; }

    /// <summary>
    /// The area of the reference figure (segment -1: the whole figure; otherwise 0), rounded to the
    /// length precision. With the figure's AnalysisInTriangles set, the 3D area of its outline
    /// (a fan of triangles); else the plan area.
    /// </summary>
    public double GetArea2(int segment)
    {
      vdCurve crv = ReferenceFigure as vdCurve;
      if (segment != -1 || crv == null || !crv.IsClosed) return 0;
      double area;
      if (ilLIB.s2d(ReferenceFigure.GetXPropStr("AnalysisInTriangles")) != 0)
      {
        gPoints pts = crv.GetSamplePoints(0, 0);
        double x = 0, y = 0, z = 0;
        for (int i = 1; i + 1 < pts.Count; i++)
        {
          gPoint a = pts[i] - pts[0], b = pts[i + 1] - pts[0];
          x += a.y * b.z - a.z * b.y;
          y += a.z * b.x - a.x * b.z;
          z += a.x * b.y - a.y * b.x;
        }
        area = Math.Sqrt(x * x + y * y + z * z) / 2;
      }
      else area = crv.Area();
      return Math.Round(area * ScaleLengths * ScaleLengths, LengthTextsLinearUnits.Precision, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Builds the texts again from the reference figure; with resetCounter the numbering starts
    /// again from the figure's "StartingCntr".
    /// </summary>
    public void SetParams(bool resetCounter)
    {
      coEntities.RemoveAll();
      if (ReferenceFigure == null) return;
      if (resetCounter) SegmentCounter = (int)ilLIB.s2d(ReferenceFigure.GetXPropStr("StartingCntr"));
      int cntr = SegmentCounter;
      // As TemplateParams.SetTextHeight: template height / scale, a zero scale read as 1.
      double height = Math.Round((prms == null ? 1.0 : prms.duTextHeight) / (numericExt.IsZero(HeightScale) ? 1.0 : HeightScale), 4);
      vdCurve crv = ReferenceFigure as vdCurve;
      // A polyline or a rect is numbered side by side; any other curve is one segment.
      vdEntities segs = crv is vdPolyline || crv is vdRect ? crv.Explode() : new vdEntities() { crv };
      foreach (vdCurve seg in (segs ?? new vdEntities()).OfType<vdCurve>())
      {
        double len = seg.Length();
        gPoint pos = seg.getPointAtDist(len / 2);
        if (AdjustTextPosition) pos = pos.Polar(seg.getStartPoint().GetAngle(seg.getEndPoint()) + Math.PI / 2, height / 2);
        AddText(string.Format("{0}: {1}", ++cntr, LengthTextsLinearUnits.FormatLength(len * ScaleLengths)), pos, height);
      }
      Box box = ReferenceFigure.BoundingBox;
      if (ShowAreaCalculation && !box.IsEmpty)
        AddText(GetArea2(-1).ToString(), box.MidPoint, height);
      if (AddDescriptionBox && !string.IsNullOrEmpty(Description) && !box.IsEmpty)
        AddText(Description, new gPoint(box.Left, box.Top + height, 0), height);
      SegmentCounter = cntr;
    }

    void AddText(string text, gPoint pos, double height)
    {
      vdText txt = new vdText(Document);
      txt.TextString = text;
      txt.InsertionPoint = pos;
      txt.Height = height;
      txt.Layer = Layer;
      if (prms != null) txt.PenColor = new vdColor(prms.AreaSegmentsColor);
      coEntities.AddItem(txt);
    }

    public override void Update()
    {
      base.Update();
      if (ReferenceFigure != null && !ReferenceFigure.Deleted) SetParams(false);
    }

    public override gPoints GetOutlinePoints()
    {
      gPoints pts = new gPoints();
      foreach (vdFigure f in coEntities) pts.AddRange(f.BoundingBox.TogPoints());
      return pts;
    }

    public override void Transformby(Matrix mat)
    {
      foreach (vdFigure f in coEntities) f.Transformby(mat);
      base.Transformby(mat);
    }

    public override vdRender.DrawStatus Draw(vdRender render)
    {
      vdRender.DrawStatus status = PrepareBeforeDraw(render);
      AfterDraw(render);
      if (status == vdRender.DrawStatus.Successed)
        foreach (vdFigure f in coEntities) f.Draw(render);
      return status;
    }

    public void Dispose()
    {
      coEntities.RemoveAll();
      ReferenceFigure = null;
    }
  }
}
