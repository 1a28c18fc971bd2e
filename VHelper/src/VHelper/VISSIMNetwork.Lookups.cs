/*
 * Answers queries over the network's in-memory dictionaries of links, connectors, routing
 * decisions, detectors, signal heads, levels and nodes, and finds unused IDs by probing those
 * dictionaries. A road counts as a link or a connector by its key in Links or Connectors, and a
 * connector's StartTick and EndTick give the roads it joins. Route rewriting takes two calls:
 * TryCreateRouteDecision works out new components and a checked end distance in a RouteChoice2
 * without changing the route, and ApplyRouteDecision later writes them back and moves the static
 * end marker if needed. Node lookups along a path use ConnectedLinkIds, an index that
 * EnsureNodePathElementEntryIndexBuilt fills once from the spatial tree; the nodePathIndexBuilt flag marks it as
 * built.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RBush;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using VISSIMLIB;

namespace VHelper
{
    public partial class VISSIMNetwork
    {
        #region Methods

        internal List<long> GetVehicleInputLinkIDs()
        {
            // Keeps only inputs whose composition passes IsVehicleCompositionKnown, then removes
            // duplicate link IDs and sorts them ascending; two inputs on link 7 and one on link 3
            // give [3, 7].
            return VehicleInputs.Values.Where(IsVehicleCompositionKnown).Select(x => x.LinkID).Distinct().OrderBy(x => x).ToList();
        }

        public void DeleteAllVehicleCompositions()
        {
            // A new dictionary replaces the old one instead of clearing it, so code that still
            // holds the old dictionary keeps its old entries.
            VehicleCompositions = new Dictionary<int, ItemInfo>();
        }

        public void DeleteAllVehicleInputs()
        {
            VehicleInputs = new Dictionary<Position2, VehicleInput>();
        }

        public long GetNextDecisionID()
        {
            // Starts at BuildRoutingStartID, raised to 1 if it is lower, and counts up past every
            // ID held by a static or partial decision. Parking decisions are not consulted. With a
            // start of 5 and IDs 5 and 6 taken, the result is 7.
            long newID = Math.Max(ProjectSettings.BuildRoutingStartID, 1);

            while (StaticRoutingDecisions.ContainsKey(newID) || PartialRoutingDecisions.ContainsKey(newID))
            {
                newID++;
            }

            return newID;
        }

        public VISSIMRouteEndMarker GetRouteEndMarkerbyDecisionRoute(long linkConnectorID, long decisionID, long routeID, RoutingEnums.ZoneType routingType = RoutingEnums.ZoneType.Static)
        {
            // Tries Links first, then Connectors. It returns the first marker on that road that
            // matches decision, route and routing type, or null when no marker matches or the ID
            // is in neither dictionary.
            if (IsLink(linkConnectorID))
            {
                return this.Links[linkConnectorID].GetRouteEndMarkers().Find(x => x.RouteDecisionID == decisionID && x.RouteID == routeID && x.RoutingType == routingType);
            }
            else if (IsConnector(linkConnectorID))
            {
                return this.Connectors[linkConnectorID].GetRouteEndMarkers().Find(x => x.RouteDecisionID == decisionID && x.RouteID == routeID && x.RoutingType == routingType);
            }
            else
            {
                return null;
            }
        }

        public List<VISSIMRouteEndMarker> GetRouteEndMarkersbetweenDistance(long linkConnectorID, double startDist, double endDist, RoutingEnums.ZoneType routingType = RoutingEnums.ZoneType.Static)
        {
            List<VISSIMRouteEndMarker> sortedmarkers = new List<VISSIMRouteEndMarker>();
            List<VISSIMRouteEndMarker> endMarkers = new List<VISSIMRouteEndMarker>();

            // When GetRoad yields null, the marker list stays empty and an empty result is
            // returned.
            LinkModel linkConnector = GetRoad(linkConnectorID);
            if (linkConnector != null)
            {
                sortedmarkers = linkConnector.GetRouteEndMarkers();
            }

            foreach (VISSIMRouteEndMarker endMarker in sortedmarkers)
            {
                // The lower bound is exclusive and the upper bound inclusive. For the range 10 to
                // 20, a marker at 20 is kept and one at 10 is left out. Results keep the road's
                // own marker order.
                if (endMarker.Distance > startDist && endMarker.Distance <= endDist && endMarker.RoutingType == routingType)
                {
                    endMarkers.Add(endMarker);
                }
            }

            return endMarkers;
        }

        public long GetNextDetectorID(ICollection<long> taken = null)
        {
            // Passes the optional taken collection unchanged to the allocator, which searches from
            // 1.
            return ConflictMarkerRules.Detectors.SumLinkIdsWithin(this, 1, taken);
        }

        /// <summary>
        /// Determines if a specified id is a link.
        /// </summary>
        /// <param name="lCID">The id of a link connector.</param>
        /// <returns>true if it is a link; otherwise, false.</returns>
        public bool IsLink(long lCID)
        {
            return this.Links.ContainsKey(lCID);
        }


        public bool IsPedLink(long lcID)
        {
            // Any ID in LinkConnectorsDict is checked, so connectors can qualify too. A missing
            // link behavior type or driving behavior anywhere along the lookup chain gives false.
            if (!this.LinkConnectorsDict.ContainsKey(lcID))
            {
                return false;
            }

            var link = this.GetRoad(lcID);
            if (this.LinkBehaviorTypes.ContainsKey(link.LinkBehaviorTypeID))
            {
                var lbt = this.LinkBehaviorTypes[link.LinkBehaviorTypeID];
                if (this.DrivingBehaviorTypes.ContainsKey(lbt.GetPosition()))
                {
                    var dbt = this.DrivingBehaviorTypes[lbt.GetPosition()];
                    // Matches on the car-following type or on the behavior's name containing
                    // either text, ignoring case.
                    if (string.Equals(dbt.carFollowModType, "Pedestrian", StringComparison.CurrentCultureIgnoreCase)
                        || FormatHelpers.ContainsText(dbt.Name, "Pedestrian", StringComparison.CurrentCultureIgnoreCase) 
                        || FormatHelpers.ContainsText(dbt.Name, "pedestrians", StringComparison.CurrentCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Determines if a specified id is a link connector.
        /// </summary>
        /// <param name="lCID">The id of a link connector.</param>
        /// <returns>true if it is a connector; otherwise, false.</returns>
        public bool IsConnector(long lCID)
        {
            return this.Connectors.ContainsKey(lCID);
        }

        public List<DataCollectionMeasurement> GetDCMsonLink(long lcID)
        {
            var dcms = new List<DataCollectionMeasurement>();
            // Data collection points on this road are ordered by their distance. Measurements are then gathered point by point, so a measurement
            // that uses several points appears where its earliest-ordered point puts it.
            var dcps = this.DCPsDictionary.Where(x => x.Value.LinkID == lcID).OrderBy(x => x.Value.Distance);
            foreach (var dcp in dcps)
            {
                var key = dcp.Key;
                foreach (var dcm in this.DCMsDictionary)
                {
                    // The Any check keeps a measurement from being added a second time when it
                    // references more than one matching point.
                    if (dcm.Value.DCPIDsList.Contains(key) && !dcms.Any(x => x == dcm.Value))
                    {
                        dcms.Add(dcm.Value);
                    }
                }
            }
            return dcms;
        }

        public List<LanePosition> GetDCPsbyLinkIDLaneID(int lcID, int laneID)
        {
            // A point must sit on the road and on laneID.
            // OrderBy(x => x) sorts by LanePosition's default comparer.
            var q = this.DCPsDictionary.Where(x => x.Value.LinkID == lcID && x.Value.LaneID == laneID)
                                        .Select(x => x.Value)
                                        .OrderBy(x => x);

            return q.ToList();
        }


        /// <summary>
        /// Returns all vehicle inputs sorted in ascending order by vehicle composition ID.
        /// </summary>
        /// <param name="linkConnector">Road that contains the link.</param>
        /// <param name="period">State of the input.</param>
        /// <returns>Return the next vehicle input.</returns>
        public IEnumerable<VehicleInput> GetVehicleInputs(LinkModel linkConnector, SignalTimings period)
        {
            // The query is deferred, so it reads VehicleInputs each time it is enumerated. Inputs
            // whose interval overlaps the period (its start and end are MinGreen and MaxGreen) are
            // kept; those with a negative composition number are left out.
            return from input in VehicleInputs.Values
                   where input.LinkID == linkConnector.ID && input.StartTime < period.GetMaxGreen() && input.EndTime > period.GetMinGreen() && input.Composition >= 0
                   orderby input.Composition ascending
                   select input;
        }

        public List<VISSIMSignalHead> GetSignalHeads(long linkID, double minLocalDistance, double maxLocalDistance)
        {

            List<VISSIMSignalHead> signalHeads = new List<VISSIMSignalHead>();
            foreach (var signalController in SignalControllers)
            {
                foreach (var signalGroup in signalController.Value.SignalGroups)
                {
                    foreach (VISSIMSignalHead signalHead in signalGroup.Value.SignalHeads)
                    {
                        // Both distance bounds are inclusive. Heads match on LinkConnectorID, so a
                        // connector ID works as well as a link ID.
                        if (signalHead.LinkConnectorID == linkID && signalHead.Distance >= minLocalDistance && signalHead.Distance <= maxLocalDistance)
                        { signalHeads.Add(signalHead); }
                    }
                }
            }
            return signalHeads;
        }

        public string GetDetectorName(int signalID, int portNumber)
        {
            // Takes the first detector whose controller and port number match.
            Detector detector = this.Detectors.Values.Where(x => x.SCID == signalID && x.PortNumber == portNumber).FirstOrDefault();
            if (detector != null)
            {
                return detector.Name;
            }
            else
            {
                // With no matching detector, the port number is returned as text; port 3 gives
                // "3".
                return portNumber.ToString();
            }
        }

        public bool LCLevelVisible(long lcID, string levelID)
        {
            // For a link, the visibility of the passed levelID decides the result, not the link's
            // own Level. Any other ID is looked up in Connectors, and an ID in neither dictionary
            // makes that indexer throw KeyNotFoundException.
            if (IsLink(lcID))
            {
                //Link
                return IsLevelVisible(levelID);
            }
            else
            {
                //Connector
                var lc = this.Connectors[lcID];
                // A connector has no level checked here; it is visible only when both roads it
                // joins are links on visible levels. Both branches below give the same answer when
                // the levels are equal.
                if (this.Links.ContainsKey(lc.StartTick()) && this.Links.ContainsKey(lc.EndTick()))
                {
                    var fromLinLevel = this.Links[lc.StartTick()].Level;
                    var toLinkLevel = this.Links[lc.EndTick()].Level;
                    if (fromLinLevel == toLinkLevel)
                    {
                        return IsLevelVisible(fromLinLevel);
                    }
                    else
                    {
                        return IsLevelVisible(fromLinLevel) && IsLevelVisible(toLinkLevel);
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        public bool IsLevelVisible(string levelID)
        {
            // A NetworkVersion of 0 makes every level visible. Otherwise an empty or unknown level
            // ID counts as hidden.
            if (NetworkVersion == 0)
            {
                return true;
            }
            else
            {
                if (!string.IsNullOrEmpty(levelID) && Levels.ContainsKey(levelID))
                {
                    return Levels[levelID].Visible;
                }
                else
                {
                    return false;
                }
            }
        }

        public List<long> GetOrderedNodeIDsAlongPath(List<string> pathElementIDs)
        {
            if (pathElementIDs == null)
            {
                return new List<long>();
            }

            // Each entry goes through Convert.ToInt64, so an entry that is not a number throws
            // FormatException.
            return GetOrderedNodeIDsAlongPath(pathElementIDs.Select(x => Convert.ToInt64(x)));
        }

        public List<long> GetOrderedNodeIDsAlongPath(IEnumerable<long> pathElementIDs)
        {
            List<long> NodeIDsAlongPath = new List<long>();
            if (pathElementIDs == null)
            {
                return NodeIDsAlongPath;
            }

            // The index must exist before ConnectedLinkIds is read, so it is built here on first
            // use.
            EnsureNodePathElementEntryIndexBuilt();

            HashSet<long> visited = new HashSet<long>();
            // Each element adds its nodes in their stored order, and nodes already added are
            // skipped. Path [1, 2], with link 1 mapped to nodes [10, 11] and link 2 to [11, 12],
            // gives [10, 11, 12]. Elements without an entry add nothing.
            foreach (long pathElementID in pathElementIDs)
            {
                if (!this.ConnectedLinkIds.TryGetValue(pathElementID, out List<long> optimizedNodeIDs))
                {
                    continue;
                }

                foreach (long optimizedNodeID in optimizedNodeIDs)
                {
                    if (visited.Add(optimizedNodeID))
                    {
                        NodeIDsAlongPath.Add(optimizedNodeID);
                    }
                }
            }

            return NodeIDsAlongPath;
        }

        public int GetVehicleTypeIDfromName(string vTypeName)
        {
            // The first type whose name matches, ignoring case under the current culture, wins.
            // The method returns -1 when none matches.
            foreach (VISSIMVehicleType vehicleType in VehicleTypes)
            {
                if (string.Equals(vehicleType.Name, vTypeName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return vehicleType.ID;
                }
            }

            return -1;
        }

        public Dictionary<long, VehicleInput2> GetRoutingDecisions(RoutingEnums.ZoneType type)
        {
            // Partial and Parking each map to their own dictionary. Every other type, Static
            // included, falls through to StaticRoutingDecisions.
            return type == RoutingEnums.ZoneType.Partial ? PartialRoutingDecisions :
                type == RoutingEnums.ZoneType.Parking ? ParkingRoutingDecisions :
                StaticRoutingDecisions;
        }


        public RouteChoice GetRoute(RouteKey key)
        {
            // Returns null when the decision is missing, is stored as null, or has no route with
            // that key.
            return GetRoutingDecisions(key.Type).TryGetValue(key.Decision, out VehicleInput2 decision) 
                && decision != null 
                && decision.Routes.TryGetValue(key.Route, out RouteChoice route) ? route : null;
        }

        public string GetRouteName(RouteKey key)
        {
            RouteChoice route = GetRoute(key);
            // An unknown route gives an empty name instead of null.
            return route == null ? string.Empty : route.Name;
        }

        public List<long> GetRoutePath(RouteChoice currentRoute)
        {
            List<long> path = new List<long>();
            path.Add(currentRoute.StartLinkID);

            for (int j = 0; j < currentRoute.ComponentLinkConnector.Count; j++)
            {
                long linkConnectorID = currentRoute.ComponentLinkConnector[j];
                // The first component gets 0 as its predecessor, so the loop rule applies to it
                // only if 0 is a connector key.
                long previousLinkConnectorID = j > 0 ? currentRoute.ComponentLinkConnector[j - 1] : 0;

                // A component is added when it is not yet in the path. It is also added when it
                // directly follows a connector that starts and ends on the same link, so a loop
                // back onto a link keeps its second visit. Start 1 with components [10001, 1],
                // where connector 10001 runs from link 1 to link 1, gives [1, 10001, 1].
                if (!path.Contains(linkConnectorID) || (this.IsConnector(previousLinkConnectorID) && Connectors[previousLinkConnectorID].StartTick() == Connectors[previousLinkConnectorID].EndTick()))
                {
                    path.Add(linkConnectorID);
                }
            }

            if (currentRoute.RoutingType == RoutingEnums.ZoneType.Parking)
            {
                // For a parking route the path ends on the parking lot's link. When the lot is
                // unknown, no end is added.
                if (ParkingLots.ContainsKey(currentRoute.EndParkingLot))
                {
                    var endLinkID = this.ParkingLots[currentRoute.EndParkingLot].LinkID;
                    if (!path.Contains(endLinkID))
                    {
                        path.Add(endLinkID);
                    }
                }
            }
            else
            {
                // The end link is added only if the path does not already contain it.
                if (!path.Contains(currentRoute.EndLinkID))
                {
                    path.Add(currentRoute.EndLinkID);
                }
            }
            return path;
        }

        public bool TryGetStaticRouteEndDistance(long startLinkID, double startDistance, IList<long> components, long endLinkID, double preferredDistance, out double endDistance)
        {
            endDistance = 0;

            if (!TryGetRoad(endLinkID, out LinkModel endRoad))
            {
                return false;
            }

            double linkLength = endRoad.Length;
            double minimumEndDistance = 0;
            // The predecessor is the last component. A trailing component equal to the end link is
            // skipped, so the road just before the end decides where a vehicle can first arrive.
            int predecessorIndex = components == null ? -1 : components.Count - 1;

            if (predecessorIndex >= 0 && components[predecessorIndex] == endLinkID)
            {
                predecessorIndex--;
            }

            // When a connector leads into the end link, it must actually end on that link, and its
            // EndDistance becomes the earliest allowed end.
            if (predecessorIndex >= 0 && IsConnector(components[predecessorIndex]) && IsLink(endLinkID))
            {
                SegmentProfile predecessorConnector = Connectors[components[predecessorIndex]];
                if (predecessorConnector.EndTick() != endLinkID)
                {
                    return false;
                }

                minimumEndDistance = predecessorConnector.EndDistance();
            }
            else if (predecessorIndex < 0 && startLinkID == endLinkID)
            {
                minimumEndDistance = startDistance;
            }
            else if (predecessorIndex < 0 && IsConnector(startLinkID) && IsLink(endLinkID))
            {
                SegmentProfile startConnector = Connectors[startLinkID];
                if (startConnector.EndTick() != endLinkID)
                {
                    return false;
                }

                minimumEndDistance = startConnector.EndDistance();
            }
            else if (IsLink(endLinkID))
            {
                return false;
            }

            // The minimum must be finite, non-negative and shorter than the road, or no end point
            // exists.
            if (double.IsNaN(linkLength) || double.IsInfinity(linkLength) 
                || double.IsNaN(minimumEndDistance) || double.IsInfinity(minimumEndDistance) 
                || minimumEndDistance < 0 || linkLength <= minimumEndDistance)
            {
                return false;
            }

            // The end must lie 0.1 beyond the minimum. If the road is too short for that, the
            // midpoint of the remaining length is used: with length 12.05 and minimum 12, the end
            // becomes 12.025.
            double validatedMinimumEndDistance = minimumEndDistance + 0.1;
            if (validatedMinimumEndDistance > linkLength)
            {
                validatedMinimumEndDistance = minimumEndDistance + (linkLength - minimumEndDistance) / 2.0;
            }

            // If rounding leaves the value no greater than the minimum, the road's full length is
            // used.
            if (validatedMinimumEndDistance <= minimumEndDistance)
            {
                validatedMinimumEndDistance = linkLength;
            }

            // A preferred distance that is not finite falls back to the minimum. Otherwise it is
            // clamped to [0, length]. With length 50 and minimum 12, the floor is 12.1, so a
            // preferred 8 gives 12.1, 30 gives 30 and 80 gives 50.
            double preferred = double.IsNaN(preferredDistance) || double.IsInfinity(preferredDistance)
                ? validatedMinimumEndDistance
                : Math.Max(0.0, Math.Min(linkLength, preferredDistance));
            endDistance = Math.Max(preferred, validatedMinimumEndDistance);
            return true;
        }

        internal bool IsRouteWrittenToInp(RouteChoice route)
        {
            if (route == null)
            {
                return false;
            }

            // Static routes always count. Partial routes count only when SavesAsInp is set, and
            // parking routes never do.
            return route.RoutingType == RoutingEnums.ZoneType.Static
                || (SavesAsInp && route.RoutingType == RoutingEnums.ZoneType.Partial);
        }

        internal static string DescribeVehicleCount(bool flag, int count)
        {
            // The flag chooses between two fragment pairs. A count of exactly 1 chooses a
            // different pair of fragments than any other count.
            return string.Format(RuntimeGuard.Lookup(1924144518),
                flag ? RuntimeGuard.Lookup(1924144508) : RuntimeGuard.Lookup(1924144412),
                count,
                flag ? RuntimeGuard.Lookup(1924144488) : RuntimeGuard.Lookup(1924544982),
                count == 1 ? RuntimeGuard.Lookup(1924502908) : RuntimeGuard.Lookup(1924502786),
                count == 1 ? RuntimeGuard.Lookup(1924144819) : RuntimeGuard.Lookup(1924144451));
        }

        internal bool TryCreateRouteDecision(RouteChoice route, string[] oldLinkIDs, string[] newLinkIDs, VHelperFile settings, out RouteChoice2 decision)
        {
            decision = null;

            if (route == null || settings == null)
            {
                return false;
            }

            // TryReplaceLinks supplies the new components and end link. If the end link changes,
            // the new end must be a link and the old end must still be in LinkConnectorsDict.
            if (!route.TryReplaceLinks(oldLinkIDs, newLinkIDs, out List<long> components, out long endLinkID)
                || (endLinkID != route.EndLinkID && (!IsLink(endLinkID) || !LinkConnectorsDict.ContainsKey(route.EndLinkID))))
            {
                return false;
            }

            long pathEndLinkID = endLinkID;
            if (route.RoutingType == RoutingEnums.ZoneType.Parking)
            {
                // A parking route ends on its parking lot's link, so an unknown lot fails.
                if (!ParkingLots.TryGetValue(route.EndParkingLot, out VISSIMParkingLot parkingLot))
                {
                    return false;
                }

                pathEndLinkID = parkingLot.LinkID;
            }

            // The path is start, components and path end, all as strings. The first item of
            // FindFirstUnknownId's result must be true for the decision to go on.
            string[] pathIDs = new[] { route.StartLinkID.ToString() }
                .Concat(components.Select(x => x.ToString()))
                .Concat(new[] { pathEndLinkID.ToString() })
                .ToArray();
            if (!NetworkHelpers.FindFirstUnknownId(this, pathIDs).Item1)
            {
                return false;
            }

            double endDistance = route.EndDistance;
            if (endLinkID != route.EndLinkID)
            {
                double endLinkLength = GetRoad(endLinkID).Length;
                if (endLinkLength <= 0)
                {
                    return false;
                }

                // A per-link end distance from the routing settings takes priority over the
                // general RoutingEndDistance.
                double configuredDistance = settings.RoutingGenerationSettings.TryGetRouteEndDistance(endLinkID, out int linkEndDistance)
                    ? linkEndDistance
                    : settings.RoutingEndDistance;
                // A non-negative value is measured from the link start and kept 0.1 short of the
                // end. A negative value is measured back from the end, with at least 0.1. For
                // length 100, 30 gives 30, 150 gives 99.9, -20 gives 80 and -120 gives 0.1.
                double candidate = configuredDistance >= 0
                    ? Math.Min(configuredDistance, endLinkLength - 0.1)
                    : Math.Max(0.1, endLinkLength + configuredDistance);
                endDistance = Math.Max(0, Math.Min(endLinkLength, candidate));
            }

            bool isLocked = false;
            if (route.RoutingType == RoutingEnums.ZoneType.Static)
            {
                // Static routes must have a reachable end point on the new end link. The
                // start-to-end path is also checked when the route starts on a link; its message
                // is not used.
                if (!TryGetStaticRouteEndDistance(route.StartLinkID, route.StartDistance, components, endLinkID, endDistance, out double staticEndDistance))
                {
                    return false;
                }

                if (IsLink(route.StartLinkID) && !TryValidateStaticRoutePath(route.StartLinkID, route.StartDistance, components, endLinkID, staticEndDistance, out string validationMessage))
                {
                    return false;
                }

                // The route is marked locked when the static minimum pushed the end point further
                // along than the chosen distance.
                isLocked = staticEndDistance > endDistance;
                endDistance = staticEndDistance;
            }
            else
            {
                double minimumDistance = 0;
                // For other routes, a final connector or a same-link start sets the earliest end
                // point. The path end's length and the end distance must both be finite and
                // greater than that point.
                if (components.Count > 0 && IsConnector(components[components.Count - 1]))
                {
                    minimumDistance = Connectors[components[components.Count - 1]].EndDistance();
                }
                else if (components.Count == 0 && pathEndLinkID == route.StartLinkID)
                {
                    minimumDistance = route.StartDistance;
                }

                double pathEndLength = GetRoad(pathEndLinkID).Length;
                if (double.IsNaN(minimumDistance) || double.IsInfinity(minimumDistance)
                    || double.IsNaN(pathEndLength) || double.IsInfinity(pathEndLength)
                    || double.IsNaN(endDistance) || double.IsInfinity(endDistance)
                    || minimumDistance < 0 || pathEndLength <= minimumDistance || endDistance <= minimumDistance)
                {
                    return false;
                }
            }

            // Only the decision holds the new values. The route stays unchanged until
            // ApplyRouteDecision is called.
            decision = new RouteChoice2() { Route = route };
            decision.SetComponentLinks(components);
            decision.EndLinkID = endLinkID;
            decision.SetEndDistance(endDistance);
            decision.SetIsLocked(isLocked);
            return true;
        }

        internal void ApplyRouteDecision(RouteChoice2 decision)
        {
            RouteChoice route = decision.Route;

            // Markers are touched only for static routes whose end link or end distance changed.
            // Other routes only take the new values at the bottom.
            if (route.RoutingType == RoutingEnums.ZoneType.Static
                && (decision.EndLinkID != route.EndLinkID || decision.GetEndDistance() != route.EndDistance))
            {
                // The marker is looked up on the old end link, which works only because
                // route.EndLinkID is overwritten after this block.
                VISSIMRouteEndMarker endMarker = GetRouteEndMarkerbyDecisionRoute(route.EndLinkID, route.RouteDecisionID, route.ID, RoutingEnums.ZoneType.Static);
                bool isNewMarker = endMarker == null;

                // A marker that moves to another link is removed from the old road before being
                // added to the new one. A marker whose distance changes and whose link stays the
                // same is updated in place.
                if (endMarker != null && decision.EndLinkID != route.EndLinkID)
                {
                    GetRoad(route.EndLinkID).GetRouteEndMarkers().Remove(endMarker);
                }

                if (isNewMarker)
                {
                    // When no marker exists, one is created from the route's decision, route ID
                    // and routing type. It is always added to the new end road.
                    endMarker = new VISSIMRouteEndMarker() { RouteDecisionID = route.RouteDecisionID, RouteID = route.ID, RoutingType = route.RoutingType };
                }

                endMarker.LinkID = decision.EndLinkID;
                endMarker.Distance = decision.GetEndDistance();

                if (isNewMarker || decision.EndLinkID != route.EndLinkID)
                {
                    GetRoad(decision.EndLinkID).GetRouteEndMarkers().Add(endMarker);
                }
            }

            // Copies the decision's values into the route last, after the marker work that needs
            // the old end link.
            route.ComponentLinkConnector = decision.GetComponentLinks();
            route.EndLinkID = decision.EndLinkID;
            route.EndDistance = decision.GetEndDistance();
        }
        #endregion Methods

        #region PLC Section

        public long GetNextObstacleID(long startID = 1)
        {
            // Obstacle IDs come from a separate allocator starting at startID, with no set of
            // taken IDs.
            return ConflictMarkerRules.VehicleCompositions.SumLinkIdsWithin(this, startID, null);
        }

        public long GetNextLinkID()
        {
            return GetNextIDFrom(1);
        }

        public long GetNextConnectorID()
        {
            // Links and connectors share the same existence check and edit-tracker ID state. They
            // differ only in the minimum ID: 1 for links, 10000 for connectors.
            return GetNextIDFrom(10000);
        }

        private long GetNextIDFrom(long minID)
        {
            return RoutingIdHelper.FindNextId(LinkOrConnectorExists, GetEditTracker().GetRoadCache(), minID, null);
        }

        public LinkModel GetLinkConnectorContainPoint(Point pt, string limitToLCIDs="")
        {
            List<long> lcIDs = new List<long>();
            if (!string.IsNullOrEmpty(limitToLCIDs))
            {
                // The list is split on commas. An entry that is not a number throws
                // FormatException, and IDs that are neither links nor connectors are dropped.
                string[] idstring = limitToLCIDs.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                List<long> linkIDs = new List<long>();
                List<long> connIDs = new List<long>();
                foreach (var item in idstring)
                {
                    long id = Convert.ToInt64(item);
                    if (Links.ContainsKey(id)) { linkIDs.Add(id); }
                    if (Connectors.ContainsKey(id)) { connIDs.Add(id); }
                }
                // Connectors come before links, here and in the unrestricted branch, so a point on
                // both a connector and a link returns the connector.
                lcIDs.AddRange(connIDs);
                lcIDs.AddRange(linkIDs);
            }
            else
            {
                lcIDs = new List<long>(this.Connectors.Keys);
                foreach (var lkCol in this.Links)
                {
                    lcIDs.Add(lkCol.Key);
                }
            }

            foreach (var lcID in lcIDs)
            {
                // Returns the first road that contains the point, or null when none does.
                if (GetRoad(lcID).IsPointOnLink(pt))
                {
                    return GetRoad(lcID);                    
                }
            }

            return null;
        }
        #endregion PLC Section

        #region Partial Route Editing
        public void EnsureNodePathElementEntryIndexBuilt()
        {
            // nodePathIndexBuilt is set only after a full build, so a build that throws is retried on the next
            // call. Nothing in this method resets it, so later network edits are not picked up
            // here.
            if (this.nodePathIndexBuilt)
            {
                return;
            }

            this.EnsureSpatialIndexBuilt();
            this.ConnectedLinkIds = new Dictionary<long, List<long>>();

            foreach (Intersection node in this.Nodes.Values)
            {
                // Nodes with fewer than three points get an empty LinkDelays and are left out of
                // the index.
                if (node.Points.Count < 3)
                {
                    node.LinkDelays = new Dictionary<long, double>();
                    continue;
                }

                // The spatial tree returns candidate roads inside the node's bounding box (ComputeBounds
                // keeps minX, minY, maxX and maxY in Bias, MeanAbsoluteError, RootMeanSquaredError
                // and Correlation).
                // UpdateLinkDelays then fills the node's LinkDelays, whose keys register the node
                // under each road.
                IEnumerable<LinkModel> found = this.RTree.Search(
                    new RBush.Envelope(node.ComputeBounds().GetBias(), node.ComputeBounds().GetMeanAbsoluteError(), node.ComputeBounds().GetRootMeanSquaredError(), node.ComputeBounds().GetCorrelation()));

                node.UpdateLinkDelays(found);

                foreach (long pathElementID in node.LinkDelays.Keys)
                {
                    if (!this.ConnectedLinkIds.TryGetValue(pathElementID, out List<long> nodeIDs))
                    {
                        nodeIDs = new List<long>();
                        this.ConnectedLinkIds.Add(pathElementID, nodeIDs);
                    }

                    nodeIDs.Add(node.ID);
                }
            }

            foreach (KeyValuePair<long, List<long>> entry in this.ConnectedLinkIds)
            {
                long pathElementID = entry.Key;
                // Each road's nodes are sorted ascending by that road's LinkDelays value. This
                // order is what GetOrderedNodeIDsAlongPath uses for nodes on the same road.
                entry.Value.Sort((firstNodeID, secondNodeID) =>
                {
                    Intersection firstNode = this.Nodes[firstNodeID];
                    Intersection secondNode = this.Nodes[secondNodeID];
                    return firstNode.LinkDelays[pathElementID].CompareTo(secondNode.LinkDelays[pathElementID]);
                });
            }

            this.nodePathIndexBuilt = true;
        }

        public List<SegmentProfile> Get_OutConnectors_onLink_AfterDistance(LinkGeometry link, double distance, bool skipInternalConnector = false)
        {
            List<SegmentProfile> lcs = new List<SegmentProfile>();
            foreach (var connId in link.GetStartConnectorIds())
            {
                // Keeps connectors that leave the link at or after the distance, inclusive. When
                // skipInternalConnector is set, connectors that end on the same link are dropped.
                if (this.IsConnector(connId) && this.Connectors[connId].StartDistance() >= distance)
                {
                    if (skipInternalConnector && this.Connectors[connId].EndTick() == link.ID)
                    {
                        continue;
                    }

                    lcs.Add(this.Connectors[connId]);
                }
            }

            // The result is sorted by start distance along the link.
            lcs.Sort((x, y) => x.StartDistance().CompareTo(y.StartDistance()));

            return lcs;
        }

        public List<SegmentProfile> Get_OutConnectors_onLink_BetweenDistance(LinkGeometry link, double distance1, double distance2)
        {
            List<SegmentProfile> lcs = new List<SegmentProfile>();
            foreach (var connId in link.GetStartConnectorIds())
            {
                // Uses a half-open range: a start at distance1 is kept, one at distance2 is not.
                // The result keeps GetStartConnectorIds order and is not sorted.
                if (this.IsConnector(connId) && this.Connectors[connId].StartDistance() >= distance1 && this.Connectors[connId].StartDistance() < distance2)
                {
                    lcs.Add(this.Connectors[connId]);
                }
            }

            return lcs;
        }

        public List<SegmentProfile> Get_OutConnectors_onLinkLane_BetweenDistance(LinkGeometry link, double distance1, double distance2, int laneID)
        {
            List<SegmentProfile> lcs = new List<SegmentProfile>();
            foreach (var connId in link.GetStartConnectorIds())
            {
                // Same range as the method above, but the connector must also include laneID among
                // its lane numbers.
                if (this.IsConnector(connId) && this.Connectors[connId].StartDistance() >= distance1 && this.Connectors[connId].StartDistance() < distance2 && Connectors[connId].GetFromLanes().Contains(laneID))
                {
                    lcs.Add(this.Connectors[connId]);
                }
            }

            return lcs;
        }


        /// <summary>
        /// For Connector - Sort By Number of Lanes
        /// </summary>
        public List<SegmentProfile> Get_InConnectors_onLink_BeforeDistance_SortbyNumLanes(LinkGeometry link, double distance)
        {
            List<SegmentProfile> lcs = new List<SegmentProfile>();
            foreach (var connId in link.GetEndConnectorIds())
            {
                // Keeps connectors entering the link at or before the distance, inclusive.
                // OrderByDescending is stable, so connectors with equal lane counts keep their
                // GetEndConnectorIds order.
                if (this.IsConnector(connId) && this.Connectors[connId].EndDistance() <= distance)
                {
                    lcs.Add(this.Connectors[connId]);
                }
            }

            return lcs.OrderByDescending(x => x.GetFromLanes().Count).ToList();
        }
        #endregion
    }
}
