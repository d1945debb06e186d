// Stand-in for the DevExpress XtraEditors repository items (editor settings), editor buttons and
// event types that de.ixvivia.Charis uses.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;

namespace DevExpress.XtraEditors.Controls {
  public enum BorderStyles { NoBorder, Simple, Flat, HotFlat, UltraFlat, Style3D, Office2003, Default }
  public enum ButtonPredefines { Glyph, Close, Right, Left, Up, Down, OK, Plus, Minus, Delete, Search, Clear, Ellipsis, Combo, DropDown }
  public enum CameraMenuItemVisibility { Auto, Always, Never }
  public enum EditValueChangedFiringMode { Default, Buffered }
  public enum PictureSizeMode { Clip, Stretch, Zoom, Squeeze }
  public enum PopupFilterMode { Default, StartsWith, Contains }
  public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }
  public enum PopupCloseMode { Normal, Cancel, Immediate }

  public class BeforeShowMenuEventArgs : EventArgs {
    public BeforeShowMenuEventArgs(DXPopupMenu menu) { Menu = menu; }
    public DXPopupMenu Menu { get; }
  }

  public delegate void BeforeShowMenuEventHandler(object sender, BeforeShowMenuEventArgs e);

  public class ButtonPressedEventArgs : EventArgs {
    public ButtonPressedEventArgs(EditorButton button) { Button = button; }
    public EditorButton Button { get; }
  }

  public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

  public class ClosedEventArgs : EventArgs {
    public ClosedEventArgs(PopupCloseMode closeMode) { CloseMode = closeMode; }
    public PopupCloseMode CloseMode { get; }
  }

  public delegate void ClosedEventHandler(object sender, ClosedEventArgs e);

  public class ItemCheckEventArgs : EventArgs {
    public ItemCheckEventArgs(int index, CheckState state) {
      Index = index;
      State = state;
    }

    public int Index { get; }
    public CheckState State { get; }
  }

  public delegate void ItemCheckEventHandler(object sender, ItemCheckEventArgs e);

  public class EditorButton : IDisposable {
    bool enabled = true;
    Image image;

    public EditorButton() { }
    public EditorButton(ButtonPredefines kind) { Kind = kind; }

    public event EventHandler Click;
    internal event EventHandler Changed;
    public string Caption { get; set; } = "";
    public bool IsLeft { get; set; }
    public ButtonPredefines Kind { get; set; } = ButtonPredefines.Ellipsis;
    public object Tag { get; set; }
    public string ToolTip { get; set; }
    public bool Visible { get; set; } = true;
    public int Width { get; set; } = 20;
    public ImageOptions ImageOptions { get; } = new ImageOptions();
    internal bool IsDefault { get; set; }
    public bool Enabled { get => enabled; set { enabled = value; Changed?.Invoke(this, EventArgs.Empty); } }
    public Image Image { get => image; set { image = value; Changed?.Invoke(this, EventArgs.Empty); } }

    internal string Symbol => Kind switch {
      ButtonPredefines.Combo or ButtonPredefines.DropDown => "",
      ButtonPredefines.Delete or ButtonPredefines.Close or ButtonPredefines.Clear => "X",
      ButtonPredefines.Glyph => Caption,
      ButtonPredefines.Plus => "+",
      ButtonPredefines.Minus => "-",
      _ => "..."
    };

    internal void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
    public void Dispose() { Click = null; }
  }

  public class EditorButtonCollection : CollectionBase {
    internal event EventHandler Changed;
    public EditorButton this[int index] => (EditorButton)List[index];
    public int Add(EditorButton button) => List.Add(button);
    public void Remove(EditorButton button) => List.Remove(button);

    public void AddRange(EditorButton[] buttons) {
      foreach (var button in buttons)
        List.Add(button);
    }

    protected override void OnInsertComplete(int index, object value) => Changed?.Invoke(this, EventArgs.Empty);
    protected override void OnRemoveComplete(int index, object value) => Changed?.Invoke(this, EventArgs.Empty);
    protected override void OnClearComplete() => Changed?.Invoke(this, EventArgs.Empty);
  }

  public class LookUpColumnInfo {
    public string Caption { get; set; }
    public string FieldName { get; set; }
    public int Width { get; set; } = 20;
    public bool Visible { get; set; } = true;
    public FormatType FormatType { get => FormatInfo.FormatType; set => FormatInfo.FormatType = value; }
    internal FormatInfo FormatInfo { get; } = new FormatInfo();
  }

  public class LookUpColumnInfoCollection : CollectionBase {
    public LookUpColumnInfo this[int index] => (LookUpColumnInfo)List[index];
    public void Add(LookUpColumnInfo column) => List.Add(column);
  }
}

namespace DevExpress.XtraEditors.Mask {
  public enum MaskType { None, DateTime, DateTimeAdvancingCaret, Numeric, RegEx, Simple }

  public class MaskProperties {
    public MaskType MaskType { get; set; }
  }
}

namespace DevExpress.XtraEditors.Repository {
  /// <summary>An editor's settings; every change tells the editor to apply them again.</summary>
  public class RepositoryItem : Component, ISupportInitialize {
    bool readOnly, allowMouseWheel = true;
    BorderStyles borderStyle = BorderStyles.Default;
    string nullText = "";

