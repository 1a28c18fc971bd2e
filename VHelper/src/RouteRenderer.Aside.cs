/*
 * Moved aside unchanged from RouteRenderer.cs (out of the build): the validation report layer reads
 * the report's warningRoutes and errorRoutes, which NetworkEditor.ValidationReport holds as
 * removedRoutes and brokenRoutes, with nothing telling which is which.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using VHelper;
using Views;

internal static partial class RouteRenderer
{
    /// <summary>
    /// Paints a validation report. Route and input problems are drawn first, then the flagged links
    /// and lanes as one translucent group, then cross markers on top so they stay solid and
    /// readable.
    /// </summary>
    static partial void DrawValidationReport(DrawingContext dc, VISSIMNetwork network, NetworkEditor.ValidationReport report, double px)
    {
        // The lookup is captured once so that warning and error routes resolve their owning input
        // the same way. Routes with no input found are skipped.
        Func<RouteChoice, VehicleInput2> findInput = route => FindRouteInput(network, report, route);
        foreach (RouteChoice route in report.warningRoutes)
        {
            VehicleInput2 input = findInput(route);
            if (input != null)
            {
                DrawRoutes(dc, network, input, new[] { route }, AmberBrush, 0.35, null);
            }
        }

        foreach (RouteChoice route in report.errorRoutes)
        {
            VehicleInput2 input = findInput(route);
            if (input != null)
            {
                DrawRoutes(dc, network, input, new[] { route }, ErrorBrush, 0.25, null);
            }
        }

        // For an input in error, every one of its routes is drawn, not only the ones that failed.
        foreach (VehicleInput2 input in report.errorInputs)
        {
            DrawRoutes(dc, network, input, input.Routes.Values, ErrorBrush, 0.25, null);
        }

        // A single opacity push covers all flagged links and lanes, which are drawn as one layer;
        // it is popped after the lane loop.
        dc.PushOpacity(0.55);
        foreach (long linkId in report.checkedIds)
        {
            LinkModel link = network.GetRoad(linkId);
            if (link?.GetPolyline() == null || link.GetPolyline().Count < 2)
            {
                continue;
            }

            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(link.GetPolyline()[0], false, false);
                context.PolyLineTo(link.GetPolyline().Skip(1).ToList(), true, true);
            }

            geometry.Freeze();
            // Flagged links are drawn at their full road width, but never thinner than 4 screen
            // pixels.
            dc.DrawGeometry(null, new Pen(ErrorBrush, Math.Max((double)link.GetWidth(), 4 * px)) { LineJoin = PenLineJoin.Round }, geometry);
        }

        foreach (Tuple<long, int> lane in report.errorLanes)
        {
            LinkModel link = network.GetRoad(lane.Item1);
            // Lane numbers in the report are 1-based and are converted to a 0-based index into the
            // lane shapes. Entries outside the range, or whose lane shape has fewer than two
            // points, are skipped.
            int laneIndex = lane.Item2 - 1;
            if (link?.GetLaneShapes() == null || laneIndex < 0 || laneIndex >= link.GetLaneShapes().Count || link.GetLaneShapes()[laneIndex].Count < 2)
            {
                continue;
            }

            List<Point> shape = link.GetLaneShapes()[laneIndex];
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(shape[0], false, false);
                context.PolyLineTo(shape.Skip(1).ToList(), true, true);
            }

            geometry.Freeze();
            // When the width list is shorter than the shape list, a width of 3.5 is used instead.
            double width = laneIndex < link.GetLaneWidths().Count ? link.GetLaneWidths()[laneIndex] : 3.5;
            dc.DrawGeometry(null, new Pen(ErrorBrush, Math.Max(width, 4 * px)) { LineJoin = PenLineJoin.Round }, geometry);
        }

        dc.Pop();
        foreach (NetworkEditor.ValidationReport.RouteMarker marker in report.markers.Where(IsMarkerShown))
        {
            LinkModel link = network.GetRoad(marker.linkId);
            if (link != null)
            {
                DrawCrossMarker(dc, link, marker.issueValue, DarkRedBrush, px, null);
            }
        }

        foreach (VehicleInput2 input in report.errorInputs)
        {
            LinkModel link = network.GetRoad(input.StartLinkID);
            if (link != null)
            {
                DrawCrossMarker(dc, link, input.StartDistance, DarkRedBrush, px, null);
            }
        }

        // Besides report entries, any network vehicle input accepted by IsFlaggedInput is marked
        // at the start of its link.
        foreach (VehicleInput input in network.VehicleInputs.Values.Where(v => IsFlaggedInput(network, report, v)))
        {
            LinkModel link = network.GetRoad(input.LinkID);
            if (link != null)
            {
                DrawCrossMarker(dc, link, 0, DarkRedBrush, px, null);
            }
        }
    }

}
