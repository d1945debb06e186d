using System.Drawing;
using System.Windows.Forms;

namespace de.ixvivia.Charis.Forms {
  /// <summary>
  /// The window that hosts a diagram viewer.
  /// </summary>
  public class DiagramForm : Form {
    public DiagramForm() {
      ClientSize = new Size(800, 600);
      StartPosition = FormStartPosition.CenterScreen;
    }
  }
}
