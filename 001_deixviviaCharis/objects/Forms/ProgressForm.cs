using System.Windows.Forms;
using de.ixvivia.Charis.Forms.Tools.Forms;
using de.ixvivia.Charis.Interfaces;

namespace de.ixvivia.Charis.Forms {
  /// <summary>
  /// The progress window of the framework; see SimpleProgressForm. It also runs methods that take
  /// a parameter.
  /// </summary>
  public class ProgressForm : SimpleProgressForm {
    public ProgressForm(Form owner, VoidBackgroundWorkerMethod method) : base(owner, method) { }

    public ProgressForm(Form owner, VoidBackgroundWorkerParamMethod method, object param) : base(owner, method, param) { }
  }
}
