using System;
using System.IO;
using System.Reflection;
using de.ixvivia.Charis.Conf;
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
    public void UnreachableUserDatabaseFailsToConnect() {
      var e = Assert.Throws<Exception>(() => Application.ApplySettings(new[] { "userDatabaseFileName=/nonexistent/folder/x.db" }));
      Assert.StartsWith("failed to connect to database", e.Message);
      Assert.NotNull(e.InnerException);
    }
  }
}
