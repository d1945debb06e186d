using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Forms;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Objects.Objects;
using de.ixvivia.Charis.Widgets;
using Xunit;
using Object = de.ixvivia.Charis.Objects.Abstract.Object;

namespace de.ixvivia.Charis.Tests {
  /// <summary>
  /// The object form as a user works it: open an entry point, edit, save, close, reopen.
  /// </summary>
  public class ObjectFormTests : IDisposable {
    readonly string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

    public ObjectFormTests() {
      RuntimeSettings.ApplyModelDatabaseSettings(Properties.Resources.modelDatabaseFile);
      Application.ApplySettings(new[] { "userDatabaseFileName=" + fileName });
      typeof(Application).GetField("myEntryPointsForm", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new MyEntryPointsForm());
      Bootstrap.Bootstrapper.RunWithSplash();
    }

    public void Dispose() {
      foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
        form.Dispose();
      pump(100);
      System.IO.File.Delete(fileName);
    }

    internal static void pump(int milliseconds) {
      var end = DateTime.Now.AddMilliseconds(milliseconds);
      do {
        System.Windows.Forms.Application.DoEvents();
        Thread.Sleep(10);
      } while (DateTime.Now < end);
    }

    internal static IEnumerable<Control> controls(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(controls(c)));

    internal static T widget<T>(Form form, string attributeName) where T : Widget => controls(form).OfType<T>().First(w => w.AttributeName == attributeName);

    internal static void key(Form form, Keys keys) =>
      typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { new KeyEventArgs(keys) });

    static ObjectForm open(string entryPoint) {
      Object.CurrentUser().GetUserEntryPoints().Concat(Object.CurrentUser().GetModelDataEntryPoints()).First(x => x.Name == entryPoint).Activate();
      pump(300);
      return System.Windows.Forms.Application.OpenForms.OfType<ObjectForm>().Last(x => x.Visible);
    }

    [Fact]
    public void EditedValuesAreSavedOnEscapeAndShownAgain() {
      var form = open("users");
      var firstName = widget<StringWidget>(form, "FirstName");
      firstName.ValueControl.Text = "Anna";
      pump(100);
      key(form, Keys.Escape);
      pump(100);
      Assert.False(form.Visible);
      Assert.Equal("Anna", Object.CurrentUser().FirstName);

      form = open("users");
      Assert.Equal("Anna", widget<StringWidget>(form, "FirstName").ValueControl.Text);
    }
  }
}
