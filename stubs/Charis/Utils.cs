// Stand-in for the DevExpress WinForms utility types (appearance, menus, look and feel, data controller)
// that de.ixvivia.Charis uses, written over System.Windows.Forms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils {
  public enum DefaultBoolean { True, False, Default }
  public enum FormatType { None, Numeric, DateTime, Custom }
  public enum HorzAlignment { Default, Near, Center, Far }
  public enum VertAlignment { Default, Top, Center, Bottom }
  public enum WordWrap { Default, Wrap, NoWrap }
  public enum ToolTipIconType { None, Application, Asterisk, Error, Exclamation, Hand, Information, Question, Warning }

  public class AppearanceObject {
    Color backColor, backColor2, borderColor, foreColor;
    Font font;

    public AppearanceObject() {
      Options = new AppearanceOptions(this);
      TextOptions = new TextOptions(this);
    }

    public event EventHandler Changed;
    public AppearanceOptions Options { get; }
    public TextOptions TextOptions { get; }
    public Color BackColor { get => backColor; set => Set(ref backColor, value); }
    public Color BackColor2 { get => backColor2; set => Set(ref backColor2, value); }
    public Color BorderColor { get => borderColor; set => Set(ref borderColor, value); }
    public Color ForeColor { get => foreColor; set => Set(ref foreColor, value); }
    public Font Font { get => font; set => Set(ref font, value); }

    internal void Set<T>(ref T field, T value) {
      field = value;
      Changed?.Invoke(this, EventArgs.Empty);
    }

    internal void ApplyTo(Control control) {
      if (Options.UseBackColor && !backColor.IsEmpty)
        try {
          control.BackColor = backColor;
        } catch (ArgumentException) {
        }
      if (Options.UseForeColor && !foreColor.IsEmpty)
        control.ForeColor = foreColor;
      else if (foreColor.IsEmpty)
        control.ResetForeColor();
      if (Options.UseFont && font != null)
        control.Font = font;
    }

    internal void CopyUsedTo(AppearanceObject target) {
      if (Options.UseBackColor) {
        target.BackColor = backColor;
        target.Options.UseBackColor = true;
      }
      if (Options.UseForeColor) {
        target.ForeColor = foreColor;
        target.Options.UseForeColor = true;
      }
      if (Options.UseFont) {
        target.Font = font;
        target.Options.UseFont = true;
      }
    }

    internal TextFormatFlags TextFlags(HorzAlignment defaultH = HorzAlignment.Near, VertAlignment defaultV = VertAlignment.Center) {
      var h = Options.UseTextOptions && TextOptions.HAlignment != HorzAlignment.Default ? TextOptions.HAlignment : defaultH;
      var v = Options.UseTextOptions && TextOptions.VAlignment != VertAlignment.Default ? TextOptions.VAlignment : defaultV;
      var flags = h == HorzAlignment.Center ? TextFormatFlags.HorizontalCenter : h == HorzAlignment.Far ? TextFormatFlags.Right : TextFormatFlags.Left;
      flags |= v == VertAlignment.Center ? TextFormatFlags.VerticalCenter : v == VertAlignment.Bottom ? TextFormatFlags.Bottom : TextFormatFlags.Top;
      if (Options.UseTextOptions && TextOptions.WordWrap == WordWrap.Wrap)
        flags |= TextFormatFlags.WordBreak;
      return flags;
    }
  }

  public class AppearanceOptions {
    readonly AppearanceObject owner;
    bool useBackColor, useBorderColor, useFont, useForeColor, useTextOptions;
    internal AppearanceOptions(AppearanceObject owner) { this.owner = owner; }
    public bool UseBackColor { get => useBackColor; set => owner.Set(ref useBackColor, value); }
    public bool UseBorderColor { get => useBorderColor; set => owner.Set(ref useBorderColor, value); }
    public bool UseFont { get => useFont; set => owner.Set(ref useFont, value); }
    public bool UseForeColor { get => useForeColor; set => owner.Set(ref useForeColor, value); }
    public bool UseTextOptions { get => useTextOptions; set => owner.Set(ref useTextOptions, value); }
  }

  public class TextOptions {
    readonly AppearanceObject owner;
    HorzAlignment hAlignment;
    VertAlignment vAlignment;
    WordWrap wordWrap;
    internal TextOptions(AppearanceObject owner) { this.owner = owner; }
    public HorzAlignment HAlignment { get => hAlignment; set => owner.Set(ref hAlignment, value); }
    public VertAlignment VAlignment { get => vAlignment; set => owner.Set(ref vAlignment, value); }
    public WordWrap WordWrap { get => wordWrap; set => owner.Set(ref wordWrap, value); }
  }

  public class FormatInfo {
    public string FormatString { get; set; } = "";
    public FormatType FormatType { get; set; }

    internal string Format(object value) {
      if (value == null || value == DBNull.Value)
        return "";
      if (FormatType != FormatType.None && !string.IsNullOrEmpty(FormatString) && value is IFormattable formattable)
        return FormatString.Contains("{") ? string.Format(FormatString, value) : formattable.ToString(FormatString, null);
      return value.ToString();
    }
  }

  public class ImageOptions {
    Image image;
    int imageIndex = -1;
    public event EventHandler Changed;
    public Image Image { get => image; set { image = value; Changed?.Invoke(this, EventArgs.Empty); } }
    public int ImageIndex { get => imageIndex; set { imageIndex = value; Changed?.Invoke(this, EventArgs.Empty); } }
  }

  public class ToolTipController : Component {
    internal readonly ToolTip ToolTip = new ToolTip();
    public ToolTipController() { }
    public ToolTipController(IContainer container) : this() { container?.Add(this); }
    internal static readonly ToolTipController Default = new ToolTipController();

    internal void SetToolTip(Control control, string text, string title, ToolTipIconType iconType) {
      ToolTip.ToolTipTitle = title ?? "";
      ToolTip.ToolTipIcon = iconType switch {
        ToolTipIconType.Error or ToolTipIconType.Hand => ToolTipIcon.Error,
        ToolTipIconType.Warning or ToolTipIconType.Exclamation => ToolTipIcon.Warning,
        ToolTipIconType.None => ToolTipIcon.None,
        _ => ToolTipIcon.Info
      };
      ToolTip.SetToolTip(control, text);
      foreach (Control child in control.Controls)
        ToolTip.SetToolTip(child, text);
    }

    protected override void Dispose(bool disposing) {
      if (disposing)
        ToolTip.Dispose();
      base.Dispose(disposing);
    }
  }
}

