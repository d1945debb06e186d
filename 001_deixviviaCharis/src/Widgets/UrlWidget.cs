/*
 * Holds a web address as text, shows the label as a link whenever the text is not blank, and opens
 * the address on activation.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Serilog;
using de.ixvivia.Charis.Tools;

namespace de.ixvivia.Charis.Widgets
{
    public class UrlWidget : TextBoxWidget
    {
        public override object WidgetValue
        {
            set
            {
                StringValue = value as string;
                updateLabel();
            }
        }
        #region public override
        public override void CommitChange()
        {
            base.CommitChange();
            // Reloads from the object after committing, so the box shows the stored value.
            AssignValueFromObject();
        }
        #endregion public
        #region protected override
        protected override string GetDefaultValue() => "homepage.example";

        protected override void Activate()
        {
            base.Activate();

            string url = StringValue;

            if (String.IsNullOrEmpty(url)) return;

            // Text with no scheme is retried with http prefixed, and text that parses neither way
            // is ignored.
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
                && !Uri.TryCreate(Uri.UriSchemeHttp + Uri.SchemeDelimiter + url, UriKind.Absolute, out uri))
                return;

            // Only http and https addresses are handed to Shell.Open; other schemes are logged and
            // skipped.
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                Log.Debug($"{MethodBase.GetCurrentMethod().Fullname()}, scheme not opened: {uri.Scheme}");
                return;
            }

            Shell.Open(uri.AbsoluteUri);
        }
        #endregion protected
        #region public
        public override void UpdateState()
        {
            base.UpdateState();
            updateLabel();
        }
        #endregion public

        #region private
        private void updateLabel()
        {
            // Marshalled to the main form's thread before the label is changed.
            if (MainFormInvokeRequired)
            {
                Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
                MainForm.BeginInvoke(new System.Windows.Forms.MethodInvoker(updateLabel));
                return;
            }

            LabelAsLink = !String.IsNullOrWhiteSpace(StringValue);
        }
        #endregion private
    }
}
