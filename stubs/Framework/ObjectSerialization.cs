// Stand-in for the maker's ObjectSerialization library (property-based object serialization): plain working replacement, written from src/'s callers.
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace ObjectSerialization
{
    /// <summary>
    /// Writes an object as XML: &lt;Object Type="full type name"&gt; with one &lt;Property Name=".."&gt;
    /// per public read/write property whose value converts to text (invariant culture). Null values
    /// are left out.
    /// </summary>
    public static class ObjectSerializer
    {
        public static MemoryStream Serialize(object obj)
        {
            Type t = obj.GetType();
            XElement root = new XElement("Object", new XAttribute("Type", t.FullName));
            foreach (PropertyInfo p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.GetGetMethod() == null || p.GetSetMethod() == null || p.GetIndexParameters().Length > 0) continue;
                TypeConverter conv = TypeDescriptor.GetConverter(p.PropertyType);
                if (!conv.CanConvertFrom(typeof(string))) continue;
                object v = p.GetValue(obj, null);
                if (v == null) continue;
                root.Add(new XElement("Property", new XAttribute("Name", p.Name), ToText(conv, v)));
            }
            MemoryStream ms = new MemoryStream();
            using (XmlWriter w = XmlWriter.Create(ms, new XmlWriterSettings { CloseOutput = false }))
                root.WriteTo(w);
            ms.Position = 0;
            return ms;
        }

        static string ToText(TypeConverter conv, object v)
        {
            if (v is double) return ((double)v).ToString("R", CultureInfo.InvariantCulture);
            if (v is float) return ((float)v).ToString("R", CultureInfo.InvariantCulture);
            return conv.ConvertToInvariantString(v);
        }
    }

    /// <summary>
    /// Reads what ObjectSerializer wrote. The type is looked up in the named assembly; the object
    /// is made with its parameterless constructor and the stored properties are set on it.
    /// </summary>
    public class ObjectDeserializer
    {
        readonly string m_AssemblyName;

        public ObjectDeserializer(string assemblyName)
        {
            m_AssemblyName = assemblyName;
        }

        public object Deserialize(Stream stream)
        {
            XElement root = XElement.Load(stream);
            Assembly asm = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == m_AssemblyName)
                ?? Assembly.Load(m_AssemblyName);
            Type t = asm.GetType((string)root.Attribute("Type"), true);
            object obj = Activator.CreateInstance(t, true);
            foreach (XElement e in root.Elements("Property"))
            {
                PropertyInfo p = t.GetProperty((string)e.Attribute("Name"), BindingFlags.Public | BindingFlags.Instance);
                if (p == null || p.GetSetMethod() == null) continue;
                p.SetValue(obj, TypeDescriptor.GetConverter(p.PropertyType).ConvertFromInvariantString(e.Value), null);
            }
            return obj;
        }
    }
}
