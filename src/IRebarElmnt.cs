/*
 * Declares a rebar element that pairs a set of MRE-prefixed record fields with VectorDraw figures.
 * It exposes measurement parameters and formulae, a shape through GetShape, and an image both as
 * raw bytes and as a System.Drawing Image. The element can be loaded by Guid, added under an
 * IMsrmntRebars measurement, saved, and recalculated.
 */
using System;
using System.Collections.Generic;
using VectorDraw.Professional.vdPrimaries;
using ILVSLib;
using System.Drawing;
using VectorDraw.Professional.vdFigures;

namespace valleNia
{

    public interface IRebarElmnt
    {
        List<IMsrmntParam> ShpInMsrmntParams { get; set; }
        List<IMsrmntFormula> ShpInMsrmntFormulae { get; set; }

        bool Modified { get; }
        bool Enabled { get; }

        #region Database Fields
       
        /// <summary>
        /// MREProjId, MREMsrmntId and MREObjPos are read-only here, while every other MRE field in
        /// this region has a setter.
        /// </summary>
        Guid MREProjId { get; }
        Guid MREMsrmntId { get; }
        Guid MREId { get; set; }
        int MREObjPos { get; }
        Guid MRERebarTypeId { get; set; }
        string MRECode { get; set; }
        double MRELength { get; set; }
        string MRELengthAnalysis { get; set; }
        int MREVisibilityMode { get; set; }
        string MREDescr { get; set; }
        string MRERebarSizeCode { get; set; }
        double MRERebarSizeWeight { get; set; }
        double MRESpacing { get; set; }
        double MREAllctnLen { get; set; }
        int MREBarsNo { get; set; }
        double MRETotalLen { get; set; }
        string MREMarkingFig { get; set; }
        double MREMarkingFigSize { get; set; }
        int MREElmntsNo { get; set; }
        double MREWeight { get; set; }
        int MRETotalBarsNo { get; set; }

        Guid MRELibShapeId { get; set; }
        Guid MRETblLibShapeId { get; set; }
        Guid MREWBSId { get; set; }
        int MRERotation { get; set; }                    
        /// <summary>
        /// This holds the image as bytes, whereas ShpImage below exposes it read-only as an Image.
        /// </summary>
        byte[] MREShpImage { get; set; }

        #endregion        

        IMsrmntRebars Msrmnt { get; set; }

        int DecimalsNo { get; }

        Image ShpImage { get; }

        IProjectDomainExt Proj { get; }

        /// <summary>
        /// Modified has no setter, so SetModified is the only member here that changes it.
        /// </summary>
        void SetModified(bool isModified);
        IShape GetShape();
        void Load(Guid reId);
        Guid Add(IMsrmntRebars msrmnt);        
        /// <summary>
        /// createActionIfNull defaults to true, so callers may leave it out when they pass an
        /// action.
        /// </summary>
        bool Save(bool saveMsrmnt, IAction action, bool createActionIfNull=true);

        void SetRotation(vdFigure fig);
        /// <summary>
        /// The figure kind is passed as a plain int here, as it is in DeleteFigure and
        /// UpdateFigure.
        /// </summary>
        void AssignFigure(vdFigure fig, int figType, Guid lbShpId);

        void SetMarkingFigures(List<vdInsert> marks);
        void DeleteMarkingFigures();
        void DeleteFigure(vdFigure fig, int figType, IActionsList actionsList);
        void UpdateFigure(vdFigure fig, int figType);
        List<vdFigure> GetAuxiliaryFigs(vdFigure fig);
        void FigureVisibility();
        void ShapeFromLib(ILibShape libShape, vdFigure fig);
        void DeleteFigures();

        void Calculate();
    }

}
