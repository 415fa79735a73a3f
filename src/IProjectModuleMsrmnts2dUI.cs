/*
 * Declares the measurement side of a project module's user interface. It gives read-only access to
 * the current document, its control and its editability, and offers pasting, copying of visible
 * items and summing of visible measurements into a DataTable column.
 */
using System.Data;
using VectorDraw.Professional.vdObjects;

namespace valleNia
{
    public interface IProjectModuleMsrmnts2dUI
    {
        IDocMsrmnts2dCtrl CurDocCtrl { get; }
        vdDocument CurDoc { get; }
        bool CurDocIsEditable { get; }
        bool CanPaste { get; }        
        void PasteMeasurements(bool clearMsrmntFigures);
        void CopyVisible();
        void SumVisibleMeasurements(DataTable msrmntsTable, string valueField);
    }

}
