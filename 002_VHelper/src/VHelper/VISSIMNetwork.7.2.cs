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
