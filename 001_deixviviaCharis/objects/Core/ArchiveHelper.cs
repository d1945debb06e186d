using System.IO;

namespace de.ixvivia.Charis.Objects {
  /// <summary>
  /// An archived model init script, "initModelDatabase.sql" in the coding folder, overrides the embedded one.
  /// </summary>
  public static class ArchiveHelper {
    public static string GetInitModelScript() {
      var folder = RuntimeSettings.CodingFolder;
      var path = string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, "initModelDatabase.sql");
      return path != null && File.Exists(path) ? File.ReadAllText(path) : null;
    }
  }
}
