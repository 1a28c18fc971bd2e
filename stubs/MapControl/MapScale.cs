// Stand-in for MapControl.MapScale: a scale bar for the map it sits on, a round length
// (1, 2 or 5 times a power of ten, in m or km) of at most 100 pixels at the map's centre.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace MapControl
{
    public class MapScale : FrameworkElement
    {
        private const double EarthRadius = 6378137.0;
        private MapBase map;

        public MapScale()
        {
            Loaded += (s, e) =>
            {
                map = MapPanel.FindParentMap(this);
                if (map != null)
                    map.ViewportChanged += OnViewportChanged;
                InvalidateVisual();
            };
            Unloaded += (s, e) =>
            {
                if (map != null)
                    map.ViewportChanged -= OnViewportChanged;
                map = null;
            };
        }

        private void OnViewportChanged(object sender, ViewportChangedEventArgs e) => InvalidateVisual();

        protected override Size MeasureOverride(Size availableSize) => new Size(110.0, 22.0);

        protected override void OnRender(DrawingContext dc)
        {
            if (map == null)
                return;
            double metresPerPixel = 2.0 * Math.PI * EarthRadius * Math.Cos(map.Center.Latitude * Math.PI / 180.0) / map.Scale;
            double metres = 100.0 * metresPerPixel;
            double power = Math.Pow(10.0, Math.Floor(Math.Log10(metres)));
            double length = metres / power >= 5.0 ? 5.0 * power : metres / power >= 2.0 ? 2.0 * power : power;
            double pixels = length / metresPerPixel;
            var pen = new Pen(Brushes.Black, 2.0);
            dc.DrawLine(pen, new Point(1.0, 14.0), new Point(1.0 + pixels, 14.0));
            dc.DrawLine(pen, new Point(1.0, 8.0), new Point(1.0, 20.0));
            dc.DrawLine(pen, new Point(1.0 + pixels, 8.0), new Point(1.0 + pixels, 20.0));
            string label = length >= 1000.0 ? (length / 1000.0).ToString(CultureInfo.CurrentCulture) + " km" : length.ToString(CultureInfo.CurrentCulture) + " m";
            var text = new FormattedText(label, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 10.0, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            dc.DrawText(text, new Point(1.0 + (pixels - text.Width) / 2.0, 0.0));
        }
    }
}
