// Stand-in for ActiproSoftware.Windows.Controls.Charts.XYChart: draws its line series in a plot
// area scaled to the first x and y axis (or to the data where an axis leaves its range open).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ActiproSoftware.Windows.Controls.Charts
{
    public class XYChart : FrameworkElement
    {
        private static readonly DependencyPropertyKey XAxesKey = DependencyProperty.RegisterReadOnly("XAxes", typeof(FreezableCollection<XYDoubleAxis>), typeof(XYChart), null);
        private static readonly DependencyPropertyKey YAxesKey = DependencyProperty.RegisterReadOnly("YAxes", typeof(FreezableCollection<XYDoubleAxis>), typeof(XYChart), null);
        private static readonly DependencyPropertyKey SeriesKey = DependencyProperty.RegisterReadOnly("Series", typeof(FreezableCollection<LineSeries>), typeof(XYChart), null);
        public static readonly DependencyProperty XAxesProperty = XAxesKey.DependencyProperty;
        public static readonly DependencyProperty YAxesProperty = YAxesKey.DependencyProperty;
        public static readonly DependencyProperty SeriesProperty = SeriesKey.DependencyProperty;

        private static readonly Brush[] LineBrushes = { Brushes.SteelBlue, Brushes.OrangeRed, Brushes.SeaGreen, Brushes.DarkViolet };
        private const double PlotMargin = 40.0;

        public XYChart()
        {
            // Held as values of the chart's properties, the axes and series see its DataContext,
            // and any change in them redraws the chart.
            SetValue(XAxesKey, new FreezableCollection<XYDoubleAxis>());
            SetValue(YAxesKey, new FreezableCollection<XYDoubleAxis>());
            SetValue(SeriesKey, new FreezableCollection<LineSeries>());
            XAxes.Changed += (s, e) => InvalidateVisual();
            YAxes.Changed += (s, e) => InvalidateVisual();
            Series.Changed += (s, e) => InvalidateVisual();
        }

        public FreezableCollection<XYDoubleAxis> XAxes => (FreezableCollection<XYDoubleAxis>)GetValue(XAxesProperty);

        public FreezableCollection<XYDoubleAxis> YAxes => (FreezableCollection<XYDoubleAxis>)GetValue(YAxesProperty);

        public FreezableCollection<LineSeries> Series => (FreezableCollection<LineSeries>)GetValue(SeriesProperty);

        public void Refresh() => InvalidateVisual();

        private static (double Low, double High) Range(XYDoubleAxis axis, IEnumerable<double> values)
        {
            double[] data = values.Where(v => !double.IsNaN(v) && !double.IsInfinity(v)).ToArray();
            double low = axis?.Minimum ?? (data.Length == 0 ? 0.0 : data.Min());
            double high = axis?.Maximum ?? (data.Length == 0 ? 1.0 : data.Max());
            return high > low ? (low, high) : (low, low + 1.0);
        }

        protected override void OnRender(DrawingContext dc)
        {
            Rect plot = new Rect(PlotMargin, 8.0, Math.Max(0.0, ActualWidth - PlotMargin - 8.0), Math.Max(0.0, ActualHeight - PlotMargin - 8.0));
            dc.DrawRectangle(Brushes.Transparent, new Pen(Brushes.Gray, 1.0), plot);
            List<List<Point>> lines = Series.Select(s => s.GetPoints()).ToList();
            XYDoubleAxis xAxis = XAxes.FirstOrDefault();
            XYDoubleAxis yAxis = YAxes.FirstOrDefault();
            var (xLow, xHigh) = Range(xAxis, lines.SelectMany(l => l).Select(p => p.X));
            var (yLow, yHigh) = Range(yAxis, lines.SelectMany(l => l).Select(p => p.Y));
            Point ToView(Point p) => new Point(plot.Left + (p.X - xLow) / (xHigh - xLow) * plot.Width, plot.Bottom - (p.Y - yLow) / (yHigh - yLow) * plot.Height);

            dc.PushClip(new RectangleGeometry(plot));
            for (int i = 0; i < lines.Count; i++)
            {
                var pen = new Pen(LineBrushes[i % LineBrushes.Length], 1.5);
                for (int j = 1; j < lines[i].Count; j++)
                    dc.DrawLine(pen, ToView(lines[i][j - 1]), ToView(lines[i][j]));
            }
            dc.Pop();

            double dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            FormattedText Text(string s) => new FormattedText(s ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 11.0, Brushes.Black, dpi);
            dc.DrawText(Text(xLow.ToString("G4", CultureInfo.CurrentCulture)), new Point(plot.Left, plot.Bottom + 2.0));
            FormattedText xHighText = Text(xHigh.ToString("G4", CultureInfo.CurrentCulture));
            dc.DrawText(xHighText, new Point(plot.Right - xHighText.Width, plot.Bottom + 2.0));
            FormattedText xTitle = Text(xAxis?.Title);
            dc.DrawText(xTitle, new Point(plot.Left + (plot.Width - xTitle.Width) / 2.0, plot.Bottom + 18.0));
            FormattedText yLowText = Text(yLow.ToString("G4", CultureInfo.CurrentCulture));
            dc.DrawText(yLowText, new Point(plot.Left - yLowText.Width - 2.0, plot.Bottom - yLowText.Height));
            FormattedText yHighText = Text(yHigh.ToString("G4", CultureInfo.CurrentCulture));
            dc.DrawText(yHighText, new Point(plot.Left - yHighText.Width - 2.0, plot.Top));
            FormattedText yTitle = Text(yAxis?.Title);
            dc.PushTransform(new RotateTransform(-90.0, 0.0, plot.Top + plot.Height / 2.0));
            dc.DrawText(yTitle, new Point(-yTitle.Width / 2.0, plot.Top + plot.Height / 2.0 - 2.0));
            dc.Pop();
        }
    }
}
