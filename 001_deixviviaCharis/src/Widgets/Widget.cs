/*
 * Hosts one attribute value of a bound object in a DevExpress user control, with a label that sits
 * left, on top, as a tab header or nowhere, view behaviors shown as toolbar buttons or as buttons
 * inside a ButtonEdit, and error, warning and information icons. Configure reads a FormViewWidget
 * model once. UpdateCurrentObject binds an object, loads its value through AssignValueFromObject,
 * then UpdateState recomputes editability, enabling, visibility, messages and button states from
 * condition properties read off that object. Edits return through CommitChange or
 * ValueChangedByGui into ValueChanged, which runs a write delegate and switches Mode between
 * Relaxed, Amended and Panic. Most entry points re-post themselves to the main form's thread when
 * called from another thread, and the shared flags Dirty, InChange and updateOngoing make later
 * calls return early. LeftNeighbor and RightNeighbor chain widgets in a row for positioning, width
 * sharing and tab grouping.
 */
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraTab;
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Forms;
using de.ixvivia.Charis.Forms.Tools;
using de.ixvivia.Charis.Interfaces;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Objects.Abstract;
using de.ixvivia.Charis.Objects.Names;
using de.ixvivia.Charis.Objects.Objects;
using de.ixvivia.Charis.Objects.Values;
using de.ixvivia.Charis.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Object = de.ixvivia.Charis.Objects.Abstract.Object;
using Timer = System.Threading.Timer;

namespace de.ixvivia.Charis.Widgets
{
    /// <summary>
    /// This control represents a user control hosting a single value
    /// </summary>
    public class Widget : XtraUserControl, IWidget, IFocusable
    {
        /// <summary>
        /// Maps a keyboard shortcut string to the behavior button that owns it. addBehaviorButton
        /// and AddInWidgetBehaviorButton fill it, and on a duplicate shortcut the first button
        /// registered keeps it. valueControlKeyDown looks shortcuts up here,
        /// ShowBehaviorButtonsOnToolbar clears it before rebuilding, and Dispose disposes every
        /// value.
        /// </summary>
        protected readonly IDictionary<string, WidgetBehaviorButton> ShortcutBehaviorButtons
            = new Dictionary<string, WidgetBehaviorButton>();

        /// <summary>
        /// The order sets up a left label layout with no label yet (labelText is still null, so
        /// assureLabel inserts nothing), paints the relaxed colors and clears any toolbar bars.
        /// HasBehaviorButtons is set to false on purpose, because setting it to true would read
        /// Model, which Configure has not assigned yet.
        /// </summary>
        public Widget()
        {
            InitializeComponent();
            LabelPosition = LabelPosition.Left;
            Mode = WidgetMode.Relaxed;
            HasBehaviorButtons = false;

            //initialize error providers
            errorProvider.SetIconAlignment(contentSidePanel, ErrorIconAlignment.TopRight);
            errorProvider.SetIconPadding(contentSidePanel, 1);

            // The warning and information providers use the same anchor and padding as the error
            // provider, so all three icons sit at the top right corner of the content side panel.
            warningProvider.SetIconAlignment(contentSidePanel, ErrorIconAlignment.TopRight);
            warningProvider.SetIconPadding(contentSidePanel, 1);

            informationProvider.SetIconAlignment(contentSidePanel, ErrorIconAlignment.TopRight);
            informationProvider.SetIconPadding(contentSidePanel, 1);
        }


