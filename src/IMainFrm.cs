using System.Collections.Generic;
using System.Drawing;
using System.Resources;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraTab;
using exnMdbHost;
using exnMdbHost.Properties;
using HostServices;
using vdControls;

namespace valleNia {
  public interface IMainFrm {
    /// <summary>
    /// Tab container that hosts the open views.
    /// </summary>
    toXtraTab ViewsContainer { get; }
    void SetFormCaption(string caption);
    void SetFormIcon(Icon icon);
    void SetFormPicture(bool isVisible);
    PictureEdit PictureEdit { get; }
    /// <summary>
    /// Bar items that PrepareControls builds on the given BarManager.
    /// </summary>
    List<BarItem> BarItems { get; }
    BarManager BarManager { get; }
    // This method has to be decomposed to MainFrm & MainCtrl.
    // As for now, MainCtrlPm contains MainFrmPm, and MainFrmPm is empty
    // If we continue the current practice, it results to the Host project having 2 Main Forms
    // (one exnMainFrm & one exnMainCtrl). This is the current case in IfconImporter
    // We call it only in IfconImporter MainCtrl & in MainFrmPm
    // In both calls, the FrmCBoxMenu is null, to indicate that it is an empty toolbar.
    void PrepareControls(BarManager bm, ResourceManager RsrcManager = null, string rsrcAuxContainers = null, 
                        bool loadLargeImages = false);

    // Issue 1400
    bool LayoutRestoredFromRegistry { get; set; }
    /// <summary>
    /// Called when the main form becomes active.
    /// </summary>
    void DoActivate();
  }
}
