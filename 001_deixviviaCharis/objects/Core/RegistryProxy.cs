/*
 * Reads and writes values under the current user's registry hive, using two roots. One is shared
 * by all solutions and the other belongs to the running product, optionally with a subkey. Every
 * public method sends its work to set or get with a path built here, so a caller only supplies a
 * value name and an object.
 */
using Microsoft.Win32;
using de.ixvivia.Charis.Conf;

namespace de.ixvivia.Charis.Objects {
  /// <summary>
  /// HKCU values: Charis-wide ones under Software\&lt;Manufacturer&gt;\Charis, per-solution ones under
  /// Software\&lt;Manufacturer&gt;\&lt;Product.Name&gt;[\&lt;key&gt;].
  /// </summary>
  public static class RegistryProxy {
    static string charisPath => $@"Software\{Product.Manufacturer}\Charis";

    /// <summary>
    /// A null or empty key gives the product's own key, e.g. "Grid" becomes
    /// Software\&lt;Manufacturer&gt;\&lt;Name&gt;\Grid, while null gives
    /// Software\&lt;Manufacturer&gt;\&lt;Name&gt;.
    /// </summary>
    static string solutionPath(string key) => $@"Software\{Product.Manufacturer}\{Product.Name}" + (string.IsNullOrEmpty(key) ? "" : @"\" + key);

    /// <summary>
    /// CreateSubKey creates any missing part of the path before writing. A null value deletes the
    /// name, and a missing name is not an error because of the false flag. Only int, byte[] and
    /// string[] keep their own registry kind; anything else is stored as its ToString text, e.g.
    /// true becomes "True".
    /// </summary>
    static void set(string path, string name, object value) {
      using (var registryKey = Registry.CurrentUser.CreateSubKey(path)) {
        if (value == null)
          registryKey.DeleteValue(name, false);
        else
          registryKey.SetValue(name, value is int || value is byte[] || value is string[] ? value : value.ToString());
      }
    }

    /// <summary>
    /// A missing key makes OpenSubKey return null, and a missing value makes GetValue fall back.
    /// Both cases therefore yield defaultValue.
    /// </summary>
    static object get(string path, string name, object defaultValue) {
      using (var registryKey = Registry.CurrentUser.OpenSubKey(path))
        return registryKey?.GetValue(name, defaultValue) ?? defaultValue;
    }

    public static void SetCharisValue(string name, object value) => set(charisPath, name, value);

    public static object GetCharisValue(string name, object defaultValue = null) => get(charisPath, name, defaultValue);

    public static void SetSolutionValue(string key, string name, object value) => set(solutionPath(key), name, value);

    public static void SetSolutionValue(string name, object value) => set(solutionPath(null), name, value);

    public static object GetSolutionValue(string key, string name, object defaultValue) => get(solutionPath(key), name, defaultValue);

    public static object GetSolutionValue(string name, object defaultValue) => get(solutionPath(null), name, defaultValue);
  }
}
