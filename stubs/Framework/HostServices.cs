// Stand-in for the maker's HostServices library (framework part: Services, Service, DatastoreSpec, ExnDataStores, IHostServices, CommonInfo, DataItem, LibData): plain working replacement, written from src/'s callers.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using ILVSLib;
using ILVSLib.Datastores;
using ILVSLib.Notifications;

namespace HostServices
{
    /// <summary>
    /// A datastore: the SQLite file it names and the services spec, ";"-separated tokens
    /// "TypeName=Module.Class" for TypeName ProjectsHostServices, LibHostServices and
    /// AppMngmntHostServices (see Program.ServicesSpec in src/Program.cs).
    /// </summary>
    public class DatastoreSpec
    {
        public DatastoreSpec(string fileName, string servicesSpec)
        {
            FileName = fileName;
            ServicesSpec = servicesSpec;
        }
        public string FileName { get; set; }
        public string ServicesSpec { get; set; }
        public override string ToString() { return FileName; }
    }

    public class ExnDataStores
    {
        public DatastoreSpec Proj { get; set; }
        public DatastoreSpec Lib { get; set; }
        public DatastoreSpec AppMngmnt { get; set; }
    }

    /// <summary>
    /// The application object as the host services see it (implemented by the program's exnServices).
    /// </summary>
    public interface IHostServices
    {
        /// <summary>
        /// The service named by the typeName token of servicesSpec, or null.
        /// </summary>
        Service GetService(string servicesSpec, string typeName, DatastoreSpec dsSpec);
        LibData Lib { get; }
        void SetDrawingsTypes(object dsSpec);
        void PassDataFromLayerToMeasurement(object dsSpec);
        void AdjustSheetFigures_AceERP(Datastore datastore);
        void DisableSplitDrawings();
    }

    /// <summary>
    /// Marker of a project's domain object.
    /// </summary>
    public interface IProjectDomain
    {
    }

    public static class CommonInfo
    {
        // The host services answer LibraryNotificationCode.TypeResourceManager with exnServices.Lib.
        static CommonInfo()
        {
            NotificationsManager.AddNotificationClient(new LibNotificationClient());
        }

        public static IHostServices exnServices { get; set; }
        public static bool exnServicesInitialized { get { return exnServices != null; } }
        /// <summary>
        /// Minutes between the users' activity records.
        /// </summary>
        public static int userIsActiveLogInterval { get; set; } = 5;

        class LibNotificationClient : INotificationClient
        {
            readonly Guid m_Id = Guid.NewGuid();
            public Guid NtfctnClientId { get { return m_Id; } }
            public Guid NtfctnGroupId { get { return Guid.Empty; } }
            public NotificationClientClass NtfctnClass { get { return NotificationClientClass.Library; } }
            public bool HandleNotification(INotificationMessage message)
            {
                LibraryNotificationMessage lm = message as LibraryNotificationMessage;
                if (lm == null || lm.Code != LibraryNotificationCode.TypeResourceManager || exnServices == null) return false;
                message.Result = exnServices.Lib;
                return true;
            }
        }
    }

    /// <summary>
    /// A table of business data: Name is the table (and the DataSet table name), KeyFields its
    /// comma-separated key, CodeField the field a code selects (default the first key field).
    /// </summary>
    public class DataItem
    {
        readonly string m_CodeField;
        public DataItem(string name, string keyFields, string codeField = null)
        {
            Name = name;
            KeyFields = keyFields;
            m_CodeField = codeField;
        }
        public string Name { get; private set; }
        public string KeyFields { get; private set; }
        public string CodeField { get { return m_CodeField ?? KeyFields.Split(',')[0].Trim(); } }
        public override string ToString() { return Name; }
    }

    public enum ObjectUseMode
    {
        forRead,
        forUpdate
    }

    /// <summary>
    /// The services of a set of datastores, each made by CommonInfo.exnServices.GetService from its
    /// spec.
    /// </summary>
    public class Services
    {
        Service m_Proj, m_Lib, m_AppMngmnt;

        public Services(ExnDataStores dataStores)
        {
            if (dataStores == null) ilLIB.ThrowExceptionSNH("Services: no datastores");
            DataStores = dataStores;
        }

        public ExnDataStores DataStores { get; private set; }
        public Service ProjectsHostServices { get { return m_Proj ?? (m_Proj = Create(DataStores.Proj, "ProjectsHostServices")); } }
        public Service LibHostServices { get { return m_Lib ?? (m_Lib = Create(DataStores.Lib, "LibHostServices")); } }
        public Service AppMngmntHostServices { get { return m_AppMngmnt ?? (m_AppMngmnt = Create(DataStores.AppMngmnt, "AppMngmntHostServices")); } }

