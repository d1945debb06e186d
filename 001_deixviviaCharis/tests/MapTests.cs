/*
 * Tests the two map widget types, GeographiesMap for a list of parcels and GeographyMap for one
 * geography, by showing an object through a throwaway form view that holds a single map widget.
 * The widget's comment lists attribute names one per line, and the tests vary that list, including
 * blank lines and either line ending. Mouse input is simulated by calling protected Control
 * handlers at pixel offsets from the map's centre. Pump lets drawing and events settle in between.
 * Each test, and each pass of the loop in the last test, starts its own temporary database, and
 * the [Site] table is created afresh inside it.
 */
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
    /// <summary>
    /// The child shapes that GeographiesMap draws; each child is itself a Site.
    /// </summary>
    public IList<Site> Parcels { get; } = new List<Site>();
    public SqlGeography Shape { get; set; }
    public SqlGeography Center { get; set; }
    public SqlGeography Region { get; set; }
    public System.Drawing.Color? ItemColor { get; set; }
    public System.Drawing.Color? HighlightedColor { get; set; }
    public System.Drawing.Color? SelectedColor { get; set; }
    /// <summary>
    /// A click on a parcel writes that parcel's Id into this property as text, "1" in the first
    /// test.
    /// </summary>
    [Transient] public string Selection { get; set; }
    public object DoubleClicked;
    /// <summary>
    /// Keeps only the last double-clicked item, so a test can check which parcel reached the
    /// object.
    /// </summary>
    public void MapItemDoubleClick(object item) => DoubleClicked = item;
    /// <summary>
    /// Lets a test raise Updated. As the second test shows, this makes the map write its current
    /// view back into Region and Center.
    /// </summary>
    public void RaiseUpdated() => Updated?.Invoke(this, EventArgs.Empty);
  }

  namespace Bare {
    /// <summary>A map object with only what IMapObject asks for: no colours and no selection attribute (table [Site]).</summary>
    public class Site : Objects.Abstract.Object, IMapObject {
      /// <summary>
      /// The accessors are empty, so subscribers are never stored and this object never notifies
      /// the map.
      /// </summary>
      public event EventHandler Updated { add { } remove { } }
      public IList<Site> Parcels { get; } = new List<Site>();
      public SqlGeography Shape { get; set; }
      /// <summary>
      /// Collects every double-clicked item in order, including null. The last test expects one
      /// parcel followed by one null.
      /// </summary>
      public List<object> DoubleClicked = new List<object>();
      public void MapItemDoubleClick(object item) => DoubleClicked.Add(item);
    }
  }

  public class MapTests {
    /// <summary>
    /// The database file is not deleted afterwards; each call simply uses a new GUID name.
    /// </summary>
    internal static void Start() => StartTests.start(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db"));

    /// <summary>
    /// Always waits the full time, unlike ObjectFormTests.pump, which can stop early once a
    /// condition holds.
    /// </summary>
    internal static void Pump(int milliseconds = 600) {
      var until = DateTime.Now.AddMilliseconds(milliseconds);
      while (DateTime.Now < until) {
        System.Windows.Forms.Application.DoEvents();
        System.Threading.Thread.Sleep(20);
      }
    }

    /// <summary>
    /// Builds a rectangle 0.05 wide and 0.04 high with its south-west corner at (west, south),
    /// listing longitude before latitude, and formats it invariantly so decimals keep their points.
    /// For example, parcel(3, 13.4, 52.48) spans 13.4–13.45 by 52.48–52.52, whose centre (13.425,
    /// 52.5) is what OneGeographyIsDrawnAndCentred expects.
    /// </summary>
    static Site parcel(int id, double west, double south = 48.39) => new Site {
      Id = id,
      Shape = SqlGeography.Parse(FormattableString.Invariant($"POLYGON(({west} {south}, {west + 0.05} {south}, {west + 0.05} {south + 0.04}, {west} {south + 0.04}, {west} {south}))")),
    };

    /// <summary>Shows site through a form view holding one map widget; the form saves the site (table [Site]) when it closes.</summary>
    static (ObjectForm form, MapControl map) show(Objects.Abstract.Object site, string widgetType, string attribute, string comment) {
      // The table lets the form store the site; it has to be created anew because every test
      // starts with an empty database.
      Database.Execute(DatabaseSettings.UserDatabase.ConnectionString(), "create table [Site] ([Id] integer primary key autoincrement not null, [Loid] uniqueidentifier not null, [CreatedOn] datetime, [UpdatedOn] datetime, [SortKey] int)", "test table");
      var formView = FormView.NewObject();
      formView.Name = Guid.NewGuid().ToString(); // the factory keeps one window per form view name
      var widget = FormViewWidget.NewObject();
      widget.Name = "parcels";
      // An unsaved Attribute carrying only the technical name the widget reads from the shown
      // object.
      widget.Attribute = new Attribute { TechnicalName = attribute };
      widget.WidgetType = WidgetType.AllObjects(DatabaseSettings.UserDatabase).Single(x => x.TechnicalName == widgetType);
      widget.Comment = comment;
      formView.Widgets.Add(widget);
      formView.Show(site);
      Pump();
      // The last open ObjectForm is the one just shown, and Single asserts that it holds exactly
      // one MapControl.
      var form = System.Windows.Forms.Application.OpenForms.OfType<ObjectForm>().Last();
      return (form, ObjectFormTests.all<MapControl>(form).Single());
    }

    /// <summary>
    /// x is a horizontal offset from the control's centre while y stays at the vertical centre.
    /// With site(), -60 falls on parcel 1 (9.87–9.92) and +60 on parcel 2 (9.94–9.99), either side
    /// of the centre at 9.93.
    /// </summary>
    static void mouse(Control control, string method, int x, int clicks = 1) =>
      typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, clicks, control.Width / 2 + x, control.Height / 2, 0) });

    static Site site() {
      // This centre lies in the gap between the two parcels; the first test expects the map to
      // centre on it at zoom level 12.
      var site = new Site { Center = SqlGeography.Parse("POINT(9.93 48.41)") };
      site.Parcels.Add(parcel(1, 9.87));
      site.Parcels.Add(parcel(2, 9.94));
      return site;
    }

    // the comment's lines may end in "\n" or, as written on Windows, in "\r\n"
    [Theory]
    [InlineData("\n")]
    [InlineData("\r\n")]
    public void TwoParcelsAreDrawnCentredAndReachTheObjectOnSelectionAndDoubleClick(string lineEnd) {
      Start();
      var site = MapTests.site();
      // The blank lines keep each name at its line position: Center is sixth and Selection
      // seventh. The second test instead puts Region second.
      var (form, map) = show(site, "GeographiesMap", nameof(Site.Parcels), string.Join(lineEnd, "Shape", "", "", "", "", "Center", "Selection"));
      try {
        Assert.Equal(12.0, map.ZoomLevel);
        Assert.Equal(48.41, map.CenterPoint.GetY(), 6);
        Assert.Equal(9.93, map.CenterPoint.GetX(), 6);

        // Down and up at the same point with no move count as a click on the west parcel, so its
        // Id 1 lands in Selection.
        mouse(map, "OnMouseDown", -60);
        mouse(map, "OnMouseUp", -60);
        Assert.Equal("1", site.Selection);
        mouse(map, "OnMouseDoubleClick", 60, 2);
        Assert.Same(site.Parcels[1], site.DoubleClicked);
      } finally {
        form.Close();
      }
    }

    [Fact]
    public void MovedViewIsWrittenBackAsRegionAndCentreWhenTheObjectIsUpdated() {
      Start();
      var site = MapTests.site();
      var (form, map) = show(site, "GeographiesMap", nameof(Site.Parcels), "Shape\nRegion\n\n\n\nCenter\nSelection");
      try {
        // Dragging 100 pixels to the right shifts the view westward, so the centre's longitude
        // falls below 9.93.
        mouse(map, "OnMouseDown", 0);
        mouse(map, "OnMouseMove", 100);
        mouse(map, "OnMouseUp", 100);
        var moved = map.CenterPoint.GetX();
        Assert.True(moved < 9.93);
        // On Updated the map writes the visible area into Region as a polygon and its envelope
        // centre into Center, and the site is stored as the one row in [Site].
        site.RaiseUpdated();

        Assert.StartsWith("POLYGON ((", site.Region.ToString());
        Assert.Equal(site.Region.EnvelopeCenter().ToString(), site.Center.ToString());
        Assert.Equal(moved, site.Center.Long.Value, 6);
        Assert.Equal(moved, map.CenterPoint.GetX(), 6);
        Assert.Single(Database.FetchAllRows(DatabaseSettings.UserDatabase.ConnectionString(), "select * from [Site]"));
      } finally {
        form.Close();
      }
    }

    [Fact]
    public void OneGeographyIsDrawnAndCentred() {
      Start();
      var (form, map) = show(parcel(3, 13.4, 52.48), "GeographyMap", nameof(Site.Shape), null);
      try {
        // The single geography yields two layers on the map.
        Assert.Equal(2, map.Layers.Count);
        Assert.Equal(52.5, map.CenterPoint.GetY(), 6);
        Assert.Equal(13.425, map.CenterPoint.GetX(), 6);
      } finally {
        form.Close();
      }
    }

    [Fact]
    public void BothMapsOfAnObjectWithoutColoursDrawAndTakeAClickAndADoubleClick() {
      // Bare sites have no colours and no Selection attribute; both map types are shown on this
      // same object.
      var site = new Bare.Site { Shape = parcel(3, 9.9).Shape };
      site.Parcels.Add(new Bare.Site { Shape = parcel(1, 9.94).Shape });
      foreach (var (type, attribute, comment) in new[] { ("GeographiesMap", "Parcels", "Shape\n\nParcels\nParcels\nShape"), ("GeographyMap", "Shape", null) }) {
        Start();
        var (form, map) = show(site, type, attribute, comment);
        try {
          mouse(map, "OnMouseDown", 40);
          mouse(map, "OnMouseUp", 40);
          mouse(map, "OnMouseDoubleClick", 40, 2);
        } finally {
          form.Close();
        }
      }
      // The GeographiesMap double-click reaches the child parcel, while the GeographyMap
      // double-click passes null.
      Assert.Equal(new object[] { site.Parcels[0], null }, site.DoubleClicked);
    }
  }
}
