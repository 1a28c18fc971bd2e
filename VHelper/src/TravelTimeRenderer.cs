/*
 * Draws the travel-time overlay of the corridor diagram: a corridor diagram is rendered first,
 * then the travel-time layer is added to the shared drawing visual. Travel times along the
 * selected path are summed, and each measurement section is drawn as a marker and line whose
 * offset from a base height grows with cumulative time. The first section also gets a free-flow
 * reference line and the end labels, and each section gets its ID and time labels. A two-entry
 * legend is drawn last. Every dependency is read through the render context on each access, so
 * nothing is cached between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using VHelper;

/// <summary>
/// Render travel time measurements along the main path.
/// </summary>
public sealed partial class TravelTimeRenderer : DiagramRendererBase
{
    #region constructors and destructor

    private readonly NetworkRenderContext networkCanvas;

    public TravelTimeRenderer(NetworkRenderContext networkCanvas)
    {
        this.networkCanvas = networkCanvas;
    }

    #endregion

    #region private methods

    /// <summary>
    /// Each of these properties calls the context again on every access rather than holding a copy.
    /// </summary>
    private VISSIMNetwork vissimNetwork => networkCanvas.GetNetwork();

    private DrawingVisual drawingVisual => networkCanvas.GetVisual();

    private VHelperFile vhelperFile => networkCanvas.VHelperFile;

    private DisplaySettings renderSettings => networkCanvas.GetSettings();

    private RenderStyles renderStyles => networkCanvas.GetSettings().GetLegendBuilder();

    #endregion

    #region public methods

    /// <summary>
    /// The drawing stands in TravelTimeRenderer.Aside.cs, out of the build until the names it calls stand.
    /// </summary>
    public void RenderAll()
    {
        this.RenderAllMovedAside();
    }

    partial void RenderAllMovedAside();

    #endregion

    #region private methods

    /// <summary>
    /// Plot the travel time reference labels and the reference point.
    /// </summary>
    private void PlotComponents(
        List<double> cumulativeTravelTimes,
        int n,
        string id,
        double baseHeight,
        double height1,
        double height2,
        double x2,
        double canvasLength,
        double networkLength,
        string pattern,
        TravelDirection pathDir
    )
    {
        // The total corridor length is converted once per call, though only the last section draws
        // it.
        string dist = UnitConverter.ConvertMetersToUnit(networkLength, UnitConverter.ToLongDistanceUnit(vissimNetwork.LongDistanceUnit)).ToString("0.0") + " " + UnitConverter.LongDistanceLabel(vissimNetwork.LongDistanceUnit);

        double xOffset;
        double timeOffset;

        // Right puts labels past the canvas end, Left before its start, and Up at negative
        // offsets. Every other code, including Down, falls to the default with wider gaps.
        switch (pathDir.GetCode())
        {
            case Heading.Right:
                xOffset = canvasLength + 20;
                timeOffset = canvasLength + 40;
                break;
            case Heading.Left:
                xOffset = -20;
                timeOffset = -40;
                break;
            case Heading.Up:
                xOffset = -40;
                timeOffset = -75;
                break;
            default:
                xOffset = canvasLength + 30;
                timeOffset = canvasLength + 70;
                break;
        }
        DrawingHelper.AddText(drawingVisual, RuntimeGuard.Lookup(1924399819) + id, pathDir.ToPoint(xOffset, baseHeight + height1), renderSettings.GetSpeedHeatmapDecimals(), Brushes.Black, TextAlignment.Center);
        // Cumulative seconds are divided by 60 so the label shows minutes, placed at the section's
        // start height.
        DrawingHelper.AddText(drawingVisual, (cumulativeTravelTimes[n] / 60).ToString(pattern), pathDir.ToPoint(timeOffset, baseHeight + height1), renderSettings.GetSpeedHeatmapDecimals(), Brushes.Black, TextAlignment.Center);

        // Only the last section also labels the path's final cumulative time and the total
        // distance. The distance sits 20 (horizontal) or 40 (vertical) below baseHeight at the
        // section end.
        if (n == vissimNetwork.Sorted_TTM_alongPath.Count - 1)
        {
            DrawingHelper.AddText(drawingVisual, (cumulativeTravelTimes[n + 1] / 60).ToString(pattern), pathDir.ToPoint(timeOffset, baseHeight + height2), renderSettings.GetSpeedHeatmapDecimals(), Brushes.Black, TextAlignment.Center);
            // Plot the total distance.
            DrawingHelper.AddText(drawingVisual, dist, pathDir.ToPoint(x2, baseHeight - (pathDir.IsHorizontal() ? 20 : 40)), renderSettings.GetSpeedHeatmapDecimals(), Brushes.Black, TextAlignment.Center);
        }
    }

    #endregion

    private sealed partial class LabelState
    {
        /// <summary>
        /// Every field must be set before DrawTargetLabel or DrawOriginLabel is invoked, since both
        /// run from this one state object.
        /// </summary>
        public TravelTimeRenderer Owner;
        public Point Anchor;
        public Point Target;
        public Pen Pen;
        public TravelDirection Placement;
        public double OffsetA;
        public double OffsetB;
        public Point Origin;
        public string Format;
        public double OffsetC;
        public double OffsetD;
    }
}
