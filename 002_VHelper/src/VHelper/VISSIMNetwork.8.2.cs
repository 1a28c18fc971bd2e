using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using QuickGraph;
using VHelper.Properties;
using Point = System.Windows.Point;

namespace VHelper
{
    public partial class VISSIMNetwork
    {
        /// <summary>
        /// Initialize the start points of current Linkconnector or Link
        /// </summary>
        public List<Point> GetLC_Path_StartPoints(
            bool firstInPath,
            VISSIMLinkConnector current_lc,
            double startDistance,

            ref int polyIndex,
            long previousID = 0)
        {
            Point Start = new Point(0, 0);
            Point StartLeft = new Point(0, 0);


            // The First Linkconnector or link in Path
            if (firstInPath == true)
            {
                // Start Point
                polyIndex = current_lc.GetPolysegmentIndex(startDistance, true);


                {
                    if (Settings.Default.LinkDisplayMode == "Lane")
                    {
                        Start = current_lc.GetPointAtDistance(startDistance);

                    }
                    else
                    {
                        Vector direction = Point.Subtract(current_lc.GetPolyPoint(polyIndex + 1), current_lc.GetPolyPoint(polyIndex));
                        Start = GeometryHelper.ParallelLane(
                            current_lc.GetPointAtDistance(startDistance),
                            direction,
                            current_lc.Width / 2);

                        StartLeft = GeometryHelper.ParallelLaneLeft(
                            current_lc.GetPointAtDistance(startDistance),
                            direction,
                            current_lc.Width / 2);
                    }
                }

            }
            else
            {
                if (current_lc is VISSIMLink)
                {
                    // previousID is a Connector
                    if (IsConnector(previousID))
                    {
                        VISSIMConnector connector = Connectors[previousID];
                        polyIndex = current_lc.GetPolysegmentIndex(connector.GetSpeed(), true);

                        {
                            if (Settings.Default.LinkDisplayMode == "Lane")
                            {
                                Start = current_lc.GetPointAtDistance(connector.GetSpeed());

                            }
                            else
                            {
                                Vector direction = Point.Subtract(current_lc.GetPolyPoint(polyIndex + 1), current_lc.GetPolyPoint(polyIndex));
                                Start = GeometryHelper.ParallelLane(
                                    current_lc.GetPointAtDistance(connector.GetSpeed()),
                                    direction,
                                    current_lc.Width / 2);

                                StartLeft = GeometryHelper.ParallelLaneLeft(
                                    current_lc.GetPointAtDistance(connector.GetSpeed()),
                                    direction,
                                    current_lc.Width / 2);
                            }
                        }
                    }
                    else
                    {
                        if (Settings.Default.LinkDisplayMode == "Lane")
                        {
                            Start = current_lc.GetPolyPoint(0);
                        }
                        else
                        {
                            Start = current_lc.Left_OffsetPoints[0];
                            StartLeft = current_lc.Right_OffsetPoints[0];

                        }
                    }
                }
                else
                {
                    if (Settings.Default.LinkDisplayMode == "Lane")
                    {
                        Start = current_lc.GetPolyPoint(0);

                    }
                    else
                    {
                        Start = current_lc.Left_OffsetPoints[0];
                        StartLeft = current_lc.Right_OffsetPoints[0];

                    }
                }
            }


            List<Point> points = new List<Point>()
            {
                Start, StartLeft
            };

            return points;
        }

