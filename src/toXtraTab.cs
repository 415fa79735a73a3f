/*
 * A DevExpress tab control that hosts one ilUserControl per page, keyed by a string id kept in the
 * page's Tag and copied to the hosted control's Tag. AddUserControl selects the page that already
 * holds that id, or creates a new page, docks the control in it and registers it for
 * notifications. ControlToTab does the same for a page that already exists. CloseForm and
 * RemovePage undo this: they unregister the control, dispose the control and the page, and keep
 * the selection index consistent.
 */
using ILVSLib;
using DevExpress.XtraTab;
using System.ComponentModel;
using System.Windows.Forms;
using ILVSLib.Notifications;

 namespace valleNia
{

   public class toXtraTab : XtraTabControl
    {

        private System.ComponentModel.IContainer components = null;

        public toXtraTab()
            : base()
        {
            InitializeComponent();
        }

        public ContainerControl FormInTabPage(XtraTabPage aTabPage)
        {

            if (aTabPage == null)
                return null;

            ContainerControl R = null;

            for (int i = 0; i < aTabPage.Controls.Count; i++)
                if (aTabPage.Controls[i] is ilUserControl && aTabPage.Controls[i].Tag == aTabPage.Tag)
                { R = (ContainerControl)aTabPage.Controls[i]; break; }


            return R;

        }

        public XtraTabPage FormIsOpen(string aFormId)
        {
            XtraTabPage R = null;

            for (int i = 0; i < TabPages.Count; i++)
                if (TabPages[i].Tag != null && TabPages[i].Tag.ToString() == aFormId)
                { R = TabPages[i]; break; }

            return R;
         }

        public bool ShowPage(string FrmId)
        {
            XtraTabPage aTP;
            if ((aTP = FormIsOpen(FrmId)) != null)
            {
                this.SelectedTabPage = aTP;
            }
            return aTP!=null;
        }

        public XtraTabPage AddUserControl(ilUserControl aUserCtrl, string aUsrCtrlId)
        {

            XtraTabPage R;
            string aTag = aUsrCtrlId;

            // An empty id falls back to the control's FrmCode.
            if (aTag == "" && aUserCtrl != null) aTag = aUserCtrl.FrmCode;


            if (( R = FormIsOpen(aTag)) != null)
            {
                this.SelectedTabPage = R;
            }

            else
            { 
                bool aEnabled = this.Enabled;
                try
                {
                    // A disabled tab control is enabled for the add, with its selection cleared
                    // first, and the finally block disables it again.
                    if (!aEnabled)
                    {
                        SelectedTabPage = null;
                        Enabled=true;
                    }


                    R = new XtraTabPage();
                    int aTpCnt = TabPages.Count + 1;
                    R.Tag = aTag ;
                    // A placeholder caption, replaced by the control's Text when a control is
                    // given.
                    R.Text = "Temp" + aTpCnt.ToString();
                    R.BackColor = System.Drawing.Color.Red;
                    TabPages.Add(R);

                    if (aUserCtrl != null)
                    {
                        try
                        {
                            // The page stays hidden while the control is docked and added, and the
                            // finally block shows it again even if that fails.
                            R.PageVisible = false;
                            aUserCtrl.Tag = aTag;
                            aUserCtrl.Dock = DockStyle.Fill;                        
                            R.Controls.Add(aUserCtrl);
                            R.Text = aUserCtrl.Text;


                            NotificationsManager.AddNotificationClient(aUserCtrl as ILVSLib.INotificationClient);
                        }
                    
                        finally { R.PageVisible = true;}

                    }
                    

                    SelectedTabPage = R;
                }
                finally { if (!aEnabled) Enabled = false; }



            }
                
                // Returns the existing page or the new one; with a null control, the new page is
                // empty.
                return R;

        }

        public void ControlToTab(XtraTabPage tp, ilUserControl aUserCtrl)
        {
            aUserCtrl.Tag = tp.Tag;
            tp.Controls.Add(aUserCtrl);
            tp.Text=aUserCtrl.Text;

            aUserCtrl.Dock = DockStyle.Fill;

            NotificationsManager.AddNotificationClient(aUserCtrl as ILVSLib.INotificationClient);
        }


        private void RemovePage(XtraTabPage aTabPage)
        {
         

            if (aTabPage != null && aTabPage.TabControl==this)
            {
                int cndx = SelectedTabPageIndex;
                bool aRemove = false;

                ContainerControl aFrm = FormInTabPage(aTabPage);
                if (aFrm!=null)
                {

                    NotificationsManager.RemoveNotificationClient(aFrm as ILVSLib.INotificationClient);
                    // FormInTabPage returns only ilUserControl instances, so any hosted control
                    // found here leads to removal.
                    aRemove = aFrm is ilUserControl;
                }
                
                if (aRemove)

                {
                    // Removing the selected page or one before it shifts the selection index
                    // down, for example from 3 to 2.
                    if (TabPages.IndexOf(aTabPage) <= cndx) cndx--;

                    aTabPage.Controls.Remove(aFrm);
                    aFrm.Dispose();
                    TabPages.Remove(aTabPage);
                    aTabPage.Dispose();
                    // Applies the adjusted index once the page is gone.
                    SelectedTabPageIndex = cndx;
                }
            }
        }

        public void CloseForm(XtraTabPage aTabPage)
        {
            ContainerControl aFrm = FormInTabPage(aTabPage);
            // Pages with no hosted control are not removed.
            if (aFrm != null)
            {
                RemovePage(aTabPage);
            }
        }

        public XtraTabPage GetPageByName(string name)
        {
            
            for (int i = 0; i < TabPages.Count; i++)
                if (TabPages[i].Name==name)
                    return TabPages[i];

            return null;
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }

    }
}
