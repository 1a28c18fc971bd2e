/*
 * Checks and measures static vehicle routes made of a start link, an ordered list of links and
 * connectors, and an end element, tracking a current link ID and distance that may only move
 * forward along each link. Static routing start times are kept in ascending order, and every route
 * that already has fractions gets an entry for each added time; imported flows then write
 * fractions per time interval, and a completion pass fills in the remaining intervals. Run errors
 * are merged by type and location and counted per run, and they must be summarized after all runs
 * are added because averages divide by the RunErrorRuns count. The statistics text joins network
 * counts, time intervals and evaluation settings into CRLF-separated lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;

namespace VHelper
{
    public partial class VISSIMNetwork
    {
        #region Evaluation

        /// <summary>
        /// On a link this returns the first section at or after the point's distance. On a
        /// connector it returns the section on the connector's end link keyed exactly at the
        /// connector's end distance, so a connector end that doesn't coincide with a section key
        /// gives null, as does an unknown ID.
        /// </summary>
        private LocationDistance FindOutgoingPosition(SegmentPoint segmentPoint) => Links.TryGetValue(segmentPoint.GetSegmentId(), out var link) ? FindFirstAtOrAfter(link, segmentPoint.Distance) :
                                                                           (Connectors.TryGetValue(segmentPoint.GetSegmentId(), out var connector) && Links.TryGetValue(connector.EndTick(), out link)) ? (link.GetSections().TryGetValue(connector.EndDistance(), out var point) ? point : null) : null;

        /// <summary>
        /// Mirror of FindOutgoingPosition: on a link it takes the last section at or before the
        /// point, and on a connector the section on its start link keyed exactly at the connector's
        /// start distance.
        /// </summary>
        private LocationDistance FindIncomingPosition(SegmentPoint segmentPoint) => Links.TryGetValue(segmentPoint.GetSegmentId(), out var link) ? FindLastAtOrBefore(link, segmentPoint.Distance) :
                                                                           (Connectors.TryGetValue(segmentPoint.GetSegmentId(), out var connector) && Links.TryGetValue(connector.StartTick(), out link)) ? (link.GetSections().TryGetValue(connector.StartDistance(), out var point) ? point : null) : null;

        /// <summary>
        /// The scan treats section keys as ascending. With keys 0, 50 and 120, distance 60 gives
        /// the section at 120, and distance 130 matches nothing and falls back to the last section.
        /// The 1e-6 tolerance lets 49.9999995 match 50. An empty section list gives null.
        /// </summary>
        private static LocationDistance FindFirstAtOrAfter(LinkGeometry link, double distance)
        {
            IList<double> distances = link.GetSections().Keys;
            for (int i = 0; i < distances.Count; i++)
            {
                if (distances[i] >= distance - 1e-6)
                    return link.GetSections().Values[i];
            }
            return distances.Count == 0 ? null : link.GetSections().Values[distances.Count - 1];
        }

        /// <summary>
        /// With keys 0, 50 and 120, distance 60 gives the section at 50, while distance -5 matches
        /// nothing and falls back to the first section.
        /// </summary>
        private static LocationDistance FindLastAtOrBefore(LinkGeometry link, double distance)
        {
            IList<double> distances = link.GetSections().Keys;
            for (int i = distances.Count - 1; i >= 0; i--)
            {
                if (distances[i] <= distance + 1e-6)
                    return link.GetSections().Values[i];
            }
            return distances.Count == 0 ? null : link.GetSections().Values[0];
        }

        #endregion
        #region Path validation

        /// <summary>
        /// Walks the path while tracking the current link and distance. A link entry must equal the
        /// current link and leaves the distance unchanged. A connector must start on the current
        /// link at or after the current distance, and it moves the walk to its end link and end
        /// distance. The first failure returns false with a reason, and success leaves reason null.
        /// </summary>
        public bool TryValidateStaticRoutePath(long startLinkID, double startDistance, IList<long> components, long endLinkID,
                                               double endDistance, out string reason)
        {
            reason = null;
            // Only the start is checked here, so a connector as the start element is rejected.
            if (!IsLink(startLinkID))
            {
                reason = $"Static route start element {startLinkID} is not a link in the network.";
                return false;
            }

            // Start and end are put into the same list, so the loop from index 1 checks every
            // transition, including the one into the end element. A null component list counts as
            // empty.
            List<long> path = new List<long> { startLinkID };
            if (components != null)
                path.AddRange(components);
            path.Add(endLinkID);
            long prevLinkID = startLinkID;
            double prevDist = startDistance;

            for (int i = 1; i < path.Count; i++)
            {
                long elementID = path[i];
                // The connector lookup comes first, so an ID found among Connectors is always
                // handled as a connector.
                if (Connectors.TryGetValue(elementID, out var connector))
                {
                    if (connector.StartTick() != prevLinkID)
                    {
                        reason = $"Static route jumps from element {prevLinkID} to connector {elementID}.";
                        return false;
                    }
                    // With a current distance of 100, a connector starting at 99.9999995 passes
                    // because of the tolerance, while one starting at 99 fails.
                    if (connector.StartDistance() < prevDist - 1e-6)
                    {
                        reason = $"Static route is backwards on link {prevLinkID}: Connector {elementID} starts before the route arrives.";
                        return false;
                    }
                    // A route ending on a connector returns here, before the final distance check,
                    // so its endDistance is never compared.
                    if (i == path.Count - 1)
                        return true; // Route ends on a connector.
                    // If a connector ends on link 7 at 12 m, the next link entry must be 7, and an
                    // end on that link must lie at 12 m or beyond.
                    prevLinkID = connector.EndTick();
                    prevDist = connector.EndDistance();
                }
                else if (IsLink(elementID))
                {
                    // A link can only be reached through a connector; a link entry that differs
                    // from the current link is a jump.
                    if (elementID != prevLinkID)
                    {
                        reason = $"Static route jumps from element {prevLinkID} to element {elementID}.";
                        return false;
                    }
                }
                else
                {
                    reason = $"Static route element {elementID} is neither a link nor a connector in the VISSIM network.";
                    return false;
                }
            }
            // The end link has already been matched against the current link in the loop; here
            // only the end position is checked against the arrival distance.
            if (endDistance < prevDist - 1e-6)
            {
                reason = $"Static route is backwards on link {endLinkID}.";
                return false;
            }
            return true;
        }


        #endregion
        #region Route lengths

        /// <summary>
        /// Adds the distances driven on each element. Example: start on link 1 at 20 m, connector
        /// 10 starting on link 1 at 80 m with length 15 and ending on link 2 at 5 m, end on link 2
        /// at 50 m. Link 1 adds 80-20=60, the connector adds 15 and sets start to 5, and link 2
        /// adds 50-5=45, for 120 in total.
        /// </summary>
        public double GetStaticRouteLength(long startLinkID, double startDistance, IList<long> components, long endElementID, double endDistance)
        {
            // Components and the end element are appended through AddIfNotLast; a null component
            // list adds nothing.
            List<long> workList = new List<long> { startLinkID };
            if (components != null)
                foreach (long v in components)
                    AddIfNotLast(workList, v);
            AddIfNotLast(workList, endElementID);

            double length = 0;
            double start = startDistance;
            for (int i = 0; i < workList.Count; i++)
            {
                bool end = i == workList.Count - 1;
                // IDs found neither among connectors nor links add no length and leave start
                // unchanged.
                if (Connectors.TryGetValue(workList[i], out var c))
                {
                    // On the last element, endDistance is taken as the distance driven along the
                    // connector itself.
                    length += end ? endDistance : c.Length;
                    start = c.EndDistance();
                }
                else if (Links.TryGetValue(workList[i], out var l))
                {
                    double endDist = l.Length;
                    if (end)
                        endDist = endDistance;
                    else if (Connectors.TryGetValue(workList[i + 1], out var nextConnector) && nextConnector.StartTick() == l.ID)
                        endDist = nextConnector.StartDistance();
                    // Math.Max keeps a backwards segment from reducing the total. After a link,
                    // start resets to 0, so a directly following link is measured from its
                    // beginning.
                    length += Math.Max(0, endDist - start);
                    start = 0;
                }
            }
            return length;
        }

        #endregion
        /// <summary>
        /// Applies only to static routing decisions. For each route, the list of partial routing
        /// decisions is rebuilt from those that share a vehicle type, have a matching route, and
        /// whose first route is covered by the route's link range.
        /// </summary>
        public void RefreshPartialDecisionIDs(VehicleInput2 decision)
        {
            if (decision == null || decision.RoutingType != RoutingEnums.ZoneType.Static)
                return;
            foreach (RouteChoice route in decision.Routes.Values)
            {
                // Clearing first keeps repeated calls from piling up IDs.
                route.PartialDecisionIDs.Clear();
                foreach (var otherDecision in PartialRoutingDecisions)
                {
                    RouteChoice otherRoute = otherDecision.Value.Routes.Values.FirstOrDefault();
                    if (otherRoute == null || !ShareVehicleType(decision, otherDecision.Value) ||
                        !otherDecision.Value.AnyRouteMatches() || !route.IsCoveredByLinkRange(otherRoute))
                        continue;
                    // A route whose component list repeats an element keeps only the first
                    // matching partial decision; a route without repeats keeps all of them.
                    bool distinct = route.FullComponentList.Distinct().Count() == route.FullComponentList.Count;
                    if (!distinct && CollectionHelpers.HasItems(route.PartialDecisionIDs))
                        continue;
                    route.PartialDecisionIDs.Add(otherDecision.Key);
                }
                // If this step throws, a warning is logged and the loop goes on with the next
                // route, so that route keeps the IDs collected above.
                try
                {
                    SortRemoveInvalidChildrenPartialID(route);
                }
                catch (Exception e)
                {
                    DiagnosticLog.Warn(e, $"Static routing {decision.ID}, route {route.ID}: Removing recursively found invalid combinations of partial decisions failed.");
                }
            }
        }

        /// <summary>
        /// Returns false and changes nothing when the time is already present. Routes with at least
        /// one fraction get an entry for the new time from RouteFraction, read before the entry
        /// exists. Routes without fractions stay empty. Sorting keeps the start times ascending.
        /// </summary>
        public bool AddStaticRoutingStartTime(int startTime)
        {
            if (StaticRoutingStartTimes.Contains(startTime))
                return false;
            foreach (VehicleInput2 decision in StaticRoutingDecisions.Values)
            {
                foreach (RouteChoice route in decision.Routes.Values)
                {
                    if (route.Fractions.Count > 0 && !route.Fractions.ContainsKey(startTime))
                        route.Fractions[startTime] = route.GetFraction(startTime);
                }
            }
            StaticRoutingStartTimes.Add(startTime);
            StaticRoutingStartTimes.Sort();
            return true;
        }

        public void SetImportedStaticRouteFlow(RouteChoice route, TimePeriodRoutes import, double flow, bool isNewRoute, bool addWithinImport)
        {
            // The import's start time is recorded in GetRouteIdSet only when this call actually
            // adds it to the start times.
            if (AddStaticRoutingStartTime(import.GetStartTime()))
                import.GetRouteIdSet().Add(import.GetStartTime());
            // This must be read before Routes.Add, because after the add the route would always
            // count as already contained.
            bool existing = addWithinImport && import.Routes.Contains(route);
            import.Routes.Add(route);
            // A new route is marked as excluded in the import and set to 0 at every start time at
            // which the import is not active.
            if (isNewRoute)
            {
                import.GetExcludedRoutes().Add(route);
                foreach (int startTime in StaticRoutingStartTimes)
                {
                    if (!import.IsActiveAt(startTime))
                        route.Fractions[startTime] = 0;
                }
            }
            // Concat makes sure the import's own start time is written even if IsActiveAt excludes
            // it. Distinct keeps a time from being written twice, which would add the flow twice
            // when existing is true. Example: a route already in this import holding 30 at 900 s,
            // with a flow of 20, gets 50.
            foreach (int startTime in StaticRoutingStartTimes.Where(import.IsActiveAt).Concat(new[] { import.GetStartTime() }).Distinct())
                route.Fractions[startTime] = existing && route.Fractions.TryGetValue(startTime, out double existingValue) ? existingValue + flow : flow;
        }

        /// <summary>
        /// Fills in the fractions that imports did not set. Distinct keeps a decision listed twice
        /// from being processed twice.
        /// </summary>
        public void CompleteImportedStaticRouteFlows(IEnumerable<VehicleInput2> decisions, ICollection<TimePeriodRoutes> imports, ICollection<int> addedStartTimes)
        {
            List<int> sortedStartTimes = StaticRoutingStartTimes.Distinct().OrderBy(time => time).ToList();
            foreach (VehicleInput2 decision in decisions.Distinct())
            {
                foreach (RouteChoice route in decision.Routes.Values)
                {
                    // Captured before the loop writes anything, so fallback values come from the
                    // fractions as they were before this pass.
                    Dictionary<int, double> zeroRouteFlows = sortedStartTimes.ToDictionary(time => time, route.GetFraction);
                    // A route excluded by any import counts as new for all imports.
                    bool isNewRoute = imports.Any(import => import.GetExcludedRoutes().Contains(route));
                    foreach (int startTime in sortedStartTimes)
                    {
                        List<TimePeriodRoutes> matching = imports.Where(import => import.IsActiveAt(startTime)).ToList();
                        if (matching.Any(import => import.Routes.Contains(route)))
                            continue; // Flows are set through the import.
                        // Example: if an import is active at 1800 s without containing the route,
                        // and 1800 s was added during import, the route gets 0. If no import is
                        // active at that time and the route has no entry, it gets its earlier
                        // RouteFraction value.
                        if (isNewRoute || (matching.Count > 0 && (addedStartTimes.Contains(startTime) || !route.Fractions.ContainsKey(startTime))))
                            route.Fractions[startTime] = 0;
                        else if (!route.Fractions.ContainsKey(startTime))
                            route.Fractions[startTime] = zeroRouteFlows[startTime];
                    }
                }
            }
        }

        /// <summary>
        /// For every start time found in either route's fractions or in startTimes, the result is
        /// upstream × downstream / sum over downstreamRoutes. Example: upstream 0.6, downstream 30,
        /// downstream routes 30 and 10 give 0.6 × 30 / 40 = 0.45. A zero sum gives 0. A null
        /// startTimes counts as empty.
        /// </summary>
        public static SortedDictionary<int, double> CombineRouteFractions(RouteChoice upstreamRoute, RouteChoice downstreamRoute, IEnumerable<RouteChoice> downstreamRoutes,
                                                                          IEnumerable<int> startTimes)
        {
            // Materialized once, so the sequence is not enumerated again for every start time.
            List<RouteChoice> downstreamRoutesList = downstreamRoutes.ToList();
            SortedDictionary<int, double> ret = new SortedDictionary<int, double>();
            foreach (int startTime in upstreamRoute.Fractions.Keys.Concat(downstreamRoute.Fractions.Keys)
                                                   .Concat(startTimes ?? Array.Empty<int>()).Distinct())
            {
                double sum = downstreamRoutesList.Sum(route => route.GetFraction(startTime));
                ret[startTime] = sum > 0 ? (upstreamRoute.GetFraction(startTime) * downstreamRoute.GetFraction(startTime)) / sum : 0;
            }
            return ret;
        }

        #region Runerrors

        public void ClearVISSIMRunErrors()
        {
            // Only the diagnostics in Results are cleared; RunErrorMessages and RunErrorRuns are
            // left unchanged.
            Results.GetDiagnostics().ClearAll();
        }

        public void AddVISSIMRunErrorRun(string run)
        {
            RunErrorRuns.Add(run);
        }

        /// <summary>
        /// Segment-range entries (which carry no distance) use positive infinity as their distance, which
        /// PointOnLink turns into the link's last polyline point. Entries without a link ID pass
        /// null, leaving the location lookup to AddVISSIMRunError.
        /// </summary>
        public void AddVISSIMRunErrorFile(string run, IEnumerable<ReportParser.ReportEntry> entries)
        {
            AddVISSIMRunErrorRun(run);
            foreach (ReportParser.ReportEntry e in entries)
                AddVISSIMRunError(e.ErrorType, run, e.Location, e.Number,
                                  e.LinkID.HasValue ? PointOnLink(e.LinkID.Value, e.IsSegmentRange ? double.PositiveInfinity : e.Distance) : null);
        }

        /// <summary>
        /// Errors with the same type and location share one RunRecord, and counts within a run are
        /// summed, so reporting the same error twice in one run adds the two numbers. A point equal
        /// to default(Point) counts as no location and is not stored.
        /// </summary>
        public void AddVISSIMRunError(string strErrorType, string strRun, string strLocation, double number, Point? point = null)
        {
            Point location = point.GetValueOrDefault();
            // When no point is given for these errors, the location text is parsed as a vehicle
            // input number. The lowest-keyed input with that Number is chosen, and the error is
            // placed at the start of its link.
            if (!point.HasValue && strErrorType.StartsWith("no shortest path for"))
            {
                long vehID;
                // "from connection 42" gives 42 under the invariant culture. If parsing fails or
                // no input matches, location stays default and no point is recorded.
                if (long.TryParse(strLocation.Replace("from connection ", string.Empty).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out vehID))
                {
                    var input = VehicleInputs.Where(i => i.Value.ID == vehID).OrderBy(i => i.Key).Select(i => i.Value).FirstOrDefault();
                    if (input != null)
                        location = PointOnLink(input.LinkID, 0).GetValueOrDefault();
                }
            }
            RunErrorRuns.Add(strRun);
            var error = RunErrorMessages.Find(e => e.ErrorType == strErrorType && e.Location == strLocation);
            if (error == null)
            {
                error = new RunRecord(strErrorType, strRun, strLocation, 0, default(Point));
                RunErrorMessages.Add(error);
            }
            // TryGetValue leaves formerNumber at 0 the first time this run reports the error.
            error.GetMetrics().TryGetValue(strRun, out double formerNumber);
            error.GetMetrics()[strRun] = formerNumber + number;
            if (location != default(Point))
                error.GetPoints().Add(location);
        }

        /// <summary>
        /// Example: with 4 runs and an error counted 3 in run r1 and 5 in run r2, Number is 8/4 =
        /// 2, Max is 5, the weight is 0.5, and Seeds is "r1, r2". Runs without the error count as
        /// zero in the mean.
        /// </summary>
        public void SummarizeVISSIMRunErrors()
        {
            int denominator = Math.Max(1, RunErrorRuns.Count); // Denominator never = 0
            foreach (RunRecord error in RunErrorMessages)
            {
                double sum = error.GetMetrics().Values.Sum();
                error.Number = Math.Round(sum / denominator, 2);
                error.Max = error.GetMetrics().Count == 0 ? 0 : error.GetMetrics().Values.Max();
                error.SetWeight(error.GetMetrics().Count / (double)denominator);
                // The "in all N runs" text is used only when there is more than one run and the
                // error occurred in every one of them.
                error.Seeds = denominator > 1 && error.GetMetrics().Count == denominator
                            ? "in all " + denominator.ToString(CultureInfo.CurrentCulture) + " runs"
                            : string.Join(", ", error.GetMetrics().Keys);
                error.File = error.Seeds;
                error.SetPosition(ComputeMeanPoint(error.GetPoints()).GetValueOrDefault());
            }
        }

        private static Point? ComputeMeanPoint(IEnumerable<Point> points)
        {
            // Default points are ignored, and when none are left the result is null, which
            // SetPosition receives as default(Point).
            var relevant = points.Where(p => p != default(Point)).ToList();
            return relevant.Count == 0 ? null : new Point(relevant.Average(p => p.X), relevant.Average(p => p.Y));
        }

        /// <summary>
        /// Returns null for an unknown road or an empty polyline. The polyline's segment lengths
        /// are summed first. Example: points (0,0), (30,40), (30,100) give 50 + 60 = 110, so
        /// distance 120 returns (30,100). Negative distances are clamped to 0.
        /// </summary>
        public Point? PointOnLink(long linkID, double distance)
        {
            if (!TryGetRoad(linkID, out LinkModel road) || road.GetPolyline() == null || road.GetPolyline().Count == 0)
                return null;

            var points = road.GetPolyline();
            double up = 0;
            for (int i = 1; i < points.Count; i++)
                up += (points[i] - points[i - 1]).Length;
            return points.Count == 1 || distance >= up ? points[points.Count - 1] : road.GetPointAtDistance(Math.Max(0, distance));
        }

        #endregion

        /// <summary>
        /// Rebuilt on every read. Time interval lists are joined with ", ", so an empty list leaves
        /// only the label, and the evaluation block follows after a blank line.
        /// </summary>
        public string Statistics => $"VISSIM {VissimVersion}, version {VissimVersion}, Network version {NetworkVersion}" +
            $"\r\n\r\nSimulation settings:\r\nSimulation Period: {VISSIMSimuSetting.SimPeriod}s\r\nNumber of Runs: {VISSIMSimuSetting.NumRuns}" +
            $"\r\nRandom Seed: {VISSIMSimuSetting.RandSeed}\r\nRandom Seed Increment: {VISSIMSimuSetting.RandSeedIncr}\r\nSimulation Resolution: {VISSIMSimuSetting.SimRes}" +
            $"\r\n\r\nNetwork elements:" +
            $"\r\nLinks: {Links.Count} with a total length of {UnitConverter.FormatSpeedFor(Links.Values.Sum(link => link.Length), LongDistanceUnit)}" +
            $"\r\nConnectors: {Connectors.Count} with a total length of {UnitConverter.FormatSpeedFor(Connectors.Values.Sum(connector => connector.Length), LongDistanceUnit)}" +
            $"\r\nVehicle inputs: {GetVehicleInputCount()}" +
            $"\r\nVehicle compositions: {VehicleCompositions.Count}" +
            $"\r\nDesired Speed Decisions: {DesiredSpeedDecisions.Count}" +
            $"\r\nReduced Speed Areas: {RSAs.Count}" +
            $"\r\n\r\nRouting decisions:" +
            $"\r\nStatic Routing: {StaticRoutingDecisions.Count} decisions with {StaticRoutingDecisions.Values.Sum(decision => decision.Routes.Count)} routes" +
            $"\r\nPartial Routing: {PartialRoutingDecisions.Count} decisions with {PartialRoutingDecisions.Values.Sum(decision => decision.Routes.Count)} routes" +
            $"\r\nParking Lot Routing: {ParkingRoutingDecisions.Count} decisions with {ParkingRoutingDecisions.Values.Sum(decision => decision.Routes.Count)} routes" +
            $"\r\n\r\nTime intervals:" +
            $"\r\nVehicle Inputs: " + string.Join(", ", VehicleInputTimeIntervals) +
            $"\r\nStatic Routing: " + string.Join(", ", StaticRoutingStartTimes) +
            $"\r\nPartial Routing: " + string.Join(", ", PartialRoutingStartTimes) +
            $"\r\nParking Lot Routing: " + string.Join(", ", ParkingRoutingStartTimes) +
            $"\r\n\r\n" + Eval_Statistics;

        /// <summary>
        /// Each evaluation type is written through AppendEvaluationSection, and nullable queue
        /// settings print "n/a" when they have no value. Trailing line breaks are trimmed, so the
        /// text ends on its last setting.
        /// </summary>
        public string Eval_Statistics
        {
            get
            {
                StringBuilder sb = new StringBuilder("Evaluation:");
                sb.AppendLine();
                // The leading CRLF together with the AppendLine before it produces a blank line
                // after the heading.
                sb.AppendLine($"\r\nTotal count:\r\nData Collection Points: {DCPsDictionary.Count}\r\nData Collection Measurements: {DCMsDictionary.Count}");
                sb.AppendLine($"Link Travel Time Measurements: {Nodes.Count}");
                sb.AppendLine($"Travel Time Measurements: {TravelTimeMeasurements.Count}");
                sb.AppendLine($"Queue Counters: {QueueCounters.Count}");
                sb.AppendLine();
                sb.AppendLine("Parameter settings:");
                AppendEvaluationSection(sb, "Link Evaluation", VISSIMEval.LinkEvalEnabled, VISSIMEval.LinkEvalStartTime, VISSIMEval.LinkEvalEndTime, VISSIMEval.LinkEvalInterval, VISSIMEval.LinkEvalResultsIsPerLane ? "each lane" : null);
                AppendEvaluationSection(sb, "Data Collection", VISSIMEval.DataCollectionEnabled, VISSIMEval.DataCollectionStartTime, VISSIMEval.DataCollectionEndTime, VISSIMEval.DataCollectionInterval, null);
                AppendEvaluationSection(sb, "Node Evaluation", VISSIMEval.NodeEvalEnabled, VISSIMEval.NodeEvalStartTime, VISSIMEval.NodeEvalEndTime, VISSIMEval.NodeEvalInterval, null);
                AppendEvaluationSection(sb, "Travel Time Measurement", VISSIMEval.TravelTimeEnabled, VISSIMEval.TravelTimeStartTime, VISSIMEval.TravelTimeEndTime, VISSIMEval.TravelTimeInterval, null);
                AppendEvaluationSection(sb, "Queue Counter", VISSIMEval.QueueEnabled, VISSIMEval.QueueStartTime, VISSIMEval.QueueEndTime, VISSIMEval.QueueInterval, null);
                sb.AppendLine();
                sb.AppendLine("Queue protocol settings:");
                sb.AppendLine("Begin Queue Speed: " + FormatSpeed(VISSIMEval.QueueBeginSpeedKmh));
                sb.AppendLine("End Queue Speed: " + FormatSpeed(VISSIMEval.QueueEndSpeedKmh));
                sb.AppendLine("Max. Queue Clearance: " + (VISSIMEval.QueueMaxClearanceMeters.HasValue ? UnitConverter.FormatDistanceFor(VISSIMEval.QueueMaxClearanceMeters.Value, ShortDistanceUnit) : "n/a"));
                sb.AppendLine("Max. Queue Length: " + (VISSIMEval.QueueMaxLengthMeters.HasValue ? UnitConverter.FormatDistanceFor(VISSIMEval.QueueMaxLengthMeters.Value, ShortDistanceUnit) : "n/a"));
                // Nested conditional: null gives "n/a", otherwise "true" or "false".
                sb.AppendLine("Incl. neighboring lanes: " + (VISSIMEval.QueueConsiderAdjacentLanes.HasValue ? VISSIMEval.QueueConsiderAdjacentLanes.Value ? "true" : "false" : "n/a"));
                sb.AppendLine("Node start delays: " + (VISSIMEval.NodeDelaySegmentStartMeters.HasValue ? UnitConverter.FormatDistanceFor(VISSIMEval.NodeDelaySegmentStartMeters.Value, ShortDistanceUnit) : "n/a"));
                return sb.ToString().TrimEnd('\r', '\n');
            }
        }

        /// <summary>
        /// Converts through UnitConverter to SpeedUnit and formats it with the current culture
        /// using group separators and up to three decimals; in an English culture, 1234.5678
        /// becomes "1,234.568" followed by the unit label.
        /// </summary>
        string FormatSpeed(double? kmh) => kmh.HasValue ? UnitConverter.ToMilesIfRequested(kmh.Value, SpeedUnit).ToString("#,0.###") + " " + UnitConverter.SpeedUnitLabel(SpeedUnit) : "n/a";

        /// <summary>
        /// Each section starts with CRLF and ends with AppendLine, which leaves a blank line
        /// between sections. Example: "Queue Counter: yes (0s to 3600s, 300s interval)". Times and
        /// options are shown only when the section is enabled, and options only when they are
        /// non-empty.
        /// </summary>
        private static void AppendEvaluationSection(StringBuilder sb, string description, bool enabled, int start, int end, int interval, string options)
        {
            sb.Append("\r\n" + description + ": " + (enabled ? "yes" : "no"));
            if (enabled)
            {
                sb.Append($" ({start}s to {end}s, {interval}s interval)");
                if (!string.IsNullOrEmpty(options))
                    sb.Append("; options: " + options);
            }
            sb.AppendLine();
        }

    }
}
