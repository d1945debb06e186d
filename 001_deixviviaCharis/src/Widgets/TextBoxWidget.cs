/*
 * Binds one string attribute of the current object to a DevExpress text editor, picking a masked,
 * memo, lookup or button editor when Configure runs. Values come from the object through
 * AssignValueFromObject or RefreshFrontendValueFromObject, both marshalled onto the main form's
 * thread, and go back through WriteFrontendValueToObject. Editor events track edits in the shared
 * InChange, LastChanged and Dirty flags: typing starts the auto-commit timer, while Return,
 * leaving the field, drag and drop, F2, F3 and closing a lookup popup commit at once. Configure
 * must run first, since most members skip a null editor.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Factories;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Objects.Objects;
using de.ixvivia.Charis.Tools;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using Serilog;

namespace de.ixvivia.Charis.Widgets;

public class TextBoxWidget : Widget
{
    /// <summary>
    /// Technical name of the attribute supplying suggested values; it decides between a lookup and
    /// a plain editor and gates suggestion refreshes.
    /// </summary>
    protected string SuggestedValuesAttribute;
    /// <summary>
    /// Typed alias of ValueControl; it stays null before Configure, or if CreateValueControl
    /// returns something that is not a TextEdit.
    /// </summary>
    private TextEdit valueControl;
    /// <summary>
    /// Holds a value assigned before the editor's handle exists; only the last such value is shown.
    /// </summary>
    private string newValue;
    protected bool TrimValue = true;
    protected int Rows = 1;


    public override object WidgetValue
    {
        get => StringValue;
        set => StringValue = value as string;
    }

    public string StringValue
    {
        get => (string)valueControl?.EditValue;
        set
        {
            if (valueControl is null) return;

            // Before the handle exists the value is parked in newValue and written to Text on
            // HandleCreated, bypassing the selection logic below.
            if (!valueControl.IsHandleCreated)
            {
                // Sonderfall: Wert sollte gesetzt werden, bevor valueControl benutzt wurde -> post all requests
                newValue = value;
                valueControl.HandleCreated += valueControlHandleCreated;
                return;
            }

            try
            {
                // Null and empty count as equal here, so replacing null with an empty string
                // leaves the editor and its caret untouched.
                if (equals(valueControl.Text, value)) return;
                // A lookup editor only gets its EditValue; the caret bookkeeping below applies to
                // plain, memo and button editors.
                if (valueControl is LookUpEdit le)
                {
                    le.EditValue = value;
                    return;
                }

                var selstart = valueControl.SelectionStart;
                var sellen = valueControl.SelectionLength;

                // Der Cursor gehört an das Ende
                var selatend = sellen == 0 && selstart == (valueControl.EditValue as string)?.Length;

                // Example: text "abc" with the caret at 3 and nothing selected, then "abcd" is
                // assigned: the caret moves to 4; a caret at 1 would stay at 1.
                valueControl.EditValue = value;

                // Cursor gehört ans Ende
                if (selatend)
                {
                    valueControl.SelectionStart = (valueControl.EditValue as string)?.Length ?? 0;
                    valueControl.SelectionLength = 0;
                }
                else
                {
                    valueControl.SelectionStart = selstart;
                    valueControl.SelectionLength = sellen;
                }
            }
            catch (Exception)
            {
                Dirty = true;
                throw;
            }
            finally
            {
                // Runs on every exit, including the early returns, so a value pushed from code
                // leaves the widget not Dirty even though its TextChanged set Dirty.
                Dirty = false;
            }
        }
    }

    /// <summary>
    /// Example: equals(null, "") is true, equals("", "a") is false; otherwise ordinal string
    /// equality decides.
    /// </summary>
    private static bool equals(string s1, string s2)
    {
        if (string.IsNullOrEmpty(s1) && string.IsNullOrEmpty(s2)) return true;
        if (string.IsNullOrEmpty(s1)) return false;
        if (string.IsNullOrEmpty(s2)) return false;
        return Equals(s1, s2);
    }


    public HorzAlignment ValueAlignment
    {
        set
        {
            if (valueControl is null) return;
            valueControl.Properties.Appearance.TextOptions.HAlignment = value;
        }
    }


    public override void WriteFrontendValueToObject()
    {
        base.WriteFrontendValueToObject();

        // The trimmed text is written back to the editor after saving, so the field shows what was
        // stored; with trimming turned off the object and the editor keep the untrimmed text.
        var editorValue = TrimValue ? StringValue?.Trim() : StringValue;
        // An uncommittable widget stores null, yet the editor is still rewritten with the trimmed
        // text. Example: "  ab " stores "ab" and the field then shows "ab".
        var storedValue = Uncommittable
            ? null
            : TrimValue
                ? editorValue
                : StringValue;

        CurrentObject?.SetProperty(AttributeName, storedValue);

        if (!Equals(StringValue, editorValue)) StringValue = editorValue;
    }


    public override void RefreshFrontendValueFromObject()
    {
        if (Disposing) return;
        if (IsDisposed) return;
        if (MainFormInvokeRequired)
        {
            Log.Verbose($"{MethodBaseExtension.Fullname(MethodBase.GetCurrentMethod())}, invoke required");
            // BeginInvoke queues this same method on the main form's thread and returns at once,
            // so the refresh happens later.
            MainForm.BeginInvoke((MethodInvoker)RefreshFrontendValueFromObject);
            return;
        }

        Log.Verbose($"{MethodBaseExtension.Fullname(MethodBase.GetCurrentMethod())}, invoked");
        // Unlike AssignValueFromObject, this neither skips hidden widgets nor sets Initializing,
        // so TextChanged may start the auto-commit timer.
        StringValue = CurrentObject?.GetProperty(AttributeName) as string;
        base.RefreshFrontendValueFromObject();
    }


    protected override void AssignValueFromObject()
    {
        if (Disposing) return;
        if (IsDisposed) return;
        // Invisible widgets are not loaded here.
        if (!Visible) return;

        if (MainFormInvokeRequired)
        {
            Log.Verbose($"{MethodBaseExtension.Fullname(MethodBase.GetCurrentMethod())}, invoke required");
            MainForm.BeginInvoke((MethodInvoker)AssignValueFromObject);
            return;
        }

        Log.Verbose($"{MethodBaseExtension.Fullname(MethodBase.GetCurrentMethod())}, invoked");
        base.AssignValueFromObject();

        // Initializing stops valueControlTextChanged from starting the auto-commit timer for a
        // value read from the object; finally resets it even on exceptions.
        Initializing = true;
        try
        {
            StringValue = CurrentObject?.GetProperty(AttributeName) as string;
        }
        finally
        {
            Initializing = false;
        }
    }


    public override void Configure(object model, bool preview)
    {
        base.Configure(model, preview);

        // Trimming stays on unless the model sets NoTrim to true, including when there is no
        // model.
        TrimValue = Model?.NoTrim != true;
        Rows = Model?.Rows ?? 1;

        var width = Model?.Width ?? GuiDefaults.StringTextBoxWidth;
        // An explicit model height wins; otherwise a multi-row field gets Rows × (TextBoxHeight −
        // 6) and a single row gets TextBoxHeight.
        var height = Model?.Height ?? (Rows > 1
            ? Rows * (GuiDefaults.TextBoxHeight - 6)
            : GuiDefaults.TextBoxHeight);

        // Must be set before AssignValueControl, because CreateValueControl reads it together with
        // Rows to choose the editor.
        SuggestedValuesAttribute = Model?.Attribute?.SuggestedValuesAttribute?.TechnicalName;

        AssignValueControl(width, height);
        ApplyFont();
        MinWidth = Width;
        MinHeight = Height;
    }


    protected void ApplyFont()
    {
        var name = Model?.FontName;
        var size = Model?.FontSize;
        // With neither a name nor a size in the model, the editor keeps the font the factory gave
        // it.
        if (string.IsNullOrWhiteSpace(name) && size is null) return;

        SetFont(name, size);
    }


    protected virtual void SetFont(string name, decimal? size)
    {
        if (valueControl is null) return;

        // A missing name falls back to the current family, then Verdana; a missing size to the
        // current size, then 10. Example: only size 12 keeps the family at 12 points, regular
        // style.
        name = string.IsNullOrWhiteSpace(name)
            ? valueControl.Properties.Appearance.Font?.FontFamily?.Name ?? "Verdana"
            : name;

        size ??= (decimal?)valueControl.Properties.Appearance.Font?.Size ?? 10;

        valueControl.Properties.Appearance.Font = new Font(name,
            (float)size.Value,
            FontStyle.Regular);
    }


    protected virtual void AssignValueControl(int width, int height)
    {
        // The as-cast leaves valueControl null if an override returns a control that is not a
        // TextEdit; memo and lookup editors derive from TextEdit.
        valueControl = CreateValueControl(width, height) as TextEdit;
        ValueControl = valueControl;
        HasBehaviorButtons = HasBehaviors();
    }


    protected virtual Control CreateValueControl(int width, int height)
    {
        // A hidden value wins first, so even a multi-row password field is one masked TextEdit;
        // then multi-row gives a memo, then suggestions without behaviors a lookup.
        if (Model?.ValueInvisible == true)
        {
            var te = CreateTextEdit(width, height);
            te.Properties.UseSystemPasswordChar = true;
            return te;
        }

        if (Rows != 1)
        {
            return CreateMemoEdit(width, height);
        }

        if (!HasBehaviors())
        {
            // Wenn es keine angebotenen Werte gibt, nehmen wir ein TextEdit
            if (string.IsNullOrEmpty(SuggestedValuesAttribute)) return CreateTextEdit(width, height);
            return CreateLookUpEdit(width, height, Model?.FilterByContains == true);
        }

        return CreateButtonEdit(width, height);
    }


    public override void SetDisabled()
    {
        base.SetDisabled();
        if (valueControl is null) return;
        valueControl.Text = null;
    }


    public override void SetEditable()
    {
        base.SetEditable();
        if (valueControl is null) return;
        valueControl.ReadOnly = false;
    }


    public override void SetReadOnly()
    {
        base.SetReadOnly();
        if (valueControl is null) return;
        valueControl.ReadOnly = true;
    }


    public override void ManageFocus()
    {
        base.ManageFocus();
        if (valueControl is null) return;
        valueControl.SelectAll();
    }


    protected TextEdit CreateButtonEdit(int width, int height)
    {
        var te = GuiFactory.CreateMediumButtonEdit();
        te.Size = new Size(width, height);
        te.TextChanged += valueControlTextChanged;
        te.DragDrop += valueControlDragDrop;
        te.DragEnter += valueControlDragEnter;
        te.Enter += ValueControlEnter;
        te.KeyDown += valueControlKeyDown;
        te.Leave += ValueControlLeave;
        return te;
    }


    protected TextEdit CreateTextEdit(int width, int height)
    {
        var te = GuiFactory.CreateMediumTextEdit();
        te.Size = new Size(width, height);
        te.TextChanged += valueControlTextChanged;
        te.DragDrop += valueControlDragDrop;
        te.DragEnter += valueControlDragEnter;
        te.Enter += ValueControlEnter;
        te.KeyDown += valueControlKeyDown;
        te.Leave += ValueControlLeave;
        return te;
    }


    protected LookUpEdit CreateLookUpEdit(int width, int height, bool contains = false)
    {
        var le = GuiFactory.CreateLookUpEditForStrings(contains);
        le.Size = new Size(width, height);
        le.Enter += lookUpEditEnter;
        le.KeyDown += lookUpEditKeyDown;
        le.Leave += lookUpEditLeave;
        le.BeforePopup += lookUpEditBeforePopup;
        le.Popup += lookUpEditPopup;
        le.Closed += lookUpEditClosed;
        le.TextChanged += lookUpEditTextChanged;
        le.EditValueChanged += lookUpEditEditValueChanged;
        return le;
    }


    protected MemoEdit CreateMemoEdit(int width, int height)
    {
        var me = GuiFactory.CreateMediumMemoEdit();
        me.Size = new Size(width, height);
        me.TextChanged += valueControlTextChanged;
        me.DragDrop += valueControlDragDrop;
        me.DragEnter += valueControlDragEnter;
        me.Enter += ValueControlEnter;
        me.KeyDown += valueControlKeyDown;
        me.Leave += ValueControlLeave;
        return me;
    }


    protected virtual void SetDefaultValue()
    {
        // The change is recorded as if typed and committed at once rather than by the timer;
        // InChange is reset even if the commit throws.
        InChange = true;
        LastChanged = DateTime.Now;
        try
        {
            valueControl.EditValue = GetDefaultValue();
            CommitChange();
        }
        finally
        {
            InChange = false;
        }
    }


    protected virtual string GetDefaultValue() => null;


    protected virtual void ValueControlEnter(object sender, EventArgs e)
    {
        if (Disposing) return;
        if (valueControl is null) return;
        // An empty field is left alone; otherwise the view scrolls to the start before everything
        // is selected, so long text shows its beginning.
        if (string.IsNullOrEmpty(valueControl.Text)) return;

        scrollToBegin();
        valueControl.SelectAll();
    }


    protected virtual void ValueControlLeave(object sender, EventArgs e)
    {
        if (Disposing) return;

        // Pending edits are committed on leaving; scrolling back to the start happens only while
        // the object form is the active form.
        if (Dirty) CommitChange();
        if (Equals(Form.ActiveForm, ObjectForm)) scrollToBegin();
    }


    protected override void ShowBehaviorButtons()
    {
        if (valueControl is null) return;
        ShowBehaviorButtonsInWidget();
    }


    protected virtual void RefreshAutoCompleteCustomSource()
    {
    }


    public override void UpdateState()
    {
        base.UpdateState();

        if (string.IsNullOrEmpty(SuggestedValuesAttribute)) return;
        RefreshAutoCompleteCustomSource();
    }


    private void valueControlHandleCreated(object sender, EventArgs e)
    {
        valueControl.Text = newValue;
        valueControl.HandleCreated -= valueControlHandleCreated;
    }


    private void valueControlTextChanged(object sender, EventArgs e)
    {
        if (Disposing) return;

        // Every text change, including ones made from code, marks the widget changing and Dirty
        // and refreshes the title; only Initializing skips the timer.
        InChange = true;
        LastChanged = DateTime.Now;
        ObjectForm?.UpdateTitle();
        Dirty = true;

        if (Initializing) return;
        ActivateAutoCommitTimer();
    }


    private void valueControlDragDrop(object sender, DragEventArgs e)
    {
        if (Disposing) return;
        if (valueControl is null) return;
        if (valueControl.ReadOnly) return;
        // A file drop puts the first file's path into the field, a text drop puts in the text;
        // either commits immediately, and other formats are ignored.
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            var files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (files is null || files.Length == 0) return;
            valueControl.Text = files[0];
            CommitChange();
        }
        else if (e.Data.GetDataPresent(DataFormats.Text))
        {
            valueControl.Text = e.Data.GetData(DataFormats.Text).ToString();
            CommitChange();
        }
    }


    private void valueControlDragEnter(object sender, DragEventArgs e)
    {
        if (Disposing) return;
        if (valueControl is null) return;
        if (valueControl.ReadOnly) return;
        // Copy is offered only for editable editors; otherwise the effect is left unchanged.
        e.Effect = DragDropEffects.Copy;
    }


    private void valueControlKeyDown(object sender, KeyEventArgs e)
    {
        if (Disposing) return;
        if (valueControl is null) return;

        switch (e.KeyData)
        {
            case Keys.Return:
                // In a memo Return inserts a line break; elsewhere it commits a pending change and
                // is swallowed.
                if (valueControl is MemoEdit) return;
                if (InChange) CommitChange();
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            case Keys.F3:
                // F3 fills in GetDefaultValue only when editable, but the key is swallowed either
                // way.
                if (!valueControl.ReadOnly) SetDefaultValue();
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            case Keys.F6:
                Activate();
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            case Keys.Left:
            case Keys.Up:
                // With the whole text selected, Left/Up collapse the selection to the start and
                // Right/Down to the end; otherwise the key moves the caret normally.
                if (!allSelected()) return;
                scrollToBegin();
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            case Keys.Right:
            case Keys.Down:
                if (!allSelected()) return;
                scrollToEnd();
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
        }
    }


    private void lookUpEditEnter(object sender, EventArgs e)
    {
        if (Disposing) return;
        valueControl?.SelectAll();
    }


    private void lookUpEditLeave(object sender, EventArgs e)
    {
        if (Disposing) return;
        if (Equals(Form.ActiveForm, ObjectForm)) scrollToBegin();
        if (Dirty) CommitChange();
    }


    private void lookUpEditKeyDown(object sender, KeyEventArgs e)
    {
        if (Disposing) return;
        InChange = true;
        LastChanged = DateTime.Now;

        switch (e.KeyData)
        {
            case Keys.Up:
            case Keys.Down:
                // Up/Down step through list values, so they mark Dirty and start the timer unless
                // initializing; the key is not swallowed.
                if (Initializing) return;
                Dirty = true;
                ActivateAutoCommitTimer();
                break;
            case Keys.F2:
                Dirty = true;
                CommitChange();
                e.Handled = true;
                e.SuppressKeyPress = true;
                break;
        }
    }


    private void lookUpEditTextChanged(object sender, EventArgs e)
    {
        Dirty = true;
    }


    private void lookUpEditEditValueChanged(object sender, EventArgs e)
    {
        DateTime start = DateTime.Now;

        try
        {
            var le = valueControl as LookUpEdit;
            if (le is null) return;
            // Changes while the popup is open or during a tracked edit are not flagged here;
            // closing the popup commits them.
            if (le.IsPopupOpen) return;

            if (InChange) return;
            Dirty = true;
        }
        finally
        {
            de.ixvivia.Charis.Conf.Logging.LogDuration(MethodBase.GetCurrentMethod(), start);
        }
    }


    private void lookUpEditClosed(object sender, EventArgs e)
    {
        if (Disposing) return;
        // Für alle Fälle
        Dirty = true;
        CommitChange();
        // The mouse wheel is enabled only between BeforePopup and Closed, so the wheel acts on the
        // editor only while its list is open.
        valueControl.Properties.AllowMouseWheel = false;
    }


    private void lookUpEditBeforePopup(object sender, EventArgs e)
    {
        valueControl.Properties.AllowMouseWheel = true;
    }


    private void lookUpEditPopup(object sender, EventArgs e)
    {
        if (Disposing) return;
        // Opening the popup starts an edit unless one is in progress, so LastChanged keeps the
        // time of the first change.
        if (InChange) return;
        InChange = true;
        LastChanged = DateTime.Now;
        ObjectForm?.UpdateTitle();
    }


    private bool allSelected()
    {
        if (valueControl is null) return false;

        // True only for non-empty text that is fully selected, e.g. "abc" with SelectionLength 3.
        if (string.IsNullOrEmpty(valueControl.Text)) return false;
        if (valueControl.SelectionLength == 0) return false;
        if (valueControl.SelectionLength != valueControl.Text.Length) return false;
        return true;
    }


    /// <summary>
    /// Drops any selection and puts the caret at offset 0, scrolling long or multi-line text back
    /// to its start.
    /// </summary>
    private void scrollToBegin()
    {
        if (valueControl is null) return;
        valueControl.SelectionStart = 0;
        valueControl.SelectionLength = 0;
        valueControl.ScrollToCaret();
    }


    private void scrollToEnd()
    {
        if (valueControl is null) return;
        valueControl.SelectionStart = valueControl.Text.Length;
        valueControl.SelectionLength = 0;
        valueControl.ScrollToCaret();
    }
}
