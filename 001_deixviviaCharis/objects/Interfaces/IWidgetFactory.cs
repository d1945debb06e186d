/*
 * Turns a model object into a concrete form view widget.
 */
namespace de.ixvivia.Charis.Interfaces {
  public interface IWidgetFactory {
    IWidget CreateWidget(object model);
  }
}
