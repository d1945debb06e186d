/*
 * Shared .NET format patterns: grouped numbers with two decimals, with two to ten decimals, and a
 * sortable date-time.
 */
namespace de.ixvivia.Charis.Conf {
  public static class FormatStrings {
    public const string Real = "#,##0.00";
    public const string RealPrezise = "#,##0.00########";
    public const string DateTime = "yyyy-MM-dd HH:mm:ss";
  }
}
