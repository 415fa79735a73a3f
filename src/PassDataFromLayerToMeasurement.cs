/*
 * Converts layers that still point to a measurement through their MSRMNTLRGID property so that
 * they point to it by MSRMNTGID instead. For each drawing, Execute finds the project through a
 * notification and loads the document. It then deletes each linked layer whose measurement is
 * missing in that project, or rewrites the link. LayerInstanceDataToTable rebuilds the
 * measurement's instances from numbered layer properties and removes those properties before the
 * measurement is recalculated.
 */
using System;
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
    public class PassDataFromLayerToMeasurement
    {

        public void Execute(ExnDataStores dsSpec)
        {

            Services srv = new Services(dsSpec);



            DataTable msrmnts = srv.ProjectsHostServices.GetData("msrmnts", "select MSRMNTProjGID, MSRMNTGID, MSRMNTLRGID From alcPMMeasurements");
            DataTable dt = srv.ProjectsHostServices.GetData("temp", string.Format("Select DRNGProjGID, DRNGGID From alcPMDrawings Where DRNGDrawingGID <> '{0}'", System.Guid.Empty.ToString()));

            foreach (DataRow row in dt.Rows)
            {
                IProjectDomainExt prj = NotificationsManager.GetData(new ApplicationNotificationMessage(ApplicationNotificationCode.ProjectsControlFindProject, new GetProjectInfo() { DsSpec = dsSpec.Proj, ProjId = new System.Guid(row["DRNGProjGID"].ToString()) })) as IProjectDomainExt;
                System.Guid drId = new System.Guid(row["DRNGGID"].ToString());
                vdDocument doc = prj.ProjectDrawingsManagement.DocFromDB(drId);
                foreach (vdLayer lr in doc.Layers)                
                    try
                    {

                        string msrmntLrId = lr.GetXPropStr("MSRMNTLRGID");

                        if (msrmntLrId == "")
                        { continue; }

                        // Single quotes in the id are doubled so the value stays inside the quoted
                        // literal of the DataTable filter. The project condition stops a row from
                        // another project from matching.
                        DataRow[] msrmntRow = msrmnts.Select(string.Format("(MSRMNTLRGID = '{0}') and (MSRMNTProjGID = '{1}')", msrmntLrId.Replace("'", "''"), prj.ProjGID));


                        if (msrmntRow.Length == 0)
                        {
                            // A link whose measurement no longer exists in this project removes
                            // the layer.
                            lr.Delete();
                            continue;
                        }


                        // Swaps the link: the measurement's own id is stored as MSRMNTGID, and
                        // MSRMNTLRGID is removed.
                        msrmntLrId = msrmntRow[0]["MSRMNTGID"].ToString();
                        lr.SetXProp("MSRMNTGID", msrmntLrId);
                        lr.DeleteXProp("MSRMNTLRGID");




                        IMsrmntBase msrmnt = prj.MdtrExec(ProjMdtrActions.maMbGetMsrmnt, lr, false) as IMsrmntBase;

                        LayerInstanceDataToTable(msrmnt as IMsrmnt2d);        

                        // Calculate runs only after the instances have been rebuilt from the layer
                        // properties.
                        msrmnt.Calculate(false, false, true, true, null);

                 
                    }
                    catch (System.Exception exc)
                    {
                        // The error is reported and the next layer is processed; the document is
                        // still saved afterwards, whether or not any layer changed.
                        ILVSLib.ilLIB.HandleExceptions(exc, true, true);
                    }
               

                prj.ProjectDrawingsManagement.DocToDB(drId, doc, null);



            }

 

            NotificationsManager.GetData(new ApplicationNotificationMessage(ApplicationNotificationCode.ProjectsControlClose, null));

        }




        private void LayerInstanceDataToTable (IMsrmnt2d msrmnt)
        {
            if (msrmnt.MSRMNTLayer == null) return;
            try
            {
                // The count is parsed as a double and truncated to int. A count of 0 means the
                // layer holds no instance data, and the measurement is left unchanged.
                int cntr = (int) ilLIB.s2d(msrmnt.MSRMNTLayer.GetXPropStr("MeasurementInstancesCntr"));
                if (cntr == 0) return;

                msrmnt.MSRMNTParamsDef=msrmnt.MSRMNTLayer.GetXPropStr("MSRMNTParamsDef");
                msrmnt.MSRMNTCoef = Convert.ToDouble(msrmnt.MSRMNTLayer.GetXPropStr("MSRMNTCoef"));
                string str = msrmnt.MSRMNTLayer.GetXPropStr("AnalysisInTriangles".ToLower());
                // The stored value may be the word true or false, or a number: false gives 0, true
                // gives 1, and anything else goes through ToIntegerV2.
                msrmnt.MSRMNTAnalysisInTriangles = str == "false" ? 0 : (str == "true" ? 1 : str.ToIntegerV2()); 
                msrmnt.MSRMNTCustomMeasurementGID = msrmnt.MSRMNTLayer.GetXPropStr("MSRMNTCustomGID");
                

                for (int i = 1; i <= cntr; i++)
                {

                    // Instances are numbered from 1 to cntr, matching the suffix of their property
                    // names.
                    int sign = msrmnt.MSRMNTLayer.GetXPropStr(string.Format("MISign{0}",i)).ToIntegerV2();

                    msrmnt.NewMeasurementInstance(
                        i,
                        msrmnt.MSRMNTLayer.GetXPropStr(string.Format("MIJobType{0}",i)).ToIntegerV2(),
                        sign,
                       msrmnt.MSRMNTLayer.GetXPropStr(string.Format("MIData{0}",i)),
                        msrmnt.MSRMNTLayer.GetXPropStr(string.Format("MIParams{0}", msrmnt.MSRMNTType == 1 ? 1 : i)),
                        i == 1 ? msrmnt.MSRMNTDescr : msrmnt.MSRMNTDescr + " - " + i.ToString()
                        );
                }

                // Once all instances exist, the per-instance and measurement-level properties are
                // removed so the layer no longer carries them.
                for (int i = 1; i <= cntr; i++)
                {
                    msrmnt.MSRMNTLayer.DeleteXProp(string.Format("MIJobType{0}", i));
                    msrmnt.MSRMNTLayer.DeleteXProp(string.Format("MISign{0}", i));
                    msrmnt.MSRMNTLayer.DeleteXProp(string.Format("MIData{0}", i));
                    msrmnt.MSRMNTLayer.DeleteXProp(string.Format("MIParams{0}", i));
                    msrmnt.MSRMNTLayer.DeleteXProp(string.Format("MIExtraResults{0}", i));
                }

                msrmnt.MSRMNTLayer.DeleteXProp("MeasurementInstancesCntr");
                msrmnt.MSRMNTLayer.DeleteXProp("MSRMNTSubExpr");

                msrmnt.MSRMNTLayer.DeleteXProp("MSRMNTParamsDef");
                msrmnt.MSRMNTLayer.DeleteXProp("MSRMNTCoef");
                msrmnt.MSRMNTLayer.DeleteXProp("MSRMNTUnit");
                msrmnt.MSRMNTLayer.DeleteXProp("MSRMNTColor");
                msrmnt.MSRMNTLayer.DeleteXProp("MSRMNTComments");
                msrmnt.MSRMNTLayer.DeleteXProp("MSRMNTExpr");

                msrmnt.MSRMNTLayer.DeleteXProp("AnalysisInTriangles");
                msrmnt.MSRMNTLayer.DeleteXProp("MSRMNTMCGID");
                msrmnt.MSRMNTLayer.DeleteXProp("MSRMNTCustomGID");
                msrmnt.MSRMNTLayer.DeleteXProp("MSRMNTType");


            }
            finally
            {

            }

        }

 

    }


}
