/*
 * Finds where a link's polyline crosses a zone polygon's border and yields, for each real
 * crossing, a unit vector pointing from the crossing toward the outside of the zone. Crossings are
 * first measured as distances along the link, then sorted and merged. Each one is then tested by
 * sampling a point just before it and just after it with RoadGeometry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Vector = System.Windows.Vector;

internal static partial class ApproachSectorFinder
{
    internal static IEnumerable<Vector> GetAllVisibleVerticalVectors(ZonePolygon zone, LinkPath link)
    {
        // Fewer than three zone points or two link points cannot form a border or a segment, so
        // nothing is yielded.
        if (zone?.Points == null || zone.Points.Count < 3 || link?.GetPoints() == null || link.GetPoints().Count < 2)
            yield break;

        var polyline = zone.Points;
        var cumulativeDistancesList = link.GetPoints();

        var intersectionParamList = new List<double>();
        var paramUpto = 0.0;

        for (var i = 1; i < cumulativeDistancesList.Count; i++)
        {
            var segmentVector = cumulativeDistancesList[i] - cumulativeDistancesList[i - 1];

            var segmentLength = segmentVector.Length;
            // Zero-length segments are skipped, so they add nothing to paramUpto.
            if (segmentLength < 1e-9)
                continue;

            for (var j = 0; j < polyline.Count; j++)
            {
                var intersectionPoint = RoadGeometry.IntersectSegments(cumulativeDistancesList[i - 1], cumulativeDistancesList[i], polyline[j], polyline[(j + 1) % polyline.Count]);
                
                if (intersectionPoint.HasValue)
                {
                    // Distance along the whole link is the length of the earlier segments plus the
                    // offset within this segment.
                    intersectionParamList.Add(paramUpto + (intersectionPoint.Value - cumulativeDistancesList[i - 1]).Length);
                }
            }

            paramUpto += segmentLength;
        }

        var adjustedIntersections = new List<double>();
        // Sorting and merging hits closer than 1e-6 removes duplicates, such as when the link
        // passes through a polygon vertex shared by two edges.
        foreach (var param in intersectionParamList.OrderBy(p => p))
            if (adjustedIntersections.Count == 0 || param - adjustedIntersections.Last() > 1e-6)
                adjustedIntersections.Add(param);
        for (var scanIndex = 0; scanIndex < adjustedIntersections.Count; scanIndex++)
        {
            var startParam = adjustedIntersections[scanIndex];
            // Steps back by at most 1, or by half the gap to the previous crossing (or to 0);
            // crossings at 4 and 5 give 5 - min(1, 0.5) = 4.5, so a sample never passes a
            // neighbouring crossing.
            var startSlightlyMovedBackward = startParam - Math.Min(1.0, (startParam - (scanIndex == 0 ? 0 : adjustedIntersections[scanIndex - 1])) / 2);
            var startSlightlyMovedForward = startParam + Math.Min(1.0, ((scanIndex == adjustedIntersections.Count - 1 ? paramUpto : adjustedIntersections[scanIndex + 1]) - startParam) / 2);
            var startPoint = RoadGeometry.GetPointAtDistance(cumulativeDistancesList, startParam);
            var startSlightlyMovedBackwardPoint = RoadGeometry.GetPointAtDistance(cumulativeDistancesList, startSlightlyMovedBackward);
            var startSlightlyMovedForwardPoint = RoadGeometry.GetPointAtDistance(cumulativeDistancesList, startSlightlyMovedForward);

            // A zero step, as at a crossing at the very start or end of the link, counts as
            // inside.
            var startSlightlyMovedBackwardIsInside = startSlightlyMovedBackward == startParam || RoadGeometry.IsPointInPolygon(startSlightlyMovedBackwardPoint, polyline);
            var startSlightlyMovedForwardIsInside = startSlightlyMovedForward == startParam || RoadGeometry.IsPointInPolygon(startSlightlyMovedForwardPoint, polyline);
            // Equal results on both sides mean the link only touches the border here, so no
            // direction is produced.
            if (startSlightlyMovedBackwardIsInside == startSlightlyMovedForwardIsInside)
                continue;

            // The vector runs from the crossing to whichever sample lies outside.
            var assumedDirectionVector = (startSlightlyMovedBackwardIsInside ? startSlightlyMovedForwardPoint : startSlightlyMovedBackwardPoint) - startPoint;
            if (assumedDirectionVector.LengthSquared < 1e-12)
                continue;

            assumedDirectionVector.Normalize();
            yield return assumedDirectionVector;
        }
    }
}
