/*
 * Shows a nullable decimal attribute in a text box. While focused it shows the value in the
 * precise real format for editing. Otherwise it shows the value in a display format, by default
 * FormatStrings.Real or the model's own format string, and prefixes "≈ " when the displayed text
 * reads back differently by more than a tiny tolerance. widgetValue holds the number, and every
 * change of value or focus is rendered through updateStringValue on the UI thread.
 * WriteFrontendValueToObject parses the typed text and rejects magnitudes beyond ten integer and
 * ten fractional digits.
 */
using System;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

using Serilog;

using de.ixvivia.Charis.Tools;
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Objects.Objects;

namespace de.ixvivia.Charis.Widgets
{
    /// <summary>
    /// Widget that manages <see cref="Decimal"/> attributes. Unlike many of
    /// the widgets this one does not display the value via a <see
    /// cref="DevExpress.XtraEditors.ReadOnlyValueEditor"/> but can be
    /// switched to read/write mode - alike the <see
    /// cref="IntegerWidget"/>.
    /// </summary>
    /// 
    /// <example>
    /// Suitable for XML snippets
    /// <code>
    /// &lt;Widget xsi:type="RealWidget"&gt;
    ///     &lt;Attribute&gt;ApproximateValue&lt;/Attribute&gt;
    ///     &lt;LabelText&gt;Vermögenswert (Schätzung)&lt;/LabelText&gt;
    ///     &lt;Width&gt;4&lt;/Width&gt;
    /// &lt;/Widget&gt;
    /// </code>
    /// </example>
    public class RealWidget : TextBoxWidget
    {
        /// <summary>
        /// Last value taken from the object; only the WidgetValue setter writes it.
        /// </summary>
        private decimal? widgetValue;

        private bool hasFocus;

        /// <summary>
        /// Replaced in Configure only when the model supplies a non-empty format string.
        /// </summary>
        private string formatString = FormatStrings.Real;

        /// <seealso cref="IFormViewWidget.WidgetValue"/>
        public override object WidgetValue
        {
            set
            {
                // Non-decimal values, such as a boxed double, become null and render as empty
                // text.
                widgetValue = value as Decimal?;
                updateStringValue();
            }
        }

        /// <seealso cref="IFormViewWidget.WriteFrontendValueToObject()"/>
        public override void WriteFrontendValueToObject()
        {
            // Stores the typed text converted with ToReal, not widgetValue; uncommittable or empty
            // text becomes null.
            var currentValue = Uncommittable ? default(Decimal?) : string.IsNullOrEmpty(StringValue) ? default(Decimal?) : StringValue.ToReal();
            
            //Check if value is too big for a database column
            if (currentValue.HasValue && Math.Abs(currentValue.Value) > 9999999999.9999999999M)
            {
                // The check precedes SetProperty, so an oversized value leaves the object
                // unchanged and the exception reaches the caller.
                throw new Exception("value out of range");
            }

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

            // Runs on the UI thread here, so the text is updated synchronously.
            WidgetValue = CurrentObject?.GetProperty(AttributeName) as Decimal?;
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

        protected override string GetDefaultValue() => (3.14159265358979M).ToString(FormatStrings.RealPrezise, CultureInfo.CurrentCulture);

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

            // Initializing is reset in finally even if the setter throws.
            Initializing = true;
            try { WidgetValue = CurrentObject?.GetProperty(AttributeName) as Decimal?; }
            finally { Initializing = false; }
        }

        /// <seealso cref="TextBoxWidget.ValueControlEnter(object,EventArgs)"/>
        protected override void ValueControlEnter(object sender, EventArgs e)
        {
            // hasFocus is set first so the text switches to the precise editing format before base
            // selects it; Dirty is cleared because this is not a user edit.
            hasFocus = true;
            updateStringValue();
            Dirty = false;
            base.ValueControlEnter(sender, e); // Will select the control's contents.
        }

        /// <seealso cref="TextBoxWidget.ValueControlLeave(object,EventArgs)"/>
        protected override void ValueControlLeave(object sender, EventArgs e)
        {
            // Base runs while hasFocus is still true; afterwards the object's value is reloaded in
            // display format and Dirty is cleared.
            base.ValueControlLeave(sender, e);
            hasFocus = false;
            AssignValueFromObject();
            Dirty = false;
        }

        private void updateStringValue()
        {
            if (Disposing) { return; }
            if (IsDisposed) { return; }
            // A cross-thread set stores widgetValue immediately but changes the text later.
            if (MainFormInvokeRequired)
            {
                Log.Verbose(System.Reflection.MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
                MainForm.BeginInvoke(new MethodInvoker(updateStringValue));
                return;
            }

            if (hasFocus)
            {
                // The precise format lets editing start from more digits than the display format
                // shows.
                StringValue = widgetValue?.ToString(FormatStrings.RealPrezise, CultureInfo.CurrentCulture);
            }
            else
            {
                var widgetStringValue = widgetValue?.ToString(formatString);
                // Strips zero digits and the leading "0." or "0," so only literal text remains.
                // For example, "0.00 m" gives "0.00 m" and then "m", and the comma variant covers
                // cultures whose decimal separator is a comma.
                var suffix = string.IsNullOrWhiteSpace(formatString) ? null : 0M.ToString(formatString).Replace("0.", "").Replace("0,", "").Replace("0", "").Trim();
                var stringValue = (decimal?)(string.IsNullOrWhiteSpace(widgetStringValue) ? default(decimal?) : string.IsNullOrEmpty(suffix) ? widgetStringValue.ToReal() : widgetStringValue.Replace(suffix ,"").Trim().ToReal());
                // Null on either side counts as zero, so an empty value gives a difference of 0
                // and stays empty.
                var diff = Math.Abs((widgetValue ?? 0) - (stringValue ?? 0));
                // In a culture with "." as separator, 1.2345 under "0.00" shows "1.23", which
                // reads back about 0.0045 away, beyond the tolerance, and so gets the "≈ " prefix.
                StringValue = (diff < 0.0000000000001M) ? widgetStringValue : string.IsNullOrWhiteSpace(widgetStringValue) ? widgetStringValue : "≈ " + widgetStringValue;
            }
        }
    }
}
