/*
 * Moves drawing documents between callers and the stored alcPMDrawings rows of one project.
 * DocFromDB reads the row through the project's LoadDrawingRow and hands it to the Drawings object
 * made in the constructor, and DocToDB passes straight to that object. The measurement-layer test
 * asks the project's MdtrExec, so it shares the project's measurement cache. The members in the
 * last region are on the interface only and throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ILVSLib;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace valleNia
{
    /// <summary>
    /// The drawings of a project: documents move to and from the DRNGDoc blob of their alcPMDrawings
    /// row through the project's Drawings.
    /// </summary>
    public class ProjectDrawingsManagement : IProjectDrawingsManagement
    {
        private Project m_Proj;

        public ProjectDrawingsManagement(Project proj)
        {
            m_Proj = proj;
            // Drawings is built on the project's Datastore, which reads the project's Services, so
            // Services must already be set when this object is made; Project's constructor sets it
            // first.
            m_Drawings = new Drawings(proj.Datastore, proj.ProjGID);
        }

        /// <summary>
        /// Both DocFromDB and DocToDB go through this object, so replacing it changes where
        /// documents are read from and written to.
        /// </summary>
        public IDrawings m_Drawings { get; set; }

        /// <summary>
        /// The stored document of the project's drawing (or sheet); a missing row throws.
        /// </summary>
        public vdDocument DocFromDB(Guid drngGID)
        {
            DataTable dt = m_Proj.LoadDrawingRow(drngGID);
            // The query is limited to this project's id, so a drawing stored under another project
            // counts as missing too.
            if (dt.Rows.Count == 0) ilLIB.ThrowException("Drawing " + drngGID.ToString() + " not found");
            // Only the first matching row is read; the Drawings object turns its stored document
            // into a vdDocument.
            return m_Drawings.DocFromDataRow(dt.Rows[0]);
        }

        public void DocToDB(Guid drngGID, vdDocument doc, object txn = null)
        {
            // The optional transaction object is handed on unchanged, so the caller decides
            // whether the write joins a transaction.
            m_Drawings.DocToDB(drngGID, doc, txn);
        }

        /// <summary>
        /// True for a measurement layer whose measurement is one of this project's.
        /// </summary>
        public bool BelongsToOwner2dOrRebars(vdLayer lr)
        {
            // MdtrExec caches each measurement it loads and sets that measurement's layer to lr,
            // so this test has that side effect. A layer with an empty measurement id, or one with
            // no stored measurement in this project, gives false.
            return m_Proj.MdtrExec(ProjMdtrActions.maMbGetMsrmnt, lr) != null;
        }

        #region Not jobs of this program
        private static NotSupportedException NoJob() { return new NotSupportedException("Not a job of this program"); }
        public DataTable LoadDoc(Guid docGID, bool checkForSheet = true) { throw NoJob(); }
        public void SaveDoc(DataTable dt) { throw NoJob(); }
        public vdDocument ExportSheet(vdDocument doc, Guid sheetGID, string fname, List<string> hiddenMeasurements) { throw NoJob(); }
        public void GetMainDrawing(vdDocument doc, string DrawingGID, bool drawDoc) { throw NoJob(); }
        public string AddSheet(string title, string drawingGID, DrawingOperationMode dom, bool addMainDrawing = true) { throw NoJob(); }
        public string AddDrawing(Guid folderId, string DrawingTitle, string FileName, DrawingType drngType, bool SaveInDB, int PageNo, vdDocument doc = null, IImportDrawingParams importPrms = null) { throw NoJob(); }
        public Guid AddIfcModel(string fileName, Guid modelId, int versionId) { throw NoJob(); }
        public List<string> AddDrawings(string DrawingTitle, string FileName, bool SaveInDB, int pageNo) { throw NoJob(); }
        public string GetDrawingUniqueName(string drawingTitle) { throw NoJob(); }
        public List<string> AddDrawings(string drawings, bool saveInDB, List<string> drawingsTitles) { throw NoJob(); }
        public vdDocument SheetFromDB(vdDocument doc, string SheetGID, bool BindXRef, bool loadXrefs) { throw NoJob(); }
        public void PasteMeasurements(IDocMsrmnts2dCtrl fromDocCtrl, IDocMsrmnts2dCtrl toDocCtrl, bool clearMsrmntFigures) { throw NoJob(); }
        public vdDocument LoadDoc(vdDocument doc, Guid docGID, string docPath, int pageNo) { throw NoJob(); }
        public void RotateDrawing(Guid drngGID, double angleInDegrees) { throw NoJob(); }
        public void ReloadExternalReferences(vdInsert ins) { throw NoJob(); }
        #endregion
    }
}
