/*
 * Shows one or more geographies on the map in a single object layer, plus optional extra layers
 * read from the current object. ApplyNewValue accepts either a list of SqlGeography or a list of
 * objects, and remembers it in exactly one of the two list fields. It builds a storage of
 * WKT-based items from that list and swaps it in with AssignObjectLayer. After that it centers the
 * map and appends the extra layers. IsSameValue compares incoming values against whichever list
 * field is set, so the two fields must be kept mutually exclusive.
 */
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Objects.Attributes;
using de.ixvivia.Charis.Objects.Objects;
using de.ixvivia.Charis.Tools;
using DevExpress.XtraEditors.Filtering;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraMap;
using Microsoft.SqlServer.Types;
using Serilog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;

namespace de.ixvivia.Charis.Widgets
{
    /// <summary>
    /// WidgetBase - Geography Property Of An Object
    /// </summary>
    public class GeographiesMapWidget : MapWidgetBase
    {
        /// <summary>
        /// Set only when the last value was a list of SqlGeography; otherwise null.
        /// </summary>
        protected IList<SqlGeography> geographyList;

        /// <summary>
        /// Hides the base member of the same name, so code in the base class that reads objectList
        /// still sees the base field, not this one.
        /// </summary>
        protected new IList objectList;

        protected override void ApplyNewValue(object newValue)
        {
            Log.Verbose(MethodBase.GetCurrentMethod().Fullname());

            // Returning here also leaves Loading unchanged.
            if (MapControl == null) { return; }

            // The geography-list check must come first, because a List<SqlGeography> is also a
            // non-generic IList and would otherwise be handled as an object list whose elements
            // get read for GeographyAttributeName.
            geographyList = newValue as IList<SqlGeography>;

            if (geographyList != null)
            {
                objectList = null;
                updateFromGeographyList();
            }
            else
            {
                objectList = newValue as IList;

                if (objectList != null)
                {
                    geographyList = null;
                    updateFromObjectList();
                }
                else
                {
                    // Any other value clears both lists, so IsSameValue then compares against null
                    // and reports a change.
                    geographyList = null;
                    objectList = null;
                }
            }

            if (!string.IsNullOrEmpty(CenterAttributeName))
            {
                // The center comes from a property of CurrentObject named by CenterAttributeName;
                // a value that is not a SqlGeography leaves the map where it is.
                SqlGeography center = Reflection.GetProperty(CurrentObject, CenterAttributeName) as SqlGeography;

                if (center != null) { MapControl.CenterMap(center); }
            }

            // The palette index only advances for layers that fall back to the palette, so it
            // cycles 0 to 4 across those layers alone.
            int colorSet = 0; // palette

            if (!string.IsNullOrEmpty(LayerAttributeName))
            {
                // These layers are appended after the object layer. The next AssignObjectLayer
                // trims the map back to its first layer, so layers from an earlier value are
                // removed before new ones are added.
                IList layerObjects = (CurrentObject == null ? null : Reflection.GetProperty(CurrentObject, LayerAttributeName)) as IList;

                if (layerObjects != null)
                {
                    foreach (object layerObject in layerObjects)
                    {
                        Color? itemColor = (layerObject == null ? null : Reflection.GetProperty(layerObject, "ItemColor")) as Color?;
                        Color? highlightedColor = (layerObject == null ? null : Reflection.GetProperty(layerObject, "HighlightedColor")) as Color?;
                        Color? selectedColor = (layerObject == null ? null : Reflection.GetProperty(layerObject, "SelectedColor")) as Color?;

                        // All three colors must be present to use them; if any one is missing, the
                        // layer falls back to the palette. For example, the sixth such layer gets
                        // 5 % 5 = 0, the same set as the first.
                        if (!itemColor.HasValue || !highlightedColor.HasValue || !selectedColor.HasValue)
                        {
                            addLayer(layerObject, colorSet++ % 5);
                        }
                        else
                        {
                            addLayer(layerObject, (Color)itemColor, (Color)highlightedColor, (Color)selectedColor);
                        }
                    }
                }
            }

            Loading = false;
        }

        protected override bool IsSameValue(object newValue)
        {
            Log.Verbose(MethodBase.GetCurrentMethod().Fullname());

            // When the bound object reports an update, the value always counts as changed, so the
            // map is rebuilt.
            if (ObjectUpdated) { return false; }

            if (objectList != null)
            {
                bool same = isSameList(objectList, newValue);

                Log.Debug($"{MethodBase.GetCurrentMethod().Fullname()}, objectList: {same}");

                return same;
            }
            else
            {
                bool same = isSameList(geographyList, newValue);

                Log.Debug($"{MethodBase.GetCurrentMethod().Fullname()}, geographyList: {same}");

                return same;
            }
        }

