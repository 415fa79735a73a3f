// Stand-in for the VectorDraw CAD engine (VectorDraw.Professional.vdCollections: entity lists, tables, selections): plain working replacement, written from src/'s callers.
using System;
using System.Collections.Generic;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace VectorDraw.Professional.vdCollections
{
    /// <summary>A list of figures (layout, block, selection or loose list).</summary>
    public partial class vdEntities : List<vdFigure>
    {
        public vdDocument Document { get; set; }

        public vdEntities() { }
        public void SetUnRegisterDocument(vdDocument doc) { Document = doc; }

        /// <summary>foreach walks a snapshot, so the list may change (figures deleted, tables purged) while it is walked.</summary>
        public new IEnumerator<vdFigure> GetEnumerator() { return ((IEnumerable<vdFigure>)ToArray()).GetEnumerator(); }
        public vdFigure Last { get { return Count == 0 ? null : this[Count - 1]; } }

        /// <summary>Adds the figure once; it joins the list's document (getting a handle there).</summary>
        public virtual bool AddItem(vdFigure fig)
        {
            if (fig == null || Contains(fig)) return false;
            Attach(fig);
            base.Add(fig);
            return true;
        }
        public void Add(object fig) { AddItem(fig as vdFigure); }
        public void AddRange(vdEntities ents) { if (ents != null) foreach (vdFigure f in ents.ToArray()) AddItem(f); }
        public void InsertAt(int index, vdFigure fig)
        {
            if (fig == null || Contains(fig)) return;
            Attach(fig);
            Insert(Math.Max(0, Math.Min(index, Count)), fig);
        }
        /// <summary>Plain list add without checks or document registration.</summary>
        protected void RawAdd(vdFigure fig) { base.Add(fig); }
        /// <summary>The figure joins this list's document; one from another document takes a new handle and this document's tables.</summary>
        protected void Attach(vdFigure fig)
        {
            if (Document == null) return;
            if (fig.Document != null && fig.Document != Document)
            {
                fig.Handle = null;
                fig.SetUnRegisterDocument(Document);
                fig.ImportTables(fig, Document);
            }
            else fig.SetUnRegisterDocument(Document);
        }
        public bool FindItem(vdFigure fig) { return fig != null && Contains(fig); }
        public int GetObjectRealPosition(vdFigure fig) { return IndexOf(fig); }
        public bool RemoveItem(vdFigure fig) { return Remove(fig); }
        public void RemoveAll() { Clear(); }
        public void RemoveDeleted() { base.RemoveAll(f => f == null || f.Deleted); }

        /// <summary>Box of the live figures (visibleOnly skips invisible ones and figures on frozen/off layers).</summary>
        public Box GetBoundingBox(bool visibleOnly, bool ignoreEmpty)
        {
            Box b = new Box();
            foreach (vdFigure f in this)
            {
                if (f == null || f.Deleted) continue;
                if (visibleOnly && (f.visibility == vdFigure.VisibilityEnum.Invisible || (f.Layer != null && (f.Layer.Frozen || !f.Layer.On)))) continue;
                b.AddBox(f.BoundingBox);
            }
            return b;
        }
        public Box GetBoundingBox(bool visibleOnly) { return GetBoundingBox(visibleOnly, true); }
        public Box GetBoundingBox() { return GetBoundingBox(false, true); }
    }

    public partial class vdCurves : List<vdCurve>
    {
        public vdCurves() { }
        public vdCurves(IEnumerable<vdCurve> items) : base(items) { }
        public void AddItem(vdCurve c) { Add(c); }
        public IEnumerable<vdCurve> Items { get { return this; } }
    }

    /// <summary>A named selection of figures.</summary>
    public partial class vdSelection : vdEntities
    {
        public enum AddItemCheck { Nochecking = 0, Nothing = 0, CheckObjectOnLayer = 1, CheckVectorLayer = 2, RemoveInVisibleEntities = 4 }

        public string Name { get; set; }
        public bool FreezeEvents { get; set; }
        public bool Deleted { get; set; }

        public vdSelection() { }
        public vdSelection(string name) { Name = name; }

        public override bool AddItem(vdFigure fig) { return AddItem(fig, true, AddItemCheck.Nochecking); }

        /// <summary>Adds a figure when the checks pass (not deleted; optionally visible, on a usable layer).</summary>
        public bool AddItem(vdFigure fig, bool checkExists, AddItemCheck check)
        {
            if (fig == null || fig.Deleted) return false;
            if (checkExists && Contains(fig)) return false;
            if ((check & AddItemCheck.CheckObjectOnLayer) != 0 && fig.Layer != null && (fig.Layer.Frozen || fig.Layer.Lock || !fig.Layer.On)) return false;
            if ((check & AddItemCheck.CheckVectorLayer) != 0 && fig.Layer != null && (fig.Layer.Frozen || !fig.Layer.On)) return false;
            if ((check & AddItemCheck.RemoveInVisibleEntities) != 0 && (fig.visibility == vdFigure.VisibilityEnum.Invisible || (fig.Layer != null && (fig.Layer.Frozen || !fig.Layer.On)))) return false;
            RawAdd(fig);
            return true;
        }
        public void AddRange(vdEntities ents, AddItemCheck check)
        {
            if (ents != null) foreach (vdFigure f in ents.ToArray()) AddItem(f, true, check);
        }
        public void RemoveAllElements() { Clear(); }
        /// <summary>Adds the live figures of the document's active layout that the filter accepts.</summary>
        public void FilterSelect(vdFilterObject filter)
        {
            if (Document == null) return;
            foreach (vdFigure f in Document.ActiveLayOut.Entities)
                if (filter == null ? !f.Deleted : filter.Accepts(f)) AddItem(f, true, AddItemCheck.Nochecking);
        }
        public override string ToString() { return Name; }
    }

    /// <summary>Named table of a document (layers, blocks, styles, line types, layouts, images).</summary>
    public partial class vdTableCollection<T> : List<T> where T : vdTableObject, new()
    {
        public vdDocument Document { get; set; }

        /// <summary>foreach walks a snapshot, so the list may change (figures deleted, tables purged) while it is walked.</summary>
        public new IEnumerator<T> GetEnumerator() { return ((IEnumerable<T>)ToArray()).GetEnumerator(); }
        public T FindName(string name)
        {
            if (name == null) return null;
            foreach (T t in this) if (!t.Deleted && string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)) return t;
            return null;
        }
        public virtual T Add(string name)
        {
            T t = FindName(name);
            if (t != null) return t;
            t = new T();
            t.Name = name;
            t.SetUnRegisterDocument(Document);
            t.setDocumentDefaults();
            base.Add(t);
            return t;
        }
        public bool AddItem(T item)
        {
            if (item == null || Contains(item)) return false;
            if (Document != null && item.Document != Document) item.SetUnRegisterDocument(Document);
            else if (Document != null && item.HandleId == 0) Document.RegisterNewHandle(item);
            base.Add(item);
            return true;
        }
    }

    public partial class vdLayers : vdTableCollection<vdLayer> { }
    public partial class vdTextstyles : vdTableCollection<vdTextstyle> { }
    public partial class vdDimstyles : vdTableCollection<vdDimstyle> { }
    public partial class vdLineTypes : vdTableCollection<vdLineType> { }
    public partial class vdLayouts : vdTableCollection<vdLayout> { }
    public partial class vdImages : vdTableCollection<vdImageDef> { }

    public partial class vdBlocks : vdTableCollection<vdBlock>
    {
        /// <summary>Makes a block holding copies of another document's model entities.</summary>
        public vdBlock AddFromDocument(string name, vdDocument source, bool replaceExisting)
        {
            if (source == null) return null;
            vdBlock blk = FindName(name);
            if (blk != null && !replaceExisting) return blk;
            if (blk == null) blk = Add(name);
            else blk.Entities.RemoveAll();
            foreach (vdFigure f in source.Model.Entities)
                if (!f.Deleted)
                {
                    blk.Entities.AddItem(Document.ImportFigure(f));
                }
            blk.Update();
            return blk;
        }
        /// <summary>Removes blocks that nothing inserts (and no dimension style uses as its arrow).</summary>
        public void Purge()
        {
            bool again = true;
            while (again)
            {
                again = false;
                foreach (vdBlock b in ToArray())
                {
                    if (b.Deleted || b.GetReferenceObjects().Length > 0) continue;
                    bool used = false;
                    if (Document != null) foreach (vdDimstyle d in Document.DimStyles) if (d.ArrowBlock == b) used = true;
                    if (used) continue;
                    Remove(b);
                    again = true;
                }
            }
        }
    }

    public partial class vdSelections : List<vdSelection>
    {
        public vdDocument Document { get; set; }
        /// <summary>foreach walks a snapshot, so the list may change (figures deleted, tables purged) while it is walked.</summary>
        public new IEnumerator<vdSelection> GetEnumerator() { return ((IEnumerable<vdSelection>)ToArray()).GetEnumerator(); }
        public vdSelection FindName(string name)
        {
            foreach (vdSelection s in this) if (!s.Deleted && string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)) return s;
            return null;
        }
        public vdSelection Add(string name)
        {
            vdSelection s = FindName(name);
            if (s != null) return s;
            s = new vdSelection(name);
            s.SetUnRegisterDocument(Document);
            base.Add(s);
            return s;
        }
        public bool AddItem(vdSelection s) { if (s == null || Contains(s)) return false; s.SetUnRegisterDocument(Document); base.Add(s); return true; }
    }

    /// <summary>A flat list of document objects.</summary>
    public partial class vdPrimariesList : List<vdPrimary>
    {
        public void AddItem(vdPrimary p) { Add(p); }
    }
}
