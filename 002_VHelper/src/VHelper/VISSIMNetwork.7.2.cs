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
            #region Setup Parent/Child RoutingDecisions 
                #region Perform the cleanup on regular routes where partial sub routes are boundary partials.
                #endregion
                #region Perform the cleanup on partial routes where partial sub routes are boundary partials.
                #endregion
            #endregion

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
        #endregion
        #region Compute Eval Newtwork for Startup

        #endregion
    }
}
