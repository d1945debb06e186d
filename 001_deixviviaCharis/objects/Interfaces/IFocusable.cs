/*
 * Lets a caller move focus without knowing the concrete control.
 */
namespace de.ixvivia.Charis.Interfaces {
  public interface IFocusable {
    bool Focus();
  }
}
