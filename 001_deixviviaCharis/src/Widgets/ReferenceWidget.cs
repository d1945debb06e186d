/*
 * Shows and edits a reference from the current object to another entity through a DevExpress
 * LookUpEdit, keyed by Id (int) or by Loid (Guid) depending on the model's attribute type.
 * Configure builds the lookup edit and reads the referenced entity type, inverse attribute names
 * and allowed-values attribute from the model. AssignValueFromObject moves the object's reference
 * into the combo's EditValue, and WriteFrontendValueToObject writes the selected key back; user
 * edits reach ValueChangedByGui on leave, popup close, edit-value change or F2. The list of
 * selectable entries is fetched on a thread-pool thread and applied on the UI thread through
 * MainForm.BeginInvoke, or held until the combo's handle exists. IsBroken flags a key that is
 * missing from that list, and in read-only mode the list holds only the current referenced object.
 */
namespace de.ixvivia.Charis.Widgets
{
    #region Using Directives

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Controls;
    using de.ixvivia.Charis.Conf;
    using de.ixvivia.Charis.Interfaces;
    using de.ixvivia.Charis.Objects;
    using de.ixvivia.Charis.Objects.Abstract;
    using de.ixvivia.Charis.Objects.Values;
    using de.ixvivia.Charis.Tools;
    using Abstract = de.ixvivia.Charis.Objects.Abstract;
    using Attribute = de.ixvivia.Charis.Objects.Objects.Attribute;
    using Factories;
    using Serilog;
    using TableView = de.ixvivia.Charis.Objects.Objects.TableViewBase;
    using TableViewColumn = de.ixvivia.Charis.Objects.Objects.TableViewColumn;
    #endregion

    /// <summary>
    /// Configure must run with a non-null Model before most members are used, because many of them
    /// touch ComboBox without checking it for null.
    /// </summary>
    public class ReferenceWidget : Widget
    {
        #region Fields

        /// <summary>
        /// Created in Configure, so it stays null when Configure returns early for a missing Model;
        /// only SetEditable, SetReadOnly, ManageFocus, comboBoxEnter and scrollToBegin guard
        /// against that.
        /// </summary>
        protected LookUpEdit ComboBox;

        /// <summary>
        /// Set for the duration of AssignValueFromObject so that comboBoxClosed ignores popup
        /// closes caused by programmatic value changes.
        /// </summary>
        protected bool Quiet;

        /// <summary>
        /// Holds the value wrapper read from the current object, not the Id or Loid shown in the
        /// combo; the Value setter writes into it, and GenericValue exposes it when it is a Value.
        /// </summary>
        private object value;

        /// <summary>
        /// Opened by F6 and Activate for the stored referenced object; whether it is set also
        /// decides if the label is drawn as a link.
        /// </summary>
        private Objects.Objects.FormView detailsFormView;

        /// <summary>
        /// Code type of the referenced entity, used by reflection for the ObjectById/ObjectByLoid
        /// lookups and the AllObjects/ObjectsByIntValue list queries.
        /// </summary>
        private Type referencedEntityType;

        /// <summary>
        /// Attribute of the referenced entity whose int value must match an Id for an entity to
        /// appear in the list; when empty, all entities of the type are listed.
        /// </summary>
        private string inverseAttributeName;

        /// <summary>
        /// Property of the current object whose Id is matched instead of the current object's own
        /// Id; its ReferenceableIdsUpdated event also triggers a list refresh.
        /// </summary>
        private string inverseAttributeTargetAttributeName;

        /// <summary>
        /// When set, the list comes from this attribute of the current object and takes precedence
        /// over every query.
        /// </summary>
        private string allowedValuesAttributeName;

        /// <summary>
        /// The list last applied as data source; a freshly fetched list is compared with it to skip
        /// redundant updates, and IsBroken checks fall back to it.
        /// </summary>
        private object currentAllowedValue;

        /// <summary>
        /// A list parked while the combo has no window handle; comboBoxHandleCreated applies it
        /// once the handle exists.
        /// </summary>
        private object newResult;

        /// <summary>
        /// Keeps HandleCreated from being subscribed more than once while a list is parked.
        /// </summary>
        private bool handleCreationRegistered;

        /// <summary>
        /// Distinct Ids of the allowed list, recomputed by every updateIsBrokenUsingId call;
        /// loidList plays the same role for Loids.
        /// </summary>
        private IList<int> idList;
        private IList<Guid> loidList;
        #endregion

        #region Properties

        /// <summary>
        /// False without a Model or attribute type; most branches test this first and take the Loid
        /// path only when IsReferenceByLoid holds.
        /// </summary>
        public bool IsReferenceById
        {
            get
            {
                if (Model == null)
                {
                    return false;
                }

                return Model.AttributeType?.IsReferenceById == true;
            }
        }

