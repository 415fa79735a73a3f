/*
 * Runs the program's entry point and the application services against throwaway SQLite files. The
 * start test hooks Application.Idle to inspect the shown main window and then close it, which ends
 * Main. The services tests start the services through TestEnv, or build bare instances, and check
 * registration, keep-alive logging, settings storage, module lookup, language rules and
 * notification routing. Each test resets the shared static state it touches, such as globals,
 * message-box recording, language flags and notification clients.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using HostServices;
using ILVSLib;
using ILVSLib.Datastores;
using ILVSLib.Notifications;
using ILStandardLIB;
using valleNia;
using Xunit;

namespace valleNia.Tests
{
    // J1: the start, as a user runs it.
    public class StartTests
    {
        [Fact]
        public void MainMakesTheSchemaShowsTheWindowAndTerminatesOnClose()
        {
            string file = Path.Combine(Path.GetTempPath(), "valleNia-start-" + Guid.NewGuid().ToString("N") + ".db");
            bool seen = false, servicesUp = false, itemFound = false;
            EventHandler idle = null;
            idle = (s, e) =>
            {
                MainFrm frm = ilLIB.MainForm as MainFrm;
                // Idle fires again and again while the loop runs; the seen flag makes the checks
                // and the Close happen once, and only after the window is visible.
                if (frm == null || !frm.Visible || seen) return;
                seen = true;
                servicesUp = exnServices.ExnAppServices != null && frm.Controls.Contains(frm.ViewsContainer);
                itemFound = BarMngr.GetItem(BarMngrItem.bbiUndo) != null;
                // Closing the main window ends Main's message loop, so the call below returns and
                // the shut-down path runs.
                frm.Close();
            };
            Application.Idle += idle;
            // The finally unhooks the handler and clears the globals even if Main throws, so a
            // failure here leaves no state behind for later tests.
            try { Program.Main(new[] { file }); }
            finally { Application.Idle -= idle; ilLIB.MainForm = null; TestEnv.ClearGlobals(); }

            Assert.True(seen && servicesUp && itemFound);
            Assert.Null(exnServices.ExnAppServices);
            // Querying sqlite_master for the table name proves the start created the schema in the
            // given file.
            DataTable t = new Datastore(file).CreateAndLoadDatatable("t", "select name from sqlite_master where name = @p0", "alcPMMeasurements");
            Assert.Equal(1, t.Rows.Count);
            File.Delete(file);
        }
    }

    // J2-J6: the application services.
    public class ServicesTests
    {
        class Client : INotificationClient
        {
            public INotificationMessage Last;
            public Guid NtfctnClientId { get { return Guid.Empty; } }
            public Guid NtfctnGroupId { get { return Guid.Empty; } }
            public NotificationClientClass NtfctnClass { get { return NotificationClientClass.ProjectUI; } }
            public bool HandleNotification(INotificationMessage message) { Last = message; return true; }
        }

        [Fact]
        public void InitializeRegistersAndKeepAliveRecordsActivity()
        {
            using (TestEnv env = new TestEnv())
            {
                Assert.Same(exnServices.ExnAppServices, ilStandardLIB.ApplicationGlobalObject);
                Datastore ds = new Datastore(env.FileName);
                // Writing a sentinel first means any value UserIsActive writes shows up as a
                // change.
                ds.Execute("update exnUsersActivity set LastAlive = 'x'");
                exnServices.UserIsActive();
                Assert.NotEqual("x", ds.CreateAndLoadDatatable("a", "select LastAlive from exnUsersActivity").Rows[0][0]);
                exnServices srv = exnServices.ExnAppServices;
                // The private keep-alive timer is read by reflection: it must exist while the
                // services run and be null after Terminate.
                var timer = typeof(exnServices).GetField("m_UserIsAliveTimer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                Assert.NotNull(timer.GetValue(srv));
                exnServices.Terminate();
                Assert.Null(timer.GetValue(srv));   // no keep-alive ticks after the shut-down
                Assert.False(CommonInfo.exnServicesInitialized);
                // SQLite integers come back as Int64, hence the 1L.
                Assert.Equal(1L, ds.CreateAndLoadDatatable("a", "select LoggedOut from exnUsersActivity").Rows[0][0]);
            }
        }

        [Fact]
        public void InitializeWithABadSpecReturnsTheMessage()
        {
            XtraMessageBox.RecordOnly = true;
            // A spec naming a host module that does not exist makes Initialize fail; the message
            // must be both returned and shown in the recorded box.
            DatastoreSpec spec = new DatastoreSpec(Path.GetTempFileName(), "AppMngmntHostServices=noHost.noService");
            string msg = exnServices.Initialize(spec);
            Assert.NotEqual("", msg);
            Assert.Equal(msg, XtraMessageBox.LastText);
            // The failed instance stays registered (its shut-down fails the same way): drop it.
            TestEnv.ClearGlobals();
        }

        [Fact]
        public void GetServiceMakesTheNamedModuleClassOnly()
        {
            using (TestEnv env = new TestEnv())
            {
                exnServices srv = exnServices.ExnAppServices;
                // Only a spec whose module and class both resolve yields an instance; a wrong
                // class name or a wrong module gives null.
                Assert.IsType<ampHost.ampLibHostServices>(srv.GetService("Lib=ampHost.ampLibHostServices", "Lib", env.Spec));
                Assert.Null(srv.GetService("Lib=ampHost.ampNoHostServices", "Lib", env.Spec));
                Assert.Null(srv.GetService("Lib=noHost.ampLibHostServices", "Lib", env.Spec));
            }
        }

        [Fact]
        public void SettingsPersistAcrossServicesAndKeyTreesDelete()
        {
            using (TestEnv env = new TestEnv())
            {
                exnServices.ExnAppServices.SaveSetting(@"Views\Sheet\Zoom", 3);
                exnServices.ExnAppServices.SaveSetting(@"Views\Width", 5);
                exnServices.ExnAppServices.SaveSetting(@"Views\Angle", Math.PI);
                // Initializing again on the same spec makes the reads come from the datastore
                // rather than from the first instance's memory.
                exnServices.Initialize(env.Spec);
                Assert.Equal(3, exnServices.ExnAppServices.ReadSetting(@"Views\Sheet\Zoom"));
                Assert.Equal(Math.PI, exnServices.ExnAppServices.ReadSetting(@"Views\Angle"));
                exnServices.ExnAppServices.DeleteKeyTree(@"Views\Sheet");
                Assert.Null(exnServices.ExnAppServices.ReadSetting(@"Views\Sheet\Zoom"));
                Assert.Equal(5, exnServices.ExnAppServices.ReadSetting(@"Views\Width"));
            }
            // An instance built without datastores drops saved settings and reads null.
            exnServices noStores = new exnServices();
            noStores.SaveSetting("k", 1);
            Assert.Null(noStores.ReadSetting("k"));
        }

        [Fact]
        public void LibraryDataAndLanguageRules()
        {
            using (TestEnv env = new TestEnv())
            {
                new Datastore(env.FileName).Execute("insert into UnitAliases (BaseUnit, Alias, IsDisplay) values (@p0, @p1, 1)", "m2", "sq m");
                exnServices srv = exnServices.ExnAppServices;
                Assert.Equal("sq m", srv.UnitAliases().Rows[0]["Alias"]);
                Assert.False(srv.LanguageIsValid("xx-unknown"));
                // These language flags are static and shared, so each change is undone in a
                // finally.
                ilStandardLIB.LanguagesActive[1] = false;
                try { Assert.False(srv.LanguageIsValid(ilStandardLIB.Languages[1])); }
                finally { ilStandardLIB.LanguagesActive[1] = true; }
                Assert.True(srv.LanguageIsValid(ilStandardLIB.Languages[0]));
                // With DevMode on, any language code passes.
                ilLIB.DevMode = true;
                try { Assert.True(srv.LanguageIsValid("xx-unknown")); }
                finally { ilLIB.DevMode = false; }
                Assert.Contains("version 3", Assert.ThrowsAny<Exception>(() => srv.DisableSplitDrawings()).Message);
            }
        }

        [Fact]
        public void RefreshLockedReachesRegisteredClientsOnly()
        {
            // The client registers under an empty group id; only the code refreshlocked becomes a
            // RefreshLocked message, and other codes send nothing to it.
            Client client = new Client();
            NotificationsManager.AddNotificationClient(client);
            try
            {
                exnServices srv = new exnServices();
                srv.SendNotification("OtherCode");
                Assert.Null(client.Last);
                srv.SendNotification("refreshlocked");
                Assert.Equal(ProjectViewNotificationCode.RefreshLocked, ((ProjectViewNotificationMessage)client.Last).Code);
            }
            finally { NotificationsManager.RemoveNotificationClient(client); }
        }
    }
}
