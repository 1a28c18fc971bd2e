/*
 * Builds a route's point path by joining trimmed sections of each road's polyline, finds where two
 * paths meet, and measures how far along a path a point lies. IdParser turns space-separated ID
 * text into longs for those routines and joins IDs back into text. SimulationRecord holds one
 * evaluation row. RouteLink stores a route link's start and end values and two lists of
 * RunOptions, which it searches and summarizes. Geometry matching uses a fixed 1e-06 tolerance
 * throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using VHelper;

internal static class RouteGeometry
{
    /// <summary>
    /// Any ID missing from the network, or any road whose polyline has fewer than two points,
    /// clears pts and returns false. A link between connectors is trimmed to run from the previous
    /// connector's to-position to the next connector's from-position. For example, a link of length
    /// 100 after a connector ending at 20 and before one starting at 80 adds only the section from
    /// 20 to 80.
    /// </summary>
    public static bool BuildRoutePoints(VISSIMNetwork net, string s, out List<Point> pts)
    {
        pts = new List<Point>();
        if (net == null || string.IsNullOrWhiteSpace(s)) return false;
        if (!IdParser.TryParseIdList(s, out var ids)) return false;
        for (int i = 0; i < ids.Count; i++)
        {
            long id = ids[i];
            if (!net.TryGetRoad(id, out var r) || r.GetPolyline() == null || r.GetPolyline().Count < 2) { pts.Clear(); return false; }
            double from = 0, to = r.Length;
            if (net.IsLink(id))
            {
                if (i > 0 && net.IsConnector(ids[i - 1])) from = net.Connectors[ids[i - 1]].EndDistance();
                if (i < ids.Count - 1 && net.IsConnector(ids[i + 1])) to = net.Connectors[ids[i + 1]].StartDistance();
            }
            AppendLinkSection(pts, r, from, to);
        }
        return pts.Count >= 2;
    }
    public static Point? FirstIntersection(List<Point> first, List<Point> second)
    {
        if (first == null || first.Count < 2 || second == null || second.Count < 2) return null;
        // Returns the first point that RoadGeometry.ComputeMiteredOffsetPoints gives for the two
        // paths, or null when it gives none.
        var r = RoadGeometry.ComputeMiteredOffsetPoints(first, second, false);
        return r.Count == 0 ? null : r[0];
    }
    public static double DistanceAlongRoute(IList<Point> p, Point q)
    {
        if (p == null || p.Count < 2) return 0;
        double start = 0;
        for (int i = 0; i < p.Count - 1; i++)
        {
            Point s = p[i], e = p[i + 1]; Vector v = e - s; double l = v.Length;
            // Zero-length segments are skipped and add no length.
            if (l <= 1e-06) continue;
            double t = Vector.Multiply(q - s, v) / v.LengthSquared;
            if (t >= -1e-06 && t <= 1.000001) { t = Math.Max(0, Math.Min(1, t)); Point n = s + v * t; if ((q - n).Length <= 1e-06) return start + l * t; }
            start += l;
        }
        return start;
    }
    private static void AppendLinkSection(ICollection<Point> o, LinkModel r, double start, double end)
    {
        // Start is clamped to [0,total] and end to [start,total], so reversed bounds give a single
        // point.
        double total = RoadGeometry.GetPolylineLength(r.GetPolyline()), s = Math.Max(0, Math.Min(total, start)), e = Math.Max(s, Math.Min(total, end));
        AppendPoint(o, r.GetPointAtDistance(s)); double acc = 0;
        // Only interior vertices strictly between the bounds are added. With vertices at
        // cumulative 0, 30, 60 and 100 and bounds 20 to 80, the output is the point at 20,
        // vertices 30 and 60, and the point at 80.
        for (int i = 1; i < r.GetPolyline().Count - 1; i++) { acc += RoadGeometry.GetDistance(r.GetPolyline()[i - 1], r.GetPolyline()[i]); if (acc > s + 1e-06 && acc < e - 1e-06) AppendPoint(o, r.GetPolyline()[i]); }
        AppendPoint(o, r.GetPointAtDistance(e));
    }
    private static void AppendPoint(ICollection<Point> o, Point p)
    {
        var last = o.Count == 0 ? (Point?)null : o.Last();
        // Drops a point equal to the previous one, so a shared end between adjacent sections
        // appears only once.
        if (!last.HasValue || (last.Value - p).Length > 1e-06) o.Add(p);
    }
}

public sealed class SimulationRecord
{
    public string SimRun { get; set; }
    public long ID { get; set; }
    public int StartTime { get; set; }
    public int EndTime { get; set; }
    public long Vehicles { get; set; }
    public double? TravelTime { get; set; }
    public double? Distance { get; set; }
    /// <summary>
    /// Every field is joined by the same separator. A null TravelTime or Distance prints as empty.
    /// </summary>
    public override string ToString() =>
        SimRun + RuntimeGuard.Lookup(1924639647) + ID + RuntimeGuard.Lookup(1924639647) + StartTime + RuntimeGuard.Lookup(1924639647) + EndTime + RuntimeGuard.Lookup(1924639647) + Vehicles + RuntimeGuard.Lookup(1924639647) + TravelTime + RuntimeGuard.Lookup(1924639647) + Distance;
}

internal static class IdParser
{
    private static readonly char[] separators = { ' ' };

    /// <summary>
    /// Null is treated as empty, and runs of spaces produce no empty entries.
    /// </summary>
    internal static string[] SplitIds(string text) => (text ?? string.Empty).Split(separators, System.StringSplitOptions.RemoveEmptyEntries);

    internal static bool TryParseId(string text, out long id)
    {
        return long.TryParse(text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out id);
    }

    internal static long ParseId(string text)
    {
        if (!TryParseId(text, out long x)) throw new System.FormatException(RuntimeGuard.Lookup(1924428917) + text + RuntimeGuard.Lookup(1924345213));
        return x;
    }

    internal static System.Collections.Generic.List<long> ParseIdList(string text)
    {
        return ParseIds(SplitIds(text));
    }

    internal static System.Collections.Generic.List<long> ParseIds(System.Collections.Generic.IEnumerable<string> items)
    {
        // ToList forces the parse, so a bad item throws FormatException before any list is
        // returned.
        return items.Select(ParseId).ToList();
    }

    internal static bool TryParseIdList(string text, out System.Collections.Generic.List<long> ids)
    {
        ids = new System.Collections.Generic.List<long>();
        foreach (var i in SplitIds(text))
        {
            if (!TryParseId(i, out var j)) { ids.Clear(); return false; }
            ids.Add(j);
        }
        return ids.Count > 0;
    }

    internal static string JoinIds(System.Collections.Generic.IEnumerable<long> ids)
    {
        // A null sequence yields an empty string.
        return string.Join(RuntimeGuard.Lookup(1924540373), (ids ?? System.Linq.Enumerable.Empty<long>()).Select(i => i.ToString(System.Globalization.CultureInfo.InvariantCulture)));
    }

    internal static System.Collections.Generic.HashSet<long> LinkIdsOnNetwork(global::VHelper.VISSIMNetwork network, string text)
    {
        var s = new System.Collections.Generic.HashSet<long>();
        if (network == null || !TryParseIdList(text, out var i)) return s;
        foreach (long j in i) if (network.IsLink(j)) s.Add(j);
        return s;
    }
}
