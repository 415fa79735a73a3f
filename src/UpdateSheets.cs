/*
 * Checks each measurement layer in the drawings against the stored measurements and flattens its
 * polylines. For each drawing, Execute finds the project through a notification and loads the
 * document. A layer whose MSRMNTGID matches no measurement in that project is deleted. On every
 * other linked layer, any polyline vertex with a non-zero z is set to 0 and the measurement is
 * recalculated. A document is saved only when a layer was deleted or changed, and the projects
 * control is closed at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VectorDraw.Professional.vdPrimaries;
using System.Windows.Forms;
using Extensions;
using System.Data;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdFigures;
using ILVSLib;

using ILVSLib.Notifications;
using HostServices;
using ILStandardLIB;

using VectorDraw.Professional.vdCollections;
using VectorDraw.Generics;


namespace valleNia
{
    public class UpdateSheets
    {

        public void Execute(DatastoreSpec dsSpec)
        {

            Services srv = new Services(new ExnDataStores() { Proj = dsSpec });



            DataTable msrmnts = srv.ProjectsHostServices.GetData("msrmnts", "select MSRMNTProjGID, MSRMNTGID From alcPMMeasurements");
            DataTable dt = srv.ProjectsHostServices.GetData("temp", string.Format("Select DRNGProjGID, DRNGGID From alcPMDrawings Where DRNGDrawingGID <> '{0}'", System.Guid.Empty.ToString()));
            // Collects a project/drawing/layer-name entry for each deleted layer.
            List<string> lst=new List<string>();
            foreach (DataRow row in dt.Rows)
            {
                IProjectDomainExt prj = NotificationsManager.GetData(new ApplicationNotificationMessage(ApplicationNotificationCode.ProjectsControlFindProject, new GetProjectInfo() { DsSpec = dsSpec, ProjId = new System.Guid(row["DRNGProjGID"].ToString()) })) as IProjectDomainExt;
                System.Guid drId = new System.Guid(row["DRNGGID"].ToString());
                vdDocument doc = prj.ProjectDrawingsManagement.DocFromDB(drId);
                // Set by any deletion or flattened vertex, and it decides whether the document is
                // saved.
                bool update = false;
                foreach (vdLayer lr in doc.Layers)
                    try
                    {

                        string msrmntLrId = lr.GetXPropStr("MSRMNTGID");

                        if (msrmntLrId == "")
                        { continue; }

                        // Quotes in the id are doubled so it stays inside the filter literal, and
                        // the project id limits the match to this project.
                        DataRow[] msrmntRow = msrmnts.Select(string.Format("(MSRMNTGID = '{0}') and (MSRMNTProjGID = '{1}')", msrmntLrId.Replace("'", "''"), prj.ProjGID));


                        if (msrmntRow.Length == 0)
                        {
                            lst.Add(string.Format("{0}/{1}/{2}", row["DRNGProjGID"].ToString(), row["DRNGGID"].ToString(), lr.Name));
                            lr.Delete();
                            update = true;
                            continue;
                        }


                        vdEntities figs=lr.GetReferenceObjects();
                        bool changed=false;



              
                        foreach (vdFigure fig in figs)
                        {
                            vdPolyline p = fig as vdPolyline;
                            // Only polylines are flattened; other figures are skipped.
                            if (p == null) continue;
                            foreach (gPoint pt in p.VertexList)
                            {
                                if (!pt.z.IsZero())
                                {
                                    pt.z = 0; changed = true;
                                }
                            }
                                
                        }

                        // Recalculation runs only for layers whose geometry changed.
                        if (changed)
                        {
                            update = true;
                            IMsrmntBase msrmnt = prj.MdtrExec(ProjMdtrActions.maMbGetMsrmnt, lr, false) as IMsrmntBase;

                           msrmnt.Calculate(false, false, true, true, null);
                        }


                    }
                    catch (System.Exception exc)
                    {
                        // An error on one layer is reported, and the loop moves on to the next
                        // layer.
                        ILVSLib.ilLIB.HandleExceptions(exc, true, true);
                    }
                if (update) prj.ProjectDrawingsManagement.DocToDB(drId, doc, null);



            }

            NotificationsManager.GetData(new ApplicationNotificationMessage(ApplicationNotificationCode.ProjectsControlClose, null));
        }


     

    }


}
