/*
 * Drives the framework's object forms through the Windows Forms message loop. The tests check that
 * each kind of widget parses, shows, refuses and writes values, and that conditions, suggested
 * values, translations, behaviors and privilege groups take effect. Every test starts from a fresh
 * temporary database set up by StartTests.start, opens a form with FormView.Show, then calls pump
 * so the form gets built and changes get committed. The timer started in the constructor ticks
 * only while pump processes messages; it closes each ExceptionForm and counts it in errors, so a
 * test can assert how many inputs were refused.
 */
using System;
using System.Globalization;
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
using static de.ixvivia.Charis.Tests.ObjectFormTests;
using Attribute = de.ixvivia.Charis.Objects.Objects.Attribute;
using Object = de.ixvivia.Charis.Objects.Abstract.Object;

namespace de.ixvivia.Charis.Tests {
  /// <summary>
  /// A business class with the value kinds that the framework's own entities lack.
  /// </summary>
  public class Sample : Object<Sample> {
    public string Text { get => Get<string>(); set => Set(value); }
    public decimal? Real { get => Get<decimal?>(); set => Set(value); }
    public TimeSpan? Time { get => Get<TimeSpan?>(); set => Set(value); }
    public DateTime? Date { get => Get<DateTime?>(); set => Set(value); }
    public bool? YesNo { get => Get<bool?>(); set => Set(value); }
    public string Shortcut { get => Get<string>(); set => Set(value); }
    public int? Light { get => Get<int?>(); set => Set(value); }
    /// <summary>
    /// Counts calls of Touch; the behavior button and the Ctrl+T shortcut in the widget test each
    /// raise it by one.
    /// </summary>
    public int Touched;
    public void Touch(Interfaces.IObjectAdministration admin) => Touched++;
  }

  public class WidgetTests : IDisposable {
    /// <summary>
    /// A new database file for each test instance, so tests never share data; Dispose deletes it.
    /// </summary>
    readonly string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
    /// <summary>
    /// A Windows Forms timer raises Tick only on this thread's message loop, so it runs inside
    /// pump's DoEvents calls and never while a test asserts.
    /// </summary>
    readonly Timer closer = new Timer { Interval = 100 };
    int errors;

    public WidgetTests() {
      StartTests.start(fileName);
      // an error shown to the user is counted and closed
      closer.Tick += (s, e) => {
        // ToList copies the open error forms first, because closing one removes it from OpenForms
        // during the loop.
        foreach (var f in System.Windows.Forms.Application.OpenForms.OfType<ExceptionForm>().ToList()) {
          errors++;
          f.Close();
        }
      };
      closer.Start();
    }

    public void Dispose() {
      closer.Dispose();
      // Forms a test left open are disposed before the database file is deleted.
      foreach (var f in System.Windows.Forms.Application.OpenForms.OfType<ObjectForm>().ToList())
        f.Dispose();
      System.IO.File.Delete(fileName);
    }

    /// <summary>
    /// Processes pending window messages for about ms milliseconds, sleeping 10 ms between rounds;
    /// forms are built, timers fire and automatic commits happen only in here.
    /// </summary>
    static void pump(int ms = 300) {
      var end = DateTime.Now.AddMilliseconds(ms);
      while (DateTime.Now < end) {
        System.Windows.Forms.Application.DoEvents();
        System.Threading.Thread.Sleep(10);
      }
    }

    /// <summary>
    /// Pumps in 50 ms steps until done returns true or 10 seconds have passed; on timeout it
    /// returns silently, leaving the following assertions to fail.
    /// </summary>
    static void pump(Func<bool> done) {
      for (var end = DateTime.Now.AddSeconds(10); DateTime.Now < end && !done();)
        pump(50);
    }

    /// <summary>
    /// Loads the object of type T in the user database whose Name column equals name.
    /// </summary>
    static T byName<T>(string name) where T : Object, new() => Object.ObjectByValue<T>($"[Name]='{name}'", DatabaseSettings.UserDatabase);

