/*
 * Declares import settings as read-write properties (distances, text factors, entity counts, DPI
 * and flags), plus Save and CloneGlobal operations left to implementers.
 */
namespace valleNia {
  public interface IImportDrawingParams {
    double Pln2PointDist { get; set; }
    double TextWidthFactor { get; set; }
    double TextHeightFactor { get; set; }
    int CheckWithPreviousNo { get; set; }
    int MaxEntitiesNo { get; set; }
    bool IgnorePoints { get; set; }
    int Dpi { get; set; }
    bool ConvertWhiteElements { get; set; }
    bool PdfToVectorOriginal { get; set; }

    void Save();
    void CloneGlobal();
  }
}
