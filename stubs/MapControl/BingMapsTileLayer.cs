// Stand-in for MapControl.BingMapsTileLayer: a tile layer whose ApiKey, shared by all, says
// whether the Bing layers are offered. The stand-in takes its tiles from the tile server
// setting (see TileSource), not from the outside service.
namespace MapControl
{
    public class BingMapsTileLayer : MapTileLayer
    {
        public BingMapsTileLayer()
        {
            TileSource = new TileSource();
        }

        public static string ApiKey { get; set; }
    }
}
