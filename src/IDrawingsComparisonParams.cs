using VectorDraw.Geometry;

namespace valleNia {
  // Parameters for comparing two versions of a drawing. One of them should be in the database.
  public interface IDrawingsComparisonParams {
    double OriginX { get; set; }
    double OriginY { get; set; }
    int PageNo { get; set; }

    // Path of the file to compare to one in the database
    string DrawingPath { get; set; }
    /// <summary>
    /// When false, only the vector sensitivity below is meant to apply; ImageFixedHeight and
    /// ImageComparisonSensitivity belong to the image comparison.
    /// </summary>
    bool CompareImages { get; set; }
    int ImageFixedHeight { get; set; }
    int ImageComparisonSensitivity { get; set; }
    int VectorComparisonSensitivity { get; set; }

    double Rotation { get; set; }

    IDrawingProperties DrawingProps { get; set; }

    // A string representation of visible layers: [Visible layer name (with the LayerNamesDelimiter)]*
    string VisibleLayers { get; set; }

    /// <summary>
    /// StartPt, EndPt and ScaleLength are the inputs of SetScale; ScaleX and ScaleY are the values
    /// derived from them.
    /// </summary>
    gPoint StartPt { get; set; }
    gPoint EndPt { get; set; }
    double ScaleLength { get; set; }
    double ScaleX { get; set; }
    double ScaleY { get; set; }

    // To set the scale using two points and the their distance
    void SetScale(double scaleLength, gPoint startPt, gPoint endPt);
    /// <summary>
    /// Undoes SetScale, so the comparison runs without a point-based scale.
    /// </summary>
    void ResetScale();
  }
}
