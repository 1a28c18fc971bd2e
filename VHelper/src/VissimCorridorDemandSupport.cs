/*
 * Turns origin–destination demand into per-link flow sums and per-segment lane settings, and works
 * out how network elements connect to the link graph. CorridorFlowBuilder fills one
 * ScenarioResults in two passes. First it adds every demand cell to each link of its routed path,
 * or to an unrouted total and name list. Then each freeway segment reads those sums.
 * LinkConnectionResolver groups connectors by start or end link and runs breadth-first searches
 * over them to find an element's single side feed, single-feed chains, a position on a link and
 * connector paths for flow routes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VHelper;

internal static class CorridorFlowBuilder
{
    /// <summary>
    /// Checks its arguments, then runs two passes in a fixed order: all demand matrices are summed
    /// into the bag first, because each segment's lane set reads those finished per-link sums. A
    /// null demands or Paths sequence is treated as empty.
    /// </summary>
    internal static ScenarioResults BuildCorridorBag(
        VISSIMNetwork network,
        FreewayCorridorDefinition corridor,
        CorridorPathSet pathSet,
        CorridorRouter router,
        IEnumerable<CorridorDemandMatrix> demands,
        int startTime,
        int endTime)
    {
        if (network == null)
        {
            throw new ArgumentNullException(RuntimeGuard.Lookup(1924646035));
        }

        if (pathSet == null)
        {
            throw new ArgumentNullException(RuntimeGuard.Lookup(1924646020));
        }

        if (router == null)
        {
            throw new ArgumentNullException(RuntimeGuard.Lookup(1924646025));
        }

        ScenarioResults corridorBag = new ScenarioResults();

        foreach (CorridorDemandMatrix d in demands ?? Enumerable.Empty<CorridorDemandMatrix>())
        {
            AccumulateDemand(corridorBag, corridor, router, d);
        }

        foreach (FreewayPathRecord fwp in pathSet.Paths ?? Enumerable.Empty<FreewayPathRecord>())
        {
            // Paths with no segments add no entry to the result.
            if (fwp?.GetSegments() == null || fwp.GetSegments().Count == 0)
            {
                continue;
            }

            // One SegmentLaneSet per segment, in segment order, all using the same startTime and
            // endTime window.
            List<SegmentLaneSet> segments = fwp.GetSegments().Select(s => BuildSegmentLanes(network, corridorBag, s, startTime, endTime)).ToList();
            corridorBag.GetEntries().Add(new RoutePlanBundle(fwp, segments));
        }

        return corridorBag;
    }

    /// <summary>
    /// Adds every matrix cell of one demand class to the links of its routed corridor path. Cells
    /// that cannot be routed go to the bag's total value and name list instead.
    /// </summary>
    private static void AccumulateDemand(
        ScenarioResults corridorBag,
        FreewayCorridorDefinition corridor,
        CorridorRouter router,
        CorridorDemandMatrix demand)
    {
        IList<NetworkElement> items = demand.GetDemandItems();

        // Both indices run over the same item list, so diagonal cells, whose origin and
        // destination are the same item, are routed too.
        for (int i = 0; i < items.Count; i++)
        {
            for (int j = 0; j < items.Count; j++)
            {
                double density = demand.GetMatrix()[i, j];

                // Cells that are NaN, infinite or at most 0.01 are dropped; a cell of 0.01 is
                // skipped while 0.02 is routed.
                if (double.IsNaN(density) || double.IsInfinity(density) || density <= 0.01)
                {
                    continue;
                }

                NetworkElement from = items[i];
                NetworkElement to = items[j];

                HashSet<long> corridorRoutes = ResolveCorridorLinks(router, corridor, from, to, demand.GetCorridor());

                // A null set means no path. The density still counts toward the total, and the
                // pair is named by class and zone ids, with a looked-up placeholder where an
                // element is missing.
                if (corridorRoutes == null)
                {
                    corridorBag.SetTotalValue(corridorBag.GetTotalValue() + density);
                    corridorBag.GetNames().Add(FratarRunner.DescribeCorridorClass(demand.GetCorridor())
                        + RuntimeGuard.Lookup(1924540373)
                        + (from != null ? from.ZoneId.ToString(CultureInfo.InvariantCulture) : RuntimeGuard.Lookup(1924541588))
                        + RuntimeGuard.Lookup(1924552924)
                        + (to != null ? to.ZoneId.ToString(CultureInfo.InvariantCulture) : RuntimeGuard.Lookup(1924541588)));
                    continue;
                }

                // Each link on the path receives the full cell value, not a share. A cell of 12.5
                // on a path through links 7 and 9 adds 12.5 to both, and values from separate
                // cells on the same link add up.
                foreach (long ID in corridorRoutes)
                {
                    corridorBag.GetValueByKey()[ID] = corridorBag.GetValue(ID) + density;
                }
            }
        }
    }

    /// <summary>
    /// Returns the link ids a from-to trip uses, or null when either end is missing or the built
    /// path is null or empty. Because the result is a set, a link listed twice still receives a
    /// cell's demand once.
    /// </summary>
    internal static HashSet<long> ResolveCorridorLinks(
        CorridorRouter router,
        FreewayCorridorDefinition corridor,
        NetworkElement from,
        NetworkElement to,
        CorridorDemandClass demandClass)
    {
        List<long> corridorRoutes = from == null || to == null ? null : CorridorOdmeApplier.BuildCorridorPath(router, corridor, from, to, demandClass)?.Item1;

        if (corridorRoutes == null || corridorRoutes.Count == 0)
        {
            return null;
        }

        var all = new HashSet<long>(corridorRoutes);

        // The connector links of both elements are joined to the path, and id 0 is then removed so
        // no flow is ever booked under key 0.
        all.Add(CorridorZoneBuilder.GetConnectorLinkId(from));
        all.Add(CorridorZoneBuilder.GetConnectorLinkId(to));
        all.Remove(0);

        return all;
    }

    /// <summary>
    /// Wraps one freeway segment with a single time-window entry. The slot holds the rounded flow
    /// of the segment's link, Multiple segments also get the residual flow, and each ramp gets its
    /// own rounded flow keyed by ramp ID.
    /// </summary>
    private static SegmentLaneSet BuildSegmentLanes(VISSIMNetwork network, ScenarioResults corridorBag, FreewaySegment source, int startTime, int endTime)
    {
        var todSource = new TimeWindowSettings
        {
            StartTime = startTime,
            EndTime = endTime,
        };

        todSource.SetSlot(RoundFlow(corridorBag.GetValue(source.LinkID)));

        if (source.SegmentType == FreewaySegmentType.Multiple)
        {
            todSource.SetOptionalId(ComputeResidualFlow(network, corridorBag, source));
        }

        foreach (TrackEntry ramp in source.Ramps)
        {
            todSource.GetOffsets()[ramp.ID] = RoundFlow(corridorBag.GetValue(ramp.ID));
        }

        var seg = new SegmentLaneSet(source);

        seg.GetLanes().Add(todSource);

        return seg;
    }

    /// <summary>
    /// Flow left on a Multiple segment after its ramps and the other connectors at the link's end
    /// are taken out. Only ids present in the bag count, and the segment's own link id is left out
    /// of the end-connector sum.
    /// </summary>
    private static int ComputeResidualFlow(VISSIMNetwork network, ScenarioResults corridorBag, FreewaySegment fs)
    {
        double dRamp = fs.Ramps.Where(ramp => corridorBag.GetValueByKey().ContainsKey(ramp.ID)).Sum(ramp => corridorBag.GetValue(ramp.ID));
        double rDBase = 0;

        if (network.Links.TryGetValue(fs.LinkID, out LinkGeometry link) && link != null)
        {
            rDBase = link.GetEndConnectorIds().Where(id => corridorBag.GetValueByKey().ContainsKey(id)).Where(id => id != fs.LinkID).Sum(id => corridorBag.GetValue(id));
        }

        // The ramp and connector sums stay unrounded and the cast truncates toward zero: 1000 -
        // 150.6 - 200 = 649.4 gives 649. A negative result such as -30 becomes 0 below.
        var q = (int)(RoundFlow(corridorBag.GetValue(fs.LinkID)) - dRamp - rDBase);

        return Math.Max(0, q);
    }

    /// <summary>
    /// Math.Round rounds halves to the even integer by default, so 2.5 gives 2 and 3.5 gives 4.
    /// </summary>
    private static int RoundFlow(double x)
    {
        return (int)Math.Round(x);
    }
}

internal static class LinkConnectionResolver
{
    /// <summary>
    /// For each eligible element, looks for the one connector that feeds the entry-to-element route
    /// from the side and whose upstream side leads back to exactly one source link. It stores that
    /// connector id with SetDemand and the source link with SetCapacityLimit. Both values are
    /// cleared first, so elements with zero or several candidates end up with both null.
    /// </summary>
    internal static void ApplyLinkConnections(VISSIMNetwork net, IList<NetworkElement> elements, ISet<long> sourceLinks, ISet<long> targetLinks)
    {
        SegmentProfile entryConnector = null;

        // Connectors are grouped by the link they leave and by the link they enter, so the
        // downstream and upstream neighbours of a link each take one lookup.
        ILookup<long, SegmentProfile> outgoingConnectors = net.Connectors.Values.Where(c => c != null).ToLookup(c => c.StartTick());
        ILookup<long, SegmentProfile> incomingConnectors = net.Connectors.Values.Where(c => c != null).ToLookup(c => c.EndTick());

        HashSet<long> elementLinks = new HashSet<long>(elements.Where(e => e != null).Select(e => e.LinkId));

        // Source links and element links are protected. The forward search may cross only links
        // that are neither protected nor targets, though the element's own link is always allowed
        // as the goal.
        Func<long, bool> isProtectedLink = id => sourceLinks.Contains(id) || elementLinks.Contains(id);
        Func<long, bool> isPassableLink = id => !targetLinks.Contains(id) && !isProtectedLink(id);

        foreach (NetworkElement element in elements.Where(e => e != null))
        {
            element.SetCapacityLimit(null);
            element.SetDemand(null);

            bool skip = true;

            // Only elements that accept an origin, are not internal transfers, and whose start
            // connector exists and ends on a protected link are processed; all others keep the
            // cleared values.
            if (element.AcceptsOrigin() && !element.IsInternalTransfer())
            {
                long? connectorId = element.GetStartNodeId();

                if (connectorId.HasValue
                    && net.Connectors.TryGetValue(connectorId.Value, out entryConnector)
                    && entryConnector != null
                    && isProtectedLink(entryConnector.EndTick()))
                {
                    skip = !isProtectedLink(element.LinkId);
                }
            }

            if (skip)
            {
                continue;
            }

            // The links on some route from the entry connector's end link to the element's link,
            // or null when the element cannot be reached that way.
            HashSet<long> reachableLinks = FindLinksBetween(entryConnector.EndTick(), element.LinkId, outgoingConnectors, incomingConnectors, isPassableLink);

            if (reachableLinks == null)
            {
                continue;
            }

            // The upstream search stops as soon as it reaches a path link or a protected link, so
            // a feeder that loops back into the route or comes from another element is rejected.
            Func<long, bool> isStopLink = id => reachableLinks.Contains(id) || isProtectedLink(id);
            List<KeyValuePair<long, long>> candidates = new List<KeyValuePair<long, long>>();

            foreach (long linkId in reachableLinks.OrderBy(id => id))
            {
                foreach (SegmentProfile inc in incomingConnectors[linkId].OrderBy(c => c.ID))
                {
                    // The entry connector and connectors between two route links belong to the
                    // route itself, not to a side feed.
                    if (inc.ID == entryConnector.ID || reachableLinks.Contains(inc.StartTick()))
                    {
                        continue;
                    }

                    long sourceLink = FindSingleSource(inc.StartTick(), incomingConnectors, isStopLink);

                    if (sourceLink > 0)
                    {
                        candidates.Add(new KeyValuePair<long, long>(inc.ID, sourceLink));
                    }
                }
            }

            // Exactly one side feed is required; with none, or with two feeders such as a ramp and
            // a merging link, nothing is assigned.
            if (candidates.Count != 1)
            {
                continue;
            }

            element.SetDemand(candidates[0].Key);
            element.SetCapacityLimit(candidates[0].Value);
        }
    }

    /// <summary>
    /// Runs a forward breadth-first search from startLink over passable links, then a backward
    /// search from targetLink limited to links the forward pass reached. The result is every link
    /// on at least one start-to-target route, both ends included, or null when the target is not
    /// reached.
    /// </summary>
    private static HashSet<long> FindLinksBetween(
        long startLink,
        long targetLink,
        ILookup<long, SegmentProfile> outgoingConnectors,
        ILookup<long, SegmentProfile> incomingConnectors,
        Func<long, bool> isPassableLink)
    {
        HashSet<long> visited = new HashSet<long> { startLink };
        Queue<long> queue = new Queue<long>(visited);

        while (queue.Count > 0)
        {
            long current = queue.Dequeue();

            // The target is not expanded, so links that can only be reached through it are not
            // added.
            if (current == targetLink)
            {
                continue;
            }

            foreach (SegmentProfile outc in outgoingConnectors[current])
            {
                long next = outc.EndTick();

                if ((next == targetLink || isPassableLink(next)) && visited.Add(next))
                {
                    queue.Enqueue(next);
                }
            }
        }

        if (!visited.Contains(targetLink))
        {
            return null;
        }

        // Example: with forward visits 1, 2, 3, 4 and connectors 1→2, 2→4 and 1→3, where 3 leads
        // nowhere, walking back from 4 keeps 4, 2 and 1 and drops 3.
        HashSet<long> onPath = new HashSet<long> { targetLink };
        queue = new Queue<long>(onPath);

        while (queue.Count > 0)
        {
            foreach (SegmentProfile inc in incomingConnectors[queue.Dequeue()])
            {
                if (visited.Contains(inc.StartTick()) && onPath.Add(inc.StartTick()))
                {
                    queue.Enqueue(inc.StartTick());
                }
            }
        }

        return onPath;
    }

    /// <summary>
    /// Walks upstream from startLink and returns the single link that has no incoming connectors.
    /// It returns 0 if any reached link, startLink included, is a stop link, or if the walk finds
    /// zero or several such links, for example two on-ramps merging.
    /// </summary>
    private static long FindSingleSource(long startLink, ILookup<long, SegmentProfile> incomingConnectors, Func<long, bool> isStopLink)
    {
        HashSet<long> visited = new HashSet<long> { startLink };
        Queue<long> queue = new Queue<long>(visited);
        HashSet<long> sources = new HashSet<long>();

        while (queue.Count > 0)
        {
            long current = queue.Dequeue();

            if (isStopLink(current))
            {
                return 0;
            }

            List<SegmentProfile> incoming = incomingConnectors[current].ToList();

            if (incoming.Count == 0)
            {
                sources.Add(current);
            }

            foreach (SegmentProfile inc in incoming)
            {
                if (visited.Add(inc.StartTick()))
                {
                    queue.Enqueue(inc.StartTick());
                }
            }
        }

        return sources.Count == 1 ? sources.Single() : 0;
    }

    /// <summary>
    /// Keeps the elements whose link heads a single-feed chain above startLink. Walking upstream
    /// from startLink, every link has exactly one incoming connector until the element's link is
    /// reached, and that link has none. A null elements sequence gives an empty list.
    /// </summary>
    internal static List<NetworkElement> FilterLinksByConnector(VISSIMNetwork net, long startLink, IEnumerable<NetworkElement> elements)
    {
        ILookup<long, SegmentProfile> incomingConnectors = net.Connectors.Values.Where(c => c != null).ToLookup(c => c.EndTick());

        return (elements ?? Enumerable.Empty<NetworkElement>()).Where(e => IsSingleChain(startLink, e.LinkId, incomingConnectors)).ToList();
    }

    /// <summary>
    /// A link seen twice means a loop and gives false, as does reaching a link with zero or several
    /// incoming connectors before the target.
    /// </summary>
    private static bool IsSingleChain(long startLink, long targetLink, ILookup<long, SegmentProfile> incomingConnectors)
    {
        HashSet<long> visited = new HashSet<long>();
        long current = startLink;

        while (visited.Add(current))
        {
            List<SegmentProfile> incoming = incomingConnectors[current].ToList();

            if (incoming.Count != 1)
            {
                return false;
            }

            current = incoming[0].StartTick();

            if (current == targetLink)
            {
                return !incomingConnectors[current].Any();
            }
        }

        return false;
    }

    /// <summary>
    /// Places an element just past where connectors arrive on its link: 1 beyond the largest
    /// connector end distance on that link, clamped to the link length. Fails when the element is
    /// null, has no parent id, or its link is missing.
    /// </summary>
    internal static bool TryGetLinkPosition(VISSIMNetwork net, NetworkElement element, out long linkId, out double position)
    {
        LinkGeometry targetLink = null;

        linkId = 0;
        position = 0;

        if (element == null || !element.GetParentId().HasValue || net?.Links == null || !net.Links.TryGetValue(element.LinkId, out targetLink) || targetLink == null)
        {
            return false;
        }

        double maxEnd = net.Connectors.Values.Where(c => c != null && c.EndTick() == targetLink.ID).Select(c => c.EndDistance()).DefaultIfEmpty(0d).Max();

        linkId = targetLink.ID;
        // Example: connectors ending at 12.3 and 40 on a link of length 35 give 41, clamped to 35.
        // With no arriving connectors the position is 1.
        position = Math.Max(0d, Math.Min(targetLink.Length, maxEnd + 1d));

        return true;
    }

    /// <summary>
    /// Builds one route per positive flow, from the start link and distance to the flow's target
    /// link, along the first connector path found. At the first target with no usable path or no
    /// static route end distance, it sets error and returns false; routes already built stay in the
    /// list.
    /// </summary>
    internal static bool TryBuildFlowRoutes(
        VISSIMNetwork net,
        long startLink,
        double startDistance,
        IEnumerable<KeyValuePair<long, double>> flows,
        out List<LinkSegment2> routes,
        out string error)
    {
        double endDistance = 0;

        routes = new List<LinkSegment2>();
        error = string.Empty;

        ILookup<long, SegmentProfile> outgoingConnectors = net.Connectors.Values.Where(c => c != null).ToLookup(c => c.StartTick());

        foreach (KeyValuePair<long, double> flow in flows.Where(f => f.Value > 0))
        {
            List<long> path = FindConnectorPath(startLink, flow.Key, outgoingConnectors);
            // Paths alternate link and connector ids. For [10, 501, 11, 502, 12] the last
            // connector is 502 and the via ids are [501, 11, 502]. A missing path, or one shorter
            // than three entries, gives a null connector and fails.
            SegmentProfile lastConnector = path == null || path.Count < 3 ? null : net.Connectors[path[path.Count - 2]];
            List<long> viaIds = path != null ? path.Skip(1).Take(Math.Max(0, path.Count - 2)).ToList() : null;

            // The end distance is requested 0.5 past the point where the last connector ends on
            // the target link.
            if (lastConnector == null || !net.TryGetStaticRouteEndDistance(startLink, startDistance, viaIds, flow.Key, lastConnector.EndDistance() + 0.5, out endDistance))
            {
                error = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924330976), startLink, flow.Key);
                return false;
            }

            LinkSegment2 route = new LinkSegment2();
            route.LinkId(startLink);
            route.StartDistance = startDistance;
            route.DetectorId(flow.Key);
            route.Speed(endDistance);
            route.Flow = flow.Value;
            route.SensorIds(viaIds);
            routes.Add(route);
        }

        return true;
    }

    /// <summary>
    /// Breadth-first search over outgoing connectors that records, for each reached link, the
    /// connector that first reached it. Rebuilding from the target gives the path with the fewest
    /// connectors, as alternating link and connector ids. Returns null when the target cannot be
    /// reached or equals the start.
    /// </summary>
    private static List<long> FindConnectorPath(long startLink, long targetLink, ILookup<long, SegmentProfile> outgoingConnectors)
    {
        Dictionary<long, SegmentProfile> previous = new Dictionary<long, SegmentProfile> { { startLink, null } };
        Queue<long> queue = new Queue<long>(new long[] { startLink });

        while (queue.Count > 0 && !previous.ContainsKey(targetLink))
        {
            long current = queue.Dequeue();

            // Connectors are tried in id order, so among equally short paths the same one is
            // always chosen.
            foreach (SegmentProfile outc in outgoingConnectors[current].OrderBy(c => c.ID))
            {
                if (previous.ContainsKey(outc.EndTick()))
                {
                    continue;
                }

                previous[outc.EndTick()] = outc;
                queue.Enqueue(outc.EndTick());
            }
        }

        if (!previous.ContainsKey(targetLink) || startLink == targetLink)
        {
            return null;
        }

        List<long> path = new List<long> { targetLink };
        long link = targetLink;

        // Only startLink maps to a null connector, so the walk back ends there. Each step prepends
        // the connector id and then its start link.
        while (previous[link] != null)
        {
            path.Insert(0, previous[link].ID);
            path.Insert(0, previous[link].StartTick());
            link = previous[link].StartTick();
        }

        return path;
    }
}
