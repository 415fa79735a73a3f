using System;
using System.Drawing;
using System.CodeDom.Compiler;
using Microsoft.CSharp;

namespace valleNia
{
    // ENUMS  FIGURES********************************************************************************
    /// <summary>
    /// Basic Figures Enum
    /// </summary>
    public enum FigureTypes 
    {
        /// <summary>
        /// These start at 1, so 0 is not a valid figure type.
        /// </summary>
        triangle = 1,
        trapezium = 2,
        chord = 3,
        parallelogram = 4,
        rectangle = 5,
        circle = 6,
        ellipse = 7        
    };
    /// <summary>
    /// Cell Types Enum
    /// </summary>
    public enum CellType
    {
        ctNone,
        ctText,
        ctExpression,
        ctNumber,
        ctFormula,
        ctSum,
        ctImage
    };

    public enum HorizontalAlignmentConstants
    {
        Left = 0,
        Right = 1,
        Center = 2,
        Table = 3
    }
    public enum DrawingType
    {
        dtNone,
        dtImage,
        dtVector,
        dtPdfImage,
        dtPdfVector,
        dtDwfVector,
        dtDwfImage,
        dtIfc
    };
    public enum DrawingFilesTypes
    {
        None,
        Image,
        PDF,
        Vector
    }

    /// <summary>
    /// How a sheet was opened for work; stored by name in the sheet's XProperties.
    /// </summary>
    public enum DrawingOperationMode
    {
        Extraction
    }

    /// <summary>
    /// What changed between two sets of drawing properties.
    /// </summary>
    public enum DrawingNotificationCode
    {
        None
    }

    /// <summary>
    /// Kinds of figure detail (labels) kept with a figure; Undefined stands for any kind.
    /// </summary>
    public enum FigDtlType
    {
        Undefined = 0,
        amFigData
    }

    /// <summary>
    /// The figure type kept in a figure's FigType XProperty.
    /// </summary>
    public enum FigType
    {
        Undefined = 0,
        Filled = 1
    }

    /// <summary>
    /// Line modes of a measurement (IMsrmntBase.MSRMNTLineMode is an int).
    /// </summary>
    public static class LineMode
    {
        public const int PredefinedFixed = 1;
    }

    public enum ProjectViewNotificationCode
    {
        RefreshLocked,
        ProjectLevelEnter
    }
}
