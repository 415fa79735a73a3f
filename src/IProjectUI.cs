/*
 * Declares the project-level user interface, which exposes the project, its container tab page and
 * the active module.
 */
using DevExpress.XtraTab;
using System;
using System.Collections.Generic;
using VectorDraw.Professional.vdObjects;
using System.Windows.Forms;
using HostServices;
using Activatar;

namespace valleNia
{      
    public interface IProjectUI
    {
        IProjectDomainExt Proj { get; }
        XtraTabPage ProjectContainer { get; set; }
        /// <summary>
        /// Many members below share their names and shapes with those on IProjectModuleUI. These
        /// include DocsContainer, IsDrawing, CurOperationModeBase, ActivePanel, the close methods,
        /// IsOnActivePanel and DoDocEvent.
        /// </summary>
        IProjectModuleUI ActiveModule { get; }
        toXtraTab DocsContainer { get;}
        bool IsDrawing { get; }
        /// <summary>
        /// The project-level name for the member that IProjectModuleUI calls DocumentCtrl.
        /// </summary>
        UserControl ActiveDocumentCtrl { get; }
        IOperationModeBase CurOperationModeBase { get; }
        ProjectPanel ActivePanel { get; }

        bool CloseDocPage(XtraTabPage tp);
        void CloseDocPages();
        void OnCloseProject();

        /// <summary>
        /// Determines if Control belongs to active docking panel of active module.
        /// </summary>
        /// <param name="ctrl"></param>
        /// <returns></returns>
        bool IsOnActivePanel(Control ctrl);

        /// <summary>
        /// Determines if msrmnt is locked.
        /// </summary>
        /// <param name="msrmntGID"></param>
        /// <returns></returns>
        bool MeasurementIsLocked(Guid msrmntGID);

        void ClearUndoLists(Guid drawingId);

        /// <summary>
        /// Returns the documents of open sheets for a given DrawingOperationMode, optionally
        /// narrowed by the lockedSheetsOnly flag.
        /// </summary>
        List<vdDocument> GetOpenSheets(DrawingOperationMode dm, bool lockedSheetsOnly);
        bool DoDocEvent(KeyEventArgs e);       
        string SelectModule(lncModules mdl);
        /// <summary>
        /// OpeningProject and ProjectContainer are the only settable members of this interface.
        /// </summary>
        bool OpeningProject { get;  set; }
    }
}
