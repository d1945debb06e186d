/*
 * Edits a phone number in a text box whose label becomes a link when a number is present, and
 * activating the widget asks TAPI to dial the number. After each commit the value is reloaded from
 * the object. Label updates requested off the main form's thread are queued back onto it.
 */
namespace de.ixvivia.Charis.Widgets;

using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using DevExpress.XtraEditors;

using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Tools;

using PhoneNumbers;

public class PhoneNumberWidget : TextBoxWidget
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

    /// <summary>
    /// P/Invoke into TAPI32's assisted-telephony call request.
    /// </summary>
    [DllImport("TAPI32.DLL")]
    internal static extern int tapiRequestMakeCall(string DestAddress, string AppName,
        string? CalledParty, string? Comment);

    public override void CommitChange()
    {
        base.CommitChange();
        // Reloads from the object right after the write, so the box shows what the object now
        // holds.
        AssignValueFromObject();
    }

    protected override string GetDefaultValue()
    {
        return "+49301234567";
    }

    protected override void Activate()
    {
        base.Activate();

        var phone = StringValue;

        if (String.IsNullOrEmpty(phone))
        {
            return;
        }
        
        // The product identification is passed as the application name, and the called-party and
        // comment arguments stay null.
        tapiRequestMakeCall(phone, Product.Identification, null, null);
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
            MainForm.BeginInvoke(new MethodInvoker(updateLabel));
            return;
        }

        LabelAsLink = !String.IsNullOrWhiteSpace(StringValue);
    }
}
