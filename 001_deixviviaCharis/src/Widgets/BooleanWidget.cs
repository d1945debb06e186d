/*
 * Binds a boolean attribute of the current object to a DevExpress CheckEdit, which draws the label
 * as its own text. Configure creates the checkbox and subscribes to its CheckedChanged event. The
 * loading paths, RefreshFrontendValueFromObject and AssignValueFromObject, push the object's value
 * into the control with Quiet set, so the handler ignores those programmatic changes. Real user
 * toggles mark the widget dirty and commit it. WriteFrontendValueToObject stores a checked box as
 * true and an unchecked box as null, and methods called off the UI thread re-queue themselves on
 * the main form.
 */
using System;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;

using Serilog;

using de.ixvivia.Charis.Factories;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Objects.Objects;
using de.ixvivia.Charis.Objects.Abstract;
using de.ixvivia.Charis.Tools;

namespace de.ixvivia.Charis.Widgets
{
    /// <summary>
    /// Checkbox widget that manages <see cref="Boolean"/> values.
    /// </summary>
    /// 
    /// <example>
    /// Suitable for XML snippets:
    /// <code>
    /// &lt;Widget xsi:type="BooleanWidget"&gt;
    ///     &lt;Attribute&gt;IsPinned&lt;/Attribute&gt;
    ///     &lt;LabelText&gt;Merkstelle&lt;/LabelText&gt;
    ///     &lt;LabelTextPlural&gt;Merkstellen&lt;/LabelTextPlural&gt;
    ///     &lt;Width&gt;36&lt;/Width&gt;
    /// &lt;/Widget&gt;
    /// </code>
    /// </example>
    public class BooleanWidget : Widget
    {
        [SuppressMessage("Style", "IDE1006:Zugriff auf statisches Mitglied über eine Instanz.", Justification = "Legacy Code")]
        protected bool Quiet;

        /// <summary>
        /// Created in Configure and null before it, which is why the getter, SetEditable and
        /// SetReadOnly check it.
        /// </summary>
        private CheckEdit valueControl;

        protected override void Dispose(bool disposing)
        {
            // Detaches the handler before base disposal so later CheckedChanged events from the
            // control no longer reach this widget.
            if (valueControl != null) { valueControl.CheckedChanged -= valueControlCheckedChanged; }
            base.Dispose(disposing);
        }

        /// <seealso cref="IFormViewWidget.WidgetValue"/>
        [SuppressMessage("Design", "CA1065:Ausnahmen in unerwarteten Methoden auslösen", Justification = "Legacy API implementation")]
        public override object WidgetValue
        {
            // Reads false when Configure has not yet created the control.
            get { return valueControl?.Checked ?? false; }
            // Anything other than a boolean true, including null or a non-bool object, leaves the
            // box unchecked; the control must already exist.
            set { valueControl.Checked = (value as Boolean?) == true; }
        }

        /// <seealso cref="Widget.SetEnabled()"/>
        public override void SetEnabled()
        {
            base.SetEnabled();
            this.valueControl.ForeColor = ColorPalette.LabelForeColor;
        }

        /// <seealso cref="Widget.SetDisabled()"/>
        public override void SetDisabled()
        {
            base.SetDisabled();
            this.valueControl.ForeColor = ColorPalette.LabelForeColorDisabled;
        }

        /// <seealso cref="Widget.SetEditable()"/>
        public override void SetEditable()
        {
            base.SetEditable();
            if (this.valueControl == null) { return; }
            this.valueControl.Enabled = true;
            this.valueControl.ReadOnly = false;
            this.ValueControl.ResetBackColor();
        }

