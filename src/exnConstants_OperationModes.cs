/*
 * Declares the enums for user-interface specs, docking panels and mediator actions. The mediator
 * actions are grouped in blocks of hundreds, and each block counts up from its explicit starting
 * value.
 */
namespace valleNia
{
    public enum ProjectUISpec
    {
        /// <summary>
        /// uiNone through uiCxn run from 0 to 4, then uiBzprc is set to 8 and uiPrjv follows as 9.
        /// </summary>
        uiNone = 0, uiExn = 1, uiAmp, uiAce, uiCxn, uiBzprc = 8, uiPrjv
    }

    public enum ProjectPanel
    {
        /// <summary>
        /// Every value except dpNone is a distinct power of two, so panels can be combined bitwise;
        /// for example, dpMsrmnts | dpRebars is 5.
        /// </summary>
        dpNone = 0,
        dpMsrmnts = 1,
        dpWBS = 2,
        dpRebars = 4,
        dpMuMWBS = 8,
        dpIfcMsrmnts = 16,
        dpIfcWbsMsrmnts = 32,
        dpIfcModelTree = 64,
        dpIfcModelMsrmnts = 128
    }

    public enum ProjMdtrActions
    {
        maMbCalc,
        maMbGetMsrmnt,
        /// <summary>
        /// This block counts up from 100 to ma2dCreateProjectModule at 112, while maMbCalc and
        /// maMbGetMsrmnt above take 0 and 1.
        /// </summary>
        ma2dCalc = 100,
        ma2dMsrmntAnalysis,
        ma2dMsrmntWPsTbl,
        ma2dMsrmntsTbl,
        ma2dWBSMsrmntsTree,
        ma2dSheetsMsrmntsTree,
        ma2dClearTable,
        ma2dUpdateDescr,
        ma2dPasteMsrmnts,
        ma2dCreateMsrmnt,
        ma2dGetHyperlink,
        ma2dStoreHyperlink,
        ma2dCreateProjectModule,
        /// <summary>
        /// The rebar actions run from 200 to maRBCreateProjectModule at 205.
        /// </summary>
        maRbsCalc = 200,
        maRbSheetsMsrmntsTree,
        maRbMsrmntsTbl,
        maRbUpdateDescr,
        maRbCreateMsrmnt,
        maRBCreateProjectModule,
        maWBSSel = 300,
        maWBSGetHyperlink,
        maWBSStoreHyperlink,
        maPrjAvailableModules = 400,
        maDrngPropertiesLoad = 500,
        maDrngSetOverlay,
        maDrngRotate,
        maEditDrawingsTreeAction,
        maProjUIAction = 600,
        maMbUIOpenSheet = 700,
        maMbUIDrngsAuxFrm,
        ma2dUICreateOperationMode = 800,
        ma2dUICreateMsrmntsTreeCtrl,
        ma2dUICreateWBSMsrmntsTreeCtrl,
        ma2dUICreateWBSMuMMsrmntsTreeCtrl,
        maRbUICreateOperationMode = 900,
        maRbUICreateMsrmntsTreeCtrl,
        /// <summary>
        /// The actions from maIfcUIOpenModel to maIfcUIGetMsrmntVisibleCheckedNodes take the values
        /// 1000 through 1006.
        /// </summary>
        maIfcUIOpenModel = 1000,
        maIfcUICreateMsrmntsGridCtrl,
        maIfcUICreateWBSTreeCtrl,
        maIfcUICreateMsrmntTreeCtrl,
        maIfcUICloseModel,
        maIfcUIGetMsrmntVisibleNodes,
        maIfcUIGetMsrmntVisibleCheckedNodes,
        maIfcModelTree = 1100,
        maIfcWBSMsrmntsTree,
        maIfcDrngsMsrmntsTree,
        maIfcBuildModel,
        maIfcModelMsrmnts,
        maIfcClearModel,
        maIfcCreateProjectModule,
        maIfcCopyMsrmnts,
        maProjExpWbsMsrmnts = 1200,
    }
}
