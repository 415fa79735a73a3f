using System.Windows.Forms;

namespace valleNia
{
  // Models a drawing action 
  //
  // A control's (IDrngControl) ActionProcessor would implement this interface to handle actions 
  // (e.g. call ModifyFigure) triggered from other parts (e.g. a menu command, like ModifyPolyline)
  public interface IDrngAction
  {
    // handle mouse-down when a command is active
    bool HandleMouseDown(MouseEventArgs e, ref bool cancel);

    // to execute actions initiated by custom menu commands
    bool Execute(string doWhat);
  }
}
