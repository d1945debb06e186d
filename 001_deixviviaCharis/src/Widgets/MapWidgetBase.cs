/*
 * Base for map widgets built on a DevExpress MapControl with a Bing hybrid image layer. Configure
 * reads the names of the object properties the map uses from the model's comment, then builds the
 * control. Map selection is written to the current object, and a double-click on a map item is
 * passed on to it. Viewport changes store the visible corners. When the current object raises
 * Updated, those corners become a rectangle geography that is written to the object's region and
 * center properties, and the object is saved. Re-entry flags keep updates and region writes from
 * nesting.
 */
namespace de.ixvivia.Charis.Widgets;

using System;
using System.Drawing;
using System.Linq;
using System.Reflection;

using DevExpress.Map;
using DevExpress.XtraMap;

using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Interfaces;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Tools;
using Microsoft.SqlServer.Types;
public abstract class MapWidgetBase : Widget
{
    protected int minZoomLevel;
    protected MapControl MapControl = null!;
    protected string? GeographyAttributeName;
    protected string? CurrentRegionAttributeName;
    protected string? LayerAttributeName;
    protected string? LayerObjectsAttributeName;
    protected string? LayerObjectsGeographyAttributeName;
    protected string? CenterAttributeName;
    protected string? CurrentLayerAttributeName;
    /// <summary>
    /// Set when an update starts and cleared when the background update finishes; while it is set,
    /// viewport changes are ignored.
    /// </summary>
    protected bool Loading = true;

    /// <summary>
    /// True only while an Updated event from the current object is being handled; it is what lets
    /// updateMap write the region back.
    /// </summary>
    protected bool ObjectUpdated;
    /// <summary>
    /// Keeps UpdateAsync(state) from running twice at once.
    /// </summary>
    private bool updating;

    /// <summary>
    /// Well-known text of the last region written to the object.
    /// </summary>
    protected string? RecentRegion;
    /// <summary>
    /// Last visible corners reported by the image layer; both stay null until the first viewport
    /// change after loading.
    /// </summary>
    private CoordPoint? topLeft;
    private CoordPoint? bottomRight;
    private bool handlingCurrentRegionChanged;

    // Constructor
    // -----------

    protected MapWidgetBase()
    {
    }

    public override void Configure(object model, bool preview)
    {
        base.Configure(model, preview);
        // Line order is fixed: geography, current region, layer, layer objects, layer objects
        // geography, center, current layer. Missing trailing lines leave those names null; lines
        // may end in "\n" or "\r\n".
        var attributeNames = Model?.Comment?.Trim().Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
        if (attributeNames != null)
        {
            if (attributeNames.Length > 0)
            {
                GeographyAttributeName = attributeNames[0];
            }

            if (attributeNames.Length > 1)
            {
                CurrentRegionAttributeName = attributeNames[1];
            }

            if (attributeNames.Length > 2)
            {
                LayerAttributeName = attributeNames[2];
            }

            if (attributeNames.Length > 3)
            {
                LayerObjectsAttributeName = attributeNames[3];
            }

            if (attributeNames.Length > 4)
            {
                LayerObjectsGeographyAttributeName = attributeNames[4];
            }

            if (attributeNames.Length > 5)
            {
                CenterAttributeName = attributeNames[5];
            }
            if (attributeNames.Length > 6)
            {
                CurrentLayerAttributeName = attributeNames[6];
            }
        }

        // The control is built only after the names are read, because createMapControl needs
        // CenterAttributeName.
        MapControl = createMapControl();
        MapControl.AssignMapLayer(createMapLayer());
        MapControl.SelectionChanged += mapControlOnSelectionChanged;
        MapControl.MapItemDoubleClick += mapControlMapItemDoubleClick;
        
        ValueControl = MapControl;
        MinWidth = Width;
        MinHeight = Height;
    }

    /// <summary>
    /// Moves the Updated subscription from the old object to the new one, so only the current
    /// object's changes reach the map.
    /// </summary>
    public override void CurrentObjectUpdating(object? newObject)
    {
        if (CurrentObject is IMapObject currentMapObject)
        {
            currentMapObject.Updated -= mapObjectUpdated;
        }

        base.CurrentObjectUpdating(newObject);

        if (newObject is IMapObject newMapObject)
        {
            newMapObject.Updated += mapObjectUpdated;
        }
    }

    private void mapObjectUpdated(object? sender, EventArgs e)
    {
        // The flag marks this refresh as caused by the object, and finally resets it even if
        // updateMap throws.
        ObjectUpdated = true;
        try
        {
            updateMap();
        }
        finally
        {
            ObjectUpdated = false;
        }
    }

