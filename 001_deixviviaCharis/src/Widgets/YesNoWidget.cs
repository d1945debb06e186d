/*
 * A yes/no editor widget that shows a two-entry lookup list of localized labels and maps the
 * chosen label to a nullable bool. Configure builds the LookUpEdit and wires its events. Values
 * come from the bound object through AssignValueFromObject into the edit, and go back through
 * WriteFrontendValueToObject. Edits are reported via ValueChangedByGui on leave, popup close, F2,
 * or an edit-value change made while no popup is open and no change is in progress. Calls made off
 * the main form's thread are re-posted with BeginInvoke.
 */
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Factories;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Objects.Objects;
using DevExpress.XtraEditors;
using Serilog;
using static de.ixvivia.Charis.Tools.MethodBaseExtension;

namespace de.ixvivia.Charis.Widgets
{
    internal class YesNoWidget : Widget
    {
        protected LookUpEdit ComboBox;
        /// <summary>
        /// Set while the edit is filled from the bound object, so that comboBoxClosed does not
        /// report that write as a user change.
        /// </summary>
        protected bool Quiet;
        private object value;

        public override object WidgetValue
        {
            // Reads the current selection from the edit, not the stored field.
            get => getFrontValue();
            // Any value that is not a bool becomes null, which clears the edit.
            set => setFrontendValue(value as bool?);
        }

        public override Objects.Values.Value GenericValue
        {
            get => value as Objects.Values.Value;
            set => this.value = value;
        }

        public object Value
        {
            get => value;
            set
            {
                // The first assignment stores the object itself. Later assignments pass the
                // incoming object's GetValue result to SetValue on the stored object instead of
                // replacing it.
                if (this.value == null)
                    this.value = value;
                else
                    this.value.SetValue(value?.GetValue());
                setFrontendValue(value as bool?);
            }
        }

        /// <summary>
        /// Built once when the type loads, so a later language change does not change the labels.
        /// getFrontValue compares EditValue against these same strings.
        /// </summary>
        private static readonly string yes = RuntimeSettings.IsGerman ? "Ja" : "Yes";
        private static readonly string no = RuntimeSettings.IsGerman ? "Nein" : "No";
        private static readonly IList<string> yesNoList = new List<string> { yes, no };

        public override void Configure(object model, bool preview)
        {
            base.Configure(model, preview);
            if (Model == null) return;

            // Falls back to GuiDefaults.YesNoWidth when the model gives no width.
            var width = Model?.Width ?? GuiDefaults.YesNoWidth;
            ComboBox = GuiFactory.CreateLookUpEdit();
            ComboBox.Size = new Size(width, 22);
            ComboBox.Properties.DataSource = yesNoList;
            ComboBox.Properties.PopupFormMinSize = new Size(10, 0);
            ComboBox.Properties.ShowFooter = false;
            // Two rows fit the two entries of yesNoList without scrolling.
            ComboBox.Properties.DropDownRows = 2;
            ComboBox.Enter += comboBoxEnter;
            ComboBox.KeyDown += comboBoxKeyDown;
            ComboBox.Leave += comboBoxLeave;
            ComboBox.BeforePopup += comboBoxBeforePopup;
            ComboBox.Popup += comboBoxPopup;
            ComboBox.Closed += comboBoxClosed;
            ComboBox.EditValueChanged += comboBoxEditValueChanged;
            ValueControl = ComboBox;
            MinWidth = Width;
            MinHeight = Height;
        }

        public override void SetEditable()
        {
            base.SetEditable();
            // ComboBox is still null before Configure, or when Configure returned early because
            // there was no model.
            if (ComboBox == null) return;
            ComboBox.Enabled = true;
            ComboBox.ReadOnly = false;
            ComboBox.ResetBackColor();
            // Re-enables the first editor button, which SetReadOnly disables.
            ComboBox.Properties.Buttons[0].Enabled = true;
        }

        public override void SetReadOnly()
        {
            base.SetReadOnly();
            if (ComboBox == null) return;
            ComboBox.ReadOnly = true;
            // In preview mode the edit keeps its default back color.
            if (!IsPreview) ComboBox.BackColor = Color.FromArgb(208, 213, 220);
            ComboBox.Properties.Buttons[0].Enabled = false;
        }

        public override void ManageFocus()
        {
            base.ManageFocus();
            ComboBox?.SelectAll();
        }

        public override void WriteFrontendValueToObject()
        {
            base.WriteFrontendValueToObject();
            // Writes true, false or null, depending on the label shown.
            CurrentObject?.SetProperty(AttributeName, getFrontValue());
        }

