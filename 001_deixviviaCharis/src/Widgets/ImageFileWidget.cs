/*
 * Holds an image file attribute and shows it in a picture editor whose context menu offers
 * activate, paste and delete. The file dialog, drag and drop, paste and delete each set the
 * private path text, mark the widget dirty and call CommitChange. WriteFrontendValueToObject then
 * turns that text into the attribute's file value, and UpdateStringValue reloads the picture and
 * text from the stored file. A drop can bring a file list, virtual file contents, a selected
 * Outlook mail or plain text. UI updates requested off the main form's thread are queued back onto
 * it with BeginInvoke.
 */
namespace de.ixvivia.Charis.Widgets;

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using DevExpress.XtraEditors;

using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Factories;
using de.ixvivia.Charis.Tools;

using Microsoft.Office.Interop.Outlook;

using Application = Microsoft.Office.Interop.Outlook.Application;
using Object = de.ixvivia.Charis.Objects.Objects.Object;
using OlSaveAsType = Microsoft.Office.Interop.Outlook.OlSaveAsType;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;
using DataFormats = System.Windows.Forms.DataFormats;
using DragDropEffects = System.Windows.Forms.DragDropEffects;
using DragEventArgs = System.Windows.Forms.DragEventArgs;
using Keys = System.Windows.Forms.Keys;
using MethodInvoker = System.Windows.Forms.MethodInvoker;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using File = System.IO.File;
public class ImageFileWidget : FileWidgetBase
{
    private PictureEdit pictureBox = null!;
    private ToolStripMenuItem activateMenuItem = null!;
    private ToolStripMenuItem pasteMenuItem = null!;
    private ToolStripMenuItem deleteMenuItem = null!;
    /// <summary>
    /// Path text being edited; input handlers set it to a source path, UpdateStringValue sets it to
    /// the stored file's text, and WriteFrontendValueToObject and the label read it.
    /// </summary>
    private string? stringValue;

    /// <summary>
    /// Frees the shown image and detaches the handlers wired in Configure and createPictureBox; the
    /// null checks cover disposal before Configure has run.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        pictureBox?.Image?.Dispose();
        if (pictureBox != null)
        {
            pictureBox.DoubleClick -= pictureBoxDoubleClick;
            pictureBox.DragDrop -= pictureBoxDragDrop;
            pictureBox.DragEnter -= pictureBoxDragEnter;
        }

        if (pasteMenuItem != null)
        {
            pasteMenuItem.Click -= pasteToolStripMenuItemClick;
        }

        if (deleteMenuItem != null)
        {
            deleteMenuItem.Click -= deleteToolStripMenuItemClick;
        }

