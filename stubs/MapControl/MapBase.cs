// Stand-in for MapControl.MapBase: the map's viewport in the Web Mercator projection with
// 256-pixel tiles: a centre location, a zoom level (each step doubles the scale) and a heading
// (the compass direction shown at the top, in degrees). It converts between view points and
// locations and raises ViewportChanged after every change. Target values take effect at once.
using System;
using System.Windows;
using System.Windows.Media;

namespace MapControl
{
    public class MapBase : MapPanel
    {
        internal const double TileSize = 256.0;

        public static readonly DependencyProperty CenterProperty = DependencyProperty.Register(
            "Center", typeof(Location), typeof(MapBase), new FrameworkPropertyMetadata(new Location(0.0, 0.0), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnViewportPropertyChanged));

        public static readonly DependencyProperty ZoomLevelProperty = DependencyProperty.Register(
            "ZoomLevel", typeof(double), typeof(MapBase), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnViewportPropertyChanged, CoerceZoomLevel));

        public static readonly DependencyProperty HeadingProperty = DependencyProperty.Register(
            "Heading", typeof(double), typeof(MapBase), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnViewportPropertyChanged, CoerceHeading));

        public static readonly DependencyProperty MinZoomLevelProperty = DependencyProperty.Register(
            "MinZoomLevel", typeof(double), typeof(MapBase), new PropertyMetadata(1.0, (d, e) => d.CoerceValue(ZoomLevelProperty)));

        public static readonly DependencyProperty MaxZoomLevelProperty = DependencyProperty.Register(
            "MaxZoomLevel", typeof(double), typeof(MapBase), new PropertyMetadata(20.0, (d, e) => d.CoerceValue(ZoomLevelProperty)));

        public static readonly DependencyProperty MapLayerProperty = DependencyProperty.Register(
            "MapLayer", typeof(UIElement), typeof(MapBase), new PropertyMetadata(null, OnMapLayerChanged));

        public MapBase()
        {
            ClipToBounds = true;
            Background = Brushes.Transparent;
        }

        public event EventHandler<ViewportChangedEventArgs> ViewportChanged;

        public Location Center
        {
            get => (Location)GetValue(CenterProperty);
            set => SetValue(CenterProperty, value ?? new Location(0.0, 0.0));
        }

        public Location TargetCenter
        {
            get => Center;
            set => Center = value;
        }

        public double ZoomLevel
        {
            get => (double)GetValue(ZoomLevelProperty);
            set => SetValue(ZoomLevelProperty, value);
        }

        public double TargetZoomLevel
        {
            get => ZoomLevel;
            set => ZoomLevel = value;
        }

        public double Heading
        {
            get => (double)GetValue(HeadingProperty);
            set => SetValue(HeadingProperty, value);
        }

        public double TargetHeading
        {
            get => Heading;
            set => Heading = value;
        }

        public double MinZoomLevel
        {
            get => (double)GetValue(MinZoomLevelProperty);
            set => SetValue(MinZoomLevelProperty, value);
        }

        public double MaxZoomLevel
        {
            get => (double)GetValue(MaxZoomLevelProperty);
            set => SetValue(MaxZoomLevelProperty, value);
        }

        /// <summary>The base layer (tiles), kept as the map's bottom child.</summary>
        public UIElement MapLayer
        {
            get => (UIElement)GetValue(MapLayerProperty);
            set => SetValue(MapLayerProperty, value);
        }

        /// <summary>View pixels per world unit (the world is 1 by 1).</summary>
        internal double Scale => TileSize * Math.Pow(2.0, ZoomLevel);

        internal Point ViewCentre => new Point(ActualWidth / 2.0, ActualHeight / 2.0);

        /// <summary>Web Mercator: longitude -180..180 to x 0..1, latitude 85..-85 to y 0..1.</summary>
        internal static Point ToWorld(Location location)
        {
            double latitude = Math.Min(Math.Max(location.Latitude, -85.0511287798), 85.0511287798) * Math.PI / 180.0;
            return new Point((location.Longitude + 180.0) / 360.0, (1.0 - Math.Log(Math.Tan(latitude) + 1.0 / Math.Cos(latitude)) / Math.PI) / 2.0);
        }

        internal static Location ToLocation(Point world)
        {
            double latitude = Math.Atan(Math.Sinh(Math.PI * (1.0 - 2.0 * world.Y))) * 180.0 / Math.PI;
            return new Location(latitude, world.X * 360.0 - 180.0);
        }

        /// <summary>Where a world point would be shown if the heading were 0.</summary>
        internal Point ToUnturnedView(Point world)
        {
            Point centre = ToWorld(Center);
            return new Point(ViewCentre.X + (world.X - centre.X) * Scale, ViewCentre.Y + (world.Y - centre.Y) * Scale);
        }

        private Vector Turn(Vector v, double degrees)
        {
            double a = degrees * Math.PI / 180.0;
            return new Vector(v.X * Math.Cos(a) - v.Y * Math.Sin(a), v.X * Math.Sin(a) + v.Y * Math.Cos(a));
        }

        public Point? LocationToView(Location location)
        {
            if (location == null)
                return null;
            Vector offset = Turn(ToUnturnedView(ToWorld(location)) - ViewCentre, -Heading);
            return ViewCentre + offset;
        }

        public Location ViewToLocation(Point point)
        {
            Vector offset = Turn(point - ViewCentre, Heading) / Scale;
            return ToLocation(ToWorld(Center) + offset);
        }

        public BoundingBox ViewRectToBoundingBox(Rect rect)
        {
            Location[] corners = { ViewToLocation(rect.TopLeft), ViewToLocation(rect.TopRight), ViewToLocation(rect.BottomLeft), ViewToLocation(rect.BottomRight) };
            double south = double.MaxValue, west = double.MaxValue, north = double.MinValue, east = double.MinValue;
            foreach (Location corner in corners)
            {
                south = Math.Min(south, corner.Latitude);
                north = Math.Max(north, corner.Latitude);
                west = Math.Min(west, corner.Longitude);
                east = Math.Max(east, corner.Longitude);
            }
            return new BoundingBox(south, west, north, east);
        }

        /// <summary>Centres the box and takes the largest zoom level at which it fits the view.</summary>
        public void ZoomToBounds(BoundingBox boundingBox)
        {
            Point northWest = ToWorld(new Location(boundingBox.North, boundingBox.West));
            Point southEast = ToWorld(new Location(boundingBox.South, boundingBox.East));
            Center = ToLocation(new Point((northWest.X + southEast.X) / 2.0, (northWest.Y + southEast.Y) / 2.0));
            double width = Math.Abs(southEast.X - northWest.X) * TileSize, height = Math.Abs(southEast.Y - northWest.Y) * TileSize;
            if (ActualWidth > 0.0 && ActualHeight > 0.0 && width > 0.0 && height > 0.0)
                ZoomLevel = Math.Log(Math.Min(ActualWidth / width, ActualHeight / height), 2.0);
        }

        /// <summary>Moves the map's content by the given number of view pixels.</summary>
        public void TranslateMap(Point translation)
        {
            Center = ViewToLocation(ViewCentre - (Vector)translation);
        }

        /// <summary>Sets the zoom level and keeps the location under the view point where it is.</summary>
        internal void ZoomMap(Point viewPoint, double zoomLevel)
        {
            Location anchor = ViewToLocation(viewPoint);
            ZoomLevel = zoomLevel;
            Vector offset = Turn(viewPoint - ViewCentre, Heading) / Scale;
            Center = ToLocation(ToWorld(anchor) - offset);
        }

        private static object CoerceZoomLevel(DependencyObject d, object value)
        {
            var map = (MapBase)d;
            return Math.Min(Math.Max((double)value, map.MinZoomLevel), map.MaxZoomLevel);
        }

        private static object CoerceHeading(DependencyObject d, object value)
        {
            double heading = (double)value % 360.0;
            return heading < 0.0 ? heading + 360.0 : heading;
        }

        private static void OnViewportPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((MapBase)d).OnViewportChanged();

        private static void OnMapLayerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var map = (MapBase)d;
            if (e.OldValue is UIElement oldLayer)
                map.Children.Remove(oldLayer);
            if (e.NewValue is UIElement newLayer)
                map.Children.Insert(0, newLayer);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            OnViewportChanged();
        }

        private void OnViewportChanged()
        {
            InvalidateArrange();
            ViewportChanged?.Invoke(this, new ViewportChangedEventArgs());
        }
    }
}
