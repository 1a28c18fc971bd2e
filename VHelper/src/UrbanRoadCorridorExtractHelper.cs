/*
 * Finds where road link polylines cross a closed polygon and turns each crossing that changes
 * inside/outside into a lane target with an anchor point, distance along the link and local
 * heading. Entering targets are keyed by plain decision-point keys and leaving targets by
 * direction-suffixed keys; each set is merged and then assigned to keys through a cost search.
 * LinkChainResolver turns link start and end values into two adjacency maps, walks unbranched
 * chains through them, and labels a link from its chain's single upstream and downstream
 * neighbours. Labels are resolved recursively, memoised per link and guarded against cycles. The
 * remaining classes are small records for corridor samples, intervals and route choices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using VHelper;

/// <summary>
/// Immutable record: the corridor, element and point are fixed by the constructor and only read
/// afterwards.
/// </summary>
internal sealed class CorridorSample
{
    private readonly FreewayCorridorDefinition _corridor;
    private readonly NetworkElement _segment;
    private readonly Point _position;

    internal CorridorSample(FreewayCorridorDefinition corridor, NetworkElement segment, Point position)
    {
        _corridor = corridor;
        _segment = segment;
        _position = position;
    }

    internal FreewayCorridorDefinition GetCorridor()
    {
        return _corridor;
    }

    internal NetworkElement GetSegment()
    {
        return _segment;
    }

    internal Point GetPosition()
    {
        return _position;
    }
}

internal struct Interval
{
    internal long Ticks;
    internal bool IsValid;
    internal double Start;
    internal double End;

    /// <summary>
    /// Plain difference of the bounds, e.g. Start 2.5 and End 7 give 4.5; IsValid is not consulted,
    /// and End below Start gives a negative length.
    /// </summary>
    internal double Length()
    {
        return End - Start;
    }
}

/// <summary>
/// Lane targets assigned to decision point keys, with and without a direction suffix.
/// </summary>
internal sealed partial class LaneTargetResolver
{
    /// <summary>
    /// Targets where a link enters the polygon, keyed by the prefix part of decision-point keys.
    /// </summary>
    private readonly Dictionary<string, LaneTarget> _anchorsByGeometryKey;
    /// <summary>
    /// Targets where a link leaves the polygon, keyed by the combined prefix-and-suffix key.
    /// </summary>
    private readonly Dictionary<string, LaneTarget> _anchorsByGeometryAndDirectionKey;

    private LaneTargetResolver(
        Dictionary<string, LaneTarget> anchorsByGeometryKey,
        Dictionary<string, LaneTarget> anchorsByGeometryAndDirectionKey)
    {
        _anchorsByGeometryKey = anchorsByGeometryKey;
        _anchorsByGeometryAndDirectionKey = anchorsByGeometryAndDirectionKey;
    }

    /// <summary>
    /// Returns null both for unknown keys and for keys that the assignment left without a target.
    /// </summary>
    internal LaneTarget GetTarget(string geometryKey)
    {
        LaneTarget anchor;
        return _anchorsByGeometryKey.TryGetValue(geometryKey, out anchor) ? anchor : null;
    }

    internal Vector ResolveDirection(string lineGeometryKey, Vector routeHeading)
    {
        LaneTarget anchor = null;
        string direction;
        double angle, headingRadians;

        // The key is split into a prefix and a suffix, and both the prefix alone and prefix plus
        // suffix are parsed into vectors.
        string canonicalGeometryKey = DiagramDrawing.MatchPrefix(lineGeometryKey);
        direction = DiagramDrawing.ExtractSuffix(lineGeometryKey);
        Vector canonicalVector = DiagramDrawing.ParseDirection(canonicalGeometryKey);
        Vector directionalVector = DiagramDrawing.ParseDirection(DiagramDrawing.CombinePaths(canonicalGeometryKey, direction));
        // Signed angle in degrees, within -180 to 180, that turns the prefix vector onto the
        // suffixed one; the fallback below applies it to the route heading.
        double rotation = Vector.AngleBetween(canonicalVector, directionalVector);

        // When the suffix equals the excluded lookup value, the dictionary is never queried, so
        // anchor stays null and registered is false.
        bool registered = direction != RuntimeGuard.Lookup(1924556248) && _anchorsByGeometryAndDirectionKey.TryGetValue(
            DiagramDrawing.CombinePaths(canonicalGeometryKey, direction), out anchor);

        if (registered)
        {
            angle = Vector.AngleBetween(routeHeading, anchor.Direction);

            // Each suffix accepts its own band of signed angles between the route heading and the
            // stored direction: within 60 of zero, 20 to 160, or -160 to -20. An angle of 90
            // passes only the second band; any other suffix never uses the stored direction.
            if ((direction == RuntimeGuard.Lookup(1924560125) && Math.Abs(angle) <= 60) ||
                (direction == RuntimeGuard.Lookup(1924560101) && angle >= 20 && angle <= 160) ||
                (direction == RuntimeGuard.Lookup(1924537021) && angle <= -20 && angle >= -160))
            {
                return anchor.Direction;
            }
        }

        // Fallback converts the degrees to radians and applies the 2D rotation matrix, e.g.
        // rotation 90 turns heading (1,0) into about (0,1).
        headingRadians = rotation * Math.PI / 180;
        return new Vector(
            routeHeading.X * Math.Cos(headingRadians) - routeHeading.Y * Math.Sin(headingRadians),
            routeHeading.X * Math.Sin(headingRadians) + routeHeading.Y * Math.Cos(headingRadians));
    }

    /// <summary>
    /// Builds lane targets where links cross the polygon and assigns them to the decision points.
    /// </summary>
    internal static LaneTargetResolver Build(
        IList<Point> polygon,
        IEnumerable<PathBounds> links,
        IEnumerable<string> decisionPoints)
    {
        List<LaneTarget> anchorsByGeometryList = new List<LaneTarget>();
        List<LaneTarget> anchorsByGeometryAndDirectionList = new List<LaneTarget>();

        // With a null polygon or fewer than three vertices no targets are produced, but the
        // decision-point keys are still passed on to the assignment.
        if (polygon != null && polygon.Count >= 3)
        {
            // The axis-aligned box of the polygon allows a cheap rejection of links that cannot
            // reach any edge before the per-edge tests run.
            Rect polygonBoundingBox = new Rect(new Point(polygon.Min(P => P.X), polygon.Min(P => P.Y)), new Point(polygon.Max(P => P.X), polygon.Max(P => P.Y)));

            foreach (PathBounds link in links)
            {
                if (link.Points == null || link.Points.Count < 2)
                    continue;

                if (!polygonBoundingBox.IntersectsWith(link.GetBounds()))
                    continue;

                // Breakpoints are distances from the link's first point to each edge crossing;
                // accumulated holds the length of the segments already passed.
                List<double> breakpoints = new List<double>();
                double accumulated = 0d;
                for (int i = 1; i < link.Points.Count; i++)
                {
                    Vector segment = link.Points[i] - link.Points[i - 1];
                    double segmentLength = segment.Length;
                    // Segments under 0.001 are skipped and add no length, matching the walk in
                    // pointIntersectingRouteDistance so both measure distance the same way.
                    if (segmentLength < 0.001)
                        continue;

                    // Every polygon edge is tested, and the modulo index supplies the closing edge
                    // from the last vertex back to the first.
                    for (int e = 0; e < polygon.Count; e++)
                    {
                        Point? crossing = RoadGeometry.IntersectSegments(
                            link.Points[i - 1],
                            link.Points[i],
                            polygon[e],
                            polygon[(e + 1) % polygon.Count]);

                        if (crossing != null)
                        {
                            double crossingDistance = accumulated + (crossing.Value - link.Points[i - 1]).Length;
                            // A crossing judged by IsNearBreakpoint to be close to one already
                            // recorded is dropped, so the same crossing reported by two edges
                            // counts once.
                            if (!breakpoints.Any(B => IsNearBreakpoint(B, crossingDistance)))
                                breakpoints.Add(crossingDistance);
                        }
                    }

                    accumulated += segmentLength;
                }

                breakpoints.Sort();
                for (int i = 0; i < breakpoints.Count; i++)
                {
                    double D = breakpoints[i];
                    // The probe margin is at most 0.1 and at most a quarter of the gap to each
                    // neighbouring breakpoint, so probes never pass another crossing. With
                    // breakpoints 10, 10.2 and 30, the margin at 10.2 is min(0.1, 0.05, 4.95) =
                    // 0.05.
                    double margin = Math.Min(
                        0.1,
                        Math.Min(i > 0 ? (D - breakpoints[i - 1]) / 4d : 0.1,
                            i + 1 < breakpoints.Count ? (breakpoints[i + 1] - D) / 4d : 0.1));

                    // The two probes sit just before and just after the crossing; a probe on the
                    // boundary counts as outside.
                    bool before = IsPointInsidePolygon(pointIntersectingRouteDistance(link.Points, D - margin), polygon);
                    bool after = IsPointInsidePolygon(pointIntersectingRouteDistance(link.Points, D + margin), polygon);

                    // Equal probe results mean the link only touches or recrosses the edge and is
                    // skipped. A change to inside records an entering target, and a change to
                    // outside records a leaving one. Start is the previous breakpoint plus the
                    // margin, or 0 for the first. Priority is the link tolerance floored at zero.
                    if (before == after)
                        continue;

                    (after ? anchorsByGeometryList : anchorsByGeometryAndDirectionList).Add(new LaneTarget
                    {
                        Link = link,
                        Offset = D,
                        Start = i > 0 ? breakpoints[i - 1] + margin : 0d,
                        Anchor = pointIntersectingRouteDistance(link.Points, D),
                        Direction = RoadGeometry.FlipY(routeAngleAtDistance(link.Points, D)),
                        Priority = Math.Max(0d, link.Tolerance)
                    });
                }
            }
        }

        // Decision points are copied to a list once because they are enumerated twice below.
        List<string> sortedDP = decisionPoints.ToList();

        // Prefix keys with empty results removed and duplicates dropped; these get the entering
        // targets.
        IEnumerable<string> decisionPointLines = sortedDP.Select(DiagramDrawing.MatchPrefix).Where(L => !string.IsNullOrEmpty(L)).Distinct();
        IEnumerable<string> taggedDecisionPointLines = sortedDP.Select(GetDirectionalKey).Where(IsDirectionalKey).Distinct();

        // Each key set is matched only against its own merged list, so entering and leaving
        // targets never compete for a key.
        return new LaneTargetResolver(
            materializeAnchorsByGeometry(
                decisionPointLines,
                mergeTargets(anchorsByGeometryList)),
            materializeAnchorsByGeometry(
                taggedDecisionPointLines,
                mergeTargets(anchorsByGeometryAndDirectionList)));
    }

    /// <summary>
    /// Two crossings closer than 1E-06 along the link are the same crossing.
    /// </summary>
    private static bool IsNearBreakpoint(double breakpoint, double crossingDistance)
    {
        return Math.Abs(breakpoint - crossingDistance) < 1e-6;
    }

    /// <summary>
    /// The prefix turned by the key's suffix, as ResolveDirection looks it up; empty when the
    /// prefix is unknown.
    /// </summary>
    private static string GetDirectionalKey(string decisionPoint)
    {
        return DiagramDrawing.CombinePaths(DiagramDrawing.MatchPrefix(decisionPoint), DiagramDrawing.ExtractSuffix(decisionPoint));
    }

    private static bool IsDirectionalKey(string key)
    {
        return !string.IsNullOrEmpty(key);
    }

    /// <summary>
    /// Crossings of closed links are tried after those of open ones.
    /// </summary>
    private static bool IsBlocked(LaneTarget target)
    {
        return target.Link.IsClosed;
    }

    private static double GetPriorityKey(LaneTarget target)
    {
        return target.Priority;
    }

    /// <summary>
    /// Crossings of the same link are one target.
    /// </summary>
    private static bool IsSameTarget(LaneTarget kept, LaneTarget candidate)
    {
        return ReferenceEquals(kept.Link, candidate.Link);
    }

    /// <summary>
    /// Candidates are visited with non-blocked ones first (false orders before true), then by
    /// descending priority key, so the first of each group of matching targets is kept. Each later
    /// match can raise the kept priority to twice its anchor distance plus its own priority. For
    /// example, a kept priority of 1 and a candidate of 0.5 that is 3 away give max(1, 6.5) = 6.5.
    /// </summary>
    private static List<LaneTarget> mergeTargets(List<LaneTarget> targets)
    {
        List<LaneTarget> merged = new List<LaneTarget>();
        foreach (LaneTarget candidate in targets.OrderBy(IsBlocked).ThenByDescending(GetPriorityKey))
        {
            LaneTarget existing = merged.FirstOrDefault(T => IsSameTarget(T, candidate));
            if (existing == null)
                merged.Add(candidate);
            else
                existing.Priority = Math.Max(existing.Priority, (existing.Anchor - candidate.Anchor).Length * 2d + candidate.Priority);
        }
        return merged;
    }

    /// <summary>
    /// Keys are sorted ordinally so the search visits them in a fixed order regardless of input
    /// order.
    /// </summary>
    private static Dictionary<string, LaneTarget> materializeAnchorsByGeometry(
        IEnumerable<string> decisionPointLines,
        List<LaneTarget> candidateAnchors)
    {
        SearchState state = new SearchState();
        state.Targets = candidateAnchors;
        state.Keys = decisionPointLines.OrderBy(L => L, StringComparer.Ordinal).ToArray();
        // One bucket list per key, built by CreateBuckets from that key and the target list.
        state.Buckets = state.Keys.Select(state.CreateBuckets).ToArray();
        state.Solutions = new List<Tuple<double, int[]>>();
        state.Parents = Enumerable.Repeat(-1, state.Keys.Length).ToArray();
        state.Visited = new HashSet<int>();
        // Search fills Solutions with (cost, assignment) pairs, where assignment holds one target
        // index per key or -1; First throws if it produces none.
        state.Search(0, 0d);
        state.Best = state.Solutions.OrderBy(S => S.Item1).First();

        Dictionary<string, LaneTarget> result = new Dictionary<string, LaneTarget>();
        for (int index = 0; index < state.Keys.Length; index++)
        {
            int targetIndex = state.Best.Item2[index];
            // A key is left out when its best index is -1 or when any recorded solution conflicts
            // with it at that position.
            if (targetIndex >= 0 && !state.Solutions.Any(S => state.ConflictsWith(S, index)))
                result[state.Keys[index]] = state.Targets[targetIndex];
        }
        return result;
    }

    /// <summary>
    /// Walks the polyline, subtracting segment lengths until the distance falls inside a segment,
    /// then interpolates linearly. For points (0,0), (10,0), (10,5) and distance 12, the result is
    /// (10,2). A distance beyond the end extrapolates along the last non-degenerate segment, so 20
    /// gives (10,10). Needs at least one point.
    /// </summary>
    private static Point pointIntersectingRouteDistance(IList<Point> points, double distance)
    {
        int i;
        double segmentLength;
        Vector segment, direction;
        Point location;

        direction = default;
        location = points[0];
        for (i = 1; i < points.Count; i++)
        {
            segment = points[i] - points[i - 1];
            segmentLength = segment.Length;
            if (segmentLength < 0.001)
                continue;

            // A negative distance also passes this test on the first usable segment and
            // extrapolates backwards from its start.
            if (distance <= segmentLength)
                return points[i - 1] + segment * (distance / segmentLength);

            distance -= segmentLength;
            direction = segment / segmentLength;
            location = points[i];
        }

        // When every segment is degenerate, direction stays zero and the first point is returned.
        return location + direction * distance;
    }

    private static bool IsPointInsidePolygon(Point point, IList<Point> polygon)
    {
        // Query strictly within the polygon boundaries rather than exactly colinear edges
        if (!RoadGeometry.IsPointInPolygon(point, polygon))
            return false;

        for (int i = 0; i < polygon.Count; i++)
        {
            // Anything within 1e-6 of an edge counts as outside, so a probe lying on the boundary
            // never reports inside.
            if (RoadGeometry.GetDistanceToSegment(point, polygon[i], polygon[(i + 1) % polygon.Count], out _) < 1e-6)
                return false;
        }

        return true;
    }

    private static Vector routeAngleAtDistance(IList<Point> points, double distance)
    {
        // Measure the local tangent over up to 3 m on each side of the distance
        double totalRouteLength = 0d;
        // The total includes degenerate segments, unlike the walk in
        // pointIntersectingRouteDistance; it is used only to clamp the forward probe.
        for (int i = 1; i < points.Count; i++)
            totalRouteLength += (points[i] - points[i - 1]).Length;

        // Chord between points up to 3 ahead and 3 behind, clamped to the link's ends, so near an
        // end the chord is shorter and one-sided.
        Vector angle = pointIntersectingRouteDistance(points, Math.Min(totalRouteLength, distance + 3d)) -
            pointIntersectingRouteDistance(points, Math.Max(0d, distance - 3d));

        // A near-zero chord is returned unnormalised because it has no direction.
        if (angle.LengthSquared > 1e-6)
            angle.Normalize();

        return angle;
    }

    private sealed partial class SearchState
    {
        /// <summary>
        /// Merged candidates; assignments in Solutions index into this list.
        /// </summary>
        public List<LaneTarget> Targets;
        public string[] Keys;
        public List<Tuple<double, int[]>> Solutions;
        /// <summary>
        /// One entry per key, all starting at -1.
        /// </summary>
        public int[] Parents;
        public List<ValuePair<int, double>>[] Buckets;
        public HashSet<int> Visited;
        /// <summary>
        /// Lowest-cost entry of Solutions after the search.
        /// </summary>
        public Tuple<double, int[]> Best;

        /// <summary>
        /// The targets whose direction lies within 90 degrees of the key's direction, each with
        /// that angle as its cost.
        /// </summary>
        public List<ValuePair<int, double>> CreateBuckets(string key)
        {
            Vector keyDirection = DiagramDrawing.ParseDirection(key);
            List<ValuePair<int, double>> bucket = new List<ValuePair<int, double>>();
            for (int i = 0; i < Targets.Count; i++)
            {
                double angle = Math.Abs(Vector.AngleBetween(keyDirection, Targets[i].Direction));
                if (angle < 90d)
                    bucket.Add(new ValuePair<int, double>(i, angle));
            }
            return bucket;
        }

        /// <summary>
        /// Tries every target of the key's bucket not taken by an earlier key, and no target at a
        /// cost of 180, then goes on with the next key; each complete assignment is recorded.
        /// </summary>
        public void Search(int keyIndex, double cost)
        {
            if (keyIndex == Keys.Length)
            {
                Solutions.Add(Tuple.Create(cost, (int[])Parents.Clone()));
                return;
            }

            foreach (ValuePair<int, double> candidate in Buckets[keyIndex])
            {
                if (!Visited.Add(candidate.GetLeft()))
                    continue;
                Parents[keyIndex] = candidate.GetLeft();
                Search(keyIndex + 1, cost + candidate.GetRight());
                Visited.Remove(candidate.GetLeft());
            }

            Parents[keyIndex] = -1;
            Search(keyIndex + 1, cost + 180d);
        }

        /// <summary>
        /// A solution as cheap as the best that gives the key at this position another target.
        /// </summary>
        public bool ConflictsWith(Tuple<double, int[]> solution, int index)
        {
            return Math.Abs(solution.Item1 - Best.Item1) < 1e-9 && solution.Item2[index] != Best.Item2[index];
        }
    }

    internal sealed partial class LaneTarget
    {
        internal PathBounds Link;
        /// <summary>
        /// Distance along the link to the crossing.
        /// </summary>
        internal double Offset;
        /// <summary>
        /// Where the span for this crossing begins: just after the previous crossing, or the link's
        /// start.
        /// </summary>
        internal double Start;
        internal double Priority;
        internal Point Anchor;
        /// <summary>
        /// Unit tangent at the crossing with its Y component flipped by RoadGeometry.FlipY, or a
        /// zero vector on a degenerate link.
        /// </summary>
        internal Vector Direction;
    }
}

/// <summary>
/// Walks chains of connected links and labels them, caching each result.
/// </summary>
internal sealed partial class LinkChainResolver
{
    private readonly VISSIMNetwork _network;
    private readonly HashSet<long> _flaggedInputIDs;
    /// <summary>
    /// Link IDs and the values from StartTick and EndTick share one key space in both maps. Here a
    /// link maps to its end value, and a start value maps to the links starting there.
    /// </summary>
    private readonly Dictionary<long, List<long>> incomingLinksDictionary = new Dictionary<long, List<long>>();
    /// <summary>
    /// A link maps to its start value, and an end value maps to the links ending there; walking
    /// this map from a link therefore moves upstream.
    /// </summary>
    private readonly Dictionary<long, List<long>> outgoingLinksDictionary = new Dictionary<long, List<long>>();
    /// <summary>
    /// Per link: the category label and its explanation text, stored once evaluation finishes.
    /// </summary>
    private readonly Dictionary<long, Tuple<string, string>> VISSIMNetworkEvaluationMemoization = new Dictionary<long, Tuple<string, string>>();
    /// <summary>
    /// Links currently being evaluated on the recursion stack.
    /// </summary>
    private readonly HashSet<long> cacheRecursion = new HashSet<long>();

    internal LinkChainResolver(VISSIMNetwork VISSIMNetwork)
    {
        _network = VISSIMNetwork;
        foreach (SegmentProfile Link in VISSIMNetwork.LinkConnectorsDict.Values.OfType<SegmentProfile>())
        {
            // Links whose start and end values are equal are left out of both maps entirely.
            if (Link.StartTick() == Link.EndTick())
                continue;

            RegisterLink(incomingLinksDictionary, Link.StartTick(), Link.ID);
            RegisterLink(outgoingLinksDictionary, Link.ID, Link.StartTick());
            RegisterLink(incomingLinksDictionary, Link.ID, Link.EndTick());
            RegisterLink(outgoingLinksDictionary, Link.EndTick(), Link.ID);
        }

        // Links that carry a vehicle input, consulted only by GetStatusLabel.
        _flaggedInputIDs = new HashSet<long>(VISSIMNetwork.VehicleInputs.Values.Select(V => V.LinkID));
    }

    /// <summary>
    /// The same pattern is matched against link names and behaviour-type names, ignoring case and
    /// culture.
    /// </summary>
    private static readonly Regex _headwayTypeRegex = new Regex(RuntimeGuard.Lookup(1924596325), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Keeps each list free of duplicates and in first-registration order.
    /// </summary>
    private static void RegisterLink(Dictionary<long, List<long>> dict, long key, long value)
    {
        if (!dict.TryGetValue(key, out List<long> list))
            dict[key] = list = new List<long>();

        if (!list.Contains(value))
            list.Add(value);
    }

    // Querying connection vectors:
    private List<long> incomingLinks(long linkID)
    {
        // A missing key yields a fresh empty list, so callers can read Count without null checks;
        // adding to that list does not change the map.
        return incomingLinksDictionary.TryGetValue(linkID, out List<long> links) ? links : new List<long>();
    }

    private List<long> outgoingLinks(long linkID)
    {
        return outgoingLinksDictionary.TryGetValue(linkID, out List<long> links) ? links : new List<long>();
    }

    // Evaluation queries:
    private LinkModel getLinkConnector(long linkID)
    {
        // Null for IDs that are not in the network, including start and end values that appear in
        // the chain walk.
        return _network.LinkConnectorsDict.TryGetValue(linkID, out LinkModel L) ? L : null;
    }

    private bool isLinkGeometry(long linkID) => getLinkConnector(linkID) is LinkGeometry;
    private bool isInputLink(long linkID) => ClockTimeHelper.IsDrivingBehaviorMatch(_network, linkID);
    private int lanesCount(long linkID) => getLinkConnector(linkID)?.NumofLanes ?? 0;

    /// <summary>
    /// Picks one of three labels from two flags: vehicle input, and link geometry with no entry in
    /// the incoming map. Neither flag gives an empty string.
    /// </summary>
    internal string GetStatusLabel(long LinkID)
    {
        bool is_input = _flaggedInputIDs.Contains(LinkID);
        bool hasNoUncertainIncomingDP = isLinkGeometry(LinkID) && incomingLinks(LinkID).Count == 0;

        return is_input & hasNoUncertainIncomingDP ? RuntimeGuard.Lookup(1924596301) :
            is_input ? RuntimeGuard.Lookup(1924596313) :
            hasNoUncertainIncomingDP ? RuntimeGuard.Lookup(1924596308) : string.Empty;
    }

    /// <summary>
    /// Returns the category label and passes the explanation out. A link reached again while it is
    /// still being evaluated gets an immediate label based on isInputLink and an empty explanation,
    /// without caching; this stops cycles in the neighbour recursion.
    /// </summary>
    internal string ResolveLabel(long LinkID, out string result)
    {
        string failure, aggregation;
        Tuple<string, string> cached;

        bool isCached = VISSIMNetworkEvaluationMemoization.TryGetValue(LinkID, out cached);
        if (isCached)
        {
            result = cached.Item2;
            failure = cached.Item1;
        }
        else
        {
            bool alreadyRecursing = !cacheRecursion.Add(LinkID);
            if (alreadyRecursing)
            {
                result = string.Empty;
                failure = isInputLink(LinkID) ? RuntimeGuard.Lookup(1924552899) : RuntimeGuard.Lookup(1924552709);
            }
            else
            {
                try
                {
                    aggregation = evaluateNetwork(LinkID, out result);
                    VISSIMNetworkEvaluationMemoization[LinkID] = Tuple.Create(aggregation, result);
                    failure = aggregation;
                }
                finally
                {
                    // Runs even when evaluation throws, so a failed link does not stay marked as
                    // in progress.
                    cacheRecursion.Remove(LinkID);
                }
            }
        }
        return failure;
    }

    /// <summary>
    /// Checks run in a fixed order and the first that matches decides: a missing link, a matching
    /// name, a matching behaviour-type name, the upstream neighbour, the downstream neighbour, then
    /// input status.
    /// </summary>
    private string evaluateNetwork(long LinkID, out string result)
    {
        LabelContext context = new LabelContext();
        context.Owner = this;
        long incoming, outgoing;
        List<long> cluster, chainLinks, incomingParents, outgoingFootprints;
        long? namedInput, joinIncoming, joinOutgoing;
        int startLanes, endLanes, incomingMaximum, outgoingMaximum;
        string nestedResult;
        VehicleTypeMix behavior;

        LinkModel link = getLinkConnector(LinkID);
        if (link == null)
        {
            result = RuntimeGuard.Lookup(1924596664);
            return RuntimeGuard.Lookup(1924552709);
        }

        bool bannedLinks = _headwayTypeRegex.IsMatch(link.Name ?? string.Empty);
        if (bannedLinks)
        {
            result = RuntimeGuard.Lookup(1924596626);
            return RuntimeGuard.Lookup(1924596226);
        }

        bool behaviorMatches = _network.LinkBehaviorTypes != null
            && _network.LinkBehaviorTypes.TryGetValue(link.LinkBehaviorTypeID, out behavior)
            && _headwayTypeRegex.IsMatch(behavior.Name ?? string.Empty);

        if (behaviorMatches)
        {
            result = RuntimeGuard.Lookup(1924596724);
            return RuntimeGuard.Lookup(1924596226);
        }

        // The cluster is ordered upstream to downstream and alternates link IDs with start/end
        // values, so its ends may not be links; chainLinks keeps only the link geometries.
        cluster = getConnectivityCluster(LinkID);
        context.StartLink = cluster[0];
        context.EndLink = cluster[cluster.Count - 1];
        chainLinks = cluster.Where(isLinkGeometry).ToList();
        namedInput = chainLinks.Where(context.IsNamedLink).Select(L => (long?)L).FirstOrDefault();
        context.Names = new HashSet<string>(chainLinks.Select(typenName).Where(N => !string.IsNullOrEmpty(N)), StringComparer.OrdinalIgnoreCase);

        // Exactly one entry upstream of the chain's first element, found through the same map the
        // upstream walk uses.
        incomingParents = outgoingLinks(context.StartLink);
        if (incomingParents.Count == 1)
        {
            incoming = incomingParents[0];

            if (isInputLink(incoming) && !context.HasSharedName(incoming))
            {
                startLanes = lanesCount(context.StartLink);
                incomingMaximum = incomingLinks(incoming).Where(context.IsUpstreamSibling).Select(lanesCount).DefaultIfEmpty(0).Max();
                // The check fires only for a narrowing: e.g. a chain start with 2 lanes and an
                // upstream sibling with 3. A start with 0 lanes, such as a non-link entry, never
                // fires.
                if (startLanes > 0 && startLanes < incomingMaximum)
                {
                    result = RuntimeGuard.Lookup(1924596702) + incoming.ToString() + RuntimeGuard.Lookup(1924596531) + startLanes.ToString() + RuntimeGuard.Lookup(1924530603) + incomingMaximum.ToString()
                        + RuntimeGuard.Lookup(1924596496);
                    return RuntimeGuard.Lookup(1924596226);
                }

                // A named link in the chain takes precedence. Otherwise the ends of the chain
                // end's neighbours are used, accepted only when there is at least one and none is
                // an input link.
                joinIncoming = namedInput.HasValue ? namedInput : dominantCommonInput(inputCorridorCandidate(context.EndLink));
                if (joinIncoming.HasValue)
                {
                    result = RuntimeGuard.Lookup(1924596702) + incoming.ToString() + RuntimeGuard.Lookup(1924596481) + joinIncoming.Value.ToString() + RuntimeGuard.Lookup(1924545334);
                    return RuntimeGuard.Lookup(1924596226);
                }
            }

            // When no name is shared, the neighbour's own label is resolved recursively, and this
            // link adopts the same category if the neighbour has it.
            if (!context.HasSharedName(incoming) && ResolveLabel(incoming, out nestedResult) == RuntimeGuard.Lookup(1924596226))
            {
                result = RuntimeGuard.Lookup(1924596603) + incoming.ToString() + RuntimeGuard.Lookup(1924545334);
                return RuntimeGuard.Lookup(1924596226);
            }
        }

        // Mirror of the upstream checks at the downstream end of the chain, using the opposite
        // map.
        outgoingFootprints = incomingLinks(context.EndLink);
        if (outgoingFootprints.Count == 1)
        {
            outgoing = outgoingFootprints[0];

            if (isInputLink(outgoing) && !context.HasSharedName(outgoing))
            {
                endLanes = lanesCount(context.EndLink);
                outgoingMaximum = outgoingLinks(outgoing).Where(context.IsDownstreamSibling).Select(lanesCount).DefaultIfEmpty(0).Max();
                if (endLanes > 0 && endLanes < outgoingMaximum)
                {
                    result = RuntimeGuard.Lookup(1924596563) + outgoing.ToString() + RuntimeGuard.Lookup(1924596531) + endLanes.ToString() + RuntimeGuard.Lookup(1924530603) + outgoingMaximum.ToString() + RuntimeGuard.Lookup(1924596496);
                    return RuntimeGuard.Lookup(1924596226);
                }

                joinOutgoing = namedInput.HasValue ? namedInput : dominantCommonInput(outputCorridorCandidate(context.StartLink));
                if (joinOutgoing.HasValue)
                {
                    result = RuntimeGuard.Lookup(1924596563) + outgoing.ToString() + RuntimeGuard.Lookup(1924596917) + joinOutgoing.Value.ToString() + RuntimeGuard.Lookup(1924545334);
                    return RuntimeGuard.Lookup(1924596226);
                }
            }

            if (!context.HasSharedName(outgoing) && ResolveLabel(outgoing, out nestedResult) == RuntimeGuard.Lookup(1924596226))
            {
                result = RuntimeGuard.Lookup(1924596910) + outgoing.ToString() + RuntimeGuard.Lookup(1924545334);
                return RuntimeGuard.Lookup(1924596226);
            }
        }

        // No neighbour rule applied, so the label depends only on whether this link itself
        // satisfies isInputLink.
        bool isInput = isInputLink(LinkID);
        if (isInput)
        {
            result = RuntimeGuard.Lookup(1924596871);
            return RuntimeGuard.Lookup(1924552899);
        }

        result = RuntimeGuard.Lookup(1924596970);
        return RuntimeGuard.Lookup(1924552709);
    }

    private string typenName(long L)
    {
        // Trimmed link name, or empty for a missing link or a null name.
        return (getLinkConnector(L)?.Name ?? string.Empty).Trim();
    }

    /// <summary>
    /// Grows a chain from the given link in both directions while each step is unbranched: exactly
    /// one next entry, and that entry has exactly one entry back. It also stops on revisiting an
    /// entry, and the two walks share a cap of 400 entries.
    /// </summary>
    private List<long> getConnectivityCluster(long LinkID)
    {
        long currentUpstreamID;
        LinkedList<long> queue = new LinkedList<long>();
        queue.AddFirst(LinkID);

        List<long> children;
        HashSet<long> visited = new HashSet<long> { LinkID };

        currentUpstreamID = LinkID;
        while (queue.Count < 400)
        {
            children = outgoingLinks(currentUpstreamID);

            // The index is only reached when Count is 1, because the || operator short-circuits.
            bool terminates = children.Count != 1 || incomingLinks(children[0]).Count != 1 || !visited.Add(children[0]);
            if (terminates)
                break;

            currentUpstreamID = children[0];
            queue.AddFirst(currentUpstreamID);
        }

        long currentDownstreamID = LinkID;
        while (queue.Count < 400)
        {
            var parents = incomingLinks(currentDownstreamID);

            bool terminates = parents.Count != 1 || outgoingLinks(parents[0]).Count != 1 || !visited.Add(parents[0]);
            if (terminates)
                break;

            currentDownstreamID = parents[0];
            queue.AddLast(currentDownstreamID);
        }

        return queue.ToList();
    }

    /// <summary>
    /// Returns the first candidate when there is at least one and none of them is an input link.
    /// </summary>
    private long? dominantCommonInput(IEnumerable<long> candidates)
    {
        var list = candidates.ToList();
        return list.Count > 0 && list.All(isNotInputLink) ? list[0] : null;
    }

    private long endOf(long LinkID)
    {
        // Start and end values are not SegmentProfiles, so they map to themselves.
        var link = getLinkConnector(LinkID) as SegmentProfile;
        return link != null ? link.EndTick() : LinkID;
    }

    private long startOf(long LinkID)
    {
        var link = getLinkConnector(LinkID) as SegmentProfile;
        return link != null ? link.StartTick() : LinkID;
    }

    /// <summary>
    /// Ends of the entries in the incoming map for this ID, with duplicates removed, preserving
    /// first-seen order.
    /// </summary>
    private IEnumerable<long> inputCorridorCandidate(long LinkID) =>
        incomingLinks(LinkID).Select(endOf).Distinct();

    /// <summary>
    /// Starts of the entries in the outgoing map for this ID, with duplicates removed.
    /// </summary>
    private IEnumerable<long> outputCorridorCandidate(long LinkID) =>
        outgoingLinks(LinkID).Select(startOf).Distinct();

    private bool isNotInputLink(long LinkID) => !isInputLink(LinkID);

    private sealed partial class LabelContext
    {
        /// <summary>
        /// Owner lets the context's name and sibling tests reach the resolver's maps.
        /// </summary>
        public LinkChainResolver Owner;
        /// <summary>
        /// Trimmed non-empty chain link names, compared ignoring case.
        /// </summary>
        public HashSet<string> Names;
        public long StartLink;
        public long EndLink;

        /// <summary>
        /// A chain link with a name that is not an input link.
        /// </summary>
        public bool IsNamedLink(long linkId)
        {
            return !string.IsNullOrEmpty(Owner.typenName(linkId)) && Owner.isNotInputLink(linkId);
        }

        public bool HasSharedName(long linkId)
        {
            return Names.Contains(Owner.typenName(linkId));
        }

        public bool IsUpstreamSibling(long linkId)
        {
            return linkId != StartLink;
        }

        public bool IsDownstreamSibling(long linkId)
        {
            return linkId != EndLink;
        }
    }
}

internal sealed class RouteChoice2
{
    private List<long> _componentLinks;
    private double _endDistance;
    /// <summary>
    /// Stored and returned only; MatchesRoute ignores it.
    /// </summary>
    private bool _isLocked;

    public RouteChoice Route { get; set; }

    public List<long> GetComponentLinks()
    {
        return _componentLinks;
    }

    public void SetComponentLinks(List<long> componentLinks)
    {
        _componentLinks = componentLinks;
    }

    public long EndLinkID { get; set; }

    public double GetEndDistance()
    {
        return _endDistance;
    }

    public void SetEndDistance(double endDistance)
    {
        _endDistance = endDistance;
    }

    public bool IsLocked()
    {
        return _isLocked;
    }

    public void SetIsLocked(bool isLocked)
    {
        _isLocked = isLocked;
    }

    /// <summary>
    /// True only when the end link, the exact floating-point end distance and the ordered link
    /// sequence all equal the route's. Throws when Route or either link list is null.
    /// </summary>
    public bool MatchesRoute()
    {
        return EndLinkID == Route.EndLinkID && GetEndDistance() == Route.EndDistance && GetComponentLinks().SequenceEqual(Route.ComponentLinkConnector);
    }
}
