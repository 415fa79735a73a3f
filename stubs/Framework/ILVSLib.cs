// Stand-in for the maker's ILVSLib library (ilLIB helpers, exceptions, messages, serialization, settings, bar button): plain working replacement, written from src/'s callers.
using System;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using DevExpress.XtraEditors;
using ILStandardLIB;

namespace ILVSLib
{
    /// <summary>
    /// What ilLIB asks of the application object.
    /// </summary>
    public interface IApplicationGlobalObject
    {
        void ClearMem();
        void SendNotification(string code);
    }

    /// <summary>
    /// The main window's side of the inter-process messages.
    /// </summary>
    public interface IMainFrmIntfc
    {
        void HandleClientMessage(int msgId, string message);
    }

    /// <summary>
    /// Points at which the application calls its registered extensions (ExternalConnector.ExtensionServices).
    /// </summary>
    public enum extCall
    {
        exnAfterInitCurrent
    }

    public class ilAppFlags
    {
        public bool DisableUserIsAlive { get; set; }
        /// <summary>
        /// The current user's id; defaults to the operating-system user name.
        /// </summary>
        public string UserId { get; set; } = Environment.UserName;
    }

    public class ilException : Exception
    {
        public ilException(string message) : base(message) { }
    }
    /// <summary>
    /// An error that should not happen (a programming error).
    /// </summary>
    public class ilSNHException : ilException
    {
        public ilSNHException(string message) : base(message) { }
    }
    /// <summary>
    /// A message for the user carried as an exception (wrong input and the like).
    /// </summary>
    public class ilMessageException : ilException
    {
        public ilMessageException(string message) : base(message) { }
    }

    public class ilNameValue
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    /// <summary>
    /// Bar button of the framework (a DevExpress BarButtonItem).
    /// </summary>
    public class BarButton : DevExpress.XtraBars.BarButtonItem
    {
    }