        /// <seealso cref="Widget.SetReadOnly()"/>
        public override void SetReadOnly()
        {
            base.SetReadOnly();
            if (this.valueControl == null) { return; }
            // The control stays Enabled with ReadOnly true, so it is not drawn as a disabled
            // control but cannot be toggled; its read-only appearance gets a fixed background
            // colour.
            this.valueControl.Enabled = true;
            this.valueControl.ReadOnly = true;
            this.valueControl.Properties.AppearanceReadOnly.BackColor = Color.FromArgb(208, 213, 220);
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        protected override void SetReadOnlyBackColor()
        {
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        protected override void SetEditableBackColor()
        {
        }

        /// <seealso cref="Widget.Configure(object,bool)"/>
        public override void Configure(object model, bool preview)
        {
            // Base configuration runs first; the label is then taken from Model and moved onto the
            // checkbox.
            base.Configure(model, preview);

            LabelText = null; // CheckEdit draws the label itself (Text).
            LabelPosition = LabelPosition.None;
            ContentPanelTransparent = true;
            // Uses the model's localized Name string; with no Model the checkbox text is null.
            var label = Model?.GetLanguageString(Objects.Names.Attributes.FormViewWidget.Name);
            valueControl = GuiFactory.CreateCheckEdit(label);
            // The handler is attached before the control is published through ValueControl, so
            // every later load must go through Quiet to avoid a commit.
            valueControl.CheckedChanged += valueControlCheckedChanged;
            ValueControl = valueControl;

            // The size reached after configuration is recorded as the minimum size.
            MinWidth = Width;
            MinHeight = Height;
        }

        /// <seealso cref="IFormViewWidget.WriteFrontendValueToObject()"/>
        public override void WriteFrontendValueToObject()
        {
            base.WriteFrontendValueToObject();
            bool? currentValue = (valueControl?.Checked ?? false) ? true : (bool?)null; // Force boolean null by cast if checkbox state is false.
            // Reading this back gives null for an unchecked box, and the WidgetValue setter shows
            // null as unchecked again, so the round trip is stable.
            CurrentObject?.SetProperty(AttributeName, currentValue);
        }

        /// <seealso cref="IFormViewWidget.RefreshFrontendValueFromObject"/>
        public override void RefreshFrontendValueFromObject()
        {
            if (Disposing) { return; }
            if (IsDisposed) { return; }
            // Off the UI thread the same method is queued on the main form and this call returns
            // at once; the value is applied later.
            if (MainFormInvokeRequired)
            {
                Log.Verbose(System.Reflection.MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
                MainForm.BeginInvoke(new MethodInvoker(RefreshFrontendValueFromObject));
                return;
            }
            Log.Verbose(System.Reflection.MethodBase.GetCurrentMethod().Fullname() + ", invoked");

            // The finally block clears Quiet even if the setter throws, so later user clicks are
            // not silently ignored.
            Quiet = true;
            try
            {
                // A property value that is not a bool becomes null and shows unchecked.
                WidgetValue = CurrentObject?.GetProperty(AttributeName) as bool?;
            }
            finally
            {
                Quiet = false;
            }

            // The base refresh runs only after the control already shows the new value.
            base.RefreshFrontendValueFromObject();
        }

        /// <seealso cref="Widget.AssignValueFromObject()"/>
        protected override void AssignValueFromObject()
        {
            if (Disposing) { return; }
            if (IsDisposed) { return; }
            // Unlike the refresh path, a hidden widget is not updated here.
            if (!Visible) { return; }
            if (MainFormInvokeRequired)
            {
                Log.Verbose(System.Reflection.MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
                MainForm.BeginInvoke(new MethodInvoker(AssignValueFromObject));
                return;
            }
            Log.Verbose(System.Reflection.MethodBase.GetCurrentMethod().Fullname() + ", invoked");

            // Base assignment runs before the checkbox is set, on the UI thread.
            base.AssignValueFromObject();

            Quiet = true;
            try { WidgetValue = CurrentObject?.GetProperty(AttributeName) as bool?; }
            finally { Quiet = false; }
        }

        /// <summary>
        /// Every user toggle marks the widget dirty and calls CommitChange immediately, without
        /// waiting for focus to leave.
        /// </summary>
        private void valueControlCheckedChanged(object sender, EventArgs e)
        {
            if (Disposing) { return; }
            if (Quiet) { return; }
            Dirty = true;
            CommitChange();
        }
    }
}
