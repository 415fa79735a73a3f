// Stand-in for the VectorDraw CAD engine (VectorDraw.Professional.vdObjects: primaries, colours, XProperties, handles): plain working replacement, written from src/'s callers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdPrimaries;

namespace VectorDraw.Professional.vdObjects
{
    public partial class vdBaseObject
    {
        /// <summary>The document the object belongs to (a document answers itself).</summary>
        public virtual vdDocument Document { get; set; }
    }

    public interface IvdProxyFigure { }

    /// <summary>Every document object: handle, XProperties, deleted flag, document.</summary>
    public partial class vdPrimary : vdBaseObject
    {
        vdXProperties mXProperties;

        public vdHandle Handle { get; set; }
        public bool Deleted { get; set; }
        public vdXProperties XProperties
        {
            get { if (mXProperties == null) mXProperties = new vdXProperties(); return mXProperties; }
            set { mXProperties = value; }
        }
        public ulong HandleId { get { return Handle == null ? 0 : Handle.Value; } }

        /// <summary>Joins the object to the document without adding it to a collection; a handle is given when missing.</summary>
        public virtual void SetUnRegisterDocument(vdDocument doc)
        {
            Document = doc;
            if (doc != null && (Handle == null || Handle.Value == 0)) doc.RegisterNewHandle(this);
        }
        /// <summary>Sets the document's current layer, colour, line type and weight on a new object.</summary>
        public virtual void setDocumentDefaults() { }
        public virtual void InitializeProperties() { }
        public virtual void Update() { }
        public virtual void AddHistory(string propName, object value)
        {
            if (Document != null) Document.UndoHistory.Record(this, propName, value);
        }
        public virtual bool IsTableObjectDependOn(vdPrimary table) { return false; }
        public virtual void GetTableDependecies(vdTableDependeciesArgs args)
        {
            if (args != null && !args.IsObjectFound && !Deleted && IsTableObjectDependOn(args.Table)) args.IsObjectFound = true;
        }

        /// <summary>Copies the common properties (XProperties, and figure properties in vdFigure) from another object.</summary>
        public virtual void MatchProperties(vdPrimary from, vdDocument thisdocument)
        {
            if (from == null || from == this) return;
            XProperties = from.XProperties.Clone();
        }

        /// <summary>Deep copy for the given document, with a new handle.</summary>
        public virtual object Clone(vdDocument doc)
        {
            vdPrimary c = (vdPrimary)ObjectCopier.Copy(this);
            c.Handle = null;
            c.Document = null;
            c.AfterClone(this, doc);
            c.SetUnRegisterDocument(doc);
            return c;
        }
        /// <summary>Fixes references to document tables after a copy into another document.</summary>
        protected virtual void AfterClone(vdPrimary source, vdDocument doc) { }
    }

    /// <summary>Copies public read/write state: geometry values deep, document tables by reference.</summary>
    public static class ObjectCopier
    {
        public static object Copy(object src)
        {
            if (src == null) return null;
            Type t = src.GetType();
            if (IsValue(t)) return src;
            if (src is Matrix) return ((Matrix)src).Clone();
            if (src is Array)
            {
                Array a = (Array)((Array)src).Clone();
                for (int i = 0; i < a.Length; i++) a.SetValue(CopyMember(a.GetValue(i)), i);
                return a;
            }
            object dst;
            try { dst = System.Activator.CreateInstance(t, true); }
            catch { return src; }
            if (src is System.Collections.IList && !(src is vdPrimary))
            {
                System.Collections.IList sl = (System.Collections.IList)src, dl = (System.Collections.IList)dst;
                foreach (object o in sl) dl.Add(CopyMember(o));
            }
            for (Type tt = t; tt != null && tt != typeof(object); tt = tt.BaseType)
            {
                if (tt.Namespace != null && tt.Namespace.StartsWith("System")) break;
                foreach (FieldInfo f in tt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    f.SetValue(dst, CopyMember(f.GetValue(src)));
                }
            }
            return dst;
        }
        static bool IsValue(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(Guid) || t == typeof(Color) || t.IsValueType;
        }
        /// <summary>Members: document tables (layers, blocks, styles, documents) and images are shared, the rest copied.</summary>
        static object CopyMember(object v)
        {
            if (v == null) return null;
            if (v is vdDocument || v is vdLayer || v is vdBlock || v is vdTextstyle || v is vdDimstyle || v is vdLineType || v is vdImageDef
                || v is vdLayout || v is Image || v is Type) return v;
            if (IsValue(v.GetType())) return v;
            if (v is vdPrimary) { vdPrimary p = (vdPrimary)v; return p.Clone(p.Document); }
            if (v is gPoint || v is gPoints || v is Vertexes || v is Box || v is Matrix || v is vdColor || v is vdXProperties || v is vdXProperty
                || v is vdHatchProperties || v is System.Collections.IList || v is ByteArray || v is vdHandle) return Copy(v);
            return v;
        }
    }

