/*
 * Declares the properties of one drawing as used by the drawings manager and editors: storage flag
 * and GID, XRef and original paths, titles, origin, scale specification, units and decimals,
 * rotation, display flags and background colour, plus the attached vdDocument. Several scale
 * members take a vdDocument argument. CopyFrom, GetPropsChanges and Save give an edit form a way
 * to copy, compare and persist one set of properties.
 */
using System.Collections.Generic;
using System.Linq;
using ILVSLib;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdObjects;

namespace valleNia
{
    public interface IDrawingProperties
    {
        bool DrngInDB { get; set; }
        string DrawingGID { get; set; }
        string XRefsPath { get; set; }
        string OriginalPath { get; set; }
        string Title { get; set; }
        string GetScaleSpec(vdDocument doc);
        double OriginX { get; set; }
        double OriginY { get; set; }
        double OriginZ { get; set; }

        string ScaleSpec { get; set; }
        string Scales { get; }
        bool ScaleSpecItemExists(ScaleSpecItems item);
        int UnitsType { get; set; }
        string Unit { get; set; }
        string UnitView { get; set; }
        short DecimalsNo { get; set; }
        short ScaleDecimalsNo { get; set; }

        double RotationAngle { get; set; }
        bool ShowOrigin { get; set; }
        bool ShowScale { get; set; }

        System.Drawing.Color BackgroundColor { get; set; }

        double ScaleX(vdDocument doc);
        double ScaleY(vdDocument doc);

        /// <summary>
        /// The bool result together with the ref argument lets an implementation report whether a
        /// global scale was obtained while handing the value back through scale.
        /// </summary>
        bool GetGlobalScale(vdDocument doc, ref double scale);

        // Drawings Manager and Editors
        string SheetTitle { get; set; }

        vdDocument DrawingDoc { get; set; }
        DrawingNotificationCode GetPropsChanges(IDrawingProperties source);
        int PropsAreSet { get; set; }
        void Save(IProjectDomainExt proj);
        /// <summary>
        /// For use at drawings edit form
        /// Copies from source all properties and top favorites data storage references if any
        /// </summary>
        /// <param name="source"></param>
        void CopyFrom(IDrawingProperties source);
        Dictionary<string, double> GetDrawingScale(vdDocument doc);

        /// <summary>
        /// code = "unit to mm"
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        string GlobalScale(string code);
    }
}
