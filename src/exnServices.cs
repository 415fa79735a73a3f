/*
 * Holds the single application-wide services object and the code that starts, keeps alive and
 * stops it. Initialize tears down any previous instance, stores a new one in CommonInfo and starts
 * it with one datastore spec that serves the project, library and application-management stores.
 * StartUp registers the instance as the global object for ilLIB and ilStandardLIB, initializes
 * application management, and starts a WinForms timer. Each tick either reports the user as alive
 * or, under server-machine licensing, checks the lock file and closes the application after a
 * grace period. Terminate undoes all of this. GetService maps a "module.class" entry to a concrete
 * service, and the remaining members forward settings, notifications and drawing maintenance to
 * the datastores. TableCellID serializes a row and column pair as "row,column".
 */
using System;
using ILStandardLIB;
using ILVSLib;
using ILVSLib.Datastores;
using ILVSLib.Notifications;
using HostServices;
using System.Data;
using Licensing;
using System.Windows.Forms;

namespace valleNia
{
    /// <summary>
    /// One instance at a time is reachable through ExnAppServices; all the static entry points go
    /// through CommonInfo rather than holding their own reference.
    /// </summary>
    public class exnServices: IHostServices, ILVSLib.IApplicationGlobalObject, ILStandardLIB.IApplicationGlobalObjectMin
    {
        public const string AppVersion = "6.2.500.21";
        public const string ReleaseDate = "yyyymmdd";
        
        /// <summary>
        /// Created lazily by InstanceServices and set to null by ShutDown, so the next start builds
        /// it from the new ExnDataStores.
        /// </summary>
        private HostServices.Services m_InstanceServices = null;
        private Timer m_UserIsAliveTimer = null;
        /// <summary>
        /// May stay null; every use below checks for null before calling it.
        /// </summary>
        private RentLicensing.RentStandalone m_RentStandalone = null;
        
        /// <summary>
        /// These flags are static, so they survive Terminate and Initialize; once closing has
        /// begun, no member here resets it.
        /// </summary>
        static private bool isClosing = false;
        /// <summary>
        /// Read only while isClosing is true, and by then UserIsAlive has already overwritten it
        /// with the real start time.
        /// </summary>
        static private DateTime AppCloseStart = new DateTime(1900, 1, 1);

        public static exnServices ExnAppServices
        {
            // Because of the `as` cast this yields null when nothing or another type is stored,
            // which is why Terminate and UserIsActive check exnServicesInitialized first.
            get { return CommonInfo.exnServices as exnServices; }
        }

        #region Application initialization and release code
        /// <summary>
        /// Returns an empty string on success and the exception message on failure, so callers that
        /// pass showMessage false can report the error themselves.
        /// </summary>
        public static string Initialize(DatastoreSpec dsSpec, bool showMessage = true)
        {
            try
            {
                // Passing false shuts down the previous instance but leaves the server lock file
                // in place, because the application carries on running.
                Terminate(false);
                CommonInfo.exnServices = new exnServices();
                // The instance must already be stored in CommonInfo, since StartUp is reached
                // through ExnAppServices; the same spec fills all three store slots.
                ExnAppServices.StartUp(new ExnDataStores() { Proj = dsSpec, Lib = dsSpec, AppMngmnt = dsSpec });                
            }
            catch (Exception e)
            {
                if (showMessage) DevExpress.XtraEditors.XtraMessageBox.Show(e.Message);
                return e.Message;
            }

            return string.Empty;
        }

