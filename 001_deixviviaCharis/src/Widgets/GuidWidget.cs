/*
 * Shows a Guid property as text in a text box and writes it back as a Guid. Loading formats the
 * stored Guid with ToString on the main form's thread, with the widget marked as initializing
 * during AssignValueFromObject. Writing parses the text and turns empty text into null.
 */
using System;
using System.Reflection;
using Serilog;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Objects.Objects;
using de.ixvivia.Charis.Tools;

namespace de.ixvivia.Charis.Widgets
{
    public class GuidWidget : TextBoxWidget
    {
        #region public
        #region overrides
        public override object WidgetValue { set => StringValue = value as string; }

        public override void WriteFrontendValueToObject()
        {
            // Cleared before parsing, so the widget counts as clean even if the parse below
            // throws.
            Dirty = false;
            // Text that isn't a valid Guid makes the Guid constructor throw a FormatException;
            // uncommittable or empty text writes null.
            var valueToSet = Uncommittable
                ? null
                : string.IsNullOrEmpty(StringValue)
                    ? null
                    : new Guid?(new Guid(StringValue));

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

            var value = CurrentObject?.GetProperty(AttributeName) as Guid?;

            StringValue = value?.ToString();
        }

        /// <summary>
        /// Each call produces a new random Guid in its default hyphenated form.
        /// </summary>
        protected override string GetDefaultValue() => Guid.NewGuid().ToString();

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

            // Set for the whole load and cleared in finally, even if reading the property throws.
            Initializing = true;
            try
            {
                var currentValue = CurrentObject?.GetProperty(AttributeName) as Guid?;
                StringValue = currentValue?.ToString();
            }
            finally
            {
                Initializing = false;
            }
        }
        #endregion public overrides
        #endregion public
    }
}
