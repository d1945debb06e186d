/*
 * Reads a nullable boolean with null counted as false.
 */
namespace de.ixvivia.Charis.Tools {
  public static class BooleanExtension {
    public static bool ValueAsBoolean(this bool? value) => value ?? false;
  }
}
