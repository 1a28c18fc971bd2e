/*
 * Lays a drawn height profile onto network links and turns it into new point heights and grades.
 * The profile is converted to canvas points, FindCrossingPoints matches each point to nearby links
 * that run along or against it, and BuildFieldHeightRows turns those matches into averaged heights
 * and grades for every link point. Each crossing's index points back into the same profile list,
 * so the profile order must not change between these calls. GroupHeightsByRoad then indexes the
 * resulting heights by link and point. PathRecord and SegmentPoint are plain holders for route
 * path and segment position data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using VHelper;

/// <summary>
/// Immutable pair of a segment ID and a distance.
/// </summary>
public sealed class SegmentPoint
{
    private readonly long segmentId;
    private readonly double distance;

    public SegmentPoint(long segmentId, double distance)
    {
        this.segmentId = segmentId;
        this.distance = distance;
    }

    public long GetSegmentId() => segmentId;

    public double Distance => distance;
}

/// <summary>
/// Mutable record of one route path: its key, entry and exit labels, start and end time and
/// distance, optional overrides, retained path IDs and a speed profile.
/// </summary>
public sealed partial class PathRecord
{
    /// <summary>
    /// Uses ordinal comparison, so keys that differ only in case or culture stay distinct.
    /// </summary>
    private readonly HashSet<string> keyIndex = new HashSet<string>(StringComparer.Ordinal);
    /// <summary>
    /// Returned by reference from GetRouteSteps, so callers edit this list in place.
    /// </summary>
    private readonly List<RouteDecision> routeSteps = new List<RouteDecision>();
    private string key;
    private string entryDisplay;
    private string exitDisplay;
    private string vehicleClasses;
    private long startTime;
    private double startDistance;
    private long endTime;
    private double endDistance;
    private long? overrideStart;
    private long? overrideEnd;
    /// <summary>
    /// Unlike the readonly collections, this list can be replaced through SetRetainedPaths.
    /// </summary>
    private List<long> retainedPaths = new List<long>();
    /// <summary>
    /// Being sorted, the profile is always listed in ascending key order by SpeedProfileDisplay.
    /// </summary>
    private readonly SortedDictionary<int, double> speedProfile = new SortedDictionary<int, double>();

    internal HashSet<string> GetKeyIndex() => keyIndex;
    internal List<RouteDecision> GetRouteSteps() => routeSteps;

    public string Key { get => key; set => key = value; }
    public string EntryDisplay { get => entryDisplay; set => entryDisplay = value; }
    public string ExitDisplay { get => exitDisplay; set => exitDisplay = value; }
    public string VehicleClasses { get => vehicleClasses; set => vehicleClasses = value; }
    public long GetStartTime() => startTime; public void SetStartTime(long a) => startTime = a;
    public double GetStartDistance() => startDistance; public void SetStartDistance(double a) => startDistance = a;
    public long GetEndTime() => endTime; public void SetEndTime(long a) => endTime = a;
    public double GetEndDistance() => endDistance; public void SetEndDistance(double a) => endDistance = a;
    public long? GetOverrideStart() => overrideStart; public void SetOverrideStart(long? a) => overrideStart = a;
    public long? GetOverrideEnd() => overrideEnd; public void SetOverrideEnd(long? a) => overrideEnd = a;
    public List<long> GetRetainedPaths() => retainedPaths; public void SetRetainedPaths(List<long> a) => retainedPaths = a;
    public SortedDictionary<int, double> GetSpeedProfile() => speedProfile;
    /// <summary>
    /// Counts distinct keys in the ordinal key set.
    /// </summary>
    public int KeyCount => GetKeyIndex().Count;
    /// <summary>
    /// The separator between the entry and exit labels comes from RuntimeGuard.Lookup, not from a
    /// literal.
    /// </summary>
    public string RouteLabel => EntryDisplay + RuntimeGuard.Lookup(1924536446) + ExitDisplay;
    public string RetainedPathDisplay => string.Join(RuntimeGuard.Lookup(1924540373), GetRetainedPaths());
    /// <summary>
    /// Formats each entry as key:value with up to 11 decimals and no trailing zeros, in ascending
    /// key order.
    /// </summary>
    public string SpeedProfileDisplay => string.Join(RuntimeGuard.Lookup(1924560001), GetSpeedProfile().Select(item => $"{item.Key}:{item.Value:0.###########}"));
}

public static partial class RoadGeometry2
{
    /// <summary>
    /// Keeps the profile order, so canvas point i belongs to profile[i], which is the index
    /// FindCrossingPoints records and InterpolateHeight reads back.
    /// </summary>
    public static List<Point> ToCanvasPoints(VISSIMNetwork network, IList<FlowMetrics> profile)
    {
        return profile.Select(item => network.Frame.ToRelative(item.GetLowerLimit(), item.GetUpperLimit())).ToList();
    }

    /// <summary>
    /// Keeps only connectors that are SegmentProfile instances, sorted by ascending ID.
    /// </summary>
    public static List<LinkModel> GetOrderedConnectors(VISSIMNetwork network)
    {
        return network.LinkConnectorsDict.Values.Where(link => link is SegmentProfile).OrderBy(link => link.ID).ToList();
    }

    /// <summary>
    /// For each path point, finds the nearest link segment running the same way and the nearest
    /// running the opposite way, both within tolerance. The same-way match is always added, and the
    /// opposite one only when includeOpposite is set.
    /// </summary>
    public static List<VehicleSnapshot> FindCrossingPoints(IEnumerable<LinkModel> links, IList<Point> path, double tolerance, bool includeOpposite)
    {
        var crossings = new List<VehicleSnapshot>();
        // A tangent needs at least two points, and a tolerance of zero or less could never match,
        // so both cases give an empty list.
        if (path.Count < 2 || tolerance <= 0)
            return crossings;
        // The path's bounding box, widened by the tolerance, is used to drop links that cannot
        // come near any path point.
        var minX = path.Min(p => p.X) - tolerance;
        var maxX = path.Max(p => p.X) + tolerance;
        var minY = path.Min(p => p.Y) - tolerance;
        var maxY = path.Max(p => p.Y) + tolerance;
        // Builds each link's 2D geometry once and keeps only links whose box overlaps the widened
        // path box.
        var candidates = links
            .Select(link => new LinkGeometry(link))
            .Where(item => maxX >= item.MinX && minX <= item.MaxX && maxY >= item.MinY && minY <= item.MaxY)
            .ToList();
        // About 0.707; a segment must lie within 45 degrees of the path direction or of its
        // reverse to count.
        var cosAngle = Math.Cos(45 * Math.PI / 180);

        for (var i = 0; i < path.Count; i++)
        {
            // Central difference of the neighbouring points; the first and last points use a
            // one-sided difference.
            var tangent = path[Math.Min(i + 1, path.Count - 1)] - path[Math.Max(i - 1, 0)];
            // Repeated points give a zero tangent with no direction, so they get no crossing.
            if (tangent.Length < 0.0000000010)
                continue;
            tangent.Normalize();
            // left holds the best same-direction match and right the best opposite-direction match
            // for this point, across all candidate links.
            VehicleSnapshot left = null;
            VehicleSnapshot right = null;
            foreach (var item in candidates)
            {
                // Per-point box test that skips links whose widened box does not contain this
                // point.
                if (path[i].X < item.MinX - tolerance ||
                    path[i].X > item.MaxX + tolerance ||
                    path[i].Y < item.MinY - tolerance ||
                    path[i].Y > item.MaxY + tolerance)
                    continue;
                for (var s = 0; s + 1 < item.Points.Count; s++)
                {
                    var segment = item.Points[s + 1] - item.Points[s];
                    var segmentLength = segment.Length;
                    if (segmentLength < 0.0000000010)
                        continue;
                    // Projection parameter of the point onto the segment, clamped to 0..1 so the
                    // nearest point stays on the segment.
                    var t = Math.Max(0, Math.Min(1, ((path[i] - item.Points[s]) * segment) / (segmentLength * segmentLength)));
                    // Perpendicular distance, or distance to the nearer end when the projection
                    // was clamped.
                    var distance = (path[i] - (item.Points[s] + t * segment)).Length;
                    if (distance > tolerance)
                        continue;
                    // Cosine of the angle between segment and path, since the tangent is unit
                    // length: +1 means the same direction, -1 the opposite.
                    var normal = (segment * tangent) / segmentLength;
                    // True when the segment runs against the path within 45 degrees. Segments more
                    // than 45 degrees off either way are skipped on the next line.
                    var onCenterline = normal <= -cosAngle;
                    if (!onCenterline && normal < cosAngle)
                        continue;
                    // A new match replaces the stored one only when it is strictly closer; the
                    // stored distance is kept in Speed.
                    var target = onCenterline ? right : left;
                    if (target != null && target.GetSpeed() <= distance)
                        continue;
                    var candidate = new VehicleSnapshot();
                    candidate.SetIndex(i);
                    // The link ID is stored through SetTimestamp and later read back with
                    // GetTimestamp to group crossings by link.
                    candidate.SetTimestamp(item.Link.ID);
                    // Distance along the link: length up to the segment start plus the projected
                    // part of this segment.
                    candidate.Position = item.CumulativeLengths[s] + t * segmentLength;
                    candidate.SetSpeed(distance);
                    candidate.SetActive(onCenterline);
                    if (onCenterline)
                        right = candidate;
                    else
                        left = candidate;
                }
            }
            // Each path point yields at most one same-direction and one opposite-direction
            // crossing.
            if (left != null)
                crossings.Add(left);
            if (includeOpposite && right != null)
                crossings.Add(right);
        }
        return crossings;
    }

    /// <summary>
    /// Builds one row per link point that the profile covers, with the averaged height less
    /// baseHeight and the grade to the next point. Profile GetMinValue acts as the lookup key and
    /// GetMaxValue as the value.
    /// </summary>
    public static List<FieldHeightRow> BuildFieldHeightRows(IEnumerable<LinkModel> links, IList<VehicleSnapshot> crossings, IList<FlowMetrics> profile, double baseHeight, double tolerance, double unitScale)
    {
        var rows = new List<FieldHeightRow>();
        if (profile.Count == 0)
            return rows;
        // Groups crossings by link ID; links with no crossing get no rows.
        var crossingsByRoad = crossings.GroupBy(crossing => crossing.GetTimestamp())
            .ToDictionary(group => group.Key, group => group.ToList());
        foreach (var road in links)
        {
            if (!crossingsByRoad.TryGetValue(road.ID, out var roadCrossings))
                continue;
            var geometry = new LinkGeometry(road);
            var positions = geometry.CumulativeLengths;
            var pointCount = geometry.Points.Count;
            var z = new double[pointCount];
            var counts = new int[pointCount];
            // Each unbroken run of path indices is one pass of the path over the link. Passes are
            // interpolated on their own and their heights summed, then averaged per point.
            foreach (var connectedCrossings in SplitCrossingGroups(roadCrossings))
            {
                // InterpolateHeight needs crossings sorted by position along the link.
                var ordered = connectedCrossings.OrderBy(crossing => crossing.Position).ToList();
                for (var i = 0; i < pointCount; i++)
                {
                    // Null when this link point lies outside the pass's span plus tolerance.
                    var layer = InterpolateHeight(ordered, positions[i], profile, tolerance);
                    if (!layer.HasValue)
                        continue;
                    // Turns the interpolated profile key into a height value from the profile.
                    z[i] += InterpolateElevation(profile, layer.Value);
                    counts[i]++;
                }
            }
            // Only points covered by at least one pass get a height, rounded to 3 decimals.
            var averageZ = new double?[pointCount];
            for (var i = 0; i < pointCount; i++)
                if (counts[i] > 0)
                    averageZ[i] = Math.Round(z[i] / counts[i] - baseHeight, 3);
            // Each row's grade reaches forward to the next point. If that point has no new height,
            // its original Z stands in.
            for (var i = 0; i < pointCount; i++)
            {
                if (!averageZ[i].HasValue)
                    continue;
                double? grade = null;
                if (i + 1 < pointCount)
                {
                    // E.g. positions 0 and 50 with heights 10.0 and 11.0 give (11.0 - 10.0) / 50 *
                    // 100 = 2.00 percent.
                    var length = positions[i + 1] - positions[i];
                    var z0 = averageZ[i + 1] ?? road.GetPoints3D()[i + 1].GetZ();
                    // Zero-length steps from repeated points get no grade, which avoids a division
                    // by zero.
                    if (length > 0.0000010000)
                        grade = Math.Round((z0 - averageZ[i].Value) / length * 100, 2);
                }
                rows.Add(new FieldHeightRow {
                    RoadId = road.ID,
                    IsConnector = road is SegmentProfile,
                    PointIndex = i,
                    PositionM = positions[i],
                    ZBeforeM = road.GetPoints3D()[i].GetZ(),
                    ZAfterM = averageZ[i].Value,
                    GradePct = grade,
                    UnitScale = unitScale
                });
            }
        }
        return rows;
    }

    /// <summary>
    /// Indexes the new heights by link ID and point index. Rows with link ID 0 or less are skipped,
    /// and a later row with the same link and point overwrites an earlier one.
    /// </summary>
    public static Dictionary<long, IDictionary<int, double>> GroupHeightsByRoad(IEnumerable<FieldHeightRow> rows)
    {
        var result = new Dictionary<long, IDictionary<int, double>>();
        foreach (var row in rows.Where(row => row.RoadId > 0))
        {
            if (!result.TryGetValue(row.RoadId, out var slope))
                result[row.RoadId] = slope = new Dictionary<int, double>();
            slope[row.PointIndex] = row.ZAfterM;
        }
        return result;
    }

    /// <summary>
    /// Splits crossings into runs of consecutive path indices. E.g. indices 3,4,4,5,9,10 give
    /// [3,4,4,5] and [9,10]; the same-direction and opposite crossings of one point stay in the
    /// same run.
    /// </summary>
    private static IEnumerable<List<VehicleSnapshot>> SplitCrossingGroups(List<VehicleSnapshot> crossings)
    {
        var run = new List<VehicleSnapshot>();
        foreach (var crossing in crossings.OrderBy(crossing => crossing.GetIndex()))
        {
            // A gap of more than one index means the path left the link, which starts a new run.
            if (run.Count > 0 && crossing.GetIndex() > run[run.Count - 1].GetIndex() + 1)
            {
                yield return run;
                run = new List<VehicleSnapshot>();
            }
            run.Add(crossing);
        }
        if (run.Count > 0)
            yield return run;
    }

    /// <summary>
    /// Maps a position along the link to a profile key by linear interpolation between the
    /// crossings on either side. Positions up to tolerance past either end are extrapolated, and
    /// positions further out give null.
    /// </summary>
    private static double? InterpolateHeight(List<VehicleSnapshot> crossings, double position, IList<FlowMetrics> profile, double tolerance)
    {
        var first = crossings[0];
        var last = crossings[crossings.Count - 1];
        if (position < first.Position - tolerance || position > last.Position + tolerance)
            return null;
        // The first crossing's direction flag sets the slope for extrapolation: keys fall along
        // the link when the path runs against it and rise when it runs the same way.
        var direction = first.IsActive() ? -1D : 1D;
        // A run of one crossing always ends here or in the next branch, so the search loop below
        // never sees a single element.
        if (position <= first.Position)
            return profile[first.GetIndex()].GetMinValue() + (position - first.Position) * direction;
        if (position >= last.Position)
            return profile[last.GetIndex()].GetMinValue() + (position - last.Position) * direction;

        // position lies strictly between the first and last positions here, so the search stops at
        // the first crossing at or past it.
        var right = 1;
        while (crossings[right].Position < position)
            right++;
        var left = crossings[right - 1];
        var next = crossings[right];
        // Equal positions give parameter 0 and avoid a division by zero. E.g. crossings at 10 (key
        // 100) and 30 (key 120) with position 20 give 0.5 and key 110.
        var parameter = next.Position > left.Position ? (position - left.Position) / (next.Position - left.Position) : 0D;
        return profile[left.GetIndex()].GetMinValue() + parameter * (profile[next.GetIndex()].GetMinValue() - profile[left.GetIndex()].GetMinValue());
    }

    /// <summary>
    /// Piecewise linear lookup of a profile value for an input key, with the result clamped at both
    /// ends. It needs a non-empty profile sorted ascending by GetMinValue.
    /// </summary>
    internal static double InterpolateElevation(IList<FlowMetrics> roadNetworkSourceProfileSnapshots, double inputMeters)
    {
        // Inputs outside the key range take the first or last value instead of extrapolating.
        if (inputMeters <= roadNetworkSourceProfileSnapshots[0].GetMinValue())
            return roadNetworkSourceProfileSnapshots[0].GetMaxValue();
        if (inputMeters >= roadNetworkSourceProfileSnapshots[roadNetworkSourceProfileSnapshots.Count - 1].GetMinValue())
            return roadNetworkSourceProfileSnapshots[roadNetworkSourceProfileSnapshots.Count - 1].GetMaxValue();
        // Binary search that keeps key[low] <= input < key[high] until the two indices are
        // adjacent.
        var low = 0;
        var high = roadNetworkSourceProfileSnapshots.Count - 1;
        while (high - low > 1)
        {
            var middle = (low + high) / 2;
            if (roadNetworkSourceProfileSnapshots[middle].GetMinValue() <= inputMeters)
                low = middle;
            else
                high = middle;
        }
        // E.g. keys 0 and 100 with values 5 and 15 and an input of 25 give t = 0.25 and a value of
        // 7.5.
        var span = roadNetworkSourceProfileSnapshots[high].GetMinValue() - roadNetworkSourceProfileSnapshots[low].GetMinValue();
        // Equal neighbouring keys give the low value and avoid a division by zero.
        var t = span > 0 ? (inputMeters - roadNetworkSourceProfileSnapshots[low].GetMinValue()) / span : 0;
        return roadNetworkSourceProfileSnapshots[low].GetMaxValue() + t * (roadNetworkSourceProfileSnapshots[high].GetMaxValue() - roadNetworkSourceProfileSnapshots[low].GetMaxValue());
    }

    /// <summary>
    /// 2D view of a link: its points without Z, the running length to each point and its bounding
    /// box.
    /// </summary>
    private sealed class LinkGeometry
    {
        public readonly LinkModel Link;
        public readonly List<Point> Points;
        public readonly double[] CumulativeLengths;
        public readonly double MinX, MaxX, MinY, MaxY;

        public LinkGeometry(LinkModel link)
        {
            Link = link;
            // Drops Z, so all distances and lengths here are horizontal.
            Points = link.GetPoints3D().Select(p => new Point(p.X, p.GetY())).ToList();
            CumulativeLengths = new double[Points.Count];
            // CumulativeLengths[0] stays 0, and each entry adds the straight-line length of the
            // step before it.
            for (var i = 1; i < Points.Count; i++)
                CumulativeLengths[i] = CumulativeLengths[i - 1] + (Points[i] - Points[i - 1]).Length;
            MinX = Points.Min(p => p.X);
            MaxX = Points.Max(p => p.X);
            MinY = Points.Min(p => p.Y);
            MaxY = Points.Max(p => p.Y);
        }
    }
}
