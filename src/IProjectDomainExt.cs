using System.Data;
using exnMdbHost;
using HostServices;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdObjects;
using System;
using ampHost;

namespace valleNia {
  // Defines methods supported by Projects. Implementations will be created by the hire/execute/fire pattern that is provided by the Hosting Framework.
  // -Implementations:             valleNia                  exnDwgDb
  public interface IProjectDomainExt : IProjectDomain {
    /// <summary>
    /// Host services available to the project.
    /// </summary>
    Services Services { get; set; }

    // From WBSSubset
    Guid ProjGID { get; }
    /// <summary>
    /// Id of the current modify operation, stamped on measurements.
    /// </summary>
    Guid OperationId { get; }

    // 0: Constructions, 1: Parks
    bool SetProjType(int projType);

    // Represents all possible sheets (unfiltered by any selection)
    DataTable Sheets { get; }

    /// <summary>
    /// Category table of the project.
    /// </summary>
    DataTable Categories { get; }

    // Get drawings of the project
    DataTable GetDrawings();

    /// <summary>
    /// Owner id given to new measurements.
    /// </summary>
    Guid MSRMNTOwnerGID { get; }
    string ProjParameters { get; }
    string ProjCode { get; }
    // Recover it from the db table
    DataTable ProjectData { get; }

    // At this time valleNia must access WBSSubset in several occasions.
    // It might not be needed, if the structure is kept simple
    DataTable WBS { get; }
    DataTable WBSSubset { get; }

    // Project management seen from constructions. set to null for parks
    IProjectUI ProjUI { get; set; }

    /// <summary>
    /// True when the project has no WBS.
    /// </summary>
    bool EmptyWBS { get; }

    /// <summary>
    /// Group the project belongs to.
    /// </summary>
    IProjectGroup ProjectGroup { get; }

    // temp method for empty (null) doc OR - handling transfer RowStates to database after save
    void UpdateTable(DataTable dt, DataRow[] RowsToDelete, DataTable TableToMerge);

    // This is where we decide the tag of IMainFrmOperations. Although we deal with events, we need it for now.
    IMainFrmOperations MainFrmOps { get; }

    /// <summary>
    /// Handles adding and managing project drawings.
    /// </summary>
    IProjectDrawingsManagement ProjectDrawingsManagement { get; }

    /// <summary>
    /// Switches the project id used by ProjGID.
    /// </summary>
    void SetProjGID(Guid projGID);

    /// <summary>
    /// operationId groups the deletion with the current operation.
    /// </summary>
    void DeleteSheet(Guid operationId, Guid sheetGID);
    /// <summary>
    /// resetProperties reloads the properties instead of reusing loaded ones.
    /// </summary>
    IDrawingProperties GetDrawingProperties(string DrawingGID, bool resetProperties);
    IProjectMediator ProjMediator { get; set; }
    // SET execute pattern ------------------------------
    object MdtrExec(ProjMdtrActions actionId, object prms, bool callAll = false);
    /// <summary>
    /// Returns the open document for the key, or null when it is not open.
    /// </summary>
    vdDocument GetOpenDoc(string v);
    /// <summary>
    /// When false, changes do not raise notifications.
    /// </summary>
    bool EnableNotifications { get; }
    void ResetDrawingsProperties();
    /// <summary>
    /// Returns the module of the given type.
    /// </summary>
    IProjectModule GetProjectModule(Activatar.lncModules projectModuleType);
  }
}
