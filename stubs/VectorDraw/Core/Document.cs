// Stand-in for the VectorDraw CAD engine (vdDocument core: tables, layouts, handles, state stacks): plain working replacement, written from src/'s callers.
using System;
using System.Collections.Generic;
using System.Drawing;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;

namespace VectorDraw.Professional.vdObjects
{
    /// <summary>
    /// A drawing: layers, blocks, styles, layouts with their entities, handles. File IO, view, commands and
    /// events live in the IO/Display part of this partial class.
    /// </summary>
    public partial class vdDocument : vdPrimary
    {
        public enum LockLayerMethodEnum { DisableAll = 0, LockOTHER = 1, LockDXF = 2, EnableAll = 3 }

        readonly Dictionary<ulong, vdPrimary> mHandles = new Dictionary<ulong, vdPrimary>();
        vdLayout mActiveLayOut;
        bool mFreezeModify;

        vdLayers mLayers; vdBlocks mBlocks; vdTextstyles mTextStyles; vdDimstyles mDimStyles; vdLineTypes mLineTypes;
        vdImages mImages; vdCollections.vdSelections mSelections; vdLayouts mLayOuts; vdLayout mModel;

        // Setting a table (as a reader does) makes it and its items belong to this document.
        public vdLayers Layers { get { return mLayers; } set { mLayers = Own(value); } }
        public vdBlocks Blocks { get { return mBlocks; } set { mBlocks = Own(value); } }
        public vdTextstyles TextStyles { get { return mTextStyles; } set { mTextStyles = Own(value); } }
        public vdDimstyles DimStyles { get { return mDimStyles; } set { mDimStyles = Own(value); } }
        public vdLineTypes LineTypes { get { return mLineTypes; } set { mLineTypes = Own(value); } }
        public vdImages Images { get { return mImages; } set { mImages = Own(value); } }
        public vdCollections.vdSelections Selections { get { return mSelections; } set { mSelections = value; if (value != null) value.Document = this; } }
        public vdLayouts LayOuts { get { return mLayOuts; } set { mLayOuts = Own(value); } }
        public vdLayout Model { get { return mModel; } set { mModel = value; if (value != null) value.Document = this; } }

        T Own<T>(T table) where T : System.Collections.IEnumerable
        {
            if (table == null) return table;
            table.GetType().GetProperty("Document").SetValue(table, this, null);
            foreach (object o in table) { vdPrimary p = o as vdPrimary; if (p != null) p.Document = this; }
            return table;
        }
        public vdLayout ActiveLayOut { get { return mActiveLayOut ?? Model; } set { mActiveLayOut = value; } }
        public vdLayer ActiveLayer { get; set; }
        public vdColor ActivePenColor { get; set; }
        public vdLineType ActiveLineType { get; set; }
        public VdConstLineWeight ActiveLineWeight { get; set; }
        public vdTextstyle ActiveTextStyle { get; set; }
        public vdDimstyle ActiveDimStyle { get; set; }
        public vdHatchProperties ActiveHatchProperties { get; set; }
        public ulong HandleCounter { get; set; }

        public vdUndoHistory UndoHistory { get; private set; }
        public bool FreezeActions { get; set; }
        public vdValueStack<bool> FreezeActionsStack { get; private set; }
        public vdValueStack<bool> FreezeModifyEvents { get; private set; }
        public LockLayerMethodEnum LockLayerMethod { get; set; }
        public vdValueStack<LockLayerMethodEnum> LockLayerMethodStack { get; private set; }
        public vdActivator Activator { get; private set; }
        public List<Type> ProxyClasses { get; private set; }
        /// <summary>User coordinate system to world (identity: the user works in world coordinates).</summary>
        public Matrix User2WorldMatrix { get { return new Matrix(); } }

        public override vdDocument Document { get { return this; } set { } }

