using vdControls;

namespace valleNia
{
  // Defines methods supported by the main form's host container control
  public interface IMainCtrl { 
    /// <summary>
    /// Called when the host container becomes active.
    /// </summary>
    void DoActivate();
  }

}
