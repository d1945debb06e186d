/*
 * Exercises file, image, e-mail, URL and phone widgets on the framework's own forms in a fresh
 * user database. Each test opens a real form, answers file dialogs with timers that type in a
 * path, and pumps messages until a condition holds or ten seconds pass. Outside effects are read
 * back from files in the test folder, and stored values straight from database rows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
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
using File = System.IO.File;
using static de.ixvivia.Charis.Tests.ObjectFormTests;

namespace de.ixvivia.Charis.Tests {
  /// <summary>
  /// Files and images, e-mail, URL and phone widgets on the forms of the framework's own objects, in a new user database.
  /// xdg-open is replaced on PATH by a script that records its argument; the TAPI stand-in records the dialled number.
  /// </summary>
  public class FilesTests : IDisposable {
    readonly string folder = Path.Combine(Path.GetTempPath(), "charis-files-" + Guid.NewGuid().ToString("N"));
    readonly string opened, dialled;
    readonly string path = Environment.GetEnvironmentVariable("PATH");

    public FilesTests() {
      Directory.CreateDirectory(folder);
      opened = Path.Combine(folder, "opened");
      dialled = Path.Combine(folder, "dialled");
      var xdgOpen = Path.Combine(folder, "xdg-open");
      // Each opening appends its argument as one line, so tests wait for a line count.
      File.WriteAllText(xdgOpen, $"#!/bin/sh\necho \"$1\" >> '{opened}'\n");
      // WaitForExit makes sure the script is executable before anything can run it.
      System.Diagnostics.Process.Start("chmod", "+x " + xdgOpen).WaitForExit();
      // Putting the folder first makes this script take the place of any other xdg-open; the colon
      // is the Unix PATH separator.
      Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
      Environment.SetEnvironmentVariable("CHARIS_TAPI_CALLS", dialled);
      StartTests.start(Path.Combine(folder, "user.db")).Show();
    }

    public void Dispose() {
      foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
        form.Dispose();
      // The original PATH and an unset call variable are restored for later tests.
      Environment.SetEnvironmentVariable("PATH", path);
      Environment.SetEnvironmentVariable("CHARIS_TAPI_CALLS", null);
      Directory.Delete(folder, true);
    }

    static void pump(Func<bool> done) {
      // Unlike a pump that returns silently, this one asserts done at the end, so a timeout fails
      // right here.
      for (var until = DateTime.Now.AddSeconds(10); DateTime.Now < until && !done();)
        System.Windows.Forms.Application.DoEvents();
      Assert.True(done());
    }

    static ObjectForm show(object obj) {
      // Takes the first form view whose entity's technical name equals the object's class name.
      var formView = FormView.AllObjects().First(f => f.Entity.TechnicalName == obj.GetType().Name);
      formView.Show(obj);
      ObjectForm objectForm = null;
      // Takes the last live form whose object is Equal to obj; equality is used, not reference
      // identity.
      pump(() => (objectForm = System.Windows.Forms.Application.OpenForms.OfType<ObjectForm>().LastOrDefault(f => !f.IsDisposed && Equals(f.CurrentObject, obj))) != null);
      return objectForm;
    }

    static T widget<T>(ObjectForm form, string name) where T : Widget {
      T result = null;
      // Widgets are matched by their label, the attribute name plus a colon, e.g. "Image:".
      pump(() => (result = all<T>(form).FirstOrDefault(w => w.LabelText == name + ":")) != null);
      return result;
    }

    // Gives the form the input focus as a click would; without a window manager Form.Activate does not.
    static void activate(Form form) {
      // xdotool puts X input focus on the form's window; the pump then waits until WinForms
      // reports it active.
      System.Diagnostics.Process.Start("xdotool", "windowfocus " + form.Handle).WaitForExit();
      pump(() => Form.ActiveForm == form);
    }

    // Answers the next file dialog with the given path.
    static void answerFileDialog(string fileName) {
      var timer = new Timer { Interval = 200 };
      timer.Tick += (s, e) => {
        // Matches the nested DialogForm of CommonDialog by its type name; LastOrDefault takes the
        // newest one.
        var dialog = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().FullName == "System.Windows.Forms.CommonDialog+DialogForm");
        if (dialog == null)
          return;
        // Disposed on the first tick that finds a dialog, so it answers exactly one.
        timer.Dispose();
        // The editable combo box is the file-name field; the two button captions cover both open
        // and save dialogs.
        all<ComboBox>(dialog).First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = fileName;
        all<Button>(dialog).First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
      };
      timer.Start();
    }

    static void clickLabel(Widget widget) {
      var label = all<DevExpress.XtraEditors.HyperlinkLabelControl>(widget).Single();
      typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(label, new object[] { EventArgs.Empty });
    }

    /// <summary>
    /// Reads the stored bytes by joining the entry point's Image to File.Id; the test expects null
    /// once the image is deleted.
    /// </summary>
    static object storedImage(UserEntryPoint entryPoint) =>
      Database.ExecuteScalar(DatabaseSettings.UserDatabase.ConnectionString(), "select f.[Content] from [UserEntryPoint] e join [File] f on f.[Id] = e.[Image] where e.[Id] = @p0", null, entryPoint.Id);

    /// <summary>
    /// Writes a solid-colour PNG of the given size into the test folder and returns its path.
    /// </summary>
    string png(string name, int width, int height, Color color) {
      var fileName = Path.Combine(folder, name);
      using (var bitmap = new Bitmap(width, height)) {
        using (var g = Graphics.FromImage(bitmap))
          g.Clear(color);
        bitmap.Save(fileName, ImageFormat.Png);
      }
      return fileName;
    }

    [Fact]
    public void ImageIsUploadedPreviewedShownSavedOutReplacedByDropAndDeleted() {
      var image = png("red.png", 40, 30, Color.Red);
      var entryPoint = UserEntryPoint.AllObjects().First();
      var form = show(entryPoint);
      var imageWidget = widget<ImageFileToolbarWidget>(form, "Image");
      ToolStripItem button(string caption) => all<ToolStrip>(imageWidget).SelectMany(s => s.Items.Cast<ToolStripItem>()).Single(i => i.Text == caption);
      var picture = all<DevExpress.XtraEditors.PictureEdit>(imageWidget).Single();

      // The answer is set up before Upload, which blocks inside the dialog.
      answerFileDialog(image);
      button("Upload").PerformClick();
      pump(() => picture.Image != null);
      Assert.Equal(new Size(40, 30), picture.Image.Size);
      form.SaveAmendments();
      Assert.Equal(File.ReadAllBytes(image), storedImage(entryPoint));
      // A File reads as its name, a space, "#" and its id.
      Assert.Equal("red.png #" + entryPoint.Image.Id, entryPoint.Image.ToString());

      // the file dialog leaves no window active here (no window manager); a user's click activates the form again
      activate(form);
      pump(() => button("Show").Enabled);
      button("Show").PerformClick();
      // Show passes a file path to xdg-open; that file's bytes must equal the image.
      pump(() => File.Exists(opened) && File.ReadAllLines(opened).Length == 1);
      Assert.Equal(File.ReadAllBytes(image), File.ReadAllBytes(File.ReadAllText(opened).Trim()));

      var savedOut = Path.Combine(folder, "saved", "copy.png");
      Directory.CreateDirectory(Path.GetDirectoryName(savedOut));
      answerFileDialog(savedOut);
      button("Download").PerformClick();
      pump(() => File.Exists(savedOut));
      Assert.Equal(File.ReadAllBytes(image), File.ReadAllBytes(savedOut));

      var blue = png("blue.png", 20, 10, Color.Blue);
      // A drop is simulated by calling OnDragDrop on the PictureBox inside the PictureEdit, with a
      // FileDrop data object.
      var dropped = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { blue }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);
      typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(all<PictureBox>(picture).Single(), new object[] { dropped });
      // Width 20 shows the blue 20×10 image has replaced the red 40×30 one.
      pump(() => picture.Image.Width == 20);
      form.SaveAmendments();
      Assert.Equal(File.ReadAllBytes(blue), storedImage(entryPoint));

      button("Delete").PerformClick();
      pump(() => picture.Image == null);
      form.SaveAmendments();
      Assert.Null(storedImage(entryPoint));
    }

    [Fact]
    public void FileIsAttachedThroughItsButtonAndItsOwnTextLoadsNothingAgain() {
      var notes = Path.Combine(folder, "notes.txt");
      File.WriteAllText(notes, "some notes");
      var viewBehavior = ViewBehavior.NewObject();
      viewBehavior.WriteToDatabase(true);
      // The view behaviour's Image attribute is edited by a FileWidget with a single button.
      var fileWidget = widget<FileWidget>(show(viewBehavior), "Image");

      answerFileDialog(notes);
      all<Button>(fileWidget).Single().PerformClick();
      // The attached file reaches the object's property without a save.
      pump(() => viewBehavior.Image != null);
      var file = viewBehavior.Image;
      Assert.Equal(File.ReadAllBytes(notes), file.Content);
      Assert.Equal("notes.txt #" + file.Id, fileWidget.StringValue);

      // Writing the widget's displayed text back keeps the same File instance and adds no second
      // File row.
      fileWidget.WriteFrontendValueToObject();
      Assert.Same(file, viewBehavior.Image);
      Assert.Equal(1, count("File"));
    }

    static int count(string table) => Database.FetchAllRows(DatabaseSettings.UserDatabase.ConnectionString(), "select * from [" + table + "]").Count;

    [Fact]
    public void MailAddressUrlAndPhoneNumberAreOpenedAndDialled() {
      // The widget classes of three User attributes are changed in the database before the form
      // opens, so it builds e-mail, phone and URL widgets.
      foreach (var (attribute, widgetClass) in new[] { ("FirstName", "EmailAddress"), ("LastName", "PhoneNumber"), ("Comment", "Url") })
        Database.Execute(DatabaseSettings.UserDatabase.ConnectionString(),
          "update [FormViewWidget] set [WidgetClass] = @p0 where [Attribute] = (select a.[Id] from [Attribute] a join [Entity] e on e.[Id] = a.[Entity] where e.[TechnicalName] = 'User' and a.[TechnicalName] = @p1)",
          null, "de.ixvivia.Charis.Widgets." + widgetClass + "Widget", attribute);
      var user = Objects.Abstract.Object.CurrentUser();
      user.FirstName = "info@company.example";
      user.LastName = "+49 30 1234567";
      user.Comment = "127.0.0.1/start?x=1";
      user.WriteToDatabase(true);
      var form = show(user);

      clickLabel(widget<EmailAddressWidget>(form, "FirstName"));
      clickLabel(widget<PhoneNumberWidget>(form, "LastName"));
      var url = widget<UrlWidget>(form, "Comment");
      url.StringValue = "file:///etc/passwd";
      clickLabel(url);
      url.StringValue = user.Comment;
      clickLabel(url);
      pump(() => File.Exists(opened) && File.ReadAllLines(opened).Length == 2);

      // two xdg-open processes: either may write first
      Assert.Equal(new[] { "http://127.0.0.1/start?x=1", "mailto:info@company.example" }, File.ReadAllLines(opened).OrderBy(x => x));
      // The dialled record holds the number, a tab and Product.Identification.
      Assert.Equal("+49 30 1234567\t" + Product.Identification, File.ReadAllText(dialled).TrimEnd('\n'));
    }
  }
}
