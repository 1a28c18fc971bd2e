/*
 * Turns simulated vehicle paths, each a list of link and connector IDs, into turning movements at
 * chosen node polygons and matches them to turn counts. BuildMovements trims each path, finds the
 * stretch that crosses each node, and keeps one RoadLink per distinct node and stretch, recording
 * which path indices use it. Each movement's label comes from an upstream approach label or from
 * its approach bearing, plus a turn code taken from the angle between the incoming and outgoing
 * vectors. ApplyTurnCodes copies originalText into fallbackText, so it has to run after
 * AssignMovementLabels, and BuildMovementRecords reads only the isReversed and fallbackText values
 * that ApplyTurnCodes sets.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Point = System.Windows.Point;
using Vector = System.Windows.Vector;

internal static partial class ArterialMovementBuilder
{
    /// <summary>
    /// Four direction labels, used when none of a node's directions passes
    /// DiagramDrawing.MatchPrefix, and also the set that GetAllowedDirections filters, so this list
    /// is never empty.
    /// </summary>
    private static readonly string[] FallbackDirections =
    {
        RuntimeGuard.Lookup(1924536657),
        RuntimeGuard.Lookup(1924536643),
        RuntimeGuard.Lookup(1924536664),
        RuntimeGuard.Lookup(1924536650)
    };

    /// <summary>
    /// The codes ClassifyTurn returns, in the order the turn angle rises: below -45°, within ±45°,
    /// above 45°, and then the code chosen when DiagramDrawing.NeedsFlip holds.
    /// AssignMovementLabels relies on this order when it pairs codes with approaches sorted by mean
    /// angle.
    /// </summary>
    private static readonly string[] TurnCodes =
    {
        RuntimeGuard.Lookup(1924537021),
        RuntimeGuard.Lookup(1924560125),
        RuntimeGuard.Lookup(1924560101),
        RuntimeGuard.Lookup(1924556248)
    };

    /// <summary>
    /// Returns the movements sorted by node ID, then label text, entry element and SecondNodeId, so
    /// the output does not depend on dictionary order. A null network or null paths gives an empty
    /// list, and a path that touches no listed node adds nothing.
    /// </summary>
    internal static List<RoadLink> BuildMovements(
        VHelper.VISSIMNetwork network,
        IList<List<long>> paths,
        IEnumerable<long> nodeIds,
        Func<long, IEnumerable<string>> directionsOfNode,
        Func<long, double> referenceBearingOfNode,
        IReadOnlyDictionary<long, string> approachLabels)
    {
        string key;
        RoadLink movement;
        // Depends only on the approach labels, so it is computed once and shared by every
        // movement.
        List<string> allowedDirections = GetAllowedDirections(approachLabels);
        var movementsByKey = new Dictionary<string, RoadLink>(StringComparer.Ordinal);
        if (network == null || paths == null)
        {
            return new List<RoadLink>();
        }

        network.EnsureNodePathElementEntryIndexBuilt();
        // Duplicate IDs, unknown IDs and nodes without outline points are dropped, so the polygon
        // tests never run against an empty outline.
        var nodes = nodeIds
            .Distinct()
            .Select(c => network.Nodes.TryGetValue(c, out var found) ? found : null)
            .Where(c => c != null && c.Points != null && c.Points.Count > 0)
            .ToList();
        for (int pathIndex = 0; pathIndex < paths.Count; pathIndex++)
        {
            List<long> path = TrimPath(paths[pathIndex]);
            if (path == null || path.Count == 0)
            {
                continue;
            }

            foreach (Intersection node in nodes)
            {
                if (!FindMovementSpan(network, node, path, out int first, out int last))
                {
                    continue;
                }

                // The key is the node ID plus the exact link and connector sequence of the
                // crossing. Two paths that cross the same node the same way share one movement
                // even if they differ elsewhere.
                List<long> span = path.GetRange(first, last - first + 1);
                key = node.ID.ToString(CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924536365) + string.Join(RuntimeGuard.Lookup(1924540373), span);
                if (!movementsByKey.TryGetValue(key, out movement))
                {
                    // Geometry and labels are computed only from the first path that produces this
                    // key; later paths only add their index.
                    movement = BuildMovement(
                        network,
                        node,
                        path,
                        first,
                        last,
                        directionsOfNode(node.ID) ?? Enumerable.Empty<string>(),
                        referenceBearingOfNode?.Invoke(node.ID) ?? 0d,
                        approachLabels,
                        allowedDirections);
                    movementsByKey[key] = movement;
                }

                // Zero-based indexes into paths. ApplyTurnCodes matches manual approach indexes
                // against them, and ListUnusedCounts ignores movements whose list is empty.
                movement.orderedIndices.Add(pathIndex);
            }
        }

        return movementsByKey.Values.OrderBy(c => c.baseId).ThenBy(c => c.originalText, StringComparer.Ordinal).ThenBy(c => c.nodeIds[0]).ThenBy(c => c.SecondNodeId()).ToList();
    }

    /// <summary>
    /// Drops the first element when it appears again later, and drops the last element when it also
    /// appears earlier, at or after the new start. Example: [7,3,5,7] gives [3,5,7], and [2,5,9,5]
    /// gives [2,5,9]. Null lists and lists of fewer than two elements are returned as they are, and
    /// the same instance comes back when nothing is cut.
    /// </summary>
    private static List<long> TrimPath(List<long> path)
    {
        int start;
        int end;
        List<long> trimmed;
        if (path == null || path.Count < 2)
        {
            trimmed = path;
        }
        else
        {
            start = path.IndexOf(path[0], 1) > 0 ? 1 : 0;
            end = path.LastIndexOf(path[path.Count - 1], path.Count - 2) >= start ? path.Count - 1 : path.Count;
            trimmed = start == 0 && end == path.Count ? path : path.GetRange(start, end - start);
        }

        return trimmed;
    }

    /// <summary>
    /// Finds the first path element that touches the node, then the entry link (first) and exit
    /// link (last) of the crossing. The method returns false when nothing touches the node, when
    /// the element before a connector hit is not a link, or when no later link ends outside the
    /// polygon.
    /// </summary>
    private static bool FindMovementSpan(
        VHelper.VISSIMNetwork network,
        Intersection node,
        List<long> path,
        out int first,
        out int last)
    {
        LinkGeometry link;
        first = last = -1;
        // The distance is clamped to [0, Length], so sampling past either end tests the end point
        // instead.
        Func<LinkGeometry, double, bool> isInsideNode = (candidate, distance) => candidate.GetPolyline() != null
            && candidate.GetPolyline().Count > 0
            && RoadGeometry.IsPointInPolygon(
                RoadGeometry.GetPointAtDistance(candidate.GetPolyline(), System.Math.Max(0d, System.Math.Min(candidate.Length, distance))),
                node.Points);
        // Samples the part of the link that the path actually uses, from where the previous
        // connector ends to where the next one starts, at 1 m steps. Example: start 10 and end
        // 12.5 samples 10, 11, 12 and 12.5. A link that has no geometry, or whose range is
        // inverted, counts as reaching the node, so LinkDelays membership decides alone.
        Func<int, bool> reachesNode = index =>
        {
            if (!network.Links.TryGetValue(path[index], out var candidate) || candidate.GetPolyline() == null || candidate.GetPolyline().Count == 0)
            {
                return true;
            }

            double start = index > 0 && network.Connectors.TryGetValue(path[index - 1], out var previous) ? previous.EndDistance() : 0d;
            double end = index + 1 < path.Count && network.Connectors.TryGetValue(path[index + 1], out var next) ? next.StartDistance() : candidate.Length;
            if (end < start)
            {
                return true;
            }

            // Each step is clamped to end, so the last sample lands exactly on end and the loop
            // stops there.
            for (double distance = start; ; distance = System.Math.Min(end, distance + 1d))
            {
                if (isInsideNode(candidate, distance))
                {
                    return true;
                }

                if (distance >= end)
                {
                    break;
                }
            }

            return false;
        };
        // && binds tighter than ||: an element touches the node if it is a link listed in
        // LinkDelays whose travelled part enters the polygon, or if it is a connector whose
        // midpoint lies inside.
        Func<int, bool> touchesNode = index => node.LinkDelays.ContainsKey(path[index]) && reachesNode(index)
            || (network.Connectors.TryGetValue(path[index], out var connector)
                && connector.GetPolyline() != null
                && connector.GetPolyline().Count > 0
                && RoadGeometry.IsPointInPolygon(RoadGeometry.GetPointAtDistance(connector.GetPolyline(), connector.Length / 2d), node.Points));
        int hit = -1;
        for (int index = 0; index < path.Count && hit < 0; index++)
        {
            if (touchesNode(index))
            {
                hit = index;
            }
        }

        if (hit < 0)
        {
            return false;
        }

        // When the hit is a connector, the link just before it is taken as the entry link.
        first = network.Links.ContainsKey(path[hit]) ? hit : hit - 1;
        if (first < 0 || !network.Links.TryGetValue(path[first], out link))
        {
            return false;
        }

        // The entry link is the hit itself, and neither a point 0.5 m before its end nor the point
        // where the next connector leaves it lies inside the node. The vehicle therefore crosses
        // the node on this one link, and the span is just this link.
        if (hit == first && !isInsideNode(link, link.Length - 0.5)
            && (!(first + 1 < path.Count && network.Connectors.TryGetValue(path[first + 1], out var exitConnector) && isInsideNode(link, exitConnector.StartDistance()))))
        {
            last = first;
            return true;
        }

        // Connectors are skipped here. The exit is the first later link whose point 0.5 m before
        // its end lies outside the polygon.
        for (int index = first + 1; index < path.Count; index++)
        {
            if (network.Links.TryGetValue(path[index], out var exitLink) && !isInsideNode(exitLink, exitLink.Length - 0.5))
            {
                last = index;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the angle in degrees, measured from the +x axis to the incoming approach vector. It
    /// returns null when the node is unknown, its outline has fewer than 3 points, or the path
    /// never crosses it.
    /// </summary>
    internal static double? ComputeTurnAngle(VHelper.VISSIMNetwork network, long nodeId, List<long> path)
    {
        Intersection node;
        if (network == null || path == null || !network.Nodes.TryGetValue(nodeId, out node) || node.Points == null || node.Points.Count < 3)
        {
            return null;
        }

        network.EnsureNodePathElementEntryIndexBuilt();
        List<long> trimmed = TrimPath(path);
        if (!FindMovementSpan(network, node, trimmed, out int first, out int last))
        {
            return null;
        }

        ComputeMovementVectors(network, node, trimmed, first, last, out Vector incoming, out Vector outgoing);
        return Vector.AngleBetween(new Vector(1d, 0d), incoming);
    }

    /// <summary>
    /// Both vectors are differences of points taken about 60 m along the path and passed through
    /// RoadGeometry.FlipY. When either one comes out shorter than 5 m, the local link direction is
    /// used instead.
    /// </summary>
    private static void ComputeMovementVectors(
        VHelper.VISSIMNetwork network,
        Intersection node,
        List<long> path,
        int first,
        int last,
        out Vector incoming,
        out Vector outgoing)
    {
        LinkGeometry link = network.Links[path[first]];
        double exitDistance;
        if (first == last)
        {
            Tuple<double, double> range = GetTravelRange(network, path, first);
            // The LinkDelays value is used as a distance along the link. When the link has none,
            // its midpoint is used.
            double entryDistance = node.LinkDelays.TryGetValue(path[first], out double delay) ? delay : link.Length / 2d;
            // The empty loop advances 1 m at a time while the next sample is still inside the
            // polygon. It leaves exitDistance at the last inside sample, or 1 m short of the link
            // end.
            for (exitDistance = entryDistance;
                exitDistance + 1d < link.Length && RoadGeometry.IsPointInPolygon(RoadGeometry.GetPointAtDistance(link.GetPolyline(), exitDistance + 1d), node.Points);
                exitDistance++)
            {
            }

            // Both anchor points are kept inside the path's travelled range on this link, so the
            // walks below start from a point the vehicle actually passes.
            double before = System.Math.Max(range.Item1, entryDistance - 60d);
            double after = System.Math.Min(range.Item2, exitDistance + 60d);
            incoming = RoadGeometry.FlipY(RoadGeometry.GetPointAtDistance(link.GetPolyline(), before) - WalkAlongPath(network, path, first, before, -60d));
            outgoing = RoadGeometry.FlipY(WalkAlongPath(network, path, first, after, 60d) - RoadGeometry.GetPointAtDistance(link.GetPolyline(), after));
            // A walk that hits the start or end of the path can give a zero vector. In that case
            // both vectors become the same direction, which gives a turn angle of 0.
            if (incoming.Length < 5d || outgoing.Length < 5d)
            {
                Vector direction;
                outgoing = direction = GetDirectionAt(link, entryDistance + 1d);
                incoming = direction;
            }
        }
        else
        {
            // The centre is the plain mean of the outline vertices, not an area centroid.
            Point center = new Point(node.Points.Average(c => c.X), node.Points.Average(c => c.Y));
            Point entryPoint = WalkAlongPath(network, path, first, GetTravelRange(network, path, first).Item2, -60d);
            Point exitPoint = WalkAlongPath(network, path, last, GetTravelRange(network, path, last).Item1, 60d);
            incoming = RoadGeometry.FlipY(center - entryPoint);
            outgoing = RoadGeometry.FlipY(exitPoint - center);
            if (incoming.Length < 5d || outgoing.Length < 5d)
            {
                SegmentProfile foundEntry;
                // first < last here, so path[first + 1] and path[last - 1] both exist, though they
                // may not be connectors.
                SegmentProfile entryConnector = network.Connectors.TryGetValue(path[first + 1], out foundEntry) ? foundEntry : null;
                SegmentProfile foundExit;
                SegmentProfile exitConnector = network.Connectors.TryGetValue(path[last - 1], out foundExit) ? foundExit : null;
                if (incoming.Length < 5d)
                {
                    incoming = GetDirectionAt(link, entryConnector?.StartDistance() ?? link.Length);
                }
                if (outgoing.Length < 5d)
                {
                    outgoing = GetDirectionAt(network.Links[path[last]], exitConnector?.EndDistance() ?? 0d);
                }
            }
        }
    }

    /// <summary>
    /// Returns the stretch of path[index] that the path uses. It runs from where the previous
    /// connector ends on this road, if that connector's EndTick matches the road ID, to where the
    /// next connector starts on it. Example: on a 100 m link, entering at 12 and leaving at 80
    /// gives (12, 80). Non-link roads use their full length, unknown IDs give (0, 0), and the end
    /// is raised to the start so the range never inverts.
    /// </summary>
    private static Tuple<double, double> GetTravelRange(VHelper.VISSIMNetwork network, List<long> path, int index)
    {
        LinkModel road;
        if (!network.TryGetRoad(path[index], out road))
        {
            return Tuple.Create(0d, 0d);
        }

        if (!(road is LinkGeometry))
        {
            return Tuple.Create(0d, road.Length);
        }

        double start = index > 0
            && network.Connectors.TryGetValue(path[index - 1], out var previous)
            && previous.EndTick() == road.ID
            ? previous.EndDistance()
            : 0d;
        double end = index + 1 < path.Count
            && network.Connectors.TryGetValue(path[index + 1], out var next)
            && next.StartTick() == road.ID
            ? next.StartDistance()
            : road.Length;
        return Tuple.Create(start, System.Math.Max(start, end));
    }

    /// <summary>
    /// Moves |offset| metres from distance on path[index], backwards when offset is negative, and
    /// carries the remainder into neighbouring elements. It enters an earlier element at its range
    /// end and a later one at its range start. Example: at 20 m on a link with range (0, 30) and
    /// offset -60, 20 m is used, and the remaining 40 m continue from the end of the previous
    /// element's range. At either end of the path the walk stops short, and it returns the default
    /// point when the landing element has no polyline.
    /// </summary>
    private static Point WalkAlongPath(VHelper.VISSIMNetwork network, List<long> path, int index, double distance, double offset)
    {
        double remaining = System.Math.Abs(offset);
        int step = offset < 0d ? -1 : 1;
        double available;
        int nextIndex;
        Tuple<double, double> range;
        Tuple<double, double> nextRange;
        while (true)
        {
            range = GetTravelRange(network, path, index);
            available = System.Math.Max(0d, step < 0 ? distance - range.Item1 : range.Item2 - distance);
            nextIndex = index + step;
            if (remaining <= available || nextIndex < 0 || nextIndex >= path.Count)
            {
                double target = step < 0 ? distance - System.Math.Min(remaining, available) : distance + System.Math.Min(remaining, available);
                if (!network.TryGetRoad(path[index], out var road) || (road.GetPolyline()?.Count ?? 0) <= 0)
                {
                    return default;
                }

                return RoadGeometry.GetPointAtDistance(road.GetPolyline(), target);
            }

            remaining -= available;
            index = nextIndex;
            nextRange = GetTravelRange(network, path, index);
            distance = step < 0 ? nextRange.Item2 : nextRange.Item1;
        }
    }

    /// <summary>
    /// minValue gets the incoming angle from +x, scale the signed turn from incoming to outgoing,
    /// and maxValue the approach angle relative to the node's reference bearing. The label is taken
    /// from an upstream approach label if one exists, otherwise from the nearest allowed or node
    /// direction.
    /// </summary>
    private static RoadLink BuildMovement(
        VHelper.VISSIMNetwork network,
        Intersection node,
        List<long> path,
        int first,
        int last,
        IEnumerable<string> directions,
        double referenceBearing,
        IReadOnlyDictionary<long, string> approachLabels,
        List<string> allowedDirections)
    {
        List<long> span = path.GetRange(first, last - first + 1);
        var movement = new RoadLink
        {
            baseId = node.ID,
            nodeIds = span
        };
        ComputeMovementVectors(network, node, path, first, last, out Vector incoming, out Vector outgoing);
        movement.minValue = Vector.AngleBetween(new Vector(1d, 0d), incoming);
        movement.scale = Vector.AngleBetween(incoming, outgoing);
        movement.maxValue = movement.minValue - referenceBearing;
        double turnAngle = movement.scale;
        string turnCode = ClassifyTurn(turnAngle);
        // Turns within 10° of ±45° or ±150° lie near a classification boundary, so the angle is
        // stored in secondPart. Example: 52° is 7° from 45°, so it is stored.
        if (System.Math.Abs(System.Math.Abs(turnAngle) - 45d) < 10d
            || System.Math.Abs(System.Math.Abs(turnAngle) - 150d) < 10d)
        {
            movement.secondPart = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924560109), turnAngle);
        }

        if (approachLabels != null && approachLabels.Count > 0)
        {
            movement.label = FindApproachLabel(network, path, first, approachLabels);
            if (movement.label != null)
            {
                movement.originalText = movement.label + turnCode;
                return movement;
            }

            if (allowedDirections.Count == 2)
            {
                var candidates = allowedDirections
                    .Select(c => new { Direction = c, Angle = AngleToDirection(movement.maxValue, c) })
                    .OrderBy(c => c.Angle)
                    .ToList();
                // allowedDirections has exactly two entries here, so candidates[1] always exists.
                // A gap under 20° means the bearing is nearly equidistant, and this is recorded in
                // firstPart.
                if (candidates[1].Angle - candidates[0].Angle < 20d)
                {
                    movement.firstPart = RuntimeGuard.Lookup(1924559919) + candidates[0].Direction + RuntimeGuard.Lookup(1924559995) + candidates[1].Direction;
                }

                movement.originalText = candidates[0].Direction + turnCode;
                return movement;
            }
        }

        // NormalizeDirections falls back to FallbackDirections, so ranked is never empty and
        // ranked[0] is valid.
        var ranked = NormalizeDirections(directions)
            .Select(c => new { Direction = c, Angle = AngleToDirection(movement.maxValue, c) })
            .OrderBy(c => c.Angle)
            .ToList();
        // No direction lies within 55° of the bearing, so only a message is written and
        // originalText is not assigned.
        if (ranked[0].Angle > 55d)
        {
            movement.firstPart = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924559983), ranked[0].Angle, ranked[0].Direction);
            return movement;
        }

        if (ranked.Count > 1 && ranked[1].Angle - ranked[0].Angle < 20d)
        {
            movement.firstPart = RuntimeGuard.Lookup(1924560261) + ranked[0].Direction + RuntimeGuard.Lookup(1924559995) + ranked[1].Direction;
        }

        movement.originalText = ranked[0].Direction + turnCode;
        return movement;
    }

    /// <summary>
    /// Each direction goes through DiagramDrawing.MatchPrefix, and blank results and ordinal
    /// duplicates are dropped.
    /// </summary>
    private static List<string> NormalizeDirections(IEnumerable<string> directions)
    {
        List<string> matched = directions
            .Select(DiagramDrawing.MatchPrefix)
            .Where(c => !string.IsNullOrWhiteSpace(c))
            .Distinct(StringComparer.Ordinal)
            .ToList();
        return matched.Count == 0 ? FallbackDirections.ToList() : matched;
    }

    /// <summary>
    /// Absolute angle in degrees, from 0 to 180, between the parsed direction vector and the
    /// bearing.
    /// </summary>
    private static double AngleToDirection(double bearing, string direction)
    {
        return System.Math.Abs(System.Windows.Vector.AngleBetween(DiagramDrawing.ParseDirection(direction), BearingToVector(bearing)));
    }

    /// <summary>
    /// Degrees to a unit vector, with 0° along +x and angles increasing toward +y. Example: 90°
    /// gives (0, 1) up to rounding.
    /// </summary>
    private static Vector BearingToVector(double bearing)
    {
        return new Vector(System.Math.Cos(bearing * System.Math.PI / 180d), System.Math.Sin(bearing * System.Math.PI / 180d));
    }

    /// <summary>
    /// Walks backwards from the entry element and returns the first label found. Lengths count only
    /// elements before the entry, and each element is checked before its length is added. Example:
    /// with 150 m and 80 m links upstream, both are checked (the total then reaches 230 m), and the
    /// search stops before the next element.
    /// </summary>
    private static string FindApproachLabel(
        VHelper.VISSIMNetwork network,
        List<long> path,
        int index,
        IReadOnlyDictionary<long, string> approachLabels)
    {
        double travelled = 0d;
        for (int current = index; current >= 0 && travelled <= 200d; current--)
        {
            if (approachLabels.TryGetValue(path[current], out string label))
            {
                return label;
            }

            if (current < index && network.TryGetRoad(path[current], out var road))
            {
                travelled += road.Length;
            }
        }

        return null;
    }

    /// <summary>
    /// Keeps the fallback directions that lie within 45° of at least one approach label's
    /// direction. Null labels give an empty list, which skips the two-direction branch in
    /// BuildMovement.
    /// </summary>
    private static List<string> GetAllowedDirections(IReadOnlyDictionary<long, string> approachLabels)
    {
        if (approachLabels == null)
        {
            return new List<string>();
        }

        var vectors = approachLabels.Values.Distinct(StringComparer.Ordinal).Select(DiagramDrawing.ParseDirection).ToList();
        return FallbackDirections.Where(c => vectors.Any(v => System.Math.Abs(System.Windows.Vector.AngleBetween(DiagramDrawing.ParseDirection(c), v)) <= 45d)).ToList();
    }

    /// <summary>
    /// Direction is taken over a window of about 2 m centred on the distance, clamped to the link,
    /// with the length floored at 0.01. A zero-length result falls back to the chord from the first
    /// to the last vertex. The vector is not normalised.
    /// </summary>
    private static Vector GetDirectionAt(LinkGeometry link, double distance)
    {
        List<Point> polyline = link.GetPolyline();
        double length = System.Math.Max(link.Length, 0.01);
        double start = System.Math.Max(0d, System.Math.Min(length, distance) - 1d);
        double end = System.Math.Min(length, System.Math.Max(0d, distance) + 1d);
        if (end - start < 0.5)
        {
            start = System.Math.Max(0d, end - 1d);
            end = System.Math.Min(length, start + 1d);
        }

        Vector direction = RoadGeometry.GetPointAtDistance(polyline, end) - RoadGeometry.GetPointAtDistance(polyline, start);
        if (direction.Length < 1e-9 && polyline.Count >= 2)
        {
            direction = polyline[polyline.Count - 1] - polyline[0];
        }

        return RoadGeometry.FlipY(direction);
    }

    /// <summary>
    /// NeedsFlip is tested first. Otherwise |angle| ≤ 45 gives one code, positive angles above that
    /// give another, and the rest give a third. Example: 30 gives the second TurnCodes entry, 90
    /// the third and -90 the first.
    /// </summary>
    private static string ClassifyTurn(double angle)
    {
        return DiagramDrawing.NeedsFlip(null, angle)
            ? RuntimeGuard.Lookup(1924556248)
            : System.Math.Abs(angle) <= 45d
                ? RuntimeGuard.Lookup(1924560125)
                : angle > 0d
                    ? RuntimeGuard.Lookup(1924560101)
                    : RuntimeGuard.Lookup(1924537021);
    }

    /// <summary>
    /// For each node and approach label, collects the count keys of the form label + TurnCodes
    /// entry, in TurnCodes order. It pairs them with the movement groups (grouped by entry link)
    /// sorted by mean turn angle. Example: three groups averaging -85°, 2° and 88° against three
    /// present codes take them in order.
    /// </summary>
    internal static void AssignMovementLabels(
        IEnumerable<RoadLink> movements,
        Func<long, IReadOnlyDictionary<string, int>> countsOfNode)
    {
        foreach (var group in movements
            .Where(c => c.label != null)
            .GroupBy(c => Tuple.Create(c.baseId, c.label)))
        {
            IReadOnlyDictionary<string, int> counts = countsOfNode(group.Key.Item1);
            if (counts == null)
            {
                continue;
            }

            string prefix = group.Key.Item2;
            List<string> codes = TurnCodes.Where(c => counts.ContainsKey(prefix + c)).ToList();
            var approaches = group.GroupBy(c => c.nodeIds[0]).Select(c => new { Movements = c.ToList(), MeanAngle = c.Average(m => m.scale) }).OrderBy(c => c.MeanAngle).ToList();
            // One code too many, with the NeedsFlip code among them and no group made of a single
            // movement, means that code has no matching group and is dropped.
            if (codes.Count == approaches.Count + 1
                && codes.Contains(RuntimeGuard.Lookup(1924556248))
                && !approaches.Any(c => c.Movements.Count == 1))
            {
                codes.Remove(RuntimeGuard.Lookup(1924556248));
            }

            // When the number of codes and groups still differ, the group's labels are left
            // unchanged.
            if (codes.Count == 0 || approaches.Count != codes.Count)
            {
                continue;
            }

            for (int index = 0; index < approaches.Count; index++)
            {
                foreach (RoadLink movement in approaches[index].Movements)
                {
                    movement.originalText = prefix + codes[index];
                    // The assigned code replaces the boundary-angle note.
                    movement.secondPart = null;
                }
            }
        }
    }

    /// <summary>
    /// Uses the same separator as the movement keys in BuildMovements.
    /// </summary>
    internal static string MakeMovementKey(long nodeId, string code)
    {
        return RuntimeGuard.Lookup(1924536473) + nodeId.ToString(CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924540373) + code;
    }

    /// <summary>
    /// Builds one record per node and manual code, but only when the count table holds that code
    /// and its key is not excluded. Only movements with a manual code are passed to
    /// ListUnusedCounts, so a count matched only by automatically labelled movements is still
    /// reported as unused.
    /// </summary>
    internal static List<SequenceMatcher> BuildMovementRecords(
        IEnumerable<RoadLink> movements,
        Func<long, IReadOnlyDictionary<string, int>> countsOfNode,
        IEnumerable<long> nodeIds,
        ICollection<string> excludedKeys,
        ICollection<string> messages,
        VHelper.VISSIMNetwork network)
    {
        var records = new List<SequenceMatcher>();
        List<RoadLink> coded = movements.Where(c => c.isReversed).ToList();
        foreach (var group in coded
            .GroupBy(c => Tuple.Create(c.baseId, c.fallbackText))
            .OrderBy(c => c.Key.Item1)
            .ThenBy(c => c.Key.Item2, StringComparer.Ordinal))
        {
            IReadOnlyDictionary<string, int> counts = countsOfNode(group.Key.Item1);
            // This lookup uses the count dictionary's own key comparer, while ListUnusedCounts
            // compares keys ignoring case.
            if (counts == null || !counts.TryGetValue(group.Key.Item2, out int count))
            {
                continue;
            }

            string key = MakeMovementKey(group.Key.Item1, group.Key.Item2);
            bool excluded = excludedKeys != null && excludedKeys.Contains(key);
            if (excluded)
            {
                continue;
            }

            records.Add(new SequenceMatcher
            {
                Name = key,
                LinkId = group.First().SecondNodeId(),
                Value = count,
                Label = RuntimeGuard.Lookup(1924560359),
                Sequences = group.Select(c => c.nodeIds).ToList(),
                ExcludedSuccessors = GetConnectorsBeforeNode(network, group.Key.Item1, group)
            });
        }

        if (messages != null)
        {
            foreach (Tuple<long, string, int> unused in ListUnusedCounts(coded, countsOfNode, nodeIds))
            {
                messages.Add(MakeMovementKey(unused.Item1, unused.Item2) + RuntimeGuard.Lookup(1924536494) + unused.Item3.ToString(CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924536465));
            }
        }

        return records;
    }

    /// <summary>
    /// For each distinct entry link, finds the last 1 m sample inside the node polygon and collects
    /// the connectors that start on that link before that point. The result is created only when
    /// something is found, so null means no link qualified or the node is unknown or has fewer than
    /// 3 outline points.
    /// </summary>
    private static Dictionary<long, HashSet<long>> GetConnectorsBeforeNode(
        VHelper.VISSIMNetwork network,
        long nodeId,
        IEnumerable<RoadLink> movements)
    {
        double distance;
        Dictionary<long, HashSet<long>> result = null;
        if (network == null || !network.Nodes.TryGetValue(nodeId, out var node) || node.Points == null || node.Points.Count < 3)
        {
            return null;
        }

        foreach (long linkId in movements
            .Where(c => c.nodeIds != null && c.nodeIds.Count > 0)
            .Select(c => c.nodeIds[0])
            .Distinct())
        {
            if (!network.Links.TryGetValue(linkId, out var link) || link.GetPolyline() == null || link.GetPolyline().Count == 0)
            {
                continue;
            }

            double lastInside = -1d;
            for (distance = 0d; ; distance = System.Math.Min(link.Length, distance + 1d))
            {
                if (RoadGeometry.IsPointInPolygon(RoadGeometry.GetPointAtDistance(link.GetPolyline(), distance), node.Points))
                {
                    lastInside = distance;
                }

                if (distance >= link.Length)
                {
                    break;
                }
            }

            if (lastInside < 0d)
            {
                continue;
            }

            HashSet<long> connectorIds = new HashSet<long>(
                network.Connectors.Values
                    .Where(c => c != null && c.StartTick() == linkId && c.StartDistance() < lastInside)
                    .Select(c => c.ID));
            if (connectorIds.Count == 0)
            {
                continue;
            }

            result = result ?? new Dictionary<long, HashSet<long>>();
            result[linkId] = connectorIds;
        }

        return result;
    }

    /// <summary>
    /// Returns the positive counts, ordered by node ID and then key, that no movement at that node
    /// with at least one path matches by fallbackText, compared ignoring case.
    /// </summary>
    internal static List<Tuple<long, string, int>> ListUnusedCounts(
        IEnumerable<RoadLink> movements,
        Func<long, IReadOnlyDictionary<string, int>> countsOfNode,
        IEnumerable<long> nodeIds)
    {
        List<RoadLink> candidates = movements.Where(c => c.orderedIndices.Count > 0).ToList();
        var unused = new List<Tuple<long, string, int>>();
        foreach (long nodeId in nodeIds.Distinct().OrderBy(c => c))
        {
            IReadOnlyDictionary<string, int> counts = countsOfNode(nodeId);
            if (counts == null)
            {
                continue;
            }

            foreach (KeyValuePair<string, int> count in counts.Where(c => c.Value > 0).OrderBy(c => c.Key, StringComparer.Ordinal))
            {
                if (!candidates.Any(m => m.baseId == nodeId && string.Equals(m.fallbackText, count.Key, StringComparison.OrdinalIgnoreCase)))
                {
                    unused.Add(Tuple.Create(nodeId, count.Key, count.Value));
                }
            }
        }

        return unused;
    }
}
