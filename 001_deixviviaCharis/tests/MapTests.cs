using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Forms;
using de.ixvivia.Charis.Interfaces;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Objects.Attributes;
using de.ixvivia.Charis.Objects.Objects;
using de.ixvivia.Charis.Widgets;
using DevExpress.XtraMap;
using Microsoft.SqlServer.Types;
using Xunit;
using Attribute = de.ixvivia.Charis.Objects.Objects.Attribute;

namespace de.ixvivia.Charis.Tests {
  /// <summary>An object with parcels on a map, as a generated class of a user database would have them.</summary>
  public class Site : Objects.Abstract.Object, IMapObject {
    public event EventHandler Updated;
    public IList<Site> Parcels { get; } = new List<Site>();
    public SqlGeography Shape { get; set; }
    public SqlGeography Center { get; set; }
    public System.Drawing.Color? ItemColor { get; set; }
    public System.Drawing.Color? HighlightedColor { get; set; }
    public System.Drawing.Color? SelectedColor { get; set; }
    [Transient] public string Selection { get; set; }
    public object DoubleClicked;
    public void MapItemDoubleClick(object item) => DoubleClicked = item;
    public void RaiseUpdated() => Updated?.Invoke(this, EventArgs.Empty);
  }

  public class MapTests {
    internal static void Start() {
      RuntimeSettings.ApplyModelDatabaseSettings(Properties.Resources.modelDatabaseFile);
      Application.ApplySettings(new[] { "userDatabaseFileName=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db") });
      typeof(Application).GetField("myEntryPointsForm", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new MyEntryPointsForm());
      Bootstrap.Bootstrapper.RunWithSplash();
    }

    internal static void Pump(int milliseconds = 600) {
      var until = DateTime.Now.AddMilliseconds(milliseconds);
      while (DateTime.Now < until) {
        System.Windows.Forms.Application.DoEvents();
        System.Threading.Thread.Sleep(20);
      }
    }

    internal static void Shot(string name) {
      var folder = Environment.GetEnvironmentVariable("CHARIS_SHOTS");
      if (!string.IsNullOrEmpty(folder))
        System.Diagnostics.Process.Start("import", $"-window root {Path.Combine(folder, name)}.png").WaitForExit();
    }

    static Site parcel(int id, double west) => new Site {
      Id = id,
      Shape = SqlGeography.Parse($"POLYGON(({west} 48.39, {west + 0.05} 48.39, {west + 0.05} 48.43, {west} 48.43, {west} 48.39))"),
    };

    static void click(Control control, int dx, int clicks) {
      var e = new MouseEventArgs(MouseButtons.Left, clicks, control.Width / 2 + dx, control.Height / 2, 0);
      var type = typeof(Control);
      type.GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
      type.GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
      if (clicks == 2)
        type.GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
    }

    [Fact]
    public void TwoParcelsAreDrawnCentredAndReachTheObjectOnSelectionAndDoubleClick() {
      Start();
      var site = new Site { Center = SqlGeography.Parse("POINT(9.93 48.41)") };
      site.Parcels.Add(parcel(1, 9.87));
      site.Parcels.Add(parcel(2, 9.94));

      var formView = FormView.NewObject();
      formView.Name = "site";
      var widget = FormViewWidget.NewObject();
      widget.Name = "parcels";
      widget.Attribute = new Attribute { TechnicalName = nameof(Site.Parcels) };
      widget.WidgetType = WidgetType.AllObjects(DatabaseSettings.UserDatabase).Single(x => x.TechnicalName == "GeographiesMap");
      widget.Width = 600;
      widget.Height = 400;
      widget.Comment = "Shape\n\n\n\n\nCenter\nSelection";
      formView.Widgets.Add(widget);

      formView.Show(site);
      Pump();
      var form = System.Windows.Forms.Application.OpenForms.OfType<ObjectForm>().Last();
      try {
        var map = allControls(form).OfType<MapControl>().First();
        Assert.Equal(12.0, map.ZoomLevel);
        Assert.Equal(48.41, map.CenterPoint.GetY(), 6);
        Assert.Equal(9.93, map.CenterPoint.GetX(), 6);
        Shot("map");

        click(map, -60, 1);
        Assert.Equal("1", site.Selection);
        click(map, 60, 2);
        Assert.Same(site.Parcels[1], site.DoubleClicked);
      } finally {
        form.Close();
      }
    }

    static IEnumerable<Control> allControls(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(allControls(x)));
  }
}
