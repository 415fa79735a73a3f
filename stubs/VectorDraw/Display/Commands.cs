// Stand-in for the VectorDraw CAD engine (commands, actions and user input): plain working replacement, written from src/'s callers.
// The device: points the user would pick or type come from vdDocument.InputPoints, a queue the caller fills
// (a null entry ends a polyline like the Enter key). A command that finds the queue empty is cancelled.
using System;
using System.Collections.Generic;
using VectorDraw.Actions;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace VectorDraw.Actions
{
    // A running user action of a layout (the idle one is always first).
    public partial class BaseAction
    {
        internal vdLayout Layout;
        string[] mAccepted;

        public BaseAction() { Name = GetType().Name; }
        public BaseAction(vdLayout layout, string name) { Layout = layout; Name = name; }

        public string Name { get; set; }
        public gPoint MouseLocation { get; set; }
        public OsnapPoints OsnapPoints { get; private set; }
        public bool Visible { get; private set; }

        public string[] GetAcceptedStringValues() { return mAccepted; }
        internal void SetAcceptedStringValues(params string[] values) { mAccepted = values; }

        public void SetOsnapPoints(OsnapPoints points, object pickPoint) { OsnapPoints = points; }
        public void Hide() { Visible = false; }

        public void CancelAction(BaseAction action)
        {
            if (action == null || action.Layout == null) return;
            List<BaseAction> acts = action.Layout.Actions;
            int i = acts.IndexOf(action);
            if (i <= 0) return;
            acts.RemoveRange(i, acts.Count - i);
        }
    }

    public partial class ActionGetPoint : BaseAction { }
    public partial class ActionGetRectFromPointSelectDCS : BaseAction { }
    public partial class ActionPolyLine : BaseAction { }
}

namespace VectorDraw.Professional.ActionUtilities
{
    public partial class CmdMoveGripPoints : BaseAction { }

    // The document's commands; picks and typed points come from the document's input queue.
    public partial class vdCommandAction
    {
        readonly vdDocument mDoc;

        public vdCommandAction(vdDocument doc) { mDoc = doc; }

        public int OpenLoops { get { return mDoc.ActiveLayOut.Actions.Count - 1; } }

        public void Cancel()
        {
            List<BaseAction> acts = mDoc.ActiveLayOut.Actions;
            if (acts.Count > 1) acts.RemoveRange(1, acts.Count - 1);
        }

        // Sets the view direction by name: VTop, VBottom, VFront, VBack, VLeft, VRight.
        public bool View3D(string view)
        {
            int i = Array.IndexOf(new string[] { "VTOP", "VBOTTOM", "VFRONT", "VBACK", "VLEFT", "VRIGHT" }, (view ?? "").ToUpperInvariant());
            if (i < 0) return false;
            double[][] dirs = { new double[] { 0, 0, 1 }, new double[] { 0, 0, -1 }, new double[] { 0, -1, 0 }, new double[] { 0, 1, 0 }, new double[] { -1, 0, 0 }, new double[] { 1, 0, 0 } };
            mDoc.ActiveLayOut.ViewDir = new Vector(dirs[i][0], dirs[i][1], dirs[i][2]);
            mDoc.Redraw(true);
            return true;
        }

        public void RegenAll()
        {
            foreach (vdEntities ents in mDoc.AllEntityLists()) foreach (vdFigure f in ents) f.Update();
            mDoc.Redraw(true);
        }

        BaseAction Begin(BaseAction a, string actionName)
        {
            a.Layout = mDoc.ActiveLayOut;
            a.Name = actionName;
            mDoc.ActiveLayOut.Actions.Add(a);
            return a;
        }
        void End(BaseAction a) { a.CancelAction(a); }

        // The next picked point, or null when the queue is empty or holds the end mark.
        internal gPoint NextPoint(BaseAction a)
        {
            Queue<gPoint> q = mDoc.InputPoints;
            if (q.Count == 0) return null;
            gPoint p = q.Dequeue();
            if (p != null) { a.MouseLocation = new gPoint(p); mDoc.ActiveLayOut.OverAllActiveAction.MouseLocation = new gPoint(p); }
            return p;
        }

