using System.Linq;
using VectorDraw.Generics;

namespace valleNia {
  /// <summary>
  /// Single entry point: the action id selects the handler, and prms and the result are untyped, so
  /// caller and handler must agree on their types per action.
  /// </summary>
  public interface IGlobalController {
    // Transfer messages from MainFrm to Controller in order to handle the request
    // and return possibly the result
    object Exec(AppMdtrActions actionId, object prms);
  }
}