    /// <summary>
    /// Searches every widget under the form for the first whose AttributeName matches; First throws
    /// if there is none.
    /// </summary>
    static Widget find(Control form, string attribute) => all<Widget>(form).First(w => w.AttributeName == attribute);

    static void key(Control control, Keys key) {
      // OnKeyDown is protected, so it is called by reflection to run the control's KeyDown
      // handling as if the key were pressed; pumping then lets the reaction finish.
      typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new KeyEventArgs(key) });
      pump();
    }

    /// <summary>
    /// Focuses the value control, sets its text and commits it as a user's edit would; a text that
    /// cannot be parsed opens an error form, which the timer counts during the pump.
    /// </summary>
    void type(Widget w, string text) {
      w.ValueControl.Focus();
      w.ValueControl.Text = text;
      w.CommitChange();
      pump();
    }

    [Fact]
    public void AttributeFormTakesTextNumberAndBooleanAndRefusesTextInANumber() {
      // A new attribute is attached to the existing entity named entity and shown in the attribute
      // form.
      var entity = byName<Entity>("entity");
      var attribute = Object.NewObject<Attribute>(DatabaseSettings.UserDatabase);
      attribute.Entity = entity;
      byName<FormView>("attribute").Show(attribute);
      pump();
      var form = System.Windows.Forms.Application.OpenForms.OfType<ObjectForm>().Single();
      type(find(form, "Name"), "Colour");
      // The letters are refused, so one error form is counted and MinimumCardinality stays null;
      // the valid 2 typed next is taken.
      type(find(form, "MinimumCardinality"), "abc");
      Assert.Equal(1, errors);
      Assert.Null(attribute.MinimumCardinality);
      type(find(form, "MinimumCardinality"), "2");
      Assert.Equal(2, attribute.MinimumCardinality);
      Assert.Equal("Colour", attribute.Name);
      var maximum = find(form, "MaximumCardinality").ValueControl;
      // Here the text is only set, so the Return key, not CommitChange, has to commit the 5.
      maximum.Text = "5";
      key(maximum, Keys.Return);
      Assert.Equal(5, attribute.MaximumCardinality);
      // F3 on the same control changes the value again without any typing.
      key(maximum, Keys.F3);
      Assert.Equal(42, attribute.MaximumCardinality);
      ((DevExpress.XtraEditors.CheckEdit)find(form, "Transient").ValueControl).Checked = true;
      // Pumping lets the check box's change reach attribute.Transient.
      pump();
      Assert.True(attribute.Transient);
      form.SaveAmendments();
      // Reading the attribute again by Id shows that SaveAmendments put the values into the
      // database, not just into the object in memory.
      var reloaded = Object.ObjectById<Attribute>(attribute.Id, DatabaseSettings.UserDatabase);
      Assert.Equal(2, reloaded.MinimumCardinality);
      Assert.Equal("Colour", reloaded.Name);
      Assert.True(reloaded.Transient);
    }

    [Fact]
    public void ATextIsPickedFromTheSuggestedValues() {
      // The Name widget of the attribute form takes its suggestions from the Comment attribute;
      // with Comment set to two lines, the look-up list holds red and green, one entry per line.
      var name = attributeOf("attribute", "Name");
      name.SuggestedValuesAttribute = attributeOf("attribute", "Comment");
      name.WriteToDatabase();
      var attribute = Attribute.NewObject();
      attribute.Comment = "red\ngreen";
      byName<FormView>("attribute").Show(attribute);
      pump();
      var suggestions = (DevExpress.XtraEditors.LookUpEdit)find(System.Windows.Forms.Application.OpenForms.OfType<ObjectForm>().Single(), "Name").ValueControl;
      // Opening the popup, setting EditValue and closing it mimics a pick from the list; pumping
      // then writes green to Name.
      suggestions.ShowPopup();
      suggestions.EditValue = "green";
      suggestions.ClosePopup();
      pump();
      Assert.Equal("green", attribute.Name);
      Assert.Equal(new[] { "red", "green" }, suggestions.Properties.DataSource);
    }

    [Fact]
    public void TheLinkLabelOfALanguageSpecificTextOpensItsTranslationForm() {
      // Making entity names language specific gives the Name widget a link label that opens the
      // translations.
      var name = attributeOf("entity", "Name");
      name.LanguageSpecific = true;
      name.WriteToDatabase();
      var entity = byName<Entity>("user");
      byName<FormView>("entity").Show(entity);
      pump();
      var link = all<DevExpress.XtraEditors.HyperlinkLabelControl>(find(System.Windows.Forms.Application.OpenForms.OfType<ObjectForm>().Single(), "Name")).Single();
      // OnClick is protected, so it is raised through reflection; the form it opens is then found
      // by its title.
      typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(link, new object[] { EventArgs.Empty });
      pump();
      var translations = System.Windows.Forms.Application.OpenForms.OfType<ObjectForm>().Single(f => f.Text.Contains("Übersetzungen für Name"));
      // The translations form holds one string widget, and typing there changes the shown entity's
      // Name.
      type(all<StringWidget>(translations).Single(), "member");
      Assert.Equal("member", entity.Name);

      // an embedded view on an empty reference has no object, so F6 in its text opens nothing
      var referenced = named(byName<FormView>("attribute"), "EmbeddedFormView", null);
      referenced.Attribute = attributeOf("attribute", "ReferencedEntity");
      referenced.EmbeddedFormView = byName<FormView>("entity");
      referenced.WriteToDatabase();
      byName<FormView>("attribute").Show(Attribute.NewObject());
      pump();
      // Counts the open forms before F6, so the assertion can see that no form was added.
      var forms = System.Windows.Forms.Application.OpenForms.Count;
      key(find(all<EmbeddedFormViewWidget>(System.Windows.Forms.Application.OpenForms.OfType<ObjectForm>().Single(f => f.Text == "attribute")).Single(), "Name").ValueControl, Keys.F6);
      Assert.Equal(forms, System.Windows.Forms.Application.OpenForms.Count);
      Assert.Equal(0, errors);
    }
  
    /// <summary>
    /// Returns the attribute with that technical name from the named entity's metadata; Single
    /// throws unless exactly one matches.
    /// </summary>
    static Attribute attributeOf(string entity, string name) => byName<Entity>(entity).Attributes.Single(a => a.TechnicalName == name);

    [Fact]
    public void ConditionsEnableShowAndLockWidgetsAndMandatoryAndCardinalityAreErrors() {
      // Stores the attribute named by as the condition property kind of the attribute named name
      // and saves it, so the attribute form consults it for the widget's state.
      void condition(string name, string kind, string by) {
        var conditioned = attributeOf("attribute", name);
        conditioned.SetProperty(kind, attributeOf("attribute", by));
        conditioned.WriteToDatabase();
      }
      condition("Comment", "EnablingCondition", "Transient");
      condition("TechnicalName", "VisibilityCondition", "Inherited");
      condition("MaximumCardinality", "EditableCondition", "LanguageSpecific");
      // A minimum cardinality of 1 makes an empty ReferencedEntity an error, and a mandatory Name
      // widget gives an error too, with a differently worded message.
      var referenced = attributeOf("attribute", "ReferencedEntity");
      referenced.MinimumCardinality = 1;
      referenced.WriteToDatabase();
      var name = byName<FormView>("attribute").Widgets.Single(w => w.Name == "Name");
      name.Mandatory = true;
      name.WriteToDatabase();

      var attribute = Object.NewObject<Attribute>(DatabaseSettings.UserDatabase);
      attribute.Comment = "kept only while enabled";
      byName<FormView>("attribute").Show(attribute);
      pump();
      var form = System.Windows.Forms.Application.OpenForms.OfType<ObjectForm>().Single();
      // A new attribute has Transient, Inherited and LanguageSpecific unset, so Comment is
      // disabled and its value cleared, TechnicalName is hidden and MaximumCardinality is
      // read-only.
      Assert.True(find(form, "Comment").IsDisabled());
      Assert.Null(attribute.Comment);
      Assert.False(find(form, "TechnicalName").Visible);
      Assert.True(find(form, "MaximumCardinality").ReadOnly);
      Assert.Equal("Der Wert darf nicht leer sein.", find(form, "Name").ErrorMessage);
      Assert.Equal("Wert darf nicht leer sein.", find(form, "ReferencedEntity").ErrorMessage);
      // Either error alone makes the form invalid.
      Assert.False(form.IsValid);

      // Setting the three flags and filling both required values lifts every condition and error
      // once the object is shown again.
      attribute.Transient = true;
      attribute.Inherited = true;
      attribute.LanguageSpecific = true;
      attribute.ReferencedEntity = byName<Entity>("user");
      type(find(form, "Name"), "Colour");
      // without a window manager no form becomes active, so the states are renewed by showing the object again
      byName<FormView>("attribute").Show(attribute);
      pump();
      Assert.False(find(form, "Comment").IsDisabled());
      Assert.True(find(form, "TechnicalName").Visible);
      Assert.False(find(form, "MaximumCardinality").ReadOnly);
      Assert.Null(find(form, "Name").ErrorMessage);
      Assert.True(form.IsValid);
    }

    [Fact]
    public void APreviewShowsNoMandatoryErrorAndListsAreFoundInAnyEmbeddedView() {
      var view = byName<FormView>("attribute");
      var name = view.Widgets.Single(w => w.Name == "Name");
      name.Mandatory = true;
      name.WriteToDatabase();
      // The form built with these arguments serves as a preview: the mandatory Name widget shows
      // no error even though its value is empty.
      var preview = new ObjectForm(view, true, false);
      preview.Show();
      pump();
      Assert.Null(find(preview, "Name").ErrorMessage);
      preview.Dispose();

      // the first embedded view has no list of attributes, the second has
      foreach (var (attribute, embedded) in new[] { ("Entity", "user"), ("ReferencedEntity", "entity") }) {
        // Each pass adds a widget that embeds the named form view for the object the attribute
        // refers to.
        var widget = named(view, "EmbeddedFormView", null);
        widget.Attribute = attributeOf("attribute", attribute);
        widget.EmbeddedFormView = byName<FormView>(embedded);
        widget.WriteToDatabase();
      }
      var shown = Attribute.NewObject();
      view.Show(shown);
      pump();
      // The form is picked by its current object rather than by Single over all object forms.
      var form = System.Windows.Forms.Application.OpenForms.OfType<ObjectForm>().Single(f => f.CurrentObject == shown);
      // GetObjectList finds the Attributes list even though it sits only inside the second
      // embedded view, and GetFirstWidget returns the same Name widget that a search of the
      // controls finds.
      Assert.NotNull(form.GetObjectList("Attributes"));
      Assert.Same(find(form, "Name"), form.GetFirstWidget<Widget>("Name"));
      find(form, "Name").ReadOnly = true;
      Assert.True(find(form, "Name").ReadOnly);
    }

    /// <summary>
    /// Creates an unsaved widget entry of the given widget type and adds it to the view. Its Name
    /// is the attribute name, falling back to the widget type. With an attribute name it also
    /// creates a new attribute of that name, so the widget can bind to a property that no entity
    /// describes.
    /// </summary>
    static FormViewWidget named(FormView view, string widgetType, string attribute) {
      var widget = FormViewWidget.NewObject();
      widget.FormView = view;
      widget.Name = attribute ?? widgetType;
      widget.WidgetType = Object.ObjectByValue<WidgetType>($"[TechnicalName]='{widgetType}'", DatabaseSettings.UserDatabase);
      if (attribute != null) {
        widget.Attribute = Attribute.NewObject();
        widget.Attribute.TechnicalName = widget.Attribute.Name = attribute;
      }
      view.Widgets.Add(widget);
      return widget;
    }

    [Fact]
    public void WidgetTypesNoEntityUsesParseShowAndWriteTheirValues() {
      // A form view built in memory shows a Sample, which has no entity in the model; each pair
      // below becomes one widget in this order, so widgets[i] further down refers to pair i.
      var view = FormView.NewObject();
      view.Name = "sample";
      foreach (var (widgetType, attribute) in new[] { ("TextBox", "Text"), ("Real", "Real"), ("Time", "Time"), ("Date", "Date"), ("YesNo", "YesNo"),
        ("KeyboardShortcut", "Shortcut"), ("TrafficLight", "Light"), ("Label", "Text"), ("Panel", null), ("Behavior", null) })
        named(view, widgetType, attribute);
      // The first widget commits on its own while messages are pumped, has three rows and keeps
      // leading and trailing spaces; the test expects a memo editor for it.
      view.Widgets[0].AutomaticallyCommitValue = 200;
      view.Widgets[0].Rows = 3;
      view.Widgets[0].NoTrim = true;
      // A widget with neither type nor attribute, carrying only a comment, appears as the last
      // LabelWidget and shows the comment text.
      var note = named(view, null, null);
      note.Comment = "a note";
      // A behavior named Touch becomes a button in the behavior widget, and with the shortcut
      // Ctrl+T a key binding on the Real widget; both call Sample.Touch.
      var behavior = ViewBehavior.NewObject();
      behavior.Behavior = Behavior.NewObject();
      behavior.Behavior.TechnicalName = behavior.Behavior.Name = "Touch";
      view.Widgets[9].ViewBehaviors.Add(behavior);
      var shortcut = ViewBehavior.NewObject();
      shortcut.Behavior = behavior.Behavior;
      shortcut.KeyboardShortcut = "Ctrl+T";
      view.Widgets[1].ViewBehaviors.Add(shortcut);
      // Sample has no table in the database, so one is created with the framework's standard
      // columns plus one column per property, which lets SaveAmendments and ObjectById work.
      Database.Execute(DatabaseSettings.UserDatabase.ConnectionString(), "create table [Sample] ([Id] integer primary key autoincrement not null, [Loid] uniqueidentifier not null, [CreatedOn] datetime, [UpdatedOn] datetime, [SortKey] int, "
        + "[Text] nvarchar(4000), [Real] float, [Time] datetime, [Date] datetime, [YesNo] bit, [Shortcut] nvarchar(4000), [Light] int)", "sample table");
      var sample = Sample.NewObject();
      sample.Text = "first line";
      sample.Light = 1;
      sample.Date = new DateTime(2026, 12, 24);
      view.Show(sample);
      pump();
      var form = System.Windows.Forms.Application.OpenForms.OfType<ObjectForm>().Single();
      var widgets = all<Widget>(form).ToList();
      Assert.Equal(new[] { "TextBoxWidget", "RealWidget", "TimeWidget", "DateWidget", "YesNoWidget", "KeyboardShortcutWidget", "TrafficLightWidget", "LabelWidget", "PanelWidget", "BehaviorWidget", "LabelWidget" },
        widgets.Select(w => w.GetType().Name));

      // The text box and the label both show Text, while the extra label shows the note's comment.
      Assert.Equal("first line", widgets[0].ValueControl.Text);
      Assert.Equal("first line", widgets[7].ValueControl.Text);
      Assert.Equal("a note", widgets[10].ValueControl.Text);
      Assert.IsType<DevExpress.XtraEditors.MemoEdit>(widgets[0].ValueControl);
      widgets[0].ValueControl.Text = "two\r\nlines";
      // There is no commit call here: the value reaches sample.Text only through the automatic
      // commit while pumping.
      pump(600);
      Assert.Equal("two\r\nlines", sample.Text);
      widgets[0].ValueControl.Text = " two\r\nlines ";
      pump(600);
      // Because NoTrim is set, the spaces survive in both the object and the editor.
      Assert.Equal((" two\r\nlines ", " two\r\nlines "), (sample.Text, widgets[0].ValueControl.Text));
      // ToString uses the current culture, so the typed text matches what the widget parses; the
      // later many is refused and Real stays 2.5.
      type(widgets[1], (2.5m).ToString());
      Assert.Equal(2.5m, sample.Real);
      type(widgets[1], "many");
      Assert.Equal(2.5m, sample.Real);
      // the editor shows the value as the regional settings write it, also under another language
      var thread = System.Threading.Thread.CurrentThread;
      // Regional settings become invariant while the interface language becomes German; moving the
      // focus away and back makes the Real editor render its text again under these settings.
      var (regional, language) = (thread.CurrentCulture, thread.CurrentUICulture);
      (thread.CurrentCulture, thread.CurrentUICulture) = (CultureInfo.InvariantCulture, new CultureInfo("de-DE"));
      try {
        widgets[0].ValueControl.Focus();
        widgets[1].ValueControl.Focus();
        pump();
        // The editor's text plus a trailing 1 gives 2.501, so the editor showed 2.50 with a dot,
        // as the invariant culture writes it rather than the German language.
        type(widgets[1], widgets[1].ValueControl.Text + "1");
        Assert.Equal(2.501m, sample.Real);
        type(widgets[1], "2.5");
      } finally {
        (thread.CurrentCulture, thread.CurrentUICulture) = (regional, language);
      }
      // A bare 7 is read as seven hours; half past is refused and the hours stay.
      type(widgets[2], "7");
      Assert.Equal(TimeSpan.FromHours(7), sample.Time);
      type(widgets[2], "half past");
      Assert.Equal(TimeSpan.FromHours(7), sample.Time);
      // Shortcut text is normalised to Ctrl+Shift+K in order and case; an unknown key name is
      // refused and the old shortcut stays.
      type(widgets[5], "shift+ctrl+k");
      Assert.Equal("Ctrl+Shift+K", sample.Shortcut);
      type(widgets[5], "ctrl+nothing");
      Assert.Equal("Ctrl+Shift+K", sample.Shortcut);
      ((DevExpress.XtraEditors.LookUpEdit)widgets[4].ValueControl).EditValue = "Yes";
      pump();
      Assert.True(sample.YesNo);
      var date = (DevExpress.XtraEditors.DateEdit)widgets[3].ValueControl;
      // Date edits get longer pumps; the second date is refused and the first one stays.
      date.EditValue = new DateTime(2027, 1, 6);
      pump(1500);
      Assert.Equal(new DateTime(2027, 1, 6), sample.Date);
      date.EditValue = new DateTime(1500, 1, 6);
      pump(1500);
      Assert.Equal(new DateTime(2027, 1, 6), sample.Date);
      // Four refusals so far: many, half past, ctrl+nothing and the second date.
      Assert.Equal(4, errors);
      // The behavior widget's tool strip holds a Touch button; clicking it and pressing Ctrl+T in
      // the Real editor each call Touch once.
      all<ToolStrip>(widgets[9]).SelectMany(t => t.Items.OfType<ToolStripButton>()).Single(b => b.Text == "Touch").PerformClick();
      pump();
      Assert.Equal(1, sample.Touched);
      key(widgets[1].ValueControl, Keys.Control | Keys.T);
      Assert.Equal(2, sample.Touched);
      form.SaveAmendments();
      // Reloading from the new Sample table checks that every parsed value was saved.
      var reloaded = Sample.ObjectById(sample.Id);
      Assert.Equal((2.5m, TimeSpan.FromHours(7), true, "Ctrl+Shift+K", new DateTime(2027, 1, 6)), (reloaded.Real, reloaded.Time, reloaded.YesNo, reloaded.Shortcut, reloaded.Date));
    }
  
    [Fact]
    public void TickedPrivilegesOfTheCheckboxGroupBecomeUserPrivileges() {
      // Two privileges are added; the check list shows read at index 0 and write at index 1, which
      // the assertions below depend on.
      foreach (var name in new[] { "read", "write" }) {
        var privilege = Privilege.NewObject();
        privilege.Name = name;
        privilege.WriteToDatabase();
      }
      var user = Object.CurrentUser();
      byName<FormView>("user").Show(user);
      pump();
      var form = System.Windows.Forms.Application.OpenForms.OfType<ObjectForm>().Single();
      var group = (DevExpress.XtraEditors.CheckedListBoxControl)find(form, "Privileges").ValueControl;
      type(find(form, "FirstName"), "Anna");
      // Each tick or untick is written at once: a fresh load of the user shows the linked
      // privileges without the form being saved.
      group.SetItemChecked(1, true);
      pump();
      Assert.Equal(new[] { "write" }, Object.ObjectById<User>(user.Id).Privileges.Select(p => p.Privilege.Name));
      group.SetItemChecked(0, true);
      group.SetItemChecked(1, false);
      pump();
      Assert.Equal(new[] { "read" }, Object.ObjectById<User>(user.Id).Privileges.Select(p => p.Privilege.Name));
      // a second link to the ticked privilege goes with the tick too
      var twice = UserPrivilege.NewObject();
      (twice.User, twice.Privilege) = (user, byName<Privilege>("read"));
      twice.WriteToDatabase();
      group.SetItemChecked(0, false);
      pump();
      Assert.Empty(Object.ObjectById<User>(user.Id).Privileges);
      // an edit made with the privileges shown and ticked is kept and saved on Escape
      key(form, Keys.Escape);
      Assert.Equal("Anna", Object.ObjectById<User>(user.Id).FirstName);
      Assert.Equal(0, errors);
    }
  
    [Fact]
    public void InstantAndGuidOfTheModelsFormsAreParsedAndAWrongTextIsRefused() {
      // Forms of the model's own entities are opened; pump waits until the form for this object
      // exists instead of using a fixed pause.
      var execution = MigrationTaskExecution.NewObject();
      byName<FormView>("migration task execution").Show(execution);
      pump(() => System.Windows.Forms.Application.OpenForms.OfType<ObjectForm>().Any(f => f.CurrentObject == execution));
      var form = System.Windows.Forms.Application.OpenForms.OfType<ObjectForm>().Single(f => f.CurrentObject == execution);
      // Text with a date and a time is parsed into ExecutionStartedOn; soon is refused and the
      // earlier instant stays.
      type(find(form, "ExecutionStartedOn"), "2026-12-24 18:30");
      Assert.Equal(new DateTime(2026, 12, 24, 18, 30, 0), execution.ExecutionStartedOn);
      type(find(form, "ExecutionStartedOn"), "soon");
      Assert.Equal(new DateTime(2026, 12, 24, 18, 30, 0), execution.ExecutionStartedOn);
      var started = find(form, "ExecutionStartedOn");
      // Disposing the form disposes its widgets and their value controls too.
      form.Dispose();
      Assert.True(started.IsDisposed && started.ValueControl.IsDisposed);

      var entryPoint = UserEntryPoint.NewObject();
      byName<FormView>("entry point").Show(entryPoint);
      pump(() => System.Windows.Forms.Application.OpenForms.OfType<ObjectForm>().Any(f => f.CurrentObject == entryPoint));
      form = System.Windows.Forms.Application.OpenForms.OfType<ObjectForm>().Single(f => f.CurrentObject == entryPoint);
      var loid = Guid.NewGuid();
      // A Guid text is parsed into StartingObjectLoid; no guid is refused and the earlier value
      // stays.
      type(find(form, "StartingObjectLoid"), loid.ToString());
      Assert.Equal(loid, entryPoint.StartingObjectLoid);
      type(find(form, "StartingObjectLoid"), "no guid");
      Assert.Equal(loid, entryPoint.StartingObjectLoid);
      // Errors are counted only while the timer ticks, so pumping goes on until both refusals,
      // soon and no guid, have been counted.
      pump(() => errors >= 2);
      Assert.Equal(2, errors);
    }
  }
}
