/*
 * Extension methods on entity collections that trim entities to a rectangle, look up an entity by
 * an extended property, and add text copies of attribute definitions to the active layout.
 */
using System.Collections.Generic;
using ILVSLib;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;

namespace valleNia
{
    public static class vdEntitiesExt
    {

        /// <summary>
        /// Each entity is registered with the collection's document, given defaults, given the
        /// original figure's layer when one is passed, and added to the model's entities. It is
        /// marked deleted when DoTrim2 returns false.
        /// </summary>
        public static void TrimEntitiesFromExplode2(this vdEntities ents,  vdRect rect,   vdFigure OriginalFigure)
        {
            foreach (vdFigure nt in ents)
            {
                nt.SetUnRegisterDocument(ents.Document);

                nt.setDocumentDefaults();

                if (OriginalFigure != null)
                    nt.Layer = OriginalFigure.Layer;

                ents.Document.Model.Entities.AddItem(nt);
                if (!nt.DoTrim2(rect))
                    nt.Deleted = true;

            }
        }

       
        /// <summary>
        /// DoTrim2's result is ignored here, so no entity is added elsewhere or marked deleted.
        /// </summary>
        public static void TrimEntities(this vdEntities ents, vdRect rect)
        {
            foreach(vdFigure nt in ents )
                nt.DoTrim2(rect);

        }

        /// <summary>
        /// Deleted entities are skipped, and the first match in enumeration order is returned. The
        /// result is null when nothing matches.
        /// </summary>
        public static vdFigure GetEntityOnXProp( this vdEntities ents, string XPropName, string XPropValue)
        {
            foreach (vdFigure nt in ents)
            {
                if (!nt.Deleted)
                    if (ilLIB.IsEqual(XPropValue, nt.GetXPropStr(XPropName)))
                        return nt;
            }
            return null; 
        }

        public static void ConvertAttributes(this vdEntities ents)
        {
            List<vdAttribDef> attribs = new List<vdAttribDef>();
            foreach (vdFigure fig in ents)
                if (fig is vdAttribDef)
                    attribs.Add(fig as vdAttribDef);

            // Each attribute definition gets a new text entity that takes its properties. The
            // definition itself is left in place.
            foreach (var at in attribs)
            {
                vdText text = new vdText();
                text.SetUnRegisterDocument(at.Document);
                text.setDocumentDefaults();

                text.MatchProperties(at, at.Document);

                at.Document.ActiveLayOut.Entities.Add(text);


            }


        }

    }
}
