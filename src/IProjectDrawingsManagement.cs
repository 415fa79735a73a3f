/*
 * Declares the operations for moving drawings and sheets between VectorDraw documents and stored
 * records keyed by Guid or string identifiers. These operations cover loading and saving records
 * as a DataTable, reading and writing whole documents, adding sheets, drawings and IFC models,
 * exporting a sheet, copying measurements between two document controls, rotating a drawing and
 * reloading an external reference. Implementers also expose the drawings collection through the
 * settable m_Drawings property.
 */
using System;
using VectorDraw.Professional.vdObjects;
using System.Data;
using HostServices;
using VectorDraw.Professional.vdFigures;
using System.Collections.Generic;

namespace valleNia
{
    public interface IProjectDrawingsManagement
    {
        /// <summary>
        /// Two LoadDoc overloads exist. This one takes only a Guid, returns a DataTable, and uses
        /// true for checkForSheet when the caller omits it. The other overload takes and returns a
        /// vdDocument.
        /// </summary>
        DataTable LoadDoc(Guid docGID, bool checkForSheet = true);
        void SaveDoc(DataTable dt);
        vdDocument ExportSheet(vdDocument doc, Guid sheetGID, string fname, List<string> hiddenMeasurements);
        void GetMainDrawing(vdDocument doc, string DrawingGID, bool drawDoc);
        string AddSheet(string title, string drawingGID, DrawingOperationMode dom, bool addMainDrawing = true);
        /// <summary>
        /// Both doc and importPrms default to null, so callers may omit them. The new drawing's
        /// identifier comes back as a string, whereas AddIfcModel returns a Guid.
        /// </summary>
        string AddDrawing(Guid folderId, string DrawingTitle, string FileName, DrawingType drngType, bool SaveInDB, int PageNo, vdDocument doc=null, IImportDrawingParams importPrms=null);
        Guid AddIfcModel(string fileName, Guid modelId, int versionId);
        List<string> AddDrawings(string DrawingTitle, string FileName, bool SaveInDB, int pageNo);
        string GetDrawingUniqueName(string drawingTitle);
        /// <summary>
        /// This AddDrawings overload differs from the one above. It takes a single drawings string
        /// with a separate list of titles instead of one title, file name and page number. Both
        /// overloads return a list of strings.
        /// </summary>
        List<string> AddDrawings(string drawings, bool saveInDB, List<string> drawingsTitles);
        vdDocument SheetFromDB(vdDocument doc, string SheetGID, bool BindXRef, bool loadXrefs);
        vdDocument DocFromDB(Guid drngGID); 
        /// <summary>
        /// The transaction is typed as a plain object and defaults to null, so callers may omit it.
        /// </summary>
        void DocToDB(Guid drngGID, vdDocument doc, object txn = null);

        bool BelongsToOwner2dOrRebars(VectorDraw.Professional.vdPrimaries.vdLayer lr);

        void PasteMeasurements(IDocMsrmnts2dCtrl fromDocCtrl, IDocMsrmnts2dCtrl toDocCtrl, bool clearMsrmntFigures);

        vdDocument LoadDoc(vdDocument doc, Guid docGID, string docPath, int pageNo);

        void RotateDrawing(Guid drngGID, double angleInDegrees);

        IDrawings m_Drawings { get; set; }

        void ReloadExternalReferences(vdInsert ins);
    }

}
