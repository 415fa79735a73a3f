/*
 * Tests for the core library: undo action lists and their LayoutModified notifications, slope
 * parsing, number comparison and rounding, measurement line widths and their images,
 * dirty-tracking setters, application flags and units, the service message path, and the table
 * cell id stored in drawing documents. LogAction implements IAction and writes its name to a
 * shared static log when undone, so the tests can assert the order of undos. LayoutCounter
 * registers with NotificationsManager when built and counts LayoutModified messages until it is
 * disposed; Take reads and resets the count between steps. Dirty exposes the protected sv setters
 * of BaseObject.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using ILStandardLIB;
using ILVSLib;
using ILVSLib.Notifications;
using VectorDraw.Professional.vdObjects;
using Xunit;

namespace valleNia.Tests
{
    /// <summary>An editor action as the editor hands it in: logs its undo.</summary>
    public class LogAction : IAction
    {
        /// <summary>
        /// Static and shared by all tests, so each test that reads it clears it first.
        /// </summary>
        public static List<string> Log = new List<string>();
        /// <summary>
        /// Takes object so that CreateAction can build it from its parameter; HasChanges starts
        /// true, so Add keeps the action unless a test turns it off.
        /// </summary>
        public LogAction(object name) { Name = (string)name; HasChanges = true; }
        public string Name; public object Info; public bool Throw;
        public IActionsList Actions { get; set; }
        public bool HasChanges { get; set; }
        public void StoreActionInfo(object info, bool isSource) { Info = info; }
        /// <summary>
        /// The name is logged before the throw, so a failing undo still shows in the log.
        /// </summary>
        public void Undo(IUndoInfo undoInfo) { Log.Add(Name); if (Throw) throw new InvalidOperationException(Name); }
        public void Redo() { }
    }

    /// <summary>Counts the LayoutModified messages while registered.</summary>
    public sealed class LayoutCounter : INotificationClient, IDisposable
    {
        public int Count;
        public LayoutCounter() { NotificationsManager.AddNotificationClient(this); }
        public Guid NtfctnClientId { get; } = Guid.NewGuid();
        public Guid NtfctnGroupId { get { return Guid.Empty; } }
        public NotificationClientClass NtfctnClass { get { return NotificationClientClass.Application; } }
        public bool HandleNotification(INotificationMessage m)
        {
            var am = m as ApplicationNotificationMessage;
            if (am != null && am.Code == ApplicationNotificationCode.LayoutModified) Count++;
            return false;
        }
        /// <summary>
        /// Returns the count since the last Take and resets it, so each assertion covers one step.
        /// </summary>
        public int Take() { int c = Count; Count = 0; return c; }
        /// <summary>
        /// Unregisters, so the counter stops receiving messages once the using block ends.
        /// </summary>
        public void Dispose() { NotificationsManager.RemoveNotificationClient(this); }
    }

    public class Dirty : BaseObject
    {
        public string S; public int I; public double D; public byte[] B; public Guid G; public object O;
        /// <summary>
        /// Each wrapper returns what its sv setter returns, true when the setter reports a change,
        /// and in that case the object becomes dirty.
        /// </summary>
        public bool Str(string v) { return svStr(ref S, v); }
        public bool Int(int v) { return svInt(ref I, v); }
        public bool Dbl(double v) { return svDouble(ref D, v); }
        public bool Arr(byte[] v) { return svByteArr(ref B, v); }
        public bool Gid(Guid v) { return svGuid(ref G, v); }
        public bool Obj(object v) { return svObject(ref O, v); }
    }

    public class CoreTests
    {
        static LogAction A(string n) { return new LogAction(n); }

        // J11: nested lists are undone newest first and fully; every change tells LayoutModified
        [Fact]
        public void UndoTakesNewestFirstAndEmptiesNestedLists()
        {
            LogAction.Log.Clear();
            using (var lc = new LayoutCounter())
            {
                // Creating a list sends one LayoutModified message.
                var root = new ActionsList(null);
                Assert.Equal(1, lc.Take());
                // Builds the requested list type and makes root its parent.
                var inner = ActionsList.CreateActionList(typeof(MoveFigureActionsList), root);
                Assert.IsType<MoveFigureActionsList>(inner);
                Assert.Same(root, inner.ParentActionsList);
                root.Add(A("a1"), "i1");
                inner.Add(A("b1"), null); inner.Add(A("b2"), null);
                root.Add(inner, null); root.Add(A("a2"), null);
                Assert.Equal(6, lc.Take());   // the inner list's Clear and five adds
                // The info passed to Add reaches the action through StoreActionInfo.
                Assert.Equal("i1", ((LogAction)root.Items[0]).Info);
                // Undo takes the newest entry, a2.
                root.Undo(null);
                Assert.Equal(new[] { "a2" }, LogAction.Log);
                Assert.Equal(1, lc.Take());
                root.Undo(null);   // the nested list: each inner undo tells, then the outer one
                Assert.Equal(new[] { "a2", "b2", "b1" }, LogAction.Log);
                // One outer Undo empties the nested list completely, b2 before b1.
                Assert.False(inner.HasItems);
                Assert.Equal(3, lc.Take());
                root.Undo(null); root.Undo(null);   // the last undo finds nothing: no message
                Assert.Equal(new[] { "a2", "b2", "b1", "a1" }, LogAction.Log);
                Assert.False(root.HasItems);
                Assert.Equal(1, lc.Take());
            }
        }

        [Fact]
        public void AddSkipsNullAndUnchangedAndKeepsFifty()
        {
            using (var lc = new LayoutCounter())
            {
                // The first Take drops the message sent when the list was created.
                var l = new DeleteFiguresActionsList(null);
                lc.Take();
                // A null action is ignored and sends no message.
                l.Add(null, null);
                var same = A("same"); same.HasChanges = false;
                l.Add(same, "x", true);   // info stored, but nothing to undo: not kept
                Assert.Equal("x", same.Info);
                Assert.False(l.HasItems);
                Assert.Equal(0, lc.Take());
                l.Add(same, null);   // without the check it is kept
                // With same kept, forty-nine more entries make fifty, one message each.
                for (int i = 2; i <= 50; i++) l.Add(A("n" + i), null);
                Assert.Equal(50, l.Items.Count);
                Assert.Equal(50, lc.Take());
                l.Add(A("n51"), null);   // the 51st drops the oldest entry
                Assert.Equal(50, l.Items.Count);
                Assert.Equal("n2", ((LogAction)l.Items[0]).Name);
                Assert.Equal("n51", ((LogAction)l.Items[49]).Name);
                // One add at the limit gives two messages.
                Assert.Equal(2, lc.Take());
                // DeleteLast removes Items[0], the oldest entry n2, so n3 moves to the front.
                l.DeleteLast();
                Assert.Equal("n3", ((LogAction)l.Items[0]).Name);
                l.Clear();
                Assert.False(l.HasItems);
                // DeleteLast and Clear sent one message each.
                Assert.Equal(2, lc.Take());
                // On an empty list DeleteLast sends no message.
                l.DeleteLast();
                Assert.Equal(0, lc.Take());
            }
        }

        [Fact]
        public void UndoRemovesAFailingOrUnknownEntry()
        {
            LogAction.Log.Clear();
            using (var lc = new LayoutCounter())
            {
                var l = new PasteMsrmntsActionsList(null);
                l.Add(A("ok"), null);
                // Add accepts any object, here a string, which Undo can't treat as an action.
                l.Add("not an action", null);
                var bad = A("bad"); bad.Throw = true;
                l.Add(bad, null);
                lc.Take();
                // The exception from the failing action reaches the caller, and its entry is
                // removed anyway: three entries become two.
                Assert.Throws<InvalidOperationException>(() => l.Undo(null));
                Assert.Equal(2, l.Items.Count);
                // The string entry is removed and reported with ilSNHException, leaving one entry.
                Assert.Equal("Action item not defined", Assert.Throws<ilSNHException>(() => l.Undo(null)).Message);
                Assert.Single(l.Items);
                // Neither failed undo sent a LayoutModified message.
                Assert.Equal(0, lc.Take());
                l.Undo(null);
                // bad was logged before it threw; ok is undone last.
                Assert.Equal(new[] { "bad", "ok" }, LogAction.Log);
            }
        }

        [Fact]
        public void CreateActionMakesTheTypeFromItsParameter()
        {
            // CreateAction builds the type and passes its parameter to the constructor.
            var a = ActionsList.CreateAction(typeof(LogAction), "made") as LogAction;
            Assert.Equal("made", a.Name);
            Assert.Null(ActionsList.CreateAction(typeof(DeleteFiguresActionsList), null));   // made, but not an IAction
            // CreateActionList returns null for a type that is not an actions list.
            Assert.Null(ActionsList.CreateActionList(typeof(LogAction), "x"));
        }

        // J29
        [Fact]
        public void GetSlopeTakesDegreesOrRatio()
        {
            // A blank text and a padded zero both give 0.
            Assert.Equal(0.0, numericExt.GetSlope(" 0 "));
            Assert.Equal(0.0, numericExt.GetSlope(""));
            Assert.Equal(30.5, numericExt.GetSlope("30.5"));
            // A ratio a/b becomes the angle in degrees whose tangent is a/b, rounded to two
            // places: atan(1/3) is 18.4349…, which gives 18.43.
            Assert.Equal(45.0, numericExt.GetSlope("1/1"));
            Assert.Equal(18.43, numericExt.GetSlope("1/3"));
            string msg = ilStandardLIB.RsrcMngr.GetStrRsrc("ErrorInSlope");
            Assert.StartsWith("The slope is not valid", msg);
            // Each rejected text throws ilMessageException with the ErrorInSlope text: 90 degrees,
            // a negative value, non-numeric text, a zero or negative part in a ratio, and a very
            // steep ratio.
            foreach (string bad in new[] { "90", "-5", "abc", "0/1", "1/-2", "100000/1" })
                Assert.Equal(msg, Assert.Throws<ilMessageException>(() => numericExt.GetSlope(bad)).Message);
        }

        [Fact]
        public void NumbersCompareWithinEpsilonAndRoundHalfAway()
        {
            // The default tolerance lies between 1e-10 and 1e-8; a third argument sets it
            // directly.
            Assert.True(1.0.IsEqual(1.0 + 1e-10));
            Assert.False(1.0.IsEqual(1.0 + 1e-8));
            Assert.True(1.0.IsEqual(1.05, 0.1));
            Assert.True(1e-10.IsZero());
            Assert.False(1e-8.IsZero());
            // The decimal overload keeps to the same threshold.
            Assert.True(0.0000000001m.IsZero());
            Assert.False(0.00000001m.IsZero());
            // Returns true for -5 against 3, so it is not a plain signed comparison.
            Assert.True((-5.0).IsGreater(3.0));
            // Rnd rounds halves away from zero: 2.5 becomes 3 and 2.345m becomes 2.35, where
            // banker's rounding would give 2 and 2.34.
            Assert.Equal(3.0, 2.5.Rnd(0));
            Assert.Equal(0.13, 0.125.Rnd(2));
            Assert.Equal(2.35m, 2.345m.Rnd(2));
            // GetAccuracy(3) gives 10 to the power -3, compared to twelve places.
            Assert.Equal(0.001, 3.GetAccuracy(), 12);
        }

        [Fact]
        public void NextLineWidthStepsTwoAndFallsBackToTheLast()
        {
            // From 35 the result moves two places on, past 40, to 50.
            Assert.Equal(50, MsrmntLines.GetNextLineWidth(35));
            Assert.Equal(200, MsrmntLines.GetNextLineWidth(140));   // the absolute value
            Assert.Equal(211, MsrmntLines.GetNextLineWidth(-200));   // no step past the end: the last
            Assert.Equal(211, MsrmntLines.GetNextLineWidth(37));   // not listed
            // 158 is the largest width returned; the 1000 entry of the image list is not counted
            // as a width.
            Assert.Equal(158, MsrmntLines.GetMaxLineWidth());
        }

        [Fact]
        public void LineWeightsHaveTaggedImagesAndInvisibleLast()
        {
            var ri = new RepositoryItemImageComboBox();
            MsrmntLines.BuildLineWeights(ri);
            var imgs = MsrmntLines.BuildLineWeights(ri);   // a second build replaces the items
            var tags = new List<int>();
            foreach (Image im in imgs.Images) tags.Add((int)im.Tag);
            // Twelve images are tagged with their widths, with 1000 last for the invisible weight;
            // the combo gets one item per image and a drop-down of twelve rows.
            Assert.Equal(new[] { 35, 40, 50, 60, 70, 80, 90, 100, 120, 140, 158, 1000 }, tags);
            Assert.Equal(12, ri.Items.Count);
            Assert.Equal(12, ri.DropDownRows);
            Assert.Same(imgs, ri.SmallImages);
            Assert.Equal(1000, ri.Items[11].Value);
            Assert.Equal(11, ri.Items[11].ImageIndex);
            // Images are also keyed as img plus the width, so index 7 and img100 are the same
            // image.
            Assert.Same(imgs.Images[7], imgs.Images["img100"]);
            var b = (Bitmap)imgs.Images["img100"];   // width 100: a 5 px black line in the middle, inset 10 px
            Assert.Equal(new Size(150, 16), b.Size);
            // Bitmaps are 150 by 16 and the line covers the middle rows, so (75,7) is black while
            // row 2 above it and column 3 inside the 10 px inset stay white.
            Assert.Equal(Color.Black.ToArgb(), b.GetPixel(75, 7).ToArgb());
            Assert.Equal(Color.White.ToArgb(), b.GetPixel(75, 2).ToArgb());
            Assert.Equal(Color.White.ToArgb(), b.GetPixel(3, 8).ToArgb());
            var inv = (Bitmap)imgs.Images["img1000"];   // the text picture has ink near its middle
            bool ink = false;
            // Any pixel darker than half brightness in the middle region counts as ink.
            for (int x = 40; x < 110; x++) for (int y = 3; y < 13; y++) ink |= inv.GetPixel(x, y).GetBrightness() < 0.5;
            Assert.True(ink);
        }

        // J30
        [Fact]
        public void SvSettersMarkDirtyOnlyOnARealChange()
        {
            var o = new Dirty();
            // Values equal to the defaults report no change: a null string, 0, a double within
            // tolerance of 0 that leaves D at 0, a null array and Guid.Empty.
            Assert.False(o.Str(null)); Assert.False(o.Int(0)); Assert.False(o.Dbl(1e-10)); Assert.Equal(0.0, o.D);
            Assert.False(o.Arr(null)); Assert.False(o.Gid(Guid.Empty));
            Assert.False(o.IsDirty);
            Assert.True(o.Str("a")); Assert.True(o.IsDirty); o.SetIsClean();
            // The string comparison is case sensitive, and null after a value counts as a change.
            Assert.False(o.Str("a")); Assert.True(o.Str("A")); Assert.Equal("A", o.S); Assert.True(o.Str(null)); o.SetIsClean();
            Assert.True(o.Int(2)); Assert.True(o.Dbl(0.5)); Assert.True(o.Gid(Guid.NewGuid()));
            var arr = new byte[] { 1, 2 };
            Assert.True(o.Arr(arr)); o.SetIsClean();
            Assert.False(o.Arr(new byte[] { 1, 2 })); Assert.Same(arr, o.B);   // same content: the old array stays
            // A double within tolerance of the stored 0.5 is no change, and 0.5 stays stored.
            Assert.False(o.Int(2)); Assert.False(o.Dbl(0.5 + 1e-10)); Assert.Equal(0.5, o.D);
            Assert.False(o.IsDirty);
            Assert.True(o.Arr(new byte[] { 1, 3 })); o.SetIsClean();
            Assert.True(o.Arr(null)); o.SetIsClean();
            Assert.True(o.Obj(null));   // no comparison: always a change
            Assert.True(o.IsDirty);
        }

        // J32
        [Fact]
        public void FlagsDefaultAndUnitsFollowTheSettings()
        {
            // The shared settings and the shared flags are both changed here, so finally sets
            // Metric back, allows reset again and resets the flags.
            var ms = MeasurementSettings.MsrmntSettings;
            AppSpecFlags f = AppSpec.Flags;
            Assert.Same(f, AppSpec.Flags);
            try
            {
                ms.UnitsType = UnitsLIB.Imperial;
                // A new flags object takes its units system from the current settings.
                var n = new AppSpecFlags();
                Assert.Equal("Imperial", n.UnitsSystem);
                Assert.Equal(UnitsLIB.Imperial, n.GetUnitsSystem());
                Assert.True(n.AllowResetUnitsSystem && n.DrawingBackgroundColorIsBlack && n.WBSHyperlinkAvailable);
                Assert.False(n.HideDBOps || n.HideHelp || n.HideNewProject || n.EnableMeasurementFigureAnalysis);
                Assert.Equal("", n.ProjectCode);
                Assert.Null(n.DockPanelText);
                ms.UnitsType = UnitsLIB.Metric;
                f.ResetUnitsSystem();
                Assert.Equal("Metric", f.UnitsSystem);
                // With reset disallowed, ResetUnitsSystem keeps Metric even though the settings
                // now say Imperial.
                f.AllowResetUnitsSystem = false;
                ms.UnitsType = UnitsLIB.Imperial;
                f.ResetUnitsSystem();
                Assert.Equal("Metric", f.UnitsSystem);
                Assert.Equal(UnitsLIB.Metric, f.GetUnitsSystem());
            }
            finally
            {
                ms.UnitsType = UnitsLIB.Metric;
                f.AllowResetUnitsSystem = true;
                f.ResetUnitsSystem();
            }
        }

        class FrmIntfc : IMainFrmIntfc
        {
            public string Got;
            /// <summary>
            /// Records the id and the text as id:text for the callback check.
            /// </summary>
            public void HandleClientMessage(int msgId, string message) { Got = msgId + ":" + message; }
        }

        [Fact]
        public void ExnServiceMessageIsDroppedWithoutTheDuplexPipe()
        {
            // Messages are recorded instead of shown, and the record is emptied so the count
            // starts from zero.
            XtraMessageBox.RecordOnly = true;
            XtraMessageBox.Recorded.Clear();
            AppSpec.ExnServiceSendMessage(1, "hello");   // the client cannot be made: a message, nothing sent
            Assert.Single(XtraMessageBox.Recorded);
            Assert.StartsWith("CreateExnServiceClient error : ", XtraMessageBox.Recorded[0]);
            // With Debug set, each access tries to create the client again without a new message.
            ExnServiceClient.Debug = true;
            try
            {
                Assert.Null(AppSpec.exnServiceClient);   // each access tries again, now quietly
                Assert.Single(XtraMessageBox.Recorded);
            }
            finally { ExnServiceClient.Debug = false; }
            var fi = new FrmIntfc();
            ilLIB.MainFrmIntfc = fi;
            // The callback hands the id and the text to ilLIB.MainFrmIntfc, which is cleared in
            // finally so other tests don't reach this interface.
            try { new ExnServiceCallBack().SendCallbackMessage(7, "back"); }
            finally { ilLIB.MainFrmIntfc = null; }
            Assert.Equal("7:back", fi.Got);
        }

        // J33
        [Fact]
        public void TableCellIdTravelsWithTheDocument()
        {
            var doc = new VectorDraw.Professional.Components.vdDocumentComponent().Document;
            // The cell id is stored as an extended property so the test can see it survive the
            // document's round trip through a data row.
            doc.XProperties.Add(new vdXProperty("cell", new TableCellID(3, 7)));
            var t = new DataTable();
            t.Columns.Add("DRNGGID"); t.Columns.Add("DRNGDoc", typeof(byte[])); t.Columns.Add("DRNGOriginalPath");
            DataRow r = t.NewRow(); r["DRNGGID"] = Guid.NewGuid().ToString(); r["DRNGOriginalPath"] = "";
            vdDocumentExt.DocToDataRow(doc, r);
            vdDocument back = vdDocumentExt.DocFromDataRow(r);
            var id = (TableCellID)back.XProperties.FindName("cell").PropValue;
            Assert.Equal(3, id.Row); Assert.Equal(7, id.Column);
            // The loaded document finds the three custom types by name through its activator and
            // lists them as proxy classes.
            foreach (Type ty in new[] { typeof(vdAlcCell), typeof(vdAlcTable), typeof(TableCellID) })
            {
                Assert.Same(ty, back.Activator.FindType(ty.Name));
                Assert.Contains(ty, back.ProxyClasses);
            }
            vdUtils.UpdateCustomObjectsNamespaces(null);
        }

        [Fact]
        public void TableCellIdKeepsAMissingPartAndRejectsText()
        {
            var id = new TableCellID(2, 5);
            // A single number replaces only the row and the column 5 stays; null leaves both parts
            // as they are.
            id.FromString("9");
            Assert.Equal("9,5", id.ToString(null));
            id.FromString(null);
            Assert.Equal("9,5", id.ToString(null));
            // Text that is not a number throws FormatException.
            Assert.Throws<FormatException>(() => id.FromString("x,1"));
        }
    }
}
