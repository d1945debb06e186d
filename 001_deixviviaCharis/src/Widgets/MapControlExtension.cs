/*
 * Map helpers used by the map widgets: centering on a geography or a latitude/longitude pair, and
 * replacing layers. AssignMapLayer clears every layer, while AssignObjectLayer keeps the first
 * layer and replaces everything after it. Both swallow exceptions, so a failure can leave the
 * layer list partly trimmed.
 */
using DevExpress.XtraMap;
using Microsoft.SqlServer.Types;
using System;

namespace de.ixvivia.Charis.Widgets
{
    public static class MapControlExtension
    {
        public static void CenterMap(this MapControl map, SqlGeography geography)
        {
            // Centers on the geography's envelope center. A null geography or a null center leaves
            // the map where it is.
            SqlGeography center = geography?.EnvelopeCenter();

            if (center == null) { return; }

            map.CenterPoint = new GeoPoint((double)center.Lat, (double)center.Long);
        }

        public static void CenterMap(this MapControl map, decimal latitude, decimal longitude)
        {
            map.CenterPoint = new GeoPoint((double)latitude, (double)longitude);
        }

        public static void AssignMapLayer(this MapControl map, LayerBase layer)
        {
            try
            {
                // Layers are removed from the end until the list is empty, and then the new layer
                // becomes the only one.
                while (map.Layers.Count > 0)
                {
                    map.Layers.RemoveAt(map.Layers.Count - 1);
                }

                map.Layers.Add(layer);
            }
            catch (Exception) { }
        }

        public static void AssignObjectLayer(this MapControl map, LayerBase layer)
        {
            try
            {
                // Stops at one layer, so index 0 survives and the new layer is added after it.
                while (map.Layers.Count > 1)
                {
                    map.Layers.RemoveAt(map.Layers.Count - 1);
                }

                map.Layers.Add(layer);
            }
            catch (Exception) { }
        }
    }
}
