using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RBush;

namespace VHelper
{
    public partial class VISSIMNetwork
    {
        /// <summary>
        /// Get vehicle input that resides along specified connector
        /// </summary>
        /// <param name="linkConnector"></param>
        /// <param name="period"></param>
        /// <returns></returns>
        public IEnumerable<VehicleInput> GetVehicleInputs(LinkConnectorInfo linkConnector, TimePeriod period)
        {
            return VehicleInputs.Values
                .Where(e => linkConnector.ID == e.LinkConnectorID && period.Intersect(e.Period))
                .OrderBy(e => linkConnector.Length - e.Distance);
        }

        /// <summary>
        /// Find all signal heads that reside on 'portion of link'
        /// </summary>
        /// <param name="linkID"></param>
        /// <param name="minLocalDistance">Distance from (exit)Links start to SignalHeads position. links min position</param>
        /// <param name="maxLocalDistance"></param>
        /// <returns></returns>
        public List<VISSIMSignalHead> GetSignalHeads(long linkID, double minLocalDistance, double maxLocalDistance)
        {
            var results = new List<VISSIMSignalHead>();

            foreach (var controller in SignalControllers)
                foreach (var group in controller.Value.SignalGroups)
                    foreach (var head in group.Value.SignalHeads)
                    {
                        var matched = head.LinkConnectorID == linkID && head.Distance >= minLocalDistance && head.Distance <= maxLocalDistance;
                        if (matched)
                            results.Add(head);
                    }

            return results;
        }

        /// <summary>
        /// Get VISSIM display name for detector
        /// </summary>
        /// <param name="signalID"></param>
        /// <param name="portNumber"></param>
        /// <returns></returns>
        public string GetDetectorName(int signalID, int portNumber)
        {
            var det = Detectors.Values.Where(e => e.SignalID == signalID && e.SignalPortNumber == portNumber).FirstOrDefault();
            if (det != null)
                return det.Name;

            return portNumber.ToString();
        }

        /// <summary>
        /// Determine if a link connector is visible given the currently active level
        /// In networks prior to VISSIM 10, this will always be true because levels are not supported
        /// </summary>
        /// <param name="lcID"></param>
        /// <param name="levelID"></param>
        /// <returns></returns>
        public bool LCLevelVisible(long lcID, string levelID)
        {
            if (IsLink(lcID))
            {
                return IsLevelVisible(levelID);
            }
            else
            {
                var con = Connectors[lcID];
                if (Links.ContainsKey(con.GetLinkId()) && Links.ContainsKey(con.GetSourceId()))
                {
                    var fromLvl = Links[con.GetLinkId()].GetLevel();
                    var toLvl = Links[con.GetSourceId()].GetLevel();
                    if (fromLvl == toLvl)
                        return IsLevelVisible(fromLvl);
                    return IsLevelVisible(fromLvl) && IsLevelVisible(toLvl);
                }
                return false;
            }
        }

        public bool IsLevelVisible(string levelID)
        {
            // in versions prior to 10, we don't have levels
            if (NetworkVersion == 0)
                return true;
            if (!String.IsNullOrEmpty(levelID) && Levels.ContainsKey(levelID))
                return Levels[levelID].Visible;

            return false;
        }

        /// <summary>
        /// Since links and connectors can branch off, this obtains an ordered list of node ids, given an ordered list of path element IDs.
        /// In other words, ordered nodes along a network component list
        /// 
        /// The order is determined by the order of the elements in the path element IDs.
        /// </summary>
        /// <returns></returns>
        public List<long> GetOrderedNodeIDsAlongPath(List<String> pathElementIDs)
        {
            if (pathElementIDs == null)
            {
                return new List<long>();
            }

            return GetOrderedNodeIDsAlongPath(pathElementIDs.Select(e => Convert.ToInt64(e)));
        }

        public List<long> GetOrderedNodeIDsAlongPath(IEnumerable<long> pathElementIDs)
        {
            List<long> nodeIdsInOrder = new List<long>();

            if (pathElementIDs == null)
            {
                return nodeIdsInOrder;
            }

            EnsureNodePathElementEntryIndexBuilt();

            HashSet<long> visitedNodeIDs = new HashSet<long>();

            foreach (long id in pathElementIDs)
            {
                if (linkSuccessorIds.TryGetValue(id, out List<long> nodeIDs) == false)
                    continue;

                foreach (long nodeID in nodeIDs)
                {
                    // Ordered by node-specific link/connector indexes and deduplicated here.
                    if (visitedNodeIDs.Add(nodeID))
                    {
                        nodeIdsInOrder.Add(nodeID);
                    }
                }
            }

            return nodeIdsInOrder;
        }

