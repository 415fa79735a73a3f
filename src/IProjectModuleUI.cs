/*
 * Declares what a single project module exposes to its tab-based host: the module tab page, the
 * documents container, the active panel, the current document control and the operation mode. It
 * also provides hooks for tab page changes, for closing document pages and the project, and for
 * forwarding key events to the document.
 */
using Activatar;
using VectorDraw.Professional.vdObjects;
using HostServices;
using DevExpress.XtraTab;
using System.Windows.Forms;

namespace valleNia
{
    public interface IProjectModuleUI
    {
        lncModules ModuleSpec { get; }
        XtraTabPage ModulePage { get; set; }
        toXtraTab DocsContainer { get; }
        ProjectPanel ActivePanel { get; }

        void ModuleChanged(TabPageChangedEventArgs e);
        /// <summary>
        /// Unlike ModuleChanged, this hook receives the changing-event arguments and returns a
        /// bool, so it can report a result back to the caller.
        /// </summary>
        bool ModuleChanging(TabPageChangingEventArgs e);

        /// <summary>
        /// Determines if Control belongs to active docking panel of this module.
        /// </summary>
        /// <param name="ctrl"></param>
        /// <returns></returns>
        bool IsOnActivePanel(Control ctrl);

        /// <summary>
        /// Closing a single page reports a bool, while CloseDocPages returns nothing.
        /// </summary>
        bool CloseDocPage(XtraTabPage tp);
        void CloseDocPages();
        void OnCloseProject();

        UserControl DocumentCtrl { get; }
        bool IsDrawing { get; }
        IOperationModeBase CurOperationModeBase { get; }
        bool DoDocEvent(System.Windows.Forms.KeyEventArgs e);
        void SetContainerWidth();
        /// <summary>
        /// IsDocking and ModulePage are the only settable members of this interface.
        /// </summary>
        bool IsDocking { get; set; }
    }
}