        /// <summary>
        /// Returns true for two non-generic lists with equal counts whose items match by
        /// object.Equals at each index. It also returns true, without comparing any items, when the
        /// counts differ by at most 2% of their sum. Anything that is not an IList, or any
        /// exception during comparison, yields false.
        /// </summary>
        private static bool isSameList(object obj1, object obj2)
        {
            try
            {
                IList list = obj1 as IList;

                if (list == null) { return false; }

                IList secondList = obj2 as IList;

                if (secondList == null) { return false; }

                if (list.Count != secondList.Count)
                {
                    // tolerant of 2% difference

                    if (list.Count == 0 && secondList.Count == 0) { return true; }

                    // Example: counts 100 and 103 give 3 / 203 ≈ 0.0148, which counts as the same.
                    // Counts 100 and 105 give 5 / 205 ≈ 0.0244, which counts as different.
                    return Math.Abs((decimal)(list.Count - secondList.Count) / (decimal)(list.Count + secondList.Count)) <= 0.02m;
                }

                return !list.Cast<object>().Where((t, i) => !object.Equals(t, secondList[i])).Any();
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Used when the layer object supplies all three colors. Its LayerObjectsAttributeName
        /// property may hold a list of objects or a single SqlGeography; any other value still adds
        /// a layer, but with an empty storage.
        /// </summary>
        private void addLayer(object layerObject, Color itemColor, Color highlightedColor, Color selectedColor)
        {
            SqlGeometryItemStorage storage = new SqlGeometryItemStorage();

            object layer = Reflection.GetProperty(layerObject, LayerObjectsAttributeName);

            if (layer is IList layerObjectList)
            {
                populateStorageFromObjectList(storage, layerObjectList, LayerObjectsGeographyAttributeName);
            }
            else if (layer is SqlGeography layerObjectGeography)
            {
                // A single geography is tagged with the layer object itself, so its AsString and
                // Object attributes describe the layer object.
                populateStorageFromObjectList(storage, layerObject, layerObjectGeography, LayerObjectsGeographyAttributeName);
            }

            VectorItemsLayer vectorItemsLayer = CreateVectorItemsLayer(storage, minZoomLevel, itemColor, highlightedColor, selectedColor, "{AsString}");

            MapControl.Layers.Add(vectorItemsLayer);
        }

        /// <summary>
        /// Palette variant: unlike the colored overload, it adds no layer at all unless the
        /// property holds a list.
        /// </summary>
        private void addLayer(object layerObject, int colorSet)
        {
            SqlGeometryItemStorage storage = new SqlGeometryItemStorage();

            IList layerObjectList = Reflection.GetProperty(layerObject, LayerObjectsAttributeName) as IList;

            if (layerObjectList == null) { return; }

            populateStorageFromObjectList(storage, layerObjectList, LayerObjectsGeographyAttributeName);

            // "{AsString}" uses the same name as the AsString attribute that the populate methods
            // attach to each item.
            VectorItemsLayer vectorItemsLayer = CreateVectorItemsLayer(storage, minZoomLevel, "{AsString}", colorSet);

            MapControl.Layers.Add(vectorItemsLayer);
        }

        private void updateFromGeographyList()
        {
            SqlGeometryItemStorage storage = new SqlGeometryItemStorage();

            // Items built from bare geographies carry no attributes, so the layer is created with
            // a null pattern.
            populateStorageFromGeographyList(storage, geographyList);

            VectorItemsLayer layer = CreateVectorItemsLayer(storage, minZoomLevel, null, null);

            MapControl.AssignObjectLayer(layer);
        }

        private void updateFromObjectList()
        {
            SqlGeometryItemStorage storage = new SqlGeometryItemStorage();

            // add geographies to layer
            populateStorageFromObjectList(storage, objectList, GeographyAttributeName);

            // create layer
            Color? itemColor = (CurrentObject == null ? null : Reflection.GetProperty(CurrentObject, "ItemColor")) as Color?;
            Color? highlightedColor = (CurrentObject == null ? null : Reflection.GetProperty(CurrentObject, "HighlightedColor")) as Color?;
            Color? selectedColor = (CurrentObject == null ? null : Reflection.GetProperty(CurrentObject, "SelectedColor")) as Color?;

            VectorItemsLayer layer = itemColor == null || highlightedColor == null || selectedColor == null

                ? CreateVectorItemsLayer(storage, minZoomLevel, "{AsString}", null)

                : CreateVectorItemsLayer(storage, minZoomLevel, (Color)itemColor, (Color)highlightedColor, (Color)selectedColor, "{AsString}");

            MapControl.AssignObjectLayer(layer);
        }

        private static void populateStorageFromGeographyList(SqlGeometryItemStorage storage, IEnumerable<SqlGeography> geographyList)
        {
            foreach (SqlGeography geography in geographyList)
            {
                // Null entries are skipped, and so are geographies whose WKT yields no item.
                if (geography == null) { continue; }

                SqlGeometryItem item = SqlGeometryItem.FromWkt(geography.ToString(), 0);

                if (item == null) { continue; }

                storage.Items.Add(item);
            }
        }

        private static void populateStorageFromObjectList(SqlGeometryItemStorage storage, object obj, SqlGeography geography, string geographyAttributeName)
        {
            SqlGeometryItem item = SqlGeometryItem.FromWkt(geography.ToString(), 0);

            if (item == null) { return; }

            // AsString holds the object's ToString text; Object holds the object itself, so each
            // map item can be traced back to its source.
            item.Attributes.Add(new MapItemAttribute { Name = "AsString", Type = typeof(string), Value = obj.ToString() });
            item.Attributes.Add(new MapItemAttribute { Name = "Object", Type = obj.GetType(), Value = obj });

            storage.Items.Add(item);
        }

        private static void populateStorageFromObjectList(SqlGeometryItemStorage storage, IEnumerable objectList, string geographyAttributeName)
        {
            // A blank attribute name produces an empty storage rather than reading a property with
            // no name.
            if (string.IsNullOrWhiteSpace(geographyAttributeName)) { return; }

            int counter = 0;

            foreach (var obj in objectList)
            {
                counter++;

                object geographyObject = Reflection.GetProperty(obj, geographyAttributeName);

                SqlGeography geography = geographyObject as SqlGeography;

                // Objects whose property is not a SqlGeography are left out of the map.
                if (geography == null) continue;

                SqlGeometryItem item = SqlGeometryItem.FromWkt(geography.ToString(), 0);

                if (item == null) { continue; }

                item.Attributes.Add(new MapItemAttribute { Name = "AsString", Type = typeof(string), Value = obj.ToString() });
                item.Attributes.Add(new MapItemAttribute { Name = "Object", Type = obj.GetType(), Value = obj });

                storage.Items.Add(item);
            }
        }
    }
}