        /// <summary>
        /// Initialize the end points of current Linkconnector or Link
        /// </summary>
        public List<Point> GetLC_Path_EndPoints(
            bool lastInPath,
            VISSIMLinkConnector current_lc,
            double endDistance,
            ref int n,
            long nextID = 0)
        {
            Point End = new Point(0, 0);
            Point EndLeft = new Point(0, 0);

            // The Last Linkconnector or link in Path
            if (lastInPath == true)
            {
                // End Point
                n = current_lc.GetPolysegmentIndex(endDistance, true);
                if (Settings.Default.LinkDisplayMode == "Lane")
                {
                    End = current_lc.GetPointAtDistance(endDistance);

                }
                else
                {
                    Vector direction = Point.Subtract(current_lc.GetPolyPoint(n + 1), current_lc.GetPolyPoint(n));
                    End = GeometryHelper.ParallelLane(
                        current_lc.GetPointAtDistance(endDistance),
                        direction,
                        current_lc.Width / 2);
                    EndLeft = GeometryHelper.ParallelLaneLeft(
                        current_lc.GetPointAtDistance(endDistance),
                        direction,
                        current_lc.Width / 2);
                }
            }
            else // the Path Continue to a connector or a link
            {
                if (current_lc is VISSIMLink)
                {
                    // nextid is a connector
                    if (IsConnector(nextID))
                    {
                        VISSIMConnector connector = Connectors[nextID];
                        n = current_lc.GetPolysegmentIndex(connector.GetPosition(), true);

                        {
                            if (Settings.Default.LinkDisplayMode == "Lane")
                            {
                                End = current_lc.GetPointAtDistance(connector.GetPosition());

                            }
                            else
                            {
                                Vector direction = Point.Subtract(current_lc.GetPolyPoint(n + 1), current_lc.GetPolyPoint(n));
                                End = GeometryHelper.ParallelLane(
                                                           current_lc.GetPointAtDistance(connector.GetPosition()),
                                                           direction,
                                                           current_lc.Width / 2);

                                EndLeft = GeometryHelper.ParallelLaneLeft(
                                    current_lc.GetPointAtDistance(connector.GetPosition()),
                                    direction,
                                    current_lc.Width / 2);
                            }
                        }
                    }
                    else
                    {
                        // End Point
                        n = current_lc.GetPolysegmentIndex(endDistance, true);

                        if (Settings.Default.LinkDisplayMode == "Lane")
                        {
                            End = current_lc.GetPointAtDistance(endDistance);

                        }
                        else
                        {
                            Vector direction = Point.Subtract(current_lc.GetPolyPoint(n + 1), current_lc.GetPolyPoint(n));
                            End = GeometryHelper.ParallelLane(
                                current_lc.GetPointAtDistance(endDistance),
                                direction,
                                current_lc.Width / 2);
                            EndLeft = GeometryHelper.ParallelLaneLeft(
                                current_lc.GetPointAtDistance(endDistance),
                                direction,
                                current_lc.Width / 2);
                        }
                    }
                }
                else
                {
                    n = current_lc.PolyPoints.Count - 1;
                    if (Settings.Default.LinkDisplayMode == "Lane")
                    {
                        End = current_lc.GetPolyPoint(n);

                    }
                    else
                    {
                        if (!IsNewXMLFormat)
                        {
                            n = n - 2;
                        }
                        End = current_lc.Left_OffsetPoints[n];
                        EndLeft = current_lc.Right_OffsetPoints[n];

                    }
                }
            }

            List<Point> points = new List<Point>()
            {
                End, EndLeft
            };

            return points;


        }


