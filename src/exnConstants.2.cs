using VectorDraw.Professional.vdObjects;
namespace valleNia
{
    /// <summary>
    /// Starts at 1, so 0 stands for no callback type.
    /// </summary>
    public enum MsrmntCallbackType
    {
        mctUpdateMsrmntChildren = 1, mctLoad = 2, mctNew = 3
    }

    //CustmProps of 2dMsmrnt
    public enum MsrmntXPropsEnum
    {
        /// <summary>
        /// These numbers are kept inside figures' custom properties, so an existing value must
        /// never be renumbered.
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

        /// <summary>
        /// New properties take the next free number, which is 37 now.
        /// </summary>
        FigIsTemp =36
    }
}