        public bool IsReferenceByLoid
        {
            get
            {
                if (Model == null)
                {
                    return false;
                }

                return Model.AttributeType?.IsReferenceByLoid == true;
            }
        }
        #endregion       

        #region Methods

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Detaches from the inverse target's ReferenceableIdsUpdated event before disposal, so
            // that event no longer points at a disposed widget; this does nothing when Value is
            // null or no target attribute is configured.
            unregisterFromInverseTargetAttribute();

            base.Dispose(disposing);
        }

        protected override string BuildErrorMessage()
        {
            // The text appears only while IsBroken is set, in English when
            // DatabaseSettings.UserIsCore is true and in German otherwise; any message from the
            // base class wins.
            string invalidValueErrorMessage = IsBroken ?
                                              DatabaseSettings.UserIsCore
                                                  ? "invalid value"
                                                  : "Ungültiger Wert" : null;
            return base.BuildErrorMessage() ?? invalidValueErrorMessage;
        }

        /// <summary>
        /// WidgetValue: Is here used to set the LookUpEdit.EditValue.
        /// Mostly, this is Id or Loid of entity referenced by widget.
        /// </summary>
        public override object WidgetValue
        {
            get
            {
                // Returns the key in the combo (an Id or a Loid), not the wrapper held in the
                // value field.
                return ComboBox.EditValue;
            }

            // Renews the ids-updated subscription on the stored value wrapper: detaches, then
            // attaches again, so it is held once however often the value is set.
            set
            {
                if (this.value is IReferenceableIdsHolder reference)
                {
                    reference.ReferenceableIdsUpdated -= referenceableIdsUpdated;
                }

                // value here is the setter argument, while this.value is the stored wrapper; the
                // wrapper itself is left unchanged, so the subscription renewal applies to the
                // wrapper already held.
                ComboBox.EditValue = value;
                if (this.value is IReferenceableIdsHolder referenceableIdsHolder)
                {
                    referenceableIdsHolder.ReferenceableIdsUpdated += referenceableIdsUpdated;
                }

                updateLabel();
            }
        }

        public override Value GenericValue
        {
            get
            {
                // Yields null when the stored wrapper is not a Value.
                return value as Value;
            }

            set
            {
                // Stores the wrapper only; unlike Value, this leaves the combo and the label
                // untouched.
                this.value = value;
            }
        }

        /// <summary>
        /// True when the current key is missing from the allowed list; set by updateIsBrokenUsingId
        /// and updateIsBrokenUsingLoid, forced false in read-only mode or for a null key, and
        /// turned into WidgetMode.Error and the error message.
        /// </summary>
        public bool IsBroken { get; set; }

        /// <summary>
        /// Keeps the stored wrapper and the combo key in step: each half is updated only when it
        /// actually differs from the incoming value.
        /// </summary>
        public object Value
        {
            get
            {
                return value;
            }

            set
            {
                // Unwraps the incoming wrapper to the referenced object; anything that is not an
                // Abstract.Object counts as null and yields a null Id and Loid.
                var referencedObject = (value != null ? value.GetValue() : null) as Abstract.Object;
                int? valueId = referencedObject?.Id;
                Guid? valueLoid = referencedObject?.Loid;
                // The null-safe equals helper treats two nulls as equal, so clearing an already
                // empty reference is no change.
                bool valueHasChanged = !equals(
                                            this.value != null ? this.value.GetValue() : null,
                                            referencedObject);

                // For example, a combo showing 5 and a new object with Id 7 gives widgetHasChanged
                // true, while Id 5 gives false and leaves the combo alone.
                bool widgetHasChanged = IsReferenceById
                                            ? !Equals(ComboBox.EditValue, valueId)
                                            : !Equals(ComboBox.EditValue, valueLoid);

                if (valueHasChanged)
                {
                    // The first assignment adopts the incoming wrapper; later ones push the new
                    // referenced object into the existing wrapper through SetValue, so the same
                    // wrapper instance is kept.
                    if (this.value == null)
                    {
                        this.value = value;
                    }
                    else
                    {
                        this.value.SetValue(value != null ? value.GetValue() : null);
                    }
                }

                if (widgetHasChanged)
                {
                    // In read-only mode the combo gets a one-entry list before the key is set,
                    // because no fetched list is loaded there for it to display against.
                    if (ReadOnly)
                    {
                        setFakeDataSource();
                    }

                    if (IsReferenceById)
                    {
                        ComboBox.EditValue = valueId;
                    }
                    else
                    {
                        if (IsReferenceByLoid)
                        {
                            ComboBox.EditValue = valueLoid;
                        }
                    }
                }

                // The label link depends on the key, so it is refreshed whenever either side
                // changed.
                if (valueHasChanged || widgetHasChanged)
                {
                    updateLabel();
                }
            }
        }

