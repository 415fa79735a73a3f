/*
 * Declares an operation mode that sits between a VectorDraw document and the measurements tree. It
 * receives the control's mouse, key and double-click events and the document's figure hover,
 * modify and action-point events, each paired with a Disable flag of the same name. It also offers
 * measurement editing, recording, calculation switches, undo handling, figure deletion and
 * selection transforms such as rotate and mirror.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraBars;
using HostServices;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdCommands;
using VectorDraw.Professional.vdCommandLine;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace valleNia {
  // Defines methods supported by ModeBase objects.
  public interface IOperationModeBase {
    IDocMsrmnts2dCtrl DocCtrl { get; set; }
    vdDocument vdDoc { get; }

    bool m_ControlTooltipInEvent { get; set; }
    bool CalcEnabled { get; }
    bool Recording { get; }
    IProjectDomainExt Proj { get; }

    /// <summary>
    /// Each Disable_ flag mirrors the name of one handler declared below, so the two sets must be
    /// kept in step when a handler is added or removed.
    /// </summary>
    bool Disable_BaseControl_vdMouseDown { get; set; }
    bool Disable_BaseControl_vdKeyDown { get; set; }
    bool Disable_BaseControl_vdDoubleClick { get; set; }

    bool Disable_vdDoc_OnFigureMouseOver { get; set; }
    bool Disable_vdDoc_OnAfterModifyObject { get; set; }
    bool Disable_vdDoc_OnBeforeModifyObject { get; set; }
    bool Disable_vdDoc_FilterActionPoint { get; set; }

    /// <summary>
    /// cancel is passed by reference, so a handler can change the caller's flag.
    /// </summary>
    void BaseControl_vdMouseDown(MouseEventArgs e, ref bool cancel);
    void BaseControl_vdKeyDown(KeyEventArgs e, ref bool cancel);
    void BaseControl_vdDoubleClick(System.EventArgs e, ref bool cancel);

    void vdDoc_OnFigureMouseOver(object sender, vdFigure.FigureMouseEventArgs args);
    bool vdDoc_OnAfterModifyObject(object sender, string propertyname);
    bool vdDoc_OnBeforeModifyObject(object sender, string propertyname, object newvalue, ref bool cancel);
    /// <summary>
    /// pt is passed by reference, so the handler can replace the caller's point.
    /// </summary>
    void vdDoc_FilterActionPoint(object sender, object action, ref gPoint pt);

    /// <summary>
    /// Given a figure, return the Id of the node in the Measurements tree that is "focused" on the figure
    /// </summary>
    /// <param name="fig"></param>
    /// <returns></returns>
    Guid GetFigureFocusId(vdFigure fig);

    void HandleUndo(IUndoInfo undoInfo);

    // We need UnsaveChagns for drawings && UnSaveChangesMsrmnts for models
    void HandleButton(object sender, ItemClickEventArgs e);

    /// <summary>
    /// GetLength delivers its value through r, with a bool return alongside it.
    /// </summary>
    bool GetLength(ref double r);
    bool EditMeasurement(string flag, IActionsList actionsList = null);
    void ContinueMeasurement(bool IsPlus, Guid msrmntId);
    IMsrmntBase AddMeasurement(int msrmntType, Guid msrmntSpecId, Guid msrmntParentId, string msrmntDescr = "");
    void EnableButtons(DrawingOperationMode dom, bool enable);
    void DeleteFigure(vdFigure fig, IActionsList actionsList);
    void DeleteMsrmntFigures(KeyValuePair<vdLayer, List<vdFigure>> msrmntFigs, IActionsList actionsList);
    void DeleteSelection();
    void DisableCalc();
    void EnableCalc();
    void StartRecording(bool enableRbutton);
    void StopRecording(bool disableRbutton);
    gPoint GetTempPoint();
    /// <summary>
    /// RotateSelection, Rotate90 and Mirror each return a vdSelection; Rotate90 takes a clockwise
    /// flag and Mirror takes a horizontally flag.
    /// </summary>
    vdSelection RotateSelection();
    vdSelection Rotate90(bool clockwise);
    vdSelection Mirror(bool horizontally);

    bool InMeasurement { get; }

    bool FigIsModified(vdFigure fig, string propertyName);
    void ZoomOnMsrmnt(Guid msrmntId);
    void LabelSearch();
  }
}
