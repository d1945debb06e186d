using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace de.ixvivia.Charis.Conf {
  /// <summary>
  /// Identity of the running product. The product is the framework itself ("core"), whose model
  /// database describes the framework's own entities.
  /// </summary>
  public static class Product {
    public const string Name = "de.ixvivia.Charis";
    public const string Manufacturer = "ixvivia";
    public const string Instance = "Prod";

    public static Assembly EntryAssembly => Assembly.GetEntryAssembly();

    public static bool IsCore => DatabaseSettings.ModelIsCore;

    public static string AssemblyName => EntryAssembly?.GetName().Name ?? Name;

    public static string Version => (EntryAssembly ?? typeof(Product).Assembly).GetName().Version.ToString();

    public static string Identification => $"{Name} ({Version})";

    public static string AssemblyGuid => (EntryAssembly?.GetCustomAttribute(typeof(GuidAttribute)) as GuidAttribute)?.Value ?? "9d3f2b61-5c1e-4a57-9a43-1f6d0c2e7b84";
  }
}
