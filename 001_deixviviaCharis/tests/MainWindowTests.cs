/*
 * Each test gets its own temporary database, created through StartTests.start in the constructor
 * and deleted in Dispose once every open form is disposed. The tests show the main entry-points
 * window and read its single list through the recursive control search imported from
 * ObjectFormTests. They drive the window by invoking protected ListView and Control handlers
 * through reflection, pumping the message loop after each step so the windows it opens can appear.
 * One test covers activation and the main window's keys; the other checks that an entry point's
 * Quantity follows the number of Attribute rows.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Forms;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Objects.Objects;
using Xunit;
using static de.ixvivia.Charis.Tests.ObjectFormTests;

namespace de.ixvivia.Charis.Tests {
  /// <summary>
  /// The main window: entry points, their counts, the model-data window (F8), info (F11) and Escape.
  /// </summary>
  public class MainWindowTests : IDisposable {
    /// <summary>
    /// A fresh file name per test instance, so no two tests ever share a database.
    /// </summary>
    readonly string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

    public MainWindowTests() => StartTests.start(fileName);

    public void Dispose() {
      // OpenForms is copied with ToList first, because disposing a form removes it from that
      // collection while it is being enumerated.
      foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
        form.Dispose();
      pump(100);
      System.IO.File.Delete(fileName);
    }

    /// <summary>
    /// Single throws unless the form holds exactly one ListView anywhere in its control tree, so
    /// every caller also asserts that.
    /// </summary>
    static ListView list(Form form) => controls(form).OfType<ListView>().Single();

    static string[] names(Form form) => list(form).Items.Cast<ListViewItem>().Select(x => x.Text).ToArray();

    /// <summary>
    /// The main window is itself a MyEntryPointsForm and is excluded, as are disposed windows, so
    /// only open model-data windows are counted.
    /// </summary>
    static MyEntryPointsForm[] modelDataWindows(Form main) => System.Windows.Forms.Application.OpenForms.OfType<MyEntryPointsForm>().Where(x => x != main && !x.IsDisposed).ToArray();

    [Fact]
    public void EntryPointsOpenAndKeysWork() {
      var main = Application.MyEntryPointsForm;
      main.Show();
      pump(500);
      Assert.Equal(new[] { "entities", "form views", "table views", "users" }, names(main));
      // the model is the framework's own, so its model-data window opens with the main window
      Assert.Equal(new[] { "widget types", "attribute types" }, names(modelDataWindows(main).Single()));

      // Selects only the named item and calls ListView's protected OnItemActivate, as Enter or a
      // double-click would, then returns the last visible ObjectForm after 300 ms of pumping.
      ObjectForm activate(string name) {
        var item = list(main).Items.Cast<ListViewItem>().Single(x => x.Text == name);
        list(main).SelectedItems.Clear();
        item.Selected = true;
        typeof(ListView).GetMethod("OnItemActivate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list(main), new object[] { EventArgs.Empty });
        pump(300);
        return System.Windows.Forms.Application.OpenForms.OfType<ObjectForm>().Last(x => x.Visible);
      }
      Assert.Equal("user", activate("users").Text);
      // its list of view behaviours has a File column, whose cells are button editors
      Assert.Equal(new[] { "Widgets", "ViewBehaviors" }, controls(activate("form views")).OfType<Widgets.ReferencesWidget>().Select(x => x.AttributeName));

      // F8 opens a second model-data window beside the one that opened with the main window, which
      // makes two.
      key(main, Keys.F8);
      Assert.Equal(2, modelDataWindows(main).Length);
      key(main, Keys.F11);
      Assert.Single(System.Windows.Forms.Application.OpenForms.OfType<InfoForm>());
      key(main, Keys.Escape);
      Assert.True(main.IsDisposed);
    }

    [Fact]
    public void EntryPointCountFollowsItsObject() {
      var main = Application.MyEntryPointsForm;
      main.Show();
      pump(500);
      // Item 0 is "entities", following the order asserted in the other test. Its Tag holds the
      // UserEntryPoint.
      var entities = (UserEntryPoint)list(main).Items[0].Tag;
      var entity = (Entity)entities.StartingObject();
      // Counts the entity's Attribute rows directly in the user database, with entity.Id bound to
      // @p0, independent of any object the form holds.
      int attributes() => Convert.ToInt32(Database.FetchAllRows(DatabaseSettings.UserDatabase.ConnectionString(), "select count(*) as n from [Attribute] where [Entity]=@p0", entity.Id)[0]["n"]);
      var before = attributes();
      Assert.Equal(before, entities.Quantity);

      var attribute = Objects.Objects.Attribute.NewObject();
      attribute.Entity = entity;
      attribute.WriteToDatabase();
      // what a list widget does after adding a row
      entity.Refresh();
      // The change notification for Attributes is what makes the entry point recount. Refresh
      // comes first, in the same order a list widget uses.
      entity.InvokeChanged(nameof(Entity.Attributes), null, null);
      Assert.Equal(before + 1, entities.Quantity);
    }
  }
}
