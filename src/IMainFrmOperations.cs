using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraTab;
using exnMdbHost;
using HostServices;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdPrimaries;

namespace valleNia {
  // Operations in support of the main form
  public interface IMainFrmOperations {
    IProjectDomainExt Proj { get; }
    /// <summary>
    /// Returns false to keep the project open.
    /// </summary>
    bool OnProjectClosing();

    /// <summary>
    /// Returns false when closing should be cancelled.
    /// </summary>
    bool ClosingMainForm(bool sendMessage);
    bool IsDrawing { get; }

    void AfterLoad();

    bool UserIsLogged { get; set; }

    /// <summary>
    /// True when a datastore has been defined for the application.
    /// </summary>
    bool DBDefined { get; }

    toXtraTab ViewsContainer { get; }

    bool CloseProject();

    /// <summary>
    /// projSpec is optional and may be null.
    /// </summary>
    bool OpenProject(string filename, string projSpec = null);

    bool NewProject();

    void InitSpec(DatastoreSpec dsSpec);

    /// <summary>
    /// Looks up a toolbar item by its BarMngrItem enum value.
    /// </summary>
    BarItem GetBarItem(BarMngrItem item);

    void SetButtonsVisibility();

    void SetButtons();

    IMainFrm MainFrm { get; set; }

    // Replaces the call of hostFrmPm.Init() , which retains the name, but loses the 
    // logging at FrmHostPM - ALSO introducing IDataStoreProject interface to the HostContainer
    void InitProject();

    // Get info about enabling WBS in project election
    bool RebarEnableWBSItem { get; }
    // Get info about message asking WBS in project election
    string RebarSelectWBSMsg { get; }
    // Get info about the label of the WBS item of the rebar element upon its creation
    string RebarElmntWBSCaption { get; }
    /// <summary>
    /// Id of the WBS item that a new rebar element gets, paired with RebarElmntWBSCaption.
    /// </summary>
    Guid RebarElmntNewWBSId { get; }

    /// <summary>
    /// Panels of the project shown in the main form.
    /// </summary>
    ProjectPanel Panels { get; }

    void DeleteTempPath();

    void SetEventHandlers();

    // Imports from ACE accounts the WBS catalog, and applies a filter to it, and for the tree none is applied.
    // For all new nodes inserted, we add the filter using PropertyChanged.
    // In case categories have been changed in Costing, we need to clear the categories from 
    // all sheets where we inserted the Cost feature. In case of drawings, we clear the import flag
    // to force re-import from AutoCAD, and clear the Measurements table to reload coordinates for Cost calculation
    // In case of models, no additional action is required as coords have been kept
    void ImportUpdateWBS(bool isImport);

    /// <summary>
    /// Returns whether the application may continue after a failed login.
    /// </summary>
    bool HandleIllegalLogin();

    void InitLibrary();

    /// <summary>
    /// Returns the icon to use for the form, which may differ from the one passed in.
    /// </summary>
    Icon SetBackgroundAndIcon(PictureEdit backgroundImage, Icon icon);

    /// <summary>
    /// Builds the window caption from the project name.
    /// </summary>
    string PrepareFormCaption(string ProjectName);

    void SetDocsContainerPageFocus(XtraTabPage pg, bool isActive);
    IMainFrmSpecialOperations MainFrmSpecialOperations { get; set; }

    void SetCurrentModule(string mdl);

    void PrepareButtons(object sender, BarManager bm);
    /// <summary>
    /// Pair of DoOnDeactivate, called when the main form gains focus.
    /// </summary>
    void DoOnActivate();
    void DoOnDeactivate();
  }

  // Specialized operations in support of the main form - created per module, eg ConstructionOperations in Activa
  public interface IMainFrmSpecialOperations {
    // Handles the creation of projects from models of Tato2020 OR activa2020.
    // If no activa master is set we start only Constructions
    void OnCreate();

    // Handles the closing of the application from the context menu and
    // similarly to the close buttons of the host frm and main frm
    void ExitApp();

    //  We open the drawing docked both in Activa&Activa2020, Tato2020
    void OnClientDocked(string message);

    // only for Activa2020
    void HostFrmSizeChanged(string message);
  }
}
