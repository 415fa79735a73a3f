/*
 * Declares a shape tied to a VectorDraw figure. It exposes image bytes and exchanges its
 * parameters as ilNameValue lists through GetValues and StoreValues, with a flag that controls
 * side adjustment when storing.
 */
using System.Collections.Generic;
using VectorDraw.Professional.vdPrimaries;
using ILVSLib;
using VectorDraw.Professional.vdFigures;

namespace valleNia
{
    public interface IShape
    {
        vdFigure Figure { get; }
        byte[] ShpImage { get; }

        void UpdateElement();

        List<ilNameValue> GetValues();
        void StoreValues(List<ilNameValue> prms, bool adjustSides);
        void CalcLength();
    }

}
