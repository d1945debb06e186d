using System;
using System.IO;
using System.Linq;
using System.Reflection;
using de.ixvivia.Charis.Objects;

namespace de.ixvivia.Charis.Tools {
  public static class TypeExtension {
    /// <summary>
    /// Finds a widget class in the solution's built assemblies below the coding folder, i.e. the
    /// DLLs whose names start with the database name without its suffix. Null when none holds it.
    /// </summary>
    public static Type WidgetTypeFromFullyQualifiedClassName(string className, string databaseName, string codingFolder) {
      if (!Directory.Exists(codingFolder))
        return null;
      var prefix = databaseName?.RemoveSuffix() ?? "";
      return Directory.GetFiles(codingFolder, "*.dll", SearchOption.AllDirectories)
        .Where(f => Path.GetFileName(f).StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
        .Select(f => Assembly.LoadFrom(f).GetType(className))
        .FirstOrDefault(t => t != null);
    }

    public static object InvokeStaticMethod(this Type type, string methodName, params object[] args) => Reflection.InvokeStaticMethod(type, methodName, args);
  }
}
