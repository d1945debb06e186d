using System.IO;

namespace de.ixvivia.Charis.Conf {
  /// <summary>
  /// Where the generated source code of a solution lives: the solution folder and, inside it, the
  /// forms project "&lt;solution&gt;.Forms" whose bin\Debug holds the built *.Objects assemblies.
  /// </summary>
  public static class SourceCodeSettings {
    public static string SolutionFolder { get; set; }

    public static string FormsProjectFolder => Path.Combine(SolutionFolder ?? "", Path.GetFileName(SolutionFolder ?? "") + ".Forms");
  }
}
