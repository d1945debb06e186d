/*
 * Shows an object, or the object held by one attribute, inside a nested WidgetContainer laid out
 * by a form view, and passes form-level operations on to that container or to the owning form. The
 * shown object is resolved from CurrentObject by objectValue. Setting Value moves the
 * Amended/Deleted handlers to the new object and pushes it into the container. The refresh entry
 * points (AssignValueFromObject, AssureUpToDate, RefreshFrontendValueFromObject, UpdateState)
 * first re-queue themselves onto the main form thread when needed, then either apply a changed
 * object or let the container refresh its children. Configure must run first, since it creates
 * widgetContainer and most members use it without a null check.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Linq;
using DevExpress.Utils.Menu;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraTab;
using de.ixvivia.Charis.Conf;
using Serilog;
using static de.ixvivia.Charis.Conf.Logging;
using de.ixvivia.Charis.Interfaces;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Objects.Abstract;
using de.ixvivia.Charis.Objects.Objects;
using de.ixvivia.Charis.Objects.Values;
using de.ixvivia.Charis.Tools;
using de.ixvivia.Charis.WidgetLayout;

namespace de.ixvivia.Charis.Widgets;

// ReSharper disable once InconsistentNaming
public class EmbeddedFormViewWidget : Widget, IObjectAdministration
{
	/// <summary>
	/// Read once from GuiDefaults.Margin and used only for the width sums in ApplyAdditionalWidth.
	/// </summary>
	private static readonly int margin = GuiDefaults.Margin;

	/// <summary>
	/// Form view that lays out the nested widgets; Configure takes DetailsFormView and falls back
	/// to EmbeddedFormView.
	/// </summary>
	private FormView detailsFormView;
	// ReSharper disable once InconsistentNaming
	private object value;

	/// <summary>
	/// Created in addWidgets and also assigned as ValueControl; DisposeWidgets sets it to null, so
	/// members that call it without ?. need Configure to have run and DisposeWidgets not yet.
	/// </summary>
	private WidgetContainer widgetContainer;

	protected override void Dispose(bool disposing)
	{
		// Runs before base disposal, so the handlers on the shown object and the nested widgets
		// are released while the container still exists.
		DisposeWidgets();
		base.Dispose(disposing);
	}

	public override object WidgetValue
	{
		// Get and set go through Value's GetValue/SetValue, so the widget value is the inner value
		// of the shown object and not the object itself; the setter does nothing while Value is
		// null.
		get { return Value?.GetValue(); }
		set
		{
			var current = Value;
			if (current == null) return;
			current.SetValue(value);
		}
	}

	public override void FocusValueControl() => widgetContainer.FocusFirstWidget();

	public object Value
	{
		get => value;
		set
		{
			// Handlers are moved and the object is propagated only on a real change; refreshObject
			// below runs in every case, so assigning the same object again still pushes it into
			// the container.
			if (!Equals(this.value, value))
			{
				if (this.value is de.ixvivia.Charis.Objects.Abstract.Object obj)
				{
					obj.Amended -= objAmended;
					obj.Deleted -= objDeleted;
				}

				if (value is de.ixvivia.Charis.Objects.Abstract.Object newObj)
				{
					newObj.Amended += objAmended;
					newObj.Deleted += objDeleted;
				}

				this.value = value;

				propagateCurrentObject();
			}
			refreshObject();
		}
	}

	public override Objects.Values.Value GenericValue => referenceByIdValue();

	public Objects.Abstract.Object ValueAsObject => Value as de.ixvivia.Charis.Objects.Abstract.Object;

	public bool LastChangeTimedOut() => widgetContainer.LastChangeTimedOut();

	public T GetFirstWidget<T>(string attributeName) where T : Widget => widgetContainer.GetFirstWidget<T>(attributeName);

	public IObjectList GetObjectList(string attributeName) => this.GetFirstWidget<ReferencesWidget>(attributeName);

	public override void Configure(object model, bool preview)
	{
		base.Configure(model, preview);
		if (Model == null) return;

		ContentPanelTransparent = true;
		// The border is shown unless NoBorder is set, and LabelAsTab forces it back on even when
		// NoBorder is set.
		ContentPanelBorder = !Model.NoBorder.ValueAsBoolean() || Model.LabelAsTab.ValueAsBoolean();
		detailsFormView = Model.DetailsFormView ?? Model.EmbeddedFormView;
		HasDynamicValue = true;
		// addWidgets must come first because the size steps query the container, and setMinWidth
		// must precede setWidth because setWidth compares against MinWidth.
		addWidgets();
		setMinWidth();
		setWidth();
		setHeight();
		MinimizeLabel();
		// If setWidth applied a requested width, MinWidth already equals Width, and Math.Max keeps
		// whichever is larger.
		MinWidth = Math.Max(MinWidth, Width);
		MinHeight = Height;
	}

	private void setMinWidth()
	{
		var minWidth = widgetContainer.GetMinimumWidth();
		// With a container minimum of 300 and a margin of 4, MinWidth becomes 308 with a border
		// and 300 without.
		MinWidth = minWidth + (NoBorder ? 0 : 2 * GuiDefaults.Margin);
	}

	public override void SetReadOnly()
	{
		base.SetReadOnly();
		ValueControl.BackColor = Color.FromArgb(238, 243, 250);
	}

	/// <summary>
	/// True only when the model asks for no border and LabelAsTab is not true, the same rule as the
	/// border choice in Configure.
	/// </summary>
	public bool NoBorder => Model?.NoBorder == true && Model?.LabelAsTab != true;

	private void setHeight()
	{
		var height = Model.Height;
		if (height == null) return;

		// The requested height counts only the container content; any extra the widget already has
		// above that minimum is kept on top. With Model.Height 200, minHeight 120 and Height 150,
		// the remainder is 30 and Height becomes 230. A request at or below minHeight changes
		// nothing.
		var minHeight = widgetContainer.GetMinimumHeight() + (NoBorder ? 0 : 2 * GuiDefaults.Margin);
		if (height <= minHeight) return;
		var remainingHeight = Height - minHeight;
		Height = height.Value + remainingHeight;
	}

	private void setWidth()
	{
		var width = Model.Width;
		if (width == null) return;

		// Same rule for width: with Width 400, MinWidth 320 and Model.Width 500, the remainder is
		// 80, so Width and MinWidth both become 580.
		if (width <= MinWidth) return;
		var remainingWidth = Width - MinWidth;
		Width = width.Value + remainingWidth;
		MinWidth = Width;
	}

	public override bool? IsValid => widgetContainer.AllWidgetsValid();

	public override void WriteFrontendValueToObject()
	{
		base.WriteFrontendValueToObject();

		// The base value is written first, then each nested widget writes its own value through
		// the container.
		widgetContainer.WriteFrontendValueToObject();
	}

	public override void RefreshDynamicReferences()
	{
		var now = DateTime.Now;
		try
		{
			var newValue = objectValue();
			// When the resolved object differs, the whole value is reassigned and the children are
			// not refreshed separately; otherwise only the children refresh their references. The
			// finally block logs the duration on both paths and on exceptions.
			if (!Equals(Value, newValue))
			{
				AssignValueFromObject();
				return;
			}

			widgetContainer.RefreshDynamicReferences();
		}
		finally
		{
			var obj = CurrentObject as Objects.Abstract.Object;
			var logTag = AttributeName + " of " + obj?.ToIdString() + " using " + Model?.ToIdString();
			LogDuration(MethodBase.GetCurrentMethod(), now, logTag);
		}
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
		
		// Passes the inner value of the freshly resolved object to the current Value's SetValue
		// instead of replacing Value, so the event subscriptions stay on the current object.
		Value.SetValue(objectValue()?.GetValue());
		base.RefreshFrontendValueFromObject();
	}

	protected override void AssignValueFromObject()
	{
		if (Disposing || IsDisposed)
			return;

		// A hidden widget skips the update entirely; a call from another thread is re-queued with
		// BeginInvoke and returns at once, so the work runs later on the UI thread.
		if (!Visible)
			return;

		if (MainFormInvokeRequired)
		{
			Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
			MainForm.BeginInvoke(new MethodInvoker(AssignValueFromObject));
			return;
		}

		Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoked");

		var now = DateTime.Now;
		try
		{
			UpdateSync();
		}
		finally
		{
			var obj = CurrentObject as Objects.Abstract.Object;
			LogDuration(MethodBase.GetCurrentMethod(), now, obj?.ToIdString() + " using " + detailsFormView?.ToIdString());
		}
	}

	protected override object GetValue() => objectValue();

	/// <summary>
	/// Used by AssureUpToDate to decide between refreshing the children and applying a new object.
	/// </summary>
	protected override bool IsSameValue(object newValue) => Equals(Value, newValue);

	protected override void ApplyNewValue(object newValue)
	{
		var now = DateTime.Now;
		try
		{
			base.ApplyNewValue(newValue);
			// Setting Value moves the Amended/Deleted handlers to the new object before the
			// container receives it.
			Value = newValue;
			propagateCurrentObject();
		}
		finally
		{
			LogDuration(MethodBase.GetCurrentMethod(), now);
		}
	}

	/// <summary>
	/// Empty body, so the update delegate passed in is never invoked for this widget.
	/// </summary>
	public override void ValueChanged(VoidNullMethod updateValue)
	{
	}

	public override void ValueChangedByObject()
	{
		base.ValueChangedByObject();
		// After the base handling, the container passes the change notification on to its nested
		// widgets.
		widgetContainer.PropagateValueChanged();
	}

	public override void CommitChange()
	{
		base.CommitChange();
		// The base commit runs first, then the container commits the changes of its nested
		// widgets.
		widgetContainer.CommitChanges();
	}

	public void ShowObject(object obj, IObjectList list, string customName = null, IFocusable originatedFrom = null)
		=> ObjectForm?.ShowObject(obj, list, customName, originatedFrom);

	public void ShowObject(object obj, string formViewName, IObjectList list = null, string customName = null)
		=> ObjectForm?.ShowObject(obj, formViewName, list, customName);

	/// <summary>
	/// Returns false when there is no ObjectForm.
	/// </summary>
	public bool ValidateObject(object obj)
		=> ObjectForm?.ValidateObject(obj) ?? false;

	/// <summary>
	/// Each row operation below looks up the first ReferencesWidget for the attribute name; when
	/// none is found it does nothing or returns null.
	/// </summary>
	public void ActivateSelectedRow(string attributeName)
		=> GetFirstWidget<ReferencesWidget>(attributeName)?.ActivateSelectedRow();

	public object AddRow(string attributeName, object obj, bool activate = true)
		=> GetFirstWidget<ReferencesWidget>(attributeName)?.AddRow(obj as Objects.Abstract.Object, activate);

	public object AddRow(string attributeName, bool activate = true)
		=> GetFirstWidget<ReferencesWidget>(attributeName)?.AddRow(activate);


	public void DeleteSelectedRow(string attributeName)
		=> GetFirstWidget<ReferencesWidget>(attributeName)?.DeleteSelectedRow();

	public void MoveUpSelectedRow(string attributeName)
		=> GetFirstWidget<ReferencesWidget>(attributeName)?.MoveUpSelectedRow();

	public void MoveDownSelectedRow(string attributeName)
		=> GetFirstWidget<ReferencesWidget>(attributeName)?.MoveDownSelectedRow();

	public object SelectedRow(string attributeName)
		=> GetFirstWidget<ReferencesWidget>(attributeName)?.SelectedObject;

	public void MoveUpSelection(string attributeName)
		=> GetFirstWidget<ReferencesWidget>(attributeName)?.MoveUpSelection();

	public void MoveDownSelection(string attributeName)
		=> GetFirstWidget<ReferencesWidget>(attributeName)?.MoveDownSelection();

	public void SelectRow(string attributeName, int index)
		=> GetFirstWidget<ReferencesWidget>(attributeName)?.Select(index);

	public override void AssureUpToDate()
	{
		if (Disposing || IsDisposed)
			return;

		if (MainFormInvokeRequired)
		{
			Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
			MainForm.BeginInvoke(new MethodInvoker(AssureUpToDate));
			return;
		}

		Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoked for " + detailsFormView?.ToIdString());

		var now = DateTime.Now;
		try
		{
			// The visibility check sits inside try, so a hidden widget still logs its duration.
			if (!Visible)
				return;

			var newValue = GetValue();
			// Same object: only the nested widgets are brought up to date. Different object:
			// ApplyNewValue replaces Value and propagates it.
			if (IsSameValue(newValue))
			{
				widgetContainer.AssureUpToDate();
				return;
			}

			ApplyNewValue(newValue);
		}
		finally
		{
			var obj = CurrentObject as Objects.Abstract.Object;
			var logTag = AttributeName + " of " + obj?.ToIdString() + " using " + Model?.ToIdString();
			LogDuration(MethodBase.GetCurrentMethod(), now, logTag);
		}
	}

	public void Quit() => OwnerFormView?.Quit();

	public void Close() => OwnerFormView?.Close();

	public void SetClipboardText(string text)
	{
		// Null or empty text copies nothing and leaves the clipboard as it is.
		if (string.IsNullOrEmpty(text)) return;

		// The clipboard needs a single-threaded apartment, so an STA thread is created and joined,
		// and the caller blocks until the text is set. A failure there is thrown here, on the
		// caller's thread.
		Exception error = null;
		var thread = new System.Threading.Thread(() => { try { Clipboard.SetText(text); } catch (Exception e) { error = e; } });

		// Set the apartment state to STA
		thread.SetApartmentState(System.Threading.ApartmentState.STA);

		// Start the thread
		thread.Start();

		// Wait for the thread to finish its work
		thread.Join();
		if (error != null) throw new Exception("failed to copy to the clipboard", error);
	}

	public int? CurrentUserId => ObjectForm?.CurrentUserId;

	public override void UpdateState()
	{
		if (Disposing || IsDisposed)
			return;

		if (MainFormInvokeRequired)
		{
			Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
			MainForm.BeginInvoke(new MethodInvoker(UpdateState));
			return;
		}

		Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoked");

		base.UpdateState();

		var now = DateTime.Now;
		try
		{
			// Uses ?. so that a call after DisposeWidgets does nothing.
			widgetContainer?.UpdateWidgetStates();
		}
		finally
		{
			LogDuration(MethodBase.GetCurrentMethod(), now);
		}
	}

	public override void ApplyAdditionalWidth(int additionalWidth)
	{
		base.ApplyAdditionalWidth(additionalWidth);

		// Side panels plus four margins; with Width 600, panels 100 and 50 and a margin of 4, the
		// container and every tab page holding an EmbeddedFormViewWidget get 600 - 166 = 434.
		var usedWidth = LeftSidePanel.Width + RightSidePanel.Width + 4 * margin;
		var remainingWidth = Width - usedWidth;
		widgetContainer.ApplyWidth(remainingWidth);
		foreach (XtraTabPage tabPage in TabControl.TabPages)
		{
			if (tabPage.Tag is EmbeddedFormViewWidget embeddedWidget)
			{
				embeddedWidget.ApplyWidth(remainingWidth);
			}
		}
	}

	public void ApplyWidth(int width)
	{
		widgetContainer.ApplyWidth(width);
	}

	public override void ApplyHeight(int height)
	{
		// Computed before base.ApplyHeight changes Height: going from 200 to 260 gives the
		// container +60, and a smaller height gives a negative amount.
		var additionalHeight = height - Height;
		widgetContainer.ApplyAdditionalHeight(additionalHeight);
		base.ApplyHeight(height);
	}

	public override bool IsInChange => widgetContainer.HasWidgetsInChange();

	/// <summary>
	/// False once the container has been disposed.
	/// </summary>
	public override bool IsUncommittable => widgetContainer?.HasUncommittableWidgets() ?? false;

	protected override void ShowAmendedMode()
	{
		// Amended mode is displayed with the relaxed look.
		base.ShowRelaxedMode();
	}

	private void refreshObject()
	{
		var now = DateTime.Now;
		try
		{
			propagateCurrentObject();
		}
		finally
		{
			LogDuration(MethodBase.GetCurrentMethod(), now, (value as de.ixvivia.Charis.Objects.Abstract.Object)?.ToTechnicalString());
		}
	}

	private void propagateCurrentObject()
	{
		var now = DateTime.Now;
		try
		{
			// Hands the current Value, which may be null, to the container for its nested widgets.
			widgetContainer.PropagateCurrentObject(Value);
		}
		finally
		{
			LogDuration(MethodBase.GetCurrentMethod(), now, (Value as de.ixvivia.Charis.Objects.Abstract.Object)?.ToIdString() + " using " + detailsFormView?.ToIdString());
		}
	}

	private void objDeleted(object sender, EventArgs e)
	{
		if (Disposing || IsDisposed)
			return;

		// In batch mode the shown object is only registered with RuntimeSettings and Value stays
		// unchanged; note that Value is registered, not sender.
		if (RuntimeSettings.BatchMode)
		{
			RuntimeSettings.RegisterAmendedObject(Value as Objects.Abstract.Object);
			return;
		}

		if (MainFormInvokeRequired)
		{
			MainForm.BeginInvoke(new MethodInvoker(() => { objDeleted(sender, e); }));
			return;
		}

		// Clearing Value unsubscribes both handlers and propagates null to the container.
		Value = null;
	}

	private void objAmended(object sender, EventArgs e)
	{
		if (Disposing || IsDisposed)
			return;

		if (RuntimeSettings.BatchMode)
		{
			RuntimeSettings.RegisterAmendedObject(Value as Objects.Abstract.Object);
			return;
		}

		if (MainFormInvokeRequired)
		{
			MainForm.BeginInvoke(new MethodInvoker(() => { objAmended(sender, e); }));
			return;
		}

		Log.Verbose("newObject.Amended => " + MethodBase.GetCurrentMethod().Fullname() + ", invoked");

		var currentObject = ObjectForm?.CurrentObject;
		if (!(Value is Objects.Abstract.Object objectValue))
			return;

		// No refresh when the shown object is the form's own CurrentObject.
		if (Equals(objectValue, currentObject))
			return;

		widgetContainer?.AssureUpToDate();

		UpdateState();
	}

	private void propagateAssureUpToDate()
	{
		var now = DateTime.Now;
		try
		{
			widgetContainer.PropagateAssureUpToDate();
		}
		finally
		{
			LogDuration(MethodBase.GetCurrentMethod(), now, (Value as de.ixvivia.Charis.Objects.Abstract.Object)?.ToIdString() + " using " + detailsFormView?.ToIdString());
		}
	}

	private void addWidgets()
	{
		// Same rule as NoBorder, evaluated with ValueAsBoolean; the container then draws its
		// widgets without borders.
		var noWidgetBorder = Model.NoBorder.ValueAsBoolean() && Model.LabelAsTab != true;
		widgetContainer = new WidgetContainer("EmbeddedForm " + ToVerboseString(), this, detailsFormView, IsPreview, noWidgetBorder);
		ValueControl = widgetContainer;
	}

	private object objectValue()
	{
		if (!string.IsNullOrEmpty(AttributeName))
		{
			// With AttributeName "Address", the value of attribute "v_Address" is used, and the
			// property "Address" is the fallback when that value is null; an empty name yields
			// CurrentObject itself.
			var attribute = CurrentObject.TryGetAttribute<object>("v_" + AttributeName);
			var attributeValue = attribute?.GetValue();
			if (attributeValue == null)
				return CurrentObject.GetProperty(AttributeName);

			return attributeValue;
		}

		return CurrentObject;
	}

	private Objects.Values.Value referenceByIdValue()
	{
		if (!string.IsNullOrEmpty(AttributeName))
		{
			// Prefers the "v_" property; returns null when there is no attribute name or neither
			// property is a Value.
			if (CurrentObject.GetProperty("v_" + AttributeName) is Objects.Values.Value direct)
				return direct;

			return CurrentObject.GetProperty(AttributeName) as Objects.Values.Value;
		}

		return null;
	}

	/// <summary>
	/// These calls delegate to ObjectForm and do nothing when there is none.
	/// </summary>
	public void Await(IList<VoidBackgroundWorkerMethod> methods) => ObjectForm?.Await(methods);

	public void Await(VoidBackgroundWorkerMethod method) => ObjectForm?.Await(method);

	public void Await(VoidBackgroundWorkerParamMethod method, object param) => ObjectForm?.Await(method, param);

	public void RunAsync(VoidBackgroundWorkerMethod method) => ObjectForm?.RunAsync(method);

	public void RunAsync(VoidBackgroundWorkerParamMethod method, object param) => ObjectForm?.RunAsync(method, param);

	public void DisposeWidgets()
	{
		// Nested widgets are disposed before the container, which is then nulled, so a repeat call
		// skips it. The value field is kept but loses its handlers.
		widgetContainer?.DisposeWidgets();
		widgetContainer?.Dispose();
		widgetContainer = null;

		if (value is de.ixvivia.Charis.Objects.Abstract.Object obj)
		{
			obj.Amended -= objAmended;
			obj.Deleted -= objDeleted;
		}
	}

	/// <summary>
	/// Explicit IFocusable implementation routed to the base control's Focus.
	/// </summary>
	bool IFocusable.Focus() => base.Focus();
}
