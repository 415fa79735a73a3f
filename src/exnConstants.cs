/*
 * Declares shared enums for special layers, calculation modes, figure relationships, template
 * colors, scale specification items, directions, line positions, measurement operation modes,
 * sheet-opening results, callback types and custom property keys. Where values are set explicitly,
 * later unassigned members count up from the last assigned value.
 */
namespace valleNia
{
    /// <summary>
    /// SpecialLayers. Do not store as pref. 
    /// </summary>
    public enum SpecialLayers
    {
        Auxiliary,//without to be geometrically affected (zoomed)
        XRefs,
        SpecialBlocks,
        Regions,
        MeasuredRegions,
        Scale,
        Notes,
        Legends,
        RebarTables,
        Grid,
        MsrmntInfo,
        Temp_CB0D4185_AD5E_45AE_95BE_701C36E7D56B,
    }

    public enum MsrmntsCalcMode
    {
        mcmAll, mcm2d, mcmRebars
    }

    public enum RelationshipType
    {
        rtMasterFig,
        rtDependantFig
    }

    public enum RelationshipDataCode
    {
        rdcPolylineVertexNo,
        rdcVisible,
        rdcRotation
    }

    /// <summary>
    /// DefineColor in ITemplateParams takes these ids for its pen and fill colors. clrNone is -1,
    /// so clrByLayer holds the default value 0.
    /// </summary>
    public enum TemplateColors
    {
        clrNone = -1,
        clrByLayer = 0,
        clrMeasurements = 1,
        clrThumbnailFigures = 2,
        clrAreaSegmentsColor = 3,
        clrDimensionsColor = 4,
        clrThumbnailBackgroundFigures = 5,
        clrThumbnailBackgroundFill = 6,
    }

    public enum ScaleSpecItems
    {
        /// <summary>
        /// The values continue upward after XDimStartXCoord = 1: XDimEndXCoord is 2, XDimYCoord is
        /// 3 and XDimLen is 4. The explicit 5 matches the next value anyway, GlobalScale lands on
        /// 9, and after dimLen = 10 the members dimStartX through dimEndY run from 11 to 14.
        /// </summary>
        XDimStartXCoord = 1,
        XDimEndXCoord,
        XDimYCoord,
        XDimLen,
        YDimStartYCoord = 5,
        YDimEndYCoord,
        YDimXCoord,
        YDimLen,
        GlobalScale,
        dimLen = 10,
        dimStartX,
        dimStartY,
        dimEndX,
        dimEndY

    }

    public enum ScaleDir
    {
        /// <summary>
        /// XDir is 1, YDir is 2 and XYDir is 3, so the default value 0 matches none of them.
        /// </summary>
        XDir = 1,
        YDir,
        XYDir
    }

    public enum LinePos
    {
        /// <summary>
        /// lpLeft is 1, lpRight is 2 and lpMiddle is 3, so 0 names no position.
        /// </summary>
        lpLeft = 1, lpRight, lpMiddle
    }

    public enum MeasurementOpMode
    {
        momNewMeasurement, monContinueMeasurement, momEditMeasurement, momDeleteMeasurement
    }

    public enum OpeningSheetResult
    {
        /// <summary>
        /// The values run from 1 to 4, so an unassigned OpeningSheetResult holds 0, which matches
        /// no member.
        /// </summary>
        osrNotOpened = 1, osrOpened, osrMadeCurrent, osrIsCurrent       
    }
}
namespace valleNia
{
    public enum MsrmntCallbackType
    {
        /// <summary>
        /// The values start at 1, so the default value 0 names no callback type.
        /// </summary>
        mctUpdateMsrmntChildren = 1, mctLoad = 2, mctNew = 3
    }

    //CustmProps of 2dMsmrnt
    public enum MsrmntXPropsEnum
    {
        /// <summary>
        /// Every member has an explicit, distinct value from 0 to 36, grouped by the section
        /// comments below. None is the default value 0.
        /// </summary>
        None = 0,
        //MsrmntProps
        MSRMNTGID = 1,
        MSRMNTValue = 2,
        MSRMNTBlock4Count = 3,
        MSRMNTBlock4CountSize = 4,
        MSRMNTLineMode = 5,
        MSRMNTLineWidth = 6,
        MSRMNTLinePosition = 7,
        MSRMNTLineColorTransparency = 8,

        //FigMArkProps
        FigType = 9,
        FigMINo = 10,
        FigData = 11,
        FigCloned = 12,
        FigExprR = 13,
        FigExprL = 14,
        FigExprA = 15,

        //AssociatedMarks
        amMainPl = 16,
        amAuxFigType = 17,
        amAuxFigOffset=18,
        amAuxFigs=19,

        //FigLabelPropsHandles
        FigLabelsHandles = 20,
        FigLabelsIds = 21,
        FigLabel = 22,
        FigLabelsCntr=23,

        //FigLabelProps
        LabelFigHandle=24,
        LabelFigId = 25,
        LabelType=26,
        LabelFigureSegment = 27,
        LabelCaption=28,
        LabelValue=29,
        LabelFigCntr=30,
        LabelSideCntr=31,

        //MainFigHandle
        MainFigHandleId=32,
        MainFigId=33,
        
        //CounterFigure
        lrFigCounter=34,
        lrFigId=35,

        FigIsTemp =36
    }
}
