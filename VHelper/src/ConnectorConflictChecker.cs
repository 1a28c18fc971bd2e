/*
 * The conflict-area check of ConnectorSignalIndex (the file keeps the class's older name): Run
 * checks every conflict area against the turns, lanes and signal groups of its two links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using VHelper;

internal sealed partial class ConnectorSignalIndex
{
    /// <summary>
    /// Run clears findings and linkPoints, evaluates every conflict area, and only then writes the
    /// summary issues. The summaries have to come after the loop because they report what
    /// GenerateConflictArea and CheckSignalGroupConflict gathered along the way: the resolver's
    /// last error, the per-controller errors in ctlErrors, and the IDs in
    /// parallelConflictConnectors.
    /// </summary>
    internal void Run()
    {
        findings.Clear();
        linkPoints.Clear();
        foreach (ConflictArea value in network.ConflictAreas.Values)
        {
            GenerateConflictArea(value);
        }
        // The resolver's error is reported once for the whole pass, as a single Error issue,
        // rather than once per conflict area.
        if (resolver.GetLastError() != null)
        {
            VISSIMNetwork vISSIMNetwork = network;
            string name = StringTable.Lookup(114308781);
            string id = resolver.GetLastError();
            string key = StringTable.Lookup(114308741);
            VISSIMDiagnosticIssues issues = this.issues;
            AppUtilities.AddIssueRecord(vISSIMNetwork, name, id, key, default(Point), null, null, null, null, null, false, issues, IssueSeverity.Error, null);
        }
        // ctlErrors is keyed by controller ID, so each controller gets one issue here. The message
        // is whichever was written last for it: a phase-map factory exception, a null plan, or an
        // unknown conflict level.
        foreach (KeyValuePair<long, string> ctlError in ctlErrors)
        {
            VISSIMNetwork vISSIMNetwork2 = network;
            string name2 = string.Format(StringTable.Lookup(114308822), ctlError.Key);
            string pointer = StringTable.Lookup(114308650) + ctlError.Value;
            string name3 = StringTable.Lookup(114308632);
            VISSIMDiagnosticIssues issues = this.issues;
            AppUtilities.AddIssueRecord(vISSIMNetwork2, name2, pointer, name3, default(Point), null, null, null, null, null, false, issues, IssueSeverity.Error, null);
        }
        // A single issue lists every conflict area that could not be judged.
        if (parallelConflictConnectors.Count > 0)
        {
            VISSIMNetwork vISSIMNetwork3 = network;
            string name4 = StringTable.Lookup(114308701);
            // The IDs are sorted ascending and at most 12 are shown. For example, with 15
            // collected IDs the message shows the count 15, the 12 smallest IDs joined by the
            // separator string, and a trailing suffix string.
            string pointer2 = string.Format(StringTable.Lookup(114309050), parallelConflictConnectors.Count) + string.Join(StringTable.Lookup(114315561), parallelConflictConnectors.OrderBy((long x) => x).Take(12)) + ((parallelConflictConnectors.Count > 12) ? StringTable.Lookup(114309117) : string.Empty);
            string name5 = StringTable.Lookup(114309056);
            VISSIMDiagnosticIssues issues = this.issues;
            AppUtilities.AddIssueRecord(vISSIMNetwork3, name4, pointer2, name5, default(Point), null, null, null, null, null, false, issues, IssueSeverity.Error, null);
        }
    }

    /// <summary>
    /// The method is a chain of early returns, and their order matters: cheap structural checks
    /// first, then merge handling, turn and priority logic, the resolver, and finally the upstream
    /// signal search. A case ends either silently, by adding the ID to parallelConflictConnectors,
    /// by adding a finding, or by adding an issue.
    /// </summary>
    private void GenerateConflictArea(ConflictArea conf)
    {
        string suggestedShape;
        LinkModel link = network.GetRoad(conf.Link1);
        LinkModel link2 = network.GetRoad(conf.Link2);
        // Without a polyline of at least two points and one width per lane, lane shapes cannot be
        // built. Such areas are skipped silently rather than counted as undecidable.
        if (!HasLaneGeometry(link) || !HasLaneGeometry(link2))
        {
            return;
        }
        // Unlike the geometry check above, a connector with missing links or out-of-range lanes is
        // recorded as undecidable.
        if (!IsCompleteConnector(link) || !IsCompleteConnector(link2))
        {
            parallelConflictConnectors.Add(conf.ID);
            return;
        }
        // A manual conflict type equal to the looked-up value, or links that join directly at
        // their ends, need no check.
        if ((!conf.ConflTypDetmAuto && conf.ConflTypMan == StringTable.Lookup(114308876)) || IsDirectlyConnected(link, link2))
        {
            return;
        }
        // Unresolved means a neighbouring connector into the same link is incomplete. Skip means
        // the merge is judged harmless or already covered by other conflict areas.
        MergeState mergeState = GetMergeState(link, link2);
        if (mergeState == MergeState.Unresolved)
        {
            parallelConflictConnectors.Add(conf.ID);
            return;
        }
        if (mergeState == MergeState.Skip)
        {
            return;
        }
        TurnDirection direction = GetTurnDirection(link);
        TurnDirection direction2 = GetTurnDirection(link2);
        bool shareLanes = ShareLinkLanes(link, link2);
        // sameTarget holds only when both links are connectors whose GetSourceId values match.
        bool sameTarget = link is RoadSegment firstSegment && link2 is RoadSegment secondSegment && firstSegment.GetSourceId() == secondSegment.GetSourceId();
        // LanesCross builds and intersects lane shapes, so it is evaluated only when the links
        // share a target or either of them is a crossing turn. Otherwise lanesCross stays false.
        bool lanesCross = (sameTarget || IsCrossingTurn(direction) || IsCrossingTurn(direction2)) && LanesCross(link, link2, null);
        // Two connectors onto the same link that use different lanes and never cross are treated
        // as parallel movements with no conflict.
        if (sameTarget && !shareLanes && !lanesCross)
        {
            return;
        }
        // At most one of the two yield flags can be true, because MustYield requires the other
        // link to be Straight and its own link to be Left or Right. The calls swap their arguments
        // so each link is judged against the other.
        bool firstYields = MustYield(direction, direction2, link, link2, shareLanes, lanesCross);
        bool secondYields = MustYield(direction2, direction, link2, link, shareLanes, lanesCross);
        bool signalled = conf.Status == StringTable.Lookup(114308892);
        // The status already names the side that yields, so there is nothing to report.
        // firstYields is tested before secondYields.
        if (IsAlreadyResolved(conf, firstYields, secondYields))
        {
            return;
        }
        double angle = GetAngle(link, link2);
        // In automatic mode, crossing means an angle strictly between 30 and 150 degrees. For
        // example, 90 counts, but 30 and 150 do not. In manual mode it depends only on the manual
        // type.
        bool crossing = conf.ConflTypDetmAuto ? (angle > 30.0 && angle < 150.0) : conf.ConflTypMan == StringTable.Lookup(114308974);
        // With no yielding side, only a signalled, crossing area is examined further.
        if (!firstYields && !secondYields && (!signalled || !crossing))
        {
            return;
        }
        // Judging from the calls below, Item1 and Item2 hold per-lane start and end positions on
        // the first link, and Item3 and Item4 hold them on the second link.
        Tuple<List<double>, List<double>, List<double>, List<double>> ranges = RoadGeometry.GetLaneSpanBounds(link, link2);
        // When lanes are not shared and the resolver succeeds, the area becomes a grade-separated
        // finding carrying the suggested shape, and no issue is raised.
        if (!shareLanes && resolver.TryResolveConflict(conf, link, link2, ranges, out suggestedShape))
        {
            findings.Add(new GradeSeparatedConflictFinding { ConflictAreaID = conf.ID, Links = string.Format(StringTable.Lookup(114308991), link.ID, link2.ID), Evidence = suggestedShape });
            return;
        }
        // When the links share target lanes without crossing, only lanes used by both connectors
        // are searched for signals.
        List<SignalSelection> signals = CollectSignals(link, ranges.Item1, ranges.Item2, link2, shareLanes && !lanesCross);
        List<SignalSelection> signals2 = CollectSignals(link2, ranges.Item3, ranges.Item4, link, shareLanes && !lanesCross);
        // An empty list means no lane had a positive span on the conflict area, or all lanes were
        // filtered out. Such an area is dropped silently.
        if (signals.Count == 0 || signals2.Count == 0)
        {
            return;
        }
        // Conflict means at least one pair of upstream selections can show green together. Unknown
        // sends the area to the undecidable list.
        SignalConflict conflict = CompareSelections(signals, signals2, out string explanation);
        if (conflict != SignalConflict.Conflict)
        {
            if (conflict == SignalConflict.Unknown)
            {
                parallelConflictConnectors.Add(conf.ID);
            }
            return;
        }
        if (firstYields | secondYields)
        {
            long yieldingId = firstYields ? link.ID : link2.ID;
            long otherId = firstYields ? link2.ID : link.ID;
            // Only Left selects the first text. Right, or any other direction, selects the second.
            string turn = ((firstYields ? direction : direction2) == TurnDirection.Left) ? StringTable.Lookup(114308958) : StringTable.Lookup(114308943);
            string relation = shareLanes ? StringTable.Lookup(114305153) : StringTable.Lookup(114305198);
            VISSIMNetwork vISSIMNetwork = network;
            string name = string.Format(StringTable.Lookup(114305255), conf.ID);
            string pointer = string.Format(StringTable.Lookup(114305279), turn, yieldingId, relation, otherId, explanation) + (signalled ? StringTable.Lookup(114305047) : StringTable.Lookup(114305234));
            string key = StringTable.Lookup(114305139) + (firstYields ? StringTable.Lookup(114305088) : StringTable.Lookup(114305144)) + StringTable.Lookup(114305096);
            VISSIMDiagnosticIssues issues = this.issues;
            // The issue is anchored at the first link's first polyline point. The boolean passed
            // is true only when the links do not share lanes.
            AppUtilities.AddIssueRecord(vISSIMNetwork, name, pointer, key, link.GetPointByIndex(0), null, null, null, conf.ID, null, !shareLanes, issues, IssueSeverity.Error, null);
        }
        else if (signalled)
        {
            // This branch is reached only when neither link yields, which after the check above
            // means the area is both signalled and crossing.
            VISSIMNetwork vISSIMNetwork2 = network;
            string name2 = string.Format(StringTable.Lookup(114305255), conf.ID);
            string pointer2 = string.Format(StringTable.Lookup(114305455), link.ID, link2.ID);
            string key2 = StringTable.Lookup(114305523);
            VISSIMDiagnosticIssues issues2 = this.issues;
            AppUtilities.AddIssueRecord(vISSIMNetwork2, name2, pointer2, key2, link.GetPointByIndex(0), null, null, null, conf.ID, null, true, issues2, IssueSeverity.Error, null);
        }
    }

    private static bool HasLaneGeometry(LinkModel conn)
    {
        // The lane-width count must equal NumofLanes, and NumofLanes must be positive, so each
        // lane has a width.
        return conn != null && (conn.GetPolyline()?.Count ?? 0) >= 2 && conn.GetLanewidths().Count == conn.NumofLanes && conn.NumofLanes > 0;
    }

    private static bool IsDirectlyConnected(LinkModel con, LinkModel con2)
    {
        // One link is a connector leaving the other link, judged by GetLinkId.
        if (con is RoadSegment connector && connector.GetLinkId() == con2.ID)
        {
            return true;
        }
        if (con2 is RoadSegment connector2 && connector2.GetLinkId() == con.ID)
        {
            return true;
        }
        // Both are connectors leaving the same link, at positions no more than 1.0 apart, with at
        // least one from-lane in common.
        return con is RoadSegment first && con2 is RoadSegment second && first.GetLinkId() == second.GetLinkId() && Math.Abs(first.GetPosition() - second.GetPosition()) <= 1.0 && first.GetFromLanes().Intersect(second.GetFromLanes()).Any();
    }

    private Vector GetConnectorsVector(LinkModel conn)
    {
        // A connector's direction is taken from the link returned by GetLinkId at the connector's
        // position. Any other link uses its own direction at distance 0.
        if (conn is RoadSegment connector && network.Links.TryGetValue(connector.GetLinkId(), out Link3 value))
        {
            return value.GetVectorAtDistance(connector.GetPosition());
        }
        return conn.GetVectorAtDistance(0.0);
    }

    private bool HasBothLinks(RoadSegment connector)
    {
        // Both the link named by GetLinkId and the link named by GetSourceId must exist and have
        // at least two polyline points.
        return network.Links.TryGetValue(connector.GetLinkId(), out Link3 fromLink) && fromLink.GetPolyline().Count >= 2 && network.Links.TryGetValue(connector.GetSourceId(), out Link3 toLink) && toLink.GetPolyline().Count >= 2;
    }

    private bool IsCompleteConnector(LinkModel conn)
    {
        RoadSegment connector = conn as RoadSegment;
        if (connector == null)
        {
            // Only connectors carry lane mappings, so any other link counts as complete.
            return true;
        }
        // Each side must map exactly NumofLanes lanes, and every lane number must exist on its
        // link, using 1-based numbering.
        return HasBothLinks(connector) && connector.GetFromLanes().Count == connector.NumofLanes && connector.GetToLanes().Count == connector.NumofLanes && connector.GetFromLanes().All((int lane) => IsValidFromLane(connector, lane)) && connector.GetToLanes().All((int lane) => IsValidToLane(connector, lane));
    }

    private TurnDirection GetTurnDirection(LinkModel conn)
    {
        if (conn is Link3)
        {
            return TurnDirection.Straight;
        }
        RoadSegment connector = conn as RoadSegment;
        if (connector == null || !HasBothLinks(connector))
        {
            return TurnDirection.Unknown;
        }
        // The angle is signed, in degrees, between the connector's entry direction and the
        // direction of the GetSourceId link at the distance given by GetSpeed.
        double angle = Vector.AngleBetween(GetConnectorsVector(conn), network.Links[connector.GetSourceId()].GetVectorAtDistance(connector.GetSpeed()));
        // The boundaries fall into Unknown. For example, 45 gives Left, -90 gives Right, 170 gives
        // Unknown, and exactly 30 also gives Unknown.
        if (Math.Abs(angle) < 30.0)
        {
            return TurnDirection.Straight;
        }
        if (angle > 30.0 && angle < 150.0)
        {
            return TurnDirection.Left;
        }
        if (angle < -30.0 && angle > -150.0)
        {
            return TurnDirection.Right;
        }
        return TurnDirection.Unknown;
    }

    private bool MustYield(TurnDirection direction, TurnDirection otherDirection, LinkModel conn, LinkModel other, bool shareLanes, bool lanesCross)
    {
        // Only a turning link can yield, and only to a link that goes straight.
        if (otherDirection != TurnDirection.Straight || (direction != TurnDirection.Left && direction != TurnDirection.Right))
        {
            return false;
        }
        // With invertPriority false, a Left turn yields only to a straight link coming the
        // opposite way, at 150 degrees or more. With invertPriority true, that rule applies to
        // Right instead.
        if (direction == (invertPriority ? TurnDirection.Right : TurnDirection.Left))
        {
            return IsOpposite(conn, other);
        }
        // The other turn side yields when it shares target lanes or its lanes cross the other
        // link's lanes.
        return shareLanes | lanesCross;
    }

    private bool IsCrossingTurn(TurnDirection direction)
    {
        // This is the turn side that MustYield judges by lane sharing or crossing, which is why
        // GenerateConflictArea computes lanesCross for it.
        return direction == (invertPriority ? TurnDirection.Left : TurnDirection.Right);
    }

    internal static bool ShareLinkLanes(LinkModel first, LinkModel second)
    {
        if (first == null || second == null)
        {
            return false;
        }
        if (first is RoadSegment firstConnector)
        {
            if (second is RoadSegment secondConnector)
            {
                // Two connectors share lanes when they enter the same link and have a to-lane in
                // common.
                return firstConnector.GetSourceId() == secondConnector.GetSourceId() && firstConnector.GetToLanes().Intersect(secondConnector.GetToLanes()).Any();
            }
            if (firstConnector.GetSourceId() == second.ID)
            {
                // A connector entering the other link shares lanes if any of its to-lanes exists
                // on that link.
                return firstConnector.GetToLanes().Any((int lane) => IsLaneOf(second, lane));
            }
        }
        return second is RoadSegment connector && connector.GetSourceId() == first.ID && connector.GetToLanes().Any((int lane) => IsLaneOf(first, lane));
    }

    private MergeState GetMergeState(LinkModel first, LinkModel second)
    {
        // The pair is normalised so that from is a connector whose GetSourceId is link. The first
        // ordering is tried, then the swapped one.
        RoadSegment from = first as RoadSegment;
        Link3 link = second as Link3;
        if (from == null || link == null || from.GetSourceId() != link.ID)
        {
            from = second as RoadSegment;
            link = first as Link3;
        }
        // Without a connector-into-link pair, or when a vehicle input sits on the link, or when no
        // connectors are indexed for the link, the area is handled as a normal conflict.
        if (from == null || link == null || from.GetSourceId() != link.ID || network.VehicleInputs.Values.Any((VehicleInput input) => IsInputOnLink(input, from, link)) || !connectorsByLink.TryGetValue(link.ID, out List<RoadSegment> connectors))
        {
            return MergeState.None;
        }
        List<RoadSegment> others = connectors.Where((RoadSegment c) => IsOtherConnector(c, from, link)).ToList();
        // Any incomplete neighbouring connector makes the merge undecidable.
        if (others.Any((RoadSegment c) => IsUnresolvedConnector(c, from, link)))
        {
            return MergeState.Unresolved;
        }
        HashSet<int> otherLanes = new HashSet<int>(others.SelectMany((RoadSegment c) => c.GetToLanes()));
        // A signal head near the merge keeps it under the normal signal check.
        if (headsByLink.TryGetValue(link.ID, out List<VISSIMSignalHead> heads) && heads.Any((VISSIMSignalHead h) => IsHeadInMergeArea(h, from, link)))
        {
            return MergeState.None;
        }
        // Neighbours exist, their target lanes are disjoint from this connector's, and the lanes
        // do not cross them, so the merge is skipped.
        if (others.Count > 0 && !otherLanes.Overlaps(from.GetToLanes()) && !LanesCross(from, link, otherLanes))
        {
            return MergeState.Skip;
        }
        // A crossing of lanes used only by other connectors, or a merge that is not short, leads
        // to a normal check.
        if (LanesCross(from, link, new HashSet<int>(otherLanes.Except(from.GetToLanes()))) || !IsShortMerge(from, link))
        {
            return MergeState.None;
        }
        // Every neighbour that overlaps or crosses this connector must already have its own
        // conflict area. One missing area is enough to fall back to the normal check.
        foreach (RoadSegment target in others)
        {
            if (!ShareLinkLanes(from, target) && !LanesCross(from, target, null))
            {
                continue;
            }
            if (!network.ConflictAreas.Values.Any((ConflictArea area) => IsConflictBetween(area, from, target)))
            {
                return MergeState.None;
            }
        }
        return MergeState.Skip;
    }

    private static bool IsShortMerge(RoadSegment connector, Link3 link)
    {
        // The tolerance is the larger total lane width. For example, widths of 7.0 and 10.5 give
        // 10.5, and a GetSpeed value of 12 then fails the check.
        double tolerance = Math.Max(connector.GetTotalLaneWidth(), link.GetTotalLaneWidth());
        if (connector.GetSpeed() > tolerance)
        {
            return false;
        }
        Tuple<List<double>, List<double>, List<double>, List<double>> ranges = RoadGeometry.GetLaneSpanBounds(connector, link);
        for (int i = 0; i < ranges.Item1.Count; i++)
        {
            // Each lane with a positive span must start within the tolerance of the connector's
            // end and reach within 0.1 of it. For example, with Length 40 and tolerance 10.5, a
            // span of 32 to 39.95 passes, while 25 to 40 fails because 15 is greater than 10.5.
            if (ranges.Item2[i] > ranges.Item1[i] && (connector.Length - ranges.Item1[i] > tolerance || ranges.Item2[i] < connector.Length - 0.1))
            {
                return false;
            }
        }
        return true;
    }

    private static bool IsAlreadyResolved(ConflictArea conf, bool firstYields, bool secondYields)
    {
        if (firstYields)
        {
            // When the first link yields, only the first pair of statuses counts, and secondYields
            // is not consulted.
            return conf.Status == StringTable.Lookup(114305299) || conf.Status == StringTable.Lookup(114305390);
        }
        return secondYields && (conf.Status == StringTable.Lookup(114305323) || conf.Status == StringTable.Lookup(114305286));
    }

    private static bool LanesCross(LinkModel first, LinkModel second, HashSet<int> lanes)
    {
        // Lane shapes are rebuilt on the link objects themselves when their count differs from
        // NumofLanes, so later calls reuse them.
        if (first.GetLaneShapes().Count != first.NumofLanes)
        {
            first.BuildLaneGeometries(first is RoadSegment, false);
        }
        if (second.GetLaneShapes().Count != second.NumofLanes)
        {
            second.BuildLaneGeometries(second is RoadSegment, false);
        }
        foreach (List<Point> lane in first.GetLaneShapes())
        {
            // lanes holds 1-based lane numbers of the second link. Null means all of its lanes.
            foreach (List<Point> other in second.GetLaneShapes().Where((List<Point> points, int index) => IsSelectedLane(lanes, index)))
            {
                foreach (Point point in RoadGeometry.ComputeMiteredOffsetPoints(lane, other, false))
                {
                    // Intersection points within 0.1 of any lane's first or last point are
                    // ignored, so lanes that only touch at their ends do not count as crossing.
                    if ((point - lane[0]).Length > 0.1 && (point - lane[lane.Count - 1]).Length > 0.1 && (point - other[0]).Length > 0.1 && (point - other[other.Count - 1]).Length > 0.1)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    private double GetAngle(LinkModel conn, LinkModel conn2)
    {
        // The result is unsigned, from 0 to 180 degrees, so the order of the two links does not
        // matter.
        return Math.Abs(Vector.AngleBetween(GetConnectorsVector(conn), GetConnectorsVector(conn2)));
    }

    private bool IsOpposite(LinkModel conn, LinkModel conn2)
    {
        return GetAngle(conn, conn2) >= 150.0;
    }

    private List<SignalSelection> CollectSignals(LinkModel conn, IList<double> starts, IList<double> ends, LinkModel other, bool sharedLanesOnly)
    {
        List<SignalSelection> result = new List<SignalSelection>();
        // Lanes are searched 0-based here and passed to FindSignals as 1-based numbers. The loop
        // stops at the shortest of the lane count and the two range lists.
        for (int lane = 0; lane < conn.NumofLanes && lane < starts.Count && lane < ends.Count; lane++)
        {
            if (!(ends[lane] > starts[lane]))
            {
                continue;
            }
            if (sharedLanesOnly && conn is RoadSegment connector && other is RoadSegment otherConnector && connector.GetSourceId() == otherConnector.GetSourceId() && !otherConnector.GetToLanes().Contains(connector.GetToLanes()[lane]))
            {
                continue;
            }
            double position = starts[lane];
            RoadSegment incoming = other as RoadSegment;
            // When the other link is a connector entering this link, the search starts 0.02 before
            // its GetSpeed value if that lies earlier, so a head at or after that point is not
            // picked up.
            if (incoming != null && incoming.GetSourceId() == conn.ID)
            {
                if (sharedLanesOnly && !incoming.GetToLanes().Contains(lane + 1))
                {
                    continue;
                }
                position = Math.Min(position, incoming.GetSpeed() - 0.02);
            }
            result.AddRange(FindSignals(conn, lane + 1, position, new HashSet<long>(), 0));
        }
        return result;
    }

    /// <summary>
    /// The search walks upstream from a lane position and returns selections. A null entry means
    /// unknown, SignalSelection.Empty means nothing found, and a head means that head governs the
    /// lane.
    /// </summary>
    private List<SignalSelection> FindSignals(LinkModel conn, int lane, double position, HashSet<long> visited, int depth)
    {
        List<SignalSelection> unknown = new List<SignalSelection> { null };
        // The depth limit of 16 and the visited set stop loops through cyclic link and connector
        // chains. Invalid lanes also give unknown.
        if (conn == null || depth > 16 || !visited.Add(conn.ID) || lane <= 0 || lane > conn.NumofLanes)
        {
            return unknown;
        }
        if (headsByLink.TryGetValue(conn.ID, out List<VISSIMSignalHead> linkHeads))
        {
            // Heads on this lane at or before the position are ordered nearest first, meaning the
            // largest Distance first.
            List<VISSIMSignalHead> heads = linkHeads.Where((VISSIMSignalHead h) => IsHeadBefore(h, conn, lane, position)).OrderByDescending((VISSIMSignalHead h) => h.Distance).ToList();
            if (heads.Count > 0)
            {
                // Heads on the same lane that disagree on their groups make the lane undecidable.
                if (heads.Any((VISSIMSignalHead h) => h.SignalGroup != heads[0].SignalGroup || h.OrSignalGroup != heads[0].OrSignalGroup))
                {
                    return unknown;
                }
                RoadSegment connector = conn as RoadSegment;
                // For a connector, a head on its from-link lane at a distance between 0 and the
                // connector's position that shows a different group also makes the result unknown.
                if (connector != null && lane <= connector.GetFromLanes().Count && headsByLink.TryGetValue(connector.GetLinkId(), out List<VISSIMSignalHead> fromHeads) && fromHeads.Any((VISSIMSignalHead h) => h.LaneID == connector.GetFromLanes()[lane - 1] && h.Distance <= connector.GetPosition() && h.Distance >= 0.0 && (h.SignalGroup != heads[0].SignalGroup || h.OrSignalGroup != heads[0].OrSignalGroup)))
                {
                    return unknown;
                }
                return new List<SignalSelection> { new SignalSelection { Head = heads[0] } };
            }
        }
        RoadSegment segment = conn as RoadSegment;
        if (segment != null)
        {
            if (!IsCompleteConnector(segment) || lane > segment.GetFromLanes().Count || !network.Links.TryGetValue(segment.GetLinkId(), out Link3 fromLink))
            {
                return unknown;
            }
            // A connector without a head of its own continues on its from-link, at the mapped
            // from-lane and the connector's position.
            return FindSignals(fromLink, segment.GetFromLanes()[lane - 1], segment.GetPosition(), visited, depth + 1);
        }
        // A link without a head follows every connector that ends on this lane at or before the
        // position. Each branch gets its own copy of visited, so separate branches may pass
        // through the same link.
        List<SignalSelection> found = new List<SignalSelection>();
        if (!connectorsByLink.TryGetValue(conn.ID, out List<RoadSegment> incoming))
        {
            return new List<SignalSelection> { SignalSelection.Empty };
        }
        foreach (RoadSegment connector in incoming.Where((RoadSegment c) => IsIncomingConnector(c, conn, lane, position)))
        {
            if (connector.GetToLanes().Count != connector.NumofLanes || connector.GetToLanes().Any((int toLane) => IsInvalidLane(conn, lane, toLane)))
            {
                return unknown;
            }
            for (int index = 0; index < connector.GetToLanes().Count; index++)
            {
                if (connector.GetToLanes()[index] == lane)
                {
                    // A connector is searched from its end, at Length, on the lane whose to-lane
                    // matches.
                    found.AddRange(FindSignals(connector, index + 1, connector.Length, new HashSet<long>(visited), depth + 1));
                }
            }
        }
        if (found.Count <= 0)
        {
            return new List<SignalSelection> { SignalSelection.Empty };
        }
        return found;
    }

    /// <summary>
    /// Every pair of selections is compared. A single conflicting pair makes the result Conflict,
    /// with the first reason found. Otherwise any unknown pair makes it Unknown, and if there is
    /// none the result is None.
    /// </summary>
    private SignalConflict CompareSelections(IList<SignalSelection> selections, IList<SignalSelection> selections2, out string explanation)
    {
        bool unknown = false;
        explanation = null;
        foreach (SignalSelection selection in selections)
        {
            foreach (SignalSelection selection2 in selections2)
            {
                SignalConflict result = CompareSelection(selection, selection2, out string reason);
                unknown |= result == SignalConflict.Unknown;
                if (result == SignalConflict.Conflict && explanation == null)
                {
                    explanation = reason;
                }
            }
        }
        if (explanation != null)
        {
            return SignalConflict.Conflict;
        }
        return unknown ? SignalConflict.Unknown : SignalConflict.None;
    }

    private SignalConflict CompareSelection(SignalSelection selection, SignalSelection selection2, out string explanation)
    {
        explanation = null;
        if (selection == null || selection2 == null)
        {
            return SignalConflict.Unknown;
        }
        if (selection.Head != null && selection2.Head != null)
        {
            return CompareHeads(selection.Head, selection2.Head, out explanation);
        }
        // Neither side has a signal head upstream, so both can enter at any time and the pair
        // counts as a conflict.
        if (selection.Head == null && selection2.Head == null)
        {
            explanation = StringTable.Lookup(114305403);
            return SignalConflict.Conflict;
        }
        VISSIMSignalHead head = selection.Head ?? selection2.Head;
        // When only one side is signalled, the head is compared with itself, so the result depends
        // on how the plan rates that group against itself.
        SignalConflict result = CompareHeads(head, head, out string reason);
        if (result == SignalConflict.Conflict)
        {
            explanation = StringTable.Lookup(114305701) + reason;
        }
        return result;
    }

    private SignalConflict CompareHeads(VISSIMSignalHead head, VISSIMSignalHead head2, out string explanation)
    {
        explanation = null;
        if (head == null || head2 == null)
        {
            return SignalConflict.Unknown;
        }
        bool unknown = false;
        // Both the main group and the OrSignalGroup of each head take part. Blank entries are
        // dropped, and the first conflicting pair ends the search.
        foreach (string group in new string[] { head.SignalGroup, head.OrSignalGroup }.Where((string s) => !string.IsNullOrWhiteSpace(s)))
        {
            foreach (string group2 in new string[] { head2.SignalGroup, head2.OrSignalGroup }.Where((string s) => !string.IsNullOrWhiteSpace(s)))
            {
                SignalConflict result = CheckSignalGroupConflict(group, group2);
                unknown |= result == SignalConflict.Unknown;
                if (result == SignalConflict.Conflict)
                {
                    explanation = StringTable.Lookup(114305664) + group + StringTable.Lookup(114305686) + group2 + ((group == head.OrSignalGroup || group2 == head2.OrSignalGroup) ? StringTable.Lookup(114305767) : string.Empty);
                    return result;
                }
            }
        }
        // A missing main group on either head limits the result to Unknown.
        if (string.IsNullOrWhiteSpace(head.SignalGroup) || string.IsNullOrWhiteSpace(head2.SignalGroup))
        {
            unknown = true;
        }
        return unknown ? SignalConflict.Unknown : SignalConflict.None;
    }

    internal SignalConflict CheckSignalGroupConflict(string signalGroup, string signalGroup2)
    {
        if (!TryParseSignalGroup(signalGroup, out long controllerId, out int groupId) || !TryParseSignalGroup(signalGroup2, out long controllerId2, out int groupId2))
        {
            return SignalConflict.Unknown;
        }
        if (!network.SignalControllers.TryGetValue(controllerId, out VISSIMSignalController controller) || !network.SignalControllers.TryGetValue(controllerId2, out VISSIMSignalController controller2) || !controller.SignalGroups.ContainsKey(groupId) || !controller2.SignalGroups.ContainsKey(groupId2))
        {
            return SignalConflict.Unknown;
        }
        // Groups from different controllers cannot be compared, so the result is Unknown.
        if (controllerId != controllerId2)
        {
            return SignalConflict.Unknown;
        }
        // The phase map is cached per controller, including a null result, so a failing factory is
        // called only once per controller.
        if (!phaseMapsByController.TryGetValue(controllerId, out OverlapPhaseMap plan))
        {
            try
            {
                plan = phaseMapFactory(controller);
            }
            catch (Exception ex)
            {
                ctlErrors[controllerId] = ex.Message;
            }
            phaseMapsByController[controllerId] = plan;
            if (plan == null && !ctlErrors.ContainsKey(controllerId))
            {
                ctlErrors[controllerId] = StringTable.Lookup(114305790);
            }
        }
        if (plan == null)
        {
            return SignalConflict.Unknown;
        }
        // Compatible groups run together, so the two movements conflict.
        ConflictLevel level = plan.GetConflictLevel(groupId, groupId2);
        // Conflicting groups never run together, so the result is None. Any other level gives
        // Unknown and records an error against the controller.
        SignalConflict result = level == ConflictLevel.Compatible ? SignalConflict.Conflict : level == ConflictLevel.Conflicting ? SignalConflict.None : SignalConflict.Unknown;
        if (result == SignalConflict.Unknown)
        {
            ctlErrors[controllerId] = StringTable.Lookup(114305591);
        }
        return result;
    }

    private static bool TryParseSignalGroup(string signalGroup, out long controllerId, out int groupId)
    {
        controllerId = 0L;
        groupId = 0;
        // The text must be exactly two space-separated positive numbers, the controller and then
        // the group. For example, "3 12" gives 3 and 12, while "3", "3 0" and "a 1" fail.
        string[] parts = (signalGroup ?? string.Empty).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        return parts.Length == 2 && long.TryParse(parts[0], out controllerId) && int.TryParse(parts[1], out groupId) && controllerId > 0 && groupId > 0;
    }

    private bool IsValidFromLane(RoadSegment connector, int lane)
    {
        return network.Links.TryGetValue(connector.GetLinkId(), out Link3 fromLink) && IsLaneOf(fromLink, lane);
    }

    private bool IsValidToLane(RoadSegment connector, int lane)
    {
        return network.Links.TryGetValue(connector.GetSourceId(), out Link3 toLink) && IsLaneOf(toLink, lane);
    }

    private static bool IsLaneOf(LinkModel link, int lane)
    {
        // Lane numbers are 1-based.
        return lane >= 1 && lane <= link.NumofLanes;
    }

    private static bool IsInputOnLink(VehicleInput input, RoadSegment from, Link3 link)
    {
        return input.LinkID == link.ID;
    }

    private static bool IsOtherConnector(RoadSegment connector, RoadSegment from, Link3 link)
    {
        return connector.ID != from.ID;
    }

    private bool IsUnresolvedConnector(RoadSegment connector, RoadSegment from, Link3 link)
    {
        return !IsCompleteConnector(connector);
    }

    /// <summary>
    /// A head on one of the lanes the connector feeds, within the stretch IsShortMerge allows for
    /// the merge.
    /// </summary>
    private static bool IsHeadInMergeArea(VISSIMSignalHead head, RoadSegment from, Link3 link)
    {
        return from.GetToLanes().Contains(head.LaneID) && head.Distance <= Math.Max(from.GetTotalLaneWidth(), link.GetTotalLaneWidth());
    }

    private static bool IsConflictBetween(ConflictArea area, LinkModel first, LinkModel second)
    {
        // The links may appear in either order on the area.
        return (area.Link1 == first.ID && area.Link2 == second.ID) || (area.Link1 == second.ID && area.Link2 == first.ID);
    }

    private static bool IsSelectedLane(HashSet<int> lanes, int index)
    {
        // index is 0-based, while lanes holds 1-based numbers.
        return lanes == null || lanes.Contains(index + 1);
    }

    private static bool IsHeadBefore(VISSIMSignalHead head, LinkModel conn, int lane, double position)
    {
        // Only heads on the given lane at or before the position qualify.
        return head.LaneID == lane && head.Distance <= position;
    }

    private static bool IsIncomingConnector(RoadSegment connector, LinkModel conn, int lane, double position)
    {
        // The connector's GetSpeed value must not exceed the position, and it must end on the
        // lane.
        return connector.GetSpeed() <= position && connector.GetToLanes().Contains(lane);
    }

    private static bool IsInvalidLane(LinkModel conn, int lane, int toLane)
    {
        // The lane is out of range for the link, using 1-based numbering.
        return toLane < 1 || toLane > conn.NumofLanes;
    }

    private sealed class SignalSelection
    {
        /// <summary>
        /// Empty has no Head and marks a lane with no signal upstream. It differs from a null entry
        /// in a list, which marks an unknown result.
        /// </summary>
        internal static readonly SignalSelection Empty = new SignalSelection();

        internal VISSIMSignalHead Head;
    }
}