        public LanePath FindShortestPathBetweenNodeBoundaries(long originNodeID, long destinationNodeID, List<int> preferredTypeIDs, List<int> discouragedTypeIDs, bool endNodeIsRoutingEnd = false, String vehicleClass = "")
        {
            EnsureSpatialIndexBuilt();
            EnsureNodeBoundaryPointsBuilt();
            EnsureNavigationGraphBuilt();

            if (Nodes.TryGetValue(originNodeID, out VISSIMNode originNode) == false)
            {
                return LanePath.CreateLabeled(string.Format("Incorrect Origin Node ~ {0}", originNodeID));
            }

            if (Nodes.TryGetValue(destinationNodeID, out VISSIMNode destinationNode) == false)
            {
                return LanePath.CreateLabeled(string.Format("Incorrect Destination Node ~ {0}", destinationNodeID));
            }

            LanePath finalRet = LanePath.CreateLabeled(String.Format("The shortest route between {0} and {1}", originNodeID, destinationNodeID));
            Func<TaggedEdge<LocatedDistance, SpanSection>, double> edgeCost = CreateEdgeCostFunction(preferredTypeIDs, discouragedTypeIDs);

            foreach (KeyValuePair<long, List<Point>> originNodeEntry in originNode.GetPointsByLink())
            {
                BoundaryLinkCandidate originCandidate = new BoundaryLinkCandidate();
                if (!LinkConnectorsDict.TryGetValue(originNodeEntry.Key, out originCandidate.Route))
                {
                    continue;
                }

                if (originNode.EndsAtNode(originCandidate.Route))
                {
                    continue;
                }

                if (!IsElementTraversable(originCandidate.Route, originNodeEntry.Key, vehicleClass, null))
                {
                    continue;
                }

                LocatedDistance originNodeGraphVertices = GetNodeBoundaryNavigationVertex(originNodeEntry.Key, originNodeEntry.Value, true);//get boundary points
                if (originNodeGraphVertices == null)
                {
                    continue;
                }

                TryFunc<LocatedDistance, IEnumerable<TaggedEdge<LocatedDistance, SpanSection>>> tryGetPaths = GetShortestPathsFromVertex(originNodeEntry.Key, originNodeGraphVertices, preferredTypeIDs, discouragedTypeIDs, vehicleClass, null, null);

                foreach (KeyValuePair<long, List<Point>> dnEntry in destinationNode.GetPointsByLink())
                {
                    BoundaryConnectorCandidate destinationCandidate = new BoundaryConnectorCandidate();
                    if (!LinkConnectorsDict.TryGetValue(dnEntry.Key, out destinationCandidate.Route))
                    {
                        continue;
                    }

                    if (destinationNode.StartsAtNode(destinationCandidate.Route))
                    {
                        continue;
                    }

                    if (originNodeEntry.Key == dnEntry.Key)
                    {
                        double startDistance = originNodeEntry.Value.Select(originCandidate.RouteDistance).Min();
                        double endDistance = endNodeIsRoutingEnd
                            ? dnEntry.Value.Select(destinationCandidate.RouteDistanceA).Max()
                            : dnEntry.Value.Select(destinationCandidate.RouteDistanceB).Min();

                        if (startDistance < endDistance)
                        {
                            double length = endDistance - startDistance;
                            double cost = ApplyPathBuildAdjustment(originCandidate.Route, length, preferredTypeIDs, discouragedTypeIDs);
                            if (cost < finalRet.GetEndCost())
                            {
                                finalRet = LanePath.Create(new List<long>() { originNodeEntry.Key }, length, cost);
                            }
                        }

                        continue;
                    }

                    LocatedDistance destinationNodeGraphNode = GetNodeBoundaryNavigationVertex(dnEntry.Key, dnEntry.Value, !endNodeIsRoutingEnd);

                    if (destinationNodeGraphNode == null)
                    {
                        continue;
                    }

                    if (ReferenceEquals(originNodeGraphVertices, destinationNodeGraphNode))
                    {
                        if (0d < finalRet.GetEndCost())
                        {
                            long naviLinkID = GetConnectorEndpointID(originNodeEntry.Key, true);
                            finalRet = LanePath.Create(new List<long>() { naviLinkID }, 0d, 0d);
                        }

                        continue;
                    }

                    if (tryGetPaths != null)
                    {
                        LanePath subRet = BuildPathResultFromEdges(tryGetPaths, destinationNodeGraphNode, edgeCost, string.Format("The shortest route between {0} and {1}", originNodeID, destinationNodeID));

                        if (subRet.IsComplete() && subRet.GetEndCost() < finalRet.GetEndCost())
                        {
                            finalRet = subRet;
                        }
                    }
                }
            }


            return finalRet;

        }

        private long GetConnectorEndpointID(long id, bool useLinkId)
        {
            if (Connectors.TryGetValue(id, out VISSIMConnector connector))
            {
                return useLinkId ? connector.GetLinkId() : connector.GetSourceId();
            }

            return id;
        }