        /// <summary>
        /// Object referenced by the current selection
        /// </summary>
        public Abstract.Object ReferencedObject
        {
            get
            {
                // Each read runs a new static lookup through reflection on the referenced entity
                // type, using the current object's DbSettings; an empty combo gives null without a
                // lookup.
                if (ComboBox.EditValue != null)
                {
                    // Any mode other than by-Id is looked up by Loid here, including when
                    // IsReferenceByLoid is also false.
                    if (!IsReferenceById)
                    {
                        return referencedEntityType.InvokeStaticMethod<Abstract.Object>("ObjectByLoid", ComboBox.EditValue as Guid?,
                                                                                        ((Abstract.Object)CurrentObject)?.DbSettings);
                    }

                    return referencedEntityType.InvokeStaticMethod<Abstract.Object>("ObjectById", ComboBox.EditValue as int?,
                                                                                    ((Abstract.Object)CurrentObject)?.DbSettings);
                }

                return null;
            }
        }
        #endregion

        #region Configure

        public override void Configure(object model,
                                       bool preview)
        {
            base.Configure(model, preview);

            // Without a Model no combo is created, leaving ComboBox null for the rest of the
            // widget's life.
            if (Model == null)
            {
                return;
            }

            // Width comes from the model or the default combo width, while the height is fixed at
            // 22.
            int width = Model?.Width ?? GuiDefaults.ComboBoxWidth;

            // The key field name matches what EditValue holds in each mode; the column list is
            // null when the table view has no columns.
            ComboBox = GuiFactory.CreateLookUpEdit(columnNames(Model?.TableView),
                                                   IsReferenceById ? "Id" : "Loid",
                                                   Model?.FilterByContains == true);
            ComboBox.Size = new Size(width, 22);
            ComboBox.Enter += comboBoxEnter;

            ComboBox.KeyDown += comboBoxKeyDown;
            ComboBox.Leave += comboBoxLeave;
            ComboBox.BeforePopup += comboBoxBeforePopup;
            ComboBox.Popup += comboBoxPopup;
            ComboBox.Closed += comboBoxClosed;
            ComboBox.EditValueChanged += comboBoxEditValueChanged;

            // Registers the combo as the value control; updateReferencableIds skips its work while
            // this is unset.
            ValueControl = ComboBox;

            MinWidth = Width;
            MinHeight = Height;

            // Preview widgets stop here, so they never learn the referenced entity type or the
            // inverse and allowed-values attributes and do not get HasDynamicValue set.
            if (IsPreview)
            {
                return;
            }

            detailsFormView = Model?.DetailsFormView;
            Attribute attribute = Model?.Attribute;
            referencedEntityType = attribute?.ReferencedEntity?.CodeType;
            inverseAttributeName = attribute
                                       ?.InverseAttribute
                                       ?.TechnicalName;
            inverseAttributeTargetAttributeName = attribute
                                                      ?.InverseAttributeTarget
                                                      ?.TechnicalName;
            allowedValuesAttributeName = attribute
                                             ?.AllowedValuesAttribute
                                             ?.TechnicalName;
            HasDynamicValue = true;
        }
        #endregion

        #region Helpers

        private void comboBoxBeforePopup(object sender,
                                         EventArgs e)
        {
            // Wheel scrolling is enabled only for the open popup; comboBoxClosed switches it off
            // again, but only on the path that reaches ValueChangedByGui.
            ComboBox.Properties.AllowMouseWheel = true;
        }

        private void comboBoxPopup(object sender,
                                   EventArgs e)
        {
            // Opening the popup flags a user change in progress and stamps LastChanged; while
            // InChange is set, comboBoxEditValueChanged returns early.
            if (Disposing)
            {
                return;
            }

            if (InChange)
            {
                return;
            }

            InChange = true;
            LastChanged = DateTime.Now;
        }
        #endregion      

        #region Editable

        public override void SetEditable()
        {
            base.SetEditable();

            if (ComboBox == null)
            {
                return;
            }

            ComboBox.Enabled = true;
            ComboBox.ReadOnly = false;
            ComboBox.ResetBackColor();
            ComboBox.Properties.Buttons[0].Enabled = true;
            // Passing null clears the one-entry list left by setFakeDataSource and the cached
            // list; with no list, both IsBroken checks yield false, and the combo key is restored
            // from the object.
            applyNewReferencableIdsValue(null);
        }

