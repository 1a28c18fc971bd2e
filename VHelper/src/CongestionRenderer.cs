/*
 * Draws a congestion overlay for the selected connector statistics onto a given visual. For each
 * statistic whose road is found in the network, every segment of the roads it covers is stroked
 * twice: first a wide white halo, then a colour chosen by GetVehicleColor. A dot marks the middle
 * point of the road. Labels are collected while drawing and added afterwards as child visuals, so
 * they appear above the lines. The finished overlay is tagged with the selection and appended to
 * the target.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using VHelper;
using Point = System.Windows.Point;

internal sealed class CongestionRenderer
{
    private readonly VISSIMNetwork mNetwork;
    private readonly NetworkSelection mSelection;

    internal CongestionRenderer(VISSIMNetwork aNetwork, NetworkSelection aSelection)
    {
        mNetwork = aNetwork;
        mSelection = aSelection;
    }

    internal static readonly Color SteadyColor = Color.FromRgb(46, 109, 164);
    internal static readonly Color SlowerColor = Color.FromRgb(192, 57, 43);
    internal static readonly Color FasterColor = Color.FromRgb(30, 132, 73);

    /// <summary>
    /// The threshold is 10 or 1% of the minimum's magnitude, whichever is larger. With a minimum of
    /// -2000 the threshold is 20, so a range of 25 picks the slower colour, -25 the faster colour
    /// and 5 the steady colour.
    /// </summary>
    internal static Color GetVehicleColor(SeriesStatistics aStatistics)
    {
        double aThreshold = Math.Max(10d, 0.01 * Math.Abs(aStatistics.GetMinimum()));
        return aStatistics.GetRange() > aThreshold ? SlowerColor : aStatistics.GetRange() < -aThreshold ? FasterColor : SteadyColor;
    }

    internal void RenderOverlay(DrawingVisual aVisual)
    {
        // Draws nothing unless the selection belongs to this renderer's network and has
        // connectors.
        if (aVisual == null || mSelection == null || mNetwork == null || mSelection.GetNetwork() != mNetwork ||
            mSelection.GetConnectors() == null || mSelection.GetConnectors().Count == 0) {
            return;
        }

        var aOverlay = new DrawingVisual();
        Pen aHaloPen = CreatePen(Color.FromArgb(210, 255, 255, 255), 8d);
        var aLabels = new List<Tuple<SeriesStatistics, Point, Brush>>();

        using (DrawingContext aContext = aOverlay.RenderOpen()) {
            foreach (SeriesStatistics aStatistics in mSelection.GetConnectors()) {
                LinkModel aRoad = null;
                bool aSkip = true;
                // A statistic is skipped when it is null, when no road is found for the ID from
                // GetSampleCount, or when the road's polyline has fewer than two points.
                if (aStatistics != null && mNetwork.TryGetRoad(aStatistics.GetSampleCount(), out aRoad) && aRoad?.GetPolyline() != null) {
                    aSkip = aRoad.GetPolyline().Count < 2;
                }

                if (aSkip) {
                    continue;
                }

                Color aColor = GetVehicleColor(aStatistics);
                Pen aPen = CreatePen(Color.FromArgb(225, aColor.R, aColor.G, aColor.B), aStatistics.GetIsFixed() ? 5.5 : 3.5);

                List<long> aRoadIds;
                // With no samples only the main road is drawn; otherwise only the sampled roads
                // are drawn, which may leave out the main one.
                if (aStatistics.GetSamples().Count <= 0) {
                    aRoadIds = new List<long> { aStatistics.GetSampleCount() };
                } else {
                    aRoadIds = aStatistics.GetSamples();
                }

                foreach (long aRoadId in aRoadIds) {
                    if (!mNetwork.TryGetRoad(aRoadId, out LinkModel aSegment) || aSegment?.GetPolyline() == null) {
                        continue;
                    }

                    for (int aIndex = 1; aIndex < aSegment.GetPolyline().Count; aIndex++) {
                        // The halo is drawn first so the coloured line sits on top of it.
                        aContext.DrawLine(aHaloPen, aSegment.GetPolyline()[aIndex - 1], aSegment.GetPolyline()[aIndex]);
                        aContext.DrawLine(aPen, aSegment.GetPolyline()[aIndex - 1], aSegment.GetPolyline()[aIndex]);
                    }
                }

                // Takes the middle point of the polyline; five points give index 2.
                Point aAnchor = aRoad.GetPolyline()[aRoad.GetPolyline().Count / 2];
                aContext.DrawEllipse(Brushes.White, aPen, aAnchor, 4d, 4d);
                aLabels.Add(Tuple.Create(aStatistics, aAnchor, Views.NetworkPalette.GetCachedBrush(aColor, 0.5)));
            }
        }

        foreach (Tuple<SeriesStatistics, Point, Brush> aLabel in aLabels) {
            string aText = aLabel.Item1.BuildDescription(mSelection.GetEnabled(), null);
            // Offsets the label 7 units right and 7 units up, because the WPF y axis points down.
            Point aPosition = aLabel.Item2 + new Vector(7d, -7d);
            var aStyle = new TextLabelStyle(8d, aLabel.Item3);
            aStyle.SetWrapped(true);
            aStyle.SetOutlineBrush(Brushes.White);
            aStyle.SetLineSpacing(3d);
            aOverlay.Children.Add(DrawingHelper.CreateFormattedText(aText, aPosition, aStyle));
        }

        aOverlay.SetValue(FrameworkElement.TagProperty, mSelection);
        aVisual.Children.Add(aOverlay);
    }

    private static Pen CreatePen(Color aColor, double aThickness)
    {
        var aPen = new Pen(new SolidColorBrush(aColor), aThickness) { LineJoin = PenLineJoin.Round };
        // A frozen pen cannot be changed afterwards, which lets WPF skip change tracking for it.
        aPen.Freeze();
        return aPen;
    }
}
