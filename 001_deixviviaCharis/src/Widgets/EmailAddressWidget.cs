/*
 * Shows an email address in a text box whose label becomes a link once the address is non-blank,
 * and activating the widget opens a mailto: URI with Shell.Open. Label updates requested off the
 * main form's thread are queued back onto it.
 */
namespace de.ixvivia.Charis.Widgets;

using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

using de.ixvivia.Charis.Tools;
public class EmailAddressWidget : TextBoxWidget
{
    public override object? WidgetValue
    {
        set
        {
            // Values that are not strings become null through the as cast.
            StringValue = value as string;
            updateLabel();
        }
    }

    protected override string GetDefaultValue()
    {
        return "info@company.example";
    }

    protected override void Activate()
    {
        base.Activate();

        var emailAddress = StringValue;

        if (String.IsNullOrEmpty(emailAddress))
        {
            return;
        }

        Shell.Open("mailto:" + emailAddress);
    }

    public override void UpdateState()
    {
        base.UpdateState();

        updateLabel();
    }

    private void updateLabel()
    {
        if (MainFormInvokeRequired)
        {
            Serilog.Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
            // BeginInvoke queues this same method on the UI thread and returns at once, so the
            // label changes later.
            MainForm.BeginInvoke(new MethodInvoker(updateLabel));
            return;
        }

        LabelAsLink = !String.IsNullOrWhiteSpace(StringValue);
    }
}
