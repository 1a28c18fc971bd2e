/*
 * Attaches partial routing decisions to the static and partial routes whose link range covers
 * them, then sorts each route's attached decisions along the route and keeps only non-overlapping
 * outermost ones. It also finds element paths, places node entry and exit positions and travel
 * time measurements on a chain of links and connectors, and builds curved multi-lane connectors.
 * The remaining members report broken routes and corridor problems as issues, expose
 * tracker-backed edit state, and rebuild a road's derived geometry. Positions along a chain come
 * from PathProfile offsets, corrected by the end distance of the connector that enters each link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

namespace VHelper
{
    /// <summary>
    /// Overall VISSIM Network container class.
    /// </summary>
    public partial class VISSIMNetwork
    {
        #region Import/Export

        #region Import
        /// <summary>
        /// Sets up partial routing decisions by comparing and updating routes.
        /// </summary>
        public void SetupPartialRoutes()
        {
            // First pass: each route of a Static-type static decision receives the IDs of partial
            // decisions it covers. A partial decision is represented by its first route only, and
            // decisions with no routes are skipped.
            foreach (var staticDecision in StaticRoutingDecisions)
            {
                if (staticDecision.Value.RoutingType == RoutingEnums.ZoneType.Static)
                {
                    foreach (var route1 in staticDecision.Value.Routes.Values)
                    {
                        foreach (var partialDecision in PartialRoutingDecisions)
                        {
                            if (partialDecision.Value.Routes.Count > 0)
                            {
                                var route2 = partialDecision.Value.Routes.Values.FirstOrDefault();
                                if (route2 != null && ShareVehicleType(staticDecision.Value, partialDecision.Value) && partialDecision.Value.AnyRouteMatches())
                                {
                                    // The partial route must lie inside the static route's link
                                    // range; sharing a vehicle type and AnyRouteMatches are
                                    // checked first.
                                    bool coveredByLinkRange = route1.IsCoveredByLinkRange(route2);
                                    if (coveredByLinkRange)
                                    {
                                        // False when the route passes the same element more than
                                        // once, for example components "10","5","10".
                                        bool hasUniqueRouteLink = route1.FullComponentList.Distinct().Count() == route1.FullComponentList.Count();
                                        // A route that repeats an element keeps only the first
                                        // partial decision attached to it; later matches are
                                        // skipped.
                                        bool sameConnectorConflict = !hasUniqueRouteLink && CollectionHelpers.HasItems(route1.PartialDecisionIDs);
                                        if (sameConnectorConflict)
                                        {
                                            continue;
                                        }

                                        route1.PartialDecisionIDs.Add(partialDecision.Key);

                                        DiagnosticLog.Info(String.Format(RuntimeGuard.Lookup(1924144806), staticDecision.Key, route1.ID, partialDecision.Key, route2.ID));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Second pass: order and prune the static routes' lists before partial decisions are
            // nested into each other.
            foreach (var staticDecision in StaticRoutingDecisions)
            {
                if (staticDecision.Value.RoutingType == RoutingEnums.ZoneType.Static)
                {
                    foreach (var route1 in staticDecision.Value.Routes.Values)
                    {
                        SortRemoveInvalidChildrenPartialID(route1);
                    }
                }
            }

            // Third pass: nest partial decisions inside other partial decisions, using the same
            // representative-route and coverage tests, never pairing a decision with itself.
            foreach (var partialDecision1 in PartialRoutingDecisions)
            {
                foreach (var route1 in partialDecision1.Value.Routes.Values)
                {
                    foreach (var partialDecision2 in PartialRoutingDecisions)
                    {
                        if (partialDecision1.Key != partialDecision2.Key)
                        {
                            var route2 = partialDecision2.Value.Routes.Values.FirstOrDefault();
                            if (route2 != null && ShareVehicleType(partialDecision1.Value, partialDecision2.Value) && partialDecision2.Value.AnyRouteMatches() && route1.IsCoveredByLinkRange(route2))
                            {
                                // Two partial routes that start on the same link within 0.0001 of
                                // the same distance are treated as the same span and are not
                                // nested.
                                bool sameRoute = route1.StartLinkID == route2.StartLinkID && FloatingPointExtensions.IsNear(route1.StartDistance, route2.StartDistance, 0.0001);
                                if (sameRoute)
                                {
                                    continue;
                                }

                                bool hasUniqueRouteLink = route1.FullComponentList.Distinct().Count() == route1.FullComponentList.Count();
                                bool sameConnectorConflict = !hasUniqueRouteLink && CollectionHelpers.HasItems(route1.PartialDecisionIDs);
                                if (sameConnectorConflict)
                                {
                                    continue;
                                }

                                route1.PartialDecisionIDs.Add(partialDecision2.Key);
                            }
                        }
                    }
                }
            }

            // Final pass: order and prune the partial routes' lists built in the third pass.
            foreach (var partialDecision in PartialRoutingDecisions)
            {
                foreach (var route in partialDecision.Value.Routes.Values)
                {
                    SortRemoveInvalidChildrenPartialID(route);
                }
            }
        }

        /// <summary>
        ///     Orders the partial decisions of a route by their position along the route and drops
        ///     decisions that start at the same position as, or overlap, a decision kept before them.
        /// </summary>
        public void SortRemoveInvalidChildrenPartialID(RouteChoice route)
        {
            // With zero or one attached decision there is nothing to order or collapse, so the
            // list is left untouched.
            if (route.PartialDecisionIDs.Count > 1)
            {
                DiagnosticLog.Info(string.Format(RuntimeGuard.Lookup(1924144889), route.RouteDecisionID, route.ID));

                // The profile is built over the route's own component chain, so the offsets below
                // are positions along this route, not along the partial route.
                PathProfile tokens = PathProfile.Create(this, route.FullComponentList);
                List<double> tokenOffsets = tokens.GetLinkSegments().Select(segment => segment.Start).ToList();
                Dictionary<long, double> linkOffsets = tokens.StartOffsetsById();
                List<Tuple<double, double, long, VehicleInput2>> decisionRows = new List<Tuple<double, double, long, VehicleInput2>>();

                foreach (var existing in route.PartialDecisionIDs)
                {
                    VehicleInput2 partialDecision = PartialRoutingDecisions[existing];
                    RouteChoice partialRoute = partialDecision.Routes.Values.FirstOrDefault();
                    // FullComponentList holds strings, so IDs are compared as text; each partial
                    // route's start and end link must appear in it, or the index lookup below
                    // fails.
                    int startIndex = route.FullComponentList.IndexOf(partialRoute.StartLinkID.ToString());
                    int endIndex = route.FullComponentList.IndexOf(partialRoute.EndLinkID.ToString());
                    // Absolute position along the route: the element's offset by ID, plus the
                    // distance on that element, minus the segment start at the element's index in
                    // the chain.
                    double startAbsolute = linkOffsets[partialRoute.StartLinkID] + partialRoute.StartDistance - tokenOffsets[startIndex];
                    double endAbsolute = linkOffsets[partialRoute.EndLinkID] + partialRoute.EndDistance - tokenOffsets[endIndex];
                    decisionRows.Add(Tuple.Create(startAbsolute, endAbsolute, existing, partialDecision));
                }

                // Outer-first order: start ascending, end descending, ID ascending as a deterministic tie-break.
                decisionRows.Sort((a, b) =>
                {
                    int cmp = a.Item1.CompareTo(b.Item1);
                    if (cmp != 0)
                    {
                        return cmp;
                    }
                    cmp = b.Item2.CompareTo(a.Item2);
                    return cmp != 0 ? cmp : a.Item3.CompareTo(b.Item3);
                });

                #region Collapse Redundant Siblings
                // One flag per sorted row; every row starts as kept and can only be switched off.
                List<bool> retained = new List<bool>();
                foreach (var row in decisionRows)
                {
                    retained.Add(true);
                }

                // Each row is checked against every earlier row that is still kept. Rows that were
                // already dropped never cause later rows to be dropped.
                for (int outer = 1; outer < decisionRows.Count; outer++)
                {
                    for (int inner = outer - 1; inner >= 0; inner--)
                    {
                        // Same start (within 0.0001) and a shared vehicle type is reported as an
                        // issue, and the later row in sort order is dropped.
                        bool duplicateSpan = retained[inner] && FloatingPointExtensions.IsNear(decisionRows[outer].Item1, decisionRows[inner].Item1, 0.0001) && ShareVehicleType(decisionRows[outer].Item4, decisionRows[inner].Item4);
                        if (duplicateSpan)
                        {
                            long olderDecisionId = decisionRows[outer].Item3;
                            long retainedDecisionId = decisionRows[inner].Item3;
                            VehicleInput2 retainedDecisionRef = decisionRows[outer].Item4;
                            AppUtilities.AddIssueRecord(this, String.Format(RuntimeGuard.Lookup(1924144843), retainedDecisionRef.RoutingType, olderDecisionId, retainedDecisionId), String.Format(RuntimeGuard.Lookup(1924144680), retainedDecisionRef.StartLinkID), olderDecisionId.ToString() + RuntimeGuard.Lookup(1924144728));
                            retained[outer] = false;
                        }

                        // A row that starts before a kept earlier row ends is nested or
                        // overlapping and is dropped. Example: kept [0,100]; [20,50] is dropped;
                        // [100,150] is kept because 100 is not less than 100.
                        bool nestedOverlap = retained[inner] && decisionRows[outer].Item1 < decisionRows[inner].Item2;
                        if (nestedOverlap)
                        {
                            retained[outer] = false;
                        }
                    }
                }

                // The list is rebuilt in sorted order, so its order after this method is by
                // position along the route.
                route.PartialDecisionIDs.Clear();
                for (int i = 0; i < decisionRows.Count; i++)
                {
                    if (retained[i])
                    {
                        route.PartialDecisionIDs.Add(decisionRows[i].Item3);
                    }
                }
                #endregion
            }
        }


        /// <summary>Finds the shortest path between two elements and returns the elements lying between them. Returns null when the two elements form a directly connected pair.</summary>
        internal List<long> GetPathBetweenLinks(long fromId, long toId)
        {
            // A directly connected link/connector pair has nothing in between, and the null return
            // tells callers apart from an empty path.
            if (NetworkHelpers.AreLinkConnectorPair(this, fromId, toId))
            {
                return null;
            }

            // The search runs with no intermediate constraints; only its Path list is used.
            List<long> path = FindShortestPathBetweenElements(fromId, null, null, toId, true, string.Empty, null).Path;

            // Remove endpoints so the route chain contains only intermediate selectable nodes.
            if (path.Count > 0 && path.First() == fromId)
            {
                // The search result may include the endpoints, so they are stripped only when
                // actually present. The result may be empty, for example when the path is just the
                // two endpoints.
                path.RemoveAt(0);
            }

            if (path.Count > 0 && path.Last() == toId)
            {
                path.RemoveAt(path.Count - 1);
            }

            return path;
        }

        /// <summary>
        ///     Walks a chain of links and connectors and sets the entry and exit positions of the given nodes along that chain.
        /// </summary>
        private void SetNodePositionOffsets(List<long> components, List<long> nodeIDs, int startIndex)
        {
            // Both coordinates are reset to 0 first, because 0 is used below as "not yet set". The
            // first element in chain order that matches a node fixes its value.
            foreach (long nodeId in nodeIDs)
            {
                Intersection resetNode = Nodes[nodeId];
                resetNode.SetX(0);
                resetNode.SetY(0);
            }

            // Offsets by element ID along this chain. Every element of components must be present,
            // because they are indexed by ID below.
            Dictionary<long, double> tokenOffsets = PathProfile.Create(this, components).StartOffsetsById();
            for (int index = 0; index < components.Count; index++)
            {
                long elementId = components[index];
                List<QueueCounterRecord> affectedConnections = GetNodeResultsAtTime(nodeIDs, startIndex);
                foreach (QueueCounterRecord affected in affectedConnections)
                {
                    long nodeID = affected.NodeID;
                    Intersection node = Nodes[nodeID];
                    // X holds the node's entry position, taken from the connection whose FromLink
                    // is this element.
                    if (affected.FromLink == elementId)
                    {
                        if (IsLink(elementId))
                        {
                            SegmentProfile predecessor = null;
                            if (index > 0)
                            {
                                // For a link that is not first in the chain, the previous element
                                // is looked up as a connector. Its end distance is where travel
                                // enters this link, so it is subtracted from the link-local
                                // position.
                                predecessor = Connectors[components[index - 1]];
                            }

                            if (node.GetX() == 0)
                            {
                                // Example: FromPosition 40 on a link entered at connector end
                                // distance 5, link offset 200, gives X = 235.
                                node.SetX(affected.FromPosition - (predecessor == null ? 0 : predecessor.EndDistance()) + tokenOffsets[elementId]);
                            }
                        }
                        else if (IsConnector(elementId) && node.GetX() == 0)
                        {
                            // Connector positions need no entry correction, because travel covers
                            // a connector from its start.
                            node.SetX(affected.FromPosition + tokenOffsets[elementId]);
                        }
                    }

                    // Y holds the node's exit position, from the connection whose ToLink is this
                    // element, computed the same way as X.
                    if (affected.ToLink == elementId)
                    {
                        if (IsLink(elementId))
                        {
                            SegmentProfile successor = null;
                            if (index > 0)
                            {
                                successor = Connectors[components[index - 1]];
                            }

                            if (node.GetY() == 0)
                            {
                                node.SetY(affected.ToPosition - (successor == null ? 0 : successor.EndDistance()) + tokenOffsets[elementId]);
                            }
                        }
                        else if (IsConnector(elementId) && node.GetY() == 0)
                        {
                            node.SetY(affected.ToPosition + tokenOffsets[elementId]);
                        }
                    }
                }
            }
        }

        #endregion

        #region Auxiliary

        /// <summary>
        /// Finds travel time measurements along a specified path in the specified order.
        /// </summary>
        /// <param name="strPath">Semicolon-separated string representing the path.</param>
        /// <returns>List of travel time measurements along the specified path.</returns>
        public List<(TravelTimeMeasurement, double, double)> FindTravelTimeMeasurementsAlongPath(string strPath, VHelperFile projectSettings = null)
        {
            List<(TravelTimeMeasurement, double, double)> Sorted_TTM_alongPath = new List<(TravelTimeMeasurement, double, double)>();

            // Empty entries are dropped, so separators at the ends or doubled separators are
            // ignored. A non-numeric entry makes Int64.Parse throw.
            List<long> path = new List<long>(strPath.Trim().Split(new string[] { RuntimeGuard.Lookup(1924540373) }, StringSplitOptions.RemoveEmptyEntries).Select(Int64.Parse));

            if (path.Count == 0)
            {
                return Sorted_TTM_alongPath;
            }

            Dictionary<long, double> linkTokenIndexPrefixLength = PathProfile.Create(this, path).StartOffsetsById();

            // The explicit settings argument wins over the network's own ProjectSettings; both may
            // be null.
            var projectSettingsPath = projectSettings ?? ProjectSettings;
            // Comma-separated measurement IDs to skip, trimmed, with blanks ignored. A null or
            // empty setting excludes nothing.
            HashSet<string> excludeTTPath = new HashSet<string>((projectSettingsPath?.FreewayPathExcludeTT ?? string.Empty).Split(',').Select(j => j.Trim()).Where(lc => !string.IsNullOrEmpty(lc)));

            foreach (TravelTimeMeasurement ttm in TravelTimeMeasurements.Values)
            {
                // Both ends of a measurement must lie on the path. Only membership is checked
                // here; direction is checked later by comparing cumulative positions.
                if (!path.Contains(ttm.StartLinkID) || !path.Contains(ttm.EndLinkID) || excludeTTPath.Contains(ttm.ID.ToString()))
                {
                    continue;
                }

                // When the IgnoreTTMBegintoEnd setting is on, a measurement spanning exactly from the path's
                // first element to its last is skipped.
                bool ignoreBeginToEnd = VHelper.Properties.Settings.Default.IgnoreTTMBegintoEnd && ttm.StartLinkID == path[0] && ttm.EndLinkID == path[path.Count - 1];
                if (ignoreBeginToEnd)
                {
                    continue;
                }

                // A measurement that starts on a link entered from the path has its start before
                // the entering connector's end distance. That part of the link is not travelled on
                // this path, so the measurement is skipped.
                if (IsLink(ttm.StartLinkID) && ttm.StartLinkID != path[0])
                {
                    int startIndex = path.FindIndex(x => x == ttm.StartLinkID);
                    int connectorIndex = startIndex - 1;
                    long connectorID = path[connectorIndex];
                    SegmentProfile connector = Connectors[connectorID];
                    // Example: a connector ending at 12 m on the link rejects a start position of
                    // 8 m and accepts 15 m.
                    if (ttm.StartLinkPos < connector.EndDistance())
                    {
                        continue;
                    }
                }

                // Likewise, an end beyond the point where the next connector leaves the link lies
                // past the path, so the measurement is skipped.
                if (IsLink(ttm.EndLinkID) && ttm.EndLinkID != path[path.Count - 1])
                {
                    int endIndex = path.FindIndex(x => x == ttm.EndLinkID);
                    int connectorIndex = endIndex + 1;
                    long connectorID = path[connectorIndex];
                    SegmentProfile connector = Connectors[connectorID];
                    if (ttm.EndLinkPos > connector.StartDistance())
                    {
                        continue;
                    }
                }


                double cumulativeStartLinkPos = ComputeCumulativePosition(ttm, path, linkTokenIndexPrefixLength, PositionKind.Start);
                double cumulativeEndLinkPos = ComputeCumulativePosition(ttm, path, linkTokenIndexPrefixLength, PositionKind.End);

                // Measurements whose cumulative end is not after their start, for example ones
                // pointing against the path direction, are dropped.
                if (cumulativeEndLinkPos > cumulativeStartLinkPos)
                {
                    Sorted_TTM_alongPath.Add((ttm, cumulativeStartLinkPos, cumulativeEndLinkPos));
                }
            }

            // Sorted by cumulative start only, so the order of measurements with equal starts is
            // not defined here.
            Sorted_TTM_alongPath.Sort((a, b) => a.Item2.CompareTo(b.Item2));
            return Sorted_TTM_alongPath;
        }

        /// <summary>
        /// Builds travel times along a specified path.
        /// </summary>
        /// <param name="strPath">Semicolon-separated string representing the path.</param>
        public bool BuildTravelTimes_AlongPath(string strPath, VHelperFile projectSettings = null)
        {
            // The field is replaced before the search, so after a failure it holds an empty or
            // partly filled list.
            Sorted_TTM_alongPath = new List<TravelTimeMeasurement>();

            try
            {
                // Copies each computed pair of positions onto the measurement object itself, so
                // later readers can use CumulativeStartLinkPos and CumulativeEndLinkPos directly.
                foreach (var pair in FindTravelTimeMeasurementsAlongPath(strPath, projectSettings))
                {
                    TravelTimeMeasurement ttm = pair.Item1;
                    double cumulativeStartLinkPos = pair.Item2;
                    double cumulativeEndLinkPos = pair.Item3;
                    ttm.CumulativeStartLinkPos = cumulativeStartLinkPos;
                    ttm.CumulativeEndLinkPos = cumulativeEndLinkPos;
                    Sorted_TTM_alongPath.Add(ttm);
                }

                return Sorted_TTM_alongPath.Count > 0;
            }
            catch (Exception ex)
            {
                // Any failure, including a path string that cannot be parsed, is logged and
                // reported as false instead of being thrown.
                AppUtilities.Log.Error(ex, RuntimeGuard.Lookup(1924144713));
            }

            return false;
        }

        /// <summary>
        /// Calculates the travel time along a specified path for a given TravelTimeMeasurement object.
        /// </summary>
        /// <param name="ttm">TravelTimeMeasurement Object</param>
        /// <param name="path">Path as a list of link and connector IDs in order</param>
        /// <param name="prefixLengthByLinkID">Cumulative length before each path element</param>
        /// <param name="geometryPoint">Positional marker to start or end calculation</param>
        /// <returns>Positional marker along the path from the start of the path</returns>
        private double ComputeCumulativePosition(TravelTimeMeasurement ttm, List<long> path, Dictionary<long, double> prefixLengthByLinkID, PositionKind geometryPoint)
        {
            // Start values are loaded first and replaced when the end position is requested; both
            // IDs must be keys of prefixLengthByLinkID.
            int index = path.FindIndex(x => x == ttm.StartLinkID);
            long elementID = ttm.StartLinkID;
            double linkPosition = ttm.StartLinkPos;
            double prefixValue = prefixLengthByLinkID[ttm.StartLinkID];

            if (geometryPoint == PositionKind.End)
            {
                index = path.FindIndex(x => x == ttm.EndLinkID);
                elementID = ttm.EndLinkID;
                linkPosition = ttm.EndLinkPos;
                prefixValue = prefixLengthByLinkID[ttm.EndLinkID];
            }

            double cumulativeLinkPos;
            // On the first element of the path, the local position is already the distance from
            // the path start.
            if (index == 0)
            {
                cumulativeLinkPos = linkPosition;
            }
            else if (IsConnector(elementID))
            {
                // On a connector, the local position adds directly to the prefix length before the
                // connector.
                cumulativeLinkPos = linkPosition + prefixValue;
            }
            else
            {
                // On a later link, the previous element is taken as the entering connector. Travel
                // on the link begins at that connector's end distance, so that distance is
                // subtracted. Example: prefix 120, connector end 5, link position 30 gives 145.
                long connectorID = path[index - 1];
                cumulativeLinkPos = linkPosition - Connectors[connectorID].EndDistance() + prefixValue;
            }

            return cumulativeLinkPos;
        }

        /// <summary>
        ///     Clears all highlighted path collections.
        /// </summary>
        public void ClearALLHighlightedPathDict()
        {
            HighlightRoutes.Clear();
            HighlightTravelTimePathIDs.Clear();
            HighlightBusLineIDs.Clear();
            HighlightDTAPathIDs.Clear();
        }

        public void ClearUserDefinedVolume()
        {
            // Resets the user-defined part of every link and connector volume, for all vehicle
            // types of the network.
            foreach (LinkModel lc in LinkConnectorsDict.Values)
            {
                lc.ResetOwnVolumeVehicleTypes(VehicleTypes);
            }
        }

        /// <summary>
        /// Determines if the COM interface is an older format.
        /// </summary>
        /// <param name="numPoints">Slightly misleading name but whatever</param>
        /// <returns>True if the network is an older format and false if its a new format.</returns>
        public bool IsOldFormat(int numPoints)
        {
            // True only when the network is not in the new XML format and there are more than two
            // points, so 0, 1 or 2 points always give false.
            return !IsNewXMLFormat && numPoints > 2;
        }

        /// <summary>
        ///     Gets the sorted set of Run IDs with errors.
        /// </summary>
        public SortedSet<string> RunErrorRuns => Results.GetDiagnostics().GetSortedKeys();

        #endregion

        #region Visualization

        /// <summary>
        /// Adds a new connector between two VISSIM links.
        /// </summary>
        /// <param name="fromLink">The link the connector starts on.</param>
        /// <param name="toLink">The link the connector ends on.</param>
        /// <param name="fromLane">The 1-based first lane on the source link.</param>
        /// <param name="toLane">The 1-based first lane on the target link.</param>
        /// <param name="laneCount">The number of parallel connector lanes to create.</param>
        internal void CreateLinkConnector(LinkGeometry fromLink, LinkGeometry toLink, int fromLane, int toLane, int laneCount)
        {
            // Lanes are 1-based, and the whole band must fit on both links. Example: fromLane 2
            // with laneCount 2 needs at least 3 lanes on the source link.
            if (laneCount < 1 || fromLane < 1 || toLane < 1 || fromLane + laneCount - 1 > fromLink.NumofLanes || toLane + laneCount - 1 > toLink.NumofLanes)
            {
                throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924145055), RuntimeGuard.Lookup(1924145024));
            }

            // A link of zero or negative length cannot anchor a connector, so no connector is
            // created and no error is raised.
            if (fromLink.Length <= 0 || toLink.Length <= 0)
            {
                return;
            }

            // Behavior and display types come from the target link; level and flagged state come
            // from the source link below.
            SegmentProfile newConnector = new SegmentProfile()
            {
                ID = GetNextConnectorID(),
                LinkBehaviorTypeID = toLink.LinkBehaviorTypeID,
                DisplayTypeID = toLink.DisplayTypeID,
                Name = string.Empty,
                NumofLanes = laneCount,
            };

            newConnector.StartTick(fromLink.ID);
            newConnector.EndTick(toLink.ID);
            newConnector.Level = fromLink.Level;
            newConnector.SetFlagged(fromLink.IsFlagged());
            newConnector.SetNetwork(this);
            var con = newConnector;

            // One connector lane per offset, mapping source lane fromLane+offset to target lane
            // toLane+offset. Widths are read with offset - 1 because the width lists are 0-based.
            for (int offset = 0; offset < laneCount; offset++)
            {
                con.GetFromLanes().Add(fromLane + offset);
                con.GetToLanes().Add(toLane + offset);
                con.GetLanewidths().Add(fromLink.GetLanewidths()[fromLane + offset - 1]);
                con.GetToLaneWidths().Add(toLink.GetLanewidths()[toLane + offset - 1]);
                con.GetLaneWeights().Add(1);
            }

            // The band's centre points at the very end of the source link and the very start of
            // the target link give the gap that sets the tangent length.
            Point sourceEndpoint = ComputeLanePoint(fromLink, fromLink.Length, fromLane, laneCount);
            Point targetEndpoint = ComputeLanePoint(toLink, 0, toLane, laneCount);
            const double maximumTangent = 20.0;
            const double minimumTangent = 0.5;
            // Twice the gap, clamped to 0.5..20. Example: a 3 m gap gives 6, and a gap of 15 m or
            // more gives 20.
            double tangentLength = Math.Min(maximumTangent, Math.Max(minimumTangent, (targetEndpoint - sourceEndpoint).Length * 2.0));
            // Neither attachment point may move more than a quarter of a link's length from its
            // end. Example: tangent 6 on a 40 m source link gives start distance 34; on a 16 m
            // target link the end distance is min(6, 4) = 4.
            con.StartDistance(fromLink.Length - Math.Min(tangentLength, fromLink.Length * 0.25));
            con.EndDistance(Math.Min(tangentLength, toLink.Length * 0.25));

            Point source = ComputeLanePoint(fromLink, con.StartDistance(), fromLane, laneCount);
            Point target = ComputeLanePoint(toLink, con.EndDistance(), toLane, laneCount);
            Vector sourceDirection = fromLink.GetVectorAtDistance(con.StartDistance());
            Vector targetDirection = toLink.GetVectorAtDistance(con.EndDistance());
            sourceDirection.Normalize();
            targetDirection.Normalize();

            // Control handles follow each link's direction at the attachment point, one third of
            // the chord long, so the curve leaves and joins tangentially.
            double handleLength = (target - source).Length / 3.0;
            Point sourceHandle = source + (sourceDirection * handleLength);
            Point targetHandle = target - (targetDirection * handleLength);

            // Nine points (progress 0, 0.125, ..., 1) sampled from the cubic Bezier source,
            // sourceHandle, targetHandle, target; the first and last points equal source and
            // target exactly.
            const int coordinateCount = 8;
            var coordinates = new List<Point>();
            for (int index = 0; index <= coordinateCount; index++)
            {
                double progress = index / (double)coordinateCount;
                double inverse = 1.0 - progress;
                coordinates.Add(new Point(
                    (inverse * inverse * inverse * source.X) + (3.0 * inverse * inverse * progress * sourceHandle.X) + (3.0 * inverse * progress * progress * targetHandle.X) + (progress * progress * progress * target.X),
                    (inverse * inverse * inverse * source.Y) + (3.0 * inverse * inverse * progress * sourceHandle.Y) + (3.0 * inverse * progress * progress * targetHandle.Y) + (progress * progress * progress * target.Y)));
            }

            InsertLinkConnectorCoordinates(con, coordinates);
            // The connector is registered only after its coordinates are inserted.
            AddRoad(con);
        }
        #endregion

        /// <summary>
        /// Returns the point at the centre of a lane band at the given distance along the link.
        /// </summary>
        private static Point ComputeLanePoint(LinkGeometry link, double distance, int firstLane, int laneCount)
        {
            // Total width of lanes firstLane through firstLane + laneCount - 1.
            double bandWidth = link.GetLanewidths().Skip(firstLane - 1).Take(laneCount).Sum(width => (double)width);
            // Lateral offset from the link's centreline to the band centre. Example: three 3.5 m
            // lanes (width 10.5), lane 2 alone gives 5.25 - 3.5 - 1.75 = 0, so the band sits on
            // the centreline.
            double offset = (link.GetTotalLaneWidth() / 2.0f) - link.GetLanewidths().Take(firstLane - 1).Sum(width => (double)width) - (bandWidth / 2);
            var direction = link.GetVectorAtDistance(distance);
            direction.Normalize();

            // The perpendicular is rotated one way for normal links and the opposite way for
            // flagged links, so the side the lanes are counted from flips with the flag.
            Vector normal = link.IsFlagged() ? new Vector(direction.Y, -direction.X) : new Vector(-direction.Y, direction.X);
            return link.GetPointAtDistance(distance) + (normal * offset);
        }

        #region Collection
        /// <summary>
        ///     Lazily creates the shared edit tracker instance.
        /// </summary>
        internal NetworkStateTracker GetEditTracker()
        {
            // CompareExchange publishes a new tracker only if the field is still null. If two
            // threads race, both get the same published instance and the extra one is discarded.
            if (PathFinderInstance == null)
            {
                Interlocked.CompareExchange(ref PathFinderInstance, new NetworkStateTracker(this), null);
            }

            return PathFinderInstance;
        }

        /// <summary>
        /// True when there are unsynchronized edits that the COM patch functions have not yet written to VISSIM.
        /// </summary>
        public bool HasEditsToPatch => !GetEditTracker().IsEmpty();

        internal void ApplyPendingEdits()
        {
            // IDs held by the tracker's road cache and its invalidated IDs are merged into the
            // touched set before Invalidate is called, after the IDs have been read.
            GetTouchedLinkIds().UnionWith(GetEditTracker().GetRoadCache().GetSortedKeys().Concat(GetEditTracker().GetInvalidatedIds()));
            foreach (VehicleInput2 decision in StaticRoutingDecisions.Values)
            {
                // Every static routing decision is marked, not only those on touched links.
                decision.SetIsMarked(true);
            }

            GetEditTracker().Invalidate();
        }

        /// <summary>
        ///     Exposes the set of touched link identifiers.
        /// </summary>
        internal HashSet<long> GetTouchedLinkIds()
        {
            // Returns the live set itself, so changes by callers alter network state directly.
            return VisitedNodeIds;
        }

        internal Dictionary<object, object> GetExtraState()
        {
            return ExtraMetadata;
        }

        /// <summary>
        ///     Public accessor for the set of broken routes.
        /// </summary>
        public HashSet<RouteKey> BrokenRoutes
        {
            get
            {
                // Returns the backing set itself, not a copy.
                return UniqueRoutes;
            }
        }

        /// <summary>
        ///     Adds each broken route as a diagnostic issue located at the start of its routing decision.
        /// </summary>
        public void RefreshBrokenRouteIssues()
        {
            // Existing broken-route issues are removed first; broken-route issues are then
            // added in decision order and then route order.
            ErrorMessages.RemoveAll((ReviewIssue lc) => lc.GetCategory() == IssueSeverity.BrokenRoute);

            foreach (RouteKey key in BrokenRoutes.OrderBy(route => route.Decision).ThenBy(route => route.Route))
            {
                // Routes are skipped when their decision or route no longer exists, when the
                // decision does not start on a link, or when the static route path validates. Only
                // a failed validation supplies the reason text used below.
                if (!GetRoutingDecisions(key.Type).TryGetValue(key.Decision, out VehicleInput2 decision) || !decision.Routes.TryGetValue(key.Route, out RouteChoice route) || !IsLink(decision.StartLinkID) || TryValidateStaticRoutePath(decision.StartLinkID, decision.StartDistance, route.ComponentLinkConnector, route.EndLinkID, route.EndDistance, out string reason))
                {
                    continue;
                }

                LinkModel containingLink = GetRoad(decision.StartLinkID);
                // Static routes get no type prefix; other types get their lower-cased type name
                // followed by a separator.
                string keyTail = key.Type == RoutingEnums.ZoneType.Static ? string.Empty : key.Type.ToString().ToLowerInvariant() + RuntimeGuard.Lookup(1924540373);

                // The issue is placed at the decision's start distance on its start link, or at
                // the default point when GetRoad returns null.
                ReviewIssue issue = new ReviewIssue(RuntimeGuard.Lookup(1924145104) + keyTail + key.ToString(), RuntimeGuard.Lookup(1924145095) + reason, key.Type == RoutingEnums.ZoneType.Static ? RuntimeGuard.Lookup(1924144990) : RuntimeGuard.Lookup(1924144921), containingLink?.GetPointAtDistance(decision.StartDistance) ?? default(Point), key.Type, key.Decision, key.Route, null, null, false);
                issue.SetCategory(IssueSeverity.BrokenRoute);
                ErrorMessages.Add(issue);
            }
        }

        internal List<KeyValuePair<Position2, VehicleInput>> GetVehicleInputsForLink(long vehInputId)
        {
            // Vehicle input keys are matched by their Number only, so every key with that number
            // is returned; the list is empty when none match.
            return VehicleInputs.Where(lc => lc.Key.Number == vehInputId).ToList();
        }

        internal long GetNextVehicleInputId()
        {
            // One more than the highest used number; with no inputs DefaultIfEmpty makes it 1.
            // Example: numbers 3 and 7 give 8.
            return VehicleInputs.Keys.Select(lc => lc.Number).DefaultIfEmpty(0).Max() + 1;
        }

        internal void ReportCorridorIssues(IEnumerable<FreewayCorridorDefinition> paths, VISSIMDiagnosticIssues issues)
        {
            // One issue per selection returned by the route builder, recorded against that
            // selection's routing decision and route.
            foreach (CorridorSelection selection in FreewayRouteBuilder.BuildRouteList(this, paths))
            {
                long? pathId = selection.GetId();
                string details;
                // Without a path ID, the details name both corridors with their display
                // orientations; otherwise they cite the ID.
                if (!pathId.HasValue)
                {
                    details = string.Format(RuntimeGuard.Lookup(1924161774), GetCorridorName(selection.GetPrimaryCorridor()), selection.GetPrimaryCorridor().DisplayOrientation, GetCorridorName(selection.GetSecondaryCorridor()), selection.GetSecondaryCorridor().DisplayOrientation);
                }
                else
                {
                    details = string.Format(RuntimeGuard.Lookup(1924161548), pathId.Value);
                }

                AppUtilities.AddIssueRecord(this, string.Format(RuntimeGuard.Lookup(1924161969), selection.GetSelection().ID, selection.Route.ID), details, RuntimeGuard.Lookup(1924161962), default(Point), RoutingEnums.ZoneType.Static, selection.GetSelection().ID, selection.Route.ID, null, null, false, issues);
            }
        }

        private static string GetCorridorName(FreewayCorridorDefinition corridor)
        {
            // An unnamed or null corridor is shown by a formatted ID, with 0 used when the
            // corridor is null.
            return string.IsNullOrWhiteSpace(corridor?.Name) ? string.Format(RuntimeGuard.Lookup(1924162034), corridor?.Id ?? 0) : corridor.Name;
        }

        internal void ReportPathCorridorIssues(IEnumerable<FreewayCorridorDefinition> paths, VISSIMDiagnosticIssues issues)
        {
            foreach (BuildContext context in CorridorRouteBuilder.BuildCorridors(this, paths))
            {
                // An unnamed path is shown by its type and ID, with 0 used for a missing path ID.
                string pathName = string.IsNullOrWhiteSpace(context.Path?.Name) ? string.Format(RuntimeGuard.Lookup(1924162030), context.Path?.PathType, context.Path?.Id ?? 0) : context.Path.Name;
                string details = string.Format(RuntimeGuard.Lookup(1924162010), GetCorridorName(context.Corridor), pathName, context.GetStartTime(), context.GetEndTime());

                // Each built corridor context becomes one issue tied to its path set and route,
                // with the corridor, path name and time window in the details.
                AppUtilities.AddIssueRecord(this, string.Format(RuntimeGuard.Lookup(1924161969), context.GetPathSet().ID, context.Route.ID), details, RuntimeGuard.Lookup(1924161962), default(Point), RoutingEnums.ZoneType.Static, context.GetPathSet().ID, context.Route.ID, null, null, false, issues);
            }
        }

        /// <summary>
        /// Recalculates a single road's computed geometry from its current points, e.g. after an
        /// in-memory edit in the editor.
        /// </summary>
        public void RebuildRoadGeometry(LinkModel road)
        {
            if (road == null)
            {
                return;
            }

            // Connectors and links build lane geometry with different flags, so the type is taken
            // before any derived state is cleared.
            bool isConnector = road is SegmentProfile;
            road.SetPolyline(road.GetPoints3D().Select(coordinate => coordinate.ToPoint()).ToList());

            road.GetOutlinePoints().Clear();
            road.GetRightEdgePoints().Clear();
            road.GetInnerOutline().Clear();
            // All derived outline, lane and lane-change collections are emptied, so the build
            // calls below start from nothing instead of appending to stale shapes.
            road.SetLaneShapes(new List<List<Point>>());
            road.SetLaneChangeShapes(new List<List<Point>>());

            if (isConnector)
            {
                // For connectors, the first flag depends on the network format, being true only
                // for the older format.
                road.BuildLaneGeometries(!IsNewXMLFormat, true);
            }
            else
            {
                road.BuildLaneGeometries(false, false);
            }

            // Distance maps are rebuilt after the lane geometry and before the lane distance maps,
            // bounding box and midpoint.
            road.SetDistancePoints(new SortedList<double, Point>());
            road.BuildDistanceMaps();
            road.SetLaneDistanceMaps(new List<SortedList<double, Point>>());
            road.BuildLaneDistanceMaps();
            road.UpdateBoundingBox();
            road.ComputeMidpoint();
            road.GetSideDistanceMaps().Clear();
            road.GetEndPoints().Clear();
            road.GetEndVectors().Clear();

            // Display lane shapes are rebuilt only for roads that have link samples, for the
            // results' current version.
            if (road.GetLinkSamples().Count > 0)
            {
                road.ClearGeometry();
                road.BuildLaneShapes(Results.Links.GetVersion());
                road.ResetStartEndMaps();
            }
        }
        #endregion
        #endregion
    }
}
