using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using de.ixvivia.Charis.Conf;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace de.ixvivia.Charis.Objects.Bootstrap {
  /// <summary>
  /// Framework-level bootstrap: Serilog with a level switch, and the table/column definitions read from a model database
  /// (tables Entity, Attribute, AttributeType).
  /// </summary>
  public static class Bootstrapper {
    public static LoggingLevelSwitch LoggingLevelSwitch { get; } = new LoggingLevelSwitch(LogEventLevel.Information);

    public static bool LogSql { get; set; }

    /// <summary>
    /// Logs to a daily file in logFolder (default: LocalApplicationData\&lt;Manufacturer&gt;\&lt;Product.Name&gt;\logs) named
    /// after logFileName (default: the product name). minimumLevel is a Serilog level name, or "Sql" for Verbose with SQL.
    /// </summary>
    public static void ConfigureLogger(string logFolder, string logFileName, string minimumLevel) {
      if ("Sql".Equals(minimumLevel, StringComparison.OrdinalIgnoreCase)) {
        LogSql = true;
        minimumLevel = nameof(LogEventLevel.Verbose);
      }
      if (Enum.TryParse(minimumLevel, true, out LogEventLevel level))
        LoggingLevelSwitch.MinimumLevel = level;
      var folder = logFolder ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Product.Manufacturer, Product.Name, "logs");
      Log.Logger = new LoggerConfiguration()
        .MinimumLevel.ControlledBy(LoggingLevelSwitch)
        .WriteTo.File(Path.Combine(folder, (logFileName ?? Product.Name) + "-.log"), rollingInterval: RollingInterval.Day, retainedFileCountLimit: 10, shared: true)
        .CreateLogger();
      Log.Information($"{Product.Identification} started");
    }

    public static IList<BootstrapEntity> GetEntities(DatabaseSettings settings, bool modelDataOnly = false, bool copyModelDataOnly = false) {
      var sql = "select e.TechnicalName from [Entity] e where e.TechnicalName is not null"
              + (modelDataOnly ? " and e.ModelData=1" : "")
              + (copyModelDataOnly ? " and e.CopyModelData=1" : "")
              + " order by e.SortKey, e.Id";
      return Database.FetchAllRows(settings.ConnectionString(), sql).Select(x => new BootstrapEntity((string)x["TechnicalName"])).ToList();
    }

    /// <summary>
    /// Attributes with a column: not transient, and of an attribute type that has a SQL type (collections have none).
    /// </summary>
    public static IList<BootstrapAttribute> GetAttributes(DatabaseSettings settings, bool modelDataOnly = false) {
      var sql = "select e.TechnicalName as TableName, a.TechnicalName, t.SqliteType, t.SqlServerType from [Attribute] a"
              + " inner join [Entity] e on e.Id=a.Entity inner join [AttributeType] t on t.Id=a.AttributeType"
              + " where (a.Transient is null or a.Transient=0) and t.SqliteType is not null and a.TechnicalName is not null"
              + (modelDataOnly ? " and e.ModelData=1" : "")
              + " order by e.SortKey, e.Id, a.SortKey, a.Id";
      return Database.FetchAllRows(settings.ConnectionString(), sql)
        .Select(x => new BootstrapAttribute((string)x["TableName"], (string)x["TechnicalName"], x["SqliteType"] as string, x["SqlServerType"] as string)).ToList();
    }
  }
}
