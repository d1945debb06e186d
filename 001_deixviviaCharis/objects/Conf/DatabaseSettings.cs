using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using de.ixvivia.Charis.Tools;

namespace de.ixvivia.Charis.Conf {
  /// <summary>
  /// Describes one database: a SQL Server database on a host, or a SQLite file. "User" is the
  /// data database, "model" the metadata database; "core" is the framework's own model, whose
  /// database is named like the product.
  /// </summary>
  public class DatabaseSettings {
    public static DatabaseSettings UserDatabase { get; set; }

    public static DatabaseSettings ModelDatabase { get; set; }

    public static bool UserIsCore => IsCoreName(UserDatabase?.NameWithoutSuffix);

    public static bool ModelIsCore => IsCoreName(ModelDatabase?.NameWithoutSuffix);

    public static string UserDatabaseName => UserDatabase?.Name;

    /// <summary>
    /// Tables that only a model database holds.
    /// </summary>
    public static IEnumerable<string> CoreTableNames { get; } = new[] { "Entity", "Attribute", "FormView", "FormViewWidget", "TableView", "TableViewColumn", "UserEntryPoint" };

    public static string UserMasterConnectionString() => new DatabaseSettings("master", UserDatabase.host, UserDatabase.username, UserDatabase.password).ConnectionString();

    static bool IsCoreName(string name) => Product.Name.Equals(name, StringComparison.OrdinalIgnoreCase);

    readonly string databaseName;
    readonly string host;
    readonly string username;
    readonly string password;

    public DatabaseSettings(string databaseName = null, string host = null, string username = null, string password = null) {
      this.databaseName = databaseName;
      this.host = host;
      this.username = username;
      this.password = password;
    }

    /// <summary>
    /// A SQLite file. The file is created on first connect, so IsNew is decided here.
    /// </summary>
    public DatabaseSettings(string databaseName, string host, string fileName, bool isLiteDb) {
      this.databaseName = databaseName;
      this.host = host;
      File = string.IsNullOrEmpty(fileName) ? null : Path.GetFullPath(fileName);
      IsNew = File != null && (!System.IO.File.Exists(File) || new FileInfo(File).Length == 0);
    }

    public string File { get; }

    public bool IsSqlite => File != null;

    public bool IsSqlServer => !IsSqlite;

    public bool IsNew { get; }

    public bool LoidAsPrimaryKey { get; set; }

    public string Name => databaseName ?? (IsSqlite ? Path.GetFileNameWithoutExtension(File) : null);

    public string NameWithoutSuffix => Name?.RemoveSuffix();

    /// <summary>
    /// When the SQLite file was made: the CreatedOn of its first user, whom the bootstrapper writes
    /// on the file's first start. The file's own creation time is its last status change on Linux.
    /// </summary>
    public DateTime? FileTimestamp => IsSqlite && System.IO.File.Exists(File) ? Objects.Database.Fetch1Row(ConnectionString(), "select [CreatedOn] from [User] order by [CreatedOn]")?["CreatedOn"] as DateTime? : null;

    public string ConnectionString() {
      if (IsSqlite)
        return $"Data Source={File};Version=3;BinaryGUID=False;";
      var builder = new DbConnectionStringBuilder { ["Server"] = host ?? ".", ["Database"] = databaseName ?? "master" };
      if (string.IsNullOrEmpty(username)) {
        builder["Integrated Security"] = "True";
      } else {
        builder["User ID"] = username;
        builder["Password"] = password;
      }
      return builder.ConnectionString;
    }

    public override string ToString() => IsSqlite ? File : $"{Name} on {host ?? "."}";
  }
}