        static Service Create(DatastoreSpec spec, string typeName)
        {
            if (spec == null) ilLIB.ThrowException("No datastore for " + typeName);
            if (CommonInfo.exnServices == null) ilLIB.ThrowException("Host services are not initialized");
            Service srv = CommonInfo.exnServices.GetService(spec.ServicesSpec, typeName, spec);
            if (srv == null) ilLIB.ThrowException(string.Format("No service {0} in \"{1}\"", typeName, spec.ServicesSpec));
            return srv;
        }

        /// <summary>
        /// Clears the services made so far and drops them.
        /// </summary>
        public void ClearHostServices()
        {
            foreach (Service s in new[] { m_Proj, m_Lib, m_AppMngmnt }) if (s != null) s.ClearHostServices();
            m_Proj = m_Lib = m_AppMngmnt = null;
        }

        /// <summary>
        /// Loads the items' rows from the projects datastore; forUpdate also takes their locks.
        /// </summary>
        public DataSet LoadData(Guid operationId, DataSet dataSet, DataItem[] items, string[] codes, object[] methodsParams, ObjectUseMode mode)
        {
            DataSet ds = ProjectsHostServices.LoadData(operationId, dataSet, items, codes, methodsParams);
            if (mode == ObjectUseMode.forUpdate)
            {
                string user = "";
                for (int i = 0; i < items.Length; i++) AppMngmntHostServices.CanLockData(items[i], codes != null ? codes[i] : null, ref user);
            }
            return ds;
        }

        public bool CanLockData(DataItem item, string code, ref string userEditingData)
        {
            return AppMngmntHostServices.CanLockData(item, code, ref userEditingData);
        }

        public void SaveData(Guid operationId, DataSet dataSet)
        {
            ProjectsHostServices.SaveData(operationId, dataSet);
        }
    }

    /// <summary>
    /// Library data of a library datastore: its unit aliases (table UnitAliases: BaseUnit, Alias,
    /// IsDisplay). Loaded once per datastore file until ClearLib.
    /// </summary>
    public class LibData
    {
        static readonly Dictionary<string, LibData> m_Libs = new Dictionary<string, LibData>(StringComparer.OrdinalIgnoreCase);

        public static LibData GetLib(DatastoreSpec spec)
        {
            if (spec == null) ilLIB.ThrowException("No library datastore");
            lock (m_Libs)
            {
                LibData lib;
                if (!m_Libs.TryGetValue(spec.FileName, out lib)) m_Libs[spec.FileName] = lib = new LibData(spec);
                return lib;
            }
        }
        public static void ClearLib()
        {
            lock (m_Libs) m_Libs.Clear();
        }

        LibData(DatastoreSpec spec)
        {
            Service srv = new Services(new ExnDataStores { Lib = spec }).LibHostServices;
            UnitAliases = srv.GetData("UnitAliases", "SELECT BaseUnit, Alias, IsDisplay FROM UnitAliases ORDER BY BaseUnit, Alias");
            BaseToDisplayUnit = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow r in UnitAliases.Rows)
                if (r["IsDisplay"] != DBNull.Value && Convert.ToInt64(r["IsDisplay"]) != 0) BaseToDisplayUnit[r["BaseUnit"].ToString()] = r["Alias"].ToString();
        }