        public static void Terminate(bool unLockLicense = true)
        {
            // Does nothing when no instance was initialized, so repeated calls are harmless.
            if (CommonInfo.exnServicesInitialized)
            {
                // For these two application names a log entry is written with the license serial
                // number before shutdown.
                if (ilStandardLIB.ApplicationName == "ampSAExtraxion" || ilStandardLIB.ApplicationName == "ampSASSExtraxion")
                    ampLicensing.StoreLog("O", LicenseController.LicCtrl.PrdctInfo.SerialNumber, true);

                ExnAppServices.ShutDown();
                CommonInfo.exnServices = null;

                // Each link of the licensing chain is checked, so the lock file is removed only
                // when server-machine licensing is actually in use and the caller asked for it.
                if (unLockLicense && LicenseController.IsActive &&
                    LicenseController.LicCtrl.PrdctInfo != null &&
                    LicenseController.LicCtrl.PrdctInfo.ServerMachineLicensing != null)
                    LicenseController.LicCtrl.PrdctInfo.ServerMachineLicensing.RemoveLockFile();
            }
        }
        /// <summary>
        /// Lets outside code report activity on demand; it is ignored while no instance exists.
        /// </summary>
        public static void UserIsActive()
        {
            if (CommonInfo.exnServicesInitialized) ExnAppServices.UserIsAlive();
        }

        public ExnDataStores ExnDataStores { get; set; }

        /// <summary>
        /// Built from whatever ExnDataStores holds at first access, which is why StartUp assigns
        /// the stores before it touches this property.
        /// </summary>
        public HostServices.Services InstanceServices
        {
            get 
            {
                if (m_InstanceServices == null) m_InstanceServices = new HostServices.Services(ExnDataStores);
                return m_InstanceServices;
            }
        }
        public LibData Lib
        {
            // Looked up again on every access; ShutDown calls LibData.ClearLib so a later start
            // does not reuse the cached library.
            get { return LibData.GetLib(ExnDataStores.Lib); }
        }
        /// <summary>
        /// The order matters: the stores come first, then registration as global object, then
        /// application-management initialization and the extension callback, and only then the rent
        /// license and the timer that depends on it.
        /// </summary>
        public void StartUp(ExnDataStores dsSpecs)
        {
            if (dsSpecs == null) ilLIB.ThrowExceptionSNH("dsSpecs is null");
            ExnDataStores = dsSpecs;
            ilLIB.ApplicationGlobalObject = this;
            ilStandardLIB.ApplicationGlobalObject = this;
            
            InstanceServices.AppMngmntHostServices.Initialize();
	        ilLIB.ExtensionServicesCall(extCall.exnAfterInitCurrent, null);

            m_RentStandalone = RentLicensing.RentStandalone.GetRentStandalone();

            InitTimer();
        }
        public void ShutDown()
        {
            // The logout goes through the lazy getter, so m_InstanceServices is guaranteed to be
            // set by the time ClearHostServices runs below.
            InstanceServices.AppMngmntHostServices.UserLogout();

            if (m_RentStandalone != null) m_RentStandalone.ReleaseLicense();
            // The keep-alive timer stops with the services; StartUp makes a new one.
            if (m_UserIsAliveTimer != null) m_UserIsAliveTimer.Dispose();
            m_UserIsAliveTimer = null;

            m_InstanceServices.ClearHostServices();
            m_InstanceServices = null;
            LibData.ClearLib();
        }

