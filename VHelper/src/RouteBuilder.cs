/*
 * Builds the boundary model of one polygon area from a network's links, connectors, static routes
 * and vehicle inputs. Build runs the steps in a fixed order, and each step reads what the one
 * before it stored in the RouteSet. Link parts inside the polygon are keyed by id in
 * GetConnectorsByKey, and StationMatches tests stations against them. Connectors are accepted only
 * when they chain inside links. Routes are cut into blocks over accepted ids, and the blocks are
 * grouped into path records. Those records then drive the proposed boundary inputs. SynthesizeLine
 * does the polygon clipping, and BuildPolygon rejects degenerate polygons up front.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using VHelper;

/// <summary>
/// Builds the route boundary set of a polygon region from the native VISSIM links, connectors,
/// static routes and vehicle inputs.
/// </summary>
public sealed class RouteBuilder
{
    /// <summary>
    /// Tolerance in network length units. It is used for coincident points, station comparisons,
    /// marker deduplication and the zero-area test, so changing it changes every geometric decision
    /// in this class.
    /// </summary>
    private const double EPSILON = 0.01;

    public RouteBuilder()
    {
    }

    /// <summary>
    /// Returns a new RouteSet. A null options value means defaults. Invalid polygon geometry or a
    /// point-basis mismatch throws before any result is returned.
    /// </summary>
    public RouteSet Build(VISSIMNetwork network, MapElement region, RouteOptions options)
    {
        if (network == null) throw new ArgumentNullException(RuntimeGuard.Lookup(1924184748));
        if (region == null) throw new ArgumentNullException(RuntimeGuard.Lookup(1924184721));

        // The polygon is validated before the RouteSet is created, so a bad region fails early
        // with an ArgumentException.
        var polygon = BuildPolygon(region);
        options = options ?? new RouteOptions();

        var document = new RouteSet();
        document.SetNetwork(network);
        document.SetZone(region);
        document.RouteValuesAreVolumes = options.RouteValuesAreVolumes;

        // The order is required. Connectors need the link parts already stored. Routes need the
        // ids of accepted links and connectors. AssignRoutes needs the route flows.
        // SynthesizeInputs groups the path records that AssignRoutes produced.
        SynthesizeLinks(network, region, polygon, document);
        SynthesizeConnectors(network, region, polygon, document);
        SynthesizeRoutes(network, document);
        AssignRoutes(document);
        SynthesizeInputs(network, document);

        // When route values are not treated as volumes, no proposed boundary volumes are produced
        // later, and this informational message explains that.
        if (!options.RouteValuesAreVolumes)
            document.Messages.Add("V9.0 does not estimate origin-destination route volumes from Route.Values; incoming VISSIM input becomes the exact Stage V10.2 boundary demand row, or a diagnostic when its time semantics do not map to route periods.");

        return document;
    }

    /// <summary>
    /// Clips every link to the polygon in ascending id order. Each link goes either to
    /// GetVehicleInputs, which holds links with at least one inside part, or to GetVolumeInputs.
    /// Entry and exit markers are placed where inside parts begin or end away from the link ends.
    /// </summary>
    private static void SynthesizeLinks(VISSIMNetwork network, MapElement region, IList<Point> polygon, RouteSet document)
    {
        foreach (LinkGeometry link in network.Links.Values.OrderBy(x => x.ID))
        {
            // A link with no polyline or a single point cannot be clipped. It lands in the same
            // list as links lying fully outside the polygon, plus a warning.
            if (link.GetPolyline() == null || link.GetPolyline().Count < 2)
            {
                document.GetVolumeInputs().Add(link);
                document.Warnings.Add("Link " + link.ID.ToString() + " has fewer than two points and was not synthesized.");
                continue;
            }

            // Throws InvalidOperationException when the region's IsVisible() differs from the
            // link's IsFlagged(). This check aborts the whole Build.
            ValidatePointBasis(region, link);
            var intersection = SynthesizeLine(link.GetPolyline(), polygon, link.ID);
            // Every part is stamped with the link id, because later lookups and markers identify
            // parts by LinkID.
            foreach (var item in intersection.Segments()) item.LinkID = link.ID;
            if (intersection.Segments().Count == 0)
            {
                document.GetVolumeInputs().Add(link);
                continue;
            }

            document.GetVehicleInputs().Add(link);
            // Stores the inside parts keyed by link id. StationMatches reads this dictionary for
            // links and connectors alike.
            document.GetConnectorsByKey()[link.ID] = intersection.Segments();
            if (intersection.Segments().Count > 1)
                document.Messages.Add("Link " + link.ID.ToString() + " crosses the polygon several times. Only source-native link parts are preserved; no hidden legal bridge or lane connector is invented.");

            // Example: on a 100-long link whose inside part runs from 30 to 70, an entry marker
            // goes at 30 and an exit marker at 70. A part from 0 to 70 gets only the exit marker,
            // because the link already starts inside.
            foreach (var part in intersection.Segments())
            {
                if (part.StartDistance > EPSILON)
                    AddMarker(document, link, part.StartDistance, RoutingEnums.ZoneCrossing.Entering, part);
                if (part.GetOffset() < intersection.Length - EPSILON)
                    AddMarker(document, link, part.GetOffset(), RoutingEnums.ZoneCrossing.Exiting, part);
            }
        }
    }

    /// <summary>
    /// Keeps a connector only when it lies wholly inside the polygon as one part, and both of its
    /// ends sit on inside parts of accepted links. Every other connector goes to GetStopPoints.
    /// </summary>
    private static void SynthesizeConnectors(VISSIMNetwork network, MapElement region, IList<Point> polygon, RouteSet document)
    {
        // Snapshot of the ids of links that have inside parts. SynthesizeLinks must have run
        // first, or this set is empty and every connector is rejected.
        HashSet<long> insideLinks = new HashSet<long>(document.GetVehicleInputs().Select(x => x.ID));
        foreach (SegmentProfile connector in network.Connectors.Values.OrderBy(x => x.ID))
        {
            if (connector.GetPolyline() == null || connector.GetPolyline().Count < 2)
            {
                document.GetStopPoints().Add(connector);
                document.Warnings.Add("Connector " + connector.ID.ToString() + " has fewer than two points and was not synthesized.");
                continue;
            }

            ValidatePointBasis(region, connector);
            var intersection = SynthesizeLine(connector.GetPolyline(), polygon, connector.ID);
            // A connector counts as crossing when any inside part starts after 0 or ends before
            // the full length. Example: a connector of length 20 clipped to the range 5 to 20
            // crosses; one clipped to 0 to 20 does not. A connector lying fully outside has no
            // parts and so is not crossing, but it still fails the single-part test below.
            bool crossesBoundary = intersection.Segments().Any(part => part.StartDistance > EPSILON || part.GetOffset() < intersection.Length - EPSILON);
            if (crossesBoundary)
            {
                document.GetStopPoints().Add(connector);
                document.Messages.Add("Connector " + connector.ID.ToString() + RuntimeGuard.Lookup(1924185086));
                continue;
            }

            // The ids returned by StartTick() and EndTick() must be inside links. The stations
            // from StartDistance() and EndDistance() must also fall within those links' inside
            // parts, with EPSILON tolerance.
            bool chainedToInsideLinks = insideLinks.Contains(connector.StartTick()) && insideLinks.Contains(connector.EndTick()) &&
                StationMatches(document, connector.StartTick(), connector.StartDistance()) &&
                StationMatches(document, connector.EndTick(), connector.EndDistance());

            if (intersection.Segments().Count == 1 && chainedToInsideLinks)
            {
                foreach (var part in intersection.Segments()) part.LinkID = connector.ID;
                // Accepted connector parts are keyed by the connector id in the same dictionary as
                // link parts. This makes the connector a valid station for StationMatches and an
                // eligible id for routes.
                document.GetConnectorsByKey()[connector.ID] = intersection.Segments();
                document.GetStops().Add(connector);
            }
            else
            {
                document.GetStopPoints().Add(connector);
            }
        }
    }

    /// <summary>
    /// For each static route, in decision id and then route id order, the traversal is split into
    /// runs over accepted links and connectors. Each run becomes one RouteDecision in Signals,
    /// classified as Unchanged, Synthetic or Blocked. A route with no run becomes a single Removed
    /// entry.
    /// </summary>
    private static void SynthesizeRoutes(VISSIMNetwork network, RouteSet document)
    {
        // Eligible ids are the accepted links plus the accepted connectors, so a traversal stays
        // inside only while it uses ids clipped into the area.
        HashSet<long> eligibleLinks = new HashSet<long>(document.GetVehicleInputs().Select(x => x.ID));
        eligibleLinks.UnionWith(document.GetStops().Select(x => x.ID));

        foreach (VehicleInput2 decision in network.StaticRoutingDecisions.Values.OrderBy(x => x.ID))
        {
            foreach (RouteChoice route in decision.Routes.Values.OrderBy(x => x.ID))
            {
                var traversal = route.BuildStaticRoute();
                var blocks = GetPositiveBlocks(traversal, eligibleLinks);
                if (blocks.Count == 0)
                {
                    var removed = new RouteDecision();
                    removed.SetDecision(decision);
                    removed.Route = route;
                    removed.SetTurnDirection(ReasonCode.None);
                    removed.Disposition = RoutingEnums.ElementStatus.Removed;
                    removed.Notes = "No positive-length source traversal passes through the synthesized site; native VISSIM does not estimate zero-link route Values from nested decisions.";
                    document.Signals.Add(removed);
                    continue;
                }

                // Example: a route passing outside and back in gives two blocks. It produces two
                // RouteDecisions with positions 1 and 2, both with position count 2.
                if (blocks.Count > 1) document.Warnings.Add(string.Format(CultureInfo.CurrentCulture, "Route {1} at decision {0} enters and exits the site {2} times. Each traversal block is synthesized separately and is identified in route IDs/source links.", decision.ID, route.ID, blocks.Count));
                for (int index = 0; index < blocks.Count; index++)
                {
                    int start = blocks[index].Item1;
                    int end = blocks[index].Item2;
                    var source = new RouteDecision();
                    source.SetDecision(decision);
                    source.Route = route;
                    source.SetTurnDirection(ReasonCode.None);
                    source.SetPosition(index + 1);
                    source.SetPositionCount(blocks.Count);
                    // Copies the inclusive block range. Example: start 1 and end 3 on traversal
                    // [5,7,9,11,13] keep [7,9,11].
                    source.SetRetainedPath(traversal.Skip(start).Take(end - start + 1).ToList());
                    document.Signals.Add(source);

                    // A native endpoint stays usable only when the block reaches the traversal's
                    // own end, and the decision or route station lies inside a clipped part.
                    bool enteredInside = start == 0 && StationMatches(document, decision.StartLinkID, decision.StartDistance);
                    bool exitedInside = end == traversal.Count - 1 && StationMatches(document, route.EndLinkID, route.EndDistance);
                    // Unchanged requires a single block that covers the whole traversal, with both
                    // native endpoints inside. Every other block needs markers.
                    bool perfect = blocks.Count == 1 && start == 0 && end == traversal.Count - 1 && enteredInside && exitedInside;
                    if (perfect)
                    {
                        source.Disposition = RoutingEnums.ElementStatus.Unchanged;
                        source.SetTurnDirection(ReasonCode.NoMarker);
                        source.Notes = "Native route endpoints align with synthesized internal locations; no fictitious marker or route is needed.";
                    }
                    else
                    {
                        // A missing native entry is replaced by the first Entering marker found
                        // walking the retained path forward. A missing native exit is replaced by
                        // the first Exiting marker found walking it backward.
                        if (!enteredInside) source.SetEntryLink(GetRouteEndpointMarker(document, source.GetRetainedPath(), RoutingEnums.ZoneCrossing.Entering, true));
                        if (!exitedInside) source.SetExitLink(GetRouteEndpointMarker(document, source.GetRetainedPath(), RoutingEnums.ZoneCrossing.Exiting, false));

                        bool noSafeEntry = !enteredInside && source.GetEntryLink() == null;
                        bool noSafeExit = !exitedInside && source.GetExitLink() == null;
                        // If either missing endpoint has no marker to replace it, the block is
                        // Blocked. It is still kept in Signals, so AssignRoutes groups it too.
                        if (noSafeEntry || noSafeExit)
                        {
                            source.Disposition = RoutingEnums.ElementStatus.Blocked;
                            source.Notes = "Synthesized boundary does not align with a charged/nonterminal source endpoint and no inserted-segment-only marker can be proven safe without shifting a native charged boundary.";
                            document.Messages.Add(string.Format(CultureInfo.CurrentCulture, "Route {1} at decision {0} {2}", decision.ID, route.ID, index + 1));
                        }
                        else
                        {
                            source.Disposition = RoutingEnums.ElementStatus.Synthetic;
                            // Records which of the two endpoints were replaced by markers.
                            source.SetTurnDirection(GetReasonCode(source.GetEntryLink() != null, source.GetExitLink() != null));
                            source.Notes = blocks.Count > 1 ? "Both traversal blocks were synthesized separately." : "Native endpoint did not match a synthesized link station; inserted segment endpoints carry 0/1 marker-only factors when a safe cause/effect pairing exists.";
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Groups every non-Removed flow into PathRecords that share entry, exit, vehicle class and
    /// link sequence. Each record collects its flows and a decision/route/position index. When
    /// route values are volumes, their per-period totals are summed too.
    /// </summary>
    private static void AssignRoutes(RouteSet document)
    {
        // Keys are compared ordinally, so the grouping does not depend on culture or casing rules.
        var rows = new Dictionary<string, PathRecord>(StringComparer.Ordinal);
        foreach (var flow in document.Signals.Where(x => x.Disposition != RoutingEnums.ElementStatus.Removed))
        {
            var decision = flow.GetDecision();
            var entryMarker = flow.GetEntryLink();
            var exitMarker = flow.GetExitLink();
            // Marker endpoints are keyed by marker link id, and native endpoints by decision, link
            // and round-trip distance. Example key: "marker:12|native:40:55.3|car|12,14,40".
            string entry = entryMarker != null ? "marker:" + entryMarker.LinkID.ToString(CultureInfo.InvariantCulture) : string.Format(CultureInfo.InvariantCulture, "native:{0}:{1}:{2:R}", decision.ID, decision.StartLinkID, decision.StartDistance);
            string exit = exitMarker != null ? "marker:" + exitMarker.LinkID.ToString(CultureInfo.InvariantCulture) : string.Format(CultureInfo.InvariantCulture, "native:{0}:{1:R}", flow.Route.EndLinkID, flow.Route.EndDistance);
            string sequence = string.Join(",", flow.GetRetainedPath());
            string vehicleClass = decision.VehicleClassString ?? string.Empty;
            string key = entry + "|" + exit + "|" + vehicleClass + "|" + sequence;
            PathRecord row;
            // The first flow for a key sets the display texts and endpoints. Later flows with the
            // same key only append to the route steps and the index.
            if (!rows.TryGetValue(key, out row))
            {
                row = new PathRecord { Key = key, EntryDisplay = flow.EntryDisplay, ExitDisplay = flow.ExitDisplay, VehicleClasses = vehicleClass };
                row.SetStartTime(entryMarker == null ? decision.StartLinkID : entryMarker.LinkID);
                row.SetStartDistance(entryMarker == null ? decision.StartDistance : entryMarker.Position);
                row.SetEndTime(exitMarker == null ? flow.Route.EndLinkID : exitMarker.LinkID);
                row.SetEndDistance(exitMarker == null ? flow.Route.EndDistance : exitMarker.Position);
                // Override start and end are set only for marker endpoints. SynthesizeInputs later
                // uses the override start to group records by entry link.
                row.SetOverrideStart(entryMarker == null ? null : entryMarker.LinkID);
                row.SetOverrideEnd(exitMarker == null ? null : exitMarker.LinkID);
                row.SetRetainedPaths(flow.GetRetainedPath().ToList());
                rows.Add(key, row);
            }
            row.GetRouteSteps().Add(flow);
            // Index entries have the form decision/route/position. Example: "3/2/1" is block 1 of
            // route 2 at decision 3.
            row.GetKeyIndex().Add(decision.ID.ToString(CultureInfo.InvariantCulture) + "/" + flow.Route.ID.ToString(CultureInfo.InvariantCulture) + "/" + flow.GetPosition().ToString(CultureInfo.InvariantCulture));
        }
        if (document.RouteValuesAreVolumes)
            foreach (var row in rows.Values) SumRouteVolumes(row.GetSpeedProfile(), row.GetRouteSteps());

        // Sorting by entry display, exit display and key gives a deterministic Turns order.
        document.Turns.AddRange(rows.Values.OrderBy(x => x.EntryDisplay).ThenBy(x => x.ExitDisplay).ThenBy(x => x.Key));
    }

    /// <summary>
    /// First copies every native vehicle input into Detectors, marked Preserved (inside) or Removed (outside). Then, per
    /// entry-marker link, it proposes one boundary input per route period from summed route
    /// volumes. Finally it warns about entering links that received no proposal.
    /// </summary>
    private static void SynthesizeInputs(VISSIMNetwork network, RouteSet document)
    {
        // Sorting by id and then by volume makes the order of Detectors deterministic.
        foreach (VehicleInput input in network.VehicleInputs.Values.OrderBy(x => x.ID).ThenBy(x => x.Volume))
        {
            // An input counts as inside only when station 0 of its link lies in a clipped part.
            // This means the link must begin inside the polygon.
            bool inside = StationMatches(document, input.LinkID, 0d);
            var record = new ReplayRecord { Disposition = inside ? RoutingEnums.BoundaryState.Preserved : RoutingEnums.BoundaryState.Removed, InputID = input.ID.ToString(CultureInfo.InvariantCulture) };
            record.SetLinkId(input.Key.Number);
            record.LinkID = input.LinkID;
            record.StartTime = input.StartTime;
            record.EndTime = input.EndTime;
            record.Volume = input.Volume;
            record.Composition = input.Composition;
            record.SetFlag(input.Cont);
            record.SetLabel(input.VolType);
            record.Notes = inside ? RuntimeGuard.Lookup(1924185741) : RuntimeGuard.Lookup(1924185416);
            document.Detectors.Add(record);
        }

        // Only path records that enter through a marker are grouped, one group per entry marker
        // link id, in ascending id order.
        foreach (var group in document.Turns.Where(x => x.GetOverrideStart().HasValue).GroupBy(x => x.GetOverrideStart().Value).OrderBy(x => x.Key))
        {
            var volumes = new SortedDictionary<int, double>();
            // When route values are not volumes, the dictionary stays empty and this group
            // produces no proposed records.
            if (document.RouteValuesAreVolumes)
                SumRouteVolumes(volumes, group.SelectMany(x => x.GetRouteSteps()));

            IList<int> periods = volumes.Keys.ToList();
            for (int index = 0; index < periods.Count; index++)
            {
                int start = periods[index];
                // Each period runs to the next period key. The last one runs to the simulation
                // period. Example: keys 0 and 900 with SimPeriod 3600 give the ranges 0 to 900 and
                // 900 to 3600.
                int end = index < periods.Count - 1 ? periods[index + 1] : network.VISSIMSimuSetting.SimPeriod;
                var summary = SummarizeComposition(network, group, start);
                string notes = summary.Composition <= 0 ? RuntimeGuard.Lookup(1924185638) : RuntimeGuard.Lookup(1924185793) + summary.Composition.ToString() + RuntimeGuard.Lookup(1924545334);
                // Warns when more than one composition contributed to this period, or when some
                // start link had no usable vehicle input to take a composition from.
                if (summary.CompositionCount() > 1 || summary.UnassignedLinkCount() > 0)
                {
                    document.Warnings.Add(string.Format(CultureInfo.CurrentCulture, RuntimeGuard.Lookup(1924185727), group.Key, start, summary.Composition, summary.CompositionCount(), summary.UnassignedLinkCount()));
                    notes += RuntimeGuard.Lookup(1924185874);
                }

                // The proposed volume is the summed route value for the period's start key, placed
                // on the entry marker's link.
                var proposed = new ReplayRecord { Disposition = RoutingEnums.BoundaryState.ProposedBoundary, InputID = RuntimeGuard.Lookup(1924185982), LinkID = group.Key, StartTime = start, EndTime = end, Volume = volumes[start], Composition = summary.Composition };
                proposed.SetFlag(false);
                proposed.SetLabel(RuntimeGuard.Lookup(1924660309));
                proposed.Notes = RuntimeGuard.Lookup(1924185954) + notes;
                document.Detectors.Add(proposed);
            }
        }

        if (document.RouteValuesAreVolumes)
        {
            // Links that already received a proposed boundary record are excluded from the warning
            // below.
            var excludedLinks = new HashSet<long>(document.Detectors.Where(x => x.Disposition == RoutingEnums.BoundaryState.ProposedBoundary).Select(x => x.LinkID));
            var enteringLinks = document.Links.Where(x => x.Direction == RoutingEnums.ZoneCrossing.Entering).Select(x => x.LinkID).Distinct();
            foreach (long linkId in enteringLinks.Where(x => !excludedLinks.Contains(x)).OrderBy(x => x))
                document.Warnings.Add("Link " + linkId.ToString() + RuntimeGuard.Lookup(1924169915));
        }
    }

    /// <summary>
    /// For every period key found on any route, overwrites totals with the sum of that period's
    /// value across all routes. A route that lacks the key adds 0. Routes with null Values are
    /// ignored. Example: routes {0:100, 900:50} and {0:20} give 0 → 120 and 900 → 50.
    /// </summary>
    private static void SumRouteVolumes(IDictionary<int, double> totals, IEnumerable<RouteDecision> flows)
    {
        List<RouteChoice> routes = flows.Select(x => x.Route).Where(x => x != null && x.Fractions != null).ToList();
        foreach (int timePeriod in routes.SelectMany(x => x.Fractions.Keys).Distinct())
        {
            totals[timePeriod] = routes.Sum(route => route.Fractions.TryGetValue(timePeriod, out double value) ? value : 0d);
        }
    }

    /// <summary>
    /// Picks the composition for one period by weighting each flow's route volume under the
    /// composition of the largest-volume vehicle input on that flow's decision start link.
    /// </summary>
    private static CompositionSummary SummarizeComposition(VISSIMNetwork network, IEnumerable<PathRecord> records, int timePeriod)
    {
        List<RouteDecision> decisions = records.SelectMany(x => x.GetRouteSteps()).Where(x => x.Route != null).ToList();
        var volumeByComposition = new Dictionary<int, double>();
        var unassignedLinks = new HashSet<long>();
        foreach (var decision in decisions)
        {
            long startLinkId = decision.GetDecision().StartLinkID;
            VehicleInput input = network.VehicleInputs.Values.Where(x => x.LinkID == startLinkId).OrderByDescending(x => x.Volume).FirstOrDefault();
            // A start link with no input, or whose best input has composition 0 or less,
            // contributes no volume and is counted once as unassigned.
            if (input == null || !(input.Composition > 0))
            {
                unassignedLinks.Add(startLinkId);
            }
            else
            {
                double current;
                volumeByComposition.TryGetValue(input.Composition, out current);
                // Negative period volumes are clamped to 0 so they cannot reduce a composition's
                // weight.
                volumeByComposition[input.Composition] = current + Math.Max(0d, decision.Route.GetPeriodVolume(timePeriod));
            }
        }

        // The highest total wins, and ties go to the lower composition number. Example:
        // compositions 2 and 5 both at 300 pick 2. With no assigned flow the result is 0.
        var summary = new CompositionSummary { Composition = volumeByComposition.OrderByDescending(x => x.Value).ThenBy(x => x.Key).Select(x => x.Key).FirstOrDefault() };
        summary.CompositionCount(volumeByComposition.Count);
        summary.UnassignedLinkCount(unassignedLinks.Count);
        return summary;
    }

    /// <summary>
    /// Returns the polygon vertices without a repeated closing point. Throws ArgumentException for
    /// null points, fewer than three vertices, zero-length edges, near-zero area, or crossing
    /// edges.
    /// </summary>
    private static List<Point> BuildPolygon(MapElement region)
    {
        if (region.Points == null) throw new ArgumentException(RuntimeGuard.Lookup(1924169750), RuntimeGuard.Lookup(1924169826));

        List<Point> points = region.Points.ToList();
        // A closing point within EPSILON of the first vertex is dropped. Example: a square given
        // as five points with the first repeated becomes four vertices.
        if (points.Count > 1 && RoadGeometry.GetDistance(points[0], points[points.Count - 1]) <= EPSILON)
            points.RemoveAt(points.Count - 1);
        if (points.Count < 3) throw new ArgumentException(RuntimeGuard.Lookup(1924169815), RuntimeGuard.Lookup(1924170143));

        for (int index = 0; index < points.Count; index++)
        {
            if (RoadGeometry.GetDistance(points[index], points[(index + 1) % points.Count]) <= EPSILON)
                throw new ArgumentException(RuntimeGuard.Lookup(1924170112), RuntimeGuard.Lookup(1924170177));
        }

        // Shoelace sum, which equals twice the signed area. Its sign depends on winding, so only
        // its closeness to zero is tested.
        double area = 0d;
        for (int index = 0; index < points.Count; index++)
        {
            Point current = points[index];
            Point next = points[(index + 1) % points.Count];
            area += current.X * next.Y - next.X * current.Y;
        }
        if (FloatingPointExtensions.IsNear(area, 0d, EPSILON))
            throw new ArgumentException(RuntimeGuard.Lookup(1924170186), RuntimeGuard.Lookup(1924169987));

        for (int first = 0; first < points.Count; first++)
        {
            int firstNext = (first + 1) % points.Count;
            for (int second = first + 1; second < points.Count; second++)
            {
                int secondNext = (second + 1) % points.Count;
                // Adjacent edges always share a vertex and would report an intersection, so they
                // are skipped. The test on secondNext == first covers the wrap-around pair made of
                // the last edge and the first edge.
                if (firstNext == second || secondNext == first) continue;
                if (RoadGeometry.IntersectSegments(points[first], points[firstNext], points[second], points[secondNext]).HasValue)
                    throw new ArgumentException(RuntimeGuard.Lookup(1924170100), RuntimeGuard.Lookup(1924170049));
            }
        }
        return points;
    }

    /// <summary>
    /// Clips a polyline to the polygon. It collects the crossing distances along the line, cuts the
    /// line at those distances, keeps each interval whose midpoint lies inside, and merges
    /// neighbouring kept intervals. The returned Length is the full polyline length, and the
    /// returned parts are the inside distance ranges.
    /// </summary>
    private static PathSegments SynthesizeLine(IList<Point> line, IList<Point> polygon, long linkId)
    {
        var result = new PathSegments();
        // Holds the cumulative length at each vertex, used to convert a hit on one segment into a
        // distance along the whole line.
        var cumulative = new List<double> { 0d };
        for (int index = 0; index < line.Count - 1; index++)
        {
            result.Length += RoadGeometry.GetDistance(line[index], line[index + 1]);
            cumulative.Add(result.Length);
        }
        // A line no longer than EPSILON yields no parts, and callers treat it as outside.
        if (result.Length <= EPSILON) return result;

        for (int index = 0; index < line.Count - 1; index++)
        {
            Point from = line[index];
            Point to = line[index + 1];
            if (RoadGeometry.GetDistance(from, to) <= EPSILON) continue;
            for (int edge = 0; edge < polygon.Count; edge++)
            {
                Point? hit = RoadGeometry.IntersectSegments(from, to, polygon[edge], polygon[(edge + 1) % polygon.Count]);
                if (!hit.HasValue) continue;
                double offset = cumulative[index] + RoadGeometry.GetDistance(from, hit.Value);
                // A hit within EPSILON of an existing one is dropped. This happens, for example,
                // when the line passes through a polygon vertex shared by two edges.
                if (result.Markers().Any(x => FloatingPointExtensions.IsNear(x.Distance, offset, EPSILON))) continue;
                var sample = new PolylineSample();
                sample.Location(hit.Value);
                sample.Distance = offset;
                result.Markers().Add(sample);
            }
        }

        result.Markers().Sort((x, y) => x.Distance.CompareTo(y.Distance));
        var stations = new List<double> { 0d };
        stations.AddRange(result.Markers().Select(x => x.Distance));
        stations.Add(result.Length);
        // Adds the line ends and removes stations closer than EPSILON to the previous one.
        // Example: hits at 30 and 70 on a length-100 line give the stations 0, 30, 70 and 100.
        stations = stations.OrderBy(x => x).Aggregate(new List<double>(), (list, value) =>
        {
            if (list.Count == 0 || value - list[list.Count - 1] > EPSILON) list.Add(value);
            return list;
        });

        for (int index = 0; index < stations.Count - 1; index++)
        {
            double start = stations[index];
            double end = stations[index + 1];
            if (end - start <= EPSILON) continue;
            Point middle = GetPointAt(line, cumulative, (start + end) / 2d);
            // The midpoint decides whether the whole interval is inside. This is valid because no
            // crossing lies strictly between two stations.
            if (!RoadGeometry.IsPointInPolygon(middle, polygon)) continue;
            var segments = result.Segments();
            // Example: a line that touches a polygon vertex at 50, with stations 0, 50 and 100,
            // gives two inside intervals that merge into one part from 0 to 100.
            if (segments.Count > 0 && FloatingPointExtensions.IsNear(segments[segments.Count - 1].GetOffset(), start, EPSILON))
            {
                segments[segments.Count - 1].SetOffset(end);
            }
            else
            {
                var part = new LinkOffset { LinkID = linkId, StartDistance = start };
                part.SetOffset(end);
                segments.Add(part);
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the point at a distance along the line by linear interpolation within the segment
    /// containing it. Distances beyond either end are clamped to the end points. Example: with
    /// cumulative lengths [0, 10, 30], distance 20 is halfway along the second segment.
    /// </summary>
    private static Point GetPointAt(IList<Point> line, IList<double> cumulative, double distance)
    {
        if (distance <= 0d) return line[0];
        if (distance >= cumulative[cumulative.Count - 1]) return line[line.Count - 1];
        for (int index = 0; index < cumulative.Count - 1; index++)
        {
            double start = cumulative[index];
            double end = cumulative[index + 1];
            if (distance > end) continue;
            double length = end - start;
            // A segment no longer than EPSILON returns its start vertex, which avoids dividing by
            // a near-zero length.
            if (length <= EPSILON) return line[index];
            double fraction = (distance - start) / length;
            Vector direction = line[index + 1] - line[index];
            return line[index] + direction * fraction;
        }
        return line[line.Count - 1];
    }

    /// <summary>
    /// Adds an entry or exit marker on a link unless one already exists for the same link and
    /// direction within EPSILON of the position. The marker keeps the link part that caused it.
    /// </summary>
    private static void AddMarker(RouteSet document, LinkGeometry link, double position, RoutingEnums.ZoneCrossing direction, LinkOffset part)
    {
        if (document.Links.Any(x => x.LinkID == link.ID && x.Direction == direction && FloatingPointExtensions.IsNear(x.Position, position, EPSILON))) return;
        var marker = new LinkEndpoint { Link = link };
        marker.SetLocation(link.GetPointAtDistance(position));
        marker.Position = position;
        marker.Direction = direction;
        marker.SetNode(part);
        document.Links.Add(marker);
    }

    private static void ValidatePointBasis(MapElement region, LinkModel link)
    {
        if (region.IsVisible() != link.IsFlagged()) throw new InvalidOperationException(RuntimeGuard.Lookup(1924170058));
    }

    /// <summary>
    /// True when the distance lies within EPSILON of any clipped part stored under the id. Ids of
    /// links or connectors without parts always return false.
    /// </summary>
    private static bool StationMatches(RouteSet document, long linkId, double distance)
    {
        List<LinkOffset> parts;
        if (!document.GetConnectorsByKey().TryGetValue(linkId, out parts)) return false;
        return parts.Any(x => distance >= x.StartDistance - EPSILON && distance <= x.GetOffset() + EPSILON);
    }

    /// <summary>
    /// Returns inclusive index ranges of maximal runs of eligible ids. Example: traversal
    /// [5,7,9,11] with eligible ids {7,9} gives (1,2). With eligible ids {5,11} it gives (0,0) and
    /// (3,3).
    /// </summary>
    private static List<Tuple<int, int>> GetPositiveBlocks(IList<long> traversal, ISet<long> eligibleLinks)
    {
        var blocks = new List<Tuple<int, int>>();
        int blockStart = -1;
        for (int index = 0; index < traversal.Count; index++)
        {
            if (eligibleLinks.Contains(traversal[index]))
            {
                if (blockStart < 0) blockStart = index;
            }
            else if (blockStart >= 0)
            {
                blocks.Add(Tuple.Create(blockStart, index - 1));
                blockStart = -1;
            }
        }
        // Closes a run that reaches the end of the traversal.
        if (blockStart >= 0) blocks.Add(Tuple.Create(blockStart, traversal.Count - 1));
        return blocks;
    }

    /// <summary>
    /// Walks the link ids forward or backward and returns the first marker of the given direction,
    /// in document.Links order, on the first link that has one. Returns null when none matches.
    /// </summary>
    private static LinkEndpoint GetRouteEndpointMarker(RouteSet document, IEnumerable<long> traversalIds, RoutingEnums.ZoneCrossing direction, bool forward)
    {
        IEnumerable<long> ordered = forward ? traversalIds : traversalIds.Reverse();
        foreach (long linkId in ordered)
        {
            var marker = document.Links.FirstOrDefault(x => x.LinkID == linkId && x.Direction == direction);
            if (marker != null) return marker;
        }
        return null;
    }

    /// <summary>
    /// Maps which endpoints were replaced by markers to a reason code. With neither replaced, the
    /// result is NoMarker.
    /// </summary>
    private static ReasonCode GetReasonCode(bool hasEntryMarker, bool hasExitMarker)
    {
        if (hasEntryMarker && hasExitMarker) return ReasonCode.EntryAndExit;
        if (hasEntryMarker) return ReasonCode.EntryOnly;
        if (hasExitMarker) return ReasonCode.ExitOnly;
        return ReasonCode.NoMarker;
    }

    /// <summary>
    /// Result of SummarizeComposition. It holds the winning composition, the number of compositions
    /// that contributed volume, and the number of start links without a usable input.
    /// </summary>
    private sealed class CompositionSummary
    {
        private int compositionCount;
        private int unassignedLinkCount;

        public int Composition { get; set; }

        public int CompositionCount()
        {
            return compositionCount;
        }

        public void CompositionCount(int value)
        {
            compositionCount = value;
        }

        public int UnassignedLinkCount()
        {
            return unassignedLinkCount;
        }

        public void UnassignedLinkCount(int value)
        {
            unassignedLinkCount = value;
        }
    }

    /// <summary>
    /// One crossing of a polyline with a polygon edge: the hit point and its distance from the
    /// polyline start.
    /// </summary>
    private sealed class PolylineSample
    {
        private Point location;

        public Point Location()
        {
            return location;
        }

        public void Location(Point value)
        {
            location = value;
        }

        public double Distance { get; set; }
    }

    /// <summary>
    /// Result of SynthesizeLine. Markers holds the crossings sorted by distance, Segments holds the
    /// merged inside parts in increasing distance, and Length is the full polyline length. Both
    /// lists are returned by reference and changed by callers.
    /// </summary>
    private sealed class PathSegments
    {
        private readonly List<PolylineSample> markers = new List<PolylineSample>();
        private readonly List<LinkOffset> segments = new List<LinkOffset>();

        public double Length { get; set; }

        public List<PolylineSample> Markers()
        {
            return markers;
        }

        public List<LinkOffset> Segments()
        {
            return segments;
        }
    }
}
