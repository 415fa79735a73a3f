using ILVSLib;
using vdControls;

namespace valleNia {
  /// <summary>
  /// Extension for the framed viewer control.
  /// </summary>
  public static class vdFramedControlExt {
    /// <summary>
    /// Hides control styles for non-developers
    /// </summary>
    /// <param name="vfc">vdFramedControl required</param>
    /// <param name="hideAlways">when true, always conceals control styles</param>
    public static void HideStyles(this vdFramedControl vfc, bool hideAlways = false)
    {
      // Toolbar, scroll bars, status bar and navigator are hidden unless developer mode is on, or
      // always when hideAlways is set.
      if (!ilLIB.DevMode | hideAlways) {
        vfc.SetLayoutStyle(vdFramedControl.LayoutStyle.ToolBar, false);
        vfc.SetLayoutStyle(vdFramedControl.LayoutStyle.VScrollBar, false);
        vfc.SetLayoutStyle(vdFramedControl.LayoutStyle.StatusBar, false);
        vfc.SetLayoutStyle(vdFramedControl.LayoutStyle.Navigator, false);
        vfc.SetLayoutStyle(vdFramedControl.LayoutStyle.HScrollBar, false);
      }
    }
  }
}
