/*
 * A polyline figure that carries a PropObject and offers CmdPolyline, which asks the user for a
 * polyline, rebuilds it as a vdcoPolyline in world coordinates, adds it to the active layout and
 * draws it.
 */
using System;

using VectorDraw.Actions;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.Constants;
using VectorDraw.Render;
using VectorDraw.Geometry;
using VectorDraw.Serialize;
using VectorDraw.Generics;
using VectorDraw.Professional.vdObjects;

namespace valleNia
{
    public class vdcoPolyline : vdPolyline, IvdProxyFigure, coUtils.IcovdObject
    {
        public vdcoPolyline()
        {
            PropObject = null;
        }

        public vdcoPolyline(Object po)
        {
            PropObject = po;
        }

        public object PropObject
        {
            get;
            set;
        }

        public static vdcoPolyline CmdPolyline(vdDocument document, object dobj)
        {
            var UsrPL = document.CommandAction.getUserPolyline();
            // Nothing is created when getUserPolyline returns null.
            if (UsrPL == null) return null;

            var newPl = new vdcoPolyline(dobj);
            
            // Undo recording is off while the new figure is set up and is restored before the
            // figure is added to the layout.
            document.UndoHistory.PushEnable(false);

            newPl.SetUnRegisterDocument(document);
            newPl.InitializeProperties();
            newPl.setDocumentDefaults();
            newPl.VertexList = new Vertexes(UsrPL.VertexList);
            // The copied vertices are converted from user to world coordinates.
            newPl.Transformby(document.User2WorldMatrix);
            
            document.UndoHistory.PopEnable();
            document.ActionLayout.Entities.AddItem(newPl);
            document.ActionDrawFigure(newPl);

            return newPl;
        }


    }
}
