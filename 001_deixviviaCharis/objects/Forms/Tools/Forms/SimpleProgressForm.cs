using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using de.ixvivia.Charis.Interfaces;

namespace de.ixvivia.Charis.Forms.Tools.Forms {
  /// <summary>
  /// Runs a worker method on a BackgroundWorker as soon as it is shown, displays its progress
  /// reports (percentage and text) and closes itself: with DialogResult.OK on success, otherwise
  /// with DialogResult.Abort and the failure in Exception.
  /// </summary>
  public class SimpleProgressForm : Form {
    readonly BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
    readonly ProgressBar progressBar = new ProgressBar { Location = new Point(12, 40), Size = new Size(336, 20), Style = ProgressBarStyle.Marquee };
    readonly Label progressLabel = new Label { Location = new Point(12, 12), Size = new Size(336, 20), AutoEllipsis = true, Text = "please wait..." };

    public Exception Exception { get; private set; }

    public SimpleProgressForm(Form owner, VoidBackgroundWorkerMethod method) : this(owner, (worker, _) => method(worker), null) { }

    protected SimpleProgressForm(Form owner, VoidBackgroundWorkerParamMethod method, object param) {
      Owner = owner;
      Text = owner?.Text ?? System.Windows.Forms.Application.ProductName;
      ClientSize = new Size(360, 72);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      ControlBox = false;
      ShowInTaskbar = owner == null;
      StartPosition = owner == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
      Controls.Add(progressLabel);
      Controls.Add(progressBar);
      worker.DoWork += (s, e) => method(worker, param);
      worker.ProgressChanged += workerProgressChanged;
      worker.RunWorkerCompleted += workerCompleted;
      Shown += (s, e) => worker.RunWorkerAsync();
    }

    // Under Mono, a worker reports to the thread that made the first control, not to the one that shows this window (the
    // splash's worker shows one for each migration task), so the report goes on to this window's thread.
    void workerProgressChanged(object sender, ProgressChangedEventArgs e) {
      if (InvokeRequired) {
        BeginInvoke(new ProgressChangedEventHandler(workerProgressChanged), sender, e);
        return;
      }
      progressBar.Style = ProgressBarStyle.Continuous;
      progressBar.Value = Math.Max(0, Math.Min(100, e.ProgressPercentage));
      if (e.UserState is string text)
        progressLabel.Text = text;
    }

    void workerCompleted(object sender, RunWorkerCompletedEventArgs e) {
      if (InvokeRequired) {
        BeginInvoke(new RunWorkerCompletedEventHandler(workerCompleted), sender, e);
        return;
      }
      Exception = e.Error;
      DialogResult = e.Error == null ? DialogResult.OK : DialogResult.Abort;
      if (!Modal)
        Close();
    }

    protected override void Dispose(bool disposing) {
      if (disposing)
        worker.Dispose();
      base.Dispose(disposing);
    }
  }
}
