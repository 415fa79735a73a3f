/*
 * Moves the figures of stored drawing documents so that each main drawing sits at the origin.
 * Execute loads every drawing row whose DRNGDrawingGID is not the empty GUID and rebuilds its
 * document. It has Adjust shift the document, writes it back into the same row, and updates
 * DRNGDoc using that row's values as parameters. Adjust moves the figures on measurement and
 * special layers by the offset that brings the main drawing's insertion point to the origin.
 * MoveFigures applies that offset as a translation matrix.
 */
using ILVSLib.Datastores;

using System.Windows.Forms;
using System.Data;

using VectorDraw.Professional.vdObjects;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdFigures;
using Extensions;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Generics;

namespace valleNia
{
    public class AdjustSheetFigures_AceERP
    {

        public void Execute(Datastore datastore)
        {
            Cursor lastCur = Cursor.Current;
            // The finally block restores the previous cursor even when loading, adjusting or
            // saving a row throws.
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                DataTable dt = datastore.CreateAndLoadDatatable("sheets", string.Format("Select * From alcPMDrawings Where DRNGDrawingGID <> '{0}'", System.Guid.Empty.ToString()));



                foreach (DataRow row in dt.Rows)
                {
                    System.Guid drId = new System.Guid(row["DRNGGID"].ToString());
                    vdDocument doc = vdDocumentExt.DocFromDataRow(row, "");


                    Adjust(doc);

                    vdDocumentExt.DocToDataRow(doc, row, "");


                    datastore.ExecScript("Update alcPMDrawings Set DRNGDoc = @DRNGDoc Where (DRNGProjGID = @DRNGProjGID) and (DRNGGID = @DRNGGID)", row, "alcPMDrawings",null);


                }

            }
            finally
            {
                Cursor.Current = lastCur;
            }

        }

        private void Adjust(vdDocument doc)
        {

            vdInsert main = doc.MainDrawing();
            if (main == null) return;

            // A main drawing already at the origin needs no shift, so Adjust leaves the document
            // unchanged.
            if (main.InsertionPoint.x.IsZero() && main.InsertionPoint.y.IsZero()) return;

            gPoint pt=new gPoint(main.InsertionPoint.x, main.InsertionPoint.y, 0);

            gPoint orig=new gPoint(0,0,0);

            // The offset is the origin minus the insertion point; for example, an insertion point
            // of (120, 45) gives (-120, -45), with z at 0 because pt was built with z 0.
            gPoint dif = new gPoint (orig-pt);

            foreach (vdLayer lr in doc.Layers)
            {
                // A failing layer is reported through HandleExceptions, and the loop carries on
                // with the next layer.
                try
                {
                    if (lr.Deleted) continue;

                    if (lr.IsMeasurementLayer() || lr.LayerIsSpecial())
                        MoveFigures(lr, dif);
                }
                catch(System.Exception exc)
                {
                    ILVSLib.ilLIB.HandleExceptions(exc, true, true);
                }
            }

            // The insert is reset only after the layer figures have moved, so the drawing and its
            // figures end up shifted by the same offset.
            main.InsertionPoint = new gPoint(0, 0, 0);

            main.UpdateEx();


            doc.ZoomExtents();

        }

        public void MoveFigures(vdLayer lr, gPoint dif)
        {

            VectorDraw.Geometry.Matrix modelMatrix = new VectorDraw.Geometry.Matrix();

            modelMatrix.TranslateMatrix(dif);

            vdEntities entities=lr.GetReferenceObjects();

            foreach (vdFigure f in entities)
                f.Transformby(modelMatrix);


 

        }


        

    }
}
