/*
 * Two enumerations give symbolic names for bar manager commands. BarMngrCateg lists the states
 * that decide whether a command may be enabled, from commands needing no state to those needing an
 * open project, a focused sheet or measurement node, an open sheet or a logged-in user.
 * BarMngrItem names the bar items that forms and pages load at run time. Neither enum sets
 * explicit values, so each member's value is its position counted from 0. They are plain enums
 * with consecutive integer values, not bit flags, so their members are not combined bitwise.
 */
using System.Windows.Forms;

using VectorDraw.Platform;

using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking2010;

using VectorDraw.Professional.ActionUtilities;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

using ILVSLib;

namespace valleNia
{
    /// <summary>
    /// 
    /// Bar Manager Group Categories determine if a command should be or not enabled in 
    /// the following contexts. Application's documents and forms need to be in specific states: 
    /// document open(focused), user authentication, focused object type etc
    /// 
    /// </summary>
    public enum BarMngrCateg
    {
        /// <summary>
        /// EnableAlways is 0, so a BarMngrCateg field left unset defaults to it.
        /// </summary>
        EnableAlways,
        ProjectIsOpen,    
        FocusedNodeIsSheet,
        FocusedNodeIsMeasurement,
        SheetIsOpen,
        UserLogged        
    }

    /// <summary>
    /// BarMngrItem Enumeration: Used to give symbolic names to the bar manager items that are
    /// loaded dynamically in various forms and pages.
    /// </summary> 
    public enum BarMngrItem
    {
        /// <summary>
        /// bbiNone is 0 and therefore the default BarMngrItem; bbiTerminateJob is 1 and the rest
        /// follow in declaration order, so inserting, removing or reordering a member renumbers
        /// every member after it.
        /// </summary>
        bbiNone,
        bbiTerminateJob,

        /// <summary>
        /// Blank lines and section comments only group the members for reading; they have no effect
        /// on the values.
        /// </summary>
        bbiUndo,        
        bbiDrawingArc,
        bbiShowAllLayers,

        //// MEASUREMENTS COMMANDS ////
        bbiNew__NonDrawingMeasurement,
        bbiMeasurementItem__WPNew,
        bbiExportA__WBS,
        bbiExportWPs,
        bbiWPMeasurementsTable,

        bbiEdit2__Measurement,
        bbiSubMeasurements,

        bbiDuplicateMeasurement,
        bbiDeleteX__Measurement,
        bbiAdd__ContinuePositive,
        bbiSubtract__ContinueNegative,

        bbiAdd__Measurement,

        bbiCheckAll,
        bbiUnCheckAll,
        bbiCopy__Visible,
        bbiPaste__Measurements,
        bbiPaste__MeasurementsDefinitions,
        bbiCalculate__WBS,
        bbiSumVisibleMeasurements__WBS,
        bbiExpand__Tree,
        bbiCollapse__Tree,

        bbiAssignMeasurementToItems,
        
        bbiEditHyperlink,
        bbiHyperlink,
        
        bbiCopySelectedMsrmnts,
        bbiMoveSelectedMsrmnts,
        bbiEditSelectedMsrmnts,
        bbiMsrmnt2dSplitLinear,

        bbiFolderDrawing,

        bbiEdit__DrawingProperties,

        bbiOpenDocument__Sheet,
        bbiExportA__Measurements,
        bbiCalculate__Drawings,
        bbiSumVisibleMeasurements__Drawings,

        //// REBARS COMMANDS ////
        bbiXLS__WBSRebars,
        bbiAddRebar,
        bbiMeasureBar,
        bbiSelectBar,

        bbiShapeFromLibrary,
        bbiSubStrcrlElmnt,
        bbiAddStrctrlElmnt,

        bbiMoveUp,
        bbiMoveDown,
        bbiRebuildCodes,

        bbiTest,

        bbiZoom__OnMsrmnt,

        bbiOpenDocument__IfcModel,

        bbiAddMsrmnt2dTableSpec,
        bbiAddRebarTableSpec,
        bbiRebarTablesSpec,
        bbiMsrmnt2dTablesSpec,
        
        bbiNewProject,
        bbiOpenProject,
        bbiDeleteX__Project,

        bbiImport__Project,
        bbiImport__MuMWBS,
        bbiRefresh__MuMWBS,

        bbiWBSEdit__MuM,

        bbiExit,
        bbiLIBMeasurements,
        bbiLIBMeasurementsParams,

        bbiProjectMeasurementParameters,
                
        bbiSpecifyDB,

        bbiUsers,
        bbiUserEdit,

        bbiExport__Project,
        bbiAbout,
        bbiEdit__ProjectInfo,

        bbiSelectLanguage,
        bbiWBSEdit,

        bbiTreeview__MuMWBS,

        bbiUserGroups,
        bbiHelp__HelpAbout,
        bbiManual,
        bbiLibShapes,
        bbiRebarSizes,
        bbiRebarData,
        bbiTablesSpec,
        bbiCalculate,
        bbiCalculate__Modules,

        bbiProjects__mum,
        bbiNewProject__mum,
        bbiOpenProject__mum,
        bbiRefresh__Project,

        bbiRecalc2d,
        bbiRecalcRebars,

        bbiAppearance,

        bbiFolderDrawing__DrawingsManagement,
        bbiModule__Select,
        bbiModuleText,

        bbiQtoElearning,
        bbiQtoDownload,

        
        /// <summary>
        /// C# allows the trailing comma after the last member, and it changes no value.
        /// </summary>
        bbiWbsXls__ExportWBS,
        
    }
}