    private void mapControlOnSelectionChanged(object sender, MapSelectionChangedEventArgs e)
    {
        if (CurrentObject is not Objects.Abstract.Object currentObject)
        {
            return;
        }

        // Each selected MapPath gives its "Object" attribute; other items and non-object values
        // turn into null IDs before the IDs are joined.
        var selectedIdsString = e.Selection.Select(x =>
        {
            if (x is not MapPath mapPath)
            {
                return null;
            }

            return mapPath.Attributes.FirstOrDefault(a => object.Equals(a.Name, "Object"))?.Value;
        }).ToList().Select(x => x is Objects.Abstract.Object o ? o.Id?.ToString() : null).ToList().ToCommaSeparatedString();

        Serilog.Log.Debug($"{MethodBase.GetCurrentMethod().Fullname()}: {selectedIdsString}");

        // The joined IDs go to the property named on the seventh comment line.
        currentObject.SetProperty(CurrentLayerAttributeName, selectedIdsString);
    }

    private void mapControlMapItemDoubleClick(object sender, MapItemClickEventArgs e)
    {
        var mapItemAttribute = e.Item?.Attributes.FirstOrDefault(x => object.Equals(x.Name, "Object"));

        var itemObject = mapItemAttribute?.Value;

        Serilog.Log.Debug($"{MethodBase.GetCurrentMethod().Fullname()}: {itemObject}");

        if (CurrentObject is not Objects.Abstract.Object currentObject)
        {
            return;
        }

        // The object's MapItemDoubleClick method is called by name with the item's "Object" value,
        // which may be null. The map is then refreshed without writing the region, because
        // ObjectUpdated is false here.
        currentObject.InvokeVoidMethod("MapItemDoubleClick", itemObject);

        updateMap();
    }

    private void updateMap()
    {
        // The region is written back only for refreshes triggered by the object's Updated event;
        // every call still redraws through UpdateSync.
        if (ObjectUpdated)
        {
            handleCurrentRegionChanged();
        }

        UpdateSync();
    }

    protected override void AssignValueFromObject()
    {
        Serilog.Log.Debug(MethodBase.GetCurrentMethod().Fullname() ?? "");

        base.AssignValueFromObject();
        updateMap();
    }

    public override void UpdateAsync()
    {
        base.UpdateAsync();
        // Set after base starts the update, so viewport changes made while data loads are not
        // recorded as the visible region.
        Loading = true;
    }

    protected override void UpdateAsync(object? state)
    {
        // A call made while an update is running returns at once; Loading is cleared only when
        // base completes without throwing.
        if (updating)
        {
            return;
        }

        updating = true;
        try
        {
            base.UpdateAsync(state);
            Loading = false;
        }
        finally
        {
            updating = false;
        }
    }

    private MapControl createMapControl()
    {
        // A fixed center and zoom 12 form the start view; a geography stored under the center
        // property, if present, replaces the center.
        var mapControl = new MapControl
        {
            NavigationPanelOptions =
            {
                ShowMilesScale = false,
            },
            CenterPoint = new GeoPoint(48.40957073672722, 9.931206515407954)
        };

        if (!string.IsNullOrEmpty(CenterAttributeName))
        {
            if (CurrentObject.GetProperty(CenterAttributeName) is SqlGeography centerGeography)
            {
                mapControl.CenterMap(centerGeography);
            }
        }

        mapControl.ZoomLevel = 12.0;

        return mapControl;
    }

    private ImageLayer createMapLayer()
    {
        var bingMapDataProvider = createBingMapDataProvider();

        var imageLayer = new ImageLayer { DataProvider = bingMapDataProvider };

        // Viewport changes on this layer feed topLeft and bottomRight.
        imageLayer.ViewportChanged += mapLayerOnViewportChanged;

        return imageLayer;
    }

    private void mapLayerOnViewportChanged(object sender, ViewportChangedEventArgs e)
    {
        Serilog.Log.Verbose(MethodBase.GetCurrentMethod().Fullname() ?? "");

        if (Loading)
        {
            return;
        }

        // Both corners must be present; a change with either one missing keeps the previous pair.
        if (e.TopLeft == null)
        {
            return;
        }

        if (e.BottomRight == null)
        {
            return;
        }

        topLeft = e.TopLeft;
        bottomRight = e.BottomRight;
    }

