// Stand-in for the DevExpress XtraMap types that de.ixvivia.Charis uses: a map control drawing
// vector layers (WKT read by NetTopologySuite) in Web Mercator, with pan, zoom, selection and
// double-click. The Bing tile service is not reached: the image layer draws a plain background.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Map;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Point = System.Drawing.Point;

namespace DevExpress.Map {
  public abstract class CoordPoint {
    public abstract double GetX();
    public abstract double GetY();
  }
}

namespace DevExpress.XtraMap {
  public enum BingMapKind { Area, Road, Hybrid }
  public enum BingMapTopLayer { None, Labels }
  public enum ConnectionProtocol { HTTP, HTTPS }

  public class GeoPoint : CoordPoint {
    public GeoPoint(double latitude, double longitude) {
      Latitude = latitude;
      Longitude = longitude;
    }

    public double Latitude { get; }
    public double Longitude { get; }
    public override double GetX() => Longitude;
    public override double GetY() => Latitude;
  }

  public class MapImageDataProviderBase { }

  /// <summary>Settings of the Bing tile service; no tiles are fetched here.</summary>
  public class BingMapDataProvider : MapImageDataProviderBase {
    public string BingKey { get; set; }
    public ConnectionProtocol ConnectionProtocol { get; set; }
    public string CultureName { get; set; }
    public BingMapKind Kind { get; set; }
    public object TileSource { get; set; }
    public BingMapTopLayer TopLayer { get; set; }
  }

  public interface IMapDataAdapter {
    IEnumerable<MapItem> Items();
  }

  public class MapItemAttribute {
    public string Name { get; set; }
    public Type Type { get; set; }
    public object Value { get; set; }
  }

  public class MapItemAttributeCollection : List<MapItemAttribute> { }

  public class MapItem {
    public MapItemAttributeCollection Attributes { get; } = new MapItemAttributeCollection();
  }

  /// <summary>A shape on the map, made from one stored geometry item.</summary>
  public class MapPath : MapItem {
    internal Geometry Geometry { get; set; }
  }

  public class MapItemStyle {
    public Color Fill { get; set; }
    public Color Stroke { get; set; }
  }

  public class SqlGeometryItem {
    internal Geometry Geometry { get; private set; }
    public MapItemAttributeCollection Attributes { get; } = new MapItemAttributeCollection();

    public static SqlGeometryItem FromWkt(string wkt, int srid) {
      var geometry = new WKTReader().Read(wkt);
      geometry.SRID = srid;
      return new SqlGeometryItem { Geometry = geometry };
    }
  }

  public class SqlGeometryItemStorage : IMapDataAdapter {
    public List<SqlGeometryItem> Items { get; } = new List<SqlGeometryItem>();

    IEnumerable<MapItem> IMapDataAdapter.Items() => Items.Select(item => {
      var path = new MapPath { Geometry = item.Geometry };
      path.Attributes.AddRange(item.Attributes);
      return path;
    });
  }

  public class LayerBase : Component {
    internal MapControl Map { get; set; }
  }

  public class MapLayerBase : LayerBase { }

  public class ViewportChangedEventArgs : EventArgs {
    public ViewportChangedEventArgs(CoordPoint topLeft, CoordPoint bottomRight) {
      TopLeft = topLeft;
      BottomRight = bottomRight;
    }

    public CoordPoint TopLeft { get; }
    public CoordPoint BottomRight { get; }
  }

  public delegate void ViewportChangedEventHandler(object sender, ViewportChangedEventArgs e);

  public class ImageLayer : MapLayerBase {
    public MapImageDataProviderBase DataProvider { get; set; }
    public event ViewportChangedEventHandler ViewportChanged;
    internal void RaiseViewportChanged(ViewportChangedEventArgs e) => ViewportChanged?.Invoke(this, e);
  }

  public class VectorItemsLayer : MapLayerBase {
    List<MapItem> items;
    IMapDataAdapter data;
    public MapItemStyle ItemStyle { get; } = new MapItemStyle();
    public MapItemStyle HighlightedItemStyle { get; } = new MapItemStyle();
    public MapItemStyle SelectedItemStyle { get; } = new MapItemStyle();
    public double MinZoomLevel { get; set; }
    /// <summary>
    /// Only plain {Name} placeholders are replaced here. A placeholder that carries a format, such
    /// as {Name:0.00}, stays in the text as written, whereas DevExpress formats the value.
    /// </summary>
    public string ToolTipPattern { get; set; }
    public IMapDataAdapter Data { get => data; set { data = value; items = null; } }
    internal List<MapItem> Items => items ??= data?.Items().ToList() ?? new List<MapItem>();

