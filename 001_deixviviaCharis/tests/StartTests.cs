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
using Object = de.ixvivia.Charis.Objects.Abstract.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace de.ixvivia.Charis.Tests {
  public class StartTests {
    internal static Forms.MyEntryPointsForm start(string fileName) {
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
        using (var timer = new Timer { Interval = 500, Enabled = true }) {
          // answered as a user presses Return in it (Cancel would end the process): at the focus the dialog gave itself, which other
          // tests' windows can take from it under Xvfb, and again while a key comes before the window can take the focus
          timer.Tick += (s, e) => System.Windows.Forms.Application.OpenForms.OfType<MigrationForm>().Where(f => f.Visible).ToList().ForEach(f => {
            if (!offered.Contains(f.MigrationTask.Name))
              offered.Add(f.MigrationTask.Name);
            f.Invoke((Action)(() => f.ActiveControl?.Focus()));
            System.Diagnostics.Process.Start("xdotool", $"windowfocus {f.Handle} key Return").WaitForExit();
          });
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
      // what Application.AskForSettings shows when started with no arguments; its workers report back on this thread,
      // as under the program's message loop (xunit's own context would run them on another thread)
      System.Threading.SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
      using var dialog = new Forms.SettingsForm();
      var fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
      string error = null;
      var clicks = 0;
      // a timer does not tick while its handler runs, so a second one closes the error window the click opens
      using Timer start = new Timer { Interval = 100 }, errors = new Timer { Interval = 100 };
      start.Tick += (s, e) => {
        if (!dialog.Visible || clicks == 2)
          return;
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