        /// <summary>
        /// Works in two modes. Under server-machine licensing it only watches the lock file.
        /// Otherwise it reports activity to application management and the rent license. In the
        /// first mode no alive reports are sent at all.
        /// </summary>
        private void UserIsAlive()
        {
            if (LicenseController.IsActive && LicenseController.LicCtrl.PrdctInfo != null && LicenseController.LicCtrl.PrdctInfo.ServerMachineLicensing != null)
            {
                // The exit is checked on the next tick, not the current one. With a 1-minute
                // interval, a lock loss found at tick t leads to an exit at t+2. With a 5-minute
                // interval the exit happens 5 minutes later, on the first tick that sees at least
                // 2 minutes elapsed.
                if (isClosing)
                {
                    // The exit fires once at least two minutes in all have passed.
                    if ((DateTime.Now - AppCloseStart).TotalMinutes >= 2) Application.Exit();
                }                    
                else if (!LicenseController.LicCtrl.PrdctInfo.ServerMachineLicensing.IsLockFileActive())
                {
                    // The flag is set before the message box so a tick that fires while the box is
                    // open does not start a second close sequence.
                    isClosing = true;
                    ilLIB.MsgBoxRsrc("AppWillClose", false);
                    AppCloseStart = DateTime.Now;                    
                }                    
            }
            else
            {
                InstanceServices.AppMngmntHostServices.UserIsAlive();
                if (m_RentStandalone != null) m_RentStandalone.AppIsAlive();
            }
        }
        private void InitTimer()
        {
            // The user-alive flag can switch the timer off, but a rent standalone license keeps it
            // on regardless.
            if (!ilLIB.AppFlags.DisableUserIsAlive || m_RentStandalone != null)
            {
                m_UserIsAliveTimer = new Timer();
                m_UserIsAliveTimer.Tick += new EventHandler(m_UserIsAliveTimer_Tick);
                // Converts minutes to milliseconds, so 5 becomes 300000. A WinForms Timer rejects
                // an interval of zero or less with ArgumentOutOfRangeException, so the configured
                // value must be positive.
                m_UserIsAliveTimer.Interval = CommonInfo.userIsActiveLogInterval * 60 * 1000;
                m_UserIsAliveTimer.Enabled = true;
            }
        }
        private void m_UserIsAliveTimer_Tick(object sender, EventArgs e)
        {
            UserIsAlive();
        }
        #endregion

