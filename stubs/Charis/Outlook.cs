// Stand-in for the Microsoft.Office.Interop.Outlook types that de.ixvivia.Charis names, so that it
// builds. Outlook itself (a COM server on Windows) is not here.
namespace Microsoft.Office.Interop.Outlook {
  public enum OlSaveAsType { olTXT = 0, olRTF = 1, olTemplate = 2, olMSG = 3, olDoc = 4, olHTML = 5 }

  public interface Application {
    Explorer ActiveExplorer();
  }

  public interface Explorer {
    Selection Selection { get; }
  }

  public interface Selection {
    int Count { get; }
    object this[object index] { get; }
  }

  public interface MailItem {
    void SaveAs(string path, object type);
  }
}
