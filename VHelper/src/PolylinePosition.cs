/*
 * Maps between points in the plane and distances along a link's path, which GetDistancePoints
 * supplies as points keyed by cumulative distance in ascending key order. Project searches every
 * segment for the one nearest a given point and turns that hit into a distance and an offset.
 * PointAtDistance walks the same keys to interpolate the point and unit heading at a distance. The
 * struct is an immutable result, and its default value, with no link, means no projection was
 * found.
 */
using System;
using System.Collections.Generic;
using System.Windows;

internal struct PolylinePosition
{
    private readonly LinkModel link;
    private readonly double distance;
    private readonly double offset;

    public PolylinePosition(LinkModel link, double distance, double offset)
    {
        this.link = link;
        this.distance = distance;
        this.offset = offset;
    }

    public LinkModel GetPolyline()
    {
        return link;
    }

    public double Distance
    {
        get { return distance; }
    }

    public double GetOffset()
    {
        return offset;
    }

    /// <summary>
    /// True for the default value that Project returns when the link is null, has fewer than two
    /// points or has only zero-length segments.
    /// </summary>
    public bool IsNull()
    {
        return GetPolyline() == null;
    }

    public static PolylinePosition Project(LinkModel link, Point point)
    {
        SortedList<double, Point> points = link?.GetDistancePoints();
        if (points == null || points.Count < 2)
        {
            return default(PolylinePosition);
        }

        double bestOffset = double.MaxValue;
        double bestDistance = 0d;
        for (int i = 1; i < points.Count; i++)
        {
            Point start = points.Values[i - 1];
            Point end = points.Values[i];
            Vector segment = end - start;
            if (segment.LengthSquared <= 0d)
            {
                continue;
            }

            Point closest;
            double offset = RoadGeometry.GetDistanceToSegment(point, start, end, out closest);
            // The strict comparison keeps the earlier segment when two are equally near, as at a
            // shared vertex.
            if (offset >= bestOffset)
            {
                continue;
            }

            bestOffset = offset;
            // Projects the closest point onto the segment and clamps the ratio to 0..1. For keys 0
            // and 10 with the closest point 30% along, the distance is 0 + 0.3 × 10 = 3.
            double fraction = Math.Max(0d, Math.Min(1d, Vector.Multiply(closest - start, segment) / segment.LengthSquared));
            bestDistance = points.Keys[i - 1] + fraction * (points.Keys[i] - points.Keys[i - 1]);
        }

        return bestOffset != double.MaxValue
            ? new PolylinePosition(link, bestDistance, bestOffset)
            : default(PolylinePosition);
    }

    public static Point PointAtDistance(LinkModel link, double distance)
    {
        Vector direction;
        return PointAtDistance(link, distance, out direction);
    }

    public static Point PointAtDistance(LinkModel link, double distance, out Vector direction)
    {
        SortedList<double, Point> points = link.GetDistancePoints();
        direction = new Vector(1d, 0d);
        if (points.Count == 0)
        {
            return default(Point);
        }

        if (points.Count == 1)
        {
            return points.Values[0];
        }

        // Stops at the first segment whose end key reaches the distance, or else at the last
        // segment. With keys 0, 10 and 20 and a distance of 15, the second segment yields its
        // midpoint. Clamping returns the first point for negative distances and the last point
        // past the end.
        for (int i = 1; i < points.Count; i++)
        {
            if (points.Keys[i] < distance && i < points.Count - 1)
            {
                continue;
            }

            Point start = points.Values[i - 1];
            Point end = points.Values[i];
            double length = points.Keys[i] - points.Keys[i - 1];
            double fraction = length <= 0d ? 0d : Math.Max(0d, Math.Min(1d, (distance - points.Keys[i - 1]) / length));
            if ((end - start).LengthSquared > 0d)
            {
                direction = end - start;
                direction.Normalize();
            }
            return start + (end - start) * fraction;
        }

        return points.Values[points.Count - 1];
    }

    // The names the map view's callers use for the members above.
    public LinkModel GetLink() => GetPolyline();
    public bool IsEmpty() => IsNull();
    public double GetLateralOffset() => GetOffset();
    public static PolylinePosition FromPoint(LinkModel link, Point point) => Project(link, point);
    public static Point GetPoint(LinkModel link, double distance, out Vector direction) => PointAtDistance(link, distance, out direction);
}