        /// <summary>
        /// Resolves the entry for typeName in the semicolon-separated servicesSpec. The part before
        /// the first dot selects the module and the remainder left in className selects the class.
        /// Both matches ignore case. Any unknown module or class returns null, and that includes an
        /// application-management class under exnMdbHost, which has no such entry.
        /// </summary>
        public Service GetService(string servicesSpec, string typeName, DatastoreSpec dsSpec)
        {
        		Service myService = null;
            string className = ilLIB.ReadToken(typeName, servicesSpec, ";");
            // className is passed by ref, so after this call it holds only the text after the
            // module prefix.
            string moduleName = ilStandardLIB.StrUpToToken(ref className, ".");
            if (moduleName.Equals("exnServerHost", StringComparison.InvariantCultureIgnoreCase))
            {
                if (className.Equals("exnServerProjectsHostServices", StringComparison.InvariantCultureIgnoreCase))
                    myService = new exnServerHost.exnServerProjectsHostServices(dsSpec);
                else if (className.Equals("exnServerLibHostServices", StringComparison.InvariantCultureIgnoreCase))
                    myService = new exnServerHost.exnServerLibHostServices(dsSpec);
                else if (className.Equals("exnServerApplicationManagementHostServices", StringComparison.InvariantCultureIgnoreCase))
                    myService = new exnServerHost.exnServerApplicationManagementHostServices(dsSpec);
            }
            else if (moduleName.Equals("exnHost", StringComparison.InvariantCultureIgnoreCase))
            {
                if (className.Equals("exnProjectsHostServices", StringComparison.InvariantCultureIgnoreCase))
                    myService = new exnHost.exnProjectsHostServices(dsSpec);
                else if (className.Equals("valleNiaHostServices", StringComparison.InvariantCultureIgnoreCase))
                    myService = new exnHost.valleNiaHostServices(dsSpec);
                else if (className.Equals("exnApplicationManagementHostServices", StringComparison.InvariantCultureIgnoreCase))
                    myService = new exnHost.exnApplicationManagementHostServices(dsSpec);
            }
            else if (moduleName.Equals("cxnHost", StringComparison.InvariantCultureIgnoreCase))
            {
                if (className.Equals("cxnProjectsHostServices", StringComparison.InvariantCultureIgnoreCase))
                    myService = new cxnHost.cxnProjectsHostServices(dsSpec);
                else if (className.Equals("cxnLibHostServices", StringComparison.InvariantCultureIgnoreCase))
                    myService = new cxnHost.cxnLibHostServices(dsSpec);
                else if (className.Equals("cxnApplicationManagementHostServices", StringComparison.InvariantCultureIgnoreCase))
                    myService = new cxnHost.cxnApplicationManagementHostServices(dsSpec);
            }
            else if (moduleName.Equals("exnMdbHost", StringComparison.InvariantCultureIgnoreCase))
            {
                if (className.Equals("exnMdbProjectsHostServices", StringComparison.InvariantCultureIgnoreCase))
                    myService = new exnMdbHost.exnMdbProjectsHostServices(dsSpec);
                else if (className.Equals("exnMdbLibHostServices", StringComparison.InvariantCultureIgnoreCase))
                    myService = new exnMdbHost.exnMdbLibHostServices(dsSpec);
            }
            else if (moduleName.Equals("ampHost", StringComparison.InvariantCultureIgnoreCase))
            {
                if (className.Equals("ampProjectsHostServices", StringComparison.InvariantCultureIgnoreCase))
                    myService = new ampHost.ampProjectsHostServices(dsSpec);
                else if (className.Equals("ampLibHostServices", StringComparison.InvariantCultureIgnoreCase))
                    myService = new ampHost.ampLibHostServices(dsSpec);
                else if (className.Equals("ampApplicationManagementHostServices", StringComparison.InvariantCultureIgnoreCase))
                    myService = new ampHost.ampApplicationManagementHostServices(dsSpec);
            }
			else if (moduleName.Equals("aceHost", StringComparison.InvariantCultureIgnoreCase))
            {
                if (className.Equals("aceProjectsHostServices", StringComparison.InvariantCultureIgnoreCase))
                    myService = new aceHost.aceProjectsHostServices(dsSpec);
                else if (className.Equals("aceLibHostServices", StringComparison.InvariantCultureIgnoreCase))
                    myService = new aceHost.aceLibHostServices(dsSpec);
                else if (className.Equals("aceApplicationManagementHostServices", StringComparison.InvariantCultureIgnoreCase))
                    myService = new aceHost.aceApplicationManagementHostServices(dsSpec);
            }
            else if (moduleName.Equals("ampSSHost", StringComparison.InvariantCultureIgnoreCase))
            {
                if (className.Equals("ampSSProjectsHostServices", StringComparison.InvariantCultureIgnoreCase))
                    myService = new ampSSHost.ampSSProjectsHostServices(dsSpec);
                else if (className.Equals("ampSSLibHostServices", StringComparison.InvariantCultureIgnoreCase))
                    myService = new ampSSHost.ampSSLibHostServices(dsSpec);
                else if (className.Equals("ampSSApplicationManagementHostServices", StringComparison.InvariantCultureIgnoreCase))
                    myService = new ampSSHost.ampSSApplicationManagementHostServices(dsSpec);
            }
            else if (moduleName.Equals("ampSASSHost", StringComparison.InvariantCultureIgnoreCase))
            {
                if (className.Equals("ampSASSProjectsHostServices", StringComparison.InvariantCultureIgnoreCase))
                    myService = new ampSASSHost.ampSASSProjectsHostServices(dsSpec);
                else if (className.Equals("ampSASSLibHostServices", StringComparison.InvariantCultureIgnoreCase))
                    myService = new ampSASSHost.ampSASSLibHostServices(dsSpec);
                else if (className.Equals("ampSASSApplicationManagementHostServices", StringComparison.InvariantCultureIgnoreCase))
                    myService = new ampSASSHost.ampSASSApplicationManagementHostServices(dsSpec);
            }
            else if (moduleName.Equals("bzprcHost", StringComparison.InvariantCultureIgnoreCase))
            {
                if (className.Equals("bzprcProjectsHostServices", StringComparison.InvariantCultureIgnoreCase))
                    myService = new bzprcHost.bzprcProjectsHostServices(dsSpec);
                else if (className.Equals("bzprcLibHostServices", StringComparison.InvariantCultureIgnoreCase))
                    myService = new bzprcHost.bzprcLibHostServices(dsSpec);
                else if (className.Equals("bzprcApplicationManagementHostServices", StringComparison.InvariantCultureIgnoreCase))
                    myService = new bzprcHost.bzprcApplicationManagementHostServices(dsSpec);
            }
            else if (moduleName.Equals("prjvHost", StringComparison.InvariantCultureIgnoreCase))
            {
                if (className.Equals("prjvProjectsHostServices", StringComparison.InvariantCultureIgnoreCase))
                    myService = new prjvHost.prjvProjectsHostServices(dsSpec);
                else if (className.Equals("prjvLibHostServices", StringComparison.InvariantCultureIgnoreCase))
                    myService = new prjvHost.prjvLibHostServices(dsSpec);
                else if (className.Equals("prjvApplicationManagementHostServices", StringComparison.InvariantCultureIgnoreCase))
                    myService = new prjvHost.prjvApplicationManagementHostServices(dsSpec);
            }
						
            return myService;
        }