        private LanePath BuildPathResultFromEdges(
            TryFunc<LocatedDistance, IEnumerable<TaggedEdge<LocatedDistance, SpanSection>>> tryGetPaths,
            LocatedDistance target,
            Func<TaggedEdge<LocatedDistance, SpanSection>, double> edgeCost,
            string label)
        {
            LanePath result = LanePath.CreateLabeled(label);
            if (tryGetPaths == null || !tryGetPaths(target, out IEnumerable<TaggedEdge<LocatedDistance, SpanSection>> edges))
            {
                return result;
            }

            result.SetCompleted(true);
            result.SetLabel(string.Empty);
            result.SetEndCost(0d);
            result.SetStartCost(0d);

            foreach (TaggedEdge<LocatedDistance, SpanSection> edge in edges)
            {
                long linkConnectorID = edge.Tag.GetRoad().ID;
                if (result.Path.Count == 0 || result.Path[result.Path.Count - 1] != linkConnectorID)
                {
                    result.Path.Add(linkConnectorID);
                }

                result.SetEndCost(result.GetEndCost() + edgeCost(edge));
                result.SetStartCost(result.GetStartCost() + edge.Tag.GetLength());
            }

            return result;
        }

        public double GetDistanceBetweenNodes(
            long currentNodeID,
            long nextNodeID,
            string direction,
            Dictionary<long, List<long>> linksAcrossNodeDict,
            long[,] nodeIDMatrix,
            int nodeEvalStartTime
            )
        {
            VISSIMNode currentNode = Nodes[currentNodeID];
            VISSIMNode nextNode = Nodes[nextNodeID];

            Tuple<List<long>, List<long>> path = GetPathInfoBetweenNode(currentNodeID, nextNodeID, direction, linksAcrossNodeDict, nodeIDMatrix, nodeEvalStartTime);
            if (path == null) return 0;

            var sequence = path.Item1;
            if (sequence == null || !CollectionHelper.AllUnique(sequence)) return 0;

            var throughNodes = path.Item2;
            if (throughNodes != null)
            {
                var commonNodes = sequence.Intersect(throughNodes);
                if (commonNodes.Count() > 0)
                {
                    return 0;
                }
            }

            GetShortestPath(sequence, new List<long> { currentNodeID, nextNodeID }, nodeEvalStartTime);

            var currentPosition = (currentNode.GetBaseDelay() + currentNode.GetCycleLength()) / 2;
            var nextPosition = (nextNode.GetBaseDelay() + (nextNode.GetCycleLength() > 0 ? nextNode.GetCycleLength() : nextNode.GetBaseDelay())) / 2;
            return nextPosition - currentPosition > 10000000 ? 0 : nextPosition - currentPosition;
        }

        public bool IsNodeDirectlyConnected(long sourceNodeID, long nextNodeID, string direction, Dictionary<long, List<long>> nodeLinksThroughDict, long[,] nodeIDMatrix, int nodeEvalStartTime)
        {
            VISSIMNode currentNode = Nodes[sourceNodeID];
            VISSIMNode nextNode = Nodes[nextNodeID];

            bool isNodeDirectlyConnected;
            Tuple<List<long>, List<long>> path = GetPathInfoBetweenNode(sourceNodeID, nextNodeID, direction, nodeLinksThroughDict, nodeIDMatrix, nodeEvalStartTime);
            if (path == null)
            {
                return false;
            }

            var sequence = path.Item1;
            if (sequence == null || !CollectionHelper.AllUnique(sequence))
            {
                return false;
            }

            var throughNodes = path.Item2;
            if (throughNodes == null)
            {
                return true;
            }
            var commonNodes = sequence.Intersect(throughNodes);
            if (commonNodes.Count() > 0)
            {
                isNodeDirectlyConnected = false;
            }
            else
            {
                isNodeDirectlyConnected = true;
            }

            return isNodeDirectlyConnected;


        }

