using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace de.ixvivia.Charis.Tools {
  public static class StringExtension {
    public static bool IsEqualIgnoreCase(this string s, string other) => string.Equals(s, other, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Drops a trailing "_suffix" of a database name, e.g. "de.ixvivia.Shop_Test" gives
    /// "de.ixvivia.Shop".
    /// </summary>
    public static string RemoveSuffix(this string s) {
      var index = s?.LastIndexOf('_') ?? -1;
      return index > 0 ? s.Substring(0, index) : s;
    }

    /// <summary>
    /// Keeps letters, digits and underscores, e.g. "ModelData My Form" gives "ModelDataMyForm".
    /// </summary>
    public static string TechnicalName(this string s) => s == null ? null : Regex.Replace(s, @"[^\p{L}\p{Nd}_]", "");

    public static DateTime? ToDateTime(this string s) => DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out var value) ? value : (DateTime?)null;

    /// <summary>
    /// Null for an empty text; a text that is no number throws a FormatException (the widgets show it and keep the old value).
    /// </summary>
    public static int? ToInteger(this string s) => string.IsNullOrWhiteSpace(s) ? (int?)null : int.Parse(s, NumberStyles.Integer | NumberStyles.AllowThousands, CultureInfo.CurrentCulture);

    public static decimal? ToReal(this string s) => string.IsNullOrWhiteSpace(s) ? (decimal?)null : decimal.Parse(s, NumberStyles.Number, CultureInfo.CurrentCulture);

    /// <summary>
    /// Accepts "h:mm[:ss]" and a plain number of hours, e.g. "7" gives 07:00.
    /// </summary>
    public static TimeSpan? ToTimeSpan(this string s) {
      if (int.TryParse(s, out var hours) && hours >= 0 && hours < 24)
        return TimeSpan.FromHours(hours);
      return string.IsNullOrWhiteSpace(s) ? (TimeSpan?)null : TimeSpan.Parse(s, CultureInfo.CurrentCulture);
    }

    public static List<string> ToStringList(this string s) => (s ?? "").Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();

    /// <summary>
    /// Parses "Ctrl+Shift+Alt+X"; modifiers may come in any order. Returns null for an empty text
    /// or an unknown key.
    /// </summary>
    public static KeyboardShortcut ToKeyboardShortcut(this string s) {
      var parts = (s ?? "").Split('+').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
      if (parts.Count == 0)
        return null;
      var keyName = parts.Last();
      if (keyName.Length == 1 && char.IsDigit(keyName[0]))
        keyName = "D" + keyName;
      if (!Enum.TryParse(keyName, true, out Keys key))
        return null;
      bool has(params string[] names) => parts.Take(parts.Count - 1).Any(p => names.Any(n => n.IsEqualIgnoreCase(p)));
      return new KeyboardShortcut(has("Shift", "Umschalt"), has("Ctrl", "Control", "Strg"), has("Alt"), (int)key, key.ToString());
    }

    /// <summary>
    /// The generated class of an entity, "&lt;database&gt;.Objects.Objects.&lt;entity&gt;" in the
    /// loaded assemblies, else the framework's own class of that name, e.g. "User" in
    /// "de.ixvivia.Shop" gives de.ixvivia.Shop.Objects.Objects.User if it exists.
    /// </summary>
    public static Type CodeType(this string entityTechnicalName, string databaseName) {
      Type find(string typeName) => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName, false, true)).FirstOrDefault(t => t != null);
      return find($"{databaseName}.Objects.Objects.{entityTechnicalName}") ?? find($"de.ixvivia.Charis.Objects.Objects.{entityTechnicalName}");
    }
  }
}
