/*
 * Keeps the drawings of one project in alcPMDrawings. Converting between documents and rows goes
 * to vdDocumentExt, while DocToDB and AddXRef query the datastore by project and drawing GID.
 * DocToDB writes a document's content back into its row, and AddXRef attaches a stored drawing to
 * a document as the external reference of a block.
 */
using System;
using System.Data;
using ILVSLib;
using ILVSLib.Datastores;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace valleNia
{
    /// <summary>
    /// The drawings of a project in its datastore (alcPMDrawings); the document work is vdDocumentExt's.
    /// </summary>
    public class Drawings : IDrawings
    {
        private Datastore m_Datastore;
        /// <summary>
        /// Every query is filtered by this project GID, so a drawing of another project is not
        /// found.
        /// </summary>
        private Guid m_ProjGID;

        public Drawings(Datastore ds, Guid projGID)
        {
            m_Datastore = ds;
            m_ProjGID = projGID;
        }

        public void DocFromDataRow(DataRow dr, vdDocument aDoc, string aDocGID, string docFieldName, string originalPathField = "DRNGOriginalPath")
        {
            vdDocumentExt.DocFromDataRow(dr, aDoc, aDocGID, docFieldName, originalPathField);
        }

        public vdDocument DocFromDataRow(DataRow dr, string docFieldName = "")
        {
            return vdDocumentExt.DocFromDataRow(dr, docFieldName);
        }

        /// <summary>
        /// Writes the document into the drawing's row of this project.
        /// </summary>
        public void DocToDB(Guid drngGID, vdDocument doc, object txn = null)
        {
            DataTable dt = m_Datastore.CreateAndLoadDatatable("alcPMDrawings", "Select * From alcPMDrawings Where (DRNGProjGID = @p0) and (DRNGGID = @p1)", m_ProjGID, drngGID);
            // No row for this project and drawing goes to ilLIB.ThrowException before any row is
            // touched.
            if (dt.Rows.Count == 0) ilLIB.ThrowException("Drawing " + drngGID.ToString() + " not found");
            DocToDataRow(doc, dt.Rows[0], "");
            // Only DRNGDoc is updated, with the parameters taken from the row's columns of the
            // same names, so the row's other columns stay as stored.
            m_Datastore.ExecScript("Update alcPMDrawings Set DRNGDoc = @DRNGDoc Where (DRNGProjGID = @DRNGProjGID) and (DRNGGID = @DRNGGID)", dt.Rows[0], "alcPMDrawings");
        }

        public void DocToDataRow(vdDocument aDoc, DataRow dr, string docFieldName = "")
        {
            vdDocumentExt.DocToDataRow(aDoc, dr, docFieldName);
        }

        /// <summary>
        /// The stored drawing aDBXrefId of this project becomes an external reference of the document.
        /// </summary>
        public vdInsert AddXRef(vdDocument doc, string XRefName, string aDBXrefId, bool replaceExisting)
        {
            vdInsert ins = doc.GetInsertByBlockName(XRefName);
            // An existing insert is returned as is when not replacing, without reading the
            // datastore.
            if (ins != null && !replaceExisting) return ins;
            DataTable dt = m_Datastore.CreateAndLoadDatatable("alcPMDrawings", "Select * From alcPMDrawings Where (DRNGProjGID = @p0) and (DRNGGID = @p1)", m_ProjGID, aDBXrefId);
            if (dt.Rows.Count == 0) ilLIB.ThrowException("Drawing " + aDBXrefId + " not found");
            // Reuses the block of that name when there is one, so replacing swaps only its
            // external document.
            vdBlock blk = doc.Blocks.FindName(XRefName) ?? doc.Blocks.Add(XRefName);
            blk.ExternalReference = DocFromDataRow(dt.Rows[0]);
            // When replacing, the existing insert is kept; otherwise a new insert of the block is
            // placed at a default gPoint.
            return ins ?? doc.AddInsert(XRefName, new gPoint());
        }

        public vdLayer CopyLayerToDoc(vdLayer lr, vdDocument FromDoc, vdDocument ToDoc)
        {
            // The copy keeps the layer's name.
            return ToDoc.CopyLayer(lr, lr.Name, false);
        }

        public void MoveFigures(vdLayer lr, gPoint dif)
        {
            new AdjustSheetFigures_AceERP().MoveFigures(lr, dif);
        }

        /// <summary>
        /// A disabled document takes no actions (view only).
        /// </summary>
        public void SetDocMode(vdDocument doc, bool IsEnabled)
        {
            doc.FreezeActions = !IsEnabled;
        }
    }
}
