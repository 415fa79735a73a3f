/*
 * Tests for business actions that lock rows while they are edited. Each test builds a temporary
 * store with a tItems table, wraps it in Services, and drives an ItemsAction through LoadData,
 * SaveChanges, ReleaseLocks and the warning for data that can't be edited. Locks are counted as
 * rows in exnObjectsInUse for table tItems, so holding and then releasing a lock shows as 1 and
 * then 0. A second user is played by switching ilLIB.AppFlags.UserId, and the id is put back in
 * finally so later tests see the original one.
 */
using System;
using System.Data;
using DevExpress.XtraEditors;
using HostServices;
using ILVSLib;
using ILVSLib.Datastores;
using Xunit;

// J31: business actions with locks, through a subclass as a caller writes one.
namespace valleNia.Tests
{
    public class BusinessActions
    {
        // An action on the rows of table tItems whose Code is "A".
        class ItemsAction : exnBaseAction
        {
            /// <summary>
            /// A null argument skips the assignment, so LoadData meets Services as the base class
            /// left it.
            /// </summary>
            public ItemsAction(Services services) : base(Guid.NewGuid()) { if (services != null) Services = services; }
            /// <summary>
            /// Together with ItemsCode this picks the one row of tItems whose Code is "A", which
            /// leaves row B out of the dataset and out of the lock.
            /// </summary>
            public override DataItem[] ActionItems { get { return new[] { new DataItem("tItems", "Code") }; } }
            public override string[] ItemsCode { get { return new[] { "A" }; } }
        }

        static Datastore Items(TestEnv env)
        {
            Datastore ds = new Datastore(env.FileName);
            ds.Execute("CREATE TABLE tItems (Code TEXT PRIMARY KEY, Qty REAL)");
            // Two rows are inserted so the tests can check that only A is loaded, locked and
            // changed while B keeps its 2.5.
            ds.Execute("INSERT INTO tItems (Code, Qty) VALUES (@p0, @p1), (@p2, @p3)", "A", 1.5, "B", 2.5);
            return ds;
        }
        static Services Services(TestEnv env) { return new Services(new ExnDataStores { Proj = env.Spec, AppMngmnt = env.Spec }); }
        /// <summary>
        /// Counts the lock rows for tItems in the same store file: 1 while an action holds A, 0
        /// after it releases.
        /// </summary>
        static int Locks(Datastore ds) { return ds.CreateAndLoadDatatable("l", "SELECT * FROM exnObjectsInUse WHERE ObjTable = 'tItems'").Rows.Count; }

        [Fact]
        public void LoadDataLocksSavesBackAndReleases()
        {
            using (var env = new TestEnv())
            {
                Datastore ds = Items(env);
                var act = new ItemsAction(Services(env));
                act.LoadData();
                Assert.True(act.DataLocked);
                DataTable dt = act.Dataset.Tables["tItems"];
                Assert.Equal(1, dt.Rows.Count);
                Assert.Equal(1, Locks(ds));
                dt.Rows[0]["Qty"] = 7.25;
                act.SaveChanges();
                // Ordering by Code puts A at row 0 and B at row 1, so the edited value and the
                // untouched one can be checked by index.
                DataTable back = ds.CreateAndLoadDatatable("t", "SELECT Code, Qty FROM tItems ORDER BY Code");
                Assert.Equal(7.25, Convert.ToDouble(back.Rows[0]["Qty"]));
                Assert.Equal(2.5, Convert.ToDouble(back.Rows[1]["Qty"]));
                act.ReleaseLocks();
                Assert.Equal(0, Locks(ds));
            }
        }

        // Another user can't lock the data and is told who edits them; after the release he can.
        [Fact]
        public void OtherUserIsWarnedUntilLockReleased()
        {
            string me = ilLIB.AppFlags.UserId;
            using (var env = new TestEnv())
            {
                Items(env);
                var mine = new ItemsAction(Services(env));
                var other = new ItemsAction(Services(env));
                try
                {
                    mine.LoadData();
                    // The second load runs under another id, so the store sees a different user
                    // asking for a row that is already locked.
                    ilLIB.AppFlags.UserId = "other-user";
                    other.LoadData();
                    Assert.False(other.DataLocked);
                    other.WarnIfDataNotEditable();
                    // The expected text is the DataAreLocked resource formatted with the id of the
                    // lock's holder, saved before the switch.
                    Assert.Equal(string.Format(ILStandardLIB.ilStandardLIB.RsrcMngr.GetStrRsrc("DataAreLocked"), me), XtraMessageBox.LastText);
                    // The release runs under the owner's id, and the other user's id is set again
                    // before the retry.
                    ilLIB.AppFlags.UserId = me;
                    mine.ReleaseLocks();
                    ilLIB.AppFlags.UserId = "other-user";
                    other.LoadData();
                    Assert.True(other.DataLocked);
                }
                finally { ilLIB.AppFlags.UserId = me; }
            }
        }

        // Locking info passed in: a named user means not editable (warned), none means editable (no warning).
        [Fact]
        public void PassLockingInfoDecidesTheWarning()
        {
            // Messages are recorded instead of shown, so the warning can be read from LastText and
            // Recorded.
            XtraMessageBox.RecordOnly = true;
            var act = new ItemsAction(null);
            int before = XtraMessageBox.Recorded.Count;
            act.PassLockingInfo("carol");
            Assert.False(act.DataLocked);
            act.WarnIfDataNotEditable();
            Assert.Contains("carol", XtraMessageBox.LastText);
            // With no name passed the data count as editable, so the second warning adds nothing
            // and the count grows only by the one message about carol.
            act.PassLockingInfo(null);
            Assert.True(act.DataLocked);
            act.WarnIfDataNotEditable();
            Assert.Equal(before + 1, XtraMessageBox.Recorded.Count);
        }

        [Fact]
        public void LoadDataWithoutServicesThrows()
        {
            var ex = Assert.ThrowsAny<ilException>(() => new ItemsAction(null).LoadData());
            Assert.Contains("Services has not been defined", ex.Message);
        }
    }
}
