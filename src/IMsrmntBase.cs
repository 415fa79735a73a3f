using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdCommandLine;
using VectorDraw.Professional.vdFigures;
using HostServices;

namespace valleNia {
  // Defines methods supported by Measurements objects.
  public interface IMsrmntBase : HostServices.IMeasurement {
    //
    // -- Undo/Redo public properties - start

    Guid MsrmntSheetIdOriginal { get; set; }

    // The RowState of the executed
    DataRowState MsrmntRowStateOriginal { get; set; }
    // The type of the executed
    int MsrmntTypeOriginal { get; set; }

    // Delete & Redo need to access the original row state of the TblMsrmnt row to be deleted (and archived) or  restored
    // respectively, apart from any accompanying figures. The original state is needed to determine if a measurement was
    // added in the current 'session' or already existed in the database.
    DataRowState MsrmntRowState { get; }

    // -- Undo/Redo public properties - end

    // The ModifyOperation that generated this measurement
    Guid OperationId { get; set; }
    /// <summary>
    /// Owning project, used for database and document access.
    /// </summary>
    IProjectDomainExt Proj { get; set; }

    /// <summary>
    /// Set by edits; HasChanges also counts added or deleted rows.
    /// </summary>
    bool IsModified { get; set; }
    // If it is added, deleted or modified
    bool HasChanges { get; }

    /// <summary>
    /// Drawing operation mode that created or handles the measurement.
    /// </summary>
    IOperationModeBase MsrmntDrngOperations { get; set; }
    IDocMsrmnts2dCtrl MsrmntDocCtrl { get; }
    vdDocument MsrmntDoc { get; }
    MeasurementOpMode OperationMode { get; set; }
    DataTable TblMsrmnt { get; }
    /// <summary>
    /// True when the measurement has no data to save.
    /// </summary>
    bool IsEmpty { get; }
    DataTable TblMsrmntParams { get; }
    DataTable TblMsrmntFormulae { get; }

    // The data row with data
    DataRow MsrmntRow { get; }

    /// <summary>
    /// Parent node and position in the measurements tree.
    /// </summary>
    Guid ObjParentGID { get; set; }
    int ObjPos { get; set; }
    Guid MSRMNTProjGID { get; set; }
    Guid MSRMNTDRNGGID { get; set; }
    Guid MSRMNTOwnerGID { get; set; }
    Guid MSRMNTMCGID { get; set; }
    int MSRMNTColor { get; set; }
    /// <summary>
    /// MSRMNTColor as a Color value.
    /// </summary>
    Color MSRMNTColorClr { get; }
    double MSRMNTLineWidth { get; set; }
    int MSRMNTLineMode { get; set; }
    int MSRMNTLineColorTransparency { get; set; }
    int MSRMNTLinePosition { get; set; }
    /// <summary>
    /// Layer that holds the figures of this measurement; DeleteLayer removes it.
    /// </summary>
    vdLayer MSRMNTLayer { get; set; }
    string MSRMNTComments { get; set; }
    string MSRMNTLabel { get; set; }
    /// <summary>
    /// L and R hold the two sides of the measured values separately.
    /// </summary>
    double MSRMNTLengthL { get; set; }
    double MSRMNTAreaL { get; set; }
    double MSRMNTValueL { get; set; }
    double MSRMNTLengthR { get; set; }
    double MSRMNTAreaR { get; set; }
    double MSRMNTValueR { get; set; }
    DateTime MSRMNTUpdateDateTime { get; set; }
    vdDocument Document { get; }

    // get value of msrmntField
    object gv(MsrmntFields msrmntField);
    /// <summary>
    /// Typed forms of gv; the column value must be of the requested type.
    /// </summary>
    int gvInt(MsrmntFields msrmntField);
    string gvStr(MsrmntFields msrmntField);
    Guid gvGuid(MsrmntFields msrmntField);