        /// <summary>
        /// Reads through Lib, so it reflects the library store that is current at the time of the
        /// call.
        /// </summary>
        public DataTable UnitAliases()
        {
            return Lib.UnitAliases;
        }
        public void DisableSplitDrawings()
        {
            // Always throws; callers reaching this get the exception instead of a result.
            ilLIB.ThrowException("You should translate your projects using ExtrAXION version 3 before moving to version 3.5");
        }

        /// <summary>
        /// The argument replaces the instance's stores before the pass runs; anything that is not
        /// an ExnDataStores becomes null.
        /// </summary>
        public void PassDataFromLayerToMeasurement(object dsSpec)
        {
            ExnDataStores = dsSpec as ExnDataStores;
            try
            {
                // Notifications are suppressed for the bulk update and set back to enabled in
                // finally, even when the pass throws, whatever their earlier state was.
                NotificationManager.NotificationManagerEnabled = false;
                new PassDataFromLayerToMeasurement().Execute(ExnDataStores);
            }
            finally { NotificationManager.NotificationManagerEnabled = true; }
        }		

        public void AdjustSheetFigures_AceERP(ILVSLib.Datastores.Datastore datastore)
        {
            try
            {
                NotificationManager.NotificationManagerEnabled = false;
                new AdjustSheetFigures_AceERP().Execute(datastore);
            }
            finally { NotificationManager.NotificationManagerEnabled = true; }
        }

        /// <summary>
        /// Dev mode accepts every language. Otherwise a negative index means unknown and is
        /// rejected, index 0 is allowed only when IsAMPProduct is false, and any other index
        /// follows its LanguagesActive flag.
        /// </summary>
        public bool LanguageIsValid(string lang)
        {
            if (ilLIB.DevMode) return true;

            int index = ilStandardLIB.LangIndex(lang, lang);

            if (index < 0) return false;
            else if (index == 0) return !LicenseController.LicCtrl.IsAMPProduct;
            else return ilStandardLIB.LanguagesActive[index];
        }