        // Adds a point to the active layout as a vdPoint: the given gPoint, or ("USER") the next input point.
        public bool CmdPoint(object point)
        {
            gPoint p = point as gPoint;
            BaseAction a = Begin(new ActionGetPoint(), "BaseAction_ActionGetPoint");
            try
            {
                if (p == null) p = NextPoint(a);
                if (p == null || mDoc.RaiseActionStart(a.Name)) return false;
                vdPoint pt = new vdPoint(mDoc, p);
                mDoc.ActiveLayOut.Entities.AddItem(pt);
                mDoc.ActionDrawFigure(pt);
                return true;
            }
            finally { End(a); }
        }

        /// <summary>
        /// The points argument is ignored in this stub, and vertices always come from the input
        /// queue, unlike the library's command, which can build the polyline from a given point
        /// collection instead of asking the user.
        /// </summary>
        public bool CmdPolyLine(object points)
        {
            return UserPolyline(true) != null;
        }

        public vdPolyline getUserPolyline() { return UserPolyline(false); }

        vdPolyline UserPolyline(bool add)
        {
            BaseAction a = Begin(new ActionPolyLine(), "BaseAction_ActionPolyLine");
            a.SetAcceptedStringValues("Close;C", "Undo;U");
            vdPolyline pl = new vdPolyline(mDoc);
            try
            {
                gPoint p;
                while ((p = NextPoint(a)) != null)
                {
                    if (pl.VertexList.Count == 0 && add) mDoc.ActiveLayOut.Entities.AddItem(pl);
                    pl.VertexList.Add(new Vertex(p));
                    pl.Update();
                    // A handler may end the polyline (for example at a number of segments).
                    if (mDoc.RaiseActionStart(a.Name)) break;
                }
                if (pl.VertexList.Count < 2)
                {
                    if (add) mDoc.ActiveLayOut.Entities.RemoveItem(pl);
                    return null;
                }
                if (add) mDoc.ActionDrawFigure(pl);
                return pl;
            }
            finally { End(a); }
        }

        List<vdFigure> Figures(object what)
        {
            List<vdFigure> r = new List<vdFigure>();
            if (what is string && string.Equals((string)what, "ALL", StringComparison.OrdinalIgnoreCase)) r.AddRange(mDoc.ActiveLayOut.Entities);
            else if (what is vdFigure) r.Add((vdFigure)what);
            else if (what is IEnumerable<vdFigure>) r.AddRange((IEnumerable<vdFigure>)what);
            r.RemoveAll(f => f == null || f.Deleted);
            return r;
        }

        // Moves the figures by the vector between two points (null points are picked from the input).
        public bool CmdMove(object selection, object fromPoint, object toPoint)
        {
            BaseAction a = Begin(new ActionGetPoint(), "BaseAction_ActionMove");
            try
            {
                List<vdFigure> figs = Figures(selection);
                gPoint p1 = fromPoint as gPoint ?? NextPoint(a);
                gPoint p2 = p1 == null ? null : (toPoint as gPoint ?? NextPoint(a));
                if (figs.Count == 0 || p2 == null || mDoc.RaiseActionStart(a.Name)) return false;
                Matrix m = new Matrix();
                m.TranslateMatrix(p2.x - p1.x, p2.y - p1.y, p2.z - p1.z);
                foreach (vdFigure f in figs) f.Transformby(m);
                mDoc.Redraw(false);
                return true;
            }
            finally { End(a); }
        }

        public bool CmdExplode(object figure)
        {
            bool any = false;
            foreach (vdFigure f in Figures(figure))
            {
                vdEntities parts = f.Explode();
                if (parts == null || parts.Count == 0) continue;
                vdEntities owner = OwnerList(f);
                int pos = owner.IndexOf(f);
                foreach (vdFigure p in parts) owner.InsertAt(++pos, p);
                f.Deleted = true;
                any = true;
            }
            if (any) mDoc.Redraw(false);
            return any;
        }

        vdEntities OwnerList(vdFigure f)
        {
            foreach (vdEntities ents in mDoc.AllEntityLists()) if (ents.Contains(f)) return ents;
            return mDoc.ActiveLayOut.Entities;
        }

        public bool CmdErase(object what)
        {
            List<vdFigure> figs = Figures(what);
            foreach (vdFigure f in figs) f.Deleted = true;
            mDoc.Redraw(false);
            return figs.Count > 0;
        }

