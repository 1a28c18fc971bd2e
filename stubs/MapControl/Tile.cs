// Stand-in for MapControl.Tile: one map tile of a tile layer and the image it is shown in.
using System.Windows.Controls;
using System.Windows.Media;

namespace MapControl
{
    public class Tile
    {
        public Tile(int zoomLevel, int x, int y, int columnCount)
        {
            ZoomLevel = zoomLevel;
            X = x;
            Y = y;
            Column = ((x % columnCount) + columnCount) % columnCount;
        }

        public int ZoomLevel { get; }

        /// <summary>The tile's place left to right; it may run past the world's edge.</summary>
        public int X { get; }

        public int Y { get; }

        /// <summary>X brought into the world (0 to 2^ZoomLevel - 1): the column asked of the tile source.</summary>
        public int Column { get; }

        public int Row => Y;

        public Image Image { get; } = new Image { Stretch = Stretch.Fill };

        /// <summary>Shows the image on the tile's thread; the image must be frozen.</summary>
        public void SetImageSource(ImageSource image)
        {
            Image.Dispatcher.InvokeAsync(() => Image.Source = image);
        }
    }
}
