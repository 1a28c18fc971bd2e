/*
 * Builds one point list along a chain of network items named by ids, and measures positions along
 * polylines. TryBuildPath parses the id text, looks each id up in the network and adds a section
 * of that item's polyline through AppendSection. AppendSection uses AddPointIfNew, so a point
 * shared by consecutive sections appears once. Any unknown id, or a polyline with fewer than two
 * points, discards the whole path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

using VHelper;

internal static class PathBuilder {
    public static bool TryBuildPath(VISSIMNetwork network, string idText, out List<Point> points) {
        points = new List<Point>();
        if (network == null || string.IsNullOrWhiteSpace(idText))
            return false;
        if (!TryParseIds(idText, out var ids))
            return false;

        for (int i = 0; i < ids.Count; i++) {
            long id = ids[i];
            if (!network.LinkConnectorsDict.TryGetValue(id, out LinkModel item) || item.GetPolyline() == null || item.GetPolyline().Count < 2) {
                points.Clear();
                return false;
            }

            double start = 0;
            double end = item.Length;
            // A link next to a connector is cut from the previous connector's GetSpeed value to
            // the next connector's GetPosition value; other items contribute their full length.
            if (network.IsLink(id)) {
                if (i > 0 && network.IsConnector(ids[i - 1]))
                    start = network.Connectors[ids[i - 1]].GetSpeed();
                if (i < ids.Count - 1 && network.IsConnector(ids[i + 1]))
                    end = network.Connectors[ids[i + 1]].GetPosition();
            }
            AppendSection(points, item, start, end);
        }
        // Deduplication can leave fewer than two points, and that counts as failure.
        return points.Count >= 2;
    }

    public static Point? FindIntersection(List<Point> first, List<Point> second) {
        if (first == null || first.Count < 2 || second == null || second.Count < 2)
            return null;
        List<Point> intersections = GeometryHelper.ComputeMiteredOffsetPoints(first, second, false);
        return intersections.Count != 0 ? intersections[0] : null;
    }

    /// <summary>
    /// Returns the distance along the polyline to the first segment the point lies on within 1e-6,
    /// or the full length if none. Example: for (0,0),(10,0),(10,10) and point (10,4), segment one
    /// misses and segment two has t = 0.4, giving 10 + 4 = 14.
    /// </summary>
    public static double ProjectOntoPolyline(IList<Point> polyline, Point point) {
        if (polyline == null || polyline.Count < 2)
            return 0;

        double distance = 0;
        for (int i = 0; i < polyline.Count - 1; i++) {
            Point start = polyline[i];
            Vector segment = polyline[i + 1] - start;
            double segmentLength = segment.Length;
            if (segmentLength <= 1e-06)
                continue;

            double t = Vector.Multiply(point - start, segment) / segment.LengthSquared;
            if (t >= -1e-06 && t <= 1.000001) {
                double clamped = Math.Max(0, Math.Min(1, t));
                Point projected = start + segment * clamped;
                if ((point - projected).Length <= 1e-06)
                    return distance + segmentLength * clamped;
            }
            distance += segmentLength;
        }
        return distance;
    }

    /// <summary>
    /// Splits on commas, semicolons and whitespace, so "1, 2;3" gives 1, 2, 3; any non-integer
    /// token or empty input fails.
    /// </summary>
    private static bool TryParseIds(string text, out List<long> ids) {
        ids = new List<long>();
        string[] parts = text.Split(new[] { ',', ';', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string part in parts) {
            if (!long.TryParse(part, NumberStyles.Integer, CultureInfo.InvariantCulture, out long id)) {
                ids.Clear();
                return false;
            }
            ids.Add(id);
        }
        return ids.Count > 0;
    }

    /// <summary>
    /// Clamps the range into the polyline, then adds the start point, the interior vertices
    /// strictly inside the range and the end point. An end before the start collapses to one point.
    /// </summary>
    private static void AppendSection(ICollection<Point> points, LinkModel item, double start, double end) {
        double totalLength = GeometryHelper.GetPolylineLength(item.GetPolyline());
        double from = Math.Max(0, Math.Min(totalLength, start));
        double to = Math.Max(from, Math.Min(totalLength, end));
        AddPointIfNew(points, item.GetPointAtDistance(from));

        double distance = 0;
        for (int i = 1; i < item.GetPolyline().Count - 1; i++) {
            distance += GeometryHelper.GetDistance(item.GetPolyline()[i - 1], item.GetPolyline()[i]);
            if (distance > from + 1e-06 && distance < to - 1e-06)
                AddPointIfNew(points, item.GetPolyline()[i]);
        }
        AddPointIfNew(points, item.GetPointAtDistance(to));
    }

    private static void AddPointIfNew(ICollection<Point> points, Point point) {
        Point? last = points.Count != 0 ? points.Last() : null;
        if (!last.HasValue || (last.Value - point).Length > 1e-06)
            points.Add(point);
    }
}
