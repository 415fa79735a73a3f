using System;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using ILVSLib;

namespace valleNia
{
    /// <summary>
    /// The measurement properties of a figure or layer, kept in its XProperties under the name of the
    /// MsrmntXPropsEnum member, so literal reads of the same names elsewhere see the same values.
    /// </summary>
    public static class MsrmntXProps
    {
        public static string GetMsrmntXPropStr(this vdPrimary pm, MsrmntXPropsEnum prop)
        {
            return pm.GetXPropStr(prop.ToString());
        }

        public static int GetMsrmntXPropInt(this vdPrimary pm, MsrmntXPropsEnum prop)
        {
            return (int)ilLIB.s2d(pm.GetMsrmntXPropStr(prop));
        }

        public static ulong GetMsrmntXPropLong(this vdPrimary pm, MsrmntXPropsEnum prop)
        {
            ulong value;
            return ulong.TryParse(pm.GetMsrmntXPropStr(prop), out value) ? value : 0;
        }

        public static double GetMsrmntXPropDouble(this vdPrimary pm, MsrmntXPropsEnum prop)
        {
            return ilLIB.s2d(pm.GetMsrmntXPropStr(prop));
        }

        public static void SetMsrmntXProp(this vdPrimary pm, MsrmntXPropsEnum prop, object value)
        {
            pm.SetXProp(prop.ToString(), value);
        }

        public static void DeleteMsrmntXProp(this vdPrimary pm, MsrmntXPropsEnum prop)
        {
            pm.DeleteXProp(prop.ToString());
        }

        /// <summary>
        /// The figure type (FigType enum) kept with the figure; 0 when none is set.
        /// </summary>
        public static int FigType(this vdFigure fig)
        {
            return fig.GetMsrmntXPropInt(MsrmntXPropsEnum.FigType);
        }
    }
}
