namespace de.ixvivia.Charis.Interfaces {
  /// <summary>
  /// Access to a SQL Server database.
  /// </summary>
  public class Credentials {
    public string Host { get; set; }
    public string Instance { get; set; }
    public string Database { get; set; }
    public bool Integrated { get; set; }
    public string User { get; set; }
    public string Password { get; set; }
  }
}
