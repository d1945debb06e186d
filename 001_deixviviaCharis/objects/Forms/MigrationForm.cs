using System;
using System.Windows.Forms;
using de.ixvivia.Charis.Objects.Objects;

namespace de.ixvivia.Charis.Forms {
  /// <summary>
  /// Asks before migration task TaskCount of TasksMaxCount runs: "run" (OK), "run all" (OK, and
  /// RunAll is set so that the following tasks run without asking) or "cancel".
  /// </summary>
  public class MigrationForm : TextForm {
    public int TaskCount { get; set; }

    public int TasksMaxCount { get; set; }

    public MigrationTask MigrationTask { get; set; }

    public bool RunAll { get; private set; }

    public MigrationForm() : base("Migration", null) {
      AddButton("Cancel", DialogResult.Cancel);
      AddButton("Run all", DialogResult.OK).Click += (s, e) => RunAll = true;
      var run = AddButton("Run", DialogResult.OK);
      // Return clicks the focused button, so the focus starts on Run rather than on Cancel, the first one added.
      AcceptButton = run;
      ActiveControl = run;
      Height = 240;
    }

    protected override void OnLoad(EventArgs e) {
      TextBox.Text = $"Migration task {TaskCount} of {TasksMaxCount} is to be run:{Environment.NewLine}{Environment.NewLine}{MigrationTask?.Name}";
      base.OnLoad(e);
    }
  }
}
