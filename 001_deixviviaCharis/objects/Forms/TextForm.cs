using System.Drawing;
using System.Windows.Forms;
using de.ixvivia.Charis.Conf;

namespace de.ixvivia.Charis.Forms {
  /// <summary>
  /// A dialog showing a read-only text above a row of buttons, the first of which is the default and,
  /// unless there is a cancel button, closes on Escape.
  /// </summary>
  public class TextForm : Form {
    protected readonly TextBox TextBox = new TextBox { Multiline = true, ReadOnly = true, TabStop = false, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill };
    readonly FlowLayoutPanel buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(6) };

    protected TextForm(string title, string text) {
      Text = string.IsNullOrEmpty(title) ? Product.Name : title + " - " + Product.Name;
      ClientSize = new Size(640, 360);
      StartPosition = FormStartPosition.CenterScreen;
      TextBox.Text = text?.Replace("\r\n", "\n").Replace("\n", "\r\n");
      Controls.Add(TextBox);
      Controls.Add(buttonPanel);
    }

    protected Button AddButton(string text, DialogResult result) {
      var button = new Button { Text = text, DialogResult = result, AutoSize = true };
      buttonPanel.Controls.Add(button);
      if (AcceptButton == null)
        AcceptButton = button;
      if (CancelButton == null || result == DialogResult.Cancel)
        CancelButton = button;
      return button;
    }
  }
}
