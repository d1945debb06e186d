/*
 * A pair of strings, used for diagram edges.
 */
namespace de.ixvivia.Charis.Interfaces {
  public class StringPair {
    public string Value1 { get; set; }
    public string Value2 { get; set; }
  }
}
