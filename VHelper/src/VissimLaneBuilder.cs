using OsmSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using VHelper;

internal static class VissimLaneBuilder
{
    internal static string GetTagValue(Way way, string key)//get the value of the input key of a road
    {
        return way.Tags != null && way.Tags.ContainsKey(key) ? way.Tags[key].Trim().ToLowerInvariant() : string.Empty;
    }

    private static int TryParseInt(string value)
    {
        return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result) && result > 0 && result <= 32 ? result : 0;
    }

    private static double TryParseLength(string value)
    {
        value = value.Trim();
        double unitMultiplier = 1.0;

        if (value.EndsWith("ft"))
        {
            unitMultiplier = 0.3048;
            value = value.Substring(0, value.Length - 2);
        }
        else if (value.EndsWith("m"))
        {
            value = value.Substring(0, value.Length - 1);
        }

        return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double result) && !double.IsNaN(result) && !double.IsInfinity(result) && result > 0
            ? result * unitMultiplier
            : 0;
    }

    private static int GetDrivingDirection(Way way)//get the driving direction of a road based on the input key
    {
        string oneway = GetTagValue(way, "oneway");
        switch (oneway)
        {
            case "-1":
            case "reverse":
                return -1;

            case "1":
            case "yes":
            case "true":
                return 1;

            case "alternating":
                return 2;

            default:
                if (oneway == StringTable.Lookup(114446825) || oneway == StringTable.Lookup(114323321) || oneway == StringTable.Lookup(114446807))
                {
                    return 0;
                }

                if (oneway == StringTable.Lookup(114445666) || oneway == StringTable.Lookup(114445681))
                {
                    return 2;
                }

                return GetTagValue(way, "junction") == "roundabout" || GetTagValue(way, "highway") == "motorway" ? 1 : 0;
        }
    }

    private static int GetNumofLanes(Way way, bool isFwd, bool isOneWay)//get the number of lanes of a road
    {
        string direction = isFwd ? ":forward" : ":backward";
        int lanes = TryParseInt(GetTagValue(way, "lanes" + direction));
        if (lanes > 0)//if this road has "lanes:direction", return this number
        {
            return lanes;
        }

        int lanesAll = TryParseInt(GetTagValue(way, "lanes"));
        if (isOneWay && lanesAll > 0)//if this road has "lanes" and it is one way, return "lanes"
        {
            return lanesAll;
        }

        string turnLanes = GetTagValue(way, "turn:lanes" + direction);
        if (isOneWay && turnLanes == string.Empty)//if turn:lanes:direction is missing but isOneWay is true, use "turn:lanes"
        {
            turnLanes = GetTagValue(way, "turn:lanes");
        }

        if (turnLanes != string.Empty && turnLanes.Split('|').Length <= 32)//otherwise if the road has turn lanes and at most 32 of them, return their number
        {
            return turnLanes.Split('|').Length;
        }

        if (isOneWay)//if this road is one way, return 1
        {
            return Math.Max(1, lanesAll);
        }

        int centreLanes = TryParseInt(GetTagValue(way, "centre_turn_lane"));
        int lanesBwd = TryParseInt(GetTagValue(way, "lanes" + (isFwd ? ":backward" : ":forward")));
        return Math.Max(1, lanesBwd > 0 && lanesAll > lanesBwd + centreLanes ? lanesAll - lanesBwd - centreLanes : (lanesAll - centreLanes) / 2);
    }

    private static List<float> GetLaneWidths(Way way, bool isFwd, bool isOneWay, int lanes)//get the widths of all the lanes of a road
    {
        string direction = isFwd ? ":forward" : ":backward";
        double maxWidth = TryParseLength(GetTagValue(way, "maxwidth" + direction));
        if (maxWidth == 0)// if the directional max width is missing, use the overall max width and scale it for bidirectional roads
        {
            maxWidth = TryParseLength(GetTagValue(way, "maxwidth"));
            if (!isOneWay)
            {
                maxWidth *= (double)lanes / (double)(lanes + GetNumofLanes(way, !isFwd, false) + TryParseInt(GetTagValue(way, "centre_turn_lane")));
            }
        }

        double width = maxWidth / lanes;
        if (width < 2 || width > 5.5)//if the max lane width is too small/ large, set it to 3.5m
        {
            width = 3.5;
        }

        string lanesWidth = GetTagValue(way, "width:lanes" + direction);
        if (isOneWay && lanesWidth == string.Empty)//if width:lanes:direction is missing but isOneWay is true, use "width:lanes"
        {
            lanesWidth = GetTagValue(way, "width:lanes");
        }

        string[] laneWidths = lanesWidth.Split('|');
        List<float> lanesWidths = Enumerable.Repeat((float)width, lanes).ToList();
        if (laneWidths.Length == lanes)// if the number of lanes widths equals to the number of lanes, set those lane widths accordingly
        {
            for (int i = 0; i < lanes; i++)
            {
                var filteredWidth = TryParseLength(laneWidths[i]);
                if (filteredWidth >= 2 && filteredWidth <= 5.5)
                {
                    lanesWidths[lanes - i - 1] = (float)filteredWidth;
                }
            }
        }
        return lanesWidths;
    }

    private static double GetLaneXCoord(string condition, List<float> laneWidths, double middleCoord)//get the x coord of a lane position relative to the middle of a road
    {
        var conditionSegment = condition.Split(':');
        if (conditionSegment.Length != 2)
        {
            return middleCoord;
        }

        var conditionXRank = TryParseInt(conditionSegment[1]);
        if (conditionXRank == 0 || conditionXRank > laneWidths.Count)
        {
            return middleCoord;
        }
        var invertLaneWidths = laneWidths.AsEnumerable().Reverse().ToArray();
        var middleBiasX = invertLaneWidths.Take(conditionXRank - 1).Sum(p => (double)p);
        if (conditionSegment[0] == "middle")
        {
            middleBiasX += invertLaneWidths[conditionXRank - 1] / 2;
        }
        else if (conditionSegment[0] == "end")
        {
            middleBiasX += invertLaneWidths[conditionXRank - 1];
        }
        else if (conditionSegment[0] != "start")
        {
            return middleCoord;
        }

        return laneWidths.Sum(p => (double)p) / 2 - middleBiasX;
    }

    internal static List<LinkCandidate> BuildLinkCandidates(VISSIMNetwork Network, List<Way> allWays, Dictionary<long, Node> allNodes, Dictionary<string, string> osmToVissimLinkBehaviorTypeMapping, Dictionary<string, string> osmToVissimDisplayTypeMapping, List<string> log)
    {
        var meaningNodesIds = allWays.Where(p => GetDrivingDirection(p) != 2).SelectMany(p => p.Nodes).GroupBy(p => p).Where(p => p.Count() > 1).Select(p => p.Key).ToHashSet();
        var vissimRoads = new List<LinkCandidate>();

        foreach (var w in allWays)
        {
            int direction = GetDrivingDirection(w);
            if (direction == 2 || w.Nodes == null || w.Nodes.Length < 2 || w.Nodes.Any(n => !allNodes.ContainsKey(n)))//skip alternating roads, invalid input and roads missing nodes
            {
                log.Add("Way ID: " + w.Id.ToString() + " is invalid; " + (direction == 2 ? "reversible" : "unidirectional"));
                continue;
            }

            if (Network.RefPointMap.X == 0)
            {
                Network.CreateRefPoints(allNodes[w.Nodes[0]].Latitude.GetValueOrDefault(), allNodes[w.Nodes[0]].Longitude.GetValueOrDefault());//initialise the point map with the first node encountered
            }

            var fwsRoads = BuildVissimLinks(Network, w, allNodes, meaningNodesIds, direction == -1, direction != 0, osmToVissimLinkBehaviorTypeMapping, osmToVissimDisplayTypeMapping);
            vissimRoads.AddRange(fwsRoads);
            if (direction == 0)//if this road is bidirectional, create a reversed link for it
            {
                var bwsRoads = BuildVissimLinks(Network, w, allNodes, meaningNodesIds, true, false, osmToVissimLinkBehaviorTypeMapping, osmToVissimDisplayTypeMapping);
                vissimRoads.AddRange(bwsRoads);
                foreach (var fws in fwsRoads)
                {
                    var bws = bwsRoads.FirstOrDefault(p => p.Link.NumofLanes == fws.Link.NumofLanes && (p.Link.EndNode - fws.Link.StartNode).Length < 0.001 && (p.Link.StartNode - fws.Link.EndNode).Length < 0.001);
                    if (bws != null)
                    {
                        fws.Link.gvt(bws.Link.ID);
                        bws.Link.gvt(fws.Link.ID);
                    }
                }
            }
        }
        return vissimRoads;
    }

    private static List<LinkCandidate> BuildVissimLinks(VISSIMNetwork Network, Way w, Dictionary<long, Node> allNodes, HashSet<long> meaningfulNodeIds, bool isFwd, bool isOnewy, Dictionary<string, string> osmToVissimLinkBehaviorTypeMapping, Dictionary<string, string> osmToVissimDisplayTypeMapping)
    {
        var nodeIDs = (isFwd ? w.Nodes.Reverse() : w.Nodes).ToList();//arrange input node sequence
        var nodeCoords = nodeIDs.Select(p => new Point(allNodes[p].Latitude.GetValueOrDefault(), allNodes[p].Longitude.GetValueOrDefault())).ToList();
        var numofLanes = GetNumofLanes(w, !isFwd, isOnewy);//get the number of lanes
        var laneWidths = GetLaneWidths(w, !isFwd, isOnewy, numofLanes);//get the width of every lane of the way
        string direction = isFwd ? ":backward" : ":forward";
        var middleBiaslimit = StringTable.Lookup(114446209) + (isOnewy ? string.Empty : direction);
        double middleCoord = isOnewy ? 0 : (laneWidths.Sum(p => (double)p) / 2) + (TryParseInt(GetTagValue(w, "centre_turn_lane")) * 3.5 / 2);//the x coordinate of the middle of the road
        double laneMinXCoord = GetLaneXCoord(GetTagValue(w, middleBiaslimit), laneWidths, middleCoord);
        double driveLaneMinXCoord = GetLaneXCoord(GetTagValue(w, middleBiaslimit + StringTable.Lookup(114446225)), laneWidths, laneMinXCoord);
        double drivesideDriveLaneMinXCoord = GetLaneXCoord(GetTagValue(w, middleBiaslimit + StringTable.Lookup(114446308)), laneWidths, laneMinXCoord);
        if (isFwd && isOnewy)//if this is a reversed one-way link, mirror the x coords
        {
            driveLaneMinXCoord = -GetLaneXCoord(GetTagValue(w, StringTable.Lookup(114446313)), laneWidths.AsEnumerable().Reverse().ToList(), GetLaneXCoord(GetTagValue(w, StringTable.Lookup(114446209)), laneWidths.AsEnumerable().Reverse().ToList(), 0));
            drivesideDriveLaneMinXCoord = -GetLaneXCoord(GetTagValue(w, StringTable.Lookup(114446277)), laneWidths.AsEnumerable().Reverse().ToList(), GetLaneXCoord(GetTagValue(w, StringTable.Lookup(114446209)), laneWidths.AsEnumerable().Reverse().ToList(), 0));
        }
        var nodeCoordsAfterShift = ShiftNodeCoordinatesByHeadingAndXCoords(nodeCoords, driveLaneMinXCoord, drivesideDriveLaneMinXCoord);
        var roadType = GetTagValue(w, "junction");
        var endConditions = GetTagValue(w, "turn:lanes" + direction);
        if (isOnewy && endConditions == string.Empty)
        {
            endConditions = GetTagValue(w, "turn:lanes");
        }

        string[] dangleEnding = endConditions == string.Empty ? null : endConditions.Split('|').Reverse().ToArray();
        if (dangleEnding != null && dangleEnding.Length != numofLanes)
        {
            dangleEnding = null;
        }

        var vissimRoads = new List<LinkCandidate>();
        int lastNodeId = 0, toNodeId = 1;
        while (toNodeId < nodeIDs.Count)
        {
            if (toNodeId == nodeIDs.Count - 1 || meaningfulNodeIds.Contains(nodeIDs[toNodeId]))
            {
                // Collect the points
                var lanePoints = nodeCoordsAfterShift.Skip(lastNodeId).Take(toNodeId - lastNodeId + 1).ToList();

                // Remove points that are too close
                var linkLength = lanePoints.Count - 1;
                while (linkLength > 0)
                {
                    if ((lanePoints[linkLength] - lanePoints[linkLength - 1]).Length < 0.001)
                    {
                        lanePoints.RemoveAt(linkLength);
                    }

                    linkLength -= 1;
                }

                if (lanePoints.Count >= 2)
                {
                    Link3 link = new Link3() { ID = Network.GetNextLinkConnectorID(1) };
                    link.gvu(StringTable.Lookup(114456116));
                    link.NumofLanes = numofLanes;
                    link.Name = AppUtilities.RemoveMatches((w.Tags.ContainsKey(StringTable.Lookup(114425282)) ? w.Tags[StringTable.Lookup(114425282)] : string.Empty) + StringTable.Lookup(114327192) + (w.Tags.ContainsKey(StringTable.Lookup(114455818)) ? w.Tags[StringTable.Lookup(114455818)] : string.Empty)) + "_at_" + w.Id.ToString();
                    link.gvt(nodeIDs.Skip(lastNodeId).Take(toNodeId - lastNodeId + 1).ToList());
                    link.gvt(true);
                    link.LinkBehaviorTypeID = osmToVissimLinkBehaviorTypeMapping.ContainsKey(roadType) ? int.Parse(osmToVissimLinkBehaviorTypeMapping[roadType]) : 1;
                    link.DisplayTypeID = osmToVissimDisplayTypeMapping.ContainsKey(roadType) ? int.Parse(osmToVissimDisplayTypeMapping[roadType]) : 1;
                    link.upf().AddRange(laneWidths);
                    link.uqx().AddRange(Enumerable.Repeat(1, numofLanes));
                    Network.InsertLinkConnectorCoordinates(link, lanePoints);
                    Network.Links.Add(link.ID, link);
                    vissimRoads.Add(new LinkCandidate()
                    {
                        Link = link,
                        TurnDirections = toNodeId == nodeIDs.Count - 1 ? dangleEnding : null
                    });
                }

                lastNodeId = toNodeId;
            }

            toNodeId += 1;
        }
        return vissimRoads;
    }

    private static List<Point> ShiftNodeCoordinatesByHeadingAndXCoords(List<Point> nodeCoords, double rightXCoord, double leftXCoord)//shift coordinates base on the heading of the link and the distance between the middle lane of both edges and the middle Edge
    {
        double[] distance = new double[nodeCoords.Count];
        for (int i = 1; i < nodeCoords.Count; i++)
        {
            distance[i] = distance[i - 1] + (nodeCoords[i] - nodeCoords[i - 1]).Length;
        }

        List<Point> nodeCoordsAfterShift = new List<Point>();
        for (int i = 0; i < nodeCoords.Count; i++)
        {
            int PreviousNodeIndex = i - 1, nextNodeIndex = i + 1;
            while (PreviousNodeIndex >= 0 && (nodeCoords[PreviousNodeIndex] - nodeCoords[i]).Length < 0.001)
            {
                PreviousNodeIndex -= 1;
            }

            while (nextNodeIndex < nodeCoords.Count && (nodeCoords[nextNodeIndex] - nodeCoords[i]).Length < 0.001)
            {
                nextNodeIndex += 1;
            }

            Vector headingUVector = (nextNodeIndex < nodeCoords.Count ? nodeCoords[nextNodeIndex] : nodeCoords[i]) - (PreviousNodeIndex >= 0 ? nodeCoords[PreviousNodeIndex] : nodeCoords[i]);
            if (headingUVector.Length < 0.001 || distance.Last() == 0)
            {
                nodeCoordsAfterShift.Add(nodeCoords[i]);
            }
            else
            {
                headingUVector.Normalize();
                double xBreakDownLength = rightXCoord + ((leftXCoord - rightXCoord) * distance[i] / distance.Last());
                nodeCoordsAfterShift.Add(nodeCoords[i] + (new Vector(headingUVector.Y, -headingUVector.X) * xBreakDownLength));
            }
        }
        return nodeCoordsAfterShift;
    }

    private static Vector Heading(Link3 link, bool headingToEnd)//get the heading of the link
    {
        var segmentLength = Math.Min(15, (link.Length) * 0.5);
        var vec = headingToEnd ? link.uqn(link.Length) - link.uqn(link.Length - segmentLength) : link.uqn(segmentLength) - link.uqn(0);
        vec.Normalize();
        return vec;
    }

    private static double AngleBetweenTwoLinks(LinkCandidate fromLink, LinkCandidate toLink)//get the angle between heading to end of fromLink and heading to start of toLink
    {
        return Vector.AngleBetween(Heading(fromLink.Link, true), Heading(toLink.Link, false));
    }

    private static int RightLinkCheckLanes(LinkCandidate fromLink, LinkCandidate toLink, List<LinkCandidate> nearbyLinks, bool sideEndOfFromLink, int maxIndex)//get the lane of fromLink at which a connector to toLink starts
    {
        var nearbystraightLaneLink = nearbyLinks.Where(p => p.TurnDirections == null || p.TurnDirections.Contains(maxIndex.ToString())).ToList();

        if (nearbystraightLaneLink.Count >= 2 && nearbystraightLaneLink.Contains(toLink))
        {
            nearbystraightLaneLink = sideEndOfFromLink ? nearbystraightLaneLink.OrderBy(p => AngleBetweenTwoLinks(fromLink, p)).ThenBy(p => p.Link.ID).ToList() : nearbystraightLaneLink.OrderBy(p => AngleBetweenTwoLinks(p, toLink)).ThenBy(p => p.Link.ID).ToList();//sort the nearby links by their angle
            var leftmostLanes = nearbystraightLaneLink.TakeWhile(p => p != toLink).Sum(p => p.Link.NumofLanes);
            var rightmostLanes = nearbystraightLaneLink.SkipWhile(p => p != toLink).Skip(1).Sum(p => p.Link.NumofLanes);
            var totalLanes = nearbystraightLaneLink.Sum(p => p.Link.NumofLanes);
            if (totalLanes <= fromLink.Link.NumofLanes)
            {
                return 1 + leftmostLanes;
            }
            else if (leftmostLanes == 0)
            {
                return 1;
            }
            else if (rightmostLanes == 0)
            {
                return fromLink.Link.NumofLanes - maxIndex + 1;
            }
        }

        var dirVectorAngle = sideEndOfFromLink ? AngleBetweenTwoLinks(fromLink, toLink) : AngleBetweenTwoLinks(toLink, fromLink);
        return dirVectorAngle > 30 ? fromLink.Link.NumofLanes - maxIndex + 1 : 1;
    }

    private static bool IsValidEndAtNodeLane(string endAtNodeLanes, double angleInDegree)
    {
        if (string.IsNullOrWhiteSpace(endAtNodeLanes) || endAtNodeLanes == "n")
        {
            return true;//connect to all lanes;
        }

        var segments = endAtNodeLanes.Split(';');

        if (segments.Any(x => x == "m"))
        {
            return Math.Abs(angleInDegree) < 60;
        }

        if (Math.Abs(angleInDegree) > 150)
        {
            return segments.Contains("reverse");
        }

        if (Math.Abs(angleInDegree) <= 30 && segments.Contains("s"))
        {
            return true;
        }

        if (angleInDegree < -5 && segments.Any(x => x == "l"))
        {
            return true;
        }

        if (angleInDegree > 5 && segments.Any(x => x == "r"))
        {
            return true;
        }

        return segments.Any(x => x == "t");
    }

    internal static void ConnectLaneLinks(VISSIMNetwork network, List<LinkCandidate> vissimRoads)//connect the links lane by lane at their shared nodes
    {
        var vissimRoadsGroupedByIn = vissimRoads.ToLookup(p => p.Link.UpNodeID);//links grouped by the node they start at
        var vissimRoadsGroupedByOut = vissimRoads.ToLookup(p => p.Link.DownNodeID);//links grouped by the node they end at
        foreach (var r in vissimRoads)
        {
            var downNodeId = r.Link.uof().Last();
            var outGoingRoads = vissimRoadsGroupedByIn[downNodeId].Where(x => r.TurnDirections == null || r.TurnDirections.Any(t => IsValidEndAtNodeLane(t, AngleBetweenTwoLinks(r, x)))).ToList();//a list containing links leaving the end of r
            foreach (var o in outGoingRoads)
            {
                var linkPassedNodes = vissimRoadsGroupedByOut[downNodeId].Where(x => x.TurnDirections == null || x.TurnDirections.Any(t => IsValidEndAtNodeLane(t, AngleBetweenTwoLinks(x, o)))).ToList();//a list containing links entering the end of r that may turn into o
                var maxCommonLanes = Math.Min(r.Link.NumofLanes, o.Link.NumofLanes);
                var lastVissimLinksConNum = RightLinkCheckLanes(r, o, outGoingRoads, true, maxCommonLanes);
                var outgoingVissimLinksConNum = RightLinkCheckLanes(o, r, linkPassedNodes, false, maxCommonLanes);

                if (r.TurnDirections == null)
                {
                    network.BuildConnector(r.Link, o.Link, lastVissimLinksConNum, outgoingVissimLinksConNum, maxCommonLanes);//if r has no turn lanes at its ending node, connect the lanes directly
                    continue;
                }

                var conFormatNodeIdRange = Enumerable.Range(1, r.Link.NumofLanes).Where(p => IsValidEndAtNodeLane(r.TurnDirections[p - 1], AngleBetweenTwoLinks(r, o))).ToList();//the lanes of r that may turn into o
                for (int _i = 0; _i < conFormatNodeIdRange.Count; _i++)//iterate through every connection
                {
                    var i = _i + 1;
                    while (i < conFormatNodeIdRange.Count && conFormatNodeIdRange[i] == conFormatNodeIdRange[i - 1] + 1)//if this connection and the next consecutive connection belong to a same valid ending range
                    {
                        i += 1;
                    }

                    var toMaxCommonLanes = Math.Min(i - _i, o.Link.NumofLanes);

                    network.BuildConnector(r.Link, o.Link, conFormatNodeIdRange[_i], Math.Min(outgoingVissimLinksConNum, o.Link.NumofLanes - toMaxCommonLanes + 1), toMaxCommonLanes);
                    _i = i - 1;//continue from the end of the uninterrupted segment
                }
            }
        }
    }

    internal sealed class LinkCandidate
    {
        internal Link3 Link;
        internal string[] TurnDirections;
    }
}
