/*
 * Shows one geography on the map as the object layer and centers the view on it. ApplyNewValue
 * takes either a SqlGeography directly, or an object whose GeographyAttributeName property holds
 * one. In the object case, the geography field is overwritten with that property's value, so both
 * fields end up set.
 */
using de.ixvivia.Charis.Factories;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Objects.Attributes;
using de.ixvivia.Charis.Objects.Objects;
using DevExpress.XtraMap;
using Microsoft.SqlServer.Types;
using Serilog;
using System;
using System.Reflection;

namespace de.ixvivia.Charis.Widgets
{
    /// <summary>
    /// WidgetBase - Geography Property Of An Object
    /// </summary>
    public class GeographyMapWidget : MapWidgetBase
    {
        protected SqlGeography geography;

        protected Objects.Abstract.Object valueObject;

        protected override void ApplyNewValue(object newValue)
        {
            if (MapControl == null) { return; }

            geography = newValue as SqlGeography;
            if (geography != null)
            {
                // The two fields are cleared against each other, so only the matching path's state
                // survives.
                valueObject = null;
                updateFromGeography();
                return;
            }

            valueObject = newValue as Objects.Abstract.Object;
            if (valueObject != null)
            {
                geography = null;
                updateFromObject();
                return;
            }
            
            // Any other value clears both fields and leaves the map's layers unchanged.
            geography = null;
            valueObject = null;
        }

        private void updateFromGeography()
        {
            VectorItemsLayer layer = CreateVectorItemsLayer(createStorage(geography), minZoomLevel, null, null);

            MapControl.AssignObjectLayer(layer);
            MapControl.CenterMap(geography.EnvelopeCenter());
        }

        private void updateFromObject()
        {
            // A blank attribute name, or a property that is not a SqlGeography, gives a null
            // geography and an empty layer.
            geography = string.IsNullOrWhiteSpace(GeographyAttributeName)

                ? null

                : Reflection.GetProperty(valueObject, GeographyAttributeName) as SqlGeography;

            // The "{AsString}" pattern is passed even though createStorage attaches no attributes
            // to the item.
            VectorItemsLayer layer = CreateVectorItemsLayer(createStorage(geography), minZoomLevel, "{AsString}", null);

            MapControl.AssignObjectLayer(layer);

            if (geography != null) { MapControl.CenterMap(geography.EnvelopeCenter()); }
        }

        /// <summary>
        /// Always returns a storage, empty when the geography is null or its WKT yields no item, so
        /// callers can build a layer without checking.
        /// </summary>
        private static SqlGeometryItemStorage createStorage(SqlGeography geography)
        {
            SqlGeometryItemStorage storage = new SqlGeometryItemStorage();

            if (geography == null) { return storage; }

            SqlGeometryItem item = SqlGeometryItem.FromWkt(geography.ToString(), 0);

            if (item == null) { return storage; }

            storage.Items.Add(item);

            return storage;
        }
    }
}