        public override void SetReadOnly()
        {
            base.SetReadOnly();

            if (ComboBox == null)
            {
                return;
            }

            ComboBox.ReadOnly = true;

            if (!IsPreview)
            {
                // Preview widgets keep their normal background; only live read-only widgets are
                // greyed.
                ComboBox.BackColor = Color.FromArgb(208, 213, 220);
            }

            ComboBox.Properties.Buttons[0].Enabled = false;
            // Read-only widgets show only the referenced object, so no list query is run for them.
            setFakeDataSource();
        }
        #endregion        

        #region Methods implementing IWidget

        public override void ManageFocus()
        {
            base.ManageFocus();
            ComboBox?.SelectAll();
        }

        /// <summary>
        /// Writes the key of ReferencedObject back, so the object receives whatever the lookup by
        /// the combo's key returns, which is null for an empty combo.
        /// </summary>
        public override void WriteFrontendValueToObject()
        {
            base.WriteFrontendValueToObject();

            // Fetches the wrapper from the object on first write, because SetId and SetLoid need a
            // wrapper to write into.
            if (Value == null)
            {
                value = objectValue();
            }

            if (IsReferenceById)
            {
                Value.SetId(ReferencedObject?.Id);
            }
            else
            {
                if (IsReferenceByLoid)
                {
                    Value.SetLoid(ReferencedObject?.Loid);
                }
            }

            UpdateState();
        }

        public override void RefreshFrontendValueFromObject()
        {
            if (Disposing)
            {
                return;
            }

            if (IsDisposed)
            {
                return;
            }

            // Called off the UI thread, it re-queues itself on the main form and returns at once,
            // so the refresh runs later and asynchronously.
            if (MainFormInvokeRequired)
            {
                Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
                MainForm.BeginInvoke(new MethodInvoker(RefreshFrontendValueFromObject));
                return;
            }

            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");
            AssignValueFromObject();
        }

        /// <summary>
        /// Skipped while disposing, without a current object, when disabled or read-only; the
        /// finally block logs the duration even on these early returns.
        /// </summary>
        public override void RefreshDynamicReferences()
        {
            DateTime start = DateTime.Now;

            try
            {
                if (Disposing)
                {
                    return;
                }

                if (IsDisposed)
                {
                    return;
                }

                if (CurrentObject == null)
                {
                    return;
                }

                if (!Enabled)
                {
                    return;
                }

                if (ReadOnly)
                {
                    return;
                }

                base.RefreshDynamicReferences();
                refreshReferenceableIds();
            }
            finally
            {   
                // Just logging ...
                var currentObject = CurrentObject as Abstract.Object;
                string msg = $"{AttributeName} of {currentObject?.ToIdString()} " +
                             $"using {Model?.ToIdString()}";
                Logging.LogDuration(MethodBase.GetCurrentMethod(), start, msg);
            }
        }

        /// <summary>
        /// Each call refreshes the label and queues a new list fetch, so ValueChanged,
        /// WriteFrontendValueToObject and AssignValueFromObject each start one.
        /// </summary>
        public override void UpdateState()
        {
            if (Disposing)
            {
                return;
            }

            if (IsDisposed)
            {
                return;
            }

            base.UpdateState();

            if (CurrentObject == null)
            {
                return;
            }

            if (!Enabled)
            {
                return;
            }

            updateLabel();
            refreshReferenceableIds();
        }

        public override void ValueChanged(VoidNullMethod updateValue)
        {
            base.ValueChanged(updateValue);
            UpdateState();
        }

