using System.Reflection;

namespace de.ixvivia.Charis.Tools {
  /// <summary>
  /// Reads title, description and version of an assembly; null when the assembly or attribute is
  /// missing or empty.
  /// </summary>
  public class AssemblyInformation {
    readonly Assembly assembly;

    public AssemblyInformation(Assembly assembly) {
      this.assembly = assembly;
    }

    public string Title => nonEmpty(assembly?.GetCustomAttribute<AssemblyTitleAttribute>()?.Title);

    public string Description => nonEmpty(assembly?.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description);

    public string VersionFull => nonEmpty(assembly?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion) ?? assembly?.GetName().Version?.ToString();

    static string nonEmpty(string s) => string.IsNullOrWhiteSpace(s) ? null : s;
  }
}