    private void handleCurrentRegionChanged()
    {
        // Returns at once if called during its own run, for example if the property writes or the
        // database update below raise Updated again.
        if (handlingCurrentRegionChanged)
        {
            return;
        }

        handlingCurrentRegionChanged = true;

        try
        {
            if (CurrentObject == null)
            {
                return;
            }

            // Nothing is written until a viewport change has been recorded.
            if (topLeft == null || bottomRight == null)
            {
                return;
            }

            var latitude1 = topLeft.GetY();
            var longitude1 = topLeft.GetX();

            var latitude2 = bottomRight.GetY();
            var longitude2 = bottomRight.GetX();

            // The ring runs bottom-left, bottom-right, top-right, top-left and back, in
            // longitude-latitude order. For example, top-left (9.9, 48.5) and bottom-right (10.0,
            // 48.3) give "polygon((9.9 48.3, 10 48.3, 10 48.5, 9.9 48.5, 9.9 48.3))".
            var region =
                "polygon((" +
                asString(longitude1) + " " + asString(latitude2) + ", " +
                asString(longitude2) + " " + asString(latitude2) + ", " +
                asString(longitude2) + " " + asString(latitude1) + ", " +
                asString(longitude1) + " " + asString(latitude1) + ", " +
                asString(longitude1) + " " + asString(latitude2) + "))";

            Serilog.Log.Debug(MethodBase.GetCurrentMethod().Fullname() + ", region updated");

            var currentRegion = SqlGeography.Parse(region);

            // NOTE: Important
            currentRegion = currentRegion.MakeValid();

            if (!string.IsNullOrEmpty(CurrentRegionAttributeName))
            {
                CurrentObject.SetProperty(CurrentRegionAttributeName, currentRegion);
            }

            if (!string.IsNullOrEmpty(CenterAttributeName))
            {
                // The center is the envelope center of the region just built, so it follows the
                // visible rectangle.
                var center = currentRegion.EnvelopeCenter();
                CurrentObject.SetProperty(CenterAttributeName, center);
            }

            (CurrentObject as Objects.Abstract.Object)?.UpdateObjectInDatabase();
            // Recorded only after the properties are written and, for Objects.Abstract.Object
            // instances, after the object is saved.
            RecentRegion = region;
        }
        finally
        {
            handlingCurrentRegionChanged = false;
        }
    }

    /// <summary>
    /// Invariant culture keeps a decimal point, so 9.93 stays "9.93" rather than becoming "9,93"
    /// under a German culture.
    /// </summary>
    private static string asString(double value)
    {
        return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    private static MapImageDataProviderBase createBingMapDataProvider()
    {
        // Hybrid imagery over HTTPS, with German culture names and no top layer.
        var bingMapDataProvider = new BingMapDataProvider
        {
            TileSource = null,
            Kind = BingMapKind.Hybrid,
            TopLayer = BingMapTopLayer.None,
            BingKey = "YOUR_BING_MAPS_KEY",
            CultureName = "de_DE",
            ConnectionProtocol = ConnectionProtocol.HTTPS
        };

        return bingMapDataProvider;
    }

    /// <summary>
    /// colorSet picks a color pair: 0 green, 1 red, 2 blue, 3 pink and any other number orange;
    /// null keeps dark gray and black.
    /// </summary>
    protected static VectorItemsLayer CreateVectorItemsLayer(IMapDataAdapter storage, int zoomLevel, string? toolTipPattern = null, int? colorSet = null)
    {
        var itemColor = Color.DarkGray;
        var selectedItemColor = Color.Black;

        if (colorSet != null)
        {
            switch (colorSet.Value)
            {
                case 0:
                    itemColor = Color.LimeGreen;
                    selectedItemColor = Color.DarkGreen;
                    break;
                case 1:
                    itemColor = Color.Red;
                    selectedItemColor = Color.DarkRed;
                    break;
                case 2:
                    itemColor = Color.DeepSkyBlue;
                    selectedItemColor = Color.Blue;
                    break;
                case 3:
                    itemColor = Color.HotPink;
                    selectedItemColor = Color.MediumVioletRed;
                    break;
                default:
                    itemColor = Color.Orange;
                    selectedItemColor = Color.Chocolate;

                    break;
            }
        }

        // The fill gets alpha 40 of the item color, the highlight alpha 80 of it, and the
        // selection alpha 80 of the darker color. For example, colorSet 1 gives Red at 40, Red at
        // 80 and DarkRed at 80.
        var mapFillColor = Color.FromArgb(40, itemColor);
        var highlightedItemColor = Color.FromArgb(80, itemColor);
        var selectedFillColor = Color.FromArgb(80, selectedItemColor);

        return CreateVectorItemsLayer(storage, zoomLevel, mapFillColor, highlightedItemColor, selectedFillColor, toolTipPattern);
    }

    /// <summary>
    /// The layer is hidden below zoomLevel, and outlines are always black whatever the fill colors.
    /// </summary>
    protected static VectorItemsLayer CreateVectorItemsLayer(IMapDataAdapter storage, int zoomLevel, Color itemColor, Color highlightedItemColor, Color selectedItemColor, string? toolTipPattern = null)
    {
        var vectorItemsLayer = new VectorItemsLayer { Data = storage };

        vectorItemsLayer.ItemStyle.Fill = itemColor;
        vectorItemsLayer.ItemStyle.Stroke = Color.Black;
        vectorItemsLayer.HighlightedItemStyle.Fill = highlightedItemColor;
        vectorItemsLayer.SelectedItemStyle.Fill = selectedItemColor;

        vectorItemsLayer.MinZoomLevel = zoomLevel;
        vectorItemsLayer.ToolTipPattern = toolTipPattern;

        return vectorItemsLayer;
    }
}