    /// <summary>
    /// Description read from the program's resource under "category_name".
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        public LocalizedDescriptionAttribute(string category, string name)
        {
            Category = category;
            Name = name;
        }
        public string Category { get; private set; }
        public string Name { get; private set; }
        public override string Description
        {
            get { return ilStandardLIB.RsrcMngr.GetStrRsrc(Category + "_" + Name); }
        }
    }

    /// <summary>
    /// User preferences kept through the application object's settings (key "AppSettings\Name");
    /// without an application object they live in memory only.
    /// </summary>
    public class ilAppSettings
    {
        const string Root = "AppSettings\\";
        static ilAppSettings m_AppSettings;
        static IApplicationGlobalObjectMin m_LoadedFrom;

        /// <summary>
        /// Read again whenever the application object has changed since the last read.
        /// </summary>
        public static ilAppSettings AppSettings
        {
            get
            {
                if (m_AppSettings == null || m_LoadedFrom != ilStandardLIB.ApplicationGlobalObject)
                {
                    m_AppSettings = new ilAppSettings();
                    m_LoadedFrom = ilStandardLIB.ApplicationGlobalObject;
                    m_AppSettings.Load();
                }
                return m_AppSettings;
            }
        }

        /// <summary>
        /// 1 = bilinear, anything else nearest neighbour.
        /// </summary>
        public int ImageInterpolationMode { get; set; } = 1;
        public string LoadDrawingInitialDirectory { get; set; } = "";

        void Load()
        {
            IApplicationGlobalObjectMin app = ilStandardLIB.ApplicationGlobalObject;
            if (app == null) return;
            object v = app.ReadSetting(Root + "ImageInterpolationMode");
            if (v != null) ImageInterpolationMode = Convert.ToInt32(v, CultureInfo.InvariantCulture);
            v = app.ReadSetting(Root + "LoadDrawingInitialDirectory");
            if (v != null) LoadDrawingInitialDirectory = v.ToString();
        }

        public void Save()
        {
            IApplicationGlobalObjectMin app = ilStandardLIB.ApplicationGlobalObject;
            if (app == null) return;
            app.SaveSetting(Root + "ImageInterpolationMode", ImageInterpolationMode);
            app.SaveSetting(Root + "LoadDrawingInitialDirectory", LoadDrawingInitialDirectory);
        }
    }

    public static class ilLIB
    {
        static string m_RunId;
        static string m_LogFileName;
        static IMainFrmIntfc m_MainFrmIntfc;

        public static IApplicationGlobalObject ApplicationGlobalObject { get; set; }
        public static Form MainForm { get; set; }
        /// <summary>
        /// Defaults to the main form when it implements IMainFrmIntfc.
        /// </summary>
        public static IMainFrmIntfc MainFrmIntfc
        {
            get { return m_MainFrmIntfc ?? MainForm as IMainFrmIntfc; }
            set { m_MainFrmIntfc = value; }
        }
        public static ilAppFlags AppFlags { get; } = new ilAppFlags();
        public static bool DevMode { get; set; }
        public static string LanguageTwoLetters { get; set; } = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

        /// <summary>
        /// An id unique to this run of the program.
        /// </summary>
        public static string RunId
        {
            get { return m_RunId ?? (m_RunId = Guid.NewGuid().ToString("N")); }
        }

        public static string LogFileName
        {
            get
            {
                return m_LogFileName ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    ilStandardLIB.ApplicationName, "ilLIB.log");
            }
            set { m_LogFileName = value; }
        }

        #region Errors and messages
        public static void ThrowException(string message) { throw new ilException(message); }
        public static void ThrowExceptionSNH(string message) { throw new ilSNHException(message); }
        public static void MessageException(string message) { throw new ilMessageException(message); }
        public static void MessageExceptionRsrc(string rsrcKey)
        {
            throw new ilMessageException(ilStandardLIB.RsrcMngr.GetStrRsrc(rsrcKey));
        }

        public static DialogResult MsgBox(string message)
        {
            return XtraMessageBox.Show(message, ilStandardLIB.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        /// <summary>
        /// Shows the resource text of rsrcKey; isError picks the error icon.
        /// </summary>
        public static DialogResult MsgBoxRsrc(string rsrcKey, bool isError)
        {
            return XtraMessageBox.Show(ilStandardLIB.RsrcMngr.GetStrRsrc(rsrcKey), ilStandardLIB.ApplicationName, MessageBoxButtons.OK,
                isError ? MessageBoxIcon.Error : MessageBoxIcon.Information);
        }

        /// <summary>
        /// Reports an exception: a message box when showMessage, a line in LogFileName when logIt.
        /// It is thrown again only when rethrow is true.
        /// </summary>
        public static void HandleExceptions(Exception e, bool showMessage, bool logIt, bool rethrow = false)
        {
            if (logIt) Log(e.GetType().Name + ": " + e);
            if (showMessage)
                XtraMessageBox.Show(e.Message, ilStandardLIB.ApplicationName, MessageBoxButtons.OK,
                    e is ilMessageException ? MessageBoxIcon.Warning : MessageBoxIcon.Error);
            if (rethrow) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();
        }

        /// <summary>
        /// Appends a line to LogFileName; a log that cannot be written is skipped.
        /// </summary>
        public static void Log(string line)
        {
            try
            {
                string dir = Path.GetDirectoryName(LogFileName);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.AppendAllText(LogFileName, DateTime.Now.ToString("s", CultureInfo.InvariantCulture) + " " + line + Environment.NewLine);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
        #endregion

        /// <summary>
        /// Calls the extensions registered in ExternalConnector.ExtensionServices.
        /// </summary>
        public static void ExtensionServicesCall(extCall call, object prms)
        {
            ExternalConnector.ExtensionServices.Call(call, prms);
        }

        public static void ClearMem()
        {
            if (ApplicationGlobalObject != null)
            {
                ApplicationGlobalObject.ClearMem();
                return;
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        #region Strings and numbers
        /// <summary>
        /// The value of the "key=value" token named key in a sep-separated list; "" when absent.
        /// </summary>
        public static string ReadToken(string key, string source, string sep)
        {
            return Extensions.StringExtensions.ReadToken(source, key, sep);
        }

        /// <summary>
        /// Case-insensitive comparison; null counts as "".
        /// </summary>
        public static bool IsEqual(this string s1, string s2)
        {
            return string.Equals(s1 ?? "", s2 ?? "", StringComparison.OrdinalIgnoreCase);
        }

        static string DecSep { get { return CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator; } }

        /// <summary>
        /// Calculation format ('.' decimal point) to display format (the current culture's).
        /// </summary>
        public static string Num2View(string s)
        {
            if (s == null) return "";
            return DecSep == "." ? s : s.Replace(".", DecSep);
        }
        /// <summary>
        /// Display format to calculation format.
        /// </summary>
        public static string Num2Calc(string s)
        {
            if (s == null) return "";
            return DecSep == "." ? s : s.Replace(DecSep, ".");
        }
        /// <summary>
        /// A number or formula as stored: calculation format.
        /// </summary>
        public static string Func2Store(string s)
        {
            return Num2Calc(s);
        }

        /// <summary>
        /// Parses a number in display or calculation format; a lone ',' counts as the decimal point.
        /// On failure returns false and leaves value unchanged.
        /// </summary>
        public static bool ToDoubleEx(string s, ref double value)
        {
            double d;
            if (!Extensions.StringExtensions.TryParseNumber(Num2Calc(s), out d)) return false;
            value = d;
            return true;
        }
        public static bool IsNumeric(string s)
        {
            double d = 0;
            return ToDoubleEx(s, ref d);
        }
        /// <summary>
        /// String to double; 0 when it is not a number.
        /// </summary>
        public static double s2d(this string s)
        {
            double d = 0;
            return ToDoubleEx(s, ref d) ? d : 0;
        }
        public static int ToInt(string s)
        {
            int i;
            return int.TryParse((s ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : 0;
        }
        public static ulong ToULong(string s, ulong defValue)
        {
            ulong u;
            return ulong.TryParse((s ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out u) ? u : defValue;
        }
        public static bool IsZero(double d)
        {
            return Math.Abs(d) <= 1e-9;
        }
        #endregion

        /// <summary>
        /// True when the column's value of an added row is set or of a modified row differs from the
        /// original.
        /// </summary>
        public static bool ValueModified(this DataRow row, string column)
        {
            if (row.RowState == DataRowState.Added) return row[column] != DBNull.Value;
            if (row.RowState != DataRowState.Modified) return false;
            return !Equals(row[column, DataRowVersion.Original], row[column, DataRowVersion.Current]);
        }

        /// <summary>
        /// Deletes every empty folder in the tree under path, path included.
        /// </summary>
        public static void DeleteEmptyDirs(string path)
        {
            if (!Directory.Exists(path)) return;
            foreach (string dir in Directory.GetDirectories(path)) DeleteEmptyDirs(dir);
            if (Directory.GetFileSystemEntries(path).Length == 0) Directory.Delete(path);
        }

        #region Serialization
        /// <summary>
        /// Writes the object's public read/write properties (see ObjectSerialization).
        /// </summary>
        public static MemoryStream SerializeObject(object obj)
        {
            return ObjectSerialization.ObjectSerializer.Serialize(obj);
        }
        /// <summary>
        /// XML serialization; extraTypes are the types of nested members.
        /// </summary>
        public static MemoryStream MscSerializeObject(object obj, params Type[] extraTypes)
        {
            MemoryStream ms = new MemoryStream();
            new XmlSerializer(obj.GetType(), extraTypes).Serialize(ms, obj);
            ms.Position = 0;
            return ms;
        }
        public static T MscDeSerializeObject<T>(Stream stream, params Type[] extraTypes)
        {
            return (T)new XmlSerializer(typeof(T), extraTypes).Deserialize(stream);
        }
        #endregion
    }
}
