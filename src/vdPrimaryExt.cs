using System;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdObjects;
using ILVSLib;
using VectorDraw.Generics;
using VectorDraw.Serialize;
using ILStandardLIB;
using System.Windows.Forms;

namespace valleNia
{
    public static class vdPrimaryExt
    {
        /// <summary>
        /// Returns the "AlcId" extended property as a Guid. When it is absent or empty, a new Guid
        /// is stored and returned only if createIfNoFound is set; otherwise Guid.Empty comes back.
        /// </summary>
        public static Guid alcId(this vdPrimary prm, bool createIfNoFound= false)
        {
            string sr = prm.GetXPropStr("AlcId");
            // GetXPropStr gives an empty string for a missing, null-valued or deleted property, so
            // all three cases take this branch.
            if (sr == "")
                if (createIfNoFound)
                {
                    // The new id is written back on the object, so later calls return the same
                    // value.
                    Guid newId = Guid.NewGuid();
                    prm.SetXProp("AlcId", newId);
                    return newId;
                }
                else
                    return Guid.Empty;
            else
                return new Guid(sr);
        }

        public static string exnLabel(this vdPrimary prm)
        {
            return prm.GetXPropStr("EXN_LABEL");
        }

        /// <summary>
        /// Copia en un objeto destino las propiedades extendidas del objeto
        /// origen indicado por argumento 
        /// </summary>
        /// <param name="Source">El objeto vdPrimary fuente</param>
        /// <param name="Destination">El objeto vdPrimary destino.</param>
        public static void CopyXProps(this vdPrimary Destination, vdPrimary Source, bool valuesAsStrings = false)
        {
            // Properties whose value is null are skipped, so a value already on the destination is
            // never cleared. With valuesAsStrings, each value is stored through ToString().
            foreach (vdXProperty xprop in Source.XProperties)
                if (xprop.PropValue != null)
                    Destination.UpdateXProp(xprop.Name, valuesAsStrings ? xprop.PropValue.ToString() : xprop.PropValue);
        }

        /// <summary>
        /// Creates the property when it is absent. Unlike UpdateXProp, it always overwrites the
        /// value, even with null.
        /// </summary>
        public static vdXProperty SetXProp(this vdPrimary pm, string XPropName, object XPropValue)
        {
            vdXProperty xp = pm.XProperties.FindName(XPropName);
            if (xp == null)
            {
                xp = new vdXProperty();
                xp.Name = XPropName;
                pm.XProperties.AddItem(xp);
            }
            xp.PropValue = XPropValue;
            // A property marked deleted is live again once it is set.
            xp.Deleted = false;
            return xp;
        }
        /// <summary>
        /// Devuelve el valor de la variable extendida indicada por argumento 
        /// con el formato de datos que corresponda.
        /// </summary>
        /// <param name="XPropName">Nombre de la variable extendida</param>
        /// <returns></returns>
        public static string GetXPropStr(this vdPrimary pm, string XPropName)
        {
            vdXProperty xp = pm.XProperties.FindName(XPropName);
            // A property marked Deleted reads as empty here, although XPropVal below still returns
            // its value.
            if (xp == null || xp.PropValue == null || xp.Deleted)
                return string.Empty;
            return xp.PropValue.ToString();
        }
        /// <summary>
        /// Elimina la variable extendida indicada, si existe
        /// </summary>
        /// <param name="XPropName"></param>
        public static void DeleteXProp(this vdPrimary pm, string XPropName)
        {
            vdXProperty xp = pm.XProperties.FindName(XPropName);
            if (xp != null)
                pm.XProperties.RemoveItem(xp);
        }
        /// <summary>
        /// Indica el valor de la variable extendida que se pasa por parámetro
        /// </summary>
        /// <param name="XPropName">Nombre de la variable extendida</param>
        /// <returns></returns>
        public static object XPropVal(this vdPrimary aObj, string XPropName)
        {
            vdXProperty pProp = aObj.XProperties.FindName(XPropName);
            if (pProp == null)
                return null;
            return pProp.PropValue;
        }
        /// <summary>
        /// Indica el valor de la variable extendida que se pasa por parámetro en formato de texto
        /// </summary>
        /// <param name="XPropName">Nombre de la variable extendida</param>
        /// <returns></returns>
        public static string XPropValStr(this vdPrimary aObj, string XPropName)
        {
            // A null object yields an empty string instead of throwing.
            if (aObj == null)
                return "";
            object xpVal = aObj.XPropVal(XPropName);
            if (xpVal == null)
                return "";
            else
                return xpVal.ToString();
        }
        /// <summary>
        /// Actualiza el valor de la variable extendida pasada por parámetro
        /// </summary>
        /// <param name="XPropName">Nombre de la variable extendida</param>
        /// <param name="aVal">Valor a actualizar</param>
        /// <returns></returns>
        public static vdXProperty UpdateXProp(this vdPrimary aObj, string XPropName, object aVal)
        {
            // A new property is added even when aVal is null, and then it keeps a null value.
            vdXProperty pProp = aObj.XProperties.FindName(XPropName);
            if (pProp == null)
            {
                pProp = new vdXProperty();
                pProp.Name = XPropName;
                aObj.XProperties.AddItem(pProp);
            }
            // A null aVal leaves an existing value unchanged.
            if (aVal != null)
                pProp.PropValue = aVal;
            return pProp;
        }


        /// <summary>
        /// Una primitiva en formato elemento del CAD contable es una figura.
        ///  Se le asigna un identificador único, en fª de la capa y primitiva de 
        /// Ej: layer = pr_vp_fracturas_perm_o, primitiva = ilines34
        /// id = 23
        /// </summary>
        public static ulong LrFigId(this vdPrimary pm)
        {
            // A stored id of zero counts as not yet assigned.
            ulong figId = MsrmntXProps.GetMsrmntXPropLong(pm, MsrmntXPropsEnum.lrFigId);

            // Only figures with a layer get an id. Any other object keeps returning zero, and the
            // call is tried again each time.
            if (figId == 0 && pm is vdFigure)
                if ((pm as vdFigure).Layer != null)
                {
                    // The layer hands out the next id, and it is stored so that repeat calls give
                    // the same number.
                    figId = (pm as vdFigure).Layer.GetNextLrId();
                    MsrmntXProps.SetMsrmntXProp(pm, MsrmntXPropsEnum.lrFigId, figId);
                }
            return figId;
           
        }
    }
}
