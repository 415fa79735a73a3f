// Stand-in for the VectorDraw CAD engine (VectorDraw.Serialize: the document's XML format): plain working replacement, written from src/'s callers.
// The document is written by reflection over public read/write properties and collections, root element "Begin".
// Every object gets an id; a second occurrence of the same object is written as a reference to it, so layers,
// blocks, styles and image definitions used by figures are restored as the same objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Text;
using System.Xml;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace VectorDraw.Serialize
{
    // Objects written as one line of text (for example a table cell id "row,column").
    public interface IFromString
    {
        void FromString(string str);
        string ToString(Serializer serializer);
    }

    // Writes a document as XML; figures add their own fields through Serialize(value, name).
    public partial class Serializer
    {
        readonly XmlDocument mXml = new XmlDocument();
        readonly Dictionary<object, string> mIds = new Dictionary<object, string>(RefEq.Instance);
        readonly Dictionary<string, object> mObjects = new Dictionary<string, object>();
        readonly Stack<XmlElement> mCurrent = new Stack<XmlElement>();
        int mNextId;

        public vdDocument Document { get; private set; }

        public Serializer(vdDocument doc) { Document = doc; }

        // Writes (or replaces) the field "name" of the object being written.
        public void Serialize(object value, string name)
        {
            XmlElement parent = mCurrent.Peek();
            string en = XmlConvert.EncodeLocalName(name);
            foreach (XmlNode n in parent.ChildNodes)
                if (n is XmlElement && n.Name == en)
                {
                    parent.RemoveChild(n);
                    foreach (XmlNode d in n.SelectNodes("descendant-or-self::*[@id]"))
                    {
                        object o;
                        if (mObjects.TryGetValue(((XmlElement)d).GetAttribute("id"), out o)) mIds.Remove(o);
                    }
                    break;
                }
            if (value != null) parent.AppendChild(WriteValue(name, value, typeof(object)));
        }

        internal byte[] WriteDocument()
        {
            XmlElement root = mXml.CreateElement("Begin");
            root.SetAttribute("version", "1");
            mXml.AppendChild(root);
            root.AppendChild(WriteValue("Document", Document, typeof(vdDocument)));
            using (MemoryStream ms = new MemoryStream())
            {
                XmlWriterSettings st = new XmlWriterSettings();
                st.Encoding = new UTF8Encoding(false);
                st.Indent = true;
                using (XmlWriter w = XmlWriter.Create(ms, st)) mXml.Save(w);
                return ms.ToArray();
            }
        }

        internal void SerializeProperties(object obj)
        {
            XmlElement el = mCurrent.Peek();
            foreach (PropertyInfo pi in XmlFormat.Properties(obj.GetType()))
            {
                object v;
                try { v = pi.GetValue(obj, null); }
                catch { continue; }
                if (v == null || XmlFormat.Skip(v.GetType())) continue;
                // Through a get-only property only contents are written (a table, a list, a colour), never another object.
                if (!XmlFormat.CanSet(pi) && (!XmlFormat.IsContainer(v) || v is vdPrimary)) continue;
                // An image definition keeps its file bytes; the picture is made again from them on load.
                if (obj is vdImageDef && pi.Name == "Image" && ((vdImageDef)obj).Bytes != null && ((vdImageDef)obj).Bytes.Length > 0) continue;
                el.AppendChild(WriteValue(pi.Name, v, pi.PropertyType));
            }
        }

        XmlElement WriteValue(string name, object value, Type declared)
        {
            XmlElement el = mXml.CreateElement(XmlConvert.EncodeLocalName(name));
            Type t = value.GetType();
            if (t != declared) el.SetAttribute("t", XmlFormat.TypeName(t));
            string text;
            if (XmlFormat.ToText(value, out text)) { el.InnerText = text; return el; }
            if (value is IFromString) { el.SetAttribute("fs", "1"); el.InnerText = ((IFromString)value).ToString(this) ?? ""; return el; }
            string id;
            if (mIds.TryGetValue(value, out id)) { el.SetAttribute("ref", id); return el; }
            if (mCurrent.Count > 200) throw new InvalidOperationException("Document structure too deep to serialize");
            id = (++mNextId).ToString(CultureInfo.InvariantCulture);
            mIds[value] = id;
            mObjects[id] = value;
            el.SetAttribute("id", id);
            mCurrent.Push(el);
            try
            {
                if (value is vdPrimary) ((vdPrimary)value).Serialize(this);
                else SerializeProperties(value);
                IEnumerable items = XmlFormat.Items(value);
                if (items != null)
                {
                    Type it = XmlFormat.ItemType(t);
                    foreach (object o in items)
                    {
                        if (o == null || (o is vdPrimary && ((vdPrimary)o).Deleted) || XmlFormat.Skip(o.GetType())) continue;
                        if (o is vdXProperty && ((vdXProperty)o).Deleted) continue;
                        el.AppendChild(WriteValue("I", o, it));
                    }
                }
            }
            finally { mCurrent.Pop(); }
            return el;
        }
    }

    // Reads the XML written by Serializer into a document; figures take their own fields through DeSerialize.
    public partial class DeSerializer
    {
        readonly Dictionary<string, object> mIds = new Dictionary<string, object>();
        readonly List<vdPrimary> mPrimaries = new List<vdPrimary>();

        public vdDocument Document { get; private set; }

        public DeSerializer(vdDocument doc) { Document = doc; }

        internal List<vdPrimary> Primaries { get { return mPrimaries; } }

        internal void ReadDocument(Stream s)
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(s);
            XmlElement root = xml.DocumentElement;
            if (root == null || root.Name != "Begin") throw new InvalidDataException("Not a drawing: the root element is not 'Begin'");
            XmlElement docEl = null;
            foreach (XmlNode n in root.ChildNodes) if (n is XmlElement) { docEl = (XmlElement)n; break; }
            if (docEl == null) throw new InvalidDataException("Drawing holds no document");
            ReadValue(docEl, typeof(vdDocument), Document);
        }

        object ReadValue(XmlElement el, Type declared, object existing)
        {
            string r = el.GetAttribute("ref");
            if (r != "")
            {
                object o;
                if (!mIds.TryGetValue(r, out o)) throw new InvalidDataException("Unknown object reference " + r);
                return o;
            }
            Type t = declared;
            string tn = el.GetAttribute("t");
            if (tn != "")
            {
                t = XmlFormat.FindType(tn, Document);
                if (t == null) throw new InvalidDataException("Unknown type in drawing: " + tn);
            }
            object val;
            if (XmlFormat.FromText(el.InnerText, t, out val)) return val;
            if (el.GetAttribute("fs") == "1")
            {
                IFromString fs = (IFromString)System.Activator.CreateInstance(t, true);
                fs.FromString(el.InnerText);
                return fs;
            }
            string id = el.GetAttribute("id");
            if (t.IsArray)
            {
                ArrayList list = new ArrayList();
                foreach (XmlNode n in el.ChildNodes) if (n is XmlElement) list.Add(ReadValue((XmlElement)n, t.GetElementType(), null));
                Array a = list.ToArray(t.GetElementType());
                if (id != "") mIds[id] = a;
                return a;
            }
            object obj = (existing != null && existing.GetType() == t) ? existing : System.Activator.CreateInstance(t, true);
            if (id != "") mIds[id] = obj;
            vdPrimary prim = obj as vdPrimary;
            if (prim != null && !(obj is vdDocument))
            {
                mPrimaries.Add(prim);
                prim.Document = Document;
            }
            bool cleared = false;
            Type it = XmlFormat.ItemType(t);
            foreach (XmlNode n in el.ChildNodes)
            {
                XmlElement c = n as XmlElement;
                if (c == null) continue;
                if (c.Name == "I")
                {
                    if (!cleared) { XmlFormat.Clear(obj); cleared = true; }
                    XmlFormat.AddItem(obj, ReadValue(c, it, null));
                }
                else ReadMember(obj, c);
            }
            if (!cleared && existing == obj && XmlFormat.IsContainer(obj) && XmlFormat.Items(obj) != null) XmlFormat.Clear(obj);
            return obj;
        }

        void ReadMember(object obj, XmlElement c)
        {
            string name = XmlConvert.DecodeName(c.Name);
            PropertyInfo pi = XmlFormat.Property(obj.GetType(), name);
            if (pi != null)
            {
                // An object already there (a table, a layout, a colour) is filled in place, keeping its ties to the document.
                object cur = pi.GetValue(obj, null);
                string tn = c.GetAttribute("t");
                bool inPlace = cur != null && c.GetAttribute("ref") == "" && XmlFormat.IsContainer(cur)
                    && (tn == "" || tn == XmlFormat.TypeName(cur.GetType())) && (tn != "" || cur.GetType() == pi.PropertyType);
                if (inPlace) { ReadValue(c, cur.GetType(), cur); return; }
                if (!XmlFormat.CanSet(pi)) { ReadValue(c, pi.PropertyType, null); return; }
            }
            object value = ReadValue(c, pi != null ? pi.PropertyType : typeof(object), null);
            vdPrimary prim = obj as vdPrimary;
            if (prim != null && prim.DeSerialize(this, name, value)) return;
            if (pi != null) XmlFormat.Set(pi, obj, value);
        }
    }

    // Reflection rules and value texts shared by the writer and the reader.
    internal static class XmlFormat
    {
        static readonly Dictionary<Type, List<PropertyInfo>> sProps = new Dictionary<Type, List<PropertyInfo>>();
        // Session, display and command state of a document is not part of the drawing.
        static readonly HashSet<string> sSkipNames = new HashSet<string>(new string[] {
            "FileName", "SupportPath", "FileProperties", "Openflags", "CommandAction", "ActionLayout", "ActionUtility",
            "ActiveRender", "GlobalRenderProperties", "MeterProgress", "UndoHistory", "Activator", "ProxyClasses",
            "FreezeActionsStack", "FreezeModifyEvents", "LockLayerMethodStack", "ExternalReferences", "InputPoints",
            "ActiveActionRender", "Render", "ActiveAction", "OverAllActiveAction", "ToolTipText", "BoundingBox", "Actions",
            "FreezeActions", "LockLayerMethod", "osnapMode", "OsnapModePreserve", "OrthoMode", "ImageSaveSize", "ActiveViewPort" });

        public static List<PropertyInfo> Properties(Type t)
        {
            lock (sProps)
            {
                List<PropertyInfo> l;
                if (sProps.TryGetValue(t, out l)) return l;
                l = new List<PropertyInfo>();
                HashSet<string> seen = new HashSet<string>();
                foreach (PropertyInfo pi in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (!pi.CanRead || pi.GetGetMethod() == null || pi.GetIndexParameters().Length > 0) continue;
                    if (pi.DeclaringType.Assembly == typeof(object).Assembly || pi.DeclaringType.Assembly == typeof(Color).Assembly) continue;
                    if (sSkipNames.Contains(pi.Name) || !seen.Add(pi.Name)) continue;
                    if (Skip(pi.PropertyType)) continue;
                    l.Add(pi);
                }
                sProps[t] = l;
                return l;
            }
        }

        static readonly Dictionary<string, PropertyInfo> sByName = new Dictionary<string, PropertyInfo>();

        public static PropertyInfo Property(Type t, string name)
        {
            string key = t.FullName + "|" + name;
            PropertyInfo pi;
            lock (sByName) if (sByName.TryGetValue(key, out pi)) return pi;
            try { pi = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance); }
            catch (AmbiguousMatchException) { pi = t.GetProperties(BindingFlags.Public | BindingFlags.Instance).First(p => p.Name == name); }
            if (pi != null && pi.GetIndexParameters().Length > 0) pi = null;
            lock (sByName) sByName[key] = pi;
            return pi;
        }

        public static bool CanSet(PropertyInfo pi) { return pi.CanWrite && pi.GetSetMethod() != null; }

        static readonly Dictionary<Type, bool> sSkip = new Dictionary<Type, bool>();

        public static bool Skip(Type t)
        {
            bool r;
            lock (sSkip) if (sSkip.TryGetValue(t, out r)) return r;
            r = SkipType(t);
            lock (sSkip) sSkip[t] = r;
            return r;
        }

        static bool SkipType(Type t)
        {
            // Objects that cannot be made again (no parameterless constructor) are not written.
            if (!t.IsValueType && !t.IsArray && !t.IsAbstract && !t.IsInterface && t != typeof(string) && !typeof(Image).IsAssignableFrom(t)
                && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return true;
            return typeof(vdDocument).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || typeof(System.Windows.Forms.Control).IsAssignableFrom(t)
                || typeof(Type).IsAssignableFrom(t) || typeof(Stream).IsAssignableFrom(t) || t == typeof(IntPtr) || typeof(Graphics).IsAssignableFrom(t)
                || (t.Namespace != null && (t.Namespace.StartsWith("VectorDraw.Render") || t.Namespace.StartsWith("VectorDraw.Actions")
                    || t.Namespace.StartsWith("VectorDraw.Professional.ActionUtilities") || t.Namespace == "vdControls"));
        }

        // Objects whose content is written even through a get-only property.
        public static bool IsContainer(object v)
        {
            Type t = v.GetType();
            if (t.IsValueType || v is string || v is Array || v is gPoint || v is Matrix || v is Box) return false;
            return (v is IEnumerable) || t.Assembly == typeof(vdPrimary).Assembly;
        }

        public static IEnumerable Items(object v)
        {
            if (v is string || v is byte[] || v is gPoint) return null;
            if (v is Array || v is IList) return (IEnumerable)v;
            if (v is IEnumerable && AddMethod(v.GetType()) != null) return (IEnumerable)v;
            return null;
        }

        public static Type ItemType(Type t)
        {
            if (t.IsArray) return t.GetElementType();
            for (Type b = t; b != null; b = b.BaseType)
                if (b.IsGenericType && b.GetGenericArguments().Length == 1) return b.GetGenericArguments()[0];
            foreach (Type i in t.GetInterfaces())
                if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>)) return i.GetGenericArguments()[0];
            return typeof(object);
        }

        static readonly Dictionary<Type, MethodInfo> sAdd = new Dictionary<Type, MethodInfo>();
        static readonly Dictionary<string, Type> sTypes = new Dictionary<string, Type>();

        static MethodInfo AddMethod(Type t)
        {
            MethodInfo r;
            lock (sAdd) if (!sAdd.TryGetValue(t, out r)) sAdd[t] = r = FindAddMethod(t);
            return r;
        }

        static MethodInfo FindAddMethod(Type t)
        {
            Type it = ItemType(t);
            foreach (string n in new string[] { "AddItem", "Add" })
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Public | BindingFlags.Instance))
                    if (m.Name == n && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(it)) return m;
            return null;
        }

        public static void Clear(object coll)
        {
            if (coll is Array) return;
            if (coll is IList) { ((IList)coll).Clear(); return; }
            MethodInfo m = coll.GetType().GetMethod("RemoveAll", Type.EmptyTypes) ?? coll.GetType().GetMethod("Clear", Type.EmptyTypes);
            if (m != null) m.Invoke(coll, null);
        }

        public static void AddItem(object coll, object item)
        {
            if (coll is Array) throw new InvalidDataException("Array items must be read as a value");
            MethodInfo m = AddMethod(coll.GetType());
            if (m != null && (item == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(item))) m.Invoke(coll, new object[] { item });
            else if (coll is IList) ((IList)coll).Add(item);
        }

        public static void Set(PropertyInfo pi, object obj, object value)
        {
            Type pt = pi.PropertyType;
            if (value != null && !pt.IsInstanceOfType(value))
            {
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(pt) && !pt.IsEnum) value = Convert.ChangeType(value, pt, CultureInfo.InvariantCulture);
                else return;
            }
            pi.SetValue(obj, value, null);
        }

        public static string TypeName(Type t)
        {
            if (t.IsArray) return TypeName(t.GetElementType()) + "[]";
            return t.FullName;
        }

        public static Type FindType(string name, vdDocument doc)
        {
            if (name.EndsWith("[]"))
            {
                Type e = FindType(name.Substring(0, name.Length - 2), doc);
                return e == null ? null : e.MakeArrayType();
            }
            Type t = null;
            if (doc != null && doc.Activator != null) t = doc.Activator.FindType(name);
            if (t == null) lock (sTypes) sTypes.TryGetValue(name, out t);
            if (t != null) return t;
            t = typeof(vdPrimary).Assembly.GetType(name) ?? Type.GetType(name);
            if (t == null)
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    try { t = a.GetType(name); }
                    catch { }
                    if (t != null) break;
                }
            if (t != null) lock (sTypes) sTypes[name] = t;
            return t;
        }

        static string D(double d) { return d.ToString("R", CultureInfo.InvariantCulture); }

        public static bool ToText(object v, out string text)
        {
            text = null;
            CultureInfo ic = CultureInfo.InvariantCulture;
            if (v is string) text = (string)v;
            else if (v is double) text = D((double)v);
            else if (v is Enum) text = v.ToString();
            else if (v is bool) text = (bool)v ? "1" : "0";
            else if (v is DateTime) text = ((DateTime)v).ToString("o", ic);
            else if (v is Color)
            {
                Color c = (Color)v;
                text = c.IsEmpty ? "" : (c.IsNamedColor ? c.Name : "#" + c.ToArgb().ToString("X8"));
            }
            else if (v is byte[]) text = Convert.ToBase64String((byte[])v);
            else if (v is Image)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    ((Image)v).Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    text = Convert.ToBase64String(ms.ToArray());
                }
            }
            else if (v is Vertex) { Vertex p = (Vertex)v; text = D(p.x) + " " + D(p.y) + " " + D(p.z) + " " + D(p.Bulge); }
            else if (v is gPoint) { gPoint p = (gPoint)v; text = D(p.x) + " " + D(p.y) + " " + D(p.z); }
            else if (v is Matrix)
            {
                StringBuilder sb = new StringBuilder();
                foreach (double d in ((Matrix)v).Values) sb.Append(sb.Length > 0 ? " " : "").Append(D(d));
                text = sb.ToString();
            }
            else if (v is IConvertible || v is Guid) text = Convert.ToString(v, ic);
            return text != null;
        }

        public static bool FromText(string s, Type t, out object v)
        {
            v = null;
            CultureInfo ic = CultureInfo.InvariantCulture;
            if (t == typeof(string)) v = s;
            else if (t == typeof(bool)) v = s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
            else if (t.IsEnum) v = Enum.Parse(t, s);
            else if (t == typeof(Guid)) v = new Guid(s);
            else if (t == typeof(DateTime)) v = DateTime.Parse(s, ic, DateTimeStyles.RoundtripKind);
            else if (t == typeof(Color))
                v = s == "" ? Color.Empty : s.StartsWith("#") ? Color.FromArgb(int.Parse(s.Substring(1), NumberStyles.HexNumber, ic)) : Color.FromName(s);
            else if (t == typeof(byte[])) v = Convert.FromBase64String(s);
            else if (typeof(Image).IsAssignableFrom(t)) v = Image.FromStream(new MemoryStream(Convert.FromBase64String(s)));
            else if (typeof(gPoint).IsAssignableFrom(t))
            {
                double[] d = Numbers(s);
                gPoint p = (gPoint)System.Activator.CreateInstance(t, true);
                p.x = d.Length > 0 ? d[0] : 0; p.y = d.Length > 1 ? d[1] : 0; p.z = d.Length > 2 ? d[2] : 0;
                if (p is Vertex && d.Length > 3) ((Vertex)p).Bulge = d[3];
                v = p;
            }
            else if (t == typeof(Matrix))
            {
                Matrix m = new Matrix();
                double[] d = Numbers(s);
                if (d.Length == 16) m.Values = d;
                v = m;
            }
            else if (t.IsPrimitive || t == typeof(decimal)) v = Convert.ChangeType(s, t, ic);
            else return false;
            return true;
        }

        static double[] Numbers(string s)
        {
            string[] parts = s.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            double[] d = new double[parts.Length];
            for (int i = 0; i < parts.Length; i++) d[i] = double.Parse(parts[i], CultureInfo.InvariantCulture);
            return d;
        }
    }

    internal sealed class RefEq : IEqualityComparer<object>
    {
        public static readonly RefEq Instance = new RefEq();
        public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
        public int GetHashCode(object o) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o); }
    }
}

namespace VectorDraw.Professional.vdObjects
{
    using VectorDraw.Serialize;

    public partial class vdPrimary
    {
        public virtual void Serialize(Serializer serializer)
        {
            serializer.SerializeProperties(this);
        }

        // Takes one read field; true when it is a property of the engine's own classes (set here).
        public virtual bool DeSerialize(DeSerializer deserializer, string fieldname, object value)
        {
            PropertyInfo pi = XmlFormat.Property(GetType(), fieldname);
            if (pi == null || pi.DeclaringType.Assembly != typeof(vdPrimary).Assembly || !XmlFormat.CanSet(pi)) return false;
            XmlFormat.Set(pi, this, value);
            return true;
        }
    }
}
