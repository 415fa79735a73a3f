using System;
using System.Data;
using VectorDraw.Professional.vdPrimaries;

namespace valleNia {
  // Defines methods supported by Measurements objects that are intended to be handled on a 2D document.
  public interface IMsrmnt2d : IMsrmntBase, HostServices.IMeasurement {
    /// <summary>
    /// Instance number that the MI... methods default to when editing.
    /// </summary>
    int CurInstanceNo { get; set; }
    Guid MsrmntGID4Save { get; set; }
    double MSRMNTCoef { get; set; }
    double MSRMNTNonDrngValue { get; set; }
    string MSRMNTParamsDef { get; set; }
    string MSRMNTCustomMeasurementGID { get; set; }
    int MSRMNTAnalysisInTriangles { get; set; }
    string MSRMNTExpr { get; set; }
    /// <summary>
    /// False when the measurement has no usable data.
    /// </summary>
    bool IsValid { get; }

    // Returns a table that holds the the WPs associated with the msrmnt on the same doc,
    DataTable TblMeasurementInstances { get; }

    /// <summary>
    /// WPs linked to the measurement as a whole, as opposed to per instance.
    /// </summary>
    DataTable TblMeasurementWPs { get; }

    // Returns the maximum instance no
    int MsrmntMaxInstncNo { get; }
    /// <summary>
    /// With returnNull set, a missing instance yields null instead of failing.
    /// </summary>
    DataRow MeasurementInstanceRow(int MINo, bool returnNull = false);
    // Returns a table that holds the the WPs associated with the msrmnt on the same doc,
    DataTable TblMeasurementInstancesWPs { get; }
    // Returns the mesaurement description for the instance no
    string MIDescr(int MINo);
    /// <summary>
    /// Per-instance accessors; MINo selects the instance row in TblMeasurementInstances.
    /// </summary>
    int MIJobType(int MINo);
    int MISign(int MINo);
    string MIData(int MINo);
    string MIParams(int MINo);
    string MIExpr(int MINo);
    double MIValue(int MINo);
    /// <summary>
    /// Left and right parts of the instance value, matching the L/R fields of IMsrmntBase.
    /// </summary>
    double MIValueL(int MINo);
    double MIValueR(int MINo);
    DataTable TblMeasurementFigureAnalysis { get; }

    /// <summary>
    /// Parses the text params of an instance into a table; PrepareMeasurementParams does the
    /// reverse.
    /// </summary>
    DataTable LoadMeasurementParams(int instId, string prms);
    // From Sql to text for vdMeasurements
    string PrepareMeasurementParams(DataTable dt);
    double GetInstanceParamValue(vdLayer lr, string pname, int miNo);
    void UpdateParameterValue(string name, double value, int miNo);
    /// <summary>
    /// Adds a row for a new instance; id should not clash with an existing instance number.
    /// </summary>
    DataRow NewMeasurementInstance(int id, int jobType, int sign, string data, string prms, string descr);
    /// <summary>
    /// Value is decimal here while the MIValue getters return double.
    /// </summary>
    void SetInstanceValue(HostServices.MsrmntInstncFields fld, decimal value, string expr, int miNo);

    // Replaces the MeasurementInstances table, but does not update descriptions. Used when
    // loading a past instance for editing (e.g. through the History dialog)
    void ReplaceTable(DataTable sourceTable);

    /// <summary>
    /// Removes the instance with that id and its row.
    /// </summary>
    void DeleteInstance(int inst2DelId);
    string GetMeasurementWPs();
    /// <summary>
    /// useCoef applies the measurement coefficient to the WP value.
    /// </summary>
    void AddWP(string WPGID, bool useCoef, bool fromView, string func = "");
    /// <summary>
    /// Maps a VectorDraw figure to the numeric figure type used in measurement data.
    /// </summary>
    int FigType(vdFigure fig);
  }

  /// <summary>
  /// Input form values for 2D measurements, kept between uses with Store and Load.
  /// </summary>
  public interface IMsrmnt2dInputParams {
    // Input form front-end props
    string SlopeAngle2d { get; set; }
    double BlockVal2d { get; set; }
    double Height2d { get; set; }
    double Width2d { get; set; }
    double CoefNum2d { get; set; }
    double BaseOffset2d { get; set; }
    double MarkBlockSize2d { get; set; }
    int LineMode { get; set; }
    int LineWeight { get; set; }
    double LineWidth { get; set; }
    int LinePosition { get; set; }
    int LineColorTransparency { get; set; }

    // Measurement Props
    string Unit { get; set; }

    void Store();
    /// <summary>
    /// Returns false when nothing stored could be loaded; values are adapted to the drawing unit
    /// and decimals.
    /// </summary>
    bool Load(string drngUnit, int decimalsNo);

    /// <summary>
    /// Returns a copy so edits in a dialog can be discarded.
    /// </summary>
    IMsrmnt2dInputParams Clone();
  }
}
