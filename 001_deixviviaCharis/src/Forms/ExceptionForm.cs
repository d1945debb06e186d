using System;
using System.Windows.Forms;
using de.ixvivia.Charis.Controls;

namespace de.ixvivia.Charis.Forms {
  /// <summary>
  /// Shows an error message, and for an exception the kind and message of it and of each inner
  /// exception (an ExceptionControl each, the innermost cause on top) above the full details.
  /// </summary>
  public class ExceptionForm : TextForm {
    public ExceptionForm(Exception exception) : this(exception?.ToString()) {
      SuspendLayout();
      // A control docked to the top that is added later is laid out above the earlier ones.
      for (var e = exception; e != null; e = e.InnerException)
        Controls.Add(new ExceptionControl { Dock = DockStyle.Top, ExceptionType = e.GetType().Name, ExceptionMessage = e.Message });
      ResumeLayout();
    }

    public ExceptionForm(string message) : base("Error", message) {
      AddButton("OK", DialogResult.OK);
    }
  }
}
