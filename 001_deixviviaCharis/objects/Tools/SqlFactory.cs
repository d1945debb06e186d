/*
 * Creates SQL Server connections and commands, typed as the provider-neutral DbConnection and
 * DbCommand.
 */
using System.Data.Common;
using System.Data.SqlClient;

namespace de.ixvivia.Charis.Tools {
  /// <summary>
  /// Connections and commands for SQL Server.
  /// </summary>
  public static class SqlFactory {
    /// <summary>
    /// The connection is returned unopened; opening and disposing it are left to the caller.
    /// </summary>
    public static DbConnection CreateConnection(string connectionString) => new SqlConnection(connectionString);

    public static DbCommand CreateCommand(string sql, DbConnection connection) {
      // The command comes from the connection's own factory, so it belongs to that connection.
      var command = connection.CreateCommand();
      command.CommandText = sql;
      return command;
    }
  }
}