    /// <summary>
    /// Binds the measurement to the tables of the given dataset.
    /// </summary>
    void AssignDataset(DataSet ds);
    void InitNewMsrmnt(vdDocument doc, int msrmntType);
    /// <summary>
    /// The info object decides parent, layer and id reuse of the copy.
    /// </summary>
    IMsrmntBase Duplicate(IMsrmntDuplicateInfo msrmntDuplicateInfo);
    /// <summary>
    /// Saves with the options given; Doc and Action in the params may be null.
    /// </summary>
    void Save(IMsrmntSaveParams msrmntSaveParams);

    // For the new version (2dTo3d) that has IfcUnitEnum and not aging
    void DoSave(IMsrmntSaveParams msrmntSaveParams);

    void DeleteLayer();

    /// <summary>
    /// Gathers what Delete needs before the delete runs.
    /// </summary>
    void PrepareDelete();
    /// <summary>
    /// With doSave false the deletion stays in memory; action links it to undo.
    /// </summary>
    void Delete(bool doSave, IAction action = null);
    /// <summary>
    /// Stores the current state into actionState before the undo runs.
    /// </summary>
    void BeforeUndo(IAction action, IMsrmntActionState actionState);

    void UpdateDBdata();

    /// <summary>
    /// Computes the measurement values; the flags decide whether to save, label and notify
    /// afterwards.
    /// </summary>
    object Calculate(bool notifyAfterSave, bool saveDoc, bool skipLabelling, bool doSave = true, IAction action = null);
    /// <summary>
    /// Adds the 3D objects of the layer, using tempPolylines for the figures.
    /// </summary>
    void Prepare3dObjects(vdLayer lr, List<vdPolyline> tempPolylines);
    /// <summary>
    /// Focuses the tree on focusToNodeId and records undoInfo.
    /// </summary>
    void UpdateAux(Guid focusToNodeId, object undoInfo);
  }

  public interface IMsrmntDuplicateInfo {
    /// <summary>
    /// Tree parent of the copy.
    /// </summary>
    Guid ParentId { get; set; }
    /// <summary>
    /// When true the copy gets its own layer, unless KeepSameLayer is set.
    /// </summary>
    bool AddLayer { get; set; }

    // We set it manually after saving.
    int ObjPos { get; set; }
    vdLayer NewLayer { get; set; }
    Guid SourceMsrmntId { get; set; }
    /// <summary>
    /// When true the copy keeps SourceMsrmntId instead of getting a new id.
    /// </summary>
    bool KeepSameId { get; set; }
    bool KeepSameLayer {  get; set; }
  }

  /// <summary>
  /// Named formula of a measurement; Value caches the evaluated Formula.
  /// </summary>
  public interface IMsrmntFormula {
    string Code { get; set; }
    string Descr { get; set; }
    // Numeric based on type
    string Formula { get; set; }
    // Retains the value that Formula takes after evaluation
    double Value { get; set; }
  }

  public interface IMsrmntParam {
    /// <summary>
    /// Numeric type code of the parameter.
    /// </summary>
    int Type { get; set; }
    string Code { get; set; }
    // Represents key Value in params
    double Value { get; set; }
  }

  // Defines methods supported by rebar elements to be manipulated on a 3D document.
  public interface IMsrmntRebars : IMsrmntBase, HostServices.IMeasurement {
    /// <summary>
    /// Id of the measurement at the root of the rebar group.
    /// </summary>
    Guid RootMsrmntId { get; set; }
    DataTable TblMsrmntRebarElements { get; }
    string MSRMNTStrcrlElmntLibId { get; set; }

    /// <summary>
    /// actionsList records the removal so it can be undone.
    /// </summary>
    void DeleteRebarElement(Guid id, IActionsList actionsList);

    /// <summary>
    /// Bindable lists for grids over the params and formulae tables.
    /// </summary>
    BindingList<IMsrmntParam> BLstMsrmntParams { get; set; }
    BindingList<IMsrmntFormula> BLstMsrmntFormulae { get; set; }
  }

