using System;

namespace de.ixvivia.Charis.Interfaces {
  /// <summary>
  /// An object shown by a map widget; Updated makes the widget redraw the map.
  /// </summary>
  public interface IMapObject {
    event EventHandler Updated;
  }
}
