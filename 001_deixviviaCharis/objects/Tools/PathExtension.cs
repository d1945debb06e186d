using System;
using System.IO;

namespace de.ixvivia.Charis.Tools {
  public static class PathExtension {
    /// <summary>
    /// A new, not yet existing file name in the temp folder with the given extension (".bmp").
    /// </summary>
    public static string GetTempFileName(string extension) => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
  }
}