        base.Dispose(disposing);
    }

    // Configuration
    // -------------

    public override void Configure(object model, bool preview)
    {
        base.Configure(model, preview);

        // Model sizes win; the GuiDefaults image sizes apply only when there is no model or no
        // size.
        var width = Model?.Width ?? GuiDefaults.ImageFileWidth;
        var height = Model?.Height ?? GuiDefaults.ImageFileHeight;

        pictureBox = createPictureBox(width, height);
        pictureBox.DoubleClick += pictureBoxDoubleClick;
        ValueControl = pictureBox;

        // Records the widget's size, once the picture editor is in place, as its minimum.
        MinWidth = Width;
        MinHeight = Height;
    }

    // Operating mode
    // --------------

    public override void SetDisabled()
    {
        base.SetDisabled();
        // A disabled widget holds no value.
        WidgetValue = null;
    }

    public override void SetEditable()
    {
        base.SetEditable();
        // Paste and delete follow the new read-only state.
        updateContextMenu();
    }

    public override void SetReadOnly()
    {
        base.SetReadOnly();
        updateContextMenu();
    }

    // Field value
    // -----------

    public override void WriteFrontendValueToObject()
    {
        // Dirty is cleared first, so every early return below still counts as handled.
        Dirty = false;

        if (AttributeValue == null)
        {
            return;
        }

        if (ReadOnly)
        {
            return;
        }

        // Blank text means the file was removed: the stored value is cleared and the display
        // refreshed.
        if (string.IsNullOrWhiteSpace(stringValue))
        {
            AttributeValue._Value = null;
            UpdateStringValue();
            UpdateLastUpdated();
            return;
        }

        // Text that still ends with the stored file's technical ID is treated as unchanged, so
        // committing the text shown for the loaded file does not assign it again.
        if (AttributeValue._Value != null && stringValue.EndsWith(AttributeValue._Value!.v_Id.ToTechnicalString()))
        {
            return;
        }

        // Any other text is handed to the attribute as a local path, and the display is rebuilt
        // from the new value.
        AttributeValue.ValueAsFilePath = stringValue;
        UpdateStringValue();
        UpdateLastUpdated();
    }

    // File field handling
    // -------------------

    protected override void UploadFile()
    {
        if (Disposing)
        {
            return;
        }

        var dialog = new OpenFileDialog();

        if (dialog.ShowDialog() != DialogResult.OK)
        {
            return;
        }

        // The chosen path is only recorded here; CommitChange carries it on.
        stringValue = dialog.FileName;
        Dirty = true;
        CommitChange();
    }

    protected void DownloadFile()
    {
        if (Disposing)
        {
            return;
        }

        // Only a File value can be saved; an empty widget does nothing.
        if (WidgetValue is not Objects.Objects.File file)
        {
            return;
        }

        var fileDialog = new SaveFileDialog { FileName = file.Name + file.Extension };
        if (fileDialog.ShowDialog() != DialogResult.OK)
        {
            return;
        }

        var downloadLocation = fileDialog.FileName;
        var cachedLocation = file.GetLocalCopyAsync(ObjectForm);

        // File.Move throws when the target exists, so a file the user chose to overwrite is
        // deleted first.
        if (File.Exists(downloadLocation))
        {
            File.Delete(downloadLocation);
        }

        // The local copy is moved, not copied, so it no longer sits at its cached path afterwards.
        File.Move(cachedLocation, downloadLocation);
    }

    protected override void DeleteFile()
    {
        if (Disposing)
        {
            return;
        }

        // Null text is the blank case that WriteFrontendValueToObject turns into a cleared
        // attribute.
        stringValue = null;
        Dirty = true;
        CommitChange();
    }

    protected override void UpdateStringValue()
    {
        if (MainFormInvokeRequired)
        {
            Serilog.Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
            MainForm.BeginInvoke(new MethodInvoker(UpdateStringValue));
            return;
        }

        var file = WidgetValue as Objects.Objects.File;

        // The old image is disposed before it is replaced, so its GDI resources are freed now
        // rather than at finalization.
        pictureBox.Image?.Dispose();
        pictureBox.Image = file?.GetImage(true);
        // The text now mirrors the stored file, which is what the ID check in
        // WriteFrontendValueToObject compares against.
        stringValue = file?.ToString();

        updateLabel();
        UpdateLastUpdated();
    }

    public override void UpdateState()
    {
        base.UpdateState();

        updateLabel();
        updateContextMenu();
    }

    // GUI generation
    // --------------

    private PictureEdit createPictureBox(int width, int height)
    {
        var contextMenu = new ContextMenuStrip();
        activateMenuItem = GuiFactory.CreateMenuItem(contextMenu, "Aktivieren", Keys.LButton | Keys.MButton | Keys.Back | Keys.Control);
        pasteMenuItem = GuiFactory.CreateMenuItem(contextMenu, "Einfügen", Keys.V | Keys.Control);
        deleteMenuItem = GuiFactory.CreateMenuItem(contextMenu, "Löschen", Keys.Delete);

        var picture = GuiFactory.CreatePictureBox(contextMenu);
        picture.Size = new Size(width, height);
        picture.DragDrop += pictureBoxDragDrop;
        picture.DragEnter += pictureBoxDragEnter;
        activateMenuItem.Click += pictureBoxDoubleClick;
        pasteMenuItem.Click += pasteToolStripMenuItemClick;
        deleteMenuItem.Click += deleteToolStripMenuItemClick;
        return picture;
    }

    // Event handling
    // --------------

    private void pictureBoxDoubleClick(object? sender, EventArgs? e)
    {
        // A missing file, or a file with no ID yet, opens the upload dialog; only a file with an
        // ID is activated.
        if (WidgetValue is not Objects.Objects.File file || !file.Id.HasValue)
        {
            UploadFile();
            return;
        }

        Activate();
    }

    // Drag and Drop
    // -------------

    private void pictureBoxDragEnter(object sender, DragEventArgs e)
    {
        if (Disposing)
        {
            return;
        }

        if (ReadOnly)
        {
            return;
        }

        // Copy is the only effect offered, and read-only or disposing widgets don't set one.
        e.Effect = DragDropEffects.Copy;
    }

    private void pictureBoxDragDrop(object sender, DragEventArgs e)
    {
        if (Disposing)
        {
            return;
        }

        if (ReadOnly)
        {
            return;
        }

        // For a file list, only the first dropped path is used.
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            if (e.Data.GetData(DataFormats.FileDrop) is not string[] dropData || dropData.Length == 0)
            {
                return;
            }

            stringValue = dropData[0];
            Dirty = true;
            CommitChange();
            return;
        }

        // Virtual file contents carry their name in a FileGroupDescriptorW block, read here as
        // UTF-16 text. Null and \x01 characters are stripped, and Path.GetFileName keeps only the
        // last path part.
        if (e.Data.GetDataPresent("FileContents"))
        {
            var fileDescriptor = new
                StreamReader((MemoryStream) e.Data.GetData("FileGroupDescriptorW"),
                    Encoding.Unicode).ReadToEnd();

            fileDescriptor = fileDescriptor.Replace("\0", "");
            fileDescriptor = fileDescriptor.Replace("\x01", "");
            fileDescriptor = Path.GetFileName(fileDescriptor);

            // Names that are empty or made only of dots and spaces are rejected; for example, ".."
            // trims to nothing.
            if (string.IsNullOrWhiteSpace(fileDescriptor) || fileDescriptor.Trim('.', ' ').Length == 0)
            {
                return;
            }

            var memoryStream = (MemoryStream?) e.Data.GetData("FileContents");
            if (memoryStream != null)
            {
                // The bare name is created relative to the process's current directory, and that
                // relative name becomes the value.
                var fileStream = File.Create(fileDescriptor);
                memoryStream.WriteTo(fileStream);
                fileStream.Close();

                stringValue = fileDescriptor;
                Dirty = true;
                CommitChange();
            }
            else
            {
                // With no contents stream, the data comes from the Outlook selection: the COM
                // object created from the class ID is cast to the Outlook Application type.
                var outlookApplication =
                    (Application) Activator.CreateInstance(
                        Marshal.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));

                // Exactly one selected item is required, and Outlook collections are 1-based,
                // hence Selection[1].
                if (outlookApplication.ActiveExplorer().Selection.Count != 1)
                {
                    return;
                }

                var item = outlookApplication.ActiveExplorer().Selection[1];

                if (item is not MailItem)
                {
                    return;
                }

                var mailItem = item as MailItem;

                // The mail is saved in MSG format to a fresh temp file, whose path becomes the
                // value.
                fileDescriptor = PathExtension.GetTempFileName(".msg");

                mailItem!.SaveAs(fileDescriptor, OlSaveAsType.olMSG);

                stringValue = fileDescriptor;
                Dirty = true;
                CommitChange();
            }

            return;
        }

        // Plain text is taken as the new path text.
        if (e.Data.GetDataPresent(DataFormats.Text))
        {
            stringValue = e.Data.GetData(DataFormats.Text).ToString();
            Dirty = true;
            CommitChange();
        }
    }

    private void pasteToolStripMenuItemClick(object? sender, EventArgs? e)
    {
        if (Disposing)
        {
            return;
        }

        // When the clipboard holds several formats, text wins over a file list, and a file list
        // wins over an image.
        if (Clipboard.ContainsText())
        {
            stringValue = Clipboard.GetText();
            Dirty = true;
            CommitChange();
            return;
        }

        if (Clipboard.ContainsFileDropList())
        {
            var dropList = Clipboard.GetFileDropList();

            if (dropList.Count == 0)
            {
                return;
            }

            stringValue = dropList[0];
            Dirty = true;
            CommitChange();
            return;
        }

        if (Clipboard.ContainsImage())
        {
            // An image is written as a BMP to a temp path, after deleting any file already there,
            // and that path becomes the value.
            var fileName = PathExtension.GetTempFileName(".bmp");
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            // using disposes the bitmap after saving; a null image leaves the value unchanged.
            using var bitMap = Clipboard.GetImage();

            if (bitMap == null)
            {
                return;
            }

            bitMap.Save(fileName, ImageFormat.Bmp);
            stringValue = fileName;
            Dirty = true;
            CommitChange();
        }
    }

    private void deleteToolStripMenuItemClick(object? sender, EventArgs? e)
    {
        DeleteFile();
    }

    // Helper methods
    // --------------

    private void updateContextMenu()
    {
        // Paste and delete are off in read-only mode, while activate stays available.
        pasteMenuItem.Enabled = !ReadOnly;
        deleteMenuItem.Enabled = !ReadOnly;
    }

    private void updateLabel()
    {
        if (MainFormInvokeRequired)
        {
            Serilog.Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
            MainForm.BeginInvoke(new MethodInvoker(updateLabel));
            return;
        }

        // The label acts as a link only while there is path text.
        LabelAsLink = !String.IsNullOrWhiteSpace(stringValue);
    }
}
