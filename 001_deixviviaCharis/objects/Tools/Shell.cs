using System;
using System.Diagnostics;

namespace de.ixvivia.Charis.Tools {
  public static class Shell {
    /// <summary>
    /// Opens a file, a URL or a mailto address with the program the desktop associates with it: through the shell on Windows,
    /// through xdg-open elsewhere (Mono's shell execution stops before it reaches xdg-open).
    /// </summary>
    public static Process Open(string target) =>
      Environment.OSVersion.Platform == PlatformID.Win32NT
        ? Process.Start(target)
        : Process.Start(new ProcessStartInfo("xdg-open", "\"" + target.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"") { UseShellExecute = false });
  }
}
