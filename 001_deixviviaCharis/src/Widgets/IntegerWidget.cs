/*
 * Shows a nullable integer attribute in a text box, with two renderings chosen by hasFocus. While
 * the box has focus it shows the plain number in the current culture for editing. Otherwise it
 * shows the number in the model's format string, prefixed with "≈ " when that text does not read
 * back to the stored value. Every change of value or focus goes through updateStringValue, which
 * runs on the UI thread. WriteFrontendValueToObject parses the text back, storing null for empty
 * or uncommittable input.
 */
using System;
using System.Windows.Forms;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;

using DevExpress.XtraEditors;

using Serilog;

using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Objects.Objects;
using de.ixvivia.Charis.Tools;
using de.ixvivia.Charis.Conf;

namespace de.ixvivia.Charis.Widgets
{
    /// <summary>
    /// Widget that manages <see cref="Int32">nullable integers</see>. 
    /// </summary>
    /// 
    /// <example>
    /// Suitable for XML snippets
    /// <code>
    /// &lt;Widget xsi:type="IntegerWidget"&gt;
    ///     &lt;Attribute&gt;CommissionsCount&lt;/Attribute&gt;
    ///     &lt;LabelText&gt;Anzahl Aufträge&lt;/LabelText&gt;
    ///     &lt;Width&gt;4&lt;/Width&gt;
    /// &lt;/Widget&gt;
    /// </code>
    /// </example>
    public class IntegerWidget : TextBoxWidget
    {
        /// <summary>
        /// Last value taken from the object; the WidgetValue setter is its only writer, and
        /// StringValue is just its rendering.
        /// </summary>
        private int? widgetValue;

        private bool hasFocus;

        /// <summary>
        /// Stays null unless Configure finds a model format string; ToString(null) then gives
        /// general formatting and no suffix is computed.
        /// </summary>
        private string formatString;

        /// <seealso cref="IFormViewWidget.WidgetValue"/>
        public override object WidgetValue
        {
            set
            {
                // The as cast turns any non-int value into null, which renders as empty text.
                widgetValue = value as Int32?;
                updateStringValue();
            }
        }

        /// <seealso cref="IFormViewWidget.WriteFrontendValueToObject()"/>
        public override void WriteFrontendValueToObject()
        {
            // Stores what the user typed, converted with ToInteger, rather than widgetValue;
            // uncommittable or empty text becomes null.
            var currentValue = Uncommittable ? default(int?) : string.IsNullOrEmpty(StringValue) ? default(int?) : StringValue.ToInteger();
            CurrentObject?.SetProperty(AttributeName, currentValue);
        }

        /// <seealso cref="IFormViewWidget.RefreshFrontendValueFromObject"/>
        public override void RefreshFrontendValueFromObject()
        {
            if (Disposing) { return; }
            if (IsDisposed) { return; }
            if (MainFormInvokeRequired)
            {
                Log.Verbose(System.Reflection.MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
                MainForm.BeginInvoke(new MethodInvoker(RefreshFrontendValueFromObject));
                return;
            }
            Log.Verbose(System.Reflection.MethodBase.GetCurrentMethod().Fullname() + ", invoked");

            // Runs on the UI thread here, so the setter's updateStringValue changes the text
            // synchronously.
            WidgetValue = CurrentObject?.GetProperty(AttributeName) as Int32?;
        }

        /// <seealso cref="Widget.Configure(object,bool)"/>
        public override void Configure(object model, bool preview)
        {
            base.Configure(model, preview);
            ValueAlignment = DevExpress.Utils.HorzAlignment.Far;
            var modelFormatString = Model?.FormatString;
            if (!string.IsNullOrEmpty(modelFormatString))
            {
                formatString = modelFormatString;
            }
        }

        protected override string GetDefaultValue() => 42.ToString(CultureInfo.CurrentCulture);

        /// <seealso cref="Widget.AssignValueFromObject()"/>
        protected override void AssignValueFromObject()
        {
            if (Disposing) { return; }
            if (IsDisposed) { return; }
            // A hidden widget is not reloaded.
            if (!Visible) { return; }
            if (MainFormInvokeRequired)
            {
                Log.Verbose(System.Reflection.MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
                MainForm.BeginInvoke(new MethodInvoker(AssignValueFromObject));
                return;
            }
            Log.Verbose(System.Reflection.MethodBase.GetCurrentMethod().Fullname() + ", invoked");

            // Initializing is held true around the assignment and reset in finally even if the
            // setter throws.
            Initializing = true;
            try { WidgetValue = CurrentObject?.GetProperty(AttributeName) as Int32?; }
            finally { Initializing = false; }
        }

        /// <seealso cref="TextBoxWidget.ValueControlEnter(object,EventArgs)"/>
        protected override void ValueControlEnter(object sender, EventArgs e)
        {
            // hasFocus is set first so updateStringValue shows the raw number, without suffix or
            // "≈ ", before base selects it; Dirty is cleared because this text change is not a
            // user edit.
            hasFocus = true;
            updateStringValue();
            Dirty = false;
            base.ValueControlEnter(sender, e); // Will select the control's contents.
        }

        /// <seealso cref="TextBoxWidget.ValueControlLeave(object,EventArgs)"/>
        protected override void ValueControlLeave(object sender, EventArgs e)
        {
            // Base runs while hasFocus is still true; then the object's value is reloaded and
            // shown formatted again, replacing the editing text, and Dirty is cleared.
            base.ValueControlLeave(sender, e);
            hasFocus = false;
            AssignValueFromObject();
            Dirty = false;
        }

        private void updateStringValue()
        {
            if (Disposing) { return; }
            if (IsDisposed) { return; }
            // Also reached from the setter, so a cross-thread set stores widgetValue at once but
            // updates the text later.
            if (MainFormInvokeRequired)
            {
                Log.Verbose(System.Reflection.MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
                MainForm.BeginInvoke(new MethodInvoker(updateStringValue));
                return;
            }

            if (hasFocus)
            {
                StringValue = widgetValue?.ToString(CultureInfo.CurrentCulture);
            }
            else
            {
                // With no format string the number uses general formatting and reads back exactly,
                // so no prefix appears.
                var widgetStringValue = widgetValue?.ToString(formatString);
                // Formats zero and strips the digits to isolate literal text in the format. For
                // example, "0 kg" gives "0 kg", which becomes "kg".
                var suffix = string.IsNullOrWhiteSpace(formatString) ? null : 0.ToString(formatString).Replace("0.", "").Replace("0", "").Trim();
                // Removes that suffix before converting, so 5 under "0 kg" renders as "5 kg" and
                // reads back as 5.
                var stringValue = (int?)(string.IsNullOrWhiteSpace(widgetStringValue) ? default(int?) : string.IsNullOrEmpty(suffix) ? widgetStringValue.ToInteger() : widgetStringValue.Replace(suffix, "").Trim().ToInteger());
                // A null value stays empty. A format that changes the number, such as the scaling
                // format "0," that turns 12345 into "12", fails the read-back and shows "≈ 12".
                StringValue = (widgetValue==stringValue) ? widgetStringValue : string.IsNullOrWhiteSpace(widgetStringValue) ? widgetStringValue : "≈ " + widgetStringValue;
            }
        }
    }
}