        public DataTable UnitAliases { get; private set; }
        /// <summary>
        /// Base unit code -> the alias shown for it.
        /// </summary>
        public Dictionary<string, string> BaseToDisplayUnit { get; private set; }
    }

    /// <summary>
    /// The host services over one datastore (the host modules' classes are thin subclasses). They
    /// keep their own tables (dbHostServices.HostTables) in the datastore's file.
    /// </summary>
    public class Service
    {
        Datastore m_Datastore;
        readonly Dictionary<Guid, DataItem[]> m_Operations = new Dictionary<Guid, DataItem[]>();

        public Service(DatastoreSpec dsSpec)
        {
            if (dsSpec == null) ilLIB.ThrowExceptionSNH("Service: no datastore spec");
            DatastoreSpec = dsSpec;
        }

        public DatastoreSpec DatastoreSpec { get; private set; }
        public Datastore Datastore
        {
            get
            {
                if (m_Datastore == null)
                {
                    Datastore ds = new Datastore(DatastoreSpec.FileName);
                    dbHostServices.HostTables.Create(ds);
                    m_Datastore = ds;
                }
                return m_Datastore;
            }
        }

        static string UserId { get { return ilLIB.AppFlags.UserId; } }
        static string Now { get { return DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture); } }

        public virtual void ClearHostServices()
        {
            m_Operations.Clear();
            m_Datastore = null;
        }

        #region Users' activity
        /// <summary>
        /// Starts the user's session on this machine and drops locks left by an earlier one.
        /// </summary>
        public void Initialize()
        {
            Datastore.Execute("INSERT OR REPLACE INTO exnUsersActivity (UserId, Machine, LoginTime, LastAlive, LoggedOut) VALUES (@p0, @p1, @p2, @p2, 0)",
                UserId, Environment.MachineName, Now);
            Datastore.Execute("DELETE FROM exnObjectsInUse WHERE UserId = @p0 AND Machine = @p1", UserId, Environment.MachineName);
        }
        public void UserIsAlive()
        {
            Datastore.Execute("UPDATE exnUsersActivity SET LastAlive = @p2 WHERE UserId = @p0 AND Machine = @p1", UserId, Environment.MachineName, Now);
        }
        public void UserLogout()
        {
            Datastore.Execute("UPDATE exnUsersActivity SET LastAlive = @p2, LoggedOut = 1 WHERE UserId = @p0 AND Machine = @p1", UserId, Environment.MachineName, Now);
            Datastore.Execute("DELETE FROM exnObjectsInUse WHERE UserId = @p0 AND Machine = @p1", UserId, Environment.MachineName);
        }
        #endregion

        #region Settings (per user; keys are paths like "a\b\c", compared without case)
        public void SaveSetting(string key, object value)
        {
            if (value == null)
            {
                Datastore.Execute("DELETE FROM exnSettings WHERE UserId = @p0 AND SettingKey = @p1", UserId, key);
                return;
            }
            string type = value is byte[] || value is IConvertible ? value.GetType().FullName : typeof(string).FullName;
            string text = value is byte[] ? Convert.ToBase64String((byte[])value)
                : value is DateTime ? ((DateTime)value).ToString("o", CultureInfo.InvariantCulture)
                : value is double ? ((double)value).ToString("G17", CultureInfo.InvariantCulture)   // reads back equal
                : value is IConvertible ? Convert.ToString(value, CultureInfo.InvariantCulture) : value.ToString();
            Datastore.Execute("INSERT OR REPLACE INTO exnSettings (UserId, SettingKey, SettingValue, ValueType) VALUES (@p0, @p1, @p2, @p3)", UserId, key, text, type);
        }
        /// <summary>
        /// The value saved under key, as the type it was saved as (enums come back as their name); null when none.
        /// </summary>
        public object ReadSetting(string key)
        {
            DataTable dt = Datastore.CreateAndLoadDatatable("setting", "SELECT SettingValue, ValueType FROM exnSettings WHERE UserId = @p0 AND SettingKey = @p1", UserId, key);
            if (dt.Rows.Count == 0) return null;
            string text = dt.Rows[0]["SettingValue"].ToString();
            Type t = Type.GetType(dt.Rows[0]["ValueType"].ToString()) ?? typeof(string);
            if (t == typeof(byte[])) return Convert.FromBase64String(text);
            if (t == typeof(DateTime)) return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (t.IsEnum) return text;
            return Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Deletes key and every key below it.
        /// </summary>
        public void DeleteSetting(string key)
        {
            string like = key.Replace("!", "!!").Replace("%", "!%").Replace("_", "!_") + "\\%";
            Datastore.Execute("DELETE FROM exnSettings WHERE UserId = @p0 AND (SettingKey = @p1 OR SettingKey LIKE @p2 ESCAPE '!')", UserId, key, like);
        }
        #endregion

        #region Objects in use
        /// <summary>
        /// Takes the lock on the item's row (code) or whole table (null code) for this user unless
        /// another user holds it; then userEditingData names that user and the result is false.
        /// </summary>
        public bool CanLockData(DataItem item, string code, ref string userEditingData)
        {
            Datastore.Execute("INSERT OR IGNORE INTO exnObjectsInUse (ObjTable, ObjCode, UserId, Machine, LockTime) VALUES (@p0, @p1, @p2, @p3, @p4)",
                item.Name, code ?? "", UserId, Environment.MachineName, Now);
            DataTable dt = Datastore.CreateAndLoadDatatable("lock", "SELECT UserId, Machine FROM exnObjectsInUse WHERE ObjTable = @p0 AND ObjCode = @p1", item.Name, code ?? "");
            string holder = dt.Rows.Count == 0 ? UserId : dt.Rows[0]["UserId"].ToString();
            bool mine = holder == UserId;
            userEditingData = mine ? "" : holder;
            return mine;
        }
        /// <summary>
        /// Releases this user's locks on the items (all of them when items is null).
        /// </summary>
        public void ClearObjectsInUse(DataItem[] items, string[] codes)
        {
            if (items == null)
            {
                Datastore.Execute("DELETE FROM exnObjectsInUse WHERE UserId = @p0", UserId);
                return;
            }
            for (int i = 0; i < items.Length; i++)
                Datastore.Execute("DELETE FROM exnObjectsInUse WHERE ObjTable = @p0 AND ObjCode = @p1 AND UserId = @p2",
                    items[i].Name, codes != null && codes[i] != null ? codes[i] : "", UserId);
        }
        #endregion

        #region RT info and template parameters
        /// <summary>
        /// The stored run-time info of a user, project, object and code: 0 or 1 row with RTInfo and
        /// RTData (bytes).
        /// </summary>
        public DataTable LoadRTInfo(string userId, Guid projGID, Guid objGID, string code)
        {
            return Datastore.CreateAndLoadDatatable("RTInfo", "SELECT RTInfo, RTData FROM exnRTInfo WHERE UserId = @p0 AND ProjGID = @p1 AND ObjGID = @p2 AND RTCode = @p3",
                userId, projGID, objGID, code);
        }
        public void UpdateRTInfo(string userId, Guid projGID, Guid objGID, string code, string rtInfo, MemoryStream data)
        {
            Datastore.Execute("INSERT OR REPLACE INTO exnRTInfo (UserId, ProjGID, ObjGID, RTCode, RTInfo, RTData) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                userId, projGID, objGID, code, rtInfo, data != null ? data.ToArray() : DBNull.Value);
        }
        /// <summary>
        /// The stored template parameters of the datastore, or null.
        /// </summary>
        public MemoryStream LoadTemplateParams()
        {
            DataTable dt = Datastore.CreateAndLoadDatatable("tp", "SELECT TPData FROM exnTemplateParams WHERE TPId = 1");
            if (dt.Rows.Count == 0 || dt.Rows[0]["TPData"] == DBNull.Value) return null;
            return new MemoryStream((byte[])dt.Rows[0]["TPData"]);
        }
        public void SaveTemplateParams(MemoryStream ms)
        {
            Datastore.Execute("INSERT OR REPLACE INTO exnTemplateParams (TPId, TPData) VALUES (1, @p0)", ms.ToArray());
        }
        #endregion

        #region Data
        public DataTable GetData(string tableName, string sql)
        {
            return Datastore.CreateAndLoadDatatable(tableName, sql);
        }
        public DataTable LoadAllDrawings()
        {
            return GetData("alcPMDrawings", "SELECT * FROM alcPMDrawings");
        }

        /// <summary>
        /// Loads each item's table (the rows whose CodeField equals codes[i], all rows without a code)
        /// into dataSet (a new one when null), keyed by the item's key fields, and remembers the items
        /// for SaveData under operationId. The SQLite implementation takes no method parameters.
        /// </summary>
        public DataSet LoadData(Guid operationId, DataSet dataSet, DataItem[] items, string[] codes, object[] methodsParams)
        {
            if (items == null || items.Length == 0) ilLIB.ThrowExceptionSNH("LoadData: no data items");
            DataSet ds = dataSet ?? new DataSet();
            for (int i = 0; i < items.Length; i++)
            {
                string code = codes != null ? codes[i] : null;
                string sql = "SELECT * FROM \"" + items[i].Name + "\"" + (code != null ? " WHERE \"" + items[i].CodeField + "\" = @p0" : "");
                DataTable dt = Datastore.CreateAndLoadDatatable(items[i].Name, sql, code);
                dt.PrimaryKey = items[i].KeyFields.Split(',').Select(k => dt.Columns[k.Trim()]).ToArray();
                if (ds.Tables.Contains(dt.TableName)) ds.Tables.Remove(dt.TableName);
                ds.Tables.Add(dt);
            }
            m_Operations[operationId] = items;
            return ds;
        }
        /// <summary>
        /// Writes back the changes of the tables loaded under operationId.
        /// </summary>
        public void SaveData(Guid operationId, DataSet dataSet)
        {
            DataItem[] items;
            if (!m_Operations.TryGetValue(operationId, out items)) ilLIB.ThrowExceptionSNH("SaveData: operation " + operationId + " loaded no data");
            foreach (DataItem item in items)
            {
                DataTable dt = dataSet.Tables[item.Name];
                if (dt == null || dt.GetChanges() == null) continue;
                Datastore.UpdateDB(dt, item.Name, Datastore.GetCommands(dt, item.Name, item.KeyFields, "", ""));
            }
        }
        #endregion
    }
}
