namespace de.ixvivia.Charis.Interfaces {
  /// <summary>
  /// A list of objects whose rows a detail window can add and step through.
  /// </summary>
  public interface IObjectList : IFocusable {
    bool ReadOnly { get; }
    void AddRowUsing(IObjectAdministration admin);
    bool HasPreviousItem();
    bool HasNextItem();
    void ActivatePreviousRowUsing(IObjectAdministration admin);
    void ActivateNextRowUsing(IObjectAdministration admin);
  }
}
