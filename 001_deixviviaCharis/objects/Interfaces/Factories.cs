namespace de.ixvivia.Charis.Interfaces {
  /// <summary>
  /// The application's factories, set at start-up, through which the framework opens windows and
  /// creates widgets.
  /// </summary>
  public static class Factories {
    public static IObjectAdministrationFactory ObjectAdministration { get; set; }
    public static IWidgetFactory Widget { get; set; }
    public static IColumnHeaderFactory ColumnHeader { get; set; }
  }
}