    public partial class vdHandle
    {
        public ulong Value { get; set; }
        public vdHandle() { }
        public vdHandle(ulong value) { Value = value; }
        public string ToStringValue() { return Value.ToString("X"); }
        public void SetValueFromString(string s) { Value = string.IsNullOrEmpty(s) ? 0 : Convert.ToUInt64(s, 16); }
        public override string ToString() { return ToStringValue(); }
    }

    /// <summary>Asks whether anything uses the table object (layer, block, style…).</summary>
    public partial class vdTableDependeciesArgs
    {
        public vdPrimary Table { get; set; }
        public bool IsObjectFound { get; set; }
        public vdTableDependeciesArgs() { }
        public vdTableDependeciesArgs(vdPrimary table) { Table = table; }
    }

    public partial class vdXProperty
    {
        public string Name { get; set; }
        public object PropValue { get; set; }
        public bool Deleted { get; set; }
        public vdXProperty() { }
        public vdXProperty(string name) { Name = name; }
        public vdXProperty(string name, object value) { Name = name; PropValue = value; }
    }

    public partial class vdXProperties : List<vdXProperty>
    {
        /// <summary>foreach walks a snapshot, so properties may be removed while walking.</summary>
        public new IEnumerator<vdXProperty> GetEnumerator() { return ((IEnumerable<vdXProperty>)ToArray()).GetEnumerator(); }
        /// <summary>The live property of that name (case-insensitive), or null.</summary>
        public vdXProperty FindName(string name)
        {
            foreach (vdXProperty p in this)
                if (!p.Deleted && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) return p;
            return null;
        }
        public vdXProperty Add(string name)
        {
            vdXProperty p = FindName(name);
            if (p != null) return p;
            p = new vdXProperty(name);
            base.Add(p);
            return p;
        }
        public bool AddItem(vdXProperty p)
        {
            if (p == null || Contains(p)) return false;
            base.Add(p);
            return true;
        }
        public bool RemoveItem(vdXProperty p) { return p != null && Remove(p); }
        public void RemoveAll() { Clear(); }
        public vdXProperties Clone()
        {
            vdXProperties r = new vdXProperties();
            foreach (vdXProperty p in this) if (!p.Deleted) r.Add(new vdXProperty(p.Name, p.PropValue));
            return r;
        }
    }

    public partial class vdColor
    {
        public enum ColorType { ctTrueColor = 0, ctByLayer = 1, ctByBlock = 2, ctIndexed = 3, ByLayer = 1, ByBlock = 2 }

        public Color SystemColor { get; set; }
        public ColorType ColorFlag { get; set; }
        public int ColorIndex { get; set; }

        public vdColor() { SystemColor = Color.White; ColorIndex = -1; }
        public vdColor(Color c) { SystemColor = c; ColorIndex = -1; }
        public vdColor(ColorType t) : this() { ColorFlag = t; }
        public vdColor(vdColor c) : this() { CopyFrom(c); }

