/*
 * Maps a pointer hit in a drawn network to what was hit. The visual's Tag is returned unchanged
 * unless it is a link whose network counts volume by segment; in that case the point is mapped
 * into the link's visual and turned into a segment index. Repeated hits on the same segment return
 * one cached object until ClearSelection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

internal sealed partial class VisualHitTester {
    /// <summary>
    /// Attached to a hit visual, it names the link drawing whose coordinate space the pointer
    /// position is mapped into.
    /// </summary>
    internal static readonly DependencyProperty HitVisualProperty = DependencyProperty.RegisterAttached("HitVisual", typeof(DrawingVisual), typeof(VisualHitTester));
    private LaneAssignment? _pointedSegmentData;

    internal void ClearSelection() {
        _pointedSegmentData = null;
    }

    internal object HitTest(DrawingVisual? pointedDrawingVisual, Visual topVisual, Point topVisualPoint) {
        Point selectionPoint;
        double distance;
        int segmentIndex;
        var rawTag = pointedDrawingVisual?.ReadLocalValue(FrameworkElement.TagProperty);
        if (rawTag == DependencyProperty.UnsetValue) {
            return null;
        }
        if (rawTag is not LinkModel rbcController || rbcController.GetNetwork()?.ProjectSettings.CalcVolumeBySegment != true) {
            return rawTag;
        }
        var rbcDrawingVisual = pointedDrawingVisual.GetValue(HitVisualProperty) as DrawingVisual;
        // TransformToAncestor needs the link drawing to sit under topVisual, so any other case
        // falls back to the plain tag.
        if (rbcDrawingVisual == null || !rbcDrawingVisual.IsDescendantOf(topVisual)) {
            return rawTag;
        }
        // Inverse is null when the transform cannot be inverted; that case, and any NaN or
        // infinite mapped point, falls back to the plain tag.
        var inverseTransform = rbcDrawingVisual.TransformToAncestor(topVisual).Inverse;
        if (inverseTransform == null
            || !inverseTransform.TryTransform(topVisualPoint, out selectionPoint)
            || double.IsNaN(selectionPoint.X)
            || double.IsNaN(selectionPoint.Y)
            || double.IsInfinity(selectionPoint.X)
            || double.IsInfinity(selectionPoint.Y)) {
            return rawTag;
        }
        if (rbcController is SegmentProfile) {
            segmentIndex = 0;
        }
        else {
            if (rbcController is not LinkGeometry pointRbcController || pointRbcController.GetSections().Count < 2 || !TryResolveClosestStationDistance(pointRbcController, selectionPoint, out distance)) {
                return rawTag;
            }
            segmentIndex = pointRbcController.GetConnectorIndex(distance, false);
        }
        // A new assignment is built only when the link reference or the segment index differs from
        // the cached one.
        if (_pointedSegmentData == null || !ReferenceEquals(_pointedSegmentData.GetLink(), rbcController) || _pointedSegmentData.GetLinkId() != segmentIndex) {
            _pointedSegmentData = new LaneAssignment(rbcController, segmentIndex, ConnectorKind.Segment);
        }
        return _pointedSegmentData;
    }

    /// <summary>
    /// Walks consecutive points keyed by station distance and skips zero-length pieces. It finds
    /// the piece closest to the point and interpolates that piece's stations by t, clamped to 0..1.
    /// With stations 100 and 150 and the nearest point 40% along, distance is 100 + 0.4 * 50 = 120.
    /// Returns false when no piece has length.
    /// </summary>
    private static bool TryResolveClosestStationDistance(LinkGeometry pointRbcController, Point selectionPoint, out double distance) {
        distance = 0;
        double minDistance = double.MaxValue;
        System.Collections.Generic.SortedList<double, Point> points = pointRbcController.GetDistancePoints();
        for (int i = 1; i < points.Count; i++) {
            var start = points.Values[i - 1];
            var end = points.Values[i];
            var direction = end - start;
            if (direction.LengthSquared <= 0) {
                continue;
            }
            double segmentDistance = RoadGeometry.GetDistanceToSegment(selectionPoint, start, end, out var nearestPoint);
            if (segmentDistance >= minDistance) {
                continue;
            }
            minDistance = segmentDistance;
            double t = Math.Max(0, Math.Min(1, Vector.Multiply(nearestPoint - start, direction) / direction.LengthSquared));
            distance = points.Keys[i - 1] + t * (points.Keys[i] - points.Keys[i - 1]);
        }
        return minDistance < double.MaxValue;
    }
}
