namespace de.ixvivia.Charis.Widgets;


using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Tools;

/// <summary>
/// This widget allows the usage of short form for keyboard shortcuts (e.g. Ctrl+X).
/// </summary>
public class KeyboardShortcutWidget : TextBoxWidget
{
    /// <summary>
    /// Stores the text in its normalised shortcut form, or null when empty or when the value cannot
    /// be committed.
    /// </summary>
    public override void WriteFrontendValueToObject()
    {
        string? value = null;
        if (!Uncommittable)
        {
            value = string.IsNullOrEmpty(StringValue) ? null : StringValue?.ToKeyboardShortcut().ToString();
        }

        // Writes are skipped without a current object, including the null clearing.
        if (CurrentObject is not object current)
        {
            return;
        }

        current.SetProperty(AttributeName, value);
    }
    
    protected override string GetDefaultValue()
    {
        return RandomValue.KeyboardShortcut().ToString();
    }
}