        /// <summary>
        /// Loads the object's reference into the combo and re-subscribes to the inverse target; it
        /// bails out for hidden, disabled or missing-object widgets and marshals to the UI thread
        /// when needed.
        /// </summary>
        protected override void AssignValueFromObject()
        {
            if (Disposing)
            {
                return;
            }

            if (IsDisposed)
            {
                return;
            }

            if (!Visible)
            {
                return;
            }

            if (CurrentObject == null)
            {
                return;
            }

            if (!Enabled)
            {
                return;
            }

            if (!ComboBox.Enabled)
            {
                return;
            }

            if (MainFormInvokeRequired)
            {
                Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
                MainForm.BeginInvoke(new MethodInvoker(AssignValueFromObject));
                return;
            }

            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");

            // An open popup means the user is choosing, so the object's value must not overwrite
            // the selection.
            if (ComboBox.IsPopupOpen)
            {
                return;
            }

            base.AssignValueFromObject();

            DateTime start = DateTime.Now;
            // Quiet suppresses comboBoxClosed for the rest of this method and is cleared in the
            // finally block even on early returns.
            Quiet = true;

            try
            {
                object objectValue = this.objectValue();
                var refObj = (objectValue != null ? objectValue.GetValue() : null) as Abstract.Object;

                // Fast path: if the combo already shows the reference's key (for example EditValue
                // 7 and refObj.Id 7), only the wrapper is adopted and the event subscription is
                // left as it is.
                if (IsReferenceById)
                {
                    if (equals(ComboBox.EditValue, refObj?.Id))
                    {
                        this.value = objectValue;
                        UpdateState();
                        return;
                    }
                }
                else if(IsReferenceByLoid)
                {
                    if (equals(ComboBox.EditValue, refObj?.Loid))
                    {
                        this.value = objectValue;
                        UpdateState();
                        return;
                    }
                }

                // Detaches before the value changes and attaches again at the end, because both
                // steps check Value and the handler must not be added twice.
                unregisterFromInverseTargetAttribute();

                // Initializing keeps comboBoxEditValueChanged and Up/Down key handling from
                // treating this programmatic change as a user edit.
                Initializing = true;
                try
                {
                    if (IsReferenceById)
                    {
                        ComboBox.EditValue = refObj?.Id;
                    }
                    else
                    {
                        if (IsReferenceByLoid)
                        {
                            ComboBox.EditValue = refObj?.Loid;
                        }
                    }
                }
                finally
                {
                    Initializing = false;
                }

                // The combo already holds the new key, so the Value setter mostly just updates the
                // stored wrapper.
                Value = objectValue;

                UpdateState();

                registerToInverseTargetAttribute();
            }
            finally
            {
                Quiet = false;
                Logging.LogDuration(MethodBase.GetCurrentMethod(), start, AttributeName);
            }
        }

        protected virtual void ActivateSelectedItem()
        {
            // Uses the stored wrapper's object, not the combo selection; nothing opens when there
            // is no object or no details form view.
            if (!(Value?.GetValue() is Abstract.Object item))
            {
                return;
            }

            detailsFormView?.ShowInNewForm(item, null, null, ObjectForm);
        }

        protected override void Activate()
        {
            base.Activate();
            ActivateSelectedItem();
        }

        /// <summary>
        /// Bound to F5; it queues a fresh list fetch unless the widget is read-only.
        /// </summary>
        protected virtual void RefreshList()
        {
            refreshReferenceableIds();
        }

        protected override void ResetWidgetMode()
        {
            base.ResetWidgetMode();
            // Rechecks the combo key against the cached list, so a key outside it puts the widget
            // into error mode.
            updateIsBroken(ComboBox.EditValue);
            Mode = IsBroken ? WidgetMode.Error : WidgetMode.Normal;
        }

        protected override void TerminateChange()
        {
            base.TerminateChange();

            // Closes an open popup when the change ends; a closed popup needs nothing.
            if (ComboBox.IsPopupOpen == false)
            {
                return;
            }

            ComboBox.ClosePopup();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Null-safe equality that relies on the first operand's Equals, so a boxed int and a boxed
        /// long with the same number compare unequal.
        /// </summary>
        private static bool equals(object obj1, object obj2)
        {
            if ((obj1 == null) &&
                (obj2 == null))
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

            return obj1.Equals(obj2);
        }

        private static IList<string> columnNames(TableView tableView,
                                                 string context = null)
        {
            // Only columns without an embedded table view become lookup columns; with a context,
            // "Name" under context "Customer" becomes "Customer.Name", and callers here pass no
            // context.
            IList<TableViewColumn> columns = tableView?.Columns;

            // No table view or no columns yields null rather than an empty list.
            if (columns?.Any() != true)
            {
                return null;
            }

            List<string> res = new List<string>();

            // First collecting simple columns ...
            foreach (TableViewColumn tableViewColumn in columns)
            {
                string technicalName = tableViewColumn.Attribute?.TechnicalName;

                if (tableViewColumn.EmbeddedTableView == null)
                {
                    string columnName = string.IsNullOrWhiteSpace(context) ? technicalName : context + "." + technicalName;
                    res.Add(columnName);
                }
            }

            return res;
        }

        private void comboBoxEnter(object sender,
                                   EventArgs e)
        {
            if (Disposing)
            {
                return;
            }

            ComboBox?.SelectAll();
        }

        private void comboBoxLeave(object sender,
                                   EventArgs e)
        {
            if (Disposing)
            {
                return;
            }

            // Scrolls the text back to its start only when this widget's form is the active one.
            if (Equals(Form.ActiveForm, ObjectForm))
            {
                scrollToBegin();
            }

            // A key outside the allowed list is not committed when focus leaves.
            updateIsBroken(ComboBox.EditValue);

            if (IsBroken)
            {
                return;
            }

            ValueChangedByGui();
        }

        private void scrollToBegin()
        {
            if (ComboBox == null)
            {
                return;
            }

            ComboBox.SelectionStart = 0;
            ComboBox.SelectionLength = 0;
            ComboBox.ScrollToCaret();
        }

        private void comboBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (Disposing)
            {
                return;
            }

            // Any key marks a user change in progress, so edit-value changes during typing are not
            // committed until the change ends.
            InChange = true;
            LastChanged = DateTime.Now;

            switch (e.KeyData)
            {
                // F6 opens the details form, F5 reloads the list and F2 commits the current value;
                // each one is consumed so the editor does not act on it.
                case Keys.F6:
                {
                    ActivateSelectedItem();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    break;
                }
                case Keys.F5:
                {
                    RefreshList();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    break;
                }
                case Keys.F2:
                {
                    ValueChangedByGui();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    break;
                }                
                // Arrow keys change the selection in place, so they mark the widget dirty and
                // start the auto-commit timer, except during programmatic initialization.
                case Keys.Up:
                case Keys.Down:
                {
                    if (Initializing)
                    {
                        break;
                    }

                    Dirty = true;
                    ActivateAutoCommitTimer();
                    break;
                }
                // F3 and F4 are left unhandled, so the editor still processes them.
                case Keys.F3:
                case Keys.F4:
                {
                    // NOP
                    break;
                }
            }
        }