        public override void RefreshFrontendValueFromObject()
        {
            if (Disposing) return;
            if (IsDisposed) return;
            if (MainFormInvokeRequired)
            {
                Log.Verbose(System.Reflection.MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
                // BeginInvoke queues the call asynchronously. This method returns at once, and the
                // refresh runs later on the main form's thread.
                MainForm.BeginInvoke(new MethodInvoker(RefreshFrontendValueFromObject));
            }
            else
            {
                Log.Verbose(System.Reflection.MethodBase.GetCurrentMethod().Fullname() + ", invoked");
                AssignValueFromObject();
                base.RefreshFrontendValueFromObject();
            }
        }

        protected override void AssignValueFromObject()
        {
            if (Disposing) return;
            if (IsDisposed) return;
            // A hidden widget is not filled.
            if (!Visible) return;
            if (MainFormInvokeRequired)
            {
                Log.Verbose(System.Reflection.MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
                MainForm.BeginInvoke(new MethodInvoker(AssignValueFromObject));
                return;
            }
            Log.Verbose(System.Reflection.MethodBase.GetCurrentMethod().Fullname() + ", invoked");
            
            base.AssignValueFromObject();
            // The try/finally resets Quiet even if reading the property or setting the edit
            // throws.
            Quiet = true;
            try
            {
                // A property that is not a bool, or a missing CurrentObject, leaves the edit
                // empty.
                WidgetValue = CurrentObject?.GetProperty(AttributeName) as bool?;
            }
            finally
            {
                Quiet = false;
            }
        }

        protected override void TerminateChange()
        {
            base.TerminateChange();
            // Unlike the other overrides, this assumes ComboBox was created.
            if (!ComboBox.IsPopupOpen) return;
            ComboBox.ClosePopup();
        }

        private void comboBoxEnter(object sender, EventArgs e)
        {
            if (Disposing) return;
            ComboBox?.SelectAll();
        }

        private void comboBoxLeave(object sender, EventArgs e)
        {
            if (Disposing) return;
            // The edit is scrolled back to the start only while the object form is the active
            // form.
            if (Equals(Form.ActiveForm, ObjectForm)) scrollToBegin();
            ValueChangedByGui();
        }

        private void scrollToBegin()
        {
            if (ComboBox == null) return;
            // NOT SO EASY! ref: http://stackoverflow.com/questions/22100600/how-do-i-get-an-lookupedit-to-scroll-back-left-after-lost-the-focus
            ComboBox.SelectionStart = 0;
            ComboBox.SelectionLength = 0;
            ComboBox.ScrollToCaret();
        }

        private void comboBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (Disposing) return;

            // Any key press marks a change in progress. While InChange is set,
            // comboBoxEditValueChanged returns without reporting.
            InChange = true;
            LastChanged = DateTime.Now;
            switch (e.KeyData)
            {
                case Keys.Up:
                case Keys.Down:
                {
                    // During initialization, arrow keys neither mark the widget dirty nor start
                    // the auto-commit timer.
                    if (Initializing) return;
                    Dirty = true;
                    ActivateAutoCommitTimer();
                    break;
                }
                case Keys.F2:
                {
                    // F2 commits at once and consumes the key, so the editor does not handle it
                    // too.
                    ValueChangedByGui();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    break;
                }
            }
        }

        private void comboBoxEditValueChanged(object sender, EventArgs e)
        {
            var startTime = DateTime.Now;
            try
            {
                // Changes made while the popup is open are reported when it closes, through
                // comboBoxClosed.
                if (ComboBox.IsPopupOpen)
                    return;
                if (InChange)
                    return;
                if (Initializing)
                    return;
                ValueChangedByGui();
            }
            finally
            {
                // The duration is logged on every path, including the early returns.
                Logging.LogDuration(System.Reflection.MethodBase.GetCurrentMethod(), startTime);
            }
        }

        private void comboBoxClosed(object sender, EventArgs e)
        {
            if (Disposing) return;
            if (Quiet) return;
            ValueChangedByGui();
            // The mouse wheel is allowed only while the popup is open (see comboBoxBeforePopup),
            // so scrolling over the closed edit cannot change the value.
            ComboBox.Properties.AllowMouseWheel = false;
        }

        private void comboBoxBeforePopup(object sender, EventArgs e)
        {
            ComboBox.Properties.AllowMouseWheel = true;
        }

        private void comboBoxPopup(object sender, EventArgs e)
        {
            if (Disposing) return;
            if (InChange)
                return;
            // Opening the popup marks a change in progress unless one is already active.
            InChange = true;
            LastChanged = DateTime.Now;
        }

        private bool? getFrontValue()
        {
            if (Equals(ComboBox.EditValue, yes)) return true;
            if (Equals(ComboBox.EditValue, no)) return false;
            // Anything other than the two labels, including null, reads as null.
            return null;
        }

        private void setFrontendValue(bool? booleanValue)
        {
            // For example, true shows "Ja" when RuntimeSettings.IsGerman is set, and null leaves
            // the edit empty.
            ComboBox.EditValue = booleanValue == true ? yes : booleanValue == false ? no : null;
        }
    }
}
