/*
 * Tests list widgets (ReferencesWidget on a grid) and single-reference widgets (ReferenceWidget on
 * a LookUpEdit) on forms of the model's own entities. Each test gets a fresh temporary database.
 * Grids, lookups and menu items are driven by invoking non-public handlers and fields through
 * reflection, via raise and click. The pump here polls a condition and reports whether it became
 * true, so most waits are wrapped in Assert.True. Lists fill in asynchronously, so every test
 * waits for the expected row or item count before acting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Forms;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Objects.Objects;
using de.ixvivia.Charis.Widgets;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using Xunit;
using Attribute = de.ixvivia.Charis.Objects.Objects.Attribute;
using WinForms = System.Windows.Forms;

namespace de.ixvivia.Charis.Tests {
  /// <summary>Lists (ReferencesWidget) and single references (ReferenceWidget) on the forms of the model's own entities.</summary>
  public class ReferencesWidgetTests : IDisposable {
    /// <summary>
    /// Flags for instance members hidden from public access, used by every reflection helper here.
    /// </summary>
    const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
    readonly string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

    public ReferencesWidgetTests() => StartTests.start(fileName);

    public void Dispose() {
      // OpenForms is copied before disposing, because disposing removes forms from it.
      foreach (var form in WinForms.Application.OpenForms.Cast<WinForms.Form>().ToList())
        form.Dispose();
      System.IO.File.Delete(fileName);
    }

    /// <summary>
    /// Polls every 20 ms until done holds or the limit (8 s by default) passes. It then processes
    /// messages once more and re-checks, so the result reflects the state after that last round; it
    /// returns false on timeout.
    /// </summary>
    static bool pump(Func<bool> done, int milliseconds = 8000) {
      var watch = Stopwatch.StartNew();
      while (!done() && watch.ElapsedMilliseconds < milliseconds) {
        WinForms.Application.DoEvents();
        System.Threading.Thread.Sleep(20);
      }
      WinForms.Application.DoEvents();
      return done();
    }

    static ObjectForm formOf(object obj) {
      ObjectForm form = null;
      // Waits for the last undisposed ObjectForm whose CurrentObject equals obj; the test fails if
      // none appears within the pump's limit.
      Assert.True(pump(() => (form = WinForms.Application.OpenForms.OfType<ObjectForm>().LastOrDefault(f => !f.IsDisposed && Equals(f.CurrentObject, obj))) != null));
      return form;
    }

    static ObjectForm show(Objects.Abstract.Object obj) {
      // Always uses the entity's first form view.
      obj.Entity.FormViews.First().Show(obj);
      return formOf(obj);
    }

    /// <summary>
    /// Depth-first search returning the first widget of type T with that attribute name, or null
    /// when there is none, unlike ObjectFormTests.widget, which throws.
    /// </summary>
    static T widget<T>(WinForms.Control control, string attribute) where T : Widget =>
      control.Controls.Cast<WinForms.Control>().Select(c => c is T t && t.AttributeName == attribute ? t : widget<T>(c, attribute)).FirstOrDefault(x => x != null);

    /// <summary>
    /// Assumes the list's value control is a GridControl whose MainView is a GridView.
    /// </summary>
    static GridView grid(ReferencesWidget list) => (GridView)((GridControl)list.ValueControl).MainView;

    static object raise(object target, string method, params object[] args) =>
      target.GetType().GetMethods(hidden).First(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(target, args);

    static void key(WinForms.Control control, WinForms.Keys keys) => raise(control, "OnKeyDown", new WinForms.KeyEventArgs(keys));

    static void clickHeader(GridView view, int column, WinForms.MouseButtons button) =>
      raise(view.GridControl, "OnColumnHeaderMouseClick", new WinForms.DataGridViewCellMouseEventArgs(column, -1, 5, 5, new WinForms.MouseEventArgs(button, 1, 5, 5, 0)));

    /// <summary>
    /// Reads the item's private Click field and invokes the handlers it holds, as a menu click
    /// would.
    /// </summary>
    static void click(DXMenuItem item) => ((EventHandler)typeof(DXMenuItem).GetField("Click", hidden).GetValue(item))(item, EventArgs.Empty);

    /// <summary>Right-clicks a column header and clicks an item of its menu.</summary>
    static void headerMenu(GridView view, int column, Func<DXMenuItem, bool> which) {
      DXPopupMenu menu = null;
      // Captures the menu as it is about to be shown, and Allow = false keeps it from popping up.
      // The handler is removed straight after, so later header clicks are unaffected.
      PopupMenuShowingEventHandler capture = (s, e) => { menu = e.Menu; e.Allow = false; };
      view.PopupMenuShowing += capture;
      clickHeader(view, column, WinForms.MouseButtons.Right);
      view.PopupMenuShowing -= capture;
      var item = menu.Items.Cast<DXMenuItem>().First(which);
      click(item);
    }

    /// <summary>
    /// Re-reads the entity by Id so that the order reflects what is stored, not the entity object
    /// the form holds.
    /// </summary>
    static List<string> attributeNames(Entity entity) => Entity.ObjectById(entity.Id).Attributes.Select(x => x.TechnicalName).ToList();

    static int count(string table) => Database.FetchAllRows(DatabaseSettings.UserDatabase.ConnectionString(), $"select * from [{table}]").Count;

    [Fact]
    public void ListOpensAddsMovesCopiesAndRemovesItems() {
      var entity = Entity.AllObjects().First(x => x.TechnicalName == "TableView");
      var form = show(entity);
      var list = widget<ReferencesWidget>(form, "Attributes");
      var names = attributeNames(entity);
      var n = names.Count;
      // The rows appear asynchronously; once all n are there, their order must equal the stored
      // attribute order.
      Assert.True(pump(() => grid(list).RowCount == n));
      Assert.Equal(names, Enumerable.Range(0, n).Select(i => ((Attribute)grid(list).GetRow(i)).TechnicalName));

      list.SelectedRowIndex = 1;
      // Enter on the grid opens the selected row, index 1, in its own form.
      key(list.ValueControl, WinForms.Keys.Enter);
      var details = formOf(entity.Attributes[1]);
      // Ctrl+PageDown moves the details form to the next attribute, and the list's selection
      // follows to row 2.
      key(details, WinForms.Keys.Control | WinForms.Keys.PageDown);
      Assert.True(pump(() => Equals(details.CurrentObject, entity.Attributes[2])));
      Assert.Equal(2, list.SelectedRowIndex);

      // Ctrl+N creates a new attribute of the list's owner, adds it as a row and shows it in the
      // details form.
      key(details, WinForms.Keys.Control | WinForms.Keys.N);
      Assert.True(pump(() => grid(list).RowCount == n + 1));
      var added = (Attribute)details.CurrentObject;
      Assert.Equal(entity, added.Entity);
      added.Name = added.TechnicalName = "Added";
      // Escape stores the new attribute, which is appended last and stays selected in the list.
      key(details, WinForms.Keys.Escape);
      Assert.Equal(names.Append("Added"), attributeNames(entity));
      Assert.Equal(added, list.SelectedObject);

      // With names a, b, c, d, e (n = 5), the list is a, b, c, d, e, Added after the addition.
      // Moving Added up gives a, b, c, d, Added, e, and selects row 4 = n - 1.
      form.MoveUpSelectedRow("Attributes");
      Assert.Equal(names.Take(n - 1).Append("Added").Append(names[n - 1]), attributeNames(entity));
      Assert.Equal(n - 1, list.SelectedRowIndex);
      form.MoveDownSelectedRow("Attributes");
      Assert.Equal(names.Append("Added"), attributeNames(entity));

      // Ctrl+E on the grid copies the selected object's technical string.
      key(list.ValueControl, WinForms.Keys.Control | WinForms.Keys.E);
      Assert.Equal(added.ToTechnicalString(), WinForms.Clipboard.GetText());

      // Deletes the selected added row, leaving the original names in their original order.
      form.DeleteSelectedRow("Attributes");
      Assert.True(pump(() => grid(list).RowCount == n));
      Assert.Equal(names, attributeNames(entity));
    }

    [Fact]
    public void ListSortsFiltersAndKeepsTheUsersColumnConfiguration() {
      var entity = Entity.AllObjects().First(x => x.TechnicalName == "User");
      var form = show(entity);
      var list = widget<ReferencesWidget>(form, "Attributes");
      var view = grid(list);
      var n = entity.Attributes.Count;
      Assert.True(pump(() => view.RowCount == n));
      // Maps a field name to the grid column index through the GridColumn kept in each column's
      // Tag.
      int column(string field) => view.GridControl.Columns.Cast<WinForms.DataGridViewColumn>().First(c => ((DevExpress.XtraGrid.Columns.GridColumn)c.Tag).FieldName == field).Index;
      IEnumerable<string> shown() => list.FilteredObjects.Cast<Attribute>().Select(x => x.TechnicalName);
      var names = entity.Attributes.Select(x => x.TechnicalName).ToList();
      // The Inherited column shows each value's ToString, or an empty string when there is none.
      Assert.Equal(entity.Attributes.Select(x => x.Inherited?.ToString() ?? ""), Enumerable.Range(0, n).Select(i => view.GridControl[column("v_Inherited.AsString"), i].Value));

      // The first header click sorts ascending by current culture; the second reverses to
      // descending.
      clickHeader(view, column("TechnicalName"), WinForms.MouseButtons.Left);
      Assert.Equal(names.OrderBy(x => x, StringComparer.CurrentCulture), shown());
      clickHeader(view, column("TechnicalName"), WinForms.MouseButtons.Left);
      Assert.Equal(names.OrderByDescending(x => x, StringComparer.CurrentCulture), shown());
      // a move under a sort by another column swaps the two objects, not the list entries at their row numbers
      list.SelectedRowIndex = 2;
      form.MoveUpSelectedRow("Attributes");
      // Only the set of names is compared: the move must neither lose nor duplicate an attribute.
      Assert.Equal(names.OrderBy(x => x), list.Objects.Cast<Attribute>().Select(x => x.TechnicalName).OrderBy(x => x));

      var type = ((Attribute)list.SelectedObject).AttributeType;
      // The header menu item whose caption ends in "filtern" keeps only rows with the selected
      // row's attribute type, still in descending order.
      headerMenu(view, column("AttributeType"), x => x.Caption.EndsWith("filtern"));
      Assert.Equal(entity.Attributes.Where(x => Equals(x.AttributeType, type)).Select(x => x.TechnicalName).OrderByDescending(x => x, StringComparer.CurrentCulture), shown());
      Assert.True(view.RowCount < n);
      headerMenu(view, column("AttributeType"), x => x.Caption == "Filter entfernen");
      Assert.Equal(n, view.RowCount);

      // Changing a width stores one ColumnConfiguration per column for the current user, in
      // display order, with the new width on Name.
      view.GridControl.Columns[column("Name")].Width = 222;
      var configurations = ColumnConfiguration.AllObjects();
      Assert.Equal(view.GridControl.Columns.Cast<WinForms.DataGridViewColumn>().OrderBy(c => c.DisplayIndex).Select(c => ((DevExpress.XtraGrid.Columns.GridColumn)c.Tag).FieldName), configurations.Select(x => x.Fieldname));
      Assert.Equal(222, configurations.Single(x => x.Fieldname == "Name").Width);
      Assert.All(configurations, x => Assert.Equal(Objects.Abstract.Object.CurrentUser().Loid, x.UserLoid));

      // The reopened form reads those configurations back, so Name is 222 wide again.
      form.Reopen();
      form = formOf(entity);
      view = grid(list = widget<ReferencesWidget>(form, "Attributes"));
      Assert.Equal(222, view.GridControl.Columns[column("Name")].Width);

      // The header menu item that has a Tag deletes all stored configurations, and the reopened
      // form falls back to the default width.
      headerMenu(view, 0, x => x.Tag != null);
      Assert.Equal(0, count("ColumnConfiguration"));
      form = formOf(entity);
      view = grid(widget<ReferencesWidget>(form, "Attributes"));
      Assert.NotEqual(222, view.GridControl.Columns[column("Name")].Width);
    }

    [Fact]
    public void ReferenceChoosesAnAllowedObjectOpensItAndClearsIt() {
      var tableView = TableView.AllObjects().First(x => x.Entity.TechnicalName == "Attribute");
      var form = show(tableView);
      var reference = widget<ReferenceWidget>(form, "Entity");
      var combo = (LookUpEdit)reference.ValueControl;
      // Waits until the lookup's data source lists as many choices as there are entities.
      Assert.True(pump(() => (combo.Properties.DataSource as IList)?.Count == Entity.AllObjects().Count));
      // For this reference the lookup's value is the entity's Id.
      Assert.Equal(tableView.Entity.Id, combo.EditValue);
      Assert.True(pump(() => grid(widget<ReferencesWidget>(form, "Columns")).RowCount == tableView.Columns.Count));

      var user = Entity.AllObjects().First(x => x.TechnicalName == "User");
      combo.ShowPopup();
      // The value is chosen while the popup is open; closing the popup hands the choice to the
      // widget.
      combo.EditValue = user.Id;
      combo.ClosePopup();
      // the form refreshes its widgets meanwhile; the list does not re-read the object, so the choice stays
      pump(() => false, 500);
      Assert.Equal(user, tableView.Entity);
      Assert.False(reference.IsBroken);
      form.SaveAmendments();
      Assert.Equal(user.Id, TableView.ObjectById(tableView.Id).Entity.Id);
      // after a save the list reloads once (re-reading the object)
      pump(() => false, 1000);

      var opened = WinForms.Application.OpenForms.OfType<ObjectForm>().Count();
      // Each F6 on the lookup opens the referenced object in a new form, so two presses add two
      // forms.
      key(combo, WinForms.Keys.F6);
      Assert.Equal(user, formOf(user).CurrentObject);
      key(combo, WinForms.Keys.F6);
      pump(() => WinForms.Application.OpenForms.OfType<ObjectForm>().Count() == opened + 2);
      Assert.Equal(opened + 2, WinForms.Application.OpenForms.OfType<ObjectForm>().Count());

      // -1 matches no entity. Leaving the lookup marks the widget broken and in error, while the
      // object keeps its last valid reference.
      combo.EditValue = -1;
      raise(combo, "OnLeave", EventArgs.Empty);
      Assert.True(reference.IsBroken);
      reference.UpdateState();
      Assert.Equal(Interfaces.WidgetMode.Error, reference.Mode);
      Assert.Equal("Ungültiger Wert", reference.ErrorMessage);
      Assert.Equal(user, tableView.Entity);

      var menu = new DXPopupMenu();
      // The hidden ShowMenu fills the given menu, whose "&Verweis löschen" item empties the
      // reference.
      raise(combo, "ShowMenu", new System.Drawing.Point(1, 1), menu);
      click(menu.Items.Cast<DXMenuItem>().Single(x => x.Caption == "&Verweis löschen"));
      pump(() => false, 300);
      Assert.Null(tableView.Entity);
      form.SaveAmendments();
      Assert.Null(TableView.ObjectById(tableView.Id).Entity);
    }

    [Fact]
    public void ReferenceByLoidStoresTheChosenObjectsLoid() {
      // Creates and stores a migration task with the given name.
      MigrationTask task(string name) {
        var migrationTask = MigrationTask.NewObject();
        migrationTask.Name = name;
        migrationTask.WriteToDatabase();
        return migrationTask;
      }
      var t1 = task("t1");
      var t2 = task("t2");
      var execution = MigrationTaskExecution.NewObject();
      execution.MigrationTaskRef = t1;
      execution.WriteToDatabase();
      var form = show(execution);
      var reference = widget<ReferenceWidget>(form, "MigrationTaskRef");
      var combo = (LookUpEdit)reference.ValueControl;
      // Only the two stored tasks are offered.
      Assert.True(pump(() => (combo.Properties.DataSource as IList)?.Count == 2));
      // This reference's lookup holds the task's Loid rather than its Id.
      Assert.Equal(t1.Loid, combo.EditValue);
      combo.ShowPopup();
      combo.EditValue = t2.Loid;
      combo.ClosePopup();
      pump(() => false, 500);
      Assert.Equal(t2, execution.MigrationTaskRef);
      form.SaveAmendments();
      // The stored column holds the chosen task's Loid as text.
      Assert.Equal(t2.Loid.ToString(), Database.FetchAllRows(DatabaseSettings.UserDatabase.ConnectionString(), "select * from [MigrationTaskExecution]").Single()["MigrationTaskRef"].ToString());

      // right after becoming editable no allowed list is loaded yet, and a valid choice is taken all the same
      reference.SetReadOnly();
      reference.SetEditable();
      combo.EditValue = t1.Loid;
      raise(combo, "OnLeave", EventArgs.Empty);
      Assert.False(reference.IsBroken);
      Assert.Equal(t1, execution.MigrationTaskRef);
    }

    [Fact]
    public void EveryFileColumnOfAListOpensItsEditor() {
      var tableView = TableView.AllObjects().First(x => x.Entity.TechnicalName == "ViewBehavior");
      // A second column on the same Image attribute gives the list two columns with an editor.
      var column = TableViewColumn.NewObject();
      column.TableView = tableView;
      column.Name = "Image 2";
      column.Attribute = tableView.Columns.Single(x => x.Attribute?.TechnicalName == "Image").Attribute;
      column.WriteToDatabase();
      // shown in the user database's form view of form views (the model database's does not take the edit)
      var formViews = FormView.AllObjects();
      var formView = formViews.First(x => x.Entity.TechnicalName == "MigrationTask");
      formViews.First(x => x.Entity.TechnicalName == "FormView").Show(formView);
      var view = grid(widget<ReferencesWidget>(formOf(formView), "ViewBehaviors"));
      Assert.True(pump(() => view.RowCount == 1));
      // Columns with an editor are recognised by a non-null Tag on their GridColumn; there must be
      // exactly two.
      var files = view.GridControl.Columns.Cast<WinForms.DataGridViewColumn>().Where(c => ((DevExpress.XtraGrid.Columns.GridColumn)c.Tag).Tag != null).ToList();
      Assert.Equal(2, files.Count);
      foreach (var file in files) {
        // Moves the current cell into row 0 of each such column. OnShowingEditor must return true,
        // meaning the editor may open.
        view.GridControl.CurrentCell = view.GridControl[file.Index, 0];
        Assert.True((bool)raise(view, "OnShowingEditor"));
      }
    }
  }
}
