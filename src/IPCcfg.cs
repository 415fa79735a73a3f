using System.Collections.Generic;
using System.Windows.Forms;

namespace valleNia
{
    public interface IAppMediator
    {    
        /// <summary>
        /// MdtrExec is the method through which the visual application executes specific actions on a measurements instance
        /// of Query Master. It provides customisation capability in the instance.
        /// </summary>
        /// <param name="ActionId">
        /// ActionId defines the action to perform (see also AppMdtrActions enumeration)
        /// ama2dInstanceResParams = 0 : Store instance screen 2d line resolution parameters & curve resolution parameters in
        ///                              registry of the Windows PC it runs
        /// </param>
        /// <param name="prms">
        /// prms is an obj array of 2d parameter values for instance screen line resolution.
        ///      prms[0] = Target Native Resolution
        ///      prms[1] = Min Res Limit Factor
        ///      prms[2] = Max Res Factor
        ///      prms[3] = Min Allowed Resolution
        /// prms can be ignored for some action calls
        /// </param>
        /// <returns></returns>
        object MdtrExec(AppMdtrActions ActionId, object prms);
        
    }

    /// <summary>
    /// An action that records its own state for undo and redo.
    /// </summary>
    public interface IAction
    {
        IActionsList Actions { get; set; }
        bool HasChanges { get; set; }
        void StoreActionInfo(object info, bool isSource);
        void Undo(IUndoInfo undoInfo);
        void Redo();
    }

    /// <summary>
    /// What an undo hands to the actions it undoes.
    /// </summary>
    public interface IUndoInfo
    {
    }

    public interface IActionsList
    {
        /// <summary>
        /// Items and their info are added in pairs, and DeleteLast removes the newest.
        /// </summary>
        List<object> Items { get; set; }
        bool HasItems { get; }
        IActionsList ParentActionsList { get; set; }
        void Clear();
        void Add(object item, object info, bool checkItem = false);
        void DeleteLast();
        void Undo(IUndoInfo undoInfo);
    }

    public interface IDocCtrl : IMainCtrl
    {

        VectorDraw.Professional.vdObjects.vdDocument vdDoc { get; }

        /// <summary>
        /// For the Doc use. At program save actions of documents that do not inherit IDocMsrmnts2dCtrl unlike actions that
        /// need an implementation of SaveDoc( which is not defined here), e.g Drawings is possible through ActionsList.
        /// This when RTF controls make available the ActionsList instance by the form
        /// </summary>
        IActionsList m_ActionsList { get; set; }

        /// <summary>
        /// Typically data export after sheet loading and activation
        /// (e.g. find measurements that bind to doc figures and populate Quantities, WBS quantities, etc...)
        /// </summary>
        void AfterLoad();


        /// <summary>
        /// Are doc figures read only (bool attribute m_frmIsReadOnly in the Forms RTF Control). Tipically checked before save if(!FrmIsReadOnly)
        /// </summary>
        bool FrmIsReadOnly { get; set; }

    }

    /// <summary>
    /// These values are passed to MdtrExec, so the numbers must not change.
    /// </summary>
    public enum AppMdtrActions
    {

        ama2dInstanceResParams = 0,

        amaDeleteProject = 1,
        amaImportProjectAction = 2

    }

}
