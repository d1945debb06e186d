using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Forms;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Objects.Objects;
using de.ixvivia.Charis.Widgets;
using Xunit;
using Attribute = de.ixvivia.Charis.Objects.Objects.Attribute;
using Object = de.ixvivia.Charis.Objects.Abstract.Object;

namespace de.ixvivia.Charis.Tests {
  public class WidgetTests : IDisposable {
    readonly string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
    readonly Timer closer = new Timer { Interval = 100 };
    int errors;

    public WidgetTests() {
      RuntimeSettings.ApplyModelDatabaseSettings(Properties.Resources.modelDatabaseFile);
      Application.ApplySettings(new[] { "userDatabaseFileName=" + fileName });
      typeof(Application).GetField("myEntryPointsForm", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new MyEntryPointsForm());
      Bootstrap.Bootstrapper.RunWithSplash();
      // an error shown to the user is counted and closed
      closer.Tick += (s, e) => {
        foreach (var f in System.Windows.Forms.Application.OpenForms.OfType<ExceptionForm>().ToList()) {
          errors++;
          f.Close();
        }
      };
      closer.Start();
    }

    public void Dispose() {
      closer.Dispose();
      foreach (var f in System.Windows.Forms.Application.OpenForms.OfType<ObjectForm>().ToList())
        f.Dispose();
      System.IO.File.Delete(fileName);
    }

    static void pump(int ms = 300) {
      var end = DateTime.Now.AddMilliseconds(ms);
      while (DateTime.Now < end) {
        System.Windows.Forms.Application.DoEvents();
        System.Threading.Thread.Sleep(10);
      }
    }

    static T byName<T>(string name) where T : Object, new() => Object.ObjectByValue<T>($"[Name]='{name}'", DatabaseSettings.UserDatabase);

    static System.Collections.Generic.IEnumerable<Control> all(Control c) => new[] { c }.Concat(c.Controls.Cast<Control>().SelectMany(all));

    static Widget find(Control form, string attribute) => all(form).OfType<Widget>().First(w => w.AttributeName == attribute);

    void type(Widget w, string text) {
      w.ValueControl.Focus();
      w.ValueControl.Text = text;
      w.CommitChange();
      pump();
    }

    [Fact]
    public void AttributeFormTakesTextNumberAndBooleanAndRefusesTextInANumber() {
      var entity = byName<Entity>("entity");
      var attribute = Object.NewObject<Attribute>(DatabaseSettings.UserDatabase);
      attribute.Entity = entity;
      byName<FormView>("attribute").Show(attribute);
      pump();
      var form = System.Windows.Forms.Application.OpenForms.OfType<ObjectForm>().Single();
      type(find(form, "Name"), "Colour");
      type(find(form, "MinimumCardinality"), "abc");
      Assert.Equal(1, errors);
      Assert.Null(attribute.MinimumCardinality);
      type(find(form, "MinimumCardinality"), "2");
      Assert.Equal(2, attribute.MinimumCardinality);
      Assert.Equal("Colour", attribute.Name);
      ((DevExpress.XtraEditors.CheckEdit)find(form, "Transient").ValueControl).Checked = true;
      pump();
      Assert.True(attribute.Transient);
      form.SaveAmendments();
      var reloaded = Object.ObjectById<Attribute>(attribute.Id, DatabaseSettings.UserDatabase);
      Assert.Equal(2, reloaded.MinimumCardinality);
      Assert.Equal("Colour", reloaded.Name);
      Assert.True(reloaded.Transient);
    }
  }
}
