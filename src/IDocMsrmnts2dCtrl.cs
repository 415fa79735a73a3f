/*
 * Declares what a control showing a 2D measurements sheet must offer: drawing and saving its
 * document, layer and measurement visibility, deleting and duplicating measurements, highlighting
 * figures, tooltips and button state, and access to the sheet GID, the current operation, drawing
 * operations and the user editing the sheet.
 */
using ILVSLib;
using System;

using HostServices;

using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace valleNia
{
    /// <summary>
    /// IDocCtrl already extends IMainCtrl, so IMainCtrl is reached by two routes here, but an
    /// implementing class still supplies its members only once.
    /// </summary>
    public interface IDocMsrmnts2dCtrl : IDocCtrl, IMainCtrl
    {
        void DocDraw(bool regen = false);
        IOperationModeBase DrngOperations { get; }

        string SheetGID { get; set; }
        System.Guid OperationId { get; }
        bool DoDocEvent(System.Windows.Forms.KeyEventArgs e);
        void SetToolTip(string toolTip);
        void SetAuxAction(bool isTrue);

        void SetActiveLayer(vdLayer lr);
        void SaveDoc();
        void SetButtons();
        bool SetLayerVisibility(string Id, bool ShowLayer);
        void SetAllMeasurementsVisibility(bool hideAll);
        void MsrmntVisibilityNotification(string msrmntId = null, bool set2Visible = true);
        bool DeleteMeasurement(Guid MsrmntGID, string msgCode);
        void DuplicateMsrmnt(System.Guid msrmntGID);
        void ShowMeasurements(string MeasurementsToShow);
        void HighlightFigure(int figId, bool highlight);

        string UserEditingSheet { get; }

        bool IsDrawing { get; }

        /// <summary>
        /// Copy form doc figures: true (default value)
        /// </summary>
        bool CopyFormVisibleMeasurements { get; set; }

    }

}
