/*
 * Specializes the text-box widget for strings: F3 inserts short or long placeholder text depending
 * on Rows, a lookup editor's list is refilled from the current object's suggested strings on each
 * UpdateState, the label is shown as a link for language-specific attributes, and F6 opens a
 * translations form for the attribute.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using de.ixvivia.Charis.Factories;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Objects.Abstract;
using de.ixvivia.Charis.Objects.Objects;
using de.ixvivia.Charis.Tools;
using DevExpress.XtraEditors;
using Serilog;
using Object = de.ixvivia.Charis.Objects.Abstract.Object;

namespace de.ixvivia.Charis.Widgets;

public class StringWidget : TextBoxWidget
{
    protected override string GetDefaultValue()
    {
        if (Rows > 1)
            return RandomValue.PlaceholderTextLong();
        return RandomValue.PlaceholderTextShort();
    }


    protected override void RefreshAutoCompleteCustomSource()
    {
        base.RefreshAutoCompleteCustomSource();
        if (ValueControl is not LookUpEdit le) return;
        // Clearing the data source first means a missing or empty suggestion list leaves the
        // dropdown empty instead of showing old entries.
        le.Properties.DataSource = null;
        var customSource = CurrentObject?.GetStrings(SuggestedValuesAttribute)?.ToArray();
        if (customSource is null || !customSource.Any()) return;
        le.Properties.DataSource = customSource;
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
            Log.Verbose($"{MethodBaseExtension.Fullname(MethodBase.GetCurrentMethod())}, invoke required");
            MainForm.BeginInvoke((MethodInvoker)updateLabel);
            return;
        }

        // This runs on the main form's thread; the link appears only when LanguageSpecific is
        // true.
        LabelAsLink = Model?.Attribute?.LanguageSpecific == true;
    }


    protected override void Activate()
    {
        base.Activate();
        var currentObject = CurrentObject as Object;
        var translationFormView = FormView.CreateTranslationFormView(currentObject, Model);
        translationFormView.Show(currentObject, null, "Übersetzungen für " + Model?.Attribute?.Name, OwnerFormView);
    }
}
