/*
 * Drives forms and behaviours end to end against a fresh user database in a temporary folder.
 * Tests define entities, form views and behaviours at runtime and open forms through
 * FormView.Show. They press buttons by invoking Control.OnClick and then reload objects with
 * ObjectById to check what was stored. Modal dialogs are answered by WinForms timers set up
 * through whenShown, which tick inside the dialog's own message loop. The classes at the top
 * supply the properties and methods that the behaviours reach by their technical names.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Controls;
using de.ixvivia.Charis.Forms;
using de.ixvivia.Charis.Interfaces;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Objects.Objects;
using Xunit;

// the generated classes of a user database named "charisbehaviours" (Entity.CodeType looks for <database>.Objects.Objects.<entity>)
namespace charisbehaviours.Objects.Objects {
  /// <summary>
  /// Stored through Get/Set. Ship_PrepareParameter runs before the parameter dialog opens, and Ship
  /// runs after OK, as the tests show.
  /// </summary>
  public class Shipment : Object<Shipment> {
    public string Destination { get => Get<string>(); set => Set(value); }
    public string Carrier { get => Get<string>(); set => Set(value); }
    /// <summary>
    /// Static and never reset here. The test expects 0 after Ship, meaning the assignments inside
    /// Ship raise no Amended event.
    /// </summary>
    public static int AmendedDuringShip;

    public bool Ship_PrepareParameter(IObjectAdministration admin, ShipmentParameter parameter) {
      // Throwing here is expected to cancel the behaviour and put this message in a message box
      // (see the "nowhere" case).
      if (Destination == "nowhere")
        throw new Exception("nothing goes nowhere");
      // The dialog's text box shows this value when it opens.
      parameter.Carrier = "post";
      return true;
    }

    public void Ship(IObjectAdministration admin, ShipmentParameter parameter) {
      // The handler is attached only while the body runs and is removed in finally, even if a
      // setter throws.
      Amended += count;
      try {
        Carrier = parameter.Carrier;
        Destination = Destination?.ToUpperInvariant();
      } finally {
        Amended -= count;
      }
    }

    static void count(object sender, EventArgs e) => AmendedDuringShip++;

    /// <summary>
    /// Serves as an enabling condition; it is true once Destination is set.
    /// </summary>
    public bool? HasDestination => Destination != null;

    public void Shout(IObjectAdministration admin) => Destination += "!";

    /// <summary>
    /// Always throws, so the tests can see how a failing behaviour is reported.
    /// </summary>
    public void Fail(IObjectAdministration admin) => throw new InvalidOperationException("cannot fail " + Destination);
  }

  public class Parcel : Object<Parcel> {
    public Shipment Shipment { get => Get<Shipment>(); set => Set(value); }
  }

  public class ShipmentParameter : Object<ShipmentParameter> {
    public string Carrier { get => Get<string>(); set => Set(value); }
  }

  /// <summary>
  /// Named by its full class name as a MigrationTask's ClassName; the static counter shows how
  /// often Run was called.
  /// </summary>
  public class CountingMigration {
    public static int Runs;
    public void Run() => Runs++;
  }
}

namespace de.ixvivia.Charis.Tests {
  using charisbehaviours.Objects.Objects;
  using static ObjectFormTests;

  public class BehaviourTests : IDisposable {
    /// <summary>
    /// A new GUID per test instance keeps each test's database apart.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The timers created by whenShown, disposed in Dispose so none ticks after the test.
    /// </summary>
    readonly System.Collections.Generic.List<Timer> timers = new System.Collections.Generic.List<Timer>();

    public BehaviourTests() {
      Directory.CreateDirectory(folder);
      // The database file name has to match the namespace of the classes above.
      StartTests.start(Path.Combine(folder, "charisbehaviours.db"));
    }

    public void Dispose() {
      timers.ForEach(x => x.Dispose());
      // ToList copies OpenForms first, because disposing forms changes that collection; each form
      // is unregistered before it is disposed.
      foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList()) {
        Interfaces.Factories.ObjectAdministration.UnregisterForm(form);
        form.Dispose();
      }
      Directory.Delete(folder, true);
    }

    /// <summary>
    /// Writes the entity first, then adds one string attribute per name, which is also its
    /// technical name, and finishes with AssureUsable. Callers then rely on entity.FormViews
    /// holding a form view.
    /// </summary>
    static Entity entity(string name, params string[] attributes) {
      var entity = Entity.NewObject();
      entity.TechnicalName = entity.Name = name;
      entity.WriteToDatabase();
      foreach (var attribute in attributes)
        entity.CreateStringAttribute(attribute, attribute, false);
      entity.AssureUsable();
      return entity;
    }

    /// <summary>
    /// TechnicalName is the method to run. With a parameter entity, that entity's first form view
    /// becomes the dialog, and RunCodeForInitParameter makes the prepare method run. A ViewBehavior
    /// then places the behaviour on the entity's first form view, with an optional confirmation
    /// question.
    /// </summary>
    static ViewBehavior behaviour(Entity entity, string method, Entity parameter = null, string question = null) {
      var behavior = Behavior.NewObject();
      behavior.Entity = entity;
      behavior.Name = behavior.TechnicalName = method;
      behavior.ParameterEntity = parameter;
      behavior.ParameterFormView = parameter?.FormViews.First();
      behavior.RunCodeForInitParameter = parameter != null;
      behavior.WriteToDatabase();
      var viewBehavior = ViewBehavior.NewObject();
      viewBehavior.Behavior = behavior;
      viewBehavior.FormView = entity.FormViews.First();
      viewBehavior.ConfirmationQuestion = question;
      viewBehavior.WriteToDatabase();
      return viewBehavior;
    }

    /// <summary>
    /// DoEvents lets the form finish showing. Single needs exactly one visible ObjectForm whose
    /// CurrentObject is this very instance.
    /// </summary>
    static ObjectForm show(FormView formView, object obj) {
      formView.Show(obj);
      System.Windows.Forms.Application.DoEvents();
      return System.Windows.Forms.Application.OpenForms.OfType<ObjectForm>().Single(f => f.Visible && f.CurrentObject == obj);
    }

    /// <summary>
    /// At most 200 rounds of 20 ms, about 4 s. A timeout returns silently and leaves the failure to
    /// the next assertion.
    /// </summary>
    static void pump(Func<bool> done) {
      for (var i = 0; i < 200 && !done(); i++) {
        System.Windows.Forms.Application.DoEvents();
        System.Threading.Thread.Sleep(20);
      }
    }

    /// <summary>
    /// OnClick is protected, so it is called by reflection; any exception from a Click handler
    /// comes back wrapped in TargetInvocationException.
    /// </summary>
    static void click(Control button) => typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { EventArgs.Empty });

    /// <summary>
    /// Searches child controls recursively by Name; exactly one BehaviorButton must match.
    /// </summary>
    static BehaviorButton button(ObjectForm form, string name) => form.Controls.Find(name, true).OfType<BehaviorButton>().Single();

    /// <summary>
    /// Runs action on the first open form of type T as soon as one shows (inside the modal loop of a dialog).
    /// </summary>
    void whenShown<T>(Action<T> action) where T : Form {
      // A WinForms timer ticks on the UI thread, so it also fires inside ShowDialog's nested loop.
      // It must be started before the click that opens the dialog, because that click blocks until
      // the dialog closes. Stopping before action makes it run once.
      var timer = new Timer { Interval = 100 };
      timers.Add(timer);
      timer.Tick += (s, e) => {
        var form = System.Windows.Forms.Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && f.Modal);
        if (form == null)
          return;
        timer.Stop();
        action(form);
      };
      timer.Start();
    }

    [Fact]
    public void MigrationTaskRunsFromItsFormView() {
      CountingMigration.Runs = 0;
      var task = MigrationTask.NewObject();
      task.Name = "count";
      task.ClassName = typeof(CountingMigration).FullName;
      task.WriteToDatabase();
      // The framework's own MigrationTask entity has a single form view, whose Run button runs the
      // class named by ClassName.
      var formView = Entity.AllObjects().Single(x => x.TechnicalName == nameof(MigrationTask)).FormViews.Single();

      click(button(show(formView, task), "Run"));

      Assert.Equal(1, CountingMigration.Runs);
    }

    [Fact]
    public void BehaviourAsksForItsParameterAndRunsInBatchMode() {
      var shipments = entity(nameof(Shipment), nameof(Shipment.Destination), nameof(Shipment.Carrier));
      behaviour(shipments, nameof(Shipment.Ship), entity(nameof(ShipmentParameter), nameof(ShipmentParameter.Carrier)));
      var shipment = Shipment.NewObject();
      shipment.Destination = "harbour";
      shipment.WriteToDatabase();
      string prepared = null;
      whenShown<ObjectForm>(dialog => {
        // Read before any edit, this text shows what Ship_PrepareParameter filled in.
        var text = all<DevExpress.XtraEditors.TextEdit>(dialog).Single();
        prepared = text.Text;
        var ok = all<DevExpress.XtraEditors.SimpleButton>(dialog).First(b => b.Text == "OK");
        // Moving ActiveControl to the editor and then to OK mimics typing and leaving the field,
        // so the new value is taken over before OK is pressed.
        dialog.ActiveControl = text;
        text.EditValue = "ship";
        dialog.ActiveControl = ok;
        ok.PerformClick();
      });

      click(button(show(shipments.FormViews.Single(), shipment), nameof(Shipment.Ship)));

      Assert.Equal("post", prepared);
      // Reloaded so the check covers stored values, not the in-memory instance.
      shipment = Shipment.ObjectById(shipment.Id);
      Assert.Equal("ship", shipment.Carrier);
      Assert.Equal("HARBOUR", shipment.Destination);
      Assert.Equal(0, Shipment.AmendedDuringShip);
      // The parameter object is never written to the database.
      Assert.Empty(ShipmentParameter.AllObjects());

      // a cancelled dialog runs nothing
      whenShown<ObjectForm>(dialog => all<DevExpress.XtraEditors.SimpleButton>(dialog).First(b => b.DialogResult == DialogResult.Cancel).PerformClick());
      click(button(show(shipments.FormViews.Single(), shipment), nameof(Shipment.Ship)));
      // Carrier still holds "ship" from the first run, so the cancelled run changed nothing.
      Assert.Equal("ship", Shipment.ObjectById(shipment.Id).Carrier);
      Assert.Empty(ShipmentParameter.AllObjects());

      // a failing preparation cancels the behaviour and shows its message
      shipment.Destination = "nowhere";
      shipment.WriteToDatabase();
      string message = null;
      // Any modal Form is accepted. The text comes from the non-public field msgbox_text, or null
      // if there is no such field, and Close ends the modal loop.
      whenShown<Form>(box => { message = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(box) as string; box.Close(); });
      click(button(show(shipments.FormViews.Single(), shipment), nameof(Shipment.Ship)));
      Assert.Equal("nothing goes nowhere", message);
      // Destination keeps "nowhere", so Ship's uppercasing never happened.
      Assert.Equal("nowhere", Shipment.ObjectById(shipment.Id).Destination);
    }

    [Fact]
    public void ConfirmedFailingBehaviourShowsTheExceptionForm() {
      var shipments = entity(nameof(Shipment), nameof(Shipment.Destination));
      behaviour(shipments, nameof(Shipment.Fail), question: "really fail?");
      var shipment = Shipment.NewObject();
      shipment.Destination = "home";
      shipment.WriteToDatabase();
      var fail = button(show(shipments.FormViews.Single(), shipment), nameof(Shipment.Fail));
      string title = null, error = null;
      // The confirmation box carries the behaviour's name as its title; setting DialogResult
      // closes it.
      whenShown<Form>(box => { title = box.Text; box.DialogResult = DialogResult.No; });
      click(fail);
      Assert.Equal(nameof(Shipment.Fail), title);

      // The ExceptionForm timer is started from inside the confirmation box's tick, after Yes is
      // chosen.
      whenShown<Form>(box => {
        box.DialogResult = DialogResult.Yes;
        whenShown<ExceptionForm>(form => {
          // Ordered from the top, the form lists the inner InvalidOperationException first and the
          // wrapping TargetInvocationException after it, with the type in words, e.g. "Invalid
          // operation".
          error = string.Join("|", form.Controls.OfType<ExceptionControl>().OrderBy(c => c.Top).Select(c => c.ExceptionType + ": " + c.ExceptionMessage));
          form.Close();
        });
      });
      // the message loop hands an exception of a click to Application.ThreadException
      var e = Assert.ThrowsAny<Exception>(() => click(fail));
      // The reflective click adds one TargetInvocationException of its own. Its InnerException is
      // what the message loop would have passed on, and handing it to OnThreadException opens the
      // ExceptionForm.
      System.Windows.Forms.Application.OnThreadException(e.InnerException);
      Assert.Equal("Invalid operation: cannot fail home|Target invocation: Exception has been thrown by the target of an invocation.", error);
    }

    [Fact]
    public void EmbeddedFormViewEditsTheObjectOfItsForm() {
      var shipments = entity(nameof(Shipment), nameof(Shipment.Destination));
      var outer = FormView.NewObject();
      outer.Entity = shipments;
      outer.Name = "shipment with address";
      outer.WriteToDatabase();
      var embedded = FormViewWidget.NewObject();
      embedded.FormView = outer;
      embedded.Name = "address";
      // The widget type is looked up by its technical name; the widget shows the entity's first
      // form view inside outer.
      embedded.WidgetType = WidgetType.AllObjects().Single(x => x.TechnicalName == "EmbeddedFormView");
      embedded.EmbeddedFormView = shipments.FormViews.First();
      embedded.WriteToDatabase();
      var shout = behaviour(shipments, nameof(Shipment.Shout));
      // The behaviour moves from the form view onto that form view's single widget, so it appears
      // as an editor button of the widget.
      shout.FormView = null;
      shout.FormViewWidget = shipments.FormViews.First().Widgets.Single();
      shout.WriteToDatabase();
      var shipment = Shipment.NewObject();
      shipment.Destination = "home";
      shipment.WriteToDatabase();

      var form = show(outer, shipment);
      var widget = all<Widgets.EmbeddedFormViewWidget>(form).Single();
      var text = all<DevExpress.XtraEditors.TextEdit>(widget).Single();
      Assert.Equal("home", text.Text);
      form.ActiveControl = text;
      text.EditValue = "away";
      // the widget's behaviour button saves the edit, then runs on the embedded object
      all<Button>(widget).Single(b => b.Tag is DevExpress.XtraEditors.Controls.EditorButton).PerformClick();

      Assert.Equal("away!", Shipment.ObjectById(shipment.Id).Destination);
    }

    [Fact]
    public void EmbeddedFormViewSavesItsReferencedObjectAndFollowsTheReference() {
      var shipments = entity(nameof(Shipment), nameof(Shipment.Destination));
      var parcels = entity(nameof(Parcel));
      var embedded = FormViewWidget.NewObject();
      // Parcel gets a reference-by-id attribute to Shipment. AssureUsable then provides parcels'
      // form view, whose only widget is the look-up for this reference.
      embedded.Attribute = parcels.CreateReferenceByIdAttribute(nameof(Parcel.Shipment), nameof(Parcel.Shipment), shipments);
      parcels.AssureUsable();
      var lookUp = parcels.FormViews.Single().Widgets.Single();
      // The look-up takes the attribute's type, and the embedded widget is placed on the same form
      // view, so both work on the parcel's Shipment.
      lookUp.AttributeType = embedded.Attribute.AttributeType;
      lookUp.WriteToDatabase();
      embedded.FormView = lookUp.FormView;
      embedded.WidgetType = WidgetType.AllObjects().Single(x => x.TechnicalName == "EmbeddedFormView");
      embedded.EmbeddedFormView = shipments.FormViews.First();
      embedded.WriteToDatabase();
      var beta = Shipment.NewObject();
      beta.Destination = "beta";
      beta.WriteToDatabase();
      var gamma = Shipment.NewObject();
      gamma.Destination = "gamma";
      gamma.WriteToDatabase();
      var parcel = Parcel.NewObject();
      parcel.Shipment = beta;
      parcel.WriteToDatabase();

      var form = show(embedded.FormView, parcel);
      var text = all<DevExpress.XtraEditors.TextEdit>(all<Widgets.EmbeddedFormViewWidget>(form).Single()).Single();
      form.ActiveControl = text;
      text.EditValue = "beta two";
      // Saving the parcel's form also stores the edited embedded shipment.
      form.SaveAmendments();
      Assert.Equal("beta two", Shipment.ObjectById(beta.Id).Destination);

      // choosing another shipment showed an "Invalid cast" error window (closed here, so the test cannot hang)
      whenShown<ExceptionForm>(f => f.Close());
      var combo = all<DevExpress.XtraEditors.LookUpEdit>(form).Single();
      // Waits until the look-up's list holds both shipments before choosing one.
      pump(() => (combo.Properties.DataSource as System.Collections.IList)?.Count == 2);
      // Opening the popup, setting gamma's id and closing it mimics a choice from the list; the
      // embedded editor then follows to gamma.
      combo.ShowPopup();
      combo.EditValue = gamma.Id;
      combo.ClosePopup();
      pump(() => text.Text == "gamma");
      Assert.Equal("gamma", text.Text);

      // a refresh of the dynamic references follows the reference to none and back to a shipment
      var widget = all<Widgets.EmbeddedFormViewWidget>(form).Single();
      parcel.Shipment = null;
      // With no shipment the widget's Value becomes null; setting beta again brings back beta's
      // stored text.
      widget.RefreshDynamicReferences();
      Assert.Null(widget.Value);
      parcel.Shipment = beta;
      widget.RefreshDynamicReferences();
      Assert.Equal("beta two", text.Text);
    }

    [Fact]
    public void BehaviourRunsOnlyWhileItsEnablingConditionHolds() {
      var shipments = entity(nameof(Shipment), nameof(Shipment.Destination));
      var shout = behaviour(shipments, nameof(Shipment.Shout));
      // The condition is an attribute named after the nullable bool property HasDestination; while
      // it yields false the button is disabled.
      var condition = Objects.Objects.Attribute.NewObject();
      condition.Entity = shipments;
      condition.Name = condition.TechnicalName = nameof(Shipment.HasDestination);
      condition.WriteToDatabase();
      shout.EnablingCondition = condition;
      shout.WriteToDatabase();
      var shipment = Shipment.NewObject();
      shipment.WriteToDatabase();

      var form = show(shipments.FormViews.Single(), shipment);
      Assert.False(button(form, nameof(Shipment.Shout)).Enabled);
      // Calling ExecuteBehavior directly, past the disabled button, also runs nothing: Destination
      // stays null.
      form.ExecuteBehavior(shout);
      Assert.Null(Shipment.ObjectById(shipment.Id).Destination);

      shipment.Destination = "home";
      shipment.WriteToDatabase();
      // The form view is shown again after saving, so the button reads the condition with a
      // destination set.
      click(button(show(shipments.FormViews.Single(), shipment), nameof(Shipment.Shout)));
      Assert.Equal("home!", Shipment.ObjectById(shipment.Id).Destination);
    }
  }
}