        /// <summary>Referenced documents of the external-reference blocks.</summary>
        public List<vdDocument> ExternalReferences
        {
            get
            {
                List<vdDocument> r = new List<vdDocument>();
                foreach (vdBlock b in Blocks) if (!b.Deleted && b.ExternalReference != null && !r.Contains(b.ExternalReference)) r.Add(b.ExternalReference);
                return r;
            }
        }

        public vdDocument()
        {
            UndoHistory = new vdUndoHistory();
            FreezeActionsStack = new vdValueStack<bool>(() => FreezeActions, v => FreezeActions = v);
            FreezeModifyEvents = new vdValueStack<bool>(() => mFreezeModify, v => mFreezeModify = v);
            LockLayerMethodStack = new vdValueStack<LockLayerMethodEnum>(() => LockLayerMethod, v => LockLayerMethod = v);
            LockLayerMethod = LockLayerMethodEnum.LockOTHER;
            Activator = new vdActivator();
            ProxyClasses = new List<Type>();
            CreateTables();
            EnsureDefaults();
        }

        void CreateTables()
        {
            mHandles.Clear();
            HandleCounter = 0;
            Layers = new vdLayers { Document = this };
            Blocks = new vdBlocks { Document = this };
            TextStyles = new vdTextstyles { Document = this };
            DimStyles = new vdDimstyles { Document = this };
            LineTypes = new vdLineTypes { Document = this };
            Images = new vdImages { Document = this };
            Selections = new vdCollections.vdSelections { Document = this };
            LayOuts = new vdLayouts { Document = this };
            Model = new vdLayout { Name = "Model" };
            Model.SetUnRegisterDocument(this);
            mActiveLayOut = null;
            ActiveLayer = null; ActiveTextStyle = null; ActiveDimStyle = null; ActiveLineType = null;
            ActivePenColor = new vdColor(vdColor.ColorType.ctByLayer);
            ActiveLineWeight = VdConstLineWeight.LW_BYLAYER;
            ActiveHatchProperties = new vdHatchProperties();
        }

        /// <summary>Empties the document (tables, layouts, handles) and recreates the defaults.</summary>
        public void ClearAll()
        {
            XProperties.RemoveAll();
            CreateTables();
            EnsureDefaults();
        }

        /// <summary>Makes sure layer "0", line types, the "Standard" styles and the model layout exist and are current.</summary>
        public void EnsureDefaults()
        {
            if (Model == null) { Model = new vdLayout { Name = "Model" }; Model.SetUnRegisterDocument(this); }
            AddLineType("BYLAYER"); AddLineType("BYBLOCK"); AddLineType("CONTINUOUS"); AddLineType("SOLID");
            AddLineType("DASHED", 0.5, -0.25); AddLineType("DASHED0", 0.25, -0.125); AddLineType("HIDDEN", 0.25, -0.125);
            AddLineType("DOT", 0, -0.25); AddLineType("DASHDOT", 0.5, -0.25, 0, -0.25); AddLineType("CENTER", 1.25, -0.25, 0.25, -0.25);
            AddLineType("INVISIBLE");
            vdLayer l0 = Layers.FindName("0");
            if (l0 == null)
            {
                l0 = new vdLayer { Name = "0" };
                l0.SetUnRegisterDocument(this);
                l0.setDocumentDefaults();
                Layers.Insert(0, l0);
            }
            if (ActiveLayer == null || ActiveLayer.Deleted) ActiveLayer = l0;
            if (TextStyles.FindName("Standard") == null) TextStyles.Add("Standard");
            if (ActiveTextStyle == null || ActiveTextStyle.Deleted) ActiveTextStyle = TextStyles.FindName("Standard");
            if (DimStyles.FindName("Standard") == null) DimStyles.Add("Standard").TextStyle = ActiveTextStyle;
            if (ActiveDimStyle == null || ActiveDimStyle.Deleted) ActiveDimStyle = DimStyles.FindName("Standard");
            if (ActiveLineType == null) ActiveLineType = LineTypes.FindName("BYLAYER");
            if (ActivePenColor == null) ActivePenColor = new vdColor(vdColor.ColorType.ctByLayer);
            if (ActiveHatchProperties == null) ActiveHatchProperties = new vdHatchProperties();
            if (mActiveLayOut != null && mActiveLayOut.Deleted) mActiveLayOut = null;
        }