    /// <summary>The tool tip pattern with each {Name} replaced by the item's attribute of that name.</summary>
    internal string ToolTipFor(MapItem item) => string.IsNullOrEmpty(ToolTipPattern) ? null :
      item.Attributes.Aggregate(ToolTipPattern, (text, a) => text.Replace("{" + a.Name + "}", a.Value?.ToString() ?? ""));
  }

  public class LayerCollection : CollectionBase {
    readonly MapControl map;
    internal LayerCollection(MapControl map) { this.map = map; }
    public LayerBase this[int index] => (LayerBase)List[index];
    public int Add(LayerBase layer) => List.Add(layer);

    protected override void OnInsertComplete(int index, object value) {
      ((LayerBase)value).Map = map;
      map.Invalidate();
    }

    protected override void OnRemoveComplete(int index, object value) => map.Invalidate();
  }

  public class NavigationPanelOptions {
    /// <summary>
    /// This stub draws no navigation panel, so this setting changes nothing, unlike the DevExpress
    /// map, which shows a scale in its navigation panel.
    /// </summary>
    public bool ShowMilesScale { get; set; } = true;
  }

  public class MapSelectionChangedEventArgs : EventArgs {
    public MapSelectionChangedEventArgs(IList<object> selection) { Selection = selection; }
    public IList<object> Selection { get; }
  }

  public delegate void MapSelectionChangedEventHandler(object sender, MapSelectionChangedEventArgs e);

  public class MapItemClickEventArgs : EventArgs {
    public MapItemClickEventArgs(MapItem item) { Item = item; }
    public MapItem Item { get; }
  }

  public delegate void MapItemClickEventHandler(object sender, MapItemClickEventArgs e);

  /// <summary>Draws its vector layers around CenterPoint at ZoomLevel; drag pans, the wheel zooms, a click selects.</summary>
  public class MapControl : Control {
    const double TileSize = 256;
    GeoPoint center = new GeoPoint(0, 0);
    double zoomLevel = 1;
    Point? dragStart;
    bool dragged;
    readonly List<MapItem> selection = new List<MapItem>();
    MapItem hovered;
    readonly ToolTip toolTip = new ToolTip();

    public MapControl() {
      Layers = new LayerCollection(this);
      SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
      BackColor = Color.FromArgb(170, 211, 223);
    }

    protected override Size DefaultSize => new Size(400, 300);
    public LayerCollection Layers { get; }
    public NavigationPanelOptions NavigationPanelOptions { get; } = new NavigationPanelOptions();
    public event MapSelectionChangedEventHandler SelectionChanged;
    public event MapItemClickEventHandler MapItemDoubleClick;

    public CoordPoint CenterPoint {
      get => center;
      set {
        center = value as GeoPoint ?? new GeoPoint(value.GetY(), value.GetX());
        ViewChanged();
      }
    }

    public double ZoomLevel {
      get => zoomLevel;
      set {
        zoomLevel = Math.Max(1, Math.Min(20, value));
        ViewChanged();
      }
    }

    double Scale => TileSize * Math.Pow(2, zoomLevel);

    PointF World(double latitude, double longitude) {
      var lat = Math.Max(-85.05112878, Math.Min(85.05112878, latitude)) * Math.PI / 180;
      var x = (longitude + 180) / 360 * Scale;
      var y = (1 - Math.Log(Math.Tan(lat) + 1 / Math.Cos(lat)) / Math.PI) / 2 * Scale;
      return new PointF((float)x, (float)y);
    }

    GeoPoint Geo(double x, double y) {
      var longitude = x / Scale * 360 - 180;
      var n = Math.PI - 2 * Math.PI * y / Scale;
      var latitude = 180 / Math.PI * Math.Atan(Math.Sinh(n));
      return new GeoPoint(latitude, longitude);
    }

    PointF Screen(Coordinate c) {
      var world = World(c.Y, c.X);
      var middle = World(center.Latitude, center.Longitude);
      return new PointF(world.X - middle.X + Width / 2f, world.Y - middle.Y + Height / 2f);
    }

    GeoPoint GeoAt(Point p) {
      var middle = World(center.Latitude, center.Longitude);
      return Geo(middle.X + p.X - Width / 2.0, middle.Y + p.Y - Height / 2.0);
    }

    void ViewChanged() {
      Invalidate();
      var e = new ViewportChangedEventArgs(GeoAt(Point.Empty), GeoAt(new Point(Width, Height)));
      foreach (var layer in Layers.OfType<ImageLayer>().ToList())
        layer.RaiseViewportChanged(e);
    }

    protected override void OnResize(EventArgs e) {
      base.OnResize(e);
      ViewChanged();
    }

    IEnumerable<(VectorItemsLayer layer, MapItem item)> ShownItems() =>
      Layers.OfType<VectorItemsLayer>().Where(l => zoomLevel >= l.MinZoomLevel).SelectMany(l => l.Items.Select(i => (l, i)));

