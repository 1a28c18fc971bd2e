using System;
using System.Windows;
using System.Windows.Media;

internal sealed class SegmentHitTester
{
    internal static readonly DependencyProperty AncestorVisualProperty = DependencyProperty.RegisterAttached(StringTable.Lookup(114300375), typeof(DrawingVisual), typeof(SegmentHitTester));

    private LaneAssignment _lastCachedTransform;

    public SegmentHitTester()
    { 
    }

    internal void ResetCache()
    {
        _lastCachedTransform = null;
    }

    internal object ResolveHitResult(DrawingVisual testVisual, Visual contextVisual, Point point)
    {
        var dataTag = testVisual?.ReadLocalValue(FrameworkElement.TagProperty);
        if (dataTag == DependencyProperty.UnsetValue)
        {
            // Data tag not set, so we can't get the corresponding link or connector
            return null;
        }
        var connector = dataTag as LinkConnector;
        if (!VHelper.Properties.Settings.Default.CalcVolumeBySegment || connector == null)
        {
            // Fall back to the visual's data tag
            return dataTag;
        }

        // Get the ancestor visual the tag's geometry was drawn in
        var coordinateTransform = testVisual.GetValue(AncestorVisualProperty) as DrawingVisual;
        if (coordinateTransform == null || !coordinateTransform.IsDescendantOf(contextVisual))
        {
            return dataTag;
        }
        var transform = coordinateTransform.TransformToAncestor(contextVisual).Inverse;
        if (transform == null
            || !transform.TryTransform(point, out Point transformedPoint)
            || double.IsNaN(transformedPoint.X) || double.IsNaN(transformedPoint.Y)
            || double.IsInfinity(transformedPoint.X) || double.IsInfinity(transformedPoint.Y))
        {
            // Fall back to the visual's data tag
            return dataTag;
        }

        // Get the segment that was selected
        int selecedSegmentNum = 0;
        if (!(connector is RoadSegment))
        {
            var link = connector as Link3;
            if (link == null
                || link.GetPoints().Count < 2
                || !TryGetSelectedSegmentNumberFromPoint(link, transformedPoint, out double selectedSegmentOffset))
            {
                return dataTag;
            }
            selecedSegmentNum = link.GetSegmentNumberAtOffset(selectedSegmentOffset, false);
        }

        // Reuse the most recent result as long as it identifies the same connector and segment
        if (_lastCachedTransform == null || _lastCachedTransform.Connector() != connector || _lastCachedTransform.Index() != selecedSegmentNum)
        {
            _lastCachedTransform = new LaneAssignment(connector, selecedSegmentNum, ConnectorSide.End);
        }
        return _lastCachedTransform;
    }

    /// <summary>
    /// Projects the point onto the nearest piece of the link's polyline and returns
    /// the corresponding offset along the link.
    /// </summary>
    private static bool TryGetSelectedSegmentNumberFromPoint(Link3 link, Point point, out double selectedSegmentOffset)
    {
        selectedSegmentOffset = 0.0;

        double minDistance = double.MaxValue;
        var sections = link.GetPointCollection();
        for (int i = 1; i < sections.Count; i++)
        {
            var startPt = sections.Values[i - 1]; 
            var endPt = sections.Values[i];
            var vector = endPt - startPt; 
            if (vector.LengthSquared <= 0)
            {
                // line of zero length
                continue;
            }

            double distance = GeometryHelper.GetDistanceToLine(point, startPt, endPt, out Point orthogonalProjection);
            if (distance >= minDistance)
            {
                continue;
            }

            // We found a new minimum distance
            minDistance = distance;

            // Parameterize the orthogonal projection in the range [0, 1], where 0 is the beginning of the line
            // and 1 is the end of the line
            double ptParameter = Math.Max(0.0, Math.Min(1.0, Point.Subtract(orthogonalProjection, startPt) * vector / vector.LengthSquared));

            // Set the offset according to ptParameter
            selectedSegmentOffset = sections.Keys[i - 1] + (ptParameter * (sections.Keys[i] - sections.Keys[i - 1]));
        }
        return minDistance < double.MaxValue;
    }
}