        private void comboBoxEditValueChanged(object sender, EventArgs e)
        {
            DateTime start = DateTime.Now;

            try
            {
                // Ignores changes while the popup is open or a user change is in progress; those
                // are committed by comboBoxClosed or comboBoxLeave.
                if (ComboBox.IsPopupOpen)
                {
                    return;
                }

                if (InChange)
                {
                    return;
                }

                // IsBroken is recalculated before the Initializing check, so programmatic key
                // changes still update it even though they are not committed.
                updateIsBroken(ComboBox.EditValue);

                if (IsBroken)
                {
                    return;
                }

                if (Initializing)
                {
                    return;
                }

                ValueChangedByGui();
            }
            finally
            {
                Logging.LogDuration(MethodBase.GetCurrentMethod(), start);
            }
        }

        private void comboBoxClosed(object sender, EventArgs e)
        {
            if (Disposing)
            {
                return;
            }

            // Closes caused during AssignValueFromObject are ignored.
            if (Quiet)
            {
                return;
            }

            updateIsBroken(ComboBox.EditValue);

            if (IsBroken)
            {
                return;
            }

            ValueChangedByGui();
            ComboBox.Properties.AllowMouseWheel = false;
        }

        /// <summary>
        /// Listens to the inverse target's ReferenceableIdsUpdated event so that a change there
        /// refetches the list; nothing happens without a stored wrapper or target attribute.
        /// </summary>
        private void registerToInverseTargetAttribute()
        {
            if (Value == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(inverseAttributeTargetAttributeName))
            {
                return;
            }

            if (CurrentObject?.GetProperty(inverseAttributeTargetAttributeName) is IReferenceableIdsHolder reference)
            {
                reference.ReferenceableIdsUpdated += referenceableIdsUpdated;
            }
        }

        /// <summary>
        /// Mirror of registerToInverseTargetAttribute and bound by the same conditions, so it must
        /// run while Value is still the wrapper that was current at registration.
        /// </summary>
        private void unregisterFromInverseTargetAttribute()
        {
            if (Value == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(inverseAttributeTargetAttributeName))
            {
                return;
            }

            if (CurrentObject?.GetProperty(inverseAttributeTargetAttributeName) is IReferenceableIdsHolder reference)
            {
                reference.ReferenceableIdsUpdated -= referenceableIdsUpdated;
            }
        }

        private object objectValue()
        {
            // Tries the referenced object under the "v_"-prefixed name first and falls back to the
            // plain property; for an AttributeName of "Customer" it asks for "v_Customer".
            return
                CurrentObject.GetReferencedObject("v_" + AttributeName) ??
                CurrentObject.GetProperty(AttributeName);
        }

        private void updateLabel()
        {
            if (MainFormInvokeRequired)
            {
                Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
                MainForm.BeginInvoke(new MethodInvoker(updateLabel));
                return;
            }

            // The label becomes a link only when a details form exists and a key is selected.
            LabelAsLink = detailsFormView != null && WidgetValue != null;
        }

        private void referenceableIdsUpdated(object sender,
                                             EventArgs e)
        {
            refreshReferenceableIds();
        }

