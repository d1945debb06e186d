/*
 * User control showing an exception's type and message. Setting the type turns a type name into a
 * readable title, with German wording for some types under a German culture.
 */
namespace de.ixvivia.Charis.Controls {
  using System.Threading;
  using Tools;

  public partial class ExceptionControl : DevExpress.XtraEditors.XtraUserControl {
    /// <summary>
    /// The getter returns the humanized title, not the raw name that was set.
    /// </summary>
    public string ExceptionType {
      get {
        return this.typeLabel.Text;
      }
      set {
        this.typeLabel.Text = this.humanizeExceptionTypeName(value);
      }
    }
    public string ExceptionMessage {
      get {
        return this.messageTextBox.Text;
      }
      set {
        this.messageTextBox.Text = value;
      }
    }

    public ExceptionControl() {
      this.InitializeComponent();
    }

    /// <summary>
    /// Null or empty gives null. Under German culture, six names map to fixed phrases. "Exception"
    /// gives "Error". Any other name loses a trailing "Exception" and is humanized, e.g.
    /// "InvalidOperationException" → "InvalidOperation" → "Invalid operation".
    /// </summary>
    private string humanizeExceptionTypeName(string typeName) {
      if (string.IsNullOrEmpty(typeName)) {
        return null;
      }

      // Uses the formatting culture (CurrentCulture), not the UI culture.
      var isGerman = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.IsEqualIgnoreCase("DE");
      if (isGerman) {
        if ("Exception".IsEqualIgnoreCase(typeName)) {
          return "Fehler";
        }

        if ("NullReferenceException".IsEqualIgnoreCase(typeName)) {
          return "Fehlender Wert";
        }

        if ("TargetInvocationException".IsEqualIgnoreCase(typeName)) {
          return "Fehler in der aufgerufenen Methode";
        }

        if ("MissingFieldException".IsEqualIgnoreCase(typeName)) {
          return "Fehlendes Attribut";
        }

        if ("MissingMethodException".IsEqualIgnoreCase(typeName)) {
          return "Fehlende Methode";
        }

        if ("MissingMemberException".IsEqualIgnoreCase(typeName)) {
          return "Fehlende Eigenschaft";
        }
      }

      if ("Exception".IsEqualIgnoreCase(typeName)) {
        return "Error";
      }

      // Case-sensitive, unlike the comparisons above; the bare name "Exception" was already
      // handled, so the substring is never empty.
      if (typeName.EndsWith("Exception")) {
        typeName = typeName.Substring(0, typeName.Length - "Exception".Length);
      }

      return Humanizer.StringHumanizeExtensions.Humanize(typeName);
    }
  }
}
