/*
 * Exercises object forms the way a user works them: open through an entry point or FormView.Show,
 * edit a widget, then close with simulated keys or Close. Each check re-reads objects through
 * Object.CurrentUser or the database. Every test starts with a fresh temporary database. The
 * helpers pump, controls, all, widget and key are internal static so that other test classes can
 * import them with using static. After each action the message loop must be pumped so the form's
 * handlers and timers run before the next assertion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Forms;
using de.ixvivia.Charis.Interfaces;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Objects.Abstract;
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

    public ObjectFormTests() => StartTests.start(fileName);

    public void Dispose() {
      foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
        form.Dispose();
      pump(100);
      System.IO.File.Delete(fileName);
    }

    internal static void pump(int milliseconds, Func<bool> done = null) {
      // Because the loop is do-while, DoEvents runs at least once even for zero milliseconds. It
      // stops at the deadline or as soon as done returns true; with no done it waits the full
      // time.
      var end = DateTime.Now.AddMilliseconds(milliseconds);
      do {
        System.Windows.Forms.Application.DoEvents();
        Thread.Sleep(10);
      } while (DateTime.Now < end && done?.Invoke() != true);
    }

    /// <summary>
    /// Depth-first over the whole control tree, each control before its children.
    /// </summary>
    internal static IEnumerable<Control> controls(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(controls(c)));

    internal static IEnumerable<T> all<T>(Control parent) => controls(parent).OfType<T>();

    /// <summary>
    /// Returns the first match in that depth-first order, and throws if no such widget exists.
    /// </summary>
    internal static T widget<T>(Form form, string attributeName) where T : Widget => controls(form).OfType<T>().First(w => w.AttributeName == attributeName);

    /// <summary>
    /// Calls the protected OnKeyDown on the form directly, so the form's key handling runs without
    /// focus or window activation.
    /// </summary>
    internal static void key(Form form, Keys keys) =>
      typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { new KeyEventArgs(keys) });

    static UserEntryPoint entryPoint(string name) => Object.CurrentUser().GetUserEntryPoints().First(x => x.Name == name);

    /// <summary>
    /// The activated form is taken to be the last visible ObjectForm once 300 ms have passed.
    /// </summary>
    static ObjectForm open(string name) {
      entryPoint(name).Activate();
      pump(300);
      return System.Windows.Forms.Application.OpenForms.OfType<ObjectForm>().Last(x => x.Visible);
    }

    /// <summary>
    /// Sets the value control's text, then CommitChange hands it to the widget's object. The short
    /// pump lets the form react.
    /// </summary>
    static StringWidget edit(ObjectForm form, string attributeName, string text) {
      var widget = widget<StringWidget>(form, attributeName);
      widget.ValueControl.Text = text;
      widget.CommitChange();
      pump(100);
      return widget;
    }

    [Fact]
    public void EditedValuesAreSavedOnEscapeAndShownAgain() {
      var form = open("users");
      // A committed edit leaves the widget Amended, but the stored user is unchanged until the
      // form is left.
      Assert.Equal(WidgetMode.Amended, edit(form, "FirstName", "Anna").Mode);
      Assert.Null(Object.CurrentUser().FirstName);
      key(form, Keys.Escape);
      pump(100);
      Assert.False(form.Visible);
      Assert.Equal("Anna", Object.CurrentUser().FirstName);

      // Reopening shows the saved value, and the widget is no longer Amended.
      form = open("users");
      var firstName = widget<StringWidget>(form, "FirstName");
      Assert.Equal("Anna", firstName.ValueControl.Text);
      Assert.NotEqual(WidgetMode.Amended, firstName.Mode);

      // closing the window hides it for reuse and saves as well
      edit(form, "Comment", "closed");
      form.Close();
      pump(100);
      Assert.False(form.Visible || form.IsDisposed);
      Assert.Equal("closed", Object.CurrentUser().Comment);
    }

    [Fact]
    public void ShiftEscapeClosesWithoutSavingAndReloadingForgetsTheEdit() {
      // Holds the last count AmendedValuesCountChanged reported; -1 means the event never fired.
      var unsaved = -1;
      VoidIntMethod counted = count => unsaved = count;
      ObjectService.AmendedValuesCountChanged += counted;
      try {
        var form = open("users");
        var user = form.CurrentObject;
        edit(form, "FirstName", "Anna");
        var withEdit = unsaved;
        Assert.True(withEdit > 0);
        key(form, Keys.Escape | Keys.Shift);
        pump(100);
        Assert.False(form.Visible);
        Assert.Null(Object.CurrentUser().FirstName);
        // Discarding with Shift+Escape lowers the pending count by exactly one.
        Assert.Equal(withEdit - 1, unsaved);
        // the same window shows the same object again without the edit, and saves the next one
        entryPoint("users").FormView.Show(user);
        pump(300);
        // The widget is looked up on the earlier form variable, so this also checks that the same
        // window was reused.
        Assert.Equal("", widget<StringWidget>(form, "FirstName").ValueControl.Text);
        edit(form, "FirstName", "Berta");
        key(form, Keys.Escape);
        Assert.Equal("Berta", Object.CurrentUser().FirstName);
      } finally {
        // The event is static, so the handler is removed in finally; otherwise it would keep
        // firing in later tests.
        ObjectService.AmendedValuesCountChanged -= counted;
      }
    }

    [Fact]
    public void TypedPasswordSavesANewSaltAndItsHashOnly() {
      // A second stored user lets the test compare two salts derived from the same password.
      var other = User.NewObject();
      other.WriteToDatabase();
      foreach (var user in new[] { Object.CurrentUser(), other }) {
        entryPoint("users").FormView.Show(user);
        pump(300);
        var form = System.Windows.Forms.Application.OpenForms.OfType<ObjectForm>().Last(x => x.Visible);
        edit(form, "Password", "secret");
        key(form, Keys.Escape);
      }
      var users = User.AllObjects();
      Assert.NotEqual(users[0].PasswordSalt, users[1].PasswordSalt);
      Assert.NotEqual(users[0].PasswordHash, users[1].PasswordHash);
      foreach (var user in users)
        Assert.Equal(user.PasswordHash, Convert.ToBase64String(new System.Security.Cryptography.Rfc2898DeriveBytes("secret", Convert.FromBase64String(user.PasswordSalt)).GetBytes(32)));
    }

    [Fact]
    public void AutoSaveFormViewSavesWhileOpen() {
      var formView = entryPoint("users").FormView;
      // The flag is written to the database before the form opens, so the opened form sees it.
      formView.AutoSave = true;
      formView.WriteToDatabase();
      var form = open("users");
      edit(form, "LastName", "Berg");
      // Waits up to 10 s but returns as soon as the last name has been stored; the form still
      // being visible shows it saved without closing.
      pump(10000, () => Object.CurrentUser().LastName != null);
      Assert.True(form.Visible);
      Assert.Equal("Berg", Object.CurrentUser().LastName);
    }

    [Fact]
    public void ObjectChangedOrDeletedElsewhereIsReloadedOrClosed() {
      var form = open("users");
      Thread.Sleep(1000); // UpdatedOn holds whole seconds
      var user = Object.CurrentUser();
      user.Comment = "elsewhere";
      user.WriteToDatabase();
      // AssureUpToDate reloads the shown values after the change elsewhere; after the deletion it
      // hides the form instead.
      form.AssureUpToDate();
      pump(300);
      Assert.Equal("elsewhere", widget<StringWidget>(form, "Comment").ValueControl.Text);

      user.DeleteInDatabase();
      form.AssureUpToDate();
      Assert.False(form.Visible);
    }

    [Fact]
    public void KeyboardShortcutRunsTheViewBehaviorOnceTheFormIsValid() {
      var user = Object.CurrentUser();
      var formView = entryPoint("users").FormView;
      var firstName = formView.Widgets.Single(x => x.Attribute.TechnicalName == "FirstName");
      // A mandatory, still empty first name makes the users form invalid until it is filled.
      firstName.Mandatory = true;
      firstName.WriteToDatabase();
      var behavior = Behavior.NewObject();
      behavior.Entity = formView.Entity;
      behavior.Name = "copy";
      // The behaviour's technical name names the object method it runs, here CopyToClipboard.
      behavior.TechnicalName = nameof(Object.CopyToClipboard);
      behavior.WriteToDatabase();
      var viewBehavior = ViewBehavior.NewObject();
      viewBehavior.Behavior = behavior;
      viewBehavior.FormView = formView;
      viewBehavior.KeyboardShortcut = "Ctrl+K";
      viewBehavior.RequiresValidity = true;
      viewBehavior.WriteToDatabase();

      var form = open("users");
      Clipboard.Clear();
      // With RequiresValidity set, the shortcut does nothing on an invalid form, so the clipboard
      // stays empty.
      key(form, Keys.K | Keys.Control);
      Assert.False(form.IsValid);
      Assert.False(Clipboard.ContainsText());

      // the active form updates its widgets' states after a change; no window manager makes it active here
      edit(form, "FirstName", "Anna").UpdateState();
      pump(400);
      Assert.True(form.IsValid);
      // Ctrl+Shift+K does not match the configured Ctrl+K, so still nothing is copied.
      key(form, Keys.K | Keys.Control | Keys.Shift);
      Assert.False(Clipboard.ContainsText());
      key(form, Keys.K | Keys.Control);
      pump(100);
      // The behaviour puts the user's technical string on the clipboard.
      Assert.Equal(user.ToTechnicalString(), Clipboard.GetText());
    }

    [Fact]
    public void CtrlPageDownAndUpWalkTheListTheObjectCameFrom() {
      var tableView = open("table views");
      var columns = widget<ReferencesWidget>(tableView, "Columns");
      // Opens the first entry of the table view's Columns list in a form of its own, excluded
      // below by x != tableView.
      columns.Select(0);
      columns.ActivateSelectedRow();
      pump(300);
      var column = System.Windows.Forms.Application.OpenForms.OfType<ObjectForm>().Last(x => x.Visible && x != tableView);
      var first = column.CurrentObject;
      // Ctrl+PageDown steps to the next object of the list the column came from, and Ctrl+PageUp
      // steps back to the first.
      key(column, Keys.PageDown | Keys.Control);
      pump(300);
      Assert.NotEqual(first, column.CurrentObject);
      key(column, Keys.PageUp | Keys.Control);
      pump(300);
      Assert.Equal(first, column.CurrentObject);
      // also with no control focused (Mono's ActiveControl ignores null)
      var activeControl = typeof(ContainerControl).GetField("active_control", BindingFlags.NonPublic | BindingFlags.Instance);
      // The private field is cleared before each key, so the form has no focused control when it
      // handles the shortcut.
      activeControl.SetValue(column, null);
      key(column, Keys.PageDown | Keys.Control);
      pump(300);
      Assert.NotEqual(first, column.CurrentObject);
      activeControl.SetValue(column, null);
      key(column, Keys.PageUp | Keys.Control);
      pump(300);
      Assert.Equal(first, column.CurrentObject);

      // Ctrl+N adds an item to that list and shows it here; closing saves it
      var count = ((TableView)tableView.CurrentObject).Columns.Count;
      key(column, Keys.N | Keys.Control);
      pump(300);
      Assert.NotEqual(first, column.CurrentObject);
      key(column, Keys.Escape);
      // Refresh re-reads the table view so that Columns includes the entry just saved by Escape.
      tableView.CurrentObject.Refresh();
      Assert.Equal(count + 1, ((TableView)tableView.CurrentObject).Columns.Count);
    }

    [Fact]
    public void ValueThatCannotBeWrittenShowsPanicAndIsNotSaved() {
      var users = entryPoint("users");
      // Shows the users entry point itself through the form view named 'entry point'.
      Object.ObjectByValue<FormView>("[Name]='entry point'").Show(users);
      pump(300);
      var form = System.Windows.Forms.Application.OpenForms.OfType<ObjectForm>().Last(x => x.Visible);
      var loid = widget<GuidWidget>(form, "StartingObjectLoid");
      // Text that does not parse as a Guid.
      loid.ValueControl.Text = "no guid";
      var modeWhileShown = WidgetMode.Normal;
      // The error dialog is modal, so CommitChange does not return until it closes. This timer
      // ticks inside that modal loop, records the widget's mode while the dialog is shown, and
      // then closes the dialog.
      var timer = new System.Windows.Forms.Timer { Interval = 200 };
      timer.Tick += (s, e) => {
        var exceptionForm = System.Windows.Forms.Application.OpenForms.OfType<ExceptionForm>().FirstOrDefault();
        if (exceptionForm == null)
          return;
        timer.Stop();
        modeWhileShown = loid.Mode;
        exceptionForm.Close();
      };
      timer.Start();
      loid.CommitChange();
      Assert.Equal(WidgetMode.Panic, modeWhileShown);
      // The rejected text is cleared from the widget.
      Assert.Equal("", loid.ValueControl.Text);
      key(form, Keys.Escape);
      var stored = Object.ObjectById<UserEntryPoint>(users.Id);
      Assert.Null(stored.StartingObjectLoid);
      // the modal error dialog left the form's other values alone
      Assert.Equal("users", stored.Name);
    }
  }
}