        /// <summary>
        /// Get Distances among Nodes, from left to right along node sequences
        /// </summary>
        public Tuple<double[], double[]> GetDistanceAmongNodes(long[,] nodeIDMatrix, int nodeEvalStartTime)
        {
            int i = 0, j = 0;

            int rowCount = nodeIDMatrix.GetLength(0);
            int colCount = nodeIDMatrix.GetLength(1);

            double[] distance_c = null;
            double[] distance_r = null;
            if (colCount > 1)
            {
                distance_c = new double[colCount - 1];
            }
            if (rowCount > 1)
            {
                distance_r = new double[rowCount - 1];
            }

            //initialize linksAcrossNodeDict
            Dictionary<long, List<long>> linksAcrossNodeDict = GetLinksAcrossNode(nodeIDMatrix, nodeEvalStartTime);

            int rowStartIndex = this.ProjectSettings?.NodeHorizontalGapStartRow ?? 0;
            int columnStartIndex = this.ProjectSettings?.NodeVerticalGapStartColumn ?? 0;
            for (i = rowStartIndex; i < rowCount; i++)
            {
                for (j = 0; j < colCount - 1; j++)
                {
                    long preID = nodeIDMatrix[i, j];
                    long nextID = nodeIDMatrix[i, j + 1];

                    if (preID > 0
                        && nextID > 0
                        && Nodes.ContainsKey(preID)
                        && Nodes.ContainsKey(nextID)
                        && distance_c[j] == 0)
                    {
                        double temp = GetDistanceBetweenNodes(preID, nextID, "WE", linksAcrossNodeDict, nodeIDMatrix, nodeEvalStartTime);
                        if (temp == 0)
                        {
                            temp = GetDistanceBetweenNodes(nextID, preID, "EW", linksAcrossNodeDict, nodeIDMatrix, nodeEvalStartTime);
                        }
                        distance_c[j] = temp;
                    }
                }
            }

            for (j = columnStartIndex; j < colCount; j++)
            {
                for (i = 0; i < rowCount - 1; i++)
                {
                    long preid = nodeIDMatrix[i, j];
                    long nextid = nodeIDMatrix[i + 1, j];

                    if (preid > 0
                        && nextid > 0
                        && Nodes.ContainsKey(preid)
                        && Nodes.ContainsKey(nextid)
                        && distance_r[i] == 0)
                    {
                        double temp = GetDistanceBetweenNodes(preid, nextid, "NS", linksAcrossNodeDict, nodeIDMatrix, nodeEvalStartTime);
                        if (temp == 0)
                        {
                            temp = GetDistanceBetweenNodes(nextid, preid, "SN", linksAcrossNodeDict, nodeIDMatrix, nodeEvalStartTime);
                        }
                        distance_r[i] = temp;
                    }
                }
            }

            var ret = Tuple.Create(distance_c, distance_r);

            return ret;
        }

        public void DetermineNodesIsSignal()
        {
            foreach (var controller in SignalControllers.Values)
            {
                foreach (var signal_group in controller.SignalGroups.Values)
                {
                    foreach (var signal_head in signal_group.SignalHeads)
                    {
                        VISSIMLinkConnector link_connector = LinkConnectorsDict[signal_head.LinkConnectorID];
                        Point position = link_connector.GetPointAtDistance(signal_head.Distance, signal_head.LaneID - 1);
                        foreach (var node in Nodes.Values)
                        {
                            // if the node has been determined as signal, continue
                            if (!node.GetIsReady())
                            {
                                bool inside = GeometryHelper.isPointInPolygon(position, node.GetPoints());

                                if (inside)
                                {
                                    node.SetIsReady(true);
                                }
                            }
                        }
                    }
                }
            }
        }

        public long[,] ParseNodeDiagramLayoutGrid(string layoutGridText)
        {
            try
            {
                var lines = layoutGridText.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                int rowIndex = 0;
                int colIndex = 0;

                // Calculate the total number of rows and columns
                int rows = lines.Length;
                int cols = 0;
                if (string.IsNullOrEmpty(lines.Last().Trim()))
                {
                    rows = lines.Length - 1;
                }

                long[,] matrix = null;

                foreach (var line in lines)
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        var values = line.Split('\t');
                        if (rowIndex == 0)
                        {
                            cols = values.Length;
                            matrix = new long[rows, cols];
                        }

                        colIndex = 0;
                        foreach (var value in values)
                        {
                            string val = value.Trim();
                            matrix[rowIndex, colIndex] = string.IsNullOrEmpty(val) ?
                                (long)0 : Convert.ToInt64(val);
                            colIndex++;
                        }
                        rowIndex++;
                    }
                }