        public void SendNotification(string code)
        {
            // Only "RefreshLocked" is recognized, compared without case; any other code is
            // silently ignored.
            if (String.Compare(code, "RefreshLocked", true) == 0)
            {
                NotificationsManager.SendNotification(new ProjectViewNotificationMessage(ProjectViewNotificationCode.RefreshLocked, Guid.Empty, null));
            }
        }
        /// <summary>
        /// Each settings call builds a fresh Services over the current stores instead of using
        /// InstanceServices, and returns quietly when no stores are set.
        /// </summary>
        public void SaveSetting(string settingCode, object value)
        {
            if (ExnDataStores == null) return;
            HostServices.Services srv = new HostServices.Services(ExnDataStores);
            srv.AppMngmntHostServices.SaveSetting(settingCode, value);
        }
        public object ReadSetting(string settingCode)
        {
            if (ExnDataStores == null) return null;
            HostServices.Services srv = new HostServices.Services(ExnDataStores);
            return srv.AppMngmntHostServices.ReadSetting(settingCode);
        }
        public void DeleteKeyTree(string subkey)
        {
            if (ExnDataStores == null) return;
            HostServices.Services srv = new HostServices.Services(ExnDataStores);
            srv.AppMngmntHostServices.DeleteSetting(subkey);
        }
        public void SetDrawingsTypes(object dsSpec)
        {
            // Only the project slot is filled here; the library and application-management stores
            // stay unset for this call.
            ExnDataStores dss = new ExnDataStores() { Proj = dsSpec as DatastoreSpec };
            HostServices.Services srv = new HostServices.Services(dss);
            Datastore ds = srv.ProjectsHostServices.Datastore;
            // Every row is reset to 0 before the scan, so if loading or decoding throws, the
            // column stays 0 in the database for all drawings.
            ds.ExecScript("Update alcPMDrawings Set DRNGType = 0", null);
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                DataTable dt = srv.ProjectsHostServices.LoadAllDrawings();
                foreach (DataRow dr in dt.Rows)
                {
                    if (dr["DRNGDoc"] != DBNull.Value)
                    {
                        Drawings drawings = new Drawings(ds, new Guid(dr["DRNGProjGID"].ToString()));
                        VectorDraw.Professional.vdObjects.vdDocument doc = drawings.DocFromDataRow(dr, "");
                        // A drawing whose active layout holds exactly one entity, and that entity
                        // is a vdImage, counts as an image. An image plus a line, or an empty
                        // layout, counts as vector.
                        dr["DrngType"] = (doc.ActiveLayOut.Entities.Count == 1 && doc.ActiveLayOut.Entities[0] as VectorDraw.Professional.vdFigures.vdImage != null) ? DrawingType.dtImage : DrawingType.dtVector;
                    }
                    else dr["DrngType"] = DrawingType.dtVector;
                }
                // Writes back only DrngType, keyed by project and drawing GID, so the other
                // columns loaded with the documents are left untouched.
                ds.UpdateDB(dt, "alcPMDrawings", ds.GetCommands(dt, "alcPMDrawings", "DRNGProjGID,DRNGGID", "IncludeFields=DrngType", ""), null, null, null);
            }
            finally { Cursor.Current = Cursors.Default; }
        }

        public void ClearMem()
        {
            Cursor saveCursor = Cursor.Current;
            try
            {
                // The second collection reclaims objects that became unreachable only after their
                // finalizers ran during the wait.
                System.GC.Collect();                
                System.GC.WaitForPendingFinalizers();                
                System.GC.Collect();                
            }
            finally
            {
                Cursor.Current = saveCursor;
            }
        }
    }

    /// <summary>
    /// Holds a table cell position; Row and Column can be set only from inside this assembly or by
    /// FromString.
    /// </summary>
    public class TableCellID : VectorDraw.Serialize.IFromString
    {
        private int mRow = 0;
        private int mColumn = 0;
        public TableCellID() { }

        public TableCellID(int row, int column) { Row = row; Column = column; }

        public int Row
        {
            get { return mRow; }
            internal set { mRow = value; }
        }

        public int Column
        {
            get { return mColumn; }
            internal set { mColumn = value; }
        }

        public void FromString(string str)
        {
            // A null string leaves both values unchanged. With "3,7" Row becomes 3 and Column 7;
            // with "4" only Row changes; any parts after the second are ignored. A part that is
            // not an integer makes int.Parse throw FormatException.
            if (str == null) return;
            string[] strs = str.Split(',');
            if (strs.Length > 0) Row = int.Parse(strs[0]);
            if (strs.Length > 1) Column = int.Parse(strs[1]);
        }
        public string ToString(VectorDraw.Serialize.Serializer serializer)
        {
            // The serializer argument is not used; the output uses the same comma format that
            // FromString reads back.
            return mRow.ToString() + "," + mColumn.ToString();
        }
    }
}
