// Stand-in for the maker's ILStandardLIB library (string helpers, program resources, languages, units): plain working replacement, written from src/'s callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace ILStandardLIB
{
    /// <summary>
    /// What the standard library asks of the application object (settings, languages, unit aliases).
    /// </summary>
    public interface IApplicationGlobalObjectMin
    {
        void SaveSetting(string settingCode, object value);
        object ReadSetting(string settingCode);
        void DeleteKeyTree(string subkey);
        bool LanguageIsValid(string lang);
        System.Data.DataTable UnitAliases();
    }

    public static class ilStandardLIB
    {
        static string m_ApplicationName;
        static string m_ApplicationFolder;

        public static IApplicationGlobalObjectMin ApplicationGlobalObject { get; set; }

        /// <summary>
        /// Defaults to the name of the entry assembly.
        /// </summary>
        public static string ApplicationName
        {
            get
            {
                if (m_ApplicationName == null)
                {
                    Assembly asm = Assembly.GetEntryAssembly();
                    m_ApplicationName = asm != null ? asm.GetName().Name : "Application";
                }
                return m_ApplicationName;
            }
            set { m_ApplicationName = value; }
        }

        /// <summary>
        /// The program's folder; defaults to the application base directory.
        /// </summary>
        public static string ApplicationFolder
        {
            get { return m_ApplicationFolder ?? AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/'); }
            set { m_ApplicationFolder = value; }
        }

        public static string ExecutingAssemblyFolder
        {
            get
            {
                Assembly asm = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                return Path.GetDirectoryName(asm.Location);
            }
        }

        /// <summary>
        /// Returns the text of s up to the first token and leaves the rest (after the token) in s.
        /// Without the token the whole text is returned and s becomes empty.
        /// </summary>
        public static string StrUpToToken(ref string s, string token)
        {
            if (s == null) { s = ""; return ""; }
            int i = s.IndexOf(token, StringComparison.Ordinal);
            if (i < 0)
            {
                string all = s;
                s = "";
                return all;
            }
            string head = s.Substring(0, i);
            s = s.Substring(i + token.Length);
            return head;
        }

        // Languages the program knows: two-letter code and English name, in index order.
        public static readonly string[] Languages = { "de", "el", "en", "es", "fr", "it" };
        public static readonly string[] LanguageNames = { "German", "Greek", "English", "Spanish", "French", "Italian" };
        /// <summary>
        /// Which languages are active, by index of Languages; all are active by default.
        /// </summary>
        public static bool[] LanguagesActive = Languages.Select(l => true).ToArray();

        /// <summary>
        /// Index of a language given by code or English name (case-insensitive); when lang is unknown
        /// the index of defLang, and -1 when neither is known.
        /// </summary>
        public static int LangIndex(string lang, string defLang)
        {
            int i = IndexOfLang(lang);
            return i >= 0 ? i : IndexOfLang(defLang);
        }
        static int IndexOfLang(string lang)
        {
            if (string.IsNullOrEmpty(lang)) return -1;
            for (int i = 0; i < Languages.Length; i++)
                if (string.Equals(Languages[i], lang.Trim(), StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(LanguageNames[i], lang.Trim(), StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }

        static ilResourceManager m_RsrcMngr = new ilResourceManager("valleNia.Strings", "valleNia");
        /// <summary>
        /// The program's string resource (manifest resource "valleNia.Strings.resources").
        /// </summary>
        public static ilResourceManager RsrcMngr { get { return m_RsrcMngr; } }
    }

    /// <summary>
    /// Reads the program's own string resource. It is found as the manifest resource
    /// "&lt;baseName&gt;.resources" of a loaded assembly (the assembly is loaded by name if it is not
    /// loaded yet). A missing key returns the key itself.
    /// </summary>
    public class ilResourceManager
    {
        readonly string m_BaseName;
        readonly string m_AssemblyName;
        ResourceManager m_Manager;

        public ilResourceManager(string baseName, string assemblyName)
        {
            m_BaseName = baseName;
            m_AssemblyName = assemblyName;
        }

        ResourceManager Manager
        {
            get
            {
                if (m_Manager == null)
                {
                    Assembly asm = FindAssembly();
                    if (asm != null) m_Manager = new ResourceManager(m_BaseName, asm);
                }
                return m_Manager;
            }
        }

        Assembly FindAssembly()
        {
            string resName = m_BaseName + ".resources";
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.IsDynamic) continue;
                try
                {
                    if (asm.GetManifestResourceNames().Contains(resName)) return asm;
                }
                catch (NotSupportedException) { }
            }
            try
            {
                Assembly asm = Assembly.Load(m_AssemblyName);
                return asm.GetManifestResourceNames().Contains(resName) ? asm : null;
            }
            catch (IOException) { return null; }
            catch (BadImageFormatException) { return null; }
        }

        /// <summary>
        /// The text for key, or null when the resource or the key is missing.
        /// </summary>
        public string TryGetString(string key)
        {
            if (string.IsNullOrEmpty(key) || Manager == null) return null;
            return Manager.GetString(key, CultureInfo.CurrentUICulture);
        }

        public string GetStrRsrc(string key)
        {
            return TryGetString(key) ?? key;
        }

        public string rsrcGetMessage(string key)
        {
            return GetStrRsrc(key);
        }
    }

    /// <summary>
    /// Unit systems and linear units. Systems: 2 = metric (decimal), 3 = imperial (feet and inches).
    /// Unit tables passed in (base unit code -> display text) translate the standard codes.
    /// </summary>
    public static class UnitsLIB
    {
        public const int Metric = 2;
        public const int Imperial = 3;

        // Linear units per system with their length in metres; the first is the default unit.
        static readonly Dictionary<int, string[]> SystemUnits = new Dictionary<int, string[]>
        {
            { Metric, new[] { "m", "mm", "cm", "dm", "km" } },
            { Imperial, new[] { "ft", "in", "yd", "mi" } },
        };
        static readonly Dictionary<string, double> MetresPerUnit = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
        {
            { "m", 1 }, { "mm", 0.001 }, { "cm", 0.01 }, { "dm", 0.1 }, { "km", 1000 },
            { "ft", 0.3048 }, { "in", 0.0254 }, { "yd", 0.9144 }, { "mi", 1609.344 },
        };

        public static string UnitsSystemStr(int unitsSystem)
        {
            if (unitsSystem == Metric) return "Metric";
            if (unitsSystem == Imperial) return "Imperial";
            return unitsSystem.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Inverse of UnitsSystemStr; 0 for an unknown name.
        /// </summary>
        public static int UnitsSystemInt(string unitsSystem)
        {
            if (string.Equals(unitsSystem, "Metric", StringComparison.OrdinalIgnoreCase)) return Metric;
            if (string.Equals(unitsSystem, "Imperial", StringComparison.OrdinalIgnoreCase)) return Imperial;
            int i;
            return int.TryParse(unitsSystem, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : 0;
        }

        static string Display(Dictionary<string, string> units, string code)
        {
            string txt;
            return units != null && units.TryGetValue(code, out txt) && !string.IsNullOrEmpty(txt) ? txt : code;
        }

        /// <summary>
        /// The linear units of a system as ";"-separated display texts, e.g. "m;mm;cm;dm;km".
        /// </summary>
        public static string StandardUnits(Dictionary<string, string> units, int unitsSystem)
        {
            string[] codes;
            if (!SystemUnits.TryGetValue(unitsSystem, out codes)) return "";
            return string.Join(";", codes.Select(c => Display(units, c)));
        }

        public static string DefaultLinearUnit(Dictionary<string, string> units, int unitsSystem)
        {
            string[] codes;
            if (!SystemUnits.TryGetValue(unitsSystem, out codes)) codes = SystemUnits[Metric];
            return Display(units, codes[0]);
        }

        /// <summary>
        /// A block mark 0.1 m wide expressed in the given unit (1 for an unknown unit).
        /// </summary>
        public static double GetDefaultBlockMarkSize(string unit)
        {
            double mpu;
            return unit != null && MetresPerUnit.TryGetValue(unit.Trim(), out mpu) ? Math.Round(0.1 / mpu, 4) : 1.0;
        }
    }
}
