// Stand-in for MapControl.ITileImageLoader: loads the images of a set of tiles from a tile source.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MapControl
{
    public interface ITileImageLoader
    {
        Task LoadTilesAsync(IEnumerable<Tile> tiles, TileSource tileSource, string cacheName, IProgress<double> progress);
    }
}
