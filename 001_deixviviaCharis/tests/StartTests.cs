using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using charisbehaviours.Objects.Objects;
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Forms;
using de.ixvivia.Charis.Objects;
using Xunit;
using Xunit.Abstractions;
using Object = de.ixvivia.Charis.Objects.Abstract.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("de.ixvivia.Charis.Tests.ClassOrder", "de.ixvivia.Charis.Tests")]

namespace de.ixvivia.Charis.Tests {
  /// <summary>
  /// The test classes run in the order of their names, ReferencesWidgetTests last: widgets that its lists leave behind go on querying
  /// from pool threads whatever database is set, and a later test's new file has no tables yet while it is bootstrapped.
  /// </summary>
  public class ClassOrder : ITestCollectionOrderer {
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
      collections.OrderBy(c => c.DisplayName.EndsWith(nameof(ReferencesWidgetTests))).ThenBy(c => c.DisplayName);
  }

  public class StartTests {
    /// <summary>
    /// What the program's thread has: WinForms' synchronization context, reporting to this thread. Under Mono it hands every report
    /// (of the splash's worker, and of each progress window's) to the thread of one control it keeps, made where the first control of
    /// the process was, and xunit may run a test on another thread, which would then wait for ever.
    /// </summary>
    internal static void reportToThisThread() {
      System.Threading.SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
      var control = new Control();
      control.CreateControl();
      typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, control);
    }

    internal static Forms.MyEntryPointsForm start(string fileName) {
      reportToThisThread();
      RuntimeSettings.ApplyModelDatabaseSettings(Properties.Resources.modelDatabaseFile);
      Application.ApplySettings(new[] { "userDatabaseFileName=" + fileName });
      // Application.Run creates the main window before the splash, which measures its fields through it.
      var main = new Forms.MyEntryPointsForm();
      typeof(Application).GetField("myEntryPointsForm", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, main);
      Bootstrap.Bootstrapper.RunWithSplash();
      return main;
    }

    static int count(string table) =>
      Database.FetchAllRows(DatabaseSettings.UserDatabase.ConnectionString(), "select * from [" + table + "]").Count;

    [Fact]
    public void NewUserDatabaseIsBootstrappedFromTheModelAndStartsAgain() {
      var fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
      try {
        start(fileName);
        var user = Object.CurrentUser();
        Assert.NotNull(user);
        Assert.NotEmpty(user.GetUserEntryPoints());
        var entities = count("Entity");
        Assert.True(entities > 0);

        start(fileName);
        Assert.Equal(1, count("User"));
        Assert.Equal(entities, count("Entity"));
        Assert.Equal(user.Loid, Object.CurrentUser().Loid);
      } finally {
        File.Delete(fileName);
      }
    }

    [Fact]
    public void MigrationTaskMadeAfterTheFileIsOfferedAndRunAtTheNextStart() {
      var fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
      try {
        start(fileName);
        foreach (var seconds in new[] { -3600, 1 }) {
          var task = Objects.Objects.MigrationTask.NewObject();
          task.Name = seconds.ToString();
          task.ClassName = typeof(CountingMigration).FullName;
          task.CreatedOn = DateTime.Now.AddSeconds(seconds);
          task.WriteToDatabase();
        }
        var offered = new List<string>();
        CountingMigration.Runs = 0;
        // the pointer is moved off the windows (to the screen's corner): Mono keeps one hover timer, and the pointer's entering and
        // leaving the splash and the dialog would have their two threads change it at the same time
        System.Diagnostics.Process.Start("xdotool", "mousemove 100000 100000").WaitForExit();
        using (var timer = new Timer { Interval = 500, Enabled = true }) {
          // answered as a user presses Return in it (Cancel would end the process), on the splash's worker thread that shows it: at
          // the focus the dialog gave itself, which other tests' windows can take from it under Xvfb, and again while it stays open.
          // This thread does not wait for that one, and a form that comes or goes while the list is read waits for the next tick.
          timer.Tick += (s, e) => {
            try {
              System.Windows.Forms.Application.OpenForms.OfType<MigrationForm>().ToList().ForEach(f => f.BeginInvoke((Action)(() => {
                if (!f.Visible)
                  return;
                if (!offered.Contains(f.MigrationTask.Name))
                  offered.Add(f.MigrationTask.Name);
                f.ActiveControl?.Focus();
                System.Diagnostics.Process.Start("xdotool", $"windowfocus {f.Handle} key Return").WaitForExit();
              })));
            } catch (InvalidOperationException) {
            }
          };
          start(fileName);
        }
        Assert.Equal(new[] { "1" }, offered);
        Assert.Equal(1, CountingMigration.Runs);
      } finally {
        File.Delete(fileName);
      }
    }

    [Fact]
    public void SettingsDialogStaysOpenAfterAMistakeAndThenStarts() {
      // what Application.AskForSettings shows when started with no arguments. The file it is given has the model's tables, as widgets
      // of the tests before may still query the database that is set from pool threads.
      StartTests.start(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db"));
      var fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
      File.Copy(DatabaseSettings.UserDatabase.File, fileName);
      using var dialog = new Forms.SettingsForm();
      string error = null;
      var clicks = 0;
      // a timer does not tick while its handler runs, so a second one closes the error window the click opens
      using Timer start = new Timer { Interval = 100 }, errors = new Timer { Interval = 100 };
      start.Tick += (s, e) => {
        if (!dialog.Visible)
          return;
        // still open after the valid file: the start failed, and the test fails instead of waiting
        if (clicks == 2) {
          dialog.Close();
          return;
        }
        ((DevExpress.XtraTab.XtraTabControl)dialog.Controls.Find("databaseTabControl", true)[0]).SelectedTabPageIndex = 1;
        dialog.Controls.Find("userDatabaseFileNameTextBox", true)[0].Text = clicks++ == 0 ? "" : fileName;
        dialog.Controls.Find("codingFolderTextBox", true)[0].Text = Path.GetTempPath();
        ((IButtonControl)dialog.AcceptButton).PerformClick();
      };
      errors.Tick += (s, e) => {
        var form = System.Windows.Forms.Application.OpenForms.OfType<Forms.ExceptionForm>().FirstOrDefault();
        error = form?.Controls.OfType<TextBox>().Single().Text ?? error;
        form?.Close();
      };
      start.Start();
      errors.Start();
      Assert.Equal(DialogResult.OK, dialog.ShowDialog());
      Assert.Equal("user database filename is missing", error);
      Assert.Equal(fileName, DatabaseSettings.UserDatabase.File);
    }

    [Fact]
    public void UnreachableUserDatabaseFailsToConnect() {
      var e = Assert.Throws<Exception>(() => Application.ApplySettings(new[] { "userDatabaseFileName=/nonexistent/folder/x.db" }));
      Assert.StartsWith("failed to connect to database", e.Message);
      Assert.NotNull(e.InnerException);
    }
  }
}
