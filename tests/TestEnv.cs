using System;
using System.IO;
using DevExpress.XtraEditors;
using HostServices;
using valleNia;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace valleNia.Tests
{
    /// <summary>
    /// A new datastore file with the program's tables and the application services started on it,
    /// as the start makes them; message boxes only recorded. Dispose terminates and deletes.
    /// </summary>
    public sealed class TestEnv : IDisposable
    {
        public TestEnv()
        {
            XtraMessageBox.RecordOnly = true;
            FileName = Path.Combine(Path.GetTempPath(), "valleNia-test-" + Guid.NewGuid().ToString("N") + ".db");
            Spec = Program.OpenDatastore(FileName);
            Assert.Equal("", exnServices.Initialize(Spec));
        }

        public string FileName { get; private set; }
        public DatastoreSpec Spec { get; private set; }

        public void Dispose()
        {
            exnServices.Terminate();
            ClearGlobals();
            try { File.Delete(FileName); } catch (IOException) { }
        }

        /// <summary>
        /// Terminate leaves the libraries' application object set: tests that follow must not reach
        /// a terminated one.
        /// </summary>
        public static void ClearGlobals()
        {
            HostServices.CommonInfo.exnServices = null;
            ILVSLib.ilLIB.ApplicationGlobalObject = null;
            ILStandardLIB.ilStandardLIB.ApplicationGlobalObject = null;
        }
    }
}
