/*
 * Writes timing, settings and shutdown messages to Serilog's static logger. LogEnd closes and
 * flushes it, so it must be the last logging call.
 */
using System;
using System.Reflection;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Tools;
using Serilog;

namespace de.ixvivia.Charis.Conf {
  public static class Logging {
    /// <summary>
    /// Logs "n ms for Namespace.Type.Method - context" at debug level.
    /// </summary>
    public static void LogDuration(MethodBase method, DateTime start, string context = null) {
      // The elapsed time is cut to whole milliseconds and grouped in the current culture, e.g.
      // 1234.9 ms is logged as "1,234 ms".
      var milliseconds = (int)(DateTime.Now - start).TotalMilliseconds;
      Log.Debug($"{milliseconds:#,##0} ms for {method?.Fullname()}" + (string.IsNullOrEmpty(context) ? "" : " - " + context));
    }

    public static void LogSettings() {
      Log.Debug($"settings: product: {Product.Identification}");
      Log.Debug($"settings: user database: {DatabaseSettings.UserDatabase}");
      Log.Debug($"settings: model database: {DatabaseSettings.ModelDatabase}");
      Log.Debug($"settings: coding folder: {RuntimeSettings.CodingFolder}");
      Log.Debug($"settings: solution folder: {SourceCodeSettings.SolutionFolder}");
    }

    public static void LogEnd() {
      Log.Information($"{Product.Identification} ended");
      Log.CloseAndFlush();
    }
  }
}
