// Stand-in for the maker's ILVSLib library (ilUserControl and ilForm bases): plain working replacement, written from src/'s callers.
using System.Resources;
using System.Windows.Forms;
using DevExpress.XtraBars;
using ILStandardLIB;

namespace ILVSLib
{
    static class ilControls
    {
        /// <summary>
        /// Gives each bar item its caption from a resource, by item name: first the given manager,
        /// then the program's resource under "rsrcName_itemName" and "itemName". An item with no
        /// resource text keeps its caption, or gets its name when it has none. The program's
        /// resource holds no bar images, so loadLargeImages has nothing to load.
        /// </summary>
        internal static void PrepareControls(BarManager bm, ResourceManager rsrcManager, string rsrcName, bool loadLargeImages)
        {
            if (bm == null) return;
            foreach (BarItem item in bm.Items)
            {
                if (string.IsNullOrEmpty(item.Name)) continue;
                string txt = rsrcManager != null ? rsrcManager.GetString(item.Name) : null;
                if (txt == null && !string.IsNullOrEmpty(rsrcName)) txt = ilStandardLIB.RsrcMngr.TryGetString(rsrcName + "_" + item.Name);
                if (txt == null) txt = ilStandardLIB.RsrcMngr.TryGetString(item.Name);
                if (txt != null) item.Caption = txt;
                else if (string.IsNullOrEmpty(item.Caption)) item.Caption = item.Name;
            }
        }
    }

    /// <summary>
    /// Base user control: a tool-tip controller, a form code and bar item captions from resources.
    /// </summary>
    public class ilUserControl : UserControl
    {
        protected DevExpress.Utils.ToolTipController ttcCommon = new DevExpress.Utils.ToolTipController();
        string m_FrmCode;

        /// <summary>
        /// Identifies the control (e.g. as a tab page tag); defaults to the class name.
        /// </summary>
        public string FrmCode
        {
            get { return m_FrmCode ?? GetType().Name; }
            set { m_FrmCode = value; }
        }

        public void PrepareControls(BarManager bm, ResourceManager rsrcManager = null, string rsrcName = null, bool loadLargeImages = false)
        {
            ilControls.PrepareControls(bm, rsrcManager, rsrcName, loadLargeImages);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) ttcCommon.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Base form, the same services as ilUserControl.
    /// </summary>
    public class ilForm : Form
    {
        protected DevExpress.Utils.ToolTipController ttcCommon = new DevExpress.Utils.ToolTipController();
        string m_FrmCode;

        public string FrmCode
        {
            get { return m_FrmCode ?? GetType().Name; }
            set { m_FrmCode = value; }
        }

        public void PrepareControls(BarManager bm, ResourceManager rsrcManager = null, string rsrcName = null, bool loadLargeImages = false)
        {
            ilControls.PrepareControls(bm, rsrcManager, rsrcName, loadLargeImages);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) ttcCommon.Dispose();
            base.Dispose(disposing);
        }
    }
}
