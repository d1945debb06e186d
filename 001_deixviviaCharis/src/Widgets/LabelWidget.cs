/*
 * Displays a string value in a read-only LabelControl, or a fixed comment from the form model
 * instead. The label's text is set on the main form's thread. If its handle does not exist yet,
 * the refresh waits for HandleCreated. Configure must run after the value control is assigned,
 * since it writes to valueControl.
 */
using DevExpress.XtraEditors;
using de.ixvivia.Charis.Factories;
using de.ixvivia.Charis.Objects.Attributes;
using de.ixvivia.Charis.Objects.Objects;
using Serilog;
using System;
using System.Drawing;
using System.Windows.Forms;
using de.ixvivia.Charis.Tools;
using System.Reflection;

namespace de.ixvivia.Charis.Widgets
{
    /// <summary>
    /// Read Only Text Field With ApplyFont And High Performance
    /// </summary>
    public class LabelWidget : StringWidget
    {
        /// <summary>
        /// Once a comment is set by Configure, incoming attribute values are dropped for the life
        /// of the widget.
        /// </summary>
        private bool ignoreAttributeValue;

        private LabelControl valueControl;

        public override void SetEditable()
        {
            base.SetEditable();
            // After the base makes the widget editable, TabStop is turned back off, because a
            // label should not take focus.
            TabStop = false;
        }

        /// <summary>
        /// Left empty, so switching to read-only leaves the label unchanged.
        /// </summary>
        public override void SetReadOnly() { }

        public override void SetDisabled()
        {
            // Unhooks a deferred refresh that is still waiting for the handle, so it no longer
            // fires after the widget is disabled.
            if (valueControl != null) { valueControl.HandleCreated -= valueControlHandleCreated; }

            base.SetDisabled();
        }

        public override void Configure(object model, bool preview)
        {
            base.Configure(model, preview);

            string comment = (model as FormViewWidget)?.Comment;

            if (!string.IsNullOrEmpty(comment))
            {
                valueControl.Text = comment;
                ignoreAttributeValue = true;
            }

            DisableTabstop();

            ApplyFont();
        }

        protected override void SetFont(string name, decimal? size)
        {
            if (valueControl == null) { return; }
            // Missing values fall back to the control's current font, then to "Verdana" at size
            // 10. The style is always Regular.
            if (string.IsNullOrWhiteSpace(name)) { name = valueControl.Appearance.Font?.FontFamily?.Name ?? "Verdana"; }
            if (!size.HasValue) { size = (decimal?)valueControl.Appearance.Font?.Size ?? 10m; }

            valueControl.Appearance.Font = new System.Drawing.Font(name, (float)size.Value, System.Drawing.FontStyle.Regular);
        }

        /// <summary>
        /// A value that is not a string arrives as null and clears the label.
        /// </summary>
        protected override void ApplyNewValue(object newValue) { applyNewValue(newValue as string); }

        /// <summary>
        /// Compares the displayed text, not a stored value, so a label showing a comment differs
        /// from any other value.
        /// </summary>
        protected override bool IsSameValue(object newValue) { return object.Equals(valueControl.Text, newValue); }

        protected override Control CreateValueControl(int width, int height) { return createLabelControl(width, height); }

        protected override void AssignValueControl(int width, int height)
        {
            valueControl = CreateValueControl(width, height) as LabelControl;

            ValueControl = valueControl;

            HasBehaviorButtons = HasBehaviors();
        }

        protected override void AssignValueFromObject()
        {
            // Hidden widgets and widgets without a control skip the refresh.
            if (!Visible) { return; }

            if (valueControl == null) { return; }

            // Without a handle yet, the refresh is deferred to HandleCreated instead of running
            // now.
            if (!valueControl.IsHandleCreated)
            {
                valueControl.HandleCreated += valueControlHandleCreated;

                return;
            }

            UpdateAsync();
        }

        private void valueControlHandleCreated(object sender, EventArgs e)
        {
            UpdateAsync();

            // The handler removes itself, so the deferred refresh runs once per subscription.
            valueControl.HandleCreated -= valueControlHandleCreated;
        }

        private void applyNewValue(string newValue)
        {
            if (Disposing) { return; }
            if (IsDisposed) { return; }

            if (MainFormInvokeRequired)
            {
                Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoke required");

                // Re-posts the same call to the main form's thread and returns. The nested call
                // then runs the checks again on that thread.
                MainForm.BeginInvoke(new MethodInvoker(() =>
                {
                    applyNewValue(newValue);
                }));

                return;
            }

            Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoked");

            if (ignoreAttributeValue) { return; }

            if (object.Equals(valueControl.Text, newValue)) { return; }

            valueControl.Text = newValue;
        }

        private static LabelControl createLabelControl(int width, int height)
        {
            LabelControl labelControl = GuiFactory.CreateLabelControl();

            labelControl.Location = new Point(0, 0);
            // Padding of 3 at the top and 2 on the right offsets the text inside the control.
            labelControl.Padding = new Padding(0, 3, 2, 0);
            labelControl.Size = new Size(width, height);

            return labelControl;
        }
    }
}
