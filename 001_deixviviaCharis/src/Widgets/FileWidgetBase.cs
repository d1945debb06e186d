/*
 * Text-box widget for a file-valued attribute: it keeps the FileValue found under "v_" plus
 * AttributeName on CurrentObject, shows that file as text, and lets the user pick a local file
 * through an ellipsis button. The AttributeValue setter moves Amended/Deleted handlers, so a
 * changed or deleted file triggers AssureUpToDate, or is only registered in batch mode. Methods
 * that touch the UI re-queue themselves onto the main thread when needed. Subclasses decide how
 * the text is written back.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using Serilog;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Objects.Abstract;
using de.ixvivia.Charis.Objects.Objects;
using de.ixvivia.Charis.Objects.Values;
using de.ixvivia.Charis.Tools;
using static de.ixvivia.Charis.Conf.Logging;

namespace de.ixvivia.Charis.Widgets;

public abstract class FileWidgetBase : TextBoxWidget
{
	private de.ixvivia.Charis.Objects.Values.FileValue attributeValue;

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
		// The Click handler is detached after base disposal, and only while ValueControl is still
		// set.
		if (ValueControl != null)
			ValueControl.Click -= buttonClick;
	}

	public override void UpdateState()
	{
		base.UpdateState();
		updateLabel();
	}

	protected override Control CreateValueControl(int width, int height)
	{
		// Multi-line widgets get a memo edit; Configure adds the ellipsis button only to the
		// single-line ButtonEdit.
		if (Rows != 1)
			return CreateMemoEdit(width, height);

		return CreateButtonEdit(width, height);
	}

	public override void Configure(object model, bool preview)
	{
		base.Configure(model, preview);
		if (!(ValueControl is ButtonEdit buttonEdit))
			return;

		// ReSharper disable once UseObjectOrCollectionInitializer
		var open = new EditorButton(ButtonPredefines.Ellipsis);
		open.Click += buttonClick;

		// Existing buttons are cleared so that the ellipsis is the only one.
		buttonEdit.Properties.Buttons.Clear();
		buttonEdit.Properties.Buttons.Add(open);
	}

	protected override void ShowBehaviorButtons() => ShowBehaviorButtonsInWidget();

	private void buttonClick(object sender, EventArgs e) => UploadFile();

	protected virtual void UploadFile()
	{
		if (Disposing)
			return;

		using var openFileDialog = new OpenFileDialog();
		if (openFileDialog.ShowDialog() != DialogResult.OK)
			return;

		// A cancelled dialog leaves the value unchanged; a chosen path is marked dirty and
		// committed at once.
		StringValue = openFileDialog.FileName;
		Dirty = true;
		CommitChange();
	}

	protected virtual void DeleteFile()
	{
		if (Disposing)
			return;

		StringValue = null;
		CommitChange();
	}

	public override object WidgetValue
	{
		// ReSharper disable once SuspiciousTypeConversion.Global
		get => attributeValue?._Value;

		set
		{
			// Null is ignored, so this setter never clears the file, and a value that is not a
			// File becomes null through the cast.
			if (value == null) 
				return;

			if (attributeValue == null)
				return;

			attributeValue._Value = value as Objects.Objects.File;
			UpdateStringValue();
			UpdateLastUpdated();
		}
	}

	public de.ixvivia.Charis.Objects.Values.FileValue AttributeValue
	{
		get => attributeValue;
		set
		{
			// The first assignment adopts the given FileValue instance; later ones keep that
			// instance and copy only its inner file, moving the handlers from the old file to the
			// new one. A later null clears the inner file.
			if (attributeValue == null)
			{
				attributeValue = value;
				if (attributeValue?._Value != null)
				{
					attributeValue._Value.Amended += valueAmended;
					// Deletion is handled by the same handler as amendment.
					attributeValue._Value.Deleted += valueAmended;
				}
				return;
			}
			if (attributeValue._Value != null)
			{
				attributeValue._Value.Amended -= valueAmended;
				attributeValue._Value.Deleted -= valueAmended;
			}
			attributeValue._Value = value?._Value;
			if (attributeValue?._Value != null)
			{
				attributeValue._Value.Amended += valueAmended;
				attributeValue._Value.Deleted += valueAmended;
			}

		}
	}
	private void valueAmended(object sender, EventArgs e)
	{
		// In batch mode CurrentObject is registered instead of being refreshed.
		if (RuntimeSettings.BatchMode)
		{
			RuntimeSettings.RegisterAmendedObject(CurrentObject as Objects.Abstract.Object);
			return;
		}

		AssureUpToDate();

	}
	public override de.ixvivia.Charis.Objects.Values.Value GenericValue
	{
		get => attributeValue;
		set => attributeValue = value as de.ixvivia.Charis.Objects.Values.FileValue;
	}

	public override void RefreshFrontendValueFromObject()
	{
		if (Disposing || IsDisposed)
			return;

		if (MainFormInvokeRequired)
		{
			Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
			MainForm.BeginInvoke(new MethodInvoker(RefreshFrontendValueFromObject));
			return;
		}

		Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoked");

		UpdateStringValue();
		UpdateLastUpdated();
	}

	protected override void AssignValueFromObject()
	{
		if (Disposing || IsDisposed)
			return;

		if (!Visible)
			return;

		if (MainFormInvokeRequired)
		{
			Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
			MainForm.BeginInvoke(new MethodInvoker(AssignValueFromObject));
			return;
		}

		Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoked");

		// Initializing is set while the value is reassigned and reset in finally, even if the
		// assignment throws.
		Initializing = true;
		try
		{
			var value = objectValue();
			AttributeValue = value;

			UpdateStringValue();
			UpdateLastUpdated();
		}
		finally
		{
			Initializing = false;
		}
	}

	protected virtual void UpdateStringValue()
	{
		// The file's text form becomes the text, or null when there is no file; the label is
		// updated right after.
		StringValue = WidgetValue?.ToString();
		updateLabel();
	}

	protected override void Activate()
	{
		base.Activate();
		// Only a File value is opened, via the shell on its local copy.
		if (!(WidgetValue is File file))
			return;

		Shell.Open(file.GetLocalCopyAsync(ObjectForm));
	}

	private void updateLabel()
	{
		if (MainFormInvokeRequired)
		{
			Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
			MainForm.BeginInvoke(new MethodInvoker(updateLabel));
			return;
		}

		// The label is shown as a link only while a file is present.
		LabelAsLink = AttributeValue?._Value != null;
	}

	private de.ixvivia.Charis.Objects.Values.FileValue objectValue()
	{
		// ReSharper disable once UnusedVariable
		var file = CurrentObject.GetProperty(AttributeName);
		return CurrentObject.GetProperty("v_" + AttributeName) as de.ixvivia.Charis.Objects.Values.FileValue;
	}
}