        public bool ByLayer
        {
            get { return ColorFlag == ColorType.ctByLayer; }
            set { if (value) ColorFlag = ColorType.ctByLayer; else if (ColorFlag == ColorType.ctByLayer) ColorFlag = ColorType.ctTrueColor; }
        }
        public bool ByBlock
        {
            get { return ColorFlag == ColorType.ctByBlock; }
            set { if (value) ColorFlag = ColorType.ctByBlock; else if (ColorFlag == ColorType.ctByBlock) ColorFlag = ColorType.ctTrueColor; }
        }
        public int Red { get { return SystemColor.R; } }
        public int Green { get { return SystemColor.G; } }
        public int Blue { get { return SystemColor.B; } }
        public void CopyFrom(vdColor c)
        {
            if (c == null) return;
            SystemColor = c.SystemColor; ColorFlag = c.ColorFlag; ColorIndex = c.ColorIndex;
        }
        public void SetUnRegisterDocument(vdDocument doc) { }
        public bool IsTableObjectDependOn(vdPrimary table) { return false; }
        public void GetTableDependecies(vdTableDependeciesArgs args) { }
        /// <summary>The colour a figure shows: its own, its layer's when ByLayer, its owner's when ByBlock.</summary>
        public Color GetEffective(vdLayer layer, vdColor blockColor)
        {
            if (ByLayer && layer != null && layer.PenColor != null) return layer.PenColor.SystemColor;
            if (ByBlock && blockColor != null) return blockColor.SystemColor;
            return SystemColor;
        }
        public override bool Equals(object obj)
        {
            vdColor c = obj as vdColor;
            return c != null && c.ColorFlag == ColorFlag && c.SystemColor.ToArgb() == SystemColor.ToArgb();
        }
        public override int GetHashCode() { return SystemColor.ToArgb() ^ (int)ColorFlag; }
        public override string ToString() { return ByLayer ? "ByLayer" : ByBlock ? "ByBlock" : SystemColor.Name; }
    }

    public partial class vdHatchProperties
    {
        public VdConstFill FillMode { get; set; }
        public vdColor FillColor { get; set; }
        public byte Solid2dTransparency { get; set; }

        public vdHatchProperties() : this(VdConstFill.VdFillModeNone) { }
        public vdHatchProperties(VdConstFill mode)
        {
            FillMode = mode; FillColor = new vdColor(vdColor.ColorType.ctByLayer);
        }
        public void CopyFrom(vdHatchProperties h)
        {
            if (h == null) return;
            FillMode = h.FillMode; FillColor = new vdColor(h.FillColor); Solid2dTransparency = h.Solid2dTransparency;
        }
    }

    /// <summary>Figure filter used by vdSelection.FilterSelect: the handler decides per figure.</summary>
    public partial class vdFilterObject
    {
        public delegate void FilterPropertyEventHandler(vdFilterObject sender, vdFigure figure, ref bool success);
        public event FilterPropertyEventHandler FilterProperty;

        public bool Accepts(vdFigure fig)
        {
            if (fig == null || fig.Deleted) return false;
            bool ok = true;
            if (FilterProperty != null) FilterProperty(this, fig, ref ok);
            return ok;
        }
    }

    /// <summary>Property-change record kept while enabled; the enable state nests by Push/Pop.</summary>
    public partial class vdUndoHistory
    {
        readonly Stack<bool> mStack = new Stack<bool>();
        readonly List<KeyValuePair<object, string>> mRecords = new List<KeyValuePair<object, string>>();

        public bool Enable { get; set; }
        public vdUndoHistory() { Enable = true; }
        public void PushEnable(bool enable) { mStack.Push(Enable); Enable = enable; }
        public void PopEnable() { if (mStack.Count > 0) Enable = mStack.Pop(); }
        public int Count { get { return mRecords.Count; } }
        /// <summary>
        /// The value argument is ignored: this stub keeps only the object and the property name,
        /// dropping the oldest record once there are more than 1000, so nothing recorded here can
        /// be undone, unlike the VectorDraw undo history, which keeps what it needs to restore a
        /// changed property.
        /// </summary>
        public void Record(object obj, string name, object value)
        {
            if (!Enable) return;
            mRecords.Add(new KeyValuePair<object, string>(obj, name));
            if (mRecords.Count > 1000) mRecords.RemoveAt(0);
        }
    }

    /// <summary>Nested push/pop of one document setting.</summary>
    public partial class vdValueStack<T>
    {
        readonly Stack<T> mStack = new Stack<T>();
        readonly Func<T> mGet;
        readonly Action<T> mSet;
        public vdValueStack(Func<T> get, Action<T> set) { mGet = get; mSet = set; }
        public void Push(T value) { mStack.Push(mGet()); mSet(value); }
        public T Pop() { T cur = mGet(); if (mStack.Count > 0) mSet(mStack.Pop()); return cur; }
        public int Count { get { return mStack.Count; } }
    }

    /// <summary>Types the document may create by name (custom objects).</summary>
    public partial class vdActivator
    {
        public Dictionary<string, Type> Types { get; private set; }
        public vdActivator() { Types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase); }
        public void AddType(Type t) { if (t != null) { Types[t.FullName] = t; Types[t.Name] = t; } }
        public Type FindType(string name) { Type t; return name != null && Types.TryGetValue(name, out t) ? t : null; }
    }
}
