/*
 * Shows a DateTime as text in a text box, with an exact form while the box has focus and the
 * configured format otherwise. The value is kept in widgetValue, and updateStringValue renders it
 * according to hasFocus, which the enter and leave overrides toggle. Leaving reloads from the
 * object to restore the formatted view. Writing back parses the text with DateTime.Parse and
 * rejects years outside 1753 to 9999.
 */
using System;
using System.Reflection;
using Serilog;
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Objects.Objects;
using de.ixvivia.Charis.Tools;

namespace de.ixvivia.Charis.Widgets
{
    public class InstantWidget : TextBoxWidget
    {
        #region private
        /// <summary>
        /// Default display format, replaced in Configure only by a non-empty model format.
        /// </summary>
        private string formatString = FormatStrings.DateTime;
        private DateTime? widgetValue;
        private bool hasFocus;
        #endregion private
        #region public
        #region overrides
        public override object WidgetValue
        {
            set
            {
                widgetValue = value as DateTime?;
                updateStringValue();
            }
        }

        public override void WriteFrontendValueToObject()
        {
            // DateTime.Parse follows the current culture and throws a FormatException on text it
            // cannot read; empty or uncommittable text writes null.
            var valueToSet = Uncommittable ? null : string.IsNullOrEmpty(StringValue) 
                ? null
                : new DateTime?(DateTime.Parse(StringValue));

            if (valueToSet != null)
            {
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

            if (MainFormInvokeRequired)
            {
                Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
                MainForm.BeginInvoke(new System.Windows.Forms.MethodInvoker(RefreshFrontendValueFromObject));
                return;
            }

            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");

            WidgetValue = CurrentObject?.GetProperty(AttributeName) as DateTime?;
        }

        public override void Configure(object model, bool preview)
        {
            base.Configure(model, preview);

            var modelFormatString = Model?.FormatString;

            if (!String.IsNullOrEmpty(modelFormatString))
                formatString = modelFormatString;
        }

        protected override string GetDefaultValue()
        {
            var now = DateTime.Now;
            // Same shape as the focused display, the date as yyyy-MM-dd followed by the time of
            // day, so the default reads like typed input.
            return $"{now.Date:yyyy-MM-dd} {now.TimeOfDay}";
        }

        protected override void AssignValueFromObject()
        {
            #region dispose-pattern
            if (Disposing) return;
            if (IsDisposed) return;
            if (!Visible) return;
            #endregion dispose-pattern

            if (MainFormInvokeRequired)
            {
                Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
                MainForm.BeginInvoke(new System.Windows.Forms.MethodInvoker(AssignValueFromObject));
                return;
            }

            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");

            Initializing = true;

            try
            {
                WidgetValue = CurrentObject?.GetProperty(AttributeName) as DateTime?;
            }
            finally
            {
                Initializing = false;
            }
        }

        protected override void ValueControlEnter(object sender, EventArgs e)
        {
            // hasFocus is set before rendering so the text switches to the exact form as editing
            // starts.
            hasFocus = true;
            updateStringValue();
            base.ValueControlEnter(sender, e);
        }

        protected override void ValueControlLeave(object sender, EventArgs e)
        {
            base.ValueControlLeave(sender, e);
            hasFocus = false;
            // Reloading from the object also re-renders in the display format now that hasFocus is
            // false, and the text in the box is replaced by the object's stored value.
            AssignValueFromObject();
        }
        #endregion overrides
        #endregion public
        #region private
        private void updateStringValue()
        {
            #region dispose-pattern
            if (Disposing) return;
            if (IsDisposed) return;
            #endregion dispose-pattern
            if (MainFormInvokeRequired)
            {
                Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
                MainForm.BeginInvoke(new System.Windows.Forms.MethodInvoker(updateStringValue));
                return;
            }

            // While focused, the full TimeOfDay is shown, including fractional seconds when
            // present, so editing the text loses no precision.
            if (hasFocus)
            {
                if (widgetValue == null)
                {
                    StringValue = null;
                    return;
                }
                StringValue = $"{widgetValue.Value.Date:yyyy-MM-dd} {widgetValue.Value.TimeOfDay}";
                return;
            }
            // The formatted text is read back with ToDateTime; if that differs from the stored
            // value, for instance because the format leaves out seconds, the text is prefixed with
            // ≈ to mark it as approximate. Null or blank text is shown without the prefix.
            var stringValue = widgetValue?.ToString(formatString);
            var otherDateTime = !string.IsNullOrWhiteSpace(stringValue) ? stringValue.ToDateTime() : null;
            StringValue = !Equals(widgetValue, otherDateTime)
                ? string.IsNullOrWhiteSpace(stringValue) ? stringValue : "≈ " + stringValue
                : stringValue;
        }

        #endregion private
    }
}
