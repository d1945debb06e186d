using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Interfaces;

namespace de.ixvivia.Charis.Objects {
  /// <summary>
  /// Process-wide runtime state: the active databases, the coding folder, batch mode and the GUI language.
  /// </summary>
  public static class RuntimeSettings {
    static readonly List<Abstract.Object> amendedObjects = new List<Abstract.Object>();
    static int batchDepth;

    public static bool IsInitialized => DatabaseSettings.UserDatabase != null;

    public static bool AutoSave { get; set; }

    public static bool LoidAsPrimaryKeyInTarget { get; set; }

    public static bool GenerateAndQuit { get; set; }

    public static bool ReassureAllTablesAndColumns { get; set; }

    public static bool ForceNewWindow { get; set; }

    public static string CodingFolder { get; private set; }

    public static bool LoidAsPrimaryKey => DatabaseSettings.UserDatabase?.LoidAsPrimaryKey == true;

    public static string GuiLanguageIsoCode => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

    public static bool IsGerman => GuiLanguageIsoCode == "de";

    /// <summary>
    /// The embedded model database is written once per content to the temp folder and opened from there.
    /// </summary>
    public static void ApplyModelDatabaseSettings(byte[] modelDatabaseFile) {
      string hash;
      using (var sha = SHA1.Create())
        hash = string.Concat(sha.ComputeHash(modelDatabaseFile).Take(8).Select(b => b.ToString("x2")));
      var path = Path.Combine(Path.GetTempPath(), $"{Product.Name}.model.{hash}.db");
      if (!File.Exists(path) || new FileInfo(path).Length != modelDatabaseFile.Length)
        File.WriteAllBytes(path, modelDatabaseFile);
      DatabaseSettings.ModelDatabase = new DatabaseSettings(Product.Name, null, path, true);
    }

    public static void ApplyUserDatabaseSettings(DatabaseSettings settings, BackgroundWorker worker) {
      worker?.ReportProgress(0, $"user database: {settings}");
      DatabaseSettings.UserDatabase = settings;
      Database.ResetColumnsCache();
      Bootstrap.BootstrapEntity.ResetExistingTables();
    }

    public static void ApplyCodingSettings(string codingFolder) => CodingFolder = string.IsNullOrWhiteSpace(codingFolder) ? null : codingFolder;

    #region batch mode

    public static bool BatchMode => batchDepth > 0;

    public static void StartBatchMode() => batchDepth++;

    /// <summary>
    /// Leaving the outermost batch raises the Amended event once for every object changed during the batch.
    /// </summary>
    public static void StopBatchMode() {
      if (batchDepth == 0 || --batchDepth > 0)
        return;
      Abstract.Object[] objects;
      lock (amendedObjects) {
        objects = amendedObjects.ToArray();
        amendedObjects.Clear();
      }
      foreach (var amended in objects)
        amended.OnAmended();
    }

    public static void RegisterAmendedObject(Abstract.Object amended) {
      lock (amendedObjects)
        if (!amendedObjects.Any(x => ReferenceEquals(x, amended)))
          amendedObjects.Add(amended);
    }

    #endregion

    #region team credentials

    /// <summary>
    /// Key of this application at a team credentials service. No such service is configured, so the team password fields of
    /// the user settings form stay without function.
    /// </summary>
    public static string ApplicationKey => null;

    public static IList<string> RetrieveUseCases(string applicationKey, string groupKey) => new List<string>();

    public static Credentials RetrieveCredentials(string applicationKey, string groupKey, string instanceKey) => null;

    #endregion
  }
}
