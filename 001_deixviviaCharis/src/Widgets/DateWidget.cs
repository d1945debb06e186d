/*
 * Edits a nullable DateTime property of the current object through a DevExpress DateEdit created
 * in Configure, which must run before any other member touches dateEdit. Values come in through
 * AssignValueFromObject and RefreshFrontendValueFromObject. Both run on the main form's thread and
 * both are wrapped in the quietly flag, so loading a value is not mistaken for an edit. User edits
 * go out through dateTimeChanged: it marks the widget dirty, then commits at once when the value
 * is cleared or hands any other value to the auto-commit timer, while closing the popup commits
 * straight away. WriteFrontendValueToObject writes the value after a year range check.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Serilog;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Factories;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Objects.Objects;
using de.ixvivia.Charis.Tools;

namespace de.ixvivia.Charis.Widgets
{
    public class DateWidget : Widget
    {
        #region private
        /// <summary>
        /// True while the widget itself assigns EditValue from the object; dateTimeChanged returns
        /// early while it is set, so loading a value neither marks the widget dirty nor starts a
        /// commit.
        /// </summary>
        private bool quietly;
        private DateEdit dateEdit;
        #endregion private

        #region protected override
        /// <summary>
        /// Unhooks exactly the six handlers attached in createDateEdit; the null check covers a
        /// widget disposed before Configure created the editor.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (dateEdit != null)
            {
                dateEdit.DateTimeChanged -= dateTimeChanged;
                dateEdit.KeyDown -= dateTimeKeyDown;

                dateEdit.Enter -= dateTimeEnter;
                dateEdit.Leave -= dateTimeLeave;

                dateEdit.QueryPopUp -= dateTimeQueryPopUp;
                dateEdit.Closed -= dateTimeClosed;
            }

            base.Dispose(disposing);
        }
        #endregion protected
        #region public override
        /// <summary>
        /// The setter casts with as, so any value that isn't a DateTime clears the editor instead
        /// of throwing.
        /// </summary>
        public override object WidgetValue { get => dateEdit.EditValue; set => dateEdit.EditValue = value as DateTime?; }

        protected override void DeleteValue()
        {
            dateEdit.EditValue = null;
            base.DeleteValue();
        }

        public override void SetEditable()
        {
            base.SetEditable();
            dateEdit.ReadOnly = false;
        }

        public override void SetReadOnly()
        {
            base.SetReadOnly();
            dateEdit.ReadOnly = true;
        }


        public override void Configure(object model, bool preview)
        {
            base.Configure(model, preview);

            var width = Model?.Width ?? GuiDefaults.DateTextBoxWidth;

            dateEdit = createDateEdit(width);

            var formatString = Model?.FormatString;

            if (!String.IsNullOrEmpty(formatString))
            {
                dateEdit.Properties.DisplayFormat.FormatString = formatString;
            }
            ValueControl = dateEdit;
            MinWidth = Width;
            MinHeight = Height;
        }
        #endregion public

        #region public override
        public override void WriteFrontendValueToObject()
        {
            base.WriteFrontendValueToObject();

            var valueToSet = Uncommittable ? null : dateEdit.EditValue as DateTime?;

            if (valueToSet != null)
            {
                // Years below 1753 or above 9999 throw before the object is touched; null skips
                // the check, so a cleared date passes.
                if (valueToSet.Value.Year < 1753 || valueToSet.Value.Year > 9999)
                {
                    throw new Exception("value out of range");
                }
            }
            var target = CurrentObject;

            if (target == null) return;

            target.SetProperty(AttributeName, valueToSet);
        }

        public override void RefreshFrontendValueFromObject()
        {
            #region dispose-pattern
            if (Disposing) return;
            if (IsDisposed) return;
            #endregion dispose-pattern

            // Off the UI thread the call is re-queued with BeginInvoke and returns at once, so the
            // editor has not been updated yet when this returns.
            if (MainFormInvokeRequired)
            {
                Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
                MainForm.BeginInvoke(new System.Windows.Forms.MethodInvoker(RefreshFrontendValueFromObject));
                return;
            }

            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");
            quietly = true;

            try
            {
                dateEdit.EditValue = CurrentObject?.GetProperty(AttributeName) as DateTime?;
            }
            finally
            {
                // Reset in finally so an exception from GetProperty cannot leave change handling
                // suppressed for good.
                quietly = false;
            }

            base.RefreshFrontendValueFromObject();
        }
        #endregion public

        #region protected
        protected virtual void SetDefaultValue()
        {
            // Not wrapped in quietly, so a resulting DateTimeChanged is handled like a user edit
            // and reaches the auto-commit path.
            dateEdit.EditValue = DateTime.Today;
        }

        protected override void AssignValueFromObject()
        {
            #region dispose-pattern
            if (Disposing) return;
            if (IsDisposed) return;
            // A hidden widget keeps whatever the editor currently shows, since loading stops here.
            if (!Visible) return;
            #endregion dispose-pattern

            if (MainFormInvokeRequired)
            {
                Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
                MainForm.BeginInvoke(new System.Windows.Forms.MethodInvoker(AssignValueFromObject));
                return;
            }

            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");

            base.AssignValueFromObject();

            // Preview mode shows an empty editor regardless of the object's value.
            if (IsPreview)
            {
                dateEdit.EditValue = null;
                return;
            }
            quietly = true;

            try
            {
                dateEdit.EditValue = CurrentObject?.GetProperty(AttributeName) as DateTime?;
            }
            finally
            {
                quietly = false;
            }
        }
        protected override void ShowBehaviorButtons()
        {
            ShowBehaviorButtonsInWidget();
        }


        protected override void TerminateChange()
        {
            base.TerminateChange();
            // The widget is marked dirty only when base processing leaves InChange set.
            if (!InChange) return;
            Log.Debug($"{MethodBase.GetCurrentMethod().Fullname()}, DateTime: {dateEdit.DateTime}");
            Dirty = true;
        }
        #endregion protected

        #region private
        private DateEdit createDateEdit(int width)
        {
            var dateEdit = GuiFactory.CreateDateEdit();

            dateEdit.EditValue = null;
            dateEdit.Text = null;
            dateEdit.Width = width;
            dateEdit.DateTimeChanged += dateTimeChanged;
            dateEdit.KeyDown += dateTimeKeyDown;

            // Buffered firing delays the editor's EditValueChanged notifications by 2000 ms;
            // DateTimeChanged, the event this widget handles, is a separate event.
            dateEdit.Properties.EditValueChangedDelay = 2000;
            dateEdit.Properties.EditValueChangedFiringMode = EditValueChangedFiringMode.Buffered;

            dateEdit.Enter += dateTimeEnter;
            dateEdit.Leave += dateTimeLeave;

            dateEdit.QueryPopUp += dateTimeQueryPopUp;
            dateEdit.Closed += dateTimeClosed;

            return dateEdit;
        }

        private void dateTimeClosed(object sender, ClosedEventArgs e)
        {
            if (Disposing) return;
            // Closing the popup ends the edit and commits immediately instead of waiting for the
            // auto-commit timer.
            InChange = false;
            LastChanged = DateTime.Now;
            Dirty = true;
            CommitChange();
        }

        private void dateTimeQueryPopUp(object sender, CancelEventArgs e)
        {
            if (Disposing) return;
            // The popup is cancelled for a read-only editor, yet InChange and LastChanged are
            // still set.
            e.Cancel = dateEdit.ReadOnly;
            InChange = true;
            LastChanged = DateTime.Now;
        }

        private void dateTimeEnter(object sender, EventArgs e)
        {
            if (Disposing) return;
            InChange = true;
            LastChanged = DateTime.Now;
        }

        private void dateTimeLeave(object sender, EventArgs e)
        {
            if (Disposing) return;
            InChange = false;
        }

        private void dateTimeChanged(object sender, EventArgs e)
        {
            if (Disposing) return;
            if (IsPreview) return;
            if (quietly) return;

            Dirty = true;

            // A cleared date is deleted and committed at once; any other value is handed to the
            // auto-commit timer with 800.
            if (dateEdit.EditValue == null)
            {
                DeleteValue();
                CommitChange();
            }
            else
                ActivateAutoCommitTimer(800);
        }

        private void dateTimeKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            #region dispose-pattern
            if (Disposing) return;
            #endregion dispose-pattern

            // Any key, even on a read-only editor, marks the widget as in change, and this happens
            // before the null check.
            InChange = true;
            LastChanged = DateTime.Now;

            if (dateEdit == null) return;

            // F3 fills in today's date unless the editor is read-only, and the key is swallowed in
            // both cases so the editor does not also act on it.
            if (e.KeyData == System.Windows.Forms.Keys.F3)
            {
                if (!dateEdit.ReadOnly) 
                    SetDefaultValue();

                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }
        #endregion private
    }
}