  /// <summary>
  /// Tree node for rebar measurements; it shares the common node fields with IMsrmntTreeNode.
  /// </summary>
  public interface IMsrmntRebarsTreeNode {
    event PropertyChangedEventHandler PropertyChanged;
    Guid Id { get; set; }
    Guid ParentId { get; set; }
    Guid SheetId { get; set; }
    Guid OwnerId { get; set; }
    string Descr { get; set; }
    string Code { get; set; }
    int Pos { get; set; }
    int NodeType { get; set; }
    int Clr { get; set; }
    int Visible { get; set; }
    double Value { get; set; }
    int MsrmntType { get; set; }
    Guid CategId { get; set; }
    Guid CustomMsrmntId { get; set; }
    string Comments { get; set; }
    bool Locked { get; set; }
    int LineWeight { get; set; }
    int LineMode { get; set; }
    double LineWidth { get; set; }
    int LinePosition { get; set; }
    int LineColorTransparency { get; set; }

    /// <summary>
    /// Copies values from the measurement and its data row into this node.
    /// </summary>
    void UpdateNode(IMsrmntBase msrmnt, DataRow drMsrmnt);

    // -- Msrmnt 2dTo3d - start
    Guid MRERebarTypeId { get; set; }
    /// <summary>
    /// Rebar element fields shown in the tree.
    /// </summary>
    string MRECode { get; set; }
    double MRELength { get; set; }
    int MREVisibilityMode { get; set; }
    string MREMarkingFig { get; set; }
    string MREDescr { get; set; }
    string MRERebarSizeCode { get; set; }
    int MREBarsNo { get; set; }
    double MRESpacing { get; set; }
    double MREAllctnLen { get; set; }
    int MREElmntsNo { get; set; }
    double MREWeight { get; set; }
    byte[] MREShpImage { get; set; }
    Guid MREWBSId { get; set; }
    int MRERotation { get; set; }
    // -- Msrmnt 2dTo3d - end
  }

  public interface IMsrmntSaveParams {

    /// <summary>
    /// When true, listeners are told once saving completes.
    /// </summary>
    bool NotifyAfterSave { get; set; }

    // MeasurementDoc should be saved instead of Drawing doc
    bool SaveMeasurementDoc { get; set; }
    /// <summary>
    /// Skips recomputing values, for callers that already have them.
    /// </summary>
    bool SkipMeasurementValuesCalculation { get; set; }
    bool SkipLabelling { get; set; }
    /// <summary>
    /// Clears the measurement instances as part of the save.
    /// </summary>
    bool ClearInstances { get; set; }

    // For figure analysis (PostSave)
    List<IMsrmntActionSet> MsrmntsExx { get; set; }

    /// <summary>
    /// When false the save stops before writing to the database.
    /// </summary>
    bool DoSave { get; set; }
    // For drawings

    //
    // Pertain to PostSave handling in measurements
    // -------------------------------------------------------
    // Pertain to Calculate/MaterializeFigures called in Save
    IAction Action { get; set; }
    /// <summary>
    /// Document to save, used together with Action.
    /// </summary>
    vdDocument Doc { get; set; }

    // Focus Measurements tree node on the measurement
    Guid FocusToNodeId { get; set; }

    // For Models
    IUndoInfo UndoInfo { get; set; }
  }

  // Defines methods supported by Measurements objects in 2dTo3d v3 version, as inherited by Measurements objects:
  // -- From AutoCAD Civil: http://help.autodesk.com/view/CIV3D/2016/ENU/?guid=GUID-BDB2E792-2EB6-4A58-A8AE-7E9A74CC15C1
  public interface IMsrmntTreeNode {
    event PropertyChangedEventHandler PropertyChanged;
    Guid Id { get; set; }
    Guid ParentId { get; set; }
    Guid SheetId { get; set; }
    Guid OwnerId { get; set; }
    string Descr { get; set; }
    string Code { get; set; }
    int Pos { get; set; }
    int NodeType { get; set; }
    int Clr { get; set; }
    int Visible { get; set; }
    double Value { get; set; }
    int MsrmntType { get; set; }
    Guid CategId { get; set; }
    Guid CustomMsrmntId { get; set; }
    string Comments { get; set; }
    bool Locked { get; set; }
    int LineWeight { get; set; }
    int LineMode { get; set; }
    double LineWidth { get; set; }
    int LinePosition { get; set; }
    int LineColorTransparency { get; set; }

    void UpdateNode(IMsrmntBase msrmnt, DataRow drMsrmnt);
  }
}