        // External references: "D" detaches (deletes) the xref block of that name or file.
        public bool CmdXref(string option, string nameOrFile, object p1, object p2, object p3, double rotation)
        {
            foreach (vdBlock b in mDoc.Blocks)
            {
                if (b.Deleted || !b.IsXref) continue;
                bool match = string.Equals(b.Name, nameOrFile, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(b.ExternalReferencePath, nameOrFile, StringComparison.OrdinalIgnoreCase)
                    || (b.ExternalReference != null && string.Equals(b.ExternalReference.FileName, nameOrFile, StringComparison.OrdinalIgnoreCase));
                if (!match) continue;
                string opt = (option ?? "").ToUpperInvariant();
                if (opt == "D")
                {
                    foreach (vdPrimary ins in b.GetReferenceObjects()) ins.Deleted = true;
                    b.ExternalReference = null;
                    b.Deleted = true;
                    return true;
                }
                return false;
            }
            return false;
        }

        public static void ZoomIn_Ex(vdDocument doc) { doc.ViewSize = doc.ViewSize / 2; doc.Redraw(false); }
        public static void ZoomOut_Ex(vdDocument doc) { doc.ViewSize = doc.ViewSize * 2; doc.Redraw(false); }
        public static void ZoomE_Ex(vdDocument doc) { doc.ZoomExtents(); }
        public static void ZoomW_Ex(vdDocument doc)
        {
            BaseAction a = doc.CommandAction.Begin(new ActionGetRectFromPointSelectDCS(), "BaseAction_ActionZoomWindow");
            try
            {
                gPoint p1 = doc.CommandAction.NextPoint(a);
                gPoint p2 = p1 == null ? null : doc.CommandAction.NextPoint(a);
                if (p2 != null && !doc.RaiseActionStart(a.Name)) doc.ZoomWindow(p1, p2);
            }
            finally { doc.CommandAction.End(a); }
        }
    }

    public partial class vdActionUtility
    {
        readonly vdDocument mDoc;
        public vdActionUtility(vdDocument doc) { mDoc = doc; }

        // A rectangle (view coordinates) from the given corner and the next input point; allBox is true for a window
        // (second corner to the right: figures wholly inside), false for a crossing. False when cancelled.
        public bool getUserRectViewCS(gPoint firstCornerView, bool showRubber, ref Box box, ref bool allBox)
        {
            BaseAction a = new ActionGetRectFromPointSelectDCS();
            a.Layout = mDoc.ActiveLayOut;
            mDoc.ActiveLayOut.Actions.Add(a);
            try
            {
                gPoint p = mDoc.CommandAction.NextPoint(a);
                if (p == null || firstCornerView == null) return false;
                gPoint pv = mDoc.World2ViewMatrix.Transform(p);
                box = new Box(firstCornerView, pv);
                allBox = pv.x >= firstCornerView.x;
                return true;
            }
            finally { a.CancelAction(a); }
        }
    }
}

namespace VectorDraw.Professional.vdObjects
{
    using VectorDraw.Professional.ActionUtilities;

    public partial class vdMeterProgress
    {
        public string Text { get; private set; }
        public int Maximum { get; private set; }
        public bool Running { get; private set; }
        public void start(string text, int maximum) { Text = text; Maximum = maximum; Running = true; }
        public void stop() { Running = false; }
    }

    public partial class vdDocument
    {
        public delegate void ActionStartEventHandler(object sender, string actionName, ref bool cancel);
        // Raised when an action starts (a polyline: at each new vertex); a handler may cancel it.
        public event ActionStartEventHandler ActionStart;

        vdCommandAction mCommands;
        vdActionUtility mActionUtility;
        vdMeterProgress mMeter;
        Queue<gPoint> mInput;

        // The device: points picked or typed by the user, in world coordinates; null ends a polyline.
        public Queue<gPoint> InputPoints { get { return mInput ?? (mInput = new Queue<gPoint>()); } }
        public vdCommandAction CommandAction { get { return mCommands ?? (mCommands = new vdCommandAction(this)); } }
        public vdActionUtility ActionUtility { get { return mActionUtility ?? (mActionUtility = new vdActionUtility(this)); } }
        public vdMeterProgress MeterProgress { get { return mMeter ?? (mMeter = new vdMeterProgress()); } }
        public vdLayout ActionLayout { get { return ActiveLayOut; } }
        public OsnapMode osnapMode { get; set; }
        public bool OsnapModePreserve { get; set; }
        public bool OrthoMode { get; set; }
        public string ToolTipText { get; set; }

        internal bool RaiseActionStart(string actionName)
        {
            bool cancel = false;
            if (ActionStart != null) ActionStart(this, actionName, ref cancel);
            return cancel;
        }
    }
}
