using System;
using System.Windows.Forms;
using System.Data;
using ILVSLib;

using VectorDraw.Professional.ActionUtilities;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Geometry;

namespace valleNia
{
    /// <summary>
    /// Values of integer field "Mode" in the DB table Drawings
    /// </summary>
    public enum DrawingsTreeMode
    {
        /// <summary>
        /// Stored as an integer in the database, so the numbers must stay as they are.
        /// </summary>
        dtmDrawings = 0,
        dtmMsrmntSheets = 1,
        dtmRebarSheets = 2,
        dtmSelectDrawing = 3
    };

    /// <summary>
    /// Extends the vdDrawings component allowing link between a vdDrawings source objects
    /// to a vdDocument property
    /// </summary>
    public interface IDrawings
    {
        /// <summary>
        /// Stores a vdDocument at a DataRow.
        /// Stores the internal Doc xml, doc's GID to the docFieldName and dr["DRNGOriginalPath"]. 
        /// The raw document if needed to be stored must be stored explicitly by the user.
        /// </summary>
        /// <param name="dr">DataRow</param>
        /// <param name="aDoc"></param>
        /// <param name="docFieldName"></param>
        void DocFromDataRow(DataRow dr, vdDocument aDoc, string aDocGID, string docFieldName, string originalPathField = "DRNGOriginalPath");
        /// <summary>
        /// Gets a DB stored vdDocument => Doc xml if exists is preferred, else doc GID exists is tried
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="docFieldName"></param>
        /// <returns>new or wrapped vdDocument</returns>
        vdDocument DocFromDataRow(DataRow dr, string docFieldName = "");
        /// <summary>
        /// Can be further used to set details for drawing internal Doc if this doesn't contain such so far
        /// </summary>
        /// <param name="drngGID"></param>
        /// <param name="doc"></param>
        /// <param name="txn"></param>
        void DocToDB(Guid drngGID, vdDocument doc, object txn = null);
        /// <summary>
        /// Sets xml on docFieldName and dr["GIDdocFieldName"]. Always on Transaction
        /// </summary>
        /// <param name="aDoc"></param>
        /// <param name="dr"></param>
        /// <param name="docFieldName"></param>
        void DocToDataRow(vdDocument aDoc, DataRow dr, string docFieldName = "");
        /// <summary>
        /// With replaceExisting set, an existing reference of the same name is replaced.
        /// </summary>
        vdInsert AddXRef(vdDocument doc, string XRefName, string aDBXrefId, bool replaceExisting);
        vdLayer CopyLayerToDoc(vdLayer lr, vdDocument FromDoc, vdDocument ToDoc);

        void MoveFigures(vdLayer lr, gPoint dif);

        /// <summary>
        /// Disables enables external control interaction with vdDocumet mode=View by changing the modes used for view only allow zoom and pan
        /// </summary>
        void SetDocMode(vdDocument doc, bool IsEnabled);

    }

}