        /// <summary>
        /// Read-only widgets get the one-entry list synchronously; otherwise the fetch is queued on
        /// the thread pool, and this call returns before the list arrives.
        /// </summary>
        private void refreshReferenceableIds()
        {
            if (Disposing)
            {
                return;
            }

            if (IsDisposed)
            {
                return;
            }

            if (CurrentObject == null)
            {
                return;
            }

            if (!Enabled)
            {
                return;
            }

            if (ReadOnly)
            {
                setFakeDataSource();
                return;
            }

            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, {ToVerboseString()}");
            ThreadPool.QueueUserWorkItem(updateReferencableIds);
        }

        /// <summary>
        /// Runs on a pool thread and rechecks every guard, because the widget may have changed
        /// state since the work was queued.
        /// </summary>
        private void updateReferencableIds(object state)
        {
            if (Disposing)
            {
                return;
            }

            if (IsDisposed)
            {
                return;
            }

            if (CurrentObject == null)
            {
                return;
            }

            if (ValueControl == null)
            {
                return;
            }

            if (!Enabled)
            {
                return;
            }

            if (ReadOnly)
            {
                return;
            }

            if (Disabled)
            {
                return;
            }

            string attributeIdentifier =
                $"{Model?.Attribute?.Entity?.TechnicalName}.{Model?.Attribute?.TechnicalName}";
            // Only an unnamed thread is named; a reused pool thread keeps the name it got first.
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = $"{MethodBase.GetCurrentMethod().Fullname()} - {AttributeName}";

            try
            {
                Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, {attributeIdentifier}: started...");
                object newValue = getReferencableIdsValue();
                // An unchanged list only triggers an IsBroken recheck on the UI thread, using the
                // object's stored key since no argument is passed.
                object result = isSameReferencableIdsValue(newValue) ? null : newValue;

                if (result == null)
                {
                    Log.Verbose(
                        $"{MethodBase.GetCurrentMethod().Fullname()}, {attributeIdentifier}: same value");
                    MainForm.BeginInvoke(new MethodInvoker(() => updateIsBroken()));
                    return;
                }

                applyNewReferencableIdsValue(result);
            }
            catch (Exception e)
            {
                // An error here would end the program, as nothing on the pool thread catches it.
                Log.Error(e, $"{MethodBase.GetCurrentMethod().Fullname()}, {attributeIdentifier}: failed");
            }
            finally
            {
                Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, {attributeIdentifier}: finished");
            }
        }

        /// <summary>
        /// Expects an int key in by-Id mode and a Guid key in by-Loid mode; a null key falls back
        /// to the key stored in the current object.
        /// </summary>
        private void updateIsBroken(object newValue = null)
        {
            if (IsReferenceById)
            {
                updateIsBrokenUsingId((int?)newValue ?? objectValue()?.GetIdAsInt());
            }
            else if (IsReferenceByLoid)
            {
                updateIsBrokenUsingLoid((Guid?)newValue ?? objectValue()?.GetLoiddAsGuid());
            }
        }

        /// <summary>
        /// Compares against the list last applied, which SetEditable clears and setFakeDataSource
        /// replaces.
        /// </summary>
        private bool isSameReferencableIdsValue(object newValue)
        {
            return IsSameList(currentAllowedValue, newValue);
        }