    GraphicsPath PathOf(MapItem item) {
      var path = new GraphicsPath();
      if (!(item is MapPath mapPath) || mapPath.Geometry == null)
        return path;
      for (var i = 0; i < mapPath.Geometry.NumGeometries; i++) {
        var part = mapPath.Geometry.GetGeometryN(i);
        if (part is Polygon polygon) {
          foreach (var ring in new[] { polygon.ExteriorRing }.Concat(polygon.InteriorRings))
            if (ring.NumPoints > 1)
              path.AddPolygon(ring.Coordinates.Select(Screen).ToArray());
        } else if (part is LineString line && line.NumPoints > 1)
          path.AddLines(line.Coordinates.Select(Screen).ToArray());
        else if (part is NetTopologySuite.Geometries.Point point) {
          var p = Screen(point.Coordinate);
          path.AddEllipse(p.X - 5, p.Y - 5, 10, 10);
        }
      }
      return path;
    }

    MapItem ItemAt(Point location) => ShownItems().Reverse().Select(x => x.item).FirstOrDefault(item => {
      using var path = PathOf(item);
      return path.IsVisible(location);
    });

    protected override void OnPaint(PaintEventArgs e) {
      base.OnPaint(e);
      e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
      foreach (var (layer, item) in ShownItems()) {
        using var path = PathOf(item);
        // Selected and hovered items take only Fill from SelectedItemStyle and
        // HighlightedItemStyle here, and the outline always comes from ItemStyle.Stroke.
        // DevExpress applies the Stroke of those styles as well.
        var fill = selection.Contains(item) ? layer.SelectedItemStyle.Fill : item == hovered ? layer.HighlightedItemStyle.Fill : layer.ItemStyle.Fill;
        using (var brush = new SolidBrush(fill.IsEmpty ? Color.FromArgb(40, Color.DarkGray) : fill))
          e.Graphics.FillPath(brush, path);
        using (var pen = new Pen(layer.ItemStyle.Stroke.IsEmpty ? Color.Black : layer.ItemStyle.Stroke))
          e.Graphics.DrawPath(pen, path);
      }
    }

    protected override void OnMouseDown(MouseEventArgs e) {
      base.OnMouseDown(e);
      Focus();
      if (e.Button == MouseButtons.Left) {
        dragStart = e.Location;
        dragged = false;
      }
    }

    protected override void OnMouseMove(MouseEventArgs e) {
      base.OnMouseMove(e);
      if (dragStart is Point start && e.Button == MouseButtons.Left) {
        if (Math.Abs(e.X - start.X) + Math.Abs(e.Y - start.Y) > 2) {
          dragged = true;
          center = GeoAt(new Point(Width / 2 - (e.X - start.X), Height / 2 - (e.Y - start.Y)));
          dragStart = e.Location;
          ViewChanged();
        }
        return;
      }
      var item = ItemAt(e.Location);
      if (item == hovered)
        return;
      hovered = item;
      var layer = ShownItems().FirstOrDefault(x => x.item == item).layer;
      toolTip.SetToolTip(this, item == null ? null : layer?.ToolTipFor(item));
      Invalidate();
    }

    protected override void OnMouseUp(MouseEventArgs e) {
      base.OnMouseUp(e);
      var wasDrag = dragged;
      dragStart = null;
      dragged = false;
      if (wasDrag || e.Button != MouseButtons.Left)
        return;
      var item = ItemAt(e.Location);
      if ((ModifierKeys & Keys.Control) == 0)
        selection.Clear();
      if (item != null && !selection.Remove(item))
        selection.Add(item);
      Invalidate();
      SelectionChanged?.Invoke(this, new MapSelectionChangedEventArgs(selection.Cast<object>().ToList()));
    }

    protected override void OnMouseDoubleClick(MouseEventArgs e) {
      base.OnMouseDoubleClick(e);
      var item = ItemAt(e.Location);
      if (item != null)
        MapItemDoubleClick?.Invoke(this, new MapItemClickEventArgs(item));
    }

    protected override void OnMouseWheel(MouseEventArgs e) {
      base.OnMouseWheel(e);
      var before = GeoAt(e.Location);
      zoomLevel = Math.Max(1, Math.Min(20, zoomLevel + Math.Sign(e.Delta)));
      var after = GeoAt(e.Location);
      center = new GeoPoint(center.Latitude + before.Latitude - after.Latitude, center.Longitude + before.Longitude - after.Longitude);
      ViewChanged();
    }

    protected override void Dispose(bool disposing) {
      if (disposing)
        toolTip.Dispose();
      base.Dispose(disposing);
    }
  }
}
