using System;
using System.Windows.Forms;

namespace de.ixvivia.Charis.Forms {
  /// <summary>
  /// Shows an error message, and for an exception the messages of its inner exceptions and the
  /// full details below.
  /// </summary>
  public class ExceptionForm : TextForm {
    public ExceptionForm(Exception exception) : this(describe(exception)) { }

    public ExceptionForm(string message) : base("Error", message) {
      AddButton("OK", DialogResult.OK);
    }

    static string describe(Exception exception) {
      var text = "";
      for (var e = exception; e != null; e = e.InnerException)
        text += e.Message + Environment.NewLine;
      return text + Environment.NewLine + exception;
    }
  }
}
