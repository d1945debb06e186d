using System.Reflection;

namespace de.ixvivia.Charis.Tools {
  public static class MethodBaseExtension {
    /// <summary>
    /// "Namespace.Type.Method", for log lines.
    /// </summary>
    public static string Fullname(this MethodBase method) => method == null ? null : $"{method.DeclaringType?.FullName}.{method.Name}";
  }
}
