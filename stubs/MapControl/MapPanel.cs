// Stand-in for MapControl.MapPanel: a panel inside a map that places each child at its attached
// Location (centred there) or stretches it over its attached BoundingBox; other children fill
// the map. It re-arranges whenever the map's viewport changes.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MapControl
{
    public class MapPanel : Panel
    {
        public static readonly DependencyProperty LocationProperty = DependencyProperty.RegisterAttached(
            "Location", typeof(Location), typeof(MapPanel), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public static readonly DependencyProperty BoundingBoxProperty = DependencyProperty.RegisterAttached(
            "BoundingBox", typeof(BoundingBox), typeof(MapPanel), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        private MapBase parentMap;

        public MapPanel()
        {
            Loaded += (s, e) =>
            {
                parentMap = this as MapBase ?? FindParentMap(this);
                if (parentMap != null && parentMap != this)
                    parentMap.ViewportChanged += OnParentViewportChanged;
                InvalidateArrange();
            };
            Unloaded += (s, e) =>
            {
                if (parentMap != null && parentMap != this)
                    parentMap.ViewportChanged -= OnParentViewportChanged;
                parentMap = null;
            };
        }

        public static Location GetLocation(UIElement element) => (Location)element.GetValue(LocationProperty);

        public static void SetLocation(UIElement element, Location value) => element.SetValue(LocationProperty, value);

        public static BoundingBox GetBoundingBox(UIElement element) => (BoundingBox)element.GetValue(BoundingBoxProperty);

        public static void SetBoundingBox(UIElement element, BoundingBox value) => element.SetValue(BoundingBoxProperty, value);

        internal static MapBase FindParentMap(DependencyObject element)
        {
            for (DependencyObject parent = VisualTreeHelper.GetParent(element); parent != null; parent = VisualTreeHelper.GetParent(parent))
                if (parent is MapBase map)
                    return map;
            return null;
        }

        private void OnParentViewportChanged(object sender, ViewportChangedEventArgs e) => InvalidateArrange();

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in InternalChildren)
                child.Measure(GetLocation(child) != null ? new Size(double.PositiveInfinity, double.PositiveInfinity) : availableSize);
            return new Size(double.IsInfinity(availableSize.Width) ? 0.0 : availableSize.Width, double.IsInfinity(availableSize.Height) ? 0.0 : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            MapBase map = parentMap ?? this as MapBase;
            foreach (UIElement child in InternalChildren)
            {
                BoundingBox box = GetBoundingBox(child);
                Location location = GetLocation(child);
                if (map != null && box != null)
                {
                    // Laid out as if the map were not turned, then turned with it about the map's centre.
                    Point topLeft = map.ToUnturnedView(MapBase.ToWorld(new Location(box.North, box.West)));
                    Point bottomRight = map.ToUnturnedView(MapBase.ToWorld(new Location(box.South, box.East)));
                    var rect = new Rect(topLeft, bottomRight);
                    child.Arrange(rect);
                    Point centre = map.ViewCentre;
                    child.RenderTransform = map.Heading == 0.0 ? Transform.Identity : new RotateTransform(-map.Heading, centre.X - rect.X, centre.Y - rect.Y);
                }
                else if (map != null && location != null)
                {
                    Point point = map.LocationToView(location).Value;
                    child.Arrange(new Rect(new Point(point.X - child.DesiredSize.Width / 2.0, point.Y - child.DesiredSize.Height / 2.0), child.DesiredSize));
                }
                else
                {
                    child.Arrange(new Rect(finalSize));
                }
            }
            return finalSize;
        }
    }
}
