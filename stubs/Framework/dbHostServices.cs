// Stand-in for the maker's dbHostServices library (the host services' own tables in a datastore): plain working replacement, written from src/'s callers.
using ILVSLib.Datastores;

namespace dbHostServices
{
    /// <summary>
    /// The tables the host services keep in every datastore file they open.
    /// </summary>
    public static class HostTables
    {
        public static readonly string[] Ddl =
        {
            "CREATE TABLE IF NOT EXISTS exnSettings (UserId TEXT NOT NULL, SettingKey TEXT NOT NULL COLLATE NOCASE, SettingValue TEXT, ValueType TEXT, PRIMARY KEY (UserId, SettingKey))",
            "CREATE TABLE IF NOT EXISTS exnUsersActivity (UserId TEXT NOT NULL, Machine TEXT NOT NULL, LoginTime TEXT, LastAlive TEXT, LoggedOut INTEGER NOT NULL DEFAULT 0, PRIMARY KEY (UserId, Machine))",
            "CREATE TABLE IF NOT EXISTS exnObjectsInUse (ObjTable TEXT NOT NULL, ObjCode TEXT NOT NULL, UserId TEXT NOT NULL, Machine TEXT, LockTime TEXT, PRIMARY KEY (ObjTable, ObjCode))",
            "CREATE TABLE IF NOT EXISTS exnRTInfo (UserId TEXT NOT NULL, ProjGID TEXT NOT NULL, ObjGID TEXT NOT NULL, RTCode TEXT NOT NULL, RTInfo TEXT, RTData BLOB, PRIMARY KEY (UserId, ProjGID, ObjGID, RTCode))",
            "CREATE TABLE IF NOT EXISTS exnTemplateParams (TPId INTEGER PRIMARY KEY, TPData BLOB)",
            "CREATE TABLE IF NOT EXISTS UnitAliases (BaseUnit TEXT NOT NULL, Alias TEXT NOT NULL, IsDisplay INTEGER NOT NULL DEFAULT 0, PRIMARY KEY (BaseUnit, Alias))",
        };

        public static void Create(Datastore ds)
        {
            foreach (string sql in Ddl) ds.Execute(sql);
        }
    }
}