        /// <summary>Adds a line type with its dash pattern (positive dash, negative gap) when missing.</summary>
        void AddLineType(string name, params double[] pattern)
        {
            if (LineTypes.FindName(name) != null) return;
            vdLineType lt = LineTypes.Add(name);
            lt.Segments.AddRange(pattern);
        }

        // ---- handles

        /// <summary>Gives the object the next free handle of this document and registers it.</summary>
        public void RegisterNewHandle(vdPrimary obj)
        {
            if (obj == null || obj == this) return;
            do { HandleCounter++; } while (mHandles.ContainsKey(HandleCounter));
            obj.Handle = new vdHandle(HandleCounter);
            mHandles[HandleCounter] = obj;
        }
        /// <summary>Registers the object under the given handle (it takes that handle).</summary>
        public void RegisterObjectHandle(vdPrimary obj, vdHandle handle)
        {
            if (obj == null || handle == null) return;
            if (obj.Handle != null && obj.Handle.Value != 0)
            {
                vdPrimary old;
                if (mHandles.TryGetValue(obj.Handle.Value, out old) && old == obj) mHandles.Remove(obj.Handle.Value);
            }
            obj.Handle = new vdHandle(handle.Value);
            mHandles[handle.Value] = obj;
            if (handle.Value > HandleCounter) HandleCounter = handle.Value;
        }
        public vdPrimary FindFromHandle(vdHandle handle, Type type)
        {
            if (handle == null) return null;
            vdPrimary p;
            if (!mHandles.TryGetValue(handle.Value, out p) || p.HandleId != handle.Value) return null;
            if (type != null && !type.IsInstanceOfType(p)) return null;
            return p;
        }
        public vdPrimary FindFromHandle(ulong handle) { return FindFromHandle(new vdHandle(handle), null); }

        // ---- contents

        /// <summary>Entity lists of the model, the paper layouts and the blocks.</summary>
        public List<vdEntities> AllEntityLists()
        {
            List<vdEntities> r = new List<vdEntities>();
            r.Add(Model.Entities);
            foreach (vdLayout l in LayOuts) r.Add(l.Entities);
            // an xref's figures belong to its own drawing
            foreach (vdBlock b in Blocks) if (b.ExternalReference == null) r.Add(b.Entities);
            return r;
        }

        /// <summary>Every object of the document: tables and the entities of layouts and blocks (nested too when asked).</summary>
        public vdPrimariesList GetPrimaries(bool includeNested)
        {
            vdPrimariesList r = new vdPrimariesList();
            foreach (vdLayer o in Layers) r.Add(o);
            foreach (vdLineType o in LineTypes) r.Add(o);
            foreach (vdTextstyle o in TextStyles) r.Add(o);
            foreach (vdDimstyle o in DimStyles) r.Add(o);
            foreach (vdImageDef o in Images) r.Add(o);
            foreach (vdBlock o in Blocks) r.Add(o);
            r.Add(Model);
            foreach (vdLayout o in LayOuts) r.Add(o);
            foreach (vdEntities ents in AllEntityLists())
                foreach (vdFigure f in ents)
                {
                    r.Add(f);
                    if (includeNested)
                    {
                        vdLeader ld = f as vdLeader;
                        vdInsert ins = f as vdInsert;
                        if (ld != null && ld.LeaderMText != null) r.Add(ld.LeaderMText);
                        if (ins != null && ins.Attributes != null) foreach (vdAttrib a in ins.Attributes) r.Add(a);
                    }
                }
            return r;
        }

