/*
 * Creates an entity's table with the common columns when it does not exist yet. It checks a cache
 * of existing table names kept per connection string, which Database.ExistingTables fills once.
 * After creating a table it adds the name to that cache, and ResetExistingTables makes the next
 * check read the database again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using de.ixvivia.Charis.Conf;

namespace de.ixvivia.Charis.Objects.Bootstrap {
  /// <summary>
  /// A table named after an entity, with the common columns Id (unless the Loid is the key), Loid, CreatedOn, UpdatedOn, SortKey.
  /// </summary>
  public class BootstrapEntity {
    /// <summary>
    /// Keyed by connection string; each set ignores case, like the lookup in AssureDatabaseTable.
    /// </summary>
    static readonly Dictionary<string, HashSet<string>> existingTables = new Dictionary<string, HashSet<string>>();

    public BootstrapEntity(string technicalName) {
      TechnicalName = technicalName;
    }

    public string TechnicalName { get; }

    public string DatabaseTableName => TechnicalName;

    public static void ResetExistingTables() {
      lock (existingTables)
        existingTables.Clear();
    }

    public static IEnumerable<string> GetExistingTablesCache(DatabaseSettings settings) {
      var key = settings.ConnectionString();
      lock (existingTables) {
        if (!existingTables.TryGetValue(key, out var tables))
          existingTables[key] = tables = new HashSet<string>(Database.ExistingTables(settings), StringComparer.OrdinalIgnoreCase);
        // Returns a copy, so callers can enumerate it outside the lock.
        return tables.ToList();
      }
    }

    public void AssureDatabaseTable(DatabaseSettings settings) {
      if (GetExistingTablesCache(settings).Contains(DatabaseTableName, StringComparer.OrdinalIgnoreCase))
        return;
      // There are three layouts: Loid as the primary key with no Id column, SQLite with an
      // autoincrement Id, or SQL Server with an identity Id.
      var key = settings.LoidAsPrimaryKey ? "[Loid] uniqueidentifier not null primary key, "
        : settings.IsSqlite ? "[Id] integer primary key autoincrement not null, [Loid] uniqueidentifier not null, "
        : "[Id] int identity(1,1) not null primary key, [Loid] uniqueidentifier not null, ";
      var now = settings.IsSqlite ? "(current_timestamp)" : "getdate()";
      var sql = $"create table [{DatabaseTableName}] ({key}[CreatedOn] datetime default {now} not null, [UpdatedOn] datetime default {now} not null, [SortKey] int null)";
      Database.ExecuteNonQuery(settings.ConnectionString(), sql, "assure table " + DatabaseTableName);
      // The name is added only if the cache entry still exists; after a reset, the next check
      // reloads the list from the database.
      lock (existingTables)
        if (existingTables.TryGetValue(settings.ConnectionString(), out var tables))
          tables.Add(DatabaseTableName);
    }
  }
}
