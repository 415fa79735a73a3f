using System;
using System.Collections.Generic;
using System.Data;
using HostServices;
using ILVSLib.Datastores;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace valleNia
{
    /// <summary>
    /// A project opened on a datastore: the rows of alcPMDrawings and alcPMMeasurements with its id.
    /// It keeps the measurements and drawing properties it has been asked for until it is closed.
    /// </summary>
    public class Project : IProjectDomainExt
    {
        private Guid m_ProjGID;
        private Dictionary<string, Msrmnt2d> m_Msrmnts = new Dictionary<string, Msrmnt2d>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<Guid, DrawingProperties> m_DrawingsProps = new Dictionary<Guid, DrawingProperties>();

        public Project(DatastoreSpec dsSpec, Guid projGID)
        {
            m_ProjGID = projGID;
            Services = new Services(new ExnDataStores() { Proj = dsSpec, Lib = dsSpec, AppMngmnt = dsSpec });
            ProjectDrawingsManagement = new ProjectDrawingsManagement(this);
        }

        public Services Services { get; set; }
        public Guid ProjGID { get { return m_ProjGID; } }
        public IProjectDrawingsManagement ProjectDrawingsManagement { get; private set; }
        internal Datastore Datastore { get { return Services.ProjectsHostServices.Datastore; } }

        /// <summary>
        /// The alcPMDrawings row of the project's drawing (none when it is not stored).
        /// </summary>
        internal DataTable LoadDrawingRow(Guid drngGID)
        {
            return Datastore.CreateAndLoadDatatable("alcPMDrawings", "Select * From alcPMDrawings Where (DRNGProjGID = @p0) and (DRNGGID = @p1)", m_ProjGID, drngGID);
        }

        /// <summary>
        /// maMbGetMsrmnt: the measurement (IMsrmnt2d) of the layer prms, found by the layer's
        /// MSRMNTGID among the project's; null for a layer without one. Other actions have no answer
        /// here (null).
        /// </summary>
        public object MdtrExec(ProjMdtrActions actionId, object prms, bool callAll = false)
        {
            if (actionId != ProjMdtrActions.maMbGetMsrmnt) return null;
            vdLayer lr = prms as vdLayer;
            string gid = lr.MeasurementGID();
            if (gid == "") return null;
            Msrmnt2d msrmnt;
            if (!m_Msrmnts.TryGetValue(gid, out msrmnt))
            {
                DataTable dt = Datastore.CreateAndLoadDatatable("alcPMMeasurements", "Select * From alcPMMeasurements Where (MSRMNTGID = @p0) and (MSRMNTProjGID = @p1)", gid, m_ProjGID);
                if (dt.Rows.Count == 0) return null;
                m_Msrmnts[gid] = msrmnt = new Msrmnt2d(this, dt.Rows[0]);
            }
            msrmnt.MSRMNTLayer = lr;
            return msrmnt;
        }

        /// <summary>
        /// The properties of the drawing, loaded from its row once (again when resetProperties).
        /// </summary>
        public IDrawingProperties GetDrawingProperties(string DrawingGID, bool resetProperties)
        {
            Guid id = new Guid(DrawingGID);
            DrawingProperties props;
            if (resetProperties || !m_DrawingsProps.TryGetValue(id, out props))
            {
                DataTable dt = LoadDrawingRow(id);
                if (dt.Rows.Count == 0) dt.Rows.Add(dt.NewRow());
                m_DrawingsProps[id] = props = new DrawingProperties(dt.Rows[0]);
            }
            return props;
        }

        public void ResetDrawingsProperties()
        {
            m_DrawingsProps.Clear();
        }

        /// <summary>
        /// Drops what the project keeps and its host services' state.
        /// </summary>
        public void Close()
        {
            m_Msrmnts.Clear();
            m_DrawingsProps.Clear();
            Services.ClearHostServices();
        }

        #region Not jobs of this program
        private static NotSupportedException NoJob() { return new NotSupportedException("Not a job of this program"); }
        public Guid OperationId { get; }
        public DataTable Sheets { get; }
        public DataTable Categories { get; }
        public Guid MSRMNTOwnerGID { get; }
        public string ProjParameters { get; }
        public string ProjCode { get; }
        public DataTable ProjectData { get; }
        public DataTable WBS { get; }
        public DataTable WBSSubset { get; }
        public IProjectUI ProjUI { get; set; }
        public bool EmptyWBS { get; }
        public IProjectGroup ProjectGroup { get; }
        public IMainFrmOperations MainFrmOps { get; }
        public IProjectMediator ProjMediator { get; set; }
        public bool EnableNotifications { get; }
        public bool SetProjType(int projType) { throw NoJob(); }
        public DataTable GetDrawings() { throw NoJob(); }
        public void UpdateTable(DataTable dt, DataRow[] RowsToDelete, DataTable TableToMerge) { throw NoJob(); }
        public void SetProjGID(Guid projGID) { throw NoJob(); }
        public void DeleteSheet(Guid operationId, Guid sheetGID) { throw NoJob(); }
        public vdDocument GetOpenDoc(string v) { throw NoJob(); }
        public IProjectModule GetProjectModule(Activatar.lncModules projectModuleType) { throw NoJob(); }
        #endregion
    }
}