        /// <summary>Removes every object marked deleted from the layouts, blocks and tables.</summary>
        public void ClearEraseItems()
        {
            foreach (vdEntities ents in AllEntityLists()) ents.RemoveDeleted();
            foreach (vdSelection s in Selections) s.RemoveDeleted();
            Selections.RemoveAll(s => s.Deleted);
            Layers.RemoveAll(o => o.Deleted);
            Blocks.RemoveAll(o => o.Deleted);
            TextStyles.RemoveAll(o => o.Deleted);
            DimStyles.RemoveAll(o => o.Deleted);
            LineTypes.RemoveAll(o => o.Deleted);
            Images.RemoveAll(o => o.Deleted);
            LayOuts.RemoveAll(o => o.Deleted);
            List<ulong> dead = new List<ulong>();
            foreach (KeyValuePair<ulong, vdPrimary> kv in mHandles) if (kv.Value.Deleted) dead.Add(kv.Key);
            foreach (ulong h in dead) mHandles.Remove(h);
            EnsureDefaults();
        }

        public void ClearLayoutEntities(vdLayout layout)
        {
            if (layout == null) return;
            foreach (vdFigure f in layout.Entities)
            {
                vdPrimary p;
                if (f.Handle != null && mHandles.TryGetValue(f.Handle.Value, out p) && p == f) mHandles.Remove(f.Handle.Value);
            }
            layout.Entities.RemoveAll();
        }

        /// <summary>Copies the selection's figures (from another document) into the active layout, with their layers, blocks and styles.</summary>
        public void MergeSelection(vdSelection sel)
        {
            if (sel == null) return;
            foreach (vdFigure f in sel.ToArray())
            {
                if (f == null || f.Deleted) continue;
                ActiveLayOut.Entities.AddItem(ImportFigure(f));
            }
        }

        /// <summary>A copy of a figure of any document, made to refer to this document's tables.</summary>
        public vdFigure ImportFigure(vdFigure f)
        {
            vdFigure c = (vdFigure)f.Clone(this);
            if (f.Document == null || f.Document == this) c.ImportTables(f, this);
            return c;
        }

        public vdBlock ImportBlock(vdBlock b)
        {
            if (b == null || b.Document == this) return b;
            vdBlock mine = Blocks.FindName(b.Name);
            if (mine != null) return mine;
            mine = new vdBlock(this, b.Name);
            mine.Origin = new gPoint(b.Origin);
            mine.ExternalReference = b.ExternalReference;
            mine.XProperties = b.XProperties.Clone();
            Blocks.AddItem(mine);
            if (b.ExternalReference == null) foreach (vdFigure f in b.Entities) if (!f.Deleted) mine.Entities.AddItem(ImportFigure(f));
            return mine;
        }
        public vdTextstyle ImportTextStyle(vdTextstyle s)
        {
            if (s == null || s.Document == this) return s;
            vdTextstyle mine = TextStyles.FindName(s.Name);
            if (mine == null) { mine = (vdTextstyle)s.Clone(this); TextStyles.AddItem(mine); }
            return mine;
        }
        public vdDimstyle ImportDimStyle(vdDimstyle s)
        {
            if (s == null || s.Document == this) return s;
            vdDimstyle mine = DimStyles.FindName(s.Name);
            if (mine == null)
            {
                mine = (vdDimstyle)s.Clone(this);
                mine.TextStyle = ImportTextStyle(s.TextStyle);
                mine.ArrowBlock = ImportBlock(s.ArrowBlock);
                DimStyles.AddItem(mine);
            }
            return mine;
        }
        public vdLineType ImportLineType(vdLineType s)
        {
            if (s == null || s.Document == this) return s;
            vdLineType mine = LineTypes.FindName(s.Name);
            if (mine == null) { mine = (vdLineType)s.Clone(this); LineTypes.AddItem(mine); }
            return mine;
        }
        public vdImageDef ImportImageDef(vdImageDef s)
        {
            if (s == null || s.Document == this) return s;
            vdImageDef mine = Images.FindName(s.Name);
            if (mine == null) { mine = (vdImageDef)s.Clone(this); mine.Image.Image = s.Image.Image; Images.AddItem(mine); }
            return mine;
        }
    }
}
