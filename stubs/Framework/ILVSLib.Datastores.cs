// Stand-in for the maker's ILVSLib library (ILVSLib.Datastores: SQL over a database file, here SQLite through Mono.Data.Sqlite): plain working replacement, written from src/'s callers.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace ILVSLib.Datastores
{
    /// <summary>
    /// What UpdateDB writes: the table, the key fields rows are matched on, and the fields written.
    /// </summary>
    public class DatastoreCommands
    {
        public string Table { get; set; }
        public string[] KeyFields { get; set; }
        public string[] Fields { get; set; }
    }

    /// <summary>
    /// One SQLite database file. Each call opens its own connection. Values are bound as parameters;
    /// GUIDs are written as text ("D" format) and enums as integers.
    /// </summary>
    public class Datastore
    {
        public Datastore(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }
        public string ConnectionString { get { return "Data Source=" + FileName + ";Version=3;BinaryGUID=False"; } }

        T Run<T>(Func<SqliteConnection, T> work)
        {
            using (SqliteConnection conn = new SqliteConnection(ConnectionString))
            {
                conn.Open();
                return work(conn);
            }
        }

        static object ToDb(object v)
        {
            if (v == null) return DBNull.Value;
            if (v is Guid) return ((Guid)v).ToString("D");
            if (v is Enum) return Convert.ToInt64(v);
            return v;
        }

        static SqliteCommand Command(SqliteConnection conn, string sql, object[] values)
        {
            SqliteCommand cmd = new SqliteCommand(sql, conn);
            for (int i = 0; values != null && i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, ToDb(values[i]));
            return cmd;
        }

        /// <summary>
        /// Runs sql (values bound to @p0, @p1 …) and returns a table named name.
        /// </summary>
        public DataTable CreateAndLoadDatatable(string name, string sql, params object[] values)
        {
            return Run(conn =>
            {
                DataTable dt = new DataTable(name);
                using (SqliteCommand cmd = Command(conn, sql, values))
                using (SqliteDataAdapter da = new SqliteDataAdapter(cmd))
                    da.Fill(dt);
                return dt;
            });
        }

        /// <summary>
        /// Runs a statement (values bound to @p0, @p1 …); returns the rows affected.
        /// </summary>
        public int Execute(string sql, params object[] values)
        {
            return Run(conn =>
            {
                using (SqliteCommand cmd = Command(conn, sql, values)) return cmd.ExecuteNonQuery();
            });
        }

        /// <summary>
        /// Runs sql with each @Name bound to paramsRow[Name] (the row's given version, Default when
        /// null). tableName only names the row's table in the error for a missing column.
        /// </summary>
        public int ExecScript(string sql, DataRow paramsRow, string tableName = null, DataRowVersion? version = null)
        {
            return Run(conn =>
            {
                using (SqliteCommand cmd = new SqliteCommand(sql, conn))
                {
                    if (paramsRow != null)
                        foreach (string name in Regex.Matches(sql, @"@(\w+)").Cast<Match>().Select(m => m.Groups[1].Value).Distinct())
                        {
                            if (!paramsRow.Table.Columns.Contains(name))
                                ilLIB.ThrowException(string.Format("Column {0} not in {1}", name, tableName ?? paramsRow.Table.TableName));
                            cmd.Parameters.AddWithValue("@" + name, ToDb(paramsRow[name, version ?? DataRowVersion.Default]));
                        }
                    return cmd.ExecuteNonQuery();
                }
            });
        }

        /// <summary>
        /// keyFields: comma list. options: ";" tokens, "IncludeFields=a,b" writes only those fields
        /// (default every column but the keys). excludeFields: comma list never written.
        /// </summary>
        public DatastoreCommands GetCommands(DataTable dt, string table, string keyFields, string options, string excludeFields)
        {
            Func<string, string[]> list = s => (s ?? "").Split(',').Select(f => f.Trim()).Where(f => f != "").ToArray();
            string[] keys = list(keyFields);
            if (keys.Length == 0) ilLIB.ThrowException("GetCommands: no key fields for " + table);
            string[] fields = list(Extensions.StringExtensions.ReadToken(options, "IncludeFields", ";"));
            if (fields.Length == 0) fields = dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
            string[] excl = keys.Concat(list(excludeFields)).ToArray();
            fields = fields.Where(f => !excl.Contains(f, StringComparer.OrdinalIgnoreCase)).ToArray();
            return new DatastoreCommands { Table = table, KeyFields = keys, Fields = fields };
        }

        /// <summary>
        /// Writes the changed rows (rows, or all of dt) in one transaction: modified rows update the
        /// command's fields matched on the original key values, added rows are inserted, deleted rows
        /// deleted. rowUpdated is called per written row; the rows' changes are accepted unless
        /// acceptChanges is false. Returns the number of rows written.
        /// </summary>
        public int UpdateDB(DataTable dt, string table, DatastoreCommands commands, DataRow[] rows = null,
            DataRowChangeEventHandler rowUpdated = null, bool? acceptChanges = null)
        {
            List<DataRow> todo = (rows ?? dt.Rows.Cast<DataRow>().ToArray())
                .Where(r => r.RowState == DataRowState.Added || r.RowState == DataRowState.Modified || r.RowState == DataRowState.Deleted).ToList();
            string[] keys = commands.KeyFields;
            string[] fields = commands.Fields;
            string where = string.Join(" AND ", keys.Select((k, i) => Q(k) + " = @k" + i));
            int written = Run(conn =>
            {
                int n = 0;
                using (SqliteTransaction tran = conn.BeginTransaction())
                {
                    foreach (DataRow r in todo)
                    {
                        SqliteCommand cmd = new SqliteCommand("", conn, tran);
                        DataRowAction action;
                        if (r.RowState == DataRowState.Modified)
                        {
                            if (fields.Length == 0) continue;
                            cmd.CommandText = string.Format("UPDATE {0} SET {1} WHERE {2}", Q(table),
                                string.Join(", ", fields.Select((f, i) => Q(f) + " = @f" + i)), where);
                            action = DataRowAction.Change;
                        }
                        else if (r.RowState == DataRowState.Added)
                        {
                            string[] all = keys.Concat(fields).ToArray();
                            cmd.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", Q(table), string.Join(", ", all.Select(Q)),
                                string.Join(", ", keys.Select((k, i) => "@k" + i).Concat(fields.Select((f, i) => "@f" + i))));
                            action = DataRowAction.Add;
                        }
                        else
                        {
                            cmd.CommandText = string.Format("DELETE FROM {0} WHERE {1}", Q(table), where);
                            action = DataRowAction.Delete;
                        }
                        DataRowVersion keyVersion = r.RowState == DataRowState.Added ? DataRowVersion.Current : DataRowVersion.Original;
                        for (int i = 0; i < keys.Length; i++) cmd.Parameters.AddWithValue("@k" + i, ToDb(r[keys[i], keyVersion]));
                        if (action != DataRowAction.Delete)
                            for (int i = 0; i < fields.Length; i++) cmd.Parameters.AddWithValue("@f" + i, ToDb(r[fields[i]]));
                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                        n++;
                        if (rowUpdated != null) rowUpdated(this, new DataRowChangeEventArgs(r, action));
                    }
                    tran.Commit();
                }
                return n;
            });
            if (acceptChanges != false) foreach (DataRow r in todo) r.AcceptChanges();
            return written;
        }

        static string Q(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}
