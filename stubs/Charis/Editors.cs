// Stand-in for the DevExpress XtraEditors controls that de.ixvivia.Charis uses: forms, panels,
// labels, buttons and editors, each written over the matching System.Windows.Forms control.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors {
  public enum LabelAutoSizeMode { Default, None, Horizontal, Vertical }
  public enum FormBorderEffect { Default, None, Shadow, Glow }

  public static class WindowsFormsSettings {
    /// <summary>
    /// Only stored in this stub, which nothing reads. In the library, turning it on makes the mouse
    /// wheel scroll the control under the pointer.
    /// </summary>
    public static bool SmartMouseWheelProcessing { get; set; }
  }

  public static class XtraMessageBox {
    /// <summary>
    /// This stub shows the system MessageBox, unlike the library's XtraMessageBox, which shows its
    /// own skinned form.
    /// </summary>
    public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) =>
      MessageBox.Show(text, caption, buttons, icon);

    public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton) =>
      MessageBox.Show(text, caption, buttons, icon, defaultButton);
  }

  public class FormIconOptions {
    readonly Form form;
    internal FormIconOptions(Form form) { this.form = form; }
    public Icon Icon { get => form.Icon; set { if (value != null) form.Icon = value; } }
    public bool ShowIcon { get => form.ShowIcon; set => form.ShowIcon = value; }
  }

  public class XtraForm : Form {
    public XtraForm() { IconOptions = new FormIconOptions(this); }
    public FormIconOptions IconOptions { get; }
    /// <summary>
    /// The border effect and glow colours are only stored here; this form draws no shadow or glow,
    /// unlike the library's XtraForm.
    /// </summary>
    public FormBorderEffect FormBorderEffect { get; set; }
    public Color ActiveGlowColor { get; set; }
    public Color InactiveGlowColor { get; set; }

    internal bool EnabledChanging { get; private set; }

    /// <summary>
    /// Mono's modal loop disables the other forms through Form.Enabled; Windows disables them beneath Control.Enabled, so the
    /// user controls on them see no change (see XtraUserControl.OnParentEnabledChanged).
    /// </summary>
    protected override void OnEnabledChanged(EventArgs e) {
      EnabledChanging = true;
      try {
        base.OnEnabledChanged(e);
      } finally {
        EnabledChanging = false;
      }
    }
  }

  public class XtraUserControl : UserControl {
    public XtraUserControl() { Appearance.Changed += (s, e) => Appearance.ApplyTo(this); }
    public AppearanceObject Appearance { get; } = new AppearanceObject();

    protected override void OnParentEnabledChanged(EventArgs e) {
      if ((FindForm() as XtraForm)?.EnabledChanging != true)
        base.OnParentEnabledChanged(e);
    }
  }

  public class XtraScrollableControl : ContainerControl {
    public XtraScrollableControl() {
      AutoScroll = !(this is PanelControl || this is SidePanel);
      SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
      Appearance.Changed += (s, e) => Appearance.ApplyTo(this);
    }

    public AppearanceObject Appearance { get; } = new AppearanceObject();
    /// <summary>
    /// Created but never read in this stub, so skin and style settings change nothing, unlike the
    /// library.
    /// </summary>
    public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();
  }

  public class PanelControl : XtraScrollableControl, ISupportInitialize {
    BorderStyles borderStyle;
    public BorderStyles BorderStyle { get => borderStyle; set { borderStyle = value; Invalidate(); } }

    public override Rectangle DisplayRectangle {
      get {
        var r = base.DisplayRectangle;
        if (borderStyle != BorderStyles.NoBorder)
          r.Inflate(-1, -1);
        return r;
      }
    }

    protected override void OnPaint(PaintEventArgs e) {
      base.OnPaint(e);
      if (borderStyle != BorderStyles.NoBorder)
        ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
    }

    public void BeginInit() { }
    public void EndInit() { }
  }

  public class SidePanel : XtraScrollableControl {
    int borderThickness = 1;
    public bool AllowResize { get; set; } = true;
    public int BorderThickness { get => borderThickness; set { borderThickness = value; Invalidate(); } }

    protected override void OnPaint(PaintEventArgs e) {
      base.OnPaint(e);
      if (borderThickness <= 0)
        return;
      var r = ClientRectangle;
      var edge = Dock switch {
        DockStyle.Left => new Rectangle(r.Right - borderThickness, 0, borderThickness, r.Height),
        DockStyle.Right => new Rectangle(0, 0, borderThickness, r.Height),
        DockStyle.Top => new Rectangle(0, r.Bottom - borderThickness, r.Width, borderThickness),
        DockStyle.Bottom => new Rectangle(0, 0, r.Width, borderThickness),
        _ => Rectangle.Empty
      };
      using var brush = new SolidBrush(SystemColors.ControlDark);
      e.Graphics.FillRectangle(brush, edge);
    }
  }

  /// <summary>Base of the editors and labels: tool tips, best size, and a hosted WinForms control.</summary>
  public class BaseControl : Control {
    string toolTip;
    protected Control Inner { get; private set; }

    public ToolTipController ToolTipController { get; set; }
    public ToolTipIconType ToolTipIconType { get; set; }
    public string ToolTipTitle { get; set; }

    public string ToolTip {
      get => toolTip;
      set {
        toolTip = value;
        (ToolTipController ?? ToolTipController.Default).SetToolTip(this, value, ToolTipTitle, ToolTipIconType);
      }
    }

    protected void Host(Control inner) {
      Inner = inner;
      inner.Dock = DockStyle.Fill;
      Controls.Add(inner);
      inner.Click += (s, e) => OnClick(e);
      inner.DoubleClick += (s, e) => OnDoubleClick(e);
      inner.MouseEnter += (s, e) => OnMouseEnter(e);
      inner.MouseLeave += (s, e) => OnMouseLeave(e);
      inner.MouseDown += (s, e) => OnMouseDown(e);
      inner.MouseUp += (s, e) => OnMouseUp(e);
      inner.KeyDown += (s, e) => OnKeyDown(e);
      inner.KeyUp += (s, e) => OnKeyUp(e);
      inner.KeyPress += (s, e) => OnKeyPress(e);
      inner.DragEnter += (s, e) => OnDragEnter(e);
      inner.DragOver += (s, e) => OnDragOver(e);
      inner.DragDrop += (s, e) => OnDragDrop(e);
    }

    public override bool AllowDrop {
      get => base.AllowDrop;
      set {
        base.AllowDrop = value;
        if (Inner != null)
          Inner.AllowDrop = value;
      }
    }

    public override ContextMenuStrip ContextMenuStrip {
      get => base.ContextMenuStrip;
      set {
        base.ContextMenuStrip = value;
        if (Inner != null)
          Inner.ContextMenuStrip = value;
      }
    }

    public override Color BackColor {
      get => base.BackColor;
      set {
        base.BackColor = value;
        if (Inner != null)
          Inner.BackColor = value;
      }
    }

    public override Color ForeColor {
      get => base.ForeColor;
      set {
        base.ForeColor = value;
        if (Inner != null)
          Inner.ForeColor = value;
      }
    }

    protected override void OnGotFocus(EventArgs e) {
      base.OnGotFocus(e);
      if (Inner != null && Inner.CanFocus)
        Inner.Focus();
    }

    public virtual Size CalcBestSize() {
      if (Inner != null)
        return Inner.GetPreferredSize(Size.Empty);
      var text = TextRenderer.MeasureText(Text ?? "", Font);
      return new Size(text.Width + Padding.Horizontal, text.Height + Padding.Vertical);
    }
  }

  public class BaseStyleControl : BaseControl {
    BorderStyles borderStyle = BorderStyles.Default;

    public BaseStyleControl() {
      Appearance.Changed += (s, e) => OnAppearanceChanged();
    }

    public AppearanceObject Appearance { get; } = new AppearanceObject();
    public BorderStyles BorderStyle { get => borderStyle; set { borderStyle = value; Invalidate(); } }

    protected virtual void OnAppearanceChanged() {
      Appearance.ApplyTo(this);
      Invalidate();
    }
  }

  public class LabelControl : BaseStyleControl {
    LabelAutoSizeMode autoSizeMode = LabelAutoSizeMode.Default;
    bool autoEllipsis;

    public LabelControl() {
      SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint, true);
      SetStyle(ControlStyles.Selectable, false);
      BorderStyle = BorderStyles.NoBorder;
      TabStop = false;
    }

    public LabelAutoSizeMode AutoSizeMode { get => autoSizeMode; set { autoSizeMode = value; FitText(); } }
    public bool AutoEllipsis { get => autoEllipsis; set { autoEllipsis = value; Invalidate(); } }
    public bool UseMnemonic { get; set; } = true;

    TextFormatFlags Flags {
      get {
        var flags = Appearance.TextFlags(HorzAlignment.Near, VertAlignment.Top);
        if (autoEllipsis)
          flags |= TextFormatFlags.EndEllipsis;
        if (!UseMnemonic)
          flags |= TextFormatFlags.NoPrefix;
        return flags;
      }
    }

    public override Size CalcBestSize() {
      var text = TextRenderer.MeasureText(string.IsNullOrEmpty(Text) ? " " : Text, Font, Size.Empty, Flags & ~TextFormatFlags.WordBreak);
      return new Size(text.Width + Padding.Horizontal, text.Height + Padding.Vertical);
    }

    void FitText() {
      if (autoSizeMode == LabelAutoSizeMode.None || Dock == DockStyle.Fill)
        return;
      var best = CalcBestSize();
      if (autoSizeMode == LabelAutoSizeMode.Vertical) {
        var wrapped = TextRenderer.MeasureText(Text ?? "", Font, new Size(Math.Max(1, Width - Padding.Horizontal), 0), Flags | TextFormatFlags.WordBreak);
        Height = wrapped.Height + Padding.Vertical;
      } else if (autoSizeMode == LabelAutoSizeMode.Horizontal)
        Width = best.Width;
      else
        Size = best;
    }

    protected override void OnTextChanged(EventArgs e) {
      base.OnTextChanged(e);
      FitText();
      Invalidate();
    }

    protected override void OnFontChanged(EventArgs e) {
      base.OnFontChanged(e);
      FitText();
    }

    protected override void OnPaint(PaintEventArgs e) {
      base.OnPaint(e);
      var r = new Rectangle(Padding.Left, Padding.Top, Width - Padding.Horizontal, Height - Padding.Vertical);
      TextRenderer.DrawText(e.Graphics, Text, Font, r, Enabled ? ForeColor : SystemColors.GrayText, Flags);
      if (BorderStyle != BorderStyles.NoBorder && BorderStyle != BorderStyles.Default)
        ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
    }
  }

  public class HyperlinkLabelControl : LabelControl {
    public HyperlinkLabelControl() {
      Cursor = Cursors.Hand;
      ForeColor = Color.RoyalBlue;
    }

    protected override void OnPaint(PaintEventArgs e) {
      using (var font = new Font(Font, Font.Style | FontStyle.Underline)) {
        var r = new Rectangle(Padding.Left, Padding.Top, Width - Padding.Horizontal, Height - Padding.Vertical);
        TextRenderer.DrawText(e.Graphics, Text, font, r, ForeColor, TextFormatFlags.Left | TextFormatFlags.Top);
      }
    }
  }

  public class BaseButton : BaseStyleControl { }

  public class SimpleButton : BaseButton, IButtonControl {
    readonly Button button = new Button { UseVisualStyleBackColor = true };

    public SimpleButton() {
      Host(button);
      Size = new Size(75, 23);
    }

    public override string Text { get => button.Text; set { button.Text = value; base.Text = value; } }
    public DialogResult DialogResult { get; set; }
    public void NotifyDefault(bool value) => button.NotifyDefault(value);
    public void PerformClick() { if (CanSelect || Enabled) OnClick(EventArgs.Empty); }

    /// <summary>
    /// Windows ends a modal form after the click, unless a Click handler has set its DialogResult back to None; Mono's
    /// Form.DialogResult ends it at once. So the result goes into Mono's field first and is set after the handlers.
    /// </summary>
    protected override void OnClick(EventArgs e) {
      var form = FindForm();
      if (form != null && DialogResult != DialogResult.None)
        typeof(Form).GetField("dialog_result", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(form, DialogResult);
      base.OnClick(e);
      if (form != null && DialogResult != DialogResult.None && form.DialogResult != DialogResult.None)
        form.DialogResult = form.DialogResult;
    }

    protected override void OnAppearanceChanged() {
      base.OnAppearanceChanged();
      Appearance.ApplyTo(button);
    }
  }

  /// <summary>An editor: a value (EditValue) shown in a hosted control, configured through its repository item.</summary>
  public class BaseEdit : BaseControl {
    object editValue;
    bool applying;
    protected bool Showing { get; private set; }

    public BaseEdit() {
      Properties = CreateRepositoryItem();
      Properties.Changed += (s, e) => ApplyProperties();
      Size = new Size(100, 20);
    }

    public RepositoryItem Properties { get; }
    protected virtual RepositoryItem CreateRepositoryItem() => new RepositoryItem();
    public event EventHandler EditValueChanged;
    public BorderStyles BorderStyle { get => Properties.BorderStyle; set => Properties.BorderStyle = value; }
    public bool ReadOnly { get => Properties.ReadOnly; set => Properties.ReadOnly = value; }

    public virtual object EditValue {
      get => editValue;
      set {
        if (Equals(editValue, value))
          return;
        editValue = value;
        if (!applying)
          Show(value);
        OnEditValueChanged();
      }
    }

    /// <summary>Sets the value from user input, without showing it again.</summary>
    protected void SetValueFromInput(object value) {
      applying = true;
      try {
        EditValue = value;
      } finally {
        applying = false;
      }
    }

    protected virtual void ShowValue(object value) { }

    protected void Show(object value) {
      Showing = true;
      try {
        ShowValue(value);
      } finally {
        Showing = false;
      }
    }
    protected virtual void OnEditValueChanged() => EditValueChanged?.Invoke(this, EventArgs.Empty);

    protected virtual void ApplyProperties() {
      if (Inner == null)
        return;
      Properties.Appearance.ApplyTo(Inner);
      if (ReadOnly && Properties.AppearanceReadOnly.Options.UseBackColor)
        Properties.AppearanceReadOnly.ApplyTo(Inner);
    }

    public void SendKey(KeyEventArgs e) => OnKeyDown(e);

    /// <summary>Shows the context menu, after the repository item's BeforeShowMenu handlers had their say.</summary>
    protected void ShowMenu(Point location, DXPopupMenu menu) {
      Properties.RaiseBeforeShowMenu(this, new BeforeShowMenuEventArgs(menu));
      menu.ShowPopup(Inner ?? this, location);
    }
  }

  public class TextEdit : BaseEdit {
    protected readonly TextBox TextBox;

    public TextEdit() {
      TextBox = CreateTextBox();
      Host(TextBox);
      TextBox.TextChanged += (s, e) => {
        OnTextChanged(e);
        if (!Showing)
          SetValueFromInput(ValueFromText(TextBox.Text));
      };
      TextBox.MouseUp += (s, e) => {
        if (e.Button == MouseButtons.Right && ContextMenuStrip == null)
          ShowMenu(e.Location, StandardMenu());
      };
      ApplyProperties();
    }

    protected virtual TextBox CreateTextBox() => new TextBox { BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle, AutoSize = false };
    protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemTextEdit();
    public new RepositoryItemTextEdit Properties => (RepositoryItemTextEdit)base.Properties;
    public override string Text { get => TextBox?.Text ?? base.Text; set { if (TextBox != null) TextBox.Text = value ?? ""; else base.Text = value; } }

    public int SelectionStart { get => TextBox.SelectionStart; set => TextBox.SelectionStart = value; }
    public int SelectionLength { get => TextBox.SelectionLength; set => TextBox.SelectionLength = value; }
    public void SelectAll() => TextBox.SelectAll();
    public void ScrollToCaret() => TextBox.ScrollToCaret();

    protected virtual object ValueFromText(string text) => text;

    protected override void ShowValue(object value) {
      var text = value == null || value == DBNull.Value ? "" : Properties.DisplayFormat.Format(value);
      if (TextBox.Text != text)
        TextBox.Text = text;
    }

    protected override void ApplyProperties() {
      base.ApplyProperties();
      if (TextBox == null)
        return;
      TextBox.ReadOnly = Properties.ReadOnly || Properties.TextEditStyleValue != TextEditStyles.Standard;
      TextBox.UseSystemPasswordChar = Properties.UseSystemPasswordChar;
      TextBox.BorderStyle = Properties.BorderStyle == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle;
    }

    DXPopupMenu StandardMenu() {
      var menu = new DXPopupMenu();
      // The captions here are always German, whatever the UI culture, unlike the library, whose
      // localizer supplies the menu texts.
      menu.Items.Add(new DXMenuItem("Ausschneiden", (s, e) => TextBox.Cut()) { Enabled = !TextBox.ReadOnly && TextBox.SelectionLength > 0 });
      menu.Items.Add(new DXMenuItem("Kopieren", (s, e) => TextBox.Copy()) { Enabled = TextBox.SelectionLength > 0 });
      menu.Items.Add(new DXMenuItem("Einfügen", (s, e) => TextBox.Paste()) { Enabled = !TextBox.ReadOnly });
      menu.Items.Add(new DXMenuItem("Alles markieren", (s, e) => TextBox.SelectAll()) { BeginGroup = true });
      return menu;
    }

    public override Size CalcBestSize() {
      var text = TextRenderer.MeasureText(string.IsNullOrEmpty(Text) ? " " : Text, TextBox.Font);
      return new Size(text.Width + 6, text.Height + 6);
    }
  }

  public class MemoEdit : TextEdit {
    protected override TextBox CreateTextBox() =>
      new TextBox { Multiline = true, AutoSize = false, BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle, ScrollBars = ScrollBars.Vertical, AcceptsReturn = true };

    public MemoEdit() {
      TextBox.SizeChanged += (s, e) => {
        if (TextBox.Height != ClientSize.Height && IsHandleCreated)
          BeginInvoke((MethodInvoker)(() => TextBox.Height = ClientSize.Height));
      };
    }

    protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemMemoEdit();
    public new RepositoryItemMemoEdit Properties => (RepositoryItemMemoEdit)base.Properties;
  }

  public class ButtonEdit : TextEdit {
    readonly List<Button> shown = new List<Button>();

    public ButtonEdit() {
      Properties.Buttons.Changed += (s, e) => ShowButtons();
      ShowButtons();
    }

    protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemButtonEdit();
    public new RepositoryItemButtonEdit Properties => (RepositoryItemButtonEdit)base.Properties;

    void ShowButtons() {
      foreach (var button in shown) {
        Controls.Remove(button);
        button.Dispose();
      }
      shown.Clear();
      foreach (EditorButton editorButton in Properties.Buttons) {
        if (!editorButton.Visible)
          continue;
        var button = new Button {
          Dock = editorButton.IsLeft ? DockStyle.Left : DockStyle.Right,
          Width = editorButton.Width,
          Text = editorButton.ImageOptions.Image == null && editorButton.Image == null ? editorButton.Symbol : "",
          Image = editorButton.ImageOptions.Image ?? editorButton.Image,
          Enabled = editorButton.Enabled,
          TabStop = false,
          FlatStyle = FlatStyle.Flat,
          BackColor = SystemColors.Control,
          Font = SystemFonts.DefaultFont,
          Tag = editorButton,
        };
        button.FlatAppearance.BorderColor = SystemColors.ControlDark;
        if (editorButton.Kind == ButtonPredefines.Combo || editorButton.Kind == ButtonPredefines.DropDown)
          button.Paint += (s, e) => {
            var c = new Point(button.Width / 2, button.Height / 2);
            e.Graphics.FillPolygon(button.Enabled ? SystemBrushes.ControlText : SystemBrushes.GrayText,
              new[] { new Point(c.X - 4, c.Y - 2), new Point(c.X + 4, c.Y - 2), new Point(c.X, c.Y + 3) });
          };
        button.Click += (s, e) => PressButton(editorButton);
        editorButton.Changed += (s, e) => { button.Enabled = editorButton.Enabled; button.Image = editorButton.ImageOptions.Image ?? editorButton.Image; };
        if (!string.IsNullOrEmpty(editorButton.ToolTip))
          ToolTipController.Default.ToolTip.SetToolTip(button, editorButton.ToolTip);
        shown.Add(button);
        Controls.Add(button);
      }
      Inner.BringToFront();
    }

    protected virtual void PressButton(EditorButton button) {
      button.PerformClick();
      Properties.RaiseButtonClick(this, new ButtonPressedEventArgs(button));
    }
  }

  public class PopupBaseEdit : ButtonEdit {
    ToolStripDropDown dropDown, closedDropDown;

    public PopupBaseEdit() {
      KeyDown += (s, e) => {
        if (e.KeyCode == Keys.F4 || e.Alt && e.KeyCode == Keys.Down) {
          ShowPopup();
          e.Handled = true;
        } else if (e.KeyCode == Keys.Escape && IsPopupOpen)
          ClosePopup();
      };
    }

    public event EventHandler BeforePopup;
    public event EventHandler Popup;
    public event ClosedEventHandler Closed;
    public event CancelEventHandler QueryPopUp;
    public bool IsPopupOpen => dropDown?.Visible == true;

    protected override void PressButton(EditorButton button) {
      base.PressButton(button);
      if (button.Kind == ButtonPredefines.Combo || button.Kind == ButtonPredefines.DropDown)
        ShowPopup();
    }

    protected virtual Control CreatePopupControl() => null;

    public void ShowPopup() {
      if (IsPopupOpen || Properties.ReadOnly)
        return;
      var cancel = new CancelEventArgs();
      QueryPopUp?.Invoke(this, cancel);
      if (cancel.Cancel)
        return;
      BeforePopup?.Invoke(this, EventArgs.Empty);
      var content = CreatePopupControl();
      if (content == null)
        return;
      dropDown = new ToolStripDropDown { Padding = Padding.Empty, AutoClose = true };
      dropDown.Items.Add(new ToolStripControlHost(content) { Margin = Padding.Empty, Padding = Padding.Empty, AutoSize = false, Size = content.Size });
      dropDown.Closed += (s, e) => {
        closedDropDown = dropDown;
        dropDown = null;
        // Mono keeps a drop-down closed by a click on its content as the keyboard capture, and keys no longer reach the form.
        typeof(ToolStrip).GetProperty("KeyboardActive", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.SetValue(closedDropDown, false);
        Closed?.Invoke(this, new ClosedEventArgs(PopupCloseMode));
      };
      PopupCloseMode = PopupCloseMode.Normal;
      dropDown.Show(this, new Point(0, Height));
      // A closed drop-down is disposed once the next one is open: Mono's message loop may still ask for its handle after a click.
      closedDropDown?.Dispose();
      Popup?.Invoke(this, EventArgs.Empty);
    }

    internal PopupCloseMode PopupCloseMode { get; set; }

    public void ClosePopup() => CloseUp(PopupCloseMode.Normal);

    protected void CloseUp(PopupCloseMode mode) {
      if (dropDown == null)
        return;
      PopupCloseMode = mode;
      dropDown.Close();
    }
  }

  public class LookUpEditBase : PopupBaseEdit { }

  /// <summary>Picks one row of Properties.DataSource; EditValue is the row's ValueMember (or the row).</summary>
  public class LookUpEdit : LookUpEditBase {

    public LookUpEdit() {
      TextBox.KeyDown += (s, e) => {
        if (e.KeyCode == Keys.Down && !IsPopupOpen) {
          ShowPopup();
          e.Handled = true;
        }
      };
      TextBox.Leave += (s, e) => Show(EditValue);
    }

    protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemLookUpEdit();
    public new RepositoryItemLookUpEdit Properties => (RepositoryItemLookUpEdit)base.Properties;

    internal IEnumerable<object> Rows => (Properties.DataSource as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>();

    internal object GetSelectedDataRow() => Rows.FirstOrDefault(row => Equals(Member.Value(row, Properties.ValueMember), EditValue));

    protected override object ValueFromText(string text) {
      if (string.IsNullOrEmpty(text) && Properties.AllowNullInput != DefaultBoolean.False)
        return null;
      var row = Rows.FirstOrDefault(r => string.Equals(Member.Text(r, Properties.DisplayMember), text, StringComparison.CurrentCultureIgnoreCase));
      return row == null ? EditValue : Member.Value(row, Properties.ValueMember);
    }

    protected override void ShowValue(object value) {
      var row = value == null ? null : GetSelectedDataRow();
      var text = row != null ? Member.Text(row, Properties.DisplayMember) : value == null ? Properties.NullText?.Trim() ?? "" : value.ToString();
      if (TextBox.Text != text)
        TextBox.Text = text;
    }

    protected override void ApplyProperties() {
      base.ApplyProperties();
      if (TextBox != null && !TextBox.Focused)
        Show(EditValue);
    }

    protected override Control CreatePopupControl() {
      var columns = Properties.Columns.Cast<LookUpColumnInfo>().Where(c => c.Visible).ToList();
      var list = new ListView {
        View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false,
        HeaderStyle = Properties.ShowHeader ? ColumnHeaderStyle.Nonclickable : ColumnHeaderStyle.None,
        Font = Font,
      };
      if (columns.Count == 0)
        columns.Add(new LookUpColumnInfo { FieldName = Properties.DisplayMember });
      foreach (var column in columns)
        list.Columns.Add(column.Caption ?? column.FieldName);
      var filter = TextBox.Text;
      var filtering = !string.IsNullOrEmpty(filter) && GetSelectedDataRow() == null;
      foreach (var row in Rows) {
        var display = Member.Text(row, Properties.DisplayMember);
        if (filtering && !(Properties.PopupFilterMode == PopupFilterMode.Contains
              ? display.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0
              : display.StartsWith(filter, StringComparison.CurrentCultureIgnoreCase)))
          continue;
        var cells = columns.Select(c => c.FormatInfo.Format(Member.Value(row, c.FieldName))).ToArray();
        var item = new ListViewItem(cells) { Tag = row };
        list.Items.Add(item);
        if (Equals(Member.Value(row, Properties.ValueMember), EditValue))
          item.Selected = true;
      }
      var rows = Math.Max(1, Math.Min(list.Items.Count, Properties.DropDownRows));
      var itemHeight = Font.Height + 6;
      var widths = columns.Select((c, i) => list.Items.Cast<ListViewItem>().Select(item => item.SubItems[i].Text)
        .Append(Properties.ShowHeader ? list.Columns[i].Text : "").Max(text => TextRenderer.MeasureText(text, Font).Width) + 12).ToList();
      for (var i = 0; i < widths.Count; i++)
        list.Columns[i].Width = widths[i];
      list.Size = new Size(Math.Max(Math.Min(widths.Sum() + SystemInformation.VerticalScrollBarWidth + 4, 800), Math.Max(Width, Properties.PopupFormMinSize.Width)),
        Math.Max(rows * itemHeight + (Properties.ShowHeader ? itemHeight : 0) + 6, Properties.PopupFormMinSize.Height));
      void pick() {
        if (list.SelectedItems.Count == 0)
          return;
        EditValue = Member.Value(list.SelectedItems[0].Tag, Properties.ValueMember);
        Show(EditValue);
        CloseUp(PopupCloseMode.Normal);
      }
      list.ItemActivate += (s, e) => pick();
      list.Click += (s, e) => pick();
      list.KeyDown += (s, e) => {
        if (e.KeyCode == Keys.Enter)
          pick();
      };
      return list;
    }
  }

  /// <summary>Reads a named member of a data row; without a name, the row itself.</summary>
  internal static class Member {
    public static object Value(object row, string member) {
      if (row == null || string.IsNullOrEmpty(member))
        return row;
      foreach (var name in member.Split('.')) {
        var property = TypeDescriptor.GetProperties(row)[name];
        if (property == null)
          return member.Contains('.') ? null : row;
        row = property.GetValue(row);
        if (row == null)
          return null;
      }
      return row;
    }

    public static string Text(object row, string member) => Value(row, member)?.ToString() ?? "";
  }

  public class DateEdit : PopupBaseEdit {
    public DateEdit() {
      TextBox.Leave += (s, e) => Show(EditValue);
    }

    protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemDateEdit();
    public new RepositoryItemDateEdit Properties => (RepositoryItemDateEdit)base.Properties;
    public event EventHandler DateTimeChanged;

    public DateTime DateTime {
      get => EditValue is DateTime value ? value : DateTime.MinValue;
      set => EditValue = value;
    }

    protected override void OnEditValueChanged() {
      base.OnEditValueChanged();
      DateTimeChanged?.Invoke(this, EventArgs.Empty);
    }

    protected override object ValueFromText(string text) {
      if (string.IsNullOrWhiteSpace(text))
        return null;
      return DateTime.TryParse(text, out var value) ? value : EditValue;
    }

    protected override void ShowValue(object value) {
      var text = value is DateTime date ? date.ToString(string.IsNullOrEmpty(Properties.DisplayFormat.FormatString) ? "d" : Properties.DisplayFormat.FormatString) : "";
      if (TextBox.Text != text)
        TextBox.Text = text;
    }

    protected override Control CreatePopupControl() {
      var calendar = new MonthCalendar { MaxSelectionCount = 1 };
      if (EditValue is DateTime date)
        calendar.SetDate(date);
      calendar.DateSelected += (s, e) => {
        var time = EditValue is DateTime old ? old.TimeOfDay : TimeSpan.Zero;
        EditValue = e.Start.Date + time;
        CloseUp(PopupCloseMode.Normal);
      };
      return calendar;
    }
  }

  public class CheckEdit : BaseEdit {
    readonly CheckBox checkBox = new CheckBox { AutoCheck = true };

    public CheckEdit() {
      Host(checkBox);
      checkBox.CheckedChanged += (s, e) => {
        SetValueFromInput(checkBox.Checked);
        CheckedChanged?.Invoke(this, EventArgs.Empty);
      };
      Size = new Size(75, 19);
      EditValue = false;
    }

    protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemCheckEdit();
    public new RepositoryItemCheckEdit Properties => (RepositoryItemCheckEdit)base.Properties;
    public event EventHandler CheckedChanged;
    public bool Checked { get => checkBox.Checked; set => checkBox.Checked = value; }
    public override string Text { get => checkBox.Text; set => Properties.Caption = value; }

    protected override void ShowValue(object value) => checkBox.Checked = value is bool b && b;

    protected override void ApplyProperties() {
      base.ApplyProperties();
      if (checkBox == null)
        return;
      checkBox.Text = Properties.Caption;
      checkBox.AutoCheck = !Properties.ReadOnly;
    }

    public override Size CalcBestSize() => checkBox.GetPreferredSize(Size.Empty);
  }

  public class PictureEdit : BaseEdit {
    readonly PictureBox pictureBox = new PictureBox();

    public PictureEdit() {
      Host(pictureBox);
      ApplyProperties();
    }

    protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemPictureEdit();
    public new RepositoryItemPictureEdit Properties => (RepositoryItemPictureEdit)base.Properties;
    public Image Image { get => pictureBox.Image; set => EditValue = value; }

    protected override void ShowValue(object value) {
      pictureBox.Image = value switch {
        Image image => image,
        byte[] bytes when bytes.Length > 0 => Image.FromStream(new System.IO.MemoryStream(bytes)),
        _ => null
      };
    }

    protected override void ApplyProperties() {
      base.ApplyProperties();
      if (pictureBox == null)
        return;
      // Squeeze maps to Zoom here, so small images are enlarged. In the library, Squeeze only
      // shrinks images larger than the editor.
      pictureBox.SizeMode = Properties.SizeMode switch {
        PictureSizeMode.Zoom or PictureSizeMode.Squeeze => PictureBoxSizeMode.Zoom,
        PictureSizeMode.Stretch => PictureBoxSizeMode.StretchImage,
        _ => PictureBoxSizeMode.Normal
      };
      pictureBox.BorderStyle = Properties.BorderStyle == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle;
    }
  }

  public class ProgressBarControl : BaseEdit {
    readonly ProgressBar progressBar = new ProgressBar { Minimum = 0, Maximum = 100 };

    public ProgressBarControl() {
      Host(progressBar);
      Size = new Size(100, 18);
    }

    protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemProgressBar();
    public new RepositoryItemProgressBar Properties => (RepositoryItemProgressBar)base.Properties;

    public int Position {
      get => progressBar.Value;
      // The range stays 0 to 100 in this stub whatever Properties holds. In the library, the
      // repository item's Minimum and Maximum bound Position.
      set => EditValue = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, value));
    }

    protected override void ShowValue(object value) => progressBar.Value = value is int position ? position : 0;
  }

  public class BaseListBoxControl : BaseStyleControl {
    protected readonly CheckedListBox ListBox = new CheckedListBox { CheckOnClick = true, IntegralHeight = false };
    object dataSource;

    public BaseListBoxControl() { Host(ListBox); }

    public object DataSource {
      get => dataSource;
      set {
        dataSource = value;
        ListBox.Items.Clear();
        if (value is IEnumerable rows)
          foreach (var row in rows)
            ListBox.Items.Add(row);
      }
    }

    public bool MultiColumn { get => ListBox.MultiColumn; set => ListBox.MultiColumn = value; }
    /// <summary>
    /// Any mode other than None becomes One in this stub, unlike the library's list boxes, which
    /// allow selecting several items.
    /// </summary>
    public SelectionMode SelectionMode { get => ListBox.SelectionMode; set => ListBox.SelectionMode = value == SelectionMode.None ? value : SelectionMode.One; }
  }

  public class CheckedListBoxControl : BaseListBoxControl {
    int pendingIndex = -1;
    CheckState pendingState;

    public CheckedListBoxControl() {
      ListBox.ItemCheck += (s, e) => {
        pendingIndex = e.Index;
        pendingState = e.NewValue;
        try {
          ItemCheck?.Invoke(this, new Controls.ItemCheckEventArgs(e.Index, e.NewValue));
        } finally {
          pendingIndex = -1;
        }
      };
    }

    public event Controls.ItemCheckEventHandler ItemCheck;

    /// <summary>The checked rows, with the change that an ItemCheck handler is told about already made.</summary>
    public IList CheckedItems => Enumerable.Range(0, ListBox.Items.Count)
      .Where(i => i == pendingIndex ? pendingState == CheckState.Checked : ListBox.GetItemChecked(i))
      .Select(i => ListBox.Items[i]).ToList();

    public void SetItemChecked(int index, bool value) => ListBox.SetItemChecked(index, value);

    public void UnCheckAll() {
      for (var i = 0; i < ListBox.Items.Count; i++)
        ListBox.SetItemChecked(i, false);
    }
  }
}