        public int GetVehicleTypeIDfromName(String vTypeName)
        {
            foreach (VISSIMVehicleType vType in VehicleTypes)
            {
                if (string.Equals(vType.Name, vTypeName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return vType.ID;
                }
            }
            return -1;
        }
        /// <summary>
        /// create a tuple of DecisionID, RouteID, and RouteType from routeCoordString that appended at the end of decision_route pair
        /// </summary>
        /// <param name="decisionID_routeID_Type"></param>
        /// <returns></returns>
        public Tuple<long, long, string> CreateRouteTuple(string decisionID_routeID_Type)
        {
            List<string> routeStringComponents = decisionID_routeID_Type.Trim().Split(new string[] { "_+" }, StringSplitOptions.RemoveEmptyEntries).ToList();

            string routeType = "s";

            long decisionID;
            if (routeStringComponents[0].StartsWith("p"))
            {
                decisionID = Convert.ToInt64(routeStringComponents[0].Substring(1));
                routeType = "p";
            }
            else
            {
                decisionID = Convert.ToInt64(routeStringComponents[0]);
            }

            long routeID = 0;
            int select = routeStringComponents[1].IndexOf("#");
            if (select < 0)
                routeID = Convert.ToInt64(routeStringComponents[1]);
            else
                routeID = Convert.ToInt64(routeStringComponents[1].Substring(0, select));

            if (routeStringComponents.Count == 3)
            {
                if (routeStringComponents[2] == "p")
                    routeType = "p";
                else if (routeStringComponents[2] == "d")
                    routeType = "d";
            }

            return Tuple.Create<long, long, string>(decisionID, routeID, routeType);
        }
        /// <summary>
        /// Get a VISSIM Route by the string representation used to highlight
        /// </summary>
        /// <param name="highlightRoute"></param>
        /// <returns></returns>
        public Route GetVISSIMRouteFromHighlightString(string highlightRoute)
        {
            var routeInfo = CreateRouteTuple(highlightRoute);
            long RouteDecisionID = routeInfo.Item1;
            long RouteID = routeInfo.Item2;
            string RouteType = routeInfo.Item3;

            return GetVISSIMRouteby_DecisionID_RouteID(RouteDecisionID, RouteID, RouteType);
        }
        public Route GetVISSIMRouteby_DecisionID_RouteID(long decisionID, long routeID, string type = "s")
        {
            Decision decision = null;
            if (type == "s")
            {
                decision = StaticRoutingDecisions.ContainsKey(decisionID) ? StaticRoutingDecisions[decisionID] : null;
            }
            else if (type == "p")
            {
                decision = PartialRoutingDecisions.ContainsKey(decisionID) ? PartialRoutingDecisions[decisionID] : null;
            }
            else if (type == "d")
            {
                decision = ParkingRoutingDecisions.ContainsKey(decisionID) ? ParkingRoutingDecisions[decisionID] : null;
            }

            return decision != null ? (decision.Routes.ContainsKey(routeID) ? decision.Routes[routeID] : null) : null;
        }

        /// <summary>
        /// Get the route name
        /// </summary>
        /// <param name="decisionID"></param>
        /// <param name="routeID"></param>
        /// <returns></returns>
        public string GetRouteName(long decisionID, long routeID, bool isPartialDecision = false)
        {
            try
            {
                Decision decision = null;
                if (isPartialDecision)
                    decision = PartialRoutingDecisions.FirstOrDefault(e => e.Value.ID == decisionID).Value;
                else
                    decision = StaticRoutingDecisions.FirstOrDefault(e => e.Value.ID == decisionID).Value;
                return decision.Routes.FirstOrDefault(e => e.Value.ID == routeID).Value.Name;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }



        /// <summary>
        /// Returns a list of long :)
        /// </summary>
        /// <returns></returns>
        public List<long> GetRoutePath(Route currentRoute)
        {
            List<long> routePathList = new List<long>();

            // adding in component list
            routePathList.Add(currentRoute.StartLinkID);
            for (int jj = 0; (jj < currentRoute.ComponentLinkConnector.Count); jj = (jj + 1))
            {
                long pathElement = currentRoute.ComponentLinkConnector[jj];
                long precPathElement = jj > 0 ? currentRoute.ComponentLinkConnector[jj - 1] : 0;

                // in the static route, there is no way to break ties of multiple connector connecting to the next link
                // when the link's intersect, we have not choice to specift link connect back to the same link and as a result, it create a dupliated full path
                // e.g. 1,2,7,8,4,6,1,6 which is wrong
                if ((!routePathList.Contains(pathElement) || (IsConnector(precPathElement) && Connectors[precPathElement].GetLinkId() == Connectors[precPathElement].GetSourceId())))
                    routePathList.Add(pathElement);
            }

            if (currentRoute.RoutingType == CorridorEditor.DecisionKind.Parking)
            {
                if (ParkingLots.ContainsKey(currentRoute.EndParkingLot))
                {
                    var lotLinkID = ParkingLots[currentRoute.EndParkingLot].LinkID;
                    if (!routePathList.Contains(lotLinkID))
                    {
                        routePathList.Add(lotLinkID);
                    }
                }
            }
            else
            {
                if (!routePathList.Contains(currentRoute.EndLinkID))
                    routePathList.Add(currentRoute.EndLinkID);
            }
            return routePathList;
        }

        public bool TryGetStaticRouteEndDistance(long startLinkID, double startDistance, IList<long> components, long endLinkID, double preferredDistance, out double endDistance)
        {
            endDistance = 0;

            if (LinkConnectorsDict.TryGetValue(endLinkID, out LinkConnectorInfo endLC) == false)
                return false;

            double endLength = endLC.Length;

            // Compute the route end distance
            double startElementEndDistance = 0;
            int select = components == null ? -1 : components.Count - 1;
            if (select >= 0 && components[select] == endLinkID)
                select--;

            if (select >= 0 && IsConnector(components[select]) && IsLink(endLinkID))
            {
                Connector2 startConnector = Connectors[components[select]];
                if (startConnector.GetSourceId() != endLinkID)
                    return false;
                startElementEndDistance = startConnector.GetSpeed();
            }
            else
            {
                if (select < 0 && startLinkID == endLinkID)
                {
                    startElementEndDistance = startDistance;
                }
                else if (IsLink(endLinkID))
                {
                    return false;
                }
            }

            if (double.IsNaN(endLength) || double.IsInfinity(endLength) ||
                double.IsNaN(startElementEndDistance) || double.IsInfinity(startElementEndDistance) ||
                startElementEndDistance < 0 || endLength <= startElementEndDistance)
                return false;

            double minimumEndDistance = startElementEndDistance + 0.1;
            if (minimumEndDistance > endLength)
                minimumEndDistance = startElementEndDistance + (endLength - startElementEndDistance) / 2d;

            if (minimumEndDistance <= startElementEndDistance)
                minimumEndDistance = endLength;

            double requestedDistance = double.IsNaN(preferredDistance) || double.IsInfinity(preferredDistance)
                ? minimumEndDistance
                : Math.Max(0, Math.Min(endLength, preferredDistance));

            endDistance = Math.Max(requestedDistance, minimumEndDistance);
            return true;
        }

        internal bool TryRebuildPathRoute(Route currentRoute, string[] rebuilt, string[] fullLegacy, VHelperFile VFile, out LinkEndState pending)
        {
            pending = null;
            if (currentRoute == null || VFile == null)
                return false;

            if (currentRoute.TrySpliceComponents(rebuilt, fullLegacy, out List<long> resolvedComponents, out long derivedEnd) == false ||
                (derivedEnd != currentRoute.EndLinkID && (!IsLink(derivedEnd) || !LinkConnectorsDict.ContainsKey(currentRoute.EndLinkID))))
            {
                return false;
            }

            long physicalEnd = derivedEnd;
            if (currentRoute.RoutingType == CorridorEditor.DecisionKind.Parking)
            {
                if (!ParkingLots.TryGetValue(currentRoute.EndParkingLot, out VISSIMParkingLot endLot))
                    return false;

                physicalEnd = endLot.LinkID;
            }

            string[] physicalIds = new string[] { currentRoute.StartLinkID.ToString() }.Concat(resolvedComponents.Select(e => e.ToString())).Concat(new string[] { physicalEnd.ToString() }).ToArray();
            if (PathUtilities.ValidatePathLinks(this, physicalIds).Item1 == false)
                return false;

            double routeEndDistance = currentRoute.EndDistance;
            if (derivedEnd != currentRoute.EndLinkID)
            {
                double endLength = LinkConnectorsDict[derivedEnd].Length;
                if (endLength <= 0)
                    return false;

                int routeEndDistanceSetting;
                double configuredEndDistance = VFile.RoutingGenerationSettings.TryGetRouteEndDistance(derivedEnd, out routeEndDistanceSetting)
                    ? routeEndDistanceSetting
                    : VFile.RoutingEndDistance;
                double adjustedEnd = configuredEndDistance >= 0 ? Math.Min(configuredEndDistance, endLength - 0.1) : Math.Max(0.1, endLength + configuredEndDistance);
                routeEndDistance = Math.Max(0d, Math.Min(endLength, adjustedEnd));
            }

            bool reachedDestination = false;
            if (currentRoute.RoutingType == CorridorEditor.DecisionKind.Static)
            {
                if (TryGetStaticRouteEndDistance(currentRoute.StartLinkID, currentRoute.StartDistance, resolvedComponents, derivedEnd, routeEndDistance, out double derivedEndDistance) == false)
                    return false;

                reachedDestination = derivedEndDistance > routeEndDistance;
                routeEndDistance = derivedEndDistance;
            }
            else
            {
                double startElementEndDistance = 0;
                if (resolvedComponents.Count > 0 && IsConnector(resolvedComponents[resolvedComponents.Count - 1]))
                {
                    startElementEndDistance = Connectors[resolvedComponents[resolvedComponents.Count - 1]].GetSpeed();
                }
                else if (resolvedComponents.Count == 0 && physicalEnd == currentRoute.StartLinkID)
                {
                    startElementEndDistance = currentRoute.StartDistance;
                }

                double endLength = LinkConnectorsDict[physicalEnd].Length;
                if (double.IsNaN(startElementEndDistance) || double.IsInfinity(startElementEndDistance) ||
                    double.IsNaN(endLength) || double.IsInfinity(endLength) ||
                    double.IsNaN(routeEndDistance) || double.IsInfinity(routeEndDistance) ||
                    startElementEndDistance < 0 || endLength <= startElementEndDistance || routeEndDistance <= startElementEndDistance)
                {
                    return false;
                }
            }

            LinkEndState state = new LinkEndState();
            state.StoredValue(currentRoute);
            state.StoredValue(resolvedComponents);
            state.EndLinkID = derivedEnd;
            state.StoredValue(routeEndDistance);
            state.StoredValue(reachedDestination);
            pending = state;
            return true;
        }

        internal void ApplyPathRouteRebuild(LinkEndState pending)
        {
            Route route = pending.StoredValue();
            if (route.RoutingType == CorridorEditor.DecisionKind.Static && (pending.EndLinkID != route.EndLinkID || pending.GetEndDistance() != route.EndDistance))
            {
                RouteEndMarker oldMarker = GetRouteEndMarkerbyDecisionRoute(route.EndLinkID, route.RouteDecisionID, route.ID, CorridorEditor.DecisionKind.Static);
                bool createMarker = oldMarker == null;
                if (oldMarker != null && pending.EndLinkID != route.EndLinkID)
                    LinkConnectorsDict[route.EndLinkID].GetRouteEndMarkers().Remove(oldMarker);

                if (createMarker)
                    oldMarker = new RouteEndMarker() { RouteDecisionID = route.RouteDecisionID, RouteID = route.ID, RoutingType = route.RoutingType };

                oldMarker.LinkID = pending.EndLinkID;
                oldMarker.Distance = pending.GetEndDistance();
                if (createMarker || pending.EndLinkID != route.EndLinkID)
                    LinkConnectorsDict[pending.EndLinkID].GetRouteEndMarkers().Add(oldMarker);
            }

            route.ComponentLinkConnector = pending.GetConnectorIds();
            route.EndLinkID = pending.EndLinkID;
            route.EndDistance = pending.GetEndDistance();
            route.FullComponentList = new List<string>();
        }

        public long GetNextObstacleID(long startID = 1)
        {
            var nextID = startID;
            while (Obstacles.ContainsKey(nextID))
                nextID++;
            return nextID;
        }

        public long GetNextLinkConnectorID(long startID = 1)
        {
            var nextID = startID;
            while (Links.ContainsKey(nextID) || Connectors.ContainsKey(nextID))
                nextID++;
            return nextID;
        }


        /// <summary>
        /// get link or connector by ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public LinkConnectorInfo GetLinkConnector(long id)
        {
            if (Links.ContainsKey(id))
                return Links[id];
            if (Connectors.ContainsKey(id))
                return Connectors[id];
            return null;
        }

        /// <summary>
        /// get any point that overlaps with link or connector
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public LinkConnectorInfo GetLinkConnectorContainPoint(System.Windows.Point pt, string limitToLCIDs = "")
        {
            var lookupLinkConnectorIDs = new List<long>();
            if (!String.IsNullOrEmpty(limitToLCIDs))
            {
                // connectors are checked before links
                var idIndex = limitToLCIDs.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

                List<long> linkSelection = new List<long>();
                List<long> connectorSelection = new List<long>();

                foreach (string idString in idIndex)
                {
                    long idLong = Convert.ToInt64(idString);
                    if (Links.ContainsKey(idLong))
                        linkSelection.Add(idLong);
                    if (Connectors.ContainsKey(idLong))
                        connectorSelection.Add(idLong);
                }
                lookupLinkConnectorIDs.AddRange(connectorSelection);
                lookupLinkConnectorIDs.AddRange(linkSelection);
            }
            else
            {
                lookupLinkConnectorIDs = new List<long>(Connectors.Keys);

                foreach (KeyValuePair<long, Link2> entry in Links)
                    lookupLinkConnectorIDs.Add(entry.Key);
            }

            foreach (var id in lookupLinkConnectorIDs)
            {
                if (LinkConnectorsDict[id].ContainsPoint(pt))
                {
                    return LinkConnectorsDict[id];
                }
            }

            return null;
        }

        /// <summary>
        /// cache nodes: e.g. {1:[1,3,6]} where 1 is the element id, and [1,3,6] are node ids
        /// </summary>
        public void EnsureNodePathElementEntryIndexBuilt()
        {
            if (pathElementIndexBuilt)
                return;

            EnsureSpatialIndexBuilt();

            linkSuccessorIds = new Dictionary<long, List<long>>();

            foreach (var nodeEntry in Nodes.Values)
            {
                IEnumerable<LinkConnectorInfo> elementsNearNode = RTree.Search(new Envelope(nodeEntry.ComputeBounds().MinX, nodeEntry.ComputeBounds().MinY, nodeEntry.ComputeBounds().MaxX, nodeEntry.ComputeBounds().MaxY));
                nodeEntry.CacheMinDistances(elementsNearNode);

                // for each link connector touching this node
                foreach (long lcID in nodeEntry.LinkCosts.Keys)
                {
                    if (linkSuccessorIds.TryGetValue(lcID, out List<long> nodeIDs) == false)
                    {
                        // if the list was non-existent, create a new one, and put it into the cache so it can be referenced later
                        nodeIDs = new List<long>();
                        linkSuccessorIds.Add(lcID, nodeIDs);
                    }
                    //and if it did exist, add this node ID to the lc's entry
                    nodeIDs.Add(nodeEntry.NodeId);
                }
            }

            foreach (var item in linkSuccessorIds)
            {
                item.Value.Sort(delegate (long nodeIdA, long nodeIdB)
                {
                    var NodeA = Nodes[nodeIdA];
                    var NodeB = Nodes[nodeIdB];
                    var LCA = GetLinkConnector(item.Key);

                    double distA;
                    double distB;
                    double distA2;
                    double distB2;


                    NodeA.LinkCosts.TryGetValue(LCA.ID, out var a1);
                    NodeB.LinkCosts.TryGetValue(LCA.ID, out var b1);

                    distA = a1.Entry;
                    distB = b1.Entry;

                    distA2 = double.MaxValue;
                    distB2 = double.MaxValue;

                    // If this is a connector, there will also be some others to check
                    if (a1.Exit != -1)
                        distA2 = a1.Exit;
                    if (b1.Exit != -1)
                        distB2 = b1.Exit;

                    if (distA == distB)
                    {
                        if (distA2.CompareTo(distB2) == 0)
                            return 0;
                        else
                        {
                            return distA2.CompareTo(distB2);
                        }
                    }
                    else
                        return distA.CompareTo(distB);
                });
            }

            pathElementIndexBuilt = true;
        }

        /// <summary>
        /// Get outbound connectors alongside a link at a particular offset
        /// </summary>
        /// <param name="link"></param>
        /// <param name="distance"></param>
        /// <returns></returns>
        public List<Connector2> Get_OutConnectors_onLink_AfterDistance(Link2 link, Double distance, bool skipInternalConnector = false)
        {
            List<Connector2> connectors = new List<Connector2>();
            foreach (long toID in link.GetOutLaneConnectorIDs())
            {
                if (IsConnector(toID) && Connectors[toID].GetPosition() >= distance)
                {
                    if (skipInternalConnector && Connectors[toID].GetSourceId() == link.ID)
                    {
                        continue;
                    }
                    connectors.Add(Connectors[toID]);
                }
            }

            connectors.Sort(delegate (Connector2 C1, Connector2 C2)
            {
                return C1.GetPosition().CompareTo(C2.GetPosition());
            });
            return connectors;
        }

        public List<Connector2> Get_OutConnectors_onLink_AfterDistance_Greenmarker(Link2 link, string decisionID, string routeID, double distance)
        {
            List<Connector2> connectors = new List<Connector2>();
            Route currentRoute = GetVISSIMRouteby_DecisionID_RouteID_EndLinkID(Convert.ToInt64(decisionID), Convert.ToInt64(routeID), Convert.ToInt64(link.ID));
            foreach (long toID in link.GetOutLaneConnectorIDs())
            {
                // get connectors after distance that also lie beyond the route end, if there is a route
                if (IsConnector(toID) && Connectors[toID].GetPosition() >= distance)
                {
                    if (currentRoute == null || Connectors[toID].GetPosition() >= currentRoute.EndDistance)
                    {
                        connectors.Add(Connectors[toID]);
                    }
                }
            }


            connectors.Sort(delegate (Connector2 C1, Connector2 C2)
            {
                return C1.GetPosition().CompareTo(C2.GetPosition());
            });
            return connectors;
        }



        // Get outbound connectors alongside a link between two distances
        public List<Connector2> Get_OutConnectors_onLink_BetweenDistance(Link2 link, Double distance1, Double distance2)
        {
            List<Connector2> connectors = new List<Connector2>();
            foreach (long toID in link.GetOutLaneConnectorIDs())
            {
                if (IsConnector(toID) && Connectors[toID].GetPosition() >= distance1 && Connectors[toID].GetPosition() < distance2)

                {
                    connectors.Add(Connectors[toID]);
                }
            }
            return connectors;
        }

        public List<Connector2> Get_OutConnectors_onLinkLane_BetweenDistance(Link2 link, Double distance1, Double distance2, int laneID)
        {
            List<Connector2> connectors = new List<Connector2>();
            foreach (long toID in link.GetOutLaneConnectorIDs())
            {
                if (IsConnector(toID) && Connectors[toID].GetPosition() >= distance1 && Connectors[toID].GetPosition() < distance2 &&
                    Connectors[toID].GetFromLinkLanes().Contains(laneID))
                {
                    connectors.Add(Connectors[toID]);
                }
            }
            return connectors;
        }


        public List<Connector2> Get_InConnectors_onLink_BeforeDistance_Exclusive(Link2 link, double exitDistance, double threshold, bool descending = true)
        {
            List<Connector2> connectors = new List<Connector2>();
            foreach (long toID in link.GetInLaneConnectorIDs())
            {
                if (IsConnector(toID) && Connectors[toID].GetSpeed() < exitDistance && exitDistance - Connectors[toID].GetSpeed() < threshold)
                {
                    connectors.Add(Connectors[toID]);
                }
            }
            if (descending)
                return connectors.OrderByDescending(e => e.Length).ToList();
            else
                return connectors.OrderBy(e => e.Length).ToList();
        }

        public List<Connector2> Get_InConnectors_onLink_BeforeDistance_SortbyNumLanes(Link2 link, double distance)
        {
            List<Connector2> connectors = new List<Connector2>();
            foreach (long toID in link.GetInLaneConnectorIDs())
            {
                if (IsConnector(toID) && Connectors[toID].GetSpeed() <= distance)
                {
                    connectors.Add(Connectors[toID]);
                }
            }
            return connectors.OrderByDescending(e => e.GetFromLinkLanes().Count).ToList();
        }
        // Get inbound connectors alongside a link before a particular distance
        public List<Connector2> Get_InConnectors_onLink_BeforeDistance(Link2 link, double distance)
        {
            List<Connector2> connectors = new List<Connector2>();
            foreach (long toID in link.GetInLaneConnectorIDs())
            {
                if (IsConnector(toID) && Connectors[toID].GetSpeed() <= distance)
                {
                    connectors.Add(Connectors[toID]);
                }
            }
            return connectors;
        }



        // Collects tuples of link or connector id and lane change marker distance into results,
        // following inbound connectors upstream until the range is covered.
        public void GetConnectorUpstreamLaneChangeDistance(List<Tuple<long, double>> results, Connector2 connector, double range)
        {
            double connectorDistance = connector.GetPosition();
            Link2 fromLink = Links[connector.GetLinkId()];

            if (connectorDistance >= range || VehicleInputs.Any(e => e.Value.LinkConnectorID.Equals(fromLink.ID)) || Get_InConnectors_onLink_BeforeDistance(fromLink, 15).Count == 0)
                results.Add(Tuple.Create(connector.GetLinkId(), Math.Max(connectorDistance - range, 0)));

            List<Connector2> fromConnectors = Get_InConnectors_onLink_BeforeDistance_Exclusive(fromLink, connectorDistance, range, true);
            foreach (Connector2 c2 in fromConnectors)
            {
                double spanLength = connectorDistance - c2.GetSpeed();
                if (c2.Length >= range - spanLength)
                    results.Add(Tuple.Create(c2.ID, c2.Length - (range - spanLength)));
                else
                    GetConnectorUpstreamLaneChangeDistance(results, c2, range - spanLength - c2.Length);

            }
        }




        /// <summary>
        /// this will cache each nodes boundary points
        /// </summary>
        public void EnsureNodeBoundaryPointsBuilt()
        {
            if (boundaryPointsBuilt)
                return;

            EnsureSpatialIndexBuilt();

            List<System.Windows.Point> q;
            foreach (var node in Nodes.Values)
            {
                node.GetPointsByLink().Clear();
                if (node.GetPoints().Count < 3)
                {
                    continue;
                }
                IReadOnlyList<LinkConnectorInfo> pathElements = RTree.Search(new Envelope(node.ComputeBounds().MinX, node.ComputeBounds().MinY, node.ComputeBounds().MaxX, node.ComputeBounds().MaxY));
                foreach (var pathElement in pathElements)
                {
                    q = node.GetLinkPoints(pathElement);
                    if (q.Count > 0)
                    {
                        if (!node.GetPointsByLink().ContainsKey(pathElement.ID))
                        {
                            node.GetPointsByLink().Add(pathElement.ID, q);
                        }
                        else
                        {
                            node.GetPointsByLink()[pathElement.ID].AddRange(q);
                        }
                    }
                }
            }
            boundaryPointsBuilt = true;
        }


        public LocatedDistance GetNodeBoundaryNavigationVertex(long pathElementID, List<System.Windows.Point> points, bool useUpstreamBoundary = true)
        {
            if (IsConnector(pathElementID))
            {
                Connector2 connector = Connectors[pathElementID];
                if (connectorEntries.TryGetValue(pathElementID, out List<LinkPosition> positions) == false || positions.Count == 0)
                    return null;

                double nearest = useUpstreamBoundary ? points.Min(p => connector.GetDistanceAlong(p)) : points.Max(p => connector.GetDistanceAlong(p));
                return positions.OrderBy(p => Math.Abs(p.Distance - nearest)).First().GetNode();
            }
            else if (IsLink(pathElementID))
            {
                Link2 link = Links[pathElementID];
                double nearest = 0;
                if (useUpstreamBoundary)
                    nearest = points.Min(p => link.GetDistanceAlong(p));
                else
                    nearest = points.Max(p => link.GetDistanceAlong(p));

                return link.GetNavigationVertex(nearest, useUpstreamBoundary);
            }
            else
            {
                return null;
            }
        }

        internal IEnumerable<QuickGraph.TaggedEdge<LocatedDistance, SpanSection>> GetNavigationEdges()
        {
            EnsureNavigationGraphBuilt();
            return navigationGraph.Edges;
        }
    }
}
