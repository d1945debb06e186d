/*
 * A factory that works out a column's width from a model object.
 */
namespace de.ixvivia.Charis.Interfaces {
  public interface IColumnHeaderFactory {
    int CalculateColumnWidth(object model);
  }
}
