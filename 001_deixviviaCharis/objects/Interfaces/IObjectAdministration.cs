namespace de.ixvivia.Charis.Interfaces {
  /// <summary>
  /// A window or embedded view that shows and edits one object.
  /// </summary>
  public interface IObjectAdministration : IFocusable {
    void Close();
    void Quit();
    void ShowObject(object obj, IObjectList list, string customName = null, IFocusable originatedFrom = null);
    bool IsDisabled();
    bool IsReadOnly();
    void AssureUpToDate();
  }
}