namespace DevExpress.Utils.Menu {
  public class DXMenuItem {
    public DXMenuItem() { }
    public DXMenuItem(string caption, EventHandler click) {
      Caption = caption;
      Click += click;
    }

    public string Caption { get; set; }
    public bool BeginGroup { get; set; }
    public bool Enabled { get; set; } = true;
    public object Tag { get; set; }
    public ImageOptions ImageOptions { get; } = new ImageOptions();
    public event EventHandler Click;

    internal virtual ToolStripItem CreateItem() {
      var item = new ToolStripMenuItem(Caption, ImageOptions.Image) { Enabled = Enabled };
      item.Click += (s, e) => Click?.Invoke(this, EventArgs.Empty);
      return item;
    }
  }

  public class DXMenuItemCollection : CollectionBase {
    public DXMenuItem this[int index] => (DXMenuItem)List[index];
    public int Add(DXMenuItem item) => List.Add(item);
    public void Insert(int index, DXMenuItem item) => List.Insert(index, item);
  }

  public class DXSubMenuItem : DXMenuItem {
    public DXSubMenuItem() { }
    public DXSubMenuItem(string caption) { Caption = caption; }
    public DXMenuItemCollection Items { get; } = new DXMenuItemCollection();

    internal override ToolStripItem CreateItem() {
      var item = (ToolStripMenuItem)base.CreateItem();
      AddItems(item.DropDownItems);
      return item;
    }

    internal void AddItems(ToolStripItemCollection target) {
      foreach (DXMenuItem child in Items) {
        if (child.BeginGroup && target.Count > 0)
          target.Add(new ToolStripSeparator());
        target.Add(child.CreateItem());
      }
    }
  }

  public class DXPopupMenu : DXSubMenuItem {
    public void ShowPopup(Control control, Point location) {
      var strip = new ContextMenuStrip();
      AddItems(strip.Items);
      strip.Closed += (s, e) => {
        if (control.IsHandleCreated) control.BeginInvoke((MethodInvoker)strip.Dispose);
        else strip.Dispose();
      };
      if (strip.Items.Count > 0)
        strip.Show(control, location);
    }
  }
}

namespace DevExpress.LookAndFeel {
  public enum LookAndFeelStyle { Flat, UltraFlat, Style3D, Office2003, WindowsXP, Skin }

  public class UserLookAndFeel {
    public LookAndFeelStyle Style { get; set; } = LookAndFeelStyle.Skin;
    public bool UseDefaultLookAndFeel { get; set; } = true;
  }

  public static class DXSkinColors {
    public static class FillColors {
      public static Color Danger => Color.FromArgb(232, 72, 85);
    }

    public static class ForeColors {
      public static Color WindowText => SystemColors.WindowText;
    }
  }
}

namespace DevExpress.Data {
  public enum ColumnSortOrder { None, Ascending, Descending }

  public class BaseGridController {
    readonly Func<IList> rows;
    internal BaseGridController(Func<IList> rows) { this.rows = rows; }
    public IList GetAllFilteredAndSortedRows() => rows();
  }
}

// Namespaces that the code imports without using a type from them.
namespace DevExpress.Skins { public static class SkinNamespace { } }
namespace DevExpress.Utils.Drawing { public static class DrawingNamespace { } }
namespace DevExpress.Data.Filtering { public static class FilteringNamespace { } }
namespace DevExpress.XtraEditors.DXErrorProvider { public static class ErrorProviderNamespace { } }
namespace DevExpress.XtraEditors.Filtering { public static class FilteringNamespace { } }
