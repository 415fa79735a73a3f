// Stand-in for the VectorDraw CAD engine (constants, generic arrays, imported namespaces): plain working replacement, written from src/'s callers.
using System;
using System.Collections.Generic;

namespace VectorDraw.Professional.Constants
{
    public enum VdConstPlineFlag { PlFlagOPEN = 0, PlFlagCLOSE = 1 }
    public enum VdConstFill { VdFillModeNone = 0, VdFillModeSolid = 1, VdFillModePattern = 2, VdFillModeHatchBlock = 3, VdFillModeSolidFrame = 4 }
    public enum VdConstInters { VdIntExtendBoth = 0, VdIntExtendThis = 1, VdIntExtendArg = 2, VdIntOnBothOperands = 3 }
    public enum VdConstLineWeight
    {
        LW_BYLAYER = -1, LW_BYBLOCK = -2, LW_DEFAULT = -3, IgnoreWeight = -4, LW_0 = 0, LW_5 = 5, LW_9 = 9, LW_13 = 13, LW_15 = 15,
        LW_18 = 18, LW_20 = 20, LW_25 = 25, LW_30 = 30, LW_35 = 35, LW_40 = 40, LW_50 = 50, LW_53 = 53, LW_060 = 60, LW_070 = 70,
        LW_080 = 80, LW_090 = 90, LW_100 = 100, LW_106 = 106, LW_120 = 120, LW_140 = 140, LW_158 = 158, LW_200 = 200, LW_211 = 211
    }
    public enum VdConstDimType { dimAligned = 0, dimRotated = 1, dimAngular = 2, dimDiameter = 3, dimRadial = 4, dimOrdinate = 5 }
    public enum VdConstVerJust { VdTextVerBaseLine = 0, VdTextVerBottom = 1, VdTextVerCen = 2, VdTextVerTop = 3 }
    public enum VdConstHorJust { VdTextHorLeft = 0, VdTextHorCenter = 1, VdTextHorRight = 2 }
    [Flags]
    public enum VdConstImg { IMG_NONE = 0, IMG_SHOW = 1, IMG_SHOW_NOTALIGNED = 2, IMG_CLIP = 4, IMG_TRANSPARENT = 8, IMG_INVERTDATA = 16 }
}

namespace VectorDraw.Generics
{
    public partial class vdArray<T> : List<T>
    {
        public vdArray() { }
        public void AddItem(T item) { Add(item); }
    }

    public partial class Int32Array : List<int>
    {
        public Int32Array() { }
        public void AddItem(int i) { Add(i); }
    }

    public partial class DoubleArray : List<double>
    {
    }
}
