using QuickGraph;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace VHelper
{
    public partial class VISSIMNetwork
    {
        /// <summary>
        /// From originElementID to each destination in the list, find the components and cost for getting there.
        /// To be assigned to routes.
        /// </summary>
        /// <param name="originElementID"></param>
        /// <param name="preferredTypeIDs"></param>
        /// <param name="discouragedTypeIDs"></param>
        /// <param name="destinationElementIDs"></param>
        /// <param name="vehicleClass"></param>
        /// <returns></returns>
        public Dictionary<long, LanePath> FindRouteComponentsToDestinations(
            long originElementID,
            List<int> preferredTypeIDs,
            List<int> discouragedTypeIDs,
            List<long> destinationElementIDs,
            string vehicleClass)
        {
            var d = new Dictionary<long, LanePath>();

            if (destinationElementIDs == null)
                return d;

            if (!LinkConnectorsDict.ContainsKey(originElementID))
            {
                // The origin of this partial route may be an vehicle input, and the routing may be that it is marked as a dead end,
                // hence null. We still need to define the component lists.
                foreach (long destElemID in destinationElementIDs.Distinct())
                {
                    d.Add(destElemID, LanePath.CreateLabeled($"Null path through SimpleRouteDecision from: {originElementID}"));
                }
                return d;
            }

            //  This function returns links and connectors preferrentially based on their types... 
            TryFunc<LocatedDistance, IEnumerable<TaggedEdge<LocatedDistance, SpanSection>>> tryGetPath =
                FindShortestPathBetweenElements_SetState(
                originElementID,
                preferredTypeIDs,
                discouragedTypeIDs,
                true,
                vehicleClass);

            //  ...and this function converts connectors and links into elements only with preferred types that can be incorporated into a path cost.
            Func<TaggedEdge<LocatedDistance, SpanSection>, double> GetWeightForEdge = CreateEdgeCostFunction(preferredTypeIDs, discouragedTypeIDs);

            //  Route components are elements that can hold up traffic to the destinations, e.g. links, connecters, priority rules, ... but not signals or reduced speed areas.
            //  The list, in order, is from the beginning of the path: origin to destinaion.
            foreach (long destinationElementID in destinationElementIDs)
            {
                LanePath routeComponentsToDestination;
                if (LinkConnectorsDict.ContainsKey(destinationElementID))
                {
                    if (ProjectSettings.RoutingGenerationSettings.TryGetRequiredThroughLink(originElementID, destinationElementID, out var requiredThroughLinkID))
                    {
                        // We do have a partial route segment.
                        routeComponentsToDestination = FindPathBetweenLinks(originElementID, preferredTypeIDs, discouragedTypeIDs, destinationElementID, requiredThroughLinkID, vehicleClass);
                    }
                    else
                    {
                        LocatedDistance destinationVertex = GetElementVertex(destinationElementID);
                        var shortestPath = BuildPathResultFromEdges(tryGetPath, destinationVertex, GetWeightForEdge, $"On step from {originElementID} to {destinationElementID}");
                        if (shortestPath.IsComplete())
                        {
                            RemoveEndpointsFromPath(shortestPath, originElementID, destinationElementID);
                        }
                        routeComponentsToDestination = shortestPath;
                    }
                }
                else
                {
                    // happens when connectors are being removed in SimpleRouteDecision, keep that check.
                    routeComponentsToDestination = LanePath.CreateLabeled($"Null path through SimpleRouteDecision from: {destinationElementID}");
                }

                if (!d.ContainsKey(destinationElementID))
                {
                    d.Add(destinationElementID, routeComponentsToDestination);
                }
                else
                {
                    DiagnosticReporter.EventCenterMessageBox(this, $"There is a duplicate destination element in SimpleDecisionBuilder {destinationElementID}", LanguageManager.GetString("QCMsgShortestPath"), string.Empty);

                    continue;
                }
            }

            return d;
        }

        /// <summary>
        /// Builds node boundary points and the link and connector boundary points once, until the navigation graph is invalidated.
        /// </summary>
        public void EnsureNavigationVertices()
        {
            if (graphDirty)
                return;

            if (Links == null || Connectors == null)
                return;

            EnsureNodeBoundaryPointsBuilt();
            UpdateBoundaryPoints();
            graphDirty = true;
        }

        /// <summary>
        /// Rebuilds the boundary points of links and connectors, including those of the node evaluation boundaries.
        /// </summary>
        private void UpdateBoundaryPoints()
        {
            double pos;

            #region Update boundary points for links and connectors.

            foreach (var kvLink in Links)
            {
                kvLink.Value.NetworkBoundaryPoints.Clear();
                kvLink.Value.NetworkBoundaryPoints.Add(0, new LocatedDistance(0, kvLink.Value.GetLocationCoordinates(0)));
                kvLink.Value.NetworkBoundaryPoints.Add(kvLink.Value.Length, new LocatedDistance(kvLink.Value.Length, kvLink.Value.GetLocationCoordinates(kvLink.Value.Length)));
            }

            foreach (var kvConnector in Connectors)
            {
                pos = 0.0;
                pos = kvConnector.Value.GetPosition();
                if (!Links[kvConnector.Value.GetLinkId()].NetworkBoundaryPoints.ContainsKey(pos))
                {
                    Links[kvConnector.Value.GetLinkId()].NetworkBoundaryPoints.Add(pos, new LocatedDistance(pos, Links[kvConnector.Value.GetLinkId()].GetLocationCoordinates(pos)));
                }

                pos = kvConnector.Value.GetSpeed();
                if (!Links[kvConnector.Value.GetSourceId()].NetworkBoundaryPoints.ContainsKey(pos))
                {
                    Links[kvConnector.Value.GetSourceId()].NetworkBoundaryPoints.Add(pos, new LocatedDistance(pos, Links[kvConnector.Value.GetSourceId()].GetLocationCoordinates(pos)));
                }
            }

            #endregion

            #region Build connector boundary points from the boundary points of the links they connect.
            connectorEntries = new Dictionary<long, List<LinkPosition>>();
            foreach (var connector in Connectors.Values)
            {
                var fromLink = Links[connector.GetLinkId()];
                var toLink = Links[connector.GetSourceId()];
                var ConnectorBoundaryPoints = new List<LinkPosition>();
                var startEntry = new LinkPosition { Distance = 0 };
                startEntry.SetNode(fromLink.NetworkBoundaryPoints[connector.GetPosition()]);
                ConnectorBoundaryPoints.Add(startEntry);
                var endEntry = new LinkPosition { Distance = connector.Length };
                endEntry.SetNode(toLink.NetworkBoundaryPoints[connector.GetSpeed()]);
                ConnectorBoundaryPoints.Add(endEntry);
                connectorEntries.Add(connector.ID, ConnectorBoundaryPoints);
            }
            #endregion

            #region Parse node eval boundaries and add boundary points for each
            foreach (var kvNode in Nodes.Values)
            {
                foreach (var kvEvalBoundary in kvNode.GetPointsByLink())
                {
                    if (Links.TryGetValue(kvEvalBoundary.Key, out Link3 L))
                    {
                        foreach (var pt in kvEvalBoundary.Value)
                        {
                            double dist = Math.Max(0, Math.Min(L.Length, L.GetLocationPosition(pt)));
                            if (!L.NetworkBoundaryPoints.ContainsKey(dist))
                            {
                                L.NetworkBoundaryPoints.Add(dist, new LocatedDistance(dist, L.GetLocationCoordinates(dist)));
                            }
                        }
                    }
                    else
                    {
                        if (!Connectors.TryGetValue(kvEvalBoundary.Key, out RoadSegment C) || !connectorEntries.TryGetValue(kvEvalBoundary.Key, out var ConnectorBoundaryPoints))
                            continue;
                        foreach (Point pt in kvEvalBoundary.Value)
                        {
                            double dist = Math.Max(0, Math.Min(C.Length, C.GetLocationPosition(pt)));
                            bool atStart = dist <= 0;
                            bool atEnd = dist >= C.Length;
                            bool alreadyExists = atStart || atEnd || ConnectorBoundaryPoints.Any(p => Math.Abs(p.Distance - dist) < 0.0001);
                            if (!alreadyExists)
                            {
                                var entry = new LinkPosition { Distance = dist };
                                entry.SetNode(new LocatedDistance(dist, C.GetLocationCoordinates(dist)));
                                ConnectorBoundaryPoints.Add(entry);
                            }
                        }
                    }
                }
            }

            // Ensure sorted order of the connector boundary lists.
            foreach (var id in connectorEntries.Keys.ToList())
            {
                connectorEntries[id] = connectorEntries[id].OrderBy(p => p.Distance).ToList();
            }
            #endregion
        }

        /// <summary>
        /// Invalidates navigation graph and connector boundary cache. Call when link/connector data or vertex positions change.
        /// </summary>
        public void InvalidateNavigationGraph()
        {
            navigationGraph = null;
            SetNetworkGraph(null);
            graphDirty = false;
            connectorEntries = new Dictionary<long, List<LinkPosition>>();
        }

        /// <summary>
        /// Invalidates node spatial caches: navigation graph, R-tree, link successors and the per-node boundary points and link costs.
        /// Call when geometry or the node network changes (e.g. after building nodes).
        /// </summary>
        public void InvalidateNodeSpatialCaches()
        {
            InvalidateNavigationGraph();
            RTree = null;
            boundaryPointsBuilt = false;
            pathElementIndexBuilt = false;
            linkSuccessorIds = new Dictionary<long, List<long>>();
            foreach (var node in Nodes.Values)
            {
                node.GetPointsByLink().Clear();
                node.LinkCosts.Clear();
            }
        }

        private double GetConnectorDistanceWeight(RoadSegment connector)
        {
            double weight = GetConnectorDistanceWeight(connector, connector.Length);
            return weight;
        }

        /// <summary>
        /// A connector weighs its length, unless it starts and ends on the same link without going back.
        /// Such an internal connector is marked and gets a large weight.
        /// </summary>
        private double GetConnectorDistanceWeight(RoadSegment connector, double length)
        {
            bool isRegularConnector = connector.GetLinkId() != connector.GetSourceId() || connector.GetPosition() > connector.GetSpeed();
            if (isRegularConnector)
            {
                return length;
            }

            connector.SetIsInternal(true);
            return VHelper.Properties.Settings.Default.BuildPathAllowInternalConnectors ? 10.0 * length : 1e9;
        }

        /// <summary>
        /// Invalidates the routing and node spatial caches.
        /// </summary>
        public void InvalidateRoutingAndSpatialCaches()
        {
            InvalidateNodeSpatialCaches();
        }

        /// <summary>
        /// Assigns partial routing decisions as children of the static and partial routes that contain them.
        /// </summary>
        public void SetupPartialRoutes()
        {
            #region Setup Parent/Child RoutingDecisions 

            // Choose if a route and all its components belong to routingdecisionId.
            foreach (var kvStatic in StaticRoutingDecisions)
            {
                if (kvStatic.Value.RoutingType == CorridorEditor.ParkingKind.Static)
                {
                    foreach (var route in kvStatic.Value.Routes.Values)
                    {
                        // Partial in static is incomplete and should not to be considered child.
                        foreach (var kvPartial in PartialRoutingDecisions)
                        {
                            if (kvPartial.Value.Routes.Count > 0)
                            {
                                var childInitial = kvPartial.Value.Routes.Values.FirstOrDefault();

                                // Check if routingdecision in partial is a child of static routing decision.
                                if (childInitial != null && ShareVehicleClass(kvStatic.Value, kvPartial.Value) && kvPartial.Value.IsPartial() && route.IsDominatedByEnds(childInitial))
                                {
                                    // RR702066 - If partial routes contain repeating links, skip them.
                                    bool duplicateComponents = route.FullComponentList.Distinct().Count() != route.FullComponentList.Count();
                                    if (duplicateComponents && route.PartialDecisionIDs.Any()) // Only skip when component will be a problem in VISSIM
                                        continue;

                                    route.PartialDecisionIDs.Add(kvPartial.Key);


                                    // Log message to on lagging of partial route setup.
                                    if (VHelper.Properties.Settings.Default.Logging)
                                        DiagnosticReporter.AppLog.Info($"Assign the DecisionID ({kvStatic.Key}) route ({route.ID}) to the regions' route with decisionID ({kvPartial.Key}) having route ({childInitial.ID}).");                                

                                }
                            }
                        }
                    }
                }
            }

            // Cleanup if route belongs to two or more partial routingdecisions
            // pick closest route in static routing to pick the correct one.
            {

                #region Perform the cleanup on regular routes where partial sub routes are boundary partials.
                foreach (var kvStatic in StaticRoutingDecisions)
                {
                    if (kvStatic.Value.RoutingType == CorridorEditor.ParkingKind.Static)
                    {
                        foreach (var route in kvStatic.Value.Routes.Values)
                        {
                            SortRemoveInvalidChildrenPartialID(route);
                        }
                    }
                }
                #endregion

                #region Perform the cleanup on partial routes where partial sub routes are boundary partials.
                foreach (var kvPartialOuterDecision in PartialRoutingDecisions)
                {
                    foreach (var outerRoute in kvPartialOuterDecision.Value.Routes.Values)
                    {                        
                        foreach (var kvPartialInnerDecision in PartialRoutingDecisions)
                        {
                            if (kvPartialOuterDecision.Key != kvPartialInnerDecision.Key)
                            {
                                var innerInitial = kvPartialInnerDecision.Value.Routes.Values.FirstOrDefault();

                                // Check if routingdecision2 is a child of routingdecision1
                                if (innerInitial != null && ShareVehicleClass(kvPartialOuterDecision.Value, kvPartialInnerDecision.Value) && kvPartialInnerDecision.Value.IsPartial() && outerRoute.IsDominatedByEnds(innerInitial))
                                {                                    
                                    bool innerRouteAlreadyFoundInOuterRoutingDecision = outerRoute.StartLinkID == innerInitial.StartLinkID && NumericExtensions.IsWithin(outerRoute.StartDistance, innerInitial.StartDistance, 0.0001);
                                    if (innerRouteAlreadyFoundInOuterRoutingDecision)
                                        continue;
                                    
                                    // RR702066 - If partial routes contain repeating links, skip them.
                                    bool duplicateComponents = outerRoute.FullComponentList.Distinct().Count() != outerRoute.FullComponentList.Count();
                                    if (duplicateComponents && outerRoute.PartialDecisionIDs.Any()) // Only skip when component will be a problem in VISSIM
                                        continue;

                                    outerRoute.PartialDecisionIDs.Add(kvPartialInnerDecision.Key);
                                }                                
                            }                            
                        }
                        
                    }
                }

                foreach (var kvPartialOuterDecision in PartialRoutingDecisions)
                {
                    foreach (var outerRoute in kvPartialOuterDecision.Value.Routes.Values)
                    {
                        SortRemoveInvalidChildrenPartialID(outerRoute);
                    }
                }

                #endregion
            }
            #endregion
        }

        /// <summary>
        /// Sorts the child partial decisions of a route and removes invalid or overlapping ones.
        /// </summary>
        /// <param name="route"></param>
        public void SortRemoveInvalidChildrenPartialID(RouteSegment route)
        {
            if (route.PartialDecisionIDs.Count > 1)
            {
                if (VHelper.Properties.Settings.Default.Logging)
                    DiagnosticReporter.AppLog.Info($"More than one child route id on route id {route.RouteDecisionID} and route id {route.ID}");

                var short_caches_o1 = PathUtilities.BuildPathLengths(this, route.FullComponentList.ToArray());
                var evalSegmentLengths_o1 = short_caches_o1.Item3;

                Dictionary<long, double> linkDistInitLink = PathUtilities.GetLinkDistInitLink(this, route.FullComponentList);

                List<Tuple<double, double, long, RoutingDecision>> justifiedRoutesPos = new List<Tuple<double, double, long, RoutingDecision>>();

                foreach (long childRouteId in route.PartialDecisionIDs)
                {
                    var outerRoutingDecisionPartial = PartialRoutingDecisions[childRouteId];
                    var outerRoutingDecisionPartialInitialRoute = outerRoutingDecisionPartial.Routes.Values.FirstOrDefault();

                    int assignmentRouteStartLinkIdx = route.FullComponentList.IndexOf(outerRoutingDecisionPartialInitialRoute.StartLinkID.ToString());
                    int assignmentRouteEndLinkIdx = route.FullComponentList.IndexOf(outerRoutingDecisionPartialInitialRoute.EndLinkID.ToString());

                    double startPos = linkDistInitLink[outerRoutingDecisionPartialInitialRoute.StartLinkID] + outerRoutingDecisionPartialInitialRoute.StartDistance - evalSegmentLengths_o1[assignmentRouteStartLinkIdx];
                    double endPos = linkDistInitLink[outerRoutingDecisionPartialInitialRoute.EndLinkID] + outerRoutingDecisionPartialInitialRoute.EndDistance - evalSegmentLengths_o1[assignmentRouteEndLinkIdx];

                    justifiedRoutesPos.Add(Tuple.Create(startPos, endPos, childRouteId, outerRoutingDecisionPartial));

                }

                // Sort for smaller start pos first and if same pick the larger end pos first. (Parent first, then parents child).
                justifiedRoutesPos.Sort(delegate (Tuple<double, double, long, RoutingDecision> lhs, Tuple<double, double, long, RoutingDecision> rhs)
                {
                    int result;
                    if (lhs.Item1 != rhs.Item1)
                    {
                        result = lhs.Item1.CompareTo(rhs.Item1);
                    }
                    else
                    {
                        result = rhs.Item2.CompareTo(lhs.Item2);
                    }

                    return result;
                });


                List<bool> IDsToRemove = new List<bool>(justifiedRoutesPos.Count);

                foreach (var ii in justifiedRoutesPos)
                {
                    IDsToRemove.Add(true);
                }

                // Sets up the tagging of invalid parent child combinations IDsToRemove = False.
                for (int i = 1; i < justifiedRoutesPos.Count; i++)
                {
                    for (int j = i - 1; j >= 0; j--)
                    {
                        if (IDsToRemove[j] && NumericExtensions.IsWithin(justifiedRoutesPos[i].Item1, justifiedRoutesPos[j].Item1, 0.0001) && ShareVehicleClass(justifiedRoutesPos[i].Item4, justifiedRoutesPos[j].Item4))
                        {
                            long decisionIDi = justifiedRoutesPos[i].Item3;
                            long decisionIDj = justifiedRoutesPos[j].Item3;
                            var childRoutingDecsion = justifiedRoutesPos[i].Item4;
                            DiagnosticReporter.EventCenterMessageBox(this, string.Format(LanguageManager.GetString("QCMsgInvalidChid"), childRoutingDecsion.RoutingType, decisionIDi, decisionIDj), LanguageManager.GetString("QCMsgInvalidChid2") + $" {childRoutingDecsion.StartLinkID}", decisionIDi.ToString() + LanguageManager.GetString("Msg"));

                            IDsToRemove[i] = false;
                        }
                        else if (IDsToRemove[j] && (justifiedRoutesPos[i].Item1 < justifiedRoutesPos[j].Item2))
                        {
                            IDsToRemove[i] = false;
                        }
                    }
                }

                // Recreate the child decision list
                route.PartialDecisionIDs.Clear();
                for (int idx = 0; idx < justifiedRoutesPos.Count; idx++)
                {
                    if (IDsToRemove[idx])
                        route.PartialDecisionIDs.Add(justifiedRoutesPos[idx].Item3);
                }

            }
            
        }

        /// <summary>
        /// Get the elements between two elements on the shortest path, or null when they are directly adjacent.
        /// </summary>
        /// <param name="fromElementID"></param>
        /// <param name="toElementID"></param>
        /// <returns></returns>
        internal List<long> GetNodesOnNetworkGraphShortestPath(long fromElementID, long toElementID)
        {
            // Use FindShortestPathBetweenElements (same weight function) so we get the route that checks are based on.
            if (PathUtilities.AreLinkConnectorAdjacent(this, fromElementID, toElementID))
                return null;

            List<long> path = FindShortestPathBetweenElements(fromElementID, null, null, toElementID, true, string.Empty, null).Path;
            if (path.Count > 0 && path[0] == fromElementID)
                path.RemoveAt(0);
            if (path.Count > 0 && path[path.Count - 1] == toElementID)
                path.RemoveAt(path.Count - 1);
            return path;
        }


        /// <summary>
        /// Iterate through the path elements and set the eval boundary positions of the nodes.
        /// </summary>
        /// <param name="shortestPathList"></param>
        /// <param name="boundaryDict"></param>
        /// <param name="nodeEvalStartTime"></param>
        private void AddComputeNodeDecisions(List<long> shortestPathList, List<long> boundaryDict, int nodeEvalStartTime)
        {
            foreach (long decisionID in boundaryDict)
            {
                NodeTurnData node = Nodes[decisionID];
                node.SetBaseDelay(0);
                node.SetCycleLength(0);
            }
            
            var linkDistCumulativeConnectorDistInitLink = PathUtilities.BuildPositionMapFromIds(this, shortestPathList);

            for (int dict_idx = 0; dict_idx < shortestPathList.Count; dict_idx++)
            {
                long assignmentRouteID = shortestPathList[dict_idx];
                var nodeEvalResults = CollectNodeEvalResults(boundaryDict, nodeEvalStartTime);
                foreach (NodeEvalResult evalResult in nodeEvalResults)
                {
                    NodeTurnData nodeVal = Nodes[evalResult.NodeID];

                    if (evalResult.FromLink == assignmentRouteID)
                    {
                        if (IsLink(assignmentRouteID))
                        {
                            RoadSegment toConnector = null;
                            if (dict_idx > 0)
                            {
                                toConnector = Connectors[shortestPathList[dict_idx - 1]];
                            }

                            if (nodeVal.GetBaseDelay() == 0)
                            {
                                nodeVal.SetBaseDelay(evalResult.FromPosition - (toConnector == null ? 0 : toConnector.GetSpeed()) + linkDistCumulativeConnectorDistInitLink[assignmentRouteID]);
                            }
                        }
                        else if (IsConnector(assignmentRouteID))
                        {
                            if (nodeVal.GetBaseDelay() == 0)
                            {
                                nodeVal.SetBaseDelay(evalResult.FromPosition + linkDistCumulativeConnectorDistInitLink[assignmentRouteID]);
                            }
                        }
                    }

                    if (evalResult.ToLink == assignmentRouteID)
                    {
                        if (IsLink(assignmentRouteID))
                        {
                            RoadSegment fromConnector = null;
                            if (dict_idx > 0)
                            {
                                fromConnector = Connectors[shortestPathList[dict_idx - 1]];
                            }

                            if (nodeVal.GetCycleLength() == 0)
                            {
                                nodeVal.SetCycleLength(evalResult.ToPosition - (fromConnector == null ? 0 : fromConnector.GetSpeed()) + linkDistCumulativeConnectorDistInitLink[assignmentRouteID]);
                            }
                        }
                        else if (IsConnector(assignmentRouteID))
                        {
                            if (nodeVal.GetCycleLength() == 0)
                            {
                                nodeVal.SetCycleLength(evalResult.ToPosition + linkDistCumulativeConnectorDistInitLink[assignmentRouteID]);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Build TTM accounting for when a route falls within a node boundary.
        /// </summary>
        /// <param name="strPath"></param>
        public bool BuildTravelTimes_AlongPath(string strPath, VHelperFile projectSettings = null)
        {
            try
            {
                string[] pathStrList = strPath.Trim().Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries); 
                List<long> VISSIMElementID_list = new List<long>();
                foreach (string str in pathStrList)
                {
                    VISSIMElementID_list.Add(Convert.ToInt64(str));
                }

                Dictionary<long, double> LinkDistInitLink = PathUtilities.BuildPositionMapFromIds(this, VISSIMElementID_list);

                Sorted_TTM_alongPath = new SortedList<double, RouteSegment2>();

                // Get the list of user specified TTM IDs that should not be included. they are separated by comma, so we need to split the string and convert to list.
                string excludedTTMs = (projectSettings?.FreewayPathExcludeTT ?? string.Empty).Trim();
                var excludedTTMIDs = new List<string>();
                if (!string.IsNullOrEmpty(excludedTTMs))
                {
                    excludedTTMIDs = excludedTTMs.Split(',').ToList();
                }

                foreach (RouteSegment2 tempTTM in TravelTimeMeasurements.Values)
                {
                    // First check that all the links from the TTM exist in the current path.
                    if (!(VISSIMElementID_list.Contains(tempTTM.StartLinkID) && VISSIMElementID_list.Contains(tempTTM.EndLinkID) && !excludedTTMIDs.Contains(tempTTM.ID.ToString())))
                        continue;
                    

                    // If TTM is on current path, check special case to not set TTM if also on first and last link, based on setting.
                    if (VHelper.Properties.Settings.Default.IgnoreTTMBegintoEnd && tempTTM.StartLinkID == VISSIMElementID_list[0] && tempTTM.EndLinkID == VISSIMElementID_list[VISSIMElementID_list.Count - 1])
                        continue;

                    // Check that the start link position lies past the preceding connector.
                    bool startLinkCheck = IsLink(tempTTM.StartLinkID) && tempTTM.StartLinkID != VISSIMElementID_list[0];
                    if (startLinkCheck)
                    {
                        var idx = VISSIMElementID_list.FindIndex(link => link == tempTTM.StartLinkID);
                        var prevConnID = VISSIMElementID_list[idx-1];
                        if (tempTTM.StartLinkPos < Connectors[prevConnID].GetSpeed())
                            continue;
                    }
                    
                    // Check that the end link position lies before the following connector.
                    bool endLinkCheck = IsLink(tempTTM.EndLinkID) && tempTTM.EndLinkID != VISSIMElementID_list[VISSIMElementID_list.Count - 1];
                    if (endLinkCheck)
                    {
                        var idx = VISSIMElementID_list.FindIndex(link => link == tempTTM.EndLinkID);
                        var nextConnID = VISSIMElementID_list[idx + 1];
                        if (tempTTM.EndLinkPos > Connectors[nextConnID].GetPosition())
                            continue;
                    }
                    
                    //Determine the positions of the TTM measurements along the path.
                    tempTTM.CumulativeStartLinkPos = CalculateCumulativePositionAlongPath(tempTTM, VISSIMElementID_list, LinkDistInitLink, LinkEnd.Start);
                    tempTTM.CumulativeEndLinkPos = CalculateCumulativePositionAlongPath(tempTTM, VISSIMElementID_list, LinkDistInitLink, LinkEnd.End);

                    Sorted_TTM_alongPath.Add(tempTTM.CumulativeStartLinkPos, tempTTM);
                }

                if (Sorted_TTM_alongPath.Count > 0)
                    return true;
            }
            catch (Exception ex)
            {
                if (VHelper.Properties.Settings.Default.Logging)
                    DiagnosticReporter.AppLog.Error(ex, LanguageManager.GetString("QCMsgBuildTTPath"));

                return false;
            }

            return false;
        }
        #region Private Methods
        /// <summary>
        /// Get cumulative position
        /// </summary>
        /// <param name="tempTTM"></param>
        /// <param name="VISSIMElementID_list"></param>
        /// <param name="LinkDistInitLink"></param>
        /// <param name="Position"></param>
        /// <returns></returns>
        private double CalculateCumulativePositionAlongPath(RouteSegment2 tempTTM, List<long> VISSIMElementID_list, Dictionary<long, double> LinkDistInitLink, LinkEnd Position)
        {
            // Calculate the cumulative position along the path based on the TTM's start/end position
            // and the total length of the path so far.
            int index = VISSIMElementID_list.FindIndex(id => id == tempTTM.StartLinkID);
            long testID = tempTTM.StartLinkID;
            double dist1 = LinkDistInitLink[tempTTM.StartLinkID];
            double dist2 = tempTTM.StartLinkPos;
            if (Position == LinkEnd.End)
            {
                index = VISSIMElementID_list.FindIndex(id => id == tempTTM.EndLinkID);
                testID = tempTTM.EndLinkID;
                dist1 = LinkDistInitLink[tempTTM.EndLinkID];
                dist2 = tempTTM.EndLinkPos;
            }

            double result;
            if (index != 0)
            {
                bool isConID = IsConnector(testID);
                if (isConID)
                {
                    result = dist2 + dist1;
                }
                else
                {
                    long prevID = VISSIMElementID_list[index - 1];
                    result = dist2 - Connectors[prevID].GetSpeed() + dist1;
                }
            }
            else
            {
                result = dist2;
            }

            return result;
        }
        #endregion


        #region Route and TravelTimeMeasurement Highlights

        public void ClearALLHighlightedPathDict()
        {
            this.HighlightRouteIDs.Clear();
            this.HighlightTravelTimePathIDs.Clear();
            this.HighlightBusLineIDs.Clear();
            this.HighlightDTAPathIDs.Clear();
        }
        #endregion

        #region Compute Eval Newtwork for Startup

        public Dictionary<long, List<long>> GetLinksAcrossNode(long[,] nodeIDMatrix, int nodeEvalStartTime)
        {
            Dictionary<long, List<long>> linksAcrossNodeDict = new Dictionary<long, List<long>>();           
            int row_index = 0;
            int col_index = 0;

            int rowcount = nodeIDMatrix.GetLength(0);
            int colcount = nodeIDMatrix.GetLength(1);

            for (row_index = 0; row_index < rowcount; row_index++)
            {
                for (col_index = 0; col_index < colcount - 1; col_index++)
                {
                    long nodeID = nodeIDMatrix[row_index, col_index];
                    if (nodeID > 0 && Nodes.ContainsKey(nodeID))
                    {
                        var linksAcrossNode = new List<long>();
                        var node = Nodes[nodeID];
                        foreach (var evalBoundary in node.GetTurnsForNode(nodeEvalStartTime))
                        {
                            if (!linksAcrossNode.Contains(evalBoundary.FromLink))
                            {
                                linksAcrossNode.Add(evalBoundary.FromLink);
                            }
                            if (!linksAcrossNode.Contains(evalBoundary.ToLink))
                            {
                                linksAcrossNode.Add(evalBoundary.ToLink);
                            }
                        }
                        if (!linksAcrossNodeDict.ContainsKey(nodeID))
                        {
                            linksAcrossNodeDict.Add(nodeID, linksAcrossNode);
                        }
                        else
                        {
                            linksAcrossNodeDict[nodeID].AddRange(linksAcrossNode);
                        }
                    }
                }
            }

            return linksAcrossNodeDict;
        }

        public List<long> GetClosedLinksFromSource(Dictionary<long, List<long>> linksAcrossNodeDict, long[,] nodeIDMatrix, long sourceNodeID, long targetNodeID, long startLinkID)
        {
            int row_index = 0;
            int col_index = 0;

            int rowcount = nodeIDMatrix.GetLength(0);
            int colcount = nodeIDMatrix.GetLength(1);

            List<long> foundClosedLinks = new List<long>();
            List<long> LinksToDSOD = new List<long> { startLinkID };

            List<long> dataLinksAcrossNode = new List<long> { sourceNodeID, targetNodeID };
            foreach (long dataNodeID in dataLinksAcrossNode)
            {
                if (linksAcrossNodeDict.ContainsKey(dataNodeID))
                {
                    foreach (var closedlink in linksAcrossNodeDict[dataNodeID])
                    {
                        if (!LinksToDSOD.Contains(closedlink))
                        {
                            LinksToDSOD.Add(closedlink);
                        }
                    }
                }
            }

            for (row_index = 0; row_index < rowcount; row_index++)
            {
                for (col_index = 0; col_index < colcount - 1; col_index++)
                {
                    long nextNodeID = nodeIDMatrix[row_index, col_index];

                    if (!dataLinksAcrossNode.Contains(nextNodeID) && linksAcrossNodeDict.ContainsKey(nextNodeID))
                    {
                        foreach (var closedLink in linksAcrossNodeDict[nextNodeID])
                        {
                            if (!LinksToDSOD.Contains(closedLink))
                            {
                                foundClosedLinks.Add(closedLink);
                            }
                        }
                    }
                }

            }

            return foundClosedLinks;
        }


        public Tuple<List<long>, List<long>> GetPathInfoBetweenNode(long sourceNodeID, long targetNodeID, string direction, Dictionary<long, List<long>> linksAcrossNodeDict, long[,] nodeIDMatrix, int nodeEvalStartTime)
        {
            NodeTurnData sourceNode = Nodes[sourceNodeID];
            NodeTurnData targetNode = Nodes[targetNodeID];
            
            bool sourceNodeHasUpstreamLinks = sourceNode.GetEvalResults().Values.Any(e => Connectors[e.FromLink].Length == 0 || e.FromPosition == (e.FromLinkPosType == ConnectorPosType.From ? Connectors[e.FromLink].GetPosition() : Connectors[e.FromLink].GetSpeed()));
            bool sourceNodeHasDownstreamLinks = sourceNode.GetEvalResults().Values.Any(e => Connectors[e.ToLink].Length == 0 || e.ToPosition == (e.ToLinkPosType == ConnectorPosType.From ? Connectors[e.ToLink].GetPosition() : Connectors[e.ToLink].GetSpeed()));
            bool targetNodeHasUpstreamLinks = targetNode.GetEvalResults().Values.Any(e => Connectors[e.FromLink].Length == 0 || e.FromPosition == (e.FromLinkPosType == ConnectorPosType.From ? Connectors[e.FromLink].GetPosition() : Connectors[e.FromLink].GetSpeed()));
            bool targetNodeHasDownstreamLinks =  targetNode.GetEvalResults().Values.Any(e => Connectors[e.ToLink].Length == 0 || e.ToPosition == (e.ToLinkPosType == ConnectorPosType.From ? Connectors[e.ToLink].GetPosition() : Connectors[e.ToLink].GetSpeed()));

            long startLinkID = 0;
            long endLinkID = 0;
            
            if (sourceNodeHasDownstreamLinks)
            {
                if (sourceNodeHasUpstreamLinks)
                {
                    var evalSeg = sourceNode.GetEvalResults().Values.First(e => Connectors[e.FromLink].Length == 0 || e.FromPosition == (e.FromLinkPosType == ConnectorPosType.From ? Connectors[e.FromLink].GetPosition() : Connectors[e.FromLink].GetSpeed()));

                    startLinkID = evalSeg.FromLink;
                }
                else
                {
                    var evalSeg = sourceNode.GetEvalResults().Values.First(e => Connectors[e.ToLink].Length == 0 || e.ToPosition == (e.ToLinkPosType == ConnectorPosType.From ? Connectors[e.ToLink].GetPosition() : Connectors[e.ToLink].GetSpeed()));

                    startLinkID = evalSeg.ToLink;
                }

                if (targetNodeHasDownstreamLinks)
                {
                    var evalSeg = targetNode.GetEvalResults().Values.First(e => Connectors[e.ToLink].Length == 0 || e.ToPosition == (e.ToLinkPosType == ConnectorPosType.From ? Connectors[e.ToLink].GetPosition() : Connectors[e.ToLink].GetSpeed()));

                    endLinkID = evalSeg.ToLink;
                } else if (targetNodeHasUpstreamLinks)
                {
                    var evalSeg = targetNode.GetEvalResults().Values.First(e => Connectors[e.FromLink].Length == 0 || e.FromPosition == (e.FromLinkPosType == ConnectorPosType.From ? Connectors[e.FromLink].GetPosition() : Connectors[e.FromLink].GetSpeed()));
                    endLinkID = evalSeg.FromLink;
                }


                if (startLinkID <= 0 || endLinkID <= 0)
                {
                    return null;
                }

                List<long> shortestPathList = null;
                List<long> blockedLinkList = null;
                if (startLinkID == endLinkID)
                {
                    shortestPathList = new List<long> { startLinkID };
                }
                else
                {
                    blockedLinkList = GetClosedLinksFromSource(linksAcrossNodeDict, nodeIDMatrix, sourceNodeID, targetNodeID, startLinkID);
                    shortestPathList = FindShortestPathBetweenElements(startLinkID, new List<int>(), new List<int>(), endLinkID, true, string.Empty, new HashSet<long>(blockedLinkList)).Path;
                }
                return Tuple.Create(shortestPathList, blockedLinkList);
            }
            
            else
            {
                return null;
            }
        }

        #endregion
    }
}