        /// <summary>
        /// Applies a fetched list on the UI thread: it parks the list until the combo's handle
        /// exists, marshals when needed, then swaps the data source, rechecks IsBroken and restores
        /// the combo key from the object.
        /// </summary>
        private void applyNewReferencableIdsValue(object result)
        {
            if (Disposing)
            {
                return;
            }

            if (IsDisposed)
            {
                return;
            }

            // Handle not yet created
            if (!ComboBox.IsHandleCreated && !handleCreationRegistered)
            {
                // Only the first list that arrives while no handle exists is parked here.
                newResult = result;
                handleCreationRegistered = true;
                ComboBox.HandleCreated += comboBoxHandleCreated;
                return;
            }

            if (MainFormInvokeRequired)
            {
                MainForm.BeginInvoke(new MethodInvoker(() =>
                {
                    applyNewReferencableIdsValue(result);
                }));

                return;
            }

            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");
                        
            // In case of a new list
            currentAllowedValue = result;
            // The cache and the data source are set together, so later IsBroken checks and
            // same-list comparisons see this list.
            ComboBox.Properties.DataSource = result;
                                    
            if(IsReferenceById)
            {
                // The key is checked against the new list before it is put back into the combo, so
                // IsBroken is already current when the edit-value change fires.
                var id = objectValue()?.GetIdAsInt();
                updateIsBrokenUsingId(id, result);
                ComboBox.EditValue = id;
            }
            else if(IsReferenceByLoid)
            {
                var loid = objectValue()?.GetLoiddAsGuid();
                updateIsBrokenUsingLoid(loid, result);
                ComboBox.EditValue = loid;
            }

            // Happens especially if current choice is not anymore allowed
            base.UpdateState();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="newValue"></param>
        /// <param name="result"></param>
        private void updateIsBrokenUsingLoid(Guid? newValue, object result = null)
        {
            // Not applicable / defined in read-only mode ...
            if (ReadOnly)
            {
                IsBroken = false;
                return;
            }

            if (newValue == null)
            {
                IsBroken = false;
                return;
            }

            // Uses the new list or else the cached one; when neither is an IList, loidList is null
            // and the key counts as valid. Entries that are not Abstract.Object or have no Loid
            // are ignored.
            var allowedValues = (result ?? currentAllowedValue) as IList;

            loidList = allowedValues
                      ?.OfType<Abstract.Object>()
                       .Where(x => x.Loid != null)
                       .Select(x => x.Loid.Value)
                       .Distinct()
                       .ToList();

            // For example, allowed Loids {A, B} and a key C give IsBroken true, while a key A
            // gives false.
            IsBroken = loidList != null && !loidList.Contains(newValue.Value);
        }
                
        /// <summary>
        /// Same check by Id: allowed Ids {3, 5, 5} reduce to {3, 5}, so a key 4 is broken, a key 5
        /// is not, and a null key or a missing list is never broken.
        /// </summary>
        private void updateIsBrokenUsingId(int? newValue, object allowedValues = null)
        {
            // Not applicable / defined in read-only mode ...
            if (ReadOnly)
            {
                IsBroken = false;
                return;
            }

            if (newValue == null)
            {
                IsBroken = false;
                return;
            }
           
            IList allwdValues = (allowedValues ?? currentAllowedValue) as IList;
            idList = allwdValues
                      ?.OfType<Abstract.Object>()
                       .Where(x => x.Id != null)
                       .Select(x => x.Id.Value)
                       .Distinct()
                       .ToList();
            
            IsBroken = idList != null && !idList.Contains(newValue.Value);
        }

        /// <summary>
        /// By now the handle exists, so the parked list is applied directly; the handler then
        /// removes itself and clears the flag, so a later list can be parked again.
        /// </summary>
        private void comboBoxHandleCreated(object sender, EventArgs e)
        {
            applyNewReferencableIdsValue(newResult);
            ComboBox.HandleCreated -= comboBoxHandleCreated;
            handleCreationRegistered = false;
        }

        /// <summary>
        /// Picks the list source in a fixed order: the configured allowed-values attribute, then
        /// all entities of the referenced type, then entities whose inverse attribute equals the
        /// current object's Id (for example ObjectsByIntValue with Id 12), and otherwise those
        /// matching the inverse target's Id.
        /// </summary>
        private object getReferencableIdsValue()
        {
            if (Disposing)
            {
                return null;
            }

            if (IsDisposed)
            {
                return null;
            }

            // This is configured by user
            if (!string.IsNullOrEmpty(allowedValuesAttributeName))
            {
                return CurrentObject.GetObjects(allowedValuesAttributeName);
            }

            if (referencedEntityType == null)
            {
                // Without a referenced entity type none of the queries below can be built, so this
                // is treated as a configuration error; it is thrown on the pool thread and logged there.
                throw new Exception("referenced entity is not defined");
            }

            if (string.IsNullOrEmpty(inverseAttributeName))
            {
                // With no inverse attribute the list is unfiltered, holding every entity of the
                // referenced type.
                return typeof(Abstract.Object).InvokeGenericStaticMethod("AllObjects",
                                                                         referencedEntityType,
                                                                         (object)null);
            }

            if (string.IsNullOrEmpty(inverseAttributeTargetAttributeName))
            {
                return typeof(Abstract.Object).InvokeGenericStaticMethod("ObjectsByIntValue",
                                                                         referencedEntityType,
                                                                         inverseAttributeName,
                                                                         CurrentObject.GetIdAsInt());
            }

            // Filters by the target property's Id rather than by the current object's own Id.
            object attributeTarget = CurrentObject?.GetProperty(inverseAttributeTargetAttributeName);

            return typeof(Abstract.Object).InvokeGenericStaticMethod("ObjectsByIntValue",
                                                                     referencedEntityType,
                                                                     inverseAttributeName,
                                                                     attributeTarget.GetIdAsInt());
        }

        private void setFakeDataSource()
        {
            // Builds a one-entry list from the object's current property and sends it through
            // applyNewReferencableIdsValue, so it also becomes the cached list; a null property
            // gives a list holding one null entry.
            var referencedObject = CurrentObject.GetProperty(AttributeName) as Abstract.Object;
            applyNewReferencableIdsValue(new BindingList<Abstract.Object>
            {
                referencedObject
            });
        }
        #endregion
    }
}