    public RepositoryItem() {
      Appearance.Changed += (s, e) => OnChanged();
      AppearanceReadOnly.Changed += (s, e) => OnChanged();
    }

    internal event EventHandler Changed;
    public event BeforeShowMenuEventHandler BeforeShowMenu;
    public AppearanceObject Appearance { get; } = new AppearanceObject();
    public AppearanceObject AppearanceReadOnly { get; } = new AppearanceObject();
    public FormatInfo DisplayFormat { get; } = new FormatInfo();
    public bool AutoHeight { get; set; } = true;
    public int EditValueChangedDelay { get; set; }
    public EditValueChangedFiringMode EditValueChangedFiringMode { get; set; }
    public bool AllowMouseWheel { get => allowMouseWheel; set => Set(ref allowMouseWheel, value); }
    public bool ReadOnly { get => readOnly; set => Set(ref readOnly, value); }
    public BorderStyles BorderStyle { get => borderStyle; set => Set(ref borderStyle, value); }
    public string NullText { get => nullText; set => Set(ref nullText, value); }

    internal virtual TextEditStyles TextEditStyleValue => TextEditStyles.Standard;

    protected void Set<T>(ref T field, T value) {
      field = value;
      OnChanged();
    }

    protected void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
    internal void RaiseBeforeShowMenu(object editor, BeforeShowMenuEventArgs e) => BeforeShowMenu?.Invoke(editor, e);
    /// <summary>
    /// Here BeginInit holds nothing back, so each property set during initialization still raises
    /// Changed. DevExpress instead suspends updates until EndInit.
    /// </summary>
    public virtual void BeginInit() { }
    public void EndInit() => OnChanged();
  }

  public class RepositoryItemTextEdit : RepositoryItem {
    bool useSystemPasswordChar;
    public MaskProperties Mask { get; } = new MaskProperties();
    public bool UseSystemPasswordChar { get => useSystemPasswordChar; set => Set(ref useSystemPasswordChar, value); }
  }

  public class RepositoryItemMemoEdit : RepositoryItemTextEdit { }

  public class RepositoryItemButtonEdit : RepositoryItemTextEdit {
    TextEditStyles textEditStyle;
    public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();
    public event ButtonPressedEventHandler ButtonClick;
    public TextEditStyles TextEditStyle { get => textEditStyle; set => Set(ref textEditStyle, value); }
    internal override TextEditStyles TextEditStyleValue => textEditStyle;
    internal void RaiseButtonClick(object editor, ButtonPressedEventArgs e) => ButtonClick?.Invoke(editor, e);
    public RepositoryItemButtonEdit() => Buttons.Add(new EditorButton { IsDefault = true });

    /// <summary>Designer code lists every button itself, so the editor's default button goes.</summary>
    public override void BeginInit() {
      foreach (var button in Buttons.Cast<EditorButton>().Where(b => b.IsDefault).ToList())
        Buttons.Remove(button);
    }
  }

  public class RepositoryItemPopupBase : RepositoryItemButtonEdit {
    public RepositoryItemPopupBase() => Buttons[0].Kind = ButtonPredefines.Combo;
  }

  public class RepositoryItemTimeEdit : RepositoryItemButtonEdit { }

  public class RepositoryItemDateEdit : RepositoryItemPopupBase {
    public RepositoryItemTimeEdit CalendarTimeProperties { get; } = new RepositoryItemTimeEdit();
  }

  public class RepositoryItemLookUpEditBase : RepositoryItemPopupBase {
    object dataSource;
    string displayMember = "", valueMember = "";
    public DefaultBoolean AllowNullInput { get; set; } = DefaultBoolean.Default;
    public int DropDownRows { get; set; } = 7;
    public PopupFilterMode PopupFilterMode { get; set; }
    public Size PopupFormMinSize { get; set; }
    public object DataSource { get => dataSource; set => Set(ref dataSource, value); }
    public string DisplayMember { get => displayMember; set => Set(ref displayMember, value); }
    public string ValueMember { get => valueMember; set => Set(ref valueMember, value); }
  }

  public class RepositoryItemLookUpEdit : RepositoryItemLookUpEditBase {
    public LookUpColumnInfoCollection Columns { get; } = new LookUpColumnInfoCollection();
    public bool ShowFooter { get; set; } = true;
    public bool ShowHeader { get; set; } = true;
  }

  public class RepositoryItemCheckEdit : RepositoryItem {
    string caption = "";
    public bool AutoWidth { get; set; }
    public string Caption { get => caption; set => Set(ref caption, value); }
  }

  public class RepositoryItemPictureEdit : RepositoryItem {
    PictureSizeMode sizeMode;
    public CameraMenuItemVisibility ShowCameraMenuItem { get; set; }
    public bool ShowMenu { get; set; } = true;
    public PictureSizeMode SizeMode { get => sizeMode; set => Set(ref sizeMode, value); }
  }

  public class RepositoryItemProgressBar : RepositoryItem { }

  public class RepositoryItemCollection : CollectionBase {
    public RepositoryItem this[int index] => (RepositoryItem)List[index];
    public int Add(RepositoryItem item) => List.Add(item);
  }
}