        /// <summary>
        /// Returns true only when the model names a WidgetClass and has neither a WidgetType nor an
        /// EmbeddedFormView; a null model gives false. SetReadOnly uses the WidgetClass test to
        /// decide whether to apply the read-only tint.
        /// </summary>
        public bool IsCustomWidget()
        {
            if (Model?.WidgetType != null)
            {
                return false;
            }

            if (Model?.EmbeddedFormView != null)
            {
                return false;
            }

            if (Model?.WidgetClass == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// starts updating asynchronously
        /// </summary>
        /// <remarks>
        /// see <see cref="UpdateAsync(object)"/>
        /// </remarks>
        public virtual void UpdateAsync()
        {
            // While a run is pending or in progress, further calls are dropped rather than queued.
            // The flag is cleared only in the finally block of UpdateAsync(object).
            if (updateAsynRunning)
            {
                return;
            }

            updateAsynRunning = true;
            // Each run gets a new one-shot timer. The previous timer is disposed first, so at most
            // one update timer exists per widget.
            updateTimer?.Dispose();
            updateTimer = new Timer(UpdateAsync);
            // Fires once, 200 ms from now, on a thread-pool thread; an infinite period means no
            // repetition.
            updateTimer.Change(200, Timeout.Infinite);
        }

        #region protected members

        protected DevExpress.XtraEditors.PanelControl ContentPanel
        {
            get
            {
                return contentPanel;
            }
        }

        protected SidePanel LeftSidePanel
        {
            get
            {
                return leftSidePanel;
            }
        }

        protected SidePanel RightSidePanel
        {
            get
            {
                return rightSidePanel;
            }
        }

        protected SidePanel TopSidePanel
        {
            get
            {
                return topSidePanel;
            }
        }

        /// <summary>
        /// Null when the bound object is not a Charis Object. In that case IsUpdated reports true
        /// and UpdateLastUpdated stores null.
        /// </summary>
        protected DateTime? UpdatedOn
        {
            get
            {
                return (CurrentObject as Object)?.UpdatedOn;
            }
        }

        /// <summary>
        /// Debounce: every call restarts the one-shot countdown, so a run of edits commits once,
        /// the given number of milliseconds after the last call. Nothing happens when the model
        /// sets no interval. AutoCommitTimer is created in Configure, so this must not run before
        /// Configure.
        /// </summary>
        protected void ActivateAutoCommitTimer()
        {
            if (Model?.AutomaticallyCommitValue == null)
            {
                return;
            }

            AutoCommitTimer.Change(Model.AutomaticallyCommitValue.Value, Timeout.Infinite);
        }

        /// <summary>
        /// The same restart with an explicit delay, ignoring the model setting.
        /// </summary>
        protected void ActivateAutoCommitTimer(int milliseconds)
        {
            AutoCommitTimer.Change(milliseconds, Timeout.Infinite);
        }

        /// <summary>
        /// Runs on a thread-pool thread. It stops the timer first so the commit cannot fire twice,
        /// then calls CommitChange, which re-posts itself to the main form's thread.
        /// </summary>
        protected virtual void AutoCommit(object state)
        {
            Serilog.Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, {ToVerboseString()}");
            AutoCommitTimer.Change(Timeout.Infinite, Timeout.Infinite);
            CommitChange();
        }

        /// <summary>
        /// Builds the log context from the form view id, the widget model id and the attribute
        /// name; each part is blank when its source is null.
        /// </summary>
        protected string ToVerboseString()
        {
            return $"{Model?.FormView?.ToIdString()}, {Model?.ToIdString()}, {AttributeName}";
        }

        /// <summary>
        /// aynchronously updates this widget
        /// </summary>
        /// <param name="state"><see cref="Timer"/> internal object for a potential change of <see cref="Timer.Change(int, int)"/></param>
        /// <remarks>
        /// It is not necessary invoking this method directly. By calling <see cref="UpdateAsync()"/> in a timer
        /// too, this is handled by this class automatically.
        /// </remarks>
        protected virtual void UpdateAsync(object state)
        {
            try
            {
                // Thread-pool threads are reused, so only the first widget that runs on an unnamed
                // thread names it; later widgets on that thread log under the first name.
                if (Thread.CurrentThread.Name == null)
                    Thread.CurrentThread.Name = $"{MethodBase.GetCurrentMethod().Fullname()} - {AttributeName}";
                // Off the GUI thread, UpdateSync only posts itself to the main form and returns.
                // The finally block therefore clears updateAsynRunning before the real update has
                // run on the GUI thread.
                UpdateSync();
            }
            catch (Win32Exception e)
            {
                Serilog.Log.Error(e, "error while updating widget asynchronously");
            }
            finally
            {
                updateAsynRunning = false;
            }
        }

        public void UpdateSync()
        {
            // Guards against re-entry: any call made while an update is running on the GUI thread
            // is dropped, not deferred.
            if (updateOngoing)
            {
                Serilog.Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, {ToVerboseString()}: update ongoing");
                return;
            }

            if (MainFormInvokeRequired)
            {
                Serilog.Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, {ToVerboseString()}, invoke required");
                MainForm.BeginInvoke(new MethodInvoker(UpdateSync));
                return;
            }

            updateOngoing = true;
            Serilog.Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, {ToVerboseString()}: started...");

            try
            {
                var newValue = GetValue();

                // Subclasses decide equality. The base IsSameValue returns false, so the base path
                // always reaches ApplyNewValue unless Dirty is set.
                if (IsSameValue(newValue))
                {
                    Serilog.Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, {ToVerboseString()}: same value");
                    return;
                }

                // A pending user edit wins once. Example: the user types, so Dirty is true; the
                // first update to arrive is discarded and Dirty is cleared; the next update is
                // applied over the edit.
                if (Dirty)
                {
                    Serilog.Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, {ToVerboseString()}: dirty");
                    Dirty = false;
                    return;
                }

                ApplyNewValue(newValue);
            }
            finally
            {
                Serilog.Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, {ToVerboseString()}: finished");
                updateOngoing = false;
            }
        }

        /// <summary>
        /// Hook that writes a fetched value into the value control; the base does nothing.
        /// </summary>
        protected virtual void ApplyNewValue(object newValue)
        {

        }

        protected virtual bool IsSameValue(object newValue)
        {
            return false;
        }

        /// <summary>
        /// Reads the property named by AttributeName from the bound object through the GetProperty
        /// extension; UpdateSync compares and applies the result.
        /// </summary>
        protected virtual object GetValue()
        {
            Serilog.Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, {ToVerboseString()}");
            return currentObject.GetProperty(AttributeName);
        }

        /// <summary>
        /// Relaxed mode passes useColor false, so the colors are stored but their use flags are
        /// switched off, and the panels and label fall back to their default appearance.
        /// </summary>
        protected virtual void ShowRelaxedMode()
        {
            Color backColor = Color.FromArgb(238, 243, 250);
            Color foreColor = Color.Empty;

            setForeColor(foreColor, false);
            setBackColor(backColor, false);
        }

        /// <summary>
        /// Amended mode applies the green tint with use flags on; ValueChanged sets it after a
        /// successful write into an editable, non-calculated attribute.
        /// </summary>
        protected virtual void ShowAmendedMode()
        {
            Color backColor = Color.FromArgb(210, 243, 230);
            Color foreColor = Color.Empty;

            setForeColor(foreColor, true);
            setBackColor(backColor, true);
        }

        /// <summary>
        /// Panic mode uses the skin's danger fill color with white label text; ValueChanged shows
        /// it while the exception dialog is open.
        /// </summary>
        protected virtual void ShowPanicMode()
        {
            Color backColor = DevExpress.LookAndFeel.DXSkinColors.FillColors.Danger;
            Color foreColor = Color.White;

            setForeColor(foreColor, true);
            setBackColor(backColor, true);
        }

        /// <summary>
        /// A fixed gray tint. SetReadOnly applies it only to custom-class widgets outside preview.
        /// </summary>
        protected virtual void SetReadOnlyBackColor()
        {
            ValueControl.BackColor = Color.FromArgb(208, 213, 220);
        }

        /// <summary>
        /// Restores the back color captured when ValueControl was assigned; if none was captured,
        /// it resets to the control's default.
        /// </summary>
        protected virtual void SetEditableBackColor()
        {
            if (originalBackColor.HasValue)
            {
                ValueControl.BackColor = originalBackColor.Value;
                return;
            }

            ValueControl.ResetBackColor();
        }

        protected void DisableTabstop()
        {
            TabStop = false;
            contentSidePanel.TabStop = false;
        }

        /// <summary>
        /// Clears the frontend value, marks it Dirty so CommitChange does not skip the write, then
        /// commits. SetDisabled calls this, so disabling a widget writes an empty value into the
        /// bound object whenever the subclass implements WidgetValue and the widget is not in
        /// preview.
        /// </summary>
        protected virtual void DeleteValue()
        {
            WidgetValue = null;
            Dirty = true;
            CommitChange();
        }

        /// <summary>
        /// A null flag, meaning not evaluated yet, counts as enabled; only an explicit true
        /// disables.
        /// </summary>
        protected bool IsEnabled()
        {
            if (disabled == true)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The same tri-state rule applies here: a null readOnly counts as editable.
        /// </summary>
        protected bool IsEditable()
        {
            if (true == readOnly)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// may be overridden to implement derived behavior
        /// </summary>
        protected virtual void Activate()
        {
        }

        /// <summary>
        /// Called from the HasBehaviorButtons setter. It requires Model, because HasBehaviors reads
        /// Model.ViewBehaviors.
        /// </summary>
        protected virtual void ShowBehaviorButtons()
        {
            if (!HasBehaviors())
            {
                return;
            }

            ShowBehaviorButtonsOnToolbar();
        }

        /// <summary>
        /// Shrinks to the minimum size from Configure, or to the last SnapshotCurrentSizeAsMinSize
        /// or ResizeLabelAndWidget result.
        /// </summary>
        public virtual void Minimize()
        {
            Width = MinWidth;
            Height = MinHeight;
        }

        public void SnapshotCurrentSizeAsMinSize()
        {
            MinWidth = Width;
            MinHeight = Height;
        }

        /// <summary>
        /// Each call adds one more bar to contentBarManager; only hideBehaviorButtons removes bars.
        /// The shortcut map is cleared here, so shortcuts follow the rebuilt buttons.
        /// </summary>
        protected void ShowBehaviorButtonsOnToolbar()
        {
            ShortcutBehaviorButtons.Clear();

            var toolbar = addToolbar(contentBarManager);
            foreach (var viewBehavior in Model.ViewBehaviors)
            {
                addBehaviorButton(toolbar, viewBehavior);
            }

            AddAdditionalButtons(contentBarManager, toolbar);
        }

        /// <summary>
        /// A ButtonEdit value control gets the behaviors as editor buttons inside itself. Its
        /// existing buttons are removed first, so the editor's own default buttons disappear even
        /// when there are no behaviors. Any other value control falls back to the toolbar.
        /// </summary>
        protected void ShowBehaviorButtonsInWidget()
        {
            switch (ValueControl)
            {
                case ButtonEdit buttonEdit:
                    buttonEdit.Properties.Buttons.Clear();

                    if (!HasBehaviors())
                    {
                        return;
                    }

                    foreach (var viewBehavior in Model.ViewBehaviors)
                    {
                        AddInWidgetBehaviorButton(buttonEdit, viewBehavior);
                    }

                    break;

                default:
                    ShowBehaviorButtonsOnToolbar();
                    break;
            }
        }

        /// <summary>
        /// Hook that lets subclasses append their own items to the toolbar after the behavior
        /// buttons.
        /// </summary>
        protected virtual void AddAdditionalButtons(BarManager barManager, Bar toolbar)
        {
        }

        protected void AddInWidgetBehaviorButton(ButtonEdit buttonEdit, ViewBehavior viewBehavior)
        {
            var keyboardShortcut = viewBehavior.KeyboardShortcut;
            var preferredCaption = viewBehavior.PreferredCaption;
            // Without a preferred caption, the in-editor button shows "..." as caption and
            // tooltip; the image, if any, comes from createEditorButton.
            var caption = string.IsNullOrEmpty(preferredCaption) ? "..." : preferredCaption;

            var editorButton = createEditorButton(viewBehavior, caption);
            editorButton.Click += behaviorButtonClick;

            buttonEdit.Properties.Buttons.Add(editorButton);

            // Only buttons with a shortcut, and only the first button per shortcut, go into the
            // map that valueControlKeyDown uses.
            if (keyboardShortcut == null)
            {
                return;
            }

            if (ShortcutBehaviorButtons.ContainsKey(keyboardShortcut))
            {
                return;
            }

            ShortcutBehaviorButtons.Add(keyboardShortcut, new WidgetBehaviorButton(viewBehavior, editorButton));
        }

        /// <summary>
        /// Returns 0 when behavior buttons are off or no bar exists. ForceInitialize makes the
        /// manager build its item links so their bounds can be read. Before layout the bounds width
        /// is 0, and the width of the item's image is used instead; with no image the result is 0.
        /// </summary>
        protected int FirstToolbarButtonWidth()
        {
            if (!hasBehaviorButtons)
            {
                return 0;
            }

            if (!contentBarManager.Bars.Any())
            {
                return 0;
            }

            contentBarManager.ForceInitialize();
            var bar = contentBarManager.Bars[0];
            var barItemLink = bar?.ItemLinks.FirstOrDefault();

            if (barItemLink == null)
            {
                return 0;
            }

            if (barItemLink.Bounds.Width > 0)
            {
                return barItemLink.Bounds.Width;
            }

            return barItemLink.ImageOptions.Image?.Width ?? 0;
        }

        /// <summary>
        /// Same lookup as FirstToolbarButtonWidth, measuring height and falling back to the image
        /// height.
        /// </summary>
        protected int FirstToolbarButtonHeight()
        {
            if (!hasBehaviorButtons)
            {
                return 0;
            }

            if (!contentBarManager.Bars.Any())
            {
                return 0;
            }

            contentBarManager.ForceInitialize();
            var bar = contentBarManager.Bars[0];
            var barItemLink = bar?.ItemLinks.FirstOrDefault();

            if (barItemLink == null)
            {
                return 0;
            }

            if (barItemLink.Bounds.Height > 0)
            {
                return barItemLink.Bounds.Height;
            }

            return barItemLink.ImageOptions.Image?.Height ?? 0;
        }

        /// <summary>
        /// The bar's rendered control is read from a non-public field named "barControl" by
        /// reflection. If the field is absent or is not a CustomBarControl, the height is 0. The
        /// ValueControl setter adds this height to the widget height.
        /// </summary>
        protected int ToolbarHeight()
        {
            if (!hasBehaviorButtons)
            {
                return 0;
            }

            if (!contentBarManager.Bars.Any())
            {
                return 0;
            }

            contentBarManager.ForceInitialize();
            var bar = contentBarManager.Bars[0];

            var customBarControlField = bar.GetType().GetField("barControl", BindingFlags.NonPublic | BindingFlags.Instance);
            var customBarControl = customBarControlField?.GetValue(bar) as DevExpress.XtraBars.Controls.CustomBarControl;

            if (customBarControl == null)
            {
                return 0;
            }

            return customBarControl.Size.Height;
        }

        /// <summary>
        /// The base only records the object's UpdatedOn. Overrides load the value and call this
        /// base; otherwise AssureUpToDate finds lastUpdated stale and reloads on every call.
        /// </summary>
        protected virtual void AssignValueFromObject()
        {
            UpdateLastUpdated();
        }

        /// <summary>
        /// The external error comes first, then the mandatory (or else the cardinality) violation, separated by a
        /// newline. It returns null when neither applies.
        /// </summary>
        protected virtual string BuildErrorMessage()
        {
            var startTime = DateTime.Now;

            try
            {
                var externalErrorMessage = getErrorMessage();
                // The cardinality checks run only when the mandatory check passes. Example:
                // external "E" with a mandatory empty value gives "E", a newline, then the
                // mandatory text; with no external message and min 3, a two-item list gives only
                // the minimum message.
                var mandatorinessViolationMessage = getMandatorinessViolationMessage() ?? getCardinalityViolationMessage();

                if (externalErrorMessage != null)
                {
                    return (mandatorinessViolationMessage != null)
                        ? externalErrorMessage + Environment.NewLine + mandatorinessViolationMessage
                        : externalErrorMessage;
                }

                return mandatorinessViolationMessage;
            }
            finally
            {
                Logging.LogDuration(MethodBase.GetCurrentMethod(), startTime);
            }
        }

        /// <summary>
        /// This returns true when either timestamp is unknown. Otherwise it compares the whole
        /// difference, in either direction, against 20 ms.
        /// </summary>
        protected bool IsUpdated()
        {
            if (!UpdatedOn.HasValue)
            {
                return true;
            }

            if (!lastUpdated.HasValue)
            {
                return true;
            }

            // Example: UpdatedOn 12:00:00.030 and lastUpdated 12:00:00.000 differ by 30 ms, so the
            // result is true; a 15 ms difference in either direction gives false.
            var span = UpdatedOn.Value - lastUpdated.Value;
            return Math.Abs(span.TotalMilliseconds) >= 20;
        }

        protected void UpdateLastUpdated()
        {
            lastUpdated = UpdatedOn;
        }

        /// <summary>
        /// True when this widget and its left neighbor both use tab labels and this one is adjacent
        /// to its predecessor. Width sharing then treats it as a page that shares the neighbor's
        /// width instead of sitting beside it.
        /// </summary>
        protected bool IsOnTabpage()
        {
            return ((LeftNeighbor as Widget)?.LabelAsTab ?? false)
                && LabelAsTab
                && AdjacentToPredecessor;
        }

        /// <summary>
        /// Only Amended falls back to Relaxed; Panic is kept. UpdateState calls this first so that
        /// a fresh state evaluation starts from the neutral look.
        /// </summary>
        protected virtual void ResetWidgetMode()
        {
            if (Mode != WidgetMode.Amended)
            {
                return;
            }

            Mode = WidgetMode.Relaxed;
        }

        /// <summary>
        /// Compares lists element by element with Object.Equals. Items that are not Charis Objects
        /// are read as null, so two equally long lists holding only such items compare equal. A
        /// non-list argument gives false, as does any exception thrown during the comparison.
        /// </summary>
        protected static bool IsSameList(object obj1, object obj2)
        {
            try
            {
                if (obj1 == null && obj2 == null)
                {
                    return true;
                }

                if (obj1 == null)
                {
                    return false;
                }

                if (obj2 == null)
                {
                    return false;
                }

                var list1 = obj1 as IList;
                if (list1 == null)
                {
                    return false;
                }

                var list2 = obj2 as IList;
                if (list2 == null)
                {
                    return false;
                }

                if (list1.Count != list2.Count)
                {
                    return false;
                }

                for (int index = 0; index < list1.Count; index++)
                {
                    var object1 = list1[index] as Object;
                    var object2 = list2[index] as Object;

                    if (object1 == null && object2 == null)
                    {
                        continue;
                    }

                    if (object1 == null)
                    {
                        return false;
                    }

                    if (!object1.Equals(object2))
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region private members

        /// <summary>
        /// Handles toolbar item clicks. The behavior travels in the item's Tag, and the user must
        /// confirm it through FormsExtension.Confirmed before it runs on the bound object. Nothing
        /// happens when no ObjectForm is found.
        /// </summary>
        private void behaviorButtonClick(object sender, ItemClickEventArgs e)
        {
            var barButtonItem = e.Item as BarButtonItem;
            if (barButtonItem == null)
            {
                return;
            }

            var viewBehavior = barButtonItem.Tag as ViewBehavior;
            if (viewBehavior == null)
            {
                return;
            }

            if (!FormsExtension.Confirmed(viewBehavior))
            {
                return;
            }

            contentPanel.Focus();

            ObjectForm?.ExecuteBehavior(viewBehavior, CurrentObject as Object, OwnerFormView);
        }

        /// <summary>
        /// The same flow for editor buttons inside a ButtonEdit, which raise Click with plain
        /// EventArgs; the behavior travels in the button's Tag.
        /// </summary>
        private void behaviorButtonClick(object sender, EventArgs e)
        {
            var editorButton = sender as EditorButton;
            if (editorButton == null)
            {
                return;
            }

            var viewBehavior = editorButton.Tag as ViewBehavior;
            if (viewBehavior == null)
            {
                return;
            }

            if (!FormsExtension.Confirmed(viewBehavior))
            {
                return;
            }

            contentPanel.Focus();

            ObjectForm?.ExecuteBehavior(viewBehavior, CurrentObject as Object, OwnerFormView);
        }

        /// <summary>
        /// Colors the user control, the four side panels, every tab page and the label, then sets
        /// their use flags. contentPanel is not touched here; its color follows
        /// ContentPanelTransparent.
        /// </summary>
        private void setBackColor(Color backColor, bool useColor)
        {
            Appearance.BackColor = backColor;
            leftSidePanel.Appearance.BackColor = backColor;
            rightSidePanel.Appearance.BackColor = backColor;
            topSidePanel.Appearance.BackColor = backColor;
            contentSidePanel.Appearance.BackColor = backColor;

            foreach (XtraTabPage tabPage in tabControl.TabPages)
            {
                tabPage.BackColor = backColor;
            }
            if (ContentPanelTransparent)
            {
                contentSidePanel.Appearance.BackColor = backColor;
            }

            if (label != null)
            {
                label.Appearance.BackColor = backColor;
            }

            Appearance.Options.UseBackColor = useColor;
            leftSidePanel.Appearance.Options.UseBackColor = useColor;
            topSidePanel.Appearance.Options.UseBackColor = useColor;
            rightSidePanel.Appearance.Options.UseBackColor = useColor;
            contentSidePanel.Appearance.Options.UseBackColor = useColor;
            if (ContentPanelTransparent)
            {
                contentSidePanel.Appearance.Options.UseBackColor = useColor;
            }

            if (label != null)
            {
                label.Appearance.Options.UseBackColor = useColor;
            }
        }

        /// <summary>
        /// Mode changes recolor only the label text; the value control keeps its own fore color.
        /// </summary>
        private void setForeColor(Color foreColor, bool useColor)
        {
            if (label != null)
            {
                label.Appearance.ForeColor = foreColor;
            }

            if (label != null)
            {
                label.Appearance.Options.UseForeColor = useColor;
            }
        }


        /// <summary>
        /// A size change keeps the right neighbor flush against this widget.
        /// </summary>
        private void Widget_SizeChanged(object sender, EventArgs e)
        {
            relocateRightNeighbor();
        }

        /// <summary>
        /// Example: this widget at X 10 with width 200 moves its right neighbor to X 210 at the
        /// same Y. The neighbor's own LocationChanged then moves the next one, so the whole row
        /// follows.
        /// </summary>
        private void Widget_LocationChanged(object sender, EventArgs e)
        {
            relocateRightNeighbor();
        }

        private void valueControlKeyDown(object sender, KeyEventArgs e)
        {
            // The key event is turned into the same string form as ViewBehavior.KeyboardShortcut
            // so that it can be looked up in the map.
            var keyboardShortcut = e.ToKeyboardShortcut()?.ToString();
            if (string.IsNullOrEmpty(keyboardShortcut))
            {
                return;
            }

            if (!ShortcutBehaviorButtons.ContainsKey(keyboardShortcut))
            {
                return;
            }

            var button = ShortcutBehaviorButtons[keyboardShortcut];
            if (button == null)
            {
                return;
            }

            // A disabled button's shortcut is ignored, so condition-based disabling also blocks
            // the key.
            if (!button.Enabled)
            {
                return;
            }

            ObjectForm?.ExecuteBehavior(button, CurrentObject as Object, OwnerFormView);
            // Marking the key handled and suppressing the key press keeps the value control from
            // also receiving it.
            e.Handled = true;
            e.SuppressKeyPress = true;
        }

        /// <summary>
        /// Keeps the disabled flag in step with Control.Enabled and acts only on a real transition.
        /// Disabling also runs DeleteValue through SetDisabled.
        /// </summary>
        private void enabledChanged(object sender, EventArgs e)
        {
            if (Enabled)
            {
                if (disabled == true)
                {
                    disabled = false;
                    SetEnabled();
                }
            }
            else
            {
                if (disabled != true)
                {
                    disabled = true;
                    SetDisabled();
                }
            }
        }

        /// <summary>
        /// Only link-style labels subscribe, so a click on the label runs the Activate hook.
        /// </summary>
        private void labelClicked(object sender, EventArgs e)
        {
            Activate();
        }

        /// <summary>
        /// Rebuilds the label on every call. No label exists when the text is blank or the position
        /// is None.
        /// </summary>
        private void assureLabel()
        {
            if (label != null)
            {
                removeLabel();
            }

            if (string.IsNullOrWhiteSpace(labelText) || labelPosition == LabelPosition.None)
            {
                return;
            }

            insertLabel();
        }

        /// <summary>
        /// Detaches the label under a lock on the parent's control collection, disposes it and
        /// clears the field. A label that has no parent stays referenced as it is.
        /// </summary>
        private void removeLabel()
        {
            if (label == null)
            {
                return;
            }

            if (label.Parent == null)
            {
                return;
            }

            lock (label.Parent.Controls)
            {
                label.Parent.Controls.Remove(label);
            }

            if (!label.IsDisposed)
            {
                label.Dispose();
            }

            label = null;
        }

        /// <summary>
        /// For AsTab and None, the label is created but added to no panel; with AsTab its text is
        /// shown in the tab header by showTabbedLabel.
        /// </summary>
        private void insertLabel()
        {
            label = labelAsLink
                ? createLabelAsLink()
                : createLabelAsText();

            switch (labelPosition)
            {
                case LabelPosition.Left:
                    leftSidePanel.Controls.Add(label);
                    break;

                case LabelPosition.Top:
                    topSidePanel.Controls.Add(label);
                    break;
            }
        }

        /// <summary>
        /// Link labels route clicks to Activate through labelClicked; plain text labels have no
        /// click handler.
        /// </summary>
        private LabelControl createLabelAsLink()
        {
            var result = new HyperlinkLabelControl();
            initLabel(result);
            result.Click += labelClicked;

            return result;
        }

        private LabelControl createLabelAsText()
        {
            var result = new LabelControl();
            initLabel(result);

            return result;
        }

        /// <summary>
        /// Buttons are disabled in preview. They sit on the left unless AlignRight is true. The
        /// behavior's own image takes precedence over an index into WidgetBehaviorImageList.
        /// </summary>
        private EditorButton createEditorButton(ViewBehaviorBase viewBehavior, string caption)
        {
            var result = new EditorButton()
            {
                Caption = caption,
                Enabled = !IsPreview,
                IsLeft = viewBehavior.AlignRight != true,
                Kind = ButtonPredefines.Glyph,
                Tag = viewBehavior,
                ToolTip = caption
            };

            var imageIndex = viewBehavior.ImageIndex;
            var image = viewBehavior.Image;

            if (image != null)
            {
                result.ImageOptions.Image = image.GetImage(true);
            }
            else if (imageIndex != null)
            {
                result.ImageOptions.Image = WidgetBehaviorImageList.GetImage(imageIndex.Value);
            }

            return result;
        }

        /// <summary>
        /// Text is top aligned without wrapping, is cut with an ellipsis when too long, and fills
        /// its side panel with 3 px padding above and 2 px to the right.
        /// </summary>
        private void initLabel(LabelControl result)
        {
            result.Appearance.Options.UseTextOptions = true;
            result.Appearance.TextOptions.VAlignment = VertAlignment.Top;
            result.Appearance.TextOptions.WordWrap = WordWrap.NoWrap;
            result.AutoEllipsis = true;
            result.AutoSizeMode = LabelAutoSizeMode.Horizontal;
            result.BorderStyle = BorderStyles.NoBorder;
            result.Dock = DockStyle.Fill;
            result.Location = new Point(0, 0);
            result.Padding = new Padding(0, 3, 2, 0);
            result.Text = labelText;
        }

        /// <summary>
        /// Fixed label panel sizes: 120 px wide on the left, 20 px high on top, and 0 when hidden.
        /// </summary>
        private void showLeftHandLabel()
        {
            leftSidePanel.Width = 120;
        }

        private void hideLeftHandLabel()
        {
            leftSidePanel.Width = 0;
        }

        private void showUpperSideLabel()
        {
            topSidePanel.Height = 20;
        }

        private void hideUpperSideLabel()
        {
            topSidePanel.Height = 0;
        }

        /// <summary>
        /// In tab mode both side label panels collapse, and the text moves into the single tab page
        /// header, which is then shown.
        /// </summary>
        private void showTabbedLabel()
        {
            leftSidePanel.Width = 0;
            topSidePanel.Height = 0;
            tabPage.Text = LabelText;
            tabControl.ShowTabHeader = DefaultBoolean.True;
        }

        private void hideTabbedLabel()
        {
            tabControl.ShowTabHeader = DefaultBoolean.False;
        }

        private void addBehaviorButton(Bar toolbar, ViewBehavior viewBehavior)
        {
            var keyboardShortcut = viewBehavior.KeyboardShortcut;
            var viewBehaviorLabel = viewBehavior.Behavior?.Name;
            var preferredCaption = viewBehavior.PreferredCaption;

            // Precedence: a preferred caption wins; otherwise the behavior name is used, with the
            // shortcut appended. Example: name "Search" with shortcut "F3" gives "Search (F3)";
            // with no shortcut it gives "Search".
            string caption = string.IsNullOrEmpty(preferredCaption)
                ? string.IsNullOrEmpty(keyboardShortcut)
                    ? viewBehaviorLabel
                    : $"{viewBehaviorLabel} ({keyboardShortcut})"
                : preferredCaption;

            var barItem = AddBarButton(
                contentBarManager,
                toolbar,
                viewBehavior,
                viewBehavior.Behavior?.TechnicalName,
                caption,
                viewBehavior.ImageIndex,
                viewBehavior.Image,
                viewBehavior.AlignRight == true ? BarItemLinkAlignment.Right : BarItemLinkAlignment.Default,
                viewBehavior.ShowCaption.ValueAsBoolean());

            if (keyboardShortcut == null)
            {
                return;
            }

            if (ShortcutBehaviorButtons.ContainsKey(keyboardShortcut))
            {
                return;
            }

            ShortcutBehaviorButtons.Add(keyboardShortcut, new WidgetBehaviorButton(viewBehavior, barItem));
        }

        /// <summary>
        /// Removes all bars; the bar items stay registered in the manager's Items.
        /// </summary>
        private void hideBehaviorButtons()
        {
            contentBarManager.Bars.Clear();
        }

        private void enableBehaviorButtons()
        {
            toggleBehaviorButtons(true);
        }

        private void disableBehaviorButtons()
        {
            toggleBehaviorButtons(false);
        }

        /// <summary>
        /// A button with an enabling condition follows the boolean property that the condition
        /// names on the bound object, whatever the enable argument; a null or non-bool value
        /// disables it. Buttons without a condition take the argument.
        /// </summary>
        private void toggleBehaviorButtons(bool enable)
        {
            foreach (Bar toolbar in contentBarManager.Bars)
            {
                foreach (BarItemLink itemLink in toolbar.ItemLinks)
                {
                    var viewBehavior = itemLink.Item.Tag as ViewBehavior;

                    if (viewBehavior != null)
                    {
                        var condition = viewBehavior.EnablingCondition;
                        if (condition != null)
                        {
                            var conditionTechnicalName = condition.TechnicalName;
                            var conditionValue = currentObject.GetProperty(conditionTechnicalName) as bool?;
                            itemLink.Item.Enabled = conditionValue == true;
                            continue;
                        }
                    }

                    itemLink.Item.Enabled = enable;
                }
            }

            switch (ValueControl)
            {
                case ButtonEdit buttonEdit:
                    foreach (EditorButton editorButton in buttonEdit.Properties.Buttons)
                    {
                        var viewBehavior = editorButton.Tag as ViewBehavior;

                        if (viewBehavior != null)
                        {
                            var condition = viewBehavior.EnablingCondition;
                            if (condition != null)
                            {
                                var conditionTechnicalName = condition.TechnicalName;
                                var conditionValue = currentObject.GetProperty(conditionTechnicalName) as bool?;
                                editorButton.Enabled = conditionValue == true;
                                continue;
                            }
                        }

                        editorButton.Enabled = enable;
                    }
                    break;
            }
        }

        /// <summary>
        /// Re-evaluates only the buttons that have an enabling condition; buttons without one keep
        /// the state that toggleBehaviorButtons last gave them.
        /// </summary>
        private void updateBehaviorButtonStates()
        {
            // contentBarManager-----------------------------------------------------------------------------

            foreach (Bar toolbar in contentBarManager.Bars)
            {
                foreach (BarItemLink itemLink in toolbar.ItemLinks)
                {
                    var viewBehavior = itemLink.Item.Tag as ViewBehavior;

                    if (viewBehavior != null)
                    {
                        var condition = viewBehavior.EnablingCondition;
                        if (condition != null)
                        {
                            var conditionTechnicalName = condition.TechnicalName;
                            var conditionValue = currentObject.GetProperty(conditionTechnicalName) as bool?;

                            itemLink.Item.Enabled = conditionValue == true;
                        }
                    }
                }
            }

            switch (ValueControl)
            {
                case ButtonEdit buttonEdit:
                    foreach (EditorButton editorButton in buttonEdit.Properties.Buttons)
                    {
                        var viewBehavior = editorButton.Tag as ViewBehavior;

                        if (viewBehavior != null)
                        {
                            var condition = viewBehavior.EnablingCondition;
                            if (condition != null)
                            {
                                var conditionTechnicalName = condition.TechnicalName;
                                var conditionValue = currentObject.GetProperty(conditionTechnicalName) as bool?;

                                editorButton.Enabled = conditionValue == true;
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// The new bar is added to the given manager; callers pass contentBarManager, which docks
        /// inside the tab page.
        /// </summary>
        private Bar addToolbar(BarManager barManager)
        {
            var toolbar = createToolbar();
            barManager.Bars.Add(toolbar);
            return toolbar;
        }

        /// <summary>
        /// The bar docks at the top, takes the whole row, and cannot be customized, closed or
        /// dragged.
        /// </summary>
        private static Bar createToolbar()
        {
            var bar = new Bar
            {
                CanDockStyle = BarCanDockStyle.Top,
                DockCol = 0,
                DockRow = 0,
                DockStyle = BarDockStyle.Top,
                OptionsBar =
                {
                    AllowQuickCustomization = false,
                    DisableClose = true,
                    DrawBorder = false,
                    DrawDragBorder = false,
                    UseWholeRow = true
                }
            };

            return bar;
        }

        /// <summary>
        /// The item is registered in the manager and linked to the bar through LinksPersistInfo,
        /// which the manager turns into item links when it initializes; the size helpers force that
        /// with ForceInitialize.
        /// </summary>
        protected BarItem AddBarButton(BarManager barManager, Bar bar,
            ViewBehavior viewBehavior, string name, string caption, int? imageIndex,
            de.ixvivia.Charis.Objects.Objects.File image, BarItemLinkAlignment alignment,
            bool showCaption)
        {
            var barItem = createBarButtonItem(viewBehavior, name, caption, imageIndex, image, alignment, showCaption);

            barManager.Items.Add(barItem);
            bar.LinksPersistInfo.Add(new LinkPersistInfo(barItem));

            return barItem;
        }

        private BarItem createBarButtonItem(ViewBehavior viewBehavior, string name, string caption,
            int? imageIndex, de.ixvivia.Charis.Objects.Objects.File image, BarItemLinkAlignment alignment,
            bool showCaption)
        {
            // With showCaption, both caption and glyph are drawn; otherwise the standard paint
            // style is used.
            var result = new BarButtonItem()
            {
                Caption = caption,
                Alignment = alignment,
                Enabled = !IsPreview,
                Name = name,
                PaintStyle = showCaption ? BarItemPaintStyle.CaptionGlyph : BarItemPaintStyle.Standard,
                Tag = viewBehavior
            };

            result.AppearanceDisabled.ForeColor = ColorPalette.LabelForeColorDisabled;
            result.Appearance.ForeColor = ColorPalette.LabelForeColor;
            // The hover color is overridden only when the application defines a second accent
            // color.
            if (Application.AccentColor2.HasValue)
            {
                result.ItemAppearance.Hovered.BackColor = Application.AccentColor2.Value;
            }

            // A file image takes precedence; otherwise ImageIndex refers to the manager's Images,
            // which InitializeComponent sets to WidgetBehaviorImageList.
            if (image != null)
            {
                result.ImageOptions.Image = image.GetImage(true);
            }
            else if (imageIndex != null)
            {
                result.ImageOptions.ImageIndex = imageIndex.Value;
            }

            result.ItemClick += behaviorButtonClick;

            return result;
        }

        /// <summary>
        /// Nothing happens without a bound object. A widget is visible only when the model's
        /// visibility condition property reads true, or when there is no condition.
        /// </summary>
        private void updateVisibility()
        {
            if (CurrentObject == null)
            {
                return;
            }

            bool? beforeInvisible = invisible;

            if (CurrentObject == null)
            {
                invisible = false;
            }
            else
            {
                var visibilityCondition = Model?.Attribute?.VisibilityCondition;
                if (visibilityCondition == null)
                {
                    invisible = false;
                }
                else
                {
                    var conditionTechnicalName = visibilityCondition.TechnicalName;
                    var conditionValue = currentObject.GetProperty(conditionTechnicalName) as bool?;

                    invisible = conditionValue != true;
                }
            }

            // A null previous state counts as visible. Example: on the first evaluation the old
            // state is null, read as false; if the object's condition gives true, invisible stays
            // false and SetVisible is not called.
            if (beforeInvisible.GetValueOrDefault() == invisible)
            {
                return;
            }

            if (invisible == true)
            {
                SetInvisible();
            }
            else
            {
                SetVisible();
            }
        }

        /// <summary>
        /// A disabled owner form view disables this widget whatever its own enabling condition
        /// says; otherwise the condition property must read true. As in updateVisibility, a null
        /// previous state counts as enabled.
        /// </summary>
        private void updateEnabling()
        {
            if (CurrentObject == null)
            {
                return;
            }

            bool? beforeDisabled = disabled;

            if (CurrentObject == null)
            {
                disabled = true;
            }
            else if (OwnerFormView?.IsDisabled() ?? false)
            {
                disabled = true;
            }
            else
            {
                var enablingCondition = Model?.Attribute?.EnablingCondition;
                if (enablingCondition == null)
                {
                    disabled = false;
                }
                else
                {
                    var conditionTechnicalName = enablingCondition.TechnicalName;
                    var conditionValue = currentObject.GetProperty(conditionTechnicalName) as bool?;

                    disabled = conditionValue != true;
                }
            }

            if (beforeDisabled.GetValueOrDefault() == disabled)
            {
                return;
            }

            if (disabled == true)
            {
                SetDisabled();
            }
            else
            {
                SetEnabled();
            }
        }

        /// <summary>
        /// Any read-only source wins in turn: disabled, preview, model or form view read-only,
        /// owner read-only, then the editable condition. The comparison here is on the raw nullable
        /// value, so the first evaluation, starting from null, always calls SetReadOnly or
        /// SetEditable. UpdateState runs this before updateEnabling, so it sees the disabled value
        /// of the previous run.
        /// </summary>
        private void updateEditability()
        {
            bool? beforeReadOnly = readOnly;

            if (disabled == true)
            {
                readOnly = true;
            }
            else if (IsPreview || Model?.ReadOnly == true || Model?.FormView?.ReadOnly == true || OwnerFormView?.IsReadOnly() == true)
            {
                readOnly = true;
            }
            else
            {
                var editableCondition = Model?.Attribute?.EditableCondition;
                if (editableCondition == null)
                {
                    readOnly = false;
                }
                else
                {
                    var conditionTechnicalName = editableCondition.TechnicalName;
                    var conditionValue = currentObject.GetProperty(conditionTechnicalName) as bool?;

                    readOnly = conditionValue != true;
                }
            }

            if (beforeReadOnly == readOnly)
            {
                return;
            }

            if (readOnly == true)
            {
                SetReadOnly();
            }
            else
            {
                SetEditable();
            }
        }

        /// <summary>
        /// Disabled widgets are exempt. For strings, empty fails; for any other type, only null
        /// fails, so an empty list passes this check.
        /// </summary>
        private string getMandatorinessViolationMessage()
        {
            if (!IsEnabled())
            {
                return null;
            }

            if (Model?.Mandatory != true)
            {
                return null;
            }

            if (WidgetValue is string)
            {
                if (!string.IsNullOrEmpty(WidgetValue as string))
                {
                    return null;
                }
            }
            else if (WidgetValue != null)
            {
                return null;
            }

            return "Der Wert darf nicht leer sein.";
        }

        /// <summary>
        /// Joins the minimum and maximum messages with a newline when both apply, and returns null
        /// when neither does.
        /// </summary>
        private string getCardinalityViolationMessage()
        {
            string minimumCardinalityViolationMessage = getMininumCardinalityViolationMessage();
            string maximumCardinalityViolationMessage = getMaxinumCardinalityViolationMessage();

            if (string.IsNullOrEmpty(minimumCardinalityViolationMessage) && string.IsNullOrEmpty(maximumCardinalityViolationMessage))
            {
                return null;
            }
            if (string.IsNullOrEmpty(minimumCardinalityViolationMessage))
            {
                return maximumCardinalityViolationMessage;
            }
            if (string.IsNullOrEmpty(maximumCardinalityViolationMessage))
            {
                return minimumCardinalityViolationMessage;
            }

            return minimumCardinalityViolationMessage + Environment.NewLine + maximumCardinalityViolationMessage;
        }

        /// <summary>
        /// A null or non-positive minimum turns the check off. A null value fails any minimum. A
        /// minimum of 1 accepts any non-null value. Above 1, only a list shorter than the minimum
        /// fails, so a non-list value passes. Example: minimum 3 with a two-item list gives the
        /// message naming 3.
        /// </summary>
        private string getMininumCardinalityViolationMessage()
        {
            var mininumCardinality = Model?.Attribute?.MinimumCardinality;
            if (mininumCardinality == null || mininumCardinality <= 0)
            {
                return null;
            }

            if (WidgetValue == null)
            {
                return "Wert darf nicht leer sein.";
            }

            if (mininumCardinality == 1)
            {
                return null;
            }

            if (!((WidgetValue as IList)?.Count < mininumCardinality))
            {
                return null;
            }

            return $"Es sind nicht genügend Werte vorhanden (mininum: {mininumCardinality}).";
        }

        /// <summary>
        /// Only lists with more than one item are checked: a non-list value gives a null count, and
        /// the lifted comparisons on it are false. A null maximum also passes. Example: maximum 2
        /// with three items gives the message naming 2.
        /// </summary>
        private string getMaxinumCardinalityViolationMessage()
        {
            if (WidgetValue == null)
            {
                return null;
            }

            var numberOfValues = (WidgetValue as IList)?.Count;
            if (numberOfValues <= 1)
            {
                return null;
            }

            var maximumCardinality = Model?.Attribute?.MaximumCardinality;
            if (!(numberOfValues > maximumCardinality))
            {
                return null;
            }

            return $"Es sind zu viele Werte vorhanden (maximum: {maximumCardinality}).";
        }

        /// <summary>
        /// The model names a property on the bound object that holds the message text; a value that
        /// is not a string gives null.
        /// </summary>
        private string getErrorMessage()
        {
            var errorMessage = Model?.Attribute?.ErrorMessage;
            if (errorMessage == null)
            {
                return null;
            }

            return currentObject.GetProperty(errorMessage.TechnicalName) as string;
        }

        private string getWarningMessage()
        {
            var warnMessage = Model?.Attribute?.WarnMessage;
            if (warnMessage == null)
            {
                return null;
            }

            return currentObject.GetProperty(warnMessage.TechnicalName) as string;
        }

        private string getInfoMessage()
        {
            var infoMessage = Model?.Attribute?.InfoMessage;
            if (infoMessage == null)
            {
                return null;
            }

            return currentObject.GetProperty(infoMessage.TechnicalName) as string;
        }

        /// <summary>
        /// Skipped until a value control exists. IsValid becomes true exactly when the built
        /// message is null or empty.
        /// </summary>
        private void updateError()
        {
            var startTime = DateTime.Now;

            try
            {
                if (ValueControl == null)
                {
                    return;
                }

                // Setting ErrorMessage also updates the error provider's icon.
                ErrorMessage = BuildErrorMessage();
                IsValid = string.IsNullOrEmpty(ErrorMessage);
            }
            finally
            {
                Logging.LogDuration(MethodBase.GetCurrentMethod(), startTime);
            }
        }

        private void updateWarning()
        {
            if (ValueControl == null)
            {
                return;
            }

            WarningMessage = getWarningMessage();
        }

        private void updateInfo()
        {
            if (ValueControl == null)
            {
                return;
            }

            InformationMessage = getInfoMessage();
        }

        /// <summary>
        /// Places a Widget right neighbor at this widget's right edge; other IWidget kinds are not
        /// moved.
        /// </summary>
        private void relocateRightNeighbor()
        {
            var rightNeighbor = RightNeighbor as Widget;
            if (rightNeighbor == null)
            {
                return;
            }

            rightNeighbor.Location = new Point(Location.X + Width, Location.Y);
        }

        /// <summary>
        /// Sums, along the right chain, the widths of the widgets that claim extra width, leaving
        /// out tab pages that share their predecessor's width. Example: A 200 claiming, B 100 not
        /// claiming, C 300 claiming gives 500 from A and 300 from C.
        /// </summary>
        private int getTotalWidthOfClaimingWidgets()
        {
            var totalWidthOfClaimingWidgets = ((RightNeighbor as Widget)?.getTotalWidthOfClaimingWidgets() ?? 0);
            return (UseAdditionalWidth ? IsOnTabpage() ? 0 : Width : 0) + totalWidthOfClaimingWidgets;
        }

        /// <summary>
        /// Null-aware equality: two nulls are equal, one null is not, otherwise the first value's
        /// Equals decides.
        /// </summary>
        private static bool isEqual(object value1, object value2)
        {
            if (value1 == null && value2 == null)
            {
                return true;
            }

            if (value1 == null)
            {
                return false;
            }

            if (value2 == null)
            {
                return false;
            }

            return value1.Equals(value2);
        }

        /// <summary>
        /// Switching tabs asks the owner to bring the data up to date; a null page is ignored.
        /// </summary>
        private void tabControl_SelectedPageChanged(object sender, TabPageChangedEventArgs e)
        {
            if (e.Page == null)
            {
                return;
            }

            OwnerFormView?.AssureUpToDate();
        }

        #endregion

        #region class WidgetBehaviorButton

        /// <summary>
        /// Pairs a view behavior with the control that shows it, either an in-editor button or a
        /// toolbar item, so that shortcuts can report a name and an enabled state. Enabled is true
        /// when either control is enabled. Dispose releases the editor button's images, then the
        /// button, then the bar item.
        /// </summary>
        public class WidgetBehaviorButton : IDisposable
        {
            public ViewBehavior ViewBehavior { get; }
            public string Name => EditorButton?.Caption ?? BarItem?.Name;
            public bool Enabled => (EditorButton?.Enabled ?? false) || (BarItem?.Enabled ?? false);

            public EditorButton EditorButton { get; set; }
            public BarItem BarItem { get; set; }

            public WidgetBehaviorButton(ViewBehavior viewBehavior, EditorButton editorButton)
                : this(viewBehavior)
            {
                EditorButton = editorButton;
            }

            public WidgetBehaviorButton(ViewBehavior viewBehavior, BarItem barItem)
                : this(viewBehavior)
            {
                BarItem = barItem;
            }

            public WidgetBehaviorButton(ViewBehavior viewBehavior)
            {
                ViewBehavior = viewBehavior;
            }

            public void Dispose()
            {
                EditorButton?.ImageOptions?.Image?.Dispose();
                EditorButton?.Image?.Dispose();
                EditorButton?.Dispose();

                BarItem?.Dispose();
            }
        }

        #endregion

        #region protected properties

        /// <summary>
        /// Created stopped in Configure; ActivateAutoCommitTimer starts it as a one-shot, and
        /// AutoCommit stops it.
        /// </summary>
        protected Timer AutoCommitTimer;

        /// <summary>
        /// Tells if the widget is currently under initialization.
        /// </summary>
        /// <remarks>
        /// The user does not have to care about setting this flag false again. This is handled internally.
        /// </remarks>
        protected bool Initializing;

        #endregion

        #region private properties

        /// <summary>
        /// refreshTimer repeats at the model's update interval and is created in Configure;
        /// updateTimer is the one-shot created by UpdateAsync. Dispose disposes both.
        /// </summary>
        private Timer refreshTimer;
        private Timer updateTimer;

        /// <summary>
        /// The size and minimum size saved by SetInvisible and restored by SetVisible.
        /// </summary>
        private int savedWidth;
        private int savedMinWidth;

        private int savedHeight;
        private int savedMinHeight;

        /// <summary>
        /// The value control's back color at assignment, which SetEditableBackColor restores.
        /// </summary>
        private Color? originalBackColor;
        /// <summary>
        /// Ensures that only one HandleCreated subscription exists; handleCreated clears it again
        /// after running.
        /// </summary>
        private bool handleCreationRegistered;
        private bool updateAsynRunning;

        /// <summary>
        /// Set by Configure, which returns early for a non-FormViewWidget model; Dispose clears it.
        /// </summary>
        protected FormViewWidget Model;
        /// <summary>
        /// Re-entry guard for ValueChanged; UpdateCurrentObject also sets it while loading a new
        /// object.
        /// </summary>
        protected bool InChange;
        protected bool Uncommittable;
        protected DateTime LastChanged;
        /// <summary>
        /// Marks a frontend edit that has not been written yet. While set, UpdateCurrentObject,
        /// AssureUpToDate, RefreshDynamicReferences and visibleChanged leave the value alone.
        /// CommitChange clears it after writing, and UpdateSync clears it after skipping one
        /// update.
        /// </summary>
        protected bool Dirty;

        private bool updateOngoing;
        private object currentObject;
        private bool labelAsLink;
        private bool hasBehaviorButtons;
        /// <summary>
        /// Tri-state flags: null means not evaluated yet, and the update methods treat null as
        /// visible, enabled and editable.
        /// </summary>
        private bool? invisible;
        private bool? disabled;
        private bool? readOnly;
        private string labelText;
        private string errorMessage;
        private string warningMessage;
        private string informationMessage;
        private Control valueControl;
        private LabelControl label;
        private LabelPosition labelPosition;
        private WidgetMode mode;
        private DateTime? lastUpdated;

        #endregion

        #region public properties

        public int MinWidth { get; protected set; }

        public int MinHeight { get; protected set; }

        [Category("Charis")]
        [Description("if true, label can be clicked to activate the value")]
        public bool LabelAsLink
        {
            get
            {
                return labelAsLink;
            }
            set
            {
                // Toggling the link style rebuilds the label as a link or as plain text.
                if (Equals(labelAsLink, value))
                {
                    return;
                }

                labelAsLink = value;

                removeLabel();
                assureLabel();
            }
        }

        [Category("Charis")]
        [Description("text of the label")]
        public string LabelText
        {
            get
            {
                return labelText;
            }
            set
            {
                // Blank text is stored as null, which makes assureLabel remove the label.
                labelText = string.IsNullOrWhiteSpace(value) ? null : value;

                assureLabel();

                if (label != null)
                {
                    label.Text = labelText;
                }
            }
        }

        [Category("Charis")]
        [Description("position of the label")]
        public LabelPosition LabelPosition
        {
            get
            {
                return labelPosition;
            }
            set
            {
                // The position is stored before assureLabel runs, so the new label goes into the
                // right panel; the panel sizes are then set for that position.
                labelPosition = value;
                assureLabel();

                switch (labelPosition)
                {
                    case LabelPosition.Left:
                        showLeftHandLabel();
                        hideUpperSideLabel();
                        hideTabbedLabel();
                        break;

                    case LabelPosition.Top:
                        hideLeftHandLabel();
                        showUpperSideLabel();
                        hideTabbedLabel();
                        break;

                    case LabelPosition.AsTab:
                        hideLeftHandLabel();
                        hideUpperSideLabel();
                        showTabbedLabel();
                        break;

                    default:
                        hideLeftHandLabel();
                        hideUpperSideLabel();
                        hideTabbedLabel();
                        break;
                }
            }
        }

        [Category("Charis")]
        [Description("height of the label on the upper side")]
        public int LabelHeight
        {
            get
            {
                return topSidePanel.Height;
            }
            set
            {
                // A positive height forces the Top position, which first sets the top panel to 20;
                // the given height is applied after that. Example: 30 ends with position Top and a
                // 30 px top panel. Zero or less only resizes.
                if (value > 0)
                {
                    LabelPosition = LabelPosition.Top;
                }
                topSidePanel.Height = value;
            }
        }

        [Category("Charis")]
        [Description("width of the label on the left hand side")]
        public int LabelWidth
        {
            get
            {
                return leftSidePanel.Width;
            }
            set
            {
                // Same pattern as LabelHeight: a positive width forces the Left position, whose
                // default of 120 is then overwritten by the given width.
                if (value > 0)
                {
                    LabelPosition = LabelPosition.Left;
                }
                leftSidePanel.Width = value;
            }
        }

        [Category("Charis")]
        [Description("if true, a tool strip is shown on the upper side")]
        public bool HasBehaviorButtons
        {
            get
            {
                return hasBehaviorButtons;
            }
            set
            {
                // True builds the behavior buttons, which requires a configured Model; false
                // removes every bar.
                hasBehaviorButtons = value;

                if (hasBehaviorButtons)
                {
                    ShowBehaviorButtons();
                }
                else
                {
                    hideBehaviorButtons();
                }
            }
        }

        [Category("Charis")]
        [Description("mode of the widget")]
        public WidgetMode Mode
        {
            get
            {
                return mode;
            }
            set
            {
                // Repaints on every assignment, even when the mode is unchanged.
                mode = value;

                if (mode == WidgetMode.Panic)
                {
                    ShowPanicMode();
                    return;
                }

                if (mode == WidgetMode.Amended)
                {
                    ShowAmendedMode();
                    return;
                }

                ShowRelaxedMode();
            }
        }

        [Category("Charis")]
        [Description("if true, value cannot be changed")]
        public bool ReadOnly
        {
            get
            {
                // The getter counts a disabled widget as read-only, but the setter changes only
                // the readOnly flag. Example: disabled true, readOnly false: the getter returns
                // true, and setting false changes nothing because readOnly is not true.
                return readOnly == true || disabled == true;
            }
            set
            {
                if (value)
                {
                    if (readOnly == true)
                    {
                        return;
                    }
                    readOnly = true;
                    SetReadOnly();
                }
                else
                {
                    if (readOnly != true)
                    {
                        return;
                    }
                    readOnly = false;
                    SetEditable();
                }
            }
        }

        [Category("Charis")]
        [Description("if true, widget is disabled")]
        public bool Disabled
        {
            get
            {
                return disabled == true;
            }
            set
            {
                // Changes the flag only on a real transition; SetDisabled then also empties the
                // value through DeleteValue.
                if (value)
                {
                    if (disabled == true)
                    {
                        return;
                    }
                    disabled = true;
                    SetDisabled();
                }
                else
                {
                    if (disabled != true)
                    {
                        return;
                    }
                    disabled = false;
                    SetEnabled();
                }
            }
        }

        public bool NoBorder
        {
            get
            {
                // Borderless only when the model asks for no border and the label is not shown as
                // a tab.
                if (Model?.NoBorder == true)
                {
                    return Model?.LabelAsTab != true;
                }
                return false;
            }
        }

        [Category("Charis")]
        [Description("main control of the widget")]
        public Control ValueControl
        {
            get
            {
                return valueControl;
            }

            set
            {
                // The previous value control is removed from the panel and disposed, so a control
                // must not be shared between widgets or reassigned.
                if (valueControl != null)
                {
                    contentPanel.Controls.Remove(valueControl);
                    valueControl.Dispose();
                    valueControl = null;
                }

                valueControl = value;

                if (valueControl == null)
                {
                    return;
                }

                originalBackColor = valueControl.BackColor;
                // Example: label width 120, control 200, right panel 16 gives 120 + 200 + 6 + 16 =
                // 342. The height adds the label height, the control height, the toolbar height,
                // the default vertical spacing, and 22 or 26 px for a tab header (22 without
                // border).
                Width = LabelWidth + valueControl.Width + 6 + RightSidePanel.Width;
                Height = LabelHeight + valueControl.Height + ToolbarHeight() + GuiDefaults.VerticalSpacing + (LabelPosition == LabelPosition.AsTab ? NoBorder ? 22 : 26 : 0);

                // The label panel is then shrunk to the label's best size, narrowing the widget by
                // the same amount.
                MinimizeLabel();
                contentPanel.Controls.Add(valueControl);
                valueControl.Dock = DockStyle.Fill;
                valueControl.KeyDown += valueControlKeyDown;
            }
        }

        [Category("Charis")]
        [Description("error message")]
        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                errorMessage = value;
                // Blank text clears the icon. Warnings and information use the same rule below.
                errorProvider.SetError(contentSidePanel, string.IsNullOrWhiteSpace(errorMessage) ? null : errorMessage);
            }
        }

        [Category("Charis")]
        [Description("warning message")]
        public string WarningMessage
        {
            get
            {
                return warningMessage;
            }
            set
            {
                warningMessage = value;
                warningProvider.SetError(contentSidePanel, string.IsNullOrWhiteSpace(warningMessage) ? null : warningMessage);
            }
        }

        [Category("Charis")]
        [Description("information message")]
        public string InformationMessage
        {
            get
            {
                return informationMessage;
            }
            set
            {
                informationMessage = value;
                informationProvider.SetError(contentSidePanel, string.IsNullOrWhiteSpace(informationMessage) ? null : informationMessage);
            }
        }

        /// <summary>
        /// Set by Configure. Preview disables the behavior buttons, skips commits and tooltips, and
        /// makes IsReadOnly true.
        /// </summary>
        [Category("Charis")]
        [Description("if true, widget will behave as in a preview form (no data, disabled)")]
        public bool IsPreview { get; protected set; }

        [Category("Charis")]
        [Description("if true, the value in widget is valid")]
        public virtual bool? IsValid { get; protected set; }

        [Category("Charis")]
        [Description("if true, the background color of the content panel will be transaprent")]
        public bool ContentPanelTransparent
        {
            get
            {
                return contentPanel.Appearance.Options.UseBackColor;
            }
            set
            {
                // The getter reports only the use flag; the setter always stores a transparent
                // color and sets the flag to the given value.
                contentPanel.Appearance.BackColor = Color.Transparent;
                contentPanel.Appearance.Options.UseBackColor = value;
            }
        }

        [Category("Charis")]
        [Description("if true, the border of the content panel will be shown")]
        public bool ContentPanelBorder
        {
            get
            {
                // The border setting is held in the tab control's look-and-feel style: Office2003
                // means a border, Flat means none.
                return tabControl.LookAndFeel.Style == LookAndFeelStyle.Office2003;
            }
            set
            {
                if (value)
                {
                    tabControl.LookAndFeel.Style = LookAndFeelStyle.Office2003;
                    tabControl.LookAndFeel.UseDefaultLookAndFeel = true;
                }
                else
                {
                    tabControl.LookAndFeel.Style = LookAndFeelStyle.Flat;
                    tabControl.LookAndFeel.UseDefaultLookAndFeel = false;
                }
            }
        }

        [Category("Charis")]
        [Description("if true, widget uses all additional width")]
        public bool UseAdditionalWidth { get; set; }

        [Category("Charis")]
        [Description("if true, widget uses all additional height")]
        public bool UseAdditionalHeight { get; set; }

        public object CurrentObject
        {
            get
            {
                return currentObject;
            }
            set
            {
                // Every assignment goes through UpdateCurrentObject, including its Dirty and
                // thread checks.
                UpdateCurrentObject(value);
            }
        }

        /// <summary>
        /// Its ValueAmended event is wired to RefreshFrontendValueFromObject by UpdateCurrentObject
        /// and unwired on object change and in Dispose.
        /// </summary>
        public virtual Value GenericValue { get; set; }

        /// <summary>
        /// The base has no value; subclasses override it. The mandatory and cardinality checks read
        /// it, and DeleteValue writes null to it.
        /// </summary>
        public virtual object WidgetValue
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public string AttributeName { get; set; }

        public IWidget LeftNeighbor { get; set; }

        public IWidget RightNeighbor { get; set; }

        /// <summary>
        /// The x coordinate where a right neighbor starts.
        /// </summary>
        public int AdjacentX => Location.X + Width;

        public int MinLabelWidth
        {
            get
            {
                if (label == null)
                {
                    return 0;
                }
                if (string.IsNullOrWhiteSpace(LabelText))
                {
                    return 0;
                }
                if (labelPosition != LabelPosition.Left)
                {
                    return 0;
                }  

                // Nonzero only for a left-side label with text: its best width plus 3 px on each
                // side, the same formula MinimizeLabel uses.
                return label.CalcBestSize().Width + 3 + 3;
            }
        }

        public int WidthIncludingNeighbors
        {
            get
            {
                // The right edge of this widget less the default margin.
                var widthExcludingNeigborsTemp = Location.X + Width - GuiDefaults.Margin;

                if (RightNeighbor == null)
                {
                    return widthExcludingNeigborsTemp;
                }

                var rightNeighbor = (Widget)RightNeighbor;

                // A right neighbor in another tab control sits beside this one, so the answer
                // comes from the neighbor. Within the same tab control, the neighbor answers only
                // if it has a further neighbor; otherwise this widget's own edge is used.
                if (!TabControl.Equals(rightNeighbor.TabControl))
                {
                    return RightNeighbor.WidthIncludingNeighbors;
                }

                return rightNeighbor.RightNeighbor != null
                    ? RightNeighbor.WidthIncludingNeighbors
                    : widthExcludingNeigborsTemp;
            }
        }

        /// <summary>
        /// Caches MinWidthIncludingNeighbors; nothing in this class clears it, so later changes to
        /// MinWidth or to the neighbors do not change the value.
        /// </summary>
        private int? minWidthIncludingNeighbors;

        public int MinWidthIncludingNeighbors
        {
            get
            {
                if (minWidthIncludingNeighbors.HasValue)
                {
                    return minWidthIncludingNeighbors.Value;
                }

                // Example: A min 150 and B min 200 in different tab controls, with B last, gives
                // 150 + 200 = 350 from A. Widgets sharing one tab control instead give the largest
                // MinWidth among its pages.
                if (RightNeighbor == null)
                {
                    minWidthIncludingNeighbors = MinWidth;
                    return minWidthIncludingNeighbors.Value;
                }

                var rightNeighbor = (Widget)RightNeighbor;

                if (!TabControl.Equals(rightNeighbor.TabControl))
                {
                    minWidthIncludingNeighbors = MinWidth + (((RightNeighbor as Widget)?.MinWidthIncludingNeighbors) ?? 0);
                    return minWidthIncludingNeighbors.Value;
                }

                minWidthIncludingNeighbors = getMaxMinWidth(TabControl);
                return minWidthIncludingNeighbors.Value;
            }
        }

        /// <summary>
        /// Only pages whose Tag holds a Widget count; a control with none gives 0.
        /// </summary>
        private int getMaxMinWidth(DevExpress.XtraTab.XtraTabControl xtraTabControl)
        {
            var maxMinWidth = 0;

            foreach (XtraTabPage xtraTabPage in xtraTabControl.TabPages)
            {
                var widget = xtraTabPage.Tag as Widget;
                if (widget != null)
                {
                    var widgetMinWidth = widget.MinWidth;
                    if (widgetMinWidth > maxMinWidth)
                    {
                        maxMinWidth = widgetMinWidth;
                    }
                }
            }

            return maxMinWidth;
        }

        public bool LabelOnLeftHandSide => labelPosition == LabelPosition.Left;

        public bool LabelAsTab => LabelPosition.AsTab == labelPosition;

        public bool LabelOnTop => LabelPosition.Top == labelPosition;

        public bool NoLabel => LabelPosition.None == labelPosition;

        public bool AdjacentToPredecessor { get; set; }

        public bool HasDynamicValue { get; protected set; }

        public virtual bool IsInChange => InChange;

        public virtual bool IsUncommittable => Uncommittable;

        public bool IsMandatory
        {
            get
            {
                return Model == null ? false : Model.Mandatory == true;
            }
        }

        public IObjectAdministration OwnerFormView { get; set; }

        /// <summary>
        /// The application's entry-point form; every cross-thread re-post in this class targets it.
        /// </summary>
        public Form MainForm
        {
            get
            {
                return Application.MyEntryPointsForm;
            }
        }

        public ObjectForm ObjectForm
        {
            get
            {
                var ownerForm = FindForm();

                // Uses the hosting form when the widget is on a form, which gives null if that
                // form is not an ObjectForm. A widget with no form asks its left neighbors in
                // turn.
                return ownerForm != null
                    ? ownerForm as ObjectForm
                    : (LeftNeighbor as Widget)?.ObjectForm;
            }
        }

        public XtraTabControl TabControl
        {
            get
            {
                // A widget whose own tab control has no pages uses its left neighbor's tab
                // control, walking left as needed.
                return tabControl.TabPages.Any()
                    ? tabControl
                    : (LeftNeighbor as Widget)?.TabControl;
            }
        }

        public DevExpress.Utils.ToolTipController ToolTipController
        {
            get
            {
                // Null unless the owner is an ObjectForm; AssignTooltip then sets a null
                // controller.
                return (OwnerFormView as ObjectForm)?.TooltipController;
            }
        }

        public DateTime LastChangeTimestamp => LastChanged;

        int IWidget.Width
        {
            get
            {
                return Width;
            }
            set
            {
                Width = value;
            }
        }

        int IWidget.Height
        {
            get
            {
                return Height;
            }
            set
            {
                Height = value;
            }
        }

        bool IFocusable.Focus()
        {
            return Focus();
        }

        protected bool MainFormInvokeRequired
        {
            get
            {
                // On the main form's thread, a thread not named "GUI" is logged as a warning; the
                // check expects the GUI thread to carry that name.
                var mainFormInvokingRequired = MainForm.InvokeRequired;
                var threadName = Thread.CurrentThread.Name;
                if (!mainFormInvokingRequired && !object.Equals(threadName, "GUI"))
                {
                    Serilog.Log.Warning($"{MethodBase.GetCurrentMethod().Fullname()}, not invoke required in non-GUI thread: {threadName}");
                }
                return mainFormInvokingRequired;
            }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Configure must run before objects are bound, because it creates AutoCommitTimer and sets
        /// Model, which most other methods read. A model of any other type leaves the widget
        /// unconfigured.
        /// </summary>
        public virtual void Configure(object model, bool preview)
        {
            Model = model as FormViewWidget;
            if (Model == null)
            {
                return;
            }

            MinWidth = Model.Width.GetValueOrDefault();
            MinHeight = Model.Height.GetValueOrDefault();

            IsPreview = preview;
            IsValid = true;

            var attribute = Model.Attribute;
            HasDynamicValue = attribute?.IsCalculated() == true;

            var labelText = Model.GetLanguageString(Attributes.FormViewWidget.Name);
            // Example: model name "Amount" gives the label "Amount:", or "Amount" without the
            // colon when shown as a tab; NoLabel here reads the position set before this call.
            LabelText = (NoLabel) ? null : (Model.LabelAsTab == true) ? labelText : $"{labelText}:";

            // A blank name gives no label; otherwise Top is chosen before AsTab, and Left is the
            // fallback.
            LabelPosition
                = NoLabel || string.IsNullOrWhiteSpace(labelText)
                    ? LabelPosition.None
                    : Model.LabelOnTop == true
                        ? LabelPosition.Top
                        : Model.LabelAsTab == true
                            ? LabelPosition.AsTab
                            : LabelPosition.Left;

            HasBehaviorButtons = HasBehaviors();
            UseAdditionalWidth = Model.UseAdditionalWidth == true;
            UseAdditionalHeight = Model.UseAdditionalHeight == true;
            AdjacentToPredecessor = Model.AdjacentToPredecessor == true;

            // The handler reloads the value and state each time the widget becomes visible.
            VisibleChanged += visibleChanged;


            AutoCommitTimer = new Timer(AutoCommit);


            // Periodic refresh at the model's interval in milliseconds; the callback runs on a
            // thread-pool thread and AssureUpToDate re-posts itself to the GUI thread.
            if (Model?.PeriodicallyUpdateValue != null)
            {
                var updateInterval = Model.PeriodicallyUpdateValue.Value;
                refreshTimer = new Timer(refresh);
                refreshTimer.Change(updateInterval, updateInterval);
            }
        }

        private void refresh(object state)
        {
            AssureUpToDate();
        }

        /// <summary>
        /// Requires Model; subclasses may widen what counts as a behavior.
        /// </summary>
        protected virtual bool HasBehaviors()
        {
            return Model.ViewBehaviors.Any();
        }

        /// <summary>
        /// On becoming visible with a bound object, the value is reloaded unless an edit is
        /// pending; UpdateState runs in either case.
        /// </summary>
        private void visibleChanged(object sender, EventArgs e)
        {
            if (!Visible)
            {
                return;
            }

            if (CurrentObject == null)
            {
                return;
            }

            try
            {
                if (Dirty)
                {
                    return;
                }

                AssignValueFromObject();
            }
            finally
            {
                UpdateState();
            }
        }

        /// <summary>
        /// Shows the model comment as a tooltip with a hand icon and a fixed title, but only
        /// outside preview, with non-blank text and when the value control is a DevExpress
        /// BaseControl.
        /// </summary>
        public void AssignTooltip()
        {
            if (IsPreview)
            {
                return;
            }

            string text = Model.Comment;

            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            var baseControl = ValueControl as BaseControl;
            if (baseControl == null)
            {
                return;
            }

            baseControl.ToolTipController = ToolTipController;
            baseControl.ToolTipIconType = ToolTipIconType.Hand;
            baseControl.ToolTipTitle = "Hinweis";

            baseControl.ToolTip = text;
        }

        /// <summary>
        /// updateVisibility calls these only on a change, so the saved fields hold the last visible
        /// size and minimum size.
        /// </summary>
        public virtual void SetVisible()
        {
            Width = savedWidth;
            MinWidth = savedMinWidth;

            Height = savedHeight;
            MinHeight = savedMinHeight;
            Visible = true;
        }

        public virtual void SetInvisible()
        {
            savedWidth = Width;
            savedMinWidth = MinWidth;

            savedHeight = Height;
            savedMinHeight = MinHeight;

            Width = 0;
            MinWidth = 0;

            Height = 0;
            MinHeight = 0;
            // Mono cannot give an X11 window a size of 0 and later restores the old size.
            Visible = false;
        }

        /// <summary>
        /// Restores editability before re-enabling the control, so the back color and buttons
        /// recover too.
        /// </summary>
        public virtual void SetEnabled()
        {
            SetEditable();

            if (ValueControl != null)
            {
                ValueControl.Enabled = true;
            }
        }

        /// <summary>
        /// Applies the read-only look, disables the control and then empties the value in the bound
        /// object through DeleteValue.
        /// </summary>
        public virtual void SetDisabled()
        {
            SetReadOnly();

            if (ValueControl != null)
            {
                ValueControl.Enabled = false;
            }

            DeleteValue();
        }

        /// <summary>
        /// Re-enables the control, restores its back color, enables the unconditioned behavior
        /// buttons and adds the widget back to the tab order.
        /// </summary>
        public virtual void SetEditable()
        {
            if (ValueControl != null)
            {
                ValueControl.Enabled = true;
                SetEditableBackColor();
            }

            enableBehaviorButtons();
            TabStop = true;
        }

        /// <summary>
        /// The value control stays enabled, and only custom-class widgets outside preview get the
        /// gray tint. Unconditioned behavior buttons are disabled, and the widget leaves the tab
        /// order.
        /// </summary>
        public virtual void SetReadOnly()
        {
            if (ValueControl != null)
            {
                ValueControl.Enabled = true;
                if (!IsPreview && !string.IsNullOrEmpty(Model.WidgetClass))
                {
                    SetReadOnlyBackColor();
                }
            }

            disableBehaviorButtons();
            TabStop = false;
        }

        /// <summary>
        /// Example: a label panel of 120 with a target of 80 gives a delta of 40, so a width of 342
        /// becomes 302, which also becomes the new minimum.
        /// </summary>
        public void ResizeLabelAndWidget(int labelWidth)
        {
            var delta = leftSidePanel.Width - labelWidth;

            Width -= delta;
            MinWidth = Width;

            leftSidePanel.Width = labelWidth;
        }

        /// <summary>
        /// Re-posts itself through this control's own message loop, not the main form's, when
        /// called off its thread.
        /// </summary>
        public virtual void ApplyHeight(int height)
        {
            if (InvokeRequired)
            {
                Serilog.Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
                BeginInvoke((MethodInvoker)delegate
                {
                    ApplyHeight(height);
                });
                return;
            }

            Height = height;
        }

        public virtual void ApplyAdditionalWidth(int additionalWidth)
        {
            if (InvokeRequired)
            {
                Serilog.Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
                BeginInvoke((MethodInvoker)delegate
                {
                    ApplyAdditionalWidth(additionalWidth);
                });
                return;
            }

            // The share is proportional to width among the claiming widgets from here rightwards.
            // Example: 100 extra with A 200 claiming, B not claiming and C 300 claiming: A takes
            // round(100·200/500) = 40 and passes 60 on; B passes 60 on; C takes round(60·300/300)
            // = 60.
            var widthStillAllowedToConsume = additionalWidth;

            if (UseAdditionalWidth)
            {
                // getTotalWidthOfClaimingWidgets leaves out tab pages, so a tab page adds its own
                // width back in to get a nonzero total.
                var totalWidthOfClaimingWidgets = getTotalWidthOfClaimingWidgets() + (IsOnTabpage() ? Width : 0);
                var consumedWidth = totalWidthOfClaimingWidgets == 0 ? 0 : (int)Math.Round(1.0 * additionalWidth * Width / totalWidthOfClaimingWidgets, MidpointRounding.AwayFromZero);

                Width += consumedWidth;

                // A tab widget followed by an adjacent tab widget does not subtract its share, so
                // the next page in the same tab control receives the same extra width.
                if (widthConsumed())
                {
                    widthStillAllowedToConsume -= consumedWidth;
                }
            }

            RightNeighbor?.ApplyAdditionalWidth(widthStillAllowedToConsume);
        }


        /// <summary>
        /// False only when this widget and its right neighbor are both tab-labelled and the
        /// neighbor is adjacent to this one, meaning they share one horizontal slot.
        /// </summary>
        private bool widthConsumed()
        {
            var rightNeighbor = RightNeighbor as Widget;

            if (LabelAsTab)
            {
                if (rightNeighbor?.LabelAsTab == true)
                {
                    return !rightNeighbor.AdjacentToPredecessor;
                }
            }

            return true;
        }
        

        /// <summary>
        /// A pending edit blocks rebinding, and so does disposal. Calls from other threads are
        /// re-posted to the main form, and an error while posting is logged and dropped.
        /// </summary>
        public void UpdateCurrentObject(object newObject)
        {
            if (IsDisposed)
            {
                return;
            }

            if (Dirty)
            {
                return;
            }

            if (MainFormInvokeRequired)
            {
                Serilog.Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
                try
                {
                    MainForm.BeginInvoke((MethodInvoker)delegate
                    {
                        UpdateCurrentObject(newObject);
                    });
                }
                catch (Exception e)
                {
                    Serilog.Log.Error(e, $"{MethodBase.GetCurrentMethod().Fullname()}, error invoking");
                }

                return;
            }

            Serilog.Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");

            var startTime = DateTime.Now;

            // InChange stays set while loading, so a ValueChanged triggered by filling the control
            // returns at once instead of writing back.
            InChange = true;
            try
            {
                var currentObjectChanged = !isEqual(currentObject, newObject);

                // The old value's amendment event is detached before the object changes, so an old
                // object can no longer refresh this widget.
                if (currentObjectChanged && GenericValue != null)
                {
                    GenericValue.ValueAmended -= RefreshFrontendValueFromObject;
                    GenericValue = null;
                }

                if (currentObjectChanged)
                {
                    GenericValue = null;

                    // The hook runs while currentObject still holds the previous object;
                    // AssignValueFromObject then loads from the new one and may set GenericValue.
                    CurrentObjectUpdating(newObject);
                    currentObject = newObject;

                    AssignValueFromObject();
                }

                // Amended is shown only for an editable, non-calculated value whose GenericValue
                // reports an amendment; anything else is Relaxed. This runs even when the object
                // is unchanged.
                Mode = HasDynamicValue || ReadOnly || (GenericValue?.IsAmended() != true)
                    ? WidgetMode.Relaxed
                    : WidgetMode.Amended;

                // The event is attached only after a change, which pairs with the detach above.
                if (currentObjectChanged && GenericValue != null)
                {
                    GenericValue.ValueAmended += RefreshFrontendValueFromObject;
                }
            }
            finally
            {
                InChange = false;

                // State is re-evaluated after every call, even when the same object is bound
                // again.
                UpdateState();

                var objectId = $"{(CurrentObject as Object)?.ToIdString()} using {Model?.ToIdString()}";
                Logging.LogDuration(MethodBase.GetCurrentMethod(), startTime, objectId);
            }
        }

        /// <summary>
        /// Hook that runs before the new object is stored; the base does nothing.
        /// </summary>
        public virtual void CurrentObjectUpdating(object newObject)
        {
        }

        public virtual void AssureUpToDate()
        {
            Serilog.Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, {ToVerboseString()} started...");
            if (Disposing)
            {
                Serilog.Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, {ToVerboseString()}: Disposing");
                return;
            }

            if (IsDisposed)
            {
                Serilog.Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, {ToVerboseString()}: IsDisposed");
                return;
            }

            if (Dirty)
            {
                Serilog.Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, {ToVerboseString()}: Dirty");
                return;
            }

            // Without a window handle, only a HandleCreated subscription is registered. That
            // handler runs UpdateState, not this method.
            if (!IsHandleCreated && !handleCreationRegistered)
            {
                Serilog.Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, {ToVerboseString()}: Handle not created");
                handleCreationRegistered = true;
                HandleCreated += handleCreated;
                return;
            }

            if (MainFormInvokeRequired)
            {
                Serilog.Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, {ToVerboseString()}, invoke required");
                MainForm.BeginInvoke((MethodInvoker)AssureUpToDate);
                return;
            }

            Object charisObject = CurrentObject as Object;
            if (charisObject == null)
            {
                Serilog.Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, {ToVerboseString()}: CurrentObject is not valid");
                return;
            }

            // Unlike IsUpdated, this is an exact timestamp comparison. An unchanged object only
            // drops a leftover non-relaxed mode, and any difference reloads the value.
            if (Equals(lastUpdated, charisObject.UpdatedOn))
            {
                Serilog.Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, {ToVerboseString()}: lastUpdated equals UpdatedOn");
                if (!Equals(WidgetMode.Relaxed, Mode))
                {
                    Mode = WidgetMode.Relaxed;
                }
            }
            else
            {
                Serilog.Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, {ToVerboseString()}, calling AssignValueFromObject");
                AssignValueFromObject();
                Serilog.Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, {ToVerboseString()}, finished");
            }
        }

        /// <summary>
        /// Only a left-side label exists to shrink; top, tab and missing labels keep their panel
        /// size.
        /// </summary>
        public void MinimizeLabel()
        {
            if (LabelAsTab)
            {
                return;
            }

            if (LabelOnTop)
            {
                return;
            }

            if (NoLabel)
            {
                return;
            }

            if (label == null)
            {
                return;
            }

            var width = label.CalcBestSize().Width + 3 + 3;

            ResizeLabelAndWidget(width);
        }

        public virtual void FocusValueControl()
        {
            ValueControl?.Focus();
        }

        public virtual void ManageFocus()
        {
        }

        /// <summary>
        /// Preview never writes. Off the GUI thread the call is re-posted, so a commit from the
        /// auto-commit timer runs later on the main form's thread.
        /// </summary>
        public virtual void CommitChange()
        {
            if (IsPreview)
            {
                return;
            }

            if (MainFormInvokeRequired)
            {
                Serilog.Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, {ToVerboseString()}, invoke required");
                MainForm.BeginInvoke((MethodInvoker)CommitChange);
                return;
            }

            var startTime = DateTime.Now;

            try
            {
                // TerminateChange lets subclasses finish an in-progress edit. InChange is then
                // cleared so that ValueChanged does not reject the write.
                TerminateChange();

                InChange = false;
                if (!Dirty)
                {
                    return;
                }

                Serilog.Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, {AttributeName}, {Model?.ToIdString()}: {WidgetValue}");

                ValueChanged(WriteFrontendValueToObject);
                // Dirty is cleared even when the write failed, because ValueChanged handles its
                // own exceptions and returns normally.
                Dirty = false;
            }
            finally
            {
                Logging.LogDuration(MethodBase.GetCurrentMethod(), startTime);
            }
        }

        /// <summary>
        /// Hook run at the start of every commit; the base does nothing.
        /// </summary>
        protected virtual void TerminateChange()
        {
        }

        /// <summary>
        /// The order matters: the mode is reset first, then editability, enabling and visibility
        /// are computed, then the three messages, then the conditional button states. The error is
        /// built last, after the enabling result that the mandatory check reads.
        /// </summary>
        public virtual void UpdateState()
        {
            if (Disposing)
            {
                return;
            }

            if (IsDisposed)
            {
                return;
            }

            // Before a handle exists, the update is deferred to HandleCreated, and only one
            // subscription is registered.
            if (!IsHandleCreated && !handleCreationRegistered)
            {
                handleCreationRegistered = true;
                HandleCreated += handleCreated;
                return;
            }

            if (MainFormInvokeRequired)
            {
                Serilog.Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
                MainForm.BeginInvoke((MethodInvoker)UpdateState);
                return;
            }

            Serilog.Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, {Model?.ToIdString()}");

            var startTime = DateTime.Now;

            try
            {
                ResetWidgetMode();

                updateEditability();
                updateEnabling();
                updateVisibility();

                updateInfo();
                updateWarning();
                updateError();

                updateBehaviorButtonStates();
            }
            finally
            {
                Logging.LogDuration(MethodBase.GetCurrentMethod(), startTime);
            }
        }

        /// <summary>
        /// Runs the deferred update once, then unsubscribes and allows a later registration.
        /// </summary>
        private void handleCreated(object sender, EventArgs e)
        {
            UpdateState();

            HandleCreated -= handleCreated;
            handleCreationRegistered = false;
        }

        /// <summary>
        /// Hook for size recalculation; the base does nothing.
        /// </summary>
        public virtual void UpdateSize()
        {
        }

        /// <summary>
        /// Unlike CommitChange, this writes without checking Dirty and leaves Dirty as it is.
        /// </summary>
        public virtual void ValueChangedByGui()
        {
            InChange = false;
            ValueChanged(WriteFrontendValueToObject);
        }

        /// <summary>
        /// Routes a change coming from the bound object through ValueChanged with
        /// RefreshFrontendValueFromObject as the update step.
        /// </summary>
        public virtual void ValueChangedByObject()
        {
            InChange = false;
            ValueChanged(RefreshFrontendValueFromObject);
        }

        /// <summary>
        /// The base only stamps lastUpdated; overrides write the control value into the object and
        /// call this base.
        /// </summary>
        public virtual void WriteFrontendValueToObject()
        {
            UpdateLastUpdated();
        }

        /// <summary>
        /// Reloads from the object unless an edit is pending, and logs the time taken with the
        /// attribute and object ids.
        /// </summary>
        public virtual void RefreshDynamicReferences()
        {
            if (Dirty)
            {
                return;
            }

            var startTime = DateTime.Now;

            try
            {
                AssignValueFromObject();
            }
            finally
            {
                var charisObject = CurrentObject as Object;
                Logging.LogDuration(MethodBase.GetCurrentMethod(), startTime, $"{AttributeName} of {charisObject?.ToIdString()} using {Model?.ToIdString()}");
            }
        }

        public virtual void RefreshFrontendValueFromObject()
        {
            if (Disposing)
            {
                return;
            }

            if (IsDisposed)
            {
                return;
            }

            if (MainFormInvokeRequired)
            {
                Serilog.Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
                MainForm.BeginInvoke((MethodInvoker)RefreshFrontendValueFromObject);
                return;
            }

            Serilog.Log.Verbose($"GenericValue.ValueAmended => {MethodBase.GetCurrentMethod().Fullname()}, invoked");

            // Nothing more happens while the owner form is the active form; otherwise the base
            // only clears InChange, and overrides reload the displayed value.
            if (Form.ActiveForm == OwnerFormView)
            {
                return;
            }

            InChange = false;
        }

        public virtual void ValueChanged(VoidNullMethod updateValue)
        {
            var methodStartTime = DateTime.Now;

            // A nested call during a running update or an object load returns without doing
            // anything.
            if (InChange)
            {
                return;
            }

            InChange = true;
            Mode = WidgetMode.Relaxed;

            var charisObject = CurrentObject as Object;
            var charisObjectId = charisObject?.ToIdString();

            try
            {
                updateValue.Invoke();

                // A successful write shows Amended, except for calculated or read-only values,
                // which stay Relaxed.
                if (!HasDynamicValue && !ReadOnly)
                {
                    Mode = WidgetMode.Amended;
                }

                return;
            }
            catch (NoSetterException e)
            {
                Serilog.Log.Error(e, $"cannot write property {AttributeName} of object {charisObjectId} in widget {Model?.ToIdString()} - should widget be read-only?");
                return;
            }
            catch (Exception e)
            {
                // Any other failure marks the widget uncommittable and shows Panic while the modal
                // exception dialog is open. It then clears the flags and reloads the object's
                // value, discarding the edit.
                Uncommittable = true;
                Mode = WidgetMode.Panic;
                new ExceptionForm(e).ShowDialog();
                Mode = WidgetMode.Relaxed;
                InChange = false;
                Uncommittable = false;
                AssignValueFromObject();

                return;
            }
            finally
            {
                InChange = false;

                Logging.LogDuration(MethodBase.GetCurrentMethod(), methodStartTime, $"{AttributeName} of {charisObjectId} using {Model?.ToIdString()}");
            }
        }

        /// <summary>
        /// Reports the stored flag only; a null flag, meaning not evaluated yet, gives false.
        /// </summary>
        public bool IsDisabled()
        {
            return disabled == true;
        }

        /// <summary>
        /// Checks only the static sources: preview, model, form view and owner. The editable
        /// condition and the disabled state are not considered here, unlike in updateEditability.
        /// </summary>
        public bool IsReadOnly()
        {
            if (IsPreview)
            {
                return true;
            }

            if (Model?.ReadOnly == true)
            {
                return true;
            }

            if (Model?.FormView?.ReadOnly == true)
            {
                return true;
            }

            if (OwnerFormView?.IsReadOnly() == true)
            {
                return true;
            }

            return false;
        }

        #endregion

        #region disposal

        /// <summary>
        /// Disposal first stops the timers; a widget without a handle then only runs the base
        /// disposal. Otherwise it detaches the value-amended handler, then releases the designer
        /// components, the bar dock controls, the provider icons and the shortcut button images.
        /// The base disposal of the control and its children runs at once on the GUI thread and is
        /// posted to the main form's message loop from any other thread.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The timers are stopped first so that no new refresh, commit or update callback
            // starts during teardown; a callback that is already running may still finish.
            refreshTimer?.Dispose();
            AutoCommitTimer?.Dispose();
            updateTimer?.Dispose();

            if (!IsHandleCreated)
            {
                base.Dispose(disposing);
                return;
            }

            // Detaching here keeps a still-living value object from calling back into a disposed
            // widget.
            if (GenericValue != null)
            {
                GenericValue.ValueAmended -= RefreshFrontendValueFromObject;
            }

            if (disposing && components != null)
            {
                components.Dispose();
            }

            barDockControlTop.Dispose();
            barDockControlLeft.Dispose();
            barDockControlRight.Dispose();
            barDockControlBottom.Dispose();

            errorProvider?.Icon?.Dispose();
            errorProvider?.Dispose();
            warningProvider?.Icon?.Dispose();
            warningProvider?.Dispose();
            informationProvider?.Icon?.Dispose();
            informationProvider?.Dispose();

            Model = null;

            // Disposes each shortcut button's images and controls; buttons without a shortcut are
            // not in the map.
            if (ShortcutBehaviorButtons != null)
            {
                foreach (var button in ShortcutBehaviorButtons.Values)
                {
                    button.Dispose();
                }
            }

            // Off the GUI thread, the base disposal and the disposal of each child control are
            // posted to the main form and run later. Any exception from posting is swallowed.
            if (MainFormInvokeRequired)
            {
                try
                {
                    MainForm.BeginInvoke((MethodInvoker)delegate
                    {
                        base.Dispose(disposing);

                        if (Controls != null)
                        {
                            foreach (Control control in Controls)
                            {
                                control.Dispose();
                            }
                        }

                        ValueControl?.Dispose();
                    });
                }
                catch (Exception)
                {
                }

                return;
            }

            base.Dispose(disposing);
            ValueControl?.Dispose();
        }

        #endregion

        #region Component Designer generated code

        private System.ComponentModel.IContainer components;
        private SidePanel leftSidePanel;
        private SidePanel topSidePanel;
        private PanelControl contentPanel;
        private SidePanel rightSidePanel;
        private BarManager contentBarManager;
        private BarDockControl barDockControlTop;
        private BarDockControl barDockControlBottom;
        private BarDockControl barDockControlLeft;
        private BarDockControl barDockControlRight;
        private ErrorProvider errorProvider;
        private ErrorProvider warningProvider;
        private ErrorProvider informationProvider;
        private SidePanel contentSidePanel;
        private XtraTabControl tabControl;
        private XtraTabPage tabPage;

        /// <summary>
        /// Builds the layout: the user control with 2 px padding holds the left, top and right side
        /// panels, and a content side panel that fills the rest. Inside it a single-page tab
        /// control hosts contentPanel, where the value control docks. The bar manager's form is the
        /// tab page, so toolbars dock inside it. The three providers attach to the content side
        /// panel, and the enabled, location, size and tab-change handlers are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Widget));
            leftSidePanel = new SidePanel();
            topSidePanel = new SidePanel();
            contentPanel = new PanelControl();
            barDockControlLeft = new BarDockControl();
            contentBarManager = new BarManager(components);
            barDockControlTop = new BarDockControl();
            barDockControlBottom = new BarDockControl();
            barDockControlRight = new BarDockControl();
            tabPage = new XtraTabPage();
            contentSidePanel = new SidePanel();
            tabControl = new XtraTabControl();
            rightSidePanel = new SidePanel();
            errorProvider = new ErrorProvider(components);
            warningProvider = new ErrorProvider(components);
            informationProvider = new ErrorProvider(components);
            ((ISupportInitialize)contentPanel).BeginInit();
            contentPanel.SuspendLayout();
            ((ISupportInitialize)contentBarManager).BeginInit();
            tabPage.SuspendLayout();
            contentSidePanel.SuspendLayout();
            ((ISupportInitialize)tabControl).BeginInit();
            tabControl.SuspendLayout();
            ((ISupportInitialize)errorProvider).BeginInit();
            ((ISupportInitialize)warningProvider).BeginInit();
            ((ISupportInitialize)informationProvider).BeginInit();
            SuspendLayout();
            // 
            // leftSidePanel
            // 
            leftSidePanel.AllowResize = false;
            leftSidePanel.BorderThickness = 0;
            leftSidePanel.Dock = DockStyle.Left;
            leftSidePanel.Location = new Point(2, 2);
            leftSidePanel.Name = "leftSidePanel";
            leftSidePanel.Size = new System.Drawing.Size(115, 110);
            leftSidePanel.TabIndex = 2;
            leftSidePanel.TabStop = false;
            // 
            // topSidePanel
            // 
            topSidePanel.AllowResize = false;
            topSidePanel.BorderThickness = 0;
            topSidePanel.Dock = DockStyle.Top;
            topSidePanel.Location = new Point(117, 2);
            topSidePanel.Name = "topSidePanel";
            topSidePanel.Size = new System.Drawing.Size(343, 16);
            topSidePanel.TabIndex = 1;
            topSidePanel.TabStop = false;
            // 
            // contentPanel
            // 
            contentPanel.Appearance.BackColor = Color.FromArgb(238, 243, 250);
            contentPanel.Appearance.Options.UseBackColor = true;
            contentPanel.BorderStyle = BorderStyles.NoBorder;
            contentPanel.Controls.Add(barDockControlLeft);
            contentPanel.Controls.Add(barDockControlRight);
            contentPanel.Controls.Add(barDockControlBottom);
            contentPanel.Controls.Add(barDockControlTop);
            contentPanel.Dock = DockStyle.Fill;
            contentPanel.Location = new Point(0, 0);
            contentPanel.LookAndFeel.Style = LookAndFeelStyle.Flat;
            contentPanel.LookAndFeel.UseDefaultLookAndFeel = false;
            contentPanel.Name = "contentPanel";
            contentPanel.Size = new System.Drawing.Size(343, 72);
            contentPanel.TabIndex = 0;
            // 
            // barDockControlLeft
            // 
            barDockControlLeft.CausesValidation = false;
            barDockControlLeft.Dock = DockStyle.Left;
            barDockControlLeft.Location = new Point(0, 0);
            barDockControlLeft.Manager = contentBarManager;
            barDockControlLeft.Size = new System.Drawing.Size(0, 72);
            // 
            // contentBarManager
            // 
            contentBarManager.AllowCustomization = false;
            contentBarManager.DockControls.Add(barDockControlTop);
            contentBarManager.DockControls.Add(barDockControlBottom);
            contentBarManager.DockControls.Add(barDockControlLeft);
            contentBarManager.DockControls.Add(barDockControlRight);
            contentBarManager.Form = tabPage;
            contentBarManager.Images = WidgetBehaviorImageList.GetImageList();
            contentBarManager.MaxItemId = 7;
            // 
            // barDockControlTop
            // 
            barDockControlTop.CausesValidation = false;
            barDockControlTop.Dock = DockStyle.Top;
            barDockControlTop.Location = new Point(0, 0);
            barDockControlTop.Manager = contentBarManager;
            barDockControlTop.Size = new System.Drawing.Size(343, 0);
            // 
            // barDockControlBottom
            // 
            barDockControlBottom.CausesValidation = false;
            barDockControlBottom.Dock = DockStyle.Bottom;
            barDockControlBottom.Location = new Point(0, 72);
            barDockControlBottom.Manager = contentBarManager;
            barDockControlBottom.Size = new System.Drawing.Size(343, 0);
            // 
            // barDockControlRight
            // 
            barDockControlRight.CausesValidation = false;
            barDockControlRight.Dock = DockStyle.Right;
            barDockControlRight.Location = new Point(343, 0);
            barDockControlRight.Manager = contentBarManager;
            barDockControlRight.Size = new System.Drawing.Size(0, 72);
            // 
            // tabPage
            // 
            tabPage.Appearance.PageClient.BackColor = Color.FromArgb(238, 243, 250);
            tabPage.Appearance.PageClient.Options.UseBackColor = true;
            tabPage.Controls.Add(contentPanel);
            tabPage.Margin = new System.Windows.Forms.Padding(0);
            tabPage.Name = "tabPage";
            tabPage.Size = new System.Drawing.Size(343, 72);
            tabPage.Text = "Attribute";
            // 
            // contentSidePanel
            // 
            contentSidePanel.AllowResize = false;
            contentSidePanel.Appearance.BackColor = Color.FromArgb(238, 243, 250);
            contentSidePanel.Appearance.Options.UseBackColor = true;
            contentSidePanel.BorderThickness = 0;
            contentSidePanel.Controls.Add(tabControl);
            contentSidePanel.Dock = DockStyle.Fill;
            contentSidePanel.Location = new Point(117, 18);
            contentSidePanel.Name = "contentSidePanel";
            contentSidePanel.Size = new System.Drawing.Size(343, 94);
            contentSidePanel.TabIndex = 0;
            // 
            // tabControl
            // 
            tabControl.AppearancePage.Header.BackColor = Color.FromArgb(238, 243, 250);
            tabControl.AppearancePage.Header.BorderColor = Color.DimGray;
            tabControl.AppearancePage.Header.ForeColor = Color.DimGray;
            tabControl.AppearancePage.Header.Options.UseBackColor = true;
            tabControl.AppearancePage.Header.Options.UseBorderColor = true;
            tabControl.AppearancePage.Header.Options.UseForeColor = true;
            tabControl.AppearancePage.HeaderActive.BackColor = Color.White;
            tabControl.AppearancePage.HeaderActive.BackColor2 = Color.FromArgb(238, 243, 250);
            tabControl.AppearancePage.HeaderActive.BorderColor = Color.White;
            tabControl.AppearancePage.HeaderActive.ForeColor = Color.Black;
            tabControl.AppearancePage.HeaderActive.Options.UseBackColor = true;
            tabControl.AppearancePage.HeaderActive.Options.UseBorderColor = true;
            tabControl.AppearancePage.HeaderActive.Options.UseForeColor = true;
            tabControl.AppearancePage.HeaderDisabled.BackColor = Color.FromArgb(238, 243, 250);
            tabControl.AppearancePage.HeaderDisabled.BorderColor = Color.FromArgb(238, 243, 250);
            tabControl.AppearancePage.HeaderDisabled.Options.UseBackColor = true;
            tabControl.AppearancePage.HeaderDisabled.Options.UseBorderColor = true;
            tabControl.AppearancePage.HeaderHotTracked.BackColor = Color.FromArgb(131, 219, 255);
            tabControl.AppearancePage.HeaderHotTracked.BorderColor = Color.FromArgb(238, 243, 250);
            tabControl.AppearancePage.HeaderHotTracked.Options.UseBackColor = true;
            tabControl.AppearancePage.HeaderHotTracked.Options.UseBorderColor = true;
            tabControl.AppearancePage.PageClient.BackColor = Color.Transparent;
            tabControl.AppearancePage.PageClient.Options.UseBackColor = true;
            tabControl.BorderStyle = BorderStyles.NoBorder;
            tabControl.BorderStylePage = BorderStyles.NoBorder;
            tabControl.Dock = DockStyle.Fill;
            tabControl.Location = new Point(0, 0);
            tabControl.LookAndFeel.Style = LookAndFeelStyle.Flat;
            tabControl.LookAndFeel.UseDefaultLookAndFeel = false;
            tabControl.Margin = new System.Windows.Forms.Padding(0);
            tabControl.MultiLine = DefaultBoolean.False;
            tabControl.Name = "tabControl";
            tabControl.SelectedTabPage = tabPage;
            tabControl.Size = new System.Drawing.Size(343, 94);
            tabControl.TabIndex = 0;
            tabControl.TabPages.AddRange(new XtraTabPage[] { tabPage });
            tabControl.TabStop = false;
            tabControl.SelectedPageChanged += tabControl_SelectedPageChanged;
            // 
            // rightSidePanel
            // 
            rightSidePanel.AllowResize = false;
            rightSidePanel.BorderThickness = 0;
            rightSidePanel.Dock = DockStyle.Right;
            rightSidePanel.Location = new Point(460, 2);
            rightSidePanel.Name = "rightSidePanel";
            rightSidePanel.Size = new System.Drawing.Size(16, 110);
            rightSidePanel.TabIndex = 3;
            rightSidePanel.TabStop = false;
            // 
            // errorProvider
            // 
            errorProvider.ContainerControl = contentSidePanel;
            errorProvider.Icon = Properties.Resources.error_16x16;
            // 
            // warningProvider
            // 
            warningProvider.ContainerControl = contentSidePanel;
            warningProvider.Icon = Properties.Resources.warning_16x16;
            // 
            // informationProvider
            // 
            informationProvider.ContainerControl = contentSidePanel;
            informationProvider.Icon = Properties.Resources.information_16x16;
            // 
            // Widget
            // 
            AutoScaleDimensions = new SizeF(7F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(contentSidePanel);
            Controls.Add(topSidePanel);
            Controls.Add(leftSidePanel);
            Controls.Add(rightSidePanel);
            Name = "Widget";
            Padding = new System.Windows.Forms.Padding(2);
            Size = new System.Drawing.Size(478, 114);
            EnabledChanged += enabledChanged;
            LocationChanged += Widget_LocationChanged;
            SizeChanged += Widget_SizeChanged;
            ((ISupportInitialize)contentPanel).EndInit();
            contentPanel.ResumeLayout(false);
            contentPanel.PerformLayout();
            ((ISupportInitialize)contentBarManager).EndInit();
            tabPage.ResumeLayout(false);
            contentSidePanel.ResumeLayout(false);
            ((ISupportInitialize)tabControl).EndInit();
            tabControl.ResumeLayout(false);
            ((ISupportInitialize)errorProvider).EndInit();
            ((ISupportInitialize)warningProvider).EndInit();
            ((ISupportInitialize)informationProvider).EndInit();
            ResumeLayout(false);
        }

        #endregion
    }
}
