namespace de.ixvivia.Charis.Widgets {
  /// <summary>
  /// Where a widget's label is drawn.
  /// </summary>
  public enum LabelPosition {
    None,
    Left,
    Top,
    AsTab
  }
}
