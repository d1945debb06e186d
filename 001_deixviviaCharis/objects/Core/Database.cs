/*
 * Every call goes through run, which opens a new connection, binds the values as @p0, @p1 …, runs
 * one action and closes the connection again. read turns a data reader into case-insensitive row
 * dictionaries before the connection closes. Execute also empties the column cache whenever the
 * SQL looks like a schema change, so the next TableColumns call reads the columns again.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using de.ixvivia.Charis.Conf;
using Mono.Data.Sqlite;

namespace de.ixvivia.Charis.Objects {
  /// <summary>
  /// ADO.NET access to SQL Server (System.Data.SqlClient) and SQLite (Mono.Data.Sqlite). A connection string is SQLite when it
  /// contains "Version=3". Values of new SQL go in as parameters @p0, @p1, ...; DBNull comes back as null.
  /// </summary>
  public static class Database {
    /// <summary>
    /// Keyed by connection string and table name joined with "|".
    /// </summary>
    static readonly Dictionary<string, HashSet<string>> columnsCache = new Dictionary<string, HashSet<string>>();

    public static bool IsSqlite(string connectionString) => connectionString?.IndexOf("Version=3", StringComparison.OrdinalIgnoreCase) >= 0;

    public static DbConnection Open(string connectionString) {
      // BinaryGUID=False is appended unless the string already sets it, after trailing semicolons
      // are trimmed: "Data Source=a.db;Version=3;" becomes "Data
      // Source=a.db;Version=3;BinaryGUID=False;".
      DbConnection connection = IsSqlite(connectionString)
        ? new SqliteConnection(connectionString.IndexOf("BinaryGUID", StringComparison.OrdinalIgnoreCase) >= 0 ? connectionString : connectionString.TrimEnd(';') + ";BinaryGUID=False;")
        : new SqlConnection(connectionString);
      // A connection that fails to open is disposed before the error is passed on.
      try {
        connection.Open();
      } catch {
        connection.Dispose();
        throw;
      }
      return connection;
    }

    /// <summary>
    /// The action runs before the connection is disposed, so any results must be fully read inside
    /// it, as read does.
    /// </summary>
    static T run<T>(string connectionString, string sql, string taskName, object[] values, Func<DbCommand, T> action) {
      var start = DateTime.Now;
      using (var connection = Open(connectionString))
      using (var command = connection.CreateCommand()) {
        command.CommandText = sql;
        for (var i = 0; values != null && i < values.Length; i++) {
          var parameter = command.CreateParameter();
          parameter.ParameterName = "@p" + i;
          // Null is sent as DBNull.Value, because ADO.NET parameters do not accept a plain null.
          parameter.Value = values[i] ?? DBNull.Value;
          command.Parameters.Add(parameter);
        }
        try {
          return action(command);
        } finally {
          // Logged in finally, so statements that fail are also timed.
          if (Bootstrap.Bootstrapper.LogSql)
            Serilog.Log.Verbose("{Task}: {Milliseconds} ms for {Sql}", taskName, (int)(DateTime.Now - start).TotalMilliseconds, sql);
        }
      }
    }

    static IList<IDictionary<string, object>> read(DbCommand command, int max) {
      var rows = new List<IDictionary<string, object>>();
      using (var reader = command.ExecuteReader()) {
        // The limit is tested before Read, so Fetch1Row reads exactly one row.
        while (rows.Count < max && reader.Read()) {
          var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
          for (var i = 0; i < reader.FieldCount; i++) {
            var value = reader.GetValue(i);
            // If two columns share a name, the later one wins.
            row[reader.GetName(i)] = value is DBNull ? null : value;
          }
          rows.Add(row);
        }
      }
      return rows;
    }

    public static void AssureConnection(string connectionString) {
      using (Open(connectionString)) { }
    }

    public static bool CheckConnection(string connectionString) {
      try {
        AssureConnection(connectionString);
        return true;
      } catch (Exception e) {
        Serilog.Log.Warning(e, "connection failed");
        return false;
      }
    }

    public static int ExecuteNonQuery(string sql) => ExecuteNonQuery(DatabaseSettings.UserDatabase.ConnectionString(), sql, null);

    public static int ExecuteNonQuery(string connectionString, string sql, string taskName) => Execute(connectionString, sql, taskName);

    public static int Execute(string connectionString, string sql, string taskName, params object[] values) {
      if (IsSchemaChange(sql))
        lock (columnsCache) columnsCache.Clear();
      return run(connectionString, sql, taskName, values, c => c.ExecuteNonQuery());
    }

    /// <summary>
    /// Matches these words anywhere in the text and in any case; a false match only costs one extra
    /// column read.
    /// </summary>
    static bool IsSchemaChange(string sql) => sql.IndexOf("create ", StringComparison.OrdinalIgnoreCase) >= 0 || sql.IndexOf("alter ", StringComparison.OrdinalIgnoreCase) >= 0 || sql.IndexOf("drop ", StringComparison.OrdinalIgnoreCase) >= 0;

    public static object ExecuteScalar(string connectionString, string sql, string taskName, params object[] values) {
      var result = run(connectionString, sql, taskName, values, c => c.ExecuteScalar());
      return result is DBNull ? null : result;
    }

    public static int? ExecuteScalarInt(string connectionString, string sql, string taskName) {
      var result = ExecuteScalar(connectionString, sql, taskName);
      // Converts whatever integer type the provider returns (e.g. a long from SQLite) to int; null
      // stays null.
      return result == null ? (int?)null : Convert.ToInt32(result, CultureInfo.InvariantCulture);
    }

    public static IDictionary<string, object> Fetch1Row(string connectionString, string sql) => run(connectionString, sql, "fetch 1 row", null, c => read(c, 1)).FirstOrDefault();

    public static IList<IDictionary<string, object>> FetchAllRows(string connectionString, string sql) => FetchAllRows(connectionString, sql, null);

    public static IList<IDictionary<string, object>> FetchAllRows(string connectionString, string sql, params object[] values) => run(connectionString, sql, "fetch rows", values, c => read(c, int.MaxValue));

    public static string ToSqlEqualCondition(string columnName, object value, DatabaseSettings settings) {
      if (value == null)
        return "[" + columnName + "] is null";
      var text = value is bool b ? (b ? "1" : "0")
        : value is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
        : Convert.ToString(value, CultureInfo.InvariantCulture);
      // Examples: ("Name", "O'Hara") on SQL Server gives [Name]=N'O''Hara', true gives '1', and
      // null gives "[Name] is null".
      return "[" + columnName + "]=" + (settings?.IsSqlServer == true && value is string ? "N" : "") + "'" + text.Replace("'", "''") + "'";
    }

    public static IEnumerable<string> ExistingTables(DatabaseSettings settings) {
      var sql = settings.IsSqlite ? "select name from sqlite_master where type='table'" : "select TABLE_NAME as name from INFORMATION_SCHEMA.TABLES";
      return FetchAllRows(settings.ConnectionString(), sql).Select(x => x["name"] as string).ToList();
    }

    /// <summary>
    /// Column names of a table, cached per connection until the next schema change made through this class. Empty when the table
    /// does not exist.
    /// </summary>
    public static ISet<string> TableColumns(DatabaseSettings settings, string tableName) {
      var key = settings.ConnectionString() + "|" + tableName;
      // Lookup and store use separate locks, so two threads may both query; the later store wins
      // with the same result.
      lock (columnsCache) {
        if (columnsCache.TryGetValue(key, out var cached))
          return cached;
      }
      var rows = settings.IsSqlite
        ? FetchAllRows(settings.ConnectionString(), "pragma table_info([" + tableName.Replace("]", "]]") + "])")
        : FetchAllRows(settings.ConnectionString(), "select COLUMN_NAME as name from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME=@p0", tableName);
      var columns = new HashSet<string>(rows.Select(x => x["name"] as string), StringComparer.OrdinalIgnoreCase);
      lock (columnsCache) columnsCache[key] = columns;
      return columns;
    }

    public static void ResetColumnsCache() {
      lock (columnsCache) columnsCache.Clear();
    }
  }
}
