/*
 * Shows one domain object through a configured form view and keeps the object, its widgets and the
 * database in step. The FormView-based constructor builds a widget container and behavior buttons,
 * then sizes the window from them. Binding an object (ShowObject, ValidateObject, or the dialog
 * object at Load) goes through the CurrentObject setter, which pushes the object to the widgets,
 * updates title and buttons and runs auto-start behaviors; its Amended and Deleted events then
 * drive debounced refreshes or hiding. Edits are committed and saved when the form deactivates or
 * is hidden, and, with AutoSave, by a background check that requeues itself about every three
 * seconds while the form is visible. Behaviors run through a stack that blocks re-entry; those
 * with a parameter entity first collect a temporary parameter object in a nested dialog form,
 * which is deleted afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Controls;
using de.ixvivia.Charis.Forms.Tools;
using de.ixvivia.Charis.Interfaces;
using static de.ixvivia.Charis.Interfaces.Factories;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Objects.Abstract;
using de.ixvivia.Charis.Objects.Objects;
using de.ixvivia.Charis.Tools;
using de.ixvivia.Charis.Widgets;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using Humanizer;
using Serilog;
using Attribute = de.ixvivia.Charis.Objects.Objects.Attribute;
using Object = de.ixvivia.Charis.Objects.Abstract.Object;

namespace de.ixvivia.Charis.Forms
{
	/// <summary>
	/// Behavior methods receive this form as their IObjectAdministration unless a caller supplies
	/// another one, and the Await and RunAsync members run background methods behind progress
	/// forms.
	/// </summary>
	public class ObjectForm : StickyForm, IObjectAdministration, IAwaiter, IFocusable
	{
		#region Fields section

		#region Containers

		/// <summary>
		/// Buttons of the right-hand panel, stacked top to bottom. UpdateBehaviorStates walks this
		/// list together with the additional list.
		/// </summary>
		private readonly IList<BehaviorButton> behaviorButtons = new List<BehaviorButton>();
		/// <summary>
		/// Buttons of the bottom panel, laid out left to right.
		/// </summary>
		private readonly IList<BehaviorButton> additionalBehaviorButtons = new List<BehaviorButton>();

		/// <summary>
		/// Maps each keyboard shortcut to the first button that declared it; a later behavior with
		/// the same shortcut keeps its caption but gets no entry. ObjectForm_KeyDown checks this
		/// map before its fixed keys.
		/// </summary>
		private readonly IDictionary<KeyboardShortcut, BehaviorButton> shortcutBehaviorButtons = new Dictionary<KeyboardShortcut, BehaviorButton>();

		#endregion

		/// <summary>
		/// Progress forms still open from Await(IList). Each Closed event lowers it under a lock,
		/// and Await pumps messages until it reaches zero.
		/// </summary>
		private int awaitCount;

		/// <summary>
		/// Behaviors currently executing, innermost on top. invokeBehavior reads the top, Contains
		/// blocks a behavior from starting while it already runs, and the count decides whether
		/// InBehaviorExecution is cleared.
		/// </summary>
		private readonly Stack<Behavior> behaviorStack = new Stack<Behavior>();

		/// <summary>
		/// List the object was opened from. It serves navigation and createItem, makes the form
		/// read-only when the list is read-only, and gets the focus first after closing.
		/// </summary>
		private IObjectList objectList;
		private IFocusable origin;
		private string name;

		/// <summary>
		/// Positions for the next button in each panel. addBehaviors resets them, and each button
		/// that is not right-aligned advances them.
		/// </summary>
		private int currentBehaviorX;
		private int currentBehaviorY;
		private int currentAdditionalBehaviorX;
		private int currentAdditionalBehaviorY;

		/// <summary>
		/// True while unshow runs. Activated and Deactivate do nothing meanwhile, and closeForm
		/// will not start a second unshow.
		/// </summary>
		private bool isClosing;
		/// <summary>
		/// Set by Shift+Escape. While true, CommitChanges and Deactivate skip saving and unshow
		/// reloads the object with Refresh(true). unshow clears it when it finishes.
		/// </summary>
		private bool discardAmendments;

		private bool readOnly;
		/// <summary>
		/// Taken from the form view once in the constructor; only with it does checkUpdate commit
		/// and save edits.
		/// </summary>
		private readonly bool autoSave;

		/// <summary>
		/// Part of the form's size not taken by the widget container, measured in updateWidth and
		/// updateHeight; updateDialogSize adds the dialog button panel to the height part.
		/// </summary>
		private int overheadWidth;
		private int overheadHeight;

		private bool isDialog;

		/// <summary>
		/// Parameter object handed over by prepareAsDialog; ObjectForm_Load binds it as the current
		/// object.
		/// </summary>
		private Object dialogObject;

		private SimpleButton buttonOk;
		private SimpleButton buttonCancel;

		/// <summary>
		/// Object and administration for the behavior being started. They are fields, so a nested
		/// ExecuteBehavior replaces them for the outer one too.
		/// </summary>
		private Object currentBehaviorObject;
		private IObjectAdministration currentObjectAdministration;

		/// <summary>
		/// Text returned by the last behavior method. ExecuteBehavior(VoidNullMethod) clears it at
		/// the start and shows it in a message box if it is non-empty at the end.
		/// </summary>
		private string lastBehaviorResult;

		/// <summary>
		/// Set at the start of Dispose and never cleared; the update methods and event handlers
		/// return early once it is set.
		/// </summary>
		private bool isDisposing;

		private WidgetLayout.WidgetContainer widgetContainer;

		/// <summary>
		/// True during refreshObject. The Amended and Deleted handlers ignore events meanwhile, so
		/// a refresh does not start another refresh or hide the form.
		/// </summary>
		private bool updateOngoing;

		private Object currentObject;

		/// <summary>
		/// Set by OnLocationChanged and OnSizeChanged; checkUpdate or unshow saves the value and
		/// clears the flag.
		/// </summary>
		private bool locationDirty;
		private bool sizeDirty;

		private bool checkUpdatePaused;

		/// <summary>
		/// Together they debounce Amended events into one refresh: the flag stays set from the
		/// first event until the one-shot timer has run.
		/// </summary>
		private bool refreshTimerRunning;
		private System.Threading.Timer refreshTimer;

		/// <summary>
		/// True while this code resizes the form itself; onSizeChanged does not re-lay out widgets
		/// while it is set.
		/// </summary>
		private bool automaticSizeChangeOngoing;
		/// <summary>
		/// Debounces SizeChanged: set by the first event and cleared when the delayed onSizeChanged
		/// runs.
		/// </summary>
		private bool handlingSizeChange;
		private System.Threading.Timer sizeChangeTimer;

		/// <summary>
		/// Win32 WM_SYSCOMMAND message and its SC_RESTORE command, handled in WndProc.
		/// </summary>
		private const int WmSysCommand = 0x0112;
		private const int ScRestore = 0xF120;

		#region Designer fields

		private IContainer components;
		private SidePanel topSidePanel;
		private SidePanel bottomSidePanel;
		private SidePanel leftHandSidePanel;
		private SidePanel rightHandSidePanel;
		private SidePanel contentSidePanel;
		private SidePanel behaviorSidePanel;
		private XtraScrollableControl behaviorPanel;
		private LabelControl titleLabel;
		private LabelControl initialLabel;
		private ToolTipController toolTipController;
		private SidePanel additionalBehaviorSidePanel;
		private XtraScrollableControl additionalBehaviorPanel;

		#endregion

		#endregion

		#region Properties section

		public ToolTipController TooltipController => toolTipController;

		/// <summary>
		/// Asks the widget container on every read; false when no container exists.
		/// </summary>
		public bool IsValid => AllWidgetsValid();

		/// <summary>
		/// Content panel width less one margin on each side, e.g. a 571-pixel panel and a margin m
		/// give 571 - 2m.
		/// </summary>
		public int WidgetAreaWidth => contentSidePanel.Width - 2 * GuiDefaults.Margin;

		public int WidgetAreaHeight => contentSidePanel.Height;

		public Object CurrentObject
		{
			get => currentObject;
			// An existing object is first replaced by null and propagated, so widgets see null
			// between the old and the new object. The new object is then propagated and title and
			// buttons are updated. Auto-start behaviors run on every assignment, but
			// ExecuteBehavior does nothing while the object is null.
			private set
			{
				if (currentObject != null)
				{
					currentObject = null;
					propagateCurrentObject();
				}
				currentObject = value;
				propagateCurrentObject();
				updateTitle();
				UpdateBehaviorStates();
				runAutoStartBehaviors();
			}
		}

		#endregion

		#region Method section

		#region Constructors

		/// <summary>
		/// Designer constructor: no form view, so CurrentFormView stays null and no widgets or
		/// behaviors are built.
		/// </summary>
		public ObjectForm()
		{
			InitializeComponent();

			updateColorFromSkin();
		}

		public ObjectForm(FormView formView)
			: this(formView, false, false)
		{ }

		public ObjectForm(FormView formView, bool preview, bool dialog)
		{
			behaviorButtons = new List<BehaviorButton>();
			additionalBehaviorButtons = new List<BehaviorButton>();
			shortcutBehaviorButtons = new Dictionary<KeyboardShortcut, BehaviorButton>();
			behaviorStack = new Stack<Behavior>();

			var methodBegin = DateTime.Now;
			try
			{
				IsPreview = preview;
				isDialog = dialog;

				InitializeComponent();

				updateColorFromSkin();

				// Background checks stay paused while the form is rendered. ResumeCheckUpdate sets
				// the pause to IsPreview, so preview forms stay paused.
				PauseCheckUpdate();

				CurrentFormView = formView;
				// Humanizer's Dehumanize turns a name into PascalCase, e.g. form view "customer
				// details" with Id 7 gives "CustomerDetails [007]".
				TechnicalName = string.Format("{0} [{1:000}]", CurrentFormView?.Name?.Dehumanize(), CurrentFormView?.Id);

				if (CurrentFormView != null)
				{
					renderForm();
				}

				// Read only after rendering, and read-only from here on.
				autoSave = CurrentFormView?.AutoSave == true;

				ResumeCheckUpdate();
			}
			finally
			{
				// Logged in finally, so the duration is also written when rendering throws.
				Logging.LogDuration(MethodBase.GetCurrentMethod(), methodBegin);
			}
		}

		/// <summary>
		/// Colors the initial label with the skin's accent color, if there is one. The text is
		/// light on a dark color, dark on a bright one and the default selected color otherwise.
		/// </summary>
		private void updateColorFromSkin()
		{
			if (!Application.AccentColor1.HasValue)
				return;

			var color = Application.AccentColor1.Value;
			initialLabel.BackColor = color;
			initialLabel.ForeColor = color.IsDark() ? ColorExtension.ForeColorSelectedLight : color.IsBright() ? ColorExtension.ForeColorSelectedDark : ColorExtension.ForeColorSelected;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Set only in the constructors; null for the designer constructor and for a preview whose
		/// argument is not a FormView.
		/// </summary>
		protected FormView CurrentFormView { get; }

		protected virtual bool AllWidgetsValid()
		{
			return widgetContainer?.AllWidgetsValid() == true;
		}

		/// <summary>
		/// A set IgnoreRelocation swallows exactly one move and is then cleared; any other move
		/// marks the location for saving.
		/// </summary>
		protected override void OnLocationChanged()
		{
			if (IgnoreRelocation)
			{
				IgnoreRelocation = false;
			}
			else
			{
				locationDirty = true;
			}
		}

		/// <summary>
		/// Same scheme as OnLocationChanged, for the size.
		/// </summary>
		protected override void OnSizeChanged()
		{
			if (IgnoreResizing)
			{
				IgnoreResizing = false;
			}
			else
			{
				sizeDirty = true;
			}
		}

		/// <summary>
		/// Runs every auto-start behavior of the form view through ExecuteBehavior, which still
		/// checks enabling conditions and re-entry but asks no confirmation. Previews and forms
		/// being disposed skip this.
		/// </summary>
		private void runAutoStartBehaviors()
		{
			if (IsPreview) return;

			if (Disposing) return;

			if (IsDisposed) return;

			var noAutoStartViewBehaviors = CurrentFormView == null || !CurrentFormView.AutoStartViewBehaviors.Any();

			if (noAutoStartViewBehaviors) return;

			foreach (var viewBehavior in CurrentFormView.AutoStartViewBehaviors)
			{
				ExecuteBehavior(viewBehavior);
			}
		}

		/// <summary>
		/// Must be called before the form loads: ObjectForm_Load reads both fields.
		/// </summary>
		private void prepareAsDialog(Object obj)
		{
			isDialog = true;
			dialogObject = obj;
		}

		/// <summary>
		/// The width becomes at least 175. The height grows by the bottom panel, 50 after
		/// addDialogButtons, and that growth counts as overhead.
		/// </summary>
		private void updateDialogSize()
		{
			Width = Math.Max(175, Width);
			Height += bottomSidePanel.Height;
			overheadHeight += bottomSidePanel.Height;
		}

		/// <summary>
		/// Hides the initial label and moves the title onto its place, widening it by the same
		/// amount so its right edge stays. With the designer values (initial 3, title 69, width
		/// 607) the title moves to 3 and widens to 673.
		/// </summary>
		private void modifyDialogTitleBar()
		{
			initialLabel.Visible = false;
			var offset = titleLabel.Left - initialLabel.Left;
			titleLabel.Left = initialLabel.Left;
			titleLabel.Width += offset;
		}

		/// <summary>
		/// Adds OK and Cancel to a 50-pixel bottom panel, Cancel 80 pixels from the right edge and
		/// OK 75 further left, both anchored bottom right; on a 696-pixel panel OK sits at 536 and
		/// Cancel at 616. Each button carries a DialogResult, and AcceptButton and CancelButton
		/// bind Enter and Escape to them.
		/// </summary>
		private void addDialogButtons()
		{
			bottomSidePanel.Height = 50;

			buttonOk = new SimpleButton
			{
				Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
				DialogResult = DialogResult.OK,
				Location = new System.Drawing.Point(bottomSidePanel.Width - 150 - 10, 13),
				Size = new System.Drawing.Size(75, 23),
				Text = "OK"
			};

			buttonCancel = new SimpleButton()
			{
				Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
				DialogResult = DialogResult.Cancel,
				Location = new System.Drawing.Point(bottomSidePanel.Width - 75 - 5, 13),
				Size = new System.Drawing.Size(75, 23),
				Text = "Abbrechen"
			};

			buttonOk.Click += (sender, e) =>
			{
				Close();
			};
			buttonCancel.Click += (sender, e) =>
			{
				Close();
			};

			AcceptButton = buttonOk;
			CancelButton = buttonCancel;

			bottomSidePanel.Controls.Add(buttonOk);
			bottomSidePanel.Controls.Add(buttonCancel);

			bottomSidePanel.TabStop = true;
		}

		/// <summary>
		/// Order matters: widgets come first because the size is measured from their container,
		/// behaviors next because updateHeight and updateWidth hide empty button panels, and the
		/// size before the title.
		/// </summary>
		private void renderForm()
		{
			var methodBegin = DateTime.Now;
			try
			{
				addWidgets();
				addBehaviors();
				updateSize();
				updateTitle();
			}
			finally
			{
				Logging.LogDuration(MethodBase.GetCurrentMethod(), methodBegin);
			}
		}

		/// <summary>
		/// Background check on a pool thread. After three seconds it returns when paused, in a
		/// behavior (non-dialog forms only), without an object or with widgets that cannot commit.
		/// Otherwise it saves a dirty location or size, and with AutoSave it also commits timed-out
		/// widget edits and saves amendments. The finally block queues the next round while the
		/// form is visible, so the loop ends once the form is hidden. The Disposing returns come
		/// before the try, so they also end the loop.
		/// </summary>
		private void checkUpdate(object state)
		{
			// Names the pool thread for the logs if it has no name yet.
			if (Thread.CurrentThread.Name == null)
				Thread.CurrentThread.Name = MethodBase.GetCurrentMethod().Fullname();

			Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", waiting before check update: " + TechnicalName + " - " + CurrentObject?.ToIdString());

			if (Disposing) return;

			Thread.Sleep(3000);

			if (Disposing) return;

			try
			{
				if (checkUpdatePaused)
				{
					Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", check update paused: " + TechnicalName);
					return;
				}

				if (Application.InBehaviorExecution && !isDialog)
				{
					Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", in behavior execution: " + TechnicalName);
					return;
				}

				if (CurrentObject == null)
				{
					Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", no current object: " + TechnicalName);
					return;
				}

				if (hasUncommittableWidgets())
				{
					Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", has uncommittable widgets: " + TechnicalName);
					return;
				}

				if (locationDirty)
				{
					Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", saving location: " + TechnicalName);
					locationDirty = false;
					SaveCurrentLocation();
				}

				if (sizeDirty)
				{
					Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", saving size: " + TechnicalName);
					sizeDirty = false;
					SaveCurrentSize();
				}

				// Location and size are saved without AutoSave; commits and saves of the object
				// need it.
				if (!autoSave)
				{
					return;
				}

				// Edits still in progress are committed only once the container reports that the
				// last change has timed out; until then a later round tries again.
				if (hasWidgetsInChange())
				{
					if (widgetContainer?.LastChangeTimedOut() == true)
					{
						Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", committing changes: " + TechnicalName);
						commitChanges();
					}
				}

				// Runs in the same round as the commit, so committed values reach the database
				// without waiting a further three seconds.
				if (CurrentObject.IsAmended())
				{
					Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", saving amendments: " + TechnicalName);
					SaveAmendments();
				}
			}
			finally
			{
				if (!Visible)
				{
					Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", form is not visible: " + TechnicalName);
				}
				else
				{
					Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoking next check: " + TechnicalName);
					ThreadPool.QueueUserWorkItem(checkUpdate);
				}
			}
		}

		/// <summary>
		/// Re-posts itself to the UI thread when called from elsewhere; a failed post is logged,
		/// not thrown. On the UI thread it makes widgets reload and updates title, widget states
		/// and buttons. updateOngoing stays set throughout, so the Amended and Deleted handlers
		/// ignore events this raises.
		/// </summary>
		private void refreshObject()
		{
			if (InvokeRequired)
			{
				Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
				try
				{
					BeginInvoke(new MethodInvoker(refreshObject));
				}
				catch (Exception e)
				{
					Log.Error(e, MethodBase.GetCurrentMethod().Fullname() + ", error invoking");
				}
				return;
			}

			var methodBegin = DateTime.Now;

			updateOngoing = true;

			try
			{
				Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", " + CurrentFormView?.ToIdString() + ": calling propagateAssureUpToDate");
				propagateAssureUpToDate();

				updateTitle();
				UpdateWidgetStates();
				UpdateBehaviorStates();
			}
			finally
			{
				updateOngoing = false;
				var addendum = CurrentObject?.ToIdString() + " using " + CurrentFormView?.ToIdString();
				Logging.LogDuration(MethodBase.GetCurrentMethod(), methodBegin, addendum);
			}
		}

		/// <summary>
		/// The window text is "preview - " (previews only) plus the custom name or the entity name.
		/// The large label shows the custom name or the object's text. The initial label shows that
		/// text's first character, e.g. "M" for "Miller", or "?" when it is empty. Each control is
		/// set only when its text differs.
		/// </summary>
		private void updateTitle()
		{
			if (IsDisposed) return;

			if (Disposing) return;

			if (isDisposing) return;

			if (InvokeRequired)
			{
				Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
				BeginInvoke(new MethodInvoker(updateTitle));
				return;
			}

			Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoked");

			string objectText = CurrentObject?.ToString();
			string formViewName = name ?? CurrentFormView?.Entity?.Name;

			string prefix = IsPreview ? "preview - " : null;

			#region Title

			string title = name ?? objectText;

			#endregion

			#region Dialog title

			string dialogTitle = prefix + formViewName;

			#endregion

			#region Initial text

			string initialText = string.IsNullOrEmpty(title) ? "?" : title[0].ToString();

			#endregion

			if (!Equals(Text, dialogTitle))
			{
				Text = dialogTitle;
			}

			if (!Equals(titleLabel.Text, title))
			{
				titleLabel.Text = title;
			}

			if (!Equals(initialLabel.Text, initialText))
			{
				initialLabel.Text = initialText;
			}
		}

		/// <summary>
		/// Runs on mouse-over of the initial label. With LoidAsPrimaryKey the tooltip shows the
		/// LOID and the time since the last update on two lines, otherwise the id and that time on
		/// one. Humanize(2) keeps two units, e.g. "3 hours, 5 minutes".
		/// </summary>
		private void updateInfo()
		{
			if (IsDisposed) return;

			if (Disposing) return;

			if (isDisposing) return;

			if (InvokeRequired)
			{
				Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
				BeginInvoke(new MethodInvoker(updateInfo));
				return;
			}

			Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoked");

			if (CurrentObject == null)
			{
				initialLabel.ToolTip = null;
				return;
			}

			var loid = CurrentObject.v_Loid._Value?.ToString("D");
			var id = CurrentObject.v_Id.ToTechnicalString();
			var updatedOn = CurrentObject.UpdatedOn;
			var updated = updatedOn.HasValue ? (DateTime.Now - updatedOn.Value).Humanize(2) : null;

			var tooltip = RuntimeSettings.LoidAsPrimaryKey ? loid + Environment.NewLine + updated : id + " " + updated;

			if (!Equals(initialLabel.ToolTip, tooltip))
			{
				initialLabel.ToolTip = tooltip;
			}
		}

		/// <summary>
		/// Only the active form updates its widgets; other forms return after the thread check.
		/// </summary>
		public void UpdateWidgetStates()
		{
			if (IsDisposed) return;

			if (Disposing) return;

			if (isDisposing) return;

			if (InvokeRequired)
			{
				Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
				BeginInvoke(new MethodInvoker(UpdateWidgetStates));
				return;
			}

			Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoked");

			if (ActiveForm != this)
			{
				Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", not active form");
				return;
			}

			var methodBegin = DateTime.Now;
			try
			{
				widgetContainer?.UpdateWidgetStates();
			}
			finally
			{
				Logging.LogDuration(MethodBase.GetCurrentMethod(), methodBegin, CurrentObject?.ToTechnicalString());
			}
		}

		/// <summary>
		/// A button whose view behavior has an enabling condition is disabled unless that bool
		/// property of the current object reads exactly true; null or a non-bool also disables it.
		/// Otherwise a button not requiring validity is enabled, and one requiring it follows
		/// IsValid. The dialog's OK button is handled last.
		/// </summary>
		public void UpdateBehaviorStates()
		{
			if (IsDisposed) return;

			if (Disposing) return;

			if (isDisposing) return;

			if (InvokeRequired)
			{
				Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
				BeginInvoke(new MethodInvoker(UpdateBehaviorStates));
				return;
			}

			Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoked");

			var methodBegin = DateTime.Now;

			try
			{
				foreach (var button in behaviorButtons.Union(additionalBehaviorButtons))
				{
					var viewBehavior = button.Tag as ViewBehavior;

					// enabling -> attribut.wert -> editormasken
					if (viewBehavior != null)
					{
						Attribute enablingCondition = viewBehavior.EnablingCondition;
						if (enablingCondition != null)
						{
							var result = Reflection.GetProperty(currentObject, enablingCondition.TechnicalName) as bool?;

							if (result != true)
							{
								button.Enabled = false;
								continue;
							}
						}
					}

					if (!button.RequiresValidity)
					{
						button.Enabled = true;
					}
					else if (button.Enabled != IsValid)
					{
						button.Enabled = IsValid;
					}
				}

				updateDialogButtonState();
			}
			finally
			{
				Logging.LogDuration(MethodBase.GetCurrentMethod(), methodBegin, CurrentObject?.ToTechnicalString());
			}
		}

		/// <summary>
		/// Non-dialog forms have no OK button. In dialogs the OK button follows IsValid, with
		/// matching text color, and is touched only when its state has to change.
		/// </summary>
		private void updateDialogButtonState()
		{
			if (!isDialog) return;

			if (IsValid && !buttonOk.Enabled)
			{
				buttonOk.Enabled = true;
				buttonOk.ForeColor = ColorPalette.LabelForeColor;
			}
			if (!IsValid && buttonOk.Enabled)
			{
				buttonOk.Enabled = false;
				buttonOk.ForeColor = ColorPalette.LabelForeColorDisabled;
			}
		}

		/// <summary>
		/// Entry point for widget buttons, with the same checks as a click: not a preview, an
		/// object shown, the button enabled and the behavior confirmed.
		/// </summary>
		public void ExecuteBehavior(Widget.WidgetBehaviorButton button, Object obj = null, IObjectAdministration admin = null)
		{
			if (IsPreview) return;

			if (CurrentObject == null) return;

			if (!button.Enabled) return;

			if (!button.ViewBehavior.Confirmed()) return;

			ExecuteBehavior(button.ViewBehavior, obj, admin);
		}

		/// <summary>
		/// Starts a behavior unless the same Behavior is already on the stack. The target defaults
		/// to the current object and the administration to this form. Unlike UpdateBehaviorStates,
		/// only a condition that reads exactly false stops the behavior here. The behavior stays on
		/// the stack while ExecuteBehavior(VoidNullMethod) saves, runs invokeBehavior and
		/// refreshes, and is popped even when this throws.
		/// </summary>
		public void ExecuteBehavior(ViewBehavior viewBehavior, Object obj = null, IObjectAdministration admin = null)
		{
			if (IsPreview) return;

			if (CurrentObject == null) return;

			if (behaviorStack.Contains(viewBehavior.Behavior)) return;

			currentBehaviorObject = obj ?? CurrentObject;
			currentObjectAdministration = admin ?? this;

			object behaviorCondition = Reflection.GetProperty(currentBehaviorObject, viewBehavior.EnablingCondition?.TechnicalName);
			if (behaviorCondition as bool? == false)
			{
				Log.Warning(MethodBase.GetCurrentMethod().Fullname() + ": execution for behavior " + viewBehavior.Behavior?.TechnicalName + " on " + currentBehaviorObject?.ToIdString() + " terminated due to enabling condition");
				return;
			}

			behaviorStack.Push(viewBehavior.Behavior);
			try
			{
				ExecuteBehavior(invokeBehavior);
			}
			finally
			{
				behaviorStack.Pop();
			}
		}

		/// <summary>
		/// True while the behavior is anywhere on the stack, nested calls included.
		/// </summary>
		public bool IsRunning(Behavior behavior)
		{
			return behaviorStack.Contains(behavior);
		}

		/// <summary>
		/// MinimumSize is taken from the computed layout before any saved size is restored, so the
		/// user cannot shrink the form below it. Dialogs and previews keep the computed size.
		/// </summary>
		private void updateSize()
		{
			updateTitleBar();
			updateHeight();
			updateWidth();
			updateMinimumSize();
			if (!isDialog && !IsPreview)
			{
				RestoreSize();
			}
		}

		/// <summary>
		/// A hidden title bar shrinks the top panel to two margins.
		/// </summary>
		private void updateTitleBar()
		{
			if (CurrentFormView?.HideTitleBar != true)
			{
				return;
			}

			topSidePanel.Height = 2 * GuiDefaults.Margin;
		}

		/// <summary>
		/// The empty bottom panel is hidden first so it does not count as overhead. E.g. a
		/// 401-pixel form holding a 287-pixel container has 114 overhead; a minimum content height
		/// of 200 then gives a height of 314.
		/// </summary>
		private void updateHeight()
		{
			if (widgetContainer == null)
			{
				return;
			}

			automaticSizeChangeOngoing = true;
			try
			{
				if (additionalBehaviorButtons == null || !additionalBehaviorButtons.Any())
				{
					hideAdditionalBehaviorPanel();
				}

				overheadHeight = Height - widgetContainer.Height;

				var minimum = widgetContainer.GetMinimumHeight() + overheadHeight;
				Height = minimum;
			}
			finally
			{
				automaticSizeChangeOngoing = false;
			}
		}

		/// <summary>
		/// Same scheme for the width, plus a margin on each side. E.g. a 701-pixel form holding a
		/// 571-pixel container has 130 overhead; a minimum of 400 gives 400 + 2m + 130.
		/// </summary>
		private void updateWidth()
		{
			if (widgetContainer == null)
			{
				return;
			}

			automaticSizeChangeOngoing = true;
			try
			{
				if (behaviorButtons == null || !behaviorButtons.Any())
				{
					hideBehaviorPanel();
				}

				overheadWidth = Width - widgetContainer.Width;

				var width = widgetContainer.GetMinimumWidth();

				var minimum = 2 * GuiDefaults.Margin + width + overheadWidth;
				Width = minimum;
			}
			finally
			{
				automaticSizeChangeOngoing = false;
			}
		}

		private void updateMinimumSize()
		{
			MinimumSize = new System.Drawing.Size(Width, Height);
		}

		/// <summary>
		/// Sets the panel width to zero and shrinks the form by its old width, 120 in the designer.
		/// </summary>
		private void hideBehaviorPanel()
		{
			var width = behaviorSidePanel.Width;
			behaviorSidePanel.Width = 0;
			Width = Width - width;
		}

		private void hideAdditionalBehaviorPanel()
		{
			var height = additionalBehaviorSidePanel.Height;
			additionalBehaviorSidePanel.Height = 0;
			Height = Height - height;
		}

		/// <summary>
		/// Rebuilds the button lists and the shortcut map from the form view. The right column
		/// starts at (2m, 0) and the bottom row at (2m, 2m), m being the margin.
		/// </summary>
		private void addBehaviors()
		{
			behaviorPanel.Controls.Clear();
			behaviorButtons.Clear();
			additionalBehaviorButtons.Clear();
			shortcutBehaviorButtons.Clear();

			currentBehaviorX = 2 * GuiDefaults.Margin;
			currentBehaviorY = 0;

			currentAdditionalBehaviorX = 2 * GuiDefaults.Margin;
			currentAdditionalBehaviorY = 2 * GuiDefaults.Margin;

			foreach (var viewBehavior in CurrentFormView.ViewBehaviors)
			{
				addBehavior(viewBehavior);
			}

			foreach (var viewBehavior in CurrentFormView.AdditionalViewBehaviors)
			{
				addAdditionalBehavior(viewBehavior);
			}
		}

		/// <summary>
		/// A right-aligned behavior docks to the bottom of the column with a spacer of two margins
		/// above it and leaves the Y position unchanged. Any other button advances Y by its height
		/// plus two margins, so 34-pixel buttons sit at 0, 34 + 2m, 68 + 4m.
		/// </summary>
		private void addBehavior(ViewBehavior viewBehavior)
		{
			var location = new System.Drawing.Point(currentBehaviorX, currentBehaviorY);

			var button = createBehaviorButton(viewBehavior, location, out KeyboardShortcut keyboardShortcut);

			if (viewBehavior.AlignRight == true)
			{
				button.Dock = DockStyle.Bottom;

				var spacer = new PanelControl
				{
					BorderStyle = BorderStyles.NoBorder,
					BackColor = System.Drawing.Color.White,
					Dock = DockStyle.Bottom,
					Height = 2 * GuiDefaults.Margin,
					Width = button.Width
				};

				behaviorPanel.Controls.Add(spacer);
			}
			else
			{
				currentBehaviorY += button.Height + 2 * GuiDefaults.Margin;
			}

			behaviorButtons.Add(button);
			behaviorPanel.Controls.Add(button);

			if (keyboardShortcut == null) return;

			if (shortcutBehaviorButtons.ContainsKey(keyboardShortcut)) return;

			shortcutBehaviorButtons.Add(keyboardShortcut, button);
		}

		/// <summary>
		/// Horizontal counterpart of addBehavior: right-aligned buttons dock to the right with a
		/// spacer two margins wide, the others advance X by their width plus two margins.
		/// </summary>
		private void addAdditionalBehavior(ViewBehavior viewBehavior)
		{
			var location = new System.Drawing.Point(currentAdditionalBehaviorX, currentAdditionalBehaviorY);

			var button = createBehaviorButton(viewBehavior, location, out KeyboardShortcut keyboardShortcut);

			if (viewBehavior.AlignRight == true)
			{
				button.Dock = DockStyle.Right;

				var spacer = new PanelControl
				{
					BorderStyle = BorderStyles.NoBorder,
					BackColor = System.Drawing.Color.White,
					Dock = DockStyle.Right,
					Height = button.Height,
					Width = 2 * GuiDefaults.Margin,
				};

				additionalBehaviorPanel.Controls.Add(spacer);
			}
			else
			{
				currentAdditionalBehaviorX += button.Width + 2 * GuiDefaults.Margin;
			}

			additionalBehaviorButtons.Add(button);
			additionalBehaviorPanel.Controls.Add(button);

			if (keyboardShortcut == null) return;

			if (shortcutBehaviorButtons.ContainsKey(keyboardShortcut)) return;

			shortcutBehaviorButtons.Add(keyboardShortcut, button);
		}

		/// <summary>
		/// The text is the caption followed by the shortcut in parentheses when there is one. The
		/// image comes from the view behavior, else from the image list. Preview buttons start
		/// disabled. Tag holds the view behavior, which the click path and UpdateBehaviorStates
		/// read back.
		/// </summary>
		private BehaviorButton createBehaviorButton(ViewBehavior viewBehavior, System.Drawing.Point location, out KeyboardShortcut keyboardShortcut)
		{
			keyboardShortcut = viewBehavior.KeyboardShortcut.ToKeyboardShortcut();
			string caption = viewBehavior.EffectiveCaption;
			string text = keyboardShortcut == null ? caption : $"{caption} ({keyboardShortcut})";

			var image = viewBehavior.Image != null ? viewBehavior.Image.GetImage(true) : BehaviorImageList.GetImage(validImageIndex(viewBehavior.ImageIndex));

			var button = new BehaviorButton
			{
				Image = image,
				Enabled = !IsPreview,
				Location = location,
				Name = viewBehavior.Behavior?.TechnicalName,
				Size = new System.Drawing.Size(114, 34),
				Tag = viewBehavior,
				Text = text,
				RequiresValidity = viewBehavior.RequiresValidity == true,
			};

			button.Click += behaviorButtonClick;

			return button;
		}

		/// <summary>
		/// Null and any index above MaxIndex become 0. With MaxIndex 20: 25 gives 0, null gives 0
		/// (null &gt; 20 is false, then ?? yields 0), 3 stays 3.
		/// </summary>
		private int validImageIndex(int? index)
		{
			return index > BehaviorImageList.MaxIndex ? 0 : index ?? 0;
		}

		private void behaviorButtonClick(object sender, EventArgs e)
		{
			var control = sender as BehaviorButton;
			if (control == null) return;

			executeBehavior(control);
		}

		/// <summary>
		/// Shared by button clicks and keyboard shortcuts; needs an enabled control tagged with a
		/// view behavior and the user's confirmation.
		/// </summary>
		private void executeBehavior(Control control)
		{
			if (IsPreview) return;

			if (CurrentObject == null) return;

			if (!control.Enabled) return;

			var viewBehavior = control.Tag as ViewBehavior;
			if (viewBehavior == null) return;

			if (!viewBehavior.Confirmed()) return;

			ExecuteBehavior(viewBehavior, null, null);
		}

		/// <summary>
		/// Runs the behavior on top of the stack by reflection under the behavior's technical name.
		/// Without a parameter entity the method gets the target and administration in batch mode.
		/// With one, a parameter form view is required, a new parameter object comes from the
		/// entity type's static NewObject, an optional "&lt;name&gt;_PrepareParameter" method can
		/// fill it and skip the dialog, and the method is called with it once the dialog is
		/// accepted. The parameter object is deleted in every case, and the current object raises
		/// Amended at the end.
		/// </summary>
		private void invokeBehavior()
		{
			var methodBegin = DateTime.Now;
			try
			{
				var behavior = behaviorStack.Peek();
				if (behavior == null) return;

				string method = behavior.TechnicalName;
				var parameterEntity = behavior.ParameterEntity;
				var parameterFormView = behavior.ParameterFormView;

				if (parameterEntity != null && parameterFormView == null)
				{
					// A parameter entity without a form view fails before any parameter object is
					// created.
					throw new Exception("missing form view in behavior " + behavior.TechnicalName + "for parameter " + parameterEntity.TechnicalName);
				}

				if (parameterEntity == null)
				{
					// In batch mode the Amended and Deleted handlers only register the object with
					// RuntimeSettings instead of refreshing or hiding the form.
					RuntimeSettings.StartBatchMode();
					try
					{
						lastBehaviorResult = Reflection.InvokeVoidMethod(currentBehaviorObject, method, currentObjectAdministration);
					}
					finally
					{
						RuntimeSettings.StopBatchMode();
					}
					return;
				}

				// E.g. a behavior named "Approve" with a parameter entity creates a fresh
				// parameter object and looks for "Approve_PrepareParameter" next.
				var parameterObject = Reflection.InvokeStaticMethod<Object>(parameterEntity.CodeType, "NewObject");
				try
				{
					bool showDialog = true;
					if (behavior.RunCodeForInitParameter == true)
					{
						try
						{
							// The prepare method's bool decides whether the dialog is shown. An
							// exception there cancels the behavior, and the inner message (or its
							// own, if it has no inner one) becomes the result shown to the user.
							showDialog = Reflection.InvokeBooleanMethod(currentBehaviorObject, method + "_" + "PrepareParameter", currentObjectAdministration, parameterObject);

							parameterObject.WriteToDatabase(true);
						}
						catch (Exception e)
						{
							lastBehaviorResult = string.IsNullOrWhiteSpace((e.InnerException ?? e).Message) ? null : (e.InnerException ?? e).Message;
							return;
						}
					}
					if (showDialog)
					{
						// The dialog form shows the behavior's name as its title and binds the
						// parameter object when it loads.
						var behaviorForm = new ObjectForm(parameterFormView, IsPreview, true) {name = behavior.Name};
						behaviorForm.prepareAsDialog(parameterObject);
						
						// Execution is marked as stopped while the modal dialog is open and marked
						// as running again on both outcomes.
						Application.InBehaviorExecution = false;
						ObjectService.StopBehaviorExecution();

						if (behaviorForm.ShowDialog(this) == DialogResult.Cancel)
						{
							// The start time is reset, so the duration log leaves out the time
							// spent in the dialog. Execution is marked as running again, as the
							// caller and an enclosing behavior expect.
							methodBegin = DateTime.Now;
							Application.InBehaviorExecution = true;
							ObjectService.StartBehaviorExecution();
							return;
						}

						// The accepted parameter is written before the behavior method reads it;
						// the restart of methodBegin leaves the dialog time out of the logged
						// duration.
						parameterObject.WriteToDatabase(true);
						methodBegin = DateTime.Now;
					}
					
					Application.InBehaviorExecution = true;
					ObjectService.StartBehaviorExecution();

					RuntimeSettings.StartBatchMode();
					try
					{
						lastBehaviorResult = Reflection.InvokeVoidMethod(currentBehaviorObject, method, currentObjectAdministration, parameterObject);
					}
					finally
					{
						RuntimeSettings.StopBatchMode();
					}
				}
				finally
				{
					// Deleted even when preparing fails, the dialog is cancelled or the behavior
					// throws.
					parameterObject.DeleteInDatabase();
				}
			}
			finally
			{
				// Raised on every outcome, so forms showing the object learn of changes made
				// before a failure.
				CurrentObject?.OnAmended();

				Logging.LogDuration(MethodBase.GetCurrentMethod(), methodBegin);
			}
		}

		/// <summary>
		/// Information box titled with the product name, showing a behavior's result text.
		/// </summary>
		private void showResult(string result)
		{
			XtraMessageBox.Show(result, Product.Name, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Builds a widget container from the form view and makes it the content panel's only
		/// control.
		/// </summary>
		private void addWidgets()
		{
			var methodBegin = DateTime.Now;

			try
			{
				widgetContainer = new WidgetLayout.WidgetContainer("ObjectForm " + name, this, CurrentFormView, IsPreview, false);

				contentSidePanel.Controls.Clear();
				contentSidePanel.Controls.Add(widgetContainer);
			}
			finally
			{
				Logging.LogDuration(MethodBase.GetCurrentMethod(), methodBegin);
			}
		}

		private void propagateCurrentObject()
		{
			var methodBegin = DateTime.Now;
			try
			{
				widgetContainer?.PropagateCurrentObject(CurrentObject);
			}
			finally
			{
				var addendum = CurrentObject?.ToIdString() + " using " + CurrentFormView?.ToIdString();
				Logging.LogDuration(MethodBase.GetCurrentMethod(), methodBegin, addendum);
			}
		}

		private void propagateAssureUpToDate()
		{
			var methodBegin = DateTime.Now;
			try
			{
				widgetContainer?.PropagateAssureUpToDate();
			}
			finally
			{
				var addendum = CurrentObject?.ToIdString() + " using " + CurrentFormView?.ToIdString();
				Logging.LogDuration(MethodBase.GetCurrentMethod(), methodBegin, addendum);
			}
		}

		/// <summary>
		/// Used by ValidateObject to give the object only to widgets of mandatory attributes before
		/// validity is read.
		/// </summary>
		private void propagateCurrentObjectToMandatoryWidgets()
		{
			var methodBegin = DateTime.Now;

			try
			{
				widgetContainer?.PropagateCurrentObjectToMandatoryWidgets(CurrentObject);
			}
			finally
			{
				Logging.LogDuration(MethodBase.GetCurrentMethod(), methodBegin, CurrentObject?.ToTechnicalString());
			}
		}

		/// <summary>
		/// Only a Widget as active control is asked to manage focus; other controls are left as
		/// they are.
		/// </summary>
		private void manageFocus()
		{
			var focusableObject = ActiveControl as Widget;
			if (focusableObject == null) return;

			focusableObject.ManageFocus();
		}

		#endregion

		#region Event handling

		#region Form events

		/// <summary>
		/// KeyPreview routes keys here before the focused widget. Behavior shortcuts win over the
		/// fixed keys. Escape closes with saving, Shift+Escape discards, Ctrl+Insert, Ctrl+N and
		/// Ctrl+Alt+Backspace create an item, Ctrl+PageUp and Ctrl+PageDown move through the list.
		/// KeyData must match exactly, so Ctrl+Shift+N does nothing, and a handled key never
		/// reaches the control.
		/// </summary>
		private void ObjectForm_KeyDown(object sender, KeyEventArgs e)
		{
			var keyboardShortcut = e.ToKeyboardShortcut();
			if (shortcutBehaviorButtons.TryGetValue(keyboardShortcut, out var button) && button != null)
			{
				executeBehavior(button);
				e.Handled = true;
				e.SuppressKeyPress = true;
				return;
			}

			switch (e.KeyData)
			{
				case Keys.Escape:
					closeForm();
					e.Handled = true;
					e.SuppressKeyPress = true;
					break;

				case Keys.Escape | Keys.Shift:
					closeFormDiscardAmendments();
					e.Handled = true;
					e.SuppressKeyPress = true;
					break;

				case Keys.Insert | Keys.Control:
				case Keys.N | Keys.Control:
				case Keys.Back | Keys.Control | Keys.Alt:
					createItem();
					e.Handled = true;
					e.SuppressKeyPress = true;
					break;

				case Keys.PageUp | Keys.Control:
					ActivatePreviousItem();
					e.Handled = true;
					e.SuppressKeyPress = true;
					break;

				case Keys.PageDown | Keys.Control:
					ActivateNextItem();
					e.Handled = true;
					e.SuppressKeyPress = true;
					break;
			}
		}

		/// <summary>
		/// On each activation the object is refreshed and the widgets reload, unless the form is
		/// closing, being disposed, a preview or empty.
		/// </summary>
		private void ObjectForm_Activated(object sender, EventArgs e)
		{
			if (isClosing) return;

			if (isDisposing) return;

			if (IsPreview) return;

			if (CurrentObject == null) return;

			CurrentObject.Refresh();

			refreshObject();
		}

		/// <summary>
		/// Previews close as soon as they lose focus. Other forms commit widget edits and save an
		/// amended object unless amendments are being discarded. Nothing happens while widgets
		/// cannot commit or a behavior is executing.
		/// </summary>
		private void ObjectForm_Deactivate(object sender, EventArgs e)
		{
			if (isClosing) return;

			if (isDisposing) return;
			
			if (!Visible) return;

			var methodBegin = DateTime.Now;
			try
			{
				if (IsPreview)
				{
					Close();
					return;
				}

				if (CurrentObject == null)
				{
					return;
				}

				if (hasUncommittableWidgets())
				{
					return;
				}

				if (Application.InBehaviorExecution)
				{
					return;
				}

				commitChanges();

				if (!CurrentObject.IsAmended())
				{
					return;
				}

				if (!discardAmendments)
				{
					SaveAmendments();
				}
			}
			finally
			{
				Logging.LogDuration(MethodBase.GetCurrentMethod(), methodBegin, CurrentObject?.ToTechnicalString());
			}
		}

		/// <summary>
		/// A user close of a regular form is cancelled and the form is only hidden through unshow.
		/// Previews, dialogs and closes for other reasons go on to FormClosed, which disposes the
		/// form.
		/// </summary>
		private void ObjectForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (IsPreview) return;

			if (isDialog) return;

			if (e.CloseReason != CloseReason.UserClosing) return;

			e.Cancel = true;
			unshow();
		}

		/// <summary>
		/// Commits and saves (unless discarding) and saves a dirty location or size. It reloads the
		/// object when amendments are discarded, drops the event subscriptions and clears the
		/// object, which also empties the widgets. The flags are reset at the end so the next
		/// showing starts clean.
		/// </summary>
		private void unshow()
		{
			var methodBegin = DateTime.Now;

			isClosing = true;

			try
			{
				CommitChanges();

				if (locationDirty)
				{
					locationDirty = false;

					SaveCurrentLocation();
				}

				if (sizeDirty)
				{
					sizeDirty = false;

					SaveCurrentSize();
				}

				if (CurrentObject != null)
				{
					if (discardAmendments) CurrentObject.Refresh(true);

					CurrentObject.Amended -= currentObjectAmended;
					CurrentObject.Deleted -= currentObjectDeleted;

					CurrentObject = null;
				}

				Hide();
			}
			finally
			{
				isClosing = false;
				discardAmendments = false;

				Logging.LogDuration(MethodBase.GetCurrentMethod(), methodBegin, CurrentObject?.ToTechnicalString());
			}
		}

		/// <summary>
		/// Focus goes back to the list, else to the originating form, else to the entry points
		/// form; then the form is unregistered and disposed.
		/// </summary>
		private void ObjectForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			var methodBegin = DateTime.Now;
			try
			{
				IFocusable caller = objectList ?? origin ?? Application.MyEntryPointsForm;
				if (caller != null)
				{
					caller.Focus();
				}

				ObjectAdministration.UnregisterForm(this);

				Dispose();
			}
			finally
			{
				Logging.LogDuration(MethodBase.GetCurrentMethod(), methodBegin, CurrentObject?.ToTechnicalString());
			}
		}

		/// <summary>
		/// Widgets are disposed before their container, and the field is cleared so later null
		/// checks skip the container.
		/// </summary>
		private void disposeWidgets()
		{
			widgetContainer?.DisposeWidgets();
			widgetContainer?.Dispose();
			widgetContainer = null;
		}

		/// <summary>
		/// For dialogs the title bar, buttons and size change first, MinimumSize is taken from the
		/// grown size, and only then is the parameter object bound and subscribed to. Every form is
		/// then checked against the database and brought to the front after a short delay.
		/// </summary>
		private void ObjectForm_Load(object sender, EventArgs e)
		{
			var methodBegin = DateTime.Now;

			try
			{
				if (isDialog)
				{
					automaticSizeChangeOngoing = true;
					try
					{
						modifyDialogTitleBar();

						addDialogButtons();

						updateDialogSize();

						updateMinimumSize();

						CurrentObject = dialogObject;
						CurrentObject.Amended += currentObjectAmended;
						currentObject.Deleted += currentObjectDeleted;
					}
					finally
					{
						automaticSizeChangeOngoing = false;
					}
				}

				if (IsPreview)
				{
					MinimizeBox = false;
					MaximizeBox = false;
				}

				AssureUpToDate();

				ThreadPool.QueueUserWorkItem(bringToFrontAsync);
			}
			finally
			{
				Logging.LogDuration(MethodBase.GetCurrentMethod(), methodBegin);
			}
		}

		/// <summary>
		/// Waits on a pool thread so the window is brought forward about 200 ms after Load, then
		/// hands over to the UI thread.
		/// </summary>
		private void bringToFrontAsync(object state)
		{
			Thread.Sleep(200);
			bringToFront();
		}

		private void bringToFront()
		{
			if (InvokeRequired)
			{
				// A form closed within these 200 ms has no handle left to post to.
				if (!IsHandleCreated) return;
				BeginInvoke(new MethodInvoker(bringToFront));
				return;
			}

			// Failures of the foreground and focus calls are swallowed; the form stays where it
			// is.
			try
			{
				SetForegroundWindow(Handle);
				Focus();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// A deleted object hides the form through unshow on the UI thread. Hidden or disposing
		/// forms and running refreshes ignore the event, and in batch mode the object is only
		/// registered with RuntimeSettings.
		/// </summary>
		private void currentObjectDeleted(object sender, EventArgs e)
		{
			if (isDisposing) return;

			if (IsDisposed) return;

			if (!Visible) return;

			if (updateOngoing) return;

			if (RuntimeSettings.BatchMode)
			{
				RuntimeSettings.RegisterAmendedObject(CurrentObject);
				return;
			}

			if (InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(() => currentObjectDeleted(sender, e)));
				return;
			}

			unshow();
		}

		/// <summary>
		/// Amendments are debounced. The first one starts a 200 ms one-shot timer, and further ones
		/// are dropped until it has run, since that single refresh covers them. Batch mode only
		/// registers the object, and hidden or disposing forms ignore the event.
		/// </summary>
		private void currentObjectAmended(object sender, EventArgs e)
		{
			Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", " + CurrentFormView?.ToIdString() + " started...");

			if (isDisposing) return;

			if (IsDisposed) return;

			if (!Visible) return;

			if (updateOngoing)
			{
				Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", " + CurrentFormView?.ToIdString() + ": updateOngoing");
				return;
			}

			if (RuntimeSettings.BatchMode)
			{
				Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", " + CurrentFormView?.ToIdString() + ": RuntimeSettings.BatchMode " + CurrentObject?.ToIdString());
				RuntimeSettings.RegisterAmendedObject(CurrentObject);
				return;
			}

			Log.Verbose("CurrentObject.Amended => " + MethodBase.GetCurrentMethod().Fullname() + ", " + CurrentFormView?.ToIdString() + ", invoked");

			if (CurrentObject == null)
			{
				Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", " + CurrentFormView?.ToIdString() + ": CurrentObject is invalid");
				return;
			}

			if (refreshTimerRunning)
			{
				Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", " + CurrentFormView?.ToIdString() + ": refreshTimerRunning");
				return;
			}

			refreshTimerRunning = true;

			// Kept until it has fired; an unreferenced timer may be collected before that.
			refreshTimer?.Dispose();
			// Change(200, -1) fires once after 200 ms; -1 disables repetition.
			refreshTimer = new System.Threading.Timer(refreshObjectAsync);
			refreshTimer.Change(200, -1);
		}

		/// <summary>
		/// Runs on a timer thread, where refreshObject only posts itself to the UI thread, so the
		/// flag is cleared once the refresh is posted rather than after it completes.
		/// </summary>
		private void refreshObjectAsync(object state)
		{
			try
			{
				refreshObject();
			}
			finally
			{
				Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", " + CurrentFormView?.ToIdString() + " finished");
				refreshTimerRunning = false;
			}
		}

		#endregion

		#region Window controls events

		/// <summary>
		/// False when there is no widget container.
		/// </summary>
		private bool hasUncommittableWidgets()
		{
			return widgetContainer?.HasUncommittableWidgets() == true;
		}

		private bool hasWidgetsInChange()
		{
			return widgetContainer?.HasWidgetsInChange() == true;
		}

		/// <summary>
		/// Moves widget values into the object; saving is left to SaveAmendments.
		/// </summary>
		private void commitChanges()
		{
			var methodBegin = DateTime.Now;
			try
			{
				widgetContainer?.CommitChanges();
			}
			finally
			{
				Logging.LogDuration(MethodBase.GetCurrentMethod(), methodBegin, CurrentObject?.ToTechnicalString());
			}
		}

		private void closeForm()
		{
			if (isClosing) return;

			isClosing = true;
			unshow();
		}

		/// <summary>
		/// The flag is set before the closing check, and unshow reads it in CommitChanges and when
		/// deciding to reload the object.
		/// </summary>
		private void closeFormDiscardAmendments()
		{
			discardAmendments = true;

			if (isClosing) return;

			isClosing = true;
			unshow();
		}

		/// <summary>
		/// The current object is saved before the list adds a row through this form, then the first
		/// widget gets the focus and the current object is refreshed.
		/// </summary>
		private void createItem()
		{
			if (IsPreview) return;

			SaveAmendments();
			objectList?.AddRowUsing(this);

			widgetContainer?.FocusFirstWidget();
			CurrentObject.Refresh();
		}

		#endregion

		#region Control events

		/// <summary>
		/// Debounces resizing: the first SizeChanged starts a 200 ms one-shot timer, later events
		/// are ignored until it runs, and the layout then uses the size at that moment.
		/// </summary>
		private void objectFormSizeChanged(object sender, EventArgs e)
		{
			if (handlingSizeChange) return;

			handlingSizeChange = true;

			sizeChangeTimer?.Dispose();
			sizeChangeTimer = new System.Threading.Timer(onSizeChanged);
			sizeChangeTimer.Change(200, -1);
		}

		/// <summary>
		/// Runs on a timer thread and posts itself to the UI thread, unless the window has no
		/// handle. There it fits the widgets into the content area, except while minimized or while
		/// this code resizes the form itself.
		/// </summary>
		private void onSizeChanged(object state)
		{
			if (InvokeRequired)
			{
				Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
				if (!IsHandleCreated) return;
				BeginInvoke(new MethodInvoker(() => onSizeChanged(state)));
				return;
			}

			Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + " started...");

			// Cleared before the early returns, so the next SizeChanged starts a relayout again.
			handlingSizeChange = false;

			if (widgetContainer == null) return;

			if (WindowState == FormWindowState.Minimized) return;

			if (automaticSizeChangeOngoing) return;

			automaticSizeChangeOngoing = true;
			try
			{
				widgetContainer.ApplyWidth(WidgetAreaWidth);
				widgetContainer.ApplyHeight(WidgetAreaHeight);
			}
			finally
			{
				automaticSizeChangeOngoing = false;
				Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + " done.");
			}
		}

		/// <summary>
		/// Each time the form becomes visible a new checkUpdate loop starts; the loop ends after
		/// the form is hidden.
		/// </summary>
		private void ObjectForm_VisibleChanged(object sender, EventArgs e)
		{
			if (Visible)
			{
				ThreadPool.QueueUserWorkItem(checkUpdate);
			}
		}

		/// <summary>
		/// The tooltip is computed on hover, so the elapsed time is current.
		/// </summary>
		private void initialLabel_MouseEnter(object sender, EventArgs e)
		{
			updateInfo();
		}

		/// <summary>
		/// Copies the LOID or, without LoidAsPrimaryKey, the id formatted "0", e.g. 42 gives "42".
		/// </summary>
		private void initialLabel_DoubleClick(object sender, EventArgs e)
		{
			SetClipboardText(RuntimeSettings.LoidAsPrimaryKey ? CurrentObject.Loid?.ToString("D") : CurrentObject.Id?.ToString("0"));
		}

		#endregion

		#endregion

		#region useful helpers

		#region Exported methods section

		#region IObjectAdministration members

		void IObjectAdministration.Close() => Close();

		#endregion

		#region IFocusabale members

		bool IFocusable.Focus() => Focus();

		#endregion

		/// <summary>
		/// Parameterless void method; ExecuteBehavior(VoidNullMethod) wraps such a method with
		/// saving and refreshing.
		/// </summary>
		public delegate void VoidNullMethod();

		/// <summary>
		/// isDisposing is set before the IsDisposed check, so calls that are already queued return
		/// early even on a second Dispose. The form is hidden, unsubscribed and stripped of its
		/// widgets before the base dispose. The title is read first for the duration log.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			isDisposing = true;
			if (IsDisposed) return;

			var title = Text;

			var methodBegin = DateTime.Now;

			try
			{
				Visible = false;

				if (CurrentObject != null)
				{
					CurrentObject.Amended -= currentObjectAmended;
					currentObject.Deleted -= currentObjectDeleted;
				}

				disposeWidgets();

				if (disposing && components != null)
				{
					components.Dispose();
				}
				base.Dispose(disposing);
			}
			finally
			{
				Logging.LogDuration(MethodBase.GetCurrentMethod(), methodBegin, title);
			}
		}

		/// <summary>
		/// Win32 call that brings the window to the foreground.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);

		/// <summary>
		/// The single-instance message from InstanceMutex shows, restores and brings this window
		/// forward. A system restore command sets the normal state, clears TopMost and is not
		/// passed to the base handler.
		/// </summary>
		protected override void WndProc(ref Message message)
		{
			if (message.Msg == InstanceMutex.BringToFrontWindowMessage)
			{
				Show();
				this.Restore();
				SetForegroundWindow(Handle);
				return;
			}

			if (message.Msg == WmSysCommand)
			{
				if ((int)message.WParam == ScRestore)
				{
					WindowState = FormWindowState.Normal;
					TopMost = false;

					return;
				}
			}

			base.WndProc(ref message);
		}

		#region Method to reopen the form

		/// <summary>
		/// Closes and disposes this form, then opens the same object, list and custom name again
		/// through the form view, with this form as origin.
		/// </summary>
		public void Reopen()
		{
			var shownObject = CurrentObject;
			Close();
			Dispose();

			CurrentFormView.Show(shownObject, objectList, name, this);
		}

		#endregion

		#region Methods to access a single widget

		/// <summary>
		/// Returns null when no widget container exists or no widget of that type matches.
		/// </summary>
		public T GetFirstWidget<T>(string attributeName) where T : Widget
		{
			return widgetContainer?.GetFirstWidget<T>(attributeName);
		}

		/// <summary>
		/// The references widget itself serves as the object list.
		/// </summary>
		public IObjectList GetObjectList(string attributeName)
		{
			return GetFirstWidget<ReferencesWidget>(attributeName);
		}

		#endregion

		/// <summary>
		/// Binds an object on the UI thread. Old event subscriptions are removed; list, custom name
		/// and origin replace earlier values only when given, and a read-only list makes the form
		/// read-only for good. The object must derive from Object, else the cast throws. Its
		/// transient values are reset and events subscribed before assignment. The TopMost toggle
		/// brings the window forward without leaving it on top.
		/// </summary>
		public void ShowObject(object obj, IObjectList list, string customName = null, IFocusable originatedFrom = null)
		{
			if (InvokeRequired)
			{
				Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoke required");

				BeginInvoke((MethodInvoker) (() => { ShowObject(obj, list, customName, originatedFrom); }));

				return;
			}

			Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoked");

			var methodBegin = DateTime.Now;
			try
			{
				if (CurrentObject != null)
				{
					CurrentObject.Amended -= currentObjectAmended;
					CurrentObject.Deleted -= currentObjectDeleted;
				}

				objectList = list;
				if (objectList?.ReadOnly == true)
				{
					readOnly = true;
				}

				if (!string.IsNullOrEmpty(customName))
				{
					name = customName;
				}

				if (originatedFrom != null)
				{
					origin = originatedFrom;
				}

				var currentObject = (Object) obj;
				currentObject.ResetTransientValues();

				currentObject.Amended += currentObjectAmended;
				currentObject.Deleted += currentObjectDeleted;

				CurrentObject = currentObject;

				manageFocus();

				#region Bring to front

				TopMost = true;
				Focus();
				BringToFront();
				TopMost = false;

				#endregion
			}
			finally
			{
				Logging.LogDuration(MethodBase.GetCurrentMethod(), methodBegin, CurrentObject?.ToTechnicalString());
			}
		}

		/// <summary>
		/// Finds the form view by name among the object's entity's form views and shows the
		/// reloaded object through it, with this form as origin. A null object or an empty name
		/// does nothing; a non-Object or an unknown view name throws.
		/// </summary>
		public void ShowObject(object obj, string formViewName, IObjectList list = null, string customName = null)
		{
			if (InvokeRequired)
			{
				Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoke required");

				BeginInvoke((MethodInvoker) (() =>
				{
					ShowObject(obj, formViewName, list, customName);
				}));

				return;
			}

			Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoked");

			var methodBegin = DateTime.Now;
			try
			{
				if (obj == null) return;

				if (string.IsNullOrEmpty(formViewName)) return;

				if (!(obj is Object currentObject))
				{
					throw new Exception(string.Format("Object \"{0}\" cannot be displayed.", obj));
				}

				var formView = currentObject.Entity?
					.FormViews?
					.FirstOrDefault(x => Equals(x.Name, formViewName));

				if (formView == null)
				{
					throw new Exception("Form view \"" + formViewName + "\" not found.");
				}

				currentObject.ReadFromDatabase();
				formView.Show(currentObject, list, customName, this);
			}
			finally
			{
				Logging.LogDuration(MethodBase.GetCurrentMethod(), methodBegin, CurrentObject?.ToTechnicalString());
			}
		}

		/// <summary>
		/// Previews keep their icon and position; other forms take the application icon and their
		/// saved location.
		/// </summary>
		protected override void OnLoaded()
		{
			if (IsPreview) return;

			Icon = Application.Icon;

			RestoreLocation();
		}

		/// <summary>
		/// Background checks are paused and not resumed here. The object becomes the current
		/// object, which also runs auto-start behaviors, and only mandatory widgets receive it
		/// before validity is read.
		/// </summary>
		public bool ValidateObject(object obj)
		{
			var methodBegin = DateTime.Now;

			try
			{
				PauseCheckUpdate();

				CurrentObject = (Object) obj;
				propagateCurrentObjectToMandatoryWidgets();

				return IsValid;
			}
			finally
			{
				Logging.LogDuration(MethodBase.GetCurrentMethod(), methodBegin, CurrentObject?.ToTechnicalString());
			}
		}

		/// <summary>
		/// Commits widget edits and saves embedded objects first; the object itself is written only
		/// when amended. The title is refreshed on every path because the object's text may have
		/// changed.
		/// </summary>
		public void SaveAmendments()
		{
			if (CurrentObject == null)
			{
				return;
			}

			var methodBegin = DateTime.Now;

			try
			{
				commitChanges();
				widgetContainer?.SaveEmbeddedObjects();

				if (!CurrentObject.IsAmended())
				{
					return;
				}

				CurrentObject.WriteToDatabase(true);
			}
			finally
			{
				updateTitle();

				Logging.LogDuration(MethodBase.GetCurrentMethod(), methodBegin, CurrentObject?.ToTechnicalString());
			}
		}

		/// <summary>
		/// Saves pending edits before the behavior runs and writes any amendments it leaves behind.
		/// InBehaviorExecution is cleared only when at most one behavior is on the stack, which
		/// still holds the finishing behavior: with A calling B, B ends at count 2 and the flag
		/// stays, A ends at count 1 and clears it. A result is shown only if nothing was thrown.
		/// </summary>
		public void ExecuteBehavior(VoidNullMethod method)
		{
			Application.InBehaviorExecution = true;
			ObjectService.StartBehaviorExecution();
			lastBehaviorResult = null;

			try
			{
				SaveAmendments();
				try
				{
					method();
				}
				finally
				{
					if (CurrentObject?.IsAmended() == true)
					{
						CurrentObject.WriteToDatabase(true);
					}
				}
			}
			finally
			{
				ObjectService.StopBehaviorExecution();
				if (behaviorStack.Count <= 1)
				{
					Application.InBehaviorExecution = false;
				}
				refreshObject();
			}

			if (string.IsNullOrEmpty(lastBehaviorResult))
			{
				return;
			}
			showResult(lastBehaviorResult);
		}

		#region Navigation

		/// <summary>
		/// False without an object list.
		/// </summary>
		public bool HasPreviousItem()
		{
			return objectList?.HasPreviousItem() ?? false;
		}

		public bool HasNextItem()
		{
			return objectList?.HasNextItem() ?? false;
		}

		/// <summary>
		/// Saves the current object before moving, and gives the focus back to the previously
		/// active control on every path.
		/// </summary>
		public void ActivatePreviousItem()
		{
			if (InvokeRequired)
			{
				Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
				BeginInvoke(new MethodInvoker(ActivatePreviousItem));
				return;
			}

			Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoked");

			var methodBegin = DateTime.Now;
			var activeControl = ActiveControl;

			try
			{
				SaveAmendments();

				if (!HasPreviousItem()) return;

				objectList?.ActivatePreviousRowUsing(this);
			}
			finally
			{
				activeControl?.Focus();

				Logging.LogDuration(MethodBase.GetCurrentMethod(), methodBegin, CurrentObject?.ToTechnicalString());
			}
		}

		/// <summary>
		/// Mirror of ActivatePreviousItem towards the next row.
		/// </summary>
		public void ActivateNextItem()
		{
			if (InvokeRequired)
			{
				Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
				BeginInvoke(new MethodInvoker(ActivateNextItem));
				return;
			}

			Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoked");

			var methodBegin = DateTime.Now;
			var activeControl = ActiveControl;

			try
			{
				SaveAmendments();

				if (!HasNextItem()) return;

				objectList?.ActivateNextRowUsing(this);
			}
			finally
			{
				activeControl?.Focus();

				Logging.LogDuration(MethodBase.GetCurrentMethod(), methodBegin, CurrentObject?.ToTechnicalString());
			}
		}

		#endregion

		/// <summary>
		/// Closes this form, then ends the message loops of the whole application.
		/// </summary>
		public void Quit()
		{
			Close();
			System.Windows.Forms.Application.Exit();
		}

		/// <summary>
		/// Shows a modal preview of a form view, disposed once closed. An argument that is not a
		/// FormView gives an empty form.
		/// </summary>
		public void ShowPreview(object formView)
		{
			if (InvokeRequired)
			{
				Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
				BeginInvoke(new MethodInvoker(() => ShowPreview(formView)));
				return;
			}

			Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoked");

			using (var previewForm = new ObjectForm(formView as FormView, true, false))
			{
				previewForm.ShowDialog();
			}
		}

		public bool IsDisabled() => false; // Implements IObjectAdministration.IsDisabled

		/// <summary>
		/// Read-only for previews, read-only form views and read-only source lists.
		/// </summary>
		public bool IsReadOnly() // Implements IObjectAdministration.IsReadOnly
		{
			if (IsPreview) return true;
			if (CurrentFormView?.ReadOnly == true) return true;
			if (readOnly) return true;
			return false;
		}

		/// <summary>
		/// Sets the clipboard's contents to the specified textstring.
		/// </summary>
		public void SetClipboardText(string text)
		{
			// Empty or null text leaves the clipboard unchanged.
			if (string.IsNullOrEmpty(text)) return;

			// The clipboard needs an STA thread, so the text is set on a dedicated thread and the
			// caller waits for it. A failure there is thrown here, on the caller's thread.
			Exception error = null;
			var thread = new Thread(() => { try { Clipboard.SetText(text); } catch (Exception e) { error = e; } });
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();
			if (error != null) throw new Exception("failed to copy to the clipboard", error);
		}

		/// <summary>
		/// Looks up the first User whose UserName matches the current login and queries it on every
		/// read; null when none matches.
		/// </summary>
		public int? CurrentUserId => Object.FirstObjectByValueLike<User>("UserName", UserEnvironment.CurrentUserName())?.Id;

		#region Check if the form and it's objects are up to date

		/// <summary>
		/// On the UI thread and only for a visible form with an object. An object reported invalid
		/// hides the form, a changed one is reloaded and raises Amended, and then the widgets check
		/// themselves. The title is refreshed on every path.
		/// </summary>
		public void AssureUpToDate()
		{
			if (IsDisposed) return;

			if (Disposing) return;

			if (isDisposing) return;

			if (InvokeRequired)
			{
				Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoke required");

				BeginInvoke(new MethodInvoker(AssureUpToDate));

				return;
			}

			Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoked");

			var methodBegin = DateTime.Now;

			try
			{
				if (!Visible) return;

				if (CurrentObject == null) return;

				CurrentObject.Check(out bool invalid, out bool changed);

				if (invalid)
				{
					unshow();

					return;
				}

				if (changed)
				{
					CurrentObject.ReadFromDatabase();
					CurrentObject.OnAmended();
				}

				widgetContainer?.AssureUpToDate();
			}
			finally
			{
				updateTitle();

				Logging.LogDuration(MethodBase.GetCurrentMethod(), methodBegin, CurrentObject?.ToTechnicalString());
			}
		}

		#endregion

		#endregion

		#region Item list helpers

		/// <summary>
		/// The row helpers act on the first references widget bound to the attribute name and do
		/// nothing, or return null, when there is none.
		/// </summary>
		public void ActivateSelectedRow(string attributeName)
		{
			GetFirstWidget<ReferencesWidget>(attributeName)?.ActivateSelectedRow();
		}

		/// <summary>
		/// An obj that is not an Object is passed on as null.
		/// </summary>
		public object AddRow(string attributeName, object obj, bool activate = true)
		{
			return GetFirstWidget<ReferencesWidget>(attributeName)?.AddRow(obj as Object, activate);
		}

		public object AddRow(string attributeName, bool activate = true)
		{
			return GetFirstWidget<ReferencesWidget>(attributeName)?.AddRow(activate);
		}

		public void DeleteSelectedRow(string attributeName)
		{
			GetFirstWidget<ReferencesWidget>(attributeName)?.DeleteSelectedRow();
		}

		public void MoveUpSelectedRow(string attributeName)
		{
			GetFirstWidget<ReferencesWidget>(attributeName)?.MoveUpSelectedRow();
		}

		public void MoveDownSelectedRow(string attributeName)
		{
			GetFirstWidget<ReferencesWidget>(attributeName)?.MoveDownSelectedRow();
		}

		public object SelectedRow(string attributeName)
		{
			return GetFirstWidget<ReferencesWidget>(attributeName)?.SelectedObject;
		}

		public void MoveUpSelection(string attributeName)
		{
			GetFirstWidget<ReferencesWidget>(attributeName)?.MoveUpSelection();
		}

		public void MoveDownSelection(string attributeName)
		{
			GetFirstWidget<ReferencesWidget>(attributeName)?.MoveDownSelection();
		}

		public void SelectRow(string attributeName, int index)
		{
			GetFirstWidget<ReferencesWidget>(attributeName)?.Select(index);
		}

		#endregion

		#region async methods

		#region Sync

		// Sync
		public void Await(IList<VoidBackgroundWorkerMethod> methods)
		{
			// Opens one progress form per method, stacked on screen, then pumps window messages
			// until every one has closed. awaitCount is set before any form opens, so an early
			// close cannot end the wait too soon.
			if (methods == null || !methods.Any()) return;

			var index = 0;
			var max = methods.Count;

			awaitCount = max;
			foreach (var method in methods)
			{
				RunAsync(method, index++, max);
			}
			while (awaitCount > 0)
			{
				System.Windows.Forms.Application.DoEvents();
			}
		}

		/// <summary>
		/// Modal progress form at the stacked position; any result other than OK rethrows the
		/// form's exception here.
		/// </summary>
		public void Await(VoidBackgroundWorkerMethod method, int index, int max)
		{
			using (var progressForm = new ProgressForm(this, method))
			{
				progressForm.Location = getLocation(progressForm, index, max);
				progressForm.StartPosition = FormStartPosition.Manual;

				if (progressForm.ShowDialog() != DialogResult.OK) throw progressForm.Exception;
			}
		}

		// Sync
		public void Await(VoidBackgroundWorkerMethod method)
		{
			// Modal and unpositioned; failures are rethrown as in the positioned overload.
			using (var progressForm = new ProgressForm(this, method))
			{
				if (progressForm.ShowDialog() != DialogResult.OK) throw progressForm.Exception;
			}
		}

		// Sync
		public void Await(VoidBackgroundWorkerParamMethod method, object param)
		{
			using (var progressForm = new ProgressForm(this, method, param))
			{
				if (progressForm.ShowDialog() != DialogResult.OK) throw progressForm.Exception;
			}
		}

		#endregion

		#region Async 

		// Async
		public void RunAsync(VoidBackgroundWorkerMethod method, int index, int max)
		{
			// Non-modal progress form; its Closed event lowers awaitCount for Await(IList).
			var progressForm = new ProgressForm(this, method)
			{
				StartPosition = FormStartPosition.Manual
			};
			progressForm.Location = getLocation(progressForm, index, max);
			progressForm.Show();
			progressForm.Closed += progressFormClosed;
		}

		/// <summary>
		/// Lowers the count under a lock, then shows a failed method's exception in a modal error
		/// form.
		/// </summary>
		private void progressFormClosed(object sender, EventArgs e)
		{
			lock (this)
			{
				awaitCount--;
			}

			var progressForm = sender as ProgressForm;
			if (progressForm == null)
				return;

			if (progressForm.Exception == null)
				return;

			var exceptionForm = new ExceptionForm(progressForm.Exception);

			exceptionForm.ShowDialog();
		}

		/// <summary>
		/// Centers the control horizontally and stacks max controls as a block centered vertically,
		/// index picking the slot. A 1080-pixel screen at Y 0 with 100-pixel forms and max 3 gives
		/// y = 540 - 150 + 100 * index, i.e. 390, 490, 590.
		/// </summary>
		private System.Drawing.Point getLocation(Control control, int index, int max)
		{
			var screenBounds = Screen.FromControl(this).Bounds;

			var x = screenBounds.X + screenBounds.Width / 2 - control.Width / 2;
			var y = screenBounds.Y + screenBounds.Height / 2  - control.Height * max / 2 + control.Height * index;

			return new System.Drawing.Point(x, y);
		}

		// Async
		public void RunAsync(VoidBackgroundWorkerMethod method)
		{
			// Non-modal and centered on the screen; it is not counted by Await(IList).
			var progressForm = new ProgressForm(this, method)
			{
				StartPosition = FormStartPosition.CenterScreen
			};
			progressForm.Show();
		}
		// Async
		public void RunAsync(VoidBackgroundWorkerParamMethod method, object param)
		{
			var progressForm = new ProgressForm(this, method, param)
			{
				StartPosition = FormStartPosition.CenterScreen
			};
			progressForm.Show();
		}

		#endregion

		#endregion

		public void PauseCheckUpdate()
		{
			checkUpdatePaused = true;
		}

		/// <summary>
		/// Previews stay paused; other forms resume.
		/// </summary>
		public void ResumeCheckUpdate()
		{
			checkUpdatePaused = IsPreview;
		}

		#region IObjectAdministration members

		public void UpdateTitle()
		{
			updateTitle();
		}

		/// <summary>
		/// Commits widget edits, then saves unless amendments are being discarded.
		/// </summary>
		public void CommitChanges()
		{
			commitChanges();
			if (!discardAmendments)
			{
				SaveAmendments();
			}
		}

		#endregion

		#endregion

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Designer-built layout: top title panel, right behavior column, bottom button row, margin
		/// panels and the content panel. KeyPreview is on so ObjectForm_KeyDown sees keys first,
		/// and the form's event handlers are wired at the end.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ObjectForm));
			this.topSidePanel = new DevExpress.XtraEditors.SidePanel();
			this.titleLabel = new DevExpress.XtraEditors.LabelControl();
			this.initialLabel = new DevExpress.XtraEditors.LabelControl();
			this.bottomSidePanel = new DevExpress.XtraEditors.SidePanel();
			this.behaviorSidePanel = new DevExpress.XtraEditors.SidePanel();
			this.behaviorPanel = new DevExpress.XtraEditors.XtraScrollableControl();
			this.leftHandSidePanel = new DevExpress.XtraEditors.SidePanel();
			this.rightHandSidePanel = new DevExpress.XtraEditors.SidePanel();
			this.contentSidePanel = new DevExpress.XtraEditors.SidePanel();
			this.toolTipController = new DevExpress.Utils.ToolTipController(this.components);
			this.additionalBehaviorSidePanel = new DevExpress.XtraEditors.SidePanel();
			this.additionalBehaviorPanel = new DevExpress.XtraEditors.XtraScrollableControl();
			this.topSidePanel.SuspendLayout();
			this.behaviorSidePanel.SuspendLayout();
			this.additionalBehaviorSidePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// topSidePanel
			// 
			this.topSidePanel.AllowResize = false;
			this.topSidePanel.Appearance.BackColor = System.Drawing.Color.White;
			this.topSidePanel.Appearance.Options.UseBackColor = true;
			this.topSidePanel.BorderThickness = 0;
			this.topSidePanel.Controls.Add(this.titleLabel);
			this.topSidePanel.Controls.Add(this.initialLabel);
			this.topSidePanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.topSidePanel.Location = new System.Drawing.Point(5, 0);
			this.topSidePanel.Name = "topSidePanel";
			this.topSidePanel.Size = new System.Drawing.Size(691, 69);
			this.topSidePanel.TabIndex = 2;
			this.topSidePanel.TabStop = false;
			// 
			// titleLabel
			// 
			this.titleLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.titleLabel.Appearance.Font = new System.Drawing.Font("Verdana", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.titleLabel.Appearance.Options.UseFont = true;
			this.titleLabel.AutoEllipsis = true;
			this.titleLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
			this.titleLabel.Location = new System.Drawing.Point(69, 8);
			this.titleLabel.Name = "titleLabel";
			this.titleLabel.Size = new System.Drawing.Size(607, 53);
			this.titleLabel.TabIndex = 1;
			this.titleLabel.Text = "Lorem ipsum dolor sit amet";
			this.titleLabel.UseMnemonic = false;
			// 
			// initialLabel
			// 
			this.initialLabel.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(159)))), ((int)(((byte)(224)))));
			this.initialLabel.Appearance.Font = new System.Drawing.Font("Verdana", 27.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.initialLabel.Appearance.ForeColor = System.Drawing.Color.White;
			this.initialLabel.Appearance.Options.UseBackColor = true;
			this.initialLabel.Appearance.Options.UseFont = true;
			this.initialLabel.Appearance.Options.UseForeColor = true;
			this.initialLabel.Appearance.Options.UseTextOptions = true;
			this.initialLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.initialLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
			this.initialLabel.Location = new System.Drawing.Point(3, 8);
			this.initialLabel.Name = "initialLabel";
			this.initialLabel.Size = new System.Drawing.Size(53, 53);
			this.initialLabel.TabIndex = 0;
			this.initialLabel.Text = "Üg";
			this.initialLabel.UseMnemonic = false;
			this.initialLabel.DoubleClick += new System.EventHandler(this.initialLabel_DoubleClick);
			this.initialLabel.MouseEnter += new System.EventHandler(this.initialLabel_MouseEnter);
			// 
			// bottomSidePanel
			// 
			this.bottomSidePanel.AllowResize = false;
			this.bottomSidePanel.Appearance.BackColor = System.Drawing.Color.White;
			this.bottomSidePanel.Appearance.Options.UseBackColor = true;
			this.bottomSidePanel.BorderThickness = 0;
			this.bottomSidePanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.bottomSidePanel.Location = new System.Drawing.Point(0, 396);
			this.bottomSidePanel.Name = "bottomSidePanel";
			this.bottomSidePanel.Size = new System.Drawing.Size(696, 5);
			this.bottomSidePanel.TabIndex = 4;
			this.bottomSidePanel.TabStop = false;
			// 
			// behaviorSidePanel
			// 
			this.behaviorSidePanel.AllowResize = false;
			this.behaviorSidePanel.Appearance.BackColor = System.Drawing.Color.White;
			this.behaviorSidePanel.Appearance.Options.UseBackColor = true;
			this.behaviorSidePanel.BorderThickness = 0;
			this.behaviorSidePanel.Controls.Add(this.behaviorPanel);
			this.behaviorSidePanel.Dock = System.Windows.Forms.DockStyle.Right;
			this.behaviorSidePanel.Location = new System.Drawing.Point(576, 69);
			this.behaviorSidePanel.Name = "behaviorSidePanel";
			this.behaviorSidePanel.Size = new System.Drawing.Size(120, 287);
			this.behaviorSidePanel.TabIndex = 1;
			this.behaviorSidePanel.TabStop = false;
			// 
			// behaviorPanel
			// 
			this.behaviorPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.behaviorPanel.Location = new System.Drawing.Point(0, 0);
			this.behaviorPanel.Name = "behaviorPanel";
			this.behaviorPanel.Padding = new System.Windows.Forms.Padding(6, 3, 0, 0);
			this.behaviorPanel.Size = new System.Drawing.Size(120, 287);
			this.behaviorPanel.TabIndex = 0;
			this.behaviorPanel.TabStop = false;
			// 
			// leftHandSidePanel
			// 
			this.leftHandSidePanel.AllowResize = false;
			this.leftHandSidePanel.Appearance.BackColor = System.Drawing.Color.White;
			this.leftHandSidePanel.Appearance.Options.UseBackColor = true;
			this.leftHandSidePanel.BorderThickness = 0;
			this.leftHandSidePanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.leftHandSidePanel.Location = new System.Drawing.Point(0, 0);
			this.leftHandSidePanel.Name = "leftHandSidePanel";
			this.leftHandSidePanel.Size = new System.Drawing.Size(5, 356);
			this.leftHandSidePanel.TabIndex = 3;
			this.leftHandSidePanel.TabStop = false;
			// 
			// rightHandSidePanel
			// 
			this.rightHandSidePanel.AllowResize = false;
			this.rightHandSidePanel.Appearance.BackColor = System.Drawing.Color.White;
			this.rightHandSidePanel.Appearance.Options.UseBackColor = true;
			this.rightHandSidePanel.BorderThickness = 0;
			this.rightHandSidePanel.Dock = System.Windows.Forms.DockStyle.Right;
			this.rightHandSidePanel.Location = new System.Drawing.Point(696, 0);
			this.rightHandSidePanel.Name = "rightHandSidePanel";
			this.rightHandSidePanel.Size = new System.Drawing.Size(5, 401);
			this.rightHandSidePanel.TabIndex = 5;
			this.rightHandSidePanel.TabStop = false;
			// 
			// contentSidePanel
			// 
			this.contentSidePanel.AllowResize = false;
			this.contentSidePanel.BorderThickness = 0;
			this.contentSidePanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.contentSidePanel.Location = new System.Drawing.Point(5, 69);
			this.contentSidePanel.Name = "contentSidePanel";
			this.contentSidePanel.Size = new System.Drawing.Size(571, 287);
			this.contentSidePanel.TabIndex = 0;
			// 
			// additionalBehaviorSidePanel
			// 
			this.additionalBehaviorSidePanel.AllowResize = false;
			this.additionalBehaviorSidePanel.Appearance.BackColor = System.Drawing.Color.White;
			this.additionalBehaviorSidePanel.Appearance.Options.UseBackColor = true;
			this.additionalBehaviorSidePanel.BorderThickness = 0;
			this.additionalBehaviorSidePanel.Controls.Add(this.additionalBehaviorPanel);
			this.additionalBehaviorSidePanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.additionalBehaviorSidePanel.Location = new System.Drawing.Point(0, 356);
			this.additionalBehaviorSidePanel.Name = "additionalBehaviorSidePanel";
			this.additionalBehaviorSidePanel.Size = new System.Drawing.Size(696, 40);
			this.additionalBehaviorSidePanel.TabIndex = 0;
			this.additionalBehaviorSidePanel.TabStop = false;
			this.additionalBehaviorSidePanel.Text = "sidePanel1";
			// 
			// additionalBehaviorPanel
			// 
			this.additionalBehaviorPanel.Appearance.BackColor = System.Drawing.Color.White;
			this.additionalBehaviorPanel.Appearance.Options.UseBackColor = true;
			this.additionalBehaviorPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.additionalBehaviorPanel.Location = new System.Drawing.Point(0, 0);
			this.additionalBehaviorPanel.Name = "additionalBehaviorPanel";
			this.additionalBehaviorPanel.Padding = new System.Windows.Forms.Padding(3, 6, 0, 0);
			this.additionalBehaviorPanel.Size = new System.Drawing.Size(696, 40);
			this.additionalBehaviorPanel.TabIndex = 6;
			this.additionalBehaviorPanel.TabStop = false;
			// 
			// ObjectForm
			// 
			this.ActiveGlowColor = System.Drawing.Color.Black;
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(701, 401);
			this.Controls.Add(this.contentSidePanel);
			this.Controls.Add(this.behaviorSidePanel);
			this.Controls.Add(this.topSidePanel);
			this.Controls.Add(this.leftHandSidePanel);
			this.Controls.Add(this.additionalBehaviorSidePanel);
			this.Controls.Add(this.bottomSidePanel);
			this.Controls.Add(this.rightHandSidePanel);
			this.IconOptions.Icon = ((System.Drawing.Icon)(resources.GetObject("ObjectForm.IconOptions.Icon")));
			this.InactiveGlowColor = System.Drawing.Color.Silver;
			this.KeyPreview = true;
			this.Name = "ObjectForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "CharisForm";
			this.Activated += new System.EventHandler(this.ObjectForm_Activated);
			this.Deactivate += new System.EventHandler(this.ObjectForm_Deactivate);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ObjectForm_FormClosing);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ObjectForm_FormClosed);
			this.Load += new System.EventHandler(this.ObjectForm_Load);
			this.SizeChanged += new System.EventHandler(this.objectFormSizeChanged);
			this.VisibleChanged += new System.EventHandler(this.ObjectForm_VisibleChanged);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ObjectForm_KeyDown);
			this.topSidePanel.ResumeLayout(false);
			this.behaviorSidePanel.ResumeLayout(false);
			this.additionalBehaviorSidePanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
