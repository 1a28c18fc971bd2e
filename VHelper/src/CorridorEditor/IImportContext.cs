/*
 * What the OSM network import window needs from the editor's map: the network, the download
 * polygon editor, the visible map bounds, whether the map is shown, and zooming to bounds.
 */
using VHelper;

namespace CorridorEditor
{
    internal interface IImportContext
    {
        VISSIMNetwork GetNetwork();

        PolygonDrawer GetPolygonDrawer();

        MapControl.BoundingBox GetViewBounds();

        bool IsMapShown();

        void SetMapShown(bool value);

        void ZoomToBounds(MapControl.BoundingBox bounds);
    }
}
