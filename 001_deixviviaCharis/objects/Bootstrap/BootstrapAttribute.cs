using de.ixvivia.Charis.Conf;

namespace de.ixvivia.Charis.Objects.Bootstrap {
  /// <summary>
  /// A column of an entity's table; its type is the attribute type's SQL type (e.g. "nvarchar(4000) null collate nocase").
  /// </summary>
  public class BootstrapAttribute {
    public BootstrapAttribute(string tableName, string technicalName, string sqliteType, string sqlServerType) {
      TableName = tableName;
      TechnicalName = technicalName;
      SqliteType = sqliteType;
      SqlServerType = sqlServerType;
    }

    public string TableName { get; }

    public string TechnicalName { get; }

    public string SqliteType { get; }

    public string SqlServerType { get; }

    /// <summary>
    /// Adds the column when its table exists and lacks it.
    /// </summary>
    public void AssureDatabaseColumn(DatabaseSettings settings) {
      var type = settings.IsSqlite ? SqliteType : SqlServerType ?? SqliteType?.Replace(" collate nocase", "");
      if (string.IsNullOrEmpty(type))
        return;
      var columns = Database.TableColumns(settings, TableName);
      if (columns.Count == 0 || columns.Contains(TechnicalName))
        return;
      Database.ExecuteNonQuery(settings.ConnectionString(), $"alter table [{TableName}] add {(settings.IsSqlite ? "column " : "")}[{TechnicalName}] {type}", "assure column " + TableName + "." + TechnicalName);
    }
  }
}