                return matrix;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + ", Please check Node Matrix.", Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
        }

        public void CheckCoding_Routings(
            VISSIMDiagnosticIssues issues = null)
        {
            List<VISSIMRoutingDecision> decisions =
                        new List<VISSIMRoutingDecision>();
            foreach (VISSIMRoutingDecision item in StaticRoutingDecisions.Values)
            {
                decisions.Add(item);
            }
            foreach (var pitem in PartialRoutingDecisions.Values)
            {
                decisions.Add(pitem);
            }

            foreach (var rDecision in decisions)
            {
                var laneList = rDecision.GetLaneList();
                if (laneList.Count > 0)
                {
                    if (LinkConnectorsDict.TryGetValue(rDecision.StartLinkID, out VISSIMLinkConnector link))
                    {
                        Point position = link.GetPointAtDistance(rDecision.StartDistance);
                        string lanes_falseValue = string.Join(", ", laneList);
                        IssueReporter.createPointErr(this, string.Format("{0}: {1}", rDecision.RoutingType, rDecision.ID),
                            "Routing Decisions contain non-existing lane(s) ~ " + lanes_falseValue,
                            "Delete Static Routing or Move its starting point.", position, issues: issues);
                    }
                }

                foreach (var rRoute in rDecision.Routes.Values)
                {
                    LinkConnectorsDict.TryGetValue(rRoute.StartLinkID, out VISSIMLinkConnector startLink);
                    string prefix = string.Format("{0}: {1}; Route: {2}",
                        rDecision.RoutingType, rDecision.ID, rRoute.ID);
                    Point? routingStart = startLink?.GetPointAtDistance(rRoute.StartDistance);

                    var (flag, value) = PathUtilities.ValidatePathLinks(this, rRoute.FullComponentList.ToArray());

                    if (flag == false)
                    {
                        if (routingStart.HasValue)
                        {
                            IssueReporter.createPointErr(this, prefix,
                                "Route Incomplete ~ " + value,
                                "Route Error", startLink.GetPointAtDistance(rRoute.StartDistance), issues: issues);
                        }
                        else
                        {
                            IssueReporter.createPointErr(this, prefix, "Route Incomplete ~ " + value, "Route Error", default(Point), issues: issues);
                        }
                    }

                    if (rRoute.EndLinkID == rDecision.StartLinkID
                        && rRoute.EndDistance < rDecision.StartDistance)
                    {
                        // route ends earlier than routing decision
                        if (routingStart.HasValue)
                        {
                            IssueReporter.createPointErr(this, prefix,
                                "Route Ends Earlier than Routing Point",
                                "Route Error", startLink.GetPointAtDistance(rRoute.StartDistance), issues: issues);
                        }
                        else
                        {
                            IssueReporter.createPointErr(this, prefix, "Route Ends Earlier than Routing Point", "Route Error", default(Point), issues: issues);
                        }
                    }

                    // last LC ends on a connector, but route ends earlier than the FromPoint of the connector
                    if (IsLink(rRoute.EndLinkID) && rRoute.ComponentLinkConnector.Count > 0)
                    {
                        long lcID_last = rRoute.ComponentLinkConnector[rRoute.ComponentLinkConnector.Count - 1];
                        if (IsConnector(lcID_last))
                        {
                            VISSIMConnector connector = Connectors[lcID_last];
                            if (connector.GetSpeed() > rRoute.EndDistance)
                            {
                                if (routingStart.HasValue)
                                {
                                    IssueReporter.createPointErr(this, prefix, string.Format("Route Wrongly Ends before Connector[{0}]", lcID_last), "Route Error", startLink.GetPointAtDistance(rRoute.StartDistance), issues: issues);
                                }
                                else
                                {
                                    IssueReporter.createPointErr(this, prefix, string.Format("Route Wrongly Ends before Connector[{0}]", lcID_last), "Route Error", default(Point), issues: issues);
                                }
                            }
                        }
                    }
                }
            }
        }

