// Stand-in for the DevExpress docking panel (DevExpress.XtraBars.Docking) and the namespaces src/ only imports: plain replacement on WinForms, written from src/'s callers.
using System.Windows.Forms;

namespace DevExpress.XtraBars.Docking
{
    /// <summary>A panel that hosts a docked control; Text is its caption.</summary>
    public class DockPanel : Panel
    {
    }
}

// src/ imports these namespaces without using a type from them; each needs one public type to exist.
namespace DevExpress.Utils.Menu { public static class UsingOnly { } }
namespace DevExpress.XtraBars.Docking2010 { public static class UsingOnly { } }
namespace DevExpress.XtraDocumentViewer { public static class UsingOnly { } }
namespace DevExpress.XtraGrid.Views.Grid { public static class UsingOnly { } }
namespace DevExpress.XtraGrid.Views.BandedGrid { public static class UsingOnly { } }
