namespace de.ixvivia.Charis.Interfaces {
  /// <summary>
  /// Visual state of a widget.
  /// </summary>
  public enum WidgetMode {
    Normal,
    Relaxed,
    Amended,
    Error,
    Panic
  }
}