        public void CheckCoding_Detectors(string projectDirectory = null, VISSIMDiagnosticIssues issues = null)
        {
            CheckZeroLengthDetectors(issues);
            CheckCoding_DetectorPorts(projectDirectory, issues);
        }

        private void CheckZeroLengthDetectors(VISSIMDiagnosticIssues issues)
        {
            foreach (Detector det in this.Detectors.Values)
            {
                if (det.Length == 0)
                {
                    LinkConnectorsDict.TryGetValue(det.LinkID, out VISSIMLinkConnector link);
                    string prefix = string.Format("Detector: {0}, Signal Controller: {1}, Port: {2}, Link: {3}", det.ID, det.SCID, det.PortNumber, det.LinkID);
                    if (link != null)
                    {
                        Point position = link.GetPointAtDistance(det.Position);
                        IssueReporter.createPointErr(this, prefix, "Detector Length is zero", "Detector Error", position, issues: issues);
                    }
                    else
                    {
                        IssueReporter.createPointErr(this, prefix, "Detector Length is zero", "Detector Error", default(Point), issues: issues);
                    }
                }
            }
        }

        public void CheckCoding_ConnectorLCDistance(VISSIMDiagnosticIssues issues = null)
        {
            foreach (KeyValuePair<long, VISSIMConnector> connector in this.Connectors)
            {
                VISSIMLink fromLink = Links[connector.Value.GetLinkId()];

                if (connector.Value.NumofLanes < fromLink.NumofLanes
                    && (fromLink.Length - connector.Value.GetPosition() < 12
                    && Math.Abs(connector.Value.FromAngle()) < 30))
                {
                    int numLaneFully = 0;
                    var value = Get_InConnectors_onLink_BeforeDistance_SortbyNumLanes(fromLink, fromLink.Length);
                    foreach (var connector2 in value)
                    {
                        if (connector2 != null)
                        {
                            numLaneFully += connector2.NumofLanes;
                        }
                    }

                    if ((numLaneFully == fromLink.NumofLanes && value.Count > 1)
                        || (numLaneFully < fromLink.NumofLanes && value.Count == 1))
                    {
                        if (connector.Value.LaneChangeDistance < connector.Value.GetPosition())
                        {
                            IssueReporter.createPointErr(this, string.Format("Connector: {0}", connector.Value.ID), string.Format("Check Length {0} has smaller length than Connector {0}", fromLink.ID), "Length Error", connector.Value.GetStartPoint(), issues: issues);
                        }
                    }
                }
            }
        }

        public void CheckCoding_MissingConnectors(VISSIMDiagnosticIssues issues = null)
        {
            foreach (VISSIMLink link in this.Links.Values)
            {
                double lengthFixedBoundary = link.Length - 10;
                List<VISSIMConnector> outconnectors = Get_OutConnectors_onLink_AfterDistance(link, lengthFixedBoundary, false);

                int availableToConnectorsLanes = 0;
                int availableToLinksLanes = 0;
                foreach (var connector3 in outconnectors)
                {
                    availableToConnectorsLanes = availableToConnectorsLanes + connector3.NumofLanes;
                    if (Links.ContainsKey(connector3.GetSourceId()))
                    {
                        availableToLinksLanes = availableToLinksLanes + Links[connector3.GetSourceId()].NumofLanes;
                    }

                }

                if (availableToConnectorsLanes < link.NumofLanes && availableToConnectorsLanes < availableToLinksLanes)
                {
                    // there are network gaps issue
                    IssueReporter.createPointErr(this, string.Format("Link:{0}", link.ID), "Network Gaps",
                        "Missing Connector Error", link.PolyPoints[link.PolyPoints.Count - 1], issues: issues);
                }
            }
        }
    }

}
