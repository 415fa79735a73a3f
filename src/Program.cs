using System;
using System.IO;
using System.Windows.Forms;
using HostServices;
using ILVSLib;
using ILVSLib.Datastores;

namespace valleNia
{
    public static class Program
    {
        /// <summary>
        /// The host modules whose services the program uses (made by exnServices.GetService).
        /// </summary>
        public const string ServicesSpec = "ProjectsHostServices=exnHost.exnProjectsHostServices;" +
            "LibHostServices=exnHost.valleNiaHostServices;AppMngmntHostServices=exnHost.exnApplicationManagementHostServices";

        /// <summary>
        /// valleNia.exe [datastore file]: without a file, the user's application-data folder keeps one.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            ILVSLib.Notifications.NotificationsManager.AddNotificationClient(new ProjectsControl());
            string fileName = args.Length > 0 ? args[0] :
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "valleNia", "valleNia.db");
            // Initialize shows its own message when the services can't start.
            if (exnServices.Initialize(OpenDatastore(fileName)) != string.Empty) return;
            try
            {
                using (MainFrm frm = new MainFrm())
                {
                    ilLIB.MainForm = frm;
                    frm.PrepareControls(frm.BarManager);
                    Application.Run(frm);
                }
            }
            finally
            {
                exnServices.Terminate();
            }
        }

        /// <summary>
        /// The spec of the datastore in the file; a new file gets the program's tables (Schema.sql).
        /// </summary>
        public static DatastoreSpec OpenDatastore(string fileName)
        {
            fileName = Path.GetFullPath(fileName);
            if (!File.Exists(fileName))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                using (StreamReader sr = new StreamReader(typeof(Program).Assembly.GetManifestResourceStream("valleNia.Schema.sql")))
                    new Datastore(fileName).Execute(sr.ReadToEnd());
            }
            return new DatastoreSpec(fileName, ServicesSpec);
        }
    }
}
