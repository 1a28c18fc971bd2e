// Stand-in for MapControl.MapTileLayer: a map layer that shows the tiles of TileSource covering
// the map's view, at the map's zoom level (at most MaxZoomLevel), loaded by TileImageLoader.
// Tiles are asked for when the viewport changes; those no longer in view are dropped.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MapControl
{
    public class MapTileLayer : Panel
    {
        public static readonly DependencyProperty TileSourceProperty = DependencyProperty.Register(
            "TileSource", typeof(TileSource), typeof(MapTileLayer), new PropertyMetadata(null, (d, e) => ((MapTileLayer)d).Reload()));

        private readonly Dictionary<(int Zoom, int X, int Y), Tile> tiles = new Dictionary<(int, int, int), Tile>();
        private MapBase map;

        public MapTileLayer()
        {
            IsHitTestVisible = false;
            Loaded += (s, e) =>
            {
                map = MapPanel.FindParentMap(this);
                if (map != null)
                    map.ViewportChanged += OnViewportChanged;
                UpdateTiles();
            };
            Unloaded += (s, e) =>
            {
                if (map != null)
                    map.ViewportChanged -= OnViewportChanged;
                map = null;
            };
        }

        public TileSource TileSource
        {
            get => (TileSource)GetValue(TileSourceProperty);
            set => SetValue(TileSourceProperty, value);
        }

        /// <summary>The name under which tile images are cached.</summary>
        public string SourceName { get; set; }

        public int MaxZoomLevel { get; set; } = 19;

        /// <summary>Text about the layer (its source and terms), for the user.</summary>
        public string Description { get; set; }

        public ITileImageLoader TileImageLoader { get; set; } = new TileImageLoader();

        private void OnViewportChanged(object sender, ViewportChangedEventArgs e) => UpdateTiles();

        private void Reload()
        {
            tiles.Clear();
            Children.Clear();
            UpdateTiles();
        }

        private void UpdateTiles()
        {
            if (map == null || TileSource == null || map.ActualWidth <= 0.0 || map.ActualHeight <= 0.0)
                return;
            int zoom = Math.Max(0, Math.Min(MaxZoomLevel, (int)Math.Floor(map.ZoomLevel + 0.001)));
            int count = 1 << zoom;
            double tileSize = map.Scale / count;
            // The view's half diagonal covers it at any heading.
            double reach = Math.Sqrt(map.ActualWidth * map.ActualWidth + map.ActualHeight * map.ActualHeight) / 2.0 / tileSize;
            Point centre = MapBase.ToWorld(map.Center);
            int xMin = (int)Math.Floor(centre.X * count - reach), xMax = (int)Math.Floor(centre.X * count + reach);
            int yMin = Math.Max(0, (int)Math.Floor(centre.Y * count - reach)), yMax = Math.Min(count - 1, (int)Math.Floor(centre.Y * count + reach));

            var wanted = new HashSet<(int, int, int)>();
            var added = new List<Tile>();
            for (int y = yMin; y <= yMax; y++)
                for (int x = xMin; x <= xMax; x++)
                {
                    var key = (zoom, x, y);
                    wanted.Add(key);
                    if (!tiles.ContainsKey(key))
                    {
                        var tile = new Tile(zoom, x, y, count);
                        tiles.Add(key, tile);
                        Children.Add(tile.Image);
                        added.Add(tile);
                    }
                }
            foreach (var key in tiles.Keys.Where(k => !wanted.Contains(k)).ToList())
            {
                Children.Remove(tiles[key].Image);
                tiles.Remove(key);
            }
            Point viewCentre = map.ViewCentre;
            RenderTransform = map.Heading == 0.0 ? Transform.Identity : new RotateTransform(-map.Heading, viewCentre.X, viewCentre.Y);
            InvalidateArrange();
            if (added.Count > 0)
                TileImageLoader?.LoadTilesAsync(added, TileSource, SourceName, null);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in InternalChildren)
                child.Measure(availableSize);
            return new Size();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (map != null)
                foreach (Tile tile in tiles.Values)
                {
                    double count = 1 << tile.ZoomLevel;
                    Point topLeft = map.ToUnturnedView(new Point(tile.X / count, tile.Y / count));
                    Point bottomRight = map.ToUnturnedView(new Point((tile.X + 1) / count, (tile.Y + 1) / count));
                    // Half a pixel more on each side hides the seams between tiles.
                    tile.Image.Arrange(new Rect(topLeft, bottomRight + new Vector(0.5, 0.5)));
                }
            return finalSize;
        }
    }
}
