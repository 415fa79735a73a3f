using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.ActionUtilities;
using vdControls;
using System.Windows.Forms;
using DevExpress.XtraBars;
using VectorDraw.Professional.vdCommandLine;

namespace valleNia
{
  // Models an drawing editor (vdFramedControl-based)
  //
  // The main form or container control would implement this interface
  public interface IDrngControl
  {
    /// <summary>
    /// The project that owns the drawings shown in this editor.
    /// </summary>
    IProjectDomainExt Proj { get; }

    void SetAuxAction(bool val);


    /// <summary>
    /// The VectorDraw framed control being edited; the other members act on its document.
    /// </summary>
    vdFramedControl vdFrmdCtrl { get; }
    void SetActiveLayer(vdLayer lr);
    /// <summary>
    /// Turns measurement recording on or off for the hosted editor.
    /// </summary>
    void SetRecording(bool IsOn);
    BarManager BarManager { get; }

  }

}
